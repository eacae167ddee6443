/*
 * Builds a cube-sphere planet: for each of six cube faces it makes a grid mesh whose vertices are
 * pushed onto a sphere, with heights from cloned FastNoise generators, random craters, gradient
 * vertex colours and polar snow blended in. Initialise must come first: it builds the TextureJob
 * pool, finds and seeds the four noise components, restores the scene gradients and picks mesh and
 * texture sizes from the quality level. BeginGeneratingPlanet then builds the planet faces and can
 * clone them into a loading layer. ContinueGeneratingPlanet adds cloud faces and starts coroutines
 * that borrow pooled jobs for planet, cloud and bump textures. A polling coroutine raises
 * OnFullPlanetGenerated once every texture is set, and Cleanup destroys all sides and jobs and
 * nulls the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rewired;

using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Random = UnityEngine.Random;


public class PlanetGenerator : MonoBehaviour
{
    /// <summary>
    /// When true, Start generates a planet straight away, and the full-planet event is not raised
    /// at the end.
    /// </summary>
    public bool EditorMode;

    #region Directions

    /// <summary>
    /// Face names; they are used both to choose cube geometry and as the keys that find a side in
    /// the side lists.
    /// </summary>
    public const string side_bottom = "Bottom";
    public const string side_top = "Top";
    public const string side_left = "Left";
    public const string side_right = "Right";
    public const string side_front = "Front";
    public const string side_back = "Back";
    /// <summary>
    /// Each value must match the noiseName of one FastNoiseUnity component on this object, or
    /// Initialise leaves that noise unset.
    /// </summary>
    public const string name_Noise_Planet = "PlanetNoise";
    public const string name_Noise_Mountain = "MountainNoise";
    public const string name_Noise_Cloud = "CloudNoise";
    public const string name_Noise_Cell = "CellNoise";

    #endregion


    #region Planet

    public float PlanetRadius = 10;

    

    #endregion

    #region Clouds

    [Range(0, 1)] public float CloudConcentration = 0.5f;
    public float CloudStormSpinStrength = 0.6f;
    public float CloudStormSize = 0.3f;

    #endregion


    #region Craters

    [Range(0, 1)] public float CraterCoverage = 0.5f;

    #endregion

    #region Quality

    /// <summary>
    /// Quality indices compared in Initialise: below Medium uses the smallest sizes, below VeryHigh
    /// the middle sizes, and anything else the largest.
    /// </summary>
    public const int QualityIndexVeryLow = 0;
    public const int QualityIndexLow = 1;
    public const int QualityIndexMedium = 2;
    public const int QualityIndexHigh = 3;
    public const int QualityIndexVeryHigh = 4;
    public const int QualityIndexUltra = 5;

    /// <summary>
    /// Cells per face row for meshes and pixel widths for textures; Initialise overwrites these
    /// from the quality level.
    /// </summary>
    private int _numCellsInPlanetRow = 200;
    private int _numCellsInCloudRow = 100;
    private int _textureResolutionPlanet = 512;
    private int _textureResolutionCloud = 512;

    #endregion


    #region Planet shaders and textures
    public Gradient SurfaceColoringDeepWater;
    public Gradient SurfaceColoringEarth;
    public Gradient SurfaceColoringDesert;
    public Gradient SurfaceColoringIce;
    public Gradient SurfaceColoringPole;
    public Gradient SurfaceColoringBase;
    public Gradient HeightMapColoring;
    public Gradient TutorialColoring;
    private bool CubeOnly;
    public PlanetType PlanetType;
    public static Vector4 AtmosSnowy = new Vector4(9.0f, 9.0f, 9.0f, 1.0f);  // full reflection of the spectrum
    /// <summary>
    /// The Color values convert to Vector4 with their components as given, so these can exceed 1.
    /// </summary>
    public static Vector4 AtmosDesert = new Color(4.0f, 3.5f, 1.4f, 1.0f);
    public static Vector4 AtmosEarthyBlue = new Color(8.0f, 8.0f, 8.5f, 1.0f);
    public static Vector4 AtmosDeepBlue = new Color(3.0f, 5.0f, 8.0f, 1.0f);
    public static Color32 tutEmissColorStart = new Color32(48, 109, 191, 255);
    public static Color32 tutEmissColorEnd = new Color32(26, 58, 102, 255);
    public Gradient CloudColoring;
    // The scene's own gradients, which each planet starts from
    private Gradient sceneCloudColoring;
    private Gradient sceneSurfaceColoringEarth;
    public AnimationCurve CraterCurve;
    public List<Texture2D> MoonAlbedos;
    public List<Texture2D> MoonHeights;
    private FastNoiseUnity planetNoise;
    private FastNoiseUnity cloudNoise;
    private FastNoiseUnity mountainNoise;
    private FastNoiseUnity cellNoise;
    private LevelParse NoiseOverrides;
    #endregion

    #region Threading shared dats

    private List<SphereSide> PlanetSides;
    private List<SphereSide> CloudSides;

    // one copy of Planet without clouds and loading
    private List<SphereSide> LoadingSides; 

    // TextureJobs
    private List<TextureJob> TextureJobs;

    #endregion

    /// <summary>
    /// Height band treated as water, set by initSurfaceColoring and copied onto each planet side;
    /// the upper end also serves as the snow start height.
    /// </summary>
    private float waterColouringStart;
    private float waterColouringEnd;
    private float cloudRadius;
    /// <summary>
    /// Base height above which mountain noise is mixed in by CalculateHeightAtUnitCoord.
    /// </summary>
    private const float cutOff2 = 0.68f;
    public delegate void FullPlanetGeneratedAction();
    /// <summary>
    /// Raised from WaitForFullPlanetGenerated when every texture is set, but only outside editor
    /// mode.
    /// </summary>
    public static event FullPlanetGeneratedAction OnFullPlanetGenerated;
    
    public delegate void PlanetGeneratedAction();
    /// <summary>
    /// Raised by BeginGeneratingPlanet outside editor mode once the planet meshes exist.
    /// </summary>
    public static event PlanetGeneratedAction OnPlanetGenerated;

    void Start()
    {
        // Uses a fixed seed of 1600, the current Unity quality level and the multi-threaded pool;
        // passing a null low-fi parent means no loading sides are made.
        if (EditorMode)
        {
            int qualityIndexRes = QualitySettings.GetQualityLevel();
            string qualityString = QualitySettings.names[qualityIndexRes];
            Debug.Log($"Editor Mode. Quality: {qualityString}");
            Initialise(1600, qualityIndexRes, false);
            BeginGeneratingPlanet(GameObject.Find("PlanetLayer").transform, null);
        }
    }

    public void SetNoiseOverrides(LevelParse lp)
    {
        NoiseOverrides = lp;
    }

    public void Initialise(int Seed, int qualityIndexRes, bool oneThread)
    {
        // Pool size is one job when oneThread is set, otherwise one fewer than the processor count
        // with a floor of one; with 8 processors that gives 7 jobs, with 1 processor it gives 1.
        int threadCount = oneThread ? 1 : Math.Max(1, SystemInfo.processorCount - 1);
        TextureJobs = new List<TextureJob>(threadCount);
        for (var i = 0; i < threadCount; ++i)
        {
            var textureJob = new TextureJob();
            TextureJobs.Add(textureJob);
        }

        // Picks the four noises by name; components with other names are ignored, and if one of
        // the four is absent, its SetSeed call below throws.
        foreach (var unityNoise in GetComponents(typeof(FastNoiseUnity)))
        {
            var fastNoise = (FastNoiseUnity) unityNoise;
            if (fastNoise.noiseName == name_Noise_Planet)
            {
                planetNoise = fastNoise;
            }
            else if (fastNoise.noiseName == name_Noise_Cloud)
            {
                cloudNoise = fastNoise;
            }
            else if (fastNoise.noiseName == name_Noise_Mountain)
            {
                mountainNoise = fastNoise;
            }
            else if (fastNoise.noiseName == name_Noise_Cell)
            {
                cellNoise = fastNoise;
            }
        }

        // Fresh side lists for this planet; any sides held before are only released by Cleanup.
        PlanetSides = new List<SphereSide>();
        LoadingSides = new List<SphereSide>();
        CloudSides = new List<SphereSide>();

        // Seeds all four noise components with the same seed; CloneFastNoise later reads this seed
        // back when no override is given.
        planetNoise.fastNoise.SetSeed(Seed);
        cloudNoise.fastNoise.SetSeed(Seed);
        mountainNoise.fastNoise.SetSeed(Seed);
        cellNoise.fastNoise.SetSeed(Seed);
        // The first call snapshots the scene gradients; every call then restores from that
        // snapshot, so the cloud shift and the Watery shift never stack across planets.
        if (sceneCloudColoring == null)
        {
            sceneCloudColoring = CloneGradient(CloudColoring);
            sceneSurfaceColoringEarth = CloneGradient(SurfaceColoringEarth);
        }
        CloudColoring = CloneGradient(sceneCloudColoring);
        SurfaceColoringEarth = CloneGradient(sceneSurfaceColoringEarth);
        // Both methods read and rewrite the freshly restored gradients, so they must run after the
        // restore and after PlanetType and CloudConcentration are set.
        initSurfaceColoring();
        initCloudConcentration();

        // Example: quality 3 (High) is not below 4, so it takes the middle tier of 300 planet
        // cells, 200 cloud cells and 800 by 600 texture sizes.
        if (qualityIndexRes < QualityIndexMedium)
        {
            _numCellsInPlanetRow = 200;
            _numCellsInCloudRow = 100;
            _textureResolutionPlanet = 512;
            _textureResolutionCloud = 512;
        }
        else if (qualityIndexRes < QualityIndexVeryHigh)
        {
            _numCellsInPlanetRow = 300;
            _numCellsInCloudRow = 200;
            _textureResolutionPlanet = 800;
            _textureResolutionCloud = 600;
        }
        else
        {
            _numCellsInPlanetRow = 400;
            _numCellsInCloudRow = 300;
            _textureResolutionPlanet = 1024;
            _textureResolutionCloud = 768;
        }
    }

    public void BeginGeneratingPlanet(Transform PlanetLayer, Transform LofiPlanet)
    {
        // Planet meshes are built synchronously here; texture work only starts in
        // ContinueGeneratingPlanet.
        GeneratePlanetSides(PlanetLayer);
        if (LofiPlanet != null)
        {
            // The loading copy is made only when a low-fi parent is given; without it LoadingSides
            // stays empty.
            ClonePlanetSides(LofiPlanet, LoadingSides);
        }
        
        // Editor mode skips clouds by passing null and starts texturing at once; otherwise
        // texturing waits for a ContinueGeneratingPlanet call and subscribers are told the meshes
        // exist.
        if (EditorMode)
        {
            ContinueGeneratingPlanet(null);
        }
        else
        {
            PlanetGenerator.OnPlanetGenerated();

        }
    }

    public void ApplyMoonTextures()
    {
        // Index i maps to the names in alphabetical order, Back, Bottom, Front, Left, Right, Top,
        // so MoonAlbedos and MoonHeights need six entries in that order.
        for (int i = 0; i < 6; i++)
        {
            string side = side_back;
            if (i == 1) side = side_bottom;
            else if (i == 2) side = side_front;
            else if (i == 3) side = side_left;
            else if (i == 4) side = side_right;
            else if (i == 5) side = side_top;
            // Looks up the loading side by name, so LoadingSides must hold a side for each face;
            // First throws when none matches, as after a BeginGeneratingPlanet call with no low-fi
            // parent.
            SphereSide SideToModify = LoadingSides.Where(t => t.Side == side).First();
            SideToModify.SetShaderTextures(MoonAlbedos[i], null, MoonHeights[i]);
        }

    }

    public void ContinueGeneratingPlanet(Transform CloudLayer)
    {
        // Cloud faces are built only with a layer to hold them and when NeedsCLouds allows; with
        // no cloud sides, no cloud jobs start and the completion check skips clouds.
        if(CloudLayer != null && NeedsCLouds())
        {
            GenerateCloudSides(CloudLayer);
        }
        GenerateTextures();
    }

    Gradient GetPlanetSurfaceColoring()
    {
        // EarthLike, Watery and any other type not listed fall back to SurfaceColoringEarth.
        switch(PlanetType)
        {
            case PlanetType.Snowy: return SurfaceColoringIce;
            case PlanetType.Desert: return SurfaceColoringDesert;
            case PlanetType.Moon: return SurfaceColoringBase;
            case PlanetType.Virtual: return TutorialColoring;
            default: return SurfaceColoringEarth;
        }
    }

    Gradient GetSurfaceColoringPole(PlanetType pPlanetType, string pSide)
    {
        // Only the Top and Bottom faces of EarthLike and Watery planets get the pole gradient; a
        // null result turns snow off in SetColorIfIsSnow.
        if (pPlanetType == PlanetType.EarthLike
            || pPlanetType == PlanetType.Watery)
        {
            if (pSide == side_top
                || pSide == side_bottom)
            {
                return SurfaceColoringPole;
            }
        }

        return null;
    }


    bool NeedsCLouds()
    {
        // Clouds need a positive concentration and any type but Moon.
        return CloudConcentration > 0
            && !(PlanetType == PlanetType.Moon);
    }

    void initCloudConcentration()
    {
        // Runs once per restore from Initialise; calling it again would shift the already shifted
        // keys a second time.
        GradientColorKey[] newColorKeys = new GradientColorKey[CloudColoring.colorKeys.Length];
        GradientAlphaKey[] newAlphaKeys = new GradientAlphaKey[CloudColoring.alphaKeys.Length];

        // Shifts every key of the scene's cloud gradient by 0.5 minus the concentration. 0.5 leaves
        // it unchanged; 0.8 moves each key 0.3 earlier.
        float conc = 0.5f - CloudConcentration;
        for (int i = 0; i < CloudColoring.colorKeys.Length; i++)
        {
            newColorKeys[i].color = CloudColoring.colorKeys[i].color;
            float newTime = CloudColoring.colorKeys[i].time + conc;
            newColorKeys[i].time = newTime;
        }
        for (int i = 0; i < CloudColoring.alphaKeys.Length; i++)
        {
            newAlphaKeys[i].alpha = CloudColoring.alphaKeys[i].alpha;
            float newTime = CloudColoring.alphaKeys[i].time + conc;
            newAlphaKeys[i].time = newTime;
        }

        CloudColoring.SetKeys(newColorKeys, newAlphaKeys);
    }

    private static Gradient CloneGradient(Gradient gradient)
    {
        // Returning null lets callers clone the pole gradient even for faces that have none.
        if (gradient == null)
            return null;

        // New key arrays are filled so the copy shares no keys with the source; jobs and
        // per-planet edits then change only their own copy.
        Gradient cloneGradient = new Gradient();
        GradientColorKey[] colorKeys = new GradientColorKey[gradient.colorKeys.Length];
        GradientAlphaKey[] alphaKeys = new GradientAlphaKey[gradient.alphaKeys.Length];

        for (int i = 0; i < gradient.colorKeys.Length; i++)
        {
            colorKeys[i].color = gradient.colorKeys[i].color;
            colorKeys[i].time = gradient.colorKeys[i].time;
        }

        for (int i = 0; i < gradient.alphaKeys.Length; i++)
        {
            alphaKeys[i].alpha = gradient.alphaKeys[i].alpha;
            alphaKeys[i].time = gradient.alphaKeys[i].time;
        }

        cloneGradient.SetKeys(colorKeys, alphaKeys);
        return cloneGradient;
    }

    void initSurfaceColoring()
    {
        // Key indices whose times mark the water band: keys 0 and 2 by default, keys 4 and 5 for
        // Snowy.
        int thisSet = 0;
        int nextSet = 2;

        // Moon, Desert and Virtual fall through both branches and keep the empty band of 0 to 0.
        waterColouringStart = 0f;
        waterColouringEnd = 0f;

        if (PlanetType == PlanetType.EarthLike
            || PlanetType == PlanetType.Watery)
        {
            //edit gradient to normal
            GradientColorKey[] newColorKeys = new GradientColorKey[SurfaceColoringEarth.colorKeys.Length];

            // Example: a key 2 at time 0.4 becomes 0.55 on a Watery planet, giving a water band of
            // 0 to 0.55; with fewer than three keys the end stays 0.
            for (int i = 0; i < SurfaceColoringEarth.colorKeys.Length; i++)
            {
                newColorKeys[i].color = SurfaceColoringEarth.colorKeys[i].color;
                float newTime = SurfaceColoringEarth.colorKeys[i].time;
                if (PlanetType == PlanetType.Watery)
                    newTime += 0.15f;
                newColorKeys[i].time = newTime;

                if (i == nextSet)
                {
                    waterColouringEnd = newTime;
                }
            }
            // Rewrites this planet's copy of the scene's SurfaceColoringEarth with the Watery shift
            // of 0.15.
            SurfaceColoringEarth.SetKeys(newColorKeys, SurfaceColoringEarth.alphaKeys);
        }
        else if (PlanetType != PlanetType.Moon 
            && PlanetType != PlanetType.Desert
            && PlanetType != PlanetType.Virtual)
        {
            // Snowy and any type not excluded above take the band from its own gradient's key
            // times without changing the gradient.
            if (PlanetType == PlanetType.Snowy)
            {
                thisSet = 4;
                nextSet = 5;
            }

            var planetSurfaceColoring = GetPlanetSurfaceColoring();
            for (int i = 0; i < planetSurfaceColoring.colorKeys.Length; i++)
            {
                float time = planetSurfaceColoring.colorKeys[i].time;
                if(i == thisSet)
                {
                    waterColouringStart = time;
                }
                else if (i == nextSet)
                {
                    waterColouringEnd= time;
                }
            }
        }
    }

    public static bool SetHeightIfIsWater(ref float height, float waterColourHeightStart, float waterColourHeightEnd)
    {
        // The band is inclusive at both ends; the result is true for any height inside it.
        if (height >= waterColourHeightStart &&
                    height <= waterColourHeightEnd)
        {
            // A band starting at 0 (EarthLike and Watery) flattens everything inside it to the
            // band's top: with band 0 to 0.55 a height of 0.3 becomes 0.55; a band with a non-zero
            // start leaves the height as is.
            if (waterColourHeightStart == 0)
            {
                height = waterColourHeightEnd;
            }

            return true;
        }

        return false;
    }

    void ClonePlanetSides(Transform Parent, List<SphereSide> sides)
    {
        // Must run after GeneratePlanetSides, since it copies whatever PlanetSides holds at that
        // moment.
        foreach (SphereSide planetSide in PlanetSides)
        {
            SphereSide newSide = CloneSphereSideMesh(Parent, planetSide);
            sides.Add(newSide);
        }
    }

    void GeneratePlanetSides(Transform PlanetLayer)
    {
        // Generate six sides
        SphereSide planetSides = GenerateSphereSideMesh(PlanetLayer, side_front, false);
        PlanetSides.Add(planetSides);

        SphereSide planetSideTop = GenerateSphereSideMesh(PlanetLayer, side_top, false);
        PlanetSides.Add(planetSideTop);

        SphereSide planetSideBottom = GenerateSphereSideMesh(PlanetLayer, side_bottom, false);
        PlanetSides.Add(planetSideBottom);

        SphereSide planetSideLeft = GenerateSphereSideMesh(PlanetLayer, side_left, false);
        PlanetSides.Add(planetSideLeft);

        SphereSide planetSideRight = GenerateSphereSideMesh(PlanetLayer, side_right, false);
        PlanetSides.Add(planetSideRight);

        SphereSide planetSideBack = GenerateSphereSideMesh(PlanetLayer, side_back, false);
        PlanetSides.Add(planetSideBack);
    }

    void GenerateCloudSides(Transform CloudLayer)
    {
        // Generate six sides
        SphereSide CloudSideFront = GenerateSphereSideMesh(CloudLayer, side_front, true);
        CloudSides.Add(CloudSideFront);

        SphereSide CloudSideTop = GenerateSphereSideMesh(CloudLayer, side_top, true);
        CloudSides.Add(CloudSideTop);

        SphereSide CloudSideBottom = GenerateSphereSideMesh(CloudLayer, side_bottom, true);
        CloudSides.Add(CloudSideBottom);

        SphereSide CloudSideLeft = GenerateSphereSideMesh(CloudLayer, side_left, true);
        CloudSides.Add(CloudSideLeft);

        SphereSide CloudSideRight = GenerateSphereSideMesh(CloudLayer, side_right, true);
        CloudSides.Add(CloudSideRight);

        SphereSide CloudSideBack = GenerateSphereSideMesh(CloudLayer, side_back, true);
        CloudSides.Add(CloudSideBack);
    }

    void GenerateTextures()
    {
        // Starts up to 18 coroutines that all compete for the pooled jobs; each takes the first
        // free job on the frame it asks.
        foreach (SphereSide planetSide in PlanetSides)
        {
            StartCoroutine(GenerateSideTexturesThreaded(planetSide, TextureJob.TextureJobType.Planet));
        }
        foreach (SphereSide planetSide in CloudSides)
        {
            StartCoroutine(GenerateSideTexturesThreaded(planetSide, TextureJob.TextureJobType.Cloud));
        }
        // Bump coroutines are started last, and each waits for every planet base texture after
        // taking its job.
        foreach (SphereSide planetSide in PlanetSides)
        {
            StartCoroutine(GenerateSideTexturesThreaded(planetSide, TextureJob.TextureJobType.Bump));
        }
        // Polls until all the texture kinds started above report done.
        StartCoroutine(WaitForFullPlanetGenerated());
    }

    bool IsAllBaseTexturesSet()
    {
        // Checks planet sides only; it is the gate that holds bump jobs back.
        foreach (SphereSide planetSide in PlanetSides)
        {
            if (!planetSide.IsBaseTextureSet)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// After this every list is null, so Initialise must run again before any other generation call
    /// or SetPlanetEmission.
    /// </summary>
    public void Cleanup()
    {
        foreach (var side in LoadingSides)
        {
            side.Destroy();
        }
        foreach (var side in PlanetSides)
        {
            side.Destroy();
        }
        foreach (var side in CloudSides)
        {
            side.Destroy();
        }
        foreach (TextureJob textureJob in TextureJobs)
        {
            textureJob.Destroy();
        }
        TextureJobs.Clear();
        TextureJobs = null;
        PlanetSides.Clear();
        PlanetSides = null;
        CloudSides.Clear();
        CloudSides = null;
        LoadingSides.Clear();
        LoadingSides = null;
    }

    bool IsAllTexturesSet()
    {
        // Planet sides need both base and normal textures; cloud sides need only a base texture.
        foreach (var side in PlanetSides)
        {
            if (!side.IsBaseTextureSet || !side.IsNormalTextureSet)
            {
                return false;
            }
        }
        foreach (var side in CloudSides)
        {
            if (!side.IsBaseTextureSet)
            {
                return false;
            }
        }
        return true;
    }
  
    System.Collections.IEnumerator WaitForFullPlanetGenerated()
    {
        // Checks once per frame.
        while (!IsAllTexturesSet())
        {
            yield return null;
        }
        if (!EditorMode)
        {
            OnFullPlanetGenerated();
        }
    }

    bool GetAvailableTextureJob(ref TextureJob foundJob)
    {
        // Coroutines run on the main thread, so marking the job assigned here keeps any other
        // coroutine from taking it; when all jobs are busy the result is false and foundJob is
        // unchanged.
        foreach (TextureJob job in TextureJobs)
        {
            if (!job.IsJobAssigned)
            {
                job.IsJobAssigned = true;
                foundJob = job;
                return true;
            }
        }

        return false;
    }

    static FastNoise CloneFastNoise(FastNoiseUnity fastNoiseUnity, LevelParse noiseOverrides)
    {
        // Makes an independent generator so each mesh or job gets its own instance.
        var fastNoise = new FastNoise(1337); // Initial seed overriden later.
        // A non-null override replaces seed, frequency, interpolation, noise type, octaves,
        // lacunarity, gain and fractal type; the cellular settings and perturb amplitude always
        // come from the component.
        fastNoise.SetSeed(noiseOverrides == null ? fastNoiseUnity.fastNoise.GetSeed() : noiseOverrides.Seed);
        fastNoise.SetFrequency(noiseOverrides == null ? fastNoiseUnity.frequency : noiseOverrides.frequency);
        fastNoise.SetInterp(noiseOverrides == null ? fastNoiseUnity.interp : noiseOverrides.interp);
        fastNoise.SetNoiseType(noiseOverrides == null ? fastNoiseUnity.noiseType : noiseOverrides.noiseType);
        fastNoise.SetFractalOctaves(noiseOverrides == null ? fastNoiseUnity.octaves : noiseOverrides.octaves);
        fastNoise.SetFractalLacunarity(noiseOverrides == null ? fastNoiseUnity.lacunarity : noiseOverrides.lacunarity);
        fastNoise.SetFractalGain(noiseOverrides == null ? fastNoiseUnity.gain : noiseOverrides.gain);
        fastNoise.SetFractalType(noiseOverrides == null ? fastNoiseUnity.fractalType : noiseOverrides.fractalType);
        fastNoise.SetCellularDistanceFunction(fastNoiseUnity.cellularDistanceFunction);
        fastNoise.SetCellularReturnType(fastNoiseUnity.cellularReturnType);
        fastNoise.SetCellularJitter(fastNoiseUnity.cellularJitter);
        fastNoise.SetCellularDistance2Indicies(fastNoiseUnity.cellularDistanceIndex0, fastNoiseUnity.cellularDistanceIndex1);
        // A lookup noise is wired in only when the component has one assigned.
        if (fastNoiseUnity.cellularNoiseLookup)
        {
            fastNoise.SetCellularNoiseLookup(fastNoiseUnity.cellularNoiseLookup.fastNoise);
        }
        fastNoise.SetGradientPerturbAmp(fastNoiseUnity.gradientPerturbAmp);
        return fastNoise;
    }

    System.Collections.IEnumerator GenerateSideTexturesThreaded(SphereSide side, TextureJob.TextureJobType textureJobType)
    {
        TextureJob textureJob = null;
        // Waits one frame at a time until a pool job is free.
        while (!GetAvailableTextureJob(ref textureJob))
        {
            yield return null;
        }

        switch (textureJobType)
        {
            case TextureJob.TextureJobType.Planet:
                // Top Colouring
                side.waterReflectivness = 0.38f;
                Gradient WaterSurface = null;
                // Gradients are cloned so the job works on its own copies; the deep-water gradient
                // is passed without a copy.
                Gradient SurfaceColoringPole = CloneGradient(GetSurfaceColoringPole(PlanetType, side.Side));
                Gradient CurrentColoring = CloneGradient(GetPlanetSurfaceColoring());
                Gradient HeightMapColour = CloneGradient(HeightMapColoring);
                if (PlanetType == PlanetType.EarthLike
                    || PlanetType == PlanetType.Watery)
                {
                    WaterSurface = SurfaceColoringDeepWater;
                    side.waterReflectivness = 0.46f;
                }
                if (PlanetType == PlanetType.Watery)
                {
                    side.waterReflectivness = 0.56f;
                }

                side.waterColouringStart = waterColouringStart;
                side.waterColouringEnd = waterColouringEnd;

                // Moon, Desert and Virtual planets get no extra land shine.
                side.increaseLandShine = PlanetType != PlanetType.Moon
                    && PlanetType != PlanetType.Desert
                    && PlanetType != PlanetType.Virtual;

                // Virtual planets get the cell noise alone; others get the planet noise, with any
                // overrides, plus the mountain noise.
                SetClonedNoises(out var planet, out var mountain, NoiseOverrides);
                textureJob.PrepareJobParams_Planet(side,
                    CurrentColoring,
                    WaterSurface,
                    SurfaceColoringPole,
                    HeightMapColour,
                    _textureResolutionPlanet,
                    planet,
                    mountain);
                break;
            case TextureJob.TextureJobType.Cloud:
                // Cloud noise never takes the level overrides.
                var cloudColoring = CloneGradient(CloudColoring);
                textureJob.PrepareJobParams_Cloud(side,
                    cloudColoring,
                    _textureResolutionCloud,
                    CloudStormSpinStrength,
                    CloudStormSize,
                    CloneFastNoise(cloudNoise, null));
                break;
            case TextureJob.TextureJobType.Bump:
                // The job is already held while this waits, so bump work begins only once all six
                // planet base textures are set.
                while (!IsAllBaseTexturesSet())
                {
                    yield return null;
                }
                textureJob.PrepareJobParams_Bump(side, _textureResolutionPlanet);
                break;
        }
        textureJob.Start();
        // Keeps this coroutine alive until the job's own wait coroutine finishes.
        yield return StartCoroutine(textureJob.WaitFor());
    }

    SphereSide CloneSphereSideMesh(Transform parent, SphereSide sphereSide)
    {
        // Instantiate copies the mesh asset, so the loading layer can be changed without touching
        // the planet mesh.
        return new SphereSide(parent, sphereSide.Side, $"{parent.gameObject.name}_{sphereSide.Name}_clone")
        {
            RenderMesh = Instantiate(sphereSide.RenderMesh)
        };
    }

    SphereSide GenerateSphereSideMesh(Transform parent, string side, bool isCloudLayer)
    {
        var layerName = isCloudLayer ? "Cloud" : "Planet";
        var sphereSide = new SphereSide(parent, side, $"{layerName}_{side}")
        {
            IsVirtualPlanet = PlanetType == PlanetType.Virtual
        };

        // Only planet faces get craters, and only with positive coverage; each face gets its own
        // crater set and its own copy of the crater curve.
        if (!isCloudLayer && (CraterCoverage > 0))
        {
            // Crater placement uses UnityEngine.Random, which the seed given to Initialise does
            // not touch.
            sphereSide.Craters = GenerateCraters(_textureResolutionPlanet, CraterCoverage);
            AnimationCurve curvecopy = new AnimationCurve();
            Keyframe[] keyFrames = CraterCurve.keys;
            curvecopy.keys = keyFrames;
            sphereSide.Cratercurve = curvecopy; 
        }

        sphereSide.RenderMesh = CreateUnitFlatMesh(sphereSide, isCloudLayer, PlanetRadius);
        // Tangents are built after the mesh so the normals, UVs and triangles they depend on are
        // in place.
        BuildTangents(sphereSide.RenderMesh);
        return sphereSide;
    }

    public static float ApplyCraters(float height, Vector2 planePos, List<Crater> pCraters, AnimationCurve pCratercurve)
    {
        foreach (Crater crater in pCraters)
        {
            // The cheap bounding-rect test comes first; the exact distance check follows.
            if (crater.RectContains(planePos))
            {
                float vectorLength = Vector2.Distance(planePos, crater.CentrePoint);

                if (vectorLength <= crater.Radius)
                {
                    // Gives 1 at the centre and 0 at the rim: with radius 20 and distance 5 it is
                    // 0.75, the curve is read there, scaled by the crater's cutoff and added;
                    // overlapping craters add together.
                    float scaledPosition = 1.0f - (vectorLength / crater.Radius);
                    float lerpedHeight = pCratercurve.Evaluate(scaledPosition);

                    float edgeCut = crater.MergeTimeCutoff;
                    lerpedHeight *= edgeCut;

                    height = MergeAdd(height, lerpedHeight);
                }
            }
        }

        return height;
    }

    public static bool isSnowcap(float height, Vector2 planePos, Crater crater, float minLimit, out float snowValue)
    {
        snowValue = 0f;
        float vectorLength = Vector2.Distance(planePos, crater.CentrePoint);

        if (vectorLength <= crater.Radius)
        {
            float scaledPosition = 1.0f - (vectorLength / crater.Radius);
            // Scales the radial position by height times 2, so at the centre a height of 0.5 gives
            // 1 and lower ground gives less.
            float smoothPosition = scaledPosition * height / 0.5f;

            //snowcaps have their distance to the start of colouring transitiona and the 0.5f border scaled to the colouring boundary
            float oldMin = 0.0f;
            float oldMax = (1.0f - minLimit);
            float newMin = oldMin;
            float newMax = 1.0f - oldMin;
            // With oldMin and newMin at 0 and newMax at 1 this is (smooth - minLimit) / (1 -
            // minLimit): for minLimit 0.4 and smooth 0.6 it gives 0.333, and smooth 1 gives 1.
            float normalValue = (smoothPosition - minLimit) * (newMax - newMin) / (oldMax - oldMin) + newMin;

            snowValue = EasingFunction.EaseOutCirc(0.0f, 1.0f, Mathf.Min(normalValue, 1.0f));

            // Snow exists only where the scaled value reaches the limit; snowValue is still
            // written when it does not.
            return smoothPosition >= minLimit;
        }
        return false;
    }

    Mesh CreateUnitFlatMesh(SphereSide sphereSide, bool isCloudLayer, float planetRadius)
    {
        // Clouds use the cloud gradient and their own noise; the planet uses its type's gradient
        // and the same noise pair as its textures.
        var gradient = isCloudLayer ? CloudColoring : GetPlanetSurfaceColoring();
        var side = sphereSide.Side;
        float radius = planetRadius;
        int numInRow = _numCellsInPlanetRow;
        FastNoise fastNoise1;
        FastNoise fastNoise2;
        if (isCloudLayer)
        {
            // Clouds sit 1% outside the planet radius.
            radius *= 1.01f;
            numInRow = _numCellsInCloudRow;
            fastNoise1 = CloneFastNoise(cloudNoise, null);
            fastNoise2 = null;
        }
        else
        {
            SetClonedNoises(out fastNoise1, out fastNoise2, NoiseOverrides);
        }

        // One extra vertex per row closes the grid: 200 cells give 201 by 201 = 40401 vertices.
        var numInRowWithSeam = numInRow + 1;

        var vertices = new Vector3[numInRowWithSeam * numInRowWithSeam];
        var uvs = new Vector2[vertices.Length];
        var normals = new Vector3[vertices.Length];
        var coloursAlbedo = new Color32[vertices.Length];

        // Maps grid steps into texture pixel space so craters and snow line up with the textures:
        // 512 pixels over 200 cells gives 2.56, so grid x 100 sits at pixel 256.
        float textureCellWidthAndHeight = (float)_textureResolutionPlanet / numInRow;
        Crater snowCapArea = CreateSnowCapArea(_textureResolutionPlanet);
        Gradient ColoringSnowCap = GetSurfaceColoringPole(this.PlanetType, side);

        for (int x = 0, i = 0; x < numInRowWithSeam; x++)
        {
            for (int y = 0; y < numInRowWithSeam; y++, i++)
            {
                // Vertex index runs x-major: i equals x times the row length plus y.
                vertices[i] = Determine3DUnitPosition(side, numInRow, x, y);
                var height = CalculateHeightAtUnitCoord(vertices[i], fastNoise1, fastNoise2);
                Vector2 planePos = new Vector2(x * textureCellWidthAndHeight, y * textureCellWidthAndHeight);

                if (sphereSide.Cratercurve != null)
                {
                    height = ApplyCraters(height, planePos, sphereSide.Craters, sphereSide.Cratercurve);
                }

                // Vertex colour comes from the gradient at the final height, after craters.
                coloursAlbedo[i] = gradient.Evaluate(height);
                
                if (!isCloudLayer)
                {
                    // Snow starts at the top of the water band.
                    SetColorIfIsSnow(coloursAlbedo, i, snowCapArea,  height, planePos, waterColouringEnd, ColoringSnowCap);
                }

                if (CubeOnly)
                {
                    switch (side)
                    {
                        case side_bottom: normals[i] = Vector3.down; break;
                        case side_top: normals[i] = Vector3.up; break;
                        case side_left: normals[i] = Vector3.left; break;
                        case side_right: normals[i] = Vector3.right; break;
                        case side_front: normals[i] = Vector3.back; break;
                        case side_back: normals[i] = Vector3.forward; break;
                        default: throw new ArgumentException("side");
                    }
                }
                else
                {
                    // The normal is the direction on the unit sphere, taken before the radius is
                    // applied.
                    MapCubeToSphere(ref vertices[i]);
                    normals[i] = vertices[i].normalized;
                }

                vertices[i] *= radius;
                uvs[i] = new Vector2((float)x / numInRow, (float)y / numInRow);
            }
        }

        // Two triangles per cell, so 6 indices per cell: 200 cells per row give 240000 indices.
        var numPoints = numInRow * numInRow;
        var triangleArraySize = 6 * numPoints;
        var triangles = new int[triangleArraySize];
        for (var index = 0; index < numPoints; index++)
        {
            // index / numInRow is the grid x and the remainder the grid y, matching the vertex
            // layout above.
            var i = index / numInRow;
            var j = index % numInRow;

            int p1 = Calc1DIndex(numInRowWithSeam, i + 1, j);  // BottomLeft
            int p2 = Calc1DIndex(numInRowWithSeam, i, j);  // TopLeft
            int p3 = Calc1DIndex(numInRowWithSeam, i, j + 1);  // TopRight
            int p4 = Calc1DIndex(numInRowWithSeam, i + 1, j + 1);  // BottomRight
            triangles[6 * index] = p1;

            // With this order the cross product of each triangle's first two edges points away
            // from the cube centre on every face; Bottom, Right and Back need the swapped order
            // because their grids run along the same axes as Top, Left and Front.
            if (side == side_bottom || side == side_right || side == side_back)
            {
                triangles[6 * index + 1] = p3;
                triangles[6 * index + 2] = p2;
            }
            else
            {
                triangles[6 * index + 1] = p2;
                triangles[6 * index + 2] = p3;
            }
            triangles[6 * index + 3] = p1;
            if (side == side_bottom || side == side_right || side == side_back)
            {
                triangles[6 * index + 4] = p4;
                triangles[6 * index + 5] = p3;
            }
            else
            {
                triangles[6 * index + 4] = p3;
                triangles[6 * index + 5] = p4;
            }
        }

        var result = new Mesh();
        // 16-bit indices cannot address this many vertices: 300 cells give 90601 vertices and need
        // 32-bit indices, while 200 cells give 40401 and fit.
        if (vertices.Length >= 65535)
        {
            result.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        }

        result.vertices = vertices;
        result.uv = uvs;
        result.triangles = triangles;
        result.normals = normals;
        result.colors32 = coloursAlbedo;
        result.RecalculateBounds();
        return result;
    }

    void SetClonedNoises(out FastNoise fastNoise1, out FastNoise fastNoise2, LevelParse noiseOverrides)
    {
        // Virtual planets use the cell noise alone with no mountain layer, so
        // CalculateHeightAtUnitCoord returns its base height.
        if (PlanetType == PlanetType.Virtual)
        {
            fastNoise1 = CloneFastNoise(cellNoise, null);
            fastNoise2 = null;
        }
        else
        {
            fastNoise1 = CloneFastNoise(planetNoise, noiseOverrides);
            fastNoise2 = CloneFastNoise(mountainNoise, null);
        }
    }

    public static int Calc1DIndex(int numVerticesInRow, int i, int j)
    {
        // Row-major: with 201 per row, i 2 and j 3 give 405.
        return i * numVerticesInRow + j;
    }

    public static double rangeScale(double unscaledNum, double minAllowed, double maxAllowed, double min, double max)
    {
        // Linear map of [min, max] onto [minAllowed, maxAllowed]: 5 in 0 to 10 mapped onto 0 to 1
        // gives 0.5.
        return (maxAllowed - minAllowed) * (unscaledNum - min) / (max - min) + minAllowed;
    }


    public void MapCubeToSphere(ref Vector3 vPosition)
    {
        // All squares are taken from the input first, so each axis is scaled using the original
        // coordinates.
        var x2 = vPosition.x * vPosition.x;
        var y2 = vPosition.y * vPosition.y;
        var z2 = vPosition.z * vPosition.z;
        // Takes a point on the cube of side 2 to the unit sphere: the corner (1, 1, 1) scales by
        // the square root of 1/3 to about (0.577, 0.577, 0.577), length 1, while a face centre
        // such as (0, 0, -1) stays put.
        vPosition.x *= (float)Math.Sqrt(1.0f - (y2 * 0.5f) - (z2 * 0.5f) + (y2 * z2 / 3.0f));
        vPosition.y *= (float)Math.Sqrt(1.0f - (z2 * 0.5f) - (x2 * 0.5f) + (z2 * x2 / 3.0f));
        vPosition.z *= (float)Math.Sqrt(1.0f - (x2 * 0.5f) - (y2 * 0.5f) + (x2 * y2 / 3.0f));
    }

    public static float FindPlanetHeight(string side, int textureResolution, int x, int y, FastNoise fastNoise1, FastNoise fastNoise2)
    {
        // Using resolution minus one as the step count puts pixel 0 on one cube edge and the last
        // pixel on the other: with 512, x = 511 maps to -1 + 511 / 511 * 2 = 1.
        return CalculateHeightAtUnitCoord(
            Determine3DUnitPosition(side, textureResolution - 1, x, y),
            fastNoise1, fastNoise2
        );
    }

    public static Vector3 Determine3DUnitPosition(string side, float numInRow, int x, int y)
    {
        Vector3 unitBasePosition;
        // Each face starts at a cube corner and steps 2 / numInRow along its two axes; numInRow is
        // a float, so the division is not truncated. Top with 200 cells, x 50 and y 100 gives
        // (-0.5, 1, 0). An unknown side throws.
        switch (side)
        {
            case side_bottom:
                unitBasePosition = new Vector3(-1.0f, -1.0f, -1.0f);
                unitBasePosition.x += x / numInRow * 2;
                unitBasePosition.z += y / numInRow * 2;
                break;
            case side_top:
                unitBasePosition = new Vector3(-1.0f, 1.0f, -1.0f);
                unitBasePosition.x += x / numInRow * 2;
                unitBasePosition.z += y / numInRow * 2;
                break;
            case side_left:
                unitBasePosition = new Vector3(-1.0f, -1.0f, -1.0f);
                unitBasePosition.y += x / numInRow * 2;
                unitBasePosition.z += y / numInRow * 2;
                break;
            case side_right:
                unitBasePosition = new Vector3(1.0f, -1.0f, -1.0f);
                unitBasePosition.y += x / numInRow * 2;
                unitBasePosition.z += y / numInRow * 2;
                break;
            case side_front:
                unitBasePosition = new Vector3(-1.0f, -1.0f, -1.0f);
                unitBasePosition.x += x / numInRow * 2;
                unitBasePosition.y += y / numInRow * 2;
                break;
            case side_back:
                unitBasePosition = new Vector3(-1.0f, -1.0f, 1.0f);
                unitBasePosition.x += x / numInRow * 2;
                unitBasePosition.y += y / numInRow * 2;
                break;
            default:
                throw new ArgumentException("side");
        }

        return unitBasePosition;
    }

    public static float CalculateHeightAtUnitCoord(Vector3 unitPos, FastNoise noise1, FastNoise noise2)
    {
        // Scaling by 100 sets how many noise features fit across the unit cube.
        var pos = unitPos * 100f;

        // Maps a noise value of -1 to 1 onto 0 to 1.
        var height1 = noise1.GetNoise(pos.x, pos.y, pos.z) * 0.5f + 0.5f;

        if (noise2 == null)
        {
            return height1;
        }

        // Mountain noise is sampled only on ground at or above the cutoff, which saves the second
        // lookup elsewhere.
        if (height1 < cutOff2)
        {
            return height1;
        }

        var height2 = noise2.GetNoise(pos.x, pos.y, pos.z) * 0.5f + 0.5f;

        var mergedHeight = MergeGrowthbyHeight(height1, height2, cutOff2);

        return mergedHeight;
    }

    public static float MergeGrowthbyHeight(float height1, float height2, float height1cutoff)
    {
        if (height1 < height1cutoff)
        {
            return height1;
        }
        // Mountains grow with the height above the cutoff: base 0.8, cutoff 0.68 and mountain 0.5
        // give 0.8 + 0.5 * 0.12 = 0.86.
        float delta = height1 - height1cutoff;

        return height1 + ( height2 * delta );
    }


    public static float MergeAveraged(float height1, float height2)
    {
        return ((height1 + height2) / 2.0f);
    }

    public static float MergeFlipped(float height1, float height2, float time, float cutoff)
    {
        // Blends from height1 toward height2 as time rises, then freezes at the cutoff: time 0.2
        // with cutoff 0.5 gives 0.8 * h1 + 0.2 * h2, and time 0.7 gives 0.5 * h1 + 0.5 * h2.
        if (time < cutoff)
        {
            height1 = height1 * (1.0f - time);
            height2 = height2 * time;
        }
        else
        {
            height1 = height1 * (1.0f - cutoff);
            height2 = height2 * cutoff;
        }
        return (height1 + height2);
    }
    public static float MergeAdd(float height1, float height2)
    {
        // Used for craters, whose curve values are added to the terrain height.
        return height1 + height2;
    }


    public void BuildTangents(Mesh theMesh)
    {
        int vertCount = theMesh.vertexCount;

        Vector3[] pos = theMesh.vertices;
        Vector3[] nor = theMesh.normals;
        Vector2[] uvs = theMesh.uv;

        int[] tris = theMesh.triangles;
        int triCount = tris.Length / 3;

        Vector4[] tan1 = new Vector4[vertCount];
        Vector3[] tanA = new Vector3[vertCount];
        Vector3[] tanB = new Vector3[vertCount];

        int iT = 0;
        for (int t = 0; t < triCount; t++)
        {
            int v1 = tris[iT + 0];
            int v2 = tris[iT + 1];
            int v3 = tris[iT + 2];

            Vector3 p1 = pos[v1];
            Vector3 p2 = pos[v2];
            Vector3 p3 = pos[v3];
            Vector2 w1 = uvs[v1];
            Vector2 w2 = uvs[v2];
            Vector2 w3 = uvs[v3];

            float x1 = p2.x - p1.x;
            float x2 = p3.x - p1.x;
            float y1 = p2.y - p1.y;
            float y2 = p3.y - p1.y;
            float z1 = p2.z - p1.z;
            float z2 = p3.z - p1.z;

            float s1 = w2.x - w1.x;
            float s2 = w3.x - w1.x;
            float t1 = w2.y - w1.y;
            float t2 = w3.y - w1.y;

            // Inverse of the UV-space determinant; together with the position deltas it solves for
            // the directions in which U and V increase across the triangle.
            float r = 1.0f / (s1 * t2 - s2 * t1);

            Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
            Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

            // Each triangle's directions are summed into its three vertices, so a shared vertex
            // averages the triangles around it.
            tanA[v1] += sdir;
            tanA[v2] += sdir;
            tanA[v3] += sdir;

            tanB[v1] += tdir;
            tanB[v2] += tdir;
            tanB[v3] += tdir;

            iT += 3;
        }


        for (int v = 0; v < vertCount; v++)
        {
            Vector3 n = nor[v];
            Vector3 t = tanA[v];

            // Makes the tangent perpendicular to the vertex normal, keeping it in the surface.
            Vector3.OrthoNormalize(ref n, ref t);

            // The w sign records handedness: -1 when the accumulated V direction points against
            // normal cross tangent, else 1.
            tan1[v] = new Vector4(t.x, t.y, t.z, Vector3.Dot(Vector3.Cross(n, t), tanB[v]) < 0.0f ? -1.0f : 1.0f);
        }

        theMesh.tangents = tan1;
    }

    public static Vector4 GetAtmosphereColor(PlanetType planetType)
    {
        switch (planetType)
        {
            case PlanetType.Snowy: return PlanetGenerator.AtmosSnowy;
            case PlanetType.Desert: return PlanetGenerator.AtmosDesert;
            case PlanetType.EarthLike: return PlanetGenerator.AtmosEarthyBlue;
            case PlanetType.Watery: return PlanetGenerator.AtmosDeepBlue;
            // Moon, Virtual and any other type fall back to red, which becomes (1, 0, 0, 1).
            default: return Color.red;
        }
    }

    static List<Crater> GenerateCraters(int texRes, float coverage)
    {
        var craters = new List<Crater>();
        // Candidate points sit on a grid stepping a fifth of the texture width; with 512 pixels
        // they start at 102.4 and step by 102.4 while below 512.
        float gridSize = texRes * 0.2f;
        float halfGridSize= gridSize * 0.5f;

        for (float y = gridSize; y < texRes; y += gridSize)
        {
            for (float x = gridSize; x < texRes; x += gridSize)
            {
                // Each grid point is kept with a probability equal to coverage, so 0.5 keeps about
                // half.
                if ((Random.Range(0f, 1f) > coverage))
                {
                    continue;
                }
                // Each crater sits up to half a grid step from its grid point, with a radius from
                // 1.5 to a full step and a cutoff from 0.15 to 0.41.
                Vector2 pos = Random.insideUnitCircle * (Random.Range(1.0f, halfGridSize)) + new Vector2(x, y);
                float degradationTime = Random.Range(0.15f, 0.41f);
                Crater crater = new Crater(pos, Random.Range(1.5f, gridSize), degradationTime);
                craters.Add(crater);
            }
        }
        return craters;
    }

    public static Crater CreateSnowCapArea(int textureResolution)
    {
        // A circle at the face centre whose radius of half the resolution reaches the middle of
        // each edge; the Vector3 becomes a Vector2 by dropping z.
        Vector2 snowCenter = new Vector3(textureResolution * 0.5f, textureResolution * 0.5f);
        return new Crater(snowCenter, textureResolution * 0.5f, 0.0f);
    }

    public static bool SetColorIfIsSnow(Color32[] coloursAlbedo, int i, Crater snowCapArea, float height, Vector2 planePos, float snowStartHeight, Gradient ColoringSnowCap)
    {
        float temperature = 0f;
        // With no pole gradient the snow test is skipped and the colour is left as is.
        bool isSnow = ColoringSnowCap != null
            && isSnowcap(height, planePos, snowCapArea, snowStartHeight, out temperature);

        if (isSnow)
        {
            Color colorSnow = ColoringSnowCap.Evaluate(height);
            // The snow value is the blend weight, so the colour fades from ground to snow toward
            // the face centre.
            Color colorMix = Color.Lerp(coloursAlbedo[i], colorSnow, temperature);
            coloursAlbedo[i] = colorMix;
        }
        return isSnow;
    }

    public void SetPlanetEmission(Color emission)
    {
        // Only planet sides get the emission; loading and cloud sides are left unchanged.
        foreach (SphereSide side in PlanetSides)
        {
            side.SetEmissionColor(emission);
           
        }
    }
}
