// A plain stand-in for the Unity engine's AI navigation (UnityEngine.AI) and the NavMeshPlus package,
// so that the game's scripts run outside it. The navmesh is an open plane: agents walk straight to
// their destination, and the baked areas are the circles of the NavMeshModifiers' objects.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public int mask;
    }

    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }

    public class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        internal static readonly List<(Vector2 centre, float radius, int area)> areas = new List<(Vector2, float, int)>();

        public static bool SamplePosition(Vector3 _sourcePosition, out NavMeshHit _hit, float _maxDistance, int _areaMask)
        {
            _hit = new NavMeshHit { position = _sourcePosition, mask = AreaMaskAt(_sourcePosition) };
            return true;
        }

        public static bool CalculatePath(Vector3 _sourcePosition, Vector3 _targetPosition, int _areaMask, NavMeshPath _path)
        {
            _path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        // The mask of the last baked area under the position, 1 (walkable) outside them.
        internal static int AreaMaskAt(Vector2 _position)
        {
            int mask = 1;
            foreach ((Vector2 centre, float radius, int area) in areas)
            {
                if (Vector2.Distance(centre, _position) <= radius)
                {
                    mask = 1 << area;
                }
            }
            return mask;
        }
    }

    public class NavMeshAgent : Component
    {
        Vector3? destination;
        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;

        public bool SetDestination(Vector3 _target)
        {
            destination = _target;
            return true;
        }

        public bool SamplePathPosition(int _areaMask, float _maxDistance, out NavMeshHit _hit)
        {
            _hit = new NavMeshHit { position = transform.position, mask = NavMesh.AreaMaskAt(transform.position) };
            return false;
        }

        // Moves at speed units a second, read every frame, and stops at the destination.
        internal void Move(float _deltaTime)
        {
            if (destination == null)
            {
                return;
            }
            float distance = Vector3.Distance(transform.position, destination.Value);
            if (distance <= speed * _deltaTime)
            {
                transform.position = destination.Value;
                destination = null;
                return;
            }
            transform.position = Vector3.Lerp(transform.position, destination.Value, speed * _deltaTime / distance);
        }
    }
}

namespace NavMeshPlus.Components
{
    public class NavMeshSurface : Component
    {
        // Records each active NavMeshModifier's area over its object's circle.
        public void BuildNavMesh()
        {
            NavMesh.areas.Clear();
            foreach (GameObject obj in PlayerLoop.objects)
            {
                NavMeshModifier modifier = obj.GetComponent<NavMeshModifier>();
                if (modifier != null && obj.activeInHierarchy)
                {
                    NavMesh.areas.Add((obj.transform.position, obj.GetComponent<CircleCollider2D>().radius, modifier.area));
                }
            }
        }
    }

    public class NavMeshModifier : Component
    {
        public int area;
    }
}
