/*
 * Server-side lifetime of a monster's reshape. Begin places an NpcHold under a unique key, records
 * one runner per monster and broadcasts the reshape through MahitoSenderList.Mahito. Each frame
 * the runner follows the monster; when its time is up, it drops the hold, sends the end message,
 * waits BlowDelay and then hits the monster once, pushing it away from the caster. A second Begin
 * on a reshaped monster extends it rather than stacking, and ShortenTo can only bring the end
 * closer. A round start or end destroys every runner without the end message or the hit.
 */
using System;
using System.Collections.Generic;
using YAPYAP;
using UnityEngine;
using Mirror;

namespace JujutsuWand
{
    // Server only. Holds a reshaped monster in place until its time runs out,
    // then lets it go and, after a short delay, hits it once.
    internal class MahitoTransfigRunner : MonoBehaviour
    {
        private const string HoldPrefix = "MahitoTransfig#";
        // Reversed after the effect has flown to everyone, so it reads as the body
        // changing back instead of being switched off in the same frame.
        private const float BlowDelay = 0.2f;
        private const int MahitoTransfig = Fx.MahitoReshapeCode;
        private const int MahitoTransfigEnd = Fx.MahitoReshapeEndCode;

        private static int serials;
        private static bool hooked;
        /// <summary>
        /// One runner per monster; Leave removes an entry only if it still points to that runner.
        /// </summary>
        private static readonly Dictionary<NpcBehaviour, MahitoTransfigRunner> Active =
            new Dictionary<NpcBehaviour, MahitoTransfigRunner>();
        /// <summary>
        /// Every runner object, including released ones still waiting to hit, so EndAll reaches all
        /// of them.
        /// </summary>
        private static readonly List<MahitoTransfigRunner> Live = new List<MahitoTransfigRunner>();

        private NpcBehaviour npc;
        private uint npcId;
        private int serial;
        private string holdKey;
        private Spell spell;
        private NetworkIdentity caster;
        private float until;
        private int endDamage;
        private bool released;
        private bool cancelled;
        private float blowAt;

        public static bool IsReshaped(NpcBehaviour npc)
        {
            MahitoTransfigRunner r;
            // Returns false once released, so during the BlowDelay wait the monster no longer
            // counts as reshaped.
            return npc != null && Active.TryGetValue(npc, out r) && r != null && !r.released;
        }

        public static bool Begin(Spell spell, NetworkIdentity caster, NpcBehaviour npc, float seconds, int endDamage)
        {
            return Begin(spell, caster, npc, seconds, endDamage, out bool unusedCreated, out float unusedPrevious);
        }

        public static bool Begin(Spell spell, NetworkIdentity caster, NpcBehaviour npc, float seconds, int endDamage, out bool created, out float previousUntil)
        {
            created = false;
            previousUntil = 0f;
            if (!NetworkServer.active || npc == null || npc.IsKilled || npc.netIdentity == null
                || Combat.IsProtectedNpc(npc))
                return false;
            // seconds is kept between 1 and 300, and negative end damage becomes 0.
            seconds = Mathf.Clamp(seconds, 1f, 300f);
            endDamage = Mathf.Max(0, endDamage);
            Hook();

            MahitoTransfigRunner existing;
            // A cancelled or released runner is not reused; a fresh one replaces it in Active.
            if (Active.TryGetValue(npc, out existing) && existing != null && !existing.released && !existing.cancelled)
            {
                // A touch while it is already small extends it, and resends the
                // reshape to everyone.
                previousUntil = existing.until;
                float next = Time.time + seconds;
                // Extension needs the new end to beat the old one by more than 0.25 s. With until
                // 10, a 3 s touch at time 8 gives 11, which extends and resends; a 2.1 s touch
                // gives 10.1 and changes nothing. End damage still takes the larger value, and
                // Begin returns true.
                if (next > existing.until + 0.25f)
                {
                    existing.until = next;
                    existing.Announce(spell, seconds);
                }
                existing.endDamage = Mathf.Max(existing.endDamage, endDamage);
                return true;
            }

            int key0 = unchecked(++serials);
            // The counter restarts after 8000000; the serial goes into the hold key and into both
            // messages.
            if (serials >= 8000000) serials = 0;
            string key = HoldPrefix + key0;
            // If NpcHold refuses, no runner is made and Begin returns false, so the caller can try
            // another target.
            if (!NpcHold.Add(npc, key, 0f)) return false;
            created = true;

            GameObject go = new GameObject("MOD_MahitoTransfig");
            MahitoTransfigRunner r = go.AddComponent<MahitoTransfigRunner>();
            r.npc = npc;
            r.npcId = npc.netId;
            r.serial = key0;
            r.holdKey = key;
            r.spell = spell;
            r.caster = caster;
            r.until = Time.time + seconds;
            r.endDamage = endDamage;
            // The runner's transform follows the monster, so SendEnd has a last position if the
            // monster is destroyed.
            r.transform.position = npc.transform.position;
            Active[npc] = r;
            Live.Add(r);
            r.Announce(spell, seconds);
            return true;
        }

