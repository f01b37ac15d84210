/*
 * A follow camera. Follow or SetObservingTransform give it a target object and a mount transform,
 * whose local position and rotation, taken in the target's space, define the wanted pose.
 * UpdateCamera runs from whichever of Update, FixedUpdate or LateUpdate updateMethod selects. It
 * moves the camera to that pose directly or with one of several smoothing methods. A FreeCamera
 * child adds a look-around rotation driven by the right mouse button, and the radar's display flag
 * switches rendering between nothing and the main layers.
 */
using UnityEngine;

public class dalvevikCamera : MonoBehaviour {
	
	public enum UpdateMethod
	{
		Update,
		FixedUpdate,
		LateUpdate,
	}

	public enum PCalculationMethod
	{
		SetDirect,
		Lerp,
		Slerp,
		SmoothDamp,
		SuperSmoothLerp,
		Velocity,
	}

	public enum SpeedCalcMethod
	{
		SetDirect,
		DeltaTime,
		DeltaWithMath
	}

	public enum RCalculationMethod
	{
		SetDirect,
		Lerp,
		Slerp
	}
	
	/// <summary>
	/// SmoothDamp's velocity state, carried between frames.
	/// </summary>
	private Vector3 velocity = Vector3.zero;

	private Vector3 lastTargetPos = Vector3.zero;
	/// <summary>
	/// The previous wanted position, fed into SuperSmoothLerp.
	/// </summary>
	private Vector3 lastWantedPos = Vector3.zero;

	public bool useLocalTransform = true;
	
	public Transform		targetCamera;
	public Transform 		targetObject;
	
	public float 			followCameraDistanceFactor = 1.0f;
	
	public float			posSpeed 				= 2.0f;
	public float			rotSpeed 				= 2.0f;
	public float 			superSmoothLerpSpeed 	= 2.0f;

	public UpdateMethod		updateMethod			= UpdateMethod.LateUpdate;

	public bool				lerp;
	public bool 			stopCameraSmooth;
	
	public Transform 		freeCamera;

	public PCalculationMethod 	positionUpdate;
	public RCalculationMethod 	rotationUpdate;
	public SpeedCalcMethod		speedCalcMethod;
	
	public bool 			debugTargetPosition;
	public bool 			debugCamera;
	float 					oldDistance;

	/// <summary>
	/// Used only when Follow has to create a CameraMount.
	/// </summary>
	public Vector3			followOffset			= new Vector3(0f, 20f, -80f);
	public float			freeLookSpeed			= 0.3f;
	Vector3					lastMouse;
	
	dalvevikRadarController 		radarController;
	
	Behaviour flareLayer = null;
	
	void Start() {
		
		int defaultAntiAlias = 1;
		
		if (dalvevikGlobalVariables.IsAndroid() || dalvevikGlobalVariables.IsIOS()) {
			defaultAntiAlias = 0;
		}
		
		// The default is 1 on desktop and 0 on Android or iOS; a stored preference overrides it.
		int antiAlias = PlayerPrefs.GetInt("cameraAntiAlias", defaultAntiAlias);
		SetAntiAlias(antiAlias);
		
		int defaultBloom = 1;
		
		if (dalvevikGlobalVariables.IsAndroid() || dalvevikGlobalVariables.IsIOS()) {
			defaultBloom = 0;
		}
		
		int bloom = PlayerPrefs.GetInt("cameraBloom", defaultBloom);
		// Bloom is forced off whatever the preference says, and SetBloom then saves 0 back.
		bloom = 0; // turn this off for mobile and dug.
		SetBloom(bloom);
		
		freeCamera = this.transform.FindChild("FreeCamera");
		
		GameObject rgo = GameObject.Find("_radar");
		radarController = rgo.GetComponent<dalvevikRadarController>();
		
		// Found by type name; HandleViewMode toggles it, so it must exist.
		flareLayer = (Behaviour)GetComponent("FlareLayer");
		
		ResetFreeCamera();
	}
	
	public void SetAntiAlias(int i) {
		// The preference is saved even when the effect component is absent.
		PlayerPrefs.SetInt("cameraAntiAlias", i);
		AntialiasingAsPostEffect aa = this.camera.GetComponent<AntialiasingAsPostEffect>();
		if (aa == null) { // must be null for mobiles
			return;	
		}
		if (i == 0) {
			aa.enabled = false;	
		} else {
			aa.enabled = true;	
		}
	}
	
	public void SetBloom(int i) {
		PlayerPrefs.SetInt("cameraBloom", i);
		FastBloom fb = this.camera.GetComponent<FastBloom>();
		if (fb == null) { // must be null for mobiles
			return;	
		}
		if (i == 0) {
			fb.enabled = false;	
		} else {
			fb.enabled = true;	
		}
	}
	
	public void ResetFreeCamera()
	{
		freeCamera.rotation		= Quaternion.identity;
		freeCamera.localRotation= Quaternion.identity;
	}
	
	public void FreeRotate(float x, float y) {
		freeCamera.Rotate(y,x,0);
		ClampFreeCamera();
	}
	
