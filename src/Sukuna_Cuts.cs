using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Shared cutting for the Sukuna route: find what lies under a shape, strike
    /// it, and refresh the per-frame latch so a cut that arrives right after
    /// another hit is not eaten.
    /// </summary>
    internal static class SukunaCuts
    {
        /// <summary>
        /// Clear the NPC's per-frame collision latch, so a cut that follows
        /// another hit in the same frame still lands.
        /// </summary>
        public static void Fresh(Combat.Victim v)
        {
            if (v != null && v.Npc != null) v.Npc.CollisionHitThisFrame = false;
        }

        public static void Fresh(Vector3 center, float radius)
        {
            // Clears every enemy near a point, for area hits that have no victim list.
            IEnumerable<NpcBehaviour> enemies = Combat.FindEnemies(center, radius);
            foreach (NpcBehaviour e in enemies)
            {
                if (e != null) e.CollisionHitThisFrame = false;
            }
        }

        /// <summary>
        /// Cut everything within a radius of the a-b segment. Returns how many
        /// things were hit.
        /// </summary>
        public static int CutLine(NetworkIdentity caster, Vector3 a, Vector3 b, float radius,
            int npcDamage, int playerDamage, int propDamage, float force)
        {
            int hit = 0;
            Vector3 along = b - a;
            // A zero-length segment falls back to forward, so Normalize never yields a zero
            // direction.
            if (along.sqrMagnitude < 0.0001f) along = Vector3.forward;
            along.Normalize();
            IEnumerable<Combat.Victim> victims = Combat.GatherCapsule(caster, a, b, radius, Combat.BreakValuables);
            foreach (Combat.Victim v in victims)
            {
                Vector3 across = Vector3.Cross(along, Vector3.up);
                // Aiming straight up or down makes the cross product zero, so right is used as the
                // side instead.
                if (across.sqrMagnitude < 0.0001f) across = Vector3.right;
                // For a level aim the vector before normalising is 0.6 along, ±0.4 to a random
                // side and 0.25 up; after normalising it is about 0.79, 0.52 and 0.33, so victims
                // fly mostly forward and a little aside.
                Vector3 dir = (along * 0.6f + across.normalized * (Random.value < 0.5f ? -0.4f : 0.4f) + Vector3.up * 0.25f).normalized;
                // Cleared before every strike, so a victim already hit this frame still takes the
                // cut.
                Fresh(v);
                // Only strikes that report true are counted.
                if (Combat.Strike(v, caster, dir, npcDamage, playerDamage, propDamage, force)) hit++;
            }
            return hit;
        }
    }

    // ---------------------------------------------------------------------------
    // DISMANTLE: a straight cut along where the caster aims.
    //
    // The cut runs out to the first wall or to the range, and everything within
    // its width is struck. With a wall right in front of the caster there is
    // nothing to cut, and the charge is given back.
    // ---------------------------------------------------------------------------

    public class SukunaDismantleSpell : Spell
    {
        const int DismantleEffect = Fx.SukunaDismantleCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            // The base call spends the charge first; the wall case below adds it back.
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);

                float range = Mathf.Clamp(Cfg.SukunaDismantleRange.Value, 3f, 150f);
                float dist = Combat.FreeDistance(origin, dir, range, 0.15f, casterPawn.transform);
                // The cut starts 0.6 m out, so anything under 0.7 m would leave at most 0.1 m to
                // cut.
                if (dist < 0.7f)
                {
                    // A wall in your face: nothing to cut, and no charge spent.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Dismantle: a wall is right in front of you, charge returned.");
                    return;
                }

                Vector3 end = origin + dir * dist;
                Vector3 begin = origin + dir * 0.6f;
                int hit = SukunaCuts.CutLine(NetworkcasterIdentity, begin, end,
                    Mathf.Clamp(Cfg.SukunaDismantleWidth.Value, 0.2f, 4f),
                    Mathf.Max(0, Cfg.SukunaDismantleEnemyDamage.Value),
                    Mathf.Max(0, Cfg.SukunaDismantlePlayerDamage.Value),
                    Mathf.Max(0, Cfg.SukunaDismantlePropDamage.Value),
                    Mathf.Max(0f, Cfg.SukunaDismantleForce.Value));

                // The start of the cut rides in the rotation, the caster's netId in w.
                RpcPlayEffect((SpellEffectType)DismantleEffect, end, new Quaternion(begin.x, begin.y, begin.z, (uint)casterPawn.netId));
                Plugin.Log.LogInfo($"Dismantle: {dist:0}m cut, {hit} thing(s) hit.");
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Dismantle failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == DismantleEffect)
            {
                Pawn caster = Who.Named(rotation.w);
                Vector3 a = new Vector3(rotation.x, rotation.y, rotation.z);
                Vector3 b = position;
                Fx.SukunaDismantle(a, b, spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                // Only the casting player's own client gets the grey screen effect.
                if (caster != null && caster.isLocalPlayer)
                    SukunaGreyFx.Play(Cfg.SukunaGreySeconds.Value);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ---------------------------------------------------------------------------
    // CLEAVE: everything in a sphere around you, at once.
    //
    // Each thing caught is struck and pushed outward from the caster. Walls do
    // not stop it unless the through-walls setting is turned off, in which case
    // only what the caster can see is cut.
    // ---------------------------------------------------------------------------

    public class SukunaCleaveSpell : Spell
    {
        const int CleaveEffect = Fx.SukunaCleaveCode;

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
                float radius = Mathf.Clamp(Cfg.SukunaCleaveRadius.Value, 1f, 30f);
                Vector3 center = casterPawn.transform.position;
                // Gathering and the wall test start 1.1 m above the feet; the push direction is
                // measured from the feet.
                Vector3 eye = center + Vector3.up * 1.1f;

                int hit = 0;
                IEnumerable<Combat.Victim> cleaveVictims = Combat.GatherSphere(NetworkcasterIdentity, eye,
                    radius, Combat.BreakValuables);
                foreach (Combat.Victim v in cleaveVictims)
                {
                    // Unless cutting through walls, skip what a wall hides from the caster.
                    if (!Cfg.SukunaCleaveThroughWalls.Value
                        && Combat.BlockedByWall(eye, v.Point, casterPawn.transform, v.Root)) continue;

                    // Flat drops the height, so victims are pushed outward with a 0.25 upward
                    // lift; one straight above the centre is pushed straight up.
                    Vector3 dir = (DomainHelpers.Flat(v.Point - center) + Vector3.up * 0.25f).normalized;
                    SukunaCuts.Fresh(v);
                    if (Combat.Strike(v, NetworkcasterIdentity, dir,
                        Mathf.Max(0, Cfg.SukunaCleaveEnemyDamage.Value),
                        Mathf.Max(0, Cfg.SukunaCleavePlayerDamage.Value),
                        Mathf.Max(0, Cfg.SukunaCleavePropDamage.Value),
                        Mathf.Max(0f, Cfg.SukunaCleaveForce.Value))) hit++;
                }

                // x carries the radius and y the caster's netId as a float, exact only up to 2^24.
                RpcPlayEffect((SpellEffectType)CleaveEffect, center, new Quaternion(radius, casterPawn.netId, 0f, 0f));
                Plugin.Log.LogInfo($"Cleave: {hit} thing(s) hit.");
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Cleave failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == CleaveEffect)
            {
                Pawn caster = Who.Named(rotation.y);
                Vector3 center = position;
                float radius = rotation.x;
                Fx.SukunaCleave(center, radius, spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                if (caster != null && caster.isLocalPlayer)
                    SukunaGreyFx.Play(Cfg.SukunaGreySeconds.Value);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ---------------------------------------------------------------------------
    // FUGA: a delayed blast where the caster aims.
    //
    // The blast is drawn for a moment, travels to the point, and then goes off,
    // striking everything within its radius. It is called off if a round starts
    // or ends before then.
    // ---------------------------------------------------------------------------

    public class SukunaFugaSpell : Spell
    {
        const int FugaEffect = Fx.SukunaFugaCode;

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
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                float range = Mathf.Clamp(Cfg.SukunaFugaRange.Value, 3f, 150f);

                // With nothing hit, the point is pulled back a little along the aim.
                Combat.TargetHit tgt = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, dir, range, 0.5f);
                Vector3 point = tgt.Found ? tgt.Point : tgt.Point - dir * 0.4f;

                float draw = Mathf.Clamp(Cfg.SukunaFugaDrawSeconds.Value, 0.1f, 3f);
                // Flight time is distance over speed, with speed floored at 1 so there is no
                // division by zero: 30 m at 20 gives 1.5 s, kept within 0.05–5 s.
                float flight = Mathf.Clamp(Vector3.Distance(origin, point) / Mathf.Max(1f, Cfg.SukunaFugaSpeed.Value), 0.05f, 5f);
                float radius = Mathf.Clamp(Cfg.SukunaFugaRadius.Value, 1f, 25f);
                // The server blast fires after draw plus flight, the same two values sent to
                // clients below.
                new GameObject("MOD_SukunaFuga").AddComponent<SukunaBlastRunner>().Init(
                    NetworkcasterIdentity, point, draw + flight, radius,
                    Mathf.Max(0, Cfg.SukunaFugaEnemyDamage.Value), Mathf.Max(0, Cfg.SukunaFugaPlayerDamage.Value),
                    Mathf.Max(0, Cfg.SukunaFugaPropDamage.Value), Mathf.Max(0f, Cfg.SukunaFugaForce.Value), "Fuga");

                // x is the caster's netId, y the draw time, z the flight time and w the radius.
                RpcPlayEffect((SpellEffectType)FugaEffect, point, new Quaternion(casterPawn.netId, draw, flight, radius));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Fuga failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == FugaEffect)
            {
                Pawn caster = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                Fx.SukunaFuga(this, caster, position, rotation.y, rotation.z, rotation.w);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Server-side delay, then the blast, if the round is still going.</summary>
    internal class SukunaBlastRunner : MonoBehaviour
    {
        NetworkIdentity caster;
        Vector3 point;
        float at;
        float radius;
        int npcDamage;
        int playerDamage;
        int propDamage;
        float force;
        string label;

        public void Init(NetworkIdentity caster, Vector3 point, float delay, float radius,
            int npcDamage, int playerDamage, int propDamage, float force, string label)
        {
            this.caster = caster;
            this.point = point;
            this.radius = radius;
            this.npcDamage = npcDamage;
            this.playerDamage = playerDamage;
            this.propDamage = propDamage;
            this.force = force;
            this.label = label;
            at = Time.time + delay;
            RoundEvents.Started += Cancel;
            RoundEvents.Ended += Cancel;
        }

        void Cancel()
        {
            if (this == null) return;
            Destroy(gameObject);
        }

        void Update()
        {
            // Losing the server drops the blast without damage.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            try
            {
                // Latches are cleared 2 m past the blast radius, so enemies at the edge are
                // included.
                SukunaCuts.Fresh(point, radius + 2f);
                // The blast centre sits a little below the point.
                int hit = Combat.SmashArea(caster, point - Vector3.up * 0.8f, radius,
                    npcDamage, playerDamage, propDamage, force, 0.35f);
                Plugin.Log.LogInfo($"{label} exploded, {hit} thing(s) hit.");
            }
            catch (System.Exception e) { Plugin.Log.LogError(label + " failed: " + e); }
            // Destroyed after one try whether or not the blast threw, so it never goes off twice.
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Unsubscribes on every ending: blast, cancel or lost server.
            RoundEvents.Started -= Cancel;
            RoundEvents.Ended -= Cancel;
        }
    }
}
