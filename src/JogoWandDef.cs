/*
 * Registers a volcano-themed custom wand with four spells. The wand's base prop is picked from the
 * game's own wand prefabs. Setup then attaches a component for each spell to that template and
 * gives it spell data cloned from one of the game's spells, with a new name, key, charge count and
 * recharge taken from config. Each spell's data is also stored in SpellDataStore under the spell's
 * type. Fire Tornado takes a networked copy of the game's tornado projectile and effect prefabs
 * and recolours it red; if that throws, it falls back to the game's tornado projectile.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Jogo: a volcano wand.
    // Spells:
    //   "Ember Insects"    — fiery insects swarm out, hunt down monsters and explode on them.
    //   "Volcano Eruption" — a volcano bursts out of the ground under the monster you aim at.
    //   "Fire Tornado"     — the game's tornado with its effects recoloured red.
    //   "Coffin of the Iron Mountain" — Domain Expansion: everyone around you is trapped inside a volcano.
    internal sealed class JogoWandDef : CustomWand
    {
        public override string Id => "JogoWand";
        public override string NameKey => "JOGO_WAND_NAME";
        public override string DisplayName => Cfg.JogoWandName.Value;
        public override Color Tint => new Color(1f, 0.45f, 0.15f, 1f);
        protected override System.Type KeepSpellType => null;

        /// <summary>
        /// Each key is used three ways: as the phrase key, as the description key and as the key
        /// argument to SpellDataStore.Clone. Renaming one must keep all three in step.
        /// </summary>
        public const string KeyInsects = "JOGO_EMBER_INSECTS";
        public const string KeyVolcano = "JOGO_VOLCANO_ERUPTION";
        public const string KeyTornado = "JOGO_FIRE_TORNADO";
        public const string KeyDomain = "JOGO_DOMAIN";

        /// <summary>
        /// Builds a new dictionary on every call from the current config values, so a changed
        /// phrase shows up the next time this is read.
        /// </summary>
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyInsects, Cfg.JogoInsectsPhrase.Value },
            { KeyVolcano, Cfg.JogoVolcanoPhrase.Value },
            { KeyTornado, Cfg.JogoTornadoPhrase.Value },
            { KeyDomain, Cfg.JogoDomainPhrase.Value },
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyInsects, "Fiery insects swarm out, hunt down monsters and explode on them." },
            { KeyVolcano, "A volcano bursts out of the ground under the monster you aim at." },
            { KeyTornado, "A tornado on fire wanders about, sucking things up and burning them." },
            { KeyDomain, "Domain Expansion: everyone around you is trapped inside a volcano." },
        };

        /// <summary>
        /// Only a prefab whose wand prop carries a VoiceSpell is accepted, because Setup is handed
        /// a VoiceSpell to fill. The fire wand is tried before the basics wand, then any wand with
        /// a PushSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            foreach (var name in new[] { "PropWandOfFire", "PropWandOfBasics" })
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
            // This is the fallback donor for every spell below. If none of these four keys
            // resolves, Setup returns false and no spells are attached.
            var push = c.Data(new[] { "SPELL_FIR_BALLS", "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });
            if (push == null)
            {
                Plugin.Log.LogError("Jogo Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // fire and igni list the same two keys in opposite order, so when both exist they can
            // resolve to different spells.
            var fire = c.Data(new[] { "SPELL_FIR_MINE", "SPELL_FIR_BALLS" });
            var igni = c.Data(new[] { "SPELL_FIR_BALLS", "SPELL_FIR_MINE" });

            // Ember Insects.
            var insect = tpl.AddComponent<JogoEmberInsectsSpell>();
            // Igni is preferred as the donor, with push when it is null; the donor's visuals are
            // stripped and only its data is kept.
            var iData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                igni ?? push, "Ember Insects", KeyInsects,
                Cfg.JogoInsectsCharges.Value, Cfg.JogoInsectsRecharge.Value));
            // The impact sound comes from igni when it has one, otherwise from the shared
            // explosion sound. If neither is present, the cloned sound stays.
            if (igni != null && !igni.impactEvent.IsNull) iData.impactEvent = igni.impactEvent;
            else if (!GameParts.ExplosionSfx.IsNull) iData.impactEvent = GameParts.ExplosionSfx;
            insect.spellData = iData;
            SpellDataStore.Set(typeof(JogoEmberInsectsSpell), iData);

            // Volcano Eruption.
            var volcano = tpl.AddComponent<JogoVolcanoSpell>();
            var tongue = c.Data(new[] { "SPELL_FIR_TONGUE", "SPELL_FIR_MINE" }) ?? push;
            var vData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                tongue, "Volcano Eruption", KeyVolcano, Cfg.JogoVolcanoCharges.Value, Cfg.JogoVolcanoRecharge.Value));
            // This is the reverse of the insects' order: the shared explosion sound wins and
            // fire's impact sound is the fallback.
            if (!GameParts.ExplosionSfx.IsNull) vData.impactEvent = GameParts.ExplosionSfx;
            else if (fire != null && !fire.impactEvent.IsNull) vData.impactEvent = fire.impactEvent;
            // Resets the loop sound cloned from the donor, so the eruption plays no looping sound.
            vData.loopEvent = default;
            volcano.spellData = vData;
            SpellDataStore.Set(typeof(JogoVolcanoSpell), vData);

            // Fire Tornado — the game's tornado with its effects recoloured red; if that
            // fails, the original tornado is used.
            var storm = c.Data(new[] { "SPELL_BAS_TEMPEST" });
            // This only warns. The spell is still built: with push data and no visuals when storm
            // is null, or with the unchanged tempest clone when only its prefab is missing.
            if (storm == null || storm.objectToSpawnPrefab == null)
                Plugin.Log.LogWarning("Jogo Wand: the game's tornado wasn't found; Fire Tornado will burn a column of fire where you aim instead.");
            var tornado = tpl.AddComponent<JogoFireTornadoSpell>();
            var tData = SpellDataStore.Clone(
                storm ?? push, "Fire Tornado", KeyTornado, Cfg.JogoTornadoCharges.Value, Cfg.JogoTornadoRecharge.Value);
            if (storm == null) { SpellDataStore.StripVisuals(tData); tData.loopEvent = default; }
            else if (storm.objectToSpawnPrefab != null)
            {
                try
                {
                    // One material map is passed to every recolour call, so all five prefabs share
                    // it. The two counters add up totals across those calls for the log line.
                    var materials = new Dictionary<Material, Material>();
                    int hidden = 0;
                    // The recolouring is done on a copy under a new name, not on the game's
                    // tempest projectile.
                    var p = Registry.CloneNetworkPrefab(storm.objectToSpawnPrefab, "JogoFireTornadoProjectile");
                    int recoloured = JogoRed.Recolor(p, materials, out int hiddenHere);
                    hidden += hiddenHere;
                    tData.objectToSpawnPrefab = p;
                    tData.castVFXPrefab = JogoRed.RedCopy(storm.castVFXPrefab, "JogoFireTornadoCastFx", materials, ref recoloured, ref hidden);
                    tData.spawnVFXPrefab = JogoRed.RedCopy(storm.spawnVFXPrefab, "JogoFireTornadoSpawnFx", materials, ref recoloured, ref hidden);
                    tData.impactVFXPrefab = JogoRed.RedCopy(storm.impactVFXPrefab, "JogoFireTornadoImpactFx", materials, ref recoloured, ref hidden);
                    tData.endVFXPrefab = JogoRed.RedCopy(storm.endVFXPrefab, "JogoFireTornadoEndFx", materials, ref recoloured, ref hidden);
                    // The copied projectile is pointed at the Fire Tornado data, so a spawned
                    // tornado carries this spell's name and charges rather than the tempest's.
                    var tp = p.GetComponent<BaseProjectile>();
                    if (tp != null) tp.spellData = tData;
                    // For example, 12 parts recoloured and 2 hidden logs "recoloured 12 effect
                    // parts red (2 effect graph(s) ... stand in)."; with 0 hidden the line just
                    // ends in a full stop.
                    Plugin.Log.LogInfo(string.Format("Fire Tornado: recoloured {0} effect parts red", recoloured)
                        + (hidden > 0
                            ? string.Format(" ({0} effect graph(s) without reachable colours hidden; the flames stand in).", hidden)
                            : "."));
                }
                catch (System.Exception ex)
                {
                    // Only the spawned projectile is reverted to the game's own. Any effect
                    // prefabs already swapped before the exception keep their red copies.
                    tData.objectToSpawnPrefab = storm.objectToSpawnPrefab;
                    Plugin.Log.LogWarning("Fire Tornado: couldn't make a red tornado, using the wind wand's: " + ex.Message);
                }
            }
            tornado.spellData = tData;
            SpellDataStore.Set(typeof(JogoFireTornadoSpell), tData);

            var domain = tpl.AddComponent<JogoDomainSpell>();
            var dData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                igni ?? push, "Coffin of the Iron Mountain", KeyDomain, Cfg.JogoDomainCharges.Value, Cfg.JogoDomainRecharge.Value));
            var cast = c.Data(new[] { "SPELL_BLS_AEGIS" });
            // The domain's custom event is the Aegis cast sound when that spell resolves and has
            // one.
            if (cast != null && !cast.castEvent.IsNull) dData.customEvent = cast.castEvent;
            if (!GameParts.ExplosionSfx.IsNull) dData.impactEvent = GameParts.ExplosionSfx;
            domain.spellData = dData;
            // Whether the domain is secret is set by config; the other three spells leave the flag
            // as the added component has it.
            domain.isSecret = Cfg.JogoDomainSecret.Value;
            SpellDataStore.Set(typeof(JogoDomainSpell), dData);

            // Replaces the voice spell's list with exactly these four components, in this order.
            voice.spells = new Spell[] { insect, volcano, tornado, domain };
            return true;
        }
    }
}
