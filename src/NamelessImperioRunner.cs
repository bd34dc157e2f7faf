using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand {
    // Name Imperio: control of a monster the game itself lets players steer (IPlayerControllableNpc),
    // for a limited time. The runner holds an InputLock on the caster's body and a Hurtbox hit hook;
    // the body being hit, grabbed or knocked down, the monster dying, crouching / sprinting, the time
    // running out or the round changing all hand the monster back.
    internal class NamelessImperioRunner : MonoBehaviour {
        private NamelessImperioSpell spell;
        private Pawn caster;
        private NpcBehaviour npc;
        private IPlayerControllableNpc control;
        private Vector3 lastNpcPos;
        private float start, until;
        private int castId;
        private bool locked, hooked, bodyHit;
        private bool waitCrouchUp, waitSprintUp; // the caster was already crouching/sprinting at the start: wait for the release first
        private bool ended;
        private float nextStateCheck;
        private int offTicks;
        /// <summary>
        /// One runner per caster. IsControlling reads this.
        /// </summary>
        private static readonly Dictionary<Pawn, NamelessImperioRunner> Active = new Dictionary<Pawn, NamelessImperioRunner>();

        public static bool IsControlling(Pawn p) {
            return p != null && Active.TryGetValue(p, out var r) && r != null && !r.ended;
        }

        /// <summary>
        /// Handover comes first. If it throws, the handover is undone and false comes back before
        /// anything else is set up, and the caller refunds.
        /// </summary>
        public static bool Begin(NamelessImperioSpell spell, Pawn caster, NpcBehaviour npc, IPlayerControllableNpc control, float seconds, int castId) {
            try {
                control.SetPlayerControlled(caster);
            } catch (Exception e) {
                Plugin.Log.LogWarning("Imperio: the game wouldn't hand over " + npc.name + ": " + e.Message);
                try { control.SetPlayerControlled(null); } catch (Exception) { } // a cancel rollback, harmless
                return false;
            }

            var run = new GameObject("MOD_NamelessImperio").AddComponent<NamelessImperioRunner>();
            run.spell = spell;
            run.caster = caster;
            run.npc = npc;
            run.control = control;
            run.castId = castId;
            run.lastNpcPos = npc.CenterPosition;
            run.start = Time.time;
            run.until = Time.time + seconds;

            // Each flag is set only after its step succeeds, so Finish undoes only what was taken.
            try {
                caster.InputLock++; run.locked = true;
                if (caster.Hurtbox != null) { caster.Hurtbox.HitEvent += run.OnBodyHit; run.hooked = true; }
                var bb = caster.Blackboard; // a key already held when the spell starts doesn't count as letting go
                run.waitCrouchUp = bb != null && bb.IsCrouching;
                run.waitSprintUp = bb != null && bb.IsSprinting;
            } catch (Exception e) { Plugin.Log.LogWarning("Imperio: " + e.Message); }

            Active[caster] = run;
            RoundEvents.Started += run.OnRound;
            RoundEvents.Ended += run.OnRound;
            return true;
        }

        private void OnBodyHit() {
            bodyHit = true;
        }

        private void OnRound() {
            if (this != null) Finish("the round changed");
        }

        /// <summary>
        /// A runner on a machine that is no longer the server is dropped without Finish: no
        /// handback, no unlock, no end effect. OnDestroy then skips Finish too, because ended is
        /// already set.
        /// </summary>
        private void Update() {
            if (ended) return;
            if (!NetworkServer.active) {
                // only the server drives this
                ended = true;
                Object.Destroy(gameObject);
                return;
            }
            try {
                // the last place the monster stood (for the end effect)
                if (npc != null && !npc.IsKilled) lastNpcPos = npc.CenterPosition;
                if (caster == null || caster.IsDead) { Finish("your body fell"); return; }
                if (bodyHit) { Finish("your body was hit"); return; }
                if (npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy) { Finish("the monster is gone"); return; }
                if (Time.time >= until) { Finish("time's up"); return; }
                // Ends without handing back, because Finish releases only when the caster or
                // nobody holds the monster.
                if (npc.ControllingPawn != null && npc.ControllingPawn != caster) { Finish("someone else took the monster over"); return; }
                if (caster.GrabbedByNpcLocks > 0 || (caster.Blackboard != null && caster.Blackboard.IsRagdollMode)) { Finish("your body was knocked down"); return; }
                KeepControl();
                var bb = caster.Blackboard; // crouching or sprinting hands the monster back
                // Crouch and sprint are ignored for the first 0.4 seconds.
                if (bb != null && Time.time - start > 0.4f) {
                    bool cr = bb.IsCrouching, sp = bb.IsSprinting;
                    // A key held at the start is ignored until released once; pressing it after
                    // that ends the spell.
                    if (waitCrouchUp && !cr) waitCrouchUp = false;
                    if (waitSprintUp && !sp) waitSprintUp = false;
                    if ((cr && !waitCrouchUp) || (sp && !waitSprintUp)) Finish("you let go");
                }
            } catch (Exception e) { Plugin.Log.LogError("Imperio failed: " + e); Finish("error"); }
        }

        // the game can drop the monster out of its player-controlled state on its own. While the spell lasts,
        // take it back once two checks in a row find it off (a stunned monster is left alone).
        private void KeepControl() {
            // First check 0.6 seconds in, then every 0.25 seconds. Two off results in a row retake
            // control, so the earliest retake is about 0.85 seconds in. A null state or a stunned
            // state counts as still on.
            if (Time.time < nextStateCheck || Time.time - start < 0.6f) return; // settled first
            nextStateCheck = Time.time + 0.25f;
            object st = npc.stateMachine != null ? npc.stateMachine.CurrentState : null;
            bool off = npc.ControllingPawn != caster
                || !(st == null || st is NpcStateStunned || st.GetType().FullName.IndexOf("PlayerControlled", StringComparison.Ordinal) >= 0);
            if (!off) { offTicks = 0; return; }
            if (++offTicks < 2) return;
            offTicks = 0;
            try {
                control.SetPlayerControlled(caster);
            } catch (Exception e) { Plugin.Log.LogWarning("Imperio: couldn't take the monster back: " + e.Message); }
        }

        /// <summary>
        /// Control is released only when the caster or nobody holds the monster. The end effect
        /// uses the live center, else the last known one.
        /// </summary>
        private void Finish(string why) {
            if (ended) return;
            ended = true;
            try {
                if (npc != null && control != null) {
                    if (npc.ControllingPawn == caster || npc.ControllingPawn == null)
                        control.SetPlayerControlled(null);
                }
            } catch (Exception e) { Plugin.Log.LogWarning("Imperio: couldn't hand the monster back: " + e.Message); }

            try {
                if (locked && caster != null)
                    caster.InputLock = Mathf.Max(0, caster.InputLock - 1);
                if (hooked && caster != null && caster.Hurtbox != null)
                    caster.Hurtbox.HitEvent -= OnBodyHit;
            } catch (Exception) { }
            locked = false;
            hooked = false;

            try {
                if (spell != null) spell.SvEnd(castId, (npc != null && !npc.IsKilled) ? npc.CenterPosition : lastNpcPos);
            } catch (Exception) { }
            Plugin.Log.LogInfo($"Imperio over ({why}) after {Time.time - start:0.#}s.");
            Object.Destroy(gameObject);
        }

        /// <summary>
        /// Finish runs from here only on the server.
        /// </summary>
        private void OnDestroy() {
            RoundEvents.Started -= OnRound;
            RoundEvents.Ended -= OnRound;
            if (!ended && NetworkServer.active) Finish("cleanup");
            if (caster != null && Active.TryGetValue(caster, out var r) && r == this) Active.Remove(caster);
        }
    }
}
