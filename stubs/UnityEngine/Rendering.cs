// Stand-in for UnityEngine's rendering and physics types (the engine and its renderer can't be had here):
// meshes, renderers and materials keep the state the code sets (nothing is drawn), cameras make screen rays,
// Physics.Raycast tests active colliders' front faces, Texture2D decodes images through StbImageSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;

namespace UnityEngine.Rendering
{
    public enum CullMode { Off = 0, Front = 1, Back = 2 }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, Transparent = 3000, Overlay = 4000 }
}

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>Shaders are renderer assets: any name gives a placeholder.</summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> properties = new Dictionary<int, object>();

        public Material(Shader shader) { this.shader = shader; name = shader?.name; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            properties = new Dictionary<int, object>(source.properties);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public void SetFloat(string name, float value) => properties[Shader.PropertyToID(name)] = value;
        public void SetFloat(int id, float value) => properties[id] = value;
        public void SetInt(string name, int value) => properties[Shader.PropertyToID(name)] = (float)value;
        public void SetTexture(int id, Texture value) => properties[id] = value;
        public void SetMatrix(int id, Matrix4x4 value) => properties[id] = value;
        public void SetVector(int id, Vector3 value) => properties[id] = value;
        public float GetFloat(string name) => properties.TryGetValue(Shader.PropertyToID(name), out var v) ? (float)v : 0f;
        public Texture GetTexture(string name) => properties.TryGetValue(Shader.PropertyToID(name), out var v) ? v as Texture : null;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public int anisoLevel { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private byte[] pixels;
        private static Texture2D black;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// The format and mipChain arguments are ignored, so pixels always take four bytes each;
        /// Unity stores the chosen format and can keep a mipmap chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        public static Texture2D blackTexture
        {
            get
            {
                if (black == null)
                {
                    black = new Texture2D(4, 4) { name = "black" };
                    for (var i = 3; i < black.pixels.Length; i += 4) black.pixels[i] = 255;
                }
                return black;
            }
        }

        /// <summary>Decodes PNG, JPEG and the other formats StbImageSharp reads; false when it can't.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            try
            {
                var image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                pixels = image.Data;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Unity's pixel rows start at the bottom.</summary>
        public Color GetPixel(int x, int y)
        {
            // Coordinates are not clamped or wrapped here, so one outside the texture reads
            // another pixel or throws; Unity clamps or repeats such coordinates according to
            // wrapMode.
            var i = ((height - 1 - y) * width + x) * 4;
            return new Color(pixels[i] / 255f, pixels[i + 1] / 255f, pixels[i + 2] / 255f, pixels[i + 3] / 255f);
        }
    }

    public class Mesh : Object
    {
        private Vector3[] verticesValue = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        /// <summary>
        /// Normals can't be assigned from outside here, only computed by RecalculateNormals;
        /// Unity's normals setter accepts them.
        /// </summary>
        public Vector3[] normals { get; private set; } = new Vector3[0];
        public Bounds bounds { get; set; }
        public Vector3[] vertices { get => verticesValue; set => verticesValue = value; }

        public void Clear(bool keepVertexLayout = true)
        {
            verticesValue = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
            normals = new Vector3[0];
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verticesValue.Length];
            for (var i = 0; i + 2 < triangles.Length; i += 3)
            {
                var a = verticesValue[triangles[i]];
                var face = Vector3.Cross(verticesValue[triangles[i + 1]] - a, verticesValue[triangles[i + 2]] - a);
                for (var k = 0; k < 3; k++) n[triangles[i + k]] += face;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }

        public void RecalculateBounds()
        {
            if (verticesValue.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(verticesValue[0], Vector3.zero);
            foreach (var v in verticesValue) b.Encapsulate(v);
            bounds = b;
        }

        internal static Mesh CreateCube()
        {
            // Eight shared corners give corner-averaged normals and no uv here; Unity's cube has
            // 24 vertices, so each face has flat normals and its own uv.
            var mesh = new Mesh { name = "Cube" };
            var v = new List<Vector3>();
            for (var i = 0; i < 8; i++) v.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
            mesh.vertices = v.ToArray();
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>World-space bounds of the mesh under a transform.</summary>
        internal Bounds WorldBounds(Transform t)
        {
            var b = bounds;
            var result = new Bounds(t.TransformPoint(b.center), Vector3.zero);
            for (var i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
                result.Encapsulate(t.TransformPoint(corner));
            }
            return result;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Unity's mesh getter gives this filter its own copy of the shared mesh on first read;
        /// here both properties return the same Mesh.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        private Material[] materials = new Material[0];
        private bool instanced;
        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set { materials = new[] { value }; instanced = false; }
        }

        public Material[] sharedMaterials { get => materials.ToArray(); set => materials = value.ToArray(); }

        /// <summary>Like Unity, the first read makes this renderer its own copy of the material.</summary>
        public Material material
        {
            get
            {
                if (!instanced && sharedMaterial != null)
                {
                    materials[0] = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    instanced = true;
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        public void GetSharedMaterials(List<Material> list)
        {
            list.Clear();
            list.AddRange(materials);
        }

        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh == null ? new Bounds(transform.position, Vector3.zero) : mesh.WorldBounds(transform);
            }
        }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            var s = (Renderer)source;
            materials = s.materials.ToArray();
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        internal virtual bool Raycast(Ray ray, float maxDistance, out RaycastHit hit) { hit = default; return false; }
    }

    /// <summary>
    /// This collider has no size here, so its bounds are a point and Raycast never hits it; Unity
    /// hits a box collider anywhere on its box, a unit cube by default.
    /// </summary>
    public sealed class BoxCollider : Collider { }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override void OnAdded() => sharedMesh = GetComponent<MeshFilter>()?.sharedMesh;

        public override Bounds bounds => sharedMesh == null ? base.bounds : sharedMesh.WorldBounds(transform);

        /// <summary>
        /// Möller–Trumbore against every triangle in world space, front faces only: a triangle's front is the
        /// side that sees its corners clockwise, so a ray going the way of Cross(b - a, c - a) misses it.
        /// </summary>
        internal override bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (sharedMesh == null) return false;
            var v = sharedMesh.vertices.Select(transform.TransformPoint).ToArray();
            var tris = sharedMesh.triangles;
            var best = maxDistance;
            var found = false;
            for (var i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
                var p = Vector3.Cross(ray.direction, e2);
                var det = Vector3.Dot(e1, p);
                if (det < 1e-9f) continue;
                var s = ray.origin - a;
                var u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                var q = Vector3.Cross(s, e1);
                var w = Vector3.Dot(ray.direction, q) / det;
                if (w < 0 || u + w > 1) continue;
                var t = Vector3.Dot(e2, q) / det;
                if (t < 0 || t >= best) continue;
                best = t;
                found = true;
                hit = new RaycastHit { point = ray.GetPoint(t), normal = Vector3.Cross(e1, e2).normalized, distance = t, collider = this };
            }
            return found;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity);

        /// <summary>The nearest hit among the enabled colliders of active objects, the Ignore Raycast layer left out.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var found = false;
            foreach (var go in Engine.Objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy || go.layer == 2) continue;
                foreach (var collider in go.GetComponents<Collider>())
                {
                    if (collider.enabled && collider.Raycast(ray, maxDistance, out var hit))
                    {
                        maxDistance = hit.distance;
                        hitInfo = hit;
                        found = true;
                    }
                }
            }
            return found;
        }
    }

    public struct LayerMask
    {
        private static Dictionary<int, string> layers;
        public int value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>Unity's built-in layers, then the user layers of ProjectSettings/Layers.txt ("index name" lines).</summary>
        private static Dictionary<int, string> Layers
        {
            get
            {
                if (layers != null) return layers;
                var map = new Dictionary<int, string> { [0] = "Default", [1] = "TransparentFX", [2] = "Ignore Raycast", [4] = "Water", [5] = "UI" };
                var file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Layers.txt");
                if (File.Exists(file))
                    foreach (var line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#'))
                    {
                        var space = line.IndexOf(' ');
                        map[int.Parse(line.Substring(0, space))] = line.Substring(space + 1).Trim();
                    }
                return layers = map;
            }
        }

        public static int NameToLayer(string layerName) => Layers.Where(p => p.Value == layerName).Select(p => p.Key).DefaultIfEmpty(-1).First();

        public static string LayerToName(int layer) => Layers.TryGetValue(layer, out var n) ? n : "";

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | (1 << l));
    }

    public static class Screen
    {
        /// <summary>
        /// These values are fixed here; Unity reports the current window or display size.
        /// </summary>
        public static int width { get; } = 1280;
        public static int height { get; } = 720;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public float aspect { get; set; } = (float)Screen.width / Screen.height;
        public void ResetAspect() => aspect = (float)Screen.width / Screen.height;

        /// <summary>A ray from the camera through a screen pixel (origin bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            // The ray starts at the camera's position here; Unity's ray starts on the near
            // clipping plane.
            var tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var x = (2f * position.x / Screen.width - 1f) * tan * aspect;
            var y = (2f * position.y / Screen.height - 1f) * tan;
            var dir = transform.rotation * new Vector3(x, y, 1f);
            return new Ray(transform.position, dir);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }
}
