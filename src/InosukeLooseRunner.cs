/*
 * A server-side object that removes the locked status from one pawn every 0.2 seconds until its
 * end time. It destroys itself when the server stops, when the pawn is gone or dead, or when time
 * runs out. Round start or end also destroys it through RoundEvents handlers, which OnDestroy
 * unsubscribes.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal class InosukeLooseRunner : MonoBehaviour
{
    private Pawn pawn;
    private float until;
    private float next;

    public static void Begin(Pawn pawn, float seconds)
    {
        InosukeLooseRunner run = new GameObject("MOD_InosukeLooseRun").AddComponent<InosukeLooseRunner>();
        run.pawn = pawn;
        run.until = Time.time + seconds;
        RoundEvents.Started += run.Stop;
        RoundEvents.Ended += run.Stop;
    }

    private void Stop()
    {
        // Guards against a round event arriving after Unity has already destroyed the object.
        if (this != null)
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }
        if (Time.time < next)
        {
            return;
        }
        // next starts at 0, so the first Update removes the status at once.
        next = Time.time + 0.2f;
        try
        {
            if (GameParts.LockedStatus != null && pawn.PawnStatus != null)
            {
                pawn.PawnStatus.RemoveStatus(GameParts.LockedStatus);
            }
        }
        catch (Exception)
        {
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}
