/*
 * Registers a time-magic Black Clover wand with five spells. After a base wand prop with a
 * VoiceSpell is chosen, Setup picks one shared fallback donor. It then hands each spell to
 * CharmySetup.Add with its name, key, config charges and recharge, and a list of game spell keys
 * for that spell. Only Time Stop gets its secret flag from config. The five results become the
 * voice spell's spell list in a fixed order.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Julius Novachrono (Black Clover): a time-magic wand.
    // Spells:
    //   "Time Bomb"         — a clock face appears on what you aim at, ticks for a few
    //                         seconds, then explodes.
    //   "Chrono Stasis"     — freeze the monster you look at in time.
    //   "Time Acceleration" — everyone around you moves faster.
    //   "Chrono Anastasis"  — rewind the injuries of the teammate you look at (or your own).
    //   "Time Stop"         — time stands still for every monster around you.
    internal sealed class JuliusWandDef : CustomWand
    {
        public override string Id => "JuliusWand";
        public override string NameKey => "JULIUS_WAND_NAME";
        public override string DisplayName => Cfg.JuliusWandName.Value;
        public override Color Tint => new Color(1f, 0.92f, 0.7f, 1f);
        /// <summary>
        /// Groups this wand under the BlackClover series.
        /// </summary>
        public override string Series => "BlackClover";
        protected override System.Type KeepSpellType => null;

        public const string KeyBomb = "JULIUS_TIME_BOMB";
        public const string KeyStasis = "JULIUS_CHRONO_STASIS";
        public const string KeyAccel = "JULIUS_TIME_ACCELERATION";
        public const string KeyRewind = "JULIUS_CHRONO_ANASTASIS";
        public const string KeyStop = "JULIUS_TIME_STOP";

        /// <summary>
        /// Built from the current config values on each call; the keys are the same ones passed to
        /// CharmySetup.Add.
        /// </summary>
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyBomb, Cfg.JuliusBombPhrase.Value },
            { KeyStasis, Cfg.JuliusStasisPhrase.Value },
            { KeyAccel, Cfg.JuliusAccelPhrase.Value },
            { KeyRewind, Cfg.JuliusRewindPhrase.Value },
            { KeyStop, Cfg.JuliusStopPhrase.Value },
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyBomb, "A clock face appears on what you aim at, ticks for a few seconds and explodes." },
            { KeyStasis, "Freeze the monster you look at in time." },
            { KeyAccel, "Speed up time for every player around you: you all move faster." },
            { KeyRewind, "Rewind the injuries of the teammate you look at (or your own) to a few seconds ago." },
            { KeyStop, "Time stands still for every monster around you." },
        };

        /// <summary>
        /// The astral wand is tried first, then minor arcanes, then basics, each only if its wand
        /// prop carries a VoiceSpell; otherwise any wand with a PushSpell is used.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            foreach (var name in new[] { "PropWandOfAstral", "PropWandOfMinorArcanes", "PropWandOfBasics" })
            {
                var gop = catalog.PrefabNamed(name);
                if (gop == null) continue;
                var wp = gop.GetComponent<NetworkPuppetWandProp>();
                if (wp != null && wp.Spell is VoiceSpell) return gop;
            }
            return catalog.WandWith<PushSpell>();
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // tele is passed to every CharmySetup.Add call. If none of these four keys resolves,
            // Setup returns false and no spells are added.
            var tele = c.Data(new[] { "SPELL_TEL_TELE_LOCK", "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS" });
            if (tele == null)
            {
                Plugin.Log.LogError("Julius Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // Each call receives the template, the catalog, the shared tele data, the name, the
            // key, the charges and recharge from config, and a spell's own list of game spell
            // keys.
            var bomb = CharmySetup.Add<JuliusBombSpell>(tpl, c, tele,
                "Time Bomb", KeyBomb, Cfg.JuliusBombCharges.Value, Cfg.JuliusBombRecharge.Value,
                new[] { "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST" });
            var stasis = CharmySetup.Add<JuliusStasisSpell>(tpl, c, tele,
                "Chrono Stasis", KeyStasis, Cfg.JuliusStasisCharges.Value, Cfg.JuliusStasisRecharge.Value,
                new[] { "SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST" });
            var accel = CharmySetup.Add<JuliusAccelSpell>(tpl, c, tele,
                "Time Acceleration", KeyAccel, Cfg.JuliusAccelCharges.Value, Cfg.JuliusAccelRecharge.Value,
                new[] { "SPELL_FIR_LEGS", "SPELL_BLS_AEGIS" });
            var rewind = CharmySetup.Add<JuliusRewindSpell>(tpl, c, tele,
                "Chrono Anastasis", KeyRewind, Cfg.JuliusRewindCharges.Value, Cfg.JuliusRewindRecharge.Value,
                new[] { "SPELL_BLS_MERCI", "SPELL_BLS_AEGIS" });
            var stop = CharmySetup.Add<JuliusStopSpell>(tpl, c, tele,
                "Time Stop", KeyStop, Cfg.JuliusStopCharges.Value, Cfg.JuliusStopRecharge.Value,
                new[] { "SPELL_TEL_TELE_LOCK", "SPELL_BAS_TEMPEST" });
            // Only Time Stop's secret flag comes from config; the other four are left as
            // CharmySetup.Add returns them.
            stop.isSecret = Cfg.JuliusStopSecret.Value;

            // Replaces the voice spell's list with these five components, in this order.
            voice.spells = new Spell[] { bomb, stasis, accel, rewind, stop };
            return true;
        }
    }
}
