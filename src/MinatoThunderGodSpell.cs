using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMOD.Studio;
using FMODUnity;
using Mirror;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using YAPYAP;
using Unity.Cinemachine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace JujutsuWand
{
    /// <summary>Flying Thunder God. A use while pointing at a creature or another player marks it; a
    /// use while a mark stands and nothing new is under the crosshair teleports the caster beside the
    /// marked target.
    ///
    /// The mark is held server-side keyed by the caster's pawn (see MinatoMarks).</summary>
    public class MinatoThunderGodSpell : Spell
    {
        private const int MarkEffect = Fx.MinatoMarkCode;
        private const int WarpEffect = Fx.MinatoMarkJumpCode;
        private const int ClearEffect = Fx.MinatoMarkClearCode;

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
                NetworkIdentity target = FindTarget();
                MinatoMarks.Mark mark = MinatoMarks.Get(casterPawn);

                // A new target always wins: pointing somewhere else while one is marked re-marks
                // instead of teleporting.
                if (target != null && (mark == null || mark.Target != target))
                {
                    float seconds = Mathf.Clamp(Cfg.MinatoMarkSeconds.Value, 5f, 3600f);
                    MinatoMarks.Set(this, casterPawn, target, seconds);
                    // rotation carries the target's id and how long the mark lasts.
                    RpcPlayEffect((SpellEffectType)MarkEffect, MinatoMarks.MarkPoint(target),
                                  new Quaternion(target.netId, seconds, 0f, 0f));
                    Plugin.Log.LogInfo("Flying Thunder God: marked " + MinatoMarks.Describe(target) + " for " + seconds.ToString("0") + "s.");
                    return;
                }

                if (mark != null)
                {
                    if (casterPawn.IsExtracted)
                    {
                        GiveBack("you've already left the dungeon");
                        return;
                    }

                    // Beside the target, as seen from the caster's position.
                    Vector3 from = casterPawn.transform.position;
                    Vector3 to = MinatoMarks.Beside(mark.Target, from, casterPawn.transform);
                    casterPawn.SvTeleport(to, true, true);

                    // w carries the target's netId, and x, y and z carry the caster's position
                    // before the teleport, which clients use as the flash start.
                    RpcPlayEffect((SpellEffectType)WarpEffect, to, new Quaternion(from.x, from.y, from.z, mark.Target.netId));
                    Plugin.Log.LogInfo("Flying Thunder God: teleported " + Vector3.Distance(from, to).ToString("0.#")
                        + "m to " + MinatoMarks.Describe(mark.Target) + ".");
                    return;
                }

                GiveBack("no mark yet, and nobody under the crosshair to mark");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Flying Thunder God failed: " + ex);
            }
        }

        /// <summary>Returns the charge the pressing cost.</summary>
        private void GiveBack(string why)
        {
            // At least one charge is returned, even when chargePerCast is 0 or there's no
            // spellData, and never more than MaxCharges.
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1,
                spellData != null ? spellData.chargePerCast : 1)));
            Plugin.Log.LogInfo("Flying Thunder God: " + why + ", charge returned.");
        }

        /// <summary>Whatever is under the crosshair that a mark can follow: a living creature, or
        /// another living player still in the dungeon.</summary>
        private NetworkIdentity FindTarget()
        {
            PokeAim.Get(casterPawn, out Vector3 from, out Vector3 to);
            Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, from, to,
                Mathf.Clamp(Cfg.MinatoMarkRange.Value, 2f, 300f), 0.5f);

            if (hit.Npc != null && !hit.Npc.IsKilled && hit.Npc.netIdentity != null) return hit.Npc.netIdentity;

            if (hit.Player != null)
            {
                Pawn pawn = hit.Player.GetComponentInParent<Pawn>();
                // Only other living players still in the dungeon can be marked. Pawns with a
                // PawnAIFollower are excluded.
                if (pawn != null && pawn != casterPawn && !pawn.IsDead && !pawn.IsExtracted
                    && pawn.GetComponent<PawnAIFollower>() == null && pawn.netIdentity != null)
                    return pawn.netIdentity;
            }
            return null;
        }

        /// <summary>The caster's mark is gone: turn its effect off on every client.</summary>
        public void SvClear(uint casterId)
        {
            RpcPlayEffect((SpellEffectType)ClearEffect, Vector3.zero, new Quaternion(casterId, 0f, 0f, 0f));
        }

        // rotation carries the target and seconds on a mark, the caster's old position on a warp.
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int effect = (int)effectType;
            if (effect == MarkEffect)
            {
                NetworkIdentity caster = NetworkcasterIdentity;
                Fx.MinatoMarked(position);
                // Only the caster's own client keeps the mark indicator. Everyone sees the mark
                // burst.
                if (caster != null && caster.isLocalPlayer)
                    MinatoMarkFx.Begin(caster.netId, (uint)Mathf.RoundToInt(rotation.x), rotation.y);
                return;
            }
            if (effect == WarpEffect)
            {
                NetworkIdentity caster = NetworkcasterIdentity;
                Fx.YellowFlash(new Vector3(rotation.x, rotation.y, rotation.z), position);
                if (caster != null && caster.isLocalPlayer) MinatoMarkFx.Pulse(caster.netId);
                return;
            }
            if (effect == ClearEffect)
            {
                // Clear is sent to every client, and the mark is chosen by the caster id carried
                // in x.
                MinatoMarkFx.Clear((uint)Mathf.RoundToInt(rotation.x));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
