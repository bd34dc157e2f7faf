/*
 * Animates a jointed blade anchored near the caster for 1.24 s. Init builds the hilt, the
 * segments, the cord, two trails, sparks and a light once. Each frame, Pose gets a joint chain
 * from Chain, places the parts along it, redraws the trails, and drives the light and sparks. Each
 * joint takes the swing angle from a slightly earlier time, so outer segments lag behind inner
 * ones. Size scales the blade in and out, and Extension opens gaps between segments mid-swing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Zabimaru: a segmented blade built from primitives — a hilt and seven jointed segments on a
    // cord — that grows out of the wand tip, sweeps across its arc leaving red trails and sparks,
    // then retracts.
    internal class ZabimaruFx : MonoBehaviour
    {
        const int Segments = 7;
        const float SegLength = 0.55f, Tilt = 8f;
        const float TrailLife = 0.16f;
        const int TrailSamples = 18;
        Spell spell;
        Transform caster;
        Vector3 castPos;
        float yaw, reach, half;
        readonly Transform[] segs = new Transform[Segments];
        /// <summary>
        /// chain holds Segments+1 points: index 0 is the anchor and index i+1 is the far end of
        /// segment i.
        /// </summary>
        readonly Vector3[] chain = new Vector3[Segments + 1];
        /// <summary>
        /// sample is scratch space for the past poses computed while building trails, so chain is
        /// not overwritten.
        /// </summary>
        readonly Vector3[] sample = new Vector3[Segments + 1];
        Transform hilt;
        LineRenderer cord, tipLine, midLine;
        ParticleSystem sparks;
        Light glow;
        float t;
        /// <summary>
        /// Trail points are stored oldest first, and only the first count entries written this
        /// frame are valid.
        /// </summary>
        readonly Vector3[] tipTrail = new Vector3[TrailSamples], midTrail = new Vector3[TrailSamples];
        readonly List<Material> materials = new List<Material>();

        public void Init(Spell spell, Transform caster, Vector3 castPos, float yaw, float reach, float arc)
        {
            this.spell = spell; this.caster = caster; this.castPos = castPos; this.yaw = yaw;
            // reach is floored at 2 and arc is clamped to 30–300 degrees. half is the half-angle
            // passed to the swing timing.
            this.reach = Mathf.Max(2f, reach); half = Mathf.Clamp(arc, 30f, 300f) * .5f;
            Material steel = Mat(Fx.Solid(new Color(.72f, .74f, .79f, 1f), .25f, false));
            Material white = Mat(Fx.Solid(new Color(1f, .96f, .95f, 1f), 1.2f, false));
            Material black = Mat(Fx.Solid(new Color(.1f, .09f, .09f, 1f), .0f, false));
            Material red = Mat(Fx.Solid(new Color(.5f, .05f, .07f, 1f), .2f, false));

            hilt = new GameObject("hilt").transform; hilt.SetParent(transform, false);
            Fx.Part(hilt, PrimitiveType.Cylinder, new Vector3(0, 0, -.24f), new Vector3(.075f, .21f, .075f), new Vector3(90, 0, 0), red);
            Fx.Part(hilt, PrimitiveType.Cylinder, new Vector3(0, 0, -.01f), new Vector3(.26f, .02f, .2f), new Vector3(90, 0, 0), black);
            Fx.Part(hilt, PrimitiveType.Sphere, new Vector3(0, 0, -.46f), Vector3.one * .09f, Vector3.zero, black);

            for (int i = 0; i < Segments; i++)
            {
                Transform s = new GameObject("segment" + i).transform; s.SetParent(transform, false);
                // p runs from 0 to 1 from the first segment to the last, narrowing width from 0.27
                // to 0.2.
                float p = (float)i / (Segments - 1), width = Mathf.Lerp(.27f, .2f, p);
                Fx.Part(s, PrimitiveType.Cube, new Vector3(0, 0, SegLength * .5f), new Vector3(width, .07f, SegLength - .033f), Vector3.zero, steel);
                Fx.Part(s, PrimitiveType.Cube, new Vector3(-width * .5f, 0, SegLength * .5f), new Vector3(.035f, .084f, SegLength - .044f), Vector3.zero, white);
                Fx.Part(s, PrimitiveType.Cube, new Vector3(width * .5f, 0, SegLength * .66f), new Vector3(TrailLife, .063f, TrailLife), new Vector3(0, 45, 0), steel);
                // Only the last segment gets a diamond tip, stretched 2.6 times along its length.
                if (i == Segments - 1)
                {
                    Transform tip = new GameObject("tip").transform; tip.SetParent(s, false);
                    tip.localPosition = new Vector3(0, 0, .495f); tip.localScale = new Vector3(1, 1, 2.6f);
                    Fx.Part(tip, PrimitiveType.Cube, Vector3.zero, new Vector3(width * .7f, .07f, width * .7f), new Vector3(0, 45, 0), steel);
                }
                segs[i] = s;
            }

            // The cord has one point per joint, matching chain's length, so SetPositions can take
            // the whole array.
            cord = Fx.NewLine(transform, "cord"); cord.positionCount = Segments + 1;
            cord.startColor = cord.endColor = new Color(.4f, .04f, .06f, 1f);
            tipLine = NewTrail("tipTrail"); midLine = NewTrail("midTrail");
            sparks = Fx.NewParticles(transform, "sparks", 300, .3f);
            GameObject lightObject = new GameObject("glow"); lightObject.transform.SetParent(transform, false);
            glow = Fx.AddLight(lightObject, Fx.ReiatsuRed, 7f);
            // Pose(0) fills chain before the opening spark burst, which is centred on chain[0],
            // the anchor.
            Pose(0f);
            for (int i = 0; i < 24; i++)
                Fx.Emit(sparks, chain[0] + UnityEngine.Random.insideUnitSphere * .25f, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1f, 3f),
                        UnityEngine.Random.Range(.05f, .14f), UnityEngine.Random.Range(.25f, .5f),
                        UnityEngine.Random.value < .7f ? Fx.ReiatsuRed : Color.white);
        }

        Material Mat(Material m) { materials.Add(m); return m; }
        LineRenderer NewTrail(string name)
        {
            LineRenderer tr = Fx.NewLine(transform, name);
            tr.sharedMaterial = Fx.SoftLine; tr.positionCount = 0;
            tr.widthCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(.75f, .8f), new Keyframe(1, 1));
            Gradient g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(Fx.ReiatsuRed, 0), new GradientColorKey(new Color(1, .6f, .55f), .7f), new GradientColorKey(Color.white, 1) },
                      new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(.55f, .6f), new GradientAlphaKey(.9f, 1) });
            tr.colorGradient = g; return tr;
        }

        void Update()
        {
            t += Time.deltaTime; if (t >= 1.24f) { Destroy(gameObject); return; } Pose(t);
        }

        Vector3 Anchor()
        {
            Vector3 tip;
            if (spell != null && PokeAim.WandTip(spell, out tip)) return tip;
            // Without a wand tip, the anchor is 1.25 up from the caster, or from castPos if there
            // is no caster, plus a (0.3, 0.3) offset rotated by yaw.
            return (caster != null ? caster.position : castPos) + Vector3.up * 1.25f + Quaternion.Euler(0, yaw, 0) * new Vector3(.3f, 0, .3f);
        }

        static float Size(float time)
        {
            // grow eases out over 0.14 s; for example, t=0.07 gives 0.75. shrink falls from 1 at
            // 0.99 s to 0 at 1.19 s, before the destroy at 1.24 s.
            float grow = Mathf.Clamp01(time / .14f);
            grow = 1f - (1f - grow) * (1f - grow);
            float shrink = 1f - Mathf.Clamp01((time - (1.04f - .05f)) / .2f);
            return Mathf.Min(grow, shrink);
        }

        static float Extension(float time)
        {
            // The arguments passed to Ease span 0..1 over 0.182–0.344 s for growth and over
            // 0.67–0.97 s for retraction.
            float grow = ZabimaruTiming.Ease((time - .182f) / .162f);
            float retract = 1f - ZabimaruTiming.Ease((time - .26f - .36f - .05f) / .3f);
            return Mathf.Min(grow, retract);
        }

        Vector3 Dir(float time, Vector3 forward, Vector3 normal)
        {
            return Quaternion.AngleAxis(ZabimaruTiming.Angle(time, half), normal) * forward;
        }

        void Chain(float time, Vector3 anchor, Vector3 forward, Vector3 normal, Vector3[] into, out float segScale, out float size)
        {
            // length is reach minus 0.35, at least 1, and rest is 7 × 0.55 = 3.85. For example,
            // reach 6 gives segScale 1 and a gap of (5.65 − 3.85) / 7 ≈ 0.257 per segment, times
            // Extension.
            size = Size(time); float length = Mathf.Max(1f, reach - .35f), rest = Segments * SegLength;
            segScale = Mathf.Min(1f, length / rest);
            float gap = Mathf.Max(0f, length - rest * segScale) / Segments * Extension(time);
            Vector3 anchorPoint = anchor;
            into[0] = anchorPoint;
            for (int i = 0; i < Segments; i++)
            {
                // Each joint uses the angle from 0.018 s earlier than the joint before it, which
                // makes the whip-like lag.
                anchorPoint += Dir(time - (i + 1) * .018f, forward, normal) * (SegLength * segScale + gap) * size;
                into[i + 1] = anchorPoint;
            }
        }

        void Pose(float time)
        {
            Vector3 anchor = Anchor(), forward = Quaternion.Euler(0, yaw, 0) * Vector3.forward;
            // The swing plane's normal is up tilted 8 degrees about forward, so the arc is
            // slightly slanted.
            Vector3 normal = Quaternion.AngleAxis(8f, forward) * Vector3.up;
            float segScale, size;
            Chain(time, anchor, forward, normal, chain, out segScale, out size);
            // Parts are hidden whenever size is at most 0.01, which includes time 0 and the end of
            // the shrink.
            bool retracted = size <= .01f;

            Vector3 hiltDir = Dir(time, forward, normal);
            hilt.gameObject.SetActive(!retracted);
            hilt.position = anchor;
            hilt.rotation = Quaternion.LookRotation(hiltDir, normal);
            hilt.localScale = Vector3.one * Mathf.Max(.001f, size);

            for (int i = 0; i < Segments; i++)
            {
                Transform s = segs[i];
                s.gameObject.SetActive(!retracted);
                Vector3 axis = Dir(time - (i + 1) * .018f, forward, normal);
                s.position = chain[i]; s.rotation = Quaternion.LookRotation(axis, normal);
                // Only the depth axis takes segScale, so shortening a segment does not thin it.
                s.localScale = new Vector3(size, size, size * segScale);
            }
            cord.SetPositions(chain); cord.widthMultiplier = .035f * size;

            float start = .182f, end = .72f;
            int count = 0;
            for (int i = 0; i < TrailSamples; i++)
            {
                // Samples span the last 0.16 s, oldest first, from i=0 at time − 0.16 to i=17 at
                // the current time. Only samples inside the 0.182–0.72 s cutting window are kept.
                float sampleTime = time - TrailLife * (1f - i / (float)(TrailSamples - 1));
                if (sampleTime < start || sampleTime > end) continue;
                float sampleScale, sampleSize; Vector3[] buffer = sample;
                Chain(sampleTime, anchor, forward, normal, buffer, out sampleScale, out sampleSize);
                // The tip trail follows the last joint and the mid trail follows joint 4, which is
                // (7+1)/2.
                tipTrail[count] = buffer[Segments]; midTrail[count] = buffer[(Segments + 1) / 2]; count++;
            }
            SetTrail(tipLine, tipTrail, count, .6f * size);
            SetTrail(midLine, midTrail, count, .32f * size);

            bool cutting = time > start && time < end;
            if (glow != null)
            {
                glow.transform.position = chain[(Segments + 1) / 2];
                glow.intensity = (cutting ? 5f : 2f) * size;
            }
            if (cutting && sparks != null)
            {
                // The negated cross product is perpendicular to the blade and lies in the swing
                // plane.
                Vector3 slash = -Vector3.Cross(normal, hiltDir);
                for (int i = 0; i < 3; i++)
                {
                    // The integer Random.Range excludes its maximum, so sparks start from joints 1
                    // to 7 and never from the anchor.
                    Vector3 point = chain[UnityEngine.Random.Range(1, Segments + 1)];
                    Fx.Emit(sparks, point + UnityEngine.Random.insideUnitSphere * .1f, slash * UnityEngine.Random.Range(1f, 4f) + UnityEngine.Random.insideUnitSphere * .8f,
                            UnityEngine.Random.Range(.05f, .13f), UnityEngine.Random.Range(.2f, .45f), UnityEngine.Random.value < .6f ? Fx.ReiatsuRed : new Color(1f, .75f, .6f, 1f));
                }
            }
        }

        static void SetTrail(LineRenderer lr, Vector3[] pts, int count, float width)
        {
            if (lr == null) return;
            // Fewer than two points cannot form a line, so the trail is cleared.
            if (count < 2) { lr.positionCount = 0; return; }
            lr.positionCount = count;
            for (int i = 0; i < count; i++) lr.SetPosition(i, pts[i]);
            lr.widthMultiplier = width;
        }

        void OnDestroy()
        {
            // Only the materials registered through Mat in Init are destroyed here.
            foreach (Material m in materials) if (m != null) Destroy(m);
        }
    }
}
