/*
 * Three instant-cast spells that do their gameplay work on the server and then replay the visuals
 * on every client through the spell's effect RPC, carrying their numbers inside the Quaternion
 * argument. Shared Sight turns the caster's recorded trail into one path-segment effect per pair
 * of points, then sends monster reveals and a mark on the caster. Regeneration hands the healing
 * to a runner object that drips health in over time. Lanza schedules a delayed area blast and
 * sends one effect whose w packs both the flight time and the radius. Each activation returns
 * early off the server or without a caster, and logs any exception instead of throwing.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // --- Shared Sight: shows every player the way you've walked lately as a green path, and marks up to
    // sixteen monsters near you, for a while. ---
    public class UlquiorraSightSpell : Spell
    {
        /// <summary>
        /// The codes are cast to SpellEffectType so they can use the existing effect RPC; the
        /// switch in the handler needs them to be distinct constants.
        /// </summary>
        private const int SightLink = Fx.UlquiorraSightPathCode;
        private const int SightPoint = Fx.UlquiorraSightRevealCode;
        private const int SightStamp = Fx.UlquiorraSightEyeCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // spellData is filled before base.Awake runs, so the base class already sees it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
            UlquiorraTrail.Ensure();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                UlquiorraTrail.Ensure();
                float shownFor = Mathf.Clamp(Cfg.UlquiorraSightSeconds.Value, 2f, 120f);
                List<Vector3> path = UlquiorraTrail.Of(casterPawn);
                // The caster's current position is appended so the last segment ends where the
                // caster stands now.
                path.Add(casterPawn.transform.position);

                // N points give N-1 segments, so a trail plus the current spot of 4 points sends 3
                // effects; a single point sends none.
                for (int i = 0; i + 1 < path.Count; i++)
                {
                    Vector3 a = path[i] + Vector3.up * 0.3f;
                    Vector3 b = path[i + 1] + Vector3.up * 0.3f;
                    // Both ends are lifted 0.3 units. The segment's far end travels in x, y and z,
                    // and the display time in w.
                    RpcPlayEffect((SpellEffectType)SightLink, a, new Quaternion(b.x, b.y, b.z, shownFor));
                }

                int up = 0;
                foreach (NpcBehaviour npc in Combat.FindEnemies(casterPawn.transform.position,
                    Mathf.Clamp(Cfg.UlquiorraSightRadius.Value, 1f, 100f)))
                {
                    // Null entries are skipped without counting; once 16 reveals are sent, the
                    // rest are passed over rather than breaking out of the loop.
                    if (npc == null || up >= 16) continue;
                    up++;
                    // The monster's netId goes as a float in x and is rounded back to a uint on
                    // receipt.
                    RpcPlayEffect((SpellEffectType)SightPoint, npc.CenterPosition,
                        new Quaternion(npc.netId, shownFor, 0f, 0f));
                }

                RpcPlayEffect((SpellEffectType)SightStamp, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, shownFor, 0f, 0f));
                Plugin.Log.LogInfo("Shared Sight: " + path.Count + " path point(s), " + up +
                                   " monster(s) shown to the team.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Shared Sight failed: " + ex);
            }
        }

        /// <summary>
        /// Mirror's body of the effect RPC as run on each client. Each code reads its own layout of
        /// the Quaternion, and unknown codes fall through to the base effects.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case SightLink:
                    Fx.UlquiorraSightPath(position, new Vector3(rotation.x, rotation.y, rotation.z), rotation.w);
                    break;
                case SightPoint:
                    // The display time is clamped again on receipt, to 0.5 to 120 seconds.
                    SaiRevealFx.Reveal((uint)Mathf.RoundToInt(rotation.x),
                        Mathf.Clamp(rotation.y, 0.5f, 120f), Fx.UlquiorraGreen);
                    break;
                case SightStamp:
                    Fx.UlquiorraSightEye(SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x)), rotation.y);
                    break;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }

    // --- Regenerating: pours a health quota back into yourself over a few seconds. Refunded when you're
    // not hurt. ---
    public class UlquiorraRegenSpell : Spell
    {
        private const int Regen = Fx.UlquiorraRegenCode;

        public override bool IsInstantCast { get { return true; } }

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
                // A caster already at full health gets the cast refunded, and no runner or effect
                // is made.
                if (SakuraHeal.Full(casterPawn)) { OrihimeKit.Refund(this, "Regeneration", "you're not hurt"); return; }

                float seconds = Mathf.Clamp(Cfg.UlquiorraRegenSeconds.Value, 0.5f, 60f);
                int health = Mathf.Clamp(Cfg.UlquiorraRegenHealth.Value, 1, 1000);

                // The runner lives on its own GameObject and destroys it when done, so nothing
                // here keeps a reference to it.
                var go = new GameObject("MOD_UlquiorraRegen");
                go.AddComponent<UlquiorraRegenRunner>().Init(casterPawn, health, seconds);
                SakuraHeal.Flash(casterPawn);

                // x carries the caster's netId and y the duration, read back by the handler below.
                RpcPlayEffect((SpellEffectType)Regen, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo("Regeneration: " + health + " health over " +
                                   seconds.ToString("0.#") + "s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Regeneration failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Regen)
                Fx.UlquiorraRegen(Who.Named(rotation.x, OrihimeKit.CasterOf(this)), rotation.y);
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Drips the health back in: gives whole numbers as it goes and puts what's left in at the end, so the
    // full amount arrives. Stands down when the pawn is gone or dead, or the round starts or ends.
    internal class UlquiorraRegenRunner : MonoBehaviour
    {
        private Pawn pawn;
        private float perSecond;
        private float until;
        /// <summary>
        /// owed accumulates fractional health between frames until enough has built up to hand out.
        /// </summary>
        private float owed;

        public void Init(Pawn pawn, int health, float seconds)
        {
            this.pawn = pawn;
            // With 50 health over 4 seconds this is 12.5 per second. The only caller here clamps
            // seconds to at least 0.5, so the division never sees zero.
            perSecond = health / seconds;
            until = Time.time + seconds;
            // Both subscriptions are removed in OnDestroy, so a destroyed runner doesn't stay
            // hooked to round events.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // Unity's null check is false for a destroyed component, so a late event on an already
            // destroyed runner does nothing.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Ending early this way skips the final top-up, so a caster who dies or leaves gets
            // only what was already given.
            if (!NetworkServer.active || pawn == null || pawn.IsDead) { Destroy(gameObject); return; }

            owed += perSecond * Time.deltaTime;
            int give = Mathf.FloorToInt(owed);
            // Health is handed out in chunks of at least 2. At 12.5 per second and 60 frames per
            // second, each frame adds about 0.21, so a chunk of 2 goes out roughly every tenth
            // frame.
            if (give >= 2)
            {
                SakuraHeal.Quiet(pawn, give);
                owed -= give;
            }
            if (Time.time >= until)
            {
                // The leftover is rounded up when it is at least half: an owed 1.3 heals 2, while
                // 0.4 is dropped.
                if (owed >= 0.5f) SakuraHeal.Quiet(pawn, Mathf.CeilToInt(owed));
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    // --- Lightning Raid ("Lanza del Relampago"): a spear thrown from beside your chest to where you aim.
    // After a short wind-up and its flight time it blasts everything within its radius, monsters, players
    // and props each taking their own configured damage. ---
    public class UlquiorraLanzaSpell : Spell
    {
        private const float Hold = 0.5f;   // How long the wind-up lasts before the spear is thrown.
        private const int Lanza = Fx.UlquiorraLanzaCode;

        public override bool IsInstantCast { get { return true; } }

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
                Vector3 saightFrom, saightDir;
                PokeAim.Get(casterPawn, out saightFrom, out saightDir);
                NetworkIdentity caster = NetworkcasterIdentity;
                Combat.TargetHit saight = Combat.CastForTarget(
                    caster, netIdentity, saightFrom, saightDir,
                    Mathf.Clamp(Cfg.UlquiorraLanzaRange.Value, 3f, 100f), Hold);
                // With no target found, the point is pulled 0.3 units back along the aim toward
                // the caster.
                Vector3 point = saight.Found ? saight.Point : saight.Point - saightDir * 0.3f;

                // The spear starts above the chest and a little to the caster's right, which is
                // also the start point sent to clients.
                Vector3 from = OrihimeKit.Chest(casterPawn) + Vector3.up * 0.4f + casterPawn.transform.right * 0.3f;
                // Flight time is distance over speed, limited to 0.05 to 5 seconds. For example,
                // 30 units at speed 40 gives 0.75 seconds.
                float travel = Mathf.Clamp(
                    Vector3.Distance(from, point) / Mathf.Clamp(Cfg.UlquiorraLanzaSpeed.Value, 5f, 120f),
                    0.05f, 5f);
                float radius = Mathf.Clamp(Cfg.UlquiorraLanzaRadius.Value, 1f, 15f);

                // The blast fires after the wind-up plus the flight, the same two times the client
                // visuals are given.
                OrihimeLater.Run(Hold + travel, "Lanza del Relampago", delegate
                {
                    // The damage settings are read inside the delegate, so they take the values
                    // current when the blast goes off, not at cast time.
                    int hit = Combat.BlastArea(caster, point, radius,
                        Mathf.Max(0, Cfg.UlquiorraLanzaEnemyDamage.Value), Mathf.Max(0, Cfg.UlquiorraLanzaPlayerDamage.Value),
                        Mathf.Max(0, Cfg.UlquiorraLanzaPropDamage.Value), 35f, 0.4f);
                    Plugin.Log.LogInfo("Lanza del Relampago hit " + hit + " thing(s).");
                });

                // w packs the radius in tenths times ten, plus the travel time. Radius 3 and
                // travel 0.75 give 300 + 0.75 = 300.75. The travel clamp of at most 5 keeps it
                // below 10, so the two parts don't mix.
                RpcPlayEffect((SpellEffectType)Lanza, point,
                    new Quaternion(from.x, from.y, from.z, travel + Mathf.Round(radius * 10f) * 10f));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Lanza del Relampago failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Lanza)
            {
                // Unpacking 300.75 gives floor(30.075) = 30, which divided by 10 is radius 3. The
                // travel is 300.75 minus 300, which is 0.75.
                float radius = Mathf.Floor(rotation.w / 10f) / 10f;
                float travel = rotation.w - Mathf.Floor(rotation.w / 10f) * 10f;
                // The radius is held to at least 1 for the visual, and the impact sound comes from
                // spellData when it is present.
                Fx.UlquiorraLanza(OrihimeKit.CasterOf(this), new Vector3(rotation.x, rotation.y, rotation.z), position,
                    Hold, travel, Mathf.Max(1f, radius), spellData != null ? spellData.impactEvent : new EventReference());
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
