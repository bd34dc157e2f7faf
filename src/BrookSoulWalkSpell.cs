/*
 * Sends the caster's soul along the aim line. The server holds the caster in place and sends a
 * travel effect. It then samples points along the path, gathers each living enemy near them once,
 * and sends up to 40 reveal effects. Clients draw the soul trail, and only the caster's own client
 * shows loot along the path and outlines the revealed enemies. The travel RPC packs the caster's
 * netId and the duration into one float, so the duration must stay below 100 seconds, which its
 * 0.5–10 clamp guarantees.
 */
using UnityEngine;

namespace JujutsuWand
{
    public class BrookSoulWalkSpell : YAPYAP.Spell
    {
        private const int TravelFx = Fx.BrookWalkCode;
        private const int RevealFx = Fx.BrookWalkMarkCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 eye, aim;
                PokeAim.Get(casterPawn, out eye, out aim);
                float dist = Mathf.Clamp(Cfg.BrookWalkDistance.Value, 3f, 80f);
                float time = Mathf.Clamp(Cfg.BrookWalkSeconds.Value, 0.5f, 10f);
                float radius = Mathf.Clamp(Cfg.BrookWalkRevealRadius.Value, 1f, 30f);
                float revealSeconds = Mathf.Clamp(Cfg.BrookWalkRevealSeconds.Value, 1f, 60f);
                // The path starts 1.3 units above the pawn's position and runs dist along the aim
                // direction.
                Vector3 start = casterPawn.transform.position + Vector3.up * 1.3f;
                Vector3 end = start + aim * dist;
                GameParts.HoldInPlace(casterPawn, time);
                uint id = casterPawn.netId;
                // w = time + netId × 100. For netId 7 and a time of 2.5 this gives 702.5, which
                // the client splits back into 7 and 2.5.
                RpcPlayEffect((YAPYAP.SpellEffectType)TravelFx, start, new Quaternion(end.x, end.y, end.z,
                    time + id * 100f));
                // Sample points along the path and collect every living
                // monster found near them exactly once.
                var seen = new System.Collections.Generic.HashSet<YAPYAP.NpcBehaviour>();
                // Points are spaced at most 0.8 of the radius apart, and never closer than 1, so
                // neighbouring search spheres overlap. For example, dist 20 with radius 5 gives 5
                // steps: 6 points, 4 units apart.
                int steps = Mathf.CeilToInt(dist / Mathf.Max(1f, radius * 0.8f));
                for (int i = 0; i <= steps; i++)
                {
                    Vector3 pt = Vector3.Lerp(start, end, i / (float)Mathf.Max(1, steps));
                    foreach (YAPYAP.NpcBehaviour npc in Combat.FindEnemies(pt, radius))
                        if (npc != null && !npc.IsKilled && npc.netIdentity != null) seen.Add(npc);
                }
                int shown = 0;
                foreach (YAPYAP.NpcBehaviour npc in seen)
                {
                    RpcPlayEffect((YAPYAP.SpellEffectType)RevealFx, npc.CenterPosition,
                        new Quaternion(npc.netId, revealSeconds, id, 0f));
                    // At most 40 reveals are sent, while the log below still reports every enemy
                    // seen.
                    if (++shown >= 40) break;
                }
                Plugin.Log.LogInfo($"Soul Walk passed {seen.Count} monster(s).");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Soul Walk failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case TravelFx:
                {
                    // w encoded as casterNetId*100 + seconds so the body trail
                    // can fade in on the right player's screen.
                    float caster = Mathf.Floor(rotation.w / 100f);
                    // Subtracting the whole hundreds leaves the seconds, e.g. 702.5 − 700 = 2.5.
                    float seconds = rotation.w - caster * 100f;
                    var trailPawn = Who.Named(caster, NetworkcasterIdentity != null
                        ? NetworkcasterIdentity.GetComponent<YAPYAP.Pawn>() : null);
                    Vector3 end = new Vector3(rotation.x, rotation.y, rotation.z);
                    Fx.BrookSoul(position, end, seconds);
                    // Loot is shown only on the caster's client, using that client's own
                    // reveal-radius setting rather than a value from the server.
                    if (trailPawn != null && trailPawn.isLocalPlayer)
                        Fx.BrookShowLootAlong(position, end, Cfg.BrookWalkRevealRadius.Value);
                    Fx.PlaySound(spellData == null
                        ? default(FMODUnity.EventReference) : spellData.castEvent, position);
                    break;
                }
                case RevealFx:
                {
                    // x = netId, y = seconds, z = caster netId
                    var casterPawn = Who.Named(rotation.z, null);
                    // Each reveal reaches every client, but only the caster's client outlines the
                    // enemy.
                    if (casterPawn != null && casterPawn.isLocalPlayer)
                        SaiRevealFx.Reveal((uint)Mathf.RoundToInt(rotation.x),
                            rotation.y, new Color(0.8f, 0.9f, 1f, 0.75f));
                    break;
                }
                default: base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation); break;
            }
        }
    }
}
