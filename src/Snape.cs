/*
 * Defines five spells, each with a Cast that finds or checks a target and applies its effect, and
 * a Show that rebuilds the visuals from the effect code and Quaternion payload that Cast sends.
 * The payload is four floats, not a rotation. Ids travel as floats and are rounded back, and
 * several effects use an x of 0 to mean no monster. Casts with nothing valid to act on call Refund
 * and send nothing. Timed follow-ups run through TanjiroLater, and Dark Smoke starts
 * SnapeSmokeRunner alongside its effect.
 */
using Mirror;
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Sectumsempra — cuts the target and leaves a monster bleeding.</summary>
    public class SnapeSectumsempraSpell : NoelleSpell
    {
        protected override string Label { get { return "Sectumsempra"; } }

        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 dir);
            NetworkIdentity caster = NetworkcasterIdentity;
            // Range is clamped to 2–80 units; the branch taken depends on whether the cast found a
            // monster, a player or an obstacle.
            Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, eye, dir,
                Mathf.Clamp(Cfg.SnapeSectumsempraRange.Value, 2f, 80f), 0.5f);

            if (hit.Npc != null)
            {
                Combat.HitNpc(hit.Npc, Mathf.Max(0, Cfg.SnapeSectumsempraEnemyDamage.Value), dir, 4f, caster);
                // The bleed is stored under the key SnapeBleed, with a per-second amount of at
                // least 0 and a duration of 0–60 seconds.
                TanjiroDot.Add(hit.Npc, caster, "SnapeBleed",
                    Mathf.Max(0, Cfg.SnapeSectumsempraBleedPerSecond.Value),
                    Mathf.Clamp(Cfg.SnapeSectumsempraBleedSeconds.Value, 0f, 60f));
                // Payload: monster id in x, bleed seconds in y, and the aim's x and z in z and w
                // for the gash direction.
                Send(Fx.SnapeSectumCode, hit.Npc.CenterPosition,
                    new Quaternion(hit.Npc.netId,
                        Mathf.Clamp(Cfg.SnapeSectumsempraBleedSeconds.Value, 0f, 60f), dir.x, dir.z));
            }
            else if (hit.Player != null)
            {
                // The player is damaged only with friendly fire on, but the effect is sent either
                // way, with x and y at 0 so no monster is looked up.
                if (Cfg.FriendlyFire.Value)
                    Combat.HitPlayer(hit.Player, Mathf.Max(0, Cfg.SnapeSectumsempraPlayerDamage.Value), 2f, dir,
                        caster, true);
                Send(Fx.SnapeSectumCode, hit.Point, new Quaternion(0f, 0f, dir.x, dir.z));
            }
            else
            {
                // Only the struck obstacle's own prop is checked here, with no nearby search; a
                // missing or unbreakable prop refunds the cast.
                YAPYAP.NetworkPhysicsPropDestroy prop = hit.Obstacle != null
                    ? hit.Obstacle.GetComponentInParent<YAPYAP.NetworkPhysicsPropDestroy>() : null;
                if (prop != null && Combat.IsBreakable(prop, Combat.BreakValuables))
                {
                    Combat.DamageProp(prop, Mathf.Max(0, Cfg.SnapeSectumsempraPropDamage.Value),
                        dir * 4f, caster);
                    Send(Fx.SnapeSectumCode, hit.Point, new Quaternion(0f, 0f, dir.x, dir.z));
                }
                else
                {
                    Refund("nothing under the crosshair to cut");
                    return;
                }
            }

        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.SnapeSectumCode) return false;

            // An x above 0.5 is read as a monster id; 0 places the gash at the position with no
            // monster to follow.
            NpcBehaviour victim = data.x > 0.5f
                ? TanjiroShared.Npc((uint)Mathf.RoundToInt(data.x)) : null;
            new GameObject("MOD_SnapeSectum")
                .AddComponent<SnapeGashFx>().Init(victim != null ? victim.transform : null,
                    position, new Vector3(data.z, 0f, data.w), data.y);
            Fx.PlaySound(Impact, position);
            return true;
        }
    }

    /// <summary>Levicorpus — lifts a monster or object, then drops it.</summary>
    public class SnapeLevicorpusSpell : NoelleSpell
    {
        protected override string Label { get { return "Levicorpus"; } }

        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 dir);
            NetworkIdentity caster = NetworkcasterIdentity;
            float range = Mathf.Clamp(Cfg.SnapeLevicorpusRange.Value, 2f, 80f);
            float hold = Mathf.Clamp(Cfg.SnapeLevicorpusSeconds.Value, 0.5f, 30f);
            // Range is clamped to 2–80 units and the hold to 0.5–30 seconds; the cast looks for
            // monsters first, then falls back to the struck obstacle.
            Combat.TargetHit hit = Combat.CastForMonster(caster, netIdentity, eye, dir, range, 0.6f);

            if (hit.Npc != null)
            {
                NpcBehaviour npc = hit.Npc;
                // Player-controlled monsters are refused, as is any monster NpcHold.Add declines;
                // both cases refund.
                if (Combat.IsPlayerControlled(npc) || !NpcHold.Add(npc, "SnapeLevicorpus", hold))
                {
                    Refund("that monster can't be lifted");
                    return;
                }

                int drop = Mathf.Max(0, Cfg.SnapeLevicorpusDropDamage.Value);
                // The drop damage is read now and applied once the hold time has passed, and
                // skipped if the monster is gone or dead by then.
                Action<float> end = t =>
                {
                    if (npc != null && npc.IsKilled == false)
                        Combat.HitNpc(npc, drop, Vector3.down, 2f, caster);
                };
                // TanjiroLater runs the drop after the same hold time that NpcHold was given.
                TanjiroLater.Run(hold, () => end(hold));
                Send(Fx.SnapeLevicorpusCode, npc.CenterPosition,
                    new Quaternion(npc.netId, hold, 0f, 0f));
                Plugin.Log.LogInfo("Levicorpus on " + npc.name + ".");
                return;
            }

            YAPYAP.NetworkPhysicsPropDestroy prop = hit.Obstacle != null
                ? hit.Obstacle.GetComponentInParent<YAPYAP.NetworkPhysicsPropDestroy>() : null;
            // Unlike the monster path, this falls back to the nearest breakable within 0.8 units
            // and only requires a networked prop that is not yet destroyed.
            if (prop == null)
                prop = Combat.NearestBreakable(hit.Point, 0.8f, true);

            if (prop == null || prop.netIdentity == null || prop.isDestroyed)
            {
                Refund("no monster or object under the crosshair");
                return;
            }
            Rigidbody body = prop.GetComponent<Rigidbody>() ?? prop.GetComponentInChildren<Rigidbody>();
            // Kinematic bodies get no push; any other body is lifted with a mass-clamped impulse
            // and given a random spin.
            if (body != null && body.isKinematic == false)
            {
                body.AddForce(Vector3.up *
                    GameManager.GetMassClampedForce(14f, body.mass), ForceMode.Impulse);
                body.AddTorque(UnityEngine.Random.onUnitSphere * 6f, ForceMode.VelocityChange);
            }

            int dmg = Mathf.Max(0, Cfg.SnapeLevicorpusPropDamage.Value);
            // The prop takes its damage 0.6 seconds later, with a downward push, if it still
            // exists.
            TanjiroLater.Run(0.6f, () =>
            {
                if (prop != null && prop.isDestroyed == false)
                    Combat.DamageProp(prop, dmg, Vector3.down * 2f, caster);
            });
            // An x of 0 means no monster, and y carries the same 0.6 seconds as the delayed
            // damage.
            Send(Fx.SnapeLevicorpusCode, Transmute.BoundsOf(prop.gameObject).center, new Quaternion(0f, 0.6f, 1f, 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.SnapeLevicorpusCode) return false;
            // A prop lift sends x as 0, so the hang effect gets no monster and works from the
            // bounds centre sent as the position.
            NpcBehaviour victim = data.x > 0.5f
                ? TanjiroShared.Npc((uint)Mathf.RoundToInt(data.x)) : null;
            new GameObject("MOD_SnapeLevicorpus")
                .AddComponent<SnapeHangFx>().Init(victim, position, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    /// <summary>Legilimens — looks through a monster's eyes and shows where it is heading.</summary>
    public class SnapeLegilimensSpell : NoelleSpell
    {
        protected override string Label { get { return "Legilimens"; } }

        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 dir);
            // Range is clamped to 2–100 units, and the cast looks for monsters only.
            Combat.TargetHit hit = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, eye, dir,
                Mathf.Clamp(Cfg.SnapeLegilimensRange.Value, 2f, 100f), 1f);
            NpcBehaviour npc = hit.Npc;
            if (npc == null)
            {
                Refund("no monster under the crosshair");
                return;
            }

            float seconds = Mathf.Clamp(Cfg.SnapeLegilimensSeconds.Value, 1f, 30f);
            Vector3 destination;
            // Reading Destination can throw; in that case the monster's current position is used.
            try { destination = npc.Destination; }
            catch (Exception) { destination = npc.transform.position; }
            // A destination less than 1 unit away (squared distance below 1) is replaced by a
            // point 8 units ahead along the monster's flattened facing.
            if ((destination - npc.transform.position).sqrMagnitude < 1f)
                destination = npc.transform.position + NoelleKit.Flat(npc.transform.forward) * 8f;

            // Two effects go out with the same ids and duration: one at the monster for the mind
            // window and marker, and one at the destination for the route line.
            Send(Fx.SnapeLegilimensCode, npc.CenterPosition,
                new Quaternion(casterPawn.netId, npc.netId, seconds, 0f));
            Send(Fx.SnapeRouteCode, destination,
                new Quaternion(casterPawn.netId, npc.netId, seconds, 0f));
            Plugin.Log.LogInfo("Legilimens: looking through the eyes of " + npc.name + ".");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            switch (code)
            {
                case Fx.SnapeLegilimensCode:
                case Fx.SnapeRouteCode:
                {
                    Pawn caster = CasterNamed(data.x);
                    NpcBehaviour victim = TanjiroShared.Npc((uint)Mathf.RoundToInt(data.y));
                    // The sound plays before the local-caster check, so clients that show nothing
                    // else still hear it, but only for the first of the two codes.
                    if (code == Fx.SnapeLegilimensCode) Fx.PlaySound(CastSound, position);
                    // Everything else appears only on the caster's own client and needs both the
                    // caster and the monster resolved.
                    if (caster == null || caster.isLocalPlayer == false || victim == null) return true;
                    if (code == Fx.SnapeLegilimensCode)
                    {
                        SnapeMindWindow.Open(victim, data.z);
                        TanjiroMarker.Add(victim.transform, victim.transform.position,
                            new Color(0.55f, 0.9f, 0.55f, 1f), 2, data.z);
                    }
                    else
                    {
                        // The trail runs from the monster's current position to the destination
                        // and lasts 2 seconds longer than the mind window.
                        TanjiroTrail.Show(victim.transform.position, position,
                            new Color(0.55f, 0.9f, 0.55f, 1f), data.z + 2f);
                    }
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>Silver Doe — walks to the nearest loot.</summary>
    public class SnapeSilverDoeSpell : NoelleSpell
    {
        protected override string Label { get { return "Silver Doe"; } }

        protected override void Cast()
        {
            Vector3 from = casterPawn.transform.position;
            // Searches for the nearest loot within 5–300 units of the caster.
            YAPYAP.ValuableObject valuable = TanjiroShared.NearestLoot(from,
                Mathf.Clamp(Cfg.SnapeSilverDoeSearchRadius.Value, 5f, 300f));
            if (valuable == null)
            {
                Refund("no hidden loot nearby");
                return;
            }

            Vector3 deer = valuable.transform.position;
            float seconds = Mathf.Clamp(Cfg.SnapeSilverDoeSeconds.Value, 3f, 120f);
            float speed = Mathf.Clamp(Cfg.SnapeSilverDoeSpeed.Value, 0.5f, 10f);
            // Speed and duration share w as round(speed × 10) × 1000 + seconds. For example, 2.5
            // speed and 30 seconds gives 25 × 1000 + 30 = 25030, and the 120-second cap keeps the
            // seconds below 1000.
            Send(Fx.SnapeDoeCode, from,
                new Quaternion(deer.x, deer.y, deer.z,
                    Mathf.Round(speed * 10f) * 1000f + seconds));

            Plugin.Log.LogInfo(string.Format(
                "Silver Doe: walking to {0} ({1:0} m away).", valuable.name,
                Vector3.Distance(from, deer)));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.SnapeDoeCode) return false;
            // Unpacks w: 25030 gives floor(25.03) = 25, so a speed of 2.5, and 25030 − 25000 = 30
            // seconds. The minimums of 0.5 and 3 then bound both values.
            float speed = Mathf.Floor(data.w / 1000f) / 10f;
            float seconds = (data.w - Mathf.Floor(data.w / 1000f) * 1000f);
            // The doe walks from the caster's position at cast time to the loot position carried
            // in x, y, z.
            new GameObject("MOD_SnapeDoe").AddComponent<SnapeDoeFx>().Init(
                position, new Vector3(data.x, data.y, data.z),
                Mathf.Max(0.5f, speed), Mathf.Max(3f, seconds));
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    /// <summary>Dark Smoke — flight wrapped in smoke.</summary>
    public class SnapeDarkSmokeSpell : NoelleSpell
    {
        protected override string Label { get { return "Dark Smoke"; } }

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.SnapeDarkSmokeSeconds.Value, 2f, 300f);
            // The runner starts wherever Cast runs, while the flight itself is started by the
            // caster's client in Show.
            SnapeSmokeRunner.Begin(casterPawn, NetworkcasterIdentity, seconds);
            // Payload: caster id, duration (2–300 s), speed (1–40) and climb (0.5–30).
            Send(Fx.SnapeSmokeCode, casterPawn.transform.position,
                new Quaternion(casterPawn.netId,
                    seconds,
                    Mathf.Clamp(Cfg.SnapeDarkSmokeSpeed.Value, 1f, 40f),
                    Mathf.Clamp(Cfg.SnapeDarkSmokeClimb.Value, 0.5f, 30f)));
            Plugin.Log.LogInfo(string.Format(
                "Dark Smoke for {0:0}s.", seconds));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.SnapeSmokeCode) return false;
            Pawn caster = CasterNamed(data.x);
            if (caster == null) return true;
            // Only the caster's own client starts the flight, while the smoke effect follows the
            // caster's transform for the duration in y.
            if (caster.isLocalPlayer)
                CrackFlight.Begin(caster, data.y, data.z, data.w);
            new GameObject("MOD_SnapeSmoke").AddComponent<SnapeSmokeFx>()
                .Init(caster.transform, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
