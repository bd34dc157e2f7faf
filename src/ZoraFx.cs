/*
 * Builds three client-side ash effects as standalone GameObjects, each driven by its own Update:
 * shackle rings pinned to an NPC's transform, a smoky cloud that hides the local player while they
 * stand inside it, and a creature or dust disguise that follows a pawn. Each effect subscribes its
 * Kill to RoundEvents.Started and Ended during setup and unsubscribes in OnDestroy, so a round
 * change tears down any effect still alive. Materials made with Fx.Solid belong to the effect that
 * made them and are destroyed with it. The disguise keeps at most one live instance per pawn in a
 * static map, and a new Begin replaces the old one.
 */
using System.Collections.Generic;
using YAPYAP;
using UnityEngine;
using Mirror;

namespace JujutsuWand
{
    /// <summary>Rings of ash shackled around a monster. When time runs out or the
    /// monster is gone, they crumble into ash.</summary>
    class ZoraShackleFx : MonoBehaviour
    {
        /// <summary>
        /// The NPC transform the rings follow; set to null once the shackle breaks, so the ash
        /// burst in Update runs only once.
        /// </summary>
        Transform target;
        /// <summary>
        /// Break time while the shackle holds; after the break it is reused as a one-second
        /// deadline before the object removes itself.
        /// </summary>
        float until;
        /// <summary>
        /// Seconds since Attach; drives the rings growing in.
        /// </summary>
        float t;
        readonly List<Transform> rings = new List<Transform>();
        /// <summary>
        /// One material shared by all thirty ash pieces, destroyed in OnDestroy.
        /// </summary>
        Material mat;
        ParticleSystem crumbs;

        /// <summary>`seconds` is how long it holds; after that it breaks into ash.</summary>
        public static void Attach(uint npcId, float seconds)
        {
            // Returns without creating anything if the id resolves to no transform or the line
            // material is missing.
            var target = HermioneShared.TransformById(npcId);
            if (target == null || Fx.LineMaterial == null) return;
            var f = new GameObject("MOD_ZoraShackle").AddComponent<ZoraShackleFx>();
            f.target = target;
            // Duration is clamped to 0.5–30 s, so 60 becomes 30 and 0 becomes 0.5.
            f.until = Time.time + Mathf.Clamp(seconds, 0.5f, 30f);
            f.mat = Fx.Solid(Fx.ZoraAsh, 0.02f, false);
            // Three stacked rings of ash pieces around the target, each a little
            // narrower than the one below.
            for (int r = 0; r < 3; r++)
            {
                var ring = new GameObject("ring").transform;
                ring.SetParent(f.transform, false);
                for (int i = 0; i < 10; i++)
                {
                    // Ten pieces 36 degrees apart. Each piece yaws by its own angle plus up to 15
                    // degrees of tilt. The ring radii are 0.55, 0.47 and 0.39.
                    float a = i / 10f * 360f;
                    Fx.Part(ring, PrimitiveType.Cube,
                        Quaternion.Euler(0f, a, 0f) * Vector3.forward * (0.55f - r * 0.08f),
                        new Vector3(0.3f, 0.18f, 0.12f) * Random.Range(0.8f, 1.2f),
                        new Vector3(Random.Range(-15f, 15f), a, Random.Range(-15f, 15f)), f.mat);
                }
                // The rings sit at heights of 0.1, 0.32 and 0.54 above the root.
                ring.localPosition = Vector3.up * (0.1f + r * 0.22f);
                f.rings.Add(ring);
            }
            f.crumbs = Fx.NewParticles(f.transform, "crumbs", 80, 1.2f);
            // These handlers are removed in OnDestroy, so a destroyed shackle is never called
            // again.
            RoundEvents.Started += f.Kill;
            RoundEvents.Ended += f.Kill;
        }

