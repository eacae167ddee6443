using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;

/// <summary>
/// The global state of the game. It sits on the preload scene's root beside DDOL, so it lives for
/// the whole run. It loads the levels, creates the game's managers, answers the menu buttons and
/// loads and runs the chosen level.
///
/// What the scene hands it (inspector fields):
///   MenuCanvas        the menu canvas that GUIManager.Initialise searches by name
///   guiManager, levelManager, planetGenerator, planetManager, panelManager, audioManager
///                     the scene's managers
///   Moon              the moon object (its transform is the lofi planet of BeginGeneratingPlanet)
///   SunLight          the directional sun light (SetSunPosition, GenerateAsteroidClusters)
///   AsteroidPrefabs   at least five asteroid prefabs for the background clusters
///   SiloPrefab, CityPrefab, TechPrefab   the ground target prefabs (ForceField, AudioSource,
///                     SphereCollider, children BaseFlat and IconGO)
///   ShipPrefab, ShipSplinePrefab         a ship (SplineController, AudioSource, first child with
///                     ForceField) and its spline (CurvySpline)
///   BombPrefab, MissilePrefab, ProjectileSplinePrefab, LeadingTargetPrefab, EscapePodPrefab,
///   ExplosionPrefab, PUPEffectPrefab     for play (projectiles, pods, blasts, power-up effect)
///   MainCamera, PlanetCamRotaterParent, TargetRotaterParent, TargetQuad   the camera rig
///
/// Button handlers (each wired to its button's OnClick as a scene's button event is):
///   main menu:     OnNewGame, OnContinue, OnSelectStage, OnCustomGame, OnOptions, OnCredits, OnQuit
///   new game:      OnNewGameStart (the panel's start button), OnBack
///   select stage:  OnLevelButton(N) on each LevelButton_N, OnBack
///   custom game:   OnCustomReset, OnCustomSave, OnCustomPlay, OnBack
///   options:       OnOptionsApply, OnBack
///   credits:       OnBack
///   popup panel:   OnPopupOk;  info panel: OnInfoOk
///   loading panel: OnEngage
///   game over:     OnGameWonNext, OnRetry, OnMainMenu;  interval panel: OnNextLevel
///   HUD:           OnPUPButton(name) on each power-up button, OnExtendButton on the extend button,
///                  OnMainMenu on the HUD menu's main menu button
/// </summary>
public partial class GameManager : MonoBehaviour
{
    public Canvas MenuCanvas;
    public GUIManager guiManager;
    public LevelManager levelManager;
    public PlanetGenerator planetGenerator;
    public PlanetManager planetManager;
    public PanelManager panelManager;
    public AudioManager audioManager;

    public GameObject Moon;
    public GameObject SunLight;
    public List<GameObject> AsteroidPrefabs;

    // Ground targets
    public GameObject SiloPrefab;
    public GameObject CityPrefab;
    public GameObject TechPrefab;

    // Ships and what they fire
    public GameObject ShipPrefab;
    public GameObject ShipSplinePrefab;
    public GameObject BombPrefab;
    public GameObject MissilePrefab;
    public GameObject ProjectileSplinePrefab;
    public GameObject LeadingTargetPrefab;
    public GameObject EscapePodPrefab;
    public GameObject ExplosionPrefab;
    public GameObject PUPEffectPrefab;

    // Camera rig
    public Camera MainCamera;
    public GameObject PlanetCamRotaterParent;
    public GameObject TargetRotaterParent;
    public GameObject TargetQuad;

    public GameStateManager GameStateManager { get; private set; }

    // The level's ground targets and ships
    public List<GroundTarget> GroundTargets { get; private set; } = new List<GroundTarget>();
    public List<Ship> Ships { get; private set; } = new List<Ship>();

    // Conversation codes (Narrations.json): each level's opening conversation is LVL<level> (lines
    // LVL01_01, LVL01_02 ...), the tutorial's lines start with TUT_.
    public const string CONVERSATION_LevelStart = "LVL{0:00}";
    public const string CONVERSATION_Tutorial = "TUT_";

    // Ships circle this high above the surface; ships and spread ground targets keep these angles
    // (degrees) apart.
    public const float ShipOrbitHeight = 4f;
    public const float MinShipAngle = 20f;
    public const float MinGTAngle = 12f;
    private const int ShipShieldLayers = 3;
    private const int MaxPlacementTries = 500;

