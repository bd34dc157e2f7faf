/*
 * Runs a sword swarm that chases the caster's crosshair. The spell clamps its settings, starts a
 * server-side runner object and sends one effect RPC for the clients' visuals. Each frame, the
 * runner moves a center point toward the aim point without passing walls. Every quarter second it
 * strikes whatever lies in a sphere around that center. It ends on timeout, round start or end,
 * server loss, caster death or any error, and unsubscribes from round events when destroyed.
 */
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    internal static class ByakuyaShared
    {
        /// <summary>
        /// Returns the hit point of a cast along the caster's aim, pulled 0.4 units back toward the
        /// caster so the swarm stops in front of the surface.
        /// </summary>
        public static Vector3 AimPoint(YAPYAP.Pawn caster, float range)
        {
            Vector3 eye, aim;
            PokeAim.Get(caster, out eye, out aim);
            return Combat.CastForTarget(caster.netIdentity, null, eye, aim, range, 0f).Point - aim * 0.4f;
        }

        public static Vector3 Step(Vector3 from, Vector3 to, float maxStep, Transform casterRoot)
        {
            Vector3 next = Vector3.MoveTowards(from, to, maxStep);
            if ((next - from).sqrMagnitude < 1e-06f) return from;
            if (Combat.BlockedByWall(from, next, casterRoot, null))
            {
                Vector3 delta = next - from;
                float free = Combat.FreeDistance(from, delta.normalized, delta.magnitude, 0.2f, casterRoot);
                // Stops 0.25 short of the obstacle and never moves backwards. For example, a
                // 1-unit step with 0.6 units free advances 0.35.
                return from + delta.normalized * Mathf.Max(0f, free - 0.25f);
            }
            return next;
        }
    }

    /// <summary>
    /// Sword swarm that follows the crosshair and cuts whatever it passes.
    /// </summary>
    public class ByakuyaSenbonSpell : YAPYAP.Spell
    {
        private const int SenbonFx = Fx.ByakuyaSenbonCode;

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
                float seconds = Mathf.Clamp(Cfg.ByakuyaSenbonSeconds.Value, 0.5f, 30f);
                float range = Mathf.Clamp(Cfg.ByakuyaSenbonRange.Value, 3f, 80f);
                float speed = Mathf.Clamp(Cfg.ByakuyaSenbonSpeed.Value, 1f, 60f);
                float hitRadius = Mathf.Clamp(Cfg.ByakuyaSenbonRadius.Value, 0.3f, 8f);
                Vector3 eye, aim;
                PokeAim.Get(casterPawn, out eye, out aim);
                Vector3 start;
                Vector3 tip;
                start = (PokeAim.WandTip(this, out tip)) ? tip : eye;
                // All damage comes from the runner on the server; the RPC below is only for
                // visuals.
                ByakuyaSenbonRunner.Begin(casterPawn, start, seconds, range, speed, hitRadius);
                // w = speed + round(radius × 10) × 100, so speed 12 and radius 1.5 give 12 + 1500
                // = 1512. Speed is clamped to 1–60, so it never spills into the radius part.
                RpcPlayEffect((YAPYAP.SpellEffectType)SenbonFx, start,
                    new Quaternion(casterPawn.netId, seconds, range,
                        speed + Mathf.Round(hitRadius * 10f) * 100f));
                Plugin.Log.LogInfo($"Senbonzakura for {seconds:0.#}s.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Senbonzakura failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SenbonFx)
            {
                YAPYAP.Pawn caster = Who.Named(rotation.x, ToshiroKit.Caster(this));
                // floor(1512 / 100) / 10 = 1.5 recovers the radius to a tenth; here it is held in
                // the value named speed and raised to at least 0.3 below.
                float speed = Mathf.Floor(rotation.w / 100f) / 10f;
                // The remainder, 1512 − 1500 = 12, is the swarm speed, held here in the value
                // named seconds.
                float seconds = rotation.w - Mathf.Floor(rotation.w / 100f) * 100f;
                Fx.ByakuyaSenbon(this, caster, PokeAim.StartPoint(this, position),
                    rotation.y, rotation.z, seconds, Mathf.Max(0.3f, speed));
                Fx.PlaySound(spellData == null
                    ? default(FMODUnity.EventReference) : spellData.castEvent, position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server-side runner: moves the swarm toward the crosshair and cuts
    /// whatever it touches every quarter second. Ends at timeout, round
    /// start or end, or when the caster is gone or dead.
    /// </summary>
    internal class ByakuyaSenbonRunner : MonoBehaviour
    {
        private YAPYAP.Pawn caster;
        private NetworkIdentity casterId;
        private Vector3 center;
        private Vector3 aim;
        private float until;
        private float range;
        private float speed;
        private float radius;
        private float nextTick;
        private float nextAim;
        private int hits;

        public static void Begin(YAPYAP.Pawn caster, Vector3 start, float seconds, float range,
            float speed, float radius)
        {
            // Each cast gets its own runner GameObject, and the round events destroy it if a round
            // starts or ends first.
            var dance = new GameObject("MOD_ByakuyaSenbon").AddComponent<ByakuyaSenbonRunner>();
            dance.caster = caster;
            dance.casterId = caster.netIdentity;
            dance.center = start;
            dance.aim = start;
            dance.until = Time.time + seconds;
            dance.range = range;
            dance.speed = speed;
            dance.radius = radius;
            // The first strike comes a quarter second after casting. nextAim starts at zero, so
            // the aim is resolved on the first Update.
            dance.nextTick = Time.time + 0.25f;
            RoundEvents.Started += dance.Stop;
            RoundEvents.Ended += dance.Stop;
        }

        private void Stop()
        {
            // The Unity null check skips Destroy when the object is already destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead ||
                Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            try
            {
                if (Time.time >= nextAim)
                {
                    // Re-resolve the aim point ~12 Hz so the crosshair is
                    // chasable without a raycast every Update.
                    nextAim = Time.time + 0.08f;
                    aim = ByakuyaShared.AimPoint(caster, range);
                }
                // The center moves at most speed × deltaTime per frame, so it travels speed units
                // per second toward the latest aim point.
                center = ByakuyaShared.Step(center, aim, speed * Time.deltaTime,
                    caster.transform);
                if (Time.time < nextTick) return;
                // Adding to nextTick instead of resetting it keeps strikes on a fixed 0.25 second
                // schedule. After a long frame, later frames catch up one tick each.
                nextTick += 0.25f;
                foreach (Combat.Victim victim in Combat.GatherSphere(casterId, center,
                    radius, Combat.BreakValuables))
                {
                    if (victim.Npc != null) victim.Npc.CollisionHitThisFrame = false;
                    Vector3 d = victim.Point - center;
                    // The direction given to Strike points from the center to the victim. A victim
                    // within 0.1 of the center gets straight up instead.
                    if (Combat.Strike(victim, casterId, d.sqrMagnitude > 0.01f ? d : Vector3.up,
                        Cfg.ByakuyaSenbonEnemyDamage.Value,
                        Cfg.ByakuyaSenbonPlayerDamage.Value,
                        Cfg.ByakuyaSenbonPropDamage.Value,
                        1.5f))
                        hits++;
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Senbonzakura failed: " + e);
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Unsubscribing here stops the static round events from holding references to a
            // destroyed runner.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            Plugin.Log.LogInfo($"Senbonzakura ended ({hits} cut(s)).");
        }
    }
}