	/// <summary>
	/// Local Euler angles run from 0 to 360. A pitch of 90 to 180 clamps to 90, and 180 to 270
	/// clamps to 270, so the pitch stays within ±90 degrees; for example, x 100 becomes 90 and x
	/// 200 becomes 270. Roll is zeroed.
	/// </summary>
	void ClampFreeCamera() {
		Vector3 ea = freeCamera.localEulerAngles;
		if (ea.x > 90 && ea.x <= 180) {
			ea.x = 90;	
		}
		if (ea.x < 270 && ea.x >= 180) {
			ea.x = 270;	
		}
		ea.z = 0;
		freeCamera.localEulerAngles = ea;
	}
	
	public void SetObservingTransform(Transform targetObject, Transform targetCamera, bool lerp, bool useLocalTransform)
	{
		this.targetObject 		= targetObject;
		this.targetCamera 		= targetCamera;
		this.lerp 				= lerp;
		this.useLocalTransform 	= useLocalTransform;
		ResetFreeCamera();
	}
	
	void Update()
	{
		if (updateMethod == UpdateMethod.Update)
			UpdateCamera (Time.deltaTime);
		FreeLook();
		HandleViewMode();
	}
	
	// Holding the right mouse button looks about as the mouse moves; letting it go looks ahead again.
	void FreeLook() {
		Vector3 m = Input.mousePosition;
		if (Input.GetMouseButton(1)) {
			// Horizontal mouse movement yaws, and the vertical difference pitches; the arguments
			// swap inside FreeRotate.
			FreeRotate((m.x - lastMouse.x) * freeLookSpeed, (lastMouse.y - m.y) * freeLookSpeed);
		} else if (Input.GetMouseButtonUp(1)) {
			Debug.Log("Camera: free look " + freeCamera.localEulerAngles + ", back ahead");
			ResetFreeCamera();
		}
		// Stored every frame, so the first held frame rotates by one frame's movement instead of
		// jumping.
		lastMouse = m;
	}
	
	// The main camera (from its prefab when the scene has none) follows the ship from its CameraMount child, which is
	// made at followOffset when the ship has none.
	public static dalvevikCamera Follow(GameObject ship) {
		Camera main = Camera.main;
		// When the scene has no main camera, one is made from the prefab, which must carry a
		// dalvevikCamera.
		GameObject go = main != null ? main.gameObject : (GameObject)Instantiate(Resources.Load(dalvevikGlobalVariables.resourceMainCamera));
		dalvevikCamera cam = go.GetComponent<dalvevikCamera>();
		Transform mount = ship.transform.Find("CameraMount");
		if (mount == null) {
			mount = new GameObject("CameraMount").transform;
			mount.parent = ship.transform;
			mount.localPosition = cam.followOffset;
			mount.localRotation = Quaternion.identity;
		}
		// lerp and local transform are both true, so UpdateCamera takes the smoothing branch.
		cam.SetObservingTransform(ship.transform, mount, true, true);
		Debug.Log("Camera: following " + dalvevikStats.GetObjectStats(ship).objectName);
		return cam;
	}
	
	void HandleViewMode() {
		
		if (radarController == null) {
			GameObject rgo = GameObject.Find("_radar");
			radarController = rgo.GetComponent<dalvevikRadarController>();
		}
		
		if (radarController == null) {
			return;	
		}
		
		// A culling mask of 0 marks radar view. Switching only on a change keeps each log to one
		// line per switch.
		if (radarController.display && this.camera.cullingMask != 0) {
			this.camera.cullingMask = 0;
			flareLayer.enabled = false;
			Debug.Log("Camera: radar view");
		} else if (!radarController.display && this.camera.cullingMask == 0) {
			this.camera.cullingMask = dalvevikGlobalVariables.layersForMainCamera;
			flareLayer.enabled = true;
			Debug.Log("Camera: world view");
		}
		
	}
	
	void FixedUpdate()
	{
		if (updateMethod == UpdateMethod.FixedUpdate)
			UpdateCamera (Time.fixedDeltaTime);
	}
	
	void LateUpdate()
	{
		if (updateMethod == UpdateMethod.LateUpdate)
			UpdateCamera (Time.deltaTime);		
	}

	public Quaternion FreeCameraQuaternion()
	{
		return freeCamera.localRotation;
	}

