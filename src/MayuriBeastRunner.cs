using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>Golden Jizo's beast, server side: once a second its poison breath strikes every
    /// monster (and, with FriendlyFire, every other player) in the cone it faces; it ends with
    /// its time or the round.</summary>
    internal class MayuriBeastRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 mouth;
        private Vector3 aim;
        private float until, nextTick;

        public void Init(NetworkIdentity caster, Vector3 floor, Vector3 aim, float seconds)
        {
            this.caster = caster;
            this.aim = MayuriKit.Flat(aim).normalized;
            // The mouth stands where the beast's visual breathes from: 1.3 m up, 1.8 m ahead.
            mouth = floor + Vector3.up * 1.3f + this.aim * 1.8f;
            until = Time.time + seconds;
            nextTick = Time.time + 1f;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < nextTick) return;
            nextTick = Time.time + 1f;
            float range = Mathf.Clamp(Cfg.MayuriBeastRange.Value, 2f, 40f);
            // The angle is each side of where the beast faces.
            float cos = Mathf.Cos(Mathf.Clamp(Cfg.MayuriBeastAngle.Value, 5f, 90f) * Mathf.Deg2Rad);
            foreach (Combat.Victim v in Combat.GatherSphere(caster, mouth, range, false))
            {
                if (v.Npc == null && v.Player == null) continue;
                Vector3 to = MayuriKit.Flat(v.Point - mouth);
                if (to.sqrMagnitude > 0.25f && Vector3.Dot(to.normalized, aim) < cos) continue;
                if (Combat.BlockedByWall(mouth, v.Point, null, v.Root)) continue;
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                Combat.Strike(v, caster, aim,
                    Mathf.Max(0, Cfg.MayuriBeastEnemyDamage.Value),
                    Mathf.Max(0, Cfg.MayuriBeastPlayerDamage.Value), 0, 0.5f);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
