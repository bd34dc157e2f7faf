// Stand-in for the Mirror networking library (see README.md): the component that shares an
// object's Animator over the network.
using UnityEngine;

namespace Mirror
{
    public class NetworkAnimator : NetworkBehaviour
    {
        public Animator animator;
    }
}
