/*
 * Three alchemy spells share one pattern. Cast works out its numbers from clamped config values,
 * applies any gameplay effect, then calls Send with an effect code, a position and a Quaternion
 * that only carries four packed floats. Show receives the same code and floats, returns false for
 * any code that is not its own, and builds the sound and visual objects. Cast and Show must agree
 * on which float holds which value.
 */
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class EdwardWallSpell : EdwardKitSpell
    {
        protected override string Label { get { return "Alchemy Wall"; } }

        protected override void Cast()
        {
            Vector3 origin;
            Vector3 forward;
            Aim(out origin, out forward);
            Transform caster = casterPawn.transform;
            Vector3 facing = EdwardKit.Flat(forward);
            float distance = Mathf.Clamp(Cfg.EdwardWallDistance.Value, 1f, 10f);
            Vector3 eyes = caster.position + Vector3.up;
            // The room it may stand in: a wall wedged into a wall is no use to anyone.
            float room = Combat.FreeDistance(eyes, facing, distance + 0.4f, 0.3f, caster);
            // FreeDistance probes 0.4 beyond the wanted distance with a 0.3 radius. With less than
            // 1.2 of clear space the spell is refunded instead of cast.
            if (room < 1.2f)
            {
                Refund("no room in front of you");
                return;
            }
            // The wall stands 0.4 back from the obstacle: with distance 5 and room 3 it goes 2.6
            // ahead. Since room is at least 1.2 here, until is never below 0.8.
            float until = Mathf.Min(distance, room - 0.4f);
            Vector3 where = EdwardKit.Floor(eyes + facing * until, caster);
            float seconds = Mathf.Clamp(Cfg.EdwardWallSeconds.Value, 1f, 120f) * EdwardShared.Longer(casterPawn, 0.5f);
            float width = Mathf.Clamp(Cfg.EdwardWallWidth.Value, 1f, 12f);
            float height = Mathf.Clamp(Cfg.EdwardWallHeight.Value, 1f, 8f);
            // Yaw is in degrees about the vertical, measured from world forward: facing along +x
            // gives 90 and facing along -z gives 180.
            float yaw = Mathf.Atan2(facing.x, facing.z) * Mathf.Rad2Deg;
            // Yaw, seconds, width and height go into x, y, z and w, and Show hands them to
            // EdwardWallFx.Init in that same order.
            Send(Fx.EdwardWallCode, where, new Quaternion(yaw, seconds, width, height));
            Plugin.Log.LogInfo(string.Format("Alchemy Wall for {0:0}s.", seconds));
        }

        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.EdwardWallCode) return false;
            Fx.PlaySound(CastSound, pos);
            new GameObject("MOD_EdwardWall").AddComponent<EdwardWallFx>().Init(pos, q.x, q.y, q.z, q.w);
            return true;
        }
    }

    public class EdwardRepairSpell : EdwardKitSpell
    {
        protected override string Label { get { return "Repair"; } }

        protected override void Cast()
        {
            // When no teammate is aimed at within the clamped 2 to 60 range, the caster becomes
            // the target, so Repair always heals someone.
            Pawn target = EdwardKit.AimedTeammate(this, casterPawn, Mathf.Clamp(Cfg.EdwardRepairRange.Value, 2f, 60f)) ?? casterPawn;
            float scale = EdwardShared.Mult(casterPawn);
            // A negative configured heal counts as 0 before scaling. With 20 heal and a scale of
            // 1.5 the request is 30, rounded to whole points.
            int healed = EdwardKit.Heal(target, Mathf.RoundToInt(Mathf.Max(0, Cfg.EdwardRepairHeal.Value) * scale));
            float plating = Mathf.Clamp(Cfg.EdwardRepairArmorSeconds.Value, 0f, 60f);
            // A plating time of zero skips the guard entirely. The damage value passed to the
            // guard is clamped to 0 to 1.
            if (plating > 0f)
                EdwardKitGuard.Add(target, "EdwardRepair", plating, Mathf.Clamp01(Cfg.EdwardRepairArmorDamage.Value));
            // The target's netId goes in x and the plating seconds in y, so every client can look
            // up the same pawn.
            Send(Fx.EdwardRepairCode, target.transform.position, new Quaternion(target.netId, plating, 0f, 0f));
            Plugin.Log.LogInfo(string.Format("Repair: {0} healed {1}, plated for {2:0}s.", target.PlayerName, healed, plating));
        }

        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.EdwardRepairCode) return false;
            Fx.PlaySound(CastSound, pos);
            Pawn target = EdwardKit.ById<Pawn>(EdwardKit.Id(q.x));
            // If the netId finds no pawn on this client, the circle falls back to the sent
            // position and the plating effect gets a null transform.
            EdwardFx.Circle(target != null ? target.transform.position : pos, 1.4f, 1.4f, EdwardFx.Blue);
            new GameObject("MOD_EdwardRepair").AddComponent<EdwardPlatingFx>().Init(target != null ? target.transform : null, pos, q.y);
            return true;
        }
    }

    public class EdwardStoneSpell : EdwardKitSpell
    {
        protected override string Label { get { return "Philosopher's Stone"; } }

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.EdwardStoneSeconds.Value, 1f, 120f);
            float multiplier = Mathf.Clamp(Cfg.EdwardStoneMultiplier.Value, 1f, 10f);
            // The boost is registered under the key "Edward" with both values clamped first: 1 to
            // 120 seconds and a 1x to 10x multiplier.
            EdwardKitPower.Set(casterPawn, "Edward", seconds, multiplier);
            Send(Fx.EdwardStoneCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds, 0f, 0f));
            Plugin.Log.LogInfo(string.Format("Philosopher's Stone: Edward spells x{0:0.#} for {1:0}s.", multiplier, seconds));
        }

        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.EdwardStoneCode) return false;
            Fx.PlaySound(CastSound, pos);
            Pawn caster = CasterNamed(q.x);
            // The circle is drawn at the sent position regardless. The stone effect that follows
            // the caster is made only when CasterNamed resolves a pawn from x.
            EdwardFx.Circle(pos, 2.2f, 1.6f, EdwardFx.Red);
            if (caster != null)
                new GameObject("MOD_EdwardStone").AddComponent<EdwardStoneFx>().Init(caster.transform, q.y);
            return true;
        }
    }
}
