// Stand-in for UnityEngine.UI's Selectable, Button, Slider, Toggle and ScrollRect: controls that
// hold their state and raise their events when the state changes; no input reaches them, the host
// raises onClick itself. Listeners added in code are not copied by Instantiate, as in the engine.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public virtual bool IsInteractable()
        {
            return interactable;
        }

        // Makes this the selected object of the current EventSystem, if there is one.
        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        protected internal override Object CloneObject()
        {
            var copy = (Button)base.CloneObject();
            copy.onClick = new ButtonClickedEvent();
            return copy;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float m_MinValue;
        float m_MaxValue = 1f;
        bool m_WholeNumbers;
        float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set { m_MinValue = value; Set(m_Value); }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set { m_MaxValue = value; Set(m_Value); }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set { m_WholeNumbers = value; Set(m_Value); }
        }

        // Kept within minValue..maxValue, rounded when wholeNumbers is set; onValueChanged is raised
        // only when the kept value changes.
        public float value
        {
            get => m_Value;
            set => Set(value);
        }

        protected internal override Object CloneObject()
        {
            var copy = (Slider)base.CloneObject();
            copy.onValueChanged = new SliderEvent();
            return copy;
        }

        void Set(float input)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                newValue = (float)System.Math.Round(newValue);
            }
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            onValueChanged.Invoke(newValue);
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        // 1 is the top of the content, 0 the bottom.
        public float verticalNormalizedPosition { get; set; } = 1f;
    }
}
