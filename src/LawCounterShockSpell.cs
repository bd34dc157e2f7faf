using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Counter Shock: one burst of force at whatever the caster faces, out to a small reach. Whoever (and
    // whatever) is inside the burst radius is struck and shoved.
    public class LawCounterShockSpell : Spell
    {
        const int LawShockFx = Fx.LawShockCode;

        // resolves the moment the cast begins
        public override bool IsInstantCast { get { return true; } }
        /// <summary>
        /// spellData is filled before base.Awake runs, so the base already sees it.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // aim at whatever the caster faces, falling back to where the ray ends if it meets nothing alive
                Vector3 o, d; PokeAim.Get(casterPawn, out o, out d);
                float reach = Mathf.Clamp(Cfg.LawShockReach.Value, 1f, 12f);
                Combat.TargetHit t = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, o, d, reach, 0.6f);
                // The burst centres on an aimed monster's body; otherwise it centres on the ray's
                // end point, including for players and obstacles.
                Vector3 center = t.Npc != null ? t.Npc.CenterPosition : t.Point;
                float radius = Mathf.Clamp(Cfg.LawShockRadius.Value, 0.5f, 6f);

                int hit = 0;
                foreach (Combat.Victim v in LawKit.Around(NetworkcasterIdentity, center, radius))
                {
                    // The shove is the flat aim lifted by 0.3 and normalised. For example, flat
                    // (0,0,1) gives about (0, 0.29, 0.96).
                    Vector3 shove = (DomainHelpers.Flat(d) + Vector3.up * 0.3f).normalized;
                    // Only victims for which Strike returns true are counted.
                    if (LawKit.Strike(v, NetworkcasterIdentity, shove,
                        Mathf.Max(0, Cfg.LawShockEnemyDamage.Value), Mathf.Max(0, Cfg.LawShockPlayerDamage.Value),
                        Mathf.Max(0, Cfg.LawShockPropDamage.Value), Mathf.Clamp(Cfg.LawShockForce.Value, 0f, 60f))) hit++;
                }
                // With no victim struck, the cast is refunded and no effect is played.
                if (hit == 0) { LawKit.Refund(this, "Counter Shock", "nothing within reach"); return; }
                // the burst centre is the position; the radius and the caster id ride in the quaternion
                RpcPlayEffect((SpellEffectType)LawShockFx, center, new Quaternion(radius, casterPawn.netId, 0f, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Counter Shock failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == LawShockFx)
            {
                // Finds the caster by the id in y, falling back to the pawn on the caster
                // identity.
                Pawn p = Who.Named(rotation.y, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                Vector3 sign;
                // The beam starts at the wand tip if one is found, else 1.3 m above the caster,
                // else at the burst centre itself.
                Fx.LawShock(PokeAim.WandTip(this, out sign) ? sign
                    : p != null ? p.transform.position + Vector3.up * 1.3f : position, position, rotation.x);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
