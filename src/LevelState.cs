/*
 * Holds one level's tuning settings as a serializable set of fields, with numeric fields starting
 * at -1 so that a value left unfilled can be detected. Validate checks those numeric fields before
 * use, and GetPUPCount counts how many PUP_Locked_ flags are cleared. Clone makes an independent
 * copy, while Refresh and CopyTo move every setting in from, or out to, a LevelParse object.
 * Clone, Refresh and CopyTo each list the same twenty fields, so a new setting must be added to
 * all three or it will be dropped when copied.
 */
using UnityEngine;

[System.Serializable]
public class LevelState
{
    /// <summary>
    /// The -1 default means "not set"; Validate rejects any negative value in the integer settings.
    /// </summary>
    public int EncroachingShips = -1;
    public int shipResupplyRuns = -1;
    /// <summary>
    /// A flag set to true leaves that entry out of GetPUPCount; none of these flags is checked by
    /// Validate.
    /// </summary>
    public bool PUP_Locked_Overdrive;
    public bool PUP_Locked_EMP;
    public bool PUP_Locked_Extender;
    public bool PUP_Locked_Disruptor;
    public bool PUP_Locked_Hack;
    public bool PUP_Locked_Automatic;
    public bool shipsExpelGTs;
    public bool shipDefenceOn;
    public bool bombReRouteOn;
    public bool dodgybombsOn;
    public int initialShipCount = -1;
    public bool ShipKamikazee;
    public int GTShieldLayers = -1;
    /// <summary>
    /// The float settings also default to -1f, but this one accepts 0 in Validate while
    /// ShipsFireDelayTime does not.
    /// </summary>
    public float ShipSalvoDelay = -1f;
    public int ShipAmmo = -1;
    public int ShipSalvoNum = -1;
    public float ShipsFireDelayTime = -1f;
    public int MaxAttackingShips = -1;


    /// <summary>
    /// Stops at the first bad setting, logs its name through Debug.LogError and returns false, so
    /// only one problem is reported per call. For example, with ShipAmmo = 0 and ShipsFireDelayTime
    /// = 0, the ShipAmmo check passes and the call fails on ShipsFireDelayTime.
    /// </summary>
    public bool Validate()
    {
        if (initialShipCount < 0)
        {
            Debug.LogError("initialShipCount not set");
            return false;
        }

        if (shipResupplyRuns < 0)
        {
            Debug.LogError("shipResupplyRuns not set");
            return false;
        }

        if (GTShieldLayers < 0)
        {
            Debug.LogError("GTShieldLayers not set");
            return false;
        }

        if (ShipSalvoDelay < 0)
        {
            Debug.LogError("ShipSalvoDelay not set");
            return false;
        }

        if (ShipAmmo < 0)
        {
            Debug.LogError("ShipAmmo not set");
            return false;
        }

        if (ShipSalvoNum < 0)
        {
            Debug.LogError("ShipSalvoNum not set");
            return false;
        }

        // This is the only strict check: both the -1f default and 0 fail here, while every other
        // check allows zero.
        if (ShipsFireDelayTime <= 0f)
        {
            Debug.LogError("ShipsFireDelayTime must be greater than 0");
            return false;
        }

        if (MaxAttackingShips < 0)
        {
            Debug.LogError("MaxAttackingShips not set");
            return false;
        }

        if (EncroachingShips < 0)
        {
            Debug.LogError("EncroachingShips not set");
            return false;
        }

        return true;
    }

    /// <summary>
    /// The result ranges from 0 to 6. With every flag at its default of false, it returns 6; with
    /// two flags locked, it returns 4.
    /// </summary>
    public int GetPUPCount()
    {
        int count = 0;

        if (!PUP_Locked_Overdrive) { count++; }
        if (!PUP_Locked_EMP) { count++; }
        if (!PUP_Locked_Extender) { count++; }
        if (!PUP_Locked_Disruptor) { count++; }
        if (!PUP_Locked_Hack) { count++; }
        if (!PUP_Locked_Automatic) { count++; }

        return count;
    }

