/*
 * Drives an options screen. On enable it matches the audio toggles, the Facebook logout button,
 * the Google Play buttons and the language flags to stored state, and its public methods act as UI
 * callbacks. Changing language takes two steps: SelectLanguage records a pending code in
 * selectedLanguage and may enable the confirm button, then ChangeLanguage saves it to PlayerPrefs,
 * swaps the card deck data, destroys most scene objects and reloads scene 0. The audio toggles
 * write straight to AudioController and Database. Facebook logout destroys service objects and
 * clears the session, while OnDisconect polls until FB reports logged out, then records the logout
 * in PlayerPrefs and reloads scene 0.
 */
namespace ProjectParadise
{
    #region Usings

    using System.Collections;
    using Facebook.Unity;
    using Prime31;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.SocialPlatforms;
    using UnityEngine.UI;
    using UnityEngine.Events;
    using System.Collections.Generic;
    using DG.Tweening;
    
    #endregion

    public class OptionsScreen : Screen
    {
        #region Public Vars

        /// <summary>
        /// Set to true by FacebookLogOut; this class only writes it and never reads it.
        /// </summary>
        public bool reload;

        /// <summary>
        /// Language toggles for pt, en and es; OnEnable turns exactly one of the three on to match
        /// the saved language code.
        /// </summary>
        [SerializeField]
        public GameObject brFlag;
        [SerializeField]
        public GameObject enFlag;
        [SerializeField]
        public GameObject esFlag;
        /// <summary>
        /// Made interactable by SelectLanguage when a different language is picked, and by either
        /// audio callback; OnEnable always resets it to non-interactable.
        /// </summary>
        [SerializeField]
        public GameObject confirmButton;
        #endregion
        #region Serialized Fields

        /// <summary>
        /// Its Button is interactable only if FB.IsLoggedIn was true when OnEnable last ran.
        /// </summary>
        [SerializeField]
        private GameObject logout;

        /// <summary>
        /// Opened unchanged as a URL by About.
        /// </summary>
        [SerializeField]
        private string about;
        [SerializeField]
        private string rateOurGame;
        [SerializeField]
        private string help;
        [SerializeField]
        private string legal;
        [SerializeField]
        private string follow;
        /// <summary>
        /// Turned on by Replay just before the gameplay scene loads.
        /// </summary>
        [SerializeField]
        private GameObject loading;

        /// <summary>
        /// Hidden on every SetGPGSButtons call, whatever the authentication state.
        /// </summary>
        [SerializeField]
        private GameObject gamecenterButton;

        /// <summary>
        /// The sign-in button shows only while the local social user is unauthenticated; the
        /// ranking and achievements buttons show in the opposite case.
        /// </summary>
        [SerializeField]
        private GameObject gpGameServiceButton;
        [SerializeField]
        private GameObject gpRankingButton;
        [SerializeField]
        private GameObject gpAchievementsButton;


        /// <summary>
        /// Read by CheckMusic and CheckSoundFX; OnEnable only ever turns these toggles off to match
        /// a stored off state, never on.
        /// </summary>
        [SerializeField]
        private GameObject musicToggle;

        [SerializeField]
        private GameObject soundfxToggle;

        #endregion
        #region Protected Fields

        /// <summary>
        /// Pending language code set by the flag toggles; Help, FollowUs and Legal also use it to
        /// pick a page, and any value other than pt or en falls through to the Spanish page.
        /// </summary>
        protected string selectedLanguage;
        protected bool isEnableSettings;
        #endregion
        #region Public Methods

        /// <summary>
        /// Looks up the tip text through LanguageManager and passes it, with 20 and
        /// MentorType.HELP, unchanged to MentorManager.
        /// </summary>
        public void ShowMentorTip()
        {
            SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(
                LanguageManager.LoadText("Mentor", "Tutorial", "OfferScreenResourceMovement"), 20, MentorType.HELP);
        }

        #endregion

        #region Private Methods

