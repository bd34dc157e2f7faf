/*
 * On the server, aims a ray from the caster, picks a burst point, works out the travel time from
 * the wand tip at the configured speed, and starts a GardevoirMoonRunner that strikes everything
 * in the burst sphere once that time has passed. The same cast sends one RPC whose quaternion
 * carries the start point in x, y and z and packs radius and travel into w. Clients unpack w and
 * play the flying round and its burst.
 */
using System;
using BepInEx.Logging;
using YAPYAP;
using FMODUnity;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // Gardevoir's Moonblast: a moon round flies from the wand tip to the aimed point and bursts
    // there. The burst is a sphere test on the server; each thing it hits is broken (valuables)
    // or struck and pushed outward, away from the burst center, and upward.
    public class GardevoirMoonSpell : Spell
    {
        const SpellEffectType MoonEffect = (SpellEffectType)Fx.GardevoirMoonCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 start, out Vector3 dir);
                NetworkIdentity casterId = NetworkcasterIdentity;
                float range = Mathf.Clamp(Cfg.GardevoirMoonRange.Value, 3f, 80f);
                Combat.TargetHit aim = Combat.CastForTarget(casterId, netIdentity, start, dir, range, 0.6f);
                // When nothing is hit, the burst point is pulled 0.3 back along the aim.
                Vector3 hit = aim.Found ? aim.Point : aim.Point - dir * 0.3f; // bursting just short is nicest
                // the ball flies from where it's shown - the wand tip
                Vector3 flyFrom = PokeAim.WandTip(this, out Vector3 tip) ? tip : start;

                float speed = Mathf.Clamp(Cfg.GardevoirMoonSpeed.Value, 2f, 60f);
                // Distance 20 at speed 10 gives 2 s; the result is kept to 0.1–6 s.
                float travel = Mathf.Clamp(Vector3.Distance(flyFrom, hit) / speed, 0.1f, 6f);
                float radius = Mathf.Clamp(Cfg.GardevoirMoonRadius.Value, 0.5f, 10f);
                GardevoirMoonRunner.Begin(casterId, hit, travel, radius);
                // The radius is stored in tenths times 100 and the travel is added: radius 2.5
                // with travel 1.2 gives 2501.2. Travel never reaches 100, so the two parts do not
                // overlap.
                RpcPlayEffect(MoonEffect, hit,
                    new Quaternion(flyFrom.x, flyFrom.y, flyFrom.z, travel + Mathf.Round(radius * 10f) * 100f));
            }
            catch (Exception e) { Plugin.Log.LogError("Moonblast failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == MoonEffect)
            {
                // Decodes the hundreds: floor(2501.2/100 + 0.0001) = 25. The small addition keeps
                // a value stored a hair below a whole number from flooring one too low.
                float radius = Mathf.Floor(rotation.w / 100f + 0.0001f);
                // 2501.2 − 2500 leaves the travel, 1.2.
                float travel = rotation.w - radius * 100f;
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                // 25 tenths back to a radius of 2.5, never below 0.5.
                Fx.GardevoirMoon(from, position, travel, Mathf.Max(0.5f, radius / 10f),
                    spellData != null ? spellData.impactEvent : default(EventReference));
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Carries the moon round: after the travel time (the wand tip to the burst point, at the
    // round's own speed) everything in the zone is hit in one frame.
    internal class GardevoirMoonRunner : MonoBehaviour
    {
        /// <summary>
        /// Fields are set once in Begin; at is the game time at which the burst fires.
        /// </summary>
        NetworkIdentity caster;
        Vector3 point;
        float at;
        float radius;

        public static void Begin(NetworkIdentity caster, Vector3 point, float travel, float radius)
        {
            GardevoirMoonRunner r = new GameObject("MOD_GardevoirMoon").AddComponent<GardevoirMoonRunner>();
            r.caster = caster; r.point = point; r.at = Time.time + travel; r.radius = radius;
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        private void Stop()
        {
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active) { UnityEngine.Object.Destroy(gameObject); return; }
            // Waits for the travel time, then fires once and destroys itself.
            if (Time.time < at) return;
            try
            {
                float force = Mathf.Clamp(Cfg.GardevoirMoonForce.Value, 0f, 60f);
                int hits = 0;
                foreach (Combat.Victim v in Combat.GatherSphere(caster, point, radius, Combat.BreakValuables))
                {
                    if (Combat.BlockedByWall(point, v.Point,
                            caster != null ? caster.transform : null, v.Root)) continue;
                    Vector3 away = v.Point - point;
                    // A victim at the center is pushed straight up.
                    if (away.sqrMagnitude < 0.01f) away = Vector3.up;
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // Direction away from the center plus 0.4 up, normalized.
                    if (Combat.Strike(v, caster, (away.normalized + Vector3.up * 0.4f).normalized,
                            Mathf.Max(0, Cfg.GardevoirMoonEnemyDamage.Value),
                            Mathf.Max(0, Cfg.GardevoirMoonPlayerDamage.Value),
                            Mathf.Max(0, Cfg.GardevoirMoonPropDamage.Value), force))
                        hits++;
                }
                Plugin.Log.LogInfo(string.Format("Moonblast: {0} hit(s).", hits));
            }
            catch (Exception e) { Plugin.Log.LogError("Moonblast burst failed: " + e); }
            // Destroys itself even when the burst threw.
            UnityEngine.Object.Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
