// Stand-in for the Unity engine: cameras (pinhole projection), and renderers, materials, shaders,
// textures, sprites, text assets and 3D text as plain holders of what is set on them. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); }
        }

        public static Camera[] allCameras
        {
            get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); }
        }

        /// <summary>
        /// Here aspect is read-only and always comes from the screen size. In Unity, the aspect can
        /// also be set on the camera.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        float TanHalfFov { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (local.z == 0) local.z = 1e-6f;
            float ndcX = local.x / (local.z * TanHalfFov * aspect);
            float ndcY = local.y / (local.z * TanHalfFov);
            return new Vector3((ndcX + 1) * 0.5f * Screen.width, (ndcY + 1) * 0.5f * Screen.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float ndcX = position.x / Screen.width * 2 - 1;
            float ndcY = position.y / Screen.height * 2 - 1;
            Vector3 local = new Vector3(ndcX * TanHalfFov * aspect, ndcY * TanHalfFov, 1);
            // The ray starts at the camera's own position, while Unity's ray starts on the near
            // clip plane.
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        /// <summary>One shader object per name, so comparing shaders compares names.</summary>
        public static Shader Find(string name)
        {
            Shader shader;
            // An unknown name creates and caches a new shader instead of giving null, which is
            // what Unity returns when no shader has that name.
            if (!s_Shaders.TryGetValue(name, out shader))
            {
                shader = new Shader { name = name };
                s_Shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var pair in source.m_Properties) m_Properties[pair.Key] = pair.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string name, Color value) { m_Properties[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetFloat(string name, float value) { m_Properties[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        /// <summary>
        /// This array overload stores an empty array, while the List overload below throws. Unity
        /// throws on an empty array in both.
        /// </summary>
        public void SetFloatArray(string name, float[] values) { m_Properties[name] = values.ToArray(); }
        public void SetFloatArray(string name, List<float> values)
        {
            if (values.Count == 0) throw new ArgumentException("Zero-sized array is not allowed.");
            m_Properties[name] = values.ToArray();
        }
        public float[] GetFloatArray(string name) { return Get<float[]>(name, null); }
        public void SetTextureScale(string name, Vector2 value) { m_Properties[name + "_ST"] = value; }
        public Vector2 GetTextureScale(string name) { return Get(name + "_ST", Vector2.one); }

        T Get<T>(string name, T defaultValue)
        {
            object value;
            return m_Properties.TryGetValue(name, out value) ? (T)value : defaultValue;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials;
        [SerializeField] bool m_Enabled = true;
        bool m_Instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        Material[] Shared
        {
            get
            {
                // A renderer with no materials gets a new Standard material here, while Unity's
                // sharedMaterial gives null.
                if (m_Materials == null || m_Materials.Length == 0) m_Materials = new[] { new Material(Shader.Find("Standard")) };
                return m_Materials;
            }
        }

        public Material sharedMaterial { get { return Shared[0]; } set { m_Materials = new[] { value }; m_Instanced = false; } }

        /// <summary>Reading material or materials gives this renderer its own copies, as in Unity.</summary>
        public Material material
        {
            get { return materials[0]; }
            set { Shared[0] = value; }
        }

        public Material[] materials
        {
            get
            {
                Material[] shared = Shared;
                if (!m_Instanced)
                {
                    for (int i = 0; i < shared.Length; i++) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                    m_Instanced = true;
                }
                return shared.ToArray();
            }
            set { m_Materials = value.ToArray(); m_Instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component { }

    public class MeshCollider : Collider { }

    public class BoxCollider : Collider { }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads the size from a PNG or JPEG header; the pixels are not decoded.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16);
                height = BigEndian(data, 20);
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 8 < data.Length;)
                {
                    if (data[i] != 0xFF) return false;
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }

        static int BigEndian(byte[] d, int i) { return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : string.Empty };
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { this.text = text; }

        public string text { get; private set; }
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text); } }
        public override string ToString() { return text; }
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }
}
