using System.Collections.Generic;

// Balance factors for one kind of object, keyed by its resource name without folder ("Red-Solo"), from json/config-*:
// {"config":[{"id":"Red-Solo", "range":0.9, "strength":1.2, "coolDown":1}]}. A missing factor is 1.
public class dalvevikConfig
{
	public string id = string.Empty;
	public float range = 1f;
	public float strength = 1f;
	public float coolDown = 1f;

	public dalvevikConfig(Dictionary<string, object> json)
	{
		id = dalvevikGameType.GetString(json, "id");
		if (json.ContainsKey("range")) range = dalvevikGameType.GetFloat(json, "range");
		if (json.ContainsKey("strength")) strength = dalvevikGameType.GetFloat(json, "strength");
		if (json.ContainsKey("coolDown")) coolDown = dalvevikGameType.GetFloat(json, "coolDown");
	}
}
