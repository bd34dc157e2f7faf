/*
 * Drives the looping visuals for a set of water-themed spells. Each MonoBehaviour creates its
 * particle systems and line renderers through Fx when it is set up, then redraws them every frame
 * in Update until a timer expires or the object it follows is gone, and then destroys its own
 * GameObject. Every class adds Kill to RoundEvents.Started and Ended during setup and removes it
 * in OnDestroy, so a round change tears the effect down early. The twister also keeps a static
 * table keyed by id, so later MoveTo calls can steer an instance that is already running.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class GyaradosPumpFx : MonoBehaviour
    {
        private Spell spell;
        private Pawn caster;
        /// <summary>
        /// Absolute Time.time at which the jet starts shutting down.
        /// </summary>
        private float until;
        private float range;
        private ParticleSystem jet;
        private ParticleSystem spray;
        private LineRenderer core;
        /// <summary>
        /// Fractional particle count carried between frames. At 60 fps Update adds about 3.33,
        /// emits 3 jet particles and carries 0.33 into the next frame, so emission stays near 200
        /// per second whatever the frame rate.
        /// </summary>
        private float acc;

        public void Init(Spell spell, Pawn caster, float seconds, float range)
        {
            this.spell = spell;
            this.caster = caster;
            this.range = range;
            // The duration is clamped to 0.2–10 seconds, so a request of 15 gives a 10 second jet.
            until = Time.time + Mathf.Clamp(seconds, 0.2f, 10f);

            jet = Fx.NewParticles(transform, "jet", 600, 0.2f);
            spray = Fx.NewParticles(transform, "spray", 300, 1f);
            core = Fx.NewLine(transform, "core");
            core.sharedMaterial = Fx.SoftLine;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // round event that fires after destruction does nothing.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            // Shutdown stops emission but lets live particles finish. The 1.2 s delayed Destroy
            // gives them time to fade, and disabling the component keeps this branch from running
            // again on later frames.
            if (caster == null || caster.IsDead || Time.time >= until)
            {
                if (jet != null)
                {
                    jet.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                if (spray != null)
                {
                    spray.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                if (core != null)
                {
                    core.enabled = false;
                }
                Destroy(gameObject, 1.2f);
                enabled = false;
                return;
            }

            Vector3 eye;
            Vector3 dir;
            // Aim fills in the eye position and the direction used for both the fallback mouth and
            // the jet.
            CharizardKit.Aim(caster, out eye, out dir);

            // The jet leaves from the wand tip when one is close by, otherwise from just below
            // and in front of the eye.
            Vector3 mouth;
            Vector3 tip;
            Vector3 handMouth = eye + dir * 0.4f + Vector3.down * 0.2f;
            // Because sqrMagnitude is compared with 4, the wand tip is used only when it lies
            // within 2 units of the eye.
            if (PokeAim.WandTip(spell, out tip) && (tip - eye).sqrMagnitude < 4f)
            {
                mouth = tip;
            }
            else
            {
                mouth = handMouth;
            }

            // The drawn length comes from Combat.FreeDistance along dir, given range, 0.3 and the
            // caster's transform. Both the beam line and the particle lifetimes below depend on
            // this value.
            float len = Combat.FreeDistance(mouth, dir, range, 0.3f, caster.transform);
            Vector3 end = mouth + dir * len;
            core.SetPosition(0, mouth);
            core.SetPosition(1, end);
            // The width pulses between 0.25 and 0.35 at 40 radians per second, which makes the
            // stream visibly throb.
            Fx.SetLine(core, Fx.GyaradosWater, 0.75f, 0.3f + 0.05f * Mathf.Sin(Time.time * 40f));

            // Particles are sent fast enough to cover len in about 0.3 s, but never slower than 8.
            // Their lifetime is len / exitSpeed, so they die near the end point: len 12 gives
            // speed 40 and a 0.3 s life, while len 1.2 gives speed 8 and a 0.15 s life.
            float exitSpeed = Mathf.Max(8f, len / 0.3f);
            acc += Time.deltaTime * 200f;
            while (acc >= 1f)
            {
                acc -= 1f;
                Vector3 v = dir * exitSpeed * UnityEngine.Random.Range(0.9f, 1.05f) + UnityEngine.Random.insideUnitSphere * 1.2f;
                Fx.Emit(jet, mouth, v, UnityEngine.Random.Range(0.12f, 0.28f), len / exitSpeed, UnityEngine.Random.value < 0.5f ? Fx.GyaradosFoam : Fx.GyaradosWater);
                // About 40% of jet particles also throw a foam splash from 0.2 before the end
                // point, sent back toward the caster and upward.
                if (UnityEngine.Random.value < 0.4f)
                {
                    Fx.Emit(spray, end - dir * 0.2f, (-dir + UnityEngine.Random.insideUnitSphere * 1.2f + Vector3.up) * UnityEngine.Random.Range(1.5f, 4f), UnityEngine.Random.Range(0.06f, 0.14f), 0.6f, Fx.GyaradosFoam);
                }
            }
        }

        private void OnDestroy()
        {
            // Removing the handlers keeps the static events from holding on to destroyed
            // instances.
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>
    /// Draws two spiralling ribbons, one red and one water-coloured, around a transform, with
    /// rising motes, for up to 120 seconds.
    /// </summary>
    internal class GyaradosDanceFx : MonoBehaviour
    {
        private Transform caster;
        private float until;
        private LineRenderer red;
        private LineRenderer blue;
        private ParticleSystem bits;
        private float t;

        public void Init(Transform caster, float seconds)
        {
            this.caster = caster;
            // The duration is clamped to 0.5–120 seconds.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 120f);
            red = Ribbon("red");
            blue = Ribbon("blue");
            bits = Fx.NewParticles(transform, "bits", 200, -0.3f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private LineRenderer Ribbon(string name)
        {
            LineRenderer line = Fx.NewLine(transform, name);
            line.sharedMaterial = Fx.SoftLine;
            line.positionCount = 30;
            return line;
        }

        private void Kill()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            float left = until - Time.time;
            if (caster == null || left <= 0f)
            {
                Destroy(gameObject);
                return;
            }

            // The strength stays full for the first 2.5 s, then falls linearly to 0.25 by 4 s and
            // holds there. At t = 3.25 the clamp gives 0.5, and the Lerp gives 0.625.
            float fade = Mathf.Lerp(0.25f, 1f, Mathf.Clamp01(1f - (t - 2.5f) / 1.5f));
            Vector3 at = caster.position;
            for (int r = 0; r < 2; r++)
            {
                LineRenderer l = r == 0 ? red : blue;
                for (int i = 0; i < l.positionCount; i++)
                {
                    float a = i / (float)(l.positionCount - 1);
                    // a·4π gives two full turns over the 2.2 unit ribbon height, t·5 spins the
                    // ribbons, and r·π puts the blue ribbon half a turn opposite the red one.
                    float theta = a * Mathf.PI * 4f + t * 5f + r * Mathf.PI;
                    l.SetPosition(i, at + new Vector3(Mathf.Cos(theta) * 0.7f, a * 2.2f, Mathf.Sin(theta) * 0.7f));
                }
                // Multiplying by Clamp01(left) ramps the ribbons out over the final second before
                // the effect is destroyed.
                Fx.SetLine(l, r == 0 ? Fx.GyaradosRed : Fx.GyaradosWater, 0.8f * fade * Mathf.Clamp01(left), 0.07f);
            }
            // This is a per-frame chance, so the mote rate rises with frame rate. It is 50% per
            // frame at full strength and 12.5% once faded.
            if (UnityEngine.Random.value < 0.5f * fade)
            {
                Fx.Emit(bits, at + new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(0f, 2f), UnityEngine.Random.Range(-0.6f, 0.6f)), Vector3.up * 0.8f, 0.08f, 0.6f, UnityEngine.Random.value < 0.5f ? Fx.GyaradosRed : Fx.GyaradosWater);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>
    /// Draws a single ring that expands and rises from a point after a delay, then removes itself.
    /// </summary>
    internal class GyaradosRoarFx : MonoBehaviour
    {
        private Vector3 at;
        private LineRenderer ring;
        private float radius;
        private float delay;
        private float t;

        public void Init(Vector3 at, float radius, float delay)
        {
            this.at = at;
            this.radius = radius;
            this.delay = delay;
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 48;
            // Setting both values to zero keeps the ring invisible until the delay has passed.
            Fx.SetLine(ring, Fx.GyaradosWater, 0f, 0f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            // p runs from 0 to 1 over the 0.6 s after the delay. With delay 0.3 and t = 0.6, p is
            // 0.5: the ring is at half radius, 0.8 above the point, and its value is 0.5.
            float p = Mathf.Clamp01((t - delay) / 0.6f);
            if (t > delay + 0.6f)
            {
                Destroy(gameObject);
                return;
            }
            // Before the delay, p is clamped to 0 and nothing is drawn.
            if (p <= 0f)
            {
                return;
            }
            CharizardKitFx.Circle(ring, at + Vector3.up * (0.4f + p * 0.8f), radius * p, Vector3.right, Vector3.forward, 0.06f, t * 20f);
            Fx.SetLine(ring, Color.Lerp(Fx.GyaradosFoam, Fx.GyaradosWater, p), 1f - p, 0.15f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>
    /// Hovers a two-part water droplet above a target's head, shaking slightly, until the time runs
    /// out or the target is gone.
    /// </summary>
    internal class GyaradosFearFx : MonoBehaviour
    {
        private Transform target;
        private float until;
        private Transform drop;
        private float t;

        public void Init(Transform target, float seconds)
        {
            this.target = target;
            until = Time.time + Mathf.Clamp(seconds, 0.3f, 20f);
            drop = new GameObject("drop").transform;
            drop.SetParent(transform, false);
            Material water = OwnedMaterials.Own(this, Fx.Tinted(new Color(0.5f, 0.8f, 1f, 0.85f)));
            // A sphere with a thin capsule 0.13 above it, both using the same tinted material,
            // forms the drop shape.
            Fx.Part(drop, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.22f, 0.22f, 0.22f), Vector3.zero, water);
            Fx.Part(drop, PrimitiveType.Capsule, new Vector3(0f, 0.13f, 0f), new Vector3(0.1f, 0.12f, 0.1f), Vector3.zero, water);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (target == null || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // Clears the head by sizing for the thing's own bounds rather than assuming a body
            // height.
            float head = 2f;
            Renderer any = target.GetComponentInChildren<Renderer>();
            if (any != null)
            {
                // The height is measured from the first child renderer's world bounds. A top at
                // 1.9 over a target at 0 gives 2.25. The result never drops below 1.2, and it
                // stays at 2 when no renderer is found.
                head = Mathf.Max(1.2f, any.bounds.max.y - target.position.y + 0.35f);
            }
            // The sine term shakes the drop sideways by ±0.03 units at 50 radians per second.
            transform.position = target.position + Vector3.up * head + new Vector3(Mathf.Sin(t * 50f) * 0.03f, 0f, 0f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>
    /// Raises a column of water from a ground point, optionally pinning its top to a rider, and
    /// then collapses it upward.
    /// </summary>
    internal class GyaradosColumnFx : MonoBehaviour
    {
        private Vector3 at;
        private Transform rider;
        private float height;
        private ParticleSystem water;
        private LineRenderer column;
        private float t;

        public void Init(Vector3 at, Transform rider, float height)
        {
            this.at = at;
            this.rider = rider;
            this.height = height;
            water = Fx.NewParticles(transform, "water", 600, 1.2f);
            column = Fx.NewLine(transform, "column");
            column.sharedMaterial = Fx.SoftLine;
            // A one-shot foam ring is spawned at the base when the effect starts.
            CharizardKitFx.Ring(at, 1.8f, 0.6f, Fx.GyaradosFoam, 0.2f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The effect always ends at 2.4 s. Rise time exceeds that once height passes 22, so a
            // very tall column is removed while still rising.
            if (t > 2.4f)
            {
                Destroy(gameObject);
                return;
            }
            // Rise time scales with height, with a minimum of 0.3 s. A height of 5 gives 0.7 s.
            float rise = Mathf.Max(0.3f, height / 10f + 0.2f);
            bool rising = t < rise;
            // While rising, the top follows the rider if there is one; otherwise it climbs toward
            // full height. After the rise it stays at full height above the start point.
            Vector3 top = (rider != null) & rising ? rider.position : at + Vector3.up * height * Mathf.Clamp01(t / rise);
            // After the rise, the bottom slides up to the top over 0.6 s while the line fades out
            // within 0.5 s, so the column drains upward.
            Vector3 bottom = rising ? at : Vector3.Lerp(at, top, Mathf.Clamp01((t - rise) / 0.6f));
            column.SetPosition(0, bottom);
            column.SetPosition(1, top);
            Fx.SetLine(column, Fx.GyaradosWater, rising ? 0.75f : Mathf.Clamp01(1f - (t - rise) * 2f), 0.9f);
            if (rising)
            {
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = Vector3.Lerp(bottom, top, UnityEngine.Random.value) + UnityEngine.Random.insideUnitSphere * 0.4f;
                    Fx.Emit(water, p, Vector3.up * UnityEngine.Random.Range(4f, 9f) + UnityEngine.Random.insideUnitSphere, UnityEngine.Random.Range(0.12f, 0.3f), UnityEngine.Random.Range(0.4f, 0.9f), UnityEngine.Random.value < 0.5f ? Fx.GyaradosFoam : Fx.GyaradosWater);
                }
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    internal class GyaradosTwisterFx : MonoBehaviour
    {
        /// <summary>
        /// Maps a caller-supplied id to its live twister. A second Begin with the same id replaces
        /// the entry, and the older instance keeps running unsteered until its own timer ends.
        /// </summary>
        private static readonly Dictionary<int, GyaradosTwisterFx> Active = new Dictionary<int, GyaradosTwisterFx>();

        private int id;
        private Vector3 pos;
        private Vector3 goal;
        private float until;
        private float radius;
        private LineRenderer[] rings;
        private ParticleSystem water;
        private float t;
        private float nextSound;
        private FMODUnity.EventReference sound;

        public static void Begin(int id, Vector3 at, float seconds, float radius, FMODUnity.EventReference sound)
        {
            // When no line material exists yet, nothing is created and no sound is played.
            if (Fx.LineMaterial == null)
            {
                return;
            }
            GyaradosTwisterFx f = new GameObject("MOD_GyaradosTwister").AddComponent<GyaradosTwisterFx>();
            f.id = id;
            f.pos = at;
            f.goal = at;
            f.until = Time.time + Mathf.Clamp(seconds, 0.5f, 60f);
            f.radius = radius;
            f.sound = sound;
            // The funnel is drawn as nine stacked loops with 24 points each.
            f.rings = new LineRenderer[9];
            for (int i = 0; i < f.rings.Length; i++)
            {
                f.rings[i] = Fx.NewLine(f.transform, "ring" + i);
                f.rings[i].sharedMaterial = Fx.SoftLine;
                f.rings[i].loop = true;
                f.rings[i].positionCount = 24;
            }
            f.water = Fx.NewParticles(f.transform, "water", 700, -0.1f);
            Active[id] = f;
            Fx.PlaySound(sound, at);
            RoundEvents.Started += f.Kill;
            RoundEvents.Ended += f.Kill;
        }

        /// <summary>
        /// Only the goal is set here; Update moves toward it at 8 units per second, so jumps are
        /// smoothed. Unknown or destroyed ids are ignored.
        /// </summary>
        public static void MoveTo(int id, Vector3 at)
        {
            GyaradosTwisterFx f;
            if (Active.TryGetValue(id, out f) && f != null)
            {
                f.goal = at;
            }
        }

        private void Kill()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            float left = until - Time.time;
            // The twister lingers 0.6 s past its end time so it can fade out.
            if (left <= -0.6f)
            {
                Destroy(gameObject);
                return;
            }

            pos = Vector3.MoveTowards(pos, goal, 8f * Time.deltaTime);
            transform.position = pos;

            // The strength ramps in over the first 0.5 s and out over the 0.6 s after the end. At
            // left = −0.3 the second factor is 0.5.
            float fade = Mathf.Clamp01(t / 0.5f) * Mathf.Clamp01((left + 0.6f) / 0.6f);
            float height = 4.5f;
            for (int i = 0; i < rings.Length; i++)
            {
                float a = i / (float)(rings.Length - 1);
                // The radius grows with a squared curve from 0.4 at the base to 0.75·radius at the
                // top. The middle ring (a = 0.5) sits a quarter of the way along that span.
                float r = Mathf.Lerp(0.4f, radius * 0.75f, a * a);
                // The wobble offset is scaled by a, so the base stays anchored and higher loops
                // sway more.
                Vector3 c = pos + Vector3.up * (a * height) + new Vector3(Mathf.Sin(t * 3f + a * 4f), 0f, Mathf.Cos(t * 2.5f + a * 4f)) * 0.25f * a;
                CharizardKitFx.Circle(rings[i], c, r, Vector3.right, Vector3.forward, 0.12f, t * 14f + i);
                Fx.SetLine(rings[i], i % 2 == 0 ? Fx.GyaradosWater : Fx.GyaradosFoam, 0.7f * fade, 0.12f + a * 0.08f);
            }
            if (fade > 0.05f)
            {
                for (int i = 0; i < 8; i++)
                {
                    float a = UnityEngine.Random.value;
                    float theta = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                    float r = Mathf.Lerp(0.4f, radius * 0.75f, a * a);
                    Vector3 p = pos + new Vector3(Mathf.Cos(theta) * r, a * height, Mathf.Sin(theta) * r);
                    // Velocity is tangent to the circle, via (−sinθ, cosθ), with a 0.6 upward
                    // part. Speed goes from 6 at the base to 10 at the top, so the water swirls
                    // and climbs.
                    Vector3 v = new Vector3(-Mathf.Sin(theta), 0.6f, Mathf.Cos(theta)) * (6f + a * 4f);
                    Fx.Emit(water, p, v, UnityEngine.Random.Range(0.1f, 0.25f), 0.35f, UnityEngine.Random.value < 0.5f ? Fx.GyaradosFoam : Fx.GyaradosWater);
                }
            }
            // nextSound starts at zero, so the first Update replays the sound; after that it
            // repeats every 2 s while time remains.
            if (Time.time >= nextSound && left > 0f)
            {
                nextSound = Time.time + 2f;
                Fx.PlaySound(sound, pos);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            GyaradosTwisterFx f;
            // Removing the entry only while it still points to this instance keeps a replaced
            // twister from unregistering its successor.
            if (Active.TryGetValue(id, out f) && f == this)
            {
                Active.Remove(id);
            }
        }
    }
}
