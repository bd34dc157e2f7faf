/*
 * Makes a pawn cough up slugs for a set number of seconds. Init records the end time and creates a
 * slime particle system and a slug material. Until that end time, Update coughs every 0.45–0.8 s,
 * launching capsule slugs from a point in front of the pawn's head and emitting slime particles.
 * Each slug falls under gravity to the ground height sampled when it was launched. After landing
 * it wriggles, and it shrinks away between ages 3 and 4 s. The object waits for every slug to
 * finish before destroying itself, and it also dies on round start or end.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// A pawn coughing up slugs for a while: they arc out in front of it, land,
    /// wriggle and shrink away, with splashes of slime at the mouth.
    /// </summary>
    internal class RonBrokenCoughFx : MonoBehaviour
    {
        /// <summary>
        /// One launched slug: T is its capsule, V its velocity while airborne, Age the time since
        /// launch and Floor the height at which it stops falling.
        /// </summary>
        private class Slug
        {
            public Transform T;
            public Vector3 V;
            public bool Landed;
            public float Age, Floor;
        }

        private readonly List<Slug> slugs = new List<Slug>();
        private Pawn pawn;
        /// <summary>
        /// nextCough starts at 0, so the first cough happens on the first Update after Init.
        /// </summary>
        private float until, nextCough;
        private ParticleSystem slime;
        private Material skin;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            until = Time.time + seconds;
            slime = Fx.NewParticles(transform, "slime", 120, 1.4f);
            skin = Fx.Solid(Fx.RonBrokenSlug, 0.2f, false);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        // An effect must not outlive the round it was made in.
        private void Kill() { if (this != null) Destroy(gameObject); }

        /// <summary>
        /// Needs a live pawn; it is called only under the pawn != null check in Update. The point
        /// is 1.5 m up and 0.25 m ahead along the pawn's horizontal facing.
        /// </summary>
        private Vector3 Mouth()
        {
            Vector3 fwd = DomainHelpers.Flat(pawn.transform.forward);
            // If the flattened forward is near zero, it falls back to world forward so that the
            // offset stays defined.
            if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.forward;
            return pawn.transform.position + Vector3.up * 1.5f + fwd.normalized * 0.25f;
        }

        private void Update()
        {
            if (pawn != null && Time.time < until && Time.time >= nextCough)
            {
                nextCough = Time.time + UnityEngine.Random.Range(0.45f, 0.8f);
                Vector3 mouth = Mouth();
                Vector3 ahead = DomainHelpers.Flat(pawn.transform.forward).normalized;
                // Random.Range with int bounds excludes the upper bound, so each cough adds 1 or 2
                // slugs. It adds none once 14 are alive.
                for (int i = UnityEngine.Random.Range(1, 3); i > 0 && slugs.Count < 14; i--)
                {
                    var go = Fx.Part(transform, PrimitiveType.Capsule, Vector3.zero,
                        new Vector3(0.05f, 0.08f, 0.05f), Vector3.zero, skin);
                    var t = go.transform;
                    t.position = mouth;
                    slugs.Add(new Slug {
                        T = t,
                        V = ahead * UnityEngine.Random.Range(0.8f, 1.6f) +
                            Vector3.up * UnityEngine.Random.Range(0.3f, 1.0f) +
                            UnityEngine.Random.insideUnitSphere * 0.3f,
                        Floor = Combat.GroundBelow(mouth, pawn.transform, 4f).y + 0.03f
                    });
                }
                for (int i = 0; i < 8; i++)
                    Fx.Emit(slime, mouth, ahead * UnityEngine.Random.Range(0.5f, 1.5f) +
                        UnityEngine.Random.insideUnitSphere * 0.5f, UnityEngine.Random.Range(0.03f, 0.06f),
                        0.6f, Fx.RonBrokenSlime);
            }
            // The loop runs backwards because finished slugs are removed with RemoveAt inside it.
            for (int i = slugs.Count - 1; i >= 0; i--)
            {
                var s = slugs[i];
                s.Age += Time.deltaTime;
                if (!s.Landed)
                {
                    s.V += Vector3.down * 9.8f * Time.deltaTime;
                    var p = s.T.position + s.V * Time.deltaTime;
                    // Landing snaps the slug to Floor and lays it flat with a random heading. From
                    // then on its local up points along the ground.
                    if (p.y <= s.Floor)
                    {
                        p.y = s.Floor;
                        s.Landed = true;
                        s.T.rotation = Quaternion.Euler(90f, UnityEngine.Random.Range(0f, 360f), 0f);
                    }
                    else s.T.rotation = Quaternion.LookRotation(s.V.normalized) * Quaternion.Euler(90f, 0f, 0f);
                    s.T.position = p;
                }
                else
                {
                    // The slug only moves during the positive half of each sine wave, so it inches
                    // along the ground in pulses.
                    s.T.position += s.T.up * Mathf.Max(0f, Mathf.Sin(s.Age * 6f)) * 0.05f * Time.deltaTime;
                    // squash stretches the length and thins the depth by up to 20%. shrink stays
                    // at 1 until age 3, then drops linearly; for example, at age 3.5 it is 0.5,
                    // and at age 4 it is 0.
                    float squash = 1f + Mathf.Sin(s.Age * 6f) * 0.2f, shrink = Mathf.Clamp01(4f - s.Age);
                    s.T.localScale = new Vector3(0.05f, 0.08f * squash, 0.05f / squash) * shrink;
                    if (shrink <= 0f) { Destroy(s.T.gameObject); slugs.RemoveAt(i); }
                }
            }
            if (pawn == null || Time.time >= until)
            {
                // When the pawn is gone or the time is up, no more slugs spawn. The object stays
                // until the last live slug has shrunk away.
                if (slugs.Count == 0) Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // The material was made in Init, so it is destroyed here along with the effect.
            if (skin != null) Destroy(skin);
        }
    }
}
