/*
 * Holds the fixed palette for Fx as static readonly Unity Color values, grouped in blocks that
 * share a name prefix. It also has three Color arrays that offer several tints to pick from and
 * one private dictionary. None of these fields computes anything. Each is assigned once when the
 * type initializes, and other members of the partial class, or any code in the assembly, then read
 * it, since the class is internal and the fields public. Every Color takes r, g, b, a floats, all
 * kept between 0 and 1 here. Most alphas are 1, and the few below 1 only look translucent where
 * the drawing material blends by alpha.
 */
using UnityEngine;
using System.Collections.Generic;
using Mirror;

namespace JujutsuWand
{
    internal static partial class Fx
    {
        /// <summary>
        /// SliceCore is opaque pure white, the same value as GinGlint further down. Equal values
        /// are still separate fields, so retuning one leaves its twin as it is, and each must be
        /// edited on its own. SliceEdge's green of 0.12 becomes about 31 of 255 when Unity converts
        /// it to a byte-based Color32.
        /// </summary>
        public static readonly Color SliceCore = new Color(1f, 1f, 1f, 1f);
        public static readonly Color SliceEdge = new Color(1f, 0.12f, 0.18f, 1f);

        /// <summary>
        /// A core beside an edge recurs in many blocks, with a near-white tone next to a saturated
        /// one. Blending CursedCore and CursedEdge halfway with Color.Lerp gives (0.7, 0.375,
        /// 0.925, 1), a mid violet between the two.
        /// </summary>
        public static readonly Color CursedCore = new Color(0.9f, 0.7f, 1f, 1f);
        public static readonly Color CursedEdge = new Color(0.5f, 0.05f, 0.85f, 1f);

        /// <summary>
        /// The Absol pair spans dark to light. Unity's Color.grayscale, 0.299r + 0.587g + 0.114b,
        /// gives about 0.11 for AbsolDark and about 0.87 for AbsolEdge, so the two stay apart even
        /// without hue.
        /// </summary>
        public static readonly Color AbsolDark = new Color(0.16f, 0.06f, 0.26f, 1f);
        public static readonly Color AbsolEdge = new Color(0.85f, 0.85f, 1f, 1f);
        public static readonly Color AbsolRed = new Color(0.95f, 0.1f, 0.2f, 1f);

        /// <summary>
        /// The three Ace values form a hot-to-deep ramp. Red stays at 0.9 or above while green
        /// falls from 0.92 to 0.5 to 0.18. AceCore has exactly the same value as GardevoirGold, but
        /// the other fire ramps in this file differ in small ways, so they can't be swapped where
        /// the exact shade matters.
        /// </summary>
        public static readonly Color AceCore = new Color(1f, 0.92f, 0.55f, 1f);
        public static readonly Color AceFlame = new Color(1f, 0.5f, 0.08f, 1f);
        public static readonly Color AceDeep = new Color(0.9f, 0.18f, 0.03f, 1f);

        public static readonly Color AizenBlack = new Color(0.04f, 0.03f, 0.06f, 1f);
        public static readonly Color AizenPurple = new Color(0.62f, 0.25f, 1f, 1f);
        /// <summary>
        /// AizenBolt equals VenusaurSun, and AizenBlack sits near zero on every channel.
        /// Multiplying it by a brightness factor therefore changes little, while lerping toward
        /// AizenPurple does.
        /// </summary>
        public static readonly Color AizenBolt = new Color(1f, 0.93f, 0.55f, 1f);
        public static readonly Color AizenGlass = new Color(0.82f, 0.9f, 1f, 1f);
        public static readonly Color AizenWing = new Color(0.96f, 0.95f, 1f, 1f);

        /// <summary>
        /// AlakazamPurple has the same value as FriezaPurple, which is declared separately further
        /// down.
        /// </summary>
        public static readonly Color AlakazamPurple = new Color(0.7f, 0.35f, 1f, 1f);
        public static readonly Color AlakazamPink = new Color(1f, 0.55f, 0.9f, 1f);
        public static readonly Color AlakazamGold = new Color(1f, 0.85f, 0.4f, 1f);

        public static readonly Color MightGold = new Color(1f, 0.82f, 0.25f, 1f);
        public static readonly Color MightWhite = new Color(1f, 0.97f, 0.88f, 1f);
        public static readonly Color MightBlue = new Color(0.35f, 0.6f, 1f, 1f);
        public static readonly Color MightWind = new Color(0.85f, 0.92f, 1f, 1f);

        /// <summary>
        /// AstaSmoke carries alpha 0.7. Unity's Color * float scales all four channels, so
        /// AstaSmoke * 0.5 gives (0.06, 0.05, 0.07, 0.35), halving its opacity along with its
        /// brightness.
        /// </summary>
        public static readonly Color AstaInk = new Color(0.06f, 0.05f, 0.07f, 1f);
        public static readonly Color AstaSmoke = new Color(0.12f, 0.1f, 0.14f, 0.7f);
        public static readonly Color AstaEdge = new Color(0.55f, 0.5f, 0.6f, 1f);

        public static readonly Color BakugoOrange = new Color(1f, 0.55f, 0.15f, 1f);
        public static readonly Color BakugoYellow = new Color(1f, 0.9f, 0.45f, 1f);

        public static readonly Color BellaFlame = new Color(1f, 0.55f, 0.12f, 1f);
        public static readonly Color BellaFlameCore = new Color(1f, 0.85f, 0.45f, 1f);
        public static readonly Color BellaFlameRed = new Color(0.9f, 0.16f, 0.04f, 1f);
        /// <summary>
        /// BellaSmoke's alpha of 0.55 is the only translucent value in the Bella block. The flame
        /// entries form a core, mid and red ramp, with green falling from 0.85 to 0.55 to 0.16.
        /// </summary>
        public static readonly Color BellaSmoke = new Color(0.12f, 0.1f, 0.1f, 0.55f);
        public static readonly Color BellaSilver = new Color(0.86f, 0.89f, 0.94f, 1f);
        public static readonly Color BellaShriek = new Color(0.62f, 0.08f, 0.22f, 1f);
        public static readonly Color BellaSigil = new Color(0.5f, 0.1f, 0.6f, 1f);
        public static readonly Color BellaSigilGlow = new Color(0.85f, 0.35f, 1f, 1f);

        /// <summary>
        /// A quarter of the way from BlastoiseWater to BlastoiseFoam, Color.Lerp gives (0.475,
        /// 0.725, 1, 1). Color.Lerp clamps t to 0–1, so t = 1.5 returns BlastoiseFoam unchanged.
        /// </summary>
        public static readonly Color BlastoiseWater = new Color(0.35f, 0.65f, 1f, 1f);
        public static readonly Color BlastoiseFoam = new Color(0.85f, 0.95f, 1f, 1f);
        public static readonly Color BlastoiseShellColor = new Color(0.32f, 0.42f, 0.55f, 1f);
        public static readonly Color BlastoiseRim = new Color(0.86f, 0.78f, 0.6f, 1f);
        public static readonly Color BlastoiseMetal = new Color(0.25f, 0.3f, 0.4f, 1f);

