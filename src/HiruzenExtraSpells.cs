/*
 * Adds two server-driven spells and one inherited spell. The dragon spell aims from the caster and
 * picks an end point with a monster cast. It then hands the flight to a short-lived runner object,
 * which burns things along the path every 0.08 seconds and finishes with an area blast. Clients
 * draw the dragon from one RPC whose quaternion carries the start point and flight time. The Enma
 * spell toggles a per-pawn staff runner kept in a static table: the first cast creates it, and a
 * recast while it lives ends it. The runner turns fire presses into swings after the staff forms
 * and reports summon, swing, extend and end to clients through the spell's RPC.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Instant-cast spell whose work happens only on the server in OnSpellActivate; other machines
    /// only replay the effect it sends.
    /// </summary>
    public class HiruzenDragonSpell : YAPYAP.Spell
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
            // Falls back to the shared data store when no spell data was assigned, and does so
            // before base.Awake runs so the data is already in place.
            if (this.spellData == null)
            {
                this.spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Damage and spawning are server-only; clients, and a cast with no caster pawn, stop
            // after the base activation.
            if (!NetworkServer.active || this.casterPawn == null)
            {
                return;
            }
            try
            {
                Vector3 origin;
                Vector3 direction;
                PokeAim.Get(this.casterPawn, out origin, out direction);

                NetworkIdentity caster = this.NetworkcasterIdentity;
                // Pawn height scale, held to 0.2–3, scales the start offset. Example: scale 1 puts
                // the start 0.3 ahead along the aim and 0.2 below the aim origin; scale 2 doubles
                // both.
                float size = Mathf.Clamp(this.casterPawn.transform.lossyScale.y, 0.2f, 3f);
                Vector3 start = origin + direction * 0.3f * size - Vector3.up * 0.2f * size;

                float range = Mathf.Clamp(Cfg.HiruzenDragonRange.Value, 3f, 80f);
                // The cast runs from the aim origin, not from start, and range is held to 3–80
                // whatever the config says.
                Combat.TargetHit hit = Combat.CastForMonster(caster, base.netIdentity, origin, direction, range, 0.6f);
                Vector3 end = hit.Point;
                // When no monster was hit, the end is pulled back 0.25 along the aim, so the blast
                // centre sits just short of the point the cast stopped at.
                if (hit.Npc == null)
                {
                    end -= direction * 0.25f;
                }

                // Flight time is distance over speed (speed held to 3–60), then held to 0.15–6 s.
                // Example: 20 m at speed 10 gives 2 s; 100 m at speed 3 gives about 33 s, cut to
                // 6.
                float travel = Mathf.Clamp(Vector3.Distance(start, end) / Mathf.Clamp(Cfg.HiruzenDragonSpeed.Value, 3f, 60f), 0.15f, 6f);

                // The runner gets an object of its own, which it destroys when the flight ends or
                // fails.
                GameObject burner = new GameObject("MOD_HiruzenDragon");
                HiruzenDragonRunner runner = burner.AddComponent<HiruzenDragonRunner>();
                runner.Init(caster, start, end, travel);

                // The quaternion is not a rotation here. Its x, y and z carry the start point and
                // w carries the flight time; the handler below unpacks them in that order, and
                // position is the end point.
                this.RpcPlayEffect((SpellEffectType)Fx.HiruzenDragonCode, end, new Quaternion(start.x, start.y, start.z, travel));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Dragon Flame Bullet failed: " + e);
            }
        }

        /// <summary>
        /// Runs on each machine that receives the RPC. Only the dragon code is handled here; every
        /// other effect type goes to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == (SpellEffectType)Fx.HiruzenDragonCode)
            {
                Vector3 start = new Vector3(rotation.x, rotation.y, rotation.z);
                Pawn casterPawn = null;
                // The pawn comes from the synced caster identity and stays null when that identity
                // is unset; null is then passed on to the effect.
                if (this.NetworkcasterIdentity != null)
                {
                    casterPawn = this.NetworkcasterIdentity.GetComponent<Pawn>();
                }
                EventReference sound;
                if ((UnityEngine.Object)this.spellData != (UnityEngine.Object)null)
                {
                    sound = this.spellData.impactEvent;
                }
                else
                {
                    sound = default(EventReference);
                }
                Fx.HiruzenFireDragon(casterPawn, start, position, rotation.w, sound);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server side of the dragon: moves its head from the caster to the target, burning what it passes, then explodes.
    /// </summary>
    internal class HiruzenDragonRunner : MonoBehaviour
    {
        /// <summary>
        /// Credited with all damage; passed to every burn, blast and hit call.
        /// </summary>
        private NetworkIdentity caster;
        private Vector3 from;
        private Vector3 to;
        private float travel;
        /// <summary>
        /// Seconds since the runner started, summed from frame time.
        /// </summary>
        private float t;
        /// <summary>
        /// Value of t at which the next path burn is due; it starts at 0, so the first frame burns
        /// at once.
        /// </summary>
        private float nextBurn;
        /// <summary>
        /// Counts only victims that actually took path damage, for the final log line.
        /// </summary>
        private int burned;
        /// <summary>
        /// Every key already handled on the path, so each object is treated once for the whole
        /// flight even though successive burn spheres overlap.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> done = new HashSet<UnityEngine.Object>();

        public void Init(NetworkIdentity caster, Vector3 from, Vector3 to, float travel)
        {
            this.caster = caster;
            this.from = from;
            this.to = to;
            // Travel is kept above zero so the t / travel division in Update always has a positive
            // divisor.
            this.travel = Mathf.Max(0.05f, travel);
        }

        private void Update()
        {
            // Outside a running server the runner just removes itself, with no blast.
            if (!NetworkServer.active)
            {
                UnityEngine.Object.Destroy(base.gameObject);
                return;
            }
            this.t += Time.deltaTime;
            try
            {
                // Burns at most once per frame and no more often than every 0.08 s. The head is
                // lerped by the elapsed fraction, clamped so late frames burn at the end point.
                // Example: travel 2 s, t 0.5 puts the head a quarter of the way.
                if (this.t >= this.nextBurn)
                {
                    this.nextBurn = this.t + 0.08f;
                    this.Burn(Vector3.Lerp(this.from, this.to, Mathf.Clamp01(this.t / this.travel)));
                }
                // Until the flight is over nothing more happens this frame. The blast below fires
                // once, because the object is destroyed right after it.
                if (this.t < this.travel)
                {
                    return;
                }
                float radius = Mathf.Clamp(Cfg.HiruzenDragonBlastRadius.Value, 0.5f, 15f);
                int enemyDamage = Mathf.Max(0, Cfg.HiruzenDragonEnemyDamage.Value);
                int playerDamage = Mathf.Max(0, Cfg.HiruzenDragonPlayerDamage.Value);
                int propDamage = Mathf.Max(0, Cfg.HiruzenDragonPropDamage.Value);
                // The blast ignores the done set, so a thing burned on the path can be hit again
                // by the explosion.
                int blasted = Combat.BlastArea(this.caster, this.to, radius, enemyDamage, playerDamage, propDamage, 14f, 0.35f);
                Plugin.Log.LogInfo(string.Format("Dragon Flame Bullet: burned {0} thing(s) on the way, the explosion hit {1}.", this.burned, blasted));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Dragon Flame Bullet failed: " + e);
            }
            // Reached after the blast or after any exception, so a failure in a burn also ends the
            // flight early.
            UnityEngine.Object.Destroy(base.gameObject);
        }

        private void Burn(Vector3 head)
        {
            // Hits are pushed along the whole flight direction, not the head's movement; forward
            // is used if start and end nearly coincide.
            Vector3 direction = (this.to - this.from).sqrMagnitude > 0.0001f ? (this.to - this.from).normalized : Vector3.forward;
            int enemyDamage = Mathf.Max(0, Cfg.HiruzenDragonPathEnemyDamage.Value);
            int playerDamage = Mathf.Max(0, Cfg.HiruzenDragonPathPlayerDamage.Value);
            int propDamage = Mathf.Max(0, Cfg.HiruzenDragonPathPropDamage.Value);
            float radius = Mathf.Clamp(Cfg.HiruzenDragonPathRadius.Value, 0.2f, 6f);

            foreach (Combat.Victim victim in Combat.GatherSphere(this.caster, head, radius, Combat.BreakValuables))
            {
                // Keys are recorded before any damage check, so a victim skipped for zero damage,
                // being killed, or FriendlyFire being off is never tried again on this flight.
                if (victim.Key == null || !this.done.Add(victim.Key))
                {
                    continue;
                }
                if (victim.Npc != null)
                {
                    if (!victim.Npc.IsKilled && enemyDamage > 0)
                    {
                        JogoHelpers.Burn(victim.Npc, enemyDamage, this.caster);
                        this.burned++;
                    }
                }
                else if (victim.Player != null)
                {
                    // Players are only burned with FriendlyFire on and a positive path damage.
                    if (Cfg.FriendlyFire.Value && playerDamage > 0)
                    {
                        Combat.HitPlayer(victim.Player, playerDamage, 2f, direction, this.caster, false);
                        this.burned++;
                    }
                }
                else if (victim.Prop != null)
                {
                    if (!victim.Prop.isDestroyed && propDamage > 0)
                    {
                        Combat.DamageProp(victim.Prop, propDamage, direction * 2f, this.caster);
                        this.burned++;
                    }
                }
                else if (victim.Body != null && !victim.Body.isKinematic)
                {
                    // Plain physics bodies that are not kinematic get a one-off impulse, tilted
                    // upward and sized by the game's mass clamp, instead of damage; they do not
                    // count as burned.
                    victim.Body.AddForce((direction + Vector3.up * 0.4f).normalized * GameManager.GetMassClampedForce(4f, victim.Body.mass), ForceMode.Impulse);
                }
            }
        }
    }

    /// <summary>
    /// Toggle spell: a cast starts the caster's staff runner, and a cast while one runs ends it.
    /// The Sv methods also serve as the runner's channel to clients.
    /// </summary>
    public class HiruzenEnmaSpell : YAPYAP.Spell
    {
        /// <summary>
        /// Save, Keep and Restore bracket each cast; Keep is only reached on the put-away path, and
        /// Restore runs on deactivation.
        /// </summary>
        private readonly FreeRecast free = new FreeRecast();

        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }

        protected override void Awake()
        {
            if (this.spellData == null)
            {
                this.spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            this.free.Restore(this);
        }

        public override bool CanCast()
        {
            // While this caster has a live staff on the server, base.CanCast is skipped. Only the
            // casting, cooldown and initialised flags decide, so the put-away recast depends on
            // nothing else.
            if (NetworkServer.active && this.NetworkcasterIdentity != null && HiruzenStaffRunner.For(this.NetworkcasterIdentity.GetComponent<Pawn>()) != null)
            {
                return !this.isCasting && !base.IsOnCooldown && this.isInitialized;
            }
            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            // Save runs before base.OnSpellActivate and before the server check, so it runs on
            // every machine that activates the spell.
            this.free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || this.casterPawn == null)
            {
                return;
            }
            try
            {
                HiruzenStaffRunner running = HiruzenStaffRunner.For(this.casterPawn);
                // A second cast ends the running staff instead of making another one.
                if (running != null)
                {
                    running.End("put away");
                    this.free.Keep(this);
                    return;
                }

                HiruzenStaffRunner.Begin(this, this.casterPawn);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Summoning: Enma failed: " + e);
            }
        }

        /// <summary>
        /// Each Sv method runs on the server and uses the quaternion as four numbers, caster net id
        /// first; booleans travel as 1 or 0.
        /// </summary>
        public void SvSummon(Pawn caster, float duration, float formTime)
        {
            this.RpcPlayEffect((SpellEffectType)Fx.HiruzenEnmaSummonCode, caster.transform.position, new Quaternion((float)caster.netId, duration, formTime, 0f));
        }

        public void SvSwing(Pawn caster, Vector3 at, float yaw, float reach, bool hit)
        {
            this.RpcPlayEffect((SpellEffectType)Fx.HiruzenEnmaSwingCode, at, new Quaternion((float)caster.netId, yaw, reach, hit ? 1f : 0f));
        }

        public void SvExtend(Pawn caster, Vector3 end, bool hit)
        {
            this.RpcPlayEffect((SpellEffectType)Fx.HiruzenEnmaExtendCode, end, new Quaternion((float)caster.netId, hit ? 1f : 0f, 0f, 0f));
        }

        public void SvEnd(uint casterNetId, Vector3 at)
        {
            this.RpcPlayEffect((SpellEffectType)Fx.HiruzenEnmaEndCode, at, new Quaternion((float)casterNetId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == Fx.HiruzenEnmaSummonCode || kind == Fx.HiruzenEnmaSwingCode || kind == Fx.HiruzenEnmaExtendCode || kind == Fx.HiruzenEnmaEndCode)
            {
                // The net id is rounded back from the float it was packed into.
                uint casterNetId = (uint)Mathf.RoundToInt(rotation.x);
                Pawn caster = SakuraHeal.PawnById(casterNetId);
                EventReference impactEvent;
                if ((UnityEngine.Object)this.spellData != (UnityEngine.Object)null)
                {
                    impactEvent = this.spellData.impactEvent;
                }
                else
                {
                    impactEvent = default(EventReference);
                }
                EventReference sound = impactEvent;

                // Summon, swing and extend need the caster pawn on this machine and are skipped
                // without it. The end effect is keyed by net id alone, so it still plays when the
                // pawn cannot be found.
                if (kind == Fx.HiruzenEnmaSummonCode)
                {
                    if (caster != null)
                    {
                        Fx.HiruzenEnmaSummon(caster, rotation.y, rotation.z);
                    }
                }
                else if (kind == Fx.HiruzenEnmaSwingCode)
                {
                    if (caster != null)
                    {
                        Fx.HiruzenEnmaSwing(caster, rotation.y, rotation.z, rotation.w > 0.5f, sound);
                    }
                }
                else if (kind == Fx.HiruzenEnmaExtendCode)
                {
                    if (caster != null)
                    {
                        Fx.HiruzenEnmaExtend(caster, position, rotation.y > 0.5f, sound);
                    }
                }
                else
                {
                    Fx.HiruzenEnmaEnd(casterNetId, position);
                }
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// One per pawn. Tracks the summoned staff on the server and, once it has formed, swings it on the fire input.
    /// </summary>
    internal class HiruzenStaffRunner : MonoBehaviour
    {
        /// <summary>
        /// Seconds from summon until swings are accepted; also sent to clients with the summon and
        /// added on top of the configured duration.
        /// </summary>
        public const float FormTime = 1.1f;

        private HiruzenEnmaSpell spell;
        private Pawn caster;
        private uint casterNetId;
        private NetworkIdentity casterId;
        private PawnBlackboard board;
        private float start;
        private float until;
        private float nextSwing;
        private bool pressed;
        private bool ended;
        private int swings;
        private int hits;

        /// <summary>
        /// Maps each pawn to its runner. For reads it, Begin writes it, and Cleanup and OnDestroy
        /// remove from it.
        /// </summary>
        private static readonly Dictionary<Pawn, HiruzenStaffRunner> Active = new Dictionary<Pawn, HiruzenStaffRunner>();
        /// <summary>
        /// Set once so the round handlers are attached a single time for all runners; they are
        /// never detached.
        /// </summary>
        private static bool listening;

        public static HiruzenStaffRunner For(Pawn pawn)
        {
            HiruzenStaffRunner runner;
            // Ended runners count as absent, so callers never get one that is shutting down.
            if (pawn != null && Active.TryGetValue(pawn, out runner) && runner != null && !runner.ended)
            {
                return runner;
            }
            return null;
        }

        public static void Begin(HiruzenEnmaSpell spell, Pawn caster)
        {
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }

            // Example: a duration of 30 gives until = now + 31.1, so forming does not eat into the
            // usable time.
            float duration = Mathf.Clamp(Cfg.HiruzenEnmaDuration.Value, 2f, 600f);

            GameObject holder = new GameObject("MOD_HiruzenStaff");
            HiruzenStaffRunner runner = holder.AddComponent<HiruzenStaffRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.casterNetId = caster.netId;
            runner.casterId = caster.netIdentity;
            runner.start = Time.time;
            runner.until = Time.time + FormTime + duration;
            runner.board = caster.Blackboard;
            // Without a blackboard the staff still exists and times out, but OnFire is never
            // subscribed, so it never swings.
            if (runner.board != null)
            {
                runner.board.OnFireInputPressedEvent += runner.OnFire;
            }
            else
            {
                Plugin.Log.LogWarning("Summoning: Enma: this player has no input blackboard, so the staff can't be swung.");
            }
            // Overwrites any earlier entry for the pawn; OnSpellActivate only calls Begin when For
            // found no live runner.
            Active[caster] = runner;

            spell.SvSummon(caster, duration, FormTime);
        }

        private void OnFire()
        {
            // Input only sets a flag; the swing itself happens in Update.
            this.pressed = true;
        }

        private void Update()
        {
            if (this.ended)
            {
                return;
            }
            // Losing server status tears the staff down quietly: unlike End, no end effect is
            // sent.
            if (!NetworkServer.active)
            {
                this.Cleanup();
                UnityEngine.Object.Destroy(base.gameObject);
                return;
            }
            // A destroyed or dead caster ends the staff before any press is looked at.
            if (this.caster == null || this.caster.IsDead)
            {
                this.End("you fell");
                return;
            }
            if (Time.time >= this.until)
            {
                this.End("time's up");
                return;
            }
            if (!this.pressed)
            {
                return;
            }
            // The press is consumed before the form and cooldown checks, so presses made while
            // forming or cooling down are dropped, not queued.
            this.pressed = false;
            if (Time.time < this.start + HiruzenStaffRunner.FormTime)
            {
                return;
            }
            if (Time.time < this.nextSwing)
            {
                return;
            }
            // The cooldown, held to 0.15–5 s, starts when a swing is tried, even if the swing then
            // throws.
            this.nextSwing = Time.time + Mathf.Clamp(Cfg.HiruzenEnmaSwingSeconds.Value, 0.15f, 5f);

            try
            {
                this.Swing();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Summoning: Enma swing failed: " + e);
            }
        }

        /// <summary>
        /// First tries a melee arc around the caster; only if that lands nothing does it reach out
        /// along the aim. Either way it sends exactly one swing or extend effect.
        /// </summary>
        private void Swing()
        {
            if (this.spell == null)
            {
                return;
            }
            this.swings++;

            Vector3 origin;
            Vector3 direction;
            PokeAim.Get(this.caster, out origin, out direction);
            float size = Mathf.Clamp(this.caster.transform.lossyScale.y, 0.2f, 3f);

            // The aim is flattened to the ground plane; when looking nearly straight up or down,
            // it falls back to the body's forward.
            Vector3 flat = DomainHelpers.Flat(direction);
            if (flat.sqrMagnitude < 0.0001f)
            {
                flat = DomainHelpers.Flat(this.caster.transform.forward);
            }
            flat.Normalize();

            Vector3 centre = this.caster.transform.position + Vector3.up * HiruzenStaffRunner.FormTime * size;
            float reach = Mathf.Clamp(Cfg.HiruzenEnmaReach.Value, 1f, 12f) * size;
            // Half of the configured arc, which is held to 10–360°. At 360 the half is 180, which
            // Vector3.Angle never exceeds, so no victim is left out by angle.
            float halfArc = Mathf.Clamp(Cfg.HiruzenEnmaArc.Value, 10f, 360f) * 0.5f;
            int enemyDamage = Mathf.Max(0, Cfg.HiruzenEnmaEnemyDamage.Value);
            int playerDamage = Mathf.Max(0, Cfg.HiruzenEnmaPlayerDamage.Value);
            int propDamage = Mathf.Max(0, Cfg.HiruzenEnmaPropDamage.Value);
            float force = Mathf.Clamp(Cfg.HiruzenEnmaForce.Value, 0f, 80f);

            int landed = 0;
            foreach (Combat.Victim victim in Combat.GatherSphere(this.casterId, centre, reach, Combat.BreakValuables))
            {
                Vector3 outward = DomainHelpers.Flat(victim.Point - centre);
                // Victims within 0.5 m horizontally of the centre (0.25 squared) skip the angle
                // test and are always inside the arc.
                if (outward.sqrMagnitude > 0.25f && Vector3.Angle(outward, flat) > halfArc)
                {
                    continue;
                }
                if (Combat.BlockedByWall(centre, victim.Point, this.caster.transform, victim.Root))
                {
                    continue;
                }
                // Knockback points away from the centre with a 0.3 upward tilt; victims almost on
                // the centre line are pushed along the aim instead.
                Vector3 away = (outward.sqrMagnitude > 0.001f ? outward.normalized : flat) + Vector3.up * 0.3f;
                if (Combat.Strike(victim, this.casterId, away, enemyDamage, playerDamage, propDamage, force))
                {
                    landed++;
                }
            }

            // Yaw in degrees from the flat aim, 57.29578 being 180/π. Aim along +z gives 0°; aim
            // along +x gives 90°.
            float yaw = Mathf.Atan2(flat.x, flat.z) * 57.29578f;

            // Any melee hit ends the swing here, and the extend never runs.
            if (landed > 0)
            {
                this.hits += landed;
                this.spell.SvSwing(this.caster, centre, yaw, reach, true);
                return;
            }

            float extend = Mathf.Clamp(Cfg.HiruzenEnmaExtendRange.Value, 2f, 40f) * size;
            // Extend range is 2–40 scaled by size, cast from the aim origin rather than the staff
            // centre.
            Combat.TargetHit far = Combat.CastForMonster(this.casterId, this.spell.netIdentity, origin, direction, extend, 0.4f);
            bool struck = false;
            if (far.Npc != null && !far.Npc.IsKilled)
            {
                // A direct monster hit uses twice the configured force.
                Combat.HitNpc(far.Npc, enemyDamage, (direction + Vector3.up * 0.2f).normalized, force * 2f, this.casterId);
                struck = true;
            }
            else if (far.Obstacle != null)
            {
                NetworkPhysicsPropDestroy valued = far.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                if (Combat.IsBreakable(valued, Combat.BreakValuables))
                {
                    Combat.DamageProp(valued, propDamage, direction * force, this.casterId);
                    struck = true;
                }
            }
            // hit means something solid was reached even if nothing was damaged, while struck
            // means damage was dealt. Only hit drives the splash and the effect; only struck adds
            // to hits.
            bool hit = far.Npc != null || far.Obstacle != null;
            if (hit)
            {
                // The splash uses half the prop damage by integer division, so 5 becomes 2.
                Combat.SmashObjects(this.casterId, far.Point, 0.8f, propDamage / 2, force * 0.5f);
            }
            if (struck)
            {
                this.hits++;
            }
            this.spell.SvExtend(this.caster, far.Point, hit);
        }

        /// <summary>
        /// Does nothing once ended. Cleanup runs first, so the map entry and input handler are gone
        /// even if sending the end effect throws; the log and destroy always follow.
        /// </summary>
        public void End(string why)
        {
            if (this.ended)
            {
                return;
            }
            this.Cleanup();
            try
            {
                if (this.spell != null && NetworkServer.active)
                {
                    // Falls back to the runner's own position when the caster is gone.
                    Vector3 at = this.caster != null ? this.caster.transform.position : base.transform.position;
                    this.spell.SvEnd(this.casterNetId, at);
                }
            }
            catch (Exception)
            {
            }
            Plugin.Log.LogInfo(string.Format("Summoning: Enma: the staff is gone ({0}) after {1} swing(s) and {2} hit(s).", why, this.swings, this.hits));
            UnityEngine.Object.Destroy(base.gameObject);
        }

        private void Cleanup()
        {
            // Set before anything else, so For stops returning this runner at once and End cannot
            // run twice.
            this.ended = true;
            try
            {
                if (this.board != null)
                {
                    this.board.OnFireInputPressedEvent -= this.OnFire;
                }
            }
            catch (Exception)
            {
            }
            this.board = null;
            HiruzenStaffRunner current;
            // Removes the map entry only if it still points at this runner, so a newer runner for
            // the same pawn is left alone.
            if (this.caster != null && Active.TryGetValue(this.caster, out current) && current == this)
            {
                Active.Remove(this.caster);
            }
        }

        private static void EndAll()
        {
            // Walks a copy because End removes entries from Active during the loop.
            foreach (HiruzenStaffRunner runner in new List<HiruzenStaffRunner>(Active.Values))
            {
                if (runner != null)
                {
                    runner.End("the round changed");
                }
            }
            // Clearing also drops entries whose runner was already destroyed.
            Active.Clear();
        }

        private void OnDestroy()
        {
            // Covers destruction by any other path; the loop below then prunes entries whose pawn
            // or runner has been destroyed.
            if (!this.ended)
            {
                this.Cleanup();
            }
            List<Pawn> dead = new List<Pawn>();
            foreach (KeyValuePair<Pawn, HiruzenStaffRunner> kv in Active)
            {
                if (kv.Key == null || kv.Value == null)
                {
                    dead.Add(kv.Key);
                }
            }
            foreach (Pawn pawn in dead)
            {
                Active.Remove(pawn);
            }
        }
    }

    /// <summary>
    /// Takes all behaviour from NarutoReaperSpell unchanged.
    /// </summary>
    public class HiruzenReaperSpell : NarutoReaperSpell
    {
    }
}
