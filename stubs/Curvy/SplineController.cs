// Stand-in for the spline library's FluffyUnderware.Curvy.Controllers.CurvyController and
// SplineController: while playing, moves and turns its GameObject along the spline by Speed
// (world units per second) each frame. Position is relative (TF), as in the default position mode.
using UnityEngine;

namespace FluffyUnderware.Curvy.Controllers
{
    public abstract class CurvyController : MonoBehaviour
    {
        public enum CurvyControllerState
        {
            Stopped,
            Playing,
            Paused
        }
    }

    public class SplineController : CurvyController
    {
        public CurvySpline Spline;
        public float Speed;
        public CurvyClamping Clamping = CurvyClamping.Clamp;

        float tf;
        float direction = 1f;
        float tfBeforePlay;

        public CurvyControllerState PlayState { get; private set; }

        public bool IsReady
        {
            get { return Spline != null && Spline.IsInitialized; }
        }

        public float RelativePosition
        {
            get { return tf; }
            set { tf = CurvySpline.ClampTF(value, Clamping); }
        }

        public float AbsolutePosition
        {
            get { return IsReady ? tf * Spline.Length : 0f; }
            set { tf = Spline.DistanceToTF(value, Clamping); }
        }

        public float Position
        {
            get { return RelativePosition; }
            set { RelativePosition = value; }
        }

        public void Play()
        {
            if (PlayState == CurvyControllerState.Stopped)
                tfBeforePlay = tf;
            PlayState = CurvyControllerState.Playing;
        }

        public void Pause()
        {
            if (PlayState == CurvyControllerState.Playing)
                PlayState = CurvyControllerState.Paused;
        }

        /// <summary>
        /// Stops and rewinds to the position held when Play was called.
        /// </summary>
        public void Stop()
        {
            if (PlayState != CurvyControllerState.Stopped)
            {
                tf = tfBeforePlay;
                direction = 1f;
                PlayState = CurvyControllerState.Stopped;
                Refresh();
            }
        }

        /// <summary>
        /// Places the GameObject at the current position.
        /// </summary>
        public void Refresh()
        {
            if (!IsReady)
                return;
            transform.position = Spline.Interpolate(tf);
            var tangent = Spline.GetTangent(tf) * direction;
            if (tangent != Vector3.zero)
                transform.rotation = Quaternion.LookRotation(tangent, Spline.GetUp(tf));
        }

        void Update()
        {
            if (PlayState != CurvyControllerState.Playing || !IsReady)
                return;
            float length = Spline.Length;
            if (length > 0f)
            {
                tf += direction * Speed * Time.deltaTime / length;
                if (Clamping == CurvyClamping.Loop)
                {
                    tf = Mathf.Repeat(tf, 1f);
                }
                else if (Clamping == CurvyClamping.PingPong)
                {
                    if (tf > 1f)
                    {
                        tf = 2f - tf;
                        direction = -1f;
                    }
                    else if (tf < 0f)
                    {
                        tf = -tf;
                        direction = 1f;
                    }
                }
                else if ((tf >= 1f && Speed > 0f) || (tf <= 0f && Speed < 0f))
                {
                    // Clamped: it halts at the end and stays there.
                    tf = Mathf.Clamp01(tf);
                    PlayState = CurvyControllerState.Stopped;
                }
            }
            Refresh();
        }
    }
}
