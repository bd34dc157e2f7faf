/*
 * Draws the client-side visuals for a crimson kit: a short flickering bolt between two points, an
 * arm and sword that stabs a target and follows it, and the burst left when that target is sealed
 * away. Each class is a MonoBehaviour set up by an Init call. Init builds its own line renderers,
 * primitives, particles or light and poses the first frame. Update then steps the effect until a
 * fixed end time and destroys its own GameObject. The stab and seal effects look their target up
 * by network id in NetworkClient.spawned and fall back to the given position when it is missing.
 * Timing comes from a local t accumulated from Time.deltaTime.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---- Crimson Bolt: a jagged crimson line from one point to another (core plus glow)
    internal class ItachiBoltFx : MonoBehaviour
    {
        /// <summary>
        /// Each bolt line has 12 vertices, and the whole bolt lives 0.3 s.
        /// </summary>
        private const int Points = 12;
        private const float Life = 0.3f;
        /// <summary>
        /// One vertex buffer is shared by both lines, so core and glow always trace the same jagged
        /// path.
        /// </summary>
        private readonly Vector3[] pts = new Vector3[Points];
        private LineRenderer core, glow;
        private Vector3 a, b;
        private float t, nextJitter;

        public void Init(Vector3 from, Vector3 to)
        {
            a = from;
            b = to;
            core = Fx.NewLine(transform, "core");
            core.positionCount = Points;
            glow = Fx.NewLine(transform, "glow");
            glow.sharedMaterial = Fx.SoftLine;
            glow.positionCount = Points;
            // Stepping once in Init gives the lines a shape on the frame they are created;
            // nextJitter starts at 0, so this first call always carves.
            Step();
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life)
            {
                Destroy(gameObject);
                return;
            }
            Step();
        }

        private void Step()
        {
            // c falls linearly from 1 to 0 over Life and scales both lines.
            var c = 1f - Mathf.Clamp01(t / Life);
            if (Time.time >= nextJitter)
            {
                nextJitter = Time.time + 0.04f; // re-carve the lightning 25Hz
                // Zigzag amplitude grows with length and is capped. A 10-unit bolt gets 0.05 +
                // 0.03·10 = 0.35, and any bolt from about 15 units on gets 0.5.
                Fx.Jagged(pts, a, b, Mathf.Min(0.5f, 0.05f + 0.03f * Vector3.Distance(a, b)));
                core.SetPositions(pts);
                glow.SetPositions(pts);
            }
            Fx.SetLine(core, new Color(1f, 0.85f, 0.75f, 1f), c, 0.05f);
            Fx.SetLine(glow, Fx.ItachiRed, 0.7f * c, Life);
        }
    }

    // ---- Totsuka: an at-scale arm reaching from the caster's shoulder toward the target, holding a
    // long crimson sword; it winds up, stabs, holds through the seal, then withdraws.
    // Moves with the caster every frame.
    internal class ItachiTotsukaFx : MonoBehaviour
    {
        /// <summary>
        /// Resting blade length in sword space, before the caster scale on the sword is applied.
        /// </summary>
        private const float BladeLength = 1.8f;

        /// <summary>
        /// castFrom stands in for the caster's position when the caster is null. target is
        /// refreshed from npc each step until the seal.
        /// </summary>
        private Pawn caster;
        private Vector3 castFrom;
        private NpcBehaviour npc;
        private Vector3 target;
        private float stabAt, sealAt, scale = 1f;
        private EventReference impact;
        private float t;
        private bool stabbed, sealedAway;
        /// <summary>
        /// mats and baseColors are parallel lists filled only through Mat, so index i of one always
        /// matches index i of the other.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();
        private readonly List<Color> baseColors = new List<Color>();
        private float length;
        private Transform upper, fore, elbowBall, handBall, sword, bladeRoot;
        private ParticleSystem sparks;
        private Light flare;

        private Material Mat(Color c)
        {
            // Materials are created fully transparent and their intended colour is stored, so Step
            // can raise alpha from zero. OnDestroy destroys them.
            var m = Fx.Tinted(new Color(c.r, c.g, c.b, 0f));
            mats.Add(m);
            baseColors.Add(c);
            return m;
        }

        public void Init(Pawn caster, uint npcId, Vector3 at, float stabAt, float sealAt,
            EventReference impact)
        {
            this.caster = caster;
            // When the caster is null, the arm is anchored at the given point for its whole life.
            castFrom = caster != null ? caster.transform.position : at;
            if (NetworkClient.spawned.TryGetValue(npcId, out var ni) && ni != null)
            {
                npc = ni.GetComponent<NpcBehaviour>();
            }
            // The npc is optional. An unknown id or a missing NpcBehaviour leaves the effect
            // aiming at the given point.
            target = npc != null ? npc.CenterPosition : at;
            // stabAt is floored at 0.4 s so the 0.35 s reach-out phase fits before it. sealAt is
            // kept at least 0.1 s after the stab so the phases stay in order.
            this.stabAt = Mathf.Max(0.4f, stabAt);
            this.sealAt = Mathf.Max(this.stabAt + 0.1f, sealAt);
            this.impact = impact;
            if (caster != null)
            {
                // The caster's world height scale, clamped to 0.3–2.5, scales every offset, every
                // bone thickness and the sword.
                scale = Mathf.Clamp(caster.transform.lossyScale.y, 0.3f, 2.5f);
            }

            var arm = Mat(new Color(0.95f, 0.15f, 0.1f, 0.42f));
            var dark = Mat(new Color(0.55f, 0.03f, 0.05f, 0.5f));
            var hot = Mat(new Color(1f, 0.92f, 0.85f, 0.95f));
            var glow = Mat(new Color(1f, 0.22f, 0.12f, 0.5f));
            var metal = Mat(new Color(0.35f, 0.04f, 0.05f, 0.85f));

            // Arm parts are created at the origin; Step positions and stretches them every frame.
            upper = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, Vector3.zero, arm).transform;
            fore = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, Vector3.zero, arm).transform;
            elbowBall = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.36f * scale,
                Vector3.zero, dark).transform;
            handBall = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.38f * scale,
                Vector3.zero, arm).transform;

            // the sword scales with the caster
            sword = new GameObject("sword").transform;
            sword.SetParent(transform, false);
            sword.localScale = Vector3.one * scale;
            Fx.Part(sword, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.18f), new Vector3(0.07f, 0.2f, 0.07f),
                new Vector3(90f, 0f, 0f), metal); // grip
            Fx.Part(sword, PrimitiveType.Cube, new Vector3(0f, 0f, 0.02f), new Vector3(0.3f, 0.06f, 0.06f),
                Vector3.zero, dark); // crossguard
            bladeRoot = new GameObject("blade").transform;
            bladeRoot.SetParent(sword, false);
            bladeRoot.localPosition = new Vector3(0f, 0f, 0.05f);
            // Both blade boxes span local z 0 to 1, so bladeRoot's z scale equals the blade length
            // in sword units. It starts at 0.01 to hide the blade until Step grows it.
            Fx.Part(bladeRoot, PrimitiveType.Cube, new Vector3(0f, 0f, 0.5f), new Vector3(0.05f, 0.02f, 1f),
                Vector3.zero, hot);
            Fx.Part(bladeRoot, PrimitiveType.Cube, new Vector3(0f, 0f, 0.5f), new Vector3(0.16f, 0.07f, 1f),
                Vector3.zero, glow);
            bladeRoot.localScale = new Vector3(1f, 1f, 0.01f);

            sparks = Fx.NewParticles(transform, "sparks", 300, 0.2f);
            var ls = new GameObject("light");
            ls.transform.SetParent(transform, false);
            flare = Fx.AddLight(ls, new Color(1f, 0.2f, 0.12f), 6f);
            // Posing with dt 0 sets the first frame without emitting the trailing sparks, which
            // need dt > 0.
            Step(0f);
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            t += dt;
            // The effect ends 1.1 s after the seal. By then the 0.4 s withdraw starting at sealAt
            // + 0.2 and the 0.7 s fade starting at sealAt + 0.3 are both done.
            if (t > sealAt + 1.1f)
            {
                Destroy(gameObject);
                return;
            }
            Step(dt);
        }

        private void Step(float dt)
        {
            // Tracking stops at the seal, or when the npc dies or is deactivated, leaving target
            // at its last position.
            if (!sealedAway && npc != null && !npc.IsKilled && npc.gameObject.activeInHierarchy)
            {
                target = npc.CenterPosition; // locks onto it; chases it while it moves
            }
            var from = caster != null ? caster.transform.position : castFrom;
            var toward = DomainHelpers.Flat(target - from);
            // If the target is within about 0.1 units of the caster horizontally, the caster's
            // facing (or world forward) is used so LookRotation never gets a zero vector.
            if (toward.sqrMagnitude < 0.01f)
            {
                toward = caster != null ? DomainHelpers.Flat(caster.transform.forward) : Vector3.forward;
            }
            var rot = Quaternion.LookRotation(toward.normalized);
            var s = scale;
            var rightSide = rot * Vector3.right;
            // The shoulder sits 0.95 right, 2.35 up and 0.3 back in the caster's yaw frame, scaled
            // by s.
            var shoulder = from + rot * new Vector3(0.95f, 2.35f, -0.3f) * s;
            var aim = (target - shoulder).sqrMagnitude > 0.0001f
                ? (target - shoulder).normalized
                : rot * Vector3.forward;
            var backHand = shoulder + aim * 0.9f * s + Vector3.up * 0.15f * s; // where it rests
            var wind = shoulder + aim * 0.35f * s + Vector3.up * 0.45f * s + rightSide * 0.15f * s;
            var stabPoint = shoulder + aim * 1.5f * s;

            // lunge starts the final thrust 0.12 s before the stab but never before 0.4 s. With
            // stabAt 1.0 the thrust lasts 0.12 s; with stabAt 0.4, lunge equals stabAt and the
            // hand jumps from the wind-up to the stab point.
            var lunge = Mathf.Max(0.4f, stabAt - 0.12f);
            Vector3 hand;
            // Phases: reach out to the resting pose over 0.35 s, rise to the wind-up until lunge,
            // thrust linearly until stabAt, hold until 0.2 s after the seal, then ease back over
            // 0.4 s.
            if (t < 0.35f)
            {
                hand = Vector3.Lerp(shoulder + aim * 0.3f * s, backHand, Fx.ItachiEase(t / 0.35f));
            }
            else if (t < lunge)
            {
                hand = Vector3.Lerp(backHand, wind, Fx.ItachiEase((t - 0.35f) / (lunge - 0.35f)));
            }
            else if (t < stabAt)
            {
                hand = Vector3.Lerp(wind, stabPoint, Mathf.Clamp01((t - lunge) / Mathf.Max(0.02f, stabAt - lunge)));
            }
            else if (t < sealAt + 0.2f)
            {
                hand = stabPoint; // holds at the stab point until just after the seal
            }
            else
            {
                hand = Vector3.Lerp(stabPoint, backHand, Fx.ItachiEase((t - sealAt - 0.2f) / 0.4f));
            }

            // blade reaches past its target; settles back to normal size after the seal completes
            var peakLen = Mathf.Max(BladeLength, (Vector3.Distance(hand, target) + 0.3f) / s);
            // Length grows from 0 over the first 0.45 s, stretches to peakLen during the thrust,
            // holds it until the seal and eases back over 0.25 s after it. peakLen is recomputed
            // each frame, so the blade keeps reaching a moving target.
            if (t < 0.45f)
            {
                length = BladeLength * Fx.ItachiEase(t / 0.45f);
            }
            else if (t < lunge)
            {
                length = BladeLength;
            }
            else if (t < stabAt)
            {
                length = Mathf.Lerp(BladeLength, peakLen,
                    Mathf.Clamp01((t - lunge) / Mathf.Max(0.02f, stabAt - lunge)));
            }
            else if (t < sealAt)
            {
                length = peakLen;
            }
            else
            {
                length = Mathf.Lerp(peakLen, BladeLength, Fx.ItachiEase((t - sealAt) / 0.25f));
            }

            // The elbow is bent outward: the shoulder-hand midpoint is raised 0.35·s and pushed
            // 0.3·s to the caster's right.
            var elbow = (shoulder + hand) * 0.5f + Vector3.up * 0.35f * s + rightSide * 0.3f * s;
            Fx.PlaceBone(upper, shoulder, elbow, 0.3f * s);
            Fx.PlaceBone(fore, elbow, hand, 0.25f * s);
            elbowBall.position = elbow;
            handBall.position = hand;
            // Before the stab the sword points along aim. Afterwards it points from the hand at
            // the target, keeping aim when the two coincide.
            var stabDir = t < stabAt ? aim
                : (target - hand).sqrMagnitude > 0.0001f ? (target - hand).normalized : aim; // trails, never lost
            sword.position = hand;
            sword.rotation = Quaternion.LookRotation(stabDir);
            // The 0.01 floor keeps the blade's scale from reaching zero.
            bladeRoot.localScale = new Vector3(1f, 1f, Mathf.Max(0.01f, length));

            // The stab fires once: 24 sparks at the target, the impact sound and a shake.
            if (!stabbed && t >= stabAt)
            {
                stabbed = true;
                for (var i = 0; i < 24; i++)
                {
                    Fx.Emit(sparks, target, Random.insideUnitSphere * 4f, Random.Range(0.05f, 0.12f),
                        Random.Range(0.3f, 0.6f),
                        Random.value < 0.6f ? Fx.ItachiRed : new Color(1f, 0.85f, 0.75f, 1f));
                }
                Fx.PlaySound(impact, target);
                Fx.Shake(target, 12f, 0.25f);
            }
            // Between stab and seal, four sparks a frame spawn around the target, given the
            // target-to-hand offset scaled by 1.6–2.6 as their direction.
            if (stabbed && !sealedAway && dt > 0f)
            {
                for (var i = 0; i < 4; i++)
                {
                    Fx.Emit(sparks, target + Random.insideUnitSphere * 0.5f, (hand - target) * Random.Range(1.6f, 2.6f),
                        Random.Range(0.06f, 0.14f), 0.4f, new Color(1f, 0.25f, 0.15f, 0.8f));
                }
            }
            // The seal fires once: 50 sparks start on a 1.2-unit sphere around the target and move
            // inward, followed by a smaller shake.
            if (!sealedAway && t >= sealAt)
            {
                sealedAway = true;
                for (var i = 0; i < 50; i++)
                {
                    var dir = Random.onUnitSphere;
                    Fx.Emit(sparks, target + dir * 1.2f, -dir * Random.Range(3f, 6f),
                        Random.Range(0.06f, 0.15f), Random.Range(0.2f, 0.35f), Fx.ItachiRed);
                }
                Fx.Shake(target, 10f, 0.2f);
            }

            // Every material's alpha is its base alpha times three factors, clamped to 1. pose
            // comes from ItachiEase over the first 0.35 s. fade runs from 1 to 0 between sealAt +
            // 0.3 and sealAt + 1.0. flash is 1.8 at the seal and back to 1 after 0.6 s.
            var pose = Fx.ItachiEase(t / 0.35f);
            var fade = t < sealAt + 0.3f ? 1f : 1f - Mathf.Clamp01((t - sealAt - 0.3f) / 0.7f);
            var flash = t >= sealAt && t < sealAt + 0.6f ? 1f + 0.8f * (1f - (t - sealAt) / 0.6f) : 1f;
            for (var i = 0; i < mats.Count; i++)
            {
                var c = baseColors[i];
                c.a = Mathf.Clamp01(c.a * pose * fade * flash);
                Fx.SetColor(mats[i], c);
            }
            if (flare != null)
            {
                // The light sits halfway along the blade, measured over at most 3 units, so a very
                // long thrust keeps it within 1.5 units of the hand. Its intensity uses the same
                // three factors.
                flare.transform.position = hand + stabDir * Mathf.Min(length * s, 3f) * 0.5f; // in the wound
                flare.intensity = 3f * pose * fade * flash;
            }
        }

        private void OnDestroy()
        {
            // The materials made by Mat are destroyed with the effect.
            foreach (var m in mats)
            {
                if (m != null)
                {
                    Destroy(m);
                }
            }
        }
    }

    // ---- the target being sealed away: a poof, a burst of crimson embers and a fading ring
    // spreading over the floor
    internal class ItachiSealReturnFx : MonoBehaviour
    {
        /// <summary>
        /// The whole effect lasts 1.1 s. The ring finishes spreading at 0.6 s, and the light dims
        /// over the full 1.1 s.
        /// </summary>
        private const float Life = 1.1f;
        private LineRenderer ring;
        private ParticleSystem sparks;
        private Light flare;
        private Vector3 floor;
        private float t;

        public void Init(uint npcId, Vector3 at)
        {
            Transform npcTf = null;
            // A live npc replaces the given point with its centre, and its transform is handed to
            // FloorBelow; otherwise the given point is used with no transform.
            if (NetworkClient.spawned.TryGetValue(npcId, out var ni) && ni != null)
            {
                var npc = ni.GetComponent<NpcBehaviour>();
                if (npc != null)
                {
                    at = npc.CenterPosition;
                }
                npcTf = ni.transform;
            }
            // The floor is searched from 0.3 units above the point and lifted 0.06, so the ring is
            // drawn just above it.
            floor = Combat.FloorBelow(at + Vector3.up * 0.3f, npcTf, 6f) + Vector3.up * 0.06f;

            // The game's own poof is tried first. Fx.Poof with an empty sound reference only runs
            // when GamePoof returns false.
            if (!Fx.GamePoof(at, 0.7f))
            {
                Fx.Poof(at, default(EventReference));
            }

            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 48;
            sparks = Fx.NewParticles(transform, "sparks", 120, -0.1f);
            // Forty embers spawn at once within 0.6 units of the point, biased upward; about 60%
            // are crimson and the rest near-black.
            for (var i = 0; i < 40; i++)
            {
                Fx.Emit(sparks, at + Random.insideUnitSphere * 0.6f,
                    Random.insideUnitSphere * 3f + Vector3.up * 1f, Random.Range(0.05f, 0.14f),
                    Random.Range(0.4f, 0.9f), Random.value < 0.6f ? Fx.ItachiRed : new Color(0.15f, 0.02f, 0.03f, 0.9f));
            }
            var ls = new GameObject("flare");
            ls.transform.SetParent(transform, false);
            ls.transform.position = at;
            flare = Fx.AddLight(ls, new Color(1f, 0.2f, 0.12f), 7f);
            Fx.Shake(at, 10f, 0.2f);
            Step();
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life)
            {
                Destroy(gameObject);
                return;
            }
            Step();
        }

        private void Step()
        {
            // Radius eases out to 2.6 units as 2.6·(1 - (1 - u)²): at u 0.5 it is already 1.95,
            // and it is floored at 0.05 at the very start. Line strength and width shrink with 1 -
            // u, leaving a 0.04 width at the end.
            var u = Mathf.Clamp01(t / 0.6f); // the ring spreading
            Fx.Circle(ring, floor, Vector3.right, Vector3.forward,
                Mathf.Max(0.05f, 2.6f * (1f - (1f - u) * (1f - u))));
            Fx.SetLine(ring, Fx.ItachiRed, 1f - u, 0.4f * (1f - u) + 0.04f);
            if (flare != null)
            {
                // Light intensity falls linearly from 4 to 0 across the whole life.
                flare.intensity = 4f * (1f - Mathf.Clamp01(t / Life));
            }
        }
    }
}
