/*
 * Draws a game-master panel with Unity's immediate-mode GUI in two parts: a list of event scripts
 * and a grid of spawn buttons. Initialize runs once, from Start or Update, to look up the scene's
 * game service, chat, network and action controllers and to fill the spawn columns. Draw depends
 * on those references being set. Picking a script stores its name in the game service, and the
 * same pass then lists that script's events. Picking an event starts the action controller's
 * coroutine for it, and a spawn button sends a /spawn chat command.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ShipConsoleGM : MonoBehaviour
{

  public UIHelper dalvevikUIHelper;

  private dalvevikGameService gs;

  public ShipConsole parentConsole;

  private dalvevikChat chat;

  private dalvevikNetworkController dalvevikNet;

  private dalvevikAction actionController;

  /// <summary>
  /// Keeps Initialize to a single run; InitSpawnList appends to cols, so a second run would list
  /// every ship twice.
  /// </summary>
  private bool initialized = false;

  private List<string> spawnList;

  /// <summary>
  /// Holds one newline-separated string per spawn column, starting with its header. InitSpawnList
  /// appends ship names and DrawSpawn splits them back apart; the index order matches the prefix
  /// checks in InitSpawnList.
  /// </summary>
  private string[]  cols = new string[]
    {
      "Alien-\n", "Ship-\n", "Yellow-\n", "Red-\n", "Green-\n", "Blue-\n"
    };

  
  private void Initialize()
  {

    dalvevikNet = dalvevikNetworkController.GetSceneNetworkController();
    chat = dalvevikChat.GetSceneChat();
    gs = dalvevikGameService.GetSceneGameService();
    actionController = dalvevikAction.GetSceneActionController();
    InitSpawnList();

    initialized = true;
  
  }

  void Start ()
  {
    // Start and Update both call Initialize behind the flag, so whichever runs first does the
    // setup and later frames skip it.
    if(!initialized) Initialize();
  }

  void Update ()
  {
    if(!initialized) Initialize();
  }
  
  /// <summary>
  /// Draws the script panel and then the spawn panel in the same GUI pass; both use references that
  /// Initialize sets.
  /// </summary>
  public void Draw(
    Color currentConsoleColor, 
    float leftSideWidth, 
    float rightSideWidth, 
    dalvevikInterface targetInterface, 
    float xScale, 
    float yScale)
  {

    
    DrawScripts(currentConsoleColor,  leftSideWidth, rightSideWidth, targetInterface, xScale, yScale);
    DrawSpawn(currentConsoleColor,  leftSideWidth, rightSideWidth, targetInterface, xScale, yScale);
  
  }

  public void DrawScripts(
    Color currentConsoleColor, 
    float leftSideWidth, 
    float rightSideWidth, 
    dalvevikInterface targetInterface, 
    float xScale, 
    float yScale)
  {

    // The panel is 600 by 900 reference units, scaled per axis, anchored at the top right inside
    // the right margin plus a gap.
    float listWidth = 600 * xScale;
    float listHeight = 900 * yScale;
    float gap = 10 * xScale;

    Rect listRect = new Rect(
      Screen.width - dalvevikUIHelper.masterMarginRight - listWidth - gap,
      gap,
      listWidth,
      listHeight);
    
    Color solidColor = currentConsoleColor;
    // Tints the shared rounded texture with the console colour at 70% opacity, then resets
    // GUI.color to white so later GUI calls are not tinted.
    solidColor.a = 0.7f;
    GUI.color = solidColor;
    GUI.DrawTexture(listRect, dalvevikUIHelper.roundedRectBlackOn);
    GUI.color = Color.white;


    // Insets the layout area by 10 scaled units on every side so content stays inside the rounded
    // border.
    Rect listRectFudge = new Rect(listRect);
    listRectFudge.x += 10 * xScale;
    listRectFudge.y += 10 * yScale;
    listRectFudge.width -= 20 * xScale;
    listRectFudge.height -= 20 * yScale;

    
    GUILayout.BeginArea(listRectFudge);

    dalvevikUIHelper.GUILayoutLabel("Scripts",dalvevikUIHelper.normalTextCentered);

    GUILayout.Space(10 * yScale);

    int scriptCount = 0;
    // A null script list counts as empty and shows the load hint instead of buttons.
    if(gs.scriptList != null) scriptCount = gs.scriptList.Count;

    if(scriptCount == 0)
    {
      dalvevikUIHelper.GUILayoutLabel("No scripts loaded.\nUse /loadgmscript to load a gm script list.",dalvevikUIHelper.smallText);
    }
    else
    {

      GUILayout.BeginHorizontal();
        
      int i = 0;
      foreach(dalvevikEventScript script in gs.scriptList.Values)
      {

        // Splits the buttons into vertical columns: items 0-4 fill the first, 5-9 the second, and
        // every item from 10 onward the third. With 7 scripts, the second column holds items 5 and
        // 6 and is closed when i reaches 7.
        if(i == 0)
        {
          GUILayout.BeginVertical();
        }

        if(i == 5)
        {
          GUILayout.EndVertical();

          GUILayout.Space(10 * yScale);

          GUILayout.BeginVertical();
        }

        if(i == 10)
        {
          GUILayout.EndVertical();

          GUILayout.Space(10 * yScale);

          GUILayout.BeginVertical();
        }

        string scriptName = script.name;

        if(dalvevikUIHelper.GUILayoutButton(scriptName,dalvevikUIHelper.superSmallTextButton))
        {

          parentConsole.PlayButtonPress();

          SetCurrentScript(scriptName);

        }

        GUILayout.Space(10 * yScale);

        i++;

        // Closes whichever column is open after the last item, so every BeginVertical gets its
        // matching EndVertical.
        if(i == scriptCount)
        {
          GUILayout.EndVertical();
        }
      }

      GUILayout.EndHorizontal();

      // The event list appears only once a script name is stored, and that name is looked up in
      // scriptList directly.
      if(gs.currentScript != string.Empty)
      {
        GUILayout.Space(10 * yScale);

        dalvevikUIHelper.GUILayoutLabel(gs.currentScript + " events",dalvevikUIHelper.normalTextCentered);

        GUILayout.Space(10 * yScale);

        dalvevikEventScript es = gs.scriptList[gs.currentScript];

        foreach(string eventName in es.eventList.Keys)
        {

          dalvevikEvent evt = es.eventList[eventName];
          // Events with display false get no button; a non-empty status is appended to the label,
          // so "Launch" with status "done" shows as "Launch - done".
          if(!evt.display) continue;

          string eventOption = eventName;
          if(evt.status != string.Empty)
          {
            eventOption += " - " + evt.status;
          }

          if(dalvevikUIHelper.GUILayoutButton(eventOption,dalvevikUIHelper.superSmallTextButton))
          {

            parentConsole.PlayButtonPress();

            RunEvent(es,eventName);

          }

          GUILayout.Space(10 * yScale);


        }

      }
    }
    
    
    GUILayout.EndArea();
  
  }

  private void RunEvent(dalvevikEventScript es, string eventName)
  {

    // Returns quietly on a null script or an unknown event name, before anything is logged.
    if(es == null) return;
    if(!es.eventList.ContainsKey(eventName)) return;

    chat.AddLogMessage("Running Event: " + eventName);

    dalvevikEvent evt = es.eventList[eventName];
    if(evt == null) return;


    dalvevikInterface targetInterface = null;

    if(parentConsole != null)
      targetInterface = parentConsole.GetTargetInterface();

    dalvevikInterface selectedInterface = null;

    // The event acts on the GM-selected object, falling back to the target interface's own object
    // when nothing is selected. selectedInterface stays null if that object has no
    // dalvevikInterface.
    if(targetInterface != null)
    {
      GameObject selectedObject = targetInterface.gmSelectedObject;
      if(selectedObject == null && targetInterface != null)
      {
        selectedObject = targetInterface.gameObject;
      }
        
      if(selectedObject != null)
      {
        selectedInterface = selectedObject.GetComponent<dalvevikInterface>();
      }
    }


    // The script runs as a coroutine on this component, so its steps can span frames and stop if
    // this object is deactivated; an empty string is passed as the third argument.
    StartCoroutine(actionController.ParseEventScript(es,evt,string.Empty,targetInterface,selectedInterface));

  }

  /// <summary>
  /// Only stores the name; DrawScripts reads it right after the script buttons, so the new event
  /// list shows in the same GUI pass.
  /// </summary>
  private void SetCurrentScript(string name)
  {

    gs.currentScript = name;

  }


  public void DrawSpawn(
    Color currentConsoleColor, 
    float leftSideWidth, 
    float rightSideWidth, 
    dalvevikInterface targetInterface, 
    float xScale, 
    float yScale)
  {

    // The spawn panel is 740 by 740 scaled units, right-aligned inside the right margin, with its
    // top 400 scaled units above the bottom margin.
    float listWidth = 740 * xScale;
    float listHeight = 740 * yScale;

    Rect listRect = new Rect(
      Screen.width - listWidth - dalvevikUIHelper.masterMarginRight,
      Screen.height - dalvevikUIHelper.masterMarginBottom - 400 * yScale,
      listWidth,
      listHeight);
    
    Color solidColor = currentConsoleColor;
    solidColor.a = 0.7f;
    GUI.color = solidColor;
    GUI.DrawTexture(listRect, dalvevikUIHelper.roundedRectBlackOn);
    GUI.color = Color.white;
    
    // Shifts the origin 20 scaled units into the panel. Each column then gets a 120-unit-wide area
    // that moves right by its own width after each pass, so the six columns sit side by side.
    listRect.x += 20 * xScale;
    listRect.y += 20 * yScale;
    
    Rect listRectFudge = new Rect(listRect);
    listRectFudge.width = 120 * xScale;
    

    for(int col = 0; col < cols.Length; col++)
    {

      GUILayout.BeginArea(listRectFudge);

      // Index 0 is the header such as "Alien-". The last element is the empty string left by the
      // trailing newline, which gets no button.
      string[] vals = cols[col].Split('\n');
      // team keeps the trailing dash, as in "Alien-", so removing it from "Alien-Mothership"
      // leaves "Mothership", which is shown as "Mother". The header label drops the dash and reads
      // "Alien".
      string team = vals[0].Replace("\n",string.Empty);

      dalvevikUIHelper.GUILayoutLabel(vals[0].Replace("-",string.Empty).Replace("\n",string.Empty),dalvevikUIHelper.smallText);

      for(int i = 1; i < vals.Length;i++)
      {

        string shipbutton = vals[i];
        if(shipbutton == string.Empty) continue;

        string shipName = shipbutton.Replace(team,string.Empty).Replace("Mothership","Mother");

        if(dalvevikUIHelper.GUILayoutButton(shipName,dalvevikUIHelper.superSmallTextCenteredButton))
        {

          parentConsole.PlayButtonPress();

          // The full prefixed name goes into the chat command, as in "/spawn Red-Outpost", so
          // spawning goes through chat command parsing.
          chat.ParseMessage("/spawn " + shipbutton);
        }
      }
      
      GUILayout.EndArea();

      listRectFudge.x += listRectFudge.width;
    }

  }

  /// <summary>
  /// Builds the spawn names and appends each to the column whose prefix it matches. "SoccerBall"
  /// matches none, so it stays in spawnList but gets no button. After the loop, cols[0] reads
  /// "Alien-\nAlien-Solo\n…Alien-Mothership\n".
  /// </summary>
  private void InitSpawnList()
  {
    spawnList = new List<string>();

    spawnList.Add("Alien-Solo");
    spawnList.Add("Alien-Duet");
    spawnList.Add("Alien-Trio");
    spawnList.Add("Alien-Quartet");
    spawnList.Add("Alien-Quintet");
    spawnList.Add("Alien-Sentry");
    spawnList.Add("Alien-SentryII");
    spawnList.Add("Alien-Mothership");

    spawnList.Add("Ship-Solo");
    spawnList.Add("Ship-Duet");
    spawnList.Add("Ship-Trio");
    spawnList.Add("Ship-Quartet");
    spawnList.Add("Ship-Quintet");
    spawnList.Add("Ship-Station");
    spawnList.Add("Ship-Outpost");


    spawnList.Add("Yellow-Solo");
    spawnList.Add("Yellow-Duet");
    spawnList.Add("Yellow-Trio");
    spawnList.Add("Yellow-Quartet");
    spawnList.Add("Yellow-Quintet");
    spawnList.Add("Yellow-Station");
    spawnList.Add("Yellow-Outpost");

    spawnList.Add("Red-Solo");
    spawnList.Add("Red-Duet");
    spawnList.Add("Red-Trio");
    spawnList.Add("Red-Quartet");
    spawnList.Add("Red-Quintet");
    spawnList.Add("Red-Station");
    spawnList.Add("Red-Outpost");

    spawnList.Add("Green-Solo");
    spawnList.Add("Green-Duet");
    spawnList.Add("Green-Trio");
    spawnList.Add("Green-Quartet");
    spawnList.Add("Green-Quintet");
    spawnList.Add("Green-Station");
    spawnList.Add("Green-Outpost");

    spawnList.Add("Blue-Solo");
    spawnList.Add("Blue-Duet");
    spawnList.Add("Blue-Trio");
    spawnList.Add("Blue-Quartet");
    spawnList.Add("Blue-Quintet");
    spawnList.Add("Blue-Station");
    spawnList.Add("Blue-Outpost");

    spawnList.Add("SoccerBall");


    for(int i = 0; i < spawnList.Count;i++)
    {
      string ship = spawnList[i];
      if(ship.StartsWith("Alien-"))
      {
        cols[0] += ship + "\n";
      }
      else if(ship.StartsWith("Ship-"))
      {
        cols[1] += ship + "\n";
      }
      else if(ship.StartsWith("Yellow-"))
      {
        cols[2] += ship + "\n";
      }
      else if(ship.StartsWith("Red-"))
      {
        cols[3] += ship + "\n";
      }
      else if(ship.StartsWith("Green-"))
      {
        cols[4] += ship + "\n";
      }
      else if(ship.StartsWith("Blue-"))
      {
        cols[5] += ship + "\n";
      }
    }
  }

}