        private void OnEnable()
        {
            // Refreshes the social buttons first so they reflect the authentication state each
            // time the screen appears.
            SetGPGSButtons();
            // If music is stored off, stop it and uncheck the toggle; if stored on, start it only
            // when the clip is not already playing, so reopening the screen does not restart the
            // track.
            if (Database.Instance.CheckMusicState() == false)
            {
                PlayMusic(false);
                musicToggle.GetComponent<Toggle>().isOn = false;
            }
            else if (AudioController.IsPlaying("162_full_boss-move_0144") == false)
            {
                PlayMusic(true);
            }

            // Only the toggle is updated here; the SFX volume is left as it is.
            if (Database.Instance.CheckSFXState() == false)
            {
                soundfxToggle.GetComponent<Toggle>().isOn = false;
            }

            if (FB.IsLoggedIn)
                logout.GetComponent<Button>().interactable = true;
            else
                logout.GetComponent<Button>().interactable = false;
            // Falls back to en when no language has been saved.
            selectedLanguage = PlayerPrefs.GetString("SavedLanguage", "en");

            // Any code other than pt or en, including an unknown one, checks the Spanish flag.
            if(selectedLanguage == "pt")
            {
                brFlag.GetComponent<Toggle>().isOn = true;
                enFlag.GetComponent<Toggle>().isOn = false;
                esFlag.GetComponent<Toggle>().isOn = false;
            }
            else if(selectedLanguage == "en")
            {
                brFlag.GetComponent<Toggle>().isOn = false;
                enFlag.GetComponent<Toggle>().isOn = true;
                esFlag.GetComponent<Toggle>().isOn = false;
            }
            else 
            {
                brFlag.GetComponent<Toggle>().isOn = false;
                enFlag.GetComponent<Toggle>().isOn = false;
                esFlag.GetComponent<Toggle>().isOn = true;
            }
            // Reset so that reopening the screen never leaves an earlier pending change ready to
            // confirm.
            confirmButton.GetComponent<Button>().interactable = false;
        }

        /// <summary>
        /// Reads SavedLanguage without a default, unlike ChangeLanguage, so when nothing is saved
        /// the stored value is empty and even picking en enables confirm. Example: saved en, pick
        /// es, and confirm is enabled with selectedLanguage set to es; pick en again and confirm is
        /// disabled.
        /// </summary>
        public void SelectLanguage(string language)
        {
            if(language != PlayerPrefs.GetString("SavedLanguage"))
            {
                confirmButton.GetComponent<Button>().interactable = true;
            }
            else
            {
                confirmButton.GetComponent<Button>().interactable = false;
            }
            selectedLanguage = language;
        }

