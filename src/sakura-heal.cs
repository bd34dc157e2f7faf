/*
 * Two heals share one pattern. On activation the spell decides who is healed, a runner ticks
 * health on the server, and RpcPlayEffect with a Quaternion payload drives the visuals on every
 * client. Mystical Palm picks one pawn along the wand's aim, or else the caster, and hands it to
 * SakuraPalmRunner, which heals in quarter-second ticks and calls SvStop when it ends. Slug Heal
 * gathers living players within a radius and passes the list to SakuraSlugRunner; SvCover and
 * SvUncover send the matching effects. Both spells restore the spent charge when the cast finds no
 * one to heal, and Mystical Palm does the same for a target already at full health.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Mystical Palm — heals the pawn under the wand's aim (else the caster) a little at a time
    // until the duration runs out, they're full, they're out of reach, or the caster moves.
    // Nobody to heal or full health gives the charge back. The server ticks the heal
    // (SakuraPalmRunner); the effects run on every client.
    public class SakuraMysticalPalmSpell : Spell
    {
        public override bool IsInstantCast
        {
            get { return true; }
        }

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
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                Pawn target = FindTarget();
                // FindTarget falls back to the caster, so this mostly catches a caster that is
                // dead or has no Hurtbox.
                if (target == null || target.Hurtbox == null || target.IsDead)
                {
                    GiveBack("nobody to heal");
                    return;
                }
                // A full target gets the charge back before any runner starts.
                if (SakuraHeal.Full(target))
                {
                    GiveBack((target == casterPawn ? "you're" : target.PlayerName + " is") + " already at full health");
                    // a sparkle anyway, so it's seen to do what it does
                    RpcPlayEffect(Fx.SpellEffectType.SakuraHealSparkle, target.transform.position,
                        new Quaternion(target.netId, 0f, 0f, 0f));
                    return;
                }
                // The clamped seconds go both to the runner and to the clients' bloom, so both use
                // the same duration.
                float seconds = Mathf.Clamp(Cfg.MysticalPalmMaxSeconds.Value, 1f, 60f);
                // Begin closes any palm already running for this spell instance before opening the
                // new one.
                SakuraPalmRunner.Begin(this, casterPawn, target, seconds,
                    Mathf.Clamp(Cfg.MysticalPalmHealPerSecond.Value, 0.5f, 200f),
                    Mathf.Clamp(Cfg.MysticalPalmRange.Value, 1f, 30f),
                    Mathf.Clamp(Cfg.MysticalPalmMoveTolerance.Value, 0.1f, 10f));
                RpcPlayEffect(Fx.SpellEffectType.SakuraPalmBloom, target.transform.position,
                    new Quaternion(target.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo("Mystical Palm: healing " + (target == casterPawn ? "yourself" : target.PlayerName) + ".");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Mystical Palm failed: " + ex);
            }
        }

        // The cast did nothing — the charge comes back.
        private void GiveBack(string why)
        {
            // Adds back at least one charge, or chargePerCast if that is larger, but never past
            // MaxCharges. At 2 of 3 with chargePerCast 2, the result is 3.
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
            Plugin.Log.LogInfo("Mystical Palm: " + why + ", charge returned.");
        }

        // The nearest living pawn along the wand's aim within range, skipping AI followers,
        // else yourself.
        private Pawn FindTarget()
        {
            Vector3 eye;
            Vector3 aim;
            PokeAim.Get(casterPawn, out eye, out aim);
            float range = Mathf.Clamp(Cfg.MysticalPalmRange.Value, 1f, 30f);
            // The free distance along the aim, probed with a 0.05 radius, limits how far the wider
            // sphere cast reaches.
            float dist = Combat.FreeDistance(eye, aim, range, 0.05f, casterPawn.transform);
            Pawn best = null;
            float bestDist = float.MaxValue;
            // Every layer and trigger collider is included, so a pawn is found through any
            // collider under it.
            RaycastHit[] hits = Physics.SphereCastAll(eye, 0.45f, aim, dist, ~0, QueryTriggerInteraction.Collide);
            for (int i = 0; i < hits.Length; i++)
            {
                RaycastHit h = hits[i];
                Pawn p = h.collider != null ? h.collider.GetComponentInParent<Pawn>() : null;
                // The caster, dead pawns and pawns with a PawnAIFollower are skipped.
                if (p == null || p == casterPawn || p.IsDead || p.GetComponent<PawnAIFollower>() != null)
                {
                    continue;
                }
                // The pawn's root must also lie within range of the caster in a straight line, not
                // just the hit point.
                if ((p.transform.position - casterPawn.transform.position).magnitude > range)
                {
                    continue;
                }
                // The nearest hit along the cast wins; several hits on one pawn simply compare
                // again.
                if (h.distance < bestDist)
                {
                    bestDist = h.distance;
                    best = p;
                }
            }
            // With no one along the aim, the caster heals themselves.
            return best != null ? best : casterPawn;
        }

        // Tells every client the palm is over.
        public void SvStop(uint targetId, Vector3 at)
        {
            RpcPlayEffect(Fx.SpellEffectType.SakuraPalmStop, at, new Quaternion(targetId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == Fx.SpellEffectType.SakuraPalmBloom)
            {
                Pawn casterWho = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // The healed pawn is looked up by the rounded netId; if it isn't found, the bloom
                // plays on the caster.
                Pawn healed = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (casterWho != null)
                {
                    Fx.SakuraPalm(this, casterWho, healed != null ? healed : casterWho, rotation.y);
                }
                return;
            }
            if (effectType == Fx.SpellEffectType.SakuraPalmStop)
            {
                Fx.SakuraPalmStop(this);
                return;
            }
            if (effectType == Fx.SpellEffectType.SakuraHealSparkle)
            {
                Fx.Sparkle(position + Vector3.up * 1f, Fx.SakuraHealGreen, 0.6f);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // The heal ticks, run on the server. Anchored at the cast spot; move further than the
    // tolerance (scaled by the caster's size) and the palm closes.
    internal class SakuraPalmRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per spell instance. Begin overwrites the entry, and OnDestroy removes it only
        /// while it still points at the runner being destroyed, so a replaced runner's destroy
        /// never drops the new one.
        /// </summary>
        private static readonly Dictionary<SakuraMysticalPalmSpell, SakuraPalmRunner> Active =
            new Dictionary<SakuraMysticalPalmSpell, SakuraPalmRunner>();
        /// <summary>
        /// Health is applied every 0.25 seconds.
        /// </summary>
        private const float Tick = 0.25f;
        private const float Settle = 0.3f;    // the anchor follows the caster this long

        private SakuraMysticalPalmSpell spell;
        private Pawn caster;
        private Pawn target;
        private uint targetId;
        private Vector3 anchor;
        private float start;
        private float until;
        private float perSecond;
        private float range;
        private float tolerance;
        /// <summary>
        /// acc carries the fractional heal between ticks.
        /// </summary>
        private float acc;
        private float nextTick;
        private int healed;
        private bool flashed;
        /// <summary>
        /// Once set, Update does nothing and further Finish calls return at once.
        /// </summary>
        private bool ended;

        public static void Begin(SakuraMysticalPalmSpell spell, Pawn caster, Pawn target, float seconds,
            float perSecond, float range, float tolerance)
        {
            SakuraPalmRunner old;
            // Casting again: the old palm stops, the new one opens.
            if (Active.TryGetValue(spell, out old) && old != null)
            {
                // false: no stop effect is sent for the replaced palm.
                old.Finish("cast again", false);
            }

            // Each palm runs on its own new GameObject, which Finish destroys.
            SakuraPalmRunner r = new GameObject("MOD_SakuraPalmRunner").AddComponent<SakuraPalmRunner>();
            r.spell = spell;
            r.caster = caster;
            r.target = target;
            r.targetId = target.netId;
            r.anchor = caster.transform.position;
            r.start = Time.time;
            r.until = Time.time + seconds;
            r.perSecond = perSecond;
            r.range = range;
            r.tolerance = tolerance;
            // The first tick comes a quarter second after the cast.
            r.nextTick = Time.time + Tick;
            Active[spell] = r;
        }

        private void Update()
        {
            if (ended)
            {
                return;
            }
            // Losing the server or the spell ends the runner without a stop effect or log.
            if (!NetworkServer.active || spell == null)
            {
                ended = true;
                Destroy(gameObject);
                return;
            }

            try
            {
                if (caster == null || caster.IsDead)
                {
                    Finish("you fell", true);
                    return;
                }
                if (target == null || target.IsDead)
                {
                    Finish("they fell", true);
                    return;
                }
                // Only horizontal movement counts, so jumping or falling doesn't close the palm.
                Vector3 delta = caster.transform.position - anchor;
                delta.y = 0f;
                // After the settle time, horizontal movement beyond tolerance times the caster's
                // scale (clamped 0.5–3) ends the palm. A tolerance of 1 at scale 2 allows 2 units.
                if (Time.time - start >= Settle)
                {
                    if (delta.magnitude > tolerance * Mathf.Clamp(caster.transform.lossyScale.y, 0.5f, 3f))
                    {
                        Finish("you moved", true);
                        return;
                    }
                }
                else
                {
                    anchor = caster.transform.position;
                }
                // A self-heal skips the reach check.
                if (target != caster && (target.transform.position - caster.transform.position).magnitude > range)
                {
                    Finish("they're out of reach", true);
                    return;
                }
                // The time limit is checked before the tick, so no heal lands at or after until.
                if (Time.time >= until)
                {
                    Finish("time's up", true);
                    return;
                }
                if (Time.time >= nextTick)
                {
                    // nextTick advances by a fixed step rather than from the current time, so at
                    // most one tick runs per frame.
                    nextTick += Tick;
                    // Heal builds up as a float, and only whole points are applied. At 3 per
                    // second each tick adds 0.75, so the ticks heal 0, 1, 1, 1, leaving acc at
                    // 0.75, 0.5, 0.25 and then 0.
                    acc += perSecond * Tick;
                    int whole = Mathf.FloorToInt(acc);
                    if (whole > 0)
                    {
                        acc -= whole;
                        // The first mote of healing brings its heal cue along
                        // (SakuraHeal).
                        if (!flashed)
                        {
                            flashed = true;
                            SakuraHeal.Flash(target);
                        }
                        // healed adds up what SakuraHeal.Quiet returns and is used only in the
                        // closing log.
                        healed += SakuraHeal.Quiet(target, whole);
                        // Full health is checked only after a whole point has been applied.
                        if (SakuraHeal.Full(target))
                        {
                            Finish("full health", true);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Ticked from Update: never let a NRE reach Unity unlogged.
                Plugin.Log.LogError("Mystical Palm failed: " + ex);
                // Closing with tellEveryone lets clients stop their effects after an error too.
                Finish("error", true);
            }
        }

        private void Finish(string why, bool tellEveryone)
        {
            if (ended)
            {
                return;
            }
            ended = true;
            try
            {
                // The stop is sent at the target's position, or at the anchor once the target is
                // gone. An exception while sending is swallowed, so the runner is still destroyed.
                if (tellEveryone && spell != null)
                {
                    spell.SvStop(targetId, target != null ? target.transform.position : anchor);
                }
            }
            catch (Exception)
            {
            }
            Plugin.Log.LogInfo("Mystical Palm ended (" + why + ") after healing " + healed + ".");
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            SakuraPalmRunner cur;
            if (spell != null && Active.TryGetValue(spell, out cur) && cur == this)
            {
                Active.Remove(spell);
            }
        }
    }

    // Slug Heal — every living player near the caster is covered by a slug that heals them
    // over time (SakuraSlugRunner); with nobody near, the charge comes back. The server owns
    // the health; the effects run on every client.
    public class SakuraSlugHealSpell : Spell
    {
        public override bool IsInstantCast
        {
            get { return true; }
        }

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
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                // The radius is clamped to 1–100 and compared as a square, so no square root is
                // taken per player.
                float range = Mathf.Clamp(Cfg.SlugHealRadius.Value, 1f, 100f);
                Vector3 origin = casterPawn.transform.position;
                List<Pawn> covered = new List<Pawn>();
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    // Dead players and those without a Hurtbox are left out; the caster is not
                    // excluded here.
                    if (p == null || p.IsDead || p.Hurtbox == null)
                    {
                        continue;
                    }
                    if ((p.transform.position - origin).sqrMagnitude > range * range)
                    {
                        continue;
                    }
                    covered.Add(p);
                }
                // Same refund as Mystical Palm: at least one charge, capped at MaxCharges.
                if (covered.Count == 0)
                {
                    // nobody near: charge back
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Slug Heal: nobody to cover, charge returned.");
                    return;
                }
                // The rate is clamped to 0.5–500 per second and the duration to 2–120 seconds
                // before the runner gets the list.
                SakuraSlugRunner.Begin(this, covered,
                    Mathf.Clamp(Cfg.SlugHealPerSecond.Value, 0.5f, 500f),
                    Mathf.Clamp(Cfg.SlugHealMaxSeconds.Value, 2f, 120f));
                Plugin.Log.LogInfo("Slug Heal: covering " + covered.Count + " player(s).");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Slug Heal failed: " + ex);
            }
        }

        public void SvCover(Pawn p, float maxSeconds)
        {
            // The payload carries the player's netId and the maximum duration that the cover
            // effect is given.
            RpcPlayEffect(Fx.SpellEffectType.SakuraSlugCover, p.transform.position,
                new Quaternion(p.netId, maxSeconds, 0f, 0f));
        }

        public void SvUncover(uint netId, Vector3 at)
        {
            RpcPlayEffect(Fx.SpellEffectType.SakuraSlugUncover, at, new Quaternion(netId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == Fx.SpellEffectType.SakuraSlugCover)
            {
                // The pawn is found by the rounded netId; an unknown id plays nothing.
                Pawn p = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (p != null)
                {
                    // Without spellData the cover plays with a default EventReference.
                    Fx.SakuraSlugCover(p, rotation.y, spellData != null ? spellData.startEvent : default(EventReference));
                }
                return;
            }
            if (effectType == Fx.SpellEffectType.SakuraSlugUncover)
            {
                // Uncovering needs only the netId; the position is not used.
                Fx.SakuraSlugUncover((uint)Mathf.RoundToInt(rotation.x));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
