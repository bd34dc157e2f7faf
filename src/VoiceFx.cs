using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Changes a pawn's voice for a while through PawnVoice's pitch and wobble effects. The effect lives
// on the affected pawn, is re-applied every frame and ends on its own once its time is up or the
// pawn dies.
[DefaultExecutionOrder(-500)]
internal class VoiceFx : MonoBehaviour
{
    private Pawn pawn;
    private float pitch;
    private float wobble;
    private float until;

    public static void Apply(Pawn pawn, float pitch, float wobble, float duration)
    {
        if (pawn == null) return;
        // Re-applying reuses the one component and overwrites pitch, wobble and end time instead
        // of stacking.
        VoiceFx fx = pawn.GetComponent<VoiceFx>() ?? pawn.gameObject.AddComponent<VoiceFx>();
        fx.pawn = pawn;
        // Pitch is kept in -1..1 here; End(pawn, pitch) clamps the same way so the comparison
        // matches.
        fx.pitch = Mathf.Clamp(pitch, -1f, 1f);
        fx.wobble = Mathf.Clamp01(wobble);
        fx.until = Time.time + duration;
    }

    public static void End(Pawn pawn)
    {
        VoiceFx fx = pawn != null ? pawn.GetComponent<VoiceFx>() : null;
        if (fx != null) fx.until = 0f;
    }

    // Ends the effect only while it still has the given pitch, so a caller does not end an effect
    // that was since applied by someone else with a different pitch.
    public static void End(Pawn pawn, float pitch)
    {
        VoiceFx fx = pawn != null ? pawn.GetComponent<VoiceFx>() : null;
        if (fx != null && Mathf.Abs(fx.pitch - Mathf.Clamp(pitch, -1f, 1f)) < 0.001f)
        {
            fx.until = 0f;
        }
    }

    private void Update()
    {
        if (pawn == null || pawn.IsDead || Time.time >= until)
        {
            Destroy(this);
            return;
        }

        if (pawn.Voice == null) return;
        // Set every frame so the pitch holds for as long as the effect lasts.
        pawn.Voice.SetPitchEffect(pitch);
        // A zero wobble is not sent, leaving whatever wobble the voice already has.
        if (wobble > 0f) pawn.Voice.SetWobbleEffect(wobble);
    }
}
