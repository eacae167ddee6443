/*
 * Exercises game code built on third-party libraries: spline following through Curvy, lead
 * targeting for missiles, tutorial input prompts through Rewired and TextMesh Pro, and planet
 * heights from FastNoise. The spline tests share MakeArcPath, which builds a quarter circle of
 * radius 12 and parks a SplineController at its start. Expected positions can then be worked out
 * with plain trigonometry through OnArc. Frames are driven by EngineHost.RunFrame, so coroutines
 * and controller movement advance only as far as the test steps them.
 */
using System.Collections.Generic;
using System.Reflection;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using Rewired;
using TMPro;
using UnityEngine;
using Xunit;

public class LibraryJobsTests
{
    /// <summary>
    /// The radius of the test arc, which is also passed to SetLeadingTarget as the orbit the
    /// missile follows.
    /// </summary>
    const float ArcRadius = 12f;

    // A quarter circle of radius 12 from +x to +y, built by StaticLogic.SetSpline, with a
    // controller placed at its start.
    static SplineController MakeArcPath(float speed)
    {
        // The engine is reset here, so each caller gets a scene holding only this spline and its
        // controller.
        EngineHost.Reset();
        var spline = new GameObject("Spline").AddComponent<CurvySpline>();
        var controller = new GameObject("Bomb").AddComponent<SplineController>();
        controller.Spline = spline;
        controller.Speed = speed;
        // SetSpline runs as a coroutine on the controller, so the two frames below are stepped to
        // let it build the arc before the controller is placed.
        controller.StartCoroutine(StaticLogic.SetSpline(new SplineParameters(spline,
            new Vector3(ArcRadius, 0f, 0f), new Vector3(0f, ArcRadius, 0f), ArcRadius, 0f)));
        EngineHost.RunFrame(0.02f);
        EngineHost.RunFrame(0.02f);
        // Position 0 is the start of the spline, so after Refresh the controller sits at (12, 0,
        // 0).
        controller.Position = 0f;
        controller.Refresh();
        return controller;
    }

    /// <summary>
    /// Gives the point on the arc at the given angle in radians from +x, in the z = 0 plane; an arc
    /// length s corresponds to the angle s / 12.
    /// </summary>
    static Vector3 OnArc(float angle)
    {
        return new Vector3(System.MathF.Cos(angle), System.MathF.Sin(angle), 0f) * ArcRadius;
    }

    [Fact]
    public void TrackableSplineFollowsTheArcAtItsSpeed()
    {
        var controller = MakeArcPath(5f);
        var tracked = new TrackableSpline(controller, controller.transform);
        // The quarter circle is pi / 2 * 12, about 18.85 long; the 1 percent band allows for the
        // spline only approximating a circle.
        float arcLength = Mathf.PI * 0.5f * ArcRadius;
        Assert.InRange(tracked.GetTotalDistance(), arcLength * 0.99f, arcLength * 1.01f);
        Assert.Equal(new Vector3(0f, ArcRadius, 0f), tracked.GetLastPoint());

        // Ten frames of 0.1 s at speed 5 move the controller 5 units along the arc.
        controller.Play();
        for (int i = 0; i < 10; i++)
        {
            EngineHost.RunFrame(0.1f);
        }

        // 5 units along the arc in 1 s, which is 5/12 rad from +x.
        Assert.True(tracked.IsTracking());
        Assert.InRange(tracked.GetTravelledDistance(), 4.99f, 5.01f);
        // Remaining time is the remaining length divided by speed: (18.85 - 5) / 5, about 2.77 s.
        Assert.InRange(tracked.GetRemainingTime(), (arcLength - 5f) / 5f - 0.05f, (arcLength - 5f) / 5f + 0.05f);
        Assert.True(Vector3.Distance(OnArc(5f / ArcRadius), tracked.Location()) < 0.1f);
        // The distance is counted from the controller's current place, so 2 more than the 5
        // travelled gives 7 along the arc.
        Assert.True(Vector3.Distance(OnArc(7f / ArcRadius), tracked.GetInterpolatedPositionByDistance(2f)) < 0.1f);
        // The arc point nearest to (20, 20) lies on the diagonal at 45 degrees, about (8.49, 8.49,
        // 0).
        Assert.True(Vector3.Distance(OnArc(Mathf.PI / 4f), tracked.GetNearestSplinePoint(new Vector3(20f, 20f, 0f))) < 0.1f);
    }

