/*
 * Lets a player logged in to Facebook pick other players from a server list, filter them by name,
 * and send them invites that create a multiplayer room. OnEnable clears the grid and requests all
 * users, and FillPlayerList builds one AnotherPlayer entry per record, indexing each by its
 * lower-cased name for the search filter in Update. AddQuantity and RemoveQuantity keep idsToCall
 * and the on-screen counter in step as entries are toggled. Confirming runs SendInvites, which
 * asks the backend to create the game; CreateRoomWithAnotherPlayersCallback then creates the
 * Photon turn-based room and sends the invites, and CreateRoomCallbackWithFriends creates the room
 * again under the same name once the client reaches the lobby. OnDisable resets all selection
 * state through ClearScreen.
 */
namespace ProjectParadise
{
    using System.Collections;
    using System.Collections.Generic;
    using Facebook.Unity;
    using UnityEngine;
    using UnityEngine.UI;
    using SimpleJSON;

    /// <summary>
    /// Invite other players screen.
    /// </summary>
    public class InviteOtherPlayersScreen : Screen
    {
        /// <summary>
        /// Typed text is both the search filter and, after OnEnable, a localized prompt.
        /// </summary>
        [SerializeField] private InputField searchBox;
        /// <summary>
        /// Shows the value of quantity, the number of selections made.
        /// </summary>
        [SerializeField] private Text quantityPlayers;
        /// <summary>
        /// Turned on by CreateGame once the backend accepts the invites.
        /// </summary>
        [SerializeField] private GameObject loading;
        /// <summary>
        /// Instantiated once per player record. It must carry an AnotherPlayer component, because
        /// FillPlayerList reads that component straight after instantiating.
        /// </summary>
        [SerializeField] private GameObject playerPrefab;
        /// <summary>
        /// Parent of every player entry. OnEnable and ClearScreen destroy its children.
        /// </summary>
        [SerializeField] private GameObject playersGrid;
        /// <summary>
        /// Loading globe. Update spins it while it is active, and FillPlayerList hides it once the
        /// list arrives.
        /// </summary>
        [SerializeField] private GameObject world;
        /// <summary>
        /// Only its Button's interactable flag is used. AddQuantity, RemoveQuantity and Update
        /// switch it.
        /// </summary>
        [SerializeField] private GameObject confirm;

        /// <summary>
        /// The friends dictionary.
        /// </summary>
        private Dictionary<AnotherPlayer, string> friendsDictionary = new Dictionary<AnotherPlayer, string>();

        /// <summary>
        /// The ids to call.
        /// </summary>
        private List<string> idsToCall = new List<string>();

        /// <summary>
        /// The ids to be invited.
        /// </summary>
        private string idsToBeInvited;

        /// <summary>
        /// The name of the room to be created
        /// </summary>
        private string newRoomName;

        /// <summary>
        /// The comparation string.
        /// </summary>
        private string comparationString = string.Empty;

        /// <summary>
        /// For how much time the screen will listen to create room callback
        /// </summary>
        private float createRoomTime;

        /// <summary>
        /// The amount of time to wait for the create room callback.
        /// </summary>
        private int createRoomTimeout = 10;

        /// <summary>
        /// The quantity.
        /// </summary>
        private int quantity;

        /// <summary>
        /// Show instructions from the mentor
        /// </summary>
        public void ShowMentorTip()
        {
            // Shows the mentor help tip for the room-creation step, with its text loaded from
            // LanguageManager by section and key.
            SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("GameTip", "CreateRoom", "Step5"), 20, MentorType.HELP);
        }

