/*
 * Spawns count straight cuts at random angles in the plane facing viewDir, scattered around the
 * object's position, each with its own start delay. Over Life, each cut widens from 35% to full in
 * its first 12%, then narrows and fades over the remaining 88%. The cut positions use
 * transform.position at Init, so the object must be placed before Init runs.
 */
using UnityEngine;

namespace JujutsuWand;

/// <summary>
/// A group of thin glowing slashes that flash brightly and then fade.
/// One-shot; cleans itself up.
/// </summary>
internal class SlashFx : MonoBehaviour
{
    const float Life = 0.42f;
    Color core, edge;
    float width;
    readonly System.Collections.Generic.List<LineRenderer> cuts = new();
    readonly System.Collections.Generic.List<float> delays = new();
    float t;

    public void Init(Vector3 viewDir, Color core, Color edge, float scale, int count)
    {
        this.core = core;
        this.edge = edge;
        width = 0.09f * scale;

        // A zero view direction falls back to world forward.
        if (viewDir.sqrMagnitude < 1e-4f)
        {
            viewDir = Vector3.forward;
        }

        viewDir.Normalize();
        // A view direction straight up or down makes this cross product zero, so right falls back
        // to world right.
        Vector3 right = Vector3.Cross(Vector3.up, viewDir);

        if (right.sqrMagnitude < 1e-4f)
        {
            right = Vector3.right;
        }

        right.Normalize();
        Vector3 up = Vector3.Cross(viewDir, right).normalized;

        for (int i = 0; i < count; i++)
        {
            // Angles from 0 to π cover every orientation, because a line at a and at a + π is the
            // same line.
            float angle = Random.Range(0f, Mathf.PI);
            Vector3 axis = right * Mathf.Cos(angle) + up * Mathf.Sin(angle);

            float length = Random.Range(1.4f, 2.8f) * scale;
            // Each cut is scattered within ±0.45 × scale in the plane and moved 0.2 against
            // viewDir.
            Vector3 offset = (right * Random.Range(-0.45f, 0.45f) + up * Random.Range(-0.45f, 0.45f)) * scale - viewDir * 0.2f;
            Vector3 center = transform.position + offset;

            LineRenderer cut = Fx.NewLine(transform, "cut");

            cut.SetPosition(0, center - axis * (length * 0.5f));
            cut.SetPosition(1, center + axis * (length * 0.5f));
            cut.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
            // Cuts start with zero width, and Update sets their real width once their delay has
            // passed.
            cut.widthMultiplier = 0f;

            this.cuts.Add(cut);
            // The first cut starts at once, and the others wait up to 0.12 seconds.
            this.delays.Add(i == 0 ? 0f : Random.Range(0f, 0.12f));
        }
    }

    void Update()
    {
        this.t += Time.deltaTime;

        for (int i = 0; i < this.cuts.Count; i++)
        {
            LineRenderer cut = this.cuts[i];

            if (cut == null)
            {
                continue;
            }

            // This local t shadows the field and is the cut's own normalized phase, running from 0
            // to 1 over Life after its delay.
            float t = (this.t - this.delays[i]) / Life;

            if (t < 0f || t > 1f)
            {
                cut.widthMultiplier = 0f;

                continue;
            }

            float flash = Mathf.Clamp01(t / 0.12f);
            float fade = 1f - Mathf.Clamp01((t - 0.12f) / 0.88f);

            // For example, at phase 0.06 flash is 0.5 and fade is 1, so the width factor is
            // Lerp(0.35, 1, 0.5) = 0.675. At phase 0.56 flash is 1 and fade is 0.5, which gives
            // the same 0.675.
            cut.widthMultiplier = this.width * Mathf.Lerp(0.35f, 1f, Mathf.Min(flash, fade));

            // A new gradient is built for each cut every frame: edge color at both ends, core
            // color in the middle, and one alpha equal to fade along the whole line.
            Gradient gradient = new Gradient();

            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(this.edge, 0f), new GradientColorKey(this.core, 0.5f), new GradientColorKey(this.edge, 1f),
                },
                new[]
                {
                    new GradientAlphaKey(fade, 0f), new GradientAlphaKey(fade, 1f),
                });

            cut.colorGradient = gradient;
        }

        // The latest delay is 0.12, so every cut's phase has passed 1 by 0.54 seconds, well before
        // this 0.67-second cutoff.
        if (this.t > Life + 0.25f)
        {
            Destroy(gameObject);
        }
    }
}
