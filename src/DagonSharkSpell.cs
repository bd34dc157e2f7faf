using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Great White Shark: a shark surfaces under the nearest monster (one in sight first, then any in
    /// range), bites it and, with drag on, carries it to a spot two metres from the caster. With no
    /// monster in range the nearest breakable object takes the bite and is thrown towards the caster.
    /// With nothing in range the charge is returned.
    /// </summary>
    public class DagonSharkSpell : Spell
    {
        private const int SharkOutFx = Fx.DagonSharkCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Range is clamped to 3..60 m, so a zero, negative or huge config value still
                // gives a usable search.
                float range = Mathf.Clamp(Cfg.SharkRange.Value, 3f, 60f);
                Vector3 me = casterPawn.transform.position;

                // What she goes for, in order: a monster you can see, then any monster in range,
                // then the nearest breakable object.
                NpcBehaviour npc = PickMonster(me, range, true) ?? PickMonster(me, range, false);
                if (npc != null)
                {
                    // The floor probe starts half a metre above the monster's feet so a monster
                    // standing on the ground still finds the floor under it.
                    Vector3 pool = Combat.FloorBelow(npc.transform.position + Vector3.up * 0.5f, null, 3f);
                    Vector3 dest = npc.transform.position;
                    // dest stays at the monster's own position when drag is off or no drag spot
                    // exists; the runner then only holds it.
                    bool dragOk = Cfg.SharkDrag.Value && DragSpot(npc, out dest);
                    new GameObject("MOD_DagonShark").AddComponent<DagonSharkRunner>().InitMonster(NetworkcasterIdentity, casterPawn, npc, pool, dragOk, dest);
                    // The rotation carries no rotation here, only data: x is the victim netId, y
                    // is 0 for drag, 1 for no drag.
                    RpcPlayEffect((SpellEffectType)SharkOutFx, pool, new Quaternion(npc.netId, dragOk ? 0f : 1f, 0f, 0f));
                    Plugin.Log.LogInfo("Shark: going for " + npc.name + (dragOk ? ", dragging it to you" : "") + ".");
                    return;
                }
                NetworkPhysicsPropDestroy prop = Combat.NearestBreakable(me + Vector3.up, range, false);
                if (prop != null)
                {
                    Vector3 pool = Combat.FloorBelow(Transmute.BoundsOf(prop.gameObject).center + Vector3.up * 0.3f, null, 4f);
                    new GameObject("MOD_DagonShark").AddComponent<DagonSharkRunner>().InitObject(NetworkcasterIdentity, casterPawn, prop, pool);
                    // Kind 2 in y tells clients the bite is on an object, not a monster.
                    RpcPlayEffect((SpellEffectType)SharkOutFx, pool, new Quaternion(prop.netId, 2f, 0f, 0f));
                    Plugin.Log.LogInfo("Shark: no monsters, going for " + prop.name + ".");
                    return;
                }
                // Nothing to bite, so the charge spent on this cast is given back, at least one
                // and never above MaxCharges.
                SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Shark: no monster or breakable object in range, charge returned.");
            }
            catch (Exception e) { Plugin.Log.LogError("Shark failed: " + e); }
        }

        /// <summary>Closest unprotected monster within range; with needSight, monsters behind a wall
        /// are skipped.</summary>
        private NpcBehaviour PickMonster(Vector3 me, float range, bool needSight)
        {
            NpcBehaviour best = null;
            float bestD = float.MaxValue;
            Vector3 eye = me + Vector3.up * 1.2f;
            foreach (NpcBehaviour npc in Combat.FindEnemies(me, range))
            {
                if (npc == null || npc.netIdentity == null || Combat.IsProtectedNpc(npc)) continue;
                float d = (npc.transform.position - me).sqrMagnitude;
                // The distance check runs before the sight test, so the wall raycast is only paid
                // for monsters closer than the best so far.
                if (d >= bestD) continue;
                // Sight is tested from roughly eye height to the monster's centre, ignoring both
                // bodies so they do not count as walls.
                if (needSight && Combat.BlockedByWall(eye, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
                bestD = d;
                best = npc;
            }
            return best;
        }

        /// <summary>Spot on the NavMesh two metres from the caster towards the monster, where the drag
        /// ends; false when the monster is already close or no usable spot is found.</summary>
        private bool DragSpot(NpcBehaviour npc, out Vector3 dest)
        {
            dest = npc.transform.position;
            Vector3 anchor = casterPawn.transform.position;
            Vector3 mp = npc.transform.position;
            Vector3 away = anchor - mp;
            // Only horizontal distance counts; height is left to the NavMesh sample at the end.
            away.y = 0f;
            float d = away.magnitude;
            // Within 3.2 m there is nothing worth dragging: the spot two metres out would be less
            // than 1.2 m from the monster.
            if (d < 3.2f) return false;
            away /= d;
            Vector3 spot = anchor - away * 2f;
            // A wall in the way: stop short of it instead of pulling the monster through it.
            if (Combat.BlockedByWall(mp + Vector3.up, spot + Vector3.up, casterPawn.transform, npc.transform))
            {
                // Free distance along the path is capped at d - 2, the length up to the spot
                // beside the caster.
                float clear = Combat.FreeDistance(mp + Vector3.up, away, d - 2f, 0.4f, casterPawn.transform);
                // Stops 0.8 m before the wall so the monster's body does not end up inside it; if
                // the wall is closer, the spot stays on the monster.
                spot = mp + away * Mathf.Max(0f, clear - 0.8f);
                spot.y = mp.y;
            }
            // A move under 1.5 m (2.25 is 1.5 squared) is treated as no drag.
            if ((spot - mp).sqrMagnitude < 2.25f) return false;
            if (!NavMesh.SamplePosition(spot, out NavMeshHit nav, 2.5f, NavMesh.AllAreas)) return false;
            // Rejects a NavMesh hit on another floor, more than 2.5 m above or below the intended
            // spot.
            if (Mathf.Abs(nav.position.y - spot.y) > 2.5f) return false;
            dest = nav.position;
            return true;
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == (SpellEffectType)SharkOutFx)
            {
                // packet: x = victim netId, y = 0 drag / 1 no drag / 2 object.
                Transform anchor = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                Vector3 at = position;
                // netId and kind travel as floats and are rounded back; large netIds lose
                // precision as floats.
                int victim = Mathf.RoundToInt(rotation.x);
                int kind = Mathf.RoundToInt(rotation.y);
                EventReference impact = spellData != null ? spellData.impactEvent : default;
                Fx.DagonShark(anchor, at, (uint)victim, kind, impact);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// One shark bite (server only). At <see cref="BiteAt"/> the monster is hit, held and, with drag on,
    /// moved smoothly from where it stood to the drag spot; an object is damaged and thrown towards the
    /// caster instead. On destroy a dragged monster is put on the drag spot and released.
    /// </summary>
    internal class DagonSharkRunner : MonoBehaviour
    {
        /// <summary>
        /// Seconds from spawn: bite at 0.45, drag from 0.55 to 1.35 (0.55 + 0.8); 0.55 is also the
        /// hold without drag.
        /// </summary>
        public const float BiteAt = 0.45f;
        public const float DragFrom = 0.55f;
        public const float DragTime = 0.8f;
        public const float HoldNoDrag = 0.55f;
        public const float ObjectDiveAt = 0.95f;

        private Mirror.NetworkIdentity caster;     // may be gone by the time the shark bites
        private Pawn casterPawn;
        private NpcBehaviour npc;
        private NetworkPhysicsPropDestroy prop;    // null for a monster run
        private Vector3 pool;
        private bool drag;
        private Vector3 dest;
        private Vector3 startPos;
        private string key;
        private float t;
        private bool bitten;
        private bool released;

        public void InitMonster(Mirror.NetworkIdentity caster, Pawn casterPawn, NpcBehaviour npc, Vector3 pool, bool drag, Vector3 dest)
        {
            this.caster = caster;
            this.casterPawn = casterPawn;
            this.npc = npc;
            this.pool = pool;
            this.drag = drag;
            this.dest = dest;
            // The key ties the hold to this one runner, so releasing it leaves other holds on the
            // same monster untouched.
            key = "DagonShark#" + GetInstanceID();
        }

        public void InitObject(Mirror.NetworkIdentity caster, Pawn casterPawn, NetworkPhysicsPropDestroy prop, Vector3 pool)
        {
            this.caster = caster;
            this.casterPawn = casterPawn;
            this.prop = prop;
            this.pool = pool;
            key = "DagonShark#" + GetInstanceID();
        }

        private void Update()
        {
            // Runs on the server only; if the server stops, the runner removes itself and
            // OnDestroy skips the final move.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            try
            {
                if (!bitten && t >= BiteAt) Bite();
                // The steps below only apply after the bite.
                if (!bitten) return;
                // An object run has no npc, so it ends here on the first frame after the bite; the
                // throw needs no further steering.
                if (npc == null) { Destroy(gameObject); return; }
                if (npc.IsKilled) { Destroy(gameObject); return; }
                if (!drag)
                {
                    // Without drag the monster is held until 1.1 s; destroying the runner releases
                    // it.
                    if (t >= 1.1f) Destroy(gameObject);
                    return;
                }
                if (t < DragFrom) return;
                float k = Mathf.Clamp01((t - DragFrom) / DragTime);
                // Smoothstep: 0 and 1 at the ends with zero speed, e.g. k = 0.5 gives 0.5 and k =
                // 0.25 gives 0.15625.
                float eased = k * k * (3f - 2f * k);
                Move(Vector3.Lerp(startPos, dest, eased));
                if (k >= 1f) Destroy(gameObject);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Shark failed: " + e);
                Destroy(gameObject);
            }
        }

        /// <summary>The bite: damage and hold on a monster (plus a small smash around the pool), or
        /// damage on an object and a throw that lands it next to the caster.</summary>
        private void Bite()
        {
            bitten = true;
            // Push points from the pool to the caster; without a caster it falls back to world
            // forward.
            Vector3 push = casterPawn != null ? DomainHelpers.Flat(casterPawn.transform.position - pool) : Vector3.forward;
            int propDmg = Mathf.Max(0, Cfg.SharkPropDamage.Value);
            if (npc != null)
            {
                if (npc.IsKilled) return;
                startPos = npc.transform.position;
                // The hold lasts 3.9 s as a safety limit; if the hold is refused, the monster is
                // not dragged.
                if (!NpcHold.Add(npc, key, 3.9f)) drag = false;
                npc.OnHit(Mathf.Max(0, Cfg.SharkDamage.Value), push, true, caster);
                npc.CollisionHitThisFrame = true;
                // Objects near the pool take half the object damage (integer division, so 1
                // becomes 0).
                if (propDmg > 0) Combat.SmashObjects(caster, pool + Vector3.up * 0.6f, 1.6f, propDmg / 2, 6f);
                return;
            }
            if (prop == null || prop.isDestroyed) return;
            Combat.DamageProp(prop, propDmg, push * 3f, caster);
            // The damage may have destroyed the object, so it is checked again before the throw.
            if (prop == null || prop.isDestroyed || casterPawn == null) return;
            Rigidbody rb = prop.GetComponent<Rigidbody>();
            if (rb == null) rb = prop.GetComponentInChildren<Rigidbody>();
            // A kinematic body ignores velocity, so there is nothing to throw.
            if (rb == null || rb.isKinematic) return;
            Vector3 me = casterPawn.transform.position;
            Vector3 away = rb.position - me;
            away.y = 0f;
            // Horizontal offset to a point two metres from the caster on the object's side; on top
            // of the caster, it uses the caster's facing.
            Vector3 flat = me + (away.sqrMagnitude > 0.01f ? away.normalized : DomainHelpers.Flat(casterPawn.transform.forward)) * 2f - rb.position;
            flat.y = 0f;
            // Covers the offset in DragTime, at most 6.5 m/s, so far objects fall short instead of
            // flying fast.
            Vector3 vel = Vector3.ClampMagnitude(flat / DragTime, 6.5f);
            // Upward speed that returns to the same height in DragTime: with gravity 9.81 and 0.8
            // s this is about 3.9, kept between 2 and 4.
            float lift = 0.5f * -Physics.gravity.y * DragTime;
            rb.linearVelocity = vel + Vector3.up * Mathf.Clamp(lift, 2f, 4f);
            rb.angularVelocity = UnityEngine.Random.insideUnitSphere * 3f;
        }

        private void Move(Vector3 p)
        {
            if (npc == null) return;
            // Both the transform and the rigidbody are set so physics does not pull the monster
            // back to its old spot.
            npc.transform.position = p;
            Rigidbody rb = npc.Rigidbody;
            if (rb == null) return;
            rb.position = p;
            if (!rb.isKinematic)
            {
                // Velocity is zeroed only on a non-kinematic body; the drag moves the monster
                // outright each frame.
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
        }

        private void Release()
        {
            if (released) return;
            released = true;
            if (npc != null) NpcHold.Release(npc, key);
        }

        private void OnDestroy()
        {
            if (!NetworkServer.active) return;
            try
            {
                // Puts a dragged monster on the spot even if the runner ends early or the frame
                // skipped the last step; never after release.
                if (drag && bitten && npc != null && !npc.IsKilled && !released) Move(dest);
            }
            catch (Exception) { }
            // Release runs even if the move throws, so the hold never outlives the runner.
            Release();
        }
    }
}
