/*
 * Fills one global ranking row by copying the position, name and score strings into their three
 * labels.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class GlobalRankingPlayer : MonoBehaviour
    {
        [SerializeField]
        private Text position;
        [SerializeField]
        private Text name;
        [SerializeField]
        private Text score;

        public void Setup(string position, string name, string score)
        {
            this.position.text = position;
            // this.name is the label field, which hides the inherited object name; it isn't the
            // GameObject's name.
            this.name.text = name;
            this.score.text = score;
        }
    }
}
