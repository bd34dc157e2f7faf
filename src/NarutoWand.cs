/*
 * Defines four wand types built on CustomWand. Each one supplies an id, a name key, a display name
 * read from config, a tint, a map from spell keys to spoken phrases, a base prefab and a Setup
 * step. PickBase walks a fixed list of prefab names and takes the first whose
 * NetworkPuppetWandProp holds a VoiceSpell; if none does, it falls back to the catalog's
 * push-spell wand. Setup resolves game SpellData through the catalog with fallbacks and passes
 * each result through SpellDataStore.Clone and StripVisuals. It then copies chosen sound events
 * over and assigns the data to a component added to the template. It also registers that data
 * under the component's type and finally replaces voice.spells. Setup returns false before
 * touching the template when no template spell can be found.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Naruto Wand: five voice spells that reuse YAPYAP's own built-in spell sounds,
    // so they don't need any new assets.
    internal sealed class NarutoWandDef : CustomWand
    {
        /// <summary>
        /// Each key links a phrase in Phrases to the SpellData that Setup clones for it, so both
        /// sides always use the same constant.
        /// </summary>
        public const string KeyRasengan = "NARUTO_RASENGAN";
        public const string KeyShadowClone = "NARUTO_SHADOW_CLONE";
        public const string KeySage = "NARUTO_SAGE_MODE";
        public const string KeyRaijin = "NARUTO_FLYING_RAIJIN";
        public const string KeyReaper = "NARUTO_REAPER_DEATH_SEAL";

        public override string Id { get { return "NarutoWand"; } }
        public override string NameKey { get { return "NARUTO_WAND_NAME"; } }
        /// <summary>
        /// The value is read from config each time the property is read; it is not cached.
        /// </summary>
        public override string DisplayName { get { return Cfg.NarutoWandName.Value; } }
        /// <summary>
        /// Unity's three-argument Color sets alpha to 1, and the channels run from 0 to 1, so this
        /// is full red with 0.62 green and 0.22 blue.
        /// </summary>
        public override Color Tint { get { return new Color(1f, 0.62f, 0.22f); } }

        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so the key constants must
            // stay distinct. Only keys are checked, so two spells may share the same phrase text.
            var p = new Dictionary<string, string>();
            p.Add(KeyRasengan, Cfg.RasenganPhrase.Value);
            p.Add(KeyShadowClone, Cfg.ShadowClonePhrase.Value);
            p.Add(KeyRaijin, Cfg.RaijinPhrase.Value);
            p.Add(KeyReaper, Cfg.ReaperPhrase.Value);
            p.Add(KeySage, Cfg.SagePhrase.Value);
            return p;
        }

        /// <summary>
        /// Trace: if PropWandOfIllusions is absent, PrefabNamed gives null and the loop moves on. A
        /// prefab that exists but whose prop holds a non-voice spell is skipped too. So if only
        /// PropWandOfBasics carries a VoiceSpell, that prefab is returned.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            // Preferred base wands, in order; the first one with a voice spell wins.
            string[] tops = { "PropWandOfIllusions", "PropWandOfTelekinesis", "PropWandOfBasics" };
            foreach (var n in tops)
            {
                var go = catalog.PrefabNamed(n);
                if (go == null) continue;
                var p = go.GetComponent<NetworkPuppetWandProp>();
                if (p != null && p.Spell is VoiceSpell) return go;
            }
            // Worst case, any wand with a push spell on it.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Template to copy from: Telekinetic Blast, or the first of these the game has.
            SpellData tpln = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            // The method returns false here before any component is added, so a failed lookup
            // leaves the template as it was.
            if (tpln == null)
            {
                Plugin.Log.LogError("Naruto Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // All four components are added first; each gets its SpellData assigned further down.
            var rasengan = tpl.AddComponent<NarutoRasenganSpell>();
            var clone = tpl.AddComponent<NarutoShadowCloneSpell>();
            var raijin = tpl.AddComponent<NarutoRaijinSpell>();
            var reaper = tpl.AddComponent<NarutoReaperSpell>();

            // Rasengan's source is Telekinetic Blast when the game has it; otherwise it is
            // whichever spell tpln resolved to, for example SPELL_BAS_VENTO.
            var baseSd = c.Data("SPELL_TEL_TELE_BLAST") ?? tpln;
            SpellData rsd = SpellDataStore.StripVisuals(SpellDataStore.Clone(baseSd, "Rasengan", KeyRasengan, Cfg.RasenganCharges.Value, Cfg.RasenganRecharge.Value, 0.5f));
            // Shadow Clone tries the decoy spell, then SPELL_TEL_TELE_FLOAT, and falls back to
            // baseSd.
            SpellData csd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILL_DECOY", "SPELL_TEL_TELE_FLOAT") ?? baseSd, "Shadow Clone Jutsu", KeyShadowClone, Cfg.ShadowCloneCharges.Value, Cfg.ShadowCloneRecharge.Value));
            // Shadow Clone Jutsu borrows the decoy spell's cast sound when the game has one.
            SpellData dopSd = GameParts.DecoyPrefab != null
                ? c.Spell<AIDecoySpell>()?.SpellData : null;
            // The decoy cast sound replaces csd's only when GameParts.DecoyPrefab is set, an
            // AIDecoySpell is found and its castEvent is set; otherwise csd keeps its source's
            // cast sound.
            if (dopSd != null && !dopSd.castEvent.IsNull) csd.castEvent = dopSd.castEvent;
            // Flying Raijin falls back to tpln rather than baseSd when Blink is missing.
            SpellData rfsd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_BLINK") ?? tpln, "Flying Raijin", KeyRaijin, Cfg.RaijinCharges.Value, Cfg.RaijinRecharge.Value, 0.5f));
            SpellData rsd2 = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_BLS_AEGIS") ?? tpln, "Reaper Death Seal", KeyReaper, Cfg.ReaperCharges.Value, Cfg.ReaperRecharge.Value));
            // Only impactEvent is replaced here, and only when baseSd has one, so an unset event
            // never overwrites the Reaper's own.
            if (!baseSd.impactEvent.IsNull) rsd2.impactEvent = baseSd.impactEvent;

            rasengan.spellData = rsd;
            clone.spellData = csd;
            raijin.spellData = rfsd;
            reaper.spellData = rsd2;
            // Among the Naruto spells, only the Reaper and Sage Mode take their isSecret flag from
            // config.
            reaper.isSecret = Cfg.ReaperSecret.Value;
            SpellDataStore.Set(typeof(NarutoRasenganSpell), rsd);
            SpellDataStore.Set(typeof(NarutoShadowCloneSpell), csd);
            SpellDataStore.Set(typeof(NarutoRaijinSpell), rfsd);
            SpellDataStore.Set(typeof(NarutoReaperSpell), rsd2);

            // Sage Mode's source order is Aegis, then SPELL_ARC_LUX_ANA, then baseSd.
            var sage = tpl.AddComponent<NarutoSageModeSpell>();
            SpellData ssd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_ARC_LUX_ANA") ?? baseSd, "Sage Mode", KeySage, Cfg.SageCharges.Value, Cfg.SageRecharge.Value));
            SpellData recipe = c.Data("SPELL_BLS_AEGIS");
            // The Aegis cast sound goes into customEvent only when Aegis exists. If Sage fell back
            // to LUX_ANA or baseSd, its customEvent is whatever the clone already held.
            if (recipe != null && !recipe.castEvent.IsNull) ssd.customEvent = recipe.castEvent;
            sage.spellData = ssd;
            sage.isSecret = Cfg.SageSecret.Value;
            SpellDataStore.Set(typeof(NarutoSageModeSpell), ssd);

            // A new array replaces whatever spells voice carried from the base wand; its order
            // matches the order of keys in Phrases.
            voice.spells = new Spell[] { rasengan, clone, raijin, reaper, sage };
            return true;
        }
    }

    // Nen Wand: four voice spells that reuse the game's own spell sounds.
    internal sealed class NenWandDef : CustomWand
    {
        /// <summary>
        /// Each key pairs a phrase in Phrases with the SpellData built for it in Setup.
        /// </summary>
        public const string KeyBungee = "NEN_BUNGEE_GUM";
        public const string KeyGodspeed = "NEN_GODSPEED";
        public const string KeySpiritual = "NEN_SPIRITUAL_MESSAGE";
        public const string KeyGuanyin = "NEN_GUANYIN_BODHISATTVA";

        public override string Id { get { return "NenWand"; } }
        public override string NameKey { get { return "NEN_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.NenWandName.Value; } }
        public override Color Tint { get { return new Color(0.95f, 0.5f, 0.82f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyBungee, Cfg.BungeePhrase.Value);
            p.Add(KeyGodspeed, Cfg.GodspeedPhrase.Value);
            p.Add(KeySpiritual, Cfg.SpiritualPhrase.Value);
            p.Add(KeyGuanyin, Cfg.GuanyinPhrase.Value);
            return p;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The same first-match search as the Naruto wand, over a different list, with the
            // push-spell wand as the last resort.
            string[] tops = { "PropWandOfElements", "PropWandOfBlessed", "PropWandOfMinorArcanes", "PropWandOfBasics" };
            foreach (var n in tops)
            {
                var go = catalog.PrefabNamed(n);
                if (go == null) continue;
                var p = go.GetComponent<NetworkPuppetWandProp>();
                if (p != null && p.Spell is VoiceSpell) return go;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // The template check matches the other wands: false is returned before any component
            // is added.
            SpellData tpln = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (tpln == null)
            {
                Plugin.Log.LogError("Nen Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // baseSd supplies the impact sound for all three spells below and is their last-resort
            // source.
            SpellData baseSd = c.Data("SPELL_TEL_TELE_BLAST") ?? tpln;
            // Spiritual Message is not added here; it is built inside the try block further down,
            // so a failure there cannot stop these three.
            var bungee = tpl.AddComponent<NenBungeeGumSpell>();
            var godspeed = tpl.AddComponent<NenGodspeedSpell>();
            var guanyin = tpl.AddComponent<NenGuanyinSpell>();

            // Bungee Gum's source is SPELL_ARC_GRAB_ANA, falling back to baseSd.
            SpellData bsd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_GRAB_ANA") ?? baseSd, "Bungee Gum", KeyBungee, Cfg.BungeeCharges.Value, Cfg.BungeeRecharge.Value, 0.5f));
            // Each impact copy is guarded by IsNull, so an unset event in baseSd leaves the
            // clone's own event in place.
            if (!baseSd.impactEvent.IsNull) bsd.impactEvent = baseSd.impactEvent;
            SpellData gsd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_LEGS", "SPELL_ARC_BLINK") ?? baseSd, "Godspeed", KeyGodspeed, Cfg.GodspeedCharges.Value, Cfg.GodspeedRecharge.Value));
            if (!baseSd.impactEvent.IsNull) gsd.impactEvent = baseSd.impactEvent;
            // Guanyin's source chain is Aegis, then Tele Lock, then baseSd.
            SpellData gysd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK") ?? baseSd, "100-Type Guanyin Bodhisattva", KeyGuanyin, Cfg.GuanyinCharges.Value, Cfg.GuanyinRecharge.Value));
            if (!baseSd.impactEvent.IsNull) gysd.impactEvent = baseSd.impactEvent;
            SpellData cast = c.Data("SPELL_BLS_AEGIS");
            // customEvent takes Aegis's cast sound only when Aegis exists, even if the clone came
            // from Tele Lock or baseSd.
            if (cast != null && !cast.castEvent.IsNull) gysd.customEvent = cast.castEvent;

            bungee.spellData = bsd;
            godspeed.spellData = gsd;
            guanyin.spellData = gysd;
            guanyin.isSecret = Cfg.GuanyinSecret.Value;
            SpellDataStore.Set(typeof(NenBungeeGumSpell), bsd);
            SpellDataStore.Set(typeof(NenGodspeedSpell), gsd);
            SpellDataStore.Set(typeof(NenGuanyinSpell), gysd);

            // The list starts with the two spells already set up. Spiritual Message is appended
            // only if its block completes, and Guanyin always goes last. A failure there therefore
            // leaves three spells: bungee, godspeed, guanyin.
            var order = new List<Spell> { bungee, godspeed };
            try
            {
                // A line renderer already on the template is reused rather than replaced, and this
                // warning records that it is shared.
                if (tpl.GetComponent<LineRenderer>() != null)
                    Plugin.Log.LogWarning("Nen Wand: the base wand already has a line renderer; Spiritual Message will share it.");
                var beam = tpl.GetComponent<LineRenderer>() ?? tpl.AddComponent<LineRenderer>();
                // The renderer starts disabled and with no points.
                beam.enabled = false;
                beam.positionCount = 0;
                var msg = tpl.AddComponent<NenSpiritualMessageSpell>();
                msg.lineRenderer = beam;
                // Clamp keeps the duration between 5 and 600: a setting of 2 becomes 5, 900
                // becomes 600, and 30 stays 30.
                msg.lineDuration = Mathf.Clamp(Cfg.SpiritualDuration.Value, 5f, 600f);
                // Donor chain: GameParts.GuidanceDonor's SpellData when that donor is set, else
                // SPELL_ARC_LUX_ANA, else baseSd.
                SpellData donor = GameParts.GuidanceDonor != null
                    ? ((Spell)GameParts.GuidanceDonor).SpellData : null;
                if (donor == null) donor = c.Data("SPELL_ARC_LUX_ANA") ?? baseSd;
                SpellData ssd = SpellDataStore.StripVisuals(SpellDataStore.Clone(donor, "Spiritual Message", KeySpiritual, Cfg.SpiritualCharges.Value, Cfg.SpiritualRecharge.Value));
                msg.spellData = ssd;
                SpellDataStore.Set(typeof(NenSpiritualMessageSpell), ssd);
                // This line is reached only after the data is assigned and registered; any
                // exception above skips it and goes to the catch block.
                order.Add(msg);
            }
            catch (Exception e)
            {
                // The other parts of this wand still work if this one doesn't.
                Plugin.Log.LogError("Nen Wand: Spiritual Message couldn't be set up: " + e);
            }
            // Guanyin is added after the try block, so it is always on the wand.
            order.Add(guanyin);

            voice.spells = order.ToArray();
            return true;
        }
    }

    // Orochimaru Wand: four voice spells that reuse the game's own spell sounds.
    internal sealed class OrochimaruWandDef : CustomWand
    {
        public const string KeyShadowSnakes = "OROCHI_SHADOW_SNAKES";
        public const string KeyKusanagi = "OROCHI_KUSANAGI";
        public const string KeyHeavenCurse = "OROCHI_HEAVEN_CURSE";
        public const string KeyGiantSnake = "OROCHI_GIANT_SNAKE";

        public override string Id { get { return "OrochimaruWand"; } }
        public override string NameKey { get { return "OROCHI_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.OrochimaruWandName.Value; } }
        public override Color Tint { get { return new Color(0.6f, 0.75f, 0.45f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyShadowSnakes, Cfg.ShadowSnakesPhrase.Value);
            p.Add(KeyKusanagi, Cfg.KusanagiPhrase.Value);
            p.Add(KeyHeavenCurse, Cfg.HeavenCursePhrase.Value);
            p.Add(KeyGiantSnake, Cfg.GiantSnakePhrase.Value);
            return p;
        }

        /// <summary>
        /// These descriptions are fixed English text, not read from config, keyed by the same
        /// constants as Phrases.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyShadowSnakes, "Snakes shoot from your sleeves, poison what you aim at and drag it over to you.");
            p.Add(KeyKusanagi, "A long blade shoots out of your mouth and stabs what you aim at, far away.");
            p.Add(KeyHeavenCurse, "Bite a player for a big damage and speed boost, or a monster to fill it with bursts of pain.");
            p.Add(KeyGiantSnake, "A giant snake bursts out of the ground where you aim and crushes monsters for a while.");
            return p;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The search starts with PropWandOfGrotesque, then falls back the same way as the
            // other wands.
            string[] tops = { "PropWandOfGrotesque", "PropWandOfIllusions", "PropWandOfBasics" };
            foreach (var n in tops)
            {
                var go = catalog.PrefabNamed(n);
                if (go == null) continue;
                var p = go.GetComponent<NetworkPuppetWandProp>();
                if (p != null && p.Spell is VoiceSpell) return go;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            SpellData tpln = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (tpln == null)
            {
                Plugin.Log.LogError("Orochimaru Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // Unlike the other wands, baseSd has no tpln fallback and may be null, which is why
            // every use below checks it. For example, if only SPELL_FIR_MINE exists, tpln is Mine
            // and baseSd is null.
            SpellData baseSd = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            // The cast lookup prefers Mine, then Blast; it is used only for the Giant Snake's
            // impact sound.
            SpellData cast = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");

            var snakes = tpl.AddComponent<OrochimaruShadowSnakesSpell>();
            // Shadow Snakes' source is SPELL_ARC_GRAB_ANA, then Blast, then tpln.
            SpellData snsd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST") ?? tpln, "Striking Shadow Snakes", KeyShadowSnakes, Cfg.ShadowSnakesCharges.Value, Cfg.ShadowSnakesRecharge.Value, 0.5f));
            if (baseSd != null && !baseSd.impactEvent.IsNull) snsd.impactEvent = baseSd.impactEvent;
            snakes.spellData = snsd;
            SpellDataStore.Set(typeof(OrochimaruShadowSnakesSpell), snsd);

            var kusanagi = tpl.AddComponent<OrochimaruKusanagiSpell>();
            // Kusanagi gets no sound overrides; it keeps the events of its Blast, Vento or tpln
            // source.
            SpellData ksd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? tpln, "Sword of Kusanagi", KeyKusanagi, Cfg.KusanagiCharges.Value, Cfg.KusanagiRecharge.Value, 0.5f));
            kusanagi.spellData = ksd;
            SpellDataStore.Set(typeof(OrochimaruKusanagiSpell), ksd);

            var heaven = tpl.AddComponent<OrochimaruHeavenCurseSpell>();
            // Curse Mark's source chain has three names before the tpln fallback.
            SpellData arsd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_GRS_FISH_YUK", "SPELL_ILU_SHRINK", "SPELL_TEL_TELE_LOCK") ?? tpln, "Curse Mark of Heaven", KeyHeavenCurse, Cfg.HeavenCurseCharges.Value, Cfg.HeavenCurseRecharge.Value));
            if (baseSd != null && !baseSd.impactEvent.IsNull) arsd.impactEvent = baseSd.impactEvent;
            SpellData crist = c.Data("SPELL_BLS_AEGIS");
            // customEvent takes Aegis's cast sound only when Aegis exists.
            if (crist != null && !crist.castEvent.IsNull) arsd.customEvent = crist.castEvent;
            heaven.spellData = arsd;
            SpellDataStore.Set(typeof(OrochimaruHeavenCurseSpell), arsd);

            var snake = tpl.AddComponent<OrochimaruGiantSnakeSpell>();
            // Giant Snake's source is SPELL_BAS_TEMPEST, then SPELL_ILU_ECHO_ME, then tpln.
            SpellData bsd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_ILU_ECHO_ME") ?? tpln, "Summoning: Giant Snake", KeyGiantSnake, Cfg.GiantSnakeCharges.Value, Cfg.GiantSnakeRecharge.Value));
            // Trace with only Mine present: cast is Mine and baseSd is null, so cmd is Mine,
            // impactEvent comes from Mine and the next line is skipped.
            SpellData cmd = cast ?? baseSd;
            if (cmd != null && !cmd.impactEvent.IsNull) bsd.impactEvent = cmd.impactEvent;
            // When baseSd is set, its impact sound also becomes customEvent, so the snake can
            // carry impact sounds from two different spells.
            if (baseSd != null && !baseSd.impactEvent.IsNull) bsd.customEvent = baseSd.impactEvent;
            snake.spellData = bsd;
            SpellDataStore.Set(typeof(OrochimaruGiantSnakeSpell), bsd);

            // The four spells are in the same order as their keys in Phrases.
            voice.spells = new Spell[] { snakes, kusanagi, heaven, snake };
            return true;
        }
    }

    // Obito Wand: four voice spells that reuse the game's own spell sounds.
    internal sealed class ObitoWandDef : CustomWand
    {
        /// <summary>
        /// Each key pairs a phrase with its SpellData and its SpellAbout text.
        /// </summary>
        public const string KeyKamui = "OBITO_KAMUI";
        public const string KeyWarp = "OBITO_WARP";
        public const string KeyIzanagi = "OBITO_IZANAGI";
        public const string KeyTenTails = "OBITO_TEN_TAILS";

        public override string Id { get { return "ObitoWand"; } }
        public override string NameKey { get { return "OBITO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.ObitoWandName.Value; } }
        public override Color Tint { get { return new Color(0.5f, 0.34f, 0.66f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyKamui, Cfg.ObitoKamuiPhrase.Value);
            p.Add(KeyWarp, Cfg.ObitoWarpPhrase.Value);
            p.Add(KeyIzanagi, Cfg.ObitoIzanagiPhrase.Value);
            p.Add(KeyTenTails, Cfg.ObitoTenTailsPhrase.Value);
            return p;
        }

        /// <summary>
        /// Fixed description text per spell, keyed by the same constants as Phrases.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyKamui, "Turn intangible for a while: nothing can hurt you, monsters lose interest and you walk through them.");
            p.Add(KeyWarp, "Vanish into a swirl and reappear where you aim.");
            p.Add(KeyIzanagi, "For a few minutes, a death is undone: you're healed and pulled back along your steps.");
            p.Add(KeyTenTails, "Black orbs float behind you and block hits from behind. Say it again to fire one.");
            return p;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            string[] tops =
            {
                "PropWandOfAstral", "PropWandOfIllusions",
                "PropWandOfMinorArcanes", "PropWandOfBasics"
            };
            // The search tries PropWandOfAstral first, then the usual first-match rule and
            // push-spell fallback.
            foreach (var n in tops)
            {
                var go = catalog.PrefabNamed(n);
                if (go == null) continue;
                var p = go.GetComponent<NetworkPuppetWandProp>();
                if (p != null && p.Spell is VoiceSpell) return go;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Fallback template for when the preferred spells are missing.
            SpellData tpln = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            // The method returns false before any component is added when none of the three names
            // resolves.
            if (tpln == null)
            {
                Plugin.Log.LogError("Obito Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // blast is used only as the Ten-Tails source.
            SpellData blast = c.Data("SPELL_TEL_TELE_BLAST") ?? tpln;
            // blink is the Warp source and the cast-sound donor for Kamui and Izanagi; it falls
            // back to tpln.
            SpellData blink = c.Data("SPELL_ARC_BLINK", "SPELL_ARC_SWAP") ?? tpln;
            // Vanish sound for Kamui and the Ten-Tails: the first of these the game
            // has, otherwise Blink's.
            string[] vanishE = { "SPELL_ARC_ASTRAL_EYES", "SPELL_ILU_POOF", "SPELL_ARC_LUX_ANA" };
            // This lookup passes a string array rather than separate names; if none of the three
            // exists, blink is used.
            SpellData vanish = c.Data(vanishE) ?? blink;
            // Izanagi's source chain is Revive, then Aegis, then SPELL_BLS_MERCI, then tpln.
            SpellData revive = c.Data("SPELL_BLS_REVIVE", "SPELL_BLS_AEGIS", "SPELL_BLS_MERCI") ?? tpln;

            var kamui = tpl.AddComponent<ObitoKamuiSpell>();
            SpellData ksd = SpellDataStore.StripVisuals(SpellDataStore.Clone(vanish, "Kamui", KeyKamui, Cfg.ObitoKamuiCharges.Value, Cfg.ObitoKamuiRecharge.Value));
            // Blink's cast sound fills startEvent only when the Kamui clone has none, so a start
            // sound from the source is kept.
            if (ksd.startEvent.IsNull && !blink.castEvent.IsNull) ksd.startEvent = blink.castEvent;
            kamui.spellData = ksd;
            SpellDataStore.Set(typeof(ObitoKamuiSpell), ksd);

            var warp = tpl.AddComponent<ObitoWarpSpell>();
            // Warp is cloned from blink directly, with no event changes.
            SpellData wsd = SpellDataStore.StripVisuals(SpellDataStore.Clone(blink, "Warp", KeyWarp, Cfg.ObitoWarpCharges.Value, Cfg.ObitoWarpRecharge.Value, 0.5f));
            warp.spellData = wsd;
            SpellDataStore.Set(typeof(ObitoWarpSpell), wsd);

            var izanagi = tpl.AddComponent<ObitoIzanagiSpell>();
            SpellData isd = SpellDataStore.StripVisuals(SpellDataStore.Clone(revive, "Izanagi", KeyIzanagi, Cfg.ObitoIzanagiCharges.Value, Cfg.ObitoIzanagiRecharge.Value));
            // Blink's cast sound fills customEvent only when the clone has none.
            if (isd.customEvent.IsNull && !blink.castEvent.IsNull) isd.customEvent = blink.castEvent;
            izanagi.spellData = isd;
            SpellDataStore.Set(typeof(ObitoIzanagiSpell), isd);

            var tails = tpl.AddComponent<ObitoTenTailsSpell>();
            SpellData tsd = SpellDataStore.StripVisuals(SpellDataStore.Clone(blast, "Ten-Tails Jinchuriki", KeyTenTails, Cfg.ObitoTenTailsCharges.Value, Cfg.ObitoTenTailsRecharge.Value, 0.6f));
            // The vanish spell's cast sound always replaces customEvent when it is set; when
            // vanish fell back to blink, that means Blink's cast sound.
            if (!vanish.castEvent.IsNull) tsd.customEvent = vanish.castEvent;
            tails.spellData = tsd;
            SpellDataStore.Set(typeof(ObitoTenTailsSpell), tsd);

            // Four spells, in the same order as their keys in Phrases.
            voice.spells = new Spell[] { kamui, warp, izanagi, tails};
            return true;
        }
    }

}
