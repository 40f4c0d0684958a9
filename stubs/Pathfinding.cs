// Stand-in for the A* Pathfinding Project (Pathfinding, Pathfinding.RVO), plain: a scan walks the
// ground over several frames, and an AIPath moves straight toward its destination on the ground plane.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public struct Progress
    {
        public readonly float progress;
        readonly string description;
        public Progress(float progress, string description) { this.progress = progress; this.description = description; }
        public override string ToString() => $"{progress * 100:0.0}% {description}";
    }

    public class AstarPath : MonoBehaviour
    {
        public static AstarPath active;
        public bool isScanning { get; private set; }
        /// <summary>Ground cells on layer 8 walked per frame of a scan.</summary>
        public int cellsPerFrame = 100;

        void Awake() { active = this; }

        /// <summary>
        /// Only progress steps over the ground colliders are yielded and no graph is built, unlike
        /// the library's scan.
        /// </summary>
        public IEnumerable<Progress> ScanAsync()
        {
            isScanning = true;
            try
            {
                var cells = Physics.OverlapSphere(Vector3.zero, float.MaxValue, 1 << 8);
                int steps = Mathf.Max(1, (cells.Length + cellsPerFrame - 1) / cellsPerFrame);
                for (int i = 0; i < steps; i++)
                    yield return new Progress((float)i / steps, $"Scanning ground {i * cellsPerFrame}/{cells.Length}");
            }
            finally { isScanning = false; }
        }
    }

    public class Seeker : MonoBehaviour { }

    public class AIDestinationSetter : MonoBehaviour
    {
        public Transform target;
    }

    public class AIPath : MonoBehaviour
    {
        public bool canMove = true;
        public float maxSpeed = 1;
        public bool isStopped;
        AIDestinationSetter setter;

        /// <summary>
        /// Empty in this stub; in the library it asks the Seeker for a new path to the destination.
        /// </summary>
        public void SearchPath() { }

        void Update()
        {
            if (setter == null) setter = GetComponent<AIDestinationSetter>();
            if (!canMove || isStopped || setter == null || setter.target == null) return;
            var to = setter.target.position - transform.position;
            to.y = 0;
            float dist = to.magnitude, step = maxSpeed * Time.deltaTime;
            if (dist < 1e-4f) return;
            transform.position += to / dist * Mathf.Min(step, dist);
            transform.rotation = Quaternion.LookRotation(to);
        }
    }
}

namespace Pathfinding.RVO
{
    public enum RVOLayer { DefaultAgent = 1 }

    public class RVOController : MonoBehaviour
    {
        public RVOLayer layer = RVOLayer.DefaultAgent;
    }
}
