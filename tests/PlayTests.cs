using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Playing a level (GameManager's play, run by the stand-in's frames) to its end, and the level's
/// ship settings in play, each switched on in a custom level.
/// </summary>
public class PlayTests
{
    const float Frame = 0.1f;

    static Transform Panel(GameManager gm, string path)
    {
        return gm.MenuCanvas.transform.Find(path);
    }

    static string Text(GameManager gm, string path)
    {
        return Panel(gm, path).GetComponent<TextMeshProUGUI>().text;
    }

    /// <summary>
    /// Frames until the level is loaded, then Engage, closing the power-up infos.
    /// </summary>
    static void Engage(GameManager gm)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!(gm.guiManager.IsLoadingPanelShowing() && gm.guiManager.IsLoaded()) && clock.Elapsed.TotalSeconds < 120)
        {
            EngineHost.RunFrame(0.25f);
        }
        gm.OnEngage();
        while (gm.guiManager.IsInfoShowing())
        {
            gm.OnInfoOk();
        }
        Assert.Equal(Game_State.Playing, gm.GameStateManager.GameState);
    }

    /// <summary>
    /// Frames of play until done is true or seconds of game time have gone.
    /// </summary>
    static bool PlayUntil(GameManager gm, Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds; t += Frame)
        {
            if (done())
            {
                return true;
            }
            EngineHost.RunFrame(Frame);
        }
        return done();
    }

    /// <summary>
    /// Boots and plays a custom level: one ship with one bomb at a time, in the Tutorial formation,
    /// no power-ups; change sets what the test needs.
    /// </summary>
    static GameManager PlayCustom(Action<LevelParse> change)
    {
        GameManager gm = TestScene.Boot(TestScene.NewDataPath());
        LevelParse lp = gm.levelManager.GetLevelValuesFromDefaults(LevelManager.NON_STORYMODE_LEVEL);
        lp.Formation = GTFormations.FORMATION_Tutorial;
        lp.ShowAsteroids = false;
        lp.ShowMoon = false;
        lp.AllowEscapePods = false;
        lp.initialShipCount = 1;
        lp.MaxAttackingShips = 1;
        lp.ShipAmmo = 1;
        lp.ShipSalvoNum = 1;
        lp.ShipSalvoDelay = 0.3f;
        lp.ShipsFireDelayTime = 1f;
        lp.shipResupplyRuns = 0;
        lp.EncroachingShips = 0;
        lp.GTShieldLayers = 3;
        lp.PUP_Locked_Overdrive = lp.PUP_Locked_EMP = lp.PUP_Locked_Extender = true;
        lp.PUP_Locked_Disruptor = lp.PUP_Locked_Hack = lp.PUP_Locked_Automatic = true;
        change(lp);
        gm.levelManager.SaveCustomLevelValues(lp);
        gm.OnCustomPlay();
        Engage(gm);
        return gm;
    }

    static int ActiveStars(Transform stats)
    {
        return new[] { "Star1", "Star2", "Star3" }.Count(n => stats.Find(n).gameObject.activeSelf);
    }

    [Fact]
    public void StoryLevel_PlayedToWin_ShowsStarsStoresProgressAndGoesOn()
    {
        string dataPath = TestScene.NewDataPath();
        GameManager gm = TestScene.Boot(dataPath);
        gm.OnLevelButton(1);
        Engage(gm);

        Assert.True(PlayUntil(gm, () => gm.guiManager.IsGameOverPanelShowing(), 120));
        Assert.Equal(Game_State.LevelEnd, gm.GameStateManager.GameState);
        Assert.Equal("Intervention # 1 successful", Text(gm, "GameOverPanel/GOTextMessage"));
        int stars = ActiveStars(Panel(gm, "GameOverPanel/StatsPanel"));
        Assert.True(stars > 0);

        // Next: the interval conversation, then the next level
        gm.OnGameWonNext();
        Assert.True(gm.guiManager.IsIntervalPanelShowing());
        gm.OnNextLevel();
        Assert.Equal(Game_State.Loading, gm.GameStateManager.GameState);
        Assert.Contains("Intervention # 2", Text(gm, "LoadingPanel/TextLevel"));

        // The win was stored: after a restart the stage's stars show
        gm = TestScene.Boot(dataPath);
        gm.OnSelectStage();
        Transform starPanel = Panel(gm, "SelectStagePanel/LevelButton_1/Panel");
        Assert.True(starPanel.gameObject.activeSelf);
        Assert.Equal(stars, starPanel.Cast<Transform>().Count(t => t.gameObject.activeSelf));
    }

    [Fact]
    public void Level_PlayedToLoss_ShowsReasonAndRetries()
    {
        GameManager gm = PlayCustom(lp =>
        {
            lp.GTShieldLayers = 0;
            lp.bombReRouteOn = true;
            lp.initialShipCount = 3;
            lp.MaxAttackingShips = 3;
            lp.ShipAmmo = 20;
        });

        Assert.True(PlayUntil(gm, () => gm.guiManager.IsGameOverPanelShowing(), 120));
        Assert.Equal("Custom Intervention failed", Text(gm, "GameOverPanel/GOTextMessage"));
        Assert.Equal("Every ground target was destroyed.", Text(gm, "GameOverPanel/GOTextRemark"));
        Assert.Equal("Remaining Ground Colonies : 0", Text(gm, "GameOverPanel/LostPanel/GOTextGTs"));
        Assert.False(Panel(gm, "GameOverPanel/GameWonNextButton").gameObject.activeSelf);

        gm.OnRetry();
        Assert.Equal(Game_State.Loading, gm.GameStateManager.GameState);
    }

    [Fact]
    public void ResupplyRuns_ShipComesBackWithAmmo()
    {
        GameManager gm = PlayCustom(lp => lp.shipResupplyRuns = 1);
        Ship ship = gm.Ships[0];

        Assert.True(PlayUntil(gm, () => ship.ReSupplying, 10));
        Assert.True(PlayUntil(gm, () => ship.Fired == 2, 40));
    }

    [Fact]
    public void Kamikaze_EmptyShipDivesAtGroundTarget()
    {
        GameManager gm = PlayCustom(lp => lp.ShipKamikazee = true);
        Ship ship = gm.Ships[0];
        int shipID = ship.ID();

        Assert.True(PlayUntil(gm, () => ship.IsDestroyed, 20));
        Assert.Contains(gm.GroundTargets, gt => gt.WasHitByProjectile(shipID));
    }

    [Fact]
    public void ShipDefence_ShipFiresAtMissileComingForIt()
    {
        GameManager gm = PlayCustom(lp => lp.shipDefenceOn = true);
        Ship ship = gm.Ships[0];
        // The ship's HUD button selects it, and Fire sends a missile at it
        Panel(gm, "LeftHUDPanel/Canvas/PanelBaddy").GetChild(0).Find("button").GetComponent<Button>().onClick.Invoke();
        Rewired.ReInput.Press(StaticLogic.INPUT_Fire);

        Assert.True(PlayUntil(gm, () => ship.FireWarning, 2));
        Assert.True(PlayUntil(gm, () => gm.Projectiles.Any(p => !p.IsMissile && p.GroundTarget == null && p.EnemyCode == ship.ID()), 2));
    }

    [Fact]
    public void DodgyBombs_BombDodgesMissile()
    {
        GameManager gm = PlayCustom(lp => lp.dodgybombsOn = true);
        Assert.True(PlayUntil(gm, () => gm.Projectiles.Count > 0, 5));
        EngineHost.RunFrame(Frame);
        Rewired.ReInput.Press(StaticLogic.INPUT_AutoSelectClosest);
        EngineHost.RunFrame(Frame);
        Rewired.ReInput.Press(StaticLogic.INPUT_Fire);

        Assert.True(PlayUntil(gm, () => gm.Projectiles.Any(p => p.HasDodged()), 5));
    }

    [Fact]
    public void BombReRoute_BombTurnsToAnotherTarget()
    {
        // A salvo of two at the same target, which the first destroys
        GameManager gm = PlayCustom(lp =>
        {
            lp.bombReRouteOn = true;
            lp.GTShieldLayers = 0;
            lp.ShipAmmo = 2;
            lp.ShipSalvoNum = 2;
        });

        Assert.True(PlayUntil(gm, () => gm.Projectiles.Any(p => p.Diverted), 15));
    }

    [Fact]
    public void EncroachingShips_CloseInOnPlanet()
    {
        GameManager gm = PlayCustom(lp =>
        {
            lp.EncroachingShips = 1;
            lp.ShipsFireDelayTime = 60f;
        });
        Ship ship = gm.Ships[0];
        float orbit = gm.levelManager.GetCustomLevel().PlanetRadius + GameManager.ShipOrbitHeight;

        Assert.True(ship.IsEncroachingShip);
        Assert.True(PlayUntil(gm, () => ship.Trackable.Location().magnitude < orbit - 1.5f, 30));
    }
}
