/*
 * Shows one invitation this player sent: room name, own picture, turn text and a real-time
 * countdown. Init stores the room and actor id, starts Updatetime, which subtracts unscaled
 * elapsed seconds each frame and draws hh:mm:ss, and asks NetworkConnection for the room's
 * players. GetGameUsersCallback collects those players as FBFriend entries whose pictures download
 * on ScreenManager. Clicked hands the entry to SentInvitesPopup, and StartGame rejoins the room
 * with the stored actor id.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using SimpleJSON;

namespace ProjectParadise
{
    public class SentInvite : MonoBehaviour
    {

        [SerializeField]
        Text _text;
        [SerializeField]
        Text _timeLabel;
        [SerializeField]
        Image avatarImage;
        [SerializeField]
        Text turnIndication;

        float _time = 0;
        float _lastTime;
        string _roomName;
        int _actorId;

        public string RoomName
        {
            get
            {
                return _roomName;
            }
        }

        public string FormatedTime
        {
            get
            {
                return _timeLabel.text;
            }
        }

        public List<FBFriend> InRoomPlayers { get; private set; }

        public void Init(string roomName, int actorId, string invitedByName, int maxTurn, string maxPlayers, int acceptedNumber, int timeLeft)
        {
            this._roomName = roomName;
            _time = timeLeft;
            _text.text = Utils.GetRoomName(roomName);
            UpdateTimeLabel();
            this._actorId = actorId;
            // Drawn with no space after the slash, so a maxTurn of 120 shows "1 /120".
            turnIndication.text = "1 /" + maxTurn;
            // A sent invite shows the local player's own picture.
            avatarImage.sprite = SingletonMonoBehaviour<PersistentData>.Instance.PlayerPicture;
            _lastTime = Time.realtimeSinceStartup;

            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine(Updatetime());
            }

            // Created before the request so the callback has a list to append to.
            InRoomPlayers = new List<FBFriend>();
            NetworkConnection.Instance.GetGameUsers(_roomName, GetGameUsersCallback);
        }

        void GetGameUsersCallback(string data)
        {
            JSONNode json = JSON.Parse(data);

            if (json["result"]["code"].AsInt == 0)
            {
                for (int i = 0; i < json["result"]["data"].Count; i++)
                {
                    FBFriend player = new FBFriend(json["result"]["data"][i]["fbid"].Value, json["result"]["data"][i]["name"].Value, json["result"]["data"][i]["picture"].Value);
                    InRoomPlayers.Add(player);
                    // The fourth ancestor is switched on once per player; an empty data array
                    // leaves it as it was, and a shallower hierarchy throws on a null parent.
                    transform.parent.parent.parent.parent.gameObject.SetActive(true);

                    // Run on ScreenManager, so the download isn't stopped when this object is
                    // disabled.
                    ScreenManager.Instance.StartCoroutine(player.DownloadPic());
                }
            }
            else
            {
                // A nonzero result code only shows a connection popup and leaves the list empty.
                PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
            }
        }

        private IEnumerator Updatetime()
        {
            while (_time > 0)
            {
                // If 0.5 seconds passed since the last frame, 100 seconds left become 99.5.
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

        public void Clicked()
        {
            SingletonMonoBehaviour<SentInvitesPopup>.Instance.Open(this);
        }

        public void StartGame()
        {
            // Rejoins with the actor id given to Init.
            GameMultiplayerClient.Instance.RejoinRoom(_roomName, _actorId);
        }
    }
}
