/*
 * Gets the XP table ready before gameplay. It asks a version endpoint for the current version and
 * downloads the table when nothing is cached or the version differs. It caches the table and its
 * version in PlayerPrefs and publishes the table in PersistentData, where XpValues and PlayerXp
 * parse it.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using UnityEngine.SceneManagement;

namespace ProjectParadise
{
	public class XpDownloader
	{
		public static IEnumerator DownloadXpData()
		{
			string localVersion = PlayerPrefs.GetString("xpDataVersion", null);
			string newVersion = string.Empty;

			var versionWWW = new WWW("https://game-data.example/game-data/index.php/games/xpdatacurrentversion/");

			yield return versionWWW;

			if (versionWWW.error != null)
			{
				Debug.LogError("Error on get <color=blue>XP Data</color> version" + "\n" + versionWWW.error);
			}
			else
			{
				JSONNode formatedJson = JSON.Parse(versionWWW.text);
				newVersion = formatedJson["result"]["version"].Value;
			}

			// With no stored version a download is always forced; otherwise a failed version
			// request leaves newVersion empty, which counts as no update.
			bool newVersionAvaliable = string.IsNullOrEmpty(localVersion) ? true : localVersion != newVersion && !string.IsNullOrEmpty(newVersion);

			string xpData = PlayerPrefs.GetString("xpData", null);

			if (string.IsNullOrEmpty(xpData) || newVersionAvaliable)
			{
				var www = new WWW("https://game-data.example/game-data/index.php/games/xpdata/");

				yield return www;

				if (www.error != null)
				{
					// A failed download falls back to the cached table. Only when nothing is
					// cached does it destroy every GameObject and reload the loading scene, ending
					// before PersistentData is set.
					if (string.IsNullOrEmpty(xpData))
					{
						GameObject[] allGameObjects;
						allGameObjects = (GameObject[])Object.FindObjectsOfType(typeof(GameObject));
						foreach (GameObject go in allGameObjects)
						{
							Object.Destroy(go);
						}

						SceneManager.LoadScene("00_Loading_Scene");
						yield break;
					}
				}
				else
				{
					xpData = www.text;
					PlayerPrefs.SetString("xpData", www.text);
					PlayerPrefs.SetString("xpDataVersion", newVersion);
				}
			}
				
			// XpData must be set before XpValues is built, because the XpValues constructor parses
			// this string.
			PersistentData.Instance.XpData = xpData;
			PersistentData.Instance.XpValues = new XpValues();
		}
	}
}
