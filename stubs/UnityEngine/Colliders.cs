// Stand-in for Unity's colliders and hit data (Unity 4 API): spheres, oriented boxes, mesh colliders as their mesh's
// bounding box; ray and sphere casts and overlap tests between these shapes.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody>(); } }
        public Bounds bounds { get { return WorldShape().Bounds(); } }
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

        internal virtual Shape WorldShape() { return Shape.Box(transform, Vector3.zero, Vector3.one); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Shape WorldShape() { return Shape.Sphere(transform, center, radius); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Shape WorldShape() { return Shape.Box(transform, center, size); }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override Shape WorldShape()
        {
            return sharedMesh == null ? base.WorldShape() : Shape.Box(transform, sharedMesh.bounds.center, sharedMesh.bounds.size);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;

        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                return body != null ? body.transform : collider != null ? collider.transform : null;
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
    }

    /// <summary>A collider in world space: a sphere, or an oriented box given by centre, rotation and half-sizes.</summary>
    internal struct Shape
    {
        public bool box;
        public Vector3 center, half;
        public Quaternion rot;
        public float radius;

        static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }

        public static Shape Sphere(Transform t, Vector3 center, float radius)
        {
            Vector3 s = Abs(t.lossyScale);
            return new Shape { center = t.TransformPoint(center), rot = Quaternion.identity, radius = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)) };
        }

        public static Shape Box(Transform t, Vector3 center, Vector3 size)
        {
            return new Shape { box = true, center = t.TransformPoint(center), rot = t.rotation, half = Vector3.Scale(Abs(size), Abs(t.lossyScale)) * 0.5f };
        }

        public Vector3 Axis(int i) { return rot * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward); }

        // Half the shape's length along a unit axis.
        float Extent(Vector3 axis)
        {
            if (!box) return radius;
            float e = 0f;
            for (int i = 0; i < 3; i++) e += half[i] * Mathf.Abs(Vector3.Dot(Axis(i), axis));
            return e;
        }

        public Bounds Bounds()
        {
            if (!box) return new Bounds(center, Vector3.one * (radius * 2f));
            Vector3 e = Vector3.zero;
            for (int i = 0; i < 3; i++) e += Abs(Axis(i)) * half[i];
            return new Bounds(center, e * 2f);
        }

        public Vector3 ClosestPoint(Vector3 p)
        {
            if (!box) return (p - center).sqrMagnitude <= radius * radius ? p : center + (p - center).normalized * radius;
            Vector3 local = Quaternion.Inverse(rot) * (p - center);
            for (int i = 0; i < 3; i++) local[i] = Mathf.Clamp(local[i], -half[i], half[i]);
            return center + rot * local;
        }

        /// <summary>Where a sphere of castRadius moving along the unit ray first touches the shape (a ray when 0);
        /// false when it starts inside, as Unity's queries do not report shapes they start in.</summary>
        public bool Cast(Ray ray, float castRadius, float maxDistance, out float t, out Vector3 point, out Vector3 normal)
        {
            point = normal = Vector3.zero;
            if (!box)
            {
                float r = radius + castRadius;
                Vector3 oc = ray.origin - center;
                float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r, disc = b * b - c;
                t = -b - Mathf.Sqrt(Mathf.Max(disc, 0f));
                if (c <= 0f || disc < 0f || t < 0f || t > maxDistance) return false;
                normal = (ray.GetPoint(t) - center).normalized;
                point = center + normal * radius;
                return true;
            }
            Quaternion inv = Quaternion.Inverse(rot);
            Vector3 o = inv * (ray.origin - center), d = inv * ray.direction;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity, sign = 1f;
            int axis = 0;
            t = 0f;
            for (int i = 0; i < 3; i++)
            {
                // Widening each slab by the cast radius tests against a bigger box with square
                // corners, so a sphere passing close to an edge or corner can hit here where
                // Unity's sphere cast, which uses the rounded swept shape, misses.
                float h = half[i] + castRadius;
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (Mathf.Abs(o[i]) > h) return false;
                    continue;
                }
                float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = d[i] > 0f ? -1f : 1f; }
                tmax = Mathf.Min(tmax, t2);
            }
            t = tmin;
            if (tmin > tmax || tmin < 0f || tmin > maxDistance) return false;
            Vector3 at = ray.GetPoint(t);
            normal = Axis(axis) * sign;
            point = castRadius > 0f ? ClosestPoint(at) : at;
            if ((at - point).sqrMagnitude > 1e-8f) normal = (at - point).normalized;
            return true;
        }

        /// <summary>Whether a and b overlap; normal points from b towards a, depth is how far they interpenetrate.</summary>
        public static bool Overlap(Shape a, Shape b, out Vector3 normal, out float depth, out Vector3 point)
        {
            if (!a.box && !b.box)
            {
                Vector3 d = a.center - b.center;
                float dist = d.magnitude;
                normal = dist > 1e-6f ? d / dist : Vector3.up;
                depth = a.radius + b.radius - dist;
                point = b.center + normal * (b.radius - depth * 0.5f);
                return depth > 0f;
            }
            if (!a.box) return SphereBox(a, b, out normal, out depth, out point);
            if (!b.box)
            {
                bool hit = SphereBox(b, a, out normal, out depth, out point);
                normal = -normal;
                return hit;
            }
            normal = Vector3.up;
            depth = float.PositiveInfinity;
            point = Vector3.zero;
            Vector3 between = b.center - a.center;
            for (int k = 0; k < 15; k++)
            {
                Vector3 axis = k < 3 ? a.Axis(k) : k < 6 ? b.Axis(k - 3) : Vector3.Cross(a.Axis((k - 6) / 3), b.Axis((k - 6) % 3));
                if (axis.sqrMagnitude < 1e-6f) continue;
                axis = axis.normalized;
                float along = Vector3.Dot(between, axis), overlap = a.Extent(axis) + b.Extent(axis) - Mathf.Abs(along);
                if (overlap <= 0f) return false;
                if (overlap < depth) { depth = overlap; normal = along > 0f ? -axis : axis; }
            }
            Vector3 pa = a.ClosestPoint(b.center);
            point = (pa + b.ClosestPoint(pa)) * 0.5f;
            return true;
        }

        // Normal points from the box towards the sphere.
        static bool SphereBox(Shape s, Shape box, out Vector3 normal, out float depth, out Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(box.rot) * (s.center - box.center), clamped = local;
            for (int i = 0; i < 3; i++) clamped[i] = Mathf.Clamp(local[i], -box.half[i], box.half[i]);
            float dist = (local - clamped).magnitude;
            if (dist > 1e-6f)
            {
                normal = box.rot * ((local - clamped) / dist);
                depth = s.radius - dist;
            }
            else
            {
                int axis = 0;
                float gap = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                    if (box.half[i] - Mathf.Abs(local[i]) < gap) { gap = box.half[i] - Mathf.Abs(local[i]); axis = i; }
                float sign = local[axis] >= 0f ? 1f : -1f;
                clamped[axis] = box.half[axis] * sign;
                normal = box.Axis(axis) * sign;
                depth = s.radius + gap;
            }
            point = box.center + box.rot * clamped;
            return depth > 0f;
        }
    }
}
