namespace ProjectParadise
{
    using System.Collections;
    using System.Collections.Generic;
    using Facebook.Unity;
    using UnityEngine;
    using UnityEngine.UI;
    using SimpleJSON;

    /// <summary>
    /// Lobby screen.
    /// </summary>
    public class MultiplayerLobby : Screen
    {
        /// <summary>
        /// The name of the room to be created
        /// </summary>
        private string newRoomName;
        
        /// <summary>
        /// The apprequests json.
        /// </summary>
        private JSONNode apprequestsJSON;

        /// <summary>
        /// The number of players invited.
        /// </summary>
        private int numberOfPlayersInvited;

        /// <summary>
        /// For how much time the screen will listen to create room callback
        /// </summary>
        private float createRoomTime;

        /// <summary>
        /// The amount of time to wait for the create room callback.
        /// </summary>
        private int createRoomTimeout = 10;

        /// <summary>
        /// Total of invites to be sent
        /// </summary>
        private int totalInvites;

        /// <summary>
        /// The friends invitation tokens.
        /// </summary>
        private string friendsInvitationTokens = string.Empty;

        /// <summary>
        /// Shows the time left until the next life, as minutes and seconds.
        /// </summary>
        [SerializeField]
        private Text livesTimerText;

        /// <summary>
        /// Seconds left until the next life.
        /// </summary>
        private int lifeTime;

        /// <summary>
        /// Sends a request to the backend to create a room and send invites
        /// </summary>
        public void PlayGame()
        {
            // Builds a comma-separated token list. The comma is skipped only when the last friend
            // in the list is selected; otherwise a trailing comma is left, and the split below
            // removes it.
            this.friendsInvitationTokens = string.Empty;
            for (int i = 0; i < SingletonMonoBehaviour<FBConnect>.Instance.FriendsThatAlreadyPlay.Count; i++)
            {
                if (SingletonMonoBehaviour<FBConnect>.Instance.FriendsThatAlreadyPlay[i].IsSelected)
                {
                    if (i == (SingletonMonoBehaviour<FBConnect>.Instance.FriendsThatAlreadyPlay.Count - 1))
                    {
                        this.friendsInvitationTokens += SingletonMonoBehaviour<FBConnect>.Instance.FriendsThatAlreadyPlay[i].Token;
                    }
                    else
                    {
                        // Tokens are appended to the list, which is cleared at the start of each call.
                        this.friendsInvitationTokens = this.friendsInvitationTokens + SingletonMonoBehaviour<FBConnect>.Instance.FriendsThatAlreadyPlay[i].Token + ",";
                    }
                } 
            }

            string tempname = GameMultiplayerClient.Instance.Client.NewRoomName;
            this.newRoomName = SingletonMonoBehaviour<PersistentData>.Instance.RoomName + "&" + 
                SingletonMonoBehaviour<PersistentData>.Instance.PlayerName + "-" + 
                Random.Range(0, 100000).ToString("D6");
            this.createRoomTime = 0f;

            // Counts only non-empty tokens, so a trailing comma adds nothing, e.g. "a,b," counts
            // as 2.
            this.totalInvites = this.friendsInvitationTokens.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Length;

            if (this.totalInvites > 0)
            {
                StartCoroutine(this.UpdateCreateTime());
                NetworkConnection.Instance.CreateGame(this.newRoomName,
                                                      Utils.GetGameMaxRounds(SingletonMonoBehaviour<PersistentData>.Instance.ChosenGameType),
                                                      this.totalInvites,
                                                      this.CreateRoomCallback);
            }
            else
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, 
                    LanguageManager.LoadText("General", "NoInvite"), 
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
            while (this.createRoomTime < this.createRoomTimeout)
            {
                this.createRoomTime += Time.deltaTime;
                yield return 0;
            }
        }

        /// <summary>
        /// The callback when a room is created.
        /// </summary>
        /// <param name="data">The data received from backend.</param>
        private void CreateRoomCallback(string data)
        {
            JSONNode roomCreatedData = JSON.Parse(data);
            
            if (roomCreatedData["result"]["code"].AsInt == 0)
            {
                StopAllCoroutines();
                this.CallFacebook();
            }
            else if (this.createRoomTime < this.createRoomTimeout)
            {
                NetworkConnection.Instance.CreateGame(this.newRoomName,
                                                      Utils.GetGameMaxRounds(SingletonMonoBehaviour<PersistentData>.Instance.ChosenGameType),
                                                        this.totalInvites,
                                                        this.CreateRoomCallback);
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
        /// Calls the facebook with the information about the invites
        /// </summary>
        private void CallFacebook()
        {
            // The room name is sent as the request data, so invitees can find the room.
            FB.AppRequest(
                "Venha jogar o Project Paradise",
                this.friendsInvitationTokens.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries),
                null,
                null,
                null,
                this.newRoomName,
                "Jogo Project Paradise",
                this.OnAppRequestSent);
        }

        /// <summary>
        /// Raises the app request sent event.
        /// </summary>
        /// <param name="result">Facebook response inside IAppRequestResult</param>
        private void OnAppRequestSent(IAppRequestResult result)
        {
            this.apprequestsJSON = JSON.Parse(result.ToString());
            // The invited count comes from the "to" list in the result text, and the room is made
            // only if at least one person was invited and the request was not cancelled.
            this.numberOfPlayersInvited = this.apprequestsJSON["to"].Count;

            if (this.numberOfPlayersInvited > 0 && this.apprequestsJSON["cancelled"].Value != "true")
            { 
                this.CreateRoomPhoton();      
            }
        }
        
        /// <summary>
        /// Tries to create a room in photon cloud
        /// </summary>
        private void CreateRoomPhoton()
        {
            if (GameMultiplayerClient.Instance.Client.CreateTurbasedRoom(this.newRoomName, 
                                                                         SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers,
                                                                         !SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch))
            {
                SingletonMonoBehaviour<PersistentData>.Instance.SaveNumberOfPlayersInvited(this.numberOfPlayersInvited);
                GameObject.Find("Top").GetComponent<TopLayer>().PhotonStatus.text = "Room created with success!";
                GameAchievements.CreatedMultiplayerGame();
            }
            else
            {
                // The Yes button calls CreateRoomPhoton again, so the player can keep retrying.
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(
                    string.Empty,
                    LanguageManager.LoadText("AvatarChoseScreen", "EnterRoomError"),
                    this.CreateRoomPhoton,
                    "Yes",
                    true,
                    PopupType.Generic);
            }
        }

        /// <summary>
        /// Starts the countdown to the next life from lifeTime seconds; 0 or less shows nothing.
        /// </summary>
        public void UpdateLives(int lifeTime)
        {
            this.lifeTime = lifeTime;
            CancelInvoke("DecreaseLifeTime");
            this.ShowLifeTime();
            if (this.lifeTime > 0)
            {
                InvokeRepeating("DecreaseLifeTime", 1f, 1f);
            }
        }

        private void DecreaseLifeTime()
        {
            this.lifeTime--;
            this.ShowLifeTime();
            if (this.lifeTime <= 0)
            {
                CancelInvoke("DecreaseLifeTime");
            }
        }

        private void ShowLifeTime()
        {
            this.livesTimerText.text = this.lifeTime > 0
                ? string.Format("{0:00}:{1:00}", this.lifeTime / 60, this.lifeTime % 60)
                : string.Empty;
        }
    }
}
