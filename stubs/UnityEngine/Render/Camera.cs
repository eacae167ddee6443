// Stand-in for UnityEngine's Camera: holds its settings and draws nothing; Camera.main is the first
// active, enabled camera on a GameObject tagged "MainCamera".
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineHost.s_GameObjects)
                {
                    if (go.CompareTag("MainCamera") && go.activeInHierarchy)
                    {
                        Camera camera = go.GetComponent<Camera>();
                        if (camera != null && camera.enabled)
                        {
                            return camera;
                        }
                    }
                }
                return null;
            }
        }

        // The size in pixels of what the camera draws into: its target texture, or else the screen.
        public int scaledPixelWidth => targetTexture != null ? targetTexture.width : Screen.currentResolution.width;
        public int scaledPixelHeight => targetTexture != null ? targetTexture.height : Screen.currentResolution.height;

        public float aspect => (float)scaledPixelWidth / scaledPixelHeight;

        public void Render()
        {
        }
    }
}
