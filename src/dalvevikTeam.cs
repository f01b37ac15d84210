using System.Collections.Generic;
using MiniJSON;

// One ship (team) of the room. The room's "teamList" property is a JSON list of teams: [{"teamName":…, "captain":…}, …]
public class dalvevikTeam
{
	public string teamName = string.Empty;
	public string shipType = string.Empty;
	public string captain = string.Empty;
	public string helm = string.Empty;
	public string tactical = string.Empty;
	public string engineering = string.Empty;
	public string science = string.Empty;
	public string deviceid = string.Empty;
	public string shipStatus = string.Empty;
	public string hashedPassword = string.Empty;

	static readonly string[] keys = {"teamName", "shipType", "captain", "helm", "tactical", "engineering", "science", "deviceid", "shipStatus", "hashedPassword"};

	string Field(string key)
	{
		return (string)typeof(dalvevikTeam).GetField(key).GetValue(this);
	}

	public static string ToTeamList(dalvevikTeam[] teams)
	{
		List<object> list = new List<object>();
		foreach (dalvevikTeam team in teams)
		{
			Dictionary<string, object> d = new Dictionary<string, object>();
			foreach (string key in keys)
			{
				if (team.Field(key) != string.Empty) d[key] = team.Field(key);
			}
			list.Add(d);
		}
		return Json.Serialize(list);
	}

	public static dalvevikTeam[] FromTeamList(string teamList)
	{
		List<object> list = string.IsNullOrEmpty(teamList) ? null : Json.Deserialize(teamList) as List<object>;
		if (list == null) return new dalvevikTeam[0];
		dalvevikTeam[] teams = new dalvevikTeam[list.Count];
		for (int i = 0; i < list.Count; i++)
		{
			Dictionary<string, object> d = list[i] as Dictionary<string, object>;
			dalvevikTeam t = new dalvevikTeam();
			foreach (string key in keys)
			{
				typeof(dalvevikTeam).GetField(key).SetValue(t, dalvevikGameType.GetString(d, key));
			}
			teams[i] = t;
		}
		return teams;
	}

	public static dalvevikTeam FindTeam(string teamList, string shipName)
	{
		foreach (dalvevikTeam team in FromTeamList(teamList))
		{
			if (team.teamName == shipName) return team;
		}
		return null;
	}

	public static dalvevikTeam FindTeam(dalvevikNetworkProperties netProp, string teamName)
	{
		if (netProp == null) return null;
		return FindTeam(netProp.GetRoomProperty("teamList"), teamName);
	}

	// the player at a console ("Captain", "helm" …), or "" when it is free (view screens are never held)
	public string AtConsole(string console)
	{
		int i = System.Array.IndexOf(keys, console.ToLower());
		return i < 2 || i > 6 ? string.Empty : Field(keys[i]);
	}

	public bool HasPlayer(string name)
	{
		if (name == string.Empty) return false;
		return captain == name || helm == name || tactical == name || engineering == name || science == name;
	}
}
