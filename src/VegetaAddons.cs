using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Big Bang Attack: a little ball crosses the map and bursts where it arrives.
    // The burst does for monsters, props and players what the other beams do. The
    // blast always happens, even over nothing, and takes a moment to get there,
    // so it never reads as hitscan.
    public class VegetaBigBangSpell : GokuKitSpell
    {
        private const int BigBangFx = Fx.VegetaBigBangCode;
        protected override string Label => "Big Bang Attack";
        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 o, out Vector3 d);
            NetworkIdentity who = NetworkcasterIdentity;
            Combat.TargetHit targeted = Combat.CastForTarget(who, netIdentity, o, d,
                Mathf.Clamp(Cfg.VegetaBigBangRange.Value, 3f, 100f), 0.5f);
            // When nothing is targeted, the burst point is pulled 0.4 back along the aim toward
            // the caster, away from the end of the cast.
            Vector3 at = targeted.Found ? targeted.Point : targeted.Point - d * 0.4f;
            Vector3 tip = PokeAim.WandTip(this, out Vector3 mapped) ? mapped : o;
            // The flight time is set here, the one place the ball leaves the hand,
            // instead of being guessed from a distance afterwards.
            float flight = Mathf.Clamp(Vector3.Distance(tip, at) / Mathf.Clamp(Cfg.VegetaBigBangSpeed.Value, 2f, 80f),
                0.05f, 9f);
            float radius = Mathf.Clamp(Cfg.VegetaBigBangRadius.Value, 1f, 15f);
            // The damage below is scaled inside the callback, so a "Vegeta" power bonus counts
            // only if it is still active when the ball lands. Prop damage is never scaled.
            Pawn caster = casterPawn;
            GokuKit.Later(flight, () =>
            {
                int n = GokuKit.HitBall(who, at, radius,
                    GokuKit.Scaled(Mathf.Max(0, Cfg.VegetaBigBangEnemyDamage.Value), caster, "Vegeta"),
                    GokuKit.Scaled(Mathf.Max(0, Cfg.VegetaBigBangPlayerDamage.Value), caster, "Vegeta"),
                    Mathf.Max(0, Cfg.VegetaBigBangPropDamage.Value), 12f, 0.5f, null);
                Plugin.Log.LogInfo($"Big Bang Attack hit {n} thing(s).");
            });
            // The radius rides in the time's thousands, so the third number stays
            // free for the travel time.
            Send(BigBangFx, at,
                new Quaternion(tip.x, tip.y, tip.z, flight + Mathf.Round(radius) * 1000f));
        }
        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != BigBangFx) return false;
            // This undoes the packing: 4001.5 gives radius 4 and flight 1.5. The radius arrives
            // already rounded.
            float radius = Mathf.Floor(q.w / 1000f);
            float flight = q.w - radius * 1000f;
            VegetaFx.BigBang(PokeAim.StartPoint(this, new Vector3(q.x, q.y, q.z)), position, flight,
                Mathf.Max(1f, radius), Impact);
            return true;
        }
    }

    // Scouter: an overlay of everyone's power level, only for whoever cast it.
    // Nothing is changed for anyone else and nothing is given away.
    public class VegetaScouterSpell : GokuKitSpell
    {
        private const int ScouterFx = Fx.VegetaScouterCode;
        protected override string Label => "Scouter";
        protected override void Cast()
        {
            float radius = Mathf.Clamp(Cfg.VegetaScouterRadius.Value, 5f, 150f);
            float seconds = Mathf.Clamp(Cfg.VegetaScouterSeconds.Value, 1f, 120f);
            Send(ScouterFx, casterPawn.transform.position,
                new Quaternion(radius, seconds, casterPawn.netId, 0f));
            Plugin.Log.LogInfo($"Scouter for {seconds:0}s.");
        }
        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != ScouterFx) return false;
            Pawn caster = Named(q.z);
            // Every client gets this effect, but only the caster's own client draws the overlay.
            // The code is still consumed on the others.
            if (caster != null && caster.isLocalPlayer) VegetaFx.Scouter(caster, q.x, q.y);
            return true;
        }
    }

    // Saiyan Pride: a damage bonus to the caster's own blows for a while.
    public class VegetaPrideSpell : GokuKitSpell
    {
        private const int PrideFx = Fx.VegetaPrideCode;
        protected override string Label => "Saiyan Pride";
        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.VegetaPrideSeconds.Value, 1f, 120f);
            GokuKitPower.Add(casterPawn, "Vegeta", "Pride", Cfg.VegetaPrideDamageMultiplier.Value, seconds);
            Send(PrideFx, casterPawn.transform.position,
                new Quaternion(seconds, casterPawn.netId, 0f, 0f));
            Plugin.Log.LogInfo($"Saiyan Pride for {seconds:0}s.");
        }
        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != PrideFx) return false;
            VegetaFx.Pride(Named(q.y), q.x);
            return true;
        }
    }
}
