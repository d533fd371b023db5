// Stand-in for the Unity engine's 2D physics: bodies move by their velocity each frame, colliders
// that start to overlap send OnTriggerEnter2D to both objects, and rays find the first solid box.
// There is no collision response.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    /// <summary>A box of the given size around the object; on a tilemap, each tile is a one-unit box.</summary>
    public class Collider2D : Component
    {
        public Vector2 size = new Vector2(1, 1);
        public bool isTrigger;

        internal IEnumerable<(Vector2 min, Vector2 max, Vector3Int cell)> Boxes()
        {
            var map = GetComponent<Tilemap>();
            if (map == null)
            {
                Vector2 centre = transform.position;
                yield return (centre - size * 0.5f, centre + size * 0.5f, default);
            }
            else
            {
                foreach (var cell in map.Cells()) yield return (new Vector2(cell.x, cell.y), new Vector2(cell.x + 1, cell.y + 1), cell);
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default" };
        int mask;

        public static implicit operator int(LayerMask layerMask) => layerMask.mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { mask = mask };

        public static int NameToLayer(string layerName)
        {
            if (!names.Contains(layerName)) names.Add(layerName);
            return names.IndexOf(layerName);
        }

        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (mask, n) => mask | 1 << NameToLayer(n));
    }

    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D, Vector3Int)> touching = new HashSet<(Collider2D, Collider2D, Vector3Int)>();

        /// <summary>The first non-trigger collider on the ray within the distance; one that holds the start is passed over.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask = -1)
        {
            var unit = direction * (1 / (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y));
            var hit = new RaycastHit2D();
            float nearest = float.PositiveInfinity;
            foreach (var collider in Engine.Live<Collider2D>().Where(c => !c.isTrigger && (layerMask & 1 << c.gameObject.layer) != 0))
            {
                foreach (var (min, max, _) in collider.Boxes())
                {
                    float t = Entry(origin, unit, min, max);
                    if (t >= 0 && t <= distance && t < nearest) { nearest = t; hit.collider = collider; }
                }
            }
            return hit;
        }

        /// <summary>How far along the ray it enters the box: negative when it starts inside, infinite when it misses.</summary>
        static float Entry(Vector2 origin, Vector2 unit, Vector2 min, Vector2 max)
        {
            float enter = float.NegativeInfinity, leave = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                if (unit[axis] == 0)
                {
                    if (origin[axis] < min[axis] || origin[axis] > max[axis]) return float.PositiveInfinity;
                    continue;
                }
                float a = (min[axis] - origin[axis]) / unit[axis], b = (max[axis] - origin[axis]) / unit[axis];
                enter = Math.Max(enter, Math.Min(a, b));
                leave = Math.Min(leave, Math.Max(a, b));
            }
            return enter <= leave ? enter : float.PositiveInfinity;
        }

        internal static void Step()
        {
            var bodies = Engine.Live<Rigidbody2D>();
            foreach (var body in bodies)
            {
                body.transform.position = (Vector2)body.transform.position + body.velocity * Engine.fixedDeltaTime;
            }
            var colliders = Engine.Live<Collider2D>();
            var now = new HashSet<(Collider2D, Collider2D, Vector3Int)>();
            foreach (var mine in bodies.Select(b => b.GetComponent<Collider2D>()).Where(c => c != null))
            {
                var (low, high, _) = mine.Boxes().First();
                foreach (var other in colliders.Where(c => c != mine && !now.Contains((c, mine, default))))
                {
                    // Half-open on the other's far side, so a point lies in exactly one tile.
                    foreach (var (min, max, cell) in other.Boxes())
                    {
                        if (low.x < max.x && min.x <= high.x && low.y < max.y && min.y <= high.y) now.Add((mine, other, cell));
                    }
                }
            }
            foreach (var (a, b, cell) in now.Where(t => !touching.Contains(t)).ToList())
            {
                Trigger(a, b);
                Trigger(b, a);
            }
            touching = now;
        }

        static void Trigger(Collider2D target, Collider2D other)
        {
            foreach (var behaviour in target.gameObject.components.OfType<MonoBehaviour>())
            {
                Engine.Send(behaviour, "OnTriggerEnter2D", other);
            }
        }

        internal static void Clear() => touching.Clear();
    }
}
