using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One comic panel of a cutscene and the speech bubbles placed on it.
/// </summary>
public class CSPanel
{
    public GameObject panelUIClone;
    public List<GameObject> sbUIClones;
    public string CSPanelName;

    /// <summary>
    /// The panel starts hidden until its PANEL_REVEAL state shows it.
    /// </summary>
    public CSPanel(GameObject pPanelUIClone, Sprite panelSprite)
    {
        panelUIClone = pPanelUIClone;
        panelUIClone.GetComponent<Image>().sprite = panelSprite;
        panelUIClone.SetActive(false);
        CSPanelName = panelSprite.name;
        sbUIClones = new List<GameObject>();
    }

    /// <summary>
    /// Puts a speech bubble with the narration's text on the panel. PosBot runs from the top (0) to the
    /// bottom (1) and PosLeft from the right (0) to the left (1). The bubble stays hidden until its
    /// NARRATE state shows it.
    /// </summary>
    public void AddNarration(GameObject sbUIClone, Sprite sbSprite, Narration narration)
    {
        sbUIClone.transform.SetParent(panelUIClone.transform, false);
        sbUIClone.GetComponent<Image>().sprite = sbSprite;
        GetTextComponent(sbUIClone).text = narration.Text;

        // Anchor and pivot at the same point keep the bubble inside the panel at its edges
        Vector2 position = new Vector2(1f - narration.PosLeft, 1f - narration.PosBot);
        RectTransform rt = sbUIClone.GetComponent<RectTransform>();
        rt.anchorMin = position;
        rt.anchorMax = position;
        rt.pivot = position;
        rt.anchoredPosition = Vector2.zero;

        sbUIClone.SetActive(false);
        sbUIClones.Add(sbUIClone);
    }

    public static TextMeshProUGUI GetTextComponent(GameObject sbUIClone)
    {
        return sbUIClone.GetComponentInChildren<TextMeshProUGUI>(true);
    }
}
