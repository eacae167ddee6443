using UnityEngine;

/// <summary>
/// The shield shell drawn by the renderer on this object (silos, cities, tech hubs and ships).
/// Its material has a "_Color" colour and an "_Emission" strength.
/// </summary>
public class ForceField : MonoBehaviour
{
    /// <summary>
    /// The material's colour unless the owner picks another right after instantiating. From Start
    /// on it is the colour the shield goes back to while its shields are up.
    /// </summary>
    public Color preferredShieldColor;

    public float OriginalEmission { get; private set; }
    public Color OriginalColor { get; private set; }

    private Renderer shieldRenderer;

    void Awake()
    {
        shieldRenderer = GetComponent<Renderer>();
        OriginalEmission = shieldRenderer.material.GetFloat("_Emission");
        OriginalColor = shieldRenderer.material.GetColor("_Color");
        preferredShieldColor = OriginalColor;
    }

    void Start()
    {
        OriginalColor = preferredShieldColor;
        SetColor(OriginalColor);
    }

    public void SetEmission(float emission)
    {
        shieldRenderer.material.SetFloat("_Emission", emission);
    }

    public float GetEmission()
    {
        return shieldRenderer.material.GetFloat("_Emission");
    }

    public void SetColor(Color color)
    {
        shieldRenderer.material.SetColor("_Color", color);
    }

    public void SetVisible(bool visible)
    {
        shieldRenderer.enabled = visible;
    }

    /// <summary>
    /// The shell is gone for good: it is hidden and this script stops.
    /// </summary>
    public void DestroyForceField()
    {
        shieldRenderer.enabled = false;
        enabled = false;
    }
}
