// Stands in for UnityEngine.AssetBundle and AssetBundleRequest.
// Plain stand-in: the art is missing, so a load gives a blank placeholder of the asked type carrying the asked name.
using System;

namespace UnityEngine
{
    /// <summary>A downloaded bundle of assets (WWW.assetBundle).</summary>
    public class AssetBundle : Object
    {
        public Object LoadAsset(string name, Type type)
        {
            if (type == typeof(Texture))
            {
                type = typeof(Texture2D);
            }
            var asset = (Object)Activator.CreateInstance(type);
            asset.name = name;
            return asset;
        }

        /// <summary>Done at once: the request already holds the asset.</summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest { asset = LoadAsset(name, type) };
        }

        /// <summary>Frees the bundle; nothing is held here.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    /// <summary>An asset load that a coroutine can wait for; here always done.</summary>
    public class AssetBundleRequest : AsyncOperation
    {
        public AssetBundleRequest()
        {
            isDone = true;
        }

        public Object asset { get; internal set; }
    }
}
