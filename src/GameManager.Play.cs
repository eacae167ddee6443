/*
 * Runs a level from StartPlay to its end, one frame at a time. UpdatePlay picks the work for the
 * game state. While playing, PlayFrame reads input, moves narrations and countdowns, then updates
 * ships, projectiles, escape pods, silo flares and power-ups, and refreshes the HUD before
 * checking whether the level is over. Ships, bombs, missiles and defence shots all fly along Curvy
 * splines that SetPathAndMove builds before moving. The Projectiles list, the two LeadingTarget
 * maps and the selected silo, threat and ship are shared by all of these steps. StartPlay resets
 * that state, and CleanUpLevel tears everything down before StartLevel or the menus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Playing a level, frame by frame, and its end: input, ships and their bombs, missiles, escape pods,
/// power-ups, narrations, the level's ship settings, game over, the interval and the next level.
///
/// The scene also hands it PlanetManagerPrefab: PlanetManager.Cleanup leaves its object unusable,
/// so each level after the first gets a fresh copy (with its layers and suns as children).
/// </summary>
public partial class GameManager
{
    public GameObject PlanetManagerPrefab;

    /// <summary>
    /// Holds bombs, missiles and ship defence shots together. StartPlay replaces the list, and in
    /// this code items leave it only through RemoveProjectile, which also drops their leading
    /// targets and selection.
    /// </summary>
    public List<Projectile> Projectiles { get; private set; } = new List<Projectile>();

    // Each level's closing conversation on the interval panel is INT<level> (lines INT01_01 ...)
    public const string CONVERSATION_Interval = "INT{0:00}";

    // Bombs take this long from their ship to the ground; missiles and the defence shots fly at
    // these speeds. Bombs fly and missiles burst on an orbit half way up to the ships.
    private const float BombFlightTime = 6f;
    private const float MissileSpeed = 8f;
    private const float DefenceShotSpeed = 15f;
    /// <summary>
    /// A projectile whose TimeCheck passes this many seconds before it arrives is removed in
    /// UpdateProjectiles with no hit and no explosion.
    /// </summary>
    private const float ProjectileTimeLimit = 10f;
    // A missile's blast grows to its radius at this speed (faster than any bomb, as LeadingTarget needs)
    private const float BlastRadius = 1.5f;
    private const float BlastSpeed = 10f;
    /// <summary>
    /// When a ship's defence shot reaches the end of its path, Arrive removes every live missile
    /// closer than this.
    /// </summary>
    private const float DefenceBlastRadius = 2f;
    /// <summary>
    /// The shield damage of one bomb, one kamikaze ship, or one missile blast on the ship it was
    /// aimed at.
    /// </summary>
    private const float HitDamage = 1f;
    /// <summary>
    /// PlayFrame turns a ground target's flare light off once this many seconds have passed since
    /// its FireLightStartTime.
    /// </summary>
    private const float FlareTime = 0.5f;

    // Ships: one leg of their path, a kamikaze dive, a move to fight, the time away resupplying
    private const float ShipMoveTime = 8f;
    private const float DiveTime = 4f;
    private const float FightMoveTime = 2f;
    /// <summary>
    /// The pause in DefenceShot between a ship turning to fight and its shot leaving.
    /// </summary>
    private const float FightChargeTime = 0.5f;
    private const float ResupplyTime = 6f;
    /// <summary>
    /// A ship out of ammo heads straight up to this height above the surface while it resupplies.
    /// </summary>
    private const float ResupplyHeight = 12f;
    private const float EncroachStep = 1f;
    /// <summary>
    /// An encroaching ship's radius drops by EncroachStep on each leg, but never below PlanetRadius
    /// + MinEncroachHeight. For a planet of radius 5, a ship at 7.0 would drop to 6.0, but it is
    /// held at 6.5.
    /// </summary>
    private const float MinEncroachHeight = 1.5f;
    /// <summary>
    /// A bomb within DodgeRange of a live missile may step DodgeStep to its right and then go on to
    /// its target.
    /// </summary>
    private const float DodgeRange = 3f;
    private const float DodgeStep = 2f;

    // Escape pods
    private const float PodReleaseTime = 5f;
    /// <summary>
    /// Each city releases one pod every PodReleaseTime seconds. A pod rises straight out at
    /// PodSpeed and escapes once it is PodEscapeHeight above the surface.
    /// </summary>
    private const float PodSpeed = 1f;
    private const float PodEscapeHeight = 6f;

    /// <summary>
    /// Each bomb has one LeadingTarget. It is made on the bomb's first SetLeadingTarget, reused
    /// when the bomb re-routes or dodges, and destroyed in RemoveProjectile.
    /// </summary>
    private Dictionary<Projectile, LeadingTarget> leadingTargets = new Dictionary<Projectile, LeadingTarget>();
    // The leading target of the bomb each missile was fired at
    private Dictionary<Projectile, LeadingTarget> missileLeads = new Dictionary<Projectile, LeadingTarget>();
    /// <summary>
    /// Null on levels without escape pods. UpdatePods, Blast and CleanUpLevel all check for that.
    /// </summary>
    private PodPooler podPooler;
    /// <summary>
    /// The silo that missiles launch from. SelectSilo keeps its highlight in step with this field.
    /// </summary>
    private GroundTarget selectedSilo;
    /// <summary>
    /// The bomb that Fire aims at through its leading target. It is cleared when that bomb is
    /// removed or when a ship is picked on the HUD.
    /// </summary>
    private Projectile selectedThreat;
    private Ship selectedShip;
    /// <summary>
    /// Passed by ref to StaticLogic.UpdateInputs, so it carries over from one frame to the next.
    /// </summary>
    private Vector3? focusingOnDir;
    /// <summary>
    /// Shared by ref between both PollInputSelectThreats calls in UpdateInput.
    /// </summary>
    private bool triggerWas;
    /// <summary>
    /// HUD countdowns set in StartPlay. PlayFrame runs them down, clamped at zero.
    /// </summary>
    private float instructorTime;
    private float mannyTime;
    /// <summary>
    /// Counted in DestroyBomb and reported in the level's completion figures.
    /// </summary>
    private int bombsDestroyed;
    /// <summary>
    /// Resupply runs finished this level. It shortens the fire delay, and CheckLevelEnd uses it to
    /// count the bombs still to come.
    /// </summary>
    private int resupplyRunsDone;
    /// <summary>
    /// Seconds that every standing ship has spent together, stopped and resupplying.
    /// </summary>
    private float resupplyTimer;

    /// <summary>
    /// The radius of the path that bombs fly and missiles burst on. For example, a planet radius of
    /// 5 with a ShipOrbitHeight of 4 gives 7.
    /// </summary>
    private float MissileOrbit
    {
        get { return currentLevel.PlanetRadius + ShipOrbitHeight * 0.5f; }
    }

    /// <summary>
    /// Called at the end of OnEngage: the ships set off and the countdowns start.
    /// </summary>
    private void StartPlay()
    {
        Game_Difficulty difficulty = playerProgress.GameDifficulty;
        // A level without the planet-side instructor starts that countdown at zero.
        instructorTime = currentLevel.PlanetSideInstructor ? LevelManager.GetPlanetSideCountDown(difficulty, true) : 0f;
        mannyTime = currentLevel.PlanetSideManny ? LevelManager.GetPlanetSideCountDown(difficulty, false) : 0f;
        // A fresh list and cleared maps, so nothing from a previous level can be updated or hit.
        Projectiles = new List<Projectile>();
        leadingTargets.Clear();
        missileLeads.Clear();
        // A pooler is only created when the level allows escape pods.
        podPooler = currentLevel.AllowEscapePods ? new PodPooler(EscapePodPrefab) : null;
        selectedSilo = null;
        selectedThreat = null;
        selectedShip = null;
        bombsDestroyed = 0;
        resupplyRunsDone = 0;
        resupplyTimer = 0f;
        powerUpManager.IsAutomated = false;

        // The first silo in GroundTargets starts selected. If there is none, SelectSilo gets null
        // and nothing is highlighted.
        SelectSilo(GroundTargets.FirstOrDefault(g => g.IsSilo()));
        for (int i = 0; i < Ships.Count; i++)
        {
            // The first EncroachingShips ships in list order encroach on the planet.
            Ships[i].IsEncroachingShip = i < currentLevelState.EncroachingShips;
            // Each ship waits a full fire delay before its first salvo.
            Ships[i].FireDelayTimer = FireDelay();
            // Every ship sets off on its first leg at the standard orbit radius.
            MoveShip(Ships[i], WanderPoint(Ships[i], currentLevel.PlanetRadius + ShipOrbitHeight), ShipMoveTime);
        }
        if (currentLevelNumber == LevelManager.TUTORIAL_LEVEL)
        {
            guiManager.ShowRightContainer(true);
        }
    }

    /// <summary>
    /// Called from Update each frame.
    /// </summary>
    private void UpdatePlay()
    {
        float deltaTime = Time.deltaTime;
        // Interval and EndGame keep running here, so their panels advance while no level is being
        // played.
        switch (GameStateManager.GameState)
        {
            case Game_State.Playing:
                // The power-up info panel holds the level until it is closed
                if (!guiManager.IsInfoShowing())
                {
                    PlayFrame(deltaTime);
                }
                break;
            case Game_State.Interval:
                // The interval panel is fed this frame's time, the Submit button state, and
                // whether the quality level is above 1.
                guiManager.UpdateIntervalPanel(deltaTime, audioManager, player.GetButton(StaticLogic.INPUT_Submit), QualitySettings.GetQualityLevel() > 1);
                break;
            case Game_State.EndGame:
                // The last cutscene (Cancel skips it), then the menus
                if (player.GetButtonDown(StaticLogic.INPUT_Cancel))
                {
                    // Cancel marks the cutscene complete. The menus then follow once Progress
                    // reports that it is done.
                    panelManager.SetCompleted();
                }
                if (panelManager.Progress(deltaTime))
                {
                    panelManager.ResetPanels();
                    ShowMainMenu();
                }
                break;
        }
    }

    private void PlayFrame(float deltaTime)
    {
        // Input comes first, so a selection or a missile fired this frame is seen by the updates
        // that follow.
        UpdateInput();
        narrationManager.UpdateNarrations(deltaTime, audioManager, player.GetButtonDown(StaticLogic.INPUT_Cancel));
        if (currentLevelNumber == LevelManager.TUTORIAL_LEVEL)
        {
            string action = string.Empty;
            // The tutorial may write an action into this string, but it is not read here.
            tutorialManager.Update(deltaTime, narrationManager, guiManager, player, ref action);
        }
        instructorTime = Mathf.Max(0f, instructorTime - deltaTime);
        mannyTime = Mathf.Max(0f, mannyTime - deltaTime);

        // Ships move and fire before projectiles are updated, so a bomb launched this frame is
        // checked in the same frame.
        UpdateShips(deltaTime);
        UpdateProjectiles(deltaTime);
        UpdatePods(deltaTime);
        foreach (GroundTarget gt in GroundTargets)
        {
            if (gt.flareLight.enabled && Time.time - gt.FireLightStartTime > FlareTime)
            {
                gt.flareLight.enabled = false;
            }
        }

        // The true flag and the ground target and ship lists go to the power-up manager each
        // frame. Its effects act on those lists.
        powerUpManager.Update(GroundTargets, Ships, deltaTime, true);
        guiManager.UpdateHUDPanel(powerUpManager, narrationManager, GroundTargets, Ships, instructorTime, mannyTime);
        // The check comes last, so the level ends on the same frame as the hit or the last bomb
        // that decides it.
        CheckLevelEnd();
    }

    #region Input ==========================================================
    private void UpdateInput()
    {
        // Menu and Cancel are still handled while an input panel is showing, because the return
        // below comes after them.
        if (player.GetButtonDown(StaticLogic.INPUT_Menu))
        {
            guiManager.ToggleHUDMenu();
            Notify(StaticLogic.INPUT_Menu);
        }
        if (player.GetButtonDown(StaticLogic.INPUT_Cancel))
        {
            Notify(StaticLogic.INPUT_Cancel);
        }
        // Tutorial choices are also taken before that return, so a choice can be made while its
        // panel has input.
        if (tutorialManager.HasChoiceToMake())
        {
            // A choice is picked with Submit or Cancel; the choice's code ends with the action's name
            if (player.GetButtonDown(StaticLogic.INPUT_Submit)) tutorialManager.MakeChoiceDecision(StaticLogic.INPUT_Submit, narrationManager);
            else if (player.GetButtonDown(StaticLogic.INPUT_Cancel)) tutorialManager.MakeChoiceDecision(StaticLogic.INPUT_Cancel, narrationManager);
        }
        // The game's inputs wait while a panel that takes input is up
        if (guiManager.IsInputUIShowing())
        {
            // Camera, targeting, firing and power-up input are all skipped for this frame.
            return;
        }

        // Unscaled time is used, so the camera and cursor still respond if time scale changes.
        StaticLogic.UpdateInputs(player, Time.unscaledDeltaTime, currentLevel.PlanetRadius, MainCamera, TargetQuad.transform.position,
            TargetRotaterParent, PlanetCamRotaterParent, true, true, ref focusingOnDir);
        // Each axis that moved is notified on its own
        foreach (string axis in new[] { StaticLogic.INPUT_SpinHorizontal, StaticLogic.INPUT_SpinVertical, StaticLogic.INPUT_TargetHorizontal, StaticLogic.INPUT_TargetVertical })
        {
            // An axis counts as moved when it is at any non-zero value this frame.
            if (player.GetAxis(axis) != 0f)
            {
                Notify(axis);
            }
        }

        // The live bombs are listed once, in Projectiles order. Both selection modes below use
        // this order.
        List<Projectile> bombs = Projectiles.Where(IsLiveBomb).ToList();
        if (StaticLogic.PollInputSelectThreats(player, StaticLogic.INPUT_AutoSelectClosest, ref triggerWas))
        {
            // The bomb nearest the target cursor
            Vector3 cursor = TargetQuad.transform.position;
            // Bombs are sorted by distance to the target cursor. If there are no bombs,
            // FirstOrDefault gives null and the selection is cleared.
            selectedThreat = bombs.OrderBy(b => Vector3.Distance(cursor, b.Trackable.Location())).FirstOrDefault();
            Notify(StaticLogic.INPUT_AutoSelectClosest);
        }
        if (StaticLogic.PollInputSelectThreats(player, StaticLogic.INPUT_AutoCycleThreats, ref triggerWas))
        {
            // IndexOf gives -1 for a null or vanished selection, so cycling starts at the first
            // bomb. With 3 bombs and index 2 selected, (2 + 1) % 3 wraps to 0.
            selectedThreat = bombs.Count == 0 ? null : bombs[(bombs.IndexOf(selectedThreat) + 1) % bombs.Count];
            Notify(StaticLogic.INPUT_AutoCycleThreats);
        }
        if (player.GetButtonDown(StaticLogic.INPUT_Fire))
        {
            FireMissile();
            Notify(StaticLogic.INPUT_Fire);
        }
        if (player.GetButtonDown(StaticLogic.INPUT_CycleTechTools))
        {
            powerUpManager.ToggleSelected();
            Notify(StaticLogic.INPUT_CycleTechTools);
        }
        // Activate does nothing unless a power-up is selected. UsePowerUp then decides whether to
        // toggle it, cancel it or start it.
        if (player.GetButtonDown(StaticLogic.INPUT_ActivateTechTool) && powerUpManager.HasSelected())
        {
            UsePowerUp(powerUpManager.GetSelected().Name);
            Notify(StaticLogic.INPUT_ActivateTechTool);
        }
    }

    private void Notify(string inputCode)
    {
        // Input notifications only matter to the tutorial level's lessons.
        if (currentLevelNumber == LevelManager.TUTORIAL_LEVEL)
        {
            tutorialManager.NotifyInput(inputCode);
        }
    }

    private void SelectSilo(GroundTarget silo)
    {
        // The old silo's highlight is turned off only while that silo still stands.
        if (selectedSilo != null && !selectedSilo.IsDestroyed)
        {
            selectedSilo.SetHighlightingOff();
        }
        selectedSilo = silo;
        // Passing null clears the selection and leaves no silo highlighted.
        if (silo != null)
        {
            silo.SetHighlightingOn(GroundTarget.SiloActiveColor);
        }
    }

    private void PlayHUDGTEvent(int GTID)
    {
        GroundTarget gt = StaticLogic.GetGTFromSiloId(GTID, GroundTargets);
        // A HUD click only selects a ground target that is a silo and still standing.
        if (gt != null && gt.IsSilo() && !gt.IsDestroyed)
        {
            SelectSilo(gt);
        }
    }

    private void PlayHUDShipEvent(int ShipID)
    {
        Ship ship = StaticLogic.GetShipFromShipId(ShipID, Ships);
        if (ship != null && !ship.IsDestroyed)
        {
            // Fire now goes at this ship; it stays the ship to hack
            selectedShip = ship;
            // Clearing the threat matters because FireMissile checks the selected threat before
            // the selected ship.
            selectedThreat = null;
        }
    }
    #endregion Input

    #region Ships ==========================================================
    private float FireDelay()
    {
        // The delay depends on difficulty, the level's state and how many resupply runs are done.
        return LevelManager.GetModifiedShipsFireDelayTime(playerProgress.GameDifficulty, currentLevelState, resupplyRunsDone);
    }

    private static CurvySpline SplineOf(Ship ship)
    {
        // Each ship owns its own spline, which is rebuilt for every new leg.
        return ship.Trackable.SplineController.Spline;
    }

    /// <summary>
    /// A point on the orbit of this radius, up to a quarter turn from where the ship is.
    /// </summary>
    private static Vector3 WanderPoint(Ship ship, float radius)
    {
        // The ship's direction plus a random unit vector, scaled to the radius. The turn is half
        // the angle between the two, so a perpendicular random vector gives 45 degrees.
        return (ship.Trackable.UnitLocation() + Random.onUnitSphere).normalized * radius;
    }

    private void MoveShip(Ship ship, Vector3 target, float time)
    {
        // The target's distance from the centre is passed as the path radius.
        SplineParameters path = new SplineParameters(SplineOf(ship), ship.Trackable.Location(), target, target.magnitude, 0f);
        // The move's enumerator is handed to SetPathAndMove, so it only starts after the spline is
        // set.
        StartCoroutine(SetPathAndMove(path, ship.BeginMoving(time)));
    }

    private static IEnumerator SetPathAndMove(SplineParameters path, IEnumerator move)
    {
        // Yielding an enumerator in a Unity coroutine waits for it to finish, so the spline is
        // complete before the move begins.
        yield return StaticLogic.SetSpline(path);
        yield return move;
    }

    private bool CanAttack(Ship ship)
    {
        // Only visible ships with ammo that are not resupplying, diving or fighting can start a
        // salvo.
        return !ship.IsDestroyed && ship.IsVisible() && !ship.ReSupplying && !ship.Kamikazee && !ship.Fight && ship.HasAmmo();
    }

    private void UpdateShips(float deltaTime)
    {
        // At most MaxAttackingShips attack at once; a hacked ship always does, at the other ships
        List<Ship> attackers = Ships.Where(s => CanAttack(s) && !s.Hacked).Take(currentLevelState.MaxAttackingShips)
            .Concat(Ships.Where(s => CanAttack(s) && s.Hacked)).ToList();
        // A snapshot of the living ships, because ships can be destroyed during the loop.
        foreach (Ship ship in Ships.Where(s => !s.IsDestroyed).ToList())
        {
            ship.CheckAnimating(deltaTime);
            ship.FireDelayTimer -= deltaTime;
            if (attackers.Contains(ship) && ship.CanFire())
            {
                // The fire delay restarts when a salvo begins, not when it ends.
                ship.FireDelayTimer = FireDelay();
                StartCoroutine(FireSalvo(ship));
            }
            if (!ship.HasAmmo() && !ship.ReSupplying && !ship.Kamikazee && !ship.Fight)
            {
                // Each ship can make a resupply trip only while the level's run count is not used
                // up. After that, an empty ship may dive instead.
                if (resupplyRunsDone < currentLevelState.shipResupplyRuns)
                {
                    // Out to resupply: grey on the HUD until the run is over
                    ship.ReSupplying = true;
                    // The ship goes straight out along its current direction to PlanetRadius +
                    // ResupplyHeight.
                    MoveShip(ship, ship.Trackable.UnitLocation() * (currentLevel.PlanetRadius + ResupplyHeight), ShipMoveTime);
                }
                else if (currentLevelState.ShipKamikazee && GroundTargets.Any(g => !g.IsDestroyed))
                {
                    // Nothing left to fire: it dives at the nearest ground target
                    ship.Kamikazee = true;
                    // The dive target is picked only from ground targets still standing. The ship
                    // dives at that target's position in DiveTime.
                    ship.GroundTarget = StaticLogic.FindBestGroundTarget(GroundTargets.Where(g => !g.IsDestroyed).ToList(), ship.Trackable.Location(), true);
                    MoveShip(ship, ship.GroundTarget.SiloClone.transform.position, DiveTime);
                }
            }
            // A ship that has stopped has finished its leg, and ShipPathDone gives it the next
            // one.
            if (!ship.IsMoving)
            {
                ShipPathDone(ship);
            }
        }
        UpdateResupplyRun(deltaTime);
        UpdateShipDefence();
    }

    private void ShipPathDone(Ship ship)
    {
        // The standard orbit radius that non-encroaching ships return to.
        float orbit = currentLevel.PlanetRadius + ShipOrbitHeight;
        if (ship.Kamikazee)
        {
            // It hits as a bomb would, and is gone
            HitGroundTarget(ship.GroundTarget, ship.ID());
            // The ship is destroyed by the same call, whatever the hit did to the target.
            DestroyShip(ship);
        }
        else if (!ship.ReSupplying)
        {
            // Any fight move is over once a path ends, so the ship can defend again.
            ship.Fight = false;
            float radius = ship.Trackable.Location().magnitude;
            if (ship.IsEncroachingShip)
            {
                // Each leg brings it closer to the planet
                radius = Mathf.Max(currentLevel.PlanetRadius + MinEncroachHeight, radius - EncroachStep);
            }
            else if (radius > orbit + 1f)
            {
                // A non-encroaching ship more than 1 above orbit, such as one back from a fight,
                // drops back to the orbit. A ship below the orbit keeps its radius.
                radius = orbit;
            }
            MoveShip(ship, WanderPoint(ship, radius), ShipMoveTime);
        }
    }

    /// <summary>
    /// A resupply run starts once every ship left is out resupplying; after it they come back with
    /// their ammo, and the fire delay shortens with each run done.
    /// </summary>
    private void UpdateResupplyRun(float deltaTime)
    {
        List<Ship> standing = Ships.Where(s => !s.IsDestroyed).ToList();
        // A run waits until every standing ship is resupplying and has stopped moving. The timer
        // only counts while that holds.
        if (standing.Count == 0 || !standing.All(s => s.ReSupplying && !s.IsMoving))
        {
            return;
        }
        resupplyTimer += deltaTime;
        if (resupplyTimer < ResupplyTime)
        {
            return;
        }
        // The timer resets, so the next run counts from zero.
        resupplyTimer = 0f;
        resupplyRunsDone++;
        foreach (Ship ship in standing)
        {
            // Every standing ship gets its full ammo back and a fire delay that reflects the new
            // run count, then sets off at orbit radius.
            ship.Ammo = currentLevelState.ShipAmmo;
            ship.ReSupplying = false;
            ship.FireDelayTimer = FireDelay();
            MoveShip(ship, WanderPoint(ship, currentLevel.PlanetRadius + ShipOrbitHeight), ShipMoveTime);
        }
    }

    private IEnumerator FireSalvo(Ship ship)
    {
        // A salvo stops early if the ship can no longer attack or play stops. With ShipSalvoNum 3
        // and a delay of 0.5, bombs leave at 0, 0.5 and 1.0 seconds.
        for (int i = 0; i < currentLevelState.ShipSalvoNum && CanAttack(ship) && GameStateManager.GameState == Game_State.Playing; i++)
        {
            FireBomb(ship);
            yield return new WaitForSeconds(currentLevelState.ShipSalvoDelay);
        }
    }

    private void FireBomb(Ship ship)
    {
        Vector3 from = ship.Trackable.Location();
        Projectile bomb;
        if (ship.Hacked)
        {
            // A hacked ship's bombs go at the other ships
            List<Ship> others = Ships.Where(s => !s.IsDestroyed && !s.Equals(ship)).ToList();
            if (others.Count == 0)
            {
                return;
            }
            Ship target = StaticLogic.FindBestShip(others, from, true);
            // A speed of 0 makes the bomb take BombFlightTime over its path at MissileOrbit
            // radius.
            bomb = LaunchProjectile(BombPrefab, from, target.Trackable.Location(), MissileOrbit, false, 0f);
            bomb.ShipTarget = target;
            bomb.FromHacked = true;
        }
        else
        {
            List<GroundTarget> standing = GroundTargets.Where(g => !g.IsDestroyed).ToList();
            if (standing.Count == 0)
            {
                return;
            }
            // A ground target directly on the ship's path is preferred. Otherwise the best
            // standing target is taken.
            GroundTarget target = StaticLogic.FindDirectGTOnPath(standing, ship.Trackable.UnitLocation(), from, true)
                ?? StaticLogic.FindBestGroundTarget(standing, from, true);
            bomb = LaunchProjectile(BombPrefab, from, target.SiloClone.transform.position, MissileOrbit, false, 0f);
            bomb.GroundTarget = target;
        }
        // The EnemyCode links the bomb to its ship. A missile fired at this bomb inherits it,
        // which sets off that ship's defence.
        bomb.EnemyCode = ship.ID();
        ship.Ammo--;
        ship.Fired++;
        ship.Target = bomb.Target;
        SetLeadingTarget(bomb);
    }

    private void DestroyShip(Ship ship)
    {
        // Explode runs only once. The explosion effect and Deactivate run on every call.
        if (!ship.IsDestroyed)
        {
            ship.Explode();
        }
        StaticLogic.ShowExplosion(ExplosionPrefab, ship.Trackable.Location(), ship.Trackable.UnitLocation());
        ship.Deactivate();
        // Clearing the selection stops FireMissile and the Hack power-up from aiming at a dead
        // ship.
        if (ship.Equals(selectedShip))
        {
            selectedShip = null;
        }
    }

    /// <summary>
    /// Ship defence: a ship fires at a missile that comes for it or for its bombs (the missile's
    /// EnemyCode is the ship's), from a fight point towards the missile.
    /// </summary>
    private void UpdateShipDefence()
    {
        if (!currentLevelState.shipDefenceOn)
        {
            return;
        }
        // Only missiles with an EnemyCode count. These were fired at a ship or at a ship's bomb.
        foreach (Projectile missile in Projectiles.Where(p => p.IsMissile && !p.IsDestroyed && p.EnemyCode.HasValue).ToList())
        {
            Ship ship = StaticLogic.GetShipFromShipId(missile.EnemyCode.Value, Ships);
            // A ship already diving, resupplying, fighting or engaged with a missile does not
            // react.
            if (ship == null || ship.IsDestroyed || ship.Kamikazee || ship.ReSupplying || ship.Fight || ship.EngagedProjID.HasValue)
            {
                continue;
            }
            // The ship is marked engaged with this missile, so later frames do not start a second
            // defence for it.
            ship.EngagedProjID = missile.ID();
            ship.Fight = true;
            ship.FireWarning = true;
            float distance = Vector3.Distance(ship.Trackable.Location(), missile.Trackable.Location());
            // The fight point depends on how far the missile is from the ship.
            Vector3 fightTarget = StaticLogic.GetFightTarget(ship, missile, distance, ShipOrbitHeight, currentLevel.PlanetRadius, BlastRadius);
            MoveShip(ship, fightTarget, FightMoveTime);
            StartCoroutine(DefenceShot(ship, missile));
        }
    }

    private IEnumerator DefenceShot(Ship ship, Projectile missile)
    {
        // After the charge pause the warning ends, and the shot is abandoned if the ship or
        // missile is gone or play has stopped.
        yield return new WaitForSeconds(FightChargeTime);
        ship.FireWarning = false;
        if (ship.IsDestroyed || missile.IsDestroyed || GameStateManager.GameState != Game_State.Playing)
        {
            yield break;
        }
        // The shot flies its own path from where the ship is: it aims at the point of the missile's
        // own path that the missile reaches when the shot gets there
        Vector3 shipPos = ship.Trackable.Location();
        // The time a shot at DefenceShotSpeed needs to meet the missile, taken along the missile's
        // current heading and speed.
        float time = StaticLogic.FirstOrderInterceptTime(DefenceShotSpeed, missile.Trackable.Location() - shipPos,
            missile.Trackable.Forward() * missile.Trackable.GetSpeed());
        // The aim is held to the missile's remaining path. With speed 8 and a time of 0.5, the aim
        // is 4 ahead, unless only 3 remain, in which case it is 3.
        float ahead = Mathf.Min(missile.Trackable.GetSpeed() * time, missile.Trackable.GetRemainingDistance());
        Vector3 aim = missile.Trackable.GetInterpolatedPositionByDistance(ahead);
        // The shot has neither a ground target nor a ship target. That makes it a non-bomb, so it
        // cannot be selected or caught in blasts, and Arrive treats it as a defence burst.
        Projectile shot = LaunchProjectile(BombPrefab, shipPos, aim, aim.magnitude, false, DefenceShotSpeed);
        shot.EnemyCode = ship.ID();
    }
    #endregion Ships

    #region Projectiles ==========================================================
    /// <summary>
    /// A bomb or missile on its own spline from start to target; it takes BombFlightTime when speed
    /// is 0.
    /// </summary>
    private Projectile LaunchProjectile(GameObject prefab, Vector3 start, Vector3 target, float pathRadius, bool isMissile, float speed)
    {
        // Each projectile gets its own spline object, which the projectile is created with.
        GameObject splineClone = Instantiate(ProjectileSplinePrefab);
        GameObject clone = Instantiate(prefab, start, Quaternion.identity);
        // The projectile's controller follows the new spline.
        clone.GetComponent<SplineController>().Spline = splineClone.GetComponent<CurvySpline>();
        Projectile proj = new Projectile(splineClone, clone, isMissile);
        proj.Target = target;
        SetProjectilePath(proj, start, target, pathRadius, speed);
        Projectiles.Add(proj);
        return proj;
    }

    private void SetProjectilePath(Projectile proj, Vector3 start, Vector3 target, float pathRadius, float speed)
    {
        SplineController sc = proj.GetSplineController();
        SplineParameters path = new SplineParameters(sc.Spline, start, target, pathRadius, 0f);
        StartCoroutine(SetPathAndMove(path, proj.BeginMoving()));
        // A speed of 0 means the flight takes BombFlightTime over the spline's length. For
        // example, a length of 12 gives 2 units per second.
        sc.Speed = speed > 0f ? speed : sc.Spline.Length / BombFlightTime;
        // A new path restarts the time limit. UpdateProjectiles puts a missile's count back after
        // re-aiming it.
        proj.TimeCheck = 0f;
    }

    private void SetLeadingTarget(Projectile bomb)
    {
        LeadingTarget lt;
        // A bomb keeps one lead object. It is re-aimed after each re-route or dodge rather than
        // replaced.
        if (!leadingTargets.TryGetValue(bomb, out lt))
        {
            lt = Instantiate(LeadingTargetPrefab).GetComponent<LeadingTarget>();
            lt.Init(BlastRadius, BlastSpeed);
            leadingTargets[bomb] = lt;
        }
        // The lead tracks the bomb at MissileOrbit.
        lt.SetLeadingTarget(bomb.Trackable, bomb.ID(), 0f, MissileOrbit);
    }

    private static bool IsBomb(Projectile p)
    {
        // A defence shot has no target, so only a bomb fired at a ground target or a ship counts.
        return !p.IsMissile && (p.GroundTarget != null || p.ShipTarget != null);
    }

    private static bool IsLiveBomb(Projectile p)
    {
        return IsBomb(p) && !p.IsDestroyed;
    }

    /// <summary>
    /// Where a moving ship will be on its path when a missile from the selected silo gets there;
    /// the flight time is taken again to each new point so it settles.
    /// </summary>
    private Vector3 ShipInterceptPoint(Ship ship)
    {
        Vector3 aim = ship.Trackable.Location();
        // A ship that is not tracking its path is aimed at where it is now.
        if (!ship.Trackable.IsTracking())
        {
            return aim;
        }
        // Four rounds are used: each one takes the missile's flight time from the silo to the
        // latest aim, then moves the aim that far along the ship's path.
        for (int i = 0; i < 4; i++)
        {
            float flightTime = StaticLogic.SphericalDistance(selectedSilo.UnitLocation, aim, MissileOrbit) / MissileSpeed;
            // The new aim is the point the ship reaches at its speed during that flight time.
            aim = ship.Trackable.GetInterpolatedPositionByDistance(ship.Trackable.GetSpeed() * flightTime);
        }
        return aim;
    }

    private void FireMissile()
    {
        // No missile can launch without a standing selected silo.
        if (selectedSilo == null || selectedSilo.IsDestroyed)
        {
            return;
        }
        Vector3 aim;
        Ship shipTarget = null;
        int? enemyCode = null;
        LeadingTarget lead = null;
        // Manual targeting sends the missile to the cursor position, placed on the missile orbit.
        if (currentLevel.ManualTargetting)
        {
            aim = StaticLogic.GetPointOnOrbit(TargetQuad.transform.position, MissileOrbit);
        }
        else if (selectedThreat != null && IsLiveBomb(selectedThreat))
        {
            // Every live bomb has an entry from SetLeadingTarget, so this lookup finds it.
            lead = leadingTargets[selectedThreat];
            aim = lead.GetLeadPoint();
            // The missile takes the bomb's ship code, so that ship may defend against it.
            enemyCode = selectedThreat.EnemyCode;
        }
        else if (selectedShip != null && !selectedShip.IsDestroyed)
        {
            shipTarget = selectedShip;
            aim = ShipInterceptPoint(selectedShip);
            enemyCode = selectedShip.ID();
        }
        else
        {
            // With no threat or ship selected, nothing is launched and the silo does not fire.
            return;
        }
        // The silo's fire time is passed in. PlayFrame's flare check compares against the silo's
        // FireLightStartTime.
        selectedSilo.Fire(Time.time);
        Projectile missile = LaunchProjectile(MissilePrefab, selectedSilo.SiloClone.transform.position, aim, MissileOrbit, true, MissileSpeed);
        missile.ShipTarget = shipTarget;
        missile.EnemyCode = enemyCode;
        if (lead != null)
        {
            // The missile is registered, so it keeps re-aiming at this lead while both exist.
            missileLeads[missile] = lead;
        }
    }

    private void UpdateProjectiles(float deltaTime)
    {
        Game_Difficulty difficulty = playerProgress.GameDifficulty;
        // A snapshot, because blasts and arrivals remove projectiles while the loop runs.
        foreach (Projectile proj in Projectiles.ToList())
        {
            // Gone already, in another's blast (a removed projectile is cleaned up, so nothing is
            // called on it)
            if (!Projectiles.Exists(p => ReferenceEquals(p, proj)))
            {
                continue;
            }
            proj.TimeCheck += deltaTime;
            if (proj.IsDestroyed)
            {
                // A missile's blast grows to its radius, then it goes
                proj.ExplodingRadius = Mathf.Min(BlastRadius, proj.ExplodingRadius + BlastSpeed * deltaTime);
                // The blast is applied every frame while it grows, so things reached later in the
                // growth are hit too.
                Blast(proj);
                if (proj.ExplodingRadius >= BlastRadius)
                {
                    RemoveProjectile(proj);
                }
                continue;
            }
            if (proj.TimeCheck > ProjectileTimeLimit)
            {
                RemoveProjectile(proj);
                continue;
            }
            // At the end of its path the projectile is resolved by Arrive.
            if (proj.Trackable.GetTravelledRatio() >= 1f)
            {
                Arrive(proj);
                continue;
            }
            LeadingTarget lead;
            // Re-aiming happens only while the lead still tracks a bomb and has moved off the
            // missile's current target.
            if (missileLeads.TryGetValue(proj, out lead) && lead.Tracked != null && lead.transform.position != proj.Target)
            {
                // A missile fired at a bomb keeps on its way to that bomb's leading target
                float timeCheck = proj.TimeCheck;
                proj.Target = lead.transform.position;
                SetProjectilePath(proj, proj.Trackable.Location(), proj.Target, MissileOrbit, MissileSpeed);
                // The saved TimeCheck is put back, so re-aiming does not reset the missile's
                // ten-second limit.
                proj.TimeCheck = timeCheck;
            }
            // Missiles and defence shots stop here. Re-routing, dodging and leads apply to bombs
            // only.
            if (!IsBomb(proj))
            {
                continue;
            }
            // Re-routing needs the level setting, a destroyed target and at least one ground
            // target still standing.
            if (proj.GroundTarget != null && proj.GroundTarget.IsDestroyed && currentLevelState.bombReRouteOn && GroundTargets.Any(g => !g.IsDestroyed))
            {
                // Its target is gone: it turns to the nearest one standing
                Vector3 location = proj.Trackable.Location();
                proj.GroundTarget = StaticLogic.FindBestGroundTarget(GroundTargets.Where(g => !g.IsDestroyed).ToList(), location, true);
                // The bomb is marked as diverted, and it keeps its speed on the new path.
                proj.Diverted = true;
                SetProjectilePath(proj, location, proj.GroundTarget.SiloClone.transform.position, MissileOrbit, proj.Trackable.GetSpeed());
                SetLeadingTarget(proj);
            }
            if (currentLevelState.dodgybombsOn)
            {
                foreach (Projectile missile in Projectiles.Where(p => p.IsMissile && !p.IsDestroyed))
                {
                    // A bomb dodges each missile at most once, and only when CanDodge allows it at
                    // this difficulty.
                    if (!proj.IsDodging(missile.ID()) && proj.CanDodge(difficulty)
                        && Vector3.Distance(missile.Trackable.Location(), proj.Trackable.Location()) < DodgeRange)
                    {
                        // A step aside, then on to its target
                        proj.Dodge(missile.ID());
                        // The step goes to the bomb's right, and the new path runs from there to
                        // its original target.
                        Vector3 aside = proj.Trackable.Location() + proj.Trackable.Right() * DodgeStep;
                        SetProjectilePath(proj, aside, proj.Target, MissileOrbit, proj.Trackable.GetSpeed());
                        SetLeadingTarget(proj);
                    }
                }
            }
            // While a missile is on its way to the bomb, the leading target keeps over the bomb (no silo
            // to lead from) for that missile to follow
            LeadingTarget bombLead = leadingTargets[proj];
            bombLead.Progress(deltaTime, missileLeads.ContainsValue(bombLead) ? null : selectedSilo, MissileSpeed);
        }
    }

    /// <summary>
    /// A projectile at the end of its path: a missile bursts (its blast hits what it reaches), a
    /// bomb hits its target's shield, a defence shot destroys the missiles near it.
    /// </summary>
    private void Arrive(Projectile proj)
    {
        Vector3 location = proj.Trackable.Location();
        if (proj.IsMissile)
        {
            // A missile stays in the list as destroyed. Its blast grows over the next frames in
            // UpdateProjectiles.
            proj.Explode();
            StaticLogic.ShowExplosion(ExplosionPrefab, location, location.normalized);
            return;
        }
        if (proj.ShipTarget != null)
        {
            // A bomb from a hacked ship damages its target ship. The ship is destroyed if
            // TakeAShieldHit reports it.
            if (!proj.ShipTarget.IsDestroyed && proj.ShipTarget.TakeAShieldHit(HitDamage, proj.ID()))
            {
                DestroyShip(proj.ShipTarget);
            }
        }
        else if (proj.GroundTarget != null)
        {
            HitGroundTarget(proj.GroundTarget, proj.ID());
        }
        else
        {
            // Every live missile near the end of a defence shot is removed with an explosion.
            foreach (Projectile missile in Projectiles.Where(p => p.IsMissile && !p.IsDestroyed).ToList())
            {
                if (Vector3.Distance(missile.Trackable.Location(), location) < DefenceBlastRadius)
                {
                    StaticLogic.ShowExplosion(ExplosionPrefab, missile.Trackable.Location(), missile.Trackable.Forward());
                    RemoveProjectile(missile);
                }
            }
        }
        StaticLogic.ShowExplosion(ExplosionPrefab, location, location.normalized);
        // Bombs and defence shots are removed as soon as they arrive.
        RemoveProjectile(proj);
    }

    private void HitGroundTarget(GroundTarget gt, int hitID)
    {
        // The explosion is shown only for the hit that destroys the target. A hit on ruins shows
        // none.
        bool wasDestroyed = gt.IsDestroyed;
        if (gt.TakeAShieldHit(HitDamage, hitID) && !wasDestroyed)
        {
            StaticLogic.ShowExplosion(ExplosionPrefab, gt.SiloClone.transform.position, gt.UnitLocation);
            if (gt == selectedSilo)
            {
                // When the selected silo falls, the selection moves to the first standing silo, or
                // to none.
                selectedSilo = null;
                SelectSilo(GroundTargets.FirstOrDefault(g => g.IsSilo() && !g.IsDestroyed));
            }
        }
    }

    /// <summary>
    /// Bombs and escape pods inside a missile's blast are destroyed; the ship it was aimed at takes
    /// a hit once, when inside the blast.
    /// </summary>
    private void Blast(Projectile missile)
    {
        Vector3 centre = missile.Trackable.Location();
        Ship ship = missile.ShipTarget;
        // WasHitByProjectile limits the ship to one hit from this missile across all the frames
        // its blast grows.
        if (ship != null && !ship.IsDestroyed && !ship.WasHitByProjectile(missile.ID())
            && Vector3.Distance(ship.Trackable.Location(), centre) <= missile.ExplodingRadius && ship.TakeAShieldHit(HitDamage, missile.ID()))
        {
            DestroyShip(ship);
        }
        // Every live bomb inside the radius is destroyed, and the missile counts how many it took.
        foreach (Projectile bomb in Projectiles.Where(IsLiveBomb).ToList())
        {
            if (Vector3.Distance(bomb.Trackable.Location(), centre) <= missile.ExplodingRadius)
            {
                missile.destroyedBombs++;
                DestroyBomb(bomb);
            }
        }
        if (podPooler != null)
        {
            foreach (EscapePod pod in podPooler.GetActivePods())
            {
                if (Vector3.Distance(pod.PodClone.transform.position, centre) <= missile.ExplodingRadius)
                {
                    // The population manager is told of the loss before the pod is set inactive.
                    populationManager.PodDestroyed(pod, GroundTargets);
                    pod.PodClone.SetActive(false);
                }
            }
        }
    }

    private void DestroyBomb(Projectile bomb)
    {
        // Both EMP and missile blasts count here.
        bombsDestroyed++;
        StaticLogic.ShowExplosion(ExplosionPrefab, bomb.Trackable.Location(), bomb.Trackable.Forward());
        RemoveProjectile(bomb);
    }

    private void RemoveProjectile(Projectile proj)
    {
        // Explode runs only for projectiles not already destroyed. A burst missile has been
        // exploded before its blast ends.
        if (!proj.IsDestroyed)
        {
            proj.Explode();
        }
        LeadingTarget lt;
        // Removing a bomb also destroys its lead object and drops it from the map.
        if (leadingTargets.TryGetValue(proj, out lt))
        {
            lt.Destroy();
            Destroy(lt.gameObject);
            leadingTargets.Remove(proj);
        }
        // A missile stops following any lead, and a selected threat that is removed is deselected.
        missileLeads.Remove(proj);
        if (proj == selectedThreat)
        {
            selectedThreat = null;
        }
        Projectiles.Remove(proj);
        // The projectile's own objects are cleaned up last, after every reference to it here is
        // gone.
        proj.CleanUp();
    }
    #endregion Projectiles

    #region Escape pods ==========================================================
    private void UpdatePods(float deltaTime)
    {
        if (podPooler == null)
        {
            return;
        }
        // Each city that can release pods keeps its own timer.
        foreach (GroundTarget city in GroundTargets.Where(g => g.CanReleasePods()))
        {
            city.LastPodReleaseElapsedTime += deltaTime;
            if (city.LastPodReleaseElapsedTime < PodReleaseTime)
            {
                continue;
            }
            // The timer resets even when the pool has no free pod, so the city waits another full
            // period.
            city.LastPodReleaseElapsedTime = 0f;
            EscapePod pod = podPooler.GetPooledPod();
            if (pod != null)
            {
                populationManager.PodLeaveCity(pod, city);
                pod.PodClone.transform.position = city.SiloClone.transform.position;
            }
        }
        foreach (EscapePod pod in podPooler.GetActivePods())
        {
            Transform t = pod.PodClone.transform;
            // The pod moves straight out from the planet's centre. At PodSpeed 1, a pod leaving a
            // planet of radius 5 escapes past 11 after about 6 seconds.
            t.position += t.position.normalized * PodSpeed * deltaTime;
            if (t.position.magnitude > currentLevel.PlanetRadius + PodEscapeHeight)
            {
                // Escaped pods are reported to the population manager and set inactive.
                populationManager.PodEscapes(pod, GroundTargets);
                pod.PodClone.SetActive(false);
            }
        }
    }
    #endregion Escape pods

    #region Power-ups ==========================================================
    private void UsePowerUp(string name)
    {
        // Target extension is toggled on and off without the activate and deactivate flow below.
        if (name == PowerUpManager.TargetExtension)
        {
            if (powerUpManager.CanActivate(name))
            {
                powerUpManager.ToggleTargetExtension(!powerUpManager.IsTargetExtended(), audioManager);
                guiManager.SetImageExtend(powerUpManager.IsTargetExtended());
            }
            return;
        }
        // Using a power-up again while it is running cancels it.
        if (powerUpManager.ReadyToCancel(name))
        {
            // Stopping raises the complete events, which deactivate the effect
            if (name == PowerUpManager.PUP_Disruptor) powerUpManager.StopShieldDisruption(GroundTargets, Ships);
            else if (name == PowerUpManager.PUP_Hack) powerUpManager.StopHack(Ships);
            else
            {
                powerUpManager.IsAutomated = false;
                powerUpManager.Deactivate();
            }
            return;
        }
        // Hack also needs a living selected ship to act on.
        if (!powerUpManager.CanActivate(name) || (name == PowerUpManager.PUP_Hack && (selectedShip == null || selectedShip.IsDestroyed)))
        {
            return;
        }
        powerUpManager.Activate(name);
        // The power-up's charge is reset when it is used.
        powerUpManager.ResetCharged(name, false);
        switch (name)
        {
            case PowerUpManager.PUP_Overdrive:
                foreach (GroundTarget gt in GroundTargets)
                {
                    gt.TakeAShieldBoost();
                }
                // Overdrive and EMP act at once and deactivate immediately.
                powerUpManager.Deactivate();
                break;
            case PowerUpManager.PUP_EMP:
                foreach (Projectile bomb in Projectiles.Where(IsLiveBomb).ToList())
                {
                    DestroyBomb(bomb);
                }
                powerUpManager.Deactivate();
                break;
            case PowerUpManager.PUP_Disruptor:
                // Disruptor, Hack and Automatic keep running until UsePowerUp cancels them.
                powerUpManager.StartShieldDisruption(GroundTargets, Ships);
                break;
            case PowerUpManager.PUP_Hack:
                powerUpManager.StartHack(selectedShip, Ships);
                break;
            case PowerUpManager.PUP_Automatic:
                powerUpManager.IsAutomated = true;
                break;
        }
    }

    private void PlayPUPButton(string name)
    {
        // HUD power-up buttons only work while playing.
        if (GameStateManager.GameState == Game_State.Playing)
        {
            UsePowerUp(name);
        }
    }

    private void PlayEnergyChanged()
    {
        // A full energy bar flashes
        if (powerUpManager.GetEnergy() >= 1f && !guiManager.animatingEnergyBar)
        {
            // The animatingEnergyBar check keeps a second flash from starting while one is
            // running.
            guiManager.StartCoroutine(guiManager.AnimateEnergyBar(powerUpManager));
            audioManager.Play2DAudio("UIFocus");
        }
    }

    private void PlayNotifyCharged()
    {
        audioManager.Play2DAudio("UIFocus");
    }

    private void PlaySelectedChanged()
    {
        if (powerUpManager.HasSelected())
        {
            guiManager.UpdateSelectedPUP(powerUpManager);
            audioManager.Play2DAudio("UIClick");
        }
    }
    #endregion Power-ups

    #region The end ==========================================================
    private void CheckLevelEnd()
    {
        // A formation without ground targets plays on
        if (GroundTargets.Count == 0)
        {
            return;
        }
        bool standing = GroundTargets.Any(g => !g.IsDestroyed);
        // This counts the bombs per ship from runs not yet made. With 2 runs, 1 done and ammo 5,
        // each ship still has 5 more.
        int futureBombsPerShip = (currentLevelState.shipResupplyRuns - resupplyRunsDone) * currentLevelState.ShipAmmo;
        // Losing every ground target loses the level.
        if (!standing)
        {
            EndLevel(false);
        }
        else if (StaticLogic.GetTotalBombs(Ships, Projectiles, futureBombsPerShip) == 0 && !Ships.Any(s => s.Kamikazee && !s.IsDestroyed)
            && (currentLevelNumber != LevelManager.TUTORIAL_LEVEL || tutorialManager.IsCompleted(narrationManager)))
        {
            // The tutorial is won once its lessons are done too
            EndLevel(true);
        }
    }

    private void EndLevel(bool won)
    {
        // The state changes first. Salvos and defence shots check it and stop.
        GameStateManager.GameState = Game_State.LevelEnd;
        guiManager.CloseAll();
        // The HUD's narrations and tutorial text go with it
        narrationManager.ResetNarrations();
        guiManager.UpdateNarrations(narrationManager);
        guiManager.ShowRightContainer(false);

        int destroyed = 0, destroyedCities = 0, destroyedTech = 0, destroyedSilos = 0, launchedPods = 0, destroyedPods = 0;
        // The destroyed counts are filled in by ref from the final ground targets.
        List<GroundTarget> surviving = StaticLogic.CalcSurvivingGTs(GroundTargets, ref destroyed, ref destroyedCities, ref destroyedTech,
            ref destroyedSilos, ref launchedPods, ref destroyedPods);

        // The first win is recorded against the level; a later one is only shown
        LevelCompletion completion = playerProgress.GetExistingCompletedLevel(currentLevelNumber);
        // It is a first win only when a stored completion exists whose Completed date is still
        // DateTime.MinValue. Otherwise a fresh completion is used for display only.
        bool firstWin = won && completion != null && completion.Completed == DateTime.MinValue;
        if (!firstWin)
        {
            completion = new LevelCompletion { Level = currentLevelNumber };
        }
        // PopulationStart takes the planet's total population.
        completion.PopulationStart = populationManager.TotalPlanetPopulation;
        completion.HumanCasualties = populationManager.CalcHumanCasualties(GroundTargets);
        completion.MissilesFired = GroundTargets.Sum(g => g.MissilesFired);
        completion.BombsDestroyed = bombsDestroyed;
        completion.CitiesStart = GroundTargets.Count(g => g.IsCity);
        completion.CitiesEnd = completion.CitiesStart - destroyedCities;
        completion.TechStart = GroundTargets.Count(g => g.IsTech);
        completion.TechEnd = completion.TechStart - destroyedTech;
        completion.SilosStart = GroundTargets.Count(g => g.IsSilo());
        completion.SilosEnd = completion.SilosStart - destroyedSilos;
        completion.ShipsStart = Ships.Count;
        completion.ShipsEnd = Ships.Count(s => !s.IsDestroyed);
        completion.LaunchedPods = launchedPods;
        completion.DestroyedPods = destroyedPods;
        if (firstWin)
        {
            // The completion is recorded with the current time only on a first win.
            playerProgress.LevelCompleted(completion, DateTime.Now);
        }

        guiManager.SetGameOver(won, completion);
        if (!won)
        {
            // On a loss, the panel is also given how many targets, ships and resupply runs were
            // left.
            guiManager.SetGameLost(new LevelLostInfo
            {
                Level = currentLevelNumber,
                Reason = "Every ground target was destroyed.",
                GTCount = surviving.Count,
                ShipsCount = completion.ShipsEnd,
                ResupplyCount = currentLevelState.shipResupplyRuns - resupplyRunsDone,
            });
        }
    }

    private void PlayGameWonNext()
    {
        GameStateManager.GameState = Game_State.Interval;
        guiManager.CloseAll();
        // The interval conversation is keyed by level number. Level 3 gives "INT03".
        guiManager.SetupIntervalPanel(narrationManager, string.Format(CONVERSATION_Interval, currentLevelNumber), false);
    }

    private void PlayNextLevel()
    {
        CleanUpLevel();
        // After the non-story level the game goes back to the menus, and the story level before it
        // leads to the final cutscene.
        if (currentLevelNumber == LevelManager.NON_STORYMODE_LEVEL)
        {
            ShowMainMenu();
        }
        else if (currentLevelNumber == LevelManager.NON_STORYMODE_LEVEL - 1)
        {
            // After the last story level, the last cutscene
            GameStateManager.GameState = Game_State.EndGame;
            guiManager.CloseAll();
            panelManager.LoadCutScene(PanelManager.LastCutScene, narrationManager, audioManager, MenuCanvas.transform);
        }
        else
        {
            // Any other level goes straight on to the next one.
            StartLevel(currentLevelNumber + 1);
        }
    }

    private void PlayRetry()
    {
        CleanUpLevel();
        StartLevel(currentLevelNumber);
    }

    private void PlayMainMenu()
    {
        CleanUpLevel();
        ShowMainMenu();
    }

    /// <summary>
    /// Everything of the last level goes before the next one.
    /// </summary>
    private void CleanUpLevel()
    {
        // Coroutines are stopped first, so no salvo, move or defence shot touches objects
        // destroyed below.
        StopAllCoroutines();
        // A snapshot, because RemoveProjectile removes items from the list.
        foreach (Projectile proj in Projectiles.ToList())
        {
            RemoveProjectile(proj);
        }
        foreach (Ship ship in Ships)
        {
            ship.CleanUp();
        }
        Ships = new List<Ship>();
        foreach (GroundTarget gt in GroundTargets)
        {
            Destroy(gt.SiloClone);
        }
        GroundTargets = new List<GroundTarget>();
        if (podPooler != null)
        {
            podPooler.Cleanup();
            podPooler = null;
        }
        selectedSilo = null;
        selectedThreat = null;
        selectedShip = null;

        planetGenerator.Cleanup();
        planetManager.Cleanup();
        // The old planet manager is destroyed at once, before its replacement is instantiated
        // under this object.
        DestroyImmediate(planetManager.gameObject);
        planetManager = Instantiate(PlanetManagerPrefab, transform).GetComponent<PlanetManager>();
        guiManager.CleanUp();
        // InitHUD takes the power-up buttons from active panels and hides the locked ones: they
        // show again, as the scene holds them, for the next level's InitHUD
        foreach (Transform panel in MenuCanvas.transform.Find("RightHUDPanel/Canvas/PUPPanel"))
        {
            panel.gameObject.SetActive(true);
        }
        // The power-ups and narrations are reset last, for the next level or the menus.
        powerUpManager.DestroyPups();
        narrationManager.ResetNarrations();
    }
    #endregion The end
}
