// Stand-in for UnityEngine's Mesh: holds the vertex data it is given; arrays go in and come out as
// copies, as in the engine.
using System;

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector4[] _tangents = new Vector4[0];
        Vector2[] _uv = new Vector2[0];
        Color32[] _colors32 = new Color32[0];
        int[] _triangles = new int[0];

        public Rendering.IndexFormat indexFormat { get; set; }

        public Bounds bounds { get; private set; }

        public int vertexCount => _vertices.Length;

        // 16-bit indices reach only 65535 vertices, so a bigger mesh needs IndexFormat.UInt32 first.
        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                if (indexFormat == Rendering.IndexFormat.UInt16 && value.Length > 65535)
                {
                    throw new ArgumentException("Mesh with " + value.Length + " vertices needs IndexFormat.UInt32");
                }
                _vertices = (Vector3[])value.Clone();
            }
        }

        public Vector3[] normals
        {
            get => (Vector3[])_normals.Clone();
            // Unity requires a normals array as long as the vertex array and reports an error
            // otherwise, while this stub stores an array of any length.
            set => _normals = (Vector3[])value.Clone();
        }

        public Vector4[] tangents
        {
            get => (Vector4[])_tangents.Clone();
            set => _tangents = (Vector4[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])_uv.Clone();
            set => _uv = (Vector2[])value.Clone();
        }

        public Color32[] colors32
        {
            get => (Color32[])_colors32.Clone();
            set => _colors32 = (Color32[])value.Clone();
        }

        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            // Unity recalculates bounds when triangles are assigned, while this stub leaves bounds
            // as they were until RecalculateBounds is called.
            set => _triangles = (int[])value.Clone();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = _vertices[0];
            Vector3 max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        protected internal override Object CloneObject()
        {
            var copy = new Mesh();
            copy.indexFormat = indexFormat;
            copy._vertices = _vertices;
            copy._normals = _normals;
            copy._tangents = _tangents;
            copy._uv = _uv;
            copy._colors32 = _colors32;
            copy._triangles = _triangles;
            copy.bounds = bounds;
            return copy;
        }
    }
}
