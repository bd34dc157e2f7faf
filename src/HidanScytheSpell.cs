/*
 * Throws a blade around a flat horizontal loop in front of the caster and damages what it passes
 * through. HidanScythePath gives the loop's shape as a function of progress k from 0 to 1 and fits
 * its radius to the free space around the caster. On the server, HidanScytheSpell.OnSpellActivate
 * works out start, yaw, radius and duration, spawns a HidanScytheRunner that sweeps capsules along
 * the path each frame, and sends the same values to clients packed in a Quaternion. The runner
 * reports each creature it strikes back through SvHit, which sends a spark effect.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // "Scythe Throw": a blade swept in one full loop out in front of the caster and back,
    // sized to the room available, hitting whatever it passes through.

    // The path as a function of where we are in the throw (0..1), kept in one place so the
    // client can draw the exact same line the server hits along: a circle that starts at
    // the caster, reaches its far point ahead and comes back round.
    internal static class HidanScythePath
    {
        public static Vector3 Forward(float yaw) { return Quaternion.Euler(0f, yaw, 0f) * Vector3.forward; }
        public static Vector3 Right(float yaw) { return Quaternion.Euler(0f, yaw, 0f) * Vector3.right; }

        // k in 0..1; the loop lies flat in the horizontal plane, turned by yaw.
        public static Vector3 At(Vector3 start, float yaw, float radius, float sweep, float k)
        {
            // With sweep 1, yaw 0 and radius 2: k 0 gives the start itself; k 0.5 gives theta π, a
            // point 4 m straight ahead; k 0.25 eases to 0.31, about 2.7 m ahead and 1.9 m to the
            // right.
            float theta = Ease(k) * Mathf.PI * 2f;
            Vector3 f = Forward(yaw);
            return start + f * radius - f * (radius * Mathf.Cos(theta)) + Right(yaw) * (sweep * radius * Mathf.Sin(theta));
        }

        public static float Ease(float k)
        {
            // Ease keeps 0 at 0 and 1 at 1 because the sine term vanishes at both, runs a little
            // ahead in the first half and behind in the second, and its slope never drops below
            // about 0.62, so progress never goes backward.
            k = Mathf.Clamp01(k);
            return k + 0.06f * Mathf.Sin(k * Mathf.PI * 2f);
        }

        // Largest radius we honestly have room for without the circle pushing through a wall.
        public static float Fit(Vector3 start, float yaw, float want, Transform casterRoot)
        {
            Vector3 f = Forward(yaw);
            Vector3 r = Right(yaw);
            // Looks ahead for the full diameter plus a margin; half of what is free, less 0.4 m,
            // caps the radius, so 5 m of free space gives (5 − 0.4) / 2 = 2.3.
            float ahead = Combat.FreeDistance(start, f, want * 2f + 0.6f, 0.2f, casterRoot);
            float d = Mathf.Min(want, (ahead - 0.4f) * 0.5f);
            // Shrinking d moves the point where the sides are checked, so a second pass checks
            // again at the new point and can tighten d further.
            for (int pass = 0; pass < 2; pass++)
            {
                // The loop is widest at distance d ahead, where it reaches d to each side; the
                // sideways room there, less 0.35 m, caps d.
                Vector3 peak = start + f * Mathf.Max(0.6f, d);
                float sides = Mathf.Min(
                    Combat.FreeDistance(peak, r, d + 0.5f, 0.2f, casterRoot),
                    Combat.FreeDistance(peak, -r, d + 0.5f, 0.2f, casterRoot));
                d = Mathf.Min(d, sides - 0.35f);
            }
            // Never below 0.9 m even when walls leave less room, and never above the wanted radius
            // unless that is itself below 0.9.
            return Mathf.Clamp(d, 0.9f, Mathf.Max(0.9f, want));
        }
    }

    public class HidanScytheSpell : Spell
    {
        private const int ScytheEffect = 10501;
        private const int SparkEffect = 10502;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server builds the path and deals damage.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Transform root = casterPawn.transform;
                // the clamp keeps an oddly scaled caster from giving an absurd start point
                float scale = Mathf.Clamp(root.lossyScale.y, 0.3f, 3f);

                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                Vector3 flat = DomainHelpers.Flat(dir);
                // Yaw in degrees with 0 facing +z and 90 facing +x, the same convention
                // Quaternion.Euler uses in HidanScythePath.Forward.
                float yaw = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
                // The start is 1.1 m up and 0.35 m ahead, both scaled by the clamped caster scale.
                Vector3 start = root.position + Vector3.up * 1.1f * scale + flat * 0.35f * scale;
                // The wanted radius is the config held to 1..15 times the scale held to 0.6..2;
                // Fit may then shrink it to the room available.
                float radius = HidanScythePath.Fit(start, yaw,
                    Mathf.Clamp(Cfg.HidanScytheRadius.Value, 1f, 15f) * Mathf.Clamp(scale, 0.6f, 2f), root);
                float seconds = Mathf.Clamp(Cfg.HidanScytheSeconds.Value, 0.4f, 6f);

                var go = new GameObject("MOD_HidanScythe");
                // Sweep 1 makes the loop as wide as it is deep; the runner deals the damage from
                // here on and destroys itself when done.
                go.AddComponent<HidanScytheRunner>().Init(this, NetworkcasterIdentity, start, yaw, radius, seconds, 1f);

                // x..w carry yaw, radius, seconds and sweep, handed to Fx.HidanScythe in that
                // order.
                RpcPlayEffect((SpellEffectType)ScytheEffect, start, new Quaternion(yaw, radius, seconds, 1f));
                Plugin.Log.LogInfo(string.Format("Scythe Throw: a {0:0.#}m loop.", radius * 2f));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Scythe Throw failed: " + e);
            }
        }

        public void SvHit(Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)SparkEffect, at, Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == ScytheEffect)
            {
                // The caster identity may be null on a client, and a null caster is passed on as
                // is.
                Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                Fx.HidanScythe(caster, position, rotation.x, rotation.y, rotation.z, rotation.w,
                    spellData != null ? spellData.startEvent : default(FMODUnity.EventReference));
            }
            else if (kind == SparkEffect)
            {
                Fx.HidanSpark(position, 1f);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference), position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    internal class HidanScytheRunner : MonoBehaviour
    {
        private HidanScytheSpell spell;
        private NetworkIdentity caster;
        private Vector3 start;
        private float yaw, radius, seconds, sweep;
        private float t;
        private float lastK;
        /// <summary>
        /// Each struck object's key is stored, so nothing is hit twice in one throw even though
        /// consecutive capsules overlap.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> done = new HashSet<UnityEngine.Object>();
        private int hits;

        public void Init(HidanScytheSpell spell, NetworkIdentity caster, Vector3 start, float yaw,
                         float radius, float seconds, float sweep)
        {
            this.spell = spell;
            this.caster = caster;
            this.start = start;
            this.yaw = yaw;
            this.radius = radius;
            this.seconds = seconds;
            this.sweep = sweep;
        }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // Progress k runs from 0 to 1 over seconds, and the runner ends on the frame k reaches
            // 1.
            float k = Mathf.Clamp01(t / seconds);
            try
            {
                // Split a long frame into finer slices so the sweep doesn't skip past
                // small things between two positions.
                int slices = Mathf.Clamp(Mathf.CeilToInt((k - lastK) * 24f), 1, 8);
                // Slices follow the progress covered this frame at 24 per full throw: a frame
                // covering 0.1 of the throw gives ceil(2.4) = 3 slices, never fewer than 1 or more
                // than 8.
                for (int j = 1; j <= slices; j++)
                {
                    float ka = Mathf.Lerp(lastK, k, (float)(j - 1) / (float)slices);
                    float kb = Mathf.Lerp(lastK, k, (float)j / (float)slices);
                    Sweep(HidanScythePath.At(start, yaw, radius, sweep, ka), HidanScythePath.At(start, yaw, radius, sweep, kb));
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Scythe Throw failed: " + e);
                Destroy(gameObject);
                return;
            }
            // Advanced only after a frame that didn't throw, so the next frame's sweep starts
            // where this one ended.
            lastK = k;
            if (k >= 1f)
            {
                Plugin.Log.LogInfo(string.Format("Scythe Throw hit {0} thing(s).", hits));
                Destroy(gameObject);
            }
        }

        private void Sweep(Vector3 a, Vector3 b)
        {
            Transform casterRoot = caster != null ? caster.transform : null;
            // Lies radius ahead of start, the centre of the loop, so pushes point outward from the
            // middle, tilted slightly up.
            Vector3 tip0 = start + HidanScythePath.Forward(yaw) * radius;
            // Negative damage settings count as zero; they are read on every sweep, so config
            // changes apply mid-throw.
            int enemy = Mathf.Max(0, Cfg.HidanScytheEnemyDamage.Value);
            int ally = Mathf.Max(0, Cfg.HidanScythePlayerDamage.Value);
            int prop = Mathf.Max(0, Cfg.HidanScythePropDamage.Value);
            float force = Mathf.Max(0f, Cfg.HidanScytheForce.Value);
            foreach (var victim in Combat.GatherCapsule(caster, a, b, 1.1f, Combat.BreakValuables))
            {
                if (victim == null || victim.Key == null || done.Contains(victim.Key)) continue;
                // A victim behind a wall as seen from the start isn't marked done, so a later
                // slice can still hit it.
                if (Combat.BlockedByWall(start, victim.Point, casterRoot, victim.Root)) continue;
                done.Add(victim.Key);
                Vector3 push = (DomainHelpers.Flat(victim.Point - tip0) + Vector3.up * 0.3f).normalized;
                if (Combat.Strike(victim, caster, push, enemy, ally, prop, force))
                {
                    hits++;
                    // Only NPC or player hits send a spark; other struck things count in hits
                    // without one.
                    if (spell != null && (victim.Npc != null || victim.Player != null)) spell.SvHit(victim.Point);
                }
            }
        }
    }
}
