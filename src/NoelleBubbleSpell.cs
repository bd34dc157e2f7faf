/*
 * Traps one monster for a configured time. The server-side Cast aims from the caster, picks an
 * NPC, puts a hold on it under a fresh key, and spawns a NoelleBubbleRunner that carries the same
 * key. At expiry the runner releases that hold and may deal pop damage. Cast also broadcasts an
 * effect whose Quaternion packs the NPC's netId and the duration. Each client's Show turns that
 * into a NoelleBubbleFx sphere and a sound.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ┌──────────────────────────────────────────────────────────────────
    // │  NoelleBubbleSpell   —  "脱出不可能"   (C2 · Noelle Silva)
    // │  Bubble Breath — the monster under the crosshair is sealed in a
    // │  bubble and held for a little while. When the bubble lets go it
    // │  pops out with a knock.
    // └──────────────────────────────────────────────────────────────────
    //
    // ── HOW IT WORKS ──────────────────────────────────────────────────
    //   The NPC under the crosshair is held with a per-cast key so two
    //   casts do not free each other, then released at the set time.
    //   No monster, or one that can't be trapped → refund.
    //   Fx: a sphere around the target (NoelleBubbleFx).

    public class NoelleBubbleSpell : NoelleSpell
    {
        private const int BubbleFx = Fx.NoelleBubbleCode;

        protected override string Label
        {
            get { return "Bubble Breath"; }
        }

        protected override void Cast()
        {
            Vector3 casterPos, casterTip;
            PokeAim.Get(casterPawn, out casterPos, out casterTip);
            // Range is clamped to 2–80, so a config of 200 gives 80 and a config of 0 gives 2.
            float range = Mathf.Clamp(Cfg.NoelleBubbleRange.Value, 2f, 80f);
            var target = Combat.CastForMonster(
                NetworkcasterIdentity, netIdentity, casterPos, casterTip,
                range, 0.8f);
            NpcBehaviour npc = target.Npc;
            // A dead NPC counts as no target, so the cast is refunded instead of holding a corpse.
            if (npc == null || npc.IsKilled)
            {
                Refund("no monster under the crosshair");
                return;
            }
            if (Combat.IsProtectedNpc(npc))
            {
                Refund("that monster can't be trapped");
                return;
            }
            // The hold lasts between 0.5 and 60 seconds whatever the config says.
            float seconds = Mathf.Clamp(Cfg.NoelleBubbleSeconds.Value, 0.5f,
                                        60f);
            string holdKey = HoldKeys.New("NoelleBubble");
            // If the hold is refused, the runner is never created, so nothing later tries to
            // release a hold under this key.
            if (!NpcHold.Add(npc, holdKey, seconds))
            {
                Refund("that monster can't be trapped");
                return;
            }
            var go = new GameObject("MOD_NoelleBubblePop");
            go.AddComponent<NoelleBubbleRunner>()
              .Init(npc, NetworkcasterIdentity, seconds, holdKey);
            // The netId travels as a float in x and the duration in y; Show rounds x back to a
            // uint.
            Send(BubbleFx, npc.CenterPosition,
                 new Quaternion((float)npc.netId, seconds, Tip(casterPos).y,
                                0f));
            Plugin.Log.LogInfo($"Bubble Breath trapped {npc.name} for {seconds:0.#}s.");
        }

        protected override bool Show(int code, Vector3 position,
                                     Quaternion data)
        {
            if (code != BubbleFx)
            {
                return false;
            }
            // The NPC lookup may come back null on this client; it is passed to the effect as is.
            NpcBehaviour npc = NoelleKit.ById<NpcBehaviour>((uint)Mathf.RoundToInt(data.x));
            Vector3 tip;
            // The bubble is drawn from the local wand tip when one is found, otherwise from the
            // NPC centre the effect was sent at.
            Vector3 origin = PokeAim.WandTip(this, out tip) ? tip : position;
            var go = new GameObject("MOD_NoelleBubbleFx");
            go.AddComponent<NoelleBubbleFx>().Init(npc, position, origin,
                                                   data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // ┌──────────────────────────────────────────────────────────────────
    // │  NoelleBubbleRunner
    // ├──────────────────────────────────────────────────────────────────

    internal class NoelleBubbleRunner : MonoBehaviour
    {
        private NpcBehaviour npc;
        private NetworkIdentity caster;
        /// <summary>
        /// An absolute Time.time value, compared against each frame in Update.
        /// </summary>
        private float until;
        private string holdKey;

        public void Init(NpcBehaviour npc, NetworkIdentity caster,
                         float seconds, string holdKey)
        {
            this.holdKey = holdKey;
            this.npc = npc;
            this.caster = caster;
            until = Time.time + seconds;
            // A round start or end destroys the runner; OnDestroy unsubscribes both handlers.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        void Stop()
        {
            // The Unity null check skips a runner whose object was already destroyed.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        void Update()
        {
            // Off the server, or once the NPC is gone or dead, the runner destroys itself early,
            // and OnDestroy releases the hold if it still can.
            if (!Mirror.NetworkServer.active || npc == null || npc.IsKilled)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < until)
            {
                return;
            }
            // The hold is released before the pop hit, so the knock lands on a freed monster.
            NpcHold.Release(npc, holdKey);
            int pop = Cfg.NoelleBubblePopDamage.Value;
            // Zero or negative pop damage skips the hit entirely.
            if (pop > 0)
            {
                Combat.HitNpc(npc, pop, Vector3.up, 2f, caster);
            }
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // This release covers exits other than the timed one, such as a round change; after
            // the timed path it repeats the release with the same key.
            if (npc != null && Mirror.NetworkServer.active)
            {
                NpcHold.Release(npc, holdKey);
            }
        }
    }
}
