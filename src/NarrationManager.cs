/*
 * Loads narration lines from a JSON file in streaming assets and plays them through two display
 * slots, left for the Instructor source and right for Manny. A conversation is gathered by code
 * prefix, its input tokens are handed to StaticLogic, and its lines are queued in code order. Each
 * frame UpdateNarrations ages the active lines, clears finished ones and moves the head of the
 * queue into the slot whose source matches it. The next line waits until every active line is
 * read, and a notify sound plays on each start.
 */
using Rewired;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class NarrationManager {

    public const string Narration_Source_Instructor = "Instructor";
    public const string Narration_Source_Manny = "Manny";

    List<Narration> narrations = new List<Narration>();
    Queue<Narration> NarrationsQueue = new Queue<Narration>();

    const string FilePath = "System";
    const string NarrationsFileName = "Narrations.json";

    public Narration ActiveNarrationLeft;
    public Narration ActiveNarrationRight;

    public NarrationManager() {
        LoadNarrations();
    }

    public bool IsLeftNarrationCodeActive(string eventCode) {
        return (ActiveNarrationLeft != null && ActiveNarrationLeft.Code == eventCode);
    }

    private void LoadNarrations() {
        string jsonFilePath = Path.Combine(Application.streamingAssetsPath, FilePath, NarrationsFileName);
        try {
            if (File.Exists(jsonFilePath)) {
                var json = File.ReadAllText(jsonFilePath);
                var narrationsCollection = JsonUtility.FromJson<NarrationCollection>(json);
                // If the file is missing or fails to parse, narrations stays empty.
                narrations = new List<Narration>(narrationsCollection.Narrations);
                var duplicates = narrations.GroupBy(x => x).Where(group => group.Count() > 1).Select(group => group.Key).ToList();
                if (duplicates.Count() > 0) {
                    Debug.LogError("Duplicate Codes Found: " + string.Join(", ", duplicates.Select(d => d.Code).ToArray()));
                }
            }
            else {
                Debug.LogError("Cannot load Narrations data as filePath not exists");
            }
        }
        catch (Exception ex) {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Resets every loaded narration as well as emptying both slots and the queue, so a replayed
    /// conversation starts with fresh timers.
    /// </summary>
    public void ResetNarrations() {
        ActiveNarrationLeft = null;
        ActiveNarrationRight = null;
        NarrationsQueue.Clear();
        foreach (var narration in narrations) {
            narration.Reset();
        }
    }

    public List<Narration> GetConversation(string conversationCode) {
        // The sort compares whole code strings, so "CS1_P10" comes before "CS1_P2".
        return narrations.Where(n => n.Code.StartsWith(conversationCode)).OrderBy(s=>s.Code).ToList();
    }

    public void QueueConversation(string conversationCode, Player player) {
        List<Narration> conv = GetConversation(conversationCode);
        foreach (Narration narration in conv) {
            // Look for input actions in text
            Match tokenMatch = Regex.Match(narration.Text, @"[^{\}]+(?=})", RegexOptions.IgnoreCase);
            if (tokenMatch.Success) {
                // Process Dual Inputs
                StaticLogic.ProcessInputCode(player, narration, tokenMatch);
                // The second call gets the next match whether or not it succeeded.
                tokenMatch = tokenMatch.NextMatch();
                StaticLogic.ProcessInputCode(player, narration, tokenMatch);
            }
            // Text to Queue
            QueueNarration(narration);
        }
    }

    public bool IsQueueEmpty() {
        return !NarrationsQueue.Any();
    }

    public void QueueNarration(Narration narr) {
        // Stops a narration that is still waiting from being queued twice.
        if (!NarrationsQueue.Contains(narr)) {
            NarrationsQueue.Enqueue(narr);
        }
    }

    public void ClearNarration(Narration narr) {
        if (ActiveNarrationLeft == narr) {
            ActiveNarrationLeft.Reset();
            ActiveNarrationLeft = null;
        }
        if (ActiveNarrationRight == narr) {
            ActiveNarrationRight.Reset();
            ActiveNarrationRight = null;
        }
    }

    bool AllReadTimesDone() {
        if (ActiveNarrationLeft != null) {
            if (!ActiveNarrationLeft.IsRead()) {
                return false;
            }
        }
        if (ActiveNarrationRight != null) {
            if (!ActiveNarrationRight.IsRead()) {
                return false;
            }
        }
        return true;
    }

    bool IsNextNarrationMatch(string Narrator) {
        // Only the head is checked, so a line for the other side blocks this side until it is
        // dequeued.
        return (NarrationsQueue.Count > 0 && NarrationsQueue.Peek().Source == Narrator);
    }

    public void UpdateNarrations(float timeDelta, AudioManager audioManager, bool earlyCancel) {
        // Left runs first. If it dequeues a line this frame, the right call sees that unread line
        // in AllReadTimesDone and waits.
        if (UpdateNarration(ref ActiveNarrationLeft, GetSource(true), timeDelta, earlyCancel)) {
            audioManager.Play2DAudio(audioManager.GetNotifySoundname(true));
        }
        if (UpdateNarration(ref ActiveNarrationRight, GetSource(false), timeDelta, earlyCancel)) {
            audioManager.Play2DAudio(audioManager.GetNotifySoundname(false));
        }
    }

    public string GetSource(bool leftSide) {
        return leftSide ? Narration_Source_Instructor : Narration_Source_Manny;
    }

    public bool IsLeftSide(string source) {
        return source == Narration_Source_Instructor;
    }

    /// <summary>
    /// Takes the slot field by ref, so ClearNarration nulling the field is seen here and the
    /// dequeued line is written back into that slot. Returns true only when a new line starts.
    /// </summary>
    bool UpdateNarration(ref Narration activeNarr, string source, float timeDelta, bool earlyCancel) {
        if (activeNarr != null) {
            activeNarr.ElapseTime(timeDelta);
            // earlyCancel clears the line even if its read time has not elapsed.
            if (activeNarr.IsRead() || earlyCancel) {
                ClearNarration(activeNarr);
            }
        }
        // AllReadTimesDone looks at both slots, so one side cannot start while the other still
        // shows an unread line.
        if (activeNarr == null && AllReadTimesDone() && IsNextNarrationMatch(source)) {
            activeNarr = NarrationsQueue.Dequeue();
            return true;
        }
        return false;
    }

    public Narration GetNarration(string eventCode) {
        // Linear scan that returns the first narration whose code matches.
        foreach (var narration in narrations) {
            if (narration.Code == eventCode)
                return narration;
        }
        Debug.LogError(string.Format("Narration for code {0} does not exist!", eventCode));
        return null;
    }

}
