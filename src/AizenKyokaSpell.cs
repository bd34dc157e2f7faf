using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Kyoka Suigetsu: the caster is hidden for a while and an invulnerable decoy runs off ahead,
    // drawing the monsters around onto itself. When time runs out the decoy goes and he shows again.
    // ToF 16203: caster id, seconds, _, _ — 16204: end, caster id.
    public class AizenKyokaSpell : SoulReaperSpell
    {
        protected override string Label { get { return "Kyoka Suigetsu"; } }
        protected override void Cast()
        {
            Pawn me = casterPawn;
            NetworkIdentity caster = NetworkcasterIdentity;
            Vector3 eye, fwd;
            Aim(out eye, out fwd);
            float seconds = Mathf.Clamp(Cfg.AizenKyokaSeconds.Value, 1, 60);
            float lure = Mathf.Clamp(Cfg.AizenKyokaLureRadius.Value, 3, 80);
            float dash = Mathf.Clamp(Cfg.AizenKyokaRunDistance.Value, 3, 60);
            Vector3 body = me.transform.position;
            Vector3 flat = SoulReaperShared.Flat(fwd);
            // Spawn may return null. The caster is then still hidden and the timer still runs,
            // just without a decoy or goal object.
            Pawn decoy = Decoys.Spawn(body, Quaternion.LookRotation(flat), caster, this, 0f);
            Transform goal = null;
            if (decoy != null)
            {
                // the decoy can't be hurt
                try { if (decoy.Hurtbox != null) decoy.Hurtbox.SvIncreaseInvulnerableLocks(); }
                catch (System.Exception) { }
                Vector3 away;
                SoulReaperShared.DashPoint(me, flat, dash, out away);
                // A bare object gives the decoy a point to run to, and it is destroyed when the
                // timer ends.
                goal = new GameObject("MOD_AizenIllusionGoal").transform;
                goal.position = away;
                Decoys.Send(decoy, goal, true);
            }
            // once a second the monsters near him and near the decoy turn on the decoy
            float next = 0f;
            // Next starts at 0, so the first pull happens at once and then once a second. Monsters
            // within the full lure radius of the caster and half of it around the decoy are turned
            // onto the decoy.
            SoulReaperTimed.Start("AizenKyoka" + me.netId, me, seconds, delegate(SoulReaperTimed t)
            {
                if (decoy == null || decoy.IsDead || t.Age < next) return;
                next = t.Age + 1f;
                foreach (NpcBehaviour m in Combat.FindEnemies(me.transform.position, lure))
                    SoulReaperShared.Aggro(m, decoy.netIdentity);
                foreach (NpcBehaviour m in Combat.FindEnemies(decoy.transform.position, lure * 0.5f))
                    SoulReaperShared.Aggro(m, decoy.netIdentity);
            }, delegate(SoulReaperTimed t)
            {
                // With the decoy gone, the clearing plays where the caster stood at cast time.
                Vector3 at = decoy != null ? decoy.transform.position : body;
                if (decoy != null) Decoys.Remove(decoy);
                if (goal != null) Object.Destroy(goal.gameObject);
                if (me != null) PlayerHide.Show(me, "AizenKyoka");
                try
                {
                    // the mirror clearing, at the spot it ended: the id's pawn may be gone
                    if (this != null && NetworkServer.active)
                        Send(Fx.AizenKyokaEndCode, at, new Quaternion(me != null ? (int)me.netId : 0, 0, 0, 0));
                }
                catch (System.Exception) { }
            });
            // The host hides him here; clients hide him through 16203 for the same seconds.
            PlayerHide.Hide(me, "AizenKyoka");
            Send(Fx.AizenKyokaCode, body, new Quaternion(me.netId, seconds, 0, 0));
            Plugin.Log.LogInfo("Kyoka Suigetsu for " + seconds.ToString("0") + "s" +
                (decoy == null ? " (no illusion: the game's decoy wasn't found)" : "") + ".");
        }
        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code == Fx.AizenKyokaCode)
            {
                Pawn me = Named(q.x);
                if (me != null) LocalHide.Add(me, "AizenKyoka", q.y);
                Fx.PlaySound(CastSound, pos);
                Fx.AizenMirror(pos, true);
                return true;
            }
            if (code == Fx.AizenKyokaEndCode)
            {
                Pawn me = Named(q.x);
                if (me != null) LocalHide.Remove(me, "AizenKyoka");
                Fx.AizenMirror(pos, false);
                // The clearing plays both where the decoy ended and where the caster now stands.
                if (me != null) Fx.AizenMirror(me.transform.position, false);
                return true;
            }
            return false;
        }
    }
}
