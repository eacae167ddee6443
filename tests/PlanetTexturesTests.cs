/*
 * Runs PlanetGenerator end to end on small textures and checks, pixel by pixel, that the face
 * textures and loading-mesh colours match what its public height, water and snow helpers give. It
 * also checks that SimulationEntity's tile manager adds surface tiles as its target moves.
 * Generation is split in two: BeginGeneratingPlanet raises OnPlanetGenerated, whose handler here
 * calls ContinueGeneratingPlanet for the clouds, and OnFullPlanetGenerated marks the end. Frames
 * are stepped until that event fires. Private resolution fields are overwritten through reflection
 * after Initialise, so all six faces stay small enough to compare in full.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

using UnityEngine;
using Xunit;

public class PlanetTexturesTests
{
    /// <summary>
    /// Covers private instance and static members, for the fields set here and for the static
    /// CloneFastNoise.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    /// <summary>
    /// Spreads the colours evenly over 0..1: n colours get times i / (n - 1), so five colours sit
    /// at 0, 0.25, 0.5, 0.75 and 1. A single colour sits at 0, and alpha is one key of 1.
    /// </summary>
    static Gradient MakeGradient(params Color[] colors)
    {
        var colorKeys = new GradientColorKey[colors.Length];
        for (int i = 0; i < colors.Length; i++)
        {
            colorKeys[i] = new GradientColorKey { color = colors[i], time = colors.Length == 1 ? 0f : i / (colors.Length - 1f) };
        }
        var gradient = new Gradient();
        gradient.SetKeys(colorKeys, new[] { new GradientAlphaKey { alpha = 1f, time = 0f } });
        return gradient;
    }

    [Fact]
    public void GeneratedPlanetHasEveryTextureWithWaterAndSnowWhereTheRulesPutThem()
    {
        EngineHost.Reset();
        var generator = new GameObject("Planet").AddComponent<PlanetGenerator>();
        var noises = new Dictionary<string, FastNoiseUnity>();
        // One FastNoiseUnity per named noise, placed on the generator's GameObject and left at its
        // default settings.
        foreach (var noiseName in new[] { PlanetGenerator.name_Noise_Planet, PlanetGenerator.name_Noise_Mountain,
            PlanetGenerator.name_Noise_Cloud, PlanetGenerator.name_Noise_Cell })
        {
            noises[noiseName] = generator.gameObject.AddComponent<FastNoiseUnity>();
            noises[noiseName].noiseName = noiseName;
        }
        var water = new Color(0.1f, 0.2f, 0.8f);
        generator.PlanetType = PlanetType.EarthLike;
        // Crater coverage is zero, and the expected colours below include no craters.
        generator.CraterCoverage = 0f;
        // Five keys 0.25 apart: the water band ends at key 2, 0.5.
        generator.SurfaceColoringEarth = MakeGradient(Color.black, Color.blue, Color.yellow, Color.green, Color.gray);
        generator.SurfaceColoringDeepWater = MakeGradient(water);
        generator.SurfaceColoringPole = MakeGradient(Color.white);
        generator.HeightMapColoring = MakeGradient(Color.black, Color.white);
        generator.CloudColoring = MakeGradient(Color.white, Color.gray);
        generator.Initialise(7, PlanetGenerator.QualityIndexLow, false);
        const int res = 40, cells = 16;
        typeof(PlanetGenerator).GetField("_textureResolutionPlanet", Private).SetValue(generator, res);
        typeof(PlanetGenerator).GetField("_textureResolutionCloud", Private).SetValue(generator, 32);
        typeof(PlanetGenerator).GetField("_numCellsInPlanetRow", Private).SetValue(generator, cells);
        typeof(PlanetGenerator).GetField("_numCellsInCloudRow", Private).SetValue(generator, 16);
        var planetLayer = new GameObject("PlanetLayer").transform;
        var cloudLayer = new GameObject("CloudLayer").transform;

        // The static events are unsubscribed in finally, so a failing run leaves no handler
        // attached for later tests.
        bool isFull = false;
        PlanetGenerator.PlanetGeneratedAction onGenerated = () => generator.ContinueGeneratingPlanet(cloudLayer);
        PlanetGenerator.FullPlanetGeneratedAction onFull = () => isFull = true;
        PlanetGenerator.OnPlanetGenerated += onGenerated;
        PlanetGenerator.OnFullPlanetGenerated += onFull;
        try
        {
            generator.BeginGeneratingPlanet(planetLayer, null);
            var watch = Stopwatch.StartNew();
            // Frames are stepped until the full planet is reported, with a 60 s wall-clock limit
            // rather than a frame count; isFull is asserted afterwards.
            while (!isFull && watch.Elapsed.TotalSeconds < 60)
            {
                EngineHost.RunFrame(0.02f);
            }
        }
        finally
        {
            PlanetGenerator.OnPlanetGenerated -= onGenerated;
            PlanetGenerator.OnFullPlanetGenerated -= onFull;
        }
        Assert.True(isFull);

        // CloneFastNoise is private and static, so it is invoked through reflection to rebuild
        // FastNoise instances from the same components, giving the expected heights the
        // generator's own noise.
        var cloneNoise = typeof(PlanetGenerator).GetMethod("CloneFastNoise", Private);
        var planetNoise = (FastNoise)cloneNoise.Invoke(null, new object[] { noises[PlanetGenerator.name_Noise_Planet], null });
        var mountainNoise = (FastNoise)cloneNoise.Invoke(null, new object[] { noises[PlanetGenerator.name_Noise_Mountain], null });
        // The snow cap region for this resolution, used only on the top and bottom faces.
        Crater snowCap = PlanetGenerator.CreateSnowCapArea(res);
        int waterPixels = 0, snowPixels = 0;
        foreach (var side in new[] { PlanetGenerator.side_front, PlanetGenerator.side_top, PlanetGenerator.side_bottom,
            PlanetGenerator.side_left, PlanetGenerator.side_right, PlanetGenerator.side_back })
        {
            Assert.NotNull(cloudLayer.Find("Cloud_" + side).GetComponent<MeshRenderer>().material.mainTexture);
            var material = planetLayer.Find("Planet_" + side).GetComponent<MeshRenderer>().material;
            Assert.NotNull(material.GetTexture("_BumpMap"));
            Color[] albedo = ((Texture2D)material.mainTexture).GetPixels();
            bool isPole = side == PlanetGenerator.side_top || side == PlanetGenerator.side_bottom;
            // The loading mesh's vertices lie res / cells = 2.5 texture pixels apart, so its snow
            // matches the texture's.
            Color32[] meshColours = planetLayer.Find("Planet_" + side).GetComponent<MeshFilter>().sharedMesh.colors32;
            // i walks the 17 * 17 = 289 vertices in x-major order, which the test takes as the
            // mesh's colour order; vertex (x, y) maps to pixel (x * 2.5, y * 2.5).
            for (int x = 0, i = 0; x <= cells; x++)
            {
                for (int y = 0; y <= cells; y++, i++)
                {
                    float height = PlanetGenerator.CalculateHeightAtUnitCoord(PlanetGenerator.Determine3DUnitPosition(side, cells, x, y),
                        planetNoise, mountainNoise);
                    // Mesh colours use the plain surface gradient with no water band, with snow
                    // only on the poles, and are compared exactly.
                    var expected = new Color32[] { generator.SurfaceColoringEarth.Evaluate(height) };
                    if (isPole)
                    {
                        PlanetGenerator.SetColorIfIsSnow(expected, 0, snowCap, height, new Vector2(x, y) * (res / (float)cells), 0.5f,
                            generator.SurfaceColoringPole);
                    }
                    Assert.Equal(expected[0], meshColours[i]);
                }
            }
            for (int y = 0; y < res; y++)
            {
                for (int x = 0; x < res; x++)
                {
                    float height = PlanetGenerator.FindPlanetHeight(side, res, x, y, planetNoise, mountainNoise);
                    // A height in the water band up to 0.5 counts as water and takes the
                    // deep-water gradient's single colour instead of the surface gradient.
                    bool isWater = PlanetGenerator.SetHeightIfIsWater(ref height, 0f, 0.5f);
                    var expected = new Color32[] { isWater ? water : generator.SurfaceColoringEarth.Evaluate(height) };
                    bool isSnow = isPole && PlanetGenerator.SetColorIfIsSnow(expected, 0, snowCap, height, new Vector2(x, y), 0.5f,
                        generator.SurfaceColoringPole);
                    // Water covered by snow counts only as snow, so waterPixels counts water that
                    // stays visible.
                    waterPixels += isWater && !isSnow ? 1 : 0;
                    snowPixels += isSnow ? 1 : 0;
                    // Texture pixels are read row by row: row y, column x.
                    Color actual = albedo[y * res + x];
                    Color wanted = expected[0];
                    // Texture pixels are compared by their summed RGB difference, which must stay
                    // under 0.03.
                    Assert.True(Mathf.Abs(actual.r - wanted.r) + Mathf.Abs(actual.g - wanted.g) + Mathf.Abs(actual.b - wanted.b) < 0.03f,
                        $"{side} ({x}, {y}): {actual} instead of {wanted}");
                }
            }
        }
        // Both water and snow must appear somewhere, so the water and snow rules above are each
        // exercised at least once.
        Assert.True(waterPixels > 0 && snowPixels > 0);
    }

    [Fact]
    public void SimulationEntityFollowingATargetAddsTilesForNewCellsAndKeepsTheOldOnes()
    {
        EngineHost.Reset();
        var target = new GameObject("Target").transform;
        var entityObject = new GameObject("Entity");
        // The object stays inactive while its noise and target are assigned, then is activated, so
        // the entity starts with both already set.
        entityObject.SetActive(false);
        var entity = entityObject.AddComponent<SimulationEntity>();
        entity.fastNoiseUnity = entityObject.AddComponent<FastNoiseUnity>();
        entity.trackingTarget = target;
        entityObject.SetActive(true);
        EngineHost.RunFrame(0.02f);

        // tileManager is private, so it is read through reflection.
        var manager = (SurfaceTileManager)typeof(SimulationEntity).GetField("tileManager", Private).GetValue(entity);
        // The first frame fills a 3 by 3 block of cells around the target at the origin.
        Assert.Equal(9, manager.Tiles.Count);
        var firstTiles = new List<SurfaceTile>(manager.Tiles.Values);

        // Tiles are 200 wide: x 450 is cell 2, so cells 1..3 by -1..1, six of them new.
        target.position = new Vector3(450f, 0f, 0f);
        EngineHost.RunFrame(0.02f);

        // 9 + 6 = 15: the old tiles at x = -1 and 0 are kept even though they lie outside the new
        // block.
        Assert.Equal(15, manager.Tiles.Count);
        // Each old tile is still the same object, looked up by its grid coordinate.
        Assert.All(firstTiles, tile => Assert.Same(tile, manager.Tiles[tile.GridCoordinate.Value]));
        Mesh mesh = manager.Tiles[new Vector2(3f, 1f)].RenderMesh;
        Assert.Equal(101 * 101, mesh.vertexCount);
        Vector3 corner = mesh.vertices[0];
        // Cell (3, 1) starts at x = 3 * 200 = 600 and z = 1 * 200 = 200, where its first vertex
        // lies.
        Assert.Equal(new Vector2(600f, 200f), new Vector2(corner.x, corner.z));
        // The vertex height is the entity's noise at (x, 0, z) times 10, compared to 4 decimal
        // places.
        Assert.Equal(entity.fastNoiseUnity.fastNoise.GetNoise(600f, 0f, 200f) * 10f, corner.y, 4);
    }
}
