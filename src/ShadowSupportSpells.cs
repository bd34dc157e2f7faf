using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ------------------------------------------------------------------ //
    //  SUPPORT techniques: healing and bringing the fallen back.          //
    // ------------------------------------------------------------------ //

    /// <summary>
    /// True Inverse Technique: Heal Pulse. A tight burst around the
    /// caster healing every living player standing close.
    /// </summary>
    public class ShadowHealPulseSpell : Spell
    {
        /// <summary>
        /// Effect codes are numbers the RPC override intercepts before falling back to the base
        /// handler; each one must stay distinct across every spell listed here.
        /// </summary>
        private const int HealPulseEffect = Fx.HealPulseCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Healing is applied only on the server; clients see just the effect RPC. A missing
            // caster ends the cast with no effect.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // The radius is kept between 1 and 100 m and the heal is at least 1, whatever the
                // config holds.
                float radius = Mathf.Clamp(Cfg.HealPulseRadius.Value, 1f, 100f);
                int heal = Mathf.Max(1, Cfg.HealPulseAmount.Value);
                Vector3 at = casterPawn.transform.position;
                int healed = 0;
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    if (p.IsDead || p.Hurtbox == null) continue;
                    // Squared distances avoid a square root. With a radius of 5, anyone farther
                    // than 25 in squared distance is skipped.
                    if ((p.transform.position - at).sqrMagnitude > radius * radius) continue;
                    // Players already at full health get no heal call, but they still count toward
                    // the logged total.
                    if (p.Hurtbox.Health < p.Hurtbox.MaxHealth)
                        p.Hurtbox.SvApplyHeal(heal);
                    healed++;
                }
                // The Quaternion only carries data to clients: x holds the radius, and the other
                // components are unused.
                RpcPlayEffect((SpellEffectType)HealPulseEffect, at,
                    new Quaternion(radius, 0f, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Heal Pulse reached {0} player(s).", healed));
            }
            catch (Exception e) { Plugin.Log.LogError("Heal Pulse failed: " + e); }
        }

        // The pulse's particles, on every screen.
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Only this spell's code is handled here; any other code goes on to the base effect
            // handling.
            if ((int)effectType == HealPulseEffect)
            {
                Fx.HealPulse(position, rotation.x);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// True Inverse Technique: Revive. Brings a fallen player back on
    /// their feet after a short ritual.
    /// The spell looks where the caster looks, reaching at least as far
    /// as the game's own revive range and stopping at the first wall;
    /// the assist sweep widens the hit test. With no fallen player in
    /// view it falls back to the nearest one close by.
    /// </summary>
    public class ShadowReviveSpell : Spell
    {
        private const int ReviveRitualEffect = Fx.ReviveRitualCode;
        private const int RevivedEffect = Fx.RevivedCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // The search and the revive run only on the server, which owns the ritual timer.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Pawn target = FindFallen();
                if (target == null)
                {
                    // Nobody to revive: give the charge back.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Revive: no fallen player under the crosshair or nearby, charge returned.");
                    return;
                }
                // The ritual lasts 0 to 10 seconds. At 0, the runner revives on its first Update.
                float ritual = Mathf.Clamp(Cfg.ReviveRitualSeconds.Value, 0f, 10f);
                ReviveRunner.Begin(this, target, ritual);
                // The ritual's particles, on every screen.
                RpcPlayEffect((SpellEffectType)ReviveRitualEffect,
                    ShadowHelpers.BodyOf(target),
                    new Quaternion(target.netId, ritual, 0f, 0f));
                Plugin.Log.LogInfo("Revive: bringing " + target.PlayerName + " back.");
            }
            catch (Exception e) { Plugin.Log.LogError("Revive failed: " + e); }
        }

        private Pawn FindFallen()
        {
            Vector3 origin, dir;
            PokeAim.Get(casterPawn, out origin, out dir);
            // The reach never drops below the game's own revive reach, even if the config sets a
            // shorter range.
            float reach = Mathf.Max(GameParts.ReviveReach, Cfg.ReviveRange.Value);
            // The sweep length stops at the first wall, so fallen players behind cover are not
            // picked from the aim.
            float wall = Combat.FreeDistance(origin, dir, reach, 0.05f, casterPawn.transform);

            // Forgiving: the assist window rather than the crosshair
            // alone, nearest fallen player along the aim.
            RaycastHit[] hits = Physics.SphereCastAll(origin, Mathf.Max(0.5f, GameParts.ReviveAssist),
                dir, wall, GameParts.ReviveLayers, QueryTriggerInteraction.Collide);
            Pawn best = null; float bestD = float.MaxValue;
            foreach (RaycastHit hit in hits)
            {
                Pawn p = hit.collider != null ? hit.collider.GetComponentInParent<Pawn>() : null;
                // Living players and the caster are skipped; only fallen pawns other than the
                // caster count.
                if (p == null || !p.IsDead || p == casterPawn) continue;
                // Never AI characters (decoys carry PawnAIFollower).
                if (p.GetComponent<PawnAIFollower>() != null) continue;
                // Of several fallen players along the aim, the one hit nearest the origin wins.
                if (hit.distance < bestD) { bestD = hit.distance; best = p; }
            }
            if (best != null) return best;

            // Nothing under the crosshair: take what is already close at
            // hand, rather than losing the charge.
            float assist = Mathf.Max(1f, Cfg.ReviveNearbyRadius.Value);
            // The search starts at the squared radius, so only players inside it can become best.
            // With a radius of 4, d must be under 16.
            bestD = assist * assist;
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (!p.IsDead || p == casterPawn) continue;
                float d = (ShadowHelpers.BodyOf(p) - casterPawn.transform.position).sqrMagnitude;
                if (d < bestD) { bestD = d; best = p; }
            }
            return best;
        }

        /// <summary>Server: the ritual ran its course and the target rose.</summary>
        public void SvRevived(Pawn target)
        {
            RpcPlayEffect((SpellEffectType)RevivedEffect, target.transform.position,
                new Quaternion(target.netId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == ReviveRitualEffect)
            {
                // netId came across as a float; it is rounded back before the cast to uint.
                Fx.ReviveRitual((uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
                return;
            }
            if (code == RevivedEffect)
            {
                Fx.Revived((uint)Mathf.RoundToInt(rotation.x), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// The revive ritual: a beat after the cast, the target comes back.
    /// Checked on Update; if the target left in the meantime the revive
    /// simply does not happen.
    /// </summary>
    internal class ReviveRunner : MonoBehaviour
    {
        private ShadowReviveSpell spell;
        private Pawn target;
        private float at;

        public static void Begin(ShadowReviveSpell spell, Pawn target, float ritual)
        {
            // Each revive gets its own runner GameObject, which destroys itself after one attempt.
            ReviveRunner r = new GameObject("MOD_ReviveRunner").AddComponent<ReviveRunner>();
            r.spell = spell;
            r.target = target;
            r.at = Time.time + ritual;
        }

        private void Update()
        {
            // Losing server authority or the target ends the ritual without a revive.
            if (!NetworkServer.active || target == null) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            try
            {
                // The game's own revive, then the configured health.
                if (target.IsDead && target.Hurtbox != null)
                {
                    target.Hurtbox.SvDoRevive();
                    int hp = Cfg.ReviveHealth.Value;
                    // The config health applies only when it lies between 0 and MaxHealth;
                    // otherwise the game's revive health stays.
                    if (hp > 0 && hp < target.Hurtbox.MaxHealth)
                        target.Hurtbox.SvSetHealth(hp);
                    if (spell != null) spell.SvRevived(target);
                    Plugin.Log.LogInfo(string.Format("Revive: {0} is back with {1} health.",
                        target.PlayerName, target.Hurtbox.Health));
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Revive failed: " + e); }
            // The runner is destroyed after a single attempt, whether it succeeded or threw.
            Destroy(gameObject);
        }
    }
}
