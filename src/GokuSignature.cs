/*
 * Implements three Goku-kit spells: a dash strike, a teleport beside a looked-at teammate, and a
 * timed damage boost paid for with health. Each Cast either does its server work and sends one
 * effect, or calls Refund with a reason when it cannot go ahead. The effect quaternion carries
 * positions or timings, with the caster netId in the last free slot. Each Effect returns false for
 * any code that is not its own, so the caller can try elsewhere.
 */
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class GokuDragonFistSpell : GokuKitSpell
    {
        const int GokuFistFx = Fx.GokuFistCode;

        protected override string Label { get { return "Dragon Fist"; } }

        protected override void Cast()
        {
            Vector3 head;
            Vector3 dir;
            PokeAim.Get(casterPawn, out head, out dir);
            float want = Mathf.Clamp(Cfg.GokuFistDistance.Value, 2f, 30f);
            Vector3 landed;
            // Refunds when DashEnd finds no end point or the move would be under 1 m (squared
            // distance below 1).
            if (!GokuKit.DashEnd(casterPawn, dir, want, out landed)
                || (landed - casterPawn.transform.position).sqrMagnitude < 1f)
            {
                Refund("no room to dash");
                return;
            }
            Vector3 from = casterPawn.transform.position;
            float width = Mathf.Clamp(Cfg.GokuFistWidth.Value, 0.3f, 4f);
            // The damage line runs 1.2 m past the landing point along the level dash direction.
            Vector3 run = landed + DomainHelpers.Flat(landed - from).normalized * 1.2f;
            // Damage is dealt before the teleport, along the path from the starting spot 1 m above
            // the ground.
            int hit = GokuKit.HitLine(NetworkcasterIdentity, from + Vector3.up,
                run + Vector3.up, width * 0.5f,
                GokuKit.Scaled(Mathf.Max(0, Cfg.GokuFistEnemyDamage.Value), casterPawn, "Goku"),
                GokuKit.Scaled(Mathf.Max(0, Cfg.GokuFistPlayerDamage.Value), casterPawn, "Goku"),
                Mathf.Max(0, Cfg.GokuFistPropDamage.Value), 8f);
            casterPawn.SvTeleport(landed, false, false);
            // xyz carries the landing point and w the caster netId. The effect draws from the
            // start to there and plays the impact sound at the landing.
            Send(GokuFistFx, from,
                new Quaternion(landed.x, landed.y, landed.z, casterPawn.netId));
            Plugin.Log.LogInfo(string.Format("Dragon Fist: {0:0.#} m, {1} hit.",
                Vector3.Distance(from, landed), hit));
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != GokuFistFx)
            {
                return false;
            }
            GokuFx.DragonFist(position, new Vector3(q.x, q.y, q.z));
            Fx.PlaySound(Impact, new Vector3(q.x, q.y, q.z));
            return true;
        }
    }

    public class GokuTransmissionSpell : GokuKitSpell
    {
        const int GokuTransmitFx = Fx.GokuTransmissionCode;

        protected override string Label { get { return "Instant Transmission"; } }

        protected override void Cast()
        {
            // Needs a teammate the caster is looking at; otherwise the cast is refunded.
            Pawn buddy = GokuKit.LookedTeammate(casterPawn);
            if (buddy == null)
            {
                Refund("no teammate to go to");
                return;
            }
            Vector3 spot;
            if (!GokuKit.SpotBeside(buddy, casterPawn, out spot))
            {
                Refund("no room beside " + buddy.PlayerName);
                return;
            }
            Vector3 from = casterPawn.transform.position;
            // The starting point is saved before teleporting so the effect can flicker at both
            // ends.
            casterPawn.SvTeleport(spot, false, false);
            Send(GokuTransmitFx, from,
                new Quaternion(spot.x, spot.y, spot.z, casterPawn.netId));
            Plugin.Log.LogInfo("Instant Transmission to " + buddy.PlayerName + ".");
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != GokuTransmitFx)
            {
                return false;
            }
            // true marks the departure flicker and false the arrival at the packed spot.
            GokuFx.Flicker(position, true);
            GokuFx.Flicker(new Vector3(q.x, q.y, q.z), false);
            return true;
        }
    }

    public class GokuKaiokenSpell : GokuKitSpell
    {
        const int GokuKaiokenFx = Fx.GokuKaiokenCode;

        protected override string Label { get { return "Kaio-ken"; } }

        protected override void Cast()
        {
            // Pay returning false refunds the cast; a negative configured cost counts as 0.
            if (!GokuKit.Pay(casterPawn, Mathf.Max(0, Cfg.GokuKaiokenHealthCost.Value)))
            {
                Refund("too hurt to push any harder");
                return;
            }
            float seconds = Mathf.Clamp(Cfg.GokuKaiokenSeconds.Value, 1f, 120f);
            // The other Goku spells pass their damage through GokuKit.Scaled with the same "Goku" key.
            GokuKitPower.Add(casterPawn, "Goku", "Kaioken",
                Cfg.GokuKaiokenDamageMultiplier.Value, seconds);
            // x holds the seconds, y the clamped speed factor from 1 to 4, and z the caster netId.
            Send(GokuKaiokenFx, casterPawn.transform.position,
                new Quaternion(seconds,
                    Mathf.Clamp(Cfg.GokuKaiokenSpeed.Value, 1f, 4f),
                    casterPawn.netId, 0f));
            Plugin.Log.LogInfo(string.Format("Kaio-ken for {0:0}s.", seconds));
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != GokuKaiokenFx)
            {
                return false;
            }
            Pawn who = Named(q.z);
            if (who == null)
            {
                // An unresolved pawn still counts as handled, so the code is not passed on.
                return true;
            }
            // Only the owning client applies the speed boost, while every client shows the aura.
            if (who.isLocalPlayer)
            {
                SpeedBoost.Apply(who, "GokuKaioken", q.y, q.x);
            }
            GokuFx.Aura(who, q.x);
            return true;
        }
    }
}
