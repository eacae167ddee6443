/*
 * Runs the game's whole Unity UI from one MonoBehaviour. Initialise finds the menu, loading,
 * popup, info, interval and game-over panels by child name under a canvas and opens the main menu.
 * InitHUD then finds the in-game HUD pieces and builds one button per ground target and per ship.
 * UpdateHUDPanel, which ends by calling UpdateNarrations, is meant to be called again and again:
 * it copies power-up charges, shield ratios, timers and narration text from the managers into
 * those widgets, while DoFading steps the black overlay for as long as IsFading is true. HUD
 * button clicks leave through the static OnHUDGTEvent and OnHUDShipEvent events, and CleanUp tears
 * the HUD and interval rows down so InitHUD and SetupIntervalPanel can run again for the next
 * level.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

/* This class is responsible for managing all the game GUI panels - HUD, menus etc.*/
public class GUIManager : MonoBehaviour
{
    /// <summary>
    /// True only while AnimateEnergyBar is flashing the energy image; UpdateHUDPanel checks it so
    /// its own fill update does not fight the flash.
    /// </summary>
    public bool animatingEnergyBar { get; private set; }

    /// <summary>
    /// Handler signature for a ground-target button click; the int is the id captured for that
    /// button in AddGTButton.
    /// </summary>
    public delegate void HUDGTAction(int GTID);

    /// <summary>
    /// Handler signature for a ship button click; the int is the value of ship.ID() captured in
    /// AddBaddyButton.
    /// </summary>
    public delegate void HUDShipAction(int ShipID);

    /// <summary>
    /// The button listeners invoke these events without a null check, so a subscriber must be
    /// attached before any HUD button can be clicked.
    /// </summary>
    public static event HUDGTAction OnHUDGTEvent;

    public static event HUDShipAction OnHUDShipEvent;

    /// <summary>
    /// Sprites set in the inspector: the two narration portraits picked by GetProfilePic, the AI
    /// portrait for the interval panel, the two narration box sizes picked by SetNarrationSize, and
    /// the extender icons used by the info panel and the extend button.
    /// </summary>
    public Sprite SpriteManny;
    public Sprite SpriteInstructor;
    public Sprite SpriteAI;
    public Sprite boxLarge;
    public Sprite boxSmall;
    public Sprite iconExtender;
    public Sprite iconExtended;
    public Sprite iconUnExtended;

    /// <summary>
    /// Power-up icons. PUPIconCancel replaces a button's icon while its effect is running and can
    /// be cancelled, and UpdateHUDPanel puts the normal icon back once the effect ends; the same
    /// icons also fill the info panel.
    /// </summary>
    public Sprite PUPIconCancel;
    public Sprite PUPIconOverdrive;
    public Sprite PUPIconEMP;
    public Sprite PUPIconDisruptor;
    public Sprite PUPIconHack;
    public Sprite PUPIconAutomatic;

    /// <summary>
    /// Prefabs instantiated at runtime. Each ground-target and ship prefab must have a child named
    /// "button" holding a Button, and the non-asteroid ship prefab also needs an "Ammo" child with
    /// an Image; UITextPrefab needs ImageArea/NarrationText for interval rows.
    /// </summary>
    public GameObject CityPrefab;
    public GameObject SiloPrefab;
    public GameObject TechPrefab;
    public GameObject BaddyPrefab;
    public GameObject AsteroidPrefab;
    public GameObject UITextPrefab;

    /// <summary>
    /// Icons handed out by getGTIcon; the tech flag wins over the city flag when both are set.
    /// </summary>
    public Sprite IconCity;
    public Sprite IconSilo;
    public Sprite IconTech;

    // All the important panels in the game
    private GameObject LeftHUDPanel;//dot name references ok
    /// <summary>
    /// Category containers that AddGTButton and AddBaddyButton parent their buttons into, and that
    /// RemoveHUDButtons empties.
    /// </summary>
    private GameObject PanelCity;
    private GameObject PanelSilo;
    private GameObject PanelTech;
    private GameObject PanelBaddy;
    /// <summary>
    /// Holds the tutorial input text; shown and hidden through ShowRightContainer and hidden by
    /// CleanUp.
    /// </summary>
    private GameObject RightContainer;//dot name references ok
    /// <summary>
    /// Content of the custom-game scroll view; GUICustom is built on it and InitCustomGameSongs
    /// finds the song dropdown inside it.
    /// </summary>
    private GameObject customScrollingPanel;//dot name references ok
    /// <summary>
    /// Full-screen black image that BeginFade activates and DoFading fades; it stays active after a
    /// fade to black.
    /// </summary>
    private GameObject UIBlackImageGO;//Dot name references ok
    private GameObject GameOverPanel;//Dot name references ok
    /// <summary>
    /// Right HUD with the energy bar, power-up panels and extend button; SetGameOver hides it.
    /// </summary>
    private GameObject UIRightHUDPanel;
    private GameObject MainMenuPanel;//Dot name references ok
    /// <summary>
    /// Its visibility is set only through IncludeContinueButton, from Initialise and after a won
    /// level.
    /// </summary>
    private GameObject ContinueButton;//Dot name references ok
    private GameObject LoadingPanel;//Dot name references ok
    private GameObject NewGamePanel;//Dot name references ok
    private GameObject SelectStagePanel;//Dot name references ok
    private GameObject OptionsPanel;//Dot name references ok
    /// <summary>
    /// PopupPanel holds PopupPanelText, whose text ShowPopupPanel replaces when given a message.
    /// </summary>
    private GameObject PopupPanel;//Dot name references ok
    private GameObject InfoPanel;//Dot name references ok
    private GameObject PopupPanelText;//Dot name references ok
    private GameObject TextInfoHeader;
    private GameObject TextInfoBody;
    private GameObject CustomGamePanel;//Dot name references ok
    /// <summary>
    /// Each power-up panel's own Image is a charge meter driven through fillAmount; InitHUD hides
    /// the panel when the power-up is locked and UpdateHUDPanel refreshes only active panels.
    /// </summary>
    private GameObject PanelOverdrive;
    private GameObject PanelEMP;
    private GameObject PanelFFDisruptor;
    private GameObject PanelHack;
    private GameObject PanelAutomatic;
    private GameObject NarrationUI_Panel;//Dot name references ok
    /// <summary>
    /// The panel's Image fillAmount shows power-up energy, except while AnimateEnergyBar owns it.
    /// </summary>
    private GameObject PanelEnergy;
    /// <summary>
    /// Interval_Panel carries the ScrollRect that ForceScrollDown moves; Interval_ScrollingPanel is
    /// its content, where each narration row is instantiated.
    /// </summary>
    private GameObject Interval_Panel;//Dot name references ok
    private GameObject Interval_ScrollingPanel;//Dot name references ok
    /// <summary>
    /// Label on the loading button; reads "Stand by" with 0 to 3 dots while loading and "Engage"
    /// once loaded.
    /// </summary>
    private GameObject LoadingButText;
    /// <summary>
    /// Loading panel texts: SetLoading hides all but TextLevel, SetLoadingInfo shows and fills
    /// them.
    /// </summary>
    private GameObject TextLevel;
    private GameObject TextPopulation;
    private GameObject TextResupply;
    private GameObject TextTech;
    private GameObject TextIntel;
    private GameObject TextShips;
    /// <summary>
    /// Game-over texts found in InitHUD; the stats ones are filled by SetGameOver on a win, the
    /// lost ones by SetGameLost.
    /// </summary>
    private GameObject GOTextMessage;
    private GameObject GOTextPopulation;
    private GameObject GOTextMissiles;
    private GameObject GOTextBombs;
    private GameObject GOTextCities;
    private GameObject GOTextTech;
    private GameObject GOTextSilos;
    private GameObject GOTextShips;
    private GameObject GOTextPods;
    /// <summary>
    /// Lost-panel stat texts written by SetGameLost.
    /// </summary>
    private GameObject GOTextRemainingShips;
    private GameObject GOTextGTs;
    private GameObject GOTextResupplies;
    /// <summary>
    /// Game-over buttons; PostGameWonNextButton shows only after a win.
    /// </summary>
    private GameObject MainMenuButton;
    private GameObject RetryButton;
    private GameObject PostGameWonNextButton;
    private GameObject RetryButtonText;
    private GameObject GOTextRemark;
    private GameObject StatsPanel;
    private GameObject LostPanel;//Dot name references ok
    private GameObject CreditsPanel;//Dot name references ok
    /// <summary>
    /// Filled and empty star pairs; SetGameOver shows exactly one object of each pair.
    /// </summary>
    private GameObject Star1;
    private GameObject Star2;
    private GameObject Star3;
    private GameObject Star1_none;
    private GameObject Star2_none;
    private GameObject Star3_none;

    // UI elements for easy access
    private Image UIBlackImage;
    /// <summary>
    /// Images of the power-up panels; their fillAmount is the charge and their alpha shows which
    /// power-up is selected.
    /// </summary>
    private Image ImageOverdrive;
    private Image ImageEMP;
    private Image ImageAutomatic;
    private Image ImageFFDisruptor;
    private Image ImageEnergy;
    private Image ImageHack;
    /// <summary>
    /// Image on the button itself, whose sprite switches between the power-up icon and the cancel
    /// icon.
    /// </summary>
    private Image ButHackImage;
    private Image ButAutomaticImage;
    private Image ButFFDisruptorImage;
    private Image ImageInfo;
    private Button ButOverdrive;
    private Button ButEMP;
    private Button ButFFDisruptor;
    /// <summary>
    /// Its interactable flag doubles as the loaded state: IsLoaded reads it and AnimateLoading
    /// loops until it turns true.
    /// </summary>
    private Button LoadingButton;
    /// <summary>
    /// Given focus once the interval conversation has finished playing.
    /// </summary>
    private Button NextLevelButton;
    private Button ButHack;
    private Button ButAutomatic;

    /// <summary>
    /// Countdown texts of the disruptor and hack panels, visible only while that effect is active.
    /// </summary>
    private GameObject tmHackGO;
    private GameObject tmFFDisruptorGO;
    /// <summary>
    /// Name boxes with a countdown text for the two narration sources, shown only while their time
    /// is above zero.
    /// </summary>
    private GameObject IconMannyGO;
    private GameObject tmIconMannyGo;
    private GameObject IconInstructorGO;
    private GameObject tmIconInstructorGo;
    private TextMeshProUGUI tmHack;
    private TextMeshProUGUI tmFFDisruptor;
    private TextMeshProUGUI tmIconManny;
    private TextMeshProUGUI tmIconInstructor;

    // HUD narration objects for fast access
    private GUINarration GUINarrationLeft;
    /// <summary>
    /// Wrappers for the left and right narration boxes, created anew by each InitHUD.
    /// </summary>
    private GUINarration GUINarrationRight;

    // Fading
    private bool fading = false;
    /// <summary>
    /// Direction of the running fade: true goes from clear to black, false from black to clear.
    /// </summary>
    private bool fadeToBlack;
    /// <summary>
    /// Alpha change per second; at 0.8 a full fade takes 1 / 0.8 = 1.25 seconds. UpdateNarrationUI
    /// also uses it as the per-second fade rate of a narration that is still showing.
    /// </summary>
    private float fadeSpeed = 0.8f;
    /// <summary>
    /// Current overlay alpha, kept inside 0..1 by DoFading.
    /// </summary>
    private float fadeAlpha = 1f;
    /// <summary>
    /// +1 while fading to black, -1 while fading in to the scene.
    /// </summary>
    private int fadeDir = -1;

