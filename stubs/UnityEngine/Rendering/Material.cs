// Stand-in for UnityEngine.Material, MaterialPropertyBlock, Shader, Texture(2D) and Sprite: named properties held by id, no GPU.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        internal Renderer owner;
        private Dictionary<int, object> values = new Dictionary<int, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<int, object>(source.values);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Vector2 mainTextureOffset
        {
            get => GetTextureOffset("_MainTex");
            set => SetTextureOffset("_MainTex", value);
        }

        public Vector2 mainTextureScale
        {
            get => GetTextureScale("_MainTex");
            set => SetTextureScale("_MainTex", value);
        }

        private T Get<T>(int id, T fallback) => values.TryGetValue(id, out object value) ? (T)value : fallback;

        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public Color GetColor(int nameID) => Get(nameID, Color.white);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

        public void SetColor(int nameID, Color value) => values[nameID] = value;

        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public float GetFloat(int nameID) => Get(nameID, 0f);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public void SetFloat(int nameID, float value) => values[nameID] = value;

        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name), null);

        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;

        private Vector4 GetST(string name) => Get(Shader.PropertyToID(name + "_ST"), new Vector4(1, 1, 0, 0));

        public Vector2 GetTextureOffset(string name)
        {
            Vector4 st = GetST(name);
            return new Vector2(st.z, st.w);
        }

        public Vector2 GetTextureScale(string name)
        {
            Vector4 st = GetST(name);
            return new Vector2(st.x, st.y);
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            Vector4 st = GetST(name);
            values[Shader.PropertyToID(name + "_ST")] = new Vector4(st.x, st.y, value.x, value.y);
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            Vector4 st = GetST(name);
            values[Shader.PropertyToID(name + "_ST")] = new Vector4(value.x, value.y, st.z, st.w);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();

        internal void CopyFrom(MaterialPropertyBlock other) => vectors = new Dictionary<int, Vector4>(other.vectors);

        public void SetVector(int nameID, Vector4 value) => vectors[nameID] = value;

        public Vector4 GetVector(int nameID) => vectors.TryGetValue(nameID, out Vector4 value) ? value : Vector4.zero;
    }

    public sealed class Shader : Object
    {
        private static Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>
        /// Always gives a new shader with that name, while Unity returns null when no shader of
        /// that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                ids[name] = id = ids.Count + 1;
            }

            return id;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private byte[] data = new byte[0];

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Keeps the file's bytes as they are; nothing is decoded.
        public bool LoadImage(byte[] data)
        {
            // The width and height keep their constructor values, while Unity resizes the texture
            // to the loaded image.
            this.data = data;
            return true;
        }
    }

    public sealed class Sprite : Object
    {
    }
}
