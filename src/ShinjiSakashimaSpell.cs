/*
 * On the server, holds every unprotected monster within a radius of the caster under one fresh
 * key, broadcasts the area effect and a dazed mark per monster, then hands the monsters, duration
 * and key to ShinjiSakashimaRunner. SvBlow broadcasts a strike from one point to another. The RPC
 * override decodes the three effect codes on each client. If no hold succeeds, the cast is
 * refunded before any effect plays.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using YAPYAP;
using UnityEngine;
using FMODUnity;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    // --- Sakashima Yokoshima: the monsters around you turn on each other ---------
    // Every unprotected monster in range is held for the configured time and gets
    // the dazed mark; players are never touched. The server owns the list of
    // monsters and the clock. ----------------------------------------------------
    public class ShinjiSakashimaSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                // Radius is bounded to 3–60 and duration to 1–60 s.
                float radius = Mathf.Clamp(Cfg.ShinjiSakashimaRadius.Value, 3f, 60f);
                float lifeSeconds = Mathf.Clamp(Cfg.ShinjiSakashimaSeconds.Value, 1f, 60f);
                List<NpcBehaviour> caught = new List<NpcBehaviour>();
                // One key is made per cast and passed to the runner, so it refers to exactly these
                // holds.
                string key = HoldKeys.New("ShinjiSakashima");
                foreach (var npc in Combat.FindEnemies(casterPawn.transform.position, radius))
                {
                    if (Combat.IsProtectedNpc(npc))
                        continue;
                    // Only monsters whose hold succeeds are listed; a failed Add leaves the
                    // monster out.
                    if (NpcHold.Add(npc, key, lifeSeconds))
                        caught.Add(npc);
                }

                // This returns before any effect or runner, so a refunded cast shows nothing.
                if (caught.Count == 0)
                {
                    MayuriKit.Refund(this, "Sakashima Yokoshima", "no monster in range");
                    return;
                }

                // Radius and duration go in x and y; the area branch below reads only the radius.
                RpcPlayEffect((SpellEffectType)Fx.ShinjiSakashimaCode, casterPawn.transform.position,
                    new Quaternion(radius, lifeSeconds, 0f, 0f));
                // Each victim gets the same dazed mark as Sakanade's.
                foreach (var npc in caught)
                    RpcPlayEffect((SpellEffectType)Fx.ShinjiDazedCode, npc.CenterPosition,
                        new Quaternion(npc.netId, lifeSeconds, 0f, 0f));

                // The runner receives the same list and key that the holds were created with.
                new GameObject("MOD_ShinjiSakashima").AddComponent<ShinjiSakashimaRunner>().Init(this, NetworkcasterIdentity, caught, lifeSeconds, key);
                Plugin.Log.LogInfo("Sakashima Yokoshima: " + caught.Count + " monster(s) turned on each other.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Sakashima Yokoshima failed: " + ex); }
        }

        // One monster's strike on another, server to all.
        public void SvBlow(Vector3 from, Vector3 to)
        {
            // The strike's origin travels in the quaternion's xyz and its target in the position;
            // the receiver rebuilds both.
            RpcPlayEffect((SpellEffectType)Fx.ShinjiBlowCode, to, new Quaternion(from.x, from.y, from.z, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == Fx.ShinjiSakashimaCode) { Fx.ShinjiSakashima(position, rotation.x); return; }
            if (t == Fx.ShinjiDazedCode) { Fx.ShinjiDazed((uint)Mathf.RoundToInt(rotation.x), rotation.y); return; }
            if (t == Fx.ShinjiBlowCode) { Fx.ShinjiBlow(new Vector3(rotation.x, rotation.y, rotation.z), position, spellData != null ? spellData.impactEvent : default(EventReference)); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
