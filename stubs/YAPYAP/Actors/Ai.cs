// Stand-in for the game (see README.md): the AI that walks a decoy body (PawnAIFollower and its
// AIInputProvider), plus the small world parts the plug-in looks for on objects.
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using StandIn;

namespace YAPYAP
{
    /// <summary>Drives a bot body: follows its caster, or an external target when given one.</summary>
    public class PawnAIFollower : MonoBehaviour
    {
        public Light followLight;
        public bool ExternalControlEnabled;
        public NetworkIdentity Leader { get; private set; }
        public Spell Spell { get; private set; }
        public Transform ExternalTarget { get; private set; }

        public void Initialize(NetworkIdentity caster, Spell spell)
        {
            Leader = caster;
            Spell = spell;
        }

        public void SetExternalTarget(Transform target) => ExternalTarget = target;

        public void DropAllItemsAndClearTargets()
        {
            ExternalTarget = null;
            Leader = null;
        }

        private void Update()
        {
            Transform goal = ExternalControlEnabled ? ExternalTarget : (Leader != null ? Leader.transform : null);
            var provider = GetComponent<AIInputProvider>();
            float stop = provider != null ? provider.StoppingDistance : 1.5f;
            float speed = provider != null && provider.Sprinting ? 5.5f : 3f;
            if (goal == null) return;
            Vector3 to = goal.position - transform.position;
            to.y = 0f;
            float dist = to.magnitude;
            if (dist <= stop) return;
            transform.position += to / dist * Mathf.Min(speed * Time.deltaTime, dist - stop);
        }
    }

    /// <summary>The input a bot body receives instead of a player's.</summary>
    public class AIInputProvider : MonoBehaviour
    {
        public bool UsePathfinding;
        public float StoppingDistance = 1.5f;
        public bool Sprinting { get; private set; }

        public void SetSprintInput(bool sprint) => Sprinting = sprint;
    }

    /// <summary>A channelled spell's running controller: who cast it.</summary>
    public class BaseChanneledController : NetworkBehaviour
    {
        public NetworkIdentity Networkcaster;
    }

    /// <summary>A hammer a spell spawns: who cast it.</summary>
    public class SpawnableHammer : NetworkBehaviour
    {
        public NetworkIdentity Caster;
    }

    /// <summary>Plays a sound as an object moves fast.</summary>
    public class VelocitySfxFmodEvent : MonoBehaviour { }

    /// <summary>A networked object that is saved with the world.</summary>
    public class PersistNetworkObject : MonoBehaviour { }

    /// <summary>Gold lying around to be picked up.</summary>
    public class InteractablePropGold : MonoBehaviour { }

    /// <summary>A prop that is really a Mimic.</summary>
    public class MimicProp : MonoBehaviour { }

    /// <summary>A launcher in the world that throws props.</summary>
    public class LaunchProp : MonoBehaviour { }

    /// <summary>Treasure-room puzzles.</summary>
    public class TreasureRoomPuzzlePitch : MonoBehaviour { }
    public class TreasureRoomPuzzleOrbs : MonoBehaviour { }
    public class TreasureRoomPuzzleBalance : MonoBehaviour { }
}

namespace YAPYAP.Utilities
{
    /// <summary>Hides an object's renderers when it is out of view.</summary>
    public class GenericCullable : MonoBehaviour
    {
        public bool Enabled = true;
        public List<SkinnedMeshRenderer> skinnedMeshRenderersToCull = new List<SkinnedMeshRenderer>();
        public List<MeshRenderer> meshRenderersToCull = new List<MeshRenderer>();
    }
}
