/*
 * Runs as a single persistent instance that initializes Unity Ads, shows a video and handles its
 * result. PlayVideo stores an optional callback before showing the ad, and ShowReward reads it
 * afterwards. A finished view grants one hard-currency unit, opens a popup that receives the
 * callback, and refreshes scene-specific UI. A failed or skipped view calls the callback directly
 * and clears it. Before any of this, if music is on, the current scene's track is restarted.
 */
using System;
using UnityEngine;

using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using TelvaVik;



namespace ProjectParadise
{
    public class UnityAdsManager : MonoBehaviour
    {
        private const string APP_ID_IOS = "YOUR_UNITY_ADS_IOS_GAME_ID";
        private const string APP_ID_ANDROID = "YOUR_UNITY_ADS_ANDROID_GAME_ID";

        private const bool TEST_MODE = false;

        /// <summary>
        /// Set by the first Awake; read through Instance.
        /// </summary>
        private static UnityAdsManager m_instance;
        private Action _nextAction;

        public static UnityAdsManager Instance { get { return m_instance; } }

        void Awake()
        {
            // The first instance registers itself; a later one destroys its own GameObject and
            // stops before initializing ads.
            if (m_instance == null)
            {
                m_instance = this;
            }
            else if (m_instance != this)
            {
                Destroy(gameObject);
                return;
            }
            DontDestroyOnLoad(gameObject);

            if (Advertisement.isSupported)
            {
                Advertisement.Initialize(APP_ID_ANDROID, TEST_MODE);
            }
            else Debug.Log("Platform not supported");

            // Separately destroys this object whenever any other GameObject has the same name,
            // regardless of the m_instance check above.
            var allObjects = FindObjectsOfType<GameObject>();
            for (int i = allObjects.Length - 1; i >= 0; i--)
            {
                if (allObjects[i].transform.name == transform.name && allObjects[i].gameObject != transform.gameObject) Destroy(this.transform.gameObject);
            }
        }


        public void ShowVideo()
        {
            PlayVideo(null);
            return;
        }


        public void PlayVideo(Action action)
        {
            // If no ad is ready it returns silently, and the action is neither stored nor called;
            // IsVideoReady lets callers check first.
            if (!Advertisement.IsReady())
                return;

            _nextAction = action;
            ShowOptions options = new ShowOptions();
            // ShowReward runs with the outcome once the ad closes.
            options.resultCallback = ShowReward;
            Advertisement.Show(null, options);
        }


        public bool IsVideoReady()
        {
            return Advertisement.IsReady();
        }




        private void ShowReward(ShowResult result)
        {
            // Stopping before playing restarts the track for the active scene from its beginning;
            // each block checks a different scene.
            if (Database.Instance.CheckMusicState())
            {
                Scene sceneName = SceneManager.GetActiveScene();
                if (sceneName.name == "02_Gameplay_Scene")
                {
                    AudioController.Stop("170_full_wise-planning_0157");
                    AudioController.Play("170_full_wise-planning_0157");
                }
            }

            if (Database.Instance.CheckMusicState())
            {
                Scene sceneName = SceneManager.GetActiveScene();
                if (sceneName.name == "01_Main_Scene")
                {
                    AudioController.Stop("162_full_boss-move_0144");
                    AudioController.Play("162_full_boss-move_0144");
                }
            }

            switch (result)
            {
                // Finished view: hard currency goes up by one, for example from 5 to 6, and the
                // popup text is formatted with 1.
                case ShowResult.Finished:
                    SingletonMonoBehaviour<MentorManager>.Instance.DisableBackground();

                    int specialCurrency = Database.Instance.GetHardCurrency();
                    specialCurrency += 1;
                    Database.Instance.SetHardCurrency(specialCurrency);

                    // _nextAction is handed to the popup rather than called here, and it is not
                    // cleared on this path.
                    SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "EarnedGold"), 1), _nextAction, "OK", PopupType.Generic, true);

                    // Logs an analytics event and refreshes the gold display belonging to the
                    // current scene.
                    if (SceneManager.GetActiveScene().name == "02_Gameplay_Scene")
                    {
                        Prime31.FlurryAnalytics.logEvent("[store] Free Gold on Mentor");
                        SingletonMonoBehaviour<SendVideoGold>.Instance.goldText.text = string.Empty + Database.Instance.GetHardCurrency();
                    }

                    if (SceneManager.GetActiveScene().name == "01_Main_Scene")
                    {
                        Prime31.FlurryAnalytics.logEvent("[store] Free Gold on Store");
                        SingletonMonoBehaviour<TopLayer>.Instance.UpdateDataOnTop();
                        GameObject.Find("StoreScreen").GetComponent<StoreScreen>().UpdateInfo();
                    }
                    break;
                case ShowResult.Failed:
                // No reward is given; the stored action runs at once and is then cleared so a
                // later result cannot run it again.
                case ShowResult.Skipped:
                    if (_nextAction != null) _nextAction();
                    _nextAction = null;
                    break;
            }
        }
    }
}
