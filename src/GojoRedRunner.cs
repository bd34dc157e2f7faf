/*
 * Moves a server-side projectile along a possibly curved path from a start toward a target,
 * damaging things it passes and exploding once at the first wall or at the path's end. Init fixes
 * the direction, range, signed curve and total travel time. Update advances a 0 to 1 fraction
 * along GojoShared.RedPath, probes the frame's step for a wall, runs contact hits through Pass and
 * calls Explode for the blast. Explode reports to the owning GojoRedSpell through SvBurst with
 * this runner's id. The done flag lets the blast happen at most once and stops the runner after a
 * cancel.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    class GojoRedRunner : MonoBehaviour
    {
        GojoRedSpell spell;
        NetworkIdentity caster;
        Vector3 start;
        Vector3 dir;
        float range;
        float curve;
        float travel;
        float t;
        int id;
        Vector3 last;
        bool done;
        readonly HashSet<UnityEngine.Object> hit = new HashSet<UnityEngine.Object>();

        public void Init(GojoRedSpell spell, NetworkIdentity caster, Vector3 start, Vector3 target,
            int side, int id)
        {
            this.spell = spell;
            this.caster = caster;
            this.start = start;
            Vector3 flat = target - start;
            // A target on top of the start falls back to world forward instead of normalizing a
            // zero vector.
            dir = flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward;
            this.id = id;
            // Range is at least 1 m, even for a very close target.
            range = Mathf.Max(1, flat.magnitude);
            // side multiplies the clamped curve, so a negative side flips the sign. For example,
            // curve 5 with side -1 gives -5.
            curve = Mathf.Clamp(Cfg.GojoRedCurve.Value, 0, 20) * side;
            // Travel time in seconds is path length divided by the clamped speed. A 30 m path at
            // speed 15 takes 2 s.
            travel = GojoShared.RedLength(start, dir, range, curve)
                / Mathf.Clamp(Cfg.GojoRedSpeed.Value, 2, 100);
            last = start;
            RoundEvents.Started += Cancel;
            RoundEvents.Ended += Cancel;
        }

        void Cancel()
        {
            // Setting done makes any later Update destroy the object at once and makes Explode do
            // nothing.
            done = true;
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        void Update()
        {
            if (!NetworkServer.active || done)
            {
                Destroy(gameObject);
                return;
            }
            t += Time.deltaTime;
            try
            {
                float frac = Mathf.Clamp01(t / travel);
                // Position on the path at this fraction; once frac reaches 1 it stays at the end
                // point.
                Vector3 now = GojoShared.RedPath(start, dir, range, curve, frac);
                Vector3 step = now - last;
                float len = step.magnitude;
                Transform me = caster != null ? caster.transform : null;
                if (len > 0.01f)
                {
                    // Free distance along this frame's step with a 0.3 probe, passing the caster's
                    // transform. A value shorter than the step means a wall was met.
                    float wall = Combat.FreeDistance(last, step / len, len, 0.3f, me);
                    if (wall < len - 0.01f)
                    {
                        // Explodes 0.2 m short of the wall but never behind last. A wall at 0.5 m
                        // puts the blast 0.3 m along the step.
                        Explode(last + step / len * Mathf.Max(0, wall - 0.2f));
                        return;
                    }
                }
                // When the step is tiny, the initial direction stands in as the heading for the
                // shove.
                Pass(now, len > 0.01f ? step / len : dir);
                last = now;
                if (frac >= 1)
                {
                    Explode(now);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Reversal Red failed: " + e);
                Destroy(gameObject);
            }
        }

        void Pass(Vector3 p, Vector3 heading)
        {
            float radius = Mathf.Clamp(Cfg.GojoRedPassRadius.Value, 0.3f, 8);
            foreach (Combat.Victim v in Combat.GatherSphere(caster, p, radius, Combat.BreakValuables))
            {
                if (!hit.Add(v.Key))
                {
                    continue;
                }
                // Flattening the outward push keeps the sideways part horizontal before 0.6 of the
                // heading and 0.3 of up are mixed in.
                Vector3 push = v.Point - p;
                push.y = 0;
                Vector3 dir = (push.normalized + heading * 0.6f + Vector3.up * 0.3f).normalized;
                if (v.Npc != null)
                {
                    GojoShared.Hit(v.Npc, Cfg.GojoRedPassDamage.Value, dir,
                        Mathf.Clamp(Cfg.GojoRedForce.Value, 0, 100), caster);
                }
                else
                {
                    Combat.Strike(v, caster, dir, 0, Cfg.GojoRedPlayerDamage.Value,
                        Cfg.GojoRedPropDamage.Value, Mathf.Clamp(Cfg.GojoRedForce.Value, 0, 100));
                }
            }
        }

        void Explode(Vector3 at)
        {
            if (done)
            {
                return;
            }
            done = true;
            float radius = Mathf.Clamp(Cfg.GojoRedBlastRadius.Value, 1, 15);
            // Clears CollisionHitThisFrame on enemies up to 2 m beyond the blast radius before
            // BlastArea runs.
            foreach (NpcBehaviour npc in Combat.FindEnemies(at, radius + 2f))
            {
                npc.CollisionHitThisFrame = false;
            }
            int blasted = Combat.BlastArea(caster, at, radius,
                Cfg.GojoRedBlastDamage.Value, Cfg.GojoRedPlayerDamage.Value,
                Cfg.GojoRedPropDamage.Value, Mathf.Clamp(Cfg.GojoRedForce.Value, 0, 100), 0.35f);
            // The spell may already be gone, in which case no burst is reported.
            if (spell != null)
            {
                spell.SvBurst(id, at);
            }
            Plugin.Log.LogInfo(string.Format("Reversal Red: passed {0} thing(s), the blast hit {1}.",
                hit.Count, blasted));
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Unhooks the static round events so they do not keep calling a destroyed runner.
            RoundEvents.Started -= Cancel;
            RoundEvents.Ended -= Cancel;
        }
    }
}
