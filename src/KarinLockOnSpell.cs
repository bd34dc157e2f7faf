using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Chakra Lock-On: marks one monster for the caster - the one poked at if any, otherwise the best-placed monster inside a cone in front. No target, and the charge comes back.</summary>
    public class KarinLockOnSpell : Spell
    {
        private const SpellEffectType LockOnEffect = (SpellEffectType)Fx.KarinLockOnCode;

        public override bool IsInstantCast => true;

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
                NpcBehaviour target = Pick();
                if (target == null)
                {
                    // Nothing to lock on to, the charge comes straight back.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Chakra Lock-On: no monster in front of you, charge returned.");
                    return;
                }

                // x carries the caster's netId and y the monster's; the rest is unused.
                RpcPlayEffect(LockOnEffect, target.CenterPosition, new Quaternion(casterPawn.netId, target.netId, 0f, 0f));
                Plugin.Log.LogInfo("Chakra Lock-On: locked on to " + target.name + ".");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Chakra Lock-On failed: " + e);
            }
        }

        private NpcBehaviour Pick()
        {
            float range = Mathf.Clamp(Cfg.KarinLockOnRange.Value, 3f, 500f);
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 direction);

            // 1. What you are poking at, if it is a living networked monster.
            Combat.TargetHit poked = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, origin, direction, range, 0.6f);
            // A poked monster wins outright, inside the cone or not.
            if (poked.Npc != null && poked.Npc.netIdentity != null && !poked.Npc.IsKilled) return poked.Npc;

            // 2. Otherwise the monster inside the cone scored by distance and how square on it sits - a monster dead ahead beats one off to the side.
            float coneDot = Mathf.Cos(Mathf.Clamp(Cfg.KarinLockOnConeDegrees.Value, 1f, 180f) * Mathf.Deg2Rad);
            NpcBehaviour best = null;
            float bestScore = float.MaxValue;
            foreach (NpcBehaviour npc in Combat.FindEnemies(origin, range))
            {
                if (npc == null || npc.netIdentity == null) continue;   // not a networked monster
                Vector3 to = npc.CenterPosition - origin;
                float distance = to.magnitude;
                // Skips a monster at the origin, whose direction would divide by zero.
                if (distance < 0.01f) continue;
                // Facing is the cosine of the angle only while direction is unit length.
                float facing = Vector3.Dot(to / distance, direction);
                if (facing < coneDot) continue;
                // 10 units dead ahead scores 10; 8 units at 60 degrees (facing 0.5) scores 12, so
                // the one ahead wins.
                float score = distance * (2f - facing);
                if (score < bestScore)
                {
                    bestScore = score;
                    best = npc;
                }
            }

            return best;
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == LockOnEffect)
            {
                Pawn caster = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                // Only the caster's own client shows the mark.
                if (caster != null && caster.isLocalPlayer) Fx.KarinLockOn(caster, (uint)Mathf.RoundToInt(rotation.y));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
