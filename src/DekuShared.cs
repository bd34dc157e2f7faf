/*
 * Implements four instant abilities and a local jump helper. Detroit Smash and Delaware Smash deal
 * damage on the server, then broadcast an effect RPC whose quaternion carries an end or start
 * point plus a width or radius for clients to draw. Detroit's line hit goes through a shared
 * helper that also returns the clipped line. Full Cowl only broadcasts duration, speed, jump boost
 * and the caster's net id; each client resolves the pawn, and only the caster's own client applies
 * the boosts. The jump helper is a component on the local pawn that adds upward velocity to rising
 * jumps until time runs out or a round starts or ends.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Shared by the Deku moves: the One-for-All green and the straight-line punch.
    internal static class DekuShared
    {
        // The One-for-All green.
        public static readonly Color Green = new Color(0.35f, 1f, 0.55f, 1f);

        // The straight-line push.
        public static int Blast(Spell spell, Pawn pawn, NetworkIdentity caster, float length, float width,
                                int npc, int player, int prop, float force, out Vector3 from, out Vector3 to)
        {
            // The aim origin from PokeAim is not used; the line starts 1.2 m above the pawn's feet
            // and takes only the aim direction.
            Vector3 from_, dir;
            PokeAim.Get(pawn, out from_, out dir);
            from = pawn.transform.position + Vector3.up * 1.2f;
            // The far end is cut short at the first obstruction, probing with half the width but
            // at most 0.5 m: a width of 3 probes with 0.5, and a width of 0.6 probes with 0.3.
            to = LawKit.ClearTo(from, from + dir * length, Mathf.Min(0.5f, width * 0.5f), 0.2f, pawn.transform);

            int n = 0;
            // Victims are gathered 0.3 m past the clipped end so something right at the
            // obstruction is still reached; n counts only strikes that report a hit.
            foreach (var v in LawKit.Along(caster, from, to + dir * 0.3f, width))
            {
                // Every victim is pushed along the aim, tilted up by a quarter unit before
                // normalising, rather than away from the line.
                Vector3 away = (dir + Vector3.up * 0.25f).normalized;
                if (LawKit.Strike(v, caster, away, npc, player, prop, force)) n++;
            }
            return n;
        }
    }

    // Detroit Smash: a punch in a straight line along the aim.
    public class DekuDetroitSpell : Spell
    {
        private const SpellEffectType DekuPunchFX = (SpellEffectType)Fx.DekuDetroitCode;

        public override bool IsInstantCast => true;

        protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Clamped config: reach 1–20 m, width 0.3–6 m and force 0–100, with all damages
                // floored at 0.
                float reach = Mathf.Clamp(Cfg.DekuDetroitReach.Value, 1f, 20f);
                float width = Mathf.Clamp(Cfg.DekuDetroitWidth.Value, 0.3f, 6f);
                int n = DekuShared.Blast(this, casterPawn, NetworkcasterIdentity, reach, width,
                        Mathf.Max(0, Cfg.DekuDetroitEnemyDamage.Value),
                        Mathf.Max(0, Cfg.DekuDetroitPlayerDamage.Value),
                        Mathf.Max(0, Cfg.DekuDetroitPropDamage.Value),
                        Mathf.Clamp(Cfg.DekuDetroitForce.Value, 0f, 100f),
                        out Vector3 from, out Vector3 end);
                // Sends the line start as position, with the clipped end in x, y and z and the
                // width in w.
                RpcPlayEffect(DekuPunchFX, from, new Quaternion(end.x, end.y, end.z, width));
                Plugin.Log.LogInfo($"Detroit Smash hit {n} thing(s).");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Detroit Smash failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == DekuPunchFX)
            {
                // Rebuilds the end point from x, y and z and draws the punch from start to end,
                // using w as the width.
                Fx.DekuPunch(position, new Vector3(rotation.x, rotation.y, rotation.z), rotation.w, 1f);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : new FMODUnity.EventReference(), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Delaware Smash: an air burst where the aim lands, hitting everything around that spot.
    public class DekuDelawareSpell : Spell
    {
        private const SpellEffectType DekuAirBulletFX = (SpellEffectType)Fx.DekuDelawareCode;

        public override bool IsInstantCast => true;

        protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 dir);
                float reach = Mathf.Clamp(Cfg.DekuDelawareRange.Value, 2f, 50f);

                // Burst around the first target or surface along the aim.
                float box = Mathf.Clamp(Cfg.DekuDelawareRadius.Value, 0.3f, 6f);
                NetworkIdentity caster = NetworkcasterIdentity;
                // Casts along the aim with a 0.5 m probe. An enemy hit centres the burst on that
                // enemy; otherwise the burst sits 0.2 m back from the hit point, toward the
                // caster.
                var hit = Combat.CastForTarget(caster, netIdentity, from, dir, reach, 0.5f);
                Vector3 end = hit.Npc != null ? hit.Npc.CenterPosition : hit.Point - dir * 0.2f;

                int npc = Mathf.Max(0, Cfg.DekuDelawareEnemyDamage.Value);
                int player = Mathf.Max(0, Cfg.DekuDelawarePlayerDamage.Value);
                int prop = Mathf.Max(0, Cfg.DekuDelawarePropDamage.Value);
                float force = Mathf.Clamp(Cfg.DekuDelawareForce.Value, 0f, 150f);

                // Everything within box of the burst point is struck and pushed along the aim,
                // tilted up by 0.3 before normalising; unlike Detroit Smash, hits are not counted.
                foreach (var v in LawKit.Around(caster, end, box))
                {
                    Vector3 away = (dir + Vector3.up * 0.3f).normalized;
                    LawKit.Strike(v, caster, away, npc, player, prop, force);
                }

                // The burst starts from the wand tip when there is one.
                Vector3 visualFrom = PokeAim.WandTip(this, out Vector3 tipDir) ? tipDir : from;
                // w carries the radius, so clients draw the burst at the same size the server
                // used.
                RpcPlayEffect(DekuAirBulletFX, end, new Quaternion(visualFrom.x, visualFrom.y, visualFrom.z, box));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Delaware Smash failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == DekuAirBulletFX)
            {
                // Clients derive the visible start from the sent point through PokeAim.StartPoint
                // rather than using the point directly.
                Vector3 start = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Fx.DekuAirBullet(start, position, rotation.w,
                    spellData != null ? spellData.impactEvent : new FMODUnity.EventReference());
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Full Cowl: the caster gets a green aura and, for a while, more speed, stamina and a jump boost.
    public class DekuFullCowlSpell : Spell
    {
        private const SpellEffectType DekuCowlFX = (SpellEffectType)Fx.DekuCowlCode;

        public override bool IsInstantCast => true;

        protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Clamped: duration 1–120 s, speed multiplier 1–3 and jump boost 0–12; the
                // caster's net id rides in w so clients can find the pawn.
                float seconds = Mathf.Clamp(Cfg.DekuCowlSeconds.Value, 1f, 120f);
                float speed = Mathf.Clamp(Cfg.DekuCowlSpeed.Value, 1f, 3f);
                float jump = Mathf.Clamp(Cfg.DekuCowlJumpBoost.Value, 0f, 12f);
                RpcPlayEffect(DekuCowlFX, casterPawn.transform.position, new Quaternion(seconds, speed, jump, casterPawn.netId));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Full Cowl failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == DekuCowlFX)
            {
                // Resolves the pawn from the net id in w; when nothing comes back, neither the
                // boosts nor the visuals run.
                var pawn = Who.Named(rotation.w, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                if (pawn == null) return;
                float seconds = rotation.x;

                // Only the caster's own client applies the boosts.
                if (pawn.isLocalPlayer)
                {
                    SpeedBoost.Apply(pawn, "DekuFullCowl", rotation.y, seconds);

                    // Keep stamina up so running doesn't drop the speed right back.
                    StaminaBoost.Apply(pawn, seconds, "DekuFullCowl");

                    // Extra upward velocity on each jump while it lasts.
                    DekuJumpBoost.Begin(pawn, rotation.z, seconds);
                }

                // The aura and sound play on every client, not only on the caster's.
                Fx.DekuSparkAura(pawn.transform, seconds, DekuShared.Green);
                Fx.PlaySound(spellData != null ? spellData.castEvent : new FMODUnity.EventReference(), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Adds upward velocity on top of the normal jump each time jump is pressed, for a few seconds.
    // Local only: only the person pressing jump has to feel it.
    internal class DekuJumpBoost : MonoBehaviour
    {
        private Pawn pawn;
        private Rigidbody body;
        private UnityEngine.InputSystem.InputAction jump;
        /// <summary>
        /// until is an absolute Time.time deadline, and boost is the upward velocity added for each
        /// armed jump.
        /// </summary>
        private float boost, until;
        /// <summary>
        /// armed marks a fresh press that is waiting for the body to start rising; wasPressed holds
        /// the previous step's state for edge detection.
        /// </summary>
        private bool armed, wasPressed;
        private float armedAt;

        public static void Begin(Pawn pawn, float boost, float seconds)
        {
            // Does nothing for remote pawns or for a boost of 0.01 or less, so a zero config adds
            // no component.
            if (pawn == null || !pawn.isLocalPlayer || boost <= 0.01f) return;
            var b = pawn.GetComponent<DekuJumpBoost>();
            bool fresh = b == null;
            // Reuses an existing component on the pawn, so a recast updates the boost and the
            // rigidbody rather than stacking a second component.
            if (b == null) b = pawn.gameObject.AddComponent<DekuJumpBoost>();
            b.pawn = pawn;
            b.body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            b.boost = boost;
            // The deadline extends but never shortens: with 5 s left, a 3 s recast keeps it; with
            // 2 s left, it moves to now + 3 s.
            b.until = Mathf.Max(b.until, Time.time + seconds);
            // The game's own Jump binding (falls back to space if it ever can't be read).
            try { var im = YAPYAP.InputManager.Instance; b.jump = im != null ? im.GetActionByInputTarget(YAPYAP.InputTarget.Jump) : null; }
            catch (System.Exception) { b.jump = null; }
            // Round-event handlers are subscribed only when the component is new, so a recast does
            // not add them twice; OnDestroy removes them.
            if (!fresh) return;
            // A round starting or ending ends the boost.
            RoundEvents.Started += b.End;
            RoundEvents.Ended += b.End;
        }

        /// <summary>
        /// The Unity null check skips Destroy when the component is already destroyed.
        /// </summary>
        private void End() { if (this != null) Destroy(this); }

        private bool Pressed()
        {
            // Reads the bound action when it exists and is enabled; an exception clears it so
            // later steps fall back to the space key.
            try { if (jump != null && jump.enabled) return jump.IsPressed(); } catch (System.Exception) { jump = null; }
            var kb = UnityEngine.InputSystem.Keyboard.current;
            return kb != null && kb.spaceKey.isPressed;
        }

        private void FixedUpdate()
        {
            // Removes itself when the pawn or body is gone, the pawn dies or the time is up.
            if (pawn == null || body == null || pawn.IsDead || Time.time >= until) { Destroy(this); return; }
            bool pressed = Pressed();
            // A press arms on the step it begins, and the arming lapses after 0.4 s if the body
            // has not started rising.
            if (pressed && !wasPressed) { armed = true; armedAt = Time.time; }
            if (armed && Time.time - armedAt > 0.4f) armed = false;
            // The boost applies only once the body rises faster than 1.5 m/s, after the game's own
            // jump has lifted it, and kinematic bodies are skipped. A vertical speed of 5 with a
            // boost of 4 becomes 9.
            if (armed && !body.isKinematic && body.linearVelocity.y > 1.5f)
            {
                // Every jump press, not once: each tap tops him up again.
                var v = body.linearVelocity; v.y += boost; body.linearVelocity = v;
                // Disarms, so one press gives exactly one boost.
                armed = false;
                LawKitMover.Safe(pawn, 3f);
            }
            wasPressed = pressed;
        }

        private void OnDestroy()
        {
            // Unsubscribing here covers every way out, since End, expiry and death all end in
            // destruction.
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
        }
    }
}
