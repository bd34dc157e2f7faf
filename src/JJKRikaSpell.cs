using System;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>
    /// Come Rika: while this lasts, a fairy follows the caster and strikes monsters near it,
    /// smashing breakable objects along the way.
    ///
    /// Client side the rpcs draw the fairy's summon, hits and dismissal. Server side
    /// <see cref="RikaGuard" /> runs the fairy for the spell's duration.
    /// </summary>
    public class JJKRikaSpell : Spell
    {
        public override bool IsInstantCast => true;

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
                // The fairy lasts at least 3s whatever the config says.
                float seconds = Mathf.Max(3f, Cfg.RikaDuration.Value);
                // The guard starts before the summon effect, so it is running on the server by the
                // time clients show the fairy.
                RikaGuard.Begin(this, casterPawn, NetworkcasterIdentity, seconds);

                float scale = Mathf.Clamp(Cfg.RikaScale.Value, 0.3f, 3f);
                // The quaternion carries seconds in x and scale in y, not a rotation; scale is
                // clamped to 0.3-3.
                RpcPlayEffect(Fx.FairySummon, casterPawn.transform.position, new Quaternion(seconds, scale, 0f, 0f));
                Plugin.Log.LogInfo("Rika summoned for " + seconds.ToString("0.#") + "s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Come Rika failed: " + e);
            }
        }

        /// <summary>Server: one fairy hit on a monster (the effect itself is the rpc).</summary>
        public void SvStrike(NpcBehaviour npc)
        {
            if (!NetworkServer.active || npc == null || casterPawn == null)
            {
                return;
            }
            Vector3 point = npc.CenterPosition;
            Vector3 dir = DomainHelpers.Flat(point - casterPawn.transform.position);
            // Knockback points away from the caster, tipped slightly upward.
            Combat.HitNpc(npc, Cfg.RikaStrikeDamage.Value, (dir + Vector3.up * 0.25f).normalized,
                8f, NetworkcasterIdentity);
            // Also smashes objects within 1.8m of the struck monster; negative prop damage is
            // clamped to zero.
            Combat.SmashObjects(NetworkcasterIdentity, point, 1.8f, Mathf.Max(0, Cfg.RikaPropDamage.Value), 8f);
            RpcPlayEffect(Fx.FairyStrike, point, Quaternion.identity);
        }

        /// <summary>Server: one fairy hit on a smashable object (the effect itself is the rpc).</summary>
        public void SvStrikeObject(NetworkPhysicsPropDestroy prop)
        {
            if (!NetworkServer.active || prop == null || casterPawn == null)
            {
                return;
            }
            // Aims at the center of the object's bounds rather than its pivot.
            Vector3 point = Transmute.BoundsOf(prop.gameObject).center;
            Combat.SmashObjects(NetworkcasterIdentity, point, 1.2f, Mathf.Max(0, Cfg.RikaPropDamage.Value), 8f, false);
            RpcPlayEffect(Fx.FairyStrike, point, Quaternion.identity);
        }

        /// <summary>Server: Rika leaves (the effect itself is the rpc).</summary>
        public void SvDismiss()
        {
            // Sent from the spell object's own position, not the caster's.
            RpcPlayEffect(Fx.FairyDismissal, transform.position, Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == Fx.FairySummon)
            {
                Transform caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                Fx.RikaSummon(this, caster, rotation.x, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.customEvent : default, position);
                return;
            }
            if (effectType == Fx.FairyStrike)
            {
                Fx.RikaStrike(this, position, spellData != null ? spellData.impactEvent : default);
                return;
            }
            if (effectType == Fx.FairyDismissal)
            {
                Fx.RikaDismiss(this);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
