/*
 * Keeps three card decks (business, insight and challenge) cached in PlayerPrefs for English,
 * Portuguese and Spanish, and hands the deck for the current language to the PersistentData
 * singleton. Each download method is a Unity coroutine that works through en, pt and es in that
 * order. For each language it asks a version endpoint for the server's current version and
 * compares it with the stored one. It downloads the deck only when the deck is missing, outdated,
 * or the deck's language key is unset. Deck text and version are written back to PlayerPrefs, so a
 * later run can work from the cache when the server is unreachable. When a request fails and
 * nothing usable is cached for that step, the method tears down the scene, reloads the loading
 * scene and stops.
 */
namespace ProjectParadise
{
    using SimpleJSON;
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public static class CardsDownloader
    {
        /// <summary>
        /// Returns the saved language code; on first use it derives one from the device language
        /// and saves it, so later calls skip the switch. English, Portuguese and Spanish map to en,
        /// pt and es, and any other system language falls back to en. For example, a device set to
        /// French yields en and stores en. The download methods use the result to choose which
        /// cached deck goes into PersistentData.
        /// </summary>
        public static string GetLanguage()
        {
            // PlayerPrefs.GetString returns an empty string for a missing key, which is what sends
            // a first run into the switch below.
            string str = PlayerPrefs.GetString("SavedLanguage");
            if (String.IsNullOrEmpty(str))
            {
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.English:
                        str = "en";
                        PlayerPrefs.SetString("SavedLanguage", "en");
                        break;

                    case SystemLanguage.Portuguese:
                        str = "pt";
                        PlayerPrefs.SetString("SavedLanguage", "pt");
                        break;

                    case SystemLanguage.Spanish:
                        str = "es";
                        PlayerPrefs.SetString("SavedLanguage", "es");
                        break;

                    default:
                        str = "en";
                        PlayerPrefs.SetString("SavedLanguage", "en");
                        break;
                }
            }
            return str;
        }

