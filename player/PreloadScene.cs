// The preload scene (build index 1), built as plain GameObjects: what the game's scene file and its
// prefabs would hold. Art is blank placeholders (sprites, textures and clips named as the code looks
// for them). Split by area: PreloadScene.Menus.cs (the menu canvas), PreloadScene.World.cs (planet,
// camera, sounds, levels, input, prefabs).
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class PreloadScene
{
    /// <summary>
    /// The scene's root: DDOL and GameManager; every other object of the scene is below it.
    /// </summary>
    public static GameObject Root { get; private set; }

    public static GameManager GameManager { get; private set; }

    // Templates: active objects under this inactive holder, so they take no part in the frames
    // and copies made with Instantiate come out active, as prefab instances do.
    static Transform prefabs;

    public static void Build()
    {
        // The root stays inactive while the scene is put together, so every script's Awake runs
        // once its fields are set, as after a scene file is read.
        Root = new GameObject("Preload");
        Root.SetActive(false);
        Root.AddComponent<DDOL>();
        GameManager gm = Root.AddComponent<GameManager>();
        GameManager = gm;
        prefabs = Obj(Root.transform, "Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        Obj(Root.transform, "EventSystem", typeof(UnityEngine.EventSystems.EventSystem));

        BuildWorld(gm);
        BuildMenus(gm);

        Root.SetActive(true);
    }

    // ---- small builders ----

    static GameObject Obj(Transform parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    static GameObject UI(Transform parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    static GameObject Panel(Transform parent, string name, bool active = false)
    {
        GameObject go = UI(parent, name, typeof(Image));
        go.SetActive(active);
        return go;
    }

    static TextMeshProUGUI Text(Transform parent, string name, string text = "")
    {
        TextMeshProUGUI tm = UI(parent, name).AddComponent<TextMeshProUGUI>();
        tm.text = text;
        return tm;
    }

    static Image Img(Transform parent, string name, Sprite sprite = null)
    {
        Image image = UI(parent, name).AddComponent<Image>();
        image.sprite = sprite;
        return image;
    }

    // Buttons are placed top to bottom in the order they are made, for the first-selection pick.
    static Button Btn(Transform parent, string name, string label, UnityAction onClick, bool firstSelection = false, string labelName = "Text")
    {
        GameObject go = UI(parent, name, typeof(Image));
        go.transform.localPosition = new Vector3(0, -30 * parent.childCount, 0);
        Button button = go.AddComponent<Button>();
        Text(go.transform, labelName, label);
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        if (firstSelection)
        {
            go.tag = GUIManager.FIRST_SELECTION;
        }
        return button;
    }

    static Slider Sld(Transform parent, string name, float min, float max, bool wholeNumbers, float value, bool valueText = true)
    {
        Slider slider = UI(parent, name).AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        slider.wholeNumbers = wholeNumbers;
        slider.value = value;
        if (valueText)
        {
            Text(slider.transform, "ValueText").gameObject.AddComponent<SliderValueText>();
        }
        return slider;
    }

    static Toggle Tgl(Transform parent, string name, string label, bool isOn = false)
    {
        Toggle toggle = UI(parent, name).AddComponent<Toggle>();
        toggle.isOn = isOn;
        Text(toggle.transform, "Label", label);
        return toggle;
    }

    static TMP_Dropdown Ddl(Transform parent, string name, params string[] options)
    {
        TMP_Dropdown dropdown = UI(parent, name).AddComponent<TMP_Dropdown>();
        foreach (string option in options)
        {
            dropdown.options.Add(new TMP_Dropdown.OptionData(option));
        }
        return dropdown;
    }

    /// <summary>
    /// A blank sprite of the given size in pixels.
    /// </summary>
    static Sprite Spr(string name, int width = 8, int height = 8)
    {
        Sprite sprite = Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    static Texture2D Tex(string name)
    {
        return new Texture2D(8, 8) { name = name };
    }

    static Material Mat(string shader, Color color, float emission = 1f)
    {
        Material material = new Material(Shader.Find(shader));
        material.SetColor("_Color", color);
        material.SetFloat("_Emission", emission);
        return material;
    }

    static Gradient Grad(params (float time, Color color)[] keys)
    {
        GradientColorKey[] colorKeys = new GradientColorKey[keys.Length];
        for (int i = 0; i < keys.Length; i++)
        {
            colorKeys[i] = new GradientColorKey(keys[i].color, keys[i].time);
        }
        Gradient gradient = new Gradient();
        gradient.SetKeys(colorKeys, new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        return gradient;
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        return Obj(prefabs, name, components);
    }

    static GameObject UIPrefab(string name, params Type[] components)
    {
        return UI(prefabs, name, components);
    }

    static List<T> ListOf<T>(int count, Func<int, T> make)
    {
        List<T> list = new List<T>();
        for (int i = 0; i < count; i++)
        {
            list.Add(make(i));
        }
        return list;
    }
}
