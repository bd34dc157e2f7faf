/*
 * Holds two melee spells and a server-side runner. Red Gauntlet schedules a series of delayed
 * smashes in front of the caster, reading the aim again for each one. It sends one effect with
 * count, interval and reach. Riot Charge finds a dash end point and starts KirishimaChargeRunner
 * for the travel time. Its effect handler moves the local player's pawn there with HeroMover,
 * while the runner sweeps damage each frame along the path the pawn actually covered, handing the
 * same hit set to every sweep.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Red Gauntlet: a burst of punches along the aim path.</summary>
    public class KirishimaGauntletSpell : HeroSpell
    {
        protected override string Label => "Red Gauntlet";

        protected override void Cast()
        {
            int hits = Mathf.Clamp(Cfg.KirishimaGauntletHits.Value, 1, 10);
            float reach = Mathf.Clamp(Cfg.KirishimaGauntletReach.Value, 1f, 8f);
            Pawn caster = casterPawn;
            var casterId = NetworkcasterIdentity;
            for (int i = 0; i < hits; i++)
            {
                bool last = i == hits - 1;
                // Punch i fires at 0.08 + 0.18·i seconds, so three hits land at 0.08, 0.26 and
                // 0.44 s. The 0.18 spacing matches the interval sent to clients below.
                HeroKit.Later(i * 0.18f + 0.08f, () =>
                {
                    // The callback runs later, so it uses the captured locals, and a dead or
                    // destroyed caster skips only that punch.
                    if (caster == null || caster.IsDead) { return; }
                    PokeAim.Get(caster, out _, out Vector3 aim);
                    Vector3 flat = HeroKit.Flat(aim);
                    // The centre sits 1.1 above the feet and 0.7·reach along the flattened aim.
                    // With reach 4 that is 2.8 m ahead, with radius max(0.8, 1.8) = 1.8.
                    Vector3 point = caster.transform.position + Vector3.up * 1.1f + flat * reach * 0.7f;
                    // Only the final punch uses force 9; the earlier ones use 2.
                    HeroUtil.Smash(casterId, point, Mathf.Max(0.8f, reach * 0.45f),
                        HeroKit.Scaled(caster, Mathf.Max(0, Cfg.KirishimaGauntletEnemyDamage.Value)),
                        Mathf.Max(0, Cfg.KirishimaGauntletPlayerDamage.Value),
                        HeroKit.Scaled(caster, Mathf.Max(0, Cfg.KirishimaGauntletPropDamage.Value)),
                        last ? 9f : 2f, 0.25f);
                });
            }
            Send(Fx.KirishimaGauntletCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, hits, 0.18f, reach));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.KirishimaGauntletCode) { return false; }
            Pawn p = Named(q.x);
            if (p != null) { Fx.KirishimaPunches(p, Mathf.RoundToInt(q.y), q.z, q.w, Impact); }
            return true;
        }
    }

    /// <summary>Riot Charge: a short hard dash that smashes anything in your lane.</summary>
    public class KirishimaChargeSpell : HeroSpell
    {
        protected override string Label => "Riot Charge";

        protected override void Cast()
        {
            Aim(out _, out Vector3 aim);
            float dist = Mathf.Clamp(Cfg.KirishimaChargeDistance.Value, 2f, 30f);
            float speed = Mathf.Clamp(Cfg.KirishimaChargeSpeed.Value, 4f, 50f);
            if (!HeroKit.DashPoint(casterPawn, aim, dist, out Vector3 end)) { Refund("no room to charge"); return; }
            // Travel time is the real dash length over speed plus 0.25 s. A 12 m dash at 24 m/s
            // gives 0.75 s, which is the runner's lifetime.
            float time = Vector3.Distance(casterPawn.transform.position, end) / speed + 0.25f;
            KirishimaChargeRunner.Begin(casterPawn, time, Mathf.Clamp(Cfg.KirishimaChargeWidth.Value, 0.3f, 5f));
            Send(Fx.KirishimaChargeCode, end, new Quaternion(casterPawn.netId, speed, time, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.KirishimaChargeCode) { return false; }
            Pawn p = Named(q.x);
            if (p == null) { return true; }
            // Only the owning client moves its pawn, for q.z + 0.3 s, a little longer than the
            // server runner lasts.
            if (p.isLocalPlayer) { HeroMover.Begin(p, pos + Vector3.up * 0.1f, q.y, q.z + 0.3f); }
            Fx.KirishimaCharge(p, q.z, CastSound);
            return true;
        }
    }

    /// <summary>
    /// Lives for one charge on the server and destroys itself when time runs out, the pawn dies, or
    /// a round starts or ends.
    /// </summary>
    internal class KirishimaChargeRunner : MonoBehaviour
    {
        readonly System.Collections.Generic.HashSet<Object> hit = new System.Collections.Generic.HashSet<Object>();
        Pawn pawn;
        Mirror.NetworkIdentity caster;
        float until;
        float width;
        Vector3 last;

        public static void Begin(Pawn pawn, float seconds, float width)
        {
            var r = new GameObject("MOD_KirishimaCharge").AddComponent<KirishimaChargeRunner>();
            r.pawn = pawn;
            r.caster = pawn.netIdentity;
            r.until = Time.time + seconds;
            r.width = width;
            r.last = pawn.transform.position;
            // OnDestroy removes both handlers, so every destroy path unhooks them.
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        void Stop()
        {
            if (this != null) { Destroy(gameObject); }
        }

        void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            Vector3 pos = pawn.transform.position;
            Vector3 from = last + Vector3.up * 1f, to = pos + Vector3.up * 1f;
            Vector3 move = (pos - last);
            move.y = 0f;
            // When the pawn moved under 0.1 m this frame, its facing stands in for the direction,
            // so the sweep still reaches 0.8 m ahead.
            if (move.sqrMagnitude < 0.01f) { move = pawn.transform.forward; }
            to += HeroKit.Flat(move) * 0.8f;
            // Sweeps from last frame's position to this one at 1 m height. The radius is half the
            // lane width plus 0.3, so width 2 gives 1.3.
            HeroUtil.Sweep(caster, from, to, width * 0.5f + 0.3f,
                HeroKit.Scaled(pawn, Mathf.Max(0, Cfg.KirishimaChargeEnemyDamage.Value)),
                Mathf.Max(0, Cfg.KirishimaChargePlayerDamage.Value),
                HeroKit.Scaled(pawn, Mathf.Max(0, Cfg.KirishimaChargePropDamage.Value)), 8f, 0.4f, hit);
            last = pos;
            if (Time.time >= until) { Destroy(gameObject); }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
