/*
 * Server-side instant spell that finds the nearest monster within a clamped range, routes a path
 * to it, and broadcasts that route together with a mark on the target timed to the spiders'
 * arrival. When no monster is in range, the cast is refunded. Clients handle three effect codes:
 * the route start, each route point, and the mark, each unpacking its numbers from the rotation.
 */
using BepInEx.Logging;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class RonBrokenSpidersSpell : Spell
    {
        private const int RouteStartFx = Fx.RonBrokenRouteCode;
        private const int RoutePointFx = Fx.RonBrokenRoutePointCode;
        private const int MarkFx = Fx.RonBrokenMarkCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                var from = casterPawn.transform.position;
                var target = MalfoySerpentRunner.Nearest(from, Mathf.Clamp(Cfg.RonBrokenSpidersRange.Value, 3f, 200f), null);
                if (target == null) { HermioneShared.Refund(this, "Why Spiders", "no monster near"); return; }
                // When routing returns null, a straight two-point path from caster to target is
                // used instead.
                var path = HermioneShared.Route(from, target.transform.position, 1.2f, 80) ?? new[] { from, target.transform.position };
                float length = 0f;
                // Route length is the sum of its segment lengths.
                for (int n = 1; n < path.Length; n++) length += Vector3.Distance(path[n - 1], path[n]);
                float speed = Mathf.Clamp(Cfg.RonBrokenSpidersSpeed.Value, 1f, 30f);
                // Arrival time is length divided by speed, clamped to 0.2–20 s; for example, 24 m
                // at 8 m/s gives 3 s.
                float arrive = Mathf.Clamp(length / speed, 0.2f, 20f);
                float duration = Mathf.Clamp(Cfg.RonBrokenSpidersMarkSeconds.Value, 1f, 120f);
                // The route effect lasts 1 s past the arrival time.
                HermioneShared.SendRoute(this, RouteStartFx, RoutePointFx, HermioneShared.NewId(), path, arrive + 1f, 3);
                // x is the target's netId, y the arrival delay and z the mark duration.
                RpcPlayEffect((SpellEffectType)MarkFx, target.CenterPosition, new Quaternion(target.netId, arrive, duration, 0f));
                Plugin.Log.LogInfo($"Why Spiders: spiders running {length:0}m to {target.name}.");
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError("Why Spiders failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == RouteStartFx)
            {
                // Ids and counts travel as floats, so they are rounded back to ints before use.
                HermioneRouteFx.Begin(Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.y), rotation.z, Mathf.RoundToInt(rotation.w));
                return;
            }
            if (code == RoutePointFx)
            {
                HermioneRouteFx.Point(Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.y), position);
                return;
            }
            if (code == MarkFx)
            {
                Fx.RonBrokenMark((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
