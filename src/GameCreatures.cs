using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using YAPYAP;

namespace JujutsuWand
{
    // The game's own monsters, copied out of their prefabs so they can be conjured.
    // Each monster prefab carries an NpcBehaviour and an animator. Only the animated
    // body under that animator is copied into a template. The template plays the
    // monster's own clips, without the game's controller or behaviours.
    internal static class GameCreatures
    {
        // Words in clip names that mark what a clip is, or what it is not.
        internal static readonly string[] Idle = { "idle", "breath", "rest", "sit", "stand" };
        internal static readonly string[] Jump = { "jump", "hop", "leap", "pounce" };
        internal static readonly string[] Walk = { "walk", "run", "move", "crawl", "scuttle", "chase" };
        internal static readonly string[] NotIdle = { "death", "die", "dead", "hit", "stun", "attack", "jump", "fall", "land", "spawn", "hurt" };
        internal static readonly string[] NotMove = { "death", "die", "dead", "hit", "stun", "start", "stop", "turn", "back", "left", "right" };

        internal sealed class Kind
        {
            public string Key;                      // the state machine's type name, lower case, without "StateMachine"
            public GameObject Prefab;               // the model that is really this monster
            public AnimationClip[] Clips = new AnimationClip[0];
            public GameObject Template;             // holder/MOD_Creature_<key>
            public bool Tried;

            // Where the animator stands and where the copied part stands, relative to
            // the model's root.
            public string AnimatorPath;             // the animator, relative to the part
            public Matrix4x4 Pose;                  // monster root local to part root local
            public Bounds Bounds;                   // the part, axis-aligned, in the monster's space
            public readonly List<string> BodyPaths = new List<string>(); // the body's renderers, relative to the part

            public AnimationClip Find(string[] wanted, string[] unwanted)
            {
                AnimationClip best = null;
                int bestScore = 0;
                foreach (AnimationClip c in Clips)
                {
                    if (c == null) continue;
                    string n = c.name.ToLowerInvariant();
                    int score = 0;
                    for (int i = 0; i < wanted.Length; i++)
                        if (n.Contains(wanted[i])) { score = 100 - i * 10; break; }
                    // A clip with no wanted word is never picked, even if nothing else matches.
                    if (score == 0) continue;
                    if (unwanted != null)
                        foreach (string u in unwanted) if (n.Contains(u)) score -= 60;
                    // A looping clip breaks a tie between equal names. Only a strictly higher
                    // score replaces the best, so among equal scores the earliest clip wins.
                    if (c.isLooping) score += 2;
                    if (score > bestScore) { bestScore = score; best = c; }
                }
                return best;
            }

            // What it does while nothing is happening: a standing clip of its own, or
            // its walk cycle - otherwise the first clip that loops and isn't one of its
            // deaths.
            public AnimationClip Resting()
            {
                // Idle is tried before walk, so a monster with any idle clip never rests on its
                // walk cycle.
                AnimationClip c = Find(Idle, NotIdle) ?? Find(Walk, NotMove);
                if (c != null) return c;
                foreach (AnimationClip k in Clips)
                {
                    if (k == null || !k.isLooping) continue;
                    string n = k.name.ToLowerInvariant();
                    bool bad = false;
                    foreach (string u in NotIdle) if (n.Contains(u)) bad = true;
                    if (!bad) return k;
                }
                return null;
            }

