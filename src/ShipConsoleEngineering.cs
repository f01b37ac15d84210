/*
 * Builds the engineering station's display each frame from three parts: a repair panel listing
 * hull, first engine, first shield and every weapon; a boost grid of range, strength and cool-down
 * buttons for eight component groups; and controls drawn by each engineering component itself.
 * Panel content is built as HTML-like strings and sent to uiBuilder elements only when
 * dalvevikGlobal.NeedsUpdate returns true for that element's identifier and value. Draw is the
 * entry point and caches the interface's stats, whose healing index ties the repair rows to the
 * current repair. Update advances the blink fade and counts down the joystick repeat delay that
 * HandleJoystick uses to move a column and row highlight over the boost grid.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipConsoleEngineering : MonoBehaviour
{
	public UIHelper dalvevikUIHelper;
	public dalvevikUIBuilder uiBuilder;
	public ShipConsole parentConsole;

	/// <summary>
	/// Advanced once per frame in Update.
	/// </summary>
	private dalvevikFadeInOut infoBlink = new dalvevikFadeInOut(2f, 0.3f);

	/// <summary>
	/// Row highlighted by the joystick in the boost grid; -1 means none yet.
	/// </summary>
	private int boostHighlight = -1;
	/// <summary>
	/// Index of the last boost row built this frame: DrawBoostSystem resets it to -1 and DrawBoost
	/// raises it once per row, so five rows leave it at 4. HandleJoystick wraps the highlight
	/// against it.
	/// </summary>
	private int boostCurrentID = -1;

	private int engEngine;
	private int engWeapon;
	private int engShield;

	/// <summary>
	/// Seconds between accepted joystick moves; joystickDelayLeft counts down from this in Update.
	/// </summary>
	private float joystickDelay = 0.25f;

	private int boostSelectionWanted = -1;
			
	private dalvevikJoystick joystick;

	private dalvevikGlobalVariables dalvevikGlobal;

	public bool hideConsole;
	// The first button ID of the components drawn here (after the helm's, when the captain works both stations).
	public int firstButtonID;
	private bool doTheTightenUp = false;

	/// <summary>
	/// Its healing field holds the repairIndex of the row being repaired, and UpdateRepairStrings
	/// sets it to -1 once that row reaches 100 percent.
	/// </summary>
	private dalvevikStats parentStats;

	private float joystickDelayLeft = 0f;
	/// <summary>
	/// Highlighted boost column, kept from 0 to 2 to match the range, strength and cool-down
	/// columns.
	/// </summary>
	private int joyCol = 0;

	public void Reset()
	{		
		parentStats = null;
	}

	void Start() 
	{				
		// Fetched lazily here and again in Update, so a missing global object is looked up each
		// frame until found.
		if (dalvevikGlobal == null)
		{
			dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
		}
		joystick = dalvevikJoystick.GetSceneJoyStick();
	}
	
	void Update() 
	{
		if (dalvevikGlobal == null)
		{
			dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
		}
		infoBlink.UpdateFade();					
		// Counts the repeat delay down to exactly zero, which HandleJoystick tests with ==; the
		// clamp keeps it from going negative.
		joystickDelayLeft = Mathf.Clamp(joystickDelayLeft-Time.deltaTime, 0f, joystickDelay);
	}

	/// <summary>
	/// Set by HandleJoystick when the right stick is clicked after the delay has run out.
	/// </summary>
	private bool rightStickPressed = false;

	public void Draw(bool hideUI, float leftSideWidth, float rightSideWidth, dalvevikInterface targetInterface, float xScale, float yScale)
	{		
		// parentStats is cached from the first non-null interface until Reset (a new ship).
		if (parentStats == null && targetInterface != null)
		{
			parentStats = targetInterface.GetStats();
		}

		// Hiding returns only after the stats cache above, so the cache still fills while the
		// console is hidden.
		if (hideConsole)
		{
			return;
		}

		// The tight layout applies only at 720 pixels high or less, with a bottom margin set, on a
		// Trio interface.
		doTheTightenUp = false;
		if (Screen.height <= 720 && dalvevikUIHelper.masterMarginBottom != 0 && targetInterface.interfaceType == dalvevikInterface.InterfaceType.Trio)
		{
			doTheTightenUp = true;
		}

		int currentButtonID = firstButtonID;
		
		// Counts only Engineering components, to size the panel.
		int totalCmp = 0;
		for (int loop = 0; loop < targetInterface.allComponents.Length; loop ++)
		{
			dalvevikShipComponent sc = targetInterface.allComponents[loop];
			if (sc.consoleType != dalvevikShipComponent.ConsoleType.Engineering)
			{
				continue;
			}
			totalCmp ++;
		}

		// One 230-unit row per engineering component plus one for the title: three components give
		// 230 * 4 = 920, then scaled by yScale.
		int titleSize = ((0 ) + (230 * (totalCmp+1)));
		float totalSize = titleSize * yScale;

		bool refreshEngineeringList = false;

		if (!hideUI)
		{
			DrawStatsUI(targetInterface);
		}

		if (parentStats.healing == 0)
		{
		}		

		bool isEngHealthy = true;
		bool isShieldHealthy = true;

		dalvevikShield shield = targetInterface.GetTheShield();
		if (shield == null)
		{
			isShieldHealthy = false;
		}
		
		if (refreshEngineeringList == false)
		{
			if (!hideUI)
			{
				DrawBoostSystem(targetInterface, rightSideWidth, xScale, yScale);
			}
			
			float sizeMultiplier = 30f * yScale;
			// The tight layout shrinks the row height from 30 to 22 units, and below moves the
			// panel rect down by 2 units.
			if (doTheTightenUp == true)
			{
				sizeMultiplier = 22f * yScale;
			}
			float buffer = 10f * xScale;
			float sideEdgeWidth = 30f * xScale;
			
			float w = rightSideWidth;
			// Anchored to the bottom-right corner, then pulled in by the master right and bottom
			// margins.
			Rect r = new Rect(Screen.width - w, Screen.height - totalSize, w - buffer, totalSize);			
			r.x -= dalvevikUIHelper.masterMarginRight;
			r.y -= dalvevikUIHelper.masterMarginBottom;
			if (doTheTightenUp == true)
			{
				r.y += 2f * yScale;
			}	
			
			string imageLabel = string.Empty;
			int instanceNo = 0;

			// Counts instances per runtime type name across all components, non-engineering ones
			// included, before the console filter; two dalvevikWeapon components get instances 0
			// and 1 wherever they sit in the array.
			Dictionary<string, int> dic = new Dictionary<string, int>();
			for (int loop = 0; loop < targetInterface.allComponents.Length; loop ++)
			{
				dalvevikShipComponent sc = targetInterface.allComponents[loop];
				string classname = sc.GetType().ToString();
							
				instanceNo = 0;
				if (dic.ContainsKey(classname))
				{
					instanceNo = dic[classname];
					instanceNo++;
				}
				// Stores the latest instance number, so the next component of the same type gets
				// this plus one.
				dic[classname] = instanceNo;
					
				if (sc.consoleType != dalvevikShipComponent.ConsoleType.Engineering)
				{
					continue;
				}
					
				string buttonID = string.Empty;
				// Weapons also pass the named ID FireAll to ButtonIDPressed; other components pass
				// an empty name.
				if (classname == "dalvevikWeapon")
				{
					buttonID = "FireAll";				
				}
				// Input is checked before drawing, and activation is skipped when CanActivate is
				// false.
				if (dalvevikUIHelper.ButtonIDPressed(currentButtonID, buttonID))
				{
					if (sc.CanActivate() == true)
					{
						sc.ConsoleActivate(targetInterface, instanceNo);				
					}
				}
				if (!hideUI)
				{
					sc.Draw(targetInterface, instanceNo, xScale, yScale, currentButtonID);
				}
				
				// Button IDs advance only for engineering components, in the same order the
				// components are drawn.
				currentButtonID++;
			}
		}
	}

	/// <summary>
	/// Builds the boost grid. DrawBoost runs for engines, shields, weapons, deflectors, scanners,
	/// tractors, teleporters and push forces in that order, appending to the names string and to
	/// the three column strings through ref, so every column lists rows in this call order. Each
	/// finished string then goes to its own uiBuilder element.
	/// </summary>
	private void DrawBoostSystem(dalvevikInterface targetInterface, float rightSideWidth, float xScale, float yScale)
{
		Texture2D tvc = dalvevikUIHelper.sideSplitTallR;
		float w = tvc.width * xScale;
		float h = tvc.height * yScale;

		float hGap = 130f * yScale;
		float innerLeftH = h - hGap;

		float sideGap1 = 20f * xScale;
		float sideGap2 = 20f * xScale;
		float boostTop = 70f * yScale; 
		float tvcBottomFix = 10f * yScale;
		
		float marginBottomFix = -60f * yScale;

		// Anchored to the top-right, raised by 60 units, then lowered by the master top margin.
		Rect r = new Rect(Screen.width - rightSideWidth, marginBottomFix, w, h);
		r.x -= dalvevikUIHelper.masterMarginRight;
		r.y += dalvevikUIHelper.masterMarginTop;		
		
		Rect inner = new Rect(r);
		inner.x += sideGap1;
		inner.y += boostTop;
		inner.width -= sideGap1 + sideGap2;
		inner.height = innerLeftH - boostTop;
		
		float origX = inner.x;
		float origY = inner.y;
		
		Rect labelX = new Rect(inner);
		int boostColumnWidth = (int)(120f * xScale);
		labelX.x += 200f * xScale;
		labelX.width = boostColumnWidth - 10f * xScale;
		labelX.height = dalvevikUIHelper.superSmallButtonOnWide.fixedHeight;
		
		string boost = string.Empty;
		string boostLabel = string.Empty;
		string engBoostRangeLabel = string.Empty;
		string engBoostStrengthLabel = string.Empty;
		string engBoostCoolDownLabel = string.Empty;

		// Reset before DrawBoost counts the rows; see the field.
		boostCurrentID = -1;

		boost += DrawBoost(boostColumnWidth, targetInterface.GetEngines(), targetInterface, xScale, yScale, ref labelX, 
			ref boostLabel, ref engBoostRangeLabel, ref engBoostStrengthLabel, ref engBoostCoolDownLabel);
		boost += DrawBoost(boostColumnWidth, targetInterface.GetShields(), targetInterface, xScale, yScale, ref labelX, 
			ref boostLabel, ref engBoostRangeLabel, ref engBoostStrengthLabel, ref engBoostCoolDownLabel);
		boost += DrawBoost(boostColumnWidth, targetInterface.GetWeapons(), targetInterface, xScale, yScale, ref labelX, 
			ref boostLabel, ref engBoostRangeLabel, ref engBoostStrengthLabel, ref engBoostCoolDownLabel);
		boost += DrawBoost(boostColumnWidth, targetInterface.GetDeflectors(), targetInterface, xScale, yScale, ref labelX, 
			ref boostLabel, ref engBoostRangeLabel, ref engBoostStrengthLabel, ref engBoostCoolDownLabel);
		boost += DrawBoost(boostColumnWidth, targetInterface.GetScanners(), targetInterface, xScale, yScale, ref labelX, 
			ref boostLabel, ref engBoostRangeLabel, ref engBoostStrengthLabel, ref engBoostCoolDownLabel);
		boost += DrawBoost(boostColumnWidth, targetInterface.GetTractors(), targetInterface, xScale, yScale, ref labelX, 
			ref boostLabel, ref engBoostRangeLabel, ref engBoostStrengthLabel, ref engBoostCoolDownLabel);
		boost += DrawBoost(boostColumnWidth, targetInterface.GetTeleporters(), targetInterface, xScale, yScale, ref labelX, 
			ref boostLabel, ref engBoostRangeLabel, ref engBoostStrengthLabel, ref engBoostCoolDownLabel);
		boost += DrawBoost(boostColumnWidth, targetInterface.GetPushForces(), targetInterface, xScale, yScale, ref labelX, 
			ref boostLabel, ref engBoostRangeLabel, ref engBoostStrengthLabel, ref engBoostCoolDownLabel);

		inner.y += 16f * yScale;

		GUI.color = Color.white;

		Rect labelInfo = new Rect(inner);
		labelInfo.x += 220f * xScale;
		labelInfo.y -= 30f * yScale;
		labelInfo.width = 120f * xScale;		
		
		int fontSize = (int)(70f * yScale);
		string fontStart = "<size="+fontSize +"> </size>";
		// Puts a sized space span before each newline in boostLabel.
		boostLabel = boostLabel.Replace("\n", fontStart + "\n");		
		
		dalvevikShipComponent selectedComponent = GetSelectedComponent(targetInterface);
		bool refreshEngBar = false;

		if (engBoostRangeLabel.Contains("aa") || engBoostStrengthLabel.Contains("aa") || engBoostCoolDownLabel.Contains("aa"))
		{
			refreshEngBar = true;
		}

		string htmlElIdentifier = "boostNames";
		string htmlElValue = boost;
		// Each element is set only when NeedsUpdate returns true for its identifier and current
		// value.
		if (dalvevikGlobal.NeedsUpdate(htmlElIdentifier, htmlElValue))
		{
			uiBuilder.SetElement(uiBuilder.boostNames, htmlElValue);
		}

		htmlElIdentifier = "boostButtons0";
		htmlElValue = engBoostRangeLabel;
		if (dalvevikGlobal.NeedsUpdate(htmlElIdentifier, htmlElValue))
		{
			uiBuilder.SetElement(uiBuilder.boostButtons0, htmlElValue);
		}

		htmlElIdentifier = "boostButtons1";
		htmlElValue = engBoostStrengthLabel;
		if (dalvevikGlobal.NeedsUpdate(htmlElIdentifier, htmlElValue))
		{
			uiBuilder.SetElement(uiBuilder.boostButtons1, htmlElValue);
		}

		htmlElIdentifier = "boostButtons2";
		htmlElValue = engBoostCoolDownLabel;
		if (dalvevikGlobal.NeedsUpdate(htmlElIdentifier, htmlElValue))
		{
			uiBuilder.SetElement(uiBuilder.boostButtons2, htmlElValue);
		}
	}

	/// <summary>
	/// Moves the joystick highlight over the boost grid. Every accepted input restarts
	/// joystickDelayLeft and each later check needs it at zero, so one call acts on at most one
	/// input, checked in the order right, left, up, down, press.
	/// </summary>
	private void HandleJoystick()
	{	
		if (!dalvevikUIHelper.JoystickEnabled())
		{
			return;
		}
		
		float rightX = joystick.rightStick.x;

		// Column moves stop at 0 and 2; at an edge the delay still restarts, but no sound plays.
		if (rightX > 0f && joystickDelayLeft == 0f) //right
		{
			joystickDelayLeft = joystickDelay;
			if (joyCol < 2)
			{
				joyCol++;
				parentConsole.PlayButtonPress();
			}			
		}
		if (rightX < 0 && joystickDelayLeft == 0f) //left
		{
			joystickDelayLeft = joystickDelay;
			if (joyCol > 0)
			{
				joyCol--;
				parentConsole.PlayButtonPress();
			}
		}

		float rightY = joystick.rightStick.y;
		if (rightY > 0f && joystickDelayLeft == 0f) //up
		{
			joystickDelayLeft = joystickDelay;
			// Up from no highlight jumps to the last row; up from row 0 reaches -1, so the next up
			// jumps to the last row again.
			if (boostHighlight < 0)
			{
				boostHighlight = boostCurrentID;
			}
			else
			{
				boostHighlight--;
			}			
			parentConsole.PlayButtonPress();
		}
		
		if (rightY < 0 && joystickDelayLeft == 0f) //down
		{
			joystickDelayLeft = joystickDelay;
			// Down past the last row wraps to row 0, and from -1 it lands on row 0.
			boostHighlight++;
			if (boostHighlight > boostCurrentID)
			{
				boostHighlight = 0;
			}
			parentConsole.PlayButtonPress();
		}

		if (joystick.RightStickPressed() && joystickDelayLeft == 0f)
		{			
			joystickDelayLeft = joystickDelay;
			rightStickPressed = true;
		}
	}

	/// <summary>
	/// Returns the first child component with a permanent boost set, or null when none has one or
	/// no such children exist.
	/// </summary>
	private dalvevikShipComponent GetSelectedComponent(dalvevikInterface targetInterface)
	{		
		dalvevikShipComponent[] list = targetInterface.GetComponentsInChildren<dalvevikShipComponent>();
				
		if (list == null)
			return null;
		if (list.Length <= 0)
			return null;

		foreach (dalvevikShipComponent s in list)
		{
			if (s.GetPermaBoost()==true)
			{
				return s;
			}
		}
				
		return null;
	}
	
	/// <summary>
	/// Counts how often c occurs in s; an empty string gives 0.
	/// </summary>
	private int CharCount(char c, string s)
	{
		if (s == string.Empty)
		{
			return 0;
		}
		int count = 0;
		for (int loop = 0; loop < s.Length; loop ++)
		{
			if (s[loop]==c)
			{
				count ++;
			}	
		}
		return count;
	}

	/// <summary>
	/// Appends one row per component in list, apart from those named Blink, and returns the row
	/// names joined with &lt;br /&gt;, while adding one cell per row to each of the three column
	/// strings. A null or empty list adds nothing. Each row raises boostCurrentID.
	/// </summary>
	private string DrawBoost(int coloffset, dalvevikShipComponent[]list, dalvevikInterface targetInterface, float xScale, float yScale, 
		ref Rect r, 
		ref string boostLabel, 
		ref string engBoostRangeLabel, ref string engBoostStrengthLabel, ref string engBoostCoolDownLabel) 
	{
		string sbSub = string.Empty;
		if (list == null)
		{
			return string.Empty;
		}
		if (list.Length < 1)
		{
			return string.Empty;
		}
		
		float gapY = 70f * yScale;

		string sb = string.Empty;
		string prevComponentName = string.Empty;
		int currentInstance = 0;

		string prevLoopComponentName = string.Empty;
		int prevLoopComponentInstance = 0;


		for (int i = 0; i < list.Length; i ++)
		{
			dalvevikShipComponent ac = list[i];				
			string componentName = ac.componentName;				
			
			// The instance number counts runs of equal names that follow each other: Laser, Laser,
			// Torpedo, Laser gives 0, 1, 0, 0.
			if (prevLoopComponentName != componentName)
			{
				prevLoopComponentInstance = 0;
			}
			else
			{
				prevLoopComponentInstance ++;
			}
			prevLoopComponentName = componentName;

			// Blink is skipped after the run count, so it gets no row but still extends or breaks
			// a run.
			if (componentName == "Blink")
			{
				continue;
			}

			boostCurrentID ++;

			prevComponentName = componentName;
			sb += dalvevikUIHelper.LanguageFilter(componentName) + "<br />";

			// A component with no term gets a placeholder cell, so the three columns keep one cell
			// per row.
			if (ac.termRange != string.Empty)
			{
				bool remainEnabled = false;				
				// A boost value above 1 marks this option as current, drawn selected with no
				// handler.
				if (ac.engBoostRange > 1f)
				{
					remainEnabled = true;
				}
				string label = dalvevikUIHelper.LanguageFilter(ac.termRange);		
				// The ID joins a column tag, the component name and the instance, as ebr|Laser|1;
				// BoostButtonHelper then prefixes boost_.
				string id = "ebr|" + ac.componentName + "|" + prevLoopComponentInstance.ToString();
				engBoostRangeLabel += BoostButtonHelper(label, 0, remainEnabled, id);
			}
			else
			{
				engBoostRangeLabel += "<div class=\"boostButtonNA\">&nbsp;</div>";
			}

			if (ac.termStrength != string.Empty)
			{
				bool remainEnabled = false;			
				if (ac.engBoostStrength > 1f)
				{
					remainEnabled = true;
				}
				string label = dalvevikUIHelper.LanguageFilter(ac.termStrength);
				string id = "ebs|" + ac.componentName  + "|" + prevLoopComponentInstance.ToString();

				engBoostStrengthLabel += BoostButtonHelper(label, 1, remainEnabled, id);
			}
			else
			{
				engBoostStrengthLabel += "<div class=\"boostButtonNA\">&nbsp;</div>";
			}
			
			if (ac.termCoolDown != string.Empty)
			{
				bool remainEnabled = false;				
				if (ac.engBoostCoolDown > 1f)
				{
					remainEnabled = true;
				}
				string label = dalvevikUIHelper.LanguageFilter(ac.termCoolDown);
				string id = "ebc|" + ac.componentName + "|" + prevLoopComponentInstance.ToString();
				engBoostCoolDownLabel += BoostButtonHelper(label, 2, remainEnabled, id);
			}
			else
			{
				engBoostCoolDownLabel += "<div class=\"boostButtonNA\">&nbsp;</div>";
			}
		}			

		return sb;
	}/// <-- DrawBoost

	/// <summary>
	/// Formats each shield segment's health as a whole percent of shieldMax, joined by slashes: max
	/// 200 with segments 150 and 50 gives 75%/25%. A max of zero or less, or no segment data, gives
	/// an empty string.
	/// </summary>
	private string GetShieldPercentage(dalvevikShield shield)
	{		
		float max = shield.shieldMax;
		if (max <= 0f)
		{
			return string.Empty;
		}
		
		string s = string.Empty;
		
		float[] floats = shield.GetSegmentHealth();		
		if (floats == null)
		{
			return s;
		}
		if (floats.Length <= 0)
		{
			return s;
		}
		
		for (int loop = 0; loop < floats.Length; loop ++)
		{
			if (s != string.Empty)
			{
				s += "/";
			}
			float f = (floats[loop] / max) * 100f;
			s += f.ToString("0") + "%";
		}
		return s;
	}

	/// <summary>
	/// Builds the repair panel as three parallel columns of names, coloured health and repair
	/// buttons. Rows are the hull, the first engine, the first shield and then every weapon,
	/// numbered by repairIndex from 0; with one engine, no shield and two weapons, the weapons get
	/// 2 and 3. These indexes are compared with parentStats.healing and sent in the repair_ button
	/// values.
	/// </summary>
	public void DrawStatsUI(dalvevikInterface targetInterface)
	{
		float currentHP;
		float maxHP;
		int section;

		targetInterface.GetHealth(out currentHP, out maxHP, out section);

		// Hull health as a percentage: 300 of 400 gives 75.
		float percHP = (currentHP/maxHP)*100f;

		string componentNameStr = string.Empty;
		string conditionStr = string.Empty;
		string repairStr = string.Empty;

		int repairIndex = 0;
		// No row is passed as moused over.
		int mouseOver = -1;

		string _componentList = string.Empty;
		string _healthList = string.Empty;
		string _repairList = string.Empty;

		UpdateRepairStrings("Hull", percHP, repairIndex, mouseOver, out _componentList, out _healthList, out _repairList);
		componentNameStr += _componentList;
		conditionStr += _healthList;
		repairStr += _repairList;

		dalvevikEngine[] engines = targetInterface.GetEngines();
		if (engines != null && engines.Length > 0)
		{	
			repairIndex ++;
			UpdateRepairStrings(engines[0], repairIndex, mouseOver, out _componentList, out _healthList, out _repairList);
			componentNameStr += _componentList;
			conditionStr += _healthList;
			repairStr += _repairList;
		}

		dalvevikShield[] shields = targetInterface.GetShields();
		if (shields != null && shields.Length > 0)
		{			
			repairIndex ++;
			UpdateRepairStrings(shields[0], repairIndex, mouseOver, out _componentList, out _healthList, out _repairList);
			componentNameStr += _componentList;
			conditionStr += _healthList;
			repairStr += _repairList;
		}

		dalvevikWeapon[] weapons = targetInterface.GetWeapons();
		for (int i = 0; i < weapons.Length; i ++)
		{			
			repairIndex ++;
			UpdateRepairStrings(weapons[i], repairIndex, mouseOver, out _componentList, out _healthList, out _repairList);
			componentNameStr += _componentList;
			conditionStr += _healthList;
			repairStr += _repairList;
		}
		
		string htmlElIdentifier = "repairNames";
		// Rows end in newlines while being built and become <br /> only here.
		string htmlElValue = componentNameStr.Replace("\n", "<br />");
		if (dalvevikGlobal.NeedsUpdate(htmlElIdentifier, htmlElValue))
		{
			uiBuilder.SetElement(uiBuilder.repairNames, htmlElValue);
		}
		
		htmlElIdentifier = "repairInfo";
		htmlElValue = conditionStr.Replace("\n", "<br />");
		if (dalvevikGlobal.NeedsUpdate(htmlElIdentifier, htmlElValue))
		{
			uiBuilder.SetElement(uiBuilder.repairInfo, htmlElValue);
		}

		htmlElIdentifier = "repairButtons";
		htmlElValue = repairStr.Replace("\n", "<br />");
		if (dalvevikGlobal.NeedsUpdate(htmlElIdentifier, htmlElValue))
		{
			uiBuilder.SetElement(uiBuilder.repairButtons, htmlElValue);
		}		
	}

	/// <summary>
	/// Colours a percent string by its parsed value: exactly 100 is green, above 50 yellow,
	/// anything else red, so 50 itself is red.
	/// </summary>
	public static string PercentColor(string p)
	{
		float f = dalvevikGlobalVariables.CheckFloat(p);

		if (f == 100f)
		{
			return "<span style=\"color:#00ff00;\">" + p + "</span>"; //GREEN
		}
		if (f > 50f)
		{
			return "<span style=\"color:#ffff00;\">" + p + "</span>";  //YELLOW
		}
		return "<span style=\"color:#ff0000;\">" + p + "</span>"; //RED				
	}

	private void UpdateRepairStrings(dalvevikShipComponent sc, int repairIndex, int mouseOver, out string componentList, out string healthList, out string repairList)	
	{
		// Health is 100 minus the damaged factor: a factor of 30 gives 70%.
		float df = sc.GetDamagedFactor();
		float health = 100f - df;
		
		UpdateRepairStrings(sc.componentName, health, repairIndex, mouseOver, out componentList, out healthList, out repairList);
	}

	/// <summary>
	/// Builds one repair row; the name and health strings end in a newline, while the button is a
	/// whole div.
	/// </summary>
	private void UpdateRepairStrings(string componentName, float percent, int repairIndex, int mouseOver, out string componentList, out string healthList, out string repairList)	
	{
		string name = componentName;

		if (name == "Shield")
		{
			name = "Shield Generator";
		}
		componentList = dalvevikUIHelper.LanguageFilter(name);
		componentList += "\n";

		// Rounded to a whole number, so 99.6 shows as a green 100.
		healthList = PercentColor(percent.ToString("0")) + "%";		
		healthList += "\n";

		string label = "repair";
		// The row under repair stops healing once its unrounded percent is exactly 100, and
		// healing becomes -1.
		if (repairIndex == parentStats.healing && percent == 100f)
		{
			parentStats.healing = -1;
		}

		bool remainEnabled = false;
		if (parentStats != null)
		{
			if (repairIndex == parentStats.healing)			
			{
				remainEnabled = true;
			}			
		}		
		
		// The cast truncates, so 99.6 passes 99 and the button stays usable.
		repairList = RepairButtonHelper(dalvevikUIHelper.LanguageFilter(label), (int)percent, remainEnabled, repairIndex.ToString());		
	}

	/// <summary>
	/// Builds one boost cell div with the column number in its class, as boostButton boostButton1.
	/// A current option appends Selected to that class, giving boostButton1Selected, and loses its
	/// handler and value, so pressing it calls nothing.
	/// </summary>
	private string BoostButtonHelper(string text, int column, bool isCurrent, string id)
	{
		string extraClass = "boostButton";
		string jsCall = "dalvevikUIBuilder.UIHandler";
		string val = "boost_" + id;
		extraClass += " boostButton" + column.ToString();
		if (isCurrent == true)
		{
			jsCall = string.Empty;
			val = string.Empty;
			extraClass += "Selected";
		}
		return "<div class=\"" + extraClass + "\" value=\"" + val + "\" onmousedown=\"" + jsCall + "\">" + text + "</div>";
	}
	
	/// <summary>
	/// Builds one repair button div. A row at exactly 100 percent gets repairButtonNA with no
	/// handler or value and is never shown as current; otherwise the current repair row adds
	/// repairButtonCurrent and keeps its handler.
	/// </summary>
	private string RepairButtonHelper(string text, int percent, bool isCurrent, string id)
	{
		string extraClass = "repairButton";
		string jsCall = "dalvevikUIBuilder.UIHandler";
		string val = "repair_" + id;

		if (percent == 100)
		{
			jsCall = string.Empty;
			val = string.Empty;
			extraClass += " repairButtonNA";
			isCurrent = false;
		}
		if (isCurrent == true)
		{
			extraClass += " repairButtonCurrent";
		}

		return "<div class=\"" + extraClass + "\" value=\"" + val + "\" onmousedown=\"" + jsCall + "\">" + text + "</div>";
	}

	/// <summary>
	/// Refreshed on each DrawShieldFreqChange call from whether a frequency change is pending.
	/// </summary>
	private bool canUseShieldFreqChange = false;

	/// <summary>
	/// Draws the shield modulation control and handles its button, returning false only when the
	/// interface has no shield. While nextShieldFrequency is 0 or more a change is pending: the
	/// button shows the seconds left, turns grey and is disabled, and the status reads Modulating
	/// instead of Ready.
	/// </summary>
	public bool DrawShieldFreqChange(bool hideUI, dalvevikInterface targetInterface, bool leftOrientation, float xScale, float yScale, Rect containerRect, int buttonID)
	{		
		float fontSize = 30f * xScale;

		dalvevikShield shield = targetInterface.GetTheShield();

		if (shield == null)
		{
			return false;
		}
		
		int freq = shield.shieldFrequency;
		string shieldName = dalvevikShield.ShieldFrequency(freq);
		string freqLabel = "Shield Freq - " + shieldName;
		// The left-side layout uses the shorter Shield prefix.
		if (leftOrientation == true)
		{
			freqLabel = "Shield - " + shieldName;
		}		
		
		string buttonLabel = "Modulate";
		
		Color blue = dalvevikUIHelper.colorBlue;
		Color green = dalvevikUIHelper.colorGreen;
		
		int nextFreq = shield.nextShieldFrequency;

		string rechargeLabel = "Ready";
		if (nextFreq >= 0)
		{
			green = new Color(0.3f, 0.3f, 0.3f, 1f);
			buttonLabel = shield.timeToChangeFrequencyLeft.ToString("0.0") + "s";
			canUseShieldFreqChange = false;
			rechargeLabel = "Modulating";
		}
		else
		{
			canUseShieldFreqChange = true;
		}

		uiBuilder.DisplayFunction(0, dalvevikUIBuilder.FunctionType.Default, 
			canUseShieldFreqChange, "componentButtonID_" + buttonID.ToString(), 
			freqLabel, buttonLabel, 
			rechargeLabel, string.Empty, null, string.Empty, null);

		// A press starts a change only while none is pending.
		if (uiBuilder.InputDown("buttonid_" + buttonID.ToString(), true) && canUseShieldFreqChange == true)
		{
			ConsoleShieldFreqChange(targetInterface, true);
		}

		return true;
	}

	/// <summary>
	/// Starts a shield frequency change unless there is no shield or a change is already pending,
	/// playing the button sound first when playSound is set.
	/// </summary>
	public void ConsoleShieldFreqChange(dalvevikInterface targetInterface, bool playSound)
	{		
		dalvevikShield shield = targetInterface.GetTheShield();
		if (shield == null)
		{
			return;
		}
		if (shield.nextShieldFrequency >= 0)
		{
			return;
		}

		if (playSound == true)
		{
			parentConsole.PlayButtonPress();
		}

		shield.ModulateShield();
	}

} // <--- ConsoleEngineering
