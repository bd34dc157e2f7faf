/*
 * Shared helpers for hitting NPCs, reading a pawn's scale and packing two numbers into one float
 * that travels in an effect payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VFX;
using YAPYAP;
using System.Reflection.Emit;

namespace JujutsuWand
{
    internal static class SasoriHelpers
    {
        public static bool Hittable(NpcBehaviour npc)
        {
            // An NPC can be hit only if it is alive, active in the scene and not friendly. A
            // player-controlled NPC can be hit only when friendly fire is on.
            return npc != null && !npc.IsKilled && npc.gameObject.activeInHierarchy && !Combat.IsFriendlyNpc(npc) && (Cfg.FriendlyFire.Value || !Combat.IsPlayerControlled(npc));
        }
        public static void Hit(NpcBehaviour npc, int damage, Vector3 dir, float force, NetworkIdentity caster)
        {
            if (npc == null || npc.IsKilled)
            {
                return;
            }
            // The flag is cleared before the hit. A zero direction is replaced by up, so the hit
            // never normalizes a zero vector.
            npc.CollisionHitThisFrame = false;
            Combat.HitNpc(npc, damage, dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.up, force, caster);
        }
        public static void Tick(NpcBehaviour npc, int damage, NetworkIdentity caster, bool stun, Vector3 dir)
        {
            if (npc == null || npc.IsKilled || damage <= 0)
            {
                return;
            }
            // A stunning tick goes through Hit with force 2.
            if (stun)
            {
                Hit(npc, damage, dir, 2f, caster);
                return;
            }
            npc.CollisionHitThisFrame = false;
            // A non-stunning tick applies damage with only a tiny upward push, then sets the
            // collision flag back to true.
            npc.OnHit(damage, Vector3.up * 0.05f, false, caster);
            npc.CollisionHitThisFrame = true;
        }
        public static float Scale(Pawn p)
        {
            // Uses the pawn's world-space height scale, clamped to 0.2–3. A missing pawn gives 1.
            return p != null ? Mathf.Clamp(p.transform.lossyScale.y, 0.2f, 3f) : 1f;
        }
        public static float Pack(float range, float angle)
        {
            // Range in tenths goes in the thousands and above, and angle in tenths goes below
            // 1000. For example, range 12.5 and angle 45 give 125 × 1000 + 450 = 125450.
            return Mathf.Round(Mathf.Clamp(range, 0f, 999f) * 10f) * 1000f + Mathf.Round(Mathf.Clamp(angle, 0f, 99.9f) * 10f);
        }
        public static void Unpack(float packed, out float range, out float angle)
        {
            float p = Mathf.Round(packed);
            range = Mathf.Floor(p / 1000f) / 10f;
            // For 125450 this gives a range of 125 / 10 = 12.5 and an angle of (125450 − 125000) /
            // 10 = 45.
            angle = (p - Mathf.Floor(p / 1000f) * 1000f) / 10f;
        }
    }
}
