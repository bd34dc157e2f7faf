/*
 * Speeds up players around the caster. The server clamps duration, radius and speed from config
 * and sends them in one RPC. Each client then plays notes and sound, and boosts its own local
 * player only if that pawn is within the radius. The boost is therefore applied on each player's
 * own machine, not by the server.
 */
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// A song that speeds up every local player near the caster.
    /// </summary>
    public class BrookSoulSongSpell : YAPYAP.Spell
    {
        private const int SongFx = Fx.BrookSongCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server packs the values here; nothing is applied to any player at this
            // point.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.BrookSongSeconds.Value, 2f, 120f);
                float radius = Mathf.Clamp(Cfg.BrookSongRadius.Value, 1f, 60f);
                float speed = Mathf.Clamp(Cfg.BrookSongSpeed.Value, 1f, 3f);
                // Packed as (radius, seconds, speed, casterNetId).
                RpcPlayEffect((YAPYAP.SpellEffectType)SongFx, casterPawn.transform.position,
                    new Quaternion(radius, seconds, speed, casterPawn.netId));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Soul Song failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SongFx)
            {
                // x = radius, y = seconds, z = speed, w = caster netId
                var caster = Who.Named(rotation.w, NetworkcasterIdentity != null
                    ? NetworkcasterIdentity.GetComponent<YAPYAP.Pawn>() : null);
                // The values are unpacked in the same order the server packed them: x radius, y
                // seconds, z speed.
                float radius = rotation.x;
                float seconds = rotation.y;
                float speed = rotation.z;
                // Notes follow the caster's transform when the caster is found; otherwise null is
                // passed along with the position.
                Fx.BrookNotes(caster != null ? caster.transform : null, position, seconds, 1f);
                foreach (YAPYAP.Pawn p in LawKit.PlayersNear(position, radius))
                {
                    // Every client runs this loop but boosts only the pawn it controls, so each
                    // nearby player is sped up once, by its own client.
                    if (p.isLocalPlayer) SpeedBoost.Apply(p, "BrookSoulSong", speed, seconds);
                }
                Fx.PlaySound(spellData == null
                    ? default(FMODUnity.EventReference) : spellData.castEvent, position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
