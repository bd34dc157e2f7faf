/*
 * Server-side cone spell. It builds a flat forward direction, a range and a half-angle, then
 * collects enemies inside that fan with a clear line from eye height. Loose bodies in a sphere
 * ahead get an equal velocity kick. The caught enemies go to a LugiaWhirlRunner. It damages them,
 * works out push destinations and holds them, then flies them along an eased arc for 0.6s,
 * spinning. On destroy it snaps them to their destinations and releases them. Clients draw the fan
 * from the direction, range and full angle sent in the RPC.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    public class LugiaWhirlSpell : Spell
    {
        const SpellEffectType LugiaWhirlEffect = (SpellEffectType)Fx.LugiaWhirlCode;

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
                var caster = NetworkcasterIdentity;
                PokeAim.Get(casterPawn, out var origin, out var dir);
                var fwd = DomainHelpers.Flat(dir);
                // Aim straight up or down flattens to nothing, so the body's facing is used
                // instead.
                if (fwd.sqrMagnitude < 0.0001f) fwd = DomainHelpers.Flat(casterPawn.transform.forward);
                fwd.Normalize();

                float range = Mathf.Clamp(Cfg.LugiaWhirlRange.Value, 2f, 40f);
                // The config holds the full angle. A value of 90 allows 45° to each side.
                float half = Mathf.Clamp(Cfg.LugiaWhirlAngle.Value, 10f, 180f) * 0.5f;
                Vector3 pawnPos = casterPawn.transform.position;
                Vector3 eyes = pawnPos + Vector3.up;

                var npcs = new List<NpcBehaviour>();
                foreach (var npc in Combat.FindEnemies(pawnPos, range))
                {
                    var to = DomainHelpers.Flat(npc.transform.position - pawnPos);
                    // Enemies within 0.2 units count whatever the angle, since their direction is
                    // undefined.
                    if (to.sqrMagnitude > 0.04f && Vector3.Angle(fwd, to) > half) continue;
                    if (Combat.BlockedByWall(eyes, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
                    npcs.Add(npc);
                }

                // Anything else loose gets shoved along with it.
                float gusts = Mathf.Clamp(Cfg.LugiaWhirlObjectForce.Value, 0f, 60f);
                // The sphere sits halfway along the range with radius 0.55×range. At range 20 it
                // is centred 10 ahead with radius 11, covering just behind the eyes to just past
                // the range.
                foreach (var v in Combat.GatherSphere(caster, eyes + fwd * (range * 0.5f), range * 0.55f,
                             true))
                {
                    // Characters are skipped; NPCs are handled by the runner.
                    if (v.Npc != null || v.Player != null) continue;
                    var to = DomainHelpers.Flat(v.Point - pawnPos);
                    if (to.sqrMagnitude > 0.04f && Vector3.Angle(fwd, to) > half) continue;
                    var body = v.Body;
                    if (v.Prop != null)
                        body = v.Prop.GetComponent<Rigidbody>() ?? v.Prop.GetComponentInChildren<Rigidbody>();
                    // VelocityChange ignores mass. A gust of 10 gives every non-kinematic body the
                    // same kick of about 10.4 units/s forward and upward.
                    if (body != null && !body.isKinematic)
                        body.AddForce((fwd + Vector3.up * 0.3f) * gusts, ForceMode.VelocityChange);
                }

                if (npcs.Count > 0) LugiaWhirlRunner.Begin(caster, npcs, fwd);

                RpcPlayEffect(LugiaWhirlEffect, pawnPos + Vector3.up * 0.2f,
                    new Quaternion(fwd.x, fwd.z, range, half * 2f));
                Plugin.Log.LogInfo($"Whirlwind blew away {npcs.Count} monster(s).");
            }
            catch (Exception e) { Plugin.Log.LogError("Whirlwind failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == LugiaWhirlEffect)
            {
                Fx.LugiaWhirl(position, new Vector3(rotation.x, 0f, rotation.y), rotation.z, rotation.w);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary> Blows the monsters the whirlwind caught back down the fan, over ~0.6s. </summary>
    internal class LugiaWhirlRunner : MonoBehaviour
    {
        /// <summary>
        /// Flight duration in seconds.
        /// </summary>
        const float Time0 = 0.6f;

        NetworkIdentity caster;
        string key;
        float t;

        class Flying { public NpcBehaviour Npc; public Vector3 Start, Dest; }

        readonly List<Flying> flying = new List<Flying>();
        /// <summary>
        /// Gives each runner a unique NpcHold key, so overlapping whirls release only their own
        /// holds.
        /// </summary>
        static int serial;

        public static void Begin(NetworkIdentity caster, List<NpcBehaviour> npcs, Vector3 fwd)
        {
            var r = new GameObject("MOD_LugiaWhirl").AddComponent<LugiaWhirlRunner>();
            r.caster = caster;
            r.key = "LugiaWhirl#" + (++serial);

            float distance = Mathf.Clamp(Cfg.LugiaWhirlDistance.Value, 1f, 60f);
            int hurt = Mathf.Max(0, Cfg.LugiaWhirlEnemyDamage.Value);
            Vector3 origin = caster != null ? caster.transform.position : Vector3.zero;
            foreach (var npc in npcs)
            {
                var to = DomainHelpers.Flat(npc.transform.position - origin);
                // Half away from the caster and half along the fan. Enemies within 0.2 units use
                // the fan direction alone.
                Vector3 push = (to.sqrMagnitude > 0.04f ? to.normalized : fwd) * 0.5f + fwd * 0.5f;
                // Every caught enemy takes damage, including protected ones and those that die
                // from it.
                ToshiroKit.Hit(npc, hurt, push, 6f, caster, true);

                // Protected or killed enemies are damaged but not thrown.
                if (Combat.IsProtectedNpc(npc) || npc.IsKilled) continue;
                if (!ToshiroKit.PushDestination(npc, push, distance, caster != null ? caster.transform : null,
                        out Vector3 dest)) continue;
                // Holds the NPC for 1.6s. If the hold is refused, the NPC is not moved.
                if (!NpcHold.Add(npc, r.key, 1.6f)) continue;
                r.flying.Add(new Flying { Npc = npc, Start = npc.transform.position, Dest = dest });
            }

            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }

            t += Time.deltaTime;
            float u = Mathf.Clamp01(t / Time0);
            // At u=0.5 the NPC is already 75% of the way there.
            float eased = 1f - (1f - u) * (1f - u);     // ease-out: fast away, soft landing
            foreach (var f in flying)
            {
                if (f.Npc == null || f.Npc.IsKilled) continue;
                // The arc height is sin(u·π)×1.2. It is zero at both ends and peaks at 1.2 units
                // halfway.
                var pos = Vector3.Lerp(f.Start, f.Dest, eased) + Vector3.up * Mathf.Sin(u * Mathf.PI) * 1.2f;
                try
                {
                    GojoShared.MoveNpc(f.Npc, pos);
                    // Spins 900°/s, about 540° over the flight.
                    f.Npc.transform.rotation =
                        Quaternion.Euler(0f, f.Npc.transform.eulerAngles.y + 900f * Time.deltaTime, 0f);
                }
                catch (Exception) { }
            }

            if (u >= 1f) Destroy(gameObject);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            foreach (var f in flying)
            {
                if (f.Npc == null) continue;
                // Snaps each living NPC to its destination in case the flight was cut short, then
                // releases this runner's hold.
                try { if (NetworkServer.active && !f.Npc.IsKilled) GojoShared.MoveNpc(f.Npc, f.Dest); }
                catch (Exception) { }
                NpcHold.Release(f.Npc, key);
            }
        }
    }
}
