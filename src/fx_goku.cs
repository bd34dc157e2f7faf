/*
 * Goku-themed effects, each started by a GokuFx method that creates a new GameObject and adds one
 * component. Each component times itself, through a delayed Destroy or by checking elapsed time in
 * Update. The components that follow a pawn (Kamehameha, aura and bomb charge) end when the pawn
 * is null or dead. Their Init subscribes Kill to RoundEvents.Started and Ended, and OnDestroy
 * unsubscribes it, so a round change also removes them. Kamehameha runs in two phases: an orb
 * grows at the hand, then one GokuKitBeamFx is spawned.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Every entry point returns without creating anything when Fx.LineMaterial is null. Those that
    /// take a pawn or caster also return when it is null.
    /// </summary>
    internal static class GokuFx
    {
        /// <summary>
        /// Shared colour palette used by the effect components below.
        /// </summary>
        public static readonly Color Blue = new Color(0.25f, 0.6f, 1f);
        public static readonly Color White = new Color(0.9f, 0.97f, 1f);
        public static readonly Color Gold = new Color(1f, 0.78f, 0.2f);
        public static readonly Color GoldLight = new Color(1f, 0.95f, 0.6f);
        public static readonly Color Red = new Color(1f, 0.15f, 0.1f);
        public static readonly Color Sky = new Color(0.55f, 0.85f, 1f);

        // 1) Kamehameha: an orb charging at the hand, then a beam with the impact sound.
        public static void Kamehameha(Pawn caster, float charge, float beam, float range, float width, EventReference impact)
        {
            if (Fx.LineMaterial == null || caster == null) return;
            GameObject go = new GameObject("MOD_GokuKame");
            go.AddComponent<GokuKameFx>().Init(caster, charge, beam, range, width, impact);
        }

        // 2) Dragon Fist: glowing coils around the straight path.
        public static void DragonFist(Vector3 from, Vector3 to)
        {
            if (Fx.LineMaterial == null) return;
            GameObject go = new GameObject("MOD_GokuFist");
            go.AddComponent<GokuFistFx>().Init(from, to);
        }

        // 3) Flicker: a pop of light at the feet.
        public static void Flicker(Vector3 at, bool leaving)
        {
            if (Fx.LineMaterial == null) return;
            GameObject go = new GameObject("MOD_GokuFlicker");
            go.AddComponent<GokuFlickerFx>().Init(at, leaving);
        }

        // 4) Aura: flames climbing the player (dimmed in first person; no flame particles there).
        public static void Aura(Pawn pawn, float seconds)
        {
            if (Fx.LineMaterial == null || pawn == null) return;
            GameObject go = new GameObject("MOD_GokuAura");
            // The aura is always red with a light orange.
            go.AddComponent<GokuAuraFx>().Init(pawn, seconds, GokuFx.Red, new Color(1f, 0.55f, 0.35f));
        }

        // 5) Bomb charge: growing blue-white orb forming above the player.
        public static void BombCharge(Pawn pawn, float charge, float radius)
        {
            if (Fx.LineMaterial == null || pawn == null) return;
            GameObject go = new GameObject("MOD_GokuBombCharge");
            go.AddComponent<GokuBombChargeFx>().Init(pawn, charge, radius);
        }

        // 6) Bomb throw: the orb flying from one point to another.
        public static void BombThrow(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            if (Fx.LineMaterial == null) return;
            GameObject go = new GameObject("MOD_GokuBomb");
            go.AddComponent<GokuBombFx>().Init(from, to, travel, radius, impact);
        }
    }

    // ------------------------------------------------------------------

    internal class GokuKameFx : MonoBehaviour
    {
        private Pawn caster;
        private GokuKitOrbFx orb;
        private ParticleSystem inflow;
        /// <summary>
        /// charge and beam are the durations of the two phases in seconds; t is elapsed seconds.
        /// </summary>
        private float charge, beam, range, width, t;
        private bool fired;
        private EventReference impact;

        public void Init(Pawn caster, float charge, float beam, float range, float width, EventReference impact)
        {
            this.caster = caster; this.charge = charge; this.beam = beam;
            this.range = range; this.width = width; this.impact = impact;
            GameObject go = new GameObject("orb");
            go.transform.SetParent(transform, false);
            orb = go.AddComponent<GokuKitOrbFx>().Build(GokuFx.White, GokuFx.Blue, 0.05f);
            inflow = Fx.NewParticles(transform, "inflow", 200, 0f);
            // Any handler added here must be removed in OnDestroy.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>
        /// Unity's overloaded null check skips the Destroy call if this component is already
        /// destroyed.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // Total life is charge plus beam plus a 0.3 s tail.
            if (caster == null || caster.IsDead || t > charge + beam + 0.3f) { Destroy(gameObject); return; }
            Vector3 hand = GokuKitFx.Hand(caster);
            Vector3 aim, fwd;
            PokeAim.Get(caster, out fwd, out aim);
            // The muzzle sits a quarter unit ahead of the hand along the aim. It is recomputed
            // each frame so the orb and inflow follow the caster.
            Vector3 muzzle = hand + aim * 0.25f;
            orb.transform.position = muzzle;

            if (t < charge)
            {
                // Max keeps the divisor above zero.
                float f = t / Mathf.Max(0.01f, charge);
                orb.Resize(Mathf.Lerp(0.05f, width * 0.55f, f));
                // On about 90% of frames one particle starts on a 1.4-unit shell. Its velocity is
                // 2.2 times its offset toward the muzzle, so it would reach the muzzle in about
                // 0.45 s.
                if (inflow != null && Random.value < 0.9f)
                {
                    Vector3 rAt = muzzle + UnityEngine.Random.onUnitSphere * 1.4f;
                    Fx.Emit(inflow, rAt, (muzzle - rAt) * 2.2f, 0.07f, 0.45f,
                        UnityEngine.Random.value < 0.5f ? GokuFx.Sky : GokuFx.White);
                }
            }
            else
            {
                // The beam is created only once. Its start and end are taken from this frame's
                // hand and aim.
                if (!fired)
                {
                    fired = true;
                    GameObject go = new GameObject("beam");
                    go.AddComponent<GokuKitBeamFx>().Init(caster, hand, hand + aim * range, width * 0.5f, beam,
                        GokuFx.Blue, GokuFx.White, false);
                    Fx.PlaySound(impact, hand);
                    // Only the local player's camera is shaken.
                    if (caster.isLocalPlayer) Fx.Shake(hand, 5f, 0.25f);
                }
                // The orb stays at 0.6 width until 0.2 s before the beam ends. It then shrinks to
                // 0.12 width at the end and reaches 0 another 0.05 s later.
                orb.Resize(width * 0.6f * Mathf.Clamp01((charge + beam - t) / 0.25f + 0.2f));
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // ------------------------------------------------------------------

    internal class GokuFistFx : MonoBehaviour
    {
        private const float Life = 0.9f;
        private LineRenderer coil, coil2, core;
        private Vector3 from, to;
        private float t;

        public void Init(Vector3 from, Vector3 to)
        {
            // Both ends are raised 1.1 units above the given points.
            this.from = from + Vector3.up * 1.1f;
            this.to = to + Vector3.up * 1.1f;
            coil = GokuKitFx.Line(transform, "coil", 64, true);
            coil2 = GokuKitFx.Line(transform, "coil2", 64, true);
            core = GokuKitFx.Line(transform, "core", 2, true);
            GokuKitFx.Burst(this.to, GokuFx.Gold, 40, 5f, 0.18f, 0.6f);
            GokuKitFx.Burst(this.to, GokuFx.GoldLight, 20, 2.5f, 0.3f, 0.4f);
            // Removed 1.0 s after creation, just after the fade finishes.
            Destroy(gameObject, Life + 0.1f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // fade stays 1 until 0.4 s, then falls to 0 at 0.9 s.
            float fade = Mathf.Clamp01((Life - t) / 0.5f);
            Vector3 axis = to - from;
            float len = axis.magnitude;
            Vector3 perp1, perp2;
            GokuKitFx.Axes(axis, out perp1, out perp2);
            int n = coil.positionCount;
            // The coil extends from the start to the target over the first 0.15 s.
            float extend = Mathf.Clamp01(t / 0.15f);
            for (int i = 0; i < n; i++)
            {
                float u = (float)i / (n - 1) * extend;
                // The coil winds 1.6 rad per unit of length and spins at 12 rad/s. Its radius
                // tapers to 60% at the far end. The second coil is half a turn out of phase, at
                // 70% radius.
                float a = u * len * 1.6f - t * 12f;
                float r = 0.55f * (1f - u * 0.4f);
                Vector3 p = from + axis * u + (perp1 * Mathf.Cos(a) + perp2 * Mathf.Sin(a)) * r;
                coil.SetPosition(i, p);
                coil2.SetPosition(i, from + axis * u + (perp1 * Mathf.Cos(a + Mathf.PI) + perp2 * Mathf.Sin(a + Mathf.PI)) * r * 0.7f);
            }
            core.SetPosition(0, from);
            core.SetPosition(1, from + axis * extend);
            Fx.SetLine(coil, GokuFx.Gold, fade, 0.22f);
            Fx.SetLine(coil2, GokuFx.GoldLight, fade * 0.8f, 0.12f);
            Fx.SetLine(core, GokuFx.GoldLight, fade * 0.6f, 0.4f);
        }
    }

    // ------------------------------------------------------------------

    internal class GokuFlickerFx : MonoBehaviour
    {
        private const float Life = 0.45f;
        private readonly List<LineRenderer> streaks = new List<LineRenderer>();
        private Vector3 c;
        private bool leaving;
        private float t;

        public void Init(Vector3 at, bool leaving)
        {
            c = at; this.leaving = leaving;
            for (int i = 0; i < 5; i++)
                streaks.Add(GokuKitFx.Line(transform, "streak" + i, 2, true));
            // Removed after 0.5 s, just after Life.
            Destroy(gameObject, 0.5f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Despite its name, fade is progress from 0 to 1 over Life.
            float fade = Mathf.Clamp01(t / Life);
            // When leaving, the flash starts full and drops to 0. When arriving, it rises and
            // falls as a sine wave peaking at 0.225 s.
            float flash = leaving ? (1f - fade) : Mathf.Sin(fade * Mathf.PI);
            for (int i = 0; i < streaks.Count; i++)
            {
                float ang = i * 1.256f + t * 20f;
                // Five streaks, a fifth of a turn apart, spin at 20 rad/s. Their circle of 0.35
                // shrinks when leaving and grows when arriving. Each streak is 2.1 units tall.
                Vector3 off = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * 0.35f * (leaving ? (1f - fade) : fade);
                streaks[i].SetPosition(0, c + off);
                streaks[i].SetPosition(1, c + off + Vector3.up * 2.1f);
                // Streak 0 is white and wider. Each streak has a 20% chance per frame to drop to
                // 0.3 brightness.
                Fx.SetLine(streaks[i], i == 0 ? Color.white : GokuFx.Sky, flash * (Random.value < 0.8f ? 1f : 0.3f), i == 0 ? 0.25f : 0.07f);
            }
        }
    }

    // ------------------------------------------------------------------

    internal class GokuAuraFx : MonoBehaviour
    {
        private Pawn pawn;
        private ParticleSystem flame;
        private LineRenderer[] licks;
        private float until, t;
        private Color color, light;

        public void Init(Pawn pawn, float seconds, Color color, Color light)
        {
            this.pawn = pawn; this.color = color; this.light = light;
            // The duration is clamped to between 0.5 and 120 seconds.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 120f);
            flame = Fx.NewParticles(transform, "flame", 400, -0.3f);
            licks = new LineRenderer[6];
            for (int i = 0; i < licks.Length; i++)
                licks[i] = GokuKitFx.Line(transform, "lick" + i, 8, true);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            // First person applies only to the local player. It quarters the brightness and skips
            // flame particles.
            bool fp = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            Vector3 center = pawn.transform.position;
            // Brightness ramps up over 0.3 s and down over the last second.
            float intensity = (fp ? 0.25f : 1f) * Mathf.Clamp01(t / 0.3f) * Mathf.Clamp01(until - Time.time);
            for (int i = 0; i < licks.Length; i++)
            {
                var lr = licks[i];
                // Six licks sit evenly on a 0.55 ring that turns at 0.7 rad/s. Each point rises up
                // to 2.3 units and leans up to 0.25 inward. It also sways sideways along the
                // tangent (ang + 1.57), more strongly with height.
                float ang = (float)i / licks.Length * Mathf.PI * 2f + t * 0.7f;
                Vector3 origin = center + new Vector3(Mathf.Cos(ang), 0.1f, Mathf.Sin(ang)) * 0.55f;
                for (int k = 0; k < lr.positionCount; k++)
                {
                    float u = (float)k / (lr.positionCount - 1);
                    float sway = Mathf.Sin(t * 9f + i * 2f + u * 4f) * 0.12f * u;
                    Vector3 outward = (center - origin).normalized * (u * 0.25f);
                    lr.SetPosition(k, origin + outward + Vector3.up * (u * 2.3f) + new Vector3(Mathf.Cos(ang + 1.57f), 0f, Mathf.Sin(ang + 1.57f)) * sway);
                }
                // Even and odd licks alternate between the two colours.
                Fx.SetLine(lr, i % 2 == 0 ? color : light, intensity * 0.8f, 0.18f);
            }
            // Two flame particles per frame, so the particle rate follows the frame rate.
            if (flame != null && !fp)
                for (int i = 0; i < 2; i++)
                {
                    Vector3 at = center + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0f, 1.8f), Random.Range(-0.5f, 0.5f));
                    Fx.Emit(flame, at, Vector3.up * UnityEngine.Random.Range(1f, 2.5f), UnityEngine.Random.Range(0.08f, 0.2f), 0.5f,
                        Random.value < 0.6f ? color : light);
                }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // ------------------------------------------------------------------
    // Bomb charge: ball of light growing above the player

    internal class GokuBombChargeFx : MonoBehaviour
    {
        private Pawn pawn;
        private GokuKitOrbFx orb;
        private ParticleSystem motes;
        private float charge, radius, t;

        public void Init(Pawn pawn, float charge, float radius)
        {
            this.pawn = pawn; this.charge = charge; this.radius = radius;
            GameObject go = new GameObject("orb");
            go.transform.SetParent(transform, false);
            orb = go.AddComponent<GokuKitOrbFx>().Build(GokuFx.White, GokuFx.Sky, 0.1f);
            motes = Fx.NewParticles(transform, "motes", 500, 0f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // There is no tail, so the effect ends exactly at the charge time.
            if (pawn == null || pawn.IsDead || t >= charge) { Destroy(gameObject); return; }
            float f = t / Mathf.Max(0.01f, charge);
            // Grows from 0.2 to 1.2 + 0.35*radius; for example, radius 4 gives a final size of
            // 2.6.
            float size = Mathf.Lerp(0.2f, 1.2f + radius * 0.35f, f);
            // Height above the pawn is 2.6 + 0.25*radius; for example, radius 4 gives 3.6.
            Vector3 hand = pawn.transform.position + Vector3.up * (2.6f + radius * 0.25f);
            orb.transform.position = hand;
            orb.Resize(size);
            if (motes != null)
                for (int i = 0; i < 4; i++)
                {
                    // Four motes per frame start 4 to 9 units away. Each moves at 1.1 times its
                    // offset toward the orb, covering it in about 0.9 s.
                    Vector3 at = hand + UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(4f, 9f);
                    Fx.Emit(motes, at, (hand - at) * 1.1f, UnityEngine.Random.Range(0.06f, 0.14f), 0.9f,
                        Random.value < 0.5f ? GokuFx.Sky : GokuFx.White);
                }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
