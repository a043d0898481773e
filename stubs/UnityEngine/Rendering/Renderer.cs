// Stand-in for UnityEngine.Renderer and its kinds (mesh, skinned, line, trail), MeshFilter and Mesh: what is set reads back, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private MaterialPropertyBlock block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set => shared = (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => shared.FirstOrDefault();
            set
            {
                if (shared.Length == 0)
                {
                    shared = new Material[1];
                }

                shared[0] = value;
            }
        }

        public Material material
        {
            get => shared.Length == 0 ? null : Own(0);
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get => Enumerable.Range(0, shared.Length).Select(Own).ToArray();
            set => sharedMaterials = value;
        }

        private Material Own(int index)
        {
            Material source = shared[index];
            if (source != null && source.owner != this)
            {
                shared[index] = new Material(source) { name = source.name + " (Instance)", owner = this };
            }

            return shared[index];
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(block);

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block.CopyFrom(properties);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private Dictionary<int, float> weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }

        public Transform[] bones { get; set; } = new Transform[0];

        public Transform rootBone { get; set; }

        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;

        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out float value) ? value : 0;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[2];

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];

        public void SetPositions(Vector3[] values) => Array.Copy(values, positions, Math.Min(values.Length, positions.Length));
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            // In this stub, mesh returns the assigned mesh itself. Unity's MeshFilter.mesh getter
            // instead makes and returns a copy of a shared mesh.
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    public class Mesh : Object
    {
    }
}
