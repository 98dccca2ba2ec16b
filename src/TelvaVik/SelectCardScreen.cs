/*
 * Runs the card-draw popup for business, insight and challenge cards. An Open or Select call picks
 * the card row and arrow, records the player and a follow-up action, and in multiplayer fetches or
 * draws the card id; then AnimateCards flies the row in. Once the tweens finish, the player has 15
 * seconds to pick before an index is chosen at random, and SelectedCard draws the card for that
 * player. A chain of iTween callbacks, named by string, hides the other cards, flips the chosen
 * one to show its face, centres and enlarges it, and ActivateCloseButton decides how it leaves.
 * Close or the all-territories path flies the card off and ends in Continue, which resets the
 * popup and runs the stored action once, or in the tutorial moves the tutorial on instead.
 */
using UnityEngine;
using System;
using System.Collections;
using ProjectParadise;
using Screen = UnityEngine.Screen;

namespace TelvaVik
{
    public class SelectCardScreen : MonoBehaviour
    {
        public GameObject panel;

        /// <summary>
        /// Points at whichever of the three card arrays the current selection uses; every animation
        /// step and _selectedCard index into it.
        /// </summary>
        private GameObject[] _cards = null;
        public GameObject[] businessCards;
        public GameObject[] insightCards;
        public GameObject[] challengeCards;
        public GameObject businessCardParent;
        public GameObject insightCardParent;
        public GameObject challengeCardParent;		
		/// <summary>
		/// Blocks SelectedCard while true. It is set when a row opens so clicks during the fly-in
		/// are ignored, cleared by AnimationCompleted, and set again by the first accepted pick so
		/// later clicks and timers return early.
		/// </summary>
		private bool _selected = false;
        private Player _selectingPlayer = null;
        /// <summary>
        /// Callback run by Continue outside the tutorial; it is cleared before it is invoked.
        /// </summary>
        private UnityEngine.Events.UnityAction _nextAction = null;
		public GameObject closeButton;
        /// <summary>
        /// Index into _cards of the chosen card, read by every highlight and close step.
        /// </summary>
        private int _selectedCard;
        /// <summary>
        /// Card ids fetched or drawn before selection in multiplayer. SelectedCard draws one only
        /// when these are still empty, and it clears the business and challenge ids after use.
        /// </summary>
        private string _selectedBusinessCardId = null;
        private string _selectedChallengeCardId = null;
        private CardType _cardType;
        private InsightCard _insightCard = null;
        private string _insightId = null;
        [SerializeField] private GameObject _backgroundCards = null;
        [SerializeField] private Transform _parentPlayersCard = null;
        [SerializeField] private Transform _panelTerritory = null;
        [SerializeField] private GameObject _buttonAllTerritory = null;
        [SerializeField] private GameObject _arrowBusiness = null;
        [SerializeField] private GameObject _arrowChallenge = null;
        [SerializeField] private GameObject _arrowInsight = null;
        [SerializeField] private Transform _anchorArrows = null;

        private void Start()
        {
            Reset();
        }
				
