// Stand-in for the atmosphere asset's post-processing effect (PASEffect settings and its
// PASEffectRenderer): each frame the renderer runs the atmosphere pass that scripts queue on
// s_AtmospherePass, for the main camera, with that camera's view frustum; it draws nothing itself.
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace PAS
{
    public sealed class PASEffect : PostProcessEffectSettings
    {
        // Beyond farDistance from the atmosphere shell a pass takes farSteps samples, at the shell
        // closeSteps; in between the count is blended.
        public FloatParameter farDistance = new FloatParameter(1000f);
        public FloatParameter closeDistance = new FloatParameter(0f);
        public IntParameter farSteps = new IntParameter(8);
        public IntParameter closeSteps = new IntParameter(32);
    }

    public sealed class PASEffectRenderer : PostProcessEffectRenderer<PASEffect>
    {
        static Action<PASEffectRenderer, PostProcessRenderContext, Plane[]> s_Pass;
        static PASEffectRendererDriver s_Driver;
        static Mesh s_AtmosphereMesh;

        // Queuing a pass starts the per-frame rendering if it is not running.
        public static event Action<PASEffectRenderer, PostProcessRenderContext, Plane[]> s_AtmospherePass
        {
            add
            {
                s_Pass += value;
                if (s_Driver == null)
                {
                    var go = new GameObject("PASEffectRenderer");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    s_Driver = go.AddComponent<PASEffectRendererDriver>();
                }
            }
            remove
            {
                s_Pass -= value;
            }
        }

        // How many atmospheres the last frame's passes found in view.
        public int visibleCount { get; private set; }

        public static Mesh GetAtmosphereMesh()
        {
            if (s_AtmosphereMesh == null)
            {
                s_AtmosphereMesh = new Mesh { name = "Atmosphere" };
            }
            return s_AtmosphereMesh;
        }

        public void AddVisible()
        {
            visibleCount++;
        }

        public override void Render(PostProcessRenderContext context)
        {
            visibleCount = 0;
            s_Pass?.Invoke(this, context, FrustumPlanes(context.camera));
        }

        // The six planes of the camera's view volume with their normals pointing inwards: near, far,
        // left, right, bottom, top.
        static Plane[] FrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 p = t.position, f = t.forward, r = t.right, u = t.up;
            float tanV = (float)Math.Tan(camera.fieldOfView * 0.5f * Math.PI / 180.0);
            float tanH = tanV * camera.aspect;
            return new[]
            {
                new Plane(f, p + f * camera.nearClipPlane),
                new Plane(-f, p + f * camera.farClipPlane),
                new Plane(r + f * tanH, p),
                new Plane(-r + f * tanH, p),
                new Plane(u + f * tanV, p),
                new Plane(-u + f * tanV, p)
            };
        }

        internal static PASEffectRenderer Instance { get; } = new PASEffectRenderer { settings = new PASEffect() };
    }

    // Renders the effect once a frame, after the scripts' LateUpdate, as the camera would.
    sealed class PASEffectRendererDriver : MonoBehaviour
    {
        void LateUpdate()
        {
            Camera camera = Camera.main;
            if (camera != null)
            {
                PASEffectRenderer.Instance.Render(new PostProcessRenderContext { camera = camera, command = new CommandBuffer() });
            }
        }
    }
}
