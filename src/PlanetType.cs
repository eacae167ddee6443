/// <summary>
/// The kind of planet surface to generate. The custom game dropdown lists these in this order.
/// </summary>
public enum PlanetType
{
    EarthLike,
    Watery,
    Snowy,
    Desert,
    Moon,
    Virtual
}
