/*
 * Draws one popup at a time in a box in the middle of the screen, picking options, then feedback,
 * then quick chat, then the controls help by which flags are set. Saved settings are read in Awake
 * before Start hands this component to UIHelper. Each toggle writes its key when it flips, and
 * Close on the options window flushes PlayerPrefs. QuitIt asks the global variables to quit and
 * ends the application a second later.
 */
using UnityEngine;
using System.Collections;

// The options window (sound, picture, helm, joystick), the feedback form, the quick chat and the controls help, each
// drawn while its flag is set. Settings are kept in PlayerPrefs. drawMap, drawScenarioHelp, drawMissions and drawDialog
// only tell UIHelper.Overlay that such a popup is open.
public class dalvevikOptions : MonoBehaviour
{
	public bool drawOptions;
	public bool drawControls;
	public bool drawQuickChat;
	public bool drawMap;
	public bool drawScenarioHelp;
	public bool drawMissions;
	public bool drawDialog;
	public bool drawFeedback;
	public bool drawThumbControls;
	// 1 normal, -1 inverted pitch
	public int helmYAxis = 1;
	public bool isQuiting;
	public dalvevikScrollBar missionListScrollBar = new dalvevikScrollBar();
	public string feedbackText = string.Empty;

	public static string[] quickChatList = { "Yes", "No", "Help!", "On my way", "Thanks" };
	public static string controlsText = "Arrows or W A S D: steer\nRoll and Thrust axes: roll and speed\nFire1 to Fire5: console buttons\nEnter: send chat";

	/// <summary>
	/// Looks the component up on the scene controller's object, which GetSceneControllerGameObject
	/// makes from its prefab when the scene has none; null comes back only if that call yields no
	/// object.
	/// </summary>
	public static dalvevikOptions GetSceneOptions()
	{
		GameObject go = dalvevikSceneController.GetSceneControllerGameObject();
		if (go == null) return null;
		return go.GetComponent<dalvevikOptions>();
	}

	void Awake()
	{
		helmYAxis = PlayerPrefs.GetInt("helmYAxis", 1);
		// With no saved value, thumb controls start on for mobile devices and off elsewhere; the
		// value is stored as 1 or 0.
		drawThumbControls = PlayerPrefs.GetInt("drawThumbControls", dalvevikGlobalVariables.IsMobileDevice() ? 1 : 0) == 1;
	}

	void Start()
	{
		UIHelper.GetSceneUIHelper().SetOptions(this);
	}

	public void QuitIt()
	{
		isQuiting = true;
		dalvevikGlobalVariables.GetSceneGlobalVariables().Quit();
		StartCoroutine(QuitLater());
	}

	// Gives the session's terminate request a moment to go out.
	IEnumerator QuitLater()
	{
		yield return new WaitForSeconds(1f);
		Application.Quit();
	}

	public void ShowFeedback()
	{
		// Cleared on every opening, so a cancelled or sent text never shows up again.
		feedbackText = string.Empty;
		drawFeedback = true;
	}

