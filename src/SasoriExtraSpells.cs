/*
 * Runs three server-side spell effects as short-lived runner objects that stop on a timer, on
 * error, when the server is no longer active, or when a round starts or ends. Hiruko keeps a
 * static pawn-to-runner map, which the grab patch reads to turn a lethal grab into a fixed loss of
 * health. While Hiruko lasts, a hit filter scales incoming damage and a periodic scan stings the
 * nearest reachable target with damage and poison. Iron Sand Drizzle and the puppets each choose a
 * floor point and start a runner that ticks damage over an area after a delay. Their RPCs pack the
 * caster's net id and the effect values into a Quaternion so clients can play the matching
 * visuals. A separate component lowers a pawn's movement speed for a while and gives the speed
 * back when it is removed.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░
    //  Sasori's remaining techniques: Hiruko (the player hides inside a puppet that
    //  softens hits, survives grabs and stings with a poisoned tail), Iron Sand Drizzle
    //  (spikes over an area) and Performance of a Hundred Puppets (puppets that keep
    //  battering monsters and objects around the caster).
    // ░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░

    // ░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░
    //  1) Hiruko — the player is hidden inside the puppet. Incoming damage is reduced,
    //  the tail stings the nearest foe with poison, and instant-kill grabs become a
    //  fixed hit instead.
    // ░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░

    [DisallowMultipleComponent]
    internal class SasoriHirukoRunner : MonoBehaviour
    {
        /// <summary>
        /// Maps each pawn to its running Hiruko. For treats a destroyed or ended runner as absent,
        /// so a stale entry never counts as inside. Cleanup removes the entry only if it still
        /// points to this runner, so a newer Hiruko on the same pawn keeps its slot.
        /// </summary>
        private static readonly Dictionary<YAPYAP.Pawn, SasoriHirukoRunner> Active = new Dictionary<YAPYAP.Pawn, SasoriHirukoRunner>();
        /// <summary>
        /// Set on the first Begin so the round handlers are subscribed only once.
        /// </summary>
        private static bool listening;

        private SasoriHirukoSpell spell;
        private YAPYAP.Pawn pawn;
        /// <summary>
        /// The net id is copied at start so SvExit and SvStab can still name the pawn after the
        /// pawn object is gone.
        /// </summary>
        private uint pawnId;
        private NetworkIdentity casterId;
        /// <summary>
        /// Per-pawn key, e.g. SasoriHiruko#42 for net id 42, so removing this filter leaves the
        /// filters of other Hirukos in place.
        /// </summary>
        private string filterKey;
        /// <summary>
        /// until is the end time. nextScan limits target searches to one every 0.2 s. nextStab
        /// enforces the configured gap between stings.
        /// </summary>
        private float until, nextScan, nextStab;
        /// <summary>
        /// hid records that hiding succeeded, so Cleanup shows only a player it actually hid. ended
        /// makes End and OnDestroy do their work once.
        /// </summary>
        private bool hid, ended;
        /// <summary>
        /// Counters used only in the closing log line.
        /// </summary>
        private int stabs, softened;
        /// <summary>
        /// Last known position, used for the exit effect when the pawn is gone by the time End
        /// runs.
        /// </summary>
        private Vector3 lastPos;

        /// <summary>
        /// Returns the runner only when the pawn is non-null, mapped, its runner is still alive as
        /// a Unity object and it has not ended.
        /// </summary>
        public static SasoriHirukoRunner For(YAPYAP.Pawn pawn)
        {
            SasoriHirukoRunner r;
            return pawn != null && Active.TryGetValue(pawn, out r) && r != null && !r.ended ? r : null;
        }

        public static bool Inside(YAPYAP.Pawn pawn) { return For(pawn) != null; }

        /// <summary>
        /// Expects the server and a live pawn, because netId and transform are read without a null
        /// check. The first sting waits 0.8 s. The map entry is set before hiding; if hiding
        /// throws, the failure is logged and Hiruko continues with hid left false.
        /// </summary>
        public static void Begin(SasoriHirukoSpell spell, YAPYAP.Pawn pawn, NetworkIdentity casterId, float duration)
        {
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            SasoriHirukoRunner runner = new GameObject("MOD_SasoriHiruko").AddComponent<SasoriHirukoRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.pawnId = pawn.netId;
            runner.casterId = casterId;
            runner.until = Time.time + duration;
            runner.nextStab = Time.time + 0.8f;
            runner.lastPos = pawn.transform.position;
            runner.filterKey = "SasoriHiruko#" + pawn.netId;
            Active[pawn] = runner;

            try { PlayerHide.Hide(pawn, "SasoriHiruko"); runner.hid = true; }
            catch (Exception e) { Plugin.Log.LogWarning("Hiruko: couldn't hide the player inside the puppet: " + e.Message); }

            // The factor is clamped to 0..1, so the filter can only reduce damage. With 0.4, a
            // 25-damage hit becomes RoundToInt(10) = 10 and softened grows by 15. Impact force is
            // scaled by the same factor.
            float taken = Mathf.Clamp01(Cfg.SasoriHirukoDamageTaken.Value);
            PlayerHits.AddFilter(runner.filterKey, 100, hit =>
            {
                // The filter sees hits on every player, so it ignores other pawns. It also stops
                // acting as soon as End marks the runner ended.
                if (hit.Pawn != pawn || runner.ended) return;
                int before = hit.Damage;
                hit.Damage = Mathf.RoundToInt(hit.Damage * taken);
                hit.ImpactForce *= taken;
                // Only real reductions are counted. Rounding can leave a small hit unchanged: 1
                // damage at 0.6 rounds back to 1.
                if (hit.Damage < before) runner.softened += before - hit.Damage;
            });
            // SvEnter runs last, after the runner, the hide and the filter are in place.
            spell.SvEnter(pawn, duration);
        }

        public static void EndAll()
        {
            // Iterates over a copy because End calls Cleanup, which removes entries from Active
            // during the loop.
            foreach (SasoriHirukoRunner r in new List<SasoriHirukoRunner>(Active.Values))
                if (r != null) r.End("round over");
        }

        private void Update()
        {
            if (ended) return;
            // Runners act only on the server. On a client the object is destroyed, and OnDestroy
            // then runs Cleanup without the exit call.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            try
            {
                // A dead or destroyed pawn ends Hiruko before lastPos is refreshed, so the exit
                // uses the previous frame's position.
                if (pawn == null || pawn.IsDead) { End("you fell"); return; }
                lastPos = pawn.transform.position;
                if (Time.time >= until) { End("time's up"); return; }
                // Scans run at most every 0.2 s, and TryStab returns early until nextStab. The
                // scan rate and the sting interval are therefore separate.
                if (Time.time >= nextScan) { nextScan = Time.time + 0.2f; TryStab(); }
            }
            catch (Exception e) { Plugin.Log.LogError("Hiruko failed: " + e); End("error"); }
        }

        // The tail stings the nearest hittable foe in reach (other players too when friendly
        // fire is on), poison included. Walls block the sting.
        private void TryStab()
        {
            if (Time.time < nextStab) return;
            // The sting origin height and the reach both grow with the pawn's scale. At scale 2
            // the origin is 1.8 m up, and a 3 m reach becomes 6 m.
            float scale = SasoriHelpers.Scale(pawn);
            Vector3 from = pawn.transform.position + Vector3.up * (0.9f * scale);
            float reach = Mathf.Clamp(Cfg.SasoriHirukoTailReach.Value, 0.5f, 8f) * scale;
            NpcBehaviour best = null;
            YAPYAP.Pawn player = null;
            float bestDist = float.MaxValue;
            // Enemies are searched 4 m beyond reach because distance is then measured to each
            // one's bounds, which can be nearer than its centre. Candidates past reach are dropped
            // here.
            foreach (NpcBehaviour npc in Combat.FindEnemies(from, reach + 4f))
            {
                if (!SasoriHelpers.Hittable(npc)) continue;
                float d = Mathf.Sqrt(Transmute.BoundsOf(npc.gameObject).SqrDistance(from));
                if (d > reach || d >= bestDist) continue;
                // The wall test runs only for a candidate that already passed the distance tests.
                if (Combat.BlockedByWall(from, npc.CenterPosition, pawn.transform, npc.transform)) continue;
                bestDist = d; best = npc;
            }
            if (Cfg.SasoriHirukoStabsPlayers.Value && Cfg.FriendlyFire.Value)
                foreach (YAPYAP.Pawn p in ShadowHelpers.Players())
                {
                    if (p == null || p == pawn || p.IsDead || p.Hurtbox == null) continue;
                    Vector3 at = p.transform.position + Vector3.up * (0.9f * SasoriHelpers.Scale(p));
                    // Players are measured from chest height with 0.3 m taken off the distance and
                    // must beat the best monster. A closer player clears best, so only one target
                    // is struck.
                    float d = Vector3.Distance(at, from) - 0.3f;
                    if (d > reach || d >= bestDist) continue;
                    if (Combat.BlockedByWall(from, at, pawn.transform, p.transform)) continue;
                    bestDist = d; best = null; player = p;
                }
            // When nothing is in reach, no cooldown starts, so the next scan 0.2 s later can try
            // again.
            if (best == null && player == null) return;

            // The cooldown starts only once a target is found, clamped to 0.2..10 s.
            nextStab = Time.time + Mathf.Clamp(Cfg.SasoriHirukoStabInterval.Value, 0.2f, 10f);
            float poison = Mathf.Clamp(Cfg.SasoriHirukoStabPoisonSeconds.Value, 0f, 60f);
            int damage = Mathf.Max(0, Cfg.SasoriHirukoStabDamage.Value);
            Vector3 impactAt;
            if (best != null)
            {
                impactAt = best.CenterPosition;
                Vector3 flat = DomainHelpers.Flat(impactAt - from);
                // The push is the flat direction to the target, tilted slightly down. If the
                // target is straight above or below, flat is near zero, and Vector3.forward is
                // used instead of normalizing a zero vector.
                SasoriHelpers.Hit(best, damage, (flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward) + Vector3.down * 0.2f, 3f, casterId);
                SasoriPoison.OnNpc(spell, best, poison, Mathf.Max(0f, Cfg.SasoriPoisonEnemyDps.Value), casterId);
            }
            else
            {
                impactAt = player.transform.position + Vector3.up * (1f * SasoriHelpers.Scale(player));
                // Players take damage only when it is positive. Poison is applied either way, at a
                // per-second rate separate from the monster rate, just as monsters are poisoned
                // even at zero damage.
                if (damage > 0)
                    Combat.HitPlayer(player.Hurtbox, damage, 3f, DomainHelpers.Flat(impactAt - from).normalized, casterId, false);
                SasoriPoison.OnPlayer(spell, player, poison, Mathf.Max(0f, Cfg.SasoriPoisonPlayerDps.Value), casterId);
            }
            stabs++;
            // SvStab receives the net id and impact point for the sting visuals.
            if (spell != null) spell.SvStab(pawnId, impactAt);
        }

        /// <summary>
        /// Runs once thanks to ended. Cleanup comes before SvExit, so the filter and the hide are
        /// undone even if SvExit throws. That exception is swallowed, so the object is still
        /// destroyed.
        /// </summary>
        public void End(string why)
        {
            if (ended) return;
            ended = true;
            Cleanup();
            try { if (spell != null) spell.SvExit(pawnId, pawn != null ? pawn.transform.position : lastPos); }
            catch (Exception) { }
            Plugin.Log.LogInfo($"Hiruko over ({why}): {stabs} tail stab(s), {softened} damage kept off you.");
            Destroy(gameObject);
        }

        /// <summary>
        /// Shared by End and OnDestroy. It removes the filter, the map entry if it is still ours,
        /// and the hide.
        /// </summary>
        private void Cleanup()
        {
            PlayerHits.RemoveFilter(filterKey);
            SasoriHirukoRunner r;
            if (pawn != null && Active.TryGetValue(pawn, out r) && r == this) Active.Remove(pawn);
            // Show runs only on the server and only if Hide succeeded. hid is cleared first so a
            // second pass does nothing.
            if (hid && pawn != null && NetworkServer.active)
            {
                hid = false;
                try { PlayerHide.Show(pawn, "SasoriHiruko"); }
                catch (Exception) { }
            }
        }

        private void OnDestroy()
        {
            // Safety net for being destroyed without End().
            if (ended) return;
            // A runner ending this way, for example on a client through Update, skips SvExit and
            // the log. Only the filter, the map entry and the hide are undone.
            ended = true;
            Cleanup();
        }
    }

    // An instant-kill grab becomes a fixed hit on the puppet while Hiruko is out.
    [HarmonyPatch(typeof(PawnHurtbox), "SvDoKill")]
    internal static class SasoriHirukoGrabPatch
    {
        /// <summary>
        /// Priority 200 is below Harmony's normal priority, so normal-priority prefixes run first,
        /// and a cancellation by them shows up here as __runOriginal being false. Returning false
        /// skips the original kill.
        /// </summary>
        [HarmonyPriority(200)]
        static bool Prefix(PawnHurtbox __instance, bool __runOriginal)
        {
            try
            {
                if (!__runOriginal) return true;
                // The real kill runs on clients, when KillingEveryone is set, when the option is
                // off, or outside a playing round.
                if (!NetworkServer.active || PlayerShieldKillPatch.KillingEveryone) return true;
                if (!Cfg.SasoriHirukoSurvivesGrabs.Value) return true;
                if (GameManager.Instance == null || !GameManager.Instance.RoundPlaying) return true;
                YAPYAP.Pawn pawn = __instance.pawn;
                if (pawn == null || pawn.IsDead || __instance.Health <= 0) return true;
                if (!SasoriHirukoRunner.Inside(pawn)) return true;
                // Pawns covered by PlayerShield are left to the original kill path.
                if (PlayerShield.Protects(pawn)) return true;
                int toll = Mathf.Max(0, Cfg.SasoriHirukoGrabDamage.Value);
                // The toll must leave health above zero. With 30 health and a toll of 25, health
                // becomes 5 and the kill is cancelled. With a toll of 30, left is 0 and the grab
                // kills as usual. A toll of 0 leaves health unchanged.
                int left = __instance.Health - toll;
                if (left <= 0) return true;
                __instance.SvSetHealth(left);
                Plugin.Log.LogInfo($"Hiruko: the puppet took an instant-kill grab ({toll} damage instead).");
                return false;
            }
            catch (Exception) { return true; }
        }
    }

    // ───────────────── Temporary movement slowdown ─────────────────
    [DisallowMultipleComponent]
    internal class SasoriSlow : MonoBehaviour
    {
        private YAPYAP.Pawn pawn;
        private ControllerMovementComponent movement;
        /// <summary>
        /// wantWalk is the walk speed to take away. subWalk is the amount currently subtracted from
        /// AdditiveWalkSpeed, which PlayerSlowLimit may keep smaller. addSprint is the negative
        /// change added to AdditiveSprintSpeed.
        /// </summary>
        private float wantWalk, subWalk, addSprint, until;
        private bool applied;

        /// <summary>
        /// Multipliers of 0.999 or more do nothing. On an already slowed pawn, a call only extends
        /// the end time and ignores the new multiplier. Otherwise the multiplier is clamped to
        /// 0.1..1.
        /// </summary>
        public static void Apply(YAPYAP.Pawn pawn, float multiplier, float duration)
        {
            if (pawn == null || multiplier >= 0.999f) return;
            SasoriSlow existing = pawn.GetComponent<SasoriSlow>();
            if (existing != null) { existing.until = Mathf.Max(existing.until, Time.time + duration); return; }
            SasoriSlow slow = pawn.gameObject.AddComponent<SasoriSlow>();
            slow.Begin(pawn, Mathf.Clamp(multiplier, 0.1f, 1f), duration);
        }

        public static void Remove(YAPYAP.Pawn pawn)
        {
            if (pawn == null) return;
            // Destroying the components runs OnDestroy, which gives back the speed they took.
            foreach (SasoriSlow s in pawn.GetComponents<SasoriSlow>()) Destroy(s);
        }

        private void Begin(YAPYAP.Pawn pawn, float multiplier, float duration)
        {
            this.pawn = pawn;
            until = Time.time + duration;
            movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
            if (movement == null || movement._settings == null)
            {
                Plugin.Log.LogWarning("Hiruko: couldn't find your movement settings to slow you down.");
                Destroy(this);
                return;
            }
            float walk = movement._settings.walkSpeed, sprint = movement._settings.sprintSpeed;
            // Example: walk 4, sprint 7 and multiplier 0.5 give wantWalk = 2 and addSprint = 3 ×
            // -0.5 = -1.5. Both values are kept so OnDestroy can undo exactly what was applied.
            wantWalk = walk * (1f - multiplier);
            addSprint = (sprint - walk) * (multiplier - 1f);
            movement.AdditiveSprintSpeed += addSprint;
            // If the pawn is already sprinting, its current speed drops at once too. OnDestroy
            // repeats this check when undoing.
            if (pawn.Blackboard != null && pawn.Blackboard.IsSprinting) movement._speed += addSprint;
            applied = true;
            Fit();
        }

        private void Fit()
        {
            // PlayerSlowLimit decides how much of wantWalk may be subtracted, given what this slow
            // already subtracts. Only the change since the last call is applied, so
            // AdditiveWalkSpeed stays balanced. Changes under 0.005 are skipped.
            float allowed = PlayerSlowLimit.Allowed(movement, wantWalk, subWalk);
            if (Mathf.Abs(allowed - subWalk) < 0.005f) return;
            movement.AdditiveWalkSpeed -= allowed - subWalk;
            subWalk = allowed;
        }

        private void Update()
        {
            // The slow expires on time, or when the pawn is lost or dead. OnDestroy then reverts
            // the changes.
            if (Time.time >= until || pawn == null || pawn.IsDead) { Destroy(this); return; }
            if (applied && movement != null) Fit();
        }

        private void OnDestroy()
        {
            if (!applied || movement == null) return;
            // Adds back exactly subWalk and removes exactly addSprint, so only this component's
            // share of the additive fields is reverted.
            movement.AdditiveWalkSpeed += subWalk; subWalk = 0f;
            movement.AdditiveSprintSpeed -= addSprint;
            if (pawn != null && pawn.Blackboard != null && pawn.Blackboard.IsSprinting) movement._speed -= addSprint;
            applied = false;
        }
    }

    // ░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░
    //  2) Iron Sand Drizzle: iron sand gathers where you aim, then spikes cover the
    //  floor there for a while, and they hurt.
    // ░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░

    public class SasoriIronSandSpell : SasoriSpellBase
    {
        /// <summary>
        /// Delay between the cast and the first spike tick. The runner adds it to its start time.
        /// </summary>
        public const float GatherSeconds = 1.1f;
        public const int EffectCode = Fx.SasoriDrizzleCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 origin, direction;
                // The point where a cast along the aim ray stops, within the clamped 3..100 m
                // range, decides where the spikes land.
                PokeAim.Get(casterPawn, out origin, out direction);
                NetworkIdentity caster = NetworkcasterIdentity;
                Transform casterTransform = casterPawn.transform;
                float range = Mathf.Clamp(Cfg.SasoriIronSandRange.Value, 3f, 100f);
                Combat.TargetHit target = Combat.CastForTarget(caster, netIdentity, origin, direction, range, 0.6f);
                // Aim at the ground under whatever the ray hits, stepping back a little if it
                // stopped at a wall.
                Vector3 at = target.Point;
                if (!target.Found && target.Obstacle != null) at -= direction * 0.6f;
                Vector3 floor = Combat.FloorBelow(at + Vector3.up * 0.6f, casterTransform, 30f);
                // A floor found more than 1.2 m above the aimed point is discarded, and the aimed
                // point is used instead.
                if (floor.y > at.y + 1.2f) floor = at;
                float radius = Mathf.Clamp(Cfg.SasoriIronSandRadius.Value, 1f, 15f);
                // Spike height is the headroom above the floor minus 0.4 m, kept within 1.8..5 m.
                // A 3 m ceiling gives 2.6 m.
                float height = Mathf.Clamp(Combat.HeadroomAbove(floor + Vector3.up * 0.2f, casterTransform, 8f) - 0.4f, 1.8f, 5f);
                float seconds = Mathf.Clamp(Cfg.SasoriIronSandSeconds.Value, 0.5f, 30f);
                // The server runner does all the damage; the RPC only carries the visuals.
                SasoriDrizzleRunner.Begin(this, caster, floor, radius, height, seconds);
                // The Quaternion carries four floats: caster net id, duration, radius and height.
                // OnEffect unpacks them in the same order.
                RpcPlayEffect((YAPYAP.SpellEffectType)EffectCode, floor,
                    new Quaternion(casterPawn.netId, seconds, radius, height));
                Plugin.Log.LogInfo($"Iron Sand Drizzle: {seconds:0.#}s of spikes over {radius:0.#}m, {Vector3.Distance(casterTransform.position, floor):0}m away.");
            }
            catch (Exception e) { Plugin.Log.LogError("Iron Sand Drizzle failed: " + e); }
        }

        protected override bool OnEffect(int code, Vector3 position, Quaternion rotation)
        {
            // Other codes return false so they are left to other handlers. x is rounded back to a
            // net id to find the caster's pawn.
            if (code != EffectCode) return false;
            Fx.SasoriDrizzle(SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x)), position, rotation.y, rotation.z, rotation.w,
                spellData != null ? spellData.customEvent : default(FMODUnity.EventReference),
                spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
            return true;
        }
    }

    // Damage ticks at a set interval inside a capsule over the floor: monsters are struck
    // (stunned on their first hit), players only with friendly fire, and objects as well.
    [DisallowMultipleComponent]
    internal class SasoriDrizzleRunner : MonoBehaviour
    {
        /// <summary>
        /// Tracked so StopAll can end every drizzle when a round starts or ends.
        /// </summary>
        private static readonly List<SasoriDrizzleRunner> Running = new List<SasoriDrizzleRunner>();
        private static bool listening;

        private NetworkIdentity caster;
        private readonly HashSet<NpcBehaviour> stunned = new HashSet<NpcBehaviour>();
        private Vector3 floor;
        private float radius, height, start, until, tick, next;
        private int ticks, hits;

        public static void Begin(SasoriIronSandSpell spell, NetworkIdentity caster, Vector3 floor, float radius, float height, float seconds)
        {
            if (!listening) { listening = true; RoundEvents.Started += StopAll; RoundEvents.Ended += StopAll; }
            SasoriDrizzleRunner runner = new GameObject("MOD_SasoriDrizzle").AddComponent<SasoriDrizzleRunner>();
            runner.caster = caster;
            runner.floor = floor;
            runner.radius = radius;
            // Height is kept at 1.6 m or more.
            runner.height = Mathf.Max(1.6f, height);
            // Damage starts after the gather delay and lasts the given seconds from then. The
            // first tick comes at most 0.15 s after the start. With a 0.5 s tick, damage starts at
            // cast + 1.1 s, first hits at + 1.25 s, then repeats every 0.5 s.
            runner.start = Time.time + SasoriIronSandSpell.GatherSeconds;
            runner.until = runner.start + seconds;
            runner.tick = Mathf.Clamp(Cfg.SasoriIronSandTickSeconds.Value, 0.1f, 5f);
            runner.next = runner.start + Mathf.Min(0.15f, runner.tick);
            Running.Add(runner);
        }

        private static void StopAll()
        {
            // Uses ToArray because OnDestroy removes from Running. Destroy is deferred, so Clear
            // empties the list right away.
            foreach (SasoriDrizzleRunner r in Running.ToArray())
                if (r != null) Destroy(r.gameObject);
            Running.Clear();
        }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // next advances by tick rather than from now. After a stall, at most one volley fires
            // per frame, and the following frames catch up.
            next += tick;
            ticks++;
            try
            {
                Vector3 strike = floor + Vector3.up * 1.2f;
                int npcDamage = Mathf.Max(0, Cfg.SasoriIronSandEnemyDamage.Value);
                int playerDamage = Mathf.Max(0, Cfg.SasoriIronSandPlayerDamage.Value);
                int propDamage = Mathf.Max(0, Cfg.SasoriIronSandPropDamage.Value);
                Transform casterTransform = caster != null ? caster.transform : null;
                bool breakable = Combat.BreakValuables;
                // The capsule spans from 0.3 m above the floor up to 0.2 m below the spike height,
                // at least 0.4 m, with the given radius. Combat.BreakValuables is passed through
                // to the gather.
                foreach (Combat.Victim victim in Combat.GatherCapsule(caster, floor + Vector3.up * 0.3f,
                             floor + Vector3.up * Mathf.Max(0.4f, height - 0.2f), radius, breakable))
                {
                    // Each victim must be reachable without a wall from 1.2 m above the centre.
                    if (Combat.BlockedByWall(strike, victim.Point, casterTransform, victim.Root)) continue;
                    if (victim.Npc != null)
                    {
                        if (!SasoriHelpers.Hittable(victim.Npc)) continue;
                        // HashSet.Add is true only the first time this runner meets a monster.
                        // That value is passed to Tick as the first-hit flag, and later volleys
                        // hit the same monster without it.
                        bool first = stunned.Add(victim.Npc);
                        SasoriHelpers.Tick(victim.Npc, npcDamage, caster, first, Vector3.down);
                        hits++;
                    }
                    else if (victim.Player != null)
                    {
                        // Players are hit only with friendly fire on and positive damage, with no
                        // knockback.
                        if (!Cfg.FriendlyFire.Value || playerDamage <= 0) continue;
                        Combat.HitPlayer(victim.Player, playerDamage, 0f, Vector3.down, caster, false);
                        hits++;
                    }
                    else if (victim.Prop != null && !victim.Prop.isDestroyed && propDamage > 0)
                    {
                        Combat.DamageProp(victim.Prop, propDamage, Vector3.down * 2f, caster);
                        hits++;
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Iron Sand Drizzle failed: " + e);
                // An error ends the drizzle instead of repeating every tick.
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            Running.Remove(this);
            if (NetworkServer.active) Plugin.Log.LogInfo($"Iron Sand Drizzle over ({ticks} volley(s), {hits} hit(s)).");
        }
    }

    // ░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░
    //  3) Performance of a Hundred Puppets — puppets perform around your feet for the
    //  duration: each tick they batter the monsters in range (walls block) and smash up
    //  to two breakable objects.
    // ░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░░

    public class SasoriPuppetsSpell : SasoriSpellBase
    {
        /// <summary>
        /// Delay before the first puppet tick.
        /// </summary>
        public const float DropSeconds = 1.2f;
        public const int EffectCode = Fx.SasoriPuppetsCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // The centre is the ground found up to 3 m below a point just above the caster's
                // feet.
                Vector3 center = Combat.GroundBelow(casterPawn.transform.position + Vector3.up * 0.5f, casterPawn.transform, 3f);
                float radius = Mathf.Clamp(Cfg.SasoriPuppetsRadius.Value, 2f, 40f);
                float duration = Mathf.Clamp(Cfg.SasoriPuppetsDuration.Value, 2f, 120f);
                // The count goes only to the effect and the log; the runner's damage does not use
                // it.
                int count = Mathf.Clamp(Cfg.SasoriPuppetsCount.Value, 1, 150);
                SasoriPuppetsRunner.Begin(NetworkcasterIdentity, center, radius, duration);
                // Packs net id, duration, radius and count. OnEffect rounds w back to the count.
                RpcPlayEffect((YAPYAP.SpellEffectType)EffectCode, center,
                    new Quaternion(casterPawn.netId, duration, radius, count));
                Plugin.Log.LogInfo($"Performance of a Hundred Puppets: {count} puppet(s) for {duration:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Performance of a Hundred Puppets failed: " + e); }
        }

        protected override bool OnEffect(int code, Vector3 position, Quaternion rotation)
        {
            if (code != EffectCode) return false;
            Fx.SasoriPuppets(SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x)), position, rotation.y, rotation.z,
                Mathf.RoundToInt(rotation.w),
                spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
            return true;
        }
    }

    // The server side of the show: at every tick, monsters in the radius are hit and up to
    // two breakable objects are smashed away from the center.
    [DisallowMultipleComponent]
    internal class SasoriPuppetsRunner : MonoBehaviour
    {
        private static readonly List<SasoriPuppetsRunner> Running = new List<SasoriPuppetsRunner>();
        private static bool listening;

        private NetworkIdentity caster;
        private Vector3 center;
        private float radius, until, tick, next;
        private int hits, smashed;

        public static void Begin(NetworkIdentity caster, Vector3 center, float radius, float duration)
        {
            if (!listening) { listening = true; RoundEvents.Started += StopAll; RoundEvents.Ended += StopAll; }
            SasoriPuppetsRunner runner = new GameObject("MOD_SasoriPuppets").AddComponent<SasoriPuppetsRunner>();
            runner.caster = caster;
            runner.center = center;
            runner.radius = radius;
            runner.tick = Mathf.Clamp(Cfg.SasoriPuppetsTickSeconds.Value, 0.1f, 5f);
            // The end time counts from the cast, not from the first tick, so the drop delay uses
            // up part of the duration. With 10 s, ticks run from 1.2 s to 10 s.
            runner.next = Time.time + SasoriPuppetsSpell.DropSeconds;
            runner.until = Time.time + duration;
            Running.Add(runner);
        }

        private static void StopAll()
        {
            foreach (SasoriPuppetsRunner r in Running.ToArray())
                if (r != null) Destroy(r.gameObject);
            Running.Clear();
        }

        private void Update()
        {
            // Ends off the server or once time is up.
            if (!NetworkServer.active || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            next += tick;
            try
            {
                Vector3 line = center + Vector3.up * 1.2f;
                Transform casterTransform = caster != null ? caster.transform : null;
                int npcDamage = Mathf.Max(0, Cfg.SasoriPuppetsEnemyDamage.Value);
                // Every hittable monster in range with no wall between it and 1.2 m above the
                // centre is hit on each tick. It is pushed upward and never gets the first-hit
                // flag.
                if (npcDamage > 0)
                    foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
                    {
                        if (!SasoriHelpers.Hittable(npc)) continue;
                        if (Combat.BlockedByWall(line, npc.CenterPosition, casterTransform, npc.transform)) continue;
                        SasoriHelpers.Tick(npc, npcDamage, caster, false, Vector3.up);
                        hits++;
                    }
                int propDamage = Mathf.Max(0, Cfg.SasoriPuppetsPropDamage.Value);
                if (propDamage > 0)
                {
                    // Props come from a sphere 0.8 m above the centre, keeping only live,
                    // breakable ones with no wall in the way. Then up to two are picked at random
                    // without repeats.
                    List<Combat.Victim> props = new List<Combat.Victim>();
                    foreach (Combat.Victim v in Combat.GatherSphere(caster, center + Vector3.up * 0.8f, radius, false))
                        if (v.Prop != null && !v.Prop.isDestroyed && Combat.IsBreakable(v.Prop, false) &&
                            !Combat.BlockedByWall(line, v.Point, casterTransform, v.Root))
                            props.Add(v);
                    for (int i = 0; i < 2 && props.Count > 0; i++)
                    {
                        int pick = UnityEngine.Random.Range(0, props.Count);
                        Combat.Victim victim = props[pick];
                        props.RemoveAt(pick);
                        Vector3 dir = DomainHelpers.Flat(victim.Point - center);
                        // The push points flat away from the centre at strength 3. A prop right at
                        // the centre uses forward instead.
                        Combat.DamageProp(victim.Prop, propDamage, (dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward) * 3f, caster);
                        smashed++;
                    }
                }
            }
            catch (Exception e)
            {
                // An error ends the show instead of repeating every tick.
                Plugin.Log.LogError("Performance of a Hundred Puppets failed: " + e);
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Removes this runner from the list so StopAll does not visit it again.
            Running.Remove(this);
            if (NetworkServer.active)
                Plugin.Log.LogInfo($"Performance of a Hundred Puppets over ({hits} hit(s) on monsters, {smashed} object hit(s)).");
        }
    }
}
