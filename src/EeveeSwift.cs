/*
 * Swift picks its monsters and schedules all damage on the server when cast. OnSpellActivate
 * gathers visible monsters ahead, nearest first, and splits the star count among them. For each
 * monster it starts an EeveeSwiftRunner and sends an RPC. The runner and the RPC use the same
 * sweep and flight values, so the stars clients draw arrive when the runner deals its hits. If no
 * monster qualifies, the spell is refunded.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Swift: golden stars shared out among the nearest monsters in sight in front of
    /// the caster, each star striking its monster when it arrives.
    /// </summary>
    public class EeveeSwiftSpell : Spell
    {
        public override bool IsInstantCast
        {
            get { return true; }
        }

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
                Transform caster = casterPawn.transform;
                Vector3 origin; Vector3 forward;
                PokeAim.Get(casterPawn, out origin, out forward);
                float range = Mathf.Clamp(Cfg.EeveeSwiftRange.Value, 2f, 60f);

                List<NpcBehaviour> targets = new List<NpcBehaviour>();
                foreach (NpcBehaviour npc in Combat.FindEnemies(origin, range))
                {
                    // A monster qualifies only if it is not protected, lies within 70 degrees of
                    // the aim, and has no wall between the origin and its centre.
                    if (Combat.IsProtectedNpc(npc)) continue;
                    Vector3 to = npc.CenterPosition - origin;
                    if (Vector3.Angle(forward, to) > 70f) continue;
                    if (Combat.BlockedByWall(origin, npc.CenterPosition, caster, npc.transform)) continue;
                    targets.Add(npc);
                }
                if (targets.Count == 0)
                {
                    VenusaurKit.Refund(this, "Swift: no monster in sight");
                    return;
                }
                // Monsters are sorted by squared distance, nearest first, so when there are fewer
                // stars than monsters the closest ones are chosen.
                targets.Sort(delegate(NpcBehaviour a, NpcBehaviour b)
                {
                    Vector3 da = a.CenterPosition - origin, db = b.CenterPosition - origin;
                    return da.sqrMagnitude.CompareTo(db.sqrMagnitude);
                });

                int stars = Mathf.Clamp(Cfg.EeveeSwiftStars.Value, 1, 20);
                // Victims never exceed stars, so each chosen monster gets at least one star.
                int victims = Mathf.Min(stars, targets.Count);
                float flight = Mathf.Clamp(Cfg.EeveeSwiftSpeed.Value, 2f, 80f);
                Vector3 tip; bool hasTip = PokeAim.WandTip(this, out tip);
                // Stars start at the wand tip when it can be found, and otherwise at the aim
                // origin.
                Vector3 from = hasTip ? tip : origin;
                for (int i = 0; i < victims; i++)
                {
                    // Each monster gets the integer share, and the first stars % victims monsters
                    // get one extra: 7 stars over 3 monsters gives 3, 2 and 2.
                    int count = stars / victims + (i < stars % victims ? 1 : 0);
                    NpcBehaviour npc = targets[i];
                    // Each later monster's stars set off 0.05 seconds after the previous one's.
                    // Arrival time is distance divided by speed, kept within 0.1 to 4 seconds, and
                    // the runner's delay is sweep plus arrive.
                    float sweep = i * 0.05f;
                    float arrive = Mathf.Clamp(Vector3.Distance(from, npc.CenterPosition) / flight, 0.1f, 4f);
                    new GameObject("MOD_EeveeSwiftRunner").AddComponent<EeveeSwiftRunner>().Init(npc, NetworkcasterIdentity, count, sweep + arrive);
                    // The RPC packs the monster's netId, the star count, the speed and the sweep
                    // delay, and clients derive the same flight from these.
                    RpcPlayEffect((SpellEffectType)Fx.EeveeSwiftCode, from,
                        new Quaternion(npc.netId, count, flight, sweep));
                }
                Plugin.Log.LogInfo("Swift: " + stars + " star(s) at " + victims + " monster(s).");
            }
            catch (Exception e) { Plugin.Log.LogError("Swift failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.EeveeSwiftCode)
            {
                // The netId and star count travel as floats and are rounded back to whole numbers
                // here.
                Fx.EeveeSwift(PokeAim.StartPoint(this, position), (uint)Mathf.RoundToInt(rotation.x),
                              Mathf.RoundToInt(rotation.y), rotation.z, rotation.w);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Schedules the strikes server side, from the same delays the stars
    /// themselves fly on, so damage and sound land with the impact and not before.</summary>
    internal class EeveeSwiftRunner : MonoBehaviour
    {
        private NpcBehaviour npc;
        private NetworkIdentity caster;
        private int left;
        private float next;

        public void Init(NpcBehaviour npc, NetworkIdentity caster, int stars, float arrive)
        {
            this.npc = npc;
            this.caster = caster;
            left = stars;
            next = Time.time + arrive;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // The runner ends once the server stops, the monster is gone or killed, or every star
            // has struck.
            if (!NetworkServer.active || npc == null || npc.IsKilled || left <= 0)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            // Stars land 0.08 seconds apart after the first arrival. Adding to next, rather than
            // resetting it from the current time, keeps that schedule even after a late frame, at
            // most one star per frame.
            next += 0.08f;
            left--;
            // A failed hit is logged and ends the remaining stars for this monster.
            try { VenusaurKit.Hit(npc, Mathf.Max(0, Cfg.EeveeSwiftEnemyDamage.Value), Vector3.up, 2f, false, caster); }
            catch (Exception e) { Plugin.Log.LogError("Swift star failed: " + e); Destroy(gameObject); }
        }

        private void OnDestroy()
        {
            // Detaching from the static round events keeps them from ever reaching a destroyed
            // runner.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
