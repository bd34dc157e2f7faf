/*
 * Casts one straight capsule along the aim and strikes each victim it gathers, counting the
 * strikes that land. It then sends the start, direction and length to every client. There, Show
 * unpacks the direction from x, y and z and the length from w to draw the rift and place its
 * sounds.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

// ====================================================================
//  YamiDimensionSpell.cs - Dimension Slash: a rift along the aim (server).
//
//  One straight capsule along the aim strikes everything on the line;
//  every client then draws the rift and plays the cut.
// ====================================================================

namespace JujutsuWand
{
    public class YamiDimensionSpell : NoelleSpell
    {
        private const int DimensionWave = Fx.YamiDimensionCode;

        protected override string Label { get { return "Dimension Slash"; } }

        protected override void Cast()
        {
            Vector3 aim, dir;
            PokeAim.Get(casterPawn, out aim, out dir);
            float max = Mathf.Clamp(Cfg.YamiDimensionRange.Value, 3f, 150f);
            float width = Mathf.Clamp(Cfg.YamiDimensionWidth.Value, 0.3f, 10f);
            // The capsule starts half a meter past the aim point and has a radius of half the
            // width, so a width of 2 gives a radius of 1.
            Vector3 start = aim + dir * 0.5f;
            int cut = 0;
            List<Combat.Victim> hit = Combat.GatherCapsule(
                NetworkcasterIdentity, start, start + dir * max, width * 0.5f,
                Combat.BreakValuables);
            for (int i = 0; i < hit.Count; i++)
            {
                if (Combat.Strike(hit[i], NetworkcasterIdentity, dir,
                    Mathf.Max(0, Cfg.YamiDimensionEnemyDamage.Value),
                    Mathf.Max(0, Cfg.YamiDimensionPlayerDamage.Value),
                    Mathf.Max(0, Cfg.YamiDimensionPropDamage.Value), 14f)) cut++;
            }

            // w carries the full configured range, not the distance to whatever was hit, so the
            // rift is always drawn at full length.
            Send(DimensionWave, start,
                new Quaternion(dir.x, dir.y, dir.z, max));
            Plugin.Log.LogInfo($"Dimension Slash cut {cut} thing(s).");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != DimensionWave) return false;
            new GameObject("MOD_YamiDimensionFx").AddComponent<YamiRiftFx>()
                .Init(position, new Vector3(data.x, data.y, data.z), data.w);
            Fx.PlaySound(CastSound, position);
            // The impact sound sits along the rift at most 12 m from the start. A 30 m range still
            // places it at 12 m.
            Fx.PlaySound(Impact, position + new Vector3(data.x, data.y, data.z)
                * Mathf.Min(data.w, 12f));
            return true;
        }
    }
}
