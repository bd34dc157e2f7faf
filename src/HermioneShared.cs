/*
 * Shared helpers for a wand's spells in a networked game: aiming at a teammate or at floor, a
 * server-side heal, turning network ids into pawns and transforms, NavMesh routes that are
 * resampled and sent to clients as effect messages, nearest-loot and nearest-chest searches, and
 * NPC damage. Three components hold timed state: a server burn that deals damage on a clock, a
 * one-shot prop break on a hard landing, and a client flame effect keyed by network id. Burn and
 * flames each keep a static dictionary, so a second application extends the live instance instead
 * of adding another. Each removes its entry only if the entry still points to itself.
 */
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    internal static class HermioneShared
    {
        /// <summary>
        /// Cached result of the shader lookup; it may stay null when the shader is missing.
        /// </summary>
        static Shader overlay;
        /// <summary>
        /// Set on the first call so Shader.Find runs once, even when it returns null.
        /// </summary>
        static bool overlayChecked;

        public static void Refund(Spell spell, string what, string why)
        { BellatrixShared.Refund(spell, what, why); }
        public static int NewId() { return BellatrixShared.NewId(); }

        public static Pawn PawnOf(Spell spell)
        {
            return spell != null && spell.NetworkcasterIdentity != null
                ? spell.NetworkcasterIdentity.GetComponent<Pawn>() : null;
        }

        public static bool IsTeammate(Pawn p, Pawn caster)
        {
            // A pawn with a PawnAIFollower component is never counted as a teammate, and neither
            // is the caster or a dead pawn.
            return p != null && p != caster && !p.IsDead && p.GetComponent<PawnAIFollower>() == null;
        }

        public static Pawn AimedTeammate(Spell spell, Pawn caster, float range)
        {
            if (caster == null) return null;
            Vector3 eye, dir; PokeAim.Get(caster, out eye, out dir);
            Combat.TargetHit hit = Combat.CastForTarget(spell.NetworkcasterIdentity, spell.netIdentity,
                                                        eye, dir, range, 0.4f);
            // The hit collider can sit on a child object, so the Pawn is looked up through the
            // parent chain.
            Pawn p = hit.Player != null ? hit.Player.GetComponentInParent<Pawn>() : null;
            return IsTeammate(p, caster) ? p : null;
        }

        // Server-only heal. Returns how much was restored; capped at max health.
        public static int Heal(Pawn p, int amount)
        {
            if (!NetworkServer.active || p == null || p.IsDead || p.Hurtbox == null || amount <= 0)
                return 0;
            PawnHurtbox hb = p.Hurtbox;
            // Only the missing health is restored. Example: max 100, health 90, amount 25 gives
            // 10. If health is above max, applied is negative, no heal is sent, and the method
            // returns 0.
            int applied = Mathf.Min(amount, hb.MaxHealth - hb.Health);
            if (applied > 0) hb.SvApplyHeal(applied);
            return Mathf.Max(0, applied);
        }

        // A ground point a throw can read: where the cast line meets valid
        // standing floor, the same floor rule decoys use.
        public static bool AimFloor(Spell spell, Pawn caster, float range,
                                    out Vector3 spot, out Vector3 dir)
        {
            Vector3 eye;
            PokeAim.Get(caster, out eye, out dir);
            Combat.TargetHit c = Combat.CastForTarget(spell.NetworkcasterIdentity, spell.netIdentity,
                                                      eye, dir, range, 0f);
            // The floor probe starts 0.4 units back along the aim and 0.3 up from the hit point,
            // so it begins off the surface that was hit. It searches down up to 8 units, and the
            // result must then pass the decoy floor test.
            return Decoys.OnFloor(Combat.FloorBelow(c.Point - dir * 0.4f + Vector3.up * 0.3f,
                                                    caster.transform, 8f), 1.6f, out spot);
        }

        /// <summary>
        /// The id is rounded before the cast, so a float such as 41.9999 still maps to 42.
        /// </summary>
        public static Pawn ById(float id) { return SakuraHeal.PawnById((uint)Mathf.RoundToInt(id)); }

        public static Transform TransformById(float id)
        {
            uint key = (uint)Mathf.RoundToInt(id);
            // Zero is treated as no object.
            if (key == 0) return null;
            NetworkIdentity ni;
            // The client's spawned table is checked first, then the server's table when a server
            // is running.
            if (NetworkClient.spawned.TryGetValue(key, out ni) && ni != null) return ni.transform;
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(key, out ni) && ni != null)
                return ni.transform;
            return null;
        }

        // Stock UI shader with ZTest forced to Always, so the overlay draws on
        // top of everything. The shader lookup happens once, then is cached.
        public static Material OnTop(Color c)
        {
            if (!overlayChecked) { overlayChecked = true; overlay = Shader.Find("UI/Default"); }
            // Without the UI shader, a plain tinted material is returned instead, and it does not
            // draw on top.
            if (overlay == null) return Fx.Tinted(c);
            Material m = new Material(overlay);
            m.name = "MOD_W10OnTop";
            // HideAndDontSave keeps the material out of saved scenes and out of automatic
            // unloading, so whoever receives it owns its cleanup.
            m.hideFlags = HideFlags.HideAndDontSave;
            m.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Overlay;
            // The empty catch means a failed SetInt leaves the material's default depth test in
            // place.
            try { m.SetInt("unity_GUIZTestMode",
                           (int)UnityEngine.Rendering.CompareFunction.Always); } catch { }
            Fx.SetColor(m, c);
            return m;
        }

        // Walkable route from a to b: the NavMesh's own path, resampled so the
        // dash is smooth, or null when there is no route at all.
        public static Vector3[] Route(Vector3 a, Vector3 b, float step, int max)
        {
            NavMeshHit na;
            // Each end is snapped to the NavMesh if a point lies within 3 units. Otherwise the raw
            // point is kept, and path calculation may then fail and return null.
            if (NavMesh.SamplePosition(a, out na, 3f, NavMesh.AllAreas)) a = na.position;
            NavMeshHit nb;
            if (NavMesh.SamplePosition(b, out nb, 3f, NavMesh.AllAreas)) b = nb.position;
            NavMeshPath path = new NavMeshPath();
            if (!NavMesh.CalculatePath(a, b, NavMesh.AllAreas, path)
                || path.corners == null || path.corners.Length < 2) return null;
            return Resample(path.corners, step, max);
        }

        // Bounded points along a corner list, always ending on the last corner.
        public static Vector3[] Resample(Vector3[] corners, float step, int max)
        {
            // Null or a single corner is returned unchanged.
            if (corners == null || corners.Length < 2) return corners;
            float len = 0f;
            for (int i = 1; i < corners.Length; i++) len += Vector3.Distance(corners[i - 1], corners[i]);
            // Step is raised so the route yields about max points. Example: length 20, step 1, max
            // 11 gives step 2 and points at 0, 2, …, 20, which is 11 points. Max(2, …) avoids
            // dividing by zero or a negative when max is small.
            step = Mathf.Max(step, len / Mathf.Max(2, max - 1));
            List<Vector3> pts = new List<Vector3> { corners[0] };
            float carry = 0f;
            for (int i = 1; i < corners.Length; i++)
            {
                Vector3 a = corners[i - 1], b = corners[i];
                float seg = Vector3.Distance(a, b);
                // carry is the distance walked since the last emitted point, so this segment's
                // first point falls step minus carry along it. Example: step 2 on a segment of 3
                // emits at 2 and leaves carry 1, so the next segment emits at 1.
                float d = step - carry;
                for (; d <= seg; d += step)
                    pts.Add(Vector3.Lerp(a, b, d / Mathf.Max(0.0001f, seg)));
                carry = seg - (d - step);
            }
            // The last corner is appended when the last sample is more than 0.2 units from it
            // (0.04 squared).
            if ((pts[pts.Count - 1] - corners[corners.Length - 1]).sqrMagnitude > 0.04f)
                pts.Add(corners[corners.Length - 1]);
            while (pts.Count > max)
                pts.RemoveAt(pts.Count - 2);  // collapse middles, keep both ends
            return pts.ToArray();
        }

        // Statue-spawn framing for a route: begin (id, count, seconds, style),
        // then one point each. Style rides rotation.w.
        public static void SendRoute(Spell spell, int beginCode, int pointCode, int id,
                                     Vector3[] pts, float seconds, int style)
        {
            if (spell == null || pts == null || pts.Length < 2) return;
            // The begin message packs id, point count, duration and style into the quaternion's x,
            // y, z and w. Each point message then carries id and index, so points can be matched
            // to their route and put in order.
            spell.RpcPlayEffect((SpellEffectType)beginCode, pts[0],
                new Quaternion(id, pts.Length, seconds, style));
            for (int i = 0; i < pts.Length; i++)
                spell.RpcPlayEffect((SpellEffectType)pointCode, pts[i], new Quaternion(id, i, 0f, 0f));
        }

        // Nearest loot still free to take: active, not held, not destroyed.
        public static ValuableObject NearestLoot(Vector3 from, float range)
        {
            ValuableObject best = null;
            // Squared distances are compared to avoid square roots. Items exactly at range are
            // excluded, and on a tie the first one found wins.
            float bestSqr = range * range;
            // Every call scans all ValuableObjects in the scene.
            foreach (ValuableObject v in Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None))
            {
                if (v == null || !v.gameObject.activeInHierarchy) continue;
                NetworkPuppetProp puppet = v.GetComponentInParent<NetworkPuppetProp>();
                // A puppet prop counts as free only in its Idle state.
                if (puppet != null && puppet.CurrentState.state != PropState.Idle) continue;
                NetworkPhysicsPropDestroy prop = v.GetComponentInParent<NetworkPhysicsPropDestroy>();
                if (prop != null && prop.isDestroyed) continue;
                float sq = (v.transform.position - from).sqrMagnitude;
                if (sq >= bestSqr) continue;
                best = v; bestSqr = sq;
            }
            return best;
        }

        // Nearest chest still locked.
        public static XilanhuaChest NearestChest(Vector3 from, float range)
        {
            XilanhuaChest best = null;
            float bestSqr = range * range;
            foreach (XilanhuaChest c in Object.FindObjectsByType<XilanhuaChest>(FindObjectsSortMode.None))
            {
                if (c == null || !c.gameObject.activeInHierarchy || c.IsUnlocked) continue;
                float sq = (c.transform.position - from).sqrMagnitude;
                if (sq >= bestSqr) continue;
                best = c; bestSqr = sq;
            }
            return best;
        }

        public static void MoveNpc(NpcBehaviour npc, Vector3 p) { GojoShared.MoveNpc(npc, p); }

        // Damage through the shared combat path, clearing the per-frame
        // collision flag first.
        public static void Hit(NpcBehaviour npc, int damage, Vector3 dir, float force, NetworkIdentity caster)
        {
            if (npc == null || npc.IsKilled || damage <= 0) return;
            npc.CollisionHitThisFrame = false;
            Combat.HitNpc(npc, damage, dir, force, caster);
        }
    }

    // Timed burn on the server: a clock that ticks damage, re-armed on refire
    // and torn down when a round starts or ends.
    internal class HermioneBurn : MonoBehaviour
    {
        NpcBehaviour npc;
        NetworkIdentity caster;
        /// <summary>
        /// until is the burn's end time, next is the time of the next damage tick, and tick is the
        /// interval between them.
        /// </summary>
        float until, next, tick;
        int damage;

        /// <summary>
        /// Holds at most one burn per NPC, so refires go to the existing clock.
        /// </summary>
        static readonly Dictionary<NpcBehaviour, HermioneBurn> Active = new Dictionary<NpcBehaviour, HermioneBurn>();

        public static void Ignite(NpcBehaviour npc, NetworkIdentity caster, float seconds, int damagePerTick, float tick)
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || seconds <= 0f || damagePerTick <= 0) return;
            HermioneBurn have;
            if (Active.TryGetValue(npc, out have) && have != null)
            {
                // A refire keeps the later end time and the higher damage, while tick and caster
                // stay unchanged. Example: a burn ending at 10 with damage 3, refired at 8 for 5
                // seconds with damage 2, now ends at 13 and keeps damage 3.
                have.until = Mathf.Max(have.until, Time.time + seconds);
                have.damage = Mathf.Max(have.damage, damagePerTick);
                return;
            }
            HermioneBurn b = new GameObject("MOD_W10Burn").AddComponent<HermioneBurn>();
            // Tick is held to at least 0.2 seconds, and the first damage lands one tick after
            // ignition, not at once.
            b.npc = npc; b.caster = caster; b.tick = Mathf.Max(0.2f, tick);
            b.next = Time.time + b.tick; b.until = Time.time + seconds; b.damage = damagePerTick;
            Active[npc] = b;
            // The round handlers destroy the burn, and OnDestroy unsubscribes them.
            RoundEvents.Started += b.Stop;
            RoundEvents.Ended += b.Stop;
        }

        /// <summary>
        /// The Unity null check skips a handler call that arrives after the object is already
        /// destroyed.
        /// </summary>
        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time > until)
            { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // next is set from the current time, not the previous next, so a late frame delays
            // later ticks instead of firing catch-up ticks.
            next = Time.time + tick;
            HermioneShared.Hit(npc, damage, Vector3.up, 0f, caster);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            HermioneBurn have;
            // The entry is removed only if it still refers to this instance.
            if (npc != null && Active.TryGetValue(npc, out have) && have == this) Active.Remove(npc);
        }
    }

    // A thrown prop breaks on a hard enough landing. Armed by the throw,
    // dropped when the short window closes or the prop is gone, and it fires once.
    internal class HermioneShatterOnLanding : MonoBehaviour
    {
        NetworkPhysicsPropDestroy prop;
        NetworkIdentity caster;
        int damage;
        float speed, until;
        bool done;

        public void Arm(NetworkPhysicsPropDestroy prop, NetworkIdentity caster, int damage, float speed, float seconds)
        {
            this.prop = prop; this.caster = caster; this.damage = damage;
            // done is reset so a re-armed component can break the prop again.
            this.speed = speed; this.until = Time.time + seconds; done = false;
            enabled = true;
        }

        void Update()
        {
            // Only this component is removed; the prop itself stays.
            if (Time.time > until || prop == null || prop.isDestroyed) Destroy(this);
        }

        void OnCollisionEnter(Collision c)
        {
            if (done || !NetworkServer.active || prop == null || prop.isDestroyed || c == null
                || c.collider == null || Time.time > until) return;
            // Gentle landings below the armed relative speed are ignored.
            if (c.relativeVelocity.magnitude < speed) return;
            if (Combat.IsPassable(c.collider, transform)) return;
            // done is set before damage, so a throw inside DamageProp is logged and cannot lead to
            // a second attempt. The component is removed either way.
            done = true;
            try { Combat.DamageProp(prop, damage, c.relativeVelocity.normalized, caster); }
            catch (System.Exception e) { Plugin.Log.LogWarning("Shatter on landing: " + e.Message); }
            Destroy(this);
        }
    }

    // Burn render. Keyed to a live NPC, duration clamped, torn down with it.
    internal class HermioneFlamesFx : MonoBehaviour
    {
        uint id;
        Transform target;
        float until;
        ParticleSystem fire;
        Color hot, deep;

        static readonly Dictionary<uint, HermioneFlamesFx> Active = new Dictionary<uint, HermioneFlamesFx>();

        public static void Attach(uint npcId, float seconds, Color hot, Color deep)
        {
            // Nothing is drawn without the shared line material or for id 0.
            if (Fx.LineMaterial == null || npcId == 0) return;
            Transform t = HermioneShared.TransformById(npcId);
            if (t == null) return;
            HermioneFlamesFx have;
            if (Active.TryGetValue(npcId, out have) && have != null)
            {
                // A refire only extends the end time; the colors stay as first set.
                have.until = Mathf.Max(have.until, Time.time + seconds);
                return;
            }
            HermioneFlamesFx f = new GameObject("MOD_W10Flames").AddComponent<HermioneFlamesFx>();
            f.id = npcId; f.target = t;
            // Only the first duration is clamped to 0.2–30 seconds; for example, 45 becomes 30.
            f.until = Time.time + Mathf.Clamp(seconds, 0.2f, 30f);
            f.hot = hot; f.deep = deep;
            f.fire = Fx.NewParticles(f.transform, "fire", 160, -0.6f);
            Active[npcId] = f;
        }

        void Update()
        {
            if (target == null || Time.time > until) { Destroy(gameObject); return; }
            NpcBehaviour npc = target.GetComponent<NpcBehaviour>();
            // Flames center on the NPC's center position when it has one, otherwise one unit above
            // the transform.
            Vector3 c = npc != null ? npc.CenterPosition : target.position + Vector3.up;
            // Three particles are emitted per frame, so density follows the frame rate. Offsets
            // stay within 0.45 units sideways and from 0.6 below to 0.3 above the center, and each
            // takes a random blend of the two colors.
            for (int i = 0; i < 3; i++)
            {
                Vector3 off = Random.insideUnitSphere * 0.45f; off.y = Random.Range(-0.6f, 0.3f);
                Fx.Emit(fire, c + off, Vector3.up * Random.Range(0.8f, 2f), Random.Range(0.12f, 0.3f),
                        Random.Range(0.25f, 0.5f), Color.Lerp(hot, deep, Random.value));
            }
        }

        void OnDestroy()
        {
            HermioneFlamesFx have;
            // Same guard as the burn: the entry is removed only when it is this instance.
            if (Active.TryGetValue(id, out have) && have == this) Active.Remove(id);
        }
    }
}
