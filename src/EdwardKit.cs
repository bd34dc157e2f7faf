/*
 * Shared helpers for a set of spells. They register spell components with cloned spell data, look
 * up networked objects by id, find, heal and aim at players, build geometry, and strike NPCs and
 * victims. Timed effects each keep their own expiry time: damage boosts, delayed actions, NPC
 * damage-over-time, player damage guards, particle puffs and screen markers. Dots and guards are
 * keyed by a name plus a netId, so reapplying to the same target merges into the existing
 * instance. Delayed actions, dots, guards, puffs, markers and hooked visuals destroy themselves on
 * RoundEvents.Started or Ended, and unsubscribe in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class EdwardKit
    {
        /// <summary>
        /// Clones the catalog data for baseSpells, or fallback when that lookup is null, and strips
        /// its visuals. The result goes on the new component and is also stored in SpellDataStore
        /// under T. EdwardKitSpell.Awake reads from that store when spellData is still unset.
        /// </summary>
        public static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, string name, string key, int charges, float recharge, bool secret, params string[] baseSpells) where T : Spell
        {
            T s = tpl.AddComponent<T>();
            var d = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(baseSpells) ?? fallback, name, key, charges, recharge, 1f));
            s.spellData = d; s.isSecret = secret;
            SpellDataStore.Set(typeof(T), d);
            return s;
        }

        /// <summary>
        /// Tries names in the order given and skips any that are missing or whose
        /// NetworkPuppetWandProp spell is not a VoiceSpell. If none match, it falls back to the
        /// catalog wand that carries a PushSpell.
        /// </summary>
        public static GameObject PickBase(Catalog catalog, params string[] names)
        {
            foreach (var n in names)
            {
                var g = catalog.PrefabNamed(n); if (g == null) continue;
                var q = g.GetComponent<NetworkPuppetWandProp>();
                if (q != null && q.Spell is VoiceSpell) return g;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        /// <summary>
        /// A netId of 0 means no object. The client spawned table is checked first, and the server
        /// table only while the server is active, so a listen host finds objects through either
        /// table.
        /// </summary>
        public static T ById<T>(uint netId) where T : Component
        {
            if (netId == 0) return null;
            NetworkIdentity spawned;
            if (NetworkClient.spawned.TryGetValue(netId, out spawned) && spawned != null) return spawned.GetComponent<T>();
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out spawned) && spawned != null) return spawned.GetComponent<T>();
            return null;
        }

        /// <summary>
        /// Rounds to the nearest integer and clamps negatives to 0. For example, 41.6 becomes 42
        /// and -3 becomes 0, which ById then treats as no object.
        /// </summary>
        public static uint Id(float f) { return (uint)Mathf.Max(0, Mathf.RoundToInt(f)); }

        /// <summary>
        /// Compares squared distances, so no square root is needed and a player exactly at the
        /// radius is included. A negative radius behaves like its absolute value. Dead players and
        /// pawns without a Hurtbox are skipped.
        /// </summary>
        public static List<Pawn> PlayersNear(Vector3 center, float radius)
        {
            var e = new List<Pawn>();
            foreach (var p in ShadowHelpers.Players())
            {
                if (p == null || p.IsDead || p.Hurtbox == null) continue;
                if ((p.transform.position - center).sqrMagnitude <= radius * radius) e.Add(p);
            }
            return e;
        }

        /// <summary>
        /// Runs only on the server and heals no more than the missing health. For example,
        /// MaxHealth 100, Health 90 and amount 25 gives applied 10. If Health is already at or
        /// above MaxHealth, nothing is applied and 0 is returned.
        /// </summary>
        public static int Heal(Pawn p, int amount)
        {
            if (!NetworkServer.active || p == null || p.IsDead || p.Hurtbox == null || amount <= 0) return 0;
            var hb = p.Hurtbox;
            int applied = Mathf.Min(amount, hb.MaxHealth - hb.Health);
            if (applied > 0) hb.SvApplyHeal(applied);
            return Mathf.Max(0, applied);
        }

        /// <summary>
        /// Casts along the caster's aim for range. It rejects a hit on the caster, on a dead pawn,
        /// or on a pawn with a PawnAIFollower, returning null in those cases.
        /// </summary>
        public static Pawn AimedTeammate(Spell spell, Pawn caster, float range)
        {
            Vector3 o, d;
            PokeAim.Get(caster, out o, out d);
            var hit = Combat.CastForTarget(spell.NetworkcasterIdentity, spell.netIdentity, o, d, range, 0.5f);
            var p = hit.Player != null ? hit.Player.GetComponentInParent<Pawn>() : null;
            if (p == null || p == caster || p.IsDead || p.GetComponent<PawnAIFollower>() != null) return null;
            return p;
        }

        /// <summary>
        /// Drops the vertical part and normalizes what remains. A vertical or zero vector has
        /// nothing left, so it returns Vector3.forward and callers always get a unit vector.
        /// </summary>
        public static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            return v.sqrMagnitude > 1e-6f ? v.normalized : Vector3.forward;
        }

        /// <summary>
        /// Builds two unit vectors perpendicular to n and to each other, treating a zero n as up.
        /// When n is nearly vertical, forward is used as the helper because crossing with up would
        /// be close to zero. For n = up, a is (1,0,0) and b is (0,0,-1).
        /// </summary>
        public static void Axes(Vector3 n, out Vector3 a, out Vector3 b)
        {
            n = n.sqrMagnitude > 1e-6f ? n.normalized : Vector3.up;
            a = Vector3.Cross(n, Mathf.Abs(n.y) > 0.9f ? Vector3.forward : Vector3.up).normalized;
            b = Vector3.Cross(n, a).normalized;
        }

        /// <summary>
        /// Passes GroundBelow a point half a unit above at, so a point lying on or just under the
        /// floor can still find it.
        /// </summary>
        public static Vector3 Floor(Vector3 at, Transform ignore) { return Combat.GroundBelow(at + Vector3.up * 0.5f, ignore, 6f); }

        public static void HitNpc(NpcBehaviour npc, int damage, Vector3 dir, float force, NetworkIdentity caster)
        {
            if (npc == null || npc.IsKilled || Combat.IsFriendlyNpc(npc)) return;
            // The flag is reset before every hit, as Strike and EdwardKitDot ticks also do.
            npc.CollisionHitThisFrame = false;
            Combat.HitNpc(npc, Mathf.Max(0, damage), dir, force, caster);
        }

        /// <summary>
        /// When already is given, HashSet.Add returns false for a key that is already in it.
        /// Victims hit by an earlier call sharing the same set are therefore skipped. Returns how
        /// many Combat.Strike calls reported a hit.
        /// </summary>
        public static int Strike(List<Combat.Victim> victims, NetworkIdentity caster, Vector3 dir, int npc, int player, int prop, float force, HashSet<UnityEngine.Object> already = null)
        {
            int hits = 0;
            foreach (var v in victims)
            {
                if (v == null || v.Key == null) continue;
                if (already != null && !already.Add(v.Key)) continue;
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                if (Combat.Strike(v, caster, dir, npc, player, prop, force)) hits++;
            }
            return hits;
        }

        public static Pawn PawnOf(NetworkIdentity id) { return id != null ? id.GetComponent<Pawn>() : null; }

        /// <summary>
        /// Any exception from the shake is swallowed, so a failed visual never interrupts the spell
        /// logic calling it.
        /// </summary>
        public static void Shake(Vector3 at, float reach, float strength) { try { Fx.Shake(at, reach, strength); } catch (Exception) { } }
    }

    /// <summary>
    /// Timed damage multiplier per pawn and wand, held in a static table keyed by the wand string
    /// followed by the netId. Entries are not tied to round events; Reset clears them all.
    /// </summary>
    internal static class EdwardKitPower
    {
        struct Boost { public float Until, Mult; }
        static readonly Dictionary<string, Boost> Boosts = new Dictionary<string, Boost>();

        public static void Set(Pawn p, string wand, float seconds, float mult)
        {
            if (p == null) return;
            // Setting again overwrites both the expiry and the multiplier, rather than merging
            // them as dots and guards do.
            Boosts[wand + p.netId] = new Boost { Until = Time.time + seconds, Mult = mult };
        }

        public static void Clear(Pawn p, string wand)
        {
            if (p != null) Boosts.Remove(wand + p.netId);
        }

        /// <summary>
        /// Expiry is lazy: an entry is removed only when it is queried after its time has passed or
        /// after the pawn has died. Without an entry the result is 1.
        /// </summary>
        public static float Mult(Pawn p, string wand)
        {
            Boost b;
            if (p == null || !Boosts.TryGetValue(wand + p.netId, out b)) return 1f;
            if (Time.time >= b.Until || p.IsDead) { Boosts.Remove(wand + p.netId); return 1f; }
            return b.Mult;
        }

        /// <summary>
        /// A boost stored with a multiplier of exactly 1 reports as inactive.
        /// </summary>
        public static bool Active(Pawn p, string wand) { return Mult(p, wand) != 1f; }
        /// <summary>
        /// For example, damage 10 with multiplier 1.26 gives 12.6, which rounds to 13.
        /// </summary>
        public static int Scale(int damage, Pawn p, string wand) { return Mathf.RoundToInt(damage * Mult(p, wand)); }
        public static void Reset() { Boosts.Clear(); }
    }

    // Tiny run-later hook, dropped when a round starts or ends.
    internal class EdwardKitLater : MonoBehaviour
    {
        System.Action act;
        float at;

        /// <summary>
        /// A non-positive delay runs the action immediately and synchronously, logging any
        /// exception. Otherwise a host object polls the clock each frame.
        /// </summary>
        public static void Run(float delay, System.Action act)
        {
            if (act == null) return;
            if (delay <= 0f) { try { act(); } catch (Exception e) { Plugin.Log.LogWarning("W19 delayed step failed: " + e.Message); } return; }
            var w = new GameObject("MOD_W19Later").AddComponent<EdwardKitLater>();
            w.act = act; w.at = Time.time + delay;
            RoundEvents.Started += w.Drop;
            RoundEvents.Ended += w.Drop;
        }

        /// <summary>
        /// Clearing act first means the action cannot run even if Update gets one more frame before
        /// the deferred Destroy takes effect.
        /// </summary>
        void Drop() { act = null; if (this != null) Destroy(gameObject); }

        void Update()
        {
            if (Time.time < at) return;
            // The action is taken out before it is invoked, so it runs at most once.
            var a = act; act = null;
            try { if (a != null) a(); }
            catch (Exception e) { Plugin.Log.LogWarning("W19 delayed step failed: " + e.Message); }
            Destroy(gameObject);
        }

        /// <summary>
        /// Unsubscribing keeps the static round events from holding on to destroyed instances.
        /// </summary>
        void OnDestroy()
        {
            RoundEvents.Started -= Drop;
            RoundEvents.Ended -= Drop;
        }
    }

    /// <summary>
    /// Server-side periodic damage on one NPC, with at most one active instance per kind and netId.
    /// </summary>
    internal class EdwardKitDot : MonoBehaviour
    {
        static readonly Dictionary<string, EdwardKitDot> Active = new Dictionary<string, EdwardKitDot>();
        NpcBehaviour npc;
        NetworkIdentity caster;
        string key;
        int damage;
        float every, until, next;

        public static void Apply(NpcBehaviour npc, string kind, int damage, float every, float seconds, NetworkIdentity caster)
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || damage <= 0 || seconds <= 0f) return;
            string key = kind + npc.netId;
            EdwardKitDot existing;
            if (Active.TryGetValue(key, out existing) && existing != null)
            {
                // A reapplication extends the end to the later of the two and keeps the higher
                // damage, but the original interval stays. For example, a dot ending at t=10 and
                // reapplied at t=8 for 5 seconds now ends at 13.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                existing.damage = Mathf.Max(existing.damage, damage);
                return;
            }
            var d = new GameObject("MOD_W19Dot").AddComponent<EdwardKitDot>();
            d.npc = npc; d.caster = caster; d.key = key; d.damage = damage;
            // The interval is at least 0.2 seconds, and the first tick comes one interval after
            // applying, not at once.
            d.every = Mathf.Max(0.2f, every); d.until = Time.time + seconds; d.next = Time.time + d.every;
            Active[key] = d;
            RoundEvents.Started += d.Stop;
            RoundEvents.Ended += d.Stop;
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            // The dot ends once the server stops, the NPC is gone or killed, or its time is up.
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time > until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            next = Time.time + every;
            // An exception from OnHit ends the dot, so a broken target stops being retried.
            try { npc.CollisionHitThisFrame = false; npc.OnHit(damage, Vector3.up, false, caster); }
            catch (Exception) { Destroy(gameObject); }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            EdwardKitDot d;
            // The entry is removed only while it still points at this instance.
            if (key != null && Active.TryGetValue(key, out d) && d == this) Active.Remove(key);
        }
    }

    /// <summary>
    /// Server-side damage reduction for one pawn, applied through a PlayerHits filter registered
    /// under the guard's key.
    /// </summary>
    internal class EdwardKitGuard : MonoBehaviour
    {
        static readonly Dictionary<string, EdwardKitGuard> Active = new Dictionary<string, EdwardKitGuard>();
        Pawn pawn;
        string key;
        float until, factor;

        public static void Add(Pawn pawn, string name, float seconds, float factor)
        {
            if (!NetworkServer.active || pawn == null) return;
            string key = "W19Guard_" + name + "_" + pawn.netId;
            EdwardKitGuard guard;
            if (Active.TryGetValue(key, out guard) && guard != null)
            {
                guard.until = Mathf.Max(guard.until, Time.time + seconds);
                // Factors are clamped to 0..1, and a reapplication keeps the smaller, stronger
                // factor. The priority passed to AddFilter is chosen only when the guard is
                // created.
                guard.factor = Mathf.Min(guard.factor, Mathf.Clamp01(factor));
                return;
            }
            guard = new GameObject("MOD_W19Guard").AddComponent<EdwardKitGuard>();
            guard.pawn = pawn; guard.key = key; guard.until = Time.time + seconds; guard.factor = Mathf.Clamp01(factor);
            Active[key] = guard;
            PlayerHits.AddFilter(key, guard.factor <= 0f ? 0 : 100, guard.Filter);
            RoundEvents.Started += guard.Stop;
            RoundEvents.Ended += guard.Stop;
        }

        public static void Remove(Pawn pawn, string name)
        {
            if (pawn == null) return;
            EdwardKitGuard guard;
            if (Active.TryGetValue("W19Guard_" + name + "_" + pawn.netId, out guard) && guard != null) guard.Stop();
        }

        void Filter(PlayerHits.Hit hit)
        {
            // Until is checked here as well, because Update may only destroy the guard a frame
            // later.
            if (hit == null || hit.Pawn != pawn || Time.time >= until) return;
            // A factor of 0 blocks the hit. Otherwise damage and force are scaled; for example, 30
            // damage at factor 0.5 becomes 15.
            if (factor <= 0f) hit.Blocked = true;
            else { hit.Damage = Mathf.RoundToInt(hit.Damage * factor); hit.ImpactForce *= factor; }
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        void Update() { if (pawn == null || pawn.IsDead || Time.time >= until) Destroy(gameObject); }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // Removing the filter by key detaches the guard from PlayerHits whichever way it ends.
            PlayerHits.RemoveFilter(key);
            EdwardKitGuard guard;
            if (key != null && Active.TryGetValue(key, out guard) && guard == this) Active.Remove(key);
        }
    }

    internal static class EdwardKitMat
    {
        /// <summary>
        /// Cache of solid materials. The key stores glow in the colour's alpha slot, so colours
        /// differing only in alpha share one material while different glows get separate ones.
        /// </summary>
        static readonly Dictionary<Color, Material> Solids = new Dictionary<Color, Material>();

        public static Material Solid(Color c, float glow = 0f)
        {
            Color key = new Color(c.r, c.g, c.b, glow);
            Material m;
            // Entries whose material has been destroyed compare equal to null and are rebuilt.
            if (Solids.TryGetValue(key, out m) && m != null) return m;
            m = Fx.Solid(c, glow, false);
            // HideAndDontSave keeps the shared material hidden, unsaved, and out of unused-asset
            // unloading.
            if (m != null) m.hideFlags = HideFlags.HideAndDontSave;
            Solids[key] = m;
            return m;
        }
    }

    /// <summary>
    /// Base for timed visuals. Update advances t, passes Tick a progress k in 0..1, and destroys
    /// the object once life has elapsed. Subclasses must call Hook to be removed on round changes.
    /// Materials made through Tinted are destroyed with the object.
    /// </summary>
    internal abstract class EdwardKitFx : MonoBehaviour
    {
        protected float t;
        protected float life = 1f;
        protected readonly List<Material> mats = new List<Material>();
        protected abstract void Tick(float k);
        protected void Hook() { RoundEvents.Started += Kill; RoundEvents.Ended += Kill; }
        protected void Kill() { if (this != null) Destroy(gameObject); }

        protected virtual void Update()
        {
            t += Time.deltaTime;
            // For example, life 2 and t 0.5 give k 0.25. A life of 0 or less gives k 1, and the
            // object is destroyed on its first frame.
            float k = life > 0f ? Mathf.Clamp01(t / life) : 1f;
            Tick(k);
            if (t >= life) Destroy(gameObject);
        }

        /// <summary>
        /// Tinted materials are per instance and tracked for cleanup. Shared EdwardKitMat materials
        /// are not tracked.
        /// </summary>
        protected Material Tinted(Color c) { Material m = Fx.Tinted(c); if (m != null) mats.Add(m); return m; }

        protected LineRenderer Line(string name, int points, bool loop = false, Transform parent = null)
        {
            var l = Fx.NewLine(parent != null ? parent : transform, name);
            l.sharedMaterial = Fx.SoftLine;
            // A LineRenderer needs at least two points to draw a segment.
            l.positionCount = Mathf.Max(2, points);
            l.loop = loop;
            return l;
        }

        /// <summary>
        /// Removes the part's collider so the visual cannot block or receive hits, and turns
        /// shadows off.
        /// </summary>
        protected GameObject Shape(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Material m)
        {
            var g = Fx.Part(parent, type, pos, scale, euler, m);
            if (g != null)
            {
                var col = g.GetComponent<Collider>();
                if (col != null) Destroy(col);
                var rend = g.GetComponent<Renderer>();
                if (rend != null) { rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; rend.receiveShadows = false; }
            }
            return g;
        }

        /// <summary>
        /// Scales the colour's own alpha; for example, alpha 0.8 faded by 0.5 gives 0.4.
        /// </summary>
        protected static void Fade(Material m, Color c, float alpha)
        {
            if (m == null) return;
            c.a *= Mathf.Clamp01(alpha);
            Fx.SetColor(m, c);
        }

        protected virtual void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            foreach (var m in mats) if (m != null) Destroy(m);
        }
    }

    // Short-lived sparkles.
    internal class EdwardKitPuff : MonoBehaviour
    {
        float until;

        public static void At(Vector3 at, int count, float speed, float size, float life, Color a, Color b, float gravity = 0f, Vector3 bias = default(Vector3))
        {
            // With no line material nothing is spawned.
            if (Fx.LineMaterial == null) return;
            var host = new GameObject("MOD_W19Puff"); host.transform.position = at;
            var puff = host.AddComponent<EdwardKitPuff>();
            var ps = Fx.NewParticles(host.transform, "p", Mathf.Clamp(count, 1, 300), gravity);
            for (int i = 0; i < count; i++)
            {
                // Each particle flies in a random direction at 40 to 100 percent of speed, plus
                // bias.
                Vector3 vel = UnityEngine.Random.onUnitSphere * speed * UnityEngine.Random.Range(0.4f, 1f) + bias;
                Fx.Emit(ps, at + UnityEngine.Random.insideUnitSphere * size, vel, size * UnityEngine.Random.Range(0.6f, 1.4f),
                    life * UnityEngine.Random.Range(0.6f, 1f), Color.Lerp(a, b, UnityEngine.Random.value));
            }
            // Particle lifetimes are at most life, so the extra 0.2 seconds lets the last ones
            // finish before the host goes.
            puff.until = Time.time + life + 0.2f;
            RoundEvents.Started += puff.Kill;
            RoundEvents.Ended += puff.Kill;
        }

        void Kill() { if (this != null) Destroy(gameObject); }
        void Update() { if (Time.time >= until) Destroy(gameObject); }
        void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }

    internal class EdwardKitMarker : MonoBehaviour
    {
        /// <summary>
        /// One overlay canvas, created on first use and kept across scene loads, is shared by all
        /// markers.
        /// </summary>
        static Canvas canvas;
        RectTransform rect;
        UnityEngine.UI.Image dot, ring;
        Vector3 at;
        Transform follow;
        float until, t;
        Color color;

        public static void Show(Vector3 at, Transform follow, float seconds, Color color)
        {
            try
            {
                if (canvas == null)
                {
                    var cg = new GameObject("MOD_W19Markers");
                    UnityEngine.Object.DontDestroyOnLoad(cg);
                    canvas = cg.AddComponent<Canvas>();
                    canvas.renderMode = UnityEngine.RenderMode.ScreenSpaceOverlay;
                    canvas.sortingOrder = 29000;
                }
                var root = new GameObject("marker");
                root.transform.SetParent(canvas.transform, false);
                var m = root.AddComponent<EdwardKitMarker>();
                m.rect = root.AddComponent<RectTransform>();
                m.rect.sizeDelta = new Vector2(34f, 34f);
                m.ring = Make(root.transform, "ring", 34f, color);
                m.dot = Make(root.transform, "dot", 12f, Color.white);
                m.at = at; m.follow = follow; m.until = Time.time + seconds; m.color = color;
                RoundEvents.Started += m.Kill;
                RoundEvents.Ended += m.Kill;
            }
            catch (Exception e) { Plugin.Log.LogWarning("Screen marker couldn't be shown (" + e.Message + ")."); }
        }

        static UnityEngine.UI.Image Make(Transform parent, string name, float size, Color c)
        {
            var img = new GameObject(name).AddComponent<UnityEngine.UI.Image>();
            img.transform.SetParent(parent, false);
            img.raycastTarget = false;
            img.rectTransform.sizeDelta = new Vector2(size, size);
            img.color = c;
            return img;
        }

        void Kill() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            if (Time.time >= until) { Destroy(gameObject); return; }
            // A followed transform is tracked 2.2 units above its position.
            if (follow != null) at = follow.position + Vector3.up * 2.2f;
            var cam = Camera.main; if (cam == null || rect == null) return;
            Vector3 s = cam.WorldToScreenPoint(at);
            // A negative z means the point is behind the camera. Mirroring x and pinning y to the
            // bottom edge shows the marker on the side toward the target.
            if (s.z < 0f) { s.x = Screen.width - s.x; s.y = 0f; }
            // Keeps the marker at least 24 pixels inside the screen edges.
            s.x = Mathf.Clamp(s.x, 24f, Screen.width - 24f);
            s.y = Mathf.Clamp(s.y, 24f, Screen.height - 24f);
            rect.position = new Vector3(s.x, s.y, 0f);
            // The scale pulses between 0.85 and 1.15.
            float pulse = 1f + Mathf.Sin(t * 5f) * 0.15f;
            rect.localScale = Vector3.one * pulse;
            // Fades over the last second; with 0.5 seconds left the ring alpha is 0.275.
            float fade = Mathf.Clamp01((until - Time.time) / 1f);
            if (ring != null) ring.color = new Color(color.r, color.g, color.b, 0.55f * fade);
            if (dot != null) dot.color = new Color(1f, 1f, 1f, 0.9f * fade);
        }

        void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }
}
