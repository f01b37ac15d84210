/*
 * Runs scripted game actions and line-based event scripts. Initialize loads default action scripts
 * from a JSON resource into defaultActionList. ParseAction looks up an action id and parses its
 * JSON command list. It then hands the list to the RunActionCommands coroutine, which either
 * pauses or passes each command to ParseCommand for spawning, fleets, nested actions, text,
 * dialogs, scoring and remote object messages. ParseEventScript is a second path: it feeds
 * pipe-separated lines, one per frame, to ProcessEventScriptLine, which can start repeated events
 * through EventIterator. The service references are only filled in by Initialize (called from
 * Start), so ParseAction and ProcessEventScriptLine depend on it having run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// Lives as a component on the scene controller GameObject, which is where GetSceneActionController
/// looks for it.
/// </summary>
public class dalvevikAction: MonoBehaviour {

    /// <summary>
    /// Scene services resolved once in Initialize and shared by every method below: network
    /// requests, global values, chat errors, options and the event/script game service.
    /// </summary>
    dalvevikNetworkController dalvevikNet;
    dalvevikGlobalVariables dalvevikGlobal;
    dalvevikChat chat;
    dalvevikOptions options;
    dalvevikGameService gs;

    bool initialized = false;

    /// <summary>
    /// Maps an action id to its raw JSON script text; ParseAction lets the game type's own
    /// actionList override these entries.
    /// </summary>
    Dictionary<string, string> defaultActionList = new Dictionary<string, string>();

    void Start() {
        if (!initialized) Initialize();
    }

    // Any initialization made after the scene is loaded: call this function to start
    void Initialize() {

        // Get controller and global data objects
        dalvevikNet = dalvevikNetworkController.GetSceneNetworkController();
        dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
        options = dalvevikOptions.GetSceneOptions();
        chat = dalvevikChat.GetSceneChat();
        gs = dalvevikGameService.GetSceneGameService();

        // Populate default action list
        defaultActionList = new Dictionary<string, string>();
        // The resource's JSON root is read as an object whose "actions" array holds entries with
        // an "id" and a "script" string.
        TextAsset ta = Resources.Load("json/default-actions") as TextAsset;
        Dictionary<string, object> data = Json.Deserialize(ta.text) as Dictionary<string, object>;
        List<object> actions = dalvevikGameType.GetList(data, "actions");
        if (actions != null) {
            for (int i = 0; i < actions.Count; i++) {
                Dictionary<string, object> dict = actions[i] as Dictionary<string, object>;

                string actionId = dalvevikGameType.GetString(dict, "id");
                string actionScript = dalvevikGameType.GetString(dict, "script");

                // Entries whose id comes back empty are skipped and never reach the list.
                if (actionId == string.Empty) continue;
                // A repeated id replaces the earlier script, so the last entry with a given id
                // wins; only the first addition of each id is logged.
                if (defaultActionList.ContainsKey(actionId)) defaultActionList[actionId] = actionScript;
                else {
                    Debug.Log("Adding Default Action: (" + actionId + ")\n" + actionScript);
                    defaultActionList.Add(actionId, actionScript);
                }
            }

        }

    }

    /// <summary>
    /// StopAllCoroutines acts on this component, so it halts every RunActionCommands,
    /// ParseEventScript and EventIterator coroutine started here, including pauses still waiting.
    /// </summary>
    public void StopAllActions() {
        Debug.Log("StopAllActions");
        StopAllCoroutines();
    }

    /// <summary>
    /// Returns null when there is no scene controller GameObject; GetComponent also yields null if
    /// that object lacks this component.
    /// </summary>
    public static dalvevikAction GetSceneActionController() {
        GameObject gameController = dalvevikSceneController.GetSceneControllerGameObject();
        if (gameController == null) return null;
        dalvevikAction dalvevikAc = gameController.GetComponent<dalvevikAction>();
        return dalvevikAc;
    }

    /// <summary>
    /// Resolves the location only when the game type uses a map; otherwise a null location reaches
    /// ParseAction, which turns off the location check in RunActionCommands and makes Owner- spawns
    /// and owner fleets return early.
    /// </summary>
    public void ParseActionAtCurrentLocation(string actionid) {
        dalvevikGameType gameType = dalvevikGlobal.GetGameType();

        dalvevikLocation currentLocation = null;
        if (gameType.useMap && gameType.map != null) {
            string coords = dalvevikGlobal.currentCoords;
            currentLocation = gameType.map.FindLocation(coords);
        }

        ParseAction(actionid, gameType, currentLocation);
    }

    /// <summary>
    /// Resolves an action id to a script, wraps and parses it as a JSON array, then starts a
    /// coroutine to run it; ParseCommand's "action" command calls back here, so actions can chain.
    /// </summary>
    public void ParseAction(string actionid, dalvevikGameType currentGameType, dalvevikLocation currentLocation) {
        // first we check to see if we're still in the room, if not we exit out
        if (!dalvevikNet.InRoom()) return;

        // Make sure there's an actionid
        if (actionid == string.Empty) return;

        // Make sure there's a gameType
        if (currentGameType == null) return;

        // Make sure there's an actionList
        if (currentGameType.actionList == null) return;
        // Even an action that exists only in defaultActionList is dropped when the game type's own
        // list is empty.
        if (currentGameType.actionList.Count <= 0) return;

        string currentActionString = string.Empty;

        // Check defaultActionList for action
        if (defaultActionList.ContainsKey(actionid)) {
            // The default script is taken first so that a game type entry with the same id can
            // overwrite it below.
            currentActionString = defaultActionList[actionid];
        }

        // Check gameType's action list
        if (currentGameType.actionList.ContainsKey(actionid)) {
            // Game type entries win: if both lists define the same id, the game type's script is
            // the one run.
            currentActionString = currentGameType.actionList[actionid];
        }

        // If there's no matching action it dies
        if (currentActionString == string.Empty) {
            if (dalvevikGlobalVariables.IsUnityEditor()) Debug.Log("Action not found: " + actionid);
            return;
        }

        if (dalvevikGlobalVariables.IsUnityEditor()) Debug.Log("ParseAction: " + actionid);

        // Lets a script be a single command object; {"command":"pause","time":2} becomes
        // [{"command":"pause","time":2}], so both forms deserialize to a List<object>.
        if (!currentActionString.StartsWith("[")) currentActionString = "[" + currentActionString + "]";

        List<object> actionList = null;
        try {
            // Exceptions are swallowed; a null result covers malformed JSON and reports one chat
            // error naming the action id.
            actionList = Json.Deserialize(currentActionString) as List<object>;
        } catch { }

        if (actionList == null) {
            chat.AddErrorMessage("Action script error: " + actionid);
            return;
        }

        // Nothing to do here
        if (actionList.Count <= 0) return;

        // Coroutine version
        StartCoroutine(RunActionCommands(actionList, currentGameType, currentLocation));
    }

    /// <summary>
    /// Runs commands in order, taking at least one frame per command, and re-checks the stop
    /// conditions before each command, so a long script ends early when they change.
    /// </summary>
    IEnumerator RunActionCommands(List<object> commands, dalvevikGameType currentGameType, dalvevikLocation currentLocation) {
        // Iterate through each of the script commands
        for (int count = 0; count < commands.Count; count ++) {

            // first we check to see if we're still in the room, if not we exit out
            if (!dalvevikNet.InRoom()) break;

            // When a location was given and the player's coords have moved away from it, the
            // remaining commands are dropped.
            if (currentLocation != null && dalvevikGlobal.currentCoords != currentLocation.coords) break;
            
            Dictionary<string, object> currentCommand = commands[count] as Dictionary<string, object>;

            string command = dalvevikGameType.GetString(currentCommand, "command").ToLower() as string;

            if (command == "pause") {
                float time = dalvevikGameType.GetFloat(currentCommand, "time");

                // Random pause bounds are clamped to 0..3600 seconds and swapped if given in
                // reverse order.
                float min = Mathf.Clamp(dalvevikGameType.GetFloat(currentCommand, "min"), 0, 3600);
                float max = Mathf.Clamp(dalvevikGameType.GetFloat(currentCommand, "max"), 0, 3600);
                if (min > max) {
                    float temp = min;
                    min = max;
                    max = temp;
                }

                // When either bound is set it replaces "time"; float Random.Range includes both
                // ends, so min 2 and max 5 wait between 2 and 6 seconds. With both at 0 the fixed
                // "time" value is used.
                if (min != 0 || max != 0) time = Random.Range(min, max + 1);

                yield return new WaitForSeconds(time);
            } else {
                ParseCommand(currentCommand, currentGameType, currentLocation);
            }

            // Adds one more frame after every command, pauses included, so consecutive commands
            // never run in the same frame.
            yield return null;
        }
    }

    /// <summary>
    /// Reads every field any command might use up front, then runs the matching block; the blocks
    /// are independent ifs, and an early return inside one ends the whole call.
    /// </summary>
    void ParseCommand(Dictionary<string, object> currentCommand, dalvevikGameType currentGameType, dalvevikLocation currentLocation) {
        // The player's ship type drives the Friend and Enemy substitutions in the spawn and fleet
        // blocks and the prefix/type test in the action block.
        string shipType = dalvevikGlobal.Get("shipType");

        string command = dalvevikGameType.GetString(currentCommand, "command").ToLower() as string;

        if (dalvevikGlobalVariables.IsUnityEditor()) Debug.Log("Executing Command: " + command);

        string resource = dalvevikGameType.GetString(currentCommand, "resource") as string;
        string objectName = dalvevikGameType.GetString(currentCommand, "name") as string;
        string deathAction = dalvevikGameType.GetString(currentCommand, "deathaction") as string;
        string groupDeathAction = dalvevikGameType.GetString(currentCommand, "groupdeathaction") as string;
        string despawnAction = dalvevikGameType.GetString(currentCommand, "despawnaction") as string;
        string customAction = dalvevikGameType.GetString(currentCommand, "customaction") as string;
        string waypointAction = dalvevikGameType.GetString(currentCommand, "waypointaction") as string;
        string waypointList = dalvevikGameType.GetString(currentCommand, "waypointlist") as string;
        string text = dalvevikGameType.GetString(currentCommand, "text") as string;
        string nameColor = dalvevikGameType.GetString(currentCommand, "namecolor") as string;
        string findByTag = dalvevikGameType.GetString(currentCommand, "findbytag") as string;
        string position = dalvevikGameType.GetString(currentCommand, "position") as string;
        string rotation = dalvevikGameType.GetString(currentCommand, "rotation") as string;
        string behavior = dalvevikGameType.GetString(currentCommand, "behavior") as string;
        string group = dalvevikGameType.GetString(currentCommand, "group").ToLower() as string;
        string action = dalvevikGameType.GetString(currentCommand, "action") as string;
        string targetName = dalvevikGameType.GetString(currentCommand, "targetname") as string;
        string status = dalvevikGameType.GetString(currentCommand, "status").ToLower() as string;
        string style = dalvevikGameType.GetString(currentCommand, "style").ToLower() as string;
        float distance = dalvevikGameType.GetFloat(currentCommand, "distance");
        int count = dalvevikGameType.GetInt(currentCommand, "count");

        // A missing or zero count means one, so a spawn command always creates at least one
        // object.
        if (count == 0) count = 1;

        // ***** SPAWN *****
        if (command == "spawn") {
            if (dalvevikGlobalVariables.IsUnityEditor()) Debug.Log("resource: " + resource);

            // Owner- takes the current location's race; nothing spawns without a location or with
            // an empty or Neutral race. Replace swaps every occurrence, not only the leading one.
            if (resource.StartsWith("Owner-")) {
                if (currentLocation == null) return;
                if (currentLocation.race == string.Empty) return;
                if (currentLocation.race == "Neutral") return;
                resource = resource.Replace("Owner-", currentLocation.race + "-");
            } else if (resource.StartsWith("Friend-")) {
                // Friend- takes the part of shipType before the first hyphen, e.g. a shipType
                // starting "Blue-" turns Friend-Seeker into Blue-Seeker.
                string[] resParts = shipType.Split(new char[] {'-'});
                resource = resource.Replace("Friend-", resParts[0] + "-");
            } else if (resource.StartsWith("Enemy-")) {
                // Enemy pairs are Yellow/Red and Green/Blue; a Hive ship faces White, and any
                // other ship type faces Hive.
                if (shipType.StartsWith("Yellow-")) resource = resource.Replace("Enemy-", "Red-");
                else if (shipType.StartsWith("Red-")) resource = resource.Replace("Enemy-", "Yellow-");
                else if (shipType.StartsWith("Green-")) resource = resource.Replace("Enemy-", "Blue-");
                else if (shipType.StartsWith("Blue-")) resource = resource.Replace("Enemy-", "Green-");
                else if (shipType.StartsWith("Hive-")) resource = resource.Replace("Enemy-", "White-");
                else resource = resource.Replace("Enemy-", "Hive-");
            } else if (resource.StartsWith("OwnerEnemy-")) {
                if (currentLocation == null) return;
                if (currentLocation.race == string.Empty) return;
                if (currentLocation.race == "Neutral") return;
                if (dalvevikGlobalVariables.IsUnityEditor()) Debug.Log("currentLocation.race: " + currentLocation.race);
                // Uses the same pairings keyed on the location's race; Hive or Alien owners face
                // White, and any unlisted race faces Hive.
                if (currentLocation.race == "White") {
                    resource = resource.Replace("OwnerEnemy-", "Hive-");
                } else if (currentLocation.race == "Yellow") {
                    resource = resource.Replace("OwnerEnemy-", "Red-");
                } else if (currentLocation.race == "Red") {
                    resource = resource.Replace("OwnerEnemy-", "Yellow-");
                } else if (currentLocation.race == "Green") {
                    resource = resource.Replace("OwnerEnemy-", "Blue-");
                } else if (currentLocation.race == "Blue") {
                    resource = resource.Replace("OwnerEnemy-", "Green-");
                } else if (currentLocation.race == "Hive" || currentLocation.race == "Alien") {
                    resource = resource.Replace("OwnerEnemy-", "White-");
                } else {
                    resource = resource.Replace("OwnerEnemy-", "Hive-");
                }
            }

            // The White- and Hive- names produced above become Ship- and Alien- resource names;
            // e.g. Owner-Seeker at a Hive location becomes White-Seeker, then Ship-Seeker, then
            // Ship-Thing-Seeker at the next step.
            if (resource.StartsWith("White-")) resource = resource.Replace("White-", "Ship-");
            if (resource.StartsWith("Hive-")) resource = resource.Replace("Hive-", "Alien-");

            if (resource.EndsWith("-Seeker")) resource = resource.Replace("-Seeker", "-Thing-Seeker");

            if (resource == "Transport") resource = "TransportShip";
            if (resource == "Alien-Torpedo") resource = "AlienBomb";

            // Bare names get their folder prefixed by ResourceFolder; names that already contain a
            // slash are used as given.
            if (!resource.Contains("/")) resource = dalvevikGlobalVariables.ResourceFolder(resource) + resource;

            for (int i = 0; i < count; i ++) {
                // With no position and no positive distance, 10000 is used; distance keeps that
                // value for the later loop passes.
                if (distance <= 0 && position == string.Empty) distance = 10000;
                Vector3 pos = dalvevikGameType.PosByDistance(distance);
                // An explicit position string overrides the distance-based point for every spawned
                // copy.
                if (position != string.Empty) {
                    pos = dalvevikGameType.ParsePosition(position, true);
                } 

                Quaternion rot = Quaternion.identity;
                if (rotation != string.Empty) rot = dalvevikGameType.ParseRotation(rotation, true);

                string typecode = dalvevikGameType.GetTypeCode(resource);

                string objName = objectName as string;
                // An empty name or "AUTO" in any case gets a generated name: race, type code and
                // an int Random.Range number from 100 to 998.
                if (objName == string.Empty || objName.ToUpper() == "AUTO") {
                    objName = dalvevikGlobalVariables.ColorToRace(resource) + "-" + typecode + Random.Range(100, 999);
                }
                objName = objName.Replace("Environment/", string.Empty);

                // Normalizes "spacestation" in any case to the SpaceStation spelling.
                if (findByTag.ToLower() == "spacestation") findByTag = "SpaceStation";
                // Without a findbytag field, spawned objects search the good-guy list joined with
                // AIEnemy and AIAlly, separated by "|".
                string findby = dalvevikAI.allTheGoodGuys + "|AIEnemy|AIAlly";
                if (findByTag != string.Empty) findby = findByTag;

                string thisBehavior = "Default";
                if (behavior != string.Empty) thisBehavior = behavior;

                // The spawn settings travel as a hand-built JSON object string alongside the
                // position and rotation; each value passes through EncodeJSON before it is quoted.
                dalvevikNet.RequestNetworkInstantiate(resource, "{ "
                                                 + "\"objectName\":\"" + dalvevikGameType.EncodeJSON(objName) + "\", "
                                                 + "\"namecolor\":\"" + dalvevikGameType.EncodeJSON(nameColor) + "\", "
                                                 + "\"findByTag\":\"" + dalvevikGameType.EncodeJSON(findby) + "\", "
                                                 + "\"aiBehavior\":\"" + dalvevikGameType.EncodeJSON(thisBehavior) + "\", "
                                                 + "\"targetname\":\"" + dalvevikGameType.EncodeJSON(targetName) + "\", "
                                                 + "\"deathaction\":\"" + dalvevikGameType.EncodeJSON(deathAction) + "\", "
                                                 + "\"groupdeathaction\":\"" + dalvevikGameType.EncodeJSON(groupDeathAction) + "\", "
                                                 + "\"despawnaction\":\"" + dalvevikGameType.EncodeJSON(despawnAction) + "\", "
                                                 + "\"customaction\":\"" + dalvevikGameType.EncodeJSON(customAction) + "\", "
                                                 + "\"waypointaction\":\"" + dalvevikGameType.EncodeJSON(waypointAction) + "\", "
                                                 + "\"waypointlist\":\"" + dalvevikGameType.EncodeJSON(waypointList) + "\", "
                                                 + "\"group\":\"" + dalvevikGameType.EncodeJSON(group) + "\" "
                                                 + " }" , pos, rot);
            }
        }

        // ***** FLEET *****
        if (command == "fleet") {
            string prefix = dalvevikGameType.GetString(currentCommand, "prefix") as string;
            // The fleet prefix is lowercased with hyphens removed before Owner/Friend/Enemy are
            // resolved the same way as in spawn; e.g. "Enemy" with a Red- shipType becomes
            // "yellow", then "Yellow".
            prefix = prefix.ToLower().Replace("-", string.Empty);
            if (prefix.StartsWith("owner")) {
                if (currentLocation == null) return;
                if (currentLocation.race == string.Empty) return;
                if (currentLocation.race == "Neutral") return;
                prefix = prefix.Replace("owner", currentLocation.race.ToLower());
            } else if (prefix.StartsWith("friend")) {
                string[] resParts = shipType.Split(new char[] {'-'});
                prefix = prefix.Replace("friend", resParts[0].ToLower());
            } else if (prefix.StartsWith("enemy")) {
                if (shipType.StartsWith("Yellow-")) prefix = prefix.Replace("enemy", "red");
                else if (shipType.StartsWith("Red-")) prefix = prefix.Replace("enemy", "yellow");
                else if (shipType.StartsWith("Green-")) prefix = prefix.Replace("enemy", "blue");
                else if (shipType.StartsWith("Blue-")) prefix = prefix.Replace("enemy", "green");
                else if (shipType.StartsWith("Hive-")) prefix = prefix.Replace("enemy", "white");
                else prefix = prefix.Replace("enemy", "hive");
            }
            // Here the direction is the reverse of spawn: "ship" becomes "white" and "hive"
            // becomes "alien" before capitalizing.
            if (prefix == "ship") prefix = "white";
            if (prefix == "hive") prefix = "alien";
            prefix = dalvevikGlobalVariables.UpperCaseFirstLetter(prefix);
            // A throwaway location carries only the race and size into CreateLocationFleet; e.g.
            // size "x-large" becomes "xlarge", then "Xlarge", then "XLarge".
            dalvevikLocation tempLocation = new dalvevikLocation();
            tempLocation.race = prefix;
            string size = dalvevikGameType.GetString(currentCommand, "size").ToLower().Replace("-", string.Empty) as string;
            size = dalvevikGlobalVariables.UpperCaseFirstLetter(size);
            if (size == "Xlarge") size = "XLarge";
            tempLocation.locationType = size;
            currentGameType.CreateLocationFleet(tempLocation, group);
        }

        // ***** ACTION *****
        if (command == "action") {
            // First we check to see if we have any alternate actions to take
            List<string> actionStrings = new List<string>();

            // Candidates are the plain "action" field plus any non-blank trimmed action0 to
            // action9 fields.
            if (action != string.Empty) actionStrings.Add(action);

            for (int i = 0; i < 10; i ++) {
                string currentActionCounter = "action" + i.ToString();
                string alt = dalvevikGameType.GetString(currentCommand, currentActionCounter).Trim();
                if (alt != string.Empty) actionStrings.Add(alt);
            }

            string prefix = dalvevikGameType.GetString(currentCommand, "prefix") as string;
            prefix = prefix.ToLower().Replace("-", string.Empty);
            if (prefix == "white") prefix = "ship";
            string type = dalvevikGameType.GetString(currentCommand, "type") as string;
            type = type.ToLower();

            bool execute = true;
            // Runs only when the lowercased shipType starts with the prefix and ends with the
            // type; an empty prefix or type skips that test.
            if (prefix != string.Empty && !shipType.ToLower().StartsWith(prefix)) execute = false;
            if (type != string.Empty && !shipType.ToLower().EndsWith(type)) execute = false;

            if (!execute) {
                string alt = dalvevikGameType.GetString(currentCommand, "else").ToLower() as string;
                // On a mismatch the lowercased "else" action id runs instead, if one is given.
                if (alt != string.Empty) ParseAction(alt, currentGameType, currentLocation);

            } else {
                int actionsPossible = actionStrings.Count;
                if (actionsPossible > 0) {
                    // Picks uniformly among the candidates; with action, action0 and action3 set
                    // there are three, indexed 0 to 2. With none, the empty action makes
                    // ParseAction return at once.
                    int chosenAction = Random.Range(0, actionsPossible);
                    string newAction = actionStrings[chosenAction];
                    action = newAction;
                }

                // ParseAction starts its own coroutine, so the chosen action runs alongside the
                // current script rather than before its next command.
                ParseAction(action, currentGameType, currentLocation);
            }
        }

        // ***** TEXT *****
        if (command == "text") {
            // The "who" field is passed as the second ShowText argument; a missing or non-positive
            // time defaults to 10.
            string textTimeout = dalvevikGameType.GetString(currentCommand, "who");
            float timeout = dalvevikGameType.GetFloat(currentCommand, "time");
            if (timeout <= 0) timeout = 10;

            dalvevikNet.ShowText(text, textTimeout, timeout);
        }

        // ***** DIALOG *****
        if (command == "dialog") {
            // The whole command object is re-serialized and sent to the master client under the
            // "dialog" label.
            string json = Json.Serialize(currentCommand);
            dalvevikNet.SendRPC("RPCSendJSON", dalvevikNetworkController.NetworkTarget.MasterClient, new object[]{ "dialog", json });
        }

        // ***** SCORE *****
        if (command == "score") {
            // With style "screen", an unmatched status still calls SetGameOver but leaves
            // finalGameStatus unchanged; other styles show a success or failure for the two status
            // families and do nothing otherwise.
            if (style == "screen") {
                if (status == "success") {
                    currentGameType.finalGameStatus = "Success";

                } else if (status == "fail" || status == "failure" || status == "failed") {
                    currentGameType.finalGameStatus = "Failure";
                }
                currentGameType.SetGameOver();

            } else {
                if (status == "success") {
                    dalvevikNet.ShowSuccess(string.Empty);

                } else if (status == "fail" || status == "failure" || status == "failed") {
                    dalvevikNet.ShowFailure(string.Empty);

                }
            }
        }

        // ***** AI *****
        if (command == "ai") {
            string prefix = dalvevikGameType.GetString(currentCommand, "prefix") as string;
            string filterBehavior = dalvevikGameType.GetString(currentCommand, "behavior").ToLower() as string;
            bool reset = dalvevikGameType.GetBool(currentCommand, "reset");
            prefix = prefix.ToLower();
            if (prefix == "white") prefix = "ship";
            if (prefix == "hive") prefix = "alien";
            // The appended hyphen makes the prefix match a whole leading name part; e.g. "hive"
            // becomes "alien-" and matches "alien-..." resource names but not "aliens...".
            if (prefix != string.Empty && !prefix.EndsWith("-")) prefix += "-"; // if it isn't empty and doesn't end with a -, add one
            
            ShipConsole sc = ShipConsole.GetSceneShipConsole() as ShipConsole;
            if (sc == null) return;
            
            List<GameObject> goList = sc.fullObjectList;
            foreach (var go in goList) {
                if (go == null) continue;
                
                dalvevikInterface obj = go.GetComponent<dalvevikInterface>() as dalvevikInterface;
                if (obj == null) continue;

                if (prefix != string.Empty) {
                    if (!obj.originalResourceName.ToLower().StartsWith(prefix)) continue;
                }

                if (group != string.Empty) {
                    // The group was lowercased when read, so it matches only objects whose group
                    // is stored exactly in lowercase.
                    if (obj.group != group) continue;
                }

                // The reset message goes out before any behavior message, so one object can
                // receive both.
                if (reset) {
                    Debug.Log("Telling " + obj.GetObjectName() + " to reset.");
                    obj.RemoteSendData("a|c|r");
                }
                
                if (filterBehavior != string.Empty) {
                    // "warpout" sends its own message; other names go through StateFromString, and
                    // states outside the five listed send nothing.
                    if (filterBehavior.ToLower() == "warpout") {
                        obj.RemoteSendData("b|f");
                        
                    } else {
                        dalvevikAI.State t = dalvevikAI.StateFromString(filterBehavior);
                        if (t == dalvevikAI.State.Ignore) {
                            // These are the same codes MsgFilter produces for the ai| words, e.g.
                            // Attack sends what "ai|attack" becomes.
                            obj.RemoteSendData("a|c|i");
                        } else if (t == dalvevikAI.State.Creep) {
                            obj.RemoteSendData("a|c|f");
                        } else if (t == dalvevikAI.State.Attack) {
                            obj.RemoteSendData("a|c|a");
                        } else if (t == dalvevikAI.State.Wander) {
                            obj.RemoteSendData("a|c|w");
                        } else if (t == dalvevikAI.State.Default) {
                            obj.RemoteSendData("a|c|d");
                        }
                    }
                }
            }
        }

        // ***** DESPAWN *****
        if (command == "despawn") {
            string prefix = dalvevikGameType.GetString(currentCommand, "prefix") as string;
            prefix = prefix.ToLower();
            if (prefix == "white") prefix = "ship";
            if (prefix == "hive") prefix = "alien";
            // Same prefix rules as the AI block; name, prefix and group filters all combine, and
            // with none set every listed object that has an interface is despawned.
            if (prefix != string.Empty && !prefix.EndsWith("-")) prefix += "-"; // if it isn't empty and doesn't end with a -, add one
            
            ShipConsole sc = ShipConsole.GetSceneShipConsole() as ShipConsole;
            if (sc == null) return;
            
            List<GameObject> goList = sc.fullObjectList;
            foreach (var go in goList) {
                if (go == null) continue;
                
                dalvevikInterface obj = go.GetComponent<dalvevikInterface>() as dalvevikInterface;
                if (obj == null) continue;

                // Filter by object name
                if (objectName != string.Empty) {
                    // The name must match GetObjectName exactly, including case.
                    if (obj.GetObjectName() != objectName) continue;
                }
                
                if (prefix != string.Empty) {
                    if (!obj.originalResourceName.ToLower().StartsWith(prefix)) continue;
                }

                if (group != string.Empty) {
                    if (obj.group != group) continue;
                }

                obj.RemoteSendData("a|v");
            }
        }

    } // end ParseCommand

    /// <summary>
    /// Waits one frame, then runs the script one line per frame; when an event is passed, its
    /// script replaces eventText and its status tracks progress.
    /// </summary>
    public IEnumerator ParseEventScript(
        dalvevikEventScript es, 
        dalvevikEvent ev, 
        string eventText,
        dalvevikInterface parentInterface, 
        dalvevikInterface currentTargetInterface) {

        yield return null;
        Debug.Log("ParseEventScript");

        string eventScript = eventText;
        
        if (ev != null) eventScript = ev.script;

        // split line
        string[] lines = eventScript.Split(new char[] {'\n'}, System.StringSplitOptions.RemoveEmptyEntries);
        if (lines != null) {
            for (int i = 0; i < lines.Length; i ++) {

                if (ev != null) ev.status = "running line " + (i + 1).ToString() + " of " + lines.Length;

                string currentLine = lines[i].Trim();
                
                ProcessEventScriptLine(es, ev, currentLine, parentInterface, currentTargetInterface);

                yield return null;
            }
            if (ev != null) ev.status = "ran";
        }
    }


    /// <summary>
    /// The first pipe-separated field selects the verb; "ex", "targetex" and "targetchat" forward
    /// the whole line unchanged, while other verbs reshape it first.
    /// </summary>
    public void ProcessEventScriptLine(
        dalvevikEventScript es, 
        dalvevikEvent ev, 
        string currentLine,
        dalvevikInterface parentInterface, 
        dalvevikInterface currentTargetInterface) {

        if (currentLine == string.Empty) return;
        // Lines starting with "#" are comments.
        if (currentLine.StartsWith("#")) return;

        string[] values = currentLine.Split(new char[] {'|'});

        if (values == null) return;
        if (values.Length <= 0) return;

        if (dalvevikGlobalVariables.IsUnityEditor()) Debug.Log(currentLine);

        if (values[0] == "spawn") {
            // A spawn line needs eight fields: ParseSpawn reads values[1] to values[7].
            if (values.Length < 8) {
                chat.AddErrorMessage("Not enough parameters to spawn.");
                
            } else {
                ParseSpawn(currentLine, values);
            }
        } else if (values[0] == "event") {

            // Reads event|script|event|iterations|delay; e.g. "event|this|boom|3|2" runs boom
            // three times, starting a pass every 2 seconds.
            string scriptname = string.Empty;
            if (values.Length > 1) scriptname = values[1];

            string eventname = string.Empty;
            if (values.Length > 2) eventname = values[2];

            int iterations = 1;
            if (values.Length > 3) iterations = dalvevikGlobalVariables.CheckInt(values[3]);

            float postDelay = 0.0f;
            if (values.Length > 4) postDelay = dalvevikGlobalVariables.CheckFloat(values[4]);

            dalvevikEventScript callingScript = es;
            
            // "this", an empty name or an unknown script name all fall back to the calling script
            // es.
            if (scriptname != "this" && gs.scriptList.ContainsKey(scriptname)) {
                callingScript = gs.scriptList[scriptname];

            }

            // callingScript is es unless the name matched a known script.
            if (callingScript == null) {
                chat.AddErrorMessage("Event Script Null");

            } else if (!callingScript.eventList.ContainsKey(eventname)) {
                chat.AddErrorMessage("Event not found: " + eventname);

            } else {
                dalvevikEvent theEvent = callingScript.eventList[eventname] as dalvevikEvent;
                // The calling event is passed along so that the repeats report their status on it.
                StartCoroutine(EventIterator(callingScript, ev, parentInterface, currentTargetInterface, theEvent, iterations, postDelay));

            }
        } else if (values[0] == "ex") {
            if (parentInterface != null) {
                parentInterface.RemoteSendData(currentLine);
            }
            
        } else if (values[0] == "targetex") {
            if (currentTargetInterface != null) {
                currentTargetInterface.RemoteSendData(currentLine);
            }

        } else if (values[0] == "targetmsg") {
            // Substring(10) drops the ten characters of "targetmsg|"; e.g. "targetmsg|ai|attack"
            // leaves "ai|attack", which MsgFilter turns into "a|c|a".
            string msg = currentLine.Substring(10);
            // Let's replace common targeting AI messages
            msg = MsgFilter(msg);
            if (currentTargetInterface != null) {
                currentTargetInterface.RemoteSendData(msg);
            }
            
        } else if (values[0] == "targetchat") {
            string target = dalvevikGlobal.Get("teamName");
            // Chat goes to the team name unless a target interface is set, in which case it goes
            // to that object's ID.
            if (currentTargetInterface != null) target = currentTargetInterface.ObjectID();
            dalvevikNet.SendMsgFromScript(target, currentLine);
            
        } else if (values[0] == "tagmsg") {
            string tag = values[1];
            // Removes the "tagmsg|tag|" part, leaving the message; Replace removes every
            // occurrence of it in the line.
            string removeMsg = "tagmsg|" + tag + "|";
            string msg = currentLine.Replace(removeMsg, string.Empty);
            int max = 9999;
            // A number after AIEnemy caps the recipients; e.g. "tagmsg|AIEnemy3|ai|attack" finds
            // objects tagged AIEnemy and sends "a|c|a" to at most three of them.
            if (tag.StartsWith("AIEnemy")) {
                string fulltag = tag.Replace("AIEnemy", string.Empty);
                tag = "AIEnemy";
                if (fulltag != string.Empty) max = dalvevikGlobalVariables.CheckInt(fulltag);
            }

            // Let's replace common targeting AI messages
            msg = MsgFilter(msg);

            GameObject[] sceneObjectsByTag = GameObject.FindGameObjectsWithTag(tag);
            int count = sceneObjectsByTag.Length;
            // A cap of zero or below leaves count at the number of tagged objects found.
            if (max > 0 && max < count) count = max;

            if (sceneObjectsByTag != null) {
                int sentCounter = 0;
                for (int i = 0; i < sceneObjectsByTag.Length; i ++) {
                    GameObject go = sceneObjectsByTag[i];
                    if (go == null) continue;

                    dalvevikInterface iface = go.GetComponent<dalvevikInterface>() as dalvevikInterface;
                    if (iface == null) continue;
                    
                    iface.RemoteSendData(msg);

                    sentCounter ++;
                    // Only objects that had an interface and received the message count toward the
                    // cap.
                    if (sentCounter >= count) break;
                }
            }

        // EventSystem commands
        } else if (values[0] == "eventserver") {
            // Everything after "eventserver|" is passed on as one string, pipes included.
            string input = currentLine.Replace("eventserver|", string.Empty);
            gs.SendToEventSystem(null, input);

        } else if (values[0] == "loadhtml") {
            string relativepath = values[1];
            string teamName = dalvevikGlobal.Get("teamName");
            // The %TARGETEDSHIPNAME% placeholder becomes the team name; the HTML, CSS and script
            // loaders below apply the same substitution.
            relativepath = relativepath.Replace("%TARGETEDSHIPNAME%", teamName);
            
            gs.LoadHTML(relativepath);

        } else if (values[0] == "loadcss") {
            string relativepath = values[1];
            string teamName = dalvevikGlobal.Get("teamName");
            relativepath = relativepath.Replace("%TARGETEDSHIPNAME%", teamName);

            gs.LoadCSS(relativepath);

        } else if (values[0] == "loadscorehtml") {
            string relativepath = values[1];
            string teamName = dalvevikGlobal.Get("teamName");
            relativepath = relativepath.Replace("%TARGETEDSHIPNAME%", teamName);

            gs.LoadScoreHTML(relativepath);

        } else if (values[0] == "loadscorecss") {
            string relativepath = values[1];
            string teamName = dalvevikGlobal.Get("teamName");
            relativepath = relativepath.Replace("%TARGETEDSHIPNAME%", teamName);
            
            gs.LoadScoreCSS(relativepath);
            
        } else if (values[0] == "executescript") {
            string relativepath = values[1];
            string teamName = dalvevikGlobal.Get("teamName");
            relativepath = relativepath.Replace("%TARGETEDSHIPNAME%", teamName);

            gs.LoadAndExecute(relativepath);
            
        } else {
            if (dalvevikGlobalVariables.IsUnityEditor()) Debug.Log("I don't understand: " + values[0]);
            // Angle brackets are escaped before the unknown verb is shown in chat.
            chat.AddErrorMessage("I don't understand: " + values[0].Replace("<", "&lt;").Replace(">", "&gt;"));
        }
    }

    /// <summary>
    /// Spawns from an event-script line; Ally- takes the local player's colour prefix, and nothing
    /// spawns when no LocalPlayer object exists.
    /// </summary>
    void ParseSpawn(string currentLine, string[] values) {
        string toSpawn = values[1];

        GameObject player = GameObject.FindGameObjectWithTag("LocalPlayer") as GameObject;
        if (toSpawn.StartsWith("Ally-")) {
            if (player != null) {
                // A player name matching none of these prefixes leaves Ally- unchanged in the
                // resource name.
                if (player.name.StartsWith("Ship-")) toSpawn = toSpawn.Replace("Ally-", "Ship-");
                if (player.name.StartsWith("Yellow-")) toSpawn = toSpawn.Replace("Ally-", "Yellow-");
                if (player.name.StartsWith("Red-")) toSpawn = toSpawn.Replace("Ally-", "Red-");
                if (player.name.StartsWith("Green-")) toSpawn = toSpawn.Replace("Ally-", "Green-");
                if (player.name.StartsWith("Blue-")) toSpawn = toSpawn.Replace("Ally-", "Blue-");
            } else {
                return;
            }
        }
        // Shorthand names, matched in any case, map to fixed resource paths.
        if (toSpawn.ToLower() == "soccerball") {
            toSpawn = "Environment/SoccerBall";
        }
        if (toSpawn.ToLower() == "superturret") {
            toSpawn = "Scenarios/Alien-SuperTurret";
        }
        if (toSpawn.ToLower() == "mothership") {
            toSpawn = "Alien-Mothership";
        }
        if (toSpawn.ToLower() == "point") {
            toSpawn = "Scenarios/Point";
        }
        if (!toSpawn.Contains("/")) toSpawn = dalvevikGlobalVariables.ResourceFolder(toSpawn) + toSpawn;

        Vector3 position = dalvevikGameType.ParsePosition(values[3], false);
        Quaternion rotation = dalvevikGameType.ParseRotation(values[4], false);

        // A "r" in the third field makes the position relative to the player; TransformPoint
        // applies the player's position, rotation and scale.
        if (player != null && values[2] == "r") position = player.transform.TransformPoint(position);

        // The spawn point is nudged away from nearby colliders before the network request.
        position = CheckSpawnPos(position);

        string typecode = dalvevikGameType.GetTypeCode(toSpawn);

        // The generated name takes the same form as spawn's AUTO name: race, type code and a
        // number from 100 to 998.
        string objName = dalvevikGlobalVariables.ColorToRace(toSpawn) + "-" + typecode + Random.Range(100, 999);
        objName = objName.Replace("Environment/", string.Empty);
        string group = values[5];
        string nameColor = values[6];
        string findBy = values[7];

        // Unlike the JSON in the spawn command, this payload is newline-separated text: a marker,
        // the full script line, then name, group, findBy and nameColor in that order.
        string data = "***GMSPAWN***\n";
        data = data + currentLine + "\n";
        data = data + objName + "\n";
        data = data + group + "\n";
        data = data + findBy + "\n";
        data = data + nameColor + "\n";
        
		dalvevikNet.RequestNetworkInstantiate(toSpawn, data, position, rotation);

    }

    /// <summary>
    /// Starts each pass as its own coroutine and then waits postDelay, so a pass whose script runs
    /// longer than the delay overlaps the next. Zero or negative iterations run nothing, and the
    /// status reports that count.
    /// </summary>
    IEnumerator EventIterator(
        dalvevikEventScript es,
        dalvevikEvent callingEvent,
        dalvevikInterface parentInterface,
        dalvevikInterface currentTargetInterface,
        dalvevikEvent eventCalled,
        int iterations,
        float postDelay) {

        yield return null;

        for (int i = 0; i < iterations; i ++) {
            
            // A null event skips every pass without waiting.
            if (eventCalled == null) continue;

            if (callingEvent != null) callingEvent.status = "interation " + (i + 1).ToString() + " of " + iterations.ToString();

            StartCoroutine(ParseEventScript(es, eventCalled, string.Empty, parentInterface, currentTargetInterface));
            
            yield return new WaitForSeconds(postDelay);
        }

        if (callingEvent != null) callingEvent.status = "ran " + iterations.ToString() + " iterations";
    }

    /// <summary>
    /// Matches whole messages case-insensitively; "ai|sleep" and "ai|ignore" give the same code.
    /// </summary>
    string MsgFilter(string msg) {
        string lcase = msg.ToLower();

        if (lcase == "ai|attack") return "a|c|a";
        if (lcase == "ai|creep") return "a|c|f";
        if (lcase == "ai|sleep") return "a|c|i";
        if (lcase == "ai|ignore") return "a|c|i";
        if (lcase == "ai|wander") return "a|c|w";

        // This will catch any non-replaced Target synonyms
        if (lcase.StartsWith("ai|target")) return lcase.Replace("ai|target", "a|c|t");

        return msg;
    }

    /// <summary>
    /// Tries up to 20 points for one with no collider inside a 200-unit sphere. Each retry adds an
    /// int Random.Range offset of -200 to 199 per axis to the last point, so the offsets add up. If
    /// all 20 tries are blocked, the original position is returned.
    /// </summary>
    public Vector3 CheckSpawnPos(Vector3 pos) {
        Vector3 c = pos;
        
        // Iterate through the potential spawn positions, returning the first one that is free
        for (int i = 0; i < 20; i ++) {
            
            if (!Physics.CheckSphere(c, 200)) return c;
            
            c.x += Random.Range(-200, 200);
            c.y += Random.Range(-200, 200);
            c.z += Random.Range(-200, 200);
        }
        
        return pos;
    }
} // public class dalvevikAction
