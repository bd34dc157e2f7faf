/*
 * Provides helpers shared by the Malfoy spells, plus two of those spells with their server-side
 * components. MalfoyShared refunds through BellatrixShared, asks the NavMesh for a path between
 * two points, and moves a position a fixed distance along such a path. MalfoyEverteSpell finds the
 * target under the crosshair and strikes an enemy or player, or launches a non-kinematic rigidbody
 * and may arm MalfoyShatterOnImpact on it. With no target it refunds. MalfoySerpentSpell refunds
 * unless MalfoySerpentRunner finds a monster in range; otherwise it spawns the runner and sends
 * spawn, move, bite and gone effects tagged with one id.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Shared pieces for the Malfoy spells: the refund for a cast that found nothing,
    /// a walking path over the NavMesh, and a step along such a path.
    /// </summary>
    static class MalfoyShared
    {
        /// <summary>Nothing was targeted, so the charge is returned.</summary>
        public static void Refund(Spell spell, string what, string why)
            => BellatrixShared.Refund(spell, what, why);

        /// <summary>
        /// A real walking path between two points, asked of the NavMesh directly.
        /// Null when there is no path with at least two corners.
        /// </summary>
        public static Vector3[] Path(Vector3 from, Vector3 to)
        {
            // Both ends are snapped onto the NavMesh within 2.5 units. If sampling fails, the raw
            // point is kept.
            if (NavMesh.SamplePosition(from, out NavMeshHit a, 2.5f, NavMesh.AllAreas)) from = a.position;
            if (NavMesh.SamplePosition(to,   out NavMeshHit b, 2.5f, NavMesh.AllAreas)) to  = b.position;

            NavMeshPath path = new NavMeshPath();
            // A false CalculatePath result or fewer than two corners gives null, which StepAlong
            // treats as nothing to walk.
            if (!NavMesh.CalculatePath(from, to, NavMesh.AllAreas, path)) return null;
            if (path.corners == null || path.corners.Length < 2) return null;
            return path.corners;
        }

        /// <summary>
        /// Walk a fixed distance along a path and stop at its end. Returns where the mover
        /// now stands and advances <paramref name="index"/>.
        /// </summary>
        public static Vector3 StepAlong(Vector3[] corners, ref int index, Vector3 from, float step)
        {
            // Spends step across as many corners as it reaches. From (0,0,0) with corners (1,0,0)
            // and (3,0,0), index 0 and step 2, the first leg of 1 is walked whole and index
            // becomes 1. The remaining 1 then leaves the mover at (2,0,0).
            Vector3 pos = from;
            // Stops when the step is spent, the path is null or the last corner has been passed,
            // so the mover never goes past the end.
            while (step > 0.0001f && corners != null && index < corners.Length)
            {
                Vector3 next = corners[index];
                Vector3 leg = next - pos;
                float len = leg.magnitude;
                // A zero-length leg takes this branch, so the division below never sees a len of
                // 0.
                if (len <= step) { pos = next; step -= len; index++; }
                else { pos += (leg / len) * step; step = 0f; }
            }
            return pos;
        }
    }

    /// <summary>
    /// Idle — Everte Statum. Throws whatever is under the crosshair: an enemy is struck and
    /// knocked away, a player is struck, and a loose prop is hurled and may shatter on impact.
    /// </summary>
    public class MalfoyEverteSpell : Spell
    {
        public override bool IsInstantCast => true;

        const int Everte = Fx.MalfoyEverteCode;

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
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 dir);
                float range = Mathf.Clamp(Cfg.MalfoyEverteRange.Value, 3f, 60f);
                float force = Mathf.Clamp(Cfg.MalfoyEverteForce.Value, 0f, 80f);

                // Casts a 0.6 radius along the aim up to range. The result's NPC, player and
                // obstacle fields are checked below in that order.
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, dir, range, 0.6f);
                // The throw direction is the flat aim tilted up by 0.25, then normalised.
                Vector3 throwDir = (DomainHelpers.Flat(dir) + Vector3.up * 0.25f).normalized;

                uint targetId = 0;
                Vector3 at = hit.Point;

                if (hit.Npc != null && !hit.Npc.IsKilled)
                {
                    YAPYAP.NpcBehaviour npc = hit.Npc;
                    // Clear the stale hit flag so the throw lands.
                    npc.CollisionHitThisFrame = false;
                    // Protected NPCs take the damage but no knockback; others are pushed with
                    // twice the configured force.
                    Combat.HitNpc(npc, Mathf.Max(0, Cfg.MalfoyEverteEnemyDamage.Value), throwDir,
                        Combat.IsProtectedNpc(npc) ? 0f : force * 2f, NetworkcasterIdentity);
                    targetId = npc.netId;
                    at = npc.CenterPosition;
                }
                else if (hit.Player != null)
                {
                    // Players receive only player damage and the plain force; enemy and prop
                    // damage are passed as 0.
                    Combat.Strike(new Combat.Victim { Player = hit.Player, Point = hit.Point, Root = hit.Player.transform },
                        NetworkcasterIdentity, throwDir, 0,
                        Mathf.Max(0, Cfg.MalfoyEvertePlayerDamage.Value), 0, force);
                    targetId = hit.Player.netId;
                }
                else if (hit.Obstacle != null && hit.Obstacle.attachedRigidbody != null
                         && !hit.Obstacle.attachedRigidbody.isKinematic)
                {
                    Rigidbody rb = hit.Obstacle.attachedRigidbody;
                    Transform rbRoot = rb.transform;

                    YAPYAP.NetworkPhysicsPropDestroy prop = rbRoot.GetComponentInParent<YAPYAP.NetworkPhysicsPropDestroy>();
                    // A prop in an inventory or already destroyed is still thrown, but it is not
                    // armed to shatter.
                    if (prop != null && (prop.IsInInventory() || prop.isDestroyed)) prop = null;

                    // The speed is at least 2: force 10 gives 5.5, and force 2 gives 2.
                    rb.linearVelocity = throwDir * Mathf.Max(2f, force * 0.55f);
                    rb.angularVelocity = Random.onUnitSphere * 14f;

                    // A breakable prop may shatter when it strikes something hard in flight.
                    if (prop != null && Combat.IsBreakable(prop, Combat.BreakValuables))
                        (rb.gameObject.GetComponent<MalfoyShatterOnImpact>()
                            ?? rb.gameObject.AddComponent<MalfoyShatterOnImpact>())
                            .Arm(prop, NetworkcasterIdentity, 3f);

                    NetworkIdentity propId = rbRoot.GetComponentInParent<NetworkIdentity>();
                    // The prop's netId goes to clients with the effect, or 0 when no
                    // NetworkIdentity is found.
                    targetId = propId != null ? propId.netId : 0u;
                }
                else
                {
                    MalfoyShared.Refund(this, "Everte Statum", "nothing to throw under the crosshair");
                    return;
                }

                // Falls back to the eye position when no wand tip is available.
                Vector3 tip = PokeAim.WandTip(this, out Vector3 wandTip) ? wandTip : eye;
                // The tip position fills xyz, and the target netId fills w.
                RpcPlayEffect((SpellEffectType)Everte, at, new Quaternion(tip.x, tip.y, tip.z, targetId));
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Everte Statum failed: {ex}");
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Everte)
            {
                // Clients rebuild the start point from the sent tip, and round w back into the
                // target netId.
                Vector3 tip = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Fx.MalfoyEverte(tip, position, (uint)Mathf.RoundToInt(rotation.w),
                    spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Rides a thrown breakable prop for a few seconds and damages it when it strikes
    /// something hard enough.
    /// </summary>
    class MalfoyShatterOnImpact : MonoBehaviour
    {
        YAPYAP.NetworkPhysicsPropDestroy prop;
        NetworkIdentity caster;
        /// <summary>
        /// Time.time after which the component stops watching and removes itself.
        /// </summary>
        float until;
        /// <summary>
        /// Set on the first qualifying impact, so each arming damages the prop at most once.
        /// </summary>
        bool done;

        public void Arm(YAPYAP.NetworkPhysicsPropDestroy prop, NetworkIdentity caster, float seconds)
        {
            this.prop = prop;
            this.caster = caster;
            until = Time.time + seconds;
            done = false;
            // Re-enables the component, so Update runs again after a re-arm.
            enabled = true;
        }

        void Update()
        {
            // Destroy(this) removes only this component, not the prop.
            if (Time.time > until || prop == null || prop.isDestroyed) Destroy(this);
        }

        void OnCollisionEnter(Collision c)
        {
            if (done || !NetworkServer.active || prop == null || prop.isDestroyed || c == null || c.collider == null) return;
            // Checked here too, because a collision can arrive before Update has removed the
            // component.
            if (Time.time > until) return;                  // only while it is still in the air
            // The impact speed threshold is clamped to 0.5..50; slower contacts are ignored.
            if (c.relativeVelocity.magnitude < Mathf.Clamp(Cfg.MalfoyEverteShatterSpeed.Value, 0.5f, 50f)) return;
            // Contacts that Combat.IsPassable accepts do not count as hard impacts.
            if (Combat.IsPassable(c.collider, transform)) return;

            // Marked before the damage call, so an exception still prevents a second attempt.
            done = true;
            try
            {
                Combat.DamageProp(prop, Mathf.Max(0, Cfg.MalfoyEverteWallDamage.Value),
                    c.relativeVelocity.normalized, caster);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning($"Everte Statum shatter: {ex.Message}");
            }
            Destroy(this);
        }
    }

    /// <summary>
    /// Idle — Serpensortia. A snake summoned beside the caster that hunts nearby monsters
    /// for a while. With no monster near, the charge is returned.
    /// </summary>
    public class MalfoySerpentSpell : Spell
    {
        public override bool IsInstantCast => true;

        const int Serpent = Fx.MalfoySerpentSpawnCode;
        const int SerpentMove = Fx.MalfoySerpentMoveCode;
        const int Bite = Fx.MalfoySerpentBiteCode;
        const int SerpentGone = Fx.MalfoySerpentGoneCode;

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
                Vector3 pos = casterPawn.transform.position;
                float hunt = Mathf.Clamp(Cfg.MalfoySerpentHuntRadius.Value, 3f, 100f);

                // A null Nearest means no monster within the hunt radius, so the cast is refunded
                // before any snake is made.
                if (MalfoySerpentRunner.Nearest(pos, hunt, null) == null)
                {
                    MalfoyShared.Refund(this, "Serpensortia", "no monster near");
                    return;
                }

                PokeAim.Get(casterPawn, out _, out Vector3 aim);
                // Placement tries 1.3 units ahead along the flat aim, then the caster's own spot,
                // then the raw position if neither finds floor within 2 units.
                Vector3 spot = pos + DomainHelpers.Flat(aim) * 1.3f;
                if (!Decoys.OnFloor(spot, 2f, out Vector3 landed) && !Decoys.OnFloor(pos, 2f, out landed))
                    landed = pos;

                float seconds = Mathf.Clamp(Cfg.MalfoySerpentSeconds.Value, 1f, 60f);
                // This id ties the runner's later SvMove, SvBite and SvGone calls to the serpent
                // the spawn effect creates.
                int id = BellatrixShared.NewId();

                new GameObject("MOD_MalfoySerpent")
                    .AddComponent<MalfoySerpentRunner>()
                    .Init(this, NetworkcasterIdentity, landed, hunt, seconds, id);

                // Spawn data: the id, the lifetime and the aim's yaw in degrees.
                RpcPlayEffect((SpellEffectType)Serpent, landed,
                    new Quaternion(id, seconds, Quaternion.LookRotation(DomainHelpers.Flat(aim)).eulerAngles.y, 0));
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Serpensortia failed: {ex}");
            }
        }

        public void SvMove(int id, Vector3 at)
            => RpcPlayEffect((SpellEffectType)SerpentMove, at, new Quaternion(id, 0, 0, 0));

        public void SvBite(int id, Vector3 at)
            => RpcPlayEffect((SpellEffectType)Bite, at, new Quaternion(id, 0, 0, 0));

        public void SvGone(int id, Vector3 at)
            => RpcPlayEffect((SpellEffectType)SerpentGone, at, new Quaternion(id, 0, 0, 0));

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            // Every serpent effect carries its id in x, rounded back from float.
            int id = Mathf.RoundToInt(rotation.x);
            if (kind == Serpent)      { Fx.MalfoySerpent(id, position, rotation.y, rotation.z); return; }
            if (kind == SerpentMove)  { Fx.MalfoySerpentMove(id, position); return; }
            if (kind == Bite)         { Fx.MalfoySerpentBite(id, position, spellData != null ? spellData.impactEvent : default); return; }
            if (kind == SerpentGone)  { Fx.MalfoySerpentGone(id, position); return; }
            // Codes other than the four serpent effects go to the base handler.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
