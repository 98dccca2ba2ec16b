/*
 * Runs the store panel. It shows the player's gold, lives and dice counts, switches between the
 * lives, gold and dice item lists, returns to a chooser panel when a list is hidden, and gives a
 * mentor tip that matches the open list. Gold comes from Database and lives and dice from
 * PlayerPrefs. A GoBuyGold flag in PersistentData lets other code open the panel directly on the
 * gold list, once per flag.
 */
using Prime31;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

namespace ProjectParadise
{
    public class StoreScreen : Screen
    {

        [SerializeField] private GameObject choseStore;
        [SerializeField] private GameObject itemListLives;
        [SerializeField] private GameObject itemListGold;
        [SerializeField] private GameObject itemListDice;

        [SerializeField] private GameObject storeItemPrefab;
        [SerializeField] private GameObject itemGrid;

        [SerializeField] private Text lives;
        [SerializeField] private Text golds;
        [SerializeField] private Text dice;
        [SerializeField] private GameObject restorePurchase;
        [SerializeField] private GameObject initialScreen;
        [SerializeField] private GameObject background;
        [SerializeField] private GameObject storeRestore;

        [SerializeField] private List<StoreItem> storeGolds = new List<StoreItem>();
        [SerializeField] private List<StoreItem> storeLives = new List<StoreItem>();
        [SerializeField] private List<StoreItem> storeDices = new List<StoreItem>();
       
        private bool hasLoadedProducts = false;


        public void ShowMentorTip()
        {
            // Checks lives first, then gold; with neither list active, including when the dice
            // list or the chooser is showing, the extra-plays tip is used.
            if (itemListLives.activeSelf)
                SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("GameTip", "Store", "BuyLifeTip"), 20f, MentorType.HELP);
            else if (itemListGold.activeSelf)
                SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("GameTip", "Store", "BuyGoldTip"), 20f, MentorType.HELP);
            else
                SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Store", "ExtraPlaysMentor"), 20f, MentorType.HELP);
        }


        void OnEnable()
        {
            this.storeRestore.SetActive(false);

            // Concatenating with string.Empty turns the currency value into text;
            // PlayerPrefs.GetInt yields 0 for a missing key, so a new player sees 0 lives and 0
            // dice.
            golds.text = string.Empty + Database.Instance.GetHardCurrency();
            lives.text = PlayerPrefs.GetInt(DatabaseConstants.LIVES).ToString();
            dice.text = PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN).ToString();

            // Refreshes the same three counters again when the initial screen is hidden.
            if (!this.initialScreen.gameObject.activeSelf)
                UpdateInfo();


            this.restorePurchase.SetActive(false);

            // The flag is cleared after use, so only the next opening jumps to the gold list.
            if (PersistentData.Instance.GoBuyGold)
            {
                this.ShowGoldProducts();
                PersistentData.Instance.GoBuyGold = false;
            }
        }

        /// <summary>
        /// Gold and dice are refreshed every frame so changes show at once; lives change on screen
        /// only in OnEnable or UpdateInfo.
        /// </summary>
        void Update()
        {
            golds.text = string.Empty + Database.Instance.GetHardCurrency();
            dice.text = PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN).ToString();
        }

        public void UpdateInfo()
        {
            golds.text = string.Empty + Database.Instance.GetHardCurrency();
            lives.text = PlayerPrefs.GetInt(DatabaseConstants.LIVES).ToString();
            dice.text = PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN).ToString();
        }

        public void ShowLifeProducts()
        {
            // Each Show method calls its loader first, then activates its own list and deactivates
            // the other two, so only one of the three lists is visible.
            this.LoadLivesProducts();

            this.itemListLives.SetActive(true);
            this.itemListGold.SetActive(false);
            this.itemListDice.SetActive(false);
        }

        public void ShowGoldProducts()
        {
            this.LoadGoldProducts();

            this.itemListDice.SetActive(false);
            this.itemListLives.SetActive(false);
            this.itemListGold.SetActive(true);


        }

        public void ShowDiceProducts()
        {
            this.LoadDiceProducts();

            this.itemListDice.SetActive(true);
            this.itemListLives.SetActive(false);
            this.itemListGold.SetActive(false);
        }

        public void HideLifeProducts()
        {
            // The hide methods reopen the chooser before hiding the list, so the player goes back
            // to picking a category.
            this.choseStore.SetActive(true);
            this.itemListLives.SetActive(false);
        }

        public void HideGoldProducts()
        {
            this.choseStore.SetActive(true);
            this.itemListGold.SetActive(false);
        }

        public void Close()
        {
            // Deactivating this GameObject means OnEnable runs again the next time the store
            // opens, which refreshes the counters.
            this.gameObject.SetActive(false);
            this.background.SetActive(false);
            this.itemListGold.SetActive(false);
            this.itemListLives.SetActive(false);
        }
        


        #region Private Methods

        private void LoadLivesProducts()
        {
        }

        private void LoadGoldProducts()
        {
        }

        private void LoadDiceProducts()
        {
        }

        #endregion
    }
}
