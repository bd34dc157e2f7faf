using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Wood Style Prison. The monster under the crosshair, and any others
    // standing inside the same footprint, are held in a timber cage for
    // WoodPrisonSeconds. Instant cast.
    public class YamatoWoodPrisonSpell : Spell
    {
        /// <summary>
        /// Shared by every instance, so each cast gets a distinct id and hold keys never collide
        /// across casts.
        /// </summary>
        static int nextId;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }

            base.Awake();
        }

        // The cage is sized from the monster's measured bounds, with the
        // configured radius as its floor.
        static void CageFor(NpcBehaviour npc, out float radius, out float height)
        {
            Vector3 size = YamatoHelpers.Size(npc.gameObject);
            float floor = Mathf.Clamp(Cfg.WoodPrisonRadius.Value, 1f, 4.5f);
            // A 2 m wide monster gives 1.45, raised to a floor of, say, 1.5. Radius is capped at
            // 4.5.
            radius = Mathf.Clamp(Mathf.Max(size.x, size.z) * 0.5f + 0.45f, floor, 4.5f);
            // Height is the measured height plus 0.6, clamped to 1.8–7.5.
            height = Mathf.Clamp(size.y + 0.6f, 1.8f, 7.5f);
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                Vector3 origin;
                Vector3 dir;
                PokeAim.Get(casterPawn, out origin, out dir);

                NpcBehaviour npc = Combat.CastForMonster(
                    base.NetworkcasterIdentity,
                    base.netIdentity,
                    origin,
                    dir,
                    Mathf.Clamp(Cfg.WoodPrisonRange.Value, 3f, 100f),
                    1f).Npc;
                if (npc == null || npc.IsKilled)
                {
                    YamatoHelpers.GiveBack(this, "Wood Style Prison", "no monster under the crosshair");
                    return;
                }

                // The floor the monster was caught standing on, so the cage
                // builds there and the monster stands inside it.
                Vector3 feet = YamatoHelpers.Feet(npc);
                float radius, height;
                CageFor(npc, out radius, out height);

                float seconds = Mathf.Clamp(Cfg.WoodPrisonSeconds.Value, 1f, 120f);
                int prisonId = ++nextId;

                // Other monsters standing inside the cage's footprint are
                // caught by the same cast.
                List<NpcBehaviour> caught = new List<NpcBehaviour> { npc };
                // The search is 1 m wider than the cage. The horizontal test below then trims the
                // result to the footprint.
                foreach (NpcBehaviour other in Combat.FindEnemies(feet + Vector3.up * 1f, radius + 1f))
                {
                    if (other == npc)
                    {
                        continue;
                    }
                    Vector3 off = other.transform.position - feet;
                    off.y = 0f;
                    // Only horizontal distance counts, so a monster above or below inside the
                    // footprint is caught too.
                    if (off.magnitude <= radius)
                    {
                        caught.Add(other);
                    }
                }

                // Each monster gets its own hold key, runner entry and cage
                // effect sized to it.
                int imprisoned = 0;
                foreach (NpcBehaviour beast in caught)
                {
                    string key = "YamatoPrison#" + prisonId + ":" + beast.netId;
                    // A monster whose hold is refused gets no cage, no tracking and no effect.
                    if (NpcHold.Add(beast, key, seconds))
                    {
                        // Radius and height are overwritten per monster. The footprint test above
                        // used the first monster's size.
                        CageFor(beast, out radius, out height);
                        YamatoPrisonRunner.Track(this, beast, key, seconds);
                        // netId, seconds, radius and height travel in x, y, z and w.
                        RpcPlayEffect(
                            (SpellEffectType)Fx.YamatoPrisonCode,
                            YamatoHelpers.Feet(beast),
                            new Quaternion(beast.netId, seconds, radius, height));
                        imprisoned++;
                    }
                }

                // The charge is refunded only when no monster at all was caged.
                if (imprisoned == 0)
                {
                    YamatoHelpers.GiveBack(this, "Wood Style Prison", "that monster can't be caged right now");
                    return;
                }

                Plugin.Log.LogInfo(string.Format(
                    "Wood Style Prison: caged {0} monster(s) for {1:0}s.", imprisoned, seconds));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Wood Style Prison failed: " + e);
            }
        }

        // Server-side, from the runner.
        public void SvEnd(uint npcId, Vector3 at)
        {
            RpcPlayEffect(
                (SpellEffectType)Fx.YamatoPrisonEndCode,
                at,
                new Quaternion(npcId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType,
            Vector3 position,
            Quaternion rotation)
        {
            int id = (int)effectType;
            if (id == Fx.YamatoPrisonCode)
            {
                Fx.YamatoPrison(
                    position,
                    (uint)Mathf.RoundToInt(rotation.x),
                    rotation.y,
                    rotation.z,
                    rotation.w,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            if (id == Fx.YamatoPrisonEndCode)
            {
                Fx.YamatoPrisonEnd((uint)Mathf.RoundToInt(rotation.x));
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Releases each caged monster at its own deadline, or sooner if it dies,
    // loses its hold or comes under player control. Only that cage's own hold
    // key is released, so other holds on the same monster stay in place. The
    // cage effect ends once no other cage on that monster remains.
    internal class YamatoPrisonRunner : MonoBehaviour
    {
        class Cage
        {
            public YamatoWoodPrisonSpell Spell;
            public NpcBehaviour Npc;
            public uint Id;
            public string Key;
            public float Until;
        }

        static YamatoPrisonRunner instance;
        /// <summary>
        /// Round events are subscribed once per process and never unsubscribed.
        /// </summary>
        static bool listening;

        readonly List<Cage> cages = new List<Cage>();

        public static void Track(YamatoWoodPrisonSpell spell, NpcBehaviour npc, string key, float seconds)
        {
            if (instance == null)
            {
                instance = new GameObject("MOD_YamatoPrisonRunner").AddComponent<YamatoPrisonRunner>();
                // Kept across scene loads, so cages outlive a scene change until released.
                DontDestroyOnLoad(instance.gameObject);
            }
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            instance.cages.Add(new Cage
            {
                Spell = spell,
                Npc = npc,
                Id = npc.netId,
                Key = key,
                Until = Time.time + seconds,
            });
        }

        static void EndAll()
        {
            // Round start or end clears every cage.
            if (instance == null || !NetworkServer.active)
            {
                return;
            }
            // The list is cleared before finishing. Finish's Exists check then finds no remaining
            // cage, and every monster gets its end effect.
            List<Cage> all = new List<Cage>(instance.cages);
            instance.cages.Clear();
            foreach (Cage c in all)
            {
                instance.Finish(c);
            }
        }

        void Update()
        {
            if (!NetworkServer.active)
            {
                // Off the server the cages are dropped without releasing any hold.
                cages.Clear();
                return;
            }

            // Iterating backwards keeps RemoveAt from skipping entries.
            for (int i = cages.Count - 1; i >= 0; i--)
            {
                Cage c = cages[i];
                bool ended;
                try
                {
                    // A cage ends when its monster is gone or dead, its time
                    // is up, its hold was lifted, or a player took control.
                    ended = c.Npc == null || c.Npc.IsKilled || Time.time >= c.Until || !NpcHold.IsHeld(c.Npc, c.Key) || Combat.IsPlayerControlled(c.Npc);
                }
                catch (Exception)
                {
                    // A cage whose checks throw is treated as ended, so it never lingers.
                    ended = true;
                }

                if (ended)
                {
                    // The cage is removed before Finish, so Finish's Exists check does not count
                    // this cage itself.
                    cages.RemoveAt(i);
                    Finish(c);
                }
            }
        }

        void Finish(Cage c)
        {
            try
            {
                if (c.Npc != null)
                {
                    NpcHold.Release(c.Npc, c.Key);
                }
                // Matching is by the netId captured at Track, which still works after the monster
                // object is gone.
                if (cages.Exists(o => o.Id == c.Id))
                {
                    return; // another cage on this monster is still active
                }
                if (c.Spell != null)
                {
                    // When the monster is gone, the end effect is sent at the origin.
                    c.Spell.SvEnd(c.Id, c.Npc != null ? c.Npc.transform.position : Vector3.zero);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Wood Style Prison: " + e.Message);
            }
        }

        void OnDestroy()
        {
            // A newer instance is left untouched.
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
