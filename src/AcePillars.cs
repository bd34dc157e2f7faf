/*
 * Builds a timed flame wall in front of the caster. On the server, the spell finds a floor point
 * ahead and starts an AcePillarRunner, then broadcasts the wall's center, flat facing, width and
 * seconds for the clients to draw. The runner lives on its own GameObject. Every 0.3 s it pushes
 * and damages what stands in a box across the facing, and it sets monsters burning. It removes
 * itself when time runs out, when the server stops, or when a round starts or ends.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // Fire Pillar: a flame wall across the caster's facing that lasts a while, pushing and
    // burning whatever stands in it.
    public class AcePillarSpell : AceSpell
    {
        // ToF 20503 — a wall stands: center, flat direction (x,z), width, seconds
        protected override bool PlayAce(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.AcePillarCode) return false;
            Fx.AceWall(position, new Vector3(data.x, 0, data.y), data.z, data.w);
            Sound(position);
            return true;
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 flat = OnePieceKit.FlatAim(casterPawn);
                Vector3 eye = casterPawn.transform.position + Vector3.up;
                // The spell probes up to 2.5 ahead with a 0.3 radius. The wall is set 0.3 short of
                // any hit, but never closer than 1, and then dropped to the floor within 4. With
                // free 2.5 it stands 2.2 ahead, and with free 0.8 it stands 1 ahead.
                float free = Combat.FreeDistance(eye, flat, 2.5f, 0.3f, casterPawn.transform);
                Vector3 center = Combat.FloorBelow(eye + flat * Mathf.Max(1, free - 0.3f), casterPawn.transform, 4f);
                float seconds = Mathf.Clamp(Cfg.AcePillarSeconds.Value, 1, 60);
                float width = Mathf.Clamp(Cfg.AcePillarWidth.Value, 1, 20);
                // Damage runs only in the runner on the server. The message that follows is for
                // visuals only.
                AcePillarRunner.Begin(this, NetworkcasterIdentity, center, flat, width, seconds);
                Send(Fx.AcePillarCode, center, new Quaternion(flat.x, flat.z, width, seconds));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Fire Pillar failed: " + e); }
        }
    }

    // the running wall: every 0.3 s hits whatever stands in its box
    internal class AcePillarRunner : MonoBehaviour
    {
        /// <summary>
        /// The box spans from the floor point up to this height. Its center is raised by half of
        /// it.
        /// </summary>
        const float Height = 2.5f;
        AcePillarSpell spell;
        NetworkIdentity caster;
        Vector3 center, flat;
        /// <summary>
        /// until is the time the wall expires and next is the time of the next damage tick. Both
        /// are in Time.time seconds.
        /// </summary>
        float width, until, next;

        public static void Begin(AcePillarSpell spell, NetworkIdentity caster, Vector3 center, Vector3 flat,
                                 float width, float seconds)
        {
            AcePillarRunner r = new GameObject("MOD_AcePillar").AddComponent<AcePillarRunner>();
            r.spell = spell; r.caster = caster; r.center = center; r.flat = flat;
            r.width = width; r.until = Time.time + seconds;
            // The runner unsubscribes in OnDestroy, so the events don't keep calling a destroyed
            // runner.
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        // a round starting or ending clears the wall
        void Stop()
        {
            // Unity's overloaded null check lets this skip a runner whose object is already
            // destroyed.
            if (this != null) Object.Destroy(gameObject);
        }

        void Update()
        {
            // Time running out and losing server status both end the wall, so clients never run
            // damage.
            if (!NetworkServer.active || Time.time >= until) { Object.Destroy(gameObject); return; }
            if (Time.time < next) return;
            // Damage is applied at most once every 0.3 s, whatever the frame rate.
            next = Time.time + 0.3f;
            try
            {
                // upright across his facing
                Quaternion rot = Quaternion.LookRotation(flat, Vector3.up);
                // One victim can show up more than once through several colliders. The set lets it
                // be hit only once per tick.
                HashSet<Object> hit = new HashSet<Object>();
                int dmg = Mathf.Max(0, Cfg.AcePillarEnemyDamage.Value);
                float push = Mathf.Clamp(Cfg.AcePillarPush.Value, 0, 50);
                // The rotation makes local z follow the facing. The box is width wide across the
                // aim, 2.5 tall and 1.4 thick along the aim.
                foreach (Combat.Victim v in Combat.GatherBox(caster, center + Vector3.up * (Height * 0.5f),
                             new Vector3(width * 0.5f, 1.25f, 0.7f), rot, Combat.BreakValuables))
                {
                    if (v.Key == null || !hit.Add(v.Key)) continue;
                    // The victim is pushed out of the wall on the side it stands, forward or back
                    // along the facing, and slightly upward.
                    float side = Mathf.Sign(Vector3.Dot(v.Point - center, flat) + 0.0001f);
                    Vector3 d = (flat * side + Vector3.up * 0.2f).normalized;
                    if (v.Npc != null)
                    {
                        OnePieceKit.Hit(v.Npc, dmg, d, push, caster, false);
                        AceBurn.Apply(spell, v.Npc, caster);
                    }
                    else if (v.Prop != null) Combat.DamageProp(v.Prop, dmg * 3, d * push, caster);
                }
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Fire Pillar tick: " + e.Message); }
        }

        /// <summary>
        /// This unsubscribes whichever way the runner is destroyed, whether by timeout, server loss
        /// or a round event.
        /// </summary>
        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
