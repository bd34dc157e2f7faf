using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using FMOD.Studio;
using YAPYAP;

namespace JujutsuWand {
        // ---------------------------------------------------------------------------------
        // Nami — Mirage Tempo: the caster hides while copies of them walk off in different
        // directions, and nearby monsters give chase to the nearest copy.
        //
        // Each copy is given hurtbox invulnerability up front, so a hit that lands on it
        // does nothing. Every so often each monster near the caster is made to aggro on
        // the copy closest to it within the lure range.
        // ---------------------------------------------------------------------------------
        internal class NamiMirageRunner : MonoBehaviour {
            /// <summary>
            /// Filled in step with goals, so copies[i] and goals[i] belong to the same copy.
            /// </summary>
            readonly List<Pawn> copies = new List<Pawn>();
            readonly List<GameObject> goals = new List<GameObject>();

            public const string Key = "NamiMirage";
            /// <summary>
            /// One entry per caster. A later Begin for the same caster overwrites the entry, and
            /// the older runner then leaves it alone when it is destroyed.
            /// </summary>
            static readonly Dictionary<Pawn, NamiMirageRunner> Active = new Dictionary<Pawn, NamiMirageRunner>();

            NamiMirageSpell spell;
            Pawn caster;
            uint casterId;
            float until;
            float lure;
            float nextLure;

            /// <summary>
            /// Null for a null pawn, a caster with no runner, or a runner whose object has already
            /// been destroyed (Unity's null check).
            /// </summary>
            public static NamiMirageRunner For(Pawn p) {
                NamiMirageRunner r;
                return p != null && Active.TryGetValue(p, out r) && r != null ? r : null;
            }

            /// <summary>
            /// Copies are spread evenly from a random heading. With 3 copies they sit 120° apart.
            /// With 0 copies the caster is still hidden, but nothing lures, because Update skips
            /// the lure step when the list is empty.
            /// </summary>
            public static void Begin(NamiMirageSpell spell, Pawn caster, NetworkIdentity casterIdentity,
                                     float seconds, int copies, float lure) {
                var go = new GameObject("MOD_NamiMirage");
                var r = go.AddComponent<NamiMirageRunner>();
                r.spell = spell;
                r.caster = caster;
                r.casterId = caster.netId;
                r.until = Time.time + seconds;
                r.lure = lure;
                Active[caster] = r;

                // Hidden under Key, and shown again under the same Key in OnDestroy, so the two
                // calls must stay paired.
                PlayerHide.Hide(caster, Key);

                Vector3 at = caster.transform.position;
                float heading = UnityEngine.Random.Range(0f, 360f);
                for (int i = 0; i < copies; i++) {
                    // Spread evenly around the casting spot, a step or so away — close
                    // enough to read as the caster, apart enough to be separate targets.
                    Vector3 direction = Quaternion.Euler(0f, heading + i * (360f / Mathf.Max(1, copies)), 0f) * Vector3.forward;
                    Vector3 spot = at + direction * 0.7f;
                    Vector3 grounded;
                    // If no floor is found within 1.2m, the unsnapped spot is used as it is.
                    if (Decoys.OnFloor(spot, 1.2f, out grounded)) spot = grounded;

                    Pawn copy = Decoys.Spawn(spot, Quaternion.LookRotation(direction), casterIdentity, spell, 0f);
                    // A failed spawn ends the loop, so fewer copies than asked for may exist. The
                    // log reports the real count.
                    if (copy == null) break;

                    // Invulnerable, so a hit that does land simply does nothing.
                    try { if (copy.Hurtbox != null) copy.Hurtbox.SvIncreaseInvulnerableLocks(); } catch (Exception) { }

                    // Walk it somewhere open: 9-15m out, stopping a little short of
                    // anything in the way, then snapped to the floor.
                    float length = UnityEngine.Random.Range(9f, 15f);
                    // Measured from 1m above the casting spot with a 0.3m probe, ignoring the
                    // caster's own colliders.
                    float open = Combat.FreeDistance(at + Vector3.up * 1f, direction, length, 0.3f, caster.transform);
                    // Stops 0.5m short of the obstacle but never closer than 2m. For example, 12m
                    // free gives 11.5m, and 1m free still gives 2m.
                    Vector3 goal = at + direction * Mathf.Max(2f, open - 0.5f);
                    Vector3 onFloor;
                    if (Decoys.OnFloor(goal, 4f, out onFloor)) goal = onFloor;

                    GameObject anchor = new GameObject("MOD_NamiMirageGoal");
                    anchor.transform.position = goal;
                    Decoys.Send(copy, anchor.transform, true);

                    r.copies.Add(copy);
                    r.goals.Add(anchor);
                }

                // Unsubscribed in OnDestroy. Otherwise the static events would keep calling a
                // destroyed runner.
                RoundEvents.Started += r.Stop;
                RoundEvents.Ended += r.Stop;
                Plugin.Log.LogInfo(string.Format("Mirage Tempo: hidden for {0:0}s with {1} mirage(s).", seconds, r.copies.Count));
            }

