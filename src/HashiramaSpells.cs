/*
 * Schedules delayed host actions and runs the Wood Dragon spell. HashiramaLater is a host-only
 * queue, created on first use and kept across scene loads, that runs each callback once its delay
 * passes; it drops all pending jobs on a round change or when the host is no longer active. The
 * dragon spell picks a monster under the crosshair, or a player when friendly fire is on, and
 * refuses a target that is already held. It places the effect beside the victim on the caster's
 * side, starts a runner and broadcasts the start. The runner holds the target, drains it twice a
 * second, heals the caster from a share of the damage, sends pulse and end events through the
 * spell, and clears its lookup entries when destroyed.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class HashiramaLater : MonoBehaviour
    {
        /// <summary>
        /// The single queue object, recreated by Run after it is destroyed.
        /// </summary>
        private static HashiramaLater instance;
        private static bool listening;
        private readonly List<Job> jobs = new List<Job>();

        private class Job
        {
            public float At;
            public Action Run;
            public string Label;
        }

        /// <summary>
        /// Ignored on clients and for a null action. Negative delays are clamped to zero, so such a
        /// job runs on the next Update.
        /// </summary>
        public static void Run(float delay, string label, Action run)
        {
            if (!NetworkServer.active || run == null) return;
            if (instance == null)
            {
                // Created on the first call and marked DontDestroyOnLoad so it survives scene
                // loads.
                instance = new GameObject("MOD_HashiramaLater")
                    .AddComponent<HashiramaLater>();
                DontDestroyOnLoad(instance.gameObject);
            }
            // Subscribes Clear to the round events only once, so pending jobs never run across a
            // round change.
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += Clear;
                RoundEvents.Ended += Clear;
            }
            instance.jobs.Add(new Job
            {
                At = Time.time + Mathf.Max(0f, delay),
                Run = run,
                Label = label
            });
        }

        private static void Clear()
        {
            if (instance != null) instance.jobs.Clear();
        }

        private void Update()
        {
            if (!NetworkServer.active)
            {
                jobs.Clear();
                return;
            }
            if (jobs.Count == 0) return;
            float now = Time.time;
            // Walks backwards so RemoveAt never shifts jobs still to be visited. Jobs that a
            // callback adds land past the current index and wait for the next frame.
            for (int i = jobs.Count - 1; i >= 0; i--)
            {
                // A callback can trigger Clear and shrink the list, so an index now out of range
                // is skipped.
                if (i >= jobs.Count) continue;
                Job job = jobs[i];
                if (now < job.At) continue;
                // The job is removed before it runs, so one that throws is logged with its label
                // and not retried.
                jobs.RemoveAt(i);
                try { job.Run(); }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning(job.Label + ": " + e.Message);
                }
            }
        }

        private void OnDestroy()
        {
            // Clears the static only if it still points at this object.
            if (instance == this) instance = null;
        }
    }

    internal static class HashiramaHelpers
    {
        /// <summary>
        /// Returns a pawn only when friendly fire is on and the hit player's pawn is alive and not
        /// the caster; otherwise returns null.
        /// </summary>
        public static Pawn VictimOf(Combat.TargetHit hit, Pawn caster)
        {
            if (hit.Player == null || !Cfg.FriendlyFire.Value) return null;
            Pawn p = hit.Player.GetComponentInParent<Pawn>();
            return p != null && !p.IsDead && p != caster ? p : null;
        }

        /// <summary>
        /// Horizontal distance that ignores height. Example: (0,5,0) to (3,0,4) gives 5.
        /// </summary>
        public static float Flat(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dz = a.z - b.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        /// <summary>
        /// Tests a capsule standing on feet against all layers, ignoring triggers. Any collider
        /// that Combat.IsPassable rejects for root counts as being inside a wall.
        /// </summary>
        public static bool InsideWall(
            Vector3 feet, float radius, float height, Transform root)
        {
            Vector3 low = feet + Vector3.up * (radius + 0.4f);
            // The top stays at least 0.05 above the bottom even when height is small.
            Vector3 high = feet + Vector3.up * Mathf.Max(
                radius + 0.45f, height);
            foreach (Collider c in Physics.OverlapCapsule(
                         low, high, radius, ~0, QueryTriggerInteraction.Ignore))
                if (c != null && !Combat.IsPassable(c, root)) return true;
            return false;
        }
    }

    /// <summary>
    /// Wood Dragon. A root wraps around one monster, drains it over time,
    /// restores you, and the spell lifts off when that monster actually dies.
    /// </summary>
    public class HashiramaWoodDragonSpell : Spell
    {
        /// <summary>
        /// When the counter passes 1000000 it resets to 1, so the id after 1000001 is 2, keeping
        /// ids exact as floats.
        /// </summary>
        private static int nextId;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 look, prediction;
                PokeAim.Get(casterPawn, out look, out prediction);
                float range = Mathf.Clamp(
                    Cfg.HashiramaDragonRange.Value, 3f, 100f);
                NetworkIdentity casterId = NetworkcasterIdentity;
                Combat.TargetHit cast = Combat.CastForTarget(
                    casterId, netIdentity, look, prediction, range, 1f);

                // A monster wins if it is alive and networked. A player is considered through
                // VictimOf only when no such monster was hit.
                NpcBehaviour npc = cast.Npc != null && !cast.Npc.IsKilled &&
                                   cast.Npc.netIdentity != null
                    ? cast.Npc : null;
                Pawn player = npc == null
                    ? HashiramaHelpers.VictimOf(cast, casterPawn) : null;
                if (npc == null && player == null)
                {
                    YamatoHelpers.GiveBack(this, "Wood Dragon",
                        "no monster under the crosshair");
                    return;
                }

                uint targetId = npc != null ? npc.netId : player.netId;
                // Only one dragon per target netId; Busy rejects a second cast while the runner on
                // that target is not done.
                if (HashiramaDragonRunner.Busy(targetId))
                {
                    YamatoHelpers.GiveBack(this, "Wood Dragon",
                        "a dragon is already coiled around that one");
                    return;
                }

                float seconds = Mathf.Clamp(Cfg.HashiramaDragonSeconds.Value,
                                            1f, 30f);
                Vector3 victimFeet = npc != null
                    ? YamatoHelpers.Feet(npc)
                    : player.transform.position;
                // Direction from the victim to the caster on the ground plane. When the two
                // overlap, the reversed flattened aim is used, and then world forward.
                Vector3 fromCaster = DomainHelpers.Flat(
                    casterPawn.transform.position - victimFeet);
                if (fromCaster.sqrMagnitude < .01f)
                    fromCaster = -DomainHelpers.Flat(prediction);
                if (fromCaster.sqrMagnitude < .01f)
                    fromCaster = Vector3.forward;
                fromCaster.Normalize();
                Vector3 burst = victimFeet + fromCaster * 1.2f;
                Vector3 above = burst + Vector3.up * 1.2f;
                // Probes up to 3 for floor from 1.2 above the spot. The result is kept only when
                // it differs from the start and lies within 1.2 of the victim's foot height;
                // otherwise the spot stays at foot height.
                Vector3 floor = Combat.FloorBelow(
                    above, casterPawn.transform, 3f);
                burst = floor != above &&
                        Mathf.Abs(floor.y - victimFeet.y) < 1.2f
                    ? floor
                    : new Vector3(burst.x, victimFeet.y, burst.z);

                int id = ++nextId;
                if (nextId > 1000000) nextId = 1;
                HashiramaDragonRunner.Begin(this, casterId, casterPawn,
                    npc, player, seconds, id);
                // x is the target netId, y is 0 for a monster or 2 for a player, z is the seconds
                // and w is the dragon id; the handler reads them back in this order.
                RpcPlayEffect((SpellEffectType)Fx.HashiramaDragonCode, burst,
                    new Quaternion((float)targetId,
                        npc != null ? 0f : 2f, seconds, id));

                Plugin.Log.LogInfo(
                    "Wood Dragon coiled around " +
                    (npc != null ? npc.name : player.PlayerName) +
                    " for " + seconds.ToString("0.#") + "s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Wood Dragon failed: " + e);
            }
        }

        /// <summary>
        /// Pulse event: x holds the id and y the caster health restored since the previous pulse.
        /// </summary>
        public void SvPulse(int id, Vector3 at, int healed)
        {
            RpcPlayEffect((SpellEffectType)Fx.HashiramaDragonPulseCode, at,
                new Quaternion(id, healed, 0f, 0f));
        }

        public void SvEnd(int id, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)Fx.HashiramaDragonEndCode, at,
                new Quaternion(id, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            Transform caster = NetworkcasterIdentity != null
                ? NetworkcasterIdentity.transform
                : null;
            if (kind == Fx.HashiramaDragonCode)
            {
                // Whole-number fields come back through RoundToInt, since they travel as floats.
                int id = Mathf.RoundToInt(rotation.w);
                int targetId = Mathf.RoundToInt(rotation.x);
                int targetKind = Mathf.RoundToInt(rotation.y);
                Vector3 at = position;
                float seconds = rotation.z;
                Transform casterRoot = caster;
                Fx.HashiramaDragon(id, (uint)targetId, targetKind, at, seconds,
                    casterRoot, spellData != null
                        ? spellData.impactEvent : default(EventReference));
            }
            else if (kind == Fx.HashiramaDragonPulseCode)
            {
                Fx.HashiramaDragonPulse(Mathf.RoundToInt(rotation.x),
                    position, rotation.y, caster);
            }
            else if (kind == Fx.HashiramaDragonEndCode)
            {
                // Only the dragon id travels with the end event.
                Fx.HashiramaDragonEnd(Mathf.RoundToInt(rotation.x));
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                    effectType, position, rotation);
            }
        }
    }

    internal class HashiramaDragonRunner : MonoBehaviour
    {
        /// <summary>
        /// Drain interval in seconds.
        /// </summary>
        private const float Tick = 0.5f;
        private static bool listening;
        /// <summary>
        /// The runner for each target netId, read by Busy. An entry is removed only by the runner
        /// it points to.
        /// </summary>
        private static readonly Dictionary<uint, HashiramaDragonRunner> ByTarget
            = new Dictionary<uint, HashiramaDragonRunner>();
        /// <summary>
        /// Every runner, so EndAll can finish them all on a round change.
        /// </summary>
        private static readonly List<HashiramaDragonRunner> All
            = new List<HashiramaDragonRunner>();

        private HashiramaWoodDragonSpell spell;
        private NetworkIdentity casterId;
        private Pawn caster;
        private NpcBehaviour npc;
        private Pawn victim;
        private uint targetId;
        private string key;
        private int id;
        private float until, next, nextPulse;
        private float dps, healShare;
        /// <summary>
        /// Fractional damage and heal carried between ticks.
        /// </summary>
        private float dmgAcc, healAcc;
        private int drained, healed, pulseHealed;
        private bool held, done;
        /// <summary>
        /// The target's last known centre, refreshed each frame, so pulse and end effects still
        /// have a position after the target vanishes.
        /// </summary>
        private Vector3 lastAt;

        public static bool Busy(uint targetId)
        {
            HashiramaDragonRunner r;
            return ByTarget.TryGetValue(targetId, out r) && r != null &&
                   !r.done;
        }

        public static void Begin(
            HashiramaWoodDragonSpell spell, NetworkIdentity casterId,
            Pawn caster, NpcBehaviour npc, Pawn victim,
            float seconds, int id)
        {
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            HashiramaDragonRunner r = new GameObject(
                "MOD_HashiramaDragonRunner")
                .AddComponent<HashiramaDragonRunner>();
            r.spell = spell;
            r.casterId = casterId;
            r.caster = caster;
            r.npc = npc;
            r.victim = victim;
            r.id = id;
            r.targetId = npc != null ? npc.netId : victim.netId;
            r.key = "HashiramaDragon:" + id;
            r.until = Time.time + seconds;
            r.next = Time.time + Tick;
            r.nextPulse = Time.time + 1f;
            // The damage rate depends on the target kind and is clamped to 0–1000; the heal share
            // is clamped to 0–1.
            r.dps = Mathf.Clamp(npc != null
                    ? Cfg.HashiramaDragonDps.Value
                    : Cfg.HashiramaDragonPlayerDps.Value,
                0f, 1000f);
            r.healShare = Mathf.Clamp01(Cfg.HashiramaDragonHeal.Value);
            r.lastAt = npc != null
                ? npc.CenterPosition
                : victim.transform.position + Vector3.up;
            // Protected monsters are drained but not held. held records whether NpcHold took the
            // hold, which outlasts the runner by 0.25 s. Players are held through
            // GameParts.HoldInPlace for the full time.
            if (npc != null)
            {
                if (!Combat.IsProtectedNpc(npc))
                    r.held = NpcHold.Add(npc, r.key, seconds + .25f);
            }
            else GameParts.HoldInPlace(victim, seconds);
            // Overwrites any earlier entry for this target.
            ByTarget[r.targetId] = r;
            All.Add(r);
        }

        private static void EndAll()
        {
            // Walks a copy of All, so runners leaving the list while they finish do not disturb
            // the loop.
            foreach (HashiramaDragonRunner r in new List<HashiramaDragonRunner>(All))
                if (r != null) r.Finish("the round changed");
        }

        private bool TargetGone()
        {
            if (npc != null)
                return npc.IsKilled || !npc.gameObject.activeInHierarchy;
            return victim == null || victim.IsDead;
        }

        private void Update()
        {
            if (done) return;
            if (!NetworkServer.active || spell == null)
            {
                Finish("the host stopped");
                return;
            }
            try
            {
                if ((npc == null && victim == null) || TargetGone())
                {
                    Finish("it fell");
                    return;
                }
                // Updated before the time check, so the end effect uses the target's current
                // position.
                lastAt = npc != null
                    ? npc.CenterPosition
                    : victim.transform.position + Vector3.up;
                if (Time.time >= until)
                {
                    Finish("time's up");
                    return;
                }
                if (Time.time < next) return;
                // next advances by a fixed Tick, so a stalled frame is followed by catch-up ticks
                // on later frames.
                next += Tick;
                Drain();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Wood Dragon failed: " + e);
                Finish("error");
            }
        }

        private void Drain()
        {
            // Example: dps 3 gives 1.5 per tick. The first tick deals 1 and keeps 0.5, the second
            // deals 2 and keeps 0, which is 3 per second.
            dmgAcc += dps * Tick;
            int damage = Mathf.FloorToInt(dmgAcc);
            if (damage <= 0) return;
            dmgAcc -= damage;
            if (npc != null)
            {
                npc.CollisionHitThisFrame = false;
                Combat.HitNpc(
                    npc, damage, Vector3.up, 0f,
                    casterId);
            }
            else if (victim != null && victim.Hurtbox != null &&
                     Cfg.FriendlyFire.Value)
                Combat.HitPlayer(
                    victim.Hurtbox, damage, 0f, Vector3.up, casterId, false);
            else return;
            drained += damage;

            if (caster != null && !caster.IsDead && healShare > 0f)
            {
                // Example: at a share of 0.3, damages of 2, 1 and 2 build healAcc to 0.6, 0.9 and
                // 1.5; the third tick heals 1 and keeps 0.5.
                healAcc += damage * healShare;
                int h = Mathf.FloorToInt(healAcc);
                if (h > 0)
                {
                    healAcc -= h;
                    int actual = SakuraHeal.Quiet(caster, h);
                    healed += actual;
                    pulseHealed += actual;
                }
            }
            // Pulses go out only from ticks that dealt damage, at most once per second, and report
            // the heal since the last pulse.
            if (Time.time >= nextPulse)
            {
                nextPulse = Time.time + 1f;
                if (spell != null) spell.SvPulse(id, lastAt, pulseHealed);
                pulseHealed = 0;
            }
        }

        private void Finish(string why)
        {
            // done makes Finish run only once, even when called from Update and from EndAll.
            if (done) return;
            done = true;
            Release();
            // The end event is sent only while hosting; any error there is ignored so the log and
            // Destroy still run.
            try { if (spell != null && NetworkServer.active) spell.SvEnd(id, lastAt); }
            catch (Exception) { }
            Plugin.Log.LogInfo("Wood Dragon let go (" + why + ") after draining " +
                drained + " (healed you " + healed + ").");
            Destroy(gameObject);
        }

        private void Release()
        {
            if (held && npc != null) NpcHold.Release(npc, key);
            held = false;
        }

        private void OnDestroy()
        {
            // Runs Release again for runners destroyed without Finish; held is already cleared, so
            // after Finish this does nothing.
            Release();
            HashiramaDragonRunner r;
            // The entry is removed only if it still maps to this runner, so a newer runner on the
            // same target keeps its entry.
            if (ByTarget.TryGetValue(targetId, out r) && r == this)
                ByTarget.Remove(targetId);
            All.Remove(this);
        }
    }
}
