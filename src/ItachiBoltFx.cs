/*
 * Draws three self-destroying crimson effects: a jittering beam, a sword that stabs and then seals
 * a target, and a floor shockwave when the seal lands. Each Init builds its renderers, particles
 * and lights as children of its own transform, then calls Step once so the first frame is already
 * laid out. Update then advances a local timer t, destroys the GameObject once the lifetime is
 * over, and otherwise calls Step. The sword effect finds its target in Mirror's client
 * spawned-object table and tracks it until the seal, and it fires its impact and seal bursts once
 * each. The per-instance materials it builds are destroyed with the component.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>
    /// The Mangekyō beam: a jagged shaft of crimson lightning between two points, white-hot
    /// core plus red glow, re-jittered every 0.04 seconds.
    /// </summary>
    internal class ItachiBoltFx : MonoBehaviour
    {
        /// <summary>
        /// Vertex count of both lines, and the size of the shared pts buffer that each jitter
        /// overwrites.
        /// </summary>
        private const int Points = 12;
        /// <summary>
        /// Seconds until self-destruct, and the span over which c fades from 1 to 0. It is also
        /// passed as the glow's last SetLine argument.
        /// </summary>
        private const float Life = 0.3f;

        /// <summary>
        /// Written only on jitter ticks, so the beam keeps its shape between ticks.
        /// </summary>
        private readonly Vector3[] pts = new Vector3[Points];
        private LineRenderer core;
        private LineRenderer glow;
        private Vector3 a;
        private Vector3 b;
        private float t;
        /// <summary>
        /// Deadline on Time.time, not on t. It starts at zero, so the first Step always jitters.
        /// </summary>
        private float nextJitter;

        /// <summary>
        /// Must be called right after the component is added, because Update and Step dereference
        /// core and glow. The beam is drawn at full strength (t = 0) before the first Update.
        /// </summary>
        public void Init(Vector3 from, Vector3 to)
        {
            a = from;
            b = to;
            core = Fx.NewLine(transform, "core");
            core.positionCount = Points;
            glow = Fx.NewLine(transform, "glow");
            glow.sharedMaterial = Fx.SoftLine;
            glow.positionCount = Points;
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
            // Linear fade over the lifetime; for example, at t = 0.15 the value of c is 0.5.
            float c = 1f - Mathf.Clamp01(t / Life);
            // Because reshaping is keyed to wall-clock time, it happens about every 0.04 s at any
            // frame rate. Frames in between only refresh colour.
            if (Time.time >= nextJitter)
            {
                nextJitter = Time.time + 0.04f;
                // Jag amplitude is 0.05 plus 0.03 per unit of length, capped at 0.5. A 5-unit beam
                // gets 0.2, and anything longer than 15 units gets the cap.
                Fx.Jagged(pts, a, b, Mathf.Min(0.5f, 0.05f + 0.03f * Vector3.Distance(a, b)));
                core.SetPositions(pts);
                glow.SetPositions(pts);
            }
            Fx.SetLine(core, new Color(1f, 0.85f, 0.75f, 1f), c, 0.05f);
            // The glow fades with the same c but peaks at 0.7 of the core's value.
            Fx.SetLine(glow, Fx.ItachiRed, 0.7f * c, Life);
        }
    }

    /// <summary>
    /// Totsuka in Hell: the caster's upper arm swings forward, elbow up, hand out, and a sword (handle,
    /// guard and crimson-edged blade) grows until it reaches the target. The stab lands at stabAt (no
    /// earlier than 0.4 s); at sealAt the target is sealed away and the whole effect fades out over the
    /// following second.
    /// </summary>
    internal class ItachiTotsukaFx : MonoBehaviour
    {
        /// <summary>
        /// Resting blade length in sword-local units (before the caster scale). The blade grows
        /// from this length and retracts back to it.
        /// </summary>
        private const float BladeLength = 1.8f;

        private Pawn caster;
        private Vector3 castFrom;
        private NpcBehaviour npc;
        private Vector3 target;
        private float stabAt;
        private float sealAt;
        private FMODUnity.EventReference impact;
        private float t;
        /// <summary>
        /// One-shot flags, so the impact burst and the seal burst each fire on exactly one frame.
        /// </summary>
        private bool stabbed;
        private bool sealedAway;
        /// <summary>
        /// Caster height factor that multiplies every limb offset, part size and the sword scale.
        /// </summary>
        private float scale = 1f;
        private float length;

        private Transform upper;
        private Transform fore;
        private Transform elbowBall;
        private Transform handBall;
        private Transform sword;
        private Transform bladeRoot;
        private ParticleSystem sparks;
        private Light flare;
        /// <summary>
        /// Parallel to baseColors: mats[i] is rendered with baseColors[i] and an alpha that is
        /// recomputed every Step.
        /// </summary>
        private readonly System.Collections.Generic.List<Material> mats = new System.Collections.Generic.List<Material>();
        private readonly System.Collections.Generic.List<Color> baseColors = new System.Collections.Generic.List<Color>();

        /// <summary>
        /// Each material starts fully transparent, and its full colour is recorded so Step can fade
        /// toward it.
        /// </summary>
        private Material Mat(Color c)
        {
            Material m = Fx.Tinted(new Color(c.r, c.g, c.b, 0f));
            mats.Add(m);
            baseColors.Add(c);
            return m;
        }

        public void Init(Pawn caster, uint npcId, Vector3 at, float stabAt, float sealAt, FMODUnity.EventReference impact)
        {
            this.caster = caster;
            // Fallback origin used whenever the caster is missing.
            castFrom = caster != null ? caster.transform.position : at;
            // If the id isn't spawned or has no NpcBehaviour, npc stays null and the sword aims at
            // the fixed point at.
            if (NetworkClient.spawned.TryGetValue(npcId, out var ni) && ni != null)
            {
                npc = ni.GetComponent<NpcBehaviour>();
            }
            target = npc != null ? npc.CenterPosition : at;
            // Enforces at least 0.4 s of wind-up and at least 0.1 s between stab and seal. For
            // example, stabAt 0.2 and sealAt 0.3 become 0.4 and 0.5.
            this.stabAt = Mathf.Max(0.4f, stabAt);
            this.sealAt = Mathf.Max(this.stabAt + 0.1f, sealAt);
            this.impact = impact;
            if (caster != null)
            {
                // Keeps very small or very large casters from producing unusable arm proportions.
                scale = Mathf.Clamp(caster.transform.lossyScale.y, 0.3f, 2.5f);
            }

            // Limbs: translucent crimson, darker at the joints.
            Material limb = Mat(new Color(0.95f, 0.15f, 0.1f, 0.42f));
            Material joint = Mat(new Color(0.55f, 0.03f, 0.05f, 0.5f));
            Material bladeWhite = Mat(new Color(1f, 0.92f, 0.85f, 0.95f));
            Material bladeRed = Mat(new Color(1f, 0.22f, 0.12f, 0.5f));
            Material hilt = Mat(new Color(0.35f, 0.04f, 0.05f, 0.85f));

            // Unit-sized placeholders; Step repositions and sizes the two cylinders through
            // PlaceBone every frame.
            upper = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, Vector3.zero, limb).transform;
            fore = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, Vector3.zero, limb).transform;
            elbowBall = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.36f * scale, Vector3.zero, joint).transform;
            handBall = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.38f * scale, Vector3.zero, limb).transform;

            // Sword: handle, guard and blade parts (crimson outer, white core), built around the hand so the
            // blade points along local +Z.
            sword = new GameObject("sword").transform;
            sword.SetParent(transform, false);
            sword.localScale = Vector3.one * scale;
            // The hilt sits behind the hand (negative Z) and is rotated 90 degrees about X so its
            // length runs along Z. The guard crosses it.
            Fx.Part(sword, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.18f), new Vector3(0.07f, 0.2f, 0.07f), new Vector3(90f, 0f, 0f), hilt);
            Fx.Part(sword, PrimitiveType.Cube, new Vector3(0f, 0f, 0.02f), new Vector3(0.3f, 0.06f, 0.06f), Vector3.zero, joint);
            bladeRoot = new GameObject("blade").transform;
            bladeRoot.SetParent(sword, false);
            bladeRoot.localPosition = new Vector3(0f, 0f, 0.05f);
            // Both blade cubes are centred at z 0.5 with depth 1, so they span 0 to 1 from
            // bladeRoot. Scaling bladeRoot's Z therefore sets the blade length directly, measured
            // from its base.
            Fx.Part(bladeRoot, PrimitiveType.Cube, new Vector3(0f, 0f, 0.5f), new Vector3(0.05f, 0.02f, 1f), Vector3.zero, bladeWhite);
            Fx.Part(bladeRoot, PrimitiveType.Cube, new Vector3(0f, 0f, 0.5f), new Vector3(0.16f, 0.07f, 1f), Vector3.zero, bladeRed);
            // Almost no blade at first; Step grows it.
            bladeRoot.localScale = new Vector3(1f, 1f, 0.01f);

            sparks = Fx.NewParticles(transform, "sparks", 300, 0.2f);
            GameObject lg = new GameObject("light");
            lg.transform.SetParent(transform, false);
            flare = Fx.AddLight(lg, new Color(1f, 0.2f, 0.12f), 6f);

            // Lays out the pose before the first render. Passing dt 0 suppresses the trailing
            // sparks on this call.
            Step(0f);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Alpha reaches zero at sealAt + 1.0, so the object outlives its fade by 0.1 s.
            if (t > sealAt + 1.1f)
            {
                Destroy(gameObject);
                return;
            }
            Step(dt);
        }

        private void Step(float dt)
        {
            // After the seal, or once the NPC dies or deactivates, target freezes at its last
            // position.
            if (!sealedAway && npc != null && !npc.IsKilled && npc.gameObject.activeInHierarchy)
            {
                target = npc.CenterPosition;
            }
            Vector3 origin = caster != null ? caster.transform.position : castFrom;
            Vector3 fwd = DomainHelpers.Flat(target - origin);
            // If the target is nearly straight above or below the origin, a horizontal fallback
            // keeps LookRotation from receiving a zero vector.
            if (fwd.sqrMagnitude < 0.01f)
            {
                fwd = caster != null ? DomainHelpers.Flat(caster.transform.forward) : Vector3.forward;
            }
            Quaternion rot = Quaternion.LookRotation(fwd.normalized);
            float s = scale;

            // Shoulder (slightly right of centre), swung elbow/hand targets.
            Vector3 shoulder = origin + rot * new Vector3(0.95f, 2.35f, -0.3f) * s;
            Vector3 toTarget = (target - shoulder).sqrMagnitude > 0.0001f ? (target - shoulder).normalized : rot * Vector3.forward;
            Vector3 handWindup = shoulder + toTarget * 0.9f * s + Vector3.up * 0.15f * s;
            Vector3 elbowCast = shoulder + toTarget * 0.35f * s + Vector3.up * 0.45f * s + rot * Vector3.right * 0.15f * s;
            Vector3 handCast = shoulder + toTarget * 1.5f * s;

            // For example, stabAt 1.0 gives windupEnd 0.88. The hand rises until 0.35 s, swings to
            // elbowCast until 0.88, thrusts until 1.0, holds until sealAt + 0.2, then returns over
            // 0.4 s. With stabAt 0.4 the thrust phase is empty.
            float windupEnd = Mathf.Max(0.4f, stabAt - 0.12f);
            Vector3 hand;
            if (t < 0.35f)
            {
                hand = Vector3.Lerp(shoulder + toTarget * 0.3f * s, handWindup, Fx.ItachiEase(t / 0.35f));
            }
            else if (t < windupEnd)
            {
                hand = Vector3.Lerp(handWindup, elbowCast, Fx.ItachiEase((t - 0.35f) / (windupEnd - 0.35f)));
            }
            else if (t < stabAt)
            {
                // The 0.02 floor prevents division by zero when windupEnd equals stabAt.
                hand = Vector3.Lerp(elbowCast, handCast, Mathf.Clamp01((t - windupEnd) / Mathf.Max(0.02f, stabAt - windupEnd)));
            }
            else if (t < sealAt + 0.2f)
            {
                hand = handCast;
            }
            else
            {
                hand = Vector3.Lerp(handCast, handWindup, Fx.ItachiEase((t - sealAt - 0.2f) / 0.4f));
            }

            // Converted to sword-local units by dividing by s, because the sword is scaled by s.
            // It overshoots the target by 0.3 and is never shorter than BladeLength. For example,
            // with s = 1 and a target 4 away, the result is 4.3.
            float reach = Mathf.Max(BladeLength, (Vector3.Distance(hand, target) + 0.3f) / s);
            // The blade grows over 0.45 s, holds, extends to reach during the thrust, holds until
            // the seal, then retracts over 0.25 s.
            if (t < 0.45f)
            {
                length = BladeLength * Fx.ItachiEase(t / 0.45f);
            }
            else if (t < windupEnd)
            {
                length = BladeLength;
            }
            else if (t < stabAt)
            {
                length = Mathf.Lerp(BladeLength, reach, Mathf.Clamp01((t - windupEnd) / Mathf.Max(0.02f, stabAt - windupEnd)));
            }
            else if (t < sealAt)
            {
                length = reach;
            }
            else
            {
                length = Mathf.Lerp(reach, BladeLength, Fx.ItachiEase((t - sealAt) / 0.25f));
            }

            // The elbow is the arm's midpoint pushed 0.35 up and 0.3 right, so the arm bends with
            // the elbow raised.
            Vector3 elbow = (shoulder + hand) * 0.5f + Vector3.up * 0.35f * s + rot * Vector3.right * 0.3f * s;
            Fx.PlaceBone(upper, shoulder, elbow, 0.3f * s);
            Fx.PlaceBone(fore, elbow, hand, 0.25f * s);
            elbowBall.position = elbow;
            handBall.position = hand;

            // Before the stab, the blade points along the shoulder-to-target line. Afterwards it
            // points from the hand to the live target, so it stays planted as the target moves.
            Vector3 aim = t < stabAt ? toTarget : ((target - hand).sqrMagnitude > 0.0001f ? (target - hand).normalized : toTarget);
            sword.position = hand;
            sword.rotation = Quaternion.LookRotation(aim);
            bladeRoot.localScale = new Vector3(1f, 1f, Mathf.Max(0.01f, length));

            // Fires on the first frame where t reaches stabAt.
            if (!stabbed && t >= stabAt)
            {
                stabbed = true;
                for (int i = 0; i < 24; i++)
                {
                    Fx.Emit(sparks, target, Random.insideUnitSphere * 4f, Random.Range(0.05f, 0.12f), Random.Range(0.3f, 0.6f),
                        Random.value < 0.6f ? Fx.ItachiRed : new Color(1f, 0.85f, 0.75f, 1f));
                }
                Fx.PlaySound(impact, target);
                Fx.Shake(target, 12f, 0.25f);
            }
            // A trail of 4 sparks per frame from stab to seal. Their velocity points from the
            // target back toward the hand and grows with that distance.
            if (stabbed && !sealedAway && dt > 0f)
            {
                for (int i = 0; i < 4; i++)
                {
                    Fx.Emit(sparks, target + Random.insideUnitSphere * 0.5f, (hand - target) * Random.Range(1.6f, 2.6f),
                        Random.Range(0.06f, 0.14f), 0.4f, new Color(1f, 0.25f, 0.15f, 0.8f));
                }
            }
            // An implosion: 50 sparks start 1.2 out on a sphere and move inward.
            if (!sealedAway && t >= sealAt)
            {
                sealedAway = true;
                for (int i = 0; i < 50; i++)
                {
                    Vector3 dir = Random.onUnitSphere;
                    Fx.Emit(sparks, target + dir * 1.2f, -dir * Random.Range(3f, 6f), Random.Range(0.06f, 0.15f), Random.Range(0.2f, 0.35f), Fx.ItachiRed);
                }
                Fx.Shake(target, 10f, 0.2f);
            }

            // Fade-in over 0.35 s. outAlpha holds until sealAt + 0.3, then drops linearly over 0.7
            // s. surge peaks at 1.8 at the seal and decays to 1 over 0.6 s; for example, at sealAt
            // + 0.3 it is 1.4.
            float difade = Fx.ItachiEase(t / 0.35f);
            float outAlpha = t < sealAt + 0.3f ? 1f : 1f - Mathf.Clamp01((t - sealAt - 0.3f) / 0.7f);
            float surge = t >= sealAt && t < sealAt + 0.6f ? 1f + 0.8f * (1f - (t - sealAt) / 0.6f) : 1f;
            for (int i = 0; i < mats.Count; i++)
            {
                Color c = baseColors[i];
                // Clamping caps alpha at 1 under surge; the limb's 0.42 can rise to about 0.76.
                c.a = Mathf.Clamp01(c.a * difade * outAlpha * surge);
                Fx.SetColor(mats[i], c);
            }
            if (flare != null)
            {
                // The light sits halfway along the visible blade, with the blade's world length
                // capped at 3.
                flare.transform.position = hand + aim * Mathf.Min(length * s, 3f) * 0.5f;
                flare.intensity = 3f * difade * outAlpha * surge;
            }
        }

        /// <summary>
        /// Every material built through Mat is destroyed with the effect.
        /// </summary>
        private void OnDestroy()
        {
            foreach (Material m in mats)
            {
                if (m != null)
                {
                    Destroy(m);
                }
            }
        }
    }

    /// <summary>
    /// Sealing returns to hell: the game's poof, a crimson shockwave ring racing across the floor, a
    /// crimson and dark burst of sparks, a flash of light and a screen kick.
    /// </summary>
    internal class ItachiSealReturnFx : MonoBehaviour
    {
        private const float Life = 1.1f;

        private LineRenderer ring;
        private ParticleSystem sparks;
        private Light flare;
        private Vector3 floor;
        private float t;

        /// <summary>
        /// The NPC's live centre, if available, replaces the passed point. Its transform is passed
        /// to FloorBelow, and the ring is drawn 0.06 above the returned point.
        /// </summary>
        public void Init(uint npcId, Vector3 at)
        {
            Transform npcTransform = null;
            if (NetworkClient.spawned.TryGetValue(npcId, out var ni) && ni != null)
            {
                var npc = ni.GetComponent<NpcBehaviour>();
                if (npc != null)
                {
                    at = npc.CenterPosition;
                }
                npcTransform = ni.transform;
            }
            floor = Combat.FloorBelow(at + Vector3.up * 0.3f, npcTransform, 6f) + Vector3.up * 0.06f;

            // Fx.Poof is the fallback when GamePoof returns false.
            if (!Fx.GamePoof(at, 0.7f))
            {
                Fx.Poof(at, default);
            }

            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 48;

            sparks = Fx.NewParticles(transform, "sparks", 120, -0.1f);
            for (int i = 0; i < 40; i++)
            {
                Fx.Emit(sparks, at + Random.insideUnitSphere * 0.6f, Random.insideUnitSphere * 3f + Vector3.up, Random.Range(0.05f, 0.14f), Random.Range(0.4f, 0.9f),
                    Random.value < 0.6f ? Fx.ItachiRed : new Color(0.15f, 0.02f, 0.03f, 0.9f));
            }

            GameObject lg = new GameObject("flare");
            lg.transform.SetParent(transform, false);
            lg.transform.position = at;
            flare = Fx.AddLight(lg, new Color(1f, 0.2f, 0.12f), 7f);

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
            // Ease-out growth over 0.6 s. For example, at t = 0.3, lifeT is 0.5, expand is 0.75
            // and the radius is 1.95. After 0.6 s the ring stays at 2.6 with zero alpha until the
            // lifetime ends.
            float lifeT = Mathf.Clamp01(t / 0.6f);
            float expand = 1f - (1f - lifeT) * (1f - lifeT);
            // The floor keeps the circle from collapsing to a point on the first frame.
            float radius = Mathf.Max(0.05f, 2.6f * expand);
            Fx.Circle(ring, floor, Vector3.right, Vector3.forward, radius);
            // The width narrows from 0.44 to 0.04 as the ring fades.
            Fx.SetLine(ring, Fx.ItachiRed, 1f - lifeT, 0.4f * (1f - lifeT) + 0.04f);
            if (flare != null)
            {
                // The light dims linearly over the whole lifetime.
                flare.intensity = 4f * (1f - Mathf.Clamp01(t / Life));
            }
        }
    }
}
