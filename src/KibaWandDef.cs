/*
 * Defines a wand of four voice-triggered spells by filling the CustomWand hooks: identity, tint,
 * per-spell phrases and descriptions, a base prefab and a Setup step. Setup takes SpellData from
 * the game's catalog and clones it under each spell's key with the configured charges and
 * recharge. It swaps in sounds from other spells, registers each clone in SpellDataStore by spell
 * type and attaches one spell component per key to the template. It also fills the static
 * KibaSounds slots with sounds taken from catalog spells. The same four key constants tie together
 * the phrase entry, the description entry and the SpellData clone for each spell.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class KibaWandDef : CustomWand
    {
        /// <summary>
        /// Each key is shared by the phrase table, the description table and the SpellData clone
        /// made in Setup, and all four must differ, since a repeated key would make the dictionary
        /// initializers throw.
        /// </summary>
        public const string KeyFang = "KIBA_FANG_OVER_FANG";
        public const string KeyClone = "KIBA_MAN_BEAST_CLONE";
        public const string KeyMark = "KIBA_DYNAMIC_MARKING";
        public const string KeyWolf = "KIBA_TWO_HEADED_WOLF";

        public override string Id { get { return "KibaWand"; } }
        public override string NameKey { get { return "KIBA_WAND_NAME"; } }
        /// <summary>
        /// Read from config each time the property is read, not stored on the wand.
        /// </summary>
        public override string DisplayName { get { return Cfg.KibaWandName.Value; } }
        /// <summary>
        /// Unity Color channels run from 0 to 1, and an alpha of 1 makes the tint fully opaque.
        /// </summary>
        public override Color Tint { get { return new Color(0.82f, 0.50f, 0.30f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Builds a new dictionary on each call, so it holds the config phrases as they stand at
        /// that moment.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyFang, Cfg.KibaFangPhrase.Value },
                { KeyClone, Cfg.KibaClonePhrase.Value },
                { KeyMark, Cfg.KibaMarkPhrase.Value },
                { KeyWolf, Cfg.KibaWolfPhrase.Value }
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyFang, "You and your hound spin into two drills and slam into what you aim at, hitting it again and again." },
                { KeyClone, "Your hound turns into a copy of you and fights at your side." },
                { KeyMark, "Your hound marks what you aim at, the dog way. Everyone sees it through walls for a while." },
                { KeyWolf, "You and your hound fuse into a giant two-headed wolf and drill through everything in your path." }
            };
        }

        // the first of these wands that carries a voice spell is the base
        protected override GameObject PickBase(Catalog catalog)
        {
            // Tried in this order. For example, with no Grotesque prefab and an Illusions prefab
            // whose wand spell is a VoiceSpell, Illusions is returned and Basics is never looked
            // at.
            string[] names = { "PropWandOfGrotesque", "PropWandOfIllusions", "PropWandOfBasics" };
            for (int i = 0; i < names.Length; i++)
            {
                GameObject candidate = catalog.PrefabNamed(names[i]);
                if (candidate == null)
                {
                    continue;
                }
                NetworkPuppetWandProp wand = candidate.GetComponent<NetworkPuppetWandProp>();
                // A prefab without the wand component, or whose spell is not a VoiceSpell, is
                // skipped just like a missing one.
                if (wand != null && wand.Spell is VoiceSpell)
                {
                    return candidate;
                }
            }
            // Reached only when none of the three names qualifies; the catalog is then asked for a
            // wand carrying a PushSpell.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // each spell copies the shape of a catalog spell
            SpellData host = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE" });
            // Null here means the catalog gave nothing for any of the three names, so Setup
            // reports false before adding any component to tpl.
            if (host == null)
            {
                Plugin.Log.LogError("Kiba Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // the spell's own one-hit shape, for its impact sound
            SpellData fire = c.Data(new string[] { "SPELL_TEL_TELE_BLAST" }) ?? host;
            // fire falls back to host, which is non-null past the check above, so fire is never
            // null; that is why later lines read fire.impactEvent with no null check. spin may be
            // null, and each use of it carries its own fallback.
            SpellData spin = c.Data(new string[] { "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO" });

            // the dog's marking sounds come from the piss spell when the
            // catalog carries it
            SpellData piss = c.Data(new string[] { "SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2" });
            // When neither name is found, KibaSounds.Piss keeps whatever it held, and the marking
            // spell below falls back to fire's shape.
            if (piss != null)
            {
                // Stored apart from the marking spell's data, which loses its start, loop and end
                // sounds further down.
                KibaSounds.Piss = SpellDataStore.Clone(piss, "Dynamic Marking sounds",
                    "MOD_KIBA_PISS_SOUNDS", 1, 1f, 0f);
            }

            // Takes the loop sound of the first listed spell that exists and has one. For example,
            // with no TEMPEST data but a TELE_FLOAT whose loop is set, TELE_FLOAT's loop is kept
            // and the search stops. If no name qualifies, DrillLoop is left unchanged.
            foreach (string name in new string[] { "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_FLOAT", "SPELL_ARC_GRAB_ANA", "SPELL_FIR_TONGUE" })
            {
                SpellData host2 = c.Data(new string[] { name });
                if (host2 != null && !host2.loopEvent.IsNull)
                {
                    KibaSounds.DrillLoop = host2.loopEvent;
                    break;
                }
            }
            // Assigned without an IsNull check, so Hit holds an empty event when fire has no
            // impact sound.
            KibaSounds.Hit = fire.impactEvent;

            KibaFangSpell fang = tpl.AddComponent<KibaFangSpell>();
            // The Fang takes its shape from TEMPEST or VENTO data when either was found, and from
            // fire otherwise.
            SpellData fangData = SpellDataStore.StripVisuals(SpellDataStore.Clone(spin ?? fire,
                "Fang Over Fang", KeyFang, Cfg.KibaFangCharges.Value,
                Cfg.KibaFangRecharge.Value, 0.5f));
            // the casting shape's own cast loop would play over the Fang's
            // drill loop
            NoLoopSounds(fangData);
            // Replaces the clone's impact sound only when fire has one, so an empty event never
            // overwrites it.
            if (!fire.impactEvent.IsNull)
            {
                fangData.impactEvent = fire.impactEvent;
            }
            fang.spellData = fangData;
            // Registers the data under the component's type, in addition to setting it on the
            // component itself.
            SpellDataStore.Set(typeof(KibaFangSpell), fangData);

            KibaCloneSpell clone = tpl.AddComponent<KibaCloneSpell>();
            // Shaped from the decoy spell, then TELE_FLOAT, then fire.
            SpellData cloneData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new string[] { "SPELL_ILL_DECOY", "SPELL_TEL_TELE_FLOAT" }) ?? fire, "Man Beast Clone", KeyClone, Cfg.KibaCloneCharges.Value,
                Cfg.KibaCloneRecharge.Value, 1f));
            // the clone's summon sound is the decoy spell's cast sound
            SpellData summon = GameParts.DecoyPrefab != null
                ? c.Spell<AIDecoySpell>(null, false)?.SpellData : null;
            // summon is null when the game has no decoy prefab or the catalog has no AIDecoySpell;
            // the clone then keeps the cast sound of its source data.
            if (summon != null && !summon.castEvent.IsNull)
            {
                cloneData.castEvent = summon.castEvent;
            }
            // Runs after the cast sound is set. It clears only the start, loop and end sounds, so
            // the decoy cast sound survives.
            NoLoopSounds(cloneData);
            if (!fire.impactEvent.IsNull)
            {
                cloneData.impactEvent = fire.impactEvent;
            }
            clone.spellData = cloneData;
            SpellDataStore.Set(typeof(KibaCloneSpell), cloneData);

            KibaMarkSpell mark = tpl.AddComponent<KibaMarkSpell>();
            SpellData markData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                piss ?? fire, "Dynamic Marking", KeyMark, Cfg.KibaMarkCharges.Value,
                Cfg.KibaMarkRecharge.Value, 1f));
            NoLoopSounds(markData);
            // Forced to the Default casting loop, whatever the source spell used.
            markData.castingLoopAnimationType = CastingLoopAnimationType.Default;
            // casting needs an animation slot to hold the spell
            if (markData.castingAnimationType == CastingAnimationType.NotCasting)
            {
                markData.castingAnimationType = CastingAnimationType.SitDown;
            }
            mark.spellData = markData;
            SpellDataStore.Set(typeof(KibaMarkSpell), markData);

            KibaWolfSpell wolf = tpl.AddComponent<KibaWolfSpell>();
            // Falls back through spin, then FIR_BALLS, then fire, so FIR_BALLS is used only when
            // neither TEMPEST nor VENTO was found.
            SpellData wolfData = SpellDataStore.StripVisuals(SpellDataStore.Clone(spin ?? c.Data(new string[] { "SPELL_FIR_BALLS" }) ?? fire,
                "Two-Headed Wolf", KeyWolf, Cfg.KibaWolfCharges.Value,
                Cfg.KibaWolfRecharge.Value, 1f));
            NoLoopSounds(wolfData);
            if (!fire.impactEvent.IsNull)
            {
                wolfData.impactEvent = fire.impactEvent;
            }
            wolf.spellData = wolfData;
            SpellDataStore.Set(typeof(KibaWolfSpell), wolfData);

            // Replaces the voice spell's array with exactly these four components, in the order
            // they were added to tpl above.
            voice.spells = new Spell[] { fang, clone, mark, wolf };
            return true;
        }

        /// <summary>
        /// Leaves castEvent and impactEvent untouched, so callers can set those before or after
        /// this call.
        /// </summary>
        private static void NoLoopSounds(SpellData d)
        {
            d.startEvent = default(EventReference);
            d.loopEvent = default(EventReference);
            d.endEvent = default(EventReference);
        }
    }
}