        /// <summary>
        /// Coroutine: it must be started with StartCoroutine, and each yield of a WWW suspends it
        /// until that request finishes. It runs the same two-request step for en, then pt, then es.
        /// A yield break in an earlier language stops the later ones and also skips the final
        /// assignment to BusinessCardData.
        /// </summary>
        public static IEnumerator DownloadBusinessCards()
        {
            // Fallback for a step that can neither reach the server nor use a stored value:
            // destroys each GameObject that FindObjectsOfType returns and loads the loading scene.
            // Neither call ends this coroutine, so every caller yields break right after it. Each
            // download method carries its own copy of this helper.
            void delAll()
            {
                GameObject[] allGameObjects = GameObject.FindObjectsOfType(typeof(GameObject)) as GameObject[];

                foreach (GameObject go in allGameObjects)
                {
                    MonoBehaviour.Destroy(go);
                }

                SceneManager.LoadScene("00_Loading_Scene");
            }

            // Only tested for emptiness below. While it is unset, every language's deck is
            // downloaded again even if the versions match. The English version key is read here;
            // pt and es read their own keys before their steps.
            string cardLanguage = PlayerPrefs.GetString("businessCardLanguage");
            string localVersion = PlayerPrefs.GetString("businessCardVersionEN");
            string newVersion = String.Empty;

            // DevelopmentMode on the PersistentData singleton picks the development or production
            // host, and the language code is appended to the path. The version check runs before
            // the deck request so the two versions can be compared before deciding to download.
            WWW versionWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/businesscurrentversion/" : "https://cards.example/game-data/index.php/cards/businesscurrentversion/") + "en");
            yield return versionWWW;

            // On success the server's version is read from result.version in the JSON body. On
            // failure newVersion stays empty, which is harmless when a version is already stored:
            // the check below then reports no update and the cached deck is used.
            if (String.IsNullOrEmpty(versionWWW.error))
            {
                JSONNode formatedJson = JSON.Parse(versionWWW.text);
                newVersion = formatedJson["result"]["version"].Value;
            }
            else
            {
                // With no stored version and no answer from the server there is nothing to compare
                // against, so the step gives up through delAll even if a deck text happens to be
                // cached.
                if (String.IsNullOrEmpty(localVersion))
                {
                    delAll();
                    yield break;
                }
            }
            
            // True when no version is stored. Otherwise it is true only when the server returned a
            // non-empty version that differs from the stored one. For example, stored 3 and server
            // 4 gives true; stored 4 and server 4 gives false; stored 4 with a failed check
            // (newVersion empty) gives false.
            bool newVersionAvaliable = String.IsNullOrEmpty(localVersion) ? true : localVersion != newVersion && !String.IsNullOrEmpty(newVersion);

            // An unset language key overrides the comparison above, so the deck is fetched even
            // when the stored and server versions agree.
            if (String.IsNullOrEmpty(cardLanguage))
            {
                newVersionAvaliable = true;
            }

            // Cached English deck; if it is empty, a download is forced whatever the versions say.
            string cardDataEN = PlayerPrefs.GetString("businessDeckEN");

            // Downloads when nothing is cached, or when an update or forced refresh was signalled;
            // otherwise the cached text is kept untouched.
            if (String.IsNullOrEmpty(cardDataEN) || newVersionAvaliable)
            {
                // The deck endpoint mirrors the version endpoint's host choice and language
                // suffix.
                WWW cardWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/business/" : "https://cards.example/game-data/index.php/cards/business/") + "en");
                yield return cardWWW;

                if (String.IsNullOrEmpty(cardWWW.error))
                {
                    cardDataEN = cardWWW.text;
                    PlayerPrefs.SetString("businessDeckEN", cardWWW.text);
                    // The version is saved only together with a successful deck download, so a
                    // failed download leaves the old pair in place and is retried next run. If the
                    // version check failed, newVersion is empty and the saved version is kept.
                    if (!String.IsNullOrEmpty(newVersion))
                        PlayerPrefs.SetString("businessCardVersionEN", newVersion);
                }
                else
                {
                    // A failed deck download is tolerated when an older cached deck exists:
                    // cardDataEN still holds it and the step moves on to Portuguese. The method
                    // bails out only when there is no cache at all.
                    if (String.IsNullOrEmpty(cardDataEN))
                    {
                        delAll();
                        yield break;
                    }
                }
            }

            // Portuguese step: the same sequence as English, using its own PlayerPrefs keys.
            // newVersion is reset so that a value left over from the English check cannot pass as
            // the Portuguese one if this check fails.
            localVersion = PlayerPrefs.GetString("businessCardVersionPT");
            newVersion = String.Empty;

            versionWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/businesscurrentversion/" : "https://cards.example/game-data/index.php/cards/businesscurrentversion/") + "pt");
            yield return versionWWW;

            if (String.IsNullOrEmpty(versionWWW.error))
            {
                JSONNode formatedJson = JSON.Parse(versionWWW.text);
                newVersion = formatedJson["result"]["version"].Value;
            }
            else
            {
                if (String.IsNullOrEmpty(localVersion))
                {
                    delAll();
                    yield break;
                }
            }

            // The same update rule as for English, evaluated with the Portuguese stored and server
            // versions.
            newVersionAvaliable = String.IsNullOrEmpty(localVersion) ? true : localVersion != newVersion && !String.IsNullOrEmpty(newVersion);

            if (String.IsNullOrEmpty(cardLanguage))
            {
                newVersionAvaliable = true;
            }

            string cardDataPT = PlayerPrefs.GetString("businessDeckPT");

            // A Portuguese deck that is missing, outdated or force-refreshed is fetched; otherwise
            // the cached one stays.
            if (String.IsNullOrEmpty(cardDataPT) || newVersionAvaliable)
            {
                WWW cardWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/business/" : "https://cards.example/game-data/index.php/cards/business/") + "pt");
                yield return cardWWW;

                if (String.IsNullOrEmpty(cardWWW.error))
                {
                    cardDataPT = cardWWW.text;
                    PlayerPrefs.SetString("businessDeckPT", cardWWW.text);
                    if (!String.IsNullOrEmpty(newVersion))
                        PlayerPrefs.SetString("businessCardVersionPT", newVersion);
                }
                else
                {
                    if (String.IsNullOrEmpty(cardDataPT))
                    {
                        delAll();
                        yield break;
                    }
                }
            }

            // Spanish step; newVersion is reset for the same reason as in the Portuguese step.
            localVersion = PlayerPrefs.GetString("businessCardVersionES");
            newVersion = String.Empty;

            versionWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/businesscurrentversion/" : "https://cards.example/game-data/index.php/cards/businesscurrentversion/") + "es");
            yield return versionWWW;

            if (String.IsNullOrEmpty(versionWWW.error))
            {
                JSONNode formatedJson = JSON.Parse(versionWWW.text);
                newVersion = formatedJson["result"]["version"].Value;
            }
            else
            {
                if (String.IsNullOrEmpty(localVersion))
                {
                    delAll();
                    yield break;
                }
            }

            newVersionAvaliable = String.IsNullOrEmpty(localVersion) ? true : localVersion != newVersion && !String.IsNullOrEmpty(newVersion);

            if (String.IsNullOrEmpty(cardLanguage))
            {
                newVersionAvaliable = true;
            }

            string cardDataES = PlayerPrefs.GetString("businessDeckES");

            // The same download condition, applied to the Spanish cache.
            if (String.IsNullOrEmpty(cardDataES) || newVersionAvaliable)
            {
                WWW cardWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/business/" : "https://cards.example/game-data/index.php/cards/business/") + "es");
                yield return cardWWW;

                if (String.IsNullOrEmpty(cardWWW.error))
                {
                    cardDataES = cardWWW.text;
                    PlayerPrefs.SetString("businessDeckES", cardWWW.text);
                    if (!String.IsNullOrEmpty(newVersion))
                        PlayerPrefs.SetString("businessCardVersionES", newVersion);
                }
                else
                {
                    if (String.IsNullOrEmpty(cardDataES))
                    {
                        delAll();
                        yield break;
                    }
                }
            }

            // Reached only after all three languages got through without bailing out.
            // GetLanguage().ToUpper() builds the key; for example, pt becomes businessDeckPT. If
            // nothing is stored under that key, BusinessCardData is set to an empty string.
            SingletonMonoBehaviour<PersistentData>.Instance.BusinessCardData = PlayerPrefs.GetString("businessDeck" + GetLanguage().ToUpper(), String.Empty);
        }

