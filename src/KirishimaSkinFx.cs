/*
 * Wraps a pawn in stone plates with a few glowing crack plates that follow its position and yaw
 * for a clamped duration, with a stone burst at the start and near the end and stray dust
 * meanwhile. Init builds the plates from a generator seeded by the pawn's network id, but only
 * when the local player is not in first person. It records the crack material so Tick can pulse
 * its colour in the big form. Each Tick grows the plates upward over the opening and shrinks them
 * toward 60% as the life fades.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class KirishimaSkinFx : HeroAnim
    {
        private Pawn pawn;
        private Transform plates;
        private readonly List<Material> glowing = new List<Material>();
        private ParticleSystem dust;
        private bool big;

        public void Init(Pawn pawn, float seconds, bool big)
        {
            this.pawn = pawn;
            this.big = big;
            dust = Fx.NewParticles(transform, "dust", 150, 1f);
            // Without plates, glowing stays empty and the closing burst in Tick never fires; the
            // opening burst and the dust still run.
            bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            if (!firstPerson)
            {
                // crystal plates locked to the body — height breathes in over the
                // opening beat, stubby horn spikes shoot up in big synergy form
                Material rock = Solid(Fx.KirishimaRock, 0.03f);
                Material cracks = Solid(Fx.KirishimaCrack, big ? 0.9f : 0.3f);
                glowing.Add(cracks);

                plates = new GameObject("plates").transform;
                plates.SetParent(transform, false);
                // Seeding from netId gives the same pawn the same plate layout every time the
                // effect is built.
                System.Random rnd = new System.Random(pawn.netId.GetHashCode());
                int n = big ? 26 : 16;
                for (int i = 0; i < n; i++)
                {
                    float ang = (float)rnd.NextDouble() * Mathf.PI * 2f;
                    float h = 0.35f + (float)rnd.NextDouble() * 1.25f;
                    // Heights span 0.35 to 1.6; plates above 1.3 sit at radius 0.22 instead of
                    // 0.30, pulling the top row in.
                    float inset = h > 1.3f ? 0.22f : 0.30f;
                    Vector3 pos = new Vector3(Mathf.Cos(ang) * inset, h, Mathf.Sin(ang) * inset);
                    float w = 0.12f + (float)rnd.NextDouble() * (big ? 0.16f : 0.08f);
                    Vector3 size = new Vector3(w, w * (big ? 2.2f : 1.2f), w * 0.6f);
                    Vector3 rot = new Vector3(
                        (float)rnd.NextDouble() * 50f - 25f,
                        -ang * Mathf.Rad2Deg + 90f,
                        (float)rnd.NextDouble() * 60f - 30f);
                    Transform t = HeroDraw.Piece(plates, PrimitiveType.Cube, pos, size, rot,
                        i % 5 == 0 ? cracks : rock);
                    // With 26 plates this hits indices 0, 3, …, 24, so 9 spikes, and their new
                    // scale replaces the size given above.
                    if (big && i % 3 == 0)
                    {
                        // every third plate is stretched into a spike
                        t.localScale = new Vector3(w * 0.5f, w * 0.5f, w * 2.6f);
                    }
                }
            }
            HeroDraw.Burst(pawn.transform.position + Vector3.up, Fx.KirishimaRock, big ? 30 : 16, 2f, 0.1f, 0.5f, 2f, Fx.KirishimaRed);
            Begin(Mathf.Clamp(seconds, 0.3f, 120f));
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead)
            {
                Destroy(gameObject);
                return;
            }
            transform.position = pawn.transform.position;
            // Only yaw is copied, so the plates stay upright when the pawn pitches or rolls.
            transform.rotation = Quaternion.Euler(0f, pawn.transform.eulerAngles.y, 0f);

            float grow = Mathf.Clamp01(t / 0.35f);            // crystal erupts over the opening
            float fade = Mathf.Clamp01((life - t) / 0.4f);    // and shatters away at the end
            // Height scales by grow, so at t = 0.175 the plates stand half tall; the whole set
            // then scales from 1 down to 0.6 as fade drops.
            if (plates != null) plates.localScale = new Vector3(1f, grow, 1f) * Mathf.Lerp(0.6f, 1f, fade);

            if (big)
            {
                foreach (Material m in glowing)
                {
                    if (m == null) continue;
                    // The blend factor swings 0 to 1 and back about once every 1.05 time units of
                    // t.
                    Fx.SetColor(m, Color.Lerp(Fx.KirishimaCrack, Fx.KirishimaRed, 0.5f + Mathf.Sin(t * 6f) * 0.5f));
                }
            }
            if (dust != null && UnityEngine.Random.value < (big ? 0.4f : 0.15f))
            {
                Fx.Emit(dust, transform.position + new Vector3(UnityEngine.Random.Range(-0.35f, 0.35f), UnityEngine.Random.Range(0.3f, 1.6f), UnityEngine.Random.Range(-0.35f, 0.35f)),
                    UnityEngine.Random.insideUnitSphere * 0.4f, UnityEngine.Random.Range(0.04f, 0.08f), 0.5f, big && UnityEngine.Random.value < 0.4f ? Fx.KirishimaCrack : Fx.KirishimaRock);
            }

            // This fires whenever t is within 0.05 of life, and only when plates were built.
            if (t >= life - 0.05f && plates != null)
            {
                // the crystal cracks and falls away — little stone confetti
                HeroDraw.Burst(transform.position + Vector3.up, Fx.KirishimaRock, 14, 2f, 0.1f, 0.5f, 3f);
            }
        }
    }
}
