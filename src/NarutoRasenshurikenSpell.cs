/*
 * On the server, a cast aims from the caster and finds a target point within the configured range.
 * It then spawns a DelayedBlast that bursts at that point after the disc's flight time and
 * broadcasts an effect RPC. The RPC packs the launch point into the rotation's x, y and z, and the
 * travel time and radius into w. Each client's override unpacks them and plays the disc visuals,
 * while any other effect type goes to the base handler.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Rasenshuriken: a spinning wind disc flies from the wand to the target and bursts there,
    // damaging enemies, players and props in its radius.
    public class NarutoRasenshurikenSpell : Spell
    {
        /// <summary>
        /// This spell's own effect code, cast into the game's enum and matched in the RPC override.
        /// </summary>
        private const SpellEffectType RasenshurikenBlades = (SpellEffectType)Fx.RasenshurikenCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Supplies spell data before base.Awake runs when the object carries none of its own.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server resolves targets and spawns the blast; clients only see the RPC.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 casterPos, aim;
                PokeAim.Get(casterPawn, out casterPos, out aim);
                NetworkIdentity owner = NetworkcasterIdentity;
                Combat.TargetHit target = Combat.CastForTarget(owner, netIdentity, casterPos, aim,
                    Mathf.Clamp(Cfg.RasenshurikenRange.Value, 3f, 100f), 0.6f);
                // With no target hit, the burst point is pulled back 0.3 along the aim from the
                // end point.
                Vector3 hit = target.Found ? target.Point : target.Point - aim * 0.3f;
                // the disc starts at the wand the cast is coming from, then travels to the target
                Vector3 start, rodHand;
                start = PokeAim.WandTip(this, out rodHand) ? rodHand : casterPos;
                // Flight time is distance over speed, e.g. 30 m at 20 m/s gives 1.5 seconds,
                // clamped to 0.1–8 seconds.
                float travel = Mathf.Clamp(Vector3.Distance(start, hit) / Mathf.Clamp(Cfg.RasenshurikenSpeed.Value, 1f, 80f), 0.1f, 8f);
                float radius = Mathf.Clamp(Cfg.RasenshurikenRadius.Value, 1f, 15f);
                GameObject host = new GameObject("MOD_Rasenshuriken");
                DelayedBlast proj = host.AddComponent<DelayedBlast>();
                // Damage values are clamped to zero or more. The blast is given the same travel
                // time the clients animate.
                proj.Init(owner, hit, travel, radius,
                    Mathf.Max(0, Cfg.RasenshurikenEnemyDamage.Value), Mathf.Max(0, Cfg.RasenshurikenPlayerDamage.Value),
                    Mathf.Max(0, Cfg.RasenshurikenPropDamage.Value), 22f, "Rasenshuriken");
                // the start point, travel time and burst radius ride along in the rotation
                RpcPlayEffect(RasenshurikenBlades, hit, new Quaternion(start.x, start.y, start.z, travel + Mathf.Round(radius * 10f) * 1000f));
            }
            catch (Exception e) { Plugin.Log.LogError("Rasenshuriken failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == RasenshurikenBlades)
            {
                // Decodes w = travel + round(radius × 10) × 1000. Radius 5 with travel 1.2 gives
                // 50001.2, which decodes as 50 tenths (5.0) and 1.2 seconds; travel stays under 8,
                // so it never spills into the thousands.
                float radiusTenths = Mathf.Floor(rotation.w / 1000f);
                float radius = radiusTenths / 10f;
                float travel = rotation.w - radiusTenths * 1000f;
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                // Passes the sent start through PokeAim.StartPoint, falls back to radius 1, and
                // uses a default sound event when spell data is missing.
                Fx.Rasenshuriken(from, position, travel, Mathf.Max(1f, radius), spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
