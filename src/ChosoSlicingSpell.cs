/*
 * Throws a flat fan of three discs on the server. Each disc's direction is the aim turned about
 * world up, and each has its own distance from FreeDistance. Everything in that disc's capsule is
 * struck once per cast across all discs, using the Slice settings. One RPC per disc sends the
 * visual start, the direction and the distance to the clients. Those clients spawn a moving disc
 * visual at Speed.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Slicing Exorcism: spinning blood discs fly out in a fan along the aim; each thing on a disc's
    // path up to a wall is struck once.
    public class ChosoSlicingSpell : CharmySpellBase
    {
        /// <summary>
        /// Spread is degrees between discs. Speed is used only by the client disc visual.
        /// </summary>
        private const float Range = 25f, Spread = 20f, Speed = 24f, Width = 0.5f;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 aim);
                Vector3 start = TipOr(from);
                // The set is keyed by each victim's Key, so a thing lying on two discs' paths is
                // struck once and counted once in the log.
                var struck = new HashSet<UnityEngine.Object>();
                // i of −1, 0 and 1 gives discs at −20°, 0° and +20° of yaw.
                for (int i = -1; i <= 1; i++)
                {
                    // Turning about Vector3.up keeps the aim's vertical part, so all three discs
                    // share the aim's pitch.
                    Vector3 dir = Quaternion.AngleAxis(i * Spread, Vector3.up) * aim;
                    // Each disc gets its own distance, so one disc stopping short does not shorten
                    // the others.
                    float dist = Combat.FreeDistance(from, dir, Range, 0.3f, casterPawn.transform);
                    foreach (Combat.Victim v in Combat.GatherCapsule(NetworkcasterIdentity, from, from + dir * dist, Width, Combat.BreakValuables))
                        if (struck.Add(v.Key))
                            Combat.Strike(v, NetworkcasterIdentity, dir, Cfg.SliceEnemyDamage.Value, Cfg.SlicePlayerDamage.Value, Cfg.SlicePropDamage.Value, Cfg.SliceForce.Value);
                    // Direction travels in xyz and the disc's distance in w, so the visual stops
                    // where the strike stopped.
                    RpcPlayEffect((SpellEffectType)Fx.ChosoSlicingCode, start, new Quaternion(dir.x, dir.y, dir.z, dist));
                }
                Plugin.Log.LogInfo($"Slicing Exorcism hit {struck.Count} thing(s).");
            }
            catch (Exception ex) { Plugin.Log.LogError("Slicing Exorcism failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.ChosoSlicingCode)
            {
                Sound(position);
                // The disc visual flies from the sent start along the sent direction for the sent
                // distance.
                new GameObject("MOD_ChosoDisc").AddComponent<ChosoDiscFx>().Init(position, new Vector3(rotation.x, rotation.y, rotation.z), rotation.w, Speed,
                    spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
