using System;
using System.Collections;
using System.Collections.Generic;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;

// Class representing a projectile or missile objects, controlled in 3D space
// using Curvy Library
public class Projectile : IEquatable<Projectile>
{
    // Containing object Objects
    private GameObject SplineClone;
    private GameObject MissileClone;
    private Transform Vfx;
    public TrackableSpline Trackable;

    // Extras
    public TrailRenderer trailRenderer;
    public readonly GradientAlphaKey[] trailAlphaKeys;

    private LineRenderer lineRenderer;
    private FluffyUnderware.Curvy.Components.CurvyLineRenderer curvyLineRenderer;
    private AudioSource audioSource;
    private BoxCollider boxCollider;
    
    private float tracerAlphaPercentCurrent = 0f;
    private float tracerAlphaPercentStart = 0.7f;
    private float tracerAlphaReductionRate = 0.1f;

    private Light light;

    // Optional
    public bool IsDestroyed;
    public bool Diverted;
    public float FadeAwayElapsedTime;
    public float ExplodingRadius;
    public int destroyedBombs;

    // Targets
    public GroundTarget GroundTarget;
    public Ship ShipTarget;
    public Vector3 Target;

    /// <summary>
    /// Projectiles with the same value were fired as part of one combo.
    /// </summary>
    private int? comboID = null; // If not null, this is the grouping to which a combo was performed ()
    public int? EnemyCode;

    public Vector3? LastPos; // Keeps track of last point to tell the direction of what the visual looks like

    // If the projectle fails to explode after 10 seconds, destroy it...
    public float TimeCheck;

    // This projectile is coming from a hacked ship!
    public bool FromHacked;

    // Dodges
    private List<int> dodgedIDs; // Each dodger ship has a unique ID
    private const int NumDodgesEasy = 1;
    private const int NumDodgesNormal = 2;
    private const int NumDodgesHard = 3;

    // Richter Remarks
    public bool HasRemarkedOn;

    // Is this a missile or a normal projectile
    public readonly bool IsMissile;

    /// <summary>
    /// missileClone must have a SplineController, AudioSource and BoxCollider, and a first child
    /// with Light, TrailRenderer and Renderer. splineClone must have a LineRenderer and a
    /// CurvyLineRenderer.
    /// </summary>
    public Projectile(GameObject splineClone, GameObject missileClone, bool isMissile)
    {
        SplineClone = splineClone;
        MissileClone = missileClone;
        IsMissile = isMissile;

        Trackable = new TrackableSpline(
            MissileClone.GetComponent<SplineController>(),
            MissileClone.transform);

        lineRenderer = SplineClone.GetComponent<LineRenderer>();
        curvyLineRenderer = SplineClone.GetComponent<FluffyUnderware.Curvy.Components.CurvyLineRenderer>();
        audioSource = MissileClone.GetComponent<AudioSource>();
        boxCollider = MissileClone.GetComponent<BoxCollider>();

        Vfx = MissileClone.transform.GetChild(0);
        light = Vfx.GetComponent<Light>();
        light.enabled = IsMissile; // Missiles will be different than projectiles
        trailRenderer = Vfx.GetComponent<TrailRenderer>();
        // The original alpha keys are kept so SetTrailColor can reuse them after the colours
        // change.
        trailAlphaKeys = trailRenderer.colorGradient.alphaKeys;
        
        dodgedIDs = new List<int>();
    }

    /// <summary>
    /// Once this runs, no other member may be used, because the references are set to null.
    /// </summary>
    public void CleanUp()
    {
        Trackable.CleanUp();
        Trackable = null;

        trailRenderer.Clear();
        trailRenderer = null;

        GroundTarget = null;
        ShipTarget = null;
        ShipTarget = null;
        audioSource = null;
        boxCollider = null;
        light = null;

        dodgedIDs.Clear();
        dodgedIDs = null;

        UnityEngine.Object.Destroy(MissileClone);
        UnityEngine.Object.Destroy(SplineClone);

        Vfx = null;
        MissileClone = null;
        SplineClone = null;
    }

    public void SetColour(Color colour)
    {
        Vfx.GetComponent<Renderer>().material.SetColor("_TintColor", colour);
    }

    public AudioSource getAudioSource()
    {
        return audioSource;
    }

    #region Dodging
    public bool CanDodge(Game_Difficulty difficulty)
    {
        // Every distinct dodging ship counts once. Easy allows 1 dodge, Normal 2 and Hard 3.
        int numDodges = dodgedIDs.Count;
        int maxDodges = NumDodgesEasy;
        
        if (difficulty == Game_Difficulty.Normal)
            maxDodges = NumDodgesNormal;
        else if (difficulty == Game_Difficulty.Hard)
            maxDodges = NumDodgesHard;

        return numDodges < maxDodges;
    }

