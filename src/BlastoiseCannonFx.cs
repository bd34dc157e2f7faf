/*
 * Animates a two-jet water attack around the caster on a fixed timeline. Init builds two barrel
 * models, an outer and a core line per jet and one spray particle system, and ties destruction to
 * round start and end. Each Update recomputes the muzzles from the caster and the aim. It grows
 * the barrels over the first .35s, then fires both jets for the given seconds, with a one-time
 * impact sound, a shake and a looping stream sound. After that it shrinks the barrels and destroys
 * the object. StartLoop and StopLoop own the looping audio instance.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using YAPYAP;
using Debug = UnityEngine.Debug;

namespace JujutsuWand
{
    // Caster-side jet animation: barrels grow out at both muzzles, water
    // streams from both muzzles to the aim point, impacts splash there.
    internal class BlastoiseCannonFx : MonoBehaviour
    {
        /// <summary>
        /// Points per jet line, shared by the outer and core renderers.
        /// </summary>
        private const int Segments = 16;

        private Transform caster;

        private Vector3 endL;

        private Vector3 endR;

        private float seconds;

        private EventReference impact;

        private float t;

        private Transform barrels;

        private Transform barrelL;

        private Transform barrelR;

        private ParticleSystem spray;

        private float nextSpray;

        /// <summary>
        /// Latches the one-time impact sound, shake and loop start so they happen only on the first
        /// firing frame.
        /// </summary>
        private bool fired;

        private EventInstance loop;

        /// <summary>
        /// True only while loop holds a valid instance that StopLoop still has to stop and release.
        /// </summary>
        private bool looping;

        void Kill()
        {
            // Unity's overloaded null check: a round event that arrives after this component is
            // destroyed returns here instead of touching gameObject.
            if (this == null)
                return;

            UnityEngine.Object.Destroy(gameObject);
        }

        public void Init(
            Transform caster,
            Vector3 endL,
            Vector3 endR,
            float seconds,
            EventReference impact)
        {
            this.caster = caster;
            this.endL = endL;
            this.endR = endR;
            this.seconds = seconds;
            this.impact = impact;

            var metal = Fx.MahitoMat(Fx.BlastoiseMetal, 0.05f);
            var dark = Fx.MahitoMat(new Color(0.06f, 0.08f, 0.12f, 1f), 0f);

            barrels = new GameObject("barrels").transform;
            barrels.SetParent(transform, false);

            // Barrels are built only when the metal material exists. Update checks barrelL for
            // null to match.
            if (metal != null)
            {
                barrelL = Barrel(metal, dark);
                barrelR = Barrel(metal, dark);
            }

            for (var i = 0; i < 2; i++)
            {
                outers[i] = Fx.NewLine(transform, "outer" + i);
                outers[i].positionCount = Segments;
                outers[i].sharedMaterial = Fx.SoftLine;

                cores[i] = Fx.NewLine(transform, "core" + i);
                cores[i].positionCount = Segments;
                cores[i].sharedMaterial = Fx.SoftLine;
            }

            spray = Fx.NewParticles(transform, "spray", 500, 0.9f);

            // Unsubscribed in OnDestroy so the static events stop calling into a destroyed effect.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        // Fat copper tube lying along +z with a dark throat at its mouth.
        Transform Barrel(Material metal, Material dark)
        {
            var b = new GameObject("barrel").transform;
            b.SetParent(barrels, false);

            // Body tube: a cylinder turned 90 degrees about x so that its length runs along local
            // z.
            Fx.Part(
                b,
                PrimitiveType.Cylinder,
                new Vector3(0f, 0f, .2f),
                new Vector3(.26f, .35f, .26f),
                new Vector3(90f, 0f, 0f),
                metal);

            Fx.Part(
                b,
                PrimitiveType.Cylinder,
                new Vector3(0f, 0f, .55f),
                new Vector3(.32f, .04f, .32f),
                new Vector3(90f, 0f, 0f),
                metal);

            // Dark disc just past the rim at z .55, added only when its material exists.
            if (dark != null)
                Fx.Part(
                    b,
                    PrimitiveType.Cylinder,
                    new Vector3(0f, 0f, .57f),
                    new Vector3(.2f, .02f, .2f),
                    new Vector3(90f, 0f, 0f),
                    dark);

            // The barrel starts invisible; Update scales it up from zero.
            b.localScale = Vector3.zero;

            return b;
        }

        void Update()
        {
            t += Time.deltaTime;

            var fireStart = .35f;
            // Timeline with seconds = 2: barrels extend from 0 to .35, jets fire from .35 to 2.35,
            // barrels shrink from 2.35 to 2.75, and the object is destroyed once t passes 2.95.
            var end = fireStart + seconds;

            if (caster == null || t > end + .6f)
            {
                Destroy(gameObject);
                return;
            }

            var origin = caster.position + Vector3.up * 1.6f;
            // Aims at the midpoint of the two jet ends. If that midpoint sits on the origin point,
            // the caster's facing is used instead.
            var to = (endL + endR) * .5f - origin;

            var dir = to.sqrMagnitude > .0001f
                ? to.normalized
                : caster.forward;

            BlastoiseCannon.Muzzles(caster, dir, out var posL, out var posR);

            var extend = Mathf.Clamp01(t / fireStart);

            var retract = t > end
                ? 1f - Mathf.Clamp01((t - end) / .4f)
                : 1f;

            // Both factors run between 0 and 1. Barrels reach full size at .35s and return to zero
            // .4s after firing ends.
            var sz = extend * retract;
            var rotation = Quaternion.LookRotation(dir);

            if (barrelL != null)
            {
                // Set back .55 along the aim, so the barrel mouth, built at local z .55, lands on
                // the muzzle at full scale.
                barrelL.position = posL - dir * .55f;
                barrelL.rotation = rotation;
                barrelL.localScale = Vector3.one * sz;

                barrelR.position = posR - dir * .55f;
                barrelR.rotation = rotation;
                barrelR.localScale = Vector3.one * sz;
            }

            var on = t >= fireStart && t < end;

            if (on && !fired)
            {
                fired = true;

                Fx.PlaySound(impact, posL);
                Fx.Shake(posL, 8f, .5f);
                StartLoop(posL);
            }

            // Stops the stream sound once, after firing has ended.
            if (!on && looping && t >= end)
                StopLoop();

            Jet(0, posL, endL, on);
            Jet(1, posR, endR, on);
        }

        // Churning bundles of lines: a thick wobbling outer stream and a
        // tighter inner core.
        void Jet(int i, Vector3 from, Vector3 to, bool on)
        {
            var core = cores[i];
            var outer = outers[i];

            // Also runs before firing starts, so widths shrink by 30% each frame until the jets
            // turn on, and again after they stop. The rate depends on the frame rate.
            if (!on)
            {
                core.widthMultiplier *= .7f;
                outer.widthMultiplier *= .7f;
                return;
            }

            var d = to - from;
            // Horizontal direction perpendicular to the jet, used for side-to-side wobble. A
            // vertical jet gives a near-zero cross product, so a fixed axis replaces it.
            var sideways = Vector3.Cross(d, Vector3.up);

            if (sideways.sqrMagnitude < .0001f)
                sideways = Vector3.right;

            sideways.Normalize();

            for (var s = 0; s < Segments; s++)
            {
                var raw = (float) s / (Segments - 1);
                // Wobble grows with raw: it is zero at the muzzle and up to .08 at the target. The
                // + i phase keeps the two jets out of step, and the core gets half the wobble.
                var wob = (sideways * Mathf.Sin(raw * 14f - t * 30f + i) +
                           Vector3.up * Mathf.Cos(raw * 11f - t * 26f)) *
                          .08f * raw;

                outer.SetPosition(s, from + d * raw + wob);
                core.SetPosition(s, from + d * raw + wob * .5f);
            }

            Fx.SetLine(outer, Fx.BlastoiseWater, .75f, .75f);
            Fx.SetLine(core, Fx.BlastoiseFoam, .95f, .3f);

            if (Time.time >= nextSpray)
            {
                // Emits at most one pair per frame, and no more often than every .008s.
                nextSpray = Time.time + .008f;

                // A cone scattering back along the jet splashes high over the
                // target.
                var back = (d.sqrMagnitude > .0001f
                    ? -d.normalized
                    : Vector3.up) + UnityEngine.Random.onUnitSphere * .9f;

                var v = back * UnityEngine.Random.Range(2f, 6f);
                // Forces every splash particle upward, with at least .5 vertical speed.
                v.y = Mathf.Abs(v.y) + .5f;

                Fx.Emit(
                    spray,
                    to,
                    v,
                    UnityEngine.Random.Range(.07f, .16f),
                    UnityEngine.Random.Range(.3f, .6f),
                    UnityEngine.Random.value < .5f
                        ? Fx.BlastoiseWater
                        : Fx.BlastoiseFoam);

                // ...and mist hangs somewhere along the stream.
                Fx.Emit(
                    spray,
                    from + d * UnityEngine.Random.value,
                    UnityEngine.Random.insideUnitSphere * 1.2f,
                    UnityEngine.Random.Range(.04f, .09f),
                    .35f,
                    Fx.BlastoiseFoam);
            }
        }

        void StartLoop(Vector3 at)
        {
            var stream = DagonSounds.Stream;

            if (stream == null)
                return;

            try
            {
                // Plays only when the stream sound has a loop event and an AudioManager service is
                // found. Any exception is logged, not thrown.
                if (!stream.loopEvent.IsNull &&
                    Service.Get(out AudioManager manager))
                {
                    loop = manager.PlayLoopingEvent(
                        stream.loopEvent,
                        at,
                        1f,
                        true,
                        null,
                        true);

                    // An invalid instance leaves looping false, so StopLoop does nothing.
                    looping = loop.isValid();

                    if (looping)
                        loop.setParameterByName("piss str", 1f);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning(
                    "Hydro Cannon sound failed: " + e.Message);
            }
        }

        void StopLoop()
        {
            if (!looping)
                return;

            try
            {
                // Fades the sound out, then releases the instance. Errors here are ignored, and
                // the flag is cleared either way, so each loop is stopped at most once.
                loop.stop(STOP_MODE.ALLOWFADEOUT);
                loop.release();
            }
            catch (Exception)
            {
            }

            looping = false;
        }

        void OnDestroy()
        {
            // Covers destruction mid-fire, including destruction by a round event.
            StopLoop();
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }

        /// <summary>
        /// Index 0 is the left jet and 1 the right, matching the Jet calls in Update.
        /// </summary>
        private readonly LineRenderer[] cores = new LineRenderer[2];

        private readonly LineRenderer[] outers = new LineRenderer[2];

        public BlastoiseCannonFx()
        {
        }
    }
}
