using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Holds the local player's camera in third-person view while any skill asks for it. Each holder
// has a key and an end time; the view is switched back once the last hold is released or has
// expired, or the pawn dies. A view forced by the game itself is left alone.
internal class ThirdPersonHold : MonoBehaviour
{
    private Pawn pawn;
    private readonly Dictionary<string, float> holds = new Dictionary<string, float>();
    private bool active;
    private float nextCheck;

    // A hold lasts `duration` seconds at most, even if it is never released.
    public static void Hold(Pawn pawn, string key, float duration)
    {
        // Only the local player's camera is held; other pawns are ignored.
        if (pawn == null || !pawn.isLocalPlayer || pawn.PawnCamera == null) return;

        ThirdPersonHold v = pawn.GetComponent<ThirdPersonHold>() ?? pawn.gameObject.AddComponent<ThirdPersonHold>();
        v.pawn = pawn;
        // Re-holding under the same key replaces its end time, even with an earlier one.
        v.holds[key] = Time.time + duration;   // game-time stamp
        v.Apply();
    }

    public static void Release(Pawn pawn, string key)
    {
        ThirdPersonHold v = pawn != null ? pawn.GetComponent<ThirdPersonHold>() : null;
        if (v == null) return;
        v.holds.Remove(key);
        if (v.holds.Count == 0) Destroy(v);
    }

    private void Apply()
    {
        try
        {
            var cam = pawn.PawnCamera;
            // A game-forced view wins, and active stays false, so OnDestroy will not switch a view
            // this never set.
            if (cam.overrideForceViewMode != null) return; // the game already forces a view

            if (cam.CurrentViewMode != PawnCamera.ViewMode.ThirdPerson)
            {
                cam.SetThirdPersonViewMode();
            }
            active = true;
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning("Couldn't switch to the third-person view: " + e.Message);
        }
    }

    private void Update()
    {
        if (pawn == null)
        {
            Destroy(this);
            return;
        }

        // Holds end on their own, so one whose release was lost does not keep the view forever.
        if (Time.time < nextCheck) return;
        // Expiry is checked every 0.4 s, so a hold can outlive its end time by up to that much.
        nextCheck = Time.time + 0.4f;
        // Expired keys are collected first because the dictionary cannot be changed while it is
        // being enumerated.
        List<string> expired = new List<string>();
        foreach (KeyValuePair<string, float> h in holds)
        {
            if (Time.time >= h.Value) expired.Add(h.Key);
        }
        foreach (string key in expired) holds.Remove(key);

        if (holds.Count == 0 || pawn.IsDead)
        {
            Destroy(this);
            return;
        }

        // Re-applied each check so a view the player switched back returns to third person while
        // holds remain.
        Apply();
    }

    private void OnDestroy()
    {
        if (!active || pawn == null || pawn.PawnCamera == null) return;

        try
        {
            pawn.PawnCamera.SetCurrentViewModeState(false);
        }
        catch (System.Exception) { }
    }
}
