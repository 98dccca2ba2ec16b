/*
 * Runs one match of the board game, either offline against CPU players or online in a shared room.
 * Awake and Start load the three card decks from JSON, wait for assets and for the backend to
 * register the player, then hand control to the setup screens, which call back into StartGame,
 * TutorialStartGame or StartGameOnline. Turns then cycle through NextPlayerTurn, InitTurn, the
 * exchange dice roll and StartTurn, while Update counts down the turn clock and calls EndTurn when
 * it runs out. Online, turn order, deck order and per-player state live in the room through
 * GameMultiplayerClient, a backend decides turn timeouts, and businesses other players complete
 * are settled here by the Simulate methods.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using LanteNo;
using UnityEngine.UI;
using Facebook.Unity;
using Prime31;
using UnityEngine.SceneManagement;
using DG.Tweening;
using TelvaVik;

namespace ProjectParadise
{
	/// <summary>
	/// Game manager.
	/// </summary>
	public class GameManager : MonoBehaviour 
	{
        public const int RESORUCES_TO_BE_SUSTAINABLE = 400;

        public const int SHORT_DURATION_MAX_TURNS = 3;
        public const int MEDIUM_DURATION_MAX_TURNS = 9;
        public const int LONG_DURATION_MAX_TURNS = 24;

        /// <summary>
        /// Set in Awake, so the GameManager that woke last is the one Instance returns.
        /// </summary>
        private static GameManager _instance;

        [SerializeField]
		private WorldResource[] _resources;

		[SerializeField]
		private List<Player> _players = new List<Player>(); 

		/// <summary>
		/// The highlighted territory. SelectTerritory toggles it and EndGame clears it.
		/// </summary>
		private Territory _selectedTerritory;

		[SerializeField]
		private int _turnTimeOfflineInMinutes = 2;

        /// <summary>
        /// Only a default. Start replaces it with the value for the chosen game type,
        /// TurnTimeoutCallback copies the room's limit online, TutorialStartGame sets 3 and
        /// ContinueGame doubles it.
        /// </summary>
        private int _gameMaxRounds = 5;

        [SerializeField]
        private Deck _businessDeck;

		[SerializeField]
		private Deck _insightDeck;

		[SerializeField]
		private Deck _challengeDeck;

		[SerializeField]
		private Map _map;

		/// <summary>
		/// Seconds left in the current turn. Update counts it down, and at zero or below the
		/// countdown stops until the clock is reset.
		/// </summary>
		private float _turnTime;
		// The running auto-roll of the exchange dice: StopCoroutine stops only the one it was given.
		private Coroutine _exchangeTimeout;
		/// <summary>
		/// Offline this indexes _players. Online it holds the room's turn value. -1 means no turn
		/// has begun, which PlayerTurn reports as null.
		/// </summary>
		private int _playerTurn;
		private int _roundNumber;

        private GameTypeObject.GameType _duration;

		[SerializeField]
		private GameObject _playerPrefab;

		[SerializeField]
		private ChooseTerritoryScreen _selectTerritoryScreen;

		[SerializeField]
		private GameCamera _gameCamera;

		/// <summary>
		/// Multiplier from the last exchange roll. ExchanceAnotherChance sets it to -1 while a
		/// reroll is pending.
		/// </summary>
		private int _exchangeValue;

		[SerializeField]
		private Transform _anchorCenter;

		[SerializeField]
		private GameObject _nextTurnButton;

		[SerializeField]
		private GameObject _skipTutorialButton;

		/// <summary>
		/// Hex color strings used in rich-text color tags and to tint avatars. Offline, GetColor
		/// removes each entry it hands out. Online, GetPlayerColorOnline indexes the list by player
		/// id minus one, so ids 1 to 6 map to the six entries in order.
		/// </summary>
		private List<string> _colorList = new List<string>() {"00c1ff","ff1a00","ff9535", "c054ff", "03bd03", "ffec00"};

		private List<Player> _finishedBusinessPlayersOffline = new List<Player>();
		private List<int> _finishedBusinessPlayersOnline = new List<int>();

		/// <summary>
		/// True while the exchange dice may be rolled. RollExchangeDice clears it, so the popup
		/// button and the 20-second auto-roll cannot both roll.
		/// </summary>
		private bool _canRollExchange;
		private bool _pauseTime;
		/// <summary>
		/// Records that the turn should pass once completed businesses are handled. NextPlayerTurn
		/// clears it in offline games.
		/// </summary>
		private bool _willEndTurn;
        private bool _isGameStarted;

		/// <summary>
		/// Downloaded profile pictures, keyed by player id, so each picture is fetched once.
		/// </summary>
		private Dictionary<int, Sprite> _playersPic = new Dictionary<int, Sprite>(); 
		/// <summary>
		/// Ids whose picture download is running. DownloadPic waits on an id found here, so the
		/// same picture is never requested twice at once.
		/// </summary>
		private List<string> _requests = new List<string>();

		/// <summary>
		/// Created on demand by LocalPlayerInit, or found in the scene by the online card-selection
		/// steps.
		/// </summary>
		private Player _localPlayer;
		private Player _humanPlayer;

		//Notification variables
		[SerializeField]
		private GameObject _sendObject;
		[SerializeField]
		private Canvas _canvas;
		[SerializeField]
		private Transform _exchangeDice;
		[SerializeField]
		private Sprite _sendImage;
        [SerializeField]
        private Text _exchangeLabel;

        [SerializeField]
        private GameObject _buttonEndTurn;
        [SerializeField]
        private GameObject _buttonChat;

        private int _onlineCompletedBusinessIndex;

        public static GameManager Instance
		{
			get
			{
				return _instance;
			}
		}
		
		/// <summary>
		/// Null before the first turn, when the index is -1. Otherwise it indexes _players
		/// directly, which is the offline player list.
		/// </summary>
		public Player PlayerTurn
		{
			get
			{
				if (_playerTurn < 0)
					return null;
				return _players[_playerTurn];
			}
		}
		
		public int RoundNumber
		{
			get
			{
				return _roundNumber;
			}
		}

        public Deck BusinessDeck
        {
            get
            {
                return _businessDeck;
            }
        }

        public Deck InsightDeck
        {
            get
            {
                return _insightDeck;
            }
        }

        public Deck ChallengeDeck
        {
            get
            {
                return _challengeDeck;
            }
        }

        public Map GameMap
        {
            get
            {
                return _map;
            }
        }

        public Territory SelectedTerritory
        {
            get
            {
                return _selectedTerritory;
            }
        }

		public WorldResource[] GameResources
		{
			get
			{
				return _resources;
			}
		}
		
		public int PlayersCount
		{
			get
			{
				return _players.Count;
			}
		}

		public ChooseTerritoryScreen SelectTerritoryScreen
		{
			get
			{
				return _selectTerritoryScreen;
			}
		}

		/// <summary>
		/// Online, setting the flag also stores it in the room through SetPause. CheckState reads
		/// it back with GetPause when a player rejoins.
		/// </summary>
		public bool PauseTime
		{
			get
			{
                return _pauseTime;
			}

            set
            {
                _pauseTime = value;
                if (PersistentData.Instance.IsMultiplayer)
                    GameMultiplayerClient.Instance.SetPause(_pauseTime);
            }
		}

        /// <summary>
        /// True once EndGame runs or the round count reaches the limit. CheckState also sets it
        /// before CheckTurnStatus, which waits while it is true until TurnTimeoutCallback
        /// recomputes it from the rounds.
        /// </summary>
        public bool GameEnded
        {
            get;
            private set;
        }

        /// <summary>
        /// Online, only the room state decides the answer, so the private setter matters only
        /// offline.
        /// </summary>
        public bool IsGameStarted
        {
            get
            {
                if (PersistentData.Instance.IsMultiplayer)
                {
                    return GameMultiplayerClient.Instance.GetRoomState() == RoomState.Playing;
                }

                return _isGameStarted;

            }
            private set
            {
                _isGameStarted = value;
            }
        }

		/// <summary>
		/// Indexes the offline list with no check, so the index must lie between 0 and PlayersCount
		/// - 1.
		/// </summary>
		public Player GetPlayer(int index)
		{
			return _players [index];
		}

        /// <summary>
        /// Returns the list itself, so changes made by callers are seen by the turn logic.
        /// </summary>
        public List<Player> PlayersListOffline
        {
            get
            {
                return _players;
            }
        }

		public int Turn
		{
			get{ return _playerTurn; }
		}

		/// <summary>
		/// The first read creates the local player from the prefab, so a read never returns null.
		/// </summary>
		public Player LocalPlayer
		{
			get
			{
				LocalPlayerInit ();
				return _localPlayer;
			}
			set
			{
				_localPlayer = value;
			}
		}

        /// <summary>
        /// Example: a limit of 5 rounds with _roundNumber 2 leaves 3.
        /// </summary>
        public int TurnsLeft
        {
            get
            {
                return _gameMaxRounds - _roundNumber;
            }
        }

        /// <summary>
        /// Gate for online turn passing. CheckTurnStatus waits until it is true before it asks the
        /// backend for the turn timeout, and the setup steps set it false to hold turns back.
        /// </summary>
        public bool CanPassTurn

        {
            get;
            set;
        }

        /// <summary>
        /// Offline only. It caches the first player in the list that is not a CPU. Online it is
        /// always null.
        /// </summary>
        public Player HumanPlayer
        {
            get
            {
                if (PersistentData.Instance.IsMultiplayer)
                    return null;

                if (_humanPlayer == null)
                {
                    foreach (Player p in this.PlayersListOffline)
                    {
                        if (!p.IsCPU)
                        {
                            _humanPlayer = p;
                            break;
                        }
                    }
                }
                return _humanPlayer;
            }
            
        }

        public GameCamera GameCamera
        {
            get
            {
                return _gameCamera;
            }
        }

        /// <summary>
        /// Only clears the label to "--" when it is not the local player's turn. On the local
        /// player's turn the label is left for the roll to fill.
        /// </summary>
        public void SetExchangePanel(bool isLocalPlayerTurn)
        {
            if (!isLocalPlayerTurn)
                _exchangeLabel.text = "--";
        }

        public int ExchangeValue
        {
            get
            {
                return _exchangeValue;
            }
        }

        public GameObject ButtonEndTurn
        {
            get
            {
                return _buttonEndTurn;
            }
        }

        public GameObject ButtonChat
        {
            get
            {
                return _buttonChat;
            }
        }

        public int GameMaxRound
        {
            get
            {
                return _gameMaxRounds;
            }
        }

        public GameTypeObject.GameType GameDuration
        {
            get
            {
                return _duration;
            }
        }

        /// <summary>
        /// False as soon as one territory is unsustainable. A map with no territories counts as
        /// sustainable.
        /// </summary>
        public bool IsWorldSustainable
        {
            get
            {
                foreach (Territory t in this._map.TerritoryList)
                {
                    if (!t.IsSustainable)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

		/// <summary>
		/// _instance is set first so other objects can use Instance from here on. Cards load before
		/// any early return, so the decks are filled even when the room has already ended.
		/// </summary>
		void Awake()
		{
			_instance = this;
            LoadCards();
            CanPassTurn = true;
            _playersPic = new Dictionary<int, Sprite>();
            _requests = new List<string>();

            _skipTutorialButton.SetActive(PersistentData.Instance.IsTutorial);

            _buttonChat.transform.GetChild(0).gameObject.SetActive(false);
            if (PersistentData.Instance.IsMultiplayer)
			{
				// A finished room shows only the ended popup, whose button leads to
				// EndGameAndAbandomRoom. The return skips the rest of the setup.
				if (GameMultiplayerClient.Instance.IsGameEnded())
				{
                    ScreenManager.Instance.CloseAll ();
					DiceManager.Instance.Disable ();
                    
                    string title = string.Empty;
                    string msg = LanguageManager.LoadText("Popup", "GameEnded");
                    string btnTxt = LanguageManager.LoadText("General", "Ok");
                    PopUpManager.Instance.Open(title, msg, EndGameAndAbandomRoom, btnTxt, PopupType.Generic);
					return;
				}

                // Online rooms show the next-turn button, though the tutorial branch below can
                // hide it again.
                _nextTurnButton.SetActive(true);

                //-1 is the invalid state
                if (GameMultiplayerClient.Instance.GetPlayerAvatarId(GameMultiplayerClient.Instance.LocalPlayerId) < 0)
                    GameMultiplayerClient.Instance.SetLocalPlayerAvatarId(PersistentData.Instance.SelectedAvatarID);

                // A missing avatar name is filled in from the name saved on this device.
                if (string.IsNullOrEmpty(GameMultiplayerClient.Instance.GetPlayerAvatarName(GameMultiplayerClient.Instance.LocalPlayer)))
                    GameMultiplayerClient.Instance.SetLocalPlayerAvatarName(PersistentData.Instance.AvatarName);
            }

            // The tutorial hides the next-turn button. Any other game records that gameplay has
            // been entered.
            if (PersistentData.Instance.IsTutorial)
            {
                _nextTurnButton.SetActive(false);
            }

            else
            {
                PersistentData.Instance.AlreadyEnteredOnGameplay = true;
            }
		}

        /// <summary>
        /// Maps a resource name, in English or a translated form, to a canonical name by
        /// lower-cased substring tests, then returns the resource whose N equals that name. The
        /// tests run in order, and a later match overwrites an earlier one. Example: "Recursos
        /// Naturais" contains "naturais", which gives "Natural". If no resource carries the chosen
        /// name, the result is null.
        /// </summary>
        public WorldResource GetResources(string resourceName)
        {
            string filteredName = string.Empty;
            resourceName = resourceName.ToLower();

            if (resourceName.Contains("Knowledge".ToLower()) || resourceName.Contains("Conhecimento".ToLower()) || resourceName.Contains("Conocimiento".ToLower()))
            {
                filteredName = "Knowledge";
            }

            if (resourceName.Contains("Technology".ToLower()) || resourceName.Contains("Tecnologia".ToLower()) || resourceName.Contains("Tecnologia".ToLower()))
            {
                filteredName = "Technology";
            }

            if (resourceName.Contains("People".ToLower()) || resourceName.Contains("Pessoas".ToLower()) || resourceName.Contains("Persona".ToLower()))
            {
                filteredName = "People";
            }

            if (resourceName.Contains("Talent".ToLower()) || resourceName.Contains("Talento".ToLower()) || resourceName.Contains("Talento".ToLower()))
            {
                filteredName = "Talent";
            }

            if (resourceName.Contains("Natural".ToLower()) || resourceName.Contains("Naturais".ToLower()) || resourceName.Contains("Naturales".ToLower()))
            {
                filteredName = "Natural";
            }

            foreach (WorldResource wr in _resources)
            {
                if (wr.N == filteredName)
                {
                    return wr;
                }
            }

            return null;
        }

        /// <summary>
        /// The match is case-sensitive, and any tier other than the four known strings falls back
        /// to Easy.
        /// </summary>
        private CardDificulty GetDificulty(string tier)
        {
            switch(tier)
            {
                case "easy":
                    return CardDificulty.Easy;
                case "medium":
                    return CardDificulty.Medium;
                case "hard":
                    return CardDificulty.Hard;
                case "veryhard":
                    return CardDificulty.VeryHard;
                default:
                    return CardDificulty.Easy;
            }
        }

        /// <summary>
        /// Rebuilds the business deck from the JSON array held in PersistentData. Quantities in the
        /// data are multiplied by 100, so resource1_qt 2 requires 200 of that resource, and both
        /// reward multipliers are scaled the same way. Each card gets exactly two required
        /// resources, resource1 first and then resource2.
        /// </summary>
        private void LoadBusinessCardsFromJSON()
        {
            _businessDeck.ClearCardsList();
            
            var jsonFormat = SimpleJSON.JSON.Parse(PersistentData.Instance.BusinessCardData);

            for (int i = 0; i < jsonFormat.Count; i++)
            {
                // Cards are created at run time as ScriptableObject instances rather than loaded
                // from assets.
                BusinessCard bc = ScriptableObject.CreateInstance<BusinessCard>();
                bc.Id = jsonFormat[i]["code"].Value;
                bc.Name = jsonFormat[i]["title"].Value;
                bc.Description = jsonFormat[i]["story"].Value;
                
                WorldResource rsc1 = GetResources(jsonFormat[i]["resource1"].Value);
                int rc1Qtd = jsonFormat[i]["resource1_qt"].AsInt;
                bc.RequiredResources.Add(new TerritoryResource(rsc1, rc1Qtd * 100));

                WorldResource rsc2 = GetResources(jsonFormat[i]["resource2"].Value);
                int rc2Qtd = jsonFormat[i]["resource2_qt"].AsInt;
                bc.RequiredResources.Add(new TerritoryResource(rsc2, rc2Qtd * 100));


                bc.EntrepreneurRewardMultiply = jsonFormat[i]["profit_enterp"].AsInt * 100;
                bc.InvestorRewardMultiply = jsonFormat[i]["profit_invest"].AsInt * 100;

                WorldResource prsc = GetResources(jsonFormat[i]["profit_resource"].Value);
                int prscQtd = jsonFormat[i]["profit_resource_qt"].AsInt;

                // The profit resource follows the same scaling: profit_resource_qt 3 rewards 300.
                bc.RewardResource = new TerritoryResource(prsc, prscQtd * 100);
                bc.Dificulty = GetDificulty(jsonFormat[i]["tier"].Value);

                _businessDeck.AddCard(bc);
            }
        }

        /// <summary>
        /// An insight card gets only the resources whose quantity is above zero, again multiplied
        /// by 100. Example: technology_qt 3 with every other quantity 0 gives a single entry of 300
        /// technology. The destiny text goes to SetType.
        /// </summary>
        private void LoadInsightCardsFromJSON()
        {
            _insightDeck.ClearCardsList();

            var jsonFormat = SimpleJSON.JSON.Parse(PersistentData.Instance.InsightCardData);

            for (int i = 0; i < jsonFormat.Count; i++)
            {

                InsightCard ic = ScriptableObject.CreateInstance<InsightCard>();
                ic.Id = jsonFormat[i]["code"].Value;
                ic.Description = jsonFormat[i]["story"].Value;

                if (jsonFormat[i]["technology_qt"].AsInt > 0)
                {
                    WorldResource tech = GetResources("technology");
                    ic.Resources.Add(new TerritoryResource(tech, jsonFormat[i]["technology_qt"].AsInt * 100));
                }

                if (jsonFormat[i]["knowledge_qt"].AsInt > 0)
                {
                    WorldResource know = GetResources("knowledge");
                    ic.Resources.Add(new TerritoryResource(know, jsonFormat[i]["knowledge_qt"].AsInt * 100));
                }

                if (jsonFormat[i]["talent_qt"].AsInt > 0)
                {
                    WorldResource tal = GetResources("talent");
                    ic.Resources.Add(new TerritoryResource(tal, jsonFormat[i]["talent_qt"].AsInt * 100));
                }

                if (jsonFormat[i]["natural_qt"].AsInt > 0)
                {
                    WorldResource nat = GetResources("natural");
                    ic.Resources.Add(new TerritoryResource(nat, jsonFormat[i]["natural_qt"].AsInt * 100));
                }

                if (jsonFormat[i]["people_qt"].AsInt > 0)
                {
                    WorldResource pep = GetResources("people");
                    ic.Resources.Add(new TerritoryResource(pep, jsonFormat[i]["people_qt"].AsInt * 100));
                }

                ic.SetType(jsonFormat[i]["destiny"].Value);

                 _insightDeck.AddCard(ic);
            }
        }

        /// <summary>
        /// Every challenge card is created as a leave-territory-with-resource challenge. The
        /// duration code maps 1, 2 and 3 to SHORT, MEDIUM and LONG, and any other value to NONE.
        /// </summary>
        private void LoadChallengeCardsFromJSON()
        {
            _challengeDeck.ClearCardsList();

            var jsonFormat = SimpleJSON.JSON.Parse(PersistentData.Instance.ChallengeCardData);

            for (int i = 0; i < jsonFormat.Count; i++)
            {

                ChallengeLeaveTerritoryWithResource clt = ScriptableObject.CreateInstance<ChallengeLeaveTerritoryWithResource>();
                clt.Id = jsonFormat[i]["code"].Value;
                clt.Description = jsonFormat[i]["story"].Value;

                WorldResource rs = GetResources(jsonFormat[i]["resource1"].Value);

                int qtd = jsonFormat[i]["resource1_qt"].AsInt;

                // Scaled like the other card quantities: resource1_qt 4 requires 400.
                clt.RequiredResource = new TerritoryResource(rs, qtd * 100);
                clt.TerritoryQuantity = jsonFormat[i]["territories_qt"].AsInt;
                clt.Gold = jsonFormat[i]["gold"].AsInt;

                int duration = jsonFormat[i]["duration"].AsInt;

                switch (duration)
                {
                    case 1:
                        clt.Duration = GameTypeObject.GameType.SHORT;
                        break;
                    case 2:
                        clt.Duration = GameTypeObject.GameType.MEDIUM;
                        break;
                    case 3:
                        clt.Duration = GameTypeObject.GameType.LONG;
                        break;
                    default:
                        clt.Duration = GameTypeObject.GameType.NONE;
                        break;
                }

                _challengeDeck.AddCard(clt);
            }
        }

        /// <summary>
        /// The decks must be filled before the Save and Load hooks are attached and before any
        /// shuffle or load from the room.
        /// </summary>
        private void LoadCards()
        {
            LoadBusinessCardsFromJSON();
            LoadInsightCardsFromJSON();
            LoadChallengeCardsFromJSON();

            // Online, each deck's Save and Load hooks point at the room methods below. A deck the
            // room already stores is loaded instead of shuffled, so a client that joins later
            // follows the stored order rather than its own shuffle.
            if (PersistentData.Instance.IsMultiplayer)
            {
                _insightDeck.Save = SaveInsightDeck;
                _insightDeck.Load = LoadInsightDeck;
                _businessDeck.Save = SaveBusinessDeck;
                _businessDeck.Load = LoadBusinessDeck;
                _challengeDeck.Save = SaveChallengeDeck;
                _challengeDeck.Load = LoadChallengeDeck;

                if (GameMultiplayerClient.Instance.GetInsightDeck() == null)
                    _insightDeck.Shuffle();
                else
                    LoadInsightDeck();

                if (GameMultiplayerClient.Instance.GetBusinessDeck() == null)
                    _businessDeck.Shuffle();
                else
                    LoadBusinessDeck();

                if (GameMultiplayerClient.Instance.GetChallengeDeck() == null)
                    _challengeDeck.Shuffle();
                else
                    LoadChallengeDeck();
            }

            else
            {
                _businessDeck.Shuffle();
                _insightDeck.Shuffle();
                _challengeDeck.Shuffle();
            }
        }

		/// <summary>
		/// Runs as a coroutine. Setup continues only after assets are ready and, online, after the
		/// backend has registered the player.
		/// </summary>
		IEnumerator Start()
		{
			if (PersistentData.Instance.IsMultiplayer)
            {
                PleaseWait.Instance.Show(false);

                // The player's backend id is written to the room when the room has none for it.
                // DownloadPic later reads this id to fetch the picture.
                if (string.IsNullOrEmpty(GameMultiplayerClient.Instance.GetPlayerFacebookId(GameMultiplayerClient.Instance.LocalPlayerId)))
                    GameMultiplayerClient.Instance.SaveLocalPlayerFacebookId(PersistentData.Instance.PlayerID);

                // Awake has already shown the ended popup, so nothing else is set up.
                if (GameMultiplayerClient.Instance.IsGameEnded())
                    yield break;

                //Check if the local player is registered and waits until he is
                if (!GameMultiplayerClient.Instance.IsLocalPlayerRegitered())
                {
                    // Polls the backend until it accepts the local player into the room. Each try
                    // waits for its callback, then one second more. Only a result code of 0 ends
                    // the loop, so a failing backend keeps it retrying.
                    bool playerAddedToRoom = false;

                    while (!playerAddedToRoom)
                    {
                        bool gotResult = false;
                        NetworkConnection.Instance.PlayerCanChooseTerritory(PersistentData.Instance.PlayerID, GameMultiplayerClient.Instance.CurrentRoomName, 
                        (result) =>
                        {
                            var json = SimpleJSON.JSON.Parse(result);

                            //Sucess
                            if (json["result"]["code"].AsInt == 0)
                            {
                                playerAddedToRoom = true;
                                GameMultiplayerClient.Instance.LocalPlayerRegitered();
                            }

                            gotResult = true;
                        });

                        while (!gotResult)
                        {
                            yield return 0;
                        }

                        yield return new WaitForSeconds(1f);
                    }
                }
            }

            //Wait for the assets to load
            while (!LoadingScreenAssets.Instance.IsReady)
            {
                yield return 0;
            }

            // The wait screen shown earlier is hidden only after the assets are ready.
            PleaseWait.Instance.Hide();

			if (_map != null)
			{
				_map.Init();
			}

            _exchangeLabel.text = "--";
            // -1 marks that no turn has begun. The first InitTurn, or the room's turn value
            // online, replaces it.
            _playerTurn = -1;
            _pauseTime = false;

            // The round limit comes from the game type chosen before this scene loaded.
            _gameMaxRounds = Utils.GetGameMaxRounds(PersistentData.Instance.ChosenGameType);
            GUIManager.Instance.LoadGameChat();

            // WaitScreen carries the setup on one frame later.
            StartCoroutine(WaitScreen());
		}

        IEnumerator WaitScreen()
        {
            //wait 1 frame to make sure everything loaded
            yield return 0;

            // Online, CheckState decides which setup step to resume. Offline, the talent screen
            // starts the setup chain.
            if (PersistentData.Instance.IsMultiplayer)
            {
                CheckState();
            }

            else
            {
                _duration = PersistentData.Instance.ChosenGameType;
                TurnTalentScreen turnTalent = ScreenManager.Instance.GetScreenTypeOf(typeof(TurnTalentScreen)) as TurnTalentScreen;
                turnTalent.Initialize();
            }
        }

		/// <summary>
		/// Creates and initialises the local player only once. Later calls do nothing while
		/// _localPlayer is set.
		/// </summary>
		public void LocalPlayerInit()
		{
			if (_localPlayer == null)
			{
				GameObject go = Instantiate(_playerPrefab);
                _localPlayer = go.GetComponent<Player>();
                _localPlayer.Init();
			}	
		}
		
		/// <summary>
		/// Resumes an online room. A rejoining client follows the stored room state: Playing
		/// rebuilds the local player and the panels and starts CheckTurnStatus, None moves the room
		/// to territory selection, and Select_Initial_Territory reopens the territory screen. A
		/// client that did not rejoin writes the chosen duration and the selection state into the
		/// room.
		/// </summary>
		public void CheckState()
		{
		    RoomState state = GameMultiplayerClient.Instance.GetRoomState();

		    if (GameMultiplayerClient.Instance.Rejoined)
            {
                Debug.Log("TESTE: CHECK ROOM STATE: " + state.ToString());

                // On a rejoin the duration comes from the room, not from the local choice.
                _duration = GameMultiplayerClient.Instance.GetGameDuration();

		        TurnTalentScreen turnTalent =
		            ScreenManager.Instance.GetScreenTypeOf(typeof (TurnTalentScreen)) as TurnTalentScreen;

		        ChooseTerritoryScreen chooseTerritory =
		            ScreenManager.Instance.GetScreenTypeOf(typeof (ChooseTerritoryScreen)) as
		                ChooseTerritoryScreen;

		        switch (state)
		        {
		            case RoomState.Playing:
                        Debug.Log("TESTE: ROOM STATE: PLAYING");
		                // The room's pause flag goes straight into the field, so the setter does
		                // not send it back to the room.
		                _pauseTime = GameMultiplayerClient.Instance.GetPause();

		                LocalPlayerInit();

		                ScreenManager.Instance.CloseAll();

		                DiceManager.Instance.Disable();

		                _localPlayer.Rejoined();

		                PlayersCardsManager.Instance.Init();

		                GameMultiplayerClient.Instance.LocalPlayerRejoined();
		                TerritoryPanel.Instance.Init();
		                CanPassTurn = true;
		                GUIManager.Instance.InitBusinessCardButton(_localPlayer.OpenBusinessCard);

		                // CheckTurnStatus waits while this is true, which holds it until
		                // TurnTimeoutCallback sets the real value from the round count.
		                GameEnded = true;
		                StartCoroutine(CheckTurnStatus());
		                break;
		            case RoomState.None:
		                GameMultiplayerClient.Instance.SetRoomState(RoomState.Select_Initial_Territory);

		                turnTalent.Initialize();

		                // Turn passing stays blocked during setup. StartGameOnline and WaitOthers
		                // set it back to true.
		                CanPassTurn = false;
		                break;
		            case RoomState.Select_Initial_Territory:
		                DiceManager.Instance.Disable();
		                LocalPlayerInit();
                        CanPassTurn = false;
                        if (chooseTerritory != null)
		                {
		                    chooseTerritory.gameObject.SetActive(true);

		                    ScreenManager.Instance.SelectScreen(chooseTerritory);

		                    chooseTerritory.OnlinePlayersChoose();
		                }
		                break;
		        }
            }

            else
            {
                _duration = PersistentData.Instance.ChosenGameType;

                GameMultiplayerClient.Instance.SetGameDuration(_duration);
                GameMultiplayerClient.Instance.SetRoomState(RoomState.Select_Initial_Territory);
                TurnTalentScreen turnTalent =
                    ScreenManager.Instance.GetScreenTypeOf(typeof (TurnTalentScreen)) as TurnTalentScreen;

                turnTalent.Initialize();
            }
		}

		/// <summary>
		/// Resumes, at the step stored in the room, a business completion that this client left
		/// unfinished. PauseTime is set first so the turn clock stops while the step's screen is
		/// open. Get_Insight_Card and Apply_Insight both show the insight card. A state with no
		/// case, such as None, only pauses.
		/// </summary>
		public void CheckCompletedBusinessState(PlayerCompleteBusinessState playerCompleteBusinessState)
		{
			PauseTime = true;
            switch (playerCompleteBusinessState)
			{
			case PlayerCompleteBusinessState.Roll_Enrepreneur_Dice:
				_localPlayer.OpenEntrepreneurMentor ();
				break;
			case PlayerCompleteBusinessState.Roll_Investor_Dice:
				_localPlayer.OpenInvestorMentor ();
				break;
			case PlayerCompleteBusinessState.Get_Insight_Card:
				_localPlayer.ShowInsightCard ();
				break;
			case PlayerCompleteBusinessState.Apply_Insight:
				_localPlayer.ShowInsightCard ();
				break;
			case PlayerCompleteBusinessState.Back_Territory:
				_localPlayer.ShowBackTerritory ();
				break;
			case PlayerCompleteBusinessState.Select_New_Territory:
				_localPlayer.SelectNewTeritory ();
				break;
			case PlayerCompleteBusinessState.Apply_Xp:
				_localPlayer.ApplyBusinessXp ();
				break;
			}
		}

		/// <summary>
		/// Handles the backend's turn-timeout answer. When the timeout is under 1 second,
		/// past_turns from the response is added to the room's turn count before it is read. The
		/// clock, round, turn and limit are then copied from the room, and reaching the limit ends
		/// the game. Example: round 5 with a limit of 5 sets GameEnded and calls EndGame.
		/// </summary>
		void TurnTimeoutCallback(string data)
		{
		    var response = SimpleJSON.JSON.Parse(data);

		    if (response["result"]["code"].AsInt == 0)
		    {
                Debug.LogWarning("TESTE: TurnTimeoutCallback - " + response.ToString());
                int timeout = response["result"]["data"]["next_turn_timeout_in_seconds"].AsInt;

                if (timeout < 1)
                {
                    int passedTurns = response["result"]["data"]["past_turns"].AsInt;
                    GameMultiplayerClient.Instance.AddValueToTurn(passedTurns);
                }

                _turnTime = timeout;
                _roundNumber = GameMultiplayerClient.Instance.GetRound();
                _playerTurn = GameMultiplayerClient.Instance.GetTurn();
                _gameMaxRounds = GameMultiplayerClient.Instance.GetMaxRound();

		        GameEnded = _roundNumber >= _gameMaxRounds;

                // Rounds count from zero internally, and the display shows _roundNumber + 1.
                GUIManager.Instance.UpdateTurnInfo(_roundNumber + 1, _gameMaxRounds);
                if (GameEnded)
                {
                    StopCoroutine(CheckTurnStatus());
                    EndGame();
                }
            }
            else
            {
                // Any result code other than 0 only shows the connection popup and leaves the
                // clock and turn unchanged.
                PopUpManager.Instance.Open(String.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
            }
		}

		/// <summary>
		/// Deck persistence hooks attached in LoadCards. Each pair acts only in multiplayer and
		/// copies the deck's Cid to or from the room.
		/// </summary>
		public void SaveBusinessDeck()
		{
			if (PersistentData.Instance.IsMultiplayer)
				GameMultiplayerClient.Instance.SaveBusinessDeck (_businessDeck.Cid);
		}

		public void LoadBusinessDeck()
		{
			if (PersistentData.Instance.IsMultiplayer)
				_businessDeck.Cid = GameMultiplayerClient.Instance.GetBusinessDeck ();
		}

		public void SaveInsightDeck()
		{
			if (PersistentData.Instance.IsMultiplayer)
				GameMultiplayerClient.Instance.SaveInsightDeck (_insightDeck.Cid);
		}

		public void LoadInsightDeck()
		{
			if (PersistentData.Instance.IsMultiplayer)
				_insightDeck.Cid = GameMultiplayerClient.Instance.GetInsightDeck ();
		}

		public void SaveChallengeDeck()
		{
			if (PersistentData.Instance.IsMultiplayer)
				GameMultiplayerClient.Instance.SaveChallengeDeck (_challengeDeck.Cid);
		}

		public void LoadChallengeDeck()
		{
			if (PersistentData.Instance.IsMultiplayer)
				_challengeDeck.Cid = GameMultiplayerClient.Instance.GetChallengeDeck ();
		}

		/// <summary>
		/// Offline start, reached after the setup screens. The tutorial hands over to its own step
		/// instead. Players are initialised before the cards manager and the challenge panel. With
		/// the index at -1, NextPlayerTurn finds PlayerTurn null, goes straight to InitTurn and
		/// gives the first turn to index 0.
		/// </summary>
		public void StartGame()
		{
			if (PersistentData.Instance.IsTutorial)
			{
				Tutorial.Instance.ChangeStepTo(Tutorial.TutorialSteps.Start_Game);
				return;
			}

            IsGameStarted = true;
            GameEnded = false;
			_playerTurn = -1;
			_roundNumber = 0;
			GUIManager.Instance.UpdateTurnInfo (_roundNumber + 1, _gameMaxRounds);
			InitPlayers ();
			PlayersCardsManager.Instance.Init ();
            ChallengeCardPanel.Instance.Init();
			NextPlayerTurn ();
			SetCPUsStates ();
		}

        /// <summary>
        /// Tutorial version of StartGame with a fixed limit of 3 rounds. HumanPlayer must already
        /// hold a business card, because that card is shown before the first turn.
        /// </summary>
        public void TutorialStartGame()
        {
            GameEnded = false;
            _playerTurn = -1;
            _roundNumber = 0;
            _gameMaxRounds = 3;
            GUIManager.Instance.ShowTopBar();
            GUIManager.Instance.UpdateTurnInfo(_roundNumber + 1, _gameMaxRounds);
            InitPlayers();
            PlayersCardsManager.Instance.Init();
            BusinessCardCompleteScreen.Instance.FillMinimizedCard(HumanPlayer.MyBusinessCard);

            TerritoryPanel.Instance.Init();
            ChallengeCardPanel.Instance.Init();

            NextPlayerTurn();
            SetCPUsStates();
        }
		

        /// <summary>
        /// Called once every player is ready. It marks the room as Playing, then loads the local
        /// player's business card, challenge and territory from the room. Only the client with the
        /// lowest player id registers the start with the backend, so the registration happens once
        /// per room.
        /// </summary>
        public void StartGameOnline()
        {
            CanPassTurn = true;
            GameMultiplayerClient.Instance.SetRoomState(RoomState.Playing);
            WaitOtherPlayersInfo.Instance.Close();
            _localPlayer.Init();
            _localPlayer.LoadOnlineBusinessCard();
            _localPlayer.LoadOnlineChallengeCard();
            _localPlayer.LoadOnlineTerritory();
            GUIManager.Instance.InitBusinessCardButton(_localPlayer.OpenBusinessCard);

            _playerTurn = -1;
            _roundNumber = 0;
            PlayersCardsManager.Instance.Init();
            BusinessCardCompleteScreen.Instance.FillMinimizedCard(_localPlayer.MyBusinessCard);
            TerritoryPanel.Instance.Init();

            //I should be the first in the playerslist
            if (GameMultiplayerClient.Instance.IsLocalPlayerLowestId())
                StartCoroutine(DoStartGameOnline());
        }

        /// <summary>
        /// Sends the backend every player's seat, counted from 1 in the room's ordered list. When
        /// all calls have answered, it asks for the first turn timeout with the new-game flag and
        /// then starts the room's game.
        /// </summary>
        IEnumerator DoStartGameOnline()
        {
            int count = 0;
            List<ExitGames.Client.Photon.LoadBalancing.Player> listPlayersOnline = GameMultiplayerClient.Instance.PlayersListOrdered();
            for (int i = 0; i < listPlayersOnline.Count; i++)
            {
                string fbid = GameMultiplayerClient.Instance.GetPlayerFacebookId(listPlayersOnline[i]);
                NetworkConnection.Instance.StartGame(fbid, GameMultiplayerClient.Instance.CurrentRoomName, (i + 1),
                    (result) =>
                    {
                        var json = SimpleJSON.JSON.Parse(result);

                        if (json["result"]["code"].AsInt == 0)
                        {
                            Debug.Log("Backend: " + json["result"]["message"].ToString());
                        }

                        // Failed answers are counted too, so the wait below ends when every call
                        // has returned. A call that never answers keeps the coroutine waiting.
                        count++;
                    });
            }

            while (count < listPlayersOnline.Count)
            {
                yield return 0;
            }

            NetworkConnection.Instance.GetGameTurnTimeout(GameMultiplayerClient.Instance.CurrentRoomName, true, (result) =>
            {
                var json = SimpleJSON.JSON.Parse(result);
                GameMultiplayerClient.Instance.StartGame();
            });
        }

        /// <summary>
        /// Entry point of an online turn. It waits for CanPassTurn, asks the backend for the
        /// timeout and waits while GameEnded is true. If the game has ended, EndGame runs inside
        /// the callback and this coroutine keeps waiting. After that, a local player still partway
        /// through a business completion resumes that step instead of seeing the turn screen.
        /// </summary>
        public IEnumerator CheckTurnStatus(bool newGame = false)
        {
            GUIManager.Instance.CloseChat();
            ButtonChat.SetActive(true);
            while (!CanPassTurn)
            {
                yield return 0;
            }

            NetworkConnection.Instance.GetGameTurnTimeout(GameMultiplayerClient.Instance.CurrentRoomName, newGame, TurnTimeoutCallback);

            while (GameEnded)
            {
                yield return 0;
            }

            GUIManager.Instance.UpdateTurnInfo(_roundNumber + 1, _gameMaxRounds);

            PlayerCompleteBusinessState playerCompleteBusinessState = GameMultiplayerClient.Instance.GetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.LocalPlayer);

            if (playerCompleteBusinessState != PlayerCompleteBusinessState.None)
            {
                GUIManager.Instance.CloseChat();
                ButtonChat.SetActive(false);
                CheckCompletedBusinessState(playerCompleteBusinessState);
                yield break;
            }

            string name = GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.PlayerPlayingTurnId());
            RankingTalent.Instance.CloseRankScreen();
            WorldResourcesPanel.Instance.PanelResourcesOff();
            // The turn holder's screen continues into the exchange roll. Every other client
            // continues straight into its online turn start.
            if (GameMultiplayerClient.Instance.IsLocalPlayerTurn())
            {
                GUIManager.Instance.AddGameLogMessage("LogMessage/TurnInfo", name);

                PlayerTurnScreen.Instance.ShowPlayerTurn(GameMultiplayerClient.Instance.PlayerPlayingTurnId(), GenerateExchangeValue);
            }
            else
            {
                //Apesar do fato de outro jogador estar assumindo a vez, os players são instruídos de tal forma
                //que apenas 1 irá fazer o log para todos
                if (!GameMultiplayerClient.Instance.IsPlayerOnline(GameMultiplayerClient.Instance.PlayerPlayingTurnId()) &&
                    GameMultiplayerClient.Instance.IsLocalPlayerLowestId())
                {
                    GUIManager.Instance.AddGameLogMessage("LogMessage/TurnInfo", name);
                }

                PlayerTurnScreen.Instance.ShowPlayerTurn(GameMultiplayerClient.Instance.PlayerPlayingTurnId(), _localPlayer.StartTurnOnline);
            }

            // The turn indicator is shown on every client, whoever holds the turn.
            PlayersCardsManager.Instance.ShowTurnIndicator(GameMultiplayerClient.Instance.PlayerPlayingTurnId());
        }

        /// <summary>
        /// Marks the local player ready in the room before polling for the others.
        /// </summary>
        public void WaitToStartOnlineGame()
        {
            GameMultiplayerClient.Instance.LocalPlayerReady();
            StartCoroutine(WaitOthers());
        }

        IEnumerator WaitOthers()
        {
            int invites = GameMultiplayerClient.Instance.GetNumberOfPlayersInvited();

            yield return new WaitForSeconds(1f);

            WaitOtherPlayersInfo.Instance.Open(false);

            bool waiting = true;

            while (waiting)
            {
                yield return new WaitForSeconds(0.3f);
                List<ExitGames.Client.Photon.LoadBalancing.Player> listPlayersOnline = GameMultiplayerClient.Instance.PlayersListInRoom();

                List<ExitGames.Client.Photon.LoadBalancing.Player> validPlayers = new List<ExitGames.Client.Photon.LoadBalancing.Player>();

                for (int i = 0; i < listPlayersOnline.Count; i++)
                {
                    if (GameMultiplayerClient.Instance.IsPlayerReady(listPlayersOnline[i]))
                    {
                        validPlayers.Add(listPlayersOnline[i]);
                    }
                }

                // The game starts once as many ready players as room members are counted. The list
                // is read again on each pass, so players who join later are included.
                if (validPlayers.Count >= GameMultiplayerClient.Instance.NumberOfPlayersInRoom)
                {
                    waiting = false;
                    StartGameOnline();
                }
            }

            // Reached only after StartGameOnline has run. It re-enables the turn passing that
            // setup had blocked.
            CanPassTurn = true;
        }

		/// <summary>
		/// Each human player is bound to the business card button before Init. CPU players only get
		/// Init.
		/// </summary>
		public void InitPlayers()
		{
			for (int i = 0; i < _players.Count; i++)
			{
                if (!_players[i].IsCPU)
                {
                    GUIManager.Instance.InitBusinessCardButton(_players[i].OpenBusinessCard);
                }

				_players[i].Init();
			}
		}

		/// <summary>
		/// Gives every player after index 0 a mood message by comparing their resources with player
		/// 0's, position by position, so territories must list their resources in the same order.
		/// If player 0 has more in at least three of them, the message is TURN_BAD, otherwise
		/// TURN_GOOD. Example: player 0 ahead in 3 of 5 gives TURN_BAD, and ahead in 2 gives
		/// TURN_GOOD.
		/// </summary>
		void SetCPUsStates()
		{
			int counter = 0;

			for (int i = 1; i < _players.Count; i++)
			{
				for (int j = 0; j < _players[i].MyTerritory.Resources.Count; j++)
				{
					if (_players[0].MyTerritory.Resources[j].Q > _players[i].MyTerritory.Resources[j].Q)
						counter++;
				}

				if (counter >= 3)
                    MessageDispatcher.Instance().DispatchMessage(MessageDispatcher.SEND_MSG_IMMEDIATELY, MessageDispatcher.SENDER_ID_IRRELEVANT, _players[i].ID, MessageType.TURN_BAD, MessageDispatcher.NO_ADDITIONAL_INFO);
				else
                    MessageDispatcher.Instance().DispatchMessage(MessageDispatcher.SEND_MSG_IMMEDIATELY, MessageDispatcher.SENDER_ID_IRRELEVANT, _players[i].ID, MessageType.TURN_GOOD, MessageDispatcher.NO_ADDITIONAL_INFO);

				// The count starts again for each player.
				counter = 0;
			}
		}

		/// <summary>
		/// Picks a random remaining color and removes it, so repeated calls hand out distinct
		/// colors until all six are used.
		/// </summary>
		public string GetColor()
		{
			string color = string.Empty;
			int a = UnityEngine.Random.Range (0, _colorList.Count);
			color = _colorList [a];
			_colorList.RemoveAt (a);
			return color;
		}

		/// <summary>
		/// Offline this returns null. Online it uses the same id-to-entry rule as
		/// GetPlayerColorOnline, so player 1 gets the first entry.
		/// </summary>
		public string GetColorOnline(int playerId)
		{
			if (PersistentData.Instance.IsMultiplayer)
				return _colorList [playerId - 1];
			return null;
		}

		/// <summary>
		/// Online, an inactive local player gets the connection popup on every frame it stays
		/// inactive, and the online clock runs. Offline, the offline clock runs.
		/// </summary>
		void Update()
		{						
			if (PersistentData.Instance.IsMultiplayer)
			{
                if (GameMultiplayerClient.Instance.LocalPlayerInactive)
                {
                    PopUpManager.Instance.Open(String.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
                }

                UpdateTimeOnline();
            }

			else
			{
				UpdateTimeOffline();
			}
		}

		/// <summary>
		/// Offline length in seconds. The default of 2 minutes gives 120.
		/// </summary>
		void ResetTurnTime()
		{
			_turnTime = _turnTimeOfflineInMinutes * 60;
		}

		/// <summary>
		/// Counts down the online clock. It stops at zero or once the game has ended.
		/// </summary>
		void UpdateTimeOnline()
		{
            if (_turnTime <= 0f || GameEnded)
            {
                return;
            }

            // While paused, the lowest-id client that does not hold the turn asks the backend for
            // the timeout again and clears the pause, on each frame it finds the pause set.
            if (PauseTime)
            {
                //keep trying to start turn again when unpause for people with lower ID
                if(!GameMultiplayerClient.Instance.IsLocalPlayerTurn() && GameMultiplayerClient.Instance.IsLocalPlayerLowestId())
                {
                    NetworkConnection.Instance.GetGameTurnTimeout(GameMultiplayerClient.Instance.CurrentRoomName, false, TurnTimeoutCallback);
                    PauseTime = false;
                }
                return;
            }
            _turnTime -= Time.deltaTime;
			// Below 11 seconds the display gets a different pair of flags than during the rest of
			// the turn.
			if (_turnTime < 11)
			{
				GUIManager.Instance.UpdateTime(_turnTime, false, false);
			}
			else
            {
				GUIManager.Instance.UpdateTime(_turnTime, true, true);
			}

            //End turn if time is up
            if (_turnTime <= 0f)
			{
				// A client that holds the turn ends it itself. Otherwise only the lowest-id client
				// acts, and only when the turn holder is offline.
				if (GameMultiplayerClient.Instance.IsLocalPlayerTurn())
				{
					EndTurn ();
				}
				
				//the player whose turn will be, will keep trying to end the turn until he succeds, making this work in case he gets offline
				else if (!GameMultiplayerClient.Instance.IsPlayerOnline(GameMultiplayerClient.Instance.PlayerPlayingTurnId()) && GameMultiplayerClient.Instance.IsLocalPlayerLowestId())
				{
					EndTurn ();
				}
			}
		}

		/// <summary>
		/// The offline clock does not run while paused, after the game ends or during the tutorial.
		/// </summary>
		void UpdateTimeOffline()
		{
            if (_turnTime <= 0f || PauseTime || GameEnded || PersistentData.Instance.IsTutorial)
			{
				return;
			}

            _turnTime -= Time.deltaTime;
            if (_turnTime < 11)
            {
                GUIManager.Instance.UpdateTime(_turnTime, false, false);
            }
            else
            {
                // Offline, the second flag is always false, unlike on the online clock.
                GUIManager.Instance.UpdateTime(_turnTime, false, true);
            }

            //End turn if time is up
            if (_turnTime <= 0f)
            {
                EndTurn();
            }
		}

        /// <summary>
        /// Settles, on this client, a business another player completed. Two dice from 1 to 6 scale
        /// the card's rewards, so an entrepreneur multiplier of 200 with a roll of 4 gives 800.
        /// Partners with an entrepreneur or investor share each get at least 1 talent, and the
        /// owner's bonus and xp are stored in the room. The business then moves onto its territory
        /// and is marked by how sustainability changed, and the player gets an insight effect,
        /// ender resources, a new territory and a new business.
        /// </summary>
        void SimulateCompletedBusinessValue(int playerId)
        {
            // Marked first, so GetFinishedBusinessPlayerOnline skips this player for the rest of
            // the turn.
            GameMultiplayerClient.Instance.SetPlayerCompletedBusinessThisTurn(playerId);

            string playerName = GetPlayerNameOnline(playerId);

            LogData ld = new LogData("Gameplay/BusinessConcluded");
            GameMultiplayerClient.Instance.PostNotification(playerId, ld, true);

            string businessCardId = GameMultiplayerClient.Instance.GetPlayerBusinessCard(playerId);

            BusinessCard bc = BusinessDeck.GetCard(businessCardId) as BusinessCard;
            bc.LoadOnlineData();


            //Calculate valuers and rewards

            int r1 = UnityEngine.Random.Range(1, 7);
            int r2 = UnityEngine.Random.Range(1, 7);

            int entrepreneurReward = bc.EntrepreneurRewardMultiply * r1;
            int investorReward = bc.InvestorRewardMultiply * r2;

            // The owner's bonus uses the same two rolls with the owner's own entrepreneur and
            // investor shares.
            int finalTalentValueEposB = Utils.GetBonusValue(entrepreneurReward, bc.BusinessOwnerOnline.EP);
            int finalTalentValueInvsB = Utils.GetBonusValue(investorReward, bc.BusinessOwnerOnline.IP);

            int xpReward = Utils.CalculateCompletedBusinessXp(bc, bc.BusinessOwnerOnline.EP, bc.BusinessOwnerOnline.IP);

            foreach (var partner in bc.PartnersOnline)
            {
                if (partner.EP > 0)
                {
                    int talentValueEP = Utils.GetBonusValue(entrepreneurReward, partner.EP);
                    // A bonus below 1 is raised to 1, so every partner with a share receives
                    // something.
                    if (talentValueEP < 1)
                        talentValueEP = 1;

                    // The partner's talent is read and written back with the bonus added, keeping
                    // what the partner already had.
                    int t = GameMultiplayerClient.Instance.GetPlayerTalent(partner.PId);
                    GameMultiplayerClient.Instance.SetPlayerTalent(partner.PId, (talentValueEP + t));
                    GameMultiplayerClient.Instance.PostNotification(partner.PId, new LogData("Popup/CompletedBusinessOfflineEntrepreneur", playerName, r1, partner.EP, talentValueEP), true);
                }

                if (partner.IP > 0)
                {
                    int talentValueIP = Utils.GetBonusValue(investorReward, partner.IP);

                    if (talentValueIP < 1)
                        talentValueIP = 1;

                    int t = GameMultiplayerClient.Instance.GetPlayerTalent(partner.PId);
                    GameMultiplayerClient.Instance.SetPlayerTalent(partner.PId, (talentValueIP + t));
                    GameMultiplayerClient.Instance.PostNotification(partner.PId, new LogData("Popup/CompletedBusinessOfflineInvestor", playerName, r2, partner.IP, talentValueIP), true);

                }
            }

            //Save benifit received for the next business to be completed
            GameMultiplayerClient.Instance.SetPlayerTalentBonus(playerId, finalTalentValueEposB + finalTalentValueInvsB);

            //Save xp received for the next business to be completed
            GameMultiplayerClient.Instance.SetPlayerXpBonus(playerId, xpReward);

            //set the new territory

            string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(playerId);
            Territory territory = _map.GetTerritory(territoryId);

            //Relocate old business territory
            territory.AddFinishBusinessOnline(businessCardId);
            territory.SaveOnlineData();
            territory.SetBusinessOnMap(true);

            //check completed sustainability type

            bool isTerritorySustainable = GameMultiplayerClient.Instance.PlayerGetTerritorySustainable(playerId);
            // Compares the sustainability stored when the player took this territory with its
            // state now. Each of the four combinations gives one completed state.
            if (isTerritorySustainable && territory.IsSustainable)
            {
                bc.CompletedState = CompletedState.Keep_Sustainable;
            }
            else if (!isTerritorySustainable && !territory.IsSustainable)
            {
                bc.CompletedState = CompletedState.Keep_Unsustainable;
            }
            else if (!isTerritorySustainable && territory.IsSustainable)
            {
                bc.CompletedState = CompletedState.Made_Sustainable;
            }
            else if (isTerritorySustainable && !territory.IsSustainable)
            {
                bc.CompletedState = CompletedState.Made_Unsustainable;
            }

            bc.SaveOnlineData();

            //Set states
            GameMultiplayerClient.Instance.SetCompletedBusinessCard(playerId, businessCardId);

            // Order matters here. The insight card and the enders apply to the territory the room
            // still lists for the player, which SimulateGetNewTerritory replaces right after.
            SimulateGetInsightCard(playerId);
            SimulateApplyEnders(playerId);

            //instantiate new territory for the player
            Territory newTerritory = SimulateGetNewTerritory(playerId);

            //get new business
            SimulateGetNewBusiness(playerId, newTerritory);

            //set new territory sustainability state
            GameMultiplayerClient.Instance.SetPlayerGetTerritorySustainable(playerId, newTerritory.IsSustainable);

            GameMultiplayerClient.Instance.SendLoadTalentMessage();

            GameMultiplayerClient.Instance.SendOfflineCompleteBusinessMessage(playerId,  new LogData("Gameplay/BusinessCompletedWhileOfflineMessage", finalTalentValueEposB, finalTalentValueInvsB), !GameMultiplayerClient.Instance.IsPlayerOnline(playerId));
        }

        /// <summary>
        /// Draws from the room's insight deck, loading it first so draws made by other clients
        /// count, and saving right after the draw. The reward goes to the player's territory, to
        /// every room player's territory or to every territory, and each insight resource adds to
        /// the territory resource with the same lower-cased name.
        /// </summary>
        void SimulateGetInsightCard(int playerId)
        {
            LoadInsightDeck();

            InsightCard insight = InsightDeck.GetCard(InsightDeck.DrawCardOnline()) as InsightCard;

            SaveInsightDeck();

            switch (insight.RewardType)
            {
                case InsightCard.InsightTypeReward.TERRITORYPANEL:
                    string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(playerId);
                    Territory territory = _map.GetTerritory(territoryId);
                    territory.LoadOnlineData();
                    foreach (TerritoryResource tr in territory.Resources)
                    {
                        foreach (TerritoryResource tri in insight.Resources)
                        {
                            // The inner break stops at the first insight resource with a matching
                            // name.
                            if (tr.R.N.ToLower() == tri.R.N.ToLower())
                            {
                                tr.Q += tri.Q;
                                break;
                            }
                        }
                    }

                    break;

                case InsightCard.InsightTypeReward.ALLPLAYERS:
                    foreach (ExitGames.Client.Photon.LoadBalancing.Player player in GameMultiplayerClient.Instance.PlayersListInRoom())
                    {
                        string terrId = GameMultiplayerClient.Instance.GetPlayerTerritory(player.ID);
                        Territory terr = _map.GetTerritory(terrId);
                        terr.LoadOnlineData();

                        foreach (TerritoryResource tr in terr.Resources)
                        {
                            foreach (TerritoryResource tri in insight.Resources)
                            {
                                if (tr.R.N.ToLower() == tri.R.N.ToLower())
                                {
                                    tr.Q += tri.Q;
                                    break;
                                }
                            }
                        }
                        terr.SaveOnlineData();
                    }

                    break;

                case InsightCard.InsightTypeReward.ALLTERRITORIES:
                    foreach (Territory terri in _map.TerritoryList)
                    {
                        terri.LoadOnlineData();

                        foreach (TerritoryResource tr in terri.Resources)
                        {
                            foreach (TerritoryResource tri in insight.Resources)
                            {
                                if (tr.R.N.ToLower() == tri.R.N.ToLower())
                                {
                                    tr.Q += tri.Q;
                                    break;
                                }
                            }
                        }
                        terri.SaveOnlineData();
                    }

                    break;
            }
        }

        /// <summary>
        /// Reads the player's ender ids from the room and looks each one up among the EndersScreen
        /// cells. Ids with no matching cell are skipped, and nothing is applied when none match.
        /// </summary>
        void SimulateApplyEnders(int playerId)
        {
            string encoded = GameMultiplayerClient.Instance.GetPlayerEnders(playerId);
            if (string.IsNullOrEmpty(encoded))
                return;

            // Enders on the same resource are summed before being applied. For example, two
            // enders of 100 on one resource add 200.
            List<string> list = Utils.DeserializeClass<List<string>>(encoded, false);
            if (list.Count < 1)
                return;

            Dictionary<string, int> endersValues = new Dictionary<string, int>();

            foreach (string s in list)
            {
                foreach (EnderCell e in EndersScreen.Instance.Enders)
                {
                    if (s == e.IdEnder)
                    {
                        if(endersValues.ContainsKey(e.ResourceName.ToLower()))
                        {
                            endersValues[e.ResourceName.ToLower()] += e.ValueEnder;
                        }
                        else
                        {
                            endersValues.Add(e.ResourceName.ToLower(), e.ValueEnder);
                        }

                        break;
                    }
                }
            }

            if (endersValues.Count < 1)
                return;

            string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(playerId);
            Territory territory = GameMap.GetTerritory(territoryId);

            foreach (TerritoryResource tr in territory.Resources)
            {
                foreach (KeyValuePair<string, int> ender in endersValues)
                {
                    // The ender key is the lower-cased resource name, as in EndersScreen.
                    if (tr.R.N.ToLower() == ender.Key)
                    {
                        tr.Q += ender.Value;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Lists the unowned territories before clearing the old owner, so the old territory cannot
        /// be drawn again. One is picked at random, given to the player in the room, and the
        /// player's avatar is spawned on it at the spawn point.
        /// </summary>
        Territory SimulateGetNewTerritory(int playerId)
        {
            //Filter territories avaliable
            List<Territory> availableTerritories = new List<Territory>();

            foreach (Territory t in GameManager.Instance.GameMap.TerritoryList)
            {
                if (!t.HaveOwner)
                {
                    availableTerritories.Add(t);
                }
            }

            //Save old territory data
            string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(playerId);
            Territory oldTerritory = _map.GetTerritory(territoryId);
            oldTerritory.TerrytoryOwner = null;
            oldTerritory.SaveOnlineData();

            //Save new territory data
            Territory newTerritory = availableTerritories[UnityEngine.Random.Range(0, availableTerritories.Count)];

            //Store Resources
            newTerritory.LoadOnlineData();
            newTerritory.OwnerId = playerId;
            newTerritory.SaveOnlineData();

            // The room now points at the new territory, so later reads of the player's territory
            // return it.
            GameMultiplayerClient.Instance.SetPlayerTerritory(playerId, newTerritory.Id);

            //Instantiate Avatar
            Transform tre = ServerSideManager.Instance.GetAvatarPine(GameMultiplayerClient.Instance.GetPlayerAvatarId(playerId));
            Transform avatar = GameObject.Instantiate(tre);
            avatar.SetParent(newTerritory.SpawnPoint);
            avatar.localPosition = Vector3.zero;
            // A copy of the material, so tinting this avatar does not change other objects that
            // share the original.
            avatar.GetComponent<Renderer>().material = new Material(avatar.GetComponent<Renderer>().material);
            avatar.GetComponent<Renderer>().material.color = Utils.HexToColor(Instance.GetPlayerColorOnline(playerId));

            return newTerritory;
        }

        /// <summary>
        /// Draws an id from the room's business deck and clones that card, leaving the deck's
        /// template unchanged. The deck is saved right after the draw.
        /// </summary>
        void SimulateGetNewBusiness(int playerId, Territory territory)
        {
            //Store Resources
            string businessCardId = BusinessDeck.DrawCardOnline();
            BusinessCard c = ScriptableObject.CreateInstance<BusinessCard>();
            c.Clone(BusinessDeck.GetCard(businessCardId) as BusinessCard);

            SaveBusinessDeck();
            c.InitOnline(playerId, territory);
            c.SaveOnlineData();

            GameMultiplayerClient.Instance.SetPlayerBusinessCard(playerId, businessCardId);
        }

        /// <summary>
        /// Every listed player is settled before the turn passes.
        /// </summary>
        void OnlinePlayerFinishedBusiness(List<int> playersId)
        {
            foreach (int pId in playersId)
            {
                SimulateCompletedBusinessValue(pId);
            }
            
            NextPlayerTurn();
        }

		/// <summary>
		/// Ends the current turn. In the tutorial it only hides the turn controls. Online, the turn
		/// holder, or the lowest-id client when the holder is offline, first settles other players'
		/// finished businesses, and OnlinePlayerFinishedBusiness then passes the turn. Offline, one
		/// finished business is handled at a time, and the turn passes only when none is left.
		/// </summary>
		public void EndTurn()
		{
            _buttonEndTurn.SetActive(false);

			WorldResourcesPanel.Instance.PanelResourcesOff ();

			GUIManager.Instance.HideButtonGlobalView ();

			if (PersistentData.Instance.IsTutorial)
				return;

			// Remembered so that CheckCompletedBusinessPlayers passes the turn once the
			// completions are handled.
			_willEndTurn = true;

			if (PersistentData.Instance.IsMultiplayer)
			{
                GUIManager.Instance.CloseChat();
                ButtonChat.SetActive(true);

                if (GameMultiplayerClient.Instance.IsLocalPlayerTurn())
				{
                    List<int> tempList = GetFinishedBusinessPlayerOnline();
					if (tempList.Count > 0)
					{
                        OnlinePlayerFinishedBusiness(tempList);
						return;
					}
				}
					
				//the player whose turn will be, will keep trying to end the turn until he succeds, making this work in case he gets offline
				else if (!GameMultiplayerClient.Instance.IsPlayerOnline(GameMultiplayerClient.Instance.PlayerPlayingTurnId()) && GameMultiplayerClient.Instance.IsLocalPlayerLowestId())
                {
                    List<int> tempList = GetFinishedBusinessPlayerOnline();
					if (tempList.Count > 0)
					{
                        OnlinePlayerFinishedBusiness(tempList);
                        return;
					}
				}

				NextPlayerTurn();
				return;
			}

		    // Offline, only the first finished player is handled here. The turn does not pass on
		    // this path.
		    Player finishedBusiness = GetFinishedBusinessPlayerOffline();

            if (finishedBusiness != null)
			{
                finishedBusiness.BusinessCompleted ();
			}

			else
			{
				NextPlayerTurn();
			}
		}

		/// <summary>
		/// Handles the next finished player if there is one. Otherwise it passes the turn when this
		/// call or an earlier EndTurn asked for it, and if neither did, it only re-shows the
		/// end-turn button.
		/// </summary>
		public void CheckCompletedBusinessPlayers(bool endTurn)
		{
            Player finishedBusiness = GetFinishedBusinessPlayerOffline();

            // _willEndTurn stays set until the turn passes, so a later call with endTurn false
            // still passes the turn after the last completed business is handled.
            if (endTurn)
                _willEndTurn = true;

            _buttonEndTurn.SetActive(true);

            if (finishedBusiness != null)
            {
                finishedBusiness.BusinessCompleted();
                return;
            }

            if (endTurn || _willEndTurn)
            {
                NextPlayerTurn();
                return;
            }
                
		}

		/// <summary>
		/// Returns the first player whose card is complete and who has not already completed a
		/// business this turn, or null when there is none.
		/// </summary>
		Player GetFinishedBusinessPlayerOffline()
		{
			for (int i = 0; i < _players.Count; i++)
			{
				if (_players[i].AlreadyCompletedBusinessThisTurn)
				{
					continue;
				}

				if (_players[i].MyBusinessCard.IsCompleted())
				{
					return _players[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Lists the other room players whose business card is complete and not yet settled this
		/// turn. The local player is skipped, and each card's data is loaded from the room before
		/// the check.
		/// </summary>
		List<int> GetFinishedBusinessPlayerOnline()
		{
            List<int> finishedPlayersId = new List<int>();

			foreach(ExitGames.Client.Photon.LoadBalancing.Player pOnline in GameMultiplayerClient.Instance.PlayersListInRoom())
			{
				if (pOnline.IsLocal)
				{
                    continue;
				}

				if (GameMultiplayerClient.Instance.GetPlayerCompletedBusinessThisTurn(pOnline))
				{
					continue;
				}

				string businessCardId = GameMultiplayerClient.Instance.GetPlayerBusinessCard(pOnline);

				BusinessCard bc = BusinessDeck.GetCard(businessCardId) as BusinessCard;

				bc.LoadOnlineData();

				if (bc.IsCompleted())
				{
                    finishedPlayersId.Add(pOnline.ID);
				}
			}

            return finishedPlayersId;
		}

		/// <summary>
		/// Common step before any new turn: the camera zooms out and the panels close. Online, the
		/// exchange value goes back to -1 so the next holder must roll, and the player who just
		/// held the turn sees the end-turn mentor first. Offline, the clock is refilled, and a
		/// human player sees the mentor and the video offer before InitTurn.
		/// </summary>
		void NextPlayerTurn()
		{
            GameCamera.ZoomOut ();
			GUIManager.Instance.CloseAll ();
			PlayersCardsManager.Instance.CloseAllOfferButtons ();
            PlayersCardsManager.Instance.CloseTurnIndicator();

			if (PersistentData.Instance.IsMultiplayer)
			{
				BusinessCardCompleteScreen.Instance.FillMinimizedCard(LocalPlayer.MyBusinessCard);
				GameMultiplayerClient.Instance.SetExchangeValue (-1);
                if (_playerTurn > -1 && GameMultiplayerClient.Instance.IsLocalPlayerTurn())
				{
                    EndTurnMentor.ShowMentor(LocalPlayer, InitTurn);
				}
                else
                {
                    InitTurn();
                }
			}
			else
			{
				// A full clock, so that what was left of this turn cannot end the next one.
				ResetTurnTime();
				_willEndTurn = false;
				if (PlayerTurn != null && !PlayerTurn.IsCPU)
				{
                    EndTurnMentor.ShowMentor(PlayerTurn, ShowVideoMentor);
				}
                else
                {
                    InitTurn();
                }
                
			}
		}

		/// <summary>
		/// From the second round on, and only when an ad is ready, a mentor tip offers a video.
		/// Both callbacks passed to the tip lead to InitTurn, one directly and one after the video
		/// plays.
		/// </summary>
		void ShowVideoMentor()
		{
			if (_roundNumber > 0 && UnityAdsManager.Instance.IsVideoReady())
			{
                MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Gameplay", "WatchVideo"), 20.0f, InitTurn, 
					()=>
                    {
                        UnityAdsManager.Instance.PlayVideo(InitTurn);
                    }, MentorType.HAPPY);
				return;
			}

			InitTurn ();
		}

        /// <summary>
        /// Online, only the turn holder, or the lowest-id client when the holder is offline, asks
        /// the backend to end the turn, and EndTurnCallback advances it. Offline, the index moves
        /// to the next player and wraps around, which starts a new round. Example with 3 players:
        /// index 2 becomes 3, wraps to 0, and the round goes up by one.
        /// </summary>
        void InitTurn()
        {
			if (PersistentData.Instance.IsMultiplayer)
			{
				BusinessCardCompleteScreen.Instance.FillMinimizedCard(LocalPlayer.MyBusinessCard);
				if (GameMultiplayerClient.Instance.IsLocalPlayerTurn())
				{
					NetworkConnection.Instance.EndTurn(GameMultiplayerClient.Instance.CurrentRoomName, EndTurnCallback);
					_localPlayer.EndTurn();
				}	
				
				//the player whose turn will be, will keep trying to end the turn until he succeds, making this work in case he gets offline
				else if (!GameMultiplayerClient.Instance.IsPlayerOnline(GameMultiplayerClient.Instance.PlayerPlayingTurnId()) && GameMultiplayerClient.Instance.IsLocalPlayerLowestId())
				{
					NetworkConnection.Instance.EndTurn(GameMultiplayerClient.Instance.CurrentRoomName, EndTurnCallback);
					_localPlayer.EndTurn();
				}
				return; 
			}

			_playerTurn++;
			
			// CPU moods are refreshed on every turn change, before the wrap check.
			SetCPUsStates();
			
			if (_playerTurn > _players.Count - 1)
			{
				_playerTurn = 0;
				_roundNumber++;
				GUIManager.Instance.UpdateTurnInfo (_roundNumber + 1, _gameMaxRounds);
				
				foreach (Player p in PlayersListOffline)
				{
					// Every business card counts one more round toward its finishing time.
					p.MyBusinessCard.TurnsTookToFinish++;
				}
			}

            // Checked after the wrap, so with a limit of 5 the game ends as soon as round 5 would
            // begin.
            if (_roundNumber >= _gameMaxRounds)
            {
                EndGame();
                return;
            }

			GUIManager.Instance.CloseAll ();
			PopUpManager.Instance.ClosePopup ();
			BusinessCardCompleteScreen.Instance.FillMinimizedCard(HumanPlayer.MyBusinessCard);
			if (PersistentData.Instance.IsTutorial)
			{
				PlayerTurnScreen.Instance.ShowPlayerTurn(PlayerTurn, () =>
                    {
						Tutorial.Instance.ChangeStepTo(Tutorial.TutorialSteps.Exchange_Screen);
                    });
			}

			else
			{
				PlayerTurnScreen.Instance.ShowPlayerTurn(PlayerTurn, GenerateExchangeValue);
			}

            PlayersCardsManager.Instance.ShowTurnIndicator(PlayerTurn);
        }

        public void TutorialRollExchange()
        {
            _canRollExchange = true;
            RollExchangeDice();
        }

		/// <summary>
		/// A result code of 0 means the backend accepted the end. The next timeout is requested and
		/// the room moves to the next turn.
		/// </summary>
		public void EndTurnCallback(string data)
		{
			var response = SimpleJSON.JSON.Parse(data);

			if (response["result"]["code"].AsInt == 0)
			{
				NetworkConnection.Instance.GetGameTurnTimeout(GameMultiplayerClient.Instance.CurrentRoomName, false, TurnTimeoutCallback);
				GameMultiplayerClient.Instance.NextTurn();
			}
			else
			{
				PopUpManager.Instance.Open(String.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
			}
		}

		/// <summary>
		/// Offline turn start, once the exchange value is known. All offers are cleared before any
		/// player starts, so no player begins while another still holds offers from the last turn.
		/// </summary>
		void StartTurn()
		{
            if (PersistentData.Instance.IsTutorial)
            {
                Tutorial.Instance.ChangeStepTo(Tutorial.TutorialSteps.Present_Cards);
                return;
            }

            _buttonEndTurn.SetActive(true);

            ResetTurnTime();
			foreach (Player player in _players)
			{
				player.ClearOffersList();
			}
			
			foreach (Player player in _players)
			{
				player.StartTurn();
			}
		}

        public void TutorialStartTurn()
        {
            GUIManager.Instance.ShowTopBar();

            ResetTurnTime();
            foreach (Player player in _players)
            {
                player.ClearOffersList();
            }

            foreach (Player player in _players)
            {
                player.StartTurn();
            }

            Tutorial.Instance.ChangeStepTo(Tutorial.TutorialSteps.Present_Make_Offer_Button);
        }

		/// <summary>
		/// Starts the exchange roll for the turn. Online, a stored value below 0 means no roll yet,
		/// so the roll popup opens; otherwise the stored value is reused and the turn starts.
		/// Offline, a CPU turn skips the roll, stops any pending auto-roll and starts at once,
		/// while a human gets the popup and a 20-second auto-roll.
		/// </summary>
		public void GenerateExchangeValue()
		{
            GUIManager.Instance.ShowTopBar();
            _canRollExchange = true;

			if (PersistentData.Instance.IsMultiplayer)
			{
				int val = GameMultiplayerClient.Instance.GetExchangeValue();
				
				//-1 is the start value
				if (val < 0)
				{
					PopUpManager.Instance.Open (String.Empty, LanguageManager.LoadText("Popup", "RollExchangeDice"), RollExchangeDice, "Ok", PopupType.Generic);
				}
				
				else
				{
					_exchangeValue = val;
					_exchangeLabel.text = "x" + _exchangeValue;
					_localPlayer.StartTurnOnline ();
				}
			}

			else
			{
                if (PlayerTurn.IsCPU)
                {
                    _canRollExchange = false;
                    if (_exchangeTimeout != null)
                        StopCoroutine(_exchangeTimeout);

                    GUIManager.Instance.ShowButtonGlobalView();
                    StartTurn();
                }

                else
                {
                    _exchangeTimeout = StartCoroutine(ExchangeTimeout());
                    PopUpManager.Instance.Open (String.Empty, LanguageManager.LoadText("Popup", "RollExchangeDice"), RollExchangeDice, "Ok", PopupType.Generic);
                }

			}

		}

        /// <summary>
        /// Only the first roll is taken while the flag is set. Later calls return until the flag is
        /// set again.
        /// </summary>
        private void RollExchangeDice()
        {
            if (!_canRollExchange)
                return;

            AudioController.Play("0031_pinball_machine_foley_butten_06", 1f, 0.3f, 0f);
            
            //lock people from using more than once
            _canRollExchange = false;
            if (_exchangeTimeout != null)
                StopCoroutine(_exchangeTimeout);

            DiceManager.Instance.RollDice(GetExchangeDiceValue, true);
        }

        /// <summary>
        /// Rolls for the player and closes the prompt if 20 seconds pass with no roll made.
        /// </summary>
        IEnumerator ExchangeTimeout()
        {
            yield return new WaitForSeconds(20.0f);
            if (_canRollExchange)
            {
                RollExchangeDice();
                PopUpManager.Instance.ClosePopup();
            }
        }

		/// <summary>
		/// Receives the rolled value and, online, stores it in the room. When the DICE_AGAIN
		/// preference is above zero and this is not the tutorial, the player may reroll. The
		/// tutorial sends the value at once, and any other case asks for confirmation first.
		/// </summary>
		private void GetExchangeDiceValue(int val)
		{
			_exchangeValue = val;

			if (PersistentData.Instance.IsMultiplayer)
				GameMultiplayerClient.Instance.SetExchangeValue (val);
			
			if ((PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN) > 0) && !PersistentData.Instance.IsTutorial)
			{
				DiceExchangeScreen.Instance.ShowScreen(_exchangeValue, ExchanceAnotherChance, SendExchangeValue);
			}
            else if (PersistentData.Instance.IsTutorial)
            {
                SendExchangeValue();
            }
			else
			{
				PopUpManager.Instance.Open(String.Empty, LanguageManager.LoadText("Gameplay", "PopupExtraExchange"), SendExchangeValue, LanguageManager.LoadText("General", "Ok"), PopupType.Generic);
			}
		}

        /// <summary>
        /// Clears the previous value, setting -1 in the room as well, and allows one more roll.
        /// </summary>
        private void ExchanceAnotherChance()
        {
            DiceManager.Instance.ResetDice();
            _exchangeValue = -1;
            if (PersistentData.Instance.IsMultiplayer)
                GameMultiplayerClient.Instance.SetExchangeValue(-1);

            _canRollExchange = true;
            RollExchangeDice();
        }

        /// <summary>
        /// Spawns the send object at the center anchor on the canvas. It gives the object the value
        /// as text, the dice position, the turn-start callback for the current mode and
        /// WaitToDisableDice.
        /// </summary>
        void SendExchangeValue()
        {
			Vector3 center = _anchorCenter.position;

			GameObject sendGO = (GameObject)Instantiate(_sendObject, center, gameObject.transform.rotation);
			sendGO.transform.SetParent(_canvas.transform);
			sendGO.GetComponent<Image>().sprite = _sendImage;
			string msg = "" + _exchangeValue;

			if (PersistentData.Instance.IsMultiplayer)
				sendGO.GetComponent<CardSendResource>().Send(_exchangeDice.position, -1, msg, _localPlayer.StartTurnOnline, WaitToDisableDice);
			else
				sendGO.GetComponent<CardSendResource>().Send(_exchangeDice.position, -1, msg, StartTurn, WaitToDisableDice);
            _buttonEndTurn.SetActive(true);
        }
		
		/// <summary>
		/// Shows the final multiplier with a punch animation, then disables the dice and brings
		/// back the global view button after 2 seconds.
		/// </summary>
		void WaitToDisableDice()
		{
			_exchangeLabel.text = "x" + _exchangeValue;
			iTween.PunchScale (_exchangeLabel.gameObject, new Vector3(4f,4f,4f), 1f);
			StartCoroutine (DisableDice());
		}
		
		IEnumerator DisableDice()
		{
			DiceManager.Instance.Disable ();
			yield return new WaitForSeconds (2.0f);
			GUIManager.Instance.ShowButtonGlobalView ();
		}

		/// <summary>
		/// Toggles the selection. The old territory is always deselected, and choosing it again
		/// leaves nothing selected. Until the online game starts, every selection change is
		/// mirrored to the room along with the local player id.
		/// </summary>
		public void SelectTerritory(Territory t)
		{
            if (PersistentData.Instance.IsTutorial)
            {
                ChooseTerritoryScreen ctScreen = ScreenManager.Instance.GetScreenTypeOf(typeof (ChooseTerritoryScreen)) as ChooseTerritoryScreen;
                ctScreen.CloseTutorialHand();
            }

			if (_selectedTerritory != null)
			{
				_selectedTerritory.Deselect ();
				if (PersistentData.Instance.IsMultiplayer && !IsGameStarted)
					GameMultiplayerClient.Instance.DeselectTerritory (_selectedTerritory.Id);
			}

			if (t == _selectedTerritory)
			{
				_selectedTerritory = null;
				return;
			}

			_selectedTerritory = t;

			if (PersistentData.Instance.IsMultiplayer && !IsGameStarted && t != null)
				GameMultiplayerClient.Instance.SelectTerriroty (t.Id, GameMultiplayerClient.Instance.LocalPlayerId);
		}

		public void SetPlayerList(List<Player> playersList)
		{
			_players = playersList;
		}

		/// <summary>
		/// First step of the offline setup chain: business card, then challenge card, then the
		/// starter screen, which leads to StartGame. The choice screen opens for each human player.
		/// </summary>
		public void OfflinePlayerSelectBusinessCard()
		{
			for (int i = 0; i < _players.Count; i++)
			{
                if (!_players[i].IsCPU)
                    GUIManager.Instance.OpenSelectBusinessCardScreen(_players[i], OfflinePlayerSelectChallengeCard);
			}
		}

		public void OfflinePlayerSelectChallengeCard()
		{
			for (int i = 0; i < _players.Count; i++)
			{
                if (!_players[i].IsCPU)
                    GUIManager.Instance.OpenSelectChallengeCardScreen(_players[i], OfflinePlayerStarters);
			}
		}
		
		
		
		public void OfflinePlayerStarters()
		{
            TerritoryPanel.Instance.Init();
            StarterScreen.Instance.ShowStarterScreen(StartGame);
		}
		
		/// <summary>
		/// Online counterpart of the starter step. It blocks turn passing, lets the local player
		/// handle any business card, territory or challenge the room has no id for, then shows the
		/// starter screen that leads to waiting for the others.
		/// </summary>
		public void OnlinePlayerStarters()
		{
            CanPassTurn = false;

			//returns an empty string if null
			string businessCardId = GameMultiplayerClient.Instance.GetPlayerBusinessCard(GameMultiplayerClient.Instance.LocalPlayerId);
			string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory (GameMultiplayerClient.Instance.LocalPlayerId);
			string challengeCId = GameMultiplayerClient.Instance.GetPlayerChallengeCard(GameMultiplayerClient.Instance.LocalPlayerId);


			if(string.IsNullOrEmpty(territoryId))
				_localPlayer.NullTerritoryHandle();
			
            if(string.IsNullOrEmpty(businessCardId))
                _localPlayer.NullBusinessHandle();
            
            if(string.IsNullOrEmpty(challengeCId))
				_localPlayer.NullChallengeHandle();

            TerritoryPanel.Instance.Init();
            StarterScreen.Instance.ShowStarterScreen(WaitToStartOnlineGame);
		}

		/// <summary>
		/// Falls back to a Player found in the scene when none is set yet, and blocks turn passing
		/// while cards are chosen.
		/// </summary>
		public void OnlinePlayerSelectBusinessCard()
		{
            if (_localPlayer == null)
            {
                _localPlayer = FindObjectOfType<Player>();
            }

            CanPassTurn = false;

            GUIManager.Instance.OpenSelectBusinessCardScreen(_localPlayer, OnlinePlayerSelectChallengeCard);
		}
		
		public void OnlinePlayerSelectChallengeCard()
		{
            if (_localPlayer == null)
            {
                _localPlayer = FindObjectOfType<Player>();
            }
            CanPassTurn = false;

            GUIManager.Instance.OpenSelectChallengeCardScreen(_localPlayer, OnlinePlayerStarters);
        }

		/// <summary>
		/// Clears the selection and marks the game ended. Online, only the local player ends, and
		/// the room is told to open the end screen and send the end notification. Offline, every
		/// player ends. The talent ranking is shown in both cases.
		/// </summary>
		public void EndGame()
		{
			GUIManager.Instance.CloseAll ();

			if (_selectedTerritory != null)
			{
				_selectedTerritory.Deselect ();
			}
			
			_selectedTerritory = null;
            GameEnded = true;

			if (PersistentData.Instance.IsMultiplayer == true)
			{
				LocalPlayer.GameEnded ();
				
				GameMultiplayerClient.Instance.SendOpenEndGameScreen();
                GameMultiplayerClient.Instance.SendEndGameNotification();
            }

			else
			{
				foreach (Player p in _players)
				{
					p.GameEnded ();
				}
			}
		    RankingTalent.Instance.ShowRankingTalent();
		}

		/// <summary>
		/// Online, the room decides how play continues. Offline, the round limit doubles, so 5
		/// becomes 10, the clock refills and the same player's turn is shown again, starting from
		/// the exchange roll.
		/// </summary>
		public void ContinueGame()
		{
			if (PersistentData.Instance.IsMultiplayer)
			{
                GameMultiplayerClient.Instance.ContinueGame();
			}
			else
			{
                _gameMaxRounds *= 2;
                GUIManager.Instance.CloseAll();
                PopUpManager.Instance.ClosePopup();
                GUIManager.Instance.UpdateTurnInfo(_roundNumber + 1, _gameMaxRounds);

                GameEnded = false;
                ResetTurnTime();

                PlayerTurnScreen.Instance.ShowPlayerTurn(PlayerTurn, GenerateExchangeValue);
                PlayersCardsManager.Instance.ShowTurnIndicator(PlayerTurn);
			}
		}

		/// <summary>
		/// Wraps the player's name in a rich-text color tag that uses that player's entry in the
		/// color list, for example the second entry for player 2.
		/// </summary>
		public string GetPlayerNameColoredOnline(int playerId)
		{
            string name = GetPlayerNameOnline(playerId);
			string color = GetPlayerColorOnline(playerId);

			return "<color=#" + color + ">" + name + "</color>"; 
		}

		public string GetPlayerNameOnline(int playerId)
		{
            string name = GameMultiplayerClient.Instance.GetPlayerAvatarName(playerId);

            return name;
		}

		public string GetPlayerColorOnline(int playerId)
		{
			string color = _colorList[playerId - 1];
			return color;
		}
		
		/// <summary>
		/// Multiplayer only. A cached picture goes to the callback at once; otherwise the picture
		/// is downloaded. The callback may be null.
		/// </summary>
		public void GetPlayerPicture(int playerId, Action<Sprite> callback)
		{
			if (!PersistentData.Instance.IsMultiplayer)
			{
				return;
			}

            if (_playersPic.ContainsKey(playerId))
            {
                if (callback != null)
                    callback(_playersPic[playerId]);
            }

			else
			{
				StartCoroutine(DownloadPic(playerId, callback));
			}
			
		}
		
		/// <summary>
		/// Fetches the large profile picture from the Graph API for the player's stored id. It
		/// first waits while another download for the same id is running, then uses the cache if
		/// that download filled it. A failed download caches nothing and does not call the
		/// callback, and the id is released either way.
		/// </summary>
		private IEnumerator DownloadPic(int playerId, Action<Sprite> callback)
		{
            string fbid = GameMultiplayerClient.Instance.GetPlayerFacebookId(playerId);

            string url = "https://graph.facebook.com/" + fbid + "/picture?type=large";

            while (_requests.Contains(fbid))
            {
                yield return 0;
            }

            if (_playersPic.ContainsKey(playerId))
            {
                if (callback != null)
                    callback(_playersPic[playerId]);
                yield break;
            }

            _requests.Add(fbid);

            WWW www = new WWW(url);

		    yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                // The sprite covers the whole texture, with its pivot at the bottom-left corner.
                Sprite spt = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));

                if (!_playersPic.ContainsKey(playerId))
                    _playersPic.Add(playerId, spt);

                if (callback != null)
                    callback(spt);
            }

            _requests.Remove(fbid);

            www.Dispose();
		}

		/// <summary>
		/// Leaves the room when online, stops all tweens without completing them, clears the
		/// tutorial flag and loads the main scene with the wait screen showing.
		/// </summary>
		public void LoadMainMenu()
		{
            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.LeaveRoom();
            }
            DOTween.KillAll(false);
            PersistentData.Instance.IsTutorial = false;
            PleaseWait.Instance.Show(false);
			SceneManager.LoadScene("01_Main_Scene");
		}

        /// <summary>
        /// Online, the room's EndGame is called. Offline, the tutorial flag is cleared and the main
        /// scene loads.
        /// </summary>
        public void EndGameAndAbandomRoom()
        {
            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.EndGame();
            }

            else
            {
                PersistentData.Instance.IsTutorial = false;
                SceneManager.LoadScene ("01_Main_Scene");
            }
		}

        /// <summary>
        /// Asks for confirmation first. Only the yes button skips; the other button does nothing.
        /// </summary>
        public void SkipTutorial()
        {
            PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "SkipTutorialMessage"), DoSkipTutorial, LanguageManager.LoadText("General", "Yes"), () => {}, PopupType.Generic);
        }

        /// <summary>
        /// Stops all tweens, logs the skip, sets the playedTutorial preference to 1 and clears the
        /// tutorial flag before loading the main scene.
        /// </summary>
        void DoSkipTutorial()
        {
            DOTween.KillAll(false);
            FlurryAnalytics.logEvent("[tutorial] skip tutorial");
            PlayerPrefs.SetInt ("playedTutorial", 1);
            PersistentData.Instance.IsTutorial = false;
            SceneManager.LoadScene ("01_Main_Scene");
        }

        /// <summary>
        /// The same test as IsWorldSustainable: false at the first unsustainable territory, true
        /// otherwise.
        /// </summary>
        public bool CommonChallengeCompleted()
        {
            foreach (Territory t in GameMap.TerritoryList)
            {
                if (!t.IsSustainable)
                {
                    return false;
                }
            }

            return true;
        }
	}
}
