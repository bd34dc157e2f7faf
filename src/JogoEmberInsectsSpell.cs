using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Jogo's Ember Insects: living bursts of fire that head for a target
    /// and explode on contact.
    ///
    /// Each insect picks a target up front: an enemy, preferably one in
    /// sight, or a breakable prop when there is no enemy around. Without a
    /// target the bugs fly on in a fan and take the first solid surface in
    /// their path.
    ///
    /// The server flies them and does the hitting at the burst point; the
    /// clients are told where each insect started and where it burst.
    /// </summary>
    public class JogoEmberInsectsSpell : Spell
    {
        /// <summary>
        /// These values must not clash with other SpellEffectType values, including the toad
        /// spell's 8805..8807.
        /// </summary>
        private const SpellEffectType JogoEmberInsectLaunch = (SpellEffectType)Fx.JogoInsectLaunchCode;
        private const SpellEffectType JogoEmberInsectBurst = (SpellEffectType)Fx.JogoInsectBurstCode;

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
                int count = JogoInsectRunner.Begin(this, casterPawn, NetworkcasterIdentity);
                Plugin.Log.LogInfo("Ember Insects: " + count + " insect(s) released.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Ember Insects failed: " + e);
            }
        }

        public void SvLaunch(int id, Vector3 start, uint targetId, float yaw, float speed)
        {
            // Packs id, target net id, yaw and speed as floats. A float holds integers exactly
            // only up to 2^24, so larger net ids lose precision in transit.
            RpcPlayEffect(JogoEmberInsectLaunch, start,
                new Quaternion(id, targetId, yaw, speed));
        }

        /// <summary>`at` is where THIS insect burst, on the server, so every
        /// client ends the same insect at the same place.</summary>
        public void SvBurst(int id, Vector3 at)
        {
            RpcPlayEffect(JogoEmberInsectBurst, at, new Quaternion(id, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch (effectType)
            {
                case JogoEmberInsectLaunch:
                    Fx.JogoInsectLaunch(Mathf.RoundToInt(rotation.x), position, (uint)Mathf.RoundToInt(rotation.y),
                        rotation.z, rotation.w);
                    break;
                case JogoEmberInsectBurst:
                    Fx.JogoInsectBurst(Mathf.RoundToInt(rotation.x), position, spellData != null ? spellData.impactEvent : default);
                    break;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }

    /// <summary>
    /// One cast's swarm, server side. It owns the hitting, because only the
    /// server may deal damage, and it reports every burst to the clients.
    /// </summary>
    internal class JogoInsectRunner : MonoBehaviour
    {
        private class Bug
        {
            public int Id;
            public Vector3 Pos, Vel;
            public NpcBehaviour Npc;
            public NetworkPhysicsPropDestroy Prop;
            public Vector3 Dir;
            public bool HadTarget;
            public float LaunchAt;
            public bool Launched;
            public bool Done;
            public float Age;
        }

        readonly List<Bug> bugs = new List<Bug>();
        static int nextCast = 1;

        const float Turn = 28f;       // velocity change per second while homing

        JogoEmberInsectsSpell spell;
        Pawn caster;
        NetworkIdentity casterId;
        float speed;
        float life;
        float radius;
        int bursts;

        public static int Begin(JogoEmberInsectsSpell spell, Pawn caster, NetworkIdentity casterId)
        {
            int n = Mathf.Clamp(Cfg.JogoInsectsCount.Value, 1, 16);
            float reach = Mathf.Clamp(Cfg.JogoInsectsRange.Value, 3f, 80f);
            Vector3 me = caster.transform.position;
            Vector3 eye = me + Vector3.up * 1.4f;

            // Enemies first, and closest first, so the swarm splits between
            // whoever is actually closing. Those in line of sight are
            // preferred; when none are, every enemy in reach will do.
            List<NpcBehaviour> all = Combat.FindEnemies(me, reach);
            all.Sort((a, b) => (a.CenterPosition - me).sqrMagnitude
                .CompareTo((b.CenterPosition - me).sqrMagnitude));
            List<NpcBehaviour> seen = all.FindAll(
                foe => !Combat.BlockedByWall(eye, foe.CenterPosition, caster.transform, foe.transform));
            // Enemies in sight are used when there are any. Otherwise all enemies are used. Either
            // way the order stays nearest first.
            List<NpcBehaviour> foes = seen.Count > 0 ? seen : all;

            // Props only when there is nothing alive to hunt: a swarm that
            // bursts on a door while a man is standing there would waste
            // itself on furniture.
            List<NetworkPhysicsPropDestroy> props = new List<NetworkPhysicsPropDestroy>();
            if (foes.Count == 0)
            {
                foreach (Combat.Victim v in Combat.GatherSphere(casterId, me + Vector3.up, reach, false))
                    if (v.Prop != null && Combat.IsBreakable(v.Prop, false) && !props.Contains(v.Prop))
                        props.Add(v.Prop);
                props.Sort((a, b) => (a.transform.position - me).sqrMagnitude
                    .CompareTo((b.transform.position - me).sqrMagnitude));
                // No more props are kept than there are insects, so each one gets its own target.
                if (props.Count > n) props.RemoveRange(n, props.Count - n);
            }

            PokeAim.Get(caster, out _, out Vector3 aim);
            Vector3 fwd = DomainHelpers.Flat(aim);

            JogoInsectRunner r = new GameObject("MOD_JogoInsects").AddComponent<JogoInsectRunner>();
            r.spell = spell;
            r.caster = caster;
            r.casterId = casterId;
            r.speed = Mathf.Clamp(Cfg.JogoInsectsSpeed.Value, 2f, 40f);
            r.life = Mathf.Clamp(Cfg.JogoInsectsLifeSeconds.Value, 1f, 20f);
            r.radius = Mathf.Clamp(Cfg.JogoInsectsBlastRadius.Value, 0.3f, 8f);

            int id = nextCast;
            // The cast counter cycles 1..9999. The insect id is cast times 20 plus index. Up to 16
            // insects fit inside the 20 slots, so ids from different casts never overlap. Cast
            // 9999 gives ids up to 199995, which a float carries exactly.
            nextCast = nextCast % 9999 + 1;
            for (int i = 0; i < n; i++)
            {
                // Launches are staggered by 0.07 s, so 16 insects leave over about 1.05 s.
                var b = new Bug { Id = id * 20 + i, LaunchAt = Time.time + i * 0.07f };
                // Targets are dealt round-robin. With 5 insects and 2 foes, the split is 3 and 2.
                if (foes.Count > 0) b.Npc = foes[i % foes.Count];
                else if (props.Count > 0) b.Prop = props[i % props.Count];
                b.HadTarget = b.Npc != null || b.Prop != null;
                // Directions fan evenly from -35° to +35°. A single insect flies straight along
                // the aim.
                float angle = n == 1 ? 0f : Mathf.Lerp(-35f, 35f, (float)i / (n - 1));
                b.Dir = Quaternion.Euler(0f, angle, 0f) * fwd;
                r.bugs.Add(b);
            }
            return n;
        }

        // ----- simulation -----

        Vector3? TargetPoint(Bug b)
        {
            if (b.Npc != null && !b.Npc.IsKilled) return b.Npc.CenterPosition;
            if (b.Prop != null && !b.Prop.isDestroyed) return Transmute.BoundsOf(b.Prop.gameObject).center;
            return null;
        }

        void Update()
        {
            if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }

            float dt = Time.deltaTime;
            bool any = false;
            try
            {
                foreach (Bug b in bugs)
                {
                    if (b.Done) continue;
                    any = true;
                    // An unlaunched insect still counts as alive, so the runner waits for the
                    // whole swarm.
                    if (!b.Launched) { if (Time.time >= b.LaunchAt) Launch(b); continue; }
                    Step(b, dt);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Ember Insects failed: " + e);
                Destroy(gameObject);
                return;
            }
            if (!any) Destroy(gameObject);
        }

        void Launch(Bug b)
        {
            // Both hands, alternating.
            bool right = b.Id % 2 == 0;
            Vector3 start = caster != null ? Bones.Hand(caster, right) : transform.position;

            b.Pos = start;
            Vector3? at = TargetPoint(b);
            Vector3 toward = at.HasValue ? (at.Value - start).normalized : b.Dir;
            // Start already moving, upward and roughly toward the target, so
            // the swarm scatters before it homes in.
            b.Vel = (toward * 0.6f + Vector3.up * 0.5f + UnityEngine.Random.insideUnitSphere * 0.35f).normalized * speed * 0.7f;
            b.Launched = true;

            uint targetId = b.Npc != null ? b.Npc.netId : (b.Prop != null ? b.Prop.netId : 0u);
            float yaw = Mathf.Atan2(b.Dir.x, b.Dir.z) * Mathf.Rad2Deg;
            spell.SvLaunch(b.Id, start, targetId, yaw, speed);
        }

        void Step(Bug b, float dt)
        {
            b.Age += dt;

            Vector3? want = TargetPoint(b);
            // The chosen target may already be gone (killed by the wand,
            // blown up by another bug): chase whatever is left or go dumb.
            if (!want.HasValue && b.HadTarget)
            {
                // Retargeting looks only for an enemy within 10 m of the insect. A lost prop is
                // never replaced.
                b.Npc = Combat.NearestEnemy(b.Pos, 10f, false, null);
                b.Prop = null;
                b.HadTarget = b.Npc != null;
                if (b.Npc == null) b.Dir = DomainHelpers.Flat(b.Vel);
                want = TargetPoint(b);
            }
            Vector3 desired = want.HasValue
                ? (want.Value - b.Pos).normalized * speed
                : (b.Dir + Vector3.up * 0.04f).normalized * speed;
            b.Vel = Vector3.MoveTowards(b.Vel, desired, Turn * dt);

            Vector3 delta = b.Vel * dt;
            float dist = delta.magnitude;
            // The ray reaches 0.1 m past this step's movement, so fast insects cannot pass through
            // thin colliders between frames.
            if (dist > 0.0001f && FirstHit(b.Pos, delta / dist, dist + 0.1f, out Vector3 at))
            {
                Burst(b, at);
                return;
            }
            b.Pos += delta;

            // Insects burst within 0.8 m of the target, even without touching a collider.
            if (want.HasValue && (want.Value - b.Pos).sqrMagnitude < 0.8f * 0.8f)
            {
                Burst(b, b.Pos);
                return;
            }
            if (b.Age >= life) Burst(b, b.Pos);
        }

        /// <summary>
        /// What the insect flies into this step: anything solid, the caster,
        /// players and player ragdolls excluded. Creatures and props always
        /// count; other colliders only when they are not passable.
        /// </summary>
        bool FirstHit(Vector3 from, Vector3 dir, float dist, out Vector3 at)
        {
            at = from;
            RaycastHit[] hits = Physics.RaycastAll(from, dir, dist, ~0, QueryTriggerInteraction.Ignore);
            float best = float.MaxValue;
            bool got = false;
            foreach (RaycastHit h in hits)
            {
                Collider c = h.collider;
                // RaycastAll returns hits in no set order. This keeps the nearest valid hit.
                if (c == null || h.distance >= best) continue;
                if (caster != null && c.transform.IsChildOf(caster.transform)) continue;
                // No Pawn is ever a target, so players are never hit directly. They can still take
                // blast damage.
                if (c.GetComponentInParent<Pawn>() != null) continue;
                if (Combat.IsPlayerRagdoll(c)) continue;   // player parts excluded
                if (c.GetComponentInParent<NpcBehaviour>() == null
                    && c.GetComponentInParent<NetworkPhysicsPropDestroy>() == null
                    && Combat.IsPassable(c, caster != null ? caster.transform : null)) continue;
                best = h.distance;
                at = h.point - dir * 0.1f;      // explodes ON what it hit, not inside it
                got = true;
            }
            return got;
        }

        void Burst(Bug b, Vector3 at)
        {
            b.Done = true;
            bursts++;
            Combat.BlastArea(casterId, at, radius,
                Cfg.JogoInsectsEnemyDamage.Value, Cfg.JogoInsectsPlayerDamage.Value,
                Cfg.JogoInsectsPropDamage.Value, 6f, 0.3f);
            spell.SvBurst(b.Id, at);
        }

        void OnDestroy()
        {
            // A cast that ends with insects still in flight (caster dropped)
            // must not leave them frozen on screen.
            if (!NetworkServer.active || spell == null) return;
            // Bursts are sent only for insects in flight. Unlaunched ones have no client visual
            // yet.
            foreach (Bug b in bugs)
                if (b.Launched && !b.Done) spell.SvBurst(b.Id, b.Pos);
        }
    }
}
