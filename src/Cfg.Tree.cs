/*
 * Binds the three BeginnerTree settings. They decide whether the spawn tree also grows custom
 * wands, which wands it grows, and how many of its branches stay on the game's Wand of Winds.
 */
using BepInEx.Configuration;

namespace JujutsuWand {
    internal static partial class Cfg {
        private static void BindTree(ConfigFile c) {
            TreeEnabled = c.Bind("BeginnerTree", "Enabled", true,
                "The beginner tree (the free wand tree at spawn: break a branch off to take its wand) also grows some of the custom wands, not just the Wand of Winds. Everyone in the lobby should use the same BeginnerTree settings.");
            TreeWands = c.Bind("BeginnerTree", "Wands", "Ron, Crackwand, Pookachee, Transmutation, Shadow Magician",
                "Custom wands that grow on the tree, separated by commas, by their short names: Jujutsu, Ron (the Potter Wand; Potter works too), Pookachee, Crackwand, Naruto, Bleach, Nen, Sasuke, Pokeyman2, Transmutation, Shadow Magician, Sakura, Kakashi, Sai, Yamato, Jiraiya, Orochimaru, Gaara, Deidara, Megumi, Yuta, Jogo, Dagon (renaming a wand doesn't change its short name). If there are more of them than free branches, a different few grow each round. The tree refills after every round, like it does for the Wand of Winds.");
            // The 0-6 range is stated only in the description text. This Bind passes no
            // AcceptableValueRange, so the entry itself does not limit the stored int.
            TreeWindBranches = c.Bind("BeginnerTree", "WindWandBranches", 1,
                "How many of the tree's six branches keep growing the game's Wand of Winds (0-6). Branches left over when the list above is short grow it too.");
        }
    }
}
