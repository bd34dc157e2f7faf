using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // --- Clear Nake Style Benihime ("Nake Benihime"): a burst that flies from the wand tip to where you
    // aim and goes off there, hitting monsters, players and props in its radius. ---
    public class UraharaNakeSpell : SoulReaperSpell
    {
        private const int Nake = Fx.UraharaNakeCode;

        protected override string Label { get { return "Nake Benihime"; } }

        protected override void Cast()
        {
            Vector3 saightFrom, saightDir;
            Aim(out saightFrom, out saightDir);
            float range = Mathf.Clamp(Cfg.UraharaNakeRange.Value, 3f, 80f);
            Combat.TargetHit saight = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, saightFrom, saightDir, range, 0.5f);
            Vector3 point = saight.Found ? saight.Point : saight.Point - saightDir * 0.3f;

            Vector3 launch;
            // The burst starts at the wand tip when one is found, otherwise at the aim origin.
            Vector3 from = PokeAim.WandTip(this, out launch) ? launch : saightFrom;

            float travel = Mathf.Clamp(Vector3.Distance(from, point) /
                Mathf.Clamp(Cfg.UraharaNakeSpeed.Value, 2f, 120f), 0.05f, 5f);
            float radius = Mathf.Clamp(Cfg.UraharaNakeRadius.Value, 0.5f, 10f);

            // Packed into one number: the radius in tenths, times a hundred, with the travel time added
            // below it. Quaternions are the only numbers of all this that go between people, which is the
            // whole reason for this.
            NetworkIdentity caster = NetworkcasterIdentity;
            // The blast lands after the flight time. The server check is repeated because the
            // server may have stopped during the wait.
            SoulReaperShared.Later(travel, delegate
            {
                if (!NetworkServer.active) return;
                Combat.BlastArea(caster, point, radius,
                    Mathf.Max(0, Cfg.UraharaNakeEnemyDamage.Value), Mathf.Max(0, Cfg.UraharaNakePlayerDamage.Value),
                    Mathf.Max(0, Cfg.UraharaNakePropDamage.Value), 7f, 0.3f);
            }, false);

            // Example: radius 2.5 and travel 1.2 give 25 × 100 + 1.2 = 2501.2. Travel is at most
            // 5, so it never reaches the hundreds.
            Send(Nake, point,
                new Quaternion(from.x, from.y, from.z, Mathf.Round(radius * 10f) * 100f + travel));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Nake) return false;
            // Radius comes back in tenths and is divided by ten below. Example: 2501.2 gives 25,
            // so 2.5, and travel 1.2.
            float radius = Mathf.Floor(q.w / 100f);
            float travel = q.w - radius * 100f;
            Fx.PlaySound(CastSound, pos);
            Fx.UraharaNake(Tip(new Vector3(q.x, q.y, q.z)), pos, travel, radius / 10f, Impact);
            return true;
        }
    }

    // --- Tying Benihime ("Shibari Benihime"): snaps to the floor under the monster you aim at (or under
    // the aimed point) and, after a moment, holds every monster in its radius still for a few seconds,
    // hitting each one it holds. Refunded when there's no floor there. ---
    public class UraharaShibariSpell : SoulReaperSpell
    {
        private const int Shibari = Fx.UraharaShibariCode;

        protected override string Label { get { return "Shibari Benihime"; } }

        protected override void Cast()
        {
            Vector3 saightFrom, casterDir;
            Aim(out saightFrom, out casterDir);
            float range = Mathf.Clamp(Cfg.UraharaShibariRange.Value, 3f, 80f);
            Combat.TargetHit saight = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, saightFrom, casterDir, range, 0.4f);
            Vector3 center;
            // Aiming at a monster uses the floor under its feet; otherwise the floor under the
            // aimed point is used.
            if (!SoulReaperShared.Floor(saight.Npc != null ? saight.Npc.transform.position : saight.Point, out center))
            {
                Refund("no floor under the crosshair");
                return;
            }

            float radius = Mathf.Clamp(Cfg.UraharaShibariRadius.Value, 1f, 12f);
            float seconds = Mathf.Clamp(Cfg.UraharaShibariSeconds.Value, 0.5f, 30f);

            Vector3 launch;
            Vector3 from = PokeAim.WandTip(this, out launch) ? launch : saightFrom;

            NetworkIdentity caster = NetworkcasterIdentity;
            int dmg = Mathf.Max(0, Cfg.UraharaShibariEnemyDamage.Value);
            // Targets are gathered after a 0.3 second delay, so monsters that enter the radius in
            // that time are caught too.
            SoulReaperShared.Later(0.3f, delegate
            {
                if (!NetworkServer.active) return;
                int n = 0;
                foreach (NpcBehaviour npc in Combat.FindEnemies(center + Vector3.up, radius))
                {
                    // Monsters more than 3 units above or below the floor point are left out, even
                    // when inside the radius.
                    if (Mathf.Abs(npc.transform.position.y - center.y) > 3f) continue;
                    // Only monsters that NpcHold.Add accepts are hit and counted.
                    if (!NpcHold.Add(npc, "UraharaShibari", seconds)) continue;
                    SoulReaperShared.HitMonster(npc, dmg, Vector3.down, 0f, caster, true);
                    n++;
                }
                Plugin.Log.LogInfo("Shibari Benihime tangled " + n + " monster(s).");
            }, false);

            Send(Shibari, center,
                new Quaternion(from.x, from.y, from.z,
                    Mathf.Round(radius * 10f) * 1000f + seconds));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Shibari) return false;
            float radius = Mathf.Floor(q.w / 1000f);
            float seconds = q.w - radius * 1000f;
            Fx.PlaySound(CastSound, pos);
            Fx.UraharaShibari(Tip(new Vector3(q.x, q.y, q.z)), pos, radius / 10f, seconds);
            return true;
        }
    }

    // --- Opening ("Gate"): cast once to put a gate down on the floor under you, facing the way you're
    // pointing; cast again elsewhere to put a second one down. With two standing, a player who steps
    // onto one is sent out of the other, just ahead of it when there's floor there and no wall in the way.
    // A third gate replaces the oldest, and the gates go away after a configured time. ---
    public class UraharaGateSpell : SoulReaperSpell
    {
        internal const int GatePlaced = Fx.UraharaGatePlaceCode;
        internal const int GateLinked = Fx.UraharaGateLinkCode;
        internal const int GateCleared = Fx.UraharaGateClearCode;
        internal const int GateUsed = Fx.UraharaGateUseCode;

        protected override string Label { get { return "Gate"; } }

        protected override void Cast()
        {
            YAPYAP.Pawn caster = casterPawn;
            Vector3 pos;
            // With no floor found, the gate goes at the caster's own position.
            if (!SoulReaperShared.Floor(caster.transform.position, out pos)) pos = caster.transform.position;
            // Yaw in degrees around the vertical, with 0 along +Z. Facing +X gives 90. The runner
            // turns it back into a heading with Quaternion.Euler.
            float yaw = Mathf.Atan2(caster.transform.forward.x, caster.transform.forward.z) * Mathf.Rad2Deg;
            UraharaGateRunner.For(caster, this).Place(pos, yaw);
        }

        // The runner lives on the server and the gates are drawn on whoever can see them, so what it puts
        // up and takes down goes out through the spell's own sends.
        internal void SendFx(int code, Vector3 pos, Quaternion q)
        {
            Send(code, pos, q);
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == GatePlaced)
            {
                Fx.PlaySound(CastSound, pos);
                UraharaGateFx.Place((uint)Mathf.RoundToInt(q.x), Mathf.RoundToInt(q.y), pos, q.z, q.w);
                return true;
            }
            if (code == GateLinked)
            {
                UraharaGateFx.Link((uint)Mathf.RoundToInt(q.x), q.y);
                return true;
            }
            if (code == GateCleared)
            {
                UraharaGateFx.Clear((uint)Mathf.RoundToInt(q.x), Mathf.RoundToInt(q.y));
                return true;
            }
            if (code == GateUsed)
            {
                Fx.PlaySound(Impact, pos);
                Fx.UraharaGateUse(new Vector3(q.x, q.y, q.z), pos);
                return true;
            }
            return false;
        }
    }

    // One runner per caster, kept in a dictionary, so two people doing this at once don't confuse each
    // other's gates. Each player who passes through waits out a cooldown before the next pass, and the
    // round starting or ending takes the lot down.
    internal class UraharaGateRunner : MonoBehaviour
    {
        private class Gate
        {
            public int Id;
            public Vector3 Pos;
            public float Yaw;
        }

        private static readonly Dictionary<uint, UraharaGateRunner> ByCaster = new Dictionary<uint, UraharaGateRunner>();
        private static int serials;
        private readonly List<Gate> gates = new List<Gate>();
        private readonly Dictionary<YAPYAP.Pawn, float> cooling = new Dictionary<YAPYAP.Pawn, float>();
        private uint casterId;
        private UraharaGateSpell spell;
        private float until;

        public static UraharaGateRunner For(YAPYAP.Pawn caster, UraharaGateSpell spell)
        {
            UraharaGateRunner found;
            // Unity's null check makes a destroyed runner still in the dictionary count as
            // missing, so a new one is made.
            if (ByCaster.TryGetValue(caster.netId, out found) && found != null)
            {
                // The latest cast's spell object is the one used for sending from now on.
                found.spell = spell;
                return found;
            }
            UraharaGateRunner made = new GameObject("MOD_UraharaGates").AddComponent<UraharaGateRunner>();
            made.casterId = caster.netId;
            made.spell = spell;
            // This entry replaces any stale one for the same caster.
            ByCaster[caster.netId] = made;
            RoundEvents.Started += made.Kill;
            RoundEvents.Ended += made.Kill;
            return made;
        }

        public void Place(Vector3 at, float yaw)
        {
            if (gates.Count >= 2)  // A third gate replaces the oldest.
            {
                Gate spent = gates[0];
                gates.RemoveAt(0);
                Tell(UraharaGateSpell.GateCleared, spent.Pos, new Quaternion(casterId, spent.Id, 0f, 0f));
            }

            // serials is shared by every runner, so gate ids never repeat between casters. Clients
            // clear a gate by caster id plus gate id.
            var gate = new Gate { Id = ++serials, Pos = at, Yaw = yaw };
            gates.Add(gate);

            float seconds = Mathf.Clamp(Cfg.UraharaGateSeconds.Value, 5f, 600f);
            // Every placement restarts the timer, so both gates expire together, counted from the
            // newest one.
            until = Time.time + seconds;

            Tell(UraharaGateSpell.GatePlaced, at, new Quaternion(casterId, gate.Id, yaw, seconds));
            // This also fires after a third gate replaced the oldest, since the count is back to
            // two.
            if (gates.Count == 2)
                Tell(UraharaGateSpell.GateLinked, at, new Quaternion(casterId, seconds, 0f, 0f));
            Plugin.Log.LogInfo("Gate " + gates.Count + " of 2 placed.");
        }

        private void Tell(int code, Vector3 pos, Quaternion q)
        {
            // A failed send is only logged, so a missing or broken spell object doesn't stop the
            // runner's timing or teleports.
            try { if (spell != null) spell.SendFx(code, pos, q); }
            catch (Exception e) { Plugin.Log.LogWarning("Gate: a message couldn't be sent (" + e.Message + ")."); }
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }

            // On expiry, every remaining gate is cleared on clients before the runner is
            // destroyed.
            if (Time.time >= until)
            {
                foreach (Gate g in gates)
                    Tell(UraharaGateSpell.GateCleared, g.Pos, new Quaternion(casterId, g.Id, 0f, 0f));
                gates.Clear();
                Destroy(gameObject);
                return;
            }

            // Nothing teleports until both gates stand.
            if (gates.Count < 2) return;
            float use = Mathf.Clamp(Cfg.UraharaGateUseRadius.Value, 0.3f, 3f);
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (p == null || p.IsDead) continue;
                float cooltill;
                if (cooling.TryGetValue(p, out cooltill) && Time.time < cooltill) continue;
                for (int side = 0; side < 2; side++)
                {
                    Vector3 d = p.transform.position - gates[side].Pos;
                    // A player counts as on a gate within 1.6 units vertically and within the use
                    // radius horizontally.
                    if (Mathf.Abs(d.y) > 1.6f) continue;
                    d.y = 0f;
                    if (d.sqrMagnitude > use * use) continue;
                    Gate to = gates[1 - side];
                    Vector3 heading = Quaternion.Euler(0f, to.Yaw, 0f) * Vector3.forward;
                    Vector3 exit = to.Pos;
                    Vector3 onOut;
                    // By default the player exits onto the destination gate itself. They land 1.2
                    // units ahead only when there is floor there.
                    if (SoulReaperShared.Floor(to.Pos + heading * 1.2f, out onOut)    // Just ahead of the gate...
                        && !Combat.BlockedByWall(to.Pos + Vector3.up, onOut + Vector3.up, null, null))
                        exit = onOut;                 // ...when no wall is between it and the gate.
                    Vector3 from = p.transform.position;
                    p.SvTeleport(exit, false, false);
                    // The cooldown keeps the player from being sent straight back, since they
                    // arrive on or next to the other gate.
                    cooling[p] = Time.time + Mathf.Clamp(Cfg.UraharaGateCooldown.Value, 0.5f, 30f);
                    Tell(UraharaGateSpell.GateUsed, exit,
                        new Quaternion(from.x, from.y, from.z, 0f));
                    // One teleport per player per frame; the other gate isn't checked after a
                    // pass.
                    break;
                }
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            UraharaGateRunner mine;
            // The entry is removed only if it still points at this runner, so a newer runner for
            // the same caster keeps its entry.
            if (ByCaster.TryGetValue(casterId, out mine) && mine == this)
                ByCaster.Remove(casterId);
        }
    }

    // --- Decoy Body ("Decoy Body"): puts the game's decoy down where you're standing, shielded from harm,
    // and optionally hides you for a while. Every second the decoy draws monsters near it onto itself;
    // when its time is up it is removed and, if a blast radius is set, goes off where it stood. ---
    public class UraharaDecoySpell : SoulReaperSpell
    {
        private const int DecoyPlaced = Fx.UraharaDecoyCode;
        private const int DecoyBlown = Fx.UraharaDecoyBoomCode;

        protected override string Label { get { return "Decoy Body"; } }

        protected override void Cast()
        {
            YAPYAP.Pawn me = casterPawn;
            NetworkIdentity id = NetworkcasterIdentity;
            Vector3 where = me.transform.position;
            float seconds = Mathf.Clamp(Cfg.UraharaDecoySeconds.Value, 1f, 60f);
            float hide = Mathf.Clamp(Cfg.UraharaDecoyHideSeconds.Value, 0f, 60f);
            float lure = Mathf.Clamp(Cfg.UraharaDecoyLureRadius.Value, 3f, 80f);

            YAPYAP.Pawn decoy = Decoys.Spawn(where, me.transform.rotation, id, this, 0f);

            // The decoy can't be hurt while it stands.
            if (decoy != null)
            {
                try
                {
                    // Exceptions here are ignored, so the decoy still stands and lures even when
                    // it can't be made invulnerable.
                    if (decoy.Hurtbox != null) decoy.Hurtbox.SvIncreaseInvulnerableLocks();
                }
                catch (Exception)
                {
                }
            }

            // Hidden for the hide time, shown again when it runs out.
            if (hide > 0.1f)
            {
                // The timer's end callback shows the caster again, so the hide lasts exactly the
                // hide time.
                SoulReaperTimed.Start("UraharaHide" + me.netId, me, hide, null, delegate (SoulReaperTimed t)
                {
                    if (me != null) PlayerHide.Show(me, "UraharaDecoy");
                });
                PlayerHide.Hide(me, "UraharaDecoy");
            }

            // The tick runs more often than once a second. next limits the lure to ages 0, 1, 2
            // and so on.
            float next = 0f;
            SoulReaperTimed.Start("UraharaDecoy" + me.netId, me, seconds, delegate (SoulReaperTimed t)
            {
                if (decoy == null || t.Age < next) return;
                next = t.Age + 1f;
                foreach (NpcBehaviour npc in Combat.FindEnemies(decoy.transform.position, lure))
                    SoulReaperShared.Aggro(npc, decoy.netIdentity);
            }, delegate (SoulReaperTimed t)
            {
                if (decoy == null) return;
                // The position is read before the decoy is removed, for the blast and the effect.
                Vector3 at = decoy.transform.position;
                Decoys.Remove(decoy);
                if (!NetworkServer.active) return;
                float blast = Mathf.Clamp(Cfg.UraharaDecoyBlastRadius.Value, 0f, 10f);
                if (blast > 0.1f)
                    Combat.BlastArea(id, at + Vector3.up * 0.8f, blast,
                        Mathf.Max(0, Cfg.UraharaDecoyBlastDamage.Value), 0, 60, 7f, 0.4f);
                // The spell object may be gone by the time the decoy expires. The decoy is already
                // removed either way.
                try { if (this != null) Send(DecoyBlown, at, new Quaternion(blast, 0f, 0f, 0f)); }
                catch (Exception) { }
            });

            Send(DecoyPlaced, where, new Quaternion(me.netId, hide, 0f, 0f));
            Plugin.Log.LogInfo("Decoy Body" + (decoy == null ? " (no decoy: the game's decoy wasn't found)" : "") + ".");
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == DecoyPlaced)
            {
                YAPYAP.Pawn me = Named(q.x);
                // x carries the caster's netId and y the hide time. A hide time of 0.1 second or
                // less hides nothing locally.
                if (me != null && q.y > 0.1f) LocalHide.Add(me, "UraharaDecoy", q.y);
                Fx.PlaySound(CastSound, pos);
                Fx.UraharaStepOut(pos);
                return true;
            }
            if (code == DecoyBlown)
            {
                Fx.PlaySound(Impact, pos);
                Fx.UraharaBoom(pos, q.x);
                return true;
            }
            return false;
        }
    }
}
