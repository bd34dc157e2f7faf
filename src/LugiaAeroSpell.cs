/*
 * Server-side instant spell that aims from the caster, finds a target within a clamped range and,
 * after a delay based on distance and speed, hits that target and blasts everything in a sphere
 * around the impact point. Only the server does damage. Clients get one RPC that packs the wand
 * tip into x, y and z, and both travel time and blast radius into w. They unpack these to draw the
 * shot and play the cast sound.
 */
using System;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    public class LugiaAeroSpell : Spell
    {
        const SpellEffectType LugiaAeroEffect = (SpellEffectType)Fx.LugiaAeroCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Looked up before base.Awake runs; a value set earlier is kept.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // The server alone resolves hits. base.OnSpellActivate still runs on every side before
            // this return.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                var caster = NetworkcasterIdentity;
                PokeAim.Get(casterPawn, out var origin, out var dir);
                float range = Mathf.Clamp(Cfg.LugiaAeroRange.Value, 3f, 100f);
                var hit = Combat.CastForTarget(caster, netIdentity, origin, dir, range, 0.5f);
                // With no target found, the impact point is pulled 0.3 units back toward the
                // caster along the aim direction.
                var point = hit.Found ? hit.Point : hit.Point - dir * 0.3f;
                Vector3 tip = PokeAim.WandTip(this, out Vector3 tipPos) ? tipPos : origin;
                float speed = Mathf.Clamp(Cfg.LugiaAeroSpeed.Value, 2f, 120f);
                // Travel time is the flight distance over speed, clamped to 0.05–4s. For example,
                // 30 units at speed 60 gives 0.5s.
                float travel = Mathf.Clamp(Vector3.Distance(tip, point) / speed, 0.05f, 4f);
                float radius = Mathf.Clamp(Cfg.LugiaAeroBlastRadius.Value, 0.5f, 10f);
                // Target fields are copied into locals so the delayed callback uses what was found
                // at cast time.
                var npc = hit.Npc;
                var player = hit.Player;

                ToshiroKit.After(travel, () =>
                {
                    // A live NPC takes the direct hit first. A player is only hit when friendly
                    // fire is on.
                    if (npc != null && !npc.IsKilled)
                        ToshiroKit.Hit(npc, Cfg.LugiaAeroEnemyDamage.Value, dir, 14f, caster, true);
                    else if (player != null && Cfg.FriendlyFire.Value)
                        Combat.HitPlayer(player, Cfg.LugiaAeroPlayerDamage.Value, 10f, dir, caster, true);

                    foreach (var v in Combat.GatherSphere(caster, point, radius, Combat.BreakValuables))
                    {
                        // The direct target is skipped so the blast does not hit it a second time.
                        if (npc != null && v.Npc == npc) continue;
                        if (player != null && v.Player == player) continue;
                        var away = v.Point - point;
                        // The push points out from the centre, with half the shot direction added.
                        // Within 0.1 units of the centre it uses the shot direction alone.
                        Vector3 push = (away.sqrMagnitude > 0.01f ? away.normalized : dir) + dir * 0.5f;
                        Combat.Strike(v, caster, push,
                            Cfg.LugiaAeroBlastDamage.Value,
                            Cfg.LugiaAeroPlayerDamage.Value / 2,
                            Cfg.LugiaAeroPropDamage.Value, 9f);
                    }
                });

                // w packs travel plus radius×100. Radius 2.5 and travel 0.8 give 250.8, and the
                // receiver splits this back apart. This only works because travel is clamped below
                // 10.
                RpcPlayEffect(LugiaAeroEffect, point,
                    new Quaternion(tip.x, tip.y, tip.z, travel + Mathf.Round(radius * 10f) * 10f));
                Plugin.Log.LogInfo("Aeroblast toward " + (npc != null ? npc.name : "the wall") + ".");
            }
            catch (Exception e) { Plugin.Log.LogError("Aeroblast failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == LugiaAeroEffect)
            {
                // Decoding 250.8: floor(250.8/10)=25, giving a radius of 2.5 with a floor of 0.5.
                // The remainder, 250.8−250=0.8, is the travel time.
                float radius = Mathf.Max(0.5f, Mathf.Floor(rotation.w / 10f) / 10f);
                float travel = rotation.w - Mathf.Floor(rotation.w / 10f) * 10f;
                // The tip sent by the server is handed to PokeAim.StartPoint together with this
                // spell to get the local start of the visual.
                Vector3 tip = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Fx.LugiaAero(tip, position, travel, radius);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(EventReference), tip);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
