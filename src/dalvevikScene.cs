using UnityEngine;

// The base of a scene's IMGUI script: the GUI scale, the scene's services, and the small wrappers its menus call.
public class dalvevikScene : MonoBehaviour
{
	public float xScale = 1f;
	public float yScale = 1f;
	public UIHelper dalvevikUIHelper;
	public dalvevikGlobalVariables dalvevikGlobal;
	public dalvevikNetworkController dalvevikNet;
	public dalvevikNetworkProperties dalvevikNetProp;
	public dalvevikGameService gs;
	public dalvevikJoystick joystick;
	public dalvevikOptions options;
	public dalvevikChat chat;

	protected void FindSceneObjects()
	{
		dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
		dalvevikUIHelper = UIHelper.GetSceneUIHelper();
		dalvevikNet = dalvevikNetworkController.GetSceneNetworkController();
		dalvevikNetProp = dalvevikNetworkProperties.GetSceneNetworkProperties();
		gs = dalvevikGameService.GetSceneGameService();
		joystick = dalvevikJoystick.GetSceneJoyStick();
		options = dalvevikOptions.GetSceneOptions();
		chat = dalvevikChat.GetSceneChat();
		GetScale();
	}

	// The scale can change in the options, so scenes read it again on each GUI pass.
	protected void GetScale()
	{
		dalvevikUIHelper.GetScale(out xScale, out yScale);
	}

	public void Logout()
	{
		gs.Logout();
	}

	public void PlayButtonPress()
	{
		dalvevikGlobal.PlayButtonPress();
	}

	public void PlayButtonSelect()
	{
		dalvevikGlobal.PlayButtonSelect();
	}

	public void FocusControl(string controlName)
	{
		GUI.FocusControl(controlName);
	}

	public string TextField(string value, GUIStyle style, float width, Rect containerRect, string controlName, bool password)
	{
		GUI.SetNextControlName(controlName);
		if (password) return GUILayout.PasswordField(value, '*', style, GUILayout.Width(width));
		return GUILayout.TextField(value, style, GUILayout.Width(width));
	}

	// A pad has no keyboard: A on the field's entry in the joystick list focuses it for the system's on-screen keyboard.
	public string ButtonTextField(string value, string controlName, string currentSelected, float width, bool password, Rect containerRect)
	{
		if (currentSelected == controlName && joystick.AButtonPressed()) FocusControl(controlName);
		return TextField(value, dalvevikUIHelper.largeTextField, width, containerRect, controlName, password);
	}
}

// A value that moves from one number to another between two times (seconds after the tween was made).
public class dalvevikTween
{
	float startTime = Time.time;

	public float Float(float fromTime, float toTime, float from, float to)
	{
		return Mathf.Lerp(from, to, Mathf.InverseLerp(fromTime, toTime, Time.time - startTime));
	}
}
