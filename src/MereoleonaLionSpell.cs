/*
 * Sends a charging lion forward along the ground from the caster. Cast measures how far the flat
 * aim direction is free of obstacles, then starts a server runner that sweeps a capsule along that
 * path. It also sends the direction, distance and speed packed into a quaternion for Show to
 * replay on clients. Each victim is struck at most once per lion.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class MereoleonaLionSpell : NoelleSpell
    {
        protected override string Label => "Leo Rugiens";

        protected override void Cast()
        {
            Vector3 start, aimed;
            PokeAim.Get(casterPawn, out start, out aimed);
            Vector3 direction = NoelleKit.Flat(aimed);
            Vector3 origin = casterPawn.transform.position + direction * 0.8f;
            float range = Mathf.Clamp(Cfg.MereoleonaLionRange.Value, 3f, 80f);
            // The path stops at the first obstacle but is never shorter than 1.5 units.
            float travel = Mathf.Max(1.5f, Combat.FreeDistance(origin + Vector3.up * 0.9f, direction, range, 0.5f, casterPawn.transform));
            float speed = Mathf.Clamp(Cfg.MereoleonaLionSpeed.Value, 2f, 60f);

            new GameObject("MOD_MereoleonaLion").AddComponent<MereoleonaLionRunner>().Init(NetworkcasterIdentity, origin, direction, travel, speed);
            // Only the x and z of the flat direction are sent; Show rebuilds the vector with y set
            // to 0.
            Send(Fx.MereoleonaLionCode, origin, new Quaternion(direction.x, direction.z, travel, speed));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.MereoleonaLionCode) return false;
            new GameObject("MOD_MereoleonaLionFx").AddComponent<MereoleonaLionFx>().Init(position, new Vector3(data.x, 0f, data.y), data.z, data.w, Impact);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    internal class MereoleonaLionRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 start, dir;
        private float travel, speed, t;
        private readonly HashSet<UnityEngine.Object> done = new HashSet<UnityEngine.Object>();

        public void Init(NetworkIdentity caster, Vector3 start, Vector3 dir, float travel, float speed)
        {
            this.caster = caster;
            this.start = start;
            this.dir = dir;
            this.travel = travel;
            this.speed = speed;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }

            t += Time.deltaTime;
            // Progress grows with speed and stops at travel; with travel 10 and speed 20 the lion
            // finishes after 0.5 seconds.
            float along = Mathf.Min(travel, t * speed);
            Vector3 head = start + dir * along;
            float radius = Mathf.Clamp(Cfg.MereoleonaLionRadius.Value, 0.4f, 5f);

            // The capsule spans 0.4 to 1.6 units above the head point, with its radius clamped to
            // 0.4 to 5.
            foreach (Combat.Victim victim in Combat.GatherCapsule(caster, head + Vector3.up * 0.4f, head + Vector3.up * 1.6f, radius, Combat.BreakValuables))
            {
                // done holds every key already struck, so a victim that overlaps on several frames
                // is hit only once.
                if (victim.Key == null || !done.Add(victim.Key)) continue;
                Combat.Strike(victim, caster, (dir + Vector3.up * 0.5f).normalized,
                    Mathf.Max(0, Cfg.MereoleonaLionEnemyDamage.Value),
                    Mathf.Max(0, Cfg.MereoleonaLionPlayerDamage.Value),
                    Mathf.Max(0, Cfg.MereoleonaLionPropDamage.Value), 14f);
            }

            // The last sweep runs at the full travel distance before the runner ends.
            if (along >= travel) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
