// Temporary: replaced by the physics stand-in.
namespace UnityEngine
{
    public class Rigidbody : Component { }
    public class Collider : Component { }
    public static class Physics
    {
        internal static void Simulate(float dt) { }
        internal static void ResetAll() { }
    }
}
