/*
 * One tab on the avatar choice screen that swaps between selected and unselected visuals.
 */
using UnityEngine;

namespace ProjectParadise
{

    public class AvatarTabs : MonoBehaviour
    {
        #region Serialize Parameters
        [SerializeField] private AvatarChoseScreen avatarChoseScreen;
        [SerializeField] private GameObject selectedTab;
        [SerializeField] private GameObject notSelectedTab;
        [SerializeField] private bool isSelected;
        #endregion

        #region Public Functions

        /// <summary>
        /// Clicking an already selected tab does nothing; otherwise the tab selects itself and then
        /// passes itself to the screen's ChangeTab.
        /// </summary>
        public void OnClick()
        {
            if (!isSelected)
            {
                Select();
                avatarChoseScreen.ChangeTab(this);
            }
        }

        public void Deselect()
        {
            isSelected = false;
            selectedTab.gameObject.SetActive(false);
            notSelectedTab.gameObject.SetActive(true);
        }

        /// <summary>
        /// Plays the switch sound on each call, including direct calls not made through OnClick.
        /// </summary>
        public void Select()
        {
            AudioController.Play("0048_switch_slide_3");
            isSelected = true;
            selectedTab.gameObject.SetActive(true);
            notSelectedTab.gameObject.SetActive(false);
        }
        #endregion
    }
}
