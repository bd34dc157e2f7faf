/*
 * Wing Slash resolves everything on the server at cast time. Each living enemy that is within
 * range, inside the aimed arc on the flat and not behind a wall takes damage, a push, a burn and,
 * after 0.4 s, a hold. Breakable objects in front are smashed as well. The yaw, range and
 * half-angle are sent to clients to draw the arc.
 */
using BepInEx;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Fire Dragon's Wing Slash: a horizontal sweep of fire in an arc in front of the caster.
    /// Every monster struck is knocked aside, burns and is briefly held.
    /// </summary>
    public class NatsuWingSpell : EdwardKitSpell
    {
        private const int WingCode = Fx.NatsuWingCode;

        protected override string Label => "Fire Dragon's Wing Slash";

        protected override void Cast()
        {
            Aim(out _, out Vector3 dir);
            Transform mine = casterPawn.transform;
            Vector3 ahead = EdwardKit.Flat(dir);
            float range = Mathf.Clamp(Cfg.NatsuWingRange.Value, 1f, 20f);
            // The configured angle is the full arc; a setting of 360 gives a half of 180, which no
            // angle exceeds, so every enemy in range qualifies.
            float half = Mathf.Clamp(Cfg.NatsuWingAngle.Value, 10f, 360f) * 0.5f;
            float stun = Mathf.Clamp(Cfg.NatsuWingStunSeconds.Value, 0f, 10f);
            int dmg = NatsuShared.Scale(Mathf.Max(0, Cfg.NatsuWingDamage.Value), casterPawn);
            float force = Mathf.Clamp(Cfg.NatsuWingForce.Value, 0f, 50f);
            Vector3 center = mine.position;
            NetworkIdentity caster = NetworkcasterIdentity;
            int cut = 0;
            foreach (NpcBehaviour n in Combat.FindEnemies(center, range))
            {
                if (n == null || n.IsKilled) continue;
                Vector3 to = n.transform.position - center;
                // The arc test compares flat directions, so height differences do not take an
                // enemy out of the arc.
                if (Vector3.Angle(ahead, EdwardKit.Flat(to)) > half) continue;
                if (Combat.BlockedByWall(center + Vector3.up, n.CenterPosition, mine, n.transform)) continue;
                // Cross(up, ahead) points to the caster's right, so side is +1 for enemies on the
                // right and -1 on the left.
                float side = Vector3.Dot(Vector3.Cross(Vector3.up, ahead), to) >= 0f ? 1f : -1f;
                // The push is mostly toward the enemy's own side, plus 0.6 of the flat direction
                // away from the caster and a slight lift, then normalized.
                Vector3 push = (Vector3.Cross(Vector3.up, ahead) * side + EdwardKit.Flat(to) * 0.6f + Vector3.up * 0.3f).normalized;
                // Protected monsters are still damaged and burned but get no knockback and no
                // hold.
                EdwardKit.HitNpc(n, dmg, push, Combat.IsProtectedNpc(n) ? 0f : force, caster);
                EdwardKitDot.Apply(n, "NatsuBurn", 4, 0.5f, 2f, caster);
                if (stun > 0f && !Combat.IsProtectedNpc(n))
                {
                    NpcBehaviour held = n;
                    // The hold is delayed, rechecks that the enemy still exists and is alive, and
                    // uses a key with its netId so each enemy gets its own hold.
                    EdwardKitLater.Run(0.4f, () =>
                    {
                        if (held != null && !held.IsKilled) NpcHold.Add(held, "NatsuWing" + held.netId, stun);
                    });
                }
                cut++;
            }
            // Objects are smashed around the midpoint of the slash, using half the range as the
            // radius.
            Combat.SmashObjects(caster, center + Vector3.up + ahead * range * 0.5f, range * 0.5f,
                NatsuShared.Scale(40, casterPawn), 5f);
            float yaw = Mathf.Atan2(ahead.x, ahead.z) * Mathf.Rad2Deg;
            Send(WingCode, center, new Quaternion(casterPawn.netId, yaw, range, half));
            Plugin.Log.LogInfo($"Wing Slash hit {cut} monster(s).");
        }

        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code != WingCode) return false;
            Fx.PlaySound(CastSound, pos);
            Pawn caster = CasterNamed(q.x);
            GameObject go = new GameObject("MOD_NatsuWing");
            go.AddComponent<NatsuWingFx>().Init(caster ? caster.transform : null, pos, q.y, q.z, q.w, Impact);
            return true;
        }
    }
}
