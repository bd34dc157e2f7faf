/*
 * On the server, the cast plays a scroll, scatters a configured number of mice from it, then marks
 * monsters the caster can walk to within range. Candidates come from Combat.FindEnemies, are kept
 * only if SaiTiming.WalkDistance is within range, and are sorted by that distance. The nearest
 * ones, up to a cap, each get a SaiMouseToMonster effect. Every effect travels through
 * RpcPlayEffect as four floats in a Quaternion and is unpacked by the overridden handler on each
 * client. ShowRoute draws a given route as an ink trail from the caster.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    // Ink Mice. The scroll show, then mice scatter out of it, and every monster the caster can
    // walk to within range is revealed for a while, nearest first, up to a cap.
    public class SaiMiceSpell : GuidanceSpell, IGuidanceRouteSpell
    {
        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }

            // A LineRenderer is found or added before base.Awake, so one exists when the base
            // setup runs.
            if (lineRenderer == null)
            {
                lineRenderer = GetComponent<LineRenderer>();
                if (lineRenderer == null)
                {
                    lineRenderer = gameObject.AddComponent<LineRenderer>();
                }
            }

            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                float heading;
                Vector3 center = SaiTiming.ScrollCenter(casterPawn, out heading);
                // Same scroll effect as the ink bird, but y is 2 and z is 0.85.
                RpcPlayEffect(Fx.SpellEffectType.SaiScroll, center, new Quaternion(heading, 2f, 0.85f, 0f));

                // A count of 0 is allowed and the scatter effect is still sent. The random number
                // from 1 to 99999 travels as y, so every client rounds back to the same value.
                int mice = Mathf.Clamp(Cfg.SaiMiceCount.Value, 0, 60);
                RpcPlayEffect(Fx.SpellEffectType.SaiMiceScatter, center, new Quaternion(mice, UnityEngine.Random.Range(1, 100000), heading, 0f));

                float range = Mathf.Clamp(Cfg.SaiMiceRange.Value, 5f, 500f);
                float seconds = Mathf.Clamp(Cfg.SaiMiceRevealSeconds.Value, 1f, 600f);
                // A cap of 0 reveals nothing, since the loop below breaks before the first mark.
                int maxRevealed = Mathf.Clamp(Cfg.SaiMiceMaxRevealed.Value, 0, 64);
                Vector3 origin = casterPawn.transform.position;

                // Walk-distance nearest first, so the cap spends its marks on the monsters the
                // mice actually reach.
                NavMeshPath path = new NavMeshPath();
                List<KeyValuePair<NpcBehaviour, float>> found = new List<KeyValuePair<NpcBehaviour, float>>();
                foreach (NpcBehaviour npc in Combat.FindEnemies(origin, range))
                {
                    // Enemies without a network identity are skipped, because the reveal names its
                    // target by netId.
                    if (npc.netIdentity == null)
                    {
                        continue;
                    }
                    // One NavMeshPath is reused for every query.
                    float walk = SaiTiming.WalkDistance(origin, npc.transform.position, path);
                    // A monster counts only if the returned walk distance is also within range,
                    // not just the search around origin.
                    if (walk <= range)
                    {
                        found.Add(new KeyValuePair<NpcBehaviour, float>(npc, walk));
                    }
                }
                // Ascending by walk distance, so the cap below keeps the nearest.
                found.Sort((a, b) => a.Value.CompareTo(b.Value));

                int revealed = 0;
                foreach (KeyValuePair<NpcBehaviour, float> hit in found)
                {
                    if (revealed >= maxRevealed)
                    {
                        break;
                    }
                    // Swarm is 0.5 plus the walk distance divided by 9, topped at 8.5. A monster
                    // 27 away gives 0.5 + 3 = 3.5; one 90 away gives 8.5.
                    float swarm = 0.5f + Mathf.Min(8f, hit.Value / 9f);
                    // The payload carries the monster's netId as x, then the swarm value and the
                    // reveal seconds; position is the monster's center.
                    RpcPlayEffect(Fx.SpellEffectType.SaiMouseToMonster, hit.Key.CenterPosition,
                        new Quaternion(hit.Key.netId, swarm, seconds, 0f));
                    revealed++;
                }
                Plugin.Log.LogInfo("Ink Mice: " + revealed + " monster(s) found, " + mice + " mice scattering.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Ink Mice failed: " + ex);
            }
        }

        public void ShowRoute(Vector3[] points, float duration)
        {
            Fx.SaiInkTrail(NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null, points, duration);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == Fx.SpellEffectType.SaiScroll)
            {
                Fx.SaiScroll(position, rotation.x, Mathf.RoundToInt(rotation.y), rotation.z, Mathf.RoundToInt(rotation.w));
                return;
            }
            if (effectType == Fx.SpellEffectType.SaiMiceScatter)
            {
                Fx.SaiMiceScatter(position, Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.y), rotation.z);
                return;
            }
            if (effectType == Fx.SpellEffectType.SaiMouseToMonster)
            {
                // Each client starts the mouse at the caster's current position, or at the monster
                // itself when the caster identity is gone.
                Vector3 from = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform.position : position;
                // x is rounded back to the netId the server sent.
                Fx.SaiMouseToMonster((uint)Mathf.RoundToInt(rotation.x), from, position, rotation.y, rotation.z);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

}
