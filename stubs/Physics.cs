// Stand-in for Unity's physics, without a physics engine: colliders are axis-aligned boxes, rays
// test them, overlaps send trigger and collision messages; nothing moves bodies.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Unity's bounds enclose the box after rotation and scale. Here only center is rotated,
        /// and size stays along the world axes with no scale applied.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position + transform.rotation * center, size);
    }

    public class Rigidbody : Component
    {
        public bool useGravity = true;

        // The sum of the forces added, kept since nothing here moves the body.
        public Vector3 force { get; private set; }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public void AddForce(float x, float y, float z)
        {
            force += new Vector3(x, y, z);
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }

        public GameObject gameObject => collider.gameObject;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5
        };

        // A user layer, as the project's settings would name it.
        public static void SetLayerName(int layer, string layerName)
        {
            layers[layerName] = layer;
        }

        public static int NameToLayer(string layerName)
        {
            return layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset()
        {
            touching.Clear();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        // Nearest first; a box that holds the ray's origin is not hit.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            Ray ray = new Ray(origin, direction);
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Engine.Objects<Collider>())
            {
                Bounds box = c.bounds;
                if ((layerMask & 1 << c.gameObject.layer) != 0 && !box.Contains(origin) && box.IntersectRay(ray, out float distance) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { collider = c, distance = distance });
                }
            }
            // Unity's RaycastAll returns hits in no set order, while this stub sorts them by
            // distance.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // Each frame: overlapping boxes, one of them with a body, send OnTriggerEnter/Stay/Exit when
        // either is a trigger, else OnCollisionEnter, to both objects.
        internal static void Contacts()
        {
            Collider[] all = Engine.Objects<Collider>().ToArray();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length; j++)
                {
                    if ((all[i].GetComponent<Rigidbody>() != null || all[j].GetComponent<Rigidbody>() != null) && all[i].bounds.Intersects(all[j].bounds))
                    {
                        now.Add((all[i], all[j]));
                    }
                }
            }
            foreach ((Collider a, Collider b) in now)
            {
                bool isNew = !touching.Contains((a, b));
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a, b, isNew ? "OnTriggerEnter" : "OnTriggerStay");
                }
                else if (isNew)
                {
                    // Only OnCollisionEnter is sent. Unity also sends OnCollisionStay while
                    // contact lasts and OnCollisionExit when it ends, and this stub sends neither.
                    Engine.SendToObject(a.gameObject, "OnCollisionEnter", new Collision { collider = b });
                    Engine.SendToObject(b.gameObject, "OnCollisionEnter", new Collision { collider = a });
                }
            }
            foreach ((Collider a, Collider b) in touching.Where(pair => !now.Contains(pair)))
            {
                if (a != null && b != null && (a.isTrigger || b.isTrigger))
                {
                    Send(a, b, "OnTriggerExit");
                }
            }
            touching = now;
        }

        static void Send(Collider a, Collider b, string message)
        {
            Engine.SendToObject(a.gameObject, message, b);
            Engine.SendToObject(b.gameObject, message, a);
        }
    }
}
