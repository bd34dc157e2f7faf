/*
 * Server-side cast of a box that strikes everything inside it after a fixed delay. OnSpellActivate
 * picks a spot from an aim cast, finds the floor and the headroom there, and starts a
 * KurohitsugiRunner. It then sends size, height, yaw and the crush time to clients, packed in the
 * RPC quaternion. Until CrushAt seconds have passed, the runner keeps locking NPCs inside the box
 * and, with friendly fire on, holds players; it then strikes once and removes itself.
 */
using System;
using FMOD.Studio;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    /// <summary>
    /// Kurohitsugi — the black coffin: a box forms where you aim and, after a short hold, crushes everything inside it.
    /// </summary>
    public class BleachKurohitsugiSpell : Spell
    {
        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }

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
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 dir);
                Transform self = casterPawn.transform;
                // Range has a floor of 3 m but no upper bound.
                float range = Mathf.Max(3f, Cfg.KurohitsugiRange.Value);

                // Lands on whatever you're pointed at: a monster, a player,
                // anything with a collider, or just the ground short of a wall.
                Combat.TargetHit aimed = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, dir, range, 1f);
                Vector3 put;
                string target = "where you aimed";

                // Checked in order: an NPC, then a player, then a surface, then the bare end point
                // of the cast.
                if (aimed.Npc != null)
                {
                    put = aimed.Npc.transform.position;
                    target = "a monster";
                }
                else if (aimed.Player != null)
                {
                    put = aimed.Player.transform.position;
                    target = "a player";
                }
                else if (aimed.Obstacle != null)
                {
                    // Pulled 0.4 m back toward the caster, so the box is not placed inside the
                    // surface that was hit.
                    put = aimed.Point - dir * 0.4f;
                }
                else
                {
                    put = aimed.Point;
                }

                Vector3 top = put + Vector3.up * 0.5f;
                // The coffin is meant to wrap the thing, so it stands on the
                // floor it lands on rather than on the sky above its aim point.
                Vector3 floor = Combat.FloorBelow(top, self, 30f);
                float size = Mathf.Clamp(Cfg.KurohitsugiSize.Value, 1.5f, 10f);
                float height = Mathf.Clamp(size * 1.4f, 2.5f, 14f);
                // Height is cut to the clear headroom plus 0.1 m, but never below 2 m. Size 4
                // gives 5.6 m, and 3 m of headroom trims that to 3.1 m.
                height = Mathf.Max(2f, Mathf.Min(height, Combat.HeadroomAbove(floor + Vector3.up * 0.2f, self, height) + 0.1f));
                // The yaw faces from the caster toward the box.
                float yaw = Quaternion.LookRotation(DomainHelpers.Flat(floor - self.position)).eulerAngles.y;
                KurohitsugiRunner.Begin(NetworkcasterIdentity, floor, yaw, size, height);
                // The quaternion carries size, height, yaw and CrushAt, so the client effect
                // receives the server's crush delay.
                RpcPlayEffect((SpellEffectType)FxCode.Kurohitsugi, floor, new Quaternion(size, height, yaw, KurohitsugiRunner.CrushAt));
                Plugin.Log.LogInfo($"Kurohitsugi formed around {target} ({size:0.#}m x {height:0.#}m).");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Kurohitsugi failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((FxCode)(int)effectType == FxCode.Kurohitsugi)
            {
                Vector3 floor = position;
                float size = rotation.x;
                float height = rotation.y;
                float yaw = rotation.z;
                float crushAt = rotation.w;
                // customEvent is passed as the first sound and impactEvent as the crush sound;
                // without spellData both are default references.
                FMODUnity.EventReference snd = spellData != null ? spellData.customEvent : default(FMODUnity.EventReference);
                FMODUnity.EventReference crush = spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference);
                Fx.Kurohitsugi(floor, size, height, yaw, crushAt, snd, crush);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// The box is its own little actor on the server until the crush: enemies inside are locked in place, and if friendly fire is switched on players inside are held too.
    /// </summary>
    internal class KurohitsugiRunner : MonoBehaviour
    {
        /// <summary>
        /// Seconds from Begin to the crush; the same value is sent to clients with the effect.
        /// </summary>
        public const float CrushAt = 2.1f;

        private NetworkIdentity caster;
        private Vector3 center;
        private Vector3 half;
        private Quaternion rotation;
        private float t;
        private float nextHold;

        public static void Begin(NetworkIdentity caster, Vector3 floor, float yaw, float size, float height)
        {
            GameObject go = new GameObject("MOD_KurohitsugiRunner");
            KurohitsugiRunner runner = go.AddComponent<KurohitsugiRunner>();
            runner.caster = caster;
            // The centre is raised by half the height so the box's bottom face rests on the floor
            // point.
            runner.center = floor + Vector3.up * (height * 0.5f);
            runner.half = new Vector3(size * 0.5f, height * 0.5f, size * 0.5f);
            runner.rotation = Quaternion.Euler(0f, yaw, 0f);
        }

        /// <summary>
        /// Before CrushAt only Hold runs. The first frame at or past CrushAt crushes once, and the
        /// runner is then destroyed.
        /// </summary>
        private void Update()
        {
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }

            t += Time.deltaTime;

            try
            {
                if (t < CrushAt)
                {
                    // nextHold starts at 0, so the first Update holds straight away and then again
                    // every 0.25 s.
                    if (Time.time >= nextHold)
                    {
                        Hold();
                    }

                    return;
                }

                int count = 0;

                foreach (Combat.Victim v in Combat.GatherBox(caster, center, half, rotation, Combat.BreakValuables))
                {
                    // The shove is mostly downward (0.7) with a little outward from the centre
                    // (0.3), then normalised; the force is a fixed 4.
                    Vector3 shove = (Vector3.down * 0.7f + DomainHelpers.Flat(v.Point - center) * 0.3f).normalized;

                    if (Combat.Strike(v, caster, shove, Cfg.KurohitsugiEnemyDamage.Value, Cfg.KurohitsugiPlayerDamage.Value, Cfg.KurohitsugiPropDamage.Value, 4f))
                    {
                        count++;
                    }
                }

                Plugin.Log.LogInfo($"Kurohitsugi crushed {count} thing(s).");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Kurohitsugi failed: " + ex);
            }

            // Reached after the crush whether or not it threw, so the box strikes only once.
            Destroy(gameObject);
        }

        private void Hold()
        {
            nextHold = Time.time + 0.25f;

            foreach (Combat.Victim v in Combat.GatherBox(caster, center, half, rotation, Combat.BreakValuables))
            {
                if (v.Npc != null && v.Npc.npcToggler != null)
                {
                    v.Npc.npcToggler.RpcLockNpc();
                }
                else if (v.Player != null && Cfg.FriendlyFire.Value)
                {
                    // Each hold lasts 0.4 s and is renewed every 0.25 s, so consecutive holds
                    // overlap.
                    GameParts.HoldInPlace(v.Player.GetComponentInParent<Pawn>(), 0.4f);
                }
            }
        }
    }
}
