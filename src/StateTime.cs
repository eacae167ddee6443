/*
 * Tracks progress through a clip of fixed length. ElapseTime adds time but never goes past the
 * total. An optional code becomes ready once the elapsed fraction reaches percentDelay, and it
 * fires once until SetCodeUsed or Reset is called.
 */
using UnityEngine;

/// <summary>
/// State time. An easy tool to count off whether a clip is done
/// </summary>
public class StateTime
{
    private float totalRunTime;
    private float elapsedTime;
    private string code;
    private bool codeUsed;
    private float percentDelay;

    public StateTime(float time, string Code, float PercentDelay)
    {
        totalRunTime = time;
        code = Code;
        percentDelay = PercentDelay;
        Reset();
    }

    public void Reset()
    {
        elapsedTime = 0.0f;
        codeUsed = false;
    }

    public float GetPercentDelay()
    {
        return percentDelay;
    }

    public string GetCode()
    {
        return code;
    }

    public bool HasCode()
    {
        return !string.IsNullOrEmpty(code);
    }

    public bool IsCodeReady()
    {
        // Example: with a total of 2 and a percentDelay of 0.5, this turns true at 1 second
        // elapsed and stays true until SetCodeUsed. It does not check HasCode.
        return !codeUsed && ElapsedTimeRatio >= percentDelay;
    }

    public void SetCodeUsed()
    {
        codeUsed = true;
    }

    public void ElapseTime(float delta)
    {
        // The clamp lets IsDone use exact equality. Example: with a total of 1, an elapsed time of
        // 0.9 plus a delta of 0.3 becomes 1.
        elapsedTime = Mathf.Min(elapsedTime+delta, totalRunTime);
    }

    public float ElapsedTime
    {
        get { return elapsedTime; }
    }

    public float ElapsedTimeRatio
    {
        // With a total of 0, this is 0/0, which gives NaN. IsCodeReady then stays false, while
        // IsDone is true at once.
        get { return elapsedTime / totalRunTime; }
    }

    public float RemainingTime
    {
        get { return totalRunTime - elapsedTime; }
    }

    public float TotalRunTime
    {
        get { return totalRunTime; }
    }

    public bool IsDone()
    {
        return elapsedTime == totalRunTime;
    }
}
