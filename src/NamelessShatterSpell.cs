/*
 * Server-only area break. It gathers fragile breakable props, meaning those marked to break on any
 * hit or with max health at or below the configured threshold. It keeps the ones in the caster's
 * room, or within the radius when outside any room, sorts them nearest first and breaks up to a
 * cap. Before each break, shards hit at most two nearby monsters with no wall between, and a
 * per-monster limit holds across the whole cast. Each break is broadcast with the first hit
 * monster's id and its break index. With nothing qualifying, the charge is refunded.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using FMODUnity;
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    // Break What Has No Name — every fragile breakable prop in the caster's room
    // (or within the radius when the caster stands in no room) shatters, nearest
    // first, and the shards hurt monsters close to each prop. No charge is spent
    // when nothing fragile is in reach.
    public class NamelessShatterSpell : Spell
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
            // Clients only run the base activation; all selection and damage happen on the server.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 origin = casterPawn.transform.position;
                float radius = Mathf.Clamp(Cfg.NamelessShatterRadius.Value, 2f, 60f);
                int fragileHealth = Mathf.Max(1, Cfg.NamelessShatterFragileHealth.Value);

                // Inside a room the whole room is in reach; elsewhere only the radius.
                DungeonGeneration.RoomData room = NamelessShared.RoomAt(origin + Vector3.up);
                List<KeyValuePair<float, NetworkPhysicsPropDestroy>> ordered =
                    new List<KeyValuePair<float, NetworkPhysicsPropDestroy>>();
                // Valuables count only when both the spell's setting and the global combat setting
                // allow them.
                bool valuables = Cfg.NamelessShatterBreakValuables.Value
                                 && Combat.BreakValuables;
                foreach (NetworkPhysicsPropDestroy p in
                         UnityEngine.Object.FindObjectsByType<NetworkPhysicsPropDestroy>(FindObjectsSortMode.None))
                {
                    if (p == null) continue;
                    // 3844 is 62 squared, a quick check on the prop's transform before the bounds
                    // are computed. The final 60 cap below uses the bounds centre.
                    if ((p.transform.position - origin).sqrMagnitude > 3844f) continue;   // 62 m
                    if (!Combat.IsBreakable(p, valuables)) continue;
                    if (!(p.destroyOnDamageHit || p.maxHealth <= fragileHealth)) continue;

                    Vector3 center = Transmute.BoundsOf(p.gameObject).center;
                    float d = Vector3.Distance(origin, center);
                    if (d > 60f) continue;                           // absolute cap

                    // Inside a room, distance only matters through the 60 cap: a prop 45 m away in
                    // the same room is included even with a 20 m radius.
                    bool inReach = room != null
                        ? NamelessShared.RoomAt(center) == room
                        : d <= radius;
                    if (!inReach) continue;
                    ordered.Add(new KeyValuePair<float, NetworkPhysicsPropDestroy>(d, p));
                }
                if (ordered.Count == 0)
                {
                    NamelessShared.Refund(this, "Shatter", "nothing fragile around");
                    return;
                }
                // Ascending distance, so when the object cap cuts the list the nearest props are
                // the ones that break.
                ordered.Sort((a, b) => a.Key.CompareTo(b.Key));

                int maxObjects = Mathf.Clamp(Cfg.NamelessShatterMaxObjects.Value, 1, 80);
                float shardRange = Mathf.Clamp(Cfg.NamelessShatterShardRange.Value, 0f, 30f);
                int shardDamage = Mathf.Max(0, Cfg.NamelessShatterShardDamage.Value);
                // A limit of 0 turns off shard damage entirely through the check below.
                int maxHitsEach = Mathf.Clamp(Cfg.NamelessShatterMaxHitsPerMonster.Value, 0, 20);
                Dictionary<NpcBehaviour, int> used = new Dictionary<NpcBehaviour, int>();
                // Monsters are gathered once for the whole cast rather than once per prop.
                List<NpcBehaviour> monsters = shardRange > 0.1f ? Combat.FindEnemies(origin, 75f) : new List<NpcBehaviour>();

                int broken = 0;
                int hits = 0;
                for (int i = 0; i < ordered.Count && broken < maxObjects; i++)
                {
                    NetworkPhysicsPropDestroy p = ordered[i].Value;
                    // Skipped props do not count toward the cap or the break index.
                    if (p == null || p.isDestroyed) continue;        // broke on its own meanwhile

                    Vector3 center = Transmute.BoundsOf(p.gameObject).center;
                    uint hitId = 0;
                    if (shardRange > 0.1f && shardDamage > 0 && maxHitsEach > 0)
                    {
                        int propHits = 0;
                        foreach (NpcBehaviour n in monsters)
                        {
                            if (n == null || n.IsKilled || n.netIdentity == null) continue;
                            // Tested before the range check, so once two monsters are hit the loop
                            // stops for this prop.
                            if (propHits >= 2) break;                // at most two monsters per prop
                            if ((n.CenterPosition - center).sqrMagnitude > shardRange * shardRange) continue;
                            int count ;
                            // A monster not yet hit this cast reads as a count of 0.
                            used.TryGetValue(n, out count);
                            if (count >= maxHitsEach) continue;
                            if (Combat.BlockedByWall(center, n.CenterPosition, casterPawn.transform, n.transform)) continue;
                            used[n] = count + 1;
                            NamelessShared.Hit(n, shardDamage, (n.CenterPosition - center).normalized, 2f, NetworkcasterIdentity);
                            // Only the first monster hit is recorded; hitId stays 0 when shards
                            // hit nothing.
                            if (hitId == 0) hitId = n.netId;
                            propHits++;
                            hits++;
                        }
                    }

                    // A lethal amount of damage breaks the prop.
                    Combat.DamageProp(p, 100000, UnityEngine.Random.onUnitSphere * 2f, NetworkcasterIdentity);

                    // Everyone sees it break; the effect carries the first monster hit
                    // and the index of this prop.
                    RpcPlayEffect((SpellEffectType)Fx.NamelessShatterCode, center,
                        new Quaternion(hitId, broken, 0f, 0f));
                    // Incremented after the broadcast, so the index sent is zero-based: the third
                    // prop broken carries 2.
                    broken++;
                }
                Plugin.Log.LogInfo("Shatter: " + broken + " fragile object(s) broke"
                    + (room != null ? " in " + room.name : "")
                    + ", " + hits + " shard hit(s) on monsters.");
            }
            catch (Exception e)
            {
                // Exceptions are only logged; no charge is refunded here.
                Plugin.Log.LogError("Shatter failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == (SpellEffectType)Fx.NamelessShatterCode)
            {
                Vector3 p = position;
                // The monster id comes back as an int and is then cast to uint; 0 means no monster
                // was hit.
                int cid = Mathf.RoundToInt(rotation.x);
                int series = Mathf.RoundToInt(rotation.y);
                Fx.NamelessShatter(p, (uint)cid, series,
                    spellData != null ? spellData.impactEvent : default(EventReference));
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
