/*
 * Runs an instant spell on the server that, during an active round, reveals the area around the
 * caster, places figure effects on floor spots and sends a floor route to the exit as a guidance
 * line. OnSpellActivate checks the round and finds the route before the base activation runs,
 * refunds outside a round, and broadcasts everything through RpcPlayEffect, packing its numbers
 * into the Quaternion argument. Spots picks floor positions in three stages: near enemies, then
 * shuffled rooms from the dungeon graph, then a ring around the caster. On each client the RPC
 * override unpacks those numbers and calls the matching Fx routine.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // WHITE ZETSU ARMY — reveals the area around the caster, sets figures
    // across the floor of the map's rooms, and draws the route to the exit.
    public class ZetsuArmySpell : GuidanceSpell, IGuidanceRouteSpell
    {
        private const int RevealFx = Fx.ZetsuArmyCode;
        private const int FigureFx = Fx.ZetsuFigureCode;

        public override bool IsInstantCast { get { return true; } }

        /// <summary>
        /// spellData and the LineRenderer are both set before base.Awake runs; an existing
        /// LineRenderer on the object is reused and one is added only when none is found.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            if (lineRenderer == null)
            {
                lineRenderer = GetComponent<LineRenderer>();
                if (lineRenderer == null) lineRenderer = gameObject.AddComponent<LineRenderer>();
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            // Only in a running trial; the route is found before the base
            // activation and only a floor route is drawn.
            Vector3[] route = null;
            bool inTrial = false;
            bool onServer = NetworkServer.active && casterPawn != null;
            if (onServer)
            {
                inTrial = DungeonGameplay.Instance != null && GameManager.Instance != null
                    && GameManager.Instance.RoundActive;
                if (inTrial)
                {
                    // The route starts from the caster identity's transform when there is one,
                    // otherwise from the pawn's.
                    ExitRoute.Kind kind = ExitRoute.Find(NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : casterPawn.transform, out route);
                    // Any other route kind is dropped, so no guidance line is sent, but the reveal
                    // and figures still appear.
                    if (kind != ExitRoute.Kind.Floor && kind != ExitRoute.Kind.FloorPartial) route = null;
                }
            }
            base.OnSpellActivate();
            // The refund happens only on the server with a caster; clients and a missing caster
            // fall through to the next guard and return quietly.
            if (onServer && !inTrial)
            {
                MadaraHelpers.Refund(this, "White Zetsu Army", "not in a trial");
                return;
            }
            if (!NetworkServer.active || casterPawn == null || !inTrial) return;
            try
            {
                if (route != null) RpcShowGuidanceLine(route, lineDuration);
                // Config is clamped to 3–300 s, so a setting of 500 becomes 300; the same duration
                // goes to the reveal and to every figure.
                float dur = Mathf.Clamp(Cfg.ZetsuArmyDuration.Value, 3f, 300f);
                // The Quaternion is a data carrier: x is the caster netId, y the duration, z the
                // reveal radius clamped to 5–2000; the RPC handler reads them back in that order.
                RpcPlayEffect((SpellEffectType)RevealFx, casterPawn.transform.position,
                    new Quaternion((float)casterPawn.netId, dur,
                        Mathf.Clamp(Cfg.ZetsuArmyRevealRadius.Value, 5f, 2000f), 0f));
                // Count is clamped to 5–60, but Spots may return fewer when floor can't be found.
                List<Vector3> spots = Spots(Mathf.Clamp(Cfg.ZetsuArmyCount.Value, 5, 60));
                int shown = 0;
                foreach (Vector3 at in spots)
                {
                    // Figure payload: x is a random 0–360 angle, y the duration, z a random 0–1.2
                    // value, all passed straight to Fx.ZetsuFigure.
                    RpcPlayEffect((SpellEffectType)FigureFx, at,
                        new Quaternion(UnityEngine.Random.Range(0f, 360f), dur, UnityEngine.Random.Range(0f, 1.2f), 0f));
                    shown++;
                }
                Plugin.Log.LogInfo(string.Format("White Zetsu Army: {0} figure(s) up for {1:0}s.", shown, dur));
            }
            catch (Exception e)
            {
                // Any effects already sent before an exception stay in place; the failure is only
                // logged.
                Plugin.Log.LogError("White Zetsu Army failed: " + e);
            }
        }

        // ---------------------------------------------------- the hundred eyes
        // Near monsters first (up to a third), then floor in the map's rooms,
        // then a ring around the caster.
        private List<Vector3> Spots(int count)
        {
            List<Vector3> spots = new List<Vector3>();
            // At most count / 3 spots go near enemies within 2000 units (count 20 allows 6). Each
            // gets a horizontal offset of up to 2.5 units, since y is zeroed, and is snapped to
            // floor within 2; a failed snap just skips that enemy.
            foreach (NpcBehaviour npc in Combat.FindEnemies(casterPawn.transform.position, 2000f))
            {
                // The limit is checked before adding, so with count 5 only one spot near an enemy
                // is allowed.
                if (spots.Count >= count / 3) break;
                Vector3 offset = UnityEngine.Random.insideUnitSphere * 2.5f;
                offset.y = 0f;
                Vector3 floor;
                if (Decoys.OnFloor(npc.transform.position + offset, 2f, out floor) && Free(spots, floor)) spots.Add(floor);
            }
            // The rooms, from the generator's graph.
            List<Vector3> rooms = new List<Vector3>();
            // If reading the graph throws, rooms keeps whatever was gathered before the error and
            // the room stage still runs.
            try
            {
                DungeonGeneration.DungeonGenerator gen = DungeonGameplay.Instance != null ? DungeonGameplay.Instance.generator : null;
                if (gen != null)
                    foreach (DungeonGeneration.GraphNode node in gen.DungeonGraph)
                        if (node != null && node.data != null) rooms.Add(node.data.transform.position);
            }
            catch (Exception e) { Plugin.Log.LogWarning("White Zetsu Army: couldn't read the map's rooms: " + e.Message); }
            // Fisher–Yates shuffle, so when count is smaller than the room list, different rooms
            // get figures each cast.
            for (int i = rooms.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                Vector3 t = rooms[i]; rooms[i] = rooms[j]; rooms[j] = t;
            }
            // Up to three passes over the rooms. Pass 0 uses each room position as is; later
            // passes jitter by up to ±5 on x and z, so a room already used can hold another spot
            // if Free accepts it. Floor is searched within 8.
            for (int pass = 0; pass < 3 && spots.Count < count && rooms.Count > 0; pass++)
                foreach (Vector3 at in rooms)
                {
                    if (spots.Count >= count) break;
                    Vector3 jitter = pass == 0 ? Vector3.zero : new Vector3(UnityEngine.Random.Range(-5f, 5f), 0f, UnityEngine.Random.Range(-5f, 5f));
                    Vector3 floor;
                    if (Decoys.OnFloor(at + jitter, 8f, out floor) && Free(spots, floor)) spots.Add(floor);
                }
            // The ring only tops up to min(count, 8): if eight or more spots already exist it is
            // skipped, and it tries at most 16 positions 3 units from the caster.
            for (int i = 0; spots.Count < Math.Min(count, 8) && i < 16; i++)
            {
                // i * π/8 steps by 22.5°: 0°, 22.5°, … 337.5° for i = 0…15.
                float a = i * Mathf.PI / 8f;
                Vector3 around = casterPawn.transform.position + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 3f;
                Vector3 floor;
                if (Decoys.OnFloor(around, 2f, out floor) && Free(spots, floor)) spots.Add(floor);
            }
            return spots;
        }

        private static bool Free(List<Vector3> spots, Vector3 s)
        {
            // 2.25 is 1.5 squared, so any spot within 1.5 units of an existing one is rejected
            // without a square root.
            foreach (Vector3 c in spots) if ((c - s).sqrMagnitude < 2.25f) return false;
            return true;
        }

        // ------------------------------------------------------------- FX ---
        public void ShowRoute(Vector3[] points, float duration)
        {
            // Draws the given points with the Zetsu trail effect for the given duration.
            Fx.ZetsuTrail(points, duration);
        }

        /// <summary>
        /// Runs where the RPC is received; only the reveal and figure codes are handled here, and
        /// every other code goes to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            {
                int effectFlag = (int)effectType;
                if (effectFlag == RevealFx)
                {
                    // Who.Named resolves the pawn from the netId packed in x, falling back to the
                    // caster identity's Pawn.
                    Pawn caster = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                    // Position, duration (y) and radius (z) go to the reveal; the start sound is
                    // used only when spellData is set.
                    Fx.ZetsuArmyReveal(caster, position, rotation.y, rotation.z,
                        spellData != null ? spellData.startEvent : default(FMODUnity.EventReference));
                    return;
                }
                if (effectFlag == FigureFx)
                {
                    // The three packed values go through in order: angle, duration, random 0–1.2
                    // value.
                    Fx.ZetsuFigure(position, rotation.x, rotation.y, rotation.z);
                    return;
                }
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
