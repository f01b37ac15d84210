/*
 * Keeps a networked ship in step across Photon clients. The view's owner sends its rigidbody
 * position, rotation, velocity and angular velocity, followed by one value per turret, either
 * through the serialize stream or, with useRPCSync, through an RPC paced to the serialize rate.
 * Remote copies store each incoming state in the correctPlayer fields; in Buffer mode the state is
 * also pushed onto a 30-slot history, newest first, that is replayed 0.3 seconds behind network
 * time, with extrapolation when no newer state exists. In WithoutBuffer mode the rigidbody eases
 * toward the latest state instead, and updateMethod picks which Unity callback applies it.
 */
using UnityEngine;

public class dalvevikNetworkObject : MonoBehaviour
{
	public enum UpdateMethod
	{
		Update = 0,
		FixedUpdate = 1,
		LateUpdate = 2
	}

	public enum UpdateSystem
	{
		Buffer = 0,
		WithoutBuffer = 1
	}

	/// <summary>
	/// One received snapshot; timestamp is the sender's network time in seconds.
	/// </summary>
	struct State
	{
		public double timestamp;
		public Vector3 pos;
		public Vector3 velocity;
		public Quaternion rot;
		public Vector3 angularVelocity;
	}

	public UpdateMethod updateMethod = UpdateMethod.Update;
	public bool useRPCSync = false;
	/// <summary>
	/// False until the first unbuffered application, which therefore snaps instead of easing.
	/// </summary>
	private bool everReceivedNetworkUpdate = false;

	private Vector3 correctPlayerPos = Vector3.zero;
	private Quaternion correctPlayerRot = Quaternion.identity;
	private Vector3 correctPlayerRigidBodyVelocity = Vector3.zero;
	private Vector3 correctPlayerRigidBodyAngularVelocity = Vector3.zero;
	/// <summary>
	/// History with the newest state at index 0; only the first m_TimestampCount slots hold
	/// received data.
	/// </summary>
	private State[] m_BufferedState = new State[30];
	private int m_TimestampCount;
	/// <summary>
	/// Playback runs this many seconds behind PhotonNetwork.time, so a played state normally has a
	/// newer one to interpolate toward.
	/// </summary>
	private double m_InterpolationBackTime = 0.3f;
	/// <summary>
	/// Extrapolation stops once playback time is this many seconds past the newest state.
	/// </summary>
	private double m_ExtrapolationLimit = 0.5f;
	/// <summary>
	/// Fraction of the remaining gap closed per unbuffered update: easing from 0 toward 10 gives 2,
	/// then 3.6, then 4.88.
	/// </summary>
	private float lerpAmount = .2f;
	public bool imFlying = false;
	public dalvevikInterface targetInterface;
	public PhotonView pv;
	private dalvevikTurretController[] turrets;
	public UpdateSystem updateSystem = UpdateSystem.Buffer;
	/// <summary>
	/// Seconds left until the next RPC send, kept between 0 and one send interval.
	/// </summary>
	private float updateUpdateLeft = 0f;

    public bool debugUpdateBuffer = false;

	// Use this for initialization
	void Start () 
	{
		if(!dalvevikNetworkController.IsConnected())
		{
			// Disabling stops Update, FixedUpdate and LateUpdate when there is no connection.
			enabled = false;
		}
		if(pv == null)
		{
			pv = GetComponent<PhotonView>();
		}
		// Turret values are written and read by position, so sender and receiver need the same
		// turrets in the same order.
		SetTurrets(GetComponentsInChildren<dalvevikTurretController>());
	}

	public void SetTurrets(dalvevikTurretController[] turrets)
	{
		this.turrets = turrets;
	}

	/// <summary>
	/// These setters only change the latest-state fields; in Buffer mode they affect playback only
	/// once a later Buffer call records them.
	/// </summary>
	public void SetPlayerPos(Vector3 pos)
	{
		this.correctPlayerPos = pos;
	}

	public void SetPlayerPos(float x, float y, float z)
	{
		this.correctPlayerPos = new Vector3(x, y, z);
	}

	public void SetPlayerRot(Quaternion q)
	{
		this.correctPlayerRot = q;
	}

