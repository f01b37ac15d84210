/*
 * Reads one gamepad each frame, through the OUYA SDK on OUYA and through Unity Input axes and
 * buttons elsewhere, and stores the results in public fields that other scripts poll. Update ticks
 * every cooldown timer, refreshes the SDK joystick list once a second, then calls CheckJoystick,
 * which clears and re-reads the fields. The ...Pressed methods consume a latched button and start
 * a cooldown, so a held button reports again only after it ends, while AButtonDown and the raw
 * fields give the held state. The enable flag, thrust mode and dead zones persist in PlayerPrefs.
 */
using System.Reflection;
using UnityEngine;
using KeyEnum = OuyaSDK.KeyEnum;
using OuyaPlayer = OuyaSDK.OuyaPlayer;
using IMenuButtonUpListener = OuyaSDK.IMenuButtonUpListener;
using IMenuAppearingListener = OuyaSDK.IMenuAppearingListener;
using IPauseListener = OuyaSDK.IPauseListener;
using IResumeListener = OuyaSDK.IResumeListener;

public class dalvevikJoystick : MonoBehaviour, IMenuButtonUpListener, IMenuAppearingListener, IPauseListener, IResumeListener{
	private OuyaPlayer currentPlayer = OuyaPlayer.player1;
	public float joystickDeadZone=.25f;
	public float joystickDeadZoneRoll=.25f;
	public Vector2 leftStick;
	public Vector2 rightStick;
	public bool leftShoulder=false;
	public bool rightShoulder=false;
	public bool leftTrigger=false;
	public bool rightTrigger=false;
	public bool used=false;
	public bool dPadUp=false;
	public bool dPadDown=false;
	public bool dPadLeft=false;
	public bool dPadRight=false;
	/// <summary>
	/// Latched until MenuButtonPressed consumes it; ResetVars never clears it, and OuyaMenuButtonUp
	/// sets it.
	/// </summary>
	private bool menuButton=false;
	public bool leftStickPress=false;
	public bool rightStickPress=false;
	public bool joystickEnabled=false;
	public int joystickThrust=0;
	public bool aHold=false;

	private dalvevikGlobalVariables dalvevikGlobal;
	private dalvevikUIBuilder uiBuilder;
	/// <summary>
	/// Refetched by SetJoystickType; CheckJoystick reads the menu button from button 15 only when
	/// this is an XBox360Controller.
	/// </summary>
	private IOuyaController joystickType;
	/// <summary>
	/// Each eat pair is a cooldown length and its remaining seconds. The four d-pad directions
	/// share one timer and both shoulders share another, so L1 then R1 within 0.25 s reports only
	/// L1.
	/// </summary>
	private float eatShoulderTime = 0.25f;
	private float eatShoulderTimeLeft = 0.0f;
	private float eatDPadTime = 0.25f;
	private float eatDPadTimeLeft = 0.0f;
	private float eatLeftStickTime = 0.5f;
	private float eatLeftStickTimeLeft = 0.0f;
	private float eatRightStickTime = 0.5f;
	private float eatRightStickTimeLeft = 0.0f;
	/// <summary>
	/// The SDK joystick list is refreshed from Update once per second.
	/// </summary>
	private float timeToUpdateJoysticks = 1.0f;
	private float timeToUpdateJoysticksLeft = 0.0f;
	private float eatMenuButtonTime = 0.5f;
	private float eatMenuButtonTimeLeft = 0.0f;
	private float eatAButtonTime = 0.5f;
	private float eatAButtonTimeLeft = 0.0f;
	private float eatBButtonTime = 0.5f;
	private float eatBButtonTimeLeft = 0.0f;
	private float eatXButtonTime = 0.5f;
	private float eatXButtonTimeLeft = 0.0f;
	private float eatYButtonTime = 0.5f;
	private float eatYButtonTimeLeft = 0.0f;
	public bool aButton=false;
	public bool bButton=false;
	public bool xButton=false;
	public bool yButton=false;
	/// <summary>
	/// After A was last seen held, AButtonDown keeps returning true for this long, even once
	/// AButtonPressed has consumed aButton.
	/// </summary>
	private float holdAStateTime = 0.25f;
	private float holdAStateTimeLeft=0.0f;

	
	/// <summary>
	/// Each listener registered here is removed again in OnDestroy.
	/// </summary>
	private void Awake() {
		OuyaSDK.registerMenuButtonUpListener(this);
		OuyaSDK.registerMenuAppearingListener(this);
		OuyaSDK.registerPauseListener(this);
		OuyaSDK.registerResumeListener(this);
		joystickType = OuyaSDK.GetSupportedController(currentPlayer);
	}
	
