using UnityEngine;

/// <summary>
/// The object that hosts the scene's services (game service, actions, audio, network, HUD, joystick, chat, options).
/// It comes from its prefab when the scene has none, and is kept when a level loads, as the global variables are.
/// </summary>
public class dalvevikSceneController : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	public static GameObject GetSceneControllerGameObject()
	{
		GameObject go = GameObject.Find("SceneController");
		if (go == null) go = GameObject.Find("SceneController(Clone)");
		if (go == null) go = (GameObject)Instantiate(Resources.Load(dalvevikGlobalVariables.resourceSceneController));
		return go;
	}

	public static dalvevikSceneController GetSceneController()
	{
		return GetSceneControllerGameObject().GetComponent<dalvevikSceneController>();
	}
}
