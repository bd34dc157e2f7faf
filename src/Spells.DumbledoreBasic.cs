/*
 * Casts three spells on NoelleSpell: Cast does the gameplay, and Show draws effects from a code, a
 * position and a Quaternion used as four floats. Water Shield puts a guard on the caster, then
 * bursts around them after the same number of seconds. Fawkes picks the nearest living player who
 * is not an AI follower, or else a random reachable navmesh spot. It burns the spot the caster
 * leaves, teleports, and burns the landing spot a moment later. Elder Wand starts a runner that
 * hits the nearest enemy from a floating point beside the caster at an interval. For each hit it
 * asks the spell to send a bolt effect, and clients recompute the wand point from the caster's
 * transform and time. Runners end on round start or end, caster death, or timeout.
 */
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>Water Shield. A sphere of water guards you, then bursts outward.</summary>
    public class DumbledoreWaterShieldSpell : NoelleSpell
    {
        /// <summary>
        /// Shown when the guard begins; BurstEffect is shown when the delayed burst fires.
        /// </summary>
        const int ShieldEffect = Fx.DumbledoreWaterShieldCode;
        const int BurstEffect = Fx.DumbledoreWaterBurstCode;

        protected override string Label { get { return "Water Shield"; } }

        protected override void Cast()
        {
            // Duration is held to 0.5 to 30 seconds and serves both as the guard length and as the
            // burst delay.
            float seconds = Mathf.Clamp(Cfg.DumbledoreWaterShieldSeconds.Value, 0.5f, 30f);
            // The pawn and identity are copied into locals so the delayed burst uses the ones from
            // cast time.
            var caster = casterPawn;
            var id = NetworkcasterIdentity;

            NoelleGuard.Add(caster, "DumbledoreWaterShield", seconds, 0, null);
            Send(ShieldEffect, caster.transform.position, new Quaternion(caster.netId, seconds, 0, 0));

            // Runs after the same seconds given to the guard, so the burst comes at the guard's
            // end.
            TanjiroLater.Run(seconds, delegate
            {
                // No burst if the caster is gone or dead, or this spell object has been destroyed.
                if (caster == null || caster.IsDead || this == null) return;
                // Radius and the other burst settings are read when the burst fires, not at cast
                // time.
                float r = Mathf.Clamp(Cfg.DumbledoreWaterShieldBurstRadius.Value, 1f, 20f);
                Vector3 c = caster.transform.position + Vector3.up;
                // Prop damage is fixed at 30, and force is held to 0 to 80; the count of things
                // hit is only logged.
                int hit = Combat.BlastArea(id, c, r,
                    Mathf.Max(0, Cfg.DumbledoreWaterShieldBurstDamage.Value),
                    Mathf.Max(0, Cfg.DumbledoreWaterShieldBurstPlayerDamage.Value),
                    30,
                    Mathf.Clamp(Cfg.DumbledoreWaterShieldBurstForce.Value, 0f, 80f), 0.35f);
                // The burst effect only needs its radius in x; it is drawn at the burst centre
                // with no caster lookup.
                Send(BurstEffect, c, new Quaternion(r, 0, 0, 0));
                Plugin.Log.LogInfo(string.Format("Water Shield burst hit {0} thing(s).", hit));
            });
            Plugin.Log.LogInfo(string.Format("Water Shield for {0:0.#}s.", seconds));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code == ShieldEffect)
            {
                var p = CasterNamed(data.x);
                // The sphere is parented to the caster found by netId; if the lookup fails, only
                // the sound plays.
                if (p != null) new GameObject("MOD_DumbledoreWaterSphere").AddComponent<DumbledoreWaterSphereFx>().Init(p.transform, data.y);
                Fx.PlaySound(CastSound, position);
                return true;
            }
            if (code == BurstEffect)
            {
                new GameObject("MOD_DumbledoreWaterBurst").AddComponent<DumbledoreWaterBurstFx>().Init(position, data.x);
                Fx.PlaySound(Impact, position);
                return true;
            }
            return false;
        }
    }

    /// <summary>Fawkes. You vanish in flame to the nearest teammate, or a random safe spot, with fire where you left and where you land.</summary>
    public class DumbledoreFawkesSpell : NoelleSpell
    {
        const int FawkesEffect = Fx.DumbledoreFawkesCode;

        protected override string Label { get { return "Fawkes"; } }

        protected override void Cast()
        {
            var caster = casterPawn;
            var origin = caster.transform.position;

            // Squared distances pick the same nearest player as real distances, without square
            // roots.
            YAPYAP.Pawn mate = null;
            float best = float.MaxValue;
            foreach (var p in ShadowHelpers.Players())
            {
                // Skips the caster, dead players and any pawn carrying a PawnAIFollower component.
                if (p == null || p == caster || p.IsDead || p.GetComponent<YAPYAP.PawnAIFollower>() != null) continue;
                float d = (p.transform.position - origin).sqrMagnitude;
                if (d < best) { best = d; mate = p; }
            }

            Vector3 dest;
            if (mate != null)
            {
                // Behind the teammate, so there is room to land.
                var behind = -NoelleKit.Flat(mate.transform.forward);
                // Tries 1.5 units behind the teammate, then the teammate's own spot, then their
                // raw position if neither is found on the floor.
                if (!Decoys.OnFloor(mate.transform.position + behind * 1.5f, 2f, out dest)
                    && !Decoys.OnFloor(mate.transform.position, 2f, out dest)) dest = mate.transform.position;
            }
            else if (!RandomSpot(origin, out dest))
            {
                Refund("there's nowhere safe to fly to");
                return;
            }

            // Fire where the caster stood; players take none of it.
            float r = Mathf.Clamp(Cfg.DumbledoreFawkesFireRadius.Value, 0f, 10f);
            int dmg = Mathf.Max(0, Cfg.DumbledoreFawkesFireDamage.Value);
            // Player damage is passed as 0, so only monsters and props (20) take damage.
            if (r > 0f) Combat.BlastArea(NetworkcasterIdentity, origin + Vector3.up, r, dmg, 0, 20, 10f, 0.4f);

            // Teleports after the origin blast so that blast is centred where the caster stood.
            caster.SvTeleport(dest, false, true);
            if (r > 0f)
            {
                var id = NetworkcasterIdentity;
                // The identity is captured for the landing blast, which fires 0.15 seconds after
                // the teleport.
                TanjiroLater.Run(0.15f, delegate { Combat.BlastArea(id, dest + Vector3.up, r, dmg, 0, 20, 10f, 0.4f); });
            }

            // The destination rides in xyz and the caster's netId in w; Show uses only the two
            // points.
            Send(FawkesEffect, origin, new Quaternion(dest.x, dest.y, dest.z, caster.netId));
            Plugin.Log.LogInfo(mate != null ? "Fawkes: flew to " + mate.PlayerName + "." : "Fawkes: no teammate, flew to a random safe spot.");
        }

        static bool RandomSpot(Vector3 from, out Vector3 spot)
        {
            // Search radius is held to 5 to 200 units around the caster.
            float range = Mathf.Clamp(Cfg.DumbledoreFawkesRandomRange.Value, 5f, 200f);
            // At most 16 attempts; if all fail, the spot is left at the start and false is
            // returned.
            for (int i = 0; i < 16; i++)
            {
                // insideUnitCircle × range gives a flat offset; with range 30 the point is
                // anywhere within 30 units on x and z.
                var c = Random.insideUnitCircle * range;
                UnityEngine.AI.NavMeshHit h;
                if (!UnityEngine.AI.NavMesh.SamplePosition(from + new Vector3(c.x, 0, c.y), out h, 6f, UnityEngine.AI.NavMesh.AllAreas)) continue;
                // 25 is 5 squared, so spots nearer than 5 units are rejected.
                if ((h.position - from).sqrMagnitude < 25f) continue;
                if (Combat.LockedDoorBetween(from, h.position)) continue;
                // A spot also needs no locked door in between and a path from the start.
                if (TanjiroShared.Path(from, h.position) == null) continue;
                spot = h.position;
                return true;
            }
            spot = from;
            return false;
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != FawkesEffect) return false;
            // Rebuilds the landing point from xyz, where the flame effect travels to.
            var to = new Vector3(data.x, data.y, data.z);
            new GameObject("MOD_DumbledoreFawkes").AddComponent<DumbledoreFawkesFx>().Init(position, to);
            Fx.PlaySound(CastSound, position);
            Fx.PlaySound(Impact, to);
            return true;
        }
    }

    /// <summary>Elder Wand. A wand floats beside you for a while and fires bolts at the nearest monster.</summary>
    public class DumbledoreElderWandSpell : NoelleSpell
    {
        const int WandEffect = Fx.DumbledoreElderWandCode;
        const int BoltEffect = Fx.DumbledoreElderBoltCode;

        protected override string Label { get { return "Elder Wand"; } }

        protected override void Cast()
        {
            // Duration is held to 3 to 300 seconds.
            float seconds = Mathf.Clamp(Cfg.DumbledoreElderWandSeconds.Value, 3f, 300f);
            DumbledoreElderRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds);
            Send(WandEffect, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds, 0, 0));
            Plugin.Log.LogInfo(string.Format("Elder Wand fights beside you for {0:0}s.", seconds));
        }

        /// <summary>From the wand's point, not the caster's centre, so the bolts leave the right place.</summary>
        internal void Bolt(Vector3 from, Vector3 to, uint casterId)
        {
            // The bolt's target is the effect position, its start goes in xyz, and the caster
            // netId goes in w.
            Send(BoltEffect, to, new Quaternion(from.x, from.y, from.z, casterId));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code == WandEffect)
            {
                var p = CasterNamed(data.x);
                if (p != null) new GameObject("MOD_DumbledoreElderWand").AddComponent<DumbledoreElderWandFx>().Init(p, data.y);
                Fx.PlaySound(CastSound, position);
                return true;
            }
            if (code == BoltEffect)
            {
                // Clients prefer the wand point computed from the caster's current transform. The
                // server-sent start is used only when the caster is not found.
                var who = CasterNamed(data.w);
                Vector3 start = who != null
                    ? DumbledoreElderRunner.WandPoint(who.transform, Time.time)
                    : new Vector3(data.x, data.y, data.z);
                DumbledoreElderBoltFx.Show(start, position);
                Fx.PlaySound(Impact, position);
                return true;
            }
            return false;
        }
    }

    /// <summary>Fires the wand's bolts until its time runs out.</summary>
    internal class DumbledoreElderRunner : MonoBehaviour
    {
        DumbledoreElderWandSpell spell;
        YAPYAP.Pawn caster;
        NetworkIdentity casterId;
        /// <summary>
        /// Absolute end time; next is the earliest time of the next shot.
        /// </summary>
        float until;
        float next;

        /// <summary>Out at the wand, which is where the bolts and the effect start from.</summary>
        public static Vector3 WandPoint(Transform caster, float time)
        {
            // Cross(up, flat forward) points to the caster's right. Facing +z, it is +x.
            var right = Vector3.Cross(Vector3.up, NoelleKit.Flat(caster.forward));
            // For a caster at the origin facing +z at time 0, the point is (-0.75, 2, 0.3): left,
            // above and a little ahead. The height bobs ±0.12 at 2.2 radians per second.
            return caster.position + Vector3.up * (2f + Mathf.Sin(time * 2.2f) * 0.12f) - right * 0.75f + NoelleKit.Flat(caster.forward) * 0.3f;
        }

        public static void Begin(DumbledoreElderWandSpell spell, YAPYAP.Pawn caster, NetworkIdentity id, float seconds)
        {
            var r = new GameObject("MOD_DumbledoreElderRun").AddComponent<DumbledoreElderRunner>();
            r.spell = spell;
            r.caster = caster;
            r.casterId = id;
            r.until = Time.time + seconds;
            // The first bolt waits 0.8 seconds after the cast.
            r.next = Time.time + 0.8f;
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            // The runner ends on server loss, a missing or dead caster, a destroyed spell or
            // timeout. Each check guards an object used below.
            if (!NetworkServer.active || caster == null || caster.IsDead || spell == null || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            // The next shot is scheduled before the target search, so a shot with no target still
            // waits a full interval of 0.2 to 10 seconds.
            next = Time.time + Mathf.Clamp(Cfg.DumbledoreElderWandFireEvery.Value, 0.2f, 10f);

            Vector3 from = WandPoint(caster.transform, Time.time);
            float range = Mathf.Clamp(Cfg.DumbledoreElderWandRange.Value, 2f, 80f);
            var npc = Combat.NearestEnemy(from, range, true, caster.transform);
            // Player-controlled NPCs are left alone, and no bolt is shown.
            if (npc == null || Combat.IsPlayerControlled(npc)) return;

            Vector3 to = npc.CenterPosition;
            // Damage is clamped at zero and pushes along the line from the wand to the target's
            // centre with force 8.
            Combat.HitNpc(npc, Mathf.Max(0, Cfg.DumbledoreElderWandDamage.Value), (to - from).normalized,
                8f, casterId);
            // Passes the same point used for the hit, so the server-sent start matches the damage
            // line.
            spell.Bolt(from, to, caster.netId);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            // Releases the static round events held since Begin.
            RoundEvents.Ended -= Stop;
        }
    }
}
