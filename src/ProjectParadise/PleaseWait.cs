/*
 * Singleton wait overlay with a background and a globe object. Show turns them on and starts a
 * timeout of 60 seconds or a given time. Update adds frame time while the count runs and, once it
 * passes the limit, hides the overlay and opens a connection-problem popup. Hide stops and resets
 * the count. While the active scene is 02_Gameplay_Scene, Update does nothing, so no timeout fires
 * there.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectParadise
{
    public class PleaseWait : SingletonMonoBehaviour<PleaseWait>
    {
        [SerializeField]
        private GameObject backgroundObject;
        [SerializeField]
        private GameObject worldObject;

        bool canCountTimeout;
        float timeout;
        float waitTime;

        // Use this for initialization
        void Start()
        {
            canCountTimeout = false;
            timeout = 0;
            // The overlay starts hidden with no count running.
            Hide();
        }

        // Update is called once per frame
        void Update()
        {
            if (SceneManager.GetActiveScene().name == "02_Gameplay_Scene")
            {
                return;
            }

            if (canCountTimeout)
            {
                // Scaled frame time is used, so a timeScale of 0 freezes the timeout.
                timeout += Time.deltaTime;
            }

            if (timeout > waitTime)
            {
                Hide();
                canCountTimeout = false;
                timeout = 0;

                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
            }
        }

        public void Show(bool canHideGlobe = false)
        {
            // The ad banner is removed only when an object named AdMobAdsManager exists.
            if (GameObject.Find("AdMobAdsManager") != null)
            {
                SingletonMonoBehaviour<AdMobAdsManager>.Instance.destroyBanner();
            }

            backgroundObject.SetActive(true);

            // With canHideGlobe true, the globe keeps its current state.
            if (!canHideGlobe)
            {
                worldObject.SetActive(true);
            }

            waitTime = 60;
            canCountTimeout = true;
            timeout = 0;
        }

        /// <summary>
        /// An integer argument such as 120 picks this overload, since int converts to float but not
        /// to bool.
        /// </summary>
        public void Show(float time)
        {
            if (GameObject.Find("AdMobAdsManager") != null)
            {
                SingletonMonoBehaviour<AdMobAdsManager>.Instance.destroyBanner();
            }

            backgroundObject.SetActive(true);
            worldObject.SetActive(true);

            waitTime = time;
            canCountTimeout = true;
            timeout = 0;
        }

        public void Hide()
        {
            backgroundObject.SetActive(false);
            worldObject.SetActive(false);

            canCountTimeout = false;
            timeout = 0;
        }
    }
}
