/*
 * Base popup that fills its texts, buttons and optional reward image from a PopupData, slides to
 * screen centre, and on a press slides out and runs the chosen callback chain before asking
 * PopUpManager to close it. Setup clears listeners, button visibility and stored callbacks on
 * every call, because PopUpManager reuses one instance for several popups. Ok, Yes and No share
 * the clicked latch. The first press plays a sound, starts the exit tween and records the matching
 * combined delegate; later presses are ignored. DisablePopUp runs by name as the tween's
 * oncomplete. It invokes that delegate and then ClosePopup, which lets the manager show the next
 * queued popup.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class PopUp : MonoBehaviour
    {
        [SerializeField]
        protected GameObject album;
        [SerializeField]
        protected Button albumButton;
        [SerializeField]
        protected Button buttonOk;
        [SerializeField]
        protected Button buttonYes;
        [SerializeField]
        protected Button buttonNo;
        [SerializeField]
        protected Text messagePopUp;
        [SerializeField]
        protected Text messageTwoPopUp;
        [SerializeField]
        protected Text titlePopUp;

        [SerializeField]
        private GameObject _image;

        [SerializeField]
        protected Text _goldText;
        private Vector3 _finalPosition;

        [SerializeField]
        private GameObject _finalPositionTransform;

        /// <summary>
        /// Cleared by Setup and set by the first Ok, Yes or No, so one press yields exactly one
        /// exit and one callback run.
        /// </summary>
        protected bool clicked = false;
        /// <summary>
        /// Delegate picked by the pressed button and run by DisablePopUp after the exit tween.
        /// </summary>
        protected Action nextAction = null;

        protected Action actionsOk = null;
        protected Action actionsYes = null;
        protected Action actionsNo = null;

        [SerializeField]
        private GameObject _butonNoGameObject;
        [SerializeField]
        private GameObject _valueObject;
        [SerializeField]
        private GameObject _particle;

        private PopupData _data;

        protected void Yes()
        {
            if (clicked)
            {
                return;
            }
            AudioController.Play("0024_ui_feedback_13");
            clicked = true;
            // nextAction is assigned just after the tween starts; the 0.5 s tween completes on a
            // later frame, so DisablePopUp sees the assigned value.
            ExitTransitionDown();
            nextAction = actionsYes;


        }

        protected void No()
        {
            if (clicked)
            {
                return;
            }
            AudioController.Play("0024_ui_feedback_12");
            clicked = true;
            ExitTransitionDown();

            nextAction = actionsNo;
        }

        protected void Ok()
        {
            if (clicked)
            {
                return;
            }
            AudioController.Play("0024_ui_feedback_13");
            clicked = true;
            ExitTransitionDown();
            nextAction = actionsOk;
        }

        public virtual void Setup(PopupData data)
        {
            _data = data;	
            clicked = false;

            // Clearing before re-adding at the end of Setup keeps repeated Setups on the same
            // instance from stacking extra handlers.
            buttonOk.onClick.RemoveAllListeners();
            buttonYes.onClick.RemoveAllListeners();
            buttonNo.onClick.RemoveAllListeners();

            buttonOk.gameObject.SetActive(false);
            buttonYes.gameObject.SetActive(false);
            buttonNo.gameObject.SetActive(false);

            messagePopUp.text = data.message;
            titlePopUp.text = data.title;

            if (_butonNoGameObject != null)
            {
                _butonNoGameObject.SetActive(false);
            }
            

            // With the image enabled, the OK button stays hidden in this method; ApplyGold reveals
            // it once the punch animation finishes.
            if (data._enableImage)
            {
                _image.SetActive(true);
                WaitGold();
            }
            else
            {
                _image.SetActive(false);
            }


            actionsOk = null;
            actionsYes = null;
            actionsNo = null;


            if (!data._enableImage)
            {

                if (data.okText != null)
                {
                    buttonOk.gameObject.SetActive(true);
                    buttonOk.transform.GetChild(0).GetComponent<Text>().text = data.okText;
                }

            }


            // Labels are written even when their buttons end up hidden.
            if (data.yesText != null)
            {
                buttonYes.transform.GetChild(0).GetComponent<Text>().text = data.yesText;
            }

            // generacion del multiactions ok
            if (data.actionsOk != null)
            {
                // The list is folded into one multicast delegate, so every action runs in list
                // order on a single press; null entries add nothing.
                foreach (Action a in data.actionsOk)
                {
                    actionsOk += a;
                }
            }

            // generacion del multiactions yes
            if (data.actionsYes != null)
            {
                // A non-null Yes list or No list shows both buttons, so a No list alone still
                // shows Yes.
                buttonYes.gameObject.SetActive(true);
                buttonNo.gameObject.SetActive(true);
                if(_butonNoGameObject != null)
                {
                    _butonNoGameObject.SetActive(true);
                }
                foreach (Action a in data.actionsYes)
                {
                    actionsYes += a;
                }
            }

            if (data.noText != null)
            {
                buttonNo.transform.GetChild(0).GetComponent<Text>().text = data.noText;
            }

            // generacion del multiactions no
            if (data.actionsNo != null)
            {
                buttonYes.gameObject.SetActive(true);
                buttonNo.gameObject.SetActive(true);

                if (_butonNoGameObject != null)
                {
                    _butonNoGameObject.SetActive(true);
                }

                foreach (Action a in data.actionsNo)
                {
                    actionsNo += a;
                }
            }

            // xButton shows Yes and No and hides OK, overriding the OK handling above.
            if (data.xButton)
            {
                buttonNo.gameObject.SetActive(true);
                buttonYes.gameObject.SetActive(true);
                buttonOk.gameObject.SetActive(false);

                if (_butonNoGameObject != null)
                {
                    _butonNoGameObject.SetActive(true);
                }
            }

            buttonOk.onClick.AddListener(Ok);
            buttonYes.onClick.AddListener(Yes);
            buttonNo.onClick.AddListener(No);
            
            // In the main scene an xButton popup with no Yes callbacks routes Yes to the OK ones.
            if (SceneManager.GetActiveScene().name == "01_Main_Scene" && data.xButton && data.actionsYes == null)
            {
                buttonYes.onClick.RemoveAllListeners();
                buttonYes.onClick.AddListener(Ok);
            }

            // Album mode shows the album object and hides OK and Yes; only in the main scene is
            // the album button shown and wired to Ok.
            if (data.type == PopupType.Album)
            {
                album.gameObject.SetActive(true);

                if (SceneManager.GetActiveScene().name == "01_Main_Scene")
                {
                    albumButton.gameObject.SetActive(true);

                    albumButton.onClick.AddListener(Ok);
                }

                buttonOk.gameObject.SetActive(false);
                buttonYes.gameObject.SetActive(false);
            }
            else
            {
                album.gameObject.SetActive(false);

                if (SceneManager.GetActiveScene().name == "01_Main_Scene")
                {
                    albumButton.gameObject.SetActive(false);
                }
            }

            // The object is activated before the entry tween so iTween animates a visible popup.
            gameObject.SetActive(true);
            EntryTransitionUp();
        }

        /// <summary>
        /// After a 2 s delay, punches the image's scale by 2 on each axis for 0.8 s, then calls
        /// ApplyGold by name.
        /// </summary>
        private void WaitGold()
        {
            Hashtable args = new Hashtable();
            args.Add("x", 2);
            args.Add("y", 2);
            args.Add("z", 2);
            args.Add("easeType", "linear");
            args.Add("delay", 2.0f);
            args.Add("time", 0.8f);
            args.Add("oncompletetarget", gameObject);
            args.Add("oncomplete", "ApplyGold");
            iTween.PunchScale(_image, args);
        }

        /// <summary>
        /// Spawns a value object showing "+1" and a particle at the marker transform's position,
        /// both parented beside this popup at its scale, then shows OK with the data's okText.
        /// </summary>
        private void ApplyGold()
        {

            _finalPosition = _finalPositionTransform.transform.position;

            GameObject points = Instantiate(_valueObject, _finalPosition, transform.rotation) as GameObject;
            points.transform.SetParent(transform.parent);
            points.transform.localScale = transform.localScale;
            points.gameObject.SetActive(true);
            points.GetComponent<ResourceNumberQuantity>().SpawValue2D(_finalPosition,  4, "+1");

            AudioController.Play("0019_a_time_low");

            GameObject anim = Instantiate(_particle, _finalPosition, transform.rotation) as GameObject;
            anim.transform.SetParent(transform.parent);
            anim.transform.localScale = transform.localScale;
            // Translate defaults to local space, so the particle moves 50 units along its own
            // negative z.
            anim.transform.Translate(0, 0, -50);

            // Gestion del botón ok
            buttonOk.gameObject.SetActive(true);
            buttonOk.transform.GetChild(0).GetComponent<Text>().text = _data.okText;
        }

        protected void EntryTransitionUp()
        {
            // Screen centre uses integer pixel division; for example, 1920x1080 gives (960, 540)
            // and a width of 1921 still gives 960. The y scale punch runs for 0.8 s alongside the
            // 0.5 s move.
            iTween.MoveTo(gameObject, new Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2, 0), 0.5f);
            iTween.PunchScale(gameObject, new Vector3(0, 1, 0), 0.8f);
        }

        protected void ExitTransitionDown()
        {
            Hashtable args = new Hashtable();
            args.Add("oncompletetarget", gameObject);
            args.Add("oncomplete", "DisablePopUp");
            // Local y -2000 moves the popup off screen before DisablePopUp runs.
            args.Add("y", -2000);
            args.Add("islocal", true);
            args.Add("time", 0.5f);

            iTween.MoveTo(gameObject, args);
        }

        /// <summary>
        /// The callback runs before ClosePopup. A popup opened inside the callback is only queued,
        /// because the manager still holds this one; ClosePopup then shows it, reactivating this
        /// same instance if the types map to it.
        /// </summary>
        protected virtual void DisablePopUp()
        {
            if (nextAction != null)
            {
                nextAction();
            }

            SingletonMonoBehaviour<PopUpManager>.Instance.ClosePopup();
        }
    }
}