	private void OnDestroy() {
		OuyaSDK.unregisterMenuButtonUpListener(this);
		OuyaSDK.unregisterMenuAppearingListener(this);
		OuyaSDK.unregisterPauseListener(this);
		OuyaSDK.unregisterResumeListener(this);
	}
	
	
	// Use this for initialization
	void Start () {
	  	dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
		uiBuilder = dalvevikUIBuilder.GetSceneUIBuilder();
		
		UpdateJoysticks();
        // Clears any axis values Unity was holding when this component started.
        Input.ResetInputAxes();
        
        if (HasJoysticks())
        {
            Debug.Log("dalvevikJoystick: " + OuyaSDK.Joysticks.Length.ToString() + " joysticks found!");
		for (int i = 0; i < OuyaSDK.Joysticks.Length; i++)
		{
			Debug.Log("dalvevikJoystick: " + OuyaSDK.Joysticks[i]);
		}
        }
        else
        {
            Debug.Log("dalvevikJoystick: No Joysticks Found.");
        }
		
		int j=0;
		if(dalvevikGlobalVariables.IsOUYA()) j=1;
		// Defaults to enabled on OUYA and disabled elsewhere until a choice is stored; any stored
		// value other than 1 means disabled.
		int ii = PlayerPrefs.GetInt("joystickEnabled", j);
		joystickEnabled=false;
		if(ii==1){
			joystickEnabled=true;
		}
		joystickThrust = PlayerPrefs.GetInt("joystickThrust", 0);
		joystickDeadZone = PlayerPrefs.GetFloat("joystickDeadZone", 0.25f);
		joystickDeadZoneRoll = PlayerPrefs.GetFloat("joystickDeadZoneRoll", 0.25f);
		OuyaExampleCommon.Player = currentPlayer;
	}
	
	/// <summary>
	/// Takes effect on the next CheckJoystick and persists across runs; the value is not clamped.
	/// </summary>
	public void SetDeadZone(float f){
		joystickDeadZone = f;
		PlayerPrefs.SetFloat("joystickDeadZone", f);
	}

	public void SetDeadZoneRoll(float f){
		joystickDeadZoneRoll = f;
		PlayerPrefs.SetFloat("joystickDeadZoneRoll", f);
	}

	
	private void UpdateJoysticks() {
		OuyaSDK.UpdateJoysticks();
	}
	
	public void OuyaMenuButtonUp()
	{
		Debug.Log("dalvevikJoystick: " + MethodBase.GetCurrentMethod());
		menuButton=true;
	}

	public void OuyaMenuAppearing()
	{
		Debug.Log("dalvevikJoystick: " + MethodBase.GetCurrentMethod());
	}
	
	public void OuyaOnPause()
	{
		Debug.Log("dalvevikJoystick: " + MethodBase.GetCurrentMethod());
	}

	public void OuyaOnResume()
	{
		Debug.Log("dalvevikJoystick: " + MethodBase.GetCurrentMethod());
	}
	
	public void SetJoystick(bool b){
		if(b){
			joystickEnabled = true;
			PlayerPrefs.SetInt("joystickEnabled", 1);
		} else {
			joystickEnabled = false;
			PlayerPrefs.SetInt("joystickEnabled", 0);
		}
		// Refreshes the SDK list and controller type at once, so a newly enabled pad does not wait
		// for the one-second refresh.
		UpdateJoysticks();
		SetJoystickType();
	}
	
	public void SetJoystickThrust(int x){
		joystickThrust = x;
		PlayerPrefs.SetInt("joystickThrust", x);
		UpdateJoysticks();
		SetJoystickType();
	}
	
	
	/// <summary>
	/// Returns null when the scene controller object is missing or has no dalvevikJoystick.
	/// </summary>
	public static dalvevikJoystick GetSceneJoyStick(){
		GameObject gameController = dalvevikSceneController.GetSceneControllerGameObject();
		if(gameController==null){
			return null;
		}
		return gameController.GetComponent<dalvevikJoystick>();
	}
	
