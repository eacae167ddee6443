/*
 * Boots the game scene through TestScene.Boot and drives GameManager's menu handlers directly,
 * checking the menus, saved progress, the custom level and loading a level up to Engage. Each test
 * takes a fresh data path, and several boot twice on the same path to check what a restart reads
 * back from PlayerPrefs and saved files. Frames advance through EngineHost.RunFrame, input goes in
 * through Rewired.ReInput.Press, and UI state is read from panels found by path under the menu
 * canvas.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The start (GameManager and the menus) and loading a level to Engage, booted from scene 0 through
/// player/'s scene registration.
/// </summary>
public class StartTests
{
    /// <summary>
    /// Transform.Find takes a child name or a slash-separated path and returns null when nothing
    /// matches, so a wrong path shows up later as a null reference rather than a failed assert.
    /// </summary>
    static Transform Panel(GameManager gm, string name)
    {
        return gm.MenuCanvas.transform.Find(name);
    }

    /// <summary>
    /// Runs frames until the planet is whole and the loading button reads Engage. The texture jobs
    /// run on threads, so the frames leave them time.
    /// </summary>
    static void RunUntilLoaded(GameManager gm)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // The loop stops once the loading panel shows a finished load, or after 600 seconds of
        // wall-clock time; the assert below tells a timeout apart from a real load.
        while (!(gm.guiManager.IsLoadingPanelShowing() && gm.guiManager.IsLoaded()) && clock.Elapsed.TotalSeconds < 600)
        {
            EngineHost.RunFrame(0.25f);
            // RunFrame moves game time 0.25 seconds per call, and the sleep gives the texture
            // threads real time to finish between frames.
            Thread.Sleep(20);
        }
        Assert.True(gm.guiManager.IsLoaded(), "the level did not load");
    }

    [Fact]
    public void Boot_FromSplash_ShowsMainMenu()
    {
        string dataPath = TestScene.NewDataPath();
        TestScene.Boot(dataPath);
        // Saved progress that can't be read counts as none
        PlayerPrefs.SetString("CompletedLevels", "not progress");
        PlayerPrefs.SetString(PlayerProgress.TypeRemarkedRemarks, "not remarks");
        // Saving flushes the bad values to storage before the second boot reads them.
        PlayerPrefs.Save();
        // Booting again on the same data path starts from what the first boot and the lines above
        // left behind.
        GameManager gm = TestScene.Boot(dataPath);

        Assert.NotNull(gm.GameStateManager);
        Assert.Equal(Game_State.StartMenus, gm.GameStateManager.GameState);
        Transform mainMenu = Panel(gm, "MainMenuPanel");
        Assert.True(mainMenu.gameObject.activeSelf);
        // A new player has not started, so Continue is left out
        Assert.False(mainMenu.Find("ContinueButton").gameObject.activeSelf);
        Assert.False(gm.guiManager.IsLoadingPanelShowing());
    }

    [Fact]
    public void NewGame_AfterAWin_StartsAfresh()
    {
        string dataPath = TestScene.NewDataPath();
        TestScene.Boot(dataPath);
        // The tutorial and level 1 won, as the end of a level stores them
        PlayerProgress progress = new PlayerProgress();
        // Each level is first started and then completed using the record fetched for it, which
        // leaves both marked as won.
        foreach (int level in new[] { LevelManager.TUTORIAL_LEVEL, 1 })
        {
            progress.LevelStarted(level, DateTime.Now);
            progress.LevelCompleted(progress.GetExistingCompletedLevel(level), DateTime.Now);
        }
        GameManager gm = TestScene.Boot(dataPath);
        Assert.True(Panel(gm, "MainMenuPanel").Find("ContinueButton").gameObject.activeSelf);
        gm.OnSelectStage();
        // With the tutorial and level 1 won, stage select puts focus on the next level's button.
        Assert.Equal("LevelButton_2", EventSystem.current.currentSelectedGameObject.name);
        gm.OnBack();
        // Opening New Game shows the tutorial as done
        Toggle tutorial = Panel(gm, "NewGamePanel").Find("TutorialToggle").GetComponent<Toggle>();
        // The toggle is set on first, so the assert after OnNewGame shows the handler turned it
        // off rather than finding it already off.
        tutorial.isOn = true;
        gm.OnNewGame();
        Assert.False(tutorial.isOn);

        // Starting a new game is expected to drop the stored wins, which the reboot below checks.
        gm.OnNewGameStart();

        gm = TestScene.Boot(dataPath);
        Assert.False(Panel(gm, "MainMenuPanel").Find("ContinueButton").gameObject.activeSelf);
        gm.OnSelectStage();
        // Level 1's star panel is hidden again and level 2's button can't be pressed, so no win
        // survived.
        Assert.False(Panel(gm, "SelectStagePanel").Find("LevelButton_1/Panel").gameObject.activeSelf);
        Assert.False(Panel(gm, "SelectStagePanel").Find("LevelButton_2").GetComponent<Button>().interactable);
    }

    [Fact]
    public void CustomLevel_ChangedAndSaved_IsReadBackAfterRestart()
    {
        string dataPath = TestScene.NewDataPath();
        GameManager gm = TestScene.Boot(dataPath);
        gm.OnCustomGame();
        Slider radius = Panel(gm, "CustomGamePanel").Find("Viewport/ScrollingPanel/planetRadiusSlider").GetComponent<Slider>();
        Slider ships = Panel(gm, "CustomGamePanel").Find("Viewport/ScrollingPanel/initialShipCountSlider").GetComponent<Slider>();
        // Each slider gets a value different from its current one: the radius moves to whichever
        // end it is not already at, and the ship count goes to its minimum unless it is already
        // there, e.g. a minimum of 1 with value 1 gives 2.
        float newRadius = radius.value == radius.maxValue ? radius.minValue : radius.maxValue;
        float newShips = ships.value == ships.minValue ? ships.minValue + 1 : ships.minValue;
        radius.value = newRadius;
        ships.value = newShips;
        gm.OnCustomSave();

        gm = TestScene.Boot(dataPath);
        gm.OnCustomGame();
        radius = Panel(gm, "CustomGamePanel").Find("Viewport/ScrollingPanel/planetRadiusSlider").GetComponent<Slider>();
        ships = Panel(gm, "CustomGamePanel").Find("Viewport/ScrollingPanel/initialShipCountSlider").GetComponent<Slider>();
        Assert.Equal(newRadius, radius.value);
        Assert.Equal(newShips, ships.value);
        // The ship count is stored as an int in the custom level's Medium state.
        Assert.Equal((int)newShips, gm.levelManager.GetCustomLevel().StateMedium.initialShipCount);

        // Play without Save plays what the panel shows, with none of the power-ups a new player has
        // not unlocked
        ships.value = newShips + 1;
        gm.OnCustomPlay();
        Assert.Equal((int)newShips + 1, gm.Ships.Count);
        LevelState played = gm.levelManager.GetCustomLevel().StateMedium;
        Assert.True(played.PUP_Locked_Overdrive && played.PUP_Locked_EMP && played.PUP_Locked_Extender
            && played.PUP_Locked_Disruptor && played.PUP_Locked_Hack && played.PUP_Locked_Automatic);
    }

    [Fact]
    public void Level1_LoadsToEngage_WithTargetsPopulationAndShips()
    {
        GameManager gm = TestScene.Boot(TestScene.NewDataPath());
        gm.OnNewGame();
        // Hard is chosen here so that the state read later with Game_Difficulty.Hard is the one
        // that was played.
        Panel(gm, "NewGamePanel").Find("DifficultySlider").GetComponent<Slider>().value = (int)Game_Difficulty.Hard;
        Panel(gm, "NewGamePanel").Find("TutorialToggle").GetComponent<Toggle>().isOn = false;
        gm.OnNewGameStart();
        // Level 1 opens with its cutscene, which Cancel skips
        Assert.Equal(Game_State.CutScene, gm.GameStateManager.GameState);
        // The pressed input is only read during a frame, so one frame follows before the state
        // check.
        Rewired.ReInput.Press(StaticLogic.INPUT_Cancel);
        EngineHost.RunFrame(0.1f);
        Assert.Equal(Game_State.Loading, gm.GameStateManager.GameState);

        RunUntilLoaded(gm);

        // The state stays Loading after the load completes, since nothing has pressed Engage yet.
        Assert.Equal(Game_State.Loading, gm.GameStateManager.GameState);
        Level level = gm.levelManager.GetLevel(1);
        LevelState state = level.GetLevelState(Game_Difficulty.Hard);
        // The formation is looked up by the level's formation value, giving the expected silo,
        // city and tech counts.
        GTFormation formation = new GTFormations().FindFormation(level.Formation);

        // Ground targets on the surface, one for each place of the formation
        Assert.Equal(formation.SiloCount(), gm.GroundTargets.Count(g => g.IsSilo()));
        Assert.Equal(formation.CityCount(), gm.GroundTargets.Count(g => g.IsCity));
        Assert.Equal(formation.TechCount(), gm.GroundTargets.Count(g => g.IsTech));
        foreach (GroundTarget gt in gm.GroundTargets)
        {
            // A distance from the origin equal to the planet radius, to three decimal places,
            // places each silo on the surface of a planet centred at the origin.
            Assert.Equal(level.PlanetRadius, gt.SiloClone.transform.position.magnitude, 3);
            Assert.Equal(state.GTShieldLayers, gt.GetCurrentShieldLayers());
        }

        // Population counted and shown
        Assert.True(gm.GroundTargets.Where(g => g.IsCity).All(g => g.StartingPopulation > 0));
        double population = gm.GroundTargets.Sum(g => g.StartingPopulation);
        Transform loading = Panel(gm, "LoadingPanel");
        Assert.Equal("Population : " + population, loading.Find("TextPopulation").GetComponent<TextMeshProUGUI>().text);

        // Ships on their orbit, kept apart
        Assert.Equal(state.initialShipCount, gm.Ships.Count);
        foreach (Ship ship in gm.Ships)
        {
            // Every ship sits at the planet radius plus GameManager.ShipOrbitHeight from the
            // origin.
            Assert.Equal(level.PlanetRadius + GameManager.ShipOrbitHeight, ship.Trackable.Location().magnitude, 3);
            // Each ship is checked against every other ship, with itself left out of the list,
            // using the same minimum angle the game uses.
            Assert.True(StaticLogic.CheckSafeShipLocation(ship.Trackable.UnitLocation(), gm.Ships.Where(s => s != ship).ToList(), GameManager.MinShipAngle));
        }
        Assert.Equal("Engage", loading.Find("LoadingButton/LoadingButText").GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void Planet_AfterAnotherLevel_StartsFromTheSceneGradients()
    {
        GameManager gm = TestScene.Boot(TestScene.NewDataPath());
        PlanetGenerator generator = gm.planetGenerator;
        // The keys are read before any level has been played, to compare with after two levels.
        GradientColorKey[] earth = generator.SurfaceColoringEarth.colorKeys;
        GradientAlphaKey[] clouds = generator.CloudColoring.alphaKeys;
        Transform custom = Panel(gm, "CustomGamePanel").Find("Viewport/ScrollingPanel");

        // A watery planet with few clouds, then one that keeps the scene's gradients as they are
        foreach ((int planetType, float cloudConcentration) in new[] { ((int)PlanetType.Watery, 0.2f), ((int)PlanetType.EarthLike, 0.5f) })
        {
            gm.OnCustomGame();
            custom.Find("ddlPlanetType").GetComponent<TMP_Dropdown>().value = planetType;
            custom.Find("cloudConcentrationSlider").GetComponent<Slider>().value = cloudConcentration;
            gm.OnCustomPlay();
            RunUntilLoaded(gm);
            // Engage and then a return to the main menu close each level before the next one, or
            // the final check, starts.
            gm.OnEngage();
            gm.OnMainMenu();
        }

        // Assert.Equal on arrays compares them element by element, so every key must match.
        Assert.Equal(earth, generator.SurfaceColoringEarth.colorKeys);
        Assert.Equal(clouds, generator.CloudColoring.alphaKeys);
    }

    [Fact]
    public void LevelFailingValidate_ShowsPopup()
    {
        GameManager gm = TestScene.Boot(TestScene.NewDataPath());
        // Level 2's Easy state gets an ammo count below zero, which the level button is expected
        // to refuse with a popup instead of loading.
        gm.levelManager.GetLevel(2).StateEasy.ShipAmmo = -1;

        gm.OnLevelButton(2);

        Assert.True(gm.guiManager.IsPopUp());
        Assert.Contains("Level 2", Panel(gm, "PopupPanel").Find("PopupPanelText").GetComponent<TextMeshProUGUI>().text);
        Assert.True(Panel(gm, "MainMenuPanel").gameObject.activeSelf);
        Assert.False(gm.guiManager.IsLoadingPanelShowing());
    }

    [Fact]
    public void Engage_ShowsHUDWithUnlockedPowerUps()
    {
        GameManager gm = TestScene.Boot(TestScene.NewDataPath());
        // With the tutorial toggle on (a new player's default), New Game plays the tutorial, which
        // unlocks Overdrive only
        gm.OnNewGame();
        gm.OnNewGameStart();
        RunUntilLoaded(gm);

        gm.OnEngage();
        // One frame after Engage lets the HUD and the info panel update before they are checked.
        EngineHost.RunFrame(0.1f);

        Assert.Equal(Game_State.Playing, gm.GameStateManager.GameState);
        Assert.False(gm.guiManager.IsLoadingPanelShowing());
        Transform rightHUD = Panel(gm, "RightHUDPanel");
        Transform pups = rightHUD.Find("Canvas/PUPPanel");
        Assert.True(rightHUD.gameObject.activeSelf);
        Assert.True(pups.Find("PanelOverdrive").gameObject.activeSelf);
        Assert.False(pups.Find("PanelEMP").gameObject.activeSelf);
        Assert.False(pups.Find("PanelFFDisruptor").gameObject.activeSelf);
        Assert.False(pups.Find("PanelHack").gameObject.activeSelf);
        Assert.False(pups.Find("PanelAutomatic").gameObject.activeSelf);
        // The Extend button stays hidden because the Extender power-up is still locked.
        Assert.False(rightHUD.Find("ExtendButton").gameObject.activeSelf);
        // A HUD button for each ground target and ship
        Transform hud = Panel(gm, "LeftHUDPanel").Find("Canvas");
        // The city, silo and tech panels together hold exactly one button per ground target.
        Assert.Equal(gm.GroundTargets.Count, hud.Find("PanelCity").childCount + hud.Find("PanelSilo").childCount + hud.Find("PanelTech").childCount);
        Assert.Equal(gm.Ships.Count, hud.Find("PanelBaddy").childCount);
        // The unlocked power-up is explained
        Assert.True(gm.guiManager.IsInfoShowing());
        Assert.Equal("Overdrive", Panel(gm, "InfoPanel").Find("TextInfoHeader").GetComponent<TextMeshProUGUI>().text);
    }
}
