/*
 * Wraps one silo, city or tech site around its spawned scene object. On top of the force field
 * state inherited from ForceFieldData, it adds colours, an icon view, highlighting, a flare light,
 * and population and pod counters. The constructor looks up the BaseFlat and IconGO children by
 * name and adds the Highlighter and flare light to the clone. IsCity and IsTech give the kind
 * (neither means a silo), and the kind picks the shield and base colour. Equality, hashing and ID
 * all follow the clone's instance rather than the location.
 */
using HighlightingSystem;
using System;
using UnityEngine;

/// <summary>
/// This is the base class for all ground targets.
/// I's a class not a struct to allow polymorphism
/// </summary>
public class GroundTarget : ForceFieldData, IEquatable<GroundTarget>
{
    public static Color DeadColor = new Color(0.15f, 0.15f, 0.15f);
    public static Color32 CityColor = new Color32(62, 195, 0, 255);
    public static Color32 SiloColor = new Color32(247, 92, 3, 255);
    public static Color32 TechColor = new Color32(178, 0, 255, 255);
    public static Color SiloActiveColor = Color.white;

    public Vector3 UnitLocation;
    public GameObject SiloClone;
    public bool IsCity;
    public bool IsTech;
    public readonly bool InDark;

    public float LastPulseTime = 0;
    public bool PulseFlip = false;

    public Light flareLight;
    public float LastPodReleaseElapsedTime;
    public bool Waiting = false;
    public float FireLightStartTime = 0;

    private Transform BaseFlat;
    private Transform IconGO;
    public Highlighter highlighter;
    public GameObject goFlareLight;
    public readonly AudioSource audioSource;
    private SphereCollider sphereCollider;

    public double CurrentPopulation; //silos and tech have 0 base

    private double startingPopulation;
    /// <summary>
    /// Setting the starting population also resets CurrentPopulation and stores half of it as a
    /// whole number. Convert.ToInt64 rounds halves to even, so 1001 gives 500.5 and stores 500,
    /// while 1003 gives 501.5 and stores 502.
    /// </summary>
    public double StartingPopulation
    {
        get { return startingPopulation; }
        set
        {
            startingPopulation = value;
            CurrentPopulation = value;
            halfStartingPopulation = Convert.ToInt64(startingPopulation * 0.5);
        }
    }
    private double halfStartingPopulation;
    public double HalfStartingPopulation
    {
        get { return halfStartingPopulation; }
    }

    public double PeopleEscapedViaPod;
    public double PeopleKilledViaPod;

    public int LaunchedPods = 0;
    public int EscapedPods = 0;
    public int DestroyedPods = 0;

    public int MissilesFired = 0;

    #region Initialisation =================================================
    /// <summary>
    /// BaseFlat and IconGO are found by name under the clone, so if those children are renamed they
    /// come back null and SetIcon throws.
    /// </summary>
    public GroundTarget(Vector3 unitLocation, GameObject siloClone, int forceFieldLayers, bool isTech, bool isCity, Sprite icon) : base(forceFieldLayers, siloClone.GetComponent<ForceField>(), 1)
    {
        UnitLocation = unitLocation;
        SiloClone = siloClone;

        IsTech = isTech;
        IsCity = isCity;

        BaseFlat = SiloClone.transform.Find("BaseFlat");
        IconGO = SiloClone.transform.Find("IconGO");
        SetIcon(icon);

        audioSource = SiloClone.GetComponent<AudioSource>();
        sphereCollider = SiloClone.GetComponent<SphereCollider>();

        // Radius already holds 0.5 from its field initialiser at this point, so the light sits at
        // local height 1 above the clone.
        goFlareLight = CreateLightGO("FlareLight");
        flareLight = goFlareLight.AddComponent<Light>();
        flareLight.renderMode = LightRenderMode.ForcePixel;
        flareLight.enabled = false;

        highlighter = siloClone.AddComponent<Highlighter>();
        highlighter.overlay = true;

        // GetColor reads IsCity and IsTech, so those flags must be set before this line.
        forceFieldScript.preferredShieldColor = GetColor();
        BaseFlat.GetComponent<MeshRenderer>().material.SetColor("_Color", GetColor());
    }

    /// <summary>
    /// Some one time I may wish to reset colours (not sure yet, this is the first time they differ from the initial)
    /// </summary>
    public void ResetColors()
    {
        forceFieldScript.preferredShieldColor = GetColor();
        forceFieldScript.SetColor(GetColor());
        BaseFlat.GetComponent<MeshRenderer>().material.SetColor("_Color", GetColor());
    }

    public void SetIcon(Sprite icon)
    {
        IconGO.GetComponent<SpriteRenderer>().sprite = icon;
    }

    /// <summary>
    /// Icon view shows the sprite and hides the flat base and shield; turning it off restores them.
    /// </summary>
    public void ToggleIconView(bool iconViewOn)
    {
        //Have to return as the ToggleForceField in the ForceFieldScript does its code when a silo is destroyed.
        if (IsDestroyed)
        {
            return;
        }

        BaseFlat.gameObject.SetActive(!iconViewOn);
        IconGO.gameObject.SetActive(iconViewOn);

        SetShieldVisible(!iconViewOn);
    }

