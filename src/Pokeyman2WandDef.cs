/*
 * Defines a four-spell voice wand. PickBase copies the first voice-casting prop among telekinesis,
 * basics and fire, else a push-spell wand. Phrases maps each spell key to its configured phrase;
 * this wand does not override SpellAbout. Setup clones a game SpellData per spell with configured
 * charges and recharge, stores it on the component and in SpellDataStore under the spell type, and
 * assigns the components to the VoiceSpell. Gunk Shot gets extra handling: its animations are
 * adjusted, and the spit spell's sounds are cloned into Poke2Sounds.Piss while the clone's own
 * cues are cleared.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Pokeyman2 WAND 🔵: Body Slam, Gunk Shot, Trick Room and Fly on a copy of a native
    // voice-casting wand. Same def pattern as the Pookachee wand (PookacheeWand.cs).


    // Its own wand copy with the four clones and their phrases; everything else as with
    // the Pookachee wand.
    internal sealed class Pokeyman2WandDef : CustomWand
    {
        public override string Id { get { return "Pokeyman2Wand"; } }
        public override string NameKey { get { return "POKE2_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.Poke2WandName.Value; } }
        public override Color Tint { get { return new Color(0.32f, 0.62f, 1f, 1f); } }
        protected override System.Type KeepSpellType { get { return null; } }

        // The spellPhrase overrides.
        public const string KeyBodySlam = "POKE2_BODY_SLAM";
        public const string KeyGunkShot = "POKE2_GUNK_SHOT";
        public const string KeyTrickRoom = "POKE2_TRICK_ROOM";
        public const string KeyFly = "POKE2_FLY";

        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d.Add(KeyBodySlam, Cfg.BodySlamPhrase.Value);
            d.Add(KeyGunkShot, Cfg.GunkShotPhrase.Value);
            d.Add(KeyTrickRoom, Cfg.TrickRoomPhrase.Value);
            d.Add(KeyFly, Cfg.FlyPhrase.Value);
            return d;
        }

        // Voice-casting wand base, with a push wand as fallback.
        protected override GameObject PickBase(Catalog catalog)
        {
            foreach (var c in new[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfFire" })
            {
                var p = catalog.PrefabNamed(c);
                if (p == null) continue;
                var prop = p.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is YAPYAP.VoiceSpell) return p;
            }
            return catalog.WandWith<YAPYAP.PushSpell>();
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // src must resolve or Setup logs and returns false before any component is added.
            var src = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (src == null) { Plugin.Log.LogError("Pokeyman2: couldn't find any of the game's spells to base it on."); return false; }
            Poke2BodySlamSpell bodySlam = tpl.AddComponent<Poke2BodySlamSpell>();
            SpellData bodySlamData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_BALLS", "SPELL_BAS_UPDOG") ?? src, "Body Slam", KeyBodySlam, Cfg.BodySlamCharges.Value, Cfg.BodySlamRecharge.Value, 1f));
            bodySlam.spellData = bodySlamData;
            SpellDataStore.Set(typeof(Poke2BodySlamSpell), bodySlamData);
            Poke2GunkShotSpell gunkShot = tpl.AddComponent<Poke2GunkShotSpell>();
            SpellData gunkShotData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2", "SPELL_TEL_TELE_BLAST") ?? src, "Gunk Shot", KeyGunkShot, Cfg.GunkCharges.Value, Cfg.GunkRecharge.Value, 1f));
            // The looping cast animation is turned off. A clone whose source has NoCasting is
            // given the right-hand cast, so the clone never keeps NoCasting.
            gunkShotData.castingLoopAnimationType = YAPYAP.CastingLoopAnimationType.NoAnimation;
            if (gunkShotData.castingAnimationType == YAPYAP.CastingAnimationType.NoCasting) gunkShotData.castingAnimationType = YAPYAP.CastingAnimationType.RightHand;
            // The spit spell's sounds are kept aside; the clone's own start/loop/end cues are muted.
            var spit = c.Data("SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2");
            // When no spit spell is found, Poke2Sounds.Piss is not set here and the clone keeps
            // the start, loop and end cues it was cloned with.
            if (spit != null)
            {
                // This second clone is not passed through StripVisuals or put on any component. It
                // has its own key and 1 in the charges slot.
                Poke2Sounds.Piss = SpellDataStore.Clone(
                    spit, "Gunk Shot sounds", "MOD_GUNK_SOUNDS", 1, 1f, 0f);
                // default(EventReference) is an empty reference, which the IsNull checks used
                // elsewhere treat as absent.
                gunkShotData.startEvent = default(FMODUnity.EventReference);
                gunkShotData.loopEvent = default(FMODUnity.EventReference);
                gunkShotData.endEvent = default(FMODUnity.EventReference);
            }
            gunkShot.spellData = gunkShotData;
            SpellDataStore.Set(typeof(Poke2GunkShotSpell), gunkShotData);
            Poke2TrickRoomSpell trickRoom = tpl.AddComponent<Poke2TrickRoomSpell>();
            SpellData trickRoomData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ARC_ASTRAL_EYES") ?? src, "Trick Room", KeyTrickRoom, Cfg.TrickRoomCharges.Value, Cfg.TrickRoomRecharge.Value, 1f));
            trickRoom.spellData = trickRoomData;
            SpellDataStore.Set(typeof(Poke2TrickRoomSpell), trickRoomData);
            Poke2FlySpell fly = tpl.AddComponent<Poke2FlySpell>();
            SpellData flyData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG") ?? src, "Fly", KeyFly, Cfg.FlyCharges.Value, Cfg.FlyRecharge.Value, 1f));
            fly.spellData = flyData;
            // Fly's secret flag is read from config; the other three spells do not set it in this
            // method.
            fly.isSecret = Cfg.FlySecret.Value;
            SpellDataStore.Set(typeof(Poke2FlySpell), flyData);

            // The array order is the order of spells on the copied VoiceSpell.
            voice.spells = new YAPYAP.Spell[] { bodySlam, gunkShot, trickRoom, fly };
            return true;
        }
    }
}
