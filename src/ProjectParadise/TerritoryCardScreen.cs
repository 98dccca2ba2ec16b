/*
 * Presents a business card and then a challenge card as animated overlays, filling the business
 * card's texts, requirement amounts and icons from the card data. ShowBusinessCard stores both
 * cards and a continuation, resets the card transforms, fills the business card and animates it
 * in, after a mentor tip when in the tutorial. SetChallengeValues later fills and slides in the
 * challenge card from the stored _challengeCard, so it relies on ShowBusinessCard having run
 * first. HideCard hides the overlays and then runs the stored continuation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class TerritoryCardScreen : SingletonMonoBehaviour<TerritoryCardScreen>
    {
        [SerializeField]
        private GameObject _territoryBusinessCardScreen;

        [SerializeField]
        private GameObject _businessCardObject;

        [SerializeField]
        private Text _businessName;

        [SerializeField]
        private GameObject _buttonCloseBusiness;

        [SerializeField]
        private Image _businessImage;

        [SerializeField]
        private GameObject _fabImageBusiness;

        [SerializeField]
        private Text _textDescription;

        [SerializeField]
        private Text[] _requirementsValues;

        [SerializeField]
        private Text _territoryReward;

        [SerializeField]
        private Image _territoryRewardImage;

        [SerializeField]
        private Image _maximizedResource1;

        [SerializeField]
        private Image _maximizedResource2;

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
        private GameObject _blolckWorld;

        [SerializeField]
        private GameObject _challengeCardObject;

        [SerializeField]
        private Text _descriptionChallenge;

        [SerializeField]
        private Text _goldValue;

        [SerializeField]
        private Text _goldCommomValue;

        [SerializeField]
        private GameObject _closeButton;

        [SerializeField]
        private Transform _anchorStart;

        [SerializeField]
        private Transform _anchorBusiness;

        [SerializeField]
        private Transform _anchorChallenge;

        [SerializeField]
        private GameObject _fabImage;

        [SerializeField]
        private Text _cardText;

        private BusinessCard _businessCard;

        private ChallengeCard _challengeCard;

        /// <summary>
        /// Continuation stored by ShowBusinessCard and invoked at the end of HideCard; when null,
        /// HideCard only hides.
        /// </summary>
        private UnityAction _nextAction;

        public void ShowBusinessCard(BusinessCard businessCard, ChallengeCard challengeCard, UnityAction action)
        {
            _nextAction = action;

            // ResetCards only moves and scales transforms, so calling it before the new cards are
            // stored is harmless.
            ResetCards();

            _businessCard = businessCard;
            _challengeCard = challengeCard;

            // The close button and its image stay hidden until the grow tween in
            // DoShowBusinessCard completes.
            _buttonCloseBusiness.SetActive(false);
            _fabImageBusiness.SetActive(false);

            FillBusinessCard();
            ShowCard();
        }

        private void ResetCards()
        {
            _businessCardObject.transform.position = _anchorStart.position;
            _challengeCardObject.transform.position = _anchorStart.position;

            // Nearly zero scale, so the DOScale(1f) in DoShowBusinessCard grows the card from
            // almost nothing.
            _businessCardObject.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            _fabImage.SetActive(false);
        }

        private void FillBusinessCard()
        {
            // The screen stays inactive while its contents change; DoShowBusinessCard activates
            // it. SetAsLastSibling draws this object above its UI siblings.
            _territoryBusinessCardScreen.SetActive(false);
            transform.SetAsLastSibling();

            _businessName.text = _businessCard.Name;
            _textDescription.text = _businessCard.Description;
            _businessImage.sprite = _businessCard.Icon;
            
            if(PersistentData.Instance.IsMultiplayer)
            {
                // With no local territory the method returns here, leaving requirement and reward
                // fields with their previous values and skipping gameObject.SetActive(true);
                // ShowBusinessCard still calls ShowCard afterwards.
                if (GameManager.Instance.LocalPlayer.MyTerritory == null)
                    return;

                _businessCard.SetupRequiredValues(GameManager.Instance.LocalPlayer.MyTerritory);
            }
            else{
                // Offline, requirements are computed against the territory of the card owner's
                // partner.
                _businessCard.SetupRequiredValues(_businessCard.BusinessOwner.Partner.MyTerritory);
            }

            // Only the first two required resources are shown. A total of 0 or less gives an empty
            // label instead of "+0"; a total of 3 gives "+3".
            if (_businessCard.RequiredResources[0].TotalRequired > 0)
            {
                _requirementsValues[0].text = "+" + _businessCard.RequiredResources[0].TotalRequired;
            }
            else
            {
                _requirementsValues[0].text = string.Empty;
            }

            if (_businessCard.RequiredResources[1].TotalRequired > 0)
            {
                _requirementsValues[1].text = "+" + _businessCard.RequiredResources[1].TotalRequired;
            }
            else
            {
                _requirementsValues[1].text = string.Empty;
            }

            // Icons are set even when the matching amount label is empty.
            _maximizedResource1.sprite = GetResourceImage(_businessCard.RequiredResources[0].R.N);
            _maximizedResource2.sprite = GetResourceImage(_businessCard.RequiredResources[1].R.N);

            _territoryRewardImage.sprite = GetResourceImage(_businessCard.RewardResource.R.N);
            // The reward always gets a "+" prefix, so a quantity of 0 shows "+0".
            _territoryReward.text = "+" + _businessCard.RewardResource.Q;

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Lowercases the name and tests substrings in a fixed order, so the first match wins:
        /// "Natural Resources" gives the natural sprite. A name matching none of the five falls
        /// back to the talent sprite.
        /// </summary>
        private Sprite GetResourceImage(string name)
        {
            if (name.ToLower().Contains("technology"))
            {
                return _resourceTechnology;
            }
            else if (name.ToLower().Contains("natural"))
            {
                return _resourceNatural;
            }
            else if (name.ToLower().Contains("knowledge"))
            {
                return _resourceKnowledge;
            }
            else if (name.ToLower().Contains("people"))
            {
                return _resourcePeople;
            }
            else if (name.ToLower().Contains("talent"))
            {
                return _resourceTalent;
            }

            return _resourceTalent;
        }

        private void ShowCard()
        {
            if (PersistentData.Instance.IsTutorial)
            {
                // In the tutorial the card animation waits for the mentor tip's callback.
                MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "BusinessCardPresentation1"), () => { DoShowBusinessCard(); }, MentorType.NORMAL);
            }
            else
            {
                DoShowBusinessCard();
            }
        }

        private void DoShowBusinessCard()
        {
            _cardText.gameObject.SetActive(true);
            _cardText.text = LanguageManager.LoadText("General", "BusinessCard");
            _blolckWorld.SetActive(true);
            // The card jumps to the challenge anchor and then moves to the start anchor in 0.3s
            // while growing to full size in 0.5s. The close controls appear only when the slower
            // scale tween finishes.
            _businessCardObject.transform.position = _anchorChallenge.position;
            _territoryBusinessCardScreen.SetActive(true);
            _businessCardObject.transform.DOScale(1f, 0.5f).OnComplete(() =>
            {
                _buttonCloseBusiness.SetActive(true);
                _fabImageBusiness.SetActive(true);
            });
            _businessCardObject.transform.DOMove(_anchorStart.position, 0.3f);
        }

        public void HideCard()
        {
            _territoryBusinessCardScreen.SetActive(false);
            // _cardText is not hidden here; Close does that separately.
            _challengeCardObject.SetActive(false);
            _closeButton.SetActive(false);
            _blolckWorld.SetActive(false);

            if (_nextAction != null)
            {
                _nextAction();
            }
        }

        /// <summary>
        /// Reads _challengeCard stored by ShowBusinessCard. With Gold 3 the label reads "3X", and
        /// the common value is fixed at "1X".
        /// </summary>
        public void SetChallengeValues()
        {
            _fabImageBusiness.SetActive(false);
            _buttonCloseBusiness.SetActive(false);
            _descriptionChallenge.text = _challengeCard.Description;
            _goldValue.text =string.Empty + _challengeCard.Gold + "X";
            _goldCommomValue.text = "1X";

            if (PersistentData.Instance.IsTutorial)
            {
                MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "PresentChallengeCard"), () => { ShowChallengeCard(); }, MentorType.NORMAL);
            }
            else
            {
                ShowChallengeCard();
            }
        }

        /// <summary>
        /// Slides the business card to its side anchor and launches the challenge card from the
        /// spot where the business card stands at this moment, before its move tween has advanced.
        /// </summary>
        private void ShowChallengeCard()
        {
            _fabImageBusiness.SetActive(false);
            _cardText.text = LanguageManager.LoadText("General", "ChallengeCard");
            _businessCardObject.transform.DOMove(_anchorBusiness.position, 0.3f);
            _businessCardObject.transform.DOPunchScale(new Vector3(0.06f, 0, 0), 0.5f, 10, 1);

            // The challenge card starts on top of the business card and then moves out to the
            // challenge anchor.
            _challengeCardObject.transform.position = _businessCardObject.transform.position;
            _challengeCardObject.SetActive(true);
            _challengeCardObject.transform.DOMove(_anchorChallenge.position, 0.3f).OnComplete(() =>
            {
                _fabImage.SetActive(true);
                _closeButton.SetActive(true);
            });
            _challengeCardObject.transform.DOPunchScale(new Vector3(0.06f, 0, 0), 0.5f, 10, 1);
            
            // Outside the tutorial the close controls appear at once. In the tutorial they appear
            // only when the challenge card's move completes.
            if (!PersistentData.Instance.IsTutorial)
            {
                _fabImage.SetActive(true);
                _closeButton.SetActive(true);
            }
        }

        /// <summary>
        /// Only hides the caption text that DoShowBusinessCard turned on.
        /// </summary>
        public void Close()
        {
            _cardText.gameObject.SetActive(false);
        }
    }
}
