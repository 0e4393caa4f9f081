// Stand-in for Unity's physics queries: sphere, capsule and box colliders on layers, overlaps and raycasts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        /// <summary>Every enabled collider that is active in the scene and on a layer in mask.</summary>
        internal static IEnumerable<Collider> Colliders(int mask) =>
            Loop.SceneObjects.Where(g => g.activeInHierarchy && (mask & (1 << g.layer)) != 0)
                .SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled);

        /// <summary>How far point lies outside the collider (zero or less inside), and its closest point on it.</summary>
        internal static float Distance(Collider collider, Vector3 point, out Vector3 closest)
        {
            Transform t = collider.transform;
            Vector3 s = t.lossyScale;
            float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            switch (collider)
            {
                case SphereCollider sphere:
                {
                    Vector3 c = t.TransformPoint(sphere.center);
                    float r = sphere.radius * scale;
                    Vector3 d = point - c;
                    closest = d.magnitude > r ? c + d.normalized * r : point;
                    return d.magnitude - r;
                }
                case CapsuleCollider capsule:
                {
                    Vector3 c = t.TransformPoint(capsule.center);
                    Vector3 axis = t.rotation * (capsule.direction == 0 ? Vector3.right : capsule.direction == 2 ? Vector3.forward : Vector3.up);
                    float r = capsule.radius * scale;
                    float half = Math.Max(0f, capsule.height * scale / 2f - r);
                    float along = Math.Max(-half, Math.Min(half, Vector3.Dot(point - c, axis)));
                    Vector3 onAxis = c + axis * along;
                    Vector3 d = point - onAxis;
                    closest = d.magnitude > r ? onAxis + d.normalized * r : point;
                    return d.magnitude - r;
                }
                case BoxCollider box:
                {
                    Vector3 c = t.TransformPoint(box.center);
                    Vector3 h = Vector3.Scale(box.size, s) / 2f;
                    // The box is treated as axis-aligned in world space and the transform's
                    // rotation is ignored, while Unity tests the rotated box.
                    closest = new Vector3(Clamp(point.x, c.x - h.x, c.x + h.x), Clamp(point.y, c.y - h.y, c.y + h.y), Clamp(point.z, c.z - h.z, c.z + h.z));
                    float outside = (point - closest).magnitude;
                    if (outside > 0f) return outside;
                    return -Math.Min(h.x - Math.Abs(point.x - c.x), Math.Min(h.y - Math.Abs(point.y - c.y), h.z - Math.Abs(point.z - c.z)));
                }
            }
            closest = collider.transform.position;
            return (point - closest).magnitude;
        }

        static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask).Where(c => Distance(c, position, out _) <= radius).ToArray();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            SphereCast(ray, 0f, out hitInfo, maxDistance, layerMask);

        /// <summary>Marches a sphere along the ray and reports the first collider it touches.</summary>
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            Collider[] colliders = Colliders(layerMask).ToArray();
            float travelled = 0f;
            // A collider that already touches the start point is reported at distance 0, while
            // Unity's Raycast and SphereCast skip colliders that the ray or sphere starts inside.
            // Reported distances are only as exact as the 0.001 contact tolerance and step.
            while (travelled <= maxDistance && colliders.Length > 0)
            {
                Vector3 p = ray.GetPoint(travelled);
                float nearest = float.MaxValue;
                foreach (Collider c in colliders)
                {
                    float d = Distance(c, p, out Vector3 closest) - radius;
                    if (d <= 0.001f)
                    {
                        Vector3 normal = (p - closest).normalized;
                        if (normal == Vector3.zero) normal = -ray.direction;
                        hitInfo = new RaycastHit { point = radius > 0f ? closest : p, normal = normal, distance = travelled, collider = c };
                        return true;
                    }
                    nearest = Math.Min(nearest, d);
                }
                travelled += Math.Max(nearest, 0.001f);
            }
            return false;
        }
    }
}
