/*
 * Builds the Jogo wand. PickBase takes the fire or basics wand when its prop holds a VoiceSpell.
 * Setup adds four spell components, clones game spell data for each, registers it by type and
 * installs them as the voice spell's list. baseline is required and is every spell's last
 * fallback; burst and thud look up the two fire spells in opposite preference. Fire Tornado is
 * handled apart: when the tempest data has a projectile, it clones that network prefab and
 * recolours it and the four effect prefabs red, restoring the donor projectile if anything throws.
 * Impact sounds fall back between donor events and GameParts.ExplosionSfx.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class JogoWandDef : CustomWand
    {
        public override string Id { get { return "JogoWand"; } }
        public override string NameKey { get { return "JOGO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.JogoWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.45f, 0.15f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        public const string KeyInsects = "JOGO_EMBER_INSECTS";
        public const string KeyVolcano = "JOGO_VOLCANO_ERUPTION";
        public const string KeyTornado = "JOGO_FIRE_TORNADO";
        public const string KeyDomain = "JOGO_DOMAIN";

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyInsects, Cfg.JogoInsectsPhrase.Value },
                { KeyVolcano, Cfg.JogoVolcanoPhrase.Value },
                { KeyTornado, Cfg.JogoTornadoPhrase.Value },
                { KeyDomain, Cfg.JogoDomainPhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyInsects, "Fiery insects swarm out, hunt down monsters and explode on them." },
                { KeyVolcano, "A volcano bursts out of the ground under the monster you aim at." },
                { KeyTornado, "A tornado on fire wanders about, sucking things up and burning them." },
                { KeyDomain, "Domain Expansion: everyone around you is trapped inside a volcano." },
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Takes the first of these prefabs whose prop holds a VoiceSpell, else a wand carrying
            // PushSpell.
            foreach (string name in new[] { "PropWandOfFire", "PropWandOfBasics" })
            {
                GameObject p = catalog.PrefabNamed(name);
                if (p == null) continue;
                NetworkPuppetWandProp pr = p.GetComponent<NetworkPuppetWandProp>();
                if (pr != null && pr.Spell is VoiceSpell) return p;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // If this lookup yields null, Setup logs an error and returns false before any
            // component is added.
            SpellData baseline = c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            if (baseline == null)
            {
                Plugin.Log.LogError("Jogo Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // burst prefers the mine and thud prefers the fireballs. Either may be null, so each
            // use checks first.
            SpellData burst = c.Data("SPELL_FIR_MINE", "SPELL_FIR_BALLS");
            SpellData thud = c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE");

            JogoEmberInsectsSpell insects = tpl.AddComponent<JogoEmberInsectsSpell>();
            SpellData insectsData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                thud ?? baseline, "Ember Insects", KeyInsects, Cfg.JogoInsectsCharges.Value, Cfg.JogoInsectsRecharge.Value, 1f));
            // Insects take thud's impact sound, else the shared explosion sound. If both are
            // missing, the clone keeps baseline's sound.
            if (thud != null && !thud.impactEvent.IsNull) insectsData.impactEvent = thud.impactEvent;
            else if (!GameParts.ExplosionSfx.IsNull) insectsData.impactEvent = GameParts.ExplosionSfx;
            insects.spellData = insectsData;
            SpellDataStore.Set(typeof(JogoEmberInsectsSpell), insectsData);

            JogoVolcanoSpell volcano = tpl.AddComponent<JogoVolcanoSpell>();
            SpellData volcanoData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_TONGUE", "SPELL_FIR_MINE") ?? baseline, "Volcano Eruption", KeyVolcano, Cfg.JogoVolcanoCharges.Value, Cfg.JogoVolcanoRecharge.Value, 1f));
            // Volcano checks in the other order: the explosion sound first, then burst's impact.
            if (!GameParts.ExplosionSfx.IsNull) volcanoData.impactEvent = GameParts.ExplosionSfx;
            else if (burst != null && !burst.impactEvent.IsNull) volcanoData.impactEvent = burst.impactEvent;
            // Clearing the loop event leaves Volcano without its donor's looping sound.
            volcanoData.loopEvent = default(FMODUnity.EventReference);
            volcano.spellData = volcanoData;
            SpellDataStore.Set(typeof(JogoVolcanoSpell), volcanoData);

            // Three cases follow: no tempest data, tempest data without a projectile prefab, and
            // tempest data with one. The warning covers the first two.
            SpellData tempestData = c.Data("SPELL_BAS_TEMPEST");
            if (tempestData == null || tempestData.objectToSpawnPrefab == null)
                Plugin.Log.LogWarning("Jogo Wand: the game's tornado wasn't found; Fire Tornado will burn a column of fire where you aim instead.");
            JogoFireTornadoSpell tornado = tpl.AddComponent<JogoFireTornadoSpell>();
            // Unlike the other spells, this clone is not stripped up front, so the tornado's own
            // cast, spawn, impact and end effects stay unless replaced below.
            SpellData tornadoData = SpellDataStore.Clone(
                tempestData ?? baseline, "Fire Tornado", KeyTornado, Cfg.JogoTornadoCharges.Value, Cfg.JogoTornadoRecharge.Value, 1f);
            // With no tempest data, the clone comes from baseline, so it is stripped and its loop
            // cleared like the others. When the data exists but has no prefab, neither branch runs
            // and the clone stays as copied.
            if (tempestData == null)
            {
                SpellDataStore.StripVisuals(tornadoData);
                tornadoData.loopEvent = default(FMODUnity.EventReference);
            }
            else if (tempestData.objectToSpawnPrefab != null)
            {
                try
                {
                    // One material cache is shared by the projectile and all four effect copies.
                    // count and total accumulate across all of them for the log line.
                    Dictionary<Material, Material> cache = new Dictionary<Material, Material>();
                    int total = 0;
                    // Recolouring works on a clone named for this spell; the donor prefab is put
                    // on the data only if something throws.
                    GameObject projectile = Registry.CloneNetworkPrefab(tempestData.objectToSpawnPrefab, "JogoFireTornadoProjectile");
                    int count, graphs;
                    // count receives the number of recoloured parts and graphs the number of
                    // hidden effect graphs; these seed the running totals.
                    count = JogoRed.Recolor(projectile, cache, out graphs);
                    total += graphs;
                    tornadoData.objectToSpawnPrefab = projectile;
                    // Each effect prefab gets a red copy through the same cache, and RedCopy adds
                    // to count and total by reference.
                    tornadoData.castVFXPrefab = JogoRed.RedCopy(tempestData.castVFXPrefab, "JogoFireTornadoCastFx", cache, ref count, ref total);
                    tornadoData.spawnVFXPrefab = JogoRed.RedCopy(tempestData.spawnVFXPrefab, "JogoFireTornadoSpawnFx", cache, ref count, ref total);
                    tornadoData.impactVFXPrefab = JogoRed.RedCopy(tempestData.impactVFXPrefab, "JogoFireTornadoImpactFx", cache, ref count, ref total);
                    tornadoData.endVFXPrefab = JogoRed.RedCopy(tempestData.endVFXPrefab, "JogoFireTornadoEndFx", cache, ref count, ref total);
                    BaseProjectile bp = projectile.GetComponent<BaseProjectile>();
                    // Points the cloned projectile at the new data, so the spawned tornado carries
                    // Fire Tornado's settings rather than its donor's.
                    if (bp != null) bp.spellData = tornadoData;
                    // For example, 12 parts and 2 hidden graphs log "recoloured 12 effect parts
                    // red (2 effect graph(s) without reachable colours hidden; the flames stand
                    // in)." With total 0, the line just ends in a full stop.
                    Plugin.Log.LogInfo(string.Format("Fire Tornado: recoloured {0} effect parts red", count)
                        + (total > 0 ? string.Format(" ({0} effect graph(s) without reachable colours hidden; the flames stand in).", total) : "."));
                }
                catch (Exception e)
                {
                    // On any exception, the spell falls back to the donor's own projectile prefab
                    // and logs the exception message.
                    tornadoData.objectToSpawnPrefab = tempestData.objectToSpawnPrefab;
                    Plugin.Log.LogWarning("Fire Tornado: couldn't make a red tornado, using the wind wand's: " + e.Message);
                }
            }
            tornado.spellData = tornadoData;
            SpellDataStore.Set(typeof(JogoFireTornadoSpell), tornadoData);

            JogoDomainSpell domain = tpl.AddComponent<JogoDomainSpell>();
            // The domain reuses thud or baseline data under the Coffin of the Iron Mountain name,
            // which the Jujutsu wand also uses with a different key.
            SpellData domainData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                thud ?? baseline, "Coffin of the Iron Mountain", KeyDomain, Cfg.JogoDomainCharges.Value, Cfg.JogoDomainRecharge.Value, 1f));
            SpellData aegis = c.Data("SPELL_BLS_AEGIS");
            // Aegis's cast sound, when found, becomes the custom event, and the explosion sound,
            // when present, becomes the impact.
            if (aegis != null && !aegis.castEvent.IsNull) domainData.customEvent = aegis.castEvent;
            if (!GameParts.ExplosionSfx.IsNull) domainData.impactEvent = GameParts.ExplosionSfx;
            domain.spellData = domainData;
            // Only the domain's secret flag is read from Cfg.
            domain.isSecret = Cfg.JogoDomainSecret.Value;
            SpellDataStore.Set(typeof(JogoDomainSpell), domainData);

            // Replaces the voice spell's list with these four spells, in this order.
            voice.spells = new Spell[] { insects, volcano, tornado, domain };
            return true;
        }
    }
}