        /// <summary>
        /// Raises the enable event.
        /// </summary>
        private void OnEnable()
        {
            // Without a Facebook login nothing here runs, so the grid is neither cleared nor
            // reloaded.
            if (FB.IsLoggedIn)
            {
                // Destroy only takes effect at the end of the frame, so childCount stays fixed
                // while this loop indexes through the children.
                for (int i = 0; i < this.playersGrid.transform.childCount; i++)
                {
                    Destroy(this.playersGrid.transform.GetChild(i).gameObject);
                }

                // Writes a prompt into the box's text itself, choosing it from the device
                // language. Languages other than the three listed get the generic English wording.
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.English:
                        searchBox.text = "Look for players";
                        break;
                    case SystemLanguage.Portuguese:
                        searchBox.text = "Procure por jogadores";
                        break;
                    case SystemLanguage.Spanish:
                        searchBox.text = "Busca a jugadores";
                        break;
                    default:
                        searchBox.text = "Search for players";
                        break;
                }

                // Starts the spinning globe, which stays visible until FillPlayerList succeeds.
                this.world.SetActive(true);

                //Load your friend's list from server
                NetworkConnection.Instance.GetAllUsers(this.FillPlayerList);

                // Resets the selection counter for the new list. idsToCall was already emptied by
                // ClearScreen when the screen was last disabled.
                this.quantity = 0;
                this.quantityPlayers.text = this.quantity.ToString();
            }
        }

        /// <summary>
        /// Runs once per frame. It spins the globe, reapplies the name filter only when the search
        /// text has changed, and keeps the confirm button enabled in public mode.
        /// </summary>
        private void Update()
        {
            if (this.world.activeSelf)
            {
                // Turns the globe -100 degrees per second around z, scaled by frame time. At 50
                // fps, for example, each frame turns it 2 degrees.
                this.world.transform.Rotate(new Vector3(0, 0, -100) * Time.deltaTime);
            }

            // comparationString holds the text seen on the previous pass, so the dictionary is
            // walked once per edit instead of every frame.
            if (this.comparationString != this.searchBox.text)
            {
                // Filtering only happens while the box is active, focused and not empty.
                if (this.searchBox.gameObject.activeSelf && this.searchBox.isFocused 
                    && this.searchBox.text != string.Empty)
                {
                    foreach(KeyValuePair<AnotherPlayer, string> kvp in this.friendsDictionary)
                    {
                        // Stored names are already lower-case, so lower-casing the typed text
                        // gives a case-insensitive substring match. Typing "AB", for example,
                        // keeps an entry whose stored name is "cabin" and hides one stored as
                        // "dock".
                        if (!kvp.Value.Contains(this.searchBox.text.ToLower()))
                        {
                            kvp.Key.gameObject.SetActive(false);
                        }
                        else
                        {
                            // Only hidden entries are switched back on, so matches that are
                            // already visible are left alone.
                            if (!kvp.Key.gameObject.activeSelf)
                            {
                                kvp.Key.gameObject.SetActive(true);
                            }
                        }
                    }
                }
                else if (this.searchBox.text == string.Empty)
                {
                    foreach (KeyValuePair<AnotherPlayer, string> kvp in this.friendsDictionary)
                    {
                        if (!kvp.Key.gameObject.activeSelf)
                        {
                            kvp.Key.gameObject.SetActive(true);
                        }
                    }
                }

                // Records the current text so the next frame sees no change until the user edits
                // it again.
                this.comparationString = this.searchBox.text;
            }

            // In public mode the button is re-enabled every frame, so RemoveQuantity's disable at
            // zero lasts only when CreatePrivateMatch is true.
            if (!SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch)
            {
                this.confirm.GetComponent<Button>().interactable = true;
            }
        }

        /// <summary>
        /// Clears the screen.
        /// </summary>
        private void ClearScreen()
        {
            for (int i = 0; i < this.playersGrid.transform.childCount; i++)
            {
                // The same deferred Destroy as in OnEnable keeps the child index valid while
                // looping.
                Destroy(this.playersGrid.transform.GetChild(i).gameObject);
                this.friendsDictionary.Clear();
            }

            // Resetting the text and comparationString together means the next Update sees no
            // change and skips the filter.
            this.searchBox.text = string.Empty;
            this.comparationString = string.Empty;
            this.quantity = 0;
            this.quantityPlayers.text = this.quantity.ToString();
            // Drops every selected id and the joined invite string, so a later SendInvites starts
            // from an empty selection.
            this.idsToCall.Clear();
            this.idsToBeInvited = string.Empty;
        }

        /// <summary>
        /// Raises the disable event.
        /// </summary>
        private void OnDisable()
        {
            // Leaving the screen discards the entries and all selections.
            this.ClearScreen();
        }

        /// <summary>
        /// A method to adding players to the count
        /// </summary>
        /// <param name='id'>
        /// The friend id to check.
        /// </param>
        public void AddQuantity(string id)
        {
            // An id is stored at most once, however many times it is added.
            if (!this.idsToCall.Contains(id))
            {
                this.idsToCall.Add(id);
            }

            // Rises on every call, even when the id was already listed. Two AddQuantity("x") calls
            // give quantity 2 but only one id, so the counter tracks calls rather than
            // idsToCall.Count.
            this.quantity++;

            // One selection is enough to allow confirming.
            this.confirm.GetComponent<Button>().interactable = true;
            this.quantityPlayers.text = this.quantity.ToString();
        }

        /// <summary>
        /// A method to remove players from the count
        /// </summary>
        /// <param name='id'>
        /// The friend id to check.
        /// </param>
        public void RemoveQuantity(string id)
        {
            // Removing an id that is not listed leaves idsToCall unchanged.
            if (this.idsToCall.Contains(id))
            {
                this.idsToCall.Remove(id);
            }

            // Falls on every call and has no lower bound.
            this.quantity--;

            // The button is disabled only when the count lands exactly on zero, and Update turns
            // it back on in public mode.
            if (this.quantity == 0)
            {
                this.confirm.GetComponent<Button>().interactable = false;
            }

            this.quantityPlayers.text = quantity.ToString();
        }

        /// <summary>
        /// Fills the player list.
        /// </summary>
        /// <param name="data">A JSON string with the players information</param>
        private void FillPlayerList(string data)
        {
            // The backend reply is expected to carry result.code, with 0 meaning success, and
            // result.data as an array of player records.
            JSONNode playerData = JSON.Parse(data);

            if (playerData["result"]["code"].AsInt == 0)
            {
                Debug.Log("filling players list...");
                // The globe is hidden only on success. On an error code it keeps spinning and only
                // a log line is written.
                this.world.SetActive(false);

                // Creates one entry for each element of result.data, in server order.
                for (int i = 0; i < playerData["result"]["data"].Count; i++)
                {
                    GameObject instance = Instantiate(this.playerPrefab);
                    // SetParent keeps the world transform by default, so the local scale is reset
                    // to 1 afterwards to match the grid's layout.
                    instance.transform.SetParent(this.playersGrid.transform);
                    instance.transform.localScale = new Vector3(1, 1, 1);

                    AnotherPlayer info = instance.GetComponent<AnotherPlayer>();
                    // Each record supplies the name, picture and fbid fields.
                    info.Setup(playerData["result"]["data"][i]["name"], 
                        playerData["result"]["data"][i]["picture"],
                        playerData["result"]["data"][i]["fbid"]);

                    // Keyed by the entry component, with the lower-cased name read back after
                    // Setup. Update's search filter matches against this value.
                    this.friendsDictionary.Add(info, info.MyName.ToLower());
                }
            }
            else
            {
                // Logs the non-zero code and leaves the grid empty.
                Debug.Log("fill players error: " + playerData["result"]["code"].AsInt);
            }
        }

        /// <summary>
        /// Asks the user to confirm before sending the invites
        /// </summary>
         public void BorinPopUp()
        {
            // Confirmation popup: OK runs SendInvites, and the No choice calls
            // IamReallyDumbAndIdontWantToPlay, whose body is empty, so no invite is sent.
            SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty,
                LanguageManager.LoadText("InitialScreen","LetsStart"),
                   this.SendInvites,
                   "OK",
                   this.IamReallyDumbAndIdontWantToPlay,
                   LanguageManager.LoadText("General", "No"),
                   PopupType.Generic);
        }
        
        /// <summary>
        /// Called when the user declines the confirmation popup.
        /// </summary>
        public void IamReallyDumbAndIdontWantToPlay(){
        }
        

        /// <summary>
        /// Send request to the selected friends in the screen
        /// </summary>
        public void SendInvites()
        {
            // Rebuilt on every call from the current idsToCall.
            this.idsToBeInvited = string.Empty;
            for (int i = 0; i < this.idsToCall.Count; i++)
            {
                // Joins ids with a trailing comma. Ids "11" and "22", for example, give "11,22,".
                this.idsToBeInvited = this.idsToBeInvited + this.idsToCall[i] + ",";
            }

            string tempname = GameMultiplayerClient.Instance.Client.NewRoomName;
            // Room name is RoomName, "&", PlayerName, "-" and a zero-padded six-digit number.
            // RoomName "R", PlayerName "P" and a roll of 4217 give "R&P-004217". The same name is
            // reused by every later room-creation step.
            this.newRoomName = SingletonMonoBehaviour<PersistentData>.Instance.RoomName + "&" + 
                SingletonMonoBehaviour<PersistentData>.Instance.PlayerName + "-" + 
                Random.Range(0, 100000).ToString("D6");
            // Restarts the ten-second counter that UpdateCreateTime advances.
            this.createRoomTime = 0f;

            // The wait overlay stays up until one of the callbacks hides it.
            SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
            StartCoroutine(this.UpdateCreateTime());

            // Private match: the backend game is sized by the number of selected ids.
            if (SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch) //private
            {
                NetworkConnection.Instance.CreateGame(this.newRoomName,
                                                      Utils.GetGameMaxRounds(SingletonMonoBehaviour<PersistentData>.Instance.ChosenGameType),
                                                        this.idsToCall.Count,
                                                        this.CreateRoomWithAnotherPlayersCallback);
            }
            else if (!SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch) //public
            {
                // Public match with selections: sized by the selected ids, as in the private case.
                if (!string.IsNullOrEmpty(this.idsToBeInvited))
                {
                    NetworkConnection.Instance.CreateGame(this.newRoomName,
                                                          Utils.GetGameMaxRounds(SingletonMonoBehaviour<PersistentData>.Instance.ChosenGameType),
                                                            this.idsToCall.Count,
                                                            this.CreateRoomWithAnotherPlayersCallback);
                }
                else
                {
                    // Public match with nobody selected: sized by PersistentData.NumberOfPlayers
                    // instead.
                    NetworkConnection.Instance.CreateGame(this.newRoomName,
                                                          Utils.GetGameMaxRounds(SingletonMonoBehaviour<PersistentData>.Instance.ChosenGameType),
                                                            SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers,
                                                            this.CreateRoomWithAnotherPlayersCallback);
                }
            }
            else
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, 
                    LanguageManager.LoadText("Popup","NoFriendsInvited"),
                    "Ok", 
                    PopupType.Generic);
            }
        }

        /// <summary>
        /// This method is to update the timeout for creating the room
        /// </summary>
        /// <returns>nothing</returns>
        private IEnumerator UpdateCreateTime()
        {
            // Adds frame time until createRoomTime reaches createRoomTimeout, 10 seconds, unless
            // the StopAllCoroutines calls in CreateRoomWithAnotherPlayersCallback end it first.
            while (this.createRoomTime < this.createRoomTimeout)
            {
                this.createRoomTime += Time.deltaTime;
                // Yielding 0 resumes the loop on the next frame.
                yield return 0;
            }
        }

        /// <summary>
        /// Create the room when possible
        /// </summary>
        /// <param name="data">JSON with information from backend</param>
        private void CreateRoomWithAnotherPlayersCallback(string data)
        {
            // Only the private branch below reads this response.
            JSONNode responseData = JSON.Parse(data);

            // Public match: the backend result code is not checked, and room creation proceeds
            // whatever the reply.
            if (!SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch) //public
            {
                // Stops the create-time counter, along with any other coroutine running on this
                // component.
                StopAllCoroutines();
                // The third argument is the negated private flag, so it is true in this branch.
                if (GameMultiplayerClient.Instance.Client.CreateTurbasedRoom(this.newRoomName,
                                                                            SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers,
                                                                            !SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch))
                {  
                    // Records NumberOfPlayers as the invited count for a public room.
                    SingletonMonoBehaviour<PersistentData>.Instance.SaveNumberOfPlayersInvited(SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers);
                    GameAchievements.CreatedMultiplayerGame();
                    // Sends the comma-joined ids and the room name. CreateRoomCallbackWithFriends
                    // handles the reply.
                    NetworkConnection.Instance.InviteUsers(this.idsToBeInvited, this.newRoomName, this.CreateRoomCallbackWithFriends);
                }
                else
                {
                    // Failure hides the wait overlay before showing the room error.
                    SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                    SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, 
                        LanguageManager.LoadText("AvatarChoseScreen", "EnterRoomError"),
                        "OK", 
                        PopupType.Generic);
                }
            }
            else if(responseData["result"]["code"].AsInt == 0)//private
            {
                // Private match with a success code from the backend.
                StopAllCoroutines();

                // The negated private flag is false in this branch.
                if (GameMultiplayerClient.Instance.Client.CreateTurbasedRoom(this.newRoomName,
                                                                           SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers,
                                                                           !SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch))
                {
                    // Unlike the public branch, the invited count saved here is the number of
                    // selected ids.
                    SingletonMonoBehaviour<PersistentData>.Instance.SaveNumberOfPlayersInvited(this.idsToCall.Count);
                    GameAchievements.CreatedMultiplayerGame();
                    // Same invite request and callback as the public branch.
                    NetworkConnection.Instance.InviteUsers(this.idsToBeInvited, this.newRoomName, this.CreateRoomCallbackWithFriends);
                }
                else
                {
                    // Room creation failed: the wait overlay is hidden and the room error is
                    // shown.
                    SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                    SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, 
                        LanguageManager.LoadText("AvatarChoseScreen", "EnterRoomError"),
                        "OK", 
                        PopupType.Generic);
                }
            }
            else
            {
                // Private match with a non-zero backend code ends with a connection error.
                SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, 
                    LanguageManager.LoadText("General", "ConnectionProblem"),
                    "OK", 
                    PopupType.Generic);
            }
        }

        /// <summary>
        /// Tries to create a room in photon cloud and invites the selected players
        /// </summary>
        private void CreateRoomPhoton()
        {
            // The room is created first, but the flow continues only for a private match. In
            // public mode, even a successful creation falls through to the error popup.
            if (GameMultiplayerClient.Instance.Client.CreateTurbasedRoom(this.newRoomName,
                                                                        SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers,
                                                                        !SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch)
                && SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch)
            {
                // CreateGame handles the invite reply.
                NetworkConnection.Instance.InviteUsers(this.idsToBeInvited, this.newRoomName, this.CreateGame);
            }
            else
            {
                SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, 
                    LanguageManager.LoadText("AvatarChoseScreen", "EnterRoomError"),
                    "OK", 
                    PopupType.Generic);
            }
        }

        /// <summary>
        /// Create the room when possible
        /// </summary>
        /// <param name="data">JSON with information from backend</param>
        private void CreateGame(string data)
        {
            JSONNode responseData = JSON.Parse(data);

            // A result code of 0 from the invite request means success.
            if (responseData["result"]["code"].AsInt == 0)
            {
                // Clears all selections before showing the loading indicator.
                this.ClearScreen();
                this.loading.SetActive(true);
                // Saves NumberOfPlayers as the invited count and sets WillLoad to false.
                SingletonMonoBehaviour<PersistentData>.Instance.SaveNumberOfPlayersInvited(SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers);
                SingletonMonoBehaviour<PersistentData>.Instance.WillLoad = false;
                GameAchievements.CreatedMultiplayerGame();
            }
            else
            {
                // Any other code shows a connection error, leaving the screen and its selections
                // as they were.
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, 
                    LanguageManager.LoadText("General", "ConnectionProblem"),
                    "OK", 
                    PopupType.Generic);
            }
        }

        /// <summary>
        /// This method is to wait create room request before try to create photon room
        /// </summary>
        /// <param name="data">Server's response</param>
        private void CreateRoomCallbackWithFriends(string data)
        {
            // Logs the raw reply.
            Debug.Log("CreateRoomCallbackWithFriends"+data);
            JSONNode createRoomData = JSON.Parse(data); 

            // The overlay is hidden before branching, and the coroutine below shows it again.
            SingletonMonoBehaviour<PleaseWait>.Instance.Hide();

            // Only a success code leads to the Photon room step.
            if(createRoomData["result"]["code"].AsInt == 0)
            {
                StartCoroutine(this.CreateRoomPhotonWithFriends());
            }
            else
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, 
                    LanguageManager.LoadText("General", "ConnectionProblem"), 
                    "OK", 
                    PopupType.Generic);
            }
        }
        /// <summary>
        /// This method is to join photon room
        /// </summary>
        /// <returns>nothing</returns>
        private IEnumerator CreateRoomPhotonWithFriends()
        {
            // Shows the wait overlay again while the client connects and joins the lobby.
            SingletonMonoBehaviour<PleaseWait>.Instance.Show(120f);

            // Connects only when the client is not already connected, so an existing session is
            // reused.
            if(!GameMultiplayerClient.Instance.Client.IsConnected)
            {
                GameMultiplayerClient.Instance.Connect();
            }

            // Polls once per frame until the client state is JoinedLobby. This loop has no timeout
            // of its own.
            while(GameMultiplayerClient.Instance.ClientState != ExitGames.Client.Photon.LoadBalancing.ClientState.JoinedLobby)
            {
                yield return 0;
            }

            // Creates the room under the same newRoomName that the backend game and the invites
            // use.
            if(GameMultiplayerClient.Instance.Client.CreateTurbasedRoom(this.newRoomName,
                SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers,
                !SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch))
            {
                // Records NumberOfPlayers as the invited count.
                SingletonMonoBehaviour<PersistentData>.Instance.SaveNumberOfPlayersInvited(SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers);
                GameAchievements.CreatedMultiplayerGame();
            }
            else
            {
                // On failure the overlay is hidden and the user is offered a retry.
                SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(
                    string.Empty,
                    LanguageManager.LoadText("AvatarChoseScreen", "EnterRoomError"),
                    delegate
                    {
                        // "Yes" restarts the whole coroutine, including the connection check and
                        // the lobby wait.
                        StartCoroutine(this.CreateRoomPhotonWithFriends());
                    },
                    "Yes",
                    true,
                    PopupType.Generic);
            }
        }
    }
}
