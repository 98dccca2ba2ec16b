/*
 * Fills the in-game player info panel once at start with the room name for the current mode, the
 * player name (falling back to "Player 1"), gold and level from Database, placeholder turn labels,
 * and the XP bar from stored XP data. It also lets the player quit the application or, after a
 * confirmation popup, return to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

namespace ProjectParadise
{
    class PlayerInfoScreen : MonoBehaviour
    {
        public GameObject window;

        public Text playerNameText;
        public Text levelText;
        public Text xpText;
        public Text goldText;
        public Text roomNameText;

        public Image playerXpBar;
        public Text turnTimeLabel;
        public Text turnInfoLabel;

        public Sprite defaultPic;

        [SerializeField] private Transform _parent;
        [SerializeField] private Image _buttonDynamic;

        private void Start()
        {
            // Checked in the order multiplayer, tutorial, then stored room name, so multiplayer
            // wins if both flags are set.
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                roomNameText.text = Utils.GetRoomName(GameMultiplayerClient.Instance.CurrentRoomName);
            else if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
                roomNameText.text = "Tutorial";
            else
                roomNameText.text = SingletonMonoBehaviour<PersistentData>.Instance.RoomName;

            playerNameText.text = string.IsNullOrEmpty(SingletonMonoBehaviour<PersistentData>.Instance.PlayerName) ? "Player 1" : SingletonMonoBehaviour<PersistentData>.Instance.PlayerName;
            goldText.text = Database.Instance.GetHardCurrency()+string.Empty;
            levelText.text = Database.Instance.GetLevel()+string.Empty;
            // Placeholder text until the turn timer and turn count are written elsewhere.
            turnTimeLabel.text = "-:-";
            turnInfoLabel.text = "-/-";

            var xpNow = Database.Instance.GetExperience();
            var xpData = JSON.Parse(SingletonMonoBehaviour<PersistentData>.Instance.XpData);
            // The XP needed for the next level is read from the stored JSON at
            // result.data.next_level_xp, indexed by the current level; for example, level 3 reads
            // that array's element 3 and its value field. That number and the current XP go to
            // GUIManager to size the bar.
            var xpNext = xpData["result"]["data"]["next_level_xp"][Database.Instance.GetLevel()]["value"].AsInt;
            SingletonMonoBehaviour<GUIManager>.Instance.UpdateXpBar(xpNow, xpNext);
        }

        public void ExitGame()
        {
            Application.Quit();
        }

        /////////////////Go Main Menu///////////////
        public void GoMainMenu()
        {
            // Disabled during the tutorial.
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
                return;

            // Both branches open the same popup and differ only in the text key. Yes calls
            // LoadMainMenu, and the second callback is empty.
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty,
                LanguageManager.LoadText("Popup", "GoMainMenuMultiplayer"),
                GameManager.Instance.LoadMainMenu,
                LanguageManager.LoadText("General", "Yes"),
                () => { },
                PopupType.Generic);
            }
            else
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty,
                LanguageManager.LoadText("Popup", "GoMainMenu"),
                GameManager.Instance.LoadMainMenu,
                LanguageManager.LoadText("General", "Yes"),
                () => { },
                PopupType.Generic);
            }
        }
    }
}
