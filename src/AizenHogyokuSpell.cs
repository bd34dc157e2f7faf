/*
 * Heals the caster to full health on the server, then broadcasts the flight's seconds, speed,
 * climb and caster id. On every client OnFx shows wings on that pawn. Only the client that owns
 * the pawn starts the flight.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Hogyoku: heals the caster fully, shows wings on him and lets him fly for a while.
    // ToF 16206: seconds, speed, climb, caster id.
        public class AizenHogyokuSpell : SoulReaperSpell
    {
        protected override string Label { get { return "Hogyoku"; } }
        protected override void Cast()
        {
            Pawn me = casterPawn;
            // A pawn without a Hurtbox is not healed, but it still gets the flight.
            if (me.Hurtbox != null) SoulReaperShared.Heal(me, me.Hurtbox.MaxHealth);
            float seconds = Mathf.Clamp(Cfg.AizenHogyokuSeconds.Value, 2, 120);
            me.NotifyTeleported();
                Send(Fx.AizenHogyokuCode, me.transform.position, new Quaternion(seconds,
                    Mathf.Clamp(Cfg.AizenHogyokuSpeed.Value, 1, 40),
                    Mathf.Clamp(Cfg.AizenHogyokuClimb.Value, 0.5f, 30), me.netId));
        }
        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.AizenHogyokuCode) return false;
            Pawn me = Named(q.w);
            // The code is still reported as handled when its pawn can't be found on this client.
            if (me == null) return true;
            // The flight is started only on the owning client, while every client shows the wings
            // and plays the sound.
            if (me.isLocalPlayer) CrackFlight.Begin(me, q.x, q.y, q.z);
            Fx.PlaySound(CastSound, pos);
            Fx.AizenWings(me, q.x);
            return true;
        }
    }
}
