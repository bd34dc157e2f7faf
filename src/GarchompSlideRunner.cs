/*
 * Takes a plan of (landing point, drop time) pairs, sorts it by time, and each frame on the server
 * drops every boulder whose time has come. Each drop gathers victims in a sphere around the
 * landing point and strikes those not cut off by walls, counting hits. The runner destroys itself
 * once the plan is used up, if a drop throws, if the server stops, or when a round starts or ends.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // Drops the Rock Slide boulders one by one on the server, each striking what is around where it lands.
    internal class GarchompSlideRunner : MonoBehaviour
    {
        NetworkIdentity caster;
        Transform casterRoot;
        List<KeyValuePair<Vector3, float>> plan;
        float rockRadius;
        float t;
        int next;
        int hits;

        public void Init(NetworkIdentity caster, Transform casterRoot,
            List<KeyValuePair<Vector3, float>> plan, float rockRadius)
        {
            this.caster = caster;
            this.casterRoot = casterRoot;
            this.plan = plan;
            this.rockRadius = rockRadius;
            // Sorts the caller's list in place, so drops can be walked in order with the index
            // next.
            plan.Sort((a, b) => a.Value.CompareTo(b.Value));
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || plan == null)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            // Elapsed time counts from this runner's first Update, so plan times are offsets from
            // then.
            t += UnityEngine.Time.deltaTime;
            try
            {
                // Several boulders can land in one frame: with times 0.1, 0.2 and 0.5 and t =
                // 0.25, the first two drop and next stops at 2.
                while (next < plan.Count && t >= plan[next].Value)
                {
                    Vector3 at = plan[next].Key + Vector3.up * 0.6f;
                    foreach (Combat.Victim v in Combat.GatherSphere(caster, at, rockRadius,
                                 Combat.BreakValuables))
                    {
                        if (Combat.BlockedByWall(at, v.Point, casterRoot, v.Root)) continue;
                        if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                        Vector3 flat = DomainHelpers.Flat(v.Point - at);
                        // Outward plus a little downward: flat (1,0,0) gives (1,−0.3,0), about
                        // (0.96,−0.29,0).
                        Vector3 push = ((flat.sqrMagnitude > 0.01f ? flat.normalized : Vector3.forward)
                                        + Vector3.down * 0.3f).normalized;
                        if (Combat.Strike(v, caster, push, Mathf.Max(0, Cfg.GarchompSlideEnemyDamage.Value),
                                Mathf.Max(0, Cfg.GarchompSlidePlayerDamage.Value),
                                Mathf.Max(0, Cfg.GarchompSlidePropDamage.Value), 8f))
                            hits++;
                    }
                    next++;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Rock Slide boulder failed: " + e);
                // A failure skips the boulders still left, so the runner finishes this frame.
                next = plan.Count;
            }
            if (next >= plan.Count)
            {
                Plugin.Log.LogInfo(string.Format("Rock Slide: {0} hit(s).", hits));
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
