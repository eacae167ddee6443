using System;
using System.Collections.Generic;
using System.IO;
using Sinbad;
using UnityEngine;

/// <summary>
/// This component also runs in the editor, so Reset and OnEnable fire outside play mode.
/// </summary>
[ExecuteInEditMode]
public class LevelManager : MonoBehaviour
{
    public static float ShipsFireDelayTimeDifference = 0.25f;

    public List<Level> GameLevels;

    public const int TUTORIAL_LEVEL = 0;
    public const int NON_STORYMODE_LEVEL = 16;

    private const string levelsFileName = "level.csv";
    private const string customFileName = "customLevel.txt";

    #region Level Retreival and Refreshing ==========================================================
    /// <summary>
    /// Generallly used to find a particular level as the dat is now in no particular order.
    /// This function needs serious expanding as at the momemnt the only thing you can declare is the story number,
    /// yet the story number is not the index count.
    /// </summary>
    public Level GetLevel(int levelNum)
    {
        foreach (Level level in GameLevels)
        {
            if(level.LevelNumber == levelNum)
            {
                return level;
            }
        }

        // Callers that dereference the result, such as the CSV loader and the defaults lookup,
        // throw on an unknown number.
        return null;
    }

    private void Reset()
    {
        // Unity calls Reset when the component is added or reset in the inspector, and this wipes
        // the level list down to one default level.
        this.GameLevels = new List<Level> { new Level() };
    }

    private void OnEnable()
    {
    }

    /// <summary>
    /// Getting an instance of a custom level that can be modified by a UI without fear of messing up a story mode level.
    /// </summary>
    /// <returns></returns>
    public Level GetCustomLevel()
    {
        var ret = new Level()
        {
            LevelNumber = NON_STORYMODE_LEVEL,
            StateEasy = new LevelState(),
            StateMedium = new LevelState(),
            StateHard = new LevelState(),
        };

        // If the custom file fails to read, the values come back null and Refresh throws.
        ret.Refresh(GetCustomLevelValues());

        return ret;
    }

    /// <summary>
    /// Write the refreshable external values to file
    /// </summary>
    public void SaveCustomLevelValues(LevelParse customLevelValues)
    {
        // false overwrites the whole file each save.
        using (StreamWriter outputFile = new StreamWriter(GetCustomFilePath(), false))
        {
            string jsonToSave = JsonUtility.ToJson(customLevelValues, true);
            outputFile.WriteLine(jsonToSave);
        }
    }

    public LevelParse GetCustomLevelValues()
    {
        var filePath = GetCustomFilePath();

        try
        {
            if (File.Exists(filePath))
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    // A file that exists but holds bad JSON is logged by the catch, and the method
                    // then returns the defaults.
                    return JsonUtility.FromJson<LevelParse>(sr.ReadToEnd());
                }
            }
            else
            {
                return GetLevelValuesFromDefaults(NON_STORYMODE_LEVEL);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return GetLevelValuesFromDefaults(NON_STORYMODE_LEVEL);
    }

    private static string GetCustomFilePath()
    {
        return Path.Combine(Application.persistentDataPath, customFileName);
    }

    /// <summary>
    /// When reseting values, use this function to get a simple dto to recreate all the default values.
    /// </summary>
    public LevelParse GetLevelValuesFromDefaults(int levelNumber)
    {
        var ret = new LevelParse
        {
            LevelNumber = levelNumber
        };

        this.GetLevel(levelNumber).CopyFromMediumToLevelParse(ret);

        return ret;
    }
    /// <summary>
    /// Once the object has been loaded from here, refresh the existing levels in memeory with the data read from the .csv
    /// </summary>
    public void LoadLevelsFromCSV()
    {
        var rows = CsvUtil.LoadObjects<LevelParse>(Path.Combine(Application.streamingAssetsPath, levelsFileName), true);
        foreach (var lp in rows)
        {
            //do a search of the index that has the matching level number.
            var level = GetLevel(lp.LevelNumber);

            // A CSV row whose level number is not in GameLevels makes GetLevel return null, which
            // throws here.
            level.Refresh(lp);

            //Gain one shield layer for easy mode, lose one shield layer for hard mode
            level.StateEasy.GTShieldLayers = (level.StateMedium.GTShieldLayers) + 1;
            level.StateHard.GTShieldLayers = (level.StateMedium.GTShieldLayers) - 1;

            //The ships fire slower on easy mode and carry less ammo
            level.StateEasy.ShipsFireDelayTime = (level.StateMedium.ShipsFireDelayTime) + ShipsFireDelayTimeDifference;
            level.StateHard.ShipsFireDelayTime = (level.StateMedium.ShipsFireDelayTime) - ShipsFireDelayTimeDifference;

            level.StateEasy.ShipAmmo = (int)(level.StateMedium.ShipAmmo * 0.8f);
            level.StateHard.ShipAmmo = (int)(level.StateMedium.ShipAmmo * 1.2f);
        }
    }

