/*
 * Lets a caster either disguise themselves as whatever is under the crosshair (Copy) or spawn
 * networked copies of an NPC or prop (Duplicate). Both spells act only on the server: each one
 * aims a ray from the caster, picks a target, and hands the timed work to a throwaway
 * MonoBehaviour (CopyRunner or BrawlRunner) that watches the clock in Update and undoes its
 * effects when destroyed. Visual and audio results reach clients through the spell's
 * RpcPlayEffect, which carries custom effect ids and packs extra values into the Quaternion
 * argument. Transmute holds the shared helpers for checking targets, looking up prefabs and
 * placing copies.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using Utilities;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Copy: take on the look of the NPC, player or object under the crosshair. The caster is hidden while
    /// it lasts; casting it again tops it up.
    /// </summary>
    public class TransCopySpell : Spell
    {
        public override bool IsInstantCast => true;

        /// <summary>
        /// Custom effect id, cast to SpellEffectType. The RPC handler below catches it before the
        /// base handler sees it.
        /// </summary>
        const int CopyEffect = 8204;

        protected override void Awake()
        {
            // Fills spellData before base.Awake runs, so the base class already has it. Later code
            // reads spellData.chargePerCast without a null check.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients stop here after the base activation. Only the server picks the target and
            // starts the disguise.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
                // The config range has a floor of 3: a configured 1 becomes 3.
                float range = Mathf.Max(3f, Cfg.CopyRange.Value);
                var hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, dir, range, 0.6f);

                // NPCs first, then players, then objects.
                NetworkIdentity what = hit.Npc != null ? hit.Npc.netIdentity
                    : hit.Player != null ? hit.Player.GetComponentInParent<Pawn>()?.netIdentity
                    : hit.Obstacle != null ? Transmute.CopyableObject(hit.Obstacle)
                    : null;

                // A ray that hits nothing copyable, or hits the caster's own identity, refunds the
                // charge instead of wasting it.
                if (what == null || what == NetworkcasterIdentity)
                {
                    // The refund is capped at MaxCharges and is at least 1. For example, 0 charges
                    // with chargePerCast 0 and MaxCharges 3 gives 1.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Copy: nothing to copy under the crosshair, charge returned.");
                    return;
                }

                // The configured duration is held between 1 and 600 seconds, so 0 becomes 1.
                float seconds = Mathf.Clamp(Cfg.CopyDuration.Value, 1f, 600f);
                // The server-side hiding starts before the RPC. A second cast only extends the
                // running timer; see CopyRunner.Begin.
                CopyRunner.Begin(casterPawn, seconds);

                // The Quaternion is used as a carrier: x holds the target's netId, y the duration
                // in seconds and z the third-person flag (1 or 0). w is unused.
                RpcPlayEffect((SpellEffectType)CopyEffect, casterPawn.transform.position,
                    new Quaternion((float)what.netId, seconds, Cfg.CopyThirdPerson.Value ? 1f : 0f, 0f));
                Plugin.Log.LogInfo($"Copy: turned into {what.name} for {seconds:0}s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Copy failed: " + ex); }
        }

        /// <summary>
        /// Runs on each client. It unpacks the values that OnSpellActivate packed into the rotation
        /// and applies the disguise to the caster's Pawn.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == CopyEffect)
            {
                var target = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (target == null) return;
                // Reads back the duration from rotation.y. x is rounded back to the netId, and z
                // above 0.5 means the third-person flag was set.
                float seconds = rotation.y;
                VoiceFx.Apply(target, -0.35f, 1f, seconds);
                Fx.Disguise(target, (uint)Mathf.RoundToInt(rotation.x), seconds, rotation.z > 0.5f, default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Keeps a copying caster hidden on the server until the copy runs out (or they die), then shows them again.</summary>
    internal class CopyRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per Pawn. Begin looks up this map to extend a running disguise rather than
        /// start a second one.
        /// </summary>
        static readonly Dictionary<Pawn, CopyRunner> Active = new Dictionary<Pawn, CopyRunner>();

        Pawn pawn;
        /// <summary>
        /// Time.time at which Update destroys the runner.
        /// </summary>
        float until;
        /// <summary>
        /// These flags record which hiding steps succeeded, so OnDestroy undoes only those.
        /// </summary>
        bool hidden;
        bool ignored;

        /// <summary>
        /// Creates a runner GameObject on the first cast. For a Pawn that already has one, it
        /// pushes `until` out to the later of the current end and now plus duration.
        /// </summary>
        public static void Begin(Pawn pawn, float duration)
        {
            // A destroyed runner compares equal to null, so a stale map entry falls through and a
            // fresh runner replaces it.
            if (Active.TryGetValue(pawn, out CopyRunner running) && running != null)
            {
                running.until = Mathf.Max(running.until, Time.time + duration);
                return;
            }
            var r = new GameObject("MOD_CopyRunner").AddComponent<CopyRunner>();
            r.pawn = pawn;
            r.until = Time.time + duration;
            Active[pawn] = r;
            try
            {
                // The Pawn is hidden under the "TransmuteCopy" key, which OnDestroy passes to
                // Show. `hidden` is set only after Hide returns without throwing.
                PlayerHide.Hide(pawn, "TransmuteCopy");
                r.hidden = true;
                if (pawn.Blackboard != null)
                {
                    // IsHidingLocks is a counter, so OnDestroy decrements it by exactly one rather
                    // than resetting it.
                    pawn.Blackboard.IsHidingLocks++;
                    r.ignored = true;
                }
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Copy: couldn't hide the player: " + ex.Message); }
        }

        /// <summary>
        /// Ends the disguise when the server stops, the Pawn is gone or dead, or the time is up.
        /// Destroying the GameObject triggers OnDestroy, which does the restoring.
        /// </summary>
        void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
                Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Removes the map entry only if it still points to this runner, so a newer runner for
            // the same Pawn keeps its entry.
            if (pawn != null && Active.TryGetValue(pawn, out CopyRunner running) && running == this)
                Active.Remove(pawn);
            if (pawn == null || !NetworkServer.active) return;
            try
            {
                if (hidden) PlayerHide.Show(pawn, "TransmuteCopy");
                // Decrements IsHidingLocks but never below zero.
                if (ignored && pawn.Blackboard != null)
                    pawn.Blackboard.IsHidingLocks = Mathf.Max(0, pawn.Blackboard.IsHidingLocks - 1);
            }
            catch { }
        }
    }

    /// <summary>Duplicate: spawns copies of the NPC or prop under the crosshair. Copies of a hostile NPC fight
    /// the original for a while; copies of any NPC vanish when that time runs out.</summary>
    public class TransDuplicateSpell : Spell
    {
        public override bool IsInstantCast => true;

        /// <summary>
        /// Three custom effect ids, each handled in this spell's RPC override.
        /// </summary>
        const int DuplicateEffect = 8205;
        const int BrawlHitEffect = 8206;
        const int VanishEffect = 8207;      // a copy's disappearance — a green flash where it was

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients return after the base activation, as in Copy. Unlike Copy, the player hit is
            // not considered here.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
                var hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, dir, Mathf.Max(3f, Cfg.DuplicateRange.Value), 0.6f);

                NetworkIdentity what = hit.Npc != null ? hit.Npc.netIdentity
                    : hit.Obstacle != null ? Transmute.CopyableObject(hit.Obstacle)
                    : null;
                // Players can't be duplicated.
                if (what != null && what.GetComponent<Pawn>() != null) what = null;

                // Resolves the spawnable prefab. A target without one, such as an NPC whose prefab
                // can't be found, refunds the charge just like an empty ray.
                NetworkIdentity prefab = what != null ? Transmute.PrefabOf(what) : null;
                if (prefab == null)
                {
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo(what == null ? "Duplicate: nothing to duplicate under the crosshair, charge returned."
                                              : $"Duplicate: '{what.name}' can't be copied, charge returned.");
                    return;
                }

                // The copy count is clamped to between 1 and 6.
                int copies = Mathf.Clamp(Cfg.DuplicateCopies.Value, 1, 6);
                NpcBehaviour original = what.GetComponent<NpcBehaviour>();
                // NPCs are placed in a ring on the navmesh; props are placed by free-space checks.
                // Either path may return fewer than `copies` if a spawn fails.
                List<NetworkIdentity> made = original != null
                    ? Transmute.SpawnNpcCopies(original, prefab, copies)
                    : Transmute.SpawnObjectCopies(what, prefab, copies);
                // If not a single copy spawned, the charge is refunded.
                if (made.Count == 0)
                {
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Duplicate: there was no room for a copy, charge returned.");
                    return;
                }
                foreach (var id in made)
                {
                    // One effect per copy. x carries the original's netId, y the copy's netId and
                    // z whether the copies are NPCs.
                    RpcPlayEffect((SpellEffectType)DuplicateEffect, id.transform.position,
                        new Quaternion((float)what.netId, (float)id.netId, original != null ? 1f : 0f, 0f));
                }

                // A hostile NPC's copies fight the original; a friendly NPC's copies just last a while.
                float seconds = Mathf.Clamp(Cfg.DuplicateBrawlSeconds.Value, 3f, 300f);
                // A hostile original gets a real fight. A friendly original is passed as null, so
                // the runner only times out and removes the copies. Prop copies get no runner and
                // stay.
                if (original != null && !Combat.IsFriendlyNpc(original))
                    BrawlRunner.Begin(this, original, made, seconds);
                else if (original != null)
                    BrawlRunner.Begin(this, null, made, seconds);

                Plugin.Log.LogInfo($"Duplicate: made {made.Count} cop{(made.Count == 1 ? "y" : "ies")} of {what.name}.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Duplicate failed: " + ex); }
        }

        /// <summary>
        /// Called by BrawlRunner on the server for each landed blow, so clients play the impact
        /// effect at that point.
        /// </summary>
        public void SvBrawlHit(Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)BrawlHitEffect, at, Quaternion.identity);
        }

        /// <summary>
        /// Called by BrawlRunner.Finish for each copy that is still active, just before it is
        /// destroyed.
        /// </summary>
        public void SvVanish(Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)VanishEffect, at, Quaternion.identity);
        }

        /// <summary>
        /// Dispatches the three custom ids on clients and passes every other effect type to the
        /// base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int e = (int)effectType;
            if (e == DuplicateEffect)
            {
                // Rounds the netIds packed as floats by OnSpellActivate back to integers.
                int what = Mathf.RoundToInt(rotation.x), copy = Mathf.RoundToInt(rotation.y);
                Fx.Duplicated((uint)what, (uint)copy, position, spellData != null ? spellData.startEvent : default(EventReference));
                return;
            }
            if (e == BrawlHitEffect) { Fx.Smack(position, spellData != null ? spellData.impactEvent : default(EventReference)); return; }
            if (e == VanishEffect) { Fx.Sparkle(position, Fx.TransmuteGreen, 1.2f); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>A lightweight "duplicate vs original" fight: each fighter is aggro'd at its nearest living opponent and lands blows when in reach; when time runs out the copies vanish.</summary>
    internal class BrawlRunner : MonoBehaviour
    {
        /// <summary>
        /// Search range pinned on each fighter while fighting. Finish checks for this exact value
        /// to know whether to restore the default ranges.
        /// </summary>
        const float OverrideSearch = 0.05f;

        TransDuplicateSpell spell;
        float until;
        float nextAggro;
        int blows;
        /// <summary>
        /// Holds the original, when it is given, plus each copy that has an NpcBehaviour.
        /// </summary>
        readonly List<Fighter> fighters = new List<Fighter>();
        bool fight;

        /// <summary>
        /// Per-NPC fight state. NextBlow is the Time.time before which the fighter can't swing.
        /// </summary>
        class Fighter
        {
            public NpcBehaviour Npc;
            public bool IsCopy;
            public NpcBehaviour Opponent;
            public float NextBlow;
        }

        /// <summary>
        /// Builds the runner and decides whether any fighting happens. A null original means the
        /// runner only waits and then removes the copies.
        /// </summary>
        public static void Begin(TransDuplicateSpell spell, NpcBehaviour original, List<NetworkIdentity> copies, float duration)
        {
            var r = new GameObject("MOD_BrawlRunner").AddComponent<BrawlRunner>();
            r.spell = spell;
            r.until = Time.time + duration;
            if (original != null) r.fighters.Add(new Fighter { Npc = original });
            foreach (var c in copies)
            {
                var n = c != null ? c.GetComponent<NpcBehaviour>() : null;
                if (n != null) r.fighters.Add(new Fighter { Npc = n, IsCopy = true });
            }
            // Fight only makes sense when the original is one of the fighters (the copies came from it).
            r.fight = original != null && r.fighters.Count >= 2;
            // Every fighter's first swing is staggered 0.8 to 1.6 seconds out, so they don't all
            // strike on the same frame.
            foreach (var f in r.fighters)
            {
                f.NextBlow = Time.time + UnityEngine.Random.Range(0.8f, 1.6f);
                if (r.fight)
                {
                    // Search ranges are pinned only when a fight will happen. Errors from the
                    // targeting component are swallowed.
                    try { if (f.Npc.targeting != null) f.Npc.targeting.SetOverrideRanges(OverrideSearch, 60f); } catch { }
                }
            }
            // Opponents are paired straight away, so the first Update already has targets.
            if (r.fight) r.PairTargets();
        }

        /// <summary>
        /// A fighter counts as alive only when it exists, isn't killed and is active in the
        /// hierarchy.
        /// </summary>
        bool Alive(NpcBehaviour n) => n != null && !n.IsKilled && n.gameObject.activeInHierarchy;

        /// <summary>
        /// Each living fighter keeps its current opponent while that opponent lives. Otherwise it
        /// takes the nearest other living fighter, copy or original, by squared distance. A lone
        /// survivor gets a null opponent.
        /// </summary>
        void PairTargets()
        {
            var alive = fighters.FindAll(f => Alive(f.Npc));
            foreach (var f in alive)
            {
                // The check f.Opponent != f.Npc stops a fighter from keeping itself as an
                // opponent.
                if (Alive(f.Opponent) && f.Opponent != f.Npc) continue;
                NpcBehaviour best = null;
                float bestD = float.MaxValue;
                foreach (var o in alive)
                {
                    if (o == f) continue;
                    float dd = (o.Npc.transform.position - f.Npc.transform.position).sqrMagnitude;
                    if (dd < bestD) { bestD = dd; best = o.Npc; }
                }
                f.Opponent = best;
            }
        }

        /// <summary>
        /// Order matters here: server shutdown kills the runner at once, then the timeout runs
        /// Finish. Only then, and only if fighting, come re-aggro and blows.
        /// </summary>
        void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            // Finish runs even when `fight` is false. This is how a friendly NPC's copies are
            // removed after the duration.
            if (Time.time >= until) { Finish(); return; }

            if (!fight) return;

            try
            {
                int alive = 0;
                foreach (var f in fighters) if (Alive(f.Npc)) alive++;
                // Ends the brawl early when at most one fighter is left. The opponent check
                // requires that pairing has taken place.
                if (alive <= 1 && fighters.Exists(f => f.Opponent != null)) { Finish(); return; }

                // Keep them aggro'd at one another (and their search ranges pinned).
                if (Time.time >= nextAggro)
                {
                    // Re-aggro happens every 0.5 seconds rather than every frame.
                    nextAggro = Time.time + 0.5f;
                    PairTargets();
                    foreach (var f in fighters)
                    {
                        if (!Alive(f.Npc) || !Alive(f.Opponent)) continue;
                        // The range is pinned again only when it has drifted above 0.1, meaning
                        // something reset it.
                        try { if (f.Npc.targeting != null && f.Npc.targeting._searchRange > 0.1f) f.Npc.targeting.SetOverrideRanges(OverrideSearch, 60f); }
                        catch { }
                        f.Npc.OnAggro(f.Opponent.netIdentity);
                    }
                }

                // The swing itself, when in reach: the opponent is hit and knocked back, and objects near the
                // contact get smashed.
                foreach (var f in fighters)
                {
                    if (!Alive(f.Npc) || !Alive(f.Opponent) || Time.time < f.NextBlow) continue;
                    Vector3 me = f.Npc.CenterPosition, victim = f.Opponent.CenterPosition;
                    // Reach grows with the larger of the two X scales. At scale 1 it is 2.4 + 0.4
                    // = 2.8, compared as a squared distance of 7.84.
                    float reach = 2.4f + 0.4f * Mathf.Max(f.Npc.transform.lossyScale.x, f.Opponent.transform.lossyScale.x);
                    if ((victim - me).sqrMagnitude > reach * reach) continue;

                    f.NextBlow = Time.time + UnityEngine.Random.Range(1.0f, 1.6f);
                    // Knockback points horizontally away from the attacker and is tilted up by
                    // 0.25 before normalising. Straight ahead gives roughly (0, 0.24, 0.97).
                    Vector3 away = DomainHelpers.Flat(victim - me);
                    away = away.normalized + Vector3.up * 0.25f;
                    Vector3 dir = away.normalized;
                    const float knockback = 6f;
                    // Negative configured damage is treated as 0.
                    int dmg = Mathf.Max(0, Cfg.DuplicateBrawlDamage.Value);
                    Combat.HitNpc(f.Opponent, dmg, dir, knockback, f.Npc.netIdentity);
                    // Objects within 1.3 of the point 70% of the way to the victim take double
                    // damage. The hit effect plays at 60%.
                    Combat.SmashObjects(f.Npc.netIdentity, Vector3.Lerp(me, victim, 0.7f), 1.3f, dmg * 2, knockback);

                    blows++;
                    if (spell != null) spell.SvBrawlHit(Vector3.Lerp(me, victim, 0.6f));
                }
            }
            catch (Exception ex) { Plugin.Log.LogError("Duplicate brawl failed: " + ex); Finish(); }
        }

        /// <summary>
        /// Restores the targeting ranges and removes each copy over the network. Clearing
        /// `fighters` before Destroy makes the OnDestroy call to Finish a no-op.
        /// </summary>
        void Finish()
        {
            foreach (var f in fighters)
            {
                if (f.Npc == null) continue; // already gone
                try
                {
                    // Ranges are reset only if they still hold the pinned value, so a range
                    // changed by something else is left alone.
                    if (f.Npc.targeting != null && Mathf.Abs(f.Npc.targeting._searchRange - OverrideSearch) < 0.001f)
                        f.Npc.targeting.SetDefaultRanges();
                }
                catch { }
                // The original is never destroyed; only copies are. The vanish flash is skipped
                // for copies that are already inactive.
                if (f.IsCopy && NetworkServer.active)
                {
                    if (spell != null && f.Npc.gameObject.activeInHierarchy) spell.SvVanish(f.Npc.CenterPosition);
                    try { NetworkServer.Destroy(f.Npc.gameObject); } catch { }
                }
            }
            Plugin.Log.LogInfo($"Duplicate brawl over ({blows} blow(s) landed).");
            fighters.Clear();
            Destroy(gameObject);
        }

        /// <summary>
        /// Covers destruction by any other path, such as scene unload, so copies are still removed
        /// while fighters remain.
        /// </summary>
        void OnDestroy() { if (fighters.Count > 0 && NetworkServer.active) Finish(); }
    }

    /// <summary>What a Duplicate is made from, and the copies of it.</summary>
    internal static class Transmute
    {
        /// <summary>The object the crosshair ray hit, as something we can copy (NPCs and loose props), or null.</summary>
        public static NetworkIdentity CopyableObject(Collider col)
        {
            // The checks run in order: no identity or a player returns null; any NPC is accepted;
            // a puppet prop must be Loose; anything else needs a destroyable-prop component, a
            // Rigidbody or a puppet prop, and must not already be destroyed.
            if (col == null) return null;
            var id = col.GetComponentInParent<NetworkIdentity>();
            if (id == null || id.GetComponent<Pawn>() != null) return null;                       // players are not copyable objects
            if (id.GetComponent<NpcBehaviour>() != null) return id;
            var prop = id.GetComponent<NetworkPuppetProp>();
            if (prop != null && prop.CurrentState.state != PropState.Loose) return null;        // not loose
            // A plain networked object with no physics or prop component is rejected.
            if (id.GetComponent<NetworkPhysicsPropDestroy>() == null && id.GetComponent<Rigidbody>() == null && prop == null) return null;
            var destroy = id.GetComponent<NetworkPhysicsPropDestroy>();
            if (destroy != null && destroy.isDestroyed) return null;
            return id;
        }

        /// <summary>The Mirror prefab a live NPC or prop instance was made from.</summary>
        public static NetworkIdentity PrefabOf(NetworkIdentity id)
        {
            // Tries the asset-id lookup first, then falls back to matching the instance name
            // against the network manager's spawnPrefabs.
            if (id == null) return null;
            try
            {
                // An assetId of 0 is skipped and goes on to the name match.
                if (id.assetId != 0 && GameManager.Instance != null && GameManager.Instance.TryGetNetworkPrefabFromAssetId(id.assetId, out NetworkIdentity byAsset) && byAsset != null)
                    return byAsset;

                // Strips Unity's instance suffix, so "Crate(Clone)" is matched as "Crate". The
                // comparison is ordinal and case-sensitive.
                string want = id.gameObject.name.Replace("(Clone)", "").Trim();
                if (Service.Get<YapNetworkManager>(out var net))
                    foreach (var g in net.spawnPrefabs)
                    {
                        if (g == null || !string.Equals(g.name, want, StringComparison.Ordinal)) continue;
                        var gid = g.GetComponent<NetworkIdentity>();
                        if (gid != null) return gid;
                    }
            }
            catch (Exception ex) { Plugin.Log.LogWarning($"Duplicate: couldn't find what {id.name} was made from: {ex.Message}"); }
            return null;
        }

        /// <summary>Spawns `count` NPCs of the same prefab in a ring around the original, on the navmesh.</summary>
        public static List<NetworkIdentity> SpawnNpcCopies(NpcBehaviour npc, NetworkIdentity prefab, int count)
        {
            // Copies whose spawn returns no NetworkIdentity are skipped, so the list can be
            // shorter than count.
            var made = new List<NetworkIdentity>();
            Vector3 where = npc.transform.position;
            // The ring radius grows with scale. At X scale 1 it is 1.8 + 0.6 = 2.4.
            float ring = 1.8f + npc.transform.lossyScale.x * 0.6f;
            float start = UnityEngine.Random.value * 360f;
            for (int i = 0; i < count; i++)
            {
                // Copies are spaced evenly from a random start angle. With count 3 they sit 120°
                // apart.
                Vector3 offset = Quaternion.Euler(0f, start + i * 360f / count, 0f) * Vector3.forward * ring;
                Vector3 at = Utility.FindPointNavMesh(where + offset, 3f);
                // If the navmesh point snapped to within 0.5 of the original (squared 0.25), it
                // retries 1.6 times farther out with a wider search radius of 4.
                if ((at - where).sqrMagnitude < 0.25f) at = Utility.FindPointNavMesh(where + offset * 1.6f, 4f);
                // Each copy faces the original. If they are at the same flat position, it takes
                // the original's forward instead, since LookRotation needs a non-zero direction.
                var rot = Quaternion.LookRotation(DomainHelpers.Flat(where - at).sqrMagnitude > 1e-4f ? DomainHelpers.Flat(where - at) : npc.transform.forward);
                GameObject go = GameManager.SpawnNetworkPrefab(prefab, at, rot, npc.transform.localScale, true);
                var cid = go != null ? go.GetComponent<NetworkIdentity>() : null;
                // Only spawns that have a NetworkIdentity are kept.
                if (cid == null) continue;
                var nb = go.GetComponent<NpcBehaviour>();
                if (nb != null) nb.npcKillScore = 0;                                            // copies give no kill score

                made.Add(cid);
            }
            return made;
        }

        /// <summary>Props are spawned in free spots around the original, or stacked above it when there's no room.</summary>
        public static List<NetworkIdentity> SpawnObjectCopies(NetworkIdentity target, NetworkIdentity prefab, int count)
        {
            var made = new List<NetworkIdentity>();
            Bounds b = BoundsOf(target.gameObject);
            Vector3 size = b.size;
            // Spot spacing is the wider horizontal extent plus 0.25. A 1×1 prop gives 1.25.
            float step = Mathf.Max(size.x, size.z) + 0.25f;
            Vector3 c = b.center;

            var used = new List<Vector3>();
            for (int i = 0; i < count; i++)
            {
                Vector3? spot = null;
                for (int ring = 0; ring < 12 && spot == null; ring++)
                {
                    // ring / 6 is integer division. Tries 0–5 use radius step and tries 6–11 use
                    // 2×step, at angles ring×60° offset by i×25° for each copy.
                    float radius = step * (1 + ring / 6);
                    Vector3 at = c + Quaternion.Euler(0f, ring * 60f + i * 25f, 0f) * Vector3.right * radius + Vector3.up * 0.06f;
                    // Skips any candidate closer than about 0.89×step to a spot already taken by
                    // an earlier copy.
                    if (used.Exists(p => (p - at).sqrMagnitude < step * step * 0.8f)) continue;
                    // A spot is accepted only if a box of 45% of the prop's size overlaps no
                    // non-trigger collider and no wall stands between the centre and the spot.
                    if (!Physics.CheckBox(at, size * 0.45f, target.transform.rotation, ~0, QueryTriggerInteraction.Ignore) && !Combat.BlockedByWall(c, at, null, target.transform)) spot = at;
                }
                // After 12 failed tries the copy is stacked above the centre, one prop-height plus
                // 0.1 higher for each copy index.
                if (spot == null) spot = c + Vector3.up * (size.y + 0.1f) * (i + 1);
                used.Add(spot.Value);

                // Spots are computed around the bounds centre, then shifted to the transform
                // position, since pivot and centre can differ.
                Vector3 pos = target.transform.position + (spot.Value - c);
                GameObject go = GameManager.SpawnNetworkPrefab(prefab, pos, target.transform.rotation, target.transform.lossyScale, true);
                var cid = go != null ? go.GetComponent<NetworkIdentity>() : null;
                if (cid == null) continue;
                made.Add(cid);
            }
            return made;
        }

        /// <summary>
        /// Unions the enabled non-trigger colliders. With none, it uses enabled renderers. With
        /// neither, it returns a 0.3 cube at the object's position.
        /// </summary>
        public static Bounds BoundsOf(GameObject go)
        {
            bool any = false;
            Bounds b = new Bounds(go.transform.position, Vector3.one * 0.3f);
            foreach (var col in go.GetComponentsInChildren<Collider>())
            {
                if (col == null || col.isTrigger || !col.enabled) continue;
                if (!any) { b = col.bounds; any = true; } else b.Encapsulate(col.bounds);
            }
            if (!any)
                foreach (var r in go.GetComponentsInChildren<Renderer>())
                {
                    if (r == null || !r.enabled) continue;
                    if (!any) { b = r.bounds; any = true; } else b.Encapsulate(r.bounds);
                }
            return b;
        }
    }
}
