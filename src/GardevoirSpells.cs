/*
 * Gives seven spells, run on the server, that mend, guard or strike, and shows each one on every
 * machine. Each spell runs its logic in OnSpellActivate only when the server is active and a
 * caster exists, then calls RpcPlayEffect; the matching UserCode override on each machine draws
 * the effect from the position and the four floats packed into the Quaternion. Spells with lasting
 * effects (Wish, Misty Terrain, Mirror Shield, Mirror Clone) each create their own runner object;
 * the runner does the delayed or ongoing work in Update. Every runner destroys itself when the
 * round starts or ends. In OnDestroy, every runner unsubscribes from those round events, and the
 * Mist and Shield runners also remove their PlayerHits filters.
 */
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{

    /// <summary>
    /// Heal Pulse: mends the hurt teammate under the crosshair, or else the hurt teammate
    /// closest to it within reach.
    /// </summary>
    public class GardevoirPulseSpell : Spell
    {
        /// <summary>
        /// The effect type is a number cast from an Fx code, so the override below can tell this
        /// spell's effect apart from the base Spell effects it passes on.
        /// </summary>
        private const SpellEffectType PulseEffect = (SpellEffectType)Fx.GardevoirPulseCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // The spell data is filled in from SpellDataStore before base.Awake runs, but only
            // when it is not set already.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server picks a target and heals; clients get the result through the RPC.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Pawn ally = Aimed();
                // With no target, MegumiHelpers.GiveBack is called with the spell's name and
                // reason, and nothing else happens.
                if (ally == null) { MegumiHelpers.GiveBack(this, "Heal Pulse", "no hurt teammate under the crosshair"); return; }
                // The configured heal is clamped to 1..100000 before it is applied;
                // SakuraHeal.Quiet returns the amount actually healed, and that amount is what
                // gets logged and sent.
                int heal = SakuraHeal.Quiet(ally, Mathf.Clamp(Cfg.GardevoirPulseHeal.Value, 1, 100000));
                // The visual starts at the wand tip when PokeAim.WandTip finds one, else at the
                // caster's look origin.
                Vector3 tip; Vector3 start = PokeAim.WandTip(this, out tip) ? tip : casterPawn.LookOrigin;
                // The Quaternion carries data, not a rotation: x is the ally's netId as a float
                // and y is the heal amount.
                RpcPlayEffect(PulseEffect, start, new Quaternion((float)ally.netId, heal, 0f, 0f));
                Plugin.Log.LogInfo("Heal Pulse: healed " + ally.PlayerName + " by " + heal + ".");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Heal Pulse failed: " + e); }
        }

        /// <summary>Who the pulse mends: whoever under the crosshair, else hurt and close to it.</summary>
        private Pawn Aimed()
        {
            Vector3 eye, dir;
            PokeAim.Get(casterPawn, out eye, out dir);
            float range = Mathf.Clamp(Cfg.GardevoirPulseRange.Value, 2f, 80f);
            // The capsule cast runs from the eye along the aim, with range clamped to 2..80.
            Combat.TargetHit straight = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, dir, range, 0.9f);
            Pawn onIt = (straight.Player != null) ? straight.Player.GetComponentInParent<Pawn>() : null;
            // A target found directly under the crosshair wins, but only if it passes Hurt.
            if (Hurt(onIt)) return onIt;
            // The fallback keeps the hurt player whose chest point is at the smallest angle from
            // the aim, starting from a 12-degree limit. Because the check is >=, a later player
            // with an equal angle does not replace the earlier one.
            Pawn best = null; float bestAngle = 12f;
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (!Hurt(p)) continue;
                // The point aimed at is one unit above the player's feet, and that point is also
                // used for the distance and wall checks.
                Vector3 toward = (p.transform.position + Vector3.up) - eye;
                if (toward.magnitude > range) continue;
                float angle = Vector3.Angle(dir, toward);
                // The wall test runs only for candidates that already beat the current best angle,
                // so the cheaper checks come first.
                if (angle >= bestAngle || Combat.BlockedByWall(eye, p.transform.position + Vector3.up, casterPawn.transform, p.transform)) continue;
                bestAngle = angle; best = p;
            }
            return best;
        }

        private bool Hurt(Pawn p)
        {
            // The caster, dead players, players with no hurtbox, players at full health and
            // anything with a PawnAIFollower component never count as hurt.
            return p != null && p != casterPawn && !p.IsDead && p.Hurtbox != null && p.Hurtbox.Health < p.Hurtbox.MaxHealth
                && p.GetComponent<PawnAIFollower>() == null;
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == PulseEffect)
            {
                // rotation.x holds the ally's netId sent by the server; if Who.Named finds no
                // pawn, the pulse is drawn with a null target.
                Pawn ally = Who.Named(rotation.x);
                Fx.GardevoirPulse(PokeAim.StartPoint(this, position), ally != null ? ally.transform : null);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Wish, for everyone stood near the caster: heal a fixed amount when the wish comes true.
    /// </summary>
    public class GardevoirWishSpell : Spell
    {
        private const SpellEffectType WishEffect = (SpellEffectType)Fx.GardevoirWishCode;
        private const SpellEffectType WishGrantEffect = (SpellEffectType)Fx.GardevoirWishGrantCode;

        public override bool IsInstantCast { get { return true; } }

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
                // The wish spot is the floor found below a point 0.3 above the caster's feet, with
                // 3 passed as the search distance.
                Vector3 at = Combat.FloorBelow(casterPawn.transform.position + Vector3.up * 0.3f, casterPawn.transform, 3f);
                // The delay is clamped to 0..60 seconds and the radius to 0.5..20; the runner and
                // the cast visual both get the same clamped values.
                float delay = Mathf.Clamp(Cfg.GardevoirWishDelay.Value, 0f, 60f);
                float radius = Mathf.Clamp(Cfg.GardevoirWishRadius.Value, 0.5f, 20f);
                GardevoirWishRunner.Begin(this, at, delay, radius);
                // The Quaternion carries the delay in x and the radius in y for the client visual.
                RpcPlayEffect(WishEffect, at, new Quaternion(delay, radius, 0f, 0f));
                Plugin.Log.LogInfo("Wish: comes true in " + delay.ToString("0.#") + "s.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Wish failed: " + e); }
        }

        /// <summary>The wish has come true: show it on every machine where it landed.</summary>
        public void SvGranted(Vector3 spot, float radius)
        {
            // The runner calls this once the heal is done; the radius rides in rotation.x.
            RpcPlayEffect(WishGrantEffect, spot, new Quaternion(radius, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == WishEffect)
            {
                Fx.GardevoirWish(position, rotation.x, rotation.y);
                return;
            }
            if (effectType == WishGrantEffect)
            {
                // The grant visual uses the spell's castEvent as its sound, or a default
                // EventReference when there is no spell data.
                Fx.GardevoirWishGrant(position, rotation.x, spellData != null ? spellData.castEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Wish arrives later: after the delay the server heals everyone near the spot by the same
    // amount, and tells every machine to draw it.
    internal class GardevoirWishRunner : MonoBehaviour
    {
        /// <summary>
        /// The spell is kept so the runner can send the grant RPC through it; if it is gone, the
        /// heal still happens but no visual is sent.
        /// </summary>
        private GardevoirWishSpell spell;
        private Vector3 spot;
        /// <summary>
        /// at is the Time.time at which the wish comes true.
        /// </summary>
        private float at;
        private float radius;

        public static void Begin(GardevoirWishSpell spell, Vector3 spot, float delay, float radius)
        {
            GardevoirWishRunner r = new GameObject("MOD_GardevoirWish").AddComponent<GardevoirWishRunner>();
            r.spell = spell;
            r.spot = spot;
            r.at = Time.time + delay;
            r.radius = radius;
            // The runner subscribes to both round events, so a wish still pending at a round
            // change is dropped without healing.
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        private void Stop()
        {
            // The Unity null check skips Destroy if this runner has already been destroyed but its
            // handler still fires.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // When the server stops, the runner removes itself without healing.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            try
            {
                int heal = Mathf.Clamp(Cfg.GardevoirWishHeal.Value, 1, 100000);
                int mended = 0;
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    if (p == null || p.IsDead || p.Hurtbox == null) continue;
                    Vector3 off = p.transform.position - spot;
                    // Players count as inside only within 2.5 vertically and within the radius
                    // horizontally. Example: radius 4, offset (3, 1, 2) passes the height check,
                    // and 3*3+2*2 = 13 < 16, so that player is healed.
                    if (Mathf.Abs(off.y) > 2.5f) continue;
                    off.y = 0f;
                    if (off.sqrMagnitude > radius * radius) continue;
                    // mended counts only players whose heal returned more than zero, so players in
                    // range at full health are not counted.
                    if (SakuraHeal.Quiet(p, heal) > 0) mended++;
                }
                if (spell != null) spell.SvGranted(spot, radius);
                Plugin.Log.LogInfo("Wish came true: healed " + mended + " player(s).");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Wish failed: " + e); }
            // The wish runs once: the runner destroys itself after the attempt, even if the heal
            // threw.
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>
    /// Misty Terrain, a zone at the caster's feet that lasts seconds and cuts the damage anyone
    /// standing in it takes. Its runner ends with its time or with the round.
    /// </summary>
    public class GardevoirMistSpell : Spell
    {
        private const SpellEffectType MistEffect = (SpellEffectType)Fx.GardevoirMistCode;

        public override bool IsInstantCast { get { return true; } }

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
                // Like Wish, the zone is placed on the floor below a point 0.3 above the caster's
                // feet.
                Vector3 at = Combat.FloorBelow(casterPawn.transform.position + Vector3.up * 0.3f, casterPawn.transform, 3f);
                // The duration is clamped to 1..300 seconds and the radius to 1..30, and both are
                // sent to clients in rotation.x and rotation.y.
                float seconds = Mathf.Clamp(Cfg.GardevoirMistSeconds.Value, 1f, 300f);
                float radius = Mathf.Clamp(Cfg.GardevoirMistRadius.Value, 1f, 30f);
                GardevoirMistRunner.Begin(at, seconds, radius);
                RpcPlayEffect(MistEffect, at, new Quaternion(seconds, radius, 0f, 0f));
                Plugin.Log.LogInfo("Misty Terrain for " + seconds.ToString("0") + "s.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Misty Terrain failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == MistEffect)
            {
                Fx.GardevoirMist(position, rotation.x, rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Each zone is its own runner with its own PlayerHits filter, so zones that overlap each cut a
    /// hit that falls inside both.
    /// </summary>
    internal class GardevoirMistRunner : MonoBehaviour
    {
        private Vector3 spot;
        private float until;
        private float radius;
        /// <summary>
        /// key is unique per runner because it includes the instance ID; OnDestroy uses it to
        /// remove only this zone's filter.
        /// </summary>
        private string key;

        public static void Begin(Vector3 spot, float seconds, float radius)
        {
            GardevoirMistRunner r = new GameObject("MOD_GardevoirMist").AddComponent<GardevoirMistRunner>();
            r.spot = spot;
            r.until = Time.time + seconds;
            r.radius = radius;
            r.key = "GardevoirMist" + r.GetInstanceID();
            // The damage-taken percentage is read once when the zone starts and clamped to 0..100,
            // so config changes made during the zone do not affect it.
            int pct = Mathf.Clamp(Cfg.GardevoirMistDamageTaken.Value, 0, 100);
            // The filter is registered with 100 as its number, while the Mirror Shield registers
            // with 5.
            PlayerHits.AddFilter(r.key, 100, delegate(PlayerHits.Hit hit)
            {
                // The r == null test uses Unity's check for a destroyed runner, and the time test
                // stops the zone working even before Update has removed it.
                if (hit.Pawn == null || r == null || Time.time >= r.until) return;
                Vector3 off = hit.Pawn.transform.position - r.spot;
                // The zone is a cylinder: 3 units up or down and the radius across.
                if (Mathf.Abs(off.y) > 3f) return;
                off.y = 0f;
                if (off.sqrMagnitude > r.radius * r.radius) return;
                // Example: a 30-damage hit with pct 40 becomes RoundToInt(12) = 12; with pct 100
                // the hit is unchanged.
                hit.Damage = Mathf.RoundToInt(hit.Damage * pct / 100f);
                // At 0 percent the hit is also marked Blocked, not just set to zero damage.
                if (pct == 0) hit.Blocked = true;
            });
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // The zone ends when its time runs out or when the server stops; OnDestroy then
            // removes the filter.
            if (!NetworkServer.active || Time.time >= until) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            PlayerHits.RemoveFilter(key);
        }
    }

    /// <summary>
    /// Reflect Ray, a beam that bounces off walls. Everything along each leg is struck once, until
    /// the reach or the bounces run out.
    /// </summary>
    public class GaucheRaySpell : CharmySpellBase
    {
        private const SpellEffectType RayEffect = (SpellEffectType)Fx.GaucheRayCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);
                NetworkIdentity caster = NetworkcasterIdentity;
                // left is the reach still available, clamped to 3..120. The bounce count is
                // clamped to 0..8, and the beam width to 0.1..3.
                float left = Mathf.Clamp(Cfg.GaucheRayRange.Value, 3f, 120f);
                int bounces = Mathf.Clamp(Cfg.GaucheRayBounces.Value, 0, 8);
                float width = Mathf.Clamp(Cfg.GaucheRayWidth.Value, 0.1f, 3f);
                // struck spans all legs, so anything a bounced beam passes through again is only
                // hit once.
                HashSet<Object> struck = new HashSet<Object>();
                Vector3 from = eye, toward = dir;
                // Only the first leg's visual starts from the wand tip (TipOr); the damage always
                // starts at the eye.
                Vector3 start = TipOr(eye);
                int hits = 0;
                // There are at most bounces + 1 legs, and tracing stops once less than 0.2 of
                // reach is left.
                for (int seg = 0; seg <= bounces && left > 0.2f; seg++)
                {
                    Vector3 end, normal;
                    // Each leg ends at a wall hit or at the reach left, and its capsule of victims
                    // is gathered between from and end.
                    bool wall = CharmyShared.WallHit(from, toward, left, 0.1f, casterPawn.transform, out end, out normal);
                    foreach (Combat.Victim v in Combat.GatherCapsule(caster, from, end, width, false))
                    {
                        if (v.Key == null || !struck.Add(v.Key)) continue;
                        // The NPC's CollisionHitThisFrame flag is cleared just before
                        // Combat.Strike, the same step the Mirror Shield takes before
                        // Combat.HitNpc.
                        if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                        if (Combat.Strike(v, caster, toward, Mathf.Max(0, Cfg.GaucheRayEnemyDamage.Value),
                            Mathf.Max(0, Cfg.GaucheRayPlayerDamage.Value), Mathf.Max(0, Cfg.GaucheRayPropDamage.Value), 4f)) hits++;
                    }
                    // One RPC goes out per leg. x, y and z hold the leg's visual start, and w
                    // holds the leg index plus 0.5 when the beam goes on to bounce.
                    RpcPlayEffect(RayEffect, end, new Quaternion(start.x, start.y, start.z,
                        seg + (wall && seg < bounces ? 0.5f : 0f)));
                    // Example: with a reach of 20 and a first wall at 12 units, 8 units are left
                    // for the next leg.
                    left -= Vector3.Distance(from, end);
                    if (!wall) break;
                    toward = Vector3.Reflect(toward, normal).normalized;
                    // The new start is pushed 0.05 along the wall normal, off the surface the beam
                    // just left, so the next trace does not begin on that surface.
                    from = end + normal * 0.05f;
                    start = from;
                }
                Plugin.Log.LogInfo("Reflect Ray hit " + hits + " thing(s).");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Reflect Ray failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == RayEffect)
            {
                // This undoes the w packing. For example, w = 2.5 gives leg 2 drawn with a 0.1
                // delay and the bounce flag set, because the fraction is above 0.25.
                int seg = Mathf.FloorToInt(rotation.w);
                Vector3 from = new Vector3(rotation.x, rotation.y, rotation.z);
                // Only leg 0 gets its start moved to the wand point on the drawing machine, and
                // only leg 0 plays the cast sound.
                if (seg == 0) from = PokeAim.StartPoint(this, from);
                Fx.GaucheRay(from, position, seg * 0.05f, rotation.w - seg > 0.25f);
                if (seg == 0) Sound(from);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Mirror Shield: for the spell's seconds the caster's next hit is blocked, and the NPC that
    /// dealt it is struck back and, unless protected, knocked away and stunned.
    /// </summary>
    public class GaucheShieldSpell : CharmySpellBase
    {
        private const SpellEffectType ShieldEffect = (SpellEffectType)Fx.GaucheShieldCode;
        internal const SpellEffectType ShatterEffect = (SpellEffectType)Fx.GaucheShieldBreakCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.GaucheShieldSeconds.Value, 0.5f, 60f);
                // A second cast while a shield is up only extends it; the runner keeps the first
                // cast's state.
                GaucheShieldRunner.Begin(this, casterPawn, seconds);
                // The caster's netId rides in rotation.x so each client can find which pawn to
                // draw the shield on, and rotation.y holds the duration.
                RpcPlayEffect(ShieldEffect, casterPawn.transform.position,
                    new Quaternion((float)casterPawn.netId, seconds, 0f, 0f));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Mirror Shield failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == ShieldEffect)
            {
                Pawn held = Named(rotation.x);
                if (held != null) Fx.GaucheShield(held, rotation.y);
                Sound(position);
                return;
            }
            if (effectType == ShatterEffect)
            {
                // In the shatter data, x is the pawn's netId and y > 0.5 means a hit was blocked.
                // z and w are the attacker's x and z, with height taken from the effect position.
                GaucheShieldFx.Shatter((uint)Mathf.RoundToInt(rotation.x), rotation.y > 0.5f, new Vector3(rotation.z, position.y, rotation.w));
                // The break sound plays only when the shield actually stopped a hit, not when it
                // simply ran out.
                if (rotation.y > 0.5f) Sound(position, true);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// One shield per caster; a second cast only lengthens it. A filter on PlayerHits blocks the
    /// caster's next hit and strikes the attacking NPC back. The shield ends on that hit, at its
    /// time, at the round's start or end, or when the caster dies.
    /// </summary>
    internal class GaucheShieldRunner : MonoBehaviour
    {
        /// <summary>
        /// Active maps each caster to their live shield so Begin can find it; the runner removes
        /// its own entry when destroyed.
        /// </summary>
        private static readonly Dictionary<Pawn, GaucheShieldRunner> Active = new Dictionary<Pawn, GaucheShieldRunner>();

        private GaucheShieldSpell spell;
        private Pawn pawn;
        private uint pawnId;
        private string key;
        private float until;
        /// <summary>
        /// used makes the shield one-shot; it also tells the shatter visual whether a hit was
        /// stopped.
        /// </summary>
        private bool used;
        /// <summary>
        /// attackerAt holds where the blocked hit came from; it is the fallback position for the
        /// shatter visual if the pawn is gone.
        /// </summary>
        private Vector3 attackerAt;

        public static void Begin(GaucheShieldSpell spell, Pawn pawn, float seconds)
        {
            GaucheShieldRunner stale;
            // The Unity null check treats a destroyed runner still in the map as absent, so a new
            // runner replaces it.
            if (Active.TryGetValue(pawn, out stale) && stale != null)
            {
                // The end time becomes whichever is later. Example: with 3 seconds left, a
                // 5-second recast sets the end to now + 5; a 1-second recast changes nothing.
                stale.until = Mathf.Max(stale.until, Time.time + seconds);
                return;
            }
            GaucheShieldRunner r = new GameObject("MOD_GaucheShield").AddComponent<GaucheShieldRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.pawnId = pawn.netId;
            r.until = Time.time + seconds;
            r.key = "GaucheMirror" + pawn.netId;
            Active[pawn] = r;
            // The filter key includes the pawn's netId, so each caster has at most one shield
            // filter at a time.
            PlayerHits.AddFilter(r.key, 5, r.Filter);
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        private void Filter(PlayerHits.Hit hit)
        {
            // The shield ignores hits on other pawns, hits already blocked by an earlier filter,
            // and hits with no damage.
            if (used || hit == null || hit.Pawn != pawn || hit.Blocked || hit.Damage <= 0) return;
            used = true;
            hit.Blocked = true;
            NpcBehaviour attacker = hit.AttackerNpc;
            attackerAt = hit.SourcePosition;
            if (attacker != null && !attacker.IsKilled)
            {
                try
                {
                    // The knockback direction is flattened to the ground plane and points from the
                    // caster to the attacker.
                    Vector3 away = DomainHelpers.Flat(attacker.transform.position - pawn.transform.position).normalized;
                    attacker.CollisionHitThisFrame = false;
                    Combat.HitNpc(attacker, Mathf.Max(0, Cfg.GaucheShieldReflectDamage.Value), away,
                        Combat.IsProtectedNpc(attacker) ? 0f : 9f, pawn.netIdentity);
                    // The stun is clamped to 0..10 seconds; at 0 no hold is added.
                    float stun = Mathf.Clamp(Cfg.GaucheShieldStunSeconds.Value, 0f, 10f);
                    if (stun > 0f && !Combat.IsProtectedNpc(attacker)) NpcHold.Add(attacker, "GaucheStun", stun);
                }
                catch (System.Exception e) { Plugin.Log.LogWarning("Mirror Shield reflect: " + e.Message); }
            }
            Plugin.Log.LogInfo("Mirror Shield took a " + hit.Damage + "-damage hit"
                + (attacker != null ? " and sent it back." : "."));
            until = Time.time; // done on the next step
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // The shield ends if the server stops, the caster is gone or dead, or time runs out,
            // including the early end that Filter sets after a block.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            PlayerHits.RemoveFilter(key);
            GaucheShieldRunner mine; // only forget if this runner is the one on record for the pawn
            if (pawn != null && Active.TryGetValue(pawn, out mine) && mine == this) Active.Remove(pawn);
            try
            {
                // The shatter RPC is sent from OnDestroy, so it goes out however the shield ended;
                // any exception here is swallowed so the cleanup above still counts.
                if (spell != null && NetworkServer.active)
                    spell.RpcPlayEffect(GaucheShieldSpell.ShatterEffect,
                        pawn != null ? pawn.transform.position + Vector3.up : attackerAt,
                        new Quaternion((float)pawnId, used ? 1f : 0f, attackerAt.x, attackerAt.z));
            }
            catch (System.Exception) { }
        }
    }

    /// <summary>
    /// Mirror Clone: an invulnerable decoy of the caster spawned just in front of them, sent toward
    /// the aimed spot short of any wall, drawing nearby enemies until its time runs out.
    /// </summary>
    public class GaucheCloneSpell : CharmySpellBase
    {
        private const SpellEffectType CloneEffect = (SpellEffectType)Fx.GaucheCloneCode;
        internal const SpellEffectType CloneDownEffect = (SpellEffectType)Fx.GaucheCloneEndCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);
                Vector3 me = casterPawn.transform.position;
                // This is the horizontal aim direction; the decoy faces it.
                Vector3 flat = DomainHelpers.Flat(dir).normalized;
                // When the caster aims almost straight up or down, the flattened aim is nearly
                // zero, so the caster's own facing is used instead.
                if (flat.sqrMagnitude < 0.01f) flat = DomainHelpers.Flat(casterPawn.transform.forward).normalized;
                float far = Mathf.Clamp(Cfg.GaucheCloneRange.Value, 2f, 80f);
                // The goal stops 0.6 short of the first obstacle along the aim, but no closer than
                // 1 unit, and is then dropped onto the floor below.
                float room = Combat.FreeDistance(eye, dir, far, 0.3f, casterPawn.transform);
                Vector3 where = Combat.FloorBelow(eye + dir * Mathf.Max(1f, room - 0.6f), casterPawn.transform, 8f);
                Vector3 whereon;
                // If Decoys.OnFloor finds a floor spot near the goal (within 4), the goal moves
                // onto it; otherwise the floor point found above stays.
                if (Decoys.OnFloor(where, 4f, out whereon)) where = whereon;
                // The decoy spawns 0.8 in front of the caster, snapped to the floor when one is
                // found within 1.
                Vector3 at = me + flat * 0.8f;
                Vector3 baseon;
                if (Decoys.OnFloor(at, 1f, out baseon)) at = baseon;
                Pawn decoy = Decoys.Spawn(at, Quaternion.LookRotation(flat), NetworkcasterIdentity, this, 0f);
                // If the decoy cannot be spawned, the cast is refunded and no runner is made.
                if (decoy == null) { Refund("Mirror Clone", "the game's decoy isn't available"); return; }
                float seconds = Mathf.Clamp(Cfg.GaucheCloneSeconds.Value, 1f, 120f);
                GaucheCloneRunner r = new GameObject("MOD_GaucheClone").AddComponent<GaucheCloneRunner>();
                // The lure radius is clamped to 1..60 and the duration to 1..120 seconds.
                r.Init(this, decoy, where, seconds, Mathf.Clamp(Cfg.GaucheCloneLureRadius.Value, 1f, 60f));
                RpcPlayEffect(CloneEffect, at, new Quaternion((float)decoy.netId, seconds, 0f, 0f));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Mirror Clone failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == CloneEffect)
            {
                // rotation.x carries the decoy's netId and rotation.y the duration.
                Fx.GaucheClone((uint)Mathf.RoundToInt(rotation.x), rotation.y, position);
                Sound(position);
                return;
            }
            if (effectType == CloneDownEffect)
            {
                Fx.GaucheShards(position + Vector3.up, 1.2f);
                Sound(position, true);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    internal class GaucheCloneRunner : MonoBehaviour
    {
        private GaucheCloneSpell spell;
        private Pawn decoy;
        /// <summary>
        /// goal is a bare GameObject whose transform the decoy is sent toward; the runner owns it
        /// and destroys it in OnDestroy.
        /// </summary>
        private GameObject goal;
        private float until;
        private float lure;
        private float nextLure;

        public void Init(GaucheCloneSpell spell, Pawn decoy, Vector3 goalAt, float seconds, float lure)
        {
            this.spell = spell;
            this.decoy = decoy;
            this.lure = lure;
            until = Time.time + seconds;
            goal = new GameObject("MOD_GaucheCloneGoal");
            goal.transform.position = goalAt;
            // The decoy is made invulnerable through the hurtbox's invulnerable lock; any failure
            // here is ignored so the clone still runs.
            try { if (decoy.Hurtbox != null) decoy.Hurtbox.SvIncreaseInvulnerableLocks(); } catch (System.Exception) { }
            Decoys.Send(decoy, goal.transform, true);
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // The clone ends when its time is up, when it dies or is removed, or when the server
            // stops.
            if (!NetworkServer.active || decoy == null || decoy.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < nextLure) return;
            // Luring runs at most once every 0.8 seconds instead of on every frame.
            nextLure = Time.time + 0.8f;
            try
            {
                foreach (NpcBehaviour npc in Combat.FindEnemies(decoy.transform.position, lure))
                {
                    // Dead NPCs and player-controlled ones are skipped; every other enemy in the
                    // radius is set to aggro on the decoy.
                    if (npc == null || npc.IsKilled || Combat.IsPlayerControlled(npc)) continue;
                    npc.OnAggro(decoy.netIdentity);
                }
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Mirror Clone lure: " + e.Message); }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (goal != null) Destroy(goal);
            if (decoy != null && NetworkServer.active)
            {
                // The decoy's position is read before it is removed so the shatter visual plays
                // where the clone stood.
                Vector3 at = decoy.transform.position;
                try
                {
                    if (spell != null) spell.RpcPlayEffect(GaucheCloneSpell.CloneDownEffect, at, Quaternion.identity);
                }
                catch (System.Exception) { }
                // The decoy is removed only while the server is active and the decoy still exists.
                Decoys.Remove(decoy);
            }
        }
    }
}
