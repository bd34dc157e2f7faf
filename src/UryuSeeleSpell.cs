/*
 * Four instant-cast spells share one pattern: the server reads clamped config values in
 * OnSpellActivate, does the gameplay work, then broadcasts a ClientRpc whose effect code picks the
 * visual and whose Quaternion carries the numbers it needs. Each RpcPlayEffect override handles
 * only its own codes and passes the rest to the base. Seele Schneider schedules a pin and a later
 * blast through OrihimeLater. Hirenkyaku boosts speed and stamina on the owning client, and Reishi
 * Sense only counts and shows. Letzt Stil starts one UryuLetztRunner per caster, which fires
 * volleys from Update on the server until the stance ends and then broadcasts an end effect.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---------- Seele Schneider ----------
    public class UryuSeeleSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // spellData is filled before base.Awake runs, and a value that is already assigned is
            // kept.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Every client runs the base activation, but only the server goes on to aim, schedule
            // damage and broadcast; a missing caster pawn also stops here.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 head;
                Vector3 dir;
                PokeAim.Get(casterPawn, out head, out dir);
                NetworkIdentity caster = NetworkcasterIdentity;
                // The range is clamped to 3–100 m before the cast, so a bad config value can
                // neither zero it nor make it huge.
                Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, head, dir,
                    Mathf.Clamp(Cfg.UryuSeeleRange.Value, 3f, 100f), 0.4f);
                // On a miss the end point is pulled 0.15 units back along the aim direction,
                // toward the caster.
                Vector3 point = hit.Found ? hit.Point : hit.Point - dir * 0.15f;

                Vector3 wand;
                // The blade starts at the wand tip when PokeAim finds one, otherwise at the head
                // position.
                Vector3 from = PokeAim.WandTip(this, out wand) ? wand : head;
                // Flight time is distance divided by speed (speed clamped to 5–120), then clamped
                // to 0.05–4 s. For example, 30 m at speed 20 gives 1.5 s, while 100 m at speed 5
                // gives 20 s, which becomes 4 s.
                float flight = Mathf.Clamp(Vector3.Distance(from, point)
                    / Mathf.Clamp(Cfg.UryuSeeleSpeed.Value, 5f, 120f), 0.05f, 4f);
                float fuse = Mathf.Clamp(Cfg.UryuSeeleFuse.Value, 0.2f, 6f);
                float radius = Mathf.Clamp(Cfg.UryuSeeleRadius.Value, 1f, 10f);
                // A protected NPC counts as no target, so it is neither pinned nor followed by the
                // blast.
                NpcBehaviour npc = hit.Npc != null && !Combat.IsProtectedNpc(hit.Npc) ? hit.Npc : null;
                // Each cast gets its own pin key, so releasing this pin does not drop a hold
                // placed by anything else.
                string pinKey = "UryuSeele" + BellatrixShared.NewId();
                // The spell is captured for the lambdas and null-checked there, because the
                // component may be destroyed before the delayed blast runs.
                UryuSeeleSpell spell = this;

                // A struck monster is pinned in place until the blade goes off.
                if (npc != null)
                {
                    // The pin starts when the blade arrives (after flight) and lasts fuse + 0.2 s,
                    // so it still holds at the blast time, flight + fuse.
                    OrihimeLater.Run(flight, "Seele Schneider pin", () =>
                    {
                        if (npc != null && !npc.IsKilled) NpcHold.Add(npc, pinKey, fuse + 0.2f);
                    });
                }

                // The blast follows the pinned NPC if it is still alive; otherwise it goes off at
                // the fixed point.
                OrihimeLater.Run(flight + fuse, "Seele Schneider", () =>
                {
                    Vector3 at = npc != null && !npc.IsKilled ? npc.CenterPosition : point;
                    // The pin is released just before the blast rather than left to time out.
                    if (npc != null) NpcHold.Release(npc, pinKey);
                    // Each damage value is floored at 0. The returned count is only logged.
                    int count = Combat.BlastArea(caster, at, radius,
                        Mathf.Max(0, Cfg.UryuSeeleEnemyDamage.Value),
                        Mathf.Max(0, Cfg.UryuSeelePlayerDamage.Value),
                        Mathf.Max(0, Cfg.UryuSeelePropDamage.Value), 16f, 0.3f);
                    // The blast radius travels in rotation.x, so clients can size the explosion
                    // effect.
                    if (spell != null)
                        spell.RpcPlayEffect((SpellEffectType)Fx.UryuSeeleBoomCode, at, new Quaternion(radius, 0f, 0f, 0f));
                    Plugin.Log.LogInfo(string.Format("Seele Schneider exploded, hitting {0} thing(s).", count));
                });

                // The launch effect carries the start position in x, y and z and the flight time
                // in w, which clients read back in RpcPlayEffect.
                RpcPlayEffect((SpellEffectType)Fx.UryuSeeleCode, point, new Quaternion(from.x, from.y, from.z, flight));
            }
            catch (Exception ex)
            {
                // An exception is only logged; delays scheduled before it was thrown still run.
                Plugin.Log.LogError("Seele Schneider failed: " + ex);
            }
        }

        [ClientRpc]
        public override void RpcPlayEffect(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.UryuSeeleCode)
            {
                // The start position sent by the server passes through PokeAim.StartPoint, and w
                // gives the duration of the flight visual.
                Fx.UryuSeele(PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z)),
                    position, rotation.w);
                return;
            }
            if ((int)effectType == Fx.UryuSeeleBoomCode)
            {
                // The impact sound comes from spellData when present, otherwise a default
                // EventReference is used.
                EventReference impact = spellData != null ? spellData.impactEvent : default(EventReference);
                Fx.UryuSeeleBoom(position, rotation.x, impact);
                return;
            }
            base.RpcPlayEffect(effectType, position, rotation);
        }
    }

    // ---------- Hirenkyaku ----------
    public class UryuHirenSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // The duration is clamped to 1–120 s and the speed multiplier to 1–5.
                float seconds = Mathf.Clamp(Cfg.UryuHirenSeconds.Value, 1f, 120f);
                float speed = Mathf.Clamp(Cfg.UryuHirenSpeed.Value, 1f, 5f);
                // The caster's netId goes in x, seconds in y and speed in z; the receiving side
                // unpacks them in that order.
                RpcPlayEffect((SpellEffectType)Fx.UryuHirenCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, speed, 0f));
                Plugin.Log.LogInfo(string.Format("Hirenkyaku: x{0:0.#} speed for {1:0}s.", speed, seconds));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Hirenkyaku failed: " + ex);
            }
        }

        [ClientRpc]
        public override void RpcPlayEffect(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.UryuHirenCode)
            {
                // The pawn is resolved from the packed netId through Who.Named, together with
                // OrihimeKit.CasterOf(this); no pawn means no effect at all.
                Pawn pawn = Who.Named(rotation.x, OrihimeKit.CasterOf(this));
                if (pawn == null) return;
                // Only the owning client moves its own pawn.
                if (pawn.isLocalPlayer)
                {
                    // SpeedBoost takes the multiplier from z and the duration from y, both under
                    // the key "UryuHiren".
                    SpeedBoost.Apply(pawn, "UryuHiren", rotation.z, rotation.y);
                    StaminaBoost.Apply(pawn, rotation.y, "UryuHiren");
                }
                // The visual plays on every client, not only on the owner.
                Fx.UryuHiren(pawn, rotation.y);
                return;
            }
            base.RpcPlayEffect(effectType, position, rotation);
        }
    }

    // ---------- Reishi Sense ----------
    public class UryuSenseSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float radius = Mathf.Clamp(Cfg.UryuSenseRadius.Value, 3f, 100f);
                float seconds = Mathf.Clamp(Cfg.UryuSenseSeconds.Value, 1f, 60f);
                // The monster count feeds only the log line; the clients get no count.
                int count = Combat.FindEnemies(casterPawn.transform.position, radius).Count;
                // The caster's netId goes in x, radius in y and duration in z, in the order
                // RpcPlayEffect passes them to Fx.UryuSense.
                RpcPlayEffect((SpellEffectType)Fx.UryuSenseCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, radius, seconds, 0f));
                Plugin.Log.LogInfo(string.Format("Reishi Sense: {0} monster(s) within {1:0}m.", count, radius));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Reishi Sense failed: " + ex);
            }
        }

        [ClientRpc]
        public override void RpcPlayEffect(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.UryuSenseCode)
            {
                Fx.UryuSense(Who.Named(rotation.x, OrihimeKit.CasterOf(this)), position, rotation.y, rotation.z);
                return;
            }
            base.RpcPlayEffect(effectType, position, rotation);
        }
    }

    // ---------- Letzt Stil ----------
    public class UryuLetztSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.UryuLetztSeconds.Value, 2f, 120f);
                // The server-side runner starts before the wings effect is broadcast.
                UryuLetztRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds);
                RpcPlayEffect((SpellEffectType)Fx.UryuLetztCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Letzt Stil for {0:0}s.", seconds));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Letzt Stil failed: " + ex);
            }
        }

        [ClientRpc]
        public override void RpcPlayEffect(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Three codes share this override: the stance wings (netId, seconds), each volley
            // (start point in x, y and z, arrow count in w) and the end (caster netId in x,
            // rounded back to uint).
            int code = (int)effectType;
            if (code == Fx.UryuLetztCode)
            {
                Fx.UryuLetztWings(Who.Named(rotation.x, OrihimeKit.CasterOf(this)), rotation.y);
                return;
            }
            if (code == Fx.UryuLetztVolleyCode)
            {
                Fx.UryuLetztVolley(new Vector3(rotation.x, rotation.y, rotation.z), position,
                    Mathf.RoundToInt(rotation.w));
                return;
            }
            if (code == Fx.UryuLetztEndCode)
            {
                Fx.UryuLetztEnd((uint)Mathf.RoundToInt(rotation.x));
                return;
            }
            base.RpcPlayEffect(effectType, position, rotation);
        }
    }

    /// <summary>Fires arrow volleys at the nearest monster while the stance lasts.</summary>
    internal class UryuLetztRunner : MonoBehaviour
    {
        /// <summary>
        /// Maps each caster pawn to its one running stance, so a recast extends that stance instead
        /// of stacking a second one.
        /// </summary>
        private static readonly Dictionary<Pawn, UryuLetztRunner> Active = new Dictionary<Pawn, UryuLetztRunner>();

        private UryuLetztSpell spell;
        private Pawn caster;
        private uint casterId;
        private NetworkIdentity casterIdentity;
        private float until;
        private float nextVolley;

        public static void Begin(UryuLetztSpell spell, Pawn caster, NetworkIdentity id, float seconds)
        {
            UryuLetztRunner running;
            // A recast takes the later of the two end times and never shortens the stance. With 3
            // s left, recasting for 10 s makes it end 10 s from now; recasting for 2 s keeps the 3
            // s. A runner that was destroyed but still sits in the map is replaced.
            if (Active.TryGetValue(caster, out running) && running != null)
            {
                running.until = Mathf.Max(running.until, Time.time + seconds);
                return;
            }
            // Each stance gets its own GameObject, whose Update drives the volleys.
            var r = new GameObject("MOD_UryuLetzt").AddComponent<UryuLetztRunner>();
            r.spell = spell;
            r.caster = caster;
            r.casterId = caster.netId;
            r.casterIdentity = id;
            r.until = Time.time + seconds;
            // The first volley comes half a second after the stance starts.
            r.nextVolley = Time.time + 0.5f;
            Active[caster] = r;
            // Any round start or end destroys the runner, and OnDestroy then unsubscribes these
            // handlers.
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        /// <summary>
        /// The this != null check skips a runner that Unity has already destroyed.
        /// </summary>
        private void Stop() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

        private void Update()
        {
            // The stance ends when the server stops, the caster is gone or dead, or the time runs
            // out; destroying the GameObject triggers the cleanup in OnDestroy.
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            if (Time.time < nextVolley) return;
            // The next volley time is set before the try block, so a failed or targetless volley
            // still waits the clamped 0.2–5 s interval.
            nextVolley = Time.time + Mathf.Clamp(Cfg.UryuLetztEvery.Value, 0.2f, 5f);
            try
            {
                Vector3 chest = OrihimeKit.Chest(caster);
                // The search range is clamped to 3–60 m around the caster's chest.
                NpcBehaviour npc = Combat.NearestEnemy(chest,
                    Mathf.Clamp(Cfg.UryuLetztRange.Value, 3f, 60f), true, caster.transform);
                // With no target, or only a protected one, this volley is skipped and the interval
                // still runs.
                if (npc == null || Combat.IsProtectedNpc(npc)) return;

                int arrows = Mathf.Clamp(Cfg.UryuLetztArrows.Value, 1, 12);
                // Arrows start 0.6 m above the chest and 0.4 m behind the caster.
                Vector3 from = chest + Vector3.up * 0.6f - caster.transform.forward * 0.4f;
                // Arrows fly at 60 m/s: a target 30 m away is hit 0.5 s later.
                float delay = Vector3.Distance(from, npc.CenterPosition) / 60f;
                // The whole volley lands as one hit: 10 damage per arrow with 5 arrows deals 50.
                int damage = Mathf.Max(0, Cfg.UryuLetztEnemyDamage.Value) * arrows;
                NetworkIdentity id = casterIdentity;

                OrihimeLater.Run(delay, "Letzt Stil volley", () =>
                {
                    if (npc == null || npc.IsKilled) return;
                    npc.CollisionHitThisFrame = false;
                    Combat.HitNpc(npc, damage, (npc.CenterPosition - from).normalized, 4f, id);
                });

                // The volley effect uses the target's centre as its position and packs the start
                // point and arrow count into the Quaternion.
                if (spell != null)
                    spell.RpcPlayEffect((SpellEffectType)Fx.UryuLetztVolleyCode, npc.CenterPosition,
                        new Quaternion(from.x, from.y, from.z, arrows));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Letzt Stil: a volley failed (" + ex.Message + ").");
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            UryuLetztRunner running;
            // The entry is removed only if it still points to this runner, so a newer runner for
            // the same caster stays registered.
            if (caster != null && Active.TryGetValue(caster, out running) && running == this)
                Active.Remove(caster);
            try
            {
                // The end effect uses the casterId stored in Begin, since the caster pawn may
                // already be gone; errors are ignored so the teardown always finishes.
                if (NetworkServer.active && spell != null)
                    spell.RpcPlayEffect((SpellEffectType)Fx.UryuLetztEndCode, Vector3.zero,
                        new Quaternion(casterId, 0f, 0f, 0f));
            }
            catch (Exception)
            {
            }
        }
    }
}