    // The game's managers
    private PlayerProgress playerProgress;
    private NarrationManager narrationManager;
    private PowerUpManager powerUpManager;
    private PopulationManager populationManager;
    private GTFormations gtFormations;
    private TutorialManager tutorialManager;
    private Player player;

    // The level being played
    private int currentLevelNumber;
    private Level currentLevel;
    private LevelState currentLevelState;
    private GTFormation currentFormation;
    private Queue<string> pendingInfos = new Queue<string>();

    void Start()
    {
        GameStateManager = new GameStateManager();
        player = ReInput.players.GetPlayer(0);

        levelManager.LoadLevelsFromCSV();

        playerProgress = new PlayerProgress();
        narrationManager = new NarrationManager();
        powerUpManager = new PowerUpManager();
        populationManager = new PopulationManager();
        gtFormations = new GTFormations();
        tutorialManager = new TutorialManager();

        // src/ raises these without a null check, so they are subscribed before anything can raise them
        GUIManager.OnHUDGTEvent += OnHUDGTEvent;
        GUIManager.OnHUDShipEvent += OnHUDShipEvent;
        PlanetGenerator.OnPlanetGenerated += OnPlanetGenerated;
        PlanetGenerator.OnFullPlanetGenerated += OnFullPlanetGenerated;
        PowerUpManager.OnEnergyChanged += OnEnergyChanged;
        PowerUpManager.OnShieldsDisruptionComplete += OnShieldsDisruptionComplete;
        PowerUpManager.OnHackComplete += OnHackComplete;
        PowerUpManager.OnSelectedChanged += OnSelectedChanged;
        PowerUpManager.OnNotifyCharged += OnNotifyCharged;

        // Initialise finds the panels, so it comes before the custom songs and the tutorial toggle
        guiManager.Initialise(MenuCanvas, playerProgress.HasStarted());
        // The scene keeps the loading panel active for Initialise to find its button; the main menu shows alone
        guiManager.ShowLoadingPanel(false);
        guiManager.InitCustomGameSongs(audioManager.GetInGameSongNames());
        guiManager.RefreshTutorialToggle(playerProgress.HasCompleted(LevelManager.TUTORIAL_LEVEL));
    }

    void OnDestroy()
    {
        GUIManager.OnHUDGTEvent -= OnHUDGTEvent;
        GUIManager.OnHUDShipEvent -= OnHUDShipEvent;
        PlanetGenerator.OnPlanetGenerated -= OnPlanetGenerated;
        PlanetGenerator.OnFullPlanetGenerated -= OnFullPlanetGenerated;
        PowerUpManager.OnEnergyChanged -= OnEnergyChanged;
        PowerUpManager.OnShieldsDisruptionComplete -= OnShieldsDisruptionComplete;
        PowerUpManager.OnHackComplete -= OnHackComplete;
        PowerUpManager.OnSelectedChanged -= OnSelectedChanged;
        PowerUpManager.OnNotifyCharged -= OnNotifyCharged;
    }

    void Update()
    {
        if (guiManager.IsFading())
        {
            guiManager.DoFading();
        }

        if (GameStateManager.GameState == Game_State.CutScene)
        {
            // The cutscene runs until its last panel is hidden, or Cancel skips it, then the level loads
            if (player.GetButtonDown(StaticLogic.INPUT_Cancel))
            {
                panelManager.SetCompleted();
            }
            if (panelManager.Progress(Time.deltaTime))
            {
                panelManager.ResetPanels();
                LoadLevel();
            }
        }
        UpdatePlay();
    }

    #region Menus ==========================================================
    public void OnNewGame()
    {
        guiManager.ShowMainMenuPanel(false);
        guiManager.ShowNewGamePanel(true);
        guiManager.RefreshTutorialToggle(playerProgress.HasCompleted(LevelManager.TUTORIAL_LEVEL));
    }

    public void OnNewGameStart()
    {
        // A new game starts afresh; the chosen difficulty is stored with the cleared progress
        playerProgress.ClearProgress();
        playerProgress.GameDifficulty = (Game_Difficulty)guiManager.GetDifficulty();
        playerProgress.StoreProgress();

        // The tutorial is level 0, the story starts at level 1
        StartLevel(guiManager.GetIsTutorial() ? LevelManager.TUTORIAL_LEVEL : 1);
    }

