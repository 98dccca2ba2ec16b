/*
 * Popup for an invite the player sent: Open shows the room name, the players already in the room
 * with empty placeholders after them, and a time label refreshed every frame until Close stops all
 * coroutines and hides the window. StartGame shows the wait indicator, asks the invite to start
 * the game and closes the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class SentInvitesPopup : SingletonMonoBehaviour<SentInvitesPopup>
    {
        [SerializeField]
        private GameObject _window;
        [SerializeField]
        private Text _gameName;
        [SerializeField]
        private Text _timeLabel;
        [SerializeField]
        private Text _playersNumber;
        [SerializeField]
        private Transform _playersGrid;
        [SerializeField]
        private GameObject background;

        [SerializeField]
        private List<InvitesPopupPlayerInfo> playerSlots = new List<InvitesPopupPlayerInfo>();
        [SerializeField]
        private List<GameObject> emptySlot = new List<GameObject>();

        private SentInvite _invite;

        private void Start()
        {
            Close();
        }

        public void Open(SentInvite invite)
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
            // Needs at least as many slots and placeholders as there are players in the room;
            // slots past that count are cleared and show their placeholder.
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
                playerSlots[i].playerName.text = string.Empty;
                playerSlots[i].playerPic.sprite = null;
            }
        }

        public void Close()
        {
            StopAllCoroutines();
            background.SetActive(false);
            _window.SetActive(false);
        }

        /// <summary>
        /// Runs until Close stops all coroutines.
        /// </summary>
        private IEnumerator UpdateTimeLabel()
        {
            while (true)
            {
                _timeLabel.text = _invite.FormatedTime;

                yield return 0;
            }
        }

        /// <summary>
        /// Unlike the received-invite popup, no room-status check is made before starting.
        /// </summary>
        public void StartGame()
        {
            SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
            _invite.StartGame();
            Close();
        }
    }
}
