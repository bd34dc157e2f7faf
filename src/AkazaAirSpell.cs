/*
 * Fires an air shot from the hand to the crosshair point, on the server. Flight time is the
 * distance divided by the configured speed, clamped to 0.05–5 s. A DelayedBlast is set at the
 * target to go off after that time, with the configured radius, damage and force. The start point
 * and a packed time-and-radius value are broadcast, and each client's Show spawns an AkazaAirFx
 * and plays the sound.
 */
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // Air Type: a shot of air from the hand to the crosshair that blasts where it arrives.
    // ToF 19701: start xyz, (travel seconds + radius*10 * 1000)
        public class AkazaAirSpell : SanjiKitSpell
    {
        protected override string Label { get { return "Air Type"; } }
        protected override void Cast()
        {
            Vector3 eye, fwd;
            PokeAim.Get(casterPawn, out eye, out fwd);
            float range = Mathf.Clamp(Cfg.AkazaAirRange.Value, 3, 80);
            Combat.TargetHit th = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, fwd, range, 0.5f);
            // When nothing is found, the point is pulled 0.3 back toward the caster.
            Vector3 at = th.Found ? th.Point : th.Point - fwd * 0.3f;
            Vector3 start = Tip(eye);
            float speed = Mathf.Clamp(Cfg.AkazaAirSpeed.Value, 2, 120);
            // For example, a target 12 away at speed 30 gives 0.4 s. A target 0.5 away gives
            // 0.0167 s, which is raised to 0.05 s.
            float time = Mathf.Clamp(Vector3.Distance(start, at) / speed, 0.05f, 5);
            float radius = Mathf.Clamp(Cfg.AkazaAirRadius.Value, 0.3f, 8);
            DelayedBlast b = new GameObject("MOD_AkazaAir").AddComponent<DelayedBlast>();
            b.Init(NetworkcasterIdentity, at, time, radius,
                   Mathf.Max(0, Cfg.AkazaAirEnemyDamage.Value), Mathf.Max(0, Cfg.AkazaAirPlayerDamage.Value),
                   Mathf.Max(0, Cfg.AkazaAirPropDamage.Value), Mathf.Clamp(Cfg.AkazaAirForce.Value, 0, 80),this.Label);
            // The radius goes in the thousands and the time in the remainder. A radius of 2.5 and
            // a time of 0.4 give 25000.4.
            Send(Fx.AkazaAirCode, at, new Quaternion(start.x, start.y, start.z, time + Mathf.Round(radius * 10) * 1000));
        }
        /// <summary>
        /// Show returns false on any other code, so the code is left for other handlers.
        /// </summary>
        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.AkazaAirCode) return false;
            float seconds = Mathf.Floor(data.w / 1000f);
            float radius = data.w - seconds * 1000f;
            Vector3 start = PokeAim.StartPoint(this, new Vector3(data.x, data.y, data.z));
            new GameObject("MOD_AkazaAirFx").AddComponent<AkazaAirFx>()
                .Init(start, position, radius, Mathf.Max(0.3f, seconds / 10f), Impact);
            Fx.PlaySound(CastSound, start);
            return true;
        }
    }
}
