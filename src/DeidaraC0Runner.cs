using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Carries one C0 from the start of the charge to the end of the hide. It lives on its own GameObject
/// rather than on the pooled Spell, so the blast and the unhide still run whatever happens to the Spell.
/// Host only.
/// </summary>
internal class DeidaraC0Runner : MonoBehaviour
{
    private const string ShieldKey = "DeidaraC0";

    /// <summary>
    /// One live C0 per player.
    /// </summary>
    private static readonly Dictionary<Pawn, DeidaraC0Runner> Active = new Dictionary<Pawn, DeidaraC0Runner>();

    private DeidaraC0Spell spell;
    private Pawn pawn;
    private NetworkIdentity casterId;
    private float charge, hidden, radius;
    private float t;
    private bool blasted, hid, ignored, shown;

    public static bool Begin(DeidaraC0Spell spell, Pawn pawn, NetworkIdentity casterId,
        float charge, float hidden, float radius)
    {
        // A runner that was destroyed still compares equal to null here, so a leftover entry does
        // not block a new C0.
        if (Active.TryGetValue(pawn, out DeidaraC0Runner live) && live != null)
        {
            return false;
        }

        // A fresh GameObject per C0, so destroying the pooled Spell does not stop the blast or the
        // unhide.
        DeidaraC0Runner r = new GameObject("MOD_C0").AddComponent<DeidaraC0Runner>();
        r.spell = spell;
        r.pawn = pawn;
        r.casterId = casterId;
        r.charge = charge;
        r.hidden = hidden;
        r.radius = radius;
        Active[pawn] = r;
        // Shielded for the whole C0: the charge, the hide and a short margin.
        PlayerShield.Add(pawn, ShieldKey, charge + hidden + 1.5f);
        return true;
    }

    private void Update()
    {
        // Host only.
        if (!NetworkServer.active || pawn == null)
        {
            Destroy(gameObject);
            return;
        }

        // t counts from the first Update, so the blast lands at t >= charge and the unhide at t >=
        // charge + hidden.
        t += Time.deltaTime;
        try
        {
            if (!blasted)
            {
                if (pawn.IsDead)
                {
                    // If he dies during the charge, give everything back now.
                    if (spell != null)
                    {
                        spell.SvCancel();
                    }

                    PlayerShield.Remove(pawn, ShieldKey);
                    Destroy(gameObject);
                    return;
                }

                if (t >= charge)
                {
                    Blast();
                }

                // Until the blast, nothing else runs; the unhide check only starts once blasted is
                // set.
                return;
            }

            if (!shown && t >= charge + hidden)
            {
                Show();
                Destroy(gameObject);
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("C0 failed: " + e);
            Destroy(gameObject);
        }
    }

    private void Blast()
    {
        // Set first, so an exception inside the blast is not retried every frame.
        blasted = true;
        Vector3 origin = pawn.transform.position
            + Vector3.up * Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
        int hits = DeidaraHugeBlast.Hit(casterId, pawn, origin, radius,
            Mathf.Max(0, Cfg.C0EnemyDamage.Value),
            Mathf.Max(0, Cfg.C0PlayerDamage.Value),
            Mathf.Max(0, Cfg.C0PropDamage.Value),
            40f);
        Plugin.Log.LogInfo($"C0 hit {hits} thing(s).");

        // After the blast the player stays hidden, from the monsters too, until the hide is over.
        try
        {
            PlayerHide.Hide(pawn, ShieldKey);
            // hid and ignored record what actually took effect, so Show undoes only that.
            hid = true;
            if (pawn.Blackboard != null)
            {
                pawn.Blackboard.IsHidingLocks++;
                ignored = true;
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning("C0: couldn't hide the player: " + e.Message);
        }
    }

    private void Show()
    {
        if (shown)
        {
            return;
        }

        shown = true;
        try
        {
            if (hid && pawn != null)
            {
                PlayerHide.Show(pawn, ShieldKey);
            }

            if (ignored && pawn != null && pawn.Blackboard != null)
            {
                // Clamped at zero so a lock count already dropped elsewhere never goes negative.
                pawn.Blackboard.IsHidingLocks = Mathf.Max(0, pawn.Blackboard.IsHidingLocks - 1);
            }
        }
        catch (System.Exception)
        {
            // The pawn can be despawned by the time we get here; nothing left to restore.
        }

        // Cleared so a second Show, from OnDestroy after Update, does nothing more.
        hid = false;
        ignored = false;
    }

    private void OnDestroy()
    {
        // Only remove the entry if it still points to this runner.
        if (pawn != null && Active.TryGetValue(pawn, out DeidaraC0Runner live) && live == this)
        {
            Active.Remove(pawn);
        }

        // Only the server ran the hide, so only the server puts it back.
        if (NetworkServer.active)
        {
            Show();
        }
    }
}
