using UnityEngine;
using UnityEngine.UI;
using ProjectParadise;
using ExitGames.Client.Photon.LoadBalancing;

namespace ProjectParadise
{
    /// <summary>
    /// Classe para representar o slot dos 3 primeiros jogadores no ranking.
    /// </summary>
    public class Slot : MonoBehaviour
    {
        /// <summary>
        /// Every field is assigned in the inspector and filled by other code. This class holds no
        /// logic of its own.
        /// </summary>
        public GameObject _slot;
        public GameObject _waitText;
        public Text nameValue;
        public Text turnValue;
        public Text talentValue;
        public Text numberPosition;
        public Text timeText;
        public Image frame;
        public Image avatarImage;
        public Image onlineSign;
    }
}
