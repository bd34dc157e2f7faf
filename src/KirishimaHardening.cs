/*
 * Applies Harden to the caster by combining a damage-taken factor from HeroKit.Guard with
 * KirishimaSteady's knockback filter, both for one clamped duration. It then broadcasts an effect
 * so clients draw the rock skin. KirishimaSteady stores an expiry time per key and, on the server
 * only, adds a PlayerHits filter that zeroes impact force on its owner's hits until that time.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Harden: less damage taken and no knockback for a while.</summary>
    public class KirishimaHardenSpell : HeroSpell
    {
        protected override string Label => "Harden";

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.KirishimaHardenSeconds.Value, 0.5f, 60f);
            // The taken-damage factor is clamped to 0..1, so a config value above 1 cannot make
            // the caster take extra damage.
            HeroKit.Guard(casterPawn, "KirishimaHarden", Mathf.Clamp01(Cfg.KirishimaHardenDamageTaken.Value), seconds);
            KirishimaSteady.Add(casterPawn, "KirishimaHarden", seconds);
            // The quaternion only carries data: x holds the caster's netId and y the duration,
            // which OnFx reads back in that order.
            Send(Fx.KirishimaHardenCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds, 0f, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.KirishimaHardenCode) { return false; }
            Pawn pawn = Named(q.x);
            if (pawn != null) { Fx.KirishimaRockSkin(pawn, q.y, false, CastSound); }
            return true;
        }
    }

    /// <summary>While active, hits on the user carry no impact force.</summary>
    internal static class KirishimaSteady
    {
        static readonly Dictionary<string, float> Until = new Dictionary<string, float>();
        public static void Add(Pawn p, string key, float seconds)
        {
            if (p == null || !Mirror.NetworkServer.active) { return; }
            string full = "KirishimaSteady_" + key + "_" + p.netId;
            Until[full] = Time.time + seconds;
            PlayerHits.AddFilter(full, 110, hit =>
            {
                if (hit.Pawn != p) { return; }
                // Expiry is only checked when a hit arrives: the first hit after the end time
                // removes both the filter and its entry and keeps its force.
                if (p == null || !Until.TryGetValue(full, out float end) || Time.time > end)
                {
                    PlayerHits.RemoveFilter(full); Until.Remove(full); return;
                }
                hit.ImpactForce = 0f;
            });
        }
    }
}
