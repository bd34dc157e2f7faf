/*
 * Surrounds the caster with a timed spike field on the server that shields them and repeatedly
 * damages nearby enemies and props. The spell clamps duration and reach, hands them to
 * JiraiyaJizoRunner.Begin, and broadcasts the pillar effect. The runner's Stab calls back into
 * SvPrick, so clients see at most one prick per stab. Runners are kept per pawn in a static
 * dictionary, so a recast extends the running field instead of adding a second one.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Needle Jizo: stone spikes burst up all around from the ground and
    // impale anything close.
    public class JiraiyaNeedleJizoSpell : Spell
    {
        private const int PillarCode = Fx.JiraiyaJizoCode;
        private const int HitCode = Fx.JiraiyaJizoPrickCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try {
                var duration = Mathf.Clamp(Cfg.NeedleJizoDuration.Value, 1f, 120f);
                var reach = Mathf.Clamp(Cfg.NeedleJizoReach.Value, 0.5f, 6f);

                // The runner starts before the broadcast, and the RPC carries the duration in x
                // and the reach in y.
                JiraiyaJizoRunner.Begin(this, casterPawn, base.NetworkcasterIdentity, duration, reach);
                RpcPlayEffect((SpellEffectType)PillarCode,
                    casterPawn.transform.position, new Quaternion(duration, reach, 0f, 0f));
                Plugin.Log.LogInfo(string.Format(
                    "Needle Jizo for {0:0.#}s.", duration));
            } catch (Exception e) {
                Plugin.Log.LogError("Needle Jizo failed: " + e);
            }
        }

        /// <summary>
        /// Called by the runner on the server, with the push direction carried in the Quaternion's
        /// x, y and z.
        /// </summary>
        public void SvPrick(Vector3 at, Vector3 dir)
        {
            RpcPlayEffect((SpellEffectType)HitCode, at,
                new Quaternion(dir.x, dir.y, dir.z, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            var type = (int)effectType;
            if (type == PillarCode) {
                var who = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                Fx.JiraiyaNeedleJizo(who, rotation.x, rotation.y);
            }
            else if (type == HitCode) {
                var dir = new Vector3(rotation.x, rotation.y, rotation.z);
                Fx.JiraiyaJizoPrick(position, dir,
                    spellData != null ? spellData.impactEvent : default(EventReference));
            }
            else
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                    effectType, position, rotation);
        }
    }

    internal class JiraiyaJizoRunner : MonoBehaviour
    {
        /// <summary>
        /// Key under which this runner adds and removes its PlayerShield entry.
        /// </summary>
        private const string ShieldKey = "JiraiyaNeedleJizo";

        private JiraiyaNeedleJizoSpell spell;
        private Pawn pawn;
        private NetworkIdentity caster;
        private float until;
        private float reach;
        private float next;
        private int stabs;

        public static void Begin(JiraiyaNeedleJizoSpell spell, Pawn pawn,
            NetworkIdentity caster, float duration, float reach)
        {
            // The shield is added on every cast, including a recast that only extends a running
            // field.
            PlayerShield.Add(pawn, ShieldKey, duration);

            JiraiyaJizoRunner existing;
            // A recast keeps the later end time and takes the new reach, so 3 s left plus a 10 s
            // recast runs 10 s more. Unity's null check passes over a runner that is already
            // destroyed.
            if (Active.TryGetValue(pawn, out existing) && existing != null) {
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                existing.reach = reach;
                return;
            }

            var go = new GameObject("MOD_NeedleJizo");
            var runner = go.AddComponent<JiraiyaJizoRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.caster = caster;
            runner.until = Time.time + duration;
            runner.reach = reach;
            // The first stab comes half a second after the cast.
            runner.next = Time.time + 0.5f;
            Active[pawn] = runner;
        }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) {
                Destroy(gameObject); return;
            }
            if (Time.time < next) return;
            // The interval is read on every stab and clamped to 0.2–5 s, so config changes apply
            // while the field runs.
            next = Time.time + Mathf.Clamp(
                Cfg.NeedleJizoInterval.Value, 0.2f, 5f);

            try {
                Stab();
            } catch (Exception e) {
                // An error in one stab is logged, and the field keeps running.
                Plugin.Log.LogWarning("Needle Jizo spikes: " + e.Message);
            }
        }

        private void Stab()
        {
            // Spikes follow the caster's size: the centre is 1 m up times scale, and the radius is
            // reach times scale.
            var scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            var at = pawn.transform.position + Vector3.up * 1f * scale;
            var radius = reach * scale;
            var enemyHit = Mathf.Max(0, Cfg.NeedleJizoDamage.Value);
            var first = true;

            // Enemies are searched 0.8 m past the radius. With reach 3 at scale 1 that is 3.8 m,
            // while props use 3 m.
            foreach (var enemy in Combat.FindEnemies(at, radius + 0.8f)) {
                var toward = DomainHelpers.Flat(enemy.transform.position - pawn.transform.position);
                // The push points outward from the caster, tilted up by 0.25.
                var along = (toward + Vector3.up * 0.25f).normalized;
                Combat.HitNpc(enemy, enemyHit, along, 9f, caster);
                stabs++;
                // Only the first enemy each stab sends a prick effect, placed 60% of the way from
                // the spike centre to it.
                if (first && spell != null) {
                    first = false;
                    spell.SvPrick(Vector3.Lerp(at, enemy.CenterPosition, 0.6f), along);
                }
            }

            var propHit = Mathf.Max(0, Cfg.NeedleJizoPropDamage.Value);
            // A prop damage of 0 skips prop smashing.
            if (propHit > 0)
                Combat.SmashObjects(caster, at, radius, propHit, 4f);
        }

        private void OnDestroy()
        {
            if (pawn != null) {
                JiraiyaJizoRunner cur;
                // The entry is removed only if it still points at this runner.
                if (Active.TryGetValue(pawn, out cur) && cur == this)
                    Active.Remove(pawn);
                if (NetworkServer.active)
                    PlayerShield.Remove(pawn, ShieldKey);
            }
            if (stabs > 0)
                Plugin.Log.LogInfo(string.Format(
                    "Needle Jizo stabbed monsters {0} time(s).", stabs));
        }

        /// <summary>
        /// Holds one runner per pawn; entries are removed in OnDestroy.
        /// </summary>
        private static readonly Dictionary<Pawn, JiraiyaJizoRunner> Active =
            new Dictionary<Pawn, JiraiyaJizoRunner>();
    }
}