            // One conjured creature's body, scaled to the size it has been cast at.
            public GameCreatureRig Spawn(Transform parent, float size, bool byHeight)
            {
                if (Template == null) return null;

                Vector3 e = Bounds.size;
                // By height the size is the body's height; otherwise it is its longest side. For a
                // 2 x 0.5 x 1 m body cast at size 1, the scale is 0.5 either way by longest side,
                // or 2 by height.
                float biggest = byHeight ? e.y : Mathf.Max(e.x, Mathf.Max(e.y, e.z));
                // The 0.01 floor keeps a flat or empty body from dividing by zero.
                float scale = size / Mathf.Max(0.01f, biggest);

                Transform scaler = new GameObject("MOD_" + Key).transform;
                scaler.SetParent(parent, false);
                scaler.localScale = Vector3.one * scale;
                // Stood on the ground, centred over the parent.
                scaler.localPosition = new Vector3(-Bounds.center.x, -Bounds.min.y, -Bounds.center.z) * scale;

                GameObject go = UnityEngine.Object.Instantiate(Template, scaler, false);
                go.name = Key;
                // Puts the copied part where it stood relative to the monster root, so Bounds,
                // measured in root space, line up with it.
                SetLocal(go.transform, Pose);

                Transform part = MiniMe.Find(go.transform, AnimatorPath);
                Animator anim = part != null ? part.GetComponent<Animator>() : null;

                GameCreatureRig rig = scaler.gameObject.AddComponent<GameCreatureRig>();
                // The height is passed already scaled, in the parent's units.
                rig.Init(anim, Clips, e.y * scale);
                foreach (string path in BodyPaths)
                {
                    Transform t = MiniMe.Find(go.transform, path);
                    Renderer r = t != null ? t.GetComponent<Renderer>() : null;
                    if (r != null) rig.Body.Add(r);
                }
                return rig;
            }
        }

        private static readonly Dictionary<string, Kind> kinds = new Dictionary<string, Kind>();

        public static List<string> AllKeys() => new List<string>(kinds.Keys);

        // The game's monsters: every prefab with an NpcBehaviour, keyed by its state
        // machine, with the clips of its animator's controller listed in the log.
        public static void Discover(Catalog catalog)
        {
            try
            {
                StringBuilder found = new StringBuilder();
                foreach (GameObject p in catalog.Prefabs)
                {
                    if (p == null || p.GetComponent<NpcBehaviour>() == null) continue;
                    string key = KeyOf(p);

                    found.Append("\n  ").Append(p.name).Append(" (").Append(key ?? "?").Append("): ");
                    Animator anim = AnimatorOf(p);
                    RuntimeAnimatorController rac = anim != null ? anim.runtimeAnimatorController : null;
                    if (rac != null)
                    {
                        List<string> names = new List<string>();
                        foreach (AnimationClip c in rac.animationClips)
                            if (c != null && !names.Contains(c.name)) names.Add(c.name);
                        found.Append(string.Join(", ", names));
                    }
                    else found.Append("no animations");

                    // The line is logged before this check, so every prefab is listed even if its
                    // kind is skipped.
                    if (key == null || kinds.ContainsKey(key)) continue;   // the first prefab of a kind wins
                    kinds[key] = new Kind { Key = key, Prefab = p };
                }
                Plugin.Log.LogInfo("Game creatures (prefab (kind): animations):" + found);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Game creatures: couldn't list the game's monsters (" + e.Message + ").");
            }
        }

        private static string KeyOf(GameObject go)
        {
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
            {
                if (c == null) continue;
                string n = c.GetType().Name;
                // "StateMachine" is 12 characters; the length check leaves at least one character
                // of key.
                if (n.Length > 12 && n.EndsWith("StateMachine", StringComparison.Ordinal))
                    return n.Substring(0, n.Length - 12).ToLowerInvariant();
            }
            return null;
        }

        private static Animator AnimatorOf(GameObject go)
        {
            NpcBehaviour npc = go.GetComponent<NpcBehaviour>();
            Animator a = npc != null ? npc.Animator : null;
            // The behaviour's own animator comes first; any child animator, even inactive, is the
            // fallback.
            return a != null ? a : go.GetComponentInChildren<Animator>(true);
        }

        // The game's version of this monster, copied out of its own prefab - or null, so
        // the caller falls back to the mod's own model.
        public static Kind Get(string key)
        {
            if (!Cfg.GameCreatures.Value || !kinds.TryGetValue(key, out Kind kind)) return null;
            if (!kind.Tried)
            {
                // Set before building, so a kind that fails or gives no template is never built
                // again, and each later call returns null at once.
                kind.Tried = true;   // whatever it is, try it once
                try { Build(kind); }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("Game creatures: couldn't copy the game's " + key + " ("
                        + e.Message + "); the mod's own model is used.");
                    // A template can be set only at the end of Build, so this only tidies if
                    // something threw after that.
                    if (kind.Template != null) UnityEngine.Object.Destroy(kind.Template);
                    kind.Template = null;
                }
            }
            return kind.Template != null ? kind : null;
        }

