// The preload scene's world: levels, planet generator and manager with suns and moon, sounds,
// cutscene panels, the camera rig, the input actions and the prefabs the game instantiates.
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Components;
using FluffyUnderware.Curvy.Controllers;
using PAS;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public static partial class PreloadScene
{
    /// <summary>
    /// Each keyboard or mouse element mapped in BuildInput, with its action and the value it gives
    /// (-1 for an axis' negative pole), so the player's commands can name keys too.
    /// </summary>
    public static readonly Dictionary<string, (string action, float value)> Keys = new Dictionary<string, (string, float)>(System.StringComparer.OrdinalIgnoreCase);

    static void BuildWorld(GameManager gm)
    {
        // Root is still inactive while this runs, because Build only activates it after BuildWorld
        // and BuildMenus, so no component added below runs Awake before every field set here is
        // filled in.
        Transform root = Root.transform;

        // Levels 0 (tutorial) to 16 (custom), each with its three states; level.csv fills them in
        LevelManager levelManager = Obj(root, "LevelManager").AddComponent<LevelManager>();
        // ListOf builds indices 0 to NON_STORYMODE_LEVEL, hence the + 1, and each Level's
        // LevelNumber equals its index in GameLevels.
        levelManager.GameLevels = ListOf(LevelManager.NON_STORYMODE_LEVEL + 1, i => new Level
        {
            LevelNumber = i,
            StateEasy = new LevelState(),
            StateMedium = new LevelState(),
            StateHard = new LevelState(),
        });
        gm.levelManager = levelManager;

        // This must come before BuildCameraRig, which reads gm.planetGenerator to find a
        // FastNoiseUnity for the camera's SimulationEntity.
        gm.planetGenerator = BuildPlanetGenerator(root);

        // The sun light shines down onto the planet from above and to the side
        GameObject sunLight = Obj(root, "SunLight", typeof(Light));
        sunLight.transform.rotation = Quaternion.Euler(30f, -40f, 0f);
        // This must be set before BuildCameraRig, which parents the SunCamera to gm.SunLight.
        gm.SunLight = sunLight;

        // PlanetManager.Cleanup uses up its object, so each level gets a copy of this one (layers
        // and suns within)
        GameObject planetManagerGO = Prefab("PlanetManager");
        // The template lives under the inactive Prefabs holder, so its PlanetManager does not wake
        // here, and its layers and suns are in place before any copy of it runs.
        Transform planetLayer = Obj(planetManagerGO.transform, "PlanetLayer").transform;
        Obj(planetLayer, "CloudLayer");
        Obj(planetLayer, "AtmosLayer").AddComponent<AtmosphereRenderer>().material = Mat("PAS/Atmosphere", Color.white);
        Obj(planetManagerGO.transform, "EffectsLayer");
        PlanetManager planetManager = planetManagerGO.AddComponent<PlanetManager>();
        Transform suns = Obj(planetManagerGO.transform, "Suns").transform;
        planetManager.RedSun = Obj(suns, "RedSun", typeof(MeshRenderer));
        planetManager.YellowSun = Obj(suns, "YellowSun", typeof(MeshRenderer));
        planetManager.WhiteSun = Obj(suns, "WhiteSun", typeof(MeshRenderer));
        // The template is kept for later levels, and one copy is made now under Root, so it wakes
        // when Build activates Root.
        gm.PlanetManagerPrefab = planetManagerGO;
        gm.planetManager = Object.Instantiate(planetManagerGO, root).GetComponent<PlanetManager>();

        gm.Moon = Obj(root, "Moon");
        gm.Moon.transform.position = new Vector3(35f, 12f, 45f);
        gm.Moon.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);

        // BuildCameraRig depends on the planet generator and sun light set above, while BuildInput
        // touches only the static Keys table.
        gm.audioManager = BuildAudio(root);
        gm.panelManager = BuildPanelManager(root);
        BuildCameraRig(root, gm);
        BuildInput();
        BuildPrefabs(gm);
    }

    static PlanetGenerator BuildPlanetGenerator(Transform root)
    {
        GameObject go = Obj(root, "PlanetGenerator");
        // Each call adds one more FastNoiseUnity to the same object, so the generator object ends
        // up with four of them, told apart by noiseName.
        FastNoiseUnity Noise(string name, FastNoise.NoiseType type, float frequency, int octaves, FastNoise.FractalType fractal)
        {
            FastNoiseUnity noise = go.AddComponent<FastNoiseUnity>();
            noise.noiseName = name;
            noise.noiseType = type;
            noise.frequency = frequency;
            noise.octaves = octaves;
            noise.fractalType = fractal;
            return noise;
        }
        Noise(PlanetGenerator.name_Noise_Planet, FastNoise.NoiseType.SimplexFractal, 0.01f, 7, FastNoise.FractalType.FBM);
        Noise(PlanetGenerator.name_Noise_Mountain, FastNoise.NoiseType.PerlinFractal, 0.02f, 5, FastNoise.FractalType.RigidMulti);
        Noise(PlanetGenerator.name_Noise_Cloud, FastNoise.NoiseType.SimplexFractal, 0.02f, 5, FastNoise.FractalType.FBM);
        // Cellular is not a fractal noise type in FastNoise, so the octave count and fractal type
        // given here do not shape it.
        Noise(PlanetGenerator.name_Noise_Cell, FastNoise.NoiseType.Cellular, 0.05f, 1, FastNoise.FractalType.FBM);

        PlanetGenerator generator = go.AddComponent<PlanetGenerator>();
        // These colours are shared so that gradients meeting at water or sand use the same tones,
        // for example DeepWater and the start of Earth.
        Color deep = new Color(0.02f, 0.08f, 0.3f), shallow = new Color(0.1f, 0.35f, 0.6f), sand = new Color(0.76f, 0.7f, 0.5f);
        Color grass = new Color(0.2f, 0.5f, 0.15f), rock = new Color(0.4f, 0.35f, 0.3f);
        // Grad makes every key fully opaque and blends colours linearly between keys; for example,
        // Earth at 0.36 lies halfway between shallow at 0.3 and sand at 0.42.
        generator.SurfaceColoringDeepWater = Grad((0f, deep), (1f, shallow));
        // Earth: keys 0 to 2 are the water band, up to the beach
        generator.SurfaceColoringEarth = Grad((0f, deep), (0.3f, shallow), (0.42f, sand), (0.5f, grass), (0.75f, rock), (0.9f, Color.white));
        generator.SurfaceColoringDesert = Grad((0f, new Color(0.5f, 0.3f, 0.15f)), (0.5f, sand), (1f, new Color(0.9f, 0.8f, 0.6f)));
        // Ice: six keys, keys 4 and 5 the frozen lakes' band (initSurfaceColoring)
        generator.SurfaceColoringIce = Grad((0f, new Color(0.5f, 0.6f, 0.7f)), (0.25f, new Color(0.7f, 0.8f, 0.9f)), (0.45f, Color.white),
            (0.6f, new Color(0.85f, 0.9f, 1f)), (0.7f, new Color(0.3f, 0.5f, 0.7f)), (0.78f, new Color(0.6f, 0.75f, 0.9f)));
        // Both keys are white, so the pole colouring is white at every height.
        generator.SurfaceColoringPole = Grad((0f, Color.white), (1f, Color.white));
        generator.SurfaceColoringBase = Grad((0f, new Color(0.2f, 0.2f, 0.2f)), (1f, new Color(0.7f, 0.7f, 0.7f)));
        generator.HeightMapColoring = Grad((0f, Color.black), (1f, Color.white));
        generator.TutorialColoring = Grad((0f, new Color(0.05f, 0.1f, 0.3f)), (1f, new Color(0.2f, 0.6f, 0.9f)));
        // Clouds need alpha, so this gradient is built by hand rather than through Grad. It is
        // transparent up to 0.45 and opaque from 0.75; at 0.6 its alpha blends to 0.5.
        generator.CloudColoring = new Gradient();
        generator.CloudColoring.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(0f, 0.45f), new GradientAlphaKey(1f, 0.75f) });
        // Keyframes made from time and value alone have flat tangents. The curve sits at -1 at 0,
        // rises through zero between 0.6 and 0.85 to 0.3, then settles to 0 at 1.
        generator.CraterCurve = new AnimationCurve(new Keyframe(0f, -1f), new Keyframe(0.6f, -0.3f), new Keyframe(0.85f, 0.3f), new Keyframe(1f, 0f));
        // Moon sides in the order back, bottom, front, left, right, top
        string[] sides = { PlanetGenerator.side_back, PlanetGenerator.side_bottom, PlanetGenerator.side_front, PlanetGenerator.side_left, PlanetGenerator.side_right, PlanetGenerator.side_top };
        // Both lists follow the order of sides, so the albedo and height at the same index belong
        // to the same moon side.
        generator.MoonAlbedos = ListOf(6, i => Tex("Moon_" + sides[i] + "_Albedo"));
        generator.MoonHeights = ListOf(6, i => Tex("Moon_" + sides[i] + "_Height"));
        return generator;
    }

    static AudioManager BuildAudio(Transform root)
    {
        // The sounds list is filled before AudioManager's Awake runs on Root's activation, and
        // that Awake gives each Sound its AudioSource.
        AudioManager audio = Obj(root, "AudioManager").AddComponent<AudioManager>();
        audio.sounds = new List<Sound>();
        void Add(string name, bool loop, bool inGameMusic)
        {
            // Each clip is one second long: 44100 samples at 44100 Hz, one channel, not streamed.
            audio.sounds.Add(new Sound { name = name, clip = AudioClip.Create(name, 44100, 1, 44100, false), loop = loop, inGameMusic = inGameMusic });
        }
        // UI and notification sounds
        foreach (string name in new[] { "UIFocus", "UIClick", "TargetIn", "TargetOut", AudioManager.NotifyLeft, AudioManager.NotifyRight })
        {
            Add(name, false, false);
        }
        // Cutscene songs (PanelManager) and the songs a level can start with (level.csv)
        foreach (string name in new[] { "AreWeSynthsCutscene", "StrikeCutScene", "Cyberpunk", "LastCutScene" })
        {
            // Cutscene songs neither loop nor count as in-game music, so GetInGameSongNames leaves
            // them out.
            Add(name, false, false);
        }
        foreach (string name in new[] { "Orbit", "Defence", "Siege" })
        {
            // Only these three set inGameMusic, so GetInGameSongNames returns Orbit, Defence and
            // Siege in that order, and they loop when PlayMusic starts them.
            Add(name, true, true);
        }
        return audio;
    }

    /// <summary>
    /// Cutscene panels CS1_P1 to CS4_P3 and speech bubbles Instructor_TL ... Manny_BR.
    /// </summary>
    static PanelManager BuildPanelManager(Transform root)
    {
        PanelManager panelManager = Obj(root, "PanelManager").AddComponent<PanelManager>();
        // Both templates sit under the Prefabs holder with a RectTransform and the Image that
        // CSPanel sets its sprite on.
        panelManager.csPanelPrefab = UIPrefab("CSPanel", typeof(Image));
        panelManager.sbPanelPrefab = UIPrefab("SpeechBubble", typeof(Image));
        // CSPanel.GetTextComponent looks for a TextMeshProUGUI among the bubble's children, so the
        // bubble template needs this child.
        Text(panelManager.sbPanelPrefab.transform, "Text");
        panelManager.comicPanelImages = new List<Sprite>();
        for (int cutScene = 1; cutScene <= 4; cutScene++)
        {
            for (int panel = 1; panel <= 3; panel++)
            {
                // Panels go in cutscene-then-panel order, so the index is (cutScene - 1) * 3 +
                // (panel - 1); CS2_P3 lands at 5. CSPanel takes a sprite's name as its
                // CSPanelName.
                panelManager.comicPanelImages.Add(Spr($"CS{cutScene}_P{panel}", 640, 360));
            }
        }
        panelManager.speechbubbleImages = new List<Sprite>();
        foreach (string speaker in new[] { "Instructor", "Manny" })
        {
            foreach (string corner in new[] { "TL", "TR", "BL", "BR" })
            {
                // Bubbles go in speaker-then-corner order, four per speaker, so Manny_BL lands at
                // index 6.
                panelManager.speechbubbleImages.Add(Spr(speaker + "_" + corner, 200, 100));
            }
        }
        return panelManager;
    }

    /// <summary>
    /// The planet turns under the camera by turning PlanetCamRotaterParent, which holds the main
    /// camera and the target cursor (TargetRotaterParent with its TargetQuad).
    /// </summary>
    static void BuildCameraRig(Transform root, GameManager gm)
    {
        GameObject rig = Obj(root, "PlanetCamRotaterParent");
        GameObject cameraGO = Obj(rig.transform, "Main Camera");
        // The MainCamera tag is what lets Camera.main find this camera.
        cameraGO.tag = "MainCamera";
        // The camera sits 40 units back on the rig's local z axis and faces along +z toward the
        // rig's origin, so turning the rig swings it around that point.
        cameraGO.transform.localPosition = new Vector3(0f, 0f, -40f);
        gm.MainCamera = cameraGO.AddComponent<Camera>();

        // Surface tiles follow the camera
        SimulationEntity entity = cameraGO.AddComponent<SimulationEntity>();
        entity.trackingTarget = cameraGO.transform;
        entity.fastNoiseUnity = gm.planetGenerator.GetComponent<FastNoiseUnity>();

        GameObject target = Obj(rig.transform, "TargetRotaterParent");
        GameObject quad = Obj(target.transform, "TargetQuad", typeof(MeshFilter), typeof(MeshRenderer));
        // The cursor quad sits on the same axis, 30 units in front of the camera, and its own
        // parent can turn it apart from the camera rig.
        quad.transform.localPosition = new Vector3(0f, 0f, -10f);
        quad.GetComponent<MeshRenderer>().sharedMaterial = Mat("Unlit/Transparent", Color.white);
        gm.PlanetCamRotaterParent = rig;
        gm.TargetRotaterParent = target;
        gm.TargetQuad = quad;

        // The lens flare faces the camera that renders the sun
        Camera sunCamera = Obj(gm.SunLight.transform, "SunCamera").AddComponent<Camera>();
        // The SunCamera is a child of the sun light and so shares its rotation; LookAtSunCam on
        // the flare is handed that camera.
        Obj(cameraGO.transform, "SunFlare").AddComponent<LookAtSunCam>().SunCamera = sunCamera;
    }

    /// <summary>
    /// One action for each StaticLogic.INPUT_ name, with its keyboard and mouse elements.
    /// </summary>
    static void BuildInput()
    {
        // These short aliases keep each element tuple below on one readable line.
        const ControllerType K = ControllerType.Keyboard, M = ControllerType.Mouse;
        const Pole P = Pole.Positive, N = Pole.Negative;
        void Act(string name, InputActionType type, params (string element, Pole pole, ControllerType controller)[] maps)
        {
            // The action is declared with every element mapped to it before those elements are
            // recorded in Keys.
            ReInput.DeclareAction(name, name, type, maps);
            foreach (var map in maps)
            {
                // The indexer overwrites, so an element named twice (ignoring case) would keep
                // only its last action. Negative poles record -1 and all others 1; for example,
                // "A" maps to (INPUT_SpinHorizontal, -1).
                Keys[map.element] = (name, map.pole == N ? -1f : 1f);
            }
        }
        Act(StaticLogic.INPUT_Cancel, InputActionType.Button, ("Escape", P, K));
        Act(StaticLogic.INPUT_Submit, InputActionType.Button, ("Return", P, K));
        // An action can take several elements; here both Space and the left mouse button fire with
        // value 1.
        Act(StaticLogic.INPUT_Fire, InputActionType.Button, ("Space", P, K), ("Left Mouse Button", P, M));
        Act(StaticLogic.INPUT_AutoSelectClosest, InputActionType.Button, ("Q", P, K), ("Right Mouse Button", P, M));
        Act(StaticLogic.INPUT_AutoCycleThreats, InputActionType.Button, ("Tab", P, K));
        Act(StaticLogic.INPUT_ManualSelect, InputActionType.Button, ("F", P, K), ("Mouse Button 3", P, M));
        Act(StaticLogic.INPUT_FastSpin, InputActionType.Button, ("Left Shift", P, K));
        Act(StaticLogic.INPUT_Menu, InputActionType.Button, ("M", P, K));
        // The mouse wheel is mapped as a button on its positive pole, so Keys records it with
        // value 1.
        Act(StaticLogic.INPUT_CycleTechTools, InputActionType.Button, ("C", P, K), ("Mouse Wheel", P, M));
        Act(StaticLogic.INPUT_ActivateTechTool, InputActionType.Button, ("T", P, K));
        // Axes pair a positive and a negative key, so D gives +1 and A gives -1 on the same
        // action.
        Act(StaticLogic.INPUT_SpinHorizontal, InputActionType.Axis, ("D", P, K), ("A", N, K));
        Act(StaticLogic.INPUT_SpinVertical, InputActionType.Axis, ("W", P, K), ("S", N, K));
        // Mouse axes are mapped on their positive pole only, so Keys lists them with value 1.
        Act(StaticLogic.INPUT_TargetHorizontal, InputActionType.Axis, ("Right Arrow", P, K), ("Left Arrow", N, K), ("Mouse Horizontal", P, M));
        Act(StaticLogic.INPUT_TargetVertical, InputActionType.Axis, ("Up Arrow", P, K), ("Down Arrow", N, K), ("Mouse Vertical", P, M));
    }

    /// <summary>
    /// The prefabs, with the components their classes ask for (see GroundTarget, Ship, Projectile,
    /// LeadingTarget and PowerUpManager).
    /// </summary>
    static void BuildPrefabs(GameManager gm)
    {
        // Ground targets: a shield shell (ForceField on a renderer), sound, collider, its flat base
        // and its icon
        GameObject GroundTarget(string name)
        {
            // Ground target templates are built under the inactive Prefabs holder; copies made
            // from them come out active.
            GameObject go = Prefab(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.GetComponent<MeshRenderer>().sharedMaterial = Mat("Custom/ForceField", Color.white);
            go.AddComponent<ForceField>();
            go.AddComponent<AudioSource>();
            go.AddComponent<SphereCollider>();
            // Mat's third argument sets _Emission, so the flat base gets 0 where the other
            // materials get the default of 1.
            Obj(go.transform, "BaseFlat", typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = Mat("Standard", Color.white, 0f);
            // The icon child starts inactive, so a fresh copy shows no icon until something
            // activates it.
            Obj(go.transform, "IconGO", typeof(SpriteRenderer)).SetActive(false);
            return go;
        }
        // Silo, City and Tech come from the same builder and differ only in name.
        gm.SiloPrefab = GroundTarget("Silo");
        gm.CityPrefab = GroundTarget("City");
        gm.TechPrefab = GroundTarget("Tech");

        // A ship moves on its spline; its first child is the shielded hull
        gm.ShipPrefab = Prefab("Ship", typeof(SplineController), typeof(AudioSource));
        // The hull is named Vfx and is the ship's first child, carrying a red force field.
        GameObject hull = Obj(gm.ShipPrefab.transform, "Vfx", typeof(MeshFilter), typeof(MeshRenderer));
        hull.GetComponent<MeshRenderer>().sharedMaterial = Mat("Custom/ForceField", Color.red);
        hull.AddComponent<ForceField>();
        gm.ShipSplinePrefab = Prefab("ShipSpline", typeof(CurvySpline));

        // Bombs and missiles: moved on a spline, the first child the glowing head with its trail
        GameObject Projectile(string name, Color color)
        {
            GameObject go = Prefab(name, typeof(SplineController), typeof(AudioSource), typeof(BoxCollider));
            GameObject head = Obj(go.transform, "Vfx", typeof(Light), typeof(TrailRenderer), typeof(MeshFilter), typeof(MeshRenderer));
            Material material = Mat("Particles/Additive", color);
            // Mat already sets _Color; the additive particle shader reads its tint from
            // _TintColor, so the colour is set there as well.
            material.SetColor("_TintColor", color);
            head.GetComponent<MeshRenderer>().sharedMaterial = material;
            Gradient trail = new Gradient();
            // The trail keeps one colour along its length and fades in alpha from 1 at its start
            // to 0 at its end, so it is at 0.5 halfway.
            trail.SetKeys(new[] { new GradientColorKey(color, 0f), new GradientColorKey(color, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            head.GetComponent<TrailRenderer>().colorGradient = trail;
            return go;
        }
        // Bombs and missiles share one build and differ only in name and colour, red for bombs and
        // white for missiles.
        gm.BombPrefab = Projectile("Bomb", Color.red);
        gm.MissilePrefab = Projectile("Missile", Color.white);
        // The projectile spline carries a LineRenderer along with a CurvyLineRenderer, so its path
        // can be drawn.
        gm.ProjectileSplinePrefab = Prefab("ProjectileSpline", typeof(CurvySpline), typeof(LineRenderer), typeof(CurvyLineRenderer));

        gm.LeadingTargetPrefab = Prefab("LeadingTarget", typeof(MeshFilter), typeof(MeshRenderer));
        gm.LeadingTargetPrefab.GetComponent<MeshRenderer>().sharedMaterial = Mat("Custom/Blast", Color.white);
        gm.LeadingTargetPrefab.AddComponent<LeadingTarget>();

        gm.EscapePodPrefab = Prefab("EscapePod", typeof(MeshFilter), typeof(MeshRenderer));
        gm.ExplosionPrefab = Prefab("Explosion", typeof(Light), typeof(AudioSource));
        gm.PUPEffectPrefab = Prefab("PUPEffect", typeof(PSMeshRendererUpdater));
        // Names are numbered from one, so index 0 is Asteroid1 and index 4 is Asteroid5.
        gm.AsteroidPrefabs = ListOf(5, i => Prefab("Asteroid" + (i + 1), typeof(MeshFilter), typeof(MeshRenderer)));
    }
}
