/*
 * Draws a timed storm of luck around a pawn: three spinning rings stacked up the body, short
 * random arcs and rising motes, all moved to the pawn's position each frame. Init must run first.
 * It sets the end time, builds the lines and particles, and subscribes Kill to the round start and
 * end events, which OnDestroy removes again. The object destroys itself when the pawn is gone or
 * dead, when time runs out, or when a round starts or ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using static JujutsuWand.Fx;

namespace JujutsuWand
{
    internal class LuckStormFx : MonoBehaviour
    {
        private Pawn pawn;
        private float until, radius, t;
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        private ParticleSystem motes;
        private float nextArc;

        public void Init(Pawn pawn, float seconds, float radius)
        {
            this.pawn = pawn;
            until = Time.time + seconds;
            this.radius = radius;
            for (var i = 0; i < 3; i++)
            {
                var r = CharmyShared.Ring(transform, "ring", 48);
                r.sharedMaterial = Fx.SoftLine;
                rings.Add(r);
            }
            motes = NewParticles(transform, "motes", 400, -0.1f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // Unity's overloaded null check is false once this component is destroyed, so an event
            // arriving afterwards does not touch the dead object.
            if (this != null)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            var at = pawn.transform.position;
            // Fades in over the first third of a second and out over the last half second; e.g.
            // 0.1 s in with 2 s left gives 0.3 × 1 = 0.3.
            var fade = Mathf.Clamp01(t * 3f) * Mathf.Clamp01((until - Time.time) * 2f);
            Vector3 right, fwd;
            CharmyShared.Flat(out right, out fwd);
            for (var i = 0; i < rings.Count; i++)
            {
                // Rings sit at heights 0.3, 1.6 and 2.9 with base radii 1.2, 1.7 and 2.2, each
                // wobbling by 0.1. The even rings spin at 4 and the middle one spins the other way
                // at 5.
                var flat0 = 0.3f + i * 1.3f;
                var r = Mathf.Lerp(1.2f, 2.2f, i / 2f) + Mathf.Sin(t * 5f + i) * 0.1f;
                CharmyShared.SetRing(rings[i], at + Vector3.up * flat0, right, fwd, r, t * (i % 2 == 0 ? 4f : -5f));
                // Each frame every ring has a 15% chance of dropping to 0.3 alpha instead of 0.8,
                // which makes the rings flicker.
                SetLine(rings[i],(i == 1 ? LuckGlow : LuckEdge), fade * (UnityEngine.Random.value < 0.15f ? 0.3f : 0.8f), 0.12f);
            }
            if (Time.time >= nextArc)
            {
                // A new arc is spawned at most every 0.12 s, whatever the frame rate.
                nextArc = Time.time + 0.12f;
                Vector3 atp = at + Vector3.up * UnityEngine.Random.Range(0.3f, 2.6f) + UnityEngine.Random.onUnitSphere * 1.5f;
                LuckArc(atp, atp + UnityEngine.Random.onUnitSphere * 1.6f, 0.1f);
            }
            for (var i = 0; i < 3; i++)
            {
                Vector2 o = UnityEngine.Random.insideUnitCircle * radius;
                Emit(motes, at + new Vector3(o.x, UnityEngine.Random.Range(0.2f, 3f), o.y),
                    Vector3.up * UnityEngine.Random.Range(0.3f, 1.2f), UnityEngine.Random.Range(0.04f, 0.08f), 0.8f, LuckGlow);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
