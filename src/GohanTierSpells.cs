/*
 * Three server-side spells: Senzu Bean heals someone, Ki Flight starts a timed flight, and
 * Father-Son Kamehameha fires a delayed beam. Each OnSpellActivate does nothing unless this is the
 * server and a caster pawn exists. On the server it applies the gameplay effect, then sends an
 * effect code with its values packed into the four floats of a Quaternion. Each class's
 * RpcPlayEffect override matches its own codes, unpacks those floats, plays the visuals and sound,
 * and passes any other code to the base handler. Senzu Bean's heal and the beam's damage run in
 * callbacks scheduled with FriezaKit.Later, so they land after a delay.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using FMODUnity;
using YAPYAP;

namespace JujutsuWand
{
    // Senzu Bean, Ki Flight, and Father-Son Kamehameha.

    // ---------------------------------------------------------------------------
    // Senzu Bean: heals the teammate being looked at (or the caster).
    // ---------------------------------------------------------------------------
    public class GohanSenzuSpell : FriezaKitSpell
    {
        protected override void Awake()
        {
            base.Awake();
            // The spell is registered with FriezaKitRaidRefill only when the once-per-raid option is on
            // at Awake, so toggling the option later does not affect this instance.
            if (Cfg.GohanSenzuOncePerRaid.Value)
                FriezaKitRaidRefill.Track(this);
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Looks for a teammate in the caster's aim, with the configured range clamped to 2
                // to 80.
                Pawn target = FriezaKit.AimedTeammate(casterPawn, netIdentity,
                    Mathf.Clamp(Cfg.GohanSenzuRange.Value, 2f, 80f));
                // The caster is healed instead when no teammate is aimed at or the aimed one is
                // already full; for example, an aimed teammate at full health and a hurt caster
                // means the caster is healed.
                if (target == null || SakuraHeal.Full(target)) target = casterPawn;
                // At this point even the caster is full, so the cast is refunded and no heal or
                // effect is sent.
                if (SakuraHeal.Full(target)) { FriezaKit.Refund(this, "Senzu Bean: nobody needs it"); return; }
                // Self-heals wait 0.25 s; others wait distance / 18 clamped to 0.25 to 1.2 s, so 9
                // m gives 0.5 s and 36 m gives 2, cut to 1.2 s.
                float delay = target == casterPawn ? 0.25f
                    : Mathf.Clamp(Vector3.Distance(casterPawn.transform.position,
                        target.transform.position) / 18f, 0.25f, 1.2f);
                // Target and heal amount are copied into locals so the delayed callback uses the
                // values from cast time.
                Pawn who = target; int heal = Cfg.GohanSenzuHeal.Value;
                FriezaKit.Later(delay, () =>
                {
                    // The target can die or be destroyed during the delay, so the heal is then
                    // skipped.
                    if (who == null || who.IsDead || who.Hurtbox == null) return;
                    PawnHurtbox h = who.Hurtbox;
                    // A configured heal of zero or less means a full heal up to MaxHealth.
                    h.SvApplyHeal(heal <= 0 ? h.MaxHealth : heal);
                });
                // x and y carry the caster and target netIds and z the delay; the handler below
                // reads them back in that order.
                Send(Fx.GohanSenzuCode, target.transform.position,
                    new Quaternion(casterPawn.netId, target.netId, delay, 0f));
                Plugin.Log.LogInfo("Senzu Bean for " + target.PlayerName + ".");
            }
            catch (Exception ex) { Plugin.Log.LogError("Senzu Bean failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.GohanSenzuCode)
            {
                Fx.GohanSenzu(CasterFrom(rotation.x), SakuraHeal.PawnById(FriezaKit.Id(rotation.y)),
                    position, rotation.z);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    // ---------------------------------------------------------------------------
    // Ki Flight: a timed flight for the caster, with its aura.
    // ---------------------------------------------------------------------------
    public class GohanFlightSpell : FriezaKitSpell
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // The flight time in seconds is clamped to 2 to 600.
                float duration = Mathf.Clamp(Cfg.GohanFlightSeconds.Value, 2f, 600f);
                casterPawn.NotifyTeleported();
                // Packs duration, speed (1 to 40), climb (0.5 to 30) and the caster's netId in w.
                Send(Fx.GohanFlightCode, casterPawn.transform.position, new Quaternion(
                    duration,
                    Mathf.Clamp(Cfg.GohanFlightSpeed.Value, 1f, 40f),
                    Mathf.Clamp(Cfg.GohanFlightClimb.Value, 0.5f, 30f),
                    casterPawn.netId));
            }
            catch (Exception ex) { Plugin.Log.LogError("Ki Flight failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.GohanFlightCode)
            {
                Pawn owner = CasterFrom(rotation.w);
                if (owner == null) return;
                // Only the owning client starts the flight movement, but every client shows the
                // auras and plays the sound.
                if (owner.isLocalPlayer)
                    CrackFlight.Begin(owner, rotation.x, rotation.y, rotation.z);
                Fx.Aura(AuraStyle.Flight, owner.transform, rotation.x);
                Fx.GohanKiAura(owner, rotation.x);
                // A default EventReference is passed when the spell has no data.
                Fx.PlaySound(spellData != null ? spellData.startEvent : new EventReference(), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    // ---------------------------------------------------------------------------
    // Father-Son Kamehameha: a charge, then a piercing beam with a blast at its end.
    // ---------------------------------------------------------------------------
    public class GohanFatherSonSpell : FriezaKitSpell
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // The caster pawn and identity are captured so the delayed shot still refers to
                // this cast's caster.
                Pawn me = casterPawn; NetworkIdentity caster = NetworkcasterIdentity;
                // Windup is clamped to 0 to 5 s, range to 3 to 120 and width to 0.3 to 6; the
                // damage values below are floored at 0.
                float windup = Mathf.Clamp(Cfg.GohanFatherSonWindup.Value, 0f, 5f);
                float range = Mathf.Clamp(Cfg.GohanFatherSonRange.Value, 3f, 120f);
                float width = Mathf.Clamp(Cfg.GohanFatherSonWidth.Value, 0.3f, 6f);
                int npcDmg = Mathf.Max(0, Cfg.GohanFatherSonEnemyDamage.Value);
                int playerDmg = Mathf.Max(0, Cfg.GohanFatherSonPlayerDamage.Value);
                int propDmg = Mathf.Max(0, Cfg.GohanFatherSonPropDamage.Value);

                // The charge effect goes out at once, carrying the windup in x and the caster's
                // netId in y.
                Send(Fx.GohanFatherSonChargeCode, me.transform.position,
                    new Quaternion(windup, me.netId, 0f, 0f));
                FriezaKit.Later(windup, () =>
                {
                    // The caster may have died or been removed during the windup, which cancels
                    // the shot.
                    if (me == null || me.IsDead) return;
                    Vector3 origin, dir;
                    // Aim is read again when the beam fires, so the caster can turn during the
                    // charge.
                    PokeAim.Get(me, out origin, out dir);
                    float reach = FriezaKit.Reach(origin, dir, range, 0.3f, me.transform);
                    Vector3 end = origin + dir * reach;
                    // The pierce uses half the width as its radius; a width of 2 gives a 1 m
                    // pierce radius and a 2.4 m blast radius.
                    int hits = FriezaKit.Pierce(caster, origin, end, width * 0.5f,
                        npcDmg, playerDmg, propDmg, 20f, true);
                    // The blast at the beam end does half the enemy and player damage, using
                    // integer division (25 becomes 12), and the full prop damage.
                    FriezaKit.Blast(caster, end, width * 1.2f,
                        npcDmg / 2, playerDmg / 2, propDmg, 14f, 0.3f, true);
                    // The spell object can be destroyed during the windup; damage is still dealt,
                    // but the fire effect is then not sent.
                    if (this != null)
                        Send(Fx.GohanFatherSonFireCode, end, new Quaternion(origin.x, origin.y, origin.z, width));
                    Plugin.Log.LogInfo("Father-Son Kamehameha hit " + hits + " thing(s).");
                });
            }
            catch (Exception ex) { Plugin.Log.LogError("Father-Son Kamehameha failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == Fx.GohanFatherSonChargeCode)
            {
                Fx.GohanFatherSonCharge(CasterFrom(rotation.y), rotation.x);
                Fx.PlaySound(spellData != null ? spellData.startEvent : new EventReference(),
                    position);
                return;
            }
            if (t == Fx.GohanFatherSonFireCode)
            {
                Fx.GohanFatherSonFire(new Vector3(rotation.x, rotation.y, rotation.z),
                    position, Mathf.Max(0.3f, rotation.w));
                PlayImpact(position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }
}
