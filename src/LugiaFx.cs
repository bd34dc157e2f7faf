/*
 * Three visual effects, each a MonoBehaviour that builds its pieces in Init and then animates them
 * from Update until it destroys its own GameObject. LugiaVeilFx and LugiaChargeFx follow a Pawn
 * every frame and turn their visibility down when that pawn is the local player in first person.
 * LugiaDiveFx stays fixed between two points. The two pawn-following effects subscribe Kill to
 * RoundEvents.Started and Ended so a round boundary removes them, and they unsubscribe in
 * OnDestroy. Update relies on the state Init sets.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Two silver rings that sweep up and down around the user. The local
    // player sees them much fainter while in first person.
    internal class LugiaVeilFx : MonoBehaviour
    {
        Pawn pawn;
        /// <summary>
        /// Absolute Time.time deadline, not a duration.
        /// </summary>
        float until;
        float t;
        readonly List<LineRenderer> rings = new List<LineRenderer>();

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // Seconds are clamped to 0.3–120, so 500 gives 120 s and 0 gives 0.3 s.
            until = Time.time + Mathf.Clamp(seconds, 0.3f, 120f);
            for (int r = 0; r < 2; r++)
            {
                LineRenderer line = Fx.NewLine(transform, "veil");
                line.sharedMaterial = Fx.SoftLine;
                line.loop = true;
                // 28 points per ring, matching the point loop in Update.
                line.positionCount = 28;
                rings.Add(line);
            }
            ToshiroKit.Burst(pawn.transform.position + Vector3.up, 25, 2f, 0.1f, 0.6f, new Color(0.75f, 1f, 0.85f), Fx.LugiaSilver);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            // Unity's overloaded null check catches a component that is already destroyed, so a
            // late round event does nothing.
            if (this != null)
                Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            // Stays at 1 until the last second of life, then falls linearly; with 0.25 s left it
            // is 0.25.
            float fade = Mathf.Clamp01(until - Time.time);
            for (int r = 0; r < rings.Count; r++)
            {
                // The r * PI offset puts the two rings in opposite phase, one rising while the
                // other falls, between 0.2 and 1.7 above the pawn's position.
                float height = 0.95f + Mathf.Sin(t * 1.4f + r * Mathf.PI) * 0.75f;
                // Rings narrow slightly toward the extremes: at height 1.7 the radius is 0.6 -
                // 0.75 * 0.12 = 0.51.
                float radius = 0.6f - Mathf.Abs(height - 0.95f) * 0.12f;
                for (int i = 0; i < 28; i++)
                {
                    // Adding t turns each ring by one radian per second.
                    float a = i / 28f * Mathf.PI * 2f + t;
                    rings[r].SetPosition(i, pawn.transform.position + new Vector3(Mathf.Cos(a) * radius, height, Mathf.Sin(a) * radius));
                }
                // The third argument drops from 0.45 to 0.12 for the local first-person view, and
                // both values are scaled by fade.
                Fx.SetLine(rings[r], new Color(0.75f, 1f, 0.85f, 1f), (firstPerson ? 0.12f : 0.45f) * fade, 0.04f);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // Growing, pulsing glow in front of the user's chest while an attack
    // charges.
    internal class LugiaChargeFx : MonoBehaviour
    {
        Pawn pawn;
        float seconds;
        float t;
        Material mat;
        Transform ball;
        ParticleSystem sparks;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // Charge time is clamped to 0.1–5 s.
            this.seconds = Mathf.Clamp(seconds, 0.1f, 5f);
            mat = Fx.Tinted(new Color(1f, 0.85f, 0.45f, 0.25f));
            ball = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, mat).transform;
            sparks = Fx.NewParticles(transform, "sparks", 200);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null)
                Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            // Lives 0.1 s past the charge time, so the ball holds its full size briefly before it
            // goes.
            if (pawn == null || t >= seconds + 0.1f)
            {
                Destroy(gameObject);
                return;
            }
            float k = Mathf.Clamp01(t / seconds);
            Vector3 pos = pawn.transform.position + Vector3.up * 1f;
            transform.position = pos;
            bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            // Grows linearly from 0.6 to 2.2; halfway through a 2 s charge (t = 1) it is 1.4.
            ball.localScale = Vector3.one * Mathf.Lerp(0.6f, 2.2f, k);
            // The pulse factor swings between 0.2 and 1.0 at 30 rad/s, so alpha ranges 0.044–0.22
            // in third person and 0.012–0.06 in first person.
            Fx.SetColor(mat, new Color(1f, 0.85f, 0.45f, (firstPerson ? 0.06f : 0.22f) * (0.6f + 0.4f * Mathf.Sin(t * 30f))));
            // Sparks stream inward at the focal point.
            for (int i = 0; i < 4; i++)
            {
                // Velocity is this offset reversed and multiplied by 2.5, so each spark heads
                // straight at pos from 1.5–2.5 units away.
                Vector3 offset = Random.onUnitSphere * Random.Range(1.5f, 2.5f);
                Fx.Emit(sparks, pos + offset, -offset * 2.5f, Random.Range(0.05f, 0.12f), 0.4f, Color.Lerp(Fx.LugiaSky, Color.white, Random.value));
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // The material belongs to this component and is destroyed with it.
            if (mat != null)
                Destroy(mat);
        }
    }

    // A beam between two points with embers scattered along it, plus a flash
    // and a ground ring at the far end. The beam fades out over Life.
    internal class LugiaDiveFx : MonoBehaviour
    {
        LineRenderer outer;
        LineRenderer inner;
        float t;
        const float Life = 0.8f;

        public void Init(Vector3 from, Vector3 to)
        {
            // Both endpoints are raised 1 unit above the given points.
            Vector3 a = from + Vector3.up * 1f;
            Vector3 b = to + Vector3.up * 1f;
            outer = Fx.NewLine(transform, "outer");
            outer.sharedMaterial = Fx.SoftLine;
            outer.SetPosition(0, a);
            outer.SetPosition(1, b);
            inner = Fx.NewLine(transform, "inner");
            inner.sharedMaterial = Fx.SoftLine;
            inner.SetPosition(0, a);
            inner.SetPosition(1, b);

            ParticleSystem ps = Fx.NewParticles(transform, "embers", 300, -0.15f);
            float dist = Vector3.Distance(a, b);
            // Eight embers per unit of beam, clamped to 10–200: a 5-unit beam gets 40, a 0.5-unit
            // one 10, a 40-unit one 200.
            int n = Mathf.Clamp((int)(dist * 8f), 10, 200);
            for (int i = 0; i < n; i++)
            {
                Vector3 p = Vector3.Lerp(a, b, Random.value) + Random.insideUnitSphere * 0.6f;
                Fx.Emit(ps, p, Random.insideUnitSphere * 1.5f + Vector3.up * 0.5f, Random.Range(0.06f, 0.18f), Random.Range(0.4f, 1f), Color.Lerp(Fx.LugiaSky, new Color(1f, 0.45f, 0.15f), Random.value));
            }
            ToshiroKit.Flash(b, 1.6f, new Color(1f, 0.9f, 0.6f, 0.6f), 0.4f);
            // Uses the unraised target, so the ring sits just above the ground point.
            ToshiroKit.Ring(to + Vector3.up * 0.1f, 0.3f, 3.5f, Fx.LugiaSky, 0.25f, 0.5f, Vector3.zero);
        }

        void Update()
        {
            t += Time.deltaTime;
            // Goes from 1 to 0 over Life; at t = 0.4 every scaled argument below is halved.
            float fade = 1f - Mathf.Clamp01(t / Life);
            Fx.SetLine(outer, Fx.LugiaSky, 0.6f * fade, 1.4f * fade);
            Fx.SetLine(inner, Color.white, fade, 0.35f * fade);
            // The object stays 0.6 s after the beam reaches zero, keeping the embers parented
            // under it a little longer.
            if (t >= Life + 0.6f)
                Destroy(gameObject);
        }
    }
}
