/*
 * Runs a timed spike stance on the server. Casting clamps duration and reach, starts or extends
 * one runner per pawn, and sends the stance effect to clients. The runner shields the pawn under a
 * fixed key, stabs every monster in reach at a configured interval and smashes nearby props. For
 * the first monster each volley, it asks the spell to send a spike effect. A static table maps
 * each pawn to its live runner, so a recast extends it instead of stacking, and the runner's
 * OnDestroy clears both the table entry and the shield.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using Object = UnityEngine.Object;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Needle Jizo: a spiked stance. While it lasts the caster is shielded and every
    /// monster within reach is stabbed at a fixed interval.
    /// </summary>
    public class JiraiyaNeedleJizoSpell : Spell
    {
        private const SpellEffectType StanceEffect = (SpellEffectType)8802;
        private const SpellEffectType PrickEffect = (SpellEffectType)8803;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                // Duration is held to 1–120 s and reach to 0.5–6 m; both also go to clients in the
                // x and y fields of the effect.
                float seconds = Mathf.Clamp(Cfg.NeedleJizoDuration.Value, 1f, 120f);
                float reach = Mathf.Clamp(Cfg.NeedleJizoReach.Value, 0.5f, 6f);
                JiraiyaJizoRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds, reach);
                RpcPlayEffect(StanceEffect, casterPawn.transform.position, new Quaternion(seconds, reach, 0f, 0f));
                Plugin.Log.LogInfo("Needle Jizo for " + seconds.ToString("0.#") + "s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Needle Jizo failed: " + e);
            }
        }

        /// <summary>Server-side: the spike effect at the struck monster.</summary>
        public void SvPrick(Vector3 at, Vector3 dir)
        {
            // The direction rides in the Quaternion's x, y and z with w 0; the client reads them
            // back as a vector.
            RpcPlayEffect(PrickEffect, at, new Quaternion(dir.x, dir.y, dir.z, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == StanceEffect)
            {
                Fx.JiraiyaNeedleJizo(NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null, rotation.x, rotation.y);
            }
            else if (effectType == PrickEffect)
            {
                Vector3 at = position;
                Vector3 facing = new Vector3(rotation.x, rotation.y, rotation.z);
                EventReference impact = spellData != null ? spellData.impactEvent : new EventReference();
                Fx.JiraiyaJizoPrick(at, facing, impact);
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }

    /// <summary>
    /// Server runner for one stance. Holds the caster's shield for the duration and stabs
    /// monsters in reach at a fixed cadence.
    /// </summary>
    internal class JiraiyaJizoRunner : MonoBehaviour
    {
        /// <summary>
        /// One live runner per pawn; entries are cleared in OnDestroy.
        /// </summary>
        private static readonly Dictionary<Pawn, JiraiyaJizoRunner> Active = new Dictionary<Pawn, JiraiyaJizoRunner>();
        private const string ShieldKey = "JiraiyaNeedleJizo";

        private JiraiyaNeedleJizoSpell spell;
        private Pawn pawn;
        private NetworkIdentity caster;
        private float until;
        private float reach;
        private float next;
        private int stabs;

        public static void Begin(JiraiyaNeedleJizoSpell spell, Pawn pawn, NetworkIdentity caster, float duration, float reach)
        {
            // The shield is added on every cast, even one that only extends a running stance.
            PlayerShield.Add(pawn, ShieldKey, duration);
            JiraiyaJizoRunner running;
            // A recast keeps the later end time and takes the new reach; with 3 s left, a new 10 s
            // cast leaves 10 s.
            if (Active.TryGetValue(pawn, out running) && running != null)
            {
                running.until = Mathf.Max(running.until, Time.time + duration);
                running.reach = reach;
                return;
            }
            JiraiyaJizoRunner runner = new GameObject("MOD_NeedleJizo").AddComponent<JiraiyaJizoRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.caster = caster;
            runner.until = Time.time + duration;
            runner.reach = reach;
            // The first stab comes 0.5 s after the stance begins.
            runner.next = Time.time + 0.5f;
            Active[pawn] = runner;
        }

        private void Update()
        {
            // The runner ends when the server stops, the pawn is gone or dead, or the time runs
            // out; OnDestroy then clears the shield.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Object.Destroy(gameObject);
                return;
            }
            if (Time.time < next)
            {
                return;
            }
            // The interval is read from config each volley and held to 0.2–5 s. The next time is
            // set before Stab, so a failing volley still waits.
            next = Time.time + Mathf.Clamp(Cfg.NeedleJizoInterval.Value, 0.2f, 5f);
            try
            {
                Stab();
            }
            catch (Exception e)
            {
                // A failure is only logged as a warning; the stance keeps running.
                Plugin.Log.LogWarning("Needle Jizo spikes: " + e.Message);
            }
        }

        /// <summary>Each interval, damage everything in reach of the caster.</summary>
        private void Stab()
        {
            // A scaled-down or scaled-up pawn shortens or stretches the reach to match.
            float scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            // The origin sits 1 m up at normal scale; at scale 0.5 it sits 0.5 m up, and a 3 m
            // reach becomes 1.5 m.
            Vector3 origin = pawn.transform.position + Vector3.up * 1f * scale;
            float radius = reach * scale;
            int dose = Mathf.Max(0, Cfg.NeedleJizoDamage.Value);
            // Only the first monster struck shows the spike effect, once per volley.
            bool bubbled = false;
            // Monsters are gathered with 0.8 m of extra radius beyond the scaled reach.
            foreach (NpcBehaviour monster in Combat.FindEnemies(origin, radius + 0.8f))
            {
                // The push direction is the flat line from pawn to monster, tilted up by 0.25
                // before normalizing.
                Vector3 dir = (DomainHelpers.Flat(monster.transform.position - pawn.transform.position) + Vector3.up * 0.25f).normalized;
                Combat.HitNpc(monster, dose, dir, 9f, caster);
                stabs++;
                if (!bubbled && spell != null)
                {
                    bubbled = true;
                    // The spike effect is placed 60% of the way from the origin to the monster's
                    // centre.
                    spell.SvPrick(Vector3.Lerp(origin, monster.CenterPosition, 0.6f), dir);
                }
            }
            int propDose = Mathf.Max(0, Cfg.NeedleJizoPropDamage.Value);
            if (propDose > 0)
            {
                // Props use the scaled radius without the extra 0.8 m.
                Combat.SmashObjects(caster, origin, radius, propDose, 4f);
            }
        }

        private void OnDestroy()
        {
            if (pawn != null)
            {
                JiraiyaJizoRunner cur;
                // The table entry is removed only if it still points at this runner.
                if (Active.TryGetValue(pawn, out cur) && cur == this)
                {
                    Active.Remove(pawn);
                }
                if (NetworkServer.active)
                {
                    // Shield removal runs only while the server is active.
                    PlayerShield.Remove(pawn, ShieldKey);
                }
            }
            if (stabs > 0)
            {
                Plugin.Log.LogInfo("Needle Jizo stabbed monsters " + stabs + " time(s).");
            }
        }
    }
}
