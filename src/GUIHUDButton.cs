using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Groups one HUD button's widgets with the actor it belongs to; all references are fixed at
/// construction.
/// </summary>
public class GUIHUDButton
{   //NOTES: ACTOR ID IS STATIC (i.e. NEVER CHANGES, same for life of any object instance)

	public readonly Button ButtonScript;
	public readonly Image ProgressCircle;
    public readonly Image AmmoBar;
    public readonly int ActorID;

    public GUIHUDButton(int actorID, Button button, Image progressCircle, Image ammoBar)
	{
		ActorID = actorID;
		ButtonScript = button;
		ProgressCircle = progressCircle;
        AmmoBar = ammoBar;
    }

	/// <summary>
	/// Changes only the alpha of the progress circle, keeping its existing RGB colour.
	/// </summary>
	public void ApplyCircleAlpha(float a)
	{
		Color temp = ProgressCircle.color;
		temp.a = a;
        ProgressCircle.color = temp;
	}
}
