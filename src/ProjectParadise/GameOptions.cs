/*
 * Runs an options panel that slides in and out with iTween and toggles music and sound effects.
 * OpenScreen does nothing during the tutorial. Otherwise it shows the panel and its background,
 * puts it on top of its siblings, syncs the on/off buttons with the state stored in Database
 * through Init, and moves the panel to the anchor's position. SetMusic and SetSFX flip the stored
 * state and set the matching AudioController category volume to 0 or 0.75.
 */
using System.Collections;
using UnityEngine;

namespace ProjectParadise
{
    public class GameOptions : MonoBehaviour
    {
        [SerializeField]
        private GameObject _buttonMusicON;
        [SerializeField]
        private GameObject _buttonMusicOff;
        [SerializeField]
        private GameObject _buttonSFXON;
        [SerializeField]
        private GameObject _buttonSFXOff;
        [SerializeField]
        private GameObject _anchor;
        [SerializeField]
        private GameObject _screen;
        [SerializeField]
        private GameObject _background;
        [SerializeField]
        private GameObject _textMusicON;
        [SerializeField]
        private GameObject _textMusicOFF;
        [SerializeField]
        private GameObject _textSFXON;
        [SerializeField]
        private GameObject _textSFXOFF;

        public void OpenScreen()
        {
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
                return;

            _screen.SetActive(true);
            _background.SetActive(true);

            gameObject.transform.SetAsLastSibling();

            // Init runs before the tween starts, so the buttons already match the stored settings
            // when the panel comes into view.
            Init();

            Hashtable args = new Hashtable();
            args.Add("position", _anchor.transform.position);
            args.Add("time", 0.5f);
            args.Add("oncompletetarget", gameObject);
            iTween.MoveTo(_screen, args);
        }

        /// <summary>
        /// The background disappears at once while the panel slides to y = -2000 over half a
        /// second. Only then does iTween call DisableScreen by name on this object.
        /// </summary>
        public void CloseScreen()
        {
            _background.SetActive(false);

            Hashtable args = new Hashtable();
            args.Add("y", -2000f);
            args.Add("time", 0.5f);
            args.Add("oncompletetarget", gameObject);
            args.Add("oncomplete", "DisableScreen");
            iTween.MoveTo(_screen, args);
        }

        /// <summary>
        /// iTween calls this through its oncomplete method name, so renaming it breaks closing
        /// without any compile error.
        /// </summary>
        private void DisableScreen()
        {
            _screen.SetActive(false);
        }

        /// <summary>
        /// Only the button pairs are synced here; the text objects are set only by SetMusic and
        /// SetSFX.
        /// </summary>
        private void Init()
        {
            if (Database.Instance.CheckMusicState())
            {
                _buttonMusicON.SetActive(true);
                _buttonMusicOff.SetActive(false);
            }
            else
            {
                _buttonMusicON.SetActive(false);
                _buttonMusicOff.SetActive(true);
            }

            if (Database.Instance.CheckSFXState())
            {
                _buttonSFXON.SetActive(true);
                _buttonSFXOff.SetActive(false);
            }
            else
            {
                _buttonSFXON.SetActive(false);
                _buttonSFXOff.SetActive(true);
            }
        }

        /// <summary>
        /// Reads the stored state and flips it, keeping exactly one button of the music pair
        /// active.
        /// </summary>
        public void SetMusic()
        {
            if (Database.Instance.CheckMusicState())
            {
                _textMusicON.SetActive(false);
                _textMusicOFF.SetActive(true);
                Database.Instance.SetMusicState(false);
                _buttonMusicON.SetActive(false);
                _buttonMusicOff.SetActive(true);
                AudioController.SetCategoryVolume("Music", 0);
            }
            else
            {
                Database.Instance.SetMusicState(true);
                _buttonMusicON.SetActive(true);
                _buttonMusicOff.SetActive(false);
                _textMusicON.SetActive(true);
                _textMusicOFF.SetActive(false);

                // Setting the volume alone does not restart a stopped track. So when music is
                // turned on, the track is started if it is not already playing, and then the
                // volume is raised.
                if (!AudioController.IsPlaying("170_full_wise-planning_0157"))
                {
                    AudioController.PlayMusic("170_full_wise-planning_0157");
                }

                AudioController.SetCategoryVolume("Music", 0.75f);
            }
        }

        /// <summary>
        /// Works the same way as SetMusic for the SFX category, but starts no clip.
        /// </summary>
        public void SetSFX()
        {
            if (Database.Instance.CheckSFXState())
            {
                Database.Instance.SetSFXState(false);
                _buttonSFXON.SetActive(false);
                _buttonSFXOff.SetActive(true);
                _textSFXON.SetActive(false);
                _textSFXOFF.SetActive(true);
                AudioController.SetCategoryVolume("SFX", 0);
            }
            else
            {
                Database.Instance.SetSFXState(true);
                _buttonSFXON.SetActive(true);
                _buttonSFXOff.SetActive(false);
                _textSFXON.SetActive(true);
                _textSFXOFF.SetActive(false);
                AudioController.SetCategoryVolume("SFX", 0.75f);
            }
        }
    }
}
