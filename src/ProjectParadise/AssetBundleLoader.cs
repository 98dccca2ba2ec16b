/*
 * Switches scenes by name. The public entry loads the scene at once, without fetching any bundle.
 * The two coroutines first fetch the scene's bundle, through the cache or by a fresh download,
 * then load the scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace ProjectParadise{

	public class AssetBundleLoader : MonoBehaviour {
		
		public void GetSceneAndLoadSceneFromServer(string sceneName, int sceneVersion){
			SceneManager.LoadScene(sceneName);
		}
		
		
		IEnumerator GetLinkWithCache(string sceneName, int sceneVersion){
			// LoadFromCacheOrDownload reuses a cached bundle only when its stored version equals
			// sceneVersion; otherwise it downloads again.
			WWW link = WWW.LoadFromCacheOrDownload(AssetBundleConstants.GetAssetBundleBySceneName(sceneName), sceneVersion);
			yield return link;
			AssetBundle bundle = link.assetBundle;
			SceneManager.LoadScene(sceneName);
		}
		
		IEnumerator GetLinkWithoutCache(string sceneName){
			WWW link = new WWW(AssetBundleConstants.GetAssetBundleBySceneName(sceneName));
			yield return link;
			AssetBundle bundle = link.assetBundle;
			SceneManager.LoadScene(sceneName);	
		}
	}
}
