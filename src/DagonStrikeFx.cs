/*
 * plays a one-shot strike on the client. Init looks up the target among the client's spawned
 * network objects and seeds a random generator that picks the approach direction, creature kind
 * and size. It then builds the creature and opens a pool at the breach point. LateUpdate carries
 * the creature along a curved leap to the bite point, which keeps following the living target
 * until the bite fires. A second curve takes it down to the landing point, where it shrinks, hides
 * and splashes, and the object then destroys itself.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    // dagon strike for pawns and NPCs: a creature leaps out of the ground beside the target,
    // bites it at the top of the leap, then dives back down and disappears.
    internal class DagonStrikeFx : MonoBehaviour
    {
        /// <summary>
        /// fallback aim point, and where the object is spawned.
        /// </summary>
        private Vector3 at;
        private Transform target;
        private NpcBehaviour npc;
        private Pawn pawn;
        /// <summary>
        /// launch is the breach point, land is the dive point, and hit is the bite point, which is
        /// re-aimed each frame until the bite.
        /// </summary>
        private Vector3 launch, land, hit;
        /// <summary>
        /// seconds since Init, driving both phases.
        /// </summary>
        private float t;
        /// <summary>
        /// latches so the bite and landing effects fire only once.
        /// </summary>
        private bool bit, landed;
        private DagonCreature creature;
        private float size;
        private ParticleSystem water;
        private FMODUnity.EventReference impact;

        /// <summary>
        /// phase lengths in seconds; with the extra second at the end the object lives about 1.66
        /// s.
        /// </summary>
        private const float LeapTime = 0.3f, FallTime = 0.36f;

        /// <summary>
        /// kind 0 looks up an NpcBehaviour and kind 2 a Pawn. Any other kind keeps only the
        /// transform, so Aim falls back to at.
        /// </summary>
        public void Init(Vector3 at, uint targetId, int kind, int seed, FMODUnity.EventReference impact)
        {
            this.at = at;
            this.impact = impact;
            transform.position = at;
            // a zero or unknown id leaves every target null, and the strike then aims at the fixed
            // point at.
            if (targetId != 0 && NetworkClient.spawned.TryGetValue(targetId, out NetworkIdentity identity) && identity != null)
            {
                target = identity.transform;
                if (kind == 0) npc = identity.GetComponent<NpcBehaviour>();
                if (kind == 2) pawn = identity.GetComponent<Pawn>();
            }
            // every random value below comes from this one seeded generator. The same seed gives
            // the same draws, so the order of the draws below must stay as it is.
            var rng = new System.Random(seed * 7919 + 17);
            float spin = (float)rng.NextDouble() * Mathf.PI * 2f;
            Vector3 dir = new Vector3(Mathf.Cos(spin), 0f, Mathf.Sin(spin));
            hit = Aim();
            // ground point under the bite, searched from slightly above it; the leap's start and
            // end are placed around it.
            Vector3 mid = Combat.GroundBelow(hit + Vector3.up * LeapTime, target, 4f);
            // r is between 1.8 and 2.6. For example, r = 2 puts the breach 2 m out along dir and
            // the dive 1.6 m out on the opposite side.
            float r = 1.8f + (float)rng.NextDouble() * 0.8f;
            launch = mid + dir * r;
            land = mid - dir * r * 0.8f;
            double pick = rng.NextDouble();
            // cumulative thresholds give 35% shark, 25% eel, 15% ray, 15% moth and 10% fish.
            var type = pick < 0.35 ? DagonKind.Shark : pick < 0.6 ? DagonKind.Eel : pick < 0.75 ? DagonKind.Ray : pick < 0.9 ? DagonKind.Moth : DagonKind.Fish;
            // size ranges are shark 1.3–1.8, eel 1.2–1.6, fish 0.6–0.9, ray 1.0–1.4 and the rest
            // 0.9–1.1.
            size = type == DagonKind.Shark ? 1.3f + (float)rng.NextDouble() * 0.5f :
                   type == DagonKind.Eel ? 1.2f + (float)rng.NextDouble() * 0.4f :
                   type == DagonKind.Fish ? 0.6f + (float)rng.NextDouble() * 0.3f :
                   type == DagonKind.Ray ? 1f + (float)rng.NextDouble() * 0.4f : 0.9f + (float)rng.NextDouble() * 0.2f;
            water = Fx.DagonDroplets(transform, 30 * 10);
            creature = DagonCreature.Build(transform, type, size, type == DagonKind.Shark, rng.Next(100));
            creature.SetJaw(1f);
            // pool and splash where it breaches
            DagonPool.Open(launch, Mathf.Clamp(size * 0.35f, 0.4f, 0.8f), 0.7f);
            Fx.DagonSplash(water, launch, 0.5f, Vector3.up * 2f);
            // starts 0.4 below the breach point, already facing the bite point.
            Place(launch + Vector3.down * 0.4f, (hit - launch).normalized);
        }

        /// <summary>
        /// live NPCs are aimed at their centre. Live pawns are aimed 0.45 × height scale above
        /// their position, with the scale clamped to 0.2–3. Anything else, or any exception,
        /// returns at.
        /// </summary>
        private Vector3 Aim()
        {
            try
            {
                if (npc != null && !npc.IsKilled) return npc.CenterPosition;
                if (pawn != null && !pawn.IsDead)
                {
                    float sc = Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f);
                    Vector3 p = pawn.transform.position + Vector3.up * 0.45f * sc;
                    // the local player's bite point is shifted 0.35 × scale to its right.
                    if (pawn.isLocalPlayer) p += pawn.transform.right * 0.35f * sc;
                    return p;
                }
            }
            catch (Exception) { }
            return at;
        }

        private void Place(Vector3 p, Vector3 forward)
        {
            if (creature == null || creature.Root == null) return;
            creature.Root.position = p;
            // a near-zero forward is skipped, because LookRotation has no defined facing for a
            // zero vector.
            if (forward.sqrMagnitude > 1e-4f) creature.Root.rotation = Quaternion.LookRotation(forward.normalized);
        }

        /// <summary>
        /// LateUpdate runs after every Update, so Aim reads pawn positions already moved this
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;
            // if the creature was torn down elsewhere, the whole effect ends.
            if (creature == null || creature.Root == null) { Destroy(gameObject); return; }
            if (!bit) hit = Aim(); // bites where the pawn actually is when it gets there
            if (t < LeapTime)
            {
                // launched: curve out of the ground with the jaw open
                float k = t / LeapTime;
                // control point of a quadratic Bézier, halfway along the leap and raised 1.1, or
                // 0.45 for pawns. The nested lerps evaluate it; at k = 0.5, p = 0.25 launch + 0.5
                // mid + 0.25 hit.
                Vector3 mid = Vector3.Lerp(launch, hit, 0.5f) + Vector3.up * (pawn != null ? 0.45f : 1.1f);
                Vector3 a = Vector3.Lerp(launch, mid, k), b = Vector3.Lerp(mid, hit, k);
                Vector3 p = Vector3.Lerp(a, b, k);
                // b − a is the curve's tangent. The root trails the curve point by 0.45 × size
                // along it, facing the direction of travel.
                Place(p - (b - a).normalized * size * 0.45f, b - a);
                creature.SetJaw(1f);
                creature.Swim(t, 1f);
                return;
            }
            // first frame past LeapTime. The bite fires here, and hit freezes from now on because
            // Aim is no longer called.
            if (!bit)
            {
                bit = true;
                creature.SetJaw(0.05f);
                Fx.DagonSplash(water, hit, 0.8f, Vector3.up);
                Fx.PlayQuiet(impact, hit, 0.6f);
            }
            // fall progress from 0 to 1 over FallTime.
            float f = Mathf.Clamp01((t - LeapTime) / FallTime);
            if (f < 1f)
            {
                Vector3 mid = Vector3.Lerp(hit, land, 0.4f) + Vector3.up * (pawn != null ? 0.25f : 0.5f);
                Vector3 a = Vector3.Lerp(hit, mid, f), b = Vector3.Lerp(mid, land, f);
                Vector3 p = Vector3.Lerp(a, b, f);
                Place(p, b - a);
                // full size until f = 0.7, then a linear shrink to zero at f = 1. For example, f =
                // 0.85 gives half size.
                creature.Root.localScale = Vector3.one * size * (1f - Mathf.Clamp01((f - 0.7f) / 0.3f));
                creature.Swim(t, 1f);
                return;
            }
            if (!landed)
            {
                landed = true;
                creature.Root.gameObject.SetActive(false);
                Fx.DagonSplash(water, land, 0.6f, Vector3.up);
            }
            // the object is kept one more second after the fall before it destroys itself.
            if (t > LeapTime + FallTime + 1.0f) Destroy(gameObject);
        }
    }
}
