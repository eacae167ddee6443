/*
 * Drives the game's narration, cutscene, shield, interval panel and power-up classes through small
 * scenes built with TestScene, asserting what each shows and which sounds it starts. The narration
 * tests write their lines with TestScene.WriteNarrations inside a using block and build the
 * NarrationManager inside it, so it reads only those lines, and the set is disposed when the block
 * ends. Time is advanced by passing elapsed seconds to each class's update method and, where the
 * class relies on the engine, also by EngineHost.RunFrame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game's own classes that came missing, each through the first-commit class that uses it.
/// </summary>
public class OwnClassesTests
{
    [Fact]
    public void UpdateNarrations_PlaysConversationLeftThenRight()
    {
        EngineHost.Reset();
        using (TestScene.WriteNarrations(
            TestScene.Line("T1_1", "Instructor", "Left line", 1f),
            TestScene.Line("T1_2", "Manny", "Right line", 1f),
            TestScene.Line("U1_1", "Manny", "Not in it", 1f)))
        {
            var narrationManager = new NarrationManager();
            AudioManager audio = TestScene.MakeAudio(new Sound { name = AudioManager.NotifyLeft }, new Sound { name = AudioManager.NotifyRight });
            // Only the T1 lines are queued, so U1_1 never appears.
            narrationManager.QueueConversation("T1", null);

            // The first update of 0.1 s shows the instructor line on the left and plays only the
            // left notify sound.
            narrationManager.UpdateNarrations(0.1f, audio, false);
            Assert.Equal("Left line", narrationManager.ActiveNarrationLeft.Text);
            Assert.Null(narrationManager.ActiveNarrationRight);
            Assert.True(TestScene.IsPlaying(audio, AudioManager.NotifyLeft));
            Assert.False(TestScene.IsPlaying(audio, AudioManager.NotifyRight));

            // The left line has been read, so the right one comes up
            narrationManager.UpdateNarrations(1f, audio, false);
            Assert.Null(narrationManager.ActiveNarrationLeft);
            Assert.Equal("Right line", narrationManager.ActiveNarrationRight.Text);
            Assert.True(TestScene.IsPlaying(audio, AudioManager.NotifyRight));

            // One more second finishes the right line, after which nothing is shown or left
            // queued.
            narrationManager.UpdateNarrations(1f, audio, false);
            Assert.Null(narrationManager.ActiveNarrationRight);
            Assert.True(narrationManager.IsQueueEmpty());
        }
    }

    [Fact]
    public void LoadCutScene_ShowsPanelsAndBubblesInTurn()
    {
        EngineHost.Reset();
        using (TestScene.WriteNarrations(
            TestScene.Line("CS1_P1_a", "Instructor", "First", 2f, 0.2f, 0.7f),
            TestScene.Line("CS1_P1_b", "DELAY", "", 1f),
            TestScene.Line("CS1_P2_a", "Manny", "Second", 3f, 0.9f, 0.1f)))
        {
            var narrationManager = new NarrationManager();
            AudioManager audio = TestScene.MakeAudio(new Sound { name = "AreWeSynthsCutscene" });
            GameObject canvas = TestScene.Make(null, "Canvas", typeof(Canvas));
            var panelManager = new GameObject("PanelManager").AddComponent<PanelManager>();
            // The prefabs are bare: the panel is an Image, and the bubble is an Image with a
            // TextMeshProUGUI child named Text.
            panelManager.csPanelPrefab = TestScene.Make(null, "CSPanel", typeof(Image));
            panelManager.sbPanelPrefab = TestScene.Make(null, "Bubble", typeof(Image));
            TestScene.Make(panelManager.sbPanelPrefab.transform, "Text", typeof(TextMeshProUGUI));
            // Sprites are matched by name; the test expects the instructor's bubble to use
            // Instructor_TL.
            panelManager.comicPanelImages = new List<Sprite> { TestScene.MakeSprite("CS1_P1"), TestScene.MakeSprite("CS1_P2") };
            panelManager.speechbubbleImages = new List<Sprite> { TestScene.MakeSprite("Instructor_TL"), TestScene.MakeSprite("Manny_BR") };

            panelManager.LoadCutScene(1, narrationManager, audio, canvas.transform);
            Assert.True(TestScene.IsPlaying(audio, "AreWeSynthsCutscene"));
            // Each panel goes first under the canvas
            GameObject panel1 = canvas.transform.GetChild(1).gameObject;
            GameObject panel2 = canvas.transform.GetChild(0).gameObject;
            GameObject bubble1 = panel1.transform.Find("CS1_P1_a").gameObject;
            // Each bubble is named after its narration code, and GetTextComponent reaches the text
            // inside it.
            Assert.Equal("Second", CSPanel.GetTextComponent(panel2.transform.Find("CS1_P2_a").gameObject).text);
            // The line was written with 0.2 and 0.7, and the bubble's anchorMin is expected at
            // (0.3, 0.8).
            Assert.Equal(new Vector2(0.3f, 0.8f), bubble1.GetComponent<RectTransform>().anchorMin, new Vector2Comparer());
            Assert.Equal("Instructor_TL", bubble1.GetComponent<Image>().sprite.name);

            float time = 0f;
            bool completed = false;
            // A local function that shares time and completed with the test. It steps 0.05 s
            // frames, running the engine and the panel manager together, until time reaches until.
            // time carries over, so each call resumes where the previous one stopped.
            void RunUntil(float until)
            {
                for (; time < until; time += 0.05f)
                {
                    EngineHost.RunFrame(0.05f);
                    completed = panelManager.Progress(0.05f);
                }
            }

            // With a start delay of about 2 s and each panel padded to 8 s, panel 1 runs roughly
            // from 2 to 10 s. By 19 s both panels have run and the cutscene reports completion.
            RunUntil(1.9f);   // start delay
            Assert.False(panel1.activeSelf);
            Assert.False(bubble1.activeSelf);
            RunUntil(2.5f);   // first line
            Assert.True(panel1.activeSelf);
            Assert.True(bubble1.activeSelf);
            RunUntil(10f);    // the panel is padded to 8 seconds
            Assert.True(panel1.activeSelf);
            Assert.False(panel2.activeSelf);
            RunUntil(11f);    // hidden, then the second panel
            Assert.False(panel1.activeSelf);
            Assert.True(panel2.activeSelf);
            Assert.False(completed);
            RunUntil(19f);
            Assert.True(completed);
            Assert.False(panel2.activeSelf);
        }
    }

    [Fact]
    public void TakeAShieldHit_WearsDownForceFieldUntilItGoes()
    {
        EngineHost.Reset();
        // The prefab carries what the city clone is built from here: a shield renderer, an audio
        // source, a collider, BaseFlat and IconGO children, and ForceField.
        GameObject prefab = TestScene.Make(null, "City", typeof(MeshRenderer), typeof(AudioSource), typeof(SphereCollider));
        Material shield = new Material(Shader.Find("ForceField"));
        // Emission 2 and cyan are the prefab's own values; after the first frame the clone's
        // colour is expected to be CityColor instead.
        shield.SetFloat("_Emission", 2f);
        shield.SetColor("_Color", new Color(0f, 1f, 1f));
        prefab.GetComponent<MeshRenderer>().sharedMaterial = shield;
        TestScene.Make(prefab.transform, "BaseFlat", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        TestScene.Make(prefab.transform, "IconGO", typeof(SpriteRenderer));
        prefab.AddComponent<ForceField>();

        // The GroundTarget is built on a clone and starts with the 2 shield layers passed in, as
        // GetCurrentShieldLayers confirms below.
        GameObject clone = Object.Instantiate(prefab);
        var city = new GroundTarget(Vector3.zero, clone, 2, false, true, null);
        MeshRenderer shieldRenderer = clone.GetComponent<MeshRenderer>();
        EngineHost.RunFrame(0.02f);
        Assert.Equal((Color)GroundTarget.CityColor, shieldRenderer.material.GetColor("_Color"));

        // One hit of 0.6 takes no layer, while a second hit of 0.6 takes one; a hit of 1 then
        // takes the last.
        Assert.False(city.TakeAShieldHit(0.6f, 1));
        Assert.Equal(2, city.GetCurrentShieldLayers());
        // After a hit that takes no layer, the emission is still the prefab's 2.
        Assert.Equal(2f, shieldRenderer.material.GetFloat("_Emission"));
        Assert.False(city.TakeAShieldHit(0.6f, 2));
        Assert.Equal(1, city.GetCurrentShieldLayers());
        // The last layer goes: the shield-down look
        Assert.False(city.TakeAShieldHit(1f, 3));
        Assert.Equal(0.01f, shieldRenderer.material.GetFloat("_Emission"));
        Assert.Equal((Color)GroundTarget.CityColor, shieldRenderer.material.GetColor("_Color"));
        Assert.True(shieldRenderer.enabled);
        // The bare field gives way
        Assert.True(city.TakeAShieldHit(0.6f, 4));
        Assert.False(shieldRenderer.enabled);
    }

    [Fact]
    public void IntervalPanel_ShowsConversationInTurn()
    {
        EngineHost.Reset();
        using (TestScene.WriteNarrations(
            TestScene.Line("I1_1", "Instructor", "Well done", 1f),
            TestScene.Line("I1_2", "Manny", "Thanks", 1f),
            TestScene.Line("I1_3", "Instructor", "On to the next", 1f)))
        {
            var narrationManager = new NarrationManager();
            AudioManager audio = TestScene.MakeAudio(new Sound { name = AudioManager.NotifyLeft },
                new Sound { name = AudioManager.NotifyRight }, new Sound { name = "UIFocus" });
            // The canvas gets, by path, each panel, text, image and control that is set up before
            // Initialise in this test.
            Transform canvas = TestScene.Make(null, "MenuCanvas", typeof(Canvas)).transform;
            foreach (string path in new[] { "MainMenuPanel/ContinueButton", "GameOverPanel", "RightHUDPanel", "LeftHUDPanel",
                "CreditsPanel", "CustomGamePanel/Viewport/ScrollingPanel", "SelectStagePanel", "NarrationUI_Panel",
                "Interval_Panel/Viewport/ScrollingPanel" })
            {
                TestScene.Make(canvas, path);
            }
            foreach (string path in new[] { "MainMenuPanel/MIVersion", "RightContainer/InputText", "LoadingPanel/TextLevel",
                "LoadingPanel/TextPopulation", "LoadingPanel/TextResupply", "LoadingPanel/TextTech", "LoadingPanel/TextIntel",
                "LoadingPanel/TextShips", "LoadingPanel/LoadingButton/LoadingButText", "PopupPanel/PopupPanelText",
                "InfoPanel/TextInfoHeader", "InfoPanel/TextInfoBody" })
            {
                TestScene.Make(canvas, path, typeof(TextMeshProUGUI));
            }
            foreach (string path in new[] { "InfoPanel/ImageInfo", "BlackImage", "Interval_Panel/NarrationUI_Right_Image" })
            {
                TestScene.Make(canvas, path, typeof(Image));
            }
            TestScene.Make(canvas, "LoadingPanel/LoadingButton", typeof(Button));
            GameObject nextButton = TestScene.Make(canvas, "Interval_Panel/NextLevelButton", typeof(Button));
            TestScene.Make(canvas, "Interval_Panel", typeof(ScrollRect));
            TestScene.Make(canvas, "NewGamePanel/DifficultySlider", typeof(Slider));
            TestScene.Make(canvas, "NewGamePanel/TutorialToggle", typeof(Toggle));
            TestScene.Make(canvas, "OptionsPanel/FullScreenToggle", typeof(Toggle));
            TestScene.Make(canvas, "OptionsPanel/DropdownRes", typeof(TMP_Dropdown));
            TestScene.Make(canvas, "OptionsPanel/DropdownQuality", typeof(TMP_Dropdown));
            // EventSystem.current is read at the end to see which button the panel selected.
            new GameObject("EventSystem", typeof(EventSystem));
            var gui = new GameObject("GUIManager").AddComponent<GUIManager>();
            // The made leaf is NarrationText, so transform.root turns it back into the UIText root
            // that serves as the prefab.
            gui.UITextPrefab = TestScene.Make(null, "UIText/ImageArea/NarrationText", typeof(TextMeshProUGUI)).transform.root.gameObject;
            gui.Initialise(canvas.GetComponent<Canvas>(), false);

            // One box is made for each I1 line, all hidden at first.
            gui.SetupIntervalPanel(narrationManager, "I1", false);
            Transform boxes = canvas.Find("Interval_Panel/Viewport/ScrollingPanel");
            Assert.Equal(3, boxes.childCount);
            Assert.False(boxes.GetChild(0).gameObject.activeSelf);

            // The first update is never quick
            gui.UpdateIntervalPanel(0.5f, audio, true, false);
            // The first box shows and the left notify sound plays.
            Assert.True(boxes.GetChild(0).gameObject.activeSelf);
            Assert.False(boxes.GetChild(1).gameObject.activeSelf);
            Assert.True(TestScene.IsPlaying(audio, AudioManager.NotifyLeft));
            // The second box waits for the first line's 1 s: 0.5 + 0.4 = 0.9 falls short, and
            // adding 0.2 gives 1.1, which is past it.
            gui.UpdateIntervalPanel(0.4f, audio, false, false);
            Assert.False(boxes.GetChild(1).gameObject.activeSelf);
            gui.UpdateIntervalPanel(0.2f, audio, false, false);
            Assert.True(boxes.GetChild(1).gameObject.activeSelf);
            Assert.True(TestScene.IsPlaying(audio, AudioManager.NotifyRight));
            // Quick moves on at once
            gui.UpdateIntervalPanel(0.1f, audio, true, false);
            Assert.True(boxes.GetChild(2).gameObject.activeSelf);
            Assert.False(TestScene.IsPlaying(audio, "UIFocus"));
            // The quick update after the last box plays UIFocus and selects NextLevelButton
            // through the EventSystem.
            gui.UpdateIntervalPanel(0.1f, audio, true, false);
            Assert.True(TestScene.IsPlaying(audio, "UIFocus"));
            Assert.Equal(nextButton, EventSystem.current.currentSelectedGameObject);
        }
    }

    [Fact]
    public void ToggleTargetExtension_PlaysOutAndInSounds()
    {
        EngineHost.Reset();
        AudioManager audio = TestScene.MakeAudio(new Sound { name = "TargetOut", volume = 0.5f, pitch = 1.5f }, new Sound { name = "TargetIn" });
        Assert.Equal(0.5f, audio.sounds[0].source.volume);
        Assert.Equal(1.5f, audio.sounds[0].source.pitch);
        // The asserts above show that the sound's volume and pitch reach the AudioSource that
        // MakeAudio creates for it.
        var powerUpManager = new PowerUpManager();

        powerUpManager.ToggleTargetExtension(true, audio);
        Assert.True(TestScene.IsPlaying(audio, "TargetOut"));
        Assert.False(TestScene.IsPlaying(audio, "TargetIn"));
        // The source is stopped by hand so the next call can be seen to start nothing.
        audio.sounds[0].source.Stop();
        // Already out: no sound
        powerUpManager.ToggleTargetExtension(true, audio);
        Assert.False(TestScene.IsPlaying(audio, "TargetOut"));
        // Going back in plays TargetIn.
        powerUpManager.ToggleTargetExtension(false, audio);
        Assert.True(TestScene.IsPlaying(audio, "TargetIn"));
    }

    /// <summary>
    /// Compares anchors that pass through float arithmetic, counting them equal within a distance
    /// of 1e-5.
    /// </summary>
    class Vector2Comparer : IEqualityComparer<Vector2>
    {
        public bool Equals(Vector2 a, Vector2 b)
        {
            return Vector2.Distance(a, b) < 1e-5f;
        }

        public int GetHashCode(Vector2 v)
        {
            // Every vector hashes to 0, so vectors within the tolerance never differ by hash; it
            // serves only the pairwise Assert.Equal.
            return 0;
        }
    }
}
