/*
 * Runs only on the master client, every four seconds. It gathers all objects tagged with
 * dalvevikAI's friendly tags or AIEnemy and raycasts toward each one. A target whose root is the
 * first solid hit gets the "a|i" message through its dalvevikInterface.
 */
using UnityEngine;

public class dalvevikInstantDeath : MonoBehaviour {
	float countdownToExtinction = 4.0f;
	float countdownToExtinctionLeft=0.0f;
	System.Collections.Generic.List<GameObject> targetList;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(!dalvevikNetworkController.IsMaster()){ 
			return;
		}
		// Starts at zero, so the first master frame scans at once; after that it scans once per
		// four seconds.
		countdownToExtinctionLeft = Mathf.Clamp(countdownToExtinctionLeft-Time.deltaTime,0.0f,countdownToExtinction);
		if(countdownToExtinctionLeft == 0){
			countdownToExtinctionLeft = countdownToExtinction;
			BuildTargetList ();
			CheckTargetList();
		}
	}
	
	void BuildTargetList(){
		// Targets are everything carrying one of the pipe-joined friendly tags from dalvevikAI,
		// plus AIEnemy.
		string allObjects = dalvevikAI.allTheGoodGuys + "|AIEnemy";
		string[] tags = allObjects.Split(new char[]{'|'});
		targetList = new System.Collections.Generic.List<GameObject>();
		foreach(string s in tags){
			GameObject[] oTmp = GameObject.FindGameObjectsWithTag(s);
			if(oTmp==null) continue;
			if(oTmp.Length==0) continue;
			targetList.AddRange(oTmp);
		}
	}
	
	void CheckTargetList(){
		if(targetList==null) return;
		if(targetList.Count==0) return;
		foreach(GameObject go in targetList){
			TryToKill (go);
		}
	}
	
	
	void TryToKill(GameObject go){
		RaycastHit hit;
		if(go==null) return;
		Vector3 d = go.transform.position - transform.position;

		// Only the first hit counts: a trigger or a collider named Proximity… in the way spares
		// the target this round instead of being looked past.
		if(Physics.Raycast(transform.position, d, out hit, 200000.0f, dalvevikGlobalVariables.layersForRayCasting)){
			if(hit.collider.isTrigger) return;
			if(hit.collider.name.StartsWith("Proximity")) return;
			GameObject target = dalvevikShipComponent.GetRoot(hit);
			// GetRoot maps the hit collider to an object; equality means nothing solid stood
			// between this object and the target.
			if(target==go){
				Debug.Log (name + ": Pew! Pew! Pew!");
				dalvevikInterface dalvevik = target.GetComponent<dalvevikInterface>();
				if(dalvevik!=null){
					dalvevik.SendData("a|i");
				}
			}
		}
	}
	
	
	
}
