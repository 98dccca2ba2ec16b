/*
 * Represents one selectable avatar on the avatar choice screen. When enabled it fills in a default
 * phrase and shows the localized price of the store product matching PlatformId; Start collects
 * the positive resource values into a dictionary. Clicks go through the AvatarChoseScreen found by
 * name: PreChoseImage and SelectImage highlight the image, and PurchaseItem makes it the chosen
 * avatar and, if not yet opened, starts a purchase unless its SKU is one of two free ones. OpenMe
 * marks it owned and hides its buy button.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

namespace ProjectParadise
{
    public class Avatar : MonoBehaviour
    {

        #region Serialize Parameters
        [SerializeField] private StoreManager storeManager;

        [SerializeField] protected GameObject buyButton;
        [SerializeField] protected string mySKU;
        [SerializeField] protected int id;
        [SerializeField] protected Gender myGender;
        [SerializeField] protected Image avatarImage;
        [SerializeField] protected Button myButton;
        [SerializeField] protected string phrase;
        [SerializeField] protected int peopleResource;
        [SerializeField] protected int naturalResource;
        [SerializeField] protected int talentResource;
        [SerializeField] protected int technologyResource;
        [SerializeField] protected int knowledgeResource;
        [SerializeField] protected UnityEngine.UI.Text price;
        [SerializeField] private Screen storeScreen;
        #endregion

        #region Private Parameters
        /// <summary>
        /// Localized price text, passed to the choice screen with the avatar.
        /// </summary>
        private string myPrice;
        /// <summary>
        /// Whether the player owns this avatar; it hides the buy button and skips the purchase
        /// path.
        /// </summary>
        public bool isOpened = false;
        public string myIDAndroid;
        public string myIDIOS;
        #endregion

        #region hiddenVariables
        /// <summary>
        /// Only resource types with a positive value get a key, filled in Start.
        /// </summary>
        protected Dictionary<ResourceType, int> resources = new Dictionary<ResourceType, int>();
        #endregion

        #region Getters And Setters
        public string SKU
        {
            get { return mySKU; }
        }

        public int ID
        {
            get { return id; }
        }

        public string Phrase
        {
            get { return this.phrase; }
        }

        public int PeopleResource
        {
            get { return this.peopleResource; }
        }

        public int TalentResource
        {
            get { return this.talentResource; }
        }

        public int NaturalResource
        {
            get { return this.naturalResource; }
        }

        public int TechnologyResource
        {
            get { return this.technologyResource; }
        }

        public int KnowledgeResource
        {
            get { return this.knowledgeResource; }
        }


        public Dictionary<ResourceType, int> Resources
        {
            get { return this.resources; }
        }

        public Gender MyGender
        {
            get { return myGender; }
        }

        public Image MyImage
        {
            get { return avatarImage; }
        }

        /// <summary>
        /// Returns myIDAndroid whatever the running platform; this id is matched against store
        /// products and sent to PurchaseProduct.
        /// </summary>
        public string PlatformId
        {
            get
            {
                string myPlatformId = string.Empty;

                myPlatformId = this.myIDAndroid;

                return myPlatformId;
            }
        }
        #endregion

        #region hidden mono functions
        /// <summary>
        /// Runs on every enable, so the price is read again each time. A phrase set in the
        /// inspector is kept; an empty one is loaded by key "Avatar" plus id, so id 3 gives
        /// "Avatar3". The store controller must already hold a product with this store id for the
        /// price to be set.
        /// </summary>
        void OnEnable()
        {
            if (string.IsNullOrEmpty(this.phrase))
            {
                this.phrase = LanguageManager.LoadText("AvatarPhrases", "Avatar" + this.id);
            }

            Product product = StoreManager.Instance._controller.products.all.FirstOrDefault(x => x.definition.storeSpecificId == PlatformId);
            this.price.text = product.metadata.localizedPriceString;
            myPrice = product.metadata.localizedPriceString;
        }

        /// <summary>
        /// Virtual so a subclass can run extra startup steps after calling this base version.
        /// </summary>
        protected virtual void Start()
        {
            if (this.peopleResource > 0)
            {
                resources.Add(ResourceType.PEOPLE, this.peopleResource);
            }
            if (this.naturalResource > 0)
            {
                resources.Add(ResourceType.NATURAL, this.naturalResource);
            }
            if (this.talentResource > 0)
            {
                resources.Add(ResourceType.TALENT, this.talentResource);
            }
            if (this.technologyResource > 0)
            {
                resources.Add(ResourceType.TECHNOLOGY, this.technologyResource);
            }
            if (this.knowledgeResource > 0)
            {
                resources.Add(ResourceType.KNOWLEDGE, this.knowledgeResource);
            }
        }
        #endregion

        #region Open Card
        public void OpenMe()
        {
            this.isOpened = true;
            SetupButtons();
        }
        #endregion

        #region Update
        private void Update()
        {
        }

        /// <summary>
        /// Sets full opacity; DeselectImage drops it to half, so the highlighted avatar stands out.
        /// </summary>
        public void PreChoseImage()
        {
            SetupButtons();
            avatarImage.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1.0f);
            GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().SelectAvatarNewUI(this);
        }

        public void SelectImage()
        {
            SetupButtons();
            avatarImage.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1.0f);
            GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().SetupEntrepreneurCard(this);
        }

        public void CheckConfirmButton()
        {
            GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>().CheckConfirmButton(this);
        }

        public void DeselectImage()
        {
            this.buyButton.SetActive(false);
            avatarImage.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f); ;
        }

        /// <summary>
        /// Shows the buy button only for avatars that are not opened.
        /// </summary>
        protected void SetupButtons()
        {
            if (isOpened)
            {
                this.buyButton.SetActive(false);
            }
            else
            {
                this.buyButton.SetActive(true);
            }
        }

        public void PurchaseItem()
        {
            ChoseAvatar();
        }

        /// <summary>
        /// Plays a click sound, then compares the screen's stored SKU with this one. A new choice
        /// first swaps the displayed image and records the SKU. In both branches an unopened avatar
        /// calls Buy on the screen, and the store purchase runs only for SKUs other than "free1"
        /// and "free2".
        /// </summary>
        protected void ChoseAvatar()
        {
            AudioController.Play("0024_ui_feedback_13");
            AvatarChoseScreen avatarChose = GameObject.Find("AvatarChoseScreen").GetComponent<AvatarChoseScreen>();
            if (avatarChose.avatarChoseSKU != this.mySKU)
            {
                Debug.Log(this.transform.name + " " + this.isOpened);
                avatarChose.ChangeAvatarImage(this.avatarImage, this, this.isOpened, myPrice);
                avatarChose.avatarChoseSKU = this.mySKU;

                if (!this.isOpened)
                {
                    avatarChose.Buy();
                    if(this.SKU!="free1" && this.SKU !="free2")
                    {
						Debug.Log (storeManager);
						Debug.Log (PlatformId);
                        storeManager.PurchaseProduct(PlatformId);
                    }
                }
            }
            else
            {
                if (!this.isOpened)
                {
                    avatarChose.Buy();
                    if (this.SKU != "free1" && this.SKU != "free2")
                    {
						Debug.Log (storeManager);
						Debug.Log (PlatformId);
                        storeManager.PurchaseProduct(PlatformId);
                    }
                }
            }
        }
        #endregion
    }
}
