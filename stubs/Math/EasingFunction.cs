// Stand-in for the EasingFunction helper: the circular ease-out curve, from start to end as
// value runs 0..1.
using UnityEngine;

public static class EasingFunction
{
    public static float EaseOutCirc(float start, float end, float value)
    {
        value -= 1f;
        return (end - start) * Mathf.Sqrt(1f - value * value) + start;
    }
}