    [Fact]
    public void LeadingTargetAimsWhereMissileAndBombMeet()
    {
        var bomb = MakeArcPath(2f);
        var tracked = new TrackableSpline(bomb, bomb.transform);

        // A minimal silo, built like the city in the shield test: a force-field renderer and
        // ForceField on the root, with BaseFlat and IconGO children.
        var siloClone = new GameObject("Silo");
        siloClone.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("ForceField"));
        siloClone.AddComponent<ForceField>();
        var baseFlat = new GameObject("BaseFlat").AddComponent<MeshRenderer>();
        baseFlat.sharedMaterial = new Material(Shader.Find("Standard"));
        baseFlat.transform.SetParent(siloClone.transform);
        new GameObject("IconGO").AddComponent<SpriteRenderer>().transform.SetParent(siloClone.transform);
        var silo = new GroundTarget(Vector3.up, siloClone, 1, false, false, null);

        var leading = new GameObject("LeadingTarget").AddComponent<LeadingTarget>();
        leading.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        leading.Init(2f, 4f);
        leading.SetLeadingTarget(tracked, bomb.gameObject.GetInstanceID(), 0f, ArcRadius);
        // Progress is stepped twice with missile speed 6 before the lead point is checked.
        leading.Progress(0.02f, silo, 6f);
        leading.Progress(0.02f, silo, 6f);

        // The bomb (speed 2) covers angle a while the missile (speed 6) flies from the silo at
        // 90 degrees back along the orbit: a / 2 = (pi / 2 - a) / 6 meets at a = pi / 8.
        Assert.True(leading.HasLeadPointSet());
        Assert.False(leading.HasMissedBoat());
        // The meeting angle pi / 8 puts the point at about (11.09, 4.59, 0); the check allows 1
        // unit of error.
        Assert.True(Vector3.Distance(OnArc(Mathf.PI / 8f), leading.GetLeadPoint()) < 1f);

