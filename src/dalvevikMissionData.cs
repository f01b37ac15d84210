/*
 * Holds one mission's state as a comma-separated record of key, GUID, name, coords and status,
 * parsed by the constructor and rebuilt in that order by ToString.
 */
#pragma warning disable 0219     // Local variable "v" declared but never used
#pragma warning disable 0618     // 'glLocation' is obsolete


public class dalvevikMissionData {

	public string missionKey = string.Empty;
	public string missionGUID = string.Empty;
	public string missionName = string.Empty;
	public string missionCoords = string.Empty;
	public string missionStatus = string.Empty;

	/// <summary>
	/// Missing trailing fields stay empty: "m1,abc" sets only key and GUID; a comma inside a field
	/// shifts the later ones.
	/// </summary>
	public dalvevikMissionData(string currentMissionInfo) {
		string[] mdata = currentMissionInfo.Split(new char[]{','});
		if (mdata == null)
			return;
		if (mdata.Length > 0)
			missionKey = mdata[0];
		if (mdata.Length > 1)
			missionGUID = mdata[1];
		if (mdata.Length > 2)
			missionName = mdata[2];
		if (mdata.Length > 3)
			missionCoords = mdata[3];
		if (mdata.Length > 4)
			missionStatus = mdata[4];
	}
	
	public override string ToString() {
		return missionKey + "," + missionGUID + "," + missionName + "," + missionCoords + "," + missionStatus;
	}
}
