/*
 * Sets up the Jujutsu wand on a base wand that already carries the game's SwapSpell. That existing
 * component is reused as Boogie Woogie with cloned data, and Slice and Rika components are added
 * next to it. Three secret domain spells follow: Infinite Void, built only when the game's lock
 * spell donor is found, then Malevolent Shrine and Coffin of the Iron Mountain. The Aegis cast
 * sound, when present, is set as the custom event on Rika and each domain. Every added spell's
 * data is stored in SpellDataStore, and the final list becomes the voice spell's spells.
 */
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The original Jujutsu wand: Boogie Woogie, Slice, Come Rika and Domain Expansion: The Coffin of the Iron Mountain.
    internal sealed class JujutsuWandDef : CustomWand
    {
        public override string Id => "JujutsuWand";
        public override string NameKey => "JJK_WAND_NAME";
        public override string DisplayName => Cfg.WandName.Value;
        public override Color Tint => new Color(0.55f, 0.32f, 0.85f, 1f);

        /// <summary>
        /// Setup depends on the base wand's SwapSpell being on the template, which is why both this
        /// and PickBase name SwapSpell.
        /// </summary>
        protected override System.Type KeepSpellType => typeof(SwapSpell);

        public const string KeyBoogie = "JJK_BOOGIE_WOOGIE";
        public const string KeySlice = "JJK_SLICE";
        public const string KeyRika = "JJK_COME_RIKA";
        public const string KeyVoid = "JJK_INFINITE_VOID";
        public const string KeyShrine = "JJK_MALEVOLENT_SHRINE";
        public const string KeyCoffin = "JJK_COFFIN_IRON_MOUNTAIN";

        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyBoogie, Cfg.BoogiePhrase.Value },
            { KeySlice, Cfg.SlicePhrase.Value },
            { KeyRika, Cfg.RikaPhrase.Value },
            { KeyVoid, Cfg.VoidPhrase.Value },
            { KeyShrine, Cfg.ShrinePhrase.Value },
            { KeyCoffin, Cfg.CoffinPhrase.Value },
        };

        protected override GameObject PickBase(Catalog catalog)
            => catalog.WandWith<SwapSpell>();

        /// <summary>
        /// A search that includes inactive children finds the swap spell. Without it, or without
        /// its data, Setup returns false before anything is added.
        /// </summary>
        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            var aSwap = tpl.GetComponentInChildren<SwapSpell>(true);
            if (aSwap == null || aSwap.SpellData == null)
            {
                Plugin.Log.LogError("Jujutsu Wand: the game's swap spell is missing.");
                return false;
            }

            var slice = tpl.AddComponent<JJKSliceSpell>();
            var rika = tpl.AddComponent<JJKRikaSpell>();

            // Boogie Woogie is not a new component: the game's swap component is renamed by giving
            // it this cloned data at the assignment below.
            var aData = SpellDataStore.Clone(aSwap.SpellData, "Boogie Woogie", KeyBoogie,
                Cfg.BoogieCharges.Value, Cfg.BoogieRecharge.Value);
            var t = c.Data(new[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" }) ?? aSwap.SpellData;
            // t is the donor for Slice and Shrine, and the fallback for Rika and Coffin. When
            // neither Vento nor Tele Blast resolves, t is the swap spell's own data.
            var sData = SpellDataStore.Clone(t, "Slice", KeySlice,
                Cfg.SliceCharges.Value, Cfg.SliceRecharge.Value, 0.3f);
            // Slice drops the spawned object and the spawn, impact and end effects, and has no
            // casting loop animation, while keeping its donor's sounds.
            sData.objectToSpawnPrefab = null;
            sData.spawnVFXPrefab = null;
            sData.impactVFXPrefab = null;
            sData.endVFXPrefab = null;
            sData.castingLoopAnimationType = CastingLoopAnimationType.None;
            var teleLocal = c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_BALLS" });
            // Slice gets teleLocal's impact sound only when its clone has none of its own.
            if (sData.impactEvent.IsNull && teleLocal != null) sData.impactEvent = teleLocal.impactEvent;
            var rData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_ARC_LUX_ANA", "SPELL_BLS_BUB_ANA" }) ?? t, "Come Rika", KeyRika,
                Cfg.RikaCharges.Value, Cfg.RikaRecharge.Value));
            // Rika takes teleLocal's impact sound when there is one, otherwise Slice's.
            rData.impactEvent = teleLocal != null && !teleLocal.impactEvent.IsNull ? teleLocal.impactEvent : sData.impactEvent;

            aSwap.spellData = aData;
            slice.spellData = sData;
            rika.spellData = rData;
            SpellDataStore.Set(typeof(JJKSliceSpell), sData);
            SpellDataStore.Set(typeof(JJKRikaSpell), rData);

            // The order here is the order in Boogie, Slice, Rika, then Void when it is present,
            // then Shrine and Coffin.
            var list = new List<Spell> { aSwap, slice, rika };

            var lAegis = c.Data(new[] { "SPELL_BLS_AEGIS" });
            // cast stays the default, null event when Aegis is missing, and each !cast.IsNull
            // check then leaves the custom events untouched.
            var cast = lAegis != null ? lAegis.castEvent : default;
            if (!cast.IsNull) rData.customEvent = cast;

            // Without the lock donor, Infinite Void is skipped with a warning and the wand has
            // five spells instead of six.
            var gLock = GameParts.LockDonor;
            if (gLock != null && gLock.SpellData != null)
            {
                var void_ = tpl.AddComponent<JJKInfiniteVoidSpell>();
                // Copies the serialized fields that LockSpell declares from the game's lock
                // component onto the new void component, before its own data is set.
                Registry.CopyDeclaredSerializedFields(typeof(LockSpell), gLock, void_);
                var vData = SpellDataStore.Clone(gLock.SpellData, "Infinite Void", KeyVoid,
                    Cfg.VoidCharges.Value, Cfg.VoidRecharge.Value);
                if (!cast.IsNull) vData.customEvent = cast;
                void_.spellData = vData;
                // The three domain spells are secret regardless of config.
                void_.isSecret = true;
                SpellDataStore.Set(typeof(JJKInfiniteVoidSpell), vData);
                list.Add(void_);
            }
            else Plugin.Log.LogWarning("Jujutsu Wand: Infinite Void left out (the game's freeze spell wasn't found).");

            var shrine = tpl.AddComponent<JJKShrineSpell>();
            var shData = SpellDataStore.StripVisuals(SpellDataStore.Clone(t, "Malevolent Shrine", KeyShrine,
                Cfg.ShrineCharges.Value, Cfg.ShrineRecharge.Value));
            // Shrine reuses Slice's final impact sound.
            shData.impactEvent = sData.impactEvent;
            if (!cast.IsNull) shData.customEvent = cast;
            shrine.spellData = shData;
            shrine.isSecret = true;
            SpellDataStore.Set(typeof(JJKShrineSpell), shData);
            list.Add(shrine);

            var coffin = tpl.AddComponent<JJKCoffinSpell>();
            // Fire Balls is preferred over Fire Mine as Coffin's donor, with t when neither
            // resolves.
            var t3 = c.Data(new[] { "SPELL_FIR_BALLS", "SPELL_FIR_MINE" }) ?? t;
            var cofData = SpellDataStore.StripVisuals(SpellDataStore.Clone(t3, "Coffin of the Iron Mountain", KeyCoffin,
                Cfg.CoffinCharges.Value, Cfg.CoffinRecharge.Value));
            if (!cast.IsNull) cofData.customEvent = cast;
            coffin.spellData = cofData;
            coffin.isSecret = true;
            SpellDataStore.Set(typeof(JJKCoffinSpell), cofData);
            list.Add(coffin);

            voice.spells = list.ToArray();
            return true;
        }
    }
}
