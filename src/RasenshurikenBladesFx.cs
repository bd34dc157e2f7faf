/*
 * Animates the wind disc. Init builds four bladed arms with rim lines under a spinning child and
 * points the whole at the target. Update moves the disc along a straight line over the travel
 * time, then spends 0.45 seconds growing it toward the burst radius while fading the material and
 * rims, and destroys it. A round starting or ending destroys it early. OnDestroy unsubscribes from
 * those events and frees the material it made.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Four-armed spinning wind disc that flies from the muzzle to the target and bursts there.
    internal class RasenshurikenBladesFx : MonoBehaviour
    {
        private readonly List<LineRenderer> rims = new List<LineRenderer>();
        private readonly List<Material> mats = new List<Material>();
        private Vector3 from, to;
        /// <summary>
        /// burstAt stays -1 until the disc arrives, then holds the t of arrival.
        /// </summary>
        private float travel, radius, t, burstAt = -1f;
        private Transform spin;
        private static readonly Color Blade = new Color(0.82f, 0.94f, 1f, 1f);

        public void Init(Vector3 from, Vector3 to, float travel, float radius)
        {
            this.from = from; this.to = to; this.travel = travel; this.radius = radius;
            transform.position = from;
            Vector3 d = to - from;
            // A zero-length path keeps the identity rotation instead of a LookRotation on a zero
            // vector.
            transform.rotation = d.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(d.normalized) : Quaternion.identity;
            spin = new GameObject("spin").transform; spin.SetParent(transform, false);
            Material m = Fx.Tinted(new Color(Blade.r, Blade.g, Blade.b, 0.75f)); mats.Add(m);
            for (int i = 0; i < 4; i++)
            {
                Transform b = new GameObject("blade" + i).transform; b.SetParent(spin, false);
                // Four arms at 90-degree steps around the local z axis, which faces the target.
                b.localRotation = Quaternion.Euler(0f, 0f, i * 90f);
                Fx.Part(b, PrimitiveType.Cube, new Vector3(0.55f, 0f, 0f), new Vector3(0.95f, 0.16f, 0.02f), new Vector3(0f, 0f, 12f), m);
                Fx.Part(b, PrimitiveType.Cube, new Vector3(1f, 0.1f, 0f), new Vector3(0.4f, 0.08f, 0.02f), new Vector3(0f, 0f, 38f), m);
                LineRenderer rim = Fx.NewLine(b, "rim"); rim.sharedMaterial = Fx.SoftLine;
                rim.useWorldSpace = false; rim.positionCount = 3;
                rim.SetPosition(0, new Vector3(0.1f, 0.05f, 0f));
                rim.SetPosition(1, new Vector3(0.9f, 0.16f, 0f));
                rim.SetPosition(2, new Vector3(1.25f, 0.28f, 0f));
                Fx.SetLine(rim, Edge, 0.8f, 0.05f);
                rims.Add(rim);
            }
            // Starts small; Update grows it to full size over the first quarter second.
            spin.localScale = Vector3.one * 0.3f;
            // Round events destroy a disc still in flight; OnDestroy removes both handlers.
            RoundEvents.Started += Kill; RoundEvents.Ended += Kill;
        }
        private static readonly Color Edge = new Color(0.45f, 0.75f, 1f, 1f);

        /// <summary>
        /// The null check covers an event arriving after Unity has already destroyed this
        /// component.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (spin == null) { Destroy(gameObject); return; }
            // -1440 degrees per second is four turns per second around the flight axis.
            spin.localRotation = Quaternion.Euler(0f, 0f, -t * 1440f);
            if (burstAt < 0f)
            {
                // Travel is floored at 0.05 seconds so a tiny or zero travel does not divide by
                // zero.
                float k = Mathf.Clamp01(t / Mathf.Max(0.05f, travel));
                transform.position = Vector3.Lerp(from, to, k);
                spin.localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, Mathf.Clamp01(t / 0.25f));
                if (k >= 1f) burstAt = t;
            }
            else
            {
                float k = Mathf.Clamp01((t - burstAt) / 0.45f);
                // Grows to 0.9 of the burst radius, e.g. a radius of 5 reaches scale 4.5.
                spin.localScale = Vector3.one * Mathf.Lerp(1f, radius * 0.9f, k);
                foreach (Material m in mats) Fx.SetColor(m, new Color(Blade.r, Blade.g, Blade.b, 0.75f * (1f - k)));
                foreach (LineRenderer rim in rims) Fx.SetLine(rim, Edge, 0.8f * (1f - k), 0.05f * (1f + k * 3f));
                if (k >= 1f) Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
            // Frees the one tinted material built in Init; the rims use the shared line material.
            foreach (Material m in mats) if (m != null) Destroy(m);
        }
    }
}
