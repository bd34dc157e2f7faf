using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Diable Jambe: lunge forward and kick the whole arc in front. Enemies hit also
/// burn; players and breakables take their own damage.</summary>
public class SanjiDiableSpell : SanjiKitSpell
{
    /// <summary>
    /// Custom effect code that Show matches on.
    /// </summary>
    private const int KickCode = Fx.SanjiDiableCode;

    protected override string Label => "Diable Jambe";
    protected override void Cast()
    {
        Vector3 from = casterPawn.transform.position;
        Vector3 dir = SanjiKit.FlatAim(casterPawn);
        Vector3 end = SanjiKit.ReachAlong(from, dir,
            Mathf.Clamp(Cfg.SanjiDiableLunge.Value, 0f, 15f), casterPawn.transform);
        float reach = Mathf.Clamp(Cfg.SanjiDiableReach.Value, 1f, 12f);
        // Cosine of half the arc. At 90° the threshold is cos 45° ≈ 0.707; at 360° it is cos 180°
        // = −1, which lets every direction through.
        float cos = Mathf.Cos(Mathf.Clamp(Cfg.SanjiDiableArc.Value, 20f, 360f) * 0.5f * Mathf.Deg2Rad);

        var caster = NetworkcasterIdentity;
        Pawn sanji = casterPawn;
        casterPawn.NotifyTeleported();
        // data: x = caster netId, y and z = flat aim direction, w = reach.
        Send(KickCode, end, new Quaternion(sanji.netId, dir.x, dir.z, reach));

        SanjiKitRepeat.Run("SanjiDiable", 0.15f, 1f, 0f, _ =>
        {
            // The strike is centred on Sanji's position when it runs, at chest height. If Sanji is
            // gone, the lunge end is used.
            Vector3 centre = (sanji != null ? sanji.transform.position : end) + Vector3.up * 0.9f;
            int hit = 0;
            foreach (Combat.Victim v in Combat.GatherSphere(caster, centre, reach, Combat.BreakValuables))
            {
                Vector3 toward = v.Point - from; toward.y = 0f;
                // Only the arc in front of where the lunge began counts, so what Sanji lunged past is
                // still kicked; anything right on top of that spot is hit whatever the direction.
                if (toward.sqrMagnitude > 0.2f && Vector3.Dot(toward.normalized, dir) < cos) continue;
                if (Combat.BlockedByWall(centre, v.Point, sanji != null ? sanji.transform : null, v.Root)) continue;
                // Victims are pushed outward from where the lunge began, with a slight lift. A
                // victim on that spot is pushed along the aim direction.
                Vector3 push = (SanjiKit.Flat(toward.sqrMagnitude > 0.01f ? toward : dir) + Vector3.up * 0.3f).normalized;
                // A strike that does not land is not counted and does not burn.
                if (!Combat.Strike(v, caster, push,
                    Mathf.Max(0, Cfg.SanjiDiableEnemyDamage.Value), Mathf.Max(0, Cfg.SanjiDiablePlayerDamage.Value),
                    Mathf.Max(0, Cfg.SanjiDiablePropDamage.Value), Mathf.Clamp(Cfg.SanjiDiableForce.Value, 0f, 60f)))
                    continue;
                hit++;
                // Only NPCs burn. Players and breakables just take damage.
                if (v.Npc != null)
                    SanjiKitBurn.Apply(v.Npc, caster, Cfg.SanjiDiableBurnPerSecond.Value,
                        Mathf.Clamp(Cfg.SanjiDiableBurnSeconds.Value, 0f, 30f));
            }
            Plugin.Log.LogInfo($"Diable Jambe: {hit} hit(s).");
            return false;
        });
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != KickCode) return false;
        // x carries the caster's netId, as packed in Cast.
        Pawn sanji = CasterNamed(data.x);
        // Carry Sanji along the lunge on his own client.
        if (sanji != null && sanji.isLocalPlayer)
            SanjiKitMover.Begin(sanji, position + Vector3.up * 0.1f, 22f, 0.4f);
        new GameObject("MOD_SanjiDiableFx").AddComponent<SanjiKickFx>()
            .Init(sanji, position, new Vector3(data.y, 0f, data.z), data.w, false);
        Fx.PlaySound(CastSound, position);
        return true;
    }
}
