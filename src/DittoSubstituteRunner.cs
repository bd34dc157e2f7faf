/*
 * Keeps a decoy pawn the focus of nearby enemies for a fixed time, on the server only. Init stores
 * the decoy, lure radius and end time and hooks round events. Update checks the end conditions
 * every frame but re-applies aggro only every 0.6 s. OnDestroy unhooks, bursts a decoy that is
 * still alive into goo and removes it through Decoys.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Server-side lure: re-assert aggro on the doll every 0.6 seconds until the seconds run out,
    // the doll dies, or a round starts or ends.
    internal class DittoSubstituteRunner : MonoBehaviour
    {
        private Pawn decoy;
        private float until;
        private float radius;
        /// <summary>
        /// Time.time of the next lure pass; it starts at 0, so the first Update lures at once.
        /// </summary>
        private float next;

        public void Init(Pawn decoy, float seconds, float radius)
        {
            this.decoy = decoy;
            this.radius = radius;
            this.until = Time.time + seconds;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            if (!NetworkServer.active || decoy == null || decoy.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next)
            {
                return;
            }
            next = Time.time + 0.6f;
            try
            {
                foreach (NpcBehaviour npc in Combat.FindEnemies(decoy.transform.position, radius))
                {
                    // Protected NPCs and player-controlled ones are left alone.
                    if (!Combat.IsProtectedNpc(npc) && !Combat.IsPlayerControlled(npc))
                    {
                        npc.OnAggro(decoy.netIdentity);   // aggro onto the doll
                    }
                }
            }
            catch (Exception e)
            {
                // A failure logs and ends the lure instead of retrying every 0.6 s.
                Plugin.Log.LogError("Substitute lure failed: " + e);
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // Only the server, with the decoy still present, plays the goo effect and removes it.
            if (decoy != null && NetworkServer.active)
            {
                // a doll that's still standing bursts into goo
                if (!decoy.IsDead)
                {
                    Fx.DittoGoo(decoy.transform.position + Vector3.up * 0.8f, 1f);
                }
                Decoys.Remove(decoy);
            }
        }
    }
}
