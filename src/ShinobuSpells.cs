/*
 * Defines five spells for one caster kit, plus two runners that carry out the timed parts of two
 * of them and act only while this instance is the network server. Each Cast aims or picks a target
 * and applies damage, healing or buffs. The targeted spells call Refund and return without sending
 * anything when there is no target. Otherwise Cast sends an effect code with a Quaternion used as
 * a four-float payload. The matching Show unpacks that payload, builds the visuals and returns
 * false for codes it does not handle. Poison from the stab spells goes through ShinobuPoison under
 * one shared key.
 */
using Mirror;
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Stacking poison damage over time on a monster.
    /// </summary>
    internal static class ShinobuPoison
    {
        public const string Key = "ShinobuPoison";

        /// <summary>
        /// Adds one dose under Key with damage per second of at least 0, a duration clamped to
        /// 0.5–120 seconds and a stack cap of 1–50. It returns whatever int DemonSlayerDot.Add
        /// gives, which Caprice forwards to its stab effect.
        /// </summary>
        public static int Dose(NpcBehaviour npc, NetworkIdentity source)
        {
            return DemonSlayerDot.Add(npc, Key,
                Mathf.Max(0f, Cfg.ShinobuPoisonPerSecond.Value),
                Mathf.Clamp(Cfg.ShinobuPoisonSeconds.Value, 0.5f, 120f),
                source,
                Mathf.Clamp(Cfg.ShinobuPoisonMaxStacks.Value, 1, 50));
        }
    }

    public class ShinobuCapriceSpell : DemonSlayerSpell
    {
        protected override string Label { get { return "Butterfly Caprice"; } }

        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 dir);
            float reach = Mathf.Clamp(Cfg.ShinobuCapriceReach.Value, 1f, 20f);
            Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, dir, reach, 0.6f);

            // Targets are tried in order: a live non-friendly monster, then a teammate player
            // (only with friendly fire on), then a breakable prop. A friendly or dead monster
            // falls through to the later branches, and poison stays 0 unless the monster branch
            // ran.
            int poison = 0;
            if (hit.Npc != null && !hit.Npc.IsKilled && !Combat.IsFriendlyNpc(hit.Npc))
            {
                Combat.HitNpc(hit.Npc, Mathf.Max(0, Cfg.ShinobuCapriceEnemyDamage.Value), dir, 2f, NetworkcasterIdentity);
                poison = ShinobuPoison.Dose(hit.Npc, NetworkcasterIdentity);
            }
            else if (hit.Player != null && Cfg.FriendlyFire.Value && DemonSlayerKit.TeammateFrom(hit.Player, casterPawn) != null)
            {
                Combat.HitPlayer(hit.Player, Mathf.Max(0, Cfg.ShinobuCapricePlayerDamage.Value),
                    2f, dir, NetworkcasterIdentity, true);
            }
            else if (!StabProp(hit, dir))
            {
                // Nothing valid was hit, so the cast is refunded and no effect is sent.
                Refund("nothing to stab within reach");
                return;
            }

            Vector3 tip = Tip(eye);
            // The Quaternion is not a rotation here; it carries the wand tip in x, y, z and the
            // poison result in w.
            Send(Fx.ShinobuCapriceCode, hit.Point, new Quaternion(tip.x, tip.y, tip.z, poison));
        }

        private bool StabProp(Combat.TargetHit hit, Vector3 dir)
        {
            // Prefers the prop the cast struck, then falls back to the nearest breakable within
            // 0.8 units of the hit point. Either one must pass IsBreakable with the valuables flag
            // before it takes damage.
            YAPYAP.NetworkPhysicsPropDestroy prop = hit.Obstacle != null
                ? hit.Obstacle.GetComponentInParent<YAPYAP.NetworkPhysicsPropDestroy>() : null;
            if (prop == null)
                prop = Combat.NearestBreakable(hit.Point, 0.8f, Combat.BreakValuables);
            if (prop == null || !Combat.IsBreakable(prop, Combat.BreakValuables))
                return false;

            Combat.DamageProp(prop, Mathf.Max(0, Cfg.ShinobuCapricePropDamage.Value),
                dir * 2f, NetworkcasterIdentity);
            return true;
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.ShinobuCapriceCode) return false;
            // Rebuilds the tip from x, y, z and rounds w back to the integer poison result.
            ShinobuFx.Stab(PokeAim.StartPoint(this, new Vector3(data.x, data.y, data.z)), position,
                Mathf.RoundToInt(data.w));
            ShinobuFx.Butterfly(position, 0.5f, 0.6f);
            Fx.PlaySound(Impact, position);
            return true;
        }
    }

    public class ShinobuEyeSpell : DemonSlayerSpell
    {
        protected override string Label { get { return "Compound Eye"; } }

        protected override void Cast()
        {
            // Reach is clamped to 1–25 units; with no monster the spell is refunded before any
            // runner is made.
            NpcBehaviour npc = DemonSlayerShared.AimedMonster(this, casterPawn,
                Mathf.Clamp(Cfg.ShinobuEyeReach.Value, 1f, 25f), 0.8f);
            if (npc == null)
            {
                Refund("no monster under the crosshair");
                return;
            }

            int stabs = Mathf.Clamp(Cfg.ShinobuEyeStabs.Value, 1, 20);
            // The runner deals the stabs over time on the server. The effect only shows them,
            // using the monster id in x and the stab count in y.
            new GameObject("MOD_ShinobuEye").AddComponent<ShinobuEyeRunner>().Init(this, npc, stabs);
            Send(Fx.ShinobuEyeCode, npc.CenterPosition,
                new Quaternion(npc.netId, stabs, casterPawn.netId, 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.ShinobuEyeCode) return false;
            // Ids travel as floats and are rounded back; if the monster is not found, the effect
            // gets a null transform and only the sent position.
            NpcBehaviour npc = DemonSlayerKit.ById<NpcBehaviour>((uint)Mathf.RoundToInt(data.x));
            new GameObject("MOD_ShinobuEyeFx").AddComponent<ShinobuEyeFx>()
                .Init(npc != null ? npc.transform : null, position, Mathf.RoundToInt(data.y));
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    /// <summary>
    /// Stab sequence: one hit and one poison dose every 0.09 seconds until the count runs out, so
    /// 20 stabs take about 1.8 seconds.
    /// </summary>
    internal class ShinobuEyeRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private NpcBehaviour npc;
        private int left;
        /// <summary>
        /// Starts at 0, so the first stab lands on the first Update.
        /// </summary>
        private float next;

        public void Init(ShinobuEyeSpell spell, NpcBehaviour npc, int stabs)
        {
            caster = spell.NetworkcasterIdentity;
            this.npc = npc;
            left = stabs;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this == null) return;
            Destroy(gameObject);
        }

        private void Update()
        {
            // Stops off the server, when the monster is gone or dead, or once all stabs are used;
            // round start or end also stops it through Stop.
            if (NetworkServer.active == false || npc == null || npc.IsKilled || left <= 0)
            { Destroy(gameObject); return; }
            if (Time.time < next)
                return;

            next = Time.time + 0.09f;
            left--;
            // Each stab pushes in a random direction and adds its own poison dose, so a long
            // sequence can reach the stack cap.
            Combat.HitNpc(npc, Mathf.Max(0, Cfg.ShinobuEyeEnemyDamage.Value),
                UnityEngine.Random.onUnitSphere, 0.5f, caster);
            ShinobuPoison.Dose(npc, caster);
        }

        private void OnDestroy()
        {
            // Unsubscribes so the round events no longer reach this runner.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    public class ShinobuStepsSpell : DemonSlayerSpell
    {
        protected override string Label { get { return "Butterfly Steps"; } }

        protected override void Cast()
        {
            // No runner here: the duration (1–600 s) and speed factor (1–4) travel in y and z, and
            // clients apply them in Show.
            float seconds = Mathf.Clamp(Cfg.ShinobuStepsSeconds.Value, 1f, 600f);
            Send(Fx.ShinobuStepsCode, casterPawn.transform.position,
                new Quaternion(casterPawn.netId,
                    seconds,
                    Mathf.Clamp(Cfg.ShinobuStepsSpeed.Value, 1f, 4f), 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.ShinobuStepsCode) return false;
            Pawn pawn = CasterNamed(data.x);
            // An unknown caster still counts as handled, so true is returned with nothing shown.
            if (pawn == null) return true;
            // Only the caster's own client applies the speed and stamina boosts; the trail effect
            // is created regardless.
            if (pawn.isLocalPlayer)
            {
                SpeedBoost.Apply(pawn, "ShinobuSteps", data.z, data.y);
                StaminaBoost.Apply(pawn, data.y, "ShinobuSteps");
            }
            new GameObject("MOD_ShinobuStepsFx").AddComponent<ShinobuStepsFx>().Init(pawn, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    public class ShinobuMedicineSpell : DemonSlayerSpell
    {
        protected override string Label { get { return "Medicine"; } }

        protected override void Cast()
        {
            // Targets the aimed teammate within 2–100 units, or the caster when no teammate is
            // aimed.
            Pawn patient = DemonSlayerShared.AimedMate(this, casterPawn,
                Mathf.Clamp(Cfg.ShinobuMedicineRange.Value, 2f, 100f)) ?? casterPawn;
            DemonSlayerKit.Heal(patient, Mathf.Max(0, Cfg.ShinobuMedicineHeal.Value));

            // The vial effect starts from Tip applied to a point 1.3 units above the caster's
            // position.
            Vector3 vial = Tip(casterPawn.transform.position + Vector3.up * 1.3f);
            Send(Fx.ShinobuMedicineCode, vial,
                new Quaternion(patient.netId, casterPawn.netId, 0f, 0f));
            Plugin.Log.LogInfo("Medicine for " + patient.PlayerName + ".");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.ShinobuMedicineCode) return false;
            Pawn patient = DemonSlayerKit.ById<Pawn>((uint)Mathf.RoundToInt(data.x));
            // The vial needs the patient found by id, but the sound plays either way.
            if (patient != null)
                new GameObject("MOD_ShinobuMedicineFx").AddComponent<ShinobuVialFx>().Init(position, patient);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    public class ShinobuCloudSpell : DemonSlayerSpell
    {
        protected override string Label { get { return "Wisteria Cloud"; } }

        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 dir);
            Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, dir,
                Mathf.Clamp(Cfg.ShinobuCloudRange.Value, 2f, 80f), 0f);
            // After a hit, the point is pulled back 0.5 units along the aim so it sits in front of
            // the surface. It is then raised 0.3 units and passed to FloorBelow with an 8-unit
            // limit.
            Vector3 place = Combat.FloorBelow(
                (hit.Found ? hit.Point - dir * 0.5f : hit.Point) + Vector3.up * 0.3f,
                casterPawn.transform, 8f);

            float radius = Mathf.Clamp(Cfg.ShinobuCloudRadius.Value, 1f, 20f);
            float seconds = Mathf.Clamp(Cfg.ShinobuCloudSeconds.Value, 1f, 120f);
            // Damage comes from the runner; the effect only receives the radius in x and the
            // duration in y.
            new GameObject("MOD_ShinobuCloud").AddComponent<ShinobuCloudRunner>()
                .Init(NetworkcasterIdentity, place, radius, seconds);
            Send(Fx.ShinobuCloudCode, place, new Quaternion(radius, seconds, 0f, 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.ShinobuCloudCode) return false;
            new GameObject("MOD_ShinobuCloudFx")
                .AddComponent<ShinobuCloudFx>().Init(position, data.x, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    internal class ShinobuCloudRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 center;
        private float radius;
        private float until;
        /// <summary>
        /// Starts at 0, so the first damage tick runs on the first Update.
        /// </summary>
        private float next;

        public void Init(NetworkIdentity caster, Vector3 center, float radius, float seconds)
        {
            this.caster = caster;
            this.center = center;
            this.radius = radius;
            until = Time.time + seconds;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this == null) return;
            Destroy(gameObject);
        }

        private void Update()
        {
            if (NetworkServer.active == false || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next)
                return;

            next = Time.time + 0.5f;
            // Ticks are 0.5 seconds apart, so each deals half the per-second value using integer
            // division. For example, 7 per second gives 3 per tick (6 per second in total), and 1
            // per second gives 0, which skips every tick.
            int half = Mathf.Max(0, Cfg.ShinobuCloudDamagePerSecond.Value) / 2;
            if (half <= 0)
                return;

            // Searches around a point 1 unit above the cloud's floor position and skips friendly
            // monsters.
            foreach (NpcBehaviour npc in Combat.FindEnemies(center + Vector3.up, radius))
                if (npc != null && !npc.IsKilled && !Combat.IsFriendlyNpc(npc))
                    npc.OnHit(half, Vector3.up, false, caster);
        }

        private void OnDestroy()
        {
            // Unsubscribes so the round events no longer reach this runner.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
