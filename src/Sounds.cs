/*
 * Static holders for spell sound data and FMOD event references, grouped per spell family; each
 * field keeps its default value until assigned.
 */
using FMODUnity;
using YAPYAP;

namespace JujutsuWand {
    internal static class DagonSounds {
        public static SpellData Stream;
    }

    internal static class KibaSounds {
        public static SpellData Piss;
        public static EventReference DrillLoop;
        public static EventReference Hit;
    }

    internal static class KillerBSounds {
        public static SpellData Spray;
    }

    internal static class Poke2Sounds {
        public static SpellData Piss;
    }
}
