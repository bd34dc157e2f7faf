using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Hashirama's hand-seal dragon: a wooden serpent that bursts up out of the ground in a spiral, coils
    // around the target and stays there squeezing for the whole hold. It is one Component driving a chain
    // of overlapping log sections and wood tufts along a dense point path - no bone rig - plus a head with
    // lacquer eyes and a snapping jaw. Even and odd ids wind the spiral in opposite directions.
    internal class HashiramaDragonFx : MonoBehaviour
    {
        const int Segments = 30;
        const float EmergeTime = 1.30f, RetreatTime = 0.9f;
        const float Turns = 2.4f;
        static readonly Dictionary<int, HashiramaDragonFx> Active = new Dictionary<int, HashiramaDragonFx>();

        int id;
        NpcBehaviour npc;
        Pawn pawn;
        Transform target;
        bool hadTarget;
        Vector3 offset;
        Vector3 feet;        // head of the coil, on the target's feet
        Vector3 burstAt;     // where it breaks the ground
        float total;         // arc length of the coil
        float hold;
        float t;
        float retreatAt = -1f, retreatFrom;
        float headS;
        float thick;
        float coilRadius, coilHeight;
        float squeeze;       // 1 -> 0, set by a pulse and eased out afterwards
        float bite;          // 1 -> 0; snaps the jaw shut when a pulse lands
        int freezeKey;
        bool frozen;
        EventReference sound;

        readonly List<Vector3> path = new List<Vector3>();
        readonly List<float> dist = new List<float>();
        readonly Transform[] logs = new Transform[Segments];
        readonly Transform[] knots = new Transform[Segments];
        readonly List<Transform> ridges = new List<Transform>();
        readonly List<int> ridgeSeg = new List<int>();
        readonly List<Transform> tufts = new List<Transform>();
        readonly List<Renderer> parts = new List<Renderer>();

        // The direction the head settles into once it has emerged: toward the caster, tipped down a little.
        Vector3 restForward;
        Transform body, head, jaw;
        bool partsHidden;
        ParticleSystem bits, drain;

        // kind 2 is a player; anything else is looked up as an NPC.
        public static void Begin(int id, uint targetId, int kind, Vector3 burstAt, float hold, Transform caster, EventReference sound)
        {
            HashiramaDragonFx existing;
            // A second Begin for an id whose dragon is still alive is ignored. A destroyed
            // instance compares equal to null, so its id can be reused.
            if (Active.TryGetValue(id, out existing) && existing != null) return;

            var go = new GameObject("MOD_HashiramaDragon");
            var fx = go.AddComponent<HashiramaDragonFx>();
            Active[id] = fx;
            fx.Init(id, targetId, kind, burstAt, hold, caster, sound);
        }

        public static void Pulse(int id, Vector3 at, Transform caster)
        {
            HashiramaDragonFx fx;
            if (Active.TryGetValue(id, out fx) && fx != null) fx.OnPulse(at, caster);
        }

        public static void End(int id)
        {
            HashiramaDragonFx fx;
            if (Active.TryGetValue(id, out fx) && fx != null) fx.Retreat();
        }

        void Init(int id, uint targetId, int kind, Vector3 burstAt, float hold, Transform caster, EventReference sound)
        {
            this.id = id;
            // The hold is clamped to 0.5-60 s.
            this.hold = Mathf.Clamp(hold, 0.5f, 60f);
            this.sound = sound;
            this.burstAt = burstAt;

            if (kind == 2) { pawn = SakuraHeal.PawnById(targetId); target = pawn != null ? pawn.transform : null; }
            else { npc = YamatoHelpers.NpcById(targetId); target = npc != null ? npc.transform : null; }

            // Coil over the victim: feet are its feet so the spiral reads as grabbing it from the ground up,
            // and the radius/height come from its own body so a small NPC is not strangled by a giant coil.
            Vector3 size;
            if (npc != null) { feet = YamatoHelpers.Feet(npc); size = YamatoHelpers.Size(npc.gameObject); }
            else if (pawn != null) { feet = pawn.transform.position; size = new Vector3(0.7f, 1.8f, 0.7f) * Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f); }
            else { feet = burstAt; size = new Vector3(1f, 1.6f, 1f); }

            hadTarget = target != null;
            offset = target != null ? feet - target.position : Vector3.zero;
            // Example: size.x = 1 gives radius 0.85 and thick 0.22 + 0.153 = 0.373, which the 0.3
            // floor leaves alone.
            coilRadius = Mathf.Clamp(Mathf.Max(size.x, size.z) * 0.5f + 0.35f, 0.55f, 3.5f);
            coilHeight = Mathf.Clamp(size.y + 0.25f, 1.1f, 7.5f);
            thick = Mathf.Clamp(0.22f + coilRadius * 0.18f, 0.3f, 0.75f);

            // The coil starts on the burst side of the victim and climbs, while the tail goes into the ground.
            Vector3 away = DomainHelpers.Flat(burstAt - feet);
            // If the burst point is on the target's feet there is no usable direction, so world
            // forward is used.
            if (away.sqrMagnitude < 0.01f) away = Vector3.forward;
            away.Normalize();
            Vector3 toCaster = caster != null ? DomainHelpers.Flat(caster.position - feet) : away;
            // The same fallback applies when the caster is missing or standing on the target.
            if (toCaster.sqrMagnitude < 0.01f) toCaster = away;
            toCaster.Normalize();
            // The head looks toward the caster and slightly down.
            restForward = (toCaster * 0.85f + Vector3.down * 0.35f).normalized;

            BuildPath(away, toCaster);

            // The root sits at the world origin, so child positions set through World() are
            // effectively world coordinates.
            transform.position = Vector3.zero;
            body = new GameObject("body").transform;
            body.SetParent(transform, false);

            int sk = 0;
            for (int i = 0; i < Segments; i++)
            {
                logs[i] = Fx.Part(body, PrimitiveType.Capsule, Vector3.zero, Vector3.zero, Vector3.zero, YamatoWood.Bark).transform;
                knots[i] = Fx.Part(body, PrimitiveType.Sphere, Vector3.zero, Vector3.zero, Vector3.zero, YamatoWood.Bark).transform;
                // Ridges go on odd segments below 27, which is 13 ridges. Every other ridge gets a
                // tuft, 7 in all.
                if (i % 2 == 1 && i < Segments - 3)
                {
                    ridges.Add(Fx.Part(body, PrimitiveType.Capsule, Vector3.zero, Vector3.zero, Vector3.zero, YamatoWood.Bark).transform);
                    ridgeSeg.Add(i);
                    if (sk++ % 2 == 0) tufts.Add(Fx.Part(body, PrimitiveType.Sphere, Vector3.zero, Vector3.zero, Vector3.zero, YamatoWood.Leaves).transform);
                    else tufts.Add(null);
                }
            }
            BuildHead();
            // Renderers are collected after the head is built, so culling covers the head and jaw
            // too.
            parts.AddRange(GetComponentsInChildren<Renderer>(true));

            // Bits thrown up while it bursts, then the sap it drains toward the caster.
            bits = Fx.NewParticles(transform, "bits", 300, 0.35f);
            drain = Fx.NewParticles(transform, "drain", 200, 0f);

            // A muted punch and a stab of shake at the ground.
            Fx.PlayQuiet(sound, burstAt, RetreatTime);
            Fx.Shake(burstAt, 14f, 0.3f);
            // Place runs immediately so the first rendered frame is already positioned instead of
            // showing parts at the origin.
            Place();
        }

        // Spiral points from the tail of the coil (below ground, on the burst side) up to its crown.
        // The final bit of the path - turning back toward the hand - is what aims its face at the caster
        // instead of wherever the last turn pointed.
        void BuildPath(Vector3 away, Vector3 toCaster)
        {
            path.Clear();
            float baseR = coilRadius, top = coilHeight;
            float a0 = Mathf.Atan2(away.z, away.x);
            // Odd ids, including negative ones since -1 % 2 is -1, wind the other way.
            float dir = id % 2 == 0 ? 1f : -1f;

            // The first stretch drives down so the body goes into the ground rather than stopping on it.
            path.Add(new Vector3(Mathf.Cos(a0) * baseR, -2.4f, Mathf.Sin(a0) * baseR));
            // Turns * 16 = 38.4 rounds up to 39 steps, giving 40 spiral points. With the buried
            // start point and 8 face points the path has 49 points.
            int n = Mathf.CeilToInt(Turns * 16f);
            for (int i = 0; i <= n; i++)
            {
                float u = i / (float)n;
                float ang = a0 + dir * u * Turns * Mathf.PI * 2f;
                // The spiral narrows by 8% toward its crown.
                float r = baseR * (1f - 0.08f * u);
                path.Add(new Vector3(Mathf.Cos(ang) * r, 0.15f + u * (top - 0.15f), Mathf.Sin(ang) * r));
            }
            // The head carries past the body and bends back over it toward the caster.
            Vector3 last = path[path.Count - 1];
            Vector3 faceCtrl = Vector3.up * (top + 0.6f + thick) + toCaster * baseR * 0.35f;
            Vector3 turn = new Vector3(last.x * 0.7f, top + 1.1f + thick, last.z * 0.7f);
            const int faceSegs = 8;
            for (int k = 1; k <= faceSegs; k++)
            {
                float u = k / (float)faceSegs;
                // This is a quadratic Bezier from the last spiral point, bent through turn, ending
                // at faceCtrl.
                path.Add((1f - u) * (1f - u) * last + 2f * (1f - u) * u * turn + u * u * faceCtrl);
            }

            dist.Clear();
            dist.Add(0f);
            for (int i = 1; i < path.Count; i++) dist.Add(dist[i - 1] + Vector3.Distance(path[i - 1], path[i]));
            // The 0.5 floor keeps total / Segments and the emergence easing away from zero, even
            // for a degenerate path.
            total = Mathf.Max(0.5f, dist[dist.Count - 1]);
        }

        // A point at arc length s along the path. Below the start it drives straight into the ground, which is
        // what lets the whole creature rise instead of the body stopping at the path's lowest point.
        Vector3 At(float s)
        {
            // A negative arc length continues straight down from the first path point by that
            // amount, so s = -1 sits one unit under path[0]. Segments trailing behind the head
            // land here, which keeps the unemerged body buried.
            if (s <= 0f) return path[0] + Vector3.down * -s;
            if (s >= total) return path[path.Count - 1];
            // The binary search finds the first index whose cumulative distance is at least s.
            // Starting lo at 1 keeps lo - 1 valid, and the early returns above keep s strictly
            // inside (0, total).
            int lo = 1, hi = dist.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (dist[mid] < s) lo = mid + 1; else hi = mid;
            }
            // Repeated path points give a zero-length span. The floor avoids dividing by zero
            // there.
            float seg = Mathf.Max(1e-4f, dist[lo] - dist[lo - 1]);
            return Vector3.Lerp(path[lo - 1], path[lo], (s - dist[lo - 1]) / seg);
        }

        // The whole dragon is bodied relative to the victim: it rides their feet and leans in a little while
        // squeezing, so it reads as clenching around them rather than orbiting them.
        Vector3 World(Vector3 rel)
        {
            // Only parts above the ground plane lean in, by at most 7% at full squeeze. The buried
            // tail stays put.
            float lean = rel.y > 0f ? 1f - 0.07f * squeeze : 1f;
            return feet + new Vector3(rel.x * lean, rel.y, rel.z * lean);
        }

        void BuildHead()
        {
            head = new GameObject("head").transform;
            head.SetParent(transform, false);
            float s = thick * 2.3f;
            var dark = HashiramaWood.Statue;
            var bark = YamatoWood.Bark;
            var pale = HashiramaWood.Pale;

            // Head: a smoothed bulb, a brow plate, a snout and its tip, so the whole thing reads as a
            // dragon's head rather than a marble.
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.05f, -0.05f) * s, new Vector3(0.62f, 0.5f, 0.7f) * s, Vector3.zero, bark);
            Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, 0.20f, 0.18f) * s, new Vector3(0.58f, 0.16f, 0.36f) * s, new Vector3(-8f, 0f, 0f), bark);
            Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, 0.04f, 0.5f) * s, new Vector3(0.42f, 0.2f, 0.62f) * s, new Vector3(4f, 0f, 0f), dark);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.07f, 0.8f) * s, new Vector3(0.36f, 0.20f, 0.18f) * s, Vector3.zero, dark);
            for (int side = -1; side <= 1; side += 2)
            {
                // Lacquer spots on the snout tip and eyes on the skull.
                Fx.Part(head, PrimitiveType.Sphere, new Vector3(side * 0.09f, 0.14f, 0.85f) * s, Vector3.one * 0.06f * s, Vector3.zero, HashiramaWood.Lacquer);
                Fx.Part(head, PrimitiveType.Sphere, new Vector3(side * 0.22f, 0.17f, 0.3f) * s, Vector3.one * 0.11f * s, Vector3.zero, HashiramaWood.Eye);

                // Upper teeth, then a swept-back crest and horn tipped with leaves.
                for (int k = 0; k < 3; k++)
                    Fx.Part(head, PrimitiveType.Cube, new Vector3(side * 0.16f, -0.1f, 0.42f + k * 0.13f) * s, new Vector3(0.05f, 0.1f, 0.05f) * s, Vector3.zero, pale);
                Vector3 crestRoot = new Vector3(side * 0.18f, 0.28f, -0.05f) * s, crestTop = new Vector3(side * 0.34f, 0.66f, -0.45f) * s;
                Fx.Bone(head, crestRoot, crestTop, 0.07f * s, bark);
                Fx.Bone(head, new Vector3(side * 0.3f, 0.55f, -0.34f) * s, new Vector3(side * 0.55f, 0.74f, -0.2f) * s, 0.05f * s, bark);
                Fx.Part(head, PrimitiveType.Sphere, crestTop, Vector3.one * 0.14f * s, Vector3.zero, YamatoWood.Leaves);
                // A dragon-whisker feeler on each cheek.
                Fx.Bone(head, new Vector3(side * 0.18f, 0f, 0.72f) * s, new Vector3(side * 0.55f, -0.18f, 0.55f) * s, 0.03f * s, bark);
            }

            // A leafy crown: a flattened lump plus two smaller ones at the back of the head.
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.32f, -0.4f) * s, new Vector3(0.4f, 0.28f, 0.4f) * s, Vector3.zero, YamatoWood.Leaves);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0.22f, 0.18f, -0.46f) * s, Vector3.one * 0.26f * s, Vector3.zero, YamatoWood.Leaves);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(-0.22f, 0.18f, -0.46f) * s, Vector3.one * 0.26f * s, Vector3.zero, YamatoWood.Leaves);

            // Lower jaw pivots at the throat so a pulse can snap it.
            jaw = new GameObject("jaw").transform;
            jaw.SetParent(head, false);
            jaw.localPosition = new Vector3(0f, -0.08f, 0.12f) * s;
            Fx.Part(jaw, PrimitiveType.Cube, new Vector3(0f, -0.06f, 0.32f) * s, new Vector3(0.36f, 0.12f, 0.58f) * s, Vector3.zero, dark);
            for (int side = -1; side <= 1; side += 2)
                for (int k = 0; k < 3; k++)
                    Fx.Part(jaw, PrimitiveType.Cube, new Vector3(side * 0.13f, 0.03f, 0.26f + k * 0.12f) * s, new Vector3(0.045f, 0.09f, 0.045f) * s, Vector3.zero, pale);
        }

        // Each pulse: the coil draws tighter, the jaw snaps, and a column of sap runs toward the caster.
        void OnPulse(Vector3 at, Transform caster)
        {
            squeeze = 1f;   // the whole dragon clenches, then eases back out over the next frames
            bite = 1f;      // and snaps its jaw shut
            // The squeeze and bite still apply even without the drain particles.
            if (drain == null) return;
            // With no caster the sap rises one unit above the pulse point instead.
            Vector3 core = caster != null ? caster.position + Vector3.up * 1.1f : at + Vector3.up;
            for (int i = 0; i < 12; i++)
            {
                Vector3 start = at + Random.insideUnitSphere * 0.4f;
                float life = Random.Range(0.45f, 0.75f);
                // Each particle's velocity is (core - start) / life, so it reaches the caster's
                // chest just as it expires.
                Fx.Emit(drain, start, (core - start) / life, Random.Range(0.07f, 0.15f), life, Random.value < 0.7f ? HashiramaWood.Glow : Fx.YamatoLeafGreen);
            }
            if (bits != null)
                for (int i = 0; i < 6; i++)
                    Fx.Emit(bits, at + Random.insideUnitSphere * 0.3f, Random.insideUnitSphere * 2f, Random.Range(0.05f, 0.12f), Random.Range(0.4f, 0.7f), Fx.YamatoChip);
        }

        void Retreat()
        {
            // Retreat runs once; later End calls, timeouts or deaths are ignored.
            if (retreatAt >= 0f) return;
            retreatAt = t;
            retreatFrom = headS;
            // The freeze is lifted as soon as retreat starts, not when the object is destroyed.
            Unfreeze();
            Fx.PlayQuiet(sound, burstAt, 0.5f);
            if (bits != null)
                for (int i = 0; i < 24; i++)
                    Fx.Emit(bits,
                        burstAt + Random.insideUnitSphere * 0.4f + Vector3.up * 0.1f,
                        Random.insideUnitSphere * 1.6f + Vector3.up * Random.Range(1.5f, 3.5f),
                        Random.Range(0.10f, 0.25f), Random.Range(0.5f, 1f),
                        Random.value < 0.6f ? Fx.YamatoDirt : Fx.YamatoChip);
        }

        void Unfreeze()
        {
            if (npc != null && freezeKey != 0) YamatoFreeze.Remove(npc, freezeKey);
            freezeKey = 0;
        }

        static float EaseOut(float x) { x = Mathf.Clamp01(x); return 1f - (1f - x) * (1f - x); }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Squeeze fades out over 0.4 s after a pulse, and bite over 0.25 s.
            squeeze = Mathf.Max(0f, squeeze - dt * 2.5f);
            bite = Mathf.Max(0f, bite - dt * 4f);

            if (retreatAt < 0f)
            {
                // hadTarget keeps a dragon that never found a target from retreating on its first
                // frame. It then only ends by End or the timeout.
                bool targetLost = hadTarget && (target == null || (npc != null && npc.IsKilled) || (pawn != null && pawn.IsDead));
                // The timeout is the backstop if End never arrives. hold is clamped to 0.5-60 s,
                // so this fires within 64.3 s.
                if (targetLost || t >= hold + EmergeTime + 3f) Retreat();
            }
            // Feet stop following the target once retreat starts, so the dragon sinks where it
            // stood.
            if (retreatAt < 0f && target != null) feet = target.position + offset;

            // The NPC freeze begins 0.26 s before emergence completes and lasts hold + 1 s. It is
            // removed early on retreat or destroy.
            if (!frozen && npc != null && retreatAt < 0f && t >= EmergeTime - 0.26f)
            {
                frozen = true;
                freezeKey = YamatoFreeze.Add(npc, hold + 1f);
            }

            // Chips and dirt are thrown up where it breaks the ground while it is still coming up.
            if (retreatAt < 0f && t < EmergeTime - 0.39f && bits != null)
                for (int i = 0; i < 2; i++)
                    Fx.Emit(bits, burstAt + Random.insideUnitSphere * 0.35f * thick * 3f + Vector3.up * 0.1f,
                        Random.insideUnitSphere * 1.5f + Vector3.up * Random.Range(1.5f, 4f),
                        Random.Range(0.1f, 0.25f), Random.Range(0.5f, 1f), Random.value < 0.6f ? Fx.YamatoDirt : Fx.YamatoChip);

            Place();
            YamatoView.Cull(parts, feet + Vector3.up * coilHeight * 0.5f, coilRadius + coilHeight + 1.5f, ref partsHidden);
            // The object is destroyed when the retreat easing reaches s = 0, which leaves the
            // whole body underground.
            if (retreatAt >= 0f && t - retreatAt >= RetreatTime) Destroy(gameObject);
        }

        // Positions the whole coil from the current emergence/retreat state.
        void Place()
        {
            // Emergence: the head travels along the spiral from below ground to its crown, so the body arrives
            // as a wave pouring up out of the ground rather than a formed object rising. Retreat: it pulls
            // back down into the ground the same way.
            float s;
            if (retreatAt >= 0f)
            {
                float u = Mathf.Clamp01((t - retreatAt) / RetreatTime);
                // Retreat eases in from wherever the head was, even mid-emergence. At u = 0.5, s =
                // 0.75 * retreatFrom.
                s = retreatFrom * (1f - u * u);
            }
            else
            {
                // Emergence eases out. At t = 0.65 s, half of EmergeTime, the head is already 75%
                // of the way along.
                s = total * EaseOut(t / EmergeTime);
            }
            headS = s;

            // Segment i spans arc lengths s - i*seg down to s - (i+1)*seg. Early on most of these
            // are negative, so those segments stay underground.
            float seg = total / Segments;
            for (int i = 0; i < Segments; i++)
            {
                Vector3 a = World(At(s - i * seg));
                Vector3 b = World(At(s - (i + 1) * seg));
                // Radius tapers from thick at the head to 42% at the tail. With thick 0.4 the last
                // log is 0.168.
                float r = thick * Mathf.Lerp(1f, 0.42f, i / (float)(Segments - 1));
                Fx.PlaceBone(logs[i], a, b, r);
                knots[i].position = b;
                knots[i].localScale = Vector3.one * r * 1.02f;
            }
            for (int k = 0; k < ridges.Count; k++)
            {
                int i = ridgeSeg[k];
                Vector3 a = World(At(s - i * seg));
                Vector3 b = World(At(s - (i + 1) * seg));
                Vector3 mid = (a + b) * 0.5f;
                Vector3 axis = a - b;
                // A zero-length log has no axis, so up is used.
                Vector3 normal = axis.sqrMagnitude > 1e-6f ? axis.normalized : Vector3.up;
                // The ridge points away from the victim and upward, then is projected
                // perpendicular to the log so it stands off its surface.
                Vector3 outward = DomainHelpers.Flat(mid - feet) * 0.6f + Vector3.up;
                outward = Vector3.ProjectOnPlane(outward, normal);
                outward = outward.sqrMagnitude > 1e-6f ? outward.normalized : Vector3.up;
                float r = thick * Mathf.Lerp(1f, 0.42f, i / (float)(Segments - 1));
                Vector3 spineTop = mid + outward * r * 1.15f - normal * r * 0.5f;
                Fx.PlaceBone(ridges[k], mid + outward * r * 0.3f, spineTop, r * 0.22f);
                Transform tuft = tufts[k];
                if (tuft != null)
                {
                    tuft.position = spineTop;
                    tuft.localScale = Vector3.one * r * 0.55f;
                }
            }

            // Place can run before BuildHead in Init, so the head is skipped until it exists.
            if (head == null) return;
            Vector3 here = World(At(s));
            Vector3 behind = World(At(s - 0.35f));
            Vector3 forward = (here - behind).sqrMagnitude > 1e-6f ? (here - behind).normalized : restForward;
            if (retreatAt < 0f)
            {
                // Settles from the emergence arc onto the watching pose rather than snapping to it.
                float settle = Fx.Smooth((t - (EmergeTime - 0.195f)) / 0.4f);
                if (settle > 0f) forward = Vector3.Slerp(forward, restForward, settle).normalized;
                here += Vector3.up * Mathf.Sin(t * 2.1f) * 0.05f * settle;
            }
            head.position = here;
            // LookRotation degenerates when forward is parallel to the up hint. Near vertical the
            // hint switches to world forward.
            head.rotation = Quaternion.LookRotation(forward, Mathf.Abs(Vector3.Dot(forward, Vector3.up)) > 0.97f ? Vector3.forward : Vector3.up);

            // The jaw gapes fully while emerging, sways between 0.1 and 0.6 while holding, and
            // sits nearly shut during retreat.
            float open = (retreatAt >= 0f ? 0.2f : t < EmergeTime ? 1f : 0.35f + 0.25f * Mathf.Sin(t * 3f));
            // A fresh bite subtracts 0.9, which closes the idle jaw (0.1 to 0.6 open) fully. The
            // shrinking bite then lets it reopen.
            open = Mathf.Max(0f, open - bite * RetreatTime);
            if (jaw != null)
                jaw.localRotation = Quaternion.Euler(Mathf.Lerp(4f, 38f, Mathf.Clamp01(open)), 0f, 0f);
        }

        void OnDestroy()
        {
            HashiramaDragonFx existing;
            // The entry is removed only if it still points here, since a newer dragon may already
            // own this id.
            if (Active.TryGetValue(id, out existing) && existing == this) Active.Remove(id);
            Unfreeze();
        }
    }
}
