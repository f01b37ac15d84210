/*
 * Turns the mesh inside out at startup: each triangle's winding is reversed, U is mirrored and
 * normals are negated, so faces point inward.
 */
using UnityEngine;

public class dalvevikInvertMesh : MonoBehaviour {

	// Use this for initialization
	void Start ()
	{
		MeshFilter filter  = transform.GetComponent(typeof(MeshFilter)) as MeshFilter;
        // Reading filter.mesh gives this object its own mesh instance, and the array getters
        // return copies, so each edited array must be assigned back.
        Mesh mesh = filter.mesh;
		
		int[] triangles = mesh.triangles;
		for (int i = 0; i < triangles.Length/3; ++i)
		{
		  // Swapping first and third indices turns (0,1,2) into (2,1,0); the next loop turns U
		  // 0.25 into 0.75.
		  int temp = triangles[i * 3 + 0];
		  triangles[i * 3 + 0] = triangles[i * 3 + 2];
		  triangles[i * 3 + 2] = temp;
		}
		Vector2[] uvs = mesh.uv;
		for (int i = 0; i < uvs.Length; ++i)
		  uvs[i] = new Vector2(1 - uvs[i].x, uvs[i].y);
 
		Vector3[] normals = mesh.normals;
		for (int i = 0; i < normals.Length; ++i)
		  normals[i] = -normals[i];
		
		mesh.uv = uvs;
		mesh.triangles = triangles;
		mesh.normals = normals;
	}
}