        /// <summary>
        /// A branch runs only when the selection differs from the saved code. It copies that
        /// language's deck, card version and card language keys into the active keys and points
        /// PersistentData's active card data at the matching set. Example: saved en, selected es:
        /// businessDeck receives businessDeckES, businessCardLanguage becomes es, and the Spanish
        /// card data becomes active.
        /// </summary>
        public void ChangeLanguage()
        {
            string currentLanguage = PlayerPrefs.GetString("SavedLanguage", "en");
            // Stays empty if the selection equals the saved code or is not pt, en or es.
            string newLanguage = string.Empty;
            if(selectedLanguage == "pt" && currentLanguage != selectedLanguage){
                PlayerPrefs.SetString("SavedLanguage", "pt");
                newLanguage = "pt";

                PlayerPrefs.SetString("businessDeck", PlayerPrefs.GetString("businessDeckPT"));
                PlayerPrefs.SetString("businessCardVersion", PlayerPrefs.GetString("businessCardVersionPT"));
                PlayerPrefs.SetString("businessCardLanguage", "pt");

                PlayerPrefs.SetString("insightDeck", PlayerPrefs.GetString("insightDeckPT"));
                PlayerPrefs.SetString("insightCardVersion", PlayerPrefs.GetString("insightCardVersionPT"));
                PlayerPrefs.SetString("insightCardLanguage", "pt");

                PlayerPrefs.SetString("challengeDeck", PlayerPrefs.GetString("challengeDeckPT"));
                PlayerPrefs.SetString("challengeCardVersion", PlayerPrefs.GetString("challengeCardVersionPT"));
                PlayerPrefs.SetString("challengeCardLanguage", "pt");

                SingletonMonoBehaviour<PersistentData>.Instance.BusinessCardData = SingletonMonoBehaviour<PersistentData>.Instance.BusinessCardDataPortuguese;
                SingletonMonoBehaviour<PersistentData>.Instance.InsightCardData = SingletonMonoBehaviour<PersistentData>.Instance.InsightCardDataPortuguese;
                SingletonMonoBehaviour<PersistentData>.Instance.ChallengeCardData = SingletonMonoBehaviour<PersistentData>.Instance.ChallengeCardDataPortuguese;
            }
            else if(selectedLanguage == "en" && currentLanguage != selectedLanguage)
            {
                PlayerPrefs.SetString("SavedLanguage", "en");
                newLanguage = "en";

                PlayerPrefs.SetString("businessDeck", PlayerPrefs.GetString("businessDeckEN"));
                PlayerPrefs.SetString("businessCardVersion", PlayerPrefs.GetString("businessCardVersionEN"));
                PlayerPrefs.SetString("businessCardLanguage", "en");

                PlayerPrefs.SetString("insightDeck", PlayerPrefs.GetString("insightDeckEN"));
                PlayerPrefs.SetString("insightCardVersion", PlayerPrefs.GetString("insightCardVersionEN"));
                PlayerPrefs.SetString("insightCardLanguage", "en");

                PlayerPrefs.SetString("challengeDeck", PlayerPrefs.GetString("challengeDeckEN"));
                PlayerPrefs.SetString("challengeCardVersion", PlayerPrefs.GetString("challengeCardVersionEN"));
                PlayerPrefs.SetString("challengeCardLanguage", "en");

                SingletonMonoBehaviour<PersistentData>.Instance.BusinessCardData = SingletonMonoBehaviour<PersistentData>.Instance.BusinessCardDataEnglish;
                SingletonMonoBehaviour<PersistentData>.Instance.InsightCardData = SingletonMonoBehaviour<PersistentData>.Instance.InsightCardDataEnglish;
                SingletonMonoBehaviour<PersistentData>.Instance.ChallengeCardData = SingletonMonoBehaviour<PersistentData>.Instance.ChallengeCardDataEnglish;
            }
            else if(selectedLanguage == "es" && currentLanguage != selectedLanguage)
            {
                PlayerPrefs.SetString("SavedLanguage", "es");
                newLanguage = "es";

                PlayerPrefs.SetString("businessDeck", PlayerPrefs.GetString("businessDeckES"));
                PlayerPrefs.SetString("businessCardVersion", PlayerPrefs.GetString("businessCardVersionES"));
                PlayerPrefs.SetString("businessCardLanguage", "es");

                PlayerPrefs.SetString("insightDeck", PlayerPrefs.GetString("insightDeckES"));
                PlayerPrefs.SetString("insightCardVersion", PlayerPrefs.GetString("insightCardVersionES"));
                PlayerPrefs.SetString("insightCardLanguage", "es");

                PlayerPrefs.SetString("challengeDeck", PlayerPrefs.GetString("challengeDeckES"));
                PlayerPrefs.SetString("challengeCardVersion", PlayerPrefs.GetString("challengeCardVersionES"));
                PlayerPrefs.SetString("challengeCardLanguage", "es");

                SingletonMonoBehaviour<PersistentData>.Instance.BusinessCardData = SingletonMonoBehaviour<PersistentData>.Instance.BusinessCardDataSpanish;
                SingletonMonoBehaviour<PersistentData>.Instance.InsightCardData = SingletonMonoBehaviour<PersistentData>.Instance.InsightCardDataSpanish;
                SingletonMonoBehaviour<PersistentData>.Instance.ChallengeCardData = SingletonMonoBehaviour<PersistentData>.Instance.ChallengeCardDataSpanish;
            }

            // The game reloads only when the language changed.
            if (newLanguage == string.Empty)
            {
                return;
            }

            // Frees asset bundles and destroys the Communicator and AudioController objects. Both
            // must exist, because the FindObjectOfType result is dereferenced. Then every other
            // active GameObject is destroyed except objects tagged Facebook, the StoreManager's
            // object and the object named [DOTween].
            SingletonMonoBehaviour<PersistentData>.Instance.ClearAssetBundleFromMemory();
            Destroy(FindObjectOfType<Communicator>().gameObject);
            Destroy(FindObjectOfType<AudioController>().gameObject);
            GameObject[] gameObjects = FindObjectsOfType<GameObject>();
            // Destroy is deferred to the end of the frame, so the array stays valid during the
            // loop; StoreManager.Instance is read on each pass and must not be null.
            for(int i = gameObjects.Length - 1; i >= 0; i--)
            {
                if(gameObjects[i].tag != "Facebook" &&
                    gameObjects[i] != StoreManager.Instance.gameObject && gameObjects[i].name != "[DOTween]")
                {
                    Destroy(gameObjects[i]);
                }
            }
            // Build index 0 starts the game again with the new language keys and card data in
            // place.
            SceneManager.LoadScene(0);
        }

