/*
 * Places one or more volcanoes from an aimed cast. On the server, OnSpellActivate traces the
 * caster's aim and collects floor spots under the hit enemy and under nearby enemies that no wall
 * hides. For each spot it starts a JogoEruptionRunner and sends an eruption effect to clients,
 * with a staggered delay. Each runner waits out its delay, deals one blast, then burns a smaller
 * lava area every half second until its lava time ends.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class JogoVolcanoSpell : Spell
    {
        // Own effect id, beyond the game's SpellEffectType members.
        private const int EruptEffect = Fx.JogoVolcanoCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server chooses spots and deals damage.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 eye, aim;
                PokeAim.Get(casterPawn, out eye, out aim);
                // Aim range is clamped to 3–80 m.
                float range = Mathf.Clamp(Cfg.JogoVolcanoRange.Value, 3f, 80f);
                Combat.TargetHit target = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, eye, aim, range, 1f);
                Transform ignore = casterPawn.transform;

                List<Vector3> spots = new List<Vector3>();
                // aimedAt is the hit enemy's position, or the point the cast reached when no enemy
                // was hit; nearby enemies are ranked by distance from it.
                Vector3 aimedAt = target.Npc != null ? target.Npc.transform.position : target.Point;
                // Always one under the target itself
                if (target.Npc != null) spots.Add(JogoHelpers.FloorUnder(target.Npc.transform.position, ignore));

                // Between 1 and 8 volcanoes in total, counting the one under the target.
                int maxCount = Mathf.Clamp(Cfg.JogoVolcanoMaxVolcanoes.Value, 1, 8);
                float spread = Mathf.Clamp(Cfg.JogoVolcanoSpread.Value, 0f, 30f);
                if (spread > 0f)
                {
                    // Wall checks start 0.3 m above the target's center, or 0.4 m back along the
                    // aim from the hit point when no enemy was hit.
                    Vector3 muzzle = (target.Npc != null ? target.Npc.CenterPosition : target.Point - aim * 0.4f) + Vector3.up * 0.3f;
                    List<NpcBehaviour> candidates = Combat.FindEnemies(aimedAt, spread);
                    candidates.Sort((a, b) => (a.transform.position - aimedAt).sqrMagnitude.CompareTo(
                        (b.transform.position - aimedAt).sqrMagnitude));
                    foreach (NpcBehaviour candidate in candidates)
                    {
                        if (spots.Count >= maxCount) break;
                        if (candidate == target.Npc) continue;
                        if (Combat.BlockedByWall(muzzle, candidate.CenterPosition, ignore, candidate.transform)) continue;
                        Vector3 floor = JogoHelpers.FloorUnder(candidate.transform.position, ignore);
                        // A spot closer than 2 m (squared distance under 4) to one already chosen
                        // is not added again.
                        if (!spots.Exists(s => (s - floor).sqrMagnitude < 4f)) spots.Add(floor);
                    }
                }

                // Reached when no enemy was hit and none was chosen nearby, which covers every
                // cast with spread 0 that hits no enemy.
                if (spots.Count == 0)
                {
                    // No enemy found: a volcano where the shot landed.
                    Vector3 where = target.Obstacle != null ? target.Point - aim * 0.6f : target.Point;
                    // The landing point was pulled 0.6 m back along the aim when the cast stopped
                    // on an obstacle, and then dropped to the floor.
                    spots.Add(JogoHelpers.FloorUnder(where, ignore));
                }

                float radius = Mathf.Clamp(Cfg.JogoVolcanoBlastRadius.Value, 0.5f, 12f);
                // With 0 lava seconds, the blast still happens and the runner ends on its next
                // update.
                float lavaSeconds = Mathf.Clamp(Cfg.JogoVolcanoLavaSeconds.Value, 0f, 30f);
                for (int i = 0; i < spots.Count; i++)
                {
                    // First eruption at 0.35 s, each next one 0.15 s later: three spots blast at
                    // 0.35, 0.5 and 0.65 s.
                    float delay = 0.35f + i * 0.15f; // staggered eruptions
                    JogoEruptionRunner.Begin(NetworkcasterIdentity, spots[i], delay, radius, lavaSeconds);
                    // Clients get radius, lava seconds and delay in x, y and z, the same values
                    // the runner uses.
                    RpcPlayEffect((SpellEffectType)EruptEffect, spots[i], new Quaternion(radius, lavaSeconds, delay, 0f));
                }
                Plugin.Log.LogInfo("Volcano Eruption: " + spots.Count + " volcano(es).");
            }
            catch (Exception ex) { Plugin.Log.LogError("Volcano Eruption failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Runs on each client; any other id goes to the base spell.
            if ((int)effectType == EruptEffect)
            {
                Fx.JogoVolcano(position, rotation.x, rotation.y, rotation.z,
                               spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // After the eruption delay: the blast, then a lava pool that burns.
    internal class JogoEruptionRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 spot;
        private float blastAt;
        private float radius;
        private float lavaSeconds;
        /// <summary>
        /// Splits the runner's life into two phases: waiting for the blast, then the lava ticks.
        /// </summary>
        private bool blasted;
        private float lavaUntil;
        private float nextBurn;

        public static void Begin(NetworkIdentity caster, Vector3 spot, float delay,
                                 float radius, float lavaSeconds)
        {
            JogoEruptionRunner runner = new GameObject("MOD_JogoEruption").AddComponent<JogoEruptionRunner>();
            runner.caster = caster;
            runner.spot = spot;
            runner.blastAt = Time.time + delay;
            runner.radius = radius;
            runner.lavaSeconds = lavaSeconds;
        }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            try
            {
                if (!blasted)
                {
                    if (Time.time < blastAt) return;
                    blasted = true;
                    // The blast center is 0.6 m above the floor spot.
                    int hits = Combat.BlastArea(caster, spot + Vector3.up * 0.6f, radius,
                        Cfg.JogoVolcanoEnemyDamage.Value, Cfg.JogoVolcanoPlayerDamage.Value,
                        Cfg.JogoVolcanoPropDamage.Value, 14f, 1.4f);
                    Plugin.Log.LogInfo("Volcano Eruption hit " + hits + " thing(s).");
                    lavaUntil = Time.time + lavaSeconds;
                    nextBurn = Time.time + 0.5f;
                    return;
                }

                // Lava ends lavaSeconds after the blast; ticks step 0.5 s from the previous tick.
                if (Time.time >= lavaUntil) { Destroy(gameObject); return; }
                if (Time.time < nextBurn) return;
                nextBurn += 0.5f;
                // Lava burns players for a fifth of the blast damage, at least 1
                int playerTick = Cfg.JogoVolcanoPlayerDamage.Value > 0
                    ? Mathf.Max(1, Cfg.JogoVolcanoPlayerDamage.Value / 5) : 0;
                // Lava covers 65% of the blast radius, so a 6 m blast leaves a 3.9 m pool.
                JogoHelpers.BurnColumn(caster, spot, radius * 0.65f, 1.2f,
                    Cfg.JogoVolcanoLavaDamage.Value, playerTick, Cfg.JogoVolcanoLavaPropDamage.Value);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Volcano Eruption failed: " + ex);
                // Any exception ends this eruption by destroying its object.
                Destroy(gameObject);
            }
        }
    }
}
