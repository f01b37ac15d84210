using System.Collections.Generic;

// An event script: named events, each a "[Name]" line followed by its script lines (the pipe-separated commands of
// dalvevikAction.ProcessEventScriptLine). Events named "_..." get no button on the GM console; other events can still
// run them with "event|this|_name". Lines before the first event are ignored.
public class dalvevikEventScript
{
	public string name;
	public Dictionary<string, dalvevikEvent> eventList = new Dictionary<string, dalvevikEvent>();

	public dalvevikEventScript(string name, string scriptText)
	{
		this.name = name;
		dalvevikEvent ev = null;
		foreach (string raw in scriptText.Split('\n')) {
			string line = raw.Trim();
			if (line.StartsWith("[") && line.EndsWith("]")) {
				ev = new dalvevikEvent();
				ev.name = line.Substring(1, line.Length - 2).Trim();
				ev.display = !ev.name.StartsWith("_");
				eventList[ev.name] = ev;
			} else if (ev != null && line != string.Empty) {
				ev.script += line + "\n";
			}
		}
	}

	public void Reset()
	{
		foreach (dalvevikEvent ev in eventList.Values) ev.status = string.Empty;
	}
}