    public void OnContinue()
    {
        // The level after the last one won; after the last story level it stays on that one
        int level = Math.Min(playerProgress.GetLastCompletedNonCustomLevel() + 1, LevelManager.NON_STORYMODE_LEVEL - 1);
        StartLevel(level);
    }

    public void OnSelectStage()
    {
        guiManager.ShowMainMenuPanel(false);
        // The panel shows first, so the highest open level, which the refresh selects, keeps the focus
        guiManager.ShowSelectStagePanel(true);
        guiManager.RefreshLevelButtons(playerProgress.GameDifficulty, playerProgress.GetCompletedLevels());
    }

    public void OnLevelButton(int level)
    {
        StartLevel(level);
    }

    public void OnCustomGame()
    {
        guiManager.ShowMainMenuPanel(false);
        RefreshCustomValues(levelManager.GetCustomLevelValues());
        guiManager.ShowRandomGamePanel(true);
    }

    public void OnCustomReset()
    {
        RefreshCustomValues(levelManager.GetLevelValuesFromDefaults(LevelManager.NON_STORYMODE_LEVEL));
    }

    public void OnCustomSave()
    {
        levelManager.SaveCustomLevelValues(guiManager.GetCustomValuesFromUI());
    }

    public void OnCustomPlay()
    {
        // The level plays what the panel shows, stored as Save does
        levelManager.SaveCustomLevelValues(guiManager.GetCustomValuesFromUI());
        StartLevel(LevelManager.NON_STORYMODE_LEVEL);
    }

    /// <summary>
    /// A power-up can be allowed in the custom game once it is unlocked in a story level the player
    /// has completed.
    /// </summary>
    private void RefreshCustomValues(LevelParse customValues)
    {
        bool allowOverdrive = false, allowEMP = false, allowExtender = false;
        bool allowDisruptor = false, allowHack = false, allowAutomatic = false;
        foreach (LevelCompletion completed in playerProgress.GetCompletedLevels())
        {
            if (completed.Level == LevelManager.NON_STORYMODE_LEVEL)
            {
                continue;
            }
            LevelState state = levelManager.GetLevel(completed.Level).GetLevelState(playerProgress.GameDifficulty);
            allowOverdrive |= !state.PUP_Locked_Overdrive;
            allowEMP |= !state.PUP_Locked_EMP;
            allowExtender |= !state.PUP_Locked_Extender;
            allowDisruptor |= !state.PUP_Locked_Disruptor;
            allowHack |= !state.PUP_Locked_Hack;
            allowAutomatic |= !state.PUP_Locked_Automatic;
        }
        guiManager.RefreshCustomValuesOnUI(customValues, allowOverdrive, allowEMP, allowExtender, allowDisruptor, allowHack, allowAutomatic);
    }

    public void OnOptions()
    {
        GameStateManager.GameState = Game_State.OptionsMenu;
        guiManager.ShowMainMenuPanel(false);
        guiManager.ShowOptionsPanel(true);
    }

    public void OnOptionsApply()
    {
        Transform optionsPanel = MenuCanvas.transform.Find("OptionsPanel");
        int resolutionIndex = optionsPanel.Find("DropdownRes").GetComponent<TMP_Dropdown>().value;
        int qualityIndex = optionsPanel.Find("DropdownQuality").GetComponent<TMP_Dropdown>().value;
        bool fullScreen = optionsPanel.Find("FullScreenToggle").GetComponent<Toggle>().isOn;

        // The resolution dropdown lists Screen.resolutions in order, the quality one QualitySettings.names
        Resolution resolution = Screen.resolutions[resolutionIndex];
        Screen.SetResolution(resolution.width, resolution.height, fullScreen);
        QualitySettings.SetQualityLevel(qualityIndex);
    }

    public void OnCredits()
    {
        guiManager.ShowMainMenuPanel(false);
        guiManager.ShowCreditsPanel(true);
    }

    public void OnBack()
    {
        ShowMainMenu();
    }

    public void OnQuit()
    {
        Application.Quit();
    }

    public void OnPopupOk()
    {
        guiManager.ShowPopupPanel(false);
        ShowMainMenu();
    }

    public void OnInfoOk()
    {
        guiManager.ShowInfoPanel(false);
        ShowNextInfo();
    }

