/*
 * Holds one power-up's fixed name, colour, energy cost and cancel flag, along with a mutable lock
 * flag and charge. Charge starts at 0 and returns to 0 through Reset. IsCharged reports true once
 * the charge reaches 1.
 */
using UnityEngine;

public class PowerUp {
    private string effectName;
    private bool locked = false;
    private float charge;
    private Color colour;
    private float energyConsumption;
    public readonly bool IsCancelable;     // Whether the powerup can be cancelled once activated

    public PowerUp(string pName, Color pColour, float pEnergyConsumption, bool pIsCancelable)
    {
        effectName = pName;
        colour = pColour;
        energyConsumption = pEnergyConsumption;
        IsCancelable = pIsCancelable;
        Reset();
    }

    public void Reset(){
        charge = 0;
    }

    public float EnergyConsumption {
        get {
            return energyConsumption;
        }
    }

    public Color Colour {
        get {
            return colour;
        }
    }

    public string Name {
        get {
            return effectName;
        }
    }

    public bool Locked {
        get {
            return this.locked;
        }
        set {
            this.locked = value;
        }
    }

    public float Charge {
        get {
            return charge;
        }
        set {
            // No clamping is done, so the charge may exceed 1 or go negative.
            charge = value;
        }
    }

    public bool IsCharged() {
        return Charge >= 1;
    }
}
