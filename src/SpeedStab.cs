/*
 * On the server, teleports the caster beside an aimed monster or destructible prop and starts
 * NaoyaStabRunner. The runner deals damage at StrikeAt seconds and teleports the caster back to
 * the start at the configured return time. The cast is refunded when there is no target, no free
 * spot, or the teleport is refused. The RPC sends the start, the landing spot and the target's
 * netId, and clients replay it with the same strike and return times.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The thrust lands, and a breath later the caster slips off.
    public class NaoyaSpeedStabSpell : YAPYAP.Spell
    {
        public override bool IsInstantCast => true;
        /// <summary>
        /// Seconds after the teleport when the runner deals damage; clients use the same value for
        /// the visual.
        /// </summary>
        public const float StrikeAt = 0.12f;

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
                Transform c = casterPawn.transform;
                float range = Mathf.Clamp(Cfg.NaoyaStabRange.Value, 3f, 100f);
                NaoyaAim.Target(this, casterPawn, NetworkcasterIdentity, range, out NpcBehaviour npc, out NetworkPhysicsPropDestroy prop, out Vector3 _);
                // The monster in front is tried only when aiming found neither a monster nor a
                // prop.
                if (npc == null && prop == null) npc = NaoyaAim.InFront(casterPawn, range);
                if (npc == null && prop == null) { NaoyaAim.Refund(this, "Speed Stab", "nothing to stab"); return; }
                Vector3 start = c.position;
                GameObject thing = npc != null ? npc.gameObject : prop.gameObject;
                // A prop is aimed at its bounds centre, and its ground point comes from
                // Combat.FloorBelow within 3 units.
                Vector3 there = npc != null ? npc.CenterPosition : Transmute.BoundsOf(prop.gameObject).center;
                if (!NaoyaAim.SpotNear(npc != null ? npc.transform.position : Combat.FloorBelow(there, c, 3f), there, NaoyaAim.RadiusOf(thing), start, c, thing.transform, out Vector3 spot))
                { NaoyaAim.Refund(this, "Speed Stab", "no room next to " + thing.name); return; }
                if (!NaoyaAim.Teleport(casterPawn, spot))
                { NaoyaAim.Refund(this, "Speed Stab", "teleporting isn't allowed right now (the round just started)"); return; }
                // A zero-damage hit on arrival, pointed flat from the spot toward the monster; the
                // real damage lands at StrikeAt.
                if (npc != null) npc.OnHit(0, DomainHelpers.Flat(there - spot), true, NetworkcasterIdentity);
                // Clamped to 0.17 to 3 s, so the return always comes after StrikeAt at 0.12 s.
                float backIn = Mathf.Clamp(Cfg.NaoyaStabReturnSeconds.Value, 0.17f, 3f);
                new GameObject("MOD_NaoyaStab").AddComponent<NaoyaStabRunner>()
                    .Init(casterPawn, NetworkcasterIdentity, npc, prop, start, spot, backIn);
                // The netId goes into w as a float and is rounded back on clients.
                uint target = npc != null ? npc.netId : prop.netId;
                RpcPlayEffect((YAPYAP.SpellEffectType)Fx.NaoyaStabCode, spot,
                    new Quaternion(start.x, start.y, start.z, target));
                Plugin.Log.LogInfo($"Speed Stab: {thing.name}, {Vector3.Distance(start, spot):0.#}m away.");
            }
            catch (Exception e) { Plugin.Log.LogError("Speed Stab failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.NaoyaStabCode)
            {
                Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Clients clamp their own config value the same way the server does.
                float backAt = Mathf.Clamp(Cfg.NaoyaStabReturnSeconds.Value, 0.17f, 3f);
                Fx.NaoyaStab(pawn, new Vector3(rotation.x, rotation.y, rotation.z), position,
                    (uint)Mathf.RoundToInt(rotation.w), StrikeAt, backAt,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Times one stab on the server. It strikes once at StrikeAt, then at backAt teleports the
    /// caster home and destroys itself.
    /// </summary>
    internal class NaoyaStabRunner : MonoBehaviour
    {
        private Pawn caster;
        private NetworkIdentity casterId;
        private NpcBehaviour npc;
        private NetworkPhysicsPropDestroy prop;
        private Vector3 start, spot;
        private float backAt, t;
        private bool struck;

        public void Init(Pawn caster, NetworkIdentity casterId, NpcBehaviour npc, NetworkPhysicsPropDestroy prop,
            Vector3 start, Vector3 spot, float backAt)
        {
            this.caster = caster;
            this.casterId = casterId;
            this.npc = npc;
            this.prop = prop;
            this.start = start;
            this.spot = spot;
            this.backAt = backAt;
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }

        private void End()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead)
            {
                Destroy(gameObject);
                return;
            }
            t += Time.deltaTime;
            try
            {
                // struck limits the strike to once, since later frames also pass StrikeAt.
                if (!struck && t >= NaoyaSpeedStabSpell.StrikeAt)
                {
                    struck = true;
                    Strike();
                }
                // If one frame passes both times, the strike above still runs first.
                if (t >= backAt)
                {
                    Vector3 home = start;
                    // Home snaps to the floor under start when it is within 2.5 units vertically.
                    if (Decoys.OnFloor(start, 2f, out Vector3 floor) && Mathf.Abs(floor.y - start.y) < 2.5f) home = floor;
                    // The teleport result is not checked; the runner ends either way.
                    NaoyaAim.Teleport(caster, home);
                    Destroy(gameObject);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Speed Stab failed: " + e);
                Destroy(gameObject);
            }
        }

        private void Strike()
        {
            // A prop is struck only when the monster is null or already killed.
            if (npc != null && !npc.IsKilled)
            {
                Vector3 dir = DomainHelpers.Flat(npc.CenterPosition - spot);
                npc.CollisionHitThisFrame = false;
                Combat.HitNpc(npc, Mathf.Max(0, Cfg.NaoyaStabEnemyDamage.Value), dir, 6f, casterId);
            }
            else if (prop != null && !prop.isDestroyed)
            {
                Vector3 dir = DomainHelpers.Flat(prop.transform.position - spot);
                // Pushes the prop along the flat direction scaled by 3; negative configured damage
                // counts as 0.
                Combat.DamageProp(prop, Mathf.Max(0, Cfg.NaoyaStabPropDamage.Value), dir * 3f, casterId);
            }
        }

        /// <summary>
        /// Removes the round handlers added in Init.
        /// </summary>
        private void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
        }
    }
}
