/*
 * Holds one parsed game instance and the objects in it. dalvevikInstance.ParseData splits a
 * pipe-delimited record into fixed header fields plus name:value pairs. Each
 * dalvevikInstanceObject parses its own pipe-delimited record and hands back the owning instance
 * id through an out parameter. FindObjectInCoords searches the objects that callers have put into
 * objectList.
 */
using System.Collections.Generic;
using UnityEngine;

public class dalvevikInstance {
	public string instance_id = string.Empty;
	public string gameType=string.Empty;
	public string userName=string.Empty;
	public int state;
	/// <summary>
	/// Rebuilt on every ParseData call, so pairs from an earlier record never carry over.
	/// </summary>
	public Dictionary<string,string> nvp;
	public Dictionary<string,dalvevikInstanceObject> objectList;
	
	public dalvevikInstance(){
		nvp = new Dictionary<string,string>();
		objectList = new Dictionary<string, dalvevikInstanceObject>();
	}

	public void ParseData(string instanceDataString){
		nvp = new Dictionary<string,string>();
		// On an empty string only nvp is cleared; the header fields keep their previous values.
		if(instanceDataString==string.Empty){
			return;
		}
		// Expects at least six fields; indexes 0 and 4 are not read, and a shorter record throws
		// IndexOutOfRangeException.
		string[] split = instanceDataString.Split(new char[]{'|'});
		instance_id = split[1];
		gameType = split[2];
		userName = split[3];
		state = dalvevikGlobalVariables.CheckInt(split[5]);
		for(int i = 6; i<split.Length;i++){
			// Only the first two colon parts are kept, so "hp:10:x" stores hp=10. A part without a
			// colon is skipped, and a repeated name makes Dictionary.Add throw.
			string[] line = split[i].Split(new char[]{':'});
			if(line.Length<2) {
				continue;
			}
			nvp.Add (line[0], line[1]);
		}
	}
	
	public dalvevikInstanceObject FindObjectInCoords(string coords){
		if(objectList==null) return null;
		if(objectList.Count<=0) return null;
		// Exact string match; if several objects share the coords, whichever the dictionary
		// enumerates first is returned.
		foreach(dalvevikInstanceObject o in objectList.Values){
			if(o.currentCoords == coords) return o;
		}
		return null;
	}
	
}


public class dalvevikInstanceObject {
	public string object_id = string.Empty;
	public int state=0;
	public string objectType = string.Empty;
	public string currentCoords=string.Empty;
	public string name = string.Empty;
	public int faction = -1;
	public float health=100.0f;
	public float healthCurrent=100.0f;
	
	public dalvevikInstanceObject(){
		
	}
	
	
	public void ParseData(string objectString, out string instance_id){
		instance_id = string.Empty;
		// Needs nine fields once the prefix is removed; on empty input instance_id comes back
		// empty and the other fields keep their values.
		if(objectString==string.Empty){
			return;
		}
		// Replace removes every occurrence of the prefix, not only a leading one.
		objectString = objectString.Replace("instanceobject|",string.Empty);
		string[] obj = objectString.Split(new char[]{'|'});
		instance_id = obj[0];
		object_id = obj[1];
		objectType = obj[2];
		name = obj[3];
		currentCoords = obj[4];
		faction = dalvevikGlobalVariables.CheckInt(obj[5]);
		state = dalvevikGlobalVariables.CheckInt(obj[6]);
		health = dalvevikGlobalVariables.CheckFloat(obj[7]);
		healthCurrent = dalvevikGlobalVariables.CheckFloat(obj[8]);
		
	}
}