    /// <summary>
    /// Returns the same instance ID that Equals compares, so targets with equal IDs are equal.
    /// </summary>
    public int ID()
    {
        return SiloClone.GetInstanceID();
    }

    /// <summary>
    /// Only a living city still above half its starting population can release pods. With 1000
    /// starting people, release stops once CurrentPopulation falls to 500.
    /// </summary>
    public bool CanReleasePods()
    {
        return IsCity && !IsDestroyed && CurrentPopulation > HalfStartingPopulation;
    }

    private GameObject CreateLightGO(string name)
    {
        // Parent is assigned before localPosition in the initialiser, so the offset is measured
        // from the clone.
        return new GameObject(name)
        {
            transform =
                {
                    parent = SiloClone.transform,
                    localPosition = new Vector3(0, GetRadius() * 2f, 0)
                }
        };
    }
    #endregion Initialisation

    #region Visuals -------------------
    /// <summary>
    /// Mirrors the last ConstantOn or ConstantOff call; flashing through SetFlashingOn leaves it
    /// unchanged.
    /// </summary>
    private bool HighlightingOn;
    private float Radius = 0.5f;

    public bool IsHighlightingOn()
    {
        return HighlightingOn;
    }

    public void SetHighlightingOn(Color colour)
    {
        HighlightingOn = true;
        highlighter.ConstantOn(colour, 0.25f);
    }

    public void SetHighlightingOff()
    {
        HighlightingOn = false;
        highlighter.ConstantOff(0.25f);
    }

    public void SetFlashingOn(Color colour)
    {
        Gradient tweenGradient;
        tweenGradient = new Gradient();
        // Each tween runs from transparent white to the given colour at full alpha over a third of
        // a second, until SetFlashingOff stops it.
        tweenGradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey(new Color(1, 1, 1, 1), 0.000f), new GradientColorKey(colour, 1.000f) },
            new GradientAlphaKey[] { new GradientAlphaKey(0, 0.0f), new GradientAlphaKey(1, 1.0f) }
            );

        highlighter.tweenGradient = tweenGradient;
        highlighter.tweenDuration = 1f / 3f;
        highlighter.TweenStart();
    }

    public void SetFlashingOff()
    {
        highlighter.TweenStop();
    }

    public Color32 GetColor()
    {
        // City is checked first, so a target flagged as both counts as a city. Neither flag means
        // a silo, matching IsSilo.
        if (IsCity) return CityColor;
        if (IsTech) return TechColor;
        return SiloColor;
    }

    public float GetRadius()
    {
        return Radius;
    }
    #endregion Visuals

    protected override float ShieldDownEmission()
    {
        //In reality it's completely black, but a little bit of emission helps the tutorial line renderer labelling
        return 0.01f;
    }

    /// <summary>
    /// Override of the base class step: it turns off the flare and highlight, forces the flat base
    /// view, and blackens its material with zero emission.
    /// </summary>
    protected override void PostDestroyed()
    {
        flareLight.enabled = false;
        highlighter.Off();

        BaseFlat.gameObject.SetActive(true);
        IconGO.gameObject.SetActive(false);

        MeshRenderer mr = BaseFlat.GetComponent<MeshRenderer>();
        mr.material.EnableKeyword("_EMISSION");
        mr.material.SetFloat("_Emission", 0);
        mr.material.SetColor("_Color", Color.black);
        mr.material.SetColor("_EmissionColor", Color.black);
    }

    public void Fire(float startTime)
    {
        // Counts the missile and lights the flare. Within this class only PostDestroyed switches
        // the light off again.
        MissilesFired++;

        flareLight.enabled = true;
        FireLightStartTime = startTime;
    }

    /// <summary>
    /// Marks the given silo, not necessarily this one, as Waiting for waitTime seconds; it has
    /// effect only when run as a coroutine.
    /// </summary>
    private System.Collections.IEnumerator SiloWait(GroundTarget silo, float waitTime)
    {
        silo.Waiting = true;
        yield return new WaitForSeconds(waitTime);
        silo.Waiting = false;
    }

    public bool IsSilo()
    {
        return !IsCity && !IsTech;
    }

    #region Equality==========================================================
    bool IEquatable<GroundTarget>.Equals(GroundTarget other)
    {
        return this.Equals(other);
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        // Any object that is not a GroundTarget becomes null here and so compares unequal.
        GroundTarget g = obj as GroundTarget;
        return this.Equals(g);
    }

    public bool Equals(GroundTarget c)
    {
        if (c == null)
        {
            return false;
        }

        // Only the clone's instance ID decides equality, so two targets wrapping the same scene
        // object are equal whatever their other fields hold.
        return SiloClone.GetInstanceID() == c.SiloClone.GetInstanceID();
    }

    public override int GetHashCode()
    {
        // Hashes the same clone that Equals compares, so equal targets hash alike.
        return SiloClone.GetHashCode();
    }
    #endregion
}
