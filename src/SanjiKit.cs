/*
 * Supplies the Sanji wand spells with a shared spell base, static helpers and self-destroying
 * scene components. SanjiKitSpell runs Cast only on the server after activation and lets a
 * subclass replace the visuals of the effect RPC. Send pushes an integer code and a Quaternion
 * through that same RPC. SanjiKit registers spells on a template with cloned SpellData and offers
 * aiming, area damage, healing and line-drawing helpers. The components below end when a round
 * starts or ends, and the guard and burn classes keep one live instance per key in a static table,
 * so repeat calls renew rather than stack.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>An instantly cast Spell whose work runs on the server.</summary>
    public abstract class SanjiKitSpell : Spell
    {
        protected abstract string Label { get; }

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Falls back to the store that SanjiKit.Add fills for this spell type, so base.Awake
            // runs with spellData set.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients, and activations with no caster pawn, stop after the base call; an exception
            // from Cast is logged with Label instead of propagating.
            if (!NetworkServer.active || casterPawn == null) return;
            try { Cast(); }
            catch (System.Exception e) { Plugin.Log.LogError(Label + " failed: " + e); }
        }
        protected abstract void Cast();

        /// <summary>Override returning true to replace the visuals of the given effect type.</summary>
        protected virtual bool Show(int code, Vector3 position, Quaternion data) { return false; }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // When Show returns true the stock effect is skipped; a Show that throws also skips it
            // after a warning.
            try { if (Show((int)effectType, position, rotation)) return; }
            catch (System.Exception e) { Plugin.Log.LogWarning(Label + " visuals failed: " + e.Message); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        internal void Send(int code, Vector3 position, Quaternion data)
        {
            // The code is cast to SpellEffectType, so a value outside the enum still travels and
            // reaches Show as the same int; data rides in the rotation slot.
            try { RpcPlayEffect((SpellEffectType)code, position, data); }
            catch (System.Exception e) { Plugin.Log.LogWarning(Label + ": a message couldn't be sent (" + e.Message + ")."); }
        }

        protected void Refund(string why) { BellatrixShared.Refund(this, Label, why); }

        protected Vector3 Tip(Vector3 fallback)
        {
            Vector3 tip;
            // Uses the wand tip when PokeAim finds one, otherwise the caller's fallback.
            return PokeAim.WandTip(this, out tip) ? tip : fallback;
        }

        protected Pawn CasterNamed(float id)
        {
            return Who.Named(id, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
        }

        /// <summary>
        /// Both sounds fall back to a default EventReference when spellData is missing.
        /// </summary>
        protected FMODUnity.EventReference Impact { get { return spellData != null ? spellData.impactEvent : default; } }
        protected FMODUnity.EventReference CastSound { get { return spellData != null ? spellData.castEvent : default; } }
    }

    internal static class SanjiKit
    {
        public static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, string name, string key, int charges, float recharge, bool secret, params string[] baseSpells) where T : Spell
        {
            T s = tpl.AddComponent<T>();
            // Clones the catalog data for baseSpells, or fallback when that is null, with at least
            // one charge and non-negative recharge (charges 0 becomes 1, recharge -2 becomes 0),
            // then strips its visuals.
            SpellData d = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(baseSpells) ?? fallback, name, key, Mathf.Max(1, charges), Mathf.Max(0f, recharge), 1f));
            s.spellData = d;
            s.isSecret = secret;
            // Recorded per type so that instances made later can find it in Awake.
            SpellDataStore.Set(typeof(T), d);
            return s;
        }

        public static GameObject PickBase(Catalog catalog, params string[] names)
        {
            // Names are tried in order, and the first prefab whose puppet wand prop holds a
            // VoiceSpell wins; otherwise the wand carrying a PushSpell is used.
            foreach (string n in names)
            {
                GameObject o = catalog.PrefabNamed(n);
                if (o == null) continue;
                NetworkPuppetWandProp pr = o.GetComponent<NetworkPuppetWandProp>();
                if (pr != null && pr.Spell is VoiceSpell) return o;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        /// <summary>Finds a synced object by its net id on the server, or on a client.</summary>
        public static T ById<T>(uint netId) where T : Component
        {
            // Net id 0 means none.
            if (netId == 0) return null;
            NetworkIdentity id;
            // The client table is searched first; the server table is only consulted when a server
            // is active.
            if (NetworkClient.spawned.TryGetValue(netId, out id) && id != null) return id.GetComponent<T>();
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out id) && id != null) return id.GetComponent<T>();
            return null;
        }

        /// <summary>
        /// Rounds an id carried as a float and clamps negatives to 0: 41.6 gives 42, and -3 gives
        /// 0, which ById treats as none.
        /// </summary>
        public static uint Id(float f) { return (uint)Mathf.Max(0, Mathf.RoundToInt(f)); }

        // Living players, not AI followers, within a radius of a point.
        public static List<Pawn> PlayersNear(Vector3 center, float radius)
        {
            List<Pawn> r = new List<Pawn>();
            foreach (Pawn pl in ShadowHelpers.Players())
            {
                // Skips dead pawns, pawns without a hurtbox and any pawn carrying a PawnAIFollower
                // component.
                if (pl == null || pl.IsDead || pl.Hurtbox == null || pl.GetComponent<PawnAIFollower>() != null) continue;
                // Compares squared distances, inclusive at the radius.
                if ((pl.transform.position - center).sqrMagnitude <= radius * radius) r.Add(pl);
            }
            return r;
        }

        public static void Heal(Pawn p, int amount)
        {
            if (!NetworkServer.active || p == null || p.IsDead || p.Hurtbox == null || amount <= 0) return;
            PawnHurtbox hb = p.Hurtbox;
            // Healing is capped at missing health: at 90 of 100, an amount of 25 heals 10, and a
            // pawn at full health gets no heal call.
            if (hb.Health < hb.MaxHealth) hb.SvApplyHeal(Mathf.Min(amount, hb.MaxHealth - hb.Health));
        }

        /// <summary>
        /// A near-zero horizontal part returns Vector3.forward, so the result is always a unit
        /// vector on the ground plane.
        /// </summary>
        public static Vector3 Flat(Vector3 v) { v.y = 0f; return v.sqrMagnitude > 1e-6f ? v.normalized : Vector3.forward; }

        /// <summary>Where the pawn's cursor points, flattened to the ground.</summary>
        public static Vector3 FlatAim(Pawn pawn)
        {
            Vector3 o, a;
            PokeAim.Get(pawn, out o, out a);
            Vector3 fwd = a;
            fwd.y = 0f;
            // Aim pointing nearly straight up or down has almost no horizontal part, so the pawn's
            // facing is used instead.
            if (fwd.sqrMagnitude < 1e-3f) fwd = pawn.transform.forward;
            return Flat(fwd);
        }

        /// <summary>A tangent basis around an axis.</summary>
        public static void Axes(Vector3 n, out Vector3 a, out Vector3 b)
        {
            n = n.sqrMagnitude > 1e-6f ? n.normalized : Vector3.up;
            // The helper axis switches to forward when n is near vertical, because crossing n with
            // a nearly parallel up would give a near-zero vector; n, a and b end up mutually
            // perpendicular.
            a = Vector3.Cross(n, Mathf.Abs(n.y) > 0.9f ? Vector3.forward : Vector3.up).normalized;
            b = Vector3.Cross(n, a).normalized;
        }

        /// <summary>How far along a shot the effect may go before something is in the way.</summary>
        public static Vector3 ReachAlong(Vector3 from, Vector3 dir, float distance, Transform root)
        {
            // Probes from 0.9 above the start with a 0.35 radius, then backs off 0.5: a free
            // distance of 4 gives a point 3.5 along dir, and anything under 0.5 returns the start
            // itself.
            float d = Combat.FreeDistance(from + Vector3.up * 0.9f, dir, distance, 0.35f, root);
            return from + dir * Mathf.Max(0f, d - 0.5f);
        }

        public static List<NpcBehaviour> InCone(Vector3 origin, Vector3 dir, float range, float halfAngle, Transform casterRoot)
        {
            List<NpcBehaviour> found = new List<NpcBehaviour>();
            Vector3 d = Flat(dir);
            // The half-angle is clamped to 1..180 degrees; 45 gives a cosine near 0.707, and 180
            // gives -1, which accepts every direction.
            float cos = Mathf.Cos(Mathf.Clamp(halfAngle, 1f, 180f) * Mathf.Deg2Rad);
            foreach (NpcBehaviour enemy in Combat.FindEnemies(origin, range))
            {
                Vector3 to = enemy.CenterPosition - origin;
                to.y = 0f;
                // Enemies within 0.5 horizontally of the origin skip the angle test, because their
                // direction is too short to be meaningful.
                if (to.sqrMagnitude > 0.25f && Vector3.Dot(to.normalized, d) < cos) continue;
                if (Combat.BlockedByWall(origin, enemy.CenterPosition, casterRoot, enemy.transform)) continue;
                found.Add(enemy);
            }
            return found;
        }

        /// <summary>Strikes and sweeps along a segment, once per target.</summary>
        public static int Sweep(NetworkIdentity caster, Vector3 a, Vector3 b, float radius, Vector3 dir,
            int npcDamage, int playerDamage, int propDamage, float force, HashSet<Object> already = null)
        {
            int hits = 0;
            foreach (Combat.Victim v in Combat.GatherCapsule(caster, a, b, radius, Combat.BreakValuables))
            {
                // A shared already set lets several sweeps or bursts strike each victim once; Add
                // returns false for keys already seen.
                if (already != null && !already.Add(v.Key)) continue;
                if (Combat.BlockedByWall(a, v.Point, caster != null ? caster.transform : null, v.Root)) continue;
                // Only strikes that Combat.Strike reports as landed are counted.
                if (Combat.Strike(v, caster, dir, npcDamage, playerDamage, propDamage, force)) hits++;
            }
            return hits;
        }

        public static int Burst(NetworkIdentity caster, Vector3 center, float radius, int npcDamage, int playerDamage, int propDamage, float force, float lift = 0f, HashSet<Object> already = null)
        {
            int hits = 0;
            foreach (Combat.Victim v in Combat.GatherSphere(caster, center, radius, Combat.BreakValuables))
            {
                if (already != null && !already.Add(v.Key)) continue;
                if (Combat.BlockedByWall(center, v.Point, caster != null ? caster.transform : null, v.Root)) continue;
                Vector3 o = v.Point - center;
                o.y = 0f;
                // A victim almost exactly above or below the center gets a random direction, which
                // Flat then flattens.
                if (o.sqrMagnitude < 0.01f) o = Random.insideUnitSphere;
                // lift tilts the push upward: with lift 1 on a horizontal unit direction, the push
                // is at 45 degrees.
                if (Combat.Strike(v, caster, (Flat(o) + Vector3.up * lift).normalized, npcDamage, playerDamage, propDamage, force)) hits++;
            }
            return hits;
        }

        /// <summary>A point on the floor near 'p' the navmesh knows about, if there is one.</summary>
        public static bool FloorNear(Vector3 p, float reach, out Vector3 result)
        {
            UnityEngine.AI.NavMeshHit h;
            // The search reach is at least 0.5, and the -1 area mask accepts every navmesh area;
            // on a miss, result is p itself.
            if (UnityEngine.AI.NavMesh.SamplePosition(p, out h, Mathf.Max(0.5f, reach), -1)) { result = h.position; return true; }
            result = p;
            return false;
        }

        // --- outlines and visuals ---------------------------------------

        public static void Circle(LineRenderer lr, Vector3 center, float radius, Vector3 a, Vector3 b, float turn = 0f, float wobble = 0f, int lobes = 0)
        {
            if (lr == null) return;
            int count = lr.positionCount;
            for (int i = 0; i < count; i++)
            {
                // Points cover the full turn without repeating the start, so closing the ring
                // relies on lr.loop.
                float ang = (i / (float)count) * Mathf.PI * 2f + turn;
                // With lobes, the radius swings by a wobble fraction: radius 2, wobble 0.1 and 3
                // lobes give three bumps between 1.8 and 2.2.
                float rr = radius * (1f + (lobes > 0 ? wobble * Mathf.Sin(ang * lobes) : 0f));
                lr.SetPosition(i, center + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * rr);
            }
        }

        public static void Arc(LineRenderer lr, Vector3 center, float radius, Vector3 a, Vector3 b, float a0, float a1)
        {
            if (lr == null) return;
            int count = lr.positionCount;
            for (int i = 0; i < count; i++)
            {
                // Dividing by count - 1 puts the first point at a0 and the last at a1, in radians.
                float ang = Mathf.Lerp(a0, a1, i / (float)Mathf.Max(1, count - 1));
                lr.SetPosition(i, center + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * radius);
            }
        }

        public static void Straight(LineRenderer lr, Vector3 from, Vector3 to)
        {
            if (lr == null) return;
            int n = lr.positionCount;
            for (int i = 0; i < n; i++) lr.SetPosition(i, Vector3.Lerp(from, to, i / (float)Mathf.Max(1, n - 1)));
        }

        public static LineRenderer Line(Transform parent, string name, int points, bool loop, bool soft = true)
        {
            LineRenderer lr = Fx.NewLine(parent, name);
            if (soft) lr.sharedMaterial = Fx.SoftLine;
            // At least two points, so Straight and Arc always have two ends.
            lr.positionCount = Mathf.Max(2, points);
            lr.loop = loop;
            return lr;
        }

        public static GameObject Shape(Transform parent, PrimitiveType type, Vector3 localPos, Vector3 scale, Color c, List<Material> owned)
        {
            GameObject gO = GameObject.CreatePrimitive(type);
            Collider col = gO.GetComponent<Collider>();
            // The collider is removed so the visual does not block or collide with anything.
            if (col != null) Object.Destroy(col);
            gO.transform.SetParent(parent, false);
            gO.transform.localPosition = localPos;
            gO.transform.localScale = scale;
            Renderer r = gO.GetComponent<Renderer>();
            Material m = Fx.Tinted(c);
            // Adding the material to owned hands its destruction to the owner; SanjiKitFx passes
            // its mats list.
            if (m != null) { r.sharedMaterial = m; if (owned != null) owned.Add(m); }
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return gO;
        }

        public static void Tint(Material m, Color c, float alpha)
        {
            if (m == null) return;
            // alpha multiplies the colour's own alpha after clamping to 0..1.
            c.a *= Mathf.Clamp01(alpha);
            Fx.SetColor(m, c);
        }

        public static bool JumpPressedThisFrame(InputAction jump)
        {
            // Uses the action's press while it is enabled; only when the action is null, disabled
            // or throws does it fall back to the keyboard's space key.
            try { if (jump != null && jump.enabled) return jump.WasPressedThisFrame(); } catch (System.Exception) { }
            Keyboard kb = Keyboard.current;
            return kb != null && kb.spaceKey.wasPressedThisFrame;
        }
    }

    // ---------------------------------------------------------------------
    //  Scene-owned visuals and one-off server work.
    // ---------------------------------------------------------------------

    /// <summary>Visuals tied to the round and cleaned up with it.</summary>
    internal abstract class SanjiKitFx : MonoBehaviour
    {
        protected float life = 1f;
        protected float t;
        protected readonly List<Material> mats = new List<Material>();
        private bool hooked;

        /// <summary>
        /// Returning false ends the effect before its lifetime is up.
        /// </summary>
        protected abstract bool Tick(float k, float dt);

        protected void Hook(float life)
        {
            // Calling Hook again resets the lifetime, while the hooked flag keeps the round
            // handlers from being added twice.
            this.life = Mathf.Max(0.05f, life);
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        protected void Kill() { if (this != null) Destroy(gameObject); }

        protected Material Mat(Color c) { Material m = Fx.Tinted(c); if (m != null) mats.Add(m); return m; }
        protected LineRenderer Line(string name, int points, bool loop = false) { return SanjiKit.Line(transform, name, points, loop); }
        protected GameObject Shape(PrimitiveType type, Vector3 localPos, Vector3 scale, Color c, Transform parent = null)
        {
            return SanjiKit.Shape(parent != null ? parent : transform, type, localPos, scale, c, mats);
        }
        protected ParticleSystem Particles(string name, int max, float gravity = 0f) { return Fx.NewParticles(transform, name, max, gravity); }

        protected virtual void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // After Hook, life is at least 0.05; without Hook it stays at the default of 1.
            float k = Mathf.Clamp01(t / life);
            bool keep;
            try { keep = Tick(k, dt); }
            catch (System.Exception) { keep = false; }
            if (!keep || t >= life) Destroy(gameObject);
        }

        protected virtual void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            foreach (Material m in mats) if (m != null) Destroy(m);
        }
    }

    /// <summary>Negates or weakens a pawn's incoming hits for a while, optionally reacting to each one.</summary>
    internal class SanjiKitGuard : MonoBehaviour
    {
        private static readonly Dictionary<string, SanjiKitGuard> Active = new Dictionary<string, SanjiKitGuard>();

        private Pawn pawn;
        private string key;
        private float until;
        private float factor;
        private System.Action<PlayerHits.Hit> onHit;

        public static void Add(Pawn pawn, string name, float seconds, float factor, System.Action<PlayerHits.Hit> onHit = null)
        {
            if (!NetworkServer.active || pawn == null) return;
            string key = "W13Guard_" + name + "_" + pawn.netId;
            SanjiKitGuard g;
            if (Active.TryGetValue(key, out g) && g != null)
            {
                g.until = Mathf.Max(g.until, Time.time + seconds);
                // Unlike DemonSlayerGuard, the renewed factor is clamped. A new reaction replaces the old
                // one only when one is given.
                g.factor = Mathf.Min(g.factor, Mathf.Clamp01(factor));
                if (onHit != null) g.onHit = onHit;
                return;
            }
            g = new GameObject("MOD_W13Guard").AddComponent<SanjiKitGuard>();
            g.pawn = pawn;
            g.key = key;
            g.until = Time.time + seconds;
            g.factor = Mathf.Clamp01(factor);
            g.onHit = onHit;
            Active[key] = g;
            PlayerHits.AddFilter(key, g.factor <= 0 ? 0 : 100, g.Filter);
            RoundEvents.Started += g.Stop;
            RoundEvents.Ended += g.Stop;
        }

        public static void Remove(Pawn pawn, string name)
        {
            if (pawn == null) return;
            SanjiKitGuard g;
            if (Active.TryGetValue("W13Guard_" + name + "_" + pawn.netId, out g) && g != null) g.Stop();
        }

        private void Filter(PlayerHits.Hit hit)
        {
            if (hit == null || hit.Pawn != pawn || Time.time >= until) return;
            // The deadline check covers hits that arrive before Update destroys the expired guard.
            if (factor <= 0f) hit.Blocked = true;
            else
            {
                hit.Damage = Mathf.RoundToInt(hit.Damage * factor);
                hit.ImpactForce *= factor;
            }
            // onHit runs after the scaling, so it sees the reduced damage or the Blocked flag; it
            // also runs for blocked hits.
            try { if (onHit != null) onHit(hit); }
            catch (System.Exception e) { Plugin.Log.LogWarning("A guard's reaction failed: " + e.Message); }
        }

        private void Stop() { if (this != null) Destroy(gameObject); }
        private void Update() { if (pawn == null || pawn.IsDead || Time.time >= until) Destroy(gameObject); }
        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            PlayerHits.RemoveFilter(key);
            SanjiKitGuard g;
            if (key != null && Active.TryGetValue(key, out g) && g == this) Active.Remove(key);
        }
    }

    /// <summary>Runs a callback at a fixed interval for a while, then stops.</summary>
    internal class SanjiKitRepeat : MonoBehaviour
    {
        public static SanjiKitRepeat Run(string name, float delay, float every, float seconds, System.Func<int, bool> step, System.Action done = null)
        {
            SanjiKitRepeat r = new GameObject("MOD_W13_" + name).AddComponent<SanjiKitRepeat>();
            r.step = step;
            r.every = Mathf.Max(0.02f, every);
            r.next = Time.time + Mathf.Max(0f, delay);
            r.until = r.next + Mathf.Max(0f, seconds);
            r.done = done;
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
            return r;
        }

        private System.Func<int, bool> step;
        private float every;
        private float until;
        private float next;
        private int count;
        private System.Action done;

        public void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // Runs only on the server; elsewhere it destroys itself at once, which still calls
            // done.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            // A long frame runs every overdue step inside this loop.
            while (Time.time >= next)
            {
                // The window is checked before each step, so the step falling exactly at until
                // still runs.
                if (next > until) { Destroy(gameObject); return; }
                bool keep;
                // Steps receive their index, counting from 0.
                try { keep = step(count++); }
                catch (System.Exception e) { Plugin.Log.LogWarning(name + " step failed: " + e.Message); keep = false; }
                if (!keep) { Destroy(gameObject); return; }
                next += every;
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // done runs on every way out: the window ending, a step returning false or throwing, a
            // round event, or no active server.
            try { if (done != null) done(); } catch (System.Exception) { }
        }
    }

    /// <summary>Ticking damage on a creature, renewable.</summary>
    internal class SanjiKitBurn : MonoBehaviour
    {
        private static readonly Dictionary<NpcBehaviour, SanjiKitBurn> Active = new Dictionary<NpcBehaviour, SanjiKitBurn>();

        private NpcBehaviour npc;
        private NetworkIdentity caster;
        private int perTick;
        private float until;
        private float next;

        public static void Apply(NpcBehaviour npc, NetworkIdentity caster, int perSecond, float seconds)
        {
            // Non-positive damage or duration is ignored.
            if (!NetworkServer.active || npc == null || npc.IsKilled || perSecond <= 0 || seconds <= 0f) return;
            SanjiKitBurn b;
            if (Active.TryGetValue(npc, out b) && b != null)
            {
                b.until = Mathf.Max(b.until, Time.time + seconds);
                // A renewal extends the deadline and keeps the higher damage; the first caster
                // stays.
                b.perTick = Mathf.Max(b.perTick, perSecond);
                return;
            }
            b = new GameObject("MOD_W13Burn").AddComponent<SanjiKitBurn>();
            b.npc = npc;
            b.caster = caster;
            b.perTick = perSecond;
            b.until = Time.time + seconds;
            // The first tick comes one second after application. At 10 per second for 3 s, ticks
            // fall at about 1, 2 and 3 s, and the 0.05 s grace lets the tick due at the deadline
            // land if a frame arrives within it.
            b.next = Time.time + 1f;
            Active[npc] = b;
            RoundEvents.Started += b.Stop;
            RoundEvents.Ended += b.Stop;
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time > until + 0.05f) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // Advancing next by 1 keeps ticks on whole-second marks after a late frame, but only
            // one tick runs per frame.
            next += 1f;
            npc.OnHit(perTick, Vector3.up, false, caster);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            SanjiKitBurn b;
            // The entry is only removed while the table still maps this NPC to this burn.
            if (npc != null && Active.TryGetValue(npc, out b) && b == this) Active.Remove(npc);
        }
    }
}
