using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Healing Bite: spend some of your own health to heal another hurt player. The cost must leave you with at least 1 health. If the bite cannot happen, the charge comes back; a successful cast is not refunded.</summary>
    public class KarinBiteSpell : Spell
    {
        private const SpellEffectType BiteEffect = (SpellEffectType)Fx.KarinBiteCode;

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
                string refusal = Bite();
                if (refusal == null) return;   // the bite worked - a successful cast is not refunded

                SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Healing Bite: " + refusal + ", charge returned.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Healing Bite failed: " + e);
            }
        }

        /// <summary>Null when the bite happens; why not otherwise (the caster keeps their charge). The health is moved server side, then one effect carries who healed whom and how much.</summary>
        private string Bite()
        {
            if (casterPawn.IsDead || casterPawn.Hurtbox == null) return "you're down";
            Pawn target = PickPlayer();
            if (target == null) return "no hurt player to heal";

            int cost = Mathf.Clamp(Cfg.KarinBiteCost.Value, 0, 100000);
            PawnHurtbox own = casterPawn.Hurtbox;
            int ownHp = own.Health;
            // The caster must keep at least 1 health: with 30 health, a cost of 30 is refused and
            // 29 leaves 1.
            if (ownHp - cost < 1) return $"not enough health of your own ({ownHp}, it costs {cost})";

            // The cost is taken before the heal; if anything below throws, the catch only logs, so
            // the health stays spent and no charge returns.
            if (cost > 0) own.SvSetHealth(ownHp - cost);
            // The heal asks for at least 1; the amount shown and logged is what Quiet returns.
            int healed = SakuraHeal.Quiet(target, Mathf.Clamp(Cfg.KarinBiteHeal.Value, 1, 100000));
            SakuraHeal.Flash(target);

            // x and y carry the two netIds, z the amount healed and w the cost; the handler reads
            // only x and y.
            RpcPlayEffect(BiteEffect, target.transform.position, new Quaternion(casterPawn.netId, target.netId, healed, cost));
            Plugin.Log.LogInfo($"Healing Bite: healed {target.PlayerName} by {healed}, costing you {cost} (health {ownHp} -> {own.Health}).");
            return null;
        }

        /// <summary>Who the bite goes to: the player you are aiming at (not an AI follower, not at full health), else the closest living, not-full player within the near radius.</summary>
        private Pawn PickPlayer()
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 direction);
            float reach = Mathf.Clamp(Cfg.KarinBiteRange.Value, 1f, 50f);
            Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, direction, reach, 0.4f);
            if (hit.Player != null)
            {
                Pawn player = hit.Player.GetComponentInParent<Pawn>();
                if (player != null && player != casterPawn && !player.IsDead && player.Hurtbox != null && player.GetComponent<PawnAIFollower>() == null && !SakuraHeal.Full(player)) return player;
            }

            float near = Mathf.Clamp(Cfg.KarinBiteNearRadius.Value, 0f, 20f);
            Pawn best = null;
            // Starting at near squared means only players inside the radius count; with a radius
            // of 0, only someone at the exact same spot does.
            float bestSq = near * near;   // nobody within the near radius is nobody to heal
            Vector3 me = casterPawn.transform.position;
            foreach (Pawn player in ShadowHelpers.Players())
            {
                // AI followers are not excluded here, only in the aimed pick.
                if (player == null || player == casterPawn || player.IsDead || player.Hurtbox == null || SakuraHeal.Full(player)) continue;
                float sq = (player.transform.position - me).sqrMagnitude;
                // On an equal distance the later player in the list wins.
                if (sq > bestSq) continue;
                bestSq = sq;
                best = player;
            }
            return best;
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == BiteEffect)
            {
                Pawn caster = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                Pawn target = Who.Named(rotation.y, null);
                Fx.KarinBite(caster, target, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