        /// <summary>
        /// These entries carry no shared prefix. GetsugaCore equals DagonFoam, and PetalPale equals
        /// HanamiPetal. Each copy is its own field and won't follow edits made to the other.
        /// </summary>
        public static readonly Color ReiatsuRed = new Color(1f, 0.2f, 0.16f, 1f);
        public static readonly Color GetsugaBlue = new Color(0.4f, 0.78f, 1f, 1f);
        public static readonly Color GetsugaCore = new Color(0.93f, 0.98f, 1f, 1f);
        public static readonly Color CoffinViolet = new Color(0.62f, 0.28f, 1f, 1f);
        public static readonly Color ShunpoWhite = new Color(0.8f, 0.88f, 1f, 1f);
        public static readonly Color PetalPink = new Color(1f, 0.62f, 0.78f, 1f);
        public static readonly Color PetalPale = new Color(1f, 0.86f, 0.92f, 1f);
        public static readonly Color PetalGlint = new Color(0.95f, 0.95f, 1f, 1f);

        public static readonly Color ChadEnergy = new Color(0.65f, 0.85f, 1f, 1f);
        public static readonly Color ChadCrimson = new Color(0.85f, 0.12f, 0.15f, 1f);
        public static readonly Color ChadArmor = new Color(0.12f, 0.08f, 0.09f, 1f);

        /// <summary>
        /// The Charizard ramp runs from core to deep, with green falling from 0.95 to 0.55 to 0.15
        /// and blue from 0.6 to 0.1 to 0.02. CharizardFireMid differs from BellaFlame only in blue,
        /// 0.1 against 0.12.
        /// </summary>
        public static readonly Color CharizardFireCore = new Color(1f, 0.95f, 0.6f, 1f);
        public static readonly Color CharizardFireMid = new Color(1f, 0.55f, 0.1f, 1f);
        public static readonly Color CharizardFireDeep = new Color(0.9f, 0.15f, 0.02f, 1f);

        /// <summary>
        /// CharmyCottonShade is CharmyCotton lowered by 0.12 to 0.13 on each channel, from 0.98 to
        /// 0.86, 0.96 to 0.83 and 0.92 to 0.80. The Deidara clay pair below keeps the same spacing
        /// of 0.12 to 0.14.
        /// </summary>
        public static readonly Color CharmyCotton = new Color(0.98f, 0.96f, 0.92f, 1f);
        public static readonly Color CharmyCottonShade = new Color(0.86f, 0.83f, 0.80f, 1f);
        public static readonly Color CharmyPink = new Color(1f, 0.66f, 0.78f, 1f);

        public static readonly Color ChopperFur = new Color(0.55f, 0.34f, 0.20f, 1f);
        public static readonly Color ChopperFurDark = new Color(0.36f, 0.21f, 0.12f, 1f);
        /// <summary>
        /// ChopperDust has alpha 0.8, so it only partly covers what lies behind it where the
        /// material blends by alpha.
        /// </summary>
        public static readonly Color ChopperDust = new Color(0.62f, 0.52f, 0.40f, 0.8f);

        public static readonly Color ChosoBlood = new Color(0.62f, 0.02f, 0.05f, 1f);
        public static readonly Color ChosoBright = new Color(1f, 0.18f, 0.16f, 1f);
        public static readonly Color ChosoDark = new Color(0.25f, 0f, 0.02f, 1f);
        /// <summary>
        /// SmokeColor, HealColor, SageOrange and CursePurple have no block of their own. HealColor
        /// equals KarinHeal, and DagonWater equals IceBlue. SmokeColor's alpha is 0.55.
        /// </summary>
        public static readonly Color SmokeColor = new Color(0.92f, 0.92f, 0.9f, 0.55f);
        public static readonly Color HealColor = new Color(0.55f, 1f, 0.6f, 1f);
        public static readonly Color SageOrange = new Color(1f, 0.6f, 0.15f, 1f);
        public static readonly Color CursePurple = new Color(0.45f, 0.12f, 0.6f, 1f);
        public static readonly Color DagonWater = new Color(0.45f, 0.78f, 1f, 1f);
        public static readonly Color DagonDeep = new Color(0.05f, 0.27f, 0.55f, 1f);
        public static readonly Color DagonFoam = new Color(0.93f, 0.98f, 1f, 1f);

        public static readonly Color DeidaraClay = new Color(0.95f, 0.93f, 0.88f, 1f);
        public static readonly Color DeidaraClayShade = new Color(0.83f, 0.80f, 0.74f, 1f);
        /// <summary>
        /// DeidaraClayDark is far darker than the other two clay tones, with grayscale near 0.26
        /// against about 0.93 and 0.80. DeidaraSmoke's alpha is 0.6.
        /// </summary>
        public static readonly Color DeidaraClayDark = new Color(0.28f, 0.26f, 0.25f, 1f);
        public static readonly Color DeidaraFire = new Color(1f, 0.6f, 0.18f, 1f);
        public static readonly Color DeidaraFireCore = new Color(1f, 0.94f, 0.72f, 1f);
        public static readonly Color DeidaraSmoke = new Color(0.55f, 0.52f, 0.5f, 0.6f);

        public static readonly Color DittoPink = new Color(0.86f, 0.6f, 0.95f, 1f);
        public static readonly Color DittoDeep = new Color(0.62f, 0.35f, 0.78f, 1f);
        public static readonly Color DittoShine = new Color(1f, 0.9f, 1f, 1f);

        public static readonly Color DragoniteOrange = new Color(1f, 0.62f, 0.2f, 1f);
        public static readonly Color DragoniteTeal = new Color(0.25f, 0.85f, 0.8f, 1f);
        public static readonly Color DragoniteWind = new Color(0.82f, 0.9f, 0.95f, 1f);
        public static readonly Color DragoniteFeather = new Color(1f, 0.95f, 0.85f, 1f);
        /// <summary>
        /// The two meteor values pair a warm core with a violet glow rather than a lighter and
        /// darker shade of one hue, so a blend between them passes through muted mid tones. At t
        /// 0.5 it gives (0.875, 0.535, 0.7, 1).
        /// </summary>
        public static readonly Color DragoniteMeteorCore = new Color(1f, 0.82f, 0.5f, 1f);
        public static readonly Color DragoniteMeteorGlow = new Color(0.75f, 0.25f, 0.9f, 1f);

