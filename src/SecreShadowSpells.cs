/*
 * Six instant-cast spells do their gameplay only on the server and then announce visuals through
 * the one overridden effect RPC. Each RPC packs extra numbers (a start point, flight time, network
 * ids, durations, speeds) into its quaternion argument, and the client-side override unpacks them
 * again. Work that must outlast the cast is handed to self-destroying MonoBehaviour runners that
 * check the clock in Update: the delayed shot impact, the bird form and the healing bat. The bird
 * and bat runners keep a static per-pawn dictionary, so a recast renews the running effect instead
 * of stacking a second one. The static classes at the end refill wand charges and list player
 * pawns.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using YAPYAP;
using JujutsuWand;

namespace JujutsuWand
{
    /// <summary>Seal Shot: poke ahead, shoot where you're aiming. The struck monster,
    /// player or breakable prop is hit once the shot's flight time has passed.</summary>
    public class SecreShotSpell : Spell
    {
        /// <summary>
        /// A custom code from Fx is cast into the game's effect enum so it can travel through the
        /// stock RpcPlayEffect; the override below recognises it and hands every other value to the
        /// base class.
        /// </summary>
        private const SpellEffectType ShotEffect = (SpellEffectType)Fx.SecreShotCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // spellData is filled in before base.Awake runs, so the base class already sees it
            // set.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Everything after this runs only on the server and only with a caster pawn; clients
            // learn the outcome solely through the RPC sent at the end.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);
                // A configured range of 200 becomes 100, and 1 becomes 3.
                float range = Mathf.Clamp(Cfg.SecreShotRange.Value, 3f, 100f);
                // The result supplies the impact Point, an optional Npc or Player, and the
                // Obstacle collider that the prop lookup below uses.
                Combat.TargetHit hit = Combat.CastForTarget(
                    NetworkcasterIdentity, netIdentity, eye, dir, range, 0.4f);

                // travel time to the impact: the distance from the wand tip over the bolt speed
                Vector3 tip; Vector3 origin = PokeAim.WandTip(this, out tip) ? tip : eye;
                // Flight time is distance over speed, kept between 0.05 and 5 seconds: 30 units at
                // speed 60 gives 0.5 s, and 1000 units at the minimum speed of 2 gives 500, which
                // is clamped to 5.
                float travel = Mathf.Clamp(
                    Vector3.Distance(origin, hit.Point) / Mathf.Clamp(Cfg.SecreShotSpeed.Value, 2f, 120f),
                    0.05f, 5f);

                // no creature struck: the obstacle's breakable prop, if it has one
                NetworkPhysicsPropDestroy holdProp = null;
                // The prop is looked up on the obstacle's parents, so a collider on a child of the
                // prop still finds it.
                if (!hit.Found && hit.Obstacle != null)
                    holdProp = hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();

                // the impact logic rides a runner object so it outlives the cast
                var go = new GameObject("MOD_SecreShot");
                // The runner keeps live references to the targets rather than their state, so it
                // checks them again when the shot lands.
                SecreShotRunner r = go.AddComponent<SecreShotRunner>();
                r.Init(NetworkcasterIdentity, hit.Npc, hit.Player, holdProp,
                       hit.Point, dir, travel);

                // the shot's start point and flight time packed into the quaternion
                RpcPlayEffect(ShotEffect,
                    hit.Point, new Quaternion(origin.x, origin.y, origin.z, travel));
            }
            catch (Exception e)
            {
                // The error is logged and not rethrown, and no charge is refunded here.
                Plugin.Log.LogError("Seal Shot failed: " + e);
            }
        }

        /// <summary>
        /// On each client, xyz of the quaternion carries the server's shot origin and w carries the
        /// flight time; position is the impact point. The origin goes to PokeAim.StartPoint
        /// together with this spell.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == ShotEffect)
                Fx.SecreShot(
                    PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z)),
                    position,
                    rotation.w,
                    spellData == null ? default(EventReference) : spellData.impactEvent);
            else
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>The server's half of <see cref="SecreShotSpell"/>: waits out the travel
    /// time, then lands the shot. A monster takes damage and is pinned; a player is
    /// struck; a breakable prop is damaged. Server-only; destroys itself after the shot
    /// lands or when a round starts or ends.</summary>
    internal class SecreShotRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        /// <summary>
        /// When the shot lands, at most one of npc, player or prop is acted on, checked in that
        /// order.
        /// </summary>
        private NpcBehaviour npc;
        private PawnHurtbox player;
        private NetworkPhysicsPropDestroy prop;
        private Vector3 point, dir;
        private float at;   // Time.time when the shot lands

        public void Init(NetworkIdentity caster, NpcBehaviour npc, PawnHurtbox player,
            NetworkPhysicsPropDestroy prop, Vector3 point, Vector3 dir, float travel)
        {
            this.caster = caster;
            this.npc = npc;
            this.player = player;
            this.prop = prop;
            this.point = point;
            this.dir = dir;
            // at is an absolute time: cast at 10.0 with a travel of 0.5 and the shot lands once
            // Time.time reaches 10.5.
            at = Time.time + travel;
            // These static events hold a reference to the runner; OnDestroy removes both handlers.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // Unity's overloaded equality reports a destroyed component as null, so a late event
            // call does not destroy twice.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }   // safety net
            // Targets are tested only after the wait, so a monster killed during the flight fails
            // the first branch below.
            if (Time.time < at) return;

            try
            {
                if (npc != null && !npc.IsKilled)
                {
                    // A negative damage setting is floored to 0.
                    HermioneShared.Hit(npc, Mathf.Max(0, Cfg.SecreShotEnemyDamage.Value), dir, 2f, caster);
                    float pin = Mathf.Clamp(Cfg.SecreShotPinSeconds.Value, 0f, 15f);
                    // The pin lasts 0 to 15 seconds, and 0 turns it off. Protected monsters still
                    // take the damage but are never pinned.
                    if (pin > 0f && !npc.IsKilled && !Combat.IsProtectedNpc(npc))
                        NpcHold.Add(npc, "SecrePin", pin);
                }
                else if (player != null)
                    Combat.Strike(new Combat.Victim { Player = player, Point = point, Root = player.transform },
                        caster, dir, 0, Mathf.Max(0, Cfg.SecreShotPlayerDamage.Value), 0, 3f);
                else if (prop != null && !prop.isDestroyed && Combat.IsBreakable(prop, Combat.BreakValuables))
                {
                    // The prop is pushed along the shot direction with three times the unit
                    // vector.
                    Combat.DamageProp(prop, Mathf.Max(0, Cfg.SecreShotPropDamage.Value), dir * 3f, caster);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Seal Shot hit failed: " + e);
            }
            // Reached whether the hit succeeded or threw, so each shot lands at most once.
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }

    }

    /// <summary>"Sealing Magic": point at a monster to freeze it for a while. Players and
    /// non-monsters are ignored.</summary>
    public class SecreSealSpell : Spell
    {
        /// <summary>
        /// Same custom-code scheme as Seal Shot, with its own value from Fx.
        /// </summary>
        private const SpellEffectType SealEffect = (SpellEffectType)Fx.SecreSealCode;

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
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);
                // Range is kept between 3 and 80.
                float range = Mathf.Clamp(Cfg.SecreSealRange.Value, 3f, 80f);
                NpcBehaviour npc = Combat.CastForMonster(
                    NetworkcasterIdentity, netIdentity, eye, dir, range, 0.8f).Npc;
                // A seal lasts 0.5 to 60 seconds.
                float secs = Mathf.Clamp(Cfg.SecreSealSeconds.Value, 0.5f, 60f);

                // Because || short-circuits, NpcHold.Add only runs once every earlier check has
                // passed, and the seal is applied inside this condition. If Add returns false the
                // cast is refunded like any other miss.
                if (npc == null || npc.IsKilled || npc.netIdentity == null
                    || Combat.IsProtectedNpc(npc) || !NpcHold.Add(npc, "SecreSeal", secs))
                {
                    HermioneShared.Refund(this, "Sealing Magic", "no monster to seal under the crosshair"); return;
                }
                // The monster's netId goes in x and the seal length in y; as a float, x holds
                // integer ids exactly only up to 16,777,216.
                RpcPlayEffect(SealEffect, npc.CenterPosition,
                    new Quaternion(npc.netId, secs, 0f, 0f));
                Plugin.Log.LogInfo($"Sealing Magic: {npc.name} sealed for {secs:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Sealing Magic failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == SealEffect)
            {
                // The rounded float is turned back into the network id of the sealed monster.
                int npcId = Mathf.RoundToInt(rotation.x);
                Fx.SecreSeal((uint)npcId, rotation.y, position,
                    spellData == null ? default(EventReference) : spellData.impactEvent);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>"Seal Wound": heals the teammate you're aiming at, or yourself when no
    /// teammate is in sight, by a set amount of health.</summary>
    public class SecreWoundSpell : Spell
    {
        private const SpellEffectType WoundEffect = (SpellEffectType)Fx.SecreWoundCode;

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
                // Range is kept between 2 and 80.
                float range = Mathf.Clamp(Cfg.SecreWoundRange.Value, 2f, 80f);
                // With no teammate under aim the caster heals themself.
                Pawn tgt = HermioneShared.AimedTeammate(this, casterPawn, range) ?? casterPawn;
                PawnHurtbox hb = tgt.Hurtbox;
                // A target with no hurtbox, or already at full health, refunds the cast. The
                // message says "you're" for the caster and the teammate's name otherwise.
                if (hb == null || hb.Health >= hb.MaxHealth) { HermioneShared.Refund(this, "Seal Wound", (tgt == casterPawn ? "you're" : tgt.PlayerName + " is") + " not hurt"); return; }
                // Heal's return value is used only in the log line below.
                int healed = HermioneShared.Heal(tgt, Mathf.Max(0, Cfg.SecreWoundHealth.Value));
                // Only the target's netId is packed, in x; the effect plays at the target's
                // position.
                RpcPlayEffect(WoundEffect, tgt.transform.position,
                    new Quaternion(tgt.netId, 0f, 0f, 0f));
                Plugin.Log.LogInfo($"Seal Wound healed {tgt.PlayerName} by {healed}.");
            }
            catch (Exception e) { Plugin.Log.LogError("Seal Wound failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == WoundEffect)
            {
                // The pawn is resolved from the float id on this client. Unlike the shot and seal,
                // this spell plays startEvent, not impactEvent.
                Fx.SecreWound(HermioneShared.ById(rotation.x));
                EventReference ev = spellData == null ? default(EventReference) : spellData.startEvent;
                Fx.PlaySound(ev, position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>"Bird Form": turns the caster into a bird for a few seconds, with the
    /// configured flight speed and climb rate.</summary>
    public class SecreBirdSpell : Spell
    {
        private const SpellEffectType BirdFormEffect = (SpellEffectType)Fx.SecreBirdCode;
        private const SpellEffectType BirdEndEffect = (SpellEffectType)Fx.SecreBirdEndCode;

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
                // Form length is kept between 1 and 120 seconds.
                float secs = Mathf.Clamp(Cfg.SecreBirdSeconds.Value, 1f, 120f);
                casterPawn.NotifyTeleported();
                // Begin either extends a running form or starts a new runner; the RPC below is
                // sent either way.
                SecreBirdRunner.Begin(this, casterPawn, secs);
                // Packed as x = caster netId, y = seconds, z = flight speed (1 to 40), w = climb
                // rate (0.5 to 30).
                RpcPlayEffect(BirdFormEffect, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, secs,
                                   Mathf.Clamp(Cfg.SecreBirdSpeed.Value, 1f, 40f),
                                   Mathf.Clamp(Cfg.SecreBirdClimb.Value, 0.5f, 30f)));
                Plugin.Log.LogInfo($"Bird Form for {secs:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Bird Form failed: " + e); }
        }

        /// <summary>Called by the runner (server) when Bird Form ends: tells everyone to put
        /// the bird away.</summary>
        public void SvBirdEnd(Pawn pawn)
        {
            // Only the pawn's netId is sent, so each client can end the bird mount it holds for
            // that pawn.
            RpcPlayEffect(BirdEndEffect, pawn.transform.position,
                new Quaternion(pawn.netId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == BirdFormEffect)
            {
                // A pawn that this client cannot resolve gets no mount.
                Pawn pawn = HermioneShared.ById(rotation.x);
                if (pawn == null) return;
                // The third-person choice comes from each client's own config, not from the
                // server.
                MountFx.Begin<SecreBirdMount>(pawn, rotation.y, rotation.z, rotation.w, Cfg.SecreBirdThirdPerson.Value);
                Fx.GamePoof(position + Vector3.up, 0.6f);
                EventReference ev = spellData == null ? default(EventReference) : spellData.startEvent;
                Fx.PlaySound(ev, position);
            }
            else if (effectType == BirdEndEffect)
            {
                // Only a SecreBirdMount is ended; any other mount on the pawn is left alone.
                Pawn pawn = HermioneShared.ById(rotation.x);
                if (pawn != null)
                    (MountFx.For(pawn) as SecreBirdMount)?.End();
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Keeps <see cref="SecreBirdSpell"/>'s effect alive for its whole duration:
    /// hides the caster's body while the bird is up. Server-only; destroys itself when the
    /// duration elapses, the caster dies, the bird mount is gone, or a round starts or
    /// ends.</summary>
    internal class SecreBirdRunner : MonoBehaviour
    {
        /// <summary>
        /// Hide and Show use the same key, so the hide this runner placed is the one it removes.
        /// </summary>
        private const string Key = "SecreBird";

        /// <summary>
        /// One runner per pawn; an entry is removed only by its own runner's OnDestroy.
        /// </summary>
        private static readonly Dictionary<Pawn, SecreBirdRunner> Active = new Dictionary<Pawn, SecreBirdRunner>();

        private SecreBirdSpell spell;
        private Pawn pawn;
        private float start;   // when the spell was cast
        /// <summary>
        /// Includes 0.35 s on top of the configured length.
        /// </summary>
        private float until;
        private bool ended;

        /// <summary>Starts (or renews, by pushing the time-out back) Bird Form on the
        /// caster.</summary>
        public static void Begin(SecreBirdSpell spell, Pawn pawn, float seconds)
        {
            SecreBirdRunner existing;
            // The Unity null check lets a destroyed runner still in the dictionary be replaced by
            // a new one.
            if (Active.TryGetValue(pawn, out existing) && existing != null)
            {
                // Max means a renewal never shortens the form: with until at 20 and now at 15, a 3
                // s recast gives 18.35 and 20 stays; a 10 s recast gives 25.35.
                existing.until = Mathf.Max(existing.until, Time.time + seconds + 0.35f);
                return;
            }
            var go = new GameObject("MOD_SecreBird");
            SecreBirdRunner r = go.AddComponent<SecreBirdRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.start = Time.time;
            // Cast at 100 with 8 s gives until = 108.35.
            r.until = Time.time + 0.35f + seconds;
            Active[pawn] = r;
            PlayerHide.Hide(pawn, Key);
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Time-out, death, a missing pawn or loss of server status all end the form.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // after a short start-up grace, the form ends once its mount is gone
            if (Time.time - start > 1.35f
                && !(MountFx.For(pawn) is SecreBirdMount))
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            SecreBirdRunner mine;
            // The entry is removed only if it still points at this runner, so a newer runner for
            // the same pawn keeps its entry.
            if (pawn != null && Active.TryGetValue(pawn, out mine) && mine == this) Active.Remove(pawn);
            // ended keeps Show and the end RPC to a single run.
            if (ended || pawn == null) return;
            ended = true;
            PlayerHide.Show(pawn, Key);
            // A failure while telling clients to end the mount is swallowed; the body has already
            // been shown again.
            try { if (NetworkServer.active && spell != null) spell.SvBirdEnd(pawn); }
            catch (Exception) { }
        }
    }

    /// <summary>"Mana Transfer": every teammate in range (or the whole team when the
    /// radius is zero or less) gets charges back on each spell of the wands they
    /// carry.</summary>
    public class SecreManaSpell : Spell
    {
        /// <summary>
        /// Same custom-code scheme, with its own value from Fx.
        /// </summary>
        private const SpellEffectType ManaEffect = (SpellEffectType)Fx.SecreManaCode;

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
                // A negative radius is floored to 0, which also means the whole team.
                float radius = Mathf.Max(0f, Cfg.SecreManaRadius.Value);   // <= 0: the whole team
                // Each spell gets 1 to 20 charges.
                int give = Mathf.Clamp(Cfg.SecreManaAmount.Value, 1, 20);

                Vector3 center = casterPawn.transform.position;
                int reached = 0, spellsRefilled = 0;
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    if (!HermioneShared.IsTeammate(p, casterPawn)) continue;
                    if (radius > 0f)
                    {
                        // Compared in squared units to skip the square root: a radius of 10 allows
                        // a squared distance of up to 100.
                        if ((p.transform.position - center).sqrMagnitude > radius * radius) continue;
                    }
                    // n may be 0. The teammate still counts as reached and still gets the effect,
                    // so a team whose wands are all full does not trigger a refund.
                    int n = SecreMana.Refill(p, give);
                    reached++;
                    spellsRefilled += n;

                    // One RPC goes out per teammate reached, packed as x = caster netId, y =
                    // teammate netId, z = spells refilled.
                    RpcPlayEffect(ManaEffect, p.transform.position,
                        new Quaternion(casterPawn.netId, p.netId, n, 0f));
                }
                // A refund happens only when no teammate passed the team and distance checks.
                if (reached == 0) { HermioneShared.Refund(this, "Mana Transfer", "no teammate to share with"); return; }
                Plugin.Log.LogInfo(
                    $"Mana Transfer: {spellsRefilled} spell charge(s) given back to " +
                    $"{reached} teammate(s).");
            }
            catch (Exception e) { Plugin.Log.LogError("Mana Transfer failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == ManaEffect)
            {
                // Both pawns are looked up from float ids and may be null on this client;
                // Fx.SecreMana receives them as they are.
                Pawn caster = HermioneShared.ById(rotation.x);
                Pawn target = HermioneShared.ById(rotation.y);
                EventReference ev = spellData == null ? default(EventReference) : spellData.startEvent;
                Fx.SecreMana(caster, target, position, ev);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Refills the spells on the wands a player holds or carries.</summary>
    internal static class SecreMana
    {
        /// <summary>Adds up to <paramref name="give"/> charges to every spell on the
        /// player's wands; returns how many spells got charges back.</summary>
        public static int Refill(Pawn p, int give)
        {
            // The set keeps a wand that is both held and listed in the inventory from being topped
            // up twice.
            var wands = new HashSet<NetworkPuppetWandProp>();
            // If collecting wands fails, a warning is logged and the wands found so far are still
            // refilled.
            try
            {
                PawnPropInteractions hands = p.PropInteractions;
                if (hands != null)
                {
                    Add(wands, hands.NetworkCurrentRightHandNetworkProp);
                    Add(wands, hands.NetworkCurrentLeftHandNetworkProp);
                }
                if (p.Inventory != null)
                {
                    foreach (InventoryItem item in p.Inventory.Items)
                        Add(wands, item.PropInstance);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Mana Transfer: couldn't look through a player's wands (" + e.Message + ").");
            }

            int topped = 0;
            foreach (NetworkPuppetWandProp wand in wands)
            {
                Spell spell = wand.Spell;
                if (spell == null) continue;
                VoiceSpell voice = spell as VoiceSpell;
                // A VoiceSpell is refilled through each spell it holds rather than itself.
                if (voice != null && voice.spells != null)
                {
                    foreach (Spell s in voice.spells)
                        topped += Top(s, give);
                }
                else
                    topped += Top(spell, give);
            }
            return topped;
        }

        private static void Add(HashSet<NetworkPuppetWandProp> set, NetworkPuppetProp prop)
        {
            if (prop == null) return;
            // Accepts the prop itself when it is a wand, else a wand component on the same object.
            NetworkPuppetWandProp wand = prop as NetworkPuppetWandProp ?? prop.GetComponent<NetworkPuppetWandProp>();
            if (wand != null) set.Add(wand);
        }

        private static int Top(Spell s, int give)
        {
            try
            {
                // Missing, uninitialised, infinite-charge or already full spells count as 0.
                if (s == null || !s.isInitialized || s.HasInfiniteCharges || s.CurrentCharges >= s.MaxCharges)
                    return 0;
                // With max 5, current 3 and give 4 the spell ends at 5; the method returns 1
                // however many charges were added.
                s.SetCurrentCharges(Mathf.Min(s.MaxCharges, s.CurrentCharges + give));
                return 1;
            }
            catch (Exception)
            {
                // A spell that throws counts as not refilled.
                return 0;
            }
        }
    }

    /// <summary>
    /// Static lookups for player pawns and body positions; Mana Transfer uses Players to find
    /// teammates.
    /// </summary>
    internal static class ShadowHelpers
    {
        /// <summary>All player pawns: the game's player list, or every pawn that is not an
        /// AI follower when that list is empty.</summary>
        public static List<Pawn> Players()
        {
            var players = new List<Pawn>();
            try
            {
                // Errors while reading the game's player list are swallowed, and null entries are
                // skipped.
                if (GameManager.Instance != null)
                {
                    foreach (Pawn p in GameManager.Instance.playersByPlayerId.Values)
                        if (p != null) players.Add(p);
                }
            }
            catch (Exception) { }
            // Only when the list came back empty does it search the whole scene, leaving out pawns
            // that carry a PawnAIFollower.
            if (players.Count == 0)
            {
                foreach (Pawn p in UnityEngine.Object.FindObjectsByType<Pawn>(FindObjectsSortMode.None))
                    if (p != null && p.GetComponent<PawnAIFollower>() == null) players.Add(p);
            }
            return players;
        }

        /// <summary>Where a player's body is: the ragdoll's root for a dead player, else the
        /// pawn's position.</summary>
        public static Vector3 BodyOf(Pawn p)
        {
            try
            {
                // The ragdoll position is used only for a dead player with every ragdoll part
                // present; otherwise the transform position is returned.
                if (p.IsDead && p.View != null && p.View.PuppetMaster != null && p.View.PuppetRootRigidbody != null)
                    return p.View.PuppetRootRigidbody.position;
            }
            catch (Exception) { }
            return p.transform.position;
        }
    }

    /// <summary>"Heal Me Please": conjures a healing bat that heals the caster a set amount
    /// every interval for the duration.</summary>
    public class ShadowHealBatSpell : Spell
    {
        /// <summary>
        /// Same custom-code scheme, with its own value from Fx.
        /// </summary>
        private const SpellEffectType HealBatEffect = (SpellEffectType)Fx.HealBatCode;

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
            // Duration is 5 to 900 s, the tick is 0.5 to 60 s and the amount is at least 1.
            float secs   = Mathf.Clamp(Cfg.HealBatDuration.Value, 5f, 900f);
            float tick   = Mathf.Clamp(Cfg.HealBatInterval.Value, 0.5f, 60f);
            HealBatRunner.Begin(casterPawn, secs, tick, Mathf.Max(1, Cfg.HealBatAmount.Value));
            // Duration goes in x and tick in y; clients find the caster through
            // NetworkcasterIdentity, not through a packed id.
            RpcPlayEffect(HealBatEffect, casterPawn.transform.position,
                new Quaternion(secs, tick, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == HealBatEffect)
            {
                Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (pawn != null)
                    Fx.HealBat(pawn, rotation.x, rotation.y);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Runs a caster's "Heal Me Please" healing bat on the SERVER: every
    /// <see cref="interval"/> seconds it heals the caster <see cref="amount"/>. Destroys
    /// itself when the duration elapses or the caster dies or is gone.</summary>
    internal class HealBatRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per caster; entries are removed in OnDestroy only by the runner they point
        /// at.
        /// </summary>
        private static readonly Dictionary<Pawn, HealBatRunner> Active = new Dictionary<Pawn, HealBatRunner>();

        private Pawn pawn;
        private float until;
        private float interval;
        private int amount;
        private float next;
        private int healed;

        /// <summary>Starts the heal-over-time for this caster; only one per caster runs at
        /// a time (re-casting restarts its duration). Server-side.</summary>
        public static void Begin(Pawn pawn, float duration, float interval, int amount)
        {
            HealBatRunner existing;
            if (Active.TryGetValue(pawn, out existing) && existing != null)
            {
                // Only the end time changes; interval, amount and the next tick keep their values
                // from the first cast.
                existing.until = Time.time + duration;   // retriggered — restart the duration
                return;
            }
            var go = new GameObject("MOD_HealBatRunner");
            HealBatRunner r = go.AddComponent<HealBatRunner>();
            r.pawn = pawn;
            // Cast at 50 with 30 s gives 80.05; with a 5 s interval heals fall due at 55, 60 and
            // so on up to 80, six in all when the frames land before 80.05.
            r.until = Time.time + duration + 0.05f;
            r.interval = interval;
            r.amount = amount;
            r.next = Time.time + interval;           // first heal after one full interval
            Active[pawn] = r;
        }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // Adding to next rather than to Time.time keeps the schedule fixed; after a stall,
            // missed ticks are caught up one per frame.
            next += interval;
            PawnHurtbox hb = pawn.Hurtbox;
            // A tick at full health is used up without healing.
            if (hb == null || hb.Health >= hb.MaxHealth) return;   // full — nothing to heal
            int before = hb.Health;
            hb.SvApplyHeal(amount);
            // Counts only the health actually gained.
            healed += hb.Health - before;             // after the clamp to max
        }

        private void OnDestroy()
        {
            HealBatRunner mine;
            if (pawn != null && Active.TryGetValue(pawn, out mine) && mine == this) Active.Remove(pawn);
            // Logged on every destruction, including time-out, death and loss of server status.
            Plugin.Log.LogInfo($"Heal Me Please: the bat healed {healed} health.");
        }
    }
}
