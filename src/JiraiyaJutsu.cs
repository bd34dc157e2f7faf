/*
 * Provides a shared cone mesh with a builder for cone-shaped parts, plus a timed fire-and-oil
 * stream effect. The stream's head moves from the caster's mouth to the end point over travel
 * seconds, and its tail follows SpitTime seconds later. Both are tracked as fractions along a
 * sagging path, and each frame the line points and particles are placed between those two
 * fractions. The splash fires once when the head arrives, and the object destroys itself 1.3 s
 * after the tail arrives.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Shared procedural cone mesh (eight open sides, no base cap) and the ConePart helper.
    /// </summary>
    internal static class JiraiyaMeshes
    {
        private static Mesh cone;
        /// <summary>
        /// Built lazily and rebuilt if the cached mesh has been destroyed.
        /// </summary>
        public static Mesh Cone => cone != null ? cone : (cone = Build());

        private static Mesh Build()
        {
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            // Unit cone: a base ring of radius 0.5 at y 0, with the tip at y 1.
            Vector3 tip = new Vector3(0f, 1f, 0f);
            const int segments = 8;
            // Each side gets its own three vertices, so RecalculateNormals yields flat per-face
            // normals.
            for (int i = 0; i < segments; i++)
            {
                float a = i / (float)segments * Mathf.PI * 2f;
                float b = (i + 1) / (float)segments * Mathf.PI * 2f;
                Vector3 p0 = new Vector3(Mathf.Cos(a) * 0.5f, 0f, Mathf.Sin(a) * 0.5f);
                Vector3 p1 = new Vector3(Mathf.Cos(b) * 0.5f, 0f, Mathf.Sin(b) * 0.5f);
                Vector3 sm = (p0 + p1) * 0.5f;
                int start = verts.Count;
                // The vertex order is chosen by testing whether the edge cross product points away
                // from the axis. This gives all eight sides the same winding relative to the
                // outward direction.
                if (Vector3.Dot(Vector3.Cross(tip - p0, p1 - p0), sm) > 0f)
                {
                    verts.Add(p0); verts.Add(tip); verts.Add(p1);
                }
                else
                {
                    verts.Add(p0); verts.Add(p1); verts.Add(tip);
                }
                tris.Add(start); tris.Add(start + 1); tris.Add(start + 2);
            }
            // HideAndDontSave keeps the shared mesh out of the hierarchy and out of scene saving
            // and unloading.
            Mesh m = new Mesh { name = "MOD_Cone", hideFlags = HideFlags.HideAndDontSave };
            m.SetVertices(verts);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            GameLook.EnsureColors(m);
            return m;
        }

        /// <summary>
        /// Every cone reuses the single Cone mesh and passes its material through unchanged;
        /// shadows are off.
        /// </summary>
        public static GameObject ConePart(Transform parent, Vector3 pos, Quaternion rot, Vector3 scale, Material mat)
        {
            GameObject go = new GameObject("cone");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = rot;
            go.transform.localScale = scale;
            go.AddComponent<MeshFilter>().sharedMesh = Cone;
            MeshRenderer r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return go;
        }

        /// <summary>Sets the smoothness and metallic values of a material.</summary>
        public static void Shiny(Material m, float smoothness, float metallic) => Fx.SetSmoothness(m, smoothness, metallic);
    }

    /// <summary>
    /// A stream of fire and oil spat from the caster's mouth to the end point, sagging slightly in the
    /// middle. The head reaches the end after travel seconds and splashes there; the tail follows
    /// SpitTime seconds behind.
    /// </summary>
    internal class JiraiyaFlameStreamFx : MonoBehaviour
    {
        public const float Speed = 32f;
        /// <summary>
        /// Delay between the head leaving the mouth and the tail leaving it.
        /// </summary>
        private const float SpitTime = 0.75f;
        private const int Points = 14;

        private Pawn caster;
        private Vector3 mouthPos;
        private Vector3 end;
        private float travel;
        private FMODUnity.EventReference impact;
        private float t;
        private bool splashed;
        private float scale = 1f;
        private readonly Vector3[] pts = new Vector3[Points];

        private LineRenderer glow;
        private LineRenderer core;
        private ParticleSystem flames;
        private ParticleSystem drops;
        private Light light;

        public void Init(Pawn caster, Vector3 end, float travel, FMODUnity.EventReference impact)
        {
            this.caster = caster;
            this.end = end;
            // The 0.05 floor keeps the fraction divisions finite.
            this.travel = Mathf.Max(0.05f, travel);
            this.impact = impact;
            // Without a caster the stream starts at end; dist is later floored at 0.1.
            mouthPos = caster != null ? Bones.Mouth(caster) : end;
            scale = caster != null ? Mathf.Clamp(caster.transform.lossyScale.y, 0.3f, 3f) : 1f;

            glow = Fx.NewLine(transform, "glow");
            glow.sharedMaterial = Fx.SoftLine;
            glow.positionCount = Points;
            glow.numCapVertices = 4;
            glow.widthCurve = AnimationCurve.Linear(0f, 0.45f, 1f, 1.15f);
            core = Fx.NewLine(transform, "core");
            core.positionCount = Points;
            core.widthCurve = AnimationCurve.Linear(0f, 0.5f, 1f, 1f);

            flames = Fx.NewParticles(transform, "flames", 1400, -0.25f);
            var so = flames.sizeOverLifetime;
            so.enabled = true;
            so.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.35f));
            drops = Fx.NewParticles(transform, "drops", 400, 1.1f);

            GameObject lg = new GameObject("glow");
            lg.transform.SetParent(transform, false);
            light = Fx.AddLight(lg, new Color(1f, 0.55f, 0.18f), 7f);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The mouth follows a live caster; after death the stream stays anchored at its last
            // mouth position.
            if (caster != null && !caster.IsDead) mouthPos = Bones.Mouth(caster);

            Vector3 to = end - mouthPos;
            float dist = Mathf.Max(0.1f, to.magnitude);
            Vector3 dir = to / dist;
            // frac is the head's fraction and startFrac is the tail's. For example, with travel
            // 0.5: at t 0.25 the head is at 0.5; at t 1.0 the head is at 1 and the tail at 0.5;
            // from t 1.25 the stream is hidden.
            float frac = Mathf.Clamp01(t / travel);
            float startFrac = Mathf.Clamp01((t - SpitTime) / travel);
            bool fp = caster != null && Bones.InFirstPerson(caster);
            // In first person, the first 0.8 m of the stream in front of the camera is hidden.
            float knock = fp ? Mathf.Clamp01(0.8f / dist) : 0f;
            float visibleStart = Mathf.Max(startFrac, knock);

            if (startFrac < 1f)
            {
                // Dims from 1 to 0.4 as the tail travels.
                float fade = 1f - Mathf.Clamp01((t - SpitTime) / (travel + 0.1f)) * 0.6f;
                // Skips drawing when the visible span is at most 1% of the path.
                if (frac > visibleStart + 0.01f)
                {
                    for (int i = 0; i < Points; i++)
                    {
                        float f = Mathf.Lerp(visibleStart, frac, i / (float)(Points - 1));
                        // Sine sag is deepest mid-path at 3.5% of the distance; a 10 m stream dips
                        // 0.35 m.
                        pts[i] = Vector3.Lerp(mouthPos, end, f)
                            + Vector3.down * (dist * 0.035f) * Mathf.Sin(f * Mathf.PI);
                    }
                    glow.SetPositions(pts);
                    core.SetPositions(pts);
                    Fx.SetLine(glow, Fx.FireGlow, 0.8f * fade, 0.95f * scale);
                    Fx.SetLine(core, Fx.FireCore, 0.95f * fade, 0.3f * scale);
                }
                else
                {
                    Fx.SetLine(glow, Fx.FireGlow, 0f, 0f);
                    Fx.SetLine(core, Fx.FireCore, 0f, 0f);
                }

                // About 280 flames per second, and at least one per frame when dt is positive. At
                // 60 fps that is 5 per frame.
                int count = Mathf.CeilToInt(dt * 280f);
                for (int i = 0; i < count; i++)
                {
                    float f = UnityEngine.Random.Range(startFrac, frac);
                    // Drops emissions within 0.8 m of the mouth in first person, matching the
                    // hidden line section.
                    if (fp && f * dist < 0.8f) continue;
                    Vector3 p = Vector3.Lerp(mouthPos, end, f)
                        + Vector3.down * (dist * 0.035f) * Mathf.Sin(f * Mathf.PI)
                        + UnityEngine.Random.insideUnitSphere * 0.2f * scale;
                    Vector3 v = dir * UnityEngine.Random.Range(1f, 5f)
                        + UnityEngine.Random.insideUnitSphere * 1.3f + Vector3.up * 0.6f;
                    float roll = UnityEngine.Random.value;
                    Fx.Emit(flames, p, v, UnityEngine.Random.Range(0.25f, 0.6f) * scale, UnityEngine.Random.Range(0.2f, 0.45f),
                        roll < 0.35f ? Fx.FireCore : roll < SpitTime ? Fx.FireGlow : Fx.FireDeep);
                }
                // About 45 drops per second, spread over the same head-to-tail span.
                int dropCount = Mathf.CeilToInt(dt * 45f);
                for (int i = 0; i < dropCount; i++)
                {
                    float f = UnityEngine.Random.Range(startFrac, frac);
                    if (fp && f * dist < 0.8f) continue;
                    Vector3 p = Vector3.Lerp(mouthPos, end, f) + UnityEngine.Random.insideUnitSphere * 0.15f * scale;
                    Fx.Emit(drops, p, dir * UnityEngine.Random.Range(3f, 8f) + Vector3.up * UnityEngine.Random.Range(0f, 1.5f),
                        UnityEngine.Random.Range(0.06f, 0.13f) * scale, UnityEngine.Random.Range(0.5f, 0.9f),
                        UnityEngine.Random.value < 0.6f ? Fx.JiraiyaOil : Fx.FireGlow);
                }
                if (light != null)
                {
                    // The light rides at the head of the stream.
                    light.transform.position = Vector3.Lerp(mouthPos, end, frac);
                    light.intensity = (4.5f + UnityEngine.Random.value * 1.5f) * fade;
                }
            }
            else
            {
                Fx.SetLine(glow, Fx.FireGlow, 0f, 0f);
                Fx.SetLine(core, Fx.FireCore, 0f, 0f);
                if (light != null) light.intensity = 0f;
            }

            // The splash fires once, when the head reaches the end.
            if (!splashed && t >= travel) Splash();
            // Lifetime: the tail arrives at SpitTime + travel, plus 1.3 s for particles to finish.
            if (t > SpitTime + travel + 1.3f) Destroy(gameObject);
        }

        private void Splash()
        {
            splashed = true;
            Fx.PlaySound(impact, end);
            Fx.Shake(end, 10f, 0.2f);
            for (int i = 0; i < 45; i++)
            {
                Vector3 v = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 6f);
                // Forces every splash particle upward by at least 1.
                v.y = Mathf.Abs(v.y) + 1f;
                float roll = UnityEngine.Random.value;
                Fx.Emit(flames, end + UnityEngine.Random.insideUnitSphere * 0.3f, v, UnityEngine.Random.Range(0.3f, 0.7f),
                    UnityEngine.Random.Range(0.3f, 0.6f), roll < 0.4f ? Fx.FireCore : Fx.FireGlow);
            }
        }
    }
}
