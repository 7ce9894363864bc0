// A plain stand-in for the Unity engine's player loop, so that the game's scripts run outside it:
// the host starts the scene and hands on the frames that the engine would run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine
{
    /// <summary>
    /// Holds the scene's objects, a simulated clock and the running coroutines, and advances them
    /// when the host calls Frame. Each frame adds the given time to the clock, moves nav agents on
    /// active objects, calls Update and then FixedUpdate on their behaviours, and then resumes
    /// coroutines that are due.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static double clock;
        static int frameCount;

        // Forgets the last scene, so that a new one starts from the first frame.
        public static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
            NavMesh.areas.Clear();
            AudioListener.spectrum = new float[0];
            clock = 0;
            frameCount = 0;
            Time.realtimeSinceStartup = 0f;
            // Seeded with 0 on every Clear, so runs repeat exactly; Unity seeds its generator
            // differently on each start.
            Random.InitState(0);
        }

        // Runs Awake then OnEnable on each MonoBehaviour of the active objects, in creation order.
        public static void StartScene()
        {
            // Start is never called here, unlike Unity, which calls it before a behaviour's first
            // Update.
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
            {
                Call(behaviour, "Awake");
                Call(behaviour, "OnEnable");
            }
        }

        public static void Frame(float _deltaTime)
        {
            clock += _deltaTime;
            frameCount++;
            // Follows the simulated clock, not wall-clock time as in Unity.
            Time.realtimeSinceStartup = (float)clock;
            foreach (GameObject obj in objects.ToArray())
            {
                if (obj.activeInHierarchy)
                {
                    obj.GetComponent<NavMeshAgent>()?.Move(_deltaTime);
                }
            }
            List<MonoBehaviour> behaviours = ActiveBehaviours();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Call(behaviour, "Update");
            }
            // Called exactly once per frame after every Update, whereas Unity runs FixedUpdate
            // zero or more times per frame on its fixed timestep, before Update.
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Call(behaviour, "FixedUpdate");
            }
            foreach (Coroutine routine in coroutines.ToArray())
            {
                // Only WaitForSeconds delays a routine; any other yielded value, such as a nested
                // coroutine or WaitForEndOfFrame, simply resumes on the next frame, unlike Unity.
                if (!routine.stopped && routine.lastFrame < frameCount && clock >= routine.resumeAt)
                {
                    Step(routine);
                }
            }
            coroutines.RemoveAll(_routine => _routine.stopped);
        }

        // Runs the routine at once up to its first yield, as the engine does.
        internal static Coroutine StartCoroutine(IEnumerator _routine)
        {
            Coroutine routine = new Coroutine { routine = _routine };
            coroutines.Add(routine);
            Step(routine);
            return routine;
        }

        static void Step(Coroutine _routine)
        {
            try
            {
                if (!_routine.routine.MoveNext())
                {
                    _routine.stopped = true;
                    return;
                }
                WaitForSeconds wait = _routine.routine.Current as WaitForSeconds;
                _routine.resumeAt = wait == null ? 0 : clock + wait.seconds;
                _routine.lastFrame = frameCount;
            }
            catch (Exception _exception)
            {
                Debug.LogError(_exception);
                _routine.stopped = true;
            }
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject obj in objects)
            {
                if (obj.activeInHierarchy)
                {
                    behaviours.AddRange(obj.components.FindAll(_component => _component is MonoBehaviour).ConvertAll(_component => (MonoBehaviour)_component));
                }
            }
            return behaviours;
        }

        static void Call(MonoBehaviour _behaviour, string _method)
        {
            MethodInfo method = _behaviour.GetType().GetMethod(_method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                method?.Invoke(_behaviour, null);
            }
            catch (TargetInvocationException _exception)
            {
                Debug.LogError(_exception.InnerException);
            }
        }
    }
}
