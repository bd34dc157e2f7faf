/*
 * Server-side instant spell that sends a ward along the ground from in front of the caster. On the
 * server, a PatronusWard object follows a path over time and repeatedly pushes nearby enemies
 * away. One effect RPC lets every client draw the Patronus from the same start, direction and
 * duration. The ward manages its own lifetime and destroys itself once its elapsed time passes the
 * duration or the server is no longer active.
 */
using BepInEx.Logging;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class RonPatronusSpell : Spell
    {
        private const int PatronusFx = 7401;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                var direction = casterPawn.AimDirection;
                // Vertical aim is removed so the ward moves horizontally; y is zeroed again after
                // the fallback because the body's forward may also have a y component.
                direction.y = 0f;
                if (direction.sqrMagnitude < 0.0001f) direction = casterPawn.transform.forward;
                direction.y = 0f;
                direction.Normalize();

                // The ward starts 1 m in front of the caster.
                var start = casterPawn.transform.position + direction * 1f;
                float duration = Mathf.Max(2f, Cfg.PatronusDuration.Value);
                new GameObject("MOD_PatronusWard").AddComponent<PatronusWard>()
                    .Init(NetworkcasterIdentity, casterPawn.transform, start, direction, duration);
                // Only x and z of the direction are sent, since y is zero; the duration travels in
                // z.
                RpcPlayEffect((SpellEffectType)PatronusFx, start,
                    new Quaternion(direction.x, direction.z, duration, 0f));
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError("Expecto Patronum failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == PatronusFx)
            {
                var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                // Rebuilds the flat direction from the two floats; the caster transform is null
                // when there is no caster identity.
                Fx.Patronus(position, new Vector3(rotation.x, 0f, rotation.y), rotation.z, caster);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    internal class PatronusWard : MonoBehaviour
    {
        private Mirror.NetworkIdentity casterId;
        private Transform caster;
        private Vector3 start;
        private Vector3 dir;
        private float duration;
        /// <summary>
        /// Seconds elapsed since the ward started, passed to the path function on every tick.
        /// </summary>
        private float t;
        private float nextTick;
        /// <summary>
        /// Last push time per NPC, giving each enemy a 1 s cooldown between pushes.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<YAPYAP.NpcBehaviour, float> lastHit =
            new System.Collections.Generic.Dictionary<YAPYAP.NpcBehaviour, float>();

        public void Init(Mirror.NetworkIdentity casterId, Transform caster, Vector3 start, Vector3 dir, float duration)
        {
            this.casterId = casterId;
            this.caster = caster;
            this.start = start;
            this.dir = dir;
            this.duration = duration;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (!Mirror.NetworkServer.active || t > duration) { Destroy(gameObject); return; }
            // Pushes are checked every 0.2 s, while t still advances every frame.
            if (Time.time < nextTick) return;
            nextTick = Time.time + 0.2f;

            // The path runs from start toward the caster's current position, or toward start
            // itself once the caster is gone.
            var target = caster != null ? caster.position : start;
            var point = PatronusPath.Position(start, dir, target, t);
            // The enemy search is centered 1 m above the path point, with the configured radius.
            var enemies = Combat.FindEnemies(point + Vector3.up, Cfg.PatronusWardRadius.Value);
            foreach (var enemy in enemies)
            {
                if (lastHit.TryGetValue(enemy, out float time) && Time.time - time < 1f) continue;
                lastHit[enemy] = Time.time;
                var away = enemy.CenterPosition - point;
                away.y = 0f;
                // An enemy almost on the point, under 0.1 m away horizontally, is pushed along the
                // ward's own direction.
                if (away.sqrMagnitude < 0.01f) away = dir;
                away = (away.normalized + Vector3.up * 0.3f).normalized;
                // Deals no damage; it only applies the configured push force.
                Combat.HitNpc(enemy, 0, away, Cfg.PatronusPushForce.Value, casterId);
            }
        }
    }
}
