/*
 * One day's tile in the daily bonus. SetupAlreadyGet only swaps to the claimed sprite and hides
 * the title. SetupThisDay swaps to the today sprite and also grants the prize: gold is added to
 * hard currency, dice add to the extra-play count in PlayerPrefs, and the label shows the amount.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class DailyItem : MonoBehaviour
    {
        #region Enum
        private enum PrizeType
        {
            Gold,
            Dice
        }
        #endregion

        #region Serialize Variables
        [SerializeField] private PrizeType prize;
        [SerializeField] private Sprite thisDay;
        [SerializeField] private Sprite alreadyGet;
        [SerializeField] private Text label;
        [SerializeField] private Text title;
        [SerializeField] private int quantity;
        private int currentGold;
        private int newGold;
        #endregion


        #region Hidden Functions
        public void SetupAlreadyGet()
        {
            title.gameObject.SetActive(false);
            this.GetComponent<Image>().sprite = alreadyGet;
        }

        /// <summary>
        /// Each call grants the prize again, so callers decide when a day counts as claimed.
        /// </summary>
        public void SetupThisDay()
        {
            title.gameObject.SetActive(false);
            this.GetComponent<Image>().sprite = this.thisDay;

            switch (this.prize)
            {
                case PrizeType.Gold:
                    Debug.Log("TESTE Daily Item Gold: " + Database.Instance.GetHardCurrency());
                    currentGold = Database.Instance.GetHardCurrency();
                    newGold = currentGold + quantity;
                    Database.Instance.SetHardCurrency(newGold);
                    Debug.Log("TESTE Daily Item  Gold: " + Database.Instance.GetHardCurrency());
                    // The plural word is used only above one: quantity 3 shows "Golds", while 1, 0
                    // or a negative value shows "Gold".
                    if (quantity > 1)
                    {
                        label.text = quantity.ToString() + " " + LanguageManager.LoadText("DailyBonus", "Golds");
                    }
                    else
                    {
                        label.text = quantity.ToString() + " " + LanguageManager.LoadText("DailyBonus", "Gold");
                    }
                    break;

                case PrizeType.Dice:
                    // A missing key reads as 0, so a first grant of 2 stores 2.
                    PlayerPrefs.SetInt(DatabaseConstants.DICE_AGAIN, PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN) + this.quantity);
                    this.label.text = this.quantity.ToString() + " " + LanguageManager.LoadText("DailyBonus", "ExtraPlay");
                    break;
            }
        }
        #endregion
    }
}
