/*
 * Maps the two known scene names to the addresses of their asset bundles; any other scene name
 * yields an empty string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectParadise
{
    public static class AssetBundleConstants {

		private const string GAME_SCENE_URL = "http://assets.example/assetbundles/01_Main_Scene.unity3d";

        private const string GAMEPLAY_SCENE_URL = "http://assets.example/assetbundles/02_Gameplay_Scene.unity3d";
       
		
		/// <summary>
		/// Callers get string.Empty for an unknown scene and pass it on as the address.
		/// </summary>
		public static string GetAssetBundleBySceneName(string sceneName){
			switch(sceneName){
				case Scenes.MAIN_SCENE:
					return AssetBundleConstants.GAME_SCENE_URL;
                case Scenes.GAMEPLAY_SCENE:
					return AssetBundleConstants.GAMEPLAY_SCENE_URL;
			}
			return string.Empty;
		}

        static Dictionary<string, int> oh;
	}
}
