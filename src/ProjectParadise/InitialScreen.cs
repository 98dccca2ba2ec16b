/*
 * Runs the start menu: ranking boards, the player's active matches, sent and received invites, the
 * stores and the way into single-player or multiplayer. When enabled, it asks the server for the
 * first global ranking. Each ranking callback fills its grid and then requests the next ranking.
 * When the player is logged in with Facebook, GetData fetches player data and then calls
 * Reconnect, which resets the Photon connection and starts the room-list coroutine. FillMatchList
 * asks the server for the player's active games, and ListActiveGames matches them against the
 * saved games before choosing which tab to show. The dontChangeTab and tabName fields decide
 * whether a reload reopens the previous tab or picks one from the invite counts, and rankingIndex
 * picks which of the three ranking grids is scrolled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Prime31;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using DG.Tweening;
using SimpleJSON;
using Facebook.Unity;

namespace ProjectParadise
{
    /// <summary>
    /// Screen for the start menu. The null and empty initializers on the serialized fields are
    /// replaced by the references assigned in the Unity Inspector.
    /// </summary>
    public class InitialScreen : Screen
    {
        #region Variables

        /// <summary>
        /// UpdateLives(string, int) calls GetComponent&lt;MultiplayerLobby&gt; on this screen, so
        /// the assigned object must carry that component.
        /// </summary>
        [SerializeField]
        Screen lobby = null;
        /// <summary>
        /// Its Button is made non-interactable while a reload runs (Restart, Refresh,
        /// CloseRefresh), and OpenRefresh makes it interactable again when the match list arrives.
        /// </summary>
        [SerializeField]
        GameObject refreshButton = null;
        [SerializeField]
        FBConnect fbConnect = null;
        [SerializeField]
        Button multiplayerButton = null;
        [SerializeField]
        Text playerName = null;
        /// <summary>
        /// Indexed by rankingIndex (0 to 2) in RankingBefore and RankingNext, so it needs at least
        /// three entries in the same order as the three ranking grids.
        /// </summary>
        [SerializeField]
        List<GameObject> rankings = new List<GameObject>();
        /// <summary>
        /// Filled by PopulateRanking with each entry's done_deals value.
        /// </summary>
        [SerializeField]
        Transform rankingListGrid = null;
        /// <summary>
        /// Filled by PopulateSustainableRanking with sustainable_territories values and hidden
        /// right after filling.
        /// </summary>
        [SerializeField]
        Transform sustainableTerritoriesListGrid = null;
        /// <summary>
        /// Filled by PopulateTalentsRanking with talent_points values and hidden right after
        /// filling.
        /// </summary>
        [SerializeField]
        Transform talentsGrid = null;
        /// <summary>
        /// The child counts of this grid and the two invite grids also feed the number badges on
        /// the tabs and alerts.
        /// </summary>
        [SerializeField]
        Transform matchListGrid = null;
        [SerializeField]
        Transform receivedInvitesListGrid = null;
        [SerializeField]
        Transform sentInvitesListGrid = null;
        [SerializeField]
        GameObject globalRankingPrefab = null;
        [SerializeField]
        GameObject matchButtonPrefab = null;
        [SerializeField]
        GameObject receivedInviteButtonPrefab = null;
        [SerializeField]
        GameObject sentInviteButtonPrefab = null;
        /// <summary>
        /// Content panels. The Open* methods show exactly one of them and hide the other three.
        /// </summary>
        [SerializeField]
        GameObject rankingListTab = null;
        [SerializeField]
        GameObject matchListTab = null;
        [SerializeField]
        GameObject sentInvitesListTab = null;
        [SerializeField]
        GameObject receivedInvitesListTab = null;
        /// <summary>
        /// Tab header objects that carry a Tab component. Their GameObject names are compared with
        /// tabName when ListActiveGames restores a tab after a refresh.
        /// </summary>
        [SerializeField]
        GameObject rankingTab = null;
        [SerializeField]
        GameObject matchListTabObject = null;
        [SerializeField]
        GameObject sentInvitesListTabObject = null;
        [SerializeField]
        GameObject receivedInvitesListTabObject = null;
        [SerializeField]
        Text playerLives = null;
        [SerializeField]
        Text playerLivesTime = null;
        [SerializeField]
        Text facebookPlay = null;
        /// <summary>
        /// Saved games passed to FillMatchList. ListActiveGames reads this list, so FillMatchList
        /// must run before the server response arrives.
        /// </summary>
        private List<SavedGameInfo> matchList;
        [SerializeField]
        private GameObject connecting;
        [SerializeField]
        private GameObject world;
        [SerializeField]
        private GameObject loadingRoom;
        [SerializeField]
        private GameObject worldTwo;
        [SerializeField]
        private Text connectText;
        [SerializeField]
        private Image heart;
        [SerializeField]
        private GameObject store;
        [SerializeField]
        private GameObject goldStore;
        [SerializeField]
        private GameObject lifeStore;
        [SerializeField]
        private GameObject background;
        /// <summary>
        /// DecreaseCounter lowers lifeTimer by one per call until it reaches -1.
        /// </summary>
        private int lifeTimer, counter;
        [SerializeField]
        Text titleRanking;
        [SerializeField]
        ScrollRect rankingScrollRect;
        /// <summary>
        /// 0 is business concluded, 1 is sustainable territories and 2 is accumulated wealth. It
        /// wraps around in both directions.
        /// </summary>
        int rankingIndex;

        /// <summary>
        /// Badge tabs whose numbers are set to the child counts of the match, received-invite and
        /// sent-invite grids.
        /// </summary>
        [SerializeField]
        Tab alertMatch;
        [SerializeField]
        Tab alertReceived;
        [SerializeField]
        Tab alertSent;

        [SerializeField]
        DailyBonus dailyBonus;

        double fps;

        bool reset;
        bool alreadyChecked;
        /// <summary>
        /// Set by SetMultiplayer when a Facebook login is still needed, checked by ShowPopup and
        /// cleared by DoNotShowPopup.
        /// </summary>
        bool showPopup;

        int totalRooms;
        int roomsCallbackCount;

        /// <summary>
        /// True while a reload started by Restart or Refresh is pending, so ListActiveGames reopens
        /// the tab named by tabName. Reconnect sets it back to false so the tab is chosen from the
        /// invite counts.
        /// </summary>
        bool dontChangeTab;

        /// <summary>
        /// Name of the tab object to reopen, stored by Refresh. Restart leaves it unchanged, so a
        /// periodic reload restores the same tab.
        /// </summary>
        string tabName;

        #endregion

        public GameObject World
        {
            get { return world; }
        }
        public Text ConnectText
        {
            get
            {
                return connectText;
            }
        }

        public GameObject Connecting
        {
            get { return connecting; }
        }

        public GameObject LoadingRoom
        {
            get { return loadingRoom; }
        }

        /// <summary>
        /// Once Update has started the Facebook initialization, this stays true, and the check
        /// never runs again on this instance.
        /// </summary>
        bool flagToStopCheckPlayerPrefs;

        /// <summary>
        /// Unity calls this with false when the application resumes, so each return from the
        /// background rebuilds the connection through Reconnect.
        /// </summary>
        void OnApplicationPause(bool paused)
        {
            if (!paused)
            {
                Debug.Log("INITIALSCREEN APP IS BACK");
                Reconnect();
            }
        }

        /// <summary>
        /// One-time starter gift. When the hard currency is below 10 and the initial-gold status is
        /// below 1, the gift is recorded, the currency is set (not added) to 10 and DICE_AGAIN goes
        /// up by 3. For example, a player with 4 gold and no stored DICE_AGAIN ends with 10 gold
        /// and 3 dice, because a missing key reads as 0.
        /// </summary>
        void Awake()
        {
            if (Database.Instance.GetHardCurrency() < 10 && Database.Instance.InitialGoldStatus() < 1)
            {
                Database.Instance.GivenInitialGold();
                int initialGold = 10;
                Database.Instance.SetHardCurrency(initialGold);
                PlayerPrefs.SetInt(DatabaseConstants.DICE_AGAIN, PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN) + 3);
            }
        }

        /// <summary>
        /// Called by name through InvokeRepeating from OpenProperGamesList. It starts the same
        /// reload as Refresh but keeps the stored tabName.
        /// </summary>
        void Restart()
        {
            refreshButton.GetComponent<Button>().interactable = false;
            dontChangeTab = true; 
            connectText.text = LanguageManager.LoadText("InitialScreen", "On-lineRating");
            world.SetActive(false);
            loadingRoom.SetActive(true);
            // Unity cannot start a coroutine on an inactive GameObject, so the reload is skipped
            // while this screen is hidden.
            if(gameObject.activeSelf)
                StartCoroutine(GameMultiplayerClient.Instance.LoadRoomList());

        }

        /// <summary>
        /// Does nothing when not logged in to Facebook. Otherwise it stores tabName for
        /// ListActiveGames, shows the loading object in place of the world and starts loading the
        /// room list.
        /// </summary>
        public void Refresh(string tabName)
        {
            if (FB.IsLoggedIn)
            {
                refreshButton.GetComponent<Button>().interactable = false;

                this.tabName = tabName;
                dontChangeTab = true;
                connectText.text = LanguageManager.LoadText("InitialScreen", "On-lineRating");
                world.SetActive(false);
                loadingRoom.SetActive(true);
                StartCoroutine(GameMultiplayerClient.Instance.LoadRoomList());
            }
        }

        /// <summary>
        /// Shows the daily bonus panel and passes it the number of days.
        /// </summary>
        public void CheckDailyBonus(int days)
        {
            dailyBonus.gameObject.SetActive(true);
            dailyBonus.Setup(days);
        }

        /// <summary>
        /// Runs after the active-games response. It closes the match and invite panels, shows the
        /// ranking panel, refreshes the three alert badges and re-enables the refresh button.
        /// </summary>
        public void OpenRefresh()
        {
            CloseAll();
            OpenRankingList();
            alertMatch.UpdateIndicativeNumber(matchListGrid.transform.childCount);
            alertReceived.UpdateIndicativeNumber(receivedInvitesListGrid.transform.childCount);
            alertSent.UpdateIndicativeNumber(sentInvitesListGrid.transform.childCount);
            refreshButton.GetComponent<Button>().interactable = true;
        }

        public void CloseRefresh()
        {
            refreshButton.GetComponent<Button>().interactable = false;
        }

        /// <summary>
        /// Fills the store with gold products and shows it with the gold section and the
        /// background, hiding the life section.
        /// </summary>
        public void ShowGoldStore()
        {
            store.GetComponent<StoreScreen>().ShowGoldProducts();
            store.SetActive(true);
            goldStore.SetActive(true);
            background.SetActive(true);
            lifeStore.SetActive(false);
        }

        /// <summary>
        /// Fills the store with life products and shows it with the life section and the
        /// background.
        /// </summary>
        public void ShowLifeStore()
        {
            store.GetComponent<StoreScreen>().ShowLifeProducts();
            store.SetActive(true);
            lifeStore.SetActive(true);
            background.SetActive(true);
        }

      
        /// <summary>
        /// Returns the screen to a known state. It clears dontChangeTab and drops any Photon
        /// connection. If the client has left the PeerCreated state and the player is logged in, it
        /// starts the room-list load. It switches persistent data to single-player and, when logged
        /// in, checks the life timeout and sets the Facebook picture before connecting again.
        /// </summary>
        void Reconnect()
        {
            dontChangeTab = false;
            // The disconnect happens before the ClientState check below, so that check sees the
            // state after disconnecting.
            if (GameMultiplayerClient.Instance.IsConnected)
            {
                GameMultiplayerClient.Instance.Disconnect();
            }

            if (GameMultiplayerClient.Instance.ClientState != ClientState.PeerCreated && FB.IsLoggedIn)
            {
                connectText.text = LanguageManager.LoadText("InitialScreen", "On-lineRating");
                world.SetActive(false);
                loadingRoom.SetActive(true);
                StartCoroutine(GameMultiplayerClient.Instance.LoadRoomList());
            }

            PersistentData.Instance.IsMultiplayer = false;
            UpdateLives();
            if (FB.IsLoggedIn)
            {
                NetworkConnection.Instance.CheckLifeTimeout();
                FBConnect.Instance.SetFBPicture();
            }

            PersistentData.Instance.SetSingleplayer();

            Debug.Log(" Photon isConnected:" + GameMultiplayerClient.Instance.IsConnected + " FB isLoggedIn:" + FB.IsLoggedIn);

            // Connects when logged in. Without a login the player stays offline in single-player
            // mode.
            if (FB.IsLoggedIn)
            {
                GameMultiplayerClient.Instance.Connect();
            }

            // Re-enabled here because OnEnable disables it until player data has arrived.
            multiplayerButton.interactable = true;
        }

        /// <summary>
        /// First step of the ranking chain. It parses the JSON, replaces the grid's children with
        /// one row per entry in result.ranking and then requests the sustainable ranking for 10
        /// entries.
        /// </summary>
        void PopulateRanking(string data)
        {
            OpenRankingList();
            JSONNode jsonNodeRanking = JSON.Parse(data);

            // Destroy only takes effect at the end of the frame, so childCount stays fixed during
            // this forward loop, and every old row is removed.
            for (int i = 0; i < rankingListGrid.childCount; i++)
            {
                Destroy(rankingListGrid.GetChild(i).gameObject);
            }
            for (int i = 0; i < jsonNodeRanking["result"]["ranking"].Count; i++)
            {
                GameObject go = Instantiate(globalRankingPrefab);
                go.transform.SetParent(rankingListGrid);
                go.transform.localScale = Vector3.one;
                // The displayed rank is the position in the array plus one, so the server's order
                // is the rank order. For example, the third entry is shown as rank 3.
                go.GetComponent<GlobalRankingPlayer>().Setup((i+1).ToString(), jsonNodeRanking["result"]["ranking"][i]["name"], jsonNodeRanking["result"]["ranking"][i]["done_deals"]);
            }
            NetworkConnection.Instance.GetGlobalRankingSustainableBusiness("10", PopulateSustainableRanking);
        }

        /// <summary>
        /// Second step of the chain. It fills the sustainable-territories grid the same way, asks
        /// for the wealth ranking for 10 entries and then hides this grid so only the first board
        /// stays visible.
        /// </summary>
        void PopulateSustainableRanking(string data)
        {
            OpenRankingList();
            JSONNode jsonNodeRanking = JSON.Parse(data);

            for (int i = 0; i < sustainableTerritoriesListGrid.childCount; i++)
            {
                Destroy(sustainableTerritoriesListGrid.GetChild(i).gameObject);
            }
            for (int i = 0; i < jsonNodeRanking["result"]["ranking"].Count; i++)
            {
                GameObject go = Instantiate(globalRankingPrefab);
                go.transform.SetParent(sustainableTerritoriesListGrid);
                go.transform.localScale = Vector3.one;
                go.GetComponent<GlobalRankingPlayer>().Setup((i+1).ToString(), jsonNodeRanking["result"]["ranking"][i]["name"], 
                    jsonNodeRanking["result"]["ranking"][i]["sustainable_territories"]);
            }
            NetworkConnection.Instance.GetGlobalRankingRich("10", PopulateTalentsRanking);
            sustainableTerritoriesListGrid.gameObject.SetActive(false);
        }

        /// <summary>
        /// Last step of the chain. It fills the grid with talent_points values and hides it until
        /// the player pages to it.
        /// </summary>
        void PopulateTalentsRanking(string data)
        {
            OpenRankingList();
            JSONNode jsonNodeRanking = JSON.Parse(data);

            for (int i = 0; i < talentsGrid.childCount; i++)
            {
                Destroy(talentsGrid.GetChild(i).gameObject);
            }
            for (int i = 0; i < jsonNodeRanking["result"]["ranking"].Count; i++)
            {
                GameObject go = Instantiate(globalRankingPrefab);
                go.transform.SetParent(talentsGrid);
                go.transform.localScale = Vector3.one;
                go.GetComponent<GlobalRankingPlayer>().Setup((i+1).ToString(), jsonNodeRanking["result"]["ranking"][i]["name"], jsonNodeRanking["result"]["ranking"][i]["talent_points"]);
            }
            talentsGrid.gameObject.SetActive(false);
        }

        /// <summary>
        /// Switches between the first two ranking grids only, updating the title and the scroll
        /// view's content. It uses whether the first grid is active, not rankingIndex.
        /// </summary>
        public void ChangeBetweenRankings()
        {
            if (rankingListGrid.gameObject.activeSelf)
            {
                rankingListGrid.gameObject.SetActive(false);
                sustainableTerritoriesListGrid.gameObject.SetActive(true);
                titleRanking.text = LanguageManager.LoadText("Gameplay", "SustainableTerritories").ToUpper();
                rankingScrollRect.content = sustainableTerritoriesListGrid.GetComponent<RectTransform>();
            }
            else
            {
                rankingListGrid.gameObject.SetActive(true);
                sustainableTerritoriesListGrid.gameObject.SetActive(false);
                titleRanking.text = LanguageManager.LoadText("Gameplay", "BusinessConcluded").ToUpper();
                rankingScrollRect.content = rankingListGrid.GetComponent<RectTransform>();
            }
        }

        /// <summary>
        /// The multiplayer button stays disabled until the GetData callback or Reconnect enables
        /// it. The ranking chain is requested on every enable, whether or not the player is logged
        /// in.
        /// </summary>
        void OnEnable()
        {
            multiplayerButton.interactable = false;
            NetworkConnection.Instance.GetGlobalRanking("10", PopulateRanking);
            titleRanking.text = LanguageManager.LoadText("Gameplay", "BusinessConcluded").ToUpper();
            if (FB.IsLoggedIn)
            {
                GetData();
            }
        }

        /// <summary>
        /// Fetches player data from the server. The callback hands the data to NetworkConnection,
        /// enables the multiplayer button and then calls Reconnect.
        /// </summary>
        public void GetData()
        {
            Debug.Log("TESTE: GET DATA");
            NetworkConnection.Instance.GetData((data) =>
            {
                NetworkConnection.Instance.GetDataCallback(data);
                multiplayerButton.interactable = true;
                Reconnect();
                return;
            });
        }

        /// <summary>
        /// Asks the server to reset the life timeout, and the callback reads the timeout back
        /// through CheckLifeTimeout.
        /// </summary>
        public void ResetLife()
        {
            NetworkConnection.Instance.ResetLifeTimeout(ResetLifeCallback);
        }

        private void ResetLifeCallback(string data)
        {
            NetworkConnection.Instance.CheckLifeTimeout();
        }

        void Start()
        {
            playerName.text = PersistentData.Instance.PlayerName;
            ChangeCheck();
        }

        /// <summary>
        /// Only clears alreadyChecked. Update starts the Facebook initialization again only while
        /// flagToStopCheckPlayerPrefs is still false.
        /// </summary>
        public void ChangeCheck()
        {
            alreadyChecked = false;
        }

        /// <summary>
        /// Waits until no object named LoadingScreenAssets exists. If the FACEBOOK_LOGOUT key is
        /// present, it is deleted and the check is marked done, so there is no automatic login
        /// after an explicit logout. Otherwise, a player who is not logged in gets one Facebook
        /// initialization. The Return key always loads the tutorial.
        /// </summary>
        void Update()
        {
            if (!flagToStopCheckPlayerPrefs && GameObject.Find("LoadingScreenAssets") == null)
            {
                if (!PlayerPrefs.HasKey("FACEBOOK_LOGOUT"))
                {
                    if (!alreadyChecked && !FB.IsLoggedIn)
                    {
                        flagToStopCheckPlayerPrefs = true;
                        FBConnect.Instance.Init();
                        alreadyChecked = true;
                    }
                }
                else
                {
                    alreadyChecked = true;
                    PlayerPrefs.DeleteKey("FACEBOOK_LOGOUT");
                }
            }
            if (world.gameObject.activeSelf)
            {
            }

            if (worldTwo.gameObject.activeSelf)
            {
            }

            if (Input.GetKeyDown(KeyCode.Return))
                LoadTutorial();
        }

        /// <summary>
        /// lifeTimer only goes down while it is 0 or more. For example, 0 becomes -1, and calls
        /// after that leave it at -1.
        /// </summary>
        void DecreaseCounter()
        {
            if (lifeTimer >= 0)
            {
                lifeTimer -= 1;
            }
        }

        /// <summary>
        /// Clears the pending popup flag before starting the Facebook login.
        /// </summary>
        public void LoginHandle()
        {
            DoNotShowPopup();
            FBConnect.Instance.CallFBLogin();
        }

        /// <summary>
        /// Marks the session as a single-player tutorial and loads the gameplay scene directly.
        /// </summary>
        private void LoadTutorial()
        {
            PersistentData.Instance.SetSingleplayer();
            PersistentData.Instance.IsTutorial = true;
            SceneManager.LoadScene("02_Gameplay_Scene");
        }

        /// <summary>
        /// Without a Facebook login, it starts the login and sets showPopup so ShowPopup can react
        /// later. When logged in, it clears any accepted invite room and opens the multiplayer
        /// lobby.
        /// </summary>
        public void SetMultiplayer()
        {

            if (!FB.IsLoggedIn)
            {
                FBConnect.Instance.CallFBLogin();
                showPopup = true;
            }
            else
            {
                PersistentData.Instance.AcceptedInviteRoomName = null;
                CreateRoom();
            }

        }

        /// <summary>
        /// Acts only while showPopup is set. With more than 0 lives stored, it clears the accepted
        /// invite room and the flag. With 0 lives, it opens the buy-more-lives popup and leaves the
        /// flag set.
        /// </summary>
        public void ShowPopup()
        {
            if (showPopup)
            {
                if (PlayerPrefs.GetInt(DatabaseConstants.LIVES) > 0)
                {
                    PersistentData.Instance.AcceptedInviteRoomName = null;
                    DoNotShowPopup();
                }
                else
                {
                    PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "BuyMoreLives"), "OK", PopupType.Generic);
                }
            }
        }

        public void DoNotShowPopup()
        {
            showPopup = false;
        }

        /// <summary>
        /// Switches persistent data to multiplayer before changing to the MultiplayerLobby screen.
        /// </summary>
        private void CreateRoom()
        {
            PersistentData.Instance.SetMultiplayer();
            ScreenManager.Instance.ChangeScreen(ScreenManager.Instance.GetScreenTypeOf(typeof(MultiplayerLobby)));
        }

        /// <summary>
        /// Picks a random avatar, logs an analytics event and asks Photon to join a random room.
        /// </summary>
        private void QuickPlay()
        {
            PersistentData.Instance.SetMultiplayer();
            SetRandomInformations();
            FlurryAnalytics.logEvent("[initial screen] Multi Quickplay");
            GameMultiplayerClient.Instance.EnterRandomRoom();
        }

        /// <summary>
        /// Copies the id, name and image of a random avatar from ServerSideManager into persistent
        /// data.
        /// </summary>
        public void SetRandomInformations()
        {
            AvatarInfo avatar = ServerSideManager.Instance.GetRandomAvatar();
            PersistentData.Instance.SelectedAvatarID = avatar.Id;
            PersistentData.Instance.AvatarName = avatar.Name;
            PersistentData.Instance.AvatarPicture = avatar.AvatarImage;
        }

        /// <summary>
        /// Does nothing when not logged in. Otherwise it hides the Facebook prompt, removes the old
        /// match buttons from last to first, keeps the saved games and requests the active games
        /// list. That response is handled by ListActiveGames.
        /// </summary>
        public void FillMatchList(List<SavedGameInfo> matchList)
        {
            if (FB.IsLoggedIn)
            {
                facebookPlay.gameObject.SetActive(false);
                if (matchListGrid.childCount > 0)
                {
                    for (int i = matchListGrid.childCount - 1; i >= 0; i--)
                    {
                        Destroy(matchListGrid.GetChild(i).gameObject);
                    }
                }
                this.matchList = matchList;

                NetworkConnection.Instance.ListMyPlayingGames(ListActiveGames);
            }
        }

        /// <summary>
        /// Builds one match button for each pair of an active server game and a saved game with the
        /// same room name, skipping saved games marked as ended. For example, with server rooms A
        /// and B and saved games B and C, only B gets a button. Nothing, including the tab choice,
        /// happens unless result.code is 0.
        /// </summary>
        void ListActiveGames(string data)
        {
            JSONNode jsonMessage = JSON.Parse(data);
            Debug.LogWarning("TESTE: Playing Games" + jsonMessage.ToString());

            if (jsonMessage["result"]["code"].AsInt == 0)
            {
                for (int i = 0; i < jsonMessage["result"]["data"].Count; i++)
                {
                    for (int j = 0; j < matchList.Count; j++)
                    {
                        // JSON string values can arrive wrapped in double quotes, so they are
                        // removed before comparing with the saved room name.
                        string currentRoomName = jsonMessage["result"]["data"][i]["room_name"].Value;
                        currentRoomName = currentRoomName.Replace("\"", string.Empty);
                        if (currentRoomName == matchList[j].RoomName)
                        {
                            if (matchList[j].GameEnded)
                            {
                                continue;
                            }
                            string createdBy = jsonMessage["result"]["data"][i]["created_by_fbid"].Value;
                            string timeOut = jsonMessage["result"]["data"][i]["timeout"].Value;

                            Debug.Log("TESTE: " + matchList[j].RoomName + " fbid: " + createdBy);

                            GameObject go = Instantiate(matchButtonPrefab);
                            go.transform.SetParent(matchListGrid);
                            go.transform.localScale = Vector3.one;
                            go.GetComponent<Match>().Init(matchList[j].RoomName, matchList[j].ActorId, matchList[j].Turn, timeOut, createdBy);
                        }
                    }
                }
                // Checks that the loading object still exists before hiding it.
                if (loadingRoom)
                {
                    loadingRoom.SetActive(false);
                }
                OpenRefresh();
                // On a full reload the tab is picked from the invite counts. Otherwise the code
                // reopens the tab object named by the tab name that Refresh stored.
                if (!dontChangeTab)
                {
                    OpenProperGamesList();
                }
                else
                {
                    if (tabName == rankingTab.name)
                    {
                        OpenRankingList();
                    }
                    else if (tabName == matchListTabObject.name)
                    {
                        OpenMatchList();
                    }
                    else if (tabName == receivedInvitesListTabObject.name)
                    {
                        OpenReceivedInvitesList();
                    }
                    else if (tabName == sentInvitesListTabObject.name)
                    {
                        OpenSentInvitesList();
                    }
                }
            }

        }

        /// <summary>
        /// Calls Show(false) on the PleaseWait singleton.
        /// </summary>
        public void LoadIndicator()
        {
            PleaseWait.Instance.Show(false);
        }

        /// <summary>
        /// Returns false when a sent-invite row has this room name and true otherwise, including
        /// when the grid is empty. Rows without a SentInvite component are skipped.
        /// </summary>
        bool RoomStarted(string roomName)
        {
            for (int i = 0; i < sentInvitesListGrid.childCount; i++)
            {
                SentInvite currentSentInvite = sentInvitesListGrid.GetChild(i).GetComponent<SentInvite>();

                if (currentSentInvite == null)
                {
                    continue;
                }

                if (currentSentInvite.RoomName == roomName)
                {
                    return false;
                }
            }
            return true;
        }

        public void CancelLivesInvoke()
        {
        }

        /// <summary>
        /// Passes the life time on to the multiplayer lobby.
        /// </summary>
        public void UpdateLives(string livesQuantity, int lifeTime)
        {
            lobby.GetComponent<MultiplayerLobby>().UpdateLives(lifeTime);
        }

        public void UpdateLives()
        {
        }

        /// <summary>
        /// Replaces the sent-invite rows with one row per entry in result.data. The actor id and
        /// the maximum players come from the Photon client's saved games with the same room name.
        /// </summary>
        public void FillSentInvites(string data)
        {
            for (int i = sentInvitesListGrid.childCount - 1; i >= 0; i--)
            {
                Destroy(sentInvitesListGrid.GetChild(i).gameObject);
            }

            JSONNode jsonMessage = JSON.Parse(data);
            for (int i = 0; i < jsonMessage["result"]["data"].Count; i++)
            {
                string roomName = (string)jsonMessage["result"]["data"][i]["room_name"];
                string createdByName = (string)jsonMessage["result"]["data"][i]["created_by_name"];
                int timeOut = jsonMessage["result"]["data"][i]["room_timeout_in_seconds"].AsInt;
                int total = jsonMessage["result"]["data"][i]["total_invited"].AsInt;
                int inroom = jsonMessage["result"]["data"][i]["inroom_users"].AsInt;
                int rounds = jsonMessage["result"]["data"][i]["max_turns"].AsInt;

                // The defaults stay when no saved game matches. If several match, the last one in
                // the loop wins.
                int actorId = -1;
                string maxPlayers = string.Empty;
                foreach(SavedGameInfo savedGame in GameMultiplayerClient.Instance.Client.SavedGames)
                {
                    if(savedGame.RoomName == roomName)
                    {
                        maxPlayers = savedGame.MaxPlayers;
                        actorId = savedGame.ActorId;
                    }
                }

                GameObject go = Instantiate(sentInviteButtonPrefab);
                go.transform.SetParent(sentInvitesListGrid);
                go.transform.localScale = Vector3.one;
                go.GetComponent<SentInvite>().Init(roomName, actorId, createdByName, rounds, maxPlayers, inroom, timeOut);
            }
        }

        /// <summary>
        /// Replaces the received-invite rows with one row per entry in result.data. It uses the
        /// inviter's friend picture when that Facebook id is known, and otherwise the anonymous
        /// avatar from Resources.
        /// </summary>
        public void FillReceivedInvitesList(string data)
        {
            for (int i = receivedInvitesListGrid.childCount - 1; i >= 0; i--)
            {
                Destroy(receivedInvitesListGrid.GetChild(i).gameObject);
            }

            JSONNode jsonMessage = JSON.Parse(data);
            for (int i = 0; i < jsonMessage["result"]["data"].Count; i++)
            {
                string roomName = (string)jsonMessage["result"]["data"][i]["room_name"];
                string createdByName = (string)jsonMessage["result"]["data"][i]["created_by_name"];
                int timeOut = jsonMessage["result"]["data"][i]["room_timeout_in_seconds"].AsInt;
                int total = jsonMessage["result"]["data"][i]["total_invited"].AsInt;
                int inroom = jsonMessage["result"]["data"][i]["inroom_users"].AsInt;
                int rounds = jsonMessage["result"]["data"][i]["max_turns"].AsInt;
                string createdBy = jsonMessage["result"]["data"][i]["created_by_fbid"].Value;

                GameObject go = Instantiate(receivedInviteButtonPrefab);
                go.transform.SetParent(receivedInvitesListGrid);
                go.transform.localScale = Vector3.one;
                if (PersistentData.Instance.GetFriendInfo(createdBy) != null)
                {
                    go.GetComponent<Invite>().Init(roomName, createdByName, inroom, total, rounds, timeOut, PersistentData.Instance.GetFriendInfo(createdBy).Picture);
                }
                else
                {
                    Sprite avatar = (Sprite)Resources.Load("Avatar/perfil_anonimo", typeof(Sprite));
                    go.GetComponent<Invite>().Init(roomName, createdByName, inroom, total, rounds, timeOut, avatar);
                }
            }
        }

        /// <summary>
        /// Hides the match and invite panels but leaves the ranking panel as it is. OpenRefresh
        /// follows this with OpenRankingList.
        /// </summary>
        void CloseAll()
        {
            matchListTab.SetActive(false);
            receivedInvitesListTab.SetActive(false);
            sentInvitesListTab.SetActive(false);
        }

        /// <summary>
        /// Restarts the 60-second periodic reload, then opens received invites if there are any,
        /// else sent invites if there are any, else the match list. For example, 0 received and 2
        /// sent opens the sent list.
        /// </summary>
        void OpenProperGamesList()
        {
            // Schedules a reload every 60 seconds, with the first one 60 seconds from now; an
            // earlier schedule is replaced.
            CancelInvoke("Restart");
            InvokeRepeating("Restart", 60.0f, 60.0f);

            int receivedInvites = receivedInvitesListGrid.transform.childCount;
            int sentInvites = sentInvitesListGrid.transform.childCount;

            if (receivedInvites > 0)
            {
                OpenReceivedInvitesList();
            }
            else if (sentInvites > 0)
            {
                OpenSentInvitesList();
            }
            else
            {
                OpenMatchList();
            }
        }

        /// <summary>
        /// Unlike the other three Open* methods, this does not check the Facebook login, so the
        /// rankings can be shown to a logged-out player. It shows the ranking panel, selects its
        /// tab and refreshes every tab and alert badge from the grid child counts.
        /// </summary>
        public void OpenRankingList()
        {
            rankingListTab.SetActive(true);
            matchListTab.SetActive(false);
            receivedInvitesListTab.SetActive(false);
            sentInvitesListTab.SetActive(false);

            rankingTab.GetComponent<Tab>().SelectMe();
            matchListTabObject.GetComponent<Tab>().DeselectMe();
            receivedInvitesListTabObject.GetComponent<Tab>().DeselectMe();
            sentInvitesListTabObject.GetComponent<Tab>().DeselectMe();

            rankingTab.GetComponent<Tab>().UpdateIndicativeNumber(rankingListGrid.childCount);
            matchListTabObject.GetComponent<Tab>().UpdateIndicativeNumber(matchListGrid.childCount);
            receivedInvitesListTabObject.GetComponent<Tab>().UpdateIndicativeNumber(receivedInvitesListGrid.childCount);
            sentInvitesListTabObject.GetComponent<Tab>().UpdateIndicativeNumber(sentInvitesListGrid.childCount);

            alertMatch.UpdateIndicativeNumber(matchListGrid.transform.childCount);
            alertReceived.UpdateIndicativeNumber(receivedInvitesListGrid.transform.childCount);
            alertSent.UpdateIndicativeNumber(sentInvitesListGrid.transform.childCount);
        }

        /// <summary>
        /// Does nothing when logged out. Otherwise it shows only the match panel, selects its tab
        /// and refreshes all the badges.
        /// </summary>
        public void OpenMatchList()
        {
            if (FB.IsLoggedIn)
            {
                rankingListTab.SetActive(false);
                matchListTab.SetActive(true);
                receivedInvitesListTab.SetActive(false);
                sentInvitesListTab.SetActive(false);

                rankingTab.GetComponent<Tab>().DeselectMe();
                matchListTabObject.GetComponent<Tab>().SelectMe();
                receivedInvitesListTabObject.GetComponent<Tab>().DeselectMe();
                sentInvitesListTabObject.GetComponent<Tab>().DeselectMe();

                rankingTab.GetComponent<Tab>().UpdateIndicativeNumber(rankingListGrid.childCount);
                matchListTabObject.GetComponent<Tab>().UpdateIndicativeNumber(matchListGrid.childCount);
                receivedInvitesListTabObject.GetComponent<Tab>().UpdateIndicativeNumber(receivedInvitesListGrid.childCount);
                sentInvitesListTabObject.GetComponent<Tab>().UpdateIndicativeNumber(sentInvitesListGrid.childCount);

                alertMatch.UpdateIndicativeNumber(matchListGrid.transform.childCount);
                alertReceived.UpdateIndicativeNumber(receivedInvitesListGrid.transform.childCount);
                alertSent.UpdateIndicativeNumber(sentInvitesListGrid.transform.childCount);
            }
        }

        /// <summary>
        /// Does nothing when logged out. Otherwise it shows only the received-invites panel,
        /// selects its tab and refreshes all the badges.
        /// </summary>
        public void OpenReceivedInvitesList()
        {
            if (FB.IsLoggedIn)
            {
                rankingListTab.SetActive(false);
                matchListTab.SetActive(false);
                receivedInvitesListTab.SetActive(true);
                sentInvitesListTab.SetActive(false);

                rankingTab.GetComponent<Tab>().DeselectMe();
                matchListTabObject.GetComponent<Tab>().DeselectMe();
                receivedInvitesListTabObject.GetComponent<Tab>().SelectMe();
                sentInvitesListTabObject.GetComponent<Tab>().DeselectMe();

                rankingTab.GetComponent<Tab>().UpdateIndicativeNumber(rankingListGrid.childCount);
                matchListTabObject.GetComponent<Tab>().UpdateIndicativeNumber(matchListGrid.childCount);
                receivedInvitesListTabObject.GetComponent<Tab>().UpdateIndicativeNumber(receivedInvitesListGrid.childCount);
                sentInvitesListTabObject.GetComponent<Tab>().UpdateIndicativeNumber(sentInvitesListGrid.childCount);

                alertMatch.UpdateIndicativeNumber(matchListGrid.transform.childCount);
                alertReceived.UpdateIndicativeNumber(receivedInvitesListGrid.transform.childCount);
                alertSent.UpdateIndicativeNumber(sentInvitesListGrid.transform.childCount);
            }
        }

        /// <summary>
        /// Does nothing when logged out. Otherwise it shows only the sent-invites panel, selects
        /// its tab and refreshes all the badges.
        /// </summary>
        public void OpenSentInvitesList()
        {
            if (FB.IsLoggedIn)
            {
                rankingListTab.SetActive(false);
                matchListTab.SetActive(false);
                receivedInvitesListTab.SetActive(false);
                sentInvitesListTab.SetActive(true);

                rankingTab.GetComponent<Tab>().DeselectMe();
                matchListTabObject.GetComponent<Tab>().DeselectMe();
                receivedInvitesListTabObject.GetComponent<Tab>().DeselectMe();
                sentInvitesListTabObject.GetComponent<Tab>().SelectMe();

                rankingTab.GetComponent<Tab>().UpdateIndicativeNumber(rankingListGrid.childCount);
                matchListTabObject.GetComponent<Tab>().UpdateIndicativeNumber(matchListGrid.childCount);
                receivedInvitesListTabObject.GetComponent<Tab>().UpdateIndicativeNumber(receivedInvitesListGrid.childCount);
                sentInvitesListTabObject.GetComponent<Tab>().UpdateIndicativeNumber(sentInvitesListGrid.childCount);

                alertMatch.UpdateIndicativeNumber(matchListGrid.transform.childCount);
                alertReceived.UpdateIndicativeNumber(receivedInvitesListGrid.transform.childCount);
                alertSent.UpdateIndicativeNumber(sentInvitesListGrid.transform.childCount);
            }
        }

        /// <summary>
        /// Steps back through the three boards and wraps from 0 to 2. For example, 0 becomes -1,
        /// which is reset to 2, showing the accumulated-wealth title with the talents grid as
        /// scroll content.
        /// </summary>
        public void RankingBefore()
        {
            rankingIndex--;
            if (rankingIndex < 0)
            {
                rankingIndex = 2;
            }
            if (rankingIndex == 0)
            {
                titleRanking.text = LanguageManager.LoadText("Gameplay", "BusinessConcluded").ToUpper();
                rankingScrollRect.content = rankingListGrid.GetComponent<RectTransform>();
            }
            else if (rankingIndex == 1)
            {
                titleRanking.text = LanguageManager.LoadText("Gameplay", "SustainableTerritories").ToUpper();
                rankingScrollRect.content = sustainableTerritoriesListGrid.GetComponent<RectTransform>();
            }
            else if (rankingIndex == 2)
            {
                titleRanking.text = LanguageManager.LoadText("InitialScreen", "AccumulatedWealth").ToUpper();
                rankingScrollRect.content = talentsGrid.GetComponent<RectTransform>();
            }

            // ranking list
            for (int i = 0; i < rankings.Count; i++)
            {
                rankings[i].SetActive(false);
            }
            // Depends on rankings having an entry at the current index, which means at least three
            // entries.
            rankings[rankingIndex].SetActive(true);
        }

        /// <summary>
        /// Steps forward through the three boards and wraps from 2 to 0. For example, 2 becomes 3,
        /// which is reset to 0, showing the business-concluded title with the first grid.
        /// </summary>
        public void RankingNext()
        {
            rankingIndex++;
            if (rankingIndex > 2)
            {
                rankingIndex = 0;
            }
            if (rankingIndex == 0)
            {
                titleRanking.text = LanguageManager.LoadText("Gameplay", "BusinessConcluded").ToUpper();
                rankingScrollRect.content = rankingListGrid.GetComponent<RectTransform>();
            }
            else if (rankingIndex == 1)
            {
                titleRanking.text = LanguageManager.LoadText("Gameplay", "SustainableTerritories").ToUpper();
                rankingScrollRect.content = sustainableTerritoriesListGrid.GetComponent<RectTransform>();
            }
            else if (rankingIndex == 2)
            {
                titleRanking.text = LanguageManager.LoadText("InitialScreen", "AccumulatedWealth").ToUpper();
                rankingScrollRect.content = talentsGrid.GetComponent<RectTransform>();
            }

            // ranking list
            for (int i = 0; i < rankings.Count; i++)
            {
                rankings[i].SetActive(false);
            }
            rankings[rankingIndex].SetActive(true);
        }
    }
}
