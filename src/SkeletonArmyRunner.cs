using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Runner for the "Raise Dead" spell (owned by ShadowRaiseDeadSpell).
    ///
    /// Portals open in a fan in front of the caster, and a decoy skeleton rises from each.
    /// Every half second each skeleton picks the nearest enemy, spreading out over the
    /// marks. Without an enemy it picks a breakable prop, and without a prop it follows
    /// the caster. It swings at arm's length. A skeleton crumbles after
    /// Cfg.RaiseDeadHitsToBreak landed hits, when its health runs low, or when it dies.
    /// The army ends when none are left standing or when Cfg.RaiseDeadDuration runs out.
    /// </summary>
    internal class SkeletonArmyRunner : MonoBehaviour
    {
        const float OpenTime = 0.7f;                    // portals brighten over this (sync'd)
        const float RiseTime = 1.2f;                    // rise-from-the-ground tween (sync'd)

        ShadowRaiseDeadSpell spell;
        Pawn caster;
        NetworkIdentity casterId;
        readonly List<Skeleton> skeletons = new List<Skeleton>();
        float spawnAt, readyAt, until;
        bool spawned;
        float nextThink;
        int blows;

        class Skeleton
        {
            public Vector3 Spot;            // floor point the portal sits on
            public Pawn Pawn;               // decoy
            public NpcBehaviour Target;     // enemy mark (null → prop or caster)
            public NetworkPhysicsPropDestroy Prop;  // prop being broken
            public float NextBlow;
            public int Hits;
            public bool WasHit;
            public System.Action OnHit;     // the Hurtbox.HitEvent handler (sets WasHit)
            public bool Gone;               // has crumbled
        }

        /// <summary>
        /// Opens the portals and returns how many opened (0 when none found a spot).
        /// </summary>
        public static int Begin(ShadowRaiseDeadSpell spell, Pawn caster, NetworkIdentity casterId)
        {
            int count = Mathf.Clamp(Cfg.RaiseDeadCount.Value, 1, 8);

            PokeAim.Get(caster, out _, out Vector3 dir);
            Vector3 away = dir.Flat();
            if (away.sqrMagnitude < 0.0001f) away = caster.transform.forward.Flat();
            away.Normalize();

            // one portal per direction in a fan, nearer if the farther spot is blocked
            var spots = new List<Vector3>();
            for (int i = 0; i < count; i++)
            {
                // The fan spans -70° to +70°; with 3 portals the angles are -70°, 0° and 70°.
                float ang = count == 1 ? 0f : Mathf.Lerp(-70f, 70f, i / (float)(count - 1));
                Vector3 want = Quaternion.Euler(0f, ang, 0f) * away;
                // Try the farthest spot first and step nearer when the line from the caster's
                // chest is blocked or no floor is found.
                foreach (float dist in new[] { 3.2f, 2.4f, 1.6f })
                {
                    Vector3 p = caster.transform.position + want * dist;
                    if (Combat.BlockedByWall(caster.transform.position + Vector3.up, p + Vector3.up, caster.transform, null))
                        continue;
                    // Spots within 1.2 m of one already taken are dropped, so fewer portals than
                    // count may open.
                    if (Decoys.OnFloor(p, 1.5f, out Vector3 spot) && !spots.Exists(s => (s - spot).sqrMagnitude < 1.2f * 1.2f))
                    { spots.Add(spot); break; }
                }
            }
            if (spots.Count == 0) return 0;

            var runner = new GameObject("MOD_SkeletonArmy").AddComponent<SkeletonArmyRunner>();
            runner.spell = spell; runner.caster = caster; runner.casterId = casterId;
            runner.spawnAt = Time.time + OpenTime;
            runner.readyAt = runner.spawnAt + RiseTime;
            // The duration is counted from readyAt, so the open and rise times never eat into the
            // fighting time.
            runner.until = runner.readyAt + Mathf.Clamp(Cfg.RaiseDeadDuration.Value, 3f, 300f);
            foreach (var spot in spots)
            {
                runner.skeletons.Add(new Skeleton { Spot = spot });
                spell.SvHelperSpot(spot, OpenTime);
            }
            Plugin.Log.LogInfo($"Raise Dead: {spots.Count} portal(s) opening.");
            return spots.Count;
        }

        void Update()
        {
            // On a client, or once the spell is gone, the runner removes itself; OnDestroy only
            // cleans up skeletons on the server.
            if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }
            try
            {
                // Until the portals finish opening nothing else runs; Raise happens once, and its
                // first frame returns without ticking.
                if (!spawned) { if (Time.time >= spawnAt) Raise(); return; }

                // count the skeletons still standing
                bool someStanding = false;
                foreach (var s in skeletons)
                {
                    if (s.Gone) continue;
                    if (s.Pawn == null || s.Pawn.IsDead) { Crumble(s); continue; }
                    if (s.WasHit)
                    {
                        // Several hits landing in one frame set the flag once, so they count as
                        // one hit toward Cfg.RaiseDeadHitsToBreak.
                        s.WasHit = false;
                        s.Hits++;
                        // enough landed hits, or low health, breaks it
                        if (s.Hits >= Mathf.Max(1, Cfg.RaiseDeadHitsToBreak.Value) ||
                            (s.Pawn.Hurtbox != null && s.Pawn.Hurtbox.Health <= 35)) { Crumble(s); continue; }
                    }
                    someStanding = true;
                }
                // Checked before readyAt, so an army whose skeletons all failed to spawn or died
                // while rising ends at once.
                if (!someStanding || Time.time >= until) { Destroy(gameObject); return; }
                // Skeletons still rising only get the crumble checks above; they neither think nor
                // swing until the rise tween ends.
                if (Time.time < readyAt) return; // portal open, it rises from the ground

                if (Time.time >= nextThink) { nextThink = Time.time + 0.5f; Think(); }
                Fight();
            }
            catch (Exception e) { Plugin.Log.LogError("Raise Dead failed: " + e); Destroy(gameObject); }
        }

        /// <summary>Spawns one decoy per portal, facing away from the caster, hooks its
        /// hurtbox hits and lets it rise from the ground (SvSkeleton).</summary>
        void Raise()
        {
            spawned = true;
            // Time left from the spawn moment, which includes the rise; SvSkeleton gets it as the
            // skeleton's lifetime.
            float left = until - Time.time;
            foreach (var s in skeletons)
            {
                Vector3 away = caster != null ? (s.Spot - caster.transform.position).Flat() : Vector3.forward;
                if (away.sqrMagnitude < 0.0001f) away = Vector3.forward;
                var pawn = Decoys.Spawn(s.Spot, Quaternion.LookRotation(away), casterId, spell, 0f);
                // A skeleton that failed to spawn is marked Gone, so it never counts as standing.
                if (pawn == null) { s.Gone = true; continue; }
                s.Pawn = pawn;
                if (pawn.Hurtbox != null)
                {
                    // Copy into a local so the lambda captures this skeleton, and the same
                    // delegate is kept in OnHit so Crumble can unsubscribe it.
                    Skeleton me = s;
                    s.OnHit = () => me.WasHit = true;
                    pawn.Hurtbox.HitEvent += s.OnHit;
                }
                spell.SvHelperDress(pawn, left, RiseTime);
            }
        }

        /// <summary>Picks a mark for each skeleton: the nearest enemy (marks already
        /// taken count as farther), else a breakable prop no other skeleton has, else
        /// the caster.</summary>
        void Think()
        {
            // Count how many skeletons already chase each live enemy, so new marks spread out over
            // the enemies.
            var crowd = new Dictionary<NpcBehaviour, int>();
            foreach (var s in skeletons)
                if (!s.Gone && s.Target != null && !s.Target.IsKilled)
                    crowd[s.Target] = crowd.TryGetValue(s.Target, out int c) ? c + 1 : 1;

            foreach (var s in skeletons)
            {
                if (s.Gone || s.Pawn == null) continue;
                Vector3 at = s.Pawn.transform.position;
                if (s.Target != null && (s.Target.IsKilled || (s.Target.transform.position - at).sqrMagnitude > 40f * 40f))
                { if (crowd.ContainsKey(s.Target)) crowd[s.Target]--; s.Target = null; }
                if (s.Target == null)
                {
                    NpcBehaviour best = null;
                    float bd = float.MaxValue;
                    foreach (var n in Combat.FindEnemies(at, 30f))
                    {
                        float d = (n.transform.position - at).sqrMagnitude
                                + (crowd.TryGetValue(n, out int c) ? c * 60f : 0f);
                        if (d < bd) { bd = d; best = n; }
                    }
                    s.Target = best;
                    if (best != null) crowd[best] = crowd.TryGetValue(best, out int c) ? c + 1 : 1;
                }
                if (s.Target != null)
                {
                    // Any prop held is dropped while an enemy is marked, so the prop branch in
                    // Fight never runs alongside an enemy.
                    s.Prop = null; // an enemy always comes first
                    Decoys.Send(s.Pawn, s.Target.transform, true);
                    s.Target.OnAggro(s.Pawn.netIdentity);
                    continue;
                }
                // no enemy: keep the current prop while it is breakable and near, else find another
                if (s.Prop == null || !Combat.IsBreakable(s.Prop, Combat.BreakValuables) ||
                   (s.Prop.transform.position - at).sqrMagnitude > 16f * 16f)
                {
                    s.Prop = null;
                    if (Cfg.RaiseDeadPropDamage.Value > 0)
                    {
                        var nearest = Combat.NearestBreakable(at + Vector3.up, 12f, false);
                        // A prop another live skeleton holds is skipped, so two skeletons never
                        // work the same prop; this skeleton then follows the caster.
                        if (nearest != null && !skeletons.Exists(o => o != s && !o.Gone && o.Prop == nearest))
                            s.Prop = nearest;
                    }
                }
                if (s.Prop != null) Decoys.Send(s.Pawn, s.Prop.transform, true);
                else if (caster != null && !caster.IsDead) Decoys.Send(s.Pawn, caster.transform, false);
            }
        }


        void Fight()
        {
            int dmg = Mathf.Max(0, Cfg.RaiseDeadDamage.Value);
            int propDmg = Mathf.Max(0, Cfg.RaiseDeadPropDamage.Value);
            foreach (var s in skeletons)
            {
                if (s.Gone || s.Pawn == null || Time.time < s.NextBlow) continue;
                Vector3 at = s.Pawn.transform.position + Vector3.up;
                if (s.Target != null && !s.Target.IsKilled)
                {
                    // swing only at arm's length, scaled by the mark's size
                    Vector3 tp = s.Target.CenterPosition;
                    // A mark of scale 2 gives reach 2.3 + 0.7 = 3.0 m from the skeleton's chest.
                    float reach = 2.3f + 0.35f * s.Target.transform.lossyScale.x;
                    if ((tp - at).sqrMagnitude > reach * reach) continue;
                    // The random delay keeps skeletons on one mark from swinging in step.
                    s.NextBlow = Time.time + UnityEngine.Random.Range(0.9f, 1.3f);
                    Vector3 toTgt = (tp - at).Flat();
                    Vector3 blowDir = (toTgt.normalized + Vector3.up * 0.2f).normalized;
                    Vector3 mid = Vector3.Lerp(at, tp, 0.65f); // the hit spark sits between them
                    Combat.HitNpc(s.Target, dmg, blowDir, 5f, casterId);
                    if (propDmg > 0) Combat.SmashObjects(casterId, mid, 1.4f, propDmg, 6f);
                    blows++;
                    spell.SvHelperHit(mid, blowDir);
                }
                else if (s.Prop != null && propDmg > 0)
                {
                    if (!Combat.IsBreakable(s.Prop, Combat.BreakValuables)) { s.Prop = null; continue; }
                    Vector3 c = Transmute.BoundsOf(s.Prop.gameObject).center;
                    Vector3 toTgt = (c - at).Flat();
                    // Reach at a prop is measured flat, ignoring height, from the bounds centre.
                    if (toTgt.sqrMagnitude > 1.9f * 1.9f) continue;
                    s.NextBlow = Time.time + UnityEngine.Random.Range(0.8f, RiseTime);
                    Vector3 blowDir = (toTgt.normalized + Vector3.up * 0.2f).normalized;
                    Combat.SmashObjects(casterId, c, 1.1f, propDmg, 6f, false);
                    blows++;
                    spell.SvHelperHit(Vector3.Lerp(at, c, OpenTime), blowDir);
                }
            }
        }

        void Crumble(Skeleton s)
        {
            // Update, OnDestroy and a dead pawn can all reach this; the Gone check makes removal
            // happen once.
            if (s.Gone) return;
            s.Gone = true;
            try
            {
                if (s.Pawn != null)
                {
                    // The handler is detached here while the pawn still exists, so a later hit
                    // cannot set WasHit on a skeleton already marked Gone.
                    if (s.OnHit != null && s.Pawn.Hurtbox != null) s.Pawn.Hurtbox.HitEvent -= s.OnHit;
                    if (spell != null) spell.SvHelperGone(s.Pawn.netId, s.Pawn.transform.position);
                    Decoys.Remove(s.Pawn);
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Skeleton cleanup: " + e.Message); }
        }

        void OnDestroy()
        {
            if (!NetworkServer.active) return;
            foreach (var s in skeletons) Crumble(s);
            Plugin.Log.LogInfo($"Raise Dead over ({blows} blow(s) landed).");
        }
    }
}