        public static readonly Color EeveeStar = new Color(1f, 0.92f, 0.45f, 1f);
        public static readonly Color EeveeStarEdge = new Color(1f, 0.7f, 0.25f, 1f);
        public static readonly Color EeveeBrown = new Color(0.8f, 0.58f, 0.34f, 1f);
        public static readonly Color EeveeCream = new Color(1f, 0.95f, 0.82f, 1f);
        public static readonly Color EeveeGold = new Color(1f, 0.84f, 0.35f, 1f);
        /// <summary>
        /// EeveeBoostColors holds 7 entries, indices 0 to 6. readonly only pins the array
        /// reference, so a write such as EeveeBoostColors[2] = x changes the color for every reader
        /// of Fx. An index of 7 or more throws IndexOutOfRangeException. Wrapping with i %
        /// EeveeBoostColors.Length maps i = 9 to index 2, (1, 0.9, 0.3, 1).
        /// </summary>
        public static readonly Color[] EeveeBoostColors = new Color[] {
            new Color(1f, 0.45f, 0.25f, 1f), new Color(0.3f, 0.6f, 1f, 1f), new Color(1f, 0.9f, 0.3f, 1f),
            new Color(0.85f, 0.45f, 1f, 1f), new Color(0.3f, 0.3f, 0.4f, 1f), new Color(0.45f, 0.9f, 0.45f, 1f),
            new Color(0.6f, 0.95f, 1f, 1f)
        };

        public static readonly Color EraserCloth = new Color(0.72f, 0.72f, 0.7f, 1f);
        /// <summary>
        /// EraserRed equals NamelessRed. EraserGoggle is a yellow close to, but not equal to,
        /// several other golds in this file.
        /// </summary>
        public static readonly Color EraserRed = new Color(1f, 0.12f, 0.1f, 1f);
        public static readonly Color EraserGoggle = new Color(1f, 0.88f, 0.25f, 1f);

        public static readonly Color FinralRim = new Color(0.45f, 0.95f, 0.9f, 1f);
        public static readonly Color FinralInner = new Color(0.62f, 0.4f, 1f, 1f);
        /// <summary>
        /// FinralVoid is near black with alpha 0.9, slightly see-through where blended.
        /// FriezaPurple here repeats AlakazamPurple.
        /// </summary>
        public static readonly Color FinralVoid = new Color(0.08f, 0.03f, 0.16f, 0.9f);
        public static readonly Color FriezaPink = new Color(1f, 0.35f, 0.85f, 1f);
        public static readonly Color FriezaPurple = new Color(0.7f, 0.35f, 1f, 1f);
        public static readonly Color FriezaBallColor = new Color(1f, 0.45f, 0.2f, 1f);

        /// <summary>
        /// The Gaara sand tones step down on each channel, red from 0.93 to 0.83 to 0.62. GaaraDust
        /// keeps a similar hue but uses alpha 0.55.
        /// </summary>
        public static readonly Color GaaraSandLight = new Color(0.93f, 0.81f, 0.57f, 1f);
        public static readonly Color GaaraSandMid = new Color(0.83f, 0.67f, 0.42f, 1f);
        public static readonly Color GaaraSandDark = new Color(0.62f, 0.48f, 0.29f, 1f);
        public static readonly Color GaaraDust = new Color(0.86f, 0.75f, 0.54f, 0.55f);
        public static readonly Color GarchompStone = new Color(0.55f, 0.52f, 0.48f, 1f);
        public static readonly Color GarchompDarkStone = new Color(0.35f, 0.32f, 0.30f, 1f);
        public static readonly Color GarchompSandColor = new Color(0.86f, 0.74f, 0.50f, 1f);
        public static readonly Color GarchompMagma = new Color(1f, 0.45f, 0.1f, 1f);

        /// <summary>
        /// GardevoirGold equals AceCore, and GaucheGlass equals UryuLight. Equal values stay
        /// independent fields.
        /// </summary>
        public static readonly Color GardevoirMoonWhite = new Color(1f, 0.93f, 0.98f, 1f);
        public static readonly Color GardevoirPink = new Color(1f, 0.6f, 0.85f, 1f);
        public static readonly Color GardevoirGreen = new Color(0.55f, 1f, 0.72f, 1f);
        public static readonly Color GardevoirGold = new Color(1f, 0.92f, 0.55f, 1f);
        public static readonly Color GaucheGlass = new Color(0.78f, 0.9f, 1f, 1f);
        public static readonly Color GaucheFrame = new Color(0.86f, 0.86f, 0.92f, 1f);
        public static readonly Color GaucheBeamCore = new Color(1f, 0.95f, 1f, 1f);
        public static readonly Color GaucheBeamGlow = new Color(1f, 0.55f, 0.85f, 1f);

        public static readonly Color GengarDark = new Color(0.12f, 0.03f, 0.2f, 1f);
        public static readonly Color GengarViolet = new Color(0.55f, 0.2f, 0.9f, 1f);
        public static readonly Color GengarPink = new Color(0.95f, 0.45f, 1f, 1f);

        public static readonly Color GetoDark = new Color(0.05f, 0.02f, 0.08f, 1f);
        public static readonly Color GetoPurple = new Color(0.55f, 0.22f, 0.85f, 1f);
        public static readonly Color GetoWisp = new Color(0.30f, 0.12f, 0.45f, 1f);

        public static readonly Color GinSteel = new Color(0.86f, 0.9f, 0.95f, 1f);
        /// <summary>
        /// GinGlint is opaque white, identical to SliceCore. Multiplying it by a color leaves that
        /// color unchanged, because Unity's Color * Color multiplies channel by channel.
        /// </summary>
        public static readonly Color GinGlint = new Color(1f, 1f, 1f, 1f);
        public static readonly Color GinVenom = new Color(0.62f, 0.25f, 0.85f, 1f);

        public static readonly Color GohanGold = new Color(1f, 0.85f, 0.25f, 1f);
        public static readonly Color GohanBlue = new Color(0.4f, 0.75f, 1f, 1f);

        /// <summary>
        /// The Gojo block gives three glow and core pairs, with each core brighter than its glow.
        /// Halfway from GojoBlueDeep to GojoBlueGlow gives (0.2, 0.41, 0.775, 1). GojoBlueGlow has
        /// the same value as ChakraBlue.
        /// </summary>
        public static readonly Color GojoBlueDeep = new Color(0.05f, 0.12f, 0.55f, 1f);
        public static readonly Color GojoBlueGlow = new Color(0.35f, 0.7f, 1f, 1f);
        public static readonly Color GojoRedCore = new Color(1f, 0.85f, 0.75f, 1f);
        public static readonly Color GojoRedGlow = new Color(1f, 0.12f, 0.08f, 1f);
        public static readonly Color GojoPurpleGlow = new Color(0.62f, 0.2f, 1f, 1f);
        public static readonly Color GojoPurpleCore = new Color(0.97f, 0.88f, 1f, 1f);

        public static readonly Color GonAura = new Color(0.75f, 1f, 0.35f, 1f);

        public static readonly Color GrimmjowRed = new Color(1f, 0.15f, 0.12f, 1f);
        public static readonly Color GrimmjowBlue = new Color(0.4f, 0.8f, 1f, 1f);
        public static readonly Color GrimmjowSteel = new Color(0.75f, 0.8f, 0.85f, 1f);

