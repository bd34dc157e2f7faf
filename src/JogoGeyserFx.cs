/*
 * Runs one timed lava eruption at a fixed point. Init clamps its inputs, builds a flat warning
 * disc, a hidden column, spray and smoke particles and a light, and Update depends on these
 * fields. Update has two phases split by the erupted flag. Before delay, the disc grows, trembles
 * and glows hotter while small spits rise. When t reaches delay, Erupt runs once, and after that
 * the column shoots up and sinks back. The object destroys itself 1.8 s after the eruption, and
 * OnDestroy then releases the materials gathered in mats.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    // One eruption spot. A rumble and a warning circle first, lava breaks through.
    internal class JogoGeyserFx : MonoBehaviour
    {
        Vector3 at;
        float delay;
        float radius;
        EventReference sound;
        /// <summary>
        /// Seconds since the first Update. The phase switch and the self-destroy are both measured
        /// against this.
        /// </summary>
        float t;
        bool erupted;
        Transform warn;
        Transform column;
        ParticleSystem spray;
        ParticleSystem smoke;
        Light lamp;
        Material warnMat, columnMat;
        /// <summary>
        /// Collects the materials made for this instance so OnDestroy can destroy them with it.
        /// </summary>
        readonly List<Material> mats = new List<Material>();

        public void Init(Vector3 at, float delay, float radius, EventReference sound)
        {
            this.at = at;
            // The lower bound keeps t / delay in Update from dividing by zero. It also caps the
            // whole lifetime at delay + 1.8 s, so at most 4.8 s.
            this.delay = Mathf.Clamp(delay, 0.05f, 3f);
            // The light range is radius * 3, so it stays between 1.5 and 24.
            this.radius = Mathf.Clamp(radius, 0.5f, 8f);
            this.sound = sound;
            transform.position = at;
            warnMat = JogoLook.Lava(mats, 1.5f);
            columnMat = JogoLook.Lava(mats, 3f);

            // The disc starts almost invisible. Update sets its real scale every frame.
            warn = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.05f,
                new Vector3(0.01f, 0.004f, 0.01f), Vector3.zero, warnMat).transform;
            column = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero,
                new Vector3(0.01f, 0.01f, 0.01f), Vector3.zero, columnMat).transform;
            // The column stays hidden until Erupt turns it on.
            column.gameObject.SetActive(false);

            spray = Fx.NewParticles(transform, "spray", 200, 1.3f);
            smoke = Fx.NewParticles(transform, "smoke", 60, -0.05f);

            lamp = Fx.AddLight(gameObject, Fx.JogoLava, this.radius * 3f);
            lamp.intensity = 0.4f;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Destroys the object 1.8 s after the eruption moment.
            if (t >= delay + 1.8f) { Destroy(gameObject); return; }

            if (!erupted)
            {
                // The ground glows hotter and the warning circle trembles.
                float f = Mathf.Clamp01(t / delay);
                // With radius 4 at half the countdown (f = 0.5), Lerp gives 0.3 + 0.5 * (3.6 -
                // 0.3) = 1.95. The sine then wobbles this by ±8%.
                float r = Mathf.Lerp(0.3f, radius * 0.9f, f) * (1f + 0.08f * Mathf.Sin(t * 30f));
                if (warn != null) warn.localScale = new Vector3(r, 0.004f, r);
                JogoLook.Glow(warnMat, Fx.JogoLava, 1f + 1.5f * f);
                if (lamp != null) lamp.intensity = 0.4f + 1.6f * f;
                // Emits about 25 spits a second, since dt * 25 is the chance per frame. Once dt
                // reaches 0.04 the chance is 1, so it emits every frame.
                if (Random.value < dt * 25f)
                {
                    // A Unity cylinder scaled to r has radius r / 2, so 0.45 * r keeps spits just
                    // inside the disc.
                    Vector2 p = Random.insideUnitCircle * r * 0.45f;
                    Fx.Emit(spray, at + new Vector3(p.x, 0.08f, p.y), Vector3.up * Random.Range(0.8f, 2f),
                        Random.Range(0.06f, 0.14f), Random.Range(0.25f, 0.45f), Fx.JogoLavaCore);
                }
                // Erupt runs in the frame the countdown ends, and the return then leaves the
                // column animation for the next frame.
                if (t >= delay) Erupt();
                return;
            }

            // The column shoots up, then thins and sinks back.
            float age = t - delay;
            // The column grows over 0.15 s and fades from 0.5 s to 1.1 s. At age 0.8 s, fade is
            // 0.5, so the height is 4.5 * 1 * 0.5 = 2.25.
            float grow = Mathf.Clamp01(age / 0.15f);
            float fade = Mathf.Clamp01((age - 0.5f) / 0.6f);
            float height = 4.5f * grow * (1f - fade);
            float width = radius * 0.45f * (1f - 0.5f * fade);
            if (column != null)
            {
                // A Unity cylinder is 2 units tall, so a y scale of height * 0.5 plus a lift of
                // height * 0.5 puts the base on the ground. The 0.01 floor keeps the scale from
                // reaching zero.
                column.localScale = new Vector3(width, Mathf.Max(0.01f, height * 0.5f), width);
                column.localPosition = Vector3.up * height * 0.5f;
            }
            if (warn != null)
            {
                // The disc shrinks between 0.6 s and 1.4 s after the eruption. The +0.01 keeps its
                // scale above zero.
                float r = radius * 0.9f * (1f - Mathf.Clamp01((age - 0.6f) / 0.8f)) + 0.01f;
                warn.localScale = new Vector3(r, 0.004f, r);
            }
            JogoLook.Glow(columnMat, Fx.JogoLavaCore, 3f * (1f - fade) + 0.3f);
            // Eases the light toward its target at a rate that does not depend on frame rate. At
            // dt = 1/60 it moves about 8% of the way each frame.
            if (lamp != null) lamp.intensity = Mathf.Lerp(lamp.intensity, 2f * (1f - fade), 1f - Mathf.Exp(-dt * 5f));
            if (height > 0.5f)
            {
                // Emits far fewer sparks (6 instead of 30 per second) when JogoLook.CameraNear
                // reports the camera close.
                if (Random.value < dt * (JogoLook.CameraNear(at, 1.5f, 4.5f) ? 6f : 30f))
                    Fx.Emit(spray, at + Vector3.up * height, Random.insideUnitSphere * 2.5f + Vector3.up * Random.Range(1f, 3f),
                        Random.Range(0.12f, 0.25f), Random.Range(0.5f, 0.9f),
                        Random.value < 0.4f ? Fx.JogoLavaCore : Fx.JogoLava);
            }
        }

        /// <summary>
        /// Runs only once, because Update calls it only while erupted is false and the first line
        /// sets erupted.
        /// </summary>
        void Erupt()
        {
            erupted = true;
            if (column != null) column.gameObject.SetActive(true);
            Fx.PlaySound(sound, at);
            Fx.Shake(at, 10f, 0.35f);
            bool near = JogoLook.CameraNear(at, 1.5f, 4.5f);
            // A near camera gets 10 sparks instead of 50 and no smoke.
            for (int i = 0; i < (near ? 10 : 50); i++)
                Fx.Emit(spray, at + Random.insideUnitSphere * 0.3f, Random.insideUnitSphere * 3f + Vector3.up * Random.Range(7f, 13f),
                    Random.Range(0.12f, 0.3f), Random.Range(0.9f, 1.5f),
                    Random.value < 0.4f ? Fx.JogoLavaCore : Random.value < 0.75f ? Fx.JogoLava : Fx.JogoFlameRed);
            for (int i = 0; i < (near ? 0 : 14); i++)
                Fx.Emit(smoke, at + Random.insideUnitSphere * 0.5f + Vector3.up, Vector3.up * Random.Range(1.5f, 3f) + Random.insideUnitSphere,
                    Random.Range(0.8f, 1.4f), Random.Range(1.2f, 2f), Fx.JogoSmoke);
            // This flash is the start point that the lamp easing in Update brings down toward 2 *
            // (1 - fade).
            if (lamp != null) lamp.intensity = 6f;
        }

        void OnDestroy()
        {
            foreach (Material m in mats) if (m != null) Destroy(m);
        }
    }
}
