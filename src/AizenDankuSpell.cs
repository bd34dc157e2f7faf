/*
 * Places a wall of light on the floor ahead of the caster, turned across the flat aim. The
 * distance is the configured reach, cut short 0.3 before any wall, and the cast is refunded if
 * there is under 1.2 of room or no floor. The server sends only the yaw, seconds, width and
 * height. The clients' OnFx play the sound and build the wall.
 */
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // Danku: raises a wall of light on the floor in front of the caster, across his aim.
    // ToF 16205: facing degrees, seconds, width, height.
        public class AizenDankuSpell : SoulReaperSpell
    {
        protected override string Label { get { return "Danku"; } }
        protected override void Cast()
        {
            Vector3 eye, fwd;
            Aim(out eye, out fwd);
            Transform me = casterPawn.transform;
            Vector3 flat = SoulReaperShared.Flat(fwd);
            float reach = Mathf.Clamp(Cfg.AizenDankuDistance.Value, 1, 10);
            Vector3 eye_ = me.position + Vector3.up;
            // The extra 0.3 in the probe lets a full reach fit with its 0.3 margin. With reach 5
            // and a wall at 3, the wall of light stands 2.7 ahead.
            float free = Combat.FreeDistance(eye_, flat, reach + 0.3f, 0.3f, me);
            Vector3 c; Vector3 at = eye_ + flat * Mathf.Min(reach, free - 0.3f);
            if (free < 1.2f || !SoulReaperShared.Floor(at, out c)) { Refund("no room in front of you"); return; }
            float seconds = Mathf.Clamp(Cfg.AizenDankuSeconds.Value, 1, 60);
            float width = Mathf.Clamp(Cfg.AizenDankuWidth.Value, 1, 12);
            float height = Mathf.Clamp(Cfg.AizenDankuHeight.Value, 1, 8);
            // This is the yaw about the up axis. 0 degrees faces +z and 90 degrees faces +x.
            float deg = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
            Send(Fx.AizenDankuCode, c, new Quaternion(deg, seconds, width, height));
            Plugin.Log.LogInfo("Danku for " + seconds.ToString("0") + "s.");
        }
        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.AizenDankuCode) return false;
            Fx.PlaySound(CastSound, pos);
            Fx.AizenDanku(pos, q.x, q.y, q.z, q.w);
            return true;
        }
    }
}