        public static readonly Color GyaradosFoam = new Color(0.9f, 0.97f, 1f, 1f);
        public static readonly Color GyaradosWater = new Color(0.3f, 0.65f, 1f, 1f);
        public static readonly Color GyaradosDeep = new Color(0.08f, 0.3f, 0.75f, 1f);
        public static readonly Color GyaradosRed = new Color(1f, 0.25f, 0.2f, 1f);

        public static readonly Color HanamiLeaf = new Color(0.32f, 0.55f, 0.22f, 1f);
        public static readonly Color HanamiBark = new Color(0.36f, 0.24f, 0.14f, 1f);
        public static readonly Color HanamiBarkDark = new Color(0.22f, 0.14f, 0.08f, 1f);
        public static readonly Color HanamiPetal = new Color(1f, 0.86f, 0.92f, 1f);
        public static readonly Color HanamiLight = new Color(1f, 0.93f, 0.7f, 1f);
        /// <summary>
        /// HanamiBlooms holds 5 entries, indices 0 to 4. As with the other arrays here, its
        /// elements can be overwritten, and the change is shared. Random.Range(0,
        /// HanamiBlooms.Length) with int bounds excludes the upper bound, so it yields only valid
        /// indices.
        /// </summary>
        public static readonly Color[] HanamiBlooms = new Color[] {
            new Color(1f, 0.82f, 0.9f, 1f), new Color(1f, 0.97f, 0.88f, 1f),
            new Color(0.98f, 0.72f, 0.42f, 1f), new Color(0.86f, 0.78f, 1f, 1f),
            new Color(1f, 0.92f, 0.45f, 1f)
        };

        public static readonly Color HermioneGold = new Color(1f, 0.88f, 0.55f, 1f);
        public static readonly Color HermioneFireHot = new Color(1f, 0.85f, 0.35f, 1f);
        public static readonly Color HermioneFireDeep = new Color(0.95f, 0.3f, 0.05f, 1f);
        /// <summary>
        /// HermioneBlue has the same RGB as BlastoiseWater but alpha 0.9, so the two draw alike
        /// only where alpha is ignored.
        /// </summary>
        public static readonly Color HermioneBlue = new Color(0.35f, 0.65f, 1f, 0.9f);

        public static readonly Color HidanBlood = new Color(0.78f, 0.04f, 0.06f, 1f);
        public static readonly Color HidanDarkRed = new Color(0.32f, 0.02f, 0.03f, 1f);

        public static readonly Color InoMind = new Color(0.78f, 0.55f, 1f, 1f);
        public static readonly Color InoMindCore = new Color(0.97f, 0.92f, 1f, 1f);
        /// <summary>
        /// InoRevealGlow and InoAnalyzeGlow have alphas of 0.42 and 0.45, the lowest opacities in
        /// the Ino block.
        /// </summary>
        public static readonly Color InoRevealGlow = new Color(0.86f, 0.62f, 1f, 0.42f);
        public static readonly Color InoAnalyzeGlow = new Color(0.45f, 1f, 0.86f, 0.45f);
        public static readonly Color InoHeal = new Color(0.45f, 1f, 0.72f, 1f);

        public static readonly Color ItachiRed = new Color(1f, 0.16f, 0.1f, 1f);

        /// <summary>
        /// JiraiyaOil has alpha 0.9 and JiraiyaSmoke 0.6. Multiplying either by a float also lowers
        /// that alpha, so JiraiyaSmoke * 0.5 ends at 0.3.
        /// </summary>
        public static readonly Color JiraiyaOil = new Color(0.55f, 0.27f, 0.05f, 0.9f);
        public static readonly Color JiraiyaHair = new Color(0.93f, 0.93f, 0.89f, 1f);
        public static readonly Color JiraiyaSmoke = new Color(0.93f, 0.92f, 0.9f, 0.6f);

        public static readonly Color JogoLava = new Color(1f, 0.42f, 0.06f, 1f);
        public static readonly Color JogoLavaCore = new Color(1f, 0.86f, 0.38f, 1f);
        public static readonly Color JogoEmber = new Color(1f, 0.62f, 0.16f, 1f);
        public static readonly Color JogoFlameRed = new Color(0.95f, 0.18f, 0.03f, 1f);
        public static readonly Color JogoRock = new Color(0.13f, 0.10f, 0.09f, 1f);
        /// <summary>
        /// The Jogo tornado trio darkens steeply, with red going 1 to 0.95 to 0.45 while green goes
        /// 0.4 to 0.08 to 0.01. JogoSmoke further down is the block's only translucent value, at
        /// alpha 0.6.
        /// </summary>
        public static readonly Color JogoTornadoHot = new Color(1f, 0.4f, 0.28f, 1f);
        public static readonly Color JogoTornadoRed = new Color(0.95f, 0.08f, 0.04f, 1f);
        public static readonly Color JogoTornadoDeep = new Color(0.45f, 0.01f, 0.02f, 1f);
        public static readonly Color JogoSmoke = new Color(0.16f, 0.13f, 0.12f, 0.6f);

        public static readonly Color JolteonYellow = new Color(1f, 0.9f, 0.25f, 1f);
        public static readonly Color JolteonWhite = new Color(1f, 1f, 0.9f, 1f);
        public static readonly Color JolteonBlue = new Color(0.6f, 0.85f, 1f, 1f);

        public static readonly Color JuliusGold = new Color(1f, 0.82f, 0.35f, 1f);
        public static readonly Color JuliusPale = new Color(1f, 0.96f, 0.82f, 1f);
        public static readonly Color JuliusCyan = new Color(0.5f, 0.95f, 1f, 1f);

        public static readonly Color KakashiBoltCore = new Color(0.93f, 0.97f, 1f, 1f);
        public static readonly Color KakashiBoltGlow = new Color(0.42f, 0.66f, 1f, 1f);
        public static readonly Color KakashiEyeRed = new Color(1f, 0.1f, 0.06f, 1f);

        /// <summary>
        /// KakuzuThread is almost black. Two others in this block are translucent: KakuzuStoneDust
        /// at alpha 0.8 and KakuzuWind at 0.55.
        /// </summary>
        public static readonly Color KakuzuThread = new Color(0.04f, 0.035f, 0.032f, 1f);
        public static readonly Color KakuzuStoneDust = new Color(0.42f, 0.4f, 0.38f, 0.8f);
        public static readonly Color KakuzuStoneChip = new Color(0.2f, 0.19f, 0.18f, 1f);
        public static readonly Color KakuzuMask = new Color(0.86f, 0.83f, 0.74f, 1f);
        public static readonly Color KakuzuFireBand = new Color(0.92f, 0.34f, 0.08f, 1f);
        public static readonly Color KakuzuWindBand = new Color(0.35f, 0.8f, 0.72f, 1f);
        public static readonly Color KakuzuWind = new Color(0.86f, 0.95f, 1f, 0.55f);
        public static readonly Color KakuzuHeartRed = new Color(0.78f, 0.06f, 0.1f, 1f);

