using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Six Paths: behaves exactly like the Ten Tails spell.
    public class NarutoSixPathsSpell : ObitoTenTailsSpell
    {
    }
}