	public void SetPlayerRot(float x, float y, float z, float w)
	{
		this.correctPlayerRot = new Quaternion(x, y, z, w);
	}

	public void SetAll(Vector3 pos, Quaternion rot, Vector3 velocity, Vector3 angularVelocity, double timeStamp)
	{
		this.correctPlayerPos = pos;
		this.correctPlayerRot = rot;
		this.correctPlayerRigidBodyVelocity = velocity;
		this.correctPlayerRigidBodyAngularVelocity = angularVelocity;
		// Buffer reads the fields just assigned, so they must be set first.
		if(updateSystem == UpdateSystem.Buffer)
		{
			Buffer(timeStamp);
		}
	}

	void FixedUpdate()
	{
		// imFlying is refreshed only in Update, so these callbacks act on the value from the last
		// Update.
		if(!imFlying && updateMethod == UpdateMethod.FixedUpdate)
		{
			UpdateFromNetwork();
		}
	}
	
	void LateUpdate()
	{
		if(!imFlying && updateMethod == UpdateMethod.LateUpdate)
		{
			UpdateFromNetwork();
		}
	}

	void Update()
	{
		// The view's owner flies the ship (the master flies scene objects, also after a switch).
		imFlying = pv.isMine;
		if(imFlying)
		{
			if(!useRPCSync)
			{
				// Without RPC sync the owner's state goes out through OnPhotonSerializeView
				// instead.
				return;
			}
			// One send interval; at a serialize rate of 10 this is 0.1 seconds.
			float delta = (1f / PhotonNetwork.sendRateOnSerialize);
			// Counts down by frame time; since it starts at 0, the first owned frame sends at
			// once.
			updateUpdateLeft = Mathf.Clamp(updateUpdateLeft - Time.deltaTime, 0f, delta);
			if(updateUpdateLeft == 0f)
			{
				updateUpdateLeft = delta;
				SendUpdate();
			}
		}
		else
		{
			if(updateMethod == UpdateMethod.Update)
			{
				UpdateFromNetwork();
			}
		}
	}

	void UpdateFromNetwork()
	{
        if (updateSystem == UpdateSystem.Buffer)
        {
            UpdateUsingBuffer();
        }
        else
        {
            UpdateWithoutBuffer();
        }
	}

