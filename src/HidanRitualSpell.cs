/*
 * Links a caster to one target for a set time, and on the server passes each hit the caster takes
 * inside a floor circle on to that target with the same damage. HidanRitualSpell.OnSpellActivate
 * aims, picks an NPC or, with FriendlyFire, a player, works out the circle's centre, radius and
 * length, hands them to HidanLinkRunner.Begin and sends a ritual effect to clients.
 * HidanLinkRunner keeps one bond per caster in a static dictionary, is fed by the
 * PlayerHits.Landed event, and calls the spell's SvShare and SvEnd to send share and end effects.
 * Effect parameters travel as the four floats of a Quaternion and are read back with HidanUtil.Id.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Jashin Ritual: point at a monster (or, with FriendlyFire on, another player) and
    // link to them. For the ritual's length, any hit the caster takes while standing
    // inside the ritual circle passes the same damage on to that target.

    // ---------------- the cast ----------------
    public class HidanRitualSpell : Spell
    {
        /// <summary>
        /// Custom effect kinds cast to SpellEffectType; each sender packs its Quaternion in its own
        /// way and the override below unpacks by the same kind, so senders and receiver must stay
        /// in step.
        /// </summary>
        private const int RitualEffect = 10503;
        private const int RitualEndEffect = 10504;
        private const int RitualShareEffect = 10505;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server picks the target and starts the bond; on clients only
            // base.OnSpellActivate runs.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                if (casterPawn.IsDead) return;

                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                // Range is held to 2..200, so a configured 500 casts out to 200.
                float range = Mathf.Clamp(Cfg.HidanRitualRange.Value, 2f, 200f);

                // FriendlyFire (off by default) is what lets a player hurt a teammate, so
                // it is also what lets a teammate be linked here. With it off, only
                // monsters are eligible, exactly like every other spell.
                Combat.TargetHit hit = Cfg.FriendlyFire.Value
                    ? Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, dir, range, 0.6f)
                    : Combat.CastForMonster(NetworkcasterIdentity, netIdentity, origin, dir, range, 0.6f);
                // At most one of npc and player gets set, and an NPC hit wins over a player hit;
                // an NPC that counts as player-controlled is taken only with FriendlyFire on.
                NpcBehaviour npc = null;
                Pawn player = null;
                if (hit.Npc != null && !hit.Npc.IsKilled && hit.Npc.netIdentity != null
                    && (Cfg.FriendlyFire.Value || !Combat.IsPlayerControlled(hit.Npc))) npc = hit.Npc;
                else if (hit.Player != null && Cfg.FriendlyFire.Value)
                {
                    // The collider hit may sit below the Pawn, so the Pawn is looked up in the
                    // parents; the caster, dead pawns and pawns carrying a PawnAIFollower are
                    // refused.
                    var pawn = hit.Player.GetComponentInParent<Pawn>();
                    if (pawn != null && pawn != casterPawn && !pawn.IsDead
                        && pawn.GetComponent<PawnAIFollower>() == null) player = pawn;
                }

                if (npc == null && player == null)
                {
                    // With no valid target the charge spent on this cast is handed back.
                    HidanUtil.GiveBack(this, "Jashin Ritual", "nobody to link to under the crosshair");
                    return;
                }

                // Centre the ritual under her, on the floor, not up in the air if she's
                // standing on something.
                Transform root = casterPawn.transform;
                Vector3 centre = Combat.FloorBelow(root.position + Vector3.up * 0.5f, root, 3f);
                // The floor hit is kept only between 2.5 m below and 0.6 m above the feet;
                // anything outside that band falls back to the caster's own position.
                if (centre.y > root.position.y + 0.6f || centre.y < root.position.y - 2.5f) centre = root.position;

                // The radius grows with the caster's height: a configured 4 at lossyScale.y 1.5
                // gives 6 m, with the config part held to 0.8..10 and the scale to 0.6..2.5.
                float radius = Mathf.Clamp(Cfg.HidanRitualRadius.Value, 0.8f, 10f)
                               * Mathf.Clamp(root.lossyScale.y, 0.6f, 2.5f);
                float seconds = Mathf.Clamp(Cfg.HidanRitualSeconds.Value, 3f, 900f);
                // The check above guarantees one of npc and player is set here.
                uint targetId = npc != null ? npc.netId : player.netId;

                HidanLinkRunner.Begin(this, casterPawn, NetworkcasterIdentity, npc, player, centre, radius, seconds);
                // x, y, z and w carry target netId, seconds, radius and caster netId; the
                // RitualEffect branch below reads them back in that order.
                RpcPlayEffect((SpellEffectType)RitualEffect, centre,
                    new Quaternion(targetId, seconds, radius, casterPawn.netId));
                Plugin.Log.LogInfo(string.Format("Jashin Ritual: linked to {0} for {1:0}s.",
                    npc != null ? npc.name : player.PlayerName, seconds));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Jashin Ritual failed: " + e);
            }
        }

        /// <summary>
        /// Sent by HidanLinkRunner.Finish; only the caster id in x is read by the receiver.
        /// </summary>
        public void SvEnd(uint casterId, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)RitualEndEffect, at, new Quaternion(casterId, 0, 0, 0));
        }

        /// <summary>
        /// Sent by HidanLinkRunner.Share after damage was dealt; the damage rides as a float in z
        /// and is rounded back to an int on clients.
        /// </summary>
        public void SvShare(uint casterId, uint targetId, Vector3 at, int damage)
        {
            RpcPlayEffect((SpellEffectType)RitualShareEffect, at,
                new Quaternion(casterId, targetId, damage, 0));
        }

        /// <summary>
        /// Runs on every client; kinds this spell doesn't own fall through to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == RitualEffect)
            {
                // If the caster isn't spawned locally the ritual visual is skipped, but the sound
                // still plays.
                Pawn caster = HidanUtil.PawnById(HidanUtil.Id(rotation.w));
                if (caster != null) Fx.HidanRitual(caster, position, HidanUtil.Id(rotation.x), rotation.y, rotation.z);
                Fx.PlaySound(spellData != null ? spellData.startEvent : default(FMODUnity.EventReference), position);
            }
            else if (kind == RitualEndEffect)
            {
                Fx.HidanRitualEnd(HidanUtil.Id(rotation.x));
            }
            else if (kind == RitualShareEffect)
            {
                Fx.HidanRitualShare(HidanUtil.Id(rotation.x), HidanUtil.Id(rotation.y), position, Mathf.RoundToInt(rotation.z));
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference), position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ---------------- the bond ----------------
    // Holds one caster's link: listens for hits the caster takes and ends the link when
    // the caster or the target falls, or time runs out.
    internal class HidanLinkRunner : MonoBehaviour
    {
        /// <summary>
        /// Keeps the static event handlers from being added more than once.
        /// </summary>
        private static bool hooked;
        /// <summary>
        /// One live bond per caster; a new ritual replaces the caster's old entry.
        /// </summary>
        private static readonly Dictionary<Pawn, HidanLinkRunner> Active = new Dictionary<Pawn, HidanLinkRunner>();

        private HidanRitualSpell spell;
        private Pawn caster;
        private uint casterId;
        private NetworkIdentity casterIdentity;
        private NpcBehaviour npc;
        private Pawn player;
        private uint targetId;
        private string targetName;
        private Vector3 center;
        private float radius;
        /// <summary>
        /// Absolute Time.time at which Update ends the bond.
        /// </summary>
        private float until;
        /// <summary>
        /// Running totals of damage passed on and hits shared, used only in the end log.
        /// </summary>
        private int shared;
        private int shares;
        private bool ended;
        /// <summary>
        /// Static and set only while Share runs, so a hit raised by passing damage on, on any bond,
        /// is dropped by OnLanded.
        /// </summary>
        private static bool sharing;

        public static void Begin(HidanRitualSpell spell, Pawn caster, NetworkIdentity casterIdentity,
                                 NpcBehaviour npc, Pawn player, Vector3 center, float radius, float seconds)
        {
            Hook();
            HidanLinkRunner old;
            // A caster's earlier bond is finished quietly, with no end effect, before the new one
            // takes its place in Active.
            if (Active.TryGetValue(caster, out old) && old != null) old.Finish("you started a new ritual", false);

            // Each bond lives on its own GameObject so its Update can run and Destroy can end it.
            var bond = new GameObject("MOD_HidanLink").AddComponent<HidanLinkRunner>();
            bond.spell = spell;
            bond.caster = caster;
            bond.casterId = caster.netId;
            // Falls back to the pawn's own identity when the spell's caster identity is null; this
            // identity is credited for the damage passed on.
            bond.casterIdentity = casterIdentity != null ? casterIdentity : caster.netIdentity;
            bond.npc = npc;
            bond.player = player;
            bond.targetId = npc != null ? npc.netId : player.netId;
            bond.targetName = npc != null ? npc.name : player.PlayerName;
            bond.center = center;
            bond.radius = radius;
            bond.until = Time.time + seconds;
            Active[caster] = bond;
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            PlayerHits.Landed += OnLanded;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        // no link outlives the round it was made in
        private static void EndAll()
        {
            // Works on a copy of the values, then clears Active outright so no ended bond stays
            // keyed to its caster.
            foreach (var one in new List<HidanLinkRunner>(Active.Values))
                if (one != null) one.Finish("the round changed", false);
            Active.Clear();
        }

        // A hit landed on a player; if that player holds a link, pass it on. Hits dealt
        // while passing one on are ignored so they can't bounce back and forth.
        private static void OnLanded(PlayerHits.Hit hit, int taken)
        {
            // Shares hit.Applied, the damage actually dealt, not the taken argument; hits of zero
            // or less and hits raised while sharing are ignored, and only the server acts.
            if (sharing || hit == null || hit.Pawn == null || hit.Applied <= 0 || !NetworkServer.active) return;
            HidanLinkRunner bond;
            if (!Active.TryGetValue(hit.Pawn, out bond) || bond == null || bond.ended) return;
            bond.Share(hit.Applied);
        }

        private bool Inside()
        {
            if (caster == null) return false;
            Vector3 flat = caster.transform.position - center;
            // The height test is an open band from 1.6 m below to 2 m above the centre, the flat
            // test a closed disc: with radius 3, standing 2 m east and 2 m north gives 8 ≤ 9 and
            // counts, while 2.2 and 2.2 gives 9.68 and doesn't.
            return flat.y > -1.6f && flat.y < 2f && flat.x * flat.x + flat.z * flat.z <= radius * radius;
        }

        private Vector3 TargetPoint()
        {
            // Aim point for the damage and the share effect; a player is aimed 1 m above the feet,
            // and a vanished target falls back to the circle centre.
            if (npc != null) return npc.CenterPosition;
            if (player != null) return player.transform.position + Vector3.up * 1f;
            return center;
        }

        // Pass a hit on to the linked target with the same damage, but only while the
        // caster stands inside the circle. A player target only takes it when
        // FriendlyFire is on.
        private void Share(int damage)
        {
            // Outside the circle the hit just isn't shared; the bond itself carries on.
            if (!Inside()) return;
            sharing = true;
            try
            {
                Vector3 point = TargetPoint();
                // The push points flat from caster to target, knocking the target away from the
                // caster.
                Vector3 push = caster != null ? DomainHelpers.Flat(point - caster.transform.position) : Vector3.forward;
                if (npc != null)
                {
                    // An early return inside the try still runs the finally, so sharing is always
                    // reset.
                    if (npc.IsKilled) return;
                    Combat.HitNpc(npc, damage, push, 1.5f, casterIdentity);
                }
                else if (player != null && player.Hurtbox != null && !player.IsDead)
                {
                    // FriendlyFire is read again here, so turning it off mid-ritual stops damage
                    // to a player without ending the bond.
                    if (!Cfg.FriendlyFire.Value) return;
                    Combat.HitPlayer(player.Hurtbox, damage, 0f, push, casterIdentity, false);
                }
                else return;

                // Reached only when damage was actually dealt to the NPC or the player.
                shared += damage;
                shares++;
                if (spell != null) spell.SvShare(casterId, targetId, point, damage);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Jashin Ritual couldn't pass a hit on: " + e.Message);
            }
            finally { sharing = false; }
        }

        private void Update()
        {
            if (ended) return;
            // When the server stops, the bond is torn down without the end log or effect.
            if (!NetworkServer.active) { ended = true; Destroy(gameObject); return; }
            if (caster == null || caster.IsDead) { Finish("you fell", true); return; }
            // An NPC target is gone when killed or deactivated, a player target when destroyed or
            // dead.
            bool targetGone = npc != null
                ? (npc.IsKilled || !npc.gameObject.activeInHierarchy)
                : (player == null || player.IsDead);
            if (targetGone) { Finish(targetName + " is gone", true); return; }
            if (Time.time >= until) Finish("time's up", true);
        }

        private void Finish(string why, bool tellEveryone)
        {
            // Guards against a second Finish from Update, EndAll or a new Begin before Destroy
            // takes effect.
            if (ended) return;
            ended = true;
            try
            {
                // Quiet finishes skip the end effect, and an error while sending it is swallowed
                // so the log and Destroy still happen.
                if (tellEveryone && spell != null) spell.SvEnd(casterId, center);
            }
            catch (Exception) { }
            Plugin.Log.LogInfo(string.Format("Jashin Ritual with {0} ended ({1}): passed on {2} damage in {3} hit(s).",
                targetName, why, shared, shares));
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            ended = true;
            HidanLinkRunner bond;
            // Removes the entry only while it still points at this bond, so destroying a replaced
            // bond doesn't unregister its successor.
            if (caster != null && Active.TryGetValue(caster, out bond) && bond == this) Active.Remove(caster);
        }
    }
}
