/*
 * One row in the invite list. Setup fills in the name and id, starts the avatar download and links
 * to the invite screen; Select and Deselect add or remove this player's id through that screen
 * while swapping which button is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace ProjectParadise
{
    public class AnotherPlayer : MonoBehaviour
    {

        #region private
        [SerializeField] Text anotherPlayerName;
        [SerializeField] Image avatarImage;
        [SerializeField] GameObject selectButton;
        [SerializeField] GameObject selectedIndicator;
        private InviteOtherPlayersScreen inviteOtherPlayersScreen;
        string myFBID = "";
        #endregion

        #region Getters

        public string MyName
        {
            get { return anotherPlayerName.text; }
        }

        public string MyFBID
        {
            get { return myFBID; }
        }
        #endregion

        #region MonoBehavior

        /// <summary>
        /// Does nothing when no object named InviteOtherPlayersScreen exists, leaving the screen
        /// reference null, so Select and Deselect depend on Setup having found it.
        /// </summary>
        public void Setup(string name, string url, string myFBID)
        {
            if (GameObject.Find("InviteOtherPlayersScreen"))
            {
                this.myFBID = myFBID;
                anotherPlayerName.text = name;

                StartCoroutine(DownloadFBPicture(url));

                selectButton.SetActive(true);
                selectedIndicator.SetActive(false);

                inviteOtherPlayersScreen = GameObject.Find("InviteOtherPlayersScreen").GetComponent<InviteOtherPlayersScreen>();
            }
        }

        public void Select()
        {

            inviteOtherPlayersScreen.AddQuantity(this.myFBID);
            selectButton.SetActive(false);
            selectedIndicator.SetActive(true);
        }

        public void Deselect()
        {
            inviteOtherPlayersScreen.RemoveQuantity(this.myFBID);
            selectButton.SetActive(true);
            selectedIndicator.SetActive(false);
        }

        /// <summary>
        /// Waits for the download, then builds a sprite from the whole texture with its pivot at
        /// the bottom-left corner.
        /// </summary>
        IEnumerator DownloadFBPicture(string url)
        {
            WWW www = new WWW(url);

            yield return www;
            avatarImage.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.0f, 0.0f));
        }
        #endregion
    }
}
