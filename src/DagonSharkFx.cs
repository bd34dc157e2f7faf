/*
 * Plays a shark attack effect: a creature rises from a pool at a fixed point, bites a networked
 * target (or a point above the pool), holds it, then dives back down and removes itself. Init must
 * run first. It looks the target up in Mirror's spawned table, sizes the shark from the target's
 * bounds, opens the pool and builds the creature underwater. LateUpdate then runs a timeline
 * driven by the accumulated time t: a rise until 0.45s, one-time bite effects, a hold until
 * releaseAt, and a shrinking dive. The pool is closed during the dive, and again on destroy in
 * case the dive never reaches that point.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class DagonSharkFx : MonoBehaviour
    {
        Transform caster;
        Vector3 pool;
        uint targetId;
        /// <summary>
        /// mode sets the release time (1 gives 1.1s, 0 gives 1.35s, any other value 0.95s) and the
        /// swing width, and mode 2 freezes tracking after the bite.
        /// </summary>
        int mode;
        EventReference bite;
        /// <summary>
        /// Seconds since the first LateUpdate; every phase is keyed off this value.
        /// </summary>
        float t;
        float size;

        DagonCreature shark;
        DagonPool pond;
        ParticleSystem water;
        Transform target;
        NpcBehaviour npc;
        Vector3 targetOffset;
        Vector3 lastTarget;
        float releaseAt;
        bool bit;
        bool released;
        Vector3 diveFrom;
        Quaternion diveRot;

        public void Init(Transform caster, Vector3 pool, uint targetId, int mode, EventReference bite)
        {
            this.caster = caster;
            this.pool = pool;
            this.targetId = targetId;
            this.mode = mode;
            this.bite = bite;
            transform.position = pool;

            // With no target the default radius stands; otherwise it is the bounds height, with a
            // minimum of 0.5.
            var radius = 1.6f;
            if (targetId != 0 && NetworkClient.spawned.TryGetValue(targetId, out var id) && id != null)
            {
                target = id.transform;
                npc = id.GetComponent<NpcBehaviour>();
                var b = Transmute.BoundsOf(id.gameObject);
                radius = Mathf.Max(0.5f, b.size.y);
                // The offset is kept relative to the transform so the aim point follows the target
                // as it moves.
                targetOffset = npc != null ? npc.CenterPosition - target.position : b.center - target.position;
            }
            lastTarget = TargetPoint();
            // For example, radius 1.6 gives 2.88, while radius 0.5 gives 0.9, which is raised to
            // 2.4.
            size = Mathf.Clamp(radius * 1.8f, 2.4f, 4.5f);
            releaseAt = mode == 1 ? 1.1f : mode == 0 ? 1.35f : 0.95f;

            water = Fx.DagonDroplets(transform);
            // The pool lives for releaseAt+1.2s, outlasting the hold phase.
            pond = DagonPool.Open(pool, Mathf.Clamp(size * 0.42f, 1f, 2.2f), releaseAt + 1.2f);

            shark = DagonCreature.Build(transform, DagonKind.Shark, size, true);
            shark.SetJaw(1f);
            // The shark starts one size below the pool surface.
            shark.Root.position = pool + Vector3.down * size;

            Fx.Shake(pool, 10f, 0.2f);
        }

        Vector3 TargetPoint()
        {
            if (target != null)
                return target.position + targetOffset;
            // Vector3.zero means unset, so the fallback is one unit above the pool.
            return lastTarget != Vector3.zero ? lastTarget : pool + Vector3.up;
        }

        Vector3 TowardCaster(Vector3 from)
        {
            if (caster == null)
                return Vector3.forward;
            return DomainHelpers.Flat(caster.position - from);
        }

        void LateUpdate()
        {
            var dt = Time.deltaTime;
            t += dt;

            // Tracking stops once the NPC is killed, or after the bite in mode 2, so the shark
            // keeps the last point.
            if (target != null && (npc == null || !npc.IsKilled) && !(mode == 2 && bit))
                lastTarget = TargetPoint();

            var victim = lastTarget;
            var toCaster = TowardCaster(victim);

            if (t < 0.45f)
            {
                // k stays 0 until t reaches 0.2, then eases out quadratically; at t=0.325, k is
                // 0.5 and eased is 0.75.
                var k = Mathf.Clamp01((t - 0.2f) / 0.25f);
                var eased = 1f - (1f - k) * (1f - k);
                var pos = Vector3.Lerp(pool + Vector3.down * size * 0.9f, victim, eased);
                var dir = Vector3.Slerp(Vector3.up, (toCaster + Vector3.up * 0.4f).normalized, eased * 0.6f);
                shark.PlaceMouth(pos, Quaternion.LookRotation(dir, -toCaster));
                shark.SetJaw(1f);
                shark.Swim(t);
                if (k > 0f && Random.value < 0.7f)
                    Fx.Emit(water, pool + Random.insideUnitSphere * 0.4f,
                        Vector3.up * Random.Range(2f, 5f) + Random.insideUnitSphere,
                        Random.Range(0.05f, 0.12f), Random.Range(0.4f, 0.8f),
                        Random.value < 0.5f ? Fx.DagonWater : Fx.DagonFoam);
                return;
            }

            // Runs once, on the first frame at or past 0.45s.
            if (!bit)
            {
                bit = true;
                Fx.DagonSplash(water, victim, 1.4f);
                Fx.DagonSplash(water, pool + Vector3.up * 0.2f, 1.2f, Vector3.up * 2f);
                Fx.PlaySound(bite, victim);
                Fx.Shake(victim, 12f, 0.35f);
            }

            if (t < releaseAt)
            {
                // The jaw closes over 0.08s: at t=0.45 the jaw value is 0.98, and from t=0.53 on
                // it is 0.08.
                var hold = 1f - Mathf.Clamp01((t - 0.45f) / 0.08f);
                shark.SetJaw(hold * 0.9f + 0.08f);

                var swing = Mathf.Sin(t * 22f) * (mode == 0 ? 6f : 14f);
                // In mode 0 the head pitches lower after 0.55s.
                var jawDir = mode == 0 && t >= 0.55f
                    ? (toCaster + Vector3.up * 0.25f).normalized
                    : (toCaster + Vector3.up * 0.6f).normalized;
                var rot = Quaternion.LookRotation(jawDir) * Quaternion.Euler(0f, swing, 0f);
                shark.PlaceMouth(victim, rot);
                shark.Swim(t);
                if (pond != null)
                    pond.MoveTo(new Vector3(shark.Root.position.x, pool.y, shark.Root.position.z));
                if (Random.value < 0.5f)
                    Fx.Emit(water, victim + Random.insideUnitSphere * 0.4f,
                        Random.insideUnitSphere * 2f + Vector3.up,
                        Random.Range(0.04f, 0.09f), Random.Range(0.3f, 0.6f), Fx.DagonFoam);
                return;
            }

            if (!released)
            {
                released = true;
                // The start of the dive is captured once so the dive motion is relative to where
                // the hold ended.
                diveFrom = shark.Root.position;
                diveRot = shark.Root.rotation;
                shark.SetJaw(0.7f);
                Fx.DagonSplash(water, victim, 0.8f);
                if (pond != null)
                    pond.MoveTo(new Vector3(diveFrom.x, pool.y, diveFrom.z));
            }

            var dive = Mathf.Clamp01((t - releaseAt) / 0.55f);
            var fwd = diveRot * Vector3.forward;
            fwd.y = 0f;
            fwd = fwd.sqrMagnitude > 0.0001f ? fwd.normalized : Vector3.forward;
            // The shark moves forward linearly and sinks quadratically; with size 3 at dive 1 that
            // is 1.2 forward and 3.3 down.
            shark.Root.position = diveFrom + fwd * size * 0.4f * dive + Vector3.down * (size * 1.1f * dive * dive);
            shark.Root.rotation = Quaternion.Slerp(diveRot, Quaternion.LookRotation((fwd + Vector3.down * 1.6f).normalized), Mathf.Clamp01(dive * 1.6f));
            // The shark keeps full scale until dive reaches 0.75, then shrinks to zero at 1.
            shark.Root.localScale = Vector3.one * size * (1f - Mathf.Clamp01((dive - 0.75f) / 0.25f));
            shark.Swim(t);

            if (dive > 0.35f && pond != null)
                pond.Close();

            // dive reaches 1 at releaseAt+0.55, but destruction waits until releaseAt+0.9.
            if (dive >= 1f && t > releaseAt + 0.9f)
                Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (pond != null)
                pond.Close();
        }
    }
}
