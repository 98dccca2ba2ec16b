/*
 * Drives the first loading screen. It fetches language data, card data and XP data, then downloads
 * four asset bundles one after another, while each frame it spins a globe, shows download progress
 * and swaps a localized tip phrase. Start sets PersistentData.WillLoad and launches
 * LoadAssetBundle, and Update reads the shared www field, which the coroutine replaces for each
 * bundle, to show a percentage. Any bundle error destroys every GameObject and reloads the loading
 * scene to start over. Once all four bundles succeed they are handed to PersistentData, and the
 * game moves to the tutorial or to the main scene.
 */
namespace ProjectParadise
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.SceneManagement;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Screen for loading everything necessary in game
    /// </summary>
    public class LoadingScreen : Screen
    {
        [SerializeField] private GameObject bar;
        [SerializeField] private Text loadText;
        [SerializeField] private Text percentageText;
        [SerializeField] private GameObject worldObject;
        [SerializeField] public GameObject assetBundleLoaderPrefab;
        [SerializeField] public Text loading;
        [SerializeField] public Text downloadPart;
        [SerializeField] public GameObject loadingScreenAssets;
        /// <summary>
        /// Number of frames each tip phrase stays before a new random one is picked.
        /// </summary>
        [SerializeField] private int timeInFramesToChangePhrase;
        /// <summary>
        /// Frames counted since the last phrase change.
        /// </summary>
        private int count;
        /// <summary>
        /// Tip array chosen by LoadPhrases. Update calls LoadPhrases whenever this is still null.
        /// </summary>
        private string[] phrases;
        /// <summary>
        /// The download in progress. It is replaced for each bundle and read by Update for the
        /// percentage.
        /// </summary>
        private WWW www;
        /// <summary>
        /// One-based index of the bundle being downloaded, shown as "count/total".
        /// </summary>
        private int assetBundleCount = 1;
        /// <summary>
        /// Matches the four downloads in LoadAssetBundle.
        /// </summary>
        private int assetBundleTotal = 4;

        /// <summary>
        /// One tip array per supported language, each with four phrases. LoadPhrases picks one
        /// array by language code.
        /// </summary>
        private string[] englishPhrases = { "Discover the pleasure in doing business.", 
            "Profit with the Sustainable Planet.", "By business increase your wealth and that of your friends.",
            "Only business will make Sustainable the12 Territories."
        };

        private string[] portuguesePhrases = { "Descubra o Prazer em realizar Negócios.", 
            "Lucre com o Planeta Sustentável.", "Através de Negócios aumente sua Riqueza e a de seus Amigos.", 
            "Somente Negócios farão os 12 Territórios Sustentáveis."
        };

        private string[] spanishPhrases = { "Descubre el placer de hacer negocios.", 
            "Obtener beneficios com el Planeta Sostenible.", "A través de negocios aumente su riqueza y la de sus amigos.",
            "Solamente negocios hará Sostenible los 12 Territorios."
        };

        /// <summary>
        /// Bundle addresses, downloaded in this order by LoadAssetBundle and passed to
        /// SaveAssetBundle in the same order.
        /// </summary>
        private string url = "https://storage.example/assetbundles/AssetBundle-5.unity3d";
        private string url2 = "https://storage.example/assetbundles/AssetBundle-Gameplay-5.unity3d";
        private string url3 = "https://storage.example/assetbundles/BusinessCard-5.unity3d";
        private string url4 = "https://storage.example/assetbundles/MentorBundle-5.unity3d";


        private static Dictionary<string, int> sb;

        /// <summary>
        /// Called when screen is starting
        /// </summary>
        private void Start()
        {
            // WillLoad is set to true while loading runs. The tutorial branch at the end sets it
            // back to false.
            SingletonMonoBehaviour<PersistentData>.Instance.WillLoad = true;
            StartCoroutine(this.LoadAssetBundle());
            // Runs after the coroutine starts, so loading text and a phrase appear on the first
            // frame.
            this.LoadPhrases();
        }

        /// <summary>
        /// Gets the language.
        /// </summary>
        /// <returns> The language.</returns>
        private string GetLanguage()
        {
            // A missing key returns the null default, which the empty check below treats the same
            // as an empty saved value.
            string language = PlayerPrefs.GetString("SavedLanguage", null);
            if (string.IsNullOrEmpty(language))
            {
                // The system language maps to "en", "pt" or "es", and any other language falls
                // back to "en". The choice is saved, so later calls return the stored code.
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.English:
                        language = "en";
                        PlayerPrefs.SetString("SavedLanguage", "en");
                        break;
                    case SystemLanguage.Portuguese:
                        language = "pt";
                        PlayerPrefs.SetString("SavedLanguage", "pt");
                        break;
                    case SystemLanguage.Spanish:
                        language = "es";
                        PlayerPrefs.SetString("SavedLanguage", "es");
                        break;
                    default:
                        language = "en";
                        PlayerPrefs.SetString("SavedLanguage", "en");
                        break;
                }
                return language;
            }
            else {
                return language;
            }
        }

        /// <summary>
        /// Load the phrases.
        /// </summary>
        private void LoadPhrases()
        {
            // Any code other than "pt" or "es" uses the English text and phrases.
            switch (this.GetLanguage())
            {
                case "en":
                    // loadText is optional and checked for null, but loading is used without a
                    // check.
                    if (this.loadText != null)
                    {
                        this.loadText.text = "Loading...";
                    }
                    this.phrases = this.englishPhrases;
                    break;
                case "pt":
                    if (this.loadText != null)
                    {
                        this.loadText.text = "Carregando...";
                    }
                    this.phrases = this.portuguesePhrases;
                    break;
                case "es":
                    if (this.loadText != null)
                    {
                        this.loadText.text = "Cargando...";
                    }
                    this.phrases = this.spanishPhrases;
                    break;
                default:
                    if (this.loadText != null)
                    {
                        this.loadText.text = "Loading...";
                    }
                    this.phrases = this.englishPhrases;
                    break;
            }

            // Random.Range with int arguments excludes the upper bound, so four phrases give an
            // index from 0 to 3.
            this.loading.text = this.phrases[Random.Range(0, this.phrases.Length)];
        }

        /// <summary>
        /// Called when screen is updated
        /// </summary>
        private void Update()
        {
            if (this.phrases != null)
            {
                this.count++;

                // Counted in frames, so the real interval depends on frame rate. For example, 300
                // frames at 60 fps is about 5 seconds. A value of zero or less changes the phrase
                // every frame.
                if (this.timeInFramesToChangePhrase <= this.count)
                {
                    this.loading.text = this.phrases[Random.Range(0, this.phrases.Length)];
                    this.count = 0;
                }
            }
            else
            {
                this.LoadPhrases();
            }

            // Turns the globe -80 degrees per second around z, scaled by frame time.
            this.worldObject.transform.Rotate(new Vector3(0, 0, -80) * Time.deltaTime);
            if(this.www != null)
            {
                // progress runs from 0 to 1 and is truncated after scaling. A progress of 0.457,
                // for example, shows "45 %".
                float progress = this.www.progress * 100;
                int percent = (int)progress;
                this.percentageText.text = percent.ToString() + " %";
            }
        }

        /// <summary>
        /// This method is to load all custom assetbundles
        /// </summary>
        /// <returns>nothing</returns>
        private IEnumerator LoadAssetBundle()
        {
            // Each yield return StartCoroutine waits for that loader to finish, so the five data
            // loads run strictly in sequence before any bundle download.
            yield return StartCoroutine(LanguageManager.LoadLanguage());

            yield return StartCoroutine(CardsDownloader.DownloadBusinessCards());
           
            yield return StartCoroutine(CardsDownloader.DownloadInsightCards());
            
            yield return StartCoroutine(CardsDownloader.DownloadChallengeCards());
            
            yield return StartCoroutine(XpDownloader.DownloadXpData());

            #region wait cache
            // Waits one frame at a time until Caching.ready is true, since LoadFromCacheOrDownload
            // needs the cache.
            while (!Caching.ready)
            {
                yield return null;
            }

            #endregion
            #region search assetBundle
            // The second argument is the cache version. A cached bundle with the same version is
            // reused, and otherwise the bundle is downloaded.
            this.www = WWW.LoadFromCacheOrDownload(this.url, 1);
            // Shows "1/4" for the first bundle.
            this.downloadPart.text = this.assetBundleCount + "/" + this.assetBundleTotal;
            // Yielding the request suspends the coroutine until the download completes or fails.
            yield return this.www;

            if (this.www.error != null)
            {
                // On a download error, every object is destroyed and the loading scene is loaded
                // again to restart.
                GameObject[] allGameObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));
                foreach (GameObject go in allGameObjects)
                    Destroy(go);

                SceneManager.LoadScene("00_Loading_Scene");
                yield break;
            }

            // The bundle is taken from the request before the request is disposed.
            AssetBundle bundle = this.www.assetBundle;
            #endregion

            // Disposes the finished request before the field is reused for the next download.
            this.www.Dispose();
            #region search assetBundle
            this.www = WWW.LoadFromCacheOrDownload(this.url2, 1);
            // Counter advances before each later download, showing "2/4", "3/4" and then "4/4".
            this.assetBundleCount++;
            this.downloadPart.text = this.assetBundleCount + "/" + this.assetBundleTotal;
            yield return this.www;

            // Same restart as for the first bundle: destroy everything and reload the loading
            // scene.
            if (this.www.error != null)
            {
                GameObject[] allGameObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));
                foreach (GameObject go in allGameObjects)
                    Destroy(go);
                SceneManager.LoadScene("00_Loading_Scene");
                yield break;
            }

            AssetBundle bundle2 = this.www.assetBundle;
            #endregion

            this.www.Dispose();
            #region search assetBundle
            // This bundle is requested with cache version 2 rather than 1.
            this.www = WWW.LoadFromCacheOrDownload(this.url3, 2);
            this.assetBundleCount++;
            this.downloadPart.text = this.assetBundleCount + "/" + this.assetBundleTotal;
            yield return this.www;

            // Same restart on error.
            if (this.www.error != null)
            {
                GameObject[] allGameObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));
                foreach (GameObject go in allGameObjects)
                    Destroy(go);
                SceneManager.LoadScene("00_Loading_Scene");
                yield break;
            }

            AssetBundle bundle3 = this.www.assetBundle;
            #endregion

            this.www.Dispose();
            #region search assetBundle

            this.www = WWW.LoadFromCacheOrDownload(this.url4, 1);
            this.assetBundleCount++;
            this.downloadPart.text = this.assetBundleCount + "/" + this.assetBundleTotal;
            yield return this.www;

            // Same restart on error.
            if (this.www.error != null)
            {
                GameObject[] allGameObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));
                foreach (GameObject go in allGameObjects)
                    Destroy(go);
                SceneManager.LoadScene("00_Loading_Scene");
                yield break;
            }

            AssetBundle bundle4 = this.www.assetBundle;
          
            #endregion

            this.www.Dispose();
            // All four bundles are stored together, in download order.
            SingletonMonoBehaviour<PersistentData>.Instance.SaveAssetBundle(bundle, bundle2, bundle3, bundle4);
            GameObject assetBundleLoader = Instantiate(this.assetBundleLoaderPrefab);

            // A missing or zero "playedTutorial" value sends the player into the single-player
            // tutorial in the gameplay scene. This method does not set that value.
            if (PlayerPrefs.GetInt("playedTutorial", 0) == 0){
            	// The tutorial path sets WillLoad to false, marks single-player and sets
            	// IsTutorial before loading the gameplay scene.
            	SingletonMonoBehaviour<PersistentData>.Instance.WillLoad = false;
                SingletonMonoBehaviour<PersistentData>.Instance.SetSingleplayer();
                SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial = true;
                SceneManager.LoadScene("02_Gameplay_Scene");
	        }else{
	            // Players who have finished the tutorial go to the main scene.
	            SceneManager.LoadScene("01_Main_Scene");
	        }
        }
    }
}
