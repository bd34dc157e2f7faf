/*
 * On the server, gathers monsters near the caster, keeps the nearest few and hands them to a
 * runner that catches, holds and then kills each one on its own timer. The spell filters
 * candidates by usability, height and walls, and sorts them by distance. It broadcasts one area
 * effect, then creates a ShikamaruMassRunner with the trimmed list. Each frame the runner advances
 * a shared clock and moves every victim from waiting to caught (hold under a per-runner key,
 * zero-damage hit, grab effect) to killed or released. The runner refunds the cast if nothing
 * could be caught, and it releases its holds when destroyed.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using YAPYAP;
using UnityEngine;
using FMODUnity;

namespace JujutsuWand
{
    // --- Mass Shadow Possession: many monsters are caught at once ----------------
    // Every usable monster in a circle around you (up to a cap, nearest first) is
    // caught in turn by its distance, held for the pull time and then dragged into
    // the darkness.
    // ---------------------------------------------------------------------------
    public class ShikamaruMassSpell : Spell
    {
        /// <summary>
        /// Catch times scale with distance over this window: a monster at the circle's edge is
        /// caught 1.2 s after the runner starts, and one at the centre is caught at once.
        /// </summary>
        public const float Spread = 1.2f; // seconds over which the catches are spread

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // The store is consulted only when no spellData was assigned, so an existing value is
            // kept.
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server picks targets and starts the runner; clients only see the RPC
            // effects.
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                Transform src = casterPawn.transform;
                Vector3 center = src.position;
                // Config is bounded here, so a radius of 100 becomes 60 and a radius of 1 becomes
                // 3.
                float radius = Mathf.Clamp(Cfg.ShikamaruMassRadius.Value, 3f, 60f);
                // Whether monsters behind walls can be caught.
                bool through = Cfg.ShikamaruMassThroughWalls.Value;

                // Gather, skip the unusable and the too high or low ones (and the ones behind a wall, unless allowed), and keep the nearest N.
                List<KeyValuePair<float, NpcBehaviour>> found = new List<KeyValuePair<float, NpcBehaviour>>();
                foreach (var npc in Combat.FindEnemies(center, radius))
                {
                    // Monsters more than 4 units above or below the caster's feet are skipped, so
                    // a monster 5 units up is never caught.
                    if (!ShikamaruAim.Usable(npc) || Mathf.Abs(npc.transform.position.y - center.y) > 4f)
                        continue;
                    // The wall test starts 0.6 units above the caster's feet and ends at the
                    // monster's centre.
                    if (!through && Combat.BlockedByWall(center + Vector3.up * 0.6f, npc.CenterPosition, src, npc.transform))
                        continue;
                    // The stored distance serves twice: it sorts the list and later sets the
                    // monster's catch time.
                    found.Add(new KeyValuePair<float, NpcBehaviour>(Vector3.Distance(npc.transform.position, center), npc));
                }
                // If no candidate is found, the spell refunds and ends before any effect or runner
                // is created.
                if (found.Count == 0)
                {
                    ShikamaruAim.Refund(this, "Mass Shadow Possession", "no monsters in the circle");
                    return;
                }
                // Sorting in ascending distance means the cap keeps the nearest monsters; with 8
                // found and a cap of 5, the 3 farthest are dropped.
                found.Sort((a, b) => a.Key.CompareTo(b.Key));
                int cap = Mathf.Clamp(Cfg.ShikamaruMassMaxTargets.Value, 1, 20);
                List<KeyValuePair<float, NpcBehaviour>> list = new List<KeyValuePair<float, NpcBehaviour>>();
                for (int i = 0; i < found.Count && list.Count < cap; i++)
                    list.Add(found[i]);

                float pull = Mathf.Clamp(Cfg.ShikamaruMassPullSeconds.Value, 0.3f, 15f);
                // The effect lifetime covers the latest catch, its pull and a short tail; with a
                // pull of 3 it is 1.2 + 3 + 0.6 = 4.8 s.
                float life = Spread + pull + 0.6f;
                // Radius, spread and lifetime travel in the quaternion's x, y and z; the receiving
                // branch below passes them on in that order.
                RpcPlayEffect((SpellEffectType)Fx.ShikamaruMassCode, Combat.FloorBelow(center + Vector3.up * 0.5f, src, 3f), new Quaternion(radius, Spread, life, 0f));
                // The runner owns the victims from here on; radius is passed only to turn
                // distances into catch times.
                new GameObject("MOD_ShikamaruMass").AddComponent<ShikamaruMassRunner>().Init(this, NetworkcasterIdentity, list, radius, pull);
                Plugin.Log.LogInfo("Mass Shadow Possession: " + list.Count + " monster(s) in a " + radius.ToString("0") + "m circle.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Mass Shadow Possession failed: " + ex); }
        }

        // Tells every client that a monster was caught.
        public void SvGrab(NpcBehaviour npc, float pull)
        {
            // The net id rides in a float and is rounded back to a uint by the receiver.
            RpcPlayEffect((SpellEffectType)Fx.ShikamaruGrabCode, npc.transform.position, new Quaternion(npc.netId, pull, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == Fx.ShikamaruMassCode) { Fx.ShikamaruMass(position, rotation.x, rotation.y, rotation.z, spellData != null ? spellData.customEvent : default(EventReference)); return; }
            if (t == Fx.ShikamaruGrabCode) { Fx.ShikamaruGrab((uint)Mathf.RoundToInt(rotation.x), rotation.y, spellData != null ? spellData.impactEvent : default(EventReference)); return; }
            // Effect codes that are not handled here go to ShikamaruAim.HandleEnd first, which
            // covers the end signal sent by SendEnd in the runner.
            if (ShikamaruAim.HandleEnd(t, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Server-side: catches each monster at its time, holds it for the pull time,
    // then kills it; ends with the round.
    internal class ShikamaruMassRunner : MonoBehaviour
    {
        /// <summary>
        /// A victim moves from waiting, to Caught, to Done; once Done, it is skipped on every later
        /// frame.
        /// </summary>
        class Victim { public NpcBehaviour Npc; public float CatchAt; public bool Caught; public bool Done; }

        ShikamaruMassSpell spell;
        NetworkIdentity caster;
        string key;
        float pull;
        float t;
        int caught;
        readonly List<Victim> victims = new List<Victim>();

        public void Init(ShikamaruMassSpell spell, NetworkIdentity caster, List<KeyValuePair<float, NpcBehaviour>> list, float radius, float pull)
        {
            this.spell = spell;
            this.caster = caster;
            this.pull = pull;
            // The instance id makes the hold key unique per runner, so two overlapping casts never
            // read or release each other's holds.
            key = "ShikamaruMass" + GetInstanceID();
            foreach (var pair in list)
                victims.Add(new Victim { Npc = pair.Value, CatchAt = ShikamaruMassSpell.Spread * Mathf.Clamp01(pair.Key / Mathf.Max(1f, radius)) });
            // The subscriptions end the runner when a round starts or ends; OnDestroy removes
            // them.
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }

        void End()
        {
            // Unity's null check skips Destroy when this component is already gone.
            if (this != null)
                Destroy(gameObject);
        }

        void Update()
        {
            // If the server stops, the runner drops out without a refund; OnDestroy still releases
            // the holds.
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            // t counts from the runner's first Update and is compared against each victim's
            // CatchAt.
            t += Time.deltaTime;
            bool anyLeft = false;
            foreach (var v in victims)
            {
                if (v.Done)
                    continue;
                // A monster that was destroyed or killed by other means counts as finished,
                // without being caught.
                if (v.Npc == null || v.Npc.IsKilled)
                {
                    v.Done = true;
                    continue;
                }
                // While any victim is still not Done, the runner stays alive.
                anyLeft = true;
                try
                {
                    if (!v.Caught)
                    {
                        if (t < v.CatchAt)
                            continue;
                        v.Caught = true;
                        // No longer usable, or already held by something else.
                        if (!ShikamaruAim.Usable(v.Npc) || !NpcHold.Add(v.Npc, key, pull + 2f))
                        {
                            v.Done = true;
                            continue;
                        }
                        caught++;
                        // The catch itself deals a zero-damage hit attributed to the caster.
                        v.Npc.OnHit(0, Vector3.down, true, caster);
                        if (spell != null)
                            spell.SvGrab(v.Npc, pull);
                        // The release and kill checks start on the next frame.
                        continue;
                    }
                    // Let it go if it became protected or lost this hold.
                    if (Combat.IsProtectedNpc(v.Npc) || !NpcHold.IsHeld(v.Npc, key))
                    {
                        v.Done = true;
                        NpcHold.Release(v.Npc, key);
                        ShikamaruAim.SendEnd(spell, v.Npc.netId, 0u, 2);
                        Plugin.Log.LogInfo("Mass Shadow Possession: " + v.Npc.name + " got away (a player took it over).");
                        continue;
                    }
                    // The kill comes pull seconds after the catch; with CatchAt 0.6 and pull 3,
                    // that is when t reaches 3.6.
                    if (t >= v.CatchAt + pull)
                    {
                        v.Done = true;
                        v.Npc.SvKill(true, caster);
                        Plugin.Log.LogInfo("Mass Shadow Possession dragged a monster into the darkness.");
                    }
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError("Mass Shadow Possession failed: " + ex);
                    v.Done = true;
                }
            }
            // The refund happens only when every victim finished without a single successful
            // catch.
            if (!anyLeft)
            {
                if (caught == 0)
                    ShikamaruAim.Refund(spell, "Mass Shadow Possession", "nothing could be caught");
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Every remaining victim's hold under this key is released, including on early destruction
        /// at round change or server stop.
        /// </summary>
        void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            foreach (var v in victims)
                if (v.Npc != null)
                    NpcHold.Release(v.Npc, key);
        }
    }
}
