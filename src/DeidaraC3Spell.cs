/*
 * Picks a landing spot where the caster is aiming and starts a server-side DelayedBlast there,
 * which does the damage after the fall time. It then sends the arc shape to every client through
 * the effect RPC. The aim ray, floor and headroom queries all run on the server. Clients only
 * receive the landing point and four packed numbers, which the RPC override passes to Fx.DeidaraC3
 * along with the impact sound.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// C3. A single piece of clay comes down in an arc onto the spot the caster is
    /// looking at, and blows up there after the fall time.
    /// </summary>
    public class DeidaraC3Spell : Spell
    {
        private const int MeteorFx = Fx.DeidaraC3Code;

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
                Vector3 pos, look;
                PokeAim.Get(casterPawn, out pos, out look);
                NetworkIdentity id = NetworkcasterIdentity;

                float reach = Mathf.Clamp(Cfg.C3Range.Value, 5f, 120f);
                Combat.TargetHit hit = Combat.CastForTarget(id, netIdentity, pos, look, reach, 0.5f);
                // If the cast found nothing, the end point is pulled 0.4 back along the look
                // direction.
                Vector3 target = hit.Found ? hit.Point : hit.Point - look * 0.4f;

                // Brought down onto the floor under where he is looking.
                Vector3 at = Combat.FloorBelow(target + Vector3.up * 0.5f, casterPawn.transform, 40f);

                // The arc is kept under whatever roof is above the spot: the less
                // headroom, the lower and flatter it comes in.
                float roof = Combat.HeadroomAbove(at + Vector3.up * 0.3f, null, 18f) + 0.3f;
                // With roof 3.3 (3.0 of headroom), fade is 1.0 and apex is 3.3 - 2.6 - 0.3 = 0.4;
                // with roof 18.3, fade caps at 1.3 and apex at 12.
                float fade = Mathf.Clamp((roof - 0.4f) / 2.9f, 0.4f, 1.3f);
                float apex = Mathf.Clamp(roof - 2.6f * fade - 0.3f, 0.4f, 12f);
                float fall = Mathf.Clamp(Cfg.C3FallSeconds.Value, 0.3f, 6f);
                float blast = Mathf.Clamp(Cfg.C3BlastRadius.Value, 1f, 40f);

                var runner = new GameObject("MOD_C3").AddComponent<DelayedBlast>();
                // The blast is centred 1 unit above the floor point; damage comes from this
                // runner, while the RPC below carries only the visual.
                runner.Init(id, at + Vector3.up * 1f, fall, blast,
                    Mathf.Max(0, Cfg.C3EnemyDamage.Value), Mathf.Max(0, Cfg.C3PlayerDamage.Value),
                    Mathf.Max(0, Cfg.C3PropDamage.Value), 26f, "C3");

                // Packs apex, fall time, fade and blast radius into x, y, z and w; the override
                // hands them to Fx.DeidaraC3 in that order.
                RpcPlayEffect((SpellEffectType)MeteorFx, at, new Quaternion(apex, fall, fade, blast));

                Plugin.Log.LogInfo($"C3 dropping {Vector3.Distance(casterPawn.transform.position, at):0.#}m away.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("C3 failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == MeteorFx)
            {
                EventReference impact = GameParts.ExplosionSfx.IsNull
                    ? (spellData != null ? spellData.impactEvent : default)
                    : GameParts.ExplosionSfx;
                Fx.DeidaraC3(position, rotation.x, rotation.y, rotation.z, rotation.w, impact);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
