using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    /// <summary>
    /// C1. A volley of clay creatures is thrown out, one after another, and each one
    /// hunts down the nearest enemy, a breakable prop, or the spot the caster is
    /// looking at, and blows up when it gets there or its fuse runs out.
    /// </summary>
    public class DeidaraC1Spell : Spell
    {
        private const int BombFx = Fx.DeidaraC1LaunchCode;
        private const int BombBoomFx = Fx.DeidaraC1BoomCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server steers and damages; clients see the creatures through the effect
            // calls alone.
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                int spawned = DeidaraBombRunner.Begin(this, casterPawn, NetworkcasterIdentity);
                Plugin.Log.LogInfo($"C1: {spawned} clay creature(s) thrown.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("C1 failed: " + e);
            }
        }

        /// <summary>Everyone draws it up from the same packed yaw, speed and fuse.</summary>
        public void SvLaunch(int key, Vector3 start, float target, int kind, float yaw, float speed, float fuse)
        {
            // The target kind sits in the thousands and the yaw, wrapped into 0 to 360, below
            // them, so one float carries both; kind 3 and yaw 90 give 3090.
            float a = kind * 1000f + Mathf.Repeat(yaw, 360f);
            // Speed tenths then fuse tenths, so both decimals come back across.
            float b = Mathf.Round(Mathf.Clamp(speed, 0.1f, 99f) * 10f) * 1000f
                      + Mathf.Round(Mathf.Clamp(fuse, 0.1f, 99f) * 10f);
            // The key travels in x and the target in y; the clients split z and w back apart in
            // the effect handler.
            RpcPlayEffect((SpellEffectType)BombFx, start, new Quaternion(key, target, a, b));
        }

        public void SvBoom(int key, Vector3 at, float radius)
        {
            RpcPlayEffect((SpellEffectType)BombBoomFx, at, new Quaternion(key, radius, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case BombFx:
                {
                    // Inverse of the packing in SvLaunch: 3090 gives kind 3 and yaw 90.
                    int target = Mathf.FloorToInt(rotation.z / 1000f);
                    float yaw = rotation.z - target * 1000f;
                    // w above the thousands is speed in tenths, the rest is fuse in tenths: 120080
                    // gives speed 12 and fuse 8.
                    float speed = Mathf.Floor(rotation.w / 1000f) / 10f;
                    float fuse = (rotation.w - Mathf.Floor(rotation.w / 1000f) * 1000f) / 10f;
                    Fx.DeidaraBomb(Mathf.RoundToInt(rotation.x), position, rotation.y, target, yaw,
                        speed, fuse, NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null);
                    break;
                }
                case BombBoomFx:
                    // The game's own explosion sound is preferred; the spell's impact event is
                    // used only when that one is unset.
                    EventReference impact = GameParts.ExplosionSfx.IsNull
                        ? (spellData != null ? spellData.impactEvent : default)
                        : GameParts.ExplosionSfx;
                    Fx.DeidaraBombBoom(Mathf.RoundToInt(rotation.x), position,
                        Mathf.Clamp(rotation.y, 0.3f, 20f), impact);
                    break;
                default:
                    // Any other effect id goes to the base handler, so the stock spell effects
                    // still play.
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                        effectType, position, rotation);
                    break;
            }
        }
    }

    /// <summary>
    /// Throws the claymores one after another and steers each of them on the server.
    /// Each one goes off when its fuse runs out, when it comes close to what it was
    /// thrown at, when it runs into an enemy on the way, or when it flies past range.
    /// </summary>
    internal class DeidaraBombRunner : MonoBehaviour
    {
        /// <summary>
        /// Seconds between one throw and the next.
        /// </summary>
        private const float Stagger = 0.13f;
        /// <summary>How long an armed one may wait while something near it is being
        /// struck, before it goes off anyway.</summary>
        private const float MaxHoldBack = 0.35f;

        /// <summary>
        /// Cast counter for bomb keys; it wraps at 500000 so that counter times 16 stays well
        /// inside int range.
        /// </summary>
        private static int nextCast = 1;

        private DeidaraC1Spell spell;
        private NetworkIdentity casterId;
        private Transform casterRoot;
        private Vector3 launchCenter, fwd, side;
        private float scale, speed, fuse, radius, range;
        private int booms;

        /// <summary>Refreshed every quarter second rather than searched for every frame.</summary>
        private List<NpcBehaviour> nearby = new List<NpcBehaviour>();
        private float nextLook;

        public static int Begin(DeidaraC1Spell spell, Pawn caster, NetworkIdentity casterId)
        {
            int n = Mathf.Clamp(Cfg.C1Bombs.Value, 1, 10);
            float range = Mathf.Clamp(Cfg.C1Range.Value, 3f, 80f);
            Vector3 me = caster.transform.position;

            List<NpcBehaviour> foes = Combat.FindEnemies(me + Vector3.up, range);
            // Nearest first, so the first bombs go to the closest enemies.
            foes.Sort((a, b) => (a.transform.position - me).sqrMagnitude
                .CompareTo((b.transform.position - me).sqrMagnitude));

            // With no enemy about, the claymores go for breakable props instead, and
            // with none of those either, for the spot he is looking at.
            List<NetworkPhysicsPropDestroy> items = foes.Count == 0
                ? DeidaraPathing.Breakables(me + Vector3.up, range, n)
                : new List<NetworkPhysicsPropDestroy>();
            bool noFoe = foes.Count == 0;

            Vector3 pos, look;
            PokeAim.Get(caster, out pos, out look);
            Vector3 clamp = Vector3.zero;
            // The ray is cast only when neither enemies nor props are present, since only then is
            // a point needed.
            if (noFoe && items.Count == 0)
                clamp = Combat.CastForTarget(casterId, spell.netIdentity, pos, look, range, 0.5f).Point;

            var runner = new GameObject("MOD_C1").AddComponent<DeidaraBombRunner>();
            runner.spell = spell;
            runner.casterId = casterId;
            runner.casterRoot = caster.transform;
            runner.launchCenter = me;
            runner.fwd = DomainHelpers.Flat(look);
            runner.side = Vector3.Cross(Vector3.up, runner.fwd).normalized;
            runner.scale = Mathf.Clamp(caster.transform.lossyScale.y, 0.2f, 3f);
            runner.speed = Mathf.Clamp(Cfg.C1Speed.Value, 1f, 40f);
            runner.fuse = Mathf.Clamp(Cfg.C1MaxSeconds.Value, 0.5f, 30f);
            runner.radius = Mathf.Clamp(Cfg.C1BlastRadius.Value, 0.5f, 10f);
            runner.range = range;
            runner.nearby = foes;
            runner.nextLook = Time.time + 0.25f;

            int castId = nextCast++;
            if (nextCast > 500000) nextCast = 1;

            for (int i = 0; i < n; i++)
            {
                var b = new Bomb
                {
                    Key = castId * 16 + i,
                    Flying = i % 2 == 0,
                    Lateral = i - (n - 1) * 0.5f,
                    LaunchAt = Time.time + i * Stagger
                };
                if (foes.Count > 0)
                {
                    // More bombs than enemies wraps round, so the nearest enemies get more than
                    // one.
                    b.Npc = foes[i % foes.Count];
                }
                else if (items.Count > 0)
                {
                    b.Prop = items[i % items.Count];
                }
                else
                {
                    // He goes to where the line ends and strikes there: a wall, or
                    // wherever the bolt stopped.
                    b.HasPoint = true;
                    // Fanned 8 degrees per lateral step, so bombs sent at one spot land side by
                    // side rather than on one point.
                    Vector3 dir = Quaternion.Euler(0f, b.Lateral * 8f, 0f) * runner.fwd;
                    // Stops just short of where the ray stopped, and never closer than 2 units.
                    float d = Mathf.Max(2f, Vector3.Distance(pos, clamp) - 0.3f);
                    b.Point = Combat.GroundBelow(pos + dir * d + Vector3.up * 0.5f, caster.transform, 6f)
                              + Vector3.up * (b.Flying ? 0.6f : 0.05f);
                }
                // Last holds the latest known target position, used as a fallback point if the
                // target is lost.
                b.Last = b.Npc != null ? b.Npc.CenterPosition
                       : b.Prop != null ? b.Prop.transform.position : b.Point;
                runner.bombs.Add(b);
            }

            runner.Update();              // launch the first one this very frame
            return n;
        }

        private readonly List<Bomb> bombs = new List<Bomb>();

        /// <summary>Cast from where Deidara is standing, not from the middle of the
        /// body, so they read as coming out of the hands rather than the chest.
        /// Grounded ones from the floor level, in front.</summary>
        private void Launch(Bomb b)
        {
            b.Launched = true;
            b.Born = Time.time;

            Vector3 center = casterRoot != null ? casterRoot.position : launchCenter;
            Vector3 pos = center
                          + Vector3.up * 1.15f * scale
                          + fwd * 0.45f * scale
                          + side * b.Lateral * 0.18f * scale;
            // Grounded ones start on the floor just ahead, with a wider side spread than the
            // flying ones.
            if (!b.Flying)
            {
                pos = Combat.GroundBelow(center + fwd * 0.6f * scale + side * b.Lateral * 0.25f * scale
                                         + Vector3.up * 0.5f, casterRoot, 3f)
                      + Vector3.up * 0.04f;
            }
            b.Mover.Pos = pos;

            float target;
            float yaw = 0f;
            if (b.Npc != null)
            {
                // For enemies and props the target is sent as a network id; for a point it is the
                // flat distance to it, with the yaw giving the direction.
                target = b.Npc.netId;
            }
            else if (b.Prop != null)
            {
                target = b.Prop.netId;
            }
            else
            {
                // Going for the wall, so the claymore is pointed at it the whole way.
                Vector3 d = b.Point - pos;
                d.y = 0f;
                target = d.magnitude;
                if (d.sqrMagnitude > 0.0001f)
                    yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            }

            if (spell != null)
                spell.SvLaunch(b.Key, pos, target, (b.Flying ? 0 : 1) + (b.HasPoint ? 2 : 0), yaw, speed, fuse);
        }

        private void Update()
        {
            // Without a running server or spell the runner removes itself, so no bomb is left
            // steering.
            if (!NetworkServer.active || spell == null)
            { Object.Destroy(gameObject); return; }

            float dt = Time.deltaTime;

            if (Time.time >= nextLook)
            {
                nextLook = Time.time + 0.25f;
                // The search is centred on the launch spot with 20 units of slack, so bombs far
                // out still see enemies.
                nearby = Combat.FindEnemies(launchCenter, range + 20f);
            }

            bool any = false;
            foreach (var b in bombs)
            {
                if (b.Done) continue;
                any = true;

                if (!b.Launched)
                {
                    if (Time.time >= b.LaunchAt) Launch(b);
                    continue;
                }

                try
                {
                    if (b.Armed) TryExplode(b);
                    else Advance(b, dt);
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("C1: " + e.Message);
                    // A bomb that throws while steering goes off where it is, so one fault never
                    // leaves it hanging forever.
                    Explode(b, b.Mover.Pos);
                }
            }
            // The runner lives until every bomb has exploded.
            if (!any) { Plugin.Log.LogInfo($"C1 over ({booms} explosion(s))."); Object.Destroy(gameObject); }
        }

        private void Advance(Bomb b, float dt)
        {
            if (Time.time - b.Born >= fuse) { Arm(b, b.Mover.Pos); return; }

            // The one it was sent for is gone: it takes the nearest other enemy, or
            // goes on to the last place it knew.
            if (b.Npc != null && (b.Npc == null || b.Npc.IsKilled)) b.Npc = null;
            if (b.Prop != null && (b.Prop == null || !Combat.IsBreakable(b.Prop, false)))
                b.Prop = null;
            if (b.Npc == null && b.Prop == null && !b.HasPoint)
            {
                NpcBehaviour near = null;
                // Squared distance, so only enemies within 10 units of the bomb are taken up.
                float nd = 100f;
                foreach (NpcBehaviour n in nearby)
                {
                    if (n == null || n.IsKilled) continue;
                    float d = (n.CenterPosition - b.Mover.Pos).sqrMagnitude;
                    if (d < nd) { nd = d; near = n; }
                }
                if (near != null) b.Npc = near;
                else { b.HasPoint = true; b.Point = b.Last; }
            }

            bool pointing = b.Npc == null && b.Prop == null;
            float headOn = 0.3f;
            Transform tr = b.Npc != null ? b.Npc.transform : b.Prop != null ? b.Prop.transform : null;
            Vector3 T = pointing ? b.Point : b.Target.Of(b.Npc, b.Prop, null, out headOn);
            if (!pointing) b.Last = T;
            Vector3 P = b.Mover.Step(T, speed, dt, b.Flying, casterRoot, tr);

            Vector3 gap = T - P;
            float flat = new Vector2(gap.x, gap.z).magnitude;

            // Touch: at the wall, or close to what it was thrown at.
            if (pointing ? gap.magnitude < 0.45f
                         : flat < 0.7f + headOn && Mathf.Abs(gap.y) < 2.2f)
            { Arm(b, pointing ? P : Vector3.Lerp(P, T, 0.6f)); return; }

            // Bumped into any enemy on the way.

            foreach (NpcBehaviour n in nearby)
            {
                if (n == null || n.IsKilled) continue;
                // Within 1 unit, since this is a squared distance.
                if ((n.CenterPosition - P).sqrMagnitude > 1f) continue;
                Arm(b, P); return;
            }

            // Gone well past the range: off where it is.
            if ((P - launchCenter).sqrMagnitude > (range + 15f) * (range + 15f))
                Arm(b, P);
        }

        /// <summary>Held on the spot, so it has time to come and be in the zone.</summary>
        private void Arm(Bomb b, Vector3 at)
        {
            b.Armed = true;
            b.ArmedAt = at;
            b.ArmedSince = Time.time;
            TryExplode(b);
        }

        private void TryExplode(Bomb b)
        {
            // Held back for at most MaxHoldBack seconds while something in reach is being struck;
            // after that it goes off regardless.
            if (Time.time - b.ArmedSince < MaxHoldBack && HitThisFrame(b, b.ArmedAt))
                return;
            Explode(b, b.ArmedAt);
        }

        /// <summary>Is anything in reach of this one being struck right now?</summary>
        private bool HitThisFrame(Bomb b, Vector3 at)
        {
            // A bit of slack for how far a body travels in one frame.
            float r2 = (radius + 1.5f) * (radius + 1.5f);

            if (b.Npc != null && !b.Npc.IsKilled && b.Npc.CollisionHitThisFrame
                && (b.Npc.CenterPosition - at).sqrMagnitude <= r2)
                return true;

            foreach (NpcBehaviour n in nearby)
                if (n != null && !n.IsKilled && n.CollisionHitThisFrame
                    && (n.CenterPosition - at).sqrMagnitude <= r2)
                    return true;

            return false;
        }

        private void Explode(Bomb b, Vector3 at)
        {
            // Done is set first, so a second call for the same bomb deals no second blast.
            if (b.Done) return;
            b.Done = true;
            booms++;

            // Negative config damage is floored to zero.
            Combat.BlastArea(casterId, at, radius,
                Mathf.Max(0, Cfg.C1EnemyDamage.Value), Mathf.Max(0, Cfg.C1PlayerDamage.Value),
                Mathf.Max(0, Cfg.C1PropDamage.Value), 12f, MaxHoldBack);

            if (spell != null)
                spell.SvBoom(b.Key, at, radius);
        }

        private class Bomb
        {
            public int Key;
            public bool Flying;
            public float Lateral, LaunchAt;
            public bool Launched;
            public float Born;
            public NpcBehaviour Npc;
            public NetworkPhysicsPropDestroy Prop;
            public Vector3 Point;
            public bool HasPoint;
            public Vector3 Last;
            public bool Done;
            public bool Armed;
            public Vector3 ArmedAt;
            public float ArmedSince;

            public readonly DeidaraMover Mover = new DeidaraMover();
            public readonly DeidaraTargetPoint Target = new DeidaraTargetPoint();
        }
    }
}
