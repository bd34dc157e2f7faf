using System;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ==================== SHADOW SNEAK ======================================
    // Cast it and the caster sinks into the ground at once, hidden and
    // shielded, and a moment later comes up a few steps ahead in the
    // direction they looked, on the first floor found there. Refunded when
    // there is no floor to come up on.
    public class GengarShadowSneakSpell : Spell
    {
        const int SneakEffect = Fx.GengarSneakCode;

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
                Vector3 eye, aim;
                PokeAim.Get(casterPawn, out eye, out aim);   // no wall-clamp: the look, not a target
                // Flattened so the move stays level. Looking straight up or down leaves almost
                // nothing, so the body's facing is used instead.
                Vector3 forward = DomainHelpers.Flat(aim);
                if (forward.sqrMagnitude < 0.0001f)
                    forward = DomainHelpers.Flat(casterPawn.transform.forward);
                forward.Normalize();

                Vector3 from = casterPawn.transform.position;
                float want = Mathf.Clamp(Cfg.GengarSneakDistance.Value, 2f, 25f);
                bool found = false;
                Vector3 dest = from;
                // Tries the farthest spot first and steps back by 0.5 down to 1.5. A distance of 6
                // tries 6, 5.5 … 1.5 and takes the first spot that passes.
                for (float d = want; d >= 1.5f; d -= 0.5f)
                {
                    Vector3 floor;
                    if (!Decoys.OnFloor(from + forward * d, 1.2f, out floor)) continue;
                    if (Mathf.Abs(floor.y - from.y) > 2.5f) continue;   // not a cliff or a balcony
                    // No coming up on the far side of a locked door.
                    if (Combat.LockedDoorBetween(from + Vector3.up, floor + Vector3.up)) continue;
                    dest = floor; found = true; break;
                }
                if (!found)
                {
                    CharizardKit.Refund(this, "Shadow Sneak", "no floor to come up on ahead");
                    return;
                }
                float sink = Mathf.Clamp(Cfg.GengarSneakSinkSeconds.Value, 0.2f, 4f);

                GengarSneakRunner.Begin(casterPawn, dest, sink);
                // The caster's netId times ten plus the sink time share w. Sink is at most 4, so
                // it stays below 10 and splits back out. For example, netId 37 with 1.5 s is sent
                // as 371.5.
                RpcPlayEffect((SpellEffectType)SneakEffect, from,
                    new Quaternion(dest.x, dest.y, dest.z, sink + casterPawn.netId * 10f));
            }
            catch (Exception ex) { Plugin.Log.LogError("Shadow Sneak failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SneakEffect)
            {
                // Undoes the packing: the tens are the netId and the remainder is the sink time.
                float casterId = Mathf.Floor(rotation.w / 10f);
                float sink = rotation.w - casterId * 10f;
                Pawn sneaker = Who.Named(casterId, NetworkcasterIdentity != null
                    ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                // Hide the local caster before the effect plays.
                if (sneaker != null && sneaker.isLocalPlayer)
                    LocalHide.Add(sneaker, "GengarSneak", sink + 0.5f);
                Fx.GengarSneak(position, new Vector3(rotation.x, rotation.y, rotation.z), sink,
                    spellData != null ? spellData.startEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    // Server-side sink + surface. The caster stays hidden and shielded while
    // underground, is moved once the sink time is up, and is shown again
    // shortly after.
    internal class GengarSneakRunner : MonoBehaviour
    {
        const string Key = "GengarSneak";

        Pawn pawn;
        Vector3 dest;
        float at;
        bool moved;

        public static void Begin(Pawn pawn, Vector3 dest, float sink)
        {
            GengarSneakRunner r = new GameObject("MOD_GengarSneak").AddComponent<GengarSneakRunner>();
            r.pawn = pawn;
            r.dest = dest;
            r.at = Time.time + sink;
            PlayerHide.Hide(pawn, Key);
            // The shield lasts sink + 0.5, which covers the move at the sink time and the 0.2 s
            // before the runner is removed.
            PlayerShield.Add(pawn, Key, sink + 0.5f);   // untouched while it goes down and comes up
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead)
            {
                Destroy(gameObject);
                return;
            }
            if (!moved && Time.time >= at)
            {
                moved = true;
                // Tried only once. If it fails, the caster is still shown again where they stand.
                if (!CharizardKit.Teleport(pawn, dest))
                    Plugin.Log.LogInfo("Shadow Sneak: the game didn't allow the move.");
            }
            if (moved && Time.time >= at + 0.2f) Destroy(gameObject);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (pawn != null)
            {
                // Every end (death, round change, server stop or a normal finish) shows the caster
                // again and drops the shield.
                PlayerHide.Show(pawn, Key);
                PlayerShield.Remove(pawn, Key);
            }
        }
    }
}
