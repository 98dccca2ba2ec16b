using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    /// <summary>
    /// The main menu's top bar (the scene object "Top"): the player's gold, lives and level, the
    /// signed-in player's name and picture, and a line for the multiplayer connection status.
    /// </summary>
    public class TopLayer : SingletonMonoBehaviour<TopLayer>
    {
        [SerializeField]
        private Text _goldText;
        [SerializeField]
        private Text _livesText;
        [SerializeField]
        private Text _levelText;
        [SerializeField]
        private Text _playerNameText;
        [SerializeField]
        private Image _playerPicture;
        [SerializeField]
        private Text _photonStatus;

        public Text PhotonStatus
        {
            get { return _photonStatus; }
        }

        private void Start()
        {
            UpdateDataOnTop();
        }

        /// <summary>
        /// Re-reads the stored gold, lives and level.
        /// </summary>
        public void UpdateDataOnTop()
        {
            _goldText.text = Database.Instance.GetHardCurrency().ToString();
            _livesText.text = PlayerPrefs.GetInt(DatabaseConstants.LIVES).ToString();
            _levelText.text = Database.Instance.GetLevel().ToString();
        }

        /// <summary>
        /// Called once the multiplayer client is connected in the main menu: shows who is signed
        /// in along with the current data.
        /// </summary>
        public void InitialLogin()
        {
            _playerNameText.text = SingletonMonoBehaviour<PersistentData>.Instance.PlayerName;
            if (SingletonMonoBehaviour<PersistentData>.Instance.PlayerPicture != null)
            {
                _playerPicture.sprite = SingletonMonoBehaviour<PersistentData>.Instance.PlayerPicture;
            }
            UpdateDataOnTop();
        }
    }
}
