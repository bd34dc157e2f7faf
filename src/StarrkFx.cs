/*
 * Builds four short-lived visual effects on the shared MayuriAnim base: a see-through wolf that
 * runs at an NPC, a blast of light and rings, a sleep overlay over a pawn, and a small helper that
 * runs a route leaving prints. Each Init builds its primitives, materials and particle systems
 * first and then calls Begin with a lifetime, and after that the per-frame work happens in Tick.
 * The wolf and the sleep overlay keep static maps, keyed by caller id or by pawn, so that a later
 * call can end a running instance. Each one removes itself from its map in OnDestroy only if the
 * map still points at it.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using static JujutsuWand.Bones;

namespace JujutsuWand
{
    /// <summary>
    /// The transparent wolf that runs at its target.
    /// </summary>
    internal class StarrkWolfFx : MayuriAnim
    {
        /// <summary>
        /// Maps a caller id to its live wolf so Burst can end it early. Init overwrites an entry
        /// with the same id without destroying the wolf that was already there.
        /// </summary>
        private static readonly Dictionary<int, StarrkWolfFx> Running = new Dictionary<int, StarrkWolfFx>();

        private int id;
        private uint npcId;
        private float speed, delay;
        private Vector3 pos, aim;
        private Transform body;
        private Transform[] legs;
        private ParticleSystem wisps;
        private Material skin;
        public static void Burst(int id)
        {
            // An unknown id does nothing, and the `&& w` test skips an entry whose object Unity
            // has already destroyed.
            if (Running.TryGetValue(id, out StarrkWolfFx w) && w) Destroy(w.gameObject);
        }

        public void Init(int id, Vector3 start, uint npcId, float speed, float delay, float size)
        {
            this.id = id; this.npcId = npcId;
            // Speed is at least 1 and the start delay lies between 0 and 5 seconds.
            this.speed = Mathf.Max(1f, speed);
            this.delay = Mathf.Clamp(delay, 0f, 5f);
            Running[id] = this;

            pos = start; transform.position = pos;
            skin = Mat(new Color(0.75f, 0.88f, 1f, 0.55f));
            Material gem = Mat(new Color(0.2f, 0.55f, 1f, 0.9f));

            body = new GameObject("wolf").transform; body.SetParent(transform, false);
            // The size factor, clamped to 0.5–2, scales the whole wolf, legs included.
            body.localScale = Vector3.one * Mathf.Clamp(size, 0.5f, 2f);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0, 0.55f, 0), new Vector3(0.38f, 0.36f, 0.95f), Vector3.zero, skin);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0, 0.78f, 0.5f), new Vector3(0.3f, 0.28f, 0.34f), Vector3.zero, skin);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0, 0.72f, 0.7f), new Vector3(0.14f, 0.12f, 0.24f), Vector3.zero, skin);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0.09f, 0.98f, 0.46f), new Vector3(0.07f, 0.16f, 0.07f), new Vector3(-15, 0, 10), skin);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(-0.09f, 0.98f, 0.46f), new Vector3(0.07f, 0.16f, 0.07f), new Vector3(-15, 0, -10), skin);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0.08f, 0.82f, 0.64f), Vector3.one * 0.05f, Vector3.zero, gem);   // eyes: the gem in its face
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(-0.08f, 0.82f, 0.64f), Vector3.one * 0.05f, Vector3.zero, gem);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0, 0.62f, -0.6f), new Vector3(0.1f, 0.1f, 0.45f), new Vector3(-25, 0, 0), skin);
            legs = new Transform[4];
            for (int i = 0; i < 4; i++)
            {
                Transform leg = new GameObject("leg" + i).transform; leg.SetParent(body, false);
                // An even i puts the leg on the +x side and i < 2 puts it at the front. The pivot
                // sits at hip height and the cylinder hangs below it, so rotating the pivot swings
                // the leg.
                leg.localPosition = new Vector3(i % 2 == 0 ? 0.14f : -0.14f, 0.5f, i < 2 ? 0.3f : -0.3f);
                Fx.Part(leg, PrimitiveType.Cylinder, new Vector3(0, -0.25f, 0), new Vector3(0.07f, 0.25f, 0.07f), Vector3.zero, skin);
                legs[i] = leg;
            }
            wisps = Particles("wisps", 120, -0.1f);
            // The wolf stays hidden through the delay, and because the lifetime is delay + 9, it
            // always has nine seconds of running after it appears.
            body.gameObject.SetActive(this.delay <= 0f);
            Begin(this.delay + 9f);
        }

        protected override bool Tick(float k, float dt)
        {
            if (t < delay) return true;
            // This block runs on the first frame after the delay: it shows the body and gives one
            // puff of wisps.
            if (!body.gameObject.activeSelf)
            {
                body.gameObject.SetActive(true);
                Fx.Emit(wisps, pos + Vector3.up * 0.5f, Vector3.up, 0.5f, 0.4f, Fx.StarrkWhite);
            }
            NpcBehaviour npc = MayuriKit.NpcById(npcId);
            // The aim follows the NPC while it lives. Once the NPC is gone or dead, the aim keeps
            // its last value, and if no aim was ever set it becomes a point 3 units ahead.
            if (npc != null && !npc.IsKilled) aim = npc.CenterPosition;
            else if (aim == Vector3.zero) aim = pos + body.forward * 3f;

            Vector3 to = aim - pos; to.y = 0;
            float step = speed * dt;
            // The wolf stops 0.8 units short of the aim, and each step is capped so it never
            // crosses that ring. For example, with speed 6, dt 0.02 (step 0.12) and a distance of
            // 0.85, it moves only 0.05.
            if (to.magnitude > 0.8f) pos += to.normalized * Mathf.Min(step, to.magnitude - 0.8f);
            pos.y = Mathf.Lerp(pos.y, aim.y - 0.4f, dt * 4f);
            transform.position = pos;
            if (to.sqrMagnitude > 0.01f) body.rotation = Quaternion.Slerp(body.rotation, Quaternion.LookRotation(to.normalized), dt * 12f);

            // The test i < 2 == (i % 2 == 0) holds for legs 0 and 3, so those two move together
            // and legs 1 and 2 swing half a cycle apart. This gives a diagonal trot with a 40°
            // swing.
            float phase = (t - delay) * 14f;
            for (int i = 0; i < 4; i++)
                legs[i].localRotation = Quaternion.Euler(Mathf.Sin(phase + (i < 2 == (i % 2 == 0) ? 0 : Mathf.PI)) * 40f, 0, 0);
            // Abs(Sin) makes the body bob upward only, twice per leg cycle.
            body.localPosition = Vector3.up * Mathf.Abs(Mathf.Sin(phase)) * 0.08f;

            // The alpha pulses between 0.35 and 0.55. Adding id to the phase keeps several wolves
            // from pulsing in step.
            float pulse = 0.45f + Mathf.Sin(t * 20f + id) * 0.1f;
            Fx.SetColor(skin, new Color(0.75f, 0.88f, 1f, pulse));
            // The chance per frame is dt × 40, so about 0.67 at 60 fps, and a wisp is certain once
            // dt is 0.025 or more. Wisps trail from behind the body.
            if (Random.value < dt * 40f)
                Fx.Emit(wisps, pos + Vector3.up * Random.Range(0.3f, 0.9f) - body.forward * 0.6f,
                    -body.forward * 1.5f + Vector3.up * 0.5f, Random.Range(0.1f, 0.25f), 0.6f, Random.value < 0.5f ? Fx.StarrkBlue : Fx.StarrkWhite);
            return true;
        }

        protected override void OnDestroy()
        {
            // This checks identity so that a newer wolf registered under the same id is not
            // dropped from the map.
            if (Running.TryGetValue(id, out StarrkWolfFx w) && w == this) Running.Remove(id);
            base.OnDestroy();
        }
    }

    /// <summary>
    /// A flash of light with sparks and two rings that spread out from a point.
    /// </summary>
    internal class StarrkBlastFx : MayuriAnim
    {
        private Vector3 at;
        private float radius;
        private LineRenderer ring, ring2;
        private Transform flash;
        private Material flashMat;

        public void Init(Vector3 at, float radius)
        {
            // The radius is clamped to 0.5–12, and it drives the size of the flash, the rings, the
            // puff and the shake.
            this.at = at; this.radius = Mathf.Clamp(radius, 0.5f, 12f);
            transform.position = at;
            ring = Line("ring", 40); ring2 = Line("ring2", 40);
            flashMat = Mat(new Color(0.8f, 0.92f, 1f, 0.8f));
            flash = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.3f, Vector3.zero, flashMat).transform;
            ParticleSystem sparks = Particles("sparks", 80, 0.3f);
            // All forty sparks fly out at once from the centre, alternating blue and white, at
            // speeds of 3–9.
            for (int i = 0; i < 40; i++) Fx.Emit(sparks, at, Random.onUnitSphere * Random.Range(3f, 9f), Random.Range(0.06f, 0.16f), 0.5f, i % 2 == 0 ? Fx.StarrkBlue : Fx.StarrkWhite);
            Fx.GamePoof(at, this.radius * 0.6f);
            Fx.Shake(at, this.radius * 3f, 0.25f);
            Begin(0.6f);
        }

        protected override bool Tick(float k, float dt)
        {
            // This is an ease-out curve, so the rings open fast and then slow down. For example, k
            // = 0.5 gives e = 0.75.
            float e = 1f - (1f - k) * (1f - k);
            // The flash swells from 0.3 to 1.4 × radius while its alpha falls with 1 − k.
            flash.localScale = Vector3.one * Mathf.Lerp(0.3f, radius * 1.4f, e);
            Fx.SetColor(flashMat, new Color(0.8f, 0.92f, 1f, 0.8f * (1f - k)));
            Ring(ring, at + Vector3.up * 0.1f, Vector3.right, Vector3.forward, radius * e);
            // The inner ring sits higher and reaches only 0.6 of the outer radius.
            Ring(ring2, at + Vector3.up * 0.4f, Vector3.right, Vector3.forward, radius * 0.6f * e);
            Fx.SetLine(ring, Fx.StarrkBlue, 1f - k, 0.18f);
            Fx.SetLine(ring2, Fx.StarrkWhite, 1f - k, 0.1f);
            return true;
        }
    }

    /// <summary>
    /// Siesta: a glowing ring under the sleeping pawn and Zs that drift up from its head
    /// and fade away.
    /// </summary>
    internal class StarrkSiestaFx : MayuriAnim
    {
        /// <summary>
        /// Holds one overlay per pawn, so that Begin can replace it and End can remove it.
        /// </summary>
        private static readonly Dictionary<Pawn, StarrkSiestaFx> Active = new Dictionary<Pawn, StarrkSiestaFx>();

        private Pawn pawn;
        private readonly List<LineRenderer> zs = new List<LineRenderer>();
        private readonly List<float> born = new List<float>();
        private LineRenderer glow;
        private float nextZ;

        public static void Begin(Pawn pawn, float seconds)
        {
            // Any overlay already on this pawn is ended first, so a pawn never has two. The
            // lifetime runs one second longer than the sleep.
            End(pawn);
            StarrkSiestaFx fx = new GameObject("MOD_StarrkSiesta").AddComponent<StarrkSiestaFx>();
            fx.pawn = pawn; fx.glow = fx.Line("glow", 30);
            fx.glow.loop = true;
            Active[pawn] = fx;
            fx.Begin(seconds + 1f);
        }

        public static void End(Pawn pawn)
        {
            // A null or destroyed pawn, or a pawn with no overlay, does nothing.
            if (pawn && Active.TryGetValue(pawn, out StarrkSiestaFx f) && f) Destroy(f.gameObject);
        }

        protected override bool Tick(float k, float dt)
        {
            // This is the only Tick in this file that returns false, and it does so when the pawn
            // is gone or dead.
            if (!pawn || pawn.IsDead) return false;
            Vector3 head = Bones.Position(pawn, HumanBodyBones.Head) + Vector3.up * 0.3f;
            Vector3 center = pawn.transform.position + Vector3.up * 0.05f;
            // The ring radius breathes between 0.75 and 0.85.
            Ring(glow, center, Vector3.right, Vector3.forward, 0.8f + Mathf.Sin(t * 2f) * 0.05f);
            Fx.SetLine(glow, Fx.StarrkBlue, 0.35f, 0.25f);
            // A new Z starts every 0.9 s, and born records its start time at the same index as the
            // line in zs.
            if (t >= nextZ) { nextZ = t + 0.9f; zs.Add(Line("z" + zs.Count, 4)); born.Add(t); }
            // The Zs are offset along the camera's right so that they read sideways on screen.
            // World right is used when there is no main camera.
            Camera cam = Camera.main; Vector3 side = cam ? cam.transform.right : Vector3.right;
            // The loop walks backwards so that RemoveAt does not skip the next entry.
            for (int i = zs.Count - 1; i >= 0; i--)
            {
                float age = t - born[i];
                if (age > 2.4f) { Destroy(zs[i].gameObject); zs.RemoveAt(i); born.RemoveAt(i); continue; }
                float size = 0.12f + age * 0.06f;
                Vector3 at = head + Vector3.up * age * 0.45f + side * (0.25f + Mathf.Sin(age * 3f) * 0.1f);
                // The four points run top-left, top-right, bottom-left, bottom-right, which draws
                // the letter Z. Each Z grows by 0.06 per second as it rises.
                zs[i].SetPosition(0, at + (-side + Vector3.up) * size); zs[i].SetPosition(1, at + (side + Vector3.up) * size);
                zs[i].SetPosition(2, at + (-side - Vector3.up) * size); zs[i].SetPosition(3, at + (side - Vector3.up) * size);
                // The alpha stays full until age 0.48 and then falls, for example to 0.7 at age
                // 1.2. The Z is removed at 2.4, while it still shows 0.2.
                Fx.SetLine(zs[i], Fx.StarrkWhite, Mathf.Clamp01(1.2f - age / 2.4f), 0.035f);
            }
            return true;
        }

        protected override void OnDestroy()
        {
            // This is the same identity check as on the wolf, so a replacement overlay stays in
            // the map.
            if (pawn && Active.TryGetValue(pawn, out StarrkSiestaFx f) && f == this) Active.Remove(pawn);
            base.OnDestroy();
        }
    }

    /// <summary>
    /// A small helper that runs along a route leaving prints behind it, waits four seconds
    /// at the end, then vanishes in sparkles.
    /// </summary>
    internal class StarrkLilyFx : MayuriAnim
    {
        private Vector3[] route;
        private float speed;
        private int index;
        private Vector3 pos;
        private Transform runner;
        private ParticleSystem prints, sparkle;
        private float since, printLife;
        private bool arrived, left;
        private float arrivedAt;
        /// <summary>
        /// The route needs at least one point, because pos starts at route[0] and index at 1. The
        /// prints last as long as the whole effect's duration.
        /// </summary>
        public void Init(Vector3[] route, float duration, float speed)
        {
            this.route = route; this.speed = speed; this.printLife = duration;
            pos = route[0]; index = 1;
            Material body = Mat(new Color(0.85f, 0.95f, 1f, 0.9f));
            Material gem = Mat(new Color(0.5f, 0.8f, 1f, 0.45f));
            runner = new GameObject("helper").transform; runner.SetParent(transform, false);
            Fx.Part(runner, PrimitiveType.Capsule, new Vector3(0, 0.35f, 0), new Vector3(0.22f, 0.22f, 0.22f), Vector3.zero, gem);
            Fx.Part(runner, PrimitiveType.Sphere, new Vector3(0, 0.72f, 0), Vector3.one * 0.26f, Vector3.zero, body);
            Fx.Part(runner, PrimitiveType.Sphere, new Vector3(0, 0.72f, 0), Vector3.one * 0.42f, Vector3.zero, gem);
            prints = Particles("prints", 400, 0f);
            sparkle = Particles("sparkle", 80, -0.2f);
            // The two extra seconds let the last prints and the final sparkle burst play out.
            Begin(duration + 2f);
        }

        protected override bool Tick(float k, float dt)
        {
            if (!arrived)
            {
                Vector3 before = pos;
                // The helper moves speed × dt along the route, and StepAlong updates index through
                // ref. Arrival is detected below when index reaches route.Length.
                pos = MalfoyShared.StepAlong(route, ref index, pos, speed * dt);
                Vector3 move = pos - before; move.y = 0;
                if (move.sqrMagnitude > 0.00001f) runner.rotation = Quaternion.LookRotation(move.normalized);
                // The runner hops with Abs(Sin), reaching a height of 0.25.
                runner.position = pos + Vector3.up * Mathf.Abs(Mathf.Sin(t * 9f)) * 0.25f;
                // Only horizontal distance counts, and a print drops after each 0.9 units of it.
                since += move.magnitude;
                if (since > 0.9f)
                {
                    since = 0; Vector3 normal = Vector3.up;
                    // The print switches sides with time, every third of a second, and not with
                    // each print, so two prints in a row can land on the same side.
                    Vector3 side = Vector3.Cross(normal, runner.forward) * (Mathf.FloorToInt(t * 3f) % 2 == 0 ? 0.12f : -0.12f);
                    Fx.Emit(prints, pos + side + normal * 0.05f, Vector3.zero, 0.22f, printLife, Fx.StarrkBlue);
                }
                // A sparkle appears with a chance of dt × 20 per frame above the runner.
                if (Random.value < dt * 20f)
                    Fx.Emit(sparkle, runner.position + Vector3.up * 0.7f, Random.insideUnitSphere * 0.5f, 0.08f, 0.6f, Fx.StarrkWhite);
                if (index >= route.Length) { arrived = true; arrivedAt = t; }
            }
            else if (!left)
            {
                runner.position = pos + Vector3.up * Mathf.Abs(Mathf.Sin(t * 6f)) * 0.35f;
                // After four seconds of waiting, twenty sparkles burst out and the runner is
                // hidden. The prints go on fading until the lifetime runs out.
                if (t > arrivedAt + 4f)
                {
                    left = true;
                    for (int i = 0; i < 20; i++)
                        Fx.Emit(sparkle, runner.position + Vector3.up * 0.6f, Random.onUnitSphere * 2f, 0.1f, 0.6f, Fx.StarrkWhite);
                    runner.gameObject.SetActive(false);
                }
            }
            return true;
        }
    }
}
