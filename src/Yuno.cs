/*
 * Four NoelleSpell spells. Cast does the gameplay work, either immediately (Gust) or by spawning a
 * runner MonoBehaviour that deals damage over time, and Show builds the matching client effect
 * from the packed Quaternion. Each runner destroys itself when it is not on a server, when it
 * finishes, or when RoundEvents fires Started or Ended, and it unsubscribes in OnDestroy. The
 * shower sends a seed so YunoShowerPlan yields the same blade layout for the server runner and the
 * client effect. Spirit Dive only sends data; the flight is driven by the caster's own client.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Tornado Fang: a whirlwind that runs ahead along where you look.
    public class YunoTornadoSpell : NoelleSpell
    {
        protected override string Label { get { return "Tornado Fang"; } }

        protected override void Cast()
        {
            Vector3 eye, dir;
            PokeAim.Get(casterPawn, out eye, out dir);
            Vector3 look = NoelleKit.Flat(dir);
            // The whirlwind starts 0.9 m up and 0.8 m ahead of the caster, along the flattened
            // look direction.
            Vector3 start = casterPawn.transform.position + Vector3.up * 0.9f + look * 0.8f;
            float range = Mathf.Clamp(Cfg.YunoTornadoRange.Value, 3f, 80f);
            // The travel is the clear distance along the look direction, but never under 1.5 m;
            // with a wall 1 m ahead it still travels 1.5 m.
            float travel = Mathf.Max(1.5f, Combat.FreeDistance(start, look, range, 0.4f, casterPawn.transform));
            float speed = Mathf.Clamp(Cfg.YunoTornadoSpeed.Value, 2f, 60f);
            GameObject go = new GameObject("MOD_YunoTornado");
            go.AddComponent<YunoTornadoRunner>().Init(NetworkcasterIdentity, start, look, travel, speed);
            // The flat look direction goes in x and y, travel in z and speed in w. Show rebuilds
            // the look direction with y = 0.
            Send(Fx.YunoTornadoCode, start, new Quaternion(look.x, look.z, travel, speed));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.YunoTornadoCode) return false;
            Vector3 look = new Vector3(data.x, 0f, data.y);
            GameObject fx = new GameObject("MOD_YunoTornadoFx");
            fx.AddComponent<YunoTornadoFx>().Init(position, look, data.z, data.w,
                Mathf.Clamp(Cfg.YunoTornadoRadius.Value, 0.5f, 5f));
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // Travels over the time it lasts, hits what it passes -- once each, then may
    // again -- before it dissipates.
    internal class YunoTornadoRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 start, dir;
        private float travel, speed, t, nextTick;
        /// <summary>
        /// This map holds the last hit time for each victim key, so a victim can be struck again
        /// once HitEvery has passed.
        /// </summary>
        private readonly Dictionary<UnityEngine.Object, float> lastHit = new Dictionary<UnityEngine.Object, float>();

        public void Init(NetworkIdentity caster, Vector3 start, Vector3 dir, float travel, float speed)
        {
            this.caster = caster; this.start = start; this.dir = dir; this.travel = travel; this.speed = speed;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // A runner that is not on a server removes itself at once.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // The distance covered is capped at travel. With speed 10 at t = 0.5 the whirlwind is
            // 5 m out.
            float along = Mathf.Min(travel, t * speed);
            // Hits are checked every 0.15 s of Time.time. nextTick starts at 0, so the first frame
            // checks.
            if (Time.time >= nextTick)
            {
                nextTick = Time.time + 0.15f;
                Vector3 where = start + dir * along;
                float radius = Mathf.Clamp(Cfg.YunoTornadoRadius.Value, 0.5f, 5f);
                float each = Mathf.Clamp(Cfg.YunoTornadoHitEvery.Value, 0.1f, 5f);
                float force = Mathf.Clamp(Cfg.YunoTornadoForce.Value, 0f, 60f);
                foreach (Combat.Victim v in Combat.GatherCapsule(caster,
                    where + Vector3.down * 0.7f, where + Vector3.up * 1.2f, radius, Combat.BreakValuables))
                {
                    UnityEngine.Object key = v.Key;
                    if (key == null) continue;
                    float last;
                    // With each = 1, a victim hit at time 2.0 is ignored until 3.0, and then
                    // struck on the first tick at or after that.
                    if (lastHit.TryGetValue(key, out last) && Time.time - last < each) continue;
                    lastHit[key] = Time.time;
                    // Kicks them up and around with it.
                    Vector3 round = Vector3.Cross(Vector3.up, dir)
                        * (Vector3.Dot(v.Point - where, Vector3.Cross(Vector3.up, dir)) >= 0 ? 1f : -1f);
                    // The forward, sideways (0.4) and upward (0.35) parts are combined and
                    // normalized into one direction.
                    Vector3 away = (dir + round * 0.4f + Vector3.up * 0.35f).normalized;
                    Combat.Strike(v, caster, away,
                        Mathf.Max(0, Cfg.YunoTornadoEnemyDamage.Value),
                        Mathf.Max(0, Cfg.YunoTornadoPlayerDamage.Value),
                        Mathf.Max(0, Cfg.YunoTornadoPropDamage.Value), force);
                }
            }
            // The runner lives at least travel / speed seconds before it is removed.
            if (along >= travel) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the events from holding a destroyed runner.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    // Wind Blade Shower: blades fall one after another over an area around
    // where you aim.
    public class YunoShowerSpell : NoelleSpell
    {
        protected override string Label { get { return "Wind Blade Shower"; } }

        protected override void Cast()
        {
            Vector3 eye, dir;
            PokeAim.Get(casterPawn, out eye, out dir);
            float range = Mathf.Clamp(Cfg.YunoShowerRange.Value, 3f, 80f);
            Combat.TargetHit target = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, dir, range, 0.6f);
            // When nothing was hit, the point is pulled 0.3 back toward the caster before being
            // floored.
            Vector3 center = NoelleKit.Floor(target.Found ? target.Point : target.Point - dir * 0.3f,
                casterPawn.transform);
            // The seed is sent to clients so their blade layout matches the server's.
            int seed = BellatrixShared.NewId();
            int blades = Mathf.Clamp(Cfg.YunoShowerBlades.Value, 1, 60);
            float radius = Mathf.Clamp(Cfg.YunoShowerRadius.Value, 1f, 15f);
            float seconds = Mathf.Clamp(Cfg.YunoShowerSeconds.Value, 0.2f, 10f);
            GameObject go = new GameObject("MOD_YunoShower");
            go.AddComponent<YunoShowerRunner>().Init(NetworkcasterIdentity, center, seed, blades, radius, seconds);
            // The packing is seed in x, blade count in y, radius in z and seconds in w. Show
            // rounds x and y back to ints.
            Send(Fx.YunoShowerCode, center, new Quaternion(seed, blades, radius, seconds));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.YunoShowerCode) return false;
            GameObject fx = new GameObject("MOD_YunoShowerFx");
            fx.AddComponent<YunoShowerFx>().Init(position, Mathf.RoundToInt(data.x), Mathf.RoundToInt(data.y),
                data.z, data.w, Impact);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // Same seed gives the same blades on the server as every client.
    internal static class YunoShowerPlan
    {
        /// <summary>
        /// Each blade lands this long after its scheduled time; the runner adds it before dealing
        /// damage.
        /// </summary>
        public const float FallTime = 0.35f;

        public static void Make(int seed, int blades, float radius, float seconds,
            out Vector3[] offsets, out float[] times)
        {
            // The order of the random draws defines the layout, so both sides get the same blades
            // only while they call Make with the same arguments.
            System.Random rng = new System.Random(seed);
            offsets = new Vector3[blades];
            times = new float[blades];
            for (int i = 0; i < blades; i++)
            {
                float angle = (float)rng.NextDouble() * Mathf.PI * 2f;
                // The square root spreads blades evenly over the disc's area rather than crowding
                // the centre; a draw of 0.25 gives half the radius.
                float span = Mathf.Sqrt((float)rng.NextDouble()) * radius;
                offsets[i] = new Vector3(Mathf.Cos(angle) * span, 0f, Mathf.Sin(angle) * span);
                // Times are spread evenly over seconds, plus up to 0.08 of jitter. With 5 blades
                // over 2 s, they fall at 0, 0.5, 1, 1.5 and 2. A single blade gets 0 and no jitter
                // draw.
                times[i] = blades <= 1 ? 0f : seconds * i / (blades - 1) + (float)rng.NextDouble() * 0.08f;
            }
        }
    }

    internal class YunoShowerRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 center;
        private Vector3[] offsets;
        private float[] times;
        private int next;
        private float t;

        public void Init(NetworkIdentity caster, Vector3 center, int seed, int blades, float radius, float seconds)
        {
            this.caster = caster;
            this.center = center;
            YunoShowerPlan.Make(seed, blades, radius, seconds, out offsets, out times);
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // The while loop lets several blades land in one long frame, so none is skipped.
            while (next < offsets.Length && t >= times[next] + YunoShowerPlan.FallTime)
            {
                Vector3 at = center + offsets[next];
                Combat.SmashArea(caster, at, Mathf.Clamp(Cfg.YunoShowerBladeRadius.Value, 0.3f, 5f),
                    Mathf.Max(0, Cfg.YunoShowerEnemyDamage.Value),
                    Mathf.Max(0, Cfg.YunoShowerPlayerDamage.Value),
                    Mathf.Max(0, Cfg.YunoShowerPropDamage.Value), 6f, 0.2f);
                next++;
            }
            // The runner is removed once the last blade has landed; zero blades cannot happen,
            // because the count is clamped to at least 1.
            if (next >= offsets.Length) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    // Gust: compressed air straight out in front.
    public class YunoGustSpell : NoelleSpell
    {
        protected override string Label { get { return "Gust"; } }

        protected override void Cast()
        {
            Vector3 eye, dir;
            PokeAim.Get(casterPawn, out eye, out dir);
            Vector3 look = NoelleKit.Flat(dir);
            float range = Mathf.Clamp(Cfg.YunoGustRange.Value, 2f, 40f);
            // The configured angle is the full cone width: 90 becomes 45 degrees either side of
            // the look direction.
            float half = Mathf.Clamp(Cfg.YunoGustAngle.Value, 10f, 180f) * 0.5f;
            float force = Mathf.Clamp(Cfg.YunoGustForce.Value, 0f, 120f);
            Vector3 from = casterPawn.transform.position + Vector3.up;

            int caught = 0;
            foreach (Combat.Victim v in Combat.GatherSphere(NetworkcasterIdentity, from, range, Combat.BreakValuables))
            {
                Vector3 toIt = v.Point - from; toIt.y = 0f;
                // Things within 0.5 m horizontally (0.25 squared) skip the angle test, so anything
                // right at the caster is caught.
                if (toIt.sqrMagnitude > 0.25f && Vector3.Angle(look, toIt) > half) continue;
                if (Combat.BlockedByWall(from, v.Point, casterPawn.transform, v.Root)) continue;
                Vector3 shove = (look + Vector3.up * 0.3f).normalized;
                if (v.Player != null)
                {
                    // Players take damage only with friendly fire on. Otherwise a non-kinematic
                    // body gets a velocity push at 30% force.
                    int damage = Cfg.FriendlyFire.Value ? Mathf.Max(0, Cfg.YunoGustPlayerDamage.Value) : 0;
                    Rigidbody body = v.Player.GetComponent<Rigidbody>();
                    if (damage > 0)
                        Combat.HitPlayer(v.Player, damage, force, shove, NetworkcasterIdentity, true);
                    else if (body != null && !body.isKinematic) body.AddForce(shove * force * 0.3f, ForceMode.VelocityChange);
                    caught++;
                }
                else if (v.Prop != null)
                {
                    Rigidbody body = v.Prop.GetComponent<Rigidbody>() ?? v.Prop.GetComponentInChildren<Rigidbody>();
                    // Props get an impulse scaled by the game's mass-clamped force.
                    if (body != null && !body.isKinematic) body.AddForce(shove * GameManager.GetMassClampedForce(force, body.mass), ForceMode.Impulse);
                    caught++;
                }
                else if (Combat.Strike(v, NetworkcasterIdentity, shove,
                    Mathf.Max(0, Cfg.YunoGustEnemyDamage.Value), 0, 0, force)) caught++;
            }
            // The flat look direction goes in x and y, range in z and half-angle in w.
            Send(Fx.YunoGustCode, from, new Quaternion(look.x, look.z, range, half));
            Plugin.Log.LogInfo(string.Format("Gust hit {0} thing(s).", caught));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.YunoGustCode) return false;
            new GameObject("MOD_YunoGustFx").AddComponent<YunoGustFx>()
                .Init(position, new Vector3(data.x, 0f, data.y), data.z, data.w);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // Spirit Dive: flight for a while, driven on the caster's own client.
    public class YunoDiveSpell : NoelleSpell
    {
        protected override string Label { get { return "Spirit Dive"; } }

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.YunoDiveSeconds.Value, 2f, 600f);
            casterPawn.NotifyTeleported();
            // The packing is seconds in x, speed in y, climb in z and caster netId in w.
            Send(Fx.YunoDiveCode, casterPawn.transform.position,
                new Quaternion(seconds, Mathf.Clamp(Cfg.YunoDiveSpeed.Value, 1f, 40f),
                    Mathf.Clamp(Cfg.YunoDiveClimb.Value, 0.5f, 30f), casterPawn.netId));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.YunoDiveCode) return false;
            Pawn her = CasterNamed(data.w);
            if (her == null) return true;
            // Flight runs only on the caster's own client; every client sees the wind ribbons for
            // the same duration.
            if (her.isLocalPlayer) CrackFlight.Begin(her, data.x, data.y, data.z);
            new GameObject("MOD_YunoDiveFx").AddComponent<YunoWindRibbonsFx>().Init(her.transform, data.x);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
