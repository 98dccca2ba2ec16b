/*
 * A selectable flag that swaps its Image sprite between two assigned sprites and mirrors the
 * choice in isSelected; neither method touches other flags.
 */
using UnityEngine;

namespace ProjectParadise
{
    public class Flag : MonoBehaviour 
    {
        #region Serialize Parameters
        [SerializeField] private Sprite selected;
        [SerializeField] private Sprite unselected;
        #endregion

        #region Public Parameters
        public bool isSelected;
        #endregion

        #region Hidden Functions
        public void SelectMe()
        {
            this.GetComponent<UnityEngine.UI.Image>().sprite = selected;
            isSelected = true;
        }

        public void UnselectMe()
        {
            this.GetComponent<UnityEngine.UI.Image>().sprite = unselected;
            isSelected = false;
        }
        #endregion
    }
}
