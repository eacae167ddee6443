// Stand-in for UnityEngine.QualitySettings, Screen, Resolution and SystemInfo: the engine's default quality
// levels, a fixed list of screen modes, and the machine's processor count. The chosen quality level and
// screen mode are kept between runs in PlayerPrefs, as the engine keeps them.
using System;

namespace UnityEngine
{
    public static class QualitySettings
    {
        const string KeyQuality = "UnityGraphicsQuality";
        const int DefaultLevel = 3;
        static readonly float[] s_ShadowDistances = { 15f, 20f, 20f, 40f, 70f, 150f };
        static readonly int[] s_ShadowCascades = { 1, 1, 1, 2, 2, 4 };

        public static string[] names
        {
            get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; }
        }

        public static int GetQualityLevel()
        {
            return PlayerPrefs.GetInt(KeyQuality, DefaultLevel);
        }

        public static void SetQualityLevel(int index)
        {
            PlayerPrefs.SetInt(KeyQuality, Math.Clamp(index, 0, names.Length - 1));
        }

        public static float shadowDistance
        {
            get { return s_ShadowDistances[GetQualityLevel()]; }
        }

        public static int shadowCascades
        {
            get { return s_ShadowCascades[GetQualityLevel()]; }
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
        const string KeyWidth = "Screenmanager Resolution Width";
        const string KeyHeight = "Screenmanager Resolution Height";
        const string KeyFullScreen = "Screenmanager Fullscreen mode";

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
            get { return new Resolution { width = PlayerPrefs.GetInt(KeyWidth, 1920), height = PlayerPrefs.GetInt(KeyHeight, 1080), refreshRate = 60 }; }
        }

        public static bool fullScreen
        {
            get { return PlayerPrefs.GetInt(KeyFullScreen, 1) != 0; }
            set { PlayerPrefs.SetInt(KeyFullScreen, value ? 1 : 0); }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            PlayerPrefs.SetInt(KeyWidth, width);
            PlayerPrefs.SetInt(KeyHeight, height);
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
