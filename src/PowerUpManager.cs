/*
 * Holds one shared energy pool and a charge level for each of six named power-ups, and runs the
 * timed shield-disruption and ship-hack effects. ResetPUPS must run before Update, Activate or
 * Deactivate, because it creates the effect instance and psUpdater that those methods use without
 * a check. Each frame, Update refills energy and charges unlocked power-ups at a rate scaled by
 * standing tech targets. It also counts down the disruption and hack timers and calls the matching
 * Stop method when one runs out. The static events are raised directly, so each needs a handler
 * attached before the code that raises it runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PowerUpManager
{
    public const string PUP_Overdrive = "Overdrive";
    public const string PUP_EMP = "EMP";
    public const string PUP_Disruptor = "Disruptor";
    public const string PUP_Hack = "Ship Hack";
    public const string TargetExtension = "Target Extender";
    public const string PUP_Automatic = "Automation";

    /// <summary>
    /// With the base rate of 0.04, each standing tech target adds 0.01 charge per second: 4 targets
    /// give 0.04 * (4 * 0.25) = 0.04 per second, which fills a power-up in 25 seconds.
    /// </summary>
    private float techCountModifier = 0.25f;

    /// <summary>
    /// Energy gained per second: 0.15 refills from 0 to 1 in about 6.7 seconds, while the automated
    /// rate of 0.3 takes about 3.3.
    /// </summary>
    private const float StandardEnergyChargeBaseRate = 0.15f;
    private const float AcceleratedEnergyChargeBaseRate = 0.3f;
    private const float pupChargeBaseRate = 0.04f;

    /// <summary>
    /// Kept between 0 and 1, because SetEnergy throws outside that range.
    /// </summary>
    private float energy = 0f;
    private bool TargetExtended = false;
    public bool IsAutomated = false;

    /// <summary>
    /// Seconds of disruption left; any value above zero means shields are disrupted.
    /// </summary>
    private float ShieldsDisruptedCounter = 0f;
    private float ShieldsTotalDisruptionTime;

    private float HackActiveCounter = 0f;
    private float HackTotalActiveTime = 0f;

    /// <summary>
    /// An empty string means nothing is selected, and GetSelected throws in that state.
    /// </summary>
    private string selectedPUP = string.Empty;
    /// <summary>
    /// SelectFirst and ToggleSelected walk power-ups in this dictionary's enumeration order.
    /// </summary>
    private Dictionary<string, PowerUp> pUps;

    private GameObject GOEffectInstance;
    private PSMeshRendererUpdater psUpdater;

    public delegate void EnergyChangedAction();
    public static event EnergyChangedAction OnEnergyChanged;

    public delegate void ShieldsDisruptionCompleteAction();
    public static event ShieldsDisruptionCompleteAction OnShieldsDisruptionComplete;

    public delegate void HackCompleteAction();
    public static event HackCompleteAction OnHackComplete;

    public delegate void SelectedChangedAction();
    public static event SelectedChangedAction OnSelectedChanged;

    public delegate void NotifyChargedAction();
    public static event NotifyChargedAction OnNotifyCharged;



    public PowerUpManager()
    {
        pUps = new Dictionary<string, PowerUp>();
        pUps.Add(PUP_Overdrive, new PowerUp(PUP_Overdrive, Color.green, 1f, false));
        pUps.Add(PUP_EMP, new PowerUp(PUP_EMP, Color.blue, 0.75f, false));
        pUps.Add(PUP_Disruptor, new PowerUp(PUP_Disruptor, Color.red, 0.5f, true));
        pUps.Add(PUP_Hack, new PowerUp(PUP_Hack, GroundTarget.TechColor, 0.25f, true));
        pUps.Add(PUP_Automatic, new PowerUp(PUP_Automatic, Color.yellow, 0f, true));
        pUps.Add(TargetExtension, new PowerUp(TargetExtension, Color.white, 0f, false));
    }

    // Recommended to call when everything is loaded (Everything thing is instantiated, etc)
    public void ResetPUPS(GameObject pEffect, GameObject pEffectsLayer, bool fullEnergy, Game_Difficulty difficulty)
    {
        // Reset pups and misc
        foreach (KeyValuePair<string, PowerUp> kvp in pUps)
            kvp.Value.Reset();

        TargetExtended = false;
        selectedPUP = string.Empty;

        // Disruptor Related
        ShieldsDisruptedCounter = 0f;
        // Any difficulty other than Normal or Hard keeps this 25 second default.
        ShieldsTotalDisruptionTime = 25f;
        if (difficulty == Game_Difficulty.Normal)      
            ShieldsTotalDisruptionTime = 20f;       
        else if (difficulty == Game_Difficulty.Hard)
            ShieldsTotalDisruptionTime = 15f;

        // Hack related
        HackActiveCounter = 0f;
        // Any difficulty other than Normal or Hard keeps this 40 second default.
        HackTotalActiveTime = 40f;
        if (difficulty == Game_Difficulty.Normal)      
            HackTotalActiveTime = 30f;       
        else if (difficulty == Game_Difficulty.Hard)
            HackTotalActiveTime = 20f;

        // Removes any effect left by an earlier reset, so repeated resets don't pile up instances.
        DestroyPups();

        // Instantiate the electric cloud
        GOEffectInstance = GameObject.Instantiate(pEffect);
        GOEffectInstance.transform.parent = pEffectsLayer.transform;
        GOEffectInstance.transform.localPosition = Vector3.zero;
        GOEffectInstance.transform.localRotation = new Quaternion();

        psUpdater = GOEffectInstance.GetComponent<PSMeshRendererUpdater>();
        // The effect starts inactive; Update's cleanup hides its GameObject once the updater
        // reports nothing left to update.
        psUpdater.IsActive = false;
        psUpdater.UpdateMeshEffect(pEffectsLayer);

        // Energy
        energy = 0.5f;
        // Energy was set to 0.5 just before, so SetEnergy always sees a change and raises
        // OnEnergyChanged for either 1 or 0.
        SetEnergy(fullEnergy ? 1f : 0f);
    }

    public bool IsTargetExtended()
    {
        return TargetExtended;
    }

    public void ToggleTargetExtension(bool extended, AudioManager audioManager)
    {
        // Only a real change plays a sound, so repeated calls with the same value stay silent.
        if (TargetExtended != extended)
        {
            TargetExtended = extended;

            if (audioManager != null)
            {
                if (TargetExtended)
                    audioManager.Play2DAudio("TargetOut");
                else
                    audioManager.Play2DAudio("TargetIn");
            }                
        }
    }

    public void DestroyPups()
    {
        // A null psUpdater means no effect exists, so a call made before any reset does nothing.
        if (psUpdater != null)
        {
            psUpdater.IsActive = false;
            psUpdater.enabled = false; // Gotta do this otherwise effect wont reset when game regearmed
            GameObject.DestroyImmediate(GOEffectInstance);
            psUpdater = null;
            GOEffectInstance = null;
        }
    }

    // Recommended to call at the end of ever update loop
    public void Update(List<GroundTarget> GTs, List<Ship> Ships, float timeDelta, bool makeEnergy)
    {
        // 1. Make energy over time if necessary
        // 2. Charge pups over time
        //    (Charge rate grows with the number of tech towers)
        // 3. Check if disruption is still happening
        //      Halting it if necessary

        // Cleanup
        if (GOEffectInstance.activeSelf && !psUpdater.IsActive && !psUpdater.NeedsUpdate())
            GOEffectInstance.SetActive(false);

        // Make up to full energy over a period of time
        if (energy < 1f & makeEnergy)
        {
            // Automation doubles the refill rate.
            float rate = IsAutomated ? AcceleratedEnergyChargeBaseRate : StandardEnergyChargeBaseRate;
            // For example, energy 0.95 with a 0.5 second delta at 0.15 gives 1.025, which is
            // clamped to 1.
            float newEnergy = Mathf.Min(energy + (timeDelta * rate), 1f);
            SetEnergy(newEnergy);
        }

        // Charge speed depends on how many tech targets stand, counted again every frame.
        int TechCount = 0;
        // Destroyed and non-tech targets don't count.
        foreach (GroundTarget g in GTs)
            if (g.IsTech && !g.IsDestroyed) ++TechCount;

        // No tech... no powerups
        if (TechCount == 0)
        {
            // Losing every tech target wipes all charge, including power-ups that were already
            // full.
            DepleteAllCharge();
        }
        else
        {
            // Charge pups for a period of time
            // Increases charging speed for each tech tower
            float ChargeRate = pupChargeBaseRate * (TechCount * techCountModifier);
            // For example, 2 tech targets and a 0.02 second frame give 0.04 * 0.5 * 0.02 = 0.0004
            // charge.
            float charge = timeDelta * ChargeRate;
            bool notifyCharged = false;

            foreach (KeyValuePair<string, PowerUp> kvp in pUps)
            {
                // Locked and already full power-ups are skipped, so the notification only comes on
                // the frame a power-up reaches 1.
                if (!kvp.Value.Locked && kvp.Value.Charge < 1f)
                {
                    kvp.Value.Charge = Mathf.Min(kvp.Value.Charge + charge, 1f);
                    // Exact comparison works because Mathf.Min returns exactly 1f when clamping.
                    if (kvp.Value.Charge == 1f)
                        notifyCharged = true;
                }
            }

            if (notifyCharged)
            {
                // Raised once per frame, even if several power-ups filled at the same time.
                OnNotifyCharged();
            }
        }

        if (IsShieldsDisrupted())
        {
            ShieldsDisruptedCounter -= timeDelta;

            // Checking again after the subtraction catches the frame the counter crosses zero, so
            // the stop runs exactly once.
            if (!IsShieldsDisrupted()) // After subtraction done above
                StopShieldDisruption(GTs, Ships);
        }
           
        if (IsHackActive())
        {
            HackActiveCounter -= timeDelta;

            // Same crossing check as for disruption; StopHack clears the hack from all ships and
            // raises OnHackComplete.
            if (!IsHackActive())
                StopHack(Ships);
        }
    }

    #region Energy Related
    public float GetEnergy()
    {
        return energy;
    }

    // Recommended to check the effect(s) vfx is activated
    // and the pup vfx is inactive
    public void ConsumeEnergy(float ratio)
    {
        // Clamps at 0, so a cost larger than the current energy empties the pool instead of
        // throwing.
        SetEnergy(Mathf.Max(energy - ratio, 0f));
    }

    public void SetEnergy(float newEnergy)
    {
        if (newEnergy < 0f)
            throw new System.ArgumentException("Energy cant be less than 0");
        if (newEnergy > 1f)
            throw new System.ArgumentException("Energy cant be more than 1");

        // Listeners are only told about real changes.
        if (energy != newEnergy)
        {
            energy = newEnergy;
            OnEnergyChanged();
        }
    }
    #endregion

    #region Disruption Related
    public void StartShieldDisruption(List<GroundTarget> GTs, List<Ship> Ships)
    {
        // Starting again while already active restarts the full duration.
        ShieldsDisruptedCounter = ShieldsTotalDisruptionTime;

        foreach (GroundTarget g in GTs)
            g.StartShieldDisruption();

        foreach (Ship s in Ships)
            s.StartShieldDisruption();
    }

    public bool IsShieldsDisrupted()
    {
        return ShieldsDisruptedCounter > 0f;
    }

    public string GetRemainingShieldsDisruptedTime()
    {
        // Formats to one decimal place, so 12.34 seconds shows as "12.3".
        return ShieldsDisruptedCounter.ToString("0.0");
    }

    public void StopShieldDisruption(List<GroundTarget> GTs, List<Ship> Ships, bool trigger = true)
    {
        ShieldsDisruptedCounter = 0f;

        foreach (GroundTarget g in GTs)
            g.StopShieldDisruption();

        foreach (Ship s in Ships)
            s.StopShieldDisruption();

        // Passing false ends the disruption without raising OnShieldsDisruptionComplete.
        if (trigger)
            OnShieldsDisruptionComplete();
    }
    #endregion

    #region Hack Related
    public void StartHack(Ship hackedShip, List<Ship> ships)
    {
        HackActiveCounter = HackTotalActiveTime;

        foreach (Ship s in ships)
            s.Hacked = (s == hackedShip);
    }

    public void StopHack(List<Ship> ships)
    {
        HackActiveCounter = 0f;

        foreach (Ship s in ships)
            s.Hacked = false;

        OnHackComplete();
    }

    public bool IsHackActive()
    {
        return HackActiveCounter > 0f;
    }

    public string GetRemainingHackTime()
    {
        return HackActiveCounter.ToString("0.0");
    }
    #endregion

    #region Power-Up Related
    public void DepleteAllCharge()
    {
        foreach (KeyValuePair<string, PowerUp> kvp in pUps)
            kvp.Value.Charge = 0f;
    }

    public void Activate(string name)
    {
        // Get powerup
        PowerUp pup = pUps[name];

        // Activate it visually and consume its energy
        if (!GOEffectInstance.activeSelf)
            GOEffectInstance.SetActive(true);

        // The effect stays active until Deactivate; after that, Update's cleanup hides the
        // GameObject.
        psUpdater.IsActive = true;
        psUpdater.UpdateColor(pup.Colour);
        ConsumeEnergy(pup.EnergyConsumption);
    }

    public void Deactivate()
    {
        psUpdater.IsActive = false;
    }

    public bool IsLocked(string name)
    {
        return pUps[name].Locked;
    }

    public void SetLocked(string name, bool locked)
    {
        pUps[name].Locked = locked;
    }

    public bool CanActivate(string name)
    {
        PowerUp pup = pUps[name];
        
        // Because && binds tighter than ||, this reads as (unlocked and Target Extender) or ready
        // to cancel or (charged and enough energy); for example, a fully charged EMP costing 0.75
        // with 0.6 energy returns false.
        return !pup.Locked && name == TargetExtension || ReadyToCancel(pup) || pup.IsCharged() && energy >= pup.EnergyConsumption;
    }

    public float GetCharge(string name)
    {
        return pUps[name].Charge;
    }

    public bool IsCharged(string name)
    {
        return pUps[name].IsCharged();
    }

    public bool ReadyToCancel(string name)
    {
        PowerUp pup = pUps[name];
        if (pup == null) throw new System.ArgumentException("name not expected");
        return ReadyToCancel(pup);
    }

    public bool ReadyToCancel(PowerUp pup)
    {
        // Only Hack, Automation and Disruptor are checked; each must be marked cancelable and have
        // its effect running right now.
        return pup.IsCancelable && 
               ((pup.Name == PUP_Hack && IsHackActive()) || 
                (pup.Name == PUP_Automatic && IsAutomated) || 
                (pup.Name == PUP_Disruptor && IsShieldsDisrupted()));
    }

    public void ResetCharged(string name, bool charged)
    {
        // Only full or empty can be set this way, never a partial charge.
        pUps[name].Charge = charged ? 1f : 0f;
    }

    public void SelectFirst()
    {
        foreach (KeyValuePair<string, PowerUp> kvp in pUps)
        {
            // Picks the first unlocked power-up, or clears the selection if all are locked.
            if (!kvp.Value.Locked)
            {
                SetSelected(kvp.Key);
                return;
            }
        }

        SetSelected(string.Empty);
    }

    public void ToggleSelected(bool downwards = true)
    {
        // Create the a list out of pups that are non locked
        List<PowerUp> pupList = pUps.Values.Where(p => !p.Locked).ToList();
        // Reversing the list lets the same scan for "the item after the current one" move upwards.
        if (!downwards) pupList.Reverse(); // Reverse it here the pup list if scrolling upwards

        // If none, then return empty
        if (pupList.Count == 0)
        {
            SetSelected(string.Empty);
            return;
        }

        string firstPup = string.Empty;
        bool firstFound = false;

        foreach (PowerUp p in pupList)
        {
            // The loop stops at the item that follows the current selection.
            if (firstFound)
            {
                firstPup = p.Name;
                break;
            }

            if (p.Name == selectedPUP)
                firstFound = true;
        }

        // If at the end of the list for srilling down or start of the list for scrolling up
        // select the the first element of the list
        if (firstPup == string.Empty)
        {
            SetSelected(pupList[0].Name);
            return;
        }

        SetSelected(firstPup);
    }

    public void SetSelected(string pupName)
    {
        if (selectedPUP != pupName)
        {
            selectedPUP = pupName;
            OnSelectedChanged();
        }
    }

    public PowerUp GetSelected()
    {
        // Callers should check HasSelected first.
        if (selectedPUP == string.Empty) throw new System.ArgumentException("None selected");

        return pUps[selectedPUP];
    }

    public bool HasSelected()
    {
        return (selectedPUP != string.Empty);
    }
    #endregion
}
