/*
 * Finds the aimed point and, starting after 0.2 s, bursts damage at it every gap seconds for the
 * set number of cuts. Hits are summed into one log line when the run ends. Clients get the radius,
 * cut count and gap so they can draw a matching haze.
 */
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Sea of Clouds.  A haze that keeps cutting whatever stands in it.
    /// </summary>
    public class MuichiroSeaSpell : SanjiKitSpell
    {
        private const int SeaCode = Fx.MuichiroSeaCode;

        protected override string Label => "Sea of Clouds";

        protected override void Cast()
        {
            Vector3 aimOrigin;
            Vector3 aimDir;
            PokeAim.Get(casterPawn, out aimOrigin, out aimDir);
            Combat.TargetHit hit = Combat.CastForTarget(
                NetworkcasterIdentity, netIdentity, aimOrigin, aimDir,
                Mathf.Clamp(Cfg.MuichiroSeaRange.Value, 2f, 60f), 0.6f);
            Vector3 center = hit.Found ? hit.Point : hit.Point - aimDir * 0.6f;

            float radius = Mathf.Clamp(Cfg.MuichiroSeaRadius.Value, 0.5f, 12f);
            // cuts is an int but travels as a float in data.y, and Show rounds it back.
            int cuts = Mathf.Clamp(Cfg.MuichiroSeaCuts.Value, 1, 30);
            float gap = Mathf.Clamp(Cfg.MuichiroSeaCutEvery.Value, 0.05f, 3f);
            int npcDmg = Mathf.Max(0, Cfg.MuichiroSeaEnemyDamage.Value);
            int plDmg = Mathf.Max(0, Cfg.MuichiroSeaPlayerDamage.Value);
            int propDmg = Mathf.Max(0, Cfg.MuichiroSeaPropDamage.Value);
            float force = Mathf.Clamp(Cfg.MuichiroSeaForce.Value, 0f, 60f);
            NetworkIdentity caster = NetworkcasterIdentity;

            int total = 0;
            // The run lasts gap × (cuts − 1) after the 0.2 s start, so 5 cuts 0.5 s apart span 2
            // s, and a single cut gives a length of 0.
            SanjiKitRepeat.Run("MuichiroSea", 0.2f, gap, gap * (cuts - 1), delegate (int i)
            {
                // Damage and force were read once at cast, so every cut in the run uses the same
                // numbers.
                total += SanjiKit.Burst(caster, center, radius, npcDmg, plDmg, propDmg, force, 0.2f);
                return true;
            }, delegate ()
            {
                Plugin.Log.LogInfo(string.Format("Sea of Clouds: {0} hit(s).", total));
            });

            Send(SeaCode, center, new Quaternion(radius, cuts, gap, 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != SeaCode)
            {
                return false;
            }

            GameObject go = new GameObject("MOD_MuichiroSeaFx");
            MuichiroHazeFx fx = go.AddComponent<MuichiroHazeFx>();
            fx.Init(position, data.x, Mathf.RoundToInt(data.y), data.z);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
