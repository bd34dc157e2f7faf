using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Server-side healing helpers that set health directly, without the game's
    /// healing beam; clients see the change through the ordinary health sync.
    /// </summary>
    internal static class SakuraHeal
    {
        /// <summary>
        /// Heals a pawn by an amount, clamped to its maximum. Returns how much
        /// was actually restored.
        /// </summary>
        public static int Quiet(Pawn p, int amount)
        {
            // Does nothing and returns 0 off the server, for a missing or dead pawn, for a pawn
            // without a hurtbox, for a non-positive amount, or when health is already full.
            if (!NetworkServer.active || p == null || p.IsDead || p.Hurtbox == null
                || amount <= 0) return 0;

            PawnHurtbox hp = p.Hurtbox;
            int before = hp.Health;
            if (before >= hp.MaxHealth) return 0;

            hp.SvSetHealth(Mathf.Min(hp.MaxHealth, before + amount));
            // The result is measured after the set. At 90/100 health, healing 25 sets 100 and
            // returns 10.
            return hp.Health - before;
        }

        /// <summary>
        /// Whether a pawn has nothing to heal (or is missing).
        /// </summary>
        public static bool Full(Pawn p)
        {
            // A missing pawn or hurtbox counts as full, so callers treat it as nothing to heal.
            return p == null || p.Hurtbox == null || p.Hurtbox.Health >= p.Hurtbox.MaxHealth;
        }

        /// <summary>The heal flash on the healed pawn, on every client.</summary>
        public static void Flash(Pawn p)
        {
            // Only a visual, so any exception from the RPC is swallowed.
            try
            {
                if (p != null && p.Hurtbox != null && !p.IsDead) p.Hurtbox.RpcOnHeal();
            }
            catch (Exception) { }
        }

        public static Pawn PawnById(uint netId)
        {
            // The client table is checked first and the server table second, so lookup works on
            // clients, the host and the server. Returns null if the netId is not spawned or the
            // object has no Pawn.
            if (NetworkClient.spawned.TryGetValue(netId, out NetworkIdentity identity) && identity != null)
                return identity.GetComponent<Pawn>();

            if (NetworkServer.active
                && NetworkServer.spawned.TryGetValue(netId, out identity) && identity != null)
                return identity.GetComponent<Pawn>();

            return null;
        }
    }

    /// <summary>
    /// Ground Pound. Slams the floor a short way ahead of the caster and damages
    /// and pushes everything within a configured radius.
    /// </summary>
    public class SakuraGroundPoundSpell : Spell
    {
        private const int GroundPoundEffect = 8401;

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
                Transform ct = casterPawn.transform;
                // The caster's height scale, limited to 0.2–3, sizes every distance below.
                float scale = Mathf.Clamp(ct.lossyScale.y, 0.2f, 3f);

                PokeAim.Get(casterPawn, out _, out Vector3 aim);
                Vector3 flat = DomainHelpers.Flat(aim);

                // The impact sits a short way ahead of the caster, short of any
                // wall, dropped onto the floor below when that floor is near.
                float distance = Combat.FreeDistance(ct.position + Vector3.up * 0.9f * scale,
                    flat, 1.3f * scale, 0.2f, ct);
                // Stays 0.3 m short of the first obstacle and at most 1 × scale ahead. At scale 1,
                // a wall 0.8 m away gives 0.5 m, and open ground gives 1 m.
                Vector3 approach = ct.position + flat * Mathf.Clamp(distance - 0.3f, 0f, 1f * scale);
                Vector3 impact = Combat.FloorBelow(approach + Vector3.up, ct, 3f);
                // The floor hit is kept only if it lies within 0.6 m above or 2.5 m below the
                // approach point. Otherwise, for example past a ledge, the slam stays at the
                // approach point.
                if (impact.y > approach.y + 0.6f || impact.y < approach.y - 2.5f)
                    impact = approach;

                // Radius is 1 to 30 m, and the same value is sent to clients for the ground
                // effect.
                float radius = Mathf.Clamp(Cfg.GroundPoundRadius.Value, 1f, 30f);
                int hits = Combat.SmashArea(NetworkcasterIdentity, impact, radius,
                    Mathf.Max(0, Cfg.GroundPoundEnemyDamage.Value),
                    Mathf.Max(0, Cfg.GroundPoundPlayerDamage.Value),
                    Mathf.Max(0, Cfg.GroundPoundPropDamage.Value),
                    Mathf.Max(0f, Cfg.GroundPoundForce.Value), 0.5f);

                // rotation: ground radius, caster yaw, caster scale, unused.
                float yaw = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
                // Yaw is in degrees, measured from +Z toward +X: facing +X gives 90.
                RpcPlayEffect((SpellEffectType)GroundPoundEffect, impact,
                    new Quaternion(radius, yaw, scale, 0f));

                Plugin.Log.LogInfo($"Ground Pound hit {hits} thing(s).");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Ground Pound failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == GroundPoundEffect)
            {
                // rotation: ground radius, caster yaw, caster scale, unused.
                Transform caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                // Clients may not resolve the caster, and then pass null.
                Fx.SakuraGroundPound(position, rotation.x, rotation.y, rotation.z,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference),
                    caster);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
