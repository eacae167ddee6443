/// <summary>
/// How crowded the cities of a planet are.
/// </summary>
public enum PopulationType
{
    Ghostly,
    Medium,
    Large
}
