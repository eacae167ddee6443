/*
 * Manages one side's narration UI. It finds the child objects under a parent panel by names built
 * from the side string, caches the profile and text-box images and their starting alpha, and swaps
 * sprites. SetOpaque sets both images to full alpha, and repeated IncreaseTransparency calls then
 * step them back toward the cached alpha.
 */
using UnityEngine.UI;
using UnityEngine;

public class GUINarration
{
    public readonly GameObject GO_Character_Image;
    public readonly GameObject GO_Character_Profile;
    public readonly GameObject GO_Text_Box;
    public readonly GameObject GO_Text;
    public readonly Image Image_Profile;
    public readonly Image Image_Text_Box;
    public readonly string PanelSide;

    private float originalAlphaProfile;
    private float originalAlphaTextBox;

    public Coroutine CoRouteAnimateText;

    public GUINarration(GameObject parentPanel, string side)
    {
        PanelSide = side;
        // Each lookup needs a child with exactly this side-based name, or the .gameObject access
        // throws.
        GO_Character_Image = parentPanel.transform.Find($"NarrationUI_{side}_Image").gameObject;
        GO_Character_Profile = GO_Character_Image.transform.Find($"NarrationUI_{side}_Profile").gameObject;
        GO_Text_Box = parentPanel.transform.Find($"NarrationUI_{side}_Text_Box").gameObject;
        GO_Text = GO_Text_Box.transform.Find($"NarrationUI_{side}_Text").gameObject;
        Image_Profile = GO_Character_Profile.GetComponent<Image>();
        // The starting alpha sets the floor that IncreaseTransparency fades back toward.
        originalAlphaProfile = Image_Profile.color.a;
        Image_Text_Box = GO_Text_Box.GetComponent<Image>();
        originalAlphaTextBox = Image_Text_Box.color.a;
    }

    public void SetBoxHeight(Sprite box)
    {
        SetBoxHeight(Image_Text_Box, box);
    }

    public static void SetBoxHeight(Image image, Sprite box)
    {
        image.sprite = box;
        // Resizes the image to the sprite's own pixel size, so the sprite decides the box height.
        image.SetNativeSize();
    }

    public void SetOpaque()
    {
        // Color is a struct, so it is copied, changed and assigned back.
        var color = Image_Profile.color;
        color.a = 1;
        Image_Profile.color = color;

        color = Image_Text_Box.color;
        color.a = 1;
        Image_Text_Box.color = color;
    }

    public void IncreaseTransparency(float delta)
    {
        var color = Image_Profile.color;
        // With a starting alpha of 0.5 and a delta of 0.2, the alpha goes from 1 to 0.8, 0.6 and
        // 0.4, then stops changing.
        if (color.a > originalAlphaProfile)
        {
            color.a -= delta;
            Image_Profile.color = color;
        }

        color = Image_Text_Box.color;
        if (color.a > originalAlphaTextBox)
        {
            color.a -= delta;
            Image_Text_Box.color = color;
        }
    }
}
