// Stand-in for the game (see README.md): namespaces of the game that the plug-in imports with
// `using` but takes no type from; each holds one empty marker so the import resolves.
namespace YAPYAP.AI
{
    /// <summary>Marks the game's AI namespace.</summary>
    public static class AINamespace { }
}

namespace YAPYAP.Library
{
    /// <summary>Marks the game's library namespace.</summary>
    public static class LibraryNamespace { }
}

namespace YAPYAP.Multiplayer
{
    /// <summary>Marks the game's multiplayer namespace.</summary>
    public static class MultiplayerNamespace { }
}

namespace YAPYAP.Networking
{
    /// <summary>Marks the game's networking namespace.</summary>
    public static class NetworkingNamespace { }
}

namespace YAPYAP.UI
{
    /// <summary>Marks the game's UI namespace.</summary>
    public static class UINamespace { }
}

namespace YAPYAP.Spells
{
    /// <summary>Marks the game's spells namespace.</summary>
    public static class SpellsNamespace { }
}
