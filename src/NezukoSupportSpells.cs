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
    public class NezukoPurifySpell : DemonSlayerSpell
    {
        private const int Code = Fx.NezukoPurifyCode;

        protected override string Label { get { return "Purifying Flame"; } }

        protected override void Cast()
        {
            // With no teammate aimed at within range, the flame goes to the caster.
            Pawn target = DemonSlayerShared.AimedMate(this, casterPawn,
                Mathf.Clamp(Cfg.NezukoPurifyRange.Value, 2f, 100f)) ?? casterPawn;
            // Healing happens on the server in Cast. Clients only get the speed change and
            // visuals.
            DemonSlayerKit.Heal(target, Mathf.Max(0, Cfg.NezukoPurifyHeal.Value));
            float speedSeconds = Mathf.Clamp(Cfg.NezukoPurifySpeedSeconds.Value, 0f, 60f);
            // Carrier: target netId, speed seconds, speed factor, caster netId.
            Send(Code, target.transform.position,
                new Quaternion(target.netId, speedSeconds,
                    Mathf.Clamp(Cfg.NezukoPurifySpeed.Value, 1f, 4f), casterPawn.netId));
            Plugin.Log.LogInfo($"Purifying Flame on {target.PlayerName}.");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Code) { return false; }
            // netIds travel as floats and are rounded back to uint.
            Pawn target = DemonSlayerKit.ById<Pawn>((uint)Mathf.RoundToInt(data.x));
            Pawn caster = CasterNamed(data.w);
            if (target == null) { return true; }
            // A duration of 0 sends no speed change, only the visuals.
            if (target.isLocalPlayer && data.y > 0f) { SpeedBoost.Apply(target, "NezukoPurify", data.z, data.y); }
            new GameObject("MOD_NezukoPurifyFx").AddComponent<NezukoPurifyFx>()
                .Init(target, caster != null && caster != target ? caster : null);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    /// <summary>
    /// Jujutsu Sensei: Exploding Blood — spits her blood at the target, where it
    /// detonates and burns whatever it splashed; Demon Kick — throws her leg at everything around
    /// her, sending it flying; Shrink — makes her own body small and light, and snaps back; Purifying
    /// Flame — lets a friend borrow her flame, healing them and quickening them; Awakened Form —
    /// sheds the restraint, worth more power and less to hurt her, and burns what is around her.
    /// </summary>
    public class NezukoAwakenSpell : DemonSlayerSpell
    {
        private const int Code = Fx.NezukoAwakenCode;

        protected override string Label { get { return "Awakened Form"; } }

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.NezukoAwakenSeconds.Value, 1f, 600f);
            // Damage taken is scaled by a factor held to 0..1 for the duration.
            DemonSlayerGuard.Add(casterPawn, "NezukoAwaken", seconds,
                Mathf.Clamp01(Cfg.NezukoAwakenDamageTaken.Value), null);
            // Outgoing damage is boosted by a factor held to 1..5 for the same seconds.
            OrochimaruCurseBoost.Add(casterPawn, seconds,
                Mathf.Clamp(Cfg.NezukoAwakenDamageBoost.Value, 1f, 5f));
            // The burning aura runs on the server alongside the guard and the boost.
            new GameObject("MOD_NezukoAwaken").AddComponent<NezukoAwakenRunner>()
                .Init(casterPawn, seconds);
            Send(Code, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds,
                    Mathf.Clamp(Cfg.NezukoAwakenSpeed.Value, 1f, 4f), 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Code) { return false; }
            Pawn who = CasterNamed(data.x);
            if (who == null) { return true; }
            // The speed change applies on the pawn's own client only. y is the duration and z the
            // factor.
            if (who.isLocalPlayer) { SpeedBoost.Apply(who, "NezukoAwaken", data.z, data.y); }
            new GameObject("MOD_NezukoAwakenFx").AddComponent<NezukoAwakenFx>().Init(who, data.y);
            Fx.PlaySound(CastSound, position);
            Fx.PlaySound(Impact, position);
            return true;
        }
    }

    /// <summary>Awakened Form: burns whatever is around her for as long as it lasts.</summary>
    internal class NezukoAwakenRunner : MonoBehaviour
    {
        private Pawn pawn;
        private float until;
        private float next;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            until = Time.time + seconds;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop() { if (this != null) { Destroy(gameObject); } }

        private void Update()
        {
            // Ends on server loss, the pawn's death or removal, or expiry. Round start and end
            // also stop it.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // next starts at 0, so the first burn lands on the first frame.
            if (Time.time < next) { return; }
            next = Time.time + 0.5f;
            // A burn of 0 keeps the runner alive but hits nothing.
            int burn = Mathf.Max(0, Cfg.NezukoAwakenBurnDamage.Value);
            if (burn <= 0) { return; }
            float radius = Mathf.Clamp(Cfg.NezukoAwakenBurnRadius.Value, 0.5f, 10f);
            foreach (NpcBehaviour npc in Combat.FindEnemies(pawn.transform.position + Vector3.up, radius))
            {
                if (npc == null || npc.IsKilled || Combat.IsFriendlyNpc(npc)) { continue; }
                // Two ticks a second at half the configured burn, at least 1 per tick. Burn 10
                // gives 5 per tick, 10 per second; burn 1 still deals 1 per tick.
                npc.OnHit(Mathf.Max(1, burn / 2),
                    DemonSlayerKit.Flat(npc.transform.position - pawn.transform.position), false, pawn.netIdentity);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
