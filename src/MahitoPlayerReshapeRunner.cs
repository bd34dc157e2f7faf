/*
 * Keeps the server-side timer for a player reshape, one runner per pawn. Begin returns false for a
 * missing or dead pawn or off the server. Otherwise it hides the pawn under a key, registers a
 * runner and sends a start message with the net id, seconds and serial packed into a Quaternion. A
 * repeated Begin on the same pawn only extends the end time and resends the start with the
 * existing serial. The runner destroys itself when the server stops, the pawn dies or vanishes,
 * time runs out, or a round starts or ends. OnDestroy then shows the pawn again and sends the end
 * message with the same serial.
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
    internal class MahitoPlayerReshapeRunner : MonoBehaviour
    {
        private const string HideKey = "MahitoReshape";
        private static int serials;
        private static readonly Dictionary<Pawn, MahitoPlayerReshapeRunner> Active = new Dictionary<Pawn, MahitoPlayerReshapeRunner>();

        private Pawn pawn;
        private uint pawnId;
        private Spell spell;
        private float until;
        private int serial;

        public static bool Begin(Spell spell, Pawn target, float seconds)
        {
            if (target == null || target.IsDead || !NetworkServer.active) return false;
            seconds = Mathf.Clamp(seconds, 1f, 600f);
            if (Active.TryGetValue(target, out var running) && running != null)
            {
                running.until = Mathf.Max(running.until, Time.time + seconds);
                running.Send(seconds);
                return true;
            }
            var r = new GameObject("MOD_MahitoPlayerReshape").AddComponent<MahitoPlayerReshapeRunner>();
            r.pawn = target;
            r.pawnId = target.netId;
            r.spell = spell;
            r.until = Time.time + seconds;
            // Starts at 1 and rises by one for each new reshape, so clients can pair a start
            // message with its end message.
            r.serial = ++serials;
            Active[target] = r;
            PlayerHide.Hide(target, HideKey);
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
            r.Send(seconds);
            return true;
        }

        private void Send(float seconds)
        {
            MahitoSenderList.Mahito.Send(spell, Fx.MahitoPlayerReshapeCode, pawn.transform.position,
                new Quaternion(pawnId, seconds, serial, 0f));
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (pawn != null && Active.TryGetValue(pawn, out var r) && r == this) Active.Remove(pawn);
            try
            {
                if (pawn != null) PlayerHide.Show(pawn, HideKey);
                if (NetworkServer.active)
                    MahitoSenderList.Mahito.Send(spell, Fx.MahitoPlayerReshapeEndCode,
                        pawn != null ? pawn.transform.position : Vector3.zero, new Quaternion(pawnId, serial, 0f, 0f));
            }
            catch (Exception) { }
        }
    }
}
