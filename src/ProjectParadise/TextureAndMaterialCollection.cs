/*
 * Read-only record pairing a texture name and type with a material name. A null texture name
 * becomes empty, and every " (Instance)" is removed from the material name, so an instanced
 * material's name matches its shared one.
 */
using UnityEngine;

namespace ProjectParadise
{
	public class TextureAndMaterialCollection
	{
		private string textureName;

		private string materialName;

		private string textureType;

		public TextureAndMaterialCollection(string textureName, string textureType, string materialName)
		{
			if (textureName != null)
			{
				this.textureName = textureName;
			} 
			else
			{
				this.textureName = string.Empty;
			}

			this.materialName = materialName.Replace (" (Instance)", string.Empty);
			this.textureType = textureType;
		}

		public string TextureName
		{
			get
			{
				return textureName;
			}
		}

		public string MaterialName
		{
			get
			{
				return materialName;
			}
		}

		public string TextureType
		{
			get
			{
				return textureType;
			}
		}
	}
}
