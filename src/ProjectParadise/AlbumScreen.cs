/*
 * Builds and runs an album screen of business cards, challenge trophies and missions, plus player
 * statistics read from PersistentData. OnEnable clears old trophy and mission children and writes
 * the statistics. When the initial screen is inactive, it also rebuilds the card strip from
 * business card JSON. It sets a flag that makes a later Update build missions and trophies from
 * challenge JSON once. MaximizeCard, FacebookShare and the share callback pass the selected card
 * id and title through fields, and a comma-separated player preference of shared ids decides
 * whether the share button appears.
 */
using System;
using Facebook.Unity;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class AlbumScreen : Screen
    {
        #region VARS
        #region PUBLIC
        #endregion

        #region PRIVATE

        #region SERIALLZED Only
        [SerializeField]
        private Text quanitityCards, quanitityTrophies;
        [SerializeField]
        private GameObject initialScreen;
        [SerializeField]
        private List<Sprite> trophysSprites = new List<Sprite>();
        [SerializeField]
        private List<GameObject> titles = new List<GameObject>();
        /// <summary>
        /// When set, this flag is passed on to each card's Setup; otherwise the shorter Setup
        /// overload is used.
        /// </summary>
        [SerializeField]
        private bool showMode;
        #endregion

        /// <summary>
        /// Order of the last card passed to SetCardOnMiddleScreen.
        /// </summary>
        private int actualShowingCard;
        /// <summary>
        /// Running 1-based position given to each new card while OnEnable builds the strip; reset
        /// to zero afterwards.
        /// </summary>
        private int order;
        /// <summary>
        /// Count of completed cards found during a build, copied to _openedCards and then reset to
        /// zero.
        /// </summary>
        private int opened;
        private int countChallenge;
        /// <summary>
        /// Selected card id and title, set by MaximizeCard and read by FacebookShare and its
        /// callback.
        /// </summary>
        private string cardId;
        private string cardTitle;
        /// <summary>
        /// Cards in build order, so list index i holds the card whose order is i + 1.
        /// </summary>
        private List<AlbumCard> cardList = new List<AlbumCard>();
        /// <summary>
        /// Set by OnEnable so that Update builds missions and trophies on one later frame.
        /// </summary>
        private bool loadChallenges;
        private int range = 6;

        private int _openedCards;
        /// <summary>
        /// Total shown after the slash by SetAlbumValues; starts as the text 36 and is replaced by
        /// the parsed card count whenever OnEnable builds the strip.
        /// </summary>
        private string _totalCards = string.Empty + 36;
        #endregion

        #endregion

        #region Actions

        #endregion

        #region CONSTRUCTOR
        public AlbumScreen()
        {
        }
        #endregion

        #region UNITY Called Methods
        /// <summary>
        /// Closes any enlarged card so it is not still open when the screen is shown again.
        /// </summary>
        private void OnDisable()
        {
            MinimizeCard();
        }

        ///<summary>
		///Builds the album
		///</summary> 
        private void OnEnable()
        {
            // Arms the one-time challenge build in Update; the trophy and mission children are
            // destroyed below so that build starts from empty parents.
            loadChallenges = true;
            for (int i = 0; i < trophysParent.transform.childCount; i++)
            {
                Destroy(trophysParent.transform.GetChild(i).gameObject);
            }

            for (int i = 0; i < missionsParent.transform.childCount; i++)
            {
                Destroy(missionsParent.transform.GetChild(i).gameObject);
            }

            totalTalents.text = LanguageManager.LoadText("Album", "PersonalWeatlh") + ": " + PersistentData.Instance.PlayerTotalTalents.ToString();
            doneDeals.text = LanguageManager.LoadText("Album", "CompletedBusiness") + ": " + PersistentData.Instance.PlayerDoneDeals.ToString();
            sustainableBusiness.text = LanguageManager.LoadText("Album", "SustainableTerritories") + ": " + PersistentData.Instance.TotalSustainableTerritories.ToString();
            insustainableBusiness.text = LanguageManager.LoadText("Album", "UnustainableTerritories") + ": " + PersistentData.Instance.TotalUnsustainableTerritories.ToString();
            challengePoints.text = LanguageManager.LoadText("Album", "CompletedChallenges") + ": " + PersistentData.Instance.ChallengePoints.ToString();
            investorPoints.text = LanguageManager.LoadText("Album", "BusinessasInvestor") + ": " + PersistentData.Instance.InvestorPoints.ToString();
            entrepeneurPoints.text = LanguageManager.LoadText("Album", "BusinessasEntrepreneur") + ": " + PersistentData.Instance.EntreprenourPoints.ToString();
            multiplayerRooms.text = LanguageManager.LoadText("Album", "MultiplayerRoomsCreated") + ": " + PersistentData.Instance.MultiplayerRoomsCreated.ToString();

            // Resets every title to white and then marks the portfolio title, matching the
            // portfolio panel that is activated during the rebuild.
            for (int i = 0; i < titles.Count; i++)
            {
                titles[i].GetComponent<Text>().color = Color.white;
            }

            portfolioTitle.GetComponent<Text>().color = Color.yellow;

            // The card strip is rebuilt only while the initial screen is hidden; otherwise the
            // existing cards are left as they were.
            if (!initialScreen.activeSelf)
            {
                Prime31.FlurryAnalytics.logEvent("[album] open album screen");
                cardList.Clear();

                for (int i = 0; i < cardsParent.transform.childCount; i++)
                {
                    Destroy(cardsParent.transform.GetChild(i).gameObject);
                }

                portfolio.SetActive(true);
                trophy.SetActive(false);
                log.SetActive(false);
                missions.SetActive(false);

                var jsonBusinessCardData = JSON.Parse(PersistentData.Instance.BusinessCardData);
                // The first pass adds completed businesses and the second pass adds the rest, so
                // completed cards come first. Example: with A, B and C where only B is completed,
                // B gets order 1, A gets 2 and C gets 3.
                for (int i = 0; i < jsonBusinessCardData.Count; i++)
                {
                    if (PersistentData.Instance.IsBusinessCompleted(jsonBusinessCardData[i]["code"].Value))
                    {
                        opened++;
                        order++;
                        BusinessCard card = ScriptableObject.CreateInstance<BusinessCard>();
                        card.Id = jsonBusinessCardData[i]["code"].Value;
                        card.Name = jsonBusinessCardData[i]["title"].Value;
                        card.Description = jsonBusinessCardData[i]["story"].Value;

                        // Local scale is reset to one after parenting so the card keeps its prefab
                        // size inside the strip.
                        GameObject go = Instantiate(albumCard);
                        go.transform.SetParent(cardsParent.transform);
                        go.transform.localScale = new Vector3(1, 1, 1);

                        if (showMode)
                            go.GetComponent<AlbumCard>().Setup(card.Name, card.Description, card.Id, order, showMode);
                        else
                            go.GetComponent<AlbumCard>().Setup(card.Name, card.Description, card.Id, order);

                        cardList.Add(go.GetComponent<AlbumCard>());
                    }
                }

                for (int i = 0; i < jsonBusinessCardData.Count; i++)
                {
                    if (!PersistentData.Instance.IsBusinessCompleted(jsonBusinessCardData[i]["code"].Value))
                    {
                        order++;
                        BusinessCard card = ScriptableObject.CreateInstance<BusinessCard>();
                        card.Id = jsonBusinessCardData[i]["code"].Value;
                        card.Name = jsonBusinessCardData[i]["title"].Value;
                        card.Description = jsonBusinessCardData[i]["story"].Value;

                        GameObject go = Instantiate(albumCard);
                        go.transform.SetParent(cardsParent.transform);
                        go.transform.localScale = new Vector3(1, 1, 1);

                        if (showMode)
                            go.GetComponent<AlbumCard>().Setup(card.Name, card.Description, card.Id, order, showMode);
                        else
                            go.GetComponent<AlbumCard>().Setup(card.Name, card.Description, card.Id, order);

                        cardList.Add(go.GetComponent<AlbumCard>());
                    }
                }

                // Example: 4 completed out of 10 entries shows 4/10.
                quanitityCards.text = opened + "/" + jsonBusinessCardData.Count.ToString();
                _openedCards = opened;
                _totalCards = jsonBusinessCardData.Count.ToString();
                // These counters are fields, so they are zeroed here; otherwise the next build
                // would continue from these values.
                opened = 0;
                order = 0;
                // Update later overwrites this with a completed/total count once the challenges
                // are built.
                quanitityTrophies.text = trophysParent.transform.childCount.ToString();
                // Strip width is 692 per card; for example, 10 cards give 6920.
                cardsParent.GetComponent<RectTransform>().sizeDelta = new Vector2((float)(692 * jsonBusinessCardData.Count), -0.5f);
            }
        }
        #endregion

        /// <summary>
        /// Called through AlbumManager when a card is opened; adds one to the count from the last
        /// build and redraws it against _totalCards, so 4/10 becomes 5/10.
        /// </summary>
        public void SetAlbumValues()
        {
            _openedCards++;
            quanitityCards.text = _openedCards + "/" + _totalCards;
        }

        ///<summary>
		///Show the maximized card
		///</summary> 
        public void MaximizeCard(Image image, bool giveGold, string cardId, string cardTitle)
        {
            // Scans the comma-separated shared ids: giveGold ends false if any entry equals cardId
            // and true otherwise. Split always returns at least one entry, so the incoming
            // giveGold value is always replaced.
            string[] savedList = PlayerPrefs.GetString("BUSINESS_SHARED").Split(',');
            for (int i = 0; i < savedList.Length; i++)
            {
                if (savedList[i] != cardId)
                {
                    giveGold = true;
                }
                else
                {
                    giveGold = false;
                    break;
                }
            }

            // The share button appears only for cards not yet recorded as shared.
            shareButton.SetActive(giveGold);
            maximizedCardParent.SetActive(true);
            maximizedCard.sprite = image.sprite;
            // Stored so that FacebookShare and its callback know which card is being shared.
            this.cardId = cardId;
            this.cardTitle = cardTitle;
        }

        ///<summary>
		///hide the maximized card
		///</summary> 
        public void MinimizeCard()
        {
            maximizedCardParent.SetActive(false);
        }

        ///<summary>
		///Used to enable the only the card on screen
		///</summary> 
        public void SetCardOnMiddleScreen(int cardOrder)
        {
            // Cards within three list indexes on either side of cardOrder show their content, and
            // all others hide it. Example: cardOrder 5 shows indexes 2 to 8, which hold orders 3
            // to 9.
            actualShowingCard = cardOrder;
            int firstRange = cardOrder - 3;
            int secondRange = cardOrder + 3;

            for (int i = 0; i < cardList.Count; i++)
            {
                if (i >= firstRange && i <= secondRange)
                {
                    cardList[i].ShowContent();
                }
                else
                {
                    cardList[i].HideContent();
                }
            }
        }

        private void Update()
        {
            // Runs once after each OnEnable, on the first frame where the initial screen is
            // hidden; clearing the flag first stops it from repeating every frame.
            if (!initialScreen.activeSelf && loadChallenges)
            {
                loadChallenges = false;
                var jsonChallengeData = JSON.Parse(PersistentData.Instance.ChallengeCardData);
                // Each challenge entry creates one mission text and one trophy image with the same
                // story; trophysSprites must hold at least as many sprites as there are entries,
                // or indexing throws.
                for (int i = 0; i < jsonChallengeData.Count; i++)
                {
                    GameObject go = (GameObject)Instantiate(missionsPrefab, Vector3.zero, Quaternion.identity);
                    go.transform.SetParent(missionsParent.transform);
                    go.transform.localScale = new Vector3(1, 1, 1);
                    go.GetComponent<Text>().text = jsonChallengeData[i]["story"].Value;

                    GameObject go2 = (GameObject)Instantiate(trophysPrefab, Vector3.zero, Quaternion.identity);
                    go2.transform.SetParent(trophysParent.transform);
                    go2.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                    go2.GetComponent<Image>().sprite = trophysSprites[i];
                    go2.transform.GetChild(0).GetComponent<Text>().text = jsonChallengeData[i]["story"].Value;
                }

                // This local count of completed trophies hides the field of the same name.
                int opened = 0;
                countChallenge = opened;
                // Completed ids are 1-based: id i + 1 is drawn at child i.
                for (int i = 0; i < missionsParent.transform.childCount; i++)
                {
                    // Each completed id is parsed with int.Parse, so a non-numeric entry throws a
                    // FormatException.
                    if ((PersistentData.Instance.ChallengeCompletedList != null))
                    {
                        for (int j = 0; j < PersistentData.Instance.ChallengeCompletedList.Count; j++)
                        {
                            if ((PersistentData.Instance.ChallengeCompletedList != null) &&
                                (i + 1 == int.Parse(PersistentData.Instance.ChallengeCompletedList[j])))
                            {
                                // A completed mission gets full white text and its first child
                                // enabled.
                                missionsParent.transform.GetChild(i).transform.GetComponent<Text>().color = new Color(1, 1, 1, 1);
                                missionsParent.transform.GetChild(i).transform.GetChild(0).gameObject.SetActive(true);
                            }
                        }
                    }
                    // Trophy strip width is 692 per challenge; for example, 8 challenges give
                    // 5536.
                    trophysParent.GetComponent<RectTransform>().sizeDelta = new Vector2((float)(692 * jsonChallengeData.Count), -0.5f);
                }

                for (int i = 0; i < trophysParent.transform.childCount; i++)
                {
                    if ((PersistentData.Instance.ChallengeCompletedList != null))
                    {
                        for (int j = 0; j < PersistentData.Instance.ChallengeCompletedList.Count; j++)
                        {
                            if ((i + 1 == int.Parse(PersistentData.Instance.ChallengeCompletedList[j])))
                            {
                                // Counted once per matching id, so an id listed twice adds two to
                                // opened.
                                opened++;
                                // Completed trophies become opaque white and their second child is
                                // hidden.
                                trophysParent.transform.GetChild(i).GetComponent<Image>().color = new Color(1, 1, 1, 1);
                                trophysParent.transform.GetChild(i).transform.GetChild(1).gameObject.SetActive(false);
                            }
                        }
                    }
                }

                // Example: 3 matches among 8 trophies shows 3/8.
                quanitityTrophies.text = opened + "/" + trophysParent.transform.childCount.ToString();
                PleaseWait.Instance.Hide();
            }
        }

        public void FacebookShare()
        {
            // Both addresses are built from the selected cardId, so MaximizeCard must have run
            // first.
            Uri siteLink = new Uri("http://www.studio.example/games/");
            Uri image = new Uri("https://storage.example/cards/" + cardId + "_negocio.png");
            Uri photoLink = siteLink;

            FB.FeedShare(string.Empty, photoLink, LanguageManager.LoadText("Album", "Concluded") + ": " + cardTitle,
            LanguageManager.LoadText("Album", "Download"), string.Empty, image, string.Empty, CallbackFacebookShare);
            // The wait indicator stays up until CallbackFacebookShare hides it.
            PleaseWait.Instance.Show(false);
        }

        private void CallbackFacebookShare(IShareResult data)
        {
            PleaseWait.Instance.Hide();
            // The result text is parsed as JSON, and a share counts unless its cancelled field is
            // the string true.
            if (data.ToString() != string.Empty)
            {
                var jsonResult = JSON.Parse(data.ToString());
                string cancelled = (string)jsonResult["cancelled"];

                if (cancelled != "true")
                {
                    Prime31.FlurryAnalytics.logEvent("[album] first share: " + cardId);
                    // The reward is one hard currency unit, saved through Database, and then the
                    // top bar is refreshed to show it.
                    int gold = Database.Instance.GetHardCurrency() + 1;
                    Database.Instance.SetHardCurrency(gold);
                    PopUpManager.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "EarnedGold"), 1), GoldCallback, "OK", PopupType.Generic, true);
                    TopLayer.Instance.UpdateDataOnTop();

                    // Appends cardId to the comma-separated list, so A,B becomes A,B,C;
                    // MaximizeCard later reads this list to hide the share button for the card.
                    if (PlayerPrefs.HasKey("BUSINESS_SHARED"))
                    {
                        string currentIds = PlayerPrefs.GetString("BUSINESS_SHARED");
                        PlayerPrefs.SetString("BUSINESS_SHARED", currentIds + "," + cardId);
                    }
                    else
                    {
                        PlayerPrefs.SetString("BUSINESS_SHARED", cardId);
                    }

                    shareButton.SetActive(false);
                }
                else
                {
                    Prime31.FlurryAnalytics.logEvent("[album] share again: " + cardId);
                }
            }
        }

        private void GoldCallback()
        {
        }

        [SerializeField]
        private StoreScreen storeScreen;
        public void GoToBuyGold()
        {
            PersistentData.Instance.GoBuyGold = true;
            ScreenManager.Instance.ChangeScreen(storeScreen.GetComponent<StoreScreen>());
        }

        [SerializeField]
        private GameObject shareButton, portfolioTitle, portfolio, trophy, log, missions;
        [SerializeField]
        private GameObject albumCard;
        [SerializeField]
        private GameObject maximizedCardParent;
        [SerializeField]
        private GameObject cardsParent;
        [SerializeField]
        private Image maximizedCard;
        [SerializeField]
        private GameObject missionsPrefab, missionsParent;
        [SerializeField]
        private GameObject trophysPrefab, trophysParent;

	    [SerializeField]
		private Text totalTalents, doneDeals, investorPoints, entrepeneurPoints, challengePoints, multiplayerRooms, sustainableBusiness, insustainableBusiness;

	    #region Secondary screen

	    /// <summary>
	    /// The argument is a title object, compared against titles to choose which title turns
	    /// yellow; the panel shown is always the portfolio field, which this.portfolio tells apart
	    /// from the parameter.
	    /// </summary>
	    public void ShowPortfolio(GameObject portfolio)
	    {
		    this.portfolio.SetActive(true);
		    this.trophy.SetActive(false);
		    this.log.SetActive(false);
		    this.missions.SetActive(false);

		    for (int i = 0; i < titles.Count; i++)
		    {
			    if (titles[i] == portfolio)
			    {
				    titles[i].GetComponent<Text> ().color = Color.yellow;
			    }
			    else
			    {
				    titles[i].GetComponent<Text> ().color = Color.white;
			    }
		    }
	    }

	    /// <summary>
	    /// Same pattern as ShowPortfolio, but shows the log panel and highlights the given title.
	    /// </summary>
	    public void ShowLog(GameObject log)
	    {
		    this.portfolio.SetActive(false);
		    this.trophy.SetActive(false);
		    this.log.SetActive(true);
		    this.missions.SetActive(false);

		    for (int i = 0; i < titles.Count; i++)
		    {
			    if (titles[i] == log)
			    {
				    titles[i].GetComponent<Text> ().color = Color.yellow;
			    }
			    else
			    {
				    titles[i].GetComponent<Text> ().color = Color.white;
			    }
		    }
	    }

	    /// <summary>
	    /// Same pattern as ShowPortfolio, but shows the missions panel and highlights the given
	    /// title.
	    /// </summary>
	    public void ShowMissions(GameObject missions)
	    {
		    this.portfolio.SetActive(false);
		    this.trophy.SetActive(false);
		    this.log.SetActive(false);
		    this.missions.SetActive(true);

		    for (int i = 0; i < titles.Count; i++)
		    {
			    if (titles[i] == missions)
			    {
				    titles[i].GetComponent<Text> ().color = Color.yellow;
			    }
			    else
			    {
				    titles[i].GetComponent<Text> ().color = Color.white;
			    }
		    }
	    }

	    /// <summary>
	    /// Same pattern as ShowPortfolio, but shows the trophy panel and highlights the given
	    /// title.
	    /// </summary>
	    public void ShowTrophys(GameObject trophys)
	    {
		    this.portfolio.SetActive(false);
		    this.trophy.SetActive(true);
		    this.log.SetActive(false);
		    this.missions.SetActive(false);
			
		    for (int i = 0; i < titles.Count; i++)
		    {
			    if (titles[i] == trophys)
			    {
				    titles[i].GetComponent<Text> ().color = Color.yellow;
			    }
			    else
			    {
				    titles[i].GetComponent<Text> ().color = Color.white;
			    }
		    }
	    }

	    #endregion
    }
}
