// The player's typed commands: what a user does at the screen (click, set, keys) and sees on it
// (show), with frames run as the game needs them. Tests call Commands.Execute with the same lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Commands
{
    public const string Help =
        "Commands: show | click NAME | set NAME VALUE | press ACTION | hold ACTION [VALUE] | release ACTION"
        + " | wait SECONDS | until TEXT [SECONDS] | quit   (NAME#2 picks the second of that name; ACTION may be a key)";

    const float UntilDefaultSeconds = 60f;

    static bool quitTyped;

    /// <summary>
    /// True once "quit" was typed or the game called Application.Quit (Boot clears it).
    /// </summary>
    public static bool Quit
    {
        get { return quitTyped || EngineHost.QuitRequested; }
        internal set { quitTyped = value; }
    }

    /// <summary>
    /// Runs one command line and returns what it prints (empty when all went well silently).
    /// click, set, press, hold and release are followed by one frame, as the engine handles the
    /// input within a frame; wait and until run frames of Boot.FrameTime, wait as fast as it can,
    /// until 30 a second, following the clock, as the planet's textures are made on threads in
    /// real time while the loading screen waits.
    /// </summary>
    public static string Execute(string line)
    {
        // Splitting at most once keeps everything after the first word as one argument, so "set
        // InputIntel two words" hands "InputIntel two words" to Set; the argument is trimmed
        // below, so extra spaces before it do no harm.
        string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        // A blank or all-space line runs nothing and prints nothing.
        if (parts.Length == 0)
        {
            return string.Empty;
        }
        string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        try
        {
            // Only the command word is lowercased here; arguments keep their case, and the name
            // lookups further down compare ignoring case anyway.
            switch (parts[0].ToLowerInvariant())
            {
                case "show": return Show();
                case "click": return Click(arg);
                case "set": return Set(arg);
                case "press": return Input(arg, "press");
                case "hold": return Input(arg, "hold");
                case "release": return Input(arg, "release");
                case "wait": return Wait(arg);
                case "until": return Until(arg);
                case "quit":
                case "exit":
                    // Only the flag is set, with no frame run; the caller reads Quit to stop
                    // feeding lines.
                    quitTyped = true;
                    return string.Empty;
                case "help": return Help + "\n";
                // An unknown word prints the help after the complaint, so the user sees what is
                // accepted.
                default: return "Unknown command \"" + parts[0] + "\". " + Help + "\n";
            }
        }
        catch (Exception e)
        {
            // Any exception from a command or from the frames it runs becomes printed text with
            // its stack, so one failing line does not end the run of commands.
            return "Error: " + e + "\n";
        }
    }

    // ---- actions ----

    static string Click(string name)
    {
        // Object names are tried first and the button's visible label second, so "NewGameButton"
        // and "New Game" reach the same button.
        Button button = Find<Button>(name, b => Label(b.gameObject), out string problem);
        if (button == null)
        {
            return problem;
        }
        // A disabled button is reported, not clicked, as a user could not click it either.
        if (!button.IsInteractable())
        {
            return name + " is not interactable.\n";
        }
        // Selecting first makes it the EventSystem's current selection, which show marks as
        // (selected), before its handlers run.
        button.Select();
        button.onClick.Invoke();
        // One frame lets what the handlers started (panels switched, state changed) take effect
        // before the next command or show reads the screen.
        Boot.RunFrame();
        return string.Empty;
    }

    static string Set(string arg)
    {
        // Only the first space splits name from value, so an input field's text may hold spaces.
        string[] parts = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            return "Usage: set NAME VALUE\n";
        }
        string name = parts[0], value = parts.Length > 1 ? parts[1] : string.Empty;
        // No label lookup is passed, so a control is found by its object name only; accept keeps
        // just the four kinds handled below, so a Button of the same name is never picked.
        Selectable control = Find<Selectable>(name, null, out string problem, s => s is Slider || s is Toggle || s is TMP_Dropdown || s is TMP_InputField);
        if (control == null)
        {
            return problem;
        }
        if (!control.IsInteractable())
        {
            return name + " is not interactable.\n";
        }
        if (control is Slider slider)
        {
            // Invariant culture makes "0.5" parse the same on any machine locale.
            if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
            {
                return "\"" + value + "\" is not a number.\n";
            }
            // The Slider clamps the number to its range, rounds it when set to whole numbers, and
            // raises its change event as a drag would.
            slider.value = number;
        }
        else if (control is Toggle toggle)
        {
            string v = value.ToLowerInvariant();
            if (v != "on" && v != "off" && v != "true" && v != "false" && v != "1" && v != "0")
            {
                return "A toggle is set on or off.\n";
            }
            // "on", "true" and "1" switch it on; "off", "false" and "0" switch it off.
            toggle.isOn = v == "on" || v == "true" || v == "1";
        }
        else if (control is TMP_Dropdown dropdown)
        {
            // Option text is matched first, ignoring case; only when no option has that text is
            // the value read as an index, so "2" picks the third option unless an option is itself
            // called "2".
            int index = dropdown.options.FindIndex(o => string.Equals(o.text, value, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && (!int.TryParse(value, out index) || index < 0 || index >= dropdown.options.Count))
            {
                // Each option is listed as "index text", so the user can retry with either form.
                return "\"" + value + "\" is not an option of " + name + ": " + string.Join(", ", dropdown.options.Select((o, i) => i + " " + o.text)) + "\n";
            }
            dropdown.value = index;
        }
        else
        {
            ((TMP_InputField)control).text = value;
        }
        // The control is selected after the change, as it would be after a user touched it.
        control.Select();
        Boot.RunFrame();
        return string.Empty;
    }

    /// <summary>
    /// press/hold/release an action by its name, or by a key or mouse element mapped to it (a
    /// negative axis key gives -1). hold takes an optional value at the end.
    /// </summary>
    static string Input(string arg, string how)
    {
        // Strength starts at 1; only hold can change it.
        float value = 1f;
        string name = arg;
        int space = arg.LastIndexOf(' ');
        // A trailing number counts as the strength only for hold and only when it parses: "hold
        // Fire 0.5" holds Fire at 0.5, while "hold Move Left" keeps "Move Left" as the name.
        if (how == "hold" && space > 0 && float.TryParse(arg.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float given))
        {
            value = given;
            name = arg.Substring(0, space);
        }
        // The known actions are those named by some entry of PreloadScene.Keys, each listed once.
        IEnumerable<string> actions = PreloadScene.Keys.Values.Select(k => k.action).Distinct();
        // Action names are tried before key names, so a key spelled like an action is taken as
        // that action.
        string action = actions.FirstOrDefault(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
        string element = null;
        if (action == null && PreloadScene.Keys.TryGetValue(name, out var key))
        {
            action = key.action;
            // The key's own value carries its sign: "hold" with 0.5 on a key whose value is -1
            // holds the action at -0.5.
            value *= key.value;
            // The key's name goes along as the element; it stays null when an action was named
            // directly.
            element = name;
        }
        if (action == null)
        {
            return "No action or key \"" + name + "\". Actions: " + string.Join(", ", actions)
                + "; keys: " + string.Join(", ", PreloadScene.Keys.Keys) + "\n";
        }
        if (how == "press")
        {
            ReInput.Press(action, element);
        }
        else if (how == "hold")
        {
            ReInput.Hold(action, value, element);
        }
        else
        {
            // Release takes only the action, so releasing by a key name releases its whole action.
            ReInput.Release(action);
        }
        Boot.RunFrame();
        return string.Empty;
    }

    static string Wait(string arg)
    {
        // Unparsable or negative seconds are refused; 0 is allowed and runs no frame.
        if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0)
        {
            return "Usage: wait SECONDS\n";
        }
        // Seconds become whole frames by rounding: with a FrameTime of 0.02, "wait 0.5" runs 25
        // frames.
        int frames = (int)Math.Round(seconds / Boot.FrameTime);
        // A quit during the wait, typed or from the game, ends it early.
        for (int i = 0; i < frames && !Quit; i++)
        {
            Boot.RunFrame();
        }
        return string.Empty;
    }

    static string Until(string arg)
    {
        float seconds = UntilDefaultSeconds;
        string text = arg;
        int space = arg.LastIndexOf(' ');
        // The last word is taken as the limit whenever it parses, so "until Level 3" waits 3
        // seconds for "Level"; text ending in a number needs a limit after it, as in "until Level
        // 3 60".
        if (space > 0 && float.TryParse(arg.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float given))
        {
            seconds = given;
            text = arg.Substring(0, space);
        }
        if (text.Length == 0)
        {
            return "Usage: until TEXT [SECONDS]\n";
        }
        float elapsed = 0f;
        // The text is checked before each frame, so text already on screen returns at once without
        // running a frame.
        while (!Shows(text))
        {
            // elapsed sums the seconds each frame reports; a limit of 0 fails on the first check
            // when the text is absent.
            if (elapsed >= seconds || Quit)
            {
                return string.Format(CultureInfo.InvariantCulture, "Timed out: \"{0}\" not shown after {1:0.#} s.\n", text, elapsed);
            }
            elapsed += Boot.RunFrameFollowingClock(true);
        }
        return string.Empty;
    }

    /// <summary>
    /// Whether an active text (or button label) on the screen contains text, ignoring case and
    /// rich text tags.
    /// </summary>
    static bool Shows(string text)
    {
        // Every active object that carries a TMP_Text itself is checked, so a button's label
        // counts through its child text object; tags are stripped first, so "<b>Ready</b>" matches
        // "ready".
        return Active().Any(go => go.GetComponent<TMP_Text>() is TMP_Text tm
            && Plain(tm.text).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
    }

    // ---- show ----

    static string Show()
    {
        StringBuilder sb = new StringBuilder();
        GameManager gm = PreloadScene.GameManager;
        // Nothing can be listed before the GameManager and its state manager exist.
        if (gm == null || gm.GameStateManager == null)
        {
            return "The game is not loaded.\n";
        }
        sb.AppendLine("state: " + gm.GameStateManager.GameState);
        // A canvas's direct children are its panels; each one active itself is printed under a
        // bracketed heading, then walked by ShowObject.
        foreach (Canvas canvas in PreloadScene.Root.GetComponentsInChildren<Canvas>())
        {
            foreach (Transform panel in canvas.transform)
            {
                if (panel.gameObject.activeSelf)
                {
                    sb.AppendLine("[" + panel.name + "]");
                    ShowObject(sb, panel.gameObject);
                }
            }
        }
        // The scene listing is added only while playing.
        if (gm.GameStateManager.GameState == Game_State.Playing)
        {
            ShowScene(sb, gm);
        }
        return sb.ToString();
    }

    /// <summary>
    /// The 3D view in words: each ship with its HUD button colour (as GUIManager.UpdateHUDPanel
    /// colours it), each projectile in flight (a shot is a ship's defence shot at a missile) and
    /// each ground target. Distances are from the planet's centre.
    /// </summary>
    static void ShowScene(StringBuilder sb, GameManager gm)
    {
        sb.AppendLine("[scene]");
        foreach (Ship ship in gm.Ships)
        {
            // Destroyed and asteroid replace the colour; a resupplying ship is shown grey whatever
            // its shield colour.
            string look = ship.IsDestroyed ? "destroyed" : ship.IsAsteroid ? "asteroid"
                : ColourName(ship.ReSupplying ? Color.gray : ship.ShieldUpColour());
            string flags = (ship.ReSupplying ? " resupplying" : string.Empty) + (ship.Kamikazee ? " kamikaze" : string.Empty)
                + (ship.Fight ? " fight" : string.Empty) + (ship.FireWarning ? " firewarning" : string.Empty)
                + (ship.EngagedProjID != null ? " engaged " + ship.EngagedProjID : string.Empty)
                + (ship.IsEncroachingShip ? " encroaching" : string.Empty) + (ship.Hacked ? " hacked" : string.Empty);
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  ship {0} {1} ammo {2} dist {3:0.0}{4}",
                ship.ID(), look, ship.Ammo, ship.Trackable.Location().magnitude, flags));
        }
        // Destroyed projectiles are left out.
        foreach (Projectile proj in gm.Projectiles.Where(p => !p.IsDestroyed))
        {
            // The target is a ship when there is one, else a ground target, else "point".
            string target = proj.ShipTarget != null ? "ship " + proj.ShipTarget.ID()
                : proj.GroundTarget != null ? TargetName(proj.GroundTarget) : "point";
            // Every projectile is scanned for missiles this one is dodging, and their IDs are
            // joined with commas.
            string dodging = string.Join(",", gm.Projectiles.Where(m => m.IsMissile && proj.IsDodging(m.ID())).Select(m => m.ID()));
            string flags = (dodging.Length > 0 ? " dodging " + dodging : string.Empty) + (proj.HasDodged() ? " dodged" : string.Empty)
                + (proj.Diverted ? " diverted" : string.Empty) + (proj.FromHacked ? " fromhacked" : string.Empty);
            // A missile is named so; any other projectile is a bomb when it has a ship or ground
            // target and a shot when it has neither.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0} {1} -> {2} dist {3:0.0}{4}",
                proj.IsMissile ? "missile" : proj.GroundTarget != null || proj.ShipTarget != null ? "bomb" : "shot", proj.ID(), target, proj.Trackable.Location().magnitude, flags));
        }
        foreach (GroundTarget gt in gm.GroundTargets)
        {
            // A destroyed target shows no shield count.
            sb.AppendLine("  " + TargetName(gt) + (gt.IsDestroyed ? " destroyed" : " shield " + gt.GetCurrentShieldLayers()));
        }
    }

    static string TargetName(GroundTarget gt)
    {
        // A target that is neither city nor tech is printed as a silo.
        return (gt.IsCity ? "city " : gt.IsTech ? "tech " : "silo ") + gt.ID();
    }

    static string ColourName(Color c)
    {
        // The first entry whose summed r, g and b differences come under 0.05 gives the name;
        // alpha is ignored, so grey at any transparency still reads "grey".
        var names = new (string name, Color colour)[] { ("grey", Color.gray), ("yellow", Color.yellow), ("red", Color.red),
            ("purple", GroundTarget.TechColor), ("white", Color.white) };
        foreach (var n in names)
        {
            if (Mathf.Abs(c.r - n.colour.r) + Mathf.Abs(c.g - n.colour.g) + Mathf.Abs(c.b - n.colour.b) < 0.05f)
            {
                return n.name;
            }
        }
        // An unmatched colour prints its parts, e.g. (1, 0.5, 0) gives "rgb 1 0.5 0".
        return string.Format(CultureInfo.InvariantCulture, "rgb {0:0.##} {1:0.##} {2:0.##}", c.r, c.g, c.b);
    }

    static void ShowObject(StringBuilder sb, GameObject go)
    {
        // When other controls share the name a #N is added, so the printed name can be typed back
        // into click or set.
        string name = "  " + UniqueName(go);
        Selectable control = go.GetComponent<Selectable>();
        if (control != null)
        {
            string state = control.IsInteractable() ? string.Empty : " (disabled)";
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == go)
            {
                state += " (selected)";
            }
            if (control is Button)
            {
                // A child called "Panel" holds the star images; stars are printed only while it is
                // active, counting its active children out of 3.
                Transform stars = go.transform.Find("Panel");
                string starText = stars != null && stars.gameObject.activeSelf
                    ? " stars " + stars.Cast<Transform>().Count(s => s.gameObject.activeSelf) + "/3" : string.Empty;
                // A HUD button has no label: it is known by the icon it sits on
                string label = Label(go);
                // With no label, the name of the parent the button sits on is printed instead.
                label = label.Length > 0 ? "\"" + label + "\"" : "(on " + go.transform.parent.name + ")";
                sb.AppendLine(name + " button " + label + starText + state);
            }
            else if (control is Slider slider)
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} slider = {1} ({2} to {3}){4}", name, slider.value, slider.minValue, slider.maxValue, state));
            }
            else if (control is Toggle toggle)
            {
                sb.AppendLine(name + " toggle = " + (toggle.isOn ? "on" : "off") + " \"" + Label(go) + "\"" + state);
            }
            else if (control is TMP_Dropdown dropdown)
            {
                // value is the selected index; the guard keeps an empty dropdown from being
                // indexed.
                string selected = dropdown.options.Count > 0 ? dropdown.options[dropdown.value].text : string.Empty;
                sb.AppendLine(name + " dropdown = " + dropdown.value + " \"" + selected + "\" (" + dropdown.options.Count + " options)" + state);
            }
            else if (control is TMP_InputField input)
            {
                sb.AppendLine(name + " input = \"" + input.text + "\"" + state);
            }
            // A control's own texts and images are part of it
            return;
        }
        TMP_Text tm = go.GetComponent<TMP_Text>();
        // Empty texts are left out.
        if (tm != null && tm.text.Length > 0)
        {
            // A text called just "Text" is named with what it belongs to
            string textName = go.name == "Text" ? "  " + go.transform.parent.name + "/Text" : name;
            sb.AppendLine(textName + ": " + Plain(tm.text).Replace("\n", "\n      "));
        }
        Image image = go.GetComponent<Image>();
        if (image != null)
        {
            string look = image.sprite != null ? " image " + image.sprite.name : string.Empty;
            // Only a pure black image reports its alpha, so a black overlay's fade level can be
            // read.
            if (image.color.r == 0f && image.color.g == 0f && image.color.b == 0f)
            {
                look += string.Format(CultureInfo.InvariantCulture, " black, alpha {0:0.##}", image.color.a);
            }
            // A partly filled image prints its fill: 0.25 gives "filled 25%".
            if (image.fillAmount < 1f)
            {
                look += string.Format(CultureInfo.InvariantCulture, " filled {0:0}%", image.fillAmount * 100f);
            }
            // An image with no sprite, no black and full fill is printed only when named Star...,
            // so empty star slots still show.
            if (look.Length > 0 || go.name.StartsWith("Star"))
            {
                sb.AppendLine(name + look);
            }
        }
        // Inactive children are skipped together with everything under them.
        foreach (Transform child in go.transform)
        {
            if (child.gameObject.activeSelf)
            {
                ShowObject(sb, child.gameObject);
            }
        }
    }

    // ---- finding things on the screen ----

    /// <summary>
    /// Every active object of the scene, in hierarchy order.
    /// </summary>
    static IEnumerable<GameObject> Active()
    {
        // Nothing is returned while the root is missing or inactive.
        if (PreloadScene.Root == null || !PreloadScene.Root.activeInHierarchy)
        {
            yield break;
        }
        Stack<Transform> stack = new Stack<Transform>();
        stack.Push(PreloadScene.Root.transform);
        while (stack.Count > 0)
        {
            Transform t = stack.Pop();
            yield return t.gameObject;
            // Children are pushed last to first so the first child pops first, giving depth-first
            // order, parent before children, as in the hierarchy.
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                if (t.GetChild(i).gameObject.activeSelf)
                {
                    stack.Push(t.GetChild(i));
                }
            }
        }
    }

    /// <summary>
    /// The active component T on the object called name ("name#2" for the second one of that
    /// name); failing that, on the object whose label (see labelOf) is name.
    /// </summary>
    static T Find<T>(string name, Func<T, string> labelOf, out string problem, Func<T, bool> accept = null) where T : Component
    {
        int index = 1;
        int hash = name.LastIndexOf('#');
        // A '#' at the start is not an index mark, and a non-number after '#' leaves the name
        // whole: "BackButton#2" asks for the second "BackButton".
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n))
        {
            index = n;
            name = name.Substring(0, hash);
        }
        // The accept filter runs before any name matching, so rejected kinds never count towards
        // the #N index.
        List<T> all = Active().Select(go => go.GetComponent<T>()).Where(c => c != null && (accept == null || accept(c))).ToList();
        // Labels are tried only when no object name matches, so a name match is never shadowed by
        // another control's label.
        List<T> found = all.Where(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase)).ToList();
        if (found.Count == 0 && labelOf != null)
        {
            found = all.Where(c => string.Equals(labelOf(c), name, StringComparison.OrdinalIgnoreCase)).ToList();
        }
        // problem stays empty when the control was found.
        problem = found.Count >= index ? string.Empty : "Nothing called \"" + name + "\" is on the screen (try show).\n";
        return found.Count >= index ? found[index - 1] : null;
    }

    /// <summary>
    /// The name, with #N when other active objects have the same name.
    /// </summary>
    static string UniqueName(GameObject go)
    {
        // Only active objects with a Selectable are counted, in hierarchy order, so a plain text
        // of the same name does not shift the numbers.
        List<GameObject> same = Active().Where(o => o.name == go.name && o.GetComponent<Selectable>() != null).ToList();
        // A -1 index, when go itself is not among them, gives the bare name.
        int index = same.IndexOf(go);
        return same.Count > 1 && index >= 0 ? go.name + "#" + (index + 1) : go.name;
    }

    static string Label(GameObject go)
    {
        // The object's own text or the first one below it is the label; with none the label is
        // empty.
        TMP_Text tm = go.GetComponentInChildren<TMP_Text>();
        return tm == null ? string.Empty : Plain(tm.text);
    }

    /// <summary>
    /// The text as shown: line breaks for &lt;BR&gt;, other rich text tags dropped.
    /// </summary>
    static string Plain(string text)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < text.Length; i++)
        {
            // A '<' starts a tag only when a '>' follows with something between: "Line<BR>Two"
            // gives "Line\nTwo", "a<b>c" gives "ac", while "<>" and a lone "<" stay as text.
            int close = text[i] == '<' ? text.IndexOf('>', i + 1) : -1;
            if (close > i + 1)
            {
                if (text.Substring(i + 1, close - i - 1).ToLowerInvariant() == "br")
                {
                    sb.Append('\n');
                }
                i = close;
                continue;
            }
            sb.Append(text[i]);
        }
        return sb.ToString();
    }
}
