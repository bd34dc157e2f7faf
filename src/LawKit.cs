// =================================================================
// Shared tools for spells added onto wand templates.
// Such spells all need the same plumbing: returning charges, identity lookups
// by netId, damaging with knockback, gathering victims that no wall hides, moving
// things, and picking the wand a spell is grafted onto. Having it here keeps those
// spell files about the actual gameplay.
// =================================================================
using System;
using System.Collections.Generic;
using Mirror;
using HarmonyLib;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    static class LawKit
    {
        // Per-process correlation ids for requests that need an answer from the owner.
        // Wraps long before it could collide.
        static int nextId = 1;
        /// <summary>
        /// Returns 1..100000 and then starts again at 1, so 0 is never handed out.
        /// </summary>
        public static int NewId()
        {
            int v = nextId;
            nextId = v >= 100000 ? 1 : v + 1;
            return v;
        }

        // ---------------------------------------------------------- charges & refunds

        /// <summary>Hand a spell's charge back — for spells that start a windup, can't
        /// perform, and escape through their own cleanup path.</summary>
        public static void Refund(Spell spell, string what, string why)
        {
            // A null spell is ignored without logging.
            if (spell == null) return;
            // Always returns at least one charge and never exceeds MaxCharges. With max 3, current
            // 2 and chargePerCast 2, the result is 3.
            spell.SetCurrentCharges(Mathf.Min(spell.MaxCharges,
                spell.currentCharges + Mathf.Max(1, spell.spellData != null ? spell.spellData.chargePerCast : 1)));
            Plugin.Log.LogInfo(what + ": " + why + ", charge returned.");
        }

        // ---------------------------------------------------------- identities

        public static NetworkIdentity Identity(uint id)
        {
            // A netId of 0 means no identity in Mirror.
            if (id == 0) return null;
            NetworkIdentity ni;
            // On a host the server table is read first. Pure clients only have the client table.
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(id, out ni)) return ni;
            if (NetworkClient.spawned.TryGetValue(id, out ni)) return ni;
            return null;
        }

        public static NpcBehaviour Npc(uint id)
        {
            NetworkIdentity ni = Identity(id);
            return ni != null ? ni.GetComponent<NpcBehaviour>() : null;
        }

        public static Pawn PawnOf(uint id)
        {
            NetworkIdentity ni = Identity(id);
            return ni != null ? ni.GetComponent<Pawn>() : null;
        }

        // ---------------------------------------------------------- damage

        /// <summary>Full hit on an NPC with a twist: <paramref name="stun"/>=false applies
        /// plain damage + knockback without going through Combat.HitNpc (a refreshable
        /// beam must not restart the stun itself). Protection rules via Combat.</summary>
        public static void Hit(NpcBehaviour npc, int damage, Vector3 dir, float force, NetworkIdentity caster, bool stun = true)
        {
            // Null or already killed NPCs are ignored.
            if (npc == null || npc.IsKilled) return;
            npc.CollisionHitThisFrame = false;   // the attack frame's contact hit must not count

            // A zero direction would not normalize, so it falls back to straight up.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector3.up;
            dir.Normalize();

            // Protected NPCs still go through the hit, just with no knockback.
            if (Combat.IsProtectedNpc(npc)) force = 0f;

            // The stun path hands the whole hit to Combat and skips the manual steps below.
            if (stun) { Combat.HitNpc(npc, Mathf.Max(0, damage), dir, force, caster); return; }

            if (force > 0f) npc.AddForce(dir * force);
            // Negative damage is clamped to 0 on both paths.
            npc.OnHit(Mathf.Max(0, damage), dir, false, caster);
            npc.CollisionHitThisFrame = true;    // don't punish the body's own collider contact
        }

        /// <summary>Three-way hit (NPC / player / prop) with the right damages and the
        /// right knockback — used by speeding projectiles and sweeps that land on several
        /// things in one frame.</summary>
        public static bool Strike(Combat.Victim v, NetworkIdentity caster, Vector3 dir,
            int npcDamage, int playerDamage, int propDamage, float force)
        {
            if (v == null) return false;
            if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;  // the contact hit must not count
            return Combat.Strike(v, caster, dir, npcDamage, playerDamage, propDamage, force);
        }

        // ---------------------------------------------------------- forced movement

        /// <summary>Put an NPC at a point, its body included, and stop the body if it
        /// is not kinematic.</summary>
        public static void MoveNpc(NpcBehaviour npc, Vector3 p)
        {
            if (npc == null) return;
            // Transform and body are both set, so the physics step does not carry the old position
            // forward.
            npc.transform.position = p;
            Rigidbody rb = npc.Rigidbody;
            if (rb == null) return;
            rb.position = p;
            // Velocity is only written on dynamic bodies. This clears motion left over from before
            // the move.
            if (!rb.isKinematic)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
        }

        // ---------------------------------------------------------- gathering

        /// <summary>Cast victims along a line, minus anything a WALL hides: the capsule test
        /// can report a body behind a wall, so sight always wins.</summary>
        public static List<Combat.Victim> Along(NetworkIdentity caster, Vector3 a, Vector3 b, float radius)
        {
            List<Combat.Victim> list = Combat.GatherCapsule(caster, a, b, radius, Combat.BreakValuables);
            Transform root = caster != null ? caster.transform : null;
            // Sight is tested from the line's start a to each victim, not from the nearest point
            // on the line. Null entries are dropped too.
            list.RemoveAll(v => v == null || Combat.BlockedByWall(a, v.Point, root, v.Root));
            return list;
        }

        /// <summary>Cast victims in an explosion, minus anything a WALL hides — the sphere
        /// gather measures point-to-point, so the far side of a thin wall would count.</summary>
        public static List<Combat.Victim> Around(NetworkIdentity caster, Vector3 center, float radius)
        {
            List<Combat.Victim> list = Combat.GatherSphere(caster, center, radius, Combat.BreakValuables);
            Transform root = caster != null ? caster.transform : null;
            // Sight is tested from the explosion centre to each victim's point.
            list.RemoveAll(v => v == null || Combat.BlockedByWall(center, v.Point, root, v.Root));
            return list;
        }

        /// <summary>Living NPCs inside a radius, wall-filtered from the centre.</summary>
        public static List<NpcBehaviour> Monsters(Vector3 center, float radius, Transform casterRoot)
        {
            List<NpcBehaviour> list = new List<NpcBehaviour>();
            foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
            {
                if (npc == null || npc.IsKilled) continue;
                // Sight is tested to the NPC's centre rather than its pivot.
                if (Combat.BlockedByWall(center, npc.CenterPosition, casterRoot, npc.transform)) continue;
                list.Add(npc);
            }
            return list;
        }

        /// <summary>How far along (from -> to) the path goes before a wall cuts in, less
        /// a margin — used to shrink stabs to the wall face so they can't ram through
        /// brickwork. A locked door on the way caps the run at half its length.</summary>
        public static Vector3 ClearTo(Vector3 from, Vector3 to, float radius, float margin, Transform root)
        {
            Vector3 d = to - from;
            float len = d.magnitude;
            // Paths under 0.05 return the start, which avoids dividing by a near-zero length.
            if (len < 0.05f) return from;

            float free = Combat.FreeDistance(from, d / len, len, radius, root);
            if (Combat.LockedDoorBetween(from, to)) free = Mathf.Min(free, len * 0.5f);
            // The result always lies between from and to. With len 10, free 4 and margin 0.5 it
            // lands 3.5 along. A locked door with free 8 caps it at 5, giving 4.5.
            return from + d / len * Mathf.Max(0f, Mathf.Min(len, free - margin));
        }
        // ---------------------------------------------------------- targets

        /// <summary>The teammate (a living Pawn without an AI follower) under the caster's
        /// aim within reach, or null.</summary>
        public static Pawn AimedTeammate(Pawn caster, NetworkIdentity wand, float range)
        {
            if (caster == null) return null;
            // Aims from PokeAim's origin and direction, with a 0.4 cast radius.
            PokeAim.Get(caster, out Vector3 origin, out Vector3 dir);
            Combat.TargetHit h = Combat.CastForTarget(caster.netIdentity, wand, origin, dir, range, 0.4f);
            Pawn p = h.Player != null ? h.Player.GetComponentInParent<Pawn>() : null;
            // Excludes the caster, the dead and any pawn carrying an AI follower.
            if (p == null || p == caster || p.IsDead || p.GetComponent<PawnAIFollower>() != null) return null;
            return p;
        }

        /// <summary>Living players within a radius.</summary>
        public static IEnumerable<Pawn> PlayersNear(Vector3 center, float radius)
        {
            // Lazily enumerated, so the player list is read when the caller iterates.
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (p == null || p.IsDead) continue;
                // Compares squared distances measured from each pawn's transform position.
                if ((p.transform.position - center).sqrMagnitude > radius * radius) continue;
                yield return p;
            }
        }

        // ---------------------------------------------------------- wands

        /// <summary>Adds ONE new spell component to a wand template, exactly like
        /// Catalog.Add but typed — and registers its runtime data in the shared store
        /// (the store is what casting/UI reads back).</summary>
        public static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, string[] donors,
            string name, string key, int charges, float recharge,
            SpellData impactFrom = null, bool secret = false) where T : Spell
        {
            T comp = tpl.AddComponent<T>();
            // Data comes from the first donor the catalog finds, else the fallback. It is cloned
            // and stripped of visuals before use.
            SpellData sd = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(donors) ?? fallback, name, key, charges, recharge, 1f));
            // The impact event is only copied when impactFrom has a non-null one.
            if (impactFrom != null && !impactFrom.impactEvent.IsNull)
                sd.impactEvent = impactFrom.impactEvent;
            comp.spellData = sd;
            comp.isSecret = secret;
            // Registered under typeof(T), which is what casting and UI read back.
            SpellDataStore.Set(typeof(T), sd);
            return comp;
        }

        /// <summary>The wand a new effect spell is grafted onto: the first of <paramref name="names"/>
        /// whose prefab carries an upstream voice spell; else the plain push wand.</summary>
        public static GameObject Base(Catalog catalog, params string[] names)
        {
            // Names are tried in order. Missing prefabs and wands whose spell is not a VoiceSpell
            // are skipped.
            foreach (string n in names)
            {
                var wp = catalog.PrefabNamed(n);
                if (wp == null) continue;
                var nw = wp.GetComponent<NetworkPuppetWandProp>();
                if (nw != null && nw.Spell is VoiceSpell) return wp;   // upstream voice spell
            }
            // Used when no name matched.
            return catalog.WandWith<PushSpell>(null);
        }

        // ---------------------------------------------------------- effects

        /// <summary>A scripted explosion at a point: the game's explosion VFX spawned via
        /// VfxManager (when game effects are on) plus the explosion sound.</summary>
        public static void Boom(Vector3 at, float lifetime = 4f)
        {
            try
            {
                // The VFX depends on the config flag and loaded parts, but the sound plays
                // regardless. Any failure is logged, never thrown.
                if (Cfg.GameEffects.Value && GameParts.ExplosionVfx != null && VfxManager.Instance != null)
                    VfxManager.Instance.SpawnVfx(GameParts.ExplosionVfx, at, Quaternion.identity, null, lifetime);
                Fx.PlaySound(GameParts.ExplosionSfx, at);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Explosion effect failed: " + e.Message); }
        }
    }

    // ---------------------------------------------------------- delayed action

    /// <summary>Run an action after a delay. Destroys itself at round start/end
    /// (RoundEvents); the action is cleared on kill so it can never fire stale logic.</summary>
    class LawKitLater : MonoBehaviour
    {
        Action act;
        float at;

        public static void Run(float delay, Action act)
        {
            if (act == null) return;
            // A non-positive delay runs the action at once, on the caller's stack and outside the
            // try/catch below.
            if (delay <= 0f) { act(); return; }
            var go = new GameObject("MOD_W15Later");
            var l = go.AddComponent<LawKitLater>();
            l.act = act;
            l.at = Time.time + delay;
            // Either round event kills a pending action.
            RoundEvents.Started += l.Kill;
            RoundEvents.Ended += l.Kill;
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so act is cleared first to stop Update
        /// firing it in the same frame. The null check covers a handler firing after destruction.
        /// </summary>
        void Kill() { act = null; if (this != null) Destroy(gameObject); }

        void Update()
        {
            if (Time.time < at) return;
            // The action is taken and cleared before the call, so it runs at most once.
            Action a = act; act = null;
            try { if (a != null) a(); }
            catch (Exception e) { Plugin.Log.LogWarning("A delayed spell step failed: " + e.Message); }
            // The object is destroyed even if the action threw.
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            // These are static events, so they would otherwise keep calling Kill on a destroyed
            // component.
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // ---------------------------------------------------------- drag follower

    /// <summary>Drives the local player's body toward a point — stops on arrival, when
    /// stuck, on death or when the time runs out; keeps the player invulnerable meanwhile.</summary>
    class LawKitMover : MonoBehaviour
    {
        Pawn pawn;
        Rigidbody body;
        ControllerMovementComponent movement;
        Vector3 target, endVelocity;
        float speed, until, stuckFor;
        Vector3 lastPos;

        public static void Begin(Pawn pawn, Vector3 target, float speed, float maxTime, Vector3 endVelocity = default(Vector3))
        {
            // Only the local player's own pawn is driven.
            if (pawn == null || !pawn.isLocalPlayer) return;
            // An existing mover is reused, so a second Begin retargets instead of stacking.
            LawKitMover mv = pawn.GetComponent<LawKitMover>() ?? pawn.gameObject.AddComponent<LawKitMover>();
            mv.pawn = pawn;
            mv.body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            mv.movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
            mv.target = target;
            // Speed is clamped to 2–80 and the duration to 0.1–5 s.
            mv.speed = Mathf.Clamp(speed, 2f, 80f);
            mv.until = Time.time + Mathf.Clamp(maxTime, 0.1f, 5f);
            mv.stuckFor = 0f;
            mv.lastPos = pawn.transform.position;
            mv.endVelocity = endVelocity;
            mv.enabled = true;
            // Invulnerability covers the unclamped maxTime plus 1.5 s: maxTime 3 gives 4.5 s. Safe
            // caps it at 8.
            Safe(pawn, maxTime + 1.5f);
        }

        public static void Safe(Pawn pawn, float seconds)
        {
            // Only ever extends the invulnerable window, never shortens it.
            if (pawn != null && pawn.Hurtbox != null)
                pawn.Hurtbox.InvulnerableTime = Mathf.Max(pawn.Hurtbox.InvulnerableTime, Time.time + Mathf.Clamp(seconds, 0.1f, 8f));
        }

        public static void Launch(Pawn pawn, Vector3 velocity, float safeSeconds)
        {
            if (pawn == null || !pawn.isLocalPlayer || pawn.ControllerStateMachine == null) return;
            Rigidbody rb = pawn.ControllerStateMachine.Rigidbody;
            // Kinematic bodies can't take a velocity, so launching is skipped.
            if (rb == null || rb.isKinematic) return;
            rb.linearVelocity = velocity;
            try
            {
                var mc = pawn.ControllerStateMachine.MoveJumpState != null ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
                if (mc != null)
                {
                    // The movement goal matches the launch horizontally, and the body is
                    // ungrounded when sent upward by more than 0.5.
                    mc._goalVel = new Vector3(velocity.x, 0f, velocity.z);
                    if (mc._groundingComponent != null && velocity.y > 0.5f) mc._groundingComponent.ForceUngrounded();
                }
            }
            catch (Exception) { }
            // The grace window still applies even if the movement-component step failed.
            Safe(pawn, safeSeconds);
        }

        public static bool Moving(Pawn pawn)
        {
            LawKitMover mv = pawn != null ? pawn.GetComponent<LawKitMover>() : null;
            return mv != null && mv.enabled;
        }

        void Stop(bool arrived)
        {
            try
            {
                // On arrival the requested end velocity is applied. Any other stop halts the body.
                if (body != null && !body.isKinematic) body.linearVelocity = arrived ? endVelocity : Vector3.zero;
                if (movement != null) movement._goalVel = arrived ? new Vector3(endVelocity.x, 0f, endVelocity.z) : Vector3.zero;
            }
            catch (Exception) { }
            // Removes only this component. The pawn stays.
            Destroy(this);
        }

        void FixedUpdate()
        {
            if (pawn == null || body == null || pawn.IsDead || Time.time >= until) { Stop(false); return; }
            // A body that turned kinematic is left untouched.
            if (body.isKinematic) { Destroy(this); return; }

            Vector3 pos = body.position;
            Vector3 delta = target - pos;
            float dist = delta.magnitude;
            // Within 0.5 of the target counts as arrived.
            if (dist < 0.5f) { Stop(true); return; }

            // Moving under 0.02 in a fixed step counts as stuck. After 0.2 s in a row, about 10
            // steps at 50 Hz, the drag ends.
            if ((pos - lastPos).sqrMagnitude < 0.0004f) stuckFor += Time.fixedDeltaTime; else stuckFor = 0f;
            lastPos = pos;
            if (stuckFor > 0.2f) { Stop(false); return; }

            // Speed is capped so one step can't overshoot. At dist 0.6 and step 0.02 the cap is
            // 30.
            Vector3 v = (delta / dist) * Mathf.Min(speed, dist / Time.fixedDeltaTime);
            body.linearVelocity = v;
            try
            {
                if (movement != null)
                {
                    movement._goalVel = new Vector3(v.x, 0f, v.z);
                    if (movement._groundingComponent != null && Mathf.Abs(v.y) > 0.5f) movement._groundingComponent.ForceUngrounded();
                }
            }
            catch (Exception) { movement = null; }
            // Cancels gravity so the path toward the target stays straight.
            if (body.useGravity) body.AddForce(-Physics.gravity, ForceMode.Acceleration);
        }
    }
}
