using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Runs the two halves of the Heart Steal clock: the monster is held and then killed, and a moment later the caster is healed. Server work.</summary>
    internal class KakuzuHeartRunner : MonoBehaviour
    {
        /// <summary>Seconds from the cast until the monster is killed. Matches Mask Beasts' lead-in.</summary>
        public const float KillAt = 0.75f;

        /// <summary>Seconds from the cast until the healing lands.</summary>
        public const float HealAt = 1.2f;

        private static readonly List<KakuzuHeartRunner> All = new List<KakuzuHeartRunner>();

        private NpcBehaviour npc;
        private Pawn caster;
        private NetworkIdentity casterId;
        private int heal;

        private float t;
        private bool killed;
        private bool held;
        private string key;

        /// <summary>Start on a chosen monster. Called once the spell has picked it - this is just the clock.</summary>
        public void Init(NpcBehaviour npc, Pawn caster, NetworkIdentity casterId, int heal)
        {
            KakuzuRound.Ensure();
            this.npc = npc;
            this.caster = caster;
            this.casterId = casterId;
            this.heal = heal;
            // The key is per runner, so two steals holding one monster each release only their own
            // hold.
            key = "KakuzuHeart" + GetInstanceID();

            All.Add(this);
            try
            {
                // A zero-damage hit so the NPC reacts before the kill.
                npc.OnHit(0, Vector3.zero, true, casterId);
            }
            catch (Exception) { }
            // The hold lasts 1.7 s, past the kill at 0.75 s; held records whether it was taken, so
            // Release only runs then.
            held = NpcHold.Add(npc, key, KillAt + 0.95f);
        }

        /// <summary>End the round's heart steals early and let the holds go. Called on a leave / world change.</summary>
        public static void EndAll()
        {
            foreach (KakuzuHeartRunner runner in All.ToArray())
            {
                if (runner != null) Destroy(runner.gameObject);
            }
            All.Clear();
        }

        private void Update()
        {
            // Once the host stops, the runner ends and OnDestroy lets the hold go.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;

            try
            {
                if (!killed && t >= KillAt)
                {
                    killed = true;
                    // Checked again because the monster may have died or become protected during
                    // the wait.
                    if (npc != null && !npc.IsKilled && !Combat.IsProtectedNpc(npc)) npc.SvKill(true, casterId);
                }

                // The heal does not depend on the kill having landed.
                if (t >= HealAt)
                {
                    int healed = 0;
                    if (caster != null && !caster.IsDead && caster.Hurtbox != null && heal > 0)
                    {
                        int before = caster.Hurtbox.Health;
                        caster.Hurtbox.SvApplyHeal(heal);
                        // The rise is measured, so the log shows what was actually added, not the
                        // amount asked for.
                        healed = caster.Hurtbox.Health - before;
                    }
                    Plugin.Log.LogInfo($"Heart Steal: took {(npc != null ? npc.name : "a monster")}'s heart, healed {healed}.");
                    Destroy(gameObject);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Heart Steal failed: " + e);
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            if (held && npc != null) NpcHold.Release(npc, key);
        }
    }
}
