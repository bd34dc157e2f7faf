/*
 * Declares style and kind enums, plus static holders for sound data and a flag shared across the
 * whole process. Nothing here assigns these fields, so each one starts out null or default until
 * other code sets it.
 */
using System.IO;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.VFX;
using YAPYAP;

namespace JujutsuWand
{
    // ---------------------------------------------------------------- Enums & sounds

    internal enum AuraStyle { Healing, Speed, Flight, Sage, Curse }
    internal enum DomainStyle { InfiniteVoid, MalevolentShrine, IronMountain, PaperOcean }
    internal enum DagonKind { Fish, Shark, Ray, Eel, Squid, Dorado, FlyingFish, Moth }
    internal enum ShopMode { Rotation, Always }

    internal static class DagonSounds
    {
        public static SpellData Stream;
    }

    internal static class KibaSounds
    {
        public static SpellData Piss;
        public static EventReference DrillLoop;
        public static EventReference Hit;
    }

    internal static class KillerBSounds
    {
        public static SpellData Spray;
    }

    internal static class Poke2Sounds
    {
        public static SpellData Piss;
    }

    /// <summary>
    /// Process-wide flag that starts false.
    /// </summary>
    internal static class HidanImmortalKillPatch
    {
        internal static bool InGrab;
    }
}