    // narration container and current display
    private TimerManager EndGameTimer;
    /// <summary>
    /// New-game controls read by GetDifficulty and GetIsTutorial.
    /// </summary>
    private Slider DifficultySlider;
    private Toggle TutorialToggle;
    /// <summary>
    /// Code of the narration now shown on each side, or empty when none. UpdateNarrationUI compares
    /// against it to tell a new narration from the one still running.
    /// </summary>
    private string NarrationCodeLeft;
    private string NarrationCodeRight;

    // Buttons
    private GameObject ExtendButtonGO;
    /// <summary>
    /// Portrait at the right side of the interval panel; SetupIntervalPanel sets it to the AI or
    /// default sprite.
    /// </summary>
    private GameObject NarrationUI_Right_Image;
    /// <summary>
    /// Extend button image, switched between the extended and unextended icons.
    /// </summary>
    private Image ImageExtendButton;
    private Image ImageIconManny;
    private Image ImageIconInstructor;
    private Button ExtendButton;
    /// <summary>
    /// Its alpha marks whether the target extender is the selected power-up.
    /// </summary>
    private Image ImageExtendPanel;

    // GUI Buttons for HUD
    private List<GUIHUDButton> GTButtons;
    /// <summary>
    /// One entry per HUD button, pairing an actor id with its button and fill images; both lists
    /// are null between CleanUp and the next InitHUD.
    /// </summary>
    private List<GUIHUDButton> ShipButtons;

    // Tutorial text
    private TextMeshProUGUI TutorialText;

    /// <summary>
    /// Makes the end-of-conversation step in UpdateIntervalPanel run only once per
    /// SetupIntervalPanel.
    /// </summary>
    private bool IntervalPlayDone = false;
    /// <summary>
    /// Handle of the AnimateLoading coroutine so SetLoaded can stop it.
    /// </summary>
    private Coroutine AnimloadingText;
    /// <summary>
    /// Selects which of the four "Stand by" texts shows next; it wraps back to 0 once it passes 3.
    /// </summary>
    private int AnimLoadingIndex = 0;

    /// <summary>
    /// Set by SetupIntervalPanel so the first UpdateIntervalPanel call ignores its quick argument.
    /// </summary>
    private bool FirstIntervalPanelUpdate = true;
    // Scrolling
    private bool forcingScroll;
    /// <summary>
    /// forcingScroll stops a second ForceScrollDown from starting while one runs;
    /// verticalNormalizedPosition keeps the position that coroutine last read, to notice when
    /// something else moved the view.
    /// </summary>
    private float verticalNormalizedPosition;

    /// <summary>
    /// One entry per interval row in conversation order, found by narration code; null outside an
    /// interval setup.
    /// </summary>
    private List<GUINarrmini> GUINarrminis;

    // Menus
    private GameObject CurrentPanel;

    // Tags
    public const string LEVEL_BUTTON = "LevelButton_";
    /// <summary>
    /// FIRST_SELECTION tags the objects that may receive the default selection when a panel opens;
    /// LEVEL_BUTTON is the name prefix of stage buttons, followed by the level number.
    /// </summary>
    public const string FIRST_SELECTION = "FirstSelection";

    // Information
    public const string Info_Overdrive = "Info_1Overdrive";
    /// <summary>
    /// The only keys ShowInfoPanel accepts; any other non-empty key makes it throw.
    /// </summary>
    public const string Info_EMP = "Info_2EMP";
    public const string Info_Extender = "Info_3Extender";
    public const string Info_Disruptor = "Info_4Disruptor";
    public const string Info_Hack = "Info_5Hack";
    public const string Info_Automation = "Info_6Automation";

    // Custom
    private GUICustom gUICustom;
    /// <summary>
    /// The LevelParse shown in the custom-game form; GetCustomValuesFromUI writes the edits back
    /// into this same object, so RefreshCustomValuesOnUI must run first.
    /// </summary>
    private LevelParse currentCustomFile;

    /// <summary>
    /// Finds every menu panel and child by exact name beneath MenuCanvas, so a renamed scene object
    /// makes Find return null and the chained .gameObject throw. It must run before every other
    /// method here, InitHUD included, which looks inside LeftHUDPanel, UIRightHUDPanel,
    /// GameOverPanel and NarrationUI_Panel found here. It ends by filling the options and opening
    /// the main menu.
    /// </summary>
    public void Initialise(Canvas MenuCanvas, bool showContinue)
    {
        // Main menu
        MainMenuPanel = MenuCanvas.transform.Find("MainMenuPanel").gameObject;//Dot name references ok
        // Fills the version label from Application.version; <BR> is a TextMeshPro line-break tag.
        MainMenuPanel.transform.Find("MIVersion").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("Manual Intervention<BR>v. {0}", Application.version);
        ContinueButton = MainMenuPanel.transform.Find("ContinueButton").gameObject;//Dot name references ok
        // Continue Button starts not included
        IncludeContinueButton(showContinue);

        // GameOver Screen
        GameOverPanel = MenuCanvas.transform.Find("GameOverPanel").gameObject;//Dot name references ok

        // HUD panel backgrounds
        UIRightHUDPanel = MenuCanvas.transform.Find("RightHUDPanel").gameObject;
        LeftHUDPanel = MenuCanvas.transform.Find("LeftHUDPanel").gameObject;//dot name references ok

        RightContainer = MenuCanvas.transform.Find("RightContainer").gameObject;//dot name references ok

        // Tutorial text
        GameObject textArea = RightContainer.transform.Find("InputText").gameObject;
        TutorialText = textArea.GetComponent<TextMeshProUGUI>();

        // Level panel
        LoadingPanel = MenuCanvas.transform.Find("LoadingPanel").gameObject;//Dot name references ok
        TextLevel = LoadingPanel.transform.Find("TextLevel").gameObject;//Dot name references ok
        TextPopulation = LoadingPanel.transform.Find("TextPopulation").gameObject;//Dot name references ok
        TextResupply = LoadingPanel.transform.Find("TextResupply").gameObject;//Dot name references ok
        TextTech = LoadingPanel.transform.Find("TextTech").gameObject;//Dot name references ok
        TextIntel = LoadingPanel.transform.Find("TextIntel").gameObject;
        TextShips = LoadingPanel.transform.Find("TextShips").gameObject;//Dot name references ok
        // The first Button found anywhere under the loading panel; it must have a LoadingButText
        // child.
        LoadingButton = LoadingPanel.GetComponentInChildren<Button>();
        LoadingButText = LoadingButton.transform.Find("LoadingButText").gameObject;

        // Credits panel
        CreditsPanel = MenuCanvas.transform.Find("CreditsPanel").gameObject;//Dot name references ok

        CustomGamePanel = MenuCanvas.transform.Find("CustomGamePanel").gameObject;//Dot name references ok
        GameObject Viewport = CustomGamePanel.transform.Find("Viewport").gameObject;
        customScrollingPanel = Viewport.transform.Find("ScrollingPanel").gameObject;//Dot name references ok

        // New game panel
        NewGamePanel = MenuCanvas.transform.Find("NewGamePanel").gameObject;//Dot name references ok
        GameObject difficultyGO = NewGamePanel.transform.Find("DifficultySlider").gameObject;
        DifficultySlider = difficultyGO.GetComponent<Slider>();
        GameObject tutoState = NewGamePanel.transform.Find("TutorialToggle").gameObject;
        TutorialToggle = tutoState.GetComponent<Toggle>();

        // Select stage
        SelectStagePanel = MenuCanvas.transform.Find("SelectStagePanel").gameObject;//Dot name references ok

        // Options
        OptionsPanel = MenuCanvas.transform.Find("OptionsPanel").gameObject;//Dot name references ok

        // Popup
        PopupPanel = MenuCanvas.transform.Find("PopupPanel").gameObject;//Dot name references ok
        PopupPanelText = PopupPanel.transform.Find("PopupPanelText").gameObject;//Dot name references ok

        // Information
        InfoPanel = MenuCanvas.transform.Find("InfoPanel").gameObject;//Dot name references ok
        TextInfoHeader = InfoPanel.transform.Find("TextInfoHeader").gameObject;
        TextInfoBody = InfoPanel.transform.Find("TextInfoBody").gameObject;
        GameObject imgInfo = InfoPanel.transform.Find("ImageInfo").gameObject;
        ImageInfo = imgInfo.GetComponent<Image>();

        // Black screen full alpha image for fading
        UIBlackImageGO = MenuCanvas.transform.Find("BlackImage").gameObject;
        UIBlackImage = UIBlackImageGO.GetComponent<Image>();

        // Interval panel
        Interval_Panel = MenuCanvas.transform.Find("Interval_Panel").gameObject;
        NarrationUI_Right_Image = Interval_Panel.transform.Find("NarrationUI_Right_Image").gameObject;
        GameObject nextMissionGameObject = Interval_Panel.transform.Find("NextLevelButton").gameObject;
        NextLevelButton = nextMissionGameObject.GetComponent<Button>();

        GameObject viewport = Interval_Panel.transform.Find("Viewport").gameObject;
        Interval_ScrollingPanel = viewport.transform.Find("ScrollingPanel").gameObject;//Dot name references ok
        NarrationUI_Panel = MenuCanvas.transform.Find("NarrationUI_Panel").gameObject;//Dot name references ok

        // No energy flash can be running yet, so UpdateHUDPanel may write the energy fill from the
        // start.
        animatingEnergyBar = false;

        // Fill out GUI
        InitScreenRes();
        InitGraphicsQuality();
        // Sets the toggle from the screen's actual full-screen state rather than from a stored
        // setting.
        SetOptionsToggle(Screen.fullScreen, "FullScreenToggle");

        // Countdown for game to show final narration message
        EndGameTimer = new TimerManager();
        // Now show the main menu
        ShowMainMenuPanel(true);
    }

    public void ShowRightContainer(bool show)
    {
        RightContainer.SetActive(show);
    }

    /// <summary>
    /// Joins the mappings with no separator, so any spacing or line breaks must be inside the
    /// strings themselves; an empty list clears the text.
    /// </summary>
    public void SetTutorialText(List<string> inputMappings)
    {
        var sb = new StringBuilder();
        foreach (string mapping in inputMappings)
        {
            sb.Append(mapping);
        }
        TutorialText.SetText(sb.ToString());
    }

    /// <summary>
    /// Needs InitHUD to have found the extend button.
    /// </summary>
    public void SetImageExtend(bool extended)
    {
        ImageExtendButton.sprite = GetExtendedPic(extended);
    }

    public void IncludeContinueButton(bool showContinue)
    {
        ContinueButton.SetActive(showContinue);
    }

    /// <summary>
    /// Transform.Find with a plain name searches only direct children, so the toggle must sit right
    /// under OptionsPanel; SetOptionsSlider has the same rule.
    /// </summary>
    public void SetOptionsToggle(bool isOn, string ToggleName)
    {
        OptionsPanel.transform.Find(ToggleName).gameObject.GetComponent<Toggle>().isOn = isOn;
    }

    public void SetOptionsSlider(float amount, string SliderName)
    {
        OptionsPanel.transform.Find(SliderName).gameObject.GetComponent<Slider>().value = amount;
    }

    /// <summary>
    /// Replaces the dropdown options with the songs in list order and selects the first entry.
    /// </summary>
    public void InitCustomGameSongs(List<string> songs)
    {
        TMP_Dropdown drpdwn = customScrollingPanel.transform.Find("ddlInitialSong").gameObject.GetComponent<TMP_Dropdown>();
        drpdwn.options.Clear();
        foreach (string value in songs)
        {
            drpdwn.options.Add(new TMP_Dropdown.OptionData(value));
        }
        drpdwn.value = 0;
    }

