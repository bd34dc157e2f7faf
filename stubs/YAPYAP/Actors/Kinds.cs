// Stand-in for the game (see README.md): the kinds of NPC the plug-in tells apart (fairies,
// merchants, the Jester, the Ghost, the Mimic), each a state machine on the monster.
using YAPYAP;

namespace YAPYAP.Npc
{
    /// <summary>Base of the named NPC kinds below.</summary>
    public abstract class NpcKindStateMachine : NpcStateMachine { }
}

namespace YAPYAP.Npc.Fairy
{
    public class FairyStateMachine : NpcKindStateMachine { }
}

namespace YAPYAP.Npc.HealFairy
{
    public class HealFairyStateMachine : NpcKindStateMachine { }
}

namespace YAPYAP.Npc.Shopkeeper
{
    public class ShopkeeperStateMachine : NpcKindStateMachine { }
}

namespace YAPYAP.Npc.CatacombMerchant
{
    public class CatacombMerchantStateMachine : NpcKindStateMachine { }
}

namespace YAPYAP.Npc.Ghost
{
    public class GhostStateMachine : NpcKindStateMachine { }
}

namespace YAPYAP.Npc.Mimic
{
    public class MimicStateMachine : NpcKindStateMachine { }
}

namespace YAPYAP.Npc.Jester
{
    /// <summary>The Jester: a monster that can't be harmed.</summary>
    public class JesterStateMachine : NpcKindStateMachine { }
}
