/*
 * Runs a fire blast that grows outward from the floor under the caster. On activation the server
 * clamps the radius, finds the floor, starts a CharizardBlastRunner and sends one RPC whose
 * quaternion carries the radius in x and Spread in y rather than a rotation. Clients use that RPC
 * to draw the ring. Each frame the runner grows a sphere, strikes anything newly inside it once
 * and burns any NPC it strikes. The runner destroys itself when the sphere reaches the full
 * radius, when the server stops, on a new or ended round, or on an error.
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
    public class CharizardBlastBurnSpell : Spell
    {
        /// <summary>
        /// The spell's effect codes, cast to SpellEffectType for the RPC; the handler below matches
        /// on them.
        /// </summary>
        internal const int BlastBurnFx = Fx.CharizardBlastCode;
        /// <summary>
        /// Passed with this spell to CharizardBurn.Apply, and handled as flames in the RPC override
        /// below.
        /// </summary>
        internal const int BurnFx = Fx.CharizardBurnCode;

        public override bool IsInstantCast => true;

        /// <summary>
        /// Fills spellData before base.Awake runs, so the base class already sees it set.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Damage only runs on the server; clients learn of the cast through the RPC alone.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // For example, a configured 40 becomes 25 and a configured 1 becomes 2.
                float radius = Mathf.Clamp(Cfg.CharizardBlastRadius.Value, 2f, 25f);
                // Anchors the blast on the floor found below a point one unit above the caster,
                // searching down to 3 units.
                Vector3 center = Combat.FloorBelow(
                    casterPawn.transform.position + Vector3.up, casterPawn.transform, 3f);
                CharizardBlastRunner.Begin(this, casterPawn, NetworkcasterIdentity, center, radius);
                RpcPlayEffect((SpellEffectType)BlastBurnFx, center,
                              new Quaternion(radius, CharizardBlastRunner.Spread, 0f, 0f));
            }
            catch (Exception ex) { Plugin.Log.LogError("Blast Burn failed: " + ex); }
        }

        /// <summary>
        /// Any effect code that is not matched below falls through to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int type = (int)effectType;
            if (type == BlastBurnFx)
            {
                Fx.CharizardBlastBurn(position, rotation.x, rotation.y,
                                      spellData != null ? spellData.impactEvent : default);
                return;
            }
            if (type == BurnFx)
            {
                // x carries an id rounded back to an integer, y is passed through as is, and z and
                // w are decoded together by CharizardBurn.Unpack.
                CharizardKitFx.Flames((uint)Mathf.RoundToInt(rotation.x), rotation.y,
                                      CharizardBurn.Unpack(rotation.z, rotation.w));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // The visual is a ring of flame washing over ~0.9 s; the damage wavefront travels outward a
    // touch faster so everything caught in the radius has been reached by the time the ring
    // has closed.
    internal class CharizardBlastRunner : MonoBehaviour
    {
        /// <summary>
        /// Seconds the damage sphere takes to grow to the full radius, before the 0.6 head start is
        /// added; clients also receive it as rotation.y.
        /// </summary>
        public const float Spread = 0.9f;

        private Spell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private Vector3 center;
        private float radius;
        private float t;
        private float bonus;
        /// <summary>
        /// Records what has already been struck, because GatherSphere returns the same victims
        /// again on each later frame.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> hit = new HashSet<UnityEngine.Object>();

        public static void Begin(Spell spell, Pawn caster, NetworkIdentity casterId, Vector3 center, float radius)
        {
            CharizardBlastRunner r = new GameObject("MOD_CharizardBlast").AddComponent<CharizardBlastRunner>();
            r.spell = spell; r.caster = caster; r.casterId = casterId; r.center = center; r.radius = radius;
            // The fire bonus is read once at cast, so every strike in this blast is scaled by the
            // same value.
            r.bonus = CharizardShared.FireBonus(caster);
            // A new round ends the blast instead of orphaning it into the next game.
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        /// <summary>
        /// Unity's overloaded null check makes a leftover event call on an already destroyed runner
        /// do nothing.
        /// </summary>
        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // Stops the wave if the server shuts down mid-blast.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // With a radius of 10, reached is 0.6 on the first frame, 6.156 at t = 0.5 and hits
            // the cap of 10 at about t = 0.846.
            float reached = Mathf.Min(radius, radius * t / Spread + 0.6f);
            try
            {
                foreach (Combat.Victim v in Combat.GatherSphere(casterId, center + Vector3.up * 0.8f, reached, Combat.BreakValuables))
                {
                    if (v.Key == null || hit.Contains(v.Key)) continue;
                    // Victims without a Root skip the wall test, and the test is measured from 0.8
                    // above the center, the same point the sphere uses.
                    if (v.Root != null && Combat.BlockedByWall(center + Vector3.up * 0.8f, v.Point,
                                                                caster != null ? caster.transform : null, v.Root))
                        continue;
                    hit.Add(v.Key);
                    Vector3 away = DomainHelpers.Flat(v.Point - center);
                    // A victim at the exact center has no horizontal direction, so it gets forward
                    // to avoid normalising a zero vector.
                    if (away.sqrMagnitude < 0.01f) away = Vector3.forward;
                    // For example, away = (3,0,0) becomes (1,0.8,0), which normalises to about
                    // (0.78,0.62,0), giving an outward and upward knock.
                    Vector3 dir = (away.normalized + Vector3.up * 0.8f).normalized;
                    // A neighbour hit the same moment cannot block this one.
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    Combat.Strike(v, casterId, dir,
                                  CharizardKit.Scale(Cfg.CharizardBlastEnemyDamage.Value, bonus),
                                  CharizardKit.Scale(Cfg.CharizardBlastPlayerDamage.Value, bonus),
                                  CharizardKit.Scale(Cfg.CharizardBlastPropDamage.Value, bonus),
                                  Mathf.Clamp(Cfg.CharizardBlastForce.Value, 0f, 50f));
                    // Only NPCs burn. Burn damage is floored at 1 before scaling, and duration
                    // gets one extra second, so a configured 30 s becomes 20 + 1 = 21.
                    if (v.Npc != null)
                        CharizardBurn.Apply(spell, CharizardBlastBurnSpell.BurnFx, v.Npc, casterId,
                                            CharizardKit.Scale(Mathf.Max(1, Cfg.CharizardFlameBurnDamage.Value), bonus),
                                            Mathf.Clamp(Cfg.CharizardFlameBurnSeconds.Value, 0f, 20f) + 1f,
                                            CharizardShared.Flame);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Blast Burn wave failed: " + ex);
                // Destroying the runner stops the same exception from being logged on every
                // following frame.
                Destroy(gameObject);
                return;
            }
            // Ends on the frame the sphere first covers the full radius, after that frame's
            // strikes.
            if (reached >= radius)
            {
                Plugin.Log.LogInfo($"Blast Burn hit {hit.Count} thing(s).");
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Removes the handlers from the round events so they stop holding the destroyed runner.
        /// </summary>
        private void OnDestroy() { RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop; }
    }
}
