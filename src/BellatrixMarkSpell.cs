using UnityEngine;
using Mirror;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    // Says what a room holds - how many monsters are in it and how much gold - and shows it over that room
    // for a while.
    public class BellatrixMarkSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                DungeonGameplay dg = DungeonGameplay.Instance;
                DungeonGeneration.DungeonGenerator gen = dg != null ? dg.generator : null;
                // Outside a dungeon the spell refunds instead of casting.
                if (gen == null) { BellatrixShared.Refund(this, "Morsmordre", "not in a dungeon"); return; }

                Vector3 a, d;
                PokeAim.Get(casterPawn, out a, out d);
                float range = Mathf.Clamp(Cfg.BellatrixMarkRange.Value, 5f, 200f);
                Combat.TargetHit aimed = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, a, d, range, 0f);
                // 0.8 m past the hit point lands inside the room behind a wall hit. If that finds
                // no room, 0.3 m back toward the caster is tried.
                Vector3 look = aimed.Point + d * 0.8f;

                // The room whose enemies it counts is the one being looked into, which is not always the one the
                // caster is standing in.
                DungeonGeneration.RoomData room = gen.GetRoomAtPosition(look) ?? gen.GetRoomAtPosition(aimed.Point - d * 0.3f);
                if (room == null) { BellatrixShared.Refund(this, "Morsmordre", "no room there"); return; }

                // Every monster standing in that room counts
                int monsters = 0;
                // A 2000 m radius takes in every monster. The room test does the real filtering.
                foreach (NpcBehaviour npc in Combat.FindEnemies(casterPawn.transform.position, 2000f))
                    if (npc != null && gen.GetRoomAtPosition(npc.CenterPosition) == room) monsters++;

                // The gold left in it. Shop items and anything that is not lying idle are left out.
                int gold = 0;
                foreach (ValuableObject v in Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None))
                {
                    if (v == null || !v.gameObject.activeInHierarchy) continue;
                    NetworkPuppetProp prop = v.GetComponent<NetworkPuppetProp>();
                    // Shop stock and props not IDLE are skipped. A valuable without a
                    // NetworkPuppetProp still counts.
                    if (prop != null && (prop.IsShopItem || prop.CurrentState.state != PropState.IDLE)) continue;
                    // Negative values count as 0.
                    if (gen.GetRoomAtPosition(v.transform.position) == room) gold += Mathf.Max(0, v.Value);
                }

                // Over the room, held by the ceiling
                Vector3 high = Combat.FloorBelow(room.transform.TransformPoint(room.bounds.center) + Vector3.up * 1.5f, null, 12f);
                float ceiling = Combat.HeadroomAbove(high + Vector3.up * 0.5f, null, 8f);
                // Sits 0.2 m under the ceiling, held between 1.6 and 4.5 m above the floor. With 3
                // m of headroom it is at 2.8 m; with 1 m it is at 1.6 m.
                Vector3 spot = high + Vector3.up * Mathf.Clamp(ceiling - 0.2f, 1.6f, 4.5f);

                float hold = Mathf.Clamp(Cfg.BellatrixMarkSeconds.Value, 2f, 120f);
                // Counts travel as floats. x is monsters, y is gold (exact up to 16,777,216), z is
                // hold seconds and w is the caster's netId.
                RpcPlayEffect((SpellEffectType)SpellEffectKind.BellatrixMark, spot,
                    new Quaternion(monsters, gold, hold, casterPawn.netId));
                Plugin.Log.LogInfo(string.Format("Morsmordre over {0}: {1} monster(s), {2} gold.", room.name, monsters, gold));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Morsmordre failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((SpellEffectKind)(int)effectType == SpellEffectKind.BellatrixMark)
            {
                // Rounded back to the whole counts sent.
                Fx.BellatrixMark(position, Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.y), rotation.z);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
