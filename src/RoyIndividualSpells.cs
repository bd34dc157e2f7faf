/*
 * Three spells built on EdwardKitSpell. Each one does its server work in Cast, sends one effect
 * code with four floats packed into a rotation, and in Show draws that effect on clients,
 * returning false for codes that aren't its own. Snap blasts an area where the aim ray lands and
 * burns enemies that have line of sight to the blast center. Flame Lane lays points along the
 * ground, strikes each one as the flame reaches it, and can leave a burning trail. Smother
 * attaches a runner to the aimed monster. The trail object damages enemies along the stored points
 * every 0.5 s until its time runs out or a round starts or ends.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class RoySnapSpell : EdwardKitSpell
    {
        protected override string Label => "Snap";
        protected override void Cast()
        {
            Aim(out var start, out var dir);
            var caster = NetworkcasterIdentity;
            var hit = Combat.CastForTarget(caster, base.netIdentity, start, dir, Mathf.Clamp(Cfg.RoySnapRange.Value, 3f, 80f), 0.6f);
            // Centered on the NPC when one was hit, otherwise 0.3 m back from the hit point toward
            // the caster.
            var center = hit.Npc != null ? hit.Npc.CenterPosition : hit.Point - dir * 0.3f;
            float radius = Mathf.Clamp(Cfg.RoySnapRadius.Value, 0.5f, 12f);
            Combat.BlastArea(caster, center, radius, Mathf.Max(0, Cfg.RoySnapEnemyDamage.Value),
                Mathf.Max(0, Cfg.RoySnapPlayerDamage.Value), Mathf.Max(0, Cfg.RoySnapPropDamage.Value), 5, 0.4f);
            int burn = Mathf.Max(0, Cfg.RoySnapBurnDamage.Value);
            float seconds = Mathf.Clamp(Cfg.RoySnapBurnSeconds.Value, 0f, 30f);
            // The burn goes only to enemies whose line from the center isn't blocked by a wall,
            // ticking every 0.5 s for the clamped 0–30 s.
            foreach (var enemy in Combat.FindEnemies(center, radius))
                if (!Combat.BlockedByWall(center, enemy.CenterPosition, null, enemy.transform))
                    EdwardKitDot.Apply(enemy, "RoyBurn", burn, 0.5f, seconds, caster);
            var tip = Tip(start);
            // xyz carries the wand tip position and w carries the radius.
            Send(Fx.RoySnapCode, center, new Quaternion(tip.x, tip.y, tip.z, radius));
        }
        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.RoySnapCode) return false;
            Fx.PlaySound(CastSound, pos);
            RoyFx.Snap(StartAt(new Vector3(q.x, q.y, q.z)), pos, q.w, Impact);
            return true;
        }
    }

    public class RoyLaneSpell : EdwardKitSpell
    {
        protected override string Label => "Flame Lane";
        protected override void Cast()
        {
            Aim(out var start, out var dir);
            var body = casterPawn.transform;
            var flat = EdwardKit.Flat(dir);
            float wanted = Mathf.Clamp(Cfg.RoyLaneLength.Value, 2f, 60f);
            // Length is capped by the free space ahead at 0.6 m height; for example, a wanted 20 m
            // with a wall at 7 m gives 7 m.
            float length = Mathf.Min(wanted, Combat.FreeDistance(body.position + Vector3.up * 0.6f, flat, wanted, 0.3f, body));
            // A lane shorter than 1.5 m is refunded instead of cast.
            if (length < 1.5f) { Refund("a wall is right in front of you"); return; }
            float speed = Mathf.Clamp(Cfg.RoyLaneSpeed.Value, 3f, 80f);
            float width = Mathf.Clamp(Cfg.RoyLaneWidth.Value, 0.3f, 4f);
            var caster = NetworkcasterIdentity;
            int npcDmg = Mathf.Max(0, Cfg.RoyLaneEnemyDamage.Value);
            int plDmg = Mathf.Max(0, Cfg.RoyLanePlayerDamage.Value);
            int propDmg = Mathf.Max(0, Cfg.RoyLanePropDamage.Value);
            // One set is shared by every delayed strike of this cast.
            var once = new HashSet<Object>();
            var points = new List<Vector3>();
            // Roughly one step per metre with at least 2; a 7 m lane gives 7 steps and 8 points,
            // spaced from 0.8 m out to 7 m.
            int steps = Mathf.Max(2, Mathf.CeilToInt(length));
            for (int i = 0; i <= steps; i++)
            {
                float dist = 0.8f + (length - 0.8f) * i / steps;
                var point = EdwardKit.Floor(body.position + flat * dist + Vector3.up * 0.5f, body);
                points.Add(point);
                // Each strike fires when the flame front reaches that distance; at 10 m/s, the
                // point 4 m out fires after 0.4 s.
                EdwardKitLater.Run(dist / speed, () => EdwardKit.Strike(
                    Combat.GatherSphere(caster, point + Vector3.up * 0.7f, width, Combat.BreakValuables),
                    caster, (flat + Vector3.up * 0.5f).normalized, npcDmg, plDmg, propDmg, 3f, once));
            }
            float seconds = Mathf.Clamp(Cfg.RoyLaneBurnSeconds.Value, 0f, 20f);
            // A trail is created only for a positive burn time, and it starts after the lane's
            // full travel time.
            if (seconds > 0f)
                new GameObject("MOD_RoyLaneTrail").AddComponent<RoyLaneTrail>()
                    .Init(caster, points, width, length / speed, seconds, Mathf.Max(0, Cfg.RoyLaneBurnDamage.Value));
            // The lane's heading is converted to a yaw in degrees so the client can rebuild the
            // direction from one float.
            float yaw = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
            Send(Fx.RoyLaneCode, body.position, new Quaternion(yaw, length, speed, seconds));
            Plugin.Log.LogInfo($"Flame Lane: {length:0.0} m.");
        }
        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.RoyLaneCode) return false;
            Fx.PlaySound(CastSound, pos);
            RoyFx.Lane(pos, q.x, q.y, q.z, q.w, Impact);
            return true;
        }
    }

    internal class RoyLaneTrail : MonoBehaviour
    {
        private Mirror.NetworkIdentity caster;
        private List<Vector3> points;
        private float width;
        private float start;
        private float until;
        private float next;
        private int damage;

        public void Init(Mirror.NetworkIdentity caster, List<Vector3> points, float width, float delay, float seconds, int damage)
        {
            this.caster = caster;
            this.points = points;
            this.width = width;
            this.damage = damage;
            // Burning starts after the delay and lasts the given number of seconds from that
            // moment.
            start = Time.time + delay;
            until = start + seconds;
            next = start;
            // Subscribes to the static round events; OnDestroy removes these handlers.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        private void Kill() { if (this != null) Destroy(gameObject); }
        private void Update()
        {
            if (!Mirror.NetworkServer.active || Time.time > until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            next = Time.time + 0.5f;
            // With zero damage the trail still lives until its end time but hits nothing.
            if (damage <= 0) return;
            // Fresh on each tick, so an enemy near several points is hit only once per tick.
            var hit = new HashSet<YAPYAP.NpcBehaviour>();
            foreach (var point in points)
                foreach (var enemy in Combat.FindEnemies(point, width))
                    if (hit.Add(enemy)) EdwardKit.HitNpc(enemy, damage, Vector3.up, 0f, caster);
        }
        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }

    public class RoySmotherSpell : EdwardKitSpell
    {
        protected override string Label => "Smother";
        protected override void Cast()
        {
            Aim(out var start, out var dir);
            var npc = Combat.CastForMonster(NetworkcasterIdentity, base.netIdentity, start, dir,
                Mathf.Clamp(Cfg.RoySmotherRange.Value, 3f, 60f), 1f).Npc;
            // Refunds when no monster is under the aim, when it is already killed, or when it is
            // protected.
            if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc))
            {
                Refund("no monster under the crosshair");
                return;
            }
            float seconds = Mathf.Clamp(Cfg.RoySmotherSeconds.Value, 0.5f, 30f);
            new GameObject("MOD_RoySmother").AddComponent<RoySmotherRunner>().Init(npc, NetworkcasterIdentity, seconds);
            Send(Fx.RoySmotherCode, npc.CenterPosition, new Quaternion(npc.netId, seconds, 0f, 0f));
        }
        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.RoySmotherCode) return false;
            Fx.PlaySound(CastSound, pos);
            // The netId in x is converted back through EdwardKit.Id, and y is the duration.
            new GameObject("MOD_RoySmotherFx").AddComponent<RoySmotherFx>().Init(EdwardKit.Id(q.x), pos, q.y);
            return true;
        }
    }
}
