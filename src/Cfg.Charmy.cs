/*
 * Binds the Charmy Wand's settings in BindCharmy. It binds the display name, five voice phrases
 * under "Incantations", then sections for Devouring Mouth, Sheep Sleep, Sheep Cook, Cotton Cloud
 * and Dwarf Giant. Each entry's type comes from its default literal, and the section and key
 * strings together are what BepInEx stores and looks up. Those strings have to stay stable for
 * players' saved values to keep loading.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds every Charmy Wand entry: phrases under the shared "Incantations" section, and
        /// the numbers in one section per spell.
        /// </summary>
        private static void BindCharmy(ConfigFile c)
        {
            CharmyWandName = c.Bind("CharmyWand", "WandName", "Charmy Wand", "Name shown in the shop and when holding the wand.");
            // Every phrase key starts with "Charmy" because the Incantations section is shared
            // with the other wands' Bind methods, where the same key would name the same entry.
            CharmyMouthPhrase = c.Bind("Incantations", "CharmyDevouringMouth", "DEVOURING MOUTH | COTTON MOUTH", "Charmy Wand. Say 'devouring mouth' while aiming at something. Separate alternatives with |. Restart the game after changing.");
            CharmySleepPhrase = c.Bind("Incantations", "CharmySheepSleep", "SHEEP SLEEP | SLEEPY SHEEP", "Charmy Wand. Say 'sheep sleep' while aiming where the fluff should land. Separate alternatives with |. Restart the game after changing.");
            CharmyCookPhrase = c.Bind("Incantations", "CharmySheepCook", "SHEEP COOK | DINNER TIME", "Charmy Wand. Say 'sheep cook'. Separate alternatives with |. Restart the game after changing.");
            CharmyCloudPhrase = c.Bind("Incantations", "CharmyCottonCloud", "COTTON CLOUD", "Charmy Wand. Say 'cotton cloud'. Restart the game after changing.");
            CharmyGiantPhrase = c.Bind("Incantations", "CharmyDwarfGiant", "DWARF GIANT | GIANT MODE", "Secret Charmy Wand spell. Say 'dwarf giant'. Separate alternatives with |. Restart the game after changing.");

            // With the defaults the mouth bites 5 times, one every 0.4 s: 5 x 12 = 60 damage.
            CharmyMouthCharges = c.Bind("CharmyDevouringMouth", "Charges", 2, "Max charges.");
            // Per the description, a cast with nothing under the crosshair returns its charge, so
            // the 15 s wait follows only casts that find a target.
            CharmyMouthRecharge = c.Bind("CharmyDevouringMouth", "RechargeSeconds", 15f, "Seconds for each used charge to come back. Nothing under the crosshair gives the charge back.");
            CharmyMouthRange = c.Bind("CharmyDevouringMouth", "Range", 30f, "How far away the target can be (meters).");
            // Bites multiplies with each damage entry. The defaults give 5 x 5 = 25 to a player
            // and 5 x 30 = 150 to a breakable object per cast.
            CharmyMouthBites = c.Bind("CharmyDevouringMouth", "Bites", 5, "How many times the mouth bites (1-10).");
            // Five bites leave four gaps, so at 0.4 s the last bite comes 1.6 s after the first.
            CharmyMouthBiteEvery = c.Bind("CharmyDevouringMouth", "SecondsBetweenBites", 0.4f, "Seconds between bites.");
            CharmyMouthEnemyDamage = c.Bind("CharmyDevouringMouth", "EnemyDamage", 12, "Damage of each bite to a monster (most have 100 health).");
            CharmyMouthPlayerDamage = c.Bind("CharmyDevouringMouth", "PlayerDamage", 5, "Damage of each bite to another player when FriendlyFire is on (never you).");
            CharmyMouthPropDamage = c.Bind("CharmyDevouringMouth", "PropDamage", 30, "Damage of each bite to a breakable object.");

            CharmySleepCharges = c.Bind("CharmySheepSleep", "Charges", 1, "Max charges.");
            CharmySleepRecharge = c.Bind("CharmySheepSleep", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            CharmySleepRange = c.Bind("CharmySheepSleep", "Range", 30f, "How far away the fluff can land (meters).");
            // Radius is measured from where the fluff lands, which Range allows up to 30 m away. A
            // sleeping monster can therefore be about 35 m from the caster.
            CharmySleepRadius = c.Bind("CharmySheepSleep", "Radius", 5f, "Monsters within this distance of where it lands fall asleep (meters).");
            // Per the description, this is the full length only when nothing hurts the sleeper.
            CharmySleepSeconds = c.Bind("CharmySheepSleep", "SleepSeconds", 10f, "How long they sleep if nothing hurts them.");

            CharmyCookCharges = c.Bind("CharmySheepCook", "Charges", 1, "Max charges.");
            CharmyCookRecharge = c.Bind("CharmySheepCook", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // The circle is centred on the caster, who is counted too, so a lone caster still gets
            // one plate of 35.
            CharmyCookRadius = c.Bind("CharmySheepCook", "Radius", 12f, "Every player within this distance of you (you included) gets a plate (meters).");
            CharmyCookHeal = c.Bind("CharmySheepCook", "Health", 35, "Health each plate gives back (players have 100).");
            // ServeSeconds is a float, so serving can take a fraction of a second.
            CharmyCookServeSeconds = c.Bind("CharmySheepCook", "ServeSeconds", 1.5f, "How long the cook takes to serve everyone.");

            CharmyCloudCharges = c.Bind("CharmyCottonCloud", "Charges", 1, "Max charges.");
            CharmyCloudRecharge = c.Bind("CharmyCottonCloud", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            CharmyCloudSeconds = c.Bind("CharmyCottonCloud", "DurationSeconds", 60f, "How long you can ride the cloud.");
            // Over the 60 s ride at 10 m/s the cloud covers up to 600 m. ClimbSpeed below sets the
            // separate up and down speed.
            CharmyCloudSpeed = c.Bind("CharmyCottonCloud", "FlySpeed", 10f, "Flying speed (meters per second). Fly where you look; jump goes up, crouch goes down.");
            CharmyCloudClimb = c.Bind("CharmyCottonCloud", "ClimbSpeed", 6f, "Up/down speed while holding jump or crouch (meters per second).");
            // This bool is the only on/off entry for Cotton Cloud, and it defaults to the
            // third-person view.
            CharmyCloudThirdPerson = c.Bind("CharmyCottonCloud", "ThirdPersonCamera", true, "Switch to the third-person camera while riding, so you can see the cloud under you.");

            CharmyGiantCharges = c.Bind("CharmyDwarfGiant", "Charges", 1, "Max charges.");
            CharmyGiantRecharge = c.Bind("CharmyDwarfGiant", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            CharmyGiantSeconds = c.Bind("CharmyDwarfGiant", "DurationSeconds", 20f, "How long you stay huge.");
            // Size is a scale factor, so 2.5 makes the caster two and a half times normal size.
            CharmyGiantScale = c.Bind("CharmyDwarfGiant", "Size", 2.5f, "Your size while it lasts (2 = double, up to 4).");
            // Over 20 s with a stomp every 1.5 s there are about 13 stomps. That is up to roughly
            // 390 damage to a monster that stays within the 5 m stomp radius.
            CharmyGiantStompEvery = c.Bind("CharmyDwarfGiant", "SecondsBetweenStomps", 1.5f, "Seconds between stomps.");
            CharmyGiantStompRadius = c.Bind("CharmyDwarfGiant", "StompRadius", 5f, "How far each stomp reaches around you (meters).");
            CharmyGiantEnemyDamage = c.Bind("CharmyDwarfGiant", "EnemyDamage", 30, "Damage of each stomp to monsters.");
            CharmyGiantPlayerDamage = c.Bind("CharmyDwarfGiant", "PlayerDamage", 10, "Damage of each stomp to other players when FriendlyFire is on (never you).");
            CharmyGiantPropDamage = c.Bind("CharmyDwarfGiant", "PropDamage", 80, "Damage of each stomp to breakable objects.");
            // Secret starts as true, so Dwarf Giant is off the spell list at first while its
            // phrase above still casts it.
            CharmyGiantSecret = c.Bind("CharmyDwarfGiant", "Secret", true, "Hide Dwarf Giant from the wand's spell list (it still works by voice).");
        }
    }
}
