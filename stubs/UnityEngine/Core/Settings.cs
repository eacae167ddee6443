// Stand-in for UnityEngine.QualitySettings, Screen, Resolution and SystemInfo: the engine's default quality
// levels, a fixed list of screen modes, and the machine's processor count. The chosen quality level and
// screen mode are kept between runs, as the engine keeps them, in Settings.json beside PlayerPrefs.
using System;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class QualitySettings
    {
        static readonly float[] s_ShadowDistances = { 15f, 20f, 20f, 40f, 70f, 150f };
        static readonly int[] s_ShadowCascades = { 1, 1, 1, 2, 2, 4 };

        public static string[] names
        {
            get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; }
        }

        public static int GetQualityLevel()
        {
            return SavedSettings.Current.Quality;
        }

        public static void SetQualityLevel(int index)
        {
            SavedSettings.Current.Quality = Math.Clamp(index, 0, names.Length - 1);
            SavedSettings.Save();
        }

        public static float shadowDistance
        {
            get { return s_ShadowDistances[GetQualityLevel()]; }
        }

        public static int shadowCascades
        {
            get { return s_ShadowCascades[GetQualityLevel()]; }
        }

        internal static void Reset()
        {
            SavedSettings.Unload();
        }
    }

    // The kept settings: the engine's defaults until a choice is saved in the persistent folder.
    sealed class SavedSettings
    {
        public int Quality { get; set; } = 3;
        public int Width { get; set; } = 1920;
        public int Height { get; set; } = 1080;
        public bool FullScreen { get; set; } = true;

        static SavedSettings s_Current;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "Settings.json"); }
        }

        public static SavedSettings Current
        {
            get
            {
                if (s_Current == null)
                    s_Current = File.Exists(FilePath) ? JsonSerializer.Deserialize<SavedSettings>(File.ReadAllText(FilePath)) : new SavedSettings();
                return s_Current;
            }
        }

        public static void Unload()
        {
            s_Current = null;
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Current));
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
            get { return new Resolution { width = SavedSettings.Current.Width, height = SavedSettings.Current.Height, refreshRate = 60 }; }
        }

        public static bool fullScreen
        {
            get { return SavedSettings.Current.FullScreen; }
            set
            {
                SavedSettings.Current.FullScreen = value;
                SavedSettings.Save();
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SavedSettings.Current.Width = width;
            SavedSettings.Current.Height = height;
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
