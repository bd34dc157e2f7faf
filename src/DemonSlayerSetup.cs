using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // -------- wand 12 (Demon Slayer: Nezuko) --------

    // Picks the first of the named wands that carries a voice spell; otherwise the wand with Push.
    internal static class DemonSlayerSetup
    {
        /// <summary>
        /// Names are tried in the given order. A missing prefab, component or voice spell skips to
        /// the next name, and an empty list goes straight to the Push wand.
        /// </summary>
        public static GameObject Base(Catalog catalog, params string[] names)
        {
            foreach (var n in names)
            {
                var prefab = catalog.PrefabNamed(n);
                if (prefab == null) continue;
                var net = prefab.GetComponent<NetworkPuppetWandProp>();
                if (net != null && net.Spell is VoiceSpell) return prefab;
            }
            return catalog.WandWith<PushSpell>(null);
        }
    }
}
