// Stands in for the Unity engine: rendering and animation objects (textures, materials, renderers, cameras,
// canvas, sprites, Animator, ParticleSystem). Nothing is drawn; each keeps its state.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5
    }

    public class Texture : Object
    {
        internal int m_width;
        internal int m_height;

        public virtual int width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public virtual int height
        {
            get { return m_height; }
            set { m_height = value; }
        }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_width = width;
            m_height = height;
        }

        /// <summary>
        /// Format and mipChain are ignored here; Unity uses them for the pixel layout and mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = width;
            m_height = height;
        }

        /// <summary>
        /// Empty here; Unity copies pixels from the active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>
        /// Empty here; Unity uploads pixel changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            m_width = width;
            m_height = height;
        }
    }

    public sealed class Sprite : Object
    {
    }

    public class Material : Object
    {
        private Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        private Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();

        public void SetColor(string name, Color value)
        {
            m_colors[name] = value;
        }

        public Color GetColor(string name)
        {
            Color value;
            return m_colors.TryGetValue(name, out value) ? value : default(Color);
        }

        public void SetFloat(string name, float value)
        {
            m_floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return m_floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetTexture(string name, Texture value)
        {
            m_textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            Texture value;
            return m_textures.TryGetValue(name, out value) ? value : null;
        }

        public void SetVector(string name, Vector4 value)
        {
            m_vectors[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            Vector4 value;
            return m_vectors.TryGetValue(name, out value) ? value : default(Vector4);
        }

        internal override void CopyEngineState(Object source, Dictionary<Object, Object> map)
        {
            Material other = (Material)source;
            m_colors = new Dictionary<string, Color>(other.m_colors);
            m_floats = new Dictionary<string, float>(other.m_floats);
            m_textures = new Dictionary<string, Texture>(other.m_textures);
            m_vectors = new Dictionary<string, Vector4>(other.m_vectors);
        }
    }

    public class Renderer : Component
    {
        private Material[] m_materials;

        // A renderer starts with one blank material.
        public Material[] materials
        {
            // Unity hands back new copies of each material and assigns them to the renderer; this
            // stub clones only the array, so the Material objects are shared.
            get
            {
                if (m_materials == null)
                {
                    m_materials = new Material[] { new Material() };
                }
                return (Material[])m_materials.Clone();
            }
            set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        internal override void CopyEngineState(Object source, Dictionary<Object, Object> map)
        {
            if (m_materials != null)
            {
                m_materials = (Material[])m_materials.Clone();
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class Camera : Behaviour
    {
        private int m_pixelHeight = 1080;
        private float m_orthographicSize = 5f;
        private RenderTexture m_targetTexture;

        // The first enabled camera on an active object.
        public static Camera main
        {
            get
            {
                // Unity picks a camera tagged MainCamera; this stub ignores tags.
                foreach (Component c in Engine.SceneComponents())
                {
                    Camera camera = c as Camera;
                    if (camera != null && camera.isActiveAndEnabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        // Settable in the stand-in (default 1080); the target texture's height while one is set.
        public int pixelHeight
        {
            get { return m_targetTexture != null ? m_targetTexture.height : m_pixelHeight; }
            set { m_pixelHeight = value; }
        }

        public RenderTexture targetTexture
        {
            get { return m_targetTexture; }
            set { m_targetTexture = value; }
        }

        public float orthographicSize
        {
            get { return m_orthographicSize; }
            set { m_orthographicSize = value; }
        }

        public void Render()
        {
        }
    }

    public sealed class Canvas : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        private string m_state;
        private float m_speed = 1f;

        public float speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public void Play(string stateName)
        {
            Play(stateName, 0, 0f);
        }

        /// <summary>
        /// Layer and normalizedTime are ignored here, unlike Unity.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_state = stateName;
        }

        // Stand-in: the state last played (null before any).
        public string GetCurrentStateName()
        {
            return m_state;
        }
    }

    public class ParticleSystem : Component
    {
        internal float m_duration = 5f;
        private bool m_playing;

        public struct MainModule
        {
            private ParticleSystem m_system;

            internal MainModule(ParticleSystem system)
            {
                m_system = system;
            }

            public float duration
            {
                get { return m_system.m_duration; }
                set { m_system.m_duration = value; }
            }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public bool isPlaying
        {
            get { return m_playing; }
        }

        public void Play()
        {
            m_playing = true;
        }

        public void Stop()
        {
            m_playing = false;
        }
    }
}
