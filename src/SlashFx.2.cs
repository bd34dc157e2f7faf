/*
 * Spawns a burst of straight cuts in the view plane around this object's position. Each cut has
 * its own clock, offset by a delay of up to 0.12 s, which drives its width and its edge-to-core
 * colour gradient. The object is destroyed once t passes Life + 0.25 s.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Slicing effect: a cluster of flat streaks at random angles around the point, each thick in the
    // middle and thin at the ends. The first cut shows at once, the others follow after short random
    // delays, rise quickly and fade out.
    internal class SlashFx : MonoBehaviour
    {
        const float Life = 0.42f;

        Color core, edge;
        float width;
        readonly List<LineRenderer> cuts = new List<LineRenderer>();
        readonly List<float> delays = new List<float>();
        float t;

        public void Init(Vector3 viewDir, Color core, Color edge, float scale, int count)
        {
            this.core = core;
            this.edge = edge;
            width = 0.09f * scale;
            // A near-zero view direction falls back to forward. Right falls back to world right
            // when viewDir is vertical, so right, up and viewDir stay a usable basis.
            if (viewDir.sqrMagnitude < 0.0001f) viewDir = Vector3.forward; viewDir.Normalize();
            Vector3 right = Vector3.Cross(Vector3.up, viewDir); if (right.sqrMagnitude < 0.0001f) right = Vector3.right; right.Normalize();
            Vector3 up = Vector3.Cross(viewDir, right).normalized;

            for (int i = 0; i < count; i++)
            {
                // Angles in 0..π cover every line orientation once, since a line at ang and at
                // ang+π is the same.
                float ang = Random.Range(0f, Mathf.PI);
                Vector3 dir = right * Mathf.Cos(ang) + up * Mathf.Sin(ang);
                float half = Random.Range(1.4f, 2.8f) * scale;
                // Centres scatter by up to ±0.45·scale in the view plane and are pulled 0.2 back
                // against viewDir.
                Vector3 off = (right * Random.Range(-0.45f, 0.45f) + up * Random.Range(-0.45f, 0.45f)) * scale - viewDir * 0.2f;
                Vector3 c = transform.position + off;
                LineRenderer lr = Fx.NewLine(transform, "cut");
                lr.SetPosition(0, c - dir * half * 0.5f); lr.SetPosition(1, c + dir * half * 0.5f);
                lr.widthCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
                lr.widthMultiplier = 0f;
                cuts.Add(lr);
                delays.Add(i == 0 ? 0f : Random.Range(0f, 0.12f));
            }
        }

        void Update()
        {
            t += Time.deltaTime;
            for (int i = 0; i < cuts.Count; i++)
            {
                LineRenderer lr = cuts[i]; if (lr == null) continue;
                // local is the cut's own progress from 0 to 1. Outside that range the width is
                // zeroed, so delayed cuts stay hidden before they start and after they end.
                float local = (t - delays[i]) / Life;
                if (local < 0f || local > 1f) { lr.widthMultiplier = 0f; continue; }
                float rise = Mathf.Clamp01(local / 0.12f);
                float fade = 1f - Mathf.Clamp01((local - 0.12f) / 0.88f);
                // Width rises over the first 12% of local, then fades. For example, local 0.56
                // gives fade 0.5 and a width of 0.675·width. Width never drops below 0.35·width
                // while the cut is active.
                lr.widthMultiplier = width * Mathf.Lerp(0.35f, 1f, Mathf.Min(rise, fade));
                Gradient g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(edge, 0f), new GradientColorKey(core, 0.5f), new GradientColorKey(edge, 1f) },
                          new[] { new GradientAlphaKey(fade, 0f), new GradientAlphaKey(fade, 1f) });
                lr.colorGradient = g;
            }
            if (t > Life + 0.25f) Destroy(gameObject);
        }
    }
}
