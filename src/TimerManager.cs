using System.Collections.Generic;

/// <summary>
/// Plays a list of named states one after another, each lasting the time of its StateTime.
/// </summary>
public class TimerManager
{
    private List<string> stateNames = new List<string>();
    private List<StateTime> stateTimes = new List<StateTime>();
    private int currentState;
    private int lastUpdatedState;
    private bool stateStarted;

    public TimerManager()
    {
        Reset();
    }

    public void AddState(string name, float time, string code = "", float percentDelay = 0f)
    {
        stateNames.Add(name);
        stateTimes.Add(new StateTime(time, code, percentDelay));
    }

    /// <summary>
    /// Runs the current state for delta seconds, moving on to the next state once it is done, or at
    /// once when quick. Returns the name of the state now current and hands out its StateTime, or an
    /// empty name and null once every state has run. A state that starts gets no time in the update
    /// that starts it.
    /// </summary>
    public string Update(float delta, out StateTime stateTime, bool quick = false)
    {
        if (currentState < stateTimes.Count)
        {
            StateTime current = stateTimes[currentState];
            current.ElapseTime(delta);
            if (quick || current.IsDone())
            {
                currentState++;
            }
        }

        if (currentState >= stateTimes.Count)
        {
            stateStarted = false;
            stateTime = null;
            return string.Empty;
        }

        stateStarted = currentState != lastUpdatedState;
        lastUpdatedState = currentState;
        stateTime = stateTimes[currentState];
        return stateNames[currentState];
    }

    /// <summary>
    /// True when the last Update was the first one of its state.
    /// </summary>
    public bool IsStateStarted()
    {
        return stateStarted;
    }

    /// <summary>
    /// Starts over from the first state, keeping the states.
    /// </summary>
    public void Reset()
    {
        currentState = 0;
        lastUpdatedState = -1;
        stateStarted = false;
        foreach (StateTime stateTime in stateTimes)
        {
            stateTime.Reset();
        }
    }

    /// <summary>
    /// Removes every state.
    /// </summary>
    public void Clear()
    {
        stateNames.Clear();
        stateTimes.Clear();
        Reset();
    }
}
