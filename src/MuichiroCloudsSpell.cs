/*
 * Runs a timed mist zone fixed where the caster stood. The server hides the caster, broadcasts one
 * packet for the cloud, then a repeating callback strikes one random living monster inside the
 * radius on each tick, and a finish callback unhides the caster and logs the strike count. Show
 * runs on each receiver and unpacks the Quaternion fields. For the cloud, x is the radius, y the
 * seconds and z the caster's net id. For a strike, x and y hold the x and z parts of the flat hit
 * direction.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Obscuring Clouds — a circle of mist under the caster. The caster hides in the
    // cloud while it lasts, and at every interval one monster inside it is struck.
    public class MuichiroCloudsSpell : SanjiKitSpell
    {
        const string HideKey = "MuichiroClouds";

        protected override string Label { get { return "Obscuring Clouds"; } }

        protected override void Cast()
        {
            Vector3 center = casterPawn.transform.position;
            float radius = Mathf.Clamp(Cfg.MuichiroCloudsRadius.Value, 3f, 50f);
            float seconds = Mathf.Clamp(Cfg.MuichiroCloudsSeconds.Value, 1f, 60f);
            float interval = Mathf.Clamp(Cfg.MuichiroCloudsStrikeEvery.Value, 0.1f, 10f);
            int dmg = Mathf.Max(0, Cfg.MuichiroCloudsEnemyDamage.Value);
            NetworkIdentity caster = NetworkcasterIdentity;
            Pawn pawn = casterPawn;

            // The key returned here, not the constant, is the one the finish callback hands back
            // to PlayerHide.Show, so both calls must use this same value. The constant is still
            // used as the repeat's name and as the LocalHide key on clients.
            string hideKey = HoldKeys.New(HideKey);
            PlayerHide.Hide(pawn, hideKey);
            Send(Fx.MuichiroCloudsCode, center, new Quaternion(radius, seconds, pawn.netId, 0f));

            // Captured by both delegates: the tick callback increments it and the finish callback
            // reads it for the log.
            int strikes = 0;
            // Waves start a beat after the cloud appears; each wave strikes one
            // randomly chosen monster inside the cloud.
            SanjiKitRepeat.Run(HideKey, 0.6f, interval, seconds - 0.6f, delegate(int i)
            {
                // Returning false here ends the work for a missing or dead caster; every other
                // path below returns true.
                if (pawn == null || pawn.IsDead) return false;       // caster downed
                List<NpcBehaviour> enemies = Combat.FindEnemies(center, radius);
                // Dead or destroyed entries are dropped before the pick, so the random index only
                // lands on a living monster. An empty cloud skips the tick but still returns true.
                enemies.RemoveAll(n => n == null || n.IsKilled);
                if (enemies.Count == 0) return true;
                NpcBehaviour target = enemies[Random.Range(0, enemies.Count)];
                // Knockback runs horizontally from the cloud's centre to the target. The same
                // direction is sent to clients, so the slash faces the way the hit went.
                Vector3 dir = SanjiKit.Flat(target.CenterPosition - center);
                Combat.HitNpc(target, dmg, dir, 4f, caster);
                strikes++;
                Send(Fx.MuichiroCloudsStrikeCode, target.CenterPosition, new Quaternion(dir.x, dir.z, 0f, 0f));
                return true;
            }, delegate
            {
                if (pawn != null) PlayerHide.Show(pawn, hideKey);   // caster steps back out
                Plugin.Log.LogInfo("Obscuring Clouds: " + strikes + " strike(s).");
            });
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code == Fx.MuichiroCloudsCode)
            {
                // The caster's net id travelled as a float in z. Only the caster's own client adds
                // the local hide, and it lasts for the sent seconds.
                Pawn pawn = SanjiKit.ById<Pawn>(SanjiKit.Id(data.z));
                if (pawn != null && pawn.isLocalPlayer) LocalHide.Add(pawn, HideKey, data.y);
                new GameObject("MOD_MuichiroCloudsFx").AddComponent<MuichiroMistFx>()
                    .Init(position, data.x, data.y, true);
                Fx.PlaySound(CastSound, position);
                return true;
            }
            if (code == Fx.MuichiroCloudsStrikeCode)
            {
                // The flat strike direction is rebuilt with y set to zero.
                Fx.Slash(position, new Vector3(data.x, 0f, data.y),
                         MuichiroColors.Core, MuichiroColors.Edge, 1.1f, 1, 2);
                Fx.PlaySound(Impact, position);
                return true;
            }
            return false;
        }
    }
}
