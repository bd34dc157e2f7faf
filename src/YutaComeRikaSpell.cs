using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Yuta (Cursed Wand No. 8) – summons a Rika beside the caster; it stays until the round ends.</summary>
    /// <remarks>
    /// Rika guards the caster for the configured time (casting again extends it):
    /// <list type="bullet">
    ///   <item>Every beat she strikes the nearest enemy in reach – right away when it is close
    ///         to the caster, otherwise after showing her going there.</item>
    ///   <item>With no enemy near, she can smash the nearest breakable in sight, if enabled.</item>
    /// </list>
    /// She leaves when the time is up, the caster dies, or the round starts or ends.
    /// </remarks>
    public class YutaComeRikaSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate(); // plays ActionEvent ("Cast")
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                // The duration is kept between 5 and 1800 seconds.
                float seconds = Mathf.Clamp(Cfg.YutaRikaDuration.Value, 5f, 1800f);
                // The guard is started before the effect is sent. A throw here skips the summon
                // effect.
                YutaRikaGuard.Begin(this, casterPawn, casterIdentity, seconds);
                float scale = Mathf.Clamp(Cfg.YutaRikaScale.Value, 0.3f, 3f);
                // x carries the seconds and y the scale, as the 9304 handler reads them.
                RpcPlayEffect((SpellEffectType)Fx.YutaRikaSummonCode, casterPawn.transform.position,
                    new Quaternion(seconds, scale, 0f, 0f));
                Plugin.Log.LogInfo("Rika (Yuta Wand) summoned for " + seconds.ToString("0") + "s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Come Rika (Yuta Wand) failed: " + e);
            }
        }

        // ---- server-side helpers, called by YutaRikaGuard ----

        /// <summary>Server: one blow to an NPC, with the travel handled by the guard.</summary>
        public void SvStrike(NpcBehaviour npc, Pawn owner, NetworkIdentity ownerId)
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled)
                return;
            Vector3 at = npc.CenterPosition;
            // Knock-back points away from the owner on the flat. Without an owner it falls back to
            // world forward.
            Vector3 outward = owner != null ? DomainHelpers.Flat(at - owner.transform.position) : Vector3.forward;
            Combat.HitNpc(npc, Mathf.Max(0, Cfg.YutaRikaStrikeDamage.Value),
                (outward + Vector3.up * 0.25f).normalized, 8f, ownerId);
            // Breakables next to the foe are hit too.
            Combat.SmashObjects(ownerId, at, 1.8f, Mathf.Max(0, Cfg.YutaRikaPropDamage.Value), 8f);
            RpcPlayEffect((SpellEffectType)Fx.YutaRikaStrikeCode, at, Quaternion.identity);
        }

        /// <summary>Server: a hit on a breakable – doors count.</summary>
        public void SvStrikeObject(NetworkPhysicsPropDestroy prop, NetworkIdentity ownerId)
        {
            if (!NetworkServer.active || prop == null)
                return;
            Vector3 at = Transmute.BoundsOf(prop.gameObject).center;
            // Radius 1.2 m, smaller than the 1.8 m used around a struck foe.
            Combat.SmashObjects(ownerId, at, 1.2f, Mathf.Max(0, Cfg.YutaRikaPropDamage.Value), 8f, false);
            RpcPlayEffect((SpellEffectType)Fx.YutaRikaStrikeCode, at, Quaternion.identity);
        }

        /// <summary>Server: shows her heading to <paramref name="at"/> for <paramref name="seconds"/>.</summary>
        public void SvVisit(Vector3 at, float seconds)
        {
            if (!NetworkServer.active)
                return;
            RpcPlayEffect((SpellEffectType)Fx.YutaRikaVisitCode, at, new Quaternion(seconds, 0f, 0f, 0f));
        }

        /// <summary>Server: she's leaving.</summary>
        public void SvDismiss()
        {
            RpcPlayEffect((SpellEffectType)Fx.YutaRikaEndCode, transform.position, Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.YutaRikaSummonCode)
            {
                Fx.RikaSummon(this, casterIdentity != null ? casterIdentity.transform : null, rotation.x, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.customEvent : default(FMODUnity.EventReference), position);
                return;
            }
            if ((int)effectType == Fx.YutaRikaStrikeCode)
            {
                Fx.RikaStrike(this, position, spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            if ((int)effectType == Fx.YutaRikaVisitCode)
            {
                Fx.YutaRikaVisit(this, position, rotation.x);
                return;
            }
            if ((int)effectType == Fx.YutaRikaEndCode)
            {
                Fx.RikaDismiss(this);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>The ongoing guarding: enemies and breakables near the caster. Server only.</summary>
    internal class YutaRikaGuard : MonoBehaviour
    {
        private const float NearReach = 4.5f; // a blow reaches a foe this close to the caster
        private const float TravelTime = 0.45f; // the pause to show her going before she strikes
        /// <summary>
        /// Keyed by spell instance, not caster: one guard per spell object.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<YutaComeRikaSpell, YutaRikaGuard> Active =
            new System.Collections.Generic.Dictionary<YutaComeRikaSpell, YutaRikaGuard>();
        /// <summary>
        /// Static, so the round handlers are added once and stay for the whole session.
        /// </summary>
        private static bool hooked;

        private YutaComeRikaSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private float endsAt;
        private float next;
        private int strikes;

        // going somewhere to strike
        private float awayUntil = -1f;
        /// <summary>
        /// Negative means no strike is queued.
        /// </summary>
        private float strikeAt = -1f;
        private NpcBehaviour pendingNpc;
        private NetworkPhysicsPropDestroy pendingProp;

        private bool finished; // her end has been shown - set once, since the guard can be told twice

        public static void Begin(YutaComeRikaSpell spell, Pawn caster, NetworkIdentity casterId, float duration)
        {
            Hook();
            YutaRikaGuard existing;
            if (Active.TryGetValue(spell, out existing) && existing != null)
            {
                // The same caster restarts the timer from now rather than adding to it.
                if (existing.caster == caster)
                {
                    existing.endsAt = Time.time + duration;
                    return;
                }
                // Finish removes the old entry, so Active[spell] below takes the new guard.
                existing.Finish(); // a different caster: close the old one out properly, then the new can begin
            }
            YutaRikaGuard g = new GameObject("MOD_YutaRikaGuard").AddComponent<YutaRikaGuard>();
            g.spell = spell;
            g.caster = caster;
            g.casterId = casterId;
            g.endsAt = Time.time + duration;
            // The first beat comes 1.2 s after the summon.
            g.next = Time.time + 1.2f;
            Active[spell] = g;
        }

        private static void Hook()
        {
            if (hooked)
                return;
            hooked = true;
            RoundEvents.Started += DismissAll;
            RoundEvents.Ended += DismissAll;
        }

        private static void DismissAll()
        {
            // Iterates over a copy, because Finish removes from Active and a dictionary changed
            // during enumeration throws.
            foreach (YutaRikaGuard g in new System.Collections.Generic.List<YutaRikaGuard>(Active.Values))
                if (g != null)
                    g.Finish();
        }

        /// <summary>Shows her leaving, once, and removes the guard.</summary>
        private void Finish()
        {
            if (finished) // she can be told twice - that would stack a second exit
                return;
            finished = true;
            if (spell != null && NetworkServer.active)
            {
                try
                {
                    // A failing exit effect is swallowed so the guard still unregisters and
                    // destroys itself.
                    spell.SvDismiss();
                }
                catch (Exception)
                {
                }
            }
            Plugin.Log.LogInfo("Rika (Yuta Wand) left after " + strikes + " strike(s).");
            YutaRikaGuard me;
            if (spell != null && Active.TryGetValue(spell, out me) && me == this)
                Active.Remove(spell);
            // Destroy is deferred. OnDestroy's own removal then finds nothing, which is harmless.
            Destroy(gameObject);
        }

        private void Update()
        {
            if (finished)
                return;
            if (!NetworkServer.active || spell == null || caster == null || caster.IsDead || Time.time > endsAt)
            {
                Finish();
                return;
            }
            try
            {
                // A queued strike lands once she has arrived, and skips whatever has since gone.
                if (strikeAt > 0f && Time.time >= strikeAt)
                {
                    // Cleared before striking, so a strike that throws is not retried every frame.
                    strikeAt = -1f;
                    if (pendingNpc != null && !pendingNpc.IsKilled)
                    {
                        spell.SvStrike(pendingNpc, caster, casterId);
                        strikes++;
                    }
                    else if (pendingProp != null && Combat.IsBreakable(pendingProp, false))
                    {
                        spell.SvStrikeObject(pendingProp, casterId);
                        strikes++;
                    }
                    pendingNpc = null;
                    pendingProp = null;
                }
                // While a strike is queued, no new target is chosen.
                if (strikeAt > 0f || Time.time < next)
                    return; // heading over: the strike waits for her to arrive
                // The beat is never shorter than 0.3 s.
                float interval = Mathf.Max(0.3f, Cfg.YutaRikaStrikeInterval.Value);
                next = Time.time + interval;
                float reach = Mathf.Clamp(Cfg.YutaRikaReach.Value, 2f, 60f);
                Vector3 eye = caster.transform.position + Vector3.up * 1.2f; // sight from eye height

                NpcBehaviour npc = Combat.NearestEnemy(eye, reach, needSight: true,
                    casterRoot: caster.transform);
                if (npc != null)
                {
                    Vector3 at = npc.CenterPosition;
                    // A close foe is hit at once only while she is not shown away elsewhere.
                    if (FlatDistance(at, caster.transform.position) <= NearReach && Time.time >= awayUntil)
                    {
                        spell.SvStrike(npc, caster, casterId);
                        strikes++;
                    }
                    else
                    {
                        // The blow lands TravelTime (0.45 s) later, on whatever is still alive
                        // then.
                        GoTo(at, interval);
                        pendingNpc = npc;
                        pendingProp = null;
                    }
                    // When any enemy is in reach, breakables are not considered this beat.
                    return;
                }

                // Nothing hostile near enough the caster: anything breakable is a target too.
                if (Cfg.YutaRikaSmashesObjects.Value && Cfg.YutaRikaPropDamage.Value > 0)
                {
                    // Breakables are sought within 70% of reach, at least 2 m. A reach of 10 gives
                    // 7 m.
                    NetworkPhysicsPropDestroy prop = VisibleBreakable(eye, Mathf.Max(2f, reach * 0.7f));
                    if (prop != null)
                    {
                        Vector3 at = Transmute.BoundsOf(prop.gameObject).center;
                        if (FlatDistance(at, caster.transform.position) <= NearReach && Time.time >= awayUntil)
                        {
                            spell.SvStrikeObject(prop, casterId);
                            strikes++;
                        }
                        else
                        {
                            GoTo(at, interval);
                            pendingProp = prop;
                            pendingNpc = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Rika's strike (Yuta Wand) failed: " + e);
            }
        }

        /// <summary>Shows her heading for it and remembers to actually swing once she's there.</summary>
        private void GoTo(Vector3 at, float interval)
        {
            // Outlasts the next beat. With a 2 s interval, away is 2.9 s, so the beat at 2 s
            // cannot strike at once and sends her again.
            float away = interval + 0.9f; // just past the next beat
            spell.SvVisit(at, away);
            awayUntil = Time.time + away;
            strikeAt = Time.time + TravelTime;
        }

        /// <summary>The nearest breakable in sight, standing roughly level with her eye.</summary>
        private NetworkPhysicsPropDestroy VisibleBreakable(Vector3 eye, float radius)
        {
            NetworkPhysicsPropDestroy best = null;
            float bestSq = float.MaxValue;
            foreach (Combat.Victim v in Combat.GatherSphere(casterId, eye, radius, false))
            {
                if (v.Prop == null || !Combat.IsBreakable(v.Prop, false))
                    continue;
                Vector3 c = Transmute.BoundsOf(v.Prop.gameObject).center;
                // Props more than 3 m above or below eye height are skipped.
                if (Mathf.Abs(c.y - eye.y) > 3f) // far above or below her eye: skipped
                    continue;
                float sq = (c - eye).sqrMagnitude;
                // The distance check comes first, so the wall test only runs for closer
                // candidates.
                if (sq >= bestSq || Combat.BlockedByWall(eye, c, caster.transform, v.Prop.transform))
                    continue;
                bestSq = sq;
                best = v.Prop;
            }
            return best;
        }

        /// <summary>
        /// Horizontal distance only, so height differences do not stop a close strike.
        /// </summary>
        private static float FlatDistance(Vector3 a, Vector3 b)
        {
            a.y = 0f;
            b.y = 0f;
            return Vector3.Distance(a, b);
        }

        private void OnDestroy()
        {
            YutaRikaGuard me;
            // Removes the entry only if it is still this guard, leaving a replacement registered.
            if (spell != null && Active.TryGetValue(spell, out me) && me == this)
                Active.Remove(spell);
        }
    }
}
