using UnityEngine;
using System.Collections.Generic;

// The chat and the log. Log lines (AddLogMessage, AddErrorMessage) go to the HUD's #logConsole, chat lines to
// #chatScroller and the channel buttons to #chatChannels. Typed lines go to the room by RPC, or run a slash command
// (/spawn, /loadgmscript, /loadex).
public class dalvevikChat : MonoBehaviour
{
	public bool displayPopup;
	// 0: everyone in the room, 1: the crew of this ship
	public int currentChannel;
	public static string[] channelNames = { "All", "Ship" };
	public ConsoleLog log = new ConsoleLog();
	public ConsoleLog chatLog = new ConsoleLog();

	private List<string> receivedIDs = new List<string>();
	private bool changed;
	private PowerUI.Element shownIn;

	public static dalvevikChat GetSceneChat()
	{
		GameObject go = dalvevikSceneController.GetSceneControllerGameObject();
		if (go == null) return null;
		return go.GetComponent<dalvevikChat>();
	}

	public static string Escape(string s)
	{
		return s.Replace("<", "&lt;").Replace(">", "&gt;");
	}

	public void AddLogMessage(string s)
	{
		Debug.Log("Log: " + s);
		log.Add(s + "\n");
		changed = true;
	}

	public void AddErrorMessage(string s)
	{
		s = "<span style=\"color:#ff0000\">" + s + "</span>";
		AddLogMessage(s);
		chatLog.Add(s + "\n");
	}

	void Update()
	{
		dalvevikUIBuilder ui = GetComponent<dalvevikUIBuilder>();
		if (ui == null || ui.logConsole == null) return;
		// again when the HUD's page was rebuilt
		if (!changed && shownIn == ui.logConsole) return;
		changed = false;
		shownIn = ui.logConsole;
		ui.SetElement(ui.logConsole, log.GetLog().Replace("\n", "<br>"));
		ui.SetElement(ui.chatScroller, chatLog.GetLog().Replace("\n", "<br>"));
		string channels = string.Empty;
		for (int i = 0; i < channelNames.Length; i++)
			channels += "<div class=\"chatButton\"" + (i == currentChannel ? " style=\"color:#ffff00\"" : string.Empty) + " value=\"chatchannel_" + i + "\" onmousedown=\"dalvevikUIBuilder.UIHandler\">" + channelNames[i] + "</div>";
		ui.SetElement(ui.chatChannels, channels);
		ui.UpdateLogScroller(false);
		ui.UpdateChatScroller(false);
	}

	public void SetCurrentChannel(int channel)
	{
		currentChannel = channel;
		changed = true;
	}

	public void HandleChatSend()
	{
		dalvevikUIBuilder ui = GetComponent<dalvevikUIBuilder>();
		if (ui == null || ui.chatText == null) return;
		string s = ui.chatText.value;
		ui.chatText.value = string.Empty;
		if (s != null) ParseMessage(s);
	}

	public void HandleQuickChat()
	{
		dalvevikOptions options = dalvevikOptions.GetSceneOptions();
		options.drawQuickChat = !options.drawQuickChat;
	}

	// A typed line: a slash command, or chat to the current channel.
	public void ParseMessage(string s)
	{
		s = s.Trim();
		if (s == string.Empty) return;

		if (!s.StartsWith("/")) {
			string target = string.Empty;
			if (currentChannel == 1) target = dalvevikGlobalVariables.GetSceneGlobalVariables().Get("teamName");
			dalvevikChatMessage msg = new dalvevikChatMessage("%1: %2", Color.white, dalvevikNetworkController.GetPlayerName(), new Color(0f, 0.78f, 1f), s, Color.white);
			msg.chatMsgID = System.Guid.NewGuid().ToString();
			SendChat(target, msg);
			return;
		}

		string[] parts = s.Split(new char[] {' '}, 2);
		string command = parts[0].ToLower();
		string arg = string.Empty;
		if (parts.Length > 1) arg = parts[1].Trim();

		if (command == "/spawn") {
			Spawn(arg);
		} else if (command == "/loadgmscript") {
			dalvevikGameService.GetSceneGameService().LoadGMScript(arg);
		} else if (command == "/loadex") {
			dalvevikGlobalVariables.GetSceneGlobalVariables().LoadEx(arg, this);
		} else {
			AddErrorMessage("Unknown command: " + Escape(command));
		}
	}

	// Sends a chat line to everyone in the room (target "") or to the crew of one ship (its team name).
	public void SendChat(string target, dalvevikChatMessage msg)
	{
		dalvevikNetworkController net = dalvevikNetworkController.GetSceneNetworkController();
		if (net.InRoom()) net.SendRPC("RPCChat", dalvevikNetworkController.NetworkTarget.All, new object[] { target, msg.chatMsgID, msg.ToHTML() });
		else RPCChat(target, msg.chatMsgID, msg.ToHTML());
	}

	// A line seen twice (same chatMsgID) is shown once.
	[RPC]
	void RPCChat(string target, string msgID, string html)
	{
		if (target != string.Empty && target != dalvevikGlobalVariables.GetSceneGlobalVariables().Get("teamName")) return;
		if (msgID != string.Empty) {
			if (receivedIDs.Contains(msgID)) return;
			receivedIDs.Add(msgID);
			if (receivedIDs.Count > 100) receivedIDs.RemoveAt(0);
		}
		chatLog.Add(html + "\n");
		changed = true;
	}

	// "/spawn Red-Solo": the ship appears 1000 ahead of the local ship, facing it, or near the origin.
	void Spawn(string resource)
	{
		if (resource == string.Empty) return;
		if (!resource.Contains("/")) resource = dalvevikGlobalVariables.ResourceFolder(resource) + resource;

		Vector3 pos = Vector3.zero;
		Quaternion rot = Quaternion.identity;
		GameObject player = GameObject.FindGameObjectWithTag("LocalPlayer");
		if (player != null) pos = player.transform.TransformPoint(new Vector3(0f, 0f, 1000f));
		pos = dalvevikAction.GetSceneActionController().CheckSpawnPos(pos);
		if (player != null) rot = Quaternion.LookRotation(player.transform.position - pos);

		string objName = dalvevikGlobalVariables.ColorToRace(resource) + "-" + dalvevikGameType.GetTypeCode(resource) + Random.Range(100, 999);
		objName = objName.Replace("Environment/", string.Empty);
		string data = "{ \"objectName\":\"" + dalvevikGameType.EncodeJSON(objName) + "\", "
			+ "\"findByTag\":\"" + dalvevikGameType.EncodeJSON(dalvevikAI.allTheGoodGuys + "|AIEnemy|AIAlly") + "\", "
			+ "\"aiBehavior\":\"Default\", \"group\":\"gm\" }";

		AddLogMessage("Spawning " + objName);
		dalvevikNetworkController.GetSceneNetworkController().RequestNetworkInstantiate(resource, data, pos, rot);
	}
}