        // if is  checked will begin music, but if is unchecked will stop music
        public void CheckMusic()
        {
            if (musicToggle.GetComponent<Toggle>().isOn == true)
                PlayMusic(true);
            else
                PlayMusic(false);
            // Makes confirm clickable even though the music setting has already been applied and
            // stored.
            confirmButton.GetComponent<Button>().interactable = true;
        }

        /// <summary>
        /// Sets the Music category volume to 0.75 when on and 0 when off, starts or stops the clip,
        /// logs an analytics event and stores the state through Database.
        /// </summary>
        private void PlayMusic(bool canPlay)
        {
            if (canPlay == true)
            {
                AudioController.SetCategoryVolume("Music", 0.75f);
                AudioController.PlayMusic("162_full_boss-move_0144");
                FlurryAnalytics.logEvent("[initial screen] Sound On");
                Database.Instance.SetMusicState(true);
            }
            else
            {
                AudioController.SetCategoryVolume("Music", 0.0f);
                AudioController.StopMusic();
                FlurryAnalytics.logEvent("[initial screen] Sound Off");
                Database.Instance.SetMusicState(false);
            }
        }

        /// <summary>
        /// Sets SFX volume to 1 when on and 0 when off, and stores the state at once, as the music
        /// toggle does.
        /// </summary>
        public void CheckSoundFX()
        {
            if (soundfxToggle.GetComponent<Toggle>().isOn == true)
            {
                AudioController.SetCategoryVolume("SFX", 1.0f);
                Database.Instance.SetSFXState(true);
            }
            else
            {
                AudioController.SetCategoryVolume("SFX", 0.0f);
                Database.Instance.SetSFXState(false);
            }
            confirmButton.GetComponent<Button>().interactable = true;
        }

        /// <summary>
        /// Destroys each listed service object if GameObject.Find locates an active object with
        /// that name. It then clears FBConnect's data, disconnects the multiplayer client, logs out
        /// of Facebook and frees asset bundles. It loads no scene itself.
        /// </summary>
        public void FacebookLogOut()
        {
            FlurryAnalytics.logEvent("[facebook] logout");
            SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);

            if (GameObject.Find("PushWoosh"))
            {
                Destroy(GameObject.Find("PushWoosh").gameObject);
            }
            if (GameObject.Find("Communicator"))
            {
                Destroy(GameObject.Find("Communicator").gameObject);
            }
            if (GameObject.Find("ChartboostManager"))
            {
                Destroy(GameObject.Find("ChartboostManager").gameObject);
            }
            if (GameObject.Find("AudioController"))
            {
                Destroy(GameObject.Find("AudioController").gameObject);
            }
            if (GameObject.Find("GoogleIABEventListener"))
            {
                Destroy(GameObject.Find("GoogleIABEventListener").gameObject);
            }
            if (GameObject.Find("FlurryManager"))
            {
                Destroy(GameObject.Find("FlurryManager").gameObject);
            }

            SingletonMonoBehaviour<FBConnect>.Instance.ClearFB();
            reload = true;
            GameMultiplayerClient.Instance.Client.Disconnect();
            FB.LogOut();
            SingletonMonoBehaviour<PersistentData>.Instance.ClearAssetBundleFromMemory();
        }

        /// <summary>
        /// Starts polling for the end of the Facebook session.
        /// </summary>
        public void OnDisconect()
        {
            StartCoroutine("CheckForSuccessfulLogout");
        }

        /// <summary>
        /// Each pass that still sees FB.IsLoggedIn waits 0.1 s and starts a fresh copy of itself by
        /// name, so polling goes on until logout completes; the first pass that sees the user
        /// logged out triggers the reload.
        /// </summary>
        private IEnumerator CheckForSuccessfulLogout()
        {
            if (FB.IsLoggedIn)
            {
                //10 frames per second should be enough.
                yield return new WaitForSeconds(0.1f);
                StartCoroutine("CheckForSuccessfulLogout");
            }
            else
            {
                EnableFacebookLoginButton();
            }
        }