	void OnGUI()
	{
		// With no popup flag set nothing is drawn, not even the empty box.
		if (!drawOptions && !drawFeedback && !drawQuickChat && !drawControls) return;

		// A quarter in from the left and 15% down, half the width and 70% of the height; at 1920
		// by 1080 that is 480, 162, 960 by 756.
		GUILayout.BeginArea(new Rect(Screen.width * 0.25f, Screen.height * 0.15f, Screen.width * 0.5f, Screen.height * 0.7f));
		GUILayout.BeginVertical(GUI.skin.box);
		// Only the first set flag is drawn: with options and feedback both set, the feedback form
		// waits until the options window closes.
		if (drawOptions) DrawOptions();
		else if (drawFeedback) DrawFeedback();
		else if (drawQuickChat) DrawQuickChat();
		else {
			GUILayout.Label("Controls");
			GUILayout.Label(controlsText);
			if (GUILayout.Button("Close")) drawControls = false;
		}
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	void DrawOptions()
	{
		GUILayout.Label("Options");
		dalvevikAudioController audio = dalvevikAudioController.GetSceneAudioController();
		GUILayout.Label("Music volume");
		GUI.SetNextControlName("musicVolume");
		float v = GUILayout.HorizontalSlider(audio.GetMusicVolume(), 0f, 1f);
		// The setter runs only when the slider moved, not on each GUI pass; the range is 0 to 1.
		if (v != audio.GetMusicVolume()) audio.SetMusicVolume(v);
		GUILayout.Label("Sound effects volume");
		GUI.SetNextControlName("soundEffectsVolume");
		v = GUILayout.HorizontalSlider(audio.GetSoundEffectsVolume(), 0f, 1f);
		if (v != audio.GetSoundEffectsVolume()) audio.SetSoundEffectsVolume(v);
		GUILayout.Label("Voice chat volume");
		GUI.SetNextControlName("voiceChatVolume");
		v = GUILayout.HorizontalSlider(audio.GetVoiceChatVolume(), 0f, 1f);
		if (v != audio.GetVoiceChatVolume()) audio.SetVoiceChatVolume(v);

		CameraSetting("cameraAntiAlias", "Anti-aliasing");
		CameraSetting("cameraBloom", "Bloom");

		// The toggle reads inverted from a negative helmYAxis, and the saved key changes only when
		// the toggle is flipped.
		bool inverted = GUILayout.Toggle(helmYAxis < 0, "Invert helm Y axis");
		if (inverted != helmYAxis < 0) {
			helmYAxis = inverted ? -1 : 1;
			PlayerPrefs.SetInt("helmYAxis", helmYAxis);
		}
		bool thumb = GUILayout.Toggle(drawThumbControls, "Thumb controls");
		if (thumb != drawThumbControls) {
			drawThumbControls = thumb;
			PlayerPrefs.SetInt("drawThumbControls", thumb ? 1 : 0);
		}

		dalvevikJoystick joystick = dalvevikJoystick.GetSceneJoyStick();
		bool joy = GUILayout.Toggle(joystick.joystickEnabled, "Joystick");
		if (joy != joystick.joystickEnabled) joystick.SetJoystick(joy);
		GUILayout.Label("Joystick dead zone");
		GUI.SetNextControlName("joystickDeadZone");
		v = GUILayout.HorizontalSlider(joystick.joystickDeadZone, 0f, 1f);
		if (v != joystick.joystickDeadZone) joystick.SetDeadZone(v);
		GUILayout.Label("Joystick roll dead zone");
		GUI.SetNextControlName("joystickDeadZoneRoll");
		v = GUILayout.HorizontalSlider(joystick.joystickDeadZoneRoll, 0f, 1f);
		if (v != joystick.joystickDeadZoneRoll) joystick.SetDeadZoneRoll(v);
		// Relative: the right stick's Y speeds up or slows down; absolute: it sets the speed.
		bool absolute = GUILayout.Toggle(joystick.joystickThrust != 0, "Joystick thrust sets the speed");
		// Any nonzero joystickThrust counts as absolute; flipping the toggle stores 1 or 0.
		if (absolute != (joystick.joystickThrust != 0)) joystick.SetJoystickThrust(absolute ? 1 : 0);

		dalvevikNetworkController net = dalvevikNetworkController.GetSceneNetworkController();
		// The button shows only while in a room and closes the window before leaving.
		if (net.InRoom() && GUILayout.Button("Leave Ship")) {
			drawOptions = false;
			net.LeaveRoom();
		}
		if (GUILayout.Button("Close")) {
			drawOptions = false;
			// Only this button flushes PlayerPrefs to disk; Leave Ship closes the window without
			// it.
			PlayerPrefs.Save();
		}
	}

	// Through the camera when there is one, which also switches its image effect; else only the saved setting.
	void CameraSetting(string key, string label)
	{
		// A key never saved counts as on; the camera is searched for only in the pass where the
		// toggle flips.
		int old = PlayerPrefs.GetInt(key, 1);
		int now = GUILayout.Toggle(old != 0, label) ? 1 : 0;
		if (now == old) return;
		dalvevikCamera cam = (dalvevikCamera)FindObjectOfType(typeof(dalvevikCamera));
		if (cam == null) PlayerPrefs.SetInt(key, now);
		else if (key == "cameraAntiAlias") cam.SetAntiAlias(now);
		else cam.SetBloom(now);
	}

	void DrawFeedback()
	{
		GUILayout.Label("Feedback");
		GUI.SetNextControlName("feedbackText");
		feedbackText = GUILayout.TextArea(feedbackText);
		if (GUILayout.Button("Send")) {
			// Blank or whitespace-only text is not sent, but the form closes either way.
			if (feedbackText.Trim() != string.Empty) dalvevikGameService.GetSceneGameService().RequestFeedback(feedbackText);
			drawFeedback = false;
		}
		if (GUILayout.Button("Cancel")) drawFeedback = false;
	}

	void DrawQuickChat()
	{
		GUILayout.Label("Quick Chat");
		foreach (string s in quickChatList) {
			if (GUILayout.Button(s)) {
				// The phrase goes through the chat's own parser as if typed, and the popup closes
				// after one pick.
				dalvevikChat.GetSceneChat().ParseMessage(s);
				drawQuickChat = false;
			}
		}
		if (GUILayout.Button("Close")) drawQuickChat = false;
	}
}
