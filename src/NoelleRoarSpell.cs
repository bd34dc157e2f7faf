/*
 * Sea Dragon's Roar aims along the caster's view and sets up a DelayedBlast at the aimed point
 * with a delay from the travel distance. It then sends one effect packing the start point, delay
 * and radius for Show to rebuild.
 */
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Magic School: Sea Dragon's Roar — a great boom of sound a long way away, sent off to reach its
    /// spot in time, and whatever it lands on is hit and flung back.
    /// </summary>
    public class NoelleRoarSpell : NoelleSpell
    {
        private const int RoarCode = Fx.NoelleRoarCode;

        protected override string Label { get { return "Sea Dragon's Roar"; } }

        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 forward);
            Combat.TargetHit aim = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, forward,
                Mathf.Clamp(Cfg.NoelleRoarRange.Value, 3f, 100f), 0.6f);
            // With no target found, the point is pulled 0.3 m back toward the caster.
            Vector3 aimed = aim.Found ? aim.Point : aim.Point - forward * 0.3f;
            Vector3 from = Tip(eye);
            // For example, 30 m at speed 20 gives 1.5 s, which stays inside 0.08–8.
            float delay = Mathf.Clamp(Vector3.Distance(from, aimed)
                / Mathf.Clamp(Cfg.NoelleRoarSpeed.Value, 1f, 80f), 0.08f, 8f);
            float radius = Mathf.Clamp(Cfg.NoelleRoarRadius.Value, 0.5f, 12f);
            new GameObject("MOD_NoelleRoar").AddComponent<DelayedBlast>().Init(NetworkcasterIdentity, aimed, delay,
                radius, Mathf.Max(0, Cfg.NoelleRoarEnemyDamage.Value), Mathf.Max(0, Cfg.NoelleRoarPlayerDamage.Value),
                Mathf.Max(0, Cfg.NoelleRoarPropDamage.Value), Mathf.Clamp(Cfg.NoelleRoarForce.Value, 0f, 80f),
                "Sea Dragon's Roar");
            // w holds the delay plus the radius in tenths times 1000. For example, radius 3.5 and
            // delay 1.5 give 35001.5.
            Send(RoarCode, aimed, new Quaternion(from.x, from.y, from.z,
                delay + Mathf.Round(radius * 10f) * 1000f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != RoarCode) { return false; }
            // Here "delay" takes the radius in tenths (35 in the example) and "radius" takes the
            // remainder, the delay (1.5). Init below receives 1.5 and Max(0.5, 3.5).
            float delay = Mathf.Floor(data.w / 1000f);
            float radius = data.w - delay * 1000f;
            Vector3 start = PokeAim.StartPoint(this, new Vector3(data.x, data.y, data.z));
            new GameObject("MOD_NoelleRoarFx").AddComponent<NoelleDragonFx>()
                .Init(start, position, radius, Mathf.Max(0.5f, delay / 10f), Impact);
            Fx.PlaySound(CastSound, start);
            return true;
        }
    }
}