        private static void Build(Kind kind)
        {
            GameObject prefab = kind.Prefab;
            Animator anim = AnimatorOf(prefab);
            if (anim == null) { Plugin.Log.LogInfo("Game creatures: the game's " + kind.Key + " has no animator; the mod's own model is used."); return; }

            // The skin: enabled, active skinned meshes whose bones are under the animator.
            List<SkinnedMeshRenderer> skin = new List<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer s in prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (s == null || s.sharedMesh == null || !s.enabled || !ActiveUnder(s.transform, prefab.transform)) continue;
                // The bone used to tell where the skin is animated: its root bone, or else its
                // first bone.
                Transform root = s.rootBone != null ? s.rootBone : (s.bones != null && s.bones.Length > 0 ? s.bones[0] : null);
                // Skin driven by bones outside the animator would not move with the copied clips,
                // so it is left out.
                if (root == null || !root.IsChildOf(anim.transform)) continue;
                skin.Add(s);
            }
            if (skin.Count == 0) { Plugin.Log.LogInfo("Game creatures: the game's " + kind.Key + " has no animated body; the mod's own model is used."); return; }

            // The part: the common ancestor of the animator, every skinned mesh and
            // every bone they use.
            Transform part = anim.transform;
            foreach (SkinnedMeshRenderer s in skin)
            {
                // A null ancestor means the transforms share no root; once null the part stays
                // null and the build stops below.
                part = part != null ? MiniMe.CommonAncestor(part, s.transform) : null;
                if (s.bones != null) foreach (Transform b in s.bones)
                    if (b != null && part != null) part = MiniMe.CommonAncestor(part, b);
            }
            // The part must be inside this prefab, or the recorded paths and pose would not apply
            // to the copy.
            if (part == null || (part != prefab.transform && !part.IsChildOf(prefab.transform))) return;

            kind.AnimatorPath = MiniMe.PathTo(part, anim.transform);
            // Maps the part's local space into the prefab root's space; Spawn reapplies it under
            // the spawned root.
            kind.Pose = prefab.transform.worldToLocalMatrix * part.localToWorldMatrix;

