/*
 * Server-side instant spell that puts the caster on a flying car for a configured time. The server
 * starts a runner that sweeps a sphere just ahead of the pawn every 0.1 s and strikes whatever it
 * overlaps. One effect RPC tells every client to mount that pawn, passing the duration, speed and
 * climb values. Runners are kept per pawn in a static map, so a second cast while one is alive
 * only extends its end time. A runner is destroyed when its time passes, when the pawn dies or is
 * gone, when the server is no longer active, or when a round starts or ends.
 */
using BepInEx.Logging;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class RonBrokenCarSpell : Spell
    {
        private const int CarFx = Fx.RonBrokenCarCode;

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
                // Duration is clamped to 1–60 s, and the runner lives 0.6 s longer than that; a
                // configured 10 gives a runner lasting 10.6 s.
                float duration = Mathf.Clamp(Cfg.RonBrokenCarSeconds.Value, 1f, 60f);
                RonBrokenCarRunner.Begin(casterPawn, duration + 0.6f);
                casterPawn.NotifyTeleported();
                // The rotation carries the caster's netId, the duration, the speed clamped to 2–40
                // and the climb clamped to 0.5–30, all read back on clients.
                RpcPlayEffect((SpellEffectType)CarFx, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId,
                        duration,
                        Mathf.Clamp(Cfg.RonBrokenCarSpeed.Value, 2f, 40f),
                        Mathf.Clamp(Cfg.RonBrokenCarClimb.Value, 0.5f, 30f)));
                Plugin.Log.LogInfo($"Flying Car for {duration:0}s.");
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError("Flying Car failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == CarFx)
            {
                // Resolves the pawn from the netId in x; if this client can't find it, neither the
                // mount nor the sound happens.
                var pawn = HermioneShared.ById(rotation.x);
                if (pawn == null) return;
                MountFx.Begin<RonBrokenCarMount>(pawn, rotation.y, rotation.z, rotation.w, Cfg.RonBrokenCarThirdPerson.Value);
                Fx.PlaySound(spellData != null ? spellData.startEvent : default, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    internal class RonBrokenCarRunner : MonoBehaviour
    {
        /// <summary>
        /// Maps each pawn to its live runner. OnDestroy removes an entry only while the entry still
        /// points at that runner.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Pawn, RonBrokenCarRunner> Active =
            new System.Collections.Generic.Dictionary<Pawn, RonBrokenCarRunner>();

        private Pawn pawn;
        private float until;
        private float next;
        private Vector3 last;
        /// <summary>
        /// Time of the last strike for each object, so any one object is struck at most once every
        /// 0.5 s.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Object, float> lastHit =
            new System.Collections.Generic.Dictionary<Object, float>();

        public static void Begin(Pawn pawn, float seconds)
        {
            // The old != null test uses Unity's destroyed-object check, so an entry left by a
            // destroyed runner falls through and is replaced by a new runner.
            if (Active.TryGetValue(pawn, out var old) && old != null)
            {
                // Keeps the later end time: with 5 s left, a new 10.6 s cast moves the end to now
                // + 10.6, while a shorter cast never cuts the ride short.
                old.until = Mathf.Max(old.until, Time.time + seconds);
                return;
            }
            var runner = new GameObject("MOD_RonBrokenCar").AddComponent<RonBrokenCarRunner>();
            runner.pawn = pawn;
            runner.until = Time.time + seconds;
            // The first sweep waits 0.6 s after the runner starts.
            runner.next = Time.time + 0.6f;
            runner.last = pawn.transform.position;
            Active[pawn] = runner;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        /// <summary>
        /// Runs from the static round events; the Unity null check skips Destroy if this runner is
        /// already gone.
        /// </summary>
        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!Mirror.NetworkServer.active || pawn == null || pawn.IsDead || Time.time > until)
            {
                Destroy(gameObject);
                return;
            }
            // Sweeps are throttled to one every 0.1 s.
            if (Time.time < next) return;
            next = Time.time + 0.1f;
            try
            {
                var now = pawn.transform.position;
                var travel = now - last;
                last = now;
                // Forward is the movement since the last sweep; a pawn that hasn't moved falls
                // back to its flattened facing.
                var forward = travel.sqrMagnitude > 0.0001f ? travel.normalized : DomainHelpers.Flat(pawn.transform.forward).normalized;
                // The sphere sits 0.4 below the pawn and 0.9 ahead of it along the travel
                // direction, and its radius is clamped to 0.5–6.
                var point = now + Vector3.down * 0.4f + forward * 0.9f;
                float radius = Mathf.Clamp(Cfg.RonBrokenCarRadius.Value, 0.5f, 6f);
                foreach (var v in Combat.GatherSphere(pawn.netIdentity, point, radius, false))
                {
                    if (v.Key == null) continue;
                    if (lastHit.TryGetValue(v.Key, out float time) && Time.time - time < 0.5f) continue;
                    lastHit[v.Key] = Time.time;
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // Knockback is the travel direction tilted up by 0.3 and then normalized; all
                    // three damage values are floored at 0.
                    Combat.Strike(v, pawn.netIdentity, (forward + Vector3.up * 0.3f).normalized,
                        Mathf.Max(0, Cfg.RonBrokenCarEnemyDamage.Value),
                        Mathf.Max(0, Cfg.RonBrokenCarPlayerDamage.Value),
                        Mathf.Max(0, Cfg.RonBrokenCarPropDamage.Value), 14f);
                }
            }
            catch (System.Exception ex) { Plugin.Log.LogWarning("Flying Car: " + ex.Message); }
        }

        private void OnDestroy()
        {
            // Unsubscribes from the static events so they stop referring to this destroyed runner.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (pawn != null && Active.TryGetValue(pawn, out var value) && value == this) Active.Remove(pawn);
        }
    }
}
