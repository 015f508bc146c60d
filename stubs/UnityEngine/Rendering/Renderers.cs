// Stand-in for UnityEngine renderers, Mesh, Material and Tree (Unity rendering): plain data; `materials` hands out the renderer's own instances.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Carries no geometry, unlike Unity's Mesh with its vertices, triangles and bounds.
    /// </summary>
    public class Mesh : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        /// <summary>
        /// A parameterless constructor that Unity's Material lacks; Unity needs a Shader or a
        /// source Material.
        /// </summary>
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out Color c) ? c : Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] bool instanced;

        // The first read copies the shared materials into instances owned by this renderer.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    sharedMaterials = Array.ConvertAll(sharedMaterials, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
                    instanced = true;
                }
                return (Material[])sharedMaterials.Clone();
            }
            set { sharedMaterials = (Material[])value.Clone(); instanced = true; }
        }
        public Material material
        {
            get => sharedMaterials.Length > 0 ? materials[0] : null;
            set => materials = new[] { value };
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
        public Mesh sharedMesh;
        public bool updateWhenOffscreen;
    }

    public class Tree : Component { }
}
