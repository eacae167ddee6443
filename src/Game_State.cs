/// <summary>
/// The states of the game. 0 to 2 are the menus, which may follow each other in any order; StartMenus,
/// the first state, is the last of them. Above 2 are the states of a level, in the order it is played,
/// and a game may only move forward through them.
/// </summary>
public enum Game_State
{
    MainMenu = 0,
    OptionsMenu = 1,
    StartMenus = 2,
    CutScene,       // a comic cutscene before the level
    Loading,        // the level is built behind the loading panel
    Playing,
    LevelEnd,       // won or lost: the game over panel
    Interval,       // the conversation on the interval panel
    EndGame         // the last cutscene, after the last story level
}
