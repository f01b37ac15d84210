using System.Collections.Generic;

// The local event system fed by dalvevikGameService.SendToEventSystem: triggers that match a message run an action,
// an event-script text.
public class dalvevikEventServer
{
	public class dalvevikEventDocument
	{
		public Dictionary<string, dalvevikEventTrigger> triggerList = new Dictionary<string, dalvevikEventTrigger>();
		public Dictionary<string, dalvevikEventAction> actionList = new Dictionary<string, dalvevikEventAction>();

		// "key|client|text": "action|<name>" runs that action, anything else is matched against the triggers.
		public static bool ParseInput(string s, out string key, out string client, out string text)
		{
			string[] bits = s.Split(new char[] {'|'}, 3);
			key = bits[0];
			client = bits.Length > 1 ? bits[1] : string.Empty;
			text = bits.Length > 2 ? bits[2] : string.Empty;
			return bits.Length > 1;
		}

		public dalvevikEventAction GetAction(string name)
		{
			if (!actionList.ContainsKey(name)) return null;
			return actionList[name];
		}
	}

	public class dalvevikEventAction
	{
		public string script = string.Empty;
	}

	// Matches a client (any when empty) whose text contains the trigger's text.
	public class dalvevikEventTrigger
	{
		public string action = string.Empty;
		public string client = string.Empty;
		public string text = string.Empty;

		public bool Evaluate(string client, string text)
		{
			return (this.client == string.Empty || this.client == client) && text.Contains(this.text);
		}
	}

	// Runs the action's script on the scene's action controller.
	public class dalvevikEventSystemHandler
	{
		public dalvevikEventSystemHandler(dalvevikEventDocument doc, dalvevikEventAction action)
		{
			dalvevikAction ac = dalvevikAction.GetSceneActionController();
			ac.StartCoroutine(ac.ParseEventScript(null, null, action.script, null, null));
		}
	}
}
