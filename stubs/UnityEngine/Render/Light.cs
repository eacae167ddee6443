// Stand-in for UnityEngine's Light: holds its settings and lights nothing.
namespace UnityEngine
{
    public enum LightRenderMode
    {
        Auto = 0,
        ForcePixel = 1,
        ForceVertex = 2
    }

    public sealed class Light : Behaviour
    {
        public LightRenderMode renderMode { get; set; }
    }
}
