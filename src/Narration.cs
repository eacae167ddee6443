using System;

/// <summary>
/// One line of dialogue from Narrations.json. ReadTime is how long it stays up, PosBot and PosLeft
/// (0 to 1) place its speech bubble on a cutscene panel.
/// </summary>
[Serializable]
public class Narration
{
    public string Code;
    public string Source;
    public string Text;
    public float ReadTime;
    public float PosBot;
    public float PosLeft;

    private float elapsedTime;

    public void ElapseTime(float delta)
    {
        elapsedTime += delta;
    }

    public bool IsRead()
    {
        return elapsedTime >= ReadTime;
    }

    public void Reset()
    {
        elapsedTime = 0f;
    }

    /// <summary>
    /// A copy that can be changed without touching the original, with its read time started over.
    /// </summary>
    public Narration Clone()
    {
        Narration clone = (Narration)MemberwiseClone();
        clone.Reset();
        return clone;
    }
}

/// <summary>
/// The root object of Narrations.json: { "Narrations": [ ... ] }
/// </summary>
[Serializable]
public class NarrationCollection
{
    public Narration[] Narrations;
}
