using BepInEx.Configuration;

namespace JujutsuWand {
    internal static partial class Cfg {
        /// <summary>
        /// Makes one Bind call per field, in order. The type of each default literal (string, int,
        /// float or bool) decides the entry's value type, so a default of 3 gives a
        /// ConfigEntry&lt;int&gt; and 15f gives a ConfigEntry&lt;float&gt;.
        /// </summary>
        private static void BindTodoroki(ConfigFile c) {
            // The wand and its spells
            TodorokiWandName = c.Bind("TodorokiWand", "WandName", "Todoroki Wand", "Name shown in the shop and when holding the wand.");
            // Keys in Incantations must stay distinct from the incantation keys of the other
            // wands' bind methods, because binding the same section and key again hands back the
            // entry already bound instead of a new one.
            TodorokiFistPhrase = c.Bind("Incantations", "TodorokiFlashfireFist", "FLASH FIRE FIST | FIRE JET", "Todoroki Wand. Say 'flashfire fist'. Separate alternatives with |. Restart the game after changing.");
            TodorokiBurnPhrase = c.Bind("Incantations", "TodorokiProminenceBurn", "PROMINENCE BURN | WHITE FLAME", "Todoroki Wand. Say 'prominence burn'. Restart the game after changing.");
            TodorokiGlacierPhrase = c.Bind("Incantations", "TodorokiGlacier", "GLACIER | ICE WAVE", "Todoroki Wand. Say 'glacier'. Restart the game after changing.");
            TodorokiWallPhrase = c.Bind("Incantations", "TodorokiIceWall", "ICE WALL | WALL OF ICE", "Todoroki Wand. Say 'ice wall'. Restart the game after changing.");
            TodorokiHeatPhrase = c.Bind("Incantations", "TodorokiHeatWave", "HEAT WAVE | FREEZE AND BURN", "Secret Todoroki Wand spell. Say 'heat wave'. Restart the game after changing.");

            TodorokiFistCharges = c.Bind("TodorokiFlashfireFist", "Charges", 3, "Max charges.");
            // The f suffix on 15f matters: without it the literal is an int and Bind would create
            // an int entry instead of a float one.
            TodorokiFistRecharge = c.Bind("TodorokiFlashfireFist", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            TodorokiFistRange = c.Bind("TodorokiFlashfireFist", "Range", 15f, "How far the jet of fire reaches (meters; walls stop it).");
            TodorokiFistWidth = c.Bind("TodorokiFlashfireFist", "Width", 1.2f, "How wide the jet is (meters).");
            // Damage is split into separate integers for each kind of target, so changing monster
            // damage leaves player and prop damage as they are.
            TodorokiFistEnemyDamage = c.Bind("TodorokiFlashfireFist", "EnemyDamage", 55, "Damage to each monster in the jet (also stuns).");
            TodorokiFistPlayerDamage = c.Bind("TodorokiFlashfireFist", "PlayerDamage", 15, "Damage to other players in the jet when FriendlyFire is on.");
            TodorokiFistPropDamage = c.Bind("TodorokiFlashfireFist", "PropDamage", 120, "Damage to breakable objects in the jet.");
            TodorokiFistForce = c.Bind("TodorokiFlashfireFist", "Force", 8f, "How hard the jet pushes what it hits.");

            TodorokiBurnCharges = c.Bind("TodorokiProminenceBurn", "Charges", 1, "Max charges.");
            TodorokiBurnRecharge = c.Bind("TodorokiProminenceBurn", "RechargeSeconds", 35f, "Seconds for the charge to come back.");
            // Radius and Angle together describe a sector 10 m deep and 120 degrees wide in front
            // of the caster; SpreadSeconds is the time the wave takes to cover that full depth.
            TodorokiBurnRadius = c.Bind("TodorokiProminenceBurn", "Radius", 10f, "How far the wave of white flame rolls out in front of you (meters).");
            TodorokiBurnAngle = c.Bind("TodorokiProminenceBurn", "Angle", 120f, "How wide the wave is (degrees).");
            TodorokiBurnSpreadSeconds = c.Bind("TodorokiProminenceBurn", "SpreadSeconds", 0.6f, "How long the wave takes to roll out; things farther away are hit a little later.");
            TodorokiBurnEnemyDamage = c.Bind("TodorokiProminenceBurn", "EnemyDamage", 75, "Damage to each monster the wave reaches (also stuns).");
            TodorokiBurnPlayerDamage = c.Bind("TodorokiProminenceBurn", "PlayerDamage", 25, "Damage to other players it reaches when FriendlyFire is on.");
            TodorokiBurnPropDamage = c.Bind("TodorokiProminenceBurn", "PropDamage", 200, "Damage to breakable objects it reaches.");
            TodorokiBurnForce = c.Bind("TodorokiProminenceBurn", "Force", 18f, "How hard the wave throws what it hits.");

            // Glacier binds no PlayerDamage or Force entry, unlike the fist and burn sections; its
            // effect on monsters is the FreezeSeconds trap plus EnemyDamage.
            TodorokiGlacierCharges = c.Bind("TodorokiGlacier", "Charges", 1, "Max charges.");
            TodorokiGlacierRecharge = c.Bind("TodorokiGlacier", "RechargeSeconds", 35f, "Seconds for the charge to come back.");
            TodorokiGlacierLength = c.Bind("TodorokiGlacier", "Length", 15f, "How far the wave of ice runs along the floor (meters; walls stop it).");
            TodorokiGlacierWidth = c.Bind("TodorokiGlacier", "Width", 4f, "How wide it is (meters).");
            TodorokiGlacierFreezeSeconds = c.Bind("TodorokiGlacier", "FreezeSeconds", 6f, "How long monsters caught in it are trapped in ice.");
            TodorokiGlacierEnemyDamage = c.Bind("TodorokiGlacier", "EnemyDamage", 20, "Damage to each monster it traps.");
            TodorokiGlacierPropDamage = c.Bind("TodorokiGlacier", "PropDamage", 80, "Damage to breakable objects it runs through.");

            // Ice Wall binds no damage values at all; its settings only place and size the wall
            // and set how long it stands.
            TodorokiWallCharges = c.Bind("TodorokiIceWall", "Charges", 1, "Max charges.");
            TodorokiWallRecharge = c.Bind("TodorokiIceWall", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            TodorokiWallDistance = c.Bind("TodorokiIceWall", "Distance", 3f, "How far in front of you the wall rises (meters).");
            TodorokiWallWidth = c.Bind("TodorokiIceWall", "Width", 6f, "How wide the wall is (meters).");
            TodorokiWallHeight = c.Bind("TodorokiIceWall", "Height", 3.5f, "How tall the wall is (meters).");
            TodorokiWallSeconds = c.Bind("TodorokiIceWall", "Seconds", 15f, "How long the wall stands (solid for monsters, players and thrown things).");

            TodorokiHeatCharges = c.Bind("TodorokiHeatWave", "Charges", 1, "Max charges.");
            // At 160 seconds, Heat Wave has by far the longest recharge of this wand's spells; the
            // other four default to between 15 and 45.
            TodorokiHeatRecharge = c.Bind("TodorokiHeatWave", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            TodorokiHeatRadius = c.Bind("TodorokiHeatWave", "Radius", 12f, "Everything within this distance of you (in sight) is frozen, then burned (meters).");
            // FreezeSeconds here is the wait before the blast: with the defaults, monsters in
            // range stay frozen for 2 seconds and then take the 110 EnemyDamage.
            TodorokiHeatFreezeSeconds = c.Bind("TodorokiHeatWave", "FreezeSeconds", 2f, "How long monsters stay frozen before the heat blast.");
            TodorokiHeatEnemyDamage = c.Bind("TodorokiHeatWave", "EnemyDamage", 110, "Damage of the heat blast to each monster (also stuns).");
            TodorokiHeatPlayerDamage = c.Bind("TodorokiHeatWave", "PlayerDamage", 30, "Damage to other players when FriendlyFire is on (never you).");
            TodorokiHeatPropDamage = c.Bind("TodorokiHeatWave", "PropDamage", 300, "Damage to breakable objects.");
            TodorokiHeatForce = c.Bind("TodorokiHeatWave", "Force", 30f, "How hard the blast throws what it hits.");

            // The hidden extra spell
            TodorokiHeatSecret = c.Bind("TodorokiHeatWave", "Secret", true, "Hide Heat Wave from the wand's spell list (it still works by voice).");
        }
    }
}
