/*
 * Places and fires a water jet. On the server, OnSpellActivate aims at a monster near the
 * crosshair and places the jet's mouth beside the caster with DragonMouth. It cuts the jet at the
 * first wall, spawns a TobiramaJetRunner to deal damage, and sends one RPC carrying the mouth, the
 * end and a packed width-and-duration code. The runner counts time in Update, fires three pulses
 * after its start delay, and then destroys itself. The client handler unpacks the RPC for
 * Fx.TobiramaDragon.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class TobiramaWater
    {
        // Mouth: a body-scaled point above the ground beside the caster,
        // stepped out to whichever side is clearer.
        public const float DragonRise = 0.75f;
        public const float HeadScale = 1.25f;
        public const float MouthAhead = 0.68f;
        /// <summary>
        /// Probes up to 1.8 times the scale left and right from chest height and takes the clearer
        /// side, or the right side on a tie. It then steps out and forward, drops to the ground and
        /// rises under the headroom. At scale 1 in open space: stepOut = clamp(1.8 - 0.45, 0.3,
        /// 1.5) = 1.35, clear = clamp(0.9 - 0.35, 0, 0.5) = 0.5, and with 4 m free overhead rise =
        /// clamp(4 - 0.6, 1.2, 2.6) = 2.6.
        /// </summary>
        public static Vector3 DragonMouth(Pawn caster, Vector3 target)
        {
            Transform root = caster.transform;
            float s = Mathf.Clamp(root.lossyScale.y, 0.4f, 2.5f);
            Vector3 at = root.position, fwd = DomainHelpers.Flat(target - at);
            Vector3 right = Vector3.Cross(Vector3.up, fwd).normalized;
            Vector3 a = at + Vector3.up * 1.1f * s; float maxS = 1.8f * s;
            float dr = Combat.FreeDistance(a, right, maxS, 0.35f, root);
            float dl = Combat.FreeDistance(a, -right, maxS, 0.35f, root);
            Vector3 side = dr >= dl ? right : -right;
            float stepOut = Mathf.Clamp(Mathf.Max(dr, dl) - 0.45f * s, 0.3f * s, 1.5f * s);
            // Step forward along the aim only as far as the way is clear.
            float clear = Mathf.Clamp(Combat.FreeDistance(a + side * stepOut, fwd, 0.9f * s, 0.35f, root) - 0.35f * s, 0f, 0.5f * s);
            Vector3 root_ = Combat.GroundBelow(at + side * stepOut + fwd * clear + Vector3.up * 0.5f, root, 3f);
            float rise = Mathf.Clamp(Combat.HeadroomAbove(root_ + Vector3.up * 0.2f, root, 4f) - 0.6f * s, 1.2f, 2.6f * s);
            return root_ + Vector3.up * rise;
        }

        // the wave front: the radius the flood has reached after t of
        // `seconds` (ease-out: it rises, then lingers at the rim)
        public static float WaveFront(float t, float radius, float seconds)
        {
            // Example: radius 10, seconds 2 and t 1 give f 0.5 and a front of 10 * (1 - 0.25) =
            // 7.5. The 0.05 floor avoids dividing by zero, and the clamp holds the front at radius
            // once time runs out.
            float f = Mathf.Clamp01(t / Mathf.Max(0.05f, seconds));
            return radius * (1f - (1f - f) * (1f - f));
        }
    }

    /// <summary>
    /// Water Dragon Bullet: a jet of water from a mouth beside the
    /// caster toward the crosshair, stopping at the first wall and
    /// hurting what it crosses over a few pulses.
    /// </summary>
    public class TobiramaWaterDragonSpell : Spell
    {
        private const int TobiramaDragonEffect = 9901;

        public override bool IsInstantCast { get { return true; } }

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
                Transform root = casterPawn.transform;
                Vector3 origin, dir; PokeAim.Get(casterPawn, out origin, out dir);
                float reach = Mathf.Clamp(Cfg.TobiramaDragonRange.Value, 5f, 80f);
                // Snap onto a monster within reach of the crosshair.
                Combat.TargetHit pin = Combat.CastForMonster(base.NetworkcasterIdentity, base.netIdentity, origin, dir, reach, 0.6f);
                Vector3 hitPoint = pin.Point;
                Vector3 mouth = TobiramaWater.DragonMouth(casterPawn, hitPoint);
                Vector3 jetDir = hitPoint - mouth;
                // A target under 1 m from the mouth would give an unreliable direction, so the jet
                // is sent 3 m ahead along the flattened aim instead.
                if (jetDir.magnitude < 1f) { hitPoint = mouth + DomainHelpers.Flat(dir) * 3f; jetDir = hitPoint - mouth; }
                float jetLength = jetDir.magnitude; jetDir = jetDir / jetLength;
                // the jet stops at its first wall
                float wall = Mathf.Clamp(Combat.FreeDistance(mouth, jetDir, reach, 0.2f, root), 0.5f, reach);
                Vector3 end = mouth + jetDir * wall;
                float jet = Mathf.Clamp(Cfg.TobiramaDragonJetSeconds.Value, 0.3f, 4f);
                float width = Mathf.Clamp(Cfg.TobiramaDragonWidth.Value, 0.4f, 6f);
                GameObject obj = new GameObject("MOD_TobiramaJet");
                TobiramaJetRunner runner = obj.AddComponent<TobiramaJetRunner>();
                // The runner gets 0.75 as its start delay, the same number the clients receive as
                // DragonRise.
                runner.Init(base.NetworkcasterIdentity, mouth, end, 0.75f, jet, width);
                // Effect code: 1000 * round(width*10) + round(jet*100).
                float code = Mathf.Round(width * 10f) * 1000f + Mathf.Round(jet * 100f);
                RpcPlayEffect((SpellEffectType)TobiramaDragonEffect, end, new Quaternion(mouth.x, mouth.y, mouth.z, code));
                Plugin.Log.LogInfo(string.Format("Water Dragon Bullet: a {0:0.#}m jet{1}.",
                    wall, pin.Npc != null ? " at " + pin.Npc.name : ""));
            }
            catch (Exception e) { Plugin.Log.LogError("Water Dragon Bullet failed: " + e); }
        }

        // The jet's visuals, on every client.
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == TobiramaDragonEffect)
            {
                // Unpack the width and jet seconds from the effect code.
                float code = Mathf.Max(0f, rotation.w);
                // This undoes the packing: 15080 yields 15 from the thousands, and the remainder
                // of 80 becomes 0.8. The 0.0001 keeps a value just under a whole thousand from
                // flooring one too low.
                float lift = Mathf.Floor(code / 1000f + 0.0001f);
                float life = (code - lift * 1000f) / 100f;
                Transform caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                Vector3 mouth = new Vector3(rotation.x, rotation.y, rotation.z);
                Vector3 end = position;
                float start = TobiramaWater.DragonRise, width = life;
                float jet = lift / 10f;
                Fx.TobiramaDragon(caster, mouth, end, start, width, jet, spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// One discharge: three pulses spread over the jet's life, each
    /// sweeping a capsule along the jet and dealing its share of the
    /// damage once to each target; the last pulse also splashes around
    /// the impact point.
    /// </summary>

    internal class TobiramaJetRunner : MonoBehaviour
    {
        /// <summary>
        /// Init sets these fields. t counts seconds since spawn, pulse is the index of the next
        /// pulse to fire, and hits counts strikes for the final log.
        /// </summary>
        private NetworkIdentity caster;
        private Vector3 mouth, end, dir;
        private float delay, jet, width, t;
        private int pulse, hits;
        private const int Pulses = 3;

        public void Init(NetworkIdentity caster, Vector3 mouth, Vector3 end, float delay, float jet, float width)
        {
            this.caster = caster; this.mouth = mouth; this.end = end; this.delay = delay; this.jet = jet; this.width = width;
            // A zero-length jet falls back to world forward, so dir is always a unit vector.
            Vector3 d = end - mouth; dir = d.sqrMagnitude > 0.0001f ? d.normalized : Vector3.forward;
        }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            try
            {
                // Pulse i fires at delay + 0.05 + i * jet / 3. With delay 0.75 and jet 0.9 that is
                // 0.8, 1.1 and 1.4 s. The loop lets one long frame fire every pulse that has come
                // due.
                while (pulse < Pulses && t >= delay + 0.05f + pulse * jet / Pulses) { Pulse(pulse); pulse++; }
            }
            catch (Exception e) { Plugin.Log.LogError("Water Dragon Bullet pulse failed: " + e); pulse = Pulses; }
            // An exception sets pulse to Pulses, which ends the runner here. The delay + jet + 5 s
            // limit also removes it.
            if (pulse >= Pulses || t > delay + jet + 5f)
            {
                Plugin.Log.LogInfo(string.Format("Water Dragon Bullet: {0} hit(s).", hits));
                Destroy(gameObject);
            }
        }

        private void Pulse(int i)
        {
            // Each pulse deals the DagonMath.Share of the totals for pulse i of Pulses; negative
            // settings count as 0.
            int enemy = DagonMath.Share(Mathf.Max(0, Cfg.TobiramaDragonEnemyDamage.Value), i, Pulses);
            int player = DagonMath.Share(Mathf.Max(0, Cfg.TobiramaDragonPlayerDamage.Value), i, Pulses);
            int prop = DagonMath.Share(Mathf.Max(0, Cfg.TobiramaDragonPropDamage.Value), i, Pulses);
            float force = Mathf.Clamp(Cfg.TobiramaDragonForce.Value, 0f, 80f);
            float r = Mathf.Clamp(width * 0.5f, 0.2f, 3f);
            Vector3 blast = (dir + Vector3.up * 0.2f).normalized;

            // The set is rebuilt each pulse. A target found by both the capsule and the splash is
            // hit once per pulse, but later pulses can hit it again.
            HashSet<UnityEngine.Object> done = new HashSet<UnityEngine.Object>();
            List<Combat.Victim> found = Combat.GatherCapsule(caster, mouth + dir * 0.5f, end, r, Combat.BreakValuables);
            // Entries before this index came from the capsule; later entries come from the splash.
            int reachHits = found.Count;
            // the last pulse also splashes around the impact point
            if (i == 2)
            {
                float splash = Mathf.Clamp(Cfg.TobiramaDragonSplashRadius.Value, 0f, 8f);
                if (splash > 0.2f)
                    found.AddRange(Combat.GatherSphere(caster, end - dir * 0.3f, splash, Combat.BreakValuables));
            }
            Transform casterRoot = caster != null ? caster.transform : null;
            for (int n = 0; n < found.Count; n++)
            {
                Combat.Victim v = found[n]; UnityEngine.Object key = v.Key;
                if (key == null || !done.Add(key)) continue;
                Vector3 push = blast;
                // Splash victims are skipped behind a wall and are pushed outward from the impact
                // point, plus some forward and upward push. Capsule victims get the jet direction,
                // tilted slightly up.
                if (n >= reachHits)
                {
                    if (Combat.BlockedByWall(end - dir * 0.3f, v.Point, casterRoot, v.Root)) continue;
                    Vector3 back = v.Point - end; back.y = 0f;
                    push = ((back.sqrMagnitude > 0.01f ? back.normalized : dir) + dir * 0.5f + Vector3.up * 0.3f).normalized;
                }
                // Players take damage only with friendly fire on and a nonzero player share.
                // Everything else goes through Combat.Strike with all three shares.
                if (v.Player != null)
                {
                    if (Cfg.FriendlyFire.Value && player > 0)
                    {
                        Combat.HitPlayer(v.Player, player, force, push, caster, false);
                        hits++;
                    }
                }
                else if (Combat.Strike(v, caster, push, enemy, player, prop, force)) hits++;
            }
        }
    }
}
