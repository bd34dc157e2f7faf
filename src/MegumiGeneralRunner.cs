/*
 * Runs a server-side summoned ally on a decoy pawn. Begin schedules it, Update spawns it after a
 * delay, and once it is ready Think picks the nearest target every 0.4 seconds while TryStrike
 * hits that target when it is in reach. Two Harmony prefixes on PawnHurtbox look up the decoy's
 * hurtbox in ByHurtbox and pass hits and kills through the runner. Repeated damage from one source
 * is counted and, after enough hits, blocked, while a killing blow only ends the summon. All
 * runners are destroyed when a round starts or ends, and OnDestroy unregisters the hurtbox and
 * removes the decoy.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ==================================================================
    //  The Divine General: a decoy that learns and hits back
    // ==================================================================
    internal class MegumiGeneralRunner : MonoBehaviour
    {
        /// <summary>
        /// Maps each live decoy hurtbox to its runner so the prefixes can tell a General's hurtbox
        /// from any other; Spawn adds entries and OnDestroy removes them.
        /// </summary>
        public static readonly Dictionary<PawnHurtbox, MegumiGeneralRunner> ByHurtbox =
            new Dictionary<PawnHurtbox, MegumiGeneralRunner>();

        private static readonly List<MegumiGeneralRunner> Running = new List<MegumiGeneralRunner>();
        /// <summary>
        /// Guards the round-event subscription so EndAll is attached only once, however many
        /// Generals are summoned.
        /// </summary>
        private static bool hooked;

        /// <summary>
        /// Used three ways: as the decoy's size, as the delay in seconds before it spawns, and as a
        /// multiplier on the strike origin height (1.2 × 1.5 = 1.8 units above the feet).
        /// </summary>
        private const float Scale = 1.5f;

        private MegumiDivineGeneralSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private Vector3 spot;
        private float yaw;
        private float spawnAt, readyAt, until;
        private bool spawned;

        private Pawn general;
        private PawnHurtbox hurtbox;
        private NetworkIdentity generalId;
        private uint generalNetId;

        private NpcBehaviour targetNpc;
        private Pawn targetPawn;
        private float nextThink, nextStrike, lastDeflectFx;
        private bool beaten;
        private int blows;

        /// <summary>
        /// Hits counted so far for each attack key not yet adapted to.
        /// </summary>
        private readonly Dictionary<string, int> hits = new Dictionary<string, int>();
        /// <summary>
        /// Attack keys whose hits the General now blocks completely.
        /// </summary>
        private readonly HashSet<string> adapted = new HashSet<string>();

        private static void EndAll()
        {
            // Loops over a copy so removals from Running during destruction can't disturb the
            // loop.
            foreach (MegumiGeneralRunner runner in Running.ToArray())
            {
                if (runner != null) Destroy(runner.gameObject);
            }
        }

        /// <summary>
        /// Called by the kill prefix; Update sees the flag and destroys the runner on its next
        /// frame.
        /// </summary>
        public void Beaten() => beaten = true;

        /// <summary>
        /// Only the runner object is made here; the decoy appears later in Spawn. With a configured
        /// duration of 20: spawnAt = now + 1.5, readyAt = now + 2.8, until = now + 22.8. Durations
        /// outside 5 to 300 are clamped.
        /// </summary>
        public static void Begin(MegumiDivineGeneralSpell spell, Pawn caster, NetworkIdentity casterId, Vector3 spot, float yaw)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }

            MegumiGeneralRunner runner = new GameObject("MOD_MegumiGeneralRunner").AddComponent<MegumiGeneralRunner>();
            Running.Add(runner);
            runner.spell = spell;
            runner.caster = caster;
            runner.casterId = casterId;
            runner.spot = spot;
            runner.yaw = yaw;
            runner.spawnAt = Time.time + Scale;
            runner.readyAt = runner.spawnAt + 1.3f;
            runner.until = runner.readyAt + Mathf.Clamp(Cfg.MegumiGeneralDuration.Value, 5f, 300f);
        }

        private void Update()
        {
            if (!NetworkServer.active || spell == null)
            {
                Destroy(gameObject);
                return;
            }

            try
            {
                if (!spawned)
                {
                    if (Time.time >= spawnAt) Spawn();
                    return;
                }

                // Health at or below 1 counts as defeat, because the death-invulnerable lock added
                // in Spawn keeps the hurtbox from dying normally.
                if (general == null || general.IsDead || beaten ||
                    (hurtbox != null && hurtbox.Health <= 1) || Time.time >= until)
                {
                    Destroy(gameObject);
                    return;
                }

                // Between spawn and readyAt the General exists but neither moves toward targets
                // nor attacks.
                if (Time.time < readyAt) return;

                if (Time.time >= nextThink)
                {
                    nextThink = Time.time + 0.4f;
                    Think();
                }

                TryStrike();
            }
            catch (Exception error)
            {
                Plugin.Log.LogError("Divine General failed: " + error);
                Destroy(gameObject);
            }
        }

        private void Spawn()
        {
            // Set before the attempt so a failed spawn isn't retried every frame.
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

                int health = Mathf.Clamp(Cfg.MegumiGeneralHealth.Value, 10, 100000);
                if (hurtbox != null)
                {
                    ByHurtbox[hurtbox] = this;
                    // One extra death-invulnerable lock, capped at 250, stops ordinary death;
                    // defeat is detected instead through health or the kill prefix.
                    if (hurtbox.DeathInvulnerableLocks < 250) hurtbox.DeathInvulnerableLocks++;
                    // Max health is only raised, never lowered, before the current health is set
                    // to the clamped value (10 to 100000).
                    if (health > hurtbox.MaxHealth) hurtbox.SvModifyMaxHp(health - hurtbox.MaxHealth);
                    hurtbox.SvSetHealth(health);
                }
            }
            catch (Exception error)
            {
                Plugin.Log.LogWarning("Divine General setup: " + error.Message);
            }

            spell.SvDress(general, until - Time.time);
            Plugin.Log.LogInfo($"Divine General rises ({(hurtbox != null ? hurtbox.MaxHealth : 0)} health).");
        }

        /// <summary>
        /// Chooses the closest target within the configured range (3 to 60), comparing squared
        /// distances. Enemy NPCs are checked first. When players may be attacked, a player strictly
        /// closer than the best NPC replaces it, so at most one of targetNpc and targetPawn is set.
        /// With no target, the General is sent toward the living caster with the false flag.
        /// </summary>
        private void Think()
        {
            Vector3 from = general.transform.position;
            float range = Mathf.Clamp(Cfg.MegumiGeneralRange.Value, 3f, 60f);
            float best = range * range;
            targetNpc = null;
            targetPawn = null;

            foreach (NpcBehaviour npc in Combat.FindEnemies(from, range))
            {
                float distance = (npc.transform.position - from).sqrMagnitude;
                if (distance >= best) continue;
                best = distance;
                targetNpc = npc;
            }

            if (Cfg.MegumiGeneralAttacksPlayers.Value)
            {
                foreach (Pawn player in ShadowHelpers.Players())
                {
                    if (player == null || player.IsDead || player.Hurtbox == null || player == general) continue;
                    float distance = (player.transform.position - from).sqrMagnitude;
                    if (distance >= best) continue;
                    best = distance;
                    targetPawn = player;
                    targetNpc = null;
                }
            }

            if (targetNpc != null)
            {
                Decoys.Send(general, targetNpc.transform, true);
                targetNpc.OnAggro(generalId);
            }
            else if (targetPawn != null)
            {
                Decoys.Send(general, targetPawn.transform, true);
            }
            else if (caster != null && !caster.IsDead)
            {
                Decoys.Send(general, caster.transform, false);
            }
        }

        /// <summary>
        /// Strikes only when the target is within a flat reach of 3 units plus 0.3 times a
        /// monster's x scale, and within 3 units vertically; a monster scaled 2 gives a reach of
        /// 3.6. Out of reach the cooldown isn't started, so the blow fires on the first frame the
        /// target comes close.
        /// </summary>
        private void TryStrike()
        {
            if (Time.time < nextStrike) return;

            Vector3 from = general.transform.position + Vector3.up * 1.2f * Scale;
            Vector3 aim;
            if (targetNpc != null && !targetNpc.IsKilled) aim = targetNpc.CenterPosition;
            else if (targetPawn != null && !targetPawn.IsDead) aim = targetPawn.transform.position + Vector3.up;
            else return;

            Vector3 offset = aim - from;
            float height = offset.y;
            offset.y = 0f;
            float reach = 3f + (targetNpc != null ? 0.3f * targetNpc.transform.lossyScale.x : 0f);
            if (offset.sqrMagnitude > reach * reach || Mathf.Abs(height) > 3f) return;

            // The next blow comes 1.3 to 1.7 seconds later, randomised each time.
            nextStrike = Time.time + UnityEngine.Random.Range(1.3f, 1.7f);
            Vector3 direction = (DomainHelpers.Flat(offset) + Vector3.up * 0.25f).normalized;
            // Prop damage and effects are centred 80 percent of the way from the General's chest
            // to the aim point.
            Vector3 impact = Vector3.Lerp(from, aim, 0.8f);

            if (targetNpc != null)
            {
                Combat.HitNpc(targetNpc, Mathf.Max(0, Cfg.MegumiGeneralDamage.Value), direction, 9f, generalId);
            }
            else if (targetPawn != null && targetPawn.Hurtbox != null)
            {
                Combat.HitPlayer(targetPawn.Hurtbox, Mathf.Max(0, Cfg.MegumiGeneralPlayerDamage.Value), 10f, direction, generalId, true);
            }

            int prop = Mathf.Max(0, Cfg.MegumiGeneralPropDamage.Value);
            if (prop > 0) Combat.SmashObjects(casterId, impact, 2f, prop, 8f);

            blows++;
            spell.SvStrike(generalNetId, impact, direction);
        }

        /// <summary>
        /// Decides whether a hit on the General may land: true lets it through, false blocks it.
        /// Zero damage, an invulnerable hurtbox or a missing General pass straight through. With 3
        /// hits needed, the first two hits from one key report progress 1/3 and 2/3, the third
        /// still lands but adapts, and every later hit from that key is blocked.
        /// </summary>
        public bool Incoming(PawnHurtbox hb, int damage, uint ownerNetId)
        {
            if (damage <= 0 || hb == null || hb.IsInvulnerable || general == null || general.IsDead || spell == null) return true;

            string key = AttackKey(ownerNetId);

            if (adapted.Contains(key))
            {
                // Deflect effects are sent at most once every 0.3 seconds, but every adapted hit
                // is blocked regardless.
                if (Time.time - lastDeflectFx > 0.3f)
                {
                    lastDeflectFx = Time.time;
                    spell.SvState(generalNetId, general.transform.position, 2, 0f);
                }
                return false;
            }

            int need = Mathf.Max(1, Cfg.MegumiGeneralHitsToAdapt.Value);
            int count = (hits.TryGetValue(key, out int stored) ? stored : 0) + 1;

            if (count >= need)
            {
                hits.Remove(key);
                adapted.Add(key);
                spell.SvState(generalNetId, general.transform.position, 1, adapted.Count);
                Plugin.Log.LogInfo("Divine General adapted to " + key + ".");
            }
            else
            {
                hits[key] = count;
                // The progress sent is for the most-hit key, not necessarily the one that just
                // hit.
                int best = 0;
                foreach (int value in hits.Values) best = Mathf.Max(best, value);
                spell.SvState(generalNetId, general.transform.position, 0, (float)best / need);
            }
            return true;
        }

        /// <summary>
        /// Groups hits by source: all monsters of the same kind share one key, while players and
        /// other networked objects are keyed by their own net id. When the owner id is zero or
        /// unknown, the nearest enemy NPC within 6 units (36 is 6 squared) is blamed; otherwise the
        /// hit falls under "other".
        /// </summary>
        private string AttackKey(uint ownerNetId)
        {
            if (ownerNetId != 0 && NetworkServer.spawned.TryGetValue(ownerNetId, out NetworkIdentity source) && source != null)
            {
                NpcBehaviour npc = source.GetComponent<NpcBehaviour>();
                if (npc != null) return "monster:" + Kind(npc);
                if (source.GetComponent<Pawn>() != null) return "player:" + ownerNetId;
                return "thing:" + ownerNetId;
            }

            NpcBehaviour nearest = null;
            float best = 36f;
            Vector3 from = general.transform.position;
            foreach (NpcBehaviour npc in Combat.FindEnemies(from, 6f))
            {
                float distance = (npc.transform.position - from).sqrMagnitude;
                if (distance >= best) continue;
                best = distance;
                nearest = npc;
            }

            return nearest != null ? "monster:" + Kind(nearest) : "other";
        }

        /// <summary>
        /// Uses the object name up to any "(Clone)" suffix, trimmed, so "Wolf(Clone)" and "Wolf
        /// (Clone)" both give "Wolf".
        /// </summary>
        private static string Kind(NpcBehaviour npc)
        {
            string name = npc.gameObject.name;
            int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
            return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
        }

        /// <summary>
        /// Registry cleanup runs on every instance, but notifying clients and removing the decoy
        /// happen only on the server.
        /// </summary>
        private void OnDestroy()
        {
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
            catch (Exception error)
            {
                Plugin.Log.LogWarning("Divine General cleanup: " + error.Message);
            }

            if (spawned) Plugin.Log.LogInfo($"Divine General gone ({blows} blow(s), adapted to {adapted.Count}).");
        }
    }

    [HarmonyPatch(typeof(PawnHurtbox), "SvDoKill")]
    internal static class MegumiGeneralKillPatch
    {
        /// <summary>
        /// For a General's hurtbox on the server, this skips the game's kill routine and marks the
        /// runner beaten instead, so Update ends the summon and OnDestroy removes the decoy. Every
        /// other hurtbox runs the original.
        /// </summary>
        private static bool Prefix(PawnHurtbox __instance)
        {
            if (MegumiGeneralRunner.ByHurtbox.Count == 0 || !NetworkServer.active) return true;
            if (!MegumiGeneralRunner.ByHurtbox.TryGetValue(__instance, out MegumiGeneralRunner runner) || runner == null) return true;

            runner.Beaten();
            return false;
        }
    }

    [HarmonyPatch(typeof(PawnHurtbox), "OnHit")]
    internal static class MegumiGeneralHitPatch
    {
        /// <summary>
        /// Respects an earlier prefix that already cancelled OnHit. When Incoming blocks a hit, the
        /// original is skipped and the result is false. If Incoming throws, the error is ignored
        /// and the hit proceeds normally.
        /// </summary>
        private static bool Prefix(PawnHurtbox __instance, int damage, uint ownerNetId, ref bool __result, bool __runOriginal)
        {
            if (!__runOriginal || MegumiGeneralRunner.ByHurtbox.Count == 0 || !NetworkServer.active) return true;
            if (!MegumiGeneralRunner.ByHurtbox.TryGetValue(__instance, out MegumiGeneralRunner runner) || runner == null) return true;

            try
            {
                if (runner.Incoming(__instance, damage, ownerNetId)) return true;
                __result = false;
                return false;
            }
            catch (Exception)
            {
            }
            return true;
        }
    }
}
