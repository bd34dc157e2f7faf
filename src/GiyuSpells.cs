using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Spells;

namespace JujutsuWand
{
    // WAVE 12 - GIYU TOMIOKA, Hashira of Water (Demon Slayer: Kimetsu no Yaiba) - Water Breathing.
    //
    //   - FLOWING DANCE    - a sweeping auto-attack on whatever stands close in front of the caster.
    //   - WATERFALL BASIN  - a column of water landed where you aim: damage and a stun.
    //   - WHIRLPOOL        - pulls monsters and loose objects into it and chips the monsters.
    //   - WATER STEP       - speed, and it costs no stamina.
    //   - DEAD CALM        - every monster in sight is cut over and over while the caster is guarded.

    // FLOWING DANCE. While it lasts every monster, player or prop standing close in front of the caster has
    // its health knocked off, over and over, until the dance runs out or the caster stops.
    public class GiyuDanceSpell : DemonSlayerSpell
    {
        /// <summary>
        /// Matched by value in Show. Each Giyu spell uses its own code from 19401 to 19406.
        /// </summary>
        const int DanceEffect = Fx.GiyuDanceCode;

        protected override string Label { get { return "Flowing Dance"; } }

        protected override void Cast()
        {
            // This clamp and the reach clamp below match the ones in GiyuDanceRunner, so the
            // visuals last and reach as far as the damage.
            float seconds = Mathf.Clamp(Cfg.GiyuDanceSeconds.Value, 0.5f, 20f);
            new GameObject("MOD_GiyuDance").AddComponent<GiyuDanceRunner>().Init(casterPawn, NetworkcasterIdentity, seconds);
            // The payload is x = caster netId, y = seconds and z = reach. Show looks the caster up
            // again by that netId.
            Send(DanceEffect, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, Mathf.Clamp(Cfg.GiyuDanceReach.Value, 0.5f, 8f), 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != DanceEffect) return false;
            Pawn pawn = CasterNamed(data.x);
            if (pawn != null)
            {
                new GameObject("MOD_GiyuDanceFx").AddComponent<GiyuDanceFx>().Init(pawn, data.y, data.z);
            }
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // Server side of GIYU DANCE: for its life it rescans close range in front of the caster and knocks
    // health off whatever it finds. Everything stops the instant the caster does.
    internal class GiyuDanceRunner : MonoBehaviour
    {
        Pawn pawn; NetworkIdentity caster; float until; float next;

        public void Init(Pawn pawn, NetworkIdentity caster, float seconds)
        {
            // next starts at 0, so the first strike lands on the first Update.
            this.pawn = pawn; this.caster = caster; until = Time.time + seconds;
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            // The dance ends at once if the caster dies or is gone, even with time left.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // Strikes repeat every 0.3 s. The config values below are read again on every strike.
            next = Time.time + 0.3f;

            float reach = Mathf.Clamp(Cfg.GiyuDanceReach.Value, 0.5f, 8f);
            Vector3 forward = DemonSlayerKit.Flat(pawn.transform.forward);
            // The sphere sits ahead of the caster. With reach 4 the centre is 2.2 ahead and 1 up,
            // with radius 2.4, so it covers from 0.2 behind the caster to 4.6 ahead.
            Vector3 middle = pawn.transform.position + Vector3.up * 1f + forward * reach * 0.55f;
            int npcDamage = Mathf.Max(0, Cfg.GiyuDanceEnemyDamage.Value);
            int playerDamage = Mathf.Max(0, Cfg.GiyuDancePlayerDamage.Value);
            int propDamage = Mathf.Max(0, Cfg.GiyuDancePropDamage.Value);

            // The whole danger is close range, cut off by a wall between the caster and the mark.
            foreach (Combat.Victim v in Combat.GatherSphere(caster, middle, reach * 0.6f, Combat.BreakValuables))
            {
                // The line of sight is measured from 1 above the caster's feet, and the caster's
                // and the victim's own colliders are ignored.
                if (Combat.BlockedByWall(pawn.transform.position + Vector3.up, v.Point, pawn.transform, v.Root)) continue;
                Combat.Strike(v, caster, forward, npcDamage, playerDamage, propDamage, 3f);
            }
        }

        void OnDestroy() { RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop; }
    }

    // WATERFALL BASIN. Poke it where a monster or a prop is: a moment later a vertical column of water comes
    // down on the spot and knocks health off anything caught in it. Placed on the floor below the aim.
    public class GiyuBasinSpell : DemonSlayerSpell
    {
        const int BasinEffect = Fx.GiyuBasinCode;

        protected override string Label { get { return "Waterfall Basin"; } }

        protected override void Cast()
        {
            Vector3 origin, dir;
            PokeAim.Get(casterPawn, out origin, out dir);
            Combat.TargetHit target = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, dir,
                Mathf.Clamp(Cfg.GiyuBasinRange.Value, 1f, 40f), 0.7f);
            // When nothing is found, the point is pulled 0.4 back toward the caster and raised 0.3
            // before looking up to 6 down for the floor.
            Vector3 at = Combat.FloorBelow((target.Found ? target.Point : target.Point - dir * 0.4f) + Vector3.up * 0.3f, casterPawn.transform, 6f);
            float radius = Mathf.Clamp(Cfg.GiyuBasinRadius.Value, 0.5f, 8f);
            new GameObject("MOD_GiyuBasin").AddComponent<GiyuBasinRunner>().Init(NetworkcasterIdentity, at, radius);
            // The payload is x = radius and nothing else.
            Send(BasinEffect, at, new Quaternion(radius, 0f, 0f, 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != BasinEffect) return false;
            new GameObject("MOD_GiyuBasinFx").AddComponent<GiyuBasinFx>().Init(position, data.x, Impact);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // The fall: a short beat for the column to build, then one strike at whatever is in it. A monster caught in
    // it is also held for a moment.
    internal class GiyuBasinRunner : MonoBehaviour
    {
        NetworkIdentity caster; Vector3 at; float radius; float when;

        public void Init(NetworkIdentity caster, Vector3 at, float radius)
        {
            // The strike lands 0.25 s after the cast, and it lands only once.
            this.caster = caster; this.at = at; this.radius = radius; when = Time.time + 0.25f;
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < when) return;

            float stun = Mathf.Clamp(Cfg.GiyuBasinStunSeconds.Value, 0f, 20f);
            try
            {
                // The capsule runs from the floor spot to 3 above it and uses the basin radius.
                foreach (Combat.Victim v in Combat.GatherCapsule(caster, at, at + Vector3.up * 3f, radius, Combat.BreakValuables))
                {
                    // The push is mostly straight down with a 0.3 lean away from the centre. A
                    // victim at the exact centre gets a zero lean and is pushed straight down.
                    Combat.Strike(v, caster, Vector3.down + (v.Point - at).normalized * 0.3f,
                        Mathf.Max(0, Cfg.GiyuBasinEnemyDamage.Value), Mathf.Max(0, Cfg.GiyuBasinPlayerDamage.Value),
                        Mathf.Max(0, Cfg.GiyuBasinPropDamage.Value), 6f);
                    // A stun of 0 turns the hold off. Protected monsters still take the damage but
                    // are never held.
                    if (v.Npc != null && stun > 0f && !v.Npc.IsKilled && !Combat.IsProtectedNpc(v.Npc)) NpcHold.Add(v.Npc, "GiyuBasin", stun);
                }
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Waterfall Basin: the crash failed (" + e.Message + ")."); }
            // Destroy comes after the catch, so the runner is removed even if the strike throws.
            Destroy(gameObject);
        }

        void OnDestroy() { RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop; }
    }

    // WHIRLPOOL. A swirl of water held in a spot that pulls monsters into it and chips at them while they are
    // in it. Placed like the Basin, on whatever you poke.
    public class GiyuWhirlpoolSpell : DemonSlayerSpell
    {
        const int WhirlpoolEffect = Fx.GiyuWhirlpoolCode;

        protected override string Label { get { return "Whirlpool"; } }

        protected override void Cast()
        {
            Vector3 origin, dir;
            PokeAim.Get(casterPawn, out origin, out dir);
            Combat.TargetHit target = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, dir,
                Mathf.Clamp(Cfg.GiyuWhirlpoolRange.Value, 2f, 60f), 0.6f);
            // This is the same placement as the Basin, but it steps 0.5 back and searches up to 8
            // down.
            Vector3 at = Combat.FloorBelow((target.Found ? target.Point : target.Point - dir * 0.5f) + Vector3.up * 0.3f, casterPawn.transform, 8f);
            float radius = Mathf.Clamp(Cfg.GiyuWhirlpoolRadius.Value, 1f, 20f);
            float seconds = Mathf.Clamp(Cfg.GiyuWhirlpoolSeconds.Value, 0.5f, 60f);
            new GameObject("MOD_GiyuWhirlpool").AddComponent<GiyuWhirlpoolRunner>().Init(NetworkcasterIdentity, at, radius, seconds);
            // The payload is x = radius and y = seconds.
            Send(WhirlpoolEffect, at, new Quaternion(radius, seconds, 0f, 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != WhirlpoolEffect) return false;
            new GameObject("MOD_GiyuWhirlpoolFx").AddComponent<GiyuWhirlpoolFx>().Init(position, data.x, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // The pull: monsters near the middle are held and chipped once a second; those further out are swept
    // in on a spiral, harder the closer they are. Loose bodies are swirled in too.
    internal class GiyuWhirlpoolRunner : MonoBehaviour
    {
        const string HoldKey = "GiyuWhirlpool";

        NetworkIdentity caster; Vector3 center; float radius; float until; float next; float nextHurt;

        public void Init(NetworkIdentity caster, Vector3 center, float radius, float seconds)
        {
            // The centre is raised 0.6 off the floor, and both the pull and the distances are
            // measured from that raised point.
            this.caster = caster; this.center = center + Vector3.up * 0.6f; this.radius = radius; until = Time.time + seconds;
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            if (!NetworkServer.active || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // The pull is applied every 0.2 s. nextHurt starts at 0, so the first scan also chips.
            next = Time.time + 0.2f;

            float pull = Mathf.Clamp(Cfg.GiyuWhirlpoolPull.Value, 0f, 60f);
            bool hurt = Time.time >= nextHurt; if (hurt) nextHurt = Time.time + 1f;   // the chip is once a second

            foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
            {
                if (npc == null || npc.IsKilled || Combat.IsFriendlyNpc(npc)) continue;
                // Distance is measured flat, so height never changes which zone a monster falls
                // in.
                Vector3 toward = center - npc.CenterPosition; toward.y = 0f;
                float distance = toward.magnitude;
                if (distance < 1.4f)
                {
                    // Monsters within 1.4 get a 0.5 s hold, renewed every 0.2 s scan, so they stay
                    // held while they remain inside.
                    if (!Combat.IsProtectedNpc(npc)) NpcHold.Add(npc, HoldKey, 0.5f);
                    // The chip uses the raw config value. A zero or negative value means no chip.
                    if (hurt && Cfg.GiyuWhirlpoolDamagePerSecond.Value > 0) npc.OnHit(Cfg.GiyuWhirlpoolDamagePerSecond.Value, Vector3.up, false, caster);
                    continue;
                }
                // A wall between the middle of the whirlpool and the monster keeps it out of the pull.
                if (Combat.BlockedByWall(center, npc.CenterPosition, null, npc.transform)) continue;
                Vector3 swirl = Vector3.Cross(Vector3.up, toward.normalized);
                // The direction is inward plus 0.6 of the sideways swirl, then normalized.
                // Strength runs from 1.5 times pull near the middle down to 0.6 times at the edge.
                // With pull 20, radius 10 and distance 5, the factor is 1.05, giving 21. Lerp
                // clamps, so anything beyond the radius gets 0.6.
                npc.AddForce((toward.normalized + swirl * 0.6f).normalized * pull * Mathf.Lerp(1.5f, 0.6f, distance / radius));
            }

            // Anything loose that can move is swirled in too.
            foreach (Combat.Victim v in Combat.GatherSphere(caster, center, radius, false))
            {
                // Kinematic bodies are skipped because they ignore forces.
                if (v.Body == null || v.Body.isKinematic) continue;
                // Bodies within about 0.71 of the centre (squared distance under 0.5) get no push.
                Vector3 toward = center - v.Body.worldCenterOfMass; if (toward.sqrMagnitude < 0.5f) continue;
                Vector3 side = Vector3.Cross(Vector3.up, toward.normalized);
                // This is an impulse every 0.2 s at half the pull, run through the game's mass
                // clamp, with a stronger sideways share (0.8) than the monsters get.
                v.Body.AddForce((toward.normalized + side * 0.8f).normalized * GameManager.GetMassClampedForce(pull * 0.5f, v.Body.mass), ForceMode.Impulse);
            }
        }

        void OnDestroy() { RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop; }
    }

    // WATER STEP. A burst of quickness that costs nothing: movement speed comes from SpeedBoost and the
    // stamina drain is switched off for the same span. Both are applied on the caster's own machine only.
    public class GiyuStepSpell : DemonSlayerSpell
    {
        const int StepEffect = Fx.GiyuStepCode;

        protected override string Label { get { return "Water Step"; } }

        protected override void Cast()
        {
            // Seconds are held to 1-600 and the speed factor to 1-4. The payload is x = caster
            // netId, y = seconds and z = speed.
            float seconds = Mathf.Clamp(Cfg.GiyuStepSeconds.Value, 1f, 600f);
            Send(StepEffect, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, Mathf.Clamp(Cfg.GiyuStepSpeed.Value, 1f, 4f), 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != StepEffect) return false;
            Pawn pawn = CasterNamed(data.x);
            // Returns true because the code belongs to this spell, even when there is nothing to
            // show.
            if (pawn == null) return true;
            // Only the caster's own machine applies speed and stamina. Other clients just show the
            // effect.
            if (pawn.isLocalPlayer)
            {
                SpeedBoost.Apply(pawn, "GiyuStep", data.z, data.y);
                StaminaBoost.Apply(pawn, data.y, "GiyuStep");
            }
            new GameObject("MOD_GiyuStepFx").AddComponent<GiyuStepFx>().Init(pawn, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // DEAD CALM. For its span the caster is guarded, and every monster in sight within reach is cut at a
    // steady pace, each cut shown as a water arc.
    public class GiyuCalmSpell : DemonSlayerSpell
    {
        const int CalmEffect = Fx.GiyuCalmCode;
        const int CalmCutEffect = Fx.GiyuCalmCutCode;

        protected override string Label { get { return "Dead Calm"; } }

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.GiyuCalmSeconds.Value, 0.5f, 60f);
            // The guard is added on the server for the same span the runner lasts.
            DemonSlayerGuard.Add(casterPawn, "GiyuCalm", seconds, 0f, null);
            new GameObject("MOD_GiyuCalm").AddComponent<GiyuCalmRunner>().Init(this, casterPawn, seconds);
            Send(CalmEffect, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, Mathf.Clamp(Cfg.GiyuCalmReach.Value, 0.5f, 10f), 0f));
        }

        /// <summary>
        /// The xyz of the quaternion carry the point the cut comes from, and w is unused.
        /// </summary>
        internal void Cut(Vector3 at, Vector3 from) { Send(CalmCutEffect, at, new Quaternion(from.x, from.y, from.z, 0f)); }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code == CalmCutEffect)
            {
                Vector3 from = new Vector3(data.x, data.y, data.z);
                Vector3 toward = position - from;
                // The arc faces back toward the source point, falling back to forward when the two
                // points coincide. The random spin is picked on each client, so the arcs differ
                // between players.
                DemonSlayerArc.Play(position, toward.sqrMagnitude > 0.0001f ? -toward.normalized : Vector3.forward, Random.onUnitSphere, 0.9f, 120f,
                    GiyuFx.Water, GiyuFx.Foam, 0.18f, 0.25f);
                Fx.PlaySound(Impact, position);
                return true;
            }
            if (code != CalmEffect) return false;
            Pawn pawn = CasterNamed(data.x);
            if (pawn != null) { new GameObject("MOD_GiyuCalmFx").AddComponent<GiyuCalmFx>().Init(pawn, data.y, data.z); }
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // Rescans every tenth of a second for the whole span so a monster walking INTO sight is cut too; each
    // monster is cut at most once per configured interval.
    internal class GiyuCalmRunner : MonoBehaviour
    {
        GiyuCalmSpell spell; Pawn pawn; float until; float scan;
        readonly Dictionary<NpcBehaviour, float> nextCut = new Dictionary<NpcBehaviour, float>();

        public void Init(GiyuCalmSpell spell, Pawn pawn, float seconds)
        {
            this.spell = spell; this.pawn = pawn; until = Time.time + seconds;
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < scan) return;
            // Rescanning every 0.1 s is separate from the per-monster cooldown below.
            scan = Time.time + 0.1f;

            float reach = Mathf.Clamp(Cfg.GiyuCalmReach.Value, 0.5f, 10f);
            float every = Mathf.Clamp(Cfg.GiyuCalmCutEvery.Value, 0.1f, 5f);
            Vector3 middle = pawn.transform.position + Vector3.up * 1f;
            foreach (NpcBehaviour npc in DemonSlayerShared.MonstersInSight(middle, reach, pawn.transform))
            {
                // With a 0.5 s interval over 3 s, one monster that stays in sight is cut at about
                // 0, 0.5, 1, 1.5, 2 and 2.5, which is six cuts.
                float next; if (nextCut.TryGetValue(npc, out next) && Time.time < next) continue;
                nextCut[npc] = Time.time + every;
                // The knock-back is flat, pointing from the caster to the monster.
                Combat.HitNpc(npc, Mathf.Max(0, Cfg.GiyuCalmCutDamage.Value), DemonSlayerKit.Flat(npc.transform.position - pawn.transform.position), 4f, pawn.netIdentity);
                // The spell may be gone before the runner is. Damage still lands without the arc.
                if (spell != null) spell.Cut(npc.CenterPosition, middle);
            }
        }

        void OnDestroy() { RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop; }
    }
}
