using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Rewired;
using UnityEngine;

/// <summary>
/// Class that handles how a tutorial is queued.
/// The tutorial is given with a list of narrations. Every subsequent narration in that list will not queue until
/// the required inputs for the current one are done. The input mappings are retrieved from Rewired
/// and processed to be more presentable to the player.
/// </summary>
public class TutorialManager
{
    

    /// <summary>
    /// The narrations to queue for this tutorial.
    /// </summary>
    private List<Narration> TutNarrations;
    /// <summary>
    /// The inputs that will finish the current narration
    /// </summary>
    private List<string> InputCodes;
    /// <summary>
    /// The actual readable inputs for the textbox
    /// </summary>
    private Dictionary<string, string> inputMappings;
    /// <summary>
    /// Narrations to choose from before continueing onward, the chosen narration this is a collection from is TutNarrations[0]
    /// </summary>
    private List<Narration> ChoiceGroupNarrations;
    private string currentNarrationCode;

    const string ChoiceGroup = "ChoiceGroup";
    
    public TutorialManager()
    {
        inputMappings = new Dictionary<string, string>();
        TutNarrations = new List<Narration>();
        InputCodes = new List<string>();
        ChoiceGroupNarrations = new List<Narration>();
        currentNarrationCode = string.Empty;
    }

    /// <summary>
    /// Load the tutorial into the manager.
    /// </summary>
    public void Load(List<Narration> narrations)
    {
        inputMappings.Clear();
        TutNarrations.Clear();
        foreach (var n in narrations)
        {
            // Clones are stored because Update may set ReadTime on them, which leaves the caller's
            // list unchanged.
            TutNarrations.Add(n.Clone());
        }
        InputCodes.Clear();
        ChoiceGroupNarrations.Clear();
        currentNarrationCode = string.Empty;
    }

    /// <summary>
    /// Checks if all narrations has been queued and read.
    /// </summary>
    public bool IsCompleted(NarrationManager narrationManager)
    {
        // Completion needs all three: nothing left to queue, nothing queued, and nothing on
        // screen.
        return TutNarrations.Count == 0 && narrationManager.IsQueueEmpty() && narrationManager.ActiveNarrationLeft == null;
    }

    /// <summary>
    /// Update needs to be called from the controller UIManagers receive to decide which narrations to push out.
    /// </summary>
    public void Update(float timeDelta, NarrationManager narrationManager, GUIManager gui, Player player, ref string action)
    {
        //remove inputs that have been fulfilled
        for (int i = InputCodes.Count - 1; i >= 0; i--)
        {
            // Any input the player is holding this frame counts as fulfilled.
            if (player.GetCurrentInputSources(InputCodes[i]).Count > 0)
            {
                InputCodes.RemoveAt(i);
            }
        }

        // New narrations go out only once nothing is on screen.
        if (narrationManager.ActiveNarrationLeft == null)
        {
            //check if the user has done all inputs
            if (InputCodes.Count > 0 || ChoiceGroupNarrations.Count > 0)
            {
                //requeue the previous narration if the player didn't follow what was done to progress
                var n = narrationManager.GetNarration(currentNarrationCode).Clone();
                // While inputs or a choice are pending, the current narration repeats for 3
                // seconds each time the screen clears.
                n.ReadTime = 3f; //about time that the player doesn't follow directions as indicated, repeat it.
                narrationManager.QueueNarration(n);

            }
            else if (ChoiceGroupNarrations.Count == 0 && TutNarrations.Count > 0)
            {
                var tutNarration = TutNarrations[0];
                TutNarrations.RemoveAt(0);
                currentNarrationCode = tutNarration.Code;
                narrationManager.QueueNarration(tutNarration);

                // The text after the last '@' in a code is handed back through action. Without an
                // '@', action keeps the caller's value.
                int lastIndexOf = tutNarration.Code.LastIndexOf('@');
                if (lastIndexOf > -1)
                {
                    action = tutNarration.Code.Substring(lastIndexOf + 1);
                    if (action.StartsWith(ChoiceGroup))
                    {
                        //this is a choice group, lets first find all children choices here and move them to the ChoiceGroupNarrations
                        bool b = true;
                        string nextStr = tutNarration.Code.Substring(0, lastIndexOf);
                        while (b)
                        {
                            // Choices are the narrations that directly follow the group and whose
                            // code starts with the group's code up to '@'. The first one that does
                            // not match ends the scan.
                            b = TutNarrations.Count > 0 && TutNarrations[0].Code.StartsWith(nextStr);
                            if (b)
                            {
                                var nextTutNarration = TutNarrations[0];
                                // Choice inputs are shown on screen but are not added to the
                                // required inputs.
                                ReplaceInputCodes(player, nextTutNarration, gui, false);
                                ChoiceGroupNarrations.Add(nextTutNarration);
                                TutNarrations.RemoveAt(0);
                            }
                        }
                        //remove choice group code
                        action = action.Remove(0, ChoiceGroup.ToCharArray().Count() + 1);
                    }
                }
                //add variables for EndType1
                bool inputRequired = false;
                // Outside a choice group, a ReadTime of 0 gets a 6 second read time, and that
                // narration's inputs must be performed before the next one.
                if (!tutNarration.Code.Substring(tutNarration.Code.LastIndexOf('@') + 1).StartsWith(ChoiceGroup) && tutNarration.ReadTime == 0)
                {
                    tutNarration.ReadTime = 6f;
                    inputRequired = true;
                }
                //check for injection of inputs
                ReplaceInputCodes(player, tutNarration, gui, inputRequired);
            }
        }
    }

