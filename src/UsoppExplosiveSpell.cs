/*
 * Usopp's spells all follow the OnePieceSpell pattern: the server aims, schedules the gameplay and
 * calls Send with an effect code and a packed Quaternion, and each Play override handles its own
 * codes on receivers, returning false for any other. UsoppShot.Aim gives shared crosshair aiming
 * and flight time. Explosive Star hands its blast to a DelayedBlast component. Tabasco Star pins a
 * monster and damages it through UsoppTabascoRunner. Smoke Star flies a pellet, then opens a cloud
 * on every receiver that hides the local player. Pop Green places a pad on the server
 * (UsoppPadServer) and on receivers (UsoppPad). Each runner destroys itself at round start or end.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Aims like the pokeball: the projectile flies where the crosshair
    /// points and stops at the first surface.
    /// </summary>
    internal static class UsoppShot
    {
        /// <summary>
        /// Returns the flight time and fills in the start point, the end point and any struck NPC,
        /// which is not filtered for protection.
        /// </summary>
        public static float Aim(OnePieceSpell spell, Pawn caster, NetworkIdentity casterId,
            float range, float speed, out Vector3 from, out Vector3 to, out NpcBehaviour npc)
        {
            Vector3 head;
            Vector3 dir;
            PokeAim.Get(caster, out head, out dir);

            Combat.TargetHit hit = Combat.CastForTarget(casterId, spell.netIdentity, head, dir, range, 0.4f);
            npc = hit.Npc;
            // On a miss the end point is pulled 0.3 units back along the aim direction.
            to = hit.Found ? hit.Point : hit.Point - dir * 0.3f;

            Vector3 wand;
            from = PokeAim.WandTip(spell, out wand) ? wand : head;
            // Speed is floored at 1 and the time clamped to 0.05–6 s; 24 m at speed 12 gives 2 s.
            return Mathf.Clamp(Vector3.Distance(from, to) / Mathf.Max(1f, speed), 0.05f, 6f);
        }
    }

    // ---------- I: Explosive Star ----------
    public class UsoppExplosiveSpell : OnePieceSpell
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 from;
                Vector3 to;
                NpcBehaviour npc;
                // The range is clamped to 3–100 m and the speed to 4–120; the struck NPC is not
                // used.
                float delay = UsoppShot.Aim(this, casterPawn, NetworkcasterIdentity,
                    Mathf.Clamp(Cfg.UsoppExplosiveRange.Value, 3f, 100f),
                    Mathf.Clamp(Cfg.UsoppExplosiveSpeed.Value, 4f, 120f), out from, out to, out npc);
                float radius = Mathf.Clamp(Cfg.UsoppExplosiveRadius.Value, 0.5f, 12f);

                // DelayedBlast gets the landing point, the delay, the radius and the floored
                // damage values, so the blast runs on the server without this spell.
                var runner = new GameObject("MOD_UsoppExplosive").AddComponent<DelayedBlast>();
                runner.Init(NetworkcasterIdentity, to, delay, radius,
                    Mathf.Max(0, Cfg.UsoppExplosiveEnemyDamage.Value),
                    Mathf.Max(0, Cfg.UsoppExplosivePlayerDamage.Value),
                    Mathf.Max(0, Cfg.UsoppExplosivePropDamage.Value),
                    10f, "Explosive Star");

                // The radius in tenths goes above the hundreds, the delay below.
                Send(Fx.UsoppExplosiveCode, to, new Quaternion(from.x, from.y, from.z,
                    delay + Mathf.Round(radius * 10f) * 100f));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Explosive Star failed: " + ex);
            }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.UsoppExplosiveCode) return false;
            // Decoding w = 3501.25 gives floor(35.0125) = 35, so radius 3.5, and delay 3501.25 −
            // 3500 = 1.25. This works because the delay never exceeds 6, which is below 100.
            float radius = Mathf.Floor(data.w / 100f) / 10f;
            float delay = data.w - Mathf.Floor(data.w / 100f) * 100f;
            Vector3 from = PokeAim.StartPoint(this, new Vector3(data.x, data.y, data.z));
            Fx.UsoppPellet(this, from, position, delay, UsoppPelletKind.Explosive,
                Mathf.Max(0.5f, radius));
            Sound(from, false);
            return true;
        }
    }

    // ---------- I: Tabasco Star ----------
    public class UsoppTabascoSpell : OnePieceSpell
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 head;
                Vector3 dir;
                PokeAim.Get(casterPawn, out head, out dir);
                float range = Mathf.Clamp(Cfg.UsoppTabascoRange.Value, 3f, 100f);
                // This cast looks only for a monster, with the range clamped to 3–100 m; a miss or
                // a dead monster ends the cast through Refund.
                Combat.TargetHit hit = Combat.CastForMonster(NetworkcasterIdentity,
                    netIdentity, head, dir, range, 0.6f);
                NpcBehaviour npc = hit.Npc;
                if (npc == null || npc.IsKilled)
                {
                    Refund("Tabasco Star", "no monster under the crosshair");
                    return;
                }

                // The beaker pokes out of the wand and flies at the monster.
                Vector3 wand;
                Vector3 from = PokeAim.WandTip(this, out wand) ? wand : head;
                Vector3 at = npc.CenterPosition;
                // The beaker flies at a fixed 30 m/s: 15 m gives 0.5 s, clamped to 0.05–4 s.
                float delay = Mathf.Clamp(Vector3.Distance(from, at) / 30f, 0.05f, 4f);
                float seconds = Mathf.Clamp(Cfg.UsoppTabascoSeconds.Value, 0.5f, 20f);
                int dps = Mathf.Max(0, Cfg.UsoppTabascoDamage.Value);
                NetworkIdentity caster = NetworkcasterIdentity;
                // The netId is taken now, so the hit message can name the monster to receivers.
                uint npcId = npc.netId;

                // Once the beaker has landed, the hold and damage start only if the monster is
                // still alive.
                OnePieceLater.Run(delay, () =>
                {
                    if (npc == null || npc.IsKilled) return;
                    UsoppTabascoRunner.Begin(npc, caster, seconds, dps);
                    Send(Fx.UsoppTabascoHitCode, npc.CenterPosition, new Quaternion(npcId, seconds, 0f, 0f));
                });

                // The launch effect is sent at once, while the hit effect waits for the delay.
                Send(Fx.UsoppTabascoCode, at, new Quaternion(from.x, from.y, from.z, delay));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Tabasco Star failed: " + ex);
            }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code == Fx.UsoppTabascoCode)
            {
                Vector3 from = PokeAim.StartPoint(this, new Vector3(data.x, data.y, data.z));
                Fx.UsoppPellet(this, from, position, data.w, UsoppPelletKind.Tabasco, 1f);
                Sound(from, false);
                return true;
            }
            if (code == Fx.UsoppTabascoHitCode)
            {
                // The monster is looked up from the netId packed in x, and y gives the length of
                // the flail.
                Fx.UsoppTabascoFlail(OnePieceKit.NpcById(data.x), position, data.y);
                Sound(position, true);
                return true;
            }
            return false;
        }
    }

    /// <summary>The monster is held for a while and takes damage every half second.</summary>
    internal class UsoppTabascoRunner : MonoBehaviour
    {
        private NpcBehaviour npc;
        private NetworkIdentity caster;
        private string key;
        private float until;
        private float next;
        private int perTick;

        public static void Begin(NpcBehaviour npc, NetworkIdentity caster, float seconds, int dps)
        {
            var r = new GameObject("MOD_UsoppTabasco").AddComponent<UsoppTabascoRunner>();
            r.npc = npc;
            r.caster = caster;
            // A unique key lets OnDestroy release exactly this hold.
            r.key = "UsoppTabasco" + OnePieceKit.NewId();
            r.until = Time.time + seconds;
            // The first damage tick comes half a second after the start.
            r.next = Time.time + 0.5f;
            // One tick is half a second, so the whole hit is 0.5 s worth.
            r.perTick = Mathf.Max(0, Mathf.RoundToInt(dps * 0.5f));
            // A protected monster is not held but still takes the damage ticks.
            if (!Combat.IsProtectedNpc(npc)) NpcHold.Add(npc, r.key, seconds);
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        private void Stop() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

        private void Update()
        {
            // Dying, despawning, the end of the time or a stopped server destroys the runner, and
            // OnDestroy then releases the hold.
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time >= until)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            // Ticks are half a second apart, so a 3 s effect deals about five ticks, depending on
            // frame timing.
            next = Time.time + 0.5f;
            // A per-tick value of 0 skips the hit entirely.
            if (perTick > 0) OnePieceKit.Hit(npc, perTick, Vector3.up, 0f, caster, false);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (npc != null) NpcHold.Release(npc, key);
        }
    }

    // ---------- I: Smoke Star ----------
    public class UsoppSmokeSpell : OnePieceSpell
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 from;
                Vector3 to;
                NpcBehaviour npc;
                // Smoke balls fly at a fixed speed of 24, with the range clamped to 3–80 m.
                float delay = UsoppShot.Aim(this, casterPawn, NetworkcasterIdentity,
                    Mathf.Clamp(Cfg.UsoppSmokeRange.Value, 3f, 80f), 24f, out from, out to, out npc);

                // Smoke needs a floor to settle on, not a wall it stands beside.
                Vector3 floor = Combat.FloorBelow(to + Vector3.up * 0.3f,
                    casterPawn.transform, 8f);
                // The radius is clamped to 1–15 m and the duration to 1–60 s.
                float radius = Mathf.Clamp(Cfg.UsoppSmokeRadius.Value, 1f, 15f);
                float seconds = Mathf.Clamp(Cfg.UsoppSmokeSeconds.Value, 1f, 60f);

                // Fly the smoke ball first, then open the cloud when it lands.
                Send(Fx.UsoppSmokeCode, floor, new Quaternion(from.x, from.y, from.z, delay));
                // The cloud message packs the radius in x and the seconds in y, and the server
                // sends it from this delayed callback.
                OnePieceLater.Run(delay, () =>
                {
                    Send(Fx.UsoppSmokeCloudCode, floor, new Quaternion(radius, seconds, 0f, 0f));
                });
                Plugin.Log.LogInfo(string.Format("Smoke Star: a {0:0.#} m cloud for {1:0}s.", radius, seconds));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Smoke Star failed: " + ex);
            }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code == Fx.UsoppSmokeCode)
            {
                Vector3 from = PokeAim.StartPoint(this, new Vector3(data.x, data.y, data.z));
                // The pellet aims 0.3 m above the floor point, matching the point the floor search
                // started from.
                Fx.UsoppPellet(this, from, position + Vector3.up * 0.3f, data.w,
                    UsoppPelletKind.Smoke, 1f);
                Sound(from, false);
                return true;
            }
            if (code == Fx.UsoppSmokeCloudCode)
            {
                // Every receiver spawns its own cloud, but each cloud only ever hides that
                // client's local pawn.
                UsoppSmokeCloud.Begin(position, data.x, data.y);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A cloud that hides whoever is inside it from the monsters: while the
    /// local player stands in it, the runner keeps refreshing a short
    /// LocalHide stamp.
    /// </summary>
    internal class UsoppSmokeCloud : MonoBehaviour
    {
        /// <summary>
        /// All clouds share one key, so overlapping clouds refresh the same hide stamp.
        /// </summary>
        private const string Key = "UsoppSmoke";
        private Vector3 center;
        private float radius;
        private float until;
        /// <summary>
        /// next starts at 0, so the first Update checks at once.
        /// </summary>
        private float next;

        public static void Begin(Vector3 center, float radius, float seconds)
        {
            var c = new GameObject("MOD_UsoppSmoke").AddComponent<UsoppSmokeCloud>();
            c.center = center;
            c.radius = radius;
            c.until = Time.time + seconds;
            RoundEvents.Started += c.Stop;
            RoundEvents.Ended += c.Stop;
            Fx.UsoppSmoke(center, radius, seconds);
        }

        private void Stop() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

        private void Update()
        {
            // The cloud does not check NetworkServer; it runs on every receiver until its own time
            // ends or a round event stops it.
            if (Time.time >= until)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            // Checks come every 0.25 s and each stamp lasts 0.6 s, so a player who stays inside is
            // never uncovered, and one who leaves is uncovered within 0.6 s.
            next = Time.time + 0.25f;

            Pawn me = Pawn.LocalInstance;
            if (me == null || me.IsDead) return;
            Vector3 d = me.transform.position - center;
            // The hiding zone is a cylinder: within 3.5 m vertically, then a horizontal circle.
            // With radius 4 and an offset of (3, 1, 2), 9 + 4 = 13 ≤ 16, so the player is inside.
            if (Mathf.Abs(d.y) > 3.5f) return;
            d.y = 0f;
            if (d.sqrMagnitude <= radius * radius) LocalHide.Add(me, Key, 0.6f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    // ---------- I: Pop Green ----------
    public class UsoppTrampolineSpell : OnePieceSpell
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float range = Mathf.Clamp(Cfg.UsoppTrampolineRange.Value, 1.5f, 40f);
                Vector3 to;
                // AimPoint writes the aimed point into to, with the range clamped to 1.5–40 m.
                OnePieceKit.AimPoint(casterPawn, NetworkcasterIdentity, netIdentity, range, out to);

                // A spring under your own feet is useless; put it in front.
                Vector3 d = to - casterPawn.transform.position;
                d.y = 0f;
                // A point within 1.4 m horizontally is replaced: the pad goes 1.6 m along the flat
                // aim, found by searching down from 1 m up for at most 4 m.
                if (d.magnitude < 1.4f)
                    to = Combat.FloorBelow(casterPawn.transform.position
                        + OnePieceKit.FlatAim(casterPawn) * 1.6f + Vector3.up, casterPawn.transform, 4f);

                float seconds = Mathf.Clamp(Cfg.UsoppTrampolineSeconds.Value, 2f, 120f);
                float height = Mathf.Clamp(Cfg.UsoppTrampolineHeight.Value, 1f, 20f);
                float forward = Mathf.Clamp(Cfg.UsoppTrampolineForward.Value, 0f, 20f);
                // The server keeps its own pad record, while receivers build the visible pad from
                // the Send below.
                UsoppPadServer.Begin(to, seconds);
                // Seconds go in x, jump height in y, forward push in z and a fresh id in w.
                Send(Fx.UsoppTrampolineCode, to, new Quaternion(seconds, height, forward, OnePieceKit.NewId()));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Pop Green failed: " + ex);
            }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.UsoppTrampolineCode) return false;
            // UsoppPad receives the position, seconds, height and forward push; the id in w is not
            // read here.
            UsoppPad.Begin(position, data.x, data.y, data.z);
            Sound(position, false);
            return true;
        }
    }
}
