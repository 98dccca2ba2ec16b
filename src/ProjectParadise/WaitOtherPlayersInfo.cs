using UnityEngine;

namespace ProjectParadise
{
    /// <summary>
    /// The "waiting for the other players" panel of the gameplay scene. Opened with true while
    /// the room still waits for players to join, with false while the players present get ready.
    /// Only the master client is shown the force-start button.
    /// </summary>
    public class WaitOtherPlayersInfo : SingletonMonoBehaviour<WaitOtherPlayersInfo>
    {
        [SerializeField]
        private GameObject _panel;
        [SerializeField]
        private GameObject _waitingJoinMessage;
        [SerializeField]
        private GameObject _waitingReadyMessage;
        [SerializeField]
        private GameObject _forceStartButton;

        protected override void Awake()
        {
            base.Awake();
            Close();
        }

        public void Open(bool waitingJoin)
        {
            _waitingJoinMessage.SetActive(waitingJoin);
            _waitingReadyMessage.SetActive(!waitingJoin);
            _forceStartButton.SetActive(false);
            _panel.transform.SetAsLastSibling();
            _panel.SetActive(true);
        }

        public void Close()
        {
            _panel.SetActive(false);
        }

        public void ShowForceStartButton()
        {
            _forceStartButton.SetActive(true);
        }

        public void HideForceStartButton()
        {
            _forceStartButton.SetActive(false);
        }
    }
}
