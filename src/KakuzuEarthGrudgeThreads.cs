using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    #region KakuzuLater - the host's delayed hits (Earth Spear, Kathamala)

    // Server work run once after a delay, checked on Update ticks. A round change
    // drops whatever is still waiting.
    internal class KakuzuLater : MonoBehaviour
    {
        /// <summary>
        /// Keeps every pending run so DropAll can find them.
        /// </summary>
        private static readonly List<KakuzuLater> Waiting = new List<KakuzuLater>();

        public static void Run(float delay, System.Action action)
        {
            // The round hooks are added on first use.
            KakuzuRound.Ensure();
            KakuzuLater l = new GameObject("MOD_KakuzuLater").AddComponent<KakuzuLater>();
            l.action = action;
            // A negative delay becomes 0, so the action runs on the first Update.
            l.at = Time.time + Mathf.Max(0f, delay);
            Waiting.Add(l);
        }

        // Drops every action still waiting.
        public static void DropAll()
        {
            // Loops over a copy because OnDestroy removes entries from Waiting. Entries Unity has
            // already destroyed compare equal to null and are skipped.
            foreach (KakuzuLater l in Waiting.ToArray()) if (l != null) Destroy(l.gameObject);
            // Destroy only happens at the end of the frame, so the list is emptied now rather than
            // by OnDestroy.
            Waiting.Clear();
        }

        private System.Action action;
        private float at;

        private void Update()
        {
            // Off the server, a pending action is thrown away without running.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            // A throwing action is logged and its object is still destroyed, so it is never
            // retried.
            try { action?.Invoke(); }
            catch (System.Exception e) { Plugin.Log.LogWarning("Kakuzu Wand: a delayed hit failed: " + e.Message); }
            Destroy(gameObject);
        }

        /// <summary>
        /// Covers every way a run ends, including DropAll and scene unloads.
        /// </summary>
        private void OnDestroy() { Waiting.Remove(this); }
    }

    // A round start or end stops everything the server still has running: the
    // delayed hits and every Kakuzu runner.
    internal static class KakuzuRound
    {
        private static bool hooked;

        public static void Ensure()
        {
            // The handlers are added once and never removed; the flag stops double subscription.
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        private static void EndAll()
        {
            // Clients get the same round events but have nothing to stop.
            if (!NetworkServer.active) return;
            KakuzuLater.DropAll();
            KakuzuSpearRunner.EndAll();
            KakuzuBeastsRunner.EndAll();
            KakuzuThreadsRunner.EndAll();
            KakuzuHeartRunner.EndAll();
        }
    }
    #endregion

    #region KakuzuThreads - Earth Grudge Threads
    // Instant. Aim at a monster, a player (only with friendly fire on), a prop or a
    // loose body: threads bind it, and a monster (if pulling is on) or a loose body is
    // jerked. With nothing to bind but a solid surface far enough away, the caster is
    // pulled there instead. A cast that finds nothing returns its charge.
    public class KakuzuThreadsSpell : Spell
    {
        private const int PullKind = 4; // the target kinds run 1-3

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
                Vector3 origin, forward;
                PokeAim.Get(casterPawn, out origin, out forward);
                NetworkIdentity owner = NetworkcasterIdentity;
                // Reach is kept between 3 and 60 metres, and the aim radius is 0.8.
                float reach = Mathf.Clamp(Cfg.KakuzuThreadsRange.Value, 3f, 60f);
                Combat.TargetHit hit = Combat.CastForTarget(owner, netIdentity, origin, forward, reach, 0.8f);
                NpcBehaviour npc = hit.Npc;
                PawnHurtbox hurt = hit.Player;
                // a player counts only with friendly fire on
                if (hurt != null && !Cfg.FriendlyFire.Value) hurt = null;
                // Nothing alive under the crosshair: take a prop along the aim line.
                Rigidbody targetBody = null;
                NetworkPhysicsPropDestroy targetProp = null;
                if (npc == null && hurt == null)
                {
                    // The 0.3 margin lets a prop lying right at the hit point count.
                    NetworkPhysicsPropDestroy a = OrochimaruShadowSnakesSpell.ObjectAlong(origin, forward,
                        Vector3.Distance(origin, hit.Point) + 0.3f, casterPawn.transform);
                    if (a != null && !a.IsInInventory() && !a.isDestroyed)
                    {
                        // the threads land mid-prop
                        targetProp = a;
                        hit.Point = Transmute.BoundsOf(a.gameObject).center;
                        targetBody = a.GetComponent<Rigidbody>();
                        if (targetBody == null) targetBody = a.GetComponentInChildren<Rigidbody>();
                        // A kinematic prop is still bound, but it is never jerked.
                        if (targetBody != null && targetBody.isKinematic) targetBody = null;
                    }
                }
                // The raw rigidbody is used only when no prop was found along the aim line.
                if (npc == null && hurt == null && targetProp == null && targetBody == null && hit.Obstacle != null)
                {
                    // otherwise the loose networked body the aim landed on, unless it
                    // belongs to a pawn or is a prop that is held or destroyed
                    targetBody = hit.Obstacle.attachedRigidbody;
                    if (targetBody != null)
                    {
                        if (targetBody.isKinematic
                            || targetBody.GetComponentInParent<Pawn>() != null
                            || targetBody.GetComponentInParent<NetworkIdentity>() == null) targetBody = null;
                    }
                    NetworkPhysicsPropDestroy bodyProp = targetBody != null
                        ? targetBody.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
                    if (bodyProp != null)
                    {
                        if (bodyProp.IsInInventory() || bodyProp.isDestroyed) targetBody = null;
                    }
                }
                // Nothing to bind: if the aim hit a solid surface far enough away, pull
                // the caster there instead.
                if (npc == null && hurt == null && targetProp == null && targetBody == null
                    && Cfg.KakuzuThreadsPullYou.Value && hit.Obstacle != null)
                {
                    Vector3 body = casterPawn.transform.position + Vector3.up;
                    float far = Vector3.Distance(body, hit.Point);
                    // Anchors closer than 2.5 m from chest height fall through to the refund.
                    if (far >= 2.5f)
                    {
                        float speed = Mathf.Clamp(Cfg.KakuzuThreadsPullSpeed.Value, 5f, 60f);
                        // For example, 20 m at speed 20 gives 20/20 × 1.7 + 0.4 = 2.1 s, and 5 m
                        // at speed 60 gives about 0.54 s, raised to 0.8.
                        float duration = Mathf.Clamp(far / speed * 1.7f + 0.4f, 0.8f, 4f);
                        // For example, 20 m gives a thread scale of 0.625.
                        float scale = Mathf.Clamp(far / 32f, 0.12f, 0.75f);
                        casterPawn.NotifyTeleported();
                        RpcPlayEffect((SpellEffectType)Fx.Kind.KakuzuThreads, hit.Point,
                            new Quaternion(speed, scale, duration, PullKind));
                        Plugin.Log.LogInfo("Earth Grudge Threads anchored in a surface " + far.ToString("0.#")
                            + "m away and are pulling you over.");
                        return;
                    }
                }
                if (npc == null && hurt == null && targetBody == null && targetProp == null)
                {
                    GiveBack("nothing to grab under the crosshair");
                    return;
                }
                // The threads start 1.2 × the caster's height scale above the feet. The scale is
                // kept between 0.2 and 3.
                float k = Mathf.Clamp(casterPawn.transform.lossyScale.y, 0.2f, 3f);
                float scaleOut = Mathf.Clamp(Vector3.Distance(casterPawn.transform.position + Vector3.up * 1.2f * k, hit.Point) / 32f, 0.12f, 0.75f);
                // A monster is jerked only when pulling is enabled and it is not protected; a
                // loose body is always jerked.
                bool jerking = (npc != null && Cfg.KakuzuThreadsPull.Value && !Combat.IsProtectedNpc(npc)) || targetBody != null;
                float duration2 = jerking ? 0.55f : 0.25f;
                // colorKind: 1 monster, 2 player, 3 object
                NetworkIdentity mark = npc != null ? npc.netIdentity : hurt != null ? hurt.netIdentity
                    : targetProp != null ? targetProp.netIdentity : targetBody.GetComponentInParent<NetworkIdentity>();
                int colorKind = npc != null ? 1 : hurt != null ? 2 : 3;
                new GameObject("MOD_KakuzuThreads").AddComponent<KakuzuThreadsRunner>().Init(owner, casterPawn, npc, hurt, targetBody, hit.Point,
                    scaleOut, jerking, targetProp);
                RpcPlayEffect((SpellEffectType)Fx.Kind.KakuzuThreads, hit.Point,
                    new Quaternion(mark != null ? (uint)mark.netId : 0u, scaleOut, duration2, colorKind));
                Plugin.Log.LogInfo("Earth Grudge Threads on " + (npc != null ? npc.name : hurt != null ? "a player"
                    : targetProp != null ? targetProp.name : targetBody.name) + ".");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Earth Grudge Threads failed: " + e); }
        }

        private void GiveBack(string why)
        {
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
            Plugin.Log.LogInfo("Earth Grudge Threads: " + why + ", charge returned.");
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == (SpellEffectType)Fx.Kind.KakuzuThreads)
            {
                Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                int kind = Mathf.RoundToInt(rotation.w); // 1-3: the bound target's kind; PullKind: the caster is pulled
                if (kind == PullKind)
                {
                    // the local caster is pulled to the anchor
                    if (caster != null && caster.isLocalPlayer)
                        OrochimaruSnakePullDelay.Begin(caster, position, rotation.x, rotation.z, rotation.y);
                    // Drawn as an object-coloured thread with no target and zero duration.
                    Fx.KakuzuThreads(caster, 0u, position, rotation.y, 0f, 3, spellData != null ? spellData.impactEvent : new EventReference());
                    return;
                }
                Fx.KakuzuThreads(caster, (uint)Mathf.RoundToInt(rotation.x), position, rotation.y, rotation.z,
                    kind, spellData != null ? spellData.impactEvent : new EventReference());
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
    #endregion
}
