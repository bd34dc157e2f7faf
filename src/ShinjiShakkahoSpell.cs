/*
 * On the server, traces the aim to an impact point, works out the flight time from wand tip to
 * impact, and schedules a DelayedBlast there with the configured damage. One RPC carries the start
 * point, plus the delay and radius packed into a single float, to every client. Each client
 * decodes them and plays the flying ball and burst.
 */
using System;
using BepInEx.Logging;
using Mirror;
using YAPYAP;
using UnityEngine;
using FMODUnity;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    // --- Shakkaho: a red ball flies from the wand tip and bursts at the aim point.
    public class ShinjiShakkahoSpell : Spell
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
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);
                // The reach is bounded to 3–80 units.
                var hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, dir, Mathf.Clamp(Cfg.ShinjiShakkahoRange.Value, 3f, 80f), 0.5f);
                // Without a target the ball bursts just short of the end of its reach.
                Vector3 impact = hit.Found ? hit.Point : hit.Point - dir * 0.3f;
                Vector3 tip;
                // When no wand tip is found, the ball starts at the eye.
                Vector3 start = PokeAim.WandTip(this, out tip) ? tip : eye;
                float speed = Mathf.Clamp(Cfg.ShinjiShakkahoSpeed.Value, 2f, 80f);
                // Flight time is distance over speed: 20 units at speed 10 gives 2 s, bounded to
                // 0.05–6 s.
                float delay = Mathf.Clamp(Vector3.Distance(start, impact) / speed, 0.05f, 6f);
                float radius = Mathf.Clamp(Cfg.ShinjiShakkahoRadius.Value, 0.5f, 10f);

                // The blast gets the same delay, so damage lands when the ball arrives.
                new GameObject("MOD_ShinjiShakkaho").AddComponent<DelayedBlast>().Init(NetworkcasterIdentity, impact, delay, radius,
                    Mathf.Max(0, Cfg.ShinjiShakkahoEnemyDamage.Value), Mathf.Max(0, Cfg.ShinjiShakkahoPlayerDamage.Value), Mathf.Max(0, Cfg.ShinjiShakkahoPropDamage.Value), 12f, "Shakkaho");
                // w = delay + round(radius×10)×100; radius 2.5 with delay 1.25 gives 2501.25.
                // Decoding works because the delay stays below 100.
                RpcPlayEffect((SpellEffectType)Fx.ShinjiShakkahoCode, impact, new Quaternion(start.x, start.y, start.z, delay + Mathf.Round(radius * 10f) * 100f));
            }
            catch (Exception ex) { Plugin.Log.LogError("Shakkaho failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.ShinjiShakkahoCode)
            {
                // For w = 2501.25, floor(25.0125) = 25, which gives a radius of 2.5.
                float radius = Mathf.Floor(rotation.w / 100f) / 10f;
                // The remainder after the hundreds, 2501.25 − 2500, gives a delay of 1.25.
                float delay = rotation.w - Mathf.Floor(rotation.w / 100f) * 100f;
                // The start point is resolved again on each client from the sent point.
                Vector3 start = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Fx.ShinjiShakkaho(start, position, delay, Mathf.Max(0.5f, radius), spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
