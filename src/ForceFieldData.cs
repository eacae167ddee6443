/*
 * Tracks a layered shield in which each layer holds energy from 0 to 1. Hits drain that energy,
 * and emptying it removes one layer and refills energy for the next. Once no layers remain, a hit
 * that drops energy below 0.5 destroys the field, notifies the ForceField component and runs
 * PostDestroyed. Layer changes push emission and colour to the component through
 * SetShieldEmission, whose virtual hooks subclasses can override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ForceFieldData {
   private int InitialLayers;
   private int CurrentLayers;
   private float EmissionMultiplier = 1f;
   private int DisruptedLayers;
   /// <summary>
   /// Seconds accumulated since the last pulse reset in PulseShieldEmission.
   /// </summary>
   private float tripCounter;

   private float CurrentLayerEnergy = 1f;
   private float LayerChargeBaseRate = 0.1f;
   private List<int> projectiles;
   protected ForceField forceFieldScript;

   public bool IsDestroyed;

   public ForceFieldData(int layers, ForceField pForceFieldScript, float emissionMultiplier) {
      EmissionMultiplier = emissionMultiplier;
      InitialLayers = layers;
      CurrentLayers = layers;
      forceFieldScript = pForceFieldScript;
      projectiles = new List<int>();
   }

   public int GetCurrentShieldLayers() {
      return CurrentLayers;
   }

   public bool ShieldsAreUp() {
      return CurrentLayers > 0;
   }

   public bool IsShieldDamaged() {
      return CurrentLayers < InitialLayers;
   }

   public float ShieldStrengthRatio() {
      // With zero initial layers this float division yields NaN or infinity rather than throwing.
      return (float)CurrentLayers / (float)InitialLayers;
   }

   public float GetCurrentLayerEnergy() {
      return CurrentLayerEnergy;
   }

   public int MissingShieldLayers() {
      return InitialLayers - CurrentLayers;
   }

   public void TakeAShieldBoost() {
      if (!IsDestroyed && IsShieldDamaged()) {
         CurrentLayers++;
         SetShieldEmission();
      }
   }

   /// <summary>
   /// Refills only the current layer's energy, never layers; e.g. rate 2 and timeDelta 0.5 add 0.5
   /// * 2 * 0.1 = 0.1, capped at 1.
   /// </summary>
   public void UpdateEnergy(float rate, float timeDelta) {
      if (CurrentLayerEnergy < 1.0) {
         float val = CurrentLayerEnergy + (timeDelta * (rate * LayerChargeBaseRate));
         CurrentLayerEnergy = Mathf.Min(val, 1);
      }
   }

   /// <returns>True if the force field has been destroyed</returns>
   public bool TakeAShieldHit(float amount, int projectileID) {
      // The projectile is recorded before the destroyed check, so it is listed even when the hit
      // does nothing else.
      HitByProjectile(projectileID);
      if (IsDestroyed) {
         return IsDestroyed;
      }

      CurrentLayerEnergy -= amount;

      if (ShieldsAreUp()) {
         // Excess damage does not carry into the next layer: with energy 0.6, a 0.7 hit reaches
         // -0.1, one layer is lost and LoseALayer resets energy to 1.
         if (CurrentLayerEnergy <= 0) {
            LoseALayer();
         }
         SetShieldEmission();
      } else {
         // With no layers left, energy starts at 1 after a layer loss or disruption, so e.g. two
         // 0.3 hits leave 0.4 and destroy the field.
         if (CurrentLayerEnergy < 0.5) {
            Explode();
         }
      }

      return IsDestroyed;
   }

   public void LoseALayer() {
      CurrentLayers--;
      CurrentLayerEnergy = 1f;
   }

   public void Explode() {
      IsDestroyed = true;
      if (forceFieldScript != null) {
         forceFieldScript.DestroyForceField();
      }
      PostDestroyed();
   }

   public void HitByProjectile(int projectileID) {
      projectiles.Add(projectileID);
   }

   public bool WasHitByProjectile(int projectileID) {
      return projectiles.Contains(projectileID);
   }

   public void SetShieldVisible(bool active) {
      if (!IsDestroyed) {
         forceFieldScript.SetVisible(active);
      }
   }

   /// <summary>
   /// Set emission and colour of the forceField
   /// </summary>
   protected void SetShieldEmission() {
      if (!ShieldsAreUp()) {
         forceFieldScript.SetEmission(ShieldDownEmission());
         forceFieldScript.SetColor(ShieldDownColour());
      } else {
         forceFieldScript.SetEmission(forceFieldScript.OriginalEmission * EmissionMultiplier);
         forceFieldScript.SetColor(ShieldUpColour());
      }
   }

   protected virtual float ShieldDownEmission() {
      return forceFieldScript.OriginalEmission;
   }

   protected virtual Color ShieldDownColour() {
      return forceFieldScript.OriginalColor;
   }

   public virtual Color ShieldUpColour() {
      return forceFieldScript.OriginalColor;
   }

   protected virtual void PostDestroyed() {
      CurrentLayers = 0;
   }

   public void StartShieldDisruption() {
      if (!IsDestroyed) {
         // Saves the layer count for StopShieldDisruption, so each Stop needs a preceding Start;
         // without one it restores 0.
         DisruptedLayers = CurrentLayers;
         CurrentLayers = 0;
         CurrentLayerEnergy = 1f;
         SetShieldEmission();
      }
   }

   public void StopShieldDisruption() {
      if (!IsDestroyed) {
         CurrentLayers = DisruptedLayers;
         SetShieldEmission();
      }
   }

   public void PulseShieldEmission(float deltaTime, float tripFrequency) {
      float tripping = 2f * tripFrequency;

      // Emission drops to 0.01 once accumulated time exceeds twice tripFrequency, then climbs 4
      // units per second back to OriginalEmission; with OriginalEmission 1 that climb takes about
      // a quarter second.
      tripCounter += deltaTime;
      if (tripCounter > tripping) {
         forceFieldScript.SetEmission(0.01f);
         tripCounter = 0;
      } else {
         float emission = forceFieldScript.GetEmission();
         if (emission < forceFieldScript.OriginalEmission) {
            float emissionAdd = 4 * deltaTime;
            emission += emissionAdd;
            forceFieldScript.SetEmission(Mathf.Min(emission, forceFieldScript.OriginalEmission));
         }
      }
   }
}
