using Rewired;
using UnityEngine;

/// <summary>
/// Game State Manager.cs
///
/// Not a standard manager where it's a simple singleton instantiated by CoreInitializer.cs in the Core scene.
/// In this case we have a simple class that is just declared as an auto-property in the one instance of Global State which creates a new
/// instance every time the game is started. If this game ever goes beyond one phone then the Global Sate can be instantiated in the
/// Core Intialiser as a normal MonoBehaviour.
/// </summary>
public class GameStateManager
{
    public GameStateManager()
    {
        //Intial State
        currentGameState = Game_State.StartMenus;
    }

    Game_State currentGameState;
    public Game_State GameState
    {
        get
        {
            return currentGameState;
        }
        set
        {
            // Values 0 to 2 may be set in any order, so menus can move back and forth. Above 2, a
            // value lower than the current one throws, so a game in progress can only move
            // forward.
            if( (int)value > 2 && (int)value < (int)currentGameState)
            {
                throw new System.ArgumentOutOfRangeException("newState", "Game_State cannot flow backwards");
            }

            currentGameState = value;
        }
    }

    /// <summary>
    /// Rather than have a dirty interface with another script or having to debug in game hitting a slightly variable current number to get the desired next game state
    /// The point of this function is to expand the functionality to check whether it should go back the start.
    /// </summary>
    public bool IsGameLoaded()
    {
        // This relies on the enum order: every state declared after StartMenus counts as loaded.
        return GameState > Game_State.StartMenus;
    }
}