	bool HasJoysticks(){
		if(OuyaSDK.Joysticks==null) return false;
		if(OuyaSDK.Joysticks.Length==0) return false;
		return true;
	}
	
	public static string [] JoystickList()
	{
		OuyaSDK.UpdateJoysticks();
		return OuyaSDK.Joysticks;
	}

	public bool GetButton(KeyEnum k)
	{
		// Off OUYA only the six keys in RawButton can be true, so the d-pad, triggers and stick
		// presses always read false there.
		if(dalvevikGlobal.isOuya){
			return (OuyaExampleCommon.GetButton(k, currentPlayer));
		}
		return RawButton(k);
	}
	
	public bool RawButton(KeyEnum k){
		if((int)k==(int)KeyEnum.BUTTON_A){
			return(Input.GetButton("Fire1"));
		}
		if((int)k==(int)KeyEnum.BUTTON_X){
			return(Input.GetButton("Fire2"));
		}
		if((int)k==(int)KeyEnum.BUTTON_Y){
			return(Input.GetButton("Fire3"));
		}
		if((int)k==(int)KeyEnum.BUTTON_O){
			return(Input.GetButton("Fire4"));
		}
		if((int)k==(int)KeyEnum.BUTTON_L1){
			// L1 and R1 come from uiBuilder's named buttons rather than Unity Input.
			return(uiBuilder.GetButton("PreviousTarget",0.4f));
		}
		if((int)k==(int)KeyEnum.BUTTON_R1){
			return(uiBuilder.GetButton("NextTarget",0.4f));
		}
		return false;
	}
	
	public void SetCurrentPlayer(OuyaPlayer p){
		currentPlayer = p;
		SetJoystickType();
	}
	
	public void SetJoystickType(){
		joystickType = OuyaSDK.GetSupportedController(currentPlayer);
	}
	
	
	/// <summary>
	/// Checks players one to eight in order and returns the lowest-numbered one holding A, X, Y or
	/// O, or None.
	/// </summary>
	public static OuyaPlayer WhichPlayerPressedSomething()
	{
		if(PressedAnything(OuyaPlayer.player1)){return OuyaPlayer.player1;}
		if(PressedAnything(OuyaPlayer.player2)){return OuyaPlayer.player2;}
		if(PressedAnything(OuyaPlayer.player3)){return OuyaPlayer.player3;}
		if(PressedAnything(OuyaPlayer.player4)){return OuyaPlayer.player4;}
		if(PressedAnything(OuyaPlayer.player5)){return OuyaPlayer.player5;}
		if(PressedAnything(OuyaPlayer.player6)){return OuyaPlayer.player6;}
		if(PressedAnything(OuyaPlayer.player7)){return OuyaPlayer.player7;}
		if(PressedAnything(OuyaPlayer.player8)){return OuyaPlayer.player8;}
		return OuyaPlayer.None;
	}
	
	public static bool PressedAnything(OuyaPlayer p){
		// Always asks the OUYA SDK, whatever platform the game runs on.
		if(OuyaExampleCommon.GetButton(KeyEnum.BUTTON_A, p)){return true;}
		if(OuyaExampleCommon.GetButton(KeyEnum.BUTTON_X, p)){return true;}
		if(OuyaExampleCommon.GetButton(KeyEnum.BUTTON_Y, p)){return true;}
		if(OuyaExampleCommon.GetButton(KeyEnum.BUTTON_O, p)){return true;}
		return false;
	}
	
	/// <summary>
	/// IDs 0–3 and 6–7 go through the consuming ...Pressed methods, 4 and 5 return the trigger
	/// state with no cooldown, and any other ID gives false.
	/// </summary>
	public bool ButtonIDPressed(int buttonID){
		switch(buttonID){
		case 0 : return(AButtonPressed());
		case 1 : return(XButtonPressed());
		case 2 : return(YButtonPressed());
		case 3 : return(BButtonPressed());
		case 4 : return(leftTrigger);
		case 5 : return(rightTrigger);
		case 6 : return(LeftShoulderPressed());
		case 7 : return(RightShoulderPressed());
		}
		return false;
	}
	
