// Stand-in for Unity's art and rendering types (Unity 4 API): textures, materials, shaders, meshes, fonts, renderers,
// cameras, lights, line renderers and the UI canvas. Plain data holders; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        /// <summary>
        /// Apply does nothing in this stub, while in Unity it uploads the pixels set since the last
        /// call to the GPU, and rendering does not show SetPixel changes until then.
        /// </summary>
        public void Apply() { }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;
        public Texture mainTexture;
        public Vector2 mainTextureScale = Vector2.one;
        public Vector2 mainTextureOffset = Vector2.zero;

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            foreach (var kv in source.properties) properties[kv.Key] = kv.Value;
        }

        public Material() { }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string propertyName, Color c) { properties[propertyName] = c; }
        public Color GetColor(string propertyName) { return properties.TryGetValue(propertyName, out object v) ? (Color)v : Color.white; }
    }

    public class Mesh : Object
    {
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Bounds bounds;
    }

    public class Font : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh
        {
            // Unity gives the filter its own duplicate of an assigned shared mesh the first time
            // this property is read; this stub returns the shared mesh itself and creates a new
            // mesh only when none is assigned.
            get { return sharedMesh ?? (sharedMesh = new Mesh()); }
            set { sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = { new Material() };

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }

        public Material material { get { return materials.Length > 0 ? materials[0] : null; } set { sharedMaterial = value; } }

        /// <summary>As in Unity, reading materials gives this renderer its own copies.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < sharedMaterials.Length; i++)
                    if (sharedMaterials[i] != null && !ownMaterials.Contains(sharedMaterials[i])) ownMaterials.Add(sharedMaterials[i] = new Material(sharedMaterials[i]));
                return sharedMaterials;
            }
            set { sharedMaterials = value; }
        }

        readonly List<Material> ownMaterials = new List<Material>();
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public float startWidth = 1f, endWidth = 1f;

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public class Camera : Behaviour
    {
        public int cullingMask = -1;
        public float fieldOfView = 60f, farClipPlane = 1000f, aspect = 16f / 9f;

        public static Camera main
        {
            get
            {
                // Unity returns the first enabled camera tagged MainCamera, while this stub takes
                // one object with that tag and does not check whether its camera is enabled.
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float half = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Mathf.Max(local.z, 0.0001f);
            return new Vector3(0.5f + local.x / (z * half * aspect) * 0.5f, 0.5f + local.y / (z * half) * 0.5f, local.z);
        }
    }

    public class Flare : Object { }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public Flare flare;
    }

    public class FlareLayer : Behaviour { }

    public class AudioListener : Behaviour { }

    public class RectTransform : Transform { }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }
}
