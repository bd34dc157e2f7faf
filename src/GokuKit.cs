using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;

namespace JujutsuWand
{
    /// <summary>Shared helpers for the third wave of wands.</summary>
    internal static class GokuKit
    {
        /// <summary>Build a spell on a copy of another wand: same feel, own name, own charge pool.</summary>
        public static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, string name, string key,
            int charges, float recharge, bool secret, SpellData impact, params string[] donors) where T : Spell
        {
            T s = tpl.AddComponent<T>();
            SpellData d = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data(donors) ?? fallback, name, key, charges, recharge, 1f));
            // The impact sound is replaced only when a non-empty event is given.
            if (impact != null && !impact.impactEvent.IsNull) d.impactEvent = impact.impactEvent;
            s.spellData = d;
            s.isSecret = secret;
            // The data is registered by type so that instances with no spellData pick it up in
            // GokuKitSpell.Awake.
            SpellDataStore.Set(typeof(T), d);
            return s;
        }

        /// <summary>Pick the first named wand that carries a voice spell; without one, a push wand.</summary>
        public static GameObject PickBase(Catalog catalog, params string[] names)
        {
            foreach (string n in names)
            {
                GameObject g = catalog.PrefabNamed(n);
                if (g == null) continue;
                NetworkPuppetWandProp wand = g.GetComponent<NetworkPuppetWandProp>();
                if (wand != null && wand.Spell is VoiceSpell) return g;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        public static void Refund(Spell s, string label, string why)
        {
            if (s == null) return;
            // At least one charge comes back, capped at the maximum. For example, with a maximum
            // of 3, a current count of 2 and 2 charges per cast, the count becomes 3.
            s.SetCurrentCharges(Mathf.Min(s.MaxCharges,
                s.currentCharges + Mathf.Max(1, s.spellData != null ? s.spellData.chargePerCast : 1)));
            Plugin.Log.LogInfo(label + ": " + why + ", charge returned.");
        }

        /// <summary>An enemy by its network id, as the server knows it (or the client's copy at worst).</summary>
        public static NpcBehaviour NpcById(uint id)
        {
            if (id == 0) return null;
            NetworkIdentity n;
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(id, out n) && n != null)
                return n.GetComponent<NpcBehaviour>();
            if (NetworkClient.spawned.TryGetValue(id, out n) && n != null)
                return n.GetComponent<NpcBehaviour>();
            return null;
        }

        /// <summary>An id packed into a float for the network, measured to the nearest whole id.</summary>
        public static uint Id(float f) { return f > 0.5f ? (uint)Mathf.RoundToInt(f) : 0; }

        /// <summary>A teammate: a real player, not the caster, standing up.</summary>
        public static bool Mate(Pawn caster, Pawn p)
        {
            return p != null && p != caster && !p.IsDead && p.GetComponent<PawnAIFollower>() == null;
        }

        /// <summary>A teammate standing in the caster's aim.</summary>
        public static Pawn AimedTeammate(Pawn caster, NetworkIdentity casterId, float range)
        {
            Vector3 eye, dir;
            PokeAim.Get(caster, out eye, out dir);
            Combat.TargetHit hit = Combat.CastForTarget(casterId, null, eye, dir, range, 0.6f);
            Pawn p = hit.Player != null ? hit.Player.GetComponentInParent<Pawn>() : null;
            return Mate(caster, p) ? p : null;
        }

        /// <summary>The teammate closest to where the caster is looking even without a ray aimed at them, so an
        /// NPC standing between them doesn't matter.</summary>
        public static Pawn LookedTeammate(Pawn caster)
        {
            Vector3 eye, dir;
            PokeAim.Get(caster, out eye, out dir);
            Pawn best = null;
            float bestScore = float.MaxValue;
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (!Mate(caster, p)) continue;
                // The aim is compared against chest height, one metre above the feet. The result
                // is null when there is no teammate.
                Vector3 to = p.transform.position + Vector3.up - eye;
                float d = to.magnitude;
                float ang = Vector3.Angle(dir, to);
                // Any teammate within 20° of the aim beats every teammate outside it. Inside the
                // cone they rank by angle, outside by 1000 + distance. For example, 15° scores 15,
                // while 30° at 8 m scores 1008.
                float score = ang < 20f ? ang : 1000f + d;
                if (score < bestScore) { bestScore = score; best = p; }
            }
            return best;
        }

        /// <summary>A floor spot beside a player with no wall between them.</summary>
        public static bool SpotBeside(Pawn p, Pawn ignore, out Vector3 spot)
        {
            spot = p.transform.position;
            Vector3 back = DomainHelpers.Flat(p.transform.forward);
            if (back.sqrMagnitude < 0.0001f) back = Vector3.forward; back.Normalize();
            Vector3 side = Vector3.Cross(Vector3.up, back);
            // Candidates are 1.6 m along the player's facing, then to either side, then opposite
            // the facing.
            foreach (Vector3 d in new[] { back, side, -side, -back })
            {
                Vector3 c = p.transform.position + d * 1.6f;
                if (!Combat.BlockedByWall(p.transform.position + Vector3.up, c + Vector3.up,
                        p.transform, ignore != null ? ignore.transform : null)
                    && Decoys.OnFloor(c, 1.5f, out spot)) return true;
            }
            // When every side is walled off or has no floor, any floor within 2 m of the player is
            // used.
            return Decoys.OnFloor(p.transform.position, 2f, out spot);
        }

        /// <summary>The farthest floor the caster can dash to in one direction: no running through a
        /// wall, and locked doors stop the dash.</summary>
        public static bool DashEnd(Pawn caster, Vector3 dir, float distance, out Vector3 end)
        {
            Vector3 d = DomainHelpers.Flat(dir);
            if (d.sqrMagnitude < 0.0001f) d = DomainHelpers.Flat(caster.transform.forward);
            d.Normalize();
            Vector3 from = caster.transform.position + Vector3.up * 1.0f;
            float dist = Combat.FreeDistance(from, d, distance, 0.35f, caster.transform);
            // Starting 0.6 m short of the obstacle, the dash end steps back 0.75 m at a time and
            // never goes under 1 m. For example, with 6 m free it tries 5.4, 4.65, 3.9, 3.15, 2.4
            // and 1.65.
            for (float s = Mathf.Max(0f, dist - 0.6f); s >= 1f; s -= 0.75f)
            {
                Vector3 at = caster.transform.position + d * s;
                if (Combat.LockedDoorBetween(from, at + Vector3.up)) continue;
                if (Decoys.OnFloor(at, 1.2f, out end)) return true;
            }
            // When no step qualifies, the end is the caster's own spot and the method returns
            // false.
            end = caster.transform.position;
            return false;
        }

        /// <summary>Hit everything in a sweep (capsule), once each when a seen set is given.</summary>
        public static int HitLine(NetworkIdentity caster, Vector3 a, Vector3 b, float radius,
            int npc, int player, int prop, float force, HashSet<UnityEngine.Object> seen = null)
        {
            int hits = 0;
            Vector3 d = b - a;
            // Unlike the flattened sweeps, this direction keeps the line's own slope, with a fixed
            // 0.2 lift added.
            Vector3 dir = (d.sqrMagnitude > 0.0001f ? d.normalized : Vector3.forward);
            foreach (Combat.Victim v in Combat.GatherCapsule(caster, a, b, radius, Combat.BreakValuables))
            {
                if (seen != null && !seen.Add(v.Key)) continue;
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                if (Combat.Strike(v, caster, (dir + Vector3.up * 0.2f).normalized, npc, player, prop, force)) hits++;
            }
            return hits;
        }

        public static int HitBall(NetworkIdentity caster, Vector3 center, float radius,
            int npc, int player, int prop, float force, float lift, HashSet<UnityEngine.Object> seen = null)
        {
            int hits = 0;
            foreach (Combat.Victim v in Combat.GatherSphere(caster, center, radius, Combat.BreakValuables))
            {
                if (seen != null && !seen.Add(v.Key)) continue;
                Vector3 d = v.Point - center; d.y = 0f;
                // A victim at the centre gets a random horizontal push. That may itself be nearly
                // vertical, so the next line falls back to forward.
                if (d.sqrMagnitude < 0.01f) d = UnityEngine.Random.insideUnitSphere;
                d.y = 0f; if (d.sqrMagnitude < 0.01f) d = Vector3.forward;
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                if (Combat.Strike(v, caster, (d.normalized + Vector3.up * lift).normalized, npc, player, prop, force)) hits++;
            }
            return hits;
        }

        /// <summary>Where a straight beam stops: the first obstacle, or its full length.</summary>
        public static Vector3 BeamEnd(Vector3 origin, Vector3 dir, float range, float radius, Transform casterRoot)
        {
            float free = Combat.FreeDistance(origin, dir, range, radius, casterRoot);
            return origin + dir * free;
        }

        /// <summary>Run something after a delay, on its own object.</summary>
        public static void Later(float seconds, Action action)
        {
            if (action == null) return;
            // The step gets its own object so it outlives the spell or caster that scheduled it.
            new GameObject("MOD_W17Later").AddComponent<GokuKitLater>().Init(seconds, action);
        }

        /// <summary>Trade hit points for a cast. False if the caster has 1 or less; otherwise he is kept
        /// alive at 1 at least.</summary>
        public static bool Pay(Pawn p, int cost)
        {
            // With no pawn or hurtbox, or a cost of zero or less, the cast goes ahead for free.
            if (p == null || p.Hurtbox == null || cost <= 0) return true;
            PawnHurtbox hb = p.Hurtbox;
            if (hb.Health <= 1) return false;
            // For example, a cost of 10 at 5 health leaves 1, while a caster already at 1 is
            // refused above.
            hb.SvSetHealth(Mathf.Max(1, hb.Health - cost));
            return true;
        }

        /// <summary>Damage scaled by the caster's borrowed power for a wand.</summary>
        public static int Scaled(int damage, Pawn caster, string wand)
        {
            // For example, 40 damage at a 1.5 boost becomes 60.
            return Mathf.RoundToInt(damage * GokuKitPower.Of(caster, wand));
        }
    }

    /// <summary>
    /// A base every spell of this wave shares: an instant cast carried out on the server, and an effect
    /// message each wand can handle itself.
    /// </summary>
    public abstract class GokuKitSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }
        protected abstract string Label { get; }
        protected abstract void Cast();

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            // Before runs on every peer ahead of the base activation. Cast runs only on the server
            // and only with a caster.
            Before();
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try { Cast(); }
            catch (Exception ex) { Plugin.Log.LogError(Label + " failed: " + ex); }
        }

        /// <summary>Anything that must resolve before the cast itself.</summary>
        protected virtual void Before() { }

        /// <summary>Handle an effect message. Returns false to leave it to the base game's handling.</summary>
        protected abstract bool Effect(int code, Vector3 position, Quaternion q);

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // When Effect returns true the message is consumed and the base game never sees it.
            if (Effect((int)effectType, position, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        /// <summary>Send the wand's own effect message to every client.</summary>
        internal void Send(int code, Vector3 position, Quaternion q)
        {
            // Wand codes travel as a SpellEffectType through the game's own RPC and come back to
            // Effect as ints.
            try { RpcPlayEffect((SpellEffectType)code, position, q); }
            catch (Exception ex) { Plugin.Log.LogWarning(Label + ": an effect message couldn't be sent (" + ex.Message + ")."); }
        }

        protected void Refund(string why) { GokuKit.Refund(this, Label, why); }

        /// <summary>The player a sent id stands for, falling back on the caster.</summary>
        protected Pawn Named(float id)
        {
            return Who.Named(id, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
        }

        /// <summary>This wand's own end-of-cast sound event.</summary>
        protected FMODUnity.EventReference Impact { get { return spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference); } }
    }

    /// <summary>Carries out one delayed step on the server, dropped when a round starts or ends.</summary>
    internal class GokuKitLater : MonoBehaviour
    {
        private float at;
        private Action action;

        public void Init(float seconds, Action action)
        {
            // A negative delay runs on the next Update.
            at = Time.time + Mathf.Max(0f, seconds);
            this.action = action;
            RoundEvents.Started += Drop;
            RoundEvents.Ended += Drop;
        }

        private void Drop()
        {
            action = null;
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        private void Update()
        {
            if (Time.time < at) return;
            Action a = action;
            // The action is cleared and the object destroyed before running, so the step can never
            // run twice.
            action = null;
            UnityEngine.Object.Destroy(gameObject);
            // The step runs only where a server is active. Elsewhere it is dropped without a word.
            try { if (Mirror.NetworkServer.active && a != null) a(); }
            catch (Exception ex) { Plugin.Log.LogWarning("A delayed spell step failed: " + ex.Message); }
        }

        private void OnDestroy() { RoundEvents.Started -= Drop; RoundEvents.Ended -= Drop; }
    }

    /// <summary>Borrowed power multipliers per caster and wand, dropped when they expire or the caster is down.</summary>
    internal static class GokuKitPower
    {
        private class Boost { public string Wand, Key; public float Mult, Until; }
        private static readonly Dictionary<Pawn, List<Boost>> Boosts = new Dictionary<Pawn, List<Boost>>();
        private static bool hooked;

        public static float Of(Pawn p, string wand)
        {
            List<Boost> list;
            if (p == null || !Boosts.TryGetValue(p, out list)) return 1f;
            float m = 1f;
            // Expired boosts are pruned on every read, and a downed caster loses all of them.
            list.RemoveAll(b => Time.time >= b.Until || p.IsDead);
            // Boosts for the same wand multiply. For example, 1.5 and 2 give 3.
            foreach (Boost b in list) if (b.Wand == wand) m *= b.Mult;
            return m;
        }

        /// <summary>Adds a boost, or renews the one with the same wand and key; all boosts
        /// end when a round starts or ends.</summary>
        public static void Add(Pawn p, string wand, string key, float mult, float secs)
        {
            if (p == null) return;
            if (!hooked) { hooked = true; RoundEvents.Started += Boosts.Clear; RoundEvents.Ended += Boosts.Clear; }
            List<Boost> list;
            if (!Boosts.TryGetValue(p, out list)) Boosts[p] = list = new List<Boost>();
            list.RemoveAll(b => b.Wand == wand && b.Key == key);
            list.Add(new Boost { Wand = wand, Key = key, Mult = mult, Until = Time.time + Mathf.Max(0f, secs) });
        }
    }

    /// <summary>Shared visual helpers for this wave.</summary>
    internal static class GokuKitFx
    {
        private static readonly Dictionary<int, Material> Glows = new Dictionary<int, Material>();

        public static Material Glow(Color c)
        {
            // The key packs 8-bit red, green and blue with alpha in hundredths, so colours that
            // round alike share one cached material.
            int key = Mathf.RoundToInt(c.r * 255) | Mathf.RoundToInt(c.g * 255) << 8
                | Mathf.RoundToInt(c.b * 255) << 16 | Mathf.RoundToInt(c.a * 100) << 24;
            Material m;
            if (Glows.TryGetValue(key, out m) && m != null) return m;
            m = Fx.Tinted(c);
            Glows[key] = m;
            return m;
        }

        /// <summary>A line renderer, soft-edged by default.</summary>
        public static LineRenderer Line(Transform parent, string name, int points, bool soft = true)
        {
            LineRenderer lr = Fx.NewLine(parent, name);
            if (soft) lr.sharedMaterial = Fx.SoftLine;
            lr.positionCount = Mathf.Max(2, points);
            return lr;
        }

        /// <summary>A circle of radius <paramref name="radius"/> around a point, in the plane spanned by a and b.</summary>
        public static void Circle(LineRenderer lr, Vector3 center, Vector3 a, Vector3 b, float radius,
            float wobble, float phase)
        {
            int n = lr.positionCount;
            lr.loop = true;
            for (int i = 0; i < n; i++)
            {
                float ang = (float)i / n * Mathf.PI * 2f + phase;
                // Wobble gives five lobes. For example, a wobble of 0.1 varies the radius by ±10%.
                // Phase turns the ring and shifts the lobes.
                float r = radius * (1f + wobble * Mathf.Sin(ang * 5f + phase * 3f));
                lr.SetPosition(i, center + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * r);
            }
        }

        /// <summary>Any two axes of the plane whose normal is dir (stable for near-vertical rays).</summary>
        public static void Axes(Vector3 dir, out Vector3 a, out Vector3 b)
        {
            if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward;
            dir.Normalize();
            // Near-vertical directions cross with right instead of up, because crossing with an
            // almost parallel vector gives almost zero.
            a = Vector3.Cross(dir, Mathf.Abs(dir.y) > 0.95f ? Vector3.right : Vector3.up).normalized;
            b = Vector3.Cross(dir, a).normalized;
        }

        /// <summary>Short-lived motes flying out from a point in all directions.</summary>
        public static void Burst(Vector3 at, Color color, int count, float speed, float size, float life)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_W17Burst").AddComponent<GokuKitBurstFx>().Init(at, color, count, speed, size, life);
        }

        /// <summary>A pawn's hand position, or zero without a pawn.</summary>
        public static Vector3 Hand(Pawn p)
        {
            // Zero stands for no hand.
            return p != null ? Bones.Hand(p, false) : Vector3.zero;
        }
    }

    internal class GokuKitBurstFx : MonoBehaviour
    {
        private float life;

        public void Init(Vector3 at, Color color, int count, float speed, float size, float life)
        {
            transform.position = at;
            // The object outlives the longest mote by 0.2 s before it destroys itself.
            this.life = life + 0.2f;
            ParticleSystem ps = Fx.NewParticles(transform, "p", Mathf.Clamp(count, 1, 300), 0f);
            for (int i = 0; i < count; i++)
                Fx.Emit(ps, at, UnityEngine.Random.onUnitSphere * speed * UnityEngine.Random.Range(0.4f, 1f),
                    size * UnityEngine.Random.Range(0.6f, 1.3f), life * UnityEngine.Random.Range(0.6f, 1f), color);
            UnityEngine.Object.Destroy(gameObject, this.life);
        }
    }
}
