using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using FMODUnity;
using YAPYAP;
namespace JujutsuWand
{
    // Common base for the third wand's casts: instant casts, spell data filled in from the store when the spell has none, effects relayed over the game's own effect rpc, and a few small helpers.
    public abstract class FriezaKitSpell : Spell
    {
        public override bool IsInstantCast => true;

        // fills in the spell's data before the base Awake reads it
        protected override void Awake()
        {
            // It only fills data when none is set, so data set by FriezaKitSetup.Add is kept.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        // relays an effect code to clients over the game's own effect rpc
        protected void Send(int code, Vector3 pos, Quaternion data) => RpcPlayEffect((SpellEffectType)code, pos, data);

        // a pawn off its netid, falling back to the caster
        protected Pawn CasterFrom(float id) => Who.Named(id, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);

        // plays the spell's impact sound at a point
        protected void PlayImpact(Vector3 at) => Fx.PlaySound(spellData != null ? spellData.impactEvent : default, at);
    }

    // fills every tracked spell back up to full charges when a round starts, on the server
    internal static class FriezaKitRaidRefill
    {
        readonly static List<Spell> Live = new List<Spell>();
        static bool hooked;

        internal static void Track(Spell s)
        {
            // Destroyed spells are pruned before the duplicate check, and a spell already listed
            // is not added twice.
            Live.RemoveAll(x => x == null);
            if (!Live.Contains(s)) Live.Add(s);
            // The handler is hooked once for the static list and is never removed.
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += Refill;
        }

        static void Refill()
        {
            // Clients do nothing here; only the server refills.
            if (!NetworkServer.active) return;
            Live.RemoveAll(x => x == null); // destroyed copies drop themselves
            foreach (Spell s in Live)
                try { if (s.isInitialized && s.currentCharges < s.MaxCharges) s.SetCurrentCharges(s.MaxCharges); } catch (Exception) { }
        }
    }

    // helpers for setting up the wand: picking the base prefab to copy, a fallback spell donor, and adding and registering a spell on the copy
    internal static class FriezaKitSetup
    {
        // the first of the known wand prefabs whose spell is a voice spell, else a wand carrying the push spell
        internal static GameObject PickBase(Catalog catalog)
        {
            // Order matters: the first prefab found with a voice spell wins.
            foreach (string name in new[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" })
            {
                GameObject go = catalog.PrefabNamed(name);
                if (go == null) continue;
                NetworkPuppetWandProp npwp = go.GetComponent<NetworkPuppetWandProp>();
                if (npwp != null && npwp.Spell is VoiceSpell) return go;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        // the first of a few of the game's spells found, to base a copy on when its own donors are missing
        internal static SpellData Fallback(Catalog c, string wand)
        {
            SpellData donor = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (donor == null) Plugin.Log.LogError(wand + ": couldn't find any of the game's spells to base it on.");
            return donor;
        }

        // adds a spell to a copy of the body with a cloned, visual-stripped sheet from its donors (or the fallback); borrows a stock impact sound when the sheet has none; noRecharge stops the charges from ticking back up
        internal static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, string[] donors, string name, string key, int charges, float recharge, bool secret = false, bool noRecharge = false) where T : Spell
        {
            T spell = tpl.AddComponent<T>();
            // The donors are tried first; the fallback is used only when none of them is found.
            SpellData data = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(donors) ?? fallback, name, key, charges, recharge, 1f));
            SpellData impact = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            // The stock sound is borrowed only when the cloned sheet has none.
            if (data.impactEvent.IsNull && impact != null && !impact.impactEvent.IsNull) data.impactEvent = impact.impactEvent;
            // Zero regen per interval keeps charges from climbing back on their own; the round
            // refill is separate.
            if (noRecharge) data.chargesRegenPerInterval = 0;
            spell.spellData = data; // set before first activation/Awake so networking and kind lookups see the right name
            spell.isSecret = secret;
            // The data is registered under the spell type so lookups by type find this sheet.
            SpellDataStore.Set(typeof(T), data);
            return spell;
        }
    }
}
