/*
 * Defines spell behaviours. Each spell reads its config values, clamps them, applies damage, holds
 * or buffs, and then sends an effect code with numbers packed into a Vector3 and a Quaternion.
 * Show or the RPC handler unpacks those numbers on each client to play trails, sounds and
 * movement. The NoelleSpell subclasses work through Cast, Send and Show. The Mayfly and Spore
 * spells derive from Spell, act only when NetworkServer.active, and override OnSpellActivate and
 * the RPC user code. Two MonoBehaviour runners hold timed state: one marks nearby things once a
 * second, and the other tracks each pawn's active Mayfly in a static table until a timer, death,
 * round change or recast ends it.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand
{
    // ===========================================================
    // Zenitsu: the thunder breathing.
    // ===========================================================

    // ---------- Thunderclap and Flash --------------------------
    //
    // He dashes toward the aimed point; everything along the way is
    // hit in a column.
    //
    // Config: Zenitsu Thunderclap Distance/Width and the Enemy,
    // Player and Prop damage.
    public class ZenitsuThunderclapSpell : NoelleSpell
    {
        protected override string Label { get { return "Thunderclap and Flash"; } }
        /// <summary>
        /// Duration handed to TanjiroShared.Carry in Show for this dash.
        /// </summary>
        const float Seconds = 0.12f;

        protected override void Cast()
        {
            // The first out value of PokeAim.Get is discarded, and the dash direction is whatever
            // NoelleKit.Flat makes of the aimed vector.
            Vector3 shot, dir; PokeAim.Get(casterPawn, out _, out shot);
            dir = NoelleKit.Flat(shot);
            // Config is clamped, so a distance of 100 becomes 40 and a width of 0.1 becomes 0.3.
            float dist = Mathf.Clamp(Cfg.ZenitsuThunderclapDistance.Value, 1f, 40f);
            float width = Mathf.Clamp(Cfg.ZenitsuThunderclapWidth.Value, 0.3f, 5f);

            Vector3 from = casterPawn.transform.position;
            Vector3 end = TanjiroShared.DashEnd(casterPawn, dir, dist);
            // The column is raised one unit at both ends and runs 0.8 past the dash end, so
            // something standing just beyond the landing point is still inside it.
            var victims = TanjiroShared.Line(NetworkcasterIdentity, from + Vector3.up, end + dir * 0.8f + Vector3.up, width);

            // Negative damage settings are raised to 0. StrikeAll returns the number of things
            // struck, which only feeds the log line.
            int hits = TanjiroShared.StrikeAll(victims, NetworkcasterIdentity, dir,
                Mathf.Max(0, Cfg.ZenitsuThunderclapEnemyDamage.Value),
                Mathf.Max(0, Cfg.ZenitsuThunderclapPlayerDamage.Value),
                Mathf.Max(0, Cfg.ZenitsuThunderclapPropDamage.Value),
                10f);

            // The Quaternion only carries numbers: x, y and z hold the dash end, and w holds the
            // caster's netId as a float, which Show turns back into a pawn with CasterNamed.
            Send(Fx.ZenitsuThunderclapCode, from,
                new Quaternion(end.x, end.y, end.z, (float)casterPawn.netId));
            Plugin.Log.LogInfo(string.Format("Thunderclap and Flash hit {0} thing(s).", hits));
        }

        /// <summary>
        /// Returns false for any code that is not its own and true once it has played the effect.
        /// </summary>
        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.ZenitsuThunderclapCode) return false;
            var end = new Vector3(data.x, data.y, data.z);
            var who = CasterNamed(data.w);
            // Passes the caster, the end point and the 0.12 s Seconds duration to Carry.
            TanjiroShared.Carry(who, end, Seconds);
            var trail = new GameObject("MOD_ZenitsuFlash").AddComponent<ZenitsuBoltTrailFx>();
            // The trail runs from start to end, both one unit above ground, with size 0.6 for 1 s.
            trail.Init(position + Vector3.up, end + Vector3.up, size: 0.6f, seconds: 1f);
            Fx.PlaySound(Impact, end);
            return true;
        }
    }

    // ---------- Sixfold -----------------------------------------
    //
    // One hop from monster to monster, each dash hitting one
    // monster, each leaving a trail. Nothing to aim.
    //
    // Config: Zenitsu Sixfold Hops, Range, Hop Seconds and Enemy
    // Damage.
    public class ZenitsuSixfoldSpell : NoelleSpell
    {
        protected override string Label { get { return "Sixfold"; } }

        protected override void Cast()
        {
            // Clamped settings: 1 to 20 hops, range 2 to 40, interval 0.05 to 2 s, and damage no
            // lower than 0.
            int hops = Mathf.Clamp(Cfg.ZenitsuSixfoldHops.Value, 1, 20);
            float range = Mathf.Clamp(Cfg.ZenitsuSixfoldRange.Value, 2f, 40f);
            float every = Mathf.Clamp(Cfg.ZenitsuSixfoldHopSeconds.Value, 0.05f, 2f);
            int damage = Mathf.Max(0, Cfg.ZenitsuSixfoldEnemyDamage.Value);
            Pawn pawn = casterPawn; NetworkIdentity me = NetworkcasterIdentity;

            // The search starts one unit above the caster's feet, then moves to each chosen
            // monster's centre, so each hop's range is measured from the previous target.
            Vector3 at = pawn.transform.position + Vector3.up;
            List<NpcBehaviour> chosen = new List<NpcBehaviour>();
            HashSet<NpcBehaviour> used = new HashSet<NpcBehaviour>();
            // Greedy choice: each hop takes the lowest-scoring reachable monster. For example,
            // with A at 3 m and B at 5 m and four hops, the result is A (9), B (25, because A was
            // just hit), A (10009), B (10025).
            for (int i = 0; i < hops; i++)
            {
                NpcBehaviour best = null;
                float score = float.MaxValue;
                foreach (NpcBehaviour enemy in Combat.FindEnemies(at, range))
                {
                    // Player-controlled monsters and monsters behind a wall, as seen from the
                    // current hop point, are never picked.
                    if (Combat.IsPlayerControlled(enemy)
                        || Combat.BlockedByWall(at, enemy.CenterPosition,
                            pawn.transform, enemy.transform))
                        continue;
                    // Squared distance, plus 10000 for a monster already in the chain, so unused
                    // monsters win, while used ones can still be picked again if nothing else is
                    // in reach.
                    float s = (enemy.CenterPosition - at).sqrMagnitude
                        + (used.Contains(enemy) ? 10000f : 0f);
                    // The monster hit on the previous hop is skipped outright, so the same one is
                    // never hit twice in a row.
                    if (chosen.Count > 0 && chosen[chosen.Count - 1] == enemy) continue;
                    if (s >= score) continue;
                    score = s; best = enemy;
                }
                // With no candidate the chain stops early, so chosen can be shorter than hops.
                if (best == null) break;
                chosen.Add(best);
                used.Add(best);
                at = best.CenterPosition;
            }
            // Nothing was found on the first hop, so the cast is refunded and nothing is
            // scheduled.
            if (chosen.Count == 0)
            {
                Refund("no monster within reach");
                return;
            }

            // Dash i runs after i times the interval; with an interval of 0.25 s, the dashes fire
            // at 0, 0.25, 0.5 s and so on.
            for (int i = 0; i < chosen.Count; i++)
            {
                // The loop variables are copied into locals so each delegate keeps its own monster
                // and index.
                NpcBehaviour npc = chosen[i]; int index = i;
                TanjiroLater.Run(i * every, delegate
                {
                    // Re-checked when the delegate fires, because the monster, the caster or this
                    // spell may be gone by then; that dash is then skipped quietly.
                    if (npc == null || npc.IsKilled || pawn == null || pawn.IsDead || this == null)
                        return;
                    Vector3 start = pawn.transform.position;
                    Vector3 p = npc.transform.position;
                    // A horizontal push direction. When caster and monster nearly overlap (squared
                    // length 0.01 or less), Vector3.forward is used instead.
                    Vector3 d = p - start; d.y = 0f;
                    Combat.HitNpc(npc, damage, d.sqrMagnitude > 0.01f ? d.normalized : Vector3.forward,
                        6f, me);
                    // Lands 0.9 short of the monster along the approach when it is more than one
                    // unit away; otherwise it lands on the monster's position.
                    Vector3 land = d.sqrMagnitude > 1f
                        ? p - d.normalized * 0.9f : p;
                    // Packs the caster netId, the dash index, the hop interval and the monster
                    // netId.
                    Send(Fx.ZenitsuSixfoldCode, land,
                        new Quaternion(pawn.netId, index, every, npc.netId));
                });
            }
            Plugin.Log.LogInfo(string.Format("Sixfold: {0} dash(es).", chosen.Count));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.ZenitsuSixfoldCode) return false;
            Pawn caster = CasterNamed(data.x);
            // The trail starts from where the caster is now; if the caster cannot be found, it
            // starts at the landing point itself.
            Vector3 from = caster != null ? caster.transform.position : position;
            // Carry time is 60% of the hop interval, but at least 0.05 s; an interval of 0.25
            // gives 0.15 s.
            TanjiroShared.Carry(caster, position, Mathf.Max(0.05f, data.z * 0.6f));
            var trail = new GameObject("MOD_ZenitsuSixfold").AddComponent<ZenitsuBoltTrailFx>();
            trail.Init(from + Vector3.up, position + Vector3.up, size: 0.45f, seconds: 0.7f);
            Fx.PlaySound(Impact, position);
            return true;
        }
    }

    // ---------- Panic Scream ------------------------------------
    //
    // A scream that hits every monster in reach that no wall
    // shields, and holds the ones that are not player-controlled
    // in place for a while.
    //
    // Config: Zenitsu Panic Scream Radius, Stun Seconds and Enemy
    // Damage.
    public class ZenitsuPanicScreamSpell : NoelleSpell
    {
        protected override string Label { get { return "Panic Scream"; } }

        protected override void Cast()
        {
            float radius = Mathf.Clamp(Cfg.ZenitsuPanicScreamRadius.Value, 1f, 30f);
            float stun = Mathf.Clamp(Cfg.ZenitsuPanicScreamStunSeconds.Value, 0f, 15f);
            // The point 1.4 units up is both the search centre and the start of each wall check.
            Vector3 mouth = casterPawn.transform.position + Vector3.up * 1.4f;
            int staggered = 0;
            foreach (NpcBehaviour npc in Combat.FindEnemies(mouth, radius))
            {
                if (Combat.BlockedByWall(mouth, npc.CenterPosition,
                        casterPawn.transform, npc.transform))
                    continue;
                // The push is horizontal and away from the caster, with Vector3.forward used when
                // the monster is nearly at the mouth point.
                Vector3 away = npc.CenterPosition - mouth; away.y = 0f;
                Combat.HitNpc(npc, Mathf.Max(0, Cfg.ZenitsuPanicScreamEnemyDamage.Value),
                    away.sqrMagnitude > 0.01f ? away.normalized : Vector3.forward,
                    5f, NetworkcasterIdentity);
                // Only non-player-controlled monsters are held, and a stun setting of 0 turns
                // holding off entirely.
                if (stun > 0f && !Combat.IsPlayerControlled(npc))
                    NpcHold.Add(npc, "ZenitsuScream", stun);
                // Counts every monster hit, whether it was held or not.
                staggered++;
            }
            // x carries the radius so the client's ring matches the hit area.
            Send(Fx.ZenitsuScreamCode, mouth, new Quaternion(radius, 0f, 0f, 0f));
            Plugin.Log.LogInfo(string.Format("Panic Scream staggered {0} monster(s).", staggered));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.ZenitsuScreamCode) return false;
            new GameObject("MOD_ZenitsuScream").AddComponent<ZenitsuScreamFx>()
                .Init(position, data.x);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // ---------- Sharp Hearing -----------------------------------
    //
    // For a while the caster sees markers over the monsters and
    // other players around him. Only the caster sees them.
    //
    // Config: Zenitsu Hearing Seconds and Radius.
    public class ZenitsuHearingSpell : NoelleSpell
    {
        protected override string Label { get { return "Sharp Hearing"; } }

        protected override void Cast()
        {
            // Packs the caster netId, the duration (1 to 120 s) and the radius (3 to 150).
            Send(Fx.ZenitsuHearingCode, casterPawn.transform.position,
                new Quaternion(casterPawn.netId,
                    Mathf.Clamp(Cfg.ZenitsuHearingSeconds.Value, 1f, 120f),
                    Mathf.Clamp(Cfg.ZenitsuHearingRadius.Value, 3f, 150f), 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.ZenitsuHearingCode) return false;
            Pawn listener = CasterNamed(data.x);
            // Only the listener's own machine creates the markers. Every other client still
            // returns true, because the code was handled.
            if (listener != null && listener.isLocalPlayer)
            {
                // With feel false, the runner marks monsters and other players rather than
                // valuables.
                new GameObject("MOD_ZenitsuHearing").AddComponent<InosukeSenseRunner>()
                    .Init(listener, data.y, data.z, false);
                Fx.PlaySound(CastSound, position);
            }
            return true;
        }
    }

    // ---------- Flaming Thunder God -----------------------------
    //
    // A longer, wider dash toward the aimed point that throws what
    // it hits upward.
    //
    // Config: Zenitsu Thunder God Distance/Width and the Enemy,
    // Player and Prop damage.
    public class ZenitsuThunderGodSpell : NoelleSpell
    {
        protected override string Label { get { return "Flaming Thunder God"; } }
        const float Seconds = 0.3f;

        protected override void Cast()
        {
            Vector3 shot, dir; PokeAim.Get(casterPawn, out _, out shot);
            dir = NoelleKit.Flat(shot);
            float dist = Mathf.Clamp(Cfg.ZenitsuThunderGodDistance.Value, 2f, 80f);
            float width = Mathf.Clamp(Cfg.ZenitsuThunderGodWidth.Value, 0.5f, 6f);

            Vector3 from = casterPawn.transform.position;
            Vector3 end = TanjiroShared.DashEnd(casterPawn, dir, dist);
            var victims = TanjiroShared.Line(NetworkcasterIdentity, from + Vector3.up, end + dir * 1.5f + Vector3.up, width);

            int hits = TanjiroShared.StrikeAll(victims, NetworkcasterIdentity, (dir + Vector3.up * Seconds).normalized,
                Mathf.Max(0, Cfg.ZenitsuThunderGodEnemyDamage.Value),
                Mathf.Max(0, Cfg.ZenitsuThunderGodPlayerDamage.Value),
                Mathf.Max(0, Cfg.ZenitsuThunderGodPropDamage.Value),
                16f);

            Send(Fx.ZenitsuThunderGodCode, from,
                new Quaternion(end.x, end.y, end.z, (float)casterPawn.netId));
            Plugin.Log.LogInfo(string.Format("Flaming Thunder God hit {0} thing(s).", hits));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.ZenitsuThunderGodCode) return false;
            var end = new Vector3(data.x, data.y, data.z);
            TanjiroShared.Carry(CasterNamed(data.w), end, Seconds);
            new GameObject("MOD_ZenitsuThunderGod").AddComponent<ZenitsuDragonFx>()
                .Init(position + Vector3.up, end + Vector3.up, Seconds);
            Fx.PlaySound(CastSound, position);
            Fx.PlaySound(Impact, end);
            return true;
        }
    }

    // ---------- Sense markers -----------------------------------
    //
    // Once a second, puts a marker over each living, unfriendly
    // monster within the radius, and either over valuables (feel)
    // or over the other living players. Each thing is marked once.
    // Ends when time runs out, when the pawn is gone, or on round
    // change.
    internal class InosukeSenseRunner : MonoBehaviour
    {
        /// <summary>
        /// Persists across scans, so each object gets exactly one marker per run.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> marked = new HashSet<UnityEngine.Object>();
        private Pawn pawn;
        private float until;
        private float radius;
        private bool feel;
        private float next;

        public void Init(Pawn pawn, float seconds, float radius, bool feel)
        {
            this.pawn = pawn;
            until = Time.time + seconds;
            this.radius = radius;
            this.feel = feel;
            // Ends the run on either round event; OnDestroy takes the handlers off again.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // The Unity null check skips Destroy if the runner is already gone.
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        private void Update()
        {
            if (pawn == null || Time.time >= until)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            // next starts at 0, so the first Update scans at once, and later scans follow one
            // second apart.
            if (Time.time < next) return;
            next = Time.time + 1f;
            Vector3 me = pawn.transform.position;
            // Markers get only the time left. With 10 s total and a scan at 3 s, new markers last
            // 7 s, so all of them end with the run.
            float left = until - Time.time;
            float r2 = radius * radius;

            // Searches every NpcBehaviour in the scene on each scan and compares squared distances
            // against the squared radius.
            foreach (NpcBehaviour npc in UnityEngine.Object.FindObjectsByType<NpcBehaviour>(
                FindObjectsSortMode.None))
            {
                if (npc == null || npc.IsKilled || Combat.IsFriendlyNpc(npc)) continue;
                if (marked.Contains(npc)) continue;
                if ((npc.transform.position - me).sqrMagnitude > r2) continue;
                marked.Add(npc);
                // In feel mode monsters get a red marker with style 1; otherwise they get a yellow
                // one with style 0.
                TanjiroMarker.Add(npc.transform, npc.transform.position,
                    feel ? new Color(1f, 0.25f, 0.2f, 1f) : new Color(1f, 0.9f, 0.3f, 1f),
                    feel ? 1 : 0, left);
            }

            if (feel)
            {
                foreach (ValuableObject v in UnityEngine.Object.FindObjectsByType<ValuableObject>(
                    FindObjectsSortMode.None))
                {
                    if (v == null || marked.Contains(v)) continue;
                    if ((v.transform.position - me).sqrMagnitude > r2) continue;
                    marked.Add(v);
                    TanjiroMarker.Add(v.transform, v.transform.position,
                        new Color(1f, 0.82f, 0.3f, 1f), 1, left);
                }
                // Feel mode returns here, so it marks valuables and never players; otherwise
                // players are marked instead of valuables.
                return;
            }
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (p == null || p == pawn || p.IsDead || marked.Contains(p)) continue;
                if ((p.transform.position - me).sqrMagnitude > r2) continue;
                marked.Add(p);
                TanjiroMarker.Add(p.transform, p.transform.position, Color.white, 0, left);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // ---------- Mayfly ------------------------------------------
    //
    // The caster is shielded, hidden and sped up for a while. Ends
    // on a timer, on death, on round change, or by casting the
    // spell again (which costs nothing).
    //
    // Config: Zetsu Mayfly Duration and Speed.
    internal class ZetsuMayflyRunner : MonoBehaviour
    {
        /// <summary>
        /// One entry per pawn. A new Begin for the same pawn overwrites the entry, and OnDestroy
        /// removes an entry only if it still points to the runner being destroyed.
        /// </summary>
        private static readonly
            Dictionary<Pawn, ZetsuMayflyRunner> Active = new Dictionary<Pawn, ZetsuMayflyRunner>();
        /// <summary>
        /// The round handlers are attached once for every runner and are never detached.
        /// </summary>
        private static bool hooked;
        /// <summary>
        /// A counter added to each key, so the shield and hide added by one run are removed only by
        /// that run.
        /// </summary>
        private static int serial;

        private ZetsuMayflySpell spell;
        private Pawn pawn;
        private uint pawnId;
        private string key;
        private float until;
        private bool hidden;
        private bool ended;

        /// <summary>
        /// Returns null for a null pawn, an unknown pawn, a destroyed runner or an ended runner.
        /// </summary>
        public static ZetsuMayflyRunner For(Pawn pawn)
        {
            ZetsuMayflyRunner r;
            return pawn != null && Active.TryGetValue(pawn, out r) && r != null && !r.ended
                ? r : null;
        }

        public static void Begin(ZetsuMayflySpell spell, Pawn pawn, float seconds)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            var r = new GameObject("MOD_ZetsuMayfly").AddComponent<ZetsuMayflyRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.pawnId = pawn.netId;
            r.key = "ZetsuMayfly#" + pawn.netId + "#" + (++serial);
            r.until = Time.time + seconds;
            Active[pawn] = r;
            // The shield is given one second more than the run, so it outlasts the timer that ends
            // it.
            PlayerShield.Add(pawn, r.key, seconds + 1f);
            // Hiding can throw. hidden records success, so Restore calls Show only for a hide that
            // actually took effect.
            try
            {
                PlayerHide.Hide(pawn, r.key);
                r.hidden = true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Mayfly: couldn't hide you: " + e.Message);
            }
        }

        private static void EndAll()
        {
            // Iterates over a copy of the values, so ending runners cannot disturb the loop while
            // the table changes.
            foreach (ZetsuMayflyRunner r in new List<ZetsuMayflyRunner>(Active.Values))
            {
                if (r != null) r.End("the round changed");
            }
        }

        private void Update()
        {
            if (ended) return;
            // Without an active server, the runner is marked ended and destroyed without End, so
            // no rise effect is sent.
            if (!NetworkServer.active) { ended = true; UnityEngine.Object.Destroy(gameObject); return; }
            if (pawn == null || pawn.IsDead) { End("you fell"); return; }
            if (Time.time >= until) End("time's up");
        }

        // explicit end (also the auto-end path)
        public void End(string why)
        {
            // The ended flag makes repeated calls, for example a timer and a recast in the same
            // frame, harmless.
            if (ended) return;
            ended = true;
            Restore();
            // Any exception from the rise effect is swallowed, so Destroy still runs after
            // Restore.
            try { if (spell != null) spell.SvRise(pawnId, pawn != null ? pawn.transform.position : Vector3.zero); }
            catch (Exception) { /* the rise is cosmetic */ }
            Plugin.Log.LogInfo("Mayfly over (" + why + ").");
            UnityEngine.Object.Destroy(gameObject);
        }

        private void Restore()
        {
            // If the pawn is gone there is nothing to take the shield or hide off.
            if (pawn == null) return;
            try
            {
                PlayerShield.Remove(pawn, key);
                if (hidden) PlayerHide.Show(pawn, key);
                hidden = false;
            }
            catch (Exception) { }
        }

        private void OnDestroy()
        {
            // Marked ended first so Update stops, then restored again in case End was never
            // reached.
            ended = true;
            if (NetworkServer.active) Restore();
            ZetsuMayflyRunner r;
            if (pawn != null && Active.TryGetValue(pawn, out r) && r == this) Active.Remove(pawn);
        }
    }

    public class ZetsuMayflySpell : Spell
    {
        /// <summary>
        /// Holds the cost state saved before activation, so a recast that only lands early spends
        /// nothing.
        /// </summary>
        private readonly FreeRecast free = new FreeRecast();

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            // Lets FreeRecast put back what it saved after the base deactivation.
            free.Restore(this);
        }

        public override bool CanCast()
        {
            // Casting it again while flying is the way down.
            if (NetworkServer.active && NetworkcasterIdentity != null)
            {
                Pawn c = NetworkcasterIdentity.GetComponent<Pawn>();
                // While a Mayfly is active, base.CanCast is bypassed and only isCasting, cooldown
                // and initialization are checked, so the recast to land is allowed.
                if (ZetsuMayflyRunner.For(c) != null) return !isCasting && !IsOnCooldown && isInitialized;
            }
            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            // The save happens before base.OnSpellActivate, so Keep can undo what the base call
            // spends.
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                ZetsuMayflyRunner flying = ZetsuMayflyRunner.For(casterPawn);
                if (flying != null)
                {
                    // the second cast is the way down: land early
                    flying.End("came up");
                    free.Keep(this); // nothing was spent
                    return;
                }
                // A new run, lasting 1 to 120 s, with a speed factor of 1 to 6 sent to clients.
                float seconds = Mathf.Clamp(Cfg.ZetsuMayflyDuration.Value, 1f, 120f);
                ZetsuMayflyRunner.Begin(this, casterPawn, seconds);
                // Packs the pawn netId, the duration and the speed.
                RpcPlayEffect((SpellEffectType)Fx.ZetsuMayflyDiveCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds,
                        Mathf.Clamp(Cfg.ZetsuMayflySpeed.Value, 1f, 6f), 0f));
                Plugin.Log.LogInfo(string.Format("Mayfly for up to {0:0}s.", seconds));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Mayfly failed: " + e);
            }
        }

        // Server: the rise on the way down.
        public void SvRise(uint pawnId, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)Fx.ZetsuMayflyRiseCode, at, new Quaternion(pawnId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion
            (SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.ZetsuMayflyDiveCode)
            {
                // Resolves the pawn from the packed netId, falling back to this spell's caster.
                Pawn who = Who.Named(rotation.x,
                    NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                if (who == null) return;
                // Every client hides the pawn for the duration plus 1 s; only the owner gets the
                // speed boost, for the duration plus 0.5 s.
                LocalHide.Add(who, "ZetsuMayfly", rotation.y + 1f);
                if (who.isLocalPlayer) SpeedBoost.Apply(who, "ZetsuMayfly", rotation.z, rotation.y + 0.5f);
                Fx.ZetsuMayflyDive(who, position, rotation.y,
                    spellData != null ? spellData.startEvent : default(EventReference));
            }
            else if ((int)effectType == Fx.ZetsuMayflyRiseCode)
            {
                // No fallback pawn here. The rise effect still plays at the position even if the
                // pawn cannot be found.
                Pawn who = Who.Named(rotation.x, null);
                if (who != null)
                {
                    LocalHide.Remove(who, "ZetsuMayfly");
                    if (who.isLocalPlayer) SpeedBoost.Remove(who, "ZetsuMayfly");
                }
                Fx.ZetsuMayflyRise(who, position,
                    spellData != null ? spellData.startEvent : default(EventReference));
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion
                (effectType, position, rotation);
        }
    }

    // ---------- Spore Technique ---------------------------------
    //
    // Covers the nearest monsters within reach in spores; the far
    // ones are reached a little later.
    //
    // Config: Zetsu Spore Radius, Max Monsters and Reveal Seconds.
    public class ZetsuSporeSpell : Spell
    {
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
                float radius = Mathf.Clamp(Cfg.ZetsuSporeRadius.Value, 2f, 150f);
                Vector3 me = casterPawn.transform.position;
                var near = new List<NpcBehaviour>();
                foreach (NpcBehaviour npc in Combat.FindEnemies(me, radius))
                {
                    // Skips null monsters, monsters without a network identity (whose netId the
                    // latch effect needs) and protected monsters.
                    if (npc == null || npc.netIdentity == null || Combat.IsProtectedNpc(npc)) continue;
                    near.Add(npc);
                }
                if (near.Count == 0)
                {
                    // With no eligible monster the cast is refunded and no effect is sent.
                    MadaraHelpers.Refund(this, "Spore Technique", "no monsters in range");
                    return;
                }
                // Sorted nearest first by squared distance, so the truncation below keeps the
                // closest monsters.
                near.Sort((a, b) => (a.transform.position - me).sqrMagnitude
                    .CompareTo((b.transform.position - me).sqrMagnitude));
                int max = Mathf.Clamp(Cfg.ZetsuSporeMaxMonsters.Value, 1, 60);
                if (near.Count > max) near.RemoveRange(max, near.Count - max);
                // Settings of 0.5 or less mean 3600 s, and anything larger is capped at 3600; for
                // example, 0 gives 3600 and 30 gives 30.
                float grace = Cfg.ZetsuSporeRevealSeconds.Value > 0.5f
                    ? Mathf.Min(Cfg.ZetsuSporeRevealSeconds.Value, 3600f)
                    : 3600f;
                RpcPlayEffect((SpellEffectType)Fx.ZetsuSporeCastCode, me,
                    new Quaternion(casterPawn.netId, radius, 0f, 0f));
                foreach (NpcBehaviour npc in near)
                {
                    // The delay is distance divided by 8, clamped to 0.3 to 2.5 s; 4 m gives 0.5
                    // s, 1 m gives 0.3 s, and 40 m gives 2.5 s.
                    float delay = Mathf.Clamp(Vector3.Distance(me, npc.CenterPosition) / 8f, 0.3f, 2.5f);
                    ZetsuSporeRunner.Add(npc, NetworkcasterIdentity, grace, delay);
                    // Packs the monster netId, the reveal time and the delay, so the client latch
                    // matches the server's timing.
                    RpcPlayEffect((SpellEffectType)Fx.ZetsuSporeLatchCode, npc.CenterPosition,
                        new Quaternion(npc.netId, grace, delay, 0f));
                }
                Plugin.Log.LogInfo(string.Format("Spore Technique: {0} monster(s) covered in spores.", near.Count));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Spore Technique failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion
            (SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // y carries the cast radius for the cloud's size.
            if ((int)effectType == Fx.ZetsuSporeCastCode)
                Fx.ZetsuSporeCloud(position, rotation.y,
                    spellData != null ? spellData.startEvent : default(EventReference));
            else if ((int)effectType == Fx.ZetsuSporeLatchCode)
                Fx.ZetsuSporeLatch((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z);
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion
                (effectType, position, rotation);
        }
    }
}