        void Kill()
        {
            // Unity's overloaded equality reports a destroyed component as null, so a late event
            // skips a second Destroy.
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            bool gone = target == null || Time.time > until;
            if (gone)
            {
                // First broken frame: rings still exist, so emit 25 crumbs, destroy the rings and
                // start the one-second wait. Later frames find no rings and destroy the object
                // once that wait ends.
                if (crumbs != null && rings.Count > 0)
                {
                    for (int i = 0; i < 25; i++)
                        Fx.Emit(crumbs,
                            transform.position + Vector3.up * Random.Range(0.1f, 0.6f) + Random.insideUnitSphere * 0.4f,
                            Random.insideUnitSphere * 2f, Random.Range(0.05f, 0.12f), 0.8f, Fx.ZoraAsh);
                    foreach (var r in rings) Destroy(r.gameObject);
                    rings.Clear();
                    until = Time.time + 1f;
                    // Clearing the target keeps gone true on later frames, because until has just
                    // been moved into the future.
                    target = null;
                }
                else if (Time.time > until) Destroy(gameObject);
                return;
            }
            transform.position = target.position;
            // k runs from 0 to 1 over the first 0.3 s. Ring r is scaled by k·1.5 − r·0.25, so ring
            // 0 is full at k≈0.67, ring 1 at k≈0.83, and ring 2 starts at k≈0.33 and is full at
            // k=1.
            float k = Mathf.Clamp01(t / 0.3f);
            for (int r = 0; r < rings.Count; r++)
                rings[r].localScale = Vector3.one * Mathf.Clamp01(k * 1.5f - r * 0.25f);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (mat != null) Destroy(mat);
        }
    }

    /// <summary>Ash Cloud: a lingering grey cloud that hides the local player
    /// while they stand inside it, for as long as the cloud lasts.</summary>
    class ZoraAshCloudFx : MonoBehaviour
    {
        Vector3 at;
        float radius;
        float seconds;
        float t;
        ParticleSystem smoke;
        ParticleSystem flakes;
        float nextCheck;

        /// <summary>
        /// Must be called right after AddComponent. Until it runs, seconds is 0, and Update would
        /// remove the cloud after two seconds.
        /// </summary>
        public void Init(Vector3 at, float radius, float seconds)
        {
            this.at = at;
            this.radius = radius;
            this.seconds = seconds;
            // Particles are made only when the line material exists. Without it smoke stays null
            // and no visuals are emitted, but the hiding check still runs.
            if (Fx.LineMaterial != null)
            {
                smoke = Fx.NewParticles(transform, "smoke", 400, -0.02f);
                flakes = Fx.NewParticles(transform, "flakes", 300, 0.15f);
                // An opening burst of 60 puffs pushed outward from the centre.
                for (int i = 0; i < 60; i++) Puff(true);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        void Puff(bool burst)
        {
            // A random horizontal direction times a distance of up to 90% of the radius, lifted
            // 0.2–2.4 m.
            var p = at + new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)).normalized *
                Random.Range(0f, radius * 0.9f) + Vector3.up * Random.Range(0.2f, 2.4f);
            // Burst puffs fly away from the centre at 1–3 m/s. Steady puffs only drift slowly.
            var v = burst ? (p - at).normalized * Random.Range(1f, 3f) : Random.insideUnitSphere * 0.3f;
            Fx.Emit(smoke, p, v, Random.Range(1.2f, 2.4f), Random.Range(2f, 3.5f),
                new Color(Fx.ZoraAsh.r, Fx.ZoraAsh.g, Fx.ZoraAsh.b, Random.Range(0.35f, 0.6f)));
        }

