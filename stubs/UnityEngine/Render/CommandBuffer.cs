// Stand-in for UnityEngine.Rendering's CommandBuffer: takes draw commands and draws nothing.
namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties)
        {
        }
    }
}
