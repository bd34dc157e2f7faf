using System;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using Mirror;

// ====================================================================
//  YamiSlashSpell.cs - Avidya Slash: a crescent of cut reality (server).
//
//  Three capsule sweeps side by side along the aim, from the caster's
//  chest up to the first wall, strike every enemy, breakable and player
//  in the band once. Every client then draws the crescents.
// ====================================================================

namespace JujutsuWand
{
    public class YamiSlashSpell : NoelleSpell
    {
        private const int SlashWave = Fx.YamiSlashCode;

        protected override string Label { get { return "Avidya Slash"; } }

        protected override void Cast()
        {
            // -- the cut itself: a capsule fan along the aim ------------
            Vector3 aim, look;
            PokeAim.Get(casterPawn, out aim, out look);
            // mostly level, with only a little of the aim's pitch
            Vector3 dir = (NoelleKit.Flat(look) + Vector3.up * Mathf.Clamp(look.y, -0.3f, 0.3f)).normalized;
            Vector3 chest = casterPawn.transform.position + new Vector3(0f, 1.1f, 0f);
            float max = Mathf.Clamp(Cfg.YamiSlashRange.Value, 2f, 60f);
            // the crescent ends on the first wall instead of passing it
            float free = Combat.FreeDistance(chest, dir, max, 0.3f, casterPawn.transform);
            // The cut reaches at least 1.5 m even when a wall is right in front.
            float reach = Mathf.Max(1.5f, free);
            float width = Mathf.Clamp(Cfg.YamiSlashWidth.Value, 0.5f, 10f);
            Vector3 horiz = Vector3.Cross(Vector3.up, NoelleKit.Flat(dir)); // the fan's sideways axis
            HashSet<UnityEngine.Object> done = new HashSet<UnityEngine.Object>();
            int cut = 0;

            for (int i = -1; i <= 1; i++)
            {
                // The three bands sit at −0.33, 0 and +0.33 of the width, and each has a radius of
                // 0.3 × width. For a width of 3 m that means offsets of ±0.99 m and a radius of
                // 0.9 m.
                Vector3 off = horiz * (i * width * 0.33f);
                List<Combat.Victim> band = Combat.GatherCapsule(
                    NetworkcasterIdentity, chest + off,
                    chest + off + dir * reach, width * 0.3f, Combat.BreakValuables);
                for (int k = 0; k < band.Count; k++)
                {
                    Combat.Victim v = band[k];
                    if (v.Key == null || !done.Add(v.Key)) continue; // a thing hit by two arcs takes one blow
                    if (Combat.Strike(v, NetworkcasterIdentity, dir,
                        Mathf.Max(0, Cfg.YamiSlashEnemyDamage.Value),
                        Mathf.Max(0, Cfg.YamiSlashPlayerDamage.Value),
                        Mathf.Max(0, Cfg.YamiSlashPropDamage.Value), 10f)) cut++;
                }
            }

            // crescents out: w carries the travel distance below 1000 and
            // the width in decimeters times 1000 above it
            Send(SlashWave, chest, new Quaternion(
                dir.x, dir.y, dir.z, reach + Mathf.Round(width * 10f) * 1000f));
            Plugin.Log.LogInfo($"Avidya Slash cut {cut} thing(s).");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != SlashWave) return false;
            Vector3 dir = new Vector3(data.x, data.y, data.z);
            // For example, a width of 2.5 m and a reach of 12.3 m send w = 25012.3, which gives 25
            // decimetres and 12.3 m. This works only because the reach is clamped below 1000.
            float decimeters = Mathf.Floor(data.w / 1000f); // width
            float reach = data.w - decimeters * 1000f; // meters
            new GameObject("MOD_YamiSlashFx").AddComponent<YamiCrescentsFx>()
                .Init(position, dir, reach, Mathf.Max(0.5f, decimeters / 10f));
            Fx.PlaySound(CastSound, position);
            Fx.PlaySound(Impact, position + dir * reach);
            return true;
        }
    }
}
