using UnityEngine;

// thisVersion is this build; the component on the UI/Version prefab holds the latest version and the news.
public class dalvevikVersion : MonoBehaviour
{
	public static string thisVersion = "1.0";

	public string version = string.Empty;
	public string news = string.Empty;
	public string newslink = string.Empty;

	public static dalvevikVersion GetSceneVersion()
	{
		GameObject go = GameObject.Find("Version");
		if (go == null) go = GameObject.Find("Version(Clone)");
		if (go == null) go = (GameObject)Instantiate(Resources.Load(dalvevikGlobalVariables.resourceVersion));
		return go.GetComponent<dalvevikVersion>();
	}
}
