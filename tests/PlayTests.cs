using System;
using System.Collections.Generic;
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
        // The saved custom level starts by its number, as its values (the Tutorial formation, no
        // shields) lie outside what the custom game panel offers
        gm.levelManager.SaveCustomLevelValues(lp);
        gm.OnLevelButton(LevelManager.NON_STORYMODE_LEVEL);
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
        Projectile missile = gm.Projectiles.Single(p => p.IsMissile);
        Assert.True(PlayUntil(gm, () => gm.Projectiles.Any(p => !p.IsMissile && p.GroundTarget == null && p.EnemyCode == ship.ID()), 2));

        // The shot aims at a point on its missile's own path, above the surface
        Projectile shot = gm.Projectiles.Single(p => !p.IsMissile && p.EnemyCode == ship.ID());
        Assert.True(Vector3.Distance(shot.Target, missile.Trackable.GetNearestSplinePoint(shot.Target)) < 0.05f);
        Assert.True(shot.Target.magnitude > gm.levelManager.GetCustomLevel().PlanetRadius);
    }

    [Fact]
    public void MissileAtShip_HitsOnlyInsideItsBlast()
    {
        GameManager gm = PlayCustom(lp => lp.ShipsFireDelayTime = 60f);
        Ship ship = gm.Ships[0];
        Transform shipTransform = ship.Trackable.SplineController.transform;
        int layers = ship.GetCurrentShieldLayers();
        Panel(gm, "LeftHUDPanel/Canvas/PanelBaddy").GetChild(0).Find("button").GetComponent<Button>().onClick.Invoke();

        // The first missile bursts with the ship far away, the second with the ship inside its blast
        foreach (bool inside in new[] { false, true })
        {
            Rewired.ReInput.Press(StaticLogic.INPUT_Fire);
            EngineHost.RunFrame(Frame);
            Projectile missile = gm.Projectiles.Single(p => p.IsMissile);
            Assert.True(PlayUntil(gm, () => missile.IsDestroyed, 10));
            Vector3 burst = missile.Trackable.Location();
            // The ship is held there while the blast grows
            Assert.True(PlayUntil(gm, () =>
            {
                shipTransform.position = inside ? burst : -burst;
                return missile.Trackable == null;
            }, 1));
        }
        Assert.Equal(layers - 1, ship.GetCurrentShieldLayers());
    }

    [Fact]
    public void MissileAtMovingShip_AimsWhereTheShipWillBe()
    {
        GameManager gm = PlayCustom(lp => lp.ShipsFireDelayTime = 60f);
        Ship ship = gm.Ships[0];
        int layers = ship.GetCurrentShieldLayers();
        Panel(gm, "LeftHUDPanel/Canvas/PanelBaddy").GetChild(0).Find("button").GetComponent<Button>().onClick.Invoke();

        // Fired early on a leg, so the ship is still on it when the missile gets there
        Assert.True(PlayUntil(gm, () => ship.Trackable.IsTracking() && ship.Trackable.GetRemainingTime() > 5f, 20));
        Rewired.ReInput.Press(StaticLogic.INPUT_Fire);
        Assert.True(PlayUntil(gm, () => ship.GetCurrentShieldLayers() < layers, 10));
    }

    [Fact]
    public void DodgyBombs_BombDodgesMissile()
    {
        GameManager gm = PlayCustom(lp => lp.dodgybombsOn = true);
        Assert.True(PlayUntil(gm, () => gm.Projectiles.Count > 0, 5));
        // The missile goes from the silo nearest where the bomb comes down
        Vector3 landing = gm.Projectiles[0].Target.normalized;
        List<GroundTarget> silos = gm.GroundTargets.Where(g => g.IsSilo()).ToList();
        GroundTarget silo = silos.OrderBy(g => Vector3.Distance(g.UnitLocation, landing)).First();
        Panel(gm, "LeftHUDPanel/Canvas/PanelSilo").GetChild(silos.IndexOf(silo)).Find("button").GetComponent<Button>().onClick.Invoke();
        EngineHost.RunFrame(Frame);
        Rewired.ReInput.Press(StaticLogic.INPUT_AutoSelectClosest);
        EngineHost.RunFrame(Frame);
        Rewired.ReInput.Press(StaticLogic.INPUT_Fire);

        Assert.True(PlayUntil(gm, () => gm.Projectiles.Any(p => p.HasDodged()), 5));

        // The missile keeps on its way to the bomb's leading target, and bursts there
        Projectile missile = gm.Projectiles.Single(p => p.IsMissile);
        Transform lead = GameObject.Find("LeadingTarget(Clone)").transform;
        Vector3 leadPosition = lead.position;
        Assert.True(PlayUntil(gm, () =>
        {
            if (!missile.IsDestroyed)
            {
                leadPosition = lead.position;
            }
            return missile.IsDestroyed;
        }, 10));
        Assert.True(Vector3.Distance(leadPosition, missile.Trackable.Location()) < 0.5f);
    }

    [Fact]
    public void BombReRoute_BombTurnsToAnotherTarget()
    {
        GameManager gm = PlayCustom(lp =>
        {
            lp.bombReRouteOn = true;
            lp.GTShieldLayers = 0;
        });
        Assert.True(PlayUntil(gm, () => gm.Projectiles.Count > 0, 5));
        Projectile bomb = gm.Projectiles[0];
        GroundTarget target = bomb.GroundTarget;

        // Its target is destroyed while it flies, as by another bomb
        Assert.True(target.TakeAShieldHit(1f, 0));
        Assert.True(PlayUntil(gm, () => bomb.Diverted, 1));
        Assert.NotSame(target, bomb.GroundTarget);
        Assert.False(bomb.GroundTarget.IsDestroyed);
    }

    [Fact]
    public void SelectClosestThreat_PicksBombNearestCursor()
    {
        GameManager gm = PlayCustom(lp =>
        {
            lp.initialShipCount = 2;
            lp.MaxAttackingShips = 2;
        });
        Assert.True(PlayUntil(gm, () => gm.Projectiles.Count == 2, 5));
        Vector3 cursor = gm.TargetQuad.transform.position;
        Projectile nearest = gm.Projectiles.OrderBy(p => Vector3.Distance(cursor, p.Trackable.Location())).First();

        Rewired.ReInput.Press(StaticLogic.INPUT_AutoSelectClosest);
        EngineHost.RunFrame(Frame);
        Rewired.ReInput.Press(StaticLogic.INPUT_Fire);
        EngineHost.RunFrame(Frame);

        // The missile goes at the selected bomb, from that bomb's ship
        Assert.Equal(nearest.EnemyCode, gm.Projectiles.Single(p => p.IsMissile).EnemyCode);
    }

    [Fact]
    public void EMP_DestroysBombsInFlight()
    {
        // Spread's ten tech hubs charge the power-up
        GameManager gm = PlayCustom(lp =>
        {
            lp.Formation = GTFormations.FORMATION_Spread;
            lp.PUP_Locked_EMP = false;
            lp.ShipAmmo = 12;
        });
        Button emp = Panel(gm, "RightHUDPanel/Canvas/PUPPanel/PanelEMP/ButEMP").GetComponent<Button>();

        List<Projectile> bombs = null;
        Assert.True(PlayUntil(gm, () =>
        {
            bombs = gm.Projectiles.Where(p => !p.IsMissile && !p.IsDestroyed).ToList();
            emp.onClick.Invoke();
            return bombs.Count > 0 && bombs.All(b => b.IsDestroyed);
        }, 30));
        Assert.DoesNotContain(gm.Projectiles, p => !p.IsMissile);

        // With the tech hubs gone, the power-up charges no more
        foreach (GroundTarget tech in gm.GroundTargets.Where(g => g.IsTech))
        {
            tech.Explode();
        }
        PlayUntil(gm, () => false, 5);
        Assert.Equal(0f, Panel(gm, "RightHUDPanel/Canvas/PUPPanel/PanelEMP").GetComponent<Image>().fillAmount);
    }

    [Fact]
    public void Tutorial_SpinLesson_WaitsForBothAxes()
    {
        // A new player's New Game plays the tutorial
        GameManager gm = TestScene.Boot(TestScene.NewDataPath());
        gm.OnNewGame();
        gm.OnNewGameStart();
        Engage(gm);
        Func<string> narration = () => Text(gm, "NarrationUI_Panel/LeftCanvas/NarrationUI_Left_Text_Box/NarrationUI_Left_Text");
        Assert.True(PlayUntil(gm, () => narration().StartsWith("Turn the planet"), 20));

        Rewired.ReInput.Hold(StaticLogic.INPUT_SpinHorizontal);
        Assert.False(PlayUntil(gm, () => narration().Contains("faster"), 15));
        Rewired.ReInput.Release(StaticLogic.INPUT_SpinHorizontal);
        Rewired.ReInput.Hold(StaticLogic.INPUT_SpinVertical);
        Assert.True(PlayUntil(gm, () => narration().Contains("faster"), 15));
        Rewired.ReInput.Release(StaticLogic.INPUT_SpinVertical);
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
