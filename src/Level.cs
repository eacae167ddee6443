using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// These define the game values for each level.
/// Note that when make a new level, it must be setup into the next one, so that when the next level is reached (or reloaded) the level index (0 relative)
/// wile be able to copy in the level difficulty.
/// </summary>
[Serializable]
public class Level
{
    /// <summary>
    /// Levels are looked up by this number, not by list position.
    /// </summary>
    public int LevelNumber = -1; //set to the array index when filling the level array.

    public int Seed = -1;
    public float PlanetRadius = 10f;
    public PlanetType planetType;
    public float CloudConcentration = 0.48f;
    public float CloudStormSpinStrength = 1f;
    public float CraterCoverage;
    public PopulationType PopType;

    public bool ShowAsteroids = true;
    public bool ShowMoon = true;
    public string InitialSong = "";
    public string Formation = "";
    public string Intel = "";
    public string SunName = "";
    public float SunDistance = 10f;
    public bool PlanetSideInstructor = true;
    public bool PlanetSideManny = true;
    public bool AllowEscapePods = true;
    public bool ManualTargetting;

    public LevelState StateEasy;
    public LevelState StateMedium;
    public LevelState StateHard;

    public const string SUN_RED = "Red";
    public const string SUN_YELLOW = "Yellow";
    public const string SUN_WHITE = "White";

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

    /// <summary>
    /// Runs through the required difficutly and returns the correct level state
    /// </summary>
    public LevelState GetLevelState(Game_Difficulty difficulty)
    {
        // Any difficulty other than Easy or Normal falls through to Hard.
        if (difficulty == Game_Difficulty.Easy)
        {
            return StateEasy;
        }
        else if (difficulty == Game_Difficulty.Normal)
        {
            return StateMedium;
        }
        else
        {
            return StateHard;
        }
    }

    /// <summary>
    /// The copies come from Clone, so easy and hard do not share the medium state object.
    /// </summary>
    public void PropogateFromMedium()
    {
        StateEasy = StateMedium.Clone();
        StateHard = StateMedium.Clone();
    }

    ///Doesn't refresh the LevelNumber as that set on creation and index must not change!
    public void Refresh(LevelParse lp)
    {
        Seed = lp.Seed;

        PlanetRadius = lp.PlanetRadius;
        planetType = lp.planetType;
        CloudConcentration = lp.CloudConcentration;
        CloudStormSpinStrength = lp.CloudStormSpinStrength;
        CraterCoverage = lp.CraterCoverage;
        PopType = lp.PopType;

        ShowAsteroids = lp.ShowAsteroids;
        ShowMoon = lp.ShowMoon;
        PlanetSideInstructor = lp.PlanetSideInstructor;
        PlanetSideManny = lp.PlanetSideManny;
        AllowEscapePods = lp.AllowEscapePods;
        ManualTargetting = lp.ManualTargetting;

        InitialSong = lp.InitialSong;
        Formation = lp.Formation;
        SunName = lp.SunName;
        SunDistance = lp.SunDistance;
        Intel = lp.Intel;

        noiseType = lp.noiseType;
        interp = lp.interp;
        fractalType = lp.fractalType;
        frequency = lp.frequency;
        octaves = lp.octaves;
        lacunarity = lp.lacunarity;
        gain = lp.gain;

        // All three states must already exist, or Refresh throws. GetCustomLevel creates them
        // first for this reason.
        StateEasy.Refresh(lp);
        StateMedium.Refresh(lp);
        StateHard.Refresh(lp);
    }

    /// <summary>
    /// When Custom Level values are reset, the default values are taken from this level.
    /// It's a 2 step process from Level class (with arbitrarly nested classes LevelState + U_Lockouts so likely to change at some point) to LevPar (all attributes unnested).
    /// </summary>
    public void CopyFromMediumToLevelParse(LevelParse lp)
    {
        lp.Seed = Seed;

        lp.PlanetRadius = PlanetRadius;
        lp.planetType = planetType;
        lp.CloudConcentration = CloudConcentration;
        lp.CloudStormSpinStrength = CloudStormSpinStrength;
        lp.CraterCoverage = CraterCoverage;
        lp.PopType = PopType;

        lp.ShowAsteroids = ShowAsteroids;
        lp.ShowMoon = ShowMoon;
        lp.PlanetSideInstructor = PlanetSideInstructor;
        lp.PlanetSideManny = PlanetSideManny;
        lp.AllowEscapePods = AllowEscapePods;
        lp.ManualTargetting = ManualTargetting;

        lp.InitialSong = InitialSong;
        lp.Formation = Formation;
        lp.SunName = SunName;
        lp.SunDistance = SunDistance;
        lp.Intel = Intel;

        lp.noiseType = noiseType;
        lp.interp = interp;
        lp.fractalType = fractalType;
        lp.frequency = frequency;
        lp.octaves = octaves;
        lp.lacunarity = lacunarity;
        lp.gain = gain;

        // Only the medium state is exported. Easy and hard are derived from it again on load.
        StateMedium.CopyTo(lp);
    }

    /// <summary>
    /// The shader needs specific sun names, so it doesn't break and become invisible. Used to be done in the UI when users could set a custom sun name.
    /// </summary>
    /// <returns></returns>
    public bool CheckSunName()
    {
        // The tutorial and the custom level pass whatever sun name they have. Every other level
        // needs one of the three shader names.
        return LevelNumber == 0 ||
               LevelNumber == LevelManager.NON_STORYMODE_LEVEL ||
               SunName == SUN_RED ||
               SunName == SUN_WHITE ||
               SunName == SUN_YELLOW;
    }
}