            List<Renderer> body = new List<Renderer>();
            foreach (Renderer r in part.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null || !r.enabled || !ActiveUnder(r.transform, prefab.transform)) continue;
                // Only skin that passed the checks above belongs to the body; other skinned meshes
                // under the part are dropped.
                if (r is SkinnedMeshRenderer s) { if (skin.Contains(s)) body.Add(r); continue; }
                // Render queues above 2500 are the transparent range, so only opaque static meshes
                // join the body.
                if (r is MeshRenderer && Opaque(r))
                {
                    MeshFilter mf = r.GetComponent<MeshFilter>();
                    if (mf != null && mf.sharedMesh != null) body.Add(r);
                }
            }
            foreach (Renderer r in body) kind.BodyPaths.Add(MiniMe.PathTo(part, r.transform));
            kind.Bounds = Measure(body, prefab.transform);
            // A body under 1 cm tall leaves no template, so the mod's own model is used.
            if (kind.Bounds.size.y < 0.01f) return;

            List<AnimationClip> clips = new List<AnimationClip>();
            RuntimeAnimatorController rac = anim.runtimeAnimatorController;
            if (rac != null) foreach (AnimationClip c in rac.animationClips)
                if (c != null && !clips.Contains(c)) clips.Add(c);
            kind.Clips = clips.ToArray();

            // The part, copied out of the prefab, with whatever would do something when
            // it runs taken off it.
            GameObject template = UnityEngine.Object.Instantiate(part.gameObject, Registry.Holder);
            template.name = "MOD_Creature_" + kind.Key;
            template.transform.localPosition = Vector3.zero;
            template.transform.localRotation = Quaternion.identity;
            template.transform.localScale = Vector3.one;
            MiniMe.HideExtraLods(template);
            MiniMe.Strip(template);

            foreach (Transform t in template.GetComponentsInChildren<Transform>(true))
                t.gameObject.layer = 0;
            foreach (SkinnedMeshRenderer s in template.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                s.updateWhenOffscreen = true;

            Transform tPart = MiniMe.Find(template.transform, kind.AnimatorPath);
            Animator tAnim = tPart != null ? tPart.GetComponent<Animator>() : null;
            if (tAnim == null) { UnityEngine.Object.Destroy(template); return; }
            // The controller is removed so the game's state machine cannot drive the copy; the
            // rig's graph plays the clips instead.
            tAnim.runtimeAnimatorController = null;
            tAnim.applyRootMotion = false;
            tAnim.fireEvents = false;
            // Keeps the graph posing the body even when no camera sees it.
            tAnim.cullingMode = AnimatorCullingMode.AlwaysAnimate;

            kind.Template = template;
            Plugin.Log.LogInfo(string.Format("Game creatures: copied the game's {0} ('{1}', {2:0.##} x {3:0.##} x {4:0.##} m, {5} animations).",
                kind.Key, prefab.name, kind.Bounds.size.x, kind.Bounds.size.y, kind.Bounds.size.z, clips.Count));
        }

        // Whether t and every parent up to root are active.
        private static bool ActiveUnder(Transform t, Transform root)
        {
            for (Transform c = t; c != null; c = c.parent)
            {
                if (!c.gameObject.activeSelf) return false;
                // Reaching root ends the walk, so root's own parents don't matter. A t not under
                // root is checked all the way up and counts as active if every ancestor is.
                if (c == root) return true;
            }
            return true;
        }

        private static bool Opaque(Renderer r)
        {
            foreach (Material m in r.sharedMaterials)
                if (m == null || m.renderQueue > 2500) return false;
            return true;
        }

        // The part, measured the way it stands in the prefab: its meshes' bounds,
        // carried through each mesh's transform, then the root's.
        private static Bounds Measure(List<Renderer> body, Transform root)
        {
            Matrix4x4 toRoot = root.worldToLocalMatrix;
            bool any = false;
            Bounds b = new Bounds();
            foreach (Renderer r in body)
            {
                Mesh mesh = null;
                if (r is SkinnedMeshRenderer s) mesh = s.sharedMesh;
                else if (r is MeshRenderer) { MeshFilter mf = r.GetComponent<MeshFilter>(); mesh = mf != null ? mf.sharedMesh : null; }
                if (mesh == null) continue;
                // Mesh bounds are local to the renderer, so each corner goes to world space and
                // then into the root's space, which keeps the box axis-aligned in the monster's
                // space even when a child is rotated.
                Matrix4x4 m = toRoot * r.transform.localToWorldMatrix;
                Bounds lb = mesh.bounds;
                for (int i = 0; i < 8; i++)
                {
                    // Corner i of the mesh bounds: bit 0 picks -x or +x, bit 1 -y or +y, bit 2 -z
                    // or +z, so i = 0..7 covers all eight corners, e.g. i = 5 gives (+x, -y, +z).
                    Vector3 p = lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 q = m.MultiplyPoint3x4(p);
                    // The first corner seeds the box; starting from new Bounds() would always pull
                    // in the origin. With no usable mesh the result stays a zero box, which Build
                    // rejects through its height check.
                    if (!any) { b = new Bounds(q, Vector3.zero); any = true; }
                    else b.Encapsulate(q);
                }
            }
            return b;
        }

        internal static void SetLocal(Transform t, Matrix4x4 m)
        {
            t.localPosition = m.GetColumn(3);
            Vector3 z = m.GetColumn(2), y = m.GetColumn(1);
            // A zero axis would give LookRotation no direction, so rotation is left as it was.
            if (z.sqrMagnitude > 1e-12f && y.sqrMagnitude > 1e-12f) t.localRotation = Quaternion.LookRotation(z, y);
            Vector3 s = new Vector3(((Vector3)m.GetColumn(0)).magnitude, y.magnitude, z.magnitude);
            // A negative determinant means the matrix mirrors; flipping x keeps that, since column
            // lengths alone are always positive.
            if (m.determinant < 0f) s.x = -s.x;
            t.localScale = s;
        }
    }

    // A conjured game creature, while it's out. Its animator's own controller is
    // taken off, so the creature plays its clips through its own graph: one input per
    // clip, crossfaded.
    internal sealed class GameCreatureRig : MonoBehaviour
    {
        private readonly List<AnimationClip> clips = new List<AnimationClip>();
        private PlayableGraph graph;
        private AnimationMixerPlayable mixer;
        private float[] weights = new float[0];
        private int current = -1;
        private float fade = 0.2f;
        public readonly List<Renderer> Body = new List<Renderer>();
        public float Height { get; private set; }

        public void Init(Animator anim, AnimationClip[] all, float height)
        {
            Height = height;
            // With no animator or no clips no graph is made, so Play always returns false and
            // Update does nothing.
            if (anim == null || all == null || all.Length == 0) return;   // nothing to play
            clips.AddRange(all);

            graph = PlayableGraph.Create("MOD_GameCreature");
            // Game time means the clips pause and slow with the game's time scale.
            graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
            AnimationPlayableOutput output = AnimationPlayableOutput.Create(graph, "body", anim);
            mixer = AnimationMixerPlayable.Create(graph, clips.Count);
            for (int i = 0; i < clips.Count; i++)
            {
                AnimationClipPlayable p = AnimationClipPlayable.Create(graph, clips[i]);
                p.SetApplyFootIK(false);
                p.SetApplyPlayableIK(false);
                graph.Connect(p, 0, mixer, i);
                // Every input starts silent; nothing shows until Play picks a clip.
                mixer.SetInputWeight(i, 0f);
            }
            output.SetSourcePlayable(mixer);
            weights = new float[clips.Count];
            graph.Play();
        }

        // Shows the given clip of the model's own (restart to start it over rather than
        // from where it is). False if it has no such clip - the caller shows its
        // fallback.
        public bool Play(AnimationClip clip, float fadeTime, float speed, bool restart)
        {
            int i = clip != null ? clips.IndexOf(clip) : -1;
            if (i < 0 || !graph.IsValid()) return false;

            Playable p = mixer.GetInput(i);
            // Switching clip always starts the new one from its beginning; the same clip only
            // restarts when asked.
            if (restart || current != i) p.SetTime(0d);
            p.SetSpeed(Mathf.Clamp(speed, 0.05f, 10f));
            current = i;
            // The floor keeps Update from dividing by zero; a zero fade is handled right here
            // instead.
            fade = Mathf.Max(0.01f, fadeTime);
            if (fadeTime <= 0f) // no fade: switch at once
            {
                for (int k = 0; k < weights.Length; k++) { weights[k] = k == i ? 1f : 0f; mixer.SetInputWeight(k, weights[k]); }
            }
            return true;
        }

        public void SetMaterial(Material m)
        {
            if (m == null) return;
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                // Anything rendered that isn't body, such as effects kept in the copy, is hidden
                // rather than recoloured.
                if (!Body.Contains(r)) { r.enabled = false; continue; }   // not part of the body
                Material[] ms = r.sharedMaterials;
                for (int i = 0; i < ms.Length; i++) ms[i] = m;            // same conjuration look as the mod's own bodies
                r.sharedMaterials = ms;
            }
        }

        private void Update()
        {
            if (current < 0 || !graph.IsValid()) return;
            // Each weight moves at most this much per frame, so a full fade from 0 to 1 takes the
            // fade time; with fade 0.2 s and a 20 ms frame, each step is 0.1.
            float step = Time.deltaTime / fade;
            for (int i = 0; i < weights.Length; i++)
            {
                float t = Mathf.MoveTowards(weights[i], i == current ? 1f : 0f, step);
                // Weights already at their target aren't pushed to the mixer again.
                if (!Mathf.Approximately(t, weights[i])) { weights[i] = t; mixer.SetInputWeight(i, t); }
            }
        }

        private void OnDestroy()
        {
            // The graph is made by hand and is not freed with the object, so it is destroyed here.
            if (graph.IsValid()) graph.Destroy();
        }
    }
}
