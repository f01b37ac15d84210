/*
 * Drives a two-point LineRenderer beam. Callers set the endpoints, and Fire starts an effect that
 * widens each frame by enlargeSpeed per second. The tint alpha falls linearly from beginTintAlpha
 * at fadeSpeed per second, and Stop hides the beam.
 */
using UnityEngine;
 
public class dalvevikBeamControl : MonoBehaviour {
	
	public float size = 0.1f;
	public float enlargeSpeed;
	
	public float fadeSpeed = 1.0f;
	public float beginTintAlpha = 0.5f;
	
	public bool normalizeUV = false;
	public float normalizeUVLength = 1.0f;
	
	LineRenderer lr;
	
	private float time;
	private Vector3 startPos = Vector3.zero;
	private Vector3 endPos = Vector3.zero;
	
	public Color beamColor;
	float runTimeSize;
	
	bool isFiring = false;
	
	void Start() {
		lr = GetComponent<LineRenderer>();
	}
	
	/// <summary>
	/// Start must already have run so that lr is set.
	/// </summary>
	public void UpdateStartPos(Vector3 pos) {
		startPos = pos;
		lr.SetPosition(0, pos);
	}
	
	public void UpdateEndPos(Vector3 pos) {
		endPos = pos;
		lr.SetPosition(1, pos);
	}
	
	public void Fire() {
		runTimeSize = size;
		time = 0.0f;
		isFiring = true;
		lr.enabled = true;
	}
	
	public void Stop() {
		isFiring = false;
		lr.enabled = false;
	}
	
	void Update () {
		
		if (!isFiring) {
			return;	
		}
		
		time += Time.deltaTime;
		
		// For example, 0.5 - 1.0 × 0.3 gives an alpha of 0.2 at 0.3 s; nothing clamps it, so it
		// keeps falling below zero.
		float distance = beginTintAlpha - fadeSpeed * time;
		beamColor.a = distance;
		
		runTimeSize = enlargeSpeed * Time.deltaTime + runTimeSize;
		lr.SetWidth(runTimeSize, runTimeSize);
		
		lr.renderer.material.SetColor("_TintColor", beamColor);
		if (normalizeUV) {
			float d = Vector3.Distance(startPos, endPos);
			// Tiles the texture once per normalizeUVLength units: a beam 10 units long with length
			// 2 gets a scale of 5.
			this.renderer.materials[0].mainTextureScale = new Vector2(d/normalizeUVLength, d/normalizeUVLength);
		}
		
	}
}
