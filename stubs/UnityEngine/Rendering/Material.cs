// Stand-in for UnityEngine.Material and Shader (Unity rendering): a material keeps the property values set on it; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly List<string> PropertyNames = new List<string>();

        Shader() { }

        /// <summary>Any name gives a placeholder shader of that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            int id = PropertyNames.IndexOf(name);
            if (id >= 0) return id;
            PropertyNames.Add(name);
            return PropertyNames.Count - 1;
        }

        internal static string IDToName(int id) => PropertyNames[id];
    }

    public class Material : Object
    {
        Dictionary<string, float> _floats = new Dictionary<string, float>();
        Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        /// <summary>A copy of the source's shader and property values.</summary>
        public Material(Material source)
        {
            if (source is null) throw new System.ArgumentNullException(nameof(source));
            shader = source.shader;
            name = source.name;
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
            _textures = new Dictionary<string, Texture>(source._textures);
        }

        public Shader shader { get; set; }

        public void SetFloat(string name, float value) => _floats[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.IDToName(nameID), value);
        /// <summary>
        /// A name that was never set gives 0 here. Unity gives the shader's default for a property
        /// the shader declares.
        /// </summary>
        public float GetFloat(string name) => _floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetColor(string name, Color value) => _colors[name] = value;
        public void SetTexture(string name, Texture value) => _textures[name] = value;
    }
}
