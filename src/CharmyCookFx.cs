/*
 * Spawns a cook figure beside the caster and, for each living player within the radius at Init, a
 * hidden plate that later arcs over to that player. Init builds every mesh, records the plates and
 * subscribes Kill to the round events. Update then drives everything from the single timer t: the
 * cook scales in, bobs and faces the main camera, plates launch at 0.35 s and land after serve
 * seconds, and the object destroys itself at life.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Charmy Pavlov — Cook: a whipped-cream cook in a chef's toque pops up beside the caster, and plates of
    // sweets arc over to each living player nearby, vanishing in a shower of sparkles once they land.
    internal class CharmyCookFx : MonoBehaviour
    {
        private Pawn caster;
        /// <summary>
        /// serve is the flight time of each plate in seconds; Update divides by at least 0.1, so
        /// the divisor never reaches zero.
        /// </summary>
        private float serve;
        private Transform cook;
        private ParticleSystem sparkle;
        /// <summary>
        /// t counts seconds since spawn. life is serve + 1.8, so with serve of at least 0.1, plates
        /// landing at 0.35 + serve finish 1.45 s before the cook goes.
        /// </summary>
        private float t, life;
        /// <summary>
        /// One flying plate. T is set to null once served so later frames skip it, and From is the
        /// launch point fixed at Init.
        /// </summary>
        private class Plate { public Transform T; public Pawn To; public Vector3 From; }
        private readonly List<Plate> plates = new List<Plate>();
        /// <summary>
        /// Every material created in Init, kept here so OnDestroy can free them.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();

        public void Init(Pawn caster, Vector3 at, float radius, float serve)
        {
            this.caster = caster; this.serve = serve;
            life = serve + 1.8f;
            // Falls back to world right without a caster; the first 0.2 s of Update keep
            // re-snapping to the caster's right side.
            Vector3 side = caster != null ? caster.transform.right : Vector3.right;
            transform.position = at + side * 0.9f;
            Material cream = Fx.Solid(Fx.CharmyCotton, 0.12f), pink = Fx.Solid(new Color(0.25f, 0.2f, 0.22f, 1f), 0f),
                     white = Fx.Solid(Color.white, 0.25f), plateMat = Fx.Solid(new Color(0.92f, 0.92f, 0.95f, 1f), 0.2f),
                     cake = Fx.Solid(new Color(0.95f, 0.6f, 0.25f, 1f), 0.25f), sweet = Fx.Solid(new Color(0.9f, 0.2f, 0.35f, 1f), 0.2f);
            mats.AddRange(new[] { cream, pink, white, plateMat, cake, sweet });

            // The cook: a whipped-cream body with a tall toque.
            cook = new GameObject("cook").transform; cook.SetParent(transform, false);
            for (int i = 0; i < 8; i++)
            {
                float th = i / 8f * Mathf.PI * 2f;
                Fx.CharmyPuff(cook, new Vector3(Mathf.Cos(th) * 0.2f, 0.32f + Mathf.Sin(th * 2f) * 0.04f, Mathf.Sin(th) * 0.2f), 0.3f, cream);
            }
            Fx.Part(cook, PrimitiveType.Sphere, new Vector3(0, 0.34f, 0), Vector3.one * 0.45f, Vector3.zero, cream);      // face
            Fx.Part(cook, PrimitiveType.Sphere, new Vector3(0, 0.42f, 0.2f), new Vector3(0.2f, 0.17f, 0.1f), Vector3.zero, pink);
            Fx.Part(cook, PrimitiveType.Cylinder, new Vector3(0, 0.68f, 0), new Vector3(0.24f, 0.12f, 0.24f), Vector3.zero, white);   // the toque
            Fx.Part(cook, PrimitiveType.Sphere, new Vector3(0, 0.84f, 0), new Vector3(0.36f, 0.24f, 0.36f), Vector3.zero, white);
            // Starts almost invisible, and Update grows it over the first 0.3 s.
            cook.localScale = Vector3.one * 0.01f;
            sparkle = Fx.NewParticles(transform, "sparkle", 300, -0.05f);

            Vector3 platePos = transform.position + Vector3.up * 0.6f;
            foreach (Pawn p in ShadowHelpers.Players())
            {
                // Compares squared distances from the cast point, so a player exactly at radius
                // still gets a plate.
                if (p == null || p.IsDead || (p.transform.position - at).sqrMagnitude > radius * radius) continue;
                Transform pt = new GameObject("plate").transform; pt.SetParent(transform, false);
                Fx.Part(pt, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.36f, 0.015f, 0.36f), Vector3.zero, plateMat); // plate
                Fx.Part(pt, PrimitiveType.Sphere, new Vector3(0, 0.06f, 0), new Vector3(0.22f, 0.1f, 0.18f), Vector3.zero, cake);  // sweet
                Fx.Part(pt, PrimitiveType.Sphere, new Vector3(0.05f, 0.12f, 0.03f), Vector3.one * 0.06f, Vector3.zero, sweet);    // topping
                // Plates stay inactive until their flight starts, so they don't sit visible at the
                // launch point.
                pt.position = platePos; pt.gameObject.SetActive(false);
                plates.Add(new Plate { T = pt, To = p, From = platePos });
            }
            // A round start or end removes the effect at once; OnDestroy drops these
            // subscriptions.
            RoundEvents.Started += Kill; RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null) Object.Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= life)
            {
                Vector3 boom = cook != null ? cook.position + Vector3.up * 0.4f : transform.position;
                // When GamePoof reports no poof, 12 cotton sparkles are emitted as a fallback.
                if (!Fx.GamePoof(boom, 0.5f) && sparkle != null) for (int i = 0; i < 12; i++) Fx.Emit(sparkle, boom, Random.insideUnitSphere * 2f, 0.2f, 0.6f, Fx.CharmyCotton);
                Object.Destroy(gameObject); return;
            }
            if (caster != null && t < 0.2f) transform.position = caster.transform.position + caster.transform.right * 0.9f;
            float pop = Mathf.Clamp01(t / 0.3f);
            float bob = Mathf.Abs(Mathf.Sin(t * 9f)) * 0.12f;
            if (cook != null)
            {
                // pop is multiplied by a shrink factor that stays 1 until t = life - 0.3 and
                // reaches 0 at life; the 0.01 floor keeps the scale above zero. With serve 1 (life
                // 2.8), t = 2.65 gives half size.
                cook.localScale = Vector3.one * Mathf.Max(0.01f, pop * (1f - Mathf.Clamp01((t - life + 0.3f) / 0.3f)));
                cook.localPosition = Vector3.up * bob;
                Camera cam = Camera.main;
                // Near-zero directions are skipped because LookRotation needs a non-zero vector.
                if (cam != null) { Vector3 lk = DomainHelpers.Flat(cam.transform.position - cook.position); if (lk.sqrMagnitude > 0.01f) cook.rotation = Quaternion.LookRotation(lk.normalized); }
            }

            float startAt = 0.35f; // the plates fly up a beat after he appears
            foreach (Plate pl in plates)
            {
                if (pl.T == null) continue;
                // Progress runs 0 to 1. With serve 1, t = 0.85 gives u = 0.5, the top of the arc,
                // 1.4 above the straight path.
                float u = Mathf.Clamp01((t - startAt) / Mathf.Max(0.1f, serve));
                if (u <= 0f) continue;
                if (!pl.T.gameObject.activeSelf) pl.T.gameObject.SetActive(true);
                // Aims at the player's current position so a moving player is still reached; if
                // the pawn is gone, the plate arcs back to its launch point.
                Vector3 to = pl.To != null ? pl.To.transform.position + Vector3.up * 1.2f : pl.From;
                Vector3 pos = Vector3.Lerp(pl.From, to, u) + Vector3.up * Mathf.Sin(u * Mathf.PI) * 1.4f;
                pl.T.position = pos; pl.T.rotation = Quaternion.Euler(0f, t * 400f, 0f);
                if (u >= 1f) // served: the plate vanishes in a sparkle shower
                {
                    if (sparkle != null) for (int i = 0; i < 18; i++) Fx.Emit(sparkle, to + Random.insideUnitSphere * 0.3f, Random.insideUnitSphere * 1.2f + Vector3.up * 1.5f, Random.Range(0.06f, 0.14f), 0.9f, Random.value < 0.5f ? new Color(1f, 0.85f, 0.4f, 1f) : new Color(0.6f, 1f, 0.6f, 1f));
                    Object.Destroy(pl.T.gameObject); pl.T = null;
                }
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
            foreach (Material m in mats) if (m != null) Object.Destroy(m);
        }
    }
}
