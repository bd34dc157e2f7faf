/*
 * Casting this spell sends a water wave across the ground in a horizontal cone in front of the
 * caster. Only the server does the work: it picks a flat direction from the caster's aim, finds
 * the ground under the caster, and clamps the configured range, cone angle and duration. It then
 * spawns a KisameWaveRunner that applies the hits over time. It also broadcasts one effect RPC,
 * and every client decodes that RPC in the override below to draw the wave; any other effect type
 * goes to the base handler.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class KisameExplodingWaveSpell : Spell
    {
        public override bool IsInstantCast
        {
            get { return true; }
        }

        /// <summary>
        /// spellData is filled from SpellDataStore only when nothing assigned it, and this happens
        /// before base.Awake, so the base setup already sees it.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            // Clients, and casts with no caster pawn, stop here after the base activation, so only
            // the server spawns the runner and sends the RPC.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                Transform origin = casterPawn.transform;

                Vector3 aimAt;
                Vector3 fwd;
                PokeAim.Get(casterPawn, out aimAt, out fwd);

                // The direction tries three sources in turn: the aim forward flattened, then the
                // caster's own forward flattened, then world forward. Aiming straight up or down
                // flattens to almost zero, and normalizing that would give no usable direction.
                Vector3 dir = DomainHelpers.Flat(fwd);
                if (dir.sqrMagnitude < 0.0001f)
                {
                    dir = DomainHelpers.Flat(origin.forward);
                }

                if (dir.sqrMagnitude < 0.0001f)
                {
                    dir = Vector3.forward;
                }

                dir.Normalize();

                // The ground search starts 0.3 units above the caster's feet and looks at most 3
                // units down.
                Vector3 source = Combat.GroundBelow(origin.position + Vector3.up * 0.3f, origin, 3f);
                float range = Mathf.Clamp(Cfg.KisameWaveRange.Value, 4f, 40f);
                float angle = Mathf.Clamp(Cfg.KisameWaveAngle.Value, 20f, 180f);
                float seconds = Mathf.Clamp(Cfg.KisameWaveSeconds.Value, 0.3f, 6f);
                // Yaw is the compass angle of dir about the up axis. For example, dir (0,0,1)
                // gives 0 degrees and dir (1,0,0) gives 90 degrees.
                float yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;

                GameObject runner = new GameObject("MOD_KisameWave");
                KisameWaveRunner sweep = runner.AddComponent<KisameWaveRunner>();
                sweep.Init(NetworkcasterIdentity, source, dir, range, angle, seconds);

                // The Quaternion is not a rotation here. It carries four floats: x is range, y is
                // seconds, z is yaw and w is cone angle. The decoder below must read them in the
                // same order.
                RpcPlayEffect(
                    (SpellEffectType)Fx.KisameWaveCode,
                    source,
                    new Quaternion(range, seconds, yaw, angle));

                Plugin.Log.LogInfo(string.Format("Exploding Wave: {0:0.#}m flood.", range));
            }
            catch (Exception error)
            {
                Plugin.Log.LogError("Exploding Wave failed: " + error);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Codes are compared as ints. Only the wave code is handled here; every other effect
            // falls through to the base.
            if ((int)(SpellEffectType)Fx.KisameWaveCode == (int)effectType)
            {
                Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                Vector3 center = position;
                float range = rotation.x;
                float seconds = rotation.y;
                float yaw = rotation.z;

                float angle = rotation.w;

                Fx.KisameWave(
                    caster,
                    center,
                    range,
                    seconds,
                    yaw,
                    angle,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                // Returning here stops the base handler from also acting on the wave code.
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