	public void CheckJoystick()
	{
		// A disabled or missing pad sets used to false and leaves the other fields as they were.
		if(!joystickEnabled){
			used=false;
			return;
		}
		if(!HasJoysticks()){
			used=false;
			return;
		}
		// Clearing first means a press that a ...Pressed call consumed comes back this frame only
		// if the button is still held.
		ResetVars();
		
		dPadUp = GetButton(KeyEnum.DPAD_UP);
		dPadDown = GetButton(KeyEnum.DPAD_DOWN);
		dPadLeft = GetButton(KeyEnum.DPAD_LEFT);
		dPadRight = GetButton(KeyEnum.DPAD_RIGHT);
		leftShoulder = GetButton(KeyEnum.BUTTON_L1);
		rightShoulder = GetButton(KeyEnum.BUTTON_R1);
		leftTrigger = GetButton(KeyEnum.BUTTON_L2);
		rightTrigger = GetButton(KeyEnum.BUTTON_R2);
		leftStickPress = GetButton(KeyEnum.BUTTON_L3);
		rightStickPress = GetButton(KeyEnum.BUTTON_R3);
		// The hold timer restarts on every frame that A is down.
		aHold = GetButton(KeyEnum.BUTTON_A);
		if(aHold){
			holdAStateTimeLeft = holdAStateTime;
		}
		aButton = GetButton(KeyEnum.BUTTON_A);
		xButton = GetButton(KeyEnum.BUTTON_X);
		yButton = GetButton(KeyEnum.BUTTON_Y);
		bButton = GetButton(KeyEnum.BUTTON_O);

		float x = GetAxis(KeyEnum.AXIS_LSTICK_X, currentPlayer);
		float y = GetAxis(KeyEnum.AXIS_LSTICK_Y, currentPlayer);
		float x2 = GetAxis(KeyEnum.AXIS_RSTICK_X, currentPlayer);
		float y2 = GetAxis(KeyEnum.AXIS_RSTICK_Y, currentPlayer);

		leftStick = new Vector2(DeadZoneJoystick(x,joystickDeadZone),DeadZoneJoystick(y,joystickDeadZone));
		// Right-stick X uses the roll dead zone, while both Y axes use the main one.
		rightStick = new Vector2(DeadZoneJoystick(x2,joystickDeadZoneRoll),DeadZoneJoystick(y2,joystickDeadZone));

		if(dalvevikGlobal.isOuya){
			/// OUYA?  need to invert the Y
			leftStick.y = -leftStick.y;
			rightStick.y = -rightStick.y;	
		} else if(joystickType is XBox360Controller){
			// Read on every check, so on this controller type it overwrites any menu press the
			// listener latched.
			menuButton = OuyaExampleCommon.GetButton(15, currentPlayer);
		}
		
		// The d-pad directions are not part of this test, so d-pad input alone leaves used false.
		if (leftStick != Vector2.zero || rightStick != Vector2.zero || leftShoulder || rightShoulder || leftTrigger || rightTrigger || aButton || bButton || xButton || yButton || leftStickPress || rightStickPress || menuButton)
		{
		used=true;
		} else {
		used = false;
		}
	}
	
	public void Clear()
	{
		ResetVars();
	}
	
	/// <summary>
	/// The parameter shadows the currentPlayer field. Off OUYA it is ignored: only the four stick
	/// axes map to Input axes, and any other key gives 0.
	/// </summary>
	private float GetAxis(KeyEnum key,  OuyaPlayer currentPlayer) {
		if(dalvevikGlobal.isOuya){
			return OuyaExampleCommon.GetAxis(key, currentPlayer);
		}
		switch (key) {
		case KeyEnum.AXIS_LSTICK_X: ///0
			return Input.GetAxis("JoystickHorizontal");
		case KeyEnum.AXIS_LSTICK_Y: ///1
			return Input.GetAxis("JoystickVertical");
		case KeyEnum.AXIS_RSTICK_X: ///11
			return Input.GetAxis("JoystickRoll");
		case KeyEnum.AXIS_RSTICK_Y: ///14
			return Input.GetAxis("JoystickThrust");
		}
		return 0.0f;
	}
	
