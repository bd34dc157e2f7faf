// Stand-in for the Unity engine (see README.md): the Animator, animation clips and controllers,
// and the playable graphs that play clips. They hold what the code sets; parameters, states and
// clip times are kept for real (a playing graph's clips advance with game time), but no pose is
// applied to any bone.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine
{
    public class AnimationClip : Motion
    {
        private readonly List<(string path, Type type, string property, AnimationCurve curve)> m_Curves =
            new List<(string, Type, string, AnimationCurve)>();

        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; } = WrapMode.Default;
        public bool legacy { get; set; }
        public Bounds localBounds { get; set; }

        /// <summary>The time of the last key of any curve.</summary>
        public float length
        {
            get
            {
                float end = 0f;
                foreach (var c in m_Curves)
                    if (c.curve != null && c.curve.length > 0) end = Mathf.Max(end, c.curve[c.curve.length - 1].time);
                return end;
            }
        }

        public bool isLooping => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong;
        public bool empty => m_Curves.Count == 0;
        /// <summary>
        /// This is always false in this stub. Unity reports true for clips that carry humanoid
        /// motion.
        /// </summary>
        public bool humanMotion => false;

        /// <summary>Adds (or with a null curve removes) the curve for a property of the object at relativePath.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_Curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
            if (curve != null) m_Curves.Add((relativePath, type, propertyName, curve));
        }

        public void ClearCurves() => m_Curves.Clear();
    }

    public class Motion : Object { }

    public class RuntimeAnimatorController : Object
    {
        private AnimationClip[] m_Clips = new AnimationClip[0];

        /// <summary>Every clip the controller uses. (The setter is a stand-in extra for building controllers.)</summary>
        public AnimationClip[] animationClips
        {
            get => (AnimationClip[])m_Clips.Clone();
            set => m_Clips = value != null ? (AnimationClip[])value.Clone() : new AnimationClip[0];
        }
    }

    public class Avatar : Object
    {
        /// <summary>Stand-in extra: whether the avatar is humanoid is set by whoever builds it.</summary>
        public bool isHuman { get; set; }
        /// <summary>
        /// This is always true here, whereas Unity reports false for an avatar that is not set up
        /// correctly.
        /// </summary>
        public bool isValid => true;
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_Short;
        internal float m_NormalizedTime, m_Length, m_Speed;
        internal bool m_Loop;

        public int fullPathHash => m_FullPath;
        public int shortNameHash => m_Short;
        public int nameHash => m_FullPath;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public float speedMultiplier => 1f;
        public bool loop => m_Loop;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Short || Animator.StringToHash(name) == m_FullPath;
        /// <summary>
        /// IsTag always returns false here, and speedMultiplier is fixed at 1. In Unity, both come
        /// from the state defined in the controller.
        /// </summary>
        public bool IsTag(string tag) => false;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_Triggers = new HashSet<int>();
        private readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        private int m_State;
        private float m_StateStart;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool fireEvents { get; set; } = true;
        public bool logWarnings { get; set; } = true;
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool writeDefaultValuesOnDisable { get; set; }
        public bool stabilizeFeet { get; set; }
        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.AlwaysAnimate;
        public AnimatorUpdateMode updateMode { get; set; } = AnimatorUpdateMode.Normal;
        public bool isHuman => avatar != null && avatar.isHuman;
        public bool isInitialized => gameObject != null && gameObject.activeInHierarchy;
        /// <summary>
        /// This is always false here, even when an AnimationPlayableOutput targets this animator.
        /// Unity reports true once playables are bound to it.
        /// </summary>
        public bool hasBoundPlayables => false;
        /// <summary>
        /// This is fixed at 1 in this stub, whatever layers the controller has and whatever
        /// SetLayerWeight has stored. Unity returns the controller's layer count.
        /// </summary>
        public int layerCount => 1;
        public float humanScale => 1f;

        /// <summary>The same hash for the same name, every time.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        /// <summary>
        /// Any id is accepted without a declared parameter, and unknown ids read back as 0 or
        /// false. Unity logs a warning when the parameter does not exist.
        /// </summary>
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        /// <summary>
        /// dampTime and deltaTime are ignored, so the value is set at once. Unity moves the
        /// parameter toward the value over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => m_Ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_Ints.TryGetValue(id, out int v) ? v : 0;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out bool v) && v;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        /// <summary>
        /// A trigger stays in the set until ResetTrigger is called, because no transition here
        /// consumes it. In Unity, a transition that uses the trigger resets it.
        /// </summary>
        public void SetTrigger(int id) => m_Triggers.Add(id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_Triggers.Remove(id);

        public float GetLayerWeight(int layerIndex) => layerIndex == 0 ? 1f : m_LayerWeights.TryGetValue(layerIndex, out float w) ? w : 0f;
        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;

        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);

        /// <summary>
        /// The layer is ignored, and float.NegativeInfinity always restarts the state from zero.
        /// Unity keeps the current time when that state is already playing. The start is backdated
        /// so that GetCurrentAnimatorStateInfo reports normalizedTime at once: with a 2 s clip,
        /// speed 1 and normalizedTime 0.5, m_StateStart becomes Time.time minus 1.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            m_State = stateNameHash;
            AnimationClip clip = ClipOf(stateNameHash);
            float len = clip != null ? clip.length : 1f;
            m_StateStart = Time.time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime) * len / Mathf.Max(0.0001f, Mathf.Abs(speed));
        }

        /// <summary>
        /// fixedTime is ignored and the state starts from zero, unlike Unity, which starts it that
        /// many seconds in.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f) => Play(stateName, layer, 0f);
        /// <summary>
        /// Every CrossFade overload switches state at once with no blend, so IsInTransition stays
        /// false and GetNextAnimatorStateInfo returns a default value. Unity blends over the
        /// transition duration.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(stateName, layer);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration) => Play(stateHashName);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => Play(stateName);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) => Play(stateName, layer);

        /// <summary>
        /// A state is matched to the controller clip whose name hashes to the state hash, so a
        /// state name must equal its clip's name here. When nothing matches, a length of 1 is used.
        /// In Unity, states are named in the controller apart from their clips.
        /// </summary>
        private AnimationClip ClipOf(int hash)
        {
            if (runtimeAnimatorController == null) return null;
            foreach (AnimationClip c in runtimeAnimatorController.animationClips)
                if (c != null && StringToHash(c.name) == hash) return c;
            return null;
        }

        /// <summary>The state last played, with how far (in clip lengths) it has run at this speed.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimationClip clip = ClipOf(m_State);
            float len = clip != null && clip.length > 0f ? clip.length : 1f;
            return new AnimatorStateInfo
            {
                m_FullPath = m_State, m_Short = m_State, m_Length = len, m_Speed = speed,
                m_Loop = clip != null && clip.isLooping,
                m_NormalizedTime = (Time.time - m_StateStart) * speed / len,
            };
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;

        /// <summary>
        /// Rebind, Update and WriteDefaultValues have empty bodies. Update does not advance the
        /// animator by deltaTime as Unity's does.
        /// </summary>
        public void Rebind() { }
        public void Update(float deltaTime) { }
        public void WriteDefaultValues() { }

        /// <summary>The descendant transform named after the bone (e.g. "Head", also "rig:Head" or
        /// "rig_Head"), or null when there is none.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            // The avatar is not consulted, so bone names are matched even on a non-humanoid
            // animator. Unity maps bones through the humanoid avatar and returns null when the
            // animator is not humanoid.
            if (transform == null || humanBoneId == HumanBodyBones.LastBone) return null;
            string bone = humanBoneId.ToString();
            return FindBone(transform, bone);
        }

        private static Transform FindBone(Transform t, string bone)
        {
            string n = t.name;
            if (string.Equals(n, bone, StringComparison.OrdinalIgnoreCase)
                || n.EndsWith(":" + bone, StringComparison.OrdinalIgnoreCase)
                || n.EndsWith("_" + bone, StringComparison.OrdinalIgnoreCase)) return t;
            for (int i = 0; i < t.childCount; i++)
            {
                Transform found = FindBone(t.GetChild(i), bone);
                if (found != null) return found;
            }
            return null;
        }
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }
    public enum PlayState { Paused = 0, Playing = 1 }

    /// <summary>One node of a graph: its clip (if any), inputs with weights, and a local time that
    /// runs while the graph plays.</summary>
    internal sealed class PlayableNode
    {
        public GraphData Graph;
        public AnimationClip Clip;
        public readonly List<PlayableNode> Inputs = new List<PlayableNode>();
        public readonly List<float> Weights = new List<float>();
        public double BaseTime, Speed = 1d;
        public double Stamp;
        public bool Paused, Destroyed, FootIK = true, PlayableIK;

        public double Time
        {
            get => Paused || Graph == null ? BaseTime : BaseTime + (Graph.Clock() - Stamp) * Speed;
        }

        public void Restamp()
        {
            BaseTime = Time;
            Stamp = Graph != null ? Graph.Clock() : 0d;
        }
    }

    internal sealed class GraphData
    {
        public string Name;
        public bool Playing, Destroyed;
        public DirectorUpdateMode Mode = DirectorUpdateMode.GameTime;
        public double Manual;
        public double PausedAt;
        public readonly List<PlayableNode> Nodes = new List<PlayableNode>();
        public readonly List<PlayableOutput> Outputs = new List<PlayableOutput>();

        /// <summary>The graph's clock: the game's time while playing, frozen while stopped.</summary>
        public double Clock()
        {
            if (!Playing) return PausedAt;
            switch (Mode)
            {
                case DirectorUpdateMode.UnscaledGameTime: return UnityEngine.Time.unscaledTime;
                case DirectorUpdateMode.Manual: return Manual;
                default: return UnityEngine.Time.time;
            }
        }
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public struct PlayableHandle
    {
        internal PlayableNode m_Node;
        internal PlayableHandle(PlayableNode node) { m_Node = node; }
        public bool IsValid() => m_Node != null && !m_Node.Destroyed && m_Node.Graph != null && !m_Node.Graph.Destroyed;
        public static PlayableHandle Null => default;
    }

    public struct Playable : IPlayable
    {
        internal PlayableHandle m_Handle;
        internal Playable(PlayableHandle handle) { m_Handle = handle; }
        public PlayableHandle GetHandle() => m_Handle;
        public static Playable Null => default;

        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(graph.NewNode(null, inputCount));
    }

    public struct PlayableGraph
    {
        internal GraphData m_Data;

        public static PlayableGraph Create() => Create(null);
        public static PlayableGraph Create(string name) => new PlayableGraph { m_Data = new GraphData { Name = name ?? "PlayableGraph" } };

        public bool IsValid() => m_Data != null && !m_Data.Destroyed;
        public bool IsPlaying() => IsValid() && m_Data.Playing;
        public bool IsDone() => false;
        public string GetEditorName() => m_Data?.Name;
        public DirectorUpdateMode GetTimeUpdateMode() => m_Data != null ? m_Data.Mode : DirectorUpdateMode.GameTime;
        public int GetPlayableCount() => m_Data != null ? m_Data.Nodes.Count : 0;
        public int GetOutputCount() => m_Data != null ? m_Data.Outputs.Count : 0;

        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            if (!IsValid()) return;
            foreach (PlayableNode n in m_Data.Nodes) n.Restamp();
            m_Data.Mode = value;
            foreach (PlayableNode n in m_Data.Nodes) n.Stamp = m_Data.Clock();
        }

        public void Play()
        {
            if (!IsValid() || m_Data.Playing) return;
            foreach (PlayableNode n in m_Data.Nodes) n.Restamp();
            m_Data.Playing = true;
            foreach (PlayableNode n in m_Data.Nodes) n.Stamp = m_Data.Clock();
        }

        public void Stop()
        {
            if (!IsValid() || !m_Data.Playing) return;
            foreach (PlayableNode n in m_Data.Nodes) n.Restamp();
            m_Data.PausedAt = m_Data.Clock();
            m_Data.Playing = false;
            foreach (PlayableNode n in m_Data.Nodes) n.Stamp = m_Data.PausedAt;
        }

        /// <summary>Advances a Manual graph by deltaTime.</summary>
        public void Evaluate(float deltaTime = 0f)
        {
            // Only a Manual graph's counter moves here, and node times read the clock only while
            // the graph is Playing; in other modes this call does nothing. Unity's Evaluate
            // advances the playables by deltaTime in any update mode, even on a graph that was
            // never played.
            if (IsValid() && m_Data.Mode == DirectorUpdateMode.Manual) m_Data.Manual += deltaTime;
        }

        public void Destroy()
        {
            if (!IsValid()) return;
            m_Data.Destroyed = true;
            foreach (PlayableNode n in m_Data.Nodes) n.Destroyed = true;
        }

        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            // sourceOutputPort is ignored, and any existing input at the destination port is
            // overwritten. Ports added to reach destinationInputPort start with weight 0.
            PlayableNode from = source.GetHandle().m_Node, to = destination.GetHandle().m_Node;
            if (!IsValid() || from == null || to == null || destinationInputPort < 0) return false;
            while (to.Inputs.Count <= destinationInputPort) { to.Inputs.Add(null); to.Weights.Add(0f); }
            to.Inputs[destinationInputPort] = from;
            return true;
        }

        public void Disconnect<U>(U input, int inputPort) where U : struct, IPlayable
        {
            PlayableNode n = input.GetHandle().m_Node;
            if (n != null && inputPort >= 0 && inputPort < n.Inputs.Count) n.Inputs[inputPort] = null;
        }

        public void DestroyPlayable<U>(U playable) where U : struct, IPlayable
        {
            // The node is only flagged as destroyed and stays in the graph's list, so
            // GetPlayableCount still counts it. Unity removes a destroyed playable from the graph.
            PlayableNode n = playable.GetHandle().m_Node;
            if (n != null) n.Destroyed = true;
        }

        internal PlayableHandle NewNode(AnimationClip clip, int inputCount)
        {
            if (!IsValid()) return default;
            var n = new PlayableNode { Graph = m_Data, Clip = clip };
            n.Stamp = m_Data.Clock();
            for (int i = 0; i < inputCount; i++) { n.Inputs.Add(null); n.Weights.Add(0f); }
            m_Data.Nodes.Add(n);
            return new PlayableHandle(n);
        }
    }

    public struct PlayableOutput
    {
        internal GraphData m_Graph;
        internal PlayableNode m_Source;
        internal string m_Name;
        internal Object m_Target;

        public bool IsOutputValid() => m_Graph != null && !m_Graph.Destroyed;
        public static PlayableOutput Null => default;
    }

    public static class PlayableExtensions
    {
        public static bool IsValid<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().IsValid();
        public static bool IsNull<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().m_Node == null;
        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable => new PlayableGraph { m_Data = playable.GetHandle().m_Node?.Graph };

        public static double GetTime<U>(this U playable) where U : struct, IPlayable
            => playable.GetHandle().IsValid() ? playable.GetHandle().m_Node.Time : 0d;

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        {
            PlayableNode n = playable.GetHandle().m_Node;
            if (n == null || !playable.GetHandle().IsValid()) return;
            n.BaseTime = value;
            n.Stamp = n.Graph.Clock();
        }

        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable
            => playable.GetHandle().IsValid() ? playable.GetHandle().m_Node.Speed : 0d;

        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable
        {
            PlayableNode n = playable.GetHandle().m_Node;
            if (n == null || !playable.GetHandle().IsValid()) return;
            n.Restamp();
            n.Speed = value;
        }

        public static PlayState GetPlayState<U>(this U playable) where U : struct, IPlayable
            => playable.GetHandle().IsValid() && !playable.GetHandle().m_Node.Paused ? PlayState.Playing : PlayState.Paused;

        public static void Play<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode n = playable.GetHandle().m_Node;
            if (n == null || !n.Paused) return;
            n.Stamp = n.Graph.Clock();
            n.Paused = false;
        }

        public static void Pause<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode n = playable.GetHandle().m_Node;
            if (n == null || n.Paused) return;
            n.Restamp();
            n.Paused = true;
        }

        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable
            => playable.GetHandle().m_Node?.Inputs.Count ?? 0;

        public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable
        {
            PlayableNode n = playable.GetHandle().m_Node;
            if (n == null) return;
            while (n.Inputs.Count < value) { n.Inputs.Add(null); n.Weights.Add(0f); }
            while (n.Inputs.Count > value) { n.Inputs.RemoveAt(n.Inputs.Count - 1); n.Weights.RemoveAt(n.Weights.Count - 1); }
        }

        public static Playable GetInput<U>(this U playable, int inputPort) where U : struct, IPlayable
        {
            PlayableNode n = playable.GetHandle().m_Node;
            if (n == null || inputPort < 0 || inputPort >= n.Inputs.Count || n.Inputs[inputPort] == null) return Playable.Null;
            return new Playable(new PlayableHandle(n.Inputs[inputPort]));
        }

        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            PlayableNode n = playable.GetHandle().m_Node;
            return n != null && inputIndex >= 0 && inputIndex < n.Weights.Count ? n.Weights[inputIndex] : 0f;
        }

        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            PlayableNode n = playable.GetHandle().m_Node;
            if (n != null && inputIndex >= 0 && inputIndex < n.Weights.Count) n.Weights[inputIndex] = weight;
        }

        public static void Destroy<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode n = playable.GetHandle().m_Node;
            // Like DestroyPlayable, this only flags the node, so GetPlayableCount keeps counting
            // it.
            if (n != null) n.Destroyed = true;
        }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationClipPlayable : IPlayable
    {
        internal PlayableHandle m_Handle;
        public PlayableHandle GetHandle() => m_Handle;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
            => new AnimationClipPlayable { m_Handle = graph.NewNode(clip, 0) };

        public AnimationClip GetAnimationClip() => m_Handle.m_Node?.Clip;
        public bool GetApplyFootIK() => m_Handle.m_Node != null && m_Handle.m_Node.FootIK;
        public void SetApplyFootIK(bool value) { if (m_Handle.m_Node != null) m_Handle.m_Node.FootIK = value; }
        public bool GetApplyPlayableIK() => m_Handle.m_Node != null && m_Handle.m_Node.PlayableIK;
        public void SetApplyPlayableIK(bool value) { if (m_Handle.m_Node != null) m_Handle.m_Node.PlayableIK = value; }

        public static implicit operator Playable(AnimationClipPlayable playable) => new Playable(playable.m_Handle);
        public static explicit operator AnimationClipPlayable(Playable playable) => new AnimationClipPlayable { m_Handle = playable.GetHandle() };
    }

    public struct AnimationMixerPlayable : IPlayable
    {
        internal PlayableHandle m_Handle;
        public PlayableHandle GetHandle() => m_Handle;

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0)
            => new AnimationMixerPlayable { m_Handle = graph.NewNode(null, inputCount) };

        /// <summary>
        /// normalizeWeights is ignored here, while Unity normalizes the input weights when it is
        /// true.
        /// </summary>
        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount, bool normalizeWeights) => Create(graph, inputCount);

        public static implicit operator Playable(AnimationMixerPlayable playable) => new Playable(playable.m_Handle);
        public static explicit operator AnimationMixerPlayable(Playable playable) => new AnimationMixerPlayable { m_Handle = playable.GetHandle() };
    }

    public struct AnimationPlayableOutput
    {
        internal PlayableOutput m_Output;

        /// <summary>An output of the graph that drives the animator.</summary>
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            var o = new PlayableOutput { m_Graph = graph.m_Data, m_Name = name, m_Target = target };
            graph.m_Data?.Outputs.Add(o);
            return new AnimationPlayableOutput { m_Output = o };
        }

        public Animator GetTarget() => m_Output.m_Target as Animator;
        public void SetTarget(Animator value) => m_Output.m_Target = value;

        public void SetSourcePlayable<V>(V value) where V : struct, IPlayable
        {
            m_Output.m_Source = value.GetHandle().m_Node;
            List<PlayableOutput> outs = m_Output.m_Graph?.Outputs;
            if (outs == null) return;
            for (int i = 0; i < outs.Count; i++)
                if (outs[i].m_Name == m_Output.m_Name && outs[i].m_Target == m_Output.m_Target) outs[i] = m_Output;
        }

        public Playable GetSourcePlayable() => m_Output.m_Source != null ? new Playable(new PlayableHandle(m_Output.m_Source)) : Playable.Null;
        public bool IsOutputValid() => m_Output.IsOutputValid();

        public static implicit operator PlayableOutput(AnimationPlayableOutput output) => output.m_Output;
    }
}
