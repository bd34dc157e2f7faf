/*
 * Zoro's two sword spells. Oni Giri sweeps a line from the caster to a reachable end point, then
 * sends the start position in the effect data so the caster's own client moves him there and every
 * client draws the dash. 36 Pound Phoenix sweeps an advancing segment along the aim at a fixed
 * step until it covers the free range, sharing one set of already-hit objects across the steps. It
 * sends its start, time and width packed into one Quaternion for the travelling slash effect.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Oni Giri. Zoro's dash: he cuts through everything along the way.</summary>
    public class ZoroOniSpell : SanjiKitSpell
    {
        private const int OniGiri = Fx.ZoroOniCode;

        protected override string Label { get { return "Oni Giri"; } }

        protected override void Cast()
        {
            Vector3 from = casterPawn.transform.position;
            Vector3 aim = SanjiKit.FlatAim(casterPawn);
            Vector3 to = SanjiKit.ReachAlong(from, aim,
                Mathf.Clamp(Cfg.ZoroOniDistance.Value, 1f, 30f), casterPawn.transform);

            // The sweep runs 1 above both points and ends one aim vector past the end point.
            int hits = SanjiKit.Sweep(NetworkcasterIdentity, from + Vector3.up, to + Vector3.up + aim,
                Mathf.Clamp(Cfg.ZoroOniWidth.Value, 0.3f, 5f), aim,
                Mathf.Max(0, Cfg.ZoroOniEnemyDamage.Value), Mathf.Max(0, Cfg.ZoroOniPlayerDamage.Value),
                Mathf.Max(0, Cfg.ZoroOniPropDamage.Value), Mathf.Clamp(Cfg.ZoroOniForce.Value, 0f, 60f));

            // The server only notifies the pawn of the teleport; the move itself is started on the
            // caster's client in Show.
            casterPawn.NotifyTeleported();
            // x carries the caster's netId, and y, z and w carry the starting position.
            Send(OniGiri, to, new Quaternion(casterPawn.netId, from.x, from.y, from.z));
            Plugin.Log.LogInfo($"Oni Giri: {hits} hit(s) over {Vector3.Distance(from, to):0.#} m.");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != OniGiri) return false;

            Pawn who = CasterNamed(data.x);
            Vector3 started = new Vector3(data.y, data.z, data.w);

            // Only the caster's own client starts the move, to just above the end point.
            if (who != null && who.isLocalPlayer)
                SanjiKitMover.Begin(who, position + Vector3.up * 0.1f, 40f, 0.6f);

            new GameObject("MOD_ZoroOniFx").AddComponent<ZoroDashFx>().Init(started, position);
            Fx.PlaySound(CastSound, started);
            Fx.PlaySound(Impact, position);
            return true;
        }
    }

    /// <summary>36 Pound Phoenix. A slash that travels forward and keeps hitting on
    /// the way.</summary>
    public class ZoroPhoenixSpell : SanjiKitSpell
    {
        private const int PhoenixBurst = Fx.ZoroPhoenixCode;

        protected override string Label { get { return "36 Pound Phoenix"; } }

        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
            // The range is cut short by whatever blocks the aim line, so seconds shrinks with it.
            float range = Combat.FreeDistance(origin, dir,
                Mathf.Clamp(Cfg.ZoroPhoenixRange.Value, 2f, 80f), 0.3f, casterPawn.transform);
            float speed = Mathf.Clamp(Cfg.ZoroPhoenixSpeed.Value, 2f, 100f);
            float width = Mathf.Clamp(Cfg.ZoroPhoenixWidth.Value, 0.3f, 5f);
            float seconds = range / speed;
            Vector3 start = Tip(origin);

            var caster = NetworkcasterIdentity;
            var already = new HashSet<Object>();
            int hits = 0;

            const float step = 0.05f;
            SanjiKitRepeat.Run("ZoroPhoenix", 0f, step, seconds, i =>
            {
                // Each tick covers one step behind to one step ahead: at speed 20 a step is 1 m,
                // so tick 3 sweeps from 2 m to 4 m, and the overlapping segments share the already
                // set.
                float a = Mathf.Max(0f, (i - 1) * step * speed);
                float b = Mathf.Min(range, (i + 1) * step * speed);
                hits += SanjiKit.Sweep(caster, origin + dir * a, origin + dir * b, width, dir,
                    Mathf.Max(0, Cfg.ZoroPhoenixEnemyDamage.Value),
                    Mathf.Max(0, Cfg.ZoroPhoenixPlayerDamage.Value),
                    Mathf.Max(0, Cfg.ZoroPhoenixPropDamage.Value), 8f, already);
                // Returns false once the segment reaches the full range.
                return b < range;
            }, () => Plugin.Log.LogInfo($"36 Pound Phoenix: {hits} hit(s)."));

            Vector3 end = origin + dir * range;
            // w packs the time and the width together: seconds 0.4 and width 1.2 give 0.4 + 12 *
            // 1000 = 12000.4.
            Send(PhoenixBurst, end, new Quaternion(start.x, start.y, start.z,
                seconds + Mathf.Round(width * 10f) * 1000f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != PhoenixBurst) return false;

            // For 12000.4, the floor of w/1000 is 12, stored as seconds, and the remainder 0.4 is
            // stored as width; Init then gets 0.4 and Max(0.3, 1.2) = 1.2. This split needs the
            // travel time to stay under 1000 s.
            float seconds = Mathf.Floor(data.w / 1000f);
            float width = data.w - seconds * 1000f;
            Vector3 start = PokeAim.StartPoint(this, new Vector3(data.x, data.y, data.z));

            new GameObject("MOD_ZoroPhoenixFx").AddComponent<ZoroCrescentFx>()
                .Init(start, position, width, Mathf.Max(0.3f, seconds / 10f));
            Fx.PlaySound(CastSound, start);
            return true;
        }
    }
}
