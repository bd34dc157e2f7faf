using Unity.Cinemachine;
using JujutsuWand;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Npc.Mimic;

namespace JujutsuWand
{
    // Hurts nothing and holds nothing. The caster laughs, and every monster within earshot comes looking -
    // honouring each one's own hearing instead of aggroing the whole floor. A mimic hears it too, but is
    // left to its own disguise rather than being sent after the caster.
    public class BellatrixCackleSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Server only. Clients get the laugh effect through the RPC.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                float seconds = Mathf.Clamp(Cfg.BellatrixCackleSeconds.Value, 0.5f, 30f);
                // The laugh is heard wherever it is made, and that means from inside a chest as well as outside
                new GameObject("MOD_BellatrixCackle").AddComponent<BellatrixCackleRunner>().Init(casterPawn, NetworkcasterIdentity, seconds);
                // x carries the caster's netId as a float and y the duration, for the client's
                // effect.
                RpcPlayEffect((SpellEffectType)SpellEffectKind.BellatrixCackle, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, 0f, 0f));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Cackle failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((SpellEffectKind)(int)effectType == SpellEffectKind.BellatrixCackle)
            {
                Fx.BellatrixCackle(Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null),
                    position, rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Runs the cackle. Stops cleanly when the round ends instead of throwing once the scene is gone.
    internal class BellatrixCackleRunner : MonoBehaviour
    {
        private Pawn caster;
        private NetworkIdentity casterId;
        private float until;
        private float next;
        private int count;

        public void Init(Pawn caster, NetworkIdentity casterId, float seconds)
        {
            // Time.time plus seconds. Nothing runs past that in Update.
            this.caster = caster; this.casterId = casterId; until = Time.time + seconds;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Object.Destroy(gameObject);
        }

        private void Update()
        {
            // Ends early if the caster dies or leaves, not only when time runs out.
            if (!NetworkServer.active || caster == null || caster.IsDead || casterId == null ||
                Time.time > until) { Object.Destroy(gameObject); return; }
            if (Time.time < next) return;
            // Pulses once a second. A 5 s cackle gives about five or six pulses, the first on the
            // first Update.
            next = Time.time + 1f;

            try
            {
                // Read every pulse, so a config change takes effect mid-laugh.
                float radius = Mathf.Clamp(Cfg.BellatrixCackleRadius.Value, 5f, 500f);
                Vector3 from = caster.transform.position;

                // A loud laugh makes a noise, which is what wakes the ones that hunt by sound
                if (GameManager.Instance != null)
                    GameManager.Instance.CreateInterestEvent(from, radius, InterestEventType.Sound, caster.netId, 1f);

                // And the ones that have to see you: aggro each one within reach, for as long as it lasts,
                // if it has a clear line rather than through a closed door. This is what they already do for a
                // player they see - the spell just supplies the sighting, on a timer.
                // Head-height on both ends: they chase what they can see, and they see a head, not your feet
                Vector3 eyes = from + Vector3.up * 1.5f;
                // Counted afresh each pulse. Only the first pulse's count is logged.
                int seen = 0;
                foreach (NpcBehaviour npc in Combat.FindEnemies(from, radius))
                {
                    if (npc == null || Combat.IsPlayerControlled(npc)) continue;
                    if (npc.GetComponent<MimicStateMachine>() != null) continue;   // they only hear it
                    if (Combat.BlockedByWall(eyes, npc.CenterPosition, caster.transform, npc.transform)) continue;
                    // Repeated on every pulse, so a monster that comes into view later is still
                    // drawn.
                    npc.OnAggro(casterId);
                    seen++;
                }

                // What the log says, so a test can tell audible from visible
                if (count == 0) Plugin.Log.LogInfo(string.Format("Cackle: monsters within {0:0}m heard it; {1} can see you.", radius, seen));
                // Only used to log the first pulse.
                count++;
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Cackle: " + e.Message); Object.Destroy(gameObject); }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
