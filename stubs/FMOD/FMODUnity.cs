// Stand-in for FMOD's Unity integration (see README.md): event references, the runtime manager
// that makes and plays instances, and the emitter component. Playing reports the sound.
using System;
using System.Security.Cryptography;
using System.Text;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>Names a sound event: by id, and by path when known.</summary>
    [Serializable]
    public struct EventReference
    {
        public GUID Guid;
        public string Path;

        public bool IsNull => Guid.IsNull;

        /// <summary>The event at the path (its id derived from the path).</summary>
        public static EventReference Find(string path) =>
            new EventReference { Guid = RuntimeManager.PathToGUID(path), Path = path };

        /// <summary>The path, or the id when there is no path.</summary>
        public override string ToString() => !string.IsNullOrEmpty(Path) ? Path : Guid.ToString();
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec) => new VECTOR { x = vec.x, y = vec.y, z = vec.z };

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos) => new ATTRIBUTES_3D
        {
            position = pos.ToFMODVector(),
            forward = Vector3.forward.ToFMODVector(),
            up = Vector3.up.ToFMODVector(),
        };
    }

    public static class RuntimeManager
    {
        /// <summary>An event's id from its path (the same path always gives the same id).</summary>
        public static GUID PathToGUID(string path)
        {
            if (string.IsNullOrEmpty(path)) return default;
            if (path.StartsWith("{") && System.Guid.TryParse(path, out Guid direct)) return new GUID(direct);
            // Any other path gets an id from an MD5 hash of its UTF-8 text, so an unknown path
            // never fails here, unlike FMOD, which looks the path up in the loaded banks and
            // throws EventNotFoundException when it is not there.
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(path));
            return new GUID(new Guid(hash));
        }

        public static EventInstance CreateInstance(EventReference eventReference)
        {
            // Only a null id is refused; any other id makes an instance, unlike FMOD, which also
            // throws for an id that no loaded bank has.
            if (eventReference.IsNull) throw new EventNotFoundException(eventReference);
            return EventInstance.Create(eventReference.ToString());
        }

        public static EventInstance CreateInstance(string path) => CreateInstance(EventReference.Find(path));

        public static EventInstance CreateInstance(GUID guid) => CreateInstance(new EventReference { Guid = guid });

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
            EventInstance instance = CreateInstance(eventReference);
            instance.set3DAttributes(position.To3DAttributes());
            instance.start();
            instance.release();
        }

        public static void PlayOneShot(string path, Vector3 position = default) => PlayOneShot(EventReference.Find(path), position);

        public static void PlayOneShotAttached(EventReference eventReference, GameObject gameObject)
        {
            EventInstance instance = CreateInstance(eventReference);
            AttachInstanceToGameObject(instance, gameObject);
            instance.start();
            instance.release();
        }

        public static void AttachInstanceToGameObject(EventInstance instance, GameObject gameObject) =>
            instance.Follow(gameObject != null ? gameObject.transform : null);

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform) =>
            instance.Follow(transform);

        public static void DetachInstanceFromGameObject(EventInstance instance) => instance.Follow(null);
    }

    public class EventNotFoundException : Exception
    {
        public GUID Guid;
        public string Path;

        public EventNotFoundException(EventReference eventReference)
            : base("[FMOD] Event not found: " + eventReference)
        {
            Guid = eventReference.Guid;
            Path = eventReference.Path;
        }
    }

    /// <summary>A component that plays an event at its object.</summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;

        EventInstance instance;

        public void Play()
        {
            if (EventReference.IsNull) return;
            if (instance.isValid()) { instance.stop(STOP_MODE.IMMEDIATE); instance.release(); }
            instance = RuntimeManager.CreateInstance(EventReference);
            RuntimeManager.AttachInstanceToGameObject(instance, gameObject);
            instance.start();
        }

        public void Stop()
        {
            if (!instance.isValid()) return;
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.release();
            instance = default;
        }

        public bool IsPlaying() =>
            instance.isValid() && instance.getPlaybackState(out PLAYBACK_STATE state) == RESULT.OK && state != PLAYBACK_STATE.STOPPED;

        public EventInstance EventInstance => instance;
    }
}
