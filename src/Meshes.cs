/*
 * Builds shared meshes and the flame effect for Jiraiya's cast. One cone mesh is built lazily,
 * cached, and reused by every cone part created from it. A flame stream component draws two line
 * renderers plus flame and oil particles from the caster's mouth to a fixed end point. Its head
 * advances first, and its tail follows after a fixed delay. Init has to run before the first
 * Update, which grows and shrinks the stream over time, splashes once when the head lands, and
 * destroys the object when the effect is over.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    // A code-built cone (apex +Y, base on Y 0, unit size).
    internal static class JiraiyaMeshes
    {
        /// <summary>
        /// Cached mesh. Unity's null check makes the getter rebuild it if it was ever destroyed.
        /// </summary>
        static Mesh cone;
        /// <summary>
        /// An eight-sided cone of radius 0.5 with only side faces and no base cap. Each triangle
        /// gets its own three vertices, so the recalculated normals are flat per face.
        /// </summary>
        public static Mesh Cone
        {
            get
            {
                if (cone != null) return cone;
                List<Vector3> v = new List<Vector3>();
                List<int> t = new List<int>();
                Vector3 apex = new Vector3(0f, 1f, 0f);
                const int Sides = 8;
                for (int i = 0; i < Sides; i++)
                {
                    float a0 = i / (float)Sides * Mathf.PI * 2f;
                    float a1 = (i + 1) / (float)Sides * Mathf.PI * 2f;
                    Vector3 p0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0f, Mathf.Sin(a0) * 0.5f);
                    Vector3 p1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0f, Mathf.Sin(a1) * 0.5f);
                    Vector3 mid = (p0 + p1) * 0.5f;
                    int idx = v.Count;
                    // The side faces wind toward the outside: the triangle's own normal
                    // must agree with the outward direction.
                    if (Vector3.Dot(Vector3.Cross(apex - p0, p1 - p0), mid) > 0f)
                    {
                        v.Add(p0);
                        v.Add(apex);
                        v.Add(p1);
                    }
                    else
                    {
                        v.Add(p0);
                        v.Add(p1);
                        v.Add(apex);
                    }
                    t.Add(idx);
                    t.Add(idx + 1);
                    t.Add(idx + 2);
                }
                // HideAndDontSave keeps the cached mesh out of the hierarchy and out of saved
                // scenes, and stops Unity from unloading it as an unused asset.
                cone = new Mesh { name = "MOD_Cone", hideFlags = HideFlags.HideAndDontSave };
                cone.SetVertices(v);
                cone.SetTriangles(t, 0);
                cone.RecalculateNormals();
                cone.RecalculateBounds();
                // Runs after the geometry is final, so any color data matches the finished vertex
                // list.
                GameLook.EnsureColors(cone);
                return cone;
            }
        }
        /// <summary>
        /// Every cone part shares the cached mesh and the given material through the shared
        /// properties, so no per-part copies are made. No collider is added, and shadows are off
        /// both ways.
        /// </summary>
        public static GameObject ConePart(Transform parent, Vector3 pos, Quaternion rot, Vector3 scale, Material mat)
        {
            GameObject go = new GameObject("cone");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = rot;
            go.transform.localScale = scale;
            go.AddComponent<MeshFilter>().sharedMesh = Cone;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return go;
        }
        // Gives a material a polished look: how smooth and how metallic it is.
        public static void Shiny(Material m, float smoothness, float metallic)
        {
            // Forwards to the shared Fx helper, so materials from other effects get the same
            // smoothness handling.
            Fx.SetSmoothness(m, smoothness, metallic);
        }
    }

    // The cast's fire: from the mouth out along the aim, the stream glowing, flames and oil
    // drops thrown along it, a flickering light at its head and a splash where it lands.
    internal class JiraiyaFlameStreamFx : MonoBehaviour
    {
        const float SpitTime = 0.75f;     // how long after the head leaves the mouth the tail follows
        const int Points = 14;
        public const float Speed = 32f;   // the stream's reach speed

        Pawn caster;
        Vector3 mouthPos;
        Vector3 end;
        float travel;
        EventReference impact;
        float t;
        bool splashed;
        LineRenderer glow, core;
        ParticleSystem flames, drops;
        Light light;
        /// <summary>
        /// Pawn height scale, clamped to 0.3..3. It multiplies the line widths and particle sizes.
        /// </summary>
        float scale = 1f;
        /// <summary>
        /// Reused buffer of line positions, refilled in place each frame that the stream is drawn.
        /// </summary>
        readonly Vector3[] pts = new Vector3[Points];

        public void Init(Pawn caster, Vector3 end, float travel, EventReference impact)
        {
            this.caster = caster;
            this.end = end;
            // The floor of 0.05 s keeps the divisions by travel in Update away from zero.
            this.travel = Mathf.Max(0.05f, travel);
            this.impact = impact;
            // Without a caster the mouth falls back to the end point. The stream then starts at
            // zero length, which Update floors at 0.1.
            mouthPos = caster != null ? Bones.Mouth(caster) : end;
            // The stream's girth follows the pawn's size.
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
            ParticleSystem.SizeOverLifetimeModule ssol = flames.sizeOverLifetime;
            ssol.enabled = true;  // flames shrink as they age
            ssol.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.35f));
            drops = Fx.NewParticles(transform, "drops", 400, 1.1f);
            GameObject lo = new GameObject("glow");
            lo.transform.SetParent(transform, false);
            light = Fx.AddLight(lo, new Color(1f, 0.55f, 0.18f), 7f);
        }
        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The start follows the mouth only while the caster is alive; after death the last
            // mouth position is kept.
            if (caster != null && !caster.IsDead) mouthPos = Bones.Mouth(caster);   // the stream follows the mouth
            Vector3 toEnd = end - mouthPos;
            float length = Mathf.Max(0.1f, toEnd.magnitude);
            Vector3 dir = toEnd / length;
            // The swallow is how far along the stream its tail has come; in first person the part
            // nearest the eye is held back too, so the camera isn't inside the flame.
            float k = Mathf.Clamp01(t / travel);
            float tail = Mathf.Clamp01((t - SpitTime) / travel);
            bool inEye = caster != null && Bones.InFirstPerson(caster);
            // Hides the first 0.8 units from the mouth. For a 10-unit stream that is the first 8%.
            float keepAway = inEye ? Mathf.Clamp01(0.8f / length) : 0f;
            float swallow = Mathf.Max(tail, keepAway);
            if (tail < 1f)
            {
                // Brightness falls from 1 to 0.4 as the tail advances, and it scales the line
                // alpha and the light intensity.
                float cool = 1f - Mathf.Clamp01((t - SpitTime) / (travel + 0.1f)) * 0.6f;     // the tail cooling
                // The line is drawn only while the visible span is longer than 1% of the stream;
                // otherwise both lines are zeroed.
                if (k > swallow + 0.01f)
                {
                    for (int i = 0; i < Points; i++)
                    {
                        float s = Mathf.Lerp(swallow, k, i / (float)(Points - 1));
                        // Each point sags downward by up to 3.5% of the length, following a sine
                        // that peaks mid-stream. A 20-unit stream sags 0.7 at its middle.
                        pts[i] = Vector3.Lerp(mouthPos, end, s) + Vector3.down * (length * 0.035f) * Mathf.Sin(s * Mathf.PI);
                    }
                    glow.SetPositions(pts);
                    core.SetPositions(pts);
                    Fx.SetLine(glow, Fx.FireGlow, 0.8f * cool, 0.95f * scale);
                    Fx.SetLine(core, Fx.FireCore, 0.95f * cool, 0.3f * scale);
                }
                else
                {
                    Fx.SetLine(glow, Fx.FireGlow, 0f, 0f);
                    Fx.SetLine(core, Fx.FireCore, 0f, 0f);
                }
                // Flames thrown along the stream.
                int emitted = Mathf.CeilToInt(dt * 280f);
                for (int i = 0; i < emitted; i++)
                {
                    float s = UnityEngine.Random.Range(tail, k);
                    // Positions are sampled between the tail and the head. In first person,
                    // samples closer than 0.8 units to the mouth are dropped rather than moved.
                    if (!inEye || s * length >= 0.8f)       // kept clear of the eye
                    {
                        Vector3 at = Vector3.Lerp(mouthPos, end, s)
                                   + Vector3.down * (length * 0.035f) * Mathf.Sin(s * Mathf.PI)
                                   + UnityEngine.Random.insideUnitSphere * 0.2f * scale;
                        Vector3 vel = dir * UnityEngine.Random.Range(1f, 5f)
                                    + UnityEngine.Random.insideUnitSphere * 1.3f
                                    + Vector3.up * 0.6f;                          // flames rise
                        float pick = UnityEngine.Random.value;
                        // Colors are split about 35% core, 40% glow and 25% deep.
                        Fx.Emit(flames, at, vel, UnityEngine.Random.Range(0.25f, 0.6f) * scale, UnityEngine.Random.Range(0.2f, 0.45f),
                            pick < 0.35f ? Fx.FireCore : (pick < 0.75f ? Fx.FireGlow : Fx.FireDeep));
                    }
                }
                // Oil drops come at about 45 per second, 60% in oil color and the rest in glow.
                int oil = Mathf.CeilToInt(dt * 45f);
                for (int i = 0; i < oil; i++)
                {
                    float s = UnityEngine.Random.Range(tail, k);
                    if (!inEye || s * length >= 0.8f)
                    {
                        Vector3 at = Vector3.Lerp(mouthPos, end, s)
                                   + UnityEngine.Random.insideUnitSphere * 0.15f * scale;
                        Fx.Emit(drops, at, dir * UnityEngine.Random.Range(3f, 8f)
                                + Vector3.up * UnityEngine.Random.Range(0f, 1.5f),
                                UnityEngine.Random.Range(0.06f, 0.13f) * scale, UnityEngine.Random.Range(0.5f, 0.9f), UnityEngine.Random.value < 0.6f
                                    ? Fx.JiraiyaOil : Fx.FireGlow);
                    }
                }
                if (light != null)
                {
                    // The light rides the stream's head and flickers between 4.5 and 6 intensity,
                    // times the cooling factor.
                    light.transform.position = Vector3.Lerp(mouthPos, end, k);
                    light.intensity = (4.5f + UnityEngine.Random.value * 1.5f) * cool;
                }
            }
            else
            {
                Fx.SetLine(glow, Fx.FireGlow, 0f, 0f);
                Fx.SetLine(core, Fx.FireCore, 0f, 0f);
                if (light != null) light.intensity = 0f;      // the stream's gone
            }
            // The splash fires once, on the first frame the head reaches the end, whatever path
            // the tail takes.
            if (!splashed && t >= travel)
            {
                Splash();
            }
            // The object lives 1.3 s beyond the moment the tail reaches the end.
            if (t > SpitTime + travel + 1.3f)
            {
                Destroy(gameObject);
            }
        }
        void Splash()
        {
            // Set first, so the splash can never repeat.
            splashed = true;
            Fx.PlaySound(impact, end);
            Fx.Shake(end, 10f, 0.2f);
            for (int i = 0; i < 45; i++)
            {
                Vector3 v = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 6f);
                // Forcing y to be positive and at least 1 makes every splash flame burst upward
                // from the impact point, never down into the surface.
                v.y = Mathf.Abs(v.y) + 1f;
                float pick = UnityEngine.Random.value;
                Fx.Emit(flames, end + UnityEngine.Random.insideUnitSphere * 0.3f, v, UnityEngine.Random.Range(0.3f, 0.7f),
                    UnityEngine.Random.Range(0.3f, 0.6f), pick < 0.4f ? Fx.FireCore : Fx.FireGlow);
            }
        }
    }
}