    private void ReplaceInputCodes(Player player, Narration tutNarration, GUIManager gui, bool inputRequired)
    {
        // Captures the text inside braces, so "Press {Jump} now" yields "Jump". Only the first two
        // such tokens are processed.
        var matches = Regex.Match(tutNarration.Text, @"[^{\}]+(?=})", RegexOptions.IgnoreCase);
        InputData inputData = null;
        if (matches.Success)
        {
            int initialInputNames = inputMappings.Count;
            inputData = StaticLogic.ProcessInputCode(player, tutNarration, matches);
            if (inputData != null)
            {
                if (inputRequired)
                {
                    InputCodes.Add(inputData.inputCode);
                }
                // Mappings accumulate until Load. The first description stored for a code is kept.
                if (!inputMappings.ContainsKey(inputData.inputCode))
                {
                    // TextMesh Pro tags draw the label at partial alpha and the element name at
                    // full alpha, followed by a blank line.
                    inputMappings.Add(inputData.inputCode, $"<alpha=#CC>{inputData.descriptiveName}:<alpha=#FF> {inputData.elementName}<BR><BR>");
                }
            }
            matches = matches.NextMatch();
            inputData = StaticLogic.ProcessInputCode(player, tutNarration, matches);
            if (inputData != null)
            {
                if (inputRequired)
                {
                    InputCodes.Add(inputData.inputCode);
                }
                if (!inputMappings.ContainsKey(inputData.inputCode))
                {
                    inputMappings.Add(inputData.inputCode, $"<alpha=#CC>{inputData.descriptiveName}:<alpha=#FF> {inputData.elementName}<BR><BR>");
                }
            }
            // The on-screen list is resent only when this call added a mapping.
            if (inputMappings.Count > initialInputNames)
            {
                gui.SetTutorialText(inputMappings.Values.ToList());
            }
        }
    }

    /// <summary>
    /// Receive warning that a input was done, that has been fulfilled for the current narration in play.
    /// </summary>
    public void NotifyInput(string code)
    {
        // Removes every copy of the code, since the same input may have been added more than once.
        for (int i = InputCodes.Count - 1; i >= 0; i--)
        {
            if (InputCodes[i] == code)
            {
                InputCodes.RemoveAt(i);
            }
        }
    }

    public void MakeChoiceDecision(string chosenCode, NarrationManager narrationManager)
    {
        // Choices are matched by suffix, and the first match wins.
        var oneChosenNarration = ChoiceGroupNarrations
        .Where(n => n.Code.EndsWith(chosenCode))
        .FirstOrDefault();
        if (oneChosenNarration == null)
        {
            // An unknown code leaves the choice open, so the group narration keeps repeating.
            Debug.LogError(chosenCode + " is not a valid chosen Code for " + currentNarrationCode);
            return;
        }
        // A choice with empty text queues nothing but still closes the group.
        if (!string.IsNullOrEmpty(oneChosenNarration.Text))
        {
            narrationManager.QueueNarration(oneChosenNarration);
        }
        ChoiceGroupNarrations.Clear();
    }

    public bool HasChoiceToMake()
    {
        return ChoiceGroupNarrations.Any();
    }

    public string GetCurrentNarrationCode()
    {
        return currentNarrationCode;
    }
}

public class InputData
{
    public string inputCode = string.Empty;
    public string descriptiveName = string.Empty;
    public string elementName = string.Empty;
}
