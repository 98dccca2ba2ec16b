/*
 * Drives the loading overlay: it shows a randomly chosen localized phrase, spins a globe object
 * every frame, and counts assets registered through AddAssetToLoad against those reported through
 * AddAssetAlreadyLoaded. Loading ends when the registered count is zero in Update, or when the
 * reported count comes within six of it. At that point the counters reset, PersistentData is told
 * via AlreadyLoadedMainScreen, the overlay hides itself and IsReady becomes true. OnEnable chooses
 * between a first-load and a later-load layout using PersistentData.FirstLoad. The phrase language
 * comes from PlayerPrefs, falling back to the system language on first run.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

namespace ProjectParadise
{
    /// <summary>
    /// Loading screen assets.
    /// </summary>
    public class LoadingScreenAssets : SingletonMonoBehaviour<LoadingScreenAssets>
    {
        [SerializeField]
        private List<Sprite> businessImages = new List<Sprite>();

        /// <summary>
        /// Shown on the first enable; other replaces it on later enables. OnEnable toggles both
        /// only when initial is assigned.
        /// </summary>
        [SerializeField]
        private GameObject initial;

        [SerializeField]
        private GameObject other;

        [SerializeField]
        private Image changingImage;

        /// <summary>
        /// Shown on the first load only; OnEnable never hides it.
        /// </summary>
        [SerializeField]
        private GameObject pin;

        /// <summary>
        /// Spun by -200 degrees per second about its local z axis in Update.
        /// </summary>
        [SerializeField]
        private GameObject worldObject;

        /// <summary>
        /// LoadPhrases writes to it only when it is assigned.
        /// </summary>
        [SerializeField]
        public Text loading;

        /// <summary>
        /// Number of Update calls between phrase changes. For example, 120 at 60 fps gives a new
        /// phrase about every two seconds. Zero or less changes it every frame, since count is
        /// already 1 at the first check.
        /// </summary>
        [SerializeField]
        private int timeInFramesToChangePhrase;

        /// <summary>
        /// Frames since the last phrase change; reset to 0 after each change.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Set by LoadPhrases. Update cycles phrases only once it is non-null.
        /// </summary>
        private string[] phrases;

        /// <summary>
        /// False until loading finishes in either Update or AddAssetAlreadyLoaded.
        /// </summary>
        public bool IsReady { get; private set; }

        /// <summary>
        /// Applied to the RectTransform when OnLevelWasLoaded reparents the overlay under Canvas.
        /// </summary>
        private Vector3 loadingScreenPosition;

        // Loading controller
        public int assetToLoadCount = 0;
        /// <summary>
        /// Completion is judged from these two counters, not from the contents of assetsToLoad.
        /// </summary>
        public int assetAlreadyLoaded = 0;

        /// <summary>
        /// Objects registered but not yet reported. Each report removes one matching entry, and
        /// completion clears the list.
        /// </summary>
        private List<GameObject> assetsToLoad = new List<GameObject> ();

        /// <summary>
        /// Each language array holds four phrases. LoadPhrases picks one array for the session.
        /// </summary>
        private string[] englishPhrases = new string[]
        {
            "Discover the pleasure in doing business.",
            "Profit with the Sustainable Planet.",
            "By business increase your wealth and that of your friends.",
            "Only business will make Sustainable the12 Territories."
        };

        private string[] spanishPhrases = new string[]
        {
            "Descubre el placer de hacer negocios.",
            "Obtener beneficios com el Planeta Sostenible.",
            "A través de negocios aumente su riqueza y la de sus amigos.",
            "Solamente negocios hará Sostenible los 12 Territorios."
        };

        private string[] portuguesePhrases = new string[]
        {
            "Descubra o Prazer em realizar Negócios.",
            "Lucre com o Planeta Sustentável.",
            "Através de Negócios aumente sua Riqueza e a de seus Amigos.",
            "Somente Negócios farão os 12 Territórios Sustentáveis."
        };

        private void Start()
        {
            // Runs before the first Update, so phrases exist by the time Update cycles them.
            LoadPhrases();
            IsReady = false;
        }

        private void OnEnable()
        {
            // FirstLoad false means the overlay is being enabled for the first time. Setting it
            // true here sends every later enable to the else branch and the other layout.
            if (!SingletonMonoBehaviour<PersistentData>.Instance.FirstLoad)
            {
            
                if (initial)
                {
                    initial.SetActive(true);
                    other.SetActive(false);
                }

                if (pin)
                    pin.gameObject.SetActive(true);
            
                SingletonMonoBehaviour<PersistentData>.Instance.FirstLoad = true;
            }
            else
            {
                if (initial)
                {
                    initial.SetActive(false);
                    other.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Gets the language.
        /// </summary>
        /// <returns>The language.</returns>
        private string GetLanguage()
        {
            // GetString returns an empty string when the key is absent, which triggers the
            // system-language fallback below.
            string savedLanguage = PlayerPrefs.GetString(DatabaseConstants.SAVED_LANGUAGE);

            if (string.IsNullOrEmpty(savedLanguage))
            {
                // Maps the device language to a supported code and saves it. For example, a French
                // device stores en, and later runs read en without checking the system language
                // again.
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.English:
                        savedLanguage = DatabaseConstants.ENGLISH;
                        PlayerPrefs.SetString(DatabaseConstants.SAVED_LANGUAGE, DatabaseConstants.ENGLISH);
                        break;
                    case SystemLanguage.Portuguese:
                        savedLanguage = DatabaseConstants.PORTUGUESE;
                        PlayerPrefs.SetString(DatabaseConstants.SAVED_LANGUAGE, DatabaseConstants.PORTUGUESE);
                        break;
                    case SystemLanguage.Spanish:
                        savedLanguage = DatabaseConstants.SPANISH;
                        PlayerPrefs.SetString(DatabaseConstants.SAVED_LANGUAGE, DatabaseConstants.SPANISH);
                        break;
                    default:
                        savedLanguage = DatabaseConstants.ENGLISH;
                        PlayerPrefs.SetString(DatabaseConstants.SAVED_LANGUAGE, DatabaseConstants.ENGLISH);
                        break;
                }
            }

            return savedLanguage;
        }

        /// <summary>
        /// Loads the phrases.
        /// </summary>
        private void LoadPhrases()
        {
            // Any unrecognized stored code falls back to English, so values other than en, pt or
            // es still yield phrases.
            switch (GetLanguage())
            {
                case DatabaseConstants.ENGLISH:
                    phrases = englishPhrases;
                    break;
                case DatabaseConstants.PORTUGUESE:
                    phrases = portuguesePhrases;
                    break;
                case DatabaseConstants.SPANISH:
                    phrases = spanishPhrases;
                    break;
                default:
                    phrases = englishPhrases;
                    break;
            }

            if (loading != null)
            {
                // Random.Range with int bounds excludes the upper bound, so with four phrases the
                // index is 0 to 3.
                loading.text = phrases[UnityEngine.Random.Range(0, phrases.Length)];
            }
        }

        /// <summary>
        /// Adds the asset to load.
        /// </summary>
        /// <param name="go">Go.</param>
        public void AddAssetToLoad(GameObject go)
        {
            // Registering the same object twice counts twice, while each report removes only one
            // matching list entry.
            assetsToLoad.Add(go);
            assetToLoadCount++;
        }

        private void Update()
        {
            if (phrases != null)
            {
                count++;

                if (timeInFramesToChangePhrase <= count)
                {
                    loading.text = phrases[UnityEngine.Random.Range(0, phrases.Length)];

                    count = 0;
                }                
            }

            // Rotate the world
            worldObject.transform.Rotate(new Vector3(0, 0, -200) * Time.deltaTime);
            
            // assetToLoadCount only rises through AddAssetToLoad, so an overlay with no
            // registrations closes on its first Update.
            if(assetToLoadCount == 0)
            {
                assetToLoadCount = 0;
                assetAlreadyLoaded = 0;
                assetsToLoad.Clear();

                SingletonMonoBehaviour<PersistentData>.Instance.AlreadyLoadedMainScreen();

                // Deactivating stops further Update calls, so this block runs once per activation.
                this.gameObject.SetActive(false);

                IsReady = true;
            }
                        
        }

        /// <summary>
        /// Adds the asset already loaded.
        /// </summary>
        /// <param name="go">Go.</param>
        public void AddAssetAlreadyLoaded(GameObject go)
        {        
            // Reporting an object that was never registered still increments the counter.
            if(assetsToLoad.Contains(go))
                assetsToLoad.Remove(go);

            assetAlreadyLoaded++;
            
            // Finishes early once the reported count is within six of the registered count. With
            // 20 registered, the 14th report closes the overlay (20 <= 14 + 6). With seven or
            // fewer registered, the first report closes it.
            if(assetToLoadCount <= assetAlreadyLoaded + 6)
            {
                assetToLoadCount = 0;
                assetAlreadyLoaded = 0;
                assetsToLoad.Clear();

                SingletonMonoBehaviour<PersistentData>.Instance.AlreadyLoadedMainScreen();

                this.gameObject.SetActive(false);

                IsReady = true;

            }
        }

        private void OnLevelWasLoaded(int level)
        {                   
            // level is the build index of the scene just loaded. The overlay is attached only when
            // it has no parent yet, so later loads of scene 1 leave it where it is.
            if (level == 1 && this.transform.parent == null)
            {                
                GameObject canvas = GameObject.Find("Canvas");
                                
                this.transform.SetParent(canvas.transform);
                
                // position is in world space and is set after SetParent, so the overlay lands at
                // loadingScreenPosition under its new parent.
                this.GetComponent<RectTransform>().position = loadingScreenPosition;
            }
        }
    }
}
