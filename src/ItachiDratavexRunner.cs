/*
 * Server-side trap on one NPC. Begin holds a usable NPC through NpcHold with a unique key and
 * registers the runner in a static map, so a new trap on the same NPC finishes the old one first;
 * it then notifies the spell. Update deals damage every interval after a 1.1-second delay until
 * the duration ends. Finish reports an early release to the spell when the NPC dies, disappears,
 * gets sealed or an error occurs. OnDestroy releases the hold and the map entry.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal class ItachiDratavexRunner : MonoBehaviour
{
    public const float FirstStab = 1.1f;
    /// <summary>
    /// Appended to each hold key so a replacement trap on the same NPC gets a key distinct from the
    /// one its predecessor releases.
    /// </summary>
    private static int serial;
    private static readonly Dictionary<NpcBehaviour, ItachiDratavexRunner> Active =
        new Dictionary<NpcBehaviour, ItachiDratavexRunner>();

    private ItachiDratavexSpell spell;
    private NpcBehaviour npc;
    private uint npcId;
    private NetworkIdentity caster;
    private string key;
    private bool held;
    private float until;
    private float nextStab;
    private float interval;
    private int damage;
    private int stabs;
    private bool finished;

    public static bool Begin(ItachiDratavexSpell spell, NpcBehaviour npc,
        NetworkIdentity caster, float duration)
    {
        if (!ItachiHelpers.Usable(npc))
        {
            return false;
        }
        if (Active.TryGetValue(npc, out ItachiDratavexRunner old) && old != null)
        {
            // The old runner ends without the early-release effect; its own OnDestroy releases its
            // hold under its own key.
            old.Finish(false);
        }
        ItachiDratavexRunner run = new GameObject("MOD_ItachiDratavex").AddComponent<ItachiDratavexRunner>();
        run.spell = spell;
        run.npc = npc;
        run.npcId = npc.netId;
        run.caster = caster;
        run.key = "ItachiDratavex:" + npc.netId + ":" + (++serial);
        run.until = Time.time + duration;
        run.interval = Mathf.Clamp(Cfg.ItachiDratavexStabInterval.Value, 0.3f, 30f);
        run.nextStab = Time.time + FirstStab;
        run.damage = Mathf.Max(0, Cfg.ItachiDratavexStabDamage.Value);
        // The hold lasts 0.3 s past the trap. held records whether NpcHold accepted it, so
        // OnDestroy only releases a hold this runner owns.
        run.held = NpcHold.Add(npc, run.key, duration + 0.3f);
        Active[npc] = run;
        spell.SvTrapped(npc, duration, FirstStab, run.interval);
        return true;
    }

    private void Update()
    {
        if (finished)
        {
            return;
        }
        if (!NetworkServer.active)
        {
            finished = true;
            Destroy(gameObject);
            return;
        }
        try
        {
            if (npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy
                || ItachiSealRunner.IsSealed(npc))
            {
                Finish(true);
                return;
            }
            if (Time.time >= until)
            {
                Finish(false);
                return;
            }
            if (Time.time < nextStab)
            {
                return;
            }
            // Steps from the scheduled time, not from now, so stabs stay on a fixed grid. With
            // duration 5 and interval 1, stabs land at 1.1, 2.1, 3.1 and 4.1 s; at 5 s Update
            // finishes first. The schedule still advances when damage is 0.
            nextStab += interval;
            if (damage <= 0)
            {
                return;
            }
            Vector3 push = UnityEngine.Random.onUnitSphere * 0.05f;
            // CollisionHitThisFrame is cleared just for the OnHit call and set again afterwards.
            // The push is a small random nudge of 0.05.
            npc.CollisionHitThisFrame = false;
            npc.OnHit(damage, push, false, caster);
            npc.CollisionHitThisFrame = true;
            stabs++;
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError($"Dratavex failed: {ex}");
            Finish(true);
        }
    }

    private void Finish(bool early)
    {
        if (finished)
        {
            return;
        }
        finished = true;
        try
        {
            if (early && spell != null)
            {
                // Vector3.zero stands in for the position once the NPC object is gone.
                spell.SvReleased(npcId, npc != null ? npc.transform.position : Vector3.zero);
            }
        }
        catch (Exception)
        {
        }
        Plugin.Log.LogInfo($"Dratavex ended ({stabs} sword(s) landed).");
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (held && npc != null)
        {
            NpcHold.Release(npc, key);
        }
        // The map entry is removed only if it still points at this runner, so destroying a
        // replaced runner leaves the newer one registered.
        if (npc != null && Active.TryGetValue(npc, out ItachiDratavexRunner run) && run == this)
        {
            Active.Remove(npc);
        }
    }
}
