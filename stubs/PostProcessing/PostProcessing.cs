// Stand-in for the post-processing stack's (UnityEngine.Rendering.PostProcessing) effect plumbing:
// effect settings with their parameters, the renderer base an effect implements, and the context a
// renderer gets each frame.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessRenderContext
    {
        public Camera camera { get; set; }

        public CommandBuffer command { get; set; }
    }

    public abstract class ParameterOverride<T>
    {
        public T value;

        protected ParameterOverride(T value)
        {
            this.value = value;
        }

        public static implicit operator T(ParameterOverride<T> prop)
        {
            return prop.value;
        }
    }

    public sealed class FloatParameter : ParameterOverride<float>
    {
        public FloatParameter(float value = 0f) : base(value)
        {
        }
    }

    public sealed class IntParameter : ParameterOverride<int>
    {
        public IntParameter(int value = 0) : base(value)
        {
        }
    }

    public abstract class PostProcessEffectSettings
    {
    }

    public abstract class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }

        public abstract void Render(PostProcessRenderContext context);
    }
}
