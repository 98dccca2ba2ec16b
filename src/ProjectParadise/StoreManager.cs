/*
 * Handles in-app purchases through Unity IAP and turns completed purchases into game rewards.
 * Awake keeps one persistent instance and calls Init, which registers each serialized item's SKU
 * and starts asynchronous initialization. OnInitialized then stores the controller and extensions
 * that IsInitialized checks. PurchaseProduct starts a purchase, and the store answers through
 * ProcessPurchase or OnPurchaseFailed. ProcessPurchase validates the receipt locally and hands
 * each product ID it lists to CheckAndroidProduct, which maps IDs to lives, hard currency, avatars
 * or roll-agains.
 */
using UnityEngine.Purchasing;
using UnityEngine;
using UnityEngine.Purchasing.Security;

namespace ProjectParadise
{
    /// <summary>
    /// Implements IStoreListener, so Unity IAP reports initialization and purchase results back to
    /// this object.
    /// </summary>
    public class StoreManager : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Assigned by the first Awake. Instance returns null until then, and later copies are
        /// destroyed before they can replace it.
        /// </summary>
        private static StoreManager m_instance;

        /// <summary>
        /// Filled in the inspector; each entry's PlatformSKU and Type become one product definition
        /// in Init.
        /// </summary>
        [SerializeField]
        private BaseItem[] _items;

        /// <summary>
        /// Null until OnInitialized stores the controller that purchases and product lookups go
        /// through.
        /// </summary>
        public IStoreController _controller;
        IExtensionProvider _extensions;

