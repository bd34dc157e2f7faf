using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// A hand-drawn effect that lives on its own for a short while and then cleans itself up.
    /// It is also removed when a round starts or ends.
    /// </summary>
    internal abstract class HeroAnim : MonoBehaviour
    {
        protected float life = 1f;
        protected float t;
        private readonly List<Material> mats = new List<Material>();

        /// <summary>Call once at the top of Start.</summary>
        protected void Begin(float life)
        {
            // Life is floored at 0.05 s so that t / life stays finite. Call this only once, or the
            // round handlers are added twice.
            this.life = Mathf.Max(0.05f, life);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        protected Material Mat(Color c)
        {
            Material m = Fx.Tinted(c);
            // Each material is made per effect and kept here so that OnDestroy can free it.
            mats.Add(m);
            return m;
        }

        /// <summary>A solid material for flat shapes (a page, a border, a band).</summary>
        protected Material Solid(Color c, float glow = 0f)
        {
            Material m = Fx.Solid(c, glow, false);
            mats.Add(m);
            return m;
        }

        /// <summary>A line whose soft material reads as a glow being drawn rather than a ruled stroke.</summary>
        protected LineRenderer Line(string name, int points, bool soft = true)
        {
            LineRenderer lr = Fx.NewLine(transform, name);
            if (soft) lr.sharedMaterial = Fx.SoftLine;
            lr.positionCount = Mathf.Max(2, points);
            return lr;
        }

        protected void Kill()
        {
            // This guards against a round event reaching a component Unity has already destroyed.
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        protected virtual void Tick(float k) { }

        protected virtual void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / life);
            // A throwing Tick ends the effect instead of failing again every frame.
            try { Tick(k); }
            catch (Exception) { UnityEngine.Object.Destroy(gameObject); return; }
            if (t >= life) UnityEngine.Object.Destroy(gameObject);
        }

        protected virtual void OnDestroy()
        {
            // The static round events would otherwise keep a reference to this destroyed
            // component.
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            foreach (Material m in mats)
                if (m != null) UnityEngine.Object.Destroy(m);
        }
    }
}
