// Stand-in for Unity's 2D physics, written for this project and kept plain: bodies move by velocity or
// MovePosition in fixed steps and don't move into solid colliders that have no body (walls); triggers
// send Enter and Stay messages; overlap and cast queries. Circles and unrotated boxes only.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        internal Vector2? target;
        public Vector2 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector2 position) => target = position;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        internal virtual Vector2 half => Vector2.zero;
        internal virtual float round => 0;
        internal Rigidbody2D body
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.TryGetComponent(out Rigidbody2D b))
                        return b;
                return null;
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override float round => radius;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal override Vector2 half => size / 2;
    }

    public class Collision2D
    {
        public Collider2D collider;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>(), contacts = new HashSet<(Collider2D, Collider2D)>();

        static List<Collider2D> Colliders(int mask = -1) => Engine.objects
            .Where(o => o.activeInHierarchy && (mask >> o.layer & 1) != 0)
            .SelectMany(o => o.components).OfType<Collider2D>().Where(c => c.enabled).ToList();

        // A shape at a point overlaps a collider: both are boxes of half size h rounded by radius r
        static bool Overlaps(Vector2 at, Vector2 half, float round, Collider2D c)
        {
            Vector2 h = half + c.half, p = at - (Vector2)c.transform.position;
            float dx = Mathf.Abs(p.x) - h.x, dy = Mathf.Abs(p.y) - h.y, r = round + c.round;
            float ex = Mathf.Max(dx, 0), ey = Mathf.Max(dy, 0);
            return (dx < 0 && dy < 0) || ex * ex + ey * ey < r * r;
        }

        static bool Overlaps(Collider2D a, Vector2 at, Collider2D b) => Overlaps(at, a.half, a.round, b);

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) =>
            Colliders(layerMask).Where(c => Overlaps(point, Vector2.zero, radius, c)).ToArray();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, Vector2.zero, 0, direction, distance, layerMask);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, Vector2.zero, radius, direction, distance, layerMask);

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, size / 2, 0, direction, distance, layerMask);

        // Sweeps the shape along the way in small steps
        static RaycastHit2D Cast(Vector2 origin, Vector2 half, float round, Vector2 direction, float distance, int layerMask)
        {
            List<Collider2D> colliders = Colliders(layerMask);
            // Tests the shape every 0.05 units and at the end, so a collider thinner than a step
            // can be passed over, where Unity's cast is exact.
            for (float d = 0; ; d = Mathf.Clamp(d + 0.05f, 0, distance))
            {
                Collider2D hit = colliders.FirstOrDefault(c => Overlaps(origin + direction * d, half, round, c));
                if (hit != null || d >= distance)
                    return new RaycastHit2D { collider = hit };
            }
        }

        static void Tell(Collider2D c, string message, object argument)
        {
            foreach (GameObject o in new[] { c.gameObject, c.body?.gameObject }.Where(o => o != null).Distinct())
                foreach (MonoBehaviour b in o.GetComponents<MonoBehaviour>())
                    Engine.Send(b, message, argument);
        }

        static bool Live(Collider2D c) => c.enabled && c.gameObject.activeInHierarchy;

        internal static void Simulate()
        {
            List<Collider2D> all = Colliders();
            List<Collider2D> walls = all.Where(c => !c.isTrigger && c.body == null).ToList();

            var met = new HashSet<(Collider2D, Collider2D)>();
            foreach (Rigidbody2D body in Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Rigidbody2D>()).Where(b => b != null).ToList())
            {
                Vector2 from = body.position, to = body.target ?? from + body.velocity * Time.fixedDeltaTime;
                body.target = null;
                List<Collider2D> solids = body.GetComponents<Collider2D>().Where(c => c.enabled && !c.isTrigger).ToList();
                // Straight on, else sliding along one axis, else staying
                foreach (Vector2 p in new[] { to, new Vector2(to.x, from.y), new Vector2(from.x, to.y), from })
                {
                    // Only colliders without a body block movement, so two bodies pass through
                    // each other, unlike Unity, where dynamic bodies collide.
                    var blocked = solids.SelectMany(s => walls.Where(w => Overlaps(s, p, w)).Select(w => (s, w))).ToList();
                    met.UnionWith(blocked);
                    if (blocked.Count == 0)
                    {
                        body.position = p;
                        break;
                    }
                }
            }
            // A pair gets only an Enter message when it first meets, with no Stay or Exit, unlike
            // Unity, which also sends OnCollisionStay2D and OnCollisionExit2D.
            foreach (var (s, w) in met.Except(contacts).ToList())
            {
                Tell(s, "OnCollisionEnter2D", new Collision2D { collider = w });
                Tell(w, "OnCollisionEnter2D", new Collision2D { collider = s });
            }
            contacts = met;

            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D t in all.Where(c => c.isTrigger))
                foreach (Collider2D c in all.Where(c => !c.isTrigger))
                {
                    if (!Live(t) || !Live(c) || (t.body == null && c.body == null) || t.body == c.body || !Overlaps(c, c.transform.position, t))
                        continue;
                    string message = touching.Contains((t, c)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                    now.Add((t, c));
                    Tell(t, message, c);
                    Tell(c, message, t);
                }
            touching = now;
        }
    }
}
