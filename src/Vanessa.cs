/*
 * Five Vanessa spells each pair a Cast with a Show. Cast resolves the effect and calls Send with a
 * tag and a packed quaternion. Show receives that tag and quaternion, decodes the same fields and
 * spawns a visual component. String Cut and Thread Bridge squeeze several numbers into w by
 * decimal place, while Thread Bind and Thread Pull send network ids so Show can look up the
 * target. Red Thread of Fate hands its work to one VanessaFateRunner, which filters player hits,
 * blocks killing ones while saves remain and reports each save back through the spell.
 */
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---------------------------------------------------------------------------------------
    // Vanessa: String Cut.
    // A volley of threads out of the wand, fanned in a plane around the pointing direction.
    //
    // Every thread is measured on its own, out to where the wall actually is on that thread,
    // and hits whatever lies along it.
    // ---------------------------------------------------------------------------------------
    public class VanessaCutSpell : NoelleSpell
    {
        const int TagCut = Fx.VanessaCutCode;

        protected override string Label => "String Cut";

        protected override void Cast()
        {
            Vector3 toe, look;
            PokeAim.Get(casterPawn, out toe, out look);
            // Threads are held to 1–12, spread to 0–150° and range to 2–50 m. These limits also
            // keep each value inside its own slot of the packed w below.
            var threads = Mathf.Clamp(Cfg.VanessaCutThreads.Value, 1, 12);
            var spread = Mathf.Clamp(Cfg.VanessaCutSpread.Value, 0f, 150f);
            var range = Mathf.Clamp(Cfg.VanessaCutRange.Value, 2f, 50f);

            var tip = Tip(toe);

            // Perpendicular to the look: the axis the threads fan out around.
            var across = Vector3.Cross(look, Vector3.Cross(Vector3.up, look)).normalized;
            // For a level look the cross products give straight up, so the threads fan sideways.
            // For a vertical look they vanish, and up is used instead.
            if (across.sqrMagnitude < 0.01f)
            {
                across = Vector3.up;
            }

            var lengths = new float[threads];
            int struck = 0;
            for (int i = 0; i < threads; i++)
            {
                // Angles are spaced evenly across the spread: 5 threads over 90° give −45, −22.5,
                // 0, 22.5 and 45. A single thread goes straight, which also avoids dividing by
                // zero.
                var angle = threads == 1 ? 0f : Mathf.Lerp(-spread / 2f, spread / 2f,
                    (float)i / (threads - 1));
                var direction = Quaternion.AngleAxis(angle, across) * look;
                // Each thread stops at the free distance along its own direction, ignoring the
                // caster, and is never shorter than 0.5 m.
                var length = Mathf.Max(0.5f, Combat.FreeDistance(toe, direction, range, 0.05f,
                    casterPawn.transform));
                lengths[i] = length;

                // The hit capsule starts 0.4 m out and runs to the thread's end with a radius of
                // 0.35.
                foreach (var v in Combat.GatherCapsule(NetworkcasterIdentity, toe + direction * 0.4f,
                    toe + direction * length, 0.35f, Combat.BreakValuables))
                {
                    // Each Strike that returns true counts as a hit; the count is only logged.
                    if (Combat.Strike(v, NetworkcasterIdentity, direction,
                        Mathf.Max(0, Cfg.VanessaCutEnemyDamage.Value),
                        Mathf.Max(0, Cfg.VanessaCutPlayerDamage.Value),
                        Mathf.Max(0, Cfg.VanessaCutPropDamage.Value), 4f))
                    {
                        struck++;
                    }
                }
            }
            // w packs threads + spread × 100 + range × 100000, so 5 threads, 90° and 20 m give
            // 2009005. The position sent is the tip from Tip.
            Send(TagCut, tip, new Quaternion(
                look.x, look.y, look.z, threads + Mathf.Round(spread) * 100f + Mathf.Round(range) * 100000f));
            Plugin.Log.LogInfo(System.String.Format("String Cut: {0} hit(s).", struck));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != TagCut)
            {
                return false;
            }
            float packed = data.w;
            // Decoding reverses the packing by place value: 2009005 gives range 20, rest 9005,
            // spread 90 and threads 5.
            float range = Mathf.Floor(packed / 100000f);
            float rest = packed - range * 100000f;
            float spread = Mathf.Floor(rest / 100f);
            int threads = Mathf.RoundToInt(rest - spread * 100f);
            // The caster's transform is passed when the identity is known, otherwise null.
            new GameObject("MOD_VanessaCutFx").AddComponent<VanessaThreadsFx>()
                .Init(position, new Vector3(data.x, data.y, data.z),
                    Mathf.Clamp(threads, 1, 12), spread, range,
                    NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // ---------------------------------------------------------------------------------------
    // Vanessa: Thread Bind.
    // A thread out of the wand tip wraps the monster under the pointer and holds it in place
    // for the configured time, then lets go.
    // ---------------------------------------------------------------------------------------
    public class VanessaBindSpell : NoelleSpell
    {
        const int TagBind = Fx.VanessaBindCode;

        protected override string Label => "Thread Bind";

        protected override void Cast()
        {
            Vector3 toe, look;
            PokeAim.Get(casterPawn, out toe, out look);
            // Only the monster the aim meets within 2–80 m counts here; there is no cone fallback.
            NpcBehaviour monster = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, toe, look,
                Mathf.Clamp(Cfg.VanessaBindRange.Value, 2f, 80f), 0.8f).Npc;
            if (monster == null || monster.IsKilled)
            {
                Refund("no monster under the crosshair");
                return;
            }
            // A protected monster and one NpcHold refuses both refund with the same message.
            if (Combat.IsProtectedNpc(monster))
            {
                Refund("that monster can't be tied up");
                return;
            }

            // The hold lasts 0.5–60 s. NpcHold.Add returning false means no hold was placed, so
            // nothing else happens.
            var hold = Mathf.Clamp(Cfg.VanessaBindSeconds.Value, 0.5f, 60f);
            if (!NpcHold.Add(monster, "VanessaBind", hold))
            {
                Refund("that monster can't be tied up");
                return;
            }
            // Damage is optional: a zero or negative setting skips OnHit entirely.
            if (Cfg.VanessaBindEnemyDamage.Value > 0)
            {
                monster.OnHit(Cfg.VanessaBindEnemyDamage.Value, look, false, NetworkcasterIdentity);
            }

            var tip = Tip(toe);
            // x carries the monster's netId and y the hold time, so Show can match the effect to
            // the hold.
            Send(TagBind, tip, new Quaternion(monster.netId, hold, 0f, 0f));
            Plugin.Log.LogInfo(System.String.Format("Thread Bind tied up {0} for {1:0.#}s.", monster.name, hold));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != TagBind)
            {
                return false;
            }
            // The netId travels as a float and is rounded back to an integer id.
            NpcBehaviour monster = NoelleKit.ById<NpcBehaviour>((uint)Mathf.RoundToInt(data.x));
            // A monster that cannot be found here draws nothing, but the code still counts as
            // handled.
            if (monster == null)
            {
                return true;
            }
            new GameObject("MOD_VanessaBindFx").AddComponent<VanessaBindFx>()
                .Init(monster, PokeAim.StartPoint(this, position), data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // ---------------------------------------------------------------------------------------
    // Vanessa: Thread Pull.
    // A thread out of the wand tip wraps the teammate under the pointer and pulls them to
    // where Vanessa stands - on the floor, off to the side, so they arrive on their feet
    // rather than inside her.
    // ---------------------------------------------------------------------------------------
    public class VanessaPullSpell : NoelleSpell
    {
        const int TagPull = Fx.VanessaPullCode;

        protected override string Label => "Thread Pull";

        protected override void Cast()
        {
            Vector3 toe, look;
            PokeAim.Get(casterPawn, out toe, out look);
            // Only a player hit by the aim within 2–100 m and accepted by TeammateFrom against the
            // caster is pulled.
            Pawn guest = NoelleKit.TeammateFrom(Combat.CastForTarget(NetworkcasterIdentity, netIdentity, toe, look,
                Mathf.Clamp(Cfg.VanessaPullRange.Value, 2f, 100f), 0.6f).Player, casterPawn);
            if (guest == null)
            {
                Refund("no teammate under the crosshair");
                return;
            }

            // Beside her, not on her: the first spot of the four that has floor under it and
            // no wall between her and it.
            Vector3 side = NoelleKit.Flat(look);
            Vector3 place = casterPawn.transform.position;
            bool placed = false;
            // Spots are tried in the order ahead, right, left, then behind, each 1.3 m from the
            // caster.
            foreach (var candidate in new Vector3[] {
                side, Vector3.Cross(Vector3.up, side), -Vector3.Cross(Vector3.up, side), -side })
            {
                Vector3 spot = casterPawn.transform.position + candidate * 1.3f;
                Vector3 floor;
                // The wall test runs 1 m above the ground positions and ignores both the caster
                // and the guest.
                if (Combat.BlockedByWall(casterPawn.transform.position + Vector3.up,
                        spot + Vector3.up, casterPawn.transform, guest.transform))
                {
                    continue;
                }
                // The floor point found, not the raw spot, becomes the landing place.
                if (!Decoys.OnFloor(spot, 1.2f, out floor))
                {
                    continue;
                }
                place = floor;
                placed = true;
                break;
            }
            // If all four spots are rejected, the guest stays where they are and the cast is
            // refunded.
            if (!placed)
            {
                Refund("no room next to you");
                return;
            }

            // The old position is read before the teleport so the effect can run from there to the
            // landing place.
            Vector3 from = guest.transform.position;
            guest.SvTeleport(place, false, false);
            // The position sent is the landing place; x, y and z hold the old position, and w
            // holds the guest's netId, which Show does not read.
            Send(TagPull, place, new Quaternion(from.x, from.y, from.z, guest.netId));
            Plugin.Log.LogInfo("Thread Pull: " + guest.PlayerName + " pulled to you.");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != TagPull)
            {
                return false;
            }
            Vector3 tip;
            // The thread starts at the wand tip when one is found, or 1 m above the landing place
            // otherwise.
            var start = PokeAim.WandTip(this, out tip) ? tip : position + Vector3.up;
            new GameObject("MOD_VanessaPullFx").AddComponent<VanessaPullFx>()
                .Init(start, new Vector3(data.x, data.y, data.z), position);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // ---------------------------------------------------------------------------------------
    // Vanessa: Thread Bridge.
    // Strings stretched out along the aim, walkable, with the slope capped and the length
    // cut short by the first wall in the way.
    // ---------------------------------------------------------------------------------------
    public class VanessaBridgeSpell : NoelleSpell
    {
        const int TagBridge = Fx.VanessaBridgeCode;

        protected override string Label => "Thread Bridge";

        protected override void Cast()
        {
            Vector3 toe, look;
            PokeAim.Get(casterPawn, out toe, out look);
            Vector3 flatLook = NoelleKit.Flat(look);

            // The look slope, capped at the configured maximum, tilts the flat look.
            float maxSlope = Mathf.Clamp(Cfg.VanessaBridgeMaxSlope.Value, 0f, 60f);
            // Asin of the look's vertical part gives the pitch in degrees, so a look.y of 0.5
            // gives 30°.
            float slope = Mathf.Asin(Mathf.Clamp(look.y, -1f, 1f)) * Mathf.Rad2Deg;
            // Rotating about up × flat look, which points right, by the negated angle tilts the
            // bridge upward for a positive slope. A 40° look with a 25° cap gives a 25° ramp.
            Vector3 aim = Quaternion.AngleAxis(-Mathf.Clamp(slope, -maxSlope, maxSlope),
                Vector3.Cross(Vector3.up, flatLook)) * flatLook;

            // The bridge starts 0.4 m ahead of and 0.08 m below the caster's position.
            Vector3 start = casterPawn.transform.position + flatLook * 0.4f + Vector3.down * 0.08f;
            float wanted = Mathf.Clamp(Cfg.VanessaBridgeLength.Value, 2f, 40f);
            // Clearance is probed 0.4 m above the start with a radius of 0.3; a blocked line still
            // leaves at least 1.5 m.
            float length = Mathf.Max(1.5f, Combat.FreeDistance(start + Vector3.up * 0.4f, aim, wanted, 0.3f,
                casterPawn.transform));
            float lifetime = Mathf.Clamp(Cfg.VanessaBridgeSeconds.Value, 1f, 300f);
            // w packs length + lifetime × 1000, and the length stays under 1000 because it is
            // capped at 40. A 12.5 m bridge lasting 30 s gives 30012.5.
            Send(TagBridge, start, new Quaternion(aim.x, aim.y, aim.z, length + Mathf.Round(lifetime) * 1000f));
            Plugin.Log.LogInfo(System.String.Format("Thread Bridge: {0:0.#} m for {1:0}s.", length, lifetime));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != TagBridge)
            {
                return false;
            }
            float packed = data.w;
            // Decoding 30012.5 gives lifetime 30 and length 12.5.
            float lifetime = Mathf.Floor(packed / 1000f);
            float length = packed - lifetime * 1000f;
            // Width is not in the message: each receiver reads its own setting, held to 0.6–4 m.
            new GameObject("MOD_VanessaBridge").AddComponent<VanessaBridge>()
                .Init(position, new Vector3(data.x, data.y, data.z), length,
                    Mathf.Clamp(Cfg.VanessaBridgeWidth.Value, 0.6f, 4f), Mathf.Max(1f, lifetime),
                    NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // ---------------------------------------------------------------------------------------
    // Vanessa: Red Thread of Fate.
    // For a while, the next hits that would have dropped a player are cut apart before they
    // land, up to the configured number of saves.
    // ---------------------------------------------------------------------------------------
    public class VanessaFateSpell : NoelleSpell
    {
        const int TagFate = Fx.VanessaFateCode;
        const int TagFateSave = Fx.VanessaFateSaveCode;

        protected override string Label => "Red Thread of Fate";

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.VanessaFateSeconds.Value, 1f, 600f);
            // The window lasts 1–600 s with 1–20 saves, and the runner merges with any window
            // already running.
            VanessaFateRunner.Begin(this, seconds, Mathf.Clamp(Cfg.VanessaFateSaves.Value, 1, 20));
            // x carries the caster's netId and y the window length for the aura.
            Send(TagFate, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, 0f, 0f));
        }

        /// <summary>
        /// The runner calls this for each blocked hit; last marks the save that used up the count.
        /// </summary>
        internal void Saved(Pawn pawn, bool last)
        {
            if (pawn != null)
            {
                // The save is drawn 1 m above the saved player's position.
                Send(TagFateSave, pawn.transform.position + Vector3.up,
                    new Quaternion(pawn.netId, last ? 1f : 0f, 0f, 0f));
            }
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code == TagFate)
            {
                // A caster who cannot be found gets no aura, but the sound still plays.
                Pawn caster = CasterNamed(data.x);
                if (caster != null)
                {
                    VanessaFateFx.Begin(caster, data.y);
                }
                Fx.PlaySound(CastSound, position);
                return true;
            }
            if (code == TagFateSave)
            {
                Pawn pawn = NoelleKit.ById<Pawn>((uint)Mathf.RoundToInt(data.x));
                // The snap effect is spawned even when the pawn is not found, with null passed in.
                new GameObject("MOD_VanessaSnapFx").AddComponent<VanessaSnapFx>().Init(position, pawn);
                Fx.PlaySound(Impact, position);
                if (pawn != null)
                {
                    VanessaFateFx.Snap(pawn);
                }
                // The last save ends every fate aura drawn here.
                if (data.y > 0.5f)
                {
                    VanessaFateFx.EndAll();
                }
                return true;
            }
            return false;
        }
    }

    // Lives on the server for the whole window. Ends when the window runs out, when the last
    // save is spent, or when a round starts or ends - nobody has to remember to switch it off.
    internal class VanessaFateRunner : MonoBehaviour
    {
        const string Key = "VanessaRedThreadOfFate";
        /// <summary>
        /// Only one runner is active at a time; a recast updates it instead of adding a second
        /// filter.
        /// </summary>
        static VanessaFateRunner current;
        VanessaFateSpell spell;
        float until;
        int saves;

        public static void Begin(VanessaFateSpell spell, float seconds, int saves)
        {
            // A recast merges rather than stacks: the later end time and the larger save count
            // win. With 3 saves left, a 5-save cast leaves 5, not 8. Later saves are reported
            // through the newest spell.
            if (current != null)
            {
                current.until = Mathf.Max(current.until, Time.time + seconds);
                current.saves = Mathf.Max(current.saves, saves);
                current.spell = spell;
                return;
            }
            current = new GameObject("MOD_VanessaFate").AddComponent<VanessaFateRunner>();
            current.spell = spell;
            current.until = Time.time + seconds;
            current.saves = saves;
            // The filter is registered under Key with 150, and OnDestroy removes it by the same
            // key.
            PlayerHits.AddFilter(Key, 150, current.Filter);
            RoundEvents.Started += current.Stop;
            RoundEvents.Ended += current.Stop;
        }

        void Filter(PlayerHits.Hit hit)
        {
            // Missing parts, no saves left or an expired window all let the hit through unchanged.
            if (hit == null || hit.Hurtbox == null || hit.Pawn == null || saves <= 0)
            {
                return;
            }
            if (Time.time >= until)
            {
                return;
            }
            // AI followers are not covered.
            if (hit.Pawn.GetComponent<PawnAIFollower>() != null)
            {
                return;
            }
            // Only the killing hits. Ordinary chip damage is the game's business and
            // does not spend a save.
            if (hit.Damage < hit.Hurtbox.Health)
            {
                return;
            }
            // With 30 health, a 30-damage hit is blocked and spends a save, while a 29-damage hit
            // passes.
            hit.Blocked = true;
            saves--;
            Plugin.Log.LogInfo("Red Thread of Fate: a hit that would have downed " + hit.Pawn.PlayerName + " missed.");
            // Tell the clients, so the save is drawn.
            try
            {
                // A failure while reporting is swallowed, so the hit stays blocked and the save
                // stays spent.
                if (spell != null)
                {
                    spell.Saved(hit.Pawn, saves <= 0);
                }
            }
            catch (System.Exception) { }
            if (saves <= 0)
            {
                // Ending the window here makes Update destroy the runner on its next frame.
                until = Time.time;
            }
        }

        void Stop()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        void Update()
        {
            // The runner is also destroyed when this is not the server, which removes the filter
            // through OnDestroy.
            if (!NetworkServer.active || Time.time >= until)
            {
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            PlayerHits.RemoveFilter(Key);
            // The static is cleared only if it still points to this runner.
            if (current == this)
            {
                current = null;
            }
        }
    }
}
