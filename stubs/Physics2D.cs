// A plain stand-in for the Unity engine's 2D physics, so that the game's scripts run outside it.
// It knows only circles: each active CircleCollider2D, centred on its object's position.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Component
    {
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        // Those whose circle meets the given one and whose layer is in the mask.
        public static Collider2D[] OverlapCircleAll(Vector2 _point, float _radius, int layerMask = ~0)
        {
            return ActiveColliders().FindAll(_col => Vector2.Distance(_col.transform.position, _point) <= _col.radius + _radius && (layerMask & 1 << _col.gameObject.layer) != 0).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 _origin, Vector2 _direction)
        {
            RaycastHit2D[] hits = RaycastAll(_origin, _direction);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }

        // The colliders under the origin point, topmost (last created) first.
        public static RaycastHit2D[] RaycastAll(Vector2 _origin, Vector2 _direction)
        {
            List<CircleCollider2D> under = ActiveColliders().FindAll(_col => Vector2.Distance(_col.transform.position, _origin) <= _col.radius);
            under.Reverse();
            return under.ConvertAll(_col => new RaycastHit2D { collider = _col }).ToArray();
        }

        static List<CircleCollider2D> ActiveColliders()
        {
            List<CircleCollider2D> colliders = new List<CircleCollider2D>();
            foreach (GameObject obj in PlayerLoop.objects)
            {
                CircleCollider2D col = obj.GetComponent<CircleCollider2D>();
                if (col != null && obj.activeInHierarchy)
                {
                    colliders.Add(col);
                }
            }
            return colliders;
        }
    }
}
