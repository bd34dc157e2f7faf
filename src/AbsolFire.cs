/*
 * Three instant-cast spells plus two server-side runner components. Mean Look pins the monster
 * under the crosshair inside a ring, Disaster Sense only broadcasts an effect for the caster, and
 * Perish Song dooms the nearest monsters in a radius. Each runner is a MonoBehaviour on a new
 * GameObject created by its static Begin. It does its work in Update and destroys itself when its
 * time runs out, when the server stops, or when a round starts or ends through RoundEvents.
 * OnDestroy unhooks it from those events. Spells that find no valid target refund the charge.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // === Mean Look =====================================================
    // Keeps the monster under the crosshair inside a ring around the spot
    // where it stands, for a configured time.
    public class AbsolMeanLookSpell : Spell
    {
        private const SpellEffectType FxMeanLook = (SpellEffectType)Fx.AbsolMeanLookCode;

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
                Vector3 start; Vector3 aim; PokeAim.Get(casterPawn, out start, out aim);
                // Range is clamped to 2-60.
                Combat.TargetHit hit = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, start, aim,
                    Mathf.Clamp(Cfg.AbsolMeanLookRange.Value, 2f, 60f), 0.8f);
                NpcBehaviour npc = hit.Npc;
                // A protected monster is refunded like a miss, only with a different reason.
                if (npc == null || Combat.IsProtectedNpc(npc))
                {
                    ToshiroKit.Refund(this, "Mean Look",
                        npc == null ? "no monster under the crosshair" : "that monster can't be trapped");
                    return;
                }
                float radius = Mathf.Clamp(Cfg.AbsolMeanLookRadius.Value, 2f, 30f);
                float seconds = Mathf.Clamp(Cfg.AbsolMeanLookSeconds.Value, 1f, 120f);
                Vector3 center = npc.transform.position;
                // The ring is centred on the floor point under the monster when ToshiroKit.Floor
                // finds one, otherwise on its raw position.
                if (ToshiroKit.Floor(center, out Vector3 f)) center = f; // hold it planted
                AbsolMeanLookRunner.Begin(npc, center, radius, seconds);
                RpcPlayEffect(FxMeanLook, center,
                              new Quaternion(npc.netId, radius, seconds, 0f));
                Plugin.Log.LogInfo("Mean Look: " + npc.name + " can't leave " + radius.ToString("0") + "m for "
                                   + seconds.ToString("0") + "s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Mean Look failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == FxMeanLook) // Mean Look
            {
                Fx.AbsolMeanLook((uint)Mathf.RoundToInt(rotation.x), position, rotation.y, rotation.z);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server-side watchdog: pulls the monster back inside its ring while the
    /// effect lasts. Dies with the monster and with the round hooks.
    /// </summary>
    internal class AbsolMeanLookRunner : MonoBehaviour
    {
        private NpcBehaviour npc;
        private Vector3 center;
        private float radius;
        /// <summary>
        /// until is the Time.time at which the hold ends. nextCheck throttles the checks in Update.
        /// </summary>
        private float until;
        private float nextCheck;
        /// <summary>
        /// The key is built from the netId, so a runner and its replacement on the same monster use
        /// the same NpcHold key.
        /// </summary>
        private string key;

        /// <summary>
        /// Maps each monster to its current runner, so a monster has at most one runner.
        /// </summary>
        private static readonly Dictionary<NpcBehaviour, AbsolMeanLookRunner> Active =
            new Dictionary<NpcBehaviour, AbsolMeanLookRunner>();

        public static void Begin(NpcBehaviour npc, Vector3 center, float radius, float seconds)
        {
            AbsolMeanLookRunner old;
            // Recasting replaces the old runner. Destroy is deferred, so the old runner's
            // OnDestroy runs after Active already points at the new one. That is why OnDestroy
            // compares the entry to itself.
            if (Active.TryGetValue(npc, out old) && old != null) UnityEngine.Object.Destroy(old.gameObject);
            AbsolMeanLookRunner r = new GameObject("MOD_AbsolMeanLook").AddComponent<AbsolMeanLookRunner>();
            r.npc = npc;
            r.center = center;
            r.radius = radius;
            r.until = Time.time + seconds;
            r.key = "AbsolMeanLook#" + npc.netId;
            Active[npc] = r;
            // Hooks Stop to both round events so the runner cannot outlive the round.
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        /// <summary>
        /// Unity's null check is true for a destroyed object, so a late Stop on a runner that is
        /// already gone does nothing.
        /// </summary>
        private void Stop() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

        private void Update()
        {
            // Ends when the server is gone, the monster is gone or killed, or the time has run
            // out.
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time >= until)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            if (Time.time < nextCheck) return;
            nextCheck = Time.time + 0.1f; // 10/s is plenty to keep a bounded monster bounded
            Vector3 off = npc.transform.position - center;
            // Only horizontal distance counts, so falls and jumps never trigger a pull.
            off.y = 0f;
            // Only react when it has actually crossed the ring: inside it,
            // the monster moves freely.
            if (off.magnitude <= radius - 0.3f) return;
            Vector3 dest;
            Vector3 dir = off.sqrMagnitude > 0.0001f ? off.normalized : Vector3.forward;
            // The destination is the floor point max(0.5, radius - 1.8) from the centre on the
            // monster's side: 8.2 m for radius 10 and 0.5 m for radius 2. If that has no floor it
            // falls back to the centre, and if that also fails this check is skipped.
            if (!ToshiroKit.Floor(center + dir * Mathf.Max(0.5f, radius - 1.8f), out dest)
                && !ToshiroKit.Floor(center, out dest)) return;
            try
            {
                // The move happens only when NpcHold.Add accepts the key, with 0.5 passed to it.
                // Exceptions from either call are dropped, and the next check tries again.
                if (NpcHold.Add(npc, key, 0.5f)) GojoShared.MoveNpc(npc, dest);
            }
            catch (Exception) { }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (npc != null)
            {
                AbsolMeanLookRunner r;
                // The entry is removed only if it still belongs to this runner, so a replacement's
                // entry stays in place.
                if (Active.TryGetValue(npc, out r) && r == this) Active.Remove(npc);
                // Releases the hold that this runner added under its key.
                NpcHold.Release(npc, key);
            }
        }
    }

    // === Disaster Sense ================================================
    // Plays the sense effect for the caster, for a configured time and
    // radius.
    public class AbsolSenseSpell : Spell
    {
        private const SpellEffectType FxSense = (SpellEffectType)Fx.AbsolSenseCode;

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
                float seconds = Mathf.Clamp(Cfg.AbsolSenseSeconds.Value, 1f, 120f);
                // Seconds are clamped to 1-120 and radius to 5-200.
                float radius = Mathf.Clamp(Cfg.AbsolSenseRadius.Value, 5f, 200f);
                RpcPlayEffect(FxSense, casterPawn.transform.position,
                              new Quaternion(casterPawn.netId, seconds, radius, 0f));
                Plugin.Log.LogInfo("Disaster Sense for " + seconds.ToString("0") + "s ("
                                   + radius.ToString("0") + "m).");
            }
            catch (Exception e) { Plugin.Log.LogError("Disaster Sense failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == FxSense) // Disaster Sense
            {
                // Who.Named is given the sent id along with ToshiroKit.Caster(this).
                Fx.AbsolSense(Who.Named(rotation.x, ToshiroKit.Caster(this)), rotation.y, rotation.z);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // === Perish Song ===================================================
    // Dooms the nearest monsters around the caster: those still alive when
    // the countdown runs out collapse.
    public class AbsolPerishSpell : Spell
    {
        private const SpellEffectType FxPerish = (SpellEffectType)Fx.AbsolPerishCode;
        private const SpellEffectType FxPerishMark = (SpellEffectType)Fx.AbsolPerishMarkCode;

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
                float radius = Mathf.Clamp(Cfg.AbsolPerishRadius.Value, 2f, 100f);
                float seconds = Mathf.Clamp(Cfg.AbsolPerishSeconds.Value, 1f, 120f);
                Vector3 center = casterPawn.transform.position;
                List<NpcBehaviour> found = Combat.FindEnemies(center, radius);
                // Null and protected monsters are dropped before sorting, so they never use up a
                // place under the cap.
                found.RemoveAll(delegate (NpcBehaviour n) { return n == null || Combat.IsProtectedNpc(n); });
                // Nearest first: the closest ones feel it soonest.
                found.Sort(delegate (NpcBehaviour a, NpcBehaviour b)
                {
                    Vector3 offA = a.CenterPosition - center;
                    Vector3 offB = b.CenterPosition - center;
                    // Comparing squared distances gives the same order as true distances, without
                    // square roots.
                    return offA.sqrMagnitude.CompareTo(offB.sqrMagnitude);
                });
                int cap = Mathf.Clamp(Cfg.AbsolPerishMaxMonsters.Value, 1, 100);
                // For example, 7 monsters found with a cap of 5 gives RemoveRange(5, 2), which
                // drops the two farthest.
                if (found.Count > cap) found.RemoveRange(cap, found.Count - cap);
                if (found.Count == 0) { ToshiroKit.Refund(this, "Perish Song", "no monster within earshot"); return; }
                // The runner is started before any effect plays. Begin keeps its own copy of the
                // list.
                AbsolPerishRunner.Begin(NetworkcasterIdentity, found, seconds);
                RpcPlayEffect(FxPerish, center,
                              new Quaternion(radius, seconds, 0f, 0f));
                // One small sign of fright over each doomed monster.
                foreach (NpcBehaviour n in found)
                    RpcPlayEffect(FxPerishMark, n.CenterPosition,
                                  new Quaternion(n.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo("Perish Song: " + found.Count + " monster(s) will collapse in "
                                   + seconds.ToString("0") + "s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Perish Song failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch (effectType)
            {
                case FxPerish: // Perish Song
                    Fx.AbsolPerish(position, rotation.x, rotation.y);
                    Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference), position);
                    break;
                case FxPerishMark: // Perish Song mark
                    // The netId is rounded back from its float form.
                    Fx.AbsolPerishMark((uint)Mathf.RoundToInt(rotation.x), rotation.y);
                    break;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }
    /// <summary>
    /// Server-side countdown for Perish Song: every doomed monster still alive at
    /// the end of the countdown collapses in one hit. Non-static, so Stop() can be
    /// handed to the round hooks.
    /// </summary>
    internal class AbsolPerishRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        /// <summary>
        /// doomed is a private copy, so later changes to the spell's list do not affect it.
        /// </summary>
        private List<NpcBehaviour> doomed;
        /// <summary>
        /// at is the Time.time at which the countdown ends.
        /// </summary>
        private float at;

        public static void Begin(NetworkIdentity caster, List<NpcBehaviour> doomed, float seconds)
        {
            AbsolPerishRunner r = new GameObject("MOD_AbsolPerish").AddComponent<AbsolPerishRunner>();
            r.caster = caster;
            r.doomed = new List<NpcBehaviour>(doomed);
            r.at = Time.time + seconds;
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        private void Stop() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

        private void Update()
        {
            // If the server stops before the end, nobody collapses.
            if (!NetworkServer.active) { UnityEngine.Object.Destroy(gameObject); return; }
            // After the countdown every monster is handled in one Update, and then the runner
            // destroys itself.
            if (Time.time < at) return;

            int felled = 0;
            foreach (NpcBehaviour npc in doomed)
            {
                // Protection is checked again here, along with death, so monsters that died or
                // became protected during the countdown are left alone.
                if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc)) continue;
                try
                {
                    // 100000 damage pointing downward with zero push, credited to the caster.
                    ToshiroKit.Hit(npc, 100000, Vector3.down, 0f, caster, true);
                    felled++;
                }
                catch (Exception e)
                {
                    // A failure on one monster is logged and the loop moves on to the rest.
                    Plugin.Log.LogWarning("Perish Song couldn't fell a monster: " + e.Message);
                }
            }
            Plugin.Log.LogInfo("Perish Song: " + felled + " monster(s) collapsed.");
            UnityEngine.Object.Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Unhooks Stop whichever way the runner ended: after the countdown, on a round event
            // or on server loss.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
