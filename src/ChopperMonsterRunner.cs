/*
 * Runs a timed stomp for one pawn on the server. Begin puts this component on a new standalone
 * GameObject, records it in the static Active map under the pawn, and hooks Stop to round start
 * and round end. Once per second, Update blasts the area around the pawn if it has moved far
 * enough since the last stomp, then sends the stomp effect through the spell. Every way out ends
 * by destroying the object. OnDestroy then unhooks the round events and clears the map entry if it
 * still points at this runner.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Monster Point's beast form (server side): while it lasts the beast stomps as it
    /// moves, hitting like a Heavy Point fist all round, until time runs out, the caster dies or
    /// the round changes.</summary>
    internal class ChopperMonsterRunner : MonoBehaviour
    {
        /// <summary>
        /// Lets For find a pawn's runner. A second Begin for the same pawn overwrites the entry,
        /// and the older runner keeps running until its own exit.
        /// </summary>
        private static readonly Dictionary<Pawn, ChopperMonsterRunner> Active = new Dictionary<Pawn, ChopperMonsterRunner>();

        private const float StompRadius = 2.5f;
        private const float StompEvery = 1f;

        private ChopperMonsterSpell spell;
        private Pawn pawn;
        private NetworkIdentity casterId;
        /// <summary>
        /// Absolute Time.time at which the form ends. next is the Time.time of the next stomp
        /// check.
        /// </summary>
        private float until;
        private float next;
        /// <summary>
        /// Starts at the pawn's position in Begin, so the first stomp needs movement away from
        /// where the form began.
        /// </summary>
        private Vector3 lastStomp;

        /// <summary>The pawn's beast form while it lasts, else null.</summary>
        public static ChopperMonsterRunner For(Pawn pawn)
        {
            // The r != null test uses Unity's destroyed-object check, so an entry whose runner is
            // already gone reads as null.
            return pawn != null && Active.TryGetValue(pawn, out ChopperMonsterRunner r) && r != null ? r : null;
        }

        public static void Begin(ChopperMonsterSpell spell, Pawn pawn, NetworkIdentity casterId, float seconds)
        {
            // The runner lives on its own object, so destroying it never touches the pawn.
            ChopperMonsterRunner runner = new GameObject("MOD_ChopperMonster").AddComponent<ChopperMonsterRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.casterId = casterId;
            runner.until = Time.time + seconds;
            // The first check comes one second in. For example, Begin at t=10 with seconds=8
            // checks at 11, 12 and so on, and ends at 18.
            runner.next = Time.time + StompEvery;
            runner.lastStomp = pawn.transform.position;
            Active[pawn] = runner;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        /// <summary>
        /// The this != null test skips a round event that fires after the component is already
        /// destroyed.
        /// </summary>
        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // This runs on the server only. It also ends when the pawn is gone or dead, or when
            // time is up; Destroy leads to the cleanup in OnDestroy.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // next moves on before the movement test, so a pawn standing still waits another full
            // second before the next check.
            next = Time.time + StompEvery;

            // Standing still makes no stomp (0.25 is 0.5 m squared).
            Vector3 at = pawn.transform.position;
            if ((at - lastStomp).sqrMagnitude < 0.25f) return;
            // lastStomp changes only when a stomp fires, so small moves add up across checks.
            lastStomp = at;
            try
            {
                // The blast is centred 0.4 m above the pawn's position. Damages are floored at 0
                // and force is clamped to 0–50, so a negative setting gives no negative damage.
                Combat.BlastArea(casterId, at + Vector3.up * 0.4f, StompRadius,
                    Mathf.Max(0, Cfg.ChopperHeavyEnemyDamage.Value),
                    Mathf.Max(0, Cfg.ChopperHeavyPlayerDamage.Value),
                    Mathf.Max(0, Cfg.ChopperHeavyPropDamage.Value),
                    Mathf.Clamp(Cfg.ChopperHeavyForce.Value, 0f, 50f), 0.5f);
                // The rotation argument carries StompRadius in x rather than a rotation.
                if (spell != null) spell.Send(Fx.ChopperStompCode, at, new Quaternion(StompRadius, 0f, 0f, 0f));
            }
            catch (Exception e) { Plugin.Log.LogWarning("Monster Point stomp: " + e.Message); }
        }

        private void OnDestroy()
        {
            // Unhooking keeps the static round events from holding this runner after destruction.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // The entry is removed only if it is this runner, so when an older runner ends it does
            // not drop a newer one for the same pawn.
            if (pawn != null && Active.TryGetValue(pawn, out ChopperMonsterRunner active) && active == this) Active.Remove(pawn);
        }
    }
}
