/*
 * Binds the Choso Wand's display name and four voice phrases in the shared "Incantations" section.
 * For each spell it also binds a Charges int and a RechargeSeconds float in a section named after
 * that spell. These sections carry no damage, range or duration keys.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Choso Wand's name, its phrases and each spell's charges. Only these are set
        /// here; the spells take the rest of their numbers from their own code.
        /// </summary>
        private static void BindChoso(ConfigFile c)
        {
            ChosoWandName = c.Bind("ChosoWand", "WandName", "Choso Wand", "Name shown in the shop and when holding the wand.");
            ChosoPiercingPhrase = c.Bind("Incantations", "ChosoPiercingBlood", "PIERCING BLOOD", "Choso Wand. Say 'piercing blood' while aiming. Restart the game after changing.");
            // Supernova and the stack spell list two spellings split on |, while the piercing and
            // slicing phrases have one each.
            ChosoSupernovaPhrase = c.Bind("Incantations", "ChosoSupernova", "SUPERNOVA | SUPER NOVA", "Choso Wand. Say 'supernova'. Separate alternatives with |. Restart the game after changing.");
            ChosoSlicingPhrase = c.Bind("Incantations", "ChosoSlicingExorcism", "SLICING EXORCISM", "Choso Wand. Say 'slicing exorcism' while aiming. Restart the game after changing.");
            ChosoStackPhrase = c.Bind("Incantations", "ChosoFlowingRedScaleStack", "FLOWING RED SCALE STACK | RED SCALE STACK", "Secret Choso Wand spell. Say 'flowing red scale stack'. Separate alternatives with |. Restart the game after changing.");

            // Piercing Blood gets 3 charges at 12 s and Slicing Exorcism 2 at 20 s. Supernova and
            // the secret stack get one charge each, at 40 s and 120 s.
            ChosoPiercingCharges = c.Bind("ChosoPiercingBlood", "Charges", 3, "Max charges.");
            ChosoPiercingRecharge = c.Bind("ChosoPiercingBlood", "RechargeSeconds", 12f, "Seconds for each used charge to come back.");
            ChosoSupernovaCharges = c.Bind("ChosoSupernova", "Charges", 1, "Max charges.");
            ChosoSupernovaRecharge = c.Bind("ChosoSupernova", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            ChosoSlicingCharges = c.Bind("ChosoSlicingExorcism", "Charges", 2, "Max charges.");
            ChosoSlicingRecharge = c.Bind("ChosoSlicingExorcism", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            ChosoStackCharges = c.Bind("ChosoFlowingRedScaleStack", "Charges", 1, "Max charges.");
            ChosoStackRecharge = c.Bind("ChosoFlowingRedScaleStack", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            // Secret defaults to true, so the stack starts hidden from the list and is cast by its
            // phrase alone.
            ChosoStackSecret = c.Bind("ChosoFlowingRedScaleStack", "Secret", true, "Hide Flowing Red Scale: Stack from the wand's spell list (it still works by voice).");
        }
    }
}
