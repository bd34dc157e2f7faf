/*
 * Lilac particle effects for one character: a follower that sheds motes and butterflies at a
 * pawn's feet, a thrown vial that flies to a target and bursts, and a ground cloud of mist and
 * falling petals inside a growing violet ring. Each class sets its state in Init and then calls
 * Begin or Hook. After that, Emit or Tick does the per-frame work using the inherited t, k and
 * life values. Colours and the butterfly spawner come from ShinobuFx.
 */
namespace JujutsuWand
{
    using System;
    using FMODUnity;
    using UnityEngine;
    using YAPYAP;

    // Shinobu Kocho — heavenly butterflies. Steps leave lilac motes and
    // the odd butterfly; cloud smog drifts over the ground with falling
    // petals; the needle throw shatters a glowing vial on the target's body.
    internal class ShinobuStepsFx : DemonSlayerFollow
    {
        /// <summary>
        /// The value of t at which the next butterfly may spawn. It starts at 0, so the first Emit
        /// call spawns one at once.
        /// </summary>
        private float nextFly;

        public void Init(Pawn pawn, float seconds)
        {
            this.Begin(pawn, seconds, 60, -0.05f);
            // At the start, four butterflies appear, scattered within 0.6 of a point 0.8 above the
            // pawn.
            for (int n = 0; n < 4; n++)
            {
                ShinobuFx.Butterfly(pawn.transform.position + UnityEngine.Random.insideUnitSphere * 0.6f + Vector3.up * 0.8f, 0.35f, 1.2f);
            }
        }

        protected override void Emit(Vector3 feet, float k)
        {
            // About 30% of Emit calls add one mote within 0.3 of the feet, drifting slowly upward.
            if (UnityEngine.Random.value < 0.3f)
            {
                Fx.Emit(this.ps, feet + UnityEngine.Random.insideUnitSphere * 0.3f + Vector3.up * 0.1f,
                    Vector3.up * 0.2f, 0.05f, 0.7f, ShinobuFx.Lilac);
            }

            // Pawns other than the local player get a butterfly at the feet every 0.6 to 1.2 of t.
            // The local player's own pawn gets one every 2.0 instead, placed 1.2 ahead and 1.4 up.
            if (this.t >= this.nextFly && !this.pawn.isLocalPlayer)
            {
                this.nextFly = this.t + UnityEngine.Random.Range(0.6f, 1.2f);
                ShinobuFx.Butterfly(feet + Vector3.up * UnityEngine.Random.Range(0.3f, 1.2f), 0.3f, 1.0f);
            }
            else if (this.t >= this.nextFly)
            {
                this.nextFly = this.t + 2.0f;
                ShinobuFx.Butterfly(feet + this.pawn.transform.forward * 1.2f + Vector3.up * 1.4f, 0.25f, 1.0f);
            }
        }
    }

    internal class ShinobuVialFx : DemonSlayerFx
    {
        private Vector3 from;
        private Pawn target;
        private Transform vial;
        private bool done;

        public void Init(Vector3 from, Pawn target)
        {
            this.from = from;
            this.target = target;
            // The life is fixed at 1.4 while the flight ends at t = 0.55, so the object stays
            // alive after the burst until its life runs out.
            this.life = 1.4f;
            this.vial = new GameObject("vial").transform;
            this.vial.SetParent(this.transform, false);
            // The vial is a translucent green capsule body with a small brown cylinder set 0.12
            // above it as a stopper. Both register their materials in this.mats.
            DemonSlayerKit.Shape(this.vial, PrimitiveType.Capsule, Vector3.zero, new Vector3(0.08f, 0.1f, 0.08f), new Color(0.5f, 0.9f, 0.5f, 0.8f), this.mats);
            DemonSlayerKit.Shape(this.vial, PrimitiveType.Cylinder, new Vector3(0f, 0.12f, 0f), new Vector3(0.05f, 0.03f, 0.05f), new Color(0.6f, 0.4f, 0.25f, 1f), this.mats);
            this.Hook();
        }

