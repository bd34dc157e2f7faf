/*
 * Implements an instant-cast spell whose outcome is decided on the server and mirrored to every
 * client through RpcPlayEffect. On activation the server clamps the configured duration, starts a
 * ChidoriRunner and sends a Chidori effect that carries the duration, which clients turn into an
 * aura. Each frame the runner checks a sphere around the caster. The first eligible NPC or
 * breakable prop it finds is damaged, a discharge effect is sent, and the runner ends. If time
 * runs out first, a stop effect is sent instead. Both the runner and the aura keep one instance
 * per spell, so a repeat activation only resets the timer.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // The one that touches things. The server decides what breaks and spends the spell; clients only paint.
    public class NarutoChidoriSpell : YAPYAP.Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // The base reads spellData, so it has to be filled in before, not after.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients stop after the base call, because they only react to the effect RPCs.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // The duration rides to the clients in the rotation's x.
                var length = Mathf.Clamp(Cfg.ChidoriDuration.Value, 1f, 60f);
                // For example, a configured 90 becomes 60 and a configured 0.5 becomes 1.
                ChidoriRunner.Begin(this, casterPawn, NetworkcasterIdentity, length);
                // The quaternion is used here only to carry the value, and the handler reads
                // rotation.x back as the duration.
                RpcPlayEffect((YAPYAP.SpellEffectType)SpellEffect.Chidori, casterPawn.transform.position, new Quaternion(length, 0f, 0f, 0f));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Chidori failed: " + e); }
        }

        // Host-side, called by the runner.
        public void SvDischarge(Vector3 at) => RpcPlayEffect((YAPYAP.SpellEffectType)SpellEffect.ChidoriDischarge, at, Quaternion.identity);
        /// <summary>
        /// A fizzle has no hit point, so the spell's own position is sent.
        /// </summary>
        public void SvFizzle() => RpcPlayEffect((YAPYAP.SpellEffectType)SpellEffect.ChidoriStop, transform.position, Quaternion.identity);

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((SpellEffect)effectType)
            {
                case SpellEffect.Chidori:
                    Fx.ChidoriAura(this, NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null, rotation.x);
                    break;

                case SpellEffect.ChidoriDischarge:
                    Fx.ChidoriDischarge(this, NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null,
                        position, spellData != null ? spellData.impactEvent : new FMODUnity.EventReference());
                    break;

                case SpellEffect.ChidoriStop:
                    Fx.ChidoriStop(this);
                    break;

                default:
                    // Any other effect type goes to the base handler unchanged.
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }

    // Runs for as long as the spell holds, then either hits one thing and is spent, or fades.
    internal class ChidoriRunner : MonoBehaviour
    {
        static readonly Dictionary<NarutoChidoriSpell, ChidoriRunner> Active = new Dictionary<NarutoChidoriSpell, ChidoriRunner>();
        /// <summary>
        /// This buffer is shared by all runners and holds 256 entries, so colliders beyond the
        /// 256th in one query are not seen.
        /// </summary>
        static readonly Collider[] Buffer = new Collider[256];

        NarutoChidoriSpell spell;
        YAPYAP.Pawn caster;
        NetworkIdentity casterId;
        float endsAt;

        public static void Begin(NarutoChidoriSpell spell, YAPYAP.Pawn caster, NetworkIdentity casterId, float duration)
        {
            if (Active.TryGetValue(spell, out var existing) && existing != null)
            {
                // As with the aura, the timer is reset rather than extended.
                existing.endsAt = Time.time + duration;
                return;
            }
            var runner = new GameObject("MOD_ChidoriRunner").AddComponent<ChidoriRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.casterId = casterId;
            runner.endsAt = Time.time + duration;
            Active[spell] = runner;
        }

        void Update()
        {
            // Losing server status or the caster ends the runner quietly, with no fizzle or
            // discharge effect sent.
            if (!NetworkServer.active || spell == null || caster == null || caster.IsDead) { Destroy(gameObject); return; }

            if (Time.time > endsAt)
            {
                // Never touched anything, so there is nothing to discharge.
                spell.SvFizzle();
                Plugin.Log.LogInfo("Chidori faded without touching anything.");
                Destroy(gameObject);
                return;
            }

            try
            {
                var center = caster.transform.position + Vector3.up;
                // The radius has a floor of 0.3, ~0 queries every layer, and triggers are ignored.
                int n = Physics.OverlapSphereNonAlloc(center, Mathf.Max(0.3f, Cfg.ChidoriTouchRadius.Value),
                    Buffer, ~0, QueryTriggerInteraction.Ignore);

                var own = caster.transform;
                for (int i = 0; i < n; i++)
                {
                    var col = Buffer[i];
                    // Colliders under the caster, and under any Pawn, are never treated as
                    // targets.
                    if (col == null || col.transform.IsChildOf(own)) continue;
                    if (col.GetComponentInParent<YAPYAP.Pawn>() != null) continue;

                    var npc = col.GetComponentInParent<YAPYAP.NpcBehaviour>();
                    if (npc != null)
                    {
                        // Dead or friendly NPCs are skipped, and the scan goes on to the next
                        // collider.
                        if (npc.IsKilled || Combat.IsFriendlyNpc(npc)) continue;
                        var away = DomainHelpers.Flat(npc.CenterPosition - caster.transform.position);
                        // The push points horizontally away from the caster, tipped up by 0.3
                        // before normalising.
                        Combat.HitNpc(npc, Cfg.ChidoriEnemyDamage.Value, (away + Vector3.up * 0.3f).normalized, 10f, casterId);
                        // Returning on the first hit means one touch spends the spell, and which
                        // target wins depends on the buffer order.
                        Discharge(npc.CenterPosition, "a monster"); return;
                    }

                    var prop = col.GetComponentInParent<YAPYAP.NetworkPhysicsPropDestroy>();
                    // Only a prop that can be destroyed counts: it must not be invincible or
                    // already destroyed, and it must have health or break on a damage hit.
                    if (prop == null || prop.invincible || prop.isDestroyed || !(prop.hasHealth || prop.destroyOnDamageHit)) continue;
                    // Props in an inventory, and props carrying a ValuableObject, are left alone.
                    if (prop.IsInInventory() || prop.GetComponent<YAPYAP.ValuableObject>() != null) continue;

                    Combat.DamageProp(prop, Cfg.ChidoriPropDamage.Value,
                        DomainHelpers.Flat(prop.transform.position - caster.transform.position) * 6f, casterId);
                    // The discharge effect is placed at the centre of the collider's bounds.
                    Discharge(col.bounds.center, "an object"); return;
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Chidori failed: " + e);
                // On an exception the runner ends without sending any effect.
                Destroy(gameObject);
            }
        }

        void Discharge(Vector3 at, string what)
        {
            spell.SvDischarge(at);
            Plugin.Log.LogInfo("Chidori hit " + what + ".");
            Destroy(gameObject);
        }

        /// <summary>
        /// Removing the entry only when it is this instance keeps a newer runner for the same spell
        /// registered.
        /// </summary>
        void OnDestroy() { if (spell != null && Active.TryGetValue(spell, out var r) && r == this) Active.Remove(spell); }
    }
}
