using System.Collections;
using UnityEngine;
using FluffyUnderware.Curvy.Controllers;

// Class representing a ship object, controlled in 3D space
// using Curvy Library
public class Ship : ForceFieldData, System.IEquatable<Ship>
{
    // With one static value, all ships can use the same exact color
    public static Color32 ShieldColor = new Color32(255, 0, 0, 250);

    // Containing object Objects
    private GameObject ShipClone;
    private GameObject SplineClone;
    private Transform Vfx;

    // Actual controllable object
    public TrackableSpline Trackable;
    
    // Ship has a target I was sent from...
    public GroundTarget GroundTarget;
    
    // Target Tunnel Demo purposes
    public GroundTarget DemoTarget;

    // Ship Hacking
    private bool IsHacked = false;

    // Kamikazee
    private bool IsKamikazee = false;

    // This ship is responding to a tech target
    public bool IsMoving;

    // Time spent moving along the current path
    private float animateTimer;

    // This ship is going to a supply target
    public bool ReSupplying;

    // If not null, it is the projectile occupied
    public int? EngagedProjID;

    // This ship is charging up its fire projectile...
    public bool Fight;
    public bool FireWarning;
    
    // This ship is an asteroid
    public bool IsAsteroid;
    public bool IsEncroachingShip;

    // Current ammo the ship currently has
    private int InitialAmmo;
    public int Ammo;

    // Firing
    public float FireDelayTimer;
    public Vector3 Target;
    public int Fired;

    // If not null, this is a custom code for a specific enemy ship
    // Also keeps track of it for grouping using the game master!
    public int? EnemyCode;

    // This is used in situations where the wait object has been stopped prematurely
    // Usually during shield disruption
    public Vector3 OriginalTargetPosition;

    // Audio Sources
    private AudioSource audioSource;

    /// <summary>
    /// shipClone's first child must hold the ForceField and the visuals; shipClone itself needs a
    /// SplineController and an AudioSource.
    /// </summary>
    public Ship(GameObject splineClone,
                GameObject shipClone,
                int forceFieldLayers,
                int ammo, bool asteroid) : base(forceFieldLayers, shipClone.transform.GetChild(0).GetComponent<ForceField>(), 1.5f)
    {
        SplineClone = splineClone;
        ShipClone = shipClone;
        Ammo = ammo;
        InitialAmmo = ammo;

        IsAsteroid = asteroid;
        
        Vfx = shipClone.transform.GetChild(0);
        audioSource = ShipClone.GetComponent<AudioSource>();

        Trackable = new TrackableSpline(
           ShipClone.GetComponent<SplineController>(),
           ShipClone.transform);
    }

    public void CleanUp()
    {
        Trackable.CleanUp();
        Trackable = null;

        GroundTarget = null;
        audioSource = null;

        UnityEngine.Object.Destroy(ShipClone);
        UnityEngine.Object.Destroy(SplineClone);

        Vfx = null;
        SplineClone = null;
        ShipClone = null;
    }

    public void LookAt(Vector3 target)
    {
        Vfx.LookAt(target, Vfx.transform.position);
    }

    public bool CanFire()
    {
        return FireDelayTimer <= 0;
    }

    public AudioSource getAudioSource()
    {
        return audioSource;
    }

    public float AmmoRatio()
    {
        // If InitialAmmo is 0, this float division gives NaN or Infinity instead of throwing.
        return ((float)Ammo / (float)InitialAmmo);
    }

    public bool HasAmmo()
    {
        return Ammo > 0;
    }

    public bool HasGroundTarget()
    {
        return (GroundTarget != null);
    }

    public int ID()
    {
        return ShipClone.GetInstanceID();
    }

    public bool IsVisible()
    {
        return Vfx.gameObject.activeSelf;
    }

    public void BroadcastMessage(string message, Vector3 position)
    {
        ShipClone.BroadcastMessage(message, position, SendMessageOptions.DontRequireReceiver);
    }

    // Recommended for specific target only
    // (For example; ship dispatch to respond to a ground target)
    // OR
    // For ships wanting to hover around at a specific point
    // (Fight, supply, hacked)
    public IEnumerator BeginMoving(float? time, float? speed = null)
    {
        Vfx.gameObject.SetActive(true);
        PrepareMoving();

        // Unity considered this to be a transform component
        // Cant call most of curvy variables so assign a variable to it
        var sc = Trackable.SplineController;
        sc.Position = 0f;

        if (time != null)
            sc.Speed = sc.Spline.Length / time.Value;
        else
            sc.Speed = speed.Value;

        sc.Refresh();

        while (!sc.IsReady)
            yield return null;

        sc.Play();
    }

    // For easier access with impacts
    public void PrepareMoving()
    {
        IsMoving = true;
        animateTimer = 0f;
    }

    // Recommended to be called constantly in an update loop!
    public void CheckAnimating(float delta)
    {
        // Keep checking the split path to get to the right spot
        if (IsMoving)
        {
            animateTimer += delta;

            // Ends movement when the elapsed time passes the trackable's total time, even if the
            // spline end has not been reached.
            if (animateTimer > Trackable.GetTotalTime())
                MovementDone();
        }
    }

    public void MovementDone()
    {
        IsMoving = false;
        EngagedProjID = null;
        Trackable.SplineController.Pause();
    }

    #region Shield Related
    protected override Color ShieldDownColour()
    {
        Color c = IsHacked ? GroundTarget.TechColor : Color.white;
        // Kamikaze yellow takes priority over the hacked colour.
        return IsKamikazee ? Color.yellow : c;
    }

    public override Color ShieldUpColour()
    {
        Color c = IsHacked ? GroundTarget.TechColor : base.ShieldUpColour();
        return IsKamikazee ? Color.yellow : c;
    }

    protected override float ShieldDownEmission()
    {
        return 0.7f;
    }
    #endregion

    public void Deactivate()
    {
        ShipClone.SetActive(false);
        Trackable.SplineController.Stop();
    }

    public bool Hacked
    {
        get { return IsHacked; }
        set 
        { 
            IsHacked = value;

            // Skipped for destroyed ships so their shield visuals are not changed.
            if (!IsDestroyed)
                SetShieldEmission(); // For visual update (Shield down section)
        } 
    }

    public bool Kamikazee
    {
        get { return IsKamikazee; }
        set
        {
            IsKamikazee = value;

            if (!IsDestroyed)
                SetShieldEmission(); // For visual update (Shield down section)
        }
    }

    #region Extras
    // Overrides to allow the following weren't possible otherwise
    // 1) Hashing - Dictionary usage
    // 2) Checking objects being the same rather than just checking instances in memory

    // Need to create a override of equals(object obj) that calls equals(other)
    // Because Ships can then be used with List<Ship>
    bool System.IEquatable<Ship>.Equals(Ship other)
    {
        // Because this is interface implementation, its recommended practice to just call equals
        return Equals(other as Ship);
    }

    public override bool Equals(object obj)
    {
        // If the cast fails, return false is returned
        if (obj == null)
            return false;

        Ship s = obj as Ship;
        return Equals(s);
    }

    public bool Equals(Ship c)
    {
        // If the cast fails, return false is returned
        if (c == null)
            return false;

        // Equality and hashing are both based on the ship GameObject, so they stay consistent for
        // dictionaries and lists.
        return (ShipClone.GetInstanceID() == c.ShipClone.GetInstanceID());
    }

    public override int GetHashCode()
    {
        return ShipClone.GetHashCode();
    }
    #endregion
}
