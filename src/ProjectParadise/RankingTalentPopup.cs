/*
 * Yes/no popup that slides its window in, accepts one click and runs the chosen callback after
 * sliding out. Open stores both callbacks and blocks clicks until the entry tween ends. The first
 * click then locks input, picks its callback and starts the exit tween, whose completion hides the
 * window, runs the callback and clears every stored action.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise {
    public class RankingTalentPopup : MonoBehaviour {
        [SerializeField]
        private GameObject _window;
        [SerializeField]
        private GameObject _background;

        [SerializeField]
        private Text _text;

        protected bool _clicked;

        protected Action _nextAction;
        protected Action _yesAction;
        protected Action _noAction;

        public void ClickedYes() {
            if (_clicked)
                return;
            _clicked = true;

            _nextAction = _yesAction;

            ExitTransition();
        }

        public void ClickedNo() {
            if (_clicked)
                return;

            _clicked = true;

            _nextAction = _noAction;
            ExitTransition();
        }

        public void Open(string message, Action yesAction, Action noAction) {
            _yesAction = yesAction;
            _noAction = noAction;
            _text.text = message;
            _window.SetActive(true);
            _background.SetActive(true);

            // Clicks stay ignored until iTween calls EntryTransitionFinished by name; renaming
            // that method would leave the popup locked.
            _clicked = true;
            EntryTransition();
        }

        private void EntryTransition() {
            Hashtable parameters = new Hashtable();

            parameters.Add("oncompletetarget", this.gameObject);
            parameters.Add("oncomplete", "EntryTransitionFinished");
            // Slides the window to local y 0 over 0.3 s; ExitTransition moves it to y -2000 the
            // same way.
            parameters.Add("y", 0);
            parameters.Add("islocal", true);
            parameters.Add("easetype", "linear");
            parameters.Add("time", 0.3f);

            iTween.MoveTo(_window, parameters);
        }

        private void EntryTransitionFinished() {
            _clicked = false;
        }

        private void ExitTransition() {
            Hashtable parameters = new Hashtable();

            parameters.Add("oncompletetarget", this.gameObject);
            parameters.Add("oncomplete", "ExitTransitionFinished");
            parameters.Add("y", -2000);
            parameters.Add("islocal", true);
            parameters.Add("easetype", "linear");
            parameters.Add("time", 0.3f);

            iTween.MoveTo(_window, parameters);
        }

        private void ExitTransitionFinished() {
            _window.SetActive(false);
            _background.SetActive(false);

            // A null callback is allowed; the popup then just closes.
            if (_nextAction != null) {
                _nextAction();
            }

            _nextAction = null;
            _yesAction = null;
            _noAction = null;
        }

    }

}
