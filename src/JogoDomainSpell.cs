/*
 * Casts a timed heat domain around the caster on the server and shows it on every client through
 * the spell's effect RPC. JogoDomainSpell.OnSpellActivate clamps the settings and hands the work
 * to a JogoDomainRunner. The runner drives heat ticks and warned geysers from Update, and calls
 * back into the spell (SvGeyser, SvEndDomain) to show each geyser warning and an early close.
 * Every effect packs its numbers into the four floats of a Quaternion, and the RPC override
 * unpacks them by effect id. All live runners sit in a static list, so a round starting or ending
 * can end them together.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class JogoDomainSpell : Spell
    {
        /// <summary>
        /// Effect ids from Fx, cast to SpellEffectType when sent; the RPC override checks for them
        /// before passing any other id to the base spell.
        /// </summary>
        private const int DomainOpenEffect = Fx.JogoDomainCode;
        private const int GeyserWarnEffect = Fx.JogoGeyserCode;
        private const int DomainCloseEffect = Fx.JogoDomainEndCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // spellData is filled from SpellDataStore before base.Awake runs, unless one was
            // already assigned; the RPC handler reads its customEvent and impactEvent.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server starts the domain; on clients, or with no caster, only the base
            // activation runs.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Settings are clamped: duration to 2–120 s and radius to 3–40 m, so a configured
                // radius of 60 becomes 40.
                float duration = Mathf.Clamp(Cfg.JogoDomainDuration.Value, 2f, 120f);
                float radius = Mathf.Clamp(Cfg.JogoDomainRadius.Value, 3f, 40f);
                Vector3 around = casterPawn.transform.position;
                // The returned id travels in the open effect, and the same id goes out in the
                // close effect that Fx.JogoDomainEnd receives.
                int id = JogoDomainRunner.Begin(this, casterPawn, NetworkcasterIdentity, around, radius, duration);
                // One thing on all clients: the volcano field and its music
                RpcPlayEffect((SpellEffectType)DomainOpenEffect, around,
                    new Quaternion(radius, duration, id, 0f));
                Plugin.Log.LogInfo("Coffin of the Iron Mountain (Jogo): " +
                    radius.ToString("0") + "m for " + duration.ToString("0") + "s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Coffin of the Iron Mountain (Jogo) failed: " + ex); }
        }

        /// <summary>
        /// Called by the runner for each geyser it schedules: the warning delay goes in x and the
        /// blast radius in y.
        /// </summary>
        public void SvGeyser(Vector3 at, float delay, float radius)
        {
            RpcPlayEffect((SpellEffectType)GeyserWarnEffect, at, new Quaternion(delay, radius, 0f, 0f));
        }

        /// <summary>
        /// Called from the runner's OnDestroy when a domain ends before its time; the id goes in x.
        /// </summary>
        public void SvEndDomain(int id, Vector3 center)
        {
            RpcPlayEffect((SpellEffectType)DomainCloseEffect, center, new Quaternion(id, 0f, 0f, 0f));
        }

        /// <summary>
        /// Runs on each client: picks the handler by effect id and unpacks the floats the server
        /// packed.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int id = (int)effectType;
            if (id == DomainOpenEffect)
            {
                // The id was sent as a float; ids never pass 99999, well inside the integers a
                // float holds exactly, so rounding returns the same value.
                int domain = Mathf.RoundToInt(rotation.z);
                Fx.JogoDomain(domain, position, rotation.x, rotation.y,
                              spellData != null ? spellData.customEvent : default);
                return;
            }
            if (id == DomainCloseEffect)
            {
                Fx.JogoDomainEnd(Mathf.RoundToInt(rotation.x));
                return;
            }
            if (id == GeyserWarnEffect)
            {
                Fx.JogoGeyser(position, rotation.x, rotation.y,
                              spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // The domain itself: heat inside the area and warned ground eruptions
    // under enemies' feet, or at random spots when there are none.
    internal class JogoDomainRunner : MonoBehaviour
    {
        /// <summary>
        /// Seconds between a geyser's warning effect and its blast.
        /// </summary>
        private const float GeyserWarning = 0.6f;

        /// <summary>
        /// Live runners: added in Begin, removed in OnDestroy, read by EndAll.
        /// </summary>
        private static readonly List<JogoDomainRunner> Running = new List<JogoDomainRunner>();
        /// <summary>
        /// Next domain id; Begin wraps it so ids run 1 to 99999 and then start over at 1.
        /// </summary>
        private static int nextId = 1;
        /// <summary>
        /// Makes sure the round-event subscription happens once for all runners.
        /// </summary>
        private static bool hooked;

        private int id;
        private bool endedEarly;
        private JogoDomainSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private Vector3 center;
        private float radius;
        private float until;
        private float nextHeat;
        private float nextGeyser;
        /// <summary>
        /// Warned geysers: the floor point and the Time.time at which it blasts.
        /// </summary>
        private readonly List<KeyValuePair<Vector3, float>> pending = new List<KeyValuePair<Vector3, float>>();
        /// <summary>
        /// Counters only reported in the log from OnDestroy.
        /// </summary>
        private int geysers;
        private int burns;

        public static int Begin(JogoDomainSpell spell, Pawn caster, NetworkIdentity casterId,
                                Vector3 center, float radius, float duration)
        {
            if (!hooked)
            {
                hooked = true;
                // A round starting or ending ends any domain
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            // Each domain lives on its own new GameObject; destroying that object ends the domain.
            JogoDomainRunner runner = new GameObject("MOD_JogoDomain").AddComponent<JogoDomainRunner>();
            runner.id = nextId;
            // With nextId at 99999, 99999 % 99999 + 1 gives 1.
            nextId = nextId % 99999 + 1;
            Running.Add(runner);
            runner.spell = spell;
            runner.caster = caster;
            runner.casterId = casterId;
            runner.center = center;
            runner.radius = radius;
            runner.until = Time.time + duration;
            // First heat tick one second after the cast, first geyser after 0.8 s.
            runner.nextHeat = Time.time + 1f;
            runner.nextGeyser = Time.time + 0.8f;
            return runner.id;
        }

        private static void EndAll()
        {
            // Iterates a copy, since ending a runner leads to OnDestroy removing it from Running.
            foreach (JogoDomainRunner runner in Running.ToArray())
            {
                if (runner != null) runner.EndEarly();
            }
        }

        // Cancel pending eruptions and end now
        private void EndEarly()
        {
            // A repeat call, such as caster death followed by a round event, does nothing.
            if (endedEarly) return;
            endedEarly = true;
            // Dropping the scheduled geysers means none of the already warned blasts goes off.
            pending.Clear();
            Destroy(gameObject);
        }

        /// <summary>
        /// Cylinder test: horizontal distance from the center at most radius, height from 4 m below
        /// to 12 m above the center. With radius 10, a point 8 m out and 5 m up is inside; 8 m out
        /// and 13 m up is not.
        /// </summary>
        private bool Inside(Vector3 p)
        {
            Vector3 d = p - center;
            return d.x * d.x + d.z * d.z <= radius * radius && p.y > center.y - 4f && p.y < center.y + 12f;
        }

        private void Update()
        {
            // Off the server, or once the spell object is gone, the runner removes itself without
            // further work.
            if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }
            // A dead or missing caster ends the domain early, dropping scheduled geysers.
            if (caster == null || caster.IsDead) { EndEarly(); return; }
            try
            {
                // Set off the warned eruptions whose time has come
                for (int i = pending.Count - 1; i >= 0; i--)
                {
                    // Walking backwards lets RemoveAt drop a fired entry without skipping the next
                    // one.
                    if (Time.time < pending[i].Value) continue;
                    Vector3 at = pending[i].Key;
                    pending.RemoveAt(i);
                    // The blast sits half a metre above the floor point, with its radius clamped
                    // to 0.5–8 m, as in the warning sent from Geyser.
                    Combat.BlastArea(casterId, at + Vector3.up * 0.5f,
                        Mathf.Clamp(Cfg.JogoDomainGeyserRadius.Value, 0.5f, 8f),
                        Cfg.JogoDomainGeyserDamage.Value, Cfg.JogoDomainGeyserPlayerDamage.Value,
                        Cfg.JogoDomainGeyserPropDamage.Value, 12f, 1.6f);
                }

                // After the domain's time, no new heat or geysers start, but the object stays
                // until every warned geyser has blasted.
                if (Time.time >= until)
                {
                    if (pending.Count == 0) Destroy(gameObject);
                    return;
                }

                // The domain's own heat, once a second
                if (Time.time >= nextHeat)
                {
                    // Steps from the previous tick rather than from now, so heat keeps a
                    // one-second rhythm even when frames arrive late.
                    nextHeat += 1f;
                    Heat();
                }

                if (Time.time >= nextGeyser)
                {
                    // The geyser interval counts from this firing and is clamped to 0.2–30 s.
                    nextGeyser = Time.time + Mathf.Clamp(Cfg.JogoDomainGeyserInterval.Value, 0.2f, 30f);
                    Geyser();
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Coffin of the Iron Mountain (Jogo) failed: " + ex);
                // Any exception ends the domain by destroying its object.
                Destroy(gameObject);
            }
        }

        private void Heat()
        {
            // A negative heat damage setting is treated as 0.
            int eDmg = Mathf.Max(0, Cfg.JogoDomainHeatDamage.Value);
            // The search reaches 2 m past the radius, then Inside trims the result to the exact
            // cylinder.
            foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius + 2f))
            {
                if (!Inside(npc.transform.position)) continue;
                JogoHelpers.Burn(npc, eDmg, casterId);
                burns++;
            }
            int pDmg = Cfg.JogoDomainHeatPlayerDamage.Value;
            // Players take heat only with friendly fire on and a positive player damage; the
            // caster is skipped.
            if (!Cfg.FriendlyFire.Value || pDmg <= 0) return;
            foreach (Pawn player in ShadowHelpers.Players())
            {
                if (player == null || player == caster || player.IsDead || player.Hurtbox == null) continue;
                if (!Inside(player.transform.position)) continue;
                Combat.HitPlayer(player.Hurtbox, pDmg, 0f, Vector3.up, casterId, false);
            }
        }

        private void Geyser()
        {
            // Prefer the feet of an enemy inside the domain
            List<NpcBehaviour> targets = Combat.FindEnemies(center, radius + 2f).FindAll(
                n => Inside(n.transform.position));
            Vector3 spot;
            if (targets.Count > 0)
            {
                // One enemy inside the domain is picked at random, and the geyser goes on the
                // floor under it.
                spot = JogoHelpers.FloorUnder(targets[UnityEngine.Random.Range(0, targets.Count)].transform.position, null);
            }
            else
            {
                // With no enemy inside, the spot is random within 85% of the radius, starting 1.5
                // m above the center before dropping to the floor; radius 20 keeps it within 17 m.
                Vector2 c = UnityEngine.Random.insideUnitCircle * radius * 0.85f;
                spot = JogoHelpers.FloorUnder(center + new Vector3(c.x, 1.5f, c.y), null);
            }
            // Update fires this entry once GeyserWarning (0.6 s) has passed.
            pending.Add(new KeyValuePair<Vector3, float>(spot, Time.time + GeyserWarning));
            geysers++;
            spell.SvGeyser(spot, GeyserWarning, Mathf.Clamp(Cfg.JogoDomainGeyserRadius.Value, 0.5f, 8f));
        }

        private void OnDestroy()
        {
            Running.Remove(this);
            // The close effect goes out only when the domain ends before its time; after a full
            // run, clients were given the duration in the opening effect.
            if (NetworkServer.active && spell != null && Time.time < until)
            {
                try { spell.SvEndDomain(id, center); }
                catch (Exception) { }
            }
            Plugin.Log.LogInfo("Coffin of the Iron Mountain (Jogo) over: " + geysers + " geyser(s), " + burns + " heat burn(s).");
        }
    }
}