    /// <summary>
    /// Lists each supported resolution as "width x height : refresh" and selects the current one.
    /// If none matches, the last entry is selected: with 5 resolutions and no match, lastIndex
    /// stays 4.
    /// </summary>
    public void InitScreenRes()
    {
        TMP_Dropdown drpdwn = OptionsPanel.transform.Find("DropdownRes").gameObject.GetComponent<TMP_Dropdown>();
        drpdwn.options.Clear();
        Resolution[] resolutions = Screen.resolutions;

        int lastIndex = resolutions.Count() - 1;
        for (int i = 0; i < resolutions.Count(); i++)
        {
            var resolution = resolutions[i];

            // If this matches the current resolution, default this to last element in list
            if (resolution.ToString() == Screen.currentResolution.ToString())
            {
                // The match compares ToString output, so width, height and refresh rate all count;
                // if several entries match, the last of them wins because the loop keeps
                // overwriting.
                lastIndex = i;
            }
            drpdwn.options.Add(new TMP_Dropdown.OptionData(resolution.width + " x " + resolution.height + " : " + resolution.refreshRate));
        }
        drpdwn.value = lastIndex;
    }

    /// <summary>
    /// Options are added in quality-level order, so a dropdown index equals its quality level and
    /// the current level can be selected directly.
    /// </summary>
    public void InitGraphicsQuality()
    {
        TMP_Dropdown drpdwn = OptionsPanel.transform.Find("DropdownQuality").gameObject.GetComponent<TMP_Dropdown>();
        drpdwn.options.Clear();
        int count = QualitySettings.names.Count();
        for (int i = 0; i < count; i++)
        {
            string name = QualitySettings.names[i];
            drpdwn.options.Add(new TMP_Dropdown.OptionData(name));
        }
        drpdwn.value = QualitySettings.GetQualityLevel();
    }

    /// <summary>
    /// Prepares the end-of-level conversation. It resets EndGameTimer and opens the interval panel,
    /// then for each narration of the conversation for code it instantiates a hidden text row and
    /// adds a timer state named by that narration's code. UpdateIntervalPanel then reveals the rows
    /// as the timer reaches each state. The rows are destroyed only by CleanUp.
    /// </summary>
    public void SetupIntervalPanel(NarrationManager narrationManager, string code, bool UseAI)
    {
        // Resets the per-setup flags so the first update is not quick and the end-of-conversation
        // step can fire again.
        FirstIntervalPanelUpdate = true;
        IntervalPlayDone = false;
        EndGameTimer.Reset();
        EndGameTimer.Clear();

        // Now show the interval screen
        TogglePanelActive(Interval_Panel, true);

        // List of narrations that happen during the Game Lost / Game Won phase
        List<Narration> narrations = narrationManager.GetConversation(code);
        GUINarrminis = new List<GUINarrmini>();

        // setup Manny or AI info box image for right hand side
        Image rightImgae = NarrationUI_Right_Image.GetComponent<Image>();
        // The right-side portrait is the AI sprite when UseAI is set, else the default narrator
        // sprite.
        if (UseAI) rightImgae.sprite = SpriteAI;
        else rightImgae.sprite = SpriteManny;

        foreach (Narration narr in narrations)
        {
            // Which side a row sits on depends only on its narration's source.
            bool leftSide = narrationManager.IsLeftSide(narr.Source);

            GameObject textInstance = Instantiate(UITextPrefab, Interval_ScrollingPanel.transform, false);
            GameObject imgArea = textInstance.transform.Find("ImageArea").gameObject;

            // Right-side rows move the image area's anchors and pivot to the top-right corner
            // (1,1) so the bubble hugs the right edge; left-side rows keep the prefab layout.
            if (!leftSide)
            {
                RectTransform rt = imgArea.GetComponent<RectTransform>();
                rt.anchorMin = new Vector2(1, 1);
                rt.anchorMax = new Vector2(1, 1);
                rt.pivot = new Vector2(1, 1);
                rt.ForceUpdateRectTransforms();
            }

            // Setup the text
            TextMeshProUGUI tmGO = imgArea.transform.Find("NarrationText").gameObject.GetComponent<TextMeshProUGUI>();
            tmGO.text = narr.Text;
            // Builds the text mesh now so the character data exists before the row is shown and
            // animated.
            tmGO.ForceMeshUpdate();

            GUINarrminis.Add(new GUINarrmini(narr.Code, textInstance, tmGO, leftSide));

            // Each narration becomes a timer state named by its code and timed by its ReadTime;
            // UpdateIntervalPanel uses that name to find the row to reveal.
            EndGameTimer.AddState(narr.Code, narr.ReadTime, "", 0f);

            // initially none is shown
            textInstance.SetActive(false);
        }
    }

    /* This is called every frame when interface is waiting to show Game Won/Lost - EndGame state in conversation GUI panel */
    public void UpdateIntervalPanel(float deltaTime, AudioManager audioManager, bool quick, bool animateText)
    {
        // Advances EndGameTimer each call. When the timer reports a state that has just started,
        // the row with that code is shown, optionally animated, scrolled into view and marked by a
        // sound for its side. When no state comes back, the conversation has ended and focus moves
        // to the next-level button, once per setup. quick is ignored on the first call after
        // SetupIntervalPanel.
        if (FirstIntervalPanelUpdate)
        {
            quick = false;
            FirstIntervalPanelUpdate = false;
        }

        StateTime timeSoFar;
        // quick is passed on to the timer, and its effect on timing is decided there.
        string state = EndGameTimer.Update(deltaTime, out timeSoFar, quick);

        if (!string.IsNullOrEmpty(state) && EndGameTimer.IsStateStarted())
        {
            // States are added only with row codes, so a row is expected to exist; if two rows
            // share a code, the first of them is the one shown.
            GUINarrmini SelectedGUINarrmini = GUINarrminis.Where(g => g.narrCode == state).FirstOrDefault();

            // show this Text object
            SelectedGUINarrmini.textPrefab.SetActive(true);
            SelectedGUINarrmini.textmeshPro.ForceMeshUpdate();

            // Characters are hidden first, then revealed by the PanelManager coroutine; the handle
            // is kept so CleanUp can stop it.
            if (animateText)
            {
                PanelManager.HideVisibleCharacters(SelectedGUINarrmini.textmeshPro);
                SelectedGUINarrmini.CoRouteAnimateText = StartCoroutine(PanelManager.AnimateVertexColors(SelectedGUINarrmini.textmeshPro));
            }

            // Force a scroll down scrollbar if not already being done
            if (!forcingScroll)
            {
                // The scroll runs as its own coroutine because it waits for end of frame before it
                // can move the view.
                StartCoroutine(ForceScrollDown());
            }

            // The sound name depends on which side the row is on.
            audioManager.Play2DAudio(audioManager.GetNotifySoundname(SelectedGUINarrmini.IsLeftSide));
        }
        else if (string.IsNullOrEmpty(state) && !IntervalPlayDone)
        {
            // Call this once if we are done
            IntervalPlayDone = true;
            // Runs once thanks to IntervalPlayDone; selecting the button gives keyboard or
            // controller focus to the next step.
            NextLevelButton.Select();
            audioManager.Play2DAudio("UIFocus");
        }
    }

    /// <summary>
    /// Moves the interval view toward the bottom (normalized 0) by Time.deltaTime each frame, so
    /// going from the top takes about one second. It stops when the panel closes, when the bottom
    /// is reached, or when the position no longer equals the value read after the last step,
    /// meaning something else moved it, such as the player dragging.
    /// </summary>
    public IEnumerator ForceScrollDown()
    {
        forcingScroll = true;

        // Wait for end of frame AND force update all canvases before setting to bottom.
        yield return new WaitForEndOfFrame();
        // New rows only have their final size after the end of the frame plus a forced canvas
        // update; without this the content height, and so the scroll range, would be stale.
        Canvas.ForceUpdateCanvases();

        ScrollRect scrollRect = Interval_Panel.GetComponent<ScrollRect>();

        // However, it's not stable, so we have to scroll little by little
        verticalNormalizedPosition = scrollRect.verticalNormalizedPosition;
        // The equality test uses the value read back after the last step, so any outside change to
        // the scroll position ends the loop.
        while (IsIntervalPanelShowing() && scrollRect.verticalNormalizedPosition > 0 && verticalNormalizedPosition == scrollRect.verticalNormalizedPosition)
        {
            // Clamped so the position never goes below 0, the bottom.
            scrollRect.verticalNormalizedPosition = Mathf.Max(0.0f, scrollRect.verticalNormalizedPosition - Time.deltaTime);
            yield return new WaitForEndOfFrame();
            // Read back after the frame, since layout may adjust the value that was set.
            verticalNormalizedPosition = scrollRect.verticalNormalizedPosition;
        }
        // Cleared so the next revealed row can start a new scroll.
        forcingScroll = false;
    }

