using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---------------------------------------------------------------------------
    // LILYNETTE: show the way out.
    //
    // The server traces a route from the caster to an exit and sends it as a
    // guidance line. With no way out from where the caster stands, the cast is
    // refunded. The line is drawn at the configured speed.
    // ---------------------------------------------------------------------------

    public class StarrkLilySpell : GuidanceSpell, IGuidanceRouteSpell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            if (lineRenderer == null)
            {
                lineRenderer = GetComponent<LineRenderer>();
                if (lineRenderer == null) lineRenderer = gameObject.AddComponent<LineRenderer>();
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            // The route is looked up before base.OnSpellActivate; the refund and the send wait
            // until the base cast has run.
            Vector3[] route = null;
            bool noWay = false;
            if (NetworkServer.active && casterPawn != null)
            {
                Vector3[] pts;
                ExitRoute.Kind kind = ExitRoute.Find(
                    NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : casterPawn.transform,
                    out pts);
                if (kind == ExitRoute.Kind.None) noWay = true;
                else if (kind != ExitRoute.Kind.Game) route = pts;
            }

            base.OnSpellActivate();

            // Only the server can set noWay, so clients never refund here.
            if (noWay) { MayuriKit.Refund(this, "Lilynette", "no way to an exit from here"); return; }

            if (route != null)
            {
                try { RpcShowGuidanceLine(route, lineDuration); }
                catch (System.Exception e) { Plugin.Log.LogError("Lilynette: sending the route failed: " + e); }
            }
        }

        public void ShowRoute(Vector3[] points, float duration)
        {
            // Clamped to 2–30: a configured 50 draws at 30.
            float speed = Mathf.Clamp(Cfg.StarrkLilySpeed.Value, 2f, 30f);
            Fx.StarrkLilynette(points, duration, speed);
        }
    }
}
