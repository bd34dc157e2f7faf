/*
 * Five spells built on SoulReaperSpell, each doing its gameplay work in Cast and then calling Send
 * with an effect code that OnFx turns into sound, visuals and, for the owning player, local state.
 * The timed spells (Shunko, Cat Form, Senkei) register a SoulReaperTimed keyed by a name plus the
 * caster's netId. Each one can take a per-tick delegate that throttles itself against t.Age, and
 * an end delegate. Numbers travel in the four Quaternion components, so each OnFx branch must read
 * the same slots its sender filled. Config values are clamped before use, so out-of-range settings
 * cannot give zero or huge durations, radii or intervals.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Shunko: lightning around her body for a while, zapping nearby enemies and
    // props at intervals.

    public class YoruichiShunkoSpell : SoulReaperSpell
    {
        protected override string Label { get { return "Shunko"; } }

        protected override void Cast()
        {
            Pawn me = casterPawn;
            NetworkIdentity id = NetworkcasterIdentity;
            // Clamping bounds the pulse rate: a YoruichiShunkoEvery of 0 becomes 0.1, so there are
            // at most about ten zaps a second.
            float seconds = Mathf.Clamp(Cfg.YoruichiShunkoSeconds.Value, 1f, 60f);
            float radius = Mathf.Clamp(Cfg.YoruichiShunkoRadius.Value, 0.5f, 6f);
            float every = Mathf.Clamp(Cfg.YoruichiShunkoEvery.Value, 0.1f, 3f);
            // The closure captures next, so it survives between ticks. Starting at 0 makes the
            // first tick pulse at once.
            float next = 0f;
            SoulReaperTimed.Start("YoruichiShunko" + me.netId, me, seconds, delegate(SoulReaperTimed t)
            {
                if (t.Age < next) return;
                // The next pulse is measured from the tick that fired, so frame timing can only
                // push pulses later. With every = 0.5, pulses come at ages 0, then about 0.5,
                // about 1.0, and so on.
                next = t.Age + every;
                Vector3 where = me.transform.position + Vector3.up;
                // Damage is read on every pulse, so a config change applies mid-effect. Negative
                // settings become 0.
                int enemy = Mathf.Max(0, Cfg.YoruichiShunkoEnemyDamage.Value);
                bool any = false;
                foreach (NpcBehaviour hit in Combat.FindEnemies(where, radius))
                {
                    SoulReaperShared.HitMonster(hit, enemy, SoulReaperShared.Flat(hit.transform.position - where), 2f, id, true);
                    any = true;
                }
                if (Combat.SmashObjects(id, where, radius,
                    Mathf.Max(0, Cfg.YoruichiShunkoPropDamage.Value), 2f) > 0) any = true;
                // The spell component can be destroyed while the timer still runs, and Unity's
                // overloaded comparison makes a destroyed object equal null. The zap effect is
                // sent only when an enemy or a prop was hit.
                if (any && this != null)
                    Send(Fx.YoruichiZapCode, where, new Quaternion(radius, 0, 0, 0));
            }, null);
            // The packing is seconds in x, caster netId in y and radius in z, matching the reads
            // in OnFx below.
            Send(Fx.YoruichiShunkoCode, me.transform.position, new Quaternion(seconds, me.netId, radius, 0));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == Fx.YoruichiShunkoCode)
            {
                Fx.PlaySound(CastSound, pos);
                // Named resolves the pawn from the netId that was carried as a float in q.y.
                Fx.YoruichiLightningBody(Named(q.y), q.x, q.z, false);
                return true;
            }
            if (code == Fx.YoruichiZapCode) { Fx.YoruichiZap(pos, q.x); return true; }
            return false;
        }
    }

    // Brilliant Step: dash to where you look, hitting what you pass.
    public class YoruichiRaijuSpell : SoulReaperSpell
    {
        protected override string Label { get { return "Raiju Senko"; } }

        protected override void Cast()
        {
            Vector3 eye, dir;
            Aim(out eye, out dir);
            Pawn me = casterPawn;
            float range = Mathf.Clamp(Cfg.YoruichiRaijuRange.Value, 2f, 40f);
            Vector3 end;
            // When DashPoint finds no landing spot, the cast is refunded before any damage is
            // dealt.
            if (!SoulReaperShared.DashPoint(me, dir, range, out end)) { Refund("no room to dash"); return; }
            Vector3 from = me.transform.position;
            float width = Mathf.Clamp(Cfg.YoruichiRaijuWidth.Value, 0.5f, 8f);
            NetworkIdentity id = NetworkcasterIdentity;
            Vector3 flat = SoulReaperShared.Flat(end - from);
            int hit = 0;
            // The capsule runs from the start to the end of the dash, raised one metre, with a
            // radius of half the configured width (width 4 gives radius 2).
            foreach (Combat.Victim v in Combat.GatherCapsule(id,
                from + Vector3.up, end + Vector3.up, width * 0.5f, false))
            {
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                // The push is the flat dash direction with a slight upward lift. Only strikes that
                // return true are counted in hit, which is used only in the log line.
                if (Combat.Strike(v, id, flat + Vector3.up * 0.3f,
                    Mathf.Max(0, Cfg.YoruichiRaijuEnemyDamage.Value),
                    Mathf.Max(0, Cfg.YoruichiRaijuPlayerDamage.Value),
                    Mathf.Max(0, Cfg.YoruichiRaijuPropDamage.Value), 5f)) hit++;
            }
            // The teleport comes after gathering, so victims are found along the path from the
            // original position.
            me.SvTeleport(end, false, false);
            // The start point goes in xyz and the width in w, so OnFx can draw the streak from the
            // old position to the new one.
            Send(Fx.YoruichiRaijuCode, end, new Quaternion(from.x, from.y, from.z, width));
            Plugin.Log.LogInfo(string.Format("Raiju Senko: {0:0.#}m dash, {1} hit.", Vector3.Distance(from, end), hit));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.YoruichiRaijuCode) return false;
            Fx.PlaySound(Impact, pos);
            Fx.YoruichiStreak(new Vector3(q.x, q.y, q.z), pos, q.w, true);
            return true;
        }
    }

    // Cat form: hidden and faster for a while; casting again ends it early.
    public class YoruichiCatSpell : SoulReaperSpell
    {
        /// <summary>
        /// The free instance is saved in BeforeCast, kept when a recast only ends the form, and
        /// restored in OnSpellDeactivate.
        /// </summary>
        private readonly FreeRecast free = new FreeRecast();

        protected override string Label { get { return "Cat Form"; } }

        /// <summary>
        /// A null pawn gives the key with netId 0.
        /// </summary>
        private static string Key(Pawn p) { return "YoruichiCat" + (p != null ? p.netId : 0); }

        /// <summary>
        /// While this caster's form is active on the server, base.CanCast is bypassed. Only casting
        /// state, cooldown and initialization are checked, so the release cast is not blocked by
        /// the base checks.
        /// </summary>
        public override bool CanCast()
        {
            // Casting again releases her out of it.
            if (NetworkServer.active && NetworkcasterIdentity != null &&
                SoulReaperTimed.Get(Key(NetworkcasterIdentity.GetComponent<Pawn>())) != null)
                return !isCasting && !IsOnCooldown && isInitialized;
            return base.CanCast();
        }

        protected override void BeforeCast() { free.Save(this); }
        public override void OnSpellDeactivate() { base.OnSpellDeactivate(); free.Restore(this); }

        protected override void Cast()
        {
            Pawn me = casterPawn;
            SoulReaperTimed cat = SoulReaperTimed.Get(Key(me));
            // A recast ends the running form early instead of starting a new one.
            if (cat != null)
            {
                cat.Finish();
                free.Keep(this);
                return;
            }
            float seconds = Mathf.Clamp(Cfg.YoruichiCatSeconds.Value, 1f, 120f);
            // The hide tag "YoruichiCat" must match the one passed to PlayerHide.Show in the end
            // delegate.
            PlayerHide.Hide(me, "YoruichiCat");
            SoulReaperTimed.Start(Key(me), me, seconds, null, delegate(SoulReaperTimed t)
            {
                // The end delegate may run after the pawn is gone, so every use of me is
                // null-checked. In that case netId 0 and Vector3.zero are sent.
                if (me != null) PlayerHide.Show(me, "YoruichiCat");
                try
                {
                    if (this != null && NetworkServer.active)
                        Send(Fx.YoruichiCatEndCode,
                            me != null ? me.transform.position : Vector3.zero,
                            new Quaternion(me != null ? me.netId : 0, 0, 0, 0));
                }
                catch (Exception) { }
            });
            // The packing is netId in x, seconds in y and speed (clamped 1 to 4) in z.
            Send(Fx.YoruichiCatCode, me.transform.position,
                new Quaternion(me.netId, seconds, Mathf.Clamp(Cfg.YoruichiCatSpeed.Value, 1f, 4f), 0));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == Fx.YoruichiCatCode)
            {
                Pawn p = Named(q.x);
                if (p == null) return true;
                // Speed, local hiding and the third-person camera are applied only on the owning
                // client; every client gets the sound and the cat visual.
                if (p.isLocalPlayer)
                {
                    SpeedBoost.Apply(p, "YoruichiCat", q.z, q.y);
                    LocalHide.Add(p, "YoruichiCat", q.y);
                    ThirdPersonHold.Hold(p, "YoruichiCat", q.y);
                }
                Fx.PlaySound(CastSound, pos);
                Fx.YoruichiCat(p, q.y);
                return true;
            }
            if (code == Fx.YoruichiCatEndCode)
            {
                Pawn p = Named(q.x);
                // An unknown pawn still returns true, so the code counts as handled.
                if (p == null) return true;
                if (p.isLocalPlayer)
                {
                    SpeedBoost.Remove(p, "YoruichiCat");
                    LocalHide.Remove(p, "YoruichiCat");
                    ThirdPersonHold.Release(p, "YoruichiCat");
                }
                YoruichiCatFx.End(p);
                return true;
            }
            return false;
        }
    }

    // Carry: dash to where you look, taking a teammate along.
    public class YoruichiCarrySpell : SoulReaperSpell
    {
        protected override string Label { get { return "Carry"; } }

        protected override void Cast()
        {
            Pawn me = casterPawn;
            float reach = Mathf.Clamp(Cfg.YoruichiCarryReach.Value, 1f, 30f);
            Pawn other = SoulReaperShared.AimedTeammate(me, NetworkcasterIdentity, reach);
            if (other == null)
            {
                // Otherwise the closest teammate within three metres.
                float best = 9f;
                // Distances are squared and compared against 9 (3 m squared). A teammate 2.5 m
                // away (6.25) qualifies and one 3.2 m away (10.24) does not; the nearest wins.
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    if (!SoulReaperShared.Teammate(p, me)) continue;
                    float d = (p.transform.position - me.transform.position).sqrMagnitude;
                    if (d < best) { best = d; other = p; }
                }
            }
            // Both refunds happen before any teleport, so a failed cast moves no one.
            if (other == null) { Refund("no teammate to carry"); return; }

            Vector3 eye, dir;
            Aim(out eye, out dir);
            Vector3 land;
            float range = Mathf.Clamp(Cfg.YoruichiCarryRange.Value, 2f, 60f);
            if (!SoulReaperShared.DashPoint(me, dir, range, out land)) { Refund("no room to dash"); return; }

            Vector3 from = me.transform.position, theirFrom = other.transform.position;
            // Put them a small step off to the side, onto real ground.
            Vector3 side = Vector3.Cross(Vector3.up, SoulReaperShared.Flat(land - from)) * 1.1f;
            // The side offset is a horizontal perpendicular to the dash, 1.1 m long. One side is
            // tried, then the other. A side is accepted only if Floor finds ground there and no
            // wall lies between it and the caster's landing spot; if both fail, the teammate lands
            // on the caster's point.
            Vector3 theirLand = land;
            Vector3 tried;
            if (SoulReaperShared.Floor(land + side, out tried) &&
                !Combat.BlockedByWall(land + Vector3.up, tried + Vector3.up, me.transform, other.transform))
                theirLand = tried;
            else if (SoulReaperShared.Floor(land - side, out tried) &&
                !Combat.BlockedByWall(land + Vector3.up, tried + Vector3.up, me.transform, other.transform))
                theirLand = tried;

            // Both teleports happen only after every check has passed.
            me.SvTeleport(land, false, false);
            other.SvTeleport(theirLand, false, false);
            // This class reuses the Raiju code with width 0.8. Its own OnFx handles the code with
            // CastSound and a streak without the flag Raiju passes.
            Send(Fx.YoruichiRaijuCode, land, new Quaternion(from.x, from.y, from.z, 0.8f));
            Send(Fx.YoruichiCarryCode, theirLand, new Quaternion(theirFrom.x, theirFrom.y, theirFrom.z, 0));
            Plugin.Log.LogInfo(string.Format("Carry: took {0} {1:0.#}m.",
                other.PlayerName, Vector3.Distance(from, land)));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == Fx.YoruichiRaijuCode)
            {
                Fx.PlaySound(CastSound, pos);
                Fx.YoruichiStreak(new Vector3(q.x, q.y, q.z), pos, q.w, false);
                return true;
            }
            if (code == Fx.YoruichiCarryCode)
            {
                // The teammate gets a thinner streak from their own start position.
                Fx.YoruichiStreak(new Vector3(q.x, q.y, q.z), pos, 0.6f, false);
                return true;
            }
            return false;
        }
    }

    // Raiju Senkei: for a while she is guarded and faster, lightning strikes
    // enemies around her and a clap blasts the area at intervals.
    public class YoruichiSenkeiSpell : SoulReaperSpell
    {
        protected override string Label { get { return "Raiju Senkei"; } }

        protected override void Cast()
        {
            Pawn me = casterPawn;
            NetworkIdentity id = NetworkcasterIdentity;
            float seconds = Mathf.Clamp(Cfg.YoruichiSenkeiSeconds.Value, 1f, 60f);
            float radius = Mathf.Clamp(Cfg.YoruichiSenkeiRadius.Value, 0.5f, 10f);
            float clapEvery = Mathf.Clamp(Cfg.YoruichiSenkeiClapEvery.Value, 0.3f, 20f);
            float clapRadius = Mathf.Clamp(Cfg.YoruichiSenkeiClapRadius.Value, 1f, 20f);
            // The first strike comes at age 0.2 and the first clap at 0.6. After that, strikes
            // repeat every 0.4 s and claps every clapEvery seconds.
            float nextStrike = 0.2f, nextClap = 0.6f;
            SoulReaperTimed.Start("YoruichiSenkei" + me.netId, me, seconds, delegate(SoulReaperTimed t)
            {
                Vector3 where = me.transform.position + Vector3.up;
                if (t.Age >= nextStrike)
                {
                    nextStrike = t.Age + 0.4f;
                    int enemy = Mathf.Max(0, Cfg.YoruichiSenkeiEnemyDamage.Value);
                    List<NpcBehaviour> strikes = new List<NpcBehaviour>();
                    foreach (NpcBehaviour hit in Combat.FindEnemies(where, radius))
                    {
                        // Enemies behind a wall are skipped and do not count toward the limit.
                        if (Combat.BlockedByWall(where, hit.CenterPosition, me.transform, hit.transform)) continue;
                        SoulReaperShared.HitMonster(hit, enemy, SoulReaperShared.Flat(hit.transform.position - where), 1f, id, true);
                        strikes.Add(hit);
                        // At most four enemies are struck per pulse.
                        if (strikes.Count >= 4) break;
                    }
                    // Strike effects are sent after the loop, one per enemy struck.
                    foreach (NpcBehaviour hit in strikes)
                        if (this != null) Send(Fx.YoruichiStrikeCode, hit.CenterPosition, new Quaternion(me.netId, 0, 0, 0));
                }
                if (t.Age >= nextClap)
                {
                    nextClap = t.Age + clapEvery;
                    Combat.BlastArea(id, where, clapRadius,
                        Mathf.Max(0, Cfg.YoruichiSenkeiClapDamage.Value), 0,
                        Mathf.Max(0, Cfg.YoruichiSenkeiPropDamage.Value), 7f, 0.4f);
                    if (this != null) Send(Fx.YoruichiClapCode, me.transform.position, new Quaternion(clapRadius, 0, 0, 0));
                }
            }, delegate(SoulReaperTimed t) { SoulReaperShared.Unguard(me, "YoruichiSenkei"); });
            // The damage-taken factor is clamped to 0..1.
            SoulReaperShared.Guard(me, "YoruichiSenkei", Mathf.Clamp01(Cfg.YoruichiSenkeiDamageTaken.Value), seconds);
            // The packing is seconds in x, netId in y, speed in z and strike radius in w.
            Send(Fx.YoruichiSenkeiCode, me.transform.position,
                new Quaternion(seconds, me.netId, Mathf.Clamp(Cfg.YoruichiSenkeiSpeed.Value, 1f, 4f), radius));
            Plugin.Log.LogInfo(string.Format("Raiju Senkei for {0:0}s.", seconds));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == Fx.YoruichiSenkeiCode)
            {
                Pawn p = Named(q.y);
                if (p == null) return true;
                if (p.isLocalPlayer) SpeedBoost.Apply(p, "YoruichiSenkei", q.z, q.x);
                Fx.PlaySound(CastSound, pos);
                Fx.YoruichiLightningBody(p, q.x, q.w, true);
                return true;
            }
            if (code == Fx.YoruichiStrikeCode)
            {
                Pawn p = Named(q.x);
                // The bolt is drawn from 1.2 m above the caster. If the caster is not found, it
                // falls from 3 m above the target.
                Fx.YoruichiStrike(p != null ? p.transform.position + Vector3.up * 1.2f : pos + Vector3.up * 3f, pos);
                return true;
            }
            if (code == Fx.YoruichiClapCode) { Fx.PlaySound(Impact, pos); Fx.YoruichiClap(pos, q.x); return true; }
            return false;
        }
    }
}
