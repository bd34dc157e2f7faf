/*
 * Body Slam launches the caster along their flattened aim, then damages an area and broadcasts an
 * impact effect once a runner sees them land. OnSpellActivate does its work only on the server: it
 * picks the leap direction, starts BodySlamRunner and sends the leap effect. The leap handler
 * starts the movement on the caster's own client and plays leap visuals wherever the RPC arrives.
 * The runner holds an invulnerability lock from the start until it is destroyed, checks height and
 * ground each frame, calls Slam at most once, and releases the lock in OnDestroy.
 */
using System;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Leap up, then crash into the ground on landing.</summary>
    public class Poke2BodySlamSpell : Spell
    {
        private const int LeapCode = Fx.BodySlamCode;
        private const int ImpactCode = Fx.BodySlamImpactCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // spellData is filled from SpellDataStore, when none was assigned, before base.Awake
            // runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 origin, forward;
                PokeAim.Get(casterPawn, out origin, out forward);
                // A near-vertical aim has almost no flat part (length under 0.1), so the body's
                // facing is used instead, and world forward is the last fallback.
                Vector3 side = DomainHelpers.Flat(forward);
                if (side.sqrMagnitude < 0.01f) side = DomainHelpers.Flat(casterPawn.transform.forward);
                side = side.sqrMagnitude > 0.0001f ? side.normalized : Vector3.forward;
                float leap = Mathf.Clamp(Cfg.BodySlamLeap.Value, 0f, 12f);

                casterPawn.NotifyTeleported();
                BodySlamRunner.Begin(this, casterPawn, NetworkcasterIdentity);
                // The flat direction's x and z go in quaternion x and y and the leap strength in
                // z; the handler rebuilds the direction with y set to 0.
                RpcPlayEffect((SpellEffectType)LeapCode,
                    casterPawn.transform.position, new Quaternion(side.x, side.z, leap, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Body Slam failed: " + e); }
        }

        /// <summary>
        /// Called from BodySlamRunner.Slam to broadcast the impact, with the radius in x.
        /// </summary>
        public void SvImpact(Vector3 floor, float radius)
        {
            RpcPlayEffect((SpellEffectType)ImpactCode, floor,
                new Quaternion(radius, 0f, 0f, 0f));
        }

        /// <summary>
        /// Runs wherever the RPC is received; codes other than the two Body Slam ones fall through
        /// to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == LeapCode)
            {
                Pawn caster = NetworkcasterIdentity != null
                    ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Only the caster's own client starts BodySlamMove, and every receiver plays the
                // leap visuals.
                if (caster != null && caster.isLocalPlayer)
                    BodySlamMove.Begin(caster, new Vector3(rotation.x, 0f, rotation.y), rotation.z);
                if (caster != null) Fx.BodySlamLeap(caster.transform);
                return;
            }
            if (code == ImpactCode)
            {
                Fx.BodySlamImpact(position, rotation.x);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    /// <summary>
    /// Follows one leap on the server, lasting at most MaxTime before it forces the slam.
    /// </summary>
    internal class BodySlamRunner : MonoBehaviour
    {
        private const float MaxTime = 1.8f;

        private Poke2BodySlamSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private float t;
        private float startY;
        private float maxY;
        private bool locked;
        private float landedAt = -1f;

        public static void Begin(Poke2BodySlamSpell spell, Pawn caster, NetworkIdentity casterId)
        {
            BodySlamRunner r = new GameObject("MOD_BodySlamRunner").AddComponent<BodySlamRunner>();
            r.spell = spell;
            r.caster = caster;
            r.casterId = casterId;
            r.startY = caster.transform.position.y;
            r.maxY = r.startY;
            // locked records that the lock was taken so OnDestroy releases it exactly once;
            // InvulnerableTime runs for MaxTime plus 0.6, which is 2.4 seconds.
            if (caster.Hurtbox != null)
            {
                caster.Hurtbox.SvIncreaseInvulnerableLocks();
                caster.Hurtbox.InvulnerableTime = Time.time + MaxTime + 0.6f;
                r.locked = true;
            }
        }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            t += Time.deltaTime;
            if (landedAt >= 0f)
            {
                // After landing, the runner waits 0.35 seconds, still holding the lock, then
                // destroys itself.
                if (t >= landedAt + 0.35f) UnityEngine.Object.Destroy(gameObject);
                return;
            }

            Vector3 here = caster.transform.position;
            maxY = Mathf.Max(maxY, here.y);
            Vector3 hit;
            bool grounded = GroundUnder(here, out hit);
            bool near = grounded && here.y - hit.y < 0.55f;
            bool peaked = maxY - startY > 0.35f;
            bool falling = here.y < maxY - 0.2f;

            // A normal landing needs a rise of more than 0.35, a drop of 0.2 below the peak and
            // ground within 0.55: starting at 0 and peaking at 2, being 0.4 above the floor at t
            // 0.7 slams. After 0.9 seconds being near the ground is enough, which covers a leap of
            // 0.
            if ((t > 0.25f && peaked && falling && near) || (t > 0.9f && near)) { Slam(hit); return; }
            // At 1.8 seconds the slam happens on the ground found or, with none, where the caster
            // is.
            if (t >= MaxTime) Slam(grounded ? hit : here);
        }

        /// <summary>First ground or solid scenery found, not the caster.</summary>
        private bool GroundUnder(Vector3 p, out Vector3 ground)
        {
            // With no hit, ground keeps p and the result is false.
            ground = p;
            // Test from above so a floor already under us still counts.
            RaycastHit[] hits = Physics.RaycastAll(p + Vector3.up * 0.3f, Vector3.down, 6f,
                ~0, QueryTriggerInteraction.Ignore);
            Array.Sort(hits, delegate(RaycastHit a, RaycastHit b) { return a.distance.CompareTo(b.distance); });
            foreach (RaycastHit h in hits)
            {
                Collider col = h.collider;
                if (col == null || col.transform.IsChildOf(caster.transform)
                    || Combat.IsPlayerRagdoll(col)
                    || col.GetComponentInParent<Pawn>() != null
                    || col.GetComponentInParent<NpcBehaviour>() != null) continue;
                ground = h.point;
                return true;
            }
            return false;
        }

        private void Slam(Vector3 floor)
        {
            // landedAt is set before the damage, so an exception in it cannot bring another Slam
            // on the next frame.
            landedAt = t;
            try
            {
                float radius = Mathf.Clamp(Cfg.BodySlamRadius.Value, 1f, 15f);
                int hit = Combat.SmashArea(casterId, floor, radius,
                    Cfg.BodySlamEnemyDamage.Value, Cfg.BodySlamPlayerDamage.Value,
                    Cfg.BodySlamPropDamage.Value, 14f, 0.7f);
                if (spell != null) spell.SvImpact(floor, radius);
                Plugin.Log.LogInfo("Body Slam landed, hitting " + hit + " thing(s).");
            }
            catch (Exception e) { Plugin.Log.LogError("Body Slam failed: " + e); }
        }

        private void OnDestroy()
        {
            // Releases only a lock that Begin actually took.
            if (!locked) return;
            try
            {
                if (caster != null && caster.Hurtbox != null) caster.Hurtbox.SvDecreaseInvulnerableLocks();
            }
            catch (Exception) { }
        }
    }
}
