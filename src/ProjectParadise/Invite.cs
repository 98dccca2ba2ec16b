/*
 * Shows one received game invitation in the lobby list. Init stores the room, shows the inviter
 * and turn text, starts a real-time countdown and asks NetworkConnection for the room's players;
 * GetGameUsersCallback turns them into FBFriend entries whose pictures download on ScreenManager.
 * Clicked runs CheckInviteRoomState, which posts the room name with the current Facebook token and
 * sets _isRoomOpen before calling OpenInvitePopup. A closed room leads to RemoveInvite and an open
 * one to ReceivedInvitesPopup. Declining abandons the room on the multiplayer client once the
 * server replies with code 0.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System;
using SimpleJSON;
using Facebook.Unity;

namespace ProjectParadise
{

    public class Invite : MonoBehaviour
    {
        [SerializeField]
        private Text roomNameText;
        [SerializeField]
        Text _timeLabel;
        [SerializeField]
        Image avatarImage;
        [SerializeField]
        Text turnIndication;

        float _time = 0;
        float _lastTime;
        string _roomName;

        /// <summary>
        /// True when the last status reply had is_closed 0; stays false until such a reply arrives.
        /// </summary>
        bool _isRoomOpen;

        public string RoomName
        {
            get
            {
                return _roomName;
            }
        }

        /// <summary>
        /// Returns the label text, so it holds the hh:mm:ss last drawn rather than a fresh value.
        /// </summary>
        public string FormatedTime
        {
            get
            {
                return _timeLabel.text;
            }
        }

        /// <summary>
        /// Set to an empty list by Init and filled by GetGameUsersCallback; null before Init.
        /// </summary>
        public List<FBFriend> InRoomPlayers { get; private set; }

        public void Init(string roomName, string invitedByName, int numPlayers, int numInvites, int maxTurns, int timeLeft, Sprite pic)
        {
            // Setup only happens while the parent object is active; otherwise nothing is stored
            // and no request is sent.
            if (transform.parent.gameObject.activeSelf && transform.parent.gameObject.activeSelf)
            {
                _roomName = roomName;
                turnIndication.text = "1 / " + maxTurns;
                if (pic != null)
                {
                    avatarImage.sprite = pic;
                }
                _time = timeLeft;
                roomNameText.text = string.Format(LanguageManager.LoadText("MainScene", "ReceivedInvite"), invitedByName, Utils.GetRoomName(roomName));
                // Drawn once here so the label shows the time even when the countdown can't start
                // on an inactive object.
                UpdateTimeLabel();
                _lastTime = Time.realtimeSinceStartup;
                if (gameObject.activeSelf && gameObject.activeInHierarchy)
                {
                    StartCoroutine(Updatetime());
                }

                // Created before the request so the callback has a list to append to.
                InRoomPlayers = new List<FBFriend>();
                NetworkConnection.Instance.GetGameUsers(_roomName, GetGameUsersCallback);
            }
        }

        void GetGameUsersCallback(string data)
        {
            JSONNode json = JSON.Parse(data);

            if (json["result"]["code"].AsInt == 0)
            {
                Debug.Log("Backend: " + json["result"]["message"].ToString());

                // Each player in data is appended, and this object and its fourth ancestor are
                // switched on; an empty data array leaves both as they were.
                for (int i = 0; i < json["result"]["data"].Count; i++)
                {
                    FBFriend player = new FBFriend(json["result"]["data"][i]["fbid"].Value, json["result"]["data"][i]["name"].Value, json["result"]["data"][i]["picture"].Value);
                    InRoomPlayers.Add(player);

                    gameObject.SetActive(true);
                    // A hierarchy shallower than four parents makes this throw on a null parent.
                    transform.parent.parent.parent.parent.gameObject.SetActive(true);

                    // Run on ScreenManager, so the download isn't stopped when this object is
                    // disabled.
                    ScreenManager.Instance.StartCoroutine(player.DownloadPic());
                }
            }
            else
            {
                PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
            }
        }

        IEnumerator Updatetime()
        {
            while (_time > 0)
            {
                float deltaTime = Time.realtimeSinceStartup - _lastTime;
                _time -= deltaTime;

                UpdateTimeLabel();

                _lastTime = Time.realtimeSinceStartup;
                yield return 0;
            }
        }

        void UpdateTimeLabel()
        {
            // 3725.8 seconds gives 1, 2 and 5, drawn as "01:02:05".
            int hours = ((int)_time) / 3600;
            int minutes = (((int)_time) % 3600) / 60;
            int seconds = ((int)_time) % 60;

            _timeLabel.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
        }

        private void OnEnable()
        {
            // Less than one second left starts no countdown.
            if (_time < 1)
            {
                return;
            }
            StartCoroutine(Updatetime());
        }

        private void OnDisable()
        {
            StopCoroutine(Updatetime());
        }

        IEnumerator CheckInviteRoomState(Action nextAction)
        {
            // With this 120-second limit, PleaseWait hides itself and shows a connection popup if
            // no reply ends the wait sooner.
            SingletonMonoBehaviour<PleaseWait>.Instance.Show(120);

            // DevelopmentMode picks which of the two endpoints receives the status request.
            string url = SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://game-dev.example/game-data/index.php/games/getRoomStatus" : "https://game.example/game-data/index.php/games/getRoomStatus";

            WWWForm form = new WWWForm();

            form.AddField("room_name", RoomName);

            Dictionary<string, string> headers = form.headers;
            // The Token header carries the Facebook access token, so a current token must exist.
            headers.Add("Token", AccessToken.CurrentAccessToken.TokenString);

            WWW www = new WWW(url, form.data, headers);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                // The response bytes are decoded as ISO-8859-1 before JSON parsing.
                string data = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(www.bytes);

                JSONNode json = JSON.Parse(data);

                if (json["result"]["code"].AsInt == 0)
                {
                    SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                    // is_closed 0 means open; any other value counts as closed.
                    _isRoomOpen = json["result"]["data"]["is_closed"].AsInt == 0;

                    // nextAction runs only on success; every failure path just hides the overlay
                    // and shows a connection popup.
                    if (nextAction != null)
                    {
                        nextAction();
                    }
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
            }
        }

        public void Clicked()
        {
            StartCoroutine(CheckInviteRoomState(OpenInvitePopup));
        }

        void OpenInvitePopup()
        {
            if (!_isRoomOpen)
            {
                // RemoveInvite is passed as the popup's callback.
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "GameAlreadyStarted"),
                   RemoveInvite, "Ok", PopupType.Generic
               );
                return;
            }

            Debug.Log("Invite: Clicked on invite " + _roomName);
            SingletonMonoBehaviour<ReceivedInvitesPopup>.Instance.Open(this);
        }

        public void RemoveInvite()
        {
            // Stops the countdown and any pending status check on this entry before the screen
            // refresh.
            StopAllCoroutines();

            InitialScreen screen = ScreenManager.Instance.GetScreenTypeOf(typeof(InitialScreen)) as InitialScreen;
            if (screen != null)
            {
                screen.Refresh(string.Empty);
            }
        }

        public void AcceptInvite()
        {
            // Multiplayer mode and the accepted room name are stored in PersistentData before the
            // avatar screen opens.
            SingletonMonoBehaviour<PersistentData>.Instance.SetMultiplayer();
            SingletonMonoBehaviour<PersistentData>.Instance.AcceptedInviteRoomName = _roomName;

            AvatarChoseScreen screen = ScreenManager.Instance.GetScreenTypeOf(typeof(AvatarChoseScreen)) as AvatarChoseScreen;

            // Setup is called on the cast result directly, so an AvatarChoseScreen must be
            // registered with ScreenManager.
            screen.Setup();
            ScreenManager.Instance.ChangeScreen(screen);
        }

        public void DeclineInvite()
        {
            NetworkConnection.Instance.DeclineInvitation(_roomName, DeclineInvitationCallback);
        }

        void DeclineInvitationCallback(string data)
        {
            JSONNode json = JSON.Parse(data);

            if (json["result"]["code"].AsInt == 0)
            {
                // After the server accepts the decline, the client enters the room to abandon it.
                GameMultiplayerClient.Instance.EnterRoomAndAbandon(_roomName);
                Debug.Log("Backend: " + json["result"]["message"].ToString());
            }
            else
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
            }
        }
    }
}