    void UpdateUsingBuffer()
    {
        double currentTime = PhotonNetwork.time;
        // Example: at network time 10.35 playback targets 10.05.
        double interpolationTime = currentTime - m_InterpolationBackTime;

        // A newest state later than playback time means there is something to interpolate toward;
        // otherwise the code extrapolates.
        if (m_BufferedState[0].timestamp > interpolationTime)
        {
            for (int i = 0; i < m_TimestampCount; i++)
            {
                // Walks from newest to oldest and stops at the first state at or before playback
                // time, falling back to the oldest recorded one.
                if (m_BufferedState[i].timestamp <= interpolationTime || i == m_TimestampCount - 1)
                {
                    // The state one slot newer than the best playback state
                    State rhs = m_BufferedState[Mathf.Max(i - 1, 0)];
                    // The best playback state (closest to the interpolation back time)
                    State lhs = m_BufferedState[i];

                    // Use the time between the two slots to determine if interpolation is necessary
                    double length = rhs.timestamp - lhs.timestamp;
                    float t = 0.0F;
                    // Fraction of the way from lhs to rhs at the interpolation time
                    if (length > 0.0001)
                    {
                        // Example: lhs at 10.0, rhs at 10.1 and playback 10.05 give t 0.5. With a
                        // single state both ends are slot 0, length is 0 and t stays 0. In the
                        // oldest-slot fallback t comes out negative; Quaternion.Slerp clamps it to
                        // 0..1.
                        t = (float)System.Math.Round((interpolationTime - lhs.timestamp) / length, 4);
                    }

                    if(debugUpdateBuffer)
                    {
                        Debug.Log("lhs.pos: " + lhs.pos + "\nrhs.pos: " + rhs.pos + "\n");
                        Debug.Log("interpolationTime: " + interpolationTime + "\nlhs.timestamp: " + lhs.timestamp + "\nlength: " + length);
                        Debug.Log("t: " + t);
                    }

                    // Any exception from the position step is swallowed so the rotation step still
                    // runs.
                    try
                    {
                        // Unity's Vector3 equality is approximate, so nearly equal ends are copied
                        // directly instead of blended.
                        if (lhs.pos == rhs.pos)
                        {
                            this.transform.localPosition = lhs.pos;
                        }
                        else
                        {
                            Vector3 v = dalvevikGlobalVariables.Lerp(lhs.pos, rhs.pos, t);
                            if (debugUpdateBuffer)
                            {
                                Debug.Log(v);
                            }
                            this.transform.localPosition = v;
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        if (lhs.rot == rhs.rot)
                        {
                            this.transform.localRotation = lhs.rot;
                        }
                        else
                        {
                            this.transform.localRotation = Quaternion.Slerp(lhs.rot, rhs.rot, t);
                        }
                    }
                    catch
                    {
                    }
                    // Only the chosen pair is applied.
                    return;
                }
            }
        }
        else
        {
            // Use extrapolation from the last received state, using its velocity and angular velocity.
            State latest = m_BufferedState[0];

            // Seconds that playback time lies past the newest state: latest at 10.0 with network
            // time 10.5 gives 0.2.
            float extrapolationLength = (float)(interpolationTime - latest.timestamp);
            // Don't extrapolate for more than 500 ms
            if (extrapolationLength < m_ExtrapolationLimit)
            {
                // Turns angular speed in radians per second into degrees over that span: 1 rad/s
                // for 0.2 s gives about 11.46 degrees about the angular velocity axis.
                float axisLength = extrapolationLength * latest.angularVelocity.magnitude * Mathf.Rad2Deg;
                Quaternion angularRotation = Quaternion.AngleAxis(axisLength, latest.angularVelocity);

                // Without a Rigidbody the transform is moved directly.
                if (rigidbody == null)
                {
                    transform.position = latest.pos + latest.velocity * extrapolationLength;
                    transform.rotation = angularRotation * latest.rot;
                }
                else
                {
                    rigidbody.position = latest.pos + latest.velocity * extrapolationLength;
                    rigidbody.rotation = angularRotation * latest.rot;
                    // A non-kinematic body also gets the velocities, so physics keeps carrying it
                    // on from the extrapolated pose.
                    if (!rigidbody.isKinematic)
                    {
                        rigidbody.velocity = latest.velocity;
                        rigidbody.angularVelocity = latest.angularVelocity;
                    }
                }
            }
        }
    }

    Vector3 SimplifyVector3(Vector3 a)
    {
        // Rounds each component to four decimal places, so 1.23456 becomes 1.2346.
        return new Vector3((float)System.Math.Round(a.x, 4), (float)System.Math.Round(a.y, 4), (float)System.Math.Round(a.z, 4));
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Writer and reader must use the same order and types: position, rotation, velocity,
        // angular velocity, then the turret values.
        if (stream.isWriting)
        {
            //We own this player: send the others our data
            stream.SendNext(rigidbody.position);
            stream.SendNext(rigidbody.rotation);
            stream.SendNext(rigidbody.velocity);
            stream.SendNext(rigidbody.angularVelocity);
            SendTurretInfo(stream);
        }
        else
        {
            //Network player, receive data
            this.correctPlayerPos = (Vector3)stream.ReceiveNext();
            this.correctPlayerRot = (Quaternion)stream.ReceiveNext();
            this.correctPlayerRigidBodyVelocity = (Vector3)stream.ReceiveNext();
            this.correctPlayerRigidBodyAngularVelocity = (Vector3)stream.ReceiveNext();
            ReceiveTurretInfo(stream);
            if(updateSystem == UpdateSystem.Buffer)
            {
                // info.timestamp is the sender's send time, so buffered states line up on the
                // shared network clock.
                Buffer(info.timestamp);
            }
        }
    }

	void SendTurretInfo(PhotonStream stream)
	{
		// With no turrets nothing is written, and a receiver with none reads nothing, so the
		// stream stays aligned.
		if(turrets == null)
		{
			return;
		}
		if(turrets.Length < 1)
		{
			return;
		}
		foreach(dalvevikTurretController c in turrets)
		{
			// The receiving side reads this value back as a Vector3.
			stream.SendNext(c.GetInfo());
		}
	}

	void ReceiveTurretInfo(PhotonStream stream)
	{
		if(turrets == null)
		{
			return;
		}
		if(turrets.Length < 1)
		{
			return;
		}
		bool inTac = false;
		// Turret updates are skipped while the linked interface is a Duet whose console is drawing
		// the Tactical view.
		if(targetInterface != null && targetInterface.console != null && targetInterface.interfaceType == dalvevikInterface.InterfaceType.Duet && targetInterface.console.currentDrawingConsole == ShipConsole.ConsoleType.Tactical)
		{
			inTac = true;
		}
		foreach(dalvevikTurretController c in turrets)
		{
			// Each value is read before the skip check so the stream stays aligned for the turrets
			// that follow.
			Vector3 v = (Vector3)stream.ReceiveNext();
			if(inTac)
			{
				continue;
			}
			c.SetInfo(v);
		}
	}

    private void Buffer(double timestamp)
    {
        // Shift the buffer sideways, deleting the oldest state
        for (int i = m_BufferedState.Length - 1; i >= 1; i--)
        {
            m_BufferedState[i] = m_BufferedState[i - 1];
        }

        // Record current state in slot 0
		State state;
        state.timestamp = timestamp;
        state.pos = correctPlayerPos;
        state.rot = correctPlayerRot;
        state.velocity = correctPlayerRigidBodyVelocity;
        state.angularVelocity = correctPlayerRigidBodyAngularVelocity;
        m_BufferedState[0] = state;

        // Update used slot count, however never exceed the buffer size
        // Slots aren't actually freed so this just makes sure the buffer is
        // filled up and that uninitalized slots aren't used.
        m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);
    }

