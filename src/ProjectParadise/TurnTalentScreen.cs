/*
 * Drives the first-turn screen where the local player gets a turn value and a talent amount before
 * play. Start fills the avatar and name, waits for loading assets and hides board buttons.
 * CheckState then either resumes a multiplayer player who already has results or starts fresh
 * through Initialize. The fresh path sets turn 6 and talent 300 and publishes both in multiplayer,
 * or registers the player with ServerSideManager in single player. It then hands over to
 * RankTurnScreen. Timed coroutines roll the talent for an idle player.
 */
using System.Collections;
using Facebook.Unity;
using Prime31;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class TurnTalentScreen : Screen
    {
        /// <summary>
        /// Public, so these can also come from the Inspector; GotTurn keeps a turn value of 7 or
        /// more.
        /// </summary>
        public int valueTurn;
        public int valueTalent;
        private int resultDice;

        [SerializeField] private GameObject playerPrefab = null;
        [SerializeField] private Text playerName = null;
        [SerializeField] private Text labelTurnValue = null;
        [SerializeField] private Text labelTalentValue = null;
        [SerializeField] private Camera cameraDice = null;
        [SerializeField] private Camera cameraMap = null;
        [SerializeField] private RollDice dice = null;
        [SerializeField] private ScreenManager screenManager = null;
        [SerializeField] private Screen nextScreen = null;
        [SerializeField] private ServerSideManager serverSideManager = null;
        [SerializeField] private Collider boardDiceCollider = null;
        [SerializeField] private Button buttonTurn = null;
        [SerializeField] private Button buttonTalent = null;
        [SerializeField] private Text _arrowText;
        [SerializeField] private GameObject _cloudAnim;
        [SerializeField] private GameObject _cloudProjector;
        [SerializeField] private GameObject _particleNumber;
        [SerializeField] private Image _avatar;
        [SerializeField] private Canvas _canvas;

        /// <summary>
        /// Start resets both flags; WaitGetTurn checks rollTurn and the talent coroutines check
        /// rollTalent before acting.
        /// </summary>
        private bool rollTurn;
        private bool rollTalent;
        private string color;
        
        [SerializeField] private Sprite audioOn;
        [SerializeField] private Sprite audioOff;
		[SerializeField] private Image _buttonAudio;

        public string PlayerName
        {
            get { return playerName.text; }
        }

        public string LabelTurnValue
        {
            get { return labelTurnValue.text; }
        }

        public string LabelTalentValue
        {
            get { return labelTalentValue.text; }
        }

        IEnumerator Start()
        {

            this.rollTurn = false;
            this.rollTalent = false;
            
            // A logged-in Facebook player gets their first name and profile picture; otherwise the
            // player gets a localized default name and the avatar picked by SelectedAvatarID.
            if (FB.IsLoggedIn)
            {
                PersistentData.Instance.AvatarName = PersistentData.Instance.PlayerFirstName;
                _avatar.sprite = PersistentData.Instance.PlayerPicture;
            }
            else
            {
                PersistentData.Instance.AvatarName = LanguageManager.LoadText("MainScene", "Player");
                _avatar.sprite = ServerSideManager.Instance.GetAvatarImage(PersistentData.Instance.SelectedAvatarID);
            }
            
            // Yields one frame at a time until the loading assets report ready; the button hiding
            // and the sound setup below wait for this.
            while (!LoadingScreenAssets.Instance.IsReady)
            {
                yield return 0;
            }

            // desabilita o botao END TURN na BOARD quando está na tela de first turn
            GameManager.Instance.ButtonEndTurn.SetActive(false);
            GUIManager.Instance.HideButtonGlobalView();
            
            GameManager.Instance.ButtonChat.SetActive(false);

            this.SetupSound();

            Vector2 resolution = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);
            float totalPixels = resolution.x * resolution.y;
            
            

            this.playerName.text = PersistentData.Instance.AvatarName;
        }

        /// <summary>
        /// Music (0.75 or 0) and SFX (1 or 0) follow the stored settings.
        /// </summary>
        private void SetupSound()
        {
            // The track starts before the stored state is checked, so with music off it is muted
            // to 0 rather than stopped.
            AudioController.PlayMusic("170_full_wise-planning_0157");
            AudioController.SetCategoryVolume("Music", .75f);

            if (Database.Instance.CheckMusicState())
            {
                AudioController.SetCategoryVolume("Music", 0.75f);
            }
            else
            {
                AudioController.SetCategoryVolume("Music", 0f);
            }

            if (Database.Instance.CheckSFXState())
            {
                AudioController.SetCategoryVolume("SFX", 1f);
            }
            else
            {
                AudioController.SetCategoryVolume("SFX", 0f);
            }
        }

        public void CheckState()
        {
            // Three cases: with both dice already rolled the screen skips to the ranking; a stored
            // turn value above -1 means only the talent is missing; anything else starts from the
            // beginning.
            if (GameMultiplayerClient.Instance.PlayerRolledBothDice(GameMultiplayerClient.Instance.LocalPlayer))
            {
                GameManager.Instance.LocalPlayerInit();

                // Disable RollDices prefabs
                DiceManager.Instance.Disable();
                GoNextScreen();
            }
            else if (GameMultiplayerClient.Instance.GetPlayerTurnValue(GameMultiplayerClient.Instance.LocalPlayer) > -1)
            {
                this.buttonTurn.gameObject.SetActive(false);
                this.valueTurn = GameMultiplayerClient.Instance.GetPlayerTurnValue(GameMultiplayerClient.Instance.LocalPlayer);
                this.labelTurnValue.text = string.Empty + valueTurn;
                // If the player has not rolled within 20 seconds the talent is rolled for them;
                // the talent button appears after 1 second unless a roll has already started.
                this.StartCoroutine(this.WaitGetTalent(20.0f));
                this.StartCoroutine(this.WaitToEnableButton(this.buttonTalent, 1f));
                
            }
            else
            {
                this.Initialize();
            }
        }

        public void Initialize()
        {
            // In the tutorial, the tutorial flow takes over at its Presentation step and
            // StartScreen is not called here.
            if (PersistentData.Instance.IsTutorial)
            {
                Tutorial.Instance.ChangeStepTo(Tutorial.TutorialSteps.Presentation);
            }
            else
            {
                StartScreen();
            }
        }

        public void StartScreen()
        {
            this.GotTurn(6);
        }
       
        public void SetTurnTalentScreen(string name, string turnValue, string talentValue)
        {
            this.playerName.text = name;
            this.labelTurnValue.text = turnValue;
            this.labelTalentValue.text = talentValue;
        }

        public void GetTurn()
        {
        }

        public void GetTalent()
        {
            // Ignored while a die is still rolling, so repeated taps cannot start a second roll.
            if (SingletonMonoBehaviour<DiceManager>.Instance.IsDiceRolling)
                return;
            
            AudioController.Play("0028_slot_machine_ui_30");
            AudioController.Play("0031_pinball_machine_foley_butten_06", 1f, 0.3f, 0f);
            // Setting rollTalent before the roll makes the pending WaitGetTalent and
            // WaitToEnableButton coroutines do nothing when they wake.
            this.rollTalent = true;
            this.buttonTalent.gameObject.SetActive(false);
            // The dice result is passed to GotTalent, which turns it into talents and moves on.
            SingletonMonoBehaviour<DiceManager>.Instance.RollDice(new DiceManager.DiceResult(this.GotTalent), false);
            this.StopCoroutine("WaitGetTurn");
            this.StopCoroutine("WaitGetTalent");
            this.StopCoroutine("WaitToEnableButton");
            MentorManager.Instance.CloseMentorTip();
        }

        private void GotTurn(int val)
        {
            // Only values below 7 are replaced: from the default 0, StartScreen's 6 becomes the
            // turn, while a value of 7 or more is kept.
            if (this.valueTurn < 7) this.valueTurn = val;

            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.SetLocalPlayerTurn(this.valueTurn);
            }

            // Talent follows the turn straight away with a fixed value of 3, without a roll.
            this.GotTalent(3);
        }

        private void TutorialTalentMentor()
        {
            this._arrowText.text = LanguageManager.LoadText("Gameplay", "AmountofTalents");
            this.buttonTalent.gameObject.SetActive(true);
        }

        private void GotTalent(int val)
        {
            // Each dice point is worth 100 talents, so a 3 gives 300.
            this.valueTalent = val * 100;

            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.SetLocalPlayerDiceTalentValue(this.valueTalent);
            }

            // NextScreen is entered only from here, and it always ends on the ranking screen.
            this.StartCoroutine(this.NextScreen(5.0f));
        }

        private IEnumerator WaitGetTurn(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            MentorManager.Instance.CloseMentorTip();

            if (!this.rollTurn)
            {
                this.GetTurn();
            }
        }

        private IEnumerator WaitGetTalent(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);

            if (!this.rollTalent)
            {
                this.GetTalent();
            }
        }
        
        private IEnumerator NextScreen(float waitTime)
        {
            if (PersistentData.Instance.IsMultiplayer)
            {
                // The colour is fetched and sent before the one-frame wait, so it is stored before
                // the player is marked as having rolled both dice.
                string color = GameManager.Instance.GetColorOnline(GameMultiplayerClient.Instance.LocalPlayerId);
                GameMultiplayerClient.Instance.SetLocalPlayerColor(color);
            }

            dice.disableReset = true;

            yield return 0;

            if (PersistentData.Instance.IsMultiplayer)
            {
                // A player object is created only when GameManager has no local player yet, so a
                // second pass does not create another one.
                if (GameManager.Instance.LocalPlayer == null)
                {
                    Instantiate(this.playerPrefab);
                }

                GameMultiplayerClient.Instance.LocalPlayerRolledBothDice();

                this.GoNextScreen();
            }
            else
            {
                // In single player the local player is registered with their turn and talent
                // values before the screen switch.
                serverSideManager.AddPlayerServer(PersistentData.Instance.AvatarPicture, PersistentData.Instance.PlayerID, PersistentData.Instance.AvatarName, this.valueTurn, this.valueTalent);
                this.GoNextScreen();
            }

            // This runs after GoNextScreen, so the dice are hidden and nextScreen is shown once
            // the ranking screen is already active.
            this.dice.gameObject.SetActive(false);
            this.nextScreen.gameObject.SetActive(true);
        }

        void GoNextScreen()
        {
            // Swaps rendering from the dice camera back to the map camera before the ranking
            // screen opens.
            cameraMap.enabled = true;
            cameraDice.enabled = false;
            _arrowText.text = LanguageManager.LoadText("Gameplay", "PlayerSequence");
            RankTurnScreen rankTurnScreen = (RankTurnScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(RankTurnScreen));

            // The ranking screen is activated through ScreenManager before Initialize is called on
            // it.
            ScreenManager.Instance.ChangeScreen(rankTurnScreen);
            rankTurnScreen.Initialize();
        }

        IEnumerator WaitToEnableButton(Button btn, float time)
        {
            yield return new WaitForSeconds(time);

            if (!this.rollTalent)
            {
                btn.gameObject.SetActive(true);
            }
        }
    }
}
