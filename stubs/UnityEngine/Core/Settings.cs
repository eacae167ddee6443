// Stand-in for UnityEngine.QualitySettings, Screen, Resolution and SystemInfo: the engine's default quality
// levels, a fixed list of screen modes, and the machine's processor count.
using System;

namespace UnityEngine
{
    public static class QualitySettings
    {
        const int DefaultLevel = 3;
        static readonly float[] s_ShadowDistances = { 15f, 20f, 20f, 40f, 70f, 150f };
        static readonly int[] s_ShadowCascades = { 1, 1, 1, 2, 2, 4 };
        static int s_Level = DefaultLevel;

        public static string[] names
        {
            get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; }
        }

        public static int GetQualityLevel()
        {
            return s_Level;
        }

        public static void SetQualityLevel(int index)
        {
            s_Level = Math.Clamp(index, 0, names.Length - 1);
        }

        public static float shadowDistance
        {
            get { return s_ShadowDistances[s_Level]; }
        }

        public static int shadowCascades
        {
            get { return s_ShadowCascades[s_Level]; }
        }

        internal static void Reset()
        {
            s_Level = DefaultLevel;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        static Resolution s_Current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static Resolution[] resolutions
        {
            get
            {
                return new[]
                {
                    new Resolution { width = 1280, height = 720, refreshRate = 60 },
                    new Resolution { width = 1600, height = 900, refreshRate = 60 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 }
                };
            }
        }

        public static Resolution currentResolution
        {
            get { return s_Current; }
        }

        public static bool fullScreen { get; set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Current.width = width;
            s_Current.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class SystemInfo
    {
        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }
    }
}
