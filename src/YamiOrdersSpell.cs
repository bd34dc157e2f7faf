using UnityEngine;
using Mirror;
using YAPYAP;

// ====================================================================
//  YamiOrdersSpell.cs - Captain's Orders: the party hits harder (server).
//
//  Every living player within range (the caster included; range 0 =
//  the whole map) gets OrochimaruCurseBoost for the duration. Clients
//  show a shout wave and an aura on each player the orders reached.
// ====================================================================

namespace JujutsuWand
{
    public class YamiOrdersSpell : NoelleSpell
    {
        private const int OrdersWave = Fx.YamiOrdersCode;

        protected override string Label { get { return "Captain's Orders"; } }

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.YamiOrdersSeconds.Value, 1f, 600f);
            // A radius of 0 means the whole map. Negative values are clamped to 0.
            float radius = Mathf.Max(0f, Cfg.YamiOrdersRadius.Value);
            float mult = Mathf.Clamp(Cfg.YamiOrdersDamageMultiplier.Value, 1f, 10f);
            int beneficiaries = 0;
            foreach (Pawn player in ShadowHelpers.Players())
            {
                if (player == null || player.IsDead) continue;
                // The caster is always included, whatever the distance.
                if (player != casterPawn && radius > 0f
                    && (player.transform.position - casterPawn.transform.position).sqrMagnitude
                    > radius * radius) continue;
                OrochimaruCurseBoost.Add(player, seconds, mult);
                beneficiaries++;
            }
            // radius rides z so every client can mark the same players
            Send(OrdersWave, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, radius, 0f));
            Plugin.Log.LogInfo($"Captain's Orders: {beneficiaries} player(s) hit x{mult:0.##} harder for {seconds:0}s.");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != OrdersWave) return false;
            // The caster is found from the netId carried in x. If he isn't found, he only gets an
            // aura when he is inside the radius.
            Pawn caster = CasterNamed(data.x);
            float radius = data.z;
            new GameObject("MOD_YamiOrdersWave").AddComponent<YamiShoutFx>()
                .Init(position, radius > 0f ? radius : 14f);
            // an aura on every player the orders reached
            foreach (Pawn player in ShadowHelpers.Players())
            {
                if (player == null || player.IsDead) continue;
                if (player != caster && radius > 0f
                    && (player.transform.position - position).sqrMagnitude > radius * radius) continue;
                new GameObject("MOD_YamiOrdersAura").AddComponent<YamiResolveFx>().Init(player, data.y);
            }
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
