/*
 * Builds and animates a segmented blade chain that reaches out from the caster's wand tip, sweeps
 * through an arc and retracts within 1.24 seconds. Init assembles the hilt, seven link models, a
 * cord line, two trail lines, spark particles and a light, and registers the materials it creates
 * for destruction. Each frame, Pose gets the joint positions from Chain. Chain combines a
 * grow-and-retract size, link scaling to fit the reach, and a swing direction that lags more for
 * each link further out. Pose then places the parts, rebuilds the trails by re-running Chain at
 * earlier times, and drives the glow and sparks during the swing.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Caster-attached 3D model: a barbed chain held at the wand tip, whose
    // links reach out along the swing arc.
    internal class ZabimaruFx : MonoBehaviour
    {
        private const int Segments = 7;

        private const float SegLength = .55f;

        private const float Tilt = 8f;

        /// <summary>
        /// Seconds of history that each motion trail covers.
        /// </summary>
        private const float TrailLife = .16f;

        /// <summary>
        /// Samples per trail. The trail loop in Pose divides by 17, which is this count minus one.
        /// </summary>
        private const int TrailSamples = 18;

        private Transform[] segs = new Transform[Segments];

        /// <summary>
        /// Joint positions: index 0 is the anchor, and index i + 1 is the far end of link i.
        /// </summary>
        private Vector3[] chain = new Vector3[Segments + 1];

        /// <summary>
        /// Scratch joints for the trail pass, kept separate so that chain is not overwritten.
        /// </summary>
        private Vector3[] sample = new Vector3[Segments + 1];

        private Vector3[] tipTrail = new Vector3[TrailSamples];

        private Vector3[] midTrail = new Vector3[TrailSamples];

        private Spell spell;

        private Transform caster;

        private Vector3 castPos;

        private float yaw;

        private float reach;

        private float half;

        private float t;

        private Transform hilt;

        private LineRenderer cord;

        private LineRenderer tipLine;

        private LineRenderer midLine;

        private ParticleSystem sparks;

        private Light glow;

        private List<Material> materials = new List<Material>();

        public void Init(
            Spell spell,
            Transform caster,
            Vector3 castPos,
            float yaw,
            float reach,
            float arc)
        {
            this.spell = spell;
            this.caster = caster;
            this.castPos = castPos;
            this.yaw = yaw;
            // Reach is at least 2. Half the arc is kept between 15 and 150 degrees.
            this.reach = Mathf.Max(2f, reach);
            half = Mathf.Clamp(arc, 30f, 300f) * .5f;

            var metal = Mat(Fx.Solid(
                new Color(.72f, .74f, .79f, 1f),
                .25f));

            var edge = Mat(Fx.Solid(
                new Color(1f, .96f, .95f, 1f),
                1.2f));

            var dark = Mat(Fx.Solid(new Color(.1f, .09f, .09f, 1f), 0f));

            var accent = Mat(Fx.Solid(new Color(.5f, .05f, .07f, 1f), .2f));

            // Hilt: a short dark grip at the wand tip.
            hilt = new GameObject("hilt").transform;
            hilt.SetParent(transform, false);

            Fx.Part(
                hilt,
                PrimitiveType.Cylinder,
                new Vector3(0f, 0f, -.24f),
                new Vector3(.075f, .21f, .075f),
                new Vector3(90f, 0f, 0f),
                accent);

            Fx.Part(
                hilt,
                PrimitiveType.Cylinder,
                new Vector3(0f, 0f, -.01f),
                new Vector3(.26f, .02f, .2f),
                new Vector3(90f, 0f, 0f),
                dark);

            Fx.Part(
                hilt,
                PrimitiveType.Sphere,
                new Vector3(0f, 0f, -.46f),
                Vector3.one * .09f,
                Vector3.zero,
                dark);

            for (var i = 0; i < Segments; i++)
            {
                var link = new GameObject("segment" + i).transform;
                link.SetParent(transform, false);

                // Width tapers from .27 at the first link to .2 at the last.
                var u = i / (float) (Segments - 1);
                var w = Mathf.Lerp(.27f, .2f, u);

                // Flat blade reaching in +z, an edge stripe down one side and
                // a barb on the other.
                Fx.Part(
                    link,
                    PrimitiveType.Cube,
                    new Vector3(0f, 0f, .275f),
                    new Vector3(w, .07f, SegLength * .94f),
                    Vector3.zero,
                    metal);

                // Edge stripe on the negative-x side, slightly taller than the blade so it shows
                // above and below it.
                Fx.Part(
                    link,
                    PrimitiveType.Cube,
                    new Vector3(-w * .5f, 0f, .275f),
                    new Vector3(.035f, .084f, SegLength * .92f),
                    Vector3.zero,
                    edge);

                // Barb on the opposite side: a cube turned 45 degrees about y, set two-thirds of
                // the way along the link.
                Fx.Part(
                    link,
                    PrimitiveType.Cube,
                    new Vector3(w * .5f, 0f, SegLength * .66f),
                    new Vector3(.16f, .063f, .16f),
                    new Vector3(0f, 45f, 0f),
                    metal);

                // The last link gets a point, a diamond stretched 2.6 times along z past the end
                // of the link.
                if (i == Segments - 1)
                {
                    var point = new GameObject("tip").transform;
                    point.SetParent(link, false);
                    point.localPosition = new Vector3(0f, 0f, .495f);
                    point.localScale = new Vector3(1f, 1f, 2.6f);

                    Fx.Part(
                        point,
                        PrimitiveType.Cube,
                        Vector3.zero,
                        new Vector3(w * .7f, .07f, w * .7f),
                        new Vector3(0f, 45f, 0f),
                        metal);
                }

                segs[i] = link;
            }

            // The cord gets one point per joint, so it passes through all of them.
            cord = Fx.NewLine(transform, "cord");
            cord.positionCount = Segments + 1;
            cord.startColor = new Color(.4f, .04f, .06f, 1f);
            cord.endColor = cord.startColor;

            tipLine = NewTrail("tipTrail");
            midLine = NewTrail("midTrail");

            sparks = Fx.NewParticles(transform, "sparks", 300, .3f);

            var glowObject = new GameObject("glow");
            glowObject.transform.SetParent(transform, false);

            glow = Fx.AddLight(glowObject, Fx.ReiatsuRed, 7f);

            // Posing once here fills chain, so the opening spark burst starts at the anchor.
            Pose(0f);

            for (var i = 0; i < 24; i++)
                Fx.Emit(
                    sparks,
                    chain[0] + UnityEngine.Random.insideUnitSphere * .25f,
                    UnityEngine.Random.onUnitSphere *
                    UnityEngine.Random.Range(1f, 3f),
                    UnityEngine.Random.Range(.05f, .14f),
                    UnityEngine.Random.Range(.25f, .5f),
                    UnityEngine.Random.value < .7f
                        ? Fx.ReiatsuRed
                        : Color.white);
        }

        /// <summary>
        /// Registers a created material so that OnDestroy frees it.
        /// </summary>
        Material Mat(Material m)
        {
            materials.Add(m);

            return m;
        }

        LineRenderer NewTrail(string name)
        {
            var line = Fx.NewLine(transform, name);
            line.sharedMaterial = Fx.SoftLine;
            // Stays empty until SetTrail has at least two samples.
            line.positionCount = 0;

            line.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0f),
                new Keyframe(.75f, .8f),
                new Keyframe(1f, 1f));

            var gradient = new Gradient();

            // Colour runs from red at the oldest sample to white at the newest. Alpha starts at
            // zero, so the trail fades in from its tail.
            gradient.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(Fx.ReiatsuRed, 0f),
                    new GradientColorKey(
                        new Color(1f, .6f, .55f, 1f),
                        .7f),
                    new GradientColorKey(Color.white, 1f)
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(SegLength, .6f),
                    new GradientAlphaKey(.9f, 1f)
                });

            line.colorGradient = gradient;

            return line;
        }

        void Update()
        {
            t += Time.deltaTime;

            // Lifetime. Size reaches zero at 1.19s, just before this.
            if (t >= 1.24f)
            {
                Destroy(gameObject);
                return;
            }

            Pose(t);
        }

        Vector3 Anchor()
        {
            // Follows the wand tip when one is found. Otherwise it uses a point 1.25 up and offset
            // by (.3, 0, .3), rotated by the cast yaw, from the caster, or from the cast position
            // if the caster is gone.
            if (spell != null && PokeAim.WandTip(spell, out var tip))
                return tip;

            var root = caster != null ? caster.position : castPos;
            var rotation = Quaternion.Euler(0f, yaw, 0f);

            return root + Vector3.up * 1.25f + rotation *
                new Vector3(.3f, 0f, .3f);
        }

        // Extension out of the wand tip: grow, hold, then retract.
        static float Size(float time)
        {
            var grow = Mathf.Clamp01(time / .14f);
            // Ease-out growth over .14s: at .07s the linear .5 becomes .75. Shrinking starts at
            // .99s and reaches zero at 1.19s, and the smaller factor wins.
            grow = 1f - (1f - grow) * (1f - grow);

            var rest = 1.04f;
            var shrink = 1f - Mathf.Clamp01((time - (rest - .05f)) / .2f);

            return Mathf.Min(grow, shrink);
        }

        // Extra slack as the chain swings outward, gathered back in once it
        // starts recoiling.
        static float Extension(float time)
        {
            // The cast term's input goes from 0 to 1 between .182s and .344s. The recoil term's
            // input does the same between .67s (.26 + .36 + .05) and .97s. The smaller of the two
            // scales the slack.
            var cast = ZabimaruTiming.Ease((time - .182f) / .162f);
            var recoil = 1f -
                         ZabimaruTiming.Ease(
                             (time - .26f -
                              .36f -
                              .05f) / .3f);

            return Mathf.Min(cast, recoil);
        }

        Vector3 Dir(float time, Vector3 forward, Vector3 normal)
        {
            // Turns the yaw's forward vector about the tilted normal by the angle ZabimaruTiming
            // gives for this time and half-arc.
            return Quaternion.AngleAxis(
                       ZabimaruTiming.Angle(time, half),
                       normal) * forward;
        }

        // Fills `into` with the chain's joint positions at a point in time.
        void Chain(
            float time,
            Vector3 anchor,
            Vector3 forward,
            Vector3 normal,
            Vector3[] into,
            out float segScale,
            out float size)
        {
            size = Size(time);

            // Links shrink to fit short reaches; longer reaches add slack to
            // each link instead.
            var path = Mathf.Max(1f, reach - .35f);
            // Natural length of the full chain is .55 times 7 = 3.85. Example: reach 3 gives path
            // 2.65, segScale about .69 and no slack. Reach 6 gives path 5.65, segScale 1 and slack
            // of (5.65 - 3.85) / 7, about .26 per link, before Extension scales it.
            var baseline = SegLength * 7f;
            segScale = Mathf.Min(1f, path / baseline);

            var slack = Mathf.Max(0f, path - baseline * segScale) /
                        Segments *
                        Extension(time);

            var cum = anchor;
            into[0] = cum;

            for (var i = 0; i < Segments; i++)
            {
                // Each link samples the swing .018s further in the past than the one before it, so
                // outer links lag and the chain whips. Size scales every step together.
                cum += Dir(
                    time - (i + 1) * .018f,
                    forward,
                    normal) * (SegLength * segScale + slack) *
                    size;

                into[i + 1] = cum;
            }
        }

        void Pose(float time)
        {
            var anchor = Anchor();
            var forward = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            // Up, tilted 8 degrees about forward, so the swing plane is slightly banked.
            var normal = Quaternion.AngleAxis(Tilt, forward) * Vector3.up;

            Chain(time, anchor, forward, normal, chain, out var segScale,
                out var size);

            var visible = size > .01f;

            // Undelayed swing direction, used for the hilt and the spark axis.
            var tipDir = Dir(time, forward, normal);

            hilt.gameObject.SetActive(visible);
            hilt.position = anchor;

            hilt.rotation = Quaternion.LookRotation(tipDir, normal);

            // The floor keeps the scale above zero while the hilt is hidden.
            hilt.localScale = Vector3.one *
                              Mathf.Max(.001f, size);

            for (var i = 0; i < Segments; i++)
            {
                var link = segs[i];
                link.gameObject.SetActive(visible);

                var dir = Dir(
                    time - (i + 1) * .018f,
                    forward,
                    normal);

                // Each link sits at its own joint and points along its own delayed direction.
                // Slack widens the joint spacing but not the link length, so the cord drawn
                // through every joint spans the gaps.
                link.position = chain[i];
                link.rotation = Quaternion.LookRotation(dir, normal);

                // Links shrink lengthwise with the chain's scaled length.
                link.localScale = new Vector3(size, size, size * segScale);
            }

            cord.SetPositions(chain);

            cord.widthMultiplier = .035f * size;

            // Motion trails: the tip replays its path behind it, and the
            // middle link leaves a fainter copy of its own.
            var since = .182f;
            // Trails record samples only from .182s to .72s.
            var until = .72f;
            var count = 0;

            for (var i = 0; i < TrailSamples; i++)
            {
                // Samples run from TrailLife before now up to now. Those outside the swing window
                // are skipped, so early in the swing the count is small.
                var past = time - TrailLife * (1f - i / 17f);

                if (past < since || past > until)
                    continue;

                float segScale2;
                float size2;

                // Re-runs Chain at the past time with the current anchor and facing, so the trail
                // follows the caster. The scale outputs are not used.
                Chain(
                    past,
                    anchor,
                    forward,
                    normal,
                    sample,
                    out segScale2,
                    out size2);

                // sample[Segments] is the chain tip, and sample[4] is the far end of the fourth
                // link.
                tipTrail[count] = sample[Segments];
                midTrail[count] = sample[4];
                count++;
            }

            SetTrail(tipLine, tipTrail, count, .6f * size);
            SetTrail(midLine, midTrail, count, .32f * size);

            var swinging = time > since && time < until;
            var mid = chain[4];

            if (glow != null)
            {
                glow.transform.position = mid;
                // Brighter during the swing, and scaled by size so the light fades with the chain.
                glow.intensity = (swinging ? 5f : 2f) * size;
            }

            // Sparks flick off the spinning blade mid-swing.
            if (swinging && sparks != null)
            {
                // Direction perpendicular to the blade within the swing plane.
                var spinAxis = -Vector3.Cross(normal, tipDir);

                for (var s = 0; s < 3; s++)
                {
                    // Picks a random joint from 1 to Segments. The int overload of Range excludes
                    // its upper bound, and the anchor is never picked.
                    var link = chain[UnityEngine.Random.Range(1, Segments + 1)];

                    Fx.Emit(
                        sparks,
                        link + UnityEngine.Random.insideUnitSphere * .1f,
                        spinAxis * UnityEngine.Random.Range(1f, 4f) +
                        UnityEngine.Random.insideUnitSphere * .8f,
                        UnityEngine.Random.Range(.05f, .13f),
                        UnityEngine.Random.Range(.2f, .45f),
                        UnityEngine.Random.value < .6f
                            ? Fx.ReiatsuRed
                            : new Color(1f, .75f, .6f, 1f));
                }
            }
        }

        static void SetTrail(
            LineRenderer lr,
            Vector3[] pts,
            int count,
            float width)
        {
            if (lr == null)
                return;

            // A line needs two points; with fewer, the line is cleared.
            if (count < 2)
            {
                lr.positionCount = 0;
                return;
            }

            lr.positionCount = count;

            for (var i = 0; i < count; i++)
                lr.SetPosition(i, pts[i]);

            lr.widthMultiplier = width;
        }

        void OnDestroy()
        {
            // Frees only the materials registered through Mat.
            foreach (var m in materials)
                if (m != null)
                    Destroy(m);
        }

        public ZabimaruFx()
        {
        }
    }
}
