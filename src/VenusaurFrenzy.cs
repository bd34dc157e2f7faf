/*
 * Frenzy Plant runs on the server: it flattens the caster's aim, measures how far the strip can
 * run before a wall, and spawns a runner object that sweeps the strip out over time, striking
 * victims and holding monsters. The strip's start and end, its width and the hold time are packed
 * into the effect RPC's position and quaternion, and every client unpacks them to draw the roots.
 * The runner destroys itself when the sweep finishes, when the server stops, on an error or at any
 * round start or end.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Frenzy Plant. A strip of roots runs out flat along the aim until a
    // wall stops it, striking everything it passes and holding the struck
    // monsters in place for a configured time. Instant cast.
    public class VenusaurFrenzySpell : Spell
    {
        public override bool IsInstantCast => true;

        /// <summary>
        /// Fills spellData from the store only when none is assigned, and does so before base.Awake
        /// runs.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }

            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server runs the cast; clients see it through the effect RPC sent below.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                Transform root = casterPawn.transform;
                Vector3 origin;
                Vector3 dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                Vector3 flat = DomainHelpers.Flat(dir);
                // Aiming almost straight up or down leaves a near-zero flat vector, so the body's
                // flattened forward is used instead.
                if (flat.sqrMagnitude < 0.0001f)
                {
                    flat = DomainHelpers.Flat(root.forward);
                }
                flat.Normalize();

                // Measure how far the strip can run at chest height before a
                // wall stops it.
                Vector3 beamOrigin = root.position + Vector3.up * 0.9f;
                float length = Mathf.Clamp(Cfg.VenusaurFrenzyLength.Value, 3f, 40f);
                // The result is floored at 1.5, so a wall directly ahead still gives a short
                // strip; with the 0.8 start offset below, that strip is 0.7 long.
                float reach = Mathf.Max(1.5f, Combat.FreeDistance(beamOrigin, flat, length, 0.4f, root));
                Vector3 from = root.position + flat * 0.8f;
                Vector3 to = root.position + flat * reach;
                float width = Mathf.Clamp(Cfg.VenusaurFrenzyWidth.Value, 0.5f, 6f);
                float hold = Mathf.Clamp(Cfg.VenusaurFrenzyHoldSeconds.Value, 0.5f, 30f);

                new GameObject("MOD_VenusaurFrenzyRunner").AddComponent<VenusaurFrenzyRunner>()
                    .Init(base.NetworkcasterIdentity, root, from, to, width, hold);

                // Width and hold are packed as tenths into the quaternion's w: width 2.5 and hold
                // 4 give 25 * 1000 + 40 = 25040. Hold is capped at 30, so its tenths stay under
                // 1000 and never spill into the width digits.
                float pack = Mathf.Round(width * 10f) * 1000f + Mathf.Round(hold * 10f);
                RpcPlayEffect(
                    (SpellEffectType)Fx.VenusaurFrenzyCode,
                    to,
                    new Quaternion(from.x, from.y, from.z, pack));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Frenzy Plant failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType,
            Vector3 position,
            Quaternion rotation)
        {
            if ((int)effectType == Fx.VenusaurFrenzyCode)
            {
                float pack = Mathf.Max(0f, rotation.w);
                // Unpacking 25040 gives floor(25.04) = 25 for width, and (25040 - 25000) / 10 = 4
                // seconds of hold; width becomes 2.5 below.
                float width = Mathf.Floor(pack / 1000f + 0.0001f);
                float hold = (pack - width * 1000f) / 10f;
                Fx.VenusaurFrenzy(
                    new Vector3(rotation.x, rotation.y, rotation.z),
                    position,
                    width / 10f,
                    hold);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(EventReference), position);
                return;
            }

            // Any other effect type goes to the base handling.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Walks the strip out over Spread seconds, strikes each victim once and
    // holds the struck monsters in place.
    internal class VenusaurFrenzyRunner : MonoBehaviour
    {
        /// <summary>
        /// Seconds the strip takes to reach its full length.
        /// </summary>
        public const float Spread = 0.6f;

        Mirror.NetworkIdentity caster;
        Transform casterRoot;
        Vector3 from;
        Vector3 to;
        float width;
        float hold;

        /// <summary>
        /// t is the time elapsed, done is the fraction of the strip already swept, and hits counts
        /// successful strikes for the final log.
        /// </summary>
        float t;
        float done;
        int hits;

        public void Init(Mirror.NetworkIdentity caster, Transform casterRoot, Vector3 from, Vector3 to, float width, float hold)
        {
            this.caster = caster;
            this.casterRoot = casterRoot;
            this.from = from;
            this.to = to;
            this.width = width;
            this.hold = hold;
            // A round start or end destroys the runner; OnDestroy removes these handlers.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        void Stop()
        {
            // Unity's null check skips the destroy when this object is already gone.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Each victim key is struck at most once, even though the capsules from successive frames
        /// overlap at their ends.
        /// </summary>
        readonly System.Collections.Generic.HashSet<UnityEngine.Object> seen =
            new System.Collections.Generic.HashSet<UnityEngine.Object>();

        void Update()
        {
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }

            // The strip walks out over time, so each frame only the newly
            // covered section is checked for victims.
            t += Time.deltaTime;
            // At t = 0.3, travel is 0.5, so this frame sweeps from the last done fraction up to
            // the strip's midpoint.
            float travel = Mathf.Clamp01(t / Spread);
            try
            {
                if (travel > done)
                {
                    Vector3 strip0 = Vector3.Lerp(from, to, done);
                    Vector3 strip1 = Vector3.Lerp(from, to, travel);
                    done = travel;
                    Vector3 beamDir = (to - from).normalized;
                    foreach (Combat.Victim v in Combat.GatherCapsule(
                        caster, strip0 + Vector3.up * 0.7f, strip1 + Vector3.up * 0.7f,
                        width * 0.5f + 0.4f, Combat.BreakValuables))
                    {
                        // seen.Add runs before the wall test, so a victim blocked by a wall once
                        // is skipped for the rest of the sweep.
                        if (v.Key == null || !seen.Add(v.Key)
                            || Combat.BlockedByWall(v.Point + Vector3.up * 0.2f, Vector3.Lerp(strip0, strip1, 0.5f) + Vector3.up * 0.7f, casterRoot, v.Root))
                        {
                            continue;
                        }
                        if (v.Npc != null)
                        {
                            v.Npc.CollisionHitThisFrame = false;
                        }
                        // The knockback points mostly upward with a slight lean along the strip;
                        // negative damage settings are clamped to 0.
                        if (Combat.Strike(v, caster, (Vector3.up + beamDir * 0.3f).normalized,
                            Mathf.Max(0, Cfg.VenusaurFrenzyEnemyDamage.Value),
                            Mathf.Max(0, Cfg.VenusaurFrenzyPlayerDamage.Value),
                            Mathf.Max(0, Cfg.VenusaurFrenzyPropDamage.Value),
                            force: 6f))
                        {
                            hits++;
                        }

                        // Only monsters that survive the strike and are not protected get held.
                        if (v.Npc != null && !v.Npc.IsKilled && !Combat.IsProtectedNpc(v.Npc))
                        {
                            // Struck monsters that survive are held in place.
                            NpcHold.Add(v.Npc, "VenusaurFrenzy", hold);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Frenzy Plant roots failed: " + e);
                // A failure destroys the runner so the same error does not repeat every frame.
                Destroy(gameObject);
                return;
            }

            // Once the whole strip has been swept, the hit count is logged and the runner ends.
            if (travel >= 1f)
            {
                Plugin.Log.LogInfo(string.Format("Frenzy Plant: {0} hit(s).", hits));
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
