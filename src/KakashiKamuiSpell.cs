/*
 * Server-side cast of the Kamui wand: it aims from the caster and looks for a monster along the
 * ray. When none is hit, it looks for a breakable valuable at or near the hit point instead. It
 * then starts KakashiKamuiRunner on that one target and sends an effect RPC. Every failed lookup
 * returns the spent charge through Refund instead of starting a runner. The RPC packs the target's
 * netId, the delay and a monster-or-loot flag into the Quaternion, which the client override
 * unpacks for Fx.KakashiKamui.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // WHAT: Kakashi's Kamui wand. Aimed at a monster - or, failing that, a breakable valuable -
    // it swallows the target after a short delay.
    // WHY: with nothing that can be taken under the crosshair the charge is given back.
    public class KakashiKamuiSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Fills spellData from SpellDataStore before base.Awake runs, so the base setup and
            // Refund's chargePerCast both see it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server picks targets; on clients the activation stops after the base call.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 from, aim;
                PokeAim.Get(casterPawn, out from, out aim);
                NetworkIdentity caster = NetworkcasterIdentity;
                // Range has a floor of 3 but no cap, so a configured 1 becomes 3.
                float range = Mathf.Max(3f, Cfg.KakashiKamuiRange.Value);
                Combat.TargetHit hit = Combat.CastForMonster(caster, netIdentity, from, aim, range, 1f);

                // The delay is clamped to 0.5–6 seconds, so a configured 10 becomes 6; the same
                // value feeds both the runner and the effect.
                float suckDelay = Mathf.Clamp(Cfg.KakashiKamuiSeconds.Value, 0.5f, 6f);

                NpcBehaviour justThem = hit.Npc;
                if (justThem != null)
                {
                    // A monster without a NetworkIdentity, or one marked protected, is refused
                    // outright rather than falling through to the loot search.
                    if (justThem.netIdentity == null || Combat.IsProtectedNpc(justThem))
                    {
                        Refund("that monster can't be taken");
                        return;
                    }
                    KakashiKamuiRunner.Begin(justThem, null, caster, suckDelay);
                    RpcPlayEffect((SpellEffectType)8506, justThem.CenterPosition,
                        new Quaternion(justThem.netId, suckDelay, 0f, 0f));
                    Plugin.Log.LogInfo("Kamui on " + justThem.name + ".");
                    return;
                }

                // Nothing alive under the crosshair - fall back to a breakable valuable there.
                NetworkPhysicsPropDestroy via = hit.Obstacle != null
                    ? hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
                // If the hit collider is not part of a prop, any prop breakable under the
                // valuables rule within 0.8 of the hit point is taken instead.
                if (via == null) via = Combat.NearestBreakable(hit.Point, 0.8f, Combat.BreakValuables);

                if (via == null || via.netIdentity == null || !Combat.IsBreakable(via, Combat.BreakValuables))
                {
                    Refund("no monster or breakable object under the crosshair");
                    return;
                }
                KakashiKamuiRunner.Begin(null, via, caster, suckDelay);
                RpcPlayEffect((SpellEffectType)8506, Transmute.BoundsOf(via.gameObject).center,
                    new Quaternion(via.netId, suckDelay, 1f, 0f));
                Plugin.Log.LogInfo("Kamui on " + via.name + ".");
            }
            catch (Exception ex) { Plugin.Log.LogError("Kamui failed: " + ex); }
        }

        void Refund(string why)
        {
            // Adds back at least one charge, capped at MaxCharges: with 2 of 3 charges and a
            // chargePerCast of 2, min(3, 4) gives 3.
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
            Plugin.Log.LogInfo("Kamui: " + why + ", charge returned.");
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == (SpellEffectType)8506)
            {
                Transform caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                // Unpacks the payload: x is rounded back to the target netId, y is the delay, and
                // z above 0.5 means a loot target.
                Fx.KakashiKamui(caster, (uint)Mathf.RoundToInt(rotation.x), position,
                    rotation.y, rotation.z > 0.5f,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