            /// <summary>
            /// Unity's null check makes a Stop that arrives after destruction do nothing.
            /// </summary>
            void Stop() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

            void Update() {
                // Off the server, or once the caster dies or time runs out, the runner ends and
                // OnDestroy undoes everything.
                if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until) {
                    UnityEngine.Object.Destroy(gameObject);
                    return;
                }
                if (Time.time < nextLure || copies.Count == 0) return;
                // Luring happens at most every 0.8s, not every frame.
                nextLure = Time.time + 0.8f;

                try {
                    // Monsters are searched around the caster, not around the copies. The extra
                    // 10m reaches monsters near copies that have walked off.
                    foreach (NpcBehaviour npc in Combat.FindEnemies(caster.transform.position, lure + 10f)) {
                        if (npc == null || npc.IsKilled || Combat.IsPlayerControlled(npc)) continue;
                        // The copy nearest this monster, within the lure range, is the one it chases.
                        Pawn best = null;
                        // Starting from lure² means a copy farther than the lure range is never
                        // picked. A monster with no copy in range keeps its current aggro.
                        float bestDist = lure * lure;
                        for (int i = 0; i < copies.Count; i++) {
                            Pawn copy = copies[i];
                            if (copy == null) continue;
                            float d = (copy.transform.position - npc.transform.position).sqrMagnitude;
                            if (d < bestDist) { bestDist = d; best = copy; }
                        }
                        if (best != null) npc.OnAggro(best.netIdentity);
                    }
                } catch (Exception x) { Plugin.Log.LogWarning("Mirage Tempo lure: " + x.Message); }
            }

