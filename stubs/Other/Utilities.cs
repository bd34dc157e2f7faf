// Stand-in for the game's shipped utility library (see README.md): navmesh helpers.
using UnityEngine;
using UnityEngine.AI;

namespace Utilities
{
    public static class Utility
    {
        /// <summary>The nearest navmesh point within range of the point, or the point itself when
        /// there is none.</summary>
        public static Vector3 FindPointNavMesh(Vector3 point, float range)
        {
            return NavMesh.SamplePosition(point, out NavMeshHit hit, range, NavMesh.AllAreas) ? hit.position : point;
        }
    }
}
