/*
 * Makes the caster leap forward and slam down, splitting the work between the owning client and
 * the server. The server picks a flat direction and a leap strength, starts a BodySlamRunner and
 * sends both to clients. The client that controls the caster moves it with BodySlamMove, while
 * every client plays the leap effect. The runner watches the caster's position on the server and
 * detects the landing on ground that is not a body. It then deals area damage once and calls
 * SvImpact so clients show the impact; its invulnerability lock is taken in Begin and given back
 * in OnDestroy.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ------------------------------------------------------------------ Body Slam

    // Leaps up and forward, then slams down, hurting everything nearby and shaking the ground.
    public class Poke2BodySlamSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server starts the leap; clients learn of it from the BodySlamLeap Rpc.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 from, target;
                PokeAim.Get(casterPawn, out from, out target);
                // Direction comes from the flattened aim, then the caster's flattened forward,
                // then world forward, and is made unit length.
                Vector3 dir = DomainHelpers.Flat(target);
                if (dir.sqrMagnitude < 0.01f) dir = DomainHelpers.Flat(casterPawn.transform.forward);
                dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
                // leap is clamped to 0–12; even at 0 the runner still ends the move through its
                // later checks.
                float leap = Mathf.Clamp(Cfg.BodySlamLeap.Value, 0f, 12f);

                casterPawn.NotifyTeleported();
                // The runner is started before the Rpc, so the server is already watching when the
                // controlling client begins to move.
                BodySlamRunner.Begin(this, casterPawn, NetworkcasterIdentity);
                // The direction's x and z ride in rotation.x and rotation.y, and leap rides in
                // rotation.z.
                RpcPlayEffect((SpellEffectType)FxType.BodySlamLeap, casterPawn.transform.position,
                    new Quaternion(dir.x, dir.z, leap, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Body Slam failed: " + e); }
        }

        // Called by the runner exactly once, on the floor it landed on.
        public void SvImpact(Vector3 floor, float radius)
        {
            RpcPlayEffect((SpellEffectType)FxType.BodySlamImpact, floor, new Quaternion(radius, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((FxType)effectType)
            {
                case FxType.BodySlamLeap:
                {
                    // body is the caster's Pawn on this client, found through the caster identity.
                    Pawn body = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                    // Only the client that controls the caster moves it; the server only watches
                    // where it goes.
                    if (body != null && body.isLocalPlayer)
                        BodySlamMove.Begin(body, new Vector3(rotation.x, 0f, rotation.y), rotation.z);
                    if (body != null) Fx.BodySlamLeap(body.transform);
                    break;
                }
                case FxType.BodySlamImpact:
                    // rotation.x is the slam radius sent by SvImpact.
                    Fx.BodySlamImpact(position, rotation.x);
                    break;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }

    // Owns the fall on the server, which is where the landing is found and the damage dealt.
    internal class BodySlamRunner : MonoBehaviour
    {
        private Poke2BodySlamSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        /// <summary>
        /// t is the time since Begin; startY and maxY track the start height and the highest point
        /// reached, for telling the rise from the fall.
        /// </summary>
        private float t;
        private float startY;
        private float maxY;
        /// <summary>
        /// landedAt stays -1 until Slam runs, then holds t at the moment of the slam.
        /// </summary>
        private float landedAt = -1f;
        /// <summary>
        /// locked records that Begin took an invulnerability lock, so OnDestroy gives back only
        /// what was taken.
        /// </summary>
        private bool locked;
        /// <summary>
        /// MaxTime bounds the fall: past 1.8 s the slam happens wherever the caster is.
        /// </summary>
        private const float MaxTime = 1.8f;

        public static void Begin(Poke2BodySlamSpell spell, Pawn caster, NetworkIdentity casterId)
        {
            GameObject go = new GameObject("MOD_BodySlamRunner");
            BodySlamRunner r = go.AddComponent<BodySlamRunner>();
            r.spell = spell;
            r.caster = caster;
            r.casterId = casterId;
            r.startY = caster.transform.position.y;
            r.maxY = r.startY;
            if (caster.Hurtbox != null)
            {
                // Keep the caster from taking damage while in the air.
                caster.Hurtbox.SvIncreaseInvulnerableLocks();
                // InvulnerableTime is set to 2.4 s from now, which is MaxTime plus 0.6.
                caster.Hurtbox.InvulnerableTime = Time.time + MaxTime + 0.6f;
                r.locked = true;
            }
        }

        private void Update()
        {
            // A lost server, a missing caster or the caster's death ends the runner at once, and
            // OnDestroy still gives back the lock.
            if (!NetworkServer.active || caster == null || caster.IsDead) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            if (landedAt >= 0f)
            {
                // Hold the lock a moment after landing.
                if (t >= landedAt + 0.35f) Destroy(gameObject);
                return;
            }

            Vector3 p = caster.transform.position;
            maxY = Mathf.Max(maxY, p.y);
            Vector3 ground;
            bool found = GroundUnder(p, out ground);
            // The caster counts as grounded when ground is found within 0.55 m below.
            bool grounded = found && (p.y - ground.y) < 0.55f;
            // Past the top of the leap and coming back down onto ground.
            bool somethingKicked = (p.y - maxY) < -0.2f && (maxY - startY) > 0.35f;
            // A normal landing needs 0.25 s, a rise of over 0.35 m and a drop of over 0.2 m from
            // the peak; starting at y 10, peaking at 11.5 and now at 10.4 over ground at 10
            // passes. After 0.9 s, being grounded alone is enough, which covers a leap that never
            // rose.
            if ((t > 0.25f && somethingKicked && grounded) || (t > 0.9f && grounded))
            {
                Slam(ground);
                return;
            }
            // At MaxTime the slam falls on the ground found, or on the caster's own position if
            // there is none.
            if (t >= MaxTime) Slam(found ? ground : p);
        }

        // Down to the first thing under the caster that counts as ground:
        // never a player, an NPC, a ragdoll, or the caster itself.
        private bool GroundUnder(Vector3 p, out Vector3 ground)
        {
            ground = p;
            // The ray starts 0.3 m above the caster and reaches 6 m down through all layers,
            // skipping triggers.
            RaycastHit[] hits = Physics.RaycastAll(p + Vector3.up * 0.3f, Vector3.down, 6f, ~0,
                QueryTriggerInteraction.Ignore);
            // RaycastAll returns hits in no set order, so they are sorted nearest first.
            Array.Sort(hits, delegate (RaycastHit a, RaycastHit b) { return a.distance.CompareTo(b.distance); });
            foreach (RaycastHit h in hits)
            {
                Collider col = h.collider;
                if (col == null) continue;
                if (col.transform.IsChildOf(caster.transform)) continue;
                if (Combat.IsPlayerRagdoll(col)) continue;
                if (col.GetComponentInParent<Pawn>() != null) continue;
                if (col.GetComponentInParent<NpcBehaviour>() != null) continue;
                ground = h.point;
                return true;
            }
            return false;
        }

        private void Slam(Vector3 floor)
        {
            // landedAt is set before the damage, so Update stops checking and the runner ends 0.35
            // s later even if the damage throws.
            landedAt = t;
            try
            {
                float radius = Mathf.Clamp(Cfg.BodySlamRadius.Value, 1f, 15f);
                // The radius is clamped to 1–15 m, and the caster's identity goes with the damage.
                int struck = Combat.SmashArea(casterId, floor, radius, Cfg.BodySlamEnemyDamage.Value,
                    Cfg.BodySlamPlayerDamage.Value, Cfg.BodySlamPropDamage.Value, 14f, 0.7f);
                if (spell != null) spell.SvImpact(floor, radius);
                Plugin.Log.LogInfo(string.Format("Body Slam landed, hitting {0} thing(s).", struck));
            }
            catch (Exception e) { Plugin.Log.LogError("Body Slam failed: " + e); }
        }

        private void OnDestroy()
        {
            if (!locked) return;
            // Errors while giving back the lock are swallowed so they don't escape OnDestroy.
            try
            {
                if (caster != null && caster.Hurtbox != null) caster.Hurtbox.SvDecreaseInvulnerableLocks();
            }
            catch (Exception) { }
        }
    }
}