    /// <summary>
    /// Builds the in-game HUD for a level: finds the HUD children by name, wraps the two narration
    /// canvases, hides panels for locked power-ups, resets the narration codes, creates a button
    /// per ground target and ship, and runs one UpdateHUDPanel so everything shows current values
    /// at once. It needs Initialise first, and CleanUp should run before the next call, since
    /// buttons are appended to the category panels.
    /// </summary>
    public void InitHUD(PowerUpManager powerUpManager, NarrationManager narrationManager, List<GroundTarget> gts, List<Ship> ships, float instructorTime, float mannyTime)
    {
        // Setup the two canvases with the narrations (Manny's World/Instructor)
        GameObject canvasLeft = NarrationUI_Panel.transform.Find("LeftCanvas").gameObject;
        // New GUINarration wrappers each call, so any state they held for the last level is
        // dropped.
        GUINarrationLeft = new GUINarration(canvasLeft, "Left");
        GameObject canvasRight = NarrationUI_Panel.transform.Find("RightCanvas").gameObject;
        GUINarrationRight = new GUINarration(canvasRight, "Right");

        // Energy, Overdrive, EMP
        GameObject RightCanvas = UIRightHUDPanel.transform.Find("Canvas").gameObject;
        PanelEnergy = RightCanvas.transform.Find("PanelEnergy").gameObject;
        ImageEnergy = PanelEnergy.GetComponent<Image>();

        // extender
        Transform PUPPanel = RightCanvas.transform.Find("PUPPanel");

        PanelOverdrive = PUPPanel.transform.Find("PanelOverdrive").gameObject;
        ImageOverdrive = PanelOverdrive.GetComponent<Image>();
        ButOverdrive = ImageOverdrive.GetComponentInChildren<Button>();

        PanelEMP = PUPPanel.transform.Find("PanelEMP").gameObject;
        ImageEMP = PanelEMP.GetComponent<Image>();
        ButEMP = ImageEMP.GetComponentInChildren<Button>();

        PanelAutomatic = PUPPanel.transform.Find("PanelAutomatic").gameObject;
        ImageAutomatic = PanelAutomatic.GetComponent<Image>();
        ButAutomatic = ImageAutomatic.GetComponentInChildren<Button>();
        ButAutomaticImage = ButAutomatic.GetComponent<Image>();

        PanelFFDisruptor = PUPPanel.transform.Find("PanelFFDisruptor").gameObject;
        ImageFFDisruptor = PanelFFDisruptor.GetComponent<Image>();
        ButFFDisruptor = ImageFFDisruptor.GetComponentInChildren<Button>();
        ButFFDisruptorImage = ButFFDisruptor.GetComponent<Image>();
        // The countdown texts are children named "Text" of their power-up panels.
        tmFFDisruptorGO = PanelFFDisruptor.transform.Find("Text").gameObject;
        tmFFDisruptor = tmFFDisruptorGO.GetComponent<TextMeshProUGUI>();

        PanelHack = PUPPanel.transform.Find("PanelHack").gameObject;
        ImageHack = PanelHack.GetComponent<Image>();
        ButHack = ImageHack.GetComponentInChildren<Button>();
        ButHackImage = ButHack.GetComponent<Image>();
        tmHackGO = PanelHack.transform.Find("Text").gameObject;
        tmHack = tmHackGO.GetComponent<TextMeshProUGUI>();

        IconMannyGO = RightCanvas.transform.Find("IconManny").gameObject;
        ImageIconManny = IconMannyGO.GetComponent<Image>();
        tmIconMannyGo = IconMannyGO.transform.Find("Text").gameObject;
        tmIconManny = tmIconMannyGo.GetComponent<TextMeshProUGUI>();

        IconInstructorGO = RightCanvas.transform.Find("IconInstructor").gameObject;
        ImageIconInstructor = IconInstructorGO.GetComponent<Image>();
        tmIconInstructorGo = IconInstructorGO.transform.Find("Text").gameObject;
        tmIconInstructor = tmIconInstructorGo.GetComponent<TextMeshProUGUI>();

        // The extend button sits directly under the right HUD panel, not under its canvas, and has
        // an ExtendPanel child whose Image alpha shows selection.
        ExtendButtonGO = UIRightHUDPanel.transform.Find("ExtendButton").gameObject;
        ExtendButton = ExtendButtonGO.GetComponent<Button>();
        ImageExtendButton = ExtendButtonGO.GetComponent<Image>();
        Transform PanelExtend = ExtendButtonGO.transform.Find("ExtendPanel");
        ImageExtendPanel = PanelExtend.GetComponent<Image>();

        // Categories for buttons (GroundTraget, Ship)
        GameObject LeftCanvas = LeftHUDPanel.transform.Find("Canvas").gameObject;//dot name references ok
        PanelCity = LeftCanvas.transform.Find("PanelCity").gameObject;//dot name references ok
        PanelSilo = LeftCanvas.transform.Find("PanelSilo").gameObject;//dot name references ok
        PanelTech = LeftCanvas.transform.Find("PanelTech").gameObject;//dot name references ok
        PanelBaddy = LeftCanvas.transform.Find("PanelBaddy").gameObject;//dot name references ok

        // GameOver
        GOTextMessage = GameOverPanel.transform.Find("GOTextMessage").gameObject;//Dot name references ok
        StatsPanel = GameOverPanel.transform.Find("StatsPanel").gameObject;//Dot name references ok
        LostPanel = GameOverPanel.transform.Find("LostPanel").gameObject;//Dot name references ok
        MainMenuButton = GameOverPanel.transform.Find("MainMenuButton").gameObject;//Dot name references ok
        PostGameWonNextButton = GameOverPanel.transform.Find("GameWonNextButton").gameObject;//Dot name references ok
        RetryButton = GameOverPanel.transform.Find("RetryButton").gameObject;//Dot name references ok
        RetryButtonText = RetryButton.transform.Find("ButtonText").gameObject;//Dot name references ok
        GOTextRemark = GameOverPanel.transform.Find("GOTextRemark").gameObject;//Dot name references ok
        GOTextPopulation = StatsPanel.transform.Find("GOTextPopulation").gameObject;//Dot name references ok
        GOTextMissiles = StatsPanel.transform.Find("GOTextMissiles").gameObject;//Dot name references ok
        GOTextBombs = StatsPanel.transform.Find("GOTextBombs").gameObject;//Dot name references ok
        GOTextCities = StatsPanel.transform.Find("GOTextCities").gameObject;//Dot name references ok
        GOTextTech = StatsPanel.transform.Find("GOTextTech").gameObject;//Dot name references ok
        GOTextSilos = StatsPanel.transform.Find("GOTextSilos").gameObject;//Dot name references ok
        GOTextShips = StatsPanel.transform.Find("GOTextShips").gameObject;//Dot name references ok
        GOTextPods = StatsPanel.transform.Find("GOTextPods").gameObject;//Dot name references ok
        Star1 = StatsPanel.transform.Find("Star1").gameObject;
        Star2 = StatsPanel.transform.Find("Star2").gameObject;
        Star3 = StatsPanel.transform.Find("Star3").gameObject;
        Star1_none = StatsPanel.transform.Find("Star1_none").gameObject;
        Star2_none = StatsPanel.transform.Find("Star2_none").gameObject;
        Star3_none = StatsPanel.transform.Find("Star3_none").gameObject;

        GOTextGTs = LostPanel.transform.Find("GOTextGTs").gameObject;//Dot name references ok
        GOTextRemainingShips = LostPanel.transform.Find("GOTextRemainingShips").gameObject;//Dot name references ok
        GOTextResupplies = LostPanel.transform.Find("GOTextResupplies").gameObject;//Dot name references ok

        // Only show the panels of PUPs that are not locked
        PanelOverdrive.SetActive(!powerUpManager.IsLocked("Overdrive"));
        PanelEMP.SetActive(!powerUpManager.IsLocked("EMP"));
        PanelFFDisruptor.SetActive(!powerUpManager.IsLocked("Disruptor"));
        PanelHack.SetActive(!powerUpManager.IsLocked("Ship Hack"));
        // The target extender has no charge panel, so its lock state controls the extend button;
        // the button then starts with the unextended icon.
        ExtendButtonGO.SetActive(!powerUpManager.IsLocked("Target Extender"));
        PanelAutomatic.SetActive(!powerUpManager.IsLocked("Automation"));
        SetImageExtend(false);

        // Instructor name box
        IconInstructorGO.SetActive(instructorTime > 0);
        // Each name box shows only while its time is above zero; UpdateHUDPanel keeps this in step
        // afterwards.
        IconMannyGO.SetActive(mannyTime > 0);

        // Empty codes mean nothing is shown, so the first narration on either side counts as new
        // and is displayed.
        NarrationCodeLeft = string.Empty;
        NarrationCodeRight = string.Empty;

        // New lists each level; the buttons added below go into them.
        GTButtons = new List<GUIHUDButton>();
        ShipButtons = new List<GUIHUDButton>();

        foreach (var gt in gts)
        {
            AddGTButton(gt);
        }

        foreach (var bd in ships)
        {
            AddBaddyButton(bd);
        }

        // One update right away so bars, icons and narrations show correct values before the first
        // regular update.
        UpdateHUDPanel(powerUpManager, narrationManager, gts, ships, instructorTime, mannyTime);
    }

    /// <summary>
    /// The tutorial toggle starts on until the tutorial has been completed.
    /// </summary>
    public void RefreshTutorialToggle(bool HasCompletedTutorial)
    {
        TutorialToggle.isOn = !HasCompletedTutorial;
    }

    /// <summary>
    /// The target's kind chooses prefab and panel in order: city, then tech, else silo, so a target
    /// flagged both city and tech goes under cities. The id is the instance id of the target's
    /// SiloClone object, copied into a local so each button's listener raises OnHUDGTEvent with its
    /// own id and the list entry stores it as ActorID.
    /// </summary>
    public void AddGTButton(GroundTarget gt)
    {
        // Create the category container and add it to the inner canvas
        GameObject goIcon;
        if (gt.IsCity) {
            goIcon = Instantiate(CityPrefab);
            goIcon.transform.SetParent(PanelCity.transform, false);
        } else if (gt.IsTech) {
            goIcon = Instantiate(TechPrefab);
            goIcon.transform.SetParent(PanelTech.transform, false);
        } else {
            goIcon = Instantiate(SiloPrefab);
            goIcon.transform.SetParent(PanelSilo.transform, false);
        }

        // Local objects
        GameObject goButton = goIcon.transform.Find("button").gameObject;
        // The prefab root's Image is the progress circle that UpdateHUDPanel fills with shield
        // strength; ground targets get no ammo bar, hence the null in the list entry.
        Image pieImage = goIcon.GetComponent<Image>();
        Button guiButton = goButton.GetComponentInChildren<Button>();

        // So that each button callback knows which one is being clicked
        int GTID = gt.SiloClone.GetInstanceID();

        // Callback for button
        guiButton.onClick.AddListener(() => OnHUDGTEvent(GTID));

        // Add to list so I can access them when I need to work with them later
        GTButtons.Add(new GUIHUDButton(GTID, guiButton, pieImage, null));
    }

    /// <summary>
    /// Same pattern as AddGTButton for ships: asteroids and other ships use their own prefab, but
    /// all go into PanelBaddy, and the id comes from ship.ID().
    /// </summary>
    private void AddBaddyButton(Ship ship)
    {
        // Create the category container and add it to the inner canvas
        GameObject goIcon;
        if (ship.IsAsteroid)
        {
            goIcon = Instantiate(AsteroidPrefab);
        }
        else
        {
            goIcon = Instantiate(BaddyPrefab);
        }
        goIcon.transform.SetParent(PanelBaddy.transform, false);

        // Local objects
        GameObject goButton = goIcon.transform.Find("button").gameObject;
        Image shieldBar = goIcon.GetComponent<Image>();
        Button guiButton = goButton.GetComponentInChildren<Button>();

        // So that each button callback knows which one is being clicked
        int ShipID = ship.ID();

        // The listener captures the local ShipID, so each button reports the id it was built with.
        guiButton.onClick.AddListener(() => OnHUDShipEvent(ShipID));

        // Left null for asteroids; UpdateHUDPanel checks for null before using it.
        Image ammoBar = null;
        if (!ship.IsAsteroid) {
            // Prepare the ammo bar if not an Asteroid
            ammoBar = goIcon.transform.Find("Ammo").gameObject.GetComponent<Image>();
        }

        // Add to list so that we can access when I need to update
        ShipButtons.Add(new GUIHUDButton(ShipID, guiButton, shieldBar, ammoBar));
    }

    /// <summary>
    /// Resets the HUD and interval state after a level: hides narration UI, clears each narration
    /// side through UpdateNarrationUI with null (which stops its text animation and hides it),
    /// destroys all HUD buttons and interval rows, clears EndGameTimer and nulls the button lists.
    /// The null checks let it run before InitHUD or SetupIntervalPanel ever ran, though it still
    /// needs Initialise.
    /// </summary>
    public void CleanUp()
    {
        // Clean up the narration meters if on
        if (NarrationUI_Panel.activeSelf) NarrationUI_Panel.SetActive(false);
        ShowRightContainer(false);

        // Codes are emptied first so the null update below leaves both sides in the "nothing
        // shown" state.
        NarrationCodeLeft = string.Empty;
        NarrationCodeRight = string.Empty;
        if (GUINarrationLeft != null) UpdateNarrationUI(null, GUINarrationLeft, ref NarrationCodeLeft, false);
        if (GUINarrationRight != null) UpdateNarrationUI(null, GUINarrationRight, ref NarrationCodeRight, false);

        if (GTButtons != null) GTButtons.Clear();
        if (ShipButtons != null) ShipButtons.Clear();

        // Now clean up the panels
        if (PanelCity != null) RemoveHUDButtons(PanelCity);
        if (PanelTech != null) RemoveHUDButtons(PanelTech);
        if( PanelSilo != null) RemoveHUDButtons(PanelSilo);
        if (PanelBaddy != null) RemoveHUDButtons(PanelBaddy);

        if (GUINarrminis != null) {
            // Each row's text coroutine is stopped before its object is destroyed, so it no longer
            // touches destroyed text.
            for (int i = GUINarrminis.Count - 1; i >= 0; i--) {
                if (GUINarrminis[i].CoRouteAnimateText != null)
                    StopCoroutine(GUINarrminis[i].CoRouteAnimateText);
                // DestroyImmediate removes the rows at once instead of at the end of the frame, so
                // the scroll content is empty before the next setup.
                DestroyImmediate(GUINarrminis[i].textPrefab);
            }
            GUINarrminis.Clear();
            GUINarrminis = null;
        }

        EndGameTimer.Reset();
        EndGameTimer.Clear();

        // Until the next InitHUD, UpdateHUDPanel, UpdateGTPanel and UpdateBaddyPanel would throw
        // on these null lists.
        GTButtons = null;
        ShipButtons = null;
    }

