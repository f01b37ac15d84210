using UnityEngine;

// The radar view: while display is on, the main camera draws no world (dalvevikCamera).
public class dalvevikRadarController : MonoBehaviour
{
	public bool display;

	public static dalvevikRadarController GetSceneRadar()
	{
		GameObject go = GameObject.Find("_radar");
		if (go == null)
		{
			go = (GameObject)Instantiate(Resources.Load(dalvevikGlobalVariables.resourceRadar));
			go.name = "_radar";
		}
		return go.GetComponent<dalvevikRadarController>();
	}
}
