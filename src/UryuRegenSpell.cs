using System;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Licht Regen: a barrage of arrows rains onto a circle around the aimed spot, spread evenly
    /// over the configured time; each arrow hits whatever stands where it lands. Count, radius,
    /// duration and damage come out of your settings.
    /// </summary>
    public class UryuRegenSpell : YAPYAP.Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Filled in before base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Damage is applied only on the server. Clients get the plan through the effect
            // message.
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                // the aimed point, dropped to the floor beneath it
                Vector3 o, f;
                PokeAim.Get(casterPawn, out o, out f);
                Combat.TargetHit hit = Combat.CastForTarget(base.NetworkcasterIdentity, base.netIdentity, o, f,
                    Mathf.Clamp(Cfg.UryuRegenRange.Value, 3f, 80f), 0.5f);
                // With no hit, the end of the ray is pulled back 0.4 m. The probe starts 0.5 m up
                // so that it finds the floor under the spot.
                Vector3 center = Combat.FloorBelow(
                    (hit.Found ? hit.Point : hit.Point - f * 0.4f) + Vector3.up * 0.5f,
                    casterPawn.transform, 8f);
                float radius = Mathf.Clamp(Cfg.UryuRegenRadius.Value, 1f, 12f);
                int count = Mathf.Clamp(Cfg.UryuRegenArrows.Value, 1, 60);
                float seconds = Mathf.Clamp(Cfg.UryuRegenSeconds.Value, 0.2f, 6f);
                // The seed is at most 2^20 - 1, well inside the 2^24 a float holds exactly, so
                // rotation.w rounds back to the same seed. The effect carries radius in x, seconds
                // in y, count in z and seed in w.
                int seed = UnityEngine.Random.Range(1, 1048576);
                UryuRegenRunner runner = new GameObject("MOD_UryuRegen").AddComponent<UryuRegenRunner>();
                runner.Init(base.NetworkcasterIdentity, center, radius, count, seconds, seed);
                // the clients draw the same plan, see UryuRegenPlan
                RpcPlayEffect((YAPYAP.SpellEffectType)Fx.UryuRegenCode, center,
                    new Quaternion(radius, seconds, count, seed));
                Plugin.Log.LogInfo("Licht Regen: " + count + " arrows on a " + radius.ToString("0.#") + "m circle.");
            }
            catch (Exception e) { Plugin.Log.LogError("Licht Regen failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.UryuRegenCode)
            {
                Fx.UryuRegen(position, rotation.x, rotation.y, Mathf.RoundToInt(rotation.z),
                    Mathf.RoundToInt(rotation.w), spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>The landing spots of the barrage, apart from the engine: every host computes the
    /// same spots from the same seed.</summary>
    internal static class UryuRegenPlan
    {
        /// <summary>Delay from an arrow's turn to its impact.</summary>
        public const float Fall = 0.22f;

        /// <summary>
        /// Each spot draws an angle, then a distance. The square root spreads spots evenly over the
        /// disc, and the same seed gives the same spots in the same order.
        /// </summary>
        public static Vector3[] Spots(Vector3 center, float radius, int count, int seed)
        {
            System.Random rnd = new System.Random(seed);
            Vector3[] spots = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                double a = rnd.NextDouble() * Math.PI * 2;
                double r = Math.Sqrt(rnd.NextDouble()) * radius;
                spots[i] = center + new Vector3((float)(Math.Cos(a) * r), 0f, (float)(Math.Sin(a) * r));
            }
            return spots;
        }
    }

    /// <summary>
    /// Strikes the arrows one after another, spread evenly over the barrage; a round starting or
    /// ending, or the server going away, stops it.
    /// </summary>
    internal class UryuRegenRunner : MonoBehaviour
    {
        Mirror.NetworkIdentity caster;
        Vector3[] spots;
        float start;
        float seconds;
        int next;

        public void Init(Mirror.NetworkIdentity caster, Vector3 center, float radius, int count,
            float seconds, int seed)
        {
            this.caster = caster;
            this.seconds = seconds;
            spots = UryuRegenPlan.Spots(center, radius, count, seed);
            start = Time.time;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            if (!Mirror.NetworkServer.active) { Destroy(gameObject); return; }
            float t = Time.time - start;
            // Arrow i strikes at i * seconds / count + Fall. For example, 10 arrows over 2 s
            // strike at 0.22, 0.42 … 2.02 s. The while loop lets one long frame catch up on
            // several arrows.
            while (next < spots.Length && t >= next * seconds / spots.Length + UryuRegenPlan.Fall)
            {
                // Each arrow is guarded on its own and next still advances, so a failing arrow is
                // skipped rather than retried. Damage is read from the settings per arrow, so a
                // change made mid-barrage applies to the arrows still to come.
                try
                {
                    // a 1.1m blast: it reaches whoever stands on the spot, not whoever stands nearby
                    OrihimeKit.StrikeAll(Combat.GatherSphere(caster, spots[next] + Vector3.up * 0.6f, 1.1f, false),
                        null, caster, spots[next] + Vector3.up * 3f,
                        Mathf.Max(0, Cfg.UryuRegenEnemyDamage.Value),
                        Mathf.Max(0, Cfg.UryuRegenPlayerDamage.Value),
                        Mathf.Max(0, Cfg.UryuRegenPropDamage.Value), 3f);
                }
                catch (Exception e) { Plugin.Log.LogWarning("Licht Regen: an arrow failed (" + e.Message + ")."); }
                next++;
            }
            if (next >= spots.Length) Destroy(gameObject);
        }

        /// <summary>
        /// Removing these handlers keeps the static round events from holding a destroyed runner.
        /// </summary>
        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
