/*
 * Keeps a frontal ice shield on one pawn, on the server, for a limited time and number of blocks.
 * Begin creates at most one runner per pawn in Active, or refreshes the existing one. The runner
 * registers a PlayerHits filter that marks frontal hits as blocked and reports each block through
 * the spell's effect RPC. The runner destroys itself when its blocks run out, its time ends, the
 * pawn dies or a round starts or ends. OnDestroy then unregisters everything and announces the end
 * if blocks remain.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Exists only as a component on its own GameObject; destroying that object ends the shield.
    /// </summary>
    internal class GrayShieldRunner : MonoBehaviour
    {
        private static readonly Dictionary<Pawn, GrayShieldRunner> Active = new Dictionary<Pawn, GrayShieldRunner>();

        private Spell spell;
        private Pawn pawn;
        private uint pawnId;
        private int hits;
        private float until;
        private string key;

        public static void Begin(Spell spell, Pawn pawn, float seconds, int hits)
        {
            GrayShieldRunner old;
            // A recast refreshes the existing runner without shortening it: it keeps the larger
            // hit count and the later end time.
            if (Active.TryGetValue(pawn, out old) && old != null)
            {
                old.spell = spell;
                old.hits = Mathf.Max(old.hits, hits);
                old.until = Mathf.Max(old.until, Time.time + seconds);
                return;
            }
            var go = new GameObject("MOD_GrayShield");
            var r = go.AddComponent<GrayShieldRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.pawnId = pawn.netId;
            r.hits = hits;
            r.until = Time.time + seconds;
            // The key is unique per pawn, so the filter can be removed by name in OnDestroy.
            r.key = "GrayShield" + pawn.netId;
            Active[pawn] = r;
            PlayerHits.AddFilter(r.key, 0, r.Filter);
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        private void Filter(PlayerHits.Hit hit)
        {
            if (hit == null || hit.Pawn != pawn || hits <= 0) return;
            // Hits with no attacker and no direction are ignored and pass through unblocked.
            if (hit.AttackerId == 0 && hit.Direction.sqrMagnitude < 0.0001f) return;

            Vector3 from = JinwooKit.Flat(hit.SourcePosition - pawn.transform.position);
            Vector3 face = JinwooKit.Flat(pawn.transform.forward);
            // Both vectors are flattened, so only the horizontal angle counts; a source directly
            // above or below leaves the hit alone.
            if (from.sqrMagnitude < 0.0001f || face.sqrMagnitude < 0.0001f) return;
            // The block cone is measured from the facing. With a 90° setting, a hit from exactly
            // the side is blocked, while one 100° off is not.
            if (Vector3.Angle(face, from) > Mathf.Clamp(Cfg.GrayShieldAngle.Value, 10f, 180f)) return;

            hit.Blocked = true;
            hits--;
            // Extra is 1 only on the block that uses the last hit, so clients can show the shield
            // breaking.
            Send(GrayShieldSpell.HitCode, pawn.transform.position + face.normalized * 0.9f + Vector3.up * 1.1f,
                hits <= 0 ? 1f : 0f);
            if (hits <= 0) Destroy(gameObject);
        }

        private void Send(int code, Vector3 at, float extra)
        {
            try
            {
                // Any exception clears spell, so later sends for this runner are skipped.
                if (spell != null) spell.RpcPlayEffect((SpellEffectType)code, at, new Quaternion(pawnId, extra, 0f, 0f));
            }
            catch (System.Exception) { spell = null; }
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            PlayerHits.RemoveFilter(key);
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            GrayShieldRunner cur;
            if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this) Active.Remove(pawn);
            // A runner that spent all its hits already sent its breaking block, so only shields
            // ending by time, death or round change send EndCode.
            if (NetworkServer.active && hits > 0)
                Send(GrayShieldSpell.EndCode, pawn != null ? pawn.transform.position : Vector3.zero, 0f);
        }
    }
}
