// Stand-in for the highlighting asset's Highlighter: holds the highlight mode a script sets (constant
// colour, tween, off); no outline is drawn, and fades complete at once.
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        public bool overlay;
        public Gradient tweenGradient;
        public float tweenDuration = 1f;

        public bool constant { get; private set; }
        public Color constantColor { get; private set; }
        public bool tween { get; private set; }

        public void ConstantOn(Color color, float time)
        {
            constant = true;
            constantColor = color;
        }

        public void ConstantOff(float time)
        {
            constant = false;
        }

        public void TweenStart()
        {
            tween = true;
        }

        public void TweenStop()
        {
            tween = false;
        }

        public void Off()
        {
            constant = false;
            tween = false;
        }
    }
}
