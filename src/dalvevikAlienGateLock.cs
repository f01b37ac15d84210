/*
 * A lock object that paints every renderer under its Model child in the capture color of the alien
 * gate. UpdateColor runs once when the object initializes and then every updateColor seconds. It
 * reads the faction stored in the current instance under the current coordinates. When that
 * faction is negative, it asks the first matching AlienGate in the scene for its faction, and it
 * leaves the colors unchanged when neither source gives a faction. Rotation runs only on the
 * master client.
 */
using UnityEngine;

public class dalvevikAlienGateLock : MonoBehaviour {
	
	public Vector3 rotateSpeed;
	public Material[] raceMaterial;
	
	// Private variables
	
	bool initialized = false;
	
	dalvevikGlobalVariables dalvevikGlobal = null;
	dalvevikAudioController dalvevikAudio = null;
	dalvevikNetworkController dalvevikNet = null;
	dalvevikNetworkProperties dalvevikNetProp = null;
	
	dalvevikGameService gs = null;
	PhotonView pv = null;
	MeshRenderer[] mrs = null;
	/// <summary>
	/// Copies of raceMaterial with their texture scale set to 0.9, so the tiling change stays on
	/// these copies and leaves the assigned materials untouched.
	/// </summary>
	Material[] raceMatCopy;
	
	int currentFaction = -1;
	float updateColor = 5.0f;
	/// <summary>
	/// Starts at 0, so the first Update refreshes the color again right after Initialize.
	/// </summary>
	float updateColorLeft = 0.0f;
	
	void Initialize() {
		
		dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
		dalvevikAudio = dalvevikAudioController.GetSceneAudioController();
		dalvevikNet = dalvevikNetworkController.GetSceneNetworkController();
		dalvevikNetProp = dalvevikNetworkProperties.GetSceneNetworkProperties();
		gs = dalvevikGameService.GetSceneGameService();
		
		Transform ID = this.transform.Find("Model");
		mrs = ID.GetComponentsInChildren<MeshRenderer>();
		
		raceMatCopy = new Material[raceMaterial.Length];
		for (int i=0; i<raceMatCopy.Length; ++i) {
			raceMatCopy[i] = new Material(raceMaterial[i]);
			raceMatCopy[i].mainTextureScale = new Vector2(0.9f, 0.9f);
		}
		
		UpdateColor();
		
		initialized = true;
	}
	
	void Start () {
		if (!initialized) {
			Initialize();
		}
	}
	
	void Update () {
		
		if (!initialized) {
			Initialize();
		}
		
		updateColorLeft = Mathf.Clamp(updateColorLeft - Time.deltaTime, 0.0f, updateColor);
		if (updateColorLeft <= 0.0f) {
			UpdateColor();
			updateColorLeft = updateColor;
		}
		
		if (!dalvevikNetworkController.IsMaster()) {
			return;	
		}
		
		if (rotateSpeed == Vector3.zero) {
			return;	
		}
		
		this.transform.Rotate(Time.deltaTime * rotateSpeed.x, Time.deltaTime * rotateSpeed.y, Time.deltaTime * rotateSpeed.z);
		
	}
	
	public void UpdateColor() {
		dalvevikInstance instance = gs.FindInstance(dalvevikGlobal.currentInstance);
		if (instance != null && instance.nvp.ContainsKey((dalvevikGlobal.currentCoords))) {
			int pFaction = -1;
			if (!int.TryParse(instance.nvp[dalvevikGlobal.currentCoords], out pFaction)) {
				pFaction = -1;
			}
			// Reads the gate's own coordinate key, not the "_lock" key; an unparseable value sets
			// -1, and a missing key keeps the previous faction.
			currentFaction = pFaction;
		}
		SetCaptureColors(currentFaction);
	}
	
	/// <summary>
	/// Takes a faction number and converts it with GetColor; a negative value falls back to the
	/// gate's faction from FindMyFaction.
	/// </summary>
	public void SetCaptureColors(int faction) {
		if (faction < 0) {
			faction  = FindMyFaction();
			if (faction < 0) {
				return;	
			}
		}
		int color = GetColor(faction);
		for (int i=0; i<mrs.Length; ++i) {
			mrs[i].material = raceMatCopy[color];
		}
	}
	
	/// <summary>
	/// Same mapping as the gate's GetColor: white through blue become 0 to 4, and other names
	/// return the faction number unchanged.
	/// </summary>
	int GetColor(int playerFaction) {
		
		dalvevikGameType currentType = dalvevikGlobal.GetGameType();
		
		string teamName = currentType.teamNameList[playerFaction].ToLower();
		if (teamName == "white") {
			return 0;	
		}
		if (teamName == "yellow") {
			return 1;	
		}
		if (teamName == "red") {
			return 2;	
		}
		if (teamName == "green") {
			return 3;	
		}
		if (teamName == "blue") {
			return 4;	
		}
		
		return playerFaction;
	}
	
	/// <summary>
	/// Returns the faction of the first Collectible-tagged object whose name starts with
	/// "AlienGate", does not contain "Lock" and carries a gate component. With several gates, the
	/// array order decides which one answers; with none, it returns -1.
	/// </summary>
	int FindMyFaction() {
		GameObject[] collectibles = GameObject.FindGameObjectsWithTag("Collectible");
		foreach (GameObject go in collectibles) {
			if (go == null) {
				continue;	
			}
			if (go.name.Contains("Lock")) {
				continue;	
			}
			if (!go.name.StartsWith("AlienGate")) {
				continue;	
			}
			dalvevikAlienGate ag = go.GetComponent<dalvevikAlienGate>();
			if (ag == null) {
				continue;	
			}
			return ag.GetFaction();
		}
		
		return -1;
	}
		
}
