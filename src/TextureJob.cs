using System;
using System.Collections;
using System.Threading;

using UnityEngine;

/// <summary>
/// Builds the textures of one sphere side on a worker thread. PlanetGenerator hands out a free job,
/// prepares it with copies of the gradients and noises it needs, starts it and waits on WaitFor,
/// which sets the textures on the side on the main thread and frees the job again.
/// </summary>
public class TextureJob
{
    public enum TextureJobType
    {
        Planet,
        Cloud,
        Bump
    }

    public bool IsJobAssigned;

    // Shine of land on planets that have it; the rest of the land stays matt.
    const float LandShine = 0.12f;
    // Steepness of the normal map built from the height map.
    const float BumpStrength = 4f;
    // Cells of the grid the storm's swirl is worked out on, along each edge of a side.
    const int StormCells = 16;
    // The shift per unit of spin and of storm slope, in the units of a side's half width.
    const float SwirlStrength = 0.1f;

    TextureJobType jobType;
    SphereSide side;
    int resolution;
    Gradient coloring;
    Gradient waterSurface;
    Gradient poleColoring;
    Gradient heightMapColoring;
    FastNoise noise1;
    FastNoise noise2;
    float stormSpinStrength;
    float stormSize;
    Color[] heights;

    Thread thread;
    volatile bool isDone;
    volatile bool isCancelled;
    Color[] albedo;
    Color[] specular;
    Color[] heightMap;

    public void PrepareJobParams_Planet(SphereSide pSide, Gradient pColoring, Gradient pWaterSurface, Gradient pPoleColoring,
        Gradient pHeightMapColoring, int pResolution, FastNoise pNoise1, FastNoise pNoise2)
    {
        jobType = TextureJobType.Planet;
        side = pSide;
        coloring = pColoring;
        waterSurface = pWaterSurface;
        poleColoring = pPoleColoring;
        heightMapColoring = pHeightMapColoring;
        resolution = pResolution;
        noise1 = pNoise1;
        noise2 = pNoise2;
    }

    public void PrepareJobParams_Cloud(SphereSide pSide, Gradient pColoring, int pResolution, float pStormSpinStrength,
        float pStormSize, FastNoise pNoise)
    {
        jobType = TextureJobType.Cloud;
        side = pSide;
        coloring = pColoring;
        resolution = pResolution;
        stormSpinStrength = pStormSpinStrength;
        stormSize = pStormSize;
        noise1 = pNoise;
    }

    public void PrepareJobParams_Bump(SphereSide pSide, int pResolution)
    {
        jobType = TextureJobType.Bump;
        side = pSide;
        resolution = pResolution;
    }

    /// <summary>
    /// Starts the worker thread. The bump job reads the side's height map here, on the main thread.
    /// </summary>
    public void Start()
    {
        isDone = false;
        isCancelled = false;
        if (jobType == TextureJobType.Bump)
        {
            heights = side.HeightmapTex.GetPixels();
        }
        thread = new Thread(Run) { IsBackground = true };
        thread.Start();
    }

    void Run()
    {
        int count = resolution * resolution;
        albedo = new Color[count];
        switch (jobType)
        {
            case TextureJobType.Planet: ComputePlanet(); break;
            case TextureJobType.Cloud: ComputeCloud(); break;
            case TextureJobType.Bump: ComputeBump(); break;
        }
        isDone = true;
    }

    void ComputePlanet()
    {
        specular = new Color[albedo.Length];
        heightMap = new Color[albedo.Length];
        var colours = new Color32[albedo.Length];
        Crater snowCapArea = PlanetGenerator.CreateSnowCapArea(resolution);
        float landShine = side.increaseLandShine ? LandShine : 0f;

        // Pixel (x, y) lies where the mesh vertex (x, y) does, so index y * resolution + x.
        for (int y = 0; y < resolution && !isCancelled; y++)
        {
            for (int x = 0; x < resolution; x++)
            {
                int i = y * resolution + x;
                var planePos = new Vector2(x, y);
                float height = PlanetGenerator.FindPlanetHeight(side.Side, resolution, x, y, noise1, noise2);
                if (side.Cratercurve != null)
                {
                    height = PlanetGenerator.ApplyCraters(height, planePos, side.Craters, side.Cratercurve);
                }

                float depth = height;
                bool isWater = PlanetGenerator.SetHeightIfIsWater(ref height, side.waterColouringStart, side.waterColouringEnd);
                if (isWater && waterSurface != null)
                {
                    colours[i] = waterSurface.Evaluate((float)PlanetGenerator.rangeScale(depth, 0, 1,
                        side.waterColouringStart, side.waterColouringEnd));
                }
                else
                {
                    colours[i] = coloring.Evaluate(height);
                }
                PlanetGenerator.SetColorIfIsSnow(colours, i, snowCapArea, height, planePos, side.waterColouringEnd, poleColoring);

                // Specular setup: rgb is the reflected colour, alpha the smoothness.
                float shine = isWater ? side.waterReflectivness : landShine;
                specular[i] = new Color(shine, shine, shine, shine);
                heightMap[i] = heightMapColoring.Evaluate(height);
                albedo[i] = colours[i];
            }
        }
    }