    private void ShowMainMenu()
    {
        GameStateManager.GameState = Game_State.MainMenu;
        // CloseAll leaves the credits and custom game panels alone
        guiManager.CloseAll();
        guiManager.ShowCreditsPanel(false);
        guiManager.ShowRandomGamePanel(false);
        guiManager.IncludeContinueButton(playerProgress.HasStarted());
        guiManager.ShowMainMenuPanel(true);
    }
    #endregion Menus

    #region Level ==========================================================
    /// <summary>
    /// A level chosen from the menus: its state is checked, its cutscene (if any) plays, then it loads.
    /// </summary>
    private void StartLevel(int levelNumber)
    {
        currentLevelNumber = levelNumber;
        currentLevel = levelNumber == LevelManager.NON_STORYMODE_LEVEL ? levelManager.GetCustomLevel() : levelManager.GetLevel(levelNumber);
        currentLevelState = currentLevel.GetLevelState(playerProgress.GameDifficulty);

        if (!currentLevelState.Validate())
        {
            ShowLevelProblem(string.Format("{0} cannot start: its settings are incomplete.", GetLevelTitle(levelNumber)));
            return;
        }
        if (!currentLevel.CheckSunName())
        {
            ShowLevelProblem(string.Format("{0} cannot start: unknown sun \"{1}\".", GetLevelTitle(levelNumber), currentLevel.SunName));
            return;
        }

        // A new game state for each game started
        GameStateManager = new GameStateManager();
        guiManager.CloseAll();
        guiManager.ShowCreditsPanel(false);
        guiManager.ShowRandomGamePanel(false);

        if (panelManager.HasCutScene(levelNumber))
        {
            GameStateManager.GameState = Game_State.CutScene;
            panelManager.LoadCutScene(levelNumber, narrationManager, audioManager, MenuCanvas.transform);
        }
        else
        {
            LoadLevel();
        }
    }

    private void ShowLevelProblem(string message)
    {
        ShowMainMenu();
        guiManager.ShowPopupPanel(true, message);
    }

    private static string GetLevelTitle(int levelNumber)
    {
        if (levelNumber == LevelManager.TUTORIAL_LEVEL) return "The tutorial";
        if (levelNumber == LevelManager.NON_STORYMODE_LEVEL) return "The custom level";
        return string.Format("Level {0}", levelNumber);
    }

    /// <summary>
    /// Builds the planet, its ground targets and the ships; the planet's textures finish over the
    /// next frames (OnFullPlanetGenerated).
    /// </summary>
    private void LoadLevel()
    {
        GameStateManager.GameState = Game_State.Loading;
        guiManager.CloseAll();
        guiManager.SetLoading();

        Level level = currentLevel;
        Game_Difficulty difficulty = playerProgress.GameDifficulty;

        // The planet: the moon and the virtual planet have no atmosphere
        bool hasAtmosphere = level.planetType != PlanetType.Moon && level.planetType != PlanetType.Virtual;
        planetManager.Initialise(level.PlanetRadius, hasAtmosphere, level.SunName);
        planetManager.SetSunPosition(SunLight, level.SunDistance);
        if (hasAtmosphere)
        {
            planetManager.SetAtmosphereColor(PlanetGenerator.GetAtmosphereColor(level.planetType));
        }
        if (level.ShowAsteroids)
        {
            planetManager.GenerateAsteroidClusters(AsteroidPrefabs, SunLight.transform);
        }
        planetManager.SetLoaded(false);

        planetGenerator.PlanetRadius = level.PlanetRadius;
        planetGenerator.PlanetType = level.planetType;
        planetGenerator.CloudConcentration = level.CloudConcentration;
        planetGenerator.CloudStormSpinStrength = level.CloudStormSpinStrength;
        planetGenerator.CraterCoverage = level.CraterCoverage;
        LevelParse noiseValues = new LevelParse();
        level.CopyFromMediumToLevelParse(noiseValues);
        planetGenerator.SetNoiseOverrides(noiseValues);
        planetGenerator.Initialise(level.Seed, QualitySettings.GetQualityLevel(), false);
        Moon.SetActive(level.ShowMoon);
        planetGenerator.BeginGeneratingPlanet(planetManager.GetPlanetLayer(), level.ShowMoon ? Moon.transform : null);

        // Ground targets and their people
        currentFormation = gtFormations.FindFormation(level.Formation);
        GroundTargets = new List<GroundTarget>();
        // Spread formations hold counts only, their places are drawn at random
        bool randomPlaces = currentFormation.Name == GTFormations.FORMATION_Spread || currentFormation.Name == GTFormations.FORMATION_LightSpread;
        List<GroundTarget> silosAndTech = new List<GroundTarget>();
        List<GroundTarget> cities = new List<GroundTarget>();
        foreach (Vector3 position in currentFormation.positionSilos)
        {
            silosAndTech.Add(AddGroundTarget(position, randomPlaces, SiloPrefab, false, false));
        }
        foreach (Vector3 position in currentFormation.positionTech)
        {
            silosAndTech.Add(AddGroundTarget(position, randomPlaces, TechPrefab, true, false));
        }
        foreach (Vector3 position in currentFormation.positionCities)
        {
            cities.Add(AddGroundTarget(position, randomPlaces, CityPrefab, false, true));
        }
        populationManager.CalculatePopulation(level.PopType, silosAndTech, cities);
        LevelManager.SetGTPreDamage(difficulty, currentLevelNumber, GroundTargets);

        // Ships on their orbit
        Ships = new List<Ship>();
        for (int i = 0; i < currentLevelState.initialShipCount; i++)
        {
            AddShip();
        }

        guiManager.SetLoadingInfo(currentLevelNumber, populationManager.TotalPlanetPopulation, currentLevelState, currentFormation, level.Intel);
    }

