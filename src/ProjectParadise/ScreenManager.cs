using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectParadise
{
    /// <summary>
    /// Switches between the scene's screens, which are its children (active or not). The screen
    /// active when the scene starts is the current one; changing screens runs the current
    /// screen's exit transition and the new one's entry transition.
    /// </summary>
    public class ScreenManager : SingletonMonoBehaviour<ScreenManager>
    {
        private List<Screen> _screens;
        private Screen _currentScreen;

        /// <summary>
        /// True once the child screens have been collected.
        /// </summary>
        public bool AlreadySetScreens { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            SetScreens();
        }

        private void SetScreens()
        {
            if (AlreadySetScreens)
            {
                return;
            }

            _screens = new List<Screen>(GetComponentsInChildren<Screen>(true));
            _currentScreen = _screens.Find(screen => screen.gameObject.activeSelf);
            AlreadySetScreens = true;
        }

        /// <summary>
        /// The screen of exactly the given type, or null when the scene has none.
        /// </summary>
        public Screen GetScreenTypeOf(Type screenType)
        {
            SetScreens();
            return _screens.Find(screen => screen.GetType() == screenType);
        }

        public void ChangeScreen(Screen screen)
        {
            SetScreens();
            if (_currentScreen != null && _currentScreen != screen)
            {
                _currentScreen.ExitTransition();
            }
            _currentScreen = screen;
            _currentScreen.EntryTransition();
        }

        /// <summary>
        /// Makes an already shown screen the current one and closes the others, without
        /// transitions for it.
        /// </summary>
        public void SelectScreen(Screen screen)
        {
            SetScreens();
            foreach (Screen other in _screens)
            {
                if (other != screen && other.gameObject.activeSelf)
                {
                    other.ExitTransition();
                }
            }
            _currentScreen = screen;
        }

        public void CloseAll()
        {
            SetScreens();
            foreach (Screen screen in _screens)
            {
                if (screen.gameObject.activeSelf)
                {
                    screen.ExitTransition();
                }
            }
            _currentScreen = null;
        }
    }
}
