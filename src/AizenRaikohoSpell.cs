using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // Raikoho: a wide line of lightning from the wand tip to the first wall (or the range limit)
    // that strikes everything on it, with an optional blast where it stops.
    // ToF 16202: end position, hand xyz, (width*10 * 100 + blast radius).
    public class AizenRaikohoSpell : SoulReaperSpell
    {
        protected override string Label { get { return "Raikoho"; } }
        protected override void Cast()
        {
            Vector3 eye, fwd;
            Aim(out eye, out fwd);
            Transform me = casterPawn.transform;
            Vector3 hand, tip;
            // The line starts at the wand tip when one is found, otherwise at the eye. Its end is
            // measured from the eye either way.
            hand = PokeAim.WandTip(this, out tip) ? tip : eye;
            float range = Mathf.Clamp(Cfg.AizenRaikohoRange.Value, 3, 80);
            float width = Mathf.Clamp(Cfg.AizenRaikohoWidth.Value, 0.3f, 6);
            // the beam ends at the first wall along the aim, or at the range limit
            float free = Combat.FreeDistance(eye, fwd, range, 0.2f, me);
            Vector3 end = eye + fwd * free;
            Vector3 needle = end - hand;
            // When the end is under 0.5 m from the start, the hit direction falls back to the aim.
            if (needle.sqrMagnitude < 0.25f) needle = fwd;
            NetworkIdentity caster = NetworkcasterIdentity;
            int ed = Mathf.Max(0, Cfg.AizenRaikohoEnemyDamage.Value);
            int pd = Mathf.Max(0, Cfg.AizenRaikohoPlayerDamage.Value);
            int sd = Mathf.Max(0, Cfg.AizenRaikohoPropDamage.Value);
            int n = 0;
            foreach (Combat.Victim v in Combat.GatherCapsule(caster, hand, end, width * 0.5f, false))
            {
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                if (Combat.Strike(v, caster, needle.normalized, ed, pd, sd, 5)) n++;
            }
            float blast = Mathf.Clamp(Cfg.AizenRaikohoBlastRadius.Value, 0, 10);
            // A radius of 0.1 or less means no blast. The blast follows the line by 0.05 s and
            // hurts players for half the line's player damage.
            if (blast > 0.1f)
            {
                Vector3 at = end - fwd * 0.3f;   // just short of the wall face
                SoulReaperShared.Later(0.05f, delegate
                {
                    Combat.BlastArea(caster, at, blast,
                        Mathf.Max(0, Cfg.AizenRaikohoBlastDamage.Value),
                        pd / 2, sd, 6, 0.3f);
                });
            }
            // Width in tenths times 100 plus the blast radius, which stays under 100 because it is
            // capped at 10: width 1.5 and blast 2.5 pack to 1502.5.
            Send(Fx.AizenRaikohoCode, end, new Quaternion(hand.x, hand.y, hand.z, Mathf.Round(width * 10) * 100 + blast));
            Plugin.Log.LogInfo("Raikoho hit " + n + " thing(s).");
        }
        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.AizenRaikohoCode) return false;
            // 1502.5 unpacks as width 15 (tenths, so 1.5 m) and blast 2.5.
            float width = Mathf.Floor(q.w / 100f);
            float blast = q.w - width * 100f;
            Vector3 charge = Tip(new Vector3(q.x, q.y, q.z));
            Fx.PlaySound(Impact, pos);
            Fx.AizenRaikoho(charge, pos, width / 10f, blast);
            return true;
        }
    }
}
