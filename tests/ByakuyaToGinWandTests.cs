/*
 * Plays each wand from Byakuya to Gin through WandSession.Cast, which takes a wand id, the item
 * name to pick up, optional .cfg lines and then steps run in order in one session. In a step, the
 * text before the first '|' is typed input with ';' between lines, the next field is the spell it
 * should cast, and the rest are pieces of host output expected from it. The steps share one
 * session, so a monster killed or moved earlier stays that way, which is why the targets shift
 * from step to step.
 */
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Each wand taken from the dungeon loot, every spell said by its default phrase.</summary>
    public class ByakuyaToGinWandTests
    {
        // A potion of vigour raises the player's max health, so a heal has room to show.
        private const string Vigour = "/buy Potion of Vigour;/key 2;/use;/key 1";

        /// <summary>
        /// Byakurai must reach both front monsters, 55 each, and Bankai is checked on Crate 1
        /// breaking rather than on a monster.
        /// </summary>
        [Fact] public void Byakuya() => WandSession.Cast("Byakuya", "Byakuya Wand",
            "BEE YA KOO RAI|Byakurai|[damage] Monster 1 took 55 from Player|[damage] Monster 2 took 55 from Player",
            "SEN KAY|Senkei|[status] Monster 2 is locked in place",
            "SEN BON SAKURA|Senbonzakura|[damage] Monster 2 took 7 from Player",
            "OOT SOO SEMI|Utsusemi|[net] spawned PawnDecoy|[move] Player teleported to|[status] Player is hidden from monsters",
            "BAN KAI|Senbonzakura Kageyoshi|[kill] Crate 1 broke (by Player)");

        /// <summary>
        /// Hyorinmaru acts on two targets at once: 50 damage to Monster 1 and a lock on Monster 2.
        /// </summary>
        [Fact] public void Toshiro() => WandSession.Cast("Toshiro", "Toshiro Wand",
            "HYO RIN MARU|Hyorinmaru|[damage] Monster 1 took 50 from Player|[status] Monster 2 is locked in place",
            "ROKU EE HYO KET SOO|Rokui Hyoketsu|[status] Monster 1 is locked in place",
            "ICE PATH|Ice Path|[status] Player walk speed now 9",
            "HYO TEN HYAH KAH SO|Hyoten Hyakkaso|[status] Monster 2 is locked in place",
            "DAI GREN|Daiguren Hyorinmaru|[status] Monster 2 is locked in place");

        /// <summary>
        /// Tsukishiro takes 30 from Monster 1, so that monster is already hurt when Hakka no Togame
        /// kills it; the kill costs the caster a 3 s lock.
        /// </summary>
        [Fact] public void Rukia() => WandSession.Cast("Rukia", "Rukia Wand",
            "FIRST DANCE WHITE MOON|Tsukishiro|[status] Monster 1 is locked in place|[damage] Monster 1 took 30 from Player",
            "NEXT DANCE WHITE RIPPLE|Hakuren|[damage] Monster 2 took 60 from Player",
            "SIX RODS PRISON OF LIGHT|Rikujokoro|[status] Monster 2 is locked in place",
            // The markers over the other players are drawn on each screen only.
            "TEN TAY CURA|Tenteikura",
            "HAKKA NO TOGA MAY|Hakka no Togame|[status] Player is Locked for 3s|[kill] Monster 1 was killed by Player");

        /// <summary>
        /// Nozarashi kills Monster 2 at once, which leaves Monster 3 as the target that the later
        /// spells lock, draw in and kill.
        /// </summary>
        [Fact] public void Kenpachi() => WandSession.Cast("Kenpachi", "Kenpachi Wand",
            "NO ZARA SHE|Nozarashi|[kill] Monster 2 was killed by Player",
            "SPIRITUAL PRESSURE|Spiritual Pressure|[status] Monster 3 is locked in place",
            "RING MY BELLS|Bells|[move] Monster 3 chases Player",
            "EYEPATCH OFF|Eyepatch Off|[status] Player walk speed now 4.5",
            "KEN PATCHY BAN KAI|Bankai|[kill] Monster 3 was killed by Player");

        /// <summary>
        /// Black Coffin kills Monster 1, so Raikoho lands on Monster 2. The strike before it takes
        /// the player from 100 to 80, and Hogyoku's 20 brings health back to exactly 100.
        /// </summary>
        [Fact] public void Aizen() => WandSession.Cast("Aizen", "Aizen Wand",
            "DAN COO|Danku|[nav] MOD_AizenDanku blocks the floor",
            "BLACK COFFIN|Kurohitsugi|[status] Monster 1 is locked in place|[kill] Monster 1 was killed by Player",
            // Monster 2 strikes first, so Hogyoku has a wound to heal.
            "/attack Monster 2;THUNDER ROAR CANNON|Raikoho|[damage] Monster 2 took 70 from Player",
            "MIRROR FLOWER WATER MOON|Kyoka Suigetsu|[net] spawned PawnDecoy|[status] Player is hidden from monsters",
            "HOE GEO COO;/key space 2|Hogyoku|[heal] Player healed 20 (health 80 -> 100)|[move] Player rises into the air");

        /// <summary>
        /// Raiju Senko kills Monster 2 on its way, so Raiju Senkei's 25 goes to Monster 3.
        /// </summary>
        [Fact] public void Yoruichi() => WandSession.Cast("Yoruichi", "Yoruichi Wand",
            "SHUN CO|Shunko|[damage] Monster 1 took 18 from Player",
            // Aimed a little right, the dash ends beside the teammate, so Carry has one within 3 m.
            "/turn 10;THUNDER BEAST|Raiju Senko|[kill] Monster 2 was killed by Player|[move] Player teleported to",
            "CAT FORM|Cat Form|[status] Player walk speed now 4.8|[status] Player is hidden from monsters",
            "GRAB AND GO|Carry|[move] Teammate teleported to",
            "THUNDER GODDESS|Raiju Senkei|[status] Player walk speed now 8.4|[damage] Monster 3 took 25 from Player");

        /// <summary>
        /// The same phrase is said twice: the first cast only places gate 1, and the teleport is
        /// expected only from the second.
        /// </summary>
        [Fact] public void Urahara() => WandSession.Cast("Urahara", "Urahara Wand",
            "CRY BENNY HE MAY|Nake Benihime|[damage] Monster 1 took 65 from Player",
            "BIND BENNY HE MAY|Shibari Benihime|[status] Monster 1 is locked in place",
            "SPIRIT GATE|Gate|Gate 1 of 2 placed.",
            "SPIRIT GATE|Gate|Gate 2 of 2 placed.|[move] Player teleported to",
            "DECOY BODY|Decoy Body|[net] spawned PawnDecoy|[status] Player is hidden from monsters",
            "ARA TAH MAY|Aratame|[status] Monster 3 is locked in place");

        /// <summary>
        /// Reishi Sense reveals Monster 3, the same monster Letzt Stil then hits for 30.
        /// </summary>
        [Fact] public void Uryu() => WandSession.Cast("Uryu", "Uryu Wand",
            "SEELE SCHNEIDER|Seele Schneider|[status] Monster 1 is locked in place|[damage] Monster 1 took 90 from Player",
            "LICHT REGEN|Licht Regen|[damage] Monster 1 took 15 from Player",
            "HIREN KYAH KOO|Hirenkyaku|[status] Player walk speed now 6.6|[status] Player has infinite stamina",
            "REISHI SENSE|Reishi Sense|Ink Mice: Monster 3 revealed",
            "LETZ STIL|Letzt Stil|[damage] Monster 3 took 30 from Player");

        /// <summary>
        /// When the phrase comes before '/attack', the spell is already up when the hit lands. When
        /// the attack comes first, it leaves a wound, so I Reject refills 20 (80 to 100) and Soten
        /// Kisshun shows its first 4.
        /// </summary>
        [Fact] public void Orihime() => WandSession.Cast("Orihime", "Orihime Wand",
            "KO TEN ZAN SHUN|Koten Zanshun|[damage] Monster 1 took 55 from Player",
            "SANTEN KESS SHUN;/attack Monster 2|Santen Kesshun|[damage] Player took no damage from Monster 2",
            "SHE TEN KO SHUN;/attack Monster 2|Shiten Koshun|[damage] Monster 2 took 40 from Player",
            "/attack Monster 1;I REJECT|Rejection|[heal] Player healed 20 (health 80 -> 100)",
            "/attack Monster 2;SO TEN KISS SHUN|Soten Kisshun|[heal] Player healed 4 (health 80 -> 84)");

        /// <summary>
        /// Reach = 15 under [ChadToss] goes into the .cfg so that Toss can still reach the
        /// teammate. Each /turn swings the aim 90 degrees between the left side and the front.
        /// </summary>
        [Fact] public void Chad() => WandSession.Cast("Chad", "Chad Wand", new[] { "[ChadToss]", "Reach = 15" },
            "PUNO KAI DOE|Puno Caido|[damage] Monster 1 took 25 from Player|[status] Monster 2 is locked in place",
            // Monster 1, punched off to the left, comes back to the guarded front.
            "/turn -90;BRASSO DERECHA;/wait 5;/attack Monster 1|Brazo Derecha|[damage] Player took no damage from Monster 1",
            // The monsters push the player off from the teammate, out of the default reach.
            "/turn 90;GIANT TOSS|Toss|[status] Teammate is invulnerable|Toss: threw Teammate",
            // Monster 1 has come back to the player's left side.
            "/turn -90;EL DIRECTO|El Directo|[damage] Monster 1 took 70 from Player",
            "/turn 90;LA MUERTE|La Muerte|[kill] Monster 3 was killed by Player");

        /// <summary>
        /// A monster's hit takes 20 in the heal steps (100 to 80), so Hierro's 10 is half of one
        /// hit; '/turn 5' aims Cero onto Monster 3.
        /// </summary>
        [Fact] public void Grimmjow() => WandSession.Cast("Grimmjow", "Grimmjow Wand",
            // Hierro first: Cero throws the monsters off the floor.
            "HIERRO;/attack Monster 1|Hierro|[damage] Player took 10 from Monster 1",
            "DES GARRON|Desgarron|[damage] Monster 1 took 50 from Player",
            "/turn 5;CERO|Cero|[damage] Monster 3 took 75 from Player",
            "PESQUISA|Pesquisa|Ink Mice: Monster 3 revealed",
            "GRIND PANTERA|Pantera|[status] Player walk speed now 4.8|[status] Player can jump 2 more time(s) in the air");

        /// <summary>
        /// '/wait 3' is a step with no spell; it only lets three seconds pass before Cero Oscuras.
        /// </summary>
        [Fact] public void Ulquiorra() => WandSession.Cast("Ulquiorra", "Ulquiorra Wand",
            "BALA|Bala|[damage] Monster 1 took 14 from Player",
            "SHARED SIGHT|Shared Sight|Ink Mice: Monster 1 revealed",
            Vigour, "REGENERATION|Regeneration|[heal] Player healed 2",
            "LANZA DEL REL AHM PAGO|Lanza del Relampago|[kill] Monster 1 was killed by Player",
            "/wait 3", "CERO OSCURA|Cero Oscuras|[kill] Monster 3 was killed by Player");

        /// <summary>
        /// Lilynette's step has no output piece to find, and Vigour again comes just before the
        /// heal, here Siesta's 4.
        /// </summary>
        [Fact] public void Starrk() => WandSession.Cast("Starrk", "Starrk Wand",
            "SERO METRA YETTA|Cero Metralleta|[damage] Monster 1 took 12 from Player",
            "WOLF PACK|Lobos|[damage] Monster 3 took 45 from Player",
            // The way out is drawn by the plug-in's own route on each screen only.
            "LILY NETTE|Lilynette",
            "LOS LOBOS|Los Lobos|[kill] Monster 1 was killed by Player",
            Vigour, "SIESTA TIME|Siesta|[status] Player is hidden from monsters|[heal] Player healed 4");

        /// <summary>
        /// Range = 50 under [GinSnapBack] covers the wall 45 m off, which the player faces after
        /// the last '/turn -90'.
        /// </summary>
        [Fact] public void Gin() => WandSession.Cast("Gin", "Gin Wand", new[] { "[GinSnapBack]", "Range = 50" },
            "SHIN SO|Shinso|[damage] Monster 1 took 55 from Player",
            "BHUTTO REN|Butoren|[damage] Monster 2 took 14 from Player",
            "SHED SKIN|Shed|[status] Player is invulnerable|[status] Player is hidden from monsters",
            "KAMI SHE KNEE NO YARI|Kamishini no Yari|[kill] Monster 2 was killed by Player",
            // The wall is 45 m off to the left.
            "/turn -90;SNAP BACK|Snap Back|[move] Player was carried");
    }
}