        protected override void Tick(float k)
        {
            // If the target is gone, the whole effect is destroyed mid-flight and no burst plays.
            if (this.target == null)
            {
                UnityEngine.Object.Destroy(this.gameObject);
                return;
            }

            Vector3 to = this.target.transform.position + Vector3.up * 1.2f;
            // Flight progress runs from 0 to 1 as t goes from 0 to 0.55. For example, t = 0.275
            // gives f = 0.5, the top of the lob, 0.8 above the straight line.
            float f = Mathf.Clamp01(this.t / 0.55f);
            if (!this.done)
            {
                // Close throws drop straight down onto the target; farther
                // ones arc over in a lob.
                bool near = (to - this.from).sqrMagnitude < 4f;
                // A throw counts as close when it is under 2 units (squared length under 4). In
                // that case the vial falls from 0.4 to 0.1 above the aim point as f goes from 0 to
                // 1.
                this.vial.position = near
                    ? to + Vector3.up * (0.4f - f * 0.3f)
                    : Vector3.Lerp(this.from, to, f) + Vector3.up * Mathf.Sin(f * Mathf.PI) * 0.8f;
                this.vial.rotation = Quaternion.Euler(this.t * 720.0f, this.t * 300.0f, 0f);
                // The done flag makes the burst and the butterfly fire exactly once. After that,
                // Tick only checks the target.
                if (f >= 1f)
                {
                    this.done = true;
                    this.vial.gameObject.SetActive(false);
                    DemonSlayerBurst.Play(to, 0.9f, ShinobuFx.Poison, ShinobuFx.Lilac, 36, 2.0f, -0.4f, 0.12f);
                    ShinobuFx.Butterfly(to + Vector3.up * 0.3f, 0.4f, 0.8f);
                }
            }
        }
    }

    internal class ShinobuCloudFx : DemonSlayerFx
    {
        private Vector3 center;
        private float radius;
        private ParticleSystem mist;
        private ParticleSystem petals;
        private LineRenderer edge;

        public void Init(Vector3 center, float radius, float seconds)
        {
            this.center = center;
            this.radius = radius;
            // The cloud lasts one unit longer than the requested seconds.
            this.life = seconds + 1.0f;
            this.mist = Fx.NewParticles(this.transform, "mist", 260, -0.02f);
            this.petals = Fx.NewParticles(this.transform, "petals", 160, 0.08f);
            this.edge = DemonSlayerKit.Line(this.transform, "edge", 48, true, true);
            DemonSlayerBurst.Play(center + Vector3.up * 0.5f, radius * 0.6f, ShinobuFx.Violet, ShinobuFx.Lilac, 40, 3.0f, 0f, 0.3f);
            this.Hook();
        }

        protected override void Tick(float k)
        {
            // This is (1 - k) scaled by this.life and clamped to 0..1. For example, with life 6 it
            // stays at 1 while 1 - k is above 1/6 and only then falls to 0, so only the tail
            // fades.
            float life = Mathf.Clamp01((1f - k) * (this.life / 1f));
            // The ring and the emission disc widen from 0 to the full radius as t goes from 0 to
            // 0.5.
            float grow = this.radius * Mathf.Clamp01(this.t * 2f);
            DemonSlayerKit.Circle(this.edge, this.center + Vector3.up * 0.15f, grow, Vector3.right, Vector3.forward, this.t * 0.4f, 0.06f, 5);
            Fx.SetLine(this.edge, ShinobuFx.Violet, 0.5f * Mathf.Min(1f, life), 0.1f);
            // Near the end the ring is still drawn, but no new mist or petals are emitted.
            if (life <= 0.05f)
            {
                return;
            }

            for (int n = 0; n < 3; n++)
            {
                Vector2 p = UnityEngine.Random.insideUnitCircle * grow;
                Fx.Emit(this.mist, this.center + new Vector3(p.x, UnityEngine.Random.Range(0.1f, 1.4f), p.y),
                    new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), 0.15f, UnityEngine.Random.Range(-0.2f, 0.2f)),
                    UnityEngine.Random.Range(0.6f, 1.2f), 1.6f, new Color(0.55f, 0.35f, 0.8f, 0.35f));
            }

            // On about half the ticks, one petal drops from 2.6 up, falling at 0.5 with some
            // sideways drift.
            if (UnityEngine.Random.value < 0.5f)
            {
                Vector2 p = UnityEngine.Random.insideUnitCircle * grow;
                Fx.Emit(this.petals, this.center + new Vector3(p.x, 2.6f, p.y),
                    new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), -0.5f, UnityEngine.Random.Range(-0.3f, 0.3f)),
                    0.07f, 2.5f, UnityEngine.Random.value < 0.5f ? ShinobuFx.Violet : ShinobuFx.Lilac);
            }
        }
    }
}
