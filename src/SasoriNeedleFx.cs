/*
 * Plays a purely visual needle volley from the caster's hand. Init builds a wooden arm with two
 * hinged halves and a muzzle, and Update then runs one fixed timeline read from the elapsed time
 * t. The arm grows in and the halves swing open. Needles spawn from the muzzle while the glow is
 * on, then the halves close and the arm shrinks and is hidden in a puff of mist. Each needle is
 * raycast once at spawn to get its stopping distance, then UpdateNeedles moves it in a straight
 * line until it sticks and later shrinks away. The object destroys itself once the arm is done and
 * no needles remain, and OnDestroy frees the materials gathered by Keep.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The Mother Pot is drawn from open air. Two blackwood half-boxes split
    // open, then needles leave the mouth one after another, each at a random
    // spot inside the aim cone. Where one hits, it stops and stays a while.
    // Pure look. Flight and contact are the needles' own loops.
    internal class SasoriNeedleFx : MonoBehaviour
    {
        /// <summary>
        /// Phase lengths in seconds, laid end to end in Update: extension ends at 0.2, firing
        /// starts at 0.35, closing starts at 1.05 and the arm is hidden at 1.4.
        /// </summary>
        private const float ExtendTime = 0.20f;
        private const float OpenTime = 0.15f;
        private const float FireTime = 0.7f;
        private const float CloseTime = 0.35f;
        /// <summary>
        /// Total needles per volley; Update spreads their spawns evenly over FireTime.
        /// </summary>
        private const int NeedleCount = 56;
        /// <summary>
        /// Metres per second; a needle with a stop distance of 10 reaches it after about 0.22 s.
        /// </summary>
        private const float NeedleSpeed = 46f;
        /// <summary>
        /// Seconds that a needle stopped by a non-body surface stays at full size before its 0.35 s
        /// shrink.
        /// </summary>
        private const float StickTime = 3f;

        private Pawn caster;
        private Vector3 dir;
        private Vector3 fallbackOrigin;
        private float range;
        private float angle;
        private float scale = 1f;
        /// <summary>
        /// Seconds since the effect started; every phase in Update is read from it.
        /// </summary>
        private float t;
        /// <summary>
        /// Needles spawned so far; Fire increments it and Update compares it with the number due.
        /// </summary>
        private int fired;
        /// <summary>
        /// Impact sounds played so far, capped at three per volley in UpdateNeedles.
        /// </summary>
        private int sounds;
        private EventReference impact;

        private readonly List<Needle> needles = new List<Needle>();
        private readonly List<Material> mats = new List<Material>();

        /// <summary>
        /// Per-needle state. Stop is the distance along Dir where it halts, Hits is false when that
        /// distance is the full range, and Body marks a stop in a body. Born is the spawn time that
        /// travel is computed from, and StuckAt starts the stick-and-shrink clock.
        /// </summary>
        private class Needle
        {
            public Transform T;
            public Vector3 From, Dir;
            public float Stop;
            public bool Hits, Body;
            public float Born;
            public bool Stuck;
            public float StuckAt;
        }

        private Transform arm;
        private Transform halfL;
        private Transform halfR;
        private Transform muzzleGlow;
        private ParticleSystem mist;
        private Material needleMat;

        /// <summary>
        /// Update relies on the parts built here. range is raised to at least 1, and angle is held
        /// to 1–85 degrees so the tangent in Fire stays finite (about 11.4 at 85).
        /// </summary>
        public void Init(Pawn caster, Vector3 origin, Vector3 dir, float range, float angle, EventReference impact)
        {
            this.caster = caster;
            this.dir = dir;
            this.range = Mathf.Max(1f, range);
            this.angle = Mathf.Clamp(angle, 1f, 85f);
            this.impact = impact;
            fallbackOrigin = origin;
            scale = caster != null ? SasoriHelpers.Scale(caster) : 1f;

            // Each material goes through Keep so that OnDestroy can free it.
            Material wood = Keep(SasoriLook.Wood(SasoriLook.WoodMid, 1.5f));
            Material woodLight = Keep(SasoriLook.Wood(SasoriLook.Lacquer, 1.5f));
            Material brass = Keep(SasoriLook.MetalMat(SasoriLook.Metal, 0.55f));
            Material iron = Keep(SasoriLook.MetalMat(SasoriLook.Iron, 0.4f));
            Material glow = Keep(SasoriLook.Glow(SasoriLook.Poison, 0.9f));
            needleMat = Keep(Fx.Solid(new Color(0.24f, 0.32f, 0.22f, 1f), OpenTime, false));
            Fx.SetSmoothness(needleMat, 0.6f, -1f);

            arm = new GameObject("arm").transform;
            arm.SetParent(transform, false);
            Fx.Part(arm, PrimitiveType.Cylinder, new Vector3(0f, 0f, OpenTime), new Vector3(0.11f, OpenTime, 0.11f), new Vector3(90f, 0f, 0f), wood);
            Fx.Part(arm, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.31f), Vector3.one * OpenTime, Vector3.zero, brass);

            // The two halves sit mirrored across the arm's centre line, and Update swings them in
            // opposite directions about their local Y axis.
            halfL = new GameObject("halfL").transform;
            halfL.SetParent(arm, false);
            halfL.localPosition = new Vector3(-0.02f, 0f, 0.33f);
            Fx.Part(halfL, PrimitiveType.Cube, new Vector3(-0.035f, 0f, 0.17f), new Vector3(0.06f, 0.12f, 0.34f), Vector3.zero, woodLight);
            Fx.Part(halfL, PrimitiveType.Cube, new Vector3(-0.07f, 0f, 0.17f), new Vector3(0.012f, 0.13f, 0.3f), Vector3.zero, brass);

            halfR = new GameObject("halfR").transform;
            halfR.SetParent(arm, false);
            halfR.localPosition = new Vector3(0.02f, 0f, 0.33f);
            Fx.Part(halfR, PrimitiveType.Cube, new Vector3(0.035f, 0f, 0.17f), new Vector3(0.06f, 0.12f, 0.34f), Vector3.zero, woodLight);
            Fx.Part(halfR, PrimitiveType.Cube, new Vector3(0.07f, 0f, 0.17f), new Vector3(0.012f, 0.13f, 0.3f), Vector3.zero, brass);

            // Six thin rods spaced evenly on a small circle, one every 60 degrees.
            for (int i = 0; i < 6; i++)
            {
                float a = i / 6f * Mathf.PI * 2f;
                Fx.Part(arm, PrimitiveType.Cylinder, new Vector3(Mathf.Cos(a) * 0.032f, Mathf.Sin(a) * 0.032f, 0.5f), new Vector3(0.022f, OpenTime, 0.022f), new Vector3(90f, 0f, 0f), iron);
            }
            // This is where every needle starts. It only glows during the
            // firing window.
            muzzleGlow = Fx.Part(arm, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.66f), Vector3.one * 0.06f, Vector3.zero, glow).transform;
            muzzleGlow.gameObject.SetActive(false);
            // The arm starts almost invisible and Update grows it in.
            arm.localScale = Vector3.one * 0.01f;

            mist = Fx.NewParticles(transform, "mist", 160, -0.02f);
            // Sets the arm at the hand and along dir straight away; Update repeats this every
            // frame.
            Place();
        }

        /// <summary>
        /// Records a material for OnDestroy and returns it unchanged, so creating and registering
        /// it fit in one expression.
        /// </summary>
        private Material Keep(Material m)
        {
            mats.Add(m);
            return m;
        }

        /// <summary>
        /// Returns the caster's hand position. With no caster, or if the bone lookup throws, it
        /// falls back to a point 0.3 to the side of fallbackOrigin and 0.35 below it, using the
        /// horizontal perpendicular of dir.
        /// </summary>
        private Vector3 Shoulder()
        {
            if (caster != null)
            {
                try { return Bones.Hand(caster, false); }
                catch (System.Exception) { }
            }
            return fallbackOrigin + Vector3.Cross(Vector3.up, dir).normalized * 0.3f - Vector3.up * 0.35f;
        }

        /// <summary>
        /// Runs every frame so the arm follows the moving caster while keeping the fixed aim
        /// direction from Init.
        /// </summary>
        private void Place()
        {
            if (arm == null) return;
            arm.position = Shoulder();
            arm.rotation = Quaternion.LookRotation(dir);
        }

        /// <summary>
        /// Needle spawn point at the arm's tip. It goes through TransformPoint, so it moves and
        /// scales with the arm.
        /// </summary>
        private Vector3 Muzzle()
        {
            return arm != null ? arm.TransformPoint(new Vector3(0f, 0f, 0.68f)) : fallbackOrigin;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            Place();

            // Absolute phase times: end of extension, start of firing, start of closing, and fully
            // closed.
            float end = ExtendTime;
            float firing = end + OpenTime;
            float closing = firing + FireTime;
            float closed = closing + CloseTime;

            if (arm != null)
            {
                // Size factor: a smooth rise from 0 to 1 over ExtendTime, held at 1 until closing,
                // then a linear fall to 0 over CloseTime. Halfway through closing it is 0.5. The
                // 0.01 floor keeps the scale from ever reaching zero.
                float ext = t < end ? Mathf.SmoothStep(0f, 1f, t / ExtendTime)
                    : t < closing ? 1f
                    : 1f - Mathf.Clamp01((t - closing) / CloseTime);
                arm.localScale = Vector3.one * Mathf.Max(0.01f, ext * scale * 1.6f);

                // The halves close again over the first part of CloseTime,
                // while the arm itself shrinks away.
                const float CloseOverlap = 0.21f;
                // Open factor: 0 while extending, ramps to 1 over OpenTime and holds through
                // firing, then returns to 0 over CloseOverlap. Each half turns by up to 38
                // degrees.
                float open = t < end ? 0f
                    : t < firing ? Mathf.Clamp01((t - end) / OpenTime)
                    : t < closing ? 1f
                    : 1f - Mathf.Clamp01((t - closing) / CloseOverlap);
                if (halfL != null) halfL.localRotation = Quaternion.Euler(0f, -38f * open, 0f);
                if (halfR != null) halfR.localRotation = Quaternion.Euler(0f, 38f * open, 0f);

                // The firing window runs from firing to closing; the glow and needle spawning both
                // follow it.
                bool glow = t >= firing && t < closing;
                if (muzzleGlow != null && muzzleGlow.gameObject.activeSelf != glow)
                    muzzleGlow.gameObject.SetActive(glow);

                // Runs once, because the activeSelf check fails after the arm is hidden. Muzzle
                // still works here because TransformPoint uses the now inactive transform.
                if (t >= closed && arm.gameObject.activeSelf)
                {
                    arm.gameObject.SetActive(false);
                    Vector3 m = Muzzle();
                    for (int i = 0; i < 8; i++)
                        Fx.Emit(mist, m, UnityEngine.Random.insideUnitSphere * 0.6f,
                            UnityEngine.Random.Range(0.12f, 0.25f), UnityEngine.Random.Range(0.5f, 0.9f),
                            new Color(0.55f, 0.8f, 0.45f, 0.5f));
                }

                if (glow)
                {
                    // Needles due so far, in proportion to elapsed firing time and rounded up. At
                    // t = 0.7 it is (0.7 − 0.35) / 0.7 × 56 = 28. The loop fires any backlog, so a
                    // long frame spawns several needles at once.
                    int due = Mathf.Min(NeedleCount, Mathf.CeilToInt((t - firing) / FireTime * NeedleCount));
                    while (fired < due) Fire();
                    // About 60 percent of firing frames add a mist puff pushed forward along dir.
                    if (UnityEngine.Random.value < 0.6f)
                        Fx.Emit(mist, Muzzle(), dir * UnityEngine.Random.Range(1f, 3f) + UnityEngine.Random.insideUnitSphere * 0.4f,
                            UnityEngine.Random.Range(0.08f, 0.16f), UnityEngine.Random.Range(0.3f, 0.6f),
                            new Color(0.5f, 0.95f, 0.4f, 0.45f));
                }
            }

            UpdateNeedles(dt);
            // The extra second after closing and the empty-list check keep the object alive until
            // every stuck needle has shrunk away.
            if (t > closed + 1f && needles.Count == 0) Destroy(gameObject);
        }

        /// <summary>
        /// Spawns one needle. It picks a direction inside the cone, raycasts the stop distance
        /// once, and creates the visual at the muzzle aimed that way.
        /// </summary>
        private void Fire()
        {
            fired++;

            Vector3 from = Muzzle();
            // Builds a frame around dir. When dir is nearly vertical the cross product almost
            // vanishes, so world right is used instead.
            Vector3 right = Vector3.Cross(Vector3.up, dir);
            if (right.sqrMagnitude < 0.0001f) right = Vector3.right;
            right.Normalize();
            Vector3 dirUp = Vector3.Cross(dir, right).normalized;

            // A random spot inside the aim cone.
            Vector2 spread = UnityEngine.Random.insideUnitCircle * Mathf.Tan(angle * Mathf.Deg2Rad);
            // The spread point lies in a disc of radius tan(angle) on a plane one unit ahead, so
            // the disc's edge sits exactly angle degrees off dir. At 30 degrees the radius is
            // about 0.577.
            Vector3 e = (dir + right * spread.x + dirUp * spread.y).normalized;

            // The cast leaves out the caster's own hierarchy.
            float stop = NeedleStop(from, e, range, caster != null ? caster.transform : null, out bool body);

            Transform tr = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero,
                new Vector3(0.016f, 0.09f, 0.016f) * Mathf.Max(0.6f, scale), Vector3.zero, needleMat).transform;
            tr.position = from;
            // The cylinder's long axis is local up, so it is turned to point along e.
            tr.rotation = Quaternion.FromToRotation(Vector3.up, e);
            // Hits is false when nothing was struck, because NeedleStop then returns range itself;
            // the 0.01 margin absorbs float error.
            needles.Add(new Needle { T = tr, From = from, Dir = e, Stop = stop, Hits = stop < range - 0.01f, Body = body, Born = Time.time });
        }

        // Any collider ends a needle (floor, wall, furniture), except the
        // caster and player ragdolls. NPCs, players and loose rigidbodies
        // count as a body.
        private static float NeedleStop(Vector3 from, Vector3 dir, float range, Transform ignore, out bool body)
        {
            body = false;
            // RaycastAll returns hits in no set order, so best tracks the nearest accepted hit,
            // starting at range when nothing qualifies.
            float best = range;
            foreach (RaycastHit h in Physics.RaycastAll(from, dir, range, ~0, QueryTriggerInteraction.Ignore))
            {
                Collider c = h.collider;
                // Skips hits closer than 0.05 and any hit not nearer than the current best.
                if (c == null || h.distance >= best || h.distance < 0.05f) continue;
                if (ignore != null && c.transform.IsChildOf(ignore)) continue;
                if (Combat.IsPlayerRagdoll(c)) continue;
                best = h.distance;
                // body is rewritten on each nearer accepted hit, so in the end it describes the
                // nearest one.
                body = c.GetComponentInParent<NpcBehaviour>() != null
                    || c.GetComponentInParent<Pawn>() != null
                    || (c.attachedRigidbody != null && !c.attachedRigidbody.isKinematic);
            }
            return best;
        }

        private void UpdateNeedles(float dt)
        {
            float now = Time.time;
            // Walks the list backwards so RemoveAt never shifts entries not yet visited. Entries
            // whose transform was destroyed elsewhere are simply dropped.
            for (int i = needles.Count - 1; i >= 0; i--)
            {
                Needle n = needles[i];
                if (n.T == null)
                {
                    needles.RemoveAt(i);
                    continue;
                }
                if (!n.Stuck)
                {
                    // Position comes from spawn time rather than an accumulated step, so frame
                    // rate does not change where a needle is at a given moment.
                    float traveled = (now - n.Born) * NeedleSpeed;
                    if (traveled >= n.Stop)
                    {
                        n.Stuck = true;
                        n.StuckAt = now;
                        // Parked 0.04 short of the stop point along its path.
                        n.T.position = n.From + n.Dir * (n.Stop - 0.04f);
                        if (!n.Hits || n.Body)
                        {
                            // overran the range or stopped in a body: starts fading at once
                            n.StuckAt = now - StickTime;
                            if (n.Body)
                                Fx.Emit(mist, n.T.position, UnityEngine.Random.insideUnitSphere * 0.4f,
                                    UnityEngine.Random.Range(0.08f, 0.14f), UnityEngine.Random.Range(0.3f, 0.6f),
                                    new Color(0.45f, 0.9f, 0.35f, 0.55f));
                        }
                        else
                        {
                            if (UnityEngine.Random.value < 0.35f)
                                Fx.Emit(mist, n.T.position, UnityEngine.Random.insideUnitSphere * 0.3f + Vector3.up * 0.2f,
                                    UnityEngine.Random.Range(0.08f, 0.14f), UnityEngine.Random.Range(0.4f, 0.8f),
                                    new Color(0.45f, 0.9f, 0.35f, 0.5f));
                            // At most three impact sounds per volley; while under the cap, each
                            // surface hit has a 12 percent chance.
                            if (sounds < 3 && UnityEngine.Random.value < 0.12f)
                            {
                                sounds++;
                                Fx.PlayQuiet(impact, n.T.position, 0.2f);
                            }
                        }
                    }
                    else
                        n.T.position = n.From + n.Dir * traveled;
                }
                else
                {
                    float age = now - n.StuckAt;
                    if (age > StickTime)
                    {
                        // The shrink factor falls linearly from 1 to 0 over 0.35 s after
                        // StickTime. At 0.175 s in, f is 0.5 and the needle is half length. At 0
                        // the needle is destroyed and removed.
                        float f = 1f - Mathf.Clamp01((age - StickTime) / 0.35f);
                        if (f <= 0f)
                        {
                            Destroy(n.T.gameObject);
                            needles.RemoveAt(i);
                        }
                        else
                            n.T.localScale = new Vector3(0.016f, 0.09f * f, 0.016f) * Mathf.Max(0.6f, scale);
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // Frees the materials registered through Keep.
            foreach (Material m in mats) if (m != null) Destroy(m);
        }
    }
}