        /// <summary>
        /// Returns every card to its hidden start: scale 0.5 (0.4 for insight), no rotation, and a
        /// local x of -3000. Any iTween component is destroyed so a tween still running cannot keep
        /// moving the card after the reset.
        /// </summary>
        private void Reset()
        {
            _buttonAllTerritory.SetActive(false);
			
            for (int i = 0; i < businessCards.Length; i++)
            {
                businessCards[i].transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                businessCards[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                businessCards[i].transform.localPosition = new Vector3(-3000, 0, 0);
                // Child 0 is turned on by HighlightSecondStep at mid-flip, so the next draw starts
                // with it hidden.
                businessCards[i].transform.GetChild(0).gameObject.SetActive(false);
                iTween tween = businessCards[i].GetComponent<iTween>();
				
                if (tween != null)
                {
                    Destroy(tween);
                }
            }

            for (int i = 0; i < insightCards.Length; i++)
            {
                insightCards[i].transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                insightCards[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                insightCards[i].transform.localPosition = new Vector3(-3000, 0, 0);
                insightCards[i].transform.GetChild(0).gameObject.SetActive(false);
                // Insight cards also clear their own state through InsightCardObject.Reset.
                insightCards[i].GetComponent<InsightCardObject>().Reset();
                iTween tween = insightCards[i].GetComponent<iTween>();

                if (tween != null)
                {
                    Destroy(tween);
                }
            }

            for (int i = 0; i < challengeCards.Length; i++)
            {
                challengeCards[i].transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                challengeCards[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                challengeCards[i].transform.localPosition = new Vector3(-3000, 0, 0);
                challengeCards[i].transform.GetChild(0).gameObject.SetActive(false);
                iTween tween = challengeCards[i].GetComponent<iTween>();

                if (tween != null)
                {
                    Destroy(tween);
                }
            }

            // Translate is relative, so a shown arrow is pushed 3000 units further left from
            // wherever an Open method moved it to _anchorArrows.
            if (_arrowBusiness.activeSelf)
                _arrowBusiness.transform.Translate(-3000, 0, 0);

            if (_arrowChallenge.activeSelf)
                _arrowChallenge.transform.Translate(-3000, 0, 0);

            if (_arrowInsight.activeSelf)
                _arrowInsight.transform.Translate(-3000, 0, 0);

            businessCardParent.SetActive(false);
            insightCardParent.SetActive(false);
            challengeCardParent.SetActive(false);
            // The background is turned back on here because AllTerritoriesClosed hides it.
            _backgroundCards.SetActive(true);

            closeButton.SetActive(false);
            panel.SetActive(false);
        }

        /// <summary>
        /// Opens the business row. In multiplayer it uses the business id stored for the local
        /// player if there is one and flies the cards in at once; otherwise GetBusinessCardId waits
        /// its turn to draw and only then animates. Offline, the card is drawn later in
        /// SelectedCard.
        /// </summary>
        public void OpenSelectBusinessCard(Player p, UnityEngine.Events.UnityAction action)
        {
            businessCardParent.SetActive(true);
            insightCardParent.SetActive(false);
            challengeCardParent.SetActive(false);

            iTween.MoveTo(_arrowBusiness, _anchorArrows.position, 0.5f);

            _cards = businessCards;
            _cardType = CardType.Business;
            _selected = true;
            _selectingPlayer = p;
            _nextAction = action;			

            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                _selectedBusinessCardId = GameMultiplayerClient.Instance.GetPlayerBusinessCard(GameMultiplayerClient.Instance.LocalPlayerId);

                if (string.IsNullOrEmpty(_selectedBusinessCardId))
                {
                    StartCoroutine(GetBusinessCardId());
                }
                else
                {
                    AnimateCards();
                }
            }
            else
            {
                AnimateCards();
            }
        }

        /// <summary>
        /// Opens the insight row and moves the players' card parent to the end of its sibling
        /// order. In multiplayer it takes any insight id stored for the local player, and
        /// SelectedCard draws one if it is still empty.
        /// </summary>
        public void OpenSelectInsightCard(Player p, UnityEngine.Events.UnityAction action)
        {
            businessCardParent.SetActive(false);
            insightCardParent.SetActive(true);
            challengeCardParent.SetActive(false);
            _parentPlayersCard.SetAsLastSibling();

            iTween.MoveTo(_arrowInsight, _anchorArrows.position, 0.5f);

            _cards = insightCards;
            _cardType = CardType.Insight;
            _selected = true;
            _selectingPlayer = p;
            _nextAction = action;


            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                _insightId = GameMultiplayerClient.Instance.GetPlayerInsightCard(GameMultiplayerClient.Instance.LocalPlayer);
            }

            AnimateCards();
        }

        /// <summary>
        /// Multiplayer-only variant that shows the business row without moving an arrow or setting
        /// _selected. It reads the local player's selected business id and publishes it again as
        /// the local business card before animating; challengeCardParent is left as it is.
        /// </summary>
        public void SelectBusinessCardInGameOnline(Player p, UnityEngine.Events.UnityAction action)
        {
            if (!SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer) return;

            _cardType = CardType.Business;

            businessCardParent.SetActive(true);
            insightCardParent.SetActive(false);
            _cards = businessCards;
            _selectingPlayer = p;

            _selectedBusinessCardId = GameMultiplayerClient.Instance.GetPlayerSelectedBusinessCard(GameMultiplayerClient.Instance.LocalPlayer);
            GameMultiplayerClient.Instance.SetLocalPlayerBusinessCard(_selectedBusinessCardId);
            _nextAction = action;

            AnimateCards();
        }

        /// <summary>
        /// Opens the challenge row; offline, the card is drawn in SelectedCard.
        /// </summary>
        public void SelectChallengeCard(Player p, UnityEngine.Events.UnityAction action)
        {
            businessCardParent.SetActive(false);
            insightCardParent.SetActive(false);
            challengeCardParent.SetActive(true);

            iTween.MoveTo(_arrowChallenge, _anchorArrows.position, 0.5f);

            _cards = challengeCards;
            _cardType = CardType.Challenge;
            _selected = true;
            _selectingPlayer = p;
            _nextAction = action;

            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                _selectedChallengeCardId = GameMultiplayerClient.Instance.GetPlayerChallengeCard(GameMultiplayerClient.Instance.LocalPlayerId);

                // With no stored challenge id, a card is drawn and published first. The cards are
                // dealt either way.
                if (_selectedChallengeCardId == null)
                {
                    _selectedChallengeCardId = GameManager.Instance.ChallengeDeck.DrawCardOnline();
                    GameMultiplayerClient.Instance.SetLocalPlayerChallengeCard(_selectedChallengeCardId);
                }
                AnimateCards();
            }
            else
            {
                AnimateCards();
            }
        }