    private GroundTarget AddGroundTarget(Vector3 position, bool randomPlace, GameObject prefab, bool isTech, bool isCity)
    {
        Vector3 unitPos = position.normalized;
        if (randomPlace)
        {
            for (int tries = 0; tries < MaxPlacementTries; tries++)
            {
                unitPos = UnityEngine.Random.onUnitSphere;
                if (StaticLogic.CheckSafeGroundTargetLocation(unitPos, GroundTargets, MinGTAngle))
                {
                    break;
                }
            }
        }

        GameObject clone = Instantiate(prefab, unitPos * currentLevel.PlanetRadius, Quaternion.FromToRotation(Vector3.up, unitPos));
        GroundTarget gt = new GroundTarget(unitPos, clone, currentLevelState.GTShieldLayers, isTech, isCity, guiManager.getGTIcon(isTech, isCity));
        GroundTargets.Add(gt);
        return gt;
    }

    private void AddShip()
    {
        Vector3 unitPos = UnityEngine.Random.onUnitSphere;
        for (int tries = 0; tries < MaxPlacementTries; tries++)
        {
            if (StaticLogic.CheckSafeShipLocation(unitPos, Ships, MinShipAngle))
            {
                break;
            }
            unitPos = UnityEngine.Random.onUnitSphere;
        }

        GameObject splineClone = Instantiate(ShipSplinePrefab);
        Vector3 orbitPos = unitPos * (currentLevel.PlanetRadius + ShipOrbitHeight);
        GameObject shipClone = Instantiate(ShipPrefab, orbitPos, Quaternion.LookRotation(Vector3.Cross(unitPos, Vector3.up), unitPos));
        shipClone.GetComponent<SplineController>().Spline = splineClone.GetComponent<CurvySpline>();
        Ships.Add(new Ship(splineClone, shipClone, ShipShieldLayers, currentLevelState.ShipAmmo, false));
    }

    private void OnPlanetGenerated()
    {
        if (currentLevel.ShowMoon)
        {
            planetGenerator.ApplyMoonTextures();
        }
        planetGenerator.ContinueGeneratingPlanet(planetManager.GetCloudLayer());
    }

    private void OnFullPlanetGenerated()
    {
        planetManager.SetLoaded(true);
        if (currentLevel.planetType == PlanetType.Virtual)
        {
            planetGenerator.SetPlanetEmission(PlanetGenerator.tutEmissColorStart);
        }
        // The loading button turns to Engage
        guiManager.SetLoaded();
    }

