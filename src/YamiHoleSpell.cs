using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using Mirror;
using YAPYAP;

// ====================================================================
//  YamiHoleSpell.cs - Black Hole: a pulling singularity (server).
//
//  Five times a second the eye pulls enemies in range toward it (unless
//  a wall is in the way) and yanks loose bodies in. Enemies at the core
//  are held and hurt once a second. Everything ends when the time runs
//  out or a round starts or ends.
// ====================================================================

namespace JujutsuWand
{
    public class YamiHoleSpell : NoelleSpell
    {
        private const int HoleWave = Fx.YamiHoleCode;

        protected override string Label { get { return "Black Hole"; } }

        protected override void Cast()
        {
            Vector3 aim, dir;
            PokeAim.Get(casterPawn, out aim, out dir);
            Combat.TargetHit hit = Combat.CastForTarget(
                NetworkcasterIdentity, netIdentity, aim, dir,
                Mathf.Clamp(Cfg.YamiHoleRange.Value, 2f, 60f), 0.4f);
            // When nothing is found, the point is pulled 0.6 m back toward the caster before it is
            // dropped to the floor. The eye then floats 1.2 m above that floor.
            Vector3 point = NoelleKit.Floor(hit.Found ? hit.Point : hit.Point - dir * 0.6f,
                casterPawn.transform) + Vector3.up * 1.2f;

            float seconds = Mathf.Clamp(Cfg.YamiHoleSeconds.Value, 0.5f, 30f);
            float radius = Mathf.Clamp(Cfg.YamiHolePullRadius.Value, 1f, 25f);
            new GameObject("MOD_YamiHole").AddComponent<YamiHoleRunner>()
                .Init(NetworkcasterIdentity, point, radius, seconds);
            Send(HoleWave, point, new Quaternion(radius, seconds, 0f, 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != HoleWave) return false;
            new GameObject("MOD_YamiHoleFx").AddComponent<YamiHoleFx>()
                .Init(position, data.x, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // The singularity on the server: tick pulls, the enemy holds, and
    // physics on whatever drifts into the pull ring.
    internal class YamiHoleRunner : MonoBehaviour
    {
        private const string HoldKey = "YamiBlackHole";

        private NetworkIdentity caster;
        private Vector3 center;
        private float radius;
        private float until;
        private float next;
        private float nextHurt;
        private readonly HashSet<NpcBehaviour> held = new HashSet<NpcBehaviour>();

        public void Init(NetworkIdentity caster, Vector3 center, float radius, float seconds)
        {
            this.caster = caster;
            this.center = center;
            this.radius = radius;
            until = Time.time + seconds;
            nextHurt = Time.time + 1f; // the core hurts once a second
            // OnDestroy removes these handlers. Without that, the static events would keep calling
            // into a destroyed runner.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // This Unity null check skips a runner whose object has already been destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // Work happens only every 0.2 s, which is five ticks a second.
            if (Time.time < next) return;
            next = Time.time + 0.2f;

            float pull = Mathf.Clamp(Cfg.YamiHolePull.Value, 0f, 60f);
            bool hurtTick = Time.time >= nextHurt;
            if (hurtTick) nextHurt = Time.time + 1f;

            // -- enemies: held at the core, pulled from further out -----
            List<NpcBehaviour> npcs = Combat.FindEnemies(center, radius);
            for (int i = 0; i < npcs.Count; i++)
            {
                NpcBehaviour npc = npcs[i];
                if (npc == null || npc.IsKilled || Combat.IsFriendlyNpc(npc)) continue;
                Vector3 to = center - npc.CenterPosition;
                float dist = to.magnitude;
                // The core is a 1.6 m radius around the eye.
                if (dist < 1.6f)
                {
                    // at the core: held still, hurt on the second
                    if (!Combat.IsProtectedNpc(npc) && NpcHold.Add(npc, HoldKey, 0.6f))
                        held.Add(npc);
                    if (hurtTick && Cfg.YamiHoleEnemyDamage.Value > 0)
                        npc.OnHit(Cfg.YamiHoleEnemyDamage.Value, to.normalized, false, caster);
                }
                else if (!Combat.BlockedByWall(center, npc.CenterPosition, null, npc.transform))
                {
                    // The pull scales from 1.6 at the eye down to 0.6 at the edge. At half the
                    // radius it is 1.1.
                    npc.AddForce(to.normalized * pull * Mathf.Lerp(1.6f, 0.6f, dist / radius));
                }
            }

            // -- props / wood / players: yanked toward the eye ----------
            List<Combat.Victim> things = Combat.GatherSphere(caster, center, radius, false);
            for (int i = 0; i < things.Count; i++)
            {
                Rigidbody body = things[i].Body;
                if (body == null || body.isKinematic) continue;
                Vector3 to = center - body.worldCenterOfMass;
                // Within about 0.71 m of the eye (a squared distance of 0.5), a body's speed is
                // halved instead of pushed again, so it settles rather than overshooting.
                if (to.sqrMagnitude < 0.5f) { body.linearVelocity *= 0.5f; continue; }
                body.AddForce(to.normalized * GameManager.GetMassClampedForce(pull * 0.6f, body.mass),
                    ForceMode.Impulse);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // Holds exist only on the server, so clients have nothing to release.
            if (!NetworkServer.active) return;
            foreach (NpcBehaviour npc in held)
            {
                if (npc != null) NpcHold.Release(npc, HoldKey);
            }
        }
    }
}