    /// <summary>
    /// When a level is set to restart because the user has resupplied after being into the next, or a newly generated level from a User select (currently defunct as
    /// not woking fast enough to look cool, but currently still operational),
    /// Ensure that the ShipFireDelayTime is set to exactly what it was on easy, normal or hard.
    /// </summary>
    /// <returns></returns>
    public static float GetModifiedShipsFireDelayTime(Game_Difficulty game_Difficulty, LevelState currentLevelState, int completedShipResupplyRuns)
    {
        switch (game_Difficulty)
        {
            case Game_Difficulty.Easy: return currentLevelState.ShipsFireDelayTime;
            // Each completed resupply run shortens the delay by 0.25 s on Normal and Hard. For
            // example, 1.0 with two runs gives 0.5, and the result can reach zero or go negative.
            default: return (currentLevelState.ShipsFireDelayTime) - (completedShipResupplyRuns * ShipsFireDelayTimeDifference);
        }
    }

    /// <summary>
    /// The tutorial has planet side instruction shown for 20s at Easy, 40 at medium and 60s at hard, switching to your people count down.
    /// </summary>
    /// <returns></returns>
    public static float GetPlanetSideCountDown(Game_Difficulty game_Difficulty, bool Instructor)
    {
        if(!Instructor)
        {
            // Without the instructor, the countdown is a fixed 15 s at any difficulty.
            return 15; //skip
        }

        switch (game_Difficulty)
        {
            case Game_Difficulty.Easy: return 20;
            case Game_Difficulty.Normal: return 40;
            default: return 60;
        }
    }
    #endregion Level Retreival and Refreshing

    #region Map Presentation ==========================================================
    /// <summary>
    /// Make the Map Screen Harder or the first three levels easier if on easy. Generally harder samps in alignment with the difficulty (more iso) are brought in.
    /// It adds GT specific code from the main scene, yet it's really used in Main scene. MapScreen at least makes use of the Damaged icon colour which is entirely GT specific.
    /// </summary>
    public static int GetGTPreDamagedCount(Game_Difficulty game_Difficulty, int levelNum)
    {
        // Level numbers below 2 are never pre-damaged.
        if (levelNum < 2)
        {
            return 0;
        }

        switch (game_Difficulty)
        {
            case Game_Difficulty.Easy: return 1;
            case Game_Difficulty.Normal: return 2;
            default: return 3;
        }
    }

    public static void SetGTPreDamage(Game_Difficulty game_Difficulty, int levelNum, List<GroundTarget> groundTargets)
    {
        int preDamageCount = GetGTPreDamagedCount(game_Difficulty, levelNum);

        if (preDamageCount == 0)
        {
            return;
        }

        // The count chooses which types are hit: 1 hits tech, 2 adds a city, and 3 adds a silo. At
        // most one target of each type loses a layer, taken in list order.
        bool damageTech = preDamageCount > 0;
        bool damageCity = preDamageCount > 1;
        bool damageSilo = preDamageCount > 2;

        //Damage the first tech, city and silo found, at most one of each
        foreach (GroundTarget gt in groundTargets)
        {
            if (damageTech && gt.IsTech)
            {
                damageTech = false;
                gt.LoseALayer();
            }
            else if (damageCity && gt.IsCity)
            {
                damageCity = false;
                gt.LoseALayer();
            }
            else if (damageSilo && gt.IsSilo())
            {
                damageSilo = false;
                gt.LoseALayer();
            }
        }
    }
    #endregion Map Presentation
}
