using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Builds a cutscene as a timed sequence of timer states: panel reveal, one state per speech
/// bubble, padding, then hide.
/// </summary>
public class PanelManager : MonoBehaviour {

    public GameObject csPanelPrefab;
    public List<Sprite> comicPanelImages;

    public GameObject sbPanelPrefab;
    public List<Sprite> speechbubbleImages;

    /// <summary>
    /// Also used as the music start delay, keeping the song aligned with the opening delay state.
    /// </summary>
    public static float DELAY_START_Time = 2f;

    // Prefix of tm state machine names
    const string PREFIX_DELAY = "DELAY";
    const string DELAY_START = PREFIX_DELAY+"_START";
    const string DELAY_END = PREFIX_DELAY+"_END";
    const string DELAY_PANEL = PREFIX_DELAY + "_PANEL";
    const string PANEL_REVEAL = "PANEL_REVEAL";
    const string NARRATE = "NARRATE";
    const string PANEL_HIDE = "PANEL_HIDE";

    const float PanelRevealTime = 0.01f;
    const float PanelHideTime = 0.2655f;
    const float MinTimePanelShow = 8f;

    TimerManager panelTimer;

    List<CSPanel> csPanels;
    List<CutScene> LevelToCutScenes;

    CSPanel currentCutScenePanel;

    Canvas parentCanvas;

    public const int LastCutScene = 999;

    public void Awake() {
        panelTimer = new TimerManager();
        csPanels = new List<CSPanel>();
        LevelToCutScenes = new List<CutScene>();
        // Names must match speech audio files
        LevelToCutScenes.Add(new CutScene(1, "CS1", 0, 1, "AreWeSynthsCutscene"));
        LevelToCutScenes.Add(new CutScene(6, "CS2", 0, 1, "StrikeCutScene"));
        LevelToCutScenes.Add(new CutScene(11, "CS3", 0, 1, "Cyberpunk"));
        LevelToCutScenes.Add(new CutScene(LastCutScene, "CS4", 0, 1, "LastCutScene"));
    }

    public CutScene GetCutScene(int level) {
        return LevelToCutScenes.Where(c => c.Level == level).FirstOrDefault();
    }

    public bool HasCutScene(int level) {
        return GetCutScene(level) != null;
    }

    bool completed;

    public void SetCompleted() {
        completed = true;
    }

    public bool IsCompleted() {
        return completed;
    }

    public void ResetPanels() {
        currentCutScenePanel = null;
        panelTimer.Reset();
        foreach (var csPanel in csPanels) {
            foreach (var sbUIClone in csPanel.sbUIClones) {
                sbUIClone.transform.SetParent(null);
                sbUIClone.SetActive(false);
                // Clones are detached and hidden at once but destroyed only after the delay, so a
                // fade coroutine still running on them gets time to end.
                Destroy(sbUIClone, MinTimePanelShow);
            }
            csPanel.sbUIClones = null;

            csPanel.panelUIClone.SetActive(false);
            Destroy(csPanel.panelUIClone, MinTimePanelShow);
        }
        csPanels.Clear();
    }

    Transform parentCanvasTransform;

    public void LoadCutScene(int level, NarrationManager narrationManager, AudioManager audioManager, Transform parentCanvas) {
        parentCanvasTransform = parentCanvas;
        var cutScene = GetCutScene(level);
        // Callers should check HasCutScene first; an unknown level throws.
        if (cutScene == null) { throw new System.NotImplementedException(string.Format("Not implemented level {0}", level)); }
        completed = false;
        panelTimer.Clear();
        panelTimer.AddState(DELAY_START, DELAY_START_Time); // delay in begin
        var narrations = narrationManager.GetConversation(cutScene.Code);
        int panelCount = 1;
        Sprite csPanelSprite = FindCSPanelSprite(cutScene.Code, panelCount);
        // Panels are found by consecutive numbers from 1, so a gap such as missing P2 ends the
        // cutscene at P1.
        while (csPanelSprite != null) {
            // panel UI Clone
            GameObject csPanelClone = Instantiate(csPanelPrefab);
            csPanelClone.transform.SetParent(parentCanvasTransform, false);
            // Keeps cutscene panels behind any other UI already under the canvas.
            csPanelClone.transform.SetAsFirstSibling(); // non cutscene panel will be drawn on top
            CSPanel newCSPanel = new CSPanel(csPanelClone, csPanelSprite);
            csPanels.Add(newCSPanel);
            string panelName = csPanelSprite.name;
            panelTimer.AddState(PANEL_REVEAL + panelName, PanelRevealTime, panelName);
            // Case-insensitive prefix on the sprite name assigns lines to a panel, e.g. "CS1_P1"
            // matches "cs1_p1_a".
            var PanelNarrations = narrations.Where(n => n.Code.StartsWith(panelName, true, System.Globalization.CultureInfo.InvariantCulture)).ToList();
            float readTimes = 0;
            foreach (var narration in PanelNarrations) {
                // Lines whose source is "DELAY" are pauses only and get no speech bubble.
                if (narration.Source == PREFIX_DELAY) {
                    panelTimer.AddState("DELAYNARRATE" + narration.Code, narration.ReadTime);
                }
                else {
                    // add sp panel
                    var sbPanelSprite = FindSBPanelSprite(narration);
                    GameObject sbUIClone = Instantiate(sbPanelPrefab);
                    sbUIClone.name = narration.Code;
                    newCSPanel.AddNarration(sbUIClone, sbPanelSprite, narration);
                    panelTimer.AddState(NARRATE + narration.Code, narration.ReadTime, narration.Code);
                }
                readTimes += narration.ReadTime;
            }
            // Pads each panel to at least 8 seconds: lines totalling 5 seconds add a 3 second
            // delay state.
            if (readTimes < MinTimePanelShow) {
                panelTimer.AddState(DELAY_PANEL + panelName, MinTimePanelShow - readTimes);
            }
            panelTimer.AddState(PANEL_HIDE + panelName, PanelHideTime);
            panelCount++;
            csPanelSprite = FindCSPanelSprite(cutScene.Code, panelCount);
        }
        panelTimer.AddState(DELAY_END, PanelRevealTime); // delay in end
        if (audioManager.MusicCanPlay()) {
            audioManager.PlayMusic(cutScene.SongName, cutScene.SongStartPosition, DELAY_START_Time, cutScene.SongPitch);
        }
    }

