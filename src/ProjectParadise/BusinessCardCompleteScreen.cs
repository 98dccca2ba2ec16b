namespace ProjectParadise
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;

	/// <summary>
	/// Class resposible for managing the card completed when player get the requirements.
	/// </summary>
	public class BusinessCardCompleteScreen: SingletonMonoBehaviour<BusinessCardCompleteScreen>
	{	
		////---------------------Minimized Card-----------------------
		/// <summary>
		/// The requirements values minimized.
		/// </summary>
		[SerializeField]
		private Text[] _requirementsValuesMinimized;

		/// <summary>
		/// The business image minimized.
		/// </summary>
		[SerializeField]
		private Image _businessImageMinimized;

		/// <summary>
		/// The business name.
		/// </summary>
		[SerializeField]
		private Text _businessName;

		/// <summary>
		/// The business name minimized.
		/// </summary>
		[SerializeField]
		private Text _businessNameMinimized;

		////---------------------Maximized Card-----------------------
		/// <summary>
		/// The business image.
		/// </summary>
		[SerializeField]
		private Image _businessImage;

		/// <summary>
		/// The description.
		/// </summary>
		[SerializeField]
		private Text _textDescription;

		/// <summary>
		/// The requirements values.
		/// </summary>
		[SerializeField]
		private Text[] _requirementsValues;

		/// <summary>
		/// The image ok1.
		/// </summary>
		[SerializeField]
		private Image _imageOk1;

		/// <summary>
		/// The image ok2.
		/// </summary>
		[SerializeField]
		private Image _imageOk2;

		/// <summary>
		/// The image minimized ok1.
		/// </summary>
		[SerializeField]
		private Image _imageMinimizedOk1;

		/// <summary>
		/// The image minimized ok2.
		/// </summary>
		[SerializeField]
		private Image _imageMinimizedOk2;
		/// <summary>
		/// The dice multiply entrepreneur.
		/// </summary>
		[SerializeField]
		private Text _diceMultiplyEntrepreneur;

		/// <summary>
		/// The result entrepreneur.
		/// </summary>
		[SerializeField]
		private Text _resultEntrepreneur;

		/// <summary>
		/// The result investor.
		/// </summary>
		[SerializeField]
		private Text _resultInvestor;

		/// <summary>
		/// The dice multiply investor.
		/// </summary>
		[SerializeField]
		private Text _diceMultiplyInvestor;

		/// <summary>
		/// The territory reward.
		/// </summary>
		[SerializeField]
		private Text _territoryReward;

		/// <summary>
		/// The grid entrepreneur.
		/// </summary>
		[SerializeField]
		private Transform _gridEntrepreneur;

		/// <summary>
		/// The grid entrepreneur porcentage.
		/// </summary>
		[SerializeField]
		private Transform _gridEntrepreneurPorcentage;

		/// <summary>
		/// The grid investor.
		/// </summary>
		[SerializeField]
		private Transform _gridInvestor;

		/// <summary>
		/// The grid investor porcentage.
		/// </summary>
		[SerializeField]
		private Transform _gridInvestorPorcentage;

		/// <summary>
		/// The partner name.
		/// </summary>
		[SerializeField]
		private GameObject _partnerName;

		/// <summary>
		/// The partner porcentage.
		/// </summary>
		[SerializeField]
		private GameObject _partnerPorcentage;

		/// <summary>
		/// The anchor card minimized.
		/// </summary>
		[SerializeField]
		private Transform _anchorCardMinimized;

		/// <summary>
		/// The anchor card maximized.
		/// </summary>
		[SerializeField]
		private Transform _anchorCardMaximized;

		/// <summary>
		/// The minimized card.
		/// </summary>
		[SerializeField]
		private GameObject _cardMinimized;

		/// <summary>
		/// The maximized card.
		/// </summary>
		[SerializeField]
		private GameObject _cardMaximized;

		/// <summary>
		/// The minimized resource1.
		/// </summary>
		[SerializeField]
		private Image _minimizedResource1;

		/// <summary>
		/// The minimized resource2.
		/// </summary>
		[SerializeField]
		private Image _minimizedResource2;

		/// <summary>
		/// The maximized resource1.
		/// </summary>
		[SerializeField]
		private Image _maximizedResource1;

		/// <summary>
		/// The maximized resource2.
		/// </summary>
		[SerializeField]
		private Image _maximizedResource2;

		/// <summary>
		/// The resource technology.
		/// </summary>
		[SerializeField]
		private Sprite _resourceTechnology;

		/// <summary>
		/// The resource natural.
		/// </summary>
		[SerializeField]
		private Sprite _resourceNatural;

		/// <summary>
		/// The resource knowledge.
		/// </summary>
		[SerializeField]
		private Sprite _resourceKnowledge;

		/// <summary>
		/// The resource talent.
		/// </summary>
		[SerializeField]
		private Sprite _resourceTalent;

		/// <summary>
		/// The resource people.
		/// </summary>
		[SerializeField]
		private Sprite _resourcePeople;

		/// <summary>
		/// The button close.
		/// </summary>
		[SerializeField]
		private GameObject _buttonClose;

		/// <summary>
		/// The background.
		/// </summary>
		private GameObject _background;

		/// <summary>
		/// The talent object.
		/// </summary>
		[SerializeField]
		private GameObject _talentObject;

		/// <summary>
		/// The percentage object.
		/// </summary>
		[SerializeField]
		private GameObject _percentageObject;
		
		/// <summary>
		/// The canvas.
		/// </summary>
		[SerializeField]
		private Canvas _canvas;

		/// <summary>
		/// The business card.
		/// </summary>
		private BusinessCard _businessCard;

		/// <summary>
		/// The territory reward1.
		/// </summary>
		[SerializeField]
		private Image _territoryReward1;

		/// <summary>
		/// The panel territory technology.
		/// </summary>
		[SerializeField]
		private GameObject _panelTerritoryTechnology;

		/// <summary>
		/// The panel territory knowledge.
		/// </summary>
		[SerializeField]
		private GameObject _panelTerritoryKnowledge;

		/// <summary>
		/// The panel territory talent.
		/// </summary>
		[SerializeField]
		private GameObject _panelTerritoryTalent;

		/// <summary>
		/// The panel territory people.
		/// </summary>
		[SerializeField]
		private GameObject _panelTerritoryPeople;

		/// <summary>
		/// The panel territory natural.
		/// </summary>
		[SerializeField]
		private GameObject _panelTerritoryNatural;

		/// <summary>
		/// The gold value.
		/// </summary>
		[SerializeField]
		private Text _goldValue;

		/// <summary>
		/// The block panel.
		/// </summary>
		[SerializeField]
		private GameObject _blockPanel;

		/// <summary>
		/// The block world.
		/// </summary>
		[SerializeField]
		private GameObject _blockWorld;

		/// <summary>
		/// The tutorial hand.
		/// </summary>
		[SerializeField]
		private GameObject _tutorialHand;

		/// <summary>
		/// The particle.
		/// </summary>
		[SerializeField]
		private GameObject _particle;

		/// <summary>
		/// The anchor.
		/// </summary>
		[SerializeField]
		private Transform _anchor;

		/// <summary>
		/// The anchor hide.
		/// </summary>
		[SerializeField]
		private Transform _anchorHide;

		/// <summary>
		/// The parent players card.
		/// </summary>
		[SerializeField]
		private Transform _parentPlayersCard;

		/// <summary>
		/// The territory technology.
		/// </summary>
		[SerializeField]
		private Sprite _territoryTechnology;

		/// <summary>
		/// The territory natural.
		/// </summary>
		[SerializeField]
		private Sprite _territoryNatural;

		/// <summary>
		/// The territory knowledge.
		/// </summary>
		[SerializeField]
		private Sprite _territoryKnowledge;

		/// <summary>
		/// The territory talent.
		/// </summary>
		[SerializeField]
		private Sprite _territoryTalent;

		/// <summary>
		/// The territory people.
		/// </summary>
		[SerializeField]
		private Sprite _territoryPeople;

		/// <summary>
		/// The parent territory panel.
		/// </summary>
		[SerializeField]
		private Transform _parentTerritoryPanel;

		/// <summary>
		/// The entrepreneur tutorial hand.
		/// </summary>
		[SerializeField]
		private GameObject _entrepreneurTutorialHand;

		/// <summary>
		/// The investor tutorial hand.
		/// </summary>
		[SerializeField]
		private GameObject _investorTutorialHand;

		/// <summary>
		/// The completed text.
		/// </summary>
		[SerializeField]
		private GameObject _completedText;

		/// <summary>
		/// The next action.
		/// </summary>
		private UnityAction _nextAction;

        public GameObject PercentageObject
        {
            get
            {
                return _percentageObject;
            }
        }

        public Transform CanvasTransform
        {
            get
            {
                return _canvas.transform;
            }
        }
        // ---------------------------------------------------------- MINIMIZED CARD ----------------------------------------------------
        /// <summary>
        /// Start this instance.
        /// </summary>
        private void Start()
        {
            // The screen starts at the minimized anchor. The maximized card is moved to _anchor
            // only when it is filled.
            this.gameObject.transform.position = _anchorCardMinimized.position;
        }

        /// <summary>
        /// Gets the territory resource value.
        /// </summary>
        /// <returns>The territory resource value.</returns>
        /// <param name="territory">Territory.</param>
        /// <param name="resource">Resource.</param>
        public int GetTerritoryResourceValue(Territory territory, string resource)
        {
            // Searching for the territory resources
            foreach (TerritoryResource tr in territory.Resources)
            {
                // If found the resource, return the value of that resource
                if (tr.R.N == resource)
                {
                    // Only the first entry with a matching name is read.
                    return tr.Q;
                }
            }

            // An unknown resource reads as 0, the same as an empty territory.
            return 0;
        }

        /// <summary>
        /// Fills the minimized card.
        /// </summary>
        /// <param name="card">Card.</param>
        public void FillMinimizedCard(BusinessCard card)
        {
            // Getting the business card object
            _businessCard = card;

            // Enabling the minimized card
            _cardMinimized.SetActive(true);

            // Settind the card name
            _businessNameMinimized.text = card.Name;

            // Filling the card image
            _businessImageMinimized.sprite = _businessCard.Icon;

            // Setting the card to the end of the hierarchy
            this.transform.SetAsLastSibling();

            // If is multiplayer...
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                // In multiplayer, without a local territory, the method returns early. The
                // requirement texts, the OK marks and the resource icons keep the previous card's
                // values, and the screen is not activated here.
                if (GameManager.Instance.LocalPlayer.MyTerritory == null)
                {
                    return;
                }

                // Verifying the required values
                _businessCard.SetupRequiredValues(GameManager.Instance.LocalPlayer.MyTerritory);
            }
            else
            {
                // Verifying the required values
                _businessCard.SetupRequiredValues(_businessCard.BusinessOwner.Partner.MyTerritory);
            }

            // Verifying if the value is greater then 0 to input the + signal before the value
            if (card.RequiredResources[0].TotalRequired > 0)
            {
                _imageMinimizedOk1.gameObject.SetActive(false);
                _requirementsValuesMinimized[0].text = "+" + card.RequiredResources[0].TotalRequired;
            }
            else
            {
                // Filling the first requirement inside the card to empty
                _requirementsValuesMinimized[0].text = string.Empty;
                _imageMinimizedOk1.gameObject.SetActive(true);
            }

            // Verifying if and the value is greater then 0 to input the + signal before the value
            if (card.RequiredResources[1].TotalRequired > 0)
            {
                _requirementsValuesMinimized[1].text = "+" + card.RequiredResources[1].TotalRequired;
                _imageMinimizedOk2.gameObject.SetActive(false);
            }
            else
            {
                // Filling the second requirement inside the card to empty
                _requirementsValuesMinimized[1].text = string.Empty;
                _imageMinimizedOk2.gameObject.SetActive(true);
            }

            _minimizedResource1.sprite = GetResourceImage(card.RequiredResources[0].R.N);
            _minimizedResource2.sprite = GetResourceImage(card.RequiredResources[1].R.N);

            // Enabling the minimized card
            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Closes the business card.
        /// </summary>
        public void CloseBusinessCard()
        {
			// Disabling the completed text
			_completedText.SetActive (false);
            // Enabling the minimized version of the card
            _cardMinimized.SetActive(true);
			// Disables the ui business complete screen
			_blockPanel.SetActive(false);
			// Disabling the native unity camera
			_blockWorld.SetActive(false);
            // Playing the sound
            AudioController.Play("0048_switch_slide_3");
            Hashtable hash = new Hashtable();
            //Scale the card to be bigger, like a feedback and them get smaller again, like back to the mouse hands
            hash.Add("x", 0.01f);
            hash.Add("y", 0.01f);
            hash.Add("z", 0.01f);
            hash.Add("time", 0.3f);
            hash.Add("oncompletetarget", this.gameObject);
            // "DisableMaximized" is invoked by name once the 0.3 second shrink ends. The block
            // panels are also turned off right away above, so input is unblocked before the card
            // has finished shrinking.
            hash.Add("oncomplete", "DisableMaximized");
            iTween.ScaleTo(_cardMaximized.gameObject, hash);

            // Moving the maximized card back to the minimized card
			iTween.MoveTo(_cardMaximized.gameObject, _cardMinimized.transform.position, 0.3f);

            // The multipliers are cleared when an investor or an entrepreneur result is shown.
            if (_resultInvestor.text != string.Empty || _resultEntrepreneur.text != string.Empty)
            {
                ClearCardMultiply();
            }

            // The callback is cleared after it runs, so a later DisableCard or second close does
            // not call it again. DisableCard can still run it if this close happens first and the
            // action is set again before those 5 seconds pass.
            if (_nextAction != null)
            {
                _nextAction();
            }
            // Clearing after the call means an action assigned during _nextAction() is discarded.
            _nextAction = null;
        }

        ///--------------------------------------CARD MAXIMIZED--------------------------------------------
        /// <summary>
        /// Opens the completed business. completeCardText
        /// </summary>
        /// <param name="card">Card.</param>
        public void OpenCompletedBusiness(BusinessCard card, UnityAction action)
        {

			// Putting the card's parent last draws it above sibling UI. The completed text is
			// moved last again at the end so it draws over the card.
			_cardMaximized.transform.parent.SetAsLastSibling();
            // Disabling the minimized card
            _cardMinimized.SetActive(false);
            // Enabling the maximized card
            _cardMaximized.SetActive(true);
			// Enables the ui business complete screen
			_blockPanel.SetActive(true);
			// Enabling the business complete screen to block the entire 3d screen
			_blockWorld.SetActive(true);
			// Disabling the end button
			_buttonClose.SetActive(false);
            _nextAction = action;

            // FillMinimizedCard sets _businessCard and activates this object, but it also turns
            // the minimized card on. That is why the maximized visibility is set after it here and
            // in FillCardInformation.
            FillMinimizedCard(card);
			//Enabling the completed text
			_completedText.SetActive (true);
            // Filling the card
            FillCardInformation(card);

            // OpenedCard must follow FillCardInformation, because it reads the result texts and
            // active states written there.
            OpenedCard();

			_completedText.transform.SetAsLastSibling ();
        }

        /// <summary>
        /// This overload also auto-closes after the given seconds, through WaitToClose and
        /// CloseBusinessCard. That close can run the action before DisableCard does.
        /// </summary>
        public void OpenCompletedBusiness(BusinessCard card, float time, UnityAction action)
        {
            // This moves this object's parent, not the maximized card's parent as in the first
            // overload.
            base.transform.parent.SetAsLastSibling();
            // Disabling the minimized card
            _cardMinimized.SetActive(false);
            // Enables the ui business complete screen
            _blockPanel.SetActive(true);
            // Enabling the business complete screen to block the entire 3d screen
            _blockWorld.SetActive(true);
            // Disabling the end button
            _buttonClose.SetActive(false);
            _nextAction = action;

            FillMinimizedCard(card);

            // This repeats what FillMinimizedCard just reversed, so only the maximized card stays
            // visible.
            _cardMinimized.SetActive(false);
            _cardMaximized.SetActive(true);

            //Enabling the completed text
            _completedText.SetActive(true);

            // Filling the card
            FillCardInformation(card);

            OpenedCard();

            _completedText.transform.SetAsLastSibling();

            // The timer starts after the reward animations are queued. A time shorter than about 4
            // seconds closes the card before the rewards are sent, but the iTween callbacks still
            // fire afterwards.
            StartCoroutine(WaitToClose(time));
        }

        /// <summary>
        /// Opens the completed business.
        /// </summary>
        public void OpenCompletedBusiness()
        {
            // Not printing the tutorial card
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
            {
                return;
            }
			// Setting the card to the end of the hierarchy
			_cardMaximized.transform.parent.SetAsLastSibling();
			// Enables the ui business complete screen
			_blockPanel.SetActive(true);
			// Filling the minimized card
			FillMinimizedCard(_businessCard);
			//Disabling the completed text
			_completedText.SetActive(false);
			// Enabling the end button
			_buttonClose.SetActive(true);

			// Disabling the minimized card
			_cardMinimized.SetActive(false);

            // Enabling the maximized card
            _cardMaximized.SetActive(true);

            // Filling the maximized card
            FillCardInformation(_businessCard);
        }

        /// <summary>
        /// Opens the completed business.
        /// </summary>
        /// <param name="card">Card.</param>
        public void OpenCompletedBusiness(BusinessCard card)
        {
            // Setting the card to the end of the hierarchy
            base.transform.parent.SetAsLastSibling();
			// Enabling the ui business complete screen
			_blockPanel.SetActive(true);
			// Enabling the business complete screen to block the entire 3d screen
			_blockWorld.SetActive(true);
			// Filling the minimized card
			FillMinimizedCard(card);
			// Enabling the end button
			_buttonClose.SetActive(true);
            // Disabling the minimized card
            _cardMinimized.SetActive(false);

            // Enabling the maximized card
            _cardMaximized.SetActive(true);
			//Disabling the completed text
			_completedText.SetActive (false);
            // Filling the card
            FillCardInformation(card);

			// This move is the same as the 0.3 second move started inside FillCardInformation.
			// iTween runs both tweens together on the same object.
			iTween.MoveTo(_cardMaximized, _anchor.position, 0.8f);
        }

        /// <summary>
        /// Fills the card information.
        /// </summary>
        /// <param name="card">Card.</param>
        private void FillCardInformation(BusinessCard card)
        {
            // Scale the card to be smaller so it can be presented
            iTween.ScaleTo(_cardMaximized.gameObject, new Vector3(0.80107f, 0.80107f, 0.80107f), 0.3f);
            // This keeps the target scale of about 0.8 while the card moves to _anchor.
            // CloseBusinessCard shrinks the card to 0.01, so this restores it.
            iTween.MoveTo(_cardMaximized.gameObject, _anchor.position, 0.3f);


            // Getting the business card object
            _businessCard = card;

            // Settind the card name
            _businessName.text = card.Name;

            // Filling the description
            _textDescription.text = card.Description;

            // Filling the card image
            _businessImage.sprite = _businessCard.Icon;

            // Here the territory is looked up but never used, so it has no effect on what is
            // displayed.
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(card.BusinessOwnerOnline.PId);
                Territory territory = GameManager.Instance.GameMap.GetTerritory(territoryId);
            }

            // Verifying the value of the card requirement and putting the - or + signal before the value
            if (card.RequiredResources[0].TotalRequired > 0)
            {
                _requirementsValues[0].text = "+" + card.RequiredResources[0].TotalRequired;
                _imageOk1.gameObject.SetActive(false);
            }
            else
            {
                // If the resource is not on the card requirements, put the value to blank
                _requirementsValues[0].text = string.Empty;
                _imageOk1.gameObject.SetActive(true);
            }

            // Verifying the value of the card requirement and putting the - or + signal before the value
            if (card.RequiredResources[1].TotalRequired > 0)
            {
                _requirementsValues[1].text = "+" + card.RequiredResources[1].TotalRequired;
                _imageOk2.gameObject.SetActive(false);
            }
            else
            {
                // If the resource is not on the card requirements, put the value to blank
                _requirementsValues[1].text = string.Empty;
                _imageOk2.gameObject.SetActive(true);
            }

            _maximizedResource1.sprite = GetResourceImage(card.RequiredResources[0].R.N);
            _maximizedResource2.sprite = GetResourceImage(card.RequiredResources[1].R.N);

            // Filling the dices multiply
            _diceMultiplyEntrepreneur.text = "X " + card.EntrepreneurRewardMultiply;
            _diceMultiplyInvestor.text = "X " + card.InvestorRewardMultiply;

            // Filling the value in the done rewards
            if (card.EntrepreneurValue > 0)
            {
                _resultEntrepreneur.gameObject.SetActive(true);
                _diceMultiplyEntrepreneur.text = "X " + card.EntrepreneurRewardMultiply + "=";
                // The shown result is value × multiplier, for example 3 × 4 = 12. The talent
                // actually sent is split further by each partner's percentage in
                // Utils.GetBonusValue.
                _resultEntrepreneur.text = string.Empty + (card.EntrepreneurValue * card.EntrepreneurRewardMultiply);
            }

            // Filling the value in the done rewards
            if (card.InvestorValue > 0)
            {
                _resultInvestor.gameObject.SetActive(true);
                _diceMultiplyInvestor.text = "X " + card.InvestorRewardMultiply + "=";
                _resultInvestor.text = string.Empty + (card.InvestorValue * card.InvestorRewardMultiply);
            }

            // Filling the reward in the completed business

            // Filling the value of the territory reward
            _territoryReward.text = "+" + card.RewardResource.Q;
            _territoryReward1.sprite = GetResourceImage(card.RewardResource.R.N);
            // Clear all the children in grid
            for (int i = _gridEntrepreneur.childCount - 1; i >= 0; i--)
            {
                Destroy(_gridEntrepreneur.GetChild(i).gameObject);
            }

            // Clear all the children in grid
            for (int i = _gridEntrepreneurPorcentage.childCount - 1; i >= 0; i--)
            {
                Destroy(_gridEntrepreneurPorcentage.GetChild(i).gameObject);
            }
			
            // Clear all the children in grid
            for (int i = _gridInvestor.childCount - 1; i >= 0; i--)
            {
                Destroy(_gridInvestor.GetChild(i).gameObject);
            }
			
            // Clear all the children in grid
            for (int i = _gridInvestorPorcentage.childCount - 1; i >= 0; i--)
            {
                Destroy(_gridInvestorPorcentage.GetChild(i).gameObject);
            }

            // Verifying if tutorial or singleplayer
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                // The owner row comes first, then one row per partner, in list order. A share of 0
                // gets no row in either grid, which keeps the names and percentage grids aligned.
                if (card.BusinessOwnerOnline.EP > 0)
                {
                    GameObject go = Instantiate(_partnerName, _gridEntrepreneur.position, _gridEntrepreneur.rotation) as GameObject;
                    go.transform.SetParent(_gridEntrepreneur);
                    // Copying the grid's scale counters the canvas scale inherited through
                    // SetParent.
                    go.transform.localScale = _gridEntrepreneur.localScale;
                    go.GetComponent<Text>().text = GameManager.Instance.GetPlayerNameColoredOnline(card.BusinessOwnerOnline.PId);

                    GameObject porcentage = Instantiate(_partnerPorcentage, _gridEntrepreneurPorcentage.position, _gridEntrepreneurPorcentage.rotation) as GameObject;
                    porcentage.transform.SetParent(_gridEntrepreneurPorcentage);
                    porcentage.transform.localScale = _gridEntrepreneurPorcentage.localScale;
                    porcentage.GetComponent<Text>().text = card.BusinessOwnerOnline.EP + "%";
                }

                if (card.BusinessOwnerOnline.IP > 0)
                {
                    GameObject go = Instantiate(_partnerName, _gridInvestor.position, _gridInvestor.rotation) as GameObject;
                    go.transform.SetParent(_gridInvestor);
                    go.transform.localScale = _gridInvestor.localScale;
                    go.GetComponent<Text>().text = GameManager.Instance.GetPlayerNameColoredOnline(card.BusinessOwnerOnline.PId);

                    GameObject porcentage = Instantiate(_partnerPorcentage, _gridInvestorPorcentage.position, _gridInvestorPorcentage.rotation) as GameObject;
                    porcentage.transform.SetParent(_gridInvestorPorcentage);
                    porcentage.transform.localScale = _gridInvestorPorcentage.localScale;
                    porcentage.GetComponent<Text>().text = card.BusinessOwnerOnline.IP + "%";
                }

                // Verifying all the player partners to fill the grid
                foreach (PartnerDataOnline pd in card.PartnersOnline)
                {
                    if (pd.EP > 0)
                    {
                        GameObject go = Instantiate(_partnerName, _gridEntrepreneur.position, _gridEntrepreneur.rotation) as GameObject;
                        go.transform.SetParent(_gridEntrepreneur);
                        go.transform.localScale = _gridEntrepreneur.localScale;
                        go.GetComponent<Text>().text = GameManager.Instance.GetPlayerNameColoredOnline(pd.PId);

                        GameObject porcentage = Instantiate(_partnerPorcentage, _gridEntrepreneurPorcentage.position, _gridEntrepreneurPorcentage.rotation) as GameObject;
                        porcentage.transform.SetParent(_gridEntrepreneurPorcentage);
                        porcentage.transform.localScale = _gridEntrepreneurPorcentage.localScale;
                        porcentage.GetComponent<Text>().text = pd.EP + "%";
                    }

                    if (pd.IP > 0)
                    {
                        GameObject go = Instantiate(_partnerName, _gridInvestor.position, _gridInvestor.rotation) as GameObject;
                        go.transform.SetParent(_gridInvestor);
                        go.transform.localScale = _gridInvestor.localScale;
                        go.GetComponent<Text>().text = GameManager.Instance.GetPlayerNameColoredOnline(pd.PId);

                        GameObject porcentage = Instantiate(_partnerPorcentage, _gridInvestorPorcentage.position, _gridInvestorPorcentage.rotation) as GameObject;
                        porcentage.transform.SetParent(_gridInvestorPorcentage);
                        porcentage.transform.localScale = _gridInvestorPorcentage.localScale;
                        porcentage.GetComponent<Text>().text = pd.IP + "%";
                    }
                }
            }
            else
            {
                if (card.BusinessOwner.EntrepreneurPercentage > 0)
                {
                    GameObject go = Instantiate(_partnerName, _gridEntrepreneur.position, _gridEntrepreneur.rotation) as GameObject;
                    go.transform.SetParent(_gridEntrepreneur);
                    go.transform.localScale = _gridEntrepreneur.localScale;
                    go.GetComponent<Text>().text = card.BusinessOwner.Partner.Name;

                    GameObject porcentage = Instantiate(_partnerPorcentage, _gridEntrepreneurPorcentage.position, _gridEntrepreneurPorcentage.rotation) as GameObject;
                    porcentage.transform.SetParent(_gridEntrepreneurPorcentage);
                    porcentage.transform.localScale = _gridEntrepreneurPorcentage.localScale;
                    porcentage.GetComponent<Text>().text = card.BusinessOwner.EntrepreneurPercentage + "%";
                }

                if (card.BusinessOwner.InvestorPercentage > 0)
                {
                    GameObject go = Instantiate(_partnerName, _gridInvestor.position, _gridInvestor.rotation) as GameObject;
                    go.transform.SetParent(_gridInvestor);
                    go.transform.localScale = _gridInvestor.localScale;
                    go.GetComponent<Text>().text = card.BusinessOwner.Partner.Name;

                    GameObject porcentage = Instantiate(_partnerPorcentage, _gridInvestorPorcentage.position, _gridInvestorPorcentage.rotation) as GameObject;
                    porcentage.transform.SetParent(_gridInvestorPorcentage);
                    porcentage.transform.localScale = _gridInvestorPorcentage.localScale;
                    porcentage.GetComponent<Text>().text = card.BusinessOwner.InvestorPercentage + "%";
                }

                // Verifying all the player partners to fill the grid
                foreach (PartnerData pd in card.Partners)
                {
                    if (pd.EntrepreneurPercentage > 0)
                    {
                        GameObject go = Instantiate(_partnerName, _gridEntrepreneur.position, _gridEntrepreneur.rotation) as GameObject;
                        go.transform.SetParent(_gridEntrepreneur);
                        go.transform.localScale = _gridEntrepreneur.localScale;
                        go.GetComponent<Text>().text = pd.Partner.Name;

                        GameObject porcentage = Instantiate(_partnerPorcentage, _gridEntrepreneurPorcentage.position, _gridEntrepreneurPorcentage.rotation) as GameObject;
                        porcentage.transform.SetParent(_gridEntrepreneurPorcentage);
                        porcentage.transform.localScale = _gridEntrepreneurPorcentage.localScale;
                        porcentage.GetComponent<Text>().text = pd.EntrepreneurPercentage + "%";
                    }

                    if (pd.InvestorPercentage > 0)
                    {
                        GameObject go = Instantiate(_partnerName, _gridInvestor.position, _gridInvestor.rotation) as GameObject;
                        go.transform.SetParent(_gridInvestor);
                        go.transform.localScale = _gridInvestor.localScale;
                        go.GetComponent<Text>().text = pd.Partner.Name;

                        GameObject porcentage = Instantiate(_partnerPorcentage, _gridInvestorPorcentage.position, _gridInvestorPorcentage.rotation) as GameObject;
                        porcentage.transform.SetParent(_gridInvestorPorcentage);
                        porcentage.transform.localScale = _gridInvestorPorcentage.localScale;
                        porcentage.GetComponent<Text>().text = pd.InvestorPercentage + "%";
                    }
                }
            }

            AudioController.Play("0048_switch_slide_3");

            // Disabling the minimized card
            _cardMinimized.SetActive(false);
            // Enabling the maximized card
            _cardMaximized.SetActive(true);
        }

        /// <summary>
        /// Animates the opened card and starts sending the rewards.
        /// </summary>
        private void OpenedCard()
        {
			// Setting the card to the end of the hierarchy
			_cardMaximized.transform.SetAsLastSibling();
			_parentPlayersCard.SetAsLastSibling ();

			// If there is something on the resultEntrepreneur or resultInvestor, send to the play resources coroutine
			if (_resultEntrepreneur.IsActive() || string.Empty != _resultInvestor.text) {
				// If will not have the investor reward, send the entrepreneur reward to the player
				if (string.Empty == _resultInvestor.text)
				{
					if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial) {
						_entrepreneurTutorialHand.SetActive (true);
					}
					StartCoroutine(WaitParticle(_resultEntrepreneur.transform, 2f));
					Hashtable hash = new Hashtable();
					hash.Add("x", 4);
					hash.Add("y", 4);
					hash.Add("z", 4);
					hash.Add("time", 2f);
					hash.Add("delay", 2f);
					hash.Add("oncompletetarget", this.gameObject);
					// iTween calls "CallEntrepreneurResources" by name through SendMessage on this
					// object, so renaming that private method silently stops the entrepreneur
					// rewards. The 2 second delay matches the WaitParticle wait, so the particle
					// appears as the punch starts.
					hash.Add("oncomplete", "CallEntrepreneurResources");
					iTween.PunchScale(_resultEntrepreneur.gameObject, hash);
				}
				else
				{
					if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial) {
						_entrepreneurTutorialHand.SetActive (false);
						_investorTutorialHand.SetActive (true);
					}
					StartCoroutine(WaitParticle(_resultInvestor.transform, 2f));
					Hashtable hash = new Hashtable();
					hash.Add("x", 4);
					hash.Add("y", 4);
					hash.Add("z", 4);
					hash.Add("time", 2f);
					hash.Add("delay", 2f);
					hash.Add("oncompletetarget", this.gameObject);
					// "CallInvestorResources" is found by name through SendMessage, as above. This
					// branch runs only the investor rewards. The entrepreneur coroutine is never
					// started when an investor result exists, so the entrepreneur share is not
					// animated on this path.
					hash.Add("oncomplete", "CallInvestorResources");
					iTween.PunchScale(_resultInvestor.gameObject, hash);
				}
			}

			// This checks text, while the check above checks active state. A card with no
			// entrepreneur value keeps an empty result, so the OK marks pulse instead. PunchOK is
			// reached by name through iTween.
			if (_resultEntrepreneur.text == string.Empty)
			{
				Hashtable hash = new Hashtable();
				hash.Add("x", 2);
				hash.Add("y", 2);
				hash.Add("z", 2);
				hash.Add("time", 1f);
				hash.Add("delay", 2f);
				hash.Add("oncompletetarget", this.gameObject);
				hash.Add("oncomplete", "PunchOK");
				iTween.PunchScale(_imageOk1.gameObject, hash);
			}
        }

        /// <summary>
        /// Calls the entrepreneur resources.
        /// </summary>
        private void CallEntrepreneurResources()
        {
            StartCoroutine(SendEntrepreneurResources());
        }

        /// <summary>
        /// Sends the entrepreneur resources.
        /// </summary>
        /// <returns>The entrepreneur resources.</returns>
        private IEnumerator SendEntrepreneurResources()
        {
            // Verifying if MultiplayerState
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                if (_businessCard.BusinessOwnerOnline.EP > 0)
                {
                    // Instantiating the talent object to give to player
                    GameObject talent = Instantiate(_percentageObject, _resultEntrepreneur.gameObject.transform.position, _resultEntrepreneur.gameObject.transform.rotation) as GameObject;
                    talent.transform.SetParent(_canvas.transform);

                    // Verifying the value the player will get
                    int valueTalent = Utils.GetBonusValue(_businessCard.EntrepreneurValue, _businessCard.EntrepreneurRewardMultiply, _businessCard.BusinessOwnerOnline.EP);
                    string spawnText = "+" + valueTalent;
                    talent.GetComponent<CardSendResource>().Send(PlayersCardsManager.Instance.ListCards[0].transform.position, 1, spawnText);

                    // Playing the sound
                    AudioController.Play("0038_wire_whoosh");
                }



                // Online partners are matched by player id, and cards without an online player are
                // skipped. A partner with no matching card gets nothing animated.
                foreach (PartnerDataOnline partnerData in _businessCard.PartnersOnline)
                {
                    if (partnerData.EP > 0)
                    {
                        // Verifying all players cards
                        foreach (PlayerCard playerCard in PlayersCardsManager.Instance.ListCards)
                        {
                            // If the card doesnt have player, donOnlinet calculate
                            if (playerCard.PlayerOnline == null)
                            {
                                continue;
                            }

                            // Verifying if the player card and player partner have the same name
                            if (partnerData.PId == playerCard.PlayerOnline.ID)
                            {
                                // Instantiating the talent object to give to player
                                GameObject talent = Instantiate(_percentageObject, _resultEntrepreneur.gameObject.transform.position, _resultEntrepreneur.gameObject.transform.rotation) as GameObject;
                                talent.transform.SetParent(_canvas.transform);

                                // Verifying the value the partner will get
                                int valueTalent = Utils.GetBonusValue(_businessCard.EntrepreneurValue, _businessCard.EntrepreneurRewardMultiply, partnerData.EP);
                                string spawnText = "+" + valueTalent;
                                talent.GetComponent<CardSendResource>().Send(playerCard.transform.position, 0, spawnText);

                                // Playing the sound
                                AudioController.Play("0038_wire_whoosh");

                                // Depois de achar o parceiro para enviar, finalizar o loop dos cartões de players
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                if (_businessCard.BusinessOwner.EntrepreneurPercentage > 0)
                {
                    // Instantiating the talent object to give to player
                    GameObject talent = Instantiate(_percentageObject, _resultEntrepreneur.gameObject.transform.position, _resultEntrepreneur.gameObject.transform.rotation) as GameObject;
                    talent.transform.SetParent(_canvas.transform);

                    // Verifying the value the player will get
                    int valueTalent = Utils.GetBonusValue(_businessCard.EntrepreneurValue, _businessCard.EntrepreneurRewardMultiply, _businessCard.BusinessOwner.EntrepreneurPercentage);
                    string spawnText = "+" + valueTalent;
                    talent.GetComponent<CardSendResource>().Send(PlayersCardsManager.Instance.ListCards[0].transform.position, 1, spawnText);

                    // Playing the sound
                    AudioController.Play("0038_wire_whoosh");
                }

                // Giving talent to the player partners
                foreach (PartnerData partnerData in _businessCard.Partners)
                {
                    if (partnerData.EntrepreneurPercentage > 0)
                    {
                        // Verifying all players cards
                        foreach (PlayerCard playerCard in PlayersCardsManager.Instance.ListCards)
                        {
                            // Verifying if the player card and player partner have the same name
                            if (partnerData.Partner == playerCard.Player)
                            {
                                // Instantiating the talent object to give to player
                                GameObject talent = Instantiate(_percentageObject, _resultEntrepreneur.gameObject.transform.position, _resultEntrepreneur.gameObject.transform.rotation) as GameObject;
                                talent.transform.SetParent(_canvas.transform);

                                // Verifying the value the partner will get
                                int valueTalent = Utils.GetBonusValue(_businessCard.EntrepreneurValue, _businessCard.EntrepreneurRewardMultiply, partnerData.EntrepreneurPercentage);
                                string spawnText = "+" + valueTalent;
                                talent.GetComponent<CardSendResource>().Send(playerCard.transform.position, 0, spawnText);

                                // Playing the sound
                                AudioController.Play("0038_wire_whoosh");
                            }
                        }
                    }
                }
            }

            // The wait lets the flights arrive before the talent totals refresh. Only the investor
            // path goes on to the territory reward.
            yield return new WaitForSeconds(2f);
            PlayersCardsManager.Instance.UpdateTalentValues();
        }

        private void CallInvestorResources()
        {
            StartCoroutine(SendInvestorResources());
        }

        private IEnumerator SendInvestorResources()
        {
            // Verifying if MultiplayerState
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                if (_businessCard.BusinessOwnerOnline.IP > 0)
                {
                    // Instantiating the talent object to give to player
                    GameObject talent = Instantiate(_percentageObject, _resultInvestor.gameObject.transform.position, _resultInvestor.gameObject.transform.rotation) as GameObject;
                    talent.transform.SetParent(_canvas.transform);

                    // Verifying the value the player will get
                    int valueTalent = Utils.GetBonusValue(_businessCard.InvestorValue, _businessCard.InvestorRewardMultiply, _businessCard.BusinessOwnerOnline.IP);
                    string spawnText = "+" + valueTalent;
                    talent.GetComponent<CardSendResource>().Send(PlayersCardsManager.Instance.ListCards[0].transform.position, 1, spawnText);

                    // Playing the sound
                    AudioController.Play("0038_wire_whoosh");
                }

                foreach (PartnerDataOnline partnerData in _businessCard.PartnersOnline)
                {
                    if (partnerData.IP > 0)
                    {
                        // Verifying all players cards
                        foreach (PlayerCard playerCard in PlayersCardsManager.Instance.ListCards)
                        {
                            // If the card doesnt have player, donOnlinet calculate
                            if (playerCard.PlayerOnline == null)
                            {
                                continue;
                            }

                            // Verifying if the player card and player partner have the same name
                            if (partnerData.PId == playerCard.PlayerOnline.ID)
                            {
                                // Instantiating the talent object to give to player
                                GameObject talent = Instantiate(_percentageObject, _resultInvestor.gameObject.transform.position, _resultInvestor.gameObject.transform.rotation) as GameObject;
                                talent.transform.SetParent(_canvas.transform);

                                // Verifying the value the partner will get
                                int valueTalent = Utils.GetBonusValue(_businessCard.InvestorValue, _businessCard.InvestorRewardMultiply, partnerData.IP);
                                string spawnText = "+" + valueTalent;
                                talent.GetComponent<CardSendResource>().Send(playerCard.transform.position, 0, spawnText);

                                // Playing the sound
                                AudioController.Play("0038_wire_whoosh");

                                // Depois de achar o parceiro para enviar, finalizar o loop dos cartões de players
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                if (_businessCard.BusinessOwner.InvestorPercentage > 0)
                {
                    // Instantiating the talent object to give to player
                    GameObject talent = Instantiate(_percentageObject, _resultInvestor.gameObject.transform.position, _resultInvestor.gameObject.transform.rotation) as GameObject;
                    talent.transform.SetParent(_canvas.transform);

                    // Verifying the value the player will get
                    int valueTalent = Utils.GetBonusValue(_businessCard.InvestorValue, _businessCard.InvestorRewardMultiply, _businessCard.BusinessOwner.InvestorPercentage);
                    string spawnText = "+" + valueTalent;
                    talent.GetComponent<CardSendResource>().Send(PlayersCardsManager.Instance.ListCards[0].transform.position, 1, spawnText);

                    // Playing the sound
                    AudioController.Play("0038_wire_whoosh");
                }

                // Giving talent to the player partners
                foreach (PartnerData partnerData in _businessCard.Partners)
                {
                    if (partnerData.InvestorPercentage > 0)
                    {
                        // Verifying all players cards
                        foreach (PlayerCard playerCard in PlayersCardsManager.Instance.ListCards)
                        {
                            // Verifying if the player card and player partner have the same name
                            if (partnerData.Partner == playerCard.Player)
                            {
                                // Instantiating the talent object to give to player
                                GameObject talent = Instantiate(_percentageObject, _resultInvestor.gameObject.transform.position, _resultInvestor.gameObject.transform.rotation) as GameObject;
                                talent.transform.SetParent(_canvas.transform);

                                // Verifying the value the partner will get
                                int valueTalent = Utils.GetBonusValue(_businessCard.InvestorValue, _businessCard.InvestorRewardMultiply, partnerData.InvestorPercentage);
                                string spawnText = "+" + valueTalent;
                                talent.GetComponent<CardSendResource>().Send(playerCard.transform.position, 0, spawnText);

                                // Playing the sound
                                AudioController.Play("0038_wire_whoosh");
                            }
                        }
                    }
                }
            }

            yield return new WaitForSeconds(2f);
            PlayersCardsManager.Instance.UpdateTalentValues();

            // The territory reward step starts only from the mentor tip's callback, so this tip is
            // the sole path from the investor rewards to SendTerritoryResources and DisableCard.
            // If the tip is removed or its callback is never invoked, the resource is not added to
            // the territory and the screen stays open.
            MentorManager.Instance.OpenMentorTip(string.Format(LanguageManager.LoadText("Mentor", "CompleteBusiness", "BusinessCompletedTerritory"), _businessCard.RewardResource.Q, LanguageManager.LoadText("General", _businessCard.RewardResource.R.N)), 20f, CallWaitToSendTerritory, MentorType.NORMAL);
        }

        /// <summary>
        /// Punches the OK.
        /// </summary>
        private void PunchOK()
        {
            StartCoroutine(WaitPunchOK());
        }

        /// <summary>
        /// Waits the punch O.
        /// </summary>
        /// <returns>The punch O.</returns>
        private IEnumerator WaitPunchOK()
        {
            AudioController.Play("0019_a_time_low");
            // The particle uses the talent panel's rotation. The translation of -50 moves it in
            // front of the UI.
            GameObject particleNumber = Instantiate(_particle, _imageOk1.transform.position, _panelTerritoryTalent.transform.rotation) as GameObject;
            particleNumber.transform.SetParent(_canvas.transform);
            particleNumber.transform.localScale = this.transform.localScale;
            particleNumber.transform.Translate(0, 0, -50);
            yield return new WaitForSeconds(0.5f);
            AudioController.Play("0019_a_time_low");
            GameObject particleNumber2 = Instantiate(_particle, _imageOk2.transform.position, _panelTerritoryTalent.transform.rotation) as GameObject;
            particleNumber2.transform.SetParent(_canvas.transform);
            particleNumber2.transform.localScale = this.transform.localScale;
            particleNumber2.transform.Translate(0, 0, -50);

            // This second punch has no callback, so the no-result path stops here. It never
            // reaches the territory reward or DisableCard.
            iTween.PunchScale(_imageOk2.gameObject, new Vector3(2, 2, 2), 1f);
        }

        /// <summary>
        /// Calls the wait to send territory.
        /// </summary>
        private void CallWaitToSendTerritory()
        {
            StartCoroutine(SendTerritoryResources());
        }

        /// <summary>
        /// Punches the territory.
        /// </summary>
        private void PunchTerritory()
        {
            Hashtable hash = new Hashtable();
            hash.Add("x", 2);
            hash.Add("y", 2);
            hash.Add("z", 2);
            hash.Add("time", 1f);
            hash.Add("oncompletetarget", this.gameObject);
            // "SendTerritoryResources" names a coroutine. Calling it by name through iTween's
            // SendMessage does not run it as a coroutine.
            hash.Add("oncomplete", "SendTerritoryResources");
            iTween.PunchScale(_territoryReward.gameObject, hash);
        }

        /// <summary>
        /// Sends the territory resources.
        /// </summary>
        /// <returns>The territory resources.</returns>
        private IEnumerator SendTerritoryResources()
        {
            // This hides the investor hand that the tutorial shows in OpenedCard, before the
            // territory reward flies.
            _investorTutorialHand.SetActive (false);
            yield return new WaitForSeconds(1f);

            _parentTerritoryPanel.SetAsLastSibling();

            // Instantiating the talent object to give to player

            GameObject talent = Instantiate(_talentObject, _territoryReward1.gameObject.transform.position, _territoryReward1.gameObject.transform.rotation) as GameObject;
            talent.transform.SetParent(_canvas.transform);
            // The reward is matched by a case-insensitive substring, and the first match wins in
            // this order. A name matching none of them gets no sprite and no Send, but its
            // quantity is still added below.
            if (_businessCard.RewardResource.R.N.ToLower().Contains("technology"))
            {
                        talent.GetComponent<Image>().sprite = _territoryTechnology;
                talent.GetComponent<CardSendResource>().Send(TerritoryPanel.Instance.Technology.transform.position, 3, "+" + _businessCard.RewardResource.Q);
            }
            else if (_businessCard.RewardResource.R.N.ToLower().Contains("knowledge"))
            {
                        talent.GetComponent<Image>().sprite = _territoryKnowledge;
                talent.GetComponent<CardSendResource>().Send(TerritoryPanel.Instance.Knowledge.transform.position, 3, "+" + _businessCard.RewardResource.Q);
            }
            else if (_businessCard.RewardResource.R.N.ToLower().Contains("talent"))
            {
                        talent.GetComponent<Image>().sprite = _territoryTalent;
                talent.GetComponent<CardSendResource>().Send(TerritoryPanel.Instance.Talent.transform.position, 3, "+" + _businessCard.RewardResource.Q);
            }
            else if (_businessCard.RewardResource.R.N.ToLower().Contains("people"))
            {
                        talent.GetComponent<Image>().sprite = _territoryPeople;
                talent.GetComponent<CardSendResource>().Send(TerritoryPanel.Instance.People.transform.position, 3, "+" + _businessCard.RewardResource.Q);
            }
            else if (_businessCard.RewardResource.R.N.ToLower().Contains("natural"))
            {
                        talent.GetComponent<Image>().sprite = _territoryNatural;
                talent.GetComponent<CardSendResource>().Send(TerritoryPanel.Instance.Natural.transform.position, 3, "+" + _businessCard.RewardResource.Q);
            }

            // Multiplayer credits the local player's territory, and single player credits the
            // human player. This is independent of the card owner used for the requirements in
            // FillMinimizedCard.
            Territory territory = SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer ? GameManager.Instance.LocalPlayer.MyTerritory : GameManager.Instance.HumanPlayer.MyTerritory;
            if (territory == null)
            {
                StartCoroutine(DisableCard());
                yield break;
            }

			foreach(TerritoryResource territoryResource in territory.Resources)
			{
				// Only an exact, case-sensitive name match is credited, unlike the substring match
				// above, and only the first matching entry is. If the territory has no entry for
				// the resource, nothing is added, but the data is still saved.
				if(territoryResource.R.N == _businessCard.RewardResource.R.N)
				{
					territoryResource.Q += _businessCard.RewardResource.Q;
					break;
				}
			}

			// Saving happens before the 0.8 second wait, so the stored value is updated even if
			// the panel refresh below never runs.
			territory.SaveOnlineData();
			AudioController.Play("0038_wire_whoosh");

			yield return new WaitForSeconds(0.8f);
			TerritoryPanel.Instance.SetTerritoryPanelValues();
            

            StartCoroutine(DisableCard());
        }

        /// <summary>
        /// Sends the gold.
        /// </summary>
        /// <returns>The gold.</returns>
        private IEnumerator SendGold()
        {
            yield return new WaitForSeconds(0.5f);

            StartCoroutine(DisableCard());
        }

        /// <summary>
        /// Gets the resource image.
        /// </summary>
        /// <returns>The resource image.</returns>
        /// <param name="name">Name.</param>
        private Sprite GetResourceImage(string name)
        {
            // Getting the first image related to the resource
            if (name.ToLower().Contains("technology"))
            {
                return _resourceTechnology;
            }
            if (name.ToLower().Contains("natural"))
            {
                return _resourceNatural;
            }
            if (name.ToLower().Contains("knowledge"))
            {
                return _resourceKnowledge;
            }
            if (name.ToLower().Contains("people"))
            {
                return _resourcePeople;
            }
            if (name.ToLower().Contains("talent"))
            {
                return _resourceTalent;
            }
            return _resourceTalent;
        }

        private IEnumerator WaitToClose(float time)
        {
            yield return new WaitForSeconds(time);
            CloseBusinessCard();
        }


        /// <summary>
        /// Clears the card multiply.
        /// </summary>
        private void ClearCardMultiply()
        {
            _diceMultiplyEntrepreneur.text = string.Empty;
            _diceMultiplyInvestor.text = string.Empty;

            _resultEntrepreneur.text = string.Empty;
            // The investor result keeps its active state and only its text is cleared. OpenedCard
            // treats empty text as no investor result.
            _resultEntrepreneur.gameObject.SetActive(false);
            _resultInvestor.text = string.Empty;
        }

        private void CallDisableCard()
        {
            StartCoroutine(DisableCard());
        }

        /// <summary>
        /// Coroutine that waits for the end of the business
        /// </summary>
        private IEnumerator DisableCard()
        {
            // The 5 second hold lets the flying reward icons and the territory panel update finish
            // while the card stays visible, before everything is hidden.
            yield return new WaitForSeconds(5);
            // Clearing the business completed card
            _resultEntrepreneur.text = string.Empty;
            _resultEntrepreneur.gameObject.SetActive(false);
            _resultInvestor.text = string.Empty;
            // Disabling the minimized card
            _cardMinimized.SetActive(false);
            // Disabling the maximized card
            _cardMaximized.SetActive(false);
            //Disabling the completed text
            _completedText.SetActive(false);
            // Disabling the ui business complete screen
            _blockPanel.SetActive(false);
            // Disabling the business complete screen that blocks the entire 3d screen
            _blockWorld.SetActive(false);
            // This is the same one-shot rule as in CloseBusinessCard. Whichever of the two runs
            // first consumes the action.
            if (_nextAction != null)
            {
                _nextAction();
            }
            _nextAction = null;
        }

        /// <summary>
        /// Presents the business card.
        /// </summary>
        public void PresentBusinessCard()
        {
            _tutorialHand.SetActive(true);
        }

        /// <summary>
        /// Closes the presentation.
        /// </summary>
        public void ClosePresentation()
        {
            _tutorialHand.SetActive(false);
        }

        /// <summary>
        /// Waits the particle.
        /// </summary>
        /// <returns>The particle.</returns>
        /// <param name="positionParticle">Position particle.</param>
        /// <param name="time">Time.</param>
        private IEnumerator WaitParticle(Transform positionParticle, float time)
        {
            yield return new WaitForSeconds(time);
            AudioController.Play("0028_slot_machine_ui_21");
            GameObject particleNumber = Instantiate(_particle, positionParticle.position, positionParticle.rotation) as GameObject;
            particleNumber.transform.SetParent(_canvas.transform);
            // This matches this screen's scale, so the particle is not resized by the canvas. The
            // translation of -50 brings it forward.
            particleNumber.transform.localScale = this.transform.localScale;
            particleNumber.transform.Translate(0, 0, -50);
        }

        /// <summary>
        /// Disables the maximized.
        /// </summary>
        private void DisableMaximized()
        {
            // Disabling the ui business complete screen
            _blockPanel.SetActive(false);
            // Disabling the native unity camera
            _blockWorld.SetActive(false);
            // Enabling the minimized card
            _cardMinimized.SetActive(true);
            _cardMaximized.SetActive(false);
            //Disabling the completed text
            _completedText.SetActive(false);
        }

        /// <summary>
        /// Enables the maximized.
        /// </summary>
        private void EnableMaximized()
        {
            _cardMaximized.SetActive(true);
        }
    }
}
