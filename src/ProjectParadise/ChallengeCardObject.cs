/*
 * Fills a challenge card's UI with its description and gold reward. The description text is left
 * as it was when the card has none, and the common-gold label always reads 1x.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class ChallengeCardObject : MonoBehaviour
    {
        [SerializeField]
        private Text _description;
        [SerializeField]
        private Text _goldValue;
        [SerializeField]
        private Text _goldCommomValue;

        /// <summary>
        /// Gold is shown with an x suffix, so a card with Gold 3 reads "3x".
        /// </summary>
        public void Setup(ChallengeCard card)
        {
            if (card.Description != null)
                _description.text = card.Description;

            _goldValue.text = card.Gold.ToString() + "x";
            _goldCommomValue.text = "1" + "x";
        }
    }
}
