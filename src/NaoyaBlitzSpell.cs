/*
 * On the server, picks the nearest visible monsters within a clamped range, sorted by distance,
 * and hands them to NaoyaBlitzRunner. The runner teleports the caster beside each one in turn,
 * holds each under a per-runner key, strikes every held monster at once at the shatter time, and
 * can then send the caster back. The runner calls SvFrame and SvZip, which pack their data into
 * effect RPCs. The overridden RPC handler unpacks those into frame and zip visuals on clients. The
 * start or end of a round destroys the runner, and OnDestroy releases any holds it still owns.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class NaoyaBlitzSpell : YAPYAP.Spell
    {
        /// <summary>
        /// Gap in seconds between the last catch and the shatter; the runner adds it to
        /// targets.Count * step.
        /// </summary>
        public const float ShatterPause = 0.35f;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server runs the dash; clients get just the base activation.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Transform c = casterPawn.transform;
                Vector3 eyes = casterPawn.LookOrigin;
                float range = Mathf.Clamp(Cfg.NaoyaBlitzRange.Value, 3f, 100f);
                List<KeyValuePair<float, NpcBehaviour>> seen = new List<KeyValuePair<float, NpcBehaviour>>();
                foreach (NpcBehaviour npc in Combat.FindEnemies(c.position, range))
                {
                    if (npc == null || npc.netIdentity == null || Combat.IsProtectedNpc(npc)) continue;
                    if (Combat.BlockedByWall(eyes, npc.CenterPosition, c, npc.transform)) continue;
                    // The key is the squared distance from the caster, which sorts in the same
                    // order as distance without a square root.
                    seen.Add(new KeyValuePair<float, NpcBehaviour>((npc.transform.position - c.position).sqrMagnitude, npc));
                }
                // With no visible monster the cast is refunded and no runner is created.
                if (seen.Count == 0)
                {
                    NaoyaAim.Refund(this, "24-Frame Blitz", "no monsters in sight");
                    return;
                }
                seen.Sort((a, b) => a.Key.CompareTo(b.Key));
                int max = Mathf.Clamp(Cfg.NaoyaBlitzMaxTargets.Value, 1, 10);
                List<NpcBehaviour> targets = new List<NpcBehaviour>();
                // Takes the first max entries after the sort, e.g. seven monsters seen with a cap
                // of 3 gives the three closest.
                for (int i = 0; i < seen.Count && targets.Count < max; i++) targets.Add(seen[i].Value);
                // Spacing between catches, e.g. 0.2 puts catches at 0, 0.2 and 0.4 seconds.
                float step = Mathf.Clamp(Cfg.NaoyaBlitzStepSeconds.Value, 0.05f, 1f);
                new GameObject("MOD_NaoyaBlitz").AddComponent<NaoyaBlitzRunner>()
                    .Init(this, casterPawn, NetworkcasterIdentity, targets, step);
                Plugin.Log.LogInfo($"24-Frame Blitz: {targets.Count} monster(s).");
            }
            catch (Exception e) { Plugin.Log.LogError("24-Frame Blitz failed: " + e); }
        }

        /// <summary>
        /// Packs the monster's netId into x, the seconds until shatter into y and 1 into z. Clients
        /// read z above 0.5 as true, where Frame Freeze sends 0.
        /// </summary>
        public void SvFrame(NpcBehaviour npc, float shatterIn)
        {
            RpcPlayEffect((YAPYAP.SpellEffectType)Fx.NaoyaFrameCode,
                npc.CenterPosition, new Quaternion(npc.netId, shatterIn, 1f, 0f));
        }

        /// <summary>
        /// The end point travels as the position, and the start point plus the caster's netId
        /// travel in the quaternion's x, y, z and w.
        /// </summary>
        public void SvZip(Pawn caster, Vector3 from, Vector3 to)
        {
            RpcPlayEffect((YAPYAP.SpellEffectType)Fx.NaoyaZipCode, to,
                new Quaternion(from.x, from.y, from.z, caster.netId));
        }

        /// <summary>
        /// Runs on clients for each effect RPC. The two custom codes are unpacked here, and any
        /// other code falls through to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == Fx.NaoyaFrameCode)
            {
                // The netId sent as a float in x is rounded back to an integer.
                int mode = Mathf.RoundToInt(rotation.x);
                float seconds = rotation.y;
                bool released = rotation.z > 0.5f;
                Fx.NaoyaFrame((uint)mode, seconds, released,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            if (t == Fx.NaoyaZipCode)
            {
                // Passes the netId from w together with the caster's Pawn when the caster identity
                // is known, or null otherwise.
                Fx.NaoyaZip(Who.Named(rotation.w, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null),
                    new Vector3(rotation.x, rotation.y, rotation.z), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Drives one Blitz on the server over time. It catches one target per step and shatters after
    /// the last catch plus the pause. It then returns the caster 0.15 s after the shatter, if that
    /// is enabled.
    /// </summary>
    internal class NaoyaBlitzRunner : MonoBehaviour
    {
        private NaoyaBlitzSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private List<NpcBehaviour> targets;
        /// <summary>
        /// Only monsters this runner actually put on hold go here, and only these are struck and
        /// released.
        /// </summary>
        private List<NpcBehaviour> frozen = new List<NpcBehaviour>();
        private string key;
        private float step, t;
        private int next;
        private float shatterAt;
        private bool shattered;
        private Vector3 start, last;

        public void Init(NaoyaBlitzSpell spell, Pawn caster, NetworkIdentity casterId, List<NpcBehaviour> targets, float step)
        {
            this.spell = spell;
            this.caster = caster;
            this.casterId = casterId;
            this.targets = targets;
            this.step = step;
            // A per-instance key, so overlapping Blitz casts hold and release monsters
            // independently.
            key = "NaoyaBlitz" + GetInstanceID();
            start = caster.transform.position;
            last = start;
            // Shatter time in runner seconds, e.g. 3 targets at a 0.2 s step give 0.6 + 0.35 =
            // 0.95 s.
            shatterAt = targets.Count * step + NaoyaBlitzSpell.ShatterPause;
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }

        private void End()
        {
            // The Unity null check skips destroying when the runner is already gone.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Losing server status or the caster ends the run; OnDestroy still releases the holds.
            if (!NetworkServer.active || caster == null || caster.IsDead)
            {
                Destroy(gameObject);
                return;
            }
            t += Time.deltaTime;
            try
            {
                // Target i is due at i * step, and every target whose time has passed is caught,
                // so one long frame can catch several.
                while (next < targets.Count && t >= next * step)
                {
                    // False means the runner refunded and destroyed itself, so the rest of this
                    // frame is skipped.
                    if (!Catch(targets[next], next == 0)) return;
                    next++;
                }
                if (!shattered && t >= shatterAt)
                {
                    shattered = true;
                    Shatter();
                }
                if (shattered && t >= shatterAt + 0.15f)
                {
                    if (Cfg.NaoyaBlitzReturn.Value)
                    {
                        Vector3 from = last;
                        Vector3 home = start;
                        // Home snaps to the floor found under start when that floor is within 2.5
                        // units vertically; otherwise start is used as is.
                        if (Decoys.OnFloor(start, 2f, out Vector3 floor) && Mathf.Abs(floor.y - start.y) < 2.5f) home = floor;
                        // The zip effect is sent only when the teleport succeeds.
                        if (NaoyaAim.Teleport(caster, home) && spell != null)
                            spell.SvZip(caster, from, home);
                    }
                    Destroy(gameObject);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("24-Frame Blitz failed: " + e);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Moves from the previous landing spot to beside one target, then holds and frames it.
        /// Returns false only after the first teleport fails and the cast is refunded.
        /// </summary>
        private bool Catch(NpcBehaviour npc, bool first)
        {
            if (npc == null || npc.IsKilled) return true;     // a gone monster is not a refund
            Transform c = caster.transform;
            Vector3 from = last;
            // If no spot is found, or a later teleport fails, the monster is still held and framed
            // without the caster moving.
            if (NaoyaAim.SpotNear(npc.transform.position, npc.CenterPosition, NaoyaAim.RadiusOf(npc.gameObject), from, c, npc.transform, out Vector3 spot))
            {
                if (NaoyaAim.Teleport(caster, spot))
                {
                    last = spot;
                    if (spell != null) spell.SvZip(caster, from, spot);
                }
                else if (first)
                {
                    NaoyaAim.Refund(spell, "24-Frame Blitz", "teleporting isn't allowed right now (the round just started)");
                    Destroy(gameObject);
                    return false;                       // and it comes back once, not once per monster
                }
            }
            // Passes shatterAt + 2 as the hold length. A refused hold keeps the monster out of
            // frozen, so it is neither struck nor released.
            if (!NpcHold.Add(npc, key, shatterAt + 2f)) return true;
            frozen.Add(npc);
            // Time left to shatter, floored at 0.05 s, e.g. a catch at 0.4 with shatter at 0.95
            // sends 0.55.
            if (spell != null) spell.SvFrame(npc, Mathf.Max(0.05f, shatterAt - t));
            return true;
        }

        private void Shatter()
        {
            // Negative configured damage counts as 0.
            int damage = Mathf.Max(0, Cfg.NaoyaBlitzDamage.Value);
            int shattered = 0;
            foreach (NpcBehaviour npc in frozen)
            {
                if (npc == null || npc.IsKilled) continue;
                NpcHold.Release(npc, key);             // so the strike can land
                npc.CollisionHitThisFrame = false;
                Combat.HitNpc(npc, damage, Vector3.up, 4f, casterId);
                shattered++;
            }
            Plugin.Log.LogInfo($"24-Frame Blitz: {shattered} frame(s) shattered.");
        }

        /// <summary>
        /// Drops the round handlers and releases every hold under this key, including when the run
        /// ends early.
        /// </summary>
        private void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            foreach (NpcBehaviour npc in frozen)
                if (npc != null) NpcHold.Release(npc, key);
        }
    }
}