    public void OnEngage()
    {
        Game_Difficulty difficulty = playerProgress.GameDifficulty;

        guiManager.CloseAll();
        guiManager.BeginFadeInToScene();
        GameStateManager.GameState = Game_State.Playing;

        powerUpManager.ResetPUPS(PUPEffectPrefab, planetManager.GetEffectsLayer().gameObject, false, difficulty);
        powerUpManager.SetLocked(PowerUpManager.PUP_Overdrive, currentLevelState.PUP_Locked_Overdrive);
        powerUpManager.SetLocked(PowerUpManager.PUP_EMP, currentLevelState.PUP_Locked_EMP);
        powerUpManager.SetLocked(PowerUpManager.TargetExtension, currentLevelState.PUP_Locked_Extender);
        powerUpManager.SetLocked(PowerUpManager.PUP_Disruptor, currentLevelState.PUP_Locked_Disruptor);
        powerUpManager.SetLocked(PowerUpManager.PUP_Hack, currentLevelState.PUP_Locked_Hack);
        powerUpManager.SetLocked(PowerUpManager.PUP_Automatic, currentLevelState.PUP_Locked_Automatic);

        float instructorTime = currentLevel.PlanetSideInstructor ? LevelManager.GetPlanetSideCountDown(difficulty, true) : 0f;
        float mannyTime = currentLevel.PlanetSideManny ? LevelManager.GetPlanetSideCountDown(difficulty, false) : 0f;
        // InitHUD finds the power-up buttons among active objects only, so the panel shows first
        guiManager.ShowPUPMenuPanel(true);
        guiManager.InitHUD(powerUpManager, narrationManager, GroundTargets, Ships, instructorTime, mannyTime);
        // Selecting raises OnSelectedChanged, which needs the HUD built
        powerUpManager.SelectFirst();

        // The level's song (the custom game picks it from the in-game songs)
        if (audioManager.MusicCanPlay())
        {
            audioManager.PlayMusic(currentLevel.InitialSong, 0f, 0f, 1f);
        }

        playerProgress.LevelStarted(currentLevelNumber, DateTime.Now);
        narrationManager.ResetNarrations();
        narrationManager.QueueConversation(string.Format(CONVERSATION_LevelStart, currentLevelNumber), player);
        if (currentLevelNumber == LevelManager.TUTORIAL_LEVEL)
        {
            tutorialManager.Load(narrationManager.GetConversation(CONVERSATION_Tutorial));
        }

        // Each unlocked power-up is explained once
        pendingInfos.Clear();
        QueueInfo(PowerUpManager.PUP_Overdrive, GUIManager.Info_Overdrive);
        QueueInfo(PowerUpManager.PUP_EMP, GUIManager.Info_EMP);
        QueueInfo(PowerUpManager.TargetExtension, GUIManager.Info_Extender);
        QueueInfo(PowerUpManager.PUP_Disruptor, GUIManager.Info_Disruptor);
        QueueInfo(PowerUpManager.PUP_Hack, GUIManager.Info_Hack);
        QueueInfo(PowerUpManager.PUP_Automatic, GUIManager.Info_Automation);
        ShowNextInfo();
        StartPlay();
    }

    private void QueueInfo(string pupName, string infoCode)
    {
        if (!powerUpManager.IsLocked(pupName) && !playerProgress.HasRemarked(infoCode))
        {
            pendingInfos.Enqueue(infoCode);
        }
    }

    private void ShowNextInfo()
    {
        if (pendingInfos.Count > 0)
        {
            string infoCode = pendingInfos.Dequeue();
            guiManager.ShowInfoPanel(true, infoCode, narrationManager.GetNarration(infoCode));
            playerProgress.Remarked(infoCode);
        }
    }

    public void OnGameWonNext()
    {
        PlayGameWonNext();
    }

    public void OnNextLevel()
    {
        PlayNextLevel();
    }

    public void OnRetry()
    {
        PlayRetry();
    }

    public void OnMainMenu()
    {
        PlayMainMenu();
    }

    public void OnPUPButton(string name)
    {
        PlayPUPButton(name);
    }

    public void OnExtendButton()
    {
        PlayPUPButton(PowerUpManager.TargetExtension);
    }
    #endregion Level

    #region Events ==========================================================
    private void OnHUDGTEvent(int GTID)
    {
        PlayHUDGTEvent(GTID);
    }

    private void OnHUDShipEvent(int ShipID)
    {
        PlayHUDShipEvent(ShipID);
    }

    private void OnEnergyChanged()
    {
        PlayEnergyChanged();
    }

    private void OnShieldsDisruptionComplete()
    {
        powerUpManager.Deactivate();
    }

    private void OnHackComplete()
    {
        powerUpManager.Deactivate();
    }

    private void OnSelectedChanged()
    {
        PlaySelectedChanged();
    }

    private void OnNotifyCharged()
    {
        PlayNotifyCharged();
    }
    #endregion Events
}