        void Update()
        {
            t += Time.deltaTime;
            // The object lingers two seconds past the cloud's end before it is destroyed.
            if (t > seconds + 2f) { Destroy(gameObject); return; }
            // Smoke and ash flakes keep drifting while the cloud lasts.
            if (smoke != null && t < seconds)
            {
                // On about 90% of frames one puff is emitted, and on about 70% one flake.
                if (Random.value < 0.9f) Puff(false);
                if (Random.value < 0.7f)
                {
                    var p = at + Random.insideUnitSphere * radius;
                    // The flake's height is replaced outright by 0.5–3 m above the centre,
                    // whatever the sphere sample gave.
                    p.y = at.y + Random.Range(0.5f, 3f);
                    Fx.Emit(flakes, p,
                        Random.insideUnitSphere * 0.2f, Random.Range(0.02f, 0.05f), 2f,
                        Random.value < 0.5f ? Fx.ZoraAshDark : Fx.ZoraAsh);
                }
            }
            // Hide the local player while inside, four times a second; a short
            // client-side veil, so it lapses once they leave the cloud.
            if (t < seconds && Time.time >= nextCheck)
            {
                // The check runs every 0.25 s. Each pass renews the hide with 0.6, longer than the
                // gap between passes, so the renewals overlap while the player stays inside.
                nextCheck = Time.time + 0.25f;
                foreach (var o in ShadowHelpers.Players())
                {
                    if (o == null || !o.isLocalPlayer || o.IsDead) continue;
                    // Together with the next test this is a cylinder: within 3 m vertically and
                    // within the radius horizontally.
                    if (Mathf.Abs(o.transform.position.y - at.y) >= 3f) continue;
                    if (MayuriKit.Flat(o.transform.position - at).magnitude > radius) continue;
                    LocalHide.Add(o, "ZoraAshCloud", 0.6f);
                }
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>The Ash Burial disguise: a borrowed game creature's rig (goblin,
    /// goatman, fetch, bombman…) follows the pawn, walking and idling as it moves,
    /// while the local player is held in third person. If none can be built it's
    /// a dust figure instead.</summary>
    class ZoraDisguiseFx : MonoBehaviour
    {
        YAPYAP.Pawn pawn;
        float until;
        Transform body;
        GameCreatureRig rig;
        AnimationClip walk, idle;
        bool walking;
        Vector3 last;
        ParticleSystem ash;
        readonly List<Material> owned = new List<Material>();
        /// <summary>
        /// One disguise per pawn. An entry is removed only by the instance it points to, in
        /// OnDestroy.
        /// </summary>
        static readonly Dictionary<YAPYAP.Pawn, ZoraDisguiseFx> Active = new Dictionary<YAPYAP.Pawn, ZoraDisguiseFx>();
        /// <summary>
        /// Tried in order; the first kind that both resolves and spawns a rig is used.
        /// </summary>
        static readonly string[] Kinds = { "goblin", "goatman", "fetch", "bombman", "guard", "usenemy" };

        public static void Begin(YAPYAP.Pawn pawn, float seconds)
        {
            // Unity's Destroy is deferred, so the old instance's OnDestroy runs after Active[pawn]
            // already names the new one. It therefore neither removes that entry nor releases the
            // new third-person hold.
            End(pawn);
            var f = new GameObject("MOD_ZoraDisguise").AddComponent<ZoraDisguiseFx>();
            f.pawn = pawn;
            // The extra half second lets the disguise outlast the third-person hold, which gets
            // the plain seconds.
            f.until = Time.time + seconds + 0.5f;
            f.Build();
            Active[pawn] = f;
            if (pawn.isLocalPlayer) ThirdPersonHold.Hold(pawn, "ZoraDisguise", seconds);
        }

        public static void End(YAPYAP.Pawn pawn)
        {
            // Does nothing without a live entry; the map entry itself is cleared in OnDestroy.
            if (pawn != null && Active.TryGetValue(pawn, out var f) && f != null)
                Destroy(f.gameObject);
        }

        void Build()
        {
            // Reads pawn, so Begin sets it before calling Build.
            transform.position = pawn.transform.position;
            last = transform.position;
            // A borrowed creature rig under a body that follows the pawn.
            body = new GameObject("body").transform;
            body.SetParent(transform, false);
            // An exception from any kind ends the loop, and the catch resets rig so the dust
            // figure is built instead.
            try
            {
                foreach (var kind in Kinds)
                {
                    var k = GameCreatures.Get(kind);
                    if (k == null) continue;
                    rig = k.Spawn(body, 1.9f, true);
                    if (rig == null) continue;
                    walk = k.Find(GameCreatures.Walk, GameCreatures.NotMove);
                    idle = k.Resting();
                    // Starts on idle with no crossfade, which matches walking starting false.
                    if (idle != null) rig.Play(idle, 0f, 1f, true);
                    break;
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Disguise: couldn't borrow a monster's look (" + e.Message + ").");
                rig = null;
            }
            if (rig == null) BuildAshFigure();
            // Dust swirling up around the disguise.
            if (Fx.LineMaterial != null)
            {
                ash = Fx.NewParticles(transform, "ash", 120, -0.2f);
                // A single opening swirl of 40 ash particles.
                Swirl(40);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>No creature rig to borrow: a grey, pale dust shape.</summary>
        void BuildAshFigure()
        {
            var dark = Fx.Solid(Fx.ZoraAshDark, 0.02f, false);
            var ash = Fx.Solid(Fx.ZoraAsh, 0.02f, false);
            var pale = Fx.Solid(Fx.ZoraEmberHot, 3f, false);
            // Tracked in owned so OnDestroy frees all three materials.
            owned.Add(dark); owned.Add(ash); owned.Add(pale);
            // A bulk, a head with two pale eyes, arms and legs.
            Fx.Part(body, PrimitiveType.Capsule, new Vector3(0f, 0.95f, 0f), new Vector3(0.7f, 0.6f, 0.55f),
                new Vector3(25f, 0f, 0f), dark);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 1.45f, 0.3f), new Vector3(0.45f, 0.4f, 0.45f),
                Vector3.zero, ash);
            // s takes −1 then 1, mirroring the eyes, arms and legs.
            for (int s = -1; s <= 1; s += 2)
            {
                Fx.Part(body, PrimitiveType.Sphere, new Vector3(s * 0.1f, 1.5f, 0.5f), Vector3.one * 0.07f,
                    Vector3.zero, pale);
                Fx.Part(body, PrimitiveType.Capsule, new Vector3(s * 0.42f, 0.8f, 0.2f), new Vector3(0.18f, 0.5f, 0.18f),
                    new Vector3(30f, 0f, s * 10f), dark);
                Fx.Part(body, PrimitiveType.Capsule, new Vector3(s * 0.18f, 0.3f, 0f), new Vector3(0.22f, 0.35f, 0.22f),
                    Vector3.zero, dark);
            }
        }

        /// <summary>Ash spiraling up around the disguise.</summary>
        void Swirl(int n)
        {
            if (ash == null) return;
            for (int i = 0; i < n; i++)
            {
                // Spawns on a 0.6 m circle at a height of 0–2 m. The velocity (−sin, 0.5, cos) is
                // tangent to that circle with an upward part, so the ash spins as it rises, scaled
                // to 2.5.
                var a = Random.value * Mathf.PI * 2f;
                var p = transform.position + new Vector3(Mathf.Cos(a) * 0.6f, Random.Range(0f, 2f), Mathf.Sin(a) * 0.6f);
                Fx.Emit(ash, p, new Vector3(-Mathf.Sin(a), 0.5f, Mathf.Cos(a)) * 2.5f, Random.Range(0.15f, 0.35f),
                    0.7f, Random.value < 0.5f ? Fx.ZoraAsh : Fx.ZoraAshDark);
            }
        }

        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            // Ends when the pawn is gone or dead, or when until (seconds + 0.5) has passed.
            if (pawn == null || pawn.IsDead || Time.time > until) { Destroy(gameObject); return; }
            var p = pawn.transform.position;
            // Follow the pawn.
            var d = p - last;
            d.y = 0f;
            // Horizontal speed from this frame's displacement; the Max guards against a zero delta
            // time. For example, 0.05 m in 0.016 s gives about 3.1 m/s, which counts as walking.
            float spd = d.magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
            last = p;
            transform.position = p;
            // Face the way it's going, or the pawn's facing when standing still.
            Vector3 face = spd > 0.3f ? d : DomainHelpers.Flat(pawn.transform.forward);
            if (face.sqrMagnitude > 0.0001f)
                body.rotation = Quaternion.Slerp(body.rotation, Quaternion.LookRotation(face.normalized),
                    Time.deltaTime * 10f);
            // The walk threshold of 0.4 is above the facing threshold of 0.3, so between those
            // speeds the body turns to its motion but stays idle.
            bool w = spd > 0.4f;
            // A real creature rig: play its walk and idle animations; the ash
            // figure only bobs.
            if (rig != null)
            {
                // The clip changes only when the state flips, with a 0.2 crossfade. A null clip
                // leaves the previous animation playing.
                if (w != walking)
                {
                    walking = w;
                    var clip = w ? walk : idle;
                    if (clip != null) rig.Play(clip, 0.2f, 1f, true);
                }
            }
            else
            {
                // The ash figure bobs while walking.
                body.localPosition = Vector3.up * (w ? Mathf.Abs(Mathf.Sin(Time.time * 8f)) * 0.06f : 0f);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (pawn != null)
            {
                // True only if the map still names this instance, so a replaced disguise leaves
                // its successor's entry and hold alone.
                bool current = Active.TryGetValue(pawn, out var f) && f == this;
                if (current) Active.Remove(pawn);
                if (current && pawn.isLocalPlayer) ThirdPersonHold.Release(pawn, "ZoraDisguise");
                // A puff where the disguise ends.
                if (Fx.LineMaterial != null)
                    Fx.GamePoof(pawn.transform.position + Vector3.up, 0.8f);
            }
            // Frees the dust figure's materials; owned is empty when a rig was borrowed.
            foreach (var m in owned) if (m != null) Destroy(m);
        }
    }
}
