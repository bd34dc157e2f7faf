/*
 * Init stores the endpoints, sizes the glow and core lines by distance and adds one or three fork
 * lines. For big bolts it also fires a one-off spark burst at the target, and it draws the first
 * shape. Update then reshapes the bolt on random frames and fades every line linearly to zero over
 * its life before destroying the object; round start or end also destroys it.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// Jagged lightning: white-hot core + purple glow + forks, re-jagged a few
    /// times a second so it flickers. Big = forkier and with a spark burst (the
    /// Miss Luck/Unlimited Void bolt); small = the wand zap. Short life using
    /// Time.time: client-local, no network ownership needed.
    internal class LuckBoltFx : MonoBehaviour
    {
        private Vector3 from;
        private Vector3 to;
        private float life;
        private float t;
        private bool big;
        private LineRenderer glow;
        private LineRenderer core;
        private readonly List<LineRenderer> forks = new List<LineRenderer>();
        private Vector3[] pts;
        private ParticleSystem sparks;

        public void Init(Vector3 from, Vector3 to, float life, bool big)
        {
            this.from = from;
            this.to = to;
            // The 0.05 s floor keeps t / life in Update finite.
            this.life = Mathf.Max(0.05f, life);
            this.big = big;
            // Uses about 2.5 points per unit, clamped: a 4-unit bolt gets 10, a 1-unit bolt gets 6
            // and a 20-unit bolt gets 40.
            int segments = Mathf.Clamp(Mathf.RoundToInt(Vector3.Distance(from, to) * 2.5f), 6, 40);
            pts = new Vector3[segments];

            glow = Fx.NewLine(transform, "glow");
            glow.sharedMaterial = Fx.SoftLine;
            glow.positionCount = segments;
            core = Fx.NewLine(transform, "core");
            core.positionCount = segments;
            int forkCount = big ? 3 : 1;
            for (int i = 0; i < forkCount; i++)
            {
                var f = Fx.NewLine(transform, "fork");
                f.positionCount = 6;
                forks.Add(f);
            }
            if (big)
            {
                sparks = Fx.NewParticles(transform, "sparks", 120, 1f);
                for (int i = 0; i < 30; i++)
                    Fx.Emit(sparks, to + Vector3.up * 0.1f,
                        Random.insideUnitSphere * 5f + Vector3.up * 3f,
                        Random.Range(0.04f, 0.1f), 0.5f,
                        Random.value < 0.5f ? Fx.LuckGlow : Fx.LuckEdge);
            }
            Rejag();
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Rejag()
        {
            // Jitter scales with length, so a 10-unit bolt jitters by 0.8 when big and 1.2 when
            // small.
            float amp = Vector3.Distance(from, to) * (big ? 0.08f : 0.12f);
            Fx.Jagged(pts, from, to, amp);
            glow.SetPositions(pts);
            core.SetPositions(pts);
            // One buffer serves every fork, since SetPositions copies the values into the
            // renderer.
            var fp = new Vector3[6];
            foreach (var f in forks)
            {
                // Random.Range on ints excludes its upper bound, so a fork never starts at either
                // end of the bolt.
                Vector3 anchor = pts[Random.Range(1, Mathf.Max(2, pts.Length - 1))];
                // The tip leans half a unit along the bolt direction before the offset is scaled
                // by three times the jitter.
                Vector3 tip = anchor + (Random.insideUnitSphere + (to - from).normalized * 0.5f) * amp * 3f;
                Fx.Jagged(fp, anchor, tip, amp * 0.6f);
                f.SetPositions(fp);
            }
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= life)
            {
                Destroy(gameObject);
                return;
            }
            // Re-jag on about half the frames for that flickering look.
            if (Random.value < 0.5f) Rejag();

            // Linear fade: t 0.1 of a 0.2 s life gives 0.5. About one frame in five also drops to
            // 40 percent for flicker.
            float fade = 1f - t / life;
            float flick = Random.value < 0.2f ? 0.4f : 1f;
            Fx.SetLine(glow, Fx.LuckGlow, fade * flick * 0.8f, big ? 0.6f : 0.25f);
            Fx.SetLine(core, Fx.LuckCore, fade * flick, big ? 0.14f : 0.06f);
            foreach (var f in forks) Fx.SetLine(f, Fx.LuckEdge, fade * flick * 0.8f, big ? 0.06f : 0.03f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
