/*
 * Fire Dragon's Iron Fist works out how far the caster can dash along the flat aim before
 * something blocks them. It delays the area blast and burn by the dash's travel time, then
 * broadcasts the strike point so clients draw the dash and the fist. The local caster's client
 * also moves the caster along the dash line.
 */
using BepInEx;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Fire Dragon's Iron Fist: the caster dashes forward and a blast detonates just in front of them,
    /// setting the enemies it catches alight.
    /// </summary>
    public class NatsuFistSpell : EdwardKitSpell
    {
        private const int FistCode = Fx.NatsuFistCode;

        protected override string Label => "Fire Dragon's Iron Fist";

        protected override void Cast()
        {
            Aim(out _, out Vector3 dir);
            Transform me = casterPawn.transform;
            Vector3 ahead = EdwardKit.Flat(dir);
            float dash = Mathf.Clamp(Cfg.NatsuFistDash.Value, 0f, 15f);
            float clear = Combat.FreeDistance(me.position + Vector3.up * 0.9f, ahead, dash + 0.6f, 0.4f, me);
            // Keeps a 0.6 m gap before whatever blocks the path: with a dash of 8 and clear
            // distance 5 the dash becomes 4.4, and a clear distance under 0.6 gives 0.
            float actualDash = Mathf.Max(0f, Mathf.Min(dash, clear - 0.6f));
            Vector3 strike = me.position + ahead * actualDash;
            if (Combat.LockedDoorBetween(me.position + Vector3.up, strike + Vector3.up)) { actualDash = 0f; strike = me.position + ahead * actualDash; }
            // The blast waits as long as a 24 m/s dash takes, and at least 0.05 s: a 4.4 m dash
            // gives about 0.18 s.
            float travel = Mathf.Max(0.05f, actualDash / 24f);
            Vector3 blast = strike + Vector3.up * 1f + ahead * 0.9f;
            float radius = Mathf.Clamp(Cfg.NatsuFistRadius.Value, 0.5f, 8f);
            // Copied into locals so the delayed callback uses the caster and pawn from cast time.
            NetworkIdentity caster = NetworkcasterIdentity;
            Pawn pawn = casterPawn;
            EdwardKitLater.Run(travel, () =>
            {
                Combat.BlastArea(caster, blast, radius, NatsuShared.Scale(Mathf.Max(0, Cfg.NatsuFistEnemyDamage.Value), pawn),
                    NatsuShared.Scale(Mathf.Max(0, Cfg.NatsuFistPlayerDamage.Value), pawn),
                    NatsuShared.Scale(Mathf.Max(0, Cfg.NatsuFistPropDamage.Value), pawn), 8f, 0.3f);
                foreach (NpcBehaviour n in Combat.FindEnemies(blast, radius)) EdwardKitDot.Apply(n, "NatsuBurn", 4, 0.5f, 2f, caster);
            });
            // The quaternion carries caster id, travel time, radius and facing yaw in degrees
            // rather than a rotation; facing +x gives a yaw of 90.
            Send(FistCode, strike, new Quaternion(casterPawn.netId, travel, radius, Mathf.Atan2(ahead.x, ahead.z) * Mathf.Rad2Deg));
        }

        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code != FistCode) return false;
            Fx.PlaySound(CastSound, pos);
            Pawn caster = CasterNamed(q.x);
            // Only the caster's own client is moved, and only when travel exceeds 0.06 s, which
            // means a dash longer than 1.44 m.
            if (caster != null && caster.isLocalPlayer && q.y > 0.06f)
                KibaDrillMove.BeginLine(caster, pos + Vector3.up * 0.05f, q.y, 0.05f);
            GameObject go = new GameObject("MOD_NatsuFist");
            go.AddComponent<NatsuFistFx>().Init(caster ? caster.transform : null, pos, q.y, q.z, q.w, Impact);
            return true;
        }
    }
}
