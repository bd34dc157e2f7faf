/*
 * Begin creates a scene object carrying the runner, copies the spell, monster, caster identity and
 * damage into it, and subscribes it to RoundEvents.Ended. Update ends the runner on the first
 * frame in which the server is gone, the monster is missing or killed, or the time is up;
 * otherwise it deals one blow a second. OnDestroy then removes the round subscription, so the
 * static event stops calling the runner.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Mind Control on a monster: for the given time the confused monster lashes out at the
    /// nearest other monster (itself when none is near) once a second, on the server.
    /// </summary>
    internal class InoConfusionRunner : MonoBehaviour
    {
        private InoMindControlSpell spell;
        private NpcBehaviour npc;
        private NetworkIdentity caster;
        private int damage;
        private float until;
        private float next;

        public static void Begin(InoMindControlSpell spell, NpcBehaviour npc, float seconds, int blowDamage)
        {
            var r = new GameObject("MOD_InoConfusion").AddComponent<InoConfusionRunner>();
            r.spell = spell;
            r.npc = npc;
            r.caster = spell != null ? spell.NetworkcasterIdentity : null;
            r.damage = blowDamage;
            r.until = Time.time + seconds;
            r.next = Time.time + 1f;
            RoundEvents.Ended += r.Stop;
        }

        private void Stop()
        {
            // Unity's overloaded null check makes this do nothing if the round ends after the
            // runner has already been destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            next = Time.time + 1f;
            // With zero or negative damage, the runner still waits out its time but never strikes.
            if (damage <= 0) return;
            NpcBehaviour target = null;
            // 36 is 6 squared, the search radius, so only monsters strictly nearer than 6 can be
            // picked, and the nearest of them wins.
            float bestSq = 36f;
            foreach (NpcBehaviour other in Combat.FindEnemies(npc.CenterPosition, 6f))
            {
                if (other == null || other == npc || other.IsKilled) continue;
                float sq = (other.CenterPosition - npc.CenterPosition).sqrMagnitude;
                if (sq >= bestSq) continue;
                bestSq = sq;
                target = other;
            }
            if (target == null) target = npc;
            // A blow to the monster itself has no direction, so straight up is used.
            Vector3 dir = target == npc ? Vector3.up : (target.CenterPosition - npc.CenterPosition).normalized;
            target.CollisionHitThisFrame = false;
            target.OnHit(damage, dir, false, caster);
            target.CollisionHitThisFrame = true;
            if (spell != null) spell.SvBlow(target.CenterPosition);
        }

        private void OnDestroy()
        {
            RoundEvents.Ended -= Stop;
        }
    }
}
