/*
 * Shadow Sewing on the server: one cast gathers usable Monsters in range that no wall hides, keeps
 * the nearest few, pins each under one hold key, and tells clients to draw each pin. A
 * ShikamaruSewRunner then waits Reach seconds, deals one pierce to each pinned Monster still
 * alive, and at Reach + duration destroys itself. Its OnDestroy releases the holds on every exit
 * path, including round start and end. The charge is refunded if nothing is in reach or nothing
 * could be held.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Shadow Sewing, the server half. Shadows pin every Monster in near reach until the stab,
/// then pierce and let them go
/// </summary>
public class ShikamaruSewingSpell : Spell
{
    /// <summary>
    /// Breath between the pin reading and the stab
    /// </summary>
    public const float Reach = 0.3f;
    /// <summary>
    /// Counts casts so each cast gets its own hold key, and one sewing's release never frees
    /// another's pins.
    /// </summary>
    private static int casts;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) { spellData = SpellDataStore.Get(this); }
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();

        if (!NetworkServer.active || casterPawn == null) { return; }

        try
        {
            // Distances are measured from the pawn's transform, while wall tests start at
            // LookOrigin.
            Transform cam = casterPawn.transform;
            Vector3 eye = casterPawn.LookOrigin;
            float range = Mathf.Clamp(Cfg.ShikamaruSewingRange.Value, 2f, 60f);

            List<KeyValuePair<float, NpcBehaviour>> found = new();
            foreach (NpcBehaviour npc in Combat.FindEnemies(cam.position, range))
            {
                if (!ShikamaruAim.Usable(npc)) { continue; }
                if (Combat.BlockedByWall(eye, npc.CenterPosition, cam, npc.transform)) { continue; }
                // Squared distance is enough for ordering, so no square root is taken.
                found.Add(new KeyValuePair<float, NpcBehaviour>((npc.transform.position - cam.position).sqrMagnitude, npc));
            }

            if (found.Count == 0)
            {
                ShikamaruAim.Refund(this, "Shadow Sewing", "no monsters in reach");
                return;
            }

            // Sorted nearest first, so the limit keeps the closest Monsters.
            found.Sort((a, b) => a.Key.CompareTo(b.Key));
            // A configured value of 12 becomes 8, and 0 becomes 1.
            int limit = Mathf.Clamp(Cfg.ShikamaruSewingMaxTargets.Value, 1, 8);
            float duration = Mathf.Clamp(Cfg.ShikamaruSewingDuration.Value, 0.5f, 30f);
            List<NpcBehaviour> pinned = new();
            string key = "ShikamaruSew" + (++casts);

            for (int i = 0; i < found.Count && pinned.Count < limit; i++)
            {
                NpcBehaviour npc = found[i].Value;
                // The hold covers the pause before the stab plus the freeze. A Monster that can't
                // be held is skipped and doesn't use up a slot under the limit.
                if (!NpcHold.Add(npc, key, Reach + duration)) { continue; }
                pinned.Add(npc);
                // The netIds ride as floats in the quaternion, and the client rounds x and w back
                // to ids.
                RpcPlayEffect(
                    (SpellEffectType)Fx.ShikamaruSewCode,
                    npc.CenterPosition,
                    new Quaternion(npc.netId, duration, Reach, casterPawn.netId));
            }

            // Monsters can be found yet none accept the hold. The charge comes back then too.
            if (pinned.Count == 0)
            {
                ShikamaruAim.Refund(this, "Shadow Sewing", "nothing could be pinned");
                return;
            }

            new GameObject("MOD_ShikamaruSewing")
                .AddComponent<ShikamaruSewRunner>()
                .Init(pinned, NetworkcasterIdentity, key, Reach, duration);

            Plugin.Log.LogInfo(string.Format("Shadow Sewing: {0} monster(s) pinned for {1:0.#}s.",
                pinned.Count, duration));
        }
        catch (System.Exception ex) { Plugin.Log.LogError("Shadow Sewing failed: " + ex); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        // Clients unpack x as the Monster id, y as the duration, z as the pause and w as the
        // caster.
        if ((int)effectType == Fx.ShikamaruSewCode)
        {
            Pawn pawn = Who.Named(rotation.w, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
            uint monster = (uint)Mathf.RoundToInt(rotation.x);
            float duration = rotation.y;
            float reach = rotation.z;
            Fx.ShikamaruSew(pawn, monster, duration, reach, spellData != null ? spellData.impactEvent : default);
            return;
        }
        // Any other effect code goes to the stock handler.
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Runs one sewing: waits out the visible freeze on the server, deals the pierce,
/// then releases the pin
/// </summary>
internal class ShikamaruSewRunner : MonoBehaviour
{
    private List<NpcBehaviour> pinned;
    private NetworkIdentity caster;
    private string key;
    private float reach, duration;
    private float t;
    /// <summary>
    /// Makes sure the pierce happens only once, even though Update keeps running until the freeze
    /// ends.
    /// </summary>
    private bool pierced;

    public void Init(List<NpcBehaviour> pinned, NetworkIdentity caster, string key, float reach, float duration)
    {
        this.pinned = pinned;
        this.key = key;
        this.caster = caster;
        this.reach = reach;
        this.duration = duration;
        RoundEvents.Started += End;
        RoundEvents.Ended += End;
    }

    private void End()
    {
        if (this != null) { Destroy(gameObject); }
    }

    private void Update()
    {
        if (!NetworkServer.active) { Destroy(gameObject); return; }

        t += Time.deltaTime;
        // On a 0.3 pause and 2 s duration, the stab lands at 0.3 s and the runner dies at 2.3 s.
        if (!pierced && t >= reach)
        {
            pierced = true;
            // Negative damage counts as zero, and zero skips every hit.
            int dmg = Mathf.Max(0, Cfg.ShikamaruSewingDamage.Value);
            foreach (NpcBehaviour npc in pinned)
            {
                if (npc == null || npc.IsKilled || dmg <= 0) { continue; }
                // Each Monster has its own try, so one failed pierce doesn't stop the others.
                try
                {
                    npc.CollisionHitThisFrame = false;
                    Combat.HitNpc(npc, dmg, Vector3.up, 0f, caster);
                }
                catch (System.Exception ex) { Plugin.Log.LogWarning("Shadow Sewing: a pierce failed (" + ex.Message + ")."); }
            }
        }

        if (t >= reach + duration) { Destroy(gameObject); }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= End;
        RoundEvents.Ended -= End;
        // Pinned is still null if the runner is destroyed before Init.
        if (pinned == null) { return; }
        foreach (NpcBehaviour npc in pinned)
        {
            if (npc != null) { NpcHold.Release(npc, key); }
        }
    }
}