        /// <summary>
        /// KarinHeal equals HealColor, and KarinGold equals MayuriGold.
        /// </summary>
        public static readonly Color KarinChakra = new Color(1f, 0.45f, 0.2f, 1f);
        public static readonly Color KarinChakraCore = new Color(1f, 0.86f, 0.55f, 1f);
        public static readonly Color KarinGold = new Color(1f, 0.8f, 0.25f, 1f);
        public static readonly Color KarinHeal = new Color(0.55f, 1f, 0.6f, 1f);

        /// <summary>
        /// KenpachiGold equals MinatoGold, and KenpachiCrack equals SnorlaxCrack.
        /// </summary>
        public static readonly Color KenpachiGold = new Color(1f, 0.86f, 0.3f, 1f);
        public static readonly Color KenpachiPale = new Color(1f, 0.97f, 0.8f, 1f);
        public static readonly Color KenpachiRed = new Color(0.95f, 0.12f, 0.08f, 1f);
        public static readonly Color KenpachiDark = new Color(0.18f, 0.03f, 0.03f, 1f);
        public static readonly Color KenpachiCrack = new Color(0.12f, 0.1f, 0.08f, 1f);

        public static readonly Color KibaCoat = new Color(0.7f, 0.53f, 0.33f, 1f);
        public static readonly Color KibaSaddle = new Color(0.42f, 0.3f, 0.19f, 1f);
        public static readonly Color KibaEar = new Color(0.26f, 0.17f, 0.11f, 1f);
        public static readonly Color KibaPale = new Color(0.86f, 0.76f, 0.6f, 1f);
        public static readonly Color KibaWind = new Color(0.96f, 0.92f, 0.84f, 1f);
        /// <summary>
        /// KibaScentGlow has alpha 0.45, while KibaScentLine beside it is opaque. Its hue is close
        /// but not equal.
        /// </summary>
        public static readonly Color KibaScentGlow = new Color(1f, 0.85f, 0.18f, 0.45f);
        public static readonly Color KibaScentLine = new Color(0.86f, 0.9f, 0.25f, 1f);

        public static readonly Color KillerBSkinColor = new Color(0.56f, 0.17f, 0.36f, 1f);
        public static readonly Color KillerBDarkSkinColor = new Color(0.36f, 0.09f, 0.24f, 1f);
        public static readonly Color KillerBBellyColor = new Color(0.86f, 0.6f, 0.7f, 1f);
        public static readonly Color KillerBSuckerColor = new Color(0.97f, 0.78f, 0.8f, 1f);
        public static readonly Color KillerBInkColor = new Color(0.035f, 0.03f, 0.05f, 1f);

        public static readonly Color KirishimaRed = new Color(0.9f, 0.16f, 0.12f, 1f);
        public static readonly Color KirishimaRock = new Color(0.42f, 0.36f, 0.34f, 1f);
        public static readonly Color KirishimaCrack = new Color(1f, 0.35f, 0.15f, 1f);

        public static readonly Color KrillinYellow = new Color(1f, 0.9f, 0.35f, 1f);
        public static readonly Color KrillinKi = new Color(1f, 0.75f, 0.3f, 1f);

        public static readonly Color KurapikaSteel = new Color(0.75f, 0.78f, 0.85f, 1f);
        public static readonly Color KurapikaRed = new Color(1f, 0.15f, 0.2f, 1f);
        public static readonly Color KurapikaHolyGlow = new Color(0.75f, 1f, 0.8f, 1f);

        public static readonly Color LucarioCore = new Color(0.85f, 0.95f, 1f, 1f);
        public static readonly Color LucarioBlue = new Color(0.3f, 0.6f, 1f, 1f);
        public static readonly Color LucarioDeep = new Color(0.1f, 0.25f, 0.85f, 1f);

        public static readonly Color LuckCore = new Color(1f, 1f, 0.92f, 1f);
        public static readonly Color LuckGlow = new Color(1f, 0.9f, 0.35f, 1f);
        public static readonly Color LuckEdge = new Color(0.55f, 0.85f, 1f, 1f);

        public static readonly Color LugiaSilver = new Color(0.9f, 0.94f, 1f, 1f);
        public static readonly Color LugiaBlue = new Color(0.4f, 0.6f, 0.95f, 1f);
        public static readonly Color LugiaSky = new Color(1f, 0.85f, 0.45f, 1f);

        /// <summary>
        /// MachampDust is the only translucent Machamp value, at alpha 0.7.
        /// </summary>
        public static readonly Color MachampFist = new Color(1f, 0.45f, 0.15f, 1f);
        public static readonly Color MachampFistCore = new Color(1f, 0.9f, 0.6f, 1f);
        public static readonly Color MachampDust = new Color(0.62f, 0.55f, 0.45f, 0.7f);

        public static readonly Color MadaraBlue = new Color(0.3f, 0.55f, 1f, 1f);
        public static readonly Color MadaraShadow = new Color(0.22f, 0.08f, 0.34f, 1f);
        public static readonly Color MahitoSoul = new Color(0.62f, 0.72f, 1f, 1f);
        public static readonly Color MahitoStitch = new Color(0.16f, 0.12f, 0.18f, 1f);
        public static readonly Color MahitoHand = new Color(0.72f, 0.76f, 0.84f, 1f);
        /// <summary>
        /// MahitoFlesh holds 5 entries, indices 0 to 4. The array reference is fixed, but its
        /// elements aren't. Index 2 is the darkest, with grayscale about 0.36.
        /// </summary>
        public static readonly Color[] MahitoFlesh = new Color[] {
            new Color(0.86f, 0.68f, 0.66f, 1f), new Color(0.62f, 0.60f, 0.70f, 1f),
            new Color(0.55f, 0.27f, 0.32f, 1f), new Color(0.78f, 0.74f, 0.62f, 1f),
            new Color(0.42f, 0.44f, 0.58f, 1f)
        };

        public static readonly Color MalfoyGust = new Color(0.78f, 0.95f, 0.85f, 1f);
        public static readonly Color MalfoySnake = new Color(0.08f, 0.16f, 0.10f, 1f);
        public static readonly Color MalfoySnakeBelly = new Color(0.55f, 0.6f, 0.42f, 1f);
        public static readonly Color MalfoyEye = new Color(0.9f, 1f, 0.45f, 1f);
        public static readonly Color MalfoyWood = new Color(0.17f, 0.10f, 0.06f, 1f);
        public static readonly Color MalfoyWoodDark = new Color(0.09f, 0.05f, 0.03f, 1f);
        public static readonly Color MalfoyGilt = new Color(0.85f, 0.68f, 0.3f, 1f);
        /// <summary>
        /// The Malfoy fiend colors form another hot-to-deep ramp, with green from 0.82 to 0.42 to
        /// 0.08. MalfoyFiendHot equals JuliusGold.
        /// </summary>
        public static readonly Color MalfoyFiendHot = new Color(1f, 0.82f, 0.35f, 1f);
        public static readonly Color MalfoyFiendFire = new Color(1f, 0.42f, 0.08f, 1f);
        public static readonly Color MalfoyFiendDeep = new Color(0.75f, 0.08f, 0.02f, 1f);

