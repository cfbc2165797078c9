// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock: a material keeps
// the colors, floats and texture tiling set on it, addressable by property name or by the id that
// Shader.PropertyToID gives that name. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly HashSet<int> usedIds = new HashSet<int>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        /// <summary>Returns the shader of that name (one instance per name); any name exists.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!shaders.TryGetValue(name, out Shader shader) || !IsAlive(shader))
            {
                shader = new Shader(name);
                shaders[name] = shader;
            }
            return shader;
        }

        /// <summary>A stable id per property name: an FNV-1a hash of the name, unique among the names seen.</summary>
        public static int PropertyToID(string name)
        {
            name = name ?? "";
            if (ids.TryGetValue(name, out int id)) return id;
            uint hash = 2166136261u;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                hash ^= b;
                hash *= 16777619u;
            }
            id = unchecked((int)hash);
            while (usedIds.Contains(id)) id = unchecked(id + 1);
            usedIds.Add(id);
            ids[name] = id;
            return id;
        }
    }

    public class Material : Object
    {
        private const string MainTexture = "_MainTex";

        private Dictionary<int, float> floats = new Dictionary<int, float>();
        private Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private Dictionary<int, Vector2> textureScales = new Dictionary<int, Vector2>();
        private Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();

        public Material(Shader shader)
        {
            name = "";
        }

        /// <summary>A copy of source: same name and property values.</summary>
        public Material(Material source)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            CopyFrom(source);
        }

        private void CopyFrom(Material source)
        {
            floats = new Dictionary<int, float>(source.floats);
            colors = new Dictionary<int, Color>(source.colors);
            textureScales = new Dictionary<int, Vector2>(source.textureScales);
            textureOffsets = new Dictionary<int, Vector2>(source.textureOffsets);
        }

        /// <summary>Tiling of "_MainTex" (1, 1 until set).</summary>
        public Vector2 mainTextureScale
        {
            get => textureScales.TryGetValue(Shader.PropertyToID(MainTexture), out Vector2 v) ? v : Vector2.one;
            set => textureScales[Shader.PropertyToID(MainTexture)] = value;
        }

        /// <summary>Offset of "_MainTex" (0, 0 until set).</summary>
        public Vector2 mainTextureOffset
        {
            get => textureOffsets.TryGetValue(Shader.PropertyToID(MainTexture), out Vector2 v) ? v : Vector2.zero;
            set => textureOffsets[Shader.PropertyToID(MainTexture)] = value;
        }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => floats[nameID] = value;

        /// <summary>0 when never set.</summary>
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float v) ? v : 0f;

        /// <summary>Integers are kept as floats, as the engine does.</summary>
        public void SetInt(string name, int value) => SetFloat(name, value);

        public void SetColor(string name, Color value) => colors[Shader.PropertyToID(name)] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        private Dictionary<int, float> floats = new Dictionary<int, float>();

        public void SetFloat(int nameID, float value) => floats[nameID] = value;

        internal MaterialPropertyBlock Copy()
        {
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            block.floats = new Dictionary<int, float>(floats);
            return block;
        }

        internal void CopyFrom(MaterialPropertyBlock source)
        {
            floats = source == null ? new Dictionary<int, float>() : new Dictionary<int, float>(source.floats);
        }
    }
}
