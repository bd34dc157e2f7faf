using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Heat Wave: both faces of Todoroki's dual quirk in one cast.
    ///
    ///  - a ring of ice round you: monsters in range are held for a moment
    ///  - then the heat follows: the holds are released and everything in range is
    ///    struck and thrown outward
    /// </summary>
    public class TodorokiHeatWaveSpell : Spell
    {
        private const SpellEffectType HeatWaveEffect = (SpellEffectType)Fx.TodorokiHeatCode;
        /// <summary>
        /// This is the same value as Glacier's ice piece, and both handlers draw it the same way.
        /// </summary>
        private const SpellEffectType IcePieceEffect = (SpellEffectType)Fx.TodorokiIceBlockCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (this.spellData == null)
                this.spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            if (!NetworkServer.active || this.casterPawn == null)
                return;

            try
            {
                Transform t = this.casterPawn.transform;
                float radius = Mathf.Clamp(Cfg.TodorokiHeatRadius.Value, 2f, 40f);
                float freeze = Mathf.Clamp(Cfg.TodorokiHeatFreezeSeconds.Value, 0.2f, 10f);
                Vector3 center = t.position + Vector3.up;
                Mirror.NetworkIdentity caster = NetworkcasterIdentity;

                // The ice part: freeze now, release together with the wave's throw.
                List<YAPYAP.NpcBehaviour> frozen = new List<YAPYAP.NpcBehaviour>();
                // Each hold uses a key of its own, so it lasts only as long as this cast asked for.
                string holdKey = HoldKeys.New("TodorokiHeat");
                foreach (YAPYAP.NpcBehaviour n in LawKit.Monsters(center, radius, t))
                {
                    if (Combat.IsProtectedNpc(n)) continue;
                    // The hold lasts half a second past the delayed blast, so it cannot lapse
                    // before the blast releases it. Monsters for which Add fails are neither
                    // listed nor shown frozen.
                    if (!NpcHold.Add(n, holdKey, freeze + 0.5f)) continue;
                    frozen.Add(n);
                    RpcPlayEffect(IcePieceEffect,
                        n.transform.position,
                        new Quaternion(freeze, (float)n.netId, 0f, 0f));
                }

                // The wave part, behind the ice.
                // The damages are read here, at cast time, not inside the delayed callback.
                int npcD = Mathf.Max(0, Cfg.TodorokiHeatEnemyDamage.Value);
                int plD = Mathf.Max(0, Cfg.TodorokiHeatPlayerDamage.Value);
                int prD = Mathf.Max(0, Cfg.TodorokiHeatPropDamage.Value);
                float force = Mathf.Clamp(Cfg.TodorokiHeatForce.Value, 0f, 100f);
                LawKitLater.Run(freeze, delegate
                {
                    // A monster destroyed during the freeze compares equal to null and is skipped.
                    foreach (YAPYAP.NpcBehaviour n in frozen)
                        if (n != null) NpcHold.Release(n, holdKey);

                    // Victims are gathered when the blast fires, not at cast time, but around the
                    // centre taken at cast time.
                    foreach (Combat.Victim v in LawKit.Around(caster, center, radius))
                    {
                        Vector3 d = v.Point - center; d.y = 0f;
                        // A victim right at the centre is thrown forward, so the direction never
                        // normalizes from zero.
                        if (d.sqrMagnitude < 0.01f) d = Vector3.forward;

                        LawKit.Strike(v, caster, (d.normalized + Vector3.up * 0.4f).normalized,
                            npcD, plD, prD, force);
                    }
                });

                // x carries the radius and y the freeze time.
                RpcPlayEffect(HeatWaveEffect,
                    center, new Quaternion(radius, freeze, 0f, 0f));
                Plugin.Log.LogInfo("Heat Wave froze " + frozen.Count + " monster(s).");
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Heat Wave failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == HeatWaveEffect)
            {
                Fx.TodorokiHeat(position, rotation.x, rotation.y, this.spellData != null ? this.spellData.impactEvent : default(FMODUnity.EventReference));
                Fx.PlaySound(this.spellData != null ? this.spellData.castEvent : default(FMODUnity.EventReference), position);
                return;
            }

            if (effectType == IcePieceEffect)
            {
                Fx.TodorokiIceBlock(position, rotation.x);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }
}
