/*
 * Holds one location's display, scene, lighting, fog, camera and spawn settings as public fields.
 * It has no methods, so callers fill and read the fields directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class dalvevikLocation
{	
	public string title = string.Empty;
	/// <summary>
	/// Starts at -1; coords and roomPrefix start null, while the other strings start empty.
	/// </summary>
	public int sceneNumber = -1;
	public string coords;
	public string roomPrefix;
	/// <summary>
	/// Opaque mid grey; fog and camera colours default to opaque black, and the fog range to 0.
	/// </summary>
	public Color ambientLight = new Color(.4f,.4f,.4f,1f);
	public int universeSeed=0;
	public int asteroidSeed=0;
	public string startForTeamName = string.Empty;
	public int locationStatus = 0;
	public string race = string.Empty;
	public string locationType = string.Empty;
	public Color fogColor = new Color(0.0f,0.0f,0.0f,1f);
	public float fogStart = 0.0f;
	public float fogEnd = 0.0f;
	public Color cameraColor = new Color(0.0f,0.0f,0.0f,1f);
	public int forceSkyBox = 0;
	public string attachEffect = string.Empty;
	public string note = string.Empty;
	public string startupAction = string.Empty;
	public string planet = string.Empty;
	public string sun = string.Empty;
	public string customActionInfoText = string.Empty;
	public string customActionButtonText = string.Empty;
	public float spawnDistance = 0.0f;
	public bool useSpawnPoints = false;
	public bool respawn = false;
	/// <summary>
	/// Both lists stay null until assigned and hold untyped objects.
	/// </summary>
	public List<object> sceneObjects;
	public List<object> startupObjects;	
}
