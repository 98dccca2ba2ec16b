/*
 * A yes/no dialog that slides its popup in with iTween and, once it has slid out, hides itself and
 * runs the chosen callback. Show stores both callbacks and sets _clicked, so Yes and No are
 * ignored until the entry tween calls EntryTransitionFinished. A choice sets _clicked again,
 * records the matching callback in _nextAction and starts the exit tween. ExitTransitionFinished
 * then deactivates both objects and runs that callback once. Both finish methods are reached by
 * name through iTween's oncomplete string, so renaming them silently breaks the flow.
 */
using System;
using UnityEngine;
using System.Collections;

namespace ProjectParadise
{
    public class ExchangePopup : SingletonMonoBehaviour<ExchangePopup>
    {

        [SerializeField]
        private GameObject _background;
        [SerializeField]
        private GameObject _popup;

        private Action _nextAction;
        private Action _actionsYes;
        private Action _actionsNo;
        /// <summary>
        /// Input latch: true from Show until the entry tween ends, and true again from the first
        /// Yes or No until the next Show.
        /// </summary>
        private bool _clicked = false;

        private void Start()
        {
            _background.SetActive(false);
            _popup.SetActive(false);
        }

        public void Show(Action yesAction, Action noAction)
        {
            _background.SetActive(true);
            _popup.SetActive(true);
            _actionsYes = yesAction;
            _actionsNo = noAction;
            // Blocks clicks during the 0.3 s slide-in; EntryTransitionFinished reopens input.
            _clicked = true;
            EntryTransition();
        }

        public void Yes()
        {
            if (_clicked)
            {
                return;
            }

            _nextAction = _actionsYes;
            _clicked = true;
            ExitTransition();
        }

        public void No()
        {
            if (_clicked)
            {
                return;
            }

            _nextAction = _actionsNo;
            _clicked = true;
            ExitTransition();
        }

        #region TRANSITIONS
        private void EntryTransition()
        {
            Hashtable args = new Hashtable();
            args.Add("oncompletetarget", gameObject);
            args.Add("oncomplete", "EntryTransitionFinished");
            // Moves the popup to local y 0 linearly over 0.3 s.
            args.Add("y", 0);
            args.Add("easetype", "linear");
            args.Add("islocal", true);
            args.Add("time", 0.3f);
            iTween.MoveTo(_popup, args);
        }

        private void EntryTransitionFinished()
        {
            _clicked = false;
        }

        private void ExitTransition()
        {
            Hashtable args = new Hashtable();
            args.Add("oncompletetarget", gameObject);
            args.Add("oncomplete", "ExitTransitionFinished");
            // Local y -2000 moves the popup well below the view before it is deactivated.
            args.Add("y", - 2000);
            args.Add("easetype", "linear");
            args.Add("islocal", true);
            args.Add("time", 0.3f);
            iTween.MoveTo(_popup, args);
        }

        private void ExitTransitionFinished()
        {
            _background.SetActive(false);
            _popup.SetActive(false);
            if (_nextAction != null)
            {
                _nextAction();
            }

            _nextAction = null;
        }

        #endregion
    }
}
