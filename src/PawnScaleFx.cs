using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Scales a pawn's body for a while, together with its ragdoll. A local pawn grown beyond its normal
// size shrinks back towards 1 where ceilings or walls leave no room, and grows again once there is
// space; the ragdoll only follows once the size has settled. When the effect ends the pawn returns
// to the size the game expects (full size, or the shrunk size while shrunk).
[DefaultExecutionOrder(-900)]
internal class PawnScaleFx : MonoBehaviour
{
    // Upright body height at scale 1; the squeeze checks clearance against the height the pawn
    // will actually stand at.
    private const float BodyHeight = 1.85f;

    private Pawn pawn;
    private float target;
    private float current;
    private float until;
    private bool squeeze;
    private float nextProbe;
    private float fit = 99f;
    private float ragdollScale;
    private float settledSince;

    // The scale a new transform should start from: this effect's current scale, else the pawn's
    // own transform height.
    public static float Of(Pawn pawn)
    {
        PawnScaleFx fx = pawn != null ? pawn.GetComponent<PawnScaleFx>() : null;
        if (fx != null) return fx.current;
        if (pawn != null) return pawn.transform.localScale.y;
        return 1f;
    }

    public static void Apply(Pawn pawn, float scale, float duration)
    {
        if (pawn == null) return;

        PawnScaleFx fx = pawn.GetComponent<PawnScaleFx>() ?? pawn.gameObject.AddComponent<PawnScaleFx>();
        fx.pawn = pawn;
        // Clamped to 0.1..4 so a bad argument cannot collapse or explode the body.
        fx.target = Mathf.Clamp(scale, 0.1f, 4f);
        fx.until = Time.time + duration;
        // Only the local player squeezes; remote pawns just take the target size.
        fx.squeeze = pawn.isLocalPlayer && fx.target > 1.05f;
        // A re-application jumps straight to the new target and resets the ragdoll bookkeeping to
        // match.
        fx.current = fx.target;
        fx.ragdollScale = fx.target;
        Set(pawn, fx.target, true);
        try
        {
            pawn.View.SpawnMagicPoof();
        }
        catch (System.Exception)
        {
        }
    }

    // Ends the transformation; the pawn's size is restored when the component is destroyed.
    public static void End(Pawn pawn)
    {
        PawnScaleFx fx = pawn != null ? pawn.GetComponent<PawnScaleFx>() : null;
        if (fx != null) fx.until = 0f;
    }

    // The size the game says this pawn should be when no effect holds it: the shrunk size while
    // shrunk, full size otherwise.
    private static float Normal(Pawn pawn)
    {
        // The end size comes from the game's own shrink state, not from the scale held before the
        // effect.
        if (!pawn.IsShrunk) return 1f;
        return Mathf.Max(0.1f, pawn.shrunkSize);
    }

