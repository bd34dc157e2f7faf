/*
 * Three spells run their gameplay on the server and send the visuals to clients: a whip that
 * strikes targets one after another, a short blink, and a travelling wave. Each OnSpellActivate
 * override works only on the server. It then sends RpcPlayEffect with an FxCode cast to
 * SpellEffectType and per-cast values packed into the Quaternion argument, and the client override
 * unpacks them for Fx. The whip and the wave hand their damage to a temporary GameObject runner.
 * Each runner's Update advances a timer or a distance, calls Combat.Strike, and destroys the
 * runner when it is finished or when the server stops.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using FMOD.Studio;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    /// <summary>
    /// Fixed timeline of the whip in seconds and the angle curve it follows. Angle and HitTime
    /// share these constants, so changing a phase moves both the swing and the moment targets are
    /// struck.
    /// </summary>
    internal static class ZabimaruTiming
    {
        public const float Windup = 0.26f;
        public const float Sweep = 0.36f;
        public const float Recover = 0.42f;
        /// <summary>
        /// Degrees the wind-up swings past the half-arc before the sweep turns back.
        /// </summary>
        public const float Overdraw = 22f;
        /// <summary>
        /// Delay in seconds, added three times to every computed hit time.
        /// </summary>
        public const float SegmentLag = 0.018f;
        public const float Total = 1.24f;

        /// <summary>
        /// Cosine ease from 0 to 1 with zero slope at both ends. Input is clamped first, so k = 0.5
        /// gives 0.5 and k = 2 gives 1.
        /// </summary>
        public static float Ease(float k)
        {
            k = Mathf.Clamp01(k);
            return (1f - Mathf.Cos(Mathf.PI * k)) * 0.5f;
        }

        /// <summary>
        /// Inverts Ease on the clamped range, so Ease(InverseEase(e)) returns e; for example, e =
        /// 0.5 gives acos(0)/pi = 0.5.
        /// </summary>
        public static float InverseEase(float e)
        {
            return Mathf.Acos(1f - 2f * Mathf.Clamp01(e)) / Mathf.PI;
        }

        /// <summary>
        /// Signed blade angle in degrees at a given time since the cast. It rests at +half, eases
        /// out to half + Overdraw during the wind-up, eases across to -half during the sweep, then
        /// wobbles past -half and settles there.
        /// </summary>
        public static float Angle(float time, float half)
        {
            float amp = half + Overdraw;

            if (time <= 0f)
            {
                return half;
            }

            if (time < Windup)
            {
                return Mathf.Lerp(half, amp, Ease(time / Windup));
            }

            if (time < Windup + Sweep)
            {
                return Mathf.Lerp(amp, -half, Ease((time - Windup) / Sweep));
            }

            // The recovery overshoot is 10·sin(u·pi)·(1 - u) degrees, which stays under 10 and is
            // zero at u = 0 and u = 1. The curve therefore joins the end of the sweep and stops at
            // -half.
            float u = Mathf.Clamp01(((time - Windup - Sweep) / Recover));
            return -half - 10f * Mathf.Sin(u * Mathf.PI) * (1f - u);
        }

        /// <summary>
        /// Solves the sweep segment of Angle for time. The sweep is amp - Ease(x)·(amp + half), so
        /// x = InverseEase((amp - angle)/(amp + half)). With half 60 (amp 82) and angle 0: e =
        /// 82/142 ≈ 0.577, x ≈ 0.549, and the hit time is ≈ 0.26 + 0.198 + 0.054 ≈ 0.51 s.
        /// </summary>
        public static float HitTime(float angle, float half)
        {
            float amp = half + Overdraw;
            // With the caller's arc clamp of 30 to 300 degrees, amp + half is at least 52, so
            // Mathf.Max does not change the divisor on that path.
            float e = (amp - angle) / Mathf.Max(1f, amp + half);
            return Windup + InverseEase(e) * Sweep + SegmentLag * 3f;
        }
    }

    /// <summary>
    /// Roar, Zabimaru — a segmented blade whip: a wind-up swung past the flank, then the sweep through dead ahead and back. Objects are struck on the beat the tip crosses their bearing, not all at once.
    /// </summary>
    public class BleachZabimaruSpell : Spell
    {
        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// spellData is looked up only when nothing has assigned it, and the lookup happens before
        /// base.Awake runs.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }

            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            // Gameplay runs only on the server and only when there is a caster pawn; clients get
            // the visuals through the RPC below.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 dir);
                Vector3 forward = DomainHelpers.Flat(dir);
                // Reach is held to 2..15 and the arc to 30..300 degrees, whatever the config
                // holds.
                float reach = Mathf.Clamp(Cfg.ZabimaruReach.Value, 2f, 15f);
                float arc = Mathf.Clamp(Cfg.ZabimaruArc.Value, 30f, 300f);
                // The runner queues each victim with its own hit time. count is the number queued,
                // not the number actually hit.
                int count = ZabimaruRunner.Begin(this, casterPawn, NetworkcasterIdentity, forward, reach, arc);
                Quaternion aim = Quaternion.LookRotation(forward);
                float yaw = aim.eulerAngles.y;
                // The quaternion only carries numbers: x is the facing yaw, y the reach and z the
                // arc, and the client handler reads them back.
                RpcPlayEffect((SpellEffectType)FxCode.Zabimaru, casterPawn.transform.position, new Quaternion(yaw, reach, arc, 0f));
                Plugin.Log.LogInfo($"Roar, Zabimaru: {count} thing(s) in the sweep.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Roar Zabimaru failed: " + ex);
            }
        }

        public void SvHitFx(Vector3 at, Vector3 dir)
        {
            RpcPlayEffect((SpellEffectType)FxCode.ZabimaruHit, at, new Quaternion(dir.x, dir.y, dir.z, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((FxCode)(int)effectType)
            {
                case FxCode.Zabimaru:
                    Fx.Zabimaru(this, NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null, position, rotation.x, rotation.y, rotation.z);
                    return;

                case FxCode.ZabimaruHit:
                    Vector3 at = position;
                    Vector3 dir = new Vector3(rotation.x, rotation.y, rotation.z);
                    FMODUnity.EventReference snd = spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference);
                    Fx.ZabimaruHit(at, dir, snd);
                    return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server-side scheduler for one cast. Begin decides who is inside the arc and when each is
    /// struck, Update strikes each one on its time, and the GameObject then removes itself.
    /// </summary>
    internal class ZabimaruRunner : MonoBehaviour
    {
        /// <summary>
        /// One victim, with its hit time in seconds since the cast and its knockback direction.
        /// </summary>
        private class Pending
        {
            public Combat.Victim Victim;
            public float At;
            public Vector3 Dir;
        }

        private BleachZabimaruSpell spell;
        private NetworkIdentity caster;
        private readonly List<Pending> pending = new List<Pending>();
        private float t;
        private int hits;
        private int effects;

        public static int Begin(BleachZabimaruSpell spell, Pawn pawn, NetworkIdentity caster, Vector3 forward, float reach, float arc)
        {
            GameObject go = new GameObject("MOD_ZabimaruRunner");
            ZabimaruRunner runner = go.AddComponent<ZabimaruRunner>();
            runner.spell = spell;
            runner.caster = caster;
            float half = arc * 0.5f;
            Transform self = pawn.transform;
            Vector3 from = self.position + Vector3.up * 1.1f;

            // The sphere is padded 0.8 m past reach. The checks below narrow it by horizontal
            // distance and by height, from -2.2 to +2.6 m around the origin, which sits 1.1 m
            // above the feet.
            foreach (Combat.Victim v in Combat.GatherSphere(caster, from, reach + 0.8f, Combat.BreakValuables))
            {
                Vector3 to = v.Point - from;
                Vector3 ground = new Vector3(to.x, 0f, to.z);
                float gm = ground.magnitude;

                if (gm > reach + 0.8f || to.y > 2.6f || to.y < -2.2f)
                {
                    continue;
                }

                // A victim closer than 0.5 m horizontally is treated as dead ahead (angle 0).
                float angle = gm < 0.5f ? 0f : Vector3.SignedAngle(forward, ground, Vector3.up);
                // Extra degrees for a 0.6 m margin at that distance. At 3 m this is atan2(0.6, 3)
                // ≈ 11.3°, so with a 120° arc a victim at 70° still qualifies; at close range the
                // margin is 90°.
                float widen = gm > 0.5f ? Mathf.Rad2Deg * Mathf.Atan2(0.6f, gm) : 90f;

                if (Mathf.Abs(angle) > half + widen)
                {
                    continue;
                }

                if (Combat.BlockedByWall(from, v.Point, self, v.Root))
                {
                    continue;
                }

                Vector3 outward = gm > 0.01f ? ground / gm : forward;
                // Cross(up, outward) points to the right of outward, so side points left, toward
                // negative angles, which is the way the sweep travels. The shove pushes mostly
                // sideways, partly outward and a little up.
                Vector3 side = -Vector3.Cross(Vector3.up, outward);
                Vector3 shove = (outward * 0.55f + side * 0.8f + Vector3.up * 0.25f).normalized;
                // Angles inside the widened margin are clamped to the arc's edge, so those victims
                // are hit at the very start or very end of the sweep.
                runner.pending.Add(new Pending { Victim = v, At = ZabimaruTiming.HitTime(Mathf.Clamp(angle, -half, half), half), Dir = shove });
            }

            return runner.pending.Count;
        }

        private void Update()
        {
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }

            t += Time.deltaTime;

            try
            {
                // The loop runs backwards so RemoveAt does not skip an entry. Entries are not
                // sorted, so every one is checked each frame.
                for (int i = pending.Count - 1; i >= 0; i--)
                {
                    Pending p = pending[i];

                    if (t < p.At)
                    {
                        continue;
                    }

                    // Each entry is removed before the strike, so it is tried only once, even when
                    // the strike reports no hit.
                    pending.RemoveAt(i);

                    if (Combat.Strike(p.Victim, caster, p.Dir, Cfg.ZabimaruEnemyDamage.Value, Cfg.ZabimaruPlayerDamage.Value, Cfg.ZabimaruPropDamage.Value, Cfg.ZabimaruForce.Value))
                    {
                        hits++;

                        // At most 8 hit effects play per cast, and only for successful strikes on
                        // victims with no Body.
                        if (spell != null && effects < 8 && p.Victim.Body == null)
                        {
                            effects++;
                            spell.SvHitFx(p.Victim.Npc != null ? p.Victim.Npc.CenterPosition : p.Victim.Point, p.Dir);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Roar Zabimaru failed: " + ex);
                // After a failure nothing more is struck, and the runner ends once the sweep time
                // has passed.
                pending.Clear();
            }

            // The runner lives through the wind-up and sweep (0.62 s) even with nothing queued,
            // and until its last queued hit, which is at most about 0.67 s.
            if (pending.Count == 0 && t > ZabimaruTiming.Windup + ZabimaruTiming.Sweep)
            {
                if (hits > 0)
                {
                    Plugin.Log.LogInfo($"Roar, Zabimaru hit {hits} thing(s).");
                }

                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Flash Step — a short blink along the direction you're aiming, stopped short of walls and settled onto the floor below the landing point.
    /// </summary>
    public class BleachFlashStepSpell : Spell
    {
        /// <summary>
        /// Overlap buffer shared by every cast; Occupied sees at most 32 colliders per check.
        /// </summary>
        private static readonly Collider[] Near = new Collider[32];

        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }

            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                Vector3 from = casterPawn.transform.position;
                PokeAim.Get(casterPawn, out _, out Vector3 dir);
                Vector3 forward = DomainHelpers.Flat(dir);
                float distance = Mathf.Clamp(Cfg.FlashStepDistance.Value, 1f, 30f);
                // Destination stops short of walls and of occupied spots, so to can end up closer
                // than distance.
                Vector3 to = Destination(casterPawn.transform, from, forward, distance);

                // Less than 0.6 m of movement counts as blocked (0.36 is 0.6 squared). No teleport
                // happens, and at least one charge is refunded, capped at MaxCharges.
                if ((to - from).sqrMagnitude < 0.36f)
                {
                    // A wall closer than a step: the charge comes back rather than being wasted.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Flash Step: there's a wall right in front of you, charge returned.");
                    return;
                }

                casterPawn.SvTeleport(to, false, true);
                // The effect plays at the landing point, and the start position travels in the
                // quaternion's x, y and z.
                RpcPlayEffect((SpellEffectType)FxCode.FlashStep, to, new Quaternion(from.x, from.y, from.z, 0f));

                Plugin.Log.LogInfo($"Flash Step: {Vector3.Distance(from, to):0.#}m.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Flash Step failed: " + ex);
            }
        }

        /// <summary>
        /// Clear distance along forward is tested 1 m above the feet with a 0.3 m radius. Any
        /// blocked result is backed off by 0.4 m: for example, distance 8 with FreeDistance
        /// returning 5 gives 4.6 m.
        /// </summary>
        private static Vector3 Destination(Transform root, Vector3 start, Vector3 forward, float distance)
        {
            float free = Combat.FreeDistance(start + Vector3.up, forward, distance, 0.3f, root);

            if (free < distance)
            {
                free = Mathf.Max(0f, free - 0.4f);
            }

            Vector3 to = start + forward * free;

            // The landing point is walked back while another creature stands there.
            for (int i = 0; i < 10 && free > 0.3f && Occupied(to + Vector3.up * 0.9f, root); i++)
            {
                // Up to 10 steps of 0.5 m, so the landing point moves back by at most 5 m. The
                // loop also stops once free drops to 0.3 or less.
                free -= 0.5f;
                to = start + forward * Mathf.Max(0f, free);
            }

            // The blink settles onto the first floor below the landing point.
            Vector3 feet = to + Vector3.up;
            Vector3 down = Combat.FloorBelow(feet, root, 2.5f);
            // A FloorBelow result equal to its start point is treated as no floor, and the
            // unsettled landing point is kept.
            return down != feet ? down : to;
        }

        /// <summary>
        /// Returns true when a collider under an NpcBehaviour or a Pawn, other than one of the
        /// caster's own, overlaps a 0.3 m capsule whose segment runs 0.5 m above and below at.
        /// </summary>
        private static bool Occupied(Vector3 at, Transform self)
        {
            // The check covers all layers and ignores triggers; overlaps beyond the buffer's 32
            // are not seen.
            int n = Physics.OverlapCapsuleNonAlloc(at + Vector3.down * 0.5f, at + Vector3.up * 0.5f, 0.3f, Near, ~0, QueryTriggerInteraction.Ignore);

            for (int i = 0; i < n; i++)
            {
                Collider c = Near[i];

                if (c == null || c.transform.IsChildOf(self))
                {
                    continue;
                }

                if (c.GetComponentInParent<NpcBehaviour>() != null || c.GetComponentInParent<Pawn>() != null)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((FxCode)(int)effectType == FxCode.FlashStep)
            {
                Fx.FlashStep(NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null, new Vector3(rotation.x, rotation.y, rotation.z), position);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Getsuga Tensho — a crescent wave that leaves the blade and travels along the aim as its own actor, moving over successive ticks until it hits the range cap or the end of its corridor, and hitting everything whose hitbox it touches on the way.
    /// </summary>
    public class BleachGetsugaSpell : Spell
    {
        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }

            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 dir);
                // The launch point is 0.8 m out along the aim from the eye and 0.25 m lower.
                Vector3 at = eye + dir * 0.8f + Vector3.down * 0.25f;
                float range = Mathf.Clamp(Cfg.GetsugaRange.Value, 5f, 100f);
                float speed = Mathf.Clamp(Cfg.GetsugaSpeed.Value, 5f, 99f);
                float width = Mathf.Clamp(Cfg.GetsugaWidth.Value, 1f, 12f);
                // Travel is the clear distance along the full 3D aim, and is at least 0.5 m even
                // when a wall is closer.
                float travel = Mathf.Max(0.5f, Combat.FreeDistance(at, dir, range, 0.35f, casterPawn.transform));
                GetsugaRunner.Begin(NetworkcasterIdentity, at, dir, travel, speed, width);
                Vector3 aim = Quaternion.LookRotation(dir).eulerAngles;
                // Speed/width rounded to one decimal and packed into .w since
                // effectType is an enum and Fx.Getsuga needs them per-cast.
                float packed = Mathf.Round(speed * 10f) * 1000f + Mathf.Round(width * 10f);
                // x holds the yaw, y the pitch and z the travel. Speed 30 and width 4 pack to
                // 300000 + 40 = 300040 in w, a whole number small enough for a float to hold
                // exactly.
                RpcPlayEffect((SpellEffectType)FxCode.Getsuga, at, new Quaternion(aim.y, aim.x, travel, packed));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Getsuga Tensho failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((FxCode)(int)effectType == FxCode.Getsuga)
            {
                Vector3 dir = Quaternion.Euler(rotation.y, rotation.x, 0f) * Vector3.forward;
                // Decoding 300040: floor(300.04) = 300 gives speed 30, and the remaining 40 gives
                // width 4. Width stays under 1000 tenths because it is clamped to 12.
                float packed = Mathf.Floor(rotation.w / 1000f);
                float speed = packed / 10f;
                float width = (rotation.w - packed * 1000f) / 10f;
                FMODUnity.EventReference snd = spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference);
                Fx.Getsuga(position, dir, rotation.z, speed, width, snd);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server-side actor for one wave. s is the distance flown so far, and each Update tests only
    /// the stretch just crossed.
    /// </summary>
    internal class GetsugaRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 from;
        private Vector3 dir;
        private Quaternion rotation;
        /// <summary>
        /// Keys already struck by this wave, so each key is hit at most once.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> done = new HashSet<UnityEngine.Object>();
        private float travel;
        private float speed;
        private float width;
        private float s;
        private int hits;

        public static void Begin(NetworkIdentity caster, Vector3 from, Vector3 dir, float travel, float speed, float width)
        {
            GameObject go = new GameObject("MOD_GetsugaRunner");
            GetsugaRunner runner = go.AddComponent<GetsugaRunner>();
            runner.caster = caster;
            runner.from = from;
            runner.dir = dir;
            // The box follows the full aim, pitch included, so it tilts with the shot.
            runner.rotation = Quaternion.LookRotation(dir);
            runner.travel = travel;
            runner.speed = speed;
            runner.width = width;
        }

        private void Update()
        {
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }

            try
            {
                float a0 = s;
                // The advance is capped at travel, so the last frame can cover a shorter stretch.
                s = Mathf.Min(travel, s + speed * Time.deltaTime);
                // Centred on the travelled segment of the path and squashed
                // along it; the full width is tested across.
                Vector3 c = from + dir * ((a0 + s) * 0.5f);
                // The box reaches 0.6 m beyond both ends of the stretch, so it overlaps the
                // previous frame's box. At speed 30 and 60 frames a second, a 0.5 m stretch gives
                // a half-depth of 0.85 m.
                Vector3 half = new Vector3(width * 0.5f, 1.15f, (s - a0) * 0.5f + 0.6f);
                // Lofted with a touch of up.
                Vector3 shove = (dir + Vector3.up * 0.25f).normalized;

                foreach (Combat.Victim v in Combat.GatherBox(caster, c, half, rotation, Combat.BreakValuables))
                {
                    // A victim is struck the first time the wave passes
                    // through it and then left alone.
                    UnityEngine.Object key = v.Key;

                    // Victims without a key are never struck.
                    if (key == null || !done.Add(key))
                    {
                        continue;
                    }

                    // Knockback force is fixed at 14 for this spell instead of being read from
                    // config.
                    if (Combat.Strike(v, caster, shove, Cfg.GetsugaEnemyDamage.Value, Cfg.GetsugaPlayerDamage.Value, Cfg.GetsugaPropDamage.Value, 14f))
                    {
                        hits++;
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Getsuga Tensho failed: " + ex);
                Destroy(gameObject);
                return;
            }

            // Each wave is a one-shot: it ends once it has flown its whole
            // travel and never comes back.
            if (s >= travel)
            {
                Plugin.Log.LogInfo($"Getsuga Tensho flew {travel:0.#}m and hit {hits} thing(s).");
                Destroy(gameObject);
            }
        }
    }
}