            /// <summary>
            /// Order matters: unregister, show the caster, drop the anchors, then remove the copies
            /// and flash.
            /// </summary>
            void OnDestroy() {
                RoundEvents.Started -= Stop;
                RoundEvents.Ended -= Stop;

                NamiMirageRunner current;
                // Removes the entry only if it is still this runner, so a newer runner for the
                // same caster stays registered.
                if (caster != null && Active.TryGetValue(caster, out current) && current == this) Active.Remove(caster);

                // Unhide the caster before the copies go.
                if (caster != null) PlayerHide.Show(caster, Key);

                foreach (GameObject anchor in goals) if (anchor != null) UnityEngine.Object.Destroy(anchor);

                // The anchors and the unhide happen on any machine. Removing the copies and
                // sending the effects happens on the server only.
                if (!NetworkServer.active) return;
                for (int i = 0; i < copies.Count; i++) {
                    Pawn copy = copies[i];
                    if (copy == null) continue;
                    // The rotation carries data rather than a turn. Copies send all zeros, while
                    // the caster's flash puts the netId in x and 1 in y.
                    if (spell != null) spell.Send(Fx.NamiMirageEndCode, copy.transform.position, new Quaternion(0f, 0f, 0f, 0f));
                    Decoys.Remove(copy);
                }

                // A flash where the caster really stands.
                if (spell != null && caster != null) spell.Send(Fx.NamiMirageEndCode, caster.transform.position, new Quaternion(casterId, 1f, 0f, 0f));
            }
        }

    // ---------------------------------------------------------------------------------
    // Nami — Navigator: point out the route to the nearest way out for the caster.
    // The route comes from ExitRoute and is marked from a few metres ahead of the caster
    // along it, refreshed while the spell lasts.
    // ---------------------------------------------------------------------------------
    public class NamiNavigatorSpell : OnePieceSpell {
        /// <summary>
        /// Server only, and a caster is required.
        /// </summary>
        public override void OnSpellActivate() {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try {
                float seconds = Mathf.Clamp(Cfg.NamiNavigatorSeconds.Value, 2f, 120f);
                Vector3 first;
                ExitRoute.Kind kind;
                // The route is tried once before starting, so an unreachable exit refunds the
                // charge instead of running an empty spell.
                if (!NamiNavigatorRunner.Next(casterPawn, out first, out kind)) {
                    Refund("Navigator", "no way to the exit could be found");
                    return;
                }
                NamiNavigatorRunner.Begin(this, casterPawn, seconds);
                // z = 1 makes Play sound once. Refreshes send z = 0, so they stay silent.
                Send(Fx.NamiNavigatorCode, first, new Quaternion(casterPawn.netId, seconds, 1f, 0f));
                Plugin.Log.LogInfo(string.Format("Navigator: pointing the way to the exit ({0}) for {1:0}s.", kind, seconds));
            } catch (Exception e) { Plugin.Log.LogError("Navigator failed: " + e); }
        }

        /// <summary>
        /// Only code 20105 is handled. It counts as handled even when the caster can't be resolved,
        /// and then nothing is drawn.
        /// </summary>
        protected override bool Play(int code, Vector3 position, Quaternion data) {
            if (code != Fx.NamiNavigatorCode) return false;
            Pawn caster = Named(data.x);
            if (caster == null) return true;
            Fx.NamiCompass(caster, position, data.y);
            if (data.z > 0.5f) Sound(caster.transform.position, false);
            return true;
        }
    }

        // Keeps the way out marked while it lasts: once a second the route is worked out
        // again from where the caster now stands and the marker moves along with them.
        internal class NamiNavigatorRunner : MonoBehaviour {
            NamiNavigatorSpell spell;
            Pawn caster;
            float until;
            float next;

            public static void Begin(NamiNavigatorSpell spell, Pawn caster, float seconds) {
                var go = new GameObject("MOD_NamiNavigator");
                var r = go.AddComponent<NamiNavigatorRunner>();
                r.spell = spell;
                r.caster = caster;
                r.until = Time.time + seconds;
                // The first refresh comes a second in, since activation already sent the first
                // marker.
                r.next = Time.time + 1f;
                RoundEvents.Started += r.Stop;
                RoundEvents.Ended += r.Stop;
            }

            // The point on the exit route a fixed distance ahead of the caster, measured
            // along the route's corners, with how the route was found. If the route is
            // shorter than that, the last corner. False when no route was found.
            public static bool Next(Pawn caster, out Vector3 point, out ExitRoute.Kind kind) {
                point = Vector3.zero;
                Vector3[] corners;
                kind = ExitRoute.Find(caster.transform, out corners);
                // When this returns false, point stays Vector3.zero.
                if (kind == ExitRoute.Kind.None || corners == null || corners.Length == 0) return false;
                const float Lookahead = 6f;
                float remaining = Lookahead;
                Vector3 from = caster.transform.position;
                for (int i = 0; i < corners.Length; i++) {
                    float leg = Vector3.Distance(from, corners[i]);
                    if (leg >= remaining) {
                        // The crossing point on this leg.
                        point = Vector3.Lerp(from, corners[i], remaining / Mathf.Max(0.01f, leg));
                        return true;
                    }
                    remaining -= leg;
                    from = corners[i];
                }
                // Shorter than the lookahead: point at the end of the route.
                point = corners[corners.Length - 1];
                return true;
            }

            void Stop() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

            void Update() {
                if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until) {
                    UnityEngine.Object.Destroy(gameObject);
                    return;
                }
                // Once a second is plenty — this is a route, not a fight.
                if (Time.time < next) return;
                next = Time.time + 1f;
                try {
                    Vector3 point;
                    ExitRoute.Kind kind;
                    // A failed refresh sends nothing this tick. The next try comes a second later.
                    if (Next(caster, out point, out kind) && spell != null)
                        spell.Send(Fx.NamiNavigatorCode, point, new Quaternion(caster.netId, until - Time.time, 0f, 0f));
                } catch (Exception e) { Plugin.Log.LogWarning("Navigator update: " + e.Message); }
            }

            void OnDestroy() {
                RoundEvents.Started -= Stop;
                RoundEvents.Ended -= Stop;
            }
        }

    // ---------------------------------------------------------------------------------
    // Nami — Zeus Breeze Tempo: a thundercloud rides above the caster and, at intervals,
    // strikes the nearest monster it can see.
    // ---------------------------------------------------------------------------------
    public class NamiZeusSpell : OnePieceSpell {
        public override void OnSpellActivate() {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try {
                float seconds = Mathf.Clamp(Cfg.NamiZeusSeconds.Value, 2f, 120f);
                // The caster's identity is kept for attributing the strikes.
                NamiZeusRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds);
                Send(Fx.NamiZeusCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Zeus Breeze Tempo for {0:0}s.", seconds));
            } catch (Exception e) { Plugin.Log.LogError("Zeus Breeze Tempo failed: " + e); }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data) {
            if (code == Fx.NamiZeusCode) {
                Pawn caster = Named(data.x);
                if (caster != null) Fx.NamiZeusCloud(caster, data.y);
                // The sound plays even if the caster can't be resolved.
                Sound(position, false);
                return true;
            }
            if (code == Fx.NamiZeusZapCode) {
                Pawn caster = Named(data.x);
                Fx.NamiZeusZap(caster, position);
                Sound(position, true);
                return true;
            }
            return false;
        }
    }

        internal class NamiZeusRunner : MonoBehaviour {
            public const float CloudHeight = 3f;

            NamiZeusSpell spell;
            Pawn caster;
            NetworkIdentity casterId;
            float until;
            float next;

            public static void Begin(NamiZeusSpell spell, Pawn caster, NetworkIdentity casterId, float seconds) {
                var go = new GameObject("MOD_NamiZeus");
                var r = go.AddComponent<NamiZeusRunner>();
                r.spell = spell;
                r.caster = caster;
                r.casterId = casterId;
                r.until = Time.time + seconds;
                // The first strike comes a second after casting.
                r.next = Time.time + 1f;
                RoundEvents.Started += r.Stop;
                RoundEvents.Ended += r.Stop;
            }

            void Stop() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

            void Update() {
                if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until) {
                    UnityEngine.Object.Destroy(gameObject);
                    return;
                }
                if (Time.time < next) return;
                // The interval is read on every strike, so a config change takes effect at once.
                // It is set before the search, so a tick with no target still waits a full
                // interval.
                next = Time.time + Mathf.Clamp(Cfg.NamiZeusInterval.Value, 0.3f, 10f);

                try {
                    Vector3 head = caster.transform.position;
                    // The cloud rides just above the caster's head, clamped so it never
                    // drifts into a ceiling. Low rooms still get a cloud: it sits as high
                    // as the room allows, with a minimum of about 2m.
                    float height = Mathf.Clamp(
                        Combat.HeadroomAbove(head + Vector3.up * 1.8f, caster.transform, CloudHeight) + 1.5f,
                        2f, 4.5f);
                    // Probe from 1.8m up, capped at CloudHeight. An open ceiling gives 3 + 1.5 =
                    // 4.5m, 1m of headroom gives 2.5m, and none gives 1.5m, raised to 2m.
                    Vector3 origin = head + Vector3.up * height;

                    // Reach 2-40m around the caster; the nearest monster with no wall
                    // between it and the cloud is struck.
                    float reach = Mathf.Clamp(Cfg.NamiZeusReach.Value, 2f, 40f);
                    NpcBehaviour best = null;
                    float bestDist = float.MaxValue;
                    // Distance is measured from the caster's feet, but sight is checked from the
                    // cloud to the monster's centre.
                    foreach (NpcBehaviour npc in OnePieceKit.Monsters(head, reach)) {
                        if (Combat.BlockedByWall(origin, npc.CenterPosition, caster.transform, npc.transform)) continue;
                        float d = (npc.transform.position - head).sqrMagnitude;
                        if (d < bestDist) { bestDist = d; best = npc; }
                    }
                    if (best == null) return;

                    // Damage is never negative. Knockback points away from the caster, tilted up
                    // by 0.3, and is credited to the caster's identity.
                    OnePieceKit.Hit(best, Mathf.Max(0, Cfg.NamiZeusEnemyDamage.Value),
                               (best.transform.position - head).normalized + Vector3.up * 0.3f, 6f, casterId, true);
                    // The zap is drawn at the monster's centre, not at its feet.
                    if (spell != null) spell.Send(Fx.NamiZeusZapCode, best.CenterPosition, new Quaternion(caster.netId, 0f, 0f, 0f));
                } catch (Exception e) { Plugin.Log.LogWarning("Zeus Breeze Tempo strike: " + e.Message); }
            }

            void OnDestroy() {
                RoundEvents.Started -= Stop;
                RoundEvents.Ended -= Stop;
            }
        }
}
