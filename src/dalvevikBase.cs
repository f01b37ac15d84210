/*
 * A team base. It works out its faction by matching its object name, with the base markers
 * removed, against the game type's team names. It then tints its model or light in that team's
 * color. On the master client, collectibles that enter or stay in its trigger are handed to
 * DropOff; other colliders have their collisions with the base turned off.
 */
using UnityEngine;

public class dalvevikBase : MonoBehaviour {
	
	public enum BaseStyle {
		Torus = 0,
		Hedron = 1,
	}
	
	public Vector3 rotation = Vector3.zero;
	
	dalvevikStats stats;
	dalvevikInterface targetInterface;
	
	int faction = -1;
	dalvevikGameType gameType;
	dalvevikGlobalVariables dalvevikGlobal;
	
	public BaseStyle baseStyle;
	
	float triggerStaySpam = 1.0f;
	/// <summary>
	/// Limits OnTriggerStay collections to one per second, shared by all colliders staying in the
	/// trigger.
	/// </summary>
	float triggerStaySpamLeft = 1.0f;
	
	void Start() {
		this.transform.LookAt(Vector3.zero);
		dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
		stats = this.GetComponent<dalvevikStats>();
		targetInterface = this.GetComponent<dalvevikInterface>();
		gameType = dalvevikGlobal.GetGameType();
	}
	
	void Update () {
		CheckFaction();
		triggerStaySpamLeft = Mathf.Clamp(triggerStaySpamLeft - Time.deltaTime, 0.0f, triggerStaySpam);
	}
	
	void CheckFaction() {
		
		// Retries every frame until a faction is found; games with one team or fewer never set
		// one.
		if (faction >= 0) {
			return;	
		}
		if (gameType == null) {
			return;	
		}
		if (gameType.numberOfTeams <= 1 ) {
			return;	
		}
		// The BaseBig forms must be stripped first: "Red-BaseBig" would otherwise lose "-Base" and
		// become "RedBig". "Base-Red" and "Red-BaseBig" both become "Red", which is then compared
		// case-sensitively with the team names.
		string baseName = stats.objectName.Replace("BaseBig-","").Replace("-BaseBig","").Replace("Base-","").Replace("-Base","");
		for (int i=0; i<gameType.numberOfTeams; ++i) {
			if (gameType.teamNameList[i] == baseName) {
				faction = i;
				targetInterface.currentFaction = i;
				stats.tagColorOverride = UIHelper.HexToColor(gameType.teamColorList[i]);
				SetupMaterial(stats.tagColorOverride);
			}
		}
	}
	
	/// <summary>
	/// Torus tints the first material of the Model child, while Hedron colors the first Light found
	/// in the children.
	/// </summary>
	void SetupMaterial(Color c) {
		if (baseStyle == BaseStyle.Torus) {
			Transform model = this.transform.FindChild("Model");
			MeshRenderer mr = model.GetComponent<MeshRenderer>();
			mr.materials[0].SetColor("_TintColor", c);
			mr.materials[0].color = c;
		} else if (baseStyle == BaseStyle.Hedron) {
			Light light = this.GetComponentInChildren<Light>();
			if (light != null) {
				light.color = c;
			}
		}
	}
	
	void OnTriggerEnter(Collider other) {
		
		Transform tr = other.gameObject.transform.root;
		
		// Checks the root's tag, so child colliders of a collectible still count.
		if (tr.tag != "Collectible") {
			try {
				Physics.IgnoreCollision(this.collider, other);
			} catch {
				
			}
			return;	
		}
		
		if (!dalvevikNetworkController.IsMaster()) {
			return;
		}
		
		Collect (tr.gameObject);
	}
	
	void OnTriggerStay(Collider other) {
		
		Transform tr = other.gameObject.transform.root;
		
		if (tr.tag != "Collectible") {
			return;	
		}
		
		// The spam timer resets before the master check, so on non-master clients it also limits
		// nothing but itself.
		if (triggerStaySpamLeft > 0.0f) {
			return;	
		}
		triggerStaySpamLeft = triggerStaySpam;
		
		if (!dalvevikNetworkController.IsMaster()) {
			return;
		}
		
		Collect (tr.gameObject);
	}
	
	/// <summary>
	/// One object may carry both components; each one found gets DropOff.
	/// </summary>
	void Collect(GameObject go) {
		dalvevikCollectible coll = go.GetComponent<dalvevikCollectible>();
		if (coll != null) {
			coll.DropOff(this.gameObject);
		}
		
		dalvevikBall ball = go.GetComponent<dalvevikBall>();
		if (ball != null) {
			ball.DropOff(this.gameObject);	
		}
	}
	
}