	/// <summary>
	/// The wanted position is the mount's local position carried through the target's transform.
	/// The wanted rotation is the target rotation × the mount's local rotation × the free-look
	/// rotation. It does nothing until both transforms are set.
	/// </summary>
	public void UpdateCamera(float deltaTime) {
		
		if (targetCamera == null || targetObject == null)
			return;
		
		Quaternion qtr = FreeCameraQuaternion();
		
		Vector3 oldPos = transform.position;
		if (debugTargetPosition) {
			Debug.Log(targetObject.rigidbody.angularVelocity);
			Debug.Log(targetObject.rigidbody.velocity.magnitude);
			float od = Vector3.Distance(Vector3.zero, lastTargetPos);
			float nd = Vector3.Distance(Vector3.zero, targetObject.position);
			Debug.Log(targetObject.position);
			if (nd < od) {
				Debug.Log(lastTargetPos + " " + targetObject.position);
				Debug.Log("Backwards!");	
			}
		}
		
		Vector3 wantedPosition	= targetObject.TransformPoint(targetCamera.localPosition);
		Quaternion wantedRotation= targetObject.rotation * targetCamera.localRotation * qtr;
		
		if (qtr != Quaternion.identity) {
			transform.rotation		= qtr;
		}
		
		if(!useLocalTransform) {
			transform.position 		= targetCamera.position;
			transform.rotation		= targetCamera.rotation * qtr;
		}
		else if(lerp && !stopCameraSmooth) {
			
			float posSpeedNew = posSpeed;
			float rotSpeedNew = rotSpeed;
			
			// SetDirect uses the speeds as raw interpolation factors, and DeltaTime scales them by
			// the frame time. DeltaWithMath gives a frame-rate-independent factor: with posSpeed 2
			// and dt 0.016 it is 1 - e^-0.032 ≈ 0.031.
			if(speedCalcMethod == SpeedCalcMethod.DeltaTime) {
				posSpeedNew = deltaTime * posSpeed;
				rotSpeedNew = deltaTime * rotSpeed;
			} else if(speedCalcMethod == SpeedCalcMethod.DeltaWithMath) {
				posSpeedNew = 1f - Mathf.Exp(-posSpeed * deltaTime);
				rotSpeedNew = 1f - Mathf.Exp(-rotSpeed * deltaTime);
			}
			
			if (positionUpdate == PCalculationMethod.SetDirect) {
				transform.position 		= wantedPosition;	
			} else if (positionUpdate == PCalculationMethod.Lerp) {
				transform.position 		= dalvevikGlobalVariables.Lerp(transform.position, wantedPosition, posSpeedNew);
			} else if (positionUpdate == PCalculationMethod.Slerp) {
				transform.position 		= Vector3.Slerp(transform.position, wantedPosition, posSpeedNew);
			} else if (positionUpdate == PCalculationMethod.SmoothDamp) {
				// Here posSpeedNew acts as SmoothDamp's smooth time rather than a factor.
				transform.position 		= Vector3.SmoothDamp(transform.position, wantedPosition, ref velocity, posSpeedNew);
			} else if (positionUpdate == PCalculationMethod.SuperSmoothLerp) {
				Vector3 superSmoothPosition = dalvevikGlobalVariables.SuperSmoothLerp(transform.position, lastWantedPos, wantedPosition, deltaTime, superSmoothLerpSpeed);
				transform.position = superSmoothPosition;
			} else if (positionUpdate == PCalculationMethod.Velocity) {
				// Pulls the camera back along the target's local z by speed ×
				// followCameraDistanceFactor. For example, mount z -80, speed 10 and factor 1 give
				// z -90. The position is set without smoothing.
				float newCameraFollowDistanceFactor = 0;
				if (targetObject.rigidbody != null) {
					newCameraFollowDistanceFactor = targetObject.rigidbody.velocity.magnitude;
				}
				Vector3 newTargetCameraLocalPosition = targetCamera.localPosition;
				newTargetCameraLocalPosition.z = newTargetCameraLocalPosition.z - newCameraFollowDistanceFactor*followCameraDistanceFactor;
				wantedPosition	= targetObject.TransformPoint(newTargetCameraLocalPosition);
				transform.position 		= wantedPosition;	
			}
			
			if (debugCamera) {
				float newDistance = Vector3.Distance(transform.position, targetObject.position);
				Debug.Log("OldPos: " + oldPos + " NewPos: " + transform.position);
				Debug.Log("OldDis: " + oldDistance + " NewDis: " + newDistance + " D: " + (newDistance - oldDistance).ToString("0.000"));
				oldDistance = newDistance;
			}
			lastTargetPos = targetObject.position;
			lastWantedPos = wantedPosition;
			
			// While free-looking, the rotation snaps so that the view follows the mouse without
			// lag.
			if (qtr != Quaternion.identity) {
				transform.rotation 		= wantedRotation;
			} else if (rotationUpdate == RCalculationMethod.SetDirect) {
				transform.rotation 		= wantedRotation;
			} else if (rotationUpdate == RCalculationMethod.Lerp) {
				transform.rotation 		= Quaternion.Lerp(transform.rotation, wantedRotation, rotSpeedNew);
			} else if (rotationUpdate == RCalculationMethod.Slerp) {
				// Prevent error when camera is positioned exactly the same as player
				if (float.IsNaN(wantedRotation.x)) {
					return;
				}
				transform.rotation 		= Quaternion.Slerp(transform.rotation, wantedRotation, rotSpeedNew);
			}
		}
		else {
			// Used when smoothing is off or stopCameraSmooth is set: the camera snaps to the
			// wanted pose.
			transform.position 		= wantedPosition;
			transform.rotation 		= wantedRotation;
			lastTargetPos = targetObject.position;
			lastWantedPos = wantedPosition;
		}
	}
	
}
