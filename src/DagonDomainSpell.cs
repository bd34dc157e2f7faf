using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Beach domain: opens a circular beach on the floor under the caster for a configurable time and
    /// radius. Once a second, sharks strike every monster on it, every other living player on it (only
    /// with friendly fire on) and up to three breakable objects on it. The caster himself is never hit.
    /// </summary>
    public class DagonDomainSpell : Spell
    {
        private const int DomainOutFx = Fx.DagonDomainCode;
        private const int DomainStrikeFx = Fx.DagonDomainStrikeCode;
        private const int DomainEndFx = Fx.DagonDomainEndCode;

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
                // Duration 3..60 s and radius 4..40 m whatever the config holds.
                float duration = Mathf.Clamp(Cfg.DagonDomainDuration.Value, 3f, 60f);
                float radius = Mathf.Clamp(Cfg.DagonDomainRadius.Value, 4f, 40f);
                // The beach lies on the floor under the caster.
                Vector3 at = Combat.FloorBelow(casterPawn.transform.position + Vector3.up * 0.3f, casterPawn.transform, 3f);
                new GameObject("MOD_DagonDomain").AddComponent<DagonDomainRunner>()
                    .Init(this, casterPawn, NetworkcasterIdentity, at, radius, duration);
                // x carries the radius and y the duration for clients to draw the beach.
                RpcPlayEffect((SpellEffectType)DomainOutFx, at, new Quaternion(radius, duration, 0f, 0f));
                Plugin.Log.LogInfo($"Horizon of the Captivating Skandha: {radius:0}m for {duration:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Horizon of the Captivating Skandha failed: " + e); }
        }

        /// <summary>One shark hit: <paramref name="kind"/> 0 on a monster, 1 on a breakable object,
        /// 2 on a player.</summary>
        public void SvStrike(Vector3 at, uint targetId, int kind)
        {
            // z is a random salt from 0 to 999 so clients can vary each strike effect.
            RpcPlayEffect((SpellEffectType)DomainStrikeFx, at, new Quaternion(targetId, kind, UnityEngine.Random.Range(0, 1000), 0f));
        }

        public void SvEnd(Vector3 center)
        {
            RpcPlayEffect((SpellEffectType)DomainEndFx, center, Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == (SpellEffectType)DomainOutFx)
            {
                Fx.DagonBeach(this, position, rotation.x, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.customEvent : default, position);
                return;
            }
            if (effectType == (SpellEffectType)DomainStrikeFx)
            {
                Vector3 at = position;
                int target = Mathf.RoundToInt(rotation.x);
                int kind = Mathf.RoundToInt(rotation.y);
                int salt = Mathf.RoundToInt(rotation.z);
                EventReference impact = spellData != null ? spellData.impactEvent : default;
                Fx.DagonStrike(at, (uint)target, kind, salt, impact);
                return;
            }
            if (effectType == (SpellEffectType)DomainEndFx) { Fx.DagonBeachEnd(this); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// The beach itself (server only): a strike wave every second while the caster is alive and the
    /// time is not up. Monsters are pushed and hit (every Nth hit on the same monster stuns), other
    /// players are hit with friendly fire on, and up to three breakable objects on the beach are
    /// damaged. The beach ends when the caster dies or leaves, or the time runs out.
    /// </summary>
    internal class DagonDomainRunner : MonoBehaviour
    {
        /// <summary>
        /// The first wave comes at 1.2 s, then every second: a 5 s beach gives waves at 1.2, 2.2,
        /// 3.2 and 4.2.
        /// </summary>
        private const float FirstWave = 1.2f;   // sharks have to surface before they can strike
        private const float Interval = 1f;
        /// <summary>
        /// Counts the strikes of all kinds in one wave; past 12, hits still land but no effect is
        /// sent.
        /// </summary>
        private const int MaxShown = 12;        // strikes per wave a client actually plays — hits always count

        private DagonDomainSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private Vector3 center;
        private float radius;
        private float duration;
        private float t;
        private float nextWave = FirstWave;
        private int waves;
        private int strikes;
        private bool ended;
        private readonly Dictionary<NpcBehaviour, int> hitsOn = new Dictionary<NpcBehaviour, int>();
        private readonly List<NetworkPhysicsPropDestroy> props = new List<NetworkPhysicsPropDestroy>();

        public void Init(DagonDomainSpell spell, Pawn caster, NetworkIdentity casterId, Vector3 center, float radius, float duration)
        {
            this.spell = spell;
            this.caster = caster;
            this.casterId = casterId;
            this.center = center;
            this.radius = radius;
            this.duration = duration;
        }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // Ends on the first frame the spell, caster or time is gone; End is safe to call more
            // than once.
            if (spell == null || caster == null || caster.IsDead || t >= duration) { End(); return; }
            if (t < nextWave) return;
            // nextWave grows by a fixed step, not from the current time, so a long frame does not
            // shift later waves.
            nextWave += Interval;
            try { Wave(); }
            catch (Exception e) { Plugin.Log.LogError("Horizon of the Captivating Skandha wave failed: " + e); End(); }
        }

        /// <summary>On the beach: inside the horizontal circle and from 3 m below to 6 m above its
        /// centre.</summary>
        private bool OnBeach(Vector3 p)
        {
            Vector3 d = p - center;
            float dy = d.y;
            d.y = 0f;
            // Height limit is a box of 3 m below to 6 m above; the search sphere radius + 6 covers
            // the corners of that cylinder.
            return d.sqrMagnitude <= radius * radius && dy > -3f && dy < 6f;
        }

        private void Wave()
        {
            waves++;
            int shown = 0;
            int dmg = Mathf.Max(0, Cfg.DagonDomainDamage.Value);
            // Zero turns stun off; with 3, every third hit on the same monster stuns.
            int every = Mathf.Max(0, Cfg.DagonDomainStunEvery.Value);

            // Monsters on the beach.
            foreach (NpcBehaviour npc in Combat.FindEnemies(center + Vector3.up, radius + 6f))
            {
                if (npc == null || npc.IsKilled || !OnBeach(npc.transform.position)) continue;
                // The count is per monster for the whole beach, not per wave, so stuns come on hit
                // 3, 6, 9 and so on.
                int hits = hitsOn.TryGetValue(npc, out int had) ? had + 1 : 1;
                hitsOn[npc] = hits;
                Vector3 push = DomainHelpers.Flat(npc.transform.position - center);
                npc.AddForce(push * 2f);
                // Damage 0 still calls OnHit, so the push and stun still apply.
                npc.OnHit(dmg, push, every > 0 && hits % every == 0, casterId);
                npc.CollisionHitThisFrame = true;
                strikes++;
                if (shown++ < MaxShown) spell.SvStrike(npc.CenterPosition, npc.netId, 0);
            }

            // Other living players on the beach (only with friendly fire on).
            int dmgP = Mathf.Max(0, Cfg.DagonDomainPlayerDamage.Value);
            if (Cfg.FriendlyFire.Value && dmgP > 0)
                foreach (Pawn other in ShadowHelpers.Players())
                {
                    if (other == null || other == caster || other.IsDead || other.Hurtbox == null) continue;
                    if (!OnBeach(other.transform.position)) continue;
                    Combat.HitPlayer(other.Hurtbox, dmgP, 2f, DomainHelpers.Flat(other.transform.position - center), casterId, false);
                    strikes++;
                    if (shown++ < MaxShown) spell.SvStrike(other.transform.position + Vector3.up * 0.5f, other.netId, 2);
                }

            // Up to three random breakable objects on the beach.
            int dmgO = Mathf.Max(0, Cfg.DagonDomainPropDamage.Value);
            // With object damage off, the wave ends here, after monsters and players.
            if (dmgO <= 0) return;
            props.Clear();
            foreach (Combat.Victim v in Combat.GatherSphere(casterId, center + Vector3.up, radius + 6f, false))
                if (v.Prop != null && OnBeach(v.Point) && Combat.IsBreakable(v.Prop, false) && !props.Contains(v.Prop)) props.Add(v.Prop);
            for (int k = 0; k < 3 && props.Count > 0; k++)
            {
                int i = UnityEngine.Random.Range(0, props.Count);
                NetworkPhysicsPropDestroy prop = props[i];
                // Removing the drawn object means no object is struck twice in one wave.
                props.RemoveAt(i);
                if (prop == null) continue;
                Vector3 at = Transmute.BoundsOf(prop.gameObject).center;
                Combat.DamageProp(prop, dmgO, DomainHelpers.Flat(at - center) * 2f, casterId);
                strikes++;
                // Objects pass netId 0, so clients place the effect by position only.
                if (shown++ < MaxShown) spell.SvStrike(at, 0u, 1);
            }
        }

        private void End()
        {
            if (!ended)
            {
                ended = true;
                try { if (spell != null) spell.SvEnd(center); } catch (Exception) { }
                Plugin.Log.LogInfo($"Horizon of the Captivating Skandha ended: {waves} wave(s), {strikes} hit(s).");
            }
            Destroy(gameObject);
        }
    }
}
