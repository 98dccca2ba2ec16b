/*
 * Drives the tutorial as a chain of steps. ChangeStepTo records a step and CheckStep opens the
 * mentor tip or screen for it. Most tips receive a callback from another manager, which runs once
 * the tip is dismissed and lets the game move the tutorial on. The instance is a lazily created
 * singleton, and the final step marks the tutorial as played and reloads the main scene.
 */
using UnityEngine;
using DG.Tweening;

namespace ProjectParadise
{
    public class Tutorial : MonoBehaviour
    {
        private static Tutorial _instance;
        private TutorialSteps _step;

        /// <summary>
        /// Creates a new "Tutorial" GameObject on first access when none exists, so reads never
        /// return null.
        /// </summary>
        public static Tutorial Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("Tutorial");
                    _instance = go.AddComponent<Tutorial>();
                }
                return _instance;
            }
        }
        public TutorialSteps CurrentStep
        {
            get { return _step; }
        }
        /// <summary>
        /// Keeps the first instance and destroys the GameObject of any later duplicate.
        /// </summary>
        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }
        /// <summary>
        /// CheckStep runs immediately, so setting the same step twice opens its tip twice.
        /// </summary>
        public void ChangeStepTo(TutorialSteps step)
        {
            _step = step;
            CheckStep();
        }
        void CheckStep()
        {
            switch (_step)
            {
                case TutorialSteps.Presentation:
                    var ttscreen = SingletonMonoBehaviour<ScreenManager>.Instance.GetScreenTypeOf(typeof(TurnTalentScreen)) as TurnTalentScreen;
                    // The Presentation tip passes 15 where every other tip passes 0, and its
                    // callback starts the talent screen.
                    SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "Presentation1"), 15, ttscreen.StartScreen, MentorType.HAPPY);
                    break;
                case TutorialSteps.Select_Territory:
                    //Select Any Territory On The Board!
                    var cts = SingletonMonoBehaviour<ScreenManager>.Instance.GetScreenTypeOf(typeof(ChooseTerritoryScreen)) as ChooseTerritoryScreen;
                    SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "SelectTerritory"), 0, cts.AllPlayerChoose, MentorType.TIP);
                    cts.OpenTutorialHand();
                    break;
                case TutorialSteps.Start_Game:
                    SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "StartGame"), 0, GameManager.Instance.TutorialStartGame, MentorType.NORMAL);
                    break;
                case TutorialSteps.Exchange_Screen:
                    SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "ExchangeScreen"), 0, GameManager.Instance.TutorialRollExchange, MentorType.TIP);
                    break;
                case TutorialSteps.Present_Cards:
                    SingletonMonoBehaviour<PlayersCardsManager>.Instance.PresentPlayerInformation();
                    SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "PresentPlayerScreen"), 0, SingletonMonoBehaviour<PlayersCardsManager>.Instance.ClosePresentation, MentorType.NORMAL);
                    break;
                case TutorialSteps.Present_Make_Offer_Button:
                    // This step uses the overload without a callback. The tutorial continues
                    // through the human player's offer check and the make-offer hand that is
                    // switched on.
                    SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "StartTurn"), 0, MentorType.TIP);
                    GameManager.Instance.HumanPlayer.TutorialCheckOffers();
                    SingletonMonoBehaviour<PlayersCardsManager>.Instance.tutorialMakeOfferHand.SetActive(true);
                    break;
                case TutorialSteps.Make_Offer_Screen:
                    SingletonMonoBehaviour<GUIManager>.Instance.MakeOfferWindow.PresentTopItems();
                    break;
                case TutorialSteps.End_Tutorial:
                    SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "EndTutorial"), 0, EndTutorial, MentorType.HAPPY);
                    break;
            }
        }
        /// <summary>
        /// Kills all DOTween tweens before the scene change. It stores "playedTutorial" as 1 in
        /// PlayerPrefs and clears IsTutorial, so later Init calls skip the tutorial quantity
        /// overrides.
        /// </summary>
        void EndTutorial()
        {
            DOTween.KillAll();
            PlayerPrefs.SetInt("playedTutorial", 1);
            SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial = false;
            UnityEngine.SceneManagement.SceneManager.LoadScene("01_Main_Scene");
        }
        public enum TutorialSteps
        {
            Presentation,
            Select_Territory,
            Start_Game,
            Exchange_Screen,
            Present_Cards,
            Present_Make_Offer_Button,
            Make_Offer_Screen,
            End_Tutorial
        }
    }
}
