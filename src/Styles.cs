/*
 * Enums choosing aura, Dagon creature, domain and shop-mode variants, numbered from zero.
 */
namespace JujutsuWand {
    internal enum AuraStyle { Healing, Speed, Flight, Sage, Curse }

    internal enum DagonKind { Fish, Shark, Ray, Eel, Squid }

    internal enum DomainStyle { InfiniteVoid, MalevolentShrine, IronMountain, PaperOcean }

    internal enum ShopMode { Rotation, Always }
}
