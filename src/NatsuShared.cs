using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Natsu's damage under his Fire Dragon's Force boost (EdwardKitPower's "Natsu" key).</summary>
    internal static class NatsuShared
    {
        public static int Scale(int damage, Pawn p) => EdwardKitPower.Scale(damage, p, "Natsu");
    }
}
