// Stand-in for the Unity 4 Standard Assets image effects the camera switches on and off; nothing is drawn.
using UnityEngine;

public class AntialiasingAsPostEffect : MonoBehaviour { }

public class FastBloom : MonoBehaviour { }
