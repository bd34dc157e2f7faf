/*
 * Enum of three pellet kinds: Explosive, Tabasco and Smoke, numbered zero to two.
 */
namespace JujutsuWand {
    internal enum UsoppPelletKind { Explosive, Tabasco, Smoke }
}
