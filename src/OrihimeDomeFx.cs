using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using System;
using static JujutsuWand.Fx;

namespace JujutsuWand
{
    /// <summary>
    /// Orihime dome: a spinning cage of ribs over a ring on the ground, with a faint shell and
    /// rising motes, that opens out, stands for its time and fades. The rejection dome is taller,
    /// spins faster and its radius changes as it stands.
    /// </summary>
    internal class OrihimeDomeFx : MonoBehaviour
    {
        private readonly List<LineRenderer> ribs = new List<LineRenderer>();
        private Vector3 at;
        private float radius;
        private float seconds;
        private bool reject;
        private float t;
        private LineRenderer baseRing;
        private ParticleSystem motes;
        private Material shellMat;
        private Transform shell;

        public void Init(Vector3 at, float radius, float seconds, bool reject)
        {
            this.at = at;
            this.radius = radius;
            this.seconds = seconds;
            this.reject = reject;
            transform.position = at;
            // Each rib has 16 points, which must match the loop in Update.
            for (int i = 0; i < 8; i++) ribs.Add(OrihimeKit.Line(transform, "rib" + i, 16, loop: false));
            baseRing = OrihimeKit.Line(transform, "base", 48, loop: true);
            motes = NewParticles(transform, "motes", 300, -.15f);
            shellMat = Tinted(new Color(1f, 0.85f, 0.45f, 0.12f));
            // The shell starts at zero scale and grows with the opening in Update.
            shell = Part(transform, PrimitiveType.Sphere, Vector3.up * .1f, Vector3.zero, Vector3.zero, shellMat).transform;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>A round started or ended: the effect should not still be standing there.</summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // Zero or negative seconds ends the dome on its first frame.
            if (t >= seconds) { Destroy(gameObject); return; }
            // The dome opens over 0.5 s and fades over the last 0.5 s. With seconds under 1, the
            // two overlap.
            float open = Mathf.Clamp01(t / 0.5f);
            float fade = Mathf.Clamp01((seconds - t) / 0.5f);
            // The rejection dome's radius shrinks, then swells past where it began, over its lifetime.
            float r = radius;
            if (reject)
            {
                float p = t / seconds;
                // For example: at p = 0, r = 1.3 × radius. At p = 0.6, r = 0.6 × radius. At p = 1,
                // r = 1.5 × radius.
                r = radius * (p < .6f ? Mathf.Lerp(1.3f, .6f, p / .6f) : Mathf.Lerp(.6f, 1.5f, (p - .6f) / .4f));
            }
            // Height follows the base radius, not the changing r.
            float height = reject ? radius * 1.7f : radius * .75f;
            float spin = t * (reject ? 90f : 20f);
            for (int i = 0; i < ribs.Count; i++)
            {
                // Each rib is a full arch from one side to the other, so spreading 8 ribs over
                // 180° puts their 16 feet 22.5° apart around the circle.
                float yaw = (i * 180f / ribs.Count + spin) * Mathf.Deg2Rad;
                var plane = new Vector3(Mathf.Cos(yaw), 0, Mathf.Sin(yaw));
                var lr = ribs[i];
                for (int s = 0; s < 16; s++)
                {
                    // s/15 runs from 0 to π across 16 points, so each arch goes ground to ground.
                    // The cosine gives the sideways position and the sine gives the height.
                    float a = s / 15f * Mathf.PI;
                    lr.SetPosition(s, at + plane * Mathf.Cos(a) * r * open + Vector3.up * Mathf.Sin(a) * height * open);
                }
                SetLine(lr, i % 2 == 0 ? OrihimeGold : OrihimeWarm, .6f * fade, .035f);
            }
            OrihimeKit.Ring(baseRing, at + Vector3.up * .05f, Vector3.right, Vector3.forward, r * open);
            SetLine(baseRing, OrihimeGold, .8f * fade, .06f);
            shell.localScale = new Vector3(r * 2f, height * 2f, r * 2f) * open;
            SetColor(shellMat, new Color(1f, .85f, .45f, (reject ? .25f : .1f) * fade));
            // A mote appears on about 90% or 50% of frames, so the mote count depends on frame
            // rate.
            if (UnityEngine.Random.value < (reject ? .9f : .5f))
            {
                Vector2 p = UnityEngine.Random.insideUnitCircle * r * .9f;
                Emit(motes, at + new Vector3(p.x, .1f, p.y), Vector3.up * UnityEngine.Random.Range(.3f, .9f), UnityEngine.Random.Range(.05f, .11f), 1.2f, OrihimeWarm);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (shellMat != null) Destroy(shellMat);
        }
    }
}
