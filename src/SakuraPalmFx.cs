/*
 * Draws a healing effect for one spell. Begin creates it and Stop fades it, and a static
 * dictionary keyed by Spell keeps one live effect per spell. Init builds everything under one
 * GameObject: two glowing hand spheres with lights, a target light, two line renderers and a
 * particle system. LateUpdate then recomputes all positions each frame from the caster's hands and
 * the target's chest. Alpha rises over 0.25 s, and after FadeOut records the release time it falls
 * over 0.4 s. The object then destroys itself, and OnDestroy clears its dictionary entry and its
 * material.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Visual for the Sakura Palm. The caster gets two small green-glowing
    // hands (the marks), and a ribbon of the same glow spirals from between
    // those hands to the target's chest. The points are computed by hand every
    // frame because the hands and the target keep moving.
    internal class SakuraPalmFx : MonoBehaviour
    {
        /// <summary>
        /// Maps each spell to its live effect. OnDestroy removes an entry only while it still
        /// points at the dying instance, so a replaced effect that dies late doesn't evict its
        /// successor.
        /// </summary>
        private static readonly Dictionary<Spell, SakuraPalmFx> Active = new Dictionary<Spell, SakuraPalmFx>();

        /// <summary>
        /// Vertex count of both lines and the length of pts. The spiral divides by StreamPoints -
        /// 1, so the value must stay at least 2.
        /// </summary>
        private const int StreamPoints = 18;

        private Spell spell;
        private Pawn caster;
        private Pawn target;
        private float duration;

        /// <summary>
        /// Seconds since Init, summed from Time.deltaTime. Fades, pulse and spiral phase all run on
        /// this local clock.
        /// </summary>
        private float t;
        private float stopAt = -1f; // time of release; negative while held

        private Transform handL;
        private Transform handR;
        private Light lightL;
        private Light lightR;
        private Light targetLight;
        private LineRenderer stream;
        private LineRenderer core;
        private ParticleSystem motes;
        private Material glowMat;
        /// <summary>
        /// Reused buffer for the spiral; stream and core both take it, so the two lines follow the
        /// same path.
        /// </summary>
        private readonly Vector3[] pts = new Vector3[StreamPoints];

        public static void Begin(Spell spell, Pawn caster, Pawn target, float duration)
        {
            SakuraPalmFx old;
            // A second Begin for the same spell removes the previous effect at once instead of
            // fading it.
            if (Active.TryGetValue(spell, out old) && old != null)
            {
                // Unity destroys at the end of the frame. By then Active already points at the new
                // effect, so the old one's OnDestroy leaves the entry alone.
                Destroy(old.gameObject);
            }

            var go = new GameObject("MOD_SakuraPalm");
            var fx = go.AddComponent<SakuraPalmFx>();
            fx.Init(spell, caster, target, duration);
            Active[spell] = fx;
        }

        // Spell released: let the marks and the ribbon fade out on their own.
        public static void Stop(Spell spell)
        {
            SakuraPalmFx fx;
            if (spell != null && Active.TryGetValue(spell, out fx) && fx != null)
            {
                fx.FadeOut();
            }
        }

        private void Init(Spell spell, Pawn caster, Pawn target, float duration)
        {
            this.spell = spell;
            this.caster = caster;
            this.target = target;
            // Clamped so the automatic fade (duration + 1.5 s in LateUpdate) comes at least 2 s
            // after start; a duration of 0 becomes 0.5 and fades once t > 2.
            this.duration = Mathf.Max(0.5f, duration);

            // A material owned by this effect alone. LateUpdate recolours it every frame and
            // OnDestroy destroys it.
            glowMat = Fx.Tinted(new Color(0.6f, 1f, 0.65f, 0.6f));

            handL = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.13f, Vector3.zero, glowMat).transform;
            handR = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.13f, Vector3.zero, glowMat).transform;
            lightL = Fx.AddLight(handL.gameObject, Fx.SakuraHealGreen, 2.2f);
            lightR = Fx.AddLight(handR.gameObject, Fx.SakuraHealGreen, 2.2f);

            var tgo = new GameObject("targetGlow");
            tgo.transform.SetParent(transform, false);
            // Starts at this object's origin; LateUpdate moves it to the target's chest each
            // frame.
            targetLight = Fx.AddLight(tgo, Fx.SakuraHealGreen, 3.5f);

            stream = Fx.NewLine(transform, "stream");
            stream.sharedMaterial = Fx.SoftLine;
            stream.positionCount = StreamPoints;
            core = Fx.NewLine(transform, "core");
            core.positionCount = StreamPoints;

            motes = Fx.NewParticles(transform, "motes", 500, -0.06f);
        }

        private void FadeOut()
        {
            // Only the first call records the release time. Repeated Stop calls, or the per-frame
            // caster check, can't restart the 0.4 s fade.
            if (stopAt < 0f)
            {
                stopAt = t;
            }
        }

        /// <summary>
        /// Finds a chest point in one of three ways. In first person it estimates below and in
        /// front of the look origin; otherwise it uses the Chest bone; if that bone is missing, it
        /// uses 1.15 units above the feet, scaled. A null pawn gives this object's position.
        /// </summary>
        private Vector3 Chest(Pawn p)
        {
            if (p == null)
            {
                return transform.position;
            }
            if (Bones.InFirstPerson(p))
            {
                // Height scale is clamped to 0.2..3. At a scale of 2 the point sits 0.9 units
                // below the look origin.
                var s = Mathf.Clamp(p.transform.lossyScale.y, 0.2f, 3f);
                return p.LookOrigin - Vector3.up * 0.45f * s + Bones.Facing(p) * 0.2f;
            }
            var chest = Bones.Get(p, HumanBodyBones.Chest);
            if (chest == null)
            {
                var s = Mathf.Clamp(p.transform.lossyScale.y, 0.2f, 3f);
                return p.transform.position + Vector3.up * 1.15f * s;
            }
            return chest.position;
        }

        private void LateUpdate()
        {
            var dt = Time.deltaTime;
            t += dt;

            // Two fade triggers besides Stop: the caster is gone, or the spell ran 1.5 s past its
            // duration (4.5 s for a 3 s duration).
            if (caster == null || (stopAt < 0f && t > duration + 1.5f))
            {
                FadeOut();
            }

            // After release, alpha = 1 - (t - stopAt) / 0.4, so 0.2 s after release gives 0.5.
            var alpha = stopAt < 0f
                ? Mathf.Clamp01(t / 0.25f)
                : 1f - Mathf.Clamp01((t - stopAt) / 0.4f);

            if (stopAt >= 0f && alpha <= 0f)
            {
                Destroy(gameObject);
                return;
            }
            // Without a caster no hand positions can be read, so the effect only runs down its
            // fade.
            if (caster == null)
            {
                return;
            }

            var s = Mathf.Clamp(caster.transform.lossyScale.y, 0.2f, 3f);
            var hl = Bones.Hand(caster, true);
            var hr = Bones.Hand(caster, false);
            // Swings between 0.7 and 1.0 and scales the hand size and all three lights.
            var pulse = 0.85f + 0.15f * Mathf.Sin(t * 9f);

            handL.position = hl;
            handR.position = hr;
            // Alpha is part of the scale, so the marks also shrink to nothing while fading.
            handL.localScale = handR.localScale = Vector3.one * 0.13f * s * pulse * alpha;
            Fx.SetColor(glowMat, new Color(0.6f, 1f, 0.65f, 0.6f * alpha));
            if (lightL != null)
            {
                lightL.intensity = 1.5f * alpha * pulse;
            }
            if (lightR != null)
            {
                lightR.intensity = 1.5f * alpha * pulse;
            }

            var grip = (hl + hr) * 0.5f;
            // With no target the caster's chest is used, so the target light and the inward motes
            // still have an endpoint.
            var targetChest = Chest(target != null ? target : caster);
            // Self-casting counts as having no target, and the ribbon is hidden.
            var noTarget = target == null || target == caster;
            if (!noTarget)
            {
                // Perpendicular frame to spiral around.
                var dir = targetChest - grip;
                // The cross product with up nears zero when aiming straight up or down, so right
                // becomes the fallback axis. perp2 then completes a frame perpendicular to dir.
                var perp1 = Vector3.Cross(dir.normalized, Vector3.up);
                if (perp1.sqrMagnitude < 0.001f)
                {
                    perp1 = Vector3.right;
                }
                perp1.Normalize();
                var perp2 = Vector3.Cross(perp1, dir.normalized);

                // u runs from 0 to 1 along the line, and the sine envelope pins both ends to the
                // grip and the chest. Both offset phases move with t, so the twist travels. Each
                // axis peaks at 0.07 units (at scale 1) at u = 0.5.
                for (var i = 0; i < StreamPoints; i++)
                {
                    var u = i / (float)(StreamPoints - 1);
                    var envelope = Mathf.Sin(u * Mathf.PI); // 0 at both ends
                    var offset = perp1 * Mathf.Sin(u * 9f - t * 7f) + perp2 * Mathf.Cos(u * 7f - t * 5f);
                    pts[i] = grip + dir * u + offset * 0.07f * envelope * s;
                }
                stream.SetPositions(pts);
                core.SetPositions(pts);
                Fx.SetLine(stream, Fx.SakuraHealGreen, 0.55f * alpha, 0.18f * s);
                Fx.SetLine(core, new Color(0.85f, 1f, 0.88f, 1f), 0.8f * alpha, 0.03f * s);
            }
            else
            {
                // Zero alpha and zero width hide both lines without disabling them.
                Fx.SetLine(stream, Fx.SakuraHealGreen, 0f, 0f);
                Fx.SetLine(core, Fx.SakuraHealGreen, 0f, 0f);
            }

            if (targetLight != null)
            {
                targetLight.transform.position = targetChest;
                targetLight.intensity = 1.6f * alpha * pulse;
            }

            // Once released, no new particles spawn; existing ones live out their lifetime.
            if (stopAt >= 0f)
            {
                return;
            }

            // Particles drifting up off the marks and along the stream.
            if (Random.value < dt * 30f)
            {
                // The chance per frame is dt * 30, about 0.5 at 60 fps, which gives roughly 30
                // hand motes per second.
                var from = Random.value < 0.5f ? hl : hr;
                Fx.Emit(motes,
                    from + Random.insideUnitSphere * 0.08f * s,
                    Random.insideUnitSphere * 0.25f + Vector3.up * 0.15f,
                    Random.Range(0.03f, 0.06f) * s, Random.Range(0.35f, 0.6f),
                    Random.value < 0.7f ? Fx.SakuraHealGreen : Color.white);
            }
            if (Random.value < dt * 26f)
            {
                // Each mote flies from its start to `targetChest` within its
                // 0.45 s lifetime. Without a target it starts at either hand,
                // otherwise at the grip midpoint.
                var from = noTarget ? (Random.value < 0.5f ? hl : hr) : grip;
                // Speed is the distance divided by the lifetime, so a chest 0.9 units away gives 2
                // units/s.
                var toEnd = (targetChest - from) / 0.45f;
                Fx.Emit(motes, from + Random.insideUnitSphere * 0.05f * s,
                    toEnd,
                    Random.Range(0.035f, 0.07f) * s, 0.45f, Fx.SakuraHealGreen);
            }
            if (Random.value < dt * 14f)
            {
                // About 14 rising motes per second around the target's body, or the caster's with
                // no target. None spawn while that pawn is viewed in first person.
                var who = target != null ? target : caster;
                if (!Bones.InFirstPerson(who))
                {
                    var jitter = Random.insideUnitCircle * 0.45f * s;
                    Fx.Emit(motes, who.transform.position + new Vector3(jitter.x, Random.Range(0.1f, 1.6f) * s, jitter.y),
                        Vector3.up * Random.Range(0.3f, 0.8f), Random.Range(0.04f, 0.08f) * s, Random.Range(0.6f, 1f),
                        Fx.SakuraHealGreen);
                }
            }
        }

        private void OnDestroy()
        {
            SakuraPalmFx fx;
            if (spell != null && Active.TryGetValue(spell, out fx) && fx == this)
            {
                Active.Remove(spell);
            }

            // Destroyed here because Init created it for this effect only.
            if (glowMat != null)
            {
                Destroy(glowMat);
            }
        }
    }
}
