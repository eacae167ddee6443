// Stand-in for TextMesh Pro's TMP_Dropdown and TMP_InputField: controls that hold their options,
// selection and text; nothing is shown.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        int m_Value;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        // Kept within the options; setting it while there are none changes nothing.
        public int value
        {
            get => m_Value;
            set
            {
                if (options.Count > 0)
                {
                    m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                }
            }
        }
    }

    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = string.Empty;
    }
}
