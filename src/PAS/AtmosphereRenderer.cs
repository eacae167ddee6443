/*
 * Hooks a component's draw callback into PASEffectRenderer's shared atmosphere pass while it is
 * enabled, and draws a planet's atmosphere shell into the post-process command buffer. Each call
 * culls a cube around the outer radius and sets a global exposure while the camera is inside the
 * shell. It then picks a step count from the camera's distance to the shell and chooses a shader
 * pass from the shadow quality settings.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace PAS {

	[ExecuteInEditMode, DisallowMultipleComponent]
	public class AtmosphereRenderer : MonoBehaviour {
		public Material material;
		public float planetRadius = 100f;
		[Range(0f, 1f)]
		public float atmosphereRatio = .5f;
		public Transform sunCenter;

		MaterialPropertyBlock materialPropertyBlock;

		/// <summary>
		/// isFocus keeps one more pass after the camera leaves the shell, so the global exposure is
		/// reset to 1.
		/// </summary>
		bool isFocus, queued;

		void Awake () {
			materialPropertyBlock = new MaterialPropertyBlock();
		}

		void OnEnable () {
			if (materialPropertyBlock == null) {
				materialPropertyBlock = new MaterialPropertyBlock();
			}
			Queue(true);
		}

		void OnDisable () {
			Queue(false);
		}

		public void Queue (bool queue) {
			// Guard so the callback is never subscribed twice or removed when absent.
			if (queue == queued) {
				return;
			}
			queued = queue;
			if (queue) {
				PASEffectRenderer.s_AtmospherePass += AtmospherePass;
			}
			else {
				PASEffectRenderer.s_AtmospherePass -= AtmospherePass;
			}
		}

		void AtmospherePass (PASEffectRenderer renderer, PostProcessRenderContext context, Plane[] frustum) {
			Vector3 center = transform.position;
			float radius = AtmosphereRadius;
			if (!GeometryUtility.TestPlanesAABB(
				frustum,
				new Bounds(center, Vector3.one * (radius * 2f))
			)) {
				return;
			}
			
			PASEffect s = renderer.settings;
			Vector3 sunDirection = SunDirection;
			Vector3 focusDirection = context.camera.transform.position - center;
			float exposure = 1f;
			float distance = focusDirection.magnitude;
			bool hasFocus = distance < radius;
			if (hasFocus) {
				isFocus = true;
				focusDirection /= distance;
				// Glare is 0 when the sun lies along the center-to-camera direction and 1 when it
				// lies opposite.
				float glare = 1f - (Vector3.Dot(focusDirection, sunDirection) * .5f + .5f);
				// With planetRadius 100 and radius 200, a camera at distance 150 gives curvedness
				// 0.5.
				float curvedness = 1f - Mathf.Clamp01((distance - planetRadius) / (radius - planetRadius));
				exposure -= glare * curvedness;
				exposure = Mathf.Clamp01(exposure);
			}
			
			if (isFocus) {
				Shader.SetGlobalFloat("_PASExposure", exposure);
				if (!hasFocus) {
					isFocus = false;
				}
			}
			
			// Distance now measures from the shell, 0 while inside it.
			distance = Mathf.Max(distance - radius, 0f);
			// Ratio reaches 1 at closeDistance or nearer, so closeSteps is used.
			float ratio = Mathf.Clamp01(Mathf.InverseLerp(
				s.farDistance, s.closeDistance, distance
			));
            int step = Mathf.RoundToInt(Mathf.Lerp(s.farSteps, s.closeSteps, ratio));

			materialPropertyBlock.SetInt("_StepCount", step);
			materialPropertyBlock.SetVector("_SunDirection", sunDirection);
			materialPropertyBlock.SetVector("_Center", center);
			materialPropertyBlock.SetFloat("_OuterRadius", radius);
			materialPropertyBlock.SetFloat("_InnerRadius", planetRadius);

			int pass = 0;
			// Within shadow distance, the pass depends on whether fewer than four cascades are
			// used.
			if (distance < QualitySettings.shadowDistance) {
				if (QualitySettings.shadowCascades < 4) {
					pass = 1;
				}
				else {
					pass = 2;
				}
			}

			context.command.DrawMesh(
				PASEffectRenderer.GetAtmosphereMesh(), Matrix4x4.Translate(center),
				material, 0, pass, materialPropertyBlock
			);
			
			renderer.AddVisible();
		}

		public Vector3 SunDirection {
			get {
				if (!sunCenter) {
					return transform.forward;
				}

				return (sunCenter.position - transform.position).normalized;
			}
		}

		public float AtmosphereRadius {
			get {
				// The planet fills (1 - atmosphereRatio) of the outer radius, so 0.5 with radius
				// 100 gives 200.
				return (1f / (1f - atmosphereRatio)) * planetRadius;
			}
		}
	}
}