    // Prefix of panel need be in sprites of speech popup frame named SP_TL.gif, SP_TR.gif, SP_BL.gif, SP_BR.gif
    public Sprite FindCSPanelSprite(string cutScene, int panelNum) {
        string namePrefix = cutScene + "_P" + panelNum.ToString();
        // Try to find the specific panel sprite (e.g. CS1_P1.gif)
        foreach (var img in comicPanelImages) {
            if (img.name == namePrefix) {
                return img;
            }
        }
        return null;
    }

    public Sprite FindSBPanelSprite(Narration panelSpeechBubbleNarr) {
        string PosBot = "T";
        // Values above 0.5 pick bottom and left, so a bubble at PosBot 0.7, PosLeft 0.2 uses
        // "<Source>_BR".
        if (panelSpeechBubbleNarr.PosBot > 0.5) {
            PosBot = "B";
        }
        string PosRight = "R";
        if (panelSpeechBubbleNarr.PosLeft > 0.5) {
            PosRight = "L";
        }
        string sbNamePrefix = panelSpeechBubbleNarr.Source;
        string sbName = sbNamePrefix + "_" + PosBot + PosRight;
        foreach (var img in speechbubbleImages) {
            if (img.name == sbName) {
                return img;
            }
        }
        // Falls back to any sprite of this speaker, and may return null if none exists.
        return speechbubbleImages.Where(s => s.name.StartsWith(sbNamePrefix, true, System.Globalization.CultureInfo.InvariantCulture)).FirstOrDefault();
    }

    // Return true if cutscene is finished
    public bool Progress(float deltaTime) {
        StateTime outState;
        var result = panelTimer.Update(deltaTime, out outState);
        // A null state means the timer ran out of states, which marks the cutscene complete.
        if (outState == null) {
            completed = true;
        }
        else {
            // Checked first because DELAY_PANEL, DELAY_START and DELAYNARRATE all share this
            // prefix.
            if (result.StartsWith(PREFIX_DELAY)) {
                // Nothing to do
            }
            else if (result.StartsWith(PANEL_REVEAL)) {
                if (currentCutScenePanel == null || currentCutScenePanel.CSPanelName != outState.GetCode()) {
                    currentCutScenePanel = csPanels.Where(c => c.CSPanelName == outState.GetCode()).FirstOrDefault();
                }
                if (!currentCutScenePanel.panelUIClone.activeSelf) {
                    currentCutScenePanel.panelUIClone.SetActive(true);
                }
            }
            else if (result.StartsWith(PANEL_HIDE)) {
                if (currentCutScenePanel.panelUIClone.activeSelf) {
                    currentCutScenePanel.panelUIClone.SetActive(false);
                    foreach (var sbUIClone in currentCutScenePanel.sbUIClones) {
                        sbUIClone.SetActive(false);
                    }
                }
            }
            else if (result.StartsWith(NARRATE) && panelTimer.IsStateStarted()) {
                GameObject sbUIClone = currentCutScenePanel.sbUIClones.Where(s => s.name == outState.GetCode()).FirstOrDefault();
                sbUIClone.SetActive(true);
                var speechBubbleImage = sbUIClone.GetComponent<UnityEngine.UI.Image>();
                TextMeshProUGUI textBox = CSPanel.GetTextComponent(sbUIClone);
                // Rebuilds textInfo now so the character and vertex data read below exist.
                textBox.ForceMeshUpdate(); // Needed otherwise characters will cause NullReferenceException

                // only do fade in on higher quality setting
                if (QualitySettings.GetQualityLevel() > 1) {
                    HideVisibleCharacters(textBox);// hide text at the start
                    StartCoroutine(AnimateVertexColors(textBox));
                }
            }
        }

        return completed;
    }