        /// <summary>
        /// Stores FACEBOOK_LOGOUT as YES in PlayerPrefs, then reloads build index 0.
        /// </summary>
        private void EnableFacebookLoginButton()
        {
            PlayerPrefs.SetString("FACEBOOK_LOGOUT", "YES");
            SceneManager.LoadScene(0);
        }

        public void About()
        {
            Application.OpenURL(about);
        }

        /// <summary>
        /// Picks a contact page from selectedLanguage, and any code besides pt and en gets the
        /// Spanish page; FollowUs opens the same three pages.
        /// </summary>
        public void Help()
        {
            if (selectedLanguage == "pt")
            {
                Application.OpenURL("http://studio.example/contact/");
            }
            else if (selectedLanguage == "en")
            {
                Application.OpenURL("http://studio.example/en/contact/");
            }
            else 
            {
                Application.OpenURL("http://studio.example/es/contact/");
            }
        }

        public void FollowUs()
        {
            if (selectedLanguage == "pt")
            {
                Application.OpenURL("http://studio.example/contact/");
            }
            else if (selectedLanguage == "en")
            {
                Application.OpenURL("http://studio.example/en/contact/");
            }
            else
            {
                Application.OpenURL("http://studio.example/es/contact/");
            }
        }

        public void RateOurGame()
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.examplestudio.Deed");

        }

        public void ShowGameCenter()
        {
        }

        /// <summary>
        /// If authentication fails nothing changes; if it succeeds the buttons switch to the
        /// signed-in layout.
        /// </summary>
        public void LoginOnGooglePlayServices()
        {
            Social.localUser.Authenticate((bool success) =>
            {
                if (success == true)
                {
                    SetGPGSButtons();
                }
            });
        }
        
        private void SetGPGSButtons()
        {
            if (Social.localUser.authenticated == false)
            {
                gpGameServiceButton.SetActive(true);
                gpAchievementsButton.SetActive(false);
                gpRankingButton.SetActive(false);
            }
            else
            {
                gpGameServiceButton.SetActive(false);
                gpAchievementsButton.SetActive(true);
                gpRankingButton.SetActive(true);
            }
            gamecenterButton.SetActive(false);
        }

        /// <summary>
        /// Opens the achievements UI of the active UnityEngine.Social platform.
        /// </summary>
        public void ShowAchievements()
        {
            Social.ShowAchievementsUI();
        }

        public void ShowLeaderboard()
        {
            Social.ShowLeaderboardUI();
        }

        /// <summary>
        /// Uses the same pt, en and other split as Help to pick the terms page for that language.
        /// </summary>
        public void Legal()
        {
            if (selectedLanguage == "pt")
            {
                Application.OpenURL("http://www.studio.example/EULA/Deed/terms2-pt.html");
            }
            else if (selectedLanguage == "en")
            {
                Application.OpenURL("http://www.studio.example/EULA/Deed/terms2-en.html");
            }
            else
            {
                Application.OpenURL("http://www.studio.example/EULA/Deed/terms2-es.html");
            }
        }

        /// <summary>
        /// Starts a tutorial
        /// </summary>
        public void Replay()
        {
            // Shows the loading overlay and sets PersistentData for a fresh single-player tutorial
            // before loading the gameplay scene by name; the analytics call after LoadScene still
            // runs, because the scene switch completes later.
            loading.SetActive(true);
            PersistentData.Instance.WillLoad = false;
            PersistentData.Instance.SetSingleplayer();
            PersistentData.Instance.IsTutorial = true;
            SceneManager.LoadScene("02_Gameplay_Scene");
            FlurryAnalytics.logEvent("[options] Repetir tutorial");
        }
        #endregion

        #region Button Responses

        /// <summary>
        /// Asks FBConnect to log out; OnDisconect is the separate callback that waits for the
        /// session to end.
        /// </summary>
        public void Disconnect()
        {
            SingletonMonoBehaviour<FBConnect>.Instance.CallFBLogout();
        }
        #endregion
    }
}
