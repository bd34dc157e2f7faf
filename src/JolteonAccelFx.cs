/*
 * Draws two electric effects as child LineRenderers that each component creates in Init and
 * redraws every frame in Update, until it destroys its own GameObject. The speed trail samples the
 * target's position into a fixed history, draws two offset ribbons along it whose opacity follows
 * how far the target moved across that history, and rerolls a jagged spark near the target at
 * random intervals. The burst grows a ground circle under the caster and rerolls eight jagged arcs
 * from it every 0.05 s, fading them and a light over 0.7 s. Update relies on the lines Init
 * creates.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Yellow storm trail where Jolteon runs, with a crackle hopping around the runner.
    /// </summary>
    internal class JolteonSpeedFx : MonoBehaviour
    {
        /// <summary>
        /// Number of sampled positions, and also the point count of both ribbons, so history slot i
        /// maps to ribbon point i.
        /// </summary>
        const int Trail = 14;
        readonly Vector3[] history = new Vector3[Trail];
        Transform target;
        float until;
        /// <summary>
        /// How many history slots hold real samples; it grows by one per sample up to Trail, and
        /// slots past it are still zero vectors.
        /// </summary>
        int filled;
        float nextSample, nextRoll;
        LineRenderer left, right, crackle;

        public void Init(Transform target, float seconds)
        {
            this.target = target;
            until = Time.time + seconds;
            left = Fx.NewLine(transform, "left");
            left.positionCount = Trail;
            left.sharedMaterial = Fx.SoftLine;
            right = Fx.NewLine(transform, "right");
            right.positionCount = Trail;
            right.sharedMaterial = Fx.SoftLine;
            crackle = Fx.NewLine(transform, "crackle");
            crackle.positionCount = 6;
            // A round starting or ending destroys the effect early; OnDestroy removes both
            // handlers.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            if (target == null || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time >= nextSample)
            {
                nextSample = Time.time + 0.03f;
                // Shift each sample one slot older and drop the oldest, so slot 0 is always the
                // newest position; at 0.03 s per sample the 14 points span about 0.39 s of path.
                for (var i = Trail - 1; i > 0; i--) history[i] = history[i - 1];
                history[0] = target.position;
                filled = Mathf.Min(Trail, filled + 1);
            }
            // The storm fades as Jolteon slows.
            var speed = filled > 1 ? (history[0] - history[filled - 1]).magnitude : 0f;
            // Distance from the newest to the oldest filled sample, divided by 2.5 and clamped:
            // moving 1.25 units across the window gives 0.5, and 2.5 or more gives full opacity.
            var fade = Mathf.Clamp01(speed / 2.5f);

            // Sideways offset of 0.25, perpendicular to the target's facing in the horizontal
            // plane; the ribbons sit on opposite sides at heights 0.9 and 1.2.
            var right3 = Vector3.Cross(Vector3.up, target.forward).normalized * 0.25f;
            for (var i = 0; i < Trail; i++)
            {
                // Until the history fills, points past the last real sample repeat it instead of
                // reading zero vectors, so the ribbons don't stretch to the world origin.
                var p = history[Mathf.Min(i, Mathf.Max(0, filled - 1))];
                left.SetPosition(i, p + Vector3.up * 0.9f - right3);
                right.SetPosition(i, p + Vector3.up * 1.2f + right3);
            }
            right.startColor = left.startColor = new Color(Fx.JolteonYellow.r, Fx.JolteonYellow.g, Fx.JolteonYellow.b, 0.8f * fade);
            // Alpha runs from 0.8 × fade at the newest end to zero at the oldest end.
            right.endColor = left.endColor = new Color(Fx.JolteonYellow.r, Fx.JolteonYellow.g, Fx.JolteonYellow.b, 0f);
            left.widthMultiplier = right.widthMultiplier = 0.08f;

            // The crackle is its own line, hopping under and around Jolteon.
            if (Time.time >= nextRoll)
            {
                // A new spark every 0.08–0.25 s, 0.3–1.7 above the target, jittered by up to 0.35,
                // 0.4 long; on frames between rerolls the else branch multiplies its width by 0.8,
                // so it thins out.
                nextRoll = Time.time + Random.Range(0.08f, 0.25f);
                var at = target.position + Vector3.up * Random.Range(0.3f, 1.7f) + Random.insideUnitSphere * 0.35f;
                Fx.JolteonJag(crackle, at, at + Random.onUnitSphere * 0.4f, 0.08f);
                Fx.SetLine(crackle, Fx.JolteonWhite, 1f, 0.025f);
            }
            else crackle.widthMultiplier *= 0.8f;
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>A ground ring of volts on cast, with bolts arcing from the caster.</summary>
    internal class JolteonBurstFx : MonoBehaviour
    {
        /// <summary>
        /// Total lifetime in seconds; p = t / Life drives every fade and the ring's growth.
        /// </summary>
        const float Life = 0.7f;
        Transform caster;
        Vector3 center;
        float radius;
        float t;
        LineRenderer floor;
        readonly System.Collections.Generic.List<LineRenderer> arcs = new System.Collections.Generic.List<LineRenderer>();
        Light glow;
        float nextRoll;

        public void Init(Transform caster, Vector3 center, float radius)
        {
            this.caster = caster;
            this.center = center;
            this.radius = radius;
            floor = Fx.NewLine(transform, "floor");
            floor.loop = true;
            floor.positionCount = 64;
            floor.sharedMaterial = Fx.SoftLine;
            for (var i = 0; i < 8; i++)
            {
                var l = Fx.NewLine(transform, "arc" + i);
                l.positionCount = 8;
                arcs.Add(l);
            }
            // Update fades this light's intensity linearly from 6 to 0 over the lifetime.
            glow = Fx.AddLight(gameObject, Fx.JolteonYellow, radius * 1.5f);
            transform.position = center;
        }

        void Update()
        {
            t += Time.deltaTime;
            var p = Mathf.Clamp01(t / Life);
            if (p >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            // The centre follows the caster at height 1.1 while the caster exists, then falls back
            // to the cast point.
            var at = caster != null ? caster.position + Vector3.up * 1.1f : center;
            var g = Combat.GroundBelow(at, caster, 3f) + Vector3.up * 0.06f;
            // The radius eases out as radius × (1 − (1 − p)²): at p = 0.5 it is already 0.75 ×
            // radius.
            Fx.SnorlaxCircle(floor, g, radius * (1f - (1f - p) * (1f - p)), 0.05f, t * 20f);
            Fx.SetLine(floor, Fx.JolteonYellow, 1f - p, 0.25f);
            if (Time.time >= nextRoll)
            {
                // All eight arcs reroll together every 0.05 s, each to a random point 0.8–2.2 away
                // and randomly white or yellow.
                nextRoll = Time.time + 0.05f;
                foreach (var arc in arcs)
                {
                    var end = at + Random.onUnitSphere * Random.Range(0.8f, 2.2f);
                    Fx.JolteonJag(arc, at, end, 0.2f);
                    Fx.SetLine(arc, Random.value < 0.5f ? Fx.JolteonWhite : Fx.JolteonYellow, 1f - p, 0.06f);
                }
            }
            if (glow != null) glow.intensity = 6f * (1f - p);
        }
    }
}
