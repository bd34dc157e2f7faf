/*
 * Builds a four-spell voice wand from a copy of a game wand. PickBase chooses the prefab, and
 * Setup adds Body Slam, Gunk Shot, Trick Room and Fly components to it. Each component gets its
 * own SpellData, cloned from a game spell looked up by id or, failing that, from a shared basis.
 * Each clone takes its name and key from this class and its charges and recharge from config, and
 * is registered with SpellDataStore under its spell type. Gunk Shot's animations and events are
 * also reworked, with the acid spell's data kept in Poke2Sounds.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using YAPYAP;
using UnityEngine;
using FMODUnity;
using UnityEngine.VFX;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    internal sealed class Pokeyman2WandDef : CustomWand
    {
        /// <summary>
        /// These keys link the configured voice phrases in Phrases to the SpellData cloned for each
        /// spell.
        /// </summary>
        public const string KeyBodySlam = "POKE2_BODY_SLAM";
        public const string KeyGunkShot = "POKE2_GUNK_SHOT";
        public const string KeyTrickRoom = "POKE2_TRICK_ROOM";
        public const string KeyFly = "POKE2_FLY";

        public override string Id { get { return "Pokeyman2Wand"; } }
        public override string NameKey { get { return "POKE2_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.Poke2WandName.Value; } }
        public override Color Tint { get { return new Color(0.32f, 0.62f, 1f, 1f); } } // sky blue

        protected override Type KeepSpellType { get { return null; } } // nothing carries over

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyBodySlam, Cfg.BodySlamPhrase.Value },
                { KeyGunkShot, Cfg.GunkShotPhrase.Value },
                { KeyTrickRoom, Cfg.TrickRoomPhrase.Value },
                { KeyFly, Cfg.FlyPhrase.Value },
            };
        }

        /// <summary>
        /// The candidate order here is "PropWandOfTelekinesis", "PropWandOfBasics", then
        /// "PropWandOfFire". The first one whose prop holds a VoiceSpell wins; otherwise any
        /// catalog wand with a PushSpell is used.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            string[] bases = { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfFire" };
            foreach (string from in bases)
            {
                GameObject prefab = catalog.PrefabNamed(from);
                if (prefab == null)
                {
                    continue;
                }
                NetworkPuppetWandProp prop = prefab.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell)
                {
                    return prefab;
                }
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // A false return happens before any component is added. Every later "?? basis" relies
            // on this check to get a non-null source to clone.
            SpellData basis = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (basis == null)
            {
                Plugin.Log.LogError("Pokeyman2: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // --- Body Slam
            Poke2BodySlamSpell slam = tpl.AddComponent<Poke2BodySlamSpell>();
            // Body Slam prefers the fire balls or updog data and only falls back to basis when
            // neither is found.
            SpellData dSlam = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_BALLS", "SPELL_BAS_UPDOG") ?? basis,
                "Body Slam", KeyBodySlam, Cfg.BodySlamCharges.Value, Cfg.BodySlamRecharge.Value, 1f));
            slam.spellData = dSlam;
            SpellDataStore.Set(typeof(Poke2BodySlamSpell), dSlam);

            // --- Gunk Shot
            Poke2GunkShotSpell shot = tpl.AddComponent<Poke2GunkShotSpell>();
            SpellData dShot = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2", "SPELL_TEL_TELE_BLAST") ?? basis,
                "Gunk Shot", KeyGunkShot, Cfg.GunkCharges.Value, Cfg.GunkRecharge.Value, 1f));
            // Gunk Shot casts without a looping animation. If the cloned data had no cast
            // animation either, Small is set so the cast still plays one.
            dShot.castingLoopAnimationType = CastingLoopAnimationType.None;
            if (dShot.castingAnimationType == CastingAnimationType.None)
            {
                dShot.castingAnimationType = CastingAnimationType.Small;
            }
            // When the acid spell exists, its data is cloned whole into Poke2Sounds.Piss with 1
            // charge, and the shot's own start, loop and end events are cleared. Without it, the
            // shot keeps whatever events its clone carried.
            SpellData acid = c.Data("SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2");
            if (acid != null)
            {
                Poke2Sounds.Piss = SpellDataStore.Clone(acid, "Gunk Shot sounds", "MOD_GUNK_SOUNDS", 1, 1f, 0f);
                dShot.startEvent = default(EventReference);
                dShot.loopEvent = default(EventReference);
                dShot.endEvent = default(EventReference);
            }
            shot.spellData = dShot;
            SpellDataStore.Set(typeof(Poke2GunkShotSpell), dShot);

            // --- Trick Room
            Poke2TrickRoomSpell room = tpl.AddComponent<Poke2TrickRoomSpell>();
            // Trick Room draws on the lock or astral eyes data.
            SpellData dRoom = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ARC_ASTRAL_EYES") ?? basis,
                "Trick Room", KeyTrickRoom, Cfg.TrickRoomCharges.Value, Cfg.TrickRoomRecharge.Value, 1f));
            room.spellData = dRoom;
            SpellDataStore.Set(typeof(Poke2TrickRoomSpell), dRoom);

            // --- Fly
            Poke2FlySpell fly = tpl.AddComponent<Poke2FlySpell>();
            SpellData dFly = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG") ?? basis,
                "Fly", KeyFly, Cfg.FlyCharges.Value, Cfg.FlyRecharge.Value, 1f));
            fly.spellData = dFly;
            // Whether Fly is a secret spell is read from config.
            fly.isSecret = Cfg.FlySecret.Value;
            SpellDataStore.Set(typeof(Poke2FlySpell), dFly);

            // The array order (slam, shot, room, fly) is the order the wand lists its spells.
            voice.spells = new Spell[] { slam, shot, room, fly };
            return true;
        }
    }
}