	void UpdateWithoutBuffer()
	{

		// Snaps on the first call or while the body is inside 400 units of the origin on every
		// axis; otherwise eases each value by lerpAmount.
		if(IsNearOrigin(rigidbody.position) || !everReceivedNetworkUpdate)
		{
			rigidbody.position = correctPlayerPos;
			rigidbody.rotation = correctPlayerRot;
			rigidbody.velocity = correctPlayerRigidBodyVelocity;
			rigidbody.angularVelocity = correctPlayerRigidBodyAngularVelocity;
		}
		else
		{
			rigidbody.position = dalvevikGlobalVariables.Lerp(rigidbody.position, correctPlayerPos, lerpAmount);
			rigidbody.rotation = Quaternion.Lerp(rigidbody.rotation, correctPlayerRot, lerpAmount);
			rigidbody.velocity = dalvevikGlobalVariables.Lerp(rigidbody.velocity, correctPlayerRigidBodyVelocity, lerpAmount);
			rigidbody.angularVelocity = dalvevikGlobalVariables.Lerp(rigidbody.angularVelocity, correctPlayerRigidBodyAngularVelocity, lerpAmount);
		}
		
		// Set after every call, so only the first unbuffered update snaps unconditionally.
		everReceivedNetworkUpdate = true;
	}

	public bool IsNearOrigin(Vector3 pos)
	{
		// The bounds are strict: (399, 0, 0) counts as near, (400, 0, 0) doesn't.
		if(pos.x > -400f && pos.x < 400f && pos.y > -400f && pos.y < 400f && pos.z > -400f && pos.z < 400f)
		{
			return true;
		}
		return false;
	}

	void OnPhotonPlayerConnected(PhotonPlayer player)
	{
		// Only the flying owner answers, sending its stats addressed by the new player's name.
		if(!imFlying)
		{
			return;
		}
		targetInterface.SendStatsUpdate(player.name);
	}

	public void SendUpdate()
	{
		if(pv != null)
		{
			// The argument order must match RPCUpdate's parameters.
			pv.RPC("RPCUpdate", PhotonTargets.Others, rigidbody.position, rigidbody.rotation, rigidbody.velocity, rigidbody.angularVelocity);
		}
	}

	[RPC]
	public void RPCUpdate(Vector3 pos, Quaternion rot, Vector3 velocity, Vector3 angularVelocity, PhotonMessageInfo info)
	{
		// Uses the sender's timestamp from the message info, as the stream path does.
		SetAll(pos, rot, velocity, angularVelocity, info.timestamp);
	}
}
