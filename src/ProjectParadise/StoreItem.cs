/*
 * Displays one store product and forwards purchase taps. On start it finds the product whose
 * store-specific ID equals this item's Android ID in the purchasing controller and fills the price
 * and title labels. Buy sends the same ID to the StoreManager assigned in the Inspector.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class StoreItem : MonoBehaviour
    {
        [SerializeField] private StoreManager storeManager;
        [SerializeField] private Text price;
        [SerializeField] private Text priceGold;
        [SerializeField] private Text title;
        [SerializeField] private int goldPrice;

        //IDs
        public string myIDAndroid;
        public string myIDIOS;
        public string myName;

        public string PlatformId
        {
            get
            {
                string idPlataform = string.Empty;
                idPlataform = this.myIDAndroid;

                return idPlataform;

            }
            
        }

        // Use this for initialization
        void Start()
        {
            // First throws if no product matches, and the controller must already hold its product
            // list when Start runs.
            Product product = StoreManager.Instance._controller.products.all.First(
                x => x.definition.storeSpecificId == PlatformId
                );

            this.price.text = product.metadata.localizedPriceString;
            this.title.text = ParseName(product.metadata.localizedTitle);

            // Unity's object test: the gold label is filled only when one is assigned.
            if (this.priceGold)
            {
                this.priceGold.text = goldPrice.ToString();
            }
        }

        private string ParseName(string name)
        {
            // Cuts the title at its first '(': "Gems (App)" becomes "Gems " with the trailing
            // space kept; a title without '(' is returned whole.
            int num = name.IndexOf('(');
            if (num < 0)
                return name;
            return name.Substring(0, num);
        }
           
        public void Buy()
        {
            Debug.Log("TESTE: Store item BUY");
            this.storeManager.PurchaseProduct(PlatformId);
        }

        public void BuyGold()
        {
        }

        public void CheckGold()
        {
            this.CheckAndroidProduct(this.myIDAndroid);
        }

        private void CheckAndroidProduct(string id)
        {
        }
    }
}
