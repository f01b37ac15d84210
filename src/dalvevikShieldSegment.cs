using UnityEngine;

// Marks a shield's trigger collider: rounds and line-of-fire checks stop at it.
public class dalvevikShieldSegment : MonoBehaviour
{
}
