/*
 * Five HeroSpell subclasses each pair a Cast with an OnFx. Cast packs its values into a Quaternion
 * passed to Send, and OnFx decodes it and returns true when it handled the code. Erase and Nobody
 * Moves share EraserheadStare, a per-caster object that runs on the server. It re-adds NpcHold
 * entries every 0.1 s for monsters within range and cone and not walled off, and releases them all
 * when it is destroyed. Cloth Slam holds a monster and hits it after a delay. Capture Swing works
 * out a landing point that the owning client moves to. Goggles On only sends a duration and
 * radius.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    // Cloth Slam - grabs the monster under the crosshair and slams it into the
    // ground a moment later.
    public class EraserheadSlamSpell : HeroSpell
    {
        const int SlamFx = Fx.EraserheadSlamCode;

        protected override string Label => "Cloth Slam";

        protected override void Cast()
        {
            Vector3 origin, dir;
            Aim(out origin, out dir);
            // Searches up to the clamped 2–50 range along the caster's aim for a monster.
            var hit = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, origin, dir,
                Mathf.Clamp(Cfg.EraserheadSlamRange.Value, 2f, 50f), 0.6f);
            var npc = hit.Npc;
            if (npc == null || npc.netIdentity == null)
            {
                Refund("no monster under the crosshair");
                return;
            }

            var caster = NetworkcasterIdentity;
            var dmg = Mathf.Max(0, Cfg.EraserheadSlamEnemyDamage.Value);
            // The key includes the monster's netId, so slams on different monsters keep separate
            // holds.
            var key = "EraserheadSlam" + npc.netId;
            // Protected monsters are never passed to NpcHold.Add. held records whether a hold was
            // placed, so only then is it released.
            var held = !Combat.IsProtectedNpc(npc) && NpcHold.Add(npc, key, 0.9f);
            // Half a second later the monster is checked again, because it may have died or
            // vanished in the meantime.
            HeroKit.Later(0.5f, () =>
            {
                if (npc == null || npc.IsKilled) return;
                HeroKit.HitMonster(npc, dmg, Vector3.down, 3f, HeroUtil.Live(caster), true);
                if (held) NpcHold.Release(npc, key);
            }, false);
            // x carries the caster's netId and y the monster's; both are rounded back to integers
            // in OnFx.
            Send(SlamFx, npc.transform.position, new Quaternion(casterPawn.netId, npc.netId, 0f, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != SlamFx) return false;
            var n = HeroUtil.NpcById((uint)Mathf.RoundToInt(q.y));
            Fx.EraserheadSlam(Named(q.x), n != null ? n.transform : null, pos, CastSound, Impact);
            return true;
        }
    }

    // Erase - stops a monster where it is until the caster looks away.
    public class EraserheadEraseSpell : HeroSpell
    {
        internal const int StareFx = Fx.EraserheadStareCode;
        internal const int StareEndFx = Fx.EraserheadStareEndCode;

        protected override string Label => "Erase";

        protected override void Cast()
        {
            Vector3 origin, dir;
            Aim(out origin, out dir);
            var range = Mathf.Clamp(Cfg.EraserheadEraseRange.Value, 2f, 80f);
            var npc = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, origin, dir, range, 0.8f).Npc;
            // Protected and player-controlled monsters cannot be erased; the cast is refunded
            // instead.
            if (npc == null || npc.netIdentity == null || Combat.IsProtectedNpc(npc)
                || Combat.IsPlayerControlled(npc))
            {
                Refund("no monster under the crosshair");
                return;
            }

            var seconds = Mathf.Clamp(Cfg.EraserheadEraseMaxSeconds.Value, 0.5f, 60f);
            // The cone is in degrees from the aim direction, clamped to 2–60.
            EraserheadStare.Begin(this, casterPawn, npc, range,
                Mathf.Clamp(Cfg.EraserheadEraseCone.Value, 2f, 60f), seconds);
            Send(StareFx, HeroUtil.Center(npc), new Quaternion(casterPawn.netId, npc.netId, seconds, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == StareFx)
            {
                // A cone and range of zero tell the effect it is the single-target form; Nobody
                // Moves sends real values instead.
                Fx.EraserheadStare(Named(q.x), (uint)Mathf.RoundToInt(q.y), q.z, 0f, 0f, CastSound);
                return true;
            }
            if (code == StareEndFx) { Fx.EraserheadStareEnd(Named(q.x)); return true; }
            return false;
        }
    }

    // Holds monsters in place on the server while they stay in the caster's
    // view, as PokeAim reports the caster's aim.
    internal class EraserheadStare : MonoBehaviour
    {
        /// <summary>
        /// In seconds, how long a single target may be out of sight before the stare ends.
        /// </summary>
        const float Grace = 0.35f;

        /// <summary>
        /// One stare per caster; Begin destroys any earlier one.
        /// </summary>
        static readonly Dictionary<Pawn, EraserheadStare> ByCaster = new Dictionary<Pawn, EraserheadStare>();

        Spell spell;
        Pawn caster;
        NpcBehaviour npc;
        /// <summary>
        /// next throttles the sight checks in Update to one every 0.1 s.
        /// </summary>
        float range, cone, until, lastSeen, next;
        string key;
        bool single;

        // Erase targets one monster; Nobody Moves passes none and covers the cone.
        public static void Begin(Spell spell, Pawn caster, NpcBehaviour npc, float range, float cone, float seconds)
        {
            // The replaced stare runs its own OnDestroy, which leaves the map alone because the
            // entry no longer points to it.
            if (ByCaster.TryGetValue(caster, out var old) && old != null) Destroy(old.gameObject);

            var go = new GameObject("MOD_EraserheadStare");
            var s = go.AddComponent<EraserheadStare>();
            s.spell = spell;
            s.caster = caster;
            s.npc = npc;
            s.single = npc != null;
            s.range = range;
            s.cone = cone;
            s.until = Time.time + seconds;
            s.lastSeen = Time.time;
            // A per-caster prefix. Update appends "one" or a monster netId, and OnDestroy releases
            // everything under it.
            s.key = "EraserheadStare_" + caster.netId + "_";
            ByCaster[caster] = s;

            RoundEvents.Started += s.Stop;
            RoundEvents.Ended += s.Stop;
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        /// <summary>
        /// Example with range 20 and cone 30: the check passes only if the squared distance is at
        /// most 400, the angle from the aim is at most 30°, and no wall lies between.
        /// </summary>
        bool InSight(NpcBehaviour n, Vector3 origin, Vector3 dir)
        {
            if (n == null || n.IsKilled) return false;
            var to = HeroUtil.Center(n) - origin;
            if (to.sqrMagnitude > range * range) return false;
            if (Vector3.Angle(dir, to) > cone) return false;
            return !Combat.BlockedByWall(origin, HeroUtil.Center(n), caster.transform, n.transform);
        }

        void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // Sight is re-checked ten times a second; each check re-adds the hold.
            if (Time.time < next) return;
            next = Time.time + 0.1f;

            Vector3 origin, dir;
            // Monsters are judged against where the caster is looking now, not the aim at cast
            // time.
            PokeAim.Get(caster, out origin, out dir);

            if (single)
            {
                // Once the single target is dead or gone, the stare ends.
                if (npc == null || npc.IsKilled) { Destroy(gameObject); return; }
                if (InSight(npc, origin, dir))
                {
                    lastSeen = Time.time;
                    NpcHold.Add(npc, key + "one", 0.4f);
                }
                else if (Time.time - lastSeen > Grace)
                {
                    Destroy(gameObject);
                }
                return;
            }

            // In cone mode, monsters leaving view are not released directly; their holds just stop
            // being re-added.
            foreach (var n in HeroUtil.Monsters(origin, range, false, caster.transform))
            {
                if (Combat.IsPlayerControlled(n)) continue;
                if (!InSight(n, origin, dir)) continue;
                NpcHold.Add(n, key + n.netId, 0.4f);
            }
        }

        public static void BeginCone(Spell spell, Pawn caster, float range, float cone, float seconds)
        {
            // Passing a null monster makes Begin set single to false.
            Begin(spell, caster, null, range, cone, seconds);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (caster != null && ByCaster.TryGetValue(caster, out var s) && s == this) ByCaster.Remove(caster);
            // Releases every hold this stare placed, in either mode.
            NpcHold.ReleasePrefix(key);
            try
            {
                if (spell != null && caster != null && NetworkServer.active)
                    spell.RpcPlayEffect((SpellEffectType)EraserheadEraseSpell.StareEndFx, caster.transform.position,
                        new Quaternion(caster.netId, 0f, 0f, 0f));
            }
            catch (Exception) { }
        }
    }

    // Capture Swing - a wall for the cloth to catch on, then the caster swings
    // up there.
    public class EraserheadSwingSpell : HeroSpell
    {
        const int SwingFx = Fx.EraserheadSwingCode;

        protected override string Label => "Capture Swing";

        protected override void Cast()
        {
            Vector3 origin, dir;
            Aim(out origin, out dir);
            var range = Mathf.Clamp(Cfg.EraserheadSwingRange.Value, 2f, 60f);
            var target = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, dir, range, 0f);
            // Refunds if the cast reports a target, hits no obstacle, or a locked door lies
            // between.
            if (target.Found || target.Obstacle == null || Combat.LockedDoorBetween(origin, target.Point))
            {
                Refund("nothing for the cloth to catch on");
                return;
            }

            var point = target.Point;
            // The spot counts as a ledge top if a raycast (all layers, triggers ignored) lands
            // within 1 m of the point on a surface whose normal has y > 0.6, which means tilted
            // less than about 53°.
            var top = Physics.Raycast(origin, dir, out var surface, range + 0.5f, -1, QueryTriggerInteraction.Ignore)
                      && (surface.point - point).sqrMagnitude < 1f && surface.normal.y > 0.6f;
            var end = SwingEnd(point, dir, top);
            var speed = Mathf.Clamp(Cfg.EraserheadSwingSpeed.Value, 4f, 50f);
            // Example: 12 m at speed 20 gives 0.6 + 0.4 = 1.0 s.
            var hold = Vector3.Distance(casterPawn.transform.position, end) / speed + 0.4f;

            casterPawn.NotifyTeleported();
            // x is the caster, y the speed, z the hold time, and w 1 for a ledge top.
            Send(SwingFx, point, new Quaternion(casterPawn.netId, speed, hold, top ? 1f : 0f));
        }

        // Where the caster ends up on a swing: on top of a ledge, or hanging
        // below the anchor.
        internal static Vector3 SwingEnd(Vector3 anchor, Vector3 dir, bool top)
        {
            var flatDir = HeroKit.Flat(dir);
            // Example with anchor (0,5,10) and dir (0,0,1): the end is (0,4,9.3) hanging, or
            // (0,5.15,9.7) on top.
            if (!top) return anchor - dir.normalized * 0.7f - Vector3.up * 1f;
            return anchor - flatDir * 0.3f + Vector3.up * 0.15f;
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != SwingFx) return false;
            var pawn = Named(q.x);
            if (pawn == null) return true;
            var top = q.w > 0.5f;

            // Each client recomputes the direction from a point 1.5 m above the pawn to the
            // anchor, not from the caster's original aim.
            var toAnchor = pos - (pawn.transform.position + Vector3.up * 1.5f);
            var flat = HeroKit.Flat(toAnchor);
            // Only the owning client moves its pawn; the others only play the visual.
            if (pawn.isLocalPlayer)
                HeroMover.Begin(pawn, SwingEnd(pos, toAnchor, top), q.y, q.z,
                    flat * 3f + Vector3.up * (top ? 0.5f : 2.5f));
            Fx.EraserheadSwing(pawn, pos, q.z, CastSound);
            return true;
        }
    }

    // Goggles On - a timed goggles effect on the caster, with a radius.
    public class EraserheadGogglesSpell : HeroSpell
    {
        const int GogglesFx = Fx.EraserheadGogglesCode;

        protected override string Label => "Goggles On";

        protected override void Cast()
        {
            // y carries the seconds (clamped 1–120) and z the radius (clamped 3–100).
            Send(GogglesFx, casterPawn.transform.position,
                new Quaternion(casterPawn.netId,
                    Mathf.Clamp(Cfg.EraserheadGogglesSeconds.Value, 1f, 120f),
                    Mathf.Clamp(Cfg.EraserheadGogglesRadius.Value, 3f, 100f), 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != GogglesFx) return false;
            var pawn = Named(q.x);
            // Returns true even for an unknown pawn, so the code is treated as handled.
            if (pawn != null) Fx.EraserheadGoggles(pawn, q.y, q.z, CastSound);
            return true;
        }
    }

    // Nobody Moves - stops every monster in view.
    public class EraserheadAllSpell : HeroSpell
    {
        protected override string Label => "Nobody Moves";

        protected override void Cast()
        {
            var range = Mathf.Clamp(Cfg.EraserheadAllRange.Value, 2f, 80f);
            var cone = Mathf.Clamp(Cfg.EraserheadAllCone.Value, 5f, 90f);
            var seconds = Mathf.Clamp(Cfg.EraserheadAllMaxSeconds.Value, 0.5f, 60f);
            EraserheadStare.BeginCone(this, casterPawn, range, cone, seconds);
            // Reuses Erase's effect code. y is 0 because there is no single monster, and w carries
            // cone and range packed into one float.
            Send(EraserheadEraseSpell.StareFx, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, 0f, seconds, HeroUtil.Pack(cone, range)));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == EraserheadEraseSpell.StareFx)
            {
                float cone, range;
                HeroUtil.Unpack(q.w, out cone, out range);
                // 0u stands for no target monster; the unpacked cone and range shape the effect.
                Fx.EraserheadStare(Named(q.x), 0u, q.z, cone, range, CastSound);
                return true;
            }
            if (code == EraserheadEraseSpell.StareEndFx) { Fx.EraserheadStareEnd(Named(q.x)); return true; }
            return false;
        }
    }
}
