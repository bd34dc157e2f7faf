/*
 * Runs a client-side visual that follows a reshaped player's pawn, with one instance per pawn net
 * id. Begin either extends a running instance or creates a new GameObject and calls Init, which
 * builds the creature body and hooks the round events. Each Update moves the root onto the pawn
 * and animates the body's hop and facing from its horizontal speed. Finish runs once the pawn is
 * gone or dead or its time is up. End finishes an instance only when the serial matches, so an end
 * message for an earlier reshape cannot cut short a later, extended one. OnDestroy unhooks the
 * events, drops the registry entry and releases the local player's hold.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;
using Mirror;
using YAPYAP;
using TMPro;
using BepInEx.Logging;

namespace JujutsuWand
{
    internal class MahitoPlayerReshapeFx : MonoBehaviour
    {
        /// <summary>
        /// Running instances keyed by pawn net id. An entry can refer to a destroyed component,
        /// which is why every lookup also checks for null.
        /// </summary>
        private static readonly Dictionary<uint, MahitoPlayerReshapeFx> Active = new Dictionary<uint, MahitoPlayerReshapeFx>();

        private uint id;
        /// <summary>
        /// Serial of the latest Begin for this pawn. End compares against it before finishing.
        /// </summary>
        private int serial;
        private Pawn pawn;
        private float until, t;
        private Transform body;
        private Vector3 last;
        private float hopPhase;

        public static void Begin(uint id, float seconds, int serial)
        {
            var target = SakuraHeal.PawnById(id);
            if (target == null) return;
            seconds = Mathf.Clamp(seconds, 1f, 600f);
            if (Active.TryGetValue(id, out var running) && running != null)
            {
                running.serial = serial;
                // Extends and never shortens. With until at 20, time 10 and seconds 5, it stays
                // 20. The 0.5 s margin keeps the visual a little past the reshape itself.
                running.until = Mathf.Max(running.until, Time.time + seconds + 0.5f);
                if (target.isLocalPlayer) ThirdPersonHold.Hold(target, "MahitoReshape", seconds);
                return;
            }

            var fx = new GameObject("MOD_MahitoPlayerReshape").AddComponent<MahitoPlayerReshapeFx>();
            Active[id] = fx;
            fx.Init(id, serial, target, seconds);
        }

        public static void End(uint id, int serial)
        {
            if (Active.TryGetValue(id, out var fx) && fx != null && fx.serial == serial) fx.Finish();
        }

        private void Init(uint id, int serial, Pawn pawn, float seconds)
        {
            this.id = id;
            this.serial = serial;
            this.pawn = pawn;
            until = Time.time + seconds + 0.5f;
            last = pawn.transform.position;
            transform.position = last;
            RoundEvents.Started += Finish;
            RoundEvents.Ended += Finish;
            // If the build fails, body stays null, and Update still follows the pawn but skips the
            // animation.
            try { body = MahitoCreature.Build(transform, 0.9f); }
            catch (Exception e) { Plugin.Log.LogWarning("Idle Transfiguration: couldn't build the little creature for a teammate (" + e.Message + ")."); }
            if (pawn.isLocalPlayer) ThirdPersonHold.Hold(pawn, "MahitoReshape", seconds);
            var at = pawn.transform.position + Vector3.up;
            // The line-particle burst is the fallback, used only when GamePoof returns false and a
            // line material exists.
            if (!Fx.GamePoof(at, 1f) && Fx.LineMaterial != null) MahitoBits.Burst(at, 0.8f, 16);
        }

        private void Finish()
        {
            // Guards the round-event path, where the component may already be destroyed.
            if (this == null) return;
            var at = transform.position + Vector3.up * 0.5f;
            if (!Fx.GamePoof(at, 0.8f) && Fx.LineMaterial != null) MahitoBits.Burst(at, 0.6f, 14);
            Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until) { Finish(); return; }

            var at = pawn.transform.position;
            var velocity = at - last; velocity.y = 0f;
            // Horizontal speed in units per second. The floor on deltaTime avoids dividing by zero
            // on a zero-length frame.
            var speed = velocity.magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
            last = at;
            transform.position = at;
            if (body == null) return;

            // Above 0.3 u/s the phase speeds up with movement (at 2 u/s it advances 11 rad/s) and
            // the body bounces up to 0.18. Otherwise it bobs slowly at 3 rad/s by at most 0.03.
            hopPhase += Time.deltaTime * (speed > 0.3f ? 9f + speed : 3f);
            var hop = speed > 0.3f ? Mathf.Abs(Mathf.Sin(hopPhase)) * 0.18f : (Mathf.Sin(hopPhase) * 0.5f + 0.5f) * 0.03f;
            body.localPosition = Vector3.up * hop;
            var dir = speed > 0.3f ? velocity : DomainHelpers.Flat(pawn.transform.forward);
            if (dir.sqrMagnitude > 0.0001f)
                body.rotation = Quaternion.Slerp(body.rotation, Quaternion.LookRotation(dir.normalized), Time.deltaTime * 10f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Finish;
            RoundEvents.Ended -= Finish;
            // Removes the entry only if it still points here, so a newer instance for the same id
            // stays registered.
            if (Active.TryGetValue(id, out var running) && running == this) Active.Remove(id);
            if (pawn != null && pawn.isLocalPlayer) ThirdPersonHold.Release(pawn, "MahitoReshape");
        }
    }
}
