/*
 * Drives the room-creation panel: it collects a room name, a player count, a game length and,
 * online, whom to invite, then stores them in PersistentData and switches to the
 * AvatarChoseScreen. Its step panels are GameModeScreenStep objects shown by their MyID, moved by
 * NextStep and PreviousStep. OnEnable resets the flags and prefills a random room name, and Update
 * then keeps the first confirm button in line with that name every frame. The length and invite
 * choices arrive through the SetChosen methods, which refresh the second confirm button, and
 * Confirm picks between the two paths that save the settings and change screens.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Security.Cryptography;
using UnityEngine.UI;
using System;

namespace ProjectParadise
{
    public class GameModeScreen : Screen
    {
        /// <summary>
        /// Invite choice from the UI; it stays empty until SetChosenGameWhoToCall runs, and Confirm
        /// treats empty the same as "friends".
        /// </summary>
        private string gameWhoToCall = string.Empty;

        [SerializeField]
        private List<GameModeScreenStep> steps = new List<GameModeScreenStep>();

        [SerializeField]
        private Screen anotherPlayers;

        [SerializeField]
        private Screen avatarChoseScreen;

        /// <summary>
        /// Text shown by the room-name InputField; its parent carries that InputField, which
        /// OnEnable and Update reach through transform.parent.
        /// </summary>
        [SerializeField]
        private Text roomName;

        [SerializeField]
        private Button confirmFirstStep;

        [SerializeField]
        private Button confirmSecondStep;
        /// <summary>
        /// OnEnable does not reset this, so a length picked on an earlier visit is still in place
        /// the next time the screen opens.
        /// </summary>
        private GameTypeObject.GameType gameType;

        [SerializeField]
        private Screen callOtherPlayers;

        private bool playerQuantityChosed;

        /// <summary>
        /// Marks that the prefilled room name was already cleared on first focus; OnEnable resets
        /// it so each visit clears once.
        /// </summary>
        private bool playerSelected;

        private Image avatarChosedPic;

		[SerializeField]
		private Toggle _privateMatchToggle;

		[SerializeField]
		private Text _helpText;

        private void OnEnable()
        {
            playerSelected = false;
            SingletonMonoBehaviour<PersistentData>.Instance.AnotherPlayers = false;
            SingletonMonoBehaviour<PersistentData>.Instance.Worldwide = false;

            confirmFirstStep.interactable = false;
            // This only changes the button if a length is already chosen; otherwise the button
            // keeps whatever state it had.
            ActiveSecondStepButton();

            // Syncs the help text and CreatePrivateMatch with the toggle's current state, which
            // may still hold a value from a previous visit.
            PrivateMatchToggleChange();
			_privateMatchToggle.gameObject.SetActive(SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer);
            _helpText.gameObject.SetActive(SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer);

            // Defaults to one player, which also sets playerQuantityChosed, so from here on only
            // the room name gates the first confirm button.
            SetPlayerNumber(1);

            // Random.Range with ints excludes the upper bound, so the suffix runs from 000000 to
            // 999998, zero-padded by D6; for example, 42 gives Deed000042.
            roomName.transform.parent.GetComponent<InputField>().text = ("Deed" + UnityEngine.Random.Range(0, 999999).ToString("D6"));
        }

        public void NextStep()
        {
            // An empty name blocks moving forward and shows the localized popup instead.
            if (roomName.text != string.Empty)
            {
                // If no step is active, 1 is assumed, so step 2 opens; if several are active, the
                // last one in the list wins.
                int actualStep = 1;

                for (int i = 0; i < this.steps.Count; i++)
                {
                    if (this.steps[i].gameObject.activeSelf)
                    {
                        actualStep = this.steps[i].MyID;
                    }

                    this.steps[i].gameObject.SetActive(false);
                }

                // Shows every step with the next ID; if none has it, for example past the last
                // step, all steps stay hidden.
                for (int i = 0; i < this.steps.Count; i++)
                {
                    if (this.steps[i].MyID == actualStep + 1)
                    {
                        this.steps[i].gameObject.SetActive(true);
                    }
                }
            }

            else
            {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "WriteRoomName"), "OK", PopupType.Generic);
            }
        }

        public void PreviousStep()
        {
            // There is no room-name check here, and stepping back from ID 1 looks for ID 0, which
            // hides all steps unless one has that ID.
            int actualStep = 1;

            for (int i = 0; i < this.steps.Count; i++)
            {
                if (this.steps[i].gameObject.activeSelf)
                {
                    actualStep = this.steps[i].MyID;
                }

                this.steps[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < this.steps.Count; i++)
            {
                if (this.steps[i].MyID == actualStep - 1)
                {
                    this.steps[i].gameObject.SetActive(true);
                }
            }
        }

        private void Update()
        {
            if (playerQuantityChosed && roomName.text != string.Empty)
            {
                confirmFirstStep.interactable = true;
            }

            else
            {
                confirmFirstStep.interactable = false;
            }

            // The first focus after OnEnable wipes the random prefilled name so the player types
            // into an empty field; playerSelected stops later focuses from clearing what they
            // typed.
            if (roomName.transform.parent.GetComponent<InputField>().isFocused && playerSelected == false)
            {
                roomName.transform.parent.GetComponent<InputField>().text = string.Empty;
                playerSelected = true;
            }
        }

        public void SetPlayerNumber(int number)
        {
            playerQuantityChosed = true;
            SingletonMonoBehaviour<PersistentData>.Instance.SaveNumberOfPlayers(number);
        }

        public void SetChosenGameType(GameTypeObject.GameType gameType)
        {
            AudioController.Play("0024_ui_feedback_13");
            this.gameType = gameType;
        }

        /// <summary>
        /// Overload taking the length by name: SHORT and MEDIUM map directly, and any other string,
        /// null included, becomes LONG. Unlike the enum overload, it refreshes the second confirm
        /// button.
        /// </summary>
        public void SetChosenGameType(string gameType)
        {
            AudioController.Play("0024_ui_feedback_13");
            if (gameType == "SHORT")
            {
                this.SetChosenGameType(GameTypeObject.GameType.SHORT);
            }
            else if (gameType == "MEDIUM")
            {
                this.SetChosenGameType(GameTypeObject.GameType.MEDIUM);
            }
            else
            {
                this.SetChosenGameType(GameTypeObject.GameType.LONG);
            }

            ActiveSecondStepButton();
        }

        public void SetChosenGameWhoToCall(string gameWhoToCall)
        {
            this.gameWhoToCall = gameWhoToCall;
            ActiveSecondStepButton();
        }

        /// <summary>
        /// Enables the second confirm button once a length is set. Offline that is enough; online
        /// an invite choice is also needed. With no length chosen, it leaves the button alone.
        /// </summary>
        private void ActiveSecondStepButton()
        {
            if (this.gameType != GameTypeObject.GameType.NONE)
            {
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                {
                    confirmSecondStep.interactable = !string.IsNullOrEmpty(gameWhoToCall);
                }

                else
                {
                    confirmSecondStep.interactable = true;
                }
            }
        }

        /// <summary>
        /// Invite path: it flags AnotherPlayers and saves the name, length and current count
        /// without checking the room name, and it does not touch Worldwide.
        /// </summary>
        public void ChangeScreenToInviteAnotherPlayers()
        {
            SingletonMonoBehaviour<PersistentData>.Instance.AnotherPlayers = true;

            SingletonMonoBehaviour<PersistentData>.Instance.SaveRoomName(this.roomName.text);
            SingletonMonoBehaviour<PersistentData>.Instance.SaveGameTypeAndNumberOfPlayers(this.gameType, SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers);

            AvatarChoseScreen screen = SingletonMonoBehaviour<ScreenManager>.Instance.GetScreenTypeOf(typeof(AvatarChoseScreen)) as AvatarChoseScreen;
            SingletonMonoBehaviour<ScreenManager>.Instance.ChangeScreen(screen);
            screen.Setup();
        }

        public void Confirm()
        {
            // Only "friends" or no choice goes to the friends path with worldwide false; any other
            // value goes to the invite path.
            if (gameWhoToCall == "friends" || gameWhoToCall == string.Empty)
            {
                ChangeScreenAndSavePlayerNumberAndTypeOfGame(false);
            }
            else
            {
                ChangeScreenToInviteAnotherPlayers();
            }
        }

        public void ChangeScreenAndSavePlayerNumberAndTypeOfGame(bool worldwide)
        {
            // With an empty room name, nothing is saved and the screen stays; unlike NextStep, no
            // popup is shown.
            if (this.roomName.text != string.Empty)
            {
                SingletonMonoBehaviour<PersistentData>.Instance.Worldwide = worldwide;
                SingletonMonoBehaviour<PersistentData>.Instance.SaveRoomName(this.roomName.text);

                if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer == false)
                {
                    // Logs one analytics event for the length, or none if the type matches no
                    // case, then one for the count. For example, three players logs "[single
                    // player] 3jogadores" with no space before the word.
                    switch (this.gameType)
                    {
                        case GameTypeObject.GameType.SHORT:
                            Prime31.FlurryAnalytics.logEvent("[single player] Curta duração");
                            break;
                        case GameTypeObject.GameType.MEDIUM:
                            Prime31.FlurryAnalytics.logEvent("[single player] Média duração");
                            break;
                        case GameTypeObject.GameType.LONG:
                            Prime31.FlurryAnalytics.logEvent("[single player] Longa duração");
                            break;
                    }

                    Prime31.FlurryAnalytics.logEvent("[single player] " + SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers + "jogadores");
                }

                else
                {
                    switch (this.gameType)
                    {
                        case GameTypeObject.GameType.SHORT:
                            Prime31.FlurryAnalytics.logEvent("[multi player] Curta duração");
                            break;
                        case GameTypeObject.GameType.MEDIUM:
                            Prime31.FlurryAnalytics.logEvent("[multi player] Média duração");
                            break;
                        case GameTypeObject.GameType.LONG:
                            Prime31.FlurryAnalytics.logEvent("[multi player] Longa duração");
                            break;
                    }

                    Prime31.FlurryAnalytics.logEvent("[multi player] " + SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers + "jogadores");
                }

                // The Worldwide or Friends event below is sent in single player too, under the
                // multi player label.
                SingletonMonoBehaviour<PersistentData>.Instance.Worldwide = worldwide;

                if (worldwide)
                {
                    Prime31.FlurryAnalytics.logEvent("[multi player] Worldwide");
                }

                else
                {
                    Prime31.FlurryAnalytics.logEvent("[multi player] Friends");
                }

                // Saved only after the events are logged; the count is read back from
                // PersistentData.NumberOfPlayers.
                SingletonMonoBehaviour<PersistentData>.Instance.SaveGameTypeAndNumberOfPlayers(this.gameType, SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers);

                AvatarChoseScreen screen = SingletonMonoBehaviour<ScreenManager>.Instance.GetScreenTypeOf(typeof(AvatarChoseScreen)) as AvatarChoseScreen;
                SingletonMonoBehaviour<ScreenManager>.Instance.ChangeScreen(screen);
                screen.Setup();
            }

            else
            {
            }
        }

        /// <summary>
        /// Keeps the help text and CreatePrivateMatch in step with the toggle: on shows the
        /// private-room tip, off shows the public-room tip.
        /// </summary>
        public void PrivateMatchToggleChange()
        {
            if (_privateMatchToggle.isOn)
            {
                _helpText.text = LanguageManager.LoadText("LobbyScreen", "PrivateRoomTip");
            }

            else
            {
                _helpText.text = LanguageManager.LoadText("LobbyScreen", "PublicRoomTip");
            }

            SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch = _privateMatchToggle.isOn;
        }
    }
}
