/*
 * Repeats a ground burst around the caster a configured number of times and shows it with one
 * effect. Cast schedules the waves through SanjiKitRepeat, and each wave adds its hit count to a
 * shared total that is logged when the waves end. A single effect code carries the wave count,
 * spacing and radius, so the client side plays the whole sequence from one message.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// CHAOTIC TYPE — waves of ground force around the caster: every wave is
    /// a burst that strikes enemies, players and props within the radius and
    /// pushes them away.
    /// </summary>
    public class AkazaChaosSpell : SanjiKitSpell
    {
        private const int AkazaChaosChannel = Fx.AkazaChaosCode;

        protected override string Label { get { return "Chaotic Type"; } }

        protected override void Cast()
        {
            float radius = Mathf.Clamp(Cfg.AkazaChaosRadius.Value, 1f, 20f);
            int waves = Mathf.Clamp(Cfg.AkazaChaosWaves.Value, 1, 20);
            float every = Mathf.Clamp(Cfg.AkazaChaosWaveEvery.Value, 0.05f, 3f);
            NetworkIdentity id = NetworkcasterIdentity;
            Pawn pawn = casterPawn;
            int total = 0;
            // The span is every * (waves - 1). For example, 5 waves every 0.4 s gives 1.6 s.
            SanjiKitRepeat.Run("AkazaChaos", 0.05f, every, every * (waves - 1), i =>
            {
                if (pawn == null || pawn.IsDead) return false;
                // Settings are reread and clamped on every wave, so damage and force come from the
                // config at the time each wave fires.
                total += SanjiKit.Burst(id, pawn.transform.position + Vector3.up, radius,
                    Mathf.Max(0, Cfg.AkazaChaosEnemyDamage.Value),
                    Mathf.Max(0, Cfg.AkazaChaosPlayerDamage.Value),
                    Mathf.Max(0, Cfg.AkazaChaosPropDamage.Value),
                    Mathf.Clamp(Cfg.AkazaChaosForce.Value, 0f, 60f));
                return true;
            }, delegate { Plugin.Log.LogInfo("Chaotic Type: " + total + " hit(s)."); });
            // The caster's netId, wave count, spacing and radius are packed into one Quaternion.
            // Show rounds y back to an int wave count.
            Send(AkazaChaosChannel, pawn.transform.position,
                new Quaternion(pawn.netId, waves, every, radius));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != AkazaChaosChannel) return false;
            Pawn caster = CasterNamed(data.x);
            GameObject go = new GameObject("MOD_AkazaChaosFx");
            AkazaFlurryFx fx = go.AddComponent<AkazaFlurryFx>();
            fx.Init(caster, position, Mathf.RoundToInt(data.y), data.z, data.w);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
