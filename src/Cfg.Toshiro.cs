/*
 * Registers the Toshiro Wand's settings with the BepInEx config file: its name, five incantations
 * in the shared Incantations section, then one section per spell holding its charges, its recharge
 * time and its own tuning numbers. Each Bind result is kept in a static field of Cfg. If the
 * section and key already exist in the file, the entry holds the saved value; otherwise it holds
 * the default given here. Several incantation defaults are spelled as separate sound-alike words
 * next to an English alternative, matching the heard-as forms in their descriptions.
 */
using BepInEx.Configuration;

namespace JujutsuWand {
    internal static partial class Cfg {
        private static void BindToshiro(ConfigFile c) {
            // The wand and its spells
            ToshiroWandName = c.Bind("ToshiroWand", "WandName", "Toshiro Wand", "Name shown in the shop and when holding the wand.");
            // Both alternatives in each default are written in capitals with words split by
            // spaces, the same form the other wands' phrases use.
            ToshiroDragonPhrase = c.Bind("Incantations", "ToshiroHyorinmaru", "HYO RIN MARU | ICE DRAGON", "Toshiro Wand. Say 'hyorinmaru' (heard as HYO RIN MARU). Separate alternatives with |. Restart the game after changing.");
            ToshiroPillarsPhrase = c.Bind("Incantations", "ToshiroRokuiHyoketsu", "ROKU EE HYO KET SOO | SIX ICE PILLARS", "Toshiro Wand. Say 'rokui hyoketsu' (heard as ROKU EE HYO KET SOO). Restart the game after changing.");
            ToshiroPathPhrase = c.Bind("Incantations", "ToshiroIcePath", "ICE PATH | ICE ROAD", "Toshiro Wand. Say 'ice path'. Restart the game after changing.");
            ToshiroFlowersPhrase = c.Bind("Incantations", "ToshiroHyotenHyakkaso", "HYO TEN HYAH KAH SO | HUNDRED SNOW FLOWERS", "Toshiro Wand. Say 'hyoten hyakkaso' (heard as HYO TEN HYAH KAH SO). Restart the game after changing.");

            // The hidden extra spell
            ToshiroBankaiPhrase = c.Bind("Incantations", "ToshiroDaiguren", "DAI GREN | BAN KAI", "Secret Toshiro Wand spell. Say 'daiguren' (heard as DAI GREN) or 'bankai'. Restart the game after changing.");

            // Range and Speed together set the dragon's flight time: a full 25 m flight at 20 m/s
            // takes 25 / 20 = 1.25 seconds.
            ToshiroDragonCharges = c.Bind("ToshiroHyorinmaru", "Charges", 2, "Max charges.");
            ToshiroDragonRecharge = c.Bind("ToshiroHyorinmaru", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
            ToshiroDragonRange = c.Bind("ToshiroHyorinmaru", "Range", 25f, "How far the ice dragon flies (meters).");
            ToshiroDragonSpeed = c.Bind("ToshiroHyorinmaru", "Speed", 20f, "How fast it flies (meters per second).");
            ToshiroDragonEnemyDamage = c.Bind("ToshiroHyorinmaru", "EnemyDamage", 50, "Damage to the monster it hits head-on.");
            ToshiroDragonPlayerDamage = c.Bind("ToshiroHyorinmaru", "PlayerDamage", 15, "Damage to another player it hits when FriendlyFire is on.");
            ToshiroDragonPropDamage = c.Bind("ToshiroHyorinmaru", "PropDamage", 100, "Damage to objects where it lands.");
            ToshiroDragonFreezeSeconds = c.Bind("ToshiroHyorinmaru", "FreezeSeconds", 3f, "How long the monster it hits is frozen solid.");
            // Splash freezes last two thirds of FreezeSeconds, so with the defaults the monster
            // that is hit stays frozen for 3 seconds and the ones nearby for 2, and the nearby
            // ones take SplashDamage 15 instead of EnemyDamage 50.
            ToshiroDragonSplashRadius = c.Bind("ToshiroHyorinmaru", "SplashRadius", 2.5f, "Other monsters this close to where it lands freeze too, for two thirds as long (meters).");
            ToshiroDragonSplashDamage = c.Bind("ToshiroHyorinmaru", "SplashDamage", 15, "Damage to those other monsters.");

            ToshiroPillarsCharges = c.Bind("ToshiroRokuiHyoketsu", "Charges", 1, "Max charges.");
            ToshiroPillarsRecharge = c.Bind("ToshiroRokuiHyoketsu", "RechargeSeconds", 35f, "Seconds for the charge to come back. No monster under the crosshair gives the charge back.");
            ToshiroPillarsRange = c.Bind("ToshiroRokuiHyoketsu", "Range", 22f, "How far away the monster can be (meters).");
            ToshiroPillarsSeconds = c.Bind("ToshiroRokuiHyoketsu", "Seconds", 7f, "How long the six pillars trap it.");
            // EnemyDamage is dealt twice per cast, once as the pillars rise and again when they
            // shatter, so the default of 20 adds up to 40 on the trapped monster.
            ToshiroPillarsEnemyDamage = c.Bind("ToshiroRokuiHyoketsu", "EnemyDamage", 20, "Damage as the pillars slam up, and again when they shatter.");

            ToshiroPathCharges = c.Bind("ToshiroIcePath", "Charges", 1, "Max charges.");
            ToshiroPathRecharge = c.Bind("ToshiroIcePath", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            // Ice Path has no damage entries. SpeedMultiplier is a float factor, so 3 means triple
            // speed on the ice and 1 would mean no boost at all.
            ToshiroPathLength = c.Bind("ToshiroIcePath", "Length", 14f, "How far ahead the ice sheet runs (meters; walls stop it).");
            ToshiroPathWidth = c.Bind("ToshiroIcePath", "Width", 2.4f, "How wide the ice sheet is (meters).");
            ToshiroPathSeconds = c.Bind("ToshiroIcePath", "Seconds", 12f, "How long the ice lasts.");
            ToshiroPathSpeed = c.Bind("ToshiroIcePath", "SpeedMultiplier", 3f, "How much faster anyone on your team skates while on the ice.");

            ToshiroFlowersCharges = c.Bind("ToshiroHyotenHyakkaso", "Charges", 1, "Max charges.");
            ToshiroFlowersRecharge = c.Bind("ToshiroHyotenHyakkaso", "RechargeSeconds", 50f, "Seconds for the charge to come back.");
            ToshiroFlowersRange = c.Bind("ToshiroHyotenHyakkaso", "Range", 25f, "How far away the snowfall can be centered (meters).");
            ToshiroFlowersRadius = c.Bind("ToshiroHyotenHyakkaso", "Radius", 5f, "Size of the snowfall (meters).");
            // DelaySeconds and FreezeSeconds run one after the other: with the defaults, monsters
            // under the 5 m snowfall flower 1.5 seconds after the cast and then stay frozen for 6
            // seconds.
            ToshiroFlowersDelay = c.Bind("ToshiroHyotenHyakkaso", "DelaySeconds", 1.5f, "How long the snow falls before every monster under it flowers in ice.");
            ToshiroFlowersSeconds = c.Bind("ToshiroHyotenHyakkaso", "FreezeSeconds", 6f, "How long each monster stays frozen in its ice flower.");
            ToshiroFlowersEnemyDamage = c.Bind("ToshiroHyotenHyakkaso", "EnemyDamage", 30, "Damage to each monster that flowers.");
            // MaxMonsters is an int cap per snowfall; any monsters beyond the first 10 under the
            // snow are left unfrozen.
            ToshiroFlowersMaxMonsters = c.Bind("ToshiroHyotenHyakkaso", "MaxMonsters", 10, "The most monsters one snowfall can freeze.");

            ToshiroBankaiCharges = c.Bind("ToshiroDaiguren", "Charges", 1, "Max charges.");
            ToshiroBankaiRecharge = c.Bind("ToshiroDaiguren", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            ToshiroBankaiSeconds = c.Bind("ToshiroDaiguren", "Seconds", 20f, "How long the ice wings and frost aura last.");
            // Daiguren can freeze the same monster again and again: once a 3-second freeze ends, a
            // monster still within 2.2 m is frozen again and takes another 20 damage.
            ToshiroBankaiTouchRadius = c.Bind("ToshiroDaiguren", "TouchRadius", 2.2f, "Monsters this close to you freeze (meters).");
            ToshiroBankaiFreezeSeconds = c.Bind("ToshiroDaiguren", "FreezeSeconds", 3f, "How long each monster you touch stays frozen (it can be frozen again after).");
            ToshiroBankaiEnemyDamage = c.Bind("ToshiroDaiguren", "EnemyDamage", 20, "Damage each time a monster freezes.");
            // DamageTaken is the share of damage kept, not the share removed, so 0.7 lets 70
            // points of a 100-point hit through.
            ToshiroBankaiDamageTaken = c.Bind("ToshiroDaiguren", "DamageTaken", 0.7f, "Share of damage you still take through the ice armor (0.7 = 30% less).");
            ToshiroBankaiSecret = c.Bind("ToshiroDaiguren", "Secret", true, "Hide Daiguren Hyorinmaru from the wand's spell list (it still works by voice).");
        }
    }
}
