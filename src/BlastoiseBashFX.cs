/*
 * Follows a pawn through a dash in three phases, all timed on its own clock t. During the windup,
 * three water rings tighten round the pawn. When t reaches windup, the sound plays once and a foam
 * V trails behind with spray. Once the dash time is over, a single burst of 40 droplets splashes
 * forward. The object destroys itself 1.2 s after the dash ends, when the pawn is gone, or when a
 * round starts or ends.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Blastoise bash: during the windup three water rings tighten round the caster; when the dash
    // starts the sound plays and a foaming V trails behind with spray, and once the dash is over
    // a burst of water splashes out in front.
    internal class BlastoiseBashFx : MonoBehaviour
    {
        private Transform pawn;
        private Vector3 dir;
        private float windup;
        private float duration;
        private EventReference sound;
        private float t;
        private bool charging;
        private bool splashed;
        private LineRenderer wakeL, wakeR;
        private ParticleSystem spray;
        private float nextSpray;
        private readonly List<LineRenderer> tuck = new List<LineRenderer>();

        public void Init(Transform pawn, Vector3 dir, float windup, float duration, EventReference sound)
        {
            this.pawn = pawn;
            // A near-zero direction falls back to world forward, so the cross products below never
            // get a zero vector.
            this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            this.windup = windup;
            this.duration = duration;
            this.sound = sound;
            // Without a line material no lines are built. Update returns before drawing for the
            // same reason, so the null lines are never touched.
            if (Fx.LineMaterial == null) return;
            for (int i = 0; i < 3; i++)
            {
                LineRenderer r = Fx.NewLine(transform, "tuck" + i);
                r.loop = true;
                r.positionCount = 32;
                r.sharedMaterial = Fx.SoftLine;
                tuck.Add(r);
            }
            wakeL = Fx.NewLine(transform, "wakeL"); wakeL.positionCount = 8; wakeL.sharedMaterial = Fx.SoftLine;
            wakeR = Fx.NewLine(transform, "wakeR"); wakeR.positionCount = 8; wakeR.sharedMaterial = Fx.SoftLine;
            spray = Fx.NewParticles(transform, "spray", 300, 0.8f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // Total life is windup + duration + 1.2; for example 0.5 + 0.4 + 1.2 = 2.1 s.
            if (pawn == null || t > windup + duration + 1.2f) { Destroy(gameObject); return; }

            // The charging flag makes the sound play exactly once, on the first frame at or after
            // the windup.
            if (!charging && t >= windup)
            {
                charging = true;
                Fx.PlaySound(sound, pawn.position);
            }

            if (Fx.LineMaterial == null) return;
            Vector3 center = pawn.position + Vector3.up * 0.9f;

            if (!charging)
            {
                // charge climbs from 0 to 1 over the windup; a zero windup counts as fully
                // charged.
                float charge = windup > 0f ? Mathf.Clamp01(t / windup) : 1f;
                for (int i = 0; i < tuck.Count; i++)
                {
                    // Radius shrinks from 1.4 to 0.75 as the charge builds, and each later ring is
                    // 10% smaller. Ring 2 at full charge is 0.75 × 0.8 = 0.6.
                    float r = Mathf.Lerp(1.4f, 0.75f, charge) * (1f - i * 0.1f);
                    // Rings stack at -0.4, 0 and +0.4, and pull halfway together at full charge.
                    float lift = (i - 1) * 0.4f * (1f - charge * 0.5f);
                    Fx.SnorlaxCircle(tuck[i], center + Vector3.up * lift, r, 0.02f, t * 6f + i);
                    Fx.SetLine(tuck[i], i == 1 ? Fx.BlastoiseRim : Fx.BlastoiseWater, 0.4f + charge * 0.5f, 0.07f);
                }
                return;
            }

            // Runs every frame after charging starts, so the windup rings stay hidden.
            foreach (LineRenderer r in tuck) r.gameObject.SetActive(false);

            // The wake runs for the dash time plus a 0.05 s margin.
            if (t - windup <= duration + 0.05f)
            {
                Vector3 sideways = Vector3.Cross(Vector3.up, dir).normalized;
                // The V starts 0.9 units ahead along dir, and its two arms run back from there.
                Vector3 tail = center + dir * 0.9f;
                for (int i = 0; i < 8; i++)
                {
                    float u = i / 7f;
                    // u goes from 0 to 1 along each arm. The arm reaches 2.2 units back and 1.1
                    // units to each side, with a small vertical ripple.
                    Vector3 drop = -dir * u * 2.2f + Vector3.up * Mathf.Sin(u * 6f + t * 20f) * 0.06f;
                    wakeL.SetPosition(i, tail + drop - sideways * u * 1.1f);
                    wakeR.SetPosition(i, tail + drop + sideways * u * 1.1f);
                }
                Fx.SetLine(wakeL, Fx.BlastoiseFoam, 0.9f, 0.12f);
                Fx.SetLine(wakeR, Fx.BlastoiseFoam, 0.9f, 0.12f);

                if (Time.time >= nextSpray)
                {
                    // Spawns spray at most once per frame, and no more often than every 12 ms.
                    nextSpray = Time.time + 0.012f;
                    Vector3 behind = tail + sideways * UnityEngine.Random.Range(-0.8f, 0.8f) + Vector3.up * UnityEngine.Random.Range(-0.5f, 0.4f);
                    Fx.Emit(spray, behind,
                        -dir * UnityEngine.Random.Range(2f, 5f) + sideways * UnityEngine.Random.Range(-2f, 2f) + Vector3.up * UnityEngine.Random.Range(0.5f, 2.5f),
                        UnityEngine.Random.Range(0.05f, 0.12f), UnityEngine.Random.Range(0.3f, 0.6f),
                        UnityEngine.Random.value < 0.5f ? Fx.BlastoiseWater : Fx.BlastoiseFoam);
                }
            }
            else
            {
                wakeL.gameObject.SetActive(false);
                wakeR.gameObject.SetActive(false);
                // The splashed flag keeps the 40-droplet burst to a single frame.
                if (!splashed)
                {
                    splashed = true;
                    for (int i = 0; i < 40; i++)
                    {
                        Vector3 d = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 5f);
                        // Forces every droplet upward with at least 1 unit of vertical speed, so
                        // none shoot into the ground.
                        d.y = Mathf.Abs(d.y) + 1f;
                        Fx.Emit(spray, center + dir * 0.8f, d, UnityEngine.Random.Range(0.06f, 0.14f), UnityEngine.Random.Range(0.4f, 0.8f),
                            UnityEngine.Random.value < 0.5f ? Fx.BlastoiseWater : Fx.BlastoiseFoam);
                    }
                }
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
