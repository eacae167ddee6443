/*
 * Holds the state of one short narration line: its code, text prefab, TextMeshPro target, side
 * flag, a time value and its text-animation coroutine.
 */
using TMPro;
using UnityEngine.UI;
using UnityEngine;

public class GUINarrmini
{
    public GameObject textPrefab;
    public TextMeshProUGUI textmeshPro;
    public string narrCode;
    public float time;
    public bool IsLeftSide;

    public Coroutine CoRouteAnimateText;

    public GUINarrmini(string pnarrCode, GameObject ptextPrefab, TextMeshProUGUI ptextmeshPro, bool left)
    {
        narrCode = pnarrCode;
        textPrefab = ptextPrefab;
        textmeshPro = ptextmeshPro;
        IsLeftSide = left;
    }
}
