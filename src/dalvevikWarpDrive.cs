using UnityEngine;

public class dalvevikWarpDrive : dalvevikShipComponent
{
}
