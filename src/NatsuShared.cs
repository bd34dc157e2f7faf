using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Natsu's damage under his Fire Dragon's Force boost (W19Power's "Natsu" key).</summary>
    internal static class NatsuShared
    {
        public static int Scale(int damage, Pawn p) => W19Power.Scale(damage, p, "Natsu");
    }
}
