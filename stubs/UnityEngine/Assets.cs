// Stand-in for Unity's assets, renderers, animator and asset bundles (not Unity's code). Nothing
// draws or plays: materials keep their properties, the animator keeps its parameters and the
// state played on each layer, and a bundle is the plug-in's placeholder text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { public Texture2D texture = new Texture2D(); }
    public class Shader : Object { }
    public class RuntimeAnimatorController : Object { }

    public class Material : Object
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }
        internal override Object CloneAsset() => new Material(this);

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetColor(string property, Color value) => properties[property] = value;
        public void SetFloat(string property, float value) => properties[property] = value;
        public void SetTexture(string property, Texture value) => properties[property] = value;
        public void SetTextureScale(string property, Vector2 value) => properties[property + "_ST"] = value;
        public float GetFloat(string property) => properties.TryGetValue(property, out var v) ? (float)v : 0f;
        public Texture GetTexture(string property) => properties.TryGetValue(property, out var v) ? (Texture)v : null;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        /// <summary>
        /// A plain field, so reading it returns the shared material, unlike Unity, where the getter
        /// makes and returns this renderer's own copy.
        /// </summary>
        public Material material;
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public class ParticleSystem : Component
    {
        [SerializeField] internal ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        public MainModule main => new MainModule { system = this };
        public struct MainModule
        {
            internal ParticleSystem system;
            public ParticleSystemScalingMode scalingMode { get => system.scalingMode; set => system.scalingMode = value; }
        }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly List<string> layers = new List<string>();
        /// <summary>The state last played on each layer, by layer name.</summary>
        internal readonly Dictionary<string, string> playing = new Dictionary<string, string>();

        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) ? (float)v : 0f;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool)v;
        public void SetTrigger(string name) => parameters[name] = true;
        /// <summary>
        /// An unknown layer name is added and gets the next index here, unlike Unity, which returns
        /// -1 for a layer the controller lacks.
        /// </summary>
        public int GetLayerIndex(string layerName)
        {
            if (!layers.Contains(layerName)) layers.Add(layerName);
            return layers.IndexOf(layerName);
        }
        public void Play(string stateName, int layer) => playing[layers[layer]] = stateName;
    }

    /// <summary>
    /// Reads the placeholder bundle: "Type name" lines for loose assets and
    /// "GameObject name [Component...] [at x y z]" for a prefab, children two spaces deeper.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out var a) ? a as T : null;

        /// <summary>
        /// The stream is read as the placeholder text described above, while Unity reads its binary
        /// bundle format. Only lines at depth zero go into the lookup, so LoadAsset never finds
        /// nested children by name.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var parents = new List<Transform>();
            foreach (var raw in new StreamReader(stream).ReadToEnd().Split('\n'))
            {
                var words = raw.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2) continue;
                int depth = (raw.Length - raw.TrimStart().Length) / 2;
                Object asset;
                switch (words[0])
                {
                    case "Sprite": asset = new Sprite(); break;
                    case "Texture2D": asset = new Texture2D(); break;
                    case "Material": asset = Blank(); break;
                    case "RuntimeAnimatorController": asset = new RuntimeAnimatorController(); break;
                    default: asset = Node(words, depth, parents); break;
                }
                asset.name = words[1];
                if (depth == 0) bundle.assets[words[1]] = asset;
            }
            return bundle;
        }

        static Material Blank() => new Material((Shader)null) { mainTexture = new Texture2D() };

        static GameObject Node(string[] words, int depth, List<Transform> parents)
        {
            var g = new GameObject(words[1]) { prefab = depth == 0 };
            if (depth > 0) g.transform.SetParent(parents[depth - 1], false);
            parents.RemoveRange(depth, parents.Count - depth);
            parents.Add(g.transform);
            int at = Array.IndexOf(words, "at");
            foreach (var typeName in words.Skip(2).Take((at < 0 ? words.Length : at) - 2))
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                    .First(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
                var c = g.AddComponent(type);
                if (c is Renderer r) r.material = Blank();
            }
            if (at > 0)
            {
                float F(int i) => float.Parse(words[at + i], CultureInfo.InvariantCulture);
                g.transform.localPosition = new Vector3(F(1), F(2), F(3));
            }
            return g;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
}

namespace UnityEngine.Events
{
    public class UnityEvent { }
}
