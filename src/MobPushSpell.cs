/*
 * On the server, gathers victims in a sphere around a point 1.1 m up the caster. It keeps those
 * inside a flat cone along the aim and not behind a wall, then strikes each one with damage and a
 * shove outward and slightly upward. An unprotected NPC in the cone gets a stun hold that starts
 * 0.35 s later. The cone's flat direction, range and angle are sent to clients in the rotation
 * quaternion for the effect.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Psychic Push for the mobs.  Shoves everything in a cone in front of the
    /// caster and can stun the monsters it hits.
    /// </summary>
    public class MobPushSpell : Spell
    {
        private const int PushCode = Fx.MobPushCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }

            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                Vector3 aimOrigin;
                Vector3 aimDir;
                PokeAim.Get(casterPawn, out aimOrigin, out aimDir);

                Transform me = casterPawn.transform;
                Vector3 punchPoint = me.position + Vector3.up * 1.1f;
                Vector3 forward = JinwooKit.Flat(aimDir);
                // An aim straight up or down has no flat part, so the body's facing is used
                // instead.
                if (forward.sqrMagnitude < 0.0001f)
                {
                    forward = JinwooKit.Flat(me.forward);
                }

                forward.Normalize();

                float range = Mathf.Clamp(Cfg.MobPushRange.Value, 2f, 30f);
                // The arc is compared straight against the angle from forward, so it works as a
                // half-angle: 90 covers the half circle in front, and 180 covers all around.
                float arc = Mathf.Clamp(Cfg.MobPushAngle.Value, 10f, 180f);
                float force = Mathf.Clamp(Cfg.MobPushForce.Value, 0f, 100f);
                float stun = Mathf.Clamp(Cfg.MobPushStunSeconds.Value, 0f, 10f);

                int struck = 0;
                foreach (Combat.Victim victim in Combat.GatherSphere(NetworkcasterIdentity, punchPoint, range, Combat.BreakValuables))
                {
                    Vector3 offset = victim.Point - punchPoint;
                    // Victims up to 0.5 past the range are still kept, and the angle test uses the
                    // flat offset, so height differences don't affect the cone.
                    if (offset.magnitude > range + 0.5f || Vector3.Angle(forward, JinwooKit.Flat(offset)) > arc)
                    {
                        continue;
                    }

                    if (Combat.BlockedByWall(punchPoint, victim.Point, me, victim.Root))
                    {
                        continue;
                    }

                    Vector3 outward = JinwooKit.Flat(offset);
                    // 0.35 up is added before normalising, so a victim straight ahead along +x is
                    // pushed along about (0.94, 0.33, 0); a victim with no flat offset is pushed
                    // straight up.
                    outward = outward.normalized + Vector3.up * 0.35f;
                    Vector3 direction = outward.normalized;

                    // struck counts only successful strikes, while the stun below is queued
                    // whether or not this strike succeeded.
                    if (Combat.Strike(victim, NetworkcasterIdentity, direction,
                            Mathf.Max(0, Cfg.MobPushEnemyDamage.Value),
                            Mathf.Max(0, Cfg.MobPushPlayerDamage.Value),
                            Mathf.Max(0, Cfg.MobPushPropDamage.Value),
                            force))
                    {
                        struck += 1;
                    }

                    // npc is copied into a local inside the loop, so each delayed hold targets its
                    // own NPC.
                    if (victim.Npc != null && stun > 0f && !Combat.IsProtectedNpc(victim.Npc))
                    {
                        NpcBehaviour npc = victim.Npc;
                        // After the shove has moved them, or the shove just wins.
                        JinwooKit.After(0.35f, () =>
                        {
                            NpcHold.Add(npc, "MobPush", stun);
                        });
                    }
                }

                // Forward x and z go in x and y, the range in z and the arc in w; the client
                // rebuilds a flat direction from the first two.
                RpcPlayEffect((SpellEffectType)PushCode, punchPoint, new Quaternion(forward.x, forward.z, range, arc));
                Plugin.Log.LogInfo(string.Format("Psychic Push hit {0} thing(s).", struck));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Psychic Push failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == PushCode)
            {
                MobFx.Push(position, new Vector3(rotation.x, 0f, rotation.y), rotation.z, rotation.w);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference), position);
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }
}
