// Stand-in for the Unity engine's 2D physics, plain: circle and box colliders, triggers (enter, stay, exit) and
// collision enter between overlapping colliders each fixed step, raycasts with layer masks, ignored pairs, and
// rigidbodies with velocity, impulses, drag and kinematic moves. Contacts only push bodies apart; nothing bounces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        internal Vector2 Center
        {
            get { return transform.TransformPoint(offset); }
        }

        internal Rigidbody2D Body
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }

        public bool OverlapPoint(Vector2 point)
        {
            return Distance(point) <= 0;
        }

        /// <summary>
        /// Signed distance of a point from the shape (negative inside).
        /// </summary>
        internal abstract float Distance(Vector2 point);

        /// <summary>
        /// Distance along a unit direction to the shape's outline, or infinity when the ray misses.
        /// </summary>
        internal abstract float Cast(Vector2 origin, Vector2 direction);

        internal abstract Vector2[] Corners();
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            }
        }

        internal override float Distance(Vector2 point)
        {
            return Vector2.Distance(point, Center) - WorldRadius;
        }

        internal override float Cast(Vector2 origin, Vector2 direction)
        {
            Vector2 toOrigin = origin - Center;
            float b = Vector2.Dot(toOrigin, direction);
            float c = toOrigin.sqrMagnitude - WorldRadius * WorldRadius;
            if (c <= 0)
            {
                return 0;
            }
            float discriminant = b * b - c;
            if (discriminant < 0 || b > 0)
            {
                return float.PositiveInfinity;
            }
            return -b - Mathf.Sqrt(discriminant);
        }

        internal override Vector2[] Corners()
        {
            return null;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        private Vector2 ToLocal(Vector2 point)
        {
            Vector2 local = Quaternion.Inverse(transform.rotation) * (Vector3)(point - Center);
            Vector3 scale = transform.lossyScale;
            return new Vector2(local.x / Math.Abs(scale.x), local.y / Math.Abs(scale.y));
        }

        private Vector2 HalfSize
        {
            get { return size / 2; }
        }

        internal override float Distance(Vector2 point)
        {
            Vector2 local = ToLocal(point);
            Vector3 scale = transform.lossyScale;
            float dx = (Math.Abs(local.x) - HalfSize.x) * Math.Abs(scale.x);
            float dy = (Math.Abs(local.y) - HalfSize.y) * Math.Abs(scale.y);
            return dx > 0 || dy > 0 ? new Vector2(Math.Max(dx, 0), Math.Max(dy, 0)).magnitude : Math.Max(dx, dy);
        }

        internal override float Cast(Vector2 origin, Vector2 direction)
        {
            Vector2 from = ToLocal(origin);
            Vector2 to = ToLocal(origin + direction);
            Vector2 localDirection = to - from;
            float enter = 0;
            float exit = float.PositiveInfinity;
            float[] start = { from.x, from.y };
            float[] step = { localDirection.x, localDirection.y };
            float[] half = { HalfSize.x, HalfSize.y };
            for (int axis = 0; axis < 2; axis++)
            {
                if (Math.Abs(step[axis]) < 1e-9f)
                {
                    if (Math.Abs(start[axis]) > half[axis])
                    {
                        return float.PositiveInfinity;
                    }
                    continue;
                }
                float t1 = (-half[axis] - start[axis]) / step[axis];
                float t2 = (half[axis] - start[axis]) / step[axis];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            return enter <= exit ? enter : float.PositiveInfinity;
        }

        internal override Vector2[] Corners()
        {
            Vector2 h = HalfSize;
            return new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) }
                .Select(c => (Vector2)transform.TransformPoint(offset + c)).ToArray();
        }
    }

    public class Rigidbody2D : Component
    {
        [NonSerialized]
        private Vector2? movePosition;

        [NonSerialized]
        private float? moveRotation;

        public Vector2 velocity { get; set; }
        public float drag { get; set; }
        public bool isKinematic { get; set; }

        public Vector2 position
        {
            get { return transform.position; }
        }

        public float rotation
        {
            get { return transform.eulerAngles.z; }
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            // Bodies weigh one unit.
            velocity += force * (mode == ForceMode2D.Impulse ? 1 : Time.fixedDeltaTime);
        }

        public void MovePosition(Vector2 target)
        {
            movePosition = target;
        }

        public void MoveRotation(float angle)
        {
            moveRotation = angle;
        }

        /// <summary>
        /// Unlike Unity, which also pulls a dynamic body down by its gravity scale each step, this
        /// stub applies no gravity. A body that is not kinematic moves only by its velocity, and
        /// drag then scales that velocity by 1 / (1 + drag × deltaTime). For example, drag 1 over a
        /// 0.02 step keeps 1 / 1.02, about 98 percent, of the speed.
        /// </summary>
        internal void Step(float deltaTime)
        {
            Vector3 current = transform.position;
            if (movePosition.HasValue)
            {
                transform.position = new Vector3(movePosition.Value.x, movePosition.Value.y, current.z);
                movePosition = null;
            }
            else if (!isKinematic)
            {
                transform.position = current + (Vector3)(velocity * deltaTime);
                velocity = velocity * (1 / (1 + drag * deltaTime));
            }
            if (moveRotation.HasValue)
            {
                transform.rotation = Quaternion.Euler(0, 0, moveRotation.Value);
                moveRotation = null;
            }
        }
    }

    /// <summary>
    /// Keeps its body at most the distance from the connected body's anchor.
    /// </summary>
    public class DistanceJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public Vector2 connectedAnchor { get; set; }
        public Vector2 anchor { get; set; }
        public float distance { get; set; } = 1;

        internal void Constrain()
        {
            // In Unity, a joint without a connected body holds to the connected anchor as a fixed
            // point in the world; this stub does nothing in that case. It also only pulls the body
            // back when it is too far, which Unity does only with maxDistanceOnly set. It moves
            // the transform directly and leaves the velocity unchanged.
            if (connectedBody == null || !enabled)
            {
                return;
            }
            Vector2 target = connectedBody.transform.TransformPoint(connectedAnchor);
            Vector2 own = transform.TransformPoint(anchor);
            Vector2 apart = own - target;
            if (apart.magnitude > distance)
            {
                transform.position += (Vector3)(apart.normalized * distance - apart);
            }
        }
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }

    public static class Physics2D
    {
        private const int DefaultRaycastLayers = ~(1 << 2);

        private static readonly HashSet<Tuple<Collider2D, Collider2D>> ignored = new HashSet<Tuple<Collider2D, Collider2D>>();
        private static HashSet<Tuple<Collider2D, Collider2D>> touching = new HashSet<Tuple<Collider2D, Collider2D>>();
        private static readonly HashSet<int> ignoredLayerPairs = new HashSet<int>();

        /// <summary>
        /// The layer collision settings: colliders on these two layers pass through each other.
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            ignoredLayerPairs.Add(layer1 * 32 + layer2);
            ignoredLayerPairs.Add(layer2 * 32 + layer1);
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add(Tuple.Create(collider1, collider2));
                ignored.Add(Tuple.Create(collider2, collider1));
            }
            else
            {
                ignored.Remove(Tuple.Create(collider1, collider2));
                ignored.Remove(Tuple.Create(collider2, collider1));
            }
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            return Cast(origin, direction, Mathf.Infinity, DefaultRaycastLayers).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, direction, distance, layerMask).OrderBy(h => h.distance).FirstOrDefault();
        }

        private static IEnumerable<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 unit = direction.normalized;
            foreach (Collider2D collider in ActiveColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                // A miss is an infinite distance, which an infinite ray must not count as a hit.
                float hit = collider.Cast(origin, unit);
                if (hit <= distance && !float.IsPositiveInfinity(hit))
                {
                    yield return new RaycastHit2D { collider = collider, point = origin + unit * hit, distance = hit };
                }
            }
        }

        private static List<Collider2D> ActiveColliders()
        {
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList();
        }

        internal static void Forget(Component component)
        {
            touching.RemoveWhere(pair => pair.Item1 == component || pair.Item2 == component);
        }

        internal static void Simulate(float deltaTime)
        {
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.Step(deltaTime);
            }
            foreach (DistanceJoint2D joint in Object.FindObjectsOfType<DistanceJoint2D>())
            {
                joint.Constrain();
            }

            List<Collider2D> colliders = ActiveColliders();
            HashSet<Tuple<Collider2D, Collider2D>> now = new HashSet<Tuple<Collider2D, Collider2D>>();
            List<Action> messages = new List<Action>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i];
                    Collider2D b = colliders[j];
                    Rigidbody2D bodyA = a.Body;
                    Rigidbody2D bodyB = b.Body;
                    Vector2 normal;
                    if ((bodyA == null && bodyB == null) || bodyA == bodyB || ignored.Contains(Tuple.Create(a, b))
                        || ignoredLayerPairs.Contains(a.gameObject.layer * 32 + b.gameObject.layer) || !Overlap(a, b, out normal))
                    {
                        continue;
                    }
                    Tuple<Collider2D, Collider2D> pair = Tuple.Create(a, b);
                    now.Add(pair);
                    bool entered = !touching.Contains(pair);
                    if (a.isTrigger || b.isTrigger)
                    {
                        string message = entered ? "OnTriggerEnter2D" : "OnTriggerStay2D";
                        messages.Add(() => Notify(a, message, b));
                        messages.Add(() => Notify(b, message, a));
                        continue;
                    }
                    Separate(bodyA, bodyB, normal);
                    // Unity also sends OnCollisionStay2D and OnCollisionExit2D, but this stub
                    // sends only the enter message. A non-trigger pair that stops touching gets no
                    // message, because the exit loop below takes only trigger pairs.
                    if (entered)
                    {
                        messages.Add(() => Notify(a, "OnCollisionEnter2D", new Collision2D { gameObject = b.gameObject }));
                        messages.Add(() => Notify(b, "OnCollisionEnter2D", new Collision2D { gameObject = a.gameObject }));
                    }
                }
            }
            foreach (Tuple<Collider2D, Collider2D> pair in touching.Where(p => !now.Contains(p) && (p.Item1.isTrigger || p.Item2.isTrigger)))
            {
                Tuple<Collider2D, Collider2D> ended = pair;
                messages.Add(() => Notify(ended.Item1, "OnTriggerExit2D", ended.Item2));
                messages.Add(() => Notify(ended.Item2, "OnTriggerExit2D", ended.Item1));
            }
            touching = now;
            foreach (Action message in messages)
            {
                message();
            }
        }

        /// <summary>
        /// Sends the message to the collider's object and, if another, to the object of its rigidbody.
        /// </summary>
        private static void Notify(Collider2D target, string message, object argument)
        {
            if (target == null)
            {
                return;
            }
            Rigidbody2D body = target.Body;
            foreach (GameObject receiver in new[] { target.gameObject, body != null ? body.gameObject : null }.Distinct())
            {
                if (receiver == null)
                {
                    continue;
                }
                foreach (MonoBehaviour behaviour in receiver.components.OfType<MonoBehaviour>().ToList())
                {
                    if (behaviour.IsActiveAndEnabled)
                    {
                        Engine.Send(behaviour, message, argument);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes a moving body out along the contact normal and drops its velocity into the contact.
        /// </summary>
        private static void Separate(Rigidbody2D bodyA, Rigidbody2D bodyB, Vector2 normal)
        {
            // Unlike Unity, which shares the push between two dynamic bodies, this stub moves only
            // one body by the whole overlap vector. That body is the first one, unless it is
            // missing or kinematic, in which case it is the second.
            Rigidbody2D body = bodyA != null && !bodyA.isKinematic ? bodyA : bodyB;
            if (body == null || body.isKinematic)
            {
                return;
            }
            Vector2 push = body == bodyA ? -normal : normal;
            body.transform.position += (Vector3)push;
            Vector2 direction = push.normalized;
            float into = Vector2.Dot(body.velocity, direction);
            if (into < 0)
            {
                body.velocity -= direction * into;
            }
        }

        /// <summary>
        /// Whether the shapes overlap; the normal points from a to b, as long as the overlap is deep.
        /// </summary>
        private static bool Overlap(Collider2D a, Collider2D b, out Vector2 normal)
        {
            CircleCollider2D circleA = a as CircleCollider2D;
            CircleCollider2D circleB = b as CircleCollider2D;
            normal = Vector2.zero;
            if (circleA != null || circleB != null)
            {
                CircleCollider2D circle = circleA ?? circleB;
                Collider2D other = circle == a ? b : a;
                Vector2 center = circle.Center;
                float depth = -(other.Distance(center) - circle.WorldRadius);
                if (circleA != null && circleB != null)
                {
                    depth = circleA.WorldRadius + circleB.WorldRadius - Vector2.Distance(circleA.Center, circleB.Center);
                }
                if (depth <= 0)
                {
                    return false;
                }
                Vector2 away = (center - other.Center).normalized;
                normal = (circle == a ? -away : away) * depth;
                return true;
            }
            return BoxesOverlap(a.Corners(), b.Corners(), out normal);
        }

        private static bool BoxesOverlap(Vector2[] a, Vector2[] b, out Vector2 normal)
        {
            normal = Vector2.zero;
            float least = float.PositiveInfinity;
            foreach (Vector2[] shape in new[] { a, b })
            {
                for (int i = 0; i < 2; i++)
                {
                    Vector2 edge = shape[i + 1] - shape[i];
                    Vector2 axis = new Vector2(-edge.y, edge.x).normalized;
                    float minA = a.Min(p => Vector2.Dot(p, axis)), maxA = a.Max(p => Vector2.Dot(p, axis));
                    float minB = b.Min(p => Vector2.Dot(p, axis)), maxB = b.Max(p => Vector2.Dot(p, axis));
                    float depth = Math.Min(maxA, maxB) - Math.Max(minA, minB);
                    if (depth <= 0)
                    {
                        return false;
                    }
                    if (depth < least)
                    {
                        least = depth;
                        normal = axis * (minA + maxA < minB + maxB ? depth : -depth);
                    }
                }
            }
            return true;
        }
    }
}
