// Stand-in for the ragdoll library the game ships (see README.md): the puppet component on a
// player's ragdoll, which knows the animated body it follows.
using UnityEngine;

namespace RootMotion.Dynamics
{
    public class PuppetMaster : MonoBehaviour
    {
        /// <summary>The root of the animated character the ragdoll follows.</summary>
        public Transform targetRoot;
    }
}

namespace RootMotion.FinalIK
{
    // The plug-in names this namespace in a using directive and uses nothing from it.
    internal static class Namespace { }
}
