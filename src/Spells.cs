using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;
using Mirror;
using YAPYAP;
using TMPro;
using BepInEx.Logging;

namespace JujutsuWand
{
    /// <summary>
    /// Runs one action after a delay. A round start or end cancels it.
    /// </summary>
    internal class Kit04After : MonoBehaviour
    {
        private float at;
        private Action action;

        public void Init(float seconds, Action action)
        {
            at = Time.time + Mathf.Max(0f, seconds);
            this.action = action;
            RoundEvents.Started += Drop;
            RoundEvents.Ended += Drop;
        }

        private void Drop() { action = null; if (this != null) Destroy(gameObject); }
        private void Update()
        {
            if (Time.time < at) return;
            // The action is taken and cleared before it runs, so it fires at most once even if it
            // throws or a round event arrives during the call.
            var a = action; action = null;
            try { a?.Invoke(); }
            catch (Exception e) { Plugin.Log.LogError("A delayed spell step failed: " + e); }
            Destroy(gameObject);
        }
        private void OnDestroy() { RoundEvents.Started -= Drop; RoundEvents.Ended -= Drop; }
    }

    internal class Kit04Expire : MonoBehaviour
    {
        private float until;
        public void Init(float seconds) { until = Time.time + seconds; RoundEvents.Started += Kill; RoundEvents.Ended += Kill; }
        private void Kill() { if (this != null) Destroy(gameObject); }
        private void Update() { if (Time.time >= until) Destroy(gameObject); }
        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }

    internal class Kit04RingFx : MonoBehaviour
    {
        private LineRenderer lr;
        private float from, to, width, life, t;
        private Color color;
        private Vector3 a, b;

        public void Init(Vector3 center, float from, float to, Color color, float width, float life, Vector3 normal)
        {
            transform.position = center;
            this.from = from; this.to = to; this.color = color; this.width = width;
            this.life = Mathf.Max(0.05f, life);
            // The helper axis must not be nearly parallel to the normal, or the cross product
            // collapses toward zero. Vectors a and b then span the ring's plane.
            a = Vector3.Cross(normal.normalized, Mathf.Abs(Vector3.Dot(normal.normalized, Vector3.up)) > 0.9f ? Vector3.right : Vector3.up).normalized;
            b = Vector3.Cross(normal.normalized, a).normalized;
            lr = Fx.NewLine(transform, "ring");
            lr.sharedMaterial = Fx.SoftLine;
            lr.loop = true;
            lr.positionCount = 48;
            lr.alignment = LineAlignment.View;
            Step();
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= life) { Destroy(gameObject); return; }
            Step();
        }

