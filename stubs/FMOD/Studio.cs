// Stand-in for the FMOD sound library (see README.md): event instances. Nothing is heard; starting
// an instance reports the sound ("[sound] <event> at <position>"), and an instance keeps its
// state (playing or stopped, 3D position, parameters, volume) until it is released.
using System;
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
        ERR_EVENT_NOTFOUND,
    }

    public struct VECTOR
    {
        public float x, y, z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }

    /// <summary>An event's id.</summary>
    public struct GUID : IEquatable<GUID>
    {
        public int Data1, Data2, Data3, Data4;

        public GUID(Guid guid)
        {
            byte[] b = guid.ToByteArray();
            Data1 = BitConverter.ToInt32(b, 0);
            Data2 = BitConverter.ToInt32(b, 4);
            Data3 = BitConverter.ToInt32(b, 8);
            Data4 = BitConverter.ToInt32(b, 12);
        }

        public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;

        public Guid ToGuid()
        {
            var b = new byte[16];
            BitConverter.GetBytes(Data1).CopyTo(b, 0);
            BitConverter.GetBytes(Data2).CopyTo(b, 4);
            BitConverter.GetBytes(Data3).CopyTo(b, 8);
            BitConverter.GetBytes(Data4).CopyTo(b, 12);
            return new Guid(b);
        }

        public bool Equals(GUID other) => Data1 == other.Data1 && Data2 == other.Data2 && Data3 == other.Data3 && Data4 == other.Data4;
        public override bool Equals(object obj) => obj is GUID g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Data1, Data2, Data3, Data4);
        public static bool operator ==(GUID a, GUID b) => a.Equals(b);
        public static bool operator !=(GUID a, GUID b) => !a.Equals(b);
        public override string ToString() => "{" + ToGuid() + "}";
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    /// <summary>A handle to one playing (or ready) sound; default is the invalid handle.</summary>
    public struct EventInstance
    {
        sealed class State
        {
            public string Name;
            public ATTRIBUTES_3D Attributes;
            public PLAYBACK_STATE Playback = PLAYBACK_STATE.STOPPED;
            public float Volume = 1f;
            public bool Released;
            public UnityEngine.Transform Follow;
            public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        }

        static readonly Dictionary<int, State> Live = new Dictionary<int, State>();
        static int nextHandle;

        readonly int handle;

        EventInstance(int handle) { this.handle = handle; }

        /// <summary>A new instance of the event named (its path, or its id when it has none).</summary>
        internal static EventInstance Create(string eventName)
        {
            var instance = new EventInstance(++nextHandle);
            Live[instance.handle] = new State { Name = eventName };
            return instance;
        }

        State Get() => handle != 0 && Live.TryGetValue(handle, out State s) ? s : null;

        public bool isValid() => Get() != null;

        public RESULT start()
        {
            State s = Get();
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            if (s.Follow != null)
            {
                UnityEngine.Vector3 p = s.Follow.position;
                s.Attributes.position = new VECTOR { x = p.x, y = p.y, z = p.z };
            }
            // The state becomes PLAYING at once and stays so until stop is called, unlike FMOD,
            // where starting is asynchronous and an event also stops by itself when it ends.
            s.Playback = PLAYBACK_STATE.PLAYING;
            VECTOR at = s.Attributes.position;
            StandIn.Report.Say("sound", s.Name + " at " + new UnityEngine.Vector3(at.x, at.y, at.z));
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            State s = Get();
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            // The mode is ignored and the state is STOPPED at once, unlike FMOD, where
            // ALLOWFADEOUT lets the event pass through STOPPING first.
            s.Playback = PLAYBACK_STATE.STOPPED;
            if (s.Released) Live.Remove(handle);
            return RESULT.OK;
        }

        /// <summary>The instance goes away once it has stopped (at once if it is not playing).</summary>
        public RESULT release()
        {
            State s = Get();
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Released = true;
            if (s.Playback == PLAYBACK_STATE.STOPPED) Live.Remove(handle);
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            State s = Get();
            state = s != null ? s.Playback : PLAYBACK_STATE.STOPPED;
            return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            State s = Get();
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            // Any non-empty name is stored and ignoreseekspeed is ignored, unlike FMOD, which only
            // accepts parameters the event defines.
            s.Parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            State s = Get();
            value = 0f;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            return s.Parameters.TryGetValue(name ?? "", out value) ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            State s = Get();
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Attributes = attributes;
            return RESULT.OK;
        }

        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
        {
            State s = Get();
            attributes = s != null ? s.Attributes : default;
            return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume)
        {
            State s = Get();
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Volume = Math.Max(0f, volume);
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            State s = Get();
            volume = s != null ? s.Volume : 0f;
            return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>Makes the instance take its position from the transform (null: stop following).</summary>
        internal void Follow(UnityEngine.Transform transform)
        {
            State s = Get();
            if (s == null) return;
            // The position is copied only here and in start, unlike an attached instance in FMOD's
            // Unity integration, whose position follows the object every frame.
            s.Follow = transform;
            if (transform != null)
            {
                UnityEngine.Vector3 p = transform.position;
                s.Attributes.position = new VECTOR { x = p.x, y = p.y, z = p.z };
            }
        }

        public override bool Equals(object obj) => obj is EventInstance e && e.handle == handle;
        public override int GetHashCode() => handle;
    }
}
