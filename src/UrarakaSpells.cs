using System;
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Meteor Shower: a crater point on the floor under the aimed spot; the configured number of
    /// rocks rains down over it at an even rate, and every rock that reaches the ground explodes.
    /// </summary>
    public class UrarakaMeteorSpell : HeroSpell
    {
        protected override string Label => "Meteor Shower";

        protected override void Cast()
        {
            Vector3 origin, fwd;
            Aim(out origin, out fwd);
            Transform anchor = casterPawn.transform;
            Combat.TargetHit hit = Combat.CastForTarget(base.NetworkcasterIdentity, base.netIdentity, origin,
                fwd, Mathf.Clamp(Cfg.UrarakaMeteorRange.Value, 3f, 80f), 0.3f);
            // The hit point is pulled 0.2 m back along the aim, so the floor probe starts in front
            // of the surface that was hit.
            Vector3 center = Combat.FloorBelow(hit.Point - fwd * 0.2f, anchor, 8f);
            float radius = Mathf.Clamp(Cfg.UrarakaMeteorRadius.Value, 0.5f, 12f);
            float seconds = Mathf.Clamp(Cfg.UrarakaMeteorSeconds.Value, 0.2f, 10f);
            int count = Mathf.Clamp(Cfg.UrarakaMeteorRocks.Value, 1, 60);
            // the height the rocks fall from, kept under the headroom so that they spawn under the
            // roof of a cave too
            float height = Mathf.Clamp(Combat.HeadroomAbove(center + Vector3.up * 0.3f, anchor, 6f) - 0.6f,
                1.5f, 6f);
            // The int overload excludes the top, so the seed is 1..99998. That is far below 2^24,
            // so it passes through the float in the effect message and RoundToInt gets the same
            // number back.
            int seed = UnityEngine.Random.Range(1, 99999);
            Mirror.NetworkIdentity caster = base.NetworkcasterIdentity;
            int npcDmg = Mathf.Max(0, Cfg.UrarakaMeteorEnemyDamage.Value);
            int plDmg = Mathf.Max(0, Cfg.UrarakaMeteorPlayerDamage.Value);
            int propDmg = Mathf.Max(0, Cfg.UrarakaMeteorPropDamage.Value);
            // Damage is scheduled only here, one timer per rock at its landing time. The other
            // clients get only the seed and draw the stones.
            foreach (UrarakaRubble.Rock rock in UrarakaRubble.Plan(seed, count, radius, seconds, height))
            {
                Vector3 land = center + rock.Offset;
                HeroKit.Later(rock.Lands, delegate
                {
                    HeroUtil.Smash(caster, land + Vector3.up * 0.4f, 1.1f, npcDmg, plDmg, propDmg, 3f, 0.3f);
                });
            }
            // the same plan goes out to the other clients: the stones are visual only, but the
            // animation lands at the same moments
            Send(Fx.UrarakaMeteorCode, center, new Quaternion(radius, seconds, seed, HeroUtil.Pack(count, height * 10f)));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.UrarakaMeteorCode) return false;
            float count, height;
            // Unpack reverses Pack on w, giving the count and the height in tenths: 3.5 m travels
            // as 35. Fx then gets radius, seconds, seed, count and height, the same inputs Cast
            // gave Plan.
            HeroUtil.Unpack(q.w, out count, out height);
            Fx.UrarakaMeteor(pos, q.x, q.y, Mathf.RoundToInt(q.z), Mathf.RoundToInt(count), height / 10f, Impact);
            return true;
        }
    }

    /// <summary>
    /// The arithmetic of the shower, apart from the engine: which stones stand where in the crater,
    /// how long they hang, and when each of them reaches the ground. Every host computes the same,
    /// because the seed travels with the effect - same stones, same order, same moments.
    /// </summary>
    internal static class UrarakaRubble
    {
        public struct Rock
        {
            public Vector3 Offset; // against the crater point
            public float Drops;    // from the cast
            public float Lands;    // from the cast
            public float Size;
        }

        /// <summary>
        /// Seconds from the cast until the first rock starts to fall.
        /// </summary>
        public const float Gather = 0.5f;

        /// <summary>
        /// System.Random with a fixed seed repeats its sequence, so the same arguments give the
        /// same list on every host. Each rock draws angle, distance and size in that order, and
        /// adding or moving a draw shifts every rock after it.
        /// </summary>
        public static List<Rock> Plan(int seed, int count, float radius, float seconds, float height)
        {
            System.Random rnd = new System.Random(seed);
            List<Rock> rocks = new List<Rock>();
            // Fall time from rest at 18 m/s²: t = sqrt(2h/18). A height of 4 m gives 0.67 s, and
            // the clamped 1.5..6 m gives about 0.41..0.82 s.
            float fall = Mathf.Sqrt(2f * height / 18f);
            for (int i = 0; i < count; i++)
            {
                double ang = rnd.NextDouble() * Math.PI * 2;
                float dist = radius * Mathf.Sqrt((float)rnd.NextDouble()); // even over the disc, not bunched in the middle
                // Drop times are spread evenly from Gather to Gather + seconds. For example, 5
                // rocks over 2 s drop at 0.5, 1.0, 1.5, 2.0 and 2.5 s. A single rock drops at
                // Gather, so count - 1 is never used as a zero divisor.
                float drops = Gather + (count <= 1 ? 0f : seconds * i / (count - 1));
                rocks.Add(new Rock
                {
                    Offset = new Vector3(Mathf.Cos((float)ang) * dist, 0f, Mathf.Sin((float)ang) * dist),
                    Drops = drops,
                    Lands = drops + fall,
                    Size = 0.28f + (float)rnd.NextDouble() * 0.3f,
                });
            }
            return rocks;
        }
    }

    /// <summary>
    /// Gravity Release: the monster under the crosshair is lifted, held in mid-air, and dropped
    /// with damage the moment the hold runs out. Protected and player-controlled monsters are refused.
    /// </summary>
    public class UrarakaReleaseSpell : HeroSpell
    {
        protected override string Label => "Gravity Release";

        protected override void Cast()
        {
            Vector3 origin, fwd;
            Aim(out origin, out fwd);
            YAPYAP.NpcBehaviour npc = Combat.CastForMonster(base.NetworkcasterIdentity, base.netIdentity, origin, fwd,
                Mathf.Clamp(Cfg.UrarakaReleaseRange.Value, 2f, 60f), 0.6f).Npc;
            // A netIdentity is required because the monster's netId goes out in the effect.
            if (npc == null || npc.netIdentity == null || Combat.IsProtectedNpc(npc) ||
                Combat.IsPlayerControlled(npc))
            {
                Refund("no monster that can be floated under the crosshair");
                return;
            }
            float hold = Mathf.Clamp(Cfg.UrarakaReleaseHoldSeconds.Value, 0.3f, 10f);
            // Begin refuses a monster that is already floating or that NpcHold won't take, and the
            // cast is refunded.
            if (!UrarakaFloatRunner.Begin(this, base.NetworkcasterIdentity, npc, Cfg.UrarakaReleaseHeight.Value, hold,
                    Mathf.Max(0, Cfg.UrarakaReleaseEnemyDamage.Value), "UrarakaRelease"))
            {
                Refund("that monster is already floating"); return;
            }
            // The effect lasts the hold plus the rise. x carries the monster's netId and z the
            // caster's.
            Send(Fx.UrarakaReleaseCode, HeroUtil.Center(npc),
                new Quaternion(npc.netId, hold + UrarakaFloatRunner.Rise, (float)casterPawn.netId, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == Fx.UrarakaReleaseCode)
            {
                Fx.UrarakaFloatMark((uint)Mathf.RoundToInt(q.x), q.y, Named(q.z), pos, CastSound);
                return true;
            }
            if (code == Fx.UrarakaDropCode) { Fx.UrarakaCrash(pos, q.x, Impact); return true; }
            return false;
        }
    }

    /// <summary>
    /// Server-side driver for one floating monster: it rises over Rise, bobs for hold and falls
    /// over Drop. Then the monster is put back at its start point and damaged. Each runner sits on
    /// its own GameObject.
    /// </summary>
    internal class UrarakaFloatRunner : MonoBehaviour
    {
        public const float Rise = 0.7f;
        const float Drop = 0.3f;

        YAPYAP.Spell spell;
        Mirror.NetworkIdentity caster;
        YAPYAP.NpcBehaviour npc;
        Vector3 start;
        float height;
        float hold;
        int damage;
        string key;
        float t;
        bool done;

        /// <summary>
        /// Static and shared by every spell that floats monsters through Begin. Entries are removed
        /// in OnDestroy.
        /// </summary>
        static readonly HashSet<YAPYAP.NpcBehaviour> Floating = new HashSet<YAPYAP.NpcBehaviour>();

        /// <summary>Used by the other floating spells too: a monster already in the air is not given a
        /// second lift - the later one would win and they would return from too low.</summary>
        public static bool IsFloating(YAPYAP.NpcBehaviour npc)
        {
            // Destroyed monsters compare equal to null in Unity and are pruned first.
            Floating.RemoveWhere(n => n == null);
            return npc != null && Floating.Contains(npc);
        }

        public static bool Begin(YAPYAP.Spell spell, Mirror.NetworkIdentity caster, YAPYAP.NpcBehaviour npc,
            float height, float hold, int damage, string key)
        {
            if (npc == null || IsFloating(npc)) return false;
            string id = key + npc.netId;
            // The hold outlasts the motion: a 3 s hold is held for 3 + 0.7 + 0.3 + 2 = 6 s. The
            // key includes the netId, so releases only touch this runner's own entry.
            if (!NpcHold.Add(npc, id, hold + Rise + Drop + 2f)) return false; // own lock, not a borrowed one
            UrarakaFloatRunner runner = new GameObject("MOD_UrarakaFloat").AddComponent<UrarakaFloatRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.npc = npc;
            runner.start = npc.transform.position;
            // as high as asked, but no higher than the roof above the monster allows
            float waist = Combat.HeadroomAbove(HeroUtil.Center(npc), npc.transform, 9f);
            float sitsAt = Mathf.Max(0.2f, HeroUtil.Center(npc).y - runner.start.y);
            // Example: with 5 m of headroom above the centre and the centre 1 m above the feet,
            // the height is at most 5 - 1 - 0.3 = 3.7 m. The result is then kept within 0.5..8 m.
            runner.height = Mathf.Clamp(Mathf.Min(height, waist - sitsAt - Drop), 0.5f, 8f);
            runner.hold = hold;
            runner.damage = damage;
            runner.key = id;
            Floating.Add(npc);
            // These are removed in OnDestroy, so the static events keep no destroyed runner.
            RoundEvents.Started += runner.Abort;
            RoundEvents.Ended += runner.Abort;
            return true;
        }

        void Abort() { Finish(false); }

        void Update()
        {
            // Runs only on the server. A dead or vanished monster ends the float without the
            // crash.
            if (!Mirror.NetworkServer.active || npc == null || npc.IsKilled) { Finish(false); return; }
            t += Time.deltaTime;
            float rise;
            // The rise eases out, so halfway through (f = 0.5) the monster is at 0.75 of the
            // height. The hold bobs ±0.12 m and the drop eases in. A 3 s hold makes the whole run
            // 4 s.
            if (t < Rise) { float f = t / Rise; rise = height * (1f - (1f - f) * (1f - f)); }
            else if (t < Rise + hold) rise = height + Mathf.Sin((t - Rise) * 2.2f) * 0.12f;
            else if (t < Rise + hold + Drop)
            {
                float f = (t - Rise - hold) / Drop;
                rise = height * (1f - f * f);
            }
            else { Finish(true); return; }
            HeroUtil.MoveNpc(npc, start + Vector3.up * rise);
            npc.transform.rotation = Quaternion.Euler(0f,
                npc.transform.eulerAngles.y + Time.deltaTime * 40f, 0f);
        }

        void Finish(bool crash)
        {
            // Finish can come from Update and from a round event. The done flag keeps the crash
            // and the damage to a single pass.
            if (done) return;
            done = true;
            try
            {
                if (npc != null && !npc.IsKilled)
                {
                    // The monster is put back on its start point before the damage and the crash
                    // effect.
                    HeroUtil.MoveNpc(npc, start);
                    if (crash && Mirror.NetworkServer.active)
                    {
                        NpcHold.Release(npc, key);
                        HeroKit.HitMonster(npc, damage, Vector3.down, 2f, HeroUtil.Live(caster), true);
                        // 21103 is sent through whichever spell started the float, so both Gravity
                        // Release and No Gravity Zone handle it.
                        if (spell != null)
                            spell.RpcPlayEffect((YAPYAP.SpellEffectType)Fx.UrarakaDropCode, start,
                                new Quaternion(1.6f, 0f, 0f, 0f));
                    }
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Gravity Release: the drop failed (" + e.Message + ")."); }
            if (this != null) Destroy(gameObject);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Abort;
            RoundEvents.Ended -= Abort;
            // Runs on every exit, aborts included, so a monster that still exists leaves the
            // Floating set and its hold.
            if (npc != null) { Floating.Remove(npc); NpcHold.Release(npc, key); }
        }
    }

    /// <summary>
    /// Zero Gravity: a teammate within reach may fly for a while; otherwise a loose object within
    /// reach becomes weightless.
    /// </summary>
    public class UrarakaZeroGSpell : HeroSpell
    {
        protected override string Label => "Zero Gravity";

        protected override void Cast()
        {
            Vector3 origin, fwd;
            Aim(out origin, out fwd);
            float reach = Mathf.Clamp(Cfg.UrarakaZeroGReach.Value, 1f, 20f);
            float seconds = Mathf.Clamp(Cfg.UrarakaZeroGSeconds.Value, 1f, 120f);
            Combat.TargetHit hit = Combat.CastForTarget(base.NetworkcasterIdentity, base.netIdentity, origin, fwd,
                reach, 0.45f);
            YAPYAP.Pawn mate = hit.Player != null ? hit.Player.GetComponentInParent<YAPYAP.Pawn>() : null;
            if (HeroUtil.IsMate(casterPawn, mate))
            {
                // x is the teammate's netId, y the seconds, z the speed and w the climb. An x of 0
                // marks the object case below, with the object's netId in w, or 0 if it has none.
                Send(Fx.UrarakaZeroGCode, mate.transform.position,
                    new Quaternion(mate.netId, seconds,
                        Mathf.Clamp(Cfg.UrarakaZeroGSpeed.Value, 0.5f, 30f),
                        Mathf.Clamp(Cfg.UrarakaZeroGClimb.Value, 0.2f, 20f)));
                Plugin.Log.LogInfo("Zero Gravity: " + mate.PlayerName + " is weightless for " +
                                   seconds.ToString("0") + "s.");
                return;
            }
            Rigidbody body = hit.Obstacle != null ? hit.Obstacle.attachedRigidbody : null;
            // Kinematic bodies, players, monsters and doors are not made weightless here.
            if (body == null || body.isKinematic || body.GetComponentInParent<YAPYAP.Pawn>() != null ||
                body.GetComponentInParent<YAPYAP.NpcBehaviour>() != null ||
                body.GetComponentInParent<YAPYAP.LockableDoor>() != null)
            {
                Refund("no teammate or loose object within reach"); return;
            }
            // An upward push of 1.2 and no crash speed, so the object just settles when the spell
            // ends.
            UrarakaWeightless.Begin(body, seconds, 1.2f, 0f);
            Mirror.NetworkIdentity bodyNet = body.GetComponentInParent<Mirror.NetworkIdentity>();
            Send(Fx.UrarakaZeroGCode, body.worldCenterOfMass,
                new Quaternion(0f, seconds, 0f, bodyNet != null ? (float)bodyNet.netId : 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.UrarakaZeroGCode) return false;
            uint mateNet = (uint)Mathf.RoundToInt(q.x);
            if (mateNet != 0)
            {
                YAPYAP.Pawn mate = SakuraHeal.PawnById(mateNet);
                if (mate == null) return true;
                // only the affected player's own machine drives the flight; everyone else sees the glow
                if (mate.isLocalPlayer) CrackFlight.Begin(mate, q.y, q.z, q.w);
                Fx.UrarakaWeightlessGlow(mate.transform, q.y, 1f);
                Fx.UrarakaTouch(pos + Vector3.up, CastSound);
            }
            else
            {
                Transform anchor = null;
                uint bodyNet = (uint)Mathf.RoundToInt(q.w);
                Mirror.NetworkIdentity bodyIdentity;
                // If this client has not spawned the object, it gets only the touch effect and no
                // glow.
                if (bodyNet != 0 && Mirror.NetworkClient.spawned.TryGetValue(bodyNet, out bodyIdentity) &&
                    bodyIdentity != null)
                    anchor = bodyIdentity.transform;
                if (anchor != null) Fx.UrarakaWeightlessGlow(anchor, q.y, 0.7f);
                Fx.UrarakaTouch(pos, CastSound);
            }
            return true;
        }
    }

    /// <summary>
    /// Turns gravity off on one Rigidbody for a time and back on when destroyed. The component
    /// lives on the body's own GameObject, and Begin reuses one already there.
    /// </summary>
    internal class UrarakaWeightless : MonoBehaviour
    {
        Rigidbody body;
        float until;
        bool hadGravity;
        float crash;

        /// <summary>`crash` > 0 means that when the spell runs out the body is thrown down onto the
        /// ground at that speed.</summary>
        public static void Begin(Rigidbody body, float seconds, float lift, float crashSpeed = 0f)
        {
            if (body == null) return;
            UrarakaWeightless w = body.GetComponent<UrarakaWeightless>();
            if (w != null)
            {
                // A repeat call only extends the effect: the later end time and the higher crash
                // speed win, and the push is not applied again.
                w.until = Mathf.Max(w.until, Time.time + seconds);
                w.crash = Mathf.Max(w.crash, crashSpeed);
                return;
            }
            w = body.gameObject.AddComponent<UrarakaWeightless>();
            w.body = body;
            w.hadGravity = true;
            w.until = Time.time + seconds;
            w.crash = crashSpeed;
            body.useGravity = false;
            body.WakeUp();
            // lift it off what it is resting on, with a little push upwards
            body.linearVelocity = body.linearVelocity * 0.3f + Vector3.up * lift;
            body.angularVelocity = UnityEngine.Random.insideUnitSphere * 0.8f;
            RoundEvents.Started += w.End;
            RoundEvents.Ended += w.End;
        }

        void End()
        {
            if (this != null) Destroy(this); // back to normal gravity via OnDestroy
        }

        void FixedUpdate()
        {
            // The damping runs once per physics step. At 50 steps a second, speed drops to about
            // 0.47 of its value after one second.
            if (body == null || Time.time >= until) { Destroy(this); return; }
            // a little air resistance, so that it settles instead of sailing
            body.linearVelocity *= 0.985f;
        }

        void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            if (body == null) return;
            body.useGravity = hadGravity;
            // Kinematic bodies are not thrown down.
            if (crash > 0f && !body.isKinematic) body.linearVelocity = Vector3.down * crash;
        }
    }

    /// <summary>
    /// Float Away: the caster becomes weightless and can fly for the configured time.
    /// </summary>
    public class UrarakaFloatSpell : HeroSpell
    {
        protected override string Label => "Float Away";

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.UrarakaFloatSeconds.Value, 1f, 120f);
            // the position is about to change outside the normal movement
            casterPawn.NotifyTeleported();
            // Same layout as the teammate case of Zero Gravity: netId, seconds, speed, climb.
            Send(Fx.UrarakaFloatCode, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds,
                    Mathf.Clamp(Cfg.UrarakaFloatSpeed.Value, 0.5f, 30f),
                    Mathf.Clamp(Cfg.UrarakaFloatClimb.Value, 0.2f, 20f)));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.UrarakaFloatCode) return false;
            YAPYAP.Pawn mate = Named(q.x);
            if (mate == null) return true;
            // the caster's own machine drives the flight; remote copies only show the glow
            if (mate.isLocalPlayer) CrackFlight.Begin(mate, q.y, q.z, q.w);
            Fx.UrarakaWeightlessGlow(mate.transform, q.y, 1f);
            Fx.UrarakaTouch(pos + Vector3.up * 0.2f, CastSound);
            return true;
        }
    }

    /// <summary>
    /// No Gravity Zone: monsters and loose objects around the caster float up; players are left
    /// alone. Loose objects drop back down when the spell runs out, and props take damage then.
    /// </summary>
    public class UrarakaFieldSpell : HeroSpell
    {
        protected override string Label => "No Gravity Zone";

        protected override void Cast()
        {
            float radius = Mathf.Clamp(Cfg.UrarakaFieldRadius.Value, 2f, 40f);
            float seconds = Mathf.Clamp(Cfg.UrarakaFieldSeconds.Value, 0.5f, 30f);
            int npcDmg = Mathf.Max(0, Cfg.UrarakaFieldEnemyDamage.Value);
            int propDmg = Mathf.Max(0, Cfg.UrarakaFieldPropDamage.Value);
            Vector3 point = casterPawn.transform.position + Vector3.up;
            Transform anchor = casterPawn.transform;
            int lifted = 0;
            foreach (YAPYAP.NpcBehaviour npc in HeroUtil.Monsters(point, radius, true, anchor))
            {
                // player-controlled monsters are left alone
                if (Combat.IsPlayerControlled(npc)) continue;
                // Monsters that are already floating are refused by Begin and not counted.
                if (UrarakaFloatRunner.Begin(this, base.NetworkcasterIdentity, npc,
                        Cfg.UrarakaFieldHeight.Value, seconds, npcDmg, "UrarakaField")) lifted++;
            }
            int floats = 0;
            Mirror.NetworkIdentity caster = base.NetworkcasterIdentity;
            foreach (Combat.Victim v in Combat.GatherSphere(caster, point, radius, false))
            {
                if (v.Npc != null || v.Player != null) continue; // monsters handled above, players untouched
                Rigidbody body = v.Body != null ? v.Body :
                    (v.Prop != null ? v.Prop.GetComponent<Rigidbody>() : null);
                if (body == null || body.isKinematic) continue;
                if (body.GetComponentInParent<YAPYAP.LockableDoor>() != null) continue;
                if (Combat.BlockedByWall(point, v.Point, anchor, v.Root)) continue; // the field ends at the inner wall
                // seconds + 0.7 equals the time a lifted monster spends rising and hovering, since
                // Rise is 0.7. When it runs out, the object is thrown down at 9.
                UrarakaWeightless.Begin(body, seconds + 0.7f, 1.6f, 9f);
                YAPYAP.NetworkPhysicsPropDestroy prop = v.Prop;
                // Prop damage comes 0.4 s after the throw. The prop may be destroyed by then,
                // which is why it is checked again.
                if (prop != null && propDmg > 0)
                    HeroKit.Later(seconds + 0.7f + 0.4f, delegate
                    {
                        if (prop != null && !prop.isDestroyed)
                            Combat.DamageProp(prop, propDmg, Vector3.down * 3f, HeroUtil.Live(caster));
                    });
                // At most 60 objects are floated. Monsters do not count toward this limit.
                if (++floats >= 60) break;
            }
            Send(Fx.UrarakaFieldCode, casterPawn.transform.position,
                new Quaternion(radius, seconds + 0.7f, casterPawn.netId, 0f));
            Plugin.Log.LogInfo("No Gravity Zone: " + lifted + " monster(s) and " + floats +
                               " object(s) floating.");
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == Fx.UrarakaFieldCode) { Fx.UrarakaField(pos, q.x, q.y, CastSound); return true; }
            if (code == Fx.UrarakaDropCode) { Fx.UrarakaCrash(pos, q.x, Impact); return true; }
            return false;
        }
    }
}
