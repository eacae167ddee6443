using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Boots the game, and builds the small object trees and data files tests need.
/// </summary>
public static class TestScene
{
    /// <summary>
    /// Boots the game from scene 0 through player/'s scenes, with its saved data in dataPath, up to
    /// the main menu.
    /// </summary>
    public static GameManager Boot(string dataPath)
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
        EngineHost.Reset();
        // The lowest quality gives the smallest planet textures
        QualitySettings.SetQualityLevel(0);
        global::Boot.RegisterScenes();
        SceneManager.LoadScene(0);
        for (int i = 0; i < 30 && !global::Boot.IsLoaded(); i++)
        {
            EngineHost.RunFrame(0.1f);
        }
        return PreloadScene.GameManager;
    }

    public static string NewDataPath()
    {
        return Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>
    /// Finds or makes the object at path ("A/B/C") under root (null: a new root), and adds the
    /// components to its last object. Objects are made with a RectTransform, as UI objects are.
    /// </summary>
    public static GameObject Make(Transform root, string path, params Type[] components)
    {
        Transform t = root;
        foreach (string name in path.Split('/'))
        {
            Transform child = t != null ? t.Find(name) : null;
            if (child == null)
            {
                child = new GameObject(name, typeof(RectTransform)).transform;
                child.SetParent(t, false);
            }
            t = child;
        }
        foreach (Type type in components)
        {
            t.gameObject.AddComponent(type);
        }
        return t.gameObject;
    }

    public static Sprite MakeSprite(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    /// <summary>
    /// An AudioManager holding these sounds (no clips, so a sound plays until stopped).
    /// </summary>
    public static AudioManager MakeAudio(params Sound[] sounds)
    {
        GameObject go = new GameObject("AudioManager");
        go.SetActive(false);
        AudioManager audioManager = go.AddComponent<AudioManager>();
        audioManager.sounds = sounds.ToList();
        go.SetActive(true);
        return audioManager;
    }

    public static bool IsPlaying(AudioManager audioManager, string name)
    {
        return audioManager.sounds.First(s => s.name == name).source.isPlaying;
    }

    public static Narration Line(string code, string source, string text, float readTime, float posBot = 0f, float posLeft = 0f)
    {
        return new Narration { Code = code, Source = source, Text = text, ReadTime = readTime, PosBot = posBot, PosLeft = posLeft };
    }

    /// <summary>
    /// Writes these lines as the Narrations.json NarrationManager reads; disposing puts back the file
    /// that was there.
    /// </summary>
    public static IDisposable WriteNarrations(params Narration[] narrations)
    {
        string path = Path.Combine(Application.streamingAssetsPath, "System", "Narrations.json");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        string original = File.Exists(path) ? File.ReadAllText(path) : null;
        File.WriteAllText(path, JsonUtility.ToJson(new NarrationCollection { Narrations = narrations }));
        return new Restore(() =>
        {
            if (original != null) File.WriteAllText(path, original);
            else File.Delete(path);
        });
    }

    sealed class Restore : IDisposable
    {
        readonly Action action;

        public Restore(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            action();
        }
    }
}
