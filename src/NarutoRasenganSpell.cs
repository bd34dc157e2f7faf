/*
 * On the server, aims along the caster's view and schedules a DelayedBlast at the aimed point. The
 * delay equals the travel time at the configured speed. It also sends an effect carrying the start
 * point and delay, so clients draw the shot arriving at that moment. The RPC override unpacks that
 * effect into Fx.Rasengan.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class NarutoRasenganSpell : YAPYAP.Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        // The shot lands only after its own telegraphed travel time, so it can be dodged.
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 eyes, out Vector3 dir);
                Mirror.NetworkIdentity casterId = NetworkcasterIdentity;
                Combat.TargetHit th = Combat.CastForTarget(casterId, netIdentity, eyes, dir,
                    Mathf.Max(3f, Cfg.RasenganRange.Value), 0.6f);
                // On a miss the point is pulled back 0.3 units along the aim direction.
                Vector3 aim = th.Found ? th.Point : th.Point - dir * 0.3f;
                Vector3 from;
                // Starts from the eyes when no wand tip is found.
                if (!PokeAim.WandTip(this, out Vector3 tip)) tip = eyes;
                from = tip;
                // Delay is distance over speed, with speed at least 1 and delay at least 0.1 s,
                // e.g. 12 units at speed 20 gives 0.6 s.
                float delay = Mathf.Max(0.1f, Vector3.Distance(from, aim) / Mathf.Max(1f, Cfg.RasenganSpeed.Value));
                float radius = Mathf.Max(0.5f, Cfg.RasenganRadius.Value);
                new GameObject("MOD_Rasengan").AddComponent<DelayedBlast>().Init(casterId, aim, delay,
                    radius, Cfg.RasenganEnemyDamage.Value, Cfg.RasenganPlayerDamage.Value, Cfg.RasenganPropDamage.Value, 16f, "Rasengan");
                // The tip goes in x, y and z and the delay in w.
                RpcPlayEffect((YAPYAP.SpellEffectType)7701, aim, new Quaternion(tip.x, tip.y, tip.z, delay));
            }
            catch (Exception e) { Plugin.Log.LogError("Rasengan failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == 7701)
            {
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Vector3 aim = position;
                float delay = rotation.w;
                // Clients use their own configured radius here, not a value sent by the server.
                float radius = Cfg.RasenganRadius.Value;
                Fx.Rasengan(from, aim, delay, radius, spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