    void ComputeCloud()
    {
        // Storms are swirls around the peaks and pits of a coarser copy of the noise (larger for a
        // larger storm size): the cloud noise is read shifted along the storm's contour lines, so
        // it winds round their centres, the stronger the spin the further. The storm is coarse, so
        // its shift is worked out on a grid of StormCells by StormCells cells over the side and
        // blended in between: four noise reads per grid point instead of per pixel, and a shift
        // that changes smoothly from pixel to pixel. Grid points on an edge lie where those of
        // the next side do, so the sides meet without a seam.
        float stormScale = 100f * Math.Max(0.01f, 1f - stormSize);
        var swirls = new Vector3[(StormCells + 1) * (StormCells + 1)];
        for (int j = 0, i = 0; j <= StormCells; j++)
        {
            for (int k = 0; k <= StormCells; k++, i++)
            {
                swirls[i] = StormSwirl(PlanetGenerator.Determine3DUnitPosition(side.Side, StormCells, k, j), stormScale);
            }
        }

        for (int y = 0; y < resolution && !isCancelled; y++)
        {
            float gridY = (float)y * StormCells / (resolution - 1);
            int j = Math.Min((int)gridY, StormCells - 1);
            float ty = gridY - j;
            for (int x = 0; x < resolution; x++)
            {
                float gridX = (float)x * StormCells / (resolution - 1);
                int k = Math.Min((int)gridX, StormCells - 1);
                float tx = gridX - k;
                int corner = j * (StormCells + 1) + k;
                Vector3 swirl = Vector3.Lerp(Vector3.Lerp(swirls[corner], swirls[corner + 1], tx),
                    Vector3.Lerp(swirls[corner + StormCells + 1], swirls[corner + StormCells + 2], tx), ty);

                Vector3 unit = PlanetGenerator.Determine3DUnitPosition(side.Side, resolution - 1, x, y);
                Vector3 pos = (unit + swirl) * 100f;
                float cloud = noise1.GetNoise(pos.x, pos.y, pos.z) * 0.5f + 0.5f;
                albedo[y * resolution + x] = coloring.Evaluate(cloud);
            }
        }
    }

    /// <summary>
    /// The shift at a grid point: along the storm's contour line there (across its slope, which
    /// is measured over one grid cell), scaled by the spin.
    /// </summary>
    Vector3 StormSwirl(Vector3 unit, float stormScale)
    {
        float step = 2f / StormCells;
        Vector3 p = unit * stormScale;
        float storm = noise1.GetNoise(p.x, p.y, p.z);
        var slope = new Vector3(noise1.GetNoise(p.x + step * stormScale, p.y, p.z) - storm,
            noise1.GetNoise(p.x, p.y + step * stormScale, p.z) - storm,
            noise1.GetNoise(p.x, p.y, p.z + step * stormScale) - storm) / step;
        return Vector3.Cross(unit.normalized, slope) * (stormSpinStrength * SwirlStrength);
    }

    void ComputeBump()
    {
        // Normals from the slopes of the height map's grey levels, packed into 0..1.
        for (int y = 0; y < resolution && !isCancelled; y++)
        {
            for (int x = 0; x < resolution; x++)
            {
                float dx = Grey(x + 1, y) - Grey(x - 1, y);
                float dy = Grey(x, y + 1) - Grey(x, y - 1);
                Vector3 normal = new Vector3(-dx * BumpStrength, -dy * BumpStrength, 1f).normalized;
                albedo[y * resolution + x] = new Color(normal.x * 0.5f + 0.5f, normal.y * 0.5f + 0.5f, normal.z * 0.5f + 0.5f, 1f);
            }
        }
    }

    float Grey(int x, int y)
    {
        Color c = heights[Math.Clamp(y, 0, resolution - 1) * resolution + Math.Clamp(x, 0, resolution - 1)];
        return (c.r + c.g + c.b) / 3f;
    }

    /// <summary>
    /// Waits for the worker, then builds the textures, sets them on the side and frees the job.
    /// </summary>
    public IEnumerator WaitFor()
    {
        while (!isDone)
        {
            yield return null;
        }
        if (isCancelled)
        {
            yield break;
        }
        thread = null;

        Texture2D albedoTex = CreateTexture(albedo);
        switch (jobType)
        {
            case TextureJobType.Planet:
                Texture2D heightTex = CreateTexture(heightMap);
                if (side.IsVirtualPlanet)
                {
                    // The glow follows the heights; the bump job reads them from HeightmapTex.
                    side.HeightmapTex = heightTex;
                    side.SetEmissionTexture(albedoTex, heightTex, PlanetGenerator.tutEmissColorStart);
                }
                else
                {
                    side.SetShaderTextures(albedoTex, CreateTexture(specular), heightTex);
                }
                break;
            case TextureJobType.Cloud:
                side.SetFadeTexture(albedoTex, 0f);
                break;
            case TextureJobType.Bump:
                side.AddNormalMap(albedoTex);
                break;
        }

        FreeJob();
    }

    Texture2D CreateTexture(Color[] pixels)
    {
        var texture = new Texture2D(resolution, resolution, TextureFormat.ARGB32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    void FreeJob()
    {
        side = null;
        coloring = waterSurface = poleColoring = heightMapColoring = null;
        noise1 = noise2 = null;
        heights = albedo = specular = heightMap = null;
        IsJobAssigned = false;
    }

    /// <summary>
    /// Stops a job still running; its WaitFor ends without setting anything.
    /// </summary>
    public void Destroy()
    {
        isCancelled = true;
        if (thread != null)
        {
            thread.Join();
            thread = null;
        }
        FreeJob();
    }
}
