/*
 * Turns keyboard, mouse-wheel, touch and gamepad input into helm requests and draws the helm
 * panel. CheckHelmInput writes the public fields turnDesired, speedChange, useSpeedSet and
 * speedSet. DrawThrust shows desiredSpeed as a percent and as an HTML-like speed bar, and it sets
 * a new absolute speed when a bar box is pressed. Draw activates and draws helm components by
 * button ID. DrawHelmControls shows the thrust block and thumb control unless the engine is at
 * zero efficiency. Reset clears all pending input.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipConsoleHelm : MonoBehaviour
{


  public UIHelper dalvevikUIHelper;
  public dalvevikUIBuilder uiBuilder;
  public ShipConsole parentConsole;

  /// <summary>
  /// Per-frame turn request: x comes from the Horizontal axis, y from Vertical and z from Roll, and
  /// touch or joystick values in CheckHelmInput can replace each of them.
  /// </summary>
  public Vector3 turnDesired = Vector3.zero;
  private dalvevikOptions options;
  private dalvevikJoystick joystick;
  
  /// <summary>
  /// speedChange is a relative step; when useSpeedSet is true, speedSet holds an absolute setpoint
  /// as a fraction, such as 0.4 from the 40% box. desiredSpeed is shown times 100 as a percent.
  /// </summary>
  public float speedChange = 0;
  public bool useSpeedSet = false;
  public float speedSet = 0;
  public float desiredSpeed = 0;

  private float clickTime = 1.0f;
  private dalvevikGlobalVariables dalvevikGlobal;
  private bool isMobile;
  private bool isOUYA;
  private float clickTimeLeft = 0;
  private bool hideTouchControlsOption;
  public bool hideTouchControls = false;

  /// <summary>
  /// Plays the console click at most once per clickTime of one second; Update counts clickTimeLeft
  /// down to zero, and calls made in between are dropped.
  /// </summary>
  public void PlayClickSometimes()
  {
    if(clickTimeLeft <= 0)
    {
      clickTimeLeft = clickTime;
      parentConsole.PlayButtonClick();
    }
  }

  void Start()
  {
    dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
    uiBuilder = dalvevikUIBuilder.GetSceneUIBuilder();
    
    lastUpDateTime = System.DateTime.Now;
    lastDownDateTime = System.DateTime.Now;

    options = dalvevikOptions.GetSceneOptions();

    joystick = dalvevikJoystick.GetSceneJoyStick();

    isMobile = dalvevikGlobalVariables.IsMobileDevice();
    isOUYA = dalvevikGlobalVariables.IsOUYA();

    hideTouchControlsOption = false;
    hideTouchControls = false;
    hideTouchControlsOption = false;

    // On OUYA the touch thumb control starts hidden, and DrawHelmControls then draws it with touch
    // off.
    if(dalvevikGlobal.isOuya)
    {
      hideTouchControls = true;
    }

  }

  /// <summary>
  /// Clears pending speed and turn input. Setting both tap timestamps past the double-tap window stops
  /// a tap just after a reset from being read as a double tap.
  /// </summary>
  public void Reset()
  {
    speedChange = 0;
    lastUpDateTime = System.DateTime.Now.AddMilliseconds(-2 * doubleTapMax);
    lastDownDateTime = lastUpDateTime;
    useSpeedSet = false;
    speedSet = 0;
    desiredSpeed = 0;
    turnDesired = Vector3.zero;
  }

  /// <summary>
  /// targetInterface must be non-null with its allComponents array set, since both loops read it
  /// directly.
  /// </summary>
  public void Draw(
    bool hideUI, 
    dalvevikInterface targetInterface, 
    float rightSideWidth, 
    float xScale, 
    float yScale)
  {


    int consoleCount = 0;
    for(int i = 0; i < targetInterface.allComponents.Length; i++)
    {
      dalvevikShipComponent component = targetInterface.allComponents[i];
      if(component.consoleType != dalvevikShipComponent.ConsoleType.Helm) continue;
      consoleCount++;
    }


    float buttonTop = (0 + 220 * consoleCount) * yScale;

    float xOffset = 10 * xScale;
    float buttonWidthOffset = 30 * xScale;
    float buttonHeightOffset = 30 * yScale;
    float buttonWidth = rightSideWidth; 
    
    int buttonID = 0;

    string wasTag = string.Empty;
    int wasTagCount = 0;
    
    Dictionary<string, int> typeCount = new Dictionary<string, int>();
    


    // Draw Buttons.
    for(int i = 0; i < targetInterface.allComponents.Length; i++)
    {
      dalvevikShipComponent component = targetInterface.allComponents[i];
      string componentType = component.GetType().ToString();

      // Gives each component its index among components of the same runtime type, counted over all
      // components before the helm filter. For [Weapon, Shield, Weapon] the values are 0, 0, 1.
      // That index is passed to ConsoleActivate and Draw.
      wasTagCount = 0;
      if(typeCount.ContainsKey(componentType))
      {
        wasTagCount = typeCount[componentType];
        wasTagCount++;
      }
      typeCount[componentType] = wasTagCount;
      

      if(component.consoleType != dalvevikShipComponent.ConsoleType.Helm) continue;
      // Warp drives and engines are skipped here even when marked Helm; types are matched by their
      // name string.
      if(componentType == "dalvevikWarpDrive") continue;
      if(componentType == "dalvevikEngine") continue;

      string groupKey = string.Empty;
      // All weapons share the "FireAll" group key, which is passed to ButtonIDPressed along with
      // each one's own ID.
      if(componentType == "dalvevikWeapon")
      {
        groupKey = "FireAll";
      }

      // Activation is checked even when hideUI is true, so helm buttons still work with the UI
      // hidden.
      if(dalvevikUIHelper.ButtonIDPressed(buttonID,groupKey))
      {
        if(component.CanActivate())
        {
          component.ConsoleActivate(targetInterface,wasTagCount);
        }
      }


      if(!hideUI)
      {
        component.Draw(targetInterface,wasTagCount,xScale, yScale,buttonID);
      }


      // Incremented only for helm buttons that pass the filters, so the IDs run 0, 1, 2 over them
      // in draw order.
      buttonID++;
    }    
  }
  
  private void Update()
  {
    if(dalvevikGlobal == null) dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
    // Counts the click cooldown down by frame time, never below zero or above clickTime.
    clickTimeLeft = Mathf.Clamp(clickTimeLeft - Time.deltaTime,0,clickTime);
  }


  System.DateTime lastStopDateTime;
  public float mouseScrollFactor = 20;
  System.DateTime lastUpDateTime;
  System.DateTime lastDownDateTime;
  /// <summary>
  /// Double-tap window in milliseconds: a second press 150 to 1000 ms after the previous one counts
  /// as a double tap.
  /// </summary>
  private int doubleTapMin = 150;
  private int doubleTapMax = 1000;

  public void CheckHelmInput()
  {

    System.DateTime now = System.DateTime.Now;
    Vector3 _turnDesired = Vector3.zero;
    float keyThrust = 0;

    // Keyboard axes are ignored while a text box has focus so that typing does not steer; the
    // on-screen buttons below are still read.
    if(!uiBuilder.TextBoxFocused())
    {
      _turnDesired.x = Input.GetAxis("Horizontal");
      _turnDesired.y = Input.GetAxis("Vertical"); 
      _turnDesired.z = Input.GetAxis("Roll");
      keyThrust = Input.GetAxis("Thrust");

      // A positive helmYAxis option inverts keyboard y; the joystick branch below inverts on a
      // negative value instead.
      if(options.helmYAxis > 0) _turnDesired.y *= -1;

      // Any roll from the axis cancels latched on-screen roll buttons, and each roll button clears
      // the opposite one.
      if(_turnDesired.z != 0)
      {
        uiBuilder.ClearByKey("rollright");
        uiBuilder.ClearByKey("rollleft");
      }

    }

    if(uiBuilder.InputDown("rollleft"))
    {
      uiBuilder.ClearByKey("rollright");
      _turnDesired.z = 1;
    }

    if(uiBuilder.InputDown("rollright"))
    {
      uiBuilder.ClearByKey("rollleft");
      _turnDesired.z = -1;
    }


    // Stop by button, the 0 key or a left-stick click sets an absolute speed of zero and clears
    // pending up and down presses.
    if(uiBuilder.InputDown("speedstop") || uiBuilder.GetKey(KeyCode.Alpha0) || joystick.LeftStickPressed())
    {
      uiBuilder.ClearByKey("speedup");
      uiBuilder.ClearByKey("speeddown");
      speedSet = 0;
      useSpeedSet = true;
    }

    float scroll = Input.GetAxis ("Mouse ScrollWheel");
    // Wheel movement under 0.1 either way is ignored; otherwise it is scaled by mouseScrollFactor,
    // so 0.1 × 20 gives a step of 2.
    if(scroll < -0.1 || scroll > 0.1)
    {
      speedChange = scroll * mouseScrollFactor;
    }

    // speedChange is not cleared when no input comes in; it keeps its value until another branch
    // or Reset assigns it.
    if(uiBuilder.InputDown("speedup") || keyThrust > 0)
    {
      uiBuilder.ClearByKey("speeddown");
      speedChange = 1;
      
      System.TimeSpan duration = now - lastUpDateTime;
      int sinceLastClick = (int)duration.TotalMilliseconds;

      // Two presses 400 ms apart fall inside the 150-1000 ms window and set full speed instead of
      // a step. A held key or axis stamps lastUpDateTime again every frame, and frames come far
      // less than 150 ms apart, so holding never counts as a double tap.
      if(sinceLastClick >= doubleTapMin && sinceLastClick <= doubleTapMax)
      {
        speedChange = 0;
        useSpeedSet = true;
        speedSet = 1;
      }

      lastUpDateTime = now;
    }

    if(uiBuilder.InputDown("speeddown") || keyThrust < 0)
    {
      uiBuilder.ClearByKey("speedup");
      speedChange = -1;
      
      System.TimeSpan duration = now - lastDownDateTime;
      int sinceLastClick = (int)duration.TotalMilliseconds;
        
      // A double tap on down sets an absolute stop rather than reverse.
      if(sinceLastClick >= doubleTapMin && sinceLastClick <= doubleTapMax)
      {
        speedChange = 0;
        useSpeedSet = true;
        speedSet = 0;
      }

      lastDownDateTime = now;
    }



    turnDesired = _turnDesired;

    if(options.drawThumbControls)
    {
    
      // The thumb control is read only when the keys gave no x or y; roll is saved so that touch
      // input does not wipe it.
      if(turnDesired.x == 0 && turnDesired.y == 0)
      {
        float savedRoll = turnDesired.z;

        bool touchControlPressed = false;
        Vector3 mousePos = dalvevikUIHelper.ProcessTouchToThumbControl(out touchControlPressed);

        if(touchControlPressed)
        {
          turnDesired = mousePos;
          turnDesired.z = savedRoll;
        }
        else
        {
          turnDesired = dalvevikUIHelper.ProcessMouseToThumbControl(turnDesired);
        }
      }
    }

    // A used joystick overrides x and y even if keys or touch already set them.
    if(joystick.used)
    {
    

      turnDesired.x = joystick.leftStick.x;
      turnDesired.y = joystick.leftStick.y;

 

      if(options.helmYAxis < 0) turnDesired.y *= -1;


      // On OUYA the triggers give a step of ±4, larger than the ±1 from the buttons.
      if(dalvevikGlobal.isOuya)
      {

        if(joystick.leftTrigger)
        {
          parentConsole.PlayButtonClick(0);
          speedChange = -4;
        }
        else if(joystick.rightTrigger)
        {
          parentConsole.PlayButtonClick(0);
          speedChange = 4;
        }
      }


      // Right stick x, negated, feeds roll only when nothing else has set roll.
      if(turnDesired.z == 0)
      {
        turnDesired.z = -joystick.rightStick.x;
      }

      // In relative mode (joystickThrust 0), right stick y steps speed by twice its value.
      // Otherwise it is an absolute setpoint with reverse cut to a fifth, so a stick at -1 gives
      // -0.2.
      if(speedChange == 0)
      {
        if(joystick.joystickThrust == 0)
        {

          if(joystick.rightStick.y != 0)
          {
            parentConsole.PlayButtonClick(0);
            speedChange = 2 * joystick.rightStick.y;
          }
        }

        else
        {

            speedChange = 0;
            useSpeedSet = true;
            speedSet = joystick.rightStick.y;

            if(speedSet < 0)
              speedSet *= .2f;


        }
      }

      // The stick clicks are checked last, so they override the stick values: left stops and right
      // sets full speed.
      if(joystick.LeftStickPressed())
      {
        speedChange = 0;
        useSpeedSet = true;
        speedSet = 0;
      }

      if(joystick.RightStickPressed())
      {
        speedChange = 0;
        useSpeedSet = true;
        speedSet = 1;
      }
    }
    else if(joystick.joystickEnabled && joystick.joystickThrust != 0 
      && joystick.InDeadZone(joystick.rightStick.y))
    {
      // Reached when the joystick is enabled but not in use, is in absolute-thrust mode, and its
      // right stick rests in the dead zone; the speed is then set to zero.
      speedChange = 0;
      useSpeedSet = true;
      speedSet = 0;
    }
       
    
  }

  private dalvevikEngine localEngine;
  



  

  private float thrustZeroX;
  

  private Rect thrustSlider = new Rect(0,0,1,1);
  private Rect thrustSliderFudge = new Rect(0,0,1,1);
  private float thrustTileWidth = 40;
  private float thrustTileHeight = 40;
  private float thrustTileSpace = 2;
  private float thrustTileWidthSpace = 42;
  private bool enginesDisabled = false;

  public bool hideThrust = false;

  private Color greenThrust = new Color(0,.78f,0,1);
  private Color redThrust =  new Color(.78f,0,0,1);

  
  private void DrawThrust(Rect helmRect, float xScale, float yScale)
  {

    if(hideThrust) return;

    // setSpeed is the percent rounded away from zero, so 0.451 gives 46 and -0.151 gives -16. The
    // text label uses ToString("0"), which rounds to nearest, so it shows 45% here.
    int setSpeed = 0;
    if(desiredSpeed < 0) setSpeed = Mathf.FloorToInt(desiredSpeed * 100);
    if(desiredSpeed > 0) setSpeed = Mathf.CeilToInt(desiredSpeed * 100);
    
    int speedSign = 1;
    int valSpeed = setSpeed;


    if(valSpeed < 0) 
    {
      speedSign = -1;
      valSpeed *= -1;
    }

    
    
    float top;
    string speedField,speedValue;
    int speedWhole, speedDecimal;
    

    speedValue = (desiredSpeed * 100).ToString("0") + "%";
    speedField = "helmControlSpeedPercent";

    // The element is written only when NeedsUpdate reports a change for this key; DrawHelmControls
    // removes the same key when it shows "Disabled".
    if(dalvevikGlobal.NeedsUpdate(speedField,speedValue))
      uiBuilder.SetElement(uiBuilder.helmControlSpeedPercent,speedValue);


    if(uiBuilder.helmSpeedBar == null) return; // hack


    speedValue = string.Empty;
    speedWhole = Mathf.FloorToInt(valSpeed / 10);
    speedDecimal = valSpeed % 10;

    // Thirteen boxes run from -20% to 100% in steps of 10.
    int [] speedBoxes = new int[]{
      -20,-10,0,10,20,30,40,50,60,70,80,90,100
    };

    foreach(int selecteSpeed in speedBoxes)
    {

      string statuspaneclass = "helmSpeed helmSpeedNeutral";

      if(selecteSpeed < 0)
        statuspaneclass = "helmSpeed helmSpeedNegative";
      
      if(selecteSpeed > 0)
        statuspaneclass = "helmSpeed helmSpeedPositive";

      // Boxes between the setpoint and zero are marked selected: for 46 that is 0 through 40, for
      // -16 it is -10 and 0, and at zero only box 0.
      if(speedSign < 0)
      {
        if(setSpeed <= selecteSpeed && selecteSpeed <= 0)
          statuspaneclass += "Selected";
      }
      else
      {
        if(setSpeed >= selecteSpeed && selecteSpeed >= 0)
            statuspaneclass += "Selected";
        
      }


      string holderValue = "setspeed_" + selecteSpeed.ToString();

      // Each box carries "helm_setspeed_N" in its mousedown handler, while InputDown below is
      // queried with "setspeed_N".
      speedValue += "<div class=\"" + statuspaneclass 
        + "\"  onmousedown=\"dalvevikUIBuilder.UIHandler\" value=\"helm_"
        + holderValue + "\" />";
      
      // A pressed box sets an absolute setpoint of box/100, so the 70 box gives 0.7.
      if(uiBuilder.InputDown(holderValue,true))
      {
        speedChange = 0;
        useSpeedSet = true;
        speedSet = selecteSpeed * .01f;
        uiBuilder.ClearByPrefix("setspeed_",holderValue);
      }
    }

    speedField = "helmSpeedBar";
    if(dalvevikGlobal.NeedsUpdate(speedField,speedValue))
      uiBuilder.SetElement(uiBuilder.helmSpeedBar,speedValue);

  }

  public bool hideConsole = false;

  public void DrawHelmControls(
    bool hideUI, 
    dalvevikInterface targetInterface, 
    Color currentConsoleColor,
    float xScale,
    float yScale)
  {

    if(hideConsole) return;
    if(hideUI) return;
    
    bool useThinMode = UIHelper.TightFit();
    
    
    float helmWidth = 560 * xScale;
    float helmHeight = 240 * yScale;
    
    float newButtonWidth = dalvevikUIHelper.smallButtonOff.fixedWidth;
    float heightDecr = 50 * yScale;

    // The engine is looked up once and cached; while it stays null, enginesDisabled keeps its last
    // value.
    if(localEngine == null)
      localEngine = parentConsole.GetEngine();

    Rect containerRect = new Rect(
      Screen.width - helmWidth,
      Screen.height - helmHeight,
      helmWidth,
      helmHeight);


    containerRect.x -=  dalvevikUIHelper.masterMarginRight;




    Color solidColor = currentConsoleColor;
    solidColor.a = .4f;

    GUI.color = solidColor;

    Texture2D holder = dalvevikUIHelper.roundedRectBlackOn;

    // On OUYA the panel texture becomes the dedicated helm layout drawn untinted, unless the
    // engine is at zero efficiency.
    if(dalvevikGlobal.isOuya) 
    { 
      GUI.color = Color.white; 
      holder  = dalvevikUIHelper.ouyaHelmLayout;
      if(localEngine != null && localEngine.Effeciency() <= 0)
        holder = dalvevikUIHelper.roundedRectBlackOn;
    }


    Rect layoutRect = new Rect(
                               Screen.width - helmWidth - dalvevikUIHelper.masterMarginRight,
                               containerRect.y - 40 * yScale,
                               holder.width * xScale,
                               holder.height * yScale);

 
    
   dalvevikUIBuilder.SetDisplay(uiBuilder.helmControls,"block");
    
    GUI.color = Color.white;

    uiBuilder.SetElement(uiBuilder.helmControlSpeedLabel,dalvevikUIHelper.LanguageFilter("Thrust"));
    uiBuilder.SetElement(uiBuilder.helmSpeedDown,dalvevikUIHelper.LanguageFilter("Down"));
    uiBuilder.SetElement(uiBuilder.helmSpeedUp,dalvevikUIHelper.LanguageFilter("Up"));
    uiBuilder.SetElement(uiBuilder.helmSpeedStop,dalvevikUIHelper.LanguageFilter("Stop"));
    uiBuilder.SetElement(uiBuilder.helmRollLeft,dalvevikUIHelper.LanguageFilter("Roll Lt"));
    uiBuilder.SetElement(uiBuilder.helmRollRight,dalvevikUIHelper.LanguageFilter("Roll Rt"));



    if(localEngine != null)
    {
      if(localEngine.Effeciency() <= 0)
      {
        enginesDisabled = true;
        uiBuilder.SetElement(uiBuilder.helmControlSpeedPercent,dalvevikUIHelper.LanguageFilter("Disabled"));
        // Removes the cache entry under the key that DrawThrust checks with NeedsUpdate, since the
        // element now shows "Disabled" rather than the cached percent.
        dalvevikGlobal.RemoveCache("helmControlSpeedPercent");
      }
      else
        enginesDisabled = false;
    }


    // The thrust label and bar are drawn only while the engine works; DrawThrust also returns
    // early when hideThrust is set.
    if(!enginesDisabled)
    {
      uiBuilder.SetElement(uiBuilder.helmControlSpeedLabel,dalvevikUIHelper.LanguageFilter("Thrust"));
    }

    if(!enginesDisabled)
    {
      DrawThrust(containerRect,xScale,yScale);
    }

    containerRect.y += dalvevikUIHelper.mediumButton.fixedHeight + dalvevikUIHelper.normalText.fixedHeight + heightDecr;

    // Draw Thumb control.
    if(hideTouchControls) 
    { 
      // With touch controls hidden, the thumb control is still called, with touch off, and the
      // method ends there.
      dalvevikUIHelper.ThumbControl(turnDesired,false); 
      return; 
    }


    bool useTouch = options.drawThumbControls;
    dalvevikUIHelper.ThumbControl(turnDesired,useTouch);
    
    
    
  }


}