        /// <summary>
        /// MayuriToxic has the same RGB as OrochimaruPoison, which uses alpha 0.85 instead of 1.
        /// </summary>
        public static readonly Color MayuriGold = new Color(1f, 0.8f, 0.25f, 1f);
        public static readonly Color MayuriToxic = new Color(0.55f, 0.95f, 0.25f, 1f);
        public static readonly Color MayuriViolet = new Color(0.55f, 0.2f, 0.7f, 1f);
        public static readonly Color MewtwoViolet = new Color(0.68f, 0.35f, 1f, 1f);
        public static readonly Color MewtwoPink = new Color(1f, 0.52f, 0.88f, 1f);
        public static readonly Color MewtwoPale = new Color(0.93f, 0.85f, 1f, 1f);

        public static readonly Color MimosaLeaf = new Color(0.22f, 0.58f, 0.24f, 1f);
        public static readonly Color MimosaLeafDark = new Color(0.12f, 0.36f, 0.14f, 1f);
        public static readonly Color MimosaPetal = new Color(1f, 0.62f, 0.8f, 1f);
        public static readonly Color MimosaPetalPale = new Color(1f, 0.88f, 0.94f, 1f);
        public static readonly Color MimosaHeal = new Color(0.7f, 1f, 0.7f, 1f);

        public static readonly Color MinatoGold = new Color(1f, 0.86f, 0.3f, 1f);

        public static readonly Color NamelessGlass = new Color(0.82f, 0.94f, 1f, 1f);
        public static readonly Color NamelessSnake = new Color(0.2f, 0.32f, 0.16f, 1f);
        public static readonly Color NamelessSnakeBelly = new Color(0.62f, 0.66f, 0.42f, 1f);
        public static readonly Color NamelessImperio = new Color(0.45f, 0.95f, 0.55f, 1f);
        public static readonly Color NamelessRed = new Color(1f, 0.12f, 0.1f, 1f);
        public static readonly Color NamelessGold = new Color(0.95f, 0.76f, 0.3f, 1f);
        public static readonly Color NamelessGem = new Color(0.1f, 0.55f, 0.32f, 1f);

        /// <summary>
        /// Both storm tones are translucent, NamiStormTop at alpha 0.85 and NamiStormUnder at 0.95.
        /// </summary>
        public static readonly Color NamiStormTop = new Color(0.42f, 0.44f, 0.5f, 0.85f);
        public static readonly Color NamiStormUnder = new Color(0.16f, 0.17f, 0.22f, 0.95f);
        public static readonly Color NamiBolt = new Color(1f, 0.95f, 0.55f, 1f);
        public static readonly Color NamiBoltGlow = new Color(0.55f, 0.75f, 1f, 1f);

        public static readonly Color NaoyaCream = new Color(0.98f, 0.94f, 0.78f, 1f);
        public static readonly Color NaoyaGold = new Color(0.95f, 0.74f, 0.32f, 1f);
        /// <summary>
        /// NaoyaLastHop is the only dictionary in this block and its only mutable collection
        /// besides the three arrays. It pairs each uint key with one Vector3 and one float.
        /// KeyValuePair is read-only, so an update assigns a whole new pair through the indexer.
        /// Reading a missing key with the indexer throws KeyNotFoundException, whereas TryGetValue
        /// returns false. Being static, its entries last until removed and are shared by every Fx
        /// caller.
        /// </summary>
        private static readonly Dictionary<uint, KeyValuePair<Vector3, float>> NaoyaLastHop = new Dictionary<uint, KeyValuePair<Vector3, float>>();
        /// <summary>
        /// ChakraBlue equals GojoBlueGlow. ChakraCore, ChidoriBlue and RaijinYellow are unprefixed
        /// entries placed alongside the Naoya block.
        /// </summary>
        public static readonly Color ChakraBlue = new Color(0.35f, 0.7f, 1f, 1f);
        public static readonly Color ChakraCore = new Color(0.9f, 0.97f, 1f, 1f);
        public static readonly Color ChidoriBlue = new Color(0.6f, 0.82f, 1f, 1f);
        public static readonly Color RaijinYellow = new Color(1f, 0.85f, 0.25f, 1f);
        public static readonly Color GumPink = new Color(1f, 0.45f, 0.75f, 1f);

        public static readonly Color GodspeedBlue = new Color(0.62f, 0.86f, 1f, 1f);
        /// <summary>
        /// Gold carries no prefix, yet it differs from the many prefixed golds in this file, such
        /// as MinatoGold (1, 0.86, 0.3). Swapping one for another changes the shade.
        /// </summary>
        public static readonly Color Gold = new Color(1f, 0.76f, 0.28f, 1f);
        public static readonly Color NenWhite = new Color(1f, 0.92f, 0.97f, 1f);

        public static readonly Color ObitoSwirlCore = new Color(0.03f, 0.01f, 0.05f, 1f);
        public static readonly Color ObitoSwirlEdge = new Color(0.46f, 0.28f, 0.66f, 1f);
        /// <summary>
        /// ObitoGhostColor has alpha 0.30, the most transparent value in the Obito block.
        /// </summary>
        public static readonly Color ObitoGhostColor = new Color(0.78f, 0.84f, 0.98f, 0.30f);
        public static readonly Color ObitoCrimson = new Color(0.85f, 0.10f, 0.16f, 1f);

        public static readonly Color OrihimeGold = new Color(1f, 0.8f, 0.35f, 1f);
        public static readonly Color OrihimeWarm = new Color(1f, 0.93f, 0.7f, 1f);

        public static readonly Color OrochimaruScale = new Color(0.14f, 0.13f, 0.18f, 1f);
        public static readonly Color OrochimaruEye = new Color(1f, 0.85f, 0.2f, 1f);
        /// <summary>
        /// OrochimaruPoison repeats MayuriToxic's RGB at alpha 0.85. OrochimaruCurse sits near
        /// black, so it shows mostly through its glow partner.
        /// </summary>
        public static readonly Color OrochimaruPoison = new Color(0.55f, 0.95f, 0.25f, 0.85f);
        public static readonly Color OrochimaruCurse = new Color(0.03f, 0.02f, 0.04f, 1f);
        public static readonly Color OrochimaruCurseGlow = new Color(0.45f, 0.1f, 0.6f, 1f);

        public static readonly Color PainForce = new Color(0.86f, 0.82f, 1f, 1f);
        public static readonly Color PainViolet = new Color(0.55f, 0.38f, 0.95f, 1f);
        public static readonly Color PainDark = new Color(0.035f, 0.025f, 0.05f, 1f);
        public static readonly Color PainRock = new Color(0.44f, 0.40f, 0.36f, 1f);
        public static readonly Color PainSoul = new Color(1f, 0.92f, 0.62f, 1f);