        /// <summary>
        /// Takes turns with the other players through a shared index. The local player first
        /// publishes index 0, then reads the index back every 0.3 seconds. When
        /// LocalPlayerCanGetCard allows it and this player has not drawn yet, it draws a business
        /// card for its level and a challenge card, publishes both ids, and publishes the index
        /// plus one. While it may not draw, it reloads the business deck. The loop ends when the
        /// index reaches the room's player count, for example 3 with three players, and only then
        /// are the cards animated.
        /// </summary>
        IEnumerator GetBusinessCardId()
        {
            int indexPlayer = 0;
            GameMultiplayerClient.Instance.LocalPlayerGotCard(indexPlayer);
            bool waiting = true;

            while (indexPlayer < GameMultiplayerClient.Instance.NumberOfPlayersInRoom)
            {
                // The local counter is overwritten by the shared index on each pass, so the
                // increment below only affects the value it publishes.
                indexPlayer = GameMultiplayerClient.Instance.GetSelectCardIndex();

                if (GameMultiplayerClient.Instance.LocalPlayerCanGetCard())
                {
                    if (waiting)
                    {
                        _selectedBusinessCardId = GameManager.Instance.BusinessDeck.DrawBusinessCardOnline(_selectingPlayer.Level);
                        indexPlayer++;
                        GameMultiplayerClient.Instance.LocalPlayerGotCard(indexPlayer);

                        GameMultiplayerClient.Instance.SetLocalPlayerBusinessCard(_selectedBusinessCardId);

                        _selectedChallengeCardId = GameManager.Instance.ChallengeDeck.DrawCardOnline();
                        GameMultiplayerClient.Instance.SetLocalPlayerChallengeCard(_selectedChallengeCardId);

                        waiting = false;
                    }
                }
                else
                {
                    GameManager.Instance.LoadBusinessDeck();
                }
				
                yield return new WaitForSeconds(0.3f);
            }
            AnimateCards();
        }

        /// <summary>
        /// Brings the popup to the front, then slides each card from its reset position to a local
        /// x of 600 * i - 600. Three cards land at -600, 0 and 600, each after a 0.5 second delay
        /// and over one second.
        /// </summary>
        private void AnimateCards()
        {
            transform.SetAsLastSibling();
            panel.SetActive(true);
            AudioController.Play("0038_credit_card_pick_2");

            for (int i = 0; i < _cards.Length; i++)
            {
                int x = 600;
                int xAfterPosition = (x * i) - x;

                Hashtable hash = new Hashtable();
                hash.Add("delay", 0.5f);
                hash.Add("x", xAfterPosition);
                // The completion callback is set on every card's tween, so AnimationCompleted runs
                // once per card.
                hash.Add("oncompletetarget", gameObject);
                hash.Add("oncomplete", "AnimationCompleted");
                hash.Add ("islocal", true);
                hash.Add("time", 1);

                iTween.MoveTo(_cards[i], hash);
            }
        }

        /// <summary>
        /// Re-enables selection after the fly-in and starts the 15 second auto-pick timer. Because
        /// it runs once per card, several timers can be pending, and only the first call to reach
        /// SelectedCard while _selected is false takes effect.
        /// </summary>
        private void AnimationCompleted()
        {
            _selected = false;
            StartCoroutine(WaitToSelectCard());
        }

        IEnumerator WaitToSelectCard()
        {
            yield return new WaitForSeconds(15f);
            // Random.Range with int bounds excludes the upper one, so the auto-pick is index 0, 1
            // or 2.
            SelectedCard(UnityEngine.Random.Range(0, 3));
        }