    // Scales the pawn's transform and, when asked, the ragdoll's root as well.
    private static void Set(Pawn pawn, float s, bool ragdollToo)
    {
        pawn.transform.localScale = new Vector3(s, s, s);

        if (!ragdollToo) return;

        try
        {
            if (pawn.View != null && pawn.View.PuppetMaster != null)
            {
                Rigidbody rig = pawn.View.PuppetRootRigidbody;

                // Scaling while the GameObject is inactive, so components that read the scale when
                // they are enabled pick up the new size.
                bool wasActive = rig.gameObject.activeSelf;
                if (wasActive) rig.gameObject.SetActive(false);
                rig.transform.localScale = new Vector3(s, s, s);
                if (wasActive) rig.gameObject.SetActive(true);
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning("Couldn't resize the player's ragdoll: " + e.Message);
        }
    }

    private void Update()
    {
        if (pawn == null || pawn.IsDead || Time.time >= until)
        {
            Destroy(this);
        }
    }

    // Fixed rate, so a squeeze behaves the same at any frame rate.
    private void FixedUpdate()
    {
        if (!squeeze || pawn == null) return;

        if (Time.time >= nextProbe)
        {
            nextProbe = Time.time + 0.1f;
            fit = Probe();
        }

        // Never below 1 and never above target: the squeeze only undoes growth. Probe's default 99
        // means no limit.
        float want = Mathf.Clamp(fit, 1f, target);
        // Shrinks fast (6 per second) to get out of tight spots, regrows slowly (0.8 per second)
        // to avoid bouncing at a doorway.
        float speed = want < current ? 6f : 0.8f;
        float next = Mathf.MoveTowards(current, want, speed * Time.fixedDeltaTime);

        if (Mathf.Abs(next - current) > 0.0001f)
        {
            current = next;
            Set(pawn, current, false);
            // While the size is still changing, only the body follows; the ragdoll is resized
            // once the size has been still for a while.
            settledSince = Time.time;
            return;
        }

        // The ragdoll is resized only after 0.3 s without change and a difference over 0.12, so
        // the toggle in Set does not run every tick.
        if (Mathf.Abs(current - ragdollScale) > 0.12f && Time.time - settledSince > 0.3f
            && !Ragdolled())
        {
            Set(pawn, current, true);
            ragdollScale = current;
        }
    }

    // A ragdoll that is currently active is not resized.
    private bool Ragdolled()
    {
        try
        {
            return pawn.Blackboard != null && pawn.Blackboard.IsRagdollMode;
        }
        catch (System.Exception)
        {
            // A view torn down around the same death must not take the whole update with it.
            return true;
        }
    }

    // Highest scale the surroundings allow: the headroom above a few points ahead of the pawn,
    // and the free space to both sides at chest height - whichever is most demanding.
    private float Probe()
    {
        Vector3 feet = pawn.transform.position;
        Vector3 vel = pawn.Rigidbody != null ? pawn.Rigidbody.linearVelocity : Vector3.zero;
        vel.y = 0f;
        // Below 0.5 m/s the velocity direction is unreliable, so the facing direction is used.
        Vector3 fwd = vel.sqrMagnitude > 0.25f ? vel.normalized : pawn.transform.forward.Flat().normalized;

        float f = 99f;

        // Upright against the scaled height: ceilings, with a small margin.
        float height = BodyHeight * target + 0.6f;
        for (int i = 0; i < 4; i++)
        {
            float up = Combat.HeadroomAbove(feet + fwd * (i * 0.45f * target) + Vector3.up * 0.5f,
                pawn.transform, height) + 0.5f;
            // Example: 2.5 m of headroom gives (2.5 - 0.15) / 1.85 ≈ 1.27 as the highest fitting
            // scale.
            f = Mathf.Min(f, (up - 0.15f) / BodyHeight);
        }

        // Sideways: free space to both flanks at chest height, a little ahead of the pawn.
        Vector3 right = Vector3.Cross(Vector3.up, fwd);
        Vector3 chest = feet + fwd * (0.6f * target) + Vector3.up * 0.9f;
        float armsLeft = Combat.FreeDistance(chest, right, 1.5f * target, 0.05f, pawn.transform);
        float armsRight = Combat.FreeDistance(chest, -right, 1.5f * target, 0.05f, pawn.transform);
        float span = armsLeft + armsRight;

        // Only constrains once the free space is narrower than the scaled body wants.
        if (span < 1.4f * target)
        {
            // Example: a 1.5 m gap gives (1.5 - 0.1) / 0.7 = 2, treating 0.7 m as the body width
            // at scale 1.
            f = Mathf.Min(f, (span - 0.1f) / 0.7f);
        }

        return f;
    }

    // Restores the normal size when the effect ends.
    private void OnDestroy()
    {
        // A pawn destroyed first needs no restore.
        if (pawn == null) return;
        try
        {
            Set(pawn, Normal(pawn), true);

            // One poof at each end of the transformation.
            pawn.View.SpawnMagicPoof();
        }
        catch (System.Exception)
        {
        }
    }
}
