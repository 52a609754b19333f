// Stand-in for Unity's physics (UnityEngine), plain: bodies take impulses into their velocity at mass 1,
// nothing integrates positions; rays hit axis-aligned box colliders.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionZ = 8 }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
        public float angularDrag;
        public RigidbodyConstraints constraints;

        void Apply(ref Vector3 target, Vector3 force, ForceMode mode)
        {
            if (!isKinematic) target = target + (mode == ForceMode.Force ? force * Time.deltaTime : force);
        }

        public void AddTorque(Vector3 torque, ForceMode mode) { Apply(ref angularVelocity, torque, mode); }
        public void AddForce(float x, float y, float z, ForceMode mode) { Apply(ref velocity, new Vector3(x, y, z), mode); }
        public void AddRelativeForce(float x, float y, float z, ForceMode mode) { Apply(ref velocity, transform.rotation * new Vector3(x, y, z), mode); }
    }

    public struct JointSpring
    {
        public float spring, damper, targetPosition;
    }

    public struct JointLimits
    {
        public float min, max;
    }

    public class HingeJoint : Component
    {
        public JointSpring spring;
        public JointLimits limits;
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class Collision
    {
        public Vector3 relativeVelocity;
        public Collider collider;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>The nearest box, active in the hierarchy, that the ray enters.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            hit = new RaycastHit { distance = float.MaxValue };
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                Vector3 c = box.transform.position + box.center, h = Vector3.Scale(box.size, box.transform.localScale) * 0.5f;
                float near = 0, far = float.MaxValue;
                float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
                float[] lo = { c.x - h.x, c.y - h.y, c.z - h.z }, hi = { c.x + h.x, c.y + h.y, c.z + h.z };
                for (int i = 0; i < 3; i++)
                {
                    if (d[i] == 0) { if (o[i] < lo[i] || o[i] > hi[i]) far = -1; continue; }
                    // direction is not normalised here, unlike in Unity, so distances come out in
                    // multiples of its length.
                    float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                // near starts at 0, so a ray starting inside a box hits it at distance 0. Unity
                // ignores colliders that contain the origin, and by default the Ignore Raycast
                // layer, which nothing here leaves out.
                if (near <= far && near < hit.distance)
                    hit = new RaycastHit { point = origin + direction * near, distance = near, collider = box };
            }
            return hit.collider != null;
        }
    }

    public static class LayerMask
    {
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "HideFromPhysicsAndRender" };
        public static int NameToLayer(string name) { return Array.IndexOf(layers, name); }
    }
}