        // A bomb at speed 8 drifts 4 while the blast grows to 2, so it can't be met: the search
        // ends and the missile goes for the end of the bomb's path.
        bomb.Speed = 8f;
        // Setting the target again restarts the lead search, now with the faster bomb.
        leading.SetLeadingTarget(tracked, bomb.gameObject.GetInstanceID(), 0f, ArcRadius);
        // The search runs on a worker task with a 10 s limit. Wait returns false on timeout, so a
        // search that never ends fails the test instead of hanging it.
        Assert.True(System.Threading.Tasks.Task.Run(() =>
        {
            leading.Progress(0.02f, silo, 6f);
            leading.Progress(0.02f, silo, 6f);
        }).Wait(10000));
        Assert.True(leading.HasMissedBoat());
    }

    [Fact]
    public void TutorialManagerShowsTheMappedInputName()
    {
        EngineHost.Reset();
        // Declares Fire with the display name Fire Missile and two positive bindings: Space on the
        // keyboard and Left Mouse Button on the mouse.
        ReInput.DeclareAction("Fire", "Fire Missile", InputActionType.Button,
            ("Space", Pole.Positive, ControllerType.Keyboard), ("Left Mouse Button", Pole.Positive, ControllerType.Mouse));
        var gui = new GameObject("GUI").AddComponent<GUIManager>();
        var inputText = new GameObject("InputText").AddComponent<TextMeshProUGUI>();
        // TutorialText is private, so the text the prompt is written into is set through
        // reflection.
        typeof(GUIManager).GetField("TutorialText", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gui, inputText);
        var tutorial = new TutorialManager();
        tutorial.Load(new List<Narration> { new Narration { Code = "TUT1", Source = "Instructor", Text = "Press {Fire} to launch." } });

        // action is passed by ref for Update to write into; its value is not checked here.
        string action = string.Empty;
        var narrations = new NarrationManager();
        // The prompt is the action's name at alpha CC, then the bound element at full alpha, then
        // two rich-text line breaks.
        tutorial.Update(0.1f, narrations, gui, ReInput.players.GetPlayer(0), ref action);

        // The mouse binding wins over the keyboard one.
        Assert.Equal("<alpha=#CC>Fire Missile:<alpha=#FF> Left Mouse Button<BR><BR>", inputText.text);

        // A choice group's inputs are shown but not required: once the choice is made, the next
        // narration follows.
        tutorial.Load(new List<Narration> {
            new Narration { Code = "TUT2@ChoiceGroup_Pick", Source = "Instructor", Text = "Press {Fire} or Submit." },
            new Narration { Code = "TUT2_Submit", Source = "Instructor", Text = "" },
            new Narration { Code = "TUT3", Source = "Instructor", Text = "Next.", ReadTime = 3f } });
        tutorial.Update(0.1f, narrations, gui, ReInput.players.GetPlayer(0), ref action);
        // The choice name matches the suffix of the TUT2_Submit code. One more update then moves
        // on to TUT3.
        tutorial.MakeChoiceDecision("Submit", narrations);
        tutorial.Update(0.1f, narrations, gui, ReInput.players.GetPlayer(0), ref action);
        Assert.Equal("TUT3", tutorial.GetCurrentNarrationCode());
    }

    [Fact]
    public void PlanetHeightsAreCoherentAndMeetAtTheCubeEdges()
    {
        // Seed 42 is used for both noises, so the heights are the same on every run.
        var planet = new FastNoise(42);
        planet.SetNoiseType(FastNoise.NoiseType.SimplexFractal);
        planet.SetFractalOctaves(7);
        planet.SetFractalGain(0.6f);
        var mountain = new FastNoise(42);
        mountain.SetNoiseType(FastNoise.NoiseType.PerlinFractal);
        mountain.SetFrequency(0.05f);
        const int res = 64;

        // neighbourDifferences sums |h(x, y) - h(x - 1, y)| over the 64 * 63 horizontal neighbour
        // pairs, and its mean must stay below 0.05.
        float min = float.MaxValue, max = float.MinValue, neighbourDifferences = 0f;
        for (int x = 0; x < res; x++)
        {
            for (int y = 0; y < res; y++)
            {
                float h = PlanetGenerator.FindPlanetHeight(PlanetGenerator.side_front, res, x, y, planet, mountain);
                min = Mathf.Min(min, h);
                max = Mathf.Max(max, h);
                if (x > 0)
                {
                    neighbourDifferences += Mathf.Abs(h - PlanetGenerator.FindPlanetHeight(PlanetGenerator.side_front, res, x - 1, y, planet, mountain));
                }
            }
        }
        // Heights spread over the range, mountains above the 0.68 cut-off, with neighbours close.
        Assert.InRange(min, 0f, 0.5f);
        Assert.InRange(max, 0.7f, 1.32f);
        Assert.True(neighbourDifferences / (res * (res - 1)) < 0.05f);

        // The top face's first column is the left face's last: the same points, the same heights.
        for (int y = 0; y < res; y++)
        {
            // The left face at x = 63 and the top face at x = 0 must give the same height for each
            // y, compared exactly, so the faces join without a seam.
            Assert.Equal(PlanetGenerator.FindPlanetHeight(PlanetGenerator.side_left, res, res - 1, y, planet, mountain),
                PlanetGenerator.FindPlanetHeight(PlanetGenerator.side_top, res, 0, y, planet, mountain));
        }
    }
}
