/*
 * Builds a four-spell custom wand. The wand provides Phrases but no SpellAbout override. Setup
 * first checks that a fallback spell exists. It then adds all four spell components and derives
 * their data from two shared bases, bl and ba. Kurohitsugi also borrows events from other game
 * spells. Each result is assigned to its component and registered by spell type, and finally the
 * voice spell's list is set in order.
 */
using System;
using System.Collections.Generic;

namespace JujutsuWand
{
    internal sealed class BleachWandDef : CustomWand
    {
        public override string Id => "BleachWand";
        public override string NameKey => "BLEACH_WAND_NAME";
        public override string DisplayName => Cfg.BleachWandName.Value;
        public override UnityEngine.Color Tint => new UnityEngine.Color(0.82f, 0.2f, 0.20f);
        protected override Type KeepSpellType => null;

        public const string KeyZabimaru = "BLEACH_ROAR_ZABIMARU";
        public const string KeyFlashStep = "BLEACH_FLASH_STEP";
        public const string KeyGetsuga = "BLEACH_GETSUGA_TENSHO";
        public const string KeyKurohitsugi = "BLEACH_KUROHITSUGI";

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d[KeyZabimaru] = Cfg.ZabimaruPhrase.Value;
            d[KeyFlashStep] = Cfg.FlashStepPhrase.Value;
            d[KeyGetsuga] = Cfg.GetsugaPhrase.Value;
            d[KeyKurohitsugi] = Cfg.KurohitsugiPhrase.Value;
            return d;
        }

        protected override UnityEngine.GameObject PickBase(Catalog catalog)
        {
            // This prefab list starts with PropWandOfDestruction, and a prefab is accepted only if
            // its puppet prop holds a VoiceSpell.
            string[] preferred = new string[] { "PropWandOfDestruction", "PropWandOfElements", "PropWandOfBlessed", "PropWandOfBasics" };
            for (int i = 0; i < preferred.Length; i++)
            {
                UnityEngine.GameObject prefab = catalog.PrefabNamed(preferred[i]);
                if (prefab == null) continue;
                YAPYAP.NetworkPuppetWandProp prop = prefab.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is YAPYAP.VoiceSpell) return prefab;
            }
            return catalog.WandWith<YAPYAP.PushSpell>(null);
        }

        protected override bool Setup(UnityEngine.GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // The null check comes before any AddComponent call, so a failed setup leaves tpl
            // without these components.
            YAPYAP.SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (fallback == null) { Plugin.Log.LogError("Bleach Wand: couldn't find any of the game's spells to base it on."); return false; }

            BleachZabimaruSpell zab = tpl.AddComponent<BleachZabimaruSpell>();
            BleachFlashStepSpell flashspell = tpl.AddComponent<BleachFlashStepSpell>();
            BleachGetsugaSpell getsugaspell = tpl.AddComponent<BleachGetsugaSpell>();
            BleachKurohitsugiSpell kuro = tpl.AddComponent<BleachKurohitsugiSpell>();

            // bl and ba both fall back to fallback, which is non-null after the check above. That
            // is why the bl.impactEvent reads below need no null check on bl itself.
            YAPYAP.SpellData bl = c.Data("SPELL_TEL_TELE_BLAST") ?? fallback;
            YAPYAP.SpellData ba = c.Data("SPELL_BAS_VENTO") ?? fallback;

            YAPYAP.SpellData zabData = SpellDataStore.StripVisuals(SpellDataStore.Clone(ba, "Roar, Zabimaru", KeyZabimaru,
                Cfg.ZabimaruCharges.Value, Cfg.ZabimaruRecharge.Value, 0.6f));
            if (!bl.impactEvent.IsNull) zabData.impactEvent = bl.impactEvent;
            // If SPELL_ARC_BLINK is missing, Flash Step falls back to ba rather than to fallback.
            YAPYAP.SpellData flashData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_BLINK") ?? ba, "Flash Step", KeyFlashStep,
                Cfg.FlashStepCharges.Value, Cfg.FlashStepRecharge.Value, 0.25f));
            YAPYAP.SpellData getsugaData = SpellDataStore.StripVisuals(SpellDataStore.Clone(bl, "Getsuga Tensho", KeyGetsuga,
                Cfg.GetsugaCharges.Value, Cfg.GetsugaRecharge.Value, 0.8f));
            YAPYAP.SpellData kuroData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_BLS_AEGIS") ?? fallback,
                "Hado #90: Kurohitsugi", KeyKurohitsugi, Cfg.KurohitsugiCharges.Value, Cfg.KurohitsugiRecharge.Value, 1f));

            // Kurohitsugi takes bl's impact event, and it also takes the Aegis spell's cast event
            // as its customEvent when that spell exists and the event is not null.
            if (!bl.impactEvent.IsNull) kuroData.impactEvent = bl.impactEvent;
            YAPYAP.SpellData bel = c.Data("SPELL_BLS_AEGIS");
            if (bel != null && !bel.castEvent.IsNull) kuroData.customEvent = bel.castEvent;

            zab.spellData = zabData;
            flashspell.spellData = flashData;
            getsugaspell.spellData = getsugaData;
            kuro.spellData = kuroData;
            // Only Kurohitsugi's isSecret is set from configuration in this wand.
            kuro.isSecret = Cfg.KurohitsugiSecret.Value;
            // Each spell's data is registered by type after it is assigned to its component.
            SpellDataStore.Set(typeof(BleachZabimaruSpell), zabData);
            SpellDataStore.Set(typeof(BleachFlashStepSpell), flashData);
            SpellDataStore.Set(typeof(BleachGetsugaSpell), getsugaData);
            SpellDataStore.Set(typeof(BleachKurohitsugiSpell), kuroData);

            // This array sets the order of the four spells on the voice spell.
            voice.spells = new YAPYAP.Spell[] { zab, flashspell, getsugaspell, kuro };
            return true;
        }
    }
}
