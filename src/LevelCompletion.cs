using System;

/// <summary>
/// A simple class based LevelState.cs
/// It is used to record things that have happened during the snapshot with a Level (eg. how many missiles were fired that level).
/// It is recorded on the first win of any level.
/// </summary>
[Serializable]
public class LevelCompletion
{
    public int Level;

    public double PopulationStart;
    public double HumanCasualties;
    public int MissilesFired;
    /// <summary>
    /// BombsDestroyed is the only counter with an explicit zero default.
    /// </summary>
    public int BombsDestroyed = 0;

    public int CitiesStart;
    public int CitiesEnd;
    public int TechStart;
    public int TechEnd;
    public int SilosStart;
    public int SilosEnd;
    public int ShipsStart;
    public int ShipsEnd;

    public int LaunchedPods;
    public int DestroyedPods;

    /// <summary>
    /// Default values used in the Comp. Screen when the Level beat was not actually the one that was recorded against the
    /// level...(ie. wasn't the first win)..to make sure the numbers appear to even out,
    /// </summary>
    public DateTime Started = DateTime.MaxValue;
    public DateTime Completed = DateTime.MinValue ;
}

/// <summary>
/// A data class that holds info for the text stored in the player stats CSV file,
/// to be re-read to finish the story - the string represents the ending (request to support centre)
/// </summary>
public class LevelLostInfo
{
    public int Level;
    public string Reason;
    public int GTCount;
    public int ShipsCount;
    public int ResupplyCount;
}
