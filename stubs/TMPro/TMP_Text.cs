// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI: holds the text, and builds textInfo the
// way the text mesh is laid out (one entry per character, four vertices per visible one) so vertex
// colours can be read and changed; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Left = 0x201,
        Center = 0x202
    }

    public enum TMP_VertexDataUpdateFlags
    {
        None = 0,
        Vertices = 0x1,
        Uv0 = 0x2,
        Uv2 = 0x4,
        Uv4 = 0x8,
        Colors32 = 0x10,
        All = 0xFF
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { colors32 = new Color32[0] } };
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string m_Text = string.Empty;
        Color m_Color = Color.white;
        bool m_Dirty = true;
        TMP_TextInfo m_TextInfo = new TMP_TextInfo();

        public string text
        {
            get => m_Text;
            set { m_Text = value ?? string.Empty; m_Dirty = true; }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public override Color color
        {
            get => m_Color;
            set { m_Color = value; m_Dirty = true; }
        }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.Left;

        // Rebuilt when read after the text or colour changed, as the engine does before drawing.
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_Dirty)
                {
                    ForceMeshUpdate();
                }
                return m_TextInfo;
            }
        }

        // Rich text tags (<b>, <color=...>, ...) take no characters; <br> is a line break.
        // Whitespace is not visible and has no vertices; every other character has four, in the
        // text colour.
        public void ForceMeshUpdate()
        {
            var characters = new List<char>();
            for (int i = 0; i < m_Text.Length; i++)
            {
                int close = m_Text[i] == '<' ? m_Text.IndexOf('>', i + 1) : -1;
                if (close > i + 1 && !char.IsWhiteSpace(m_Text[i + 1]))
                {
                    if (m_Text.Substring(i + 1, close - i - 1).ToLowerInvariant() == "br")
                    {
                        characters.Add('\n');
                    }
                    i = close;
                    continue;
                }
                characters.Add(m_Text[i]);
            }

            var info = new TMP_TextInfo { characterCount = characters.Count };
            info.characterInfo = new TMP_CharacterInfo[Mathf.Max(8, characters.Count)];
            int visibleCount = 0;
            for (int i = 0; i < characters.Count; i++)
            {
                bool visible = !char.IsWhiteSpace(characters[i]) && !char.IsControl(characters[i]);
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = characters[i],
                    isVisible = visible,
                    materialReferenceIndex = 0,
                    vertexIndex = visibleCount * 4
                };
                if (visible)
                {
                    visibleCount++;
                }
            }
            var colors = new Color32[visibleCount * 4];
            Color32 vertexColor = m_Color;
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = vertexColor;
            }
            info.meshInfo[0].colors32 = colors;
            m_TextInfo = info;
            m_Dirty = false;
        }

        protected internal override Object CloneObject()
        {
            var copy = (TMP_Text)base.CloneObject();
            copy.m_TextInfo = new TMP_TextInfo();
            copy.m_Dirty = true;
            return copy;
        }

        // Hands the changed vertex data to the mesh; with nothing drawn it stays in textInfo.
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
