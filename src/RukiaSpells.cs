using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    // ===================== Tsukishiro — Excessive Ice Age =====================
    // After a short delay everything inside a wide sphere at the target
    // freezes: monsters are held and take the damage, loose objects are
    // smashed.

    public class RukiaTsukishiroSpell : SoulReaperSpell
    {
        private const int TsukishiroFx = Fx.RukiaTsukishiroCode;

        protected override string Label => "Tsukishiro";

        protected override void Cast()
        {
            Aim(out Vector3 eye, out Vector3 dir);
            float range = Mathf.Clamp(Cfg.RukiaTsukishiroRange.Value, 3f, 80f);
            // The ray may stop on a monster, a player or plain geometry; any of the three can be
            // the target.
            Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, dir,
                range, 0.3f);

            // centre it on the ground under whatever the crosshair is on,
            // not on the point the ray happened to stop at
            if (!SoulReaperShared.Floor(hit.Npc != null ? hit.Npc.transform.position
                    : hit.Player != null ? hit.Player.transform.position : hit.Point, out Vector3 hitPoint))
            {
                // No charge is spent when no floor can be found.
                Refund("no floor under the crosshair");
                return;
            }

            float radius = Mathf.Clamp(Cfg.RukiaTsukishiroRadius.Value, 1f, 12f);
            float delay = Mathf.Clamp(Cfg.RukiaTsukishiroDelay.Value, 0f, 3f);
            float freeze = Mathf.Clamp(Cfg.RukiaTsukishiroFreezeSeconds.Value, 0.5f, 30f);

            // the blast: wait for the shell to close, then, server-side, hit
            // whatever is caught in it — monsters take the damage and the
            // freeze together. Victims are gathered at the moment of the blast.
            NetworkIdentity rukCaster = NetworkcasterIdentity;
            int rukDmg = Mathf.Max(0, Cfg.RukiaTsukishiroEnemyDamage.Value);
            int rukProp = Mathf.Max(0, Cfg.RukiaTsukishiroPropDamage.Value);
            SoulReaperShared.Later(delay, () =>
            {
                // The delayed callback can run after the server has stopped; then nothing is hit.
                if (!NetworkServer.active) return;
                int frozenCount = 0;
                foreach (NpcBehaviour npc in Combat.FindEnemies(hitPoint + Vector3.up, radius + 0.5f))
                {
                    if (Mathf.Abs(npc.transform.position.y - hitPoint.y) > 3f) continue;
                    NpcHold.Add(npc, "RukiaTsukishiro", freeze);
                    SoulReaperShared.HitMonster(npc, rukDmg, Vector3.up, 0f, rukCaster, true);
                    frozenCount++;
                }
                // and everything loose goes too
                Combat.SmashObjects(rukCaster, hitPoint + Vector3.up * 0.5f, radius,
                    rukProp, 2f);
                Plugin.Log.LogInfo($"Tsukishiro froze {frozenCount} monster(s).");
            }, false);

            // Payload: x radius, y delay, z freeze seconds, in the order OnFx hands them to the
            // effect.
            Send(TsukishiroFx, hitPoint, new Quaternion(radius, delay, freeze, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != TsukishiroFx) return false;
            Fx.PlaySound(CastSound, pos);
            Fx.RukiaTsukishiro(pos, q.x, q.y, q.z);
            return true;
        }
    }

    // ===================== Hakuren — the freezing wind =====================
    // A travelling wave: a strip of frost slides along the cast line,
    // freezing and hurting whatever it sweeps.

    public class RukiaHakurenSpell : SoulReaperSpell
    {
        private const int HakurenFx = Fx.RukiaHakurenCode;

        protected override string Label => "Hakuren";

        protected override void Cast()
        {
            Aim(out Vector3 eye, out Vector3 cfwd);
            Transform cast = casterPawn.transform;
            Vector3 fwd = SoulReaperShared.Flat(cfwd);
            // from just in front of the caster
            Vector3 from = cast.position + Vector3.up * 0.8f + fwd * 0.6f;
            // how far the beam can really go: a wall between you and the
            // far end doesn't get frozen THROUGH — it stops at the wall
            float want = Mathf.Clamp(Cfg.RukiaHakurenLength.Value, 3f, 60f);
            // A wall closer than 1.5 m still leaves a 1.5 m strip.
            float length = Mathf.Max(1.5f, Combat.FreeDistance(from, fwd, want, 0.5f, cast));
            float width = Mathf.Clamp(Cfg.RukiaHakurenWidth.Value, 1f, 10f);
            float travel = Mathf.Clamp(Cfg.RukiaHakurenTravelSeconds.Value, 0.15f, 3f);

            GameObject go = new GameObject("MOD_RukiaHakuren");
            go.AddComponent<RukiaHakurenRunner>().Init(NetworkcasterIdentity,
                from, fwd, length, width, travel);

            // fwd is flat, so only x and z are sent. Width and travel share w: round(width*10)*100
            // + travel. For example, width 2.4 and travel 0.8 give 2400.8. This decodes only
            // because travel stays under 100, and width survives only to 0.1.
            Send(HakurenFx, from, new Quaternion(fwd.x, fwd.z, length,
                Mathf.Round(width * 10f) * 100f + travel));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != HakurenFx) return false;
            // Decoding 2400.8: floor(2400.8/100) = 24, so width 2.4; travel = 2400.8 - 2400 = 0.8.
            float width = Mathf.Floor(q.w / 100f);
            float travel = q.w - width * 100f;
            Fx.PlaySound(CastSound, pos);
            Fx.RukiaHakuren(pos, new Vector3(q.x, 0f, q.y), q.z, width / 10f, travel);
            return true;
        }
    }

    // Server-side strip of ice: every tick it freezes what the wave has
    // swept (over the distance gained since last tick, so nothing inside
    // its width escapes) and slides on until the travel time's out.
    internal class RukiaHakurenRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 start;
        private Vector3 dir;
        private float length;
        private float width;
        private float travel;
        private float t;
        private float done;
        /// <summary>
        /// Each victim is struck at most once per wave, even if later ticks sweep it again.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> hit = new HashSet<UnityEngine.Object>();

        public void Init(NetworkIdentity caster, Vector3 start, Vector3 dir, float length, float width, float travel)
        {
            this.caster = caster;
            this.start = start;
            this.dir = dir;
            this.length = length;
            this.width = width;
            this.travel = travel;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        // the wind blows for one round; when it changes it just stops
        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Only the server applies damage and holds; anywhere else the runner removes itself.
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            t += Time.deltaTime;
            // The front moves linearly. With length 12 and travel 0.6, it is at 6 after 0.3 s.
            // Each tick sweeps only the done→frontier piece.
            float frontier = length * Mathf.Clamp01(t / travel);
            if (frontier > done)
            {
                Vector3 a = start + dir * done;
                Vector3 b = start + dir * frontier;
                int enemyDmg = Mathf.Max(0, Cfg.RukiaHakurenEnemyDamage.Value);
                int playerDmg = Mathf.Max(0, Cfg.RukiaHakurenPlayerDamage.Value);
                int propDmg = Mathf.Max(0, Cfg.RukiaHakurenPropDamage.Value);
                float freeze = Mathf.Clamp(Cfg.RukiaHakurenFreezeSeconds.Value, 0f, 10f);
                foreach (Combat.Victim v in Combat.GatherCapsule(caster, a, b, width * 0.5f, false))
                {
                    // Victims without a key are skipped, as are ones already in the set.
                    if (v.Key == null || !hit.Add(v.Key)) continue;
                    if (v.Npc != null)
                    {
                        v.Npc.CollisionHitThisFrame = false;
                        // A freeze of 0 skips the hold but still strikes.
                        if (freeze > 0f) NpcHold.Add(v.Npc, "RukiaHakuren", freeze);
                    }
                    Combat.Strike(v, caster, dir + Vector3.up * 0.2f, enemyDmg, playerDmg, propDmg, 3f);
                }
                done = frontier;
            }
            // This check runs after the sweep, so the tick that reaches the full length still
            // sweeps the last piece before the runner goes.
            if (t >= travel) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // ===================== Rikujokoro — the Six-Dimension Cage =====================
    // A cage of light forms around a monster and holds it still for a few
    // seconds; it takes a hit just after the cage closes.

    public class RukiaRikujokoroSpell : SoulReaperSpell
    {
        private const int RikujokoroFx = Fx.RukiaRikujokoroCode;

        protected override string Label => "Rikujokoro";

        protected override void Cast()
        {
            Aim(out Vector3 eye, out Vector3 dir);
            float range = Mathf.Clamp(Cfg.RukiaRikujokoroRange.Value, 3f, 80f);
            Combat.TargetHit hit = Combat.CastForMonster(NetworkcasterIdentity, netIdentity,
                eye, dir, range, 0.8f);
            NpcBehaviour target = hit.Npc;
            // Protected monsters are refused, and the charge is returned.
            if (target == null || Combat.IsProtectedNpc(target))
            {
                Refund("no monster under the crosshair");
                return;
            }

            float secs = Mathf.Clamp(Cfg.RukiaRikujokoroSeconds.Value, 0.5f, 30f);
            // held a little longer than the cage lasts
            if (!NpcHold.Add(target, "RukiaRikujokoro", secs + 0.35f))
            {
                Refund("that monster can't be held");
                return;
            }

            // hurts it (through the freeze) shortly after the cage closes
            NetworkIdentity rukCaster = NetworkcasterIdentity;
            int rukCage = Mathf.Max(0, Cfg.RukiaRikujokoroEnemyDamage.Value);
            SoulReaperShared.Later(0.35f, () => SoulReaperShared.HitMonster(target, rukCage, Vector3.down, 0f, rukCaster, true), false);

            Send(RikujokoroFx, target.CenterPosition, new Quaternion(
                target.netId, secs, 0f, 0f));
            Plugin.Log.LogInfo($"Rikujokoro pinned {target.name}.");
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != RikujokoroFx) return false;
            Fx.PlaySound(Impact, pos);
            // netId travels as a float; it is rounded back to an integer.
            Fx.RukiaRikujokoro((uint)Mathf.RoundToInt(q.x), pos, q.y);
            return true;
        }
    }

    // ===================== Tenteikura — the Kurohitsugi =====================
    // A black ward forms around the caster for a while.

    public class RukiaTenteikuraSpell : SoulReaperSpell
    {
        private const int TenteikuraFx = Fx.RukiaTenteikuraCode;

        protected override string Label => "Tenteikura";

        protected override void Cast()
        {
            float secs = Mathf.Clamp(Cfg.RukiaTenteikuraSeconds.Value, 3f, 300f);
            // The payload order here is seconds then caster netId, which is the reverse of the
            // other spells; OnFx reads q.y as the caster.
            Send(TenteikuraFx, casterPawn.transform.position, new Quaternion(
                secs, casterPawn.netId, 0f, 0f));
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != TenteikuraFx) return false;
            Fx.PlaySound(CastSound, pos);
            Fx.RukiaTenteikura(Named(q.y), pos, q.x);
            return true;
        }
    }

    // ===================== Hakka no Togame =====================


    public class RukiaHakkaSpell : SoulReaperSpell
    {
        private const int HakkaFx = Fx.RukiaHakkaCode;

        protected override string Label => "Hakka no Togame";

        protected override void Cast()
        {
            float radius = Mathf.Clamp(Cfg.RukiaHakkaRadius.Value, 2f, 25f);
            float freeze = Mathf.Clamp(Cfg.RukiaHakkaFreezeSeconds.Value, 0.5f, 10f);
            int enemyDamage = Mathf.Max(0, Cfg.RukiaHakkaEnemyDamage.Value);
            int propDamage = Mathf.Max(0, Cfg.RukiaHakkaPropDamage.Value);

            Pawn me = casterPawn;
            NetworkIdentity caster = NetworkcasterIdentity;
            Vector3 center = me.transform.position;

            // holds the caster planted for the freeze and shields them
            // until the blast
            GameParts.HoldInPlace(me, freeze);
            // The shield's own timeout is 0.3 s past the blast. The callback removes it at the
            // blast, and the timeout still ends it if the callback returns early.
            PlayerShield.Add(me, "RukiaHakka", freeze + 0.3f);

            List<NpcBehaviour> frozen = new List<NpcBehaviour>();
            foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
            {
                if (Combat.BlockedByWall(center + Vector3.up, npc.CenterPosition, me.transform, npc.transform)) continue;
                // Only monsters the hold accepts get the blast. Their hold, at freeze + 0.2, still
                // runs when the blast lands.
                if (NpcHold.Add(npc, "RukiaHakka", freeze + 0.2f)) frozen.Add(npc);
            }

            SoulReaperShared.Later(freeze, () =>
            {
                if (!NetworkServer.active) return;
                foreach (NpcBehaviour npc in frozen)
                {
                    // A monster killed or destroyed during the freeze is skipped.
                    if (npc == null || npc.IsKilled) continue;
                    // Each monster is pushed horizontally away from where the caster stood at cast
                    // time.
                    Vector3 away = SoulReaperShared.Flat(npc.transform.position - center);
                    SoulReaperShared.HitMonster(npc, enemyDamage, away, 4f, caster, true);
                }
                Combat.SmashObjects(caster, center + Vector3.up, radius,
                    propDamage, 4f);
                if (me != null) PlayerShield.Remove(me, "RukiaHakka");
            }, false);

            Send(HakkaFx, center, new Quaternion(radius, freeze, casterPawn.netId, 0f));
            // This counts the monsters held at cast time, not the ones hit at the blast.
            Plugin.Log.LogInfo($"Hakka no Togame froze {frozen.Count} monster(s).");
        }

        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != HakkaFx) return false;
            Fx.PlaySound(CastSound, pos);
            Fx.RukiaHakka(Named(q.z), pos, q.x, q.y, Impact);
            return true;
        }
    }
}
