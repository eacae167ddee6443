/*
 * Creates a scene GameObject with a mesh filter and a gray, non-shadow-casting Diffuse renderer,
 * then lets callers swap its mesh through RenderMesh and label it by its optional grid coordinate.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class SurfaceTile
{
	/// <summary>
	/// Shared by all tiles and incremented per construction, so object names run from "# 1" upward.
	/// </summary>
	static int tileCounter = 1;
	const string ShaderName = "Custom/vertexShader";

	public Vector2? GridCoordinate;

	GameObject plane;
	MeshFilter meshFilter;
	MeshRenderer renderer;

	public SurfaceTile()
    {
		plane = new GameObject("Tile GameObject # " + tileCounter++);
		meshFilter = (MeshFilter) plane.AddComponent(typeof(MeshFilter));
		renderer = (MeshRenderer) plane.AddComponent(typeof(MeshRenderer));

		renderer.material = new Material(Shader.Find("Diffuse"));
		renderer.material.color = Color.gray;
		renderer.shadowCastingMode = ShadowCastingMode.Off;
	}

	public Mesh RenderMesh
	{
		get { return meshFilter.sharedMesh; }
		set
		{
			meshFilter.sharedMesh = value;
		}
	}

	public string Name()
    {
		if (GridCoordinate != null)
		{
			return string.Format("Tile {0}", GridCoordinate);
		}

		return "Unset Tile";
	}
}
