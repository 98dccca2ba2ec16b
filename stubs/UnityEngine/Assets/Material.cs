// Stands in for UnityEngine.Material and Renderer.
// Plain stand-in: nothing is drawn; a material holds its colour and textures, and a renderer its
// materials, with Unity's rule that reading Renderer.material makes that renderer its own copy.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>A surface description: colour and textures by property name.</summary>
    public class Material : Object
    {
        // The properties of Unity's Standard shader that the game may set.
        private static readonly HashSet<string> _shaderProperties = new HashSet<string>
        {
            "_Color", "_MainTex", "_BumpMap", "_MetallicGlossMap", "_OcclusionMap", "_EmissionMap",
            "_EmissionColor", "_ParallaxMap", "_DetailMask", "_DetailAlbedoMap", "_DetailNormalMap",
        };

        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            foreach (KeyValuePair<string, Texture> pair in source._textures)
            {
                _textures[pair.Key] = pair.Value;
            }
        }

        public Color color { get; set; } = Color.white;

        public bool HasProperty(string propertyName)
        {
            return _shaderProperties.Contains(propertyName);
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            _textures[propertyName] = texture;
        }
    }

    /// <summary>Draws its object with its materials (here: only holds them).</summary>
    public class Renderer : Component
    {
        // Which renderer owns its materials already. Kept outside the component so that a copy
        // made by Instantiate makes its own copies again, as in Unity.
        private static readonly ConditionalWeakTable<Renderer, object> _owned = new ConditionalWeakTable<Renderer, object>();

        private Material[] _sharedMaterials = new Material[0];

        public bool enabled { get; set; } = true;

        /// <summary>The first material, copied for this renderer on first read (named "... (Instance)");
        /// a material set here is used as it is.</summary>
        public Material material
        {
            get { return Own()[0]; }
            set { materials = new[] { value }; }
        }

        public Material[] materials
        {
            get { return (Material[])Own().Clone(); }
            set
            {
                _sharedMaterials = (Material[])value.Clone();
                _owned.Remove(this);
                _owned.Add(this, null);
            }
        }

        private Material[] Own()
        {
            if (_sharedMaterials.Length == 0)
            {
                _sharedMaterials = new[] { new Material { name = "Default-Material" } };
            }
            if (!_owned.TryGetValue(this, out object _))
            {
                _sharedMaterials = _sharedMaterials
                    .Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" })
                    .ToArray();
                _owned.Add(this, null);
            }
            return _sharedMaterials;
        }
    }
}
