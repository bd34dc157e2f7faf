using System.Linq;
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Issue 16: each wand taken from the dungeon loot, every spell said by its default phrase.</summary>
    public class Wands_16
    {
        /// <summary>Says each phrase with 3 s between them and checks every expected line was printed.</summary>
        private static void Cast(string wand, string[] phrases, params string[] expected)
        {
            string o = WandSession.Use(wand, wand + " Wand", phrases.SelectMany(p => new[] { p, "/wait 3" }).ToArray());
            foreach (string e in expected) Assert.Contains(e, o);
        }
        [Fact] public void Byakuya() => Cast("Byakuya", new[] { "BEE YA KOO RAI", "SEN BON SAKURA", "SEN KAY", "OOT SOO SEMI", "BAN KAI" },
            "Byakurai [BYAKUYA_BYAKURAI] cast", "Byakurai pierced 2 thing(s).",
            "Senbonzakura [BYAKUYA_SENBONZAKURA] cast", "Senbonzakura ended",
            "Senkei trapped Monster", "Utsusemi: dashed 7.5m, afterimage left.", "[net] spawned PawnDecoy",
            "Senbonzakura Kageyoshi [BYAKUYA_KAGEYOSHI] cast", "Crate 1 broke (by Player)");

        [Fact] public void Toshiro() => Cast("Toshiro", new[] { "HYO RIN MARU", "ROKU EE HYO KET SOO", "ICE PATH", "HYO TEN HYAH KAH SO", "DAI GREN" },
            "Hyorinmaru froze 2 monster(s).", "Monster 1 took 50 from Player",
            "Rokui Hyoketsu locked Monster 1.", "Monster 1 took 20 from Player",
            "Ice Path: 14.4m of ice", "[status] Player walk speed now 9",
            "Hyoten Hyakkaso [TOSHIRO_HYOTEN_HYAKKASO] cast", "Monster 2 took 30 from Player",
            "Daiguren Hyorinmaru [TOSHIRO_DAIGUREN] cast");

        [Fact] public void Rukia() => Cast("Rukia", new[] { "FIRST DANCE WHITE MOON", "NEXT DANCE WHITE RIPPLE", "SIX RODS PRISON OF LIGHT", "TEN TAY CURA", "HAKKA NO TOGA MAY" },
            "Tsukishiro froze 2 monster(s).", "Monster 1 took 30 from Player",
            "Hakuren [RUKIA_HAKUREN] cast", "Monster 2 took 60 from Player",
            "Rikujokoro pinned Monster 2.", "Tenteikura [RUKIA_TENTEIKURA] cast",
            "Hakka no Togame froze 1 monster(s).", "Monster 1 took 120 from Player");

        [Fact] public void Kenpachi() => Cast("Kenpachi", new[] { "NO ZARA SHE", "SPIRITUAL PRESSURE", "RING MY BELLS", "EYEPATCH OFF", "KEN PATCHY BAN KAI" },
            "Nozarashi hit 2 thing(s)", "Monster 2 was killed by Player",
            "Spiritual Pressure froze 1 monster(s).", "[status] Monster 3 is locked in place",
            "Bells [KENPACHI_BELLS] cast", "[move] Monster 3 chases Player",
            "Eyepatch Off [KENPACHI_EYEPATCH_OFF] cast", "[status] Player walk speed now 4.5",
            "Kenpachi Bankai for 15s.", "Monster 3 was killed by Player");

        [Fact] public void Aizen() => Cast("Aizen", new[] { "BLACK COFFIN", "THUNDER ROAR CANNON", "MIRROR FLOWER WATER MOON", "DAN COO", "HOE GEO COO" },
            "Kurohitsugi on Monster 1.", "Monster 1 took 110 from Player",
            "Raikoho hit 1 thing(s).", "Monster 2 took 70 from Player",
            "Kyoka Suigetsu for 12s.", "[net] spawned PawnDecoy",
            "Danku [AIZEN_DANKU] cast", "Danku for 10s.",
            "Hogyoku [AIZEN_HOGYOKU] cast");

        [Fact] public void Yoruichi() => Cast("Yoruichi", new[] { "SHUN CO", "THUNDER BEAST", "CAT FORM", "GRAB AND GO", "THUNDER GODDESS" },
            "Shunko [YORUICHI_SHUNKO] cast", "Monster 1 took 18 from Player",
            "Raiju Senko: 11.4m dash, 1 hit.", "[move] Player teleported to",
            "Cat Form [YORUICHI_CAT_FORM] cast", "[status] Player is hidden from monsters",
            "Carry: no teammate to carry, charge returned.",
            "Raiju Senkei for 20s.", "Monster 3 took 25 from Player");

        [Fact] public void Urahara() => Cast("Urahara", new[] { "CRY BENNY HE MAY", "BIND BENNY HE MAY", "SPIRIT GATE", "DECOY BODY", "ARA TAH MAY" },
            "Nake Benihime [URAHARA_NAKE_BENIHIME] cast", "Monster 1 took 65 from Player",
            "Shibari Benihime tangled 2 monster(s).", "Monster 2 took 10 from Player",
            "Gate 1 of 2 placed.", "[status] Decoy is invulnerable",
            "Aratame: healed 2 player(s), held 3 monster(s)", "[status] Monster 3 is locked in place");

        [Fact] public void Uryu() => Cast("Uryu", new[] { "LICHT REGEN", "SEELE SCHNEIDER", "HIREN KYAH KOO", "REISHI SENSE", "LETZ STIL" },
            "Licht Regen: 24 arrows", "Monster 1 took 15 from Player",
            "Seele Schneider [URYU_SEELE_SCHNEIDER] cast", "Seele Schneider exploded",
            "Hirenkyaku: x2.2 speed", "[status] Player walk speed now 6.6",
            "Reishi Sense: 3 monster(s) within 30m.",
            "Letzt Stil for 20s.");

        [Fact] public void Orihime() => Cast("Orihime", new[] { "SANTEN KESS SHUN", "SO TEN KISS SHUN", "KO TEN ZAN SHUN", "SHE TEN KO SHUN", "I REJECT" },
            "Santen Kesshun: Player shielded from 3 hit(s)", "Soten Kisshun: 4m dome for 8s.",
            "Koten Zanshun [ORIHIME_KOTEN_ZANSHUN] cast", "Monster 1 took 55 from Player",
            "Shiten Koshun up for 10s.", "Rejection: nobody is down or hurt, charge returned.");

        [Fact] public void Chad() => Cast("Chad", new[] { "EL DIRECTO", "PUNO KAI DOE", "BRASSO DERECHA", "GIANT TOSS", "LA MUERTE" },
            "El Directo hit 2 thing(s).", "Monster 1 took 70 from Player",
            "Puno Caido [CHAD_PUNO_CAIDO] cast", "Brazo Derecha for 8s.",
            "Toss: no teammate within reach, charge returned.",
            "La Muerte [CHAD_LA_MUERTE] cast", "Monster 3 took 160 from Player");

        [Fact] public void Grimmjow() => Cast("Grimmjow", new[] { "CERO", "DES GARRON", "HIERRO", "PESQUISA", "GRIND PANTERA" },
            "Cero hit 2 thing(s).", "Monster 1 took 75 from Player",
            "Desgarron [GRIMMJOW_DESGARRON] cast", "Monster 3 took 50 from Player",
            "Hierro for 15s.", "Pesquisa: 1 monster(s) within 35m.",
            "Pantera for 30s.", "[status] Player walk speed now 4.8");

        [Fact] public void Ulquiorra() => Cast("Ulquiorra", new[] { "LANZA DEL REL AHM PAGO", "BALA", "SHARED SIGHT", "REGENERATION", "CERO OSCURA" },
            "Lanza del Relampago [ULQUIORRA_LANZA] cast", "Monster 1 took",
            "Bala [ULQUIORRA_BALA] cast", "Shared Sight [ULQUIORRA_SHARED_SIGHT] cast",
            "Regeneration: you're not hurt, charge returned.",
            "Cero Oscuras [ULQUIORRA_CERO_OSCURAS] cast", "Monster 2 was killed by Player");

        [Fact] public void Starrk() => Cast("Starrk", new[] { "SERO METRA YETTA", "WOLF PACK", "SIESTA TIME", "LILY NETTE", "LOS LOBOS" },
            "Cero Metralleta hit 2 thing(s).", "Monster 1 took 12 from Player",
            "Lobos: 3 wolves after 2 monster(s).", "Monster 3 took 45 from Player",
            "Siesta: sleeping for 12s.", "[status] Player is hidden from monsters",
            "Lilynette [STARRK_LILYNETTE] cast", "Los Lobos [STARRK_LOS_LOBOS] cast");

        [Fact] public void Gin() => Cast("Gin", new[] { "SHIN SO", "BHUTTO REN", "SNAP BACK", "SHED SKIN", "KAMI SHE KNEE NO YARI" },
            "Shinso [GIN_SHINSO] cast", "Monster 1 took 55 from Player",
            "Butoren [GIN_BUTOREN] cast", "Monster 2 took 14 from Player",
            "Snap Back: no wall in range, charge returned.",
            "Shed [GIN_SHED] cast", "[status] Player is invulnerable",
            "Kamishini no Yari: 1 monster(s) cut and poisoned.");
    }
}
