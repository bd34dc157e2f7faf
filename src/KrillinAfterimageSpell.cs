using System;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Krillin: Afterimage Dash. The caster darts along their aim, and a decoy of themselves is left where
    // they stood. Nearby monsters are drawn to the decoy until its time runs out, it dies, or the round ends.
    public class KrillinAfterimageSpell : FriezaKitSpell
    {
        const int AfterimageFx = Fx.KrillinAfterimageCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients get only the base activation; everything below runs on the server.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 o, d; PokeAim.Get(casterPawn, out o, out d);
                Vector3 flat = FriezaKit.Flat(d), from = casterPawn.transform.position;
                // Despite the name, this is the longest dash distance in metres. It is clamped to
                // 1..30.
                float seconds = Mathf.Clamp(Cfg.KrillinAfterimageDash.Value, 1f, 30f);
                // farthest safe spot along the aim: walk the end back in 1 m steps until it clears the floor and the walls
                Vector3 to = from; bool ok = false;
                // Tries whole-metre steps from the longest down, stopping below 1.5. For example,
                // 5 tries 5, 4, 3 and 2. A value of 1 or 1.4 tries nothing and so always refunds.
                for (float s = seconds; s >= 1.5f; s--)
                    if (FriezaKit.SafeSpot(from, from + flat * s, casterPawn.transform, out to)) { ok = true; break; }
                if (!ok) { FriezaKit.Refund(this, "Afterimage: no room to dash that way"); return; }

                float life = Mathf.Clamp(Cfg.KrillinAfterimageSeconds.Value, 0.5f, 60f);
                // The decoy is spawned at the starting spot before the teleport. If the spawn
                // returns null, the dash still happens, just without a lure.
                Pawn decoy = Decoys.Spawn(from, casterPawn.transform.rotation, NetworkcasterIdentity, this, 0f);
                if (decoy != null)
                    new GameObject("MOD_KrillinAfterimage").AddComponent<KrillinAfterimageRunner>().Init(decoy, life,
                        Mathf.Clamp(Cfg.KrillinAfterimageLure.Value, 1f, 50f));
                casterPawn.NotifyTeleported();              // keep the prediction from snapping us back
                casterPawn.SvTeleport(to, false, true);
                // The destination rides in x, y, z and the caster's netId in w, for the receiver
                // to unpack.
                Send(AfterimageFx, from, new Quaternion(to.x, to.y, to.z, casterPawn.netId));
            }
            catch (Exception e) { Plugin.Log.LogError("Afterimage failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == AfterimageFx)
            {
                Pawn p = CasterFrom(rotation.w);
                // Only the caster's own client hides the caster, for 1.5 s.
                if (p != null && p.isLocalPlayer) LocalHide.Add(p, "KrillinAfterimage", 1.5f);
                Fx.KrillinAfterimage(position, new Vector3(rotation.x, rotation.y, rotation.z));
                Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Keeps the afterimage bait present: makes the decoy invulnerable and re-aggros nearby monsters to it.
    // Removes the decoy when its time is up, it dies, or the round starts or ends.
    internal class KrillinAfterimageRunner : MonoBehaviour
    {
        Pawn decoy;
        float until, lure, next;

        public void Init(Pawn decoy, float seconds, float lure)
        {
            this.decoy = decoy; this.lure = lure;
            until = Time.time + seconds;
            // Any failure here is swallowed, so the runner still lures and still removes the
            // decoy.
            try { if (decoy.Hurtbox != null) decoy.Hurtbox.SvIncreaseInvulnerableLocks(); } catch (Exception) { }
            // These handlers are removed in OnDestroy, so a destroyed runner is not left on the
            // round events.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        /// <summary>
        /// The check skips a runner Unity has already destroyed.
        /// </summary>
        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            if (!NetworkServer.active || decoy == null || decoy.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // Monsters are re-aggroed at most every 0.7 s, not every frame.
            next = Time.time + 0.7f;
            try
            {
                foreach (NpcBehaviour n in Combat.FindEnemies(decoy.transform.position, lure))
                    if (n != null && !n.IsKilled && !Combat.IsPlayerControlled(n)) n.OnAggro(decoy.netIdentity);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Afterimage lure: " + e.Message); }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (decoy != null && NetworkServer.active) Decoys.Remove(decoy);   // guard: server only, round may have ended
        }
    }
}
