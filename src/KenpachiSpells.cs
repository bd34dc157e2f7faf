/*
 * Five Kenpachi moves built on SoulReaperSpell, each split into a Cast that does the gameplay work
 * and an OnFx that plays the matching visuals. Every Cast ends with Send, which carries an effect
 * code, a position and a Quaternion used purely as four packed floats. Each OnFx checks the code,
 * reads the same components back and drives Fx or SpeedBoost. Bells and Bankai start a
 * SoulReaperTimed that repeats work while it runs, and they pair a Guard with an end callback that
 * calls Unguard under the same key. Nozarashi and Bankai scale their damage by
 * SoulReaperShared.Power.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Kenpachi Zaraki.
    //   • Nozarashi — a wide blade sweep in front of him that hits monsters,
    //     players and props.
    //   • Spiritual Pressure — freezes every monster nearby that he can see.
    //   • Bells — draws nearby monsters to him and reduces the damage he takes for a while.
    //   • Eyepatch Off — a power bonus and a speed boost for a while.
    //   • Bankai — repeated hits around him for a while, with less damage taken and more speed.

    // ── Nozarashi ───────────────────────────────────────────────────────────────

    public class KenpachiNozarashiSpell : SoulReaperSpell
    {
        private const int NozarashiFx = Fx.KenpachiNozarashiCode;

        protected override string Label => "Nozarashi";

        protected override void Cast()
        {
            Vector3 origin, dir;
            Aim(out origin, out dir);

            Transform me = casterPawn.transform;
            Vector3 flat = SoulReaperShared.Flat(dir);
            float reach = Mathf.Clamp(Cfg.KenpachiNozarashiReach.Value, 1.5f, 15f);
            float width = Mathf.Clamp(Cfg.KenpachiNozarashiWidth.Value, 0.5f, 10f);

            Vector3 eye = me.position + Vector3.up * 1.1f;
            // The configured reach is cut to the free distance ahead of the eye, plus 0.4, and is
            // never below 1; if FreeDistance returns 3 for a reach of 8, the sweep reaches 3.4.
            reach = Mathf.Max(1f, Combat.FreeDistance(eye, flat, reach, 0.4f, me) + 0.4f);
            // The centre sits halfway along the reach, so a box with a half-length of reach/2
            // spans from the eye out to the full reach.
            Vector3 centre = eye + flat * reach * 0.5f;

            float mult = SoulReaperShared.Power(casterPawn);
            // A negative config value counts as zero before the multiplier applies; 40 damage at
            // power 1.5 rounds to 60.
            int monsterDmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.KenpachiNozarashiEnemyDamage.Value) * mult);
            int playerDmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.KenpachiNozarashiPlayerDamage.Value) * mult);
            int propDmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.KenpachiNozarashiPropDamage.Value) * mult);
            float knock = Mathf.Clamp(Cfg.KenpachiNozarashiForce.Value, 0f, 40f);

            int hit = 0;
            // The box is width by 3.2 tall by reach long and is turned to face the flattened aim.
            List<Combat.Victim> victims = Combat.GatherBox(NetworkcasterIdentity, centre,
                new Vector3(width * 0.5f, 1.6f, reach * 0.5f), Quaternion.LookRotation(flat), true);
            foreach (Combat.Victim v in victims)
            {
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                // The count holds only strikes that Strike reports as landed; the push is the flat
                // aim with a slight upward lift.
                if (Combat.Strike(v, NetworkcasterIdentity, flat + Vector3.up * 0.25f, monsterDmg, playerDmg, propDmg, knock))
                    hit++;
            }

            // w packs both the multiplier and the width: round(min(mult, 9) × 10) × 100 + width.
            // With power 1.5 and width 4 that gives 1504. Width is clamped to 10 or less, so it
            // always stays below the hundreds.
            Send(NozarashiFx, me.position, new Quaternion(flat.x, flat.z, reach,
                Mathf.Round(Mathf.Min(mult, 9f) * 10f) * 100f + width));
            Plugin.Log.LogInfo("Nozarashi hit " + hit + " thing(s) (x" + mult.ToString("0.##") + ").");
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != NozarashiFx) return false;
            // Decoding 1504: extra = 15, wide = 4 and mult = 1.5. A fractional width such as 4.5
            // survives, because only the hundreds are floored away.
            float extra = Mathf.Floor(q.w / 100f);
            float wide = q.w - extra * 100f;
            float mult = extra / 10f;
            Fx.PlaySound(Impact, pos);
            // The effect's final flag is true only when the decoded multiplier is above 1.2.
            Fx.KenpachiNozarashi(pos, new Vector3(q.x, 0f, q.y), q.z, wide, mult > 1.2f);
            return true;
        }
    }

    // ── Spiritual Pressure ──────────────────────────────────────────────────────

    public class KenpachiPressureSpell : SoulReaperSpell
    {
        private const int PressureFx = Fx.KenpachiPressureCode;

        protected override string Label => "Spiritual Pressure";

        protected override void Cast()
        {
            float radius = Mathf.Clamp(Cfg.KenpachiPressureRadius.Value, 2f, 40f);
            float seconds = Mathf.Clamp(Cfg.KenpachiPressureSeconds.Value, 0.5f, 20f);

            Transform me = casterPawn.transform;
            Vector3 eye = me.position + Vector3.up * 1.5f;
            int n = 0;
            foreach (NpcBehaviour npc in Combat.FindEnemies(me.position, radius))
            {
                // Sight is checked from 1.5 above the caster's feet to the monster's centre, and
                // monsters behind a wall are skipped.
                if (Combat.BlockedByWall(eye, npc.CenterPosition, me, npc.transform)) continue;
                // Every cast uses the same hold key, and n counts only the monsters that
                // NpcHold.Add accepted.
                if (NpcHold.Add(npc, "KenpachiPressure", seconds)) n++;
            }

            // x carries the radius and z the caster's netId; OnFx reads those two.
            Send(PressureFx, me.position, new Quaternion(radius, seconds, casterPawn.netId, 0f));
            Plugin.Log.LogInfo("Spiritual Pressure froze " + n + " monster(s).");
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != PressureFx) return false;
            Fx.PlaySound(CastSound, pos);
            Fx.KenpachiPressure(Named(q.z), pos, q.x);
            return true;
        }
    }

    // ── Bells ───────────────────────────────────────────────────────────────────
    // Once a second for the duration, every monster in range is drawn to him, and
    // the damage he takes is reduced until it ends.

    public class KenpachiBellsSpell : SoulReaperSpell
    {
        private const int BellsFx = Fx.KenpachiBellsCode;

        protected override string Label => "Bells";

        protected override void Cast()
        {
            float radius = Mathf.Clamp(Cfg.KenpachiBellsRadius.Value, 3f, 80f);
            float seconds = Mathf.Clamp(Cfg.KenpachiBellsSeconds.Value, 1f, 60f);
            Pawn me = casterPawn;
            NetworkIdentity id = NetworkcasterIdentity;

            // next lives in the closure, so ticks share it. It starts at 0, so the first tick
            // draws monsters at once and later ones come about one second of Age apart.
            float next = 0f;
            // The timer key includes the caster's netId, so it is per caster. The end callback
            // removes the Bells guard.
            SoulReaperTimed.Start("KenpachiBells" + me.netId, me, seconds, delegate (SoulReaperTimed t)
            {
                if (t.Age < next) return;
                next = t.Age + 1f;
                foreach (NpcBehaviour npc in Combat.FindEnemies(me.transform.position, radius))
                    SoulReaperShared.Aggro(npc, id);
            }, delegate (SoulReaperTimed t) { SoulReaperShared.Unguard(me, "KenpachiBells"); });
            // The damage-taken value is clamped to 0–1 and lasts the same number of seconds as the
            // timer.
            SoulReaperShared.Guard(me, "KenpachiBells", Mathf.Clamp01(Cfg.KenpachiBellsDamageTaken.Value), seconds);

            // x carries the seconds, y the caster's netId and z the radius.
            Send(BellsFx, me.transform.position, new Quaternion(seconds, me.netId, radius, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != BellsFx) return false;
            Fx.KenpachiBells(Named(q.y), q.x);
            return true;
        }
    }

    // ── Eyepatch Off ────────────────────────────────────────────────────────────
    // For a while his power gets a flat bonus, and he moves faster.

    public class KenpachiEyepatchSpell : SoulReaperSpell
    {
        private const int EyepatchFx = Fx.KenpachiEyepatchCode;

        protected override string Label => "Eyepatch Off";

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.KenpachiEyepatchSeconds.Value, 1f, 120f);
            // The bonus is clamped to 1–5 and registered with AddPower under its own key for the
            // duration.
            float bonus = Mathf.Clamp(Cfg.KenpachiEyepatchDamage.Value, 1f, 5f);
            SoulReaperShared.AddPower(casterPawn, "KenpachiEyepatch", bonus, seconds);
            // Speed is not applied on this side; the multiplier, clamped to 1–4, travels in z for
            // OnFx.
            Send(EyepatchFx, casterPawn.transform.position,
                new Quaternion(seconds, casterPawn.netId, Mathf.Clamp(Cfg.KenpachiEyepatchSpeed.Value, 1f, 4f), 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != EyepatchFx) return false;

            Pawn p = Named(q.y);
            // An unknown caster still returns true, so the code counts as handled and nothing
            // plays.
            if (p == null) return true;
            // Only the caster's own client applies the boost, with q.z as the multiplier and q.x
            // as the seconds.
            if (p.isLocalPlayer) SpeedBoost.Apply(p, "KenpachiEyepatch", q.z, q.x);
            Fx.PlaySound(CastSound, pos);
            Fx.KenpachiEyepatch(p, q.x);
            return true;
        }
    }

    // ── Bankai ──────────────────────────────────────────────────────────────────

    public class KenpachiBankaiSpell : SoulReaperSpell
    {
        private const int BankaiFx = Fx.KenpachiBankaiCode;

        protected override string Label => "Bankai";

        protected override void Cast()
        {
            Pawn me = casterPawn;
            NetworkIdentity id = NetworkcasterIdentity;

            float seconds = Mathf.Clamp(Cfg.KenpachiBankaiSeconds.Value, 1f, 60f);
            float radius = Mathf.Clamp(Cfg.KenpachiBankaiRadius.Value, 1f, 10f);
            float every = Mathf.Clamp(Cfg.KenpachiBankaiEvery.Value, 0.15f, 5f);

            // The first pulse comes 0.3 s into the timer, then one every `every` seconds, clamped
            // to 0.15–5.
            float next = 0.3f;
            SoulReaperTimed.Start("KenpachiBankai" + me.netId, me, seconds, delegate (SoulReaperTimed t)
            {
                if (t.Age < next) return;
                next = t.Age + every;

                // Power and damage are read again on each pulse, so power changes during Bankai
                // apply to the pulses that follow.
                float mult = SoulReaperShared.Power(me);
                int monsterDmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.KenpachiBankaiEnemyDamage.Value) * mult);
                int propDmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.KenpachiBankaiPropDamage.Value) * mult);
                Vector3 me2 = me.transform.position + Vector3.up;
                foreach (NpcBehaviour npc in Combat.FindEnemies(me2, radius))
                {
                    if (Combat.BlockedByWall(me2, npc.CenterPosition, me.transform, npc.transform)) continue;
                    // Each monster in sight of the point one unit above the caster is pushed flat,
                    // away from the caster, with force 3.
                    SoulReaperShared.HitMonster(npc, monsterDmg, SoulReaperShared.Flat(npc.transform.position - me2), 3f, id, true);
                }
                // Props within the same radius are smashed on every pulse.
                Combat.SmashObjects(id, me2, radius, propDmg, 3f);
            }, delegate (SoulReaperTimed t) { SoulReaperShared.Unguard(me, "KenpachiBankai"); });

            SoulReaperShared.Guard(me, "KenpachiBankai", Mathf.Clamp01(Cfg.KenpachiBankaiDamageTaken.Value), seconds);
            // w carries the radius, which OnFx passes on to the effect.
            Send(BankaiFx, me.transform.position,
                new Quaternion(seconds, me.netId, Mathf.Clamp(Cfg.KenpachiBankaiSpeed.Value, 1f, 4f), radius));
            Plugin.Log.LogInfo("Kenpachi Bankai for " + seconds.ToString("0") + "s.");
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != BankaiFx) return false;

            Pawn p = Named(q.y);
            if (p == null) return true;
            if (p.isLocalPlayer) SpeedBoost.Apply(p, "KenpachiBankai", q.z, q.x);
            Fx.PlaySound(CastSound, pos);
            Fx.KenpachiBankai(p, q.x, q.w, Impact);
            return true;
        }
    }
}
