/*
 * Runs a flurry of timed blows followed by a closing shockwave, and turns three effect codes into
 * visuals. Cast clamps the settings, sends the aura code once, then hands SanjiKitRepeat a
 * per-blow callback and a closing callback. Both callbacks share the pawn, the caster identity and
 * the landed counter captured in Cast. Each blow sends its own code, and the closing callback
 * sends the final one. Show matches the incoming code and builds the aura that follows the caster,
 * a flash per blow, or the final ring with a shake and a sound.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// ANNIHILATION TYPE — a flurry of blows spread over a few seconds, each
    /// landing on an enemy in front of the caster while an aura surrounds
    /// them; a final shockwave around the caster closes the flurry.
    /// </summary>
    public class AkazaAnnihilationSpell : SanjiKitSpell
    {
        private const int AkazaAnnihilationChannel = Fx.AkazaAnnihilationCode;
        private const int AkazaAnnihilationBlowChannel = Fx.AkazaBlowCode;
        private const int AkazaAnnihilationFinalChannel = Fx.AkazaFinalCode;

        protected override string Label { get { return "Annihilation Type"; } }

        protected override void Cast()
        {
            float radius = Mathf.Clamp(Cfg.AkazaAnnihilationRadius.Value, 2f, 40f);
            int blows = Mathf.Clamp(Cfg.AkazaAnnihilationBlows.Value, 1, 100);
            float seconds = Mathf.Clamp(Cfg.AkazaAnnihilationSeconds.Value, 0.2f, 10f);
            // Spacing between blows. For example, 3 seconds and 10 blows gives one blow every 0.3
            // s, and the span passed to the repeat is seconds - every, which is 2.7 s here.
            float every = seconds / blows;
            int blowDmg = Mathf.Max(0, Cfg.AkazaAnnihilationBlowDamage.Value);

            NetworkIdentity id = NetworkcasterIdentity;
            Pawn pawn = casterPawn;
            int landed = 0;
            Send(AkazaAnnihilationChannel, pawn.transform.position,
                new Quaternion(pawn.netId, seconds, radius, 0f));
            SanjiKitRepeat.Run("AkazaAnnihilation", 0.1f, every, seconds - every, i =>
            {
                // A gone or dead caster returns false. A blow that finds no target still returns
                // true.
                if (pawn == null || pawn.IsDead) return false;
                Vector3 at = pawn.transform.position + Vector3.up;
                List<NpcBehaviour> inCone = SanjiKit.InCone(at, pawn.transform.forward,
                    radius, 180f, pawn.transform);
                if (inCone.Count == 0) return true; // nothing to hit this blow
                // Cycles through whoever is in the cone by tick index. With 3 enemies, tick 4
                // strikes the second one, inCone[1].
                NpcBehaviour v = inCone[i % inCone.Count];
                Vector3 dir = SanjiKit.Flat(v.CenterPosition - at);
                Combat.HitNpc(v, blowDmg, dir, 3f, id);
                landed++;
                // Only the flat direction's x and z are sent. Show rebuilds the vector with y set
                // to 0.
                Send(AkazaAnnihilationBlowChannel, v.CenterPosition,
                    new Quaternion(dir.x, dir.z, 0f, 0f));
                return true;
            }, delegate
            {
                // The shockwave is applied only where a server is running and the caster is still
                // alive.
                if (!NetworkServer.active || pawn == null || pawn.IsDead) return;
                Vector3 at = pawn.transform.position + Vector3.up * 0.8f;
                float finalRadius = Mathf.Clamp(Cfg.AkazaAnnihilationFinalRadius.Value, 1f, 20f);
                int boomed = SanjiKit.Burst(id, at, finalRadius,
                    Mathf.Max(0, Cfg.AkazaAnnihilationFinalDamage.Value), 0,
                    Mathf.Max(0, Cfg.AkazaAnnihilationPropDamage.Value), 22f, 0.5f);
                Send(AkazaAnnihilationFinalChannel, at,
                    new Quaternion(finalRadius, 0f, 0f, 0f));
                // landed counts only blows that found a target, not every scheduled tick.
                Plugin.Log.LogInfo("Annihilation Type: " + landed + " blow(s), final shockwave hit "
                    + boomed + ".");
            });
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code == AkazaAnnihilationChannel)
            {
                Pawn caster = CasterNamed(data.x);
                if (caster != null)
                {
                    GameObject ch = new GameObject("MOD_AkazaAuraFx");
                    AkazaAuraFx fx = ch.AddComponent<AkazaAuraFx>();
                    fx.Init(caster, data.y);
                }
                Fx.PlaySound(CastSound, position);
                return true;
            }
            if (code == AkazaAnnihilationBlowChannel)
            {
                GameObject go = new GameObject("MOD_AkazaBlowFx");
                AkazaImpactFx fx = go.AddComponent<AkazaImpactFx>();
                fx.Init(position, new Vector3(data.x, 0f, data.y), 0.9f, 0.3f);
                return true;
            }
            if (code == AkazaAnnihilationFinalChannel)
            {
                GameObject go = new GameObject("MOD_AkazaFinalFx");
                AkazaImpactFx fx = go.AddComponent<AkazaImpactFx>();
                fx.Init(position, Vector3.forward, data.x, 0.7f);
                Fx.Shake(position, 20f, 0.6f);
                Fx.PlaySound(Impact, position);
                return true;
            }
            return false;
        }
    }
}