        /// <summary>
        /// Accepts one pick per opening and draws the card for it. In multiplayer it uses the id
        /// fetched at opening or draws and publishes one now; offline, the player or deck draws
        /// locally. The result is stored on the player for business and challenge cards, or in
        /// _insightCard for insight cards, for HighlightSecondStep to display.
        /// </summary>
        public void SelectedCard(int index)
        {
            if (_selected) return;
			
            StopCoroutine(WaitToSelectCard());
            _selectedCard = index;
            _selected = true;
			
			if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
			{
				SingletonMonoBehaviour<MentorManager>.Instance.CloseMentorTip();
			}
            
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                switch (_cardType)
                {
                    case CardType.Business:                        

                        if (string.IsNullOrEmpty(_selectedBusinessCardId))
                        {
                            _selectedBusinessCardId = GameManager.Instance.BusinessDeck.DrawBusinessCardOnline(_selectingPlayer.Level);
                        }

                        _selectingPlayer.DrawBusinessCardOnline(_selectedBusinessCardId);
                        GameMultiplayerClient.Instance.SetLocalPlayerBusinessCard(_selectedBusinessCardId);
                        // Cleared so the next opening fetches or draws a fresh id instead of
                        // reusing this one.
                        _selectedBusinessCardId = null;
                        break;
                    case CardType.Insight:
                        if (string.IsNullOrEmpty(_insightId))
                        {
                            _insightId = GameManager.Instance.InsightDeck.DrawCardOnline();
                            GameMultiplayerClient.Instance.SetPlayerInsightCard(GameMultiplayerClient.Instance.LocalPlayer, _insightId);
                        }

                        _insightCard = GameManager.Instance.InsightDeck.GetCard(_insightId) as InsightCard;

                        // Insight in multiplayer only marks the local player's state as
                        // Apply_Insight here; the rewards go out later through
                        // InsightCardObject.SendRewards.
                        GameMultiplayerClient.Instance.SetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.LocalPlayer, PlayerCompleteBusinessState.Apply_Insight);

                        break;
                    case CardType.Challenge:
                        if (_selectedChallengeCardId == null)
                        {
                            _selectedChallengeCardId = GameManager.Instance.ChallengeDeck.DrawChallengeCardOnline(GameManager.Instance.GameDuration);
                            GameMultiplayerClient.Instance.SetLocalPlayerChallengeCard(_selectedChallengeCardId);
                        }


                        _selectingPlayer.DrawChallengeCardOnline(_selectedChallengeCardId);
                        _selectedChallengeCardId = null;
                        break;
                }
            }
            else
            {
                switch (_cardType)
                {
                    case CardType.Business:
                        _selectingPlayer.DrawBusinessCard();
                        break;
                    case CardType.Insight:
                        _insightCard = GameManager.Instance.InsightDeck.DrawCard() as InsightCard;
                        _parentPlayersCard.SetAsLastSibling();
                        break;
                    case CardType.Challenge:
                        _selectingPlayer.DrawChallengeCard();
                        break;
                }
            }

