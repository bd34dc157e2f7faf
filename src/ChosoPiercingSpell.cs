/*
 * Fires a straight strike along the caster's aim on the server. The ray length comes from
 * Combat.FreeDistance, everything in a capsule along that segment is struck with the Slice
 * settings, and hits are counted for the log. One RPC then carries the end point as the position
 * and the visual start in the rotation's xyz. Each client's handler rebuilds the start point and
 * spawns the beam visual with the same width.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Piercing Blood: a beam of compressed blood along the aim that strikes everything on its
    // line up to the first wall.
    public class ChosoPiercingSpell : CharmySpellBase
    {
        /// <summary>
        /// Range is the longest ray handed to FreeDistance. Width is both the capsule radius and
        /// the beam's visual width.
        /// </summary>
        private const float Range = 40f, Width = 0.35f;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Damage is decided only on the server; clients only get the RPC.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 dir);
                // The capsule and the beam end at the distance FreeDistance returns for this ray,
                // with Range given as its limit.
                Vector3 to = from + dir * Combat.FreeDistance(from, dir, Range, 0.1f, casterPawn.transform);
                int hits = 0;
                foreach (Combat.Victim v in Combat.GatherCapsule(NetworkcasterIdentity, from, to, Width, Combat.BreakValuables))
                    if (Combat.Strike(v, NetworkcasterIdentity, dir, Cfg.SliceEnemyDamage.Value, Cfg.SlicePlayerDamage.Value, Cfg.SlicePropDamage.Value, Cfg.SliceForce.Value)) hits++;
                // The visual start comes from TipOr and can differ from the aim point used for
                // hits.
                Vector3 start = TipOr(from);
                // The beam's start travels in the quaternion's xyz.
                RpcPlayEffect((SpellEffectType)Fx.ChosoPiercingCode, to, new Quaternion(start.x, start.y, start.z, 0f));
                Plugin.Log.LogInfo($"Piercing Blood hit {hits} thing(s).");
            }
            catch (Exception ex) { Plugin.Log.LogError("Piercing Blood failed: " + ex); }
        }

        /// <summary>
        /// This runs on each client for the RPC. Only the piercing code is handled here; every
        /// other effect goes to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.ChosoPiercingCode)
            {
                // The start sent in xyz passes through PokeAim.StartPoint before the beam is
                // drawn.
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                new GameObject("MOD_ChosoBeam").AddComponent<ChosoBeamFx>().Init(from, position, Width);
                Sound(position, true);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
