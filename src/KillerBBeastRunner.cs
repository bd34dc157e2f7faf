using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Eight-Tails form: the caster's body is hidden, hits on it are softened, and the form
    /// keeps slamming the ground near enemies. Every slam winds up first, then lands.</summary>
    internal class KillerBBeastRunner : MonoBehaviour
    {
        const float SlamWindup = 0.45f; // the tails wind up this long before they land

        /// <summary>
        /// At most one entry per pawn. OnDestroy removes an entry only while it still points at the
        /// runner being destroyed.
        /// </summary>
        static readonly Dictionary<Pawn, KillerBBeastRunner> Active = new Dictionary<Pawn, KillerBBeastRunner>();

        struct PendingSlam { public Vector3 Point; public float At; }

        KillerBEightTailsSpell spell;
        Pawn pawn;
        NetworkIdentity casterId;
        float until;
        float size;
        float nextSlam;
        bool hidden;
        string filterKey;
        int slams, hits;
        string reason = "time's up";
        readonly List<PendingSlam> pending = new List<PendingSlam>();

        /// <summary>
        /// The r != null test also rejects a runner Unity has destroyed but that is still left in
        /// the map.
        /// </summary>
        public static bool IsActive(Pawn pawn) => pawn != null && Active.TryGetValue(pawn, out KillerBBeastRunner r) && r != null;

        public static void End(Pawn pawn, string why)
        {
            if (pawn == null || !Active.TryGetValue(pawn, out KillerBBeastRunner r) || r == null) { return; }
            r.reason = why;
            UnityEngine.Object.Destroy(r.gameObject);
        }

        /// <summary>Ends every active form when the round changes.</summary>
        public static void EndAll()
        {
            // Iterates a copy because each runner's OnDestroy removes itself from Active.
            foreach (KillerBBeastRunner r in new List<KillerBBeastRunner>(Active.Values))
            {
                if (r == null) { continue; }
                r.reason = "the round changed";
                UnityEngine.Object.Destroy(r.gameObject);
            }
        }

        public static void Begin(KillerBEightTailsSpell spell, Pawn pawn, NetworkIdentity casterId, float duration, float size)
        {
            KillerBRounds.Hook();
            var go = new GameObject("MOD_KillerBBeastRunner");
            var r = go.AddComponent<KillerBBeastRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.casterId = casterId;
            r.until = Time.time + duration;
            r.size = size;
            // The first slam comes 0.9 s after the form starts; later ones follow the configured
            // interval.
            r.nextSlam = Time.time + 0.9f;
            // Keyed by netId so OnDestroy can remove exactly this filter.
            r.filterKey = "KillerBEightTails#" + pawn.netId;
            Active[pawn] = r;

            // Hide the real body.
            try { PlayerHide.Hide(pawn, "KillerBEightTails"); r.hidden = true; }
            catch (Exception e) { Plugin.Log.LogWarning("Eight-Tails Transformation: couldn't hide the player's body: " + e.Message); }

            // Resilience while in the form.
            float taken = Mathf.Clamp01(Cfg.KillerBBeastDamageTaken.Value);
            // Taken is clamped to 0..1, so the form never adds damage. For example, a 30-damage
            // hit with taken 0.4 becomes 12, and knockback is quartered.
            PlayerHits.AddFilter(r.filterKey, 100, hit =>
            {
                if (hit.Pawn != pawn) { return; }
                hit.Damage = Mathf.RoundToInt(hit.Damage * taken);
                hit.ImpactForce *= 0.25f;
            });
        }

        void Update()
        {
            // Leaving here drops any pending slams without landing them.
            if (!NetworkServer.active || spell == null) { UnityEngine.Object.Destroy(gameObject); return; }
            if (pawn == null || pawn.IsDead) { reason = "you fell"; UnityEngine.Object.Destroy(gameObject); return; }

            try
            {
                // Detonate slams whose wind-up is over (even if the form just ended, so they never get lost).
                for (int i = pending.Count - 1; i >= 0; i--)
                {
                    if (Time.time < pending[i].At) { continue; }
                    Land(pending[i].Point);
                    pending.RemoveAt(i);
                }

                // After the form expires no new slams start, but the runner stays alive until
                // every wound-up slam has landed.
                if (Time.time >= until) { if (pending.Count == 0) { UnityEngine.Object.Destroy(gameObject); } return; }

                if (Time.time >= nextSlam)
                {
                    // The next slam is scheduled before Swing runs. The interval is held to
                    // 0.3..10 s.
                    nextSlam = Time.time + Mathf.Clamp(Cfg.KillerBBeastSlamInterval.Value, 0.3f, 10f);
                    Swing();
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Eight-Tails Transformation failed: " + e); UnityEngine.Object.Destroy(gameObject); }
        }

        void Swing()
        {
            Transform t = pawn.transform;
            Vector3 at = t.position;
            float scale = Mathf.Clamp(t.lossyScale.y, 0.5f, 3.5f);
            // Reach grows only for bodies scaled above 2.2. For example, reach 8 at scale 3.3
            // gives 8 × 1.5 = 12; at scale 2.2 or less it stays 8.
            float reach = Mathf.Clamp(Cfg.KillerBBeastSlamReach.Value, 2f, 20f) * Mathf.Max(1f, scale / 2.2f);
            // Walls are checked from this point, 1.2 × scale above the feet.
            Vector3 shoulder = at + Vector3.up * 1.2f * scale;

            // Target the nearest enemy in reach that no wall hides.
            Vector3 point = Vector3.zero; bool found = false;
            NpcBehaviour nearest = null; float nd = float.MaxValue;
            foreach (NpcBehaviour e in Combat.FindEnemies(at, reach))
            {
                if (Combat.IsPlayerControlled(e)) { continue; }
                Vector3 fd = DomainHelpers.Flat(e.transform.position - at);
                float sm = fd.sqrMagnitude;
                // Distance is measured flat, ignoring height. The cheap distance test runs first,
                // so the wall check only runs for closer candidates.
                if (sm >= nd || Combat.BlockedByWall(shoulder, e.CenterPosition, t, e.transform)) { continue; }
                nd = sm; nearest = e;
            }
            // The floor is searched from 0.5 above the enemy, up to 3 down.
            if (nearest != null) { point = Combat.FloorBelow(nearest.transform.position + Vector3.up * 0.5f, t, 3f); found = true; }

            // Otherwise stomp at a free spot in a random direction.
            for (int tries = 0; !found && tries < 6; tries++)
            {
                Vector3 dir = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
                // The slam lands 0.45..0.8 of reach away; the lower bound uses SlamWindup's value.
                // For example, reach 10 gives 4.5..8 m.
                float want = UnityEngine.Random.Range(SlamWindup, 0.8f) * reach;
                float free = Combat.FreeDistance(at + Vector3.up * 1f, dir, want, 0.3f, t);
                // Directions with under 2 m of room are skipped, for at most 6 tries.
                if (free < 2f) { continue; }
                // Stops 0.3 short of whatever blocked the probe.
                point = Combat.FloorBelow(at + dir * (free - 0.3f) + Vector3.up * 1f, t, 4f);
                found = true;
            }
            // When every try fails, the slam lands 2.5 m straight ahead on the caster's level,
            // with no floor search.
            if (!found) { point = at + DomainHelpers.Flat(t.forward).normalized * 2.5f; }

            float radius = Mathf.Clamp(Cfg.KillerBBeastSlamRadius.Value, 1f, 12f);
            // The server timer and the client effect get the same wind-up, so the visual lands
            // when the damage does.
            pending.Add(new PendingSlam { Point = point, At = Time.time + SlamWindup });
            if (spell != null) { spell.SvSlam(pawn, point, SlamWindup, radius); }
            slams++;
        }

        /// <summary>The tails land and hit everything in the radius.</summary>
        void Land(Vector3 point)
        {
            float radius = Mathf.Clamp(Cfg.KillerBBeastSlamRadius.Value, 1f, 12f);
            // Resets the per-frame hit flag on enemies out to 2 beyond the slam radius before the
            // smash.
            foreach (NpcBehaviour npc in Combat.FindEnemies(point, radius + 2f)) { npc.CollisionHitThisFrame = false; }
            hits += Combat.SmashArea(casterId, point, radius,
                Mathf.Max(0, Cfg.KillerBBeastEnemyDamage.Value),
                Mathf.Max(0, Cfg.KillerBBeastPlayerDamage.Value),
                Mathf.Max(0, Cfg.KillerBBeastPropDamage.Value),
                Mathf.Max(0f, Cfg.KillerBBeastForce.Value),
                SlamWindup);
        }

        void OnDestroy()
        {
            // If a newer runner has taken this pawn's slot, its entry is left alone.
            if (pawn != null && Active.TryGetValue(pawn, out KillerBBeastRunner cur) && cur == this) { Active.Remove(pawn); }
            PlayerHits.RemoveFilter(filterKey);

            if (NetworkServer.active && pawn != null)
            {
                // Errors are swallowed so SvEnd and the summary log still run.
                try { if (hidden) { PlayerHide.Show(pawn, "KillerBEightTails"); } } catch (Exception) { }
                // Give the body back and let the spell end the form.
                try { if (spell != null) { spell.SvEnd(pawn); } } catch (Exception) { }
            }
            Plugin.Log.LogInfo($"Eight-Tails Transformation over ({reason}): {slams} slam(s), {hits} hit(s).");
        }
    }
}