	private void ResetVars()
	{
		leftTrigger = false;
		rightTrigger = false;
		dPadUp = false;
		dPadDown = false;
		dPadLeft = false;
		dPadRight = false;
		aButton = false;
		bButton = false;
		xButton = false;
		yButton = false;
		leftStickPress = false;
		rightStickPress = false;
		leftShoulder = false;
		rightShoulder = false;
		leftStick=Vector2.zero;
		rightStick=Vector2.zero;
	}
	
	// Update is called once per frame
	void Update () {
	  // Fetched again while null, because GetButton and GetAxis dereference it.
	  if(dalvevikGlobal == null){ dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();	}

		if(!joystickEnabled){
			used=false;
			return;
		}
		// Counts down from one second; at zero the list is refreshed and the countdown restarts.
		timeToUpdateJoysticksLeft = Mathf.Clamp(timeToUpdateJoysticksLeft-Time.deltaTime,0.0f,timeToUpdateJoysticks);
		if(timeToUpdateJoysticksLeft==0){
			UpdateJoysticks ();
			timeToUpdateJoysticksLeft = timeToUpdateJoysticks;
		}	
		if(eatDPadTimeLeft > 0){
			eatDPadTimeLeft = Mathf.Clamp(eatDPadTimeLeft-Time.deltaTime,0.0f,eatDPadTime);
		}
		if(eatShoulderTimeLeft > 0){
			eatShoulderTimeLeft = Mathf.Clamp(eatShoulderTimeLeft-Time.deltaTime,0.0f,eatShoulderTime);
		}
		// Each timer is clamped to between 0 and its length, so it never goes negative, and 0
		// means ready.
		eatLeftStickTimeLeft = Mathf.Clamp (eatLeftStickTimeLeft-Time.deltaTime,0.0f,eatLeftStickTime);
		eatRightStickTimeLeft = Mathf.Clamp (eatRightStickTimeLeft-Time.deltaTime,0.0f,eatRightStickTime);
		eatMenuButtonTimeLeft = Mathf.Clamp (eatMenuButtonTimeLeft-Time.deltaTime,0.0f,eatMenuButtonTime);
		eatAButtonTimeLeft = Mathf.Clamp (eatAButtonTimeLeft-Time.deltaTime,0.0f,eatAButtonTime);
		eatBButtonTimeLeft = Mathf.Clamp (eatBButtonTimeLeft-Time.deltaTime,0.0f,eatBButtonTime);
		eatXButtonTimeLeft = Mathf.Clamp (eatXButtonTimeLeft-Time.deltaTime,0.0f,eatXButtonTime);
		eatYButtonTimeLeft = Mathf.Clamp (eatYButtonTimeLeft-Time.deltaTime,0.0f,eatYButtonTime);
		holdAStateTimeLeft = Mathf.Clamp(holdAStateTimeLeft-Time.deltaTime,0.0f,holdAStateTime);
		// CheckJoystick sets aHold from the button again right after, so this clear only stays in
		// effect when CheckJoystick returns early.
		if(holdAStateTimeLeft==0){
			aHold = false;
		}
		CheckJoystick();
	}
	
	/// <summary>
	/// Returns true once per latch, then blocks further presses for 0.5 s.
	/// </summary>
	public bool MenuButtonPressed()
	{
		if(menuButton && eatMenuButtonTimeLeft<=0.0f ){
			eatMenuButtonTimeLeft = eatMenuButtonTime;
			menuButton=false;
			return true;
		}		
		return false;
	}

	/// <summary>
	/// True while A is held and for up to 0.25 s after release, whether or not AButtonPressed
	/// consumed the press.
	/// </summary>
	public bool AButtonDown()
	{
		if(aButton){ return (true);}
		if(holdAStateTimeLeft > 0){ return (true);}
		return false;
		
	}
	/// <summary>
	/// Example: A held for 1.2 s and polled every frame returns true at about 0, 0.5 and 1.0 s;
	/// calls in between see the cleared field or the running cooldown.
	/// </summary>
	public bool AButtonPressed()
	{
		if(aButton && eatAButtonTimeLeft<=0.0f){
			aButton = false;
			eatAButtonTimeLeft = eatAButtonTime;
			return true;
		}
		return false;
	}

