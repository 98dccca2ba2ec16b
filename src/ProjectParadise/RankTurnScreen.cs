/*
 * Shows the turn-order ranking before a match and, online, holds a lobby until every room player
 * has picked a territory. Offline, Init waits three seconds, sorts the local server's players by
 * turn number into slot rows, then after five more seconds hands control to the next screen.
 * Online, InitMultiplayer starts UpdateTimeouts, which loads each player's territory-choice
 * countdown from the backend into the shared _timeouts list, then starts RefreshOnlineRank to
 * rebuild the slot grid every half second while ticking each countdown every frame. When a
 * countdown for an offline player runs out, ChooseTerritoryTimeout can pick a random free
 * territory and cards for that player. SlotManager gathers and hides child slots at start.
 */
using ExitGames.Client.Photon.LoadBalancing;

using SimpleJSON;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class RankTurnScreen : Screen
    {
        /// <summary>
        /// Source of the offline players; GetPlayersFromServer sorts its listPlayers in place and
        /// NextScreen hands that same list to GameManager, so the sorted order is the order the
        /// game receives.
        /// </summary>
        [SerializeField]
        private ServerSideManager localServer;
        [SerializeField]
        private GameObject slotPrefab;
        [SerializeField]
        private GameObject _blockPanel;
        /// <summary>
        /// Parent of the slot rows; both rebuild methods destroy all its children before adding new
        /// ones.
        /// </summary>
        [SerializeField]
        private Transform gridTransform;
        /// <summary>
        /// Offline, NextScreen switches here and, outside the tutorial, expects a
        /// ChooseTerritoryScreen component on it.
        /// </summary>
        [SerializeField]
        private Screen nextScreen;
        /// <summary>
        /// Holds one player during a swap in the turn-number sort.
        /// </summary>
        private Player tempPlayer;
        [SerializeField]
        private GameObject _TurnTalent;
        /// <summary>
        /// Ends the RefreshOnlineRank loop once true; GetPlayersFromOnlineServer sets it when it
        /// starts the match so the grid stops rebuilding.
        /// </summary>
        [SerializeField]
        private bool playersRollDice;
        [SerializeField]
        private List<ExitGames.Client.Photon.LoadBalancing.Player> orderedPlayersOnline = new List<ExitGames.Client.Photon.LoadBalancing.Player>();
        private List<Slot> listSlot = new List<Slot>();
        /// <summary>
        /// One countdown per loaded player, created by UpdateTimeouts and filled by both
        /// UpdateTimeoutsList overloads. GetPlayersFromOnlineServer reads it, so it must exist
        /// before RefreshOnlineRank starts, which UpdateTimeouts ensures by starting the refresh
        /// only after the first fetch.
        /// </summary>
        private List<ChooseTerritoryTimeout> _timeouts;

        [SerializeField]
        private GameObject _backButton;
        
        public int ValidPlayers { get; private set; }

        private float _roomTimeout;

        /// <summary>
        /// Offline, runs Init; online, it makes sure the local player's Facebook id is stored in
        /// the room before switching to ChooseTerritoryScreen, since timeout matching and slot
        /// lookups key on that id.
        /// </summary>
        public void Initialize()
        {
            SingletonMonoBehaviour<DiceManager>.Instance.EnableDiceCollider();
            AudioController.Play("0038_credit_card_pick_2");
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                // The id from PersistentData is saved only when the room has none for the local
                // player, so an existing value is kept.
                if (String.IsNullOrEmpty(GameMultiplayerClient.Instance.GetPlayerFacebookId(GameMultiplayerClient.Instance.LocalPlayerId)))
                    GameMultiplayerClient.Instance.SaveLocalPlayerFacebookId(SingletonMonoBehaviour<PersistentData>.Instance.PlayerID);

                var chooseTerritoryScreen = SingletonMonoBehaviour<ScreenManager>.Instance.GetScreenTypeOf(typeof(ChooseTerritoryScreen)) as ChooseTerritoryScreen;
                SingletonMonoBehaviour<ScreenManager>.Instance.ChangeScreen(chooseTerritoryScreen);
                chooseTerritoryScreen.OnlinePlayersChoose();
                
            }
            else
            {
                Init();
            }      
        }

        /// <summary>
        /// Online entry point: repeats the id check, moves the world screen under the player info
        /// screen's parent, shows the chat button and waiting panel, then starts UpdateTimeouts,
        /// which drives every later lobby refresh.
        /// </summary>
        public void InitMultiplayer()
        {
            if (String.IsNullOrEmpty(GameMultiplayerClient.Instance.GetPlayerFacebookId(GameMultiplayerClient.Instance.LocalPlayerId)))
                GameMultiplayerClient.Instance.SaveLocalPlayerFacebookId(SingletonMonoBehaviour<PersistentData>.Instance.PlayerID);

            GUIManager.Instance.WorldScreen.parent = GUIManager.Instance.PlayerInfoScreen.parent;
            GameManager.Instance.ButtonChat.SetActive(true);

            SingletonMonoBehaviour<WaitOtherPlayersInfo>.Instance.Open(true);
            _blockPanel.SetActive(true);
            StartCoroutine(UpdateTimeouts());
        }

        /// <summary>
        /// Rebuilds the online grid every 0.5 s; GetPlayersFromOnlineServer sets playersRollDice
        /// when it starts the match, and the loop ends at its next check.
        /// </summary>
        private IEnumerator RefreshOnlineRank()
        {
            while (!playersRollDice)
            {
                GetPlayersFromOnlineServer();
                yield return new WaitForSeconds(.5f);
            }
        }

        /// <summary>
        /// Asks the backend for every territory-choice timeout in the current room and adds one
        /// ChooseTerritoryTimeout per returned entry whose fbid matches a room player, named with
        /// that player's nickname. Entries without a matching player are skipped.
        /// </summary>
        private IEnumerator UpdateTimeoutsList()
        {
            // Room players are read once, so players who join during the request are left for
            // UpdateTimeouts to fetch one by one.
            var players = GameMultiplayerClient.Instance.PlayersListInRoom();
            bool getAllTimeouts = false;
            while (!getAllTimeouts)
            {
                string url = "https://game-backend.example/game-data/index.php/games/checkterritorytimeoutinroom";
                WWWForm form = new WWWForm();
                form.AddField("room_name", GameMultiplayerClient.Instance.CurrentRoomName);
                Dictionary<string, string> headers = form.headers;
                // Authenticates the request with the current Facebook access token string.
                headers.Add("Token", Facebook.Unity.AccessToken.CurrentAccessToken.TokenString);
                WWW www = new WWW(url, form.data, headers);
                yield return www;
                if (string.IsNullOrEmpty(www.error))
                {
                    JSONNode json = JSON.Parse(www.text);
                    if (json["result"]["code"].AsInt == 0)
                    {
                        for (int i = 0; i < json["result"]["data"].Count; i++)
                        {
                            foreach (var p in players)
                            {
                                var fbid = GameMultiplayerClient.Instance.GetPlayerFacebookId(p);
                                Debug.Log("TESTE: " + p.NickName + " Saved Facebook id: " + (string.IsNullOrEmpty(fbid) ? "NULL" : fbid) + " Json: " + json["result"]["data"][i]["fbid"].Value);
                                if (json["result"]["data"][i]["fbid"].Value == fbid)
                                {
                                    // The timeout is read as an integer and kept as float seconds;
                                    // 90 later shows as 01:30 in the slot.
                                    float timeout = json["result"]["data"][i]["timeout"].AsInt;
                                    _timeouts.Add(new ChooseTerritoryTimeout(fbid, p.NickName, timeout));
                                    // Stops at the first matching player, so each returned entry
                                    // adds at most one timeout.
                                    break;
                                }
                            }
                        }
                    }
                    // Any reply without a transport error ends the loop, including one whose
                    // result code is nonzero and so adds nothing.
                    getAllTimeouts = true;
                }
                // After a network error this waits one frame, then the whole request is rebuilt
                // and sent again.
                yield return 0;
            }
        }

        /// <summary>
        /// Same request narrowed to one Facebook id; an entry is added only when both the returned
        /// fbid and a room player's saved id equal the requested one.
        /// </summary>
        private IEnumerator UpdateTimeoutsList(string fbid)
        {
            var players = GameMultiplayerClient.Instance.PlayersListInRoom();
            bool getAllTimeouts = false;
            while (!getAllTimeouts)
            {
                string url = "https://game-backend.example/game-data/index.php/games/checkterritorytimeoutinroom";
                WWWForm form = new WWWForm();
                form.AddField("fbid", fbid);
                form.AddField("room_name", GameMultiplayerClient.Instance.CurrentRoomName);
                Dictionary<string, string> headers = form.headers;
                headers.Add("Token", Facebook.Unity.AccessToken.CurrentAccessToken.TokenString);
                WWW www = new WWW(url, form.data, headers);
                yield return www;
                if (string.IsNullOrEmpty(www.error))
                {
                    JSONNode json = JSON.Parse(www.text);
                    if (json["result"]["code"].AsInt == 0)
                    {
                        for (int i = 0; i < json["result"]["data"].Count; i++)
                        {
                            // Each entry is matched to its room player by Facebook id.
                            foreach (var p in players)
                            {
                                if (json["result"]["data"][i]["fbid"].Value == fbid && GameMultiplayerClient.Instance.GetPlayerFacebookId(p) == fbid)
                                {
                                    float timeout = json["result"]["data"][i]["timeout"].AsInt;
                                    _timeouts.Add(new ChooseTerritoryTimeout(fbid, p.NickName, timeout));
                                    break;
                                }
                            }
                        }
                    }
                    getAllTimeouts = true;
                }
                yield return 0;
            }
        }

        /// <summary>
        /// Main online loop. It resets _timeouts, waits for the bulk fetch, then starts the grid
        /// refresh. Each frame while the object is active, it ticks the countdown at every player
        /// index that has one, and for indexes past the end of _timeouts it fetches that player's
        /// timeout if the player's id is set and not loaded yet.
        /// </summary>
        private IEnumerator UpdateTimeouts()
        {
            _timeouts = new List<ChooseTerritoryTimeout>();
            yield return StartCoroutine(UpdateTimeoutsList());
            StartCoroutine(RefreshOnlineRank());
            while (this.gameObject.activeSelf)
            {
                var players = GameMultiplayerClient.Instance.PlayersListInRoom();
                for (int i = 0; i < players.Count; i++)
                {
                    // Players and timeouts are paired by index: with 3 players and 2 timeouts,
                    // indexes 0 and 1 tick and index 2 triggers a fetch.
                    if (i >= _timeouts.Count)
                    {
                        string fbid = GameMultiplayerClient.Instance.GetPlayerFacebookId(players[i]);
                        if (!string.IsNullOrEmpty(fbid) && !_timeouts.Any(t => t.FBID == fbid))
                        {
                            // Waiting on the fetch pauses all ticking until that request finishes.
                            yield return StartCoroutine(UpdateTimeoutsList(fbid));
                        }
                    }
                    else
                    {
                        _timeouts[i].Update();
                    }
                }

                yield return 0;
            }
        }

        /// <summary>
        /// Called every half second by RefreshOnlineRank. It clears the grid, builds one slot per
        /// room player whose index has a loaded timeout, reports territories already chosen, and,
        /// once every player has a territory and the room holds enough players, starts the online
        /// game and hides this screen. The master client also shows or hides the force-start
        /// button.
        /// </summary>
        private void GetPlayersFromOnlineServer()
        {
            int numberOfInvitedFriends = GameMultiplayerClient.Instance.GetNumberOfPlayersInvited();
            var playerList = GameMultiplayerClient.Instance.PlayersListInRoom();
            Debug.Log("TESTE: Players in room " + playerList.Count + " - Timeouts: " + _timeouts.Count);

            // Destroy current players in screen
            for (int i = gridTransform.childCount - 1; i >= 0; i--)
            {
                Destroy(gridTransform.GetChild(i).gameObject);
            }

            // Counts only slots that show a player; waiting slots take no number.
            int positionNumber = 1;

            for (int i = 0; i < playerList.Count; i++)
            {
                // Players with no timeout at their index stay off the grid until UpdateTimeouts
                // loads one.
                if (i >= _timeouts.Count)
                    continue;

                var indexOnlinePlayer = playerList[i];

                if (indexOnlinePlayer.IsLocal)
                {
                    // Whenever a territory is recorded for the local player, the client is told
                    // the local selection is made.
                    if (GameMultiplayerClient.Instance.GetPlayerTerritory(indexOnlinePlayer.ID) != null)
                        GameMultiplayerClient.Instance.LocalPlayerSelectedTerritory();
                }
                else
                {
                    // For another player who is offline, the recorded territory is reported only
                    // by the client that reports the lowest id.
                    if (!GameMultiplayerClient.Instance.IsPlayerOnline(indexOnlinePlayer) && GameMultiplayerClient.Instance.IsLocalPlayerLowestId())
                    {
                        if (GameMultiplayerClient.Instance.GetPlayerTerritory(indexOnlinePlayer.ID) != null)
                            GameMultiplayerClient.Instance.PlayerSelectedTerritory(indexOnlinePlayer.ID);
                    }
                }

                GameObject newObj;
                newObj = Instantiate(slotPrefab, gridTransform.position, gridTransform.rotation) as GameObject;
                newObj.transform.SetParent(gridTransform.transform);
                newObj.transform.localScale = Vector3.one;
                newObj.gameObject.SetActive(true);
                Slot mySlot = newObj.GetComponent<Slot>();
                // A null player, or one with no color set yet, gets a slot that shows its wait
                // text instead of player details.
                if (indexOnlinePlayer == null)
                {
                    mySlot._slot.SetActive(false);
                    mySlot._waitText.SetActive(true);
                }
                else
                {
                    var playerColor = GameManager.Instance.GetPlayerColorOnline(indexOnlinePlayer.ID);
                    if (String.IsNullOrEmpty(playerColor))
                    {
                        mySlot._slot.SetActive(false);
                        mySlot._waitText.SetActive(true);
                    }
                    else
                    {
                        mySlot._slot.SetActive(true);
                        mySlot._waitText.SetActive(false);
                        mySlot.nameValue.text = GameMultiplayerClient.Instance.GetPlayerAvatarName(indexOnlinePlayer);
                        mySlot.talentValue.text = "" + GameMultiplayerClient.Instance.GetPlayerDiceTalentValue(indexOnlinePlayer.ID);
                        mySlot.numberPosition.text = "" + positionNumber;
                        mySlot.frame.color = Utils.HexToColor(playerColor);
                        // The countdown is found by Facebook id, not by index, so the slot shows
                        // this player's time whatever order _timeouts has.
                        var t = _timeouts.FirstOrDefault(p => p.FBID == GameMultiplayerClient.Instance.GetPlayerFacebookId(indexOnlinePlayer.ID));
                        if (t != null)
                            mySlot.timeText.text = t.Timeout;
                        // The local player's sign is always green; others are green when online
                        // and red when not.
                        if (indexOnlinePlayer.IsLocal)
                        {
                            mySlot.onlineSign.gameObject.SetActive(true);
                            mySlot.onlineSign.color = Color.green;
                        }
                        else
                        {
                            mySlot.onlineSign.gameObject.SetActive(true);
                            if (GameMultiplayerClient.Instance.IsPlayerOnline(indexOnlinePlayer))
                            {
                                mySlot.onlineSign.color = Color.green;
                            }
                            else
                            {
                                mySlot.onlineSign.color = Color.red;
                            }
                        }

                        // The picture arrives through a callback; the null check skips slots
                        // already destroyed by a later rebuild.
                        GameManager.Instance.GetPlayerPicture(indexOnlinePlayer.ID, (pic) => 
                        {
                            if (mySlot != null)
                            {
                                mySlot.avatarImage.sprite = pic;
                            }
                        });
                    
                        positionNumber++;
                    }
                }
            }

            // Only the master client manages the force-start button: shown when the room has more
            // than one player and all have territories, hidden otherwise.
            if (GameMultiplayerClient.Instance.LocalPlayer.IsMasterClient)
            {
                if (GameMultiplayerClient.Instance.NumberOfPlayersInRoom > 1)
                {
                    if (GameMultiplayerClient.Instance.AllPlayersSelectedTerritory())
                        SingletonMonoBehaviour<WaitOtherPlayersInfo>.Instance.ShowForceStartButton();
                    else
                        SingletonMonoBehaviour<WaitOtherPlayersInfo>.Instance.HideForceStartButton();
                }
                else
                    SingletonMonoBehaviour<WaitOtherPlayersInfo>.Instance.HideForceStartButton();
            }

            // The automatic start needs every player to have a territory and the room to hold
            // enough players.
            if (GameMultiplayerClient.Instance.AllPlayersSelectedTerritory())
            {
                if (GameMultiplayerClient.Instance.IsPrivateRoom())
                {
                    // A private room starts as soon as it holds its creator and every invited
                    // friend, or the room maximum. A public room needs the maximum.
                    if (playerList.Count > numberOfInvitedFriends || playerList.Count >= GameMultiplayerClient.Instance.MaxPlayersInRoom)
                    {
                        // Example: with two friends invited, three players make 3 > 2 and the game
                        // starts here; false is passed where the force-start button passes true.
                        GameMultiplayerClient.Instance.ForceStart(false);
                        StopCoroutine(RefreshOnlineRank()); //Guarantee that won't reorder when players are rolling dice
                        // Setting the flag ends RefreshOnlineRank at its next loop check, so the
                        // grid stops rebuilding while dice are rolled.
                        playersRollDice = true;
                        AudioController.Play("0013_cursor_selection_11");

                        // The world screen moves from the player info screen's parent to its first
                        // child.
                        GUIManager.Instance.WorldScreen.parent = GUIManager.Instance.PlayerInfoScreen.GetChild(0);
                        GameManager.Instance.StartGameOnline();
                        // Deactivating this object stops its coroutines, UpdateTimeouts included.
                        this.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // A public room starts only when it holds the room maximum.
                    if (playerList.Count >= GameMultiplayerClient.Instance.MaxPlayersInRoom)
                    {
                        GameMultiplayerClient.Instance.ForceStart(false);
                        StopCoroutine(RefreshOnlineRank()); //Guarantee that won't reorder when players are rolling dice
                        playersRollDice = true;
                        AudioController.Play("0013_cursor_selection_11");
                        GameManager.Instance.StartGameOnline();

                        GUIManager.Instance.WorldScreen.parent = GUIManager.Instance.PlayerInfoScreen.GetChild(0);
                        this.gameObject.SetActive(false);
                    }
                }

            }
        }

        /// <summary>
        /// Force-start button handler; passes true, where the automatic start passes false.
        /// </summary>
        public void ForceStart()
        {
            Debug.LogWarning("TESTE: FORCE START");
            GameMultiplayerClient.Instance.ForceStart(true);
        }

        /// <summary>
        /// Offline entry point: opens the waiting panel in offline mode and builds the ranking
        /// after a three-second delay.
        /// </summary>
        public void Init()
        {
            SingletonMonoBehaviour<WaitOtherPlayersInfo>.Instance.Open(false);
            StartCoroutine(WaitToGetPlayersList(3f));

            
        }



        /// <summary>
        /// Offline ranking: closes the waiting panel, clears the grid, sorts
        /// localServer.listPlayers in place from highest to lowest TurnNumber, fills one slot per
        /// player, then schedules NextScreen five seconds later.
        /// </summary>
        public void GetPlayersFromServer()
        {
            SingletonMonoBehaviour<WaitOtherPlayersInfo>.Instance.Close();
            // Destroy is deferred to the end of the frame, so childCount stays fixed while this
            // loop walks forward.
            for (int i = 0; i < gridTransform.childCount; i++)
            {
                Destroy(gridTransform.GetChild(i).gameObject);
            }
            // Exchange sort: each pass swaps any later player with a higher TurnNumber into
            // position j. Turn numbers 3, 8, 5 become 8, 3, 5 after j=0 and 8, 5, 3 after j=1;
            // equal numbers are never swapped.
            for (int j = 0; j < localServer.listPlayers.Count - 1; j++)
            {
                for (int i = j + 1; i < localServer.listPlayers.Count; i++)
                {
                    if (localServer.listPlayers[j].TurnNumber < localServer.listPlayers[i].TurnNumber)
                    {
                        tempPlayer = localServer.listPlayers[j];
                        localServer.listPlayers[j] = localServer.listPlayers[i];
                        localServer.listPlayers[i] = tempPlayer;
                    }
                }
            }
            int positionNumber = 1;
            foreach (Player p in localServer.listPlayers)
            {
                GameObject newObj;
                newObj = Instantiate(slotPrefab, gridTransform.position, gridTransform.rotation) as GameObject;
                newObj.transform.SetParent(gridTransform);
                newObj.transform.localScale = Vector3.one;
                newObj.gameObject.SetActive(true);
                Slot mySlot = newObj.GetComponent<Slot>();
                mySlot._slot.SetActive(true);
                mySlot._waitText.SetActive(false);
                // Countdowns and online signs belong to online play, so both are hidden here.
                mySlot.timeText.gameObject.SetActive(false);
                mySlot.nameValue.text = p.Name;
                mySlot.turnValue.text = "" + p.TurnNumber;
                mySlot.talentValue.text = "" + p.Talent;
                mySlot.numberPosition.text = "" + positionNumber;
                mySlot.frame.color = Utils.HexToColor(p.Color);
                // A player without a picture falls back to avatar image 0.
                mySlot.avatarImage.sprite = p.Picture != null ? p.Picture : SingletonMonoBehaviour<ServerSideManager>.Instance.GetAvatarImage(0);
                mySlot.onlineSign.gameObject.SetActive(false);
                positionNumber++;
            }
            AudioController.Play("0013_cursor_selection_11");
            StartCoroutine(NextScreen(5f));
        }
        private IEnumerator WaitToGetPlayersList(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            GetPlayersFromServer();
        }

        /// <summary>
        /// After the delay, switches to nextScreen; offline it hands the sorted player list to
        /// GameManager, then either moves the tutorial to territory selection or tells
        /// ChooseTerritoryScreen that all players choose. This screen is hidden at the end.
        /// </summary>
        private IEnumerator NextScreen(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            SingletonMonoBehaviour<ScreenManager>.Instance.ChangeScreen(nextScreen);


            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
            }
            else
            {
                GameManager.Instance.SetPlayerList(localServer.listPlayers);
                if(SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
                {
                    Tutorial.Instance.ChangeStepTo(Tutorial.TutorialSteps.Select_Territory);
                }
                else
                {
                    nextScreen.gameObject.GetComponent<ChooseTerritoryScreen>().AllPlayerChoose();
                }
                
            }
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Parses a backend reply: code 0 logs the message, any other code opens the
        /// connection-problem popup.
        /// </summary>
        private void EnterGameCallback(string data)
        {
            JSONNode json = JSON.Parse(data);

            if (json["result"]["code"].AsInt == 0)
            {
                Debug.Log("Backend: " + json["result"]["message"].ToString());
            }
            else
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
            }
        }
    }

    /// <summary>
    /// Countdown for one player's territory choice, keyed by Facebook id. Check runs at
    /// construction and fixes the countdown at zero if the player already has a territory; Update
    /// then ticks it down and, once it drops below zero, starts SimulateGetTerritory on the
    /// GameMultiplayerClient instance, because this plain class cannot run coroutines itself.
    /// </summary>
    public class ChooseTerritoryTimeout
    {
        private string _fbid;
        private string _name;
        private float _timeout;
        private bool _canUpdate;
        private ExitGames.Client.Photon.LoadBalancing.Player _player;

        public ChooseTerritoryTimeout(string fbid, string name, float timeout)
        {
            _timeout = timeout;
            _fbid = fbid;
            _name = name;
            Check();
        }

        public string FBID { get { return _fbid; } }
        public string Name { get { return _name; } }

        /// <summary>
        /// Formats the remaining seconds as mm:ss with fractions cut off: 125.7 gives 02:05.
        /// </summary>
        public string Timeout
        {
            get
            {
                int minutes = (int)_timeout / 60;
                int seconds = (int)_timeout % 60;
                return string.Format("{0:00}:{1:00}", minutes, seconds);
            }
        }

        /// <summary>
        /// Finds the room player whose saved id equals _fbid. If none is found, _canUpdate stays
        /// false from construction and the countdown never ticks; if the player already has a
        /// territory, the countdown stops at zero.
        /// </summary>
        public void Check()
        {
            _player = GameMultiplayerClient.Instance.PlayersListInRoom().FirstOrDefault(p => GameMultiplayerClient.Instance.GetPlayerFacebookId(p.ID) == _fbid);
            if (_player == null)
                return;

            _canUpdate = GameMultiplayerClient.Instance.GetPlayerTerritory(_player.ID) == null;
            if (!_canUpdate)
                _timeout = 0f;
        }

        /// <summary>
        /// Replaces the remaining seconds without touching _canUpdate, so a stopped countdown stays
        /// stopped.
        /// </summary>
        public void UpdateTimeout(float timeout)
        {
            _timeout = timeout;
        }

        /// <summary>
        /// The expiry check runs before the subtraction, so the value dips below zero for one frame
        /// before being clamped; the countdown then stops for good and the automatic pick is
        /// started once.
        /// </summary>
        public void Update()
        {
            if (_canUpdate == false)
                return;

            // Update Timeout
            if (_timeout < 0f)
            {
                _timeout = 0f;
                _canUpdate = false;
                GameMultiplayerClient.Instance.StartCoroutine(SimulateGetTerritory());
                return;
            }

            _timeout -= Time.deltaTime;
        }


        /// <summary>
        /// Picks a territory for a player who ran out of time, but only when that player is known
        /// and offline and the local client reports the lowest id.
        /// </summary>
        private IEnumerator SimulateGetTerritory()
        {
            if (_player == null)
                yield break;

            if (GameMultiplayerClient.Instance.IsPlayerOnline(_player))
                yield break;

            if (GameMultiplayerClient.Instance.IsLocalPlayerLowestId() == false)
                yield break;

            // Steps for Player Choose Territory
            if (GameMultiplayerClient.Instance.GetPlayerTerritory(_player.ID) == null)
            {
                List<Territory> emptyTerritories = GetEmptyTerritories();
                bool foundTerritory = false;
                Territory selectedTerritory = null;
                // Random free territories are tried until one can be selected and
                // CanChooseTerritory confirms it a frame after SelectTerriroty; each try waits at
                // least one frame.
                while (!foundTerritory)
                {
                    // Get a random territory without owner
                    selectedTerritory = emptyTerritories[UnityEngine.Random.Range(0, emptyTerritories.Count)];

                    if (selectedTerritory.CanBeSelected)
                    {
                        // Select a Territory
                        GameMultiplayerClient.Instance.SelectTerriroty(selectedTerritory.Id, _player.ID);
                        yield return 0;
                        bool canBeChosen = GameMultiplayerClient.Instance.CanChooseTerritory(selectedTerritory.Id, _player.ID);
                        if (canBeChosen)
                        {
                            foundTerritory = true;
                        }
                    }
                    yield return 0;
                }
                // The chosen territory is marked as owned here and recorded for the player in the
                // room.
                emptyTerritories.Remove(selectedTerritory);
                selectedTerritory.OwnerId = _player.ID;
                GameMultiplayerClient.Instance.SetPlayerTerritory(_player.ID, selectedTerritory.Id);


                // The business card is drawn for the player's level, then bound to the player and
                // the chosen territory and saved online.
                string selectedBusinessCardId = GameManager.Instance.BusinessDeck.DrawBusinessCardOnline(GameMultiplayerClient.Instance.GetPlayerLevel(_player.ID));
                GameMultiplayerClient.Instance.SetPlayerBusinessCard(_player.ID, selectedBusinessCardId);
                BusinessCard businessCard = GameManager.Instance.BusinessDeck.GetCard(selectedBusinessCardId) as BusinessCard;
                businessCard.InitOnline(_player.ID, selectedTerritory);
                businessCard.SaveOnlineData();

                string selectedChallengeCardId = GameManager.Instance.ChallengeDeck.DrawCardOnline();
                GameMultiplayerClient.Instance.SetPlayerChallengeCard(_player.ID, selectedChallengeCardId);

                selectedTerritory.SaveOnlineData();

                List<string> territories = new List<string>();
                territories.Add(selectedTerritory.Id);
                // The load message lists only the newly chosen territory.
                GameMultiplayerClient.Instance.SendLoadTerritoryMessage(territories);
            }
        }

        /// <summary>
        /// Collects every map territory that has no owner; built once per automatic pick.
        /// </summary>
        private List<Territory> GetEmptyTerritories()
        {
            List<Territory> emptyTerritories = new List<Territory>();
            for (int i = 0; i < GameManager.Instance.GameMap.TerritoryList.Length; i++)
            {
                Territory t = GameManager.Instance.GameMap.TerritoryList[i];
                if (!t.HaveOwner)
                    emptyTerritories.Add(t);
            }
            return emptyTerritories;
        }
    }

    /// <summary>
    /// At Start, gathers each direct child that has a Slot component into slotList and deactivates
    /// it; children without one are left as they are.
    /// </summary>
    public class SlotManager : SingletonMonoBehaviour<SlotManager>
    {
        private List<Slot> slotList = new List<Slot>();

        private void Start()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                if (this.transform.GetChild(i).GetComponent<Slot>() != null)
                {
                    slotList.Add(this.transform.GetChild(i).GetComponent<Slot>());
                    this.transform.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
    }
}
