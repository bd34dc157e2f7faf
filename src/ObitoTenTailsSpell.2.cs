/*
 * Runs Obito's Ten-Tails effect on the server: each fire sends a delayed orb blast to the point
 * under his crosshair, and hits from his rear arc are blocked. ObitoTenTailsRunner keeps at most
 * one live runner per pawn in a static table, and Begin swaps out any earlier one. Its hit filter
 * is registered under a per-runner key and removed again in End and OnDestroy. Fire spawns one
 * ObitoOrbBlast per orb, which waits out its flight time and then deals area damage once. Update
 * ends the runner when he dies, after the last orb lands, on timeout, or when the round starts or
 * ends.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Obito's Ten-Tails Jinchuriki.
    ///
    /// While it lasts, each fire sends a dark orb at his crosshair, and a hit that comes from behind him
    /// is blocked. The effect ends when every orb has been fired and landed, when time runs out, when he
    /// falls or when the round changes.
    /// </summary>
    internal class ObitoTenTailsRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per pawn; a new Begin overwrites the entry, and OnDestroy removes it only
        /// while it still points at that runner.
        /// </summary>
        private static readonly Dictionary<Pawn, ObitoTenTailsRunner> Active
            = new Dictionary<Pawn, ObitoTenTailsRunner>();
        /// <summary>
        /// Round events are subscribed once for the whole process, not once per cast.
        /// </summary>
        private static bool hooked;
        /// <summary>
        /// Makes every filter key unique, so removing an old runner's filter never removes the
        /// filter of the runner that replaced it.
        /// </summary>
        private static int serial;

        private ObitoTenTailsSpell spell;
        private Pawn pawn;
        private uint pawnId;
        private NetworkIdentity casterId;
        private string key;
        private float until;
        /// <summary>
        /// Stays negative until the last orb is fired; Update then ends the runner once the clock
        /// passes it.
        /// </summary>
        private float endAt = -1f;
        private int orbs;
        private int blocked;
        private int fired;
        /// <summary>
        /// Starts far in the past so the first block always shows its effect.
        /// </summary>
        private float lastBlockFx = -10f;
        private bool ended;

        public static ObitoTenTailsRunner For(Pawn pawn)
        {
            ObitoTenTailsRunner runner;
            // Returns null for a missing, ended or empty runner, so callers only get one that can
            // still fire.
            return pawn != null && Active.TryGetValue(pawn, out runner) && runner != null
                && !runner.ended && runner.orbs > 0 ? runner : null;
        }

        public static void Begin(ObitoTenTailsSpell spell, Pawn pawn, float seconds, int orbs)
        {
            Hook();
            ObitoTenTailsRunner previous;
            // The previous runner is ended before the table entry is overwritten; its deferred
            // OnDestroy then finds the new runner in the table and leaves it there.
            if (Active.TryGetValue(pawn, out previous) && previous != null) previous.End("replaced", false);

            var runner = new GameObject("MOD_ObitoTenTailsRunner").AddComponent<ObitoTenTailsRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.pawnId = pawn.netId;
            runner.casterId = pawn.netIdentity;
            // Example: pawn id 7 on the third cast gives "ObitoTenTails#7#3".
            runner.key = "ObitoTenTails#" + pawn.netId + "#" + (++serial);
            runner.until = Time.time + seconds;
            runner.orbs = orbs;
            Active[pawn] = runner;
            if (Cfg.ObitoTenTailsBlockBehind.Value)
                PlayerHits.AddFilter(runner.key, 0, runner.Filter);
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        private static void EndAll()
        {
            // Iterates a copy, because each End leads to OnDestroy removing entries from Active.
            foreach (var runner in new List<ObitoTenTailsRunner>(Active.Values))
                if (runner != null) runner.End("the round changed", true);
        }

        /// <summary>Block a hit that did not come from the direction he is facing.</summary>
        private void Filter(PlayerHits.Hit hit)
        {
            if (ended || orbs <= 0 || hit == null || pawn == null || hit.Pawn != pawn) return;
            Vector3 facing = DomainHelpers.Flat(Bones.Facing(pawn));
            Vector3 from = DomainHelpers.Flat(hit.SourcePosition - pawn.transform.position);
            // A source less than 0.1 units away horizontally gives no usable direction, so that
            // hit is let through.
            if (facing.sqrMagnitude < 0.0001f || from.sqrMagnitude < 0.01f) return;

            // Anything inside 80 degrees of his rear counts: he is blind there.
            if (Vector3.Angle(facing, from) < 100f) return;

            // The block and the counter happen on every rear hit; only the visual below is
            // throttled.
            hit.Blocked = true;
            blocked++;

            // At most one block effect every 0.25 seconds, however many hits arrive.
            if (spell == null || Time.time - lastBlockFx < 0.25f) return;
            lastBlockFx = Time.time;
            float size = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            // The effect sits at chest height (1.2 times his scale) and 0.7 times his scale out
            // toward where the hit came from.
            spell.SvBlock(pawnId, pawn.transform.position + Vector3.up * 1.2f * size + from.normalized * 0.7f * size);
        }

        /// <summary>Aim and fire the next orb.</summary>
        public void Fire()
        {
            if (ended || orbs <= 0 || pawn == null) return;

            Vector3 origin, aim;
            PokeAim.Get(pawn, out origin, out aim);
            float range = Mathf.Clamp(Cfg.ObitoTenTailsRange.Value, 3f, 300f);
            var hit = Combat.CastForTarget(casterId, spell != null ? spell.netIdentity : null,
                origin, aim, range, 0.5f);
            // On a miss the point is pulled back 0.3 units along the aim, so the blast does not
            // sit inside whatever ended the cast.
            Vector3 target = hit.Found ? hit.Point : hit.Point - aim * 0.3f;

            float size = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            Vector3 facing = DomainHelpers.Flat(Bones.Facing(pawn));
            // Orbs launch from above and slightly behind him.
            Vector3 launch = pawn.transform.position + Vector3.up * 1.4f * size - facing * 0.45f * size;
            // Flight time is distance over speed, at least 0.08 s. Example: 20 units at speed 40
            // gives 0.5 s.
            float delay = Mathf.Max(0.08f, Vector3.Distance(launch, target)
                                           / Mathf.Clamp(Cfg.ObitoTenTailsOrbSpeed.Value, 2f, 200f));

            var blast = new GameObject("MOD_ObitoOrbBlast").AddComponent<ObitoOrbBlast>();
            blast.Init(casterId, target, delay,
                Mathf.Clamp(Cfg.ObitoTenTailsOrbRadius.Value, 0.3f, 15f),
                Mathf.Max(0, Cfg.ObitoTenTailsEnemyDamage.Value),
                Mathf.Max(0, Cfg.ObitoTenTailsPlayerDamage.Value),
                Mathf.Max(0, Cfg.ObitoTenTailsPropDamage.Value));
            orbs--;
            fired++;

            if (spell != null) spell.SvFire(pawnId, target, delay, orbs);
            // The last orb ends the effect once it has landed.
            if (orbs <= 0) endAt = Time.time + delay + 0.25f;
        }

        private void Update()
        {
            if (ended) return;

            // Off the server the runner is removed without End, so no end message or log;
            // OnDestroy still removes the filter.
            if (!NetworkServer.active)
            {
                ended = true;
                Destroy(gameObject);
                return;
            }

            // Death is checked first, so a fallen caster gets that reason even if the orbs or the
            // time are also done.
            if (pawn == null || pawn.IsDead)
            {
                End("you fell", true);
                return;
            }
            if (endAt > 0f && Time.time >= endAt)
            {
                End("every orb fired", true);
                return;
            }
            if (Time.time >= until)
                End("time's up", true);
        }

        /// <param name="tellEveryone">false when the spell itself ends this, so its next cast is allowed.</param>
        public void End(string why, bool tellEveryone)
        {
            // Guards against a second End, e.g. a round event arriving after the timeout.
            if (ended) return;
            ended = true;
            PlayerHits.RemoveFilter(key);
            // A failing end message is swallowed so the filter removal, log and Destroy still
            // happen.
            try { if (tellEveryone && spell != null) spell.SvEnd(pawnId); }
            catch (Exception) { }
            Plugin.Log.LogInfo("Ten-Tails Jinchuriki over (" + why + "): " + fired + " orb(s) fired, "
                + blocked + " hit(s) from behind blocked.");
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Runs for every destruction path, including the non-server one that skips End.
            PlayerHits.RemoveFilter(key);
            ObitoTenTailsRunner current;
            if (pawn != null && Active.TryGetValue(pawn, out current) && current == this)
                Active.Remove(pawn);
        }
    }

    /// <summary>One dark orb: it waits out its flight time and then goes off where it landed.</summary>
    internal class ObitoOrbBlast : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 point;
        private float at;
        private float radius;
        private int npcDamage;
        private int playerDamage;
        private int propDamage;

        public void Init(NetworkIdentity caster, Vector3 point, float delay, float radius,
                         int npcDamage, int playerDamage, int propDamage)
        {
            this.caster = caster;
            this.point = point;
            this.radius = radius;
            this.npcDamage = npcDamage;
            this.playerDamage = playerDamage;
            this.propDamage = propDamage;
            at = Time.time + delay;
        }

        private void Update()
        {
            // The blast only resolves on the server; anywhere else the object is simply removed.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            try
            {
                // Damage is dealt once, when the flight time has passed.
                int hits = Combat.BlastArea(caster, point, radius, npcDamage, playerDamage,
                    propDamage, 14f, 0.35f);
                Plugin.Log.LogInfo("Ten-Tails orb hit " + hits + " thing(s).");
            }
            catch (Exception ex) { Plugin.Log.LogError("Ten-Tails orb failed: " + ex); }
            // Reached after success or a caught error, so an orb never fires twice.
            Destroy(gameObject);
        }
    }
}
