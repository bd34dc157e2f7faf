/*
 * Shows the caster's mirrors sweeping out to a spot along the crosshair and marks every living
 * monster near that spot on all screens. The server measures the aim against walls, works out the
 * end point and how long the sweep takes, and then sends one scout effect plus one reveal effect
 * per monster found. The effect handler below runs where those calls arrive and unpacks the
 * numbers carried in each quaternion to draw the sweep and the marks.
 */
using System;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ======================== MIRROR ("Scout") ==============================
    // Cast it and the caster's mirrors briefly go up where the crosshair is
    // aimed, stopping short of the first wall, and every living monster
    // within the reveal radius of that spot is shown on every screen.
    public class GaucheScoutSpell : CharmySpellBase
    {
        const int ScoutEffect = Fx.GaucheScoutCode;
        const int RevealEffect = Fx.GaucheScoutRevealCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server picks the spot and the monsters; other machines see the result
            // through the effect calls below.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);
                float range = Mathf.Clamp(Cfg.GaucheScoutRange.Value, 2f, 100f);
                // The sweep stops at walls, measured before, so the reveal
                // can't reach through the level geometry either.
                float reach = Combat.FreeDistance(eye, dir, range, 0.25f, casterPawn.transform);
                // The end point sits 0.6 short of the wall but at least 0.5 along the aim, so a
                // free reach of 10 puts it 9.4 out.
                Vector3 dest = eye + dir * Mathf.Max(0.5f, reach - 0.6f);
                Vector3 fwd = TipOr(eye);
                // Travel time at 18 units per second, kept between 0.15 and 3; a 9-unit sweep
                // takes 0.5 seconds.
                float burst = Mathf.Clamp(Vector3.Distance(fwd, dest) / 18f, 0.15f, 3f);
                float seconds = Mathf.Clamp(Cfg.GaucheScoutSeconds.Value, 1f, 60f);
                float radius = Mathf.Clamp(Cfg.GaucheScoutRevealRadius.Value, 1f, 60f);

                // The w slot carries rounded seconds times ten plus the travel time, which stays
                // below 10: 5 seconds and 0.5 of travel give 50.5.
                RpcPlayEffect((SpellEffectType)ScoutEffect, dest,
                    new Quaternion(fwd.x, fwd.y, fwd.z, burst + Mathf.Round(seconds) * 10f));

                int found = 0;
                foreach (NpcBehaviour npc in Combat.FindEnemies(dest, radius))
                {
                    if (npc == null || npc.IsKilled) continue;
                    RpcPlayEffect((SpellEffectType)RevealEffect, npc.CenterPosition,
                        new Quaternion(npc.netId, seconds, burst, 0f));
                    found++;
                }
                Plugin.Log.LogInfo("Mirror Scout: " + found + " monster(s) shown.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Mirror Scout failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case ScoutEffect:
                {
                    // Undoes that packing: 50.5 splits into 5 seconds and 0.5 of travel.
                    float seconds = Mathf.Floor(rotation.w / 10f);
                    float burst = rotation.w - seconds * 10f;
                    Vector3 start = PokeAim.StartPoint(this,
                        new Vector3(rotation.x, rotation.y, rotation.z));
                    Fx.GaucheScout(start, position, burst, seconds);
                    Sound(start, false);
                    return;
                }
                case RevealEffect:
                    Fx.GaucheReveal((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z);
                    return;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                        effectType, position, rotation);
                    return;
            }
        }
    }
}