        private void Step()
        {
            var f = Mathf.Clamp01(t / life);
            // Ease-out growth: at f = 0.5 the radius is already 75% of the way from start to end.
            var radius = Mathf.Lerp(from, to, 1f - (1f - f) * (1f - f));
            for (var i = 0; i < 48; i++)
            {
                var angle = i / 48f * Mathf.PI * 2f;
                lr.SetPosition(i, transform.position + (a * Mathf.Cos(angle) + b * Mathf.Sin(angle)) * radius);
            }
            // The alpha fades from 1 to 0 while the width shrinks to half.
            Fx.SetLine(lr, color, 1f - f, width * (1f - f * 0.5f));
        }
    }

    internal class Kit04FlashFx : MonoBehaviour
    {
        private Material mat;
        private Transform ball;
        private float radius, life, t;
        private Color color;

        public void Init(Vector3 at, float radius, Color color, float life)
        {
            transform.position = at;
            this.radius = radius;
            this.color = color;
            this.life = Mathf.Max(0.05f, life);
            mat = Fx.Tinted(color);
            ball = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, mat).transform;
        }

        private void Update()
        {
            t += Time.deltaTime;
            var f = Mathf.Clamp01(t / life);
            // The diameter grows from 30% to 100% of 2·radius, fast at first: at f = 0.25, sqrt
            // gives 0.5, which makes 65%.
            if (ball != null) ball.localScale = Vector3.one * radius * 2f * Mathf.Lerp(0.3f, 1f, Mathf.Sqrt(f));
            Fx.SetColor(mat, new Color(color.r, color.g, color.b, color.a * (1f - f)));
            if (f >= 1f) Destroy(gameObject);
        }
        private void OnDestroy() { if (mat != null) Destroy(mat); }
    }

    /// <summary>
    /// Server-side owner of one reshape per pawn. It hides the pawn and tells clients when the
    /// reshape starts and ends.
    /// </summary>
    internal class MahitoPlayerReshapeRunner : MonoBehaviour
    {
        private const string HideKey = "MahitoReshape";
        private static int serials;
        private static readonly Dictionary<Pawn, MahitoPlayerReshapeRunner> Active = new Dictionary<Pawn, MahitoPlayerReshapeRunner>();

        private Pawn pawn;
        private uint pawnId;
        private Spell spell;
        private float until;
        private int serial;

        public static bool Begin(Spell spell, Pawn target, float seconds)
        {
            if (target == null || target.IsDead || !NetworkServer.active) return false;
            seconds = Mathf.Clamp(seconds, 1f, 600f);
            if (Active.TryGetValue(target, out var running) && running != null)
            {
                // Recasting on a target that is already reshaped extends it and never shortens it.
                // The update is sent again so clients extend too.
                running.until = Mathf.Max(running.until, Time.time + seconds);
                running.Send(seconds);
                return true;
            }
            var r = new GameObject("MOD_MahitoPlayerReshape").AddComponent<MahitoPlayerReshapeRunner>();
            r.pawn = target;
            r.pawnId = target.netId;
            r.spell = spell;
            r.until = Time.time + seconds;
            // Each new reshape gets a fresh serial, so clients can ignore an end message left over
            // from an earlier reshape of the same pawn.
            r.serial = ++serials;
            Active[target] = r;
            PlayerHide.Hide(target, HideKey);
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
            r.Send(seconds);
            return true;
        }

        private void Send(float seconds)
        {
            // The quaternion carries four floats: x is the target's net id, y the seconds, z the
            // serial. An extension sends the same serial again.
            MahitoSenderList.Mahito.Send(spell, 11511, pawn.transform.position,
                new Quaternion(pawnId, seconds, serial, 0f));
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // The runner ends when the server stops, the target is gone or dead, or time runs out.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // The entry is removed only while it still points at this runner, so a newer runner
            // for the same pawn is never unregistered.
            if (pawn != null && Active.TryGetValue(pawn, out var r) && r == this) Active.Remove(pawn);
            // OnDestroy can also run during teardown, so showing the pawn and sending the end
            // message must not throw out of it. The position falls back to zero when the pawn is
            // gone.
            try
            {
                if (pawn != null) PlayerHide.Show(pawn, HideKey);
                if (NetworkServer.active)
                    MahitoSenderList.Mahito.Send(spell, 11512,
                        pawn != null ? pawn.transform.position : Vector3.zero, new Quaternion(pawnId, serial, 0f, 0f));
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Client-side creature that stands in for a reshaped pawn, keyed by net id.
    /// </summary>
    internal class MahitoPlayerReshapeFx : MonoBehaviour
    {
        private static readonly Dictionary<uint, MahitoPlayerReshapeFx> Active = new Dictionary<uint, MahitoPlayerReshapeFx>();

        private uint id;
        private int serial;
        private Pawn pawn;
        private float until, t;
        private Transform body;
        private Vector3 last;
        private float hopPhase;

        public static void Begin(uint id, float seconds, int serial)
        {
            var target = SakuraHeal.PawnById(id);
            if (target == null) return;
            seconds = Mathf.Clamp(seconds, 1f, 600f);
            if (Active.TryGetValue(id, out var running) && running != null)
            {
                running.serial = serial;
                // The extra 0.5 s lets the server's end message normally arrive before the local
                // timer runs out. A recast only ever extends the effect and takes the newer
                // serial.
                running.until = Mathf.Max(running.until, Time.time + seconds + 0.5f);
                if (target.isLocalPlayer) ThirdPersonHold.Hold(target, "MahitoReshape", seconds);
                return;
            }

            var fx = new GameObject("MOD_MahitoPlayerReshape").AddComponent<MahitoPlayerReshapeFx>();
            Active[id] = fx;
            fx.Init(id, serial, target, seconds);
        }

        public static void End(uint id, int serial)
        {
            // An end whose serial doesn't match the running effect is ignored, so a late end from
            // an older reshape can't cut a newer one short.
            if (Active.TryGetValue(id, out var fx) && fx != null && fx.serial == serial) fx.Finish();
        }

        private void Init(uint id, int serial, Pawn pawn, float seconds)
        {
            this.id = id;
            this.serial = serial;
            this.pawn = pawn;
            until = Time.time + seconds + 0.5f;
            last = pawn.transform.position;
            transform.position = last;
            RoundEvents.Started += Finish;
            RoundEvents.Ended += Finish;
            try { body = MahitoCreature.Build(transform, 0.9f); }
            catch (Exception e) { Plugin.Log.LogWarning("Idle Transfiguration: couldn't build the little creature for a teammate (" + e.Message + ")."); }
            if (pawn.isLocalPlayer) ThirdPersonHold.Hold(pawn, "MahitoReshape", seconds);
            var at = pawn.transform.position + Vector3.up;
            if (!Fx.GamePoof(at, 1f) && Fx.LineMaterial != null) MahitoBits.Burst(at, 0.8f, 16);
        }

        private void Finish()
        {
            // Finish can be reached from a round event after the object is already destroyed.
            if (this == null) return;
            var at = transform.position + Vector3.up * 0.5f;
            if (!Fx.GamePoof(at, 0.8f) && Fx.LineMaterial != null) MahitoBits.Burst(at, 0.6f, 14);
            Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until) { Finish(); return; }

            var at = pawn.transform.position;
            // Only horizontal movement counts, so falling doesn't start hopping. The deltaTime
            // floor avoids dividing by zero.
            var velocity = at - last; velocity.y = 0f;
            var speed = velocity.magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
            last = at;
            transform.position = at;
            // The body is null when the build failed. The effect then only follows the pawn.
            if (body == null) return;

            // Above 0.3 units/s the phase advances at 9 + speed rad/s with an |sin| bounce up to
            // 0.18. At rest it is a slow 0.03 bob.
            hopPhase += Time.deltaTime * (speed > 0.3f ? 9f + speed : 3f);
            var hop = speed > 0.3f ? Mathf.Abs(Mathf.Sin(hopPhase)) * 0.18f : (Mathf.Sin(hopPhase) * 0.5f + 0.5f) * 0.03f;
            body.localPosition = Vector3.up * hop;
            var dir = speed > 0.3f ? velocity : DomainHelpers.Flat(pawn.transform.forward);
            if (dir.sqrMagnitude > 0.0001f)
                body.rotation = Quaternion.Slerp(body.rotation, Quaternion.LookRotation(dir.normalized), Time.deltaTime * 10f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Finish;
            RoundEvents.Ended -= Finish;
            if (Active.TryGetValue(id, out var running) && running == this) Active.Remove(id);
            if (pawn != null && pawn.isLocalPlayer) ThirdPersonHold.Release(pawn, "MahitoReshape");
        }
    }

    internal static class MahitoCreature
    {
        public static Transform Build(Transform parent, float height)
        {
            var root = new GameObject("creature").transform;
            root.SetParent(parent, false);

            var usenemy = GameCreatures.Get("usenemy");
            if (usenemy != null)
            {
                var rig0 = usenemy.Spawn(root, height, true);
                if (rig0 != null)
                {
                    var rest = usenemy.Find(GameCreatures.Walk, GameCreatures.NotMove) ?? usenemy.Resting();
                    if (rest != null) rig0.Play(rest, 0f, 1.3f, true);
                    // The game creature is kept only if something visibly renders. Otherwise it is
                    // removed at once so the hand-built figure doesn't share the root with it.
                    if (Shows(root)) return root;
                    UnityEngine.Object.DestroyImmediate(rig0.gameObject);
                }
            }

            // The parts are laid out for a 0.7-tall figure. A height of 0.9 scales them by about
            // 1.29.
            var scale = height / 0.7f;
            var cream = Fx.MahitoMat(new Color(0.95f, 0.9f, 0.78f, 1f), 0.05f);
            var orange = Fx.MahitoMat(new Color(0.95f, 0.55f, 0.15f, 1f), 0.05f);
            var dark = Fx.MahitoMat(new Color(0.05f, 0.05f, 0.06f, 1f), 0f);
            var red = Fx.MahitoMat(new Color(0.85f, 0.15f, 0.15f, 1f), 0.05f);
            // If any material is missing, the caller gets an empty root with no figure.
            if (cream == null || orange == null || dark == null || red == null) return root;

            var body = new GameObject("bird").transform;
            body.SetParent(root, false);
            body.localScale = Vector3.one * scale;
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.30f, 0f), new Vector3(0.42f, 0.38f, 0.5f), Vector3.zero, cream);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.56f, 0.16f), new Vector3(0.26f, 0.26f, 0.26f), Vector3.zero, cream);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.55f, 0.30f), new Vector3(0.08f, 0.06f, 0.12f), Vector3.zero, orange);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.71f, 0.14f), new Vector3(0.06f, 0.10f, 0.12f), Vector3.zero, red);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0.08f, 0.60f, 0.26f), Vector3.one * 0.045f, Vector3.zero, dark);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(-0.08f, 0.60f, 0.26f), Vector3.one * 0.045f, Vector3.zero, dark);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0.21f, 0.32f, -0.02f), new Vector3(0.06f, 0.18f, 0.28f), new Vector3(0f, 0f, -15f), cream);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(-0.21f, 0.32f, -0.02f), new Vector3(0.06f, 0.18f, 0.28f), new Vector3(0f, 0f, 15f), cream);
            Fx.Part(body, PrimitiveType.Cylinder, new Vector3(0.08f, 0.07f, 0f), new Vector3(0.04f, 0.07f, 0.04f), Vector3.zero, orange);
            Fx.Part(body, PrimitiveType.Cylinder, new Vector3(-0.08f, 0.07f, 0f), new Vector3(0.04f, 0.07f, 0.04f), Vector3.zero, orange);
            return root;
        }

        private static bool Shows(Transform t)
        {
            foreach (var r in t.GetComponentsInChildren<Renderer>(true))
                if (r != null && r.enabled && r.sharedMaterial != null && !(r is ParticleSystemRenderer)) return true;
            return false;
        }
    }

    internal static class MapLoot
    {
        private static readonly HashSet<RandomEntitySpawner> hub = new HashSet<RandomEntitySpawner>();
        private static readonly HashSet<object> reportedLists = new HashSet<object>();
        private static string listText;
        private static readonly List<CustomWand> listed = new List<CustomWand>();
        private static bool failed;

        public static void NoteHub()
        {
            // The spawners that exist when the server starts are treated as the hub's and never
            // swapped. Report history is reset at the same point.
            hub.Clear();
            reportedLists.Clear();
            try
            {
                foreach (var found in UnityEngine.Object.FindObjectsByType<RandomEntitySpawner>(
                    FindObjectsInactive.Include, FindObjectsSortMode.None))
                    if (found != null) hub.Add(found);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Map loot: couldn't list the hub's loot spots (" + e.Message + ")."); }
        }

        private static List<CustomWand> Listed()
        {
            var text = Cfg.LootWands.Value ?? string.Empty;
            // The list is reparsed only when the config text changes. Duplicate wands are dropped.
            if (text != listText)
            {
                listText = text;
                listed.Clear();
                foreach (var wand in WandNames.Parse(text, "MapLoot Wands")) if (wand != null && !listed.Contains(wand)) listed.Add(wand);
            }
            return listed;
        }

        private static bool IsCustom(GameObject prefab)
        {
            foreach (var wand in Registry.Wands) if (wand.Template == prefab) return true;
            return false;
        }

        public static RandomEntitySpawner.SpawnEntity Maybe(RandomEntitySpawner spawner, RandomEntitySpawner.SpawnEntity entity)
        {
            // Only the server swaps. After one exception, swapping stays off for the rest of the
            // session.
            if (failed || !NetworkServer.active || entity == null || entity.prefab == null || spawner == null) return entity;
            try
            {
                if (!Cfg.LootEnabled.Value || hub.Contains(spawner)) return entity;
                Report(spawner);
                // Only wand entries are swapped, and never one that is already an add-on wand.
                if (entity.prefab.GetComponent<NetworkPuppetWandProp>() == null || IsCustom(entity.prefab)) return entity;

                var wands = new List<CustomWand>();
                foreach (var wand in Listed())
                    if (!wand.Failed && wand.Template != null) wands.Add(wand);
                // The chance is clamped to 0..1. A chance of 0 never swaps, and 0.25 swaps about
                // one wand entry in four.
                if (wands.Count == 0 || UnityEngine.Random.value >= Mathf.Clamp01(Cfg.LootChance.Value))
                {
                    Plugin.Log.LogInfo("Map loot: the game's " + entity.prefab.name + " turns up in the dungeon (" + spawner.name + ").");
                    return entity;
                }
                var picked = wands[UnityEngine.Random.Range(0, wands.Count)];
                Plugin.Log.LogInfo("Map loot: " + picked.DisplayName + " turns up in the dungeon instead of the game's " + entity.prefab.name + " (" + spawner.name + ").");
                // A new entry is returned rather than editing the original, which may belong to a
                // shared table. The chance and offsets are kept.
                return new RandomEntitySpawner.SpawnEntity { prefab = picked.Template, chance = entity.chance, posOffset = entity.posOffset, rotOffset = entity.rotOffset };
            }
            catch (Exception e)
            {
                failed = true;
                Plugin.Log.LogWarning("Map loot: turned off for this session (" + e.Message + ").");
                return entity;
            }
        }

        private static void Report(RandomEntitySpawner spawner)
        {
            var list = spawner.spawnTable != null ? spawner.spawnTable.Entities : spawner.spawnEntities;
            // Keying by the shared table logs each list once per server start, however many
            // spawners use it.
            object key = spawner.spawnTable != null ? (object)spawner.spawnTable : list;
            if (list == null || key == null || reportedLists.Contains(key)) return;
            reportedLists.Add(key);
            var has = false;
            var text = new StringBuilder();
            foreach (var entry in list)
            {
                if (entry == null || entry.prefab == null) continue;
                if (entry.prefab.GetComponent<NetworkPuppetWandProp>() != null) has = true;
                text.Append(text.Length == 0 ? "" : ", ").Append(entry.prefab.name).Append(' ').Append(entry.chance.ToString("0.##"));
            }
            if (has) Plugin.Log.LogInfo("Map loot: a dungeon loot list with wands (" + (spawner.spawnTable != null ? spawner.spawnTable.name : spawner.name) + "): " + text + ".");
        }
    }

    [HarmonyPatch(typeof(GameManager), "OnStartServer")]
    internal static class MapLootHubPatch
    {
        private static void Prefix() { MapLoot.NoteHub(); }
    }

    [HarmonyPatch(typeof(RandomEntitySpawner), "SpawnObject")]
    internal static class MapLootSpawnPatch
    {
        private static void Prefix(RandomEntitySpawner __instance, ref RandomEntitySpawner.SpawnEntity spawnEntity)
        {
            // The ref argument is replaced, so the game spawns whichever entry Maybe returns.
            spawnEntity = MapLoot.Maybe(__instance, spawnEntity);
        }
    }
}
