/*
 * Dashes the caster along the horizontal aim direction to the farthest reachable floor point,
 * leaving a decoy body at the starting spot. The server finds the destination, spawns the decoy
 * with its own timed runner, teleports the caster and sends one effect RPC. Clients draw the dash.
 * On the caster's own client, the caster is also hidden for the configured seconds.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Dash with a decoy: leaves an afterimage body at the start and moves
    /// the caster along the flat aim direction to the farthest free floor.
    /// Cannot pass through a wall or a locked door.
    /// </summary>
    public class ByakuyaUtsusemiSpell : YAPYAP.Spell
    {
        private const int UtsusemiFx = Fx.ByakuyaUtsusemiCode;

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
                // Falls back to the pawn's forward when there is no aim, and to world forward when
                // the flattened direction is zero, such as when aiming straight up.
                Vector3 raw = casterPawn.AimDirection.sqrMagnitude > 0.0001f
                    ? casterPawn.AimDirection : casterPawn.transform.forward;
                Vector3 dir = DomainHelpers.Flat(raw);
                if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward;
                dir.Normalize();
                Vector3 start = casterPawn.transform.position;
                Vector3 shoulder = start + Vector3.up;
                float wanted = Mathf.Clamp(Cfg.ByakuyaUtsusemiDistance.Value, 1f, 30f);
                // The dash stays 0.5 short of the first obstruction at shoulder height.
                float maxDist = Combat.FreeDistance(shoulder, dir, wanted, 0.35f,
                    casterPawn.transform) - 0.5f;
                Vector3 dest = start;
                Vector3 floor;
                // Tries distances from the farthest inward in 0.5 steps and takes the first one
                // with floor below and no locked door in between. For example, a maxDist of 7.5
                // tries 7.5, 7.0 and so on down to 1.0.
                for (float dist = maxDist; dist > 0.75f; dist -= 0.5f)
                {
                    if (!Decoys.OnFloor(start + dir * dist, 1.5f, out floor)) continue;
                    if (!Combat.LockedDoorBetween(shoulder, floor + Vector3.up)) { dest = floor; break; }
                }
                // If no candidate passed, dest is still start and the cast is refunded. A dash
                // shorter than 1 unit is refunded too.
                if ((dest - start).sqrMagnitude < 1f) { ToshiroKit.Refund(this, "Utsusemi", "no room to dash"); return; }
                YAPYAP.Pawn body = Decoys.Spawn(start, casterPawn.transform.rotation,
                    NetworkcasterIdentity, this, 0f);
                if (body != null) ByakuyaAfterimageRunner.Begin(body,
                    Mathf.Clamp(Cfg.ByakuyaUtsusemiDecoySeconds.Value, 0.5f, 60f));
                casterPawn.SvTeleport(dest + Vector3.up * 0.05f, false, false);
                // w = netId + clamp01(hide / 100) × 0.9, so netId 12 with 5 seconds gives 12.045.
                // The fraction is at most 0.9, so the whole part is the netId.
                RpcPlayEffect((YAPYAP.SpellEffectType)UtsusemiFx, dest,
                    new Quaternion(start.x, start.y, start.z, (float)casterPawn.netId +
                        Mathf.Clamp01(Cfg.ByakuyaUtsusemiHideSeconds.Value / 100f) * 0.9f));
                Plugin.Log.LogInfo($"Utsusemi: dashed {Vector3.Distance(start, dest):0.#}m" +
                    $"{(body != null ? ", afterimage left" : "")}.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Utsusemi failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == UtsusemiFx)
            {
                float enc = Mathf.Floor(rotation.w);
                // (12.045 − 12) / 0.9 × 100 = 5 seconds. Hide times over 100 seconds arrive as
                // 100.
                float hideSeconds = (rotation.w - enc) / 0.9f * 100f;
                YAPYAP.Pawn caster = Who.Named(enc, ToshiroKit.Caster(this));
                // Only the caster's client hides the caster, and near-zero values skip hiding.
                if (caster != null && caster.isLocalPlayer && hideSeconds > 0.05f)
                    LocalHide.Add(caster, "ByakuyaUtsusemi", hideSeconds);
                Fx.ByakuyaUtsusemi(new Vector3(rotation.x, rotation.y, rotation.z), position);
                Fx.PlaySound(spellData == null
                    ? default(FMODUnity.EventReference) : spellData.castEvent, position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
