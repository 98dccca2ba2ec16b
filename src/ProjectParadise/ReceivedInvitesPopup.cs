/*
 * Popup for an invite the player received: Open fills the room name, player slots and a time label
 * refreshed every frame. Accept and Decline first run CheckInviteRoomState, which shows a wait
 * indicator, asks the backend for the room status, stores it in _isRoomOpen and then calls the
 * chosen action. On a failed request or an error code it shows a connection-problem popup and the
 * action is skipped. Close stops all coroutines and hides the window and background.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class ReceivedInvitesPopup : SingletonMonoBehaviour<ReceivedInvitesPopup>
    {
        [SerializeField]
        private GameObject _window;
        [SerializeField]
        private Text _gameName;
        [SerializeField]
        private Text _timeLabel;
        [SerializeField]
        private Transform _playersGrid;
        [SerializeField]
        private GameObject background;

        [SerializeField]
        private List<InvitesPopupPlayerInfo> playerSlots = new List<InvitesPopupPlayerInfo>();
        [SerializeField]
        private List<GameObject> emptySlot = new List<GameObject>();

        /// <summary>
        /// Written by CheckInviteRoomState just before it calls the accept or decline action, which
        /// reads it at once.
        /// </summary>
        private bool _isRoomOpen;

        private Invite _invite;

        private void Start()
        {
            Close();
        }

        public void Open(Invite invite)
        {
            _invite = invite;
            _gameName.text = Utils.GetRoomName(_invite.RoomName);
            _window.SetActive(true);
            background.SetActive(true);
            FillPlayersList();
            StartCoroutine(UpdateTimeLabel());
        }

        private void FillPlayersList()
        {
            // Assumes the scene provides at least as many slots as there are players in the room.
            // Slots beyond that count are cleared and show their empty placeholder.
            for (int i = 0; i < _invite.InRoomPlayers.Count; i++)
            {
                emptySlot[i].SetActive(false);
                var playerInfo = playerSlots[i].GetComponent<InvitesPopupPlayerInfo>();
                playerInfo.playerName.text = _invite.InRoomPlayers[i].Name;
                playerInfo.playerPic.sprite = _invite.InRoomPlayers[i].Picture;
            }
            for (int i = _invite.InRoomPlayers.Count; i < playerSlots.Count && i < emptySlot.Count; i++)
            {
                emptySlot[i].SetActive(true);
                var playerInfo = playerSlots[i].GetComponent<InvitesPopupPlayerInfo>();
                playerInfo.playerName.text = "";
                playerInfo.playerPic.sprite = null;
            }
        }

        public void Close()
        {
            StopAllCoroutines();
            background.SetActive(false);
            _window.SetActive(false);
        }

        /// <summary>
        /// Copies the invite's formatted time into the label every frame; it never ends by itself,
        /// so Close's StopAllCoroutines is what stops it.
        /// </summary>
        private IEnumerator UpdateTimeLabel()
        {            
            while (true)
            {                
                _timeLabel.text = _invite.FormatedTime;                

                yield return 0;
            }
        }

        public void AcceptInvite()
        {
            StartCoroutine(CheckInviteRoomState(DoAcceptInvite));
        }

        /// <summary>
        /// If the room has closed, the player is told the game already started and the invite is
        /// removed on confirming; otherwise the invite is accepted and the popup closes.
        /// </summary>
        private void DoAcceptInvite()
        {
            if (!_isRoomOpen)
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open("", LanguageManager.LoadText("Popup", "GameAlreadyStarted"), () => 
                {
                    RemoveInvite();
                }, "Ok", PopupType.Generic);

                return;
            }

            _invite.AcceptInvite();
            Close();
        }

        private IEnumerator CheckInviteRoomState(Action nextAction)
        {
            // Each branch below hides the wait indicator again.
            SingletonMonoBehaviour<PleaseWait>.Instance.Show(120f);
            // DevelopmentMode picks which backend host receives the status request.
            string url = SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://game-backend-dev.example/game-data/index.php/games/getRoomStatus" :
                "https://game-backend.example/game-data/index.php/games/getRoomStatus";

            WWWForm form = new WWWForm();
            form.AddField("room_name", _invite.RoomName);

            Dictionary<string, string> headers = form.headers;
            headers.Add("Token", Facebook.Unity.AccessToken.CurrentAccessToken.TokenString);

            WWW www = new WWW(url, form.data, headers);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                // The reply bytes are decoded as ISO-8859-1 before JSON parsing.
                string data = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(www.bytes);

                SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(data);

                if (json["result"]["code"].AsInt == 0)
                {
                    SingletonMonoBehaviour<PleaseWait>.Instance.Hide();

                    // Any is_closed value other than 0 counts as closed.
                    _isRoomOpen = (json["result"]["data"]["is_closed"].AsInt == 0);
                    if (nextAction != null)
                        nextAction();
                }
                else
                {
                    SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                    SingletonMonoBehaviour<PopUpManager>.Instance.Open("", LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
                    Debug.LogError("ERROR ON CLOSE ROOM, " + json["result"]["code"].AsInt + " - " + json["result"]["message"].Value);
                }
            }
            else
            {
                SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                SingletonMonoBehaviour<PopUpManager>.Instance.Open("", LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
            }
        }

        public void DeclineInvite()
        {
            StartCoroutine(CheckInviteRoomState(DoDeclineInvite));
        }

        /// <summary>
        /// A closed room only removes the invite; an open one sends the decline first.
        /// </summary>
        private void DoDeclineInvite()
        {
            if (!_isRoomOpen)
            {
                RemoveInvite();
                return;
            }

            _invite.DeclineInvite();
            Close();
        }

        private void RemoveInvite()
        {
            _invite.RemoveInvite();
            Close();
        }
    }
}
