using System.Collections.Generic;
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Jujutsu Sensei: Exploding Blood — spits her blood at the target, where it
    /// detonates and burns whatever it splashed; Demon Kick — throws her leg at everything around
    /// her, sending it flying; Shrink — makes her own body small and light, and snaps back; Purifying
    /// Flame — lets a friend borrow her flame, healing them and quickening them; Awakened Form —
    /// sheds the restraint, worth more power and less to hurt her, and burns what is around her.
    /// </summary>
    public class NezukoShrinkSpell : DemonSlayerSpell
    {
        private const int Code = Fx.NezukoShrinkCode;

        private readonly FreeRecast free = new FreeRecast();
        /// <summary>
        /// Static and keyed by pawn, so all instances of this spell share the expiry times. An
        /// entry past its time, or on a dead pawn, counts as not small.
        /// </summary>
        private static readonly Dictionary<Pawn, float> Small = new Dictionary<Pawn, float>();

        protected override string Label { get { return "Shrink"; } }

        private static bool IsSmall(Pawn p)
        {
            float until;
            return p != null && Small.TryGetValue(p, out until) && Time.time < until && !p.IsDead;
        }

        // Shrunk, it can be switched right back; otherwise like any ability.
        public override bool CanCast()
        {
            // While the caster is shrunk on the server, only casting, cooldown and initialisation
            // are checked, skipping the rest of base.CanCast.
            if (NetworkServer.active
                && IsSmall(NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null))
            {
                return !isCasting && !base.IsOnCooldown && isInitialized;
            }
            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            // Save runs before base activation and Restore after base deactivation. Keep is called
            // only on the switch-back path.
            free.Save(this);
            base.OnSpellActivate();
        }

        public override void OnSpellDeactivate() { base.OnSpellDeactivate(); free.Restore(this); }

        protected override void Cast()
        {
            // Casting again while shrunk ends the shrink early instead of shrinking again.
            if (IsSmall(casterPawn))
            {
                Small.Remove(casterPawn);
                free.Keep(this);
                // A z of 1 is the end flag. Show treats any z above 0.5 as the end.
                Send(Code, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, 0f, 1f, 0f));
                return;
            }
            float seconds = Mathf.Clamp(Cfg.NezukoShrinkSeconds.Value, 1f, 600f);
            Small[casterPawn] = Time.time + seconds;
            // Scale is sent in z as a negative number so it never reads as the end flag. y is the
            // seconds and w the speed.
            Send(Code, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds,
                    -Mathf.Clamp(Cfg.NezukoShrinkScale.Value, 0.2f, 1f),
                    Mathf.Clamp(Cfg.NezukoShrinkSpeed.Value, 1f, 4f)));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Code) { return false; }
            Pawn who = CasterNamed(data.x);
            if (who == null) { return true; }
            if (data.z > 0.5f)
            {
                PawnScaleFx.End(who);
                if (who.isLocalPlayer) { SpeedBoost.Remove(who, "NezukoShrink"); }
                NezukoFx.Puff(who.transform.position + Vector3.up * 0.5f, 0.8f);
                return true;
            }
            // A z that is not negative falls back to this client's own configured scale. Likewise,
            // a speed below 1 falls back to the configured speed.
            PawnScaleFx.Apply(who, data.z < 0f ? Mathf.Clamp(-data.z, 0.2f, 1f)
                : Mathf.Clamp(Cfg.NezukoShrinkScale.Value, 0.2f, 1f), data.y);
            // The speed change applies only on the pawn's own client. Scale and puff play on every
            // client.
            if (who.isLocalPlayer)
            {
                SpeedBoost.Apply(who, "NezukoShrink", data.w >= 1f ? Mathf.Clamp(data.w, 1f, 4f)
                    : Mathf.Clamp(Cfg.NezukoShrinkSpeed.Value, 1f, 4f), data.y);
            }
            NezukoFx.Puff(who.transform.position + Vector3.up * 0.5f, 1f);
            new GameObject("MOD_NezukoShrinkFx").AddComponent<NezukoShrinkFx>().Init(who, data.y);
            return true;
        }
    }
}
