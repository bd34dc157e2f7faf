using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Temporary burning damage over time for one NPC.</summary>
    internal class AceBurn : MonoBehaviour
    {
        internal const int FxAceBurn = Fx.AceBurnCode;

        private NpcBehaviour npc;
        private NetworkIdentity caster;
        private int perTick;
        private float until;
        private float next;
        private float shownUntil;

        private static readonly Dictionary<NpcBehaviour, AceBurn> Active = new Dictionary<NpcBehaviour, AceBurn>();

        /// <summary>Sets alight for a few seconds: ticks until the burn ends or the NPC dies.</summary>
        public static void Apply(OnePieceSpell spell, NpcBehaviour npc, NetworkIdentity caster)
        {
            int perTick = Mathf.Max(0, Cfg.AceBurnDamage.Value);
            float seconds = Mathf.Clamp(Cfg.AceBurnSeconds.Value, 0f, 20f);
            // A damage or time of 0 in the config turns burning off.
            if (!NetworkServer.active || npc == null || npc.IsKilled || perTick <= 0 || seconds <= 0f) return;

            AceBurn burn;
            // A stale entry whose component was destroyed reads as null and gets a fresh burn.
            if (!Active.TryGetValue(npc, out burn) || burn == null)
            {
                burn = new GameObject("MOD_AceBurn").AddComponent<AceBurn>();
                burn.npc = npc;
                // Set only for a new burn. Re-applying keeps the tick clock, and the first tick
                // comes 0.5 s after ignition.
                burn.next = Time.time + 0.5f;
                Active[npc] = burn;
                RoundEvents.Started += burn.Stop;
                RoundEvents.Ended += burn.Stop;
            }
            // The latest caster and damage apply to all later ticks.
            burn.caster = caster;
            burn.perTick = perTick;
            // The burn only ever lengthens: 3 s left and a new 5 s gives 5 s; 8 s left keeps 8 s.
            burn.until = Mathf.Max(burn.until, Time.time + seconds);

            // The first ignition plays the flames; a blaze already burning does not need more.
            if (spell != null && Time.time > burn.shownUntil - 0.6f)
            {
                // Flames replay only when the shown blaze ends within 0.6 s. A new burn has
                // shownUntil 0, so it always plays. Example: shown until 10 s, reapplied at 9.5 s
                // → resend; at 8 s → none.
                burn.shownUntil = burn.until;
                spell.Send(FxAceBurn, npc.CenterPosition,
                           new Quaternion(npc.netId, burn.until - Time.time, 0f, 0f));
            }
        }

        /// <summary>Ignites every NPC inside a blast.</summary>
        public static void Area(OnePieceSpell spell, Vector3 at, float radius, NetworkIdentity caster)
        {
            foreach (NpcBehaviour npc in OnePieceKit.Monsters(at, radius))
                Apply(spell, npc, caster);
        }

        private void Stop() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time >= until)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            next = Time.time + 0.5f; // twice a second; a fireball already hit with the full blast
            OnePieceKit.Hit(npc, perTick, Vector3.up, 0f, caster, false);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            AceBurn burn;
            // Remove the entry only while it still points here, so a replacement isn't dropped.
            if (npc != null && Active.TryGetValue(npc, out burn) && burn == this) Active.Remove(npc);
        }
    }

    /// <summary>Shared half of every Ace kit spell: the kit's own FX sub-codes.</summary>
    public abstract class AceSpell : OnePieceSpell
    {
        /// <summary>Play one Ace FX code on every client; true when this class knows it.</summary>
        protected abstract bool PlayAce(int code, Vector3 position, Quaternion data);

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            // The burn code is handled here, before PlayAce, so every Ace spell can show flames.
            if (code == AceBurn.FxAceBurn)
            {
                Fx.AceFlames(OnePieceKit.NpcById(data.x), data.y);
                return true;
            }
            return PlayAce(code, position, data);
        }
    }

    // ===================================================================
    // Fire Fist
    // ===================================================================
    /// <summary>Throws a fireball: a delayed blast at the landing spot, then sets every monster near it alight.</summary>
    public class AceFistSpell : AceSpell
    {
        private const int FxAceFist = Fx.AceFistCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 to;
                NpcBehaviour monster;
                float delay = UsoppShot.Aim(this, casterPawn, NetworkcasterIdentity,
                                            Mathf.Clamp(Cfg.AceFistRange.Value, 3f, 100f),
                                            Mathf.Clamp(Cfg.AceFistSpeed.Value, 4f, 120f),
                                            out Vector3 start, out to, out monster);

                float radius = Mathf.Clamp(Cfg.AceFistRadius.Value, 0.5f, 12f);
                NetworkIdentity caster = NetworkcasterIdentity;
                GameObject blastHost = new GameObject("MOD_AceFist");
                DelayedBlast blast = blastHost.AddComponent<DelayedBlast>();
                // Blast and burn share one radius. The burn is scheduled 0.05 s after the blast's
                // delay, so it starts once the blast has gone off.
                blast.Init(caster, to, delay, radius,
                           Mathf.Max(0, Cfg.AceFistEnemyDamage.Value),
                           Mathf.Max(0, Cfg.AceFistPlayerDamage.Value),
                           Mathf.Max(0, Cfg.AceFistPropDamage.Value),
                           12f, "Fire Fist");
                // Once the blast has landed, set every monster near it alight.
                OnePieceLater.Run(delay + 0.05f, delegate { AceBurn.Area(this, to, radius, caster); });

                // w packs the travel time below 100 and the radius, in tenths, above it.
                Send(FxAceFist, to, new Quaternion(start.x, start.y, start.z,
                                                   delay + Mathf.Round(radius * 10f) * 100f));
            }
            catch (Exception e) { Plugin.Log.LogError("Fire Fist failed: " + e); }
        }

        protected override bool PlayAce(int code, Vector3 position, Quaternion data)
        {
            if (code != FxAceFist) return false;
            // This reverses the packing, which only holds while the travel time stays under 100.
            // Example: travel 1.25 s, radius 3 → 30 × 100 + 1.25 = w 3001.25 → radius 3.0, travel
            // 1.25.
            float radius = Mathf.Floor(data.w / 100f) / 10f;
            float travel = data.w - Mathf.Floor(data.w / 100f) * 100f;
            Vector3 origin = PokeAim.StartPoint(this, new Vector3(data.x, data.y, data.z));
            Fx.AceFireball(this, origin, position, travel, Mathf.Max(0.5f, radius), 1f, true);
            Sound(origin, false);
            return true;
        }
    }
}
