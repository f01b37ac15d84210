using UnityEngine;

public class dalvevikHumanStation : MonoBehaviour {
	private float antennaeRotateSpeed=40.0f;
	private Transform Model;
	private Transform transAntennae;
	// Use this for initialization
	void Start () {
		Model = transform.FindChild("Model");
		transAntennae = Model.FindChild("Antennae");
	}
	
	// Update is called once per frame
	void Update () {
		// Scaling by frame time keeps the spin at 40 degrees per second whatever the frame rate.
		transAntennae.Rotate(0.0f,antennaeRotateSpeed*Time.deltaTime,0.0f);
	}
}
