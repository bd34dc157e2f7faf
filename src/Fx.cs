/*
 * Defines the numeric codes of the Fx class as public integer constants, one per named effect
 * step, alongside a few private static caches (materials, a shader and bool flags) that start out
 * null or false. Every code is a compile-time constant, so each place that reads one gets the
 * literal value compiled in, and changing a number means rebuilding the code that reads it. Codes
 * form blocks of one hundred: the value divided by 100 gives the block and the remainder gives the
 * step, so 15601 is block 156, step 1. Declaration order does not follow numeric order.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using TMPro;

namespace JujutsuWand
{
    internal static partial class Fx
    {
        /// <summary>
        /// The block rule works the same for four-digit codes: 7101 / 100 = 71 with remainder 1, so
        /// SlashCode is step 1 of block 71. Every block below 100 gives a four-digit code, and
        /// every block from 100 up gives a five-digit one. The lowest code in the class is 7101 and
        /// the highest is 23506, far inside the int range.
        /// </summary>
        public const int SlashCode = 7101;
        /// <summary>
        /// RikaSummonCode and RikaStrikeCode take steps 1 and 2 of block 72. Step 3 of that block,
        /// RikaEndCode, is declared much further down, so looking only at these lines would not
        /// show that 7203 is already in use.
        /// </summary>
        public const int RikaSummonCode = 7201;
        public const int RikaStrikeCode = 7202;

        /// <summary>
        /// Static reference fields start as null, so lineMaterial is null until something assigns
        /// it. Because the class is static, one value is shared by every caller. A Unity Material
        /// that has been destroyed compares equal to null through Unity's overloaded == operator,
        /// even though the field still holds the reference.
        /// </summary>
        private static Material lineMaterial;
        /// <summary>
        /// Static bool fields start false. This flag is not reset when a scene loads; it keeps its
        /// last assigned value until code sets it again.
        /// </summary>
        private static bool shaderChecked;
        /// <summary>
        /// poofFailed is a separate flag from shaderChecked. A true value in one says nothing about
        /// the other, and each keeps its own value for as long as the static class stays loaded.
        /// </summary>
        private static bool poofFailed;
        /// <summary>
        /// The Absol codes fill steps 1 to 6 of block 156. AbsolPerishCode (15605) and
        /// AbsolPerishMarkCode (15606) are separate values, so a check for one never matches the
        /// other.
        /// </summary>
        public const int AbsolSlashCode = 15601;
        public const int AbsolSuckerCode = 15602;
        public const int AbsolMeanLookCode = 15603;
        public const int AbsolSenseCode = 15604;
        public const int AbsolPerishCode = 15605;
        public const int AbsolPerishMarkCode = 15606;
        /// <summary>
        /// The Ace codes fill steps 1 to 7 of block 205. The charge and throw codes, 20505 and
        /// 20506, sit next to each other as two distinct steps.
        /// </summary>
        public const int AceFistCode = 20501;
        public const int AceFliesCode = 20502;
        public const int AcePillarCode = 20503;
        public const int AceBodyCode = 20504;
        public const int AceEnteiChargeCode = 20505;
        public const int AceEnteiThrowCode = 20506;
        public const int AceBurnCode = 20507;
        /// <summary>
        /// Block 162 holds the six Aizen codes. AizenKurohitsugiCode (16201) and KurohitsugiCode
        /// (7805) share part of their names but not their values, so comparing a code against one
        /// of them never matches the other.
        /// </summary>
        public const int AizenKurohitsugiCode = 16201;
        public const int AizenRaikohoCode = 16202;
        public const int AizenKyokaCode = 16203;
        public const int AizenKyokaEndCode = 16204;
        public const int AizenDankuCode = 16205;
        public const int AizenHogyokuCode = 16206;
        /// <summary>
        /// Block 144 holds the Alakazam codes, steps 1 to 6. AlakazamPsychicCode (14401) and
        /// AlakazamPsychicLandCode (14402) are separate steps.
        /// </summary>
        public const int AlakazamPsychicCode = 14401;
        public const int AlakazamPsychicLandCode = 14402;
        public const int AlakazamFutureCode = 14403;
        public const int AlakazamTeleportCode = 14404;
        public const int AlakazamReflectCode = 14405;
        public const int AlakazamSwitchCode = 14406;
        /// <summary>
        /// Block 215 holds the AllMight codes, steps 1 to 7. AllMightHereCode (21503) and
        /// AllMightHereFromCode (21504) differ by one and are separate values.
        /// </summary>
        public const int AllMightTexasCode = 21501;
        public const int AllMightCarolinaCode = 21502;
        public const int AllMightHereCode = 21503;
        public const int AllMightHereFromCode = 21504;
        public const int AllMightSmileCode = 21505;
        public const int AllMightLeapCode = 21506;
        public const int AllMightBlastCode = 21507;
        /// <summary>
        /// Block 174 holds the Asta codes. AstaGuardCode and AstaGuardBlockCode take steps 4 and 5,
        /// so each has its own value.
        /// </summary>
        public const int AstaMeteorLeapCode = 17401;
        public const int AstaMeteorImpactCode = 17402;
        public const int AstaThrustCode = 17403;
        public const int AstaGuardCode = 17404;
        public const int AstaGuardBlockCode = 17405;
        public const int AstaSenseCode = 17406;
        public const int AstaBlackCode = 17407;
        /// <summary>
        /// Block 209 holds the six Bakugo codes, 20901 to 20906, with no gaps between them.
        /// </summary>
        public const int BakugoApCode = 20901;
        public const int BakugoClusterCode = 20902;
        public const int BakugoStunCode = 20903;
        public const int BakugoDazeCode = 20904;
        public const int BakugoJumpCode = 20905;
        public const int BakugoHowitzerCode = 20906;
        /// <summary>
        /// Block 127 holds eight Bellatrix codes. The three dagger codes, hop, land and pick, take
        /// steps 3, 4 and 5 in that order.
        /// </summary>
        public const int BellatrixIncendioCode = 12701;
        public const int BellatrixBurnCode = 12702;
        public const int BellatrixDaggerHopCode = 12703;
        public const int BellatrixDaggerLandCode = 12704;
        public const int BellatrixDaggerPickCode = 12705;
        public const int BellatrixCackleCode = 12706;
        public const int BellatrixMarkCode = 12707;
        public const int BellatrixGeminioCode = 12708;
        /// <summary>
        /// Block 149 holds the Blastoise codes, steps 1 to 6. The shell start and end codes, 14903
        /// and 14904, are adjacent.
        /// </summary>
        public const int BlastoiseBashCode = 14901;
        public const int BlastoiseSpinCode = 14902;
        public const int BlastoiseShellCode = 14903;
        public const int BlastoiseShellEndCode = 14904;
        public const int BlastoiseRainCode = 14905;
        public const int BlastoiseCannonCode = 14906;
        /// <summary>
        /// Block 78 holds codes with three different name prefixes: ZabimaruCode and
        /// ZabimaruHitCode, then FlashStepCode, GetsugaCode and KurohitsugiCode at steps 3 to 5.
        /// This shows that a block number does not follow a single name prefix.
        /// </summary>
        public const int ZabimaruCode = 7801;
        public const int ZabimaruHitCode = 7802;
        public const int FlashStepCode = 7803;
        public const int GetsugaCode = 7804;
        public const int KurohitsugiCode = 7805;
        /// <summary>
        /// Block 207 holds nine Brook codes, 20701 to 20709. This block uses steps 1 to 9 with no
        /// gaps.
        /// </summary>
        public const int BrookCutCode = 20701;
        public const int BrookCutHitCode = 20702;
        public const int BrookSolidCode = 20703;
        public const int BrookFrostCode = 20704;
        public const int BrookWalkCode = 20705;
        public const int BrookWalkMarkCode = 20706;
        public const int BrookSongCode = 20707;
        public const int BrookConcertCode = 20708;
        public const int BrookSleepCode = 20709;
        /// <summary>
        /// Block 158 holds the five Byakuya codes, 15801 to 15805.
        /// </summary>
        public const int ByakuyaSenbonCode = 15801;
        public const int ByakuyaByakuraiCode = 15802;
        public const int ByakuyaSenkeiCode = 15803;
        public const int ByakuyaUtsusemiCode = 15804;
        public const int ByakuyaKageyoshiCode = 15805;
        /// <summary>
        /// In block 167, ChadDirectoCode is step 1 and the next Chad code, ChadPunoCode, is step 3.
        /// No constant in the class has the value 16702.
        /// </summary>
        public const int ChadDirectoCode = 16701;
        public const int ChadPunoCode = 16703;
        public const int ChadBrazoCode = 16704;
        public const int ChadBrazoBlockCode = 16705;
        public const int ChadBrazoEndCode = 16706;
        public const int ChadTossCode = 16707;
        public const int ChadMuerteCode = 16708;
        /// <summary>
        /// Block 140 holds the Charizard codes at steps 1 to 5. CharizardBurnCode then jumps to
        /// step 10 (14010 % 100 = 10), so steps 6 to 9 of this block hold no constant.
        /// </summary>
        public const int CharizardFlameCode = 14001;
        public const int CharizardClawCode = 14002;
        public const int CharizardSmokeCode = 14003;
        public const int CharizardSunCode = 14004;
        public const int CharizardBlastCode = 14005;
        public const int CharizardBurnCode = 14010;
        /// <summary>
        /// Block 180 holds nine Charmy codes. The three sleep codes take steps 2 to 4, and the
        /// three giant codes take steps 7 to 9.
        /// </summary>
        public const int CharmyMouthCode = 18001;
        public const int CharmySleepCloudCode = 18002;
        public const int CharmySleepZCode = 18003;
        public const int CharmySleepWakeCode = 18004;
        public const int CharmyCookCode = 18005;
        public const int CharmyCloudCode = 18006;
        public const int CharmyGiantCode = 18007;
        public const int CharmyGiantStompCode = 18008;
        public const int CharmyGiantEndCode = 18009;
        /// <summary>
        /// Block 203 holds the six Chopper codes, 20301 to 20306.
        /// </summary>
        public const int ChopperHeavyCode = 20301;
        public const int ChopperHornCode = 20302;
        public const int ChopperDoctorCode = 20303;
        public const int ChopperWalkCode = 20304;
        public const int ChopperMonsterCode = 20305;
        public const int ChopperStompCode = 20306;
        /// <summary>
        /// Block 112 holds the Choso codes. The stack start and end codes take steps 4 and 5, 11204
        /// and 11205.
        /// </summary>
        public const int ChosoPiercingCode = 11201;
        public const int ChosoSupernovaCode = 11202;
        public const int ChosoSlicingCode = 11203;
        public const int ChosoStackCode = 11204;
        public const int ChosoStackEndCode = 11205;
        /// <summary>
        /// Block 76 holds the four Crack codes, 7601 to 7604.
        /// </summary>
        public const int CrackHealCode = 7601;
        public const int CrackPipeCode = 7602;
        public const int CrackSpeedCode = 7603;
        public const int CrackFlightCode = 7604;
        /// <summary>
        /// Block 95 holds the Dagon codes. The three domain codes take steps 4, 5 and 6, and
        /// DagonRiptideCode comes after them at step 7.
        /// </summary>
        public const int DagonTorrentCode = 9501;
        public const int DagonSwarmCode = 9502;
        public const int DagonSharkCode = 9503;
        public const int DagonDomainCode = 9504;
        public const int DagonDomainStrikeCode = 9505;
        public const int DagonDomainEndCode = 9506;
        public const int DagonRiptideCode = 9507;
        /// <summary>
        /// Block 91 holds the Deidara codes. DeidaraC0Code (9105) and DeidaraC0CancelCode (9106)
        /// are adjacent steps with separate values.
        /// </summary>
        public const int DeidaraC1LaunchCode = 9101;
        public const int DeidaraC1BoomCode = 9102;
        public const int DeidaraClayBirdCode = 9103;
        public const int DeidaraC3Code = 9104;
        public const int DeidaraC0Code = 9105;
        public const int DeidaraC0CancelCode = 9106;
        /// <summary>
        /// Block 208 holds the five Deku codes, 20801 to 20805.
        /// </summary>
        public const int DekuDetroitCode = 20801;
        public const int DekuDelawareCode = 20802;
        public const int DekuCowlCode = 20803;
        public const int DekuWhipCode = 20804;
        public const int DekuHundredCode = 20805;
        /// <summary>
        /// Block 153 holds the five Ditto codes. The transform start and end codes are steps 1 and
        /// 2.
        /// </summary>
        public const int DittoTransformCode = 15301;
        public const int DittoTransformEndCode = 15302;
        public const int DittoSubstituteCode = 15303;
        public const int DittoCopyCode = 15304;
        public const int DittoHushCode = 15305;
        /// <summary>
        /// Block 73 groups its codes by the tens digit. VoidCode is step 1, ShrineCode is step 11
        /// and CoffinCode is step 21, and each of the last two is followed by a companion one
        /// higher: 7312 and 7322. VoidCode and GojoVoidCode (11106) are separate values.
        /// </summary>
        public const int VoidCode = 7301;
        public const int ShrineCode = 7311;
        public const int ShrineSlashCode = 7312;
        public const int CoffinCode = 7321;
        public const int CoffinFireballCode = 7322;
        /// <summary>
        /// Block 151 holds the five Dragonite codes, 15101 to 15105.
        /// </summary>
        public const int DragoniteRushCode = 15101;
        public const int DragoniteHurricaneCode = 15102;
        public const int DragoniteRoostCode = 15103;
        public const int DragoniteTailCode = 15104;
        public const int DragoniteMeteorCode = 15105;
        /// <summary>
        /// Block 154 holds seven Eevee codes. The help codes take steps 3 and 4, and the boost
        /// codes take steps 6 and 7.
        /// </summary>
        public const int EeveeSwiftCode = 15401;
        public const int EeveeQuickCode = 15402;
        public const int EeveeHelpCode = 15403;
        public const int EeveeHelpUsedCode = 15404;
        public const int EeveeBatonCode = 15405;
        public const int EeveeBoostCode = 15406;
        public const int EeveeBoostEndCode = 15407;
        /// <summary>
        /// Block 214 holds the five Eraserhead codes. The stare start and end codes are 21402 and
        /// 21403.
        /// </summary>
        public const int EraserheadSlamCode = 21401;
        public const int EraserheadStareCode = 21402;
        public const int EraserheadStareEndCode = 21403;
        public const int EraserheadSwingCode = 21404;
        public const int EraserheadGogglesCode = 21405;
        /// <summary>
        /// Block 182 holds only two codes, the Finral gate open and close codes at steps 1 and 2.
        /// </summary>
        public const int FinralGateOpenCode = 18201;
        public const int FinralGateCloseCode = 18202;
        /// <summary>
        /// Block 222 holds eight Frieza codes. The saucer codes take steps 2 and 3, the telekinesis
        /// codes steps 4 and 5, and the ball codes steps 7 and 8.
        /// </summary>
        public const int FriezaBeamCode = 22201;
        public const int FriezaSaucerCode = 22202;
        public const int FriezaSaucerEndCode = 22203;
        public const int FriezaTelekinesisCode = 22204;
        public const int FriezaTelekinesisSlamCode = 22205;
        public const int FriezaPodCode = 22206;
        public const int FriezaBallCode = 22207;
        public const int FriezaBallBoomCode = 22208;
        /// <summary>
        /// Block 90 holds the six Gaara codes, 9001 to 9006. Each of the coffin and shield codes is
        /// followed by its companion code one step higher.
        /// </summary>
        public const int GaaraCoffinCode = 9001;
        public const int GaaraCoffinSqueezeCode = 9002;
        public const int GaaraShieldCode = 9003;
        public const int GaaraShieldWallCode = 9004;
        public const int GaaraCloudCode = 9005;
        public const int GaaraTsunamiCode = 9006;
        /// <summary>
        /// Block 152 holds the six Garchomp codes. GarchompDigCode (15203) and GarchompDigPopCode
        /// (15204) are adjacent.
        /// </summary>
        public const int GarchompQuakeCode = 15201;
        public const int GarchompSlideCode = 15202;
        public const int GarchompDigCode = 15203;
        public const int GarchompDigPopCode = 15204;
        public const int GarchompSandCode = 15205;
        public const int GarchompFissureCode = 15206;
        /// <summary>
        /// Block 147 holds the six Gardevoir codes. The wish and wish-grant codes take steps 4 and
        /// 5.
        /// </summary>
        public const int GardevoirMoonCode = 14701;
        public const int GardevoirVoiceCode = 14702;
        public const int GardevoirPulseCode = 14703;
        public const int GardevoirWishCode = 14704;
        public const int GardevoirWishGrantCode = 14705;
        public const int GardevoirMistCode = 14706;
        /// <summary>
        /// Block 183 holds nine Gauche codes. Four of them come in adjacent pairs, for shield,
        /// clone, scout and endless, at steps 2 to 9.
        /// </summary>
        public const int GaucheRayCode = 18301;
        public const int GaucheShieldCode = 18302;
        public const int GaucheShieldBreakCode = 18303;
        public const int GaucheCloneCode = 18304;
        public const int GaucheCloneEndCode = 18305;
        public const int GaucheScoutCode = 18306;
        public const int GaucheScoutRevealCode = 18307;
        public const int GaucheEndlessCode = 18308;
        public const int GaucheEndlessBeamCode = 18309;
        /// <summary>
        /// Block 141 holds seven Gengar codes. GengarBondCode and GengarBondHitCode take the last
        /// two steps, 14106 and 14107.
        /// </summary>
        public const int GengarBallCode = 14101;
        public const int GengarHypnosisCode = 14102;
        public const int GengarWakeCode = 14103;
        public const int GengarSneakCode = 14104;
        public const int GengarCurseCode = 14105;
        public const int GengarBondCode = 14106;
        public const int GengarBondHitCode = 14107;
        /// <summary>
        /// Block 114 holds seven Geto codes. The three curse codes take steps 3 to 5.
        /// </summary>
        public const int GetoAbsorbCode = 11401;
        public const int GetoPoolCode = 11402;
        public const int GetoCurseCode = 11403;
        public const int GetoCurseHitCode = 11404;
        public const int GetoCurseGoneCode = 11405;
        public const int GetoDragonCode = 11406;
        public const int GetoUzumakiCode = 11407;
        /// <summary>
        /// Block 171 holds the six Gin codes, 17101 to 17106.
        /// </summary>
        public const int GinShinsoCode = 17101;
        public const int GinButorenCode = 17102;
        public const int GinSnapCode = 17103;
        public const int GinShedCode = 17104;
        public const int GinYariCode = 17105;
        public const int GinPoisonCode = 17106;
        /// <summary>
        /// Block 221 holds six Gohan codes. The father-son charge and fire codes take the last two
        /// steps.
        /// </summary>
        public const int GohanMasenkoCode = 22101;
        public const int GohanRoarCode = 22102;
        public const int GohanSenzuCode = 22103;
        public const int GohanFlightCode = 22104;
        public const int GohanFatherSonChargeCode = 22105;
        public const int GohanFatherSonFireCode = 22106;
        /// <summary>
        /// Block 111 holds the six Gojo codes. Each of GojoBlueCode and GojoRedCode is followed by
        /// its companion code one step higher.
        /// </summary>
        public const int GojoBlueCode = 11101;
        public const int GojoBlueEndCode = 11102;
        public const int GojoRedCode = 11103;
        public const int GojoRedBurstCode = 11104;
        public const int GojoPurpleCode = 11105;
        public const int GojoVoidCode = 11106;
        /// <summary>
        /// Block 224 holds the six Gon codes. The rock charge and rock hit codes take steps 1 and
        /// 2.
        /// </summary>
        public const int GonRockChargeCode = 22401;
        public const int GonRockHitCode = 22402;
        public const int GonPaperCode = 22403;
        public const int GonScissorsCode = 22404;
        public const int GonZetsuCode = 22405;
        public const int GonAdultCode = 22406;
        /// <summary>
        /// Block 168 holds eight Grimmjow codes. The three pantera codes take steps 6 to 8.
        /// </summary>
        public const int GrimmjowCeroCode = 16801;
        public const int GrimmjowClawCode = 16802;
        public const int GrimmjowHierroCode = 16803;
        public const int GrimmjowSparkCode = 16804;
        public const int GrimmjowPesquisaCode = 16805;
        public const int GrimmjowPanteraCode = 16806;
        public const int GrimmjowPanteraSlashCode = 16807;
        public const int GrimmjowPanteraEndCode = 16808;
        /// <summary>
        /// Block 143 holds the six Gyarados codes. GyaradosTwisterMoveCode (14306) directly follows
        /// GyaradosTwisterCode.
        /// </summary>
        public const int GyaradosPumpCode = 14301;
        public const int GyaradosDanceCode = 14302;
        public const int GyaradosIntimidateCode = 14303;
        public const int GyaradosWaterfallCode = 14304;
        public const int GyaradosTwisterCode = 14305;
        public const int GyaradosTwisterMoveCode = 14306;
        /// <summary>
        /// Block 116 holds the six Hanami codes. The field codes take steps 2 and 3, and the domain
        /// codes steps 5 and 6.
        /// </summary>
        public const int HanamiBudsCode = 11601;
        public const int HanamiFieldCode = 11602;
        public const int HanamiFieldCastCode = 11603;
        public const int HanamiRootsCode = 11604;
        public const int HanamiDomainCode = 11605;
        public const int HanamiDomainEndCode = 11606;
        /// <summary>
        /// Block 98 holds nine Hashirama codes, 9801 to 9809, with the dragon codes taking steps 1
        /// to 3.
        /// </summary>
        public const int HashiramaDragonCode = 9801;
        public const int HashiramaDragonPulseCode = 9802;
        public const int HashiramaDragonEndCode = 9803;
        public const int HashiramaTreeCode = 9804;
        public const int HashiramaTangleCode = 9805;
        public const int HashiramaGateCode = 9806;
        public const int HashiramaPinCode = 9807;
        public const int HashiramaHandsCode = 9808;
        public const int HashiramaPalmCode = 9809;
        /// <summary>
        /// Block 122 holds nine Hermione codes. Each of the leviosa, revelio and route codes is
        /// followed by its companion code, and HermioneTimeTurnerCode takes step 9.
        /// </summary>
        public const int HermioneLeviosaCode = 12201;
        public const int HermioneLeviosaEndCode = 12202;
        public const int HermioneConfringoCode = 12203;
        public const int HermioneBurnCode = 12204;
        public const int HermioneRevelioPulseCode = 12205;
        public const int HermioneRevelioMarkCode = 12206;
        public const int HermioneRouteCode = 12207;
        public const int HermioneRoutePointCode = 12208;
        public const int HermioneTimeTurnerCode = 12209;
        /// <summary>
        /// Block 105 holds eleven Hidan codes. Steps past 9 still stay inside the block because the
        /// step is the value modulo 100: 10511 % 100 = 11, and 10511 / 100 = 105.
        /// </summary>
        public const int HidanScytheCode = 10501;
        public const int HidanScytheHitCode = 10502;
        public const int HidanRitualCode = 10503;
        public const int HidanRitualEndCode = 10504;
        public const int HidanRitualShareCode = 10505;
        public const int HidanImmortalCode = 10506;
        public const int HidanImmortalEndCode = 10507;
        public const int HidanImmortalSavedCode = 10508;
        public const int HidanCutCode = 10509;
        public const int HidanBakerCode = 10510;
        public const int HidanFizzleCode = 10511;
        /// <summary>
        /// 10001 / 100 = 100, so the Hiruzen codes make up block 100, the first block whose codes
        /// have five digits.
        /// </summary>
        public const int HiruzenShurikenThrowCode = 10001;
        public const int HiruzenShurikenChildCode = 10002;
        public const int HiruzenDragonCode = 10003;
        public const int HiruzenEnmaSummonCode = 10004;
        public const int HiruzenEnmaSwingCode = 10005;
        public const int HiruzenEnmaExtendCode = 10006;
        public const int HiruzenEnmaEndCode = 10007;
        /// <summary>
        /// Block 96 holds twelve Ino codes. InoTransmissionCode is step 3, but its end code,
        /// InoTransmissionEndCode, is step 12, so a start code and its end code are not always
        /// adjacent.
        /// </summary>
        public const int InoMindWaveCode = 9601;
        public const int InoBlowCode = 9602;
        public const int InoTransmissionCode = 9603;
        public const int InoRevealCode = 9604;
        public const int InoMedicalStartCode = 9605;
        public const int InoMedicalStopCode = 9606;
        public const int InoMedicalFullCode = 9607;
        public const int InoSwitchStartCode = 9608;
        public const int InoSwitchEndCode = 9609;
        public const int InoDishesCode = 9610;
        public const int InoAnalyzeCode = 9611;
        public const int InoTransmissionEndCode = 9612;
        /// <summary>
        /// Block 102 groups the Itachi codes by tens: the dratavex codes at steps 1 to 4, crow at
        /// 10 and 11, susanoo at 20 to 22, and totsuka at 30 and 31. Steps 5 to 9 and the values
        /// between these groups hold no constant.
        /// </summary>
        public const int ItachiDratavexCode = 10201;
        public const int ItachiDratavexEndCode = 10202;
        public const int ItachiIllusionCode = 10203;
        public const int ItachiDratavexCastCode = 10204;
        public const int ItachiCrowCode = 10210;
        public const int ItachiCrowEndCode = 10211;
        public const int ItachiSusanooCode = 10220;
        public const int ItachiSusanooEndCode = 10221;
        public const int ItachiSusanooBlockCode = 10222;
        public const int ItachiTotsukaCode = 10230;
        public const int ItachiTotsukaReturnCode = 10231;
        /// <summary>
        /// Block 88 holds the eight Jiraiya codes. The toad codes take steps 4 to 7, and
        /// JiraiyaFirePatchCode takes step 8.
        /// </summary>
        public const int JiraiyaFlameBulletCode = 8801;
        public const int JiraiyaJizoCode = 8802;
        public const int JiraiyaJizoPrickCode = 8803;
        public const int JiraiyaToadSageCode = 8804;
        public const int JiraiyaToadArriveCode = 8805;
        public const int JiraiyaToadLeapCode = 8806;
        public const int JiraiyaToadLeaveCode = 8807;
        public const int JiraiyaFirePatchCode = 8808;
        /// <summary>
        /// Block 94 holds the eight Jogo codes. The tornado codes are steps 4 and 7, and the domain
        /// start and end codes are steps 5 and 8, so related codes are not always adjacent.
        /// </summary>
        public const int JogoInsectLaunchCode = 9401;
        public const int JogoInsectBurstCode = 9402;
        public const int JogoVolcanoCode = 9403;
        public const int JogoTornadoFireCode = 9404;
        public const int JogoDomainCode = 9405;
        public const int JogoGeyserCode = 9406;
        public const int JogoTornadoColumnCode = 9407;
        public const int JogoDomainEndCode = 9408;
        /// <summary>
        /// Block 148 holds the seven Jolteon codes, 14801 to 14807.
        /// </summary>
        public const int JolteonPinCode = 14801;
        public const int JolteonWaveCode = 14802;
        public const int JolteonAgilityCode = 14803;
        public const int JolteonZapCode = 14804;
        public const int JolteonSwapCode = 14805;
        public const int JolteonDischargeCode = 14806;
        public const int JolteonArcCode = 14807;
        /// <summary>
        /// Block 184 holds the six Julius codes. The bomb and its boom take steps 1 and 2.
        /// </summary>
        public const int JuliusBombCode = 18401;
        public const int JuliusBombBoomCode = 18402;
        public const int JuliusStasisCode = 18403;
        public const int JuliusAccelCode = 18404;
        public const int JuliusRewindCode = 18405;
        public const int JuliusStopCode = 18406;
        /// <summary>
        /// Block 85 holds the Kakashi codes at steps 1 to 6. Step 7, KakashiDimensionCode, is
        /// declared much further down the class.
        /// </summary>
        public const int KakashiLightningCode = 8501;
        public const int KakashiHoundsCode = 8502;
        public const int KakashiHoundsEndCode = 8503;
        public const int KakashiSharinganCode = 8504;
        public const int KakashiPhantomCode = 8505;
        public const int KakashiKamuiCode = 8506;
        /// <summary>
        /// Block 106 holds ten Kakuzu codes. KakuzuSpearCode is step 2, but KakuzuSpearEndCode is
        /// step 10, eight steps later.
        /// </summary>
        public const int KakuzuThreadsCode = 10601;
        public const int KakuzuSpearCode = 10602;
        public const int KakuzuSpearChipCode = 10603;
        public const int KakuzuBeastsCode = 10604;
        public const int KakuzuFireCode = 10605;
        public const int KakuzuWindCode = 10606;
        public const int KakuzuBeastsEndCode = 10607;
        public const int KakuzuGreedCode = 10608;
        public const int KakuzuHeartCode = 10609;
        public const int KakuzuSpearEndCode = 10610;
        /// <summary>
        /// Block 120 holds the five Karin codes. KarinChainsBurstCode (12004) comes before
        /// KarinChainCode (12005) in numeric order.
        /// </summary>
        public const int KarinKaguraCode = 12001;
        public const int KarinLockOnCode = 12002;
        public const int KarinBiteCode = 12003;
        public const int KarinChainsBurstCode = 12004;
        public const int KarinChainCode = 12005;
        /// <summary>
        /// Block 161 holds the five Kenpachi codes, 16101 to 16105.
        /// </summary>
        public const int KenpachiNozarashiCode = 16101;
        public const int KenpachiPressureCode = 16102;
        public const int KenpachiBellsCode = 16103;
        public const int KenpachiEyepatchCode = 16104;
        public const int KenpachiBankaiCode = 16105;
        /// <summary>
        /// Block 97 groups the Kiba codes by tens: fang at steps 1 and 2, clone at 11 to 14, mark
        /// at 21, and wolf at 31 to 33. So 9713 / 100 = 97 and 9713 % 100 = 13, which is in the
        /// clone group.
        /// </summary>
        public const int KibaFangCode = 9701;
        public const int KibaFangHitCode = 9702;
        public const int KibaCloneSpotCode = 9711;
        public const int KibaCloneDressCode = 9712;
        public const int KibaCloneHitCode = 9713;
        public const int KibaCloneGoneCode = 9714;
        public const int KibaMarkCode = 9721;
        public const int KibaWolfCode = 9731;
        public const int KibaWolfHitCode = 9732;
        public const int KibaWolfEndCode = 9733;
        /// <summary>
        /// Block 110 holds ten Kirishima-free KillerB codes, 11001 to 11010. The swords, ink and
        /// beast codes each appear with their companion codes nearby.
        /// </summary>
        public const int KillerBSwordsCode = 11001;
        public const int KillerBSwordsHitCode = 11002;
        public const int KillerBInkCode = 11003;
        public const int KillerBInkHitCode = 11004;
        public const int KillerBInkPlayerCode = 11005;
        public const int KillerBCloneAppearCode = 11006;
        public const int KillerBCloneVanishCode = 11007;
        public const int KillerBBeastCode = 11008;
        public const int KillerBBeastEndCode = 11009;
        public const int KillerBSlamCode = 11010;
        /// <summary>
        /// Block 213 holds the six Kirishima codes. KirishimaGuardCode and KirishimaGuardHitCode
        /// take steps 4 and 5.
        /// </summary>
        public const int KirishimaGauntletCode = 21301;
        public const int KirishimaChargeCode = 21302;
        public const int KirishimaHardenCode = 21303;
        public const int KirishimaGuardCode = 21304;
        public const int KirishimaGuardHitCode = 21305;
        public const int KirishimaUnbreakableCode = 21306;
        /// <summary>
        /// Block 103 holds nine Kisame codes. The prison end code (10307) and the two sneak codes
        /// (10308 and 10309) come last.
        /// </summary>
        public const int KisameSharkBombCode = 10301;
        public const int KisameSwordSummonCode = 10302;
        public const int KisameSwordSwingCode = 10303;
        public const int KisameSwordEndCode = 10304;
        public const int KisameWaveCode = 10305;
        public const int KisamePrisonCode = 10306;
        public const int KisamePrisonEndCode = 10307;
        public const int KisameSneakCode = 10308;
        public const int KisameSneakDiveCode = 10309;
        /// <summary>
        /// Block 108 holds the seven Konan codes. Each of the wings and ocean codes is followed by
        /// its companion code.
        /// </summary>
        public const int KonanShurikenCode = 10801;
        public const int KonanWingsCode = 10802;
        public const int KonanWingsFoldCode = 10803;
        public const int KonanDispersalCode = 10804;
        public const int KonanReformCode = 10805;
        public const int KonanOceanCode = 10806;
        public const int KonanOceanTagCode = 10807;
        /// <summary>
        /// Block 223 holds the six Krillin codes. KrillinScatterBulletCode (22303) follows
        /// KrillinScatterCode.
        /// </summary>
        public const int KrillinDiscCode = 22301;
        public const int KrillinScatterCode = 22302;
        public const int KrillinScatterBulletCode = 22303;
        public const int KrillinFlareCode = 22304;
        public const int KrillinAfterimageCode = 22305;
        public const int KrillinSwarmCode = 22306;
        /// <summary>
        /// Block 225 holds the six Kurapika codes. The emperor and emperor strike codes take steps
        /// 5 and 6.
        /// </summary>
        public const int KurapikaJudgmentCode = 22501;
        public const int KurapikaJailCode = 22502;
        public const int KurapikaHolyCode = 22503;
        public const int KurapikaDowsingCode = 22504;
        public const int KurapikaEmperorCode = 22505;
        public const int KurapikaEmperorStrikeCode = 22506;
        /// <summary>
        /// Block 206 holds the seven Law codes. The takt and scan codes are each followed by a
        /// companion code one step higher.
        /// </summary>
        public const int LawShockCode = 20601;
        public const int LawTaktCode = 20602;
        public const int LawTaktLandCode = 20603;
        public const int LawShamblesCode = 20604;
        public const int LawScanCode = 20605;
        public const int LawScanMarkCode = 20606;
        public const int LawGammaCode = 20607;
        /// <summary>
        /// Block 142 holds the six Lucario codes, 14201 to 14206.
        /// </summary>
        public const int LucarioSphereCode = 14201;
        public const int LucarioPalmCode = 14202;
        public const int LucarioSpeedCode = 14203;
        public const int LucarioDetectCode = 14204;
        public const int LucarioDodgeCode = 14205;
        public const int LucarioStaffCode = 14206;
        /// <summary>
        /// Block 181 holds the six Luck codes. LuckRoarBoltCode (18106) follows LuckRoarCode.
        /// </summary>
        public const int LuckOrbCode = 18101;
        public const int LuckGlovesCode = 18102;
        public const int LuckChainCode = 18103;
        public const int LuckBootsCode = 18104;
        public const int LuckRoarCode = 18105;
        public const int LuckRoarBoltCode = 18106;
        /// <summary>
        /// Block 157 holds the six Lugia codes. The sky charge and sky dive codes take the last two
        /// steps.
        /// </summary>
        public const int LugiaAeroCode = 15701;
        public const int LugiaWhirlCode = 15702;
        public const int LugiaTailwindCode = 15703;
        public const int LugiaSafeguardCode = 15704;
        public const int LugiaSkyChargeCode = 15705;
        public const int LugiaSkyDiveCode = 15706;
        /// <summary>
        /// Block 155 holds nine Machamp codes. The toss codes take steps 2 and 3, and the bulk,
        /// strength and no-guard codes each take a start and an end step up to 15509.
        /// </summary>
        public const int MachampPunchCode = 15501;
        public const int MachampTossLiftCode = 15502;
        public const int MachampTossSlamCode = 15503;
        public const int MachampBulkCode = 15504;
        public const int MachampBulkEndCode = 15505;
        public const int MachampStrengthCode = 15506;
        public const int MachampStrengthEndCode = 15507;
        public const int MachampNoGuardCode = 15508;
        public const int MachampNoGuardEndCode = 15509;
        /// <summary>
        /// The Madara susanoo and dratavex codes sit in block 119. They are separate numbers from
        /// the Itachi ones in block 102 with the same endings.
        /// </summary>
        public const int MadaraSusanooCode = 11901;
        public const int MadaraSusanooEndCode = 11902;
        public const int MadaraSusanooBlockCode = 11903;
        /// <summary>
        /// MadaraMeteorCode takes step 4 of block 119, between the three susanoo codes and the
        /// limbo codes.
        /// </summary>
        public const int MadaraMeteorCode = 11904;
        /// <summary>
        /// The four Madara limbo codes take steps 5 to 8 and use the same Spot, Dress, Hit and Gone
        /// suffixes as the Kiba clone codes 9711 to 9714, but their values differ.
        /// </summary>
        public const int MadaraLimboSpotCode = 11905;
        public const int MadaraLimboDressCode = 11906;
        public const int MadaraLimboHitCode = 11907;
        public const int MadaraLimboGoneCode = 11908;
        public const int MadaraDratavexCastCode = 11909;
        public const int MadaraDratavexTrapCode = 11910;
        public const int MadaraDratavexEndCode = 11911;
        /// <summary>
        /// Block 115 holds the Mahito codes at steps 1 to 10. Steps 11 and 12, the player reshape
        /// codes, are declared much further down the class.
        /// </summary>
        public const int MahitoTouchCode = 11501;
        public const int MahitoReshapeCode = 11502;
        public const int MahitoReshapeEndCode = 11503;
        public const int MahitoTossCode = 11504;
        public const int MahitoBruteCode = 11505;
        public const int MahitoBruteHitCode = 11506;
        public const int MahitoBruteGoneCode = 11507;
        public const int MahitoIsomerCode = 11508;
        public const int MahitoDomainCode = 11509;
        public const int MahitoDomainEndCode = 11510;
        /// <summary>
        /// Block 128 holds twelve Malfoy codes. The serpent codes take steps 2 to 5, the cabinet
        /// codes 6 to 8, and the fiend codes 10 to 12.
        /// </summary>
        public const int MalfoyEverteCode = 12801;
        public const int MalfoySerpentSpawnCode = 12802;
        public const int MalfoySerpentMoveCode = 12803;
        public const int MalfoySerpentBiteCode = 12804;
        public const int MalfoySerpentGoneCode = 12805;
        public const int MalfoyCabinetPlaceCode = 12806;
        public const int MalfoyCabinetUseCode = 12807;
        public const int MalfoyCabinetClearCode = 12808;
        public const int MalfoyPowderCode = 12809;
        public const int MalfoyFiendBeginCode = 12810;
        public const int MalfoyFiendMoveCode = 12811;
        public const int MalfoyFiendEndCode = 12812;
        /// <summary>
        /// Block 173 holds the eight Mayuri codes. The three doll codes take steps 3 to 5.
        /// </summary>
        public const int MayuriJizoCode = 17301;
        public const int MayuriParalyzedCode = 17302;
        public const int MayuriDollSpawnCode = 17303;
        public const int MayuriDollMoveCode = 17304;
        public const int MayuriDollBoomCode = 17305;
        public const int MayuriLiquidCode = 17306;
        public const int MayuriDrugCode = 17307;
        public const int MayuriBeastCode = 17308;
        /// <summary>
        /// Block 92 holds seventeen Megumi codes, from 9201 to 9217. This is the longest run here
        /// that has no gap, and since 17 is below 100, all the codes stay inside the block.
        /// </summary>
        public const int MegumiHandSignCode = 9201;
        public const int MegumiPoolCode = 9202;
        public const int MegumiWolfCode = 9203;
        public const int MegumiWolfBiteCode = 9204;
        public const int MegumiWolfGoneCode = 9205;
        public const int MegumiBirdCode = 9206;
        public const int MegumiBirdDiveCode = 9207;
        public const int MegumiElephantCode = 9208;
        public const int MegumiElephantSprayCode = 9209;
        public const int MegumiGardenCode = 9210;
        public const int MegumiSinkCode = 9211;
        public const int MegumiGardenStrikeCode = 9212;
        public const int MegumiRitualCode = 9213;
        public const int MegumiGeneralCode = 9214;
        public const int MegumiGeneralStrikeCode = 9215;
        public const int MegumiGeneralStateCode = 9216;
        public const int MegumiGeneralGoneCode = 9217;
        /// <summary>
        /// Block 146 holds the eight Mewtwo codes. MewtwoConfusionCode and MewtwoConfusedCode are
        /// adjacent steps with different values.
        /// </summary>
        public const int MewtwoStrikeCode = 14601;
        public const int MewtwoConfusionCode = 14602;
        public const int MewtwoConfusedCode = 14603;
        public const int MewtwoLashCode = 14604;
        public const int MewtwoBarrierCode = 14605;
        public const int MewtwoRecoverCode = 14606;
        public const int MewtwoBoostCode = 14607;
        public const int MewtwoBurstCode = 14608;
        /// <summary>
        /// Block 185 holds nine Mimosa codes. The route and route point codes take steps 7 and 8.
        /// </summary>
        public const int MimosaWhipCode = 18501;
        public const int MimosaBudCode = 18502;
        public const int MimosaSnapCode = 18503;
        public const int MimosaBiteCode = 18504;
        public const int MimosaWitherCode = 18505;
        public const int MimosaCloakCode = 18506;
        public const int MimosaRouteCode = 18507;
        public const int MimosaRoutePointCode = 18508;
        public const int MimosaSanctuaryCode = 18509;
        /// <summary>
        /// Block 101 holds the five Minato codes. The mark codes take steps 1 to 3, and the flash
        /// codes steps 4 and 5.
        /// </summary>
        public const int MinatoMarkCode = 10101;
        public const int MinatoMarkJumpCode = 10102;
        public const int MinatoMarkClearCode = 10103;
        public const int MinatoFlashCode = 10104;
        public const int MinatoFlashImpactCode = 10105;
        /// <summary>
        /// Block 126 holds thirteen Nameless codes, up to 12613. The Nagini, Imperio, Horcrux and
        /// Crucio groups each end with their own end code.
        /// </summary>
        public const int NamelessShatterCode = 12601;
        public const int NamelessNaginiStartCode = 12602;
        public const int NamelessNaginiPointCode = 12603;
        public const int NamelessNaginiBiteCode = 12604;
        public const int NamelessNaginiEndCode = 12605;
        public const int NamelessImperioStartCode = 12606;
        public const int NamelessImperioEndCode = 12607;
        public const int NamelessHorcruxCode = 12608;
        public const int NamelessHorcruxSavedCode = 12609;
        public const int NamelessHorcruxEndCode = 12610;
        public const int NamelessCrucioCode = 12611;
        public const int NamelessCrucioEndCode = 12612;
        public const int NamelessAvadaCode = 12613;
        /// <summary>
        /// Block 201 holds the seven Nami codes. The mirage codes take steps 3 and 4, and the zeus
        /// codes steps 6 and 7.
        /// </summary>
        public const int NamiThunderCode = 20101;
        public const int NamiRainCode = 20102;
        public const int NamiMirageCode = 20103;
        public const int NamiMirageEndCode = 20104;
        public const int NamiNavigatorCode = 20105;
        public const int NamiZeusCode = 20106;
        public const int NamiZeusZapCode = 20107;
        /// <summary>
        /// Block 117 holds the four Naoya codes, 11701 to 11704.
        /// </summary>
        public const int NaoyaHopCode = 11701;
        public const int NaoyaFrameCode = 11702;
        public const int NaoyaStabCode = 11703;
        public const int NaoyaZipCode = 11704;
        /// <summary>
        /// Block 77 is declared out of numeric order: 7701, then 7707, 7708, 7705 and 7706, with
        /// 7709 much further down the class. No constant in the class has the value 7702, 7703 or
        /// 7704.
        /// </summary>
        public const int RasenganCode = 7701;
        public const int ShadowClonePoofCode = 7707;
        public const int SageCode = 7708;
        public const int RaijinCode = 7705;
        public const int ReaperCode = 7706;
        /// <summary>
        /// Block 79 holds the five codes from BungeeCode to GuanyinPalmCode. GuanyinPalmCode (7905)
        /// follows GuanyinCode.
        /// </summary>
        public const int BungeeCode = 7901;
        public const int BungeeHitCode = 7902;
        public const int GodspeedCode = 7903;
        public const int GuanyinCode = 7904;
        public const int GuanyinPalmCode = 7905;

        /// <summary>
        /// Each of the four gold and gum material fields is a separate static reference that starts
        /// as null, so setting one leaves the other three unchanged.
        /// </summary>
        private static Material goldMaterial;
        private static Material goldDarkMaterial;
        private static Material goldBrightMaterial;
        private static Material gumMaterial;
        /// <summary>
        /// Block 109 holds the nine Obito codes. The four ten-tails codes take steps 6 to 9.
        /// </summary>
        public const int ObitoKamuiCode = 10901;
        public const int ObitoKamuiEndCode = 10902;
        public const int ObitoIzanagiCode = 10903;
        public const int ObitoIzanagiSavedCode = 10904;
        public const int ObitoIzanagiEndCode = 10905;
        public const int ObitoTenTailsCode = 10906;
        public const int ObitoTenTailsFireCode = 10907;
        public const int ObitoTenTailsBlockCode = 10908;
        public const int ObitoTenTailsEndCode = 10909;
        /// <summary>
        /// Block 166 holds nine Orihime codes. The santen and shiten groups each take three steps,
        /// and OrihimeRejectCode takes step 9.
        /// </summary>
        public const int OrihimeSantenCode = 16601;
        public const int OrihimeSantenHitCode = 16602;
        public const int OrihimeSantenEndCode = 16603;
        public const int OrihimeSotenCode = 16604;
        public const int OrihimeKotenCode = 16605;
        public const int OrihimeShitenCode = 16606;
        public const int OrihimeShitenReflectCode = 16607;
        public const int OrihimeShitenEndCode = 16608;
        public const int OrihimeRejectCode = 16609;
        /// <summary>
        /// Block 89 holds the eight Orochimaru codes. The five snake codes take steps 4 to 8.
        /// </summary>
        public const int OrochimaruSnakesCode = 8901;
        public const int OrochimaruKusanagiCode = 8902;
        public const int OrochimaruHeavenCurseCode = 8903;
        public const int OrochimaruSnakeEruptCode = 8904;
        public const int OrochimaruSnakeMoveCode = 8905;
        public const int OrochimaruSnakeSqueezeCode = 8906;
        public const int OrochimaruSnakeSinkCode = 8907;
        public const int OrochimaruSnakeReleaseCode = 8908;
        /// <summary>
        /// Block 107 holds eight Pain codes. The planetary codes take steps 3 to 5, and the samsara
        /// codes steps 6 to 8.
        /// </summary>
        public const int PainPushCode = 10701;
        public const int PainPullCode = 10702;
        public const int PainPlanetaryCode = 10703;
        public const int PainPlanetaryAnchorCode = 10704;
        public const int PainPlanetaryCrumbleCode = 10705;
        public const int PainSamsaraHeadCode = 10706;
        public const int PainSamsaraSoulCode = 10707;
        public const int PainSamsaraRevivedCode = 10708;
        /// <summary>
        /// Block 75 holds the four codes from ThunderCode to QuakeCode, 7501 to 7504.
        /// </summary>
        public const int ThunderCode = 7501;
        public const int FireBlastCode = 7502;
        public const int HyperBeamCode = 7503;
        public const int QuakeCode = 7504;

        /// <summary>
        /// softDot and softLine are separate static Material fields. Each starts as null and is
        /// shared by every caller.
        /// </summary>
        private static Material softDot;
        private static Material softLine;
        /// <summary>
        /// Block 81 holds the six codes from BodySlamCode to FlyCode. The trick room codes take
        /// steps 4 and 5.
        /// </summary>
        public const int BodySlamCode = 8101;
        public const int BodySlamImpactCode = 8102;
        public const int GunkShotCode = 8103;
        public const int TrickRoomCode = 8104;
        public const int TrickRoomSpeedCode = 8105;
        public const int FlyCode = 8106;
        /// <summary>
        /// This is step 3 of block 72, the companion to RikaSummonCode and RikaStrikeCode declared
        /// near the top of the class: 7203 % 100 = 3.
        /// </summary>
        public const int RikaEndCode = 7203;

        /// <summary>
        /// litShader starts as null, and litChecked and gameLookFailed start as false. These three
        /// fields are independent of the material fields and of the other flags.
        /// </summary>
        private static Shader litShader;
        private static bool litChecked;
        private static bool gameLookFailed;
        /// <summary>
        /// Block 204 holds the six Robin codes. RobinOjosRevealCode (20404) follows RobinOjosCode.
        /// </summary>
        public const int RobinClutchCode = 20401;
        public const int RobinCienCode = 20402;
        public const int RobinOjosCode = 20403;
        public const int RobinOjosRevealCode = 20404;
        public const int RobinAlasCode = 20405;
        public const int RobinManoCode = 20406;
        /// <summary>
        /// Block 74 holds the three codes PatronusCode, LumosCode and AvadaCode. AvadaCode (7403)
        /// and NamelessAvadaCode (12613) are separate values.
        /// </summary>
        public const int PatronusCode = 7401;
        public const int LumosCode = 7402;
        public const int AvadaCode = 7403;
        /// <summary>
        /// Block 123 holds the eight RonBroken codes. The route and route point codes take steps 5
        /// and 6.
        /// </summary>
        public const int RonBrokenSlugsCode = 12301;
        public const int RonBrokenBackfireCode = 12302;
        public const int RonBrokenCheckmateCode = 12303;
        public const int RonBrokenDarkCode = 12304;
        public const int RonBrokenRouteCode = 12305;
        public const int RonBrokenRoutePointCode = 12306;
        public const int RonBrokenMarkCode = 12307;
        public const int RonBrokenCarCode = 12308;
        /// <summary>
        /// Block 160 holds the five Rukia codes, 16001 to 16005.
        /// </summary>
        public const int RukiaTsukishiroCode = 16001;
        public const int RukiaHakurenCode = 16002;
        public const int RukiaRikujokoroCode = 16003;
        public const int RukiaTenteikuraCode = 16004;
        public const int RukiaHakkaCode = 16005;
        /// <summary>
        /// Block 86 holds the eight Sai codes. SaiSnakesCode is step 4 and SaiSnakesEndCode is step
        /// 8, four steps later.
        /// </summary>
        public const int SaiScrollCode = 8601;
        public const int SaiLionCode = 8602;
        public const int SaiLionSplashCode = 8603;
        public const int SaiSnakesCode = 8604;
        public const int SaiMiceScatterCode = 8605;
        public const int SaiMiceMarkCode = 8606;
        public const int SaiBirdCode = 8607;
        public const int SaiSnakesEndCode = 8608;
        /// <summary>
        /// Block 84 holds the seven Sakura codes. The palm codes take steps 2 to 4, and the slug on
        /// and off codes take steps 5 and 6.
        /// </summary>
        public const int SakuraGroundPoundCode = 8401;
        public const int SakuraPalmStartCode = 8402;
        public const int SakuraPalmStopCode = 8403;
        public const int SakuraPalmFullCode = 8404;
        public const int SakuraSlugOnCode = 8405;
        public const int SakuraSlugOffCode = 8406;
        public const int SakuraSealCode = 8407;
        /// <summary>
        /// Block 104 holds the seven Sasori codes. The three hiruko codes take steps 3 to 5.
        /// </summary>
        public const int SasoriNeedleCode = 10401;
        public const int SasoriPoisonCode = 10402;
        public const int SasoriHirukoCode = 10403;
        public const int SasoriHirukoEndCode = 10404;
        public const int SasoriHirukoStabCode = 10405;
        public const int SasoriDrizzleCode = 10406;
        public const int SasoriPuppetsCode = 10407;
        /// <summary>
        /// Block 80 holds SasukeChidoriCode together with GenjutsuCode, AmaterasuCode,
        /// AmaterasuEndCode and CurseCode, so this block also mixes name prefixes.
        /// </summary>
        public const int SasukeChidoriCode = 8001;
        public const int GenjutsuCode = 8002;
        public const int AmaterasuCode = 8003;
        public const int AmaterasuEndCode = 8004;
        public const int CurseCode = 8005;
        /// <summary>
        /// Block 187 holds the six Secre codes. The bird and bird end codes take steps 4 and 5.
        /// </summary>
        public const int SecreShotCode = 18701;
        public const int SecreSealCode = 18702;
        public const int SecreWoundCode = 18703;
        public const int SecreBirdCode = 18704;
        public const int SecreBirdEndCode = 18705;
        public const int SecreManaCode = 18706;
        /// <summary>
        /// Block 83 holds eight codes, from HealBatCode to SkeletonCrumbleCode. The three skeleton
        /// codes take steps 6 to 8.
        /// </summary>
        public const int HealBatCode = 8301;
        public const int HealPulseCode = 8302;
        public const int ReviveRitualCode = 8303;
        public const int RevivedCode = 8304;
        public const int RaisePortalCode = 8305;
        public const int SkeletonCode = 8306;
        public const int SkeletonHitCode = 8307;
        public const int SkeletonCrumbleCode = 8308;
        /// <summary>
        /// Block 118 holds the six Shikamaru codes, 11801 to 11806.
        /// </summary>
        public const int ShikamaruShadowCode = 11801;
        public const int ShikamaruNeckCode = 11802;
        public const int ShikamaruSewCode = 11803;
        public const int ShikamaruMassCode = 11804;
        public const int ShikamaruGrabCode = 11805;
        public const int ShikamaruEndCode = 11806;
        /// <summary>
        /// Block 172 holds the seven Shinji codes, 17201 to 17207.
        /// </summary>
        public const int ShinjiSakanadeCode = 17201;
        public const int ShinjiDazedCode = 17202;
        public const int ShinjiShakkahoCode = 17203;
        public const int ShinjiCeroCode = 17204;
        public const int ShinjiMaskCode = 17205;
        public const int ShinjiSakashimaCode = 17206;
        public const int ShinjiBlowCode = 17207;
        /// <summary>
        /// Block 145 holds eight Snorlax codes. The rest and wake codes take steps 4 and 5, and the
        /// block and block end codes take steps 6 and 7.
        /// </summary>
        public const int SnorlaxSlamCode = 14501;
        public const int SnorlaxSlamImpactCode = 14502;
        public const int SnorlaxYawnCode = 14503;
        public const int SnorlaxRestCode = 14504;
        public const int SnorlaxWakeCode = 14505;
        public const int SnorlaxBlockCode = 14506;
        public const int SnorlaxBlockEndCode = 14507;
        public const int SnorlaxDrumCode = 14508;
        /// <summary>
        /// Block 170 skips step 5: StarrkSiestaCode is 17004 and the stampede codes are 17006 and
        /// 17007. No constant in the class has the value 17005.
        /// </summary>
        public const int StarrkMetrallaShotCode = 17001;
        public const int StarrkLobosRunCode = 17002;
        public const int StarrkLobosBlastCode = 17003;
        public const int StarrkSiestaCode = 17004;
        public const int StarrkStampedeRunCode = 17006;
        public const int StarrkStampedeBlastCode = 17007;
        /// <summary>
        /// Block 113 holds the seven Sukuna codes. SukunaShrineCode (11304) and ShrineCode (7311)
        /// are separate values, and so are SukunaShrineSlashCode (11305) and ShrineSlashCode
        /// (7312).
        /// </summary>
        public const int SukunaDismantleCode = 11301;
        public const int SukunaCleaveCode = 11302;
        public const int SukunaFugaCode = 11303;
        public const int SukunaShrineCode = 11304;
        public const int SukunaShrineSlashCode = 11305;
        public const int SukunaShrineSweepCode = 11306;
        public const int SukunaShrineEndCode = 11307;
        /// <summary>
        /// Block 99 holds the four Tobirama codes, 9901 to 9904, the last block with four-digit
        /// codes.
        /// </summary>
        public const int TobiramaDragonCode = 9901;
        public const int TobiramaWallCode = 9902;
        public const int TobiramaSlashCode = 9903;
        public const int TobiramaShockwaveCode = 9904;
        public const int TodorokiFistCode = 21001;
        public const int TodorokiBurnCode = 21002;
        public const int TodorokiGlacierCode = 21003;
        public const int TodorokiIceBlockCode = 21004;
        public const int TodorokiWallCode = 21005;
        public const int TodorokiHeatCode = 21006;
        /// <summary>
        /// Block 212 holds the six Tokoyami codes. TokoyamiAbyssStrikeCode (21206) follows
        /// TokoyamiAbyssCode.
        /// </summary>
        public const int TokoyamiShadowCode = 21201;
        public const int TokoyamiGrabCode = 21202;
        public const int TokoyamiAnkhCode = 21203;
        public const int TokoyamiAngelCode = 21204;
        public const int TokoyamiAbyssCode = 21205;
        public const int TokoyamiAbyssStrikeCode = 21206;
        /// <summary>
        /// Block 159 holds the eight Toshiro codes. The bankai start and end codes take steps 7 and
        /// 8.
        /// </summary>
        public const int ToshiroDragonCode = 15901;
        public const int ToshiroFreezeCode = 15902;
        public const int ToshiroPillarsCode = 15903;
        public const int ToshiroPathCode = 15904;
        public const int ToshiroSnowCode = 15905;
        public const int ToshiroFlowerCode = 15906;
        public const int ToshiroBankaiCode = 15907;
        public const int ToshiroBankaiEndCode = 15908;
        /// <summary>
        /// Block 82 holds seven codes, from MiniMeCode to DuplicateVanishCode. DuplicateVanishCode
        /// is step 7, two steps after DuplicateCode at step 5.
        /// </summary>
        public const int MiniMeCode = 8201;
        public const int SuperSizeCode = 8202;
        public const int SuperSizeHitCode = 8203;
        public const int CopyCode = 8204;
        public const int DuplicateCode = 8205;
        public const int BrawlHitCode = 8206;
        public const int DuplicateVanishCode = 8207;
        /// <summary>
        /// Block 169 holds seven Ulquiorra codes. The three sight codes take steps 3 to 5.
        /// </summary>
        public const int UlquiorraOscurasCode = 16901;
        public const int UlquiorraBalaCode = 16902;
        public const int UlquiorraSightPathCode = 16903;
        public const int UlquiorraSightRevealCode = 16904;
        public const int UlquiorraSightEyeCode = 16905;
        public const int UlquiorraRegenCode = 16906;
        public const int UlquiorraLanzaCode = 16907;
        /// <summary>
        /// Block 164 holds ten Urahara codes, up to 16410. The four gate codes take steps 3 to 6.
        /// </summary>
        public const int UraharaNakeCode = 16401;
        public const int UraharaShibariCode = 16402;
        public const int UraharaGatePlaceCode = 16403;
        public const int UraharaGateLinkCode = 16404;
        public const int UraharaGateClearCode = 16405;
        public const int UraharaGateUseCode = 16406;
        public const int UraharaDecoyCode = 16407;
        public const int UraharaDecoyBoomCode = 16408;
        public const int UraharaAratameCode = 16409;
        public const int UraharaReformCode = 16410;
        /// <summary>
        /// Block 211 holds the six Uraraka codes, 21101 to 21106.
        /// </summary>
        public const int UrarakaMeteorCode = 21101;
        public const int UrarakaReleaseCode = 21102;
        public const int UrarakaDropCode = 21103;
        public const int UrarakaZeroGCode = 21104;
        public const int UrarakaFloatCode = 21105;
        public const int UrarakaFieldCode = 21106;
        /// <summary>
        /// Block 165 holds eight Uryu codes. The three letzt codes take steps 6 to 8.
        /// </summary>
        public const int UryuRegenCode = 16501;
        public const int UryuSeeleCode = 16502;
        public const int UryuSeeleBoomCode = 16503;
        public const int UryuHirenCode = 16504;
        public const int UryuSenseCode = 16505;
        public const int UryuLetztCode = 16506;
        public const int UryuLetztVolleyCode = 16507;
        public const int UryuLetztEndCode = 16508;
        /// <summary>
        /// Block 202 holds the seven Usopp codes. Each of the tabasco and smoke codes is followed
        /// by a companion code.
        /// </summary>
        public const int UsoppExplosiveCode = 20201;
        public const int UsoppTabascoCode = 20202;
        public const int UsoppTabascoHitCode = 20203;
        public const int UsoppSmokeCode = 20204;
        public const int UsoppSmokeCloudCode = 20205;
        public const int UsoppTrampolineCode = 20206;
        public const int UsoppGodShotCode = 20207;
        /// <summary>
        /// Block 150 holds seven Venusaur codes. VenusaurSleepMarkCode is step 7, declared after
        /// VenusaurFrenzyCode, while VenusaurSleepCode is step 3.
        /// </summary>
        public const int VenusaurSolarChargeCode = 15001;
        public const int VenusaurSolarFireCode = 15002;
        public const int VenusaurSleepCode = 15003;
        public const int VenusaurLeechCode = 15004;
        public const int VenusaurVineCode = 15005;
        public const int VenusaurFrenzyCode = 15006;
        public const int VenusaurSleepMarkCode = 15007;
        /// <summary>
        /// Block 87 holds the eight Yamato codes. The prison codes take steps 1 and 2, and the
        /// clone codes steps 5 to 7.
        /// </summary>
        public const int YamatoPrisonCode = 8701;
        public const int YamatoPrisonEndCode = 8702;
        public const int YamatoTreeCode = 8703;
        public const int YamatoSproutCode = 8704;
        public const int YamatoCloneDressCode = 8705;
        public const int YamatoCloneHitCode = 8706;
        public const int YamatoCloneGoneCode = 8707;
        public const int YamatoSuppressCode = 8708;
        /// <summary>
        /// Block 163 holds the nine Yoruichi codes, 16301 to 16309.
        /// </summary>
        public const int YoruichiShunkoCode = 16301;
        public const int YoruichiZapCode = 16302;
        public const int YoruichiRaijuCode = 16303;
        public const int YoruichiCatCode = 16304;
        public const int YoruichiCatEndCode = 16305;
        public const int YoruichiCarryCode = 16306;
        public const int YoruichiSenkeiCode = 16307;
        public const int YoruichiStrikeCode = 16308;
        public const int YoruichiClapCode = 16309;
        /// <summary>
        /// Block 93 holds seven Yuta codes. YutaRikaSummonCode (9304) and RikaSummonCode (7201) are
        /// separate values, as are YutaRikaEndCode (9307) and RikaEndCode (7203).
        /// </summary>
        public const int YutaKatanaCode = 9301;
        public const int YutaDashCode = 9302;
        public const int YutaReverseCode = 9303;
        public const int YutaRikaSummonCode = 9304;
        public const int YutaRikaStrikeCode = 9305;
        public const int YutaRikaVisitCode = 9306;
        public const int YutaRikaEndCode = 9307;
        /// <summary>
        /// Block 121 holds the eight Zetsu codes. The mayfly, spore and mimicry codes each come as
        /// adjacent pairs.
        /// </summary>
        public const int ZetsuMayflyDiveCode = 12101;
        public const int ZetsuMayflyRiseCode = 12102;
        public const int ZetsuSporeCastCode = 12103;
        public const int ZetsuSporeLatchCode = 12104;
        public const int ZetsuMimicryCode = 12105;
        public const int ZetsuMimicryEndCode = 12106;
        public const int ZetsuArmyCode = 12107;
        public const int ZetsuFigureCode = 12108;
        /// <summary>
        /// Block 186 holds the five Zora codes. The three trap codes take steps 1 to 3.
        /// </summary>
        public const int ZoraTrapSetCode = 18601;
        public const int ZoraTrapFiredCode = 18602;
        public const int ZoraTrapGoneCode = 18603;
        public const int ZoraBlinderCode = 18604;
        public const int ZoraDisguiseCode = 18605;
        /// <summary>
        /// Step 7 of block 85 follows on from the Kakashi codes 8501 to 8506 that are declared
        /// higher up.
        /// </summary>
        public const int KakashiDimensionCode = 8507;
        /// <summary>
        /// Steps 11 and 12 of block 115 follow on from the Mahito codes 11501 to 11510 that are
        /// declared higher up.
        /// </summary>
        public const int MahitoPlayerReshapeCode = 11511;
        public const int MahitoPlayerReshapeEndCode = 11512;
        /// <summary>
        /// Step 9 of block 77, the block whose other codes are 7701 and 7705 to 7708.
        /// </summary>
        public const int RasenshurikenCode = 7709;
        /// <summary>
        /// Block 130 holds only these two codes. No code in the class falls between 13002 and
        /// 14001.
        /// </summary>
        public const int SecretFlyCode = 13001;
        public const int SecretReverseCode = 13002;
        /// <summary>
        /// Block 197 holds the seven Akaza codes. From here on, the groups are again declared in
        /// name order, but their block numbers jump around.
        /// </summary>
        public const int AkazaAirCode = 19701;
        public const int AkazaChaosCode = 19702;
        public const int AkazaLegCode = 19703;
        public const int AkazaCompassCode = 19704;
        public const int AkazaAnnihilationCode = 19705;
        public const int AkazaBlowCode = 19706;
        public const int AkazaFinalCode = 19707;
        /// <summary>
        /// Block 228 holds the five Denji codes, 22801 to 22805.
        /// </summary>
        public const int DenjiSawCode = 22801;
        public const int DenjiRevCode = 22802;
        public const int DenjiGrappleCode = 22803;
        public const int DenjiDrinkCode = 22804;
        public const int DenjiFormCode = 22805;
        /// <summary>
        /// Block 124 holds the six Dumbledore codes. The water shield and water burst codes take
        /// steps 2 and 3, and the elder wand and elder bolt codes steps 5 and 6.
        /// </summary>
        public const int DumbledoreFirestormCode = 12401;
        public const int DumbledoreWaterShieldCode = 12402;
        public const int DumbledoreWaterBurstCode = 12403;
        public const int DumbledoreFawkesCode = 12404;
        public const int DumbledoreElderWandCode = 12405;
        public const int DumbledoreElderBoltCode = 12406;
        /// <summary>
        /// Block 226 holds the six Edward codes, 22601 to 22606.
        /// </summary>
        public const int EdwardSpikesCode = 22601;
        public const int EdwardHandsCode = 22602;
        public const int EdwardCircleCode = 22603;
        public const int EdwardWallCode = 22604;
        public const int EdwardRepairCode = 22605;
        public const int EdwardStoneCode = 22606;
        /// <summary>
        /// Block 233 holds eight Eren codes. The spear codes take steps 2 and 3, and the three
        /// titan codes steps 6 to 8.
        /// </summary>
        public const int ErenSpinCode = 23301;
        public const int ErenSpearCode = 23302;
        public const int ErenSpearBoomCode = 23303;
        public const int ErenGearCode = 23304;
        public const int ErenSignalCode = 23305;
        public const int ErenTitanCode = 23306;
        public const int ErenTitanStompCode = 23307;
        public const int ErenTitanEndCode = 23308;
        /// <summary>
        /// Block 194 holds the six Giyu codes. GiyuCalmCutCode (19406) follows GiyuCalmCode.
        /// </summary>
        public const int GiyuDanceCode = 19401;
        public const int GiyuBasinCode = 19402;
        public const int GiyuWhirlpoolCode = 19403;
        public const int GiyuStepCode = 19404;
        public const int GiyuCalmCode = 19405;
        public const int GiyuCalmCutCode = 19406;
        /// <summary>
        /// Block 218 holds the six Goku codes. The bomb charge and throw codes take the last two
        /// steps.
        /// </summary>
        public const int GokuKameCode = 21801;
        public const int GokuFistCode = 21802;
        public const int GokuTransmissionCode = 21803;
        public const int GokuKaiokenCode = 21804;
        public const int GokuBombChargeCode = 21805;
        public const int GokuBombThrowCode = 21806;
        /// <summary>
        /// Block 231 holds eight Gray codes. The three shield codes take steps 3 to 5, and
        /// GraySlipCode takes step 8.
        /// </summary>
        public const int GrayLanceCode = 23101;
        public const int GrayFloorCode = 23102;
        public const int GrayShieldCode = 23103;
        public const int GrayShieldBlockCode = 23104;
        public const int GrayShieldEndCode = 23105;
        public const int GrayBridgeCode = 23106;
        public const int GrayDevilCode = 23107;
        public const int GraySlipCode = 23108;
        /// <summary>
        /// Block 216 holds the six Hawks codes, 21601 to 21606.
        /// </summary>
        public const int HawksBladesCode = 21601;
        public const int HawksSaveCode = 21602;
        public const int HawksWingsCode = 21603;
        public const int HawksSearchCode = 21604;
        public const int HawksMarkCode = 21605;
        public const int HawksStormCode = 21606;
        /// <summary>
        /// Block 190 holds the five Inosuke codes, 19001 to 19005.
        /// </summary>
        public const int InosukeCrazyCode = 19001;
        public const int InosukeFangCode = 19002;
        public const int InosukeBoarCode = 19003;
        public const int InosukeAwarenessCode = 19004;
        public const int InosukeJointCode = 19005;
        /// <summary>
        /// Block 234 holds eleven Jinwoo codes. The mark codes are steps 5 and 7, with the swap
        /// code between them at step 6, and the shadow codes take steps 9 to 11.
        /// </summary>
        public const int JinwooRushCode = 23401;
        public const int JinwooAuthorityCode = 23402;
        public const int JinwooStealthCode = 23403;
        public const int JinwooStealthEndCode = 23404;
        public const int JinwooMarkCode = 23405;
        public const int JinwooSwapCode = 23406;
        public const int JinwooMarkEndCode = 23407;
        public const int JinwooAriseCode = 23408;
        public const int JinwooShadowMoveCode = 23409;
        public const int JinwooShadowStrikeCode = 23410;
        public const int JinwooShadowEndCode = 23411;
        /// <summary>
        /// Block 198 holds the six Luffy codes, 19801 to 19806.
        /// </summary>
        public const int LuffyPistolCode = 19801;
        public const int LuffyGatlingCode = 19802;
        public const int LuffyRocketCode = 19803;
        public const int LuffyBalloonCode = 19804;
        public const int LuffyBounceCode = 19805;
        public const int LuffyGearCode = 19806;
        /// <summary>
        /// Block 178 holds the five Mereoleona codes, 17801 to 17805.
        /// </summary>
        public const int MereoleonaFistCode = 17801;
        public const int MereoleonaLionCode = 17802;
        public const int MereoleonaRoarCode = 17803;
        public const int MereoleonaZoneCode = 17804;
        public const int MereoleonaVolcanoCode = 17805;
        /// <summary>
        /// Block 232 holds the six Mob codes. The hundred charge and hundred blast codes take the
        /// last two steps.
        /// </summary>
        public const int MobCrushCode = 23201;
        public const int MobPushCode = 23202;
        public const int MobLevitateCode = 23203;
        public const int MobBarrierCode = 23204;
        public const int MobHundredChargeCode = 23205;
        public const int MobHundredBlastCode = 23206;
        /// <summary>
        /// Block 196 holds the six Muichiro codes. MuichiroCloudsStrikeCode (19606) follows
        /// MuichiroCloudsCode.
        /// </summary>
        public const int MuichiroSeaCode = 19601;
        public const int MuichiroFlowCode = 19602;
        public const int MuichiroMistCode = 19603;
        public const int MuichiroCloakCode = 19604;
        public const int MuichiroCloudsCode = 19605;
        public const int MuichiroCloudsStrikeCode = 19606;
        /// <summary>
        /// Block 230 holds the five Natsu codes, 23001 to 23005.
        /// </summary>
        public const int NatsuRoarCode = 23001;
        public const int NatsuFistCode = 23002;
        public const int NatsuWingCode = 23003;
        public const int NatsuEatCode = 23004;
        public const int NatsuForceCode = 23005;
        /// <summary>
        /// Block 191 holds the five Nezuko codes, 19101 to 19105.
        /// </summary>
        public const int NezukoBloodCode = 19101;
        public const int NezukoKickCode = 19102;
        public const int NezukoShrinkCode = 19103;
        public const int NezukoPurifyCode = 19104;
        public const int NezukoAwakenCode = 19105;
        /// <summary>
        /// Block 176 holds the six Noelle codes. NoelleLairSpearCode (17606) follows
        /// NoelleLairCode.
        /// </summary>
        public const int NoelleRoarCode = 17601;
        public const int NoelleBubbleCode = 17602;
        public const int NoelleCradleCode = 17603;
        public const int NoelleArmorCode = 17604;
        public const int NoelleLairCode = 17605;
        public const int NoelleLairSpearCode = 17606;
        /// <summary>
        /// Block 220 holds eight Piccolo codes. The cannon codes take steps 1 and 2, and the giant
        /// codes steps 6 and 7.
        /// </summary>
        public const int PiccoloCannonChargeCode = 22001;
        public const int PiccoloCannonBeamCode = 22002;
        public const int PiccoloHellzoneCode = 22003;
        public const int PiccoloArmCode = 22004;
        public const int PiccoloRegenCode = 22005;
        public const int PiccoloGiantCode = 22006;
        public const int PiccoloGiantEndCode = 22007;
        public const int PiccoloStompCode = 22008;
        /// <summary>
        /// Block 229 holds the six Power codes. PowerBondCode (22904) and PowerDevilBondCode
        /// (22906) are separate values.
        /// </summary>
        public const int PowerHammerCode = 22901;
        public const int PowerSpearCode = 22902;
        public const int PowerShieldCode = 22903;
        public const int PowerBondCode = 22904;
        public const int PowerDevilCode = 22905;
        public const int PowerDevilBondCode = 22906;
        /// <summary>
        /// Block 192 holds the five Rengoku codes, 19201 to 19205.
        /// </summary>
        public const int RengokuUnknowingCode = 19201;
        public const int RengokuTigerCode = 19202;
        public const int RengokuGuardCode = 19203;
        public const int RengokuHeartCode = 19204;
        public const int RengokuPurgatoryCode = 19205;
        /// <summary>
        /// Block 227 holds the five Roy codes, 22701 to 22705.
        /// </summary>
        public const int RoySnapCode = 22701;
        public const int RoyLaneCode = 22702;
        public const int RoySmotherCode = 22703;
        public const int RoyFlareCode = 22704;
        public const int RoyAlchemyCode = 22705;
        /// <summary>
        /// Block 235 holds the six Saitama codes. SaitamaSeriousBlastCode, 23506, is the largest
        /// value in the class.
        /// </summary>
        public const int SaitamaPunchCode = 23501;
        public const int SaitamaBarrageCode = 23502;
        public const int SaitamaHopsCode = 23503;
        public const int SaitamaBargainCode = 23504;
        public const int SaitamaSeriousCode = 23505;
        public const int SaitamaSeriousBlastCode = 23506;
        /// <summary>
        /// Block 200 holds the seven Sanji codes. SanjiIfritKickCode (20007) follows
        /// SanjiIfritCode.
        /// </summary>
        public const int SanjiDiableCode = 20001;
        public const int SanjiConcasseCode = 20002;
        public const int SanjiSkyCode = 20003;
        public const int SanjiCookCode = 20004;
        public const int SanjiPlateCode = 20005;
        public const int SanjiIfritCode = 20006;
        public const int SanjiIfritKickCode = 20007;
        /// <summary>
        /// Block 217 holds the six Shigaraki codes, 21701 to 21706.
        /// </summary>
        public const int ShigarakiDecayCode = 21701;
        public const int ShigarakiAuraCode = 21702;
        public const int ShigarakiDreadCode = 21703;
        public const int ShigarakiDoorCode = 21704;
        public const int ShigarakiWarpCode = 21705;
        public const int ShigarakiWaveCode = 21706;
        /// <summary>
        /// Block 193 holds the five Shinobu codes, 19301 to 19305.
        /// </summary>
        public const int ShinobuCapriceCode = 19301;
        public const int ShinobuEyeCode = 19302;
        public const int ShinobuStepsCode = 19303;
        public const int ShinobuMedicineCode = 19304;
        public const int ShinobuCloudCode = 19305;
        /// <summary>
        /// Block 125 holds the six Snape codes, 12501 to 12506.
        /// </summary>
        public const int SnapeSectumCode = 12501;
        public const int SnapeLevicorpusCode = 12502;
        public const int SnapeLegilimensCode = 12503;
        public const int SnapeDoeCode = 12504;
        public const int SnapeSmokeCode = 12505;
        public const int SnapeRouteCode = 12506;
        /// <summary>
        /// Block 188 holds the five Tanjiro codes, 18801 to 18805.
        /// </summary>
        public const int TanjiroWheelCode = 18801;
        public const int TanjiroTideCode = 18802;
        public const int TanjiroFluxCode = 18803;
        public const int TanjiroScentCode = 18804;
        public const int TanjiroKaguraCode = 18805;
        /// <summary>
        /// Block 195 holds the six Tengen codes, 19501 to 19506.
        /// </summary>
        public const int TengenRoaringCode = 19501;
        public const int TengenStringCode = 19502;
        public const int TengenBeadCode = 19503;
        public const int TengenSmokeCode = 19504;
        public const int TengenScoreCode = 19505;
        public const int TengenBlastCode = 19506;
        /// <summary>
        /// Block 179 holds six Vanessa codes. VanessaFateSaveCode (17906) follows VanessaFateCode.
        /// </summary>
        public const int VanessaCutCode = 17901;
        public const int VanessaBindCode = 17902;
        public const int VanessaPullCode = 17903;
        public const int VanessaBridgeCode = 17904;
        public const int VanessaFateCode = 17905;
        public const int VanessaFateSaveCode = 17906;
        /// <summary>
        /// Block 219 holds seven Vegeta codes. The galick codes take steps 1 and 2, and the final
        /// flash codes steps 6 and 7.
        /// </summary>
        public const int VegetaGalickChargeCode = 21901;
        public const int VegetaGalickBeamCode = 21902;
        public const int VegetaBigBangCode = 21903;
        public const int VegetaScouterCode = 21904;
        public const int VegetaPrideCode = 21905;
        public const int VegetaFlashChargeCode = 21906;
        public const int VegetaFlashBeamCode = 21907;
        /// <summary>
        /// Block 177 holds the five Yami codes. YamiDimensionCode (17705) and KakashiDimensionCode
        /// (8507) are separate values.
        /// </summary>
        public const int YamiSlashCode = 17701;
        public const int YamiHoleCode = 17702;
        public const int YamiCloakCode = 17703;
        public const int YamiOrdersCode = 17704;
        public const int YamiDimensionCode = 17705;
        /// <summary>
        /// Block 175 holds the six Yuno codes. YunoZephyrShotCode (17506) follows YunoZephyrCode.
        /// </summary>
        public const int YunoTornadoCode = 17501;
        public const int YunoShowerCode = 17502;
        public const int YunoGustCode = 17503;
        public const int YunoDiveCode = 17504;
        public const int YunoZephyrCode = 17505;
        public const int YunoZephyrShotCode = 17506;
        /// <summary>
        /// Block 189 holds the five Zenitsu codes, 18901 to 18905.
        /// </summary>
        public const int ZenitsuThunderclapCode = 18901;
        public const int ZenitsuSixfoldCode = 18902;
        public const int ZenitsuScreamCode = 18903;
        public const int ZenitsuHearingCode = 18904;
        public const int ZenitsuThunderGodCode = 18905;
        /// <summary>
        /// Block 199 holds the six Zoro codes. ZoroAsuraStrikeCode (19906) follows ZoroAsuraCode.
        /// </summary>
        public const int ZoroOniCode = 19901;
        public const int ZoroPhoenixCode = 19902;
        public const int ZoroTatsumakiCode = 19903;
        public const int ZoroLostCode = 19904;
        public const int ZoroAsuraCode = 19905;
        public const int ZoroAsuraStrikeCode = 19906;
    }
}
