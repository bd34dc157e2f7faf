/*
 * Defines two server-side monster spells: a delayed area blast and a timed freeze. Time Bomb picks
 * an anchor point, which is a live monster, a loose breakable or the spot the ray reached. It then
 * hands the point to a runner that keeps it attached to any moving target and fires the blast once
 * the fuse runs out. Chrono Stasis places a fixed-length hold through NpcHold and refunds the cast
 * if no hold could be placed. Both spells send their numbers to clients in the Quaternion argument
 * of RpcPlayEffect, and their overrides decode them for the effects and sound.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// 時限爆弾 Time Bomb: a clock is placed on the monster or breakable under the crosshair, or on the spot that
    /// was hit. After a few seconds the blast hits every monster, human and breakable in range.
    /// </summary>
    public class JuliusBombSpell : CharmySpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 start; Vector3 dir;
                PokeAim.Get(casterPawn, out start, out dir);
                NetworkIdentity caster = NetworkcasterIdentity;
                float range = Mathf.Clamp(Cfg.JuliusBombRange.Value, 2f, 80f);
                Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, start, dir, range, 0.8f);

                // Anywhere it landed: a monster, a prop, or bare wall - all count as the attack point.
                Transform follow = null;
                uint bomb = 0;
                // Without a surface hit, the point is pulled back 0.3 along the aim from the ray's
                // end.
                Vector3 at = hit.Found ? hit.Point : hit.Point - dir * 0.3f;
                if (hit.Npc != null && !hit.Npc.IsKilled)
                {
                    follow = hit.Npc.transform;
                    bomb = hit.Npc.netId;
                    at = hit.Npc.CenterPosition;
                }
                else if (hit.Player == null)
                {
                    NetworkPhysicsPropDestroy prop =
                        hit.Obstacle != null ? hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
                    // Props that are destroyed already, or carried in an inventory, are not
                    // followed.
                    if (prop != null && !prop.isDestroyed && !prop.IsInInventory())
                    {
                        follow = prop.transform; bomb = prop.netId;
                        // The bomb sits at the prop's centre, which is read into at.
                        CharmyShared.Center(bomb, out at);
                    }
                }

                float fuse = Mathf.Clamp(Cfg.JuliusBombFuse.Value, 0.5f, 20f);
                float radius = Mathf.Clamp(Cfg.JuliusBombRadius.Value, 0.5f, 15f);
                GameObject go = new GameObject("MOD_JuliusBomb");
                go.AddComponent<JuliusBombRunner>().Init(this, caster, follow, at, fuse, radius);
                // A bomb id of 0 means the bomb is attached to nothing.
                RpcPlayEffect((SpellEffectType)Fx.JuliusBombCode, at, new Quaternion(bomb, fuse, 0f, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Time Bomb failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == Fx.JuliusBombCode)
            {
                Fx.JuliusClockBomb((uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
                Sound(position, false);
            }
            else if (kind == Fx.JuliusBombBoomCode)
            {
                Fx.JuliusBoom(position, rotation.x);
                Sound(position, true);
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }

    /// <summary>Holds a bomb against a moving thing until it pops, then owns the blast.</summary>
    internal class JuliusBombRunner : MonoBehaviour
    {
        private JuliusBombSpell spell;
        private NetworkIdentity caster;
        private Transform follow;
        /// <summary>
        /// The fixed offset from the followed object, kept so the bomb holds its spot on it.
        /// </summary>
        private Vector3 offset;
        private Vector3 at;
        private float boomAt;
        private float radius;

        public void Init(JuliusBombSpell spell, NetworkIdentity caster, Transform follow, Vector3 at, float fuse, float radius)
        {
            this.spell = spell; this.caster = caster; this.follow = follow; this.at = at; this.radius = radius;
            // Without a target there is no offset, and the bomb stays at at.
            if (follow != null) offset = at - follow.position;
            boomAt = Time.time + fuse;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            // If the followed object is destroyed, the bomb stays where it was last seen.
            if (follow != null) at = follow.position + offset;
            if (Time.time < boomAt) return;

            try
            {
                // The last two numbers are handed to Combat.BlastArea as given.
                int hit = Combat.BlastArea(caster, at, radius,
                    Mathf.Max(0, Cfg.JuliusBombEnemyDamage.Value), Mathf.Max(0, Cfg.JuliusBombPlayerDamage.Value),
                    Mathf.Max(0, Cfg.JuliusBombPropDamage.Value), 10f, 0.4f);
                // The blast still applies if the spell object is gone, but no effect is sent.
                if (spell != null) spell.RpcPlayEffect((SpellEffectType)Fx.JuliusBombBoomCode, at, new Quaternion(radius, 0f, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Time Bomb hit {0} thing(s).", hit));
            }
            catch (Exception e) { Plugin.Log.LogError("Time Bomb explosion failed: " + e); }
            // The runner is destroyed even if the blast throws, so each bomb goes off at most
            // once.
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>
    /// 静止 Chrono Stasis: stills the monster under the crosshair for a few seconds through NpcHold. The cast is
    /// refunded when no monster that can be frozen is found.
    /// </summary>
    public class JuliusStasisSpell : CharmySpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 start; Vector3 dir;
                PokeAim.Get(casterPawn, out start, out dir);
                NetworkIdentity caster = NetworkcasterIdentity;
                float range = Mathf.Clamp(Cfg.JuliusStasisRange.Value, 2f, 80f);
                // A radius of 1 is used for the search, the widest in these files.
                NpcBehaviour npc = Combat.CastForMonster(caster, netIdentity, start, dir, range, 1f).Npc;
                float seconds = Mathf.Clamp(Cfg.JuliusStasisSeconds.Value, 0.5f, 60f);

                // Dead, protected or unholdable monsters refund the cast. A false from NpcHold.Add
                // also counts as a failure.
                if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc)
                    || !NpcHold.Add(npc, "JuliusStasis", seconds))
                {
                    Refund("Chrono Stasis", "no monster that can be frozen under the crosshair");
                    return;
                }
                // The net id and the duration go in x and y; the stasis effect is drawn at the
                // monster's centre.
                RpcPlayEffect((SpellEffectType)Fx.JuliusStasisCode, npc.CenterPosition, new Quaternion(npc.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Chrono Stasis on {0} for {1:0}s.", npc.name, seconds));
            }
            catch (Exception e) { Plugin.Log.LogError("Chrono Stasis failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.JuliusStasisCode)
            {
                // The net id is rounded back from its float before use.
                Fx.JuliusStasis((uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
                Sound(position, false);
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }
}
