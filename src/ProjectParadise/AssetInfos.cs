/*
 * Fills an object's graphics from the asset bundles held by PersistentData while the loading
 * screen waits on it. An object with no Renderer gets one sprite, named by myImageName, on its
 * Image. An object with a Renderer gets textures listed in myImagesNames as encoded strings. Each
 * string is parsed back into material, property and texture names. Each texture is then loaded in
 * turn and set on every matching material. The object registers with LoadingScreenAssets on start
 * and reports itself loaded once, after its sprite or all its textures are applied.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace ProjectParadise
{
    public class AssetInfos : MonoBehaviour {   
    
		/// <summary>
		/// Only these shader property names can be filled; an entry whose texture type is not
		/// listed here is loaded but never applied.
		/// </summary>
		private string[] propertiesList = {"_BackTex", 
											"_BumpMap", 
											"_BumpSpecMap", 
											"_Control", 
											"_DecalTex", 
											"_Detail", 
											"_DownTex", 
											"_FrontTex", 
											"_GlossMap", 
											"_Illum", 
											"_LeftTex", 
											"_LightMap", 
											"_LightTextureB0", 
											"_MainTex", 
											"_ParallaxMap", 
											"_RightTex",
											"_ShadowOffset", 
											"_Splat0", 
											"_Splat1", 
											"_Splat2", 
											"_Splat3", 
											"_TranslucencyMap", 
											"_UpTex",
											"_Tex",
											"_Cube",
											"_MatCap"};        

		/// <summary>
		/// Built from myImagesNames at start; one entry per encoded string, in the same order.
		/// </summary>
		private List<TextureAndMaterialCollection> texturesNameAndMaterialName = new List<TextureAndMaterialCollection>();
		/// <summary>
		/// Entries are encoded as material, then marker1, then texture type, then marker2, then
		/// texture name. Parsing finds the first occurrence of each marker, so material and type
		/// names must not contain either one.
		/// </summary>
		private const string marker1 = "|";
		private const string marker2 = "#";

		public List<string> myImagesNames = new List<string>();
		public string myImageName = string.Empty;

		public string MyImageName{
			get {
				return this.myImageName;
			}
		}
				
		public void SaveImageName(string myImageName){
			this.myImageName = myImageName;
		}

		/// <summary>
		/// Example: material "Wall", type "_MainTex" and texture "brick" are stored as
		/// "Wall|_MainTex#brick".
		/// </summary>
		public void SaveTextureName(TextureAndMaterialCollection textureNameAndMaterialName){
			myImagesNames.Add(textureNameAndMaterialName.MaterialName + AssetInfos.marker1+textureNameAndMaterialName.TextureType+AssetInfos.marker2+textureNameAndMaterialName.TextureName);
		}

		IEnumerator Start () {
			SingletonMonoBehaviour<LoadingScreenAssets>.Instance.AddAssetToLoad(this.gameObject);
			AssetBundleRequest request = new AssetBundleRequest();
			// Objects without a Renderer are treated as UI and must carry an Image, which receives
			// the sprite.
			if(!GetComponent<Renderer>()){
				// The main scene reads from PersistentData's main bundle; every other scene reads
				// from the gameplay bundle.
				if(SceneManager.GetActiveScene().name == Scenes.MAIN_SCENE){
					request = SingletonMonoBehaviour<PersistentData>.Instance.AssetBundle.LoadAssetAsync(myImageName, typeof(Sprite));
					yield return request;
				}else{
					request = SingletonMonoBehaviour<PersistentData>.Instance.AssetBundleGameplay.LoadAssetAsync(myImageName, typeof(Sprite));
					yield return request;
				}
				GetComponent<Image>().sprite = request.asset as Sprite;
				SingletonMonoBehaviour<LoadingScreenAssets>.Instance.AddAssetAlreadyLoaded(this.gameObject);
			}else{
				for(int q = 0; q < myImagesNames.Count; q ++){
					string myString = myImagesNames[q];
					int markerOnePosition = myString.IndexOf(AssetInfos.marker1);
					int markerTwoPosition = myString.IndexOf(AssetInfos.marker2);
					string materialName = string.Empty;
					string textureType = string.Empty;
					string textureName = string.Empty;
					
					// A marker at index 0 or missing (-1) leaves the material name empty, which
					// then matches only a material whose name is empty.
					if(markerOnePosition > 0){
						materialName = myString.Substring(0, markerOnePosition);
					}else{
						materialName = string.Empty;
					}
					
					// The length works out to markerTwoPosition - markerOnePosition - 1. For
					// "Wall|_MainTex#brick" (length 19, markers at 4 and 13) it is 19 - (5 + 6) =
					// 8, giving "_MainTex".
					textureType = myString.Substring(markerOnePosition + 1, myString.Length  - (markerOnePosition + 1 + (myString.Length - markerTwoPosition)));
					// Takes everything after the first marker2; in the example, Substring(14, 5)
					// gives "brick".
					textureName = myString.Substring(markerTwoPosition + 1, myString.Length - markerTwoPosition - 1);
					
					texturesNameAndMaterialName.Add(new TextureAndMaterialCollection(textureName, textureType, materialName));
				}

				for(int y = 0; y < texturesNameAndMaterialName.Count; y++){
                    // Textures always come from the gameplay bundle, and each load is awaited
                    // before the next starts.
                    request = SingletonMonoBehaviour<PersistentData>.Instance.AssetBundleGameplay.LoadAssetAsync(texturesNameAndMaterialName[y].TextureName, typeof(Texture));
					yield return request;
					
					for(int e = 0; e < GetComponent<Renderer>().materials.Length; e ++){
						// Renderer.materials returns per-renderer copies whose names carry the "
						// (Instance)" suffix, so the name is compared both with and without it.
						string removeInstance = GetComponent<Renderer>().materials[e].name.Replace(" (Instance)", string.Empty);
						if(GetComponent<Renderer>().materials[e].name == texturesNameAndMaterialName[y].MaterialName || removeInstance == texturesNameAndMaterialName[y].MaterialName){
							for(int u = 0; u < propertiesList.Length; u ++){
								// A texture is set only when its type names one of the listed
								// properties and the material actually has that property.
								if(GetComponent<Renderer>().materials[e].HasProperty(propertiesList[u]) && propertiesList[u] == texturesNameAndMaterialName[y].TextureType){
									GetComponent<Renderer>().materials[e].SetTexture(texturesNameAndMaterialName[y].TextureType, request.asset as Texture);
								}
							}
						}
					}
				}
				// Reported once, after all its textures, as it was registered once.
				SingletonMonoBehaviour<LoadingScreenAssets>.Instance.AddAssetAlreadyLoaded(this.gameObject);
			}
		}
	}
}
