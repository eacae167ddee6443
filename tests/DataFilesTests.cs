/*
 * Loads the shipped level table and narration data through the game's own LevelManager,
 * NarrationManager and PanelManager, and checks them against the rules the game relies on. The
 * level test pre-fills one blank Level per level number, each with three empty LevelStates, before
 * loading. It then checks each level's formation, sun name and states, and that easy and hard are
 * derived from medium. The narration test asks for every conversation code that the cutscenes,
 * levels and info popups build, and checks that input tokens in braces name declared input
 * actions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The shipped data files, read through the game's own loaders.
/// </summary>
public class DataFilesTests
{
    [Fact]
    public void LoadLevelsFromCSV_FillsEveryLevel_WithEasyAndHardDerived()
    {
        EngineHost.Reset();
        var levelManager = new GameObject("LevelManager").AddComponent<LevelManager>();
        levelManager.GameLevels = new List<Level>();
        // The range is inclusive: one Level for each number from TUTORIAL_LEVEL through
        // NON_STORYMODE_LEVEL, with its three difficulty states created up front for the loader to
        // fill.
        for (int i = LevelManager.TUTORIAL_LEVEL; i <= LevelManager.NON_STORYMODE_LEVEL; i++)
        {
            levelManager.GameLevels.Add(new Level { LevelNumber = i, StateEasy = new LevelState(), StateMedium = new LevelState(), StateHard = new LevelState() });
        }

        levelManager.LoadLevelsFromCSV();

        var formations = new GTFormations();
        foreach (Level level in levelManager.GameLevels)
        {
            // A negative Seed is taken as the sign that the level's row was not read.
            Assert.True(level.Seed >= 0, "level " + level.LevelNumber + " not read");
            // The formation name read for the level must resolve in a fresh GTFormations.
            Assert.NotNull(formations.FindFormation(level.Formation));
            Assert.True(level.CheckSunName());
            Assert.True(level.StateEasy.Validate() && level.StateMedium.Validate() && level.StateHard.Validate());

            LevelState medium = level.StateMedium;
            // Easy and hard are derived from medium: one more or one fewer shield layer, and a
            // fire delay longer or shorter by ShipsFireDelayTimeDifference. Ammo is scaled by 0.8
            // or 1.2 and then truncated, so medium ammo 25 gives easy 20 and hard 30, and medium 7
            // gives 5 and 8.
            Assert.Equal(medium.GTShieldLayers + 1, level.StateEasy.GTShieldLayers);
            Assert.Equal(medium.GTShieldLayers - 1, level.StateHard.GTShieldLayers);
            Assert.Equal(medium.ShipsFireDelayTime + LevelManager.ShipsFireDelayTimeDifference, level.StateEasy.ShipsFireDelayTime);
            Assert.Equal(medium.ShipsFireDelayTime - LevelManager.ShipsFireDelayTimeDifference, level.StateHard.ShipsFireDelayTime);
            Assert.Equal((int)(medium.ShipAmmo * 0.8f), level.StateEasy.ShipAmmo);
            Assert.Equal((int)(medium.ShipAmmo * 1.2f), level.StateHard.ShipAmmo);
            // Hard keeps medium's initial ship count. Easy's count is not checked.
            Assert.Equal(medium.initialShipCount, level.StateHard.initialShipCount);
        }
    }

    [Fact]
    public void Narrations_HoldEveryCodeTheGameAsksFor()
    {
        EngineHost.Reset();
        // Awake is invoked by hand here rather than left to the engine, before GetCutScene is
        // used.
        var narrationManager = new NarrationManager();
        var panelManager = new GameObject("PanelManager").AddComponent<PanelManager>();
        panelManager.Awake();

        // Cutscenes: three panels each, every line's code starting with its panel sprite's name.
        foreach (int level in new[] { 1, 6, 11, PanelManager.LastCutScene })
        {
            string code = panelManager.GetCutScene(level).Code;
            for (int panel = 1; panel <= 3; panel++)
            {
                Assert.NotEmpty(narrationManager.GetConversation(code + "_P" + panel + "_"));
            }
        }

        // Opening conversations (LVLnn), interval conversations after level nn (INTnn), the tutorial.
        var spoken = new List<Narration>(narrationManager.GetConversation("TUT_"));
        for (int level = LevelManager.TUTORIAL_LEVEL; level <= LevelManager.NON_STORYMODE_LEVEL; level++)
        {
            // Codes use two-digit level numbers, so level 3 gives LVL03 and INT03.
            Assert.NotEmpty(narrationManager.GetConversation("LVL" + level.ToString("00")));
            Assert.NotEmpty(narrationManager.GetConversation("INT" + level.ToString("00")));
            spoken.AddRange(narrationManager.GetConversation("LVL" + level.ToString("00")));
        }
        Assert.NotEmpty(spoken);

        // Every input token in braces names a Rewired action the game declares (StaticLogic.INPUT_*).
        var actions = typeof(StaticLogic).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.Name.StartsWith("INPUT_")).Select(f => (string)f.GetValue(null)).ToList();
        foreach (Narration narration in spoken)
        {
            // Only the instructor and Manny may speak these lines.
            Assert.Contains(narration.Source, new[] { NarrationManager.Narration_Source_Instructor, NarrationManager.Narration_Source_Manny });
            // The pattern matches a run of characters with no braces that is directly followed by
            // a closing brace, so "Press {Fire} now" yields Fire.
            foreach (Match token in Regex.Matches(narration.Text, @"[^{\}]+(?=})"))
            {
                Assert.Contains(token.Value, actions);
            }
        }

        // Every power-up info code that GUIManager declares must resolve to a narration.
        foreach (string info in new[] { GUIManager.Info_Overdrive, GUIManager.Info_EMP, GUIManager.Info_Extender,
                     GUIManager.Info_Disruptor, GUIManager.Info_Hack, GUIManager.Info_Automation })
        {
            Assert.NotNull(narrationManager.GetNarration(info));
        }
    }
}
