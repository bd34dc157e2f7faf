/*
 * Runs five wand spells whose game-state work happens only on the server: each OnSpellActivate
 * clamps its config values, finds targets and moves or hurts them. It then sends RpcPlayEffect,
 * packing extra numbers such as radius, duration, a position or a netId into the Quaternion
 * argument. Each spell's RPC override unpacks them on receiving peers to draw visuals and play
 * sounds. Room Takt, Shambles and Gamma Knife call LawKit.Refund and return when they find nothing
 * to act on. Room Takt hands its per-frame lift and throw to a LawTaktRunner object that calls
 * back SvLanded, while Gamma Knife and Aura Sphere defer their hits through LawKitLater.Run and
 * LucarioSphereRunner.Begin.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using UnityEngine;
using YAPYAP;
using Mirror;

namespace JujutsuWand
{
    // ============================================================
    // Law: Room Takt — every monster and loose prop in the room is
    // lifted together, then thrown in the direction the caster aims.
    // ============================================================
    public class LawTaktSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // spellData is filled from SpellDataStore only when still unset, and before
            // base.Awake, so the base setup already sees a value.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Movement and damage happen only on the server and need a living caster pawn
            // reference; elsewhere the call ends after base.OnSpellActivate.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Config values are clamped before use, e.g. a radius of 40 becomes 25 and a lift
                // time of 0.1 becomes 0.2 seconds.
                float radius = Mathf.Clamp(Cfg.LawTaktRadius.Value, 2f, 25f);
                float lift = Mathf.Clamp(Cfg.LawTaktLiftSeconds.Value, 0.2f, 4f);
                // The gathering sphere is centred one unit above the pawn's position rather than
                // at its feet.
                Vector3 center = casterPawn.transform.position + Vector3.up;

                // The runner lives on its own GameObject; Init gathers everything to lift and
                // returns how many entries it took.
                var runner = new GameObject("MOD_LawTakt").AddComponent<LawTaktRunner>();
                int taken = runner.Init(this, NetworkcasterIdentity, casterPawn, center, radius, lift);
                // Init has already subscribed the runner to round events, so destroying it here
                // also runs OnDestroy, which unsubscribes again.
                if (taken == 0)
                {
                    UnityEngine.Object.Destroy(runner.gameObject);
                    LawKit.Refund(this, "Room Takt", "nothing to lift in the room");
                    return;
                }
                // The y component carries the lift time plus 0.6, passed to Fx.LawRoom alongside
                // the radius on receiving peers.
                RpcPlayEffect((SpellEffectType)Fx.LawTaktCode, casterPawn.transform.position,
                    new Quaternion(radius, lift + 0.6f, 0f, 0f)); // x reused as radius
                Plugin.Log.LogInfo($"Room Takt lifted {taken} thing(s).");
            }
            catch (Exception e) { Plugin.Log.LogError("Room Takt failed: " + e); }
        }

        /// <summary>
        /// Called by the runner once for each monster that finishes its throw, so a landing effect
        /// plays at every landing spot.
        /// </summary>
        public void SvLanded(Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)Fx.LawTaktLandCode, at, Quaternion.identity);
        }

        /// <summary>
        /// Effect codes this spell does not own fall through to the base handler, so standard
        /// effect types still play.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case Fx.LawTaktCode:
                    Fx.LawRoom(position, rotation.x, rotation.y, new Color(0.35f, 0.65f, 1f, 1f));
                    // A default event reference is passed when spellData is missing, so the sound
                    // call still gets a value.
                    Fx.PlaySound(spellData != null ? spellData.castEvent : default, position);
                    break;
                case Fx.LawTaktLandCode:
                    LawKitFx.Ring(position + Vector3.up * 0.1f, Vector3.up,
                        new Color(0.45f, 0.75f, 1f, 1f), 2f, 0.45f, 0.15f);
                    LawKitFx.Sparks(position + Vector3.up * 0.3f,
                        new Color(0.6f, 0.85f, 1f, 1f), 14, 4f, 0.12f, 0.6f, 0.5f);
                    Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
                    break;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }

    /// <summary>
    /// Drives one Room Takt cast: Init fills the list of lifted things once, FixedUpdate moves them
    /// step by step, and the object destroys itself when every entry is done.
    /// </summary>
    internal class LawTaktRunner : MonoBehaviour
    {
        /// <summary>
        /// Init fills either Npc or Body for each entry; monster entries use Start, Top and Land,
        /// while prop entries use only Start and Top because physics carries them after the throw.
        /// </summary>
        private class Lifted
        {
            public NpcBehaviour Npc;
            public Rigidbody Body;
            public NetworkPhysicsPropDestroy Prop;
            public Vector3 Start;
            public Vector3 Top;
            public Vector3 Land;
            public bool Done;
        }

        private LawTaktSpell spell;
        private NetworkIdentity caster;
        private Vector3 aim;
        private float lift;
        /// <summary>
        /// Seconds since the runner started, accumulated in fixed steps; the lift phase is t below
        /// lift, and the throw follows.
        /// </summary>
        private float t;
        /// <summary>
        /// How long a monster's arc from its top point to its landing spot lasts, in seconds.
        /// </summary>
        private const float ThrowTime = 0.35f;
        /// <summary>
        /// A key unique to this cast, so releasing its NpcHold entries leaves holds from other
        /// casts untouched.
        /// </summary>
        private string key;
        private readonly List<Lifted> things = new List<Lifted>();

        public int Init(LawTaktSpell spell, NetworkIdentity caster, Pawn pawn, Vector3 center, float radius, float lift)
        {
            this.spell = spell;
            this.caster = caster;
            this.lift = lift;
            key = "LawTakt" + LawKit.NewId();
            // Only the aim direction is used; it is flattened, and if that leaves almost nothing,
            // as when looking straight up, the pawn's forward is used instead.
            PokeAim.Get(pawn, out _, out var dir);
            aim = DomainHelpers.Flat(dir);
            if (aim.sqrMagnitude < 0.0001f) aim = pawn.transform.forward;
            aim.Normalize();

            // One shared cap covers monsters and props, and monsters are gathered first, so a full
            // list of monsters leaves no room for props.
            int max = Mathf.Clamp(Cfg.LawTaktMaxThings.Value, 1, 60);
            float height = Mathf.Clamp(Cfg.LawTaktLiftHeight.Value, 0.3f, 5f);
            float distance = Mathf.Clamp(Cfg.LawTaktThrowDistance.Value, 0f, 30f);
            // The caster's transform is passed to every query as the object to ignore.
            Transform exempt = caster != null ? caster.transform : null;

            // Every monster in the room.
            foreach (var npc in LawKit.Monsters(center, radius, exempt))
            {
                if (things.Count >= max) break;
                if (Combat.IsProtectedNpc(npc)) continue;
                // The hold lasts a second longer than lift plus throw, e.g. 1 + 0.35 + 1 = 2.35 s;
                // a monster whose hold can't be added is skipped.
                if (!NpcHold.Add(npc, key, lift + ThrowTime + 1f)) continue;
                Vector3 start = npc.transform.position;
                // Headroom is searched up to height + 2 from just above the feet, minus 1.6 for
                // the body, then clamped to 0..height. With 3 m headroom and height 2, clear is
                // 1.4, so the top is 1.4 m up; under 1.6 m of headroom there is no lift.
                float clear = Combat.HeadroomAbove(start + Vector3.up * 0.2f, exempt, height + 2f) - 1.6f;
                Vector3 top = start + Vector3.up * Mathf.Clamp(clear, 0f, height);
                // Where it lands: the throw direction, falling back to the
                // floor where it was lifted.
                Vector3 land = Decoys.OnFloor(LawKit.ClearTo(top, top + aim * distance, 0.4f, 0.6f, exempt),
                    3f, out Vector3 fromFront)
                    ? fromFront
                    : (Decoys.OnFloor(start, 2f, out Vector3 inPlace) ? inPlace : start);
                things.Add(new Lifted { Npc = npc, Start = start, Top = top, Land = land });
            }

            // And every loose prop in the room that isn't being held.
            foreach (var victim in Combat.GatherSphere(caster, center, radius, Combat.BreakValuables))
            {
                if (things.Count >= max) break;
                // The body comes from the victim directly, or from its prop's Rigidbody when no
                // body is given.
                Rigidbody body = victim.Body != null ? victim.Body
                    : victim.Prop != null ? victim.Prop.GetComponent<Rigidbody>() : null;
                // Kinematic bodies do not respond to the velocities set later, so they are not
                // taken.
                if (body == null || body.isKinematic) continue;
                // A body already in the list is not added a second time.
                if (things.Exists(x => x.Body == body)) continue;
                var prop = body.GetComponentInParent<NetworkPhysicsPropDestroy>();
                // Props that sit in an inventory or are already destroyed are left alone.
                if (prop != null && (prop.IsInInventory() || prop.isDestroyed)) continue;
                // Bodies under a pawn or a monster are skipped; monsters are handled by the loop
                // above.
                if (body.GetComponentInParent<Pawn>() != null || body.GetComponentInParent<NpcBehaviour>() != null) continue;
                // A prop behind a wall as seen from the centre is not lifted.
                if (Combat.BlockedByWall(center, body.worldCenterOfMass, exempt, body.transform)) continue;
                Vector3 start = body.worldCenterOfMass;
                // Props keep only 0.5 m of clearance, against 1.6 m for monsters, and the search
                // reaches height + 1.
                float clear = Combat.HeadroomAbove(start, exempt, height + 1f) - 0.5f;
                Vector3 top = start + Vector3.up * Mathf.Clamp(clear, 0f, height);
                things.Add(new Lifted { Body = body, Prop = prop, Start = start, Top = top });
            }

            // A round starting or ending destroys the runner through Stop; OnDestroy removes both
            // handlers.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
            return things.Count;
        }

        private void Stop()
        {
            // Unity's overloaded comparison makes this false once the runner is destroyed, so a
            // late event does nothing.
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        private void FixedUpdate()
        {
            // If the server stops, the runner removes itself, and OnDestroy puts unfinished
            // monsters back at their start.
            if (!NetworkServer.active) { UnityEngine.Object.Destroy(gameObject); return; }
            t += Time.fixedDeltaTime;
            float lt = Mathf.Clamp01(t / lift);
            // Ease-out curve: at half the lift time lt is 0.5 and lifted is 1 − 0.25 = 0.75, so
            // things rise fast and slow near the top.
            float lifted = 1f - (1f - lt) * (1f - lt); // ease out

            foreach (var l in things)
            {
                if (l.Done) continue;
                if (l.Npc != null)
                {
                    // A killed monster is marked done and no longer moved.
                    if (l.Npc.IsKilled) { l.Done = true; continue; }
                    if (t < lift)
                    {
                        // While rising, a small bob of 0.05 m at 6 radians per second is added to
                        // the eased position.
                        LawKit.MoveNpc(l.Npc, Vector3.Lerp(l.Start, l.Top, lifted)
                            + Vector3.up * Mathf.Sin(t * 6f) * 0.05f);
                        continue;
                    }
                    float th = Mathf.Clamp01((t - lift) / ThrowTime);
                    // th runs from 0 to 1 over ThrowTime; the sine adds an arc that is 0 at both
                    // ends and 0.8 m at th = 0.5.
                    Vector3 pos = Vector3.Lerp(l.Top, l.Land, th) + Vector3.up * Mathf.Sin(th * Mathf.PI) * 0.8f;
                    LawKit.MoveNpc(l.Npc, pos);
                    // On finishing, the monster is snapped to its landing spot, its hold released,
                    // then hit along aim tilted slightly up; negative damage config becomes 0.
                    if (th >= 1f)
                    {
                        l.Done = true;
                        LawKit.MoveNpc(l.Npc, l.Land);
                        NpcHold.Release(l.Npc, key);
                        LawKit.Hit(l.Npc, Mathf.Max(0, Cfg.LawTaktEnemyDamage.Value),
                            aim + Vector3.up * 0.2f, 0f, caster, true);
                        if (spell != null) spell.SvLanded(l.Land);
                    }
                }
                else if (l.Body != null)
                {
                    // A prop that became kinematic, was destroyed or was picked up during the lift
                    // is dropped from the list.
                    if (l.Body.isKinematic || (l.Prop != null && (l.Prop.isDestroyed || l.Prop.IsInInventory())))
                    {
                        l.Done = true;
                        continue;
                    }
                    if (t < lift)
                    {
                        // Ride up rolling slowly.
                        Vector3 to = Vector3.Lerp(l.Start, l.Top, lifted);
                        // The velocity closes half the remaining gap each step, e.g. a 0.1 m gap
                        // with a 0.02 s step gives 2.5 m/s; the 0.01 floor keeps tiny steps from
                        // producing huge speeds.
                        l.Body.linearVelocity = (to - l.Body.worldCenterOfMass) / Mathf.Max(Time.fixedDeltaTime, 0.01f) * 0.5f;
                        l.Body.angularVelocity = Vector3.up * 2f;
                    }
                    else
                    {
                        // Props get a single throw: one velocity along aim tilted 0.15 upward at
                        // the clamped speed, plus a random spin, after which physics carries them
                        // and the entry is done.
                        l.Done = true;
                        l.Body.linearVelocity = (aim + Vector3.up * 0.15f).normalized
                            * Mathf.Clamp(Cfg.LawTaktObjectSpeed.Value, 1f, 40f);
                        l.Body.angularVelocity = UnityEngine.Random.onUnitSphere * 10f;
                        // Shatter what breaks when it comes down.
                        if (l.Prop != null && Combat.IsBreakable(l.Prop, Combat.BreakValuables))
                        {
                            // An existing shatter component is reused before a new one is added,
                            // then armed with the prop, the caster and a value of 3.
                            var tracker = l.Body.gameObject.GetComponent<MalfoyShatterOnImpact>()
                                          ?? l.Body.gameObject.AddComponent<MalfoyShatterOnImpact>();
                            tracker.Arm(l.Prop, caster, 3f);
                        }
                    }
                }
                else l.Done = true;
            }

            // Once every entry is done the runner removes itself, which also unsubscribes it from
            // round events.
            if (things.TrueForAll(x => x.Done)) UnityEngine.Object.Destroy(gameObject);
        }

        /// <summary>
        /// Monsters not yet done when the runner goes away are moved back to Start if alive and
        /// have this cast's hold released.
        /// </summary>
        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            foreach (var l in things)
            {
                if (l.Npc == null) continue;
                // If the runner goes away mid-lift, drop whatever is still
                // in the air back where it came from.
                if (!l.Done)
                {
                    if (!l.Npc.IsKilled) LawKit.MoveNpc(l.Npc, l.Start);
                    NpcHold.Release(l.Npc, key);
                }
            }
        }
    }

    // ============================================================
    // Law: Room Shambles — you and whatever is under your crosshair
    // swap places: a player or monster changes positions with you, a
    // loose prop comes to you while you take its spot.
    // ============================================================
    public class LawShamblesSpell : Spell
    {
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
                PokeAim.Get(casterPawn, out var origin, out var dir);
                float range = Mathf.Clamp(Cfg.LawShamblesRange.Value, 3f, 80f);
                // The target search reaches the clamped range with a radius of 0.5 along the aim.
                var target = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, dir, range, 0.5f);
                Vector3 mine = casterPawn.transform.position;
                // The caster's spot is snapped to floor within 2 m when possible; the snapped spot
                // is used for a monster, the raw one for a player.
                if (!Decoys.OnFloor(mine, 2f, out Vector3 mineFloored)) mineFloored = mine;
                Vector3 theirs;

                if (target.Player != null)
                {
                    var other = target.Player.GetComponentInParent<Pawn>();
                    // Refunds when the hit has no pawn above it, when it is the caster or when
                    // that player is dead.
                    if (other == null || other == casterPawn || other.IsDead)
                    {
                        LawKit.Refund(this, "Shambles", "no one to swap with");
                        return;
                    }
                    theirs = other.transform.position;
                    // The other player is moved to the caster's position before the caster leaves
                    // it.
                    other.SvTeleport(mine, false, false);
                }
                else if (target.Npc != null && !target.Npc.IsKilled)
                {
                    var npc = target.Npc;
                    // A short 0.4 s hold is added before the monster is moved; protected monsters
                    // or a failed hold cost nothing.
                    if (Combat.IsProtectedNpc(npc) || !NpcHold.Add(npc, "LawShambles", 0.4f))
                    {
                        LawKit.Refund(this, "Shambles", "that monster can't be moved");
                        return;
                    }
                    theirs = npc.transform.position;
                    LawKit.MoveNpc(npc, mineFloored);
                }
                else if (target.Obstacle != null && target.Obstacle.attachedRigidbody != null
                         && !target.Obstacle.attachedRigidbody.isKinematic
                         && target.Obstacle.GetComponentInParent<LockableDoor>() == null)
                {
                    var body = target.Obstacle.attachedRigidbody;
                    var prop = body.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    if (prop != null && (prop.IsInInventory() || prop.isDestroyed))
                    {
                        LawKit.Refund(this, "Shambles", "that object is held");
                        return;
                    }
                    // The caster's destination is floor within 2.5 m under the prop's centre of
                    // mass; a refund here leaves the prop where it was.
                    if (!Decoys.OnFloor(body.worldCenterOfMass, 2.5f, out theirs))
                    {
                        LawKit.Refund(this, "Shambles", "no floor where the object is");
                        return;
                    }
                    // The offset keeps the body's pivot relative to its centre of mass, so the
                    // centre of mass ends 0.8 m above the caster's position.
                    Vector3 offset = body.position - body.worldCenterOfMass;
                    body.position = mine + Vector3.up * 0.8f + offset;
                    // Velocities are cleared so the moved prop does not keep its old motion.
                    body.linearVelocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                }
                else
                {
                    LawKit.Refund(this, "Shambles", "nothing to swap with under the crosshair");
                    return;
                }

                // The caster moves last, after the other side has taken the caster's old spot.
                casterPawn.SvTeleport(theirs, false, false);
                // Flash where I was and where I landed.
                RpcPlayEffect((SpellEffectType)Fx.LawShamblesCode, mine, new Quaternion(theirs.x, theirs.y, theirs.z, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Shambles failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.LawShamblesCode)
            {
                Vector3 other = new Vector3(rotation.x, rotation.y, rotation.z);
                var c = new Color(0.35f, 0.65f, 1f, 1f);
                Fx.LawRoom(position, 2.2f, 0.6f, c);
                Fx.LawRoom(other, 2.2f, 0.6f, c);
                // A bolt is drawn one unit above both points, joining the two places that swapped.
                LawKitFx.Bolt(position + Vector3.up, other + Vector3.up, c, 0.08f, 0.35f);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default, position);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default, other);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ============================================================
    // Law: Room Scan — for a few seconds every monster in the room is
    // outlined, and the loot around the caster is shown.
    // ============================================================
    public class LawScanSpell : Spell
    {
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
                float radius = Mathf.Clamp(Cfg.LawScanRadius.Value, 3f, 60f);
                float seconds = Mathf.Clamp(Cfg.LawScanSeconds.Value, 1f, 60f);
                Vector3 center = casterPawn.transform.position;
                // One room effect carries the radius and duration in x and y for the loot display
                // on receiving peers.
                RpcPlayEffect((SpellEffectType)Fx.LawScanCode, center, new Quaternion(radius, seconds, 0f, 0f));

                // One outline per monster, each as its own effect message.
                int count = 0;
                foreach (var npc in Combat.FindEnemies(center, radius))
                {
                    // Entries without a network identity are skipped because peers find the
                    // monster to outline by its netId.
                    if (npc == null || npc.IsKilled || npc.netIdentity == null) continue;
                    // The netId rides in x as a float and the duration in y; the receiver rounds x
                    // back to a uint.
                    RpcPlayEffect((SpellEffectType)Fx.LawScanMarkCode, npc.CenterPosition,
                        new Quaternion(npc.netId, seconds, 0f, 0f));
                    // At most 40 monsters are marked per cast.
                    if (++count >= 40) break;
                }
                Plugin.Log.LogInfo($"Room Scan found {count} monster(s).");
            }
            catch (Exception e) { Plugin.Log.LogError("Room Scan failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case Fx.LawScanCode:
                    Fx.LawRoom(position, rotation.x, 1.2f, new Color(0.55f, 0.85f, 1f, 1f));
                    // The loot display uses the same radius, centred on the caster's position at
                    // cast time.
                    Fx.LawShowLoot(position, rotation.x);
                    Fx.PlaySound(spellData != null ? spellData.castEvent : default, position);
                    break;
                case Fx.LawScanMarkCode:
                    SaiRevealFx.Reveal((uint)Mathf.RoundToInt(rotation.x), rotation.y,
                        new Color(0.45f, 0.8f, 1f, 0.8f));
                    break;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }

    // ============================================================
    // Law: Gamma Knife — holds the monster under the crosshair for a
    // moment, then releases and hurts it. With friendly fire on, a
    // player under the crosshair is hurt after the same delay.
    // ============================================================
    public class LawGammaKnifeSpell : Spell
    {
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
                PokeAim.Get(casterPawn, out var origin, out var dir);
                float range = Mathf.Clamp(Cfg.LawGammaRange.Value, 3f, 60f);
                float hold = Mathf.Clamp(Cfg.LawGammaHoldSeconds.Value, 0.2f, 6f);
                var caster = NetworkcasterIdentity;
                // The crosshair search uses a radius of 0.6, slightly wider than Shambles.
                var target = Combat.CastForTarget(caster, netIdentity, origin, dir, range, 0.6f);

                Vector3 startPos;
                { Vector3 sp; startPos = PokeAim.WandTip(this, out sp) ? sp : origin; }
                if (target.Npc != null && !target.Npc.IsKilled)
                {
                    var npc = target.Npc;
                    string key = HoldKeys.New("LawGamma");
                    // Protected monsters are not held but are still hurt when the delay ends.
                    if (!Combat.IsProtectedNpc(npc))
                        NpcHold.Add(npc, key, hold);
                    // Damage is read now, so a config change during the hold does not alter this
                    // hit.
                    int dmg = Mathf.Max(0, Cfg.LawGammaEnemyDamage.Value);
                    LawKitLater.Run(hold, () =>
                    {
                        // If the monster is gone or already dead when the delay ends, nothing
                        // happens.
                        if (npc == null || npc.IsKilled) return;
                        NpcHold.Release(npc, key);
                        LawKit.Hit(npc, dmg, Vector3.up, 0f, caster, true);
                    });
                    // w carries the hold time so the beam effect lasts as long as the hold.
                    RpcPlayEffect((SpellEffectType)Fx.LawGammaCode, npc.CenterPosition,
                        new Quaternion(startPos.x, startPos.y, startPos.z, hold));
                }
                else if (target.Player != null && Cfg.FriendlyFire.Value)
                {
                    var hb = target.Player;
                    int dmg = Mathf.Max(0, Cfg.LawGammaPlayerDamage.Value);
                    LawKitLater.Run(hold, () =>
                    {
                        if (hb != null) Combat.HitPlayer(hb, dmg, 0f, Vector3.up, caster, true);
                    });
                    RpcPlayEffect((SpellEffectType)Fx.LawGammaCode, target.Point,
                        new Quaternion(startPos.x, startPos.y, startPos.z, hold));
                }
                else
                {
                    LawKit.Refund(this, "Gamma Knife", "no target under the crosshair");
                    return;
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Gamma Knife failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.LawGammaCode)
            {
                // The beam start sent from the server goes through PokeAim.StartPoint before
                // drawing.
                var from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Fx.LawGamma(from, position, rotation.w, spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ============================================================
    // Aura Sphere — sends an orb at a monster: the one under the
    // crosshair if there is one, otherwise the nearest visible monster
    // within a cone around the aim.
    // ============================================================
    public class LucarioAuraSphereSpell : Spell
    {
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
                PokeAim.Get(casterPawn, out var origin, out var dir);
                float range = Mathf.Clamp(Cfg.LucarioSphereRange.Value, 3f, 80f);
                // A monster under the crosshair within a 1.5 radius is preferred; otherwise Seek
                // picks one in a cone.
                var target = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, origin, dir, range, 1.5f).Npc;
                if (target == null) target = Seek(origin, dir, range);

                Vector3 aimFrom, tip;
                aimFrom = PokeAim.WandTip(this, out tip) ? tip : origin + dir * 0.5f;

                // With no monster, the orb heads for whatever point the crosshair hits within a
                // 0.3 radius.
                Vector3 to = target != null ? target.CenterPosition
                    : Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, dir, range, 0.3f).Point;
                float speed = Mathf.Clamp(Cfg.LucarioSphereSpeed.Value, 3f, 60f);
                LucarioSphereRunner.Begin(NetworkcasterIdentity, casterPawn, target, aimFrom, to, speed);
                // w packs netId × 100 + speed, e.g. netId 7 at speed 20 gives 720; with no target
                // the netId part is 0, leaving only the speed.
                RpcPlayEffect((SpellEffectType)Fx.LucarioSphereCode, to, new Quaternion(aimFrom.x, aimFrom.y, aimFrom.z,
                    (target != null ? target.netId : 0) * 100f + Mathf.Min(99f, speed)));
            }
            catch (Exception e) { Plugin.Log.LogError("Aura Sphere failed: " + e); }
        }

        /// <summary>
        /// Picks the nearest monster within 35° of the aim that is not behind a wall, comparing
        /// squared distances, which keep the same order as real ones; returns null if none qualify.
        /// </summary>
        private NpcBehaviour Seek(Vector3 origin, Vector3 dir, float range)
        {
            NpcBehaviour best = null; float bestD = float.MaxValue;
            foreach (var npc in CharizardKit.Monsters(origin, range, true))
            {
                Vector3 to = npc.CenterPosition - origin;
                if (Vector3.Angle(dir, to) > 35f) continue;
                if (Combat.BlockedByWall(origin, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
                float d = to.sqrMagnitude;
                if (d < bestD) { bestD = d; best = npc; }
            }
            return best;
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.LucarioSphereCode)
            {
                // The speed rides in the low digits of the netId field so a
                // slower cast still looks slower.
                float packed = rotation.w;
                // Decoding reverses the packing: 720 / 100 floors to 7 for the netId and 720 − 700
                // leaves 20 for the speed.
                float netId = Mathf.Floor(packed / 100f);
                float speed = packed - netId * 100f;
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Fx.LucarioAuraSphere(from, position, (uint)Mathf.RoundToInt(netId), speed,
                    spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