        /// <summary>
        /// These unprefixed effect colors include a fire ramp, FireCore, FireGlow and FireDeep.
        /// Halfway from FireCore to FireDeep gives (0.925, 0.52, 0.26, 1). PissYellow below has
        /// alpha 0.85.
        /// </summary>
        public static readonly Color BoltCore = new Color(1f, 1f, 0.88f, 1f);
        public static readonly Color BoltGlow = new Color(1f, 0.86f, 0.12f, 1f);
        public static readonly Color FireCore = new Color(1f, 0.92f, 0.5f, 1f);
        public static readonly Color FireGlow = new Color(1f, 0.42f, 0.06f, 1f);
        public static readonly Color FireDeep = new Color(0.85f, 0.12f, 0.02f, 1f);
        public static readonly Color BeamGlow = new Color(1f, 0.5f, 0.08f, 1f);
        public static readonly Color BeamMid = new Color(1f, 0.82f, 0.30f, 1f);
        public static readonly Color DirtColor = new Color(0.36f, 0.25f, 0.15f, 1f);
        public static readonly Color DustColor = new Color(0.6f, 0.5f, 0.38f, 1f);
        public static readonly Color CrackColor = new Color(0.1f, 0.07f, 0.04f, 1f);
        public static readonly Color GunkPurple = new Color(0.55f, 0.14f, 0.78f, 1f);
        public static readonly Color GunkDark = new Color(0.26f, 0.04f, 0.38f, 1f);
        public static readonly Color GunkLight = new Color(0.82f, 0.5f, 1f, 1f);
        public static readonly Color PissYellow = new Color(1f, 0.88f, 0.22f, 0.85f);

        public static readonly Color TrickPink = new Color(1f, 0.42f, 0.78f, 1f);
        public static readonly Color TrickViolet = new Color(0.62f, 0.38f, 1f, 1f);

        /// <summary>
        /// RikaSkin has alpha 0.97, just short of opaque, so under alpha blending a little of the
        /// background still shows through.
        /// </summary>
        public static readonly Color RikaSkin = new Color(0.93f, 0.93f, 0.96f, 0.97f);

        public static readonly Color RobinSkin = new Color(0.93f, 0.8f, 0.7f, 1f);
        public static readonly Color RobinPetal = new Color(1f, 0.55f, 0.75f, 1f);
        public static readonly Color RobinPetalDeep = new Color(0.85f, 0.3f, 0.55f, 1f);

        /// <summary>
        /// PatronusColor has alpha 0.55, and RonBrokenSpiderGlow has alpha 0.85. The other values
        /// in this run are opaque.
        /// </summary>
        public static readonly Color PatronusColor = new Color(0.78f, 0.9f, 1f, 0.55f);
        public static readonly Color LumosColor = new Color(1f, 0.95f, 0.82f, 1f);
        public static readonly Color HighlightColor = new Color(1f, 0.82f, 0.3f, 1f);
        public static readonly Color CurseColor = new Color(0.15f, 1f, 0.3f, 1f);
        public static readonly Color CurseCore = new Color(0.85f, 1f, 0.85f, 1f);
        public static readonly Color RonBrokenSlug = new Color(0.45f, 0.55f, 0.18f, 1f);
        public static readonly Color RonBrokenSlime = new Color(0.7f, 0.85f, 0.35f, 1f);
        public static readonly Color RonBrokenStone = new Color(0.62f, 0.60f, 0.56f, 1f);
        public static readonly Color RonBrokenStoneDark = new Color(0.38f, 0.36f, 0.33f, 1f);
        public static readonly Color RonBrokenSpiderGlow = new Color(0.75f, 1f, 0.5f, 0.85f);
        public static readonly Color RukiaWhite = new Color(0.94f, 0.97f, 1f, 1f);
        public static readonly Color RukiaIce = new Color(0.62f, 0.84f, 1f, 1f);
        public static readonly Color RukiaDeep = new Color(0.35f, 0.6f, 0.95f, 1f);
        public static readonly Color RukiaKido = new Color(1f, 0.95f, 0.62f, 1f);

        public static readonly Color SaiInkColor = new Color(0.02f, 0.02f, 0.03f, 1f);
        public static readonly Color SaiPaper = new Color(0.93f, 0.9f, 0.82f, 1f);

        public static readonly Color SakuraPink = new Color(1f, 0.42f, 0.68f, 1f);
        public static readonly Color SakuraPinkCore = new Color(1f, 0.84f, 0.92f, 1f);
        public static readonly Color SakuraHealGreen = new Color(0.45f, 1f, 0.55f, 1f);
        public static readonly Color SakuraSlugBlue = new Color(0.74f, 0.88f, 1f, 1f);
        public static readonly Color SakuraSealPurple = new Color(0.66f, 0.2f, 0.9f, 1f);
        public static readonly Color SakuraMarkDark = new Color(0.11f, 0.02f, 0.14f, 1f);
        public static readonly Color SakuraRock = new Color(0.40f, 0.35f, 0.30f, 1f);

        /// <summary>
        /// Both Amaterasu values are translucent, AmaterasuRed at alpha 0.85 and AmaterasuBlack at
        /// 0.95. AmaterasuBlack's green is exactly 0.
        /// </summary>
        public static readonly Color AmaterasuRed = new Color(0.45f, 0.03f, 0.06f, 0.85f);
        public static readonly Color AmaterasuBlack = new Color(0.02f, 0f, 0.03f, 0.95f);

        public static readonly Color SecreWhite = new Color(0.97f, 0.96f, 1f, 1f);
        public static readonly Color SecreViolet = new Color(0.55f, 0.35f, 0.95f, 1f);
        public static readonly Color SecreInk = new Color(0.08f, 0.06f, 0.12f, 1f);
        public static readonly Color ShadowPurple = new Color(0.5f, 0.18f, 0.85f, 1f);
        public static readonly Color ShadowGreen = new Color(0.45f, 1f, 0.6f, 1f);
        public static readonly Color ShadowDark = new Color(0.06f, 0.02f, 0.1f, 1f);

        public static readonly Color BoneWhite = new Color(0.92f, 0.90f, 0.82f, 1f);
        public static readonly Color ShikamaruInk = new Color(0.03f, 0.02f, 0.05f, 1f);

        public static readonly Color ShinjiPink = new Color(1f, 0.62f, 0.82f, 1f);
        public static readonly Color ShinjiCrimson = new Color(0.9f, 0.08f, 0.12f, 1f);
        public static readonly Color ShinjiEmber = new Color(1f, 0.45f, 0.12f, 1f);