        /// <summary>
        /// The same flow as DownloadBusinessCards, using the insight endpoints and the PlayerPrefs
        /// keys prefixed insight, and ending by filling InsightCardData. Its yields, fallbacks and
        /// language order behave exactly as described there.
        /// </summary>
        public static IEnumerator DownloadInsightCards()
        {
            void delAll()
            {
                GameObject[] allGameObjects = GameObject.FindObjectsOfType(typeof(GameObject)) as GameObject[];

                foreach (GameObject go in allGameObjects)
                {
                    MonoBehaviour.Destroy(go);
                }

                SceneManager.LoadScene("00_Loading_Scene");
            }

            // The same role as businessCardLanguage: while it is empty, every insight deck is
            // downloaded again.
            string cardLanguage = PlayerPrefs.GetString("insightCardLanguage");
            string localVersion = PlayerPrefs.GetString("insightCardVersionEN");
            string newVersion = String.Empty;

            WWW versionWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/insightcurrentversion/" : "https://cards.example/game-data/index.php/cards/insightcurrentversion/") + "en");
            yield return versionWWW;

            if (String.IsNullOrEmpty(versionWWW.error))
            {
                JSONNode formatedJson = JSON.Parse(versionWWW.text);
                newVersion = formatedJson["result"]["version"].Value;
            }
            else
            {
                if (String.IsNullOrEmpty(localVersion))
                {
                    delAll();
                    yield break;
                }
            }

            // The same update rule as for the business decks: the stored version is missing, or
            // the server version is present and different.
            bool newVersionAvaliable = String.IsNullOrEmpty(localVersion) ? true : localVersion != newVersion && !String.IsNullOrEmpty(newVersion);

            if (String.IsNullOrEmpty(cardLanguage))
            {
                newVersionAvaliable = true;
            }

            string cardDataEN = PlayerPrefs.GetString("insightDeckEN");

            if (String.IsNullOrEmpty(cardDataEN) || newVersionAvaliable)
            {
                WWW cardWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/insight/" : "https://cards.example/game-data/index.php/cards/insight/") + "en");
                yield return cardWWW;

                if (String.IsNullOrEmpty(cardWWW.error))
                {
                    cardDataEN = cardWWW.text;
                    PlayerPrefs.SetString("insightDeckEN", cardWWW.text);
                    if (!String.IsNullOrEmpty(newVersion))
                        PlayerPrefs.SetString("insightCardVersionEN", newVersion);
                }
                else
                {
                    if (String.IsNullOrEmpty(cardDataEN))
                    {
                        delAll();
                        yield break;
                    }
                }
            }

            // newVersion is reset so a failed Portuguese check cannot reuse the English result.
            localVersion = PlayerPrefs.GetString("insightCardVersionPT");
            newVersion = String.Empty;

            versionWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/insightcurrentversion/" : "https://cards.example/game-data/index.php/cards/insightcurrentversion/") + "pt");
            yield return versionWWW;

            if (String.IsNullOrEmpty(versionWWW.error))
            {
                JSONNode formatedJson = JSON.Parse(versionWWW.text);
                newVersion = formatedJson["result"]["version"].Value;
            }
            else
            {
                if (String.IsNullOrEmpty(localVersion))
                {
                    delAll();
                    yield break;
                }
            }

            newVersionAvaliable = String.IsNullOrEmpty(localVersion) ? true : localVersion != newVersion && !String.IsNullOrEmpty(newVersion);

            if (String.IsNullOrEmpty(cardLanguage))
            {
                newVersionAvaliable = true;
            }

            string cardDataPT = PlayerPrefs.GetString("insightDeckPT");

            if (String.IsNullOrEmpty(cardDataPT) || newVersionAvaliable)
            {
                WWW cardWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/insight/" : "https://cards.example/game-data/index.php/cards/insight/") + "pt");
                yield return cardWWW;

                if (String.IsNullOrEmpty(cardWWW.error))
                {
                    cardDataPT = cardWWW.text;
                    PlayerPrefs.SetString("insightDeckPT", cardWWW.text);
                    if (!String.IsNullOrEmpty(newVersion))
                        PlayerPrefs.SetString("insightCardVersionPT", newVersion);
                }
                else
                {
                    if (String.IsNullOrEmpty(cardDataPT))
                    {
                        delAll();
                        yield break;
                    }
                }
            }

            // Spanish insight step, reset the same way.
            localVersion = PlayerPrefs.GetString("insightCardVersionES");
            newVersion = String.Empty;

            versionWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/insightcurrentversion/" : "https://cards.example/game-data/index.php/cards/insightcurrentversion/") + "es");
            yield return versionWWW;

            if (String.IsNullOrEmpty(versionWWW.error))
            {
                JSONNode formatedJson = JSON.Parse(versionWWW.text);
                newVersion = formatedJson["result"]["version"].Value;
            }
            else
            {
                if (String.IsNullOrEmpty(localVersion))
                {
                    delAll();
                    yield break;
                }
            }

            newVersionAvaliable = String.IsNullOrEmpty(localVersion) ? true : localVersion != newVersion && !String.IsNullOrEmpty(newVersion);

            if (String.IsNullOrEmpty(cardLanguage))
            {
                newVersionAvaliable = true;
            }

            string cardDataES = PlayerPrefs.GetString("insightDeckES");

            if (String.IsNullOrEmpty(cardDataES) || newVersionAvaliable)
            {
                WWW cardWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/insight/" : "https://cards.example/game-data/index.php/cards/insight/") + "es");
                yield return cardWWW;

                if (String.IsNullOrEmpty(cardWWW.error))
                {
                    cardDataES = cardWWW.text;
                    PlayerPrefs.SetString("insightDeckES", cardWWW.text);
                    if (!String.IsNullOrEmpty(newVersion))
                        PlayerPrefs.SetString("insightCardVersionES", newVersion);
                }
                else
                {
                    if (String.IsNullOrEmpty(cardDataES))
                    {
                        delAll();
                        yield break;
                    }
                }
            }

            // Picks the insight deck for the current language, or an empty string when nothing is
            // stored under that key.
            SingletonMonoBehaviour<PersistentData>.Instance.InsightCardData = PlayerPrefs.GetString("insightDeck" + GetLanguage().ToUpper(), String.Empty);
        }

