/*
 * One panel of the room-creation flow: GameModeScreen's NextStep and PreviousStep find it by MyID
 * and toggle it, and when step 2 is enabled it shows its type group only in multiplayer. Its two
 * tip methods open localized mentor tips for the first and second step.
 */
using UnityEngine;

namespace ProjectParadise
{
    public class GameModeScreenStep : MonoBehaviour
    {
        [SerializeField]
        private GameModeScreen gameModeScreen;

        [SerializeField]
        private GameObject typeGroup;

        /// <summary>
        /// Exposed through MyID. GameModeScreen shows every step whose ID matches, so IDs need to
        /// be unique and consecutive from 1.
        /// </summary>
        [SerializeField]
        private int myID;

        public int MyID
        {
            get
            {
                return this.myID;
            }
        }

        private void OnEnable()
        {
            // The chosen length stays the one the type group shows selected.
            // On step 2 the invite choice group is shown only online.
            if (this.myID == 2)
            {
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                {
                    typeGroup.SetActive(true);
                }

                else
                {
                    typeGroup.SetActive(false);
                }
            }
        }

        private void Update()
        {
        }

        public void ShowMentorTip()
        {
            SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("GameTip", "CreateRoom", "Step1"), 20f, MentorType.HELP);
        }

        public void ShowMentorTipSecondStep()
        {
           SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("GameTip", "CreateRoom", "Step2"), 20f, MentorType.HELP);
        }
    }
}
