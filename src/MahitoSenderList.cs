using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Spells that can carry an effect message to every client. The preferred
    // one is used while it can still send; otherwise any other live one is.
    internal sealed class MahitoSenderList
    {
        private readonly List<Spell> all = new List<Spell>();

        public void Add(Spell s)
        {
            if (s == null || all.Contains(s)) return;
            // Let go of dead spells, but only once the list has grown.
            if (all.Count > 32) all.RemoveAll(x => x == null);
            all.Add(s);
        }

        public bool Send(Spell preferred, int code, Vector3 at, Quaternion data)
        {
            // Falls back to any other registered spell that can still send.
            Spell use = CanSend(preferred) ? preferred : Pick();
            if (use == null) return false;
            // Returns false on any failure, so callers can log that nobody saw the effect.
            try { use.RpcPlayEffect((SpellEffectType)code, at, data); return true; }
            catch (Exception e) { Plugin.Log.LogWarning("A spell message couldn't be sent: " + e.Message); return false; }
        }

        private Spell Pick()
        {
            all.RemoveAll(x => x == null);
            foreach (Spell s in all) if (CanSend(s)) return s;
            return null;
        }

        private static bool CanSend(Spell s)
        {
            // A netId of 0 means the spell isn't spawned on the network, so it can't carry a
            // message.
            try { return s != null && NetworkServer.active && s.isServer && s.netId != 0; }
            catch (Exception) { return false; }
        }

        public static readonly MahitoSenderList Mahito = new MahitoSenderList();

        // Hanami trees go through their own list so any Hanami Wand in the
        // round can carry one.
        public static readonly MahitoSenderList Hanami = new MahitoSenderList();
    }
}
