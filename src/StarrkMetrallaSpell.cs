using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Starrk's Cero Metralleta. A fast burst of small green spheres that
    // explode where they land. Each shot is resolved server-side, so spread
    // is randomised per sphere and each one travels + detonates independently
    // of the others still in flight.
    public class StarrkMetrallaSpell : Spell
    {
        private const int ShotCode = Fx.StarrkMetrallaShotCode;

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
                // The runner owns the whole burst, so this returns at once.
                new GameObject("MOD_StarrkMetralla").AddComponent<StarrkMetrallaRunner>().Init(this, casterPawn, NetworkcasterIdentity);
            }
            catch (Exception ex) { Plugin.Log.LogError("Cero Metralleta failed: " + ex); }
        }
        public void SvShot(Vector3 from, Vector3 to, float travel)
        {
            // position is the impact point. rotation holds the start point in xyz and the travel
            // time in w.
            RpcPlayEffect((SpellEffectType)ShotCode, to, new Quaternion(from.x, from.y, from.z, travel));
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == ShotCode)
            {
                Vector3 from = new Vector3(rotation.x, rotation.y, rotation.z);
                Vector3 at = position;
                float travel = rotation.w;
                Fx.StarrkCeroShot(from, at, travel, spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Runs on the server while Cero Metralleta is up. Shots are spread evenly
    // over the configured time; each shot sends an effect with its travel time
    // (rotation.w), so the green sphere flies from the tip to the detonation
    // point. Destroyed when shots run out, the caster dies or the round ends,
    // which cancels everything not yet fired.
    internal class StarrkMetrallaRunner : MonoBehaviour
    {
        private StarrkMetrallaSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private int left;
        private float every, next;

        public void Init(StarrkMetrallaSpell spell, Pawn caster, NetworkIdentity casterId)
        {
            this.spell = spell;
            this.caster = caster;
            this.casterId = casterId;
            left = Mathf.Clamp(Cfg.StarrkMetrallaShots.Value, 1, 60);
            // The shot count sets the interval: 2s over 20 shots is one shot every 0.1s. Setting
            // next to now fires the first shot on the first Update.
            every = Mathf.Clamp(Cfg.StarrkMetrallaSeconds.Value, 0.1f, 10f) / left;
            next = Time.time;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // After the last shot, left reaches 0 and the runner is destroyed on the following
            // frame.
            if (!NetworkServer.active || caster == null || caster.IsDead || left <= 0)
            { Destroy(gameObject); return; }
            // Adding to next rather than to Time.time keeps the cadence fixed. A long frame fires
            // every shot that came due, for example two per frame at a 0.02s interval and 50 ms
            // frames.
            while (left > 0 && Time.time >= next)
            {
                next += every;
                left--;
                Fire();
            }
        }

        private void Fire()
        {
            try
            {
                Vector3 origin, dir;
                PokeAim.Get(caster, out origin, out dir);
                float spread = Mathf.Clamp(Cfg.StarrkMetrallaSpread.Value, 0f, 30f);
                // Yaw deviates by up to ±spread. Pitch deviates by up to half that, around the
                // axis across the shot.
                dir = Quaternion.AngleAxis(UnityEngine.Random.Range(-spread, spread), Vector3.up)
                    * Quaternion.AngleAxis(UnityEngine.Random.Range(-spread, spread) * 0.5f, Vector3.Cross(dir, Vector3.up))
                    * dir;
                float range = Mathf.Clamp(Cfg.StarrkMetrallaRange.Value, 3f, 80f);
                Combat.TargetHit aim = Combat.CastForTarget(casterId, spell != null ? spell.netIdentity : null, origin, dir, range, 0.25f);
                // A miss detonates 0.2 units short of aim.Point along the shot.
                Vector3 end = aim.Found ? aim.Point : aim.Point - dir * 0.2f;

                Vector3 from;
                // Only the visual start moves to the wand tip. The blast point comes from the aim
                // cast.
                from = spell != null && PokeAim.WandTip(spell, out Vector3 tip) ? tip : origin;

                float dist = Vector3.Distance(from, end);
                // Visual speed is 45 units per second: 18 units takes 0.4s, clamped to the range
                // 0.03 to 2 seconds.
                float travel = Mathf.Clamp(dist / 45f, 0.03f, 2f);
                GameObject go = new GameObject("MOD_StarrkCero");
                // Each shot is its own GameObject, so shots already fired survive the runner being
                // destroyed.
                go.AddComponent<DelayedBlast>().Init(
                    casterId, end, travel,
                    Mathf.Clamp(Cfg.StarrkMetrallaRadius.Value, 0.3f, 6f),
                    Mathf.Max(0, Cfg.StarrkMetrallaEnemyDamage.Value),
                    Mathf.Max(0, Cfg.StarrkMetrallaPlayerDamage.Value),
                    Mathf.Max(0, Cfg.StarrkMetrallaPropDamage.Value),
                    6f, "Cero Metralleta");
                // The effect reuses the same end point and travel time as the blast scheduled
                // above.
                if (spell != null) spell.SvShot(from, end, travel);
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Cero Metralleta shot failed: " + ex.Message); }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    // Settings for one cast of Starrk's wolves.
    internal class StarrkWolfSettings
    {
        public int Count;
        // Only monsters inside this radius get a wolf; a cast with none in
        // reach refunds itself.
        public float Range, Speed, Radius;
        public int Enemy, Player, Prop;
        // 10 for the Lobos, 14 for Los Lobos. Rides rotation.w, in hundreds, on the spawn effect.
        public float Size;
    }
    // Starrk's two wolf attacks: a smaller Lobos pack and the larger Los Lobos
    // stampede. The server sorts the monsters in range by distance and hands
    // them out to the wolves in turn. The wolves start side by side ahead of
    // the caster, each a beat behind the last, and run to their monster.
    // The spawn effect carries the wolf id, its target, speed, delay and size.
    public abstract class StarrkWolvesSpell : Spell
    {
        internal abstract StarrkWolfSettings Settings();
        protected abstract int SpawnCode { get; }
        protected abstract int BlastCode { get; }
        protected abstract string Label { get; }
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
                StarrkWolfSettings s = Settings();
                Vector3 me = casterPawn.transform.position;
                List<NpcBehaviour> pool = Combat.FindEnemies(me, s.Range);
                // Protected monsters are never targeted and do not count toward the refund check.
                pool.RemoveAll(n => n == null || Combat.IsProtectedNpc(n));
                if (pool.Count == 0)
                { MayuriKit.Refund(this, Label, "no monster in range"); return; }
                // Nearest first. With more wolves than monsters the list wraps: 5 wolves on 2
                // monsters target 0, 1, 0, 1, 0.
                pool.Sort((a, b) => (a.CenterPosition - me).sqrMagnitude.CompareTo((b.CenterPosition - me).sqrMagnitude));
                Vector3 forward = MayuriKit.FlatAim(casterPawn);
                Vector3 side = Vector3.Cross(Vector3.up, forward);
                for (int i = 0; i < s.Count; i++)
                {
                    NpcBehaviour target = pool[i % pool.Count];
                    // Offsets are centred on the caster, 0.9 units apart: 4 wolves sit at -1.35,
                    // -0.45, 0.45 and 1.35.
                    float sideOff = (i - (s.Count - 1) * 0.5f) * 0.9f;
                    Vector3 start;
                    // With no floor found near the slot, the wolf starts at the caster.
                    if (!Decoys.OnFloor(me + side * sideOff + forward * 0.8f, 1.5f, out start)) start = me;
                    // 0.12s stagger. At the cap of 24 wolves the last waits 2.76s, well under the
                    // 100 the size encoding leaves for the delay.
                    float delay = i * 0.12f;
                    int wolfId = MayuriKit.NewId();
                    new GameObject("MOD_StarrkWolf").AddComponent<StarrkWolfRunner>()
                        .Init(this, NetworkcasterIdentity, target, start, delay, s, wolfId);
                    RpcPlayEffect((SpellEffectType)SpawnCode, start,
                        new Quaternion(wolfId, target.netId, s.Speed,
                            delay + s.Size * 100f)); // hundreds: size, remainder: delay
                }
                Plugin.Log.LogInfo($"{Label}: {s.Count} wolves after {Mathf.Min(s.Count, pool.Count)} monster(s).");
            }
            catch (Exception ex) { Plugin.Log.LogError(Label + " failed: " + ex); }
        }
        public void SvBlast(int id, Vector3 at, float radius)
        {
            RpcPlayEffect((SpellEffectType)BlastCode, at, new Quaternion(id, radius, 0, 0));
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == SpawnCode)
            {
                // rotation.w carries the size in hundreds and the delay below that.
                float speedCode = Mathf.Floor(rotation.w / 100f);
                float delay = rotation.w - speedCode * 100f;
                // Wolf id and target netId come back as floats and are rounded to whole numbers.
                Fx.StarrkWolfRun(Mathf.RoundToInt(rotation.x), position, (uint)Mathf.RoundToInt(rotation.y), rotation.z, delay, Mathf.Max(1f, speedCode) / 10f);
                return;
            }
            if (code == BlastCode)
            {
                int id = Mathf.RoundToInt(rotation.x);
                Vector3 at = position;
                float radius = rotation.y;
                Fx.StarrkWolfBlast(id, at, radius, spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    public class StarrkLobosSpell : StarrkWolvesSpell
    {
        protected override int SpawnCode => Fx.StarrkLobosRunCode;
        protected override int BlastCode => Fx.StarrkLobosBlastCode;
        protected override string Label => "Lobos";
        internal override StarrkWolfSettings Settings() => new StarrkWolfSettings
        {
            Count = Mathf.Clamp(Cfg.StarrkLobosCount.Value, 1, 12),
            Range = Mathf.Clamp(Cfg.StarrkLobosRange.Value, 3f, 100f),
            Speed = Mathf.Clamp(Cfg.StarrkLobosSpeed.Value, 2f, 40f),
            Radius = Mathf.Clamp(Cfg.StarrkLobosRadius.Value, 0.5f, 10f),
            Enemy = Mathf.Max(0, Cfg.StarrkLobosEnemyDamage.Value),
            Player = Mathf.Max(0, Cfg.StarrkLobosPlayerDamage.Value),
            Prop = Mathf.Max(0, Cfg.StarrkLobosPropDamage.Value),
            Size = 10f,
        };
    }

    public class StarrkStampedeSpell : StarrkWolvesSpell
    {
        protected override int SpawnCode => Fx.StarrkStampedeRunCode;
        protected override int BlastCode => Fx.StarrkStampedeBlastCode;
        protected override string Label => "Los Lobos";
        internal override StarrkWolfSettings Settings() => new StarrkWolfSettings
        {
            Count = Mathf.Clamp(Cfg.StarrkStampedeCount.Value, 1, 24),
            Range = Mathf.Clamp(Cfg.StarrkStampedeRange.Value, 3f, 100f),
            Speed = Mathf.Clamp(Cfg.StarrkLobosSpeed.Value * 1.2f, 2f, 40f),
            Radius = Mathf.Clamp(Cfg.StarrkStampedeRadius.Value, 0.5f, 10f),
            Enemy = Mathf.Max(0, Cfg.StarrkStampedeEnemyDamage.Value),
            Player = Mathf.Max(0, Cfg.StarrkStampedePlayerDamage.Value),
            Prop = Mathf.Max(0, Cfg.StarrkStampedePropDamage.Value),
            Size = 14f,
        };
    }

    // Server side of one wolf. After its delay the wolf moves toward its
    // target, then blasts through Combat.BlastArea and sends the blast
    // effect through the spell.
    internal class StarrkWolfRunner : MonoBehaviour
    {
        private const float MaxSeconds = 8f; // an unreachable target is abandoned rather than run forever.
        private StarrkWolvesSpell spell;
        private NetworkIdentity caster;
        private NpcBehaviour target;
        private Vector3 pos, last;
        private float startAt, endAt;
        private StarrkWolfSettings s;
        private int id;

        public void Init(StarrkWolvesSpell spell, NetworkIdentity caster, NpcBehaviour target,
            Vector3 start, float delay, StarrkWolfSettings s, int id)
        {
            this.spell = spell;
            this.caster = caster;
            this.target = target;
            // The wolf's tracked position starts half a unit above the floor point.
            pos = start + Vector3.up * 0.5f;
            startAt = Time.time + delay;
            // The 8s limit counts from the end of the delay, so a late wolf gets its full run.
            endAt = startAt + MaxSeconds;
            this.s = s;
            this.id = id;
            // Holds the last known target position. A target killed mid-run is still run to, and
            // the blast then happens at the wolf's own position.
            last = target != null ? target.CenterPosition : start;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < startAt) return;
            bool live = target != null && !target.IsKilled;
            if (live) last = target.CenterPosition;
            Vector3 dir = last - pos;
            float step = s.Speed * Time.deltaTime;
            // Arrival is within 1.1 units, or within one frame's step so a fast wolf cannot
            // overshoot.
            if (dir.magnitude <= Mathf.Max(1.1f, step) || Time.time >= endAt)
            {
                Explode(live ? last : pos);
                return;
            }
            pos += dir.normalized * step;
        }

        private void Explode(Vector3 at)
        {
            try
            {
                // The blast is a full hit. Let it land even if the target was
                // mid-knockback when the wolf arrived.
                if (target != null && !target.IsKilled) target.CollisionHitThisFrame = false;
                Combat.BlastArea(caster, at, s.Radius, s.Enemy, s.Player, s.Prop,
                    10f, 0.4f);
                if (spell != null) spell.SvBlast(id, at, s.Radius);
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Starrk wolf blast failed: " + ex.Message); }
            // Destroyed even when the blast throws, so each wolf blasts at most once.
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