    public bool IsDodging(int Id)
    {
        return dodgedIDs.Contains(Id);
    }

    public bool HasDodged()
    {
        return dodgedIDs.Count > 0;
    }

    public void Dodge(int Id)
    {
        dodgedIDs.Add(Id);
    }
    #endregion

    #region Combos
    public SplineController GetSplineController()
    {
        return Trackable.SplineController;
    }

    public int? ComboID
    {
        get { return comboID; } // Consecutive IDs
        set { comboID = value; }
    }
    #endregion



    public bool HasGroundTarget()
    {
        return GroundTarget != null;
    }

    public bool IsPointInboxCollider(Vector3 point)
    {
        return Math3d.PointInOABB(point, boxCollider);
    }

    public void UpdateTrailAlpha(GradientAlphaKey[] ak)
    {
        Gradient gradient = new Gradient();
        gradient.SetKeys(trailRenderer.colorGradient.colorKeys, ak);
        trailRenderer.colorGradient = gradient;
    }

    public void SetTrailColor(Color color)
    {
        Gradient g = new Gradient();
        var baseKeys = trailRenderer.colorGradient.colorKeys;
        GradientColorKey[] colors = new GradientColorKey[baseKeys.Length];

        for (int i = 0; i < baseKeys.Length; ++i)
        {
            colors[i].color = color;
            colors[i].time = baseKeys[i].time;
        }
        
        g.SetKeys(colors, trailAlphaKeys);
        trailRenderer.colorGradient = g;
    }

    // Recommended for specific target only
    // (For example; missile can go to both ship or ground targets)
    public IEnumerator BeginMoving()
    {
        Vfx.gameObject.SetActive(true);

        SplineController sc = Trackable.SplineController;
        sc.Position = 0f;
        sc.Refresh();

        // Waits for the controller to finish refreshing before Play, starting from position 0.
        while (!sc.IsReady)
            yield return null;

        sc.Play();
    }

    // Easier to call this publicly out of threadsafety with Unity API
    public void Explode()
    {
        // Hides the projectile and stops it but leaves the objects alive; CleanUp destroys them.
        IsDestroyed = true;
        trailRenderer.emitting = false;
        Vfx.GetComponent<Renderer>().enabled = false;
        Trackable.SplineController.Pause();
        light.enabled = false;
        boxCollider.enabled = false;
    }

    public int ID()
    {
        return MissileClone.GetInstanceID();
    }

    #region Extras
    // Overrides to allow the following weren't possible otherwise
    // 1) Hashing - Dictionary usage
    // 2) Checking objects being the same rather than just checking instances in memory

    // Need to create a override of equals(object obj) that calls equals(other)
    // Because Projectiles can then be used with List<T>
    public override bool Equals(object obj)
    {
        // If the cast fails, return false is returned
        if (obj == null)
            return false;

        Projectile p = obj as Projectile;
        if (p == null)
            return false;

        // Two projectiles are equal when they wrap the same missile GameObject, whatever the
        // wrapper instance.
        return ID() == p.ID();
    }

    public bool Equals(Projectile c)
    {
        // If the cast fails, return false is returned
        if (c == null)
            return false;

        return ID() == c.ID();
    }

    public override int GetHashCode()
    {
        return MissileClone.GetHashCode();
    }
    #endregion

    private void SetTracerAlpha(float alphaPercent)
    {
        if (alphaPercent <= 0)
        {
            alphaPercent = 0;

            lineRenderer.enabled = false;
            curvyLineRenderer.enabled = false;
        }

        // Example: if the tech colour alpha is 200 and the percentage is 0.7, the alpha becomes
        // 140. The clamp above keeps the value from going negative, which Convert.ToByte would
        // reject.
        var alphaValue = Convert.ToByte(GroundTarget.TechColor.a * alphaPercent);
        Color32 tracerColor = new Color32(GroundTarget.TechColor.r, GroundTarget.TechColor.g, GroundTarget.TechColor.b, alphaValue);

        lineRenderer.startColor = tracerColor;
        lineRenderer.endColor = tracerColor;
    }

    public void ToggleTracer(bool enabled)
    {
        lineRenderer.enabled = enabled;
        curvyLineRenderer.enabled = enabled;

        if (enabled)
        {
            // Starts at 70% alpha and fades at 0.1 per second, so the tracer switches itself off
            // after about 7 s of UpdateTracer calls.
            tracerAlphaPercentCurrent = tracerAlphaPercentStart;
            SetTracerAlpha(tracerAlphaPercentCurrent);
        }       
    }

    public void UpdateTracer(float deltaTime)
    {
        tracerAlphaPercentCurrent -= (tracerAlphaReductionRate * deltaTime);
        SetTracerAlpha(tracerAlphaPercentCurrent);
    }

    public bool IsTracerActive()
    {
        return lineRenderer.enabled;
    }
}
