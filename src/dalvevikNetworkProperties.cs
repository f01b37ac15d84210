/*
 * Reads and writes custom properties for the current Photon room and local player, keeping room
 * properties in a local string dictionary instead when the scene's network controller reports the
 * Offline system. The controller is fetched lazily by the first Update; before then the getters
 * return empty or null, while the setters and GetAllRoomProperties dereference it, so they need
 * Initialize first. Numbers travel as strings: floats are written and parsed with the invariant
 * culture, and missing or unparseable values come back as 0.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using ExitGames.Client.Photon;

public class dalvevikNetworkProperties : MonoBehaviour
{
	public bool showDebug = false;
	private dalvevikNetworkController dalvevikNet;
	private bool initialized = false;
	/// <summary>
	/// Offline room properties, created on the first offline write or by InitOfflineProperties,
	/// which discards any existing entries.
	/// </summary>
	public Dictionary<string, string> offlineProperties;

	/// <summary>
	/// Returns null when no scene controller object exists or it lacks this component.
	/// </summary>
	public static dalvevikNetworkProperties GetSceneNetworkProperties()
	{
		GameObject sceneController = dalvevikSceneController.GetSceneControllerGameObject();
		if(sceneController == null)
		{
			return null;
		}
		dalvevikNetworkProperties networkProperties = sceneController.GetComponent<dalvevikNetworkProperties>();
		return networkProperties;
	}

	/// <summary>
	/// Runs lazily from Update. Until then dalvevikNet is null and the getters return empty or
	/// null.
	/// </summary>
	public void Initialize()
	{
		dalvevikNet = dalvevikNetworkController.GetSceneNetworkController();
		initialized = true;
	}

	public void CheckInitialized()
	{
		// Initialize runs only once per component.
		if(initialized)
		{
			return;
		}
		Initialize();
	}

	public void InitOfflineProperties()
	{
		offlineProperties = new Dictionary<string, string>();
		Debug.Log("InitOfflineProperties");
	}

	public void SetRoomProperty(string property, float Value)
	{
		// The invariant culture keeps the decimal point stable and matches GetRoomPropertyAsFloat:
		// 1.5 is stored as "1.5".
		SetRoomProperty(property, Value.ToString(CultureInfo.InvariantCulture));
	}

	public void SetRoomProperty(string property, byte[] Value)
	{
		Hashtable roomProperties = new Hashtable();
		roomProperties.Add(property, Value);
		// Byte arrays aren't kept offline, which matches GetRoomPropertyAsByteArray returning null
		// there.
		if(dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline)
		{
			return;
		}
		else if(dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Internet)
		{
			// Outside a room the write is dropped.
			if(PhotonNetwork.room != null)
			{
				PhotonNetwork.room.SetCustomProperties(roomProperties);
			}
		}
		else
		{
			if(PhotonNetwork.room != null)
			{
				PhotonNetwork.room.SetCustomProperties(roomProperties);
			}
		}
	}

	public void SetRoomProperty(string property, string Value)
	{
		Hashtable roomProperties = new Hashtable();
		roomProperties.Add(property, Value);
		if(dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline)
		{
			if(offlineProperties == null)
			{
				offlineProperties = new Dictionary<string, string>();
			}
			// Overwrites an existing key instead of adding it a second time.
			if(offlineProperties.ContainsKey(property))
			{
				offlineProperties[property] = Value;
			}
			else
			{
				offlineProperties.Add(property, Value);
			}
		}
		else if(dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Internet)
		{
			if(PhotonNetwork.room != null)
			{
				PhotonNetwork.room.SetCustomProperties(roomProperties);
			}
		}
		else
		{
			if(PhotonNetwork.room != null)
			{
				PhotonNetwork.room.SetCustomProperties(roomProperties);
			}
		}
	}

	public void SetPlayerProperty(string property, string Value)
	{
		Hashtable playerProperties = new Hashtable();
		playerProperties.Add(property, Value);
		// Goes straight to Photon whatever the network system is.
		PhotonNetwork.player.SetCustomProperties(playerProperties);
	}

	public string GetRoomProperty(string property)
	{
		// Offline, the room argument is ignored and only the local dictionary is read.
		return GetRoomProperty(PhotonNetwork.room, property);
	}

	public string GetRoomProperty(RoomInfo room, string property)
	{
		if(dalvevikNet == null)
		{
			return string.Empty;
		}
		if(dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline)
		{
			if(offlineProperties == null)
			{
				return string.Empty;
			}
			if(!offlineProperties.ContainsKey(property))
			{
				return string.Empty;
			}
			return offlineProperties[property];
		}
		else
		{
			if(room == null)
			{
				return string.Empty;
			}
			if(!RoomHasProperty(room, property))
			{
				return string.Empty;
			}
			// Online values are turned into strings with ToString.
			return room.customProperties[property].ToString();
		}
	}

	public byte[] GetRoomPropertyAsByteArray(RoomInfo room, string property)
	{
		if(dalvevikNet == null)
		{
			return null;
		}
		if(dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline)
		{
			return null;
		}
		else
		{
			if(room == null)
			{
				return null;
			}
			if(!RoomHasProperty(room, property))
			{
				return null;
			}
			// The cast requires the stored value to be a byte array.
			return (byte[])room.customProperties[property];
		}
	}

	public float GetRoomPropertyAsFloat(string property)
	{
		float v = 0f;
		string vString = GetRoomProperty(property);
		// Missing or unparseable text leaves v at 0: "2.5" gives 2.5, an empty string gives 0.
		float.TryParse(vString, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
		return v;
	}

	public int GetRoomPropertyAsInt(RoomInfo room, string property)
	{
		int v = 0;
		string vString = GetRoomProperty(room, property);
		// Parses whole numbers in the current culture, so a stored "2.5" gives 0, not 2.
		int.TryParse(vString, out v);
		return v;
	}

	public int GetRoomPropertyAsInt(string property)
	{
		int v = 0;
		string vString = GetRoomProperty(property);
		int.TryParse(vString, out v);
		return v;
	}

	public bool RoomHasProperty(RoomInfo room, string property)
	{
		if(room == null)
		{
			return false;
		}
		// Each check returns false instead of throwing.
		if(room.customProperties == null)
		{
			return false;
		}
		if(!room.customProperties.ContainsKey(property))
		{
			return false;
		}

		return true;
	}

	public Dictionary<string, string> GetAllRoomProperties()
	{
		Dictionary<string, string> propertiesLocal = new Dictionary<string, string>();
		if(dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline)
		{
			if(offlineProperties == null)
			{
				return propertiesLocal;
			}
			foreach(string s in offlineProperties.Keys)
			{
				// Values pass through GetRoomProperty, so every one comes back as a string.
				string v = GetRoomProperty(s);
				propertiesLocal.Add(s, v);
			}
			return propertiesLocal;
		}

		// Outside a room the result is empty.
		if(!dalvevikNet.InRoom())
		{
			return propertiesLocal;
		}
		foreach(string s in PhotonNetwork.room.customProperties.Keys)
		{
			string v = GetRoomProperty(s);
			propertiesLocal.Add(s, v);
		}

		return propertiesLocal;
	}

	public static void DebugRoomProperties()
	{
		Debug.Log("------------DebugRoomProperties------------");
		// Outside a room only the markers are logged; inside, a scene properties component must
		// exist.
		if(PhotonNetwork.room == null)
		{
			Debug.Log("Not in a room!");
		}
		else
		{
			foreach(string s in PhotonNetwork.room.customProperties.Keys)
			{
				Debug.Log(s + ": " + PhotonNetwork.room.customProperties[s]);
			}

			dalvevikNetworkProperties sceneProperties = GetSceneNetworkProperties();
			if(sceneProperties.offlineProperties != null)
			{
				foreach(string s in sceneProperties.offlineProperties.Keys)
				{
					Debug.Log("(offline): " + s + ": " + sceneProperties.offlineProperties[s]);
				}
			}

			Debug.Log("------------DebugPlayerProperties------------");

			PhotonPlayer[] players = dalvevikNetworkController.GetPlayerList();
			foreach(PhotonPlayer player in players)
			{
				foreach(string s in player.customProperties.Keys)
				{
					Debug.Log("[" + player.name + "] " + s + ": " + player.customProperties[s]);
				}
			}
		}
		Debug.Log("-------------------------------------------");
	}

	// Update is called once per frame
	void Update()
	{
		CheckInitialized();
		if(showDebug)
		{
			// Cleared before logging so a single toggle logs exactly once.
			showDebug = false;
			DebugRoomProperties();
		}
	}

	public void WaitForBusy()
	{
	}

	public void ClearBusy()
	{
	}
}