        // Brings the end forward, never later and never into the past.
        public static void ShortenTo(NpcBehaviour npc, float then)
        {
            MahitoTransfigRunner r;
            if (npc == null || !Active.TryGetValue(npc, out r) || r == null || r.released) return;
            // E.g. until 10 at time 5: then 3 gives 5 (now), then 7 gives 7, and then 12 leaves
            // 10.
            r.until = Mathf.Min(r.until, Mathf.Max(Time.time, then));
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        // A new or ended round drops every reshape without the snap back.
        private static void EndAll()
        {
            // Iterates a copy, since each Destroy later runs OnDestroy, which removes from Live.
            MahitoTransfigRunner[] all = Live.ToArray();
            foreach (MahitoTransfigRunner r in all)
            {
                if (r == null) continue;
                // cancelled stops Update from ending or hitting; OnDestroy still frees the hold.
                r.cancelled = true;
                Destroy(r.gameObject);
            }
            Live.Clear();
            Active.Clear();
        }

        // Sent through the given wand, or any other Mahito Wand that can still send.
        private void Announce(Spell via, float seconds)
        {
            if (npc == null) return;
            // Falls back to another Mahito spell when the given one can't send; the Quaternion
            // carries netId, seconds and serial.
            if (!MahitoSenderList.Mahito.Send(via != null ? via : spell, MahitoTransfig,
                npc.transform.position, new Quaternion(npcId, seconds, serial, 0f)))
                Plugin.Log.LogWarning("Idle Transfiguration: no Mahito Wand left to show the reshape on everyone's screen.");
        }

        private void SendEnd(Vector3 at)
        {
            // Carries the same serial as the reshape message.
            MahitoSenderList.Mahito.Send(spell, MahitoTransfigEnd, at,
                new Quaternion(npcId, serial, 0f, 0f));
        }

        private void Leave()
        {
            MahitoTransfigRunner r;
            if (npc != null && Active.TryGetValue(npc, out r) && r == this) Active.Remove(npc);
        }

        private void Update()
        {
            if (cancelled) return;
            if (!NetworkServer.active)
            {
                cancelled = true;
                Destroy(gameObject);
                return;
            }
            // A released runner only waits for blowAt, then hits once and destroys itself.
            if (released)
            {
                if (Time.time < blowAt) return;
                Blow();
                Destroy(gameObject);
                return;
            }
            // A dead or destroyed monster is ended at the last followed position, without the hit.
            if (npc == null || npc.IsKilled)
            {
                Leave();
                released = true;
                SendEnd(transform.position);
                Destroy(gameObject);
                return;
            }
            transform.position = npc.transform.position;
            if (Time.time >= until) Release();
        }

        private void Release()
        {
            // The runner leaves Active and frees the hold first; only then does the end message go
            // out and the hit get scheduled BlowDelay later.
            released = true;
            Leave();
            NpcHold.Release(npc, holdKey);
            SendEnd(npc.CenterPosition);
            blowAt = Time.time + BlowDelay;
        }

        private void Blow()
        {
            if (npc == null || npc.IsKilled || endDamage <= 0) return;
            try
            {
                // The push points horizontally away from the caster, or backwards from the
                // monster's facing when there is no caster; a zero vector falls back to
                // Vector3.forward before normalizing.
                Vector3 away = caster != null ? npc.transform.position - caster.transform.position
                    : npc.transform.forward * -1f;
                away.y = 0f;
                if (away.sqrMagnitude < 0.0001f) away = Vector3.forward;
                npc.CollisionHitThisFrame = false;
                Combat.HitNpc(npc, endDamage, away.normalized, 10f, caster);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Idle Transfiguration: the snap back failed: " + e.Message); }
        }

        private void OnDestroy()
        {
            Live.Remove(this);
            Leave();
            // Covers every destroy path, including EndAll and the server stopping; after Release,
            // the same key is released again here.
            if (npc != null && holdKey != null) NpcHold.Release(npc, holdKey);
        }
    }
}
