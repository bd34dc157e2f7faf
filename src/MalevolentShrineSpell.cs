/*
 * Opens a slashing domain at the caster's position. On the server, activation clamps the duration
 * and radius and calls HoldInPlace on the caster for the same duration. It then spawns a runner
 * and broadcasts the dome once. The runner deals area slashes on a fixed beat at points picked
 * around the fixed centre, and sends each one to clients through SvSlash. It stops as soon as time
 * runs out or the caster dies or goes missing. Clients draw each slash facing their own camera.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Malevolent Shrine: a dome in which slashes cut at everything inside it, for as long as it
    /// is alive, on a fixed beat. Slashes are drawn as cuts facing the camera.
    /// </summary>
    public class JJKShrineSpell : Spell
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
                // Duration is held to 1–60 seconds and the radius to at least 2.
                float seconds = Mathf.Clamp(Cfg.ShrineDuration.Value, 1f, 60f);
                float radius = Mathf.Max(2f, Cfg.ShrineRadius.Value);
                // The centre is captured once, and every slash is picked around this point.
                Vector3 center = casterPawn.transform.position;

                GameParts.HoldInPlace(casterPawn, seconds);

                GameObject runnerObject = new GameObject("MOD_ShrineRunner");
                runnerObject.AddComponent<ShrineRunner>().Init(this, casterPawn, NetworkcasterIdentity, center, radius, seconds);

                // The dome goes out once; every slash after comes from the server runner.
                RpcPlayEffect(Fx.ShrineDome, center, new Quaternion(radius, seconds, 0f, 0f));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Malevolent Shrine failed: " + e);
            }
        }

        /// <summary>Server: one slash somewhere inside the shrine (the effect itself is the rpc).</summary>
        public void SvSlash(Vector3 point, Vector3 dir)
        {
            // dir comes from DomainHelpers.Flat, which never returns a zero vector, so
            // LookRotation always gets a usable direction.
            RpcPlayEffect(Fx.ShrineSlash, point, Quaternion.LookRotation(dir));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == Fx.ShrineDome)
            {
                Fx.DomainDome(DomainStyle.MalevolentShrine, position, null, rotation.x, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.customEvent : default, position);
                return;
            }
            if (effectType == Fx.ShrineSlash)
            {
                Camera cam = Camera.main;
                // With a main camera, the cut lies along the line from camera to point, so it
                // faces the viewer. Without one, the client falls back to the direction the server
                // packed into the rotation.
                Vector3 dir = cam != null ? position - cam.transform.position : rotation * Vector3.forward;
                // Each cut gets a random size factor between 0.9 and 1.4.
                Fx.Slash(position, dir, Fx.SliceCore, Fx.SliceEdge, UnityEngine.Random.Range(0.9f, 1.4f), 2, 4);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
                return;
            }
            // Effect types not handled above fall through to the base spell's handler.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Drives one Malevolent Shrine: slashes on a fixed beat until the domain collapses
    /// (time runs out, or the caster goes down).
    /// </summary>
    internal class ShrineRunner : MonoBehaviour
    {
        private JJKShrineSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private Vector3 center;
        private float radius;
        private float endsAt;
        private float nextSlash;
        private int slashes;
        private int hits;

        public void Init(JJKShrineSpell spell, Pawn caster, NetworkIdentity casterId, Vector3 center, float radius, float duration)
        {
            this.spell = spell;
            this.caster = caster;
            this.casterId = casterId;
            this.center = center;
            this.radius = radius;
            this.endsAt = Time.time + duration;
            this.nextSlash = Time.time + 0.3f;     // let the dome open first
        }

        private void Update()
        {
            // Any of these ends the domain at once. Slashes are applied the moment they are
            // picked, so nothing is left waiting.
            if (!NetworkServer.active || spell == null || caster == null || caster.IsDead || Time.time > endsAt)
            {
                Plugin.Log.LogInfo("Malevolent Shrine ended: " + slashes + " slashes, " + hits + " hit(s).");
                Destroy(gameObject);
                return;
            }

            // Rate is clamped to 0.5–30 per second, so 10 per second gives a 0.1 s interval.
            float interval = 1f / Mathf.Clamp(Cfg.ShrineSlashesPerSecond.Value, 0.5f, 30f);
            int guard = 0;
            // Catches up on missed beats, at most 8 per frame. Beats past the cap stay owed to
            // later frames.
            while (Time.time >= nextSlash && guard++ < 8)
            {
                nextSlash += interval;
                try
                {
                    // With onGround false, the point is a monster's centre or a random spot
                    // 0.4–2.4 m above the flat disc.
                    Vector3 point = DomainHelpers.PickPoint(center, radius,
                        Mathf.Clamp01(Cfg.ShrineAimAtMonsters.Value), false);
                    // The slash runs horizontally outward from the centre. A point straight above
                    // the centre gets Vector3.forward.
                    Vector3 dir = DomainHelpers.Flat(point - center);
                    // The slash radius is floored at 0.3.
                    hits += Combat.SlashArea(casterId, point, dir, Mathf.Max(0.3f, Cfg.ShrineSlashRadius.Value),
                        Cfg.ShrineEnemyDamage.Value, Cfg.ShrinePlayerDamage.Value, Cfg.ShrinePropDamage.Value,
                        4f);
                    spell.SvSlash(point, dir);
                    slashes++;
                }
                catch (Exception e)
                {
                    // One failed slash ends the whole domain.
                    Plugin.Log.LogError("Malevolent Shrine slash failed: " + e);
                    Destroy(gameObject);
                    return;
                }
            }
        }
    }
}
