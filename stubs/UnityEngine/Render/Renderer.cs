// Stand-in for UnityEngine's Renderer family (MeshRenderer, SpriteRenderer, LineRenderer,
// TrailRenderer) and MeshFilter: components that hold what is set on them and draw nothing.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public Material sharedMaterial { get; set; }

        // The first read gives this renderer its own copy of the shared material and keeps using
        // it, so changes show on this renderer only.
        public Material material
        {
            get
            {
                if (sharedMaterial != null && sharedMaterial.instanceOwner != this)
                {
                    sharedMaterial = new Material(sharedMaterial) { instanceOwner = this };
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }

    public class TrailRenderer : Renderer
    {
        Gradient gradient = new Gradient();

        public bool emitting { get; set; } = true;

        // Read and written as a copy, as in the engine.
        public Gradient colorGradient
        {
            get => Copy(gradient);
            set => gradient = Copy(value);
        }

        static Gradient Copy(Gradient source)
        {
            var copy = new Gradient();
            copy.SetKeys(source.colorKeys, source.alphaKeys);
            return copy;
        }

        // Removes the trail points drawn so far; there are none to remove here.
        public void Clear()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
