using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Keeps surface tiles on the grid cells around a position. Cells are tileSize wide on the x/z
/// plane; a tile once made is kept.
/// </summary>
public class SurfaceTileManager
{
    // The cells around the position's own cell on each side, so 3 by 3 tiles.
    const int CellsAround = 1;
    // Noise runs about -1..1; this makes it the tile's height in world units.
    const float HeightScale = 10f;

    public Dictionary<Vector2, SurfaceTile> Tiles = new Dictionary<Vector2, SurfaceTile>();

    float tileSize;
    int cellsPerRow;
    FastNoise fastNoise;

    public SurfaceTileManager(float pTileSize, int pCellsPerRow, FastNoise pFastNoise)
    {
        tileSize = pTileSize;
        cellsPerRow = pCellsPerRow;
        fastNoise = pFastNoise;
    }

    public void CheckTilesAroundPosition(Vector3 position)
    {
        int cellX = (int)Math.Floor(position.x / tileSize);
        int cellZ = (int)Math.Floor(position.z / tileSize);
        for (int x = cellX - CellsAround; x <= cellX + CellsAround; x++)
        {
            for (int z = cellZ - CellsAround; z <= cellZ + CellsAround; z++)
            {
                var coordinate = new Vector2(x, z);
                if (!Tiles.ContainsKey(coordinate))
                {
                    var tile = new SurfaceTile();
                    tile.GridCoordinate = coordinate;
                    tile.RenderMesh = CreateTileMesh(x, z);
                    Tiles.Add(coordinate, tile);
                }
            }
        }
    }

    /// <summary>
    /// The tile's object stays at the origin, so the vertices are placed in world space.
    /// </summary>
    Mesh CreateTileMesh(int cellX, int cellZ)
    {
        int numInRowWithSeam = cellsPerRow + 1;
        float cellSize = tileSize / cellsPerRow;
        var vertices = new Vector3[numInRowWithSeam * numInRowWithSeam];
        var uvs = new Vector2[vertices.Length];
        for (int z = 0, i = 0; z < numInRowWithSeam; z++)
        {
            for (int x = 0; x < numInRowWithSeam; x++, i++)
            {
                float worldX = cellX * tileSize + x * cellSize;
                float worldZ = cellZ * tileSize + z * cellSize;
                vertices[i] = new Vector3(worldX, fastNoise.GetNoise(worldX, 0f, worldZ) * HeightScale, worldZ);
                uvs[i] = new Vector2((float)x / cellsPerRow, (float)z / cellsPerRow);
            }
        }

        var triangles = new int[6 * cellsPerRow * cellsPerRow];
        for (int z = 0, t = 0; z < cellsPerRow; z++)
        {
            for (int x = 0; x < cellsPerRow; x++, t += 6)
            {
                int corner = PlanetGenerator.Calc1DIndex(numInRowWithSeam, z, x);
                // Two triangles per cell, wound to face up.
                triangles[t] = corner;
                triangles[t + 1] = corner + numInRowWithSeam;
                triangles[t + 2] = corner + 1;
                triangles[t + 3] = corner + 1;
                triangles[t + 4] = corner + numInRowWithSeam;
                triangles[t + 5] = corner + numInRowWithSeam + 1;
            }
        }

        var mesh = new Mesh();
        if (vertices.Length >= 65535)
        {
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        }
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        return mesh;
    }
}
