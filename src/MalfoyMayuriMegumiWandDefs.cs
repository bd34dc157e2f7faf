/*
 * Defines three wand definitions that each follow one pattern on CustomWand. Phrases and
 * SpellAbout map the same five spell keys to a spoken phrase from settings and to a description.
 * PickBase chooses a game wand prefab to copy, and Setup fills that copy with five spell
 * components. For each spell, Setup clones SpellData from a game spell found by name, strips its
 * visuals and gives it charges and recharge from settings, then assigns that data to the component
 * and registers it in SpellDataStore under the component's type. The VoiceSpell's spell array is
 * set last, and Setup returns false before adding anything when no fallback donor is found.
 */
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using PlayerController = YAPYAP.PlayerController;

namespace JujutsuWand
{
    // Malfoy (Harry Potter). Five spells: Everte Statum (send what you aim at spinning back), Serpensortia
    // (a snake hunts the nearest monster), Vanishing Cabinet (two cabinets that carry whoever steps into one
    // to the other), Darkness Powder (black smoke that blinds everyone else inside and makes monsters lose
    // the caster), Fiendfyre (a huge fire serpent, secret word).

    internal sealed class MalfoyWandDef : CustomWand
    {
        /// <summary>
        /// These five keys tie each spell's phrase, description and cloned SpellData together.
        /// Phrases and SpellAbout use them as dictionary keys and Setup passes each one to Clone.
        /// Keep them unique among the five, since a collection initializer with a duplicate key
        /// throws.
        /// </summary>
        public const string KeyEverte  = "MALFOY_EVERTE_STATUM";
        public const string KeySerpent = "MALFOY_SERPENSORTIA";
        public const string KeyCabinet = "MALFOY_VANISHING_CABINET";
        public const string KeyPowder  = "MALFOY_DARKNESS_POWDER";
        public const string KeyFiend   = "MALFOY_FIENDFYRE";

        public override string Id => "MalfoyWand";
        public override string NameKey => "MALFOY_WAND_NAME";
        public override string DisplayName => Cfg.MalfoyWandName.Value;
        /// <summary>
        /// Unity's three-argument Color sets alpha to 1, so the tint is always fully opaque.
        /// </summary>
        public override Color Tint => new Color(0.72f, 0.82f, 0.74f);

        protected override System.Type KeepSpellType => null;

        /// <summary>
        /// A new dictionary is built on each call, so the phrase settings are read again every time
        /// and nothing is cached here.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            return new System.Collections.Generic.Dictionary<string, string>
            {
                { KeyEverte,  Cfg.MalfoyEvertePhrase.Value },
                { KeySerpent, Cfg.MalfoySerpentPhrase.Value },
                { KeyCabinet, Cfg.MalfoyCabinetPhrase.Value },
                { KeyPowder,  Cfg.MalfoyPowderPhrase.Value },
                { KeyFiend,   Cfg.MalfoyFiendPhrase.Value },
            };
        }

        public override System.Collections.Generic.Dictionary<string, string> SpellAbout()
        {
            return new System.Collections.Generic.Dictionary<string, string>
            {
                { KeyEverte,  "Send what you aim at spinning backward. Objects shatter when they slam into a wall." },
                { KeySerpent, "A snake bursts from your wand and hunts the nearest monster for 10 seconds." },
                { KeyCabinet, "Place two cabinets. Anyone who steps into one comes out of the other." },
                { KeyPowder,  "Black smoke fills the area: everyone else inside is blinded, and monsters lose track of you." },
                { KeyFiend,   "A huge serpent of fire sweeps ahead, burning everything, then chases whoever is closest. You included." },
            };
        }

