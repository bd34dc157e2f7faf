/*
 * Runs a summoned fighter on the server. Begin creates a runner object that waits, spawns a decoy
 * body with raised health, and then, once formed, picks a target every 0.4s and strikes whatever
 * comes into reach, until its time runs out, its body dies or a kill on it is intercepted. Two
 * Harmony prefixes on PawnHurtbox look the struck hurtbox up in ByHurtbox and hand kills and hits
 * on that body to its runner. Incoming counts hits per attacker key and refuses hits from a key
 * once that key reaches the configured count. OnDestroy takes the runner out of both static
 * collections and removes the decoy. Minato spell classes reuse the Naruto spells, and the
 * Rasengan one swaps in its own effect handling.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMOD.Studio;
using FMODUnity;
using Mirror;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using YAPYAP;
using Unity.Cinemachine;
using UnityEngine.AI;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace JujutsuWand
{
    /// <summary>The Divine General acts on its own for a while: about once every 0.4s it picks the
    /// nearest enemy in range (or player, when that's switched on), walks over and strikes it once
    /// it's close.
    ///
    /// Hits on it are counted per attacker. After enough hits from one attacker it adapts to that
    /// attacker and refuses any further hit from it.
    /// This whole class is server-side.</summary>
    internal class MegumiGeneralRunner : MonoBehaviour
    {
        /// <summary>
        /// Static, so the round-event handlers are added only once for all runners, however many
        /// times Begin is called.
        /// </summary>
        private static bool hooked;
        /// <summary>
        /// Used three ways: the body scale passed to Decoys.Spawn, the spawn delay in seconds, and
        /// a multiplier on the strike's starting height.
        /// </summary>
        private const float Scale = 1.5f;

        private MegumiDivineGeneralSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private Vector3 spot;
        private float yaw;

        /// <summary>
        /// Timeline example: Begin at t=10 with a duration of 20 gives spawnAt 11.5, readyAt 12.8
        /// and until 32.8.
        /// </summary>
        private float spawnAt;
        private float readyAt;
        private float until;
        private bool spawned;

        private Pawn general;
        private PawnHurtbox hurtbox;
        private NetworkIdentity generalId;
        /// <summary>
        /// Cached at spawn so effect and cleanup calls can send it without going through the body
        /// again.
        /// </summary>
        private uint generalNetId;

        // What it's working on right now.
        private NpcBehaviour targetNpc;
        private Pawn targetPawn;
        private float nextThink;
        private float nextStrike;

        // Which attacker has hit it how many times.
        private readonly Dictionary<string, int> hits = new Dictionary<string, int>();
        /// <summary>
        /// Keys in here are refused outright, and a key is taken out of hits when it moves here.
        /// </summary>
        private readonly HashSet<string> adapted = new HashSet<string>();
        private float lastDeflectFx;

        // Runners by the hurtbox of their body, so that hits and kills on it come here first.
        public static readonly Dictionary<PawnHurtbox, MegumiGeneralRunner> ByHurtbox =
            new Dictionary<PawnHurtbox, MegumiGeneralRunner>();
        /// <summary>
        /// Every live runner, so EndAll can tear them all down when a round starts or ends.
        /// </summary>
        private static readonly List<MegumiGeneralRunner> Running = new List<MegumiGeneralRunner>();

        /// <summary>
        /// Set by the kill patch; Update ends the runner on its next frame.
        /// </summary>
        private bool beaten;
        private int blows;

        private static void EndAll()
        {
            // Works on a snapshot, since each runner's OnDestroy takes itself out of Running.
            foreach (MegumiGeneralRunner runner in Running.ToArray())
                if (runner != null) UnityEngine.Object.Destroy(runner.gameObject);
        }

        public void Beaten() { beaten = true; }

        public static void Begin(MegumiDivineGeneralSpell spell, Pawn caster, NetworkIdentity casterId,
                                 Vector3 spot, float yaw)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            // Each runner has its own GameObject, and destroying that object is how a General
            // ends.
            MegumiGeneralRunner runner = new GameObject("MOD_MegumiGeneralRunner")
                .AddComponent<MegumiGeneralRunner>();
            Running.Add(runner);
            runner.spell = spell;
            runner.caster = caster;
            runner.casterId = casterId;
            runner.spot = spot;
            runner.yaw = yaw;
            runner.spawnAt = Time.time + Scale;
            runner.readyAt = runner.spawnAt + 1.3f;
            // The duration is clamped to 5–300s and counted from readyAt, so the forming time
            // doesn't shorten it.
            runner.until = runner.readyAt + Mathf.Clamp(Cfg.MegumiGeneralDuration.Value, 5f, 300f);
        }

        private void Update()
        {
            // Only the server drives the General. A runner without an active server or a spell
            // destroys itself.
            if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }

            try
            {
                if (!spawned)
                {
                    if (Time.time >= spawnAt) Spawn();
                    return;
                }

                // Health of 1 or less also ends it, not only IsDead.
                if (general == null || general.IsDead || beaten || (hurtbox != null && hurtbox.Health <= 1) || Time.time >= until)
                {
                    Destroy(gameObject);
                    return;
                }

                // Nothing moves or swings until it has formed.
                if (Time.time < readyAt) return;

                if (Time.time >= nextThink)
                {
                    // Retargeting is throttled to every 0.4s, while TryStrike is checked every
                    // frame.
                    nextThink = Time.time + 0.4f;
                    Think();
                }
                TryStrike();
            }
            catch (Exception ex)
            {
                // Any exception ends this General rather than failing again every frame.
                Plugin.Log.LogError("Divine General failed: " + ex);
                Destroy(gameObject);
            }
        }

        private void Spawn()
        {
            // Set before the attempt, so a failed spawn is never retried; the runner destroys
            // itself instead.
            spawned = true;
            general = Decoys.Spawn(spot, Quaternion.Euler(0f, yaw, 0f), casterId, spell, Scale);
            if (general == null)
            {
                Plugin.Log.LogWarning("Divine General: the decoy couldn't be made.");
                Destroy(gameObject);
                return;
            }
            generalId = general.netIdentity;
            generalNetId = general.netId;
            hurtbox = general.Hurtbox;

            try
            {
                if (general.PawnMaterial != null) general.PawnMaterial.SetVisibility(false);

                // Health is clamped to 10–100000, and max health is only ever raised. For example,
                // max 100 and configured 500 gives SvModifyMaxHp(400) and then health 500, while
                // configured 50 leaves max at 100 and health at 50.
                int health = Mathf.Clamp(Cfg.MegumiGeneralHealth.Value, 10, 100000);
                if (hurtbox != null)
                {
                    // This entry is what lets the hit and kill patches find this runner.
                    ByHurtbox[hurtbox] = this;
                    // The lock count is raised by one, but never past 250.
                    if (hurtbox.DeathInvulnerableLocks < 250) hurtbox.DeathInvulnerableLocks++;
                    if (health > hurtbox.MaxHealth) hurtbox.SvModifyMaxHp(health - hurtbox.MaxHealth);
                    hurtbox.SvSetHealth(health);
                }
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Divine General setup: " + ex.Message); }

            // Gets the remaining lifetime, so at spawn that is 1.3s plus the configured duration.
            spell.SvDress(general, until - Time.time);
            Plugin.Log.LogInfo("Divine General rises (" + (hurtbox != null ? hurtbox.MaxHealth : 0) + " health).");
        }

        /// <summary>Decide what to do: head for whatever is closest within range, or go back to the
        /// caster when there's nothing to hit.</summary>
        private void Think()
        {
            Vector3 origin = general.transform.position;
            float range = Mathf.Clamp(Cfg.MegumiGeneralRange.Value, 3f, 60f);
            // Squared distances avoid square roots. Starting at range² means only things strictly
            // inside the range can be picked.
            float best = range * range;

            targetNpc = null;
            targetPawn = null;

            foreach (NpcBehaviour npc in Combat.FindEnemies(origin, range))
            {
                float d = (npc.transform.position - origin).sqrMagnitude;
                if (d >= best) continue;
                best = d;
                targetNpc = npc;
            }

            // Players only when that's switched on.
            if (Cfg.MegumiGeneralAttacksPlayers.Value)
                foreach (Pawn pawn in ShadowHelpers.Players())
                {
                    if (pawn == null || pawn.IsDead || pawn.Hurtbox == null || pawn == general) continue;
                    float d = (pawn.transform.position - origin).sqrMagnitude;
                    if (d >= best) continue;
                    best = d;
                    targetPawn = pawn;
                    targetNpc = null;
                }

            if (targetNpc != null)
            {
                Decoys.Send(general, targetNpc.transform, true);
                // Only an enemy target is told it is being attacked, with the General's identity;
                // players are not.
                targetNpc.OnAggro(generalId);
            }
            else if (targetPawn != null)
            {
                Decoys.Send(general, targetPawn.transform, true);
            }
            else if (caster != null && !caster.IsDead)
            {
                // Nothing around to hit, so it goes back to the caster.
                Decoys.Send(general, caster.transform, false);
            }
        }

        /// <summary>Swing at the target when it's in reach and the cooldown allows it.</summary>
        private void TryStrike()
        {
            // The cooldown is set only when a strike actually happens.
            if (Time.time < nextStrike) return;

            Vector3 from = general.transform.position + Vector3.up * 1.2f * Scale;
            Vector3 aim;
            if (targetNpc != null && !targetNpc.IsKilled) aim = targetNpc.CenterPosition;
            else if (targetPawn != null && !targetPawn.IsDead) aim = targetPawn.transform.position + Vector3.up;
            else return;

            // Horizontal and vertical distance are checked separately: the horizontal gap must be
            // within reach, and the vertical gap within 3. For enemies, reach grows with their
            // scale, so an enemy of x-scale 2 gives 3 + 0.6 = 3.6; for players it stays 3.
            Vector3 offset = aim - from;
            float height = offset.y;
            offset.y = 0f;
            float reach = 3f + (targetNpc != null ? 0.3f * targetNpc.transform.lossyScale.x : 0f);
            if (offset.sqrMagnitude > reach * reach || Mathf.Abs(height) > 3f) return;

            // Each strike waits a random 1.3–1.7s before the next.
            nextStrike = Time.time + UnityEngine.Random.Range(1.3f, 1.7f);
            // The direction is flattened to the ground with a slight upward tilt, then normalized.
            Vector3 direction = (DomainHelpers.Flat(offset) + Vector3.up * 0.25f).normalized;
            // The blow lands 80% of the way from the General's shoulder height to the aim point.
            Vector3 blow = Vector3.Lerp(from, aim, 0.8f);

            if (targetNpc != null)
                Combat.HitNpc(targetNpc, Mathf.Max(0, Cfg.MegumiGeneralDamage.Value), direction, 9f, generalId);
            else if (targetPawn != null && targetPawn.Hurtbox != null)
                Combat.HitPlayer(targetPawn.Hurtbox, Mathf.Max(0, Cfg.MegumiGeneralPlayerDamage.Value),
                                 10f, direction, generalId, true);

            // Props around the blow point are damaged whatever the target was, and the damage is
            // attributed to the caster.
            int props = Mathf.Max(0, Cfg.MegumiGeneralPropDamage.Value);
            if (props > 0) Combat.SmashObjects(casterId, blow, 2f, props, 8f);

            blows++;
            spell.SvStrike(generalNetId, blow, direction);
        }

        /// <summary>Called with every hit that reaches the body. Returns whether it counts. Only ever
        /// refuses hits from an attacker it has adapted to.</summary>
        public bool Incoming(PawnHurtbox hb, int damage, uint ownerNetId)
        {
            // These cases let the hit through untouched and count nothing.
            if (damage <= 0 || hb == null || hb.IsInvulnerable || general == null || general.IsDead ||
                spell == null) return true;

            string key = AttackKey(ownerNetId);
            if (adapted.Contains(key))
            {
                // The deflect effect is sent at most once every 0.3s, however many hits are
                // refused.
                if (Time.time - lastDeflectFx > 0.3f)
                {
                    lastDeflectFx = Time.time;
                    // State code 2 is sent on a refused hit, 1 on adapting with the number of
                    // adapted keys, and 0 with the progress fraction.
                    spell.SvState(generalNetId, general.transform.position, 2, 0f);
                }
                return false;
            }

            // At least 1. With 3 needed, the first two hits pass and report 1/3 and 2/3, the third
            // passes and adapts, and the fourth is refused.
            int needed = Mathf.Max(1, Cfg.MegumiGeneralHitsToAdapt.Value);
            hits.TryGetValue(key, out int count);
            count++;

            if (count >= needed)
            {
                hits.Remove(key);
                adapted.Add(key);
                spell.SvState(generalNetId, general.transform.position, 1, adapted.Count);
                Plugin.Log.LogInfo("Divine General adapted to " + key + ".");
            }
            else
            {
                hits[key] = count;
                // The progress reported is the highest count among all attackers, not this
                // attacker's own count.
                int most = 0;
                foreach (int has in hits.Values) most = Mathf.Max(most, has);
                spell.SvState(generalNetId, general.transform.position, 0, (float)most / needed);
            }
            return true;
        }

        /// <summary>Who a hit is attributed to: a monster by its kind, so every monster of one kind
        /// counts as one attacker; players and other things by their own id.</summary>
        private string AttackKey(uint ownerNetId)
        {
            // An owner id of 0, or one not among the spawned identities, falls through to the
            // nearest-monster guess.
            if (ownerNetId != 0 && NetworkServer.spawned.TryGetValue(ownerNetId, out NetworkIdentity owner) && owner != null)
            {
                NpcBehaviour npc = owner.GetComponent<NpcBehaviour>();
                if (npc != null) return "monster:" + Kind(npc);
                if (owner.GetComponent<Pawn>() != null) return "player:" + ownerNetId;
                return "thing:" + ownerNetId;
            }

            // A hit can come with no owner at all. The nearest monster is as good an attribution as
            // there is for it.
            NpcBehaviour nearest = null;
            // 36 is 6², matching the search radius below, so only enemies strictly within 6 count.
            float best = 36f;
            Vector3 origin = general.transform.position;
            foreach (NpcBehaviour npc in Combat.FindEnemies(origin, 6f))
            {
                float d = (npc.transform.position - origin).sqrMagnitude;
                if (d >= best) continue;
                best = d;
                nearest = npc;
            }
            // Every hit with no owner and no monster nearby shares the single key "other".
            return nearest != null ? "monster:" + Kind(nearest) : "other";
        }

        private static string Kind(NpcBehaviour npc)
        {
            string name = npc.gameObject.name;
            // Cuts at "(Clone)" and trims, so every instance of one object shares a key; for
            // example, "Spider(Clone)" becomes "Spider".
            int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
            return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
        }

        private void OnDestroy()
        {
            // Done before the server check, so the static collections never keep a stale entry.
            Running.Remove(this);
            if (hurtbox != null) ByHurtbox.Remove(hurtbox);
            if (!NetworkServer.active) return;

            try
            {
                if (general != null)
                {
                    if (spell != null) spell.SvGone(generalNetId, general.transform.position);
                    Decoys.Remove(general);
                }
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Divine General cleanup: " + ex.Message); }

            // Only a General that actually spawned logs its summary.
            if (spawned)
                Plugin.Log.LogInfo("Divine General gone (" + blows + " blow(s), adapted to " + adapted.Count + ").");
        }
    }

    // A kill on the General's body ends the General instead of going through.
    [HarmonyPatch(typeof(PawnHurtbox), nameof(PawnHurtbox.SvDoKill))]
    internal static class MegumiGeneralKillPatch
    {
        /// <summary>
        /// Returning false skips SvDoKill entirely. Instead the runner is marked beaten, and its
        /// Update then destroys it, which removes the body.
        /// </summary>
        private static bool Prefix(PawnHurtbox __instance)
        {
            // Quick exit when no General exists or this isn't the server.
            if (MegumiGeneralRunner.ByHurtbox.Count == 0 || !NetworkServer.active) return true;
            if (!MegumiGeneralRunner.ByHurtbox.TryGetValue(__instance, out MegumiGeneralRunner runner) || runner == null)
                return true;
            runner.Beaten();
            return false;
        }
    }

    // Hits on the body go past the General first. Anything that isn't refused carries on exactly as
    // it would have done.
    [HarmonyPatch(typeof(PawnHurtbox), nameof(PawnHurtbox.OnHit))]
    internal static class MegumiGeneralHitPatch
    {
        private static bool Prefix(PawnHurtbox __instance, int damage, uint ownerNetId, ref bool __result, bool __runOriginal)
        {
            // When an earlier prefix has already cancelled the original, that choice is left
            // alone.
            if (!__runOriginal || MegumiGeneralRunner.ByHurtbox.Count == 0 || !NetworkServer.active) return true;
            if (!MegumiGeneralRunner.ByHurtbox.TryGetValue(__instance, out MegumiGeneralRunner runner) || runner == null)
                return true;

            try
            {
                if (runner.Incoming(__instance, damage, ownerNetId)) return true;
                // A refused hit makes OnHit report false to its caller.
                __result = false;
                return false;
            }
            catch (Exception) { return true; }
        }
    }

    /// <summary>The same as Naruto's Raijin.</summary>
    public class MinatoRaijinSpell : NarutoRaijinSpell
    {
    }

    /// <summary>Naruto's Rasengan with its own effect code, so that the two can look different.</summary>
    public class MinatoRasenganSpell : NarutoRasenganSpell
    {
        private const int RasenganEffect = 7701;

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == RasenganEffect)
            {
                // The rotation carries packed data: its x, y and z go to PokeAim.StartPoint, and w
                // is used as the bend.
                Vector3 aim = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Vector3 centre = position;
                float bend = rotation.w;
                float radius = Cfg.RasenganRadius.Value;
                // Uses the spell data's impact event when there is spell data; otherwise it uses a
                // default EventReference.
                Fx.Rasengan(aim, centre, bend, radius,
                            spellData != null ? spellData.impactEvent : default(EventReference),
                            Fx.MinatoLightness);
                return;
            }
            // Any other effect type is handled exactly as the Naruto Rasengan handles it.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    public class MinatoReaperSpell : NarutoReaperSpell
    {
    }
}
