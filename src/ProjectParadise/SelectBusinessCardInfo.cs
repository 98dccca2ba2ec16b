/*
 * Fills a business-card detail panel from a BusinessCard: name, description, picture, one icon and
 * amount per required resource, and the territory reward. Resource icons come from
 * GetResourceImage, which picks one of five serialized sprites by text found in the resource name.
 * Also toggles a tutorial hand over the resource section.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise {
    public class SelectBusinessCardInfo : MonoBehaviour {

        [SerializeField]
        private Sprite _resourceTechnology;
        [SerializeField]
        private Sprite _resourceNatural;
        [SerializeField]
        private Sprite _resourceKnowledge;
        [SerializeField]
        private Sprite _resourceTalent;
        [SerializeField]
        private Sprite _resourcePeople;

        [SerializeField]
        private Image _cardImage;
        [SerializeField]
        private Text _cardName;
        [SerializeField]
        private Text _cardDescription;
        [SerializeField]
        private Image[] _requirimentIcon;
        [SerializeField]
        private Text[] _requirimentText;
        [SerializeField]
        private Image _territoryRewardIcon;
        [SerializeField]
        private Text _territoryRewardText;
        [SerializeField]
        private GameObject _tutorialResourcesHand;

        public void FillInformation(BusinessCard card) {
            _cardName.text = card.Name;
            _cardDescription.text = card.Description;
            _cardImage.sprite = card.Icon;

            // Expects the icon and text arrays to hold at least as many entries as
            // RequiredResources; entry i goes to slot i with its Q shown after a plus sign.
            for (int i = 0; i < card.RequiredResources.Count; i++) {
                _requirimentIcon[i].overrideSprite = GetResourceImage(card.RequiredResources[i].R.N);
                _requirimentText[i].text = "+" + card.RequiredResources[i].Q;
            }

            _territoryRewardIcon.overrideSprite = GetResourceImage(card.RewardResource.R.N);
            _territoryRewardText.text = "+" + card.RewardResource.Q;
        }

        /// <summary>
        /// Case-insensitive substring match tried in order technology, natural, knowledge, people,
        /// talent; the first hit wins and anything else falls back to the talent sprite. Example:
        /// "Natural Resource" lowercases to contain "natural" and returns _resourceNatural.
        /// </summary>
        private Sprite GetResourceImage(string name) {
            if (name.ToLower().Contains("technology")) {
                return _resourceTechnology;
            } else if (name.ToLower().Contains("natural")) {
                return _resourceNatural;
            } else if (name.ToLower().Contains("knowledge")) {
                return _resourceKnowledge;
            } else if (name.ToLower().Contains("people")) {
                return _resourcePeople;
            } else if (name.ToLower().Contains("talent")) {
                return _resourceTalent;
            } else {
                return _resourceTalent;
            }
        }

        public void OpenTutorialResourcesHand() {
            _tutorialResourcesHand.SetActive(true);
        }

        public void CloseTutorialResourcesHand() {
            _tutorialResourcesHand.SetActive(false);
        }
    }
}
