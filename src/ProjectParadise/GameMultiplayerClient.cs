/*
 * Keeps one persistent Photon TurnbasedClient for the game and exposes the shared multiplayer
 * state as getters and setters over room and player custom properties, plus numbered RaiseEvent
 * messages and push requests to a web backend. Connect builds the client with Facebook
 * authentication and starts a coroutine that calls Service every 0.3 seconds; state changes come
 * back through OnStateChanged, which chains room list loading, Facebook app request registration
 * and invite list filling, and loads scenes when a room is joined or the connection drops. Turn
 * and round live in TURN_KEY and ROUND_KEY, where the turn is an index into the player list sorted
 * by actor ID. When a player is inactive, the online player with the lowest actor ID acts for
 * them, as in NewRound, SetPause, StartGame and ForceStart. Nearly every member dereferences
 * _client, and most also CurrentRoom, so Connect must run first and room members need a joined
 * room.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using SimpleJSON;
using System;
using Facebook.Unity;

namespace ProjectParadise
{
    /// <summary>
    /// Unity component used as a scene-surviving singleton through Instance. All network traffic
    /// goes through the private _client, which Connect replaces with a fresh TurnbasedClient on
    /// every call, so references to Client taken earlier can go stale after a reconnect.
    /// </summary>
    class GameMultiplayerClient : MonoBehaviour
    {
        #region Room Variables
        /// <summary>
        /// Passed as AppVersion in Connect; Photon only matches clients that share both AppId and
        /// AppVersion, so changing this value separates this build's rooms and lobby from clients
        /// still sending the old value.
        /// </summary>
        public const string GAME_VERSION = "2.1";

        /// <summary>
        /// These four keys are not read or written by the methods below; ROOM_TYPE alone is read,
        /// by IsPrivateRoom.
        /// </summary>
        public const string ROOM_TYPE = "rpp#";
        public const string ROOM_MASTER_CLIENT_NAME = "rmcn#";
        public const string ROOM_MASTER_CLIENT_AVATAR_ID = "rmcai#";
        public const string IN_ROOM_PLAYERS_FACEBOOK_ID = "irpfi#";

        /// <summary>
        /// Keys for room-wide game flags and for the turn summary that SaveGameInfo writes, so that
        /// lobby code can show round, player count and the player whose turn it is without reading
        /// the per-player keys.
        /// </summary>
        public const string GAME_FORCED_START_KEY = "gfsk";
        public const string GAME_ENDED_KEY = "gek";
        public const string GAME_PAUSED_KEY = "gpk";
        public const string PLAYERS_IN_ROOM_KEY = "pirk";
        public const string PLAYING_PLAYER_NAME_KEY = "ppnk";
        public const string PLAYING_PLAYER_FACEBOOK_ID_KEY = "ppfbid";
        public const string PLAYING_AVATAR_ID_KEY = "paik";
        public const string PLAYING_PLAYER_TALENT_KEY = "pptk";

        /// <summary>
        /// From here on, keys are used either alone for a value shared by the room or joined with
        /// an actor ID to make a per-player key; the joining form differs between accessors, for
        /// example TURN_DICE_NUMBER_KEY + 4 gives "tdn4" while 4 + "-" + COLOR_KEY gives "4-c#", so
        /// a setter and its getter must build the key the same way.
        /// </summary>
        public const string TURN_KEY = "t#";
        public const string ROUND_KEY = "r#";
        public const string MAX_ROUND_KEY = "mr#";
        public const string MAX_PLAYERS_KEY = "mp#";
        public const string ROOM_STATE_KEY = "rs#";
        public const string LOG_KEY = "l#";
        public const string CHAT_KEY = "chat#";
        public const string PLAYER_FACEBOOK_ID = "fbid";
        public const string PLAYERS_INVITED = "pi#";
        public const string TURN_DICE_NUMBER_KEY = "tdn";
        public const string TALENT_DICE_NUMBER_KEY = "tal";
        public const string PLAYER_ROLLED_INITIAL_DICE_KEY = "rid";
        public const string SELECTED_TERRITORY_KEY = "ter";
        /// <summary>
        /// Holds a dictionary of order index to actor ID written by SetPlayerOrder; the territory
        /// selection and card draw readers look up an index in it and cast the value to
        /// Dictionary&lt;int, int&gt;, so it must exist before those readers run.
        /// </summary>
        public const string PLAYER_ORDER_KEY = "po";
        public const string PLAYER_SUSTAINABLE_TERRITORIES_KEY = "pstk";
        public const string PLAYER_SELECTING_TERRITORY_KEY = "pst";
        public const string PLAYER_CAN_START_GAME_KEY = "pcs";
        public const string PLAYER_GET_CARD_KEY = "pgc";
        public const string PLAYER_BUSINESS_CARD_KEY = "pbc";
        public const string PLAYER_COMPLETED_BUSINESS_LIST_KEY = "pcbk";
        public const string PLAYER_COMPLETED_CHALLENGE_LIST_KEY = "pcck";
        public const string PLAYER_COMPLETED_BUSINESS_FLAG = "pcbf";
        public const string BUSINESS_DATA_KEY = "bcd";
        public const string BUSINESS_COMPLETED_STATE_KEY = "bcsk";
        public const string PLAYER_TERRITORY_KEY = "pt";
        /// <summary>
        /// Offers use the key toId + "of" + fromId, for example an offer from actor 5 to actor 2 is
        /// stored under "2of5"; ClearAllOffers, SendOffer, LocalPlayerRemoveOffer and
        /// LocalPlayerGetOffers all rely on this exact order.
        /// </summary>
        public const string PLAYER_OFFER_KEY = "of";
        public const string PLAYER_ENTREPRENEUR_KEY = "pen";
        public const string PLAYER_INVESTOR_KEY = "pin";
        public const string PLAYER_TALENT_BONUS_KEY = "ptbk";
        public const string PLAYER_XP_BONUS_KEY = "pebk";
        public const string PLAYER_ACCEPTED_OFFER_KEY = "aok";
        public const string PLAYER_STATE_KEY = "psk";
        public const string PLAYER_COMPLETED_BUSINESS_STATE_KEY = "pcbsk";
        public const string PLAYER_INSIGHT_CARD_KEY = "pic";
        public const string PLAYER_CHALLENGE_CARD_KEY = "pcc";
        public const string PLAYER_TALENT_KEY = "ptk";
        public const string PLAYER_AVATAR_KEY = "pak";
        public const string PLAYER_AVATAR_NAME_KEY = "pank";
        public const string BUSINESS_DECK_KEY = "bd";
        public const string INSIGHT_DECK_KEY = "idk";
        public const string PLAYER_LEVEL_KEY = "pl#";
        public const string CHALLENGE_DECK_KEY = "cdk";
        public const string COLOR_KEY = "c#";
        public const string NOTIFICATIONS_KEY = "n#";
        public const string LOAD_TERRITORY_KEY = "m#";
        public const string EXCHANGE_VALUE_KEY = "evk";
        public const string PLAYER_COMPLETED_BUSINESS_XP_KEY = "pcbxp";
        public const string PLAYER_ENDERS_KEY = "pek";
        public const string PLAYER_STARTER_KEY = "pes";
        public const string PLAYER_GET_TERRITORY_SUSTAINABLE_KEY = "pgts";
        public const string PLAYER_GOT_COMMON_CHALLENGE = "pgcc";
        public const string PLAYER_COMPLETED_BUSINESS_THIS_TURN = "pcbtt";
        public const string GAME_DURATION_KEY = "gdk";
        #endregion

        /// <summary>
        /// Set by the first Awake to run; later copies destroy their own GameObject so the
        /// singleton survives scene loads without duplicates.
        /// </summary>
        private static GameMultiplayerClient m_instance;

        public static GameMultiplayerClient Instance {  get { return m_instance; } }

        /// <summary>
        /// Reads CurrentRoom directly, so this throws when no room is joined; callers must check
        /// first.
        /// </summary>
        public int NumberOfPlayersInRoom
        {
            get
            {
                return Convert.ToInt32(_client.CurrentRoom.PlayerCount);
            }
        }

        public int MaxPlayersInRoom
        {
            get
            {
                return Convert.ToInt32(_client.CurrentRoom.MaxPlayers);
            }
        }

        /// <summary>
        /// The local actor number in the current room; this is the ID used in every per-player key
        /// built below.
        /// </summary>
        public int LocalPlayerId
        {
            get
            {
                return _client.LocalPlayer.ID;
            }
        }

        public bool LocalPlayerInactive
        {
            get
            {
                return _client.LocalPlayer.IsInactive;
            }
        }

        /// <summary>
        /// Exposes the underlying Photon player, whose IsMasterClient flag decides who may call
        /// SetGameDuration and who writes GAME_ENDED_KEY in EndGame.
        /// </summary>
        public ExitGames.Client.Photon.LoadBalancing.Player LocalPlayer
        {
            get
            {
                return _client.LocalPlayer;
            }
        }

        public TurnbasedClient Client
        {
            get
            {
                return _client;
            }
        }
        /// <summary>
        /// Read by OnStateChanged when the Joined state arrives: when true the room is entered only
        /// to be left again, so the gameplay scene is not loaded. EnterRoom(string, string) and
        /// RejoinRoom clear it; the EnterRoomAndAbandon overloads set it.
        /// </summary>
        public bool AbandonRoom
        {
            get
            {
                return abandonRoom;
            }
            set
            {
                abandonRoom = value;
            }
        }

        /// <summary>
        /// True only after RejoinRoom; each EnterRoom overload and EnterRoomAndAbandon reset it to
        /// false before joining.
        /// </summary>
        public bool Rejoined { get; private set; }

        /// <summary>
        /// Returns roomName, which RegisterInvites overwrites for every app request it processes,
        /// so after the loop it holds the room of the first request in the Graph response.
        /// </summary>
        public string JoinRoomName
        {
            get
            {
                return roomName;
            }
        }

        public string CurrentRoomName
        {
            get
            {
                return _client.CurrentRoom.Name;
            }
        }

        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
        }

        /// <summary>
        /// Mirrors the last state passed to OnStateChanged; it is assigned before the switch, so it
        /// is current even for states that only refresh the status display.
        /// </summary>
        public ExitGames.Client.Photon.LoadBalancing.ClientState ClientState { get; private set; }

        private string roomName = string.Empty;

        /// <summary>
        /// Filled by EnterRandomRoom before the backend call and read back in
        /// EnterRandomRoomCallback, because the callback receives only the response text and not
        /// the room chosen.
        /// </summary>
        private string randomRoomName = string.Empty;

        /// <summary>
        /// Found lazily by PhotonStatusSetup on a GameObject named "Top"; it stays null until such
        /// an object exists, so every write to PhotonStatus below is guarded except the abandon
        /// path in OnStateChanged.
        /// </summary>
        private TopLayer topLayer;

        /// <summary>
        /// Parsed Graph response of the player's app requests; RegisterInvites walks its "data"
        /// array and uses each entry's "id" to delete the request once registered.
        /// </summary>
        private JSONNode apprequestsJSON;

        private TurnbasedClient _client;

        private bool abandonRoom;

        /// <summary>
        /// Set when the Disconnected state arrives and cleared on JoinedLobby; OnApplicationFocus
        /// uses it to reconnect only after a real disconnect.
        /// </summary>
        private bool disconnect;

        /// <summary>
        /// Tracks the lobby connection for IsConnected: true from JoinedLobby until Disconnected.
        /// </summary>
        private bool isConnected;

        private int requestToRegister;

        private void Awake()
        {
            // First instance claims the singleton; any other instance destroys its own GameObject.
            // Destroy takes effect at the end of the frame, so the rest of Awake still runs on the
            // doomed copy.
            if (m_instance == null) {
                m_instance = this;
            } else if (m_instance != this) {
                Destroy(this.gameObject);
            }
            
            // Given a component, Unity keeps the component's GameObject alive across scene loads,
            // so the client and its coroutines survive the switch between the main and gameplay
            // scenes.
            DontDestroyOnLoad(this);
            
            // Second guard against duplicates: if any other GameObject shares this object's name,
            // this object is destroyed, even when it is the one held in m_instance.
            GameObject[] allObjects = FindObjectsOfType<GameObject>();
            
            for (int i = allObjects.Length - 1; i >= 0; i--)
            {
                if (allObjects[i].transform.name == transform.name && allObjects[i].gameObject != transform.gameObject)
                {
                    Destroy(transform.gameObject);
                }
            }
        }

        /// <summary>
        /// Rooms last reported by the lobby, keyed by room name; EnterRandomRoom scans this same
        /// dictionary.
        /// </summary>
        public Dictionary<string, ExitGames.Client.Photon.LoadBalancing.RoomInfo> GetLobbyRooms()
        {
            return _client.RoomInfoList;
        }

        /// <summary>
        /// Saved turn-based games known to the client; GetUserSentInvitesCallback passes them to
        /// the match list on the initial screen.
        /// </summary>
        public List<SavedGameInfo> GetSavedRoomsInfo()
        {
            return _client.SavedGames;
        }

        void OnApplicationFocus(bool focusStatus)
        {
            // Reconnects only when focus returns after a Disconnected state and the main scene is
            // showing; in the gameplay scene a drop is handled by GameplayDisconnected instead.
            if(focusStatus)
            {
                if (disconnect)
                {
                    if (SceneManager.GetActiveScene().name == "01_Main_Scene")
                    {
                        // Connect needs a current Facebook access token for authentication, so
                        // without a login the Facebook setup is started again instead of
                        // connecting.
                        if (FB.IsLoggedIn)
                        {
                            Connect();
                        }
                        else
                        {
                            SingletonMonoBehaviour<FBConnect>.Instance.Init();
                        }
                    }
                }
            }
        }

        public void Connect()
        {
            // Run first so the status display is cached before the new client begins raising state
            // changes.
            PhotonStatusSetup();

            // A new client is created on each call, so the state handler and the coroutine below
            // are attached to this instance; the previous client object is dropped without being
            // disconnected here.
            _client = new TurnbasedClient();
            _client.AppId = "YOUR_PHOTON_APP_ID";

            _client.AppVersion = GAME_VERSION;
            _client.NickName = SingletonMonoBehaviour<PersistentData>.Instance.PlayerName;
            _client.UserId = SingletonMonoBehaviour<PersistentData>.Instance.PlayerID;
            _client.AuthValues = new ExitGames.Client.Photon.LoadBalancing.AuthenticationValues();
            // Photon authenticates through Facebook: the stored player ID is sent as user ID and
            // "username", and the current Facebook token as "token".
            // AccessToken.CurrentAccessToken must be non-null here or this line throws.
            _client.AuthValues.AuthType = ExitGames.Client.Photon.LoadBalancing.CustomAuthenticationType.Facebook;
            _client.AuthValues.UserId = SingletonMonoBehaviour<PersistentData>.Instance.PlayerID;
            _client.AuthValues.AddAuthParameter("username", SingletonMonoBehaviour<PersistentData>.Instance.PlayerID);
            _client.AuthValues.AddAuthParameter("token", AccessToken.CurrentAccessToken.TokenString);
            // OnStateChanged runs from inside Service calls, so every state reaction below happens
            // on Unity's main thread within the UpdateClient coroutine.
            _client.OnStateChangeAction += OnStateChanged;

            // Asks the master server for lobby statistics, which keeps the lobby room list and
            // player counts used by GetLobbyRooms and GetPlayersInLobbyCount up to date.
            _client.EnableLobbyStatistics = true;

            
            // Connects straight to the "US" region master server, so all players share that region
            // regardless of where they are.
            _client.ConnectToRegionMaster("US");

            // Nothing is sent or received by the client until Service runs, so this coroutine must
            // be running for any connection or callback to progress.
            StartCoroutine(UpdateClient());
        }

        private void PhotonStatusSetup()
        {
            // Only searches the scene once: after a TopLayer has been cached, later calls return
            // at once, which makes the many calls from OnStateChanged cheap.
            if (topLayer != null)
            {
                return;
            }

            GameObject topObject = GameObject.Find("Top");
            if (topObject != null)
            {
                topLayer = topObject.GetComponent<TopLayer>();
            }
        }

        public void Disconnect()
        {
            // Safe to call before Connect has ever run; OnApplicationQuit relies on this.
            if (_client == null)
            {
                return;
            }

            // Leaves any current room first with becomeInactive set, so the player keeps their
            // slot and can later be brought back by RejoinRoom.
            if (_client.CurrentRoom != null)
            {
                LeaveRoom();
            }

            _client.Disconnect();
            // Stops the peer's background thread after disconnecting, so it does not keep running
            // once the client is dropped.
            if (_client.loadBalancingPeer != null)
            {
                _client.loadBalancingPeer.StopThread();
            }
        }

        private void GetRoomsList()
        {
            // The callback is installed before the WebRPC goes out so the reply cannot arrive
            // without a handler.
            _client.OnGetRoomList = new TurnbasedClient.GetRoomListCallback(RoomListLoaded);
            // Asks the server for the saved game list through the "GetGameList" WebRPC with no
            // arguments; the answer reaches RoomListLoaded through OnGetRoomList.
            _client.OpWebRpc("GetGameList", new Dictionary<string, object>());
        }

        public void RoomListLoaded()
        {
            // Next step of the lobby chain: once rooms are loaded, the player's Facebook app
            // requests are fetched and handed to RequestCallback.
            FB.API("me/apprequests", HttpMethod.GET, RequestCallback);
        }

        public IEnumerator LoadRoomList()
        {
            // Waits one frame at a time until ScreenManager has built its screens, because the
            // invite and match callbacks further down the chain look up InitialScreen through it.
            while (!SingletonMonoBehaviour<ScreenManager>.Instance.AlreadySetScreens)
            {
                yield return 0;
            }

            GetRoomsList();
        }

        public void Joined()
        {
            // Assumes a GameObject named "InitialScreen" exists; OnStateChanged checks for it
            // before calling.
            InitialScreen initialScreen = GameObject.Find("InitialScreen").GetComponent<InitialScreen>();
            initialScreen.World.SetActive(false);
            initialScreen.ConnectText.text = LanguageManager.LoadText("InitialScreen", "On-lineRating");
            // Starts the life timeout check once the lobby is reached.
            NetworkConnection.Instance.CheckLifeTimeout();
        }

        private void OnStateChanged(ExitGames.Client.Photon.LoadBalancing.ClientState state)
        {
            ClientState = state;
            // Most states only refresh the cached status display; the states with their own
            // behavior are ConnectedToMaster, JoinedLobby, Joined and Disconnected.
            switch (state)
            {
                case ExitGames.Client.Photon.LoadBalancing.ClientState.Uninitialized:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectingToMasterserver:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectedToMaster:
                    // Reaching the master server starts the room list chain: LoadRoomList,
                    // GetRoomsList, RoomListLoaded, RequestCallback, RegisterInvites, then the
                    // received and sent invite callbacks.
                    StartCoroutine(LoadRoomList());
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.Queued:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.Authenticated:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.JoinedLobby:
                    PhotonStatusSetup();
                    // Reaching the lobby ends a disconnect, so a later focus change will not
                    // reconnect again.
                    disconnect = false;

                    if (GameObject.Find("InitialScreen"))
                    {
                        Joined();
                    }
                    isConnected = true;
                    // InitialLogin is only run while the main scene is loaded; in other scenes the
                    // lobby connection is marked but no login flow starts.
                    if (SceneManager.GetActiveScene().name == "01_Main_Scene")
                    {
                        SingletonMonoBehaviour<TopLayer>.Instance.InitialLogin();
                    }
                        break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.DisconnectingFromMasterserver:
                    PhotonStatusSetup();
                    if (topLayer != null)
                    {
                        PhotonStatusSetup();
                    }
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectingToGameserver:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectedToGameserver:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.Joining:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.Joined:
                    PhotonStatusSetup();
                    // Joined is reached for three reasons, told apart by flags set before joining:
                    // abandonRoom set by EnterRoomAndAbandon, IsCreatingRoom for a newly created
                    // room, and any other join, which loads the gameplay scene.
                    if (abandonRoom)
                    {
                        topLayer.PhotonStatus.text = "Abandoning Room";
                        _client.IsCreatingRoom = false;
                    }
                    else
                    {
                        PhotonStatusSetup();
                        // The creator of a new room stays in the current scene: it marks creation
                        // as done, stores the invited count and spends a life. A dummy room counts
                        // as a normal join and takes the scene-loading branch.
                        if (_client.IsCreatingRoom && !SingletonMonoBehaviour<PersistentData>.Instance.JoinedDummyRoom)
                        {
                            _client.IsCreatingRoom = false;
                            // The invited count, saved once the room was asked for, goes into the room.
                            _client.CurrentRoom.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { PLAYERS_INVITED, SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayersInvited } });
                            NetworkConnection.Instance.UseLife();
                        }
                        else
                        {
                            // Joining an existing room, rejoining or entering a dummy room goes
                            // straight to the gameplay scene.
                            SceneManager.LoadScene("02_Gameplay_Scene");
                        }
                    }
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.Leaving:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.Left:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.DisconnectingFromGameserver:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.QueuedComingFromGameserver:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnecting:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected:
                    PhotonStatusSetup();
                    // Both flags change before any reaction, so OnApplicationFocus and IsConnected
                    // see the disconnect even if the branch below throws.
                    disconnect = true;
                    isConnected = false;
                    // A drop during a multiplayer session outside the main scene sends the player
                    // back to the main scene with a message instead of reconnecting.
                    if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer && SceneManager.GetActiveScene().name != "01_Main_Scene")
                    {
                        StartCoroutine(GameplayDisconnected());
                    }
                    else
                    {
                        if (SceneManager.GetActiveScene().name == "01_Main_Scene")
                        {
                            // In the main scene the client reconnects at once unless the options
                            // screen is open with its reload flag set, in which case the options
                            // screen handles the disconnect itself.
                            if (GameObject.Find("OptionsScreen"))
                            {
                                if (!GameObject.Find("OptionsScreen").GetComponent<OptionsScreen>().reload)
                                {
                                    Connect();
                                }
                                else
                                {
                                    GameObject.Find("OptionsScreen").GetComponent<OptionsScreen>().OnDisconect();
                                }
                            }
                        }
                    }
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectingToNameServer:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectedToNameServer:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.Authenticating:
                    PhotonStatusSetup();
                    break;
                case ExitGames.Client.Photon.LoadBalancing.ClientState.DisconnectingFromNameServer:
                    PhotonStatusSetup();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs as a coroutine so the main scene can finish loading before the message is shown.
        /// </summary>
        private IEnumerator GameplayDisconnected()
        {
            // DisconnectedCause is logged before the scene changes, while the client still holds
            // it.
            Debug.LogWarning("Disconnected from gameplay: " + _client.DisconnectedCause.ToString());
            SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
            AsyncOperation async = SceneManager.LoadSceneAsync("01_Main_Scene");
            // Waits one frame at a time until the asynchronous load is done, then one more second,
            // before opening the connection problem popup in the loaded scene.
            while(!async.isDone)
            {
                yield return 0;
            }

            yield return new WaitForSeconds(1f);
            SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
        }

        /// <summary>
        /// Leaves with becomeInactive true, so the slot is kept and the player shows as inactive to
        /// others; AbandonCurrentRoomCallback leaves with false instead.
        /// </summary>
        public void LeaveRoom()
        {
            _client.OpLeaveRoom(true);
        }

        private void ReloadGame()
        {
            SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
            SceneManager.LoadScene("01_Main_Scene");
        }

        public void EnterRandomRoom()
        {
            // Picks the room with the fewest free slots among rooms that are not full, then asks
            // the backend to enter it before joining through Photon.
            PhotonStatusSetup();

            if (topLayer != null)
            {
                topLayer.PhotonStatus.text = "Finding a room";
            }

            ExitGames.Client.Photon.LoadBalancing.RoomInfo foundRoom = null;

            if (_client.RoomInfoList != null)
            {
                // Example: A with 2 of 4 players has 2 free slots, B with 3 of 4 has 1, C with 4
                // of 4 is skipped; A is taken first, then B replaces it because 1 < 2, so B is
                // chosen. On a tie the room met first is kept, since the comparison is strict.
                foreach (ExitGames.Client.Photon.LoadBalancing.RoomInfo room in _client.RoomInfoList.Values)
                {
                    if (room.PlayerCount >= room.MaxPlayers)
                    {
                        continue;
                    }

                    int freeSlots = (room.MaxPlayers - room.PlayerCount);
                    if (foundRoom == null)
                    {
                        foundRoom = room;
                    }

                    int foundFreeSlots = (foundRoom.MaxPlayers - foundRoom.PlayerCount);
                    if (freeSlots < foundFreeSlots)
                    {
                        foundRoom = room;
                    }
                }
            }

            // With no room list or no room that has space, the player only sees a "room not found"
            // popup and nothing is joined.
            if(foundRoom == null)
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "RoomNotFound"), "Ok", PopupType.Generic);
                return;
            }

            // Stored for EnterRandomRoomCallback, which joins this room once the backend answers.
            randomRoomName = foundRoom.Name;
            NetworkConnection.Instance.EnterGame(foundRoom.Name, EnterRandomRoomCallback);
            SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
        }

        private void EnterRandomRoomCallback(string data)
        {
            JSONNode json = JSON.Parse(data);
            // A result code of 0 from the backend means the entry was accepted; only then does the
            // Photon join start. Any other code shows the connection problem popup.
            if (json["result"]["code"].AsInt == 0)
            {
                Instance.EnterRoom(randomRoomName, null);
            }
            else
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
            }
        }

        public void RequestCallback(IGraphResult result)
        {
            // The response is parsed before the empty check, so apprequestsJSON is replaced even
            // when nothing came back.
            apprequestsJSON = JSON.Parse(result.RawResult);
            if (!string.IsNullOrEmpty(result.RawResult))
            {
                // With a response, invites are registered one by one before the received invite
                // list is fetched; otherwise the chain skips straight to the received invites.
                StartCoroutine(RegisterInvites());
            }
            else
            {
                NetworkConnection.Instance.GetUserReceivedInvites(GetUserReceivedInvitesCallback);
            }
        }

        private IEnumerator RegisterInvites()
        {
            Debug.LogWarning("Invite: Register " + apprequestsJSON["data"].Count + " Invites");
            // Walks the requests from last to first, one backend call at a time, because each
            // iteration waits for its web request before moving on.
            int i = apprequestsJSON["data"].Count - 1;
            while (i > -1)
            {
                // Each app request's own "data" field carries the room name; roomName keeps the
                // last one processed, which is the entry at index 0.
                roomName = apprequestsJSON["data"][i]["data"].Value;
                WWWForm form = new WWWForm();
                // The backend receives the Facebook user ID under PLAYER_FACEBOOK_ID ("fbid") and
                // the room name, and is authorized by the Facebook token in the "Token" header.
                form.AddField(PLAYER_FACEBOOK_ID, AccessToken.CurrentAccessToken.UserId);
                form.AddField("room_name", roomName);
                
                string url = SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode
                    ? "https://api-dev.example/game-data/index.php/games/registeruserinvitation"
                    : "https://api.example/game-data/index.php/games/registeruserinvitation";

                Dictionary<string, string> headers = form.headers;
                headers.Add("Token", AccessToken.CurrentAccessToken.TokenString);

                WWW w = new WWW(url, form.data, headers);
                yield return w;

                if (w.error == null)
                {
                    // The response bytes are decoded as ISO-8859-1 text before being parsed as
                    // JSON.
                    string data = System.Text.Encoding.GetEncoding("iso-8859-1")
                        .GetString(w.bytes);
                    JSONNode json = JSON.Parse(data);

                    // Only a result code of 0 removes the app request from Facebook; on an HTTP
                    // error or another code the request is left in place and will be read again on
                    // the next room list load.
                    if (json["result"]["code"].AsInt == 0)
                    {
                        FB.API(apprequestsJSON["data"][i]["id"], HttpMethod.DELETE, RequestDeleted);
                        requestToRegister--;
                    }
                }

                i--;
            }

            // Runs after all requests have been tried, whether or not each registration succeeded.
            NetworkConnection.Instance.GetUserReceivedInvites(GetUserReceivedInvitesCallback);
        }

        private void DeleteRequest(string roomName)
        {
            for (int i = 0; i < apprequestsJSON["data"].Count; i++)
            {
                FB.API(apprequestsJSON["data"][i]["id"], HttpMethod.DELETE, RequestDeleted);
            }
        }

        private void GetUserReceivedInvitesCallback(string data)
        {
            // The initial screen only exists in the main scene, so a reply that arrives after the
            // scene changed is dropped and the chain stops here.
            if(SceneManager.GetActiveScene().name != "01_Main_Scene")
            {
                return;
            }

            SimpleJSON.JSONNode json = JSON.Parse(data);
            // The received list is filled only on result code 0, but the sent invites are
            // requested either way, so a failure here does not stop the chain.
            if (json["result"]["code"].AsInt == 0)
            {
                InitialScreen initialScreen = SingletonMonoBehaviour<ScreenManager>.Instance.GetScreenTypeOf(typeof(InitialScreen)) as InitialScreen;
                initialScreen.FillReceivedInvitesList(data);
            }

            NetworkConnection.Instance.GetUserSentInvites(GetUserSentInvitesCallback);
        }

        private void GetUserSentInvitesCallback(string data)
        {
            if (SceneManager.GetActiveScene().name != "01_Main_Scene")
            {
                return;
            }

            InitialScreen initialScreen = SingletonMonoBehaviour<ScreenManager>.Instance.GetScreenTypeOf(typeof(InitialScreen)) as InitialScreen;

            JSONNode json = JSON.Parse(data);
            // Sent invites are shown only on result code 0; the match list from saved games is
            // filled regardless.
            if (json["result"]["code"].AsInt == 0)
            {
                initialScreen.FillSentInvites(data);
            }

            initialScreen.FillMatchList(_client.SavedGames);
        }

        /// <summary>
        /// Joins the room stored in roomName by RegisterInvites. Unlike the other overload it does
        /// not clear abandonRoom, so a flag left set by an earlier abandon still applies when
        /// Joined arrives.
        /// </summary>
        public void EnterRoom()
        {
            Rejoined = false;

            SingletonMonoBehaviour<PersistentData>.Instance.SetMultiplayer();

            PhotonStatusSetup();

            if (topLayer != null)
            {
                topLayer.PhotonStatus.text = "Entering the room " + roomName;
            }

            // OpJoinRoom returns false when the request cannot be sent; the popup then offers a
            // retry of this method, and its other action joins the same room in abandon mode.
            if (!_client.OpJoinRoom(roomName, null))
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "CreateRoomFail"), new Action(() =>
                {
                    EnterRoom();
                }), LanguageManager.LoadText("General", "Yes"), new Action(() =>
                {
                    EnterRoomAndAbandon();
                }), PopupType.Generic);
            }
            else
            {
                PhotonStatusSetup();
                if (topLayer != null)
                {
                    topLayer.PhotonStatus.text = "Entering the room with success!";
                }
            }
        }

        /// <summary>
        /// Entry point for joining a chosen room, for example from EnterRandomRoomCallback.
        /// abandonRoom is cleared so the Joined state loads the gameplay scene.
        /// </summary>
        public void EnterRoom(string room, string userId = null)
        {
            Rejoined = false;

            SingletonMonoBehaviour<PersistentData>.Instance.SetMultiplayer();

            PhotonStatusSetup();
            abandonRoom = false;

            // EnterGame returning false means the join could not be started; the popup's action
            // then returns the player to the initial screen if it is found.
            if (!_client.EnterGame(room))
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "EnterRoomFail"), new Action(() =>
                {
                    InitialScreen screen = SingletonMonoBehaviour<ScreenManager>.Instance.GetScreenTypeOf(typeof(InitialScreen)) as InitialScreen;

                    if (screen != null)
                    {
                        SingletonMonoBehaviour<ScreenManager>.Instance.ChangeScreen(screen);
                    }

                    return;
                }), "Ok", PopupType.Generic);
            }
            else
            {
                // When the join came from an invitation, the invitation is removed on the backend
                // once the join request is sent.
                if (userId != null)
                {
                    NetworkConnection.Instance.RemoveInvitation(userId, room, RemoveInvitationCallback);
                }

                PhotonStatusSetup();
            }
        }

        private void RemoveInvitationCallback(string data)
        {
        }

        /// <summary>
        /// Joins a room with abandonRoom set, so the Joined state shows "Abandoning Room" instead
        /// of loading the gameplay scene. This overload shows only a status text on failure, while
        /// the parameterless one offers a retry popup.
        /// </summary>
        public void EnterRoomAndAbandon(string room)
        {
            Rejoined = false;

            PhotonStatusSetup();

            if (topLayer != null)
            {
                topLayer.PhotonStatus.text = "Exiting the room";
            }

            // Set before joining because the Joined state can arrive in any later Service call,
            // and it must see the flag.
            abandonRoom = true;

            if (!_client.OpJoinRoom(room, null))
            {
                PhotonStatusSetup();
                if (topLayer != null)
                {
                    topLayer.PhotonStatus.text = "Error decline invite";
                }
            }
            else
            {
                PhotonStatusSetup();
                if (topLayer != null)
                {
                    topLayer.PhotonStatus.text = "Exit the room with success";
                }
            }
        }

        public void EnterRoomAndAbandon()
        {
            Rejoined = false;

            PhotonStatusSetup();

            if (topLayer != null)
            {
                topLayer.PhotonStatus.text = "Exiting the room";
            }

            // Uses roomName from RegisterInvites rather than a parameter.
            abandonRoom = true;
            if (!_client.OpJoinRoom(roomName, null))
            {
                PhotonStatusSetup();
                if (topLayer != null)
                {
                    topLayer.PhotonStatus.text = "Error on exit the room";
                }

                // When the join request cannot be sent, a popup lets the player try again with the
                // same roomName.
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), new Action(() =>
                {
                    EnterRoomAndAbandon();
                }), "Ok", PopupType.Generic);
            }
            else
            {
                PhotonStatusSetup();
                if (topLayer != null)
                {
                    topLayer.PhotonStatus.text = "Exit the room with success";
                }
            }
        }

        public void AbandonCurrentRoom()
        {
            // The backend is told first; the Photon room is only left in the callback once the
            // backend confirms, so a failed call leaves the player in the room.
            NetworkConnection.Instance.AbandonGame(CurrentRoomName, AbandonCurrentRoomCallback);
        }

        private void AbandonCurrentRoomCallback(string data)
        {
            JSONNode json = JSON.Parse(data);
            if (json["result"]["code"].AsInt == 0)
            {
                // Leaves with becomeInactive false, giving up the slot for good, then returns to
                // the main scene.
                _client.OpLeaveRoom(false);
                SceneManager.LoadScene("01_Main_Scene");
            }
            else
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
            }
        }

        /// <summary>
        /// Rejoins a room with the player's earlier actor number so that the slot and its
        /// per-player keys, which are built from that ID, belong to this player again.
        /// </summary>
        public void RejoinRoom(string roomName, int actorNumber)
        {
            SingletonMonoBehaviour<PersistentData>.Instance.SetMultiplayer();

            Rejoined = true;
            abandonRoom = false;

            // Clearing IsCreatingRoom sends the Joined state down the scene-loading branch, so a
            // rejoin lands in the gameplay scene rather than being treated as a new room.
            _client.IsCreatingRoom = false;
            _client.OpJoinRoom(roomName, actorNumber, null);
        }

        public void RequestDeleted(IGraphResult result)
        {
        }

        /// <summary>
        /// Endless loop that lives as long as this component; it skips the call while no client
        /// exists and otherwise calls Service, which sends queued operations and dispatches
        /// incoming events and state changes.
        /// </summary>
        private IEnumerator UpdateClient()
        {
            while (true)
            {
                if (_client != null)
                {
                    _client.Service();
                }

                // The 0.3 second pause sets how quickly replies, events and state changes are
                // noticed; a larger value slows every round trip by up to that much.
                yield return new WaitForSeconds(0.3f);
            }
        }

        public int GetPlayersInLobbyCount()
        {
            if (_client == null)
            {
                return 0;
            }

            // Returns 0 before Connect or while disconnected, so callers never see a negative
            // count from an unconnected client.
            if (!_client.IsConnected)
            {
                return 0;
            }

            // Subtracts the local player. Example: 5 players on the master server gives 4.
            return _client.PlayersOnMasterCount - 1;
        }

        public void ForceStart(bool showWaitScreen = true)
        {
            // Only the online player with the lowest actor ID closes the room, so several clients
            // pressing start send one request.
            if(!IsLocalPlayerLowestId())
            {
                return;
            }

            StartCoroutine(DoForceStart(showWaitScreen));
        }

        private IEnumerator DoForceStart(bool showWaitScreen)
        {
            if (showWaitScreen)
            {
                // The wait screen is given a 120 second limit and is hidden on every path below.
                SingletonMonoBehaviour<PleaseWait>.Instance.Show(120f);
            }

            string url = SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode
                ? "https://api-dev.example/game-data/index.php/games/closeRoom"
                : "https://api.example/game-data/index.php/games/closeRoom";

            WWWForm form = new WWWForm();
            // The backend closes the room named by CurrentRoomName and is authorized by the
            // Facebook token in the "Token" header.
            form.AddField("room_name", CurrentRoomName);

            Dictionary<string, string> headers = form.headers;
            headers.Add("Token", AccessToken.CurrentAccessToken.TokenString);

            WWW w = new WWW(url, form.data, headers);
            yield return w;


            if (string.IsNullOrEmpty(w.error))
            {
                string data = System.Text.Encoding.GetEncoding("iso-8859-1")
                    .GetString(w.bytes);
                JSONNode json = JSON.Parse(data);

                // On success the room's MaxPlayers is lowered to its current player count, so no
                // more players can join. Example: 3 of 4 players gives MaxPlayers 3.
                if (json["result"]["code"].AsInt == 0)
                {
                    SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                    _client.CurrentRoom.MaxPlayers = _client.CurrentRoom.PlayerCount;
                }
                else
                {
                    SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                    SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
                    Debug.LogError("ERROR ON CLOSE ROOM, " + json["result"]["code"].AsInt + " - " + json["result"]["message"].Value);
                }
            }
            else
            {
                SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
                Debug.LogError("ERROR ON CLOSE ROOM - " + w.error);
            }
        }

        /// <summary>
        /// Only the master client writes the duration; other clients return without any change.
        /// </summary>
        public void SetGameDuration(GameTypeObject.GameType type)
        {
            if (!_client.LocalPlayer.IsMasterClient)
            {
                return;
            }

            // The game type is stored as a serialized string and turned back into the enum by
            // GetGameDuration.
            string data = Utils.SerializeClass(type);

            ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable();
            properties.Add(GAME_DURATION_KEY, data);
            _client.CurrentRoom.SetCustomProperties(properties);
        }

        public GameTypeObject.GameType GetGameDuration()
        {
            // Returns GameType.NONE until the master client has set a duration.
            if(_client.CurrentRoom.CustomProperties[GAME_DURATION_KEY] != null)
            {
                string data = _client.CurrentRoom.CustomProperties[GAME_DURATION_KEY] as string;
                GameTypeObject.GameType gameType = Utils.DeserializeClass<GameTypeObject.GameType>(data);
                return gameType;
            }
 
            return GameTypeObject.GameType.NONE;
        }

        /// <summary>
        /// Does nothing outside a room. Otherwise it raises event 117, reliable and not cached,
        /// whose payload carries the local actor ID under "pid".
        /// </summary>
        public void LocalPlayerRejoined()
        {
            if (_client.CurrentRoom == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable rejoinProp = new ExitGames.Client.Photon.Hashtable();
            rejoinProp.Add("pid", LocalPlayerId);
            _client.loadBalancingPeer.OpRaiseEvent(117, rejoinProp, true,
                new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });
        }

        /// <summary>
        /// Stored on the player rather than the room, so it leaves with the player's own
        /// properties; push helpers below read it to address inactive players.
        /// </summary>
        public void SaveLocalPlayerFacebookId(string fbid)
        {
            ExitGames.Client.Photon.Hashtable customProp = new ExitGames.Client.Photon.Hashtable();
            customProp.Add(PLAYER_FACEBOOK_ID, fbid);
            _client.LocalPlayer.SetCustomProperties(customProp);
        }

        public string GetPlayerFacebookId(ExitGames.Client.Photon.LoadBalancing.Player p)
        {
            if (p == null)
            {
                return null;
            }

            // Returns null when the player never saved an ID, which the push helpers then join
            // into their recipient list as an empty entry.
            return (string)p.CustomProperties[PLAYER_FACEBOOK_ID];
        }

        public string GetPlayerFacebookId(int playerId)
        {
            // Falls back to null when the actor is not in the room, through the null check in the
            // overload above.
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);
            return GetPlayerFacebookId(p);
        }

        public void SetExchangeValue(int value)
        {
            ExitGames.Client.Photon.Hashtable exchangeProp = new ExitGames.Client.Photon.Hashtable();
            exchangeProp.Add(EXCHANGE_VALUE_KEY, value);
            _client.CurrentRoom.SetCustomProperties(exchangeProp);
        }

        /// <summary>
        /// -1 stands for "not set" and also for "no room joined".
        /// </summary>
        public int GetExchangeValue()
        {
            if (_client.CurrentRoom == null)
            {
                return -1;
            }

            if (_client.CurrentRoom.CustomProperties[EXCHANGE_VALUE_KEY] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties[EXCHANGE_VALUE_KEY];
            }

            return -1;
        }

        public void SetLocalPlayerTurn(int turn)
        {
            if (_client.CurrentRoom == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable turnProp = new ExitGames.Client.Photon.Hashtable();
            // Key is "tdn" followed by the actor ID, for example "tdn3" for actor 3;
            // GetPlayerTurnValue builds the same form.
            turnProp.Add(TURN_DICE_NUMBER_KEY + LocalPlayerId, turn);
            _client.CurrentRoom.SetCustomProperties(turnProp);
        }

        public void SetLocalPlayerDiceTalentValue(int talent)
        {
            if (_client.CurrentRoom == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable playerTalentProp = new ExitGames.Client.Photon.Hashtable();
            // Key is "<id>-tal", for example "3-tal"; the same value is also stored as the
            // player's talent through SetLocalPlayerTalent.
            playerTalentProp.Add(LocalPlayerId + "-" + TALENT_DICE_NUMBER_KEY, talent);
            _client.CurrentRoom.SetCustomProperties(playerTalentProp);

            SetLocalPlayerTalent(talent);
        }

        public int GetPlayerDiceTalentValue(int playerId)
        {
            // Returns 300 when the player has no dice talent value yet.
            if (_client.CurrentRoom.CustomProperties[playerId + "-" + TALENT_DICE_NUMBER_KEY] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties[playerId + "-" + TALENT_DICE_NUMBER_KEY];
            }

            return 300;
        }

        public int GetPlayerTurnValue(int playerId)
        {
            // Returns -1 when the player has not stored a turn dice value.
            if (_client.CurrentRoom.CustomProperties[TURN_DICE_NUMBER_KEY + playerId] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties[TURN_DICE_NUMBER_KEY + playerId];
            }

            return -1;
        }

        public int GetPlayerTurnValue(ExitGames.Client.Photon.LoadBalancing.Player p)
        {
            // Throws if p is null, unlike GetPlayerFacebookId.
            return GetPlayerTurnValue(p.ID);
        }

        public void LocalPlayerRolledBothDice()
        {
            ExitGames.Client.Photon.Hashtable rollProp = new ExitGames.Client.Photon.Hashtable();
            // Key is "<id>_rid" with an underscore; only whether the key exists is checked when
            // reading, the stored true is not.
            rollProp.Add(LocalPlayerId + "_" + PLAYER_ROLLED_INITIAL_DICE_KEY, true);
            _client.CurrentRoom.SetCustomProperties(rollProp);
        }

        public bool PlayerRollerBothDice(int playerId)
        {
            // FindPlayer can return null here, and PlayerRolledBothDice reads p.ID without a
            // check, so the actor must be in the room.
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);
            return PlayerRolledBothDice(p);
        }

        public bool PlayerRolledBothDice(ExitGames.Client.Photon.LoadBalancing.Player p)
        {
            if (_client.CurrentRoom.CustomProperties[p.ID + "_" + PLAYER_ROLLED_INITIAL_DICE_KEY] != null)
            {
                return true;
            }

            return false;
        }

        // Verifica se o player local tem o menor id dentro da sala
        public bool IsLocalPlayerLowestId()
        {
            // Inactive players are skipped, so control passes to the lowest online ID. Example:
            // actors 1 (inactive), 2 and 4 with local 2 gives true. A room list with no other
            // online player also gives true.
            List<ExitGames.Client.Photon.LoadBalancing.Player> players = PlayersListInRoom();

            foreach (ExitGames.Client.Photon.LoadBalancing.Player p in players)
            {
                if (!IsPlayerOnline(p.ID))
                {
                    continue;
                }

                if (p.ID < LocalPlayerId)
                {
                    return false;
                }
            }

            return true;
        }

        public int GetLowestId()
        {
            // Starts from the local ID, so the result is the local ID when no online player has a
            // lower one. Example: actors 1 (inactive), 3 and 5 with local 5 gives 3.
            int id = LocalPlayerId;

            List<ExitGames.Client.Photon.LoadBalancing.Player> players = PlayersListInRoom();

            foreach (ExitGames.Client.Photon.LoadBalancing.Player p in players)
            {
                if (!IsPlayerOnline(p.ID))
                {
                    continue;
                }

                if (p.ID < id)
                {
                    id = p.ID;
                }
            }

            return id;
        }

        public void StartGame()
        {
            // Only the lowest online ID starts the game, so the starting keys are written once.
            if (!IsLocalPlayerLowestId())
            {
                Debug.LogError("TESTE: START GAME ONLINE, NOT LOWEST ID");
                return;
            }

            ExitGames.Client.Photon.Hashtable gameProps = new ExitGames.Client.Photon.Hashtable();
            // TURN_KEY starts at -1 so that NextTurn's increment makes player index 0 the first to
            // play, and ROUND_KEY starts at 0 without being increased.
            gameProps.Add(TURN_KEY, -1);
            gameProps.Add(ROUND_KEY, 0);
            gameProps.Add(MAX_ROUND_KEY, GameManager.Instance.GameMaxRound);
            gameProps.Add(GAME_ENDED_KEY, false);
            _client.CurrentRoom.SetCustomProperties(gameProps);
            NextTurn();
        }

        private void NewRound()
        {
            // Called once for each wrap of the turn index. The local player's business card gets
            // one more turn counted, and the lowest online player also counts one for every
            // inactive player's card, so absent players' counters keep moving.
            foreach(ExitGames.Client.Photon.LoadBalancing.Player p in _client.CurrentRoom.Players.Values)
            {
                if(p.IsLocal)
                {
                    // The count is saved to room properties straight away so other clients read
                    // the same value.
                    GameManager.Instance.LocalPlayer.MyBusinessCard.TurnsTookToFinish++;
                    GameManager.Instance.LocalPlayer.MyBusinessCard.SaveOnlineData();
                }
                else if (!IsPlayerOnline(p) && IsLocalPlayerLowestId())
                {
                    // The inactive player's card ID comes from the room property under "pbc" plus
                    // their actor ID.
                    string cardId = GetPlayerBusinessCard(p);

                    BusinessCard businessCard = GameManager.Instance.BusinessDeck.GetCard(cardId) as BusinessCard;
                    // The card's online data is loaded before the increment, so the count
                    // continues from the last saved value instead of local state.
                    businessCard.LoadOnlineData();
                    businessCard.TurnsTookToFinish++;
                    businessCard.SaveOnlineData();
                }
            }
        }

        /// <summary>
        /// Moves the turn forward by val places, possibly past several rounds. Unlike NextTurn it
        /// does not clear offers, reset this turn's business flags or call SaveGameInfo, but it
        /// does report the end of turn to the backend.
        /// </summary>
        public void AddValueToTurn(int val)
        {
            ExitGames.Client.Photon.Hashtable gameProp = new ExitGames.Client.Photon.Hashtable();

            int turn = GetTurn() + val;
            int round = GetRound();

            // Each pass removes one full lap and adds a round. Example: 4 players, turn 2, val 5
            // gives 7, one pass gives 3 with round + 1; val 9 gives 11, then 7, then 3 with round
            // + 2.
            while (turn > _client.CurrentRoom.PlayerCount - 1)
            {
                turn -= _client.CurrentRoom.PlayerCount;
                if (turn < 0)
                {
                    turn = 0;
                }

                round++;

                NewRound();
            }

            gameProp.Add(ROUND_KEY, round);
            gameProp.Add(TURN_KEY, turn);
            _client.CurrentRoom.SetCustomProperties(gameProp);

            // The new round and turn are stored before this check, so the room already shows the
            // last round when the game ends.
            if (round >= GetMaxRound())
            {
                GameManager.Instance.EndGame();
                return;
            }

            // Turn index is mapped to an actor through the ID-sorted list, which includes inactive
            // players, so an inactive player's turn is still given out.
            int playerId = PlayersListInRoom()[turn].ID;

            // The same table, now also holding "turn" set to the actor ID of the player to play,
            // is sent again through OpSetCustomPropertiesOfRoom.
            gameProp.Add("turn", playerId);
            _client.OpSetCustomPropertiesOfRoom(gameProp, null, true);


            NetworkConnection.Instance.EndTurn(CurrentRoomName, GameManager.Instance.EndTurnCallback);
            // Raises event 102 with an empty payload, reliable and not cached, after the turn keys
            // are sent.
            _client.loadBalancingPeer.OpRaiseEvent(102, new ExitGames.Client.Photon.Hashtable(), true, new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });

            StartCoroutine(GameManager.Instance.CheckTurnStatus());
        }

        public int GetTurn()
        {
            // Returns -1 until StartGame or ContinueGame has written the key; IsLocalPlayerTurn
            // and PlayerPlayingTurnId index the player list with this value, so they need it set.
            if (_client.CurrentRoom.CustomProperties[TURN_KEY] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties[TURN_KEY];
            }
    
            return -1;
        }

        /// <summary>
        /// Ends the current turn. The order matters: this turn's business flags are reset, the turn
        /// index goes up by one and wraps into a new round, all offers are cleared, the keys are
        /// stored, the game ends if the round limit is reached, otherwise the next actor is
        /// announced and the turn summary saved.
        /// </summary>
        public void NextTurn()
        {
            ResetPlayersCompletedBusinessThisTurn();
            ExitGames.Client.Photon.Hashtable gameProp = new ExitGames.Client.Photon.Hashtable();


            int turn = GetTurn();
            int round = GetRound();
            turn++;

            // Example: 3 players and turn 2 gives 3, which is past the last index 2, so turn
            // becomes 0, the round goes up and NewRound runs. ROUND_KEY is only sent on such a
            // wrap.
            if (turn > _client.CurrentRoom.PlayerCount - 1)
            {
                turn = 0;
                round++;
                gameProp.Add(ROUND_KEY, round);

                NewRound();
            }

            gameProp.Add(TURN_KEY, turn);
            // Offers are removed through their own property update before the turn keys are
            // written.
            ClearAllOffers();
            _client.CurrentRoom.SetCustomProperties(gameProp);

            // Example: max round 10 and a wrap from round 9 gives 10, so EndGame runs and the next
            // actor is not announced.
            if (round >= GetMaxRound())
            {
                GameManager.Instance.EndGame();
                return;
            }

            int playerId = PlayersListInRoom()[turn].ID;

            gameProp.Add("turn", playerId);
            _client.OpSetCustomPropertiesOfRoom(gameProp, null, true);


            _client.loadBalancingPeer.OpRaiseEvent(102, new ExitGames.Client.Photon.Hashtable(), true, new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });

            StartCoroutine(GameManager.Instance.CheckTurnStatus());

            // Stores the summary of the new turn's player once the turn has moved.
            SaveGameInfo();
        }

        public int GetRound()
        {
            if (_client.CurrentRoom.CustomProperties[ROUND_KEY] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties[ROUND_KEY];
            }

            return -1;
        }

        private void ClearAllOffers()
        {
            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            // Writes null for every ordered pair of different players, which removes the key from
            // the room. Example: actors 1, 2 and 3 give the six keys "1of2", "1of3", "2of1",
            // "2of3", "3of1" and "3of2".
            foreach (ExitGames.Client.Photon.LoadBalancing.Player p0 in _client.CurrentRoom.Players.Values)
            {
                foreach(ExitGames.Client.Photon.LoadBalancing.Player p1 in _client.CurrentRoom.Players.Values)
                {
                    if(p0.ID == p1.ID)
                    {
                        continue;
                    }

                    p.Add(p0.ID + PLAYER_OFFER_KEY + p1.ID, null);
                }
            }

            _client.CurrentRoom.SetCustomProperties(p);
        }

        /// <summary>
        /// Starts play again from round 0 with index 0, the lowest actor ID, and sends both keys
        /// plus "turn" in one update, without clearing offers or ending the game.
        /// </summary>
        public void ContinueGame()
        {
            ExitGames.Client.Photon.Hashtable gameProp = new ExitGames.Client.Photon.Hashtable();

            gameProp.Add(ROUND_KEY, 0);
            gameProp.Add(TURN_KEY, 0);

            int turn = 0;

            int playerId = PlayersListInRoom()[turn].ID;

            gameProp.Add("turn", playerId);
            _client.OpSetCustomPropertiesOfRoom(gameProp, null, true);

            _client.loadBalancingPeer.OpRaiseEvent(102, new ExitGames.Client.Photon.Hashtable(), true, new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });
            
            // Passes true to CheckTurnStatus, unlike the calls in NextTurn and AddValueToTurn.
            StartCoroutine(GameManager.Instance.CheckTurnStatus(true));

            SaveGameInfo();
        }

        public bool IsGameEnded()
        {
            // False until GAME_ENDED_KEY is written, which EndGame does on the master client.
            if (_client.CurrentRoom.CustomProperties[GAME_ENDED_KEY] != null)
            {
                return (bool)_client.CurrentRoom.CustomProperties[GAME_ENDED_KEY];
            }

            return false;
        }

        public void EndGame()
        {
            // Players other than the master client skip the shared end-of-game writes and only
            // abandon the room on the backend.
            if (!LocalPlayer.IsMasterClient)
            {
                AbandonCurrentRoom();
                return;
            }

            ExitGames.Client.Photon.Hashtable gameProp = new ExitGames.Client.Photon.Hashtable();
            // The ended flag is set before the event so any client reacting to the event sees the
            // game as ended.
            gameProp.Add(GAME_ENDED_KEY, true);
            _client.CurrentRoom.SetCustomProperties(gameProp);

            

            ExitGames.Client.Photon.Hashtable openEndGameScreenProp = new ExitGames.Client.Photon.Hashtable();

            // Event 110 is added to the room cache, so players who return to the room later also
            // receive it. The master client abandons the room only if the event was queued.
            if (_client.loadBalancingPeer.OpRaiseEvent(110, openEndGameScreenProp, true,
                new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.AddToRoomCache }))
            {
                AbandonCurrentRoom();
            }
        }

        private IEnumerator SendEndGameAndAbandomEvent()
        {
            yield return 0;
        }

        public int GetMaxRound()
        {
            // Returns -1 when unset, which makes the round checks in NextTurn and AddValueToTurn
            // end the game at once, since any round of 0 or more is at least -1.
            if (_client.CurrentRoom.CustomProperties[MAX_ROUND_KEY] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties[MAX_ROUND_KEY];
            }

            return -1;
        }

        public int GetNumberOfPlayersInvited()
        {
            // Filled once by the room creator in OnStateChanged from the invited count; -1 when
            // missing.
            if (_client.CurrentRoom.CustomProperties[PLAYERS_INVITED] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties[PLAYERS_INVITED];
            }

            return -1;
        }

        public List<ExitGames.Client.Photon.LoadBalancing.Player> PlayersListInRoom()
        {
            // Sorted by actor ID ascending. This list's index is what TURN_KEY stores, so the turn
            // order is the join order by ID, and inactive players still occupy their place.
            Dictionary<int, ExitGames.Client.Photon.LoadBalancing.Player> plist = _client.CurrentRoom.Players;
            return Utils.DictionaryToList(plist).OrderBy(p => p.ID).ToList();
        }

        public List<ExitGames.Client.Photon.LoadBalancing.Player> PlayersListOrdered()
        {
            // Gives the same ID-sorted list as PlayersListInRoom; it does not apply the order
            // stored by SetPlayerOrder.
            return PlayersListInRoom();
        }

        /// <summary>
        /// Stores the given order as actor IDs under PLAYER_ORDER_KEY; readers look up an order
        /// index and get an actor ID, for example index 0 giving the first player in the list
        /// passed here.
        /// </summary>
        public void SetPlayerOrder(List<ExitGames.Client.Photon.LoadBalancing.Player> players)
        {
            List<int> ids = new List<int>();

            foreach(ExitGames.Client.Photon.LoadBalancing.Player p in players)
            {
                ids.Add(p.ID);
            }

            ExitGames.Client.Photon.Hashtable orderProp = new ExitGames.Client.Photon.Hashtable();
            // The list is turned into a dictionary by Utils.ListToDictionary before it is stored,
            // and the readers cast it back to Dictionary<int, int>.
            orderProp.Add(PLAYER_ORDER_KEY, Utils.ListToDictionary(ids));
            _client.OpSetCustomPropertiesOfRoom(orderProp, null, false);
        }

        public void SetPlayerSelectTerritoryIndex(int index)
        {
            ExitGames.Client.Photon.Hashtable selectProps = new ExitGames.Client.Photon.Hashtable();
            // A single shared index into the stored order: it says whose turn it is to pick a
            // territory, and LocalPlayerSelectingTerritory compares its actor with the local
            // player.
            selectProps.Add(PLAYER_SELECTING_TERRITORY_KEY, index);
            _client.CurrentRoom.SetCustomProperties(selectProps);
        }

        public void SetLocalPlayerLevel(int level)
        {
            ExitGames.Client.Photon.Hashtable levelProps = new ExitGames.Client.Photon.Hashtable();
            levelProps.Add(LocalPlayerId + "-" + PLAYER_LEVEL_KEY, level);
            _client.CurrentRoom.SetCustomProperties(levelProps);
        }

        public int GetPlayerLevel(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            // Returns level 1 when the player is not in the room or has never stored a level.
            if (p != null && _client.CurrentRoom.CustomProperties[playerId + "-" + PLAYER_LEVEL_KEY] != null)
            {
                return (int) _client.CurrentRoom.CustomProperties[playerId + "-" + PLAYER_LEVEL_KEY];
            }

            return 1;
        }

        public ExitGames.Client.Photon.LoadBalancing.Player FindPlayer(int id)
        {
            // Linear search over the room's players, including inactive ones; returns null when
            // the ID is not present.
            foreach (ExitGames.Client.Photon.LoadBalancing.Player p in _client.CurrentRoom.Players.Values)
            {
                if (p.ID == id)
                {
                    return p;
                }
            }

            return null;
        }

        public string GetPlayerName(int id)
        {
            // Returns an empty string, not null, for an unknown actor.
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(id);

            if (p != null)
            {
                return p.Name;
            }

            return string.Empty;
        }

        public string GetPlayerColor(int playerId)
        {
            // Key is "<id>-c#"; null when the player has no color yet.
            if (_client.CurrentRoom.CustomProperties[playerId + "-" + COLOR_KEY] != null)
            {
                return (string)_client.CurrentRoom.CustomProperties[playerId + "-" + COLOR_KEY];
            }

            return null;
        }

        public void SetLocalPlayerColor(string color)
        {
            ExitGames.Client.Photon.Hashtable colorProps = new ExitGames.Client.Photon.Hashtable();
            colorProps.Add(LocalPlayerId + "-" + COLOR_KEY, color);
            _client.CurrentRoom.SetCustomProperties(colorProps);
        }

        public void SetRoomState(RoomState newState)
        {
            RoomState oldState = GetRoomState();

            // Skips the write when the state is unchanged, so repeated calls send no property
            // update.
            if (oldState == newState)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable roomProp = new ExitGames.Client.Photon.Hashtable();
            roomProp.Add(ROOM_STATE_KEY, (int)newState);
            _client.CurrentRoom.SetCustomProperties(roomProp);
        }

        public RoomState GetRoomState()
        {
            if (_client.CurrentRoom == null)
            {
                return RoomState.None;
            }

            if (_client.CurrentRoom.CustomProperties[ROOM_STATE_KEY] == null)
            {
                return RoomState.None;
            }

            // Stored as an int and cast back to the RoomState enum; None when there is no room or
            // no value.
            return (RoomState)(int)_client.CurrentRoom.CustomProperties[ROOM_STATE_KEY];
        }

        public void SetPlayerCompletedBusinessState(int playerId, PlayerCompleteBusinessState newState)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);
            SetPlayerCompletedBusinessState(p, newState);
        }

        public void SetPlayerCompletedBusinessState(ExitGames.Client.Photon.LoadBalancing.Player p, PlayerCompleteBusinessState newState)
        {
            // An actor that is not in the room is ignored, matching the int overload's FindPlayer.
            if (p == null)
            {
                return;
            }

            PlayerCompleteBusinessState oldState = GetPlayerCompletedBusinessState(p);

            // Same state means no update is sent. Unlike most setters here the value is stored on
            // the player, not the room.
            if (oldState == newState)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable completeProp = new ExitGames.Client.Photon.Hashtable();
            completeProp.Add(PLAYER_COMPLETED_BUSINESS_STATE_KEY, (int)newState);
            p.SetCustomProperties(completeProp);
        }

        public PlayerCompleteBusinessState GetPlayerCompletedBusinessState(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);
            return GetPlayerCompletedBusinessState(p);
        }

        public PlayerCompleteBusinessState GetPlayerCompletedBusinessState(ExitGames.Client.Photon.LoadBalancing.Player p)
        {
            // None when the player has never had a state written.
            if (p.CustomProperties[PLAYER_COMPLETED_BUSINESS_STATE_KEY] == null)
            {
                return PlayerCompleteBusinessState.None;
            }

            return (PlayerCompleteBusinessState)(int)p.CustomProperties[PLAYER_COMPLETED_BUSINESS_STATE_KEY];
        }

        public void SetPlayerInsightCard(int playerId, string cardId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);
            SetPlayerInsightCard(p, cardId);
        }

        /// <summary>
        /// Stored on the player's own properties; p is null when the int overload's actor is not in
        /// the room, and then nothing is written.
        /// </summary>
        public void SetPlayerInsightCard(ExitGames.Client.Photon.LoadBalancing.Player p, string cardId)
        {
            if (p == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable insightProp = new ExitGames.Client.Photon.Hashtable();
            insightProp.Add(PLAYER_INSIGHT_CARD_KEY, cardId);
            p.SetCustomProperties(insightProp);
        }

        public string GetPlayerInsightCard(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);
            return GetPlayerInsightCard(p);
        }

        public string GetPlayerInsightCard(ExitGames.Client.Photon.LoadBalancing.Player p)
        {
            // Null when the player holds no insight card.
            if (p.CustomProperties[PLAYER_INSIGHT_CARD_KEY] == null)
            {
                return null;
            }

            return (string)p.CustomProperties[PLAYER_INSIGHT_CARD_KEY];
        }

        /// <summary>
        /// The list arrives already serialized and is stored on the local player;
        /// GetPlayerCompletedBusinessCount deserializes it as a list of strings.
        /// </summary>
        public void SetLocalPlayerCompletedBusinessList(string data)
        {
            ExitGames.Client.Photon.Hashtable completeProp = new ExitGames.Client.Photon.Hashtable();
            completeProp.Add(PLAYER_COMPLETED_BUSINESS_LIST_KEY, data);
            _client.LocalPlayer.SetCustomProperties(completeProp);
        }

        public string GetLocalPlayerCompletedBusinessList()
        {
            if (_client.LocalPlayer.CustomProperties[PLAYER_COMPLETED_BUSINESS_LIST_KEY] != null)
            {
                return (string)_client.LocalPlayer.CustomProperties[PLAYER_COMPLETED_BUSINESS_LIST_KEY];
            }

            return null;
        }

        /// <summary>
        /// Writes the list onto another player's properties; p is not checked, so the actor must be
        /// in the room.
        /// </summary>
        public void SetPlayerCompletedBusinessList(int playerId, string data)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);
            ExitGames.Client.Photon.Hashtable completeProp = new ExitGames.Client.Photon.Hashtable();
            completeProp.Add(PLAYER_COMPLETED_BUSINESS_LIST_KEY, data);
            p.SetCustomProperties(completeProp);
        }

        /// <summary>
        /// Reads the list from the player's properties; the player must be in the room because p is
        /// dereferenced without a check.
        /// </summary>
        public string GetPlayerCompletedBusinessList(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p.CustomProperties[PLAYER_COMPLETED_BUSINESS_LIST_KEY] != null)
            {
                return (string)p.CustomProperties[PLAYER_COMPLETED_BUSINESS_LIST_KEY];
            }

            return null;
        }

        public int GetPlayerCompletedBusinessCount(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);
            return GetPlayerCompletedBusinessCount(p);
        }

        public void SetLocalPlayerCompletedChallengeList(string data)
        {
            ExitGames.Client.Photon.Hashtable completeProp = new ExitGames.Client.Photon.Hashtable();
            completeProp.Add(PLAYER_COMPLETED_CHALLENGE_LIST_KEY, data);
            _client.LocalPlayer.SetCustomProperties(completeProp);
        }

        public string GetLocalPlayerCompletedChallengeList()
        {
            if (_client.LocalPlayer.CustomProperties[PLAYER_COMPLETED_CHALLENGE_LIST_KEY] != null)
            {
                return (string)_client.LocalPlayer.CustomProperties[PLAYER_COMPLETED_CHALLENGE_LIST_KEY];
            }

            return null;
        }

        public string GetPlayerCompletedChallengeList(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p.CustomProperties[PLAYER_COMPLETED_CHALLENGE_LIST_KEY] != null)
            {
                return (string)p.CustomProperties[PLAYER_COMPLETED_CHALLENGE_LIST_KEY];
            }

            return null;
        }

        public string GetPlayerSelectedBusinessCard(ExitGames.Client.Photon.LoadBalancing.Player p)
        {
            // Key is "pbcb" followed by the actor ID, separate from the "pbc" key used by
            // SetPlayerBusinessCard.
            if(_client.CurrentRoom.CustomProperties["pbcb" + p.ID] == null)
            {
                return null;
            }

            return (string)_client.CurrentRoom.CustomProperties["pbcb" + p.ID];
        }

        public void SetLocalPlayerAvatarId(int avatarId)
        {
            ExitGames.Client.Photon.Hashtable avatarProp = new ExitGames.Client.Photon.Hashtable();
            // Key is "<id>-pak"; GetPlayerAvatarId returns 0 when missing.
            avatarProp.Add(LocalPlayerId + "-" + PLAYER_AVATAR_KEY, avatarId);
            _client.CurrentRoom.SetCustomProperties(avatarProp);
        }

        public int GetPlayerAvatarId(int playerId)
        {
            if(_client.CurrentRoom.CustomProperties[playerId + "-" + PLAYER_AVATAR_KEY] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties[playerId + "-" + PLAYER_AVATAR_KEY];
            }

            return 0;
        }

        public void SetPlayerTalent(int playerId, int talent)
        {
            ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
            // Same key form as SetLocalPlayerTalent and GetPlayerTalent, "<id>-ptk", so either
            // setter overwrites the other's value.
            prop.Add(playerId + "-" + PLAYER_TALENT_KEY, talent);
            _client.CurrentRoom.SetCustomProperties(prop);
        }

        public int GetPlayerTalent(int playerId)
        {
            if (_client.CurrentRoom.CustomProperties[playerId + "-" + PLAYER_TALENT_KEY] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties[playerId + "-" + PLAYER_TALENT_KEY];
            }

            return 0;
        }

        public int GetPlayerCompletedBusinessCount(ExitGames.Client.Photon.LoadBalancing.Player player)
        {
            // Counts the entries in the stored list; 0 when the player is missing or has no list.
            if (player != null)
            {
                if (player.CustomProperties[PLAYER_COMPLETED_BUSINESS_LIST_KEY] != null)
                {
                    List <string> data = Utils.DeserializeClass<List<string>>((string) player.CustomProperties[PLAYER_COMPLETED_BUSINESS_LIST_KEY]);
                    return data.Count;
                }
            }

            return 0;
        }

        public int GetPlayerCompletedChallengeCount(ExitGames.Client.Photon.LoadBalancing.Player player)
        {
            if (player != null)
            {
                if (player.CustomProperties[PLAYER_COMPLETED_CHALLENGE_LIST_KEY] != null)
                {
                    List<string> data = Utils.DeserializeClass<List<string>>((string)player.CustomProperties[PLAYER_COMPLETED_CHALLENGE_LIST_KEY]);
                    return data.Count;
                }
            }

            return 0;
        }

        public int GetPlayerCompletedChallengeCount(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);
            return GetPlayerCompletedChallengeCount(p);
        }

        public void SetPlayerSelectedBusinessCard(int playerId, string cardId)
        {
            SetPlayerSelectedBusinessCard(FindPlayer(playerId), cardId);
        }

        /// <summary>
        /// Stored on the room under "pbcb" plus the actor ID and read back by
        /// GetPlayerSelectedBusinessCard.
        /// </summary>
        public void SetPlayerSelectedBusinessCard(ExitGames.Client.Photon.LoadBalancing.Player p, string cardId)
        {
            if(p == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            p1.Add("pbcb" + p.ID, cardId);
            _client.CurrentRoom.SetCustomProperties(p1);
        }

        public void SetLocalPlayerAvatarName(string name)
        {
            ExitGames.Client.Photon.Hashtable avatarProp = new ExitGames.Client.Photon.Hashtable();
            avatarProp.Add(LocalPlayerId + "-" + PLAYER_AVATAR_NAME_KEY, name);
            _client.CurrentRoom.SetCustomProperties(avatarProp);
        }

        public string GetPlayerAvatarName(ExitGames.Client.Photon.LoadBalancing.Player p)
        {
            // Takes the first word of the Photon nickname; for example "Blue Fox" gives "Blue". A
            // nickname with no space is returned whole.
            return p.NickName.Split(new char[]{' '})[0];
        }

        public string GetPlayerAvatarName(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p != null)
            {
                // Same first-word rule as the other overload, but returns null for an actor that
                // is not in the room.
                return p.NickName.Split(new char[] { ' ' })[0];
            }

            return null;
        }

        public void SetLocalPlayerTalent(int talent)
        {
            ExitGames.Client.Photon.Hashtable talentProp = new ExitGames.Client.Photon.Hashtable();
            talentProp.Add(LocalPlayerId + "-" + PLAYER_TALENT_KEY, talent);
            _client.CurrentRoom.SetCustomProperties(talentProp);
        }

        public void SetLocalPlayerCompletedBusinessXp(int val)
        {
            ExitGames.Client.Photon.Hashtable xpProp = new ExitGames.Client.Photon.Hashtable();
            // Stored on the local player; read back with 0 as the default.
            xpProp.Add(PLAYER_COMPLETED_BUSINESS_XP_KEY, val);
            _client.LocalPlayer.SetCustomProperties(xpProp);
        }

        public int GetLocalPlayerCompletedBusinessXp()
        {
            if (_client.LocalPlayer.CustomProperties[PLAYER_COMPLETED_BUSINESS_XP_KEY] != null)
            {
                return (int)_client.LocalPlayer.CustomProperties[PLAYER_COMPLETED_BUSINESS_XP_KEY];
            }

            return 0;
        }

        /// <summary>
        /// Maps the stored turn index to an actor ID through the ID-sorted list. Example: turn 1
        /// with actors [2, 5, 7] gives 5.
        /// </summary>
        public int PlayerPlayingTurnId()
        {
            int turn = GetTurn();
            return PlayersListInRoom()[turn].ID;
        }

        public void SetLocalPlayerGetTerritorySustainable(bool isSustainable)
        {
            ExitGames.Client.Photon.Hashtable territoryProp = new ExitGames.Client.Photon.Hashtable();
            // Key has no separator: actor 3 gives "3pgts".
            territoryProp.Add(LocalPlayerId + PLAYER_GET_TERRITORY_SUSTAINABLE_KEY, isSustainable);
            _client.CurrentRoom.SetCustomProperties(territoryProp);
        }

        public bool LocalPlayerGetTerritorySustainable()
        {
            if(_client.CurrentRoom.CustomProperties[LocalPlayerId + PLAYER_GET_TERRITORY_SUSTAINABLE_KEY] != null)
            {
                return (bool)_client.CurrentRoom.CustomProperties[LocalPlayerId + PLAYER_GET_TERRITORY_SUSTAINABLE_KEY];
            }

            return false;
        }

        /// <summary>
        /// False when the flag was never written for that actor.
        /// </summary>
        public bool PlayerGetTerritorySustainable(int playerId)
        {
            if (_client.CurrentRoom.CustomProperties[playerId + PLAYER_GET_TERRITORY_SUSTAINABLE_KEY] != null)
            {
                return (bool)_client.CurrentRoom.CustomProperties[playerId + PLAYER_GET_TERRITORY_SUSTAINABLE_KEY];
            }

            return false;
        }

        public void SetPlayerGetTerritorySustainable(int playerId, bool isSustainable)
        {
            ExitGames.Client.Photon.Hashtable territoryProp = new ExitGames.Client.Photon.Hashtable();
            territoryProp.Add(playerId + PLAYER_GET_TERRITORY_SUSTAINABLE_KEY, isSustainable);
            _client.CurrentRoom.SetCustomProperties(territoryProp);
        }

        public void SetLocalPlayerTerritory(string territoryId)
        {
            ExitGames.Client.Photon.Hashtable territoryProp = new ExitGames.Client.Photon.Hashtable();
            // Key is "pt" followed by the actor ID, for example "pt3", and is shared with
            // SetPlayerTerritory and GetPlayerTerritory.
            territoryProp.Add(PLAYER_TERRITORY_KEY + LocalPlayerId, territoryId);
            _client.CurrentRoom.SetCustomProperties(territoryProp);
        }

        public void SetPlayerTerritory(int playerId, string territoryId)
        {
            // Writes only for an actor present in the room.
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable territoryProp = new ExitGames.Client.Photon.Hashtable();
            territoryProp.Add(PLAYER_TERRITORY_KEY + p.ID, territoryId);
            _client.CurrentRoom.SetCustomProperties(territoryProp);
        }

        public string GetPlayerTerritory(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p != null)
            {
                if (_client.CurrentRoom.CustomProperties[PLAYER_TERRITORY_KEY + p.ID] != null)
                {
                    return (string)_client.CurrentRoom.CustomProperties[PLAYER_TERRITORY_KEY + p.ID];
                }
            }

            return null;
        }

        public int GetPlayerSelectTerritoryIndex()
        {
            // -1 when no selection index has been set.
            if (_client.CurrentRoom.CustomProperties[PLAYER_SELECTING_TERRITORY_KEY] == null)
            {
                return -1;
            }

            return (int)_client.CurrentRoom.CustomProperties[PLAYER_SELECTING_TERRITORY_KEY];
        }

        public bool LocalPlayerSelectingTerritory()
        {
            if (_client.CurrentRoom.CustomProperties[PLAYER_SELECTING_TERRITORY_KEY] == null)
            {
                return false;
            }

            // Looks up the order index in the stored order, then compares that actor with the
            // local player; an index missing from the order gives actor -1, which never matches.
            // PLAYER_ORDER_KEY must already be set.
            int index = (int)_client.CurrentRoom.CustomProperties[PLAYER_SELECTING_TERRITORY_KEY];
            Dictionary<int, int> order = (Dictionary<int, int>)_client.CurrentRoom.CustomProperties[PLAYER_ORDER_KEY];

            int pId = -1;
            if (order.ContainsKey(index))
            {
                pId = order[index];
            }

            return _client.LocalPlayer.ID == pId;
        }

        /// <summary>
        /// Same lookup as LocalPlayerSelectingTerritory, returning the first word of that player's
        /// nickname, or null when the index or the actor is not found.
        /// </summary>
        public string GetSelectingTerritoryPlayerName()
        {
            if (_client.CurrentRoom.CustomProperties[PLAYER_SELECTING_TERRITORY_KEY] == null)
            {
                return null;
            }

            int index = (int)_client.CurrentRoom.CustomProperties[PLAYER_SELECTING_TERRITORY_KEY];
            Dictionary<int, int> order = (Dictionary<int, int>)_client.CurrentRoom.CustomProperties[PLAYER_ORDER_KEY];

            int pId = -1;
            if (order.ContainsKey(index))
            {
                pId = order[index];
            }

            foreach (ExitGames.Client.Photon.LoadBalancing.Player p in _client.CurrentRoom.Players.Values)
            {
                if (p.ID == pId)
                {
                    return GetPlayerAvatarName(p);
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup, returning the selecting player's color, or null.
        /// </summary>
        public string GetSelectingTerritoryPlayerColor()
        {
            if (_client.CurrentRoom.CustomProperties[PLAYER_SELECTING_TERRITORY_KEY] == null)
            {
                return null;
            }

            int index = (int)_client.CurrentRoom.CustomProperties[PLAYER_SELECTING_TERRITORY_KEY];
            Dictionary<int, int> order = (Dictionary<int, int>)_client.CurrentRoom.CustomProperties[PLAYER_ORDER_KEY];

            int pId = -1;
            if (order.ContainsKey(index))
            {
                pId = order[index];
            }

            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(pId);

            if (p == null)
            {
                return null;
            }

            return GetPlayerColor(p.ID);
        }

        /// <summary>
        /// Same lookup, returning the selecting player's stored Facebook ID, or null when the
        /// player or the ID is missing.
        /// </summary>
        public string GetSelectingTerritoryPlayerFacebookID()
        {
            if (_client.CurrentRoom.CustomProperties[PLAYER_SELECTING_TERRITORY_KEY] == null)
            {
                return null;
            }

            int index = (int)_client.CurrentRoom.CustomProperties[PLAYER_SELECTING_TERRITORY_KEY];
            Dictionary<int, int> order = (Dictionary<int, int>)_client.CurrentRoom.CustomProperties[PLAYER_ORDER_KEY];

            int pId = -1;
            if (order.ContainsKey(index))
            {
                pId = order[index];
            }

            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(pId);

            if (p == null)
            {
                return null;
            }

            if(p.CustomProperties[PLAYER_FACEBOOK_ID] == null)
            {
                return null;
            }

            return (string) p.CustomProperties[PLAYER_FACEBOOK_ID];
        }

        /// <summary>
        /// Runs the push request as a coroutine; the request also carries the current room name.
        /// </summary>
        public void SendPushToFacebookIDWithCode(string facebookID, int code)
        {
            StartCoroutine(SendPushToPlayersWithCode(facebookID, code));
        }

        /// <summary>
        /// Same lookup; true only when the selecting player is in the room and active.
        /// </summary>
        public bool GetSelectingTerritoryPlayerOnline()
        {
            if (_client.CurrentRoom.CustomProperties[PLAYER_SELECTING_TERRITORY_KEY] == null)
            {
                return false;
            }

            int index = (int)_client.CurrentRoom.CustomProperties[PLAYER_SELECTING_TERRITORY_KEY];
            Dictionary<int, int> order = (Dictionary<int, int>)_client.CurrentRoom.CustomProperties[PLAYER_ORDER_KEY];

            int pId = -1;
            if (order.ContainsKey(index))
            {
                pId = order[index];
            }

            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(pId);

            if (p == null)
            {
                return false;
            }

            return !p.IsInactive;
        }

        public void SelectTerriroty(string territoryId, int playerId)
        {
            ExitGames.Client.Photon.Hashtable tProp = new ExitGames.Client.Photon.Hashtable();
            // Marks a territory as claimed by storing the actor ID under "pt_Selected_" plus the
            // territory ID.
            tProp.Add("pt_Selected_" + territoryId, playerId);
            _client.CurrentRoom.SetCustomProperties(tProp);
        }

        public void DeselectTerritory(string territoryId)
        {
            ExitGames.Client.Photon.Hashtable tProp = new ExitGames.Client.Photon.Hashtable();
            // Stores -1 rather than null, so the key remains and CanSelectTerritory treats any
            // negative value as free.
            tProp.Add("pt_Selected_" + territoryId, -1);
            _client.CurrentRoom.SetCustomProperties(tProp);
        }

        public void LocalPlayerRegitered()
        {
            ExitGames.Client.Photon.Hashtable tProp = new ExitGames.Client.Photon.Hashtable();
            // Key is "Registered_" followed by the local actor ID.
            tProp.Add("Registered_" + LocalPlayerId, true);
            _client.CurrentRoom.SetCustomProperties(tProp);
        }

        public bool IsLocalPlayerRegitered()
        {
            if (_client.CurrentRoom.CustomProperties["Registered_" + LocalPlayerId] != null)
            {
                return (bool)_client.CurrentRoom.CustomProperties["Registered_" + LocalPlayerId];
            }

            return false;
        }

        public bool CanSelectTerritory(string territoryId)
        {
            // A territory can be selected when it has never been claimed, when it was released
            // with a negative value, or when the player holding it is inactive or gone. Example:
            // held by actor 4 who is inactive gives true.
            if(_client.CurrentRoom.CustomProperties["pt_Selected_" + territoryId] != null)
            {
                if ((int)_client.CurrentRoom.CustomProperties["pt_Selected_" + territoryId] < 0)
                {
                    return true;
                }

                return !IsPlayerOnline((int)_client.CurrentRoom.CustomProperties["pt_Selected_" + territoryId]);
            }

            return true;
        }

        /// <summary>
        /// True only when the territory's claim belongs to the local player; an unclaimed territory
        /// gives false.
        /// </summary>
        public bool CanChooseTerritory(string territoryId)
        {
            if (_client.CurrentRoom.CustomProperties["pt_Selected_" + territoryId] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties["pt_Selected_" + territoryId] == LocalPlayerId;
            }

            return false;
        }

        public bool CanChooseTerritory(string territoryId, int playerId)
        {
            if (_client.CurrentRoom.CustomProperties["pt_Selected_" + territoryId] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties["pt_Selected_" + territoryId] == playerId;
            }

            return false;
        }

        public void ResetLocalPlayerSelectedTerritory(string territoryId)
        {
            // Releases the claim only when the local player holds it, so another player's claim is
            // never cleared from here.
            if (_client.CurrentRoom.CustomProperties["pt_Selected_" + territoryId] != null && (int)_client.CurrentRoom.CustomProperties["pt_Selected_" + territoryId] == LocalPlayerId)
            {
                DeselectTerritory(territoryId);
            }
        }

        public bool AllPlayersSelectedTerritory()
        {
            // Checks every player in the room, inactive ones included, for the "pt_chose_" key; a
            // single missing key gives false.
            foreach (ExitGames.Client.Photon.LoadBalancing.Player player in _client.CurrentRoom.Players.Values)
            {
                if(_client.CurrentRoom.CustomProperties["pt_chose_" + player.ID] == null)
                {
                    return false;
                }
            }

            return true;
        }

        public void LocalPlayerSelectedTerritory()
        {
            // Writes the flag once; later calls see the key and return without sending an update.
            if(_client.CurrentRoom.CustomProperties["pt_chose_" + LocalPlayerId] != null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable tProp = new ExitGames.Client.Photon.Hashtable();
            tProp.Add("pt_chose_" + LocalPlayerId, true);
            _client.CurrentRoom.SetCustomProperties(tProp);
        }

        public void PlayerSelectedTerritory(int playerId)
        {
            // Same write-once rule for another player, so the lowest online player can mark an
            // absent player's choice.
            if (_client.CurrentRoom.CustomProperties["pt_chose_" + playerId] != null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable tProp = new ExitGames.Client.Photon.Hashtable();
            tProp.Add("pt_chose_" + playerId, true);
            _client.CurrentRoom.SetCustomProperties(tProp);
        }

        public bool IsPlayerOnline(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            // A player not found in the room counts as offline, which is why the lowest-ID checks
            // above skip departed players.
            if (p == null)
            {
                return false;
            }

            return !p.IsInactive;
        }

        public bool IsPlayerOnline(ExitGames.Client.Photon.LoadBalancing.Player p)
        {
            if (p == null)
            {
                return false;
            }

            return !p.IsInactive;
        }

        public ExitGames.Client.Photon.LoadBalancing.Player GetPlayerFromOrderedList(int index)
        {
            // Maps a position in the stored order to a player; null when the position is not in
            // the order or that actor has left. PLAYER_ORDER_KEY must exist.
            Dictionary<int, int> lis = (Dictionary<int, int>)_client.CurrentRoom.CustomProperties[PLAYER_ORDER_KEY];

            if (!lis.ContainsKey(index))
            {
                return null;
            }

            int pId = lis[index];
            return FindPlayer(pId);
        }

        public string GetTerritoryData(string territoryID)
        {
            if (_client.CurrentRoom == null)
            {
                return null;
            }

            // The territory ID itself is the room key, with no prefix; null when no room is joined
            // or no data is stored.
            if (_client.CurrentRoom.CustomProperties[territoryID] != null)
            {
                return (string) _client.CurrentRoom.CustomProperties[territoryID];
            }

            return null;
        }

        public void SetTerritoryData(string territoryID, string data)
        {
            // Ignored when no room is joined.
            if(_client.CurrentRoom == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
            prop.Add(territoryID, data);
            _client.CurrentRoom.SetCustomProperties(prop);
        }

        public void LocalPlayerReady()
        {
            ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
            // Stores "s" under "<id>-pcs"; IsPlayerReady checks only that the key exists.
            prop.Add(LocalPlayerId + "-" + PLAYER_CAN_START_GAME_KEY, "s");
            _client.CurrentRoom.SetCustomProperties(prop);
        }

        public void PlayerReady(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p == null)
            {
                return;
            }
            
            ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
            prop.Add(p.ID + "-" + PLAYER_CAN_START_GAME_KEY, "s");
            _client.CurrentRoom.SetCustomProperties(prop);
        }

        public bool IsPlayerReady(ExitGames.Client.Photon.LoadBalancing.Player p)
        {
            if (_client.CurrentRoom.CustomProperties[p.ID + "-" + PLAYER_CAN_START_GAME_KEY] != null)
            {
                return true;
            }

            return false;
        }

        public void LocalPlayerGotCard(int index)
        {
            ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
            // Shared index into the stored order that says which player may draw a card next.
            prop.Add(PLAYER_GET_CARD_KEY, index);
            _client.CurrentRoom.SetCustomProperties(prop);
        }

        public bool LocalPlayerCanGetCard()
        {
            if(_client.CurrentRoom.CustomProperties[PLAYER_GET_CARD_KEY] == null)
            {
                return false;
            }

            // Same order lookup as territory selection: true only when the index maps to the local
            // actor.
            int index = (int)_client.CurrentRoom.CustomProperties[PLAYER_GET_CARD_KEY];

            Dictionary<int, int> order = (Dictionary<int, int>)_client.CurrentRoom.CustomProperties[PLAYER_ORDER_KEY];

            int pId = -1;
            if (order.ContainsKey(index))
            {
                pId = order[index];
            }

            return _client.LocalPlayer.ID == pId;
        }

        public void SetLocalPlayerBusinessCardData(string cardId, string data)
        {
            ExitGames.Client.Photon.Hashtable localPlayerProp = new ExitGames.Client.Photon.Hashtable();
            // Stored on the local player under BUSINESS_DATA_KEY alone; cardId is not part of this
            // key, unlike SaveBusinessCardData.
            localPlayerProp.Add(BUSINESS_DATA_KEY, data);
            _client.LocalPlayer.SetCustomProperties(localPlayerProp);
        }

        public void SaveBusinessCardData(string cardId, string data)
        {
            ExitGames.Client.Photon.Hashtable businessProp = new ExitGames.Client.Photon.Hashtable();
            // Key is "bcd-" plus the card ID; the required info and turns helpers below add "i"
            // and "q" to this key so the three values for one card stay separate.
            businessProp.Add(BUSINESS_DATA_KEY + "-" + cardId, data);
            _client.CurrentRoom.SetCustomProperties(businessProp);
        }

        public string LoadBusinessCardData(string cardId)
        {
            string key = BUSINESS_DATA_KEY + "-" + cardId;

            if (_client.CurrentRoom.CustomProperties[key] != null)
            {
                return (string) _client.CurrentRoom.CustomProperties[key];
            }

            return null;
        }

        public void SaveBusinessCardRequiredInfo(string cardId, string data)
        {
            ExitGames.Client.Photon.Hashtable businessProp = new ExitGames.Client.Photon.Hashtable();
            // Example: card "b12" gives "bcd-b12i".
            businessProp.Add(BUSINESS_DATA_KEY + "-" + cardId + "i", data);
            _client.CurrentRoom.SetCustomProperties(businessProp);
        }

        public string LoadBusinessCardRequiredInfo(string cardId)
        {
            string key = BUSINESS_DATA_KEY + "-" + cardId + "i";

            if (_client.CurrentRoom.CustomProperties[key] != null)
            {
                return (string)_client.CurrentRoom.CustomProperties[key];
            }

            return null;
        }

        public void SaveBusinessCardTurnsTookToFinish(string cardId, string data)
        {
            ExitGames.Client.Photon.Hashtable businessProp = new ExitGames.Client.Photon.Hashtable();
            // Example: card "b12" gives "bcd-b12q"; LoadBusinessCardTurnsTookToFinish reads the
            // same key.
            businessProp.Add(BUSINESS_DATA_KEY + "-" + cardId + "q", data);
            _client.CurrentRoom.SetCustomProperties(businessProp);
        }

        public void SaveBusinessCardCompletedState(string cardId, string data)
        {
            ExitGames.Client.Photon.Hashtable businessProp = new ExitGames.Client.Photon.Hashtable();
            // Uses its own prefix: card "b12" gives "bcsk-b12".
            businessProp.Add(BUSINESS_COMPLETED_STATE_KEY + "-" + cardId, data);
            _client.CurrentRoom.SetCustomProperties(businessProp);
        }

        public string LoadBusinessCardCompletedState(string cardId)
        {
            string key = BUSINESS_COMPLETED_STATE_KEY + "-" + cardId;

            if (_client.CurrentRoom.CustomProperties[key] != null)
            {
                return (string)_client.CurrentRoom.CustomProperties[key];
            }

            return null;
        }

        public string LoadBusinessCardTurnsTookToFinish(string cardId)
        {
            string key = BUSINESS_DATA_KEY + "-" + cardId + "q";

            if (_client.CurrentRoom.CustomProperties[key] != null)
            {
                return (string)_client.CurrentRoom.CustomProperties[key];
            }

            return null;
        }

        public void SetLocalPlayerBusinessCard(string cardId)
        {
            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            // Key is "pbc" followed by the actor ID, which NewRound and GetPlayerBusinessCard
            // read.
            p.Add(PLAYER_BUSINESS_CARD_KEY + LocalPlayerId, cardId);
            _client.CurrentRoom.SetCustomProperties(p);
        }

        public void SetPlayerBusinessCard(int playerId, string cardId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            p1.Add(PLAYER_BUSINESS_CARD_KEY + p.ID, cardId);
            _client.CurrentRoom.SetCustomProperties(p1);
        }

        public string GetPlayerBusinessCard(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);
            return GetPlayerBusinessCard(p);
        }

        /// <summary>
        /// Null for a missing player or a player with no card.
        /// </summary>
        public string GetPlayerBusinessCard(ExitGames.Client.Photon.LoadBalancing.Player p)
        {
            if (p != null)
            {
                if (_client.CurrentRoom.CustomProperties[PLAYER_BUSINESS_CARD_KEY + p.ID] != null)
                {
                    return (string)_client.CurrentRoom.CustomProperties[PLAYER_BUSINESS_CARD_KEY + p.ID];
                }
            }

            return null;
        }

        public void SetPlayerChallengeCard(int playerId, string cardId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            p1.Add(PLAYER_CHALLENGE_CARD_KEY + p.ID, cardId);
            _client.CurrentRoom.SetCustomProperties(p1);
        }

        public void SetLocalPlayerChallengeCard(string cardId)
        {
            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            p1.Add(PLAYER_CHALLENGE_CARD_KEY + LocalPlayerId, cardId);
            _client.CurrentRoom.SetCustomProperties(p1);
        }

        public string GetPlayerChallengeCard(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p != null)
            {
                // Casting a missing property gives null, so this returns null when no challenge
                // card is set.
                return (string)_client.CurrentRoom.CustomProperties[PLAYER_CHALLENGE_CARD_KEY + p.ID];
            }

            return null;
        }

        public void SetLocalPlayerGotCommonChallenge()
        {
            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            // Stored on the local player; GetLocalPlayerGotCommonChallenge returns false until it
            // is set.
            p1.Add(PLAYER_GOT_COMMON_CHALLENGE, true);
            LocalPlayer.SetCustomProperties(p1);
        }

        public bool GetLocalPlayerGotCommonChallenge()
        {
            if (LocalPlayer.CustomProperties[PLAYER_GOT_COMMON_CHALLENGE] != null)
            {
                return (bool)LocalPlayer.CustomProperties[PLAYER_GOT_COMMON_CHALLENGE];
            }

            return false;
        }

        public int GetSelectCardIndex()
        {
            // Unboxes without a null check, so PLAYER_GET_CARD_KEY must have been written by
            // LocalPlayerGotCard.
            return (int)_client.CurrentRoom.CustomProperties[PLAYER_GET_CARD_KEY];
        }

        public List<string> GetBusinessDeck()
        {
            // Decks are stored as a dictionary made by Utils.ListToDictionary and turned back into
            // a list here; null when the deck has never been saved.
            Dictionary<int, string> data = (Dictionary<int, string>) _client.CurrentRoom.CustomProperties[BUSINESS_DECK_KEY];

            if (data == null)
            {
                return null;
            }

            return Utils.DictionaryToList(data);
        }

        public void SaveBusinessDeck(List<string> data)
        {
            ExitGames.Client.Photon.Hashtable businessProp = new ExitGames.Client.Photon.Hashtable();
            // Replaces the whole deck in one property update.
            businessProp.Add(BUSINESS_DECK_KEY, Utils.ListToDictionary(data));
            _client.CurrentRoom.SetCustomProperties(businessProp);
        }

        public List<string> GetInsightDeck()
        {
            Dictionary<int, string> data = (Dictionary<int, string>) _client.CurrentRoom.CustomProperties[INSIGHT_DECK_KEY];

            if (data == null)
            {
                return null;
            }

            return Utils.DictionaryToList(data);
        }

        public void SaveInsightDeck(List<string> data)
        {
            ExitGames.Client.Photon.Hashtable insightProp = new ExitGames.Client.Photon.Hashtable();
            insightProp.Add(INSIGHT_DECK_KEY, Utils.ListToDictionary(data));
            _client.CurrentRoom.SetCustomProperties(insightProp);
        }

        public List<string> GetChallengeDeck()
        {
            Dictionary<int, string> data = (Dictionary<int, string>)_client.CurrentRoom.CustomProperties[CHALLENGE_DECK_KEY];

            if (data == null)
            {
                return null;
            }

            return Utils.DictionaryToList(data);
        }

        public void SaveChallengeDeck(List<string> data)
        {
            ExitGames.Client.Photon.Hashtable challengeProp = new ExitGames.Client.Photon.Hashtable();
            challengeProp.Add(CHALLENGE_DECK_KEY, Utils.ListToDictionary(data));
            _client.CurrentRoom.SetCustomProperties(challengeProp);
        }

        public void LocalPlayerRemoveOffer(int fromPlayerId)
        {
            ExitGames.Client.Photon.Hashtable offerProp = new ExitGames.Client.Photon.Hashtable();
            // Removes the offer from fromPlayerId to the local player by writing null under
            // "<local>of<from>".
            offerProp.Add(LocalPlayerId + PLAYER_OFFER_KEY + fromPlayerId, null);
            _client.CurrentRoom.SetCustomProperties(offerProp);
        }

        public void SendOffer(int fromPlayerId, int toPlayerId, string data)
        {
            // Offers to an actor who is not in the room are dropped without notice.
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(toPlayerId);
            
            if (p == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable offerProp = new ExitGames.Client.Photon.Hashtable();
            offerProp.Add(toPlayerId + PLAYER_OFFER_KEY + fromPlayerId, data);
            _client.CurrentRoom.SetCustomProperties(offerProp);
            // The offer is stored before the notification goes out, so the receiver can read it
            // when the event arrives.
            SendOfferNotification(toPlayerId, fromPlayerId);
        }

        public bool LocalPlayerSentOfferTo(int playerId)
        {
            // Checks the key "<to>of<local>"; any stored offer counts.
            if (_client.CurrentRoom.CustomProperties[playerId + PLAYER_OFFER_KEY + LocalPlayerId] != null)
            {
                return true;
            }

            return false;
        }

        public List<OfferOnline> LocalPlayerGetOffers()
        {
            List<OfferOnline> offers = new List<OfferOnline>();

            // Collects every offer addressed to the local player, one possible key per other
            // player, and deserializes each into an OfferOnline.
            foreach (ExitGames.Client.Photon.LoadBalancing.Player p in _client.CurrentRoom.Players.Values)
            {
                if (p.IsLocal)
                {
                    continue;
                }

                if (_client.CurrentRoom.CustomProperties[LocalPlayerId + PLAYER_OFFER_KEY + p.ID] != null)
                {
                    string data = (string)_client.CurrentRoom.CustomProperties[LocalPlayerId + PLAYER_OFFER_KEY + p.ID];
                    OfferOnline o = Utils.DeserializeClass<OfferOnline>(data);
                    offers.Add(o);
                }
            }

            return offers;
        }

        public void LocalPlayerClearOffers()
        {
            // Assigns null through the CustomProperties indexer rather than through
            // SetCustomProperties as ClearAllOffers does.
            foreach (ExitGames.Client.Photon.LoadBalancing.Player p in _client.CurrentRoom.Players.Values)
            {
                if (p.IsLocal)
                {
                    continue;
                }

                _client.CurrentRoom.CustomProperties[LocalPlayerId + PLAYER_OFFER_KEY + p.ID] = null;
            }
        }

        public void SetLocalPlayerAcceptedOfferList(string data)
        {
            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            p1.Add(PLAYER_ACCEPTED_OFFER_KEY, data);
            // Stored on the local player's properties.
            _client.LocalPlayer.SetCustomProperties(p1);
        }

        public string GetLocalPlayerAcceptedOfferList()
        {
            if (_client.LocalPlayer.CustomProperties[PLAYER_ACCEPTED_OFFER_KEY] != null)
            {
                return (string)_client.LocalPlayer.CustomProperties[PLAYER_ACCEPTED_OFFER_KEY];
            }

            return null;
        }

        public void SetPlayerAcceptedOfferList(int playerId,string data)
        {
            // Writes the list onto another player's properties, only when that actor is present.
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            p1.Add(PLAYER_ACCEPTED_OFFER_KEY, data);
            p.SetCustomProperties(p1);
        }

        public string GetPlayerAcceptedOfferList(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p != null)
            {
                if (p.CustomProperties[PLAYER_ACCEPTED_OFFER_KEY] != null)
                {
                    return (string)p.CustomProperties[PLAYER_ACCEPTED_OFFER_KEY];
                }
            }

            return null;
        }

        public void SetPlayerTalentBonus(int playerId, int value)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            // Bonus for another player, stored on the room as "<id>-ptbk" so the owner can collect
            // it through GetTalentBonus.
            p1.Add(playerId + "-" + PLAYER_TALENT_BONUS_KEY, value);
            _client.CurrentRoom.SetCustomProperties(p1);
        }

        /// <summary>
        /// Reads the local player's pending bonus and resets it to 0 in the same step, so each
        /// bonus is returned once. Example: a stored 3 returns 3 and the next call returns 0.
        /// </summary>
        public int GetTalentBonus()
        {
            if (_client.CurrentRoom.CustomProperties[_client.LocalPlayer.ID + "-" + PLAYER_TALENT_BONUS_KEY] != null)
            {
                int bonus = (int)_client.CurrentRoom.CustomProperties[_client.LocalPlayer.ID + "-" + PLAYER_TALENT_BONUS_KEY];
                ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
                p.Add(_client.LocalPlayer.ID + "-" + PLAYER_TALENT_BONUS_KEY, 0);
                _client.CurrentRoom.SetCustomProperties(p);
                return bonus;
            }

            return 0;
        }

        public void SetPlayerXpBonus(int playerId, int value)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            p1.Add(playerId + "-" + PLAYER_XP_BONUS_KEY, value);
            _client.CurrentRoom.SetCustomProperties(p1);
        }

        /// <summary>
        /// Same read-and-reset rule as GetTalentBonus for the XP bonus key "&lt;id&gt;-pebk".
        /// </summary>
        public int GetXpBonus()
        {
            if (_client.CurrentRoom.CustomProperties[_client.LocalPlayer.ID + "-" + PLAYER_XP_BONUS_KEY] != null)
            {
                int bonus = (int)_client.CurrentRoom.CustomProperties[_client.LocalPlayer.ID + "-" + PLAYER_XP_BONUS_KEY];
                ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
                p.Add(_client.LocalPlayer.ID + "-" + PLAYER_XP_BONUS_KEY, 0);
                _client.CurrentRoom.SetCustomProperties(p);
                return bonus;
            }

            return 0;
        }

        public void SetCompletedBusinessCard(int playerId, string cardId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p == null)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            // Key is "<id>-pbc", with the ID first, which differs from "pbc<id>" used for the
            // player's current card.
            p1.Add(playerId + "-" + PLAYER_BUSINESS_CARD_KEY, cardId);
            _client.CurrentRoom.SetCustomProperties(p1);
        }

        public string GetCompletedBusinessCard()
        {
            if (_client.CurrentRoom.CustomProperties[_client.LocalPlayer.ID + "-" + PLAYER_BUSINESS_CARD_KEY] != null)
            {
                string cardId = (string)_client.CurrentRoom.CustomProperties[_client.LocalPlayer.ID + "-" + PLAYER_BUSINESS_CARD_KEY];
                return cardId;
            }

            return null;
        }

        public void ClearSimulatedCard()
        {
            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            // Writing null removes the local "<id>-pbc" key from the room.
            p.Add(_client.LocalPlayer.ID + "-" + PLAYER_BUSINESS_CARD_KEY, null);
            _client.CurrentRoom.SetCustomProperties(p);
        }

        public void SetLocalPlayerEnders(string data)
        {
            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            // Stored on the local player's properties; GetPlayerEnders reads it from any player.
            p1.Add(PLAYER_ENDERS_KEY, data);
            _client.LocalPlayer.SetCustomProperties(p1);
        }

        public string GetLocalPlayerEnders()
        {
            if (_client.LocalPlayer.CustomProperties[PLAYER_ENDERS_KEY] != null)
            {
                return (string)_client.LocalPlayer.CustomProperties[PLAYER_ENDERS_KEY];
            }

            return null;
        }

        public string GetPlayerEnders(ExitGames.Client.Photon.LoadBalancing.Player p)
        {
            // p must not be null; the int overload passes FindPlayer's result unchecked.
            if (p.CustomProperties[PLAYER_ENDERS_KEY] != null)
            {
                return (string)p.CustomProperties[PLAYER_ENDERS_KEY];
            }

            return null;
        }

        public string GetPlayerEnders(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);
            return GetPlayerEnders(p);
        }

        public void SetLocalPlayerStarter(string data)
        {
            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            p1.Add(PLAYER_STARTER_KEY, data);
            _client.LocalPlayer.SetCustomProperties(p1);
        }

        public void SetPlayerStarterSimulated(int playerId)
        {
            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            // Stores 1 under "starterSimulated" plus the actor ID; the getter compares with 1.
            p1.Add("starterSimulated" + playerId, 1);
            _client.CurrentRoom.SetCustomProperties(p1);
        }

        public bool GetPlayerStarterSimulated(int playerId)
        {
            if (_client.CurrentRoom.CustomProperties["starterSimulated" + playerId] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties["starterSimulated" + playerId] == 1;
            }

            return false;
        }

        public string GetLocalPlayerStarter()
        {
            if (_client.LocalPlayer.CustomProperties[PLAYER_STARTER_KEY] != null)
            {
                return (string)_client.LocalPlayer.CustomProperties[PLAYER_STARTER_KEY];
            }

            return null;
        }

        public string GetPlayerStarter(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);
            return GetPlayerStarter(p);
        }

        /// <summary>
        /// Null for a missing player or one without starter data.
        /// </summary>
        public string GetPlayerStarter(ExitGames.Client.Photon.LoadBalancing.Player p)
        {
            if (p != null)
            {
                if (p.CustomProperties[PLAYER_STARTER_KEY] != null)
                {
                    return (string)p.CustomProperties[PLAYER_STARTER_KEY];
                }
            }

            return null;
        }

        public bool IsLocalPlayerTurn()
        {
            int turn = GetTurn();
            // Needs TURN_KEY set, since -1 would be an invalid list index.
            return PlayersListInRoom()[turn].ID == LocalPlayerId;
        }

        public int GetPlayerOrder(int playerID)
        {
            List<ExitGames.Client.Photon.LoadBalancing.Player> l = PlayersListInRoom();

            // Gives a 1-based position in the ID-sorted list, or -1 when absent. Example: actors
            // [1, 3, 4] and ID 3 give 2.
            for (int i = 0; i < l.Count; i++)
            {
                if (l[i].ID == playerID)
                {
                    return i + 1;
                }
            }

            return -1;
        }

        public void SetSustainableTerritories(int playerId, int val)
        {
            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            // Key is "<id>-pstk"; the count feeds the multiplier in GetPlayerTotalPoints.
            p.Add(playerId + "-" + PLAYER_SUSTAINABLE_TERRITORIES_KEY, val);
            _client.CurrentRoom.SetCustomProperties(p);
        }

        public int GetSustainableTerritories(int playerId)
        {
            if (_client.CurrentRoom.CustomProperties[playerId + "-" + PLAYER_SUSTAINABLE_TERRITORIES_KEY] != null)
            {
                return (int)_client.CurrentRoom.CustomProperties[playerId + "-" + PLAYER_SUSTAINABLE_TERRITORIES_KEY];
            }

            return 0;
        }

        public void SendChatMessage(string message)
        {
            // Chat messages are sent only to the online player with the lowest actor ID, as event
            // 119; when the local player is that player, nothing is sent.
            int lowestId = GetLowestId();

            if (lowestId == LocalPlayerId)
            {
                return;
            }

            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            p.Add("message", message);
            _client.loadBalancingPeer.OpRaiseEvent(119, p, true,
                new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache, TargetActors = new int[] { lowestId } });
        }

        public string GetGameChat()
        {
            if (_client.CurrentRoom.CustomProperties[CHAT_KEY] == null)
            {
                return null;
            }

            return (string)_client.CurrentRoom.CustomProperties[CHAT_KEY];
        }

        public void SetGameChat(string chatData)
        {
            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            p.Add(CHAT_KEY, chatData);
            // Stores the full chat text on the room, then raises event 118 so other clients reload
            // it.
            _client.CurrentRoom.SetCustomProperties(p);
            SendLoadChatMessage();
        }

        public void SendLoadChatMessage()
        {
            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            // Empty payload, reliable and not cached.
            _client.loadBalancingPeer.OpRaiseEvent(118, p, true,
                new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });
        }

        public void SendLoadLogMessage()
        {
            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            _client.loadBalancingPeer.OpRaiseEvent(108, p, true,
                new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });
        }

        public void SetGameLog(string textLog)
        {
            ExitGames.Client.Photon.Hashtable logProp = new ExitGames.Client.Photon.Hashtable();
            logProp.Add(LOG_KEY, textLog);
            // Stores the full log on the room, then raises event 108 so other clients reload it.
            _client.CurrentRoom.SetCustomProperties(logProp);
            SendLoadLogMessage();
        }

        public string GetGameLog()
        {
            if (_client.CurrentRoom.CustomProperties[LOG_KEY] == null)
            {
                return null;
            }

            return (string)_client.CurrentRoom.CustomProperties[LOG_KEY];
        }

        public void SetPlayerLog(int playerId, string textLog)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if(p == null)
            {
                return;
            }

            // Stored on the player's own properties under the same LOG_KEY that the room log uses;
            // GetPlayerLog reads it back.
            ExitGames.Client.Photon.Hashtable p1 = new ExitGames.Client.Photon.Hashtable();
            p1.Add(LOG_KEY, textLog);
            p.SetCustomProperties(p1);
        }

        public void SendOpenEndGameScreen()
        {
            _client.loadBalancingPeer.OpRaiseEvent(109, new ExitGames.Client.Photon.Hashtable(), true,
              new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });
        }

        public void SendCompleteBusinessMessage(int toPlayerId)
        {
            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            // The target actor travels in the payload under "tid" instead of in TargetActors, so
            // event 105 reaches every player.
            p.Add("tid", toPlayerId);
            _client.loadBalancingPeer.OpRaiseEvent(105, p, true,
                new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });
        }

        public void SendOfflineCompleteBusinessMessage(int toPlayerId, LogData message, bool cache)
        {
            string data = Utils.SerializeClass(message);

            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            p.Add("tid", toPlayerId);
            p.Add("message", data);

            // Event 106 is added to the room cache only when cache is true, so players who return
            // later receive it then.
            ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions o = new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions();

            if (cache)
            {
                o.CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.AddToRoomCache;
            }
            else
            {
                o.CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache;
            }

            _client.loadBalancingPeer.OpRaiseEvent(106, p, true, o);
        }

        public void SendLoadTerritoryMessage(List<string> territoriesId)
        {
            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            // The territory ID list is serialized to a string under LOAD_TERRITORY_KEY and sent as
            // event 103.
            p.Add(LOAD_TERRITORY_KEY, Utils.SerializeClass(territoriesId));

            _client.loadBalancingPeer.OpRaiseEvent(103, p, true,
                new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });
        }

        public void SendLoadTalentMessage()
        {
            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();

            ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions o = new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions();
            o.CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache;

            // Targets are sized from MaxPlayers minus one and filled from the other players sorted
            // by ID.
            int[] ids = new int[_client.CurrentRoom.MaxPlayers - 1];

            List<ExitGames.Client.Photon.LoadBalancing.Player> players = new List<ExitGames.Client.Photon.LoadBalancing.Player>(PlayersListInRoom());

            // Removing from the list inside foreach works here only because the loop breaks
            // straight after the removal, before the enumerator moves on.
            foreach(ExitGames.Client.Photon.LoadBalancing.Player player in players)
            {
                if(player.IsLocal)
                {
                    players.Remove(player);
                    break;
                }
            }

            for (int i = 0; i < players.Count; i++)
            {
                ids[i] = players[i].ID;
            }

            o.TargetActors = ids;

            _client.loadBalancingPeer.OpRaiseEvent(107, p, true,
                o);
        }

        public void SendOfferNotification(int toPlayerId, int fromPlayerID)
        {
            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            // Event 104 carries the receiver under "tid" and the sender under "fpi"; an inactive
            // receiver also gets a push with code 1 through their stored Facebook ID.
            p.Add("tid", toPlayerId);
            p.Add("fpi", fromPlayerID);
            _client.loadBalancingPeer.OpRaiseEvent(104, p, true,
                new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });
            if (!IsPlayerOnline(toPlayerId))
            {
                StartCoroutine(SendPushToPlayersWithCode(GetPlayerFacebookId(toPlayerId), 1));
            }
        }

        private IEnumerator SendOfferPush(string toPlayersId)
        {
            string url = SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode
                ? "https://api-dev.example/game-data/index.php/server/createmessagebycode/"
                : "https://api.example/game-data/index.php/server/createmessagebycode/";

            WWWForm form = new WWWForm();
            form.AddField("fbids", toPlayersId);
            form.AddField("code", "1");

            Dictionary<string, string> headers = form.headers;
            headers.Add("Token", AccessToken.CurrentAccessToken.TokenString);

            WWW w = new WWW(url, form.data, headers);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                // A failed request is started again after one second. The same applies to the
                // other push senders.
                yield return new WaitForSeconds(1f);
                StartCoroutine(SendOfferPush(toPlayersId));
            }
        }

        public void SendCompletedBusinessNotificationToPartners(List<int> partnersId)
        {
            string ids = string.Empty;

            // Builds a comma-separated list of Facebook IDs of partners who are offline; online
            // partners are left out. Example: partners 2 (online), 5 and 7 give the IDs of 5 and 7
            // joined by a comma.
            foreach(int id in partnersId)
            {
                if(IsPlayerOnline(id))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(ids))
                {
                    ids += ",";
                }

                ids += string.Empty + GetPlayerFacebookId(id);
            }

            // No request is made when every partner is online.
            if (string.IsNullOrEmpty(ids))
            {
                return;
            }

            StartCoroutine(SendCompletedBusinessPush(ids));
        }

        private IEnumerator SendCompletedBusinessPush(string toPlayersId)
        {
            string url = SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode
                ? "https://api-dev.example/game-data/index.php/server/createmessagebycode/"
                : "https://api.example/game-data/index.php/server/createmessagebycode/";

            // Builds a fresh header dictionary holding only the token, unlike the other push
            // senders, which add the token to the form's headers.
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Token", AccessToken.CurrentAccessToken.TokenString);

            WWWForm form = new WWWForm();
            form.AddField("fbids", toPlayersId);
            form.AddField("code", "2");

            WWW w = new WWW(url, form.data, headers);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                yield return new WaitForSeconds(1f);
                StartCoroutine(SendCompletedBusinessPush(toPlayersId));
            }
        }

        public void SendEndGameNotification()
        {
            string ids = string.Empty;

            // Collects the Facebook IDs of every inactive player in the room for the end-of-game
            // push with code 3.
            foreach (ExitGames.Client.Photon.LoadBalancing.Player p in _client.CurrentRoom.Players.Values)
            {
                if (IsPlayerOnline(p.ID))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(ids))
                {
                    ids += ",";
                }

                ids += string.Empty + GetPlayerFacebookId(p.ID);
            }

            if (string.IsNullOrEmpty(ids))
            {
                return;
            }

            StartCoroutine(SendEndGamePush(ids));
        }

        private IEnumerator SendEndGamePush(string toPlayersId)
        {
            string url = SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode
                ? "https://api-dev.example/game-data/index.php/server/createmessagebycode/"
                : "https://api.example/game-data/index.php/server/createmessagebycode/";

            WWWForm form = new WWWForm();
            form.AddField("fbids", toPlayersId);
            form.AddField("code", "3");
            // Also sends the room name so the push can point to this game.
            form.AddField("room_name", CurrentRoomName);

            Dictionary<string, string> headers = form.headers;
            headers.Add("Token", AccessToken.CurrentAccessToken.TokenString);

            WWW w = new WWW(url, form.data, headers);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                yield return new WaitForSeconds(1f);
                StartCoroutine(SendEndGamePush(toPlayersId));
            }
        }

        public void SetPause(bool pause)
        {
            // The turn holder may always change the pause; otherwise the lowest online player may
            // do so when the turn holder is offline. Any other player's call does nothing.
            if(IsLocalPlayerTurn())
            {
                ExitGames.Client.Photon.Hashtable gameProp = new ExitGames.Client.Photon.Hashtable();
                gameProp.Add(GAME_PAUSED_KEY, pause);
                _client.CurrentRoom.SetCustomProperties(gameProp);
                // Event 115 is raised after the flag is stored, so receivers can read
                // GAME_PAUSED_KEY.
                _client.loadBalancingPeer.OpRaiseEvent(115, new ExitGames.Client.Photon.Hashtable(), true,
                    new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });
            }
            else if(!IsPlayerOnline(PlayerPlayingTurnId()) && IsLocalPlayerLowestId())
            {
                ExitGames.Client.Photon.Hashtable gameProp = new ExitGames.Client.Photon.Hashtable();
                gameProp.Add(GAME_PAUSED_KEY, pause);
                _client.CurrentRoom.SetCustomProperties(gameProp);
                _client.loadBalancingPeer.OpRaiseEvent(115, new ExitGames.Client.Photon.Hashtable(), true,
                    new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });
            }
        }

        public bool GetPause()
        {
            if (_client.CurrentRoom.CustomProperties[GAME_PAUSED_KEY] != null)
            {
                return (bool)_client.CurrentRoom.CustomProperties[GAME_PAUSED_KEY];
            }

            return false;
        }

        /// <summary>
        /// General push sender used by SendPushToFacebookIDWithCode and SendOfferNotification, with
        /// the code and the current room name in the form.
        /// </summary>
        private IEnumerator SendPushToPlayersWithCode(string toPlayersId, int code)
        {
            string url = SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode
                ? "https://api-dev.example/game-data/index.php/server/createmessagebycode/"
                : "https://api.example/game-data/index.php/server/createmessagebycode/";

            WWWForm form = new WWWForm();
            form.AddField("fbids", toPlayersId);
            form.AddField("code", code.ToString());
            form.AddField("room_name", CurrentRoomName);

            Dictionary<string, string> headers = form.headers;
            headers.Add("Token", AccessToken.CurrentAccessToken.TokenString);

            WWW w = new WWW(url, form.data, headers);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                yield return new WaitForSeconds(1f);
                StartCoroutine(SendPushToPlayersWithCode(toPlayersId, code));
            }
        }

        public void ResetPlayersCompletedBusinessThisTurn()
        {
            // Sends one property update per player, all set to false; NextTurn calls this before
            // moving the turn.
            foreach (ExitGames.Client.Photon.LoadBalancing.Player playerInRoom in PlayersListInRoom())
            {
                ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
                prop.Add(playerInRoom.ID + "-" + PLAYER_COMPLETED_BUSINESS_THIS_TURN, false);
                _client.CurrentRoom.SetCustomProperties(prop);
            }
        }

        public void SetPlayerCompletedBusinessThisTurn(ExitGames.Client.Photon.LoadBalancing.Player player)
        {
            ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
            // Key is "<id>-pcbtt"; the flag stays true until the next NextTurn resets it.
            prop.Add(player.ID + "-" + PLAYER_COMPLETED_BUSINESS_THIS_TURN, true);
            _client.CurrentRoom.SetCustomProperties(prop);
        }

        public bool GetPlayerCompletedBusinessThisTurn(ExitGames.Client.Photon.LoadBalancing.Player player)
        {
            // False when the key is missing.
            if (_client.CurrentRoom.CustomProperties[player.ID + "-" + PLAYER_COMPLETED_BUSINESS_THIS_TURN] != null)
            {
                return (bool)_client.CurrentRoom.CustomProperties[player.ID + "-" + PLAYER_COMPLETED_BUSINESS_THIS_TURN];
            }

            return false;
        }

        public void SetPlayerCompletedBusinessThisTurn(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player player = FindPlayer(playerId);

            // Does nothing for an actor not in the room.
            if (player != null)
            {
                SetPlayerCompletedBusinessThisTurn(player);
            }
        }

        public string GetPlayerLog(int playerId)
        {
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(playerId);

            if (p == null)
            {
                return null;
            }

            // Null when the player has no log of their own.
            if (p.CustomProperties[LOG_KEY] == null)
            {
                return null;
            }

            return (string)p.CustomProperties[LOG_KEY];
        }

        public void PostHideOfferButonNotification()
        {
            // Event 116 with an empty payload, reliable and not cached.
            _client.loadBalancingPeer.OpRaiseEvent(116, new ExitGames.Client.Photon.Hashtable(), true,
                new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache });
        }

        public void PostBusinessDiceValue(List<int> partnersId, List<int> partnersTalents, LogData notification)
        {
            // Partner IDs, their talents and the notification are each serialized to strings, and
            // the sender's actor ID is added as "fpid".
            string ids = Utils.SerializeClass(partnersId);
            string talent = Utils.SerializeClass(partnersTalents);
            string notificationString = Utils.SerializeClass(notification);
            ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
            prop.Add(NOTIFICATIONS_KEY, notificationString);
            prop.Add(NOTIFICATIONS_KEY + "_ids", ids);
            prop.Add(NOTIFICATIONS_KEY + "_talents", talent);
            prop.Add("fpid", LocalPlayer.ID);
            // Event 120 is added to the room cache, so players who return later still receive it.
            _client.loadBalancingPeer.OpRaiseEvent(120, prop, true, new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.AddToRoomCache});
        }

        public void PostBroadcastNotification(LogData notification)
        {
            string data = Utils.SerializeClass(notification);
            ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
            prop.Add(NOTIFICATIONS_KEY, data);
            // A target of -1 under "tpid" marks the notification as meant for everyone; it is sent
            // as event 101 and cached in the room.
            prop.Add("tpid", -1);
            _client.loadBalancingPeer.OpRaiseEvent(101, prop, true, new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.AddToRoomCache });
        }

        public void PostNotification(int toPlayerId, LogData notification, bool cache = true)
        {
            // A notification to oneself is dropped.
            if (toPlayerId == LocalPlayerId)
            {
                return;
            }

            string data = Utils.SerializeClass(notification);
            ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
            prop.Add(NOTIFICATIONS_KEY, data);
            prop.Add("tpid", toPlayerId);

            ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions o = new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions();

            if (cache)
            {
                o.CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.AddToRoomCache;
            }
            else
            {
                o.CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache;
            }

            _client.loadBalancingPeer.OpRaiseEvent(101, prop, true, o);
        }

        public void PostAcceptedOfferNotification(int toPlayerId, LogData notification)
        {
            if (toPlayerId == LocalPlayerId)
            {
                return;
            }

            string data = Utils.SerializeClass(notification);
            ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
            prop.Add(NOTIFICATIONS_KEY, data);
            prop.Add("fpid", LocalPlayerId);
            prop.Add("tpid", toPlayerId);
            // Event 113 carries the notification with sender "fpid" and receiver "tpid", reliable
            // and not cached.
            _client.loadBalancingPeer.OpRaiseEvent(113, prop, true,
                new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache});
        }

        public void PostRejectedOfferNotification(int toPlayerId, LogData notification)
        {
            if (toPlayerId == LocalPlayerId)
            {
                return;
            }

            string data = Utils.SerializeClass(notification);
            ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
            prop.Add(NOTIFICATIONS_KEY, data);
            prop.Add("fpid", LocalPlayerId);
            prop.Add("tpid", toPlayerId);
            // Event 114 has the same payload as the accepted offer event.
            _client.loadBalancingPeer.OpRaiseEvent(114, prop, true,
                new ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.DoNotCache});
        }

        public bool IsPrivateRoom()
        {
            // A missing ROOM_TYPE gives null, which makes the result false.
            string roomType = (string)_client.CurrentRoom.CustomProperties[ROOM_TYPE];

            return roomType == "Private";
        }

        /// <summary>
        /// Writes the summary of the room and of the player whose turn it is, so lobby lists can
        /// show it; it needs TURN_KEY set and that player present.
        /// </summary>
        private void SaveGameInfo()
        {
            ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
            prop.Add(ROUND_KEY, GetRound());
            prop.Add(MAX_ROUND_KEY, GetMaxRound());
            prop.Add(PLAYERS_IN_ROOM_KEY, _client.CurrentRoom.Players.Count);
            prop.Add(MAX_PLAYERS_KEY, _client.CurrentRoom.MaxPlayers);

            // The current turn's player is found through the ID-sorted list, then their name,
            // Facebook ID, avatar and talent are copied.
            ExitGames.Client.Photon.LoadBalancing.Player p = FindPlayer(PlayerPlayingTurnId());
            prop.Add(PLAYING_PLAYER_NAME_KEY, p.Name);
            prop.Add(PLAYING_PLAYER_FACEBOOK_ID_KEY, GetPlayerFacebookId(p));
            prop.Add(PLAYING_AVATAR_ID_KEY, GetPlayerAvatarId(p.ID));
            prop.Add(PLAYING_PLAYER_TALENT_KEY, GetPlayerTalent(p.ID));

            _client.CurrentRoom.SetCustomProperties(prop);
        }

        /// <summary>
        /// Score: completed business and completed challenges are worth 100 each, talent is added,
        /// then each sustainable territory adds 10% of that sum. Example: 2 businesses, 1
        /// challenge, talent 30 and 2 territories give 330 + 66 = 396.
        /// </summary>
        public int GetPlayerTotalPoints(ExitGames.Client.Photon.LoadBalancing.Player player)
        {
            int talentPoints = GetPlayerTalent(player.ID);
            int sustainableTerritoryPoints = GetSustainableTerritories(player.ID);

            int completedBusinessPoints = 0;
            int challengeBusinessPoints = 0;

            string completedBusiness = GetPlayerCompletedBusinessList(player.ID);
            // An empty or missing list counts as zero.
            if(!string.IsNullOrEmpty(completedBusiness))
            {
                List<string> cardData = Utils.DeserializeClass<List<string>>(completedBusiness);
                completedBusinessPoints = cardData.Count;
            }

            string completedChallenge = GetPlayerCompletedChallengeList(player.ID);
            if (!string.IsNullOrEmpty(completedChallenge))
            {
                List<string> cardData = Utils.DeserializeClass<List<string>>(completedChallenge);
                challengeBusinessPoints = cardData.Count;
            }
            float sum = (completedBusinessPoints * 100) + talentPoints + (challengeBusinessPoints * 100);

            float sus = sustainableTerritoryPoints * 0.1f * sum;

            // Rounded to the nearest int through Unity's Mathf.RoundToInt.
            return Mathf.RoundToInt(sum + sus);
        }

        void OnApplicationQuit()
        {
            // Leaves the room as inactive and disconnects, so the player can rejoin on next
            // launch.
            Disconnect();
        }
    }
}
