using System;

/// <summary>
/// All of the level Values presented as CSV, for upload from .Net type to Unity .cs file.
/// There's no notion of null, so presets may be necessary, but really speaking the CSV should be copied for a fully updated level  if more attributes are added.
/// </summary>
[Serializable]
public class LevelParse
{
    /// <summary>
    /// The CSV row's LevelNumber selects the level to refresh, so it must match an existing level.
    /// </summary>
    public int LevelNumber = -1; //set to the array index when filling the level array.

    public int Seed = -1;
    public float PlanetRadius = -1;
    public PlanetType planetType;
    public float CloudConcentration;
    public float CloudStormSpinStrength;
    public float CraterCoverage;
    public PopulationType PopType;

    public bool ShowAsteroids;
    public bool ShowMoon;
    public string InitialSong = "";
    public string Formation = "";
    public string Intel = "";
    public string SunName;
    public float SunDistance;
    public bool PlanetSideInstructor;
    public bool PlanetSideManny;
    public bool AllowEscapePods;
    public bool ManualTargetting;

    /// <summary>
    /// A value of -1 marks a field the file left at its default. Level.Refresh copies values across
    /// without checking them, so the CSV should supply every column.
    /// </summary>
    public int EncroachingShips = -1;
    public int shipResupplyRuns = -1;
    public bool PUP_Locked_Automatic;
    public bool PUP_Locked_Overdrive;
    public bool PUP_Locked_EMP;
    public bool PUP_Locked_Extender;
    public bool PUP_Locked_Disruptor;
    public bool PUP_Locked_Hack;

    public int initialShipCount = -1;
    public int GTShieldLayers = -1;
    public float ShipSalvoDelay = -1;
    public int ShipAmmo = -1;
    public int ShipSalvoNum = -1;
    public float ShipsFireDelayTime = -1;
    public int MaxAttackingShips = -1;

    #region CapableShips
    public bool shipsExpelGTs;
    public bool shipDefenceOn;
    public bool bombReRouteOn;
    public bool dodgybombsOn;
    public bool ShipKamikazee;
    #endregion CapableShips

    #region Noise
    /// <summary>
    /// Rather than pass parameters back from the UI to the Planet Generation, and be continually refreshing it, I've decided to use the same
    /// variable names used in NoiseCall.cs.
    /// Note that I've no need for the steep value and msteep as I'm not using the PlanetAsteroids implementation.
    /// </summary>
    public FastNoise.NoiseType noiseType = FastNoise.NoiseType.SimplexFractal;
    public FastNoise.Interp interp = FastNoise.Interp.Quintic;
    public FastNoise.FractalType fractalType;
    public float frequency = 0.01f;
    public int octaves = 7;
    public float lacunarity = 2f;
    public float gain = 0.6f;
    #endregion Noise
}
