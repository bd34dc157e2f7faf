/*
 * Shark Bomb resolves where the player is looking on the server and finds an impact point with a
 * target cast. It spawns a DelayedBlast that goes off there after the flight time. A single RPC
 * carries the start point and flight time so clients can animate the shark. KisameWater eases a
 * water front over time and resolves pawns by id.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Shared with the wave: how far the water has travelled by time t.</summary>
    internal static class KisameWater
    {
        public const float SpitTime = 0.3f;

        public static float WaveFront(float t, float range, float seconds)
        {
            // k is normalised time after the spit delay, and the front follows 1 − (1 − k)², fast
            // then slowing. For range 10, seconds 1 and t 0.8, k = 0.5 and the front is 7.5. The
            // 0.05 floor keeps the division finite.
            float k = Mathf.Clamp01((t - SpitTime) / Mathf.Max(0.05f, seconds));
            return range * (1f - (1f - k) * (1f - k));
        }

        public static Pawn PawnById(uint netId) => SakuraHeal.PawnById(netId);
    }

    /// <summary>Kisame's Shark Bomb: a water shark flies from the wand tip to the aimed point and
    /// bursts there.</summary>
    public class KisameSharkBombSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // spellData is filled from SpellDataStore before base.Awake, so the base setup sees
            // it.
            if (spellData == null) { spellData = SpellDataStore.Get(this); }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients stop after the base call, so the blast and its damage come only from the
            // server.
            if (!NetworkServer.active || casterPawn == null) { return; }
            try
            {
                Vector3 origin, aim;
                PokeAim.Get(casterPawn, out origin, out aim);      // where they're actually looking
                Mirror.NetworkIdentity caster = NetworkcasterIdentity;
                float range = Mathf.Clamp(Cfg.KisameSharkBombRange.Value, 4f, 80f);
                Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, origin, aim, range, 0.6f);
                // On a miss, the point is pulled 0.4 m back toward the caster.
                Vector3 point = hit.Found ? hit.Point : hit.Point - aim * 0.4f;
                Vector3 from = PokeAim.WandTip(this, out Vector3 tip) ? tip : origin + aim * 0.6f;
                float dist = Vector3.Distance(from, point);
                float speed = Mathf.Clamp(Cfg.KisameSharkBombSpeed.Value, 4f, 60f);
                // Flight time is distance over speed, clamped to 0.2..6 s. 20 m at 10 m/s gives 2
                // s, and the blast waits that long.
                float seconds = Mathf.Clamp(dist / speed, 0.2f, 6f);
                float radius = Mathf.Clamp(Cfg.KisameSharkBombRadius.Value, 0.5f, 12f);

                new GameObject("MOD_KisameSharkBomb").AddComponent<DelayedBlast>().Init(caster, point, seconds, radius,
                    Mathf.Max(0, Cfg.KisameSharkBombEnemyDamage.Value),
                    Mathf.Max(0, Cfg.KisameSharkBombPlayerDamage.Value),
                    Mathf.Max(0, Cfg.KisameSharkBombPropDamage.Value),
                    Mathf.Clamp(Cfg.KisameSharkBombForce.Value, 0f, 60f),
                    "Shark Bomb");

                // The start point rides in the rotation's xyz, the flight time in w.
                RpcPlayEffect((SpellEffectType)10301, point, new Quaternion(from.x, from.y, from.z, seconds));
                string what = hit.Npc != null ? hit.Npc.name : (hit.Player != null ? "a player" : "the wall");
                Plugin.Log.LogInfo($"Shark Bomb: {dist:0.#}m at {what}.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Shark Bomb failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == 10301)
            {
                // Each client rebuilds the start point from its own view of the wand through
                // PokeAim.StartPoint.
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Vector3 to = position;
                float seconds = rotation.w;
                // The radius comes from this client's config, not from the RPC.
                float radius = Cfg.KisameSharkBombRadius.Value;
                Fx.KisameSharkBomb(from, to, seconds, radius, spellData != null ? spellData.impactEvent : new FMODUnity.EventReference());
            }
            else { base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation); }
        }
    }
}
