// Stand-in for UnityEngine's Canvas: the root of a UI hierarchy; layout is not computed, so there is
// nothing to bring up to date.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }
}