    // Update the GT panel
    public void UpdateGTPanel(List<GroundTarget> gts) 
    {
        // Rebuilds every ground-target button from the given list rather than patching the
        // existing ones; needs the lists created by InitHUD.
        GTButtons.Clear();

        // Clean up first 
        RemoveHUDButtons(PanelCity);
        RemoveHUDButtons(PanelTech);
        RemoveHUDButtons(PanelSilo);

        foreach (var gt in gts)
        {
            // Add this back with updated information
            AddGTButton(gt);
        }
    }

    /// <summary>
    /// Same full rebuild as UpdateGTPanel, for the ship buttons.
    /// </summary>
    public void UpdateBaddyPanel(List<Ship> ships)
    {
        ShipButtons.Clear();

        RemoveHUDButtons(PanelBaddy);

        foreach (var bd in ships)
        {
            AddBaddyButton(bd);
        }
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame, so the children are also detached now;
    /// otherwise they would stay under the panel and in its layout until then.
    /// </summary>
    private void RemoveHUDButtons(GameObject panel)
    {
        // Destroy internal instances
        for (int i = panel.transform.childCount - 1; i >= 0; i--) {
            Destroy(panel.transform.GetChild(i).gameObject);
        }
        panel.transform.DetachChildren();
    }

    /// <summary>
    /// The cast drops any fraction of the slider value.
    /// </summary>
    public int GetDifficulty() {
        return (int)DifficultySlider.value;
    }

    public bool GetIsTutorial()
    {
        return TutorialToggle.isOn;
    }

    /// <summary>
    /// On activation it records the panel as CurrentPanel and selects the topmost active object
    /// tagged FIRST_SELECTION inside it. Deactivating does not change CurrentPanel.
    /// </summary>
    public void TogglePanelActive(GameObject panel, bool active)
    {
        panel.SetActive(active);
        if (active)
        {
            CurrentPanel = panel;

            // Select button if one is there and set to be the select
            List<GameObject> foundObject = FindActiveObjectsWithTag(panel.transform, FIRST_SELECTION);
            if (foundObject.Count > 0)
            {
                SelectTopMostButton(foundObject);
            }
        }
    }

    public void ShowMainMenuPanel(bool active) 
    {
        TogglePanelActive(MainMenuPanel, active);
    }

    public void ShowLoadingPanel(bool active)
    {
        TogglePanelActive(LoadingPanel, active);
    }

    public void ShowNewGamePanel(bool active)
    {
        TogglePanelActive(NewGamePanel, active);
    }

    public void ShowRandomGamePanel(bool active)
    {
        TogglePanelActive(CustomGamePanel, active);
    }

    public void ShowCreditsPanel(bool active)
    {
        TogglePanelActive(CreditsPanel, active);
    }

    public void ShowSelectStagePanel(bool active)
    {
        TogglePanelActive(SelectStagePanel, active);
    }

    public void ShowOptionsPanel(bool active)
    {
        TogglePanelActive(OptionsPanel, active);
    }

    public bool IsOptionsPanelShowing()
    {
        return OptionsPanel.activeSelf;
    }

    /// <summary>
    /// The text is replaced only when showing with a non-empty message; otherwise the last message
    /// stays.
    /// </summary>
    public void ShowPopupPanel(bool active, string message = "") 
    {
        if(active && !string.IsNullOrEmpty(message))
        {
            PopupPanelText.GetComponent<TextMeshProUGUI>().text = message;
        }
        TogglePanelActive(PopupPanel, active);
    }
    
    /// <summary>
    /// Showing with a non-empty infoType requires a narration, whose Source becomes the header and
    /// whose Text becomes the body; infoType must be one of the Info_ keys, or the method throws
    /// before the panel changes. Showing with an empty infoType reopens whatever was displayed
    /// last.
    /// </summary>
    public void ShowInfoPanel(bool active, string infoType = "", Narration narr = null)
    {
        if (active && !string.IsNullOrEmpty(infoType))
        {
            if (narr == null)
            {
                throw new System.ArgumentNullException(nameof(narr));
            }

            TextMeshProUGUI tmInfoPanelHeader = TextInfoHeader.GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI tmInfoPanelBody = TextInfoBody.GetComponent<TextMeshProUGUI>();
            if (infoType == Info_Overdrive)
            {
                ImageInfo.sprite = PUPIconOverdrive;
            }
            else if (infoType == Info_EMP)
            {
                ImageInfo.sprite = PUPIconEMP;
            }
            else if (infoType == Info_Extender)
            {
                ImageInfo.sprite = iconExtender;
            }
            else if (infoType == Info_Disruptor)
            {
                ImageInfo.sprite = PUPIconDisruptor;
            }
            else if (infoType == Info_Hack)
            {
                ImageInfo.sprite = PUPIconHack;
            }
            else if (infoType == Info_Automation)
            {
                ImageInfo.sprite = PUPIconAutomatic;
            }
            else
            {
                throw new System.ArgumentException(nameof(infoType));
            }
            
            tmInfoPanelHeader.text = narr.Source;
            tmInfoPanelBody.text = narr.Text;
        }
        TogglePanelActive(InfoPanel, active);
    }

    public bool IsInfoShowing()
    {
        return InfoPanel.activeSelf;
    }

    public GameObject GetCurrentPanel() {
        return CurrentPanel;
    }

    public void ShowPUPMenuPanel(bool active)
    {
        UIRightHUDPanel.SetActive(active);
    }

    public bool IsPopUp()
    {
        return PopupPanel.activeSelf;
    }

    public bool IsHUDMenuShowing()
    {
        return LeftHUDPanel.activeSelf;
    }

    public bool IsLoadingPanelShowing()
    {
        return LoadingPanel.activeSelf;
    }

    /* Check if the panels are shown that take inputs rather than from keyboard/joystick 
    ('cos numbers would still be valid behind the UI elements) */
    public bool IsInputUIShowing()
    {
        // True while any of these panels is open: game over, loading, HUD list, popup, options or
        // info. The main menu, new game, select stage, credits and interval panels are not
        // checked.
        return IsGameOverPanelShowing() || IsLoadingPanelShowing() 
            || IsHUDMenuShowing() || IsPopUp() || IsOptionsPanelShowing() || IsInfoShowing();
    }

    public bool IsIntervalPanelShowing()
    {
        return Interval_Panel.activeSelf;
    }

    /// <summary>
    /// Goes through TogglePanelActive, so opening the HUD list also selects its first tagged
    /// button.
    /// </summary>
    public void ToggleHUDMenu() 
    {
        var showing = IsHUDMenuShowing();
        TogglePanelActive(LeftHUDPanel, !showing);
    }

    public bool IsGameOverPanelShowing()
    {
        return GameOverPanel.activeSelf;
    }

    /* The simple loading screen with buttons */
    public void SetLoading()
    {
        // Disable info text until loaded
        TextPopulation.SetActive(false);
        TextResupply.SetActive(false);
        TextTech.SetActive(false);
        TextIntel.SetActive(false);
        TextShips.SetActive(false);

        // A non-interactable button is the "not loaded" state that IsLoaded and AnimateLoading
        // read, until SetLoaded sets it back.
        LoadingButton.interactable = false;
        LoadingButText.GetComponent<TextMeshProUGUI>().text = "Stand by...";
        TextLevel.GetComponent<TextMeshProUGUI>().text = "Welcome, cadet Manual<BR><BR>Scanning...";

        // Show the loading screen
        ShowLoadingPanel(true);
    }

    /// <summary>
    /// Hides the menu, HUD and game-over panels with SetActive directly, bypassing
    /// TogglePanelActive, so CurrentPanel keeps its old value. Credits, custom game, narration UI
    /// and the right container are left as they are.
    /// </summary>
    public void CloseAll()
    {
        MainMenuPanel.SetActive(false);
        LoadingPanel.SetActive(false);
        NewGamePanel.SetActive(false);
        SelectStagePanel.SetActive(false);
        OptionsPanel.SetActive(false);
        PopupPanel.SetActive(false);
        InfoPanel.SetActive(false);
        UIRightHUDPanel.SetActive(false);
        LeftHUDPanel.SetActive(false);
        LoadingPanel.SetActive(false);
        Interval_Panel.SetActive(false);
        GameOverPanel.SetActive(false);
    }

    /* Show the loading panel with important info about the next level */
    public void SetLoadingInfo(int LevelNumber, double Population, LevelState level, GTFormation formation, string intel)
    {
        // Enable them
        TextPopulation.SetActive(true);
        TextResupply.SetActive(true);
        TextTech.SetActive(true);
        TextIntel.SetActive(true);
        TextShips.SetActive(true);

        // Planet number
        TextMeshProUGUI gtLevel = TextLevel.GetComponent<TextMeshProUGUI>();
        // Level 0 is the tutorial and 16 the custom game, as in GetLevelName; any other number is
        // shown as "Intervention # n".
        bool tutorial = LevelNumber == 0;
        bool custom = LevelNumber == 16;
        string assignment = "Solar Sanctuary Security" + "<BR><BR>";
        if (tutorial) // Tutorial
        {
            gtLevel.text = assignment + "Planetary Defence 101";
        }
        else if (custom)
        {
            gtLevel.text = assignment + "Custom Intervention";
        }
        else
        {
            gtLevel.text = assignment + string.Format("Intervention # {0}", LevelNumber.ToString());
        }

        // Ship count display
        gtLevel = TextShips.GetComponent<TextMeshProUGUI>();
        // The tutorial shows a centred notice instead of the ship counts, which are left-aligned.
        if (tutorial) // Tutorial
        {
            gtLevel.text = "Training Simulation Active";
            gtLevel.alignment = TextAlignmentOptions.Center;
        }
        else
        {
            gtLevel.text = string.Format("Attacking Ships : {0} of {1}", level.MaxAttackingShips.ToString(), level.initialShipCount.ToString());
            gtLevel.alignment = TextAlignmentOptions.Left;
        }

        // Tutorial on first level
        gtLevel = TextPopulation.GetComponent<TextMeshProUGUI>();
        // In the tutorial the population text, like the other stat texts below, is blank.
        if (tutorial) Population = 0;
        gtLevel.text = tutorial ? string.Empty : string.Format("Population : {0}", Population.ToString());

        gtLevel = TextResupply.GetComponent<TextMeshProUGUI>();
        gtLevel.text = tutorial ? string.Empty : string.Format("Ship Resupply Runs : {0}", level.shipResupplyRuns.ToString());

        gtLevel = TextTech.GetComponent<TextMeshProUGUI>();
        // Shows how many power-ups the level makes available, as counted by GetPUPCount.
        gtLevel.text = tutorial ? string.Empty : string.Format("Available Tech : {0}", level.GetPUPCount().ToString());

        gtLevel = TextIntel.GetComponent<TextMeshProUGUI>();
        gtLevel.text = tutorial ? string.Empty : intel;

        // Starting at 3 first shows "Stand by...", the same text SetLoading wrote, and the next
        // tick wraps to no dots.
        AnimLoadingIndex = 3;
        gtLevel = LoadingButText.GetComponent<TextMeshProUGUI>();
        // Runs until loading is done; SetLoaded stops it through this handle.
        AnimloadingText = StartCoroutine(AnimateLoading(gtLevel));
    }

    /// <summary>
    /// Cycles four texts every half second: index 3 gives "Stand by...", then 4 wraps to 0 for
    /// "Stand by", then 1, 2, 3, a two-second loop. The loop ends at the first check after IsLoaded
    /// becomes true.
    /// </summary>
    private IEnumerator AnimateLoading(TextMeshProUGUI textmeshPro)
    {
        while (!IsLoaded())
        {
            if (AnimLoadingIndex > 3) AnimLoadingIndex = 0;

            if (AnimLoadingIndex == 0)
            {
                textmeshPro.text = "Stand by";
            }
            else if (AnimLoadingIndex == 1)
            {
                textmeshPro.text = "Stand by.";
            }
            else if (AnimLoadingIndex == 2)
            {
                textmeshPro.text = "Stand by..";
            }
            else if (AnimLoadingIndex == 3)
            {
                textmeshPro.text = "Stand by...";
            }
            AnimLoadingIndex++;
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Enables and focuses the Engage button, then stops the dots.
    /// </summary>
    public void SetLoaded()
    {
        // Enable the button
        LoadingButton.interactable = true;
        LoadingButton.Select();
        // The coroutine is stopped so no later tick writes "Stand by" over "Engage"; the null
        // check covers a SetLoaded with no SetLoadingInfo before it.
        if(AnimloadingText != null) StopCoroutine(AnimloadingText);
        LoadingButText.GetComponent<TextMeshProUGUI>().text = "Engage";
    }

    public bool IsLoaded()
    {
        return LoadingButton.interactable;
    }

    public bool IsFading()
    {
        return fading;
    }

    /// <summary>
    /// Resets the overlay to opaque black first, as BeginFade only changes the alpha channel.
    /// </summary>
    public void BeginFadeToBlack()
    {
        UIBlackImage.color = Color.black;
        BeginFade(true);
    }

    /// <summary>
    /// Keeps the overlay's current RGB, so the fade-in starts from black only if the image is
    /// already black.
    /// </summary>
    public void BeginFadeInToScene()
    {
        BeginFade(false);
    }

    /// <summary>
    /// Sets the starting alpha and direction (0 and +1 to black, 1 and -1 to scene), writes that
    /// alpha, and activates the overlay at once so the first frame already shows it.
    /// </summary>
    private void BeginFade(bool toBlack)
    {
        fadeToBlack = toBlack;
        fading = true;
        if (fadeToBlack)
        {
            fadeAlpha = 0.0f;
            fadeDir = 1;
        }
        else
        {
            fadeAlpha = 1.0f;
            fadeDir = -1;
        }
        var color = UIBlackImage.color;
        color.a = fadeAlpha;
        UIBlackImage.color = color;
        UIBlackImageGO.SetActive(true);
    }

    // called in update at start of frame when fading is true (just did a BeginFade before)
    public float DoFading()
    {
        // Example at 60 fps: deltaTime is about 0.0167, so each step is about 0.0133 and a full
        // fade takes about 75 frames, or 1.25 seconds.
        fadeAlpha += fadeDir * (fadeSpeed * Time.deltaTime);
        // Clamping makes the alpha land exactly on 0 or 1, so the equality test below is reached.
        fadeAlpha = Mathf.Clamp01(fadeAlpha);

        Color color = UIBlackImage.color;
        color.a = fadeAlpha;
        UIBlackImage.color = color;

        // When we are done...
        if ((fadeToBlack && fadeAlpha == 1) || (!fadeToBlack && fadeAlpha == 0))
        {
            // just fade out the fade image
            fading = false;
            // After a fade to black the overlay stays active and opaque, so the screen stays
            // covered until a fade in.
            if (!fadeToBlack) UIBlackImageGO.SetActive(false);
        }
        // The caller gets the new alpha, for example to fade audio alongside.
        return fadeAlpha;
    }

    /// <summary>
    /// 16 is the custom game; any other number, 0 included, becomes "Intervention # n".
    /// </summary>
    private string GetLevelName(int level) {
        if (level == 16) return "Custom Intervention";
        return string.Format("Intervention # {0}", level.ToString());
    }

    /// <summary>
    /// Shows the game-over panel in its won or lost form. A win fills the stats panel and the star
    /// rating; a loss only switches to the lost panel here, its texts coming from SetGameLost.
    /// Needs InitHUD to have found the game-over children.
    /// </summary>
    public void SetGameOver(bool won, LevelCompletion levelCompletion)
    {
        // Turn off the user interface Right Panel
        UIRightHUDPanel.SetActive(false);

        StatsPanel.SetActive(won);
        LostPanel.SetActive(!won);

        PostGameWonNextButton.SetActive(won);
        if (won)
        {
            // After a win the main menu offers the continue button.
            IncludeContinueButton(true);
            // Message
            GOTextMessage.GetComponent<TextMeshProUGUI>().text = 
                string.Format("{0} successful", GetLevelName(levelCompletion.Level));

            // Kills
            GOTextMissiles.GetComponent<TextMeshProUGUI>().text = "Missiles Fired : " + levelCompletion.MissilesFired;
            GOTextBombs.GetComponent<TextMeshProUGUI>().text = "Bombs destroyed : " + levelCompletion.BombsDestroyed;

            // Casuaulties
            GOTextPopulation.GetComponent<TextMeshProUGUI>().text = "Human casualties : " + levelCompletion.HumanCasualties;
            GOTextPods.GetComponent<TextMeshProUGUI>().text = "Escape Pods lost : " + levelCompletion.DestroyedPods + " / " 
                + levelCompletion.LaunchedPods;

            // Destruction
            GOTextCities.GetComponent<TextMeshProUGUI>().text = "Surviving Cities : " + levelCompletion.CitiesEnd + " / "
                + levelCompletion.CitiesStart;
            GOTextTech.GetComponent<TextMeshProUGUI>().text = "Surviving Tech Hubs : " + levelCompletion.TechEnd + " / "
                + levelCompletion.TechStart;
            GOTextSilos.GetComponent<TextMeshProUGUI>().text = "Surviving Defence Silos : " + levelCompletion.SilosEnd + " / "
                + levelCompletion.SilosStart;
            GOTextShips.GetComponent<TextMeshProUGUI>().text = "Remaining Attack Ships : " + levelCompletion.ShipsEnd + " / "
                + levelCompletion.ShipsStart;

            // Grading now
            double SavedPercent; bool S1, S2, S3;
            // StaticLogic works out the survival percentage and the three star flags; each star is
            // shown and its empty twin hidden, or the other way round.
            StaticLogic.SetCompletionStars(levelCompletion, out SavedPercent, out S1, out S2, out S3);

            Star1.SetActive(S1);
            Star2.SetActive(S2);
            Star3.SetActive(S3);
            Star1_none.SetActive(!S1);
            Star2_none.SetActive(!S2);
            Star3_none.SetActive(!S3);

            // The percentage is printed with default double formatting, with no rounding applied
            // here.
            GOTextRemark.GetComponent<TextMeshProUGUI>().text = SavedPercent.ToString() + " % Survival Rate";
        }

        // At the end switch on the game over stats panel
        TogglePanelActive(GameOverPanel, true);
    }

    /// <summary>
    /// Only fills texts and shows no panel; SetGameOver with won false does that. A loss in
    /// SetGameOver writes none of these texts, so the two can be called in either order.
    /// </summary>
    public void SetGameLost(LevelLostInfo levelLostInfo)
    {
        // Message
        GOTextMessage.GetComponent<TextMeshProUGUI>().text = string.Format("{0} failed", GetLevelName(levelLostInfo.Level));

        // Explanation
        GOTextRemark.GetComponent<TextMeshProUGUI>().text = levelLostInfo.Reason;

        // Stats
        GOTextGTs.GetComponent<TextMeshProUGUI>().text = 
            "Remaining Ground Colonies : " + levelLostInfo.GTCount;
        GOTextRemainingShips.GetComponent<TextMeshProUGUI>().text = 
            "Remaining Ships : " + levelLostInfo.ShipsCount;
        GOTextResupplies.GetComponent<TextMeshProUGUI>().text = 
            "Remaining Resupply Runs : " + levelLostInfo.ResupplyCount;
    }

    /// <summary>
    /// Matches the selected power-up by its name string; GetSelected must return a power-up, since
    /// Name is read without a null check.
    /// </summary>
    public void UpdateSelectedPUP(PowerUpManager powerUpManager)
    {
        // Selected PUP's appear with full alpha, while the rest are half alpha
        PowerUp puSelected = powerUpManager.GetSelected();
        
        UpdatePUPAlpha(puSelected.Name == "Overdrive", ImageOverdrive);
        UpdatePUPAlpha(puSelected.Name == "EMP", ImageEMP);
        UpdatePUPAlpha(puSelected.Name == "Disruptor", ImageFFDisruptor);
        UpdatePUPAlpha(puSelected.Name == "Ship Hack", ImageHack);
        UpdatePUPAlpha(puSelected.Name == "Target Extender", ImageExtendPanel);
        UpdatePUPAlpha(puSelected.Name == "Automation", ImageAutomatic);
    }

    /// <summary>
    /// Selected power-ups get alpha 1 and the others 0.5; RGB is kept.
    /// </summary>
    private void UpdatePUPAlpha(bool fullAlpha, Image img)
    {
        Color color = img.color;
        color.a = fullAlpha ? 1f : 0.5f;
        img.color = color;
    }
    
    /// <summary>
    /// Flashes the energy bar empty and full 10 times, 0.2 seconds each, 4 seconds in total, and
    /// then restores the real energy level.
    /// </summary>
    public IEnumerator AnimateEnergyBar(PowerUpManager powerUpManager)
    {
        animatingEnergyBar = true;
        for (int j = 0; j < 10; j++)
        {
            ImageEnergy.fillAmount = 0;
            yield return new WaitForSeconds(0.2f);
            // Set to full
            ImageEnergy.fillAmount = 1f;
            yield return new WaitForSeconds(0.2f);
        }
        animatingEnergyBar = false;
        ImageEnergy.fillAmount = powerUpManager.GetEnergy();
    }
    
    /* The main update function for the HUD - buttons and narration text...*/
    public void UpdateHUDPanel(PowerUpManager powerUpManager, NarrationManager narrationManager, List<GroundTarget> gts, List<Ship> ships,
        float instructorTime, float mannyTime)
    {
        // UI section for Power Ups
        if (!animatingEnergyBar) ImageEnergy.fillAmount = powerUpManager.GetEnergy();

        // Charges are read by the same power-up names that IsLocked takes in InitHUD; hidden
        // panels are skipped.
        if (PanelOverdrive.activeSelf) ImageOverdrive.fillAmount = powerUpManager.GetCharge("Overdrive");
        if (PanelEMP.activeSelf) ImageEMP.fillAmount = powerUpManager.GetCharge("EMP");
        if (PanelAutomatic.activeSelf)
        {
            ImageAutomatic.fillAmount = powerUpManager.GetCharge("Automation");
            // While automated, the cancel icon appears only once ReadyToCancel is true, and until
            // then the previous sprite stays; the normal icon returns as soon as automation ends.
            // The disruptor and hack panels below follow the same rule.
            if (powerUpManager.IsAutomated)
            {
                if (powerUpManager.ReadyToCancel("Automation"))
                {
                    ButAutomaticImage.sprite = PUPIconCancel;
                }
            }
            else
            {
                ButAutomaticImage.sprite = PUPIconAutomatic;
            }
        }

        if (PanelFFDisruptor.activeSelf)
        {
            ImageFFDisruptor.fillAmount = powerUpManager.GetCharge("Disruptor");

            // The countdown text is shown only while shields are disrupted, and it is filled from
            // PowerUpManager.
            tmFFDisruptorGO.SetActive(powerUpManager.IsShieldsDisrupted());
            if (powerUpManager.IsShieldsDisrupted())
            {
                tmFFDisruptor.text = powerUpManager.GetRemainingShieldsDisruptedTime();
                if (powerUpManager.ReadyToCancel("Disruptor"))
                {
                    ButFFDisruptorImage.sprite = PUPIconCancel;
                }
            }
            else
            {
                ButFFDisruptorImage.sprite = PUPIconDisruptor;
            }
        }

        if (PanelHack.activeSelf)
        {
            ImageHack.fillAmount = powerUpManager.GetCharge("Ship Hack");

            tmHackGO.SetActive(powerUpManager.IsHackActive());
            if (powerUpManager.IsHackActive())
            {
                tmHack.text = powerUpManager.GetRemainingHackTime();
                if (powerUpManager.ReadyToCancel("Ship Hack"))
                {
                    ButHackImage.sprite = PUPIconCancel;
                }
            }
            else
            {
                ButHackImage.sprite = PUPIconHack;
            }
        }

        // Update all the silos and cities in the HUD - they can change state
        foreach (GUIHUDButton gtButton in GTButtons)
        {
            // Each button scans the target list for its own actor id and stops at the first match;
            // a button with no match is left unchanged.
            foreach (GroundTarget gt in gts)
            {
                if (gtButton.ActorID == gt.ID())
                {
                    // A destroyed target only disables its button, so its fill and colour stay as
                    // last set.
                    if (gt.IsDestroyed)
                    {
                        // If yet to be disabled (if not already)
                        if (gtButton.ButtonScript.IsInteractable())
                        {
                            gtButton.ButtonScript.interactable = false;
                        }
                    }
                    else
                    {
                        // shield strength filled circle
                        if (gt.IsSilo())
                        {
                            // Only silos change circle colour, showing whether highlighting is on;
                            // other targets keep the prefab colour.
                            gtButton.ProgressCircle.color = gt.IsHighlightingOn() ? GroundTarget.SiloActiveColor : GroundTarget.SiloColor;
                        }
                        gtButton.ProgressCircle.fillAmount = gt.ShieldStrengthRatio();

                        // Update shield layer alphas for this GT
                        gtButton.ApplyCircleAlpha(gt.GetCurrentLayerEnergy());
                    }
                    break;
                }
            }
        }

        // Update all the Enemies in the HUD - they can change state
        foreach (GUIHUDButton shipButton in ShipButtons)
        {
            foreach (Ship ship in ships)
            {
                if (shipButton.ActorID == ship.ID())
                {
                    // A destroyed ship is handled once: the button is disabled, the shield circle
                    // emptied and the ammo bar hidden, and the interactable check stops it
                    // repeating.
                    if (ship.IsDestroyed)
                    {
                        // If yet to be disabled (if not already)
                        if (shipButton.ButtonScript.IsInteractable())
                        {
                            shipButton.ButtonScript.interactable = false;
                            shipButton.ProgressCircle.fillAmount = 0;
                            if (shipButton.AmmoBar != null) shipButton.AmmoBar.enabled = false;
                        }
                    }
                    else
                    {
                        // Asteroids keep their prefab colour; other ships show grey while
                        // resupplying, else their shield colour.
                        if (!ship.IsAsteroid)
                        {
                            // Re-supplying colour (grey, otherwise set by ship)
                            if (ship.ReSupplying)
                            {
                                shipButton.ProgressCircle.color = Color.gray;
                            }
                            else
                            {
                                shipButton.ProgressCircle.color = ship.ShieldUpColour();
                            }
                        }

                        // shield strength filled circle
                        shipButton.ProgressCircle.fillAmount = ship.ShieldStrengthRatio();

                        if (shipButton.AmmoBar != null)
                            shipButton.AmmoBar.fillAmount = ship.AmmoRatio();
                    }
                    break;
                }
            }
        }

        // Enable the icons if it has time on it
        if (IconInstructorGO.activeSelf != (instructorTime > 0))
        {
            // SetActive is called only when visibility changes; the time shows with one decimal,
            // so 3.456 becomes "3.5".
            IconInstructorGO.SetActive(instructorTime > 0);
        }
        if(instructorTime > 0)
        {
            tmIconInstructor.text = instructorTime.ToString("0.0");
        }

        if (IconMannyGO.activeSelf != (mannyTime > 0))
        {
            IconMannyGO.SetActive(mannyTime > 0);
        }
        if(mannyTime > 0)
        {
            tmIconManny.text = mannyTime.ToString("0.0");
        }

        // Update the narration boxes for left and right
        UpdateNarrations(narrationManager);
    }

    /// <summary>
    /// Shows or hides the narration panel and updates both sides. When both narrations are null the
    /// sides are not updated, so their stored codes and boxes stay as they were until a side next
    /// gets a narration or CleanUp runs.
    /// </summary>
    public void UpdateNarrations(NarrationManager narrationManager)
    {
        // If both new and old are null, don't show
        if (narrationManager.ActiveNarrationLeft == null && narrationManager.ActiveNarrationRight == null)
        {
            if (NarrationUI_Panel.activeSelf)
            {
                NarrationUI_Panel.SetActive(false);
            }
        }
        else
        {
            if (!NarrationUI_Panel.activeSelf)
            {
                NarrationUI_Panel.SetActive(true);
            }

            // Text animation runs only above quality level 1, that is from the third entry of the
            // quality list up.
            bool animateText = QualitySettings.GetQualityLevel() > 1;

            // Update both sides maybe
            UpdateNarrationUI(narrationManager.ActiveNarrationLeft, GUINarrationLeft, ref NarrationCodeLeft, animateText);
            UpdateNarrationUI(narrationManager.ActiveNarrationRight, GUINarrationRight, ref NarrationCodeRight, animateText);
        }
    }

    /// <summary>
    /// Handles three cases for one side: null hides the side and clears its code; a new code shows
    /// the boxes, sets portrait and text, optionally animates it and stores the code; the same code
    /// fades the side by fadeSpeed × deltaTime per call. CurrentCode is passed by ref so the
    /// caller's field is the one updated.
    /// </summary>
    private void UpdateNarrationUI(Narration ActiveNarration, GUINarration sideNarration, ref string CurrentCode, bool animateText)
    {
        // If null and not showing already, make sure it is not shown
        if (ActiveNarration == null)
        {
            if (sideNarration.CoRouteAnimateText != null)
                StopCoroutine(sideNarration.CoRouteAnimateText);

            // Only the character image is checked; the other three parts are always hidden and
            // shown together with it.
            if (sideNarration.GO_Character_Image.activeSelf)
            {
                sideNarration.GO_Character_Image.SetActive(false);
                sideNarration.GO_Character_Profile.SetActive(false);
                sideNarration.GO_Text_Box.SetActive(false);
                sideNarration.GO_Text.SetActive(false);
            }
            CurrentCode = string.Empty;
        }
        else
        {
            // Any difference? either show new or ignore
            if (CurrentCode != ActiveNarration.Code)
            {
                // We aren't animating this text anymore after this
                if (sideNarration.CoRouteAnimateText != null)
                    StopCoroutine(sideNarration.CoRouteAnimateText);

                // Setup new state etc
                sideNarration.GO_Character_Image.SetActive(true); // Box
                sideNarration.GO_Character_Profile.SetActive(true);
                sideNarration.GO_Text_Box.SetActive(true);
                sideNarration.GO_Text.SetActive(true);
                // Resets the fade left over from the previous narration on this side.
                sideNarration.SetOpaque();

                // profile pic
                sideNarration.GO_Character_Image.GetComponent<Image>().sprite = GetProfilePic(ActiveNarration.Source);

                // Message
                TextMeshProUGUI gtMessage = sideNarration.GO_Text.GetComponent<TextMeshProUGUI>();
                gtMessage.text = ActiveNarration.Text;
                gtMessage.ForceMeshUpdate();
                // The coroutine handle is stored on the side so a later narration or a null can
                // stop it.
                if (animateText)
                {
                    PanelManager.HideVisibleCharacters(gtMessage);
                    sideNarration.CoRouteAnimateText = StartCoroutine(PanelManager.AnimateVertexColors(gtMessage));
                }

                CurrentCode = ActiveNarration.Code;
            }
            else
            {
                // Same narration still showing, so fade it
                sideNarration.IncreaseTransparency(fadeSpeed * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Only the exact source "Instructor" gets that portrait; any other source gets the default
    /// one.
    /// </summary>
    private Sprite GetProfilePic(string Source)
    {
        if (Source == "Instructor")
        {
            return SpriteInstructor;
        }
        else
        {
            return SpriteManny;
        }
    }

    private Sprite GetExtendedPic(bool extended)
    {
        if (extended)
        {
            return iconExtended;
        }
        else
        {
            return iconUnExtended;
        }
    }

    /// <summary>
    /// Loads a LevelParse into the custom-game form. GUICustom is created on first use and reused
    /// after. For each power-up the Allow flag decides whether it may be on at all: when disallowed
    /// the checkbox is false, otherwise it is the inverse of the file's locked flag, so AllowEMP
    /// true and PUP_Locked_EMP true gives pUP_EMP false. All other fields are copied across
    /// unchanged.
    /// </summary>
    public void RefreshCustomValuesOnUI(LevelParse customFile, bool AllowOverdrive, bool AllowEMP, bool AllowExtender,
        bool AllowDisruptor, bool AllowHack, bool AllowAutomatic)
    {
        currentCustomFile = customFile;

        if (gUICustom == null)
        {
            gUICustom = new GUICustom(customScrollingPanel);
        }

        // The allowed states are applied before the checkbox values below.
        gUICustom.SetPUP_Allowed_Automatic(AllowAutomatic);
        gUICustom.SetPUP_Allowed_Disruptor(AllowDisruptor);
        gUICustom.SetPUP_Allowed_EMP(AllowEMP);
        gUICustom.SetPUP_Allowed_Extender(AllowExtender);
        gUICustom.SetPUP_Allowed_Hack(AllowHack);
        gUICustom.SetPUP_Allowed_Overdrive(AllowOverdrive);
        // Make sure any PUP not allowed restrictions also affect the UI
        if (!AllowOverdrive)
        {
            gUICustom.pUP_Overdrive = false;
        }
        else
        {
            gUICustom.pUP_Overdrive = !currentCustomFile.PUP_Locked_Overdrive;
        }

        if (!AllowEMP)
        {
            gUICustom.pUP_EMP = false;
        }
        else
        {
            gUICustom.pUP_EMP = !currentCustomFile.PUP_Locked_EMP;
        }

        if (!AllowExtender)
        {
            gUICustom.pUP_Extender = false;
        }
        else
        {
            gUICustom.pUP_Extender = !currentCustomFile.PUP_Locked_Extender;
        }

        if (!AllowDisruptor)
        {
            gUICustom.pUP_Disruptor = false;
        }
        else
        {
            gUICustom.pUP_Disruptor = !currentCustomFile.PUP_Locked_Disruptor;
        }

        if (!AllowHack)
        {
            gUICustom.pUP_Hack = false;
        }
        else
        {
            gUICustom.pUP_Hack = !currentCustomFile.PUP_Locked_Hack;
        }

        if (!AllowAutomatic)
        {
            gUICustom.pUP_Automatic = false;
        }
        else
        {
            gUICustom.pUP_Automatic = !currentCustomFile.PUP_Locked_Automatic;
        }

        // Plain copies from the file into the form, one field each; GetCustomValuesFromUI copies
        // the same fields back.
        gUICustom.planetType = currentCustomFile.planetType;
        gUICustom.NoiseType = currentCustomFile.noiseType;
        gUICustom.FractalType = currentCustomFile.fractalType;
        gUICustom.Frequency = currentCustomFile.frequency;
        gUICustom.Octaves = currentCustomFile.octaves;
        gUICustom.Lacunarity = currentCustomFile.lacunarity;
        gUICustom.Gain = currentCustomFile.gain;
        gUICustom.Seed = currentCustomFile.Seed;
        gUICustom.Intel = currentCustomFile.Intel;
        gUICustom.InitialSong = currentCustomFile.InitialSong;
        gUICustom.PlanetRadius = currentCustomFile.PlanetRadius;
        gUICustom.CloudConcentration = currentCustomFile.CloudConcentration;
        gUICustom.CloudStormSpinStrength = currentCustomFile.CloudStormSpinStrength;
        gUICustom.CraterCoverage = currentCustomFile.CraterCoverage;
        gUICustom.AllowEscapePods = currentCustomFile.AllowEscapePods;
        gUICustom.ShowMoon = currentCustomFile.ShowMoon;
        gUICustom.ShowAsteroids = currentCustomFile.ShowAsteroids;
        gUICustom.SunDistance = currentCustomFile.SunDistance;
        gUICustom.SunName = currentCustomFile.SunName;
        gUICustom.Formation = currentCustomFile.Formation;
        gUICustom.shipsExpelGTs = currentCustomFile.shipsExpelGTs;
        gUICustom.shipDefenceOn = currentCustomFile.shipDefenceOn;
        gUICustom.bombReRouteOn = currentCustomFile.bombReRouteOn;
        gUICustom.dodgybombsOn = currentCustomFile.dodgybombsOn;
        gUICustom.shipKamikazee = currentCustomFile.ShipKamikazee;
        gUICustom.ManualTargetting = currentCustomFile.ManualTargetting;
        gUICustom.gTShieldLayers = currentCustomFile.GTShieldLayers;
        gUICustom.initialShipCount = currentCustomFile.initialShipCount;
        gUICustom.maxAttackingShips = currentCustomFile.MaxAttackingShips;
        gUICustom.encroachingShips = currentCustomFile.EncroachingShips;
        gUICustom.shipAmmo = currentCustomFile.ShipAmmo;
        gUICustom.shipSalvoNum = currentCustomFile.ShipSalvoNum;
        gUICustom.shipResupplyRuns = currentCustomFile.shipResupplyRuns;
        gUICustom.shipsFireDelayTime = currentCustomFile.ShipsFireDelayTime;
        gUICustom.shipSalvoDelay = currentCustomFile.ShipSalvoDelay;
    }

    /// <summary>
    /// Writes the form values into the LevelParse from the last RefreshCustomValuesOnUI and returns
    /// that same object, so the caller's copy changes in place. Locks are the inverse of the
    /// checkboxes, so a disallowed power-up, whose checkbox was forced false, comes back locked. If
    /// RefreshCustomValuesOnUI never ran, both fields are null and this throws.
    /// </summary>
    public LevelParse GetCustomValuesFromUI() {
        currentCustomFile.PUP_Locked_Automatic = !gUICustom.pUP_Automatic;
        currentCustomFile.PUP_Locked_Overdrive = !gUICustom.pUP_Overdrive;
        currentCustomFile.PUP_Locked_EMP = !gUICustom.pUP_EMP;
        currentCustomFile.PUP_Locked_Extender = !gUICustom.pUP_Extender;
        currentCustomFile.PUP_Locked_Disruptor = !gUICustom.pUP_Disruptor;
        currentCustomFile.PUP_Locked_Hack = !gUICustom.pUP_Hack;
        currentCustomFile.planetType = gUICustom.planetType;
        currentCustomFile.noiseType = gUICustom.NoiseType;
        currentCustomFile.fractalType = gUICustom.FractalType;
        currentCustomFile.frequency = gUICustom.Frequency;
        currentCustomFile.octaves = gUICustom.Octaves;
        currentCustomFile.lacunarity = gUICustom.Lacunarity;
        currentCustomFile.gain = gUICustom.Gain;
        currentCustomFile.Seed = gUICustom.Seed;
        currentCustomFile.Intel = gUICustom.Intel;
        currentCustomFile.InitialSong = gUICustom.InitialSong;
        currentCustomFile.PlanetRadius = gUICustom.PlanetRadius;
        currentCustomFile.CloudConcentration = gUICustom.CloudConcentration;
        currentCustomFile.CloudStormSpinStrength = gUICustom.CloudStormSpinStrength;
        currentCustomFile.CraterCoverage = gUICustom.CraterCoverage;
        currentCustomFile.AllowEscapePods = gUICustom.AllowEscapePods;
        currentCustomFile.ShowMoon = gUICustom.ShowMoon;
        currentCustomFile.ShowAsteroids = gUICustom.ShowAsteroids;
        currentCustomFile.SunDistance = gUICustom.SunDistance;
        currentCustomFile.SunName = gUICustom.SunName;
        currentCustomFile.Formation = gUICustom.Formation;
        currentCustomFile.shipsExpelGTs = gUICustom.shipsExpelGTs;
        currentCustomFile.shipDefenceOn = gUICustom.shipDefenceOn;
        currentCustomFile.bombReRouteOn = gUICustom.bombReRouteOn;
        currentCustomFile.dodgybombsOn = gUICustom.dodgybombsOn;
        currentCustomFile.ShipKamikazee = gUICustom.shipKamikazee;
        currentCustomFile.ManualTargetting = gUICustom.ManualTargetting;
        currentCustomFile.GTShieldLayers = gUICustom.gTShieldLayers;
        currentCustomFile.initialShipCount = gUICustom.initialShipCount;
        currentCustomFile.MaxAttackingShips = gUICustom.maxAttackingShips;
        currentCustomFile.EncroachingShips = gUICustom.encroachingShips;
        currentCustomFile.ShipAmmo = gUICustom.shipAmmo;
        currentCustomFile.ShipSalvoNum = gUICustom.shipSalvoNum;
        currentCustomFile.shipResupplyRuns = gUICustom.shipResupplyRuns;
        currentCustomFile.ShipsFireDelayTime = gUICustom.shipsFireDelayTime;
        currentCustomFile.ShipSalvoDelay = gUICustom.shipSalvoDelay;

        return currentCustomFile;
    }

    /// <summary>
    /// Sets the difficulty label, then handles each button under the stage panel, inactive ones
    /// included, whose name starts with LEVEL_BUTTON. Level 1 is always playable, and level n
    /// becomes playable once level n−1 is in CompletedLevels. Completed levels show their star
    /// panel with stars from StaticLogic.
    /// </summary>
    public void RefreshLevelButtons(Game_Difficulty difficulty, List<LevelCompletion> CompletedLevels)
    {
        // Title
        string diff;
        switch (difficulty)
        {
            case Game_Difficulty.Easy: diff = "Easy"; break;
            case Game_Difficulty.Normal: diff = "Normal"; break;
            // Any difficulty other than Easy or Normal is labelled Hard.
            default: diff = "Hard"; break;
        }
        TextMeshProUGUI CurrentDiff = SelectStagePanel.transform.Find("CurrentDifficulty").gameObject.GetComponent<TextMeshProUGUI>();
        CurrentDiff.text = string.Format("Current Game difficulty: {0}", diff);

        // Buttons and their stars
        Button[] buttons = SelectStagePanel.GetComponentsInChildren<Button>(true);
        int highestLevelUnlocked = -1;
        foreach (Button b in buttons)
        {
            if (b.name.StartsWith(LEVEL_BUTTON))
            {
                // The rest of the name after the prefix must be a number, so "LevelButton_7" gives
                // 7; anything else makes int.Parse throw.
                int level = int.Parse(b.name.Remove(0, LEVEL_BUTTON.Count()));
                
                // Enable and select the highest Intervention unlocked
                b.interactable = (level == 1 || CompletedLevels.Any(l => l.Level == level - 1));
                if (b.interactable && level > highestLevelUnlocked)
                {
                    b.Select();
                }
                
                // The panel on which the stars are on
                LevelCompletion current = CompletedLevels.Where(l => l.Level == level).FirstOrDefault();
                // Each level button needs a "Panel" child holding Star1 to Star3; it shows only
                // when the level has a completion record, and if there are several the first one
                // is used.
                Transform StarPanel = b.gameObject.transform.Find("Panel");
                StarPanel.gameObject.SetActive(current != null);

                // Maybe celebrate, calculate and show the stars
                if (current != null)
                {
                    GameObject Star1 = StarPanel.Find("Star1").gameObject;
                    GameObject Star2 = StarPanel.Find("Star2").gameObject;
                    GameObject Star3 = StarPanel.Find("Star3").gameObject;

                    // get star status
                    double SavedPercent; bool S1, S2, S3;
                    StaticLogic.SetCompletionStars(current, out SavedPercent, out S1, out S2, out S3);

                    Star1.SetActive(S1);
                    Star2.SetActive(S2);
                    Star3.SetActive(S3);
                }
            }
        }
    }

    /// <summary>
    /// Walks the children depth first and skips inactive objects together with their whole
    /// subtrees; the parent itself is not tested. It checks activeSelf, so the parent's own state
    /// does not matter.
    /// </summary>
    public static List<GameObject> FindActiveObjectsWithTag(Transform parent, string tag)
    {
        List<GameObject> activeGameObjects = new List<GameObject>();
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                // An exact tag match, checked before descending, so a tagged object and tagged
                // objects under it are all returned.
                if (child.tag == tag)
                {
                    activeGameObjects.Add(child.gameObject);
                }
                if (child.childCount > 0)
                {
                    activeGameObjects.AddRange(FindActiveObjectsWithTag(child, tag));
                }
            }
        }
        return activeGameObjects;
    }

    // Select the top most gameobject
    public void SelectTopMostButton(List<GameObject> gameObjects)
    {
        GameObject topMost = null;

        // Find the top most object which has the highest y-coordinate
        // of the localPosition of its transform.
        foreach (GameObject go in gameObjects)
        {
            // The highest localPosition.y wins and on a tie the first found stays. localPosition
            // is relative to each object's own parent, so heights only compare directly between
            // siblings.
            if (topMost == null || go.transform.localPosition.y > topMost.transform.localPosition.y)
            {
                topMost = go;
            }
        }

        // Select the button.
        if (topMost != null)
        {
            // The chosen object must carry a Button component, or GetComponent returns null and
            // Select throws.
            topMost.GetComponent<Button>().Select();
        }
    }

    /// <summary>
    /// Picks the left or right narration box and the small or large box sprite; SetBoxHeight is
    /// then given that sprite.
    /// </summary>
    public void SetNarrationSize(bool isSmall, bool isLeft)
    {
        GUINarration gui = isLeft ? GUINarrationLeft : GUINarrationRight;
        Sprite sprite = isSmall ? boxSmall : boxLarge;
        gui.SetBoxHeight(sprite);
    }

    /// <summary>
    /// Tech comes first, then city, else silo, the same kinds that AddGTButton uses to pick a
    /// panel.
    /// </summary>
    public Sprite getGTIcon(bool isTech, bool isCity) {
        if (isTech) {
            return IconTech;
        } else {
            if (isCity) return IconCity;
            else return IconSilo;
        }
    }
}
