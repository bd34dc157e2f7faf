/*
 * Builds the Jujutsu wand on a game wand that carries SwapSpell. Setup reuses that swap component
 * as Boogie Woogie and adds Slice, Come Rika, Infinite Void, Malevolent Shrine and Coffin
 * components, each with cloned game spell data registered under its type. Infinite Void is added
 * only when GameParts.LockDonor has spell data, so the final list holds five or six spells, while
 * Phrases always lists all six keys. Aegis's cast sound, when found, is the custom event of every
 * spell after Slice. The last three spells are always marked secret.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    internal sealed class JujutsuWandDef : CustomWand
    {
        public override string Id { get { return "JujutsuWand"; } }
        public override string NameKey { get { return "JJK_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.WandName.Value; } }
        public override Color Tint { get { return new Color(0.55f, 0.32f, 0.85f, 1f); } }
        /// <summary>
        /// Names the swap spell type. PickBase asks the catalog for a wand with SwapSpell, and
        /// Setup then requires that spell on the template.
        /// </summary>
        protected override Type KeepSpellType { get { return typeof(SwapSpell); } }

        public const string KeyBoogie = "JJK_BOOGIE_WOOGIE";
        public const string KeySlice = "JJK_SLICE";
        public const string KeyRika = "JJK_COME_RIKA";
        public const string KeyVoid = "JJK_INFINITE_VOID";
        public const string KeyShrine = "JJK_MALEVOLENT_SHRINE";
        public const string KeyCoffin = "JJK_COFFIN_IRON_MOUNTAIN";

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyBoogie, Cfg.BoogiePhrase.Value },
                { KeySlice, Cfg.SlicePhrase.Value },
                { KeyRika, Cfg.RikaPhrase.Value },
                { KeyVoid, Cfg.VoidPhrase.Value },
                { KeyShrine, Cfg.ShrinePhrase.Value },
                { KeyCoffin, Cfg.CoffinPhrase.Value },
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            return catalog.WandWith<SwapSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // The search includes inactive children. Without a swap spell that has data, Setup
            // logs an error and returns false before adding anything.
            SwapSpell swap = tpl.GetComponentInChildren<SwapSpell>(true);
            if (swap == null || swap.SpellData == null)
            {
                Plugin.Log.LogError("Jujutsu Wand: the game's swap spell is missing.");
                return false;
            }

            JJKSliceSpell slice = tpl.AddComponent<JJKSliceSpell>();
            JJKRikaSpell rika = tpl.AddComponent<JJKRikaSpell>();

            // Boogie Woogie keeps the existing swap component; only its data is replaced, by a
            // renamed clone assigned further down.
            SpellData swapData = SpellDataStore.Clone(swap.SpellData, "Boogie Woogie", KeyBoogie, Cfg.BoogieCharges.Value, Cfg.BoogieRecharge.Value, 1f);
            SpellData vento = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST") ?? swap.SpellData;
            // Slice is the only clone here given 0.3f as the last argument. Its spawned object,
            // its spawn, impact and end effects, and its casting loop animation are cleared by
            // hand instead of through StripVisuals, which leaves the cast effect in place.
            SpellData sliceData = SpellDataStore.Clone(vento, "Slice", KeySlice, Cfg.SliceCharges.Value, Cfg.SliceRecharge.Value, 0.3f);
            sliceData.objectToSpawnPrefab = null;
            sliceData.spawnVFXPrefab = null;
            sliceData.impactVFXPrefab = null;
            sliceData.endVFXPrefab = null;
            sliceData.castingLoopAnimationType = CastingLoopAnimationType.None;
            SpellData teleBlast = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_BALLS");
            // Slice borrows the blast spell's impact sound only when its own donor had none.
            if (sliceData.impactEvent.IsNull && teleBlast != null) sliceData.impactEvent = teleBlast.impactEvent;

            SpellData rikaData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_LUX_ANA", "SPELL_BLS_BUB_ANA") ?? vento, "Come Rika", KeyRika, Cfg.RikaCharges.Value, Cfg.RikaRecharge.Value, 1f));
            // Come Rika takes the blast impact sound, else whatever Slice ended up with, which may
            // be an empty event.
            rikaData.impactEvent = teleBlast != null && !teleBlast.impactEvent.IsNull ? teleBlast.impactEvent : sliceData.impactEvent;

            swap.spellData = swapData;
            slice.spellData = sliceData;
            rika.spellData = rikaData;
            SpellDataStore.Set(typeof(JJKSliceSpell), sliceData);
            SpellDataStore.Set(typeof(JJKRikaSpell), rikaData);

            // The order in this list becomes the order in voice.spells: swap, slice, rika, then
            // the optional void, shrine and coffin.
            List<Spell> spells = new List<Spell> { swap, slice, rika };

            SpellData aegis = c.Data("SPELL_BLS_AEGIS");
            // cast stays a default reference when aegis is missing, and every use below is guarded
            // by IsNull.
            EventReference cast = aegis != null ? aegis.castEvent : default(EventReference);
            // rika.spellData holds the rikaData object assigned above, so this edits that same
            // object after its Set call.
            if (!cast.IsNull) rika.spellData.customEvent = cast;

            bool haveLock = GameParts.LockDonor != null && GameParts.LockDonor.SpellData != null;
            if (haveLock)
            {
                JJKInfiniteVoidSpell inf = tpl.AddComponent<JJKInfiniteVoidSpell>();
                // Copies the donor LockSpell's declared serialized fields onto the new component
                // before its data is set, so Infinite Void starts with the freeze spell's
                // settings.
                Registry.CopyDeclaredSerializedFields(typeof(LockSpell), GameParts.LockDonor, inf);
                SpellData infData = SpellDataStore.Clone(GameParts.LockDonor.SpellData, "Infinite Void", KeyVoid, Cfg.VoidCharges.Value, Cfg.VoidRecharge.Value, 1f);
                if (!cast.IsNull) infData.customEvent = cast;
                inf.spellData = infData;
                inf.isSecret = true;
                SpellDataStore.Set(typeof(JJKInfiniteVoidSpell), infData);
                spells.Add(inf);
            }
            else
            {
                Plugin.Log.LogWarning("Jujutsu Wand: Infinite Void left out (the game's freeze spell wasn't found).");
            }

            JJKShrineSpell shrine = tpl.AddComponent<JJKShrineSpell>();
            SpellData shrineData = SpellDataStore.StripVisuals(SpellDataStore.Clone(vento, "Malevolent Shrine", KeyShrine, Cfg.ShrineCharges.Value, Cfg.ShrineRecharge.Value, 1f));
            // Shrine reuses Slice's final impact sound.
            shrineData.impactEvent = sliceData.impactEvent;
            if (!cast.IsNull) shrineData.customEvent = cast;
            shrine.spellData = shrineData;
            shrine.isSecret = true;
            SpellDataStore.Set(typeof(JJKShrineSpell), shrineData);
            spells.Add(shrine);

            JJKCoffinSpell coffin = tpl.AddComponent<JJKCoffinSpell>();
            // Coffin clones the fireballs or mine data, else vento.
            SpellData coffinData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE") ?? vento, "Coffin of the Iron Mountain", KeyCoffin, Cfg.CoffinCharges.Value, Cfg.CoffinRecharge.Value, 1f));
            if (!cast.IsNull) coffinData.customEvent = cast;
            coffin.spellData = coffinData;
            coffin.isSecret = true;
            SpellDataStore.Set(typeof(JJKCoffinSpell), coffinData);
            spells.Add(coffin);

            // Replaces the voice spell's list with five or six spells, depending on whether the
            // freeze donor was found.
            voice.spells = spells.ToArray();
            return true;
        }
    }
}
