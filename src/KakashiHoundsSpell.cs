/*
 * Picks a target on the server and sends the hounds after it. The target is the closest monster
 * within a clamped range of the caster that is not player-controlled. If there is none, it is the
 * nearest breakable prop. The target goes to KakashiHoundsRunner, and one start effect packs the
 * target's netId, hold time, hound count, prop flag, a cast id and the bite interval into its
 * quaternion. With no target, the charge is put back instead. When the runner reports done through
 * SvHoundsDone, an end effect with the same cast id lets each client's KakashiHoundsFx stop that
 * pack.
 */
using System;
using BepInEx.Configuration;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// Ninja Hounds — a hound pack goes after the nearest target (monsters
    /// first, the closest breakable as a fallback), holds it and bites it on
    /// a fixed cadence. If nothing's there to hunt, the charge comes back.
    public class KakashiHoundsSpell : Spell
    {
        private const SpellEffectType StartEffect = (SpellEffectType)Fx.KakashiHoundsCode;
        private const SpellEffectType EndEffect = (SpellEffectType)Fx.KakashiHoundsEndCode;

        /// <summary>
        /// Shared by every instance; each cast takes the next value, which becomes a cast id from 1
        /// to 262000 that ties the start and end effects together.
        /// </summary>
        private static int nextCast;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Fills spellData from SpellDataStore only when none is set, and does it before
            // base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Targeting and charge changes happen only on the server with a caster; clients just
            // play the effects.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                float range = Mathf.Clamp(Cfg.KakashiHoundsRange.Value, 2f, 200f);
                Vector3 from = casterPawn.transform.position + Vector3.up;

                NpcBehaviour target = null;
                float best = float.MaxValue;
                foreach (var npc in Combat.FindEnemies(from, range))
                {
                    // Skips player-controlled NPCs and ones without a network identity, since the
                    // effect carries the target's netId.
                    if (npc.netIdentity == null || Combat.IsPlayerControlled(npc)) continue;
                    float d = (npc.CenterPosition - from).sqrMagnitude;
                    if (d < best) { best = d; target = npc; }
                }

                NetworkPhysicsPropDestroy prop = null;
                if (target == null)
                    prop = Combat.NearestBreakable(from, range, false);

                if (target == null && (prop == null || prop.netIdentity == null))
                {
                    // Refunds at least one charge, capped at MaxCharges: with 3 max, 2 current and
                    // chargePerCast 1, the wand ends at 3.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Ninja Hounds: no monster or breakable object nearby, charge returned.");
                    return;
                }

                int count = Mathf.Clamp(Cfg.KakashiHoundsCount.Value, 1, 8);
                float holdFor = Mathf.Clamp(Cfg.KakashiHoundsDuration.Value, 1f, 60f);
                float biteInterval = Mathf.Clamp(Cfg.KakashiHoundsBiteInterval.Value, 0.2f, 10f);
                uint targetId = target != null ? target.netId : prop.netId;

                Vector3 at = target != null
                    ? target.CenterPosition
                    : Transmute.BoundsOf(prop.gameObject).center;

                int castId = ((nextCast++) % 262000) + 1;
                // Bite interval in quarter seconds, kept between 1 and 63: 1.5 s becomes 6.
                int iv = Mathf.Clamp(Mathf.RoundToInt(biteInterval * 4f), 1, 63);
                //y = hold seconds, x = target netId, z = count*2 + (1 for a breakable),
                //w = castId*64 + bite interval in quarter-seconds

                KakashiHoundsRunner.Begin(this, castId, target, prop,
                    NetworkcasterIdentity, count, holdFor, biteInterval);

                // Example: 3 hounds on a breakable, castId 5 and a 1.5 s interval send z = 3*2+1 =
                // 7 and w = 5*64+6 = 326.
                RpcPlayEffect(StartEffect, at,
                    new Quaternion(targetId, holdFor, count * 2 + (target == null ? 1 : 0), castId * 64 + iv));

                Plugin.Log.LogInfo($"Ninja Hounds: after {(target != null ? target.name : prop.name)}.");
            }
            catch (Exception e) { Plugin.Log.LogError("Ninja Hounds failed: " + e); }
        }

        /// The runner's done — the clients end the hounds' effects.
        public void SvHoundsDone(int castId, Vector3 at)
        {
            // Only the cast id is needed for EndFor to find the pack.
            RpcPlayEffect(EndEffect, at, new Quaternion(castId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch (effectType)
            {
                case StartEffect:
                {
                    // Reverses the server packing: z = 7 gives count 3 and a breakable target, and
                    // w = 326 gives castId 326/64 = 5 and 6/4 = 1.5 s.
                    int info = Mathf.RoundToInt(rotation.z);
                    int count = Mathf.Clamp(info / 2, 1, 8);
                    bool isProp = (info & 1) == 1;
                    int iv = Mathf.RoundToInt(rotation.w);
                    int castId = iv / 64;
                    float biteInterval = Mathf.Clamp((iv % 64) / 4f, 0.2f, 16f);
                    Fx.KakashiHounds(castId, (uint)Mathf.RoundToInt(rotation.x), position,
                        rotation.y, isProp, count, biteInterval,
                        spellData != null ? spellData.impactEvent : default(EventReference));
                    return;
                }
                case EndEffect:
                    KakashiHoundsFx.EndFor(Mathf.RoundToInt(rotation.x));
                    return;
                default:
                    // Effect types this spell doesn't own fall through to the base handling.
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    return;
            }
        }
    }
}
