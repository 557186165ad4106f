// A plain stand-in for Unity's engine, written for this project: 2D physics that is not Unity's solver.
// A body with no Rigidbody2D above it integrates gravity and forces; a body under another body is
// carried by the hierarchy and only turns by MoveRotation. Colliders are convex world polygons tested
// by separating axes. Integrating bodies are pushed out of static colliders (up onto a polygon's top
// surface under the collider's corners, out of boxes and circles along the least overlap), keep the
// velocity along the surface and lose some to Unity's default friction; bodies do not push each other.
// It leaves out angular dynamics, continuous collision, joints other than the hinge's placement,
// triggers' messages, effectors and the queries the scripts do not call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public class Rigidbody2D : Component
    {
        public float mass = 1f;
        public float gravityScale = 1f;
        public Vector2 velocity;
        public float angularVelocity;
        public bool simulated = true;
        [NonSerialized] internal Vector2 force;
        [NonSerialized] internal Vector2 impulse;
        [NonSerialized] internal bool hasMoveRotation;
        [NonSerialized] internal float moveRotation;
        [NonSerialized] internal long frictionStep;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Force) this.force += force;
            else impulse += force;
        }

        /// Turns the body to an angle (degrees) at the next physics step.
        public void MoveRotation(float angle)
        {
            hasMoveRotation = true;
            moveRotation = angle;
        }

        internal override void OnEnterScene() { Physics2D.bodies.Add(this); }
        internal override void OnLeaveScene() { Physics2D.bodies.Remove(this); }
    }

    public abstract class Collider2D : Behaviour
    {
        static int nextId;

        public Vector2 offset;
        public bool isTrigger;
        [NonSerialized] internal readonly int id = ++nextId;
        [NonSerialized] internal Vector2[] worldPoints;
        [NonSerialized] internal Vector2 min, max, lastCenter, pointVelocity;
        [NonSerialized] internal long lastStep = -1;
        [NonSerialized] internal int order, visitedBy = -1;
        [NonSerialized] Vector2[] shapePoints;
        [NonSerialized] long shapeChange;
        [NonSerialized] internal Rigidbody2D attachedBody, topBody;

        /// The shape in the object's own space, offset included.
        internal abstract Vector2[] LocalPoints();

        internal void UpdateWorldShape()
        {
            Vector2[] local = LocalPoints();
            long lastChange = transform.lastChangeInChain;
            if (worldPoints != null && lastChange == shapeChange && local.SequenceEqual(shapePoints)) return;
            shapeChange = lastChange;
            shapePoints = local;
            worldPoints = new Vector2[local.Length];
            for (int i = 0; i < local.Length; i++) worldPoints[i] = transform.TransformPoint(local[i]);
            Geometry2D.Extent(worldPoints, out min, out max);
        }

        internal void Move(Vector2 delta)
        {
            for (int i = 0; i < worldPoints.Length; i++) worldPoints[i] += delta;
            min += delta;
            max += delta;
        }

        internal Vector2 center { get { return (min + max) * 0.5f; } }

        public Bounds bounds
        {
            get
            {
                UpdateWorldShape();
                Vector3 size = max - min;
                return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, transform.position.z), size);
            }
        }

        /// True when this collider's shape overlaps an enabled, solid collider on one of the layers.
        public bool IsTouchingLayers(int layerMask = -1)
        {
            if (!enabled || !gameObject.activeInHierarchy) return false;
            UpdateWorldShape();
            Rigidbody2D ownTop = Physics2D.TopBody(transform);
            foreach (Collider2D other in Physics2D.colliders)
            {
                if (other == this || !other.enabled || other.isTrigger || !other.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << other.gameObject.layer)) == 0) continue;
                if (ownTop != null && ownTop == Physics2D.TopBody(other.transform)) continue;
                other.UpdateWorldShape();
                if (Geometry2D.BoxesOverlap(this, other) && Geometry2D.Overlap(worldPoints, other.worldPoints, out _, out _)) return true;
            }
            return false;
        }

        internal override void OnEnterScene() { Physics2D.colliders.Add(this); }
        internal override void OnLeaveScene() { Physics2D.colliders.Remove(this); }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public float edgeRadius;

        internal override Vector2[] LocalPoints()
        {
            // edgeRadius only widens the box here, leaving square corners, whereas Unity rounds
            // the corners with that radius.
            float halfX = size.x * 0.5f + edgeRadius;
            float halfY = size.y * 0.5f + edgeRadius;
            return new[]
            {
                offset + new Vector2(-halfX, -halfY), offset + new Vector2(halfX, -halfY),
                offset + new Vector2(halfX, halfY), offset + new Vector2(-halfX, halfY)
            };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Vector2[] LocalPoints()
        {
            // A circle is a 16-sided polygon here, while Unity tests an exact circle.
            Vector2[] points = new Vector2[16];
            for (int i = 0; i < points.Length; i++)
            {
                float angle = i * Mathf.PI * 2f / points.Length;
                points[i] = offset + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
            }
            return points;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        Vector2[][] paths = { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };

        /// <summary>
        /// Write-only here, unlike Unity's points, which can also be read.
        /// </summary>
        public Vector2[] points
        {
            set { paths[0] = (Vector2[])value.Clone(); }
        }

        public int pathCount
        {
            get { return paths.Length; }
            set { Array.Resize(ref paths, value); }
        }

        public Vector2[] GetPath(int index) { return (Vector2[])paths[index].Clone(); }

        public void SetPath(int index, Vector2[] points) { paths[index] = (Vector2[])points.Clone(); }

        /// <summary>
        /// Only the first path counts here and it is handled as a convex polygon, while Unity
        /// collides with every path and with concave outlines.
        /// </summary>
        internal override Vector2[] LocalPoints()
        {
            Vector2[] local = new Vector2[paths[0].Length];
            for (int i = 0; i < local.Length; i++) local[i] = paths[0][i] + offset;
            return local;
        }
    }

    public class HingeJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public Vector2 connectedAnchor;

        internal override void OnEnterScene() { Physics2D.hinges.Add(this); }
        internal override void OnLeaveScene() { Physics2D.hinges.Remove(this); }
    }

    // The game only switches it off, and no prefab gives it a force, so it adds none here.
    public class ConstantForce2D : Behaviour
    {
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
    }

    public class Collision2D
    {
        internal Collider2D otherCollider;
        internal ContactPoint2D contact;

        public GameObject gameObject { get { return otherCollider.gameObject; } }
        public Transform transform { get { return otherCollider.transform; } }
        public Vector2 relativeVelocity { get; internal set; }

        /// <summary>
        /// The index is ignored and there is one contact, the middle of the overlap of the two
        /// colliders' bounding boxes, while Unity can report several contacts from its solver.
        /// </summary>
        public ContactPoint2D GetContact(int index) { return contact; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector2 point { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Fixed and internal here, unlike Unity's public, settable Physics2D.gravity, whose
        /// default it matches.
        /// </summary>
        internal static readonly Vector2 gravity = new Vector2(0f, -9.81f);
        const float friction = 0.4f;

        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<HingeJoint2D> hinges = new List<HingeJoint2D>();
        internal static readonly List<ParticleSystem> particleSystems = new List<ParticleSystem>();
        static readonly HashSet<long> ignoredPairs = new HashSet<long>();
        static HashSet<long> touchingPairs = new HashSet<long>();
        static long stepCount;

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore) ignoredPairs.Add(PairKey(collider1, collider2));
            else ignoredPairs.Remove(PairKey(collider1, collider2));
        }

        static long PairKey(Collider2D a, Collider2D b)
        {
            return a.id < b.id ? ((long)a.id << 32) | (uint)b.id : ((long)b.id << 32) | (uint)a.id;
        }

        /// Every collider on the layers that the segment meets, nearest first (distance 0 where it starts inside).
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 segment = direction.normalized * distance;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D collider in colliders)
            {
                // Colliders on bodies with simulated off are still hit here, while Unity leaves
                // them out of queries.
                if (!collider.enabled || !collider.gameObject.activeInHierarchy || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                collider.UpdateWorldShape();
                if (Geometry2D.SegmentEnters(collider.worldPoints, origin, segment, out float fraction))
                {
                    hits.Add(new RaycastHit2D { collider = collider, distance = fraction * distance, point = origin + segment * fraction });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        static readonly Dictionary<Transform, (Rigidbody2D attached, Rigidbody2D top)> bodyCache = new Dictionary<Transform, (Rigidbody2D, Rigidbody2D)>();
        static bool cachingBodies;

        /// The nearest and the topmost Rigidbody2D on an object or above it (kept during a step, where the hierarchy does not change).
        static (Rigidbody2D attached, Rigidbody2D top) Bodies(Transform transform)
        {
            if (cachingBodies && bodyCache.TryGetValue(transform, out (Rigidbody2D, Rigidbody2D) cached)) return cached;
            (Rigidbody2D attached, Rigidbody2D top) above = transform.parent == null ? (null, null) : Bodies(transform.parent);
            Rigidbody2D own = transform.gameObject.GetComponent<Rigidbody2D>();
            (Rigidbody2D, Rigidbody2D) result = own != null ? (own, above.top ?? own) : above;
            if (cachingBodies) bodyCache[transform] = result;
            return result;
        }

        internal static Rigidbody2D AttachedBody(Transform transform) { return Bodies(transform).attached; }

        internal static Rigidbody2D TopBody(Transform transform) { return Bodies(transform).top; }

        const float cellSize = 64f;

        /// The cells of a coarse grid that the collider's box covers, so that only near pairs are tested.
        static IEnumerable<(int, int)> Cells(Collider2D collider)
        {
            for (int x = (int)Math.Floor(collider.min.x / cellSize); x <= (int)Math.Floor(collider.max.x / cellSize); x++)
            {
                for (int y = (int)Math.Floor(collider.min.y / cellSize); y <= (int)Math.Floor(collider.max.y / cellSize); y++) yield return (x, y);
            }
        }

        static bool LayersCollide(Collider2D a, Collider2D b)
        {
            return ProjectSettings.layerCollisions[a.gameObject.layer, b.gameObject.layer];
        }

        internal static void Step(float deltaTime)
        {
            stepCount++;
            bodyCache.Clear();
            cachingBodies = true;
            Integrate(deltaTime);
            foreach (HingeJoint2D hinge in hinges.ToArray())
            {
                if (hinge.enabled && hinge.gameObject.activeInHierarchy && hinge.connectedBody != null)
                {
                    // Only moves the object onto the connected anchor, so the hinge has no anchor
                    // of its own, no limits and no motor, unlike Unity's HingeJoint2D, which joins
                    // its two anchors through the solver.
                    hinge.transform.position = hinge.connectedBody.transform.TransformPoint(hinge.connectedAnchor);
                }
            }

            List<Collider2D> moving = new List<Collider2D>();
            List<Collider2D> still = new List<Collider2D>();
            foreach (Collider2D collider in colliders)
            {
                if (!collider.enabled || collider.isTrigger || !collider.gameObject.activeInHierarchy) continue;
                collider.attachedBody = AttachedBody(collider.transform);
                collider.topBody = TopBody(collider.transform);
                if (collider.attachedBody != null && !collider.attachedBody.simulated) continue;
                collider.UpdateWorldShape();
                collider.pointVelocity = collider.lastStep == stepCount - 1 ? (collider.center - collider.lastCenter) / deltaTime
                    : collider.attachedBody != null ? collider.attachedBody.velocity : Vector2.zero;
                (collider.topBody != null ? moving : still).Add(collider);
            }

            Dictionary<(int, int), List<Collider2D>> grid = new Dictionary<(int, int), List<Collider2D>>();
            int order = 0;
            foreach (Collider2D collider in moving.Concat(still))
            {
                collider.order = order++;
                collider.visitedBy = -1;
                foreach ((int, int) cell in Cells(collider))
                {
                    if (!grid.TryGetValue(cell, out List<Collider2D> inCell)) grid[cell] = inCell = new List<Collider2D>();
                    inCell.Add(collider);
                }
            }

            HashSet<long> nowTouching = new HashSet<long>();
            List<(Collider2D, Collider2D)> entered = new List<(Collider2D, Collider2D)>();
            List<(Collider2D, Collider2D)> staticContacts = new List<(Collider2D, Collider2D)>();
            foreach (Collider2D a in moving)
            {
                foreach ((int, int) cell in Cells(a))
                {
                    foreach (Collider2D b in grid[cell])
                    {
                        if (b.order <= a.order || b.visitedBy == a.order) continue;
                        b.visitedBy = a.order;
                        if (ReferenceEquals(a.topBody, b.topBody) || !LayersCollide(a, b) || !Geometry2D.BoxesOverlap(a, b)) continue;
                        long key = PairKey(a, b);
                        if (ignoredPairs.Contains(key) || !Geometry2D.Overlap(a.worldPoints, b.worldPoints, out _, out _)) continue;
                        nowTouching.Add(key);
                        if (!touchingPairs.Contains(key)) entered.Add((a, b));
                        if (b.topBody == null) staticContacts.Add((a, b));
                    }
                }
            }
            touchingPairs = nowTouching;

            ILookup<Rigidbody2D, Collider2D> bodyColliders = moving.ToLookup(collider => collider.topBody);
            foreach ((Collider2D dynamicCollider, Collider2D staticCollider) in staticContacts) PushOut(dynamicCollider, staticCollider, bodyColliders[dynamicCollider.topBody], deltaTime);

            foreach (Collider2D collider in moving.Concat(still))
            {
                collider.lastCenter = collider.center;
                collider.lastStep = stepCount;
            }

            cachingBodies = false;
            foreach ((Collider2D a, Collider2D b) in entered)
            {
                Vector2 contact = new Vector2(Mathf.Max(a.min.x, b.min.x) + Mathf.Min(a.max.x, b.max.x), Mathf.Max(a.min.y, b.min.y) + Mathf.Min(a.max.y, b.max.y)) * 0.5f;
                SendCollision(a, b, contact);
                SendCollision(b, a, contact);
            }

            foreach (ParticleSystem particleSystem in particleSystems.ToArray()) particleSystem.Step(deltaTime);
        }

        static void Integrate(float deltaTime)
        {
            foreach (Rigidbody2D body in bodies.ToArray())
            {
                if (!body.simulated || !body.gameObject.activeInHierarchy)
                {
                    body.force = body.impulse = Vector2.zero;
                    continue;
                }
                if (TopBody(body.transform) == body)
                {
                    body.velocity += (gravity * body.gravityScale + body.force / body.mass) * deltaTime + body.impulse / body.mass;
                    body.transform.position += (Vector3)(body.velocity * deltaTime);
                }
                if (body.hasMoveRotation) body.transform.rotation = Quaternion.Euler(0f, 0f, body.moveRotation);
                body.hasMoveRotation = false;
                body.force = body.impulse = Vector2.zero;
            }
        }

        /// Moves an integrating body out of a static collider and takes the velocity into it away.
        static void PushOut(Collider2D dynamicCollider, Collider2D staticCollider, IEnumerable<Collider2D> bodyColliders, float deltaTime)
        {
            Rigidbody2D body = dynamicCollider.topBody;
            if (!Geometry2D.Overlap(dynamicCollider.worldPoints, staticCollider.worldPoints, out Vector2 axis, out float depth)) return;
            Vector2 push;
            Vector2 normal;
            if (staticCollider is PolygonCollider2D)
            {
                push = Vector2.zero;
                normal = Vector2.up;
                foreach (Vector2 point in dynamicCollider.worldPoints)
                {
                    if (point.x < staticCollider.min.x || point.x > staticCollider.max.x) continue;
                    float below = Geometry2D.TopAt(staticCollider.worldPoints, point.x, out Vector2 surfaceNormal) - point.y;
                    if (below < push.y) continue;
                    push = new Vector2(0f, below);
                    normal = surfaceNormal;
                }
            }
            else
            {
                if (Vector2.Dot(axis, dynamicCollider.center - staticCollider.center) < 0f) axis = -axis;
                push = axis * depth;
                normal = axis;
            }
            if (push != Vector2.zero)
            {
                body.transform.position += (Vector3)push;
                foreach (Collider2D collider in bodyColliders) collider.Move(push);
            }
            float into = Vector2.Dot(body.velocity, normal);
            if (into < 0f) body.velocity -= normal * into;
            if (body.frictionStep == stepCount) return;
            body.frictionStep = stepCount;
            Vector2 tangent = new Vector2(normal.y, -normal.x);
            float along = Vector2.Dot(body.velocity, tangent);
            float slowing = Mathf.Min(Mathf.Abs(along), friction * -gravity.y * body.gravityScale * deltaTime);
            body.velocity -= tangent * (Math.Sign(along) * slowing);
        }

        static void SendCollision(Collider2D receiver, Collider2D other, Vector2 contact)
        {
            Collision2D collision = new Collision2D
            {
                otherCollider = other,
                relativeVelocity = other.pointVelocity - receiver.pointVelocity,
                contact = new ContactPoint2D { point = contact }
            };
            EngineLoop.SendToObject(receiver.gameObject, "OnCollisionEnter2D", collision);
            if (receiver.attachedBody != null && receiver.attachedBody.gameObject != receiver.gameObject)
            {
                EngineLoop.SendToObject(receiver.attachedBody.gameObject, "OnCollisionEnter2D", collision);
            }
        }

        internal static void Clear()
        {
            bodies.Clear();
            colliders.Clear();
            hinges.Clear();
            particleSystems.Clear();
            ignoredPairs.Clear();
            touchingPairs.Clear();
        }
    }

    /// Convex polygon tests for the stand-in physics.
    internal static class Geometry2D
    {
        internal static void Extent(Vector2[] points, out Vector2 min, out Vector2 max)
        {
            min = max = points.Length > 0 ? points[0] : Vector2.zero;
            foreach (Vector2 point in points)
            {
                min = new Vector2(Mathf.Min(min.x, point.x), Mathf.Min(min.y, point.y));
                max = new Vector2(Mathf.Max(max.x, point.x), Mathf.Max(max.y, point.y));
            }
        }

        internal static bool BoxesOverlap(Collider2D a, Collider2D b)
        {
            return a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y;
        }

        /// Separating axes: true when the shapes overlap, with the axis and depth of the least overlap.
        internal static bool Overlap(Vector2[] a, Vector2[] b, out Vector2 axis, out float depth)
        {
            axis = Vector2.zero;
            depth = float.MaxValue;
            foreach (Vector2[] shape in new[] { a, b })
            {
                for (int i = 0; i < shape.Length; i++)
                {
                    Vector2 edge = shape[(i + 1) % shape.Length] - shape[i];
                    if (edge.sqrMagnitude < 1e-12f) continue;
                    Vector2 normal = new Vector2(-edge.y, edge.x).normalized;
                    Project(a, normal, out float minA, out float maxA);
                    Project(b, normal, out float minB, out float maxB);
                    float overlap = Mathf.Min(maxA, maxB) - Mathf.Max(minA, minB);
                    if (overlap <= 0f) return false;
                    if (overlap < depth)
                    {
                        depth = overlap;
                        axis = normal;
                    }
                }
            }
            return true;
        }

        static void Project(Vector2[] shape, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (Vector2 point in shape)
            {
                float projection = Vector2.Dot(point, axis);
                min = Mathf.Min(min, projection);
                max = Mathf.Max(max, projection);
            }
        }

        /// The highest point of the shape above x, with the upward normal of the surface there.
        internal static float TopAt(Vector2[] shape, float x, out Vector2 normal)
        {
            float top = float.MinValue;
            normal = Vector2.up;
            for (int i = 0; i < shape.Length; i++)
            {
                Vector2 a = shape[i];
                Vector2 b = shape[(i + 1) % shape.Length];
                if (x < Mathf.Min(a.x, b.x) || x > Mathf.Max(a.x, b.x)) continue;
                float y = a.x == b.x ? Mathf.Max(a.y, b.y) : a.y + (b.y - a.y) * (x - a.x) / (b.x - a.x);
                if (y <= top) continue;
                top = y;
                normal = a.x == b.x ? Vector2.up : new Vector2(-(b.y - a.y) / (b.x - a.x), 1f).normalized;
            }
            return top;
        }

        /// Clips the segment origin + t * segment (t in [0, 1]) against a convex shape; the fraction where it enters.
        internal static bool SegmentEnters(Vector2[] shape, Vector2 origin, Vector2 segment, out float fraction)
        {
            fraction = 0f;
            if (shape.Length < 3) return false;
            Vector2 centre = Vector2.zero;
            foreach (Vector2 point in shape) centre += point;
            centre /= shape.Length;
            float enter = 0f;
            float leave = 1f;
            for (int i = 0; i < shape.Length; i++)
            {
                Vector2 a = shape[i];
                Vector2 edge = shape[(i + 1) % shape.Length] - a;
                Vector2 normal = new Vector2(edge.y, -edge.x);
                if (Vector2.Dot(normal, centre - a) > 0f) normal = -normal;
                float distance = Vector2.Dot(normal, a - origin);
                float approach = Vector2.Dot(normal, segment);
                if (approach == 0f)
                {
                    if (distance < 0f) return false;
                }
                else if (approach < 0f) enter = Mathf.Max(enter, distance / approach);
                else leave = Mathf.Min(leave, distance / approach);
                if (enter > leave) return false;
            }
            fraction = enter;
            return true;
        }
    }
}
