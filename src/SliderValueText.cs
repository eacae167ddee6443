using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the value of a slider in a TextMeshPro UI label
/// </summary>
public class SliderValueText : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The text shown will be formatted using this string.  {0} is replaced with the actual value")]
    private string formatText = "F2";

    private TextMeshProUGUI tmproText;

    // Start is called before the first frame update
    private void Start()
    {
        tmproText = GetComponent<TextMeshProUGUI>();
        // Shows the slider's current value once at start, then updates on each change. A Slider
        // must exist on this object or a parent.
        HandleValueChanged(GetComponentInParent<Slider>().value);

        GetComponentInParent<Slider>().onValueChanged.AddListener(HandleValueChanged);
    }

    private void HandleValueChanged(float value)
    {
        tmproText.text = value.ToString(this.formatText);
    }
}
