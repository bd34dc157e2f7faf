/*
 * Adds two kinds of instant-cast wand spells, flight and an area heal, plus a helper that caps how
 * far a player's walk speed may be lowered. In each spell, activation acts only on the server: it
 * reads clamped config values, applies the effect, then broadcasts an effect RPC whose Quaternion
 * argument carries the parameters. Each client's RPC handler unpacks those values to start flight
 * or draw a glow. AddTo attaches the component to a template, gives it a cloned, visual-free copy
 * of spell data, and stores that data by type. Awake falls back to SpellDataStore.Get when an
 * instance has no spell data.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Movement and healing spells added to wand templates, each with its block of config entries.

    /// <summary>How far below its current limit a player's walk speed may be lowered.</summary>
    internal static class PlayerSlowLimit
    {
        /// <summary>
        /// Clamps want to between zero and crouch speed plus the current additive speed minus a
        /// floor. For example, crouch 2, AdditiveWalkSpeed 1 and mineNow 0.5 give a floor of 0.5
        /// and a cap of 2 + 1.5 - 0.5 = 3, so a want of 5 returns 3. A missing movement component
        /// or missing settings returns 0, so no slowdown is allowed.
        /// </summary>
        public static float Allowed(ControllerMovementComponent m, float want, float mineNow)
        {
            if (ReferenceEquals(m, null) || ReferenceEquals(m._settings, null)) return 0f;
            float crouch = m._settings.crouchSpeed;
            // The floor is the larger of 0.5 and a quarter of crouch speed, so the cap always
            // stays at least that far below crouch plus the additive speed.
            float floor = Mathf.Max(0.5f, crouch * 0.25f);
            float additive = m.AdditiveWalkSpeed + mineNow;
            return Mathf.Clamp(want, 0f, Mathf.Max(0f, crouch + additive - floor));
        }
    }

    /// <summary>An instant cast that lets the caster fly for a while.</summary>
    public abstract class SecretFlySpell : YAPYAP.Spell
    {
        internal const SpellEffectType FlyEffect = (SpellEffectType)Fx.SecretFlyCode;

        internal abstract FlySettings Settings { get; }
        protected abstract string Label { get; }

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients and casts with no caster pawn stop after the base activation, so only the
            // server broadcasts the effect.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                FlySettings s = Settings;
                // Config values outside the range are clamped, so a configured duration of 1000
                // becomes 600. Speed is kept within 1 to 40 and climb within 0.5 to 30.
                float duration = Mathf.Clamp(s.Duration.Value, 3f, 600f);
                casterPawn.NotifyTeleported();
                // The Quaternion is used only as a four-float payload, with the caster's netId
                // converted to a float in w.
                RpcPlayEffect(FlyEffect,
                    casterPawn.transform.position,
                    new Quaternion(duration,
                        Mathf.Clamp(s.Speed.Value, 1f, 40f),
                        Mathf.Clamp(s.Climb.Value, .5f, 30f),
                        casterPawn.netId));
                Plugin.Log.LogInfo($"{Label} Fly for {duration:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError($"{Label} Fly failed: {e}"); }
        }

        // Payload: .x duration, .y speed, .z climb, .w netId.
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == FlyEffect)
            {
                // The packed id goes to Who.Named together with the caster identity's Pawn, or
                // null when the caster identity is unset.
                Pawn p = Who.Named(rotation.w, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                if (p != null)
                {
                    // Only the client that owns the pawn starts flight and the optional
                    // third-person hold, using the same duration. Every client still shows the
                    // aura and plays the sound.
                    if (p.isLocalPlayer)
                    {
                        CrackFlight.Begin(p, rotation.x, rotation.y, rotation.z);
                        if (Settings.ThirdPerson.Value) ThirdPersonHold.Hold(p, "fly", rotation.x);
                    }
                    Fx.Aura(AuraStyle.Flight, p.transform, rotation.x);
                    // With no spell data, a default EventReference is passed to PlaySound.
                    Fx.PlaySound(spellData != null ? spellData.startEvent : default(FMODUnity.EventReference), position);
                }
                return;
            }
            // Effect types other than flight go through the base handling unchanged.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        // Adds the spell to the template with a visual-free copy of the game's flight spell data.
        internal static T AddTo<T>(GameObject tpl, Catalog c, SpellData fallback, string key, FlySettings s) where T : SecretFlySpell
        {
            T spell = tpl.AddComponent<T>();
            // When c.Data returns null, the supplied fallback data is cloned instead. The clone
            // takes its charges and recharge from the config.
            SpellData data = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG") ?? fallback, "Fly", key, s.Charges.Value, s.Recharge.Value, 1f));
            spell.spellData = data;
            spell.isSecret = s.Secret.Value;
            // Storing the data by spell type is what lets Awake recover it on instances whose
            // spellData is null.
            SpellDataStore.Set(typeof(T), data);
            return spell;
        }
    }

    /// <summary>Self, Pain colours.</summary>
    public class PainFlySpell : SecretFlySpell { internal override FlySettings Settings { get { return Cfg.PainFly; } } protected override string Label { get { return "Pain Wand"; } } }
    /// <summary>Self, Gojo colours.</summary>
    public class GojoFlySpell : SecretFlySpell { internal override FlySettings Settings { get { return Cfg.GojoFly; } } protected override string Label { get { return "Gojo Wand"; } } }
    /// <summary>Self, Sukuna colours.</summary>
    public class SukunaFlySpell : SecretFlySpell { internal override FlySettings Settings { get { return Cfg.SukunaFly; } } protected override string Label { get { return "Sukuna Wand"; } } }

    /// <summary>An instant cast that heals the caster and every living player within a radius.</summary>
    public abstract class SecretReverseSpell : YAPYAP.Spell
    {
        internal const SpellEffectType ReverseEffect = (SpellEffectType)Fx.SecretReverseCode;

        internal abstract ReverseSettings Settings { get; }
        protected abstract string Label { get; }
        protected abstract Color Glow { get; }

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
                ReverseSettings s = Settings;
                // A radius of 0 heals only the caster, because every other player then fails the
                // range test.
                float radius = Mathf.Clamp(s.Radius.Value, 0f, 100f);
                int amount = Mathf.Max(0, s.Health.Value);
                Vector3 center = casterPawn.transform.position;
                int healed = 0;
                foreach (Pawn player in ShadowHelpers.Players())
                {
                    // Dead players and players without a hurtbox are skipped before the range
                    // check, so a dead caster is skipped too.
                    if (player == null || player.IsDead || player.Hurtbox == null) continue;
                    // The caster always counts.
                    if (player != casterPawn && (radius <= 0f ||
                        (player.transform.position - center).sqrMagnitude > radius * radius)) continue;
                    PawnHurtbox box = player.Hurtbox;
                    // Players already at full health get no heal call, but they are still counted.
                    if (box.Health < box.MaxHealth)
                    {
                        box.SvApplyHeal(amount <= 0 ? box.MaxHealth : amount);
                    }
                    // healed counts every living player in range, so the log can report players
                    // who gained nothing.
                    healed++;
                }
                // The glow radius never drops below 1.5, so a radius of 0 still shows a 1.5 glow
                // around the caster.
                RpcPlayEffect(ReverseEffect, center, new Quaternion(Mathf.Max(1.5f, radius), 0f, 0f, 0f));
                Plugin.Log.LogInfo($"{Label} Reverse Cursed Technique healed {healed} player(s).");
            }
            catch (Exception e) { Plugin.Log.LogError($"{Label} Reverse Cursed Technique failed: {e}"); }
        }

        // Payload: .x radius of the glow.
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // The caster's position and the packed radius go to Fx.YutaReverse, tinted with the
            // subclass's Glow colour.
            if (effectType == ReverseEffect) { Fx.YutaReverse(position, rotation.x, Glow); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        // Adds the spell to the template with a visual-free copy of the game's healing spell data.
        internal static T AddTo<T>(GameObject tpl, Catalog c, SpellData fallback, string key, ReverseSettings s) where T : SecretReverseSpell
        {
            T spell = tpl.AddComponent<T>();
            // Like the flight version, this clones the game's spell data when c.Data finds it, or
            // the fallback otherwise, and strips its visuals.
            SpellData data = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA", "SPELL_BLS_AEGIS") ?? fallback, "Reverse Cursed Technique", key, s.Charges.Value, s.Recharge.Value, 1f));
            spell.spellData = data;
            spell.isSecret = s.Secret.Value;
            SpellDataStore.Set(typeof(T), data);
            return spell;
        }
    }

    /// <summary>Heals around the caster, red glow.</summary>
    public class SukunaReverseSpell : SecretReverseSpell { internal override ReverseSettings Settings { get { return Cfg.SukunaReverse; } } protected override string Label { get { return "Sukuna Wand"; } } protected override Color Glow { get { return new Color(1f, .22f, .2f, 1f); } } }
    /// <summary>Heals around the caster, blue glow.</summary>
    public class GojoReverseSpell : SecretReverseSpell { internal override ReverseSettings Settings { get { return Cfg.GojoReverse; } } protected override string Label { get { return "Gojo Wand"; } } protected override Color Glow { get { return new Color(.35f, .65f, 1f, 1f); } } }
}
