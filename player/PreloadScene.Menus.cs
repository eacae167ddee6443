// The preload scene's GUIManager and its menu canvas: every panel and child that GUIManager,
// GUICustom, GUINarration and GameManager find by name, the HUD prefabs and the sprites, with the
// buttons wired to GameManager's handlers as a scene's button events are.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class PreloadScene
{
    /// <summary>
    /// Sprites and HUD prefabs are made before the canvas because the narration boxes and the right
    /// HUD panel use the GUIManager's sprites.
    /// </summary>
    static void BuildMenus(GameManager gm)
    {
        GameObject guiGO = Obj(Root.transform, "GUIManager");
        GUIManager gui = guiGO.AddComponent<GUIManager>();
        // gm.guiManager is set before BuildHUD, which reads its sprites through it.
        gm.guiManager = gui;
        BuildGUISprites(gui);
        BuildHUDPrefabs(gui);

        GameObject canvasGO = UI(guiGO.transform, "MenuCanvas");
        // The game reaches the menu canvas through gm.MenuCanvas; show lists the active children
        // of every canvas under Root.
        gm.MenuCanvas = canvasGO.AddComponent<Canvas>();
        Transform canvas = canvasGO.transform;

        // Main menu
        Transform p = Panel(canvas, "MainMenuPanel").transform;
        Text(p, "MIVersion");
        Btn(p, "ContinueButton", "Continue", gm.OnContinue, true);
        Btn(p, "NewGameButton", "New Game", gm.OnNewGame, true);
        Btn(p, "SelectStageButton", "Select Stage", gm.OnSelectStage);
        Btn(p, "CustomGameButton", "Custom Game", gm.OnCustomGame);
        Btn(p, "OptionsButton", "Options", gm.OnOptions);
        Btn(p, "CreditsButton", "Credits", gm.OnCredits);
        Btn(p, "QuitButton", "Quit", gm.OnQuit);

        // New game: the slider's whole values are Game_Difficulty
        p = Panel(canvas, "NewGamePanel").transform;
        Text(p, "Title", "New Game");
        Text(p, "DifficultyLabel", "Difficulty (0 Easy, 1 Normal, 2 Hard)");
        Sld(p, "DifficultySlider", 0, 2, true, (int)Game_Difficulty.Normal, false);
        Tgl(p, "TutorialToggle", "Play the tutorial first", true);
        Btn(p, "StartButton", "Start", gm.OnNewGameStart, true);
        Btn(p, "BackButton", "Back", gm.OnBack);

        // Select stage: a button for each story level, its stars on its Panel
        p = Panel(canvas, "SelectStagePanel").transform;
        Text(p, "CurrentDifficulty");
        // One button for each story level from 1 up to, but not including, NON_STORYMODE_LEVEL,
        // named LEVEL_BUTTON plus the level number.
        for (int level = 1; level < LevelManager.NON_STORYMODE_LEVEL; level++)
        {
            // The for loop shares one level variable across iterations, so each lambda captures
            // its own copy; otherwise every button would send the value left after the loop.
            int chosen = level;
            Button b = Btn(p, GUIManager.LEVEL_BUTTON + level, "Intervention # " + level, () => gm.OnLevelButton(chosen));
            // The star panel starts hidden, so show prints no stars until the game turns it on.
            Transform stars = UI(b.transform, "Panel").transform;
            stars.gameObject.SetActive(false);
            Img(stars, "Star1");
            Img(stars, "Star2");
            Img(stars, "Star3");
        }
        Btn(p, "BackButton", "Back", gm.OnBack, true);

        BuildCustomGamePanel(canvas, gm);

        // Options: the dropdowns are filled by GUIManager.Initialise
        p = Panel(canvas, "OptionsPanel").transform;
        Text(p, "Title", "Options");
        Ddl(p, "DropdownRes");
        Ddl(p, "DropdownQuality");
        Tgl(p, "FullScreenToggle", "Full screen");
        Btn(p, "ApplyButton", "Apply", gm.OnOptionsApply, true);
        Btn(p, "BackButton", "Back", gm.OnBack);

        p = Panel(canvas, "CreditsPanel").transform;
        Text(p, "CreditsText", "Credits<BR>Design, code and art: the makers of the game");
        Btn(p, "BackButton", "Back", gm.OnBack, true);

        p = Panel(canvas, "PopupPanel").transform;
        Text(p, "PopupPanelText");
        Btn(p, "PopupOkButton", "OK", gm.OnPopupOk, true);

        p = Panel(canvas, "InfoPanel").transform;
        Text(p, "TextInfoHeader");
        Text(p, "TextInfoBody");
        Img(p, "ImageInfo");
        Btn(p, "InfoOkButton", "OK", gm.OnInfoOk, true);

        // Loading: its first button is the one GUIManager takes. It is active in the scene, since
        // Initialise looks its button up with GetComponentInChildren, which skips inactive objects.
        p = Panel(canvas, "LoadingPanel", true).transform;
        Btn(p, "LoadingButton", "Stand by...", gm.OnEngage, true, "LoadingButText");
        Text(p, "TextLevel");
        Text(p, "TextShips");
        Text(p, "TextPopulation");
        Text(p, "TextResupply");
        Text(p, "TextTech");
        Text(p, "TextIntel");
        // The Cog image is given a TurnCogs component.
        Img(p, "Cog").gameObject.AddComponent<TurnCogs>();

        BuildGameOverPanel(canvas, gm);

        // Interval: the conversation after a level
        p = Panel(canvas, "Interval_Panel").transform;
        // The interval panel carries a ScrollRect over its Viewport and ScrollingPanel.
        p.gameObject.AddComponent<ScrollRect>();
        Img(p, "NarrationUI_Right_Image");
        UI(UI(p, "Viewport").transform, "ScrollingPanel");
        Btn(p, "NextLevelButton", "Next", gm.OnNextLevel, true);

        // HUD narration boxes, left (Instructor) and right (Manny)
        p = UI(canvas, "NarrationUI_Panel").transform;
        // The narration panel starts inactive, and each side's character and text box are switched
        // off too.
        p.gameObject.SetActive(false);
        foreach (string side in new[] { "Left", "Right" })
        {
            Transform sideCanvas = UI(p, side + "Canvas").transform;
            Image character = Img(sideCanvas, $"NarrationUI_{side}_Image");
            // The profile and text box are white at 0.6 alpha, letting the scene show through.
            Img(character.transform, $"NarrationUI_{side}_Profile").color = new Color(1, 1, 1, 0.6f);
            Image box = Img(sideCanvas, $"NarrationUI_{side}_Text_Box", gui.boxLarge);
            box.color = new Color(1, 1, 1, 0.6f);
            Text(box.transform, $"NarrationUI_{side}_Text");
            character.gameObject.SetActive(false);
            box.gameObject.SetActive(false);
        }

        p = UI(canvas, "RightContainer").transform;
        p.gameObject.SetActive(false);
        // InputText sits in RightContainer, which starts inactive.
        Text(p, "InputText");

        BuildHUD(canvas, gm);

        Image black = Img(canvas, "BlackImage");
        black.color = Color.black;
        // Made last, BlackImage is the canvas's last child and so draws over every other panel
        // while active.
        black.gameObject.SetActive(false);
    }

    static void BuildCustomGamePanel(Transform canvas, GameManager gm)
    {
        Transform p = Panel(canvas, "CustomGamePanel").transform;
        Text(p, "Title", "Custom Game");
        // The custom settings sit inside Viewport/ScrollingPanel, while the four buttons sit on
        // the panel itself.
        Transform s = UI(UI(p, "Viewport").transform, "ScrollingPanel").transform;
        // Dropdown orders follow GUICustom: PlanetType's order, its four noise types, FractalType's
        // order, and the formations LightSpread, Spread and the default.
        Ddl(s, "ddlPlanetType", System.Enum.GetNames(typeof(PlanetType)));
        Sld(s, "SeedSlider", 0, 1000, true, 0);
        Sld(s, "planetRadiusSlider", 5, 15, false, 10);
        Sld(s, "cloudConcentrationSlider", 0, 1, false, 0.5f);
        Sld(s, "cloudStormSpinStrengthSlider", 0, 2, false, 1);
        Sld(s, "craterCoverageSlider", 0, 1, false, 0);
        Ddl(s, "ddlNoiseType", "ValueFractal", "PerlinFractal", "SimplexFractal", "CubicFractal");
        // Same rule: options follow FractalType's declaration order.
        Ddl(s, "ddlfractalType", System.Enum.GetNames(typeof(FastNoise.FractalType)));
        Sld(s, "frequencySlider", 0.001f, 0.05f, false, 0.01f);
        Sld(s, "octavesSlider", 1, 9, true, 5);
        Sld(s, "lacunaritySlider", 1, 4, false, 2);
        Sld(s, "gainSlider", 0.1f, 1, false, 0.5f);
        Tgl(s, "chkshowMoon", "Moon");
        Tgl(s, "chkshowAsteroids", "Asteroids");
        Ddl(s, "ddlSunName", Level.SUN_RED, Level.SUN_YELLOW, Level.SUN_WHITE);
        Sld(s, "sunDistanceSlider", 50, 300, false, 150);
        Ddl(s, "ddlInitialSong");
        // InputIntel is a bare UI object given a TMP_InputField, with no text children.
        UI(s, "InputIntel").AddComponent<TMP_InputField>();
        // The third option is the default formation.
        Ddl(s, "ddlFormation", "LightSpread", "Spread", "None (Screensaver Mode)");
        Sld(s, "gTShieldLayersSlider", 1, 5, true, 3);
        Sld(s, "initialShipCountSlider", 1, 12, true, 3);
        Sld(s, "maxAttackingShipsSlider", 1, 8, true, 1);
        Sld(s, "encroachingShipsSlider", 0, 8, true, 0);
        Sld(s, "shipAmmoSlider", 1, 12, true, 3);
        Sld(s, "shipSalvoNumSlider", 1, 5, true, 1);
        Sld(s, "shipSalvoDelaySlider", 0.1f, 3, false, 1);
        Sld(s, "shipsFireDelayTimeSlider", 0.5f, 10, false, 4);
        Sld(s, "shipResupplyRunsSlider", 0, 5, true, 0);
        Tgl(s, "chkAllowEscapePods", "Escape pods");
        Tgl(s, "chkManualTargetting", "Manual targetting");
        Tgl(s, "chkshipsExpelGTs", "Ships expel ground targets");
        Tgl(s, "chkshipDefenceOn", "Ship defence");
        Tgl(s, "chkbombReRouteOn", "Bombs re-route");
        Tgl(s, "chkdodgybombsOn", "Dodging bombs");
        Tgl(s, "chkshipKamikazee", "Kamikaze ships");
        Tgl(s, "chkpUP_Overdrive", "Overdrive");
        Tgl(s, "chkpUP_EMP", "EMP");
        Tgl(s, "chkpUP_Extender", "Target Extender");
        Tgl(s, "chkpUP_Disruptor", "Disruptor");
        Tgl(s, "chkpUP_Hack", "Ship Hack");
        Tgl(s, "chkpUP_Automatic", "Automation");
        Btn(p, "PlayButton", "Play", gm.OnCustomPlay, true);
        Btn(p, "SaveButton", "Save", gm.OnCustomSave);
        Btn(p, "ResetButton", "Reset", gm.OnCustomReset);
        Btn(p, "BackButton", "Back", gm.OnBack);
    }

    static void BuildGameOverPanel(Transform canvas, GameManager gm)
    {
        Transform p = Panel(canvas, "GameOverPanel").transform;
        Text(p, "GOTextMessage");
        Text(p, "GOTextRemark");
        Transform stats = UI(p, "StatsPanel").transform;
        // The eight statistic texts sit in a StatsPanel child.
        foreach (string name in new[] { "GOTextPopulation", "GOTextMissiles", "GOTextBombs", "GOTextCities", "GOTextTech", "GOTextSilos", "GOTextShips", "GOTextPods" })
        {
            Text(stats, name);
        }
        // Each star has a "_none" image beside it in the same panel.
        foreach (string name in new[] { "Star1", "Star2", "Star3", "Star1_none", "Star2_none", "Star3_none" })
        {
            Img(stats, name);
        }
        Transform lost = UI(p, "LostPanel").transform;
        Text(lost, "GOTextGTs");
        Text(lost, "GOTextRemainingShips");
        Text(lost, "GOTextResupplies");
        Btn(p, "GameWonNextButton", "Next", gm.OnGameWonNext, true);
        Btn(p, "RetryButton", "Retry", gm.OnRetry, true, "ButtonText");
        Btn(p, "MainMenuButton", "Main Menu", gm.OnMainMenu, true);
    }

    /// <summary>
    /// The HUD: the left panel (the in-game menu with a button for each ground target and ship)
    /// and the right panel (energy, power-ups, planet-side countdowns, target extender).
    /// </summary>
    static void BuildHUD(Transform canvas, GameManager gm)
    {
        Transform left = Panel(canvas, "LeftHUDPanel").transform;
        Transform leftCanvas = UI(left, "Canvas").transform;
        // Four empty containers, one for each kind of HUD button: city, silo, tech and baddy.
        foreach (string name in new[] { "PanelCity", "PanelSilo", "PanelTech", "PanelBaddy" })
        {
            UI(leftCanvas, name);
        }
        Btn(left, "HUDMainMenuButton", "Main Menu", gm.OnMainMenu, true);

        Transform right = Panel(canvas, "RightHUDPanel").transform;
        Transform rightCanvas = UI(right, "Canvas").transform;
        Img(rightCanvas, "PanelEnergy");
        Transform pups = UI(rightCanvas, "PUPPanel").transform;
        (string panel, string button, string pup)[] pupPanels =
        {
            ("PanelOverdrive", "ButOverdrive", PowerUpManager.PUP_Overdrive),
            ("PanelEMP", "ButEMP", PowerUpManager.PUP_EMP),
            ("PanelFFDisruptor", "ButFFDisruptor", PowerUpManager.PUP_Disruptor),
            ("PanelHack", "ButHack", PowerUpManager.PUP_Hack),
            ("PanelAutomatic", "ButAutomatic", PowerUpManager.PUP_Automatic),
        };
        // Each power-up gets an image panel with one button labelled with its power-up name.
        foreach (var pup in pupPanels)
        {
            Transform panel = Img(pups, pup.panel).transform;
            string pupName = pup.pup;
            // The button hands the power-up's name to OnPUPButton.
            Btn(panel, pup.button, pupName, () => gm.OnPUPButton(pupName));
            // Only the Disruptor and Hack panels get a child text called "Text".
            if (pup.panel == "PanelFFDisruptor" || pup.panel == "PanelHack")
            {
                Text(panel, "Text");
            }
        }
        // The Manny and Instructor icons each get a child text called "Text".
        Text(Img(rightCanvas, "IconManny", gm.guiManager.SpriteManny).transform, "Text");
        Text(Img(rightCanvas, "IconInstructor", gm.guiManager.SpriteInstructor).transform, "Text");
        Button extend = Btn(right, "ExtendButton", "Target Extender", gm.OnExtendButton);
        // ExtendPanel starts with the iconExtender sprite and sits inside the extend button.
        Img(extend.transform, "ExtendPanel", gm.guiManager.iconExtender);
    }

    static void BuildGUISprites(GUIManager gui)
    {
        gui.SpriteManny = Spr("Manny");
        gui.SpriteInstructor = Spr("Instructor");
        gui.SpriteAI = Spr("AI");
        // The two boxes get explicit sizes, 400 by 160 and 400 by 80; the other sprites use Spr's
        // defaults.
        gui.boxLarge = Spr("BoxLarge", 400, 160);
        gui.boxSmall = Spr("BoxSmall", 400, 80);
        gui.iconExtender = Spr("IconExtender");
        gui.iconExtended = Spr("IconExtended");
        gui.iconUnExtended = Spr("IconUnExtended");
        gui.PUPIconCancel = Spr("PUPIconCancel");
        gui.PUPIconOverdrive = Spr("PUPIconOverdrive");
        gui.PUPIconEMP = Spr("PUPIconEMP");
        gui.PUPIconDisruptor = Spr("PUPIconDisruptor");
        gui.PUPIconHack = Spr("PUPIconHack");
        gui.PUPIconAutomatic = Spr("PUPIconAutomatic");
        gui.IconCity = Spr("IconCity");
        gui.IconSilo = Spr("IconSilo");
        gui.IconTech = Spr("IconTech");
    }

    /// <summary>
    /// HUD buttons: a shield circle (Image) with its "button" child, ships with an "Ammo" bar too;
    /// and the interval panel's text box (ImageArea with NarrationText).
    /// </summary>
    static void BuildHUDPrefabs(GUIManager gui)
    {
        // Each icon's root holds an Image, and its "button" child holds an Image and a Button;
        // show prints such a button by its parent's name, since it has no label.
        GameObject HUDIcon(string name, bool ammo)
        {
            GameObject icon = UIPrefab(name, typeof(Image));
            UI(icon.transform, "button", typeof(Image), typeof(Button));
            if (ammo)
            {
                UI(icon.transform, "Ammo", typeof(Image));
            }
            return icon;
        }
        gui.CityPrefab = HUDIcon("CityIcon", false);
        gui.SiloPrefab = HUDIcon("SiloIcon", false);
        gui.TechPrefab = HUDIcon("TechIcon", false);
        // Only the baddy icon gets an Ammo bar.
        gui.BaddyPrefab = HUDIcon("BaddyIcon", true);
        gui.AsteroidPrefab = HUDIcon("AsteroidIcon", false);

        gui.UITextPrefab = UIPrefab("UIText");
        // The UIText prefab holds an ImageArea image with a NarrationText text inside it.
        Text(UI(gui.UITextPrefab.transform, "ImageArea", typeof(Image)).transform, "NarrationText");
    }
}
