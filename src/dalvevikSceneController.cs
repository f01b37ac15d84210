using UnityEngine;

/// <summary>
/// The object that hosts the scene's services (game service, actions, audio, network, HUD, joystick, chat, options).
/// It comes from its prefab when the scene has none, with _Assets (the music) made just before it from its own prefab
/// (its audio starts the theme as it wakes); both are kept when a level loads, as the global variables are.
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
		if (go == null)
		{
			Instantiate(Resources.Load(dalvevikGlobalVariables.resourceAssets)).name = "_Assets";
			go = (GameObject)Instantiate(Resources.Load(dalvevikGlobalVariables.resourceSceneController));
		}
		return go;
	}

	public static dalvevikSceneController GetSceneController()
	{
		return GetSceneControllerGameObject().GetComponent<dalvevikSceneController>();
	}
}
