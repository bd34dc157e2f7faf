/*
 * Draws a telegraph under a captured victim: a dark disc and six ink tendrils spiral upward over
 * the pull time. Then it plays a sound once, bursts motes and fades out over 0.8 s. Init must run
 * first. It builds the parts, adds the instance to the static Active list and subscribes End to
 * round start and round end. EndFor lets outside code cancel live instances for an npc id before
 * they erupt; Update then fades them over CancelFade instead. OnDestroy undoes the registration
 * and subscriptions and destroys the pit material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>Visual-only ink-tendril eruption telegraph from a captured victim.</summary>
    internal class ShikamaruGrabFx : MonoBehaviour
    {
        private const int Tendrils = 6;
        private const int Points = 10;
        /// <summary>
        /// Seconds a cancelled telegraph takes to fade out before the object is destroyed.
        /// </summary>
        private const float CancelFade = 0.4f;
        /// <summary>
        /// Every instance between Init and OnDestroy, shared across instances so EndFor can find
        /// them by npc id.
        /// </summary>
        private static readonly List<ShikamaruGrabFx> Active = new List<ShikamaruGrabFx>();

        private Transform target;
        private uint npcId;
        private float pull;
        private FMODUnity.EventReference sound;
        private float t;
        /// <summary>
        /// The value of t when cancelled. A negative value means not cancelled, so this field is
        /// also the cancel flag that Update checks.
        /// </summary>
        private float cancelAt = -1f;
        private bool played;
        /// <summary>
        /// The last known feet, height and radius are kept so the effect goes on drawing at the
        /// victim's last spot if target is destroyed.
        /// </summary>
        private Vector3 lastFeet;
        private float lastHeight = 1.8f;
        private float lastRad = 0.6f;
        private Transform pit;
        private Material pitMat;
        private ParticleSystem motes;
        private readonly List<LineRenderer> lines = new List<LineRenderer>();
        private readonly Vector3[] pts = new Vector3[Points];

        /// <summary>Fade out and skip the eruption for the given victim.</summary>
        public static void EndFor(uint npcId)
        {
            // Iterates a snapshot of the list rather than the list itself.
            foreach (ShikamaruGrabFx fx in Active.ToArray())
            {
                // Erupted or already cancelled instances are skipped, so a second call keeps the
                // first cancel time.
                if (fx != null && fx.npcId == npcId && !fx.played && fx.cancelAt < 0f) fx.cancelAt = fx.t;
            }
        }

        public void Init(Transform target, uint npcId, float pull, FMODUnity.EventReference sound)
        {
            this.target = target;
            this.npcId = npcId;
            this.pull = pull;
            Active.Add(this);
            this.sound = sound;
            lastFeet = target.position;
            // The pit material starts fully transparent; Update sets its alpha every frame.
            pitMat = Fx.Tinted(new Color(0f, 0f, 0f, 0f));
            pit = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.01f, 0.004f, 0.01f),
                Vector3.zero, pitMat).transform;
            for (int i = 0; i < Tendrils; i++)
            {
                LineRenderer lr = Fx.NewLine(transform, "tendril" + i);
                lr.positionCount = Points;
                lr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.2f));
                lines.Add(lr);
            }
            motes = Fx.NewParticles(transform, "motes", 200, -0.2f);
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }

        /// <summary>A paused-time fade would otherwise live through the whole next round.</summary>
        private void End()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Lifetime is pull plus 0.8 s, or CancelFade after a cancel. For example, pull 1.5
            // with no cancel ends at t = 2.3, and a cancel at t = 1 ends at 1.4.
            if (t >= pull + 0.8f || cancelAt >= 0f && t >= cancelAt + CancelFade)
            {
                Destroy(gameObject);
                return;
            }
            if (target != null)
            {
                lastFeet = target.position;
                lastHeight = Fx.ShikamaruHeight(target);
                Bounds b = Transmute.BoundsOf(target.gameObject);
                // The wider horizontal half-extent, clamped to 0.3–2.5, sets the pit and tendril
                // radius.
                lastRad = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z), 0.3f, 2.5f);
            }
            Vector3 feet = Fx.ShikamaruFloor(lastFeet);
            // k is the growth fraction and freezes at cancelAt / pull after a cancel. For example,
            // pull 2 with a cancel at 1 holds k at 0.5.
            float k = Mathf.Clamp01((cancelAt >= 0f ? cancelAt : t) / pull);
            // fade drops from 1 to 0 over CancelFade after a cancel, or over 0.8 s after pull;
            // before that it is 1.
            float fade = cancelAt >= 0f ? 1f - Mathf.Clamp01((t - cancelAt) / CancelFade)
                : t > pull ? 1f - Mathf.Clamp01((t - pull) / 0.8f) : 1f;
            // The eruption runs once, only when not cancelled, on the first frame that reaches
            // pull.
            if (!played && cancelAt < 0f && t >= pull)
            {
                played = true;
                try { Fx.PlaySound(sound, feet); }
                catch (Exception) { /* event may be absent */ }
                for (int i = 0; i < 40; i++)
                {
                    Vector2 r = UnityEngine.Random.insideUnitCircle * lastRad;
                    Fx.Emit(motes, feet + new Vector3(r.x, 0.1f, r.y), Vector3.up * UnityEngine.Random.Range(0.5f, 2.5f),
                        UnityEngine.Random.Range(0.1f, 0.3f), UnityEngine.Random.Range(0.4f, 0.9f),
                        new Color(0.05f, 0.03f, 0.08f, 0.9f));
                }
            }
            // Pit diameter grows over the first 0.3 s to twice (lastRad + 0.5). For example,
            // lastRad 0.6 gives 2.2.
            float pd = (lastRad + 0.5f) * Mathf.Clamp01(t / 0.3f) * 2f;
            pit.position = feet;
            pit.localScale = new Vector3(pd, 0.004f, pd);
            Fx.SetColor(pitMat, new Color(0f, 0f, 0f, 0.85f * fade));
            // The tendril tip rises from 0.3 to 1.1 times the victim height as k goes from 0 to 1.
            float top = lastHeight * Mathf.Lerp(0.3f, 1.1f, k);
            for (int i = 0; i < Tendrils; i++)
            {
                float a0 = i / (float)Tendrils * Mathf.PI * 2f;
                for (int j = 0; j < Points; j++)
                {
                    float s = j / (float)(Points - 1);
                    // Each tendril twists 2.2 radians from base to tip while the whole set spins
                    // at 1.5 rad/s. Its radius narrows from 1.15 to 0.55 of lastRad.
                    float a = a0 + s * 2.2f + t * 1.5f;
                    float rr = lastRad * Mathf.Lerp(1.15f, 0.55f, s);
                    pts[j] = feet + new Vector3(Mathf.Cos(a) * rr, s * top, Mathf.Sin(a) * rr);
                }
                lines[i].SetPositions(pts);
                Fx.SetLine(lines[i], Fx.ShikamaruInk, 0.85f * fade, 0.14f);
            }
            // Ambient motes while charging come at about 25 per second on average; eruption or
            // cancel stops them.
            if (t < pull && cancelAt < 0f && UnityEngine.Random.value < Time.deltaTime * 25f)
            {
                Vector2 r = UnityEngine.Random.insideUnitCircle * lastRad;
                Fx.Emit(motes, feet + new Vector3(r.x, 0.05f, r.y), Vector3.up * UnityEngine.Random.Range(0.3f, 1.2f),
                    UnityEngine.Random.Range(0.08f, 0.2f), UnityEngine.Random.Range(0.5f, 1f),
                    new Color(0.05f, 0.03f, 0.08f, 0.8f));
            }
        }

        private void OnDestroy()
        {
            // Drops the static references this instance added, whatever path destroyed it.
            Active.Remove(this);
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            if (pitMat != null) Destroy(pitMat);
        }
    }
}