	public bool BButtonPressed()
	{
		if(bButton && eatBButtonTimeLeft<=0.0f){
			bButton = false;
			eatBButtonTimeLeft = eatBButtonTime;
			return true;
		}
		return false;
	}

	public bool XButtonPressed()
	{
		if(xButton && eatXButtonTimeLeft<=0.0f){
			xButton = false;
			eatXButtonTimeLeft = eatXButtonTime;
			return true;
		}
		return false;
	}

	public bool YButtonPressed()
	{
		if( yButton && eatYButtonTimeLeft <= 0.0f){
			yButton = false;          
			eatYButtonTimeLeft = eatYButtonTime;
			return true;
		}
		return false;
	}
	/// <summary>
	/// Shares its cooldown with RightShoulderPressed.
	/// </summary>
	public bool LeftShoulderPressed()
	{
		if(leftShoulder && eatShoulderTimeLeft<=0.0f){
			leftShoulder = false;
			eatShoulderTimeLeft=eatShoulderTime;
			return true;
		}
		return false;
	}
	
	public bool RightShoulderPressed()
	{
		if(rightShoulder && eatShoulderTimeLeft<=0.0f){
			rightShoulder = false;
			eatShoulderTimeLeft=eatShoulderTime;
			return true;
		}
		return false;
	}

	/// <summary>
	/// All four d-pad checks share one 0.25 s cooldown, so a second direction pressed within it is
	/// not reported.
	/// </summary>
	public bool DPadUpPressed()
	{
		if(dPadUp && eatDPadTimeLeft<=0.0f){
			dPadUp = false;
			eatDPadTimeLeft=eatDPadTime;
			return true;
		}
		return false;
	}

	public bool DPadDownPressed()
	{
		if(dPadDown && eatDPadTimeLeft<=0.0f){
			dPadDown = false;
			eatDPadTimeLeft=eatDPadTime;
			return true;
		}
		return false;
	}

	public bool DPadLeftPressed()
	{
		if(dPadLeft && eatDPadTimeLeft<=0.0f){
			dPadLeft = false;
			eatDPadTimeLeft=eatDPadTime;
			return true;
		}
		return false;
	}

	public bool DPadRightPressed()
	{
		if(dPadRight && eatDPadTimeLeft<=0.0f){
			dPadRight = false;
			eatDPadTimeLeft=eatDPadTime;
			return true;
		}
		return false;
	}

	public bool LeftStickPressed()
	{
		if(leftStickPress && eatLeftStickTimeLeft<=0.0f){
			leftStickPress = false;
			eatLeftStickTimeLeft=eatLeftStickTime;
			return true;
		}
		return false;
	}

	public bool RightStickPressed()
	{
		if(rightStickPress && eatRightStickTimeLeft<=0.0f){
			rightStickPress = false;
			eatRightStickTimeLeft=eatRightStickTime;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// True only for the Windows editor, player and web player.
	/// </summary>
	private bool isPC()
	{
		if(Application.platform==RuntimePlatform.WindowsEditor){return true;}
		if(Application.platform==RuntimePlatform.WindowsPlayer){return true;}
		if(Application.platform==RuntimePlatform.WindowsWebPlayer){return true;}
		return false;
	}
	
	/// <summary>
	/// Strict bounds: with the default 0.25, both 0.25 and -0.25 count as outside the zone.
	/// </summary>
	public bool InDeadZone(float x){
		if (x<joystickDeadZone && x> -joystickDeadZone){return true;}
		return false;
	}
	public static float DeadZoneJoystick(float x){
		return dalvevikJoystick.DeadZoneJoystick(x,0.25f);		
	}
	
	/// <summary>
	/// Values strictly inside (-f, f) become 0 and the rest pass through unscaled: with f = 0.25,
	/// 0.2 gives 0, 0.25 gives 0.25 and -0.6 gives -0.6, so the output jumps from 0 straight to f.
	/// </summary>
	public static float DeadZoneJoystick(float x, float f){
		if (x<f && x> -f){return 0;}
		return x;
	}
	

}
