/*
 * Wraps the controls of a custom-game settings panel behind typed properties, so other code can
 * read and write game options without handling Unity UI components directly. The constructor looks
 * up each control once by its child name under the given panel and caches the component. After
 * that, every property getter reads the live control state and every setter writes straight back
 * to the control, so no value is kept twice. Sliders are exposed as float or truncated int,
 * toggles as bool, and dropdowns as an enum cast from the selected index, as the selected option's
 * text, or through fixed index-to-value tables. The SetPUP_Allowed methods lock or unlock power-up
 * toggles without changing whether they are on.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUICustom
{
	private Slider SeedSlider;
	private TMP_InputField InputIntel;
	private TMP_Dropdown ddlInitialSong;
	private TMP_Dropdown ddlPlanetType;
	private Slider planetRadiusSlider;
	private Slider cloudConcentrationSlider;
	private Slider cloudStormSpinStrengthSlider;
	private Slider craterCoverageSlider;
	private Toggle chkAllowEscapePods;
	private Toggle chkshowAsteroids;
	private Toggle chkshowMoon;
	private TMP_Dropdown ddlSunName;
	private Slider sunDistanceSlider;
	private TMP_Dropdown ddlFormation;
	private Toggle chkpUP_Automatic;
	private Toggle chkpUP_Overdrive;
	private Toggle chkpUP_EMP;
	private Toggle chkpUP_Extender;
	private Toggle chkpUP_Disruptor;
	private Toggle chkpUP_Hack;
	private Toggle chkshipsExpelGTs;
	private Toggle chkshipDefenceOn;
	private Toggle chkbombReRouteOn;
	private Toggle chkdodgybombsOn;
	private Toggle chkshipKamikazee;
	private Toggle chkManualTargetting;
	private Slider gTShieldLayersSlider;
	private Slider initialShipCountSlider;
	private Slider maxAttackingShipsSlider;
	private Slider encroachingShipsSlider;
	private Slider shipAmmoSlider;
	private Slider shipSalvoNumSlider;
	private Slider shipResupplyRunsSlider;
	private Slider shipSalvoDelaySlider;
	private Slider shipsFireDelayTimeSlider;
	private TMP_Dropdown ddlNoiseType;
	private TMP_Dropdown ddlFractalType;
	private Slider frequencySlider;
	private Slider octavesSlider;
	private Slider lacunaritySlider;
	private Slider gainSlider;

	/// <summary>
	/// The panel passed in must directly parent every named control, because Transform.Find matches
	/// names exactly. When a child is missing, Find returns null and the following .gameObject
	/// access throws a NullReferenceException, which aborts construction.
	/// </summary>
	public GUICustom(GameObject pScrollingPanel)
	{
		GameObject obj;
		obj = pScrollingPanel.transform.Find("ddlPlanetType").gameObject;
		ddlPlanetType = obj.GetComponent<TMP_Dropdown>();

		obj = pScrollingPanel.transform.Find("frequencySlider").gameObject;
		frequencySlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("ddlNoiseType").gameObject;
		ddlNoiseType = obj.GetComponent<TMP_Dropdown>();

		// The child is looked up as "ddlfractalType", with a lower-case f, so the scene object
		// must carry exactly that name, which differs from the field's spelling.
		obj = pScrollingPanel.transform.Find("ddlfractalType").gameObject;
		ddlFractalType = obj.GetComponent<TMP_Dropdown>();

		obj = pScrollingPanel.transform.Find("octavesSlider").gameObject;
		octavesSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("lacunaritySlider").gameObject;
		lacunaritySlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("gainSlider").gameObject;
		gainSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("SeedSlider").gameObject;
		SeedSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("InputIntel").gameObject;
		InputIntel = obj.GetComponent<TMP_InputField>();

		obj = pScrollingPanel.transform.Find("ddlInitialSong").gameObject;
		ddlInitialSong = obj.GetComponent<TMP_Dropdown>();

		obj = pScrollingPanel.transform.Find("planetRadiusSlider").gameObject;
		planetRadiusSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("cloudConcentrationSlider").gameObject;
		cloudConcentrationSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("cloudStormSpinStrengthSlider").gameObject;
		cloudStormSpinStrengthSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("craterCoverageSlider").gameObject;
		craterCoverageSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("chkAllowEscapePods").gameObject;
		chkAllowEscapePods = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkshowAsteroids").gameObject;
		chkshowAsteroids = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkshowMoon").gameObject;
		chkshowMoon = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("ddlSunName").gameObject;
		ddlSunName = obj.GetComponent<TMP_Dropdown>();

		obj = pScrollingPanel.transform.Find("sunDistanceSlider").gameObject;
		sunDistanceSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("ddlFormation").gameObject;
		ddlFormation = obj.GetComponent<TMP_Dropdown>();

		obj = pScrollingPanel.transform.Find("chkpUP_Automatic").gameObject;
		chkpUP_Automatic = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkpUP_Overdrive").gameObject;
		chkpUP_Overdrive = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkpUP_EMP").gameObject;
		chkpUP_EMP = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkpUP_Extender").gameObject;
		chkpUP_Extender = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkpUP_Disruptor").gameObject;
		chkpUP_Disruptor = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkpUP_Hack").gameObject;
		chkpUP_Hack = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkshipsExpelGTs").gameObject;
		chkshipsExpelGTs = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkshipDefenceOn").gameObject;
		chkshipDefenceOn = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkbombReRouteOn").gameObject;
		chkbombReRouteOn = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkdodgybombsOn").gameObject;
		chkdodgybombsOn = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkshipKamikazee").gameObject;
		chkshipKamikazee = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("chkManualTargetting").gameObject;
		chkManualTargetting = obj.GetComponent<Toggle>();

		obj = pScrollingPanel.transform.Find("gTShieldLayersSlider").gameObject;
		gTShieldLayersSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("initialShipCountSlider").gameObject;
		initialShipCountSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("maxAttackingShipsSlider").gameObject;
		maxAttackingShipsSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("encroachingShipsSlider").gameObject;
		encroachingShipsSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("shipAmmoSlider").gameObject;
		shipAmmoSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("shipSalvoNumSlider").gameObject;
		shipSalvoNumSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("shipResupplyRunsSlider").gameObject;
		shipResupplyRunsSlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("shipSalvoDelaySlider").gameObject;
		shipSalvoDelaySlider = obj.GetComponent<Slider>();

		obj = pScrollingPanel.transform.Find("shipsFireDelayTimeSlider").gameObject;
		shipsFireDelayTimeSlider = obj.GetComponent<Slider>();
	}
	/// <summary>
	/// Slider setters go through Slider.value, which clamps to the slider's min and max, rounds if
	/// the slider uses whole numbers, and raises onValueChanged. Any listeners therefore run when
	/// code sets a value, not only when the user drags.
	/// </summary>
	public float shipsFireDelayTime
	{
		get => shipsFireDelayTimeSlider.value;
		set => shipsFireDelayTimeSlider.value = value;
	}
	public float shipSalvoDelay
	{
		get => shipSalvoDelaySlider.value;
		set => shipSalvoDelaySlider.value = value;
	}
	public PlanetType planetType
	{
		// The selected index is cast straight to the enum, so the dropdown's option order must
		// match PlanetType's underlying values. Option 2 reads as whichever PlanetType member has
		// the value 2, and the setter selects the option at the member's numeric value.
		get => (PlanetType)ddlPlanetType.value;
		set => ddlPlanetType.value = (int)value;
	}
	public float Frequency
	{
		get => frequencySlider.value;
		set => frequencySlider.value = value;
	}
	public FastNoise.NoiseType NoiseType
	{
		get
		{
			// Unlike PlanetType and FractalType, this uses a fixed table: indices 0, 1 and 2 give
			// ValueFractal, PerlinFractal and SimplexFractal. Every other index falls through to
			// CubicFractal, so the dropdown needs these four options in this order.
			if (ddlNoiseType.value == 0)
            {
				return FastNoise.NoiseType.ValueFractal;
			} else if (ddlNoiseType.value == 1)
            {
				return FastNoise.NoiseType.PerlinFractal;
			}
			else if (ddlNoiseType.value == 2)
			{
				return FastNoise.NoiseType.SimplexFractal;
			}
			else
			{
				return FastNoise.NoiseType.CubicFractal;
			}
         }
	
		// Any noise type outside the first three, including non-fractal ones, selects index 3.
		// That index reads back as CubicFractal, so setting another type and then reading it does
		// not return the same value.
		set
		{
			if (value == FastNoise.NoiseType.ValueFractal)
			{
				ddlNoiseType.value = 0;
			}
			else if (value == FastNoise.NoiseType.PerlinFractal)
			{
				ddlNoiseType.value = 1;
			}
			else if (value == FastNoise.NoiseType.SimplexFractal)
			{
				ddlNoiseType.value = 2;
			}
			else
			{
				ddlNoiseType.value = 3;
			}
		}
	}
	public FastNoise.FractalType FractalType
	{
		// Like planetType, this is a plain cast, so the dropdown's options must follow the
		// FastNoise.FractalType declaration order.
		get => (FastNoise.FractalType)ddlFractalType.value;
		set => ddlFractalType.value = (int)value;
	}
	public int Octaves
	{
		// The (int) cast truncates toward zero, so a slider at 3.7 reads as 3 and one at -2.5
		// reads as -2. The same truncation applies to every int property below that is backed by a
		// slider.
		get => (int)octavesSlider.value;
		set => octavesSlider.value = value;
	}

	public float Lacunarity
	{
		get => lacunaritySlider.value;
		set => lacunaritySlider.value = value;
	}

	public float Gain
	{
		get => gainSlider.value;
		set => gainSlider.value = value;
	}
	public int Seed
	{
		get => (int)SeedSlider.value;
		set => SeedSlider.value = value;
	}

	/// <summary>
	/// The input text is passed through as-is, with no parsing or trimming, so an empty field reads
	/// as an empty string.
	/// </summary>
	public string Intel
	{
		get => InputIntel.text;
		set => InputIntel.text = value;
	}

    public String InitialSong
    {
        // The getter indexes the options list by the selected value, so a dropdown with no options
        // throws here instead of returning a default.
        get => ddlInitialSong.options[ddlInitialSong.value].text;

		set
		{
			// Matching is exact and case-sensitive. With duplicate texts the first match wins,
			// because IndexOf finds that same option object. A name that matches nothing leaves
			// the current selection unchanged and raises no error.
			var item = ddlInitialSong.options.Where(o => (o.text == value)).FirstOrDefault();

			if (item != null) 
				ddlInitialSong.value = ddlInitialSong.options.IndexOf(item);
		}
    }

	public float PlanetRadius
	{
		get => planetRadiusSlider.value;
		set => planetRadiusSlider.value = value;
	}

	public float CloudConcentration
	{
		get => cloudConcentrationSlider.value;
		set => cloudConcentrationSlider.value = value;
	}

	public float CloudStormSpinStrength
	{
		get => cloudStormSpinStrengthSlider.value;
		set => cloudStormSpinStrengthSlider.value = value;
	}

	public float CraterCoverage
	{
		get => craterCoverageSlider.value;
		set => craterCoverageSlider.value = value;
	}

	/// <summary>
	/// Toggle setters raise the toggle's onValueChanged event only when the state actually changes;
	/// assigning the current value is silent.
	/// </summary>
	public bool ShowAsteroids
	{
		get => chkshowAsteroids.isOn;
		set => chkshowAsteroids.isOn = value;
	}

	public bool ShowMoon
	{
		get => chkshowMoon.isOn;
		set => chkshowMoon.isOn = value;
	}

	public bool AllowEscapePods
    {
		get => chkAllowEscapePods.isOn;
		set => chkAllowEscapePods.isOn = value;
	}

	public string SunName
	{
		// Sun names follow the same text-lookup rules as InitialSong: the getter throws on an
		// empty option list, and the setter ignores unknown names.
		get => ddlSunName.options[ddlSunName.value].text;

		set
		{
			var item = ddlSunName.options.Where(o => (o.text == value)).FirstOrDefault();

			if (item != null)
				ddlSunName.value = ddlSunName.options.IndexOf(item);
		}
	}

	public float SunDistance
	{
		get => sunDistanceSlider.value;
		set => sunDistanceSlider.value = value;
	}

	public string Formation
	{
		get
		{
			// Index 0 reads as "LightSpread" and index 1 as "Spread". Every other index, including
			// any options added later, reads as the screensaver label.
			if (ddlFormation.value == 0) { return "LightSpread"; }
			else if (ddlFormation.value == 1) { return "Spread"; }
			else { return "None (Screensaver Mode)"; }	//DEFAULT
	    }
		set
		{
			// Any unrecognised string, including null, selects index 2. For example, setting
			// "Wedge" shows the third option and reads back as "None (Screensaver Mode)".
			if (value == "LightSpread") { ddlFormation.value = 0; }
			else if (value == "Spread") { ddlFormation.value = 1; }
			else { ddlFormation.value = 2; }	//DEFAULT

		}	
	}

	/// <summary>
	/// This changes only whether the user can click the toggle, not whether it is on. A toggle left
	/// on and then locked still reports true through pUP_Overdrive, and the code can still switch
	/// it through the property.
	/// </summary>
	public void SetPUP_Allowed_Overdrive(bool allowed)
	{
		chkpUP_Overdrive.interactable = allowed; 
	}

	/// <summary>
	/// The power-up properties report isOn alone, so callers that care about the lock must check it
	/// themselves; the same holds for the other five power-ups.
	/// </summary>
	public bool pUP_Overdrive
	{
		get => chkpUP_Overdrive.isOn;
		set => chkpUP_Overdrive.isOn = value;
	}

	public void SetPUP_Allowed_EMP(bool allowed)
	{
		chkpUP_EMP.interactable = allowed;
	}

    public bool pUP_EMP
    {
        get => chkpUP_EMP.isOn;
        set => chkpUP_EMP.isOn = value;
    }

	public void SetPUP_Allowed_Extender(bool allowed)
	{
		chkpUP_Extender.interactable = allowed;
	}

	public bool pUP_Extender
	{
		get => chkpUP_Extender.isOn;
		set => chkpUP_Extender.isOn = value;
	}

	public void SetPUP_Allowed_Disruptor(bool allowed)
	{
		chkpUP_Disruptor.interactable = allowed;
	}

	public bool pUP_Disruptor
	{
		get => chkpUP_Disruptor.isOn;
		set => chkpUP_Disruptor.isOn = value;
	}

	public void SetPUP_Allowed_Hack(bool allowed)
	{
		chkpUP_Hack.interactable = allowed;
	}

	public bool pUP_Hack
	{
		get => chkpUP_Hack.isOn;
		set => chkpUP_Hack.isOn = value;
	}

	public void SetPUP_Allowed_Automatic(bool allowed)
	{
		chkpUP_Automatic.interactable = allowed;
	}

	public bool pUP_Automatic
	{
		get => chkpUP_Automatic.isOn;
		set => chkpUP_Automatic.isOn = value;
	}

	public bool shipsExpelGTs
	{
		get => chkshipsExpelGTs.isOn;
		set => chkshipsExpelGTs.isOn = value;
	}

	public bool shipDefenceOn
	{
		get => chkshipDefenceOn.isOn;
		set => chkshipDefenceOn.isOn = value;
	}

	public bool bombReRouteOn
	{
		get => chkbombReRouteOn.isOn;
		set => chkbombReRouteOn.isOn = value;
	}

	public bool dodgybombsOn
	{
		get => chkdodgybombsOn.isOn;
		set => chkdodgybombsOn.isOn = value;
	}

	public bool shipKamikazee
	{
		get => chkshipKamikazee.isOn;
		set => chkshipKamikazee.isOn = value;
	}

	public bool ManualTargetting
	{
		get => chkManualTargetting.isOn;
		set => chkManualTargetting.isOn = value;
	}

	public int shipResupplyRuns
	{
		get => (int)shipResupplyRunsSlider.value;
		set => shipResupplyRunsSlider.value = value;
	}

	public int shipSalvoNum
	{
		get => (int)shipSalvoNumSlider.value;
		set => shipSalvoNumSlider.value = value;
	}

	public int shipAmmo
	{
		get => (int)shipAmmoSlider.value;
		set => shipAmmoSlider.value = value;
	}


	public int encroachingShips
	{
		get => (int)encroachingShipsSlider.value;
		set => encroachingShipsSlider.value = value;
	}

	public int gTShieldLayers
	{
		get => (int)gTShieldLayersSlider.value;
		set => gTShieldLayersSlider.value = value;
	}

	/// <summary>
	/// The int value widens to float and then passes through the slider's clamp. For example,
	/// setting 50 on a slider whose maximum is 20 stores 20, and the getter then returns 20, not
	/// 50.
	/// </summary>
	public int initialShipCount
	{
		get => (int)initialShipCountSlider.value;
		set => initialShipCountSlider.value = value;
	}

	public int maxAttackingShips
	{
		get => (int)maxAttackingShipsSlider.value;
		set => maxAttackingShipsSlider.value = value;
	}
}