    /// <summary>
    /// Every field is a value type, so the copy shares no state with the original, and later edits
    /// to either copy do not affect the other.
    /// </summary>
    public LevelState Clone()
    {
        return new LevelState
        {
            PUP_Locked_Overdrive = PUP_Locked_Overdrive,
            PUP_Locked_Automatic = PUP_Locked_Automatic,
            PUP_Locked_EMP = PUP_Locked_EMP,
            PUP_Locked_Extender = PUP_Locked_Extender,
            PUP_Locked_Disruptor = PUP_Locked_Disruptor,
            PUP_Locked_Hack = PUP_Locked_Hack,
            shipsExpelGTs = shipsExpelGTs,
            shipDefenceOn = shipDefenceOn,
            shipResupplyRuns = shipResupplyRuns,
            bombReRouteOn = bombReRouteOn,
            dodgybombsOn = dodgybombsOn,
            EncroachingShips = EncroachingShips,
            ShipKamikazee = ShipKamikazee,
            initialShipCount = initialShipCount,
            GTShieldLayers = GTShieldLayers,
            ShipSalvoDelay = ShipSalvoDelay,
            ShipAmmo = ShipAmmo,
            ShipSalvoNum = ShipSalvoNum,
            ShipsFireDelayTime = ShipsFireDelayTime,
            MaxAttackingShips = MaxAttackingShips
        };
    }

    /// <summary>
    /// Overwrites every field from lp, including any -1 values, and checks nothing itself; only
    /// Validate detects settings that are still unset.
    /// </summary>
    public void Refresh(LevelParse lp)
    {
        PUP_Locked_Automatic = lp.PUP_Locked_Automatic;
        PUP_Locked_Overdrive = lp.PUP_Locked_Overdrive;
        PUP_Locked_EMP = lp.PUP_Locked_EMP;
        PUP_Locked_Extender = lp.PUP_Locked_Extender;
        PUP_Locked_Disruptor = lp.PUP_Locked_Disruptor;
        PUP_Locked_Hack = lp.PUP_Locked_Hack;
        shipsExpelGTs = lp.shipsExpelGTs;
        shipResupplyRuns = lp.shipResupplyRuns;
        shipDefenceOn = lp.shipDefenceOn;
        bombReRouteOn = lp.bombReRouteOn;
        dodgybombsOn = lp.dodgybombsOn;
        initialShipCount = lp.initialShipCount;
        ShipKamikazee = lp.ShipKamikazee;
        EncroachingShips = lp.EncroachingShips;
        GTShieldLayers = lp.GTShieldLayers;
        ShipSalvoDelay = lp.ShipSalvoDelay;
        ShipAmmo = lp.ShipAmmo;
        ShipSalvoNum = lp.ShipSalvoNum;
        ShipsFireDelayTime = lp.ShipsFireDelayTime;
        MaxAttackingShips = lp.MaxAttackingShips;
    }

    /// <summary>
    /// Mirrors Refresh field for field, so calling Refresh and then CopyTo writes lp's own values
    /// back unchanged.
    /// </summary>
    public void CopyTo(LevelParse lp)
    {
        lp.PUP_Locked_Automatic = PUP_Locked_Automatic;
        lp.PUP_Locked_Overdrive = PUP_Locked_Overdrive;
        lp.PUP_Locked_EMP = PUP_Locked_EMP;
        lp.PUP_Locked_Extender = PUP_Locked_Extender;
        lp.PUP_Locked_Disruptor = PUP_Locked_Disruptor;
        lp.PUP_Locked_Hack = PUP_Locked_Hack;
        lp.shipsExpelGTs = shipsExpelGTs;
        lp.shipResupplyRuns = shipResupplyRuns;
        lp.shipDefenceOn = shipDefenceOn;
        lp.bombReRouteOn = bombReRouteOn;
        lp.dodgybombsOn = dodgybombsOn;
        lp.initialShipCount = initialShipCount;
        lp.ShipKamikazee = ShipKamikazee;
        lp.EncroachingShips = EncroachingShips;
        lp.GTShieldLayers = GTShieldLayers;
        lp.ShipSalvoDelay = ShipSalvoDelay;
        lp.ShipAmmo = ShipAmmo;
        lp.ShipSalvoNum = ShipSalvoNum;
        lp.ShipsFireDelayTime = ShipsFireDelayTime;
        lp.MaxAttackingShips = MaxAttackingShips;
    }
}
