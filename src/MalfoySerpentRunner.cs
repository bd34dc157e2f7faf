/*
 * Drives one snake, only on the server, for a limited time. Each frame it picks the nearest enemy
 * NPC if it has none, walks toward it along a path replanned every 0.4 s, bites at an interval
 * once close, and reports its position to the spell, throttled. It is destroyed on timeout, when
 * the server stops, when spell is unset, at round start or end, or on an error. OnDestroy unhooks
 * the round events and sends the gone effect.
 */
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Serpensortia as one single snake. Runs on the server only: it paths
    /// towards the nearest enemy, bites on contact and sends its position to
    /// the clients. It goes away when its time is up or the round changes.
    /// </summary>
    internal class MalfoySerpentRunner : MonoBehaviour
    {
        private MalfoySerpentSpell spell;
        private Mirror.NetworkIdentity caster;
        private Vector3 pos;
        private float radius;
        /// <summary>
        /// Time.time at which the snake expires.
        /// </summary>
        private float until;
        private int id, bites;
        private NpcBehaviour target;
        private Vector3[] path;
        private int corner;
        private float nextPath, nextSend, nextBite;
        /// <summary>
        /// Starts far away so the first position send is never skipped by the distance test.
        /// </summary>
        private Vector3 lastSent = new Vector3(float.MaxValue, 0f, 0f);

        /// <summary>
        /// A living prefer inside the radius (measured to its CenterPosition) is kept; otherwise
        /// the closest enemy by transform position wins, skipping player-controlled ones and those
        /// without a netIdentity. Null when none qualify.
        /// </summary>
        public static NpcBehaviour Nearest(
            Vector3 from, float radius, NpcBehaviour prefer)
        {
            if (prefer != null && !prefer.IsKilled
                && (prefer.CenterPosition - from).sqrMagnitude
                    < radius * radius)
                return prefer;
            NpcBehaviour best = null;
            var bestD = float.MaxValue;
            foreach (var npc in Combat.FindEnemies(from, radius))
            {
                if (npc == null || npc.netIdentity == null
                    || Combat.IsPlayerControlled(npc)) continue;
                var d = (npc.transform.position - from).sqrMagnitude;
                if (d < bestD) { bestD = d; best = npc; }
            }
            return best;
        }

        /// <summary>
        /// Must follow AddComponent at once: until spell is set, Update destroys the object. The
        /// first bite waits at least 0.4 s.
        /// </summary>
        public void Init(
            MalfoySerpentSpell spell, Mirror.NetworkIdentity caster,
            Vector3 start, float radius, float seconds, int id)
        {
            this.spell = spell;
            this.caster = caster;
            pos = start;
            this.radius = radius;
            this.id = id;
            until = Time.time + seconds;
            nextBite = Time.time + 0.4f;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // Guards against a handler firing on an object Unity has already destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!Mirror.NetworkServer.active || spell == null
                || Time.time > until)
            {
                Destroy(gameObject);
                return;
            }
            try
            {
                // A target is kept even after leaving the radius; it is replaced only when null or
                // killed.
                if (target == null || target.IsKilled)
                    target = Nearest(pos, radius, null);
                if (target != null)
                {
                    var want = target.transform.position;
                    // Contact is under 1.3 m on the flat and under 2.2 m vertically.
                    var close = want - pos; close.y = 0f;
                    // It bites on contact and otherwise only walks up, never
                    // through the target.
                    if (!(close.magnitude < 1.3f
                        && Mathf.Abs(want.y - pos.y) < 2.2f))
                    {
                        if (path == null || Time.time >= nextPath)
                        {
                            // The path is replanned every 0.4 s and walking restarts at corner 1.
                            nextPath = Time.time + 0.4f;
                            path = MalfoyShared.Path(pos, want);
                            corner = 1;
                        }
                        if (path != null)
                        {
                            var speed = Mathf.Clamp(
                                Cfg.MalfoySerpentSpeed.Value, 1f, 20f);
                            pos = MalfoyShared.StepAlong(
                                path, ref corner, pos,
                                speed * Time.deltaTime);
                        }
                    }
                    else if (Time.time >= nextBite)
                    {
                        // Bites come at most every 0.2 s, whatever the setting.
                        nextBite = Time.time + Mathf.Max(
                            0.2f, Cfg.MalfoySerpentBiteEvery.Value);
                        target.CollisionHitThisFrame = false;
                        // Negative damage settings become 0.
                        Combat.HitNpc(target, Mathf.Max(
                            0, Cfg.MalfoySerpentBiteDamage.Value),
                            (want - pos).normalized, 2f, caster);
                        spell.SvBite(id, target.CenterPosition);
                        bites++;
                    }
                }
                // At most eight sends a second, and only after moving 0.25 m (0.0625 is 0.25
                // squared).
                if (Time.time >= nextSend
                    && (pos - lastSent).sqrMagnitude >= 0.0625f)
                {
                    nextSend = Time.time + 0.125f;
                    lastSent = pos;
                    spell.SvMove(id, pos);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Serpensortia failed: " + ex);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Unhooking keeps round events from reaching a destroyed runner; the gone effect is sent
        /// only on the server.
        /// </summary>
        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            try
            {
                if (Mirror.NetworkServer.active && spell != null)
                    spell.SvGone(id, pos);
            }
            catch (Exception) { }
            Plugin.Log.LogInfo("Serpensortia: the snake bit "
                + bites + " time(s).");
        }
    }
}