            AudioController.Play("0024_console_style_ui_05");
            HighlightSelectedCard();
        }

        /// <summary>
        /// Sends every card except the chosen one up past the top, to a local y of Screen.height +
        /// 1000, then starts the flip of the chosen card.
        /// </summary>
        private void HighlightSelectedCard()
        {
            for (int i = 0; i < _cards.Length; i++)
            {
                if (i != _selectedCard)
                {
                    Hashtable hash = new Hashtable();
                    hash.Add("y", Screen.height + 1000);
                    hash.Add("easetype", "linear");
                    hash.Add("islocal", true);
                    hash.Add("time", 0.5f);
					
                    iTween.MoveTo(_cards[i], hash);
                }
            }

            HighlightFirstStep();
        }

        /// <summary>
        /// First half of the flip: after 0.2 seconds the card turns to 90 degrees about y, edge-on,
        /// in 0.25 seconds.
        /// </summary>
        private void HighlightFirstStep()
        {
            Hashtable hash = new Hashtable();
            hash.Add("delay", 0.2f);
            hash.Add("y", 90);
            hash.Add("easetype", "linear");
            hash.Add("islocal", true);
            hash.Add("time", 0.25f);
            hash.Add("oncompletetarget", gameObject);
            hash.Add("oncomplete", "HighlightSecondStep");

            iTween.RotateTo(_cards[_selectedCard], hash);
        }

        /// <summary>
        /// At 90 degrees the face child is shown and filled with the drawn card's data, so the
        /// change happens while the card is edge-on; the card then turns on to 180 degrees.
        /// </summary>
        private void HighlightSecondStep()
        {
            _cards[_selectedCard].transform.GetChild(0).gameObject.SetActive(true);
            AudioController.Play("0047_cards_flip_card");

            switch (_cardType)
            {
                case CardType.Business:
                    _cards[_selectedCard].GetComponent<SelectBusinessCardInfo>().FillInformation(_selectingPlayer.MyBusinessCard);
                    break;
                case CardType.Insight:
                    _cards[_selectedCard].GetComponent<InsightCardObject>().SetIsightCard(_insightCard);
                    break;
                case CardType.Challenge:
                    _cards[_selectedCard].GetComponent<ChallengeCardObject>().Setup(_selectingPlayer.MyChallengeCard);
                    break;
            }

            Hashtable hash = new Hashtable();
            hash.Add("y", 180);
            hash.Add("easetype", "linear");
            hash.Add("islocal", true);
            hash.Add("time", 0.25f);
            hash.Add("oncompletetarget", gameObject);
            hash.Add("oncomplete", "HighlightThirdStep");

            iTween.RotateTo(_cards[_selectedCard], hash);
        }

        /// <summary>
        /// Moves the card to the row's centre, x 0, and scales x and y to 1 from the value set by
        /// Reset. The scale tween starts 0.1 seconds after the move, and its completion calls
        /// ActivateCloseButton.
        /// </summary>
        private void HighlightThirdStep()
        {
            Hashtable hash1 = new Hashtable();
            hash1.Add("x", 0);			
            hash1.Add("delay", 0.2f);
            hash1.Add("easetype", "linear");
            hash1.Add("islocal", true);
            hash1.Add("time", 0.5f);
			
            Hashtable hash2 = new Hashtable();
            hash2.Add("delay", 0.3f);
            hash2.Add("x", 1);
            hash2.Add("easetype", "linear");
            hash2.Add("y", 1);
            hash2.Add("islocal", true);
            hash2.Add("time", 0.5f);
            hash2.Add("oncompletetarget", gameObject);
            hash2.Add("oncomplete", "ActivateCloseButton");
			
            iTween.MoveTo(_cards[_selectedCard], hash1);
            iTween.ScaleTo(_cards[_selectedCard], hash2);
        }

        /// <summary>
        /// Decides how the revealed card leaves. Business and challenge cards close after a timer:
        /// 20 seconds with the close button shown, or 5 seconds for a tutorial challenge. A
        /// tutorial business card instead waits for the mentor tip to call CloseTutorialMentor.
        /// Insight cards with the all-territories reward show their button and start a delayed
        /// fly-off; other insight cards send their rewards and then Close.
        /// </summary>
        private void ActivateCloseButton()
        {
            AudioController.Play("0024_console_style_ui_06");

            if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
            {
                switch (_cardType)
                {
                    case CardType.Business:
                        SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "BusinessCardPresentation1"), 0, CloseTutorialMentor, MentorType.NORMAL);
                        ShowRequirementesArrow ();
                        break;
                    case CardType.Insight:
                        if (_insightCard.RewardType == InsightCard.InsightTypeReward.ALLTERRITORIES)
                        {
                            CloseRewardTypeAllTerritoriesDelay();
                            _buttonAllTerritory.SetActive(true);
                        }
                        else
                        {
                            _cards[_selectedCard].GetComponent<InsightCardObject>().SendRewards(Close);
                        }
                        break;
                    case CardType.Challenge:
                        StartCoroutine(CloseTime(5f));
                        break;
                }
            }
            else
            {
                switch (_cardType)
                {
                    case CardType.Business:
                        closeButton.SetActive(true);
                        StartCoroutine(CloseTime(20f));
                        break;
                    case CardType.Insight:
                        if (_insightCard.RewardType == InsightCard.InsightTypeReward.ALLTERRITORIES)
                        {
                            CloseRewardTypeAllTerritoriesDelay();
                            _buttonAllTerritory.SetActive(true);
                        }
                        else
                        {
                            _cards[_selectedCard].GetComponent<InsightCardObject>().SendRewards(Close);
                        }
                        break;
                    case CardType.Challenge:
                        {
                            closeButton.SetActive(true);
                            StartCoroutine(CloseTime(20f));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Brings the territory panel to the front after 4 seconds.
        /// </summary>
        IEnumerator WaitTerritoryPanel()
        {
            yield return new WaitForSeconds(4f);
            _panelTerritory.SetAsLastSibling();
        }

        public void ShowRequirementesArrow()
        {
            _cards[_selectedCard].GetComponent<SelectBusinessCardInfo>().OpenTutorialResourcesHand();
        }

        IEnumerator DoCloseTutorialMentor()
        {
            yield return new WaitForSeconds(5f);
            Close();
        }

        /// <summary>
        /// Callback for the tutorial mentor tip; it closes the card 5 seconds after the tip calls
        /// it.
        /// </summary>
        private void CloseTutorialMentor()
        {
            StartCoroutine(DoCloseTutorialMentor());
        }

        private IEnumerator CloseTime(float time)
        {
            yield return new WaitForSeconds(time);
            Close();
        }

        /// <summary>
        /// Slides the chosen card down off screen, to y -(Screen.height + 1000), and calls Continue
        /// when it arrives. The StopAllCoroutines call in Continue cancels any close timer still
        /// pending.
        /// </summary>
        public void Close()
        {
            Hashtable hash = new Hashtable();
            hash.Add("y", -(Screen.height + 1000));
            hash.Add("easetype", "linear");
            hash.Add("islocal", true);
            hash.Add("time", 0.5f);
            hash.Add("oncompletetarget", gameObject);
            hash.Add("oncomplete", "Continue");
			
            iTween.MoveTo(_cards[_selectedCard], hash);
        }

        /// <summary>
        /// Same fly-off with no delay; it ends in AllTerritoriesClosed, so the rewards are sent
        /// before Continue.
        /// </summary>
        public void CloseRewardTypeAllTerritories()
        {
            Hashtable hash = new Hashtable();
            hash.Add("y", -(Screen.height + 1000));
            hash.Add("easetype", "linear");
            hash.Add("islocal", true);
            hash.Add("time", 0.5f);
            hash.Add("oncompletetarget", gameObject);
            hash.Add("oncomplete", "AllTerritoriesClosed");
			
            iTween.MoveTo(_cards[_selectedCard], hash);
        }

        /// <summary>
        /// Same fly-off as CloseRewardTypeAllTerritories, but it starts only after a 20 second
        /// delay.
        /// </summary>
        public void CloseRewardTypeAllTerritoriesDelay()
        {           
            Hashtable hash = new Hashtable();
            hash.Add("y", -(Screen.height + 1000));
            hash.Add("easetype", "linear");
            hash.Add("delay", 20f);
            hash.Add("islocal", true);
            hash.Add("time", 0.5f);
            hash.Add("oncompletetarget", gameObject);
            hash.Add("oncomplete", "AllTerritoriesClosed");
			
            iTween.MoveTo(_cards[_selectedCard], hash);
        }

        /// <summary>
        /// Hides both buttons and the background, then sends the insight rewards with Continue as
        /// their completion.
        /// </summary>
        private void AllTerritoriesClosed()
        {
            closeButton.SetActive(false);
            _buttonAllTerritory.SetActive(false);
            _backgroundCards.SetActive(false);
            _cards[_selectedCard].GetComponent<InsightCardObject>().SendRewards(Continue);
        }

        /// <summary>
        /// Finishes the draw. In the tutorial it resets and moves the tutorial on by card type,
        /// without running _nextAction. Otherwise it acts only if an action is stored.
        /// </summary>
        private void Continue()
        {
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
            {
                Reset();
                StopAllCoroutines();

                switch (_cardType)
                {
                    case CardType.Business:
                        _cards[_selectedCard].GetComponent<SelectBusinessCardInfo>().CloseTutorialResourcesHand();
                        break;
                    case CardType.Insight:
                        Tutorial.Instance.ChangeStepTo(Tutorial.TutorialSteps.End_Tutorial);
                        break;
                    case CardType.Challenge:
                        GameManager.Instance.OfflinePlayerStarters();
                        break;
                }
            }
            else
            {
                if (_nextAction != null)
                {
                    Reset();
                    // Stops pending close and auto-pick timers so they cannot fire against the
                    // next opening.
                    StopAllCoroutines();

                    // The action is copied and the field cleared before the call, so a second
                    // Continue does nothing, and an action that opens a new selection keeps the
                    // callback it sets.
                    UnityEngine.Events.UnityAction action = _nextAction;
                    _nextAction = null;
                    action();
                }
            }
        }
    }
}