        /// <summary>
        /// Walks the preferred prefab names in order and returns the first prefab that exists and
        /// whose NetworkPuppetWandProp holds a VoiceSpell, because Setup fills a voice spell. A
        /// missing prefab, a missing prop or a prop holding another spell type skips to the next
        /// name. When no name qualifies, it falls back to the catalog's WandWith lookup for
        /// PushSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            string[] prefer = { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" };
            foreach (string p in prefer)
            {
                GameObject g = catalog.PrefabNamed(p);
                if (g == null) continue;
                NetworkPuppetWandProp prop = g.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return g;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // anySpell is the last-resort donor for every spell below. A null result aborts the
            // wand before any component is added to the template.
            SpellData anySpell = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (anySpell == null) { Plugin.Log.LogError("Malfoy Wand: couldn't find any of the game's spells to base it on."); return false; }
            // impact only lends its impactEvent. Everte, Serpensortia and Fiendfyre take it when
            // impact exists and its event is not null. Vanishing Cabinet and Darkness Powder keep
            // whatever their own clone carries.
            SpellData impact = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // Each spell follows the same order: add the component, clone a donor with display
            // name, key, configured charges, recharge and a last argument of 1f, strip visuals,
            // optionally swap events, then assign the data to the component and register it under
            // the component's type.
            MalfoyEverteSpell ev = tpl.AddComponent<MalfoyEverteSpell>();
            // When neither listed name yields data, the ?? falls back to anySpell, so Clone is not
            // handed null from this line. The same fallback is used for each spell below.
            SpellData evSrc = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST") ?? anySpell;
            SpellData ed = SpellDataStore.StripVisuals(SpellDataStore.Clone(evSrc, "Everte Statum", KeyEverte, Cfg.MalfoyEverteCharges.Value, Cfg.MalfoyEverteRecharge.Value, 1f));
            if (impact != null && !impact.impactEvent.IsNull) ed.impactEvent = impact.impactEvent;
            ev.spellData = ed;
            SpellDataStore.Set(typeof(MalfoyEverteSpell), ed);

            MalfoySerpentSpell sp = tpl.AddComponent<MalfoySerpentSpell>();
            SpellData spSrc = c.Data("SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST") ?? anySpell;
            SpellData sd = SpellDataStore.StripVisuals(SpellDataStore.Clone(spSrc, "Serpensortia", KeySerpent, Cfg.MalfoySerpentCharges.Value, Cfg.MalfoySerpentRecharge.Value, 1f));
            if (impact != null && !impact.impactEvent.IsNull) sd.impactEvent = impact.impactEvent;
            sp.spellData = sd;
            SpellDataStore.Set(typeof(MalfoySerpentSpell), sd);

            MalfoyCabinetSpell ca = tpl.AddComponent<MalfoyCabinetSpell>();
            SpellData caSrc = c.Data("SPELL_ARC_BLINK", "SPELL_TEL_TELE_LOCK") ?? anySpell;
            SpellData cd = SpellDataStore.StripVisuals(SpellDataStore.Clone(caSrc, "Vanishing Cabinet", KeyCabinet, Cfg.MalfoyCabinetCharges.Value, Cfg.MalfoyCabinetRecharge.Value, 1f));
            ca.spellData = cd;
            SpellDataStore.Set(typeof(MalfoyCabinetSpell), cd);

            MalfoyPowderSpell pw = tpl.AddComponent<MalfoyPowderSpell>();
            SpellData pwSrc = c.Data("SPELL_ILU_SCOUT", "SPELL_BAS_TEMPEST") ?? anySpell;
            SpellData pd = SpellDataStore.StripVisuals(SpellDataStore.Clone(pwSrc, "Darkness Powder", KeyPowder, Cfg.MalfoyPowderCharges.Value, Cfg.MalfoyPowderRecharge.Value, 1f));
            pw.spellData = pd;
            SpellDataStore.Set(typeof(MalfoyPowderSpell), pd);

            MalfoyFiendSpell fi = tpl.AddComponent<MalfoyFiendSpell>();
            SpellData fiSrc = c.Data("SPELL_FIR_MINE", "SPELL_BAS_TEMPEST") ?? anySpell;
            SpellData fid = SpellDataStore.StripVisuals(SpellDataStore.Clone(fiSrc, "Fiendfyre", KeyFiend, Cfg.MalfoyFiendCharges.Value, Cfg.MalfoyFiendRecharge.Value, 1f));
            if (impact != null && !impact.impactEvent.IsNull) fid.impactEvent = impact.impactEvent;
            // Fiendfyre also takes the Aegis spell's cast event as its customEvent, but only when
            // that spell is found and its cast event is set. Otherwise customEvent stays as
            // cloned.
            SpellData aegisDonor = c.Data("SPELL_BLS_AEGIS");
            if (aegisDonor != null && !aegisDonor.castEvent.IsNull) fid.customEvent = aegisDonor.castEvent;
            fi.spellData = fid;
            // Fiendfyre's secret-word flag comes from settings. It is the only Malfoy spell whose
            // isSecret is set here.
            fi.isSecret = Cfg.MalfoyFiendSecret.Value;
            SpellDataStore.Set(typeof(MalfoyFiendSpell), fid);

            // The array order is Everte, Serpensortia, Cabinet, Powder, Fiendfyre, the same order
            // as the keys in Phrases and SpellAbout. Returning true is the success counterpart of
            // the false return above.
            voice.spells = new Spell[] { ev, sp, ca, pw, fi };
            return true;
        }
    }

    // Mayuri (Bleach). Five spells: Ashisogi Jizo (a short sweep of a blade that numbs whatever it cuts),
    // Bomb Doll (a little doll that walks to the nearest monster and explodes), Liquid Body (melt into a
    // puddle: hidden, unhurt, faster, and impossible to lock onto), Superhuman Drug (a green cloud that
    // slows time), Golden Jizo (a gas beast, secret word).

    internal sealed class MayuriWandDef : CustomWand
    {
        public const string KeyJizo   = "MAYURI_ASHISOGI_JIZO";
        public const string KeyDoll   = "MAYURI_BOMB_DOLL";
        public const string KeyLiquid = "MAYURI_LIQUID_BODY";
        public const string KeyDrug   = "MAYURI_SUPERHUMAN_DRUG";
        public const string KeyBeast  = "MAYURI_GOLDEN_JIZO";

        public override string Id => "MayuriWand";
        public override string NameKey => "MAYURI_WAND_NAME";
        public override string DisplayName => Cfg.MayuriWandName.Value;
        public override Color Tint => new Color(0.85f, 0.95f, 0.7f);
        /// <summary>
        /// Series is set here and for Mereoleona, while Malfoy and Megumi keep the base class
        /// value.
        /// </summary>
        public override string Series => "Bleach";

        protected override System.Type KeepSpellType => null;

        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            return new System.Collections.Generic.Dictionary<string, string>
            {
                { KeyJizo,   Cfg.MayuriJizoPhrase.Value },
                { KeyDoll,   Cfg.MayuriDollPhrase.Value },
                { KeyLiquid, Cfg.MayuriLiquidPhrase.Value },
                { KeyDrug,   Cfg.MayuriDrugPhrase.Value },
                { KeyBeast,  Cfg.MayuriBeastPhrase.Value },
            };
        }

        public override System.Collections.Generic.Dictionary<string, string> SpellAbout()
        {
            return new System.Collections.Generic.Dictionary<string, string>
            {
                { KeyJizo,   "A short sweep of a poisoned blade: monsters it cuts are paralyzed for a while." },
                { KeyDoll,   "A little doll with a lit fuse walks to the nearest monster and explodes." },
                { KeyLiquid, "Melt into a puddle: hidden, unhurt, faster, and monsters lose track of you." },
                { KeyDrug,   "A green cloud around you where monsters move in slow motion." },
                { KeyBeast,  "A huge golden poison beast breathes a cloud of poison gas ahead of it." },
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Same search as Malfoy's, but the elements wand is tried first.
            string[] prefer = { "PropWandOfElements", "PropWandOfTelekinesis", "PropWandOfBasics" };
            foreach (string p in prefer)
            {
                GameObject g = catalog.PrefabNamed(p);
                if (g == null) continue;
                NetworkPuppetWandProp prop = g.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return g;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        /// <summary>
        /// Wraps the per-spell steps that Malfoy and Megumi write out inline: add component T,
        /// clone and strip the donor, copy impact's impactEvent when impact is non-null and its
        /// event is set, assign the data, then register it under typeof(T). Passing null for impact
        /// leaves the cloned impact event untouched. The component is returned so Setup can adjust
        /// it further.
        /// </summary>
        private static T Add<T>(GameObject tpl, SpellData src, string name, string key, int charges, float recharge, SpellData impact) where T : Spell
        {
            T s = tpl.AddComponent<T>();
            SpellData d = SpellDataStore.StripVisuals(SpellDataStore.Clone(src, name, key, charges, recharge, 1f));
            if (impact != null && !impact.impactEvent.IsNull) d.impactEvent = impact.impactEvent;
            s.spellData = d;
            SpellDataStore.Set(typeof(T), d);
            return s;
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            SpellData anySpell = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (anySpell == null) { Plugin.Log.LogError("Mayuri Wand: couldn't find any of the game's spells to base it on."); return false; }
            // There are two impact donors. impact, which lists the fire mine first, goes to Bomb
            // Doll. impact2, which lists Tele Blast first, goes to Ashisogi Jizo. Liquid Body,
            // Superhuman Drug and Golden Jizo pass null and keep their cloned impact event.
            SpellData impact = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            SpellData impact2 = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            MayuriJizoSpell j = Add<MayuriJizoSpell>(tpl, c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST") ?? anySpell, "Ashisogi Jizo", KeyJizo, Cfg.MayuriJizoCharges.Value, Cfg.MayuriJizoRecharge.Value, impact2);
            MayuriDollSpell d = Add<MayuriDollSpell>(tpl, c.Data("SPELL_FIR_MINE", "SPELL_ARC_GRAB_ANA") ?? anySpell, "Bomb Doll", KeyDoll, Cfg.MayuriDollCharges.Value, Cfg.MayuriDollRecharge.Value, impact);
            MayuriLiquidSpell l = Add<MayuriLiquidSpell>(tpl, c.Data("SPELL_ILU_SCOUT", "SPELL_ARC_BLINK") ?? anySpell, "Liquid Body", KeyLiquid, Cfg.MayuriLiquidCharges.Value, Cfg.MayuriLiquidRecharge.Value, null);
            MayuriDrugSpell dr = Add<MayuriDrugSpell>(tpl, c.Data("SPELL_BAS_TEMPEST", "SPELL_ILU_SCOUT") ?? anySpell, "Superhuman Drug", KeyDrug, Cfg.MayuriDrugCharges.Value, Cfg.MayuriDrugRecharge.Value, null);
            MayuriBeastSpell b = Add<MayuriBeastSpell>(tpl, c.Data("SPELL_BAS_TEMPEST", "SPELL_FIR_MINE") ?? anySpell, "Golden Jizo", KeyBeast, Cfg.MayuriBeastCharges.Value, Cfg.MayuriBeastRecharge.Value, null);
            // Malfoy and Megumi put the Aegis cast event into customEvent. Golden Jizo instead
            // gets it as its own castEvent, patched on the data that Add has already assigned to
            // the component.
            SpellData aegisDonor = c.Data("SPELL_BLS_AEGIS");
            if (aegisDonor != null && !aegisDonor.castEvent.IsNull) b.spellData.castEvent = aegisDonor.castEvent;
            // Golden Jizo's secret-word flag comes from settings. It is the only Mayuri spell
            // whose isSecret is set.
            b.isSecret = Cfg.MayuriBeastSecret.Value;
            // This order matches the key order in Phrases and SpellAbout.
            voice.spells = new Spell[] { j, d, l, dr, b };
            return true;
        }
    }

    // Megumi (Jujutsu Kaisen). Five spells: Divine Dogs (white and black shadow wolves that hunt), Summon
    // Bird (a giant shadow bird that strikes with lightning), Summon Elephant (a giant shadow elephant with
    // a trunk blast), Shadow Garden (Domain Expansion: a sea of shadow you can sink into while shadow beasts
    // maul every monster inside), Divine General (a giant shadow general that attacks everyone and adapts
    // to whatever hurts it).

    internal sealed class MegumiWandDef : CustomWand
    {
        public const string KeyDogs     = "MEGUMI_DIVINE_DOGS";
        public const string KeyBird     = "MEGUMI_SUMMON_BIRD";
        public const string KeyElephant = "MEGUMI_SUMMON_ELEPHANT";
        public const string KeyGarden   = "MEGUMI_SHADOW_GARDEN";
        public const string KeyGeneral  = "MEGUMI_DIVINE_GENERAL";

        public override string Id => "MegumiWand";
        public override string NameKey => "MEGUMI_WAND_NAME";
        public override string DisplayName => Cfg.MegumiWandName.Value;
        public override Color Tint => new Color(0.24f, 0.20f, 0.36f);

        protected override System.Type KeepSpellType => null;

        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            return new System.Collections.Generic.Dictionary<string, string>
            {
                { KeyDogs,     Cfg.MegumiDogsPhrase.Value },
                { KeyBird,     Cfg.MegumiBirdPhrase.Value },
                { KeyElephant, Cfg.MegumiElephantPhrase.Value },
                { KeyGarden,   Cfg.MegumiGardenPhrase.Value },
                { KeyGeneral,  Cfg.MegumiGeneralPhrase.Value },
            };
        }

        public override System.Collections.Generic.Dictionary<string, string> SpellAbout()
        {
            return new System.Collections.Generic.Dictionary<string, string>
            {
                { KeyDogs,     "A white and a black shadow wolf rise up and hunt down the nearest monsters." },
                { KeyBird,     "A giant shadow bird circles above you and dive-bombs monsters with lightning." },
                { KeyElephant, "A huge shadow elephant drops onto where you aim, then blasts monsters with its trunk." },
                { KeyGarden,   "Domain Expansion: the floor floods with shadow. Crouch to sink into it; shadow beasts maul every monster inside." },
                { KeyGeneral,  "A giant shadow general that attacks everyone, you included, and adapts to whatever hurts it." },
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Tries the illusions wand, then minor arcanes, then basics, with the same VoiceSpell
            // check and PushSpell fallback as the other wands.
            string[] prefer = { "PropWandOfIllusions", "PropWandOfMinorArcanes", "PropWandOfBasics" };
            foreach (string p in prefer)
            {
                GameObject g = catalog.PrefabNamed(p);
                if (g == null) continue;
                NetworkPuppetWandProp prop = g.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return g;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // The fallback list starts with the two names the Divine Dogs donor uses, so the other
            // wands' fallback names come into play only when those are absent.
            SpellData anySpell = c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (anySpell == null) { Plugin.Log.LogError("Megumi Wand: couldn't find any of the game's spells to base it on."); return false; }
            // impact's impactEvent goes to all five Megumi spells, unlike Malfoy, where two spells
            // skip it. aegisDonor is looked up once here and used only for Divine General.
            SpellData impact = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            SpellData aegisDonor = c.Data("SPELL_BLS_AEGIS");

            MegumiDivineDogsSpell dg = tpl.AddComponent<MegumiDivineDogsSpell>();
            SpellData dgSrc = c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA") ?? anySpell;
            SpellData dd = SpellDataStore.StripVisuals(SpellDataStore.Clone(dgSrc, "Divine Dogs", KeyDogs, Cfg.MegumiDogsCharges.Value, Cfg.MegumiDogsRecharge.Value, 1f));
            if (impact != null && !impact.impactEvent.IsNull) dd.impactEvent = impact.impactEvent;
            dg.spellData = dd;
            SpellDataStore.Set(typeof(MegumiDivineDogsSpell), dd);

            MegumiSummonBirdSpell bd = tpl.AddComponent<MegumiSummonBirdSpell>();
            // SPELL_BAS_UPDOG appears only here, as Summon Bird's second choice before the shared
            // fallback.
            SpellData bdSrc = c.Data("SPELL_ARC_LUX_ANA", "SPELL_BAS_UPDOG") ?? anySpell;
            SpellData bdd = SpellDataStore.StripVisuals(SpellDataStore.Clone(bdSrc, "Summon Bird", KeyBird, Cfg.MegumiBirdCharges.Value, Cfg.MegumiBirdRecharge.Value, 1f));
            if (impact != null && !impact.impactEvent.IsNull) bdd.impactEvent = impact.impactEvent;
            bd.spellData = bdd;
            SpellDataStore.Set(typeof(MegumiSummonBirdSpell), bdd);

            MegumiSummonElephantSpell em = tpl.AddComponent<MegumiSummonElephantSpell>();
            SpellData emSrc = c.Data("SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_BLAST") ?? anySpell;
            SpellData emd = SpellDataStore.StripVisuals(SpellDataStore.Clone(emSrc, "Summon Elephant", KeyElephant, Cfg.MegumiElephantCharges.Value, Cfg.MegumiElephantRecharge.Value, 1f));
            if (impact != null && !impact.impactEvent.IsNull) emd.impactEvent = impact.impactEvent;
            em.spellData = emd;
            SpellDataStore.Set(typeof(MegumiSummonElephantSpell), emd);

            MegumiShadowGardenSpell gd = tpl.AddComponent<MegumiShadowGardenSpell>();
            SpellData gdSrc = c.Data("SPELL_ILU_SCOUT", "SPELL_TEL_TELE_LOCK") ?? anySpell;
            // The display name given to Clone differs from the short key. The key, not this name,
            // is what Phrases and SpellAbout look up.
            SpellData gdd = SpellDataStore.StripVisuals(SpellDataStore.Clone(gdSrc, "Domain Expansion: Chimera Shadow Garden", KeyGarden, Cfg.MegumiGardenCharges.Value, Cfg.MegumiGardenRecharge.Value, 1f));
            if (impact != null && !impact.impactEvent.IsNull) gdd.impactEvent = impact.impactEvent;
            gd.spellData = gdd;
            // Shadow Garden and Divine General both read their secret flag from settings. They are
            // the only Megumi spells that set isSecret.
            gd.isSecret = Cfg.MegumiGardenSecret.Value;
            SpellDataStore.Set(typeof(MegumiShadowGardenSpell), gdd);

            MegumiDivineGeneralSpell dv = tpl.AddComponent<MegumiDivineGeneralSpell>();
            SpellData dvSrc = c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK") ?? anySpell;
            SpellData dvd = SpellDataStore.StripVisuals(SpellDataStore.Clone(dvSrc, "Divine General", KeyGeneral, Cfg.MegumiGeneralCharges.Value, Cfg.MegumiGeneralRecharge.Value, 1f));
            if (impact != null && !impact.impactEvent.IsNull) dvd.impactEvent = impact.impactEvent;
            // Divine General gets the Aegis cast event as customEvent only when the donor is found
            // and the event is set, the same rule as Malfoy's Fiendfyre.
            if (aegisDonor != null && !aegisDonor.castEvent.IsNull) dvd.customEvent = aegisDonor.castEvent;
            dv.spellData = dvd;
            dv.isSecret = Cfg.MegumiGeneralSecret.Value;
            SpellDataStore.Set(typeof(MegumiDivineGeneralSpell), dvd);

            // The array order is Dogs, Bird, Elephant, Garden, General, the same order as the key
            // lists above.
            voice.spells = new Spell[] { dg, bd, em, gd, dv };
            return true;
        }
    }
}
