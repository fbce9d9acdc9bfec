// Stand-in for Unity's renderers, meshes, materials, shaders and gizmos, as data only: nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>What is drawn, as data: enabled state, sorting, materials, a property block, and bounds from the transform.</summary>
    public class Renderer : Component
    {
        private bool enabledValue = true;
        private string sortingLayerNameValue = "Default";
        private int sortingOrderValue;
        private Material[] sharedMaterialsValue = new Material[0];
        [NonSerialized] private List<Material> ownMaterials;
        [NonSerialized] private MaterialPropertyBlock properties;

        public bool enabled { get => enabledValue; set => enabledValue = value; }

        public string sortingLayerName { get => sortingLayerNameValue; set => sortingLayerNameValue = value ?? "Default"; }

        public int sortingOrder { get => sortingOrderValue; set => sortingOrderValue = value; }

        /// <summary>The world-space box of what the renderer draws: its local box carried through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds? local = GetLocalBounds();
                if (local == null) return new Bounds(transform.position, Vector3.zero);
                return TransformBounds(transform.localToWorldMatrix, local.Value);
            }
        }

        /// <summary>The box in the renderer's own space; null when it draws nothing of its own.</summary>
        internal virtual Bounds? GetLocalBounds() => null;

        internal static Bounds TransformBounds(Matrix4x4 matrix, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            var result = new Bounds(matrix.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                result.Encapsulate(matrix.MultiplyPoint3x4(corner));
            }
            return result;
        }

        #region Materials

        public Material sharedMaterial
        {
            get => sharedMaterialsValue.Length > 0 ? sharedMaterialsValue[0] : null;
            set
            {
                if (sharedMaterialsValue.Length == 0) sharedMaterialsValue = new Material[1];
                sharedMaterialsValue[0] = value;
            }
        }

        /// <summary>The first material, copied for this renderer the first time it is read, as Unity does.</summary>
        public Material material
        {
            get => OwnMaterialAt(0);
            set
            {
                sharedMaterial = value;
                Own(value);
            }
        }

        /// <summary>All materials, each copied for this renderer the first time it is read.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < sharedMaterialsValue.Length; i++) OwnMaterialAt(i);
                return (Material[])sharedMaterialsValue.Clone();
            }
            set
            {
                sharedMaterialsValue = value == null ? new Material[0] : (Material[])value.Clone();
                foreach (var m in sharedMaterialsValue) Own(m);
            }
        }

        private void Own(Material m)
        {
            if (m == null) return;
            if (ownMaterials == null) ownMaterials = new List<Material>();
            if (!ownMaterials.Contains(m)) ownMaterials.Add(m);
        }

        private Material OwnMaterialAt(int index)
        {
            if (index >= sharedMaterialsValue.Length) return null;
            Material m = sharedMaterialsValue[index];
            if (m == null) return null;
            if (ownMaterials != null && ownMaterials.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            sharedMaterialsValue[index] = copy;
            Own(copy);
            return copy;
        }

        #endregion

        #region Property block

        /// <summary>Keeps a copy of the block's values (null clears them).</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (this.properties == null) this.properties = new MaterialPropertyBlock();
            this.properties.CopyFrom(properties);
        }

        /// <summary>Fills the given block with the values last set on this renderer.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.CopyFrom(properties);
        }

        #endregion
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }

        /// <summary>The sprite's box around its pivot, mirrored when flipped.</summary>
        internal override Bounds? GetLocalBounds()
        {
            if (sprite == null) return null;
            Bounds b = sprite.bounds;
            Vector3 c = b.center;
            if (flipX) c.x = -c.x;
            if (flipY) c.y = -c.y;
            b.center = c;
            return b;
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        /// <summary>The box of the mesh in the MeshFilter beside it.</summary>
        internal override Bounds? GetLocalBounds()
        {
            var filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            if (mesh == null) return null;
            return mesh.bounds;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh sharedMeshValue;
        [NonSerialized] private bool ownsMesh;

        public Mesh sharedMesh
        {
            get => sharedMeshValue;
            set
            {
                sharedMeshValue = value;
                ownsMesh = false;
            }
        }

        /// <summary>This filter's own mesh: the shared mesh is copied (and the copy assigned) the first time it is read, as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMeshValue == null)
                {
                    sharedMeshValue = new Mesh();
                    ownsMesh = true;
                }
                else if (!ownsMesh)
                {
                    sharedMeshValue = sharedMeshValue.Copy(sharedMeshValue.name + " Instance");
                    ownsMesh = true;
                }
                return sharedMeshValue;
            }
            set
            {
                sharedMeshValue = value;
                ownsMesh = true;
            }
        }
    }

    /// <summary>Vertex data as plain arrays; every array property hands out and keeps copies, as Unity does.</summary>
    public sealed class Mesh : Object
    {
        private Vector3[] verticesValue = new Vector3[0];
        private Vector2[] uvValue = new Vector2[0];
        private Color[] colorsValue = new Color[0];
        private List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices
        {
            get => (Vector3[])verticesValue.Clone();
            set => verticesValue = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])uvValue.Clone();
            set => uvValue = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }

        public Color[] colors
        {
            get => (Color[])colorsValue.Clone();
            set => colorsValue = value == null ? new Color[0] : (Color[])value.Clone();
        }

        public int vertexCount => verticesValue.Length;

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
                while (subMeshes.Count > Math.Max(value, 0)) subMeshes.RemoveAt(subMeshes.Count - 1);
            }
        }

        /// <summary>The indices of every submesh in order; setting them leaves one submesh.</summary>
        public int[] triangles
        {
            get => subMeshes.SelectMany(s => s).ToArray();
            set
            {
                subMeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= subMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            subMeshes[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
            RecalculateBounds();
        }

        public Bounds bounds { get; set; }

        /// <summary>Empties the vertex data and the indices of every submesh.</summary>
        public void Clear()
        {
            verticesValue = new Vector3[0];
            uvValue = new Vector2[0];
            colorsValue = new Color[0];
            for (int i = 0; i < subMeshes.Count; i++) subMeshes[i] = new int[0];
            bounds = new Bounds();
        }

        /// <summary>
        /// The body is empty in this stub, unlike Unity, where MarkDynamic hints that the mesh's
        /// buffers will be updated often so they are kept in a form that is faster to rewrite.
        /// </summary>
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (verticesValue.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(verticesValue[0], Vector3.zero);
            foreach (var v in verticesValue) b.Encapsulate(v);
            bounds = b;
        }

        internal Mesh Copy(string copyName)
        {
            return new Mesh
            {
                name = copyName,
                hideFlags = hideFlags,
                verticesValue = (Vector3[])verticesValue.Clone(),
                uvValue = (Vector2[])uvValue.Clone(),
                colorsValue = (Color[])colorsValue.Clone(),
                subMeshes = subMeshes.Select(s => (int[])s.Clone()).ToList(),
                bounds = bounds,
            };
        }

        internal override Object CloneAsset() => Copy(name);
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        private Shader() { }

        /// <summary>Stand-in: every name is found; the same name gives the same shader.</summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var shader) || shader == null)
                found[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    /// <summary>A shader and the property values set on it; unset colours read as clear, unset floats as 0.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        private Material() : this((Shader)null) { }

        /// <summary>A material of the shader, with its "_Color" white as the usual shaders start it.</summary>
        public Material(Shader shader)
        {
            this.shader = shader;
            colors["_Color"] = Color.white;
        }

        /// <summary>A copy of the source's shader, name and values.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetColor(string name, Color value) => colors[name] = value;

        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : new Color(0f, 0f, 0f, 0f);

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;

        public void SetTexture(string name, Texture value) => textures[name] = value;

        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;

        internal override Object CloneAsset() => new Material(this);
    }

    /// <summary>Per-renderer values that override the material's.</summary>
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool isEmpty => values.Count == 0;

        public void SetColor(string name, Color value) => values[name] = value;

        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);

        public void SetFloat(string name, float value) => values[name] = value;

        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;

        public void Clear() => values.Clear();

        internal void CopyFrom(MaterialPropertyBlock source)
        {
            values.Clear();
            if (source == null) return;
            foreach (var kv in source.values) values[kv.Key] = kv.Value;
        }
    }

    /// <summary>Editor drawing: the colour is kept, nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