        /// <summary>
        /// The same flow for challenge decks, using keys prefixed challenge, and ending by filling
        /// ChallengeCardData. As with the other methods, any bail-out leaves ChallengeCardData
        /// unchanged.
        /// </summary>
        public static IEnumerator DownloadChallengeCards()
        {
            void delAll()
            {
                GameObject[] allGameObjects = GameObject.FindObjectsOfType(typeof(GameObject)) as GameObject[];

                foreach (GameObject go in allGameObjects)
                {
                    MonoBehaviour.Destroy(go);
                }

                SceneManager.LoadScene("00_Loading_Scene");
            }

            // While unset, every challenge deck is downloaded again regardless of version.
            string cardLanguage = PlayerPrefs.GetString("challengeCardLanguage");
            string localVersion = PlayerPrefs.GetString("challengeCardVersionEN");
            string newVersion = String.Empty;

            WWW versionWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/challengecurrentversion/" : "https://cards.example/game-data/index.php/cards/challengecurrentversion/") + "en");
            yield return versionWWW;

            if (String.IsNullOrEmpty(versionWWW.error))
            {
                JSONNode formatedJson = JSON.Parse(versionWWW.text);
                newVersion = formatedJson["result"]["version"].Value;
            }
            else
            {
                if (String.IsNullOrEmpty(localVersion))
                {
                    delAll();
                    yield break;
                }
            }

            bool newVersionAvaliable = String.IsNullOrEmpty(localVersion) ? true : localVersion != newVersion && !String.IsNullOrEmpty(newVersion);

            if (String.IsNullOrEmpty(cardLanguage))
            {
                newVersionAvaliable = true;
            }

            string cardDataEN = PlayerPrefs.GetString("challengeDeckEN");

            if (String.IsNullOrEmpty(cardDataEN) || newVersionAvaliable)
            {
                WWW cardWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/challenge/" : "https://cards.example/game-data/index.php/cards/challenge/") + "en");
                yield return cardWWW;

                if (String.IsNullOrEmpty(cardWWW.error))
                {
                    cardDataEN = cardWWW.text;
                    PlayerPrefs.SetString("challengeDeckEN", cardWWW.text);
                    if (!String.IsNullOrEmpty(newVersion))
                        PlayerPrefs.SetString("challengeCardVersionEN", newVersion);
                }
                else
                {
                    if (String.IsNullOrEmpty(cardDataEN))
                    {
                        delAll();
                        yield break;
                    }
                }
            }

            // newVersion is reset before the Portuguese check, as in the other methods.
            localVersion = PlayerPrefs.GetString("challengeCardVersionPT");
            newVersion = String.Empty;

            versionWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/challengecurrentversion/" : "https://cards.example/game-data/index.php/cards/challengecurrentversion/") + "pt");
            yield return versionWWW;

            if (String.IsNullOrEmpty(versionWWW.error))
            {
                JSONNode formatedJson = JSON.Parse(versionWWW.text);
                newVersion = formatedJson["result"]["version"].Value;
            }
            else
            {
                if (String.IsNullOrEmpty(localVersion))
                {
                    delAll();
                    yield break;
                }
            }

            newVersionAvaliable = String.IsNullOrEmpty(localVersion) ? true : localVersion != newVersion && !String.IsNullOrEmpty(newVersion);

            if (String.IsNullOrEmpty(cardLanguage))
            {
                newVersionAvaliable = true;
            }

            string cardDataPT = PlayerPrefs.GetString("challengeDeckPT");

            if (String.IsNullOrEmpty(cardDataPT) || newVersionAvaliable)
            {
                WWW cardWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/challenge/" : "https://cards.example/game-data/index.php/cards/challenge/") + "pt");
                yield return cardWWW;

                if (String.IsNullOrEmpty(cardWWW.error))
                {
                    cardDataPT = cardWWW.text;
                    PlayerPrefs.SetString("challengeDeckPT", cardWWW.text);
                    if (!String.IsNullOrEmpty(newVersion))
                        PlayerPrefs.SetString("challengeCardVersionPT", newVersion);
                }
                else
                {
                    if (String.IsNullOrEmpty(cardDataPT))
                    {
                        delAll();
                        yield break;
                    }
                }
            }

            localVersion = PlayerPrefs.GetString("challengeCardVersionES");
            newVersion = String.Empty;

            versionWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/challengecurrentversion/" : "https://cards.example/game-data/index.php/cards/challengecurrentversion/") + "es");
            yield return versionWWW;

            if (String.IsNullOrEmpty(versionWWW.error))
            {
                JSONNode formatedJson = JSON.Parse(versionWWW.text);
                newVersion = formatedJson["result"]["version"].Value;
            }
            else
            {
                if (String.IsNullOrEmpty(localVersion))
                {
                    delAll();
                    yield break;
                }
            }

            newVersionAvaliable = String.IsNullOrEmpty(localVersion) ? true : localVersion != newVersion && !String.IsNullOrEmpty(newVersion);

            if (String.IsNullOrEmpty(cardLanguage))
            {
                newVersionAvaliable = true;
            }

            string cardDataES = PlayerPrefs.GetString("challengeDeckES");

            if (String.IsNullOrEmpty(cardDataES) || newVersionAvaliable)
            {
                WWW cardWWW = new WWW((SingletonMonoBehaviour<PersistentData>.Instance.DevelopmentMode ? "https://cards-dev.example/game-data/index.php/cards/challenge/" : "https://cards.example/game-data/index.php/cards/challenge/") + "es");
                yield return cardWWW;

                if (String.IsNullOrEmpty(cardWWW.error))
                {
                    cardDataES = cardWWW.text;
                    PlayerPrefs.SetString("challengeDeckES", cardWWW.text);
                    if (!String.IsNullOrEmpty(newVersion))
                        PlayerPrefs.SetString("challengeCardVersionES", newVersion);
                }
                else
                {
                    if (String.IsNullOrEmpty(cardDataES))
                    {
                        delAll();
                        yield break;
                    }
                }
            }

            // ChallengeCardData is first cleared and then assigned the deck for the current
            // language. Unlike the other two methods, the fallback passed to GetString here is
            // null rather than an empty string.
            SingletonMonoBehaviour<PersistentData>.Instance.ChallengeCardData = String.Empty;
            SingletonMonoBehaviour<PersistentData>.Instance.ChallengeCardData = PlayerPrefs.GetString("challengeDeck" + GetLanguage().ToUpper(), null);
        }
    }
}