        public static readonly Color SnorlaxDust = new Color(0.62f, 0.56f, 0.48f, 1f);
        public static readonly Color SnorlaxCrack = new Color(0.12f, 0.1f, 0.08f, 1f);
        public static readonly Color SnorlaxDrowsy = new Color(0.78f, 0.74f, 1f, 1f);
        public static readonly Color SnorlaxZ = new Color(0.85f, 0.9f, 1f, 1f);
        /// <summary>
        /// SnorlaxWall is the one teal in a block of dusts, crack tones and pale hues. SnorlaxCrack
        /// above equals KenpachiCrack.
        /// </summary>
        public static readonly Color SnorlaxWall = new Color(0.35f, 0.75f, 0.8f, 1f);
        public static readonly Color SnorlaxDrumRed = new Color(1f, 0.35f, 0.15f, 1f);
        public static readonly Color SnorlaxHeal = new Color(0.65f, 1f, 0.75f, 1f);

        public static readonly Color StarrkBlue = new Color(0.45f, 0.75f, 1f, 1f);
        public static readonly Color StarrkWhite = new Color(0.88f, 0.95f, 1f, 1f);

        /// <summary>
        /// TobiramaBolt equals YoruichiBolt further down. The two are separate fields.
        /// </summary>
        public static readonly Color SukunaCut = new Color(1f, 0.93f, 0.93f, 1f);
        public static readonly Color SukunaRed = new Color(0.95f, 0.10f, 0.14f, 1f);
        public static readonly Color TobiramaBolt = new Color(0.72f, 0.9f, 1f, 1f);

        public static readonly Color TodorokiFire = new Color(1f, 0.38f, 0.12f, 1f);
        public static readonly Color TodorokiFireCore = new Color(1f, 0.90f, 0.60f, 1f);
        public static readonly Color TodorokiIce = new Color(0.65f, 0.88f, 1f, 1f);

        public static readonly Color TokoyamiDark = new Color(0.07f, 0.04f, 0.11f, 1f);
        public static readonly Color TokoyamiGlow = new Color(0.50f, 0.22f, 0.85f, 1f);
        public static readonly Color TokoyamiEyes = new Color(1f, 0.9f, 0.45f, 1f);
        public static readonly Color IceCore = new Color(0.85f, 0.97f, 1f, 1f);
        /// <summary>
        /// IceBlue equals DagonWater. IceGlass is the translucent entry of the Ice trio.
        /// </summary>
        public static readonly Color IceBlue = new Color(0.45f, 0.78f, 1f, 1f);
        public static readonly Color IceGlass = new Color(0.65f, 0.88f, 1f, 0.55f);
        public static readonly Color TransmuteGreen = new Color(0.35f, 1f, 0.55f, 1f);

        public static readonly Color UlquiorraGreen = new Color(0.30f, 1f, 0.55f, 1f);
        public static readonly Color UlquiorraPale = new Color(0.8f, 1f, 0.85f, 1f);
        public static readonly Color UlquiorraBlack = new Color(0.03f, 0.04f, 0.04f, 1f);

        public static readonly Color UraharaCrimson = new Color(0.9f, 0.08f, 0.15f, 1f);
        public static readonly Color UraharaHot = new Color(1f, 0.5f, 0.5f, 1f);
        public static readonly Color UraharaGateGlow = new Color(0.70f, 1f, 0.82f, 1f);
        public static readonly Color UraharaWood = new Color(0.22f, 0.16f, 0.11f, 1f);

        public static readonly Color UrarakaPink = new Color(1f, 0.55f, 0.75f, 1f);
        public static readonly Color UrarakaPale = new Color(1f, 0.85f, 0.92f, 1f);
        public static readonly Color UrarakaRock = new Color(0.46f, 0.42f, 0.40f, 1f);
        public static readonly Color UryuLight = new Color(0.78f, 0.9f, 1f, 1f);
        public static readonly Color UryuBlue = new Color(0.35f, 0.62f, 1f, 1f);

        /// <summary>
        /// VenusaurSun equals AizenBolt. VenusaurDeepLeaf is VenusaurLeaf darkened unevenly, with
        /// red scaled by 0.4 but green only by 0.6.
        /// </summary>
        public static readonly Color VenusaurSun = new Color(1f, 0.93f, 0.55f, 1f);
        public static readonly Color VenusaurSunEdge = new Color(1f, 0.75f, 0.2f, 1f);
        public static readonly Color VenusaurLeaf = new Color(0.3f, 0.75f, 0.32f, 1f);
        public static readonly Color VenusaurDeepLeaf = new Color(0.12f, 0.45f, 0.18f, 1f);
        public static readonly Color VenusaurSpore = new Color(0.78f, 0.62f, 0.95f, 1f);
        public static readonly Color VenusaurRoot = new Color(0.42f, 0.27f, 0.14f, 1f);

        public static readonly Color YamatoLeafGreen = new Color(0.27f, 0.55f, 0.2f, 1f);
        public static readonly Color YamatoDirt = new Color(0.36f, 0.27f, 0.18f, 1f);
        public static readonly Color YamatoChip = new Color(0.62f, 0.45f, 0.27f, 1f);

        public static readonly Color YoruichiBolt = new Color(0.72f, 0.9f, 1f, 1f);
        public static readonly Color YoruichiGold = new Color(1f, 0.88f, 0.45f, 1f);
        public static readonly Color YoruichiCatBlack = new Color(0.06f, 0.05f, 0.07f, 1f);
        public static readonly Color YoruichiEye = new Color(1f, 0.8f, 0.2f, 1f);

        public static readonly Color YutaCursed = new Color(0.62f, 0.22f, 0.95f, 1f);
        public static readonly Color YutaCursedDark = new Color(0.08f, 0.02f, 0.12f, 1f);
        public static readonly Color YutaCursedCore = new Color(0.93f, 0.85f, 1f, 1f);
        public static readonly Color YutaPositive = new Color(0.88f, 0.96f, 1f, 1f);
        public static readonly Color YutaDashTrail = new Color(0.85f, 0.82f, 1f, 1f);

        public static readonly Color ZetsuPale = new Color(0.92f, 0.95f, 0.86f, 1f);
        public static readonly Color ZetsuLeaf = new Color(0.35f, 0.62f, 0.28f, 1f);
        public static readonly Color ZetsuSpore = new Color(0.85f, 0.95f, 0.7f, 1f);
        /// <summary>
        /// ZetsuSporeGlow has alpha 0.42 against the opaque ZetsuSpore.
        /// </summary>
        public static readonly Color ZetsuSporeGlow = new Color(0.7f, 1f, 0.45f, 0.42f);

        public static readonly Color ZoraEmber = new Color(1f, 0.45f, 0.1f, 1f);
        public static readonly Color ZoraEmberHot = new Color(1f, 0.8f, 0.35f, 1f);
        public static readonly Color ZoraAsh = new Color(0.55f, 0.53f, 0.5f, 1f);
        /// <summary>
        /// ZoraAshDark is about 0.45 times ZoraAsh on each color channel, (0.25, 0.24, 0.23)
        /// against (0.55, 0.53, 0.5). Computing it as ZoraAsh * 0.45 would also drop alpha to 0.45,
        /// because Color * float scales alpha too.
        /// </summary>
        public static readonly Color ZoraAshDark = new Color(0.25f, 0.24f, 0.23f, 1f);
    }
}
