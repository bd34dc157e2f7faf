/*
 * Defines three weather spells on the OnePieceSpell base, which all follow the same split.
 * OnSpellActivate does its work only on the server and then calls Send with an effect code, a
 * position and a Quaternion used as four floats. Play on the receiving side returns true only for
 * that spell's own codes. Thunder schedules a DelayedBlast, Rain registers a TrickRoom zone, and
 * Mirage starts a NamiMirageRunner and hides the caster's model on the caster's own screen. Config
 * values are clamped again on every cast.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    // ===== Thunderbolt Tempo =====

    /// A bolt that strikes the aimed point after a short delay, hurting enemies,
    /// heroes and props within its radius.
    public class NamiThunderSpell : OnePieceSpell
    {
        private const int ThunderCode = Fx.NamiThunderCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                float range = Mathf.Clamp(Cfg.NamiThunderRange.Value, 3f, 80f);
                // AimPoint writes the aimed world point into target, within the clamped range.
                OnePieceKit.AimPoint(casterPawn, NetworkcasterIdentity, netIdentity, range, out Vector3 target);

                float delay = Mathf.Clamp(Cfg.NamiThunderDelay.Value, 0.1f, 4f);
                float radius = Mathf.Clamp(Cfg.NamiThunderRadius.Value, 0.5f, 10f);
                // The bolt starts below any ceiling over the target.
                float rise = Mathf.Clamp(Combat.HeadroomAbove(target + Vector3.up * 0.5f, casterPawn.transform, 5f) - 0.3f, 1.8f, 5f);
                // The blast centre sits 0.8 above the aimed point, and negative damage settings
                // become 0.
                new GameObject("MOD_NamiThunder").AddComponent<DelayedBlast>().Init(
                    NetworkcasterIdentity, target + Vector3.up * 0.8f, delay, radius,
                    Mathf.Max(0, Cfg.NamiThunderEnemyDamage.Value),
                    Mathf.Max(0, Cfg.NamiThunderPlayerDamage.Value),
                    Mathf.Max(0, Cfg.NamiThunderPropDamage.Value),
                    6f, "Thunderbolt Tempo");
                // The payload is x the rise, y the delay and z the radius, with w unused. Play
                // reads these back in the same order.
                Send(ThunderCode, target, new Quaternion(rise, delay, radius, 0f));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Thunderbolt Tempo failed: " + e);
            }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code != ThunderCode)
            {
                return false;
            }
            Fx.NamiThunder(this, position, data.x, data.y, data.z);
            return true;
        }
    }

    // ===== Rain Tempo =====

    /// A downpour that stays where it lands for a while, slowing the enemies
    /// inside it: one registered zone in the Trick Room with its own speed, and
    /// a visual rebuilt on each client.
    public class NamiRainSpell : OnePieceSpell
    {
        private const int RainCode = Fx.NamiRainCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                float range = Mathf.Clamp(Cfg.NamiRainRange.Value, 3f, 80f);
                OnePieceKit.AimPoint(casterPawn, NetworkcasterIdentity, netIdentity, range, out Vector3 target);

                float radius = Mathf.Clamp(Cfg.NamiRainRadius.Value, 1f, 15f);
                float seconds = Mathf.Clamp(Cfg.NamiRainSeconds.Value, 1f, 60f);
                // The rain starts below any ceiling over the target.
                float rise = Mathf.Clamp(Combat.HeadroomAbove(target + Vector3.up * 0.5f, casterPawn.transform, 6f) - 0.3f, 2.2f, 5.5f);
                // The zone height passed is the visual's rise plus one metre. The enemy speed
                // factor is clamped to 0.02 through 1.
                TrickRoom.Add(TrickRoom.NewId(), target, radius, rise + 1.0f, seconds,
                    Mathf.Clamp(Cfg.NamiRainEnemySpeed.Value, 0.02f, 1f), 1f);
                // Ensure is called after each Add so that the server side of the zones is present.
                TrickRoomServer.Ensure();
                // The order here is radius, seconds, rise, which differs from Thunder's payload;
                // NamiRain receives the values in this order.
                Send(RainCode, target, new Quaternion(radius, seconds, rise, 0f));
                Plugin.Log.LogInfo($"Rain Tempo: a {radius:0.#} m downpour for {seconds:0}s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Rain Tempo failed: " + e);
            }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code != RainCode)
            {
                return false;
            }
            Fx.NamiRain(position, data.x, data.y, data.z);
            Sound(position, false);
            return true;
        }
    }

    // ===== Mirage Tempo =====

    /// Copies of you that lure monsters nearby for a while; meanwhile your own
    /// model is hidden on your screen. One run per caster; a cast while one is
    /// going is refunded.
    public class NamiMirageSpell : OnePieceSpell
    {
        private const int MirageStartCode = Fx.NamiMirageCode;
        private const int MirageEndCode = Fx.NamiMirageEndCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                // There is one mirage per caster; a second cast during a run is refunded instead
                // of restarting the run.
                if (NamiMirageRunner.For(casterPawn) != null)
                {
                    Refund("Mirage Tempo", "a mirage is already going");
                    return;
                }
                float seconds = Mathf.Clamp(Cfg.NamiMirageSeconds.Value, 1f, 60f);
                // Copies are clamped to 0 through 5, so a run with no copies is allowed.
                NamiMirageRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds,
                    Mathf.Clamp(Cfg.NamiMirageCopies.Value, 0, 5),
                    Mathf.Clamp(Cfg.NamiMirageLureRadius.Value, 1f, 60f));
                Send(MirageStartCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds, 0f, 0f));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Mirage Tempo failed: " + e);
            }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code == MirageStartCode)
            {
                Pawn caster = Named(data.x);
                // Only the caster's own client hides the model, and the hide lasts 0.5 seconds
                // longer than the run.
                if (caster != null && caster.isLocalPlayer)
                {
                    LocalHide.Add(caster, "NamiMirage", data.y + 0.5f);
                }
                Fx.NamiMirageShimmer(position, true);
                Sound(position, false);
                return true;
            }
            if (code == MirageEndCode)
            {
                Pawn caster = Named(data.x);
                // The end message removes the hide only when its y is above 0.5. Otherwise the
                // timer set by the start message lets the hide run out on its own.
                if (caster != null && caster.isLocalPlayer && data.y > 0.5f)
                {
                    LocalHide.Remove(caster, "NamiMirage");
                }
                Fx.NamiMirageShimmer(position, false);
                return true;
            }
            return false;
        }
    }
}
