// Stand-in for Unity's physics (Unity 4 API): rigidbodies moved each fixed step, colliders as simple shapes, queries and trigger/collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// ForceMode.VelocityChange, which Unity defines, is missing from this enum.
    /// </summary>
    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

    /// <summary>
    /// This stub Rigidbody has no AddTorque, AddForceAtPosition or MovePosition, all of which
    /// Unity's Rigidbody offers.
    /// </summary>
    public class Rigidbody : Component
    {
        Vector3 linear, angular, acceleration, velocityChange;

        public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f;
        public bool useGravity = true, isKinematic, freezeRotation, detectCollisions = true;

        public Vector3 velocity { get { return linear; } set { linear = value; } }
        public Vector3 angularVelocity { get { return angular; } set { angular = value; } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { Add(ref acceleration, ref velocityChange, force, mode); }

        // Forces wait for the next step.
        void Add(ref Vector3 perSecond, ref Vector3 change, Vector3 v, ForceMode mode)
        {
            if (mode == ForceMode.Force) perSecond += v / mass;
            else if (mode == ForceMode.Acceleration) perSecond += v;
            else if (mode == ForceMode.Impulse) change += v / mass;
            else change += v;
        }

        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                linear += velocityChange + (acceleration + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
                linear *= Mathf.Max(0f, 1f - drag * dt);
                angular *= Mathf.Max(0f, 1f - angularDrag * dt);
                if (freezeRotation) angular = Vector3.zero;
                if (angular.magnitude > maxAngularVelocity) angular = angular.normalized * maxAngularVelocity;
                position += linear * dt;
                float degrees = angular.magnitude * dt * Mathf.Rad2Deg;
                if (degrees > 0f) rotation = Quaternion.AngleAxis(degrees, angular) * rotation;
            }
            acceleration = velocityChange = Vector3.zero;
        }
    }

    /// <summary>
    /// Unity's Physics also has Linecast, CapsuleCast, Raycast overloads with no hit result and
    /// IgnoreLayerCollision; none exist here, so layers never stop two colliders from touching.
    /// </summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4, AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        class Contact { public Collider a, b; public bool trigger; public Vector3 normal, point; }

        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static Dictionary<(int, int), Contact> touching = new Dictionary<(int, int), Contact>();

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) throw new NullReferenceException("IgnoreCollision needs two colliders.");
            if (ignore) ignored.Add(Key(collider1, collider2));
            else ignored.Remove(Key(collider1, collider2));
        }

        static List<T> Live<T>() where T : Component
        {
            return Engine.AllSceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>()
                .Where(c => !c.destroyed && (!(c is Collider col) || col.enabled)).ToList();
        }

        // Queries (hitting triggers too, as Unity 4 does by default)

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Nearest(ray, 0f, distance, layerMask, out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Hits(ray, 0f, distance, layerMask).ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(new Ray(origin, direction), distance, layerMask);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Nearest(new Ray(origin, direction), radius, distance, layerMask, out hitInfo);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            return OverlapSphere(position, radius, layerMask).Length > 0;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var sphere = new Shape { center = position, radius = radius, rot = Quaternion.identity };
            return Live<Collider>().Where(c => InMask(c, layerMask) && Shape.Overlap(sphere, c.WorldShape(), out _, out _, out _)).ToArray();
        }

        static bool InMask(Collider c, int layerMask) { return ((1 << c.gameObject.layer) & layerMask) != 0; }

        internal static bool Cast(Collider c, Shape shape, Ray ray, float radius, float distance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            if (!shape.Cast(ray, radius, distance, out float t, out Vector3 point, out Vector3 normal)) return false;
            hit = new RaycastHit { point = point, normal = normal, distance = t, collider = c };
            return true;
        }

        static IEnumerable<RaycastHit> Hits(Ray ray, float radius, float distance, int layerMask)
        {
            ray = new Ray(ray.origin, ray.direction);
            foreach (Collider c in Live<Collider>())
                if (InMask(c, layerMask) && Cast(c, c.WorldShape(), ray, radius, distance, out RaycastHit hit)) yield return hit;
        }

        static bool Nearest(Ray ray, float radius, float distance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (RaycastHit h in Hits(ray, radius, distance, layerMask))
                if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
            return found;
        }

        // The fixed step: move bodies, then find contacts, push solid bodies apart and send the messages.

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody body in Live<Rigidbody>()) body.Step(dt);

            List<Collider> all = Live<Collider>();
            int n = all.Count;
            var shapes = new Shape[n];
            var boxes = new Bounds[n];
            var bodies = new Rigidbody[n];
            for (int i = 0; i < n; i++)
            {
                shapes[i] = all[i].WorldShape();
                boxes[i] = shapes[i].Bounds();
                bodies[i] = all[i].attachedRigidbody;
            }

            var now = new Dictionary<(int, int), Contact>();
            for (int i = 0; i < n; i++)
            {
                if (ReferenceEquals(bodies[i], null)) continue;
                for (int j = 0; j < n; j++)
                {
                    Rigidbody a = bodies[i], b = bodies[j];
                    if (i == j || ReferenceEquals(a, b) || (!ReferenceEquals(b, null) && j < i)) continue;
                    if (all[i].gameObject == all[j].gameObject || !a.detectCollisions || (!ReferenceEquals(b, null) && !b.detectCollisions)) continue;
                    (int, int) key = Key(all[i], all[j]);
                    if (ignored.Contains(key) || !boxes[i].Intersects(boxes[j])) continue;
                    if (!Shape.Overlap(shapes[i], shapes[j], out Vector3 normal, out float depth, out Vector3 point)) continue;
                    bool trigger = all[i].isTrigger || all[j].isTrigger;
                    if (!trigger && !Dynamic(a) && !Dynamic(b)) continue;
                    now[key] = new Contact { a = all[i], b = all[j], trigger = trigger, normal = normal, point = point };
                    if (!trigger) Separate(a, b, normal, depth);
                }
            }

            var alive = new HashSet<Collider>(all);
            var ended = touching.Where(p => !now.ContainsKey(p.Key) && alive.Contains(p.Value.a) && alive.Contains(p.Value.b)).Select(p => p.Value).ToList();
            Dictionary<(int, int), Contact> before = touching;
            touching = now;
            foreach (var p in now.ToList())
                Send(p.Value, before.TryGetValue(p.Key, out Contact old) && old.trigger == p.Value.trigger ? "Stay" : "Enter");
            foreach (Contact c in ended) Send(c, "Exit");
        }

        static bool Dynamic(Rigidbody r) { return !ReferenceEquals(r, null) && !r.isKinematic; }

        static Vector3 Velocity(Rigidbody r) { return ReferenceEquals(r, null) ? Vector3.zero : r.velocity; }

        // normal points from b towards a; the approaching part of the relative velocity is taken away.
        static void Separate(Rigidbody a, Rigidbody b, Vector3 normal, float depth)
        {
            float ia = Dynamic(a) ? 1f / a.mass : 0f, ib = Dynamic(b) ? 1f / b.mass : 0f;
            if (ia > 0f) a.position += normal * (depth * ia / (ia + ib));
            if (ib > 0f) b.position -= normal * (depth * ib / (ia + ib));
            float approach = Vector3.Dot(Velocity(a) - Velocity(b), normal);
            if (approach >= 0f) return;
            float impulse = -approach / (ia + ib);
            if (ia > 0f) a.velocity += normal * (impulse * ia);
            if (ib > 0f) b.velocity -= normal * (impulse * ib);
        }

        static void Send(Contact c, string phase)
        {
            if (c.trigger)
            {
                Deliver(c.a, "OnTrigger" + phase, c.b);
                Deliver(c.b, "OnTrigger" + phase, c.a);
                return;
            }
            bool exit = phase == "Exit";
            Deliver(c.a, "OnCollision" + phase, MakeCollision(c.a, c.b, c.normal, c.point, exit));
            Deliver(c.b, "OnCollision" + phase, MakeCollision(c.b, c.a, -c.normal, c.point, exit));
        }

        static Collision MakeCollision(Collider self, Collider other, Vector3 normal, Vector3 point, bool exit)
        {
            Rigidbody otherBody = other.attachedRigidbody;
            return new Collision
            {
                collider = other,
                rigidbody = otherBody,
                relativeVelocity = Velocity(otherBody) - Velocity(self.attachedRigidbody),
                contacts = exit ? new ContactPoint[0] : new[] { new ContactPoint { point = point, normal = normal, thisCollider = self, otherCollider = other } }
            };
        }

        // To every behaviour, enabled or not, on the collider's object and on its rigidbody's object.
        static void Deliver(Collider self, string message, object arg)
        {
            if (self.destroyed) return;
            var targets = new List<Component>(self.gameObject.components);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.AddRange(body.gameObject.components);
            foreach (Component c in targets)
                if (c is MonoBehaviour && !c.destroyed) Engine.CallMessage(c, message, arg);
        }

        internal static void ResetAll()
        {
            ignored.Clear();
            touching.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }
    }
}