        public static StoreManager Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// Both references are assigned together in OnInitialized. This is true only after a
        /// successful initialization and stays false after OnInitializeFailed.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return _controller != null && _extensions != null;
            }
        }


        void Awake()
        {
            if (m_instance == null)
            {
                m_instance = this;
            }
            else if (m_instance != this)
            {
                // A second StoreManager destroys its whole GameObject. The return skips
                // DontDestroyOnLoad and Init, so only the surviving instance initializes the
                // store.
                Destroy(gameObject);
                return;
            }

            // Keeps this object across scene loads so purchase callbacks still have a listener
            // after the scene changes.
            DontDestroyOnLoad(this);

            Init();
        }

        public void Init()
        {
            Debug.Log("TESTE: STORE MANAGER is init? " + IsInitialized);

            // Once the store is ready, repeated calls do nothing. While an earlier Initialize is
            // still pending, IsInitialized is still false and a second call starts another
            // initialization.
            if (IsInitialized) return;

            Debug.Log("TESTE: STORE MANAGER INIT");

            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Each SKU is registered under its own ID. An empty array yields a configuration with
            // no products, and WithID later finds nothing.
            foreach (var item in _items)
            {
                builder.AddProduct(item.PlatformSKU, item.Type);
            }

            // Returns at once; Unity IAP later calls OnInitialized or OnInitializeFailed on this
            // listener.
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Only logs. The controller stays null, so PurchaseProduct returns early, and a later Init
        /// call starts initialization again.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError("TESTE: Store Init Failed - " + error.ToString());
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("TESTE: Store Init Success");
            _controller = controller;
            _extensions = extensions;

            // Runs after the references are stored, because the check reads _controller.
            CheckPurchasedProducts();
        }

        /// <summary>
        /// Called after initialization and after a successful restore; walks every product the
        /// controller knows and passes over those without a stored receipt.
        /// </summary>
        void CheckPurchasedProducts()
        {
            var items = _controller.products.all;
            foreach (var i in items)
            {
                if (!i.hasReceipt) continue;


            }
        }

        /// <summary>
        /// Called when a started purchase does not complete; the product ID and reason are logged
        /// and no reward is granted.
        /// </summary>
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            Debug.LogError("TESTE: Error on Purchase " + i.definition.id + " - " + p.ToString());
        }

        /// <summary>
        /// Entry point for completed transactions, including ones Unity IAP delivers again at a
        /// later start. Rewards are granted only inside the try block, after Validate has accepted
        /// the receipt.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchase)
        {
            Debug.Log("TESTE: Purchase Completed: " + purchase.purchasedProduct.definition.id);

           // Validates receipts locally against the Google Play and Apple key data, expecting the
           // app's own bundle identifier.
           var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
            try
            {
                // On Google Play, result has a single product ID.
                // On Apple stores, receipts contain multiple products.
                var result = validator.Validate(purchase.purchasedProduct.receipt);
                // For informational purposes, we list the receipt(s)
                Debug.Log("TESTE: Receipt is valid. Contents:");

                // Each product ID in the receipt goes through CheckAndroidProduct, so a receipt
                // that lists several products grants all of them in this one call.
                foreach (IPurchaseReceipt productReceipt in result)
                {
                    Debug.Log("TESTE: " + productReceipt.productID + " / " + productReceipt.purchaseDate + " / " + productReceipt.transactionID);
                    CheckAndroidProduct(productReceipt.productID);
                }
            }
            catch (IAPSecurityException)
            {
                // An invalid receipt grants nothing, but the purchase is still completed below.
                Debug.LogError("TESTE: Receipt is invalid");
            }

            // Complete tells Unity IAP the transaction is finished so it is not delivered to
            // ProcessPurchase again; this happens on both the valid and the invalid path.
            return PurchaseProcessingResult.Complete;
        }
        
        /// <summary>
        /// Maps a product ID to its reward. The wait overlay is hidden for every ID, including IDs
        /// that match no case and grant nothing. Most cases then look up a scene object with
        /// GameObject.Find, which returns null when no active object has that name, so the named
        /// screen must be active.
        /// </summary>
        private void CheckAndroidProduct(string id)
        {
            SingletonMonoBehaviour<PleaseWait>.Instance.Hide();

            switch (id)
            {
                // Lives are stored in PlayerPrefs, whose GetInt returns 0 for a missing key: with
                // 5 lives stored the total becomes 8, and with none it becomes 3.
                case "c1"://r$ 2.99 - 3 vidas
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    PlayerPrefs.SetInt(DatabaseConstants.LIVES, PlayerPrefs.GetInt(DatabaseConstants.LIVES) + 3);
                    // Resets the life timeout through NetworkConnection, with LivesCallback as the
                    // response handler.
                    NetworkConnection.Instance.ResetLifeTimeout(LivesCallback);
                    // The refresh runs after the PlayerPrefs write, so the store screen shows the
                    // new total.
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                // Same steps as c1 with a larger pack: 5 stored lives become 17.
                case "c2"://r$ 7.99 - 12 vidas
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    PlayerPrefs.SetInt(DatabaseConstants.LIVES, PlayerPrefs.GetInt(DatabaseConstants.LIVES) + 12);
                    NetworkConnection.Instance.ResetLifeTimeout(LivesCallback);
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                // 5 stored lives become 29.
                case "c3"://r$ 16.99 - 24 vidas
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    PlayerPrefs.SetInt(DatabaseConstants.LIVES, PlayerPrefs.GetInt(DatabaseConstants.LIVES) + 24);
                    NetworkConnection.Instance.ResetLifeTimeout(LivesCallback);
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                // 5 stored lives become 55.
                case "c4"://r$ 24.99 - 50 vidas
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    PlayerPrefs.SetInt(DatabaseConstants.LIVES, PlayerPrefs.GetInt(DatabaseConstants.LIVES) + 50);
                    NetworkConnection.Instance.ResetLifeTimeout(LivesCallback);
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                case "c5"://r$ 3.99 avatars random

                    break;
                case "c6"://r$ 0.99 - 20 diamantes
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    // Hard currency is kept in Database rather than PlayerPrefs: the code reads
                    // it, adds the pack and writes it back, so 30 diamonds become 50.
                    int diamands = Database.Instance.GetHardCurrency();
                    int totalDiamands = diamands + 20;
                    Database.Instance.SetHardCurrency(totalDiamands);
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                case "c7"://r$ 4.99 - 120 diamantes
                    // Switch sections share one scope, so this case reuses diamands and
                    // totalDiamands declared under c6 and only reassigns them; 30 + 120 = 150.
                    diamands = Database.Instance.GetHardCurrency();
                    totalDiamands = diamands + 120;
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    Database.Instance.SetHardCurrency(totalDiamands);
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                case "c8"://r$ 9.99 - 250 diamantes
                    // 30 + 250 = 280.
                    diamands = Database.Instance.GetHardCurrency();
                    totalDiamands = diamands + 250;
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    Database.Instance.SetHardCurrency(totalDiamands);
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                case "c9"://r$ 19.99 - 450 diamantes
                    // 30 + 450 = 480.
                    diamands = Database.Instance.GetHardCurrency();
                    totalDiamands = diamands + 450;
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    Database.Instance.SetHardCurrency(totalDiamands);
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                case "c10"://r$ 39.99 - 1200 diamantes
                    // 30 + 1200 = 1230.
                    diamands = Database.Instance.GetHardCurrency();
                    totalDiamands = diamands + 1200;
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    Database.Instance.SetHardCurrency(totalDiamands);
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                case "c11"://r$ 89.99 - 2500 diamantes
                    // 30 + 2500 = 2530.
                    diamands = Database.Instance.GetHardCurrency();
                    totalDiamands = diamands + 2500;
                    Database.Instance.SetHardCurrency(totalDiamands);
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                // Avatar cases pass the product ID itself to both the avatar screen and Database,
                // so the ID doubles as the avatar key. An active object named AvatarChoseScreen
                // must exist for Find to locate it.
                case "c12"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    // Records the unlock in Database after the screen has opened the avatar.
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                // c13 through c29 repeat c12's steps with their own ID.
                case "c13"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c14"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c15"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c16"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c17"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c18"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c19"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c20"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c21"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c22"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c23"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c24"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c25"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c26"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c27"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c28"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                case "c29"://r$ 0.99 - avatar
                    AudioController.Play("0031_pinball_high_score_sfx_09");
                    GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().OpenAvatar(id);
                    Database.Instance.SetOpenedEntrepreneurs(id);
                    break;
                // Roll-again packs add to the DICE_AGAIN count in PlayerPrefs without playing the
                // purchase sound; with 2 stored, the count becomes 5.
                case "c30"://r$ 0.99 - 3 rollagains
                    PlayerPrefs.SetInt(DatabaseConstants.DICE_AGAIN, PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN)+3);
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                case "c31"://r$ 2.99 - 8 rollagains
                    // 2 stored become 10.
                    PlayerPrefs.SetInt(DatabaseConstants.DICE_AGAIN, PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN) + 8);
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                case "c32"://r$ 7.99 - 20 rollagains
                    // 2 stored become 22.
                    PlayerPrefs.SetInt(DatabaseConstants.DICE_AGAIN, PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN) + 20);
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;
                case "c33"://r$ 16.99 - 50 rollagains
                    // 2 stored become 52.
                    PlayerPrefs.SetInt(DatabaseConstants.DICE_AGAIN, PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN) + 50);
                    GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    break;

            }
        }

        private void CheckIOSProduct(string id)
        {
            SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
        }

        /// <summary>
        /// Starts a purchase by product ID. It does nothing before initialization finishes, and the
        /// outcome arrives later through ProcessPurchase or OnPurchaseFailed rather than as a
        /// return value.
        /// </summary>
        public void PurchaseProduct(string id)
        {
            Debug.Log("TESTE: PURCHASE " + id + " is Init: " + IsInitialized + " - Controller null? " + (_controller == null) + " - Extensions null? " + (_extensions == null));
            if (!IsInitialized) return;
            Debug.Log("TESTE: DO PURCHASE");
            try
            {
                var product = _controller.products.WithID(id);

                // WithID returns null for an ID that was not registered in Init.
                if (product == null)
                {
                    Debug.LogError("TESTE: Item " + id + " not found");
                    return;
                }

                Debug.LogWarning("TESTE: Id: " + product.definition.id + " Store Id: " + product.definition.id + " Is Available: " + product.availableToPurchase);
                Debug.Log("TESTE Product: " + product.transactionID + " " + product.hasReceipt + " " + product.metadata.localizedTitle + " " + product.receipt);
                // Returns before the purchase finishes; any exception thrown here is logged by the
                // catch below.
                _controller.InitiatePurchase(product);

            }
            catch (System.Exception err)
            {
                Debug.LogError("TESTE: Error on Purchase: " + err.Message);
            }
        }

        /// <summary>
        /// Uses the Apple extension, so it needs a finished initialization: _extensions is null
        /// before OnInitialized.
        /// </summary>
        public void RestorePurchases()
        {
            _extensions.GetExtension<IAppleExtensions>().RestoreTransactions((result) => {
                if (result)
                {
                    Debug.Log("TESTE: Restore purchase succes");
                    // On success, the product list is walked again for stored receipts.
                    CheckPurchasedProducts();
                }
                else
                {
                    Debug.LogError("TESTE: RESTORE PURCHASE FAILED");
                }
                // This does not mean anything was restored,
                // merely that the restoration process succeeded.
            });
        }
        private void LivesCallback(string data)
        {

        }
    }
}
