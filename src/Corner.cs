/*
 * Holds two lists, vertex indices and face normals, each created empty with the object.
 */
using System.Collections.Generic;
using UnityEngine;

public class Corner
{
  public List<int> vertexIndices = new List<int>();
  public List<Vector3> faceNormals = new List<Vector3>();

  /// <summary>
	/// Public no-parameter constructor
	/// </summary>
	public Corner()
  {

  }
}
