/*
 * Runs a timed flamethrower. On activation the server clamps duration, range and width, starts a
 * CharizardFlameRunner, and sends an RPC carrying the caster's netId, the seconds, the range and
 * the width so clients can draw the stream. Every 0.3 s the runner aims again, shortens the stream
 * at the first wall, and checks four spheres along it that widen with distance. Each victim is
 * struck at most once per tick and NPCs are set burning. The same RPC handler also plays the burn
 * flames sent with BurnFx.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using BepInEx.Bootstrap;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using DomainHelpers = JujutsuWand.DomainHelpers;

namespace JujutsuWand
{
    public class CharizardFlamethrowerSpell : Spell
    {
        internal const int FlamethrowerFx = Fx.CharizardFlameCode;
        /// <summary>
        /// Holds the same code as the blast spell's BurnFx, so both spells draw burns the same way.
        /// </summary>
        internal const int BurnFx = Fx.CharizardBurnCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // Seconds stay within 0.3 to 8, range within 2 to 30 and width within 0.3 to 5.
                float seconds = Mathf.Clamp(Cfg.CharizardFlameSeconds.Value, 0.3f, 8f);
                float range = Mathf.Clamp(Cfg.CharizardFlameRange.Value, 2f, 30f);
                float width = Mathf.Clamp(Cfg.CharizardFlameWidth.Value, 0.3f, 5f);
                CharizardFlameRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds, range, width);
                RpcPlayEffect((SpellEffectType)FlamethrowerFx, casterPawn.transform.position,
                              new Quaternion(casterPawn.netId, seconds, range, width));
            }
            catch (Exception ex) { Plugin.Log.LogError("Flamethrower failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int type = (int)effectType;
            if (type == FlamethrowerFx)
            {
                Pawn caster = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                // Passes this spell along with the caster found from x and the seconds, range and
                // width from y, z and w.
                Fx.CharizardFlamethrower(this, caster, rotation.y, rotation.z, rotation.w);
                return;
            }
            if (type == BurnFx)
            {
                // Decodes the same way as the blast spell: an id rounded from x, y passed through,
                // and z and w unpacked together.
                CharizardKitFx.Flames((uint)Mathf.RoundToInt(rotation.x), rotation.y, CharizardBurn.Unpack(rotation.z, rotation.w));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // A sliding cone, one roll every 0.3 s, until the time runs out or the caster dies.
    internal class CharizardFlameRunner : MonoBehaviour
    {
        private Spell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        /// <summary>
        /// Absolute Time.time at which the stream ends.
        /// </summary>
        private float until;
        private float range, width;
        /// <summary>
        /// Starts at zero, so the first Update after Begin ticks at once.
        /// </summary>
        private float next;

        public static void Begin(Spell spell, Pawn caster, NetworkIdentity casterId, float seconds, float range, float width)
        {
            CharizardFlameRunner runner = new GameObject("MOD_CharizardFlame").AddComponent<CharizardFlameRunner>();
            runner.spell = spell; runner.caster = caster; runner.casterId = casterId;
            runner.until = Time.time + seconds;
            runner.range = range; runner.width = width;
            // A new round ends the blast instead of orphaning it into the next game.
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // The runner ends on timeout, caster death, caster loss or server shutdown, whichever
            // comes first.
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            // With 1 s of flame, ticks fall near 0, 0.3, 0.6 and 0.9 s, about four, depending on
            // frame timing.
            next = Time.time + 0.3f;

            try
            {
                CharizardKit.Aim(caster, out Vector3 from, out Vector3 dir);
                // Stops at the first wall so the flames can not curve around one.
                float length = Combat.FreeDistance(from, dir, range, 0.3f, caster.transform);
                // The bonus is read again on every tick, so a boost gained or lost mid-stream
                // changes the damage from the next tick.
                float power = CharizardShared.FireBonus(caster);
                int enemy = CharizardKit.Scale(Cfg.CharizardFlameEnemyDamage.Value, power);
                int player = CharizardKit.Scale(Cfg.CharizardFlamePlayerDamage.Value, power);
                int prop = CharizardKit.Scale(Cfg.CharizardFlamePropDamage.Value, power);
                // A new set on each tick, so a victim is struck once per tick even where fans
                // overlap, and can be struck again on later ticks.
                HashSet<UnityEngine.Object> seen = new HashSet<UnityEngine.Object>();

                for (int i = 1; i <= 4; i++)
                {
                    // With length 10 and width 2, the fans sit at 2.5, 5, 7.5 and 10 with radii
                    // 0.8, 1.2, 1.6 and 2.0.
                    float t = i / 4f;                                 // near fan .. far fan
                    Vector3 point = from + dir * (length * t);
                    float radius = Mathf.Lerp(0.4f, width, t);
                    foreach (Combat.Victim v in Combat.GatherSphere(casterId, point, radius, Combat.BreakValuables))
                    {
                        // Add returns false for a key already present, so one call both tests for
                        // a repeat and records the key.
                        if (v.Key == null || !seen.Add(v.Key)) continue;
                        if (v.Root != null && Combat.BlockedByWall(from, v.Point, caster.transform, v.Root)) continue;
                        // Knock force is a fixed 2, unlike the blast and claw, which read it from
                        // config.
                        Combat.Strike(v, casterId, dir, enemy, player, prop, 2f);
                        // Here the burn uses the clamped seconds as they are, and damage is not
                        // floored at 1 before scaling.
                        if (v.Npc != null)
                            CharizardBurn.Apply(spell, CharizardFlamethrowerSpell.BurnFx, v.Npc, casterId,
                                                CharizardKit.Scale(Cfg.CharizardFlameBurnDamage.Value, power),
                                                Mathf.Clamp(Cfg.CharizardFlameBurnSeconds.Value, 0f, 20f),
                                                CharizardShared.Flame);
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Flamethrower tick failed: " + ex);
                // Destroying the runner on an error ends the whole stream instead of retrying on
                // each tick.
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Unsubscribes from the round events when destroyed by any path.
        /// </summary>
        private void OnDestroy() { RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop; }
    }
}
