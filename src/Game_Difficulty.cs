/// <summary>
/// Game difficulty. The values follow the new game difficulty slider (0 to 2) and are saved as an int
/// in the player progress.
/// </summary>
public enum Game_Difficulty
{
    Easy,
    Normal,
    Hard
}
