using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Summoning: Giant Toad.
    ///
    /// A toad lands where you aim and stays for a while. Whatever lies under
    /// the landing spot is crushed. From there it leaps onto enemies near you,
    /// follows when you walk away, and swats at props when it has nothing
    /// better to do.
    ///
    /// Cast it again while it's around and the old one leaves before the new
    /// one lands, so there is never more than one toad per caster.
    /// </summary>
    public class JiraiyaGiantToadSpell : Spell
    {
        /// <summary>
        /// Effect ids are cast from plain numbers. They must not collide with the game's own
        /// SpellEffectType values or with another spell's ids, or the RPC switch below would route
        /// them to the wrong handler.
        /// </summary>
        private const SpellEffectType JiraiyaToadArrive = (SpellEffectType)Fx.JiraiyaToadArriveCode;
        private const SpellEffectType JiraiyaToadLeap = (SpellEffectType)Fx.JiraiyaToadLeapCode;
        private const SpellEffectType JiraiyaToadLeave = (SpellEffectType)Fx.JiraiyaToadLeaveCode;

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
                PokeAim.Get(casterPawn, out var eye, out var aim);
                float reach = Mathf.Clamp(Cfg.GiantToadRange.Value, 3f, 80f);
                // The aim cast is clamped to 3..80 m. When it finds an enemy the toad sits on that
                // enemy. Otherwise it sits 0.3 m short of the hit point, so the floor probe starts
                // in open space and not inside the wall that was hit.
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, aim, reach, 0.6f);
                Vector3 sit = hit.Npc != null
                    ? hit.Npc.transform.position
                    : hit.Point - aim * 0.3f;
                Vector3 spot = Combat.FloorBelow(sit + Vector3.up * 0.5f, casterPawn.transform, 12f);
                // FloorBelow hands back its own start point when it finds nothing. Any movement
                // away from the start therefore means a floor was found. The 0.0001 threshold is a
                // distance of 0.01 m, squared.
                bool onFloor = (spot - (sit + Vector3.up * 0.5f)).sqrMagnitude > 0.0001f;

                // Prop tops win: a crate is a platform, the floor under it isn't.
                if (onFloor && Decoys.OnFloor(spot, 3f, out Vector3 snapped)) spot = snapped;

                if (!onFloor)
                {
                    // Nothing to sit on (aiming off into nothing). Pouring the
                    // whole channel down for no toad would feel stolen.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Summoning: Giant Toad: no floor where you aimed, charge returned.");
                    return;
                }

                // This is the compass yaw of the aim, with 0 along +Z and 90 along +X. It is sent
                // to clients so the toad lands facing the way the caster looked.
                float yaw = Mathf.Atan2(aim.x, aim.z) * Mathf.Rad2Deg;
                JiraiyaToadRunner.Begin(this, casterPawn, NetworkcasterIdentity, spot, yaw);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Summoning: Giant Toad failed: " + e);
            }
        }

        public void SvArrive(Vector3 spot, float yaw, float drop, float duration, float size)
        {
            // The quaternion here carries four plain floats, not a rotation: yaw, drop time,
            // duration and size. The Arrive case in the RPC handler must unpack them in this same
            // order.
            RpcPlayEffect(JiraiyaToadArrive, spot, new Quaternion(yaw, drop, duration, size));
        }

        public void SvLeap(Vector3 from, Vector3 to, float time, bool attack)
        {
            // The attack flag is folded into w by adding 10. Leap times are clamped to at most
            // 1.25 s, so w never comes near 9.5 without the flag. For example, a 0.8 s attack leap
            // sends 10.8, and the receiver reads it back as 0.8 with attack set.
            RpcPlayEffect(JiraiyaToadLeap, to,
                new Quaternion(from.x, from.y, from.z, time + (attack ? 10f : 0f)));
        }

        public void SvLeave(Vector3 at)
        {
            RpcPlayEffect(JiraiyaToadLeave, at, Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch (effectType)
            {
                case JiraiyaToadArrive:
                    Fx.JiraiyaToadArrive(this, NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null,
                        position, rotation.x, rotation.y, rotation.z, rotation.w,
                        spellData != null ? spellData.impactEvent : default, spellData != null ? spellData.customEvent : default);
                    break;
                case JiraiyaToadLeap:
                {
                    // The split point is 9.5 and not 10, so float rounding over the wire cannot
                    // flip the flag.
                    bool atk = rotation.w >= 9.5f;
                    float t = atk ? rotation.w - 10f : rotation.w;
                    Fx.JiraiyaToadLeap(this, new Vector3(rotation.x, rotation.y, rotation.z), position, t, atk);
                    break;
                }
                case JiraiyaToadLeave:
                    Fx.JiraiyaToadLeave(this, position);
                    break;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }

    /// <summary>
    /// What a live toad is, server side. One per caster: a second cast sends
    /// the first one away before the new one lands.
    /// </summary>
    internal class JiraiyaToadRunner : MonoBehaviour
    {
        /// <summary>
        /// Keyed by spell instance, this allows one live toad per caster's spell. The entry is
        /// removed in OnDestroy only when it still points at that runner.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<JiraiyaGiantToadSpell, JiraiyaToadRunner> Active
            = new System.Collections.Generic.Dictionary<JiraiyaGiantToadSpell, JiraiyaToadRunner>();

        public const float DropTime = 0.65f;
        const float Crouch = 0.15f;

        JiraiyaGiantToadSpell spell;
        Pawn caster;
        NetworkIdentity casterId;
        Vector3 pos;
        float landAt;
        float until;
        bool landed, leaping;
        Vector3 leapTo;
        bool leapAttack;
        float leapLandAt;
        float nextThink;
        bool idleSmash;
        int stomps;
        bool left;

        public static void Begin(JiraiyaGiantToadSpell spell, Pawn caster, NetworkIdentity casterId,
            Vector3 spot, float yaw)
        {
            // The old toad is sent away before the new one is registered. Its later OnDestroy then
            // sees a different runner in the map and leaves the new entry alone.
            if (Active.TryGetValue(spell, out var old) && old != null) old.Leave();

            var go = new GameObject("MOD_GiantToad");
            var r = go.AddComponent<JiraiyaToadRunner>();
            r.spell = spell;
            r.caster = caster;
            r.casterId = casterId;
            r.pos = spot;
            r.landAt = Time.time + DropTime;
            float duration = Mathf.Clamp(Cfg.GiantToadDuration.Value, 3f, 600f);
            r.until = r.landAt + duration;
            // The first decision comes 0.8 s after touchdown, so the landing crush plays before
            // the toad jumps off.
            r.nextThink = r.landAt + 0.8f;
            Active[spell] = r;

            spell.SvArrive(spot, yaw, DropTime, duration,
                Mathf.Clamp(Cfg.GiantToadSize.Value, 0.3f, 3f));

            Plugin.Log.LogInfo("Summoning: Giant Toad: landing "
                + Vector3.Distance(caster.transform.position, spot).ToString("0.#")
                + "m away for " + duration.ToString("0") + "s.");
        }

        void Update()
        {
            // The runner lives only on the server. When hosting ends or the spell object is gone,
            // it removes itself without sending a Leave effect.
            if (!NetworkServer.active || spell == null)
            {
                Destroy(gameObject);
                return;
            }

            try
            {
                float t = Time.time;

                // Crush what it landed on. Once, and before anything that
                // can hand the toad a new job and skip this.
                if (!landed)
                {
                    // Nothing else happens until touchdown, including the leave checks. A toad
                    // always lands before it can leave.
                    if (t < landAt) return;
                    landed = true;
                    int crushed = Combat.SmashArea(casterId, pos,
                        Mathf.Clamp(Cfg.GiantToadLandingRadius.Value, 0.5f, 15f),
                        Cfg.GiantToadLandingEnemyDamage.Value, Cfg.GiantToadLandingPlayerDamage.Value,
                        Cfg.GiantToadLandingPropDamage.Value, 16f, 0.7f);
                    Plugin.Log.LogInfo("Summoning: Giant Toad crushed " + crushed + " thing(s) landing.");
                }

                if (leaping)
                {
                    // Mid-leap the toad neither thinks nor leaves. The stomp at the target always
                    // resolves first.
                    if (t < leapLandAt) return;
                    leaping = false;
                    pos = leapTo;
                    Stomp();
                }

                // This runs after any pending stomp, so a leap that lands at expiry still deals
                // its damage.
                if (t >= until || caster == null) { Leave(); return; }

                if (t < nextThink) return;
                // Successive decisions are spaced 0.8..30 s apart. The interval is counted from
                // when thinking happens, not from the end of a leap.
                nextThink = t + Mathf.Clamp(Cfg.GiantToadLeapInterval.Value, 0.8f, 30f);
                Think();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Summoning: Giant Toad failed: " + e);
                Leave();
            }
        }

        void Think()
        {
            Vector3 me = caster.transform.position;
            float reach = Mathf.Clamp(Cfg.GiantToadReach.Value, 3f, 60f);

            // Enemies are searched around the caster, not the toad, but they are sorted by
            // distance from the toad, so it jumps the shortest way first. Enemies that are out of
            // reach are skipped in favour of the next one.
            var enemies = Combat.FindEnemies(me, reach);
            enemies.RemoveAll(n => Combat.IsProtectedNpc(n));
            enemies.Sort((a, b) => (a.transform.position - pos).sqrMagnitude
                .CompareTo((b.transform.position - pos).sqrMagnitude));

            foreach (NpcBehaviour n in enemies)
            {
                if (!Reachable(n.transform.position, n.transform, out Vector3 dest)) continue;
                Leap(dest, true);
                return;
            }

            // Nothing close: follow. Only when you are actually away, or it
            // keeps hopping around right next to you.
            if ((me - pos).sqrMagnitude > 7f * 7f && !caster.IsDead)
            {
                Vector3 fwd = DomainHelpers.Flat(caster.transform.forward);
                Vector3 right = Vector3.Cross(Vector3.up, fwd);
                // A ring behind and either side, not a spot on top of you.
                Vector3[] spots =
                {
                    me - fwd * 2.5f + right * 2.5f, me - fwd * 2.5f - right * 2.5f,
                    me - fwd * 3.5f, me + right * 3f,
                };
                foreach (Vector3 want in spots)
                {
                    if (!Reachable(want, caster.transform, out Vector3 dest)) continue;
                    Leap(dest, false);
                    return;
                }
                return;
            }

            // Just sitting: swats at what is actually within his reach.
            idleSmash = !idleSmash;
            if (!idleSmash || Cfg.GiantToadStompPropDamage.Value <= 0) return;
            NetworkPhysicsPropDestroy prop = Combat.NearestBreakable(pos + Vector3.up, 7f, false);
            // The prop is found near the toad, but it must also lie within 12 m of the caster.
            if (prop == null || (prop.transform.position - me).sqrMagnitude > 12f * 12f) return;
            if (!Reachable(prop.transform.position, prop.transform, out Vector3 propDest)) return;
            Leap(propDest, false);
        }

        /// <summary>
        /// A spot is reachable if there is a floor under it, it is neither
        /// where the toad already sits nor too far off, and no wall stands
        /// in the way of the jump.
        /// </summary>
        bool Reachable(Vector3 want, Transform target, out Vector3 spot)
        {
            spot = want;
            // Snaps the spot onto a floor within 2.5 m, or refuses it.
            if (!Decoys.OnFloor(want, 2.5f, out spot)) return false;

            // Jumps shorter than 0.5 m or longer than 25 m are refused.
            if ((spot - pos).sqrMagnitude < 0.5f * 0.5f) return false;
            if ((spot - pos).sqrMagnitude > 25f * 25f) return false;

            // Wall check at about body height, 1.2 m up. The caster and the target are ignored so
            // they don't count as walls.
            return !Combat.BlockedByWall(pos + Vector3.up * 1.2f, spot + Vector3.up * 1.2f,
                caster != null ? caster.transform : null, target);
        }

        void Leap(Vector3 to, bool attack)
        {
            float dist = Vector3.Distance(pos, to);
            // Flight time rises 0.04 s per metre from 0.5 s, within 0.55..1.1 s. A 10 m leap takes
            // 0.9 s, plus 0.15 s crouch.
            float t = Mathf.Clamp(0.5f + dist * 0.04f, 0.55f, 1.1f);
            leaping = true;
            leapTo = to;
            leapAttack = attack;
            leapLandAt = Time.time + Crouch + t;
            // The crouch is included in the time sent, so clients finish the animation exactly
            // when the server lands and stomps.
            spell.SvLeap(pos, to, Crouch + t, attack);
        }

        void Stomp()
        {
            if (leapAttack)
            {
                if (Combat.SmashArea(casterId, pos,
                    Mathf.Clamp(Cfg.GiantToadStompRadius.Value, 0.5f, 10f),
                    Cfg.GiantToadStompEnemyDamage.Value,
                    Mathf.RoundToInt(Cfg.GiantToadLandingPlayerDamage.Value * 0.5f),
                    Cfg.GiantToadStompPropDamage.Value, 12f, 0.6f) > 0) stomps++;
                // The stomp counter counts only attack landings that actually hit something.
                return;
            }

            // Arriving to do nothing: a little something gets swatted so it is
            // not a wasted jump.
            int dmg = Mathf.Max(0, Cfg.GiantToadStompPropDamage.Value);
            if (dmg <= 0) return;
            // Non-attack landings hit props and bodies within 2 m only. Players and enemies are
            // skipped.
            foreach (Combat.Victim v in Combat.GatherSphere(casterId, pos + Vector3.up * 0.8f, 2f, false))
            {
                if (v.Prop == null && v.Body == null) continue;
                Vector3 away = DomainHelpers.Flat(v.Point - pos);
                Combat.Strike(v, casterId, (away + Vector3.up * 0.5f).normalized, 0, 0, dmg, 8f);
            }
        }

        // ----- leave / cleanup -----

        void Leave()
        {
            // Leave may be reached from expiry, from an exception and from a replacing cast. The
            // flag makes sure clients get only one leave effect.
            if (left) return;
            left = true;
            try { if (spell != null) spell.SvLeave(pos); } catch (Exception) { }
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (spell != null && Active.TryGetValue(spell, out var cur) && cur == this)
                Active.Remove(spell);
            // This covers destruction by the engine (scene unload) that did not go through Leave,
            // so clients still see the toad go.
            if (!left && NetworkServer.active && spell != null)
            {
                left = true;
                try { spell.SvLeave(pos); } catch (Exception) { }
            }
            Plugin.Log.LogInfo("Summoning: Giant Toad left (" + stomps + " stomp(s) landed).");
        }
    }
}
