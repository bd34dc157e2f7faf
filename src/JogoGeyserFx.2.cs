/*
 * Runs one lava geyser at a fixed point in three timed phases. Init builds a warning disc, a
 * hidden column, two particle systems and a light. Update grows and pulses the disc until t
 * reaches delay. Erupt then runs exactly once, showing the column and throwing out the burst.
 * After that, Update drives the column's rise and fall and the cooling hole until delay + 1.8
 * seconds, when the object destroys itself. OnDestroy frees every material collected in mats.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>A patch of ground that suddenly erupts: a glowing crack opens wide first, the
    /// lava bursts up out of it in a column with a puff of smoke, then the hole runs out of
    /// heat and goes dark.</summary>
    internal class JogoGeyserFx : MonoBehaviour
    {
        private Vector3 at;
        private float delay;
        private float radius;
        private FMODUnity.EventReference sound;
        private float t;
        private bool erupted;
        private Transform warn, column;
        private ParticleSystem spray, smoke;
        private Light lamp;
        private readonly List<Material> mats = new List<Material>();
        private Material warnMat, columnMat;

        public void Init(Vector3 at, float delay, float radius, FMODUnity.EventReference sound)
        {
            this.at = at;
            // The clamp keeps delay above zero, so the warning's t / delay never divides by zero.
            this.delay = Mathf.Clamp(delay, 0.05f, 3f);
            this.radius = Mathf.Clamp(radius, 0.5f, 8f);
            this.sound = sound;
            transform.position = at;

            // Both lava materials go through the shared mats list, which OnDestroy walks to
            // destroy each material.
            warnMat = JogoLook.Lava(mats, 1.5f);
            columnMat = JogoLook.Lava(mats, 3f);
            warn = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.05f, new Vector3(0.01f, 0.004f, 0.01f), Vector3.zero, warnMat).transform;
            column = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.01f, 0.01f, 0.01f), Vector3.zero, columnMat).transform;
            // The column stays hidden through the warning; Erupt is the only place that turns it
            // on.
            column.gameObject.SetActive(false);

            spray = Fx.NewParticles(transform, "spray", 200, 1.3f);
            smoke = Fx.NewParticles(transform, "smoke", 60, -0.05f);
            lamp = Fx.AddLight(gameObject, Fx.JogoLava, this.radius * 3f);
            lamp.intensity = 0.4f;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The lifetime is tied to delay. With delay 1, the object is destroyed at t = 2.8,
            // which is 1.8 seconds after the eruption.
            if (t >= delay + 1.8f) { Destroy(gameObject); return; }

            if (!erupted)
            {
                // The warning: a pulsing crack of dull light swells and brightens before it opens.
                float k = Mathf.Clamp01(t / delay);
                // With radius 4 and k = 0.5, the base size is Lerp(0.3, 3.6, 0.5) = 1.95, and the
                // sine term wobbles it by ±8% at a fast pulse.
                float s = Mathf.Lerp(0.3f, radius * 0.9f, k) * (1f + 0.08f * Mathf.Sin(t * 30f));
                if (warn != null) warn.localScale = new Vector3(s, 0.004f, s);
                JogoLook.Glow(warnMat, Fx.JogoLava, 1f + 1.5f * k);
                if (lamp != null) lamp.intensity = 0.4f + 1.6f * k;
                // The per-frame chance of dt * 25 gives about 25 drips a second while dt stays
                // under 0.04. Above that, the chance reaches 1 and caps at one drip per frame.
                if (UnityEngine.Random.value < dt * 25f)
                {
                    Vector2 p = UnityEngine.Random.insideUnitCircle * s * 0.45f;
                    Fx.Emit(spray, at + new Vector3(p.x, 0.08f, p.y), Vector3.up * UnityEngine.Random.Range(0.8f, 2f),
                        UnityEngine.Random.Range(0.06f, 0.14f), UnityEngine.Random.Range(0.25f, 0.45f), Fx.JogoLavaCore);
                }
                // After Erupt sets erupted, the return means the column branch first runs on the
                // next frame.
                if (t >= delay) Erupt();
                return;
            }

            // The column: a fast push up out of the ground, then it holds, falls away and
            // thins, and the vent cools until the hole is dark again.
            float since = t - delay;
            // At since = 0.15 the column is full height (4.5). At since = 0.8, fall is 0.5 and
            // height is 2.25. From since = 1.1 on, height is 0.
            float rise = Mathf.Clamp01(since / 0.15f);
            float fall = Mathf.Clamp01((since - 0.5f) / 0.6f);
            float height = 4.5f * rise * (1f - fall);
            float width = radius * 0.45f * (1f - 0.5f * fall);
            if (column != null)
            {
                // The primitive cylinder is two units tall, so half the height in scale and in
                // position keeps its base on the ground. The 0.01 floor avoids a zero scale.
                column.localScale = new Vector3(width, Mathf.Max(0.01f, height * 0.5f), width);
                column.localPosition = Vector3.up * height * 0.5f;
            }
            if (warn != null)
            {
                // The hole holds at 0.9 × radius until 0.6 s after the eruption, then shrinks
                // linearly over 0.8 s down to 0.01.
                float hole = radius * 0.9f * (1f - Mathf.Clamp01((since - 0.6f) / 0.8f)) + 0.01f;
                warn.localScale = new Vector3(hole, 0.004f, hole);
            }
            JogoLook.Glow(columnMat, Fx.JogoLavaCore, 3f * (1f - fall) + 0.3f);
            // This is frame-rate-independent easing. It pulls the intensity down from the 6 set in
            // Erupt toward 2 × (1 − fall).
            if (lamp != null) lamp.intensity = Mathf.Lerp(lamp.intensity, 2f * (1f - fall), 1f - Mathf.Exp(-dt * 5f));

            // Lava thrown up around the top of the column.
            if (height > 0.5f && UnityEngine.Random.value < dt * (JogoLook.CameraNear(at, 1.5f, 4.5f) ? 6f : 30f))
            {
                Fx.Emit(spray, at + Vector3.up * height,
                    UnityEngine.Random.insideUnitSphere * 2.5f + Vector3.up * UnityEngine.Random.Range(1f, 3f),
                    UnityEngine.Random.Range(0.12f, 0.25f), UnityEngine.Random.Range(0.5f, 0.9f),
                    UnityEngine.Random.value < 0.4f ? Fx.JogoLavaCore : Fx.JogoLava);
            }
        }

        private void Erupt()
        {
            erupted = true;
            if (column != null) column.gameObject.SetActive(true);
            Fx.PlaySound(sound, at);
            Fx.Shake(at, 10f, 0.35f);
            bool near = JogoLook.CameraNear(at, 1.5f, 4.5f);
            // When CameraNear is true, the burst drops from 50 droplets to 10, and the loop below
            // emits no smoke.
            int burst = near ? 10 : 50;
            for (int i = 0; i < burst; i++)
            {
                Fx.Emit(spray, at + UnityEngine.Random.insideUnitSphere * 0.3f,
                    UnityEngine.Random.insideUnitSphere * 3f + Vector3.up * UnityEngine.Random.Range(7f, 13f),
                    UnityEngine.Random.Range(0.12f, 0.3f), UnityEngine.Random.Range(0.9f, 1.5f),
                    UnityEngine.Random.value < 0.4f ? Fx.JogoLavaCore : UnityEngine.Random.value < 0.75f ? Fx.JogoLava : Fx.JogoFlameRed);
            }
            for (int i = 0; i < (near ? 0 : 14); i++)
            {
                Fx.Emit(smoke, at + UnityEngine.Random.insideUnitSphere * 0.5f + Vector3.up,
                    Vector3.up * UnityEngine.Random.Range(1.5f, 3f) + UnityEngine.Random.insideUnitSphere,
                    UnityEngine.Random.Range(0.8f, 1.4f), UnityEngine.Random.Range(1.2f, 2f), Fx.JogoSmoke);
            }
            if (lamp != null) lamp.intensity = 6f;
        }

        private void OnDestroy() { foreach (var m in mats) if (m != null) Destroy(m); }
    }
}
