/*
 * Holds two server-side pieces. NaoyaHopRunner walks a caster along a list of points over a set
 * time, teleporting on only some of them. It sends a hop effect for each point reached and refunds
 * the spell if a locked door or failed teleport stops it before the caster has moved.
 * NaoyaFrameFreezeSpell picks one monster and holds it under a per-cast key. It then starts
 * NaoyaHoldRunner for that hold and sends the frame effect that its RPC override plays on clients.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class NaoyaHopRunner : MonoBehaviour
    {
        private NaoyaProjectionSpell spell;
        private Pawn caster;
        private Vector3[] points;
        private float step, t;
        private int next;
        private bool moved;

        public void Init(NaoyaProjectionSpell spell, Pawn caster, Vector3[] points, float seconds)
        {
            this.spell = spell;
            this.caster = caster;
            this.points = points;
            // Points are spaced evenly in time, e.g. 6 points over 1.2 s gives 0.2 s each, with
            // point i due at i * step.
            step = seconds / points.Length;
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }

        private void End()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead)
            {
                Destroy(gameObject);
                return;
            }
            t += Time.deltaTime;
            try
            {
                // Read from config each frame and clamped to 1 to 12.
                int every = Mathf.Clamp(Cfg.NaoyaProjectionTeleportEvery.Value, 1, 12);
                while (next < points.Length && t >= next * step)
                {
                    Vector3 p = points[next];
                    // Teleports on every every-th point and on the last, e.g. every = 3 over 7
                    // points lands on indices 2, 5 and 6; the others only send the effect.
                    bool land = next == points.Length - 1 || next % every == every - 1;
                    // The door check runs from the previous point (or the caster for the first
                    // point) to this one, both lifted one unit.
                    Vector3 from = (next > 0 ? points[next - 1] : caster.transform.position) + Vector3.up;
                    if (Combat.LockedDoorBetween(from, p + Vector3.up))
                    {
                        // A refund only happens before any teleport has succeeded; after a move
                        // the run just stops.
                        if (!moved)
                            NaoyaAim.Refund(spell, "Projection Sorcery", "a locked door is in the way");
                        Destroy(gameObject);
                        return;
                    }
                    if (land)
                    {
                        if (!NaoyaAim.Teleport(caster, p))
                        {
                            if (!moved)
                                NaoyaAim.Refund(spell, "Projection Sorcery", "couldn't get going (a wall, or the round just started)");
                            Destroy(gameObject);
                            return;
                        }
                        moved = true;
                    }
                    if (spell != null)
                        spell.SvHop(caster, p, next, points.Length);
                    next++;
                }
                // Ends once every point has been handled.
                if (next >= points.Length) Destroy(gameObject);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Projection Sorcery failed: " + e);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Removes the round handlers added in Init.
        /// </summary>
        private void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
        }
    }

    public class NaoyaFrameFreezeSpell : YAPYAP.Spell
    {
        /// <summary>
        /// A static counter shared across all casts, so each freeze gets its own hold key.
        /// </summary>
        private static int casts;

        public override bool IsInstantCast => true;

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
                float range = Mathf.Clamp(Cfg.NaoyaFreezeRange.Value, 3f, 100f);
                NpcBehaviour npc;
                NaoyaAim.Target(this, casterPawn, NetworkcasterIdentity, range, out npc, out _, out _);
                // Falls back to the monster in front when aiming found none or a protected one.
                if (npc == null || Combat.IsProtectedNpc(npc))
                    npc = NaoyaAim.InFront(casterPawn, range);
                if (npc == null || Combat.IsProtectedNpc(npc))
                {
                    NaoyaAim.Refund(this, "Frame Freeze", "no monster to freeze");
                    return;
                }
                float seconds = Mathf.Clamp(Cfg.NaoyaFreezeDuration.Value, 0.5f, 60f);
                string key = "NaoyaFreeze" + (++casts);
                // A refused hold refunds the cast; otherwise NaoyaHoldRunner starts with the same
                // key and length.
                if (!NpcHold.Add(npc, key, seconds))
                {
                    NaoyaAim.Refund(this, "Frame Freeze", npc.name + " can't be frozen");
                    return;
                }
                NaoyaHoldRunner.Begin(npc, key, seconds);
                RpcPlayEffect((YAPYAP.SpellEffectType)Fx.NaoyaFrameCode,
                    npc.CenterPosition, new Quaternion(npc.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo($"Frame Freeze: {npc.name} frozen for {seconds:0.#}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Frame Freeze failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.NaoyaFrameCode)
            {
                // Plays with an empty event reference, where Blitz passes the spell data's impact
                // event.
                Fx.NaoyaFrame((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z > 0.5f, default(FMODUnity.EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
