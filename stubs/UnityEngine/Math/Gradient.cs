// Stand-in for UnityEngine's math types: Gradient (blend mode) with its colour and alpha keys.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        GradientColorKey[] m_ColorKeys =
            { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        // Copies of the keys, ordered by time.
        public GradientColorKey[] colorKeys => (GradientColorKey[])m_ColorKeys.Clone();
        public GradientAlphaKey[] alphaKeys => (GradientAlphaKey[])m_AlphaKeys.Clone();

        // Key times are kept within [0, 1].
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = colorKeys.Select(k => new GradientColorKey(k.color, Mathf.Clamp01(k.time)))
                .OrderBy(k => k.time).ToArray();
            m_AlphaKeys = alphaKeys.Select(k => new GradientAlphaKey(k.alpha, Mathf.Clamp01(k.time)))
                .OrderBy(k => k.time).ToArray();
        }

        // Linear between neighbouring keys; before the first key and after the last, that key holds.
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && m_ColorKeys[i].time <= time)
                    i++;
                if (i == 0)
                    c = m_ColorKeys[0].color;
                else if (i == n)
                    c = m_ColorKeys[n - 1].color;
                else
                {
                    GradientColorKey k0 = m_ColorKeys[i - 1], k1 = m_ColorKeys[i];
                    c = Color.LerpUnclamped(k0.color, k1.color, (time - k0.time) / (k1.time - k0.time));
                }
            }

            float a = 1f;
            n = m_AlphaKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && m_AlphaKeys[i].time <= time)
                    i++;
                if (i == 0)
                    a = m_AlphaKeys[0].alpha;
                else if (i == n)
                    a = m_AlphaKeys[n - 1].alpha;
                else
                {
                    GradientAlphaKey k0 = m_AlphaKeys[i - 1], k1 = m_AlphaKeys[i];
                    a = k0.alpha + (k1.alpha - k0.alpha) * (time - k0.time) / (k1.time - k0.time);
                }
            }
            return new Color(c.r, c.g, c.b, a);
        }
    }
}
