/*
 * Gives the caster a timed Pantera state that the server drives and the clients mirror. On the
 * server, OnSpellActivate starts a GrimmjowPanteraRunner, which slashes monsters near the caster.
 * It also starts a GrimmjowToughRunner under PanteraKey, then sends one effect whose Quaternion
 * carries the caster's net id, duration, speed multiplier and air-jump count. Each client applies
 * speed, stamina and GrimmjowAirJumps only to its own local pawn. When the runner is destroyed, it
 * ends the tough effect and sends the end effect, which takes those local boosts away again.
 */
using System;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Pantera: for its duration the caster slashes at nearby monsters,
    /// takes less damage, runs faster and gets a few extra air jumps.</summary>
    public class GrimmjowPanteraSpell : Spell
    {
        /// <summary>
        /// Shared key for the speed, stamina and damage-reduction entries, so that the end path
        /// removes exactly the entries this spell added.
        /// </summary>
        internal const string PanteraKey = "GrimmjowPantera";
        internal const int PanteraEffect = Fx.GrimmjowPanteraCode;
        internal const int PanteraSlashEffect = Fx.GrimmjowPanteraSlashCode;
        internal const int PanteraEndEffect = Fx.GrimmjowPanteraEndCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Set before base.Awake so that the base setup already runs with spellData assigned.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server starts the runners and sends the effect; on clients, or with no
            // caster pawn, activation stops here.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Config values outside the range are pulled in: 1 becomes 2 seconds and 300
                // becomes 120.
                float seconds = Mathf.Clamp(Cfg.GrimmjowPanteraSeconds.Value, 2f, 120f);
                GrimmjowPanteraRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds);
                GrimmjowToughRunner.Begin(this, casterPawn, PanteraKey, seconds,
                    Mathf.Clamp01(Cfg.GrimmjowPanteraReduction.Value), 0);
                // The Quaternion is a payload, not a rotation: x is the caster net id, y the
                // seconds, z the speed multiplier (clamped to 1..4) and w the air jumps (clamped
                // to 0..10).
                RpcPlayEffect((SpellEffectType)PanteraEffect, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds,
                        Mathf.Clamp(Cfg.GrimmjowPanteraSpeed.Value, 1f, 4f),
                        Mathf.Clamp(Cfg.GrimmjowPanteraAirJumps.Value, 0, 10)));
                Plugin.Log.LogInfo(string.Format("Pantera for {0:0}s.", seconds));
            }
            catch (Exception e) { Plugin.Log.LogError("Pantera failed: " + e); }
        }

        /// <summary>
        /// Runs on each client when RpcPlayEffect arrives; the three Pantera codes are handled here
        /// and any other code falls through to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == PanteraEffect)
            {
                // Who.Named gets the net id from x and the caster known to OrihimeKit; if no pawn
                // comes back, nothing is applied or shown.
                Pawn pawn = Who.Named(rotation.x, OrihimeKit.CasterOf(this));
                if (pawn == null) return;
                // Movement, stamina and jump limits change only on the pawn's own client, while
                // the visual below plays on every client.
                if (pawn.isLocalPlayer)
                {
                    SpeedBoost.Apply(pawn, PanteraKey, rotation.z, rotation.y);
                    StaminaBoost.Apply(pawn, rotation.y, PanteraKey);
                    // The jump count travels as a float and is rounded back, so 3.0 gives 3 jumps;
                    // y is the same duration the server used.
                    GrimmjowAirJumps.Apply(pawn, Mathf.RoundToInt(rotation.w), rotation.y);
                }
                Fx.GrimmjowPantera(pawn, rotation.y);
                return;
            }
            if (code == PanteraSlashEffect)
            {
                // x, y and z carry the unit direction from the caster toward the slashed monster.
                Fx.GrimmjowPanteraSlash(position, new Vector3(rotation.x, rotation.y, rotation.z));
                return;
            }
            if (code == PanteraEndEffect)
            {
                // The end effect carries the stored net id in x, so the pawn is looked up by that
                // id instead of through the spell's caster reference.
                Pawn pawn = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (pawn != null && pawn.isLocalPlayer)
                {
                    SpeedBoost.Remove(pawn, PanteraKey);
                    StaminaBoost.Remove(pawn, PanteraKey);
                    GrimmjowAirJumps.Remove(pawn);
                }
                Fx.GrimmjowPanteraEnd((uint)Mathf.RoundToInt(rotation.x));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Runs Pantera on the caster: a slash at each nearby monster,
    /// reapplied to whichever monsters come near. Ends when the caster dies,
    /// the time runs out, or a round starts or ends.</summary>
    internal class GrimmjowPanteraRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per caster pawn; Begin checks here so that a recast extends the running
        /// Pantera instead of starting a second one.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Pawn, GrimmjowPanteraRunner> Active =
            new System.Collections.Generic.Dictionary<Pawn, GrimmjowPanteraRunner>();

        private GrimmjowPanteraSpell spell;
        private Pawn caster;
        private uint casterId;
        private NetworkIdentity casterIdentity;
        private float until;
        private float nextCheck;
        /// <summary>
        /// Time of the last slash per monster, for the 0.6 s per-target cooldown; entries are never
        /// removed while the runner lives.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<NpcBehaviour, float> lastHit =
            new System.Collections.Generic.Dictionary<NpcBehaviour, float>();

        public static void Begin(GrimmjowPanteraSpell spell, Pawn caster, NetworkIdentity id, float seconds)
        {
            GrimmjowPanteraRunner existing;
            // A recast keeps the later end time: with 10 s left, a new 8 s cast keeps 10 s, but
            // with 3 s left it becomes 8 s.
            if (Active.TryGetValue(caster, out existing) && existing != null)
            {
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }
            GrimmjowPanteraRunner runner = new GameObject("MOD_GrimmjowPantera").AddComponent<GrimmjowPanteraRunner>();
            runner.spell = spell;
            runner.caster = caster;
            // The net id is stored separately so that OnDestroy can still name the caster in the
            // end effect after the pawn is gone.
            runner.casterId = caster.netId;
            runner.casterIdentity = id;
            runner.until = Time.time + seconds;
            Active[caster] = runner;
            // Either round event destroys the runner; OnDestroy unsubscribes both handlers again.
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void Stop()
        {
            // The Unity null check skips a runner that was already destroyed when the event fires.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // A lost or dead caster, leaving server mode or reaching the end time all end Pantera,
            // and the cleanup runs in OnDestroy.
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < nextCheck) return;
            // Scans at most five times per second instead of every frame.
            nextCheck = Time.time + 0.2f;
            try
            {
                float reach = Mathf.Clamp(Cfg.GrimmjowPanteraClawReach.Value, 0.5f, 6f);
                Vector3 origin = caster.transform.position + Vector3.up;
                // The search radius is one unit wider than reach, then each monster is checked
                // against reach + 0.6 from a point one unit above the caster; with reach 2,
                // monsters are found within 3 and slashed within 2.6.
                foreach (NpcBehaviour npc in Combat.FindEnemies(origin, reach + 1f))
                {
                    if (npc == null || Combat.IsProtectedNpc(npc)) continue;
                    float range = reach + 0.6f;
                    if ((npc.CenterPosition - origin).sqrMagnitude > range * range) continue;
                    float last;
                    // A monster hit less than 0.6 s ago is skipped, so with scans every 0.2 s a
                    // monster that stays in range is slashed about every 0.6 to 0.8 s.
                    if (lastHit.TryGetValue(npc, out last) && Time.time - last < 0.6f) continue;
                    lastHit[npc] = Time.time;

                    Vector3 away = (npc.CenterPosition - origin).normalized;
                    npc.CollisionHitThisFrame = false;
                    // Negative configured damage is raised to 0; the hit pushes along the
                    // caster-to-monster direction and names the caster's identity as its source.
                    Combat.HitNpc(npc, Mathf.Max(0, Cfg.GrimmjowPanteraClawDamage.Value), away, 6f, casterIdentity);
                    if (spell != null)
                        spell.RpcPlayEffect((SpellEffectType)GrimmjowPanteraSpell.PanteraSlashEffect,
                            npc.CenterPosition, new Quaternion(away.x, away.y, away.z, 0f));
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Pantera: a slash failed (" + e.Message + ")."); }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            GrimmjowPanteraRunner current;
            // The registry entry is removed only if it still points at this runner, so a newer
            // runner for the same pawn stays listed.
            if (caster != null && Active.TryGetValue(caster, out current) && current == this)
                Active.Remove(caster);
            // Runs even when caster is null, using the same PanteraKey the spell started the tough
            // runner with.
            GrimmjowToughRunner.End(caster, GrimmjowPanteraSpell.PanteraKey);
            try
            {
                // The end effect needs the server and the spell; any exception is swallowed so
                // that the cleanup still completes.
                if (NetworkServer.active && spell != null)
                    spell.RpcPlayEffect((SpellEffectType)GrimmjowPanteraSpell.PanteraEndEffect, Vector3.zero,
                        new Quaternion(casterId, 0f, 0f, 0f));
            }
            catch (Exception) { }
        }
    }

    /// <summary>Adds extra in-air jumps to a pawn for a while, then removes
    /// exactly what was added.</summary>
    internal class GrimmjowAirJumps : MonoBehaviour
    {
        private Pawn pawn;
        private ControllerJumpComponent jump;
        private int added;
        private float until;

        /// <summary>
        /// Extends rather than stacks: a second Apply keeps the later end time and adds no further
        /// jumps.
        /// </summary>
        public static void Apply(Pawn pawn, int jumps, float seconds)
        {
            if (pawn == null || jumps <= 0) return;
            GrimmjowAirJumps existing = pawn.GetComponent<GrimmjowAirJumps>();
            if (existing != null)
            {
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }
            GrimmjowAirJumps comp = pawn.gameObject.AddComponent<GrimmjowAirJumps>();
            comp.pawn = pawn;
            comp.until = Time.time + seconds;
            try
            {
                // If any link in the chain is missing, jump stays null and the component only
                // tracks time without changing the limit.
                comp.jump = pawn.ControllerStateMachine != null
                    && pawn.ControllerStateMachine.MoveJumpState != null
                    ? pawn.ControllerStateMachine.MoveJumpState.JumpComponent : null;
                if (comp.jump != null)
                {
                    comp.jump.AdditiveMaxInAirJumpCount += jumps;
                    // Records what was actually added so that OnDestroy subtracts exactly that
                    // amount; it stays 0 when no jump component was found.
                    comp.added = jumps;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Pantera: couldn't add air jumps (" + e.Message + ").");
            }
        }

        /// <summary>
        /// Destroying the component triggers OnDestroy, which takes the added jumps back.
        /// </summary>
        public static void Remove(Pawn pawn)
        {
            GrimmjowAirJumps comp = pawn != null ? pawn.GetComponent<GrimmjowAirJumps>() : null;
            if (comp != null) Destroy(comp);
        }

        private void Update()
        {
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(this);
                return;
            }
            // keep the limit at least at the boosted level
            try
            {
                // With 1 extra jump of the pawn's own and 3 added, the limit is raised back to 4
                // whenever it drops below that.
                if (jump != null && added > 0 && jump.AdditiveMaxInAirJumpCount < pawn.EffectiveAdditiveExtraAirJumps + added)
                    jump.AdditiveMaxInAirJumpCount = pawn.EffectiveAdditiveExtraAirJumps + added;
            }
            catch (Exception) { jump = null; }
        }

        private void OnDestroy()
        {
            try
            {
                // Subtracts the added jumps but never goes below the pawn's own extra jumps: 4
                // with 3 added and 1 own returns to 1, and the floor is 0 if the pawn is gone.
                if (jump != null && added > 0)
                    jump.AdditiveMaxInAirJumpCount = Mathf.Max(pawn != null ? pawn.EffectiveAdditiveExtraAirJumps : 0,
                        jump.AdditiveMaxInAirJumpCount - added);
            }
            catch (Exception) { }
            // Cleared so that the added jumps cannot be taken back a second time.
            added = 0;
        }
    }
}
