/*
 * Client-side visuals for Orochimaru spells: serpents that swim from the caster's hands into a
 * target and bite, a blade that runs out from the mouth, a single biting snake, and venom bubbles
 * on a poisoned target. Each effect component has its fields set by Init (or by Begin for poison)
 * and reads them in LateUpdate or Update. From an accumulated time t it moves through extend, hold
 * and retract phases, fires a one-time impact (sound, shake, particles) when the strike moment
 * passes, and then destroys its own GameObject. OrochimaruSnakeLine is a plain helper used by the
 * shadow-snake and bite effects. It rebuilds a LineRenderer spine and places a sphere head on
 * every call. The shadow snakes start the poison effect, which keeps a static per-target registry
 * so that repeated bites extend one effect instead of stacking.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>One serpent along a chord from a start point to a target point: swims, and opens its jaw to bite.</summary>
    internal class OrochimaruSnakeLine
    {
        /// <summary>
        /// Spine vertex count; Set samples u = i / 21, so the first vertex sits on the start point
        /// and the last on the tip.
        /// </summary>
        private const int Points = 22;

        private readonly LineRenderer body;
        private readonly Transform head;
        private readonly Transform jaw;
        /// <summary>
        /// Buffer refilled on every Set call and handed to SetPositions, so no new array is made
        /// per frame.
        /// </summary>
        private readonly Vector3[] pts = new Vector3[Points];
        /// <summary>
        /// Random value in 0..10 added to both wave terms, so snakes built in the same frame do not
        /// swim in step.
        /// </summary>
        private readonly float phase;
        private readonly float width;

        public OrochimaruSnakeLine(Transform parent, Material skin, Material eye, float width)
        {
            this.width = width;
            phase = Random.value * 10f;

            body = Fx.NewLine(parent, "snake");
            body.positionCount = Points;
            body.numCapVertices = 3;
            body.numCornerVertices = 2;
            // Relative width along the line: thinnest at the tail end (0.35), full width mid-body,
            // slightly narrower at the head end (0.85).
            body.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0.35f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0.85f));

            head = new GameObject("head").transform;
            head.SetParent(parent, false);
            // The head is an ellipsoid stretched along local z, which is the axis that
            // LookRotation in Set points along the body.
            Fx.Part(head, PrimitiveType.Sphere, Vector3.zero, new Vector3(2.1f, 1.3f, 3.0f) * width, Vector3.zero, skin);
            // s takes only -1 and +1, placing two eyes mirrored across local x.
            for (int s = -1; s <= 1; s += 2)
                Fx.Part(head, PrimitiveType.Sphere, new Vector3(s * 0.7f, 0.42f, 0.7f) * width,
                    Vector3.one * 0.55f * width, Vector3.zero, eye);
            // The jaw is a child of the head, below and ahead of its centre; Set opens it by
            // rotating it about local x.
            jaw = Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, -0.45f, 0.35f) * width,
                new Vector3(1.7f, 0.6f, 2.4f) * width, Vector3.zero, skin).transform;
            // Stays hidden until a Set call with visible extend and alpha.
            head.gameObject.SetActive(false);
        }

        /// <summary>extend 0..1 from start to target; bite 0..1 opens the jaw.</summary>
        public void Set(Vector3 from, Vector3 to, float extend, float t, Color color, float alpha, float bite)
        {
            if (body == null || head == null) return;
            // Near-zero extension or alpha hides body and head instead of drawing a collapsed
            // line.
            if (extend <= 0.01f || alpha <= 0.01f)
            {
                body.enabled = false;
                head.gameObject.SetActive(false);
                return;
            }

            body.enabled = true;
            head.gameObject.SetActive(true);

            // The tip moves along the straight chord; extend 0.5 puts it halfway from start to
            // target.
            Vector3 tip = Vector3.Lerp(from, to, extend);
            Vector3 delta = tip - from;
            float len = delta.magnitude;
            // Falls back to forward when the start and tip coincide, so the cross products below
            // still get a direction.
            Vector3 dir = len > 0.0001f ? delta / len : Vector3.forward;

            Vector3 side = Vector3.Cross(dir, Vector3.up);
            // When dir is nearly vertical, its cross with world up is almost zero, so world right
            // is used for the side axis instead.
            if (side.sqrMagnitude < 0.001f) side = Vector3.Cross(dir, Vector3.right);
            side.Normalize();
            // up completes an orthogonal frame with dir and side; it carries the vertical wave and
            // sets the head's roll.
            Vector3 up = Vector3.Cross(side, dir);
            // Wave amplitude is 6% of the length, capped at 0.25: a length of 2 gives 0.12, and a
            // length of 5 gives 0.25.
            float amp = Mathf.Min(0.25f, len * 0.06f);

            for (int i = 0; i < Points; i++)
            {
                float u = i / (float)(Points - 1);
                // Zero at both ends and damped toward the head: u = 0.25 gives about 0.707 × 0.85
                // ≈ 0.60, u = 0.5 gives 0.7.
                float fade = Mathf.Sin(u * Mathf.PI) * (1f - 0.6f * u);                 // calm ends, free middle
                // The phase grows with u·len, so a longer snake carries more waves; as t rises,
                // each crest moves to larger u, from tail toward head.
                float sway = Mathf.Sin(u * len * 2.2f - t * 14f + phase);               // spine undulation
                Vector3 off = side * sway + up * 0.3f * Mathf.Cos(u * len * 1.7f - t * 9f + phase);
                // Because fade is zero at u = 0 and u = 1, the first point stays on from and the
                // last exactly on tip.
                pts[i] = from + delta * u + off * amp * fade;
            }
            body.SetPositions(pts);
            Fx.SetLine(body, color, alpha, width);

            // Direction from the third-last to the last spine point, so the head follows the final
            // bend of the body.
            Vector3 hdir = pts[Points - 1] - pts[Points - 3];
            head.position = tip;
            // Skipped when the two points coincide, because LookRotation needs a non-zero vector.
            if (hdir.sqrMagnitude > 1e-6f) head.rotation = Quaternion.LookRotation(hdir.normalized, up);
            // bite is clamped to 0..1 and mapped to 0..35 degrees of jaw opening.
            if (jaw != null) jaw.localRotation = Quaternion.Euler(Mathf.Clamp01(bite) * 35f, 0f, 0f);
        }

        /// <summary>
        /// Hides without touching positions; a later Set with visible extend and alpha shows it
        /// again.
        /// </summary>
        public void Hide()
        {
            if (body != null) body.enabled = false;
            if (head != null) head.gameObject.SetActive(false);
        }
    }

    /// <summary>Orochimaru - Shadow Snakes: flying serpents from the hands into the target, and back.</summary>
    internal class OrochimaruShadowSnakesFx : MonoBehaviour
    {
        /// <summary>
        /// Seconds each snake takes to pull back after its hold. It also serves as the lower bound
        /// of the caster scale clamp in Init.
        /// </summary>
        private const float Retract = 0.3f;

        /// <summary>
        /// Parallel lists indexed by snake number: per-snake aim offset and start delay.
        /// </summary>
        private readonly List<OrochimaruSnakeLine> snakes = new List<OrochimaruSnakeLine>();
        private readonly List<Vector3> aims = new List<Vector3>();
        private readonly List<float> delays = new List<float>();

        private Pawn caster;
        private Transform target;
        private uint targetId;
        private Vector3 point;
        private Vector3 offset;
        /// <summary>
        /// offset and haveOffset are passed by ref to OrochimaruTarget.Center, which keeps its
        /// state in them across frames.
        /// </summary>
        private bool haveOffset;
        private float bite;
        /// <summary>
        /// bite is the seconds to reach the target and yank the extra hold time; LateUpdate adds
        /// them as total.
        /// </summary>
        private float yank;
        private int kind;
        /// <summary>
        /// Used only to start OrochimaruPoisonFx, as a duration in seconds, when kind is 1 or 2.
        /// </summary>
        private int poison;
        private FMODUnity.EventReference impact;
        private float t;
        private bool bitten;
        private Material skin;
        private Material eye;
        private ParticleSystem spit;

        public void Init(Pawn caster, uint targetId, Vector3 point, float bite, float yank, int kind,
            int poison, FMODUnity.EventReference impact)
        {
            this.caster = caster;
            this.targetId = targetId;
            this.point = point;
            // The 0.08 floor keeps the s / bite division in LateUpdate away from zero.
            this.bite = Mathf.Max(0.08f, bite);
            this.yank = Mathf.Max(0f, yank);
            this.kind = kind;
            this.poison = poison;
            this.impact = impact;
            // May be null here; LateUpdate keeps retrying the lookup while targetId is non-zero.
            this.target = OrochimaruTarget.Find(targetId);

            skin = Fx.Solid(Fx.OrochimaruScale, 0.05f, false);
            JiraiyaMeshes.Shiny(skin, 0.7f, 0f);
            eye = Fx.Solid(Fx.OrochimaruEye, 1.2f, false);

            // The caster's vertical scale, clamped to 0.3..3, sets snake width; without a caster
            // the size is 1.
            float size = caster != null ? Mathf.Clamp(caster.transform.lossyScale.y, Retract, 3f) : 1f;
            for (int i = 0; i < 4; i++)
            {
                snakes.Add(new OrochimaruSnakeLine(transform, skin, eye, 0.07f * size));
                aims.Add(Random.insideUnitSphere * 0.25f); // each snake takes its own part of the body
                // Start delays of 0, 0.04, 0.08 and 0.12 seconds stagger the four snakes.
                delays.Add(i * 0.04f);
            }

            spit = Fx.NewParticles(transform, "spit", 120, 0.6f);
        }

        /// <summary>
        /// Even indices pass true and odd ones false to Bones.Hand, so the snakes alternate hands;
        /// without a caster all of them start at point.
        /// </summary>
        private Vector3 Hand(int i)
        {
            if (caster == null) return point;
            return Bones.Hand(caster, i % 2 == 0);
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;

            if (target == null && targetId != 0u) target = OrochimaruTarget.Find(targetId);
            // One aim per frame, shared by all snakes, each adding its own offset from aims.
            Vector3 aim = target != null ? OrochimaruTarget.Center(target, point, ref offset, ref haveOffset) : point;

            float total = bite + yank;
            for (int i = 0; i < snakes.Count; i++)
            {
                // Local time per snake. Before its delay s is negative, e clamps to 0 and extend
                // is 0, so Set keeps it hidden.
                float s = t - delays[i];
                float extend;
                float jaw;
                // Ease-out approach with the jaw opening linearly: for bite 0.4 and s 0.2, e = 0.5
                // and extend = 0.75. Then it holds with the jaw nearly shut, and finally shrinks
                // back over Retract.
                if (s < bite) { float e = Mathf.Clamp01(s / bite); extend = 1f - (1f - e) * (1f - e); jaw = e; }
                else if (s < total + 0.08f) { extend = 1f; jaw = 0.15f; }
                else { float r = Mathf.Clamp01((s - total - 0.08f) / Retract); extend = 1f - r; jaw = 0f; }

                // Passing t + i offsets each snake's wave in time.
                snakes[i].Set(Hand(i), aim + aims[i], extend, t + i, Fx.OrochimaruScale, 1f, jaw);
            }

            // Uses global t rather than each snake's delayed time, so the impact fires as the
            // first, undelayed snake arrives.
            if (!bitten && t >= bite)
            {
                bitten = true;
                Fx.PlayQuiet(impact, aim, 0.8f);
                Fx.Shake(aim, 8f, 0.12f);
                for (int i = 0; i < 24; i++)
                    Fx.Emit(spit, aim + Random.insideUnitSphere * 0.3f, Random.insideUnitSphere * 2.5f,
                        Random.Range(0.04f, 0.1f), Random.Range(0.3f, 0.6f), Random.value < 0.5f
                            ? Fx.OrochimaruPoison : new Color(0.3f, 0.1f, 0.4f, 0.9f));
                if (poison > 0 && (kind == 1 || kind == 2))
                    OrochimaruPoisonFx.Begin(targetId, aim, poison);
            }

            // The last snake, delayed 0.12 s, finishes retracting at total + 0.08 + 0.3 + 0.12,
            // before this 0.25 s margin runs out.
            if (t > total + 0.08f + Retract + 0.25f) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Materials created in Init belong to this effect; the snake renderers only reference
            // them.
            if (skin != null) Destroy(skin);
            if (eye != null) Destroy(eye);
        }
    }

    /// <summary>The poisoned target gives off venom bubbles while the poison lasts.</summary>
    internal class OrochimaruPoisonFx : MonoBehaviour
    {
        /// <summary>
        /// Static registry keyed by target id, so at most one registered effect per target.
        /// </summary>
        private static readonly Dictionary<uint, OrochimaruPoisonFx> Active = new Dictionary<uint, OrochimaruPoisonFx>();

        private uint id;
        private Transform target;
        private Vector3 fallback;
        private Vector3 offset;
        private bool haveOffset;
        /// <summary>
        /// Time.time at which emission stops; Update destroys the object one second later so the
        /// last bubbles can finish.
        /// </summary>
        private float until;
        private ParticleSystem bubbles;
        /// <summary>
        /// Carries fractional emission between frames.
        /// </summary>
        private float acc;

        /// <summary>Start the effect, or extend it when the target is bitten again.</summary>
        public static void Begin(uint id, Vector3 at, float seconds)
        {
            OrochimaruPoisonFx existing;
            // Unity's null check treats a destroyed entry as absent, so a fresh effect is created
            // and replaces it.
            if (Active.TryGetValue(id, out existing) && existing != null)
            {
                // Only ever lengthens: a later bite with less time left does not cut the current
                // effect short.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }

            OrochimaruPoisonFx fx = new GameObject("MOD_Poison").AddComponent<OrochimaruPoisonFx>();
            fx.id = id;
            fx.fallback = at;
            fx.until = Time.time + seconds;
            fx.target = OrochimaruTarget.Find(id);
            fx.bubbles = Fx.NewParticles(fx.transform, "bubbles", 200, -0.15f);
            Active[id] = fx;
        }

        private void Update()
        {
            // Ends one second after emission stops, or when a target that was seen before is gone.
            // A target never found keeps using the fallback point and retrying.
            if (Time.time >= until + 1f || (target == null && haveOffset)) { Destroy(gameObject); return; }
            if (target == null) target = OrochimaruTarget.Find(id);

            NpcBehaviour npc = target != null ? target.GetComponent<NpcBehaviour>() : null;
            // A killed NPC pulls until down to now, so emission stops at once and the object goes
            // one second later.
            if (npc != null && npc.IsKilled) until = Mathf.Min(until, Time.time); // dead target: fade out

            Vector3 centre = OrochimaruTarget.Center(target, fallback, ref offset, ref haveOffset);
            if (target != null) haveOffset = true;
            // Past until, the object keeps updating only so the destroy check above can fire.
            if (Time.time >= until) return;

            // In first-person the venom is anchored low, below the hips, so it never covers the screen.
            Pawn pawn = target != null ? target.GetComponent<Pawn>() : null;
            bool first = pawn != null && Bones.InFirstPerson(pawn);
            if (first) centre = Bones.Position(pawn, HumanBodyBones.Hips) - Vector3.up * 0.35f * Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);

            // 18 bubbles per second: at dt 0.016 each frame adds 0.288, so one bubble comes out
            // about every fourth frame.
            acc += Time.deltaTime * 18f;
            int n = (int)acc;
            acc -= n;
            for (int i = 0; i < n; i++)
                Fx.Emit(bubbles, centre + Random.insideUnitSphere * (first ? 0.3f : 0.45f),
                    Vector3.up * (first ? Random.Range(0.15f, 0.35f) : Random.Range(0.3f, 0.9f)) + Random.insideUnitSphere * 0.15f, Random.Range(0.05f, 0.13f),
                    first ? Random.Range(0.4f, 0.6f) : Random.Range(0.5f, 0.9f),
                    Random.value < 0.65f ? Fx.OrochimaruPoison : new Color(0.4f, 0.12f, 0.5f, 0.8f));
        }

        private void OnDestroy()
        {
            OrochimaruPoisonFx existing;
            // Removes the entry only if it still refers to this instance, so a replacement
            // registered under the same id stays.
            if (Active.TryGetValue(id, out existing) && existing == this) Active.Remove(id);
        }
    }

    /// <summary>Kusanagi: a steel blade runs from the caster's mouth to the target, halts, and comes back.</summary>
    internal class OrochimaruKusanagiFx : MonoBehaviour
    {
        /// <summary>
        /// Hold is seconds at full reach and Back is seconds to retract. Back also caps the tip
        /// cone's length and Hold the spark lifetime.
        /// </summary>
        private const float Hold = 0.35f;
        private const float Back = 0.22f;

        private Pawn caster;
        private Transform target;
        private Vector3 end;
        private float extend;
        private int kind;
        private FMODUnity.EventReference impact;
        private float t;
        private bool struck;
        private float scale = 1f;

        private Transform root;
        private Transform blade;
        private Transform tip;
        private LineRenderer edge;
        private Material steel;
        private Light shine;
        private ParticleSystem sparks;

        public void Init(Pawn caster, uint targetId, Vector3 end, float extend, int kind,
            FMODUnity.EventReference impact)
        {
            this.caster = caster;
            this.end = end;
            // The 0.05 floor keeps the t / extend division from blowing up.
            this.extend = Mathf.Max(0.05f, extend);
            this.kind = kind;
            this.impact = impact;
            // Only kind 1 tracks a live target; other kinds strike the fixed end point.
            this.target = kind == 1 ? OrochimaruTarget.Find(targetId) : null;
            // The caster is read here without a null check, so Init needs a live caster.
            scale = Mathf.Clamp(caster.transform.lossyScale.y, 0.3f, 3f);

            steel = Fx.Solid(new Color(0.85f, 0.87f, 0.92f, 1f), 0.4f, false);
            JiraiyaMeshes.Shiny(steel, 0.92f, 0.85f);

            root = new GameObject("blade").transform;
            root.SetParent(transform, false);
            blade = Fx.Part(root, PrimitiveType.Cube, Vector3.zero, Vector3.zero, Vector3.zero, steel).transform;
            // Rotated so the cone's up axis points along the root's forward, the direction of the
            // blade.
            tip = JiraiyaMeshes.ConePart(root, Vector3.zero, Quaternion.FromToRotation(Vector3.up, Vector3.forward),
                Vector3.zero, steel).transform;

            // The edge line and sparks exist only when Fx.LineMaterial is set; later code checks
            // both for null.
            if (Fx.LineMaterial != null)
            {
                edge = Fx.NewLine(transform, "edge");
                edge.sharedMaterial = Fx.SoftLine;
                sparks = Fx.NewParticles(transform, "sparks", 120, 0.8f);
            }

            GameObject lightGo = new GameObject("shine");
            lightGo.transform.SetParent(transform, false);
            shine = Fx.AddLight(lightGo, new Color(0.85f, 0.9f, 1f), 4f);
        }

        private void LateUpdate()
        {
            t += UnityEngine.Time.deltaTime;
            if (caster == null) { Destroy(gameObject); return; }

            Vector3 from = Bones.Mouth(caster);
            Vector3 to = end;
            if (target != null)
            {
                // Aim at the target's current centre while it is still near the original end point.
                NpcBehaviour npc = target.GetComponent<NpcBehaviour>();
                // 9 is 3 squared, so the blade follows the NPC only while its centre stays within
                // 3 units of the original end.
                if (npc != null && (npc.CenterPosition - end).sqrMagnitude < 9f) to = npc.CenterPosition;
            }

            Vector3 delta = to - from;
            float len = delta.magnitude;
            // The minimum length guards the delta / len divisions below.
            if (len < 0.05f) len = 0.05f;

            float reach;
            if (t < extend)
            {
                float f = t / extend;
                // Cubic ease-out: halfway through extend, f = 0.5 gives reach 0.875.
                reach = 1f - (1f - f) * (1f - f) * (1f - f);            // runs in quickly
            }
            else if (t < extend + Hold)
            {
                reach = 1f;                                              // halts at the target
            }
            else
            {
                reach = 1f - Mathf.Clamp01((t - extend - Hold) / Back);  // comes back, faster
            }

            // Strikes once, as the hold begins, at that frame's target point.
            if (t >= extend && !struck) Strike(to, delta / len);
            if (t > extend + Hold + Back + 0.3f) { Destroy(gameObject); return; }

            float length = len * reach;
            root.position = from;
            root.rotation = Quaternion.LookRotation(delta / len, Vector3.up);

            float w = 0.055f * scale;
            // The cone is at most Back·scale long and never longer than the blade. At length 1 and
            // scale 1, the cone is 0.22 and the shaft 0.78, centred at 0.39.
            float coneLen = Mathf.Min(Back * scale, length);                 // the tip at the end
            float shaftLen = Mathf.Max(0f, length - coneLen);
            blade.localPosition = new Vector3(0f, 0f, shaftLen * 0.5f);
            blade.localScale = new Vector3(w, 0.012f * scale, shaftLen);
            tip.localPosition = new Vector3(0f, 0f, shaftLen);
            // Scale is in the cone's own axes, so y is its length; zero scale hides it when the
            // blade is retracted.
            tip.localScale = length > 0.01f ? new Vector3(w, coneLen, 0.012f * scale) : Vector3.zero;

            if (edge != null)
            {
                edge.SetPosition(0, from);
                edge.SetPosition(1, from + delta / len * length);
                // Alpha drops to zero once the blade is fully back.
                Fx.SetLine(edge, new Color(0.8f, 0.9f, 1f, 1f), 0.55f * (length > 0.01f ? 1f : 0f), 0.09f * scale);
            }
            if (shine != null)
            {
                shine.transform.position = from + delta / len * length;
                // Full intensity 4 while extending, then it falls by 10 per second, reaching zero
                // 0.4 s after the strike.
                shine.intensity = t < extend ? 4f : Mathf.Max(0f, 4f - (t - extend) * 10f);
            }
        }

        private void Strike(Vector3 at, Vector3 dir)
        {
            struck = true;
            // Non-zero kinds use Fx.Smack; kind 0 plays a quieter sound with a lighter shake.
            if (kind != 0)
            {
                Fx.Smack(at, impact);
            }
            else
            {
                Fx.PlayQuiet(impact, at, 0.5f);
                Fx.Shake(at, 6f, 0.08f);
            }

            if (sparks == null) return;
            for (int i = 0; i < 26; i++)
                Fx.Emit(sparks, at, -dir * Random.Range(1f, 4f) + Random.insideUnitSphere * 2.5f,
                    Random.Range(0.03f, 0.07f), Random.Range(0.15f, Hold),
                    Random.value < 0.6f ? Color.white : new Color(0.75f, 0.85f, 1f, 1f));
        }

        private void OnDestroy()
        {
            if (steel != null) Destroy(steel);
        }
    }

    /// <summary>Biting serpent: a small snake darts from the caster's hand into the target and back.</summary>
    internal class OrochimaruBiteFx : MonoBehaviour
    {
        private Pawn caster;
        private Transform target;
        private Vector3 point;
        private Vector3 offset;
        private bool haveOffset;
        private float bite;
        private FMODUnity.EventReference impact;
        private float t;
        private bool bitten;

        private OrochimaruSnakeLine snake;
        private Material skin;
        private Material eye;
        private ParticleSystem burst;
        private Light flash;

        public void Init(Pawn caster, uint targetId, Vector3 point, float bite, FMODUnity.EventReference impact)
        {
            this.caster = caster;
            this.point = point;
            // The 0.05 floor keeps t / bite finite.
            this.bite = Mathf.Max(0.05f, bite);
            this.impact = impact;
            this.target = OrochimaruTarget.Find(targetId);

            skin = Fx.Solid(new Color(0.05f, 0.04f, 0.06f, 1f), 0.05f, false);
            JiraiyaMeshes.Shiny(skin, 0.75f, 0f);
            eye = Fx.Solid(new Color(0.85f, 0.25f, 1f, 1f), 1.6f, false);

            float scale = Mathf.Clamp(caster.transform.lossyScale.y, 0.3f, 3f);
            snake = new OrochimaruSnakeLine(transform, skin, eye, 0.085f * scale);
            burst = Fx.NewParticles(transform, "burst", 80, -0.2f);

            GameObject lightGo = new GameObject("flash");
            lightGo.transform.SetParent(transform, false);
            flash = Fx.AddLight(lightGo, Fx.OrochimaruCurseGlow, 4f);
        }

        /// <summary>
        /// Pawns are aimed at body bones; other targets go through OrochimaruTarget.Center; with no
        /// target the fixed point is used.
        /// </summary>
        private Vector3 Aim()
        {
            if (target == null) return point;

            Pawn pawn = target.GetComponent<Pawn>();
            if (pawn != null)
            {
                // Third person aims at the neck. In first person the chest is used, kept at least half a
                // metre away from the look origin.
                if (!Bones.InFirstPerson(pawn)) return Bones.Position(pawn, HumanBodyBones.Neck);

                Vector3 origin = pawn.LookOrigin;
                Vector3 head = Bones.Position(pawn, HumanBodyBones.Chest);
                Vector3 gap = head - origin;
                // If the chest is 0.3 from the look origin, the aim is pushed out to 0.5 in the
                // same direction; if they coincide, it goes straight down.
                return gap.magnitude < 0.5f ? origin + (gap.sqrMagnitude > 1e-4f ? gap.normalized : Vector3.down) * 0.5f : head;
            }
            return OrochimaruTarget.Center(target, point, ref offset, ref haveOffset);
        }

        private void LateUpdate()
        {
            t += UnityEngine.Time.deltaTime;
            if (caster == null) { Destroy(gameObject); return; }

            Vector3 aim = Aim();
            float extend;
            // Quadratic ease-out to the target, a 0.15 s hold, then 0.25 s back, so the snake is
            // fully hidden at bite + 0.4.
            if (t < bite) { float r = t / bite; extend = 1f - (1f - r) * (1f - r); }
            else if (t < bite + 0.15f) extend = 1f;
            else extend = 1f - Mathf.Clamp01((t - bite - 0.15f) / 0.25f);

            // Always launched from the hand selected by false; the jaw opens with progress, then
            // stays slightly open at 0.2.
            snake.Set(Bones.Hand(caster, false), aim, extend, t, new Color(0.05f, 0.04f, 0.06f, 1f), 1f,
                t < bite ? t / bite : 0.2f);

            if (!bitten && t >= bite)
            {
                bitten = true;
                Fx.PlayQuiet(impact, aim, 0.7f);
                for (int i = 0; i < 30; i++)
                    Fx.Emit(burst, aim + Random.insideUnitSphere * 0.15f,
                        Random.insideUnitSphere * 2f + Vector3.up, Random.Range(0.06f, 0.14f), Random.Range(0.3f, 0.6f),
                        Random.value < 0.6f ? new Color(0.04f, 0.02f, 0.05f, 0.95f) : Fx.OrochimaruCurseGlow);
                if (flash != null) { flash.transform.position = aim; flash.intensity = 4f; }
            }
            // Decays by 10 per second every frame, so after the bite resets it to 4 it reaches
            // zero 0.4 s later.
            if (flash != null) flash.intensity = Mathf.Max(0f, flash.intensity - UnityEngine.Time.deltaTime * 10f);

            // Destroyed 0.1 s after the snake has fully retracted.
            if (t > bite + 0.5f) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (skin != null) Destroy(skin);
            if (eye != null) Destroy(eye);
        }
    }
}
