/*
 * Runs one shadow zone on the server until its end time. Begin creates a runner object and records
 * it in a static list. Once per process, it also subscribes to round start and end so that every
 * live zone is torn down. Each Update first syncs the caster's sunk state: while the caster
 * crouches inside, it adds a shield, hiding and hiding locks, and it removes exactly what it added
 * when they stand, leave or die. Then, every 0.25 s, shadow beasts strike enemies inside.
 * OnDestroy unregisters the runner and surfaces a still-sunk caster.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;
using YAPYAP.Multiplayer;

namespace JujutsuWand {
    // ---------------------------------------------------------------- THE SHADOW CHIMERA GARDEN: THE RUNNER
    internal class MegumiGardenRunner : MonoBehaviour {
        static readonly List<MegumiGardenRunner> Running = new List<MegumiGardenRunner>();
        /// <summary>
        /// Static, so the round-event handlers are attached only once however many zones start.
        /// </summary>
        static bool hooked;
        const string ShieldKey = "MegumiSink";

        MegumiShadowGardenSpell spell;
        Pawn caster;
        NetworkIdentity casterId;
        Vector3 center;
        float radius, until;
        bool sunk, madeInvisible;
        int hidingAdded, strikes;
        float nextHideCheck, nextStrikeTick;
        readonly Dictionary<NpcBehaviour, float> nextAttack = new Dictionary<NpcBehaviour, float>();

        static void EndAll() {
            // Loops over a copy and skips entries that Unity already reports as destroyed.
            foreach (var r in Running.ToArray()) if (r != null) Destroy(r.gameObject);
        }

        public static void Begin(MegumiShadowGardenSpell spell, Pawn caster, NetworkIdentity casterId,
                                 Vector3 center, float radius, float duration) {
            if (!hooked) { hooked = true; RoundEvents.Started += EndAll; RoundEvents.Ended += EndAll; }
            var r = new GameObject("MOD_MegumiGardenRunner").AddComponent<MegumiGardenRunner>();
            Running.Add(r);
            r.spell = spell; r.caster = caster; r.casterId = casterId;
            r.center = center; r.radius = radius; r.until = Time.time + duration;
            r.nextStrikeTick = Time.time + 0.8f;
        }

        bool Inside(Vector3 p, float margin) {
            Vector3 d = p - center;
            float dy = d.y; d.y = 0f;
            // The area is a horizontal circle shrunk by margin plus a vertical band from 3 m below
            // to 6 m above the centre: radius 10 and margin 0.3 accept points within 9.7 m.
            return d.sqrMagnitude <= (radius - margin) * (radius - margin) && dy > -3f && dy < 6f;
        }

        void Update() {
            if (!NetworkServer.active || spell == null || Time.time >= until) { Destroy(gameObject); return; }
            try {
                UpdateSinking();
                if (Time.time >= nextStrikeTick) { nextStrikeTick = Time.time + 0.25f; Strikes(); }
            } catch (Exception e) {
                Plugin.Log.LogError("Chimera Shadow Garden failed: " + e);
                Destroy(gameObject);
            }
        }

        void UpdateSinking() {
            bool wantSink = caster != null && !caster.IsDead && caster.Blackboard != null
                            && caster.Blackboard.IsCrouching && Inside(caster.transform.position, 0.3f);
            if (wantSink && !sunk) Sink();
            else if (!wantSink && sunk) Surface();

            // While sunk, every 0.5 s a hiding lock is put back if the count fell to zero, and it
            // is counted so Surface can remove it.
            if (sunk && Time.time >= nextHideCheck) {
                nextHideCheck = Time.time + 0.5f;
                if (caster.Blackboard.IsHidingLocks <= 0) { caster.Blackboard.IsHidingLocks++; hidingAdded++; }
            }
        }

        // Like crouching: vanish entirely, unhittable, for as long as you stay crouched inside the garden.
        void Sink() {
            sunk = true;
            // The shield goes on outside the try, so it holds even if hiding throws.
            PlayerShield.Add(caster, ShieldKey, 0f);
            try {
                PlayerHide.Hide(caster, "MegumiShadow"); madeInvisible = true;
                caster.Blackboard.IsHidingLocks++; hidingAdded++;
            }
            catch (Exception e) { Plugin.Log.LogWarning("Chimera Shadow Garden: couldn't hide the caster: " + e.Message); }
            spell.SvSink(caster, true, until - Time.time + 0.5f);
        }

        void Surface() {
            sunk = false;
            if (caster == null) return;
            PlayerShield.Remove(caster, ShieldKey);
            try {
                if (madeInvisible) PlayerHide.Show(caster, "MegumiShadow");
                madeInvisible = false;
                // Removes only the locks this runner added, never taking the count below zero.
                if (hidingAdded > 0 && caster.Blackboard != null)
                    caster.Blackboard.IsHidingLocks = Mathf.Max(0, caster.Blackboard.IsHidingLocks - hidingAdded);
                hidingAdded = 0;
            } catch (Exception) { }
            if (spell != null) spell.SvSink(caster, false, 0f);
        }

        // The beasts: each thing in the garden gets its own randomised cadence (desync), so they don't move as one.
        void Strikes() {
            float interval = Mathf.Clamp(Cfg.MegumiGardenAttackInterval.Value, 0.3f, 10f);
            int dmg = Mathf.Max(0, Cfg.MegumiGardenDamage.Value);
            int prop = Mathf.Max(0, Cfg.MegumiGardenPropDamage.Value);
            // At most four strikes per 0.25 s tick, so at most 16 a second however many enemies
            // are inside.
            int budget = 4;
            var seen = new HashSet<NpcBehaviour>();
            foreach (var npc in Combat.FindEnemies(center, radius + 1f)) {
                if (!Inside(npc.transform.position, 0f)) continue;
                seen.Add(npc);
                float due;
                // A newly seen enemy is only scheduled, with a first attack 0.1 s to one interval
                // away; it is not hit this tick.
                if (!nextAttack.TryGetValue(npc, out due)) { nextAttack[npc] = Time.time + UnityEngine.Random.Range(0.1f, interval); continue; }
                // Enemies left over once the budget is spent keep their due time and strike on a
                // later tick.
                if (Time.time < due || budget <= 0) continue;
                budget--;
                // The next attack comes after 85–115% of the interval: interval 2 gives 1.7 to 2.3
                // s.
                nextAttack[npc] = Time.time + interval * UnityEngine.Random.Range(0.85f, 1.15f);

                float ang = UnityEngine.Random.Range(0f, 360f);
                Vector3 dir = Quaternion.Euler(0f, ang, 0f) * Vector3.forward;
                // Kind 0 has a 50% chance, kind 1 has 30% (0.5 × 0.6) and kind 2 has the remaining
                // 20%.
                int kind = UnityEngine.Random.value < 0.5f ? 0 : (UnityEngine.Random.value < 0.6f ? 1 : 2);
                // Knockback points opposite the random direction, tilted down for kind 2 and
                // slightly up otherwise.
                Vector3 away = (-dir + Vector3.up * (kind == 2 ? -0.4f : 0.15f)).normalized;

                Combat.HitNpc(npc, dmg, away, 3f, casterId);
                if (prop > 0) Combat.SmashObjects(casterId, npc.CenterPosition, 1.6f, prop, 4f);
                spell.SvStrike(npc, kind, ang);
                strikes++;
            }
            // Every enemy seen this tick has an entry, so a larger dictionary means stale keys for
            // enemies that left or were destroyed; those keys are dropped.
            if (nextAttack.Count > seen.Count) {
                var gone = new List<NpcBehaviour>();
                foreach (var k in nextAttack.Keys) if (k == null || !seen.Contains(k)) gone.Add(k);
                foreach (var k in gone) nextAttack.Remove(k);
            }
        }

        void OnDestroy() {
            Running.Remove(this);
            if (sunk) Surface();
            Plugin.Log.LogInfo("Chimera Shadow Garden over (" + strikes + " shadow beast attack(s)).");
        }
    }
}
