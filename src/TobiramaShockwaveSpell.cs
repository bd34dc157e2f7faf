/*
 * Casts an expanding water ring on the server. OnSpellActivate clamps the configured radius and
 * duration and finds a ground point under the caster. It spawns a TobiramaShockwaveRunner to do
 * the hits over time, and sends one effect RPC so clients draw the ring. The runner ticks in
 * Update: it grows a front radius from elapsed time and hits each victim once as the front reaches
 * it, pushing the victim away from the centre. Radius and duration travel to clients in the x and
 * y of a Quaternion, which the RPC handler reads back.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Water Shockwave.
    ///
    /// A spreading ground ring. When it appears it TRAVELS outward over a set time and
    /// reaches its farthest point last, so whatever sits near the caster is hit first.
    ///
    /// Anything caught in it is struck and knocked back away from the centre.
    /// </summary>
    public class TobiramaShockwaveSpell : Spell
    {
        /// <summary>
        /// Casts an Fx code into the effect enum, so the RPC handler can tell this spell's ring
        /// apart from effects the base class handles.
        /// </summary>
        private const SpellEffectType WaterShockwaveEffect = (SpellEffectType)Fx.TobiramaShockwaveCode;

        public override bool IsInstantCast { get { return true; } }

        /// <summary>
        /// spellData is filled from SpellDataStore only when it is empty, and before base.Awake, so
        /// it is already set when the base runs.
        /// </summary>
        protected override void Awake()
        {
            if (this.spellData == null)
                this.spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            // Hits and the runner exist only on the server; clients learn of the cast only through
            // the RPC below. Without a caster there is nothing to centre the ring on.
            if (!NetworkServer.active || this.casterPawn == null)
                return;

            try
            {
                Transform caster = this.casterPawn.transform;
                // The search starts 0.3 m above the caster's position, so it begins just above the
                // floor the caster stands on.
                Vector3 origin = Combat.GroundBelow(caster.position + Vector3.up * 0.3f, caster, 3f);
                // Clamped so a bad config still gives a ring of 3 to 40 m, grown over 0.3 to 6 s.
                float radius = Mathf.Clamp(Cfg.TobiramaShockwaveRadius.Value, 3f, 40f);
                float seconds = Mathf.Clamp(Cfg.TobiramaShockwaveSeconds.Value, 0.3f, 6f);

                GameObject go = new GameObject("MOD_TobiramaShockwave");
                TobiramaShockwaveRunner r = go.AddComponent<TobiramaShockwaveRunner>();
                // Init runs in the same call as AddComponent, so the fields are set before the
                // runner's first Update.
                r.Init(NetworkcasterIdentity, origin, radius, seconds);

                // The Quaternion only carries values: x is the radius and y the duration, for
                // example (12, 1.5, 0, 0), unpacked in the handler below.
                RpcPlayEffect(WaterShockwaveEffect,
                    origin, new Quaternion(radius, seconds, 0f, 0f));

                Plugin.Log.LogInfo(string.Format(
                    "Water Shockwave: {0:0.#}m wave.", radius));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Water Shockwave failed: " + e);
            }
        }

        /// <summary>
        /// Runs on each client that receives the RPC. Only this spell's code is drawn here; any
        /// other code goes to the base.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == WaterShockwaveEffect)
            {
                // The caster's transform is passed when the identity exists, otherwise null. The
                // sound is spellData's impact event, or a default reference when spellData is
                // missing.
                Fx.TobiramaShockwave(position, rotation.x, rotation.y,
                    NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null,
                    this.spellData != null ? this.spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    /// <summary>
    /// Drives the spreading ring. Each victim is hit the moment the wavefront reaches it,
    /// and is remembered, so the outer ring arrives later than the inner one.
    /// </summary>
    internal class TobiramaShockwaveRunner : MonoBehaviour
    {
        private Mirror.NetworkIdentity caster;
        private Vector3 center;
        private float radius;
        private float seconds;

        /// <summary>
        /// t is the seconds since the runner spawned. nextTick is the t at which the next hit pass
        /// may run.
        /// </summary>
        private float t;
        private float nextTick;
        /// <summary>
        /// Counts struck victims, for the log line written when the runner ends.
        /// </summary>
        private int hits;
        /// <summary>
        /// Keys of victims already taken, so a victim still inside the ring on later ticks is not
        /// struck again.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<Object> done =
            new System.Collections.Generic.HashSet<Object>();

        public void Init(Mirror.NetworkIdentity caster, Vector3 center, float radius, float seconds)
        {
            this.caster = caster;
            this.center = center;
            this.radius = radius;
            this.seconds = seconds;
        }

        private void Update()
        {
            // The runner only acts on the server; anywhere else it removes itself at once.
            if (!NetworkServer.active) { Object.Destroy(gameObject); return; }

            t += Time.deltaTime;
            // A hit pass runs at most every 0.05 s. nextTick starts at 0, so the first frame
            // always runs one.
            if (t < nextTick) return;
            nextTick = t + 0.05f;

            try
            {
                // Takes the front radius for the current time from WaveFront. The gather sphere is
                // 0.6 m wider and lifted 1 m, and each point is then trimmed to the front by its
                // flat distance.
                float front = TobiramaWater.WaveFront(t, radius, seconds);
                // Damage values floor at 0 and force is clamped to 0..80. They are read again on
                // every pass.
                int enemyD = Mathf.Max(0, Cfg.TobiramaShockwaveEnemyDamage.Value);
                int playerD = Mathf.Max(0, Cfg.TobiramaShockwavePlayerDamage.Value);
                int propD = Mathf.Max(0, Cfg.TobiramaShockwavePropDamage.Value);
                float force = Mathf.Clamp(Cfg.TobiramaShockwaveForce.Value, 0f, 80f);
                Transform casterT = caster != null ? caster.transform : null;
                Vector3 wallOrigin = center + Vector3.up * 0.8f;

                // A victim is taken once, when the expanding front reaches it.
                foreach (Combat.Victim v in Combat.GatherSphere(caster,
                    center + Vector3.up * 1f, front + 0.6f, Combat.BreakValuables))
                {
                    Object key = v.Key;
                    if (key == null || done.Contains(key)) continue;

                    Vector3 flat = v.Point - center;
                    flat.y = 0f;
                    float dist = flat.magnitude;
                    // A point more than 0.3 m beyond the front is skipped without being marked, so
                    // it is tried again once the front grows. With a front of 5, a point 5.2 m out
                    // is taken now, and one 5.4 m out waits.
                    if (dist > front + 0.3f) continue;                       // front not here yet
                    // Only points from 3 m below to 4.5 m above the centre count; any other point
                    // is skipped unmarked.
                    if (v.Point.y > center.y + 4.5f || v.Point.y < center.y - 3f) continue;  // other level
                    // The key is marked before the wall check, so a victim behind a wall at first
                    // contact is never retried.
                    done.Add(key);

                    // A wall in the way stops it like any other spell.
                    if (Combat.BlockedByWall(wallOrigin, v.Point, casterT, v.Root)) continue;

                    // Pushes outward horizontally with 0.35 up, then normalizes. A victim within
                    // 0.05 m of the centre has no outward direction, so it is pushed along world
                    // forward instead.
                    Vector3 push = ((dist > 0.05f ? flat / dist : Vector3.forward) + Vector3.up * 0.35f).normalized;

                    // Players bypass Strike: they are hit only when friendly fire is on and player
                    // damage is positive.
                    if (v.Player != null)
                    {
                        if (Cfg.FriendlyFire.Value && playerD > 0)
                        {
                            Combat.HitPlayer(v.Player, playerD, force, push, caster, true);
                            hits++;
                        }
                    }
                    else if (Combat.Strike(v, caster, push, enemyD, playerD, propD, force))
                        hits++;
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Water Shockwave failed: " + e);
                // Moves t past the end, so the check below destroys the runner in this same frame.
                t = seconds + 1f;
            }

            // The runner lives 0.15 s past the set duration, then logs its total and removes
            // itself.
            if (t >= seconds + 0.15f)
            {
                Plugin.Log.LogInfo("Water Shockwave: " + hits + " hit(s).");
                Object.Destroy(gameObject);
            }
        }
    }
}