    Texture2D RTImage(Camera camera, string screenName) {
        Rect rect = new Rect(0, 0, camera.scaledPixelWidth, camera.scaledPixelHeight);
        // Create a new Render Texture with the same dimensions as the texture that needs to be resized.
        var renderTexture = new RenderTexture(camera.scaledPixelWidth, camera.scaledPixelHeight, 24);

        // Create a new Texture2D with the same dimensions as the texture that needs to be resized.
        Texture2D photo = new Texture2D(camera.scaledPixelWidth, camera.scaledPixelHeight, TextureFormat.ARGB32, false);
        photo.name = screenName;
        photo.wrapMode = TextureWrapMode.Clamp;
        camera.targetTexture = renderTexture;
        camera.Render();
        RenderTexture.active = renderTexture;
        photo.ReadPixels(rect, 0, 0);
        photo.Apply();
        camera.targetTexture = null;

        // "Apply" means upload to the GPU. If you only need to read the texture on the CPU, pass true in the second parameter, and the texture will be removed from RAM.
        RenderTexture.active = null;
        Destroy(renderTexture);
        renderTexture = null;
        return photo;// return the copied Texture2D.
    }

    // Method to update the vertex alpha of the character
    // return assigned new alpha over 255, if return 255, character are shown
    static byte UpdateCharacterAlpha(int i, TMP_TextInfo textInfo, byte alphaDiff, bool replace) {
        // Get the index of the material / sub text object used by this character.
        int meshIndex = textInfo.characterInfo[i].materialReferenceIndex;

        // Get a reference to the vertex color
        Color32[] newVertexColors = textInfo.meshInfo[meshIndex].colors32;
        int vertexIndex = textInfo.characterInfo[i].vertexIndex;
        byte newAlpha = alphaDiff;
        if (!replace) {
            newAlpha = (byte)Mathf.Clamp(newVertexColors[vertexIndex + 0].a + alphaDiff, 0, 255);
        }
        // Set new alpha values.
        newVertexColors[vertexIndex + 0].a = newAlpha;
        newVertexColors[vertexIndex + 1].a = newAlpha;
        newVertexColors[vertexIndex + 2].a = newAlpha;
        newVertexColors[vertexIndex + 3].a = newAlpha;

        return newAlpha;
    }

    // special asset must be created for font to make this work. i.e. MillenniumFalconCarapaceSemi12 SDF (Material).mat
    // Implement AnimateVertexColors in the class with the TMP_Text Object
    // or Instantiate this coroutine on the TMP_Text Object.
    public static IEnumerator AnimateVertexColors(TextMeshProUGUI textComponent) {
        // Get a reference to the text object Text Info
        TMP_TextInfo textInfo = textComponent.textInfo;
        
        float fadeDelay = 0.015f; // delay between characters
        const int RolloverCharacterSpread = 8; // the number of characters to animate ahead of the current character.
        int currentCharacter = 0; // index to character to animate
        int startingCharacterRange = currentCharacter; // if there are characters that are already shown they need to be skipped
        bool isRangeMax = false;
        
        while (!isRangeMax) {
            int totalCharacterCount = textInfo.characterCount;
            // Fade in characters that have already been added to the characterInfo.
            byte fadeSteps = (byte)Mathf.Max(1, 255 / RolloverCharacterSpread);

            // Loops through each character up to the current
            for (int i = startingCharacterRange; i < currentCharacter + 1; i++) {
                if (textInfo.characterInfo[i].isVisible) {
                    // += alpha if its below 255, if visible
                    if (UpdateCharacterAlpha(i, textInfo, fadeSteps, false) == 255) {
                        // Characters that reach full alpha are skipped in later passes.
                        startingCharacterRange += 1;
                        // The loop ends only when every character up to the count is opaque; text
                        // with trailing invisible characters would not advance past them.
                        if (startingCharacterRange == totalCharacterCount) {
                            // Apply the xlean vertex modification
                            textComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
                            yield return new WaitForSeconds(0.2f);
                            currentCharacter = 0;
                            startingCharacterRange = 0;
                            isRangeMax = true;
                        }
                    }
                }
            }

            // The text object may be destroyed while the coroutine runs, for example after
            // ResetPanels.
            if (textComponent == null) {
                // seems the text component was destroyed
                isRangeMax = true;
                yield return null;
            }
            else {
                // Apply the xlean vertex modification
                textComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

                if (currentCharacter + 1 < totalCharacterCount) currentCharacter += 1;
                yield return new WaitForSeconds(fadeDelay);
            }
        }
    }

    public static void HideVisibleCharacters(TextMeshProUGUI textComponent) {
        // Get a reference to the text object Text Info
        TMP_TextInfo textInfo = textComponent.textInfo;
        // Only visible characters have vertices, so spaces are skipped.
        for (int i=0;i < textInfo.characterCount; i++) {
            if (textInfo.characterInfo[i].isVisible) {
                UpdateCharacterAlpha(i, textInfo, 0, true); // make visible character invisible
            }
        }
        textComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }
}
