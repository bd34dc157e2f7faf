/*
 * Adds fire to the game's tornado spell. On the server, JogoFireTornadoSpell.OnSpellActivate lets
 * the base spell run and then starts a JogoTornadoBurnRunner. For a few seconds the runner watches
 * the spell's spawned projectiles, asks the spell to show flames on each new one, and burns around
 * the floor under each one every half second while it lives. If no projectile turns up early in
 * the watch, the runner burns a fixed column at the caster's aim point for a set time instead.
 * Flame effects reach clients through the RPC override, with their numbers packed into a
 * Quaternion.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Overrides the base tornado spell's RPC effect dispatch to add our own
    // effect ids. The OVERRIDE CALLS THE BASE FOR EVERY ID IT DOES NOT OWN.
    public class JogoFireTornadoSpell : TornadoSpell
    {
        private const int TornadoBurnEffect = Fx.JogoTornadoFireCode;
        private const int TornadoColumnEffect = Fx.JogoTornadoColumnCode;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            // The base activation runs first; the runner then looks for its projectiles during the
            // next few seconds.
            try { JogoTornadoBurnRunner.Watch(this, casterPawn, NetworkcasterIdentity); }
            catch (Exception ex) { Plugin.Log.LogError("Fire Tornado failed: " + ex); }
        }

        // The tornado projectiles the base spell has spawned
        public List<ProjectileTornado> Spawned { get { return activeSpawnedObjects; } }

        // The tornado itself catches fire until its life ends.
        public void SvSetAlight(ProjectileTornado tornado)
        {
            if (tornado == null) return;
            // Flame time is the projectile's ttl clamped to 1–120 s, plus one second; a ttl of 8
            // gives 9 s.
            float seconds = Mathf.Clamp(tornado.ttl, 1f, 120f) + 1f;
            RpcPlayEffect((SpellEffectType)TornadoBurnEffect, tornado.transform.position,
                new Quaternion(tornado.netId, seconds, 0f, 0f));
        }

        // Fallback when the base spawned no projectile (then we burn it down)
        public void SvColumn(Vector3 at, float seconds)
        {
            // Only the seconds are sent in x; the position is the column's floor point.
            RpcPlayEffect((SpellEffectType)TornadoColumnEffect, at, new Quaternion(seconds, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int id = (int)effectType;
            // Runs on each client; the column case passes 0 where a tornado's netId would go.
            if (id == TornadoBurnEffect)
            {
                Fx.JogoTornadoFire((uint)Mathf.RoundToInt(rotation.x),
                                   position, rotation.y);
                return;
            }
            if (id == TornadoColumnEffect)
            {
                Fx.JogoTornadoFire(0u, position, rotation.x);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Server side of the fire tornado: light the tornado the base spawned
    // and burn whatever is in its column, until it is gone.
    internal class JogoTornadoBurnRunner : MonoBehaviour
    {
        /// <summary>
        /// The watch lasts 3 s; the column fallback starts 1.5 s before it ends.
        /// </summary>
        private const float WatchSeconds = 3f;  // look for the projectile...
        private const float ColumnSeconds = 7f; // ...then if there is none:

        private JogoFireTornadoSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private float watchUntil;
        private float nextBurn;
        private bool column;
        private Vector3 columnAt;
        private float columnUntil;
        /// <summary>
        /// seen keeps every projectile ever taken, so each one is lit once; burning holds those
        /// still alive for damage.
        /// </summary>
        private readonly HashSet<ProjectileTornado> seen = new HashSet<ProjectileTornado>();
        private readonly List<ProjectileTornado> burning = new List<ProjectileTornado>();
        private int ticks;

        public static void Watch(JogoFireTornadoSpell spell, Pawn caster, NetworkIdentity casterId)
        {
            JogoTornadoBurnRunner runner = new GameObject("MOD_JogoTornadoBurn").AddComponent<JogoTornadoBurnRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.casterId = casterId;
            runner.watchUntil = Time.time + WatchSeconds;
            // First burn tick half a second after the cast.
            runner.nextBurn = Time.time + 0.5f;
        }

        private void Update()
        {
            if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }
            try
            {
                // 1) Take hold of the tornado as soon as the base one spawns
                if (Time.time < watchUntil && spell.Spawned != null)
                {
                    // Walks a copy of the list; seen.Add returns false for projectiles already
                    // taken, and they are skipped.
                    foreach (ProjectileTornado t in spell.Spawned.ToArray())
                    {
                        if (t == null || !seen.Add(t)) continue;
                        burning.Add(t);
                        spell.SvSetAlight(t);
                    }
                }

                // 2) Still nothing near the end of the watch: burn a column
                if (!column && seen.Count == 0 && Time.time >= watchUntil - 1.5f)
                {
                    // At 1.5 s after the cast, with no projectile seen, one column starts; the
                    // flag keeps it from starting again.
                    column = true;
                    columnAt = AimPoint();
                    columnUntil = Time.time + ColumnSeconds;
                    spell.SvColumn(columnAt, ColumnSeconds);
                    Plugin.Log.LogWarning("Fire Tornado: the game's tornado didn't appear; burning a column of fire instead.");
                }

                // Destroyed projectiles compare equal to null in Unity and are dropped here.
                burning.RemoveAll(t => t == null);
                bool needsWork = column && Time.time < columnUntil;
                // The runner lives through the whole watch, then until both the tornadoes and any
                // column are done.
                if (burning.Count == 0 && !needsWork && Time.time >= watchUntil) { Destroy(gameObject); return; }

                if (Time.time < nextBurn) return;
                // Advances from the previous tick, so the half-second rhythm holds even when
                // frames arrive late.
                nextBurn += 0.5f;
                float radius = Mathf.Clamp(Cfg.JogoTornadoBurnRadius.Value, 0.5f, 10f);
                foreach (ProjectileTornado t in burning)
                {
                    // Each tornado burns around the floor point under it; BurnColumn's returned
                    // count is summed into ticks for the log in OnDestroy.
                    Vector3 at = JogoHelpers.FloorUnder(t.transform.position, null);
                    ticks += JogoHelpers.BurnColumn(casterId, at, radius, 4.5f,
                        Cfg.JogoTornadoEnemyDamage.Value, Cfg.JogoTornadoPlayerDamage.Value,
                        Cfg.JogoTornadoPropDamage.Value);
                }
                if (needsWork)
                {
                    ticks += JogoHelpers.BurnColumn(casterId, columnAt, radius, 4.5f,
                        Cfg.JogoTornadoEnemyDamage.Value, Cfg.JogoTornadoPlayerDamage.Value,
                        Cfg.JogoTornadoPropDamage.Value);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Fire Tornado burn failed: " + ex);
                Destroy(gameObject);
            }
        }

        private Vector3 AimPoint()
        {
            if (caster == null) return transform.position;
            Vector3 eye, aim;
            PokeAim.Get(caster, out eye, out aim);
            // The free distance along the aim is capped at 12 m; the point is pulled 0.6 m back
            // from it but kept at least 1 m out, so a free 5 m puts the column 4.4 m ahead before
            // dropping to the floor.
            float dist = Combat.FreeDistance(eye, aim, 12f, 0.3f, caster.transform);
            return JogoHelpers.FloorUnder(eye + aim * Mathf.Max(1f, dist - 0.6f), caster.transform);
        }

        private void OnDestroy()
        {
            if (ticks > 0)
                Plugin.Log.LogInfo("Fire Tornado burned things " + ticks + " time(s).");
        }
    }
}
