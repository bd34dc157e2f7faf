// Stand-in for the game (see README.md): status effects on a player (locked, zapped, shrunk,
// polymorphed, drunk, silenced): what gives them (StatusSO), the effects, and the pawn's list.
using System;
using System.Collections.Generic;
using UnityEngine;
using StandIn;

namespace YAPYAP
{
    /// <summary>
    /// A status a hit or spell can give. Make one with
    /// <c>StatusSO.Create&lt;StatusLocked&gt;("Locked", 3f)</c>; <see cref="statusType"/> says which
    /// <see cref="Status"/> it starts.
    /// </summary>
    public class StatusSO : ScriptableObject
    {
        public string statusName = "Status";
        public float duration = 3f;
        public Type statusType = typeof(Status);

        public static StatusSO Create<T>(string name, float duration) where T : Status, new()
        {
            var so = CreateInstance<StatusSO>();
            so.statusName = name;
            so.name = name;
            so.duration = duration;
            so.statusType = typeof(T);
            return so;
        }

        /// <summary>Starts a fresh status of this kind.</summary>
        public Status CreateStatus() => (Status)Activator.CreateInstance(statusType ?? typeof(Status));
    }

    /// <summary>One running status effect on a pawn.</summary>
    public class Status
    {
        public StatusSO so;
        public Pawn pawn;
        public float duration;
        public float strength;
        public float endTime;
        public string Name => so != null ? so.statusName : GetType().Name;

        public virtual void OnStart() { }
        public virtual void OnEnd() { }
    }

    public class StatusLocked : Status
    {
        public override void OnStart() { if (pawn != null) pawn.InputLock++; }
        public override void OnEnd() { if (pawn != null) pawn.InputLock = Mathf.Max(0, pawn.InputLock - 1); }
    }

    public class StatusZap : Status { }

    public class StatusShrunk : Status
    {
        public override void OnStart() { if (pawn != null) pawn.transform.localScale *= 0.5f; }
        public override void OnEnd() { if (pawn != null) pawn.transform.localScale *= 2f; }
    }

    public class StatusPolymorph : Status
    {
        public override void OnStart() { if (pawn != null) pawn.IsPolymorphed = true; }
        public override void OnEnd() { if (pawn != null) pawn.IsPolymorphed = false; }
    }

    public class StatusDrunk : Status { }

    public class StatusSilenced : Status { }

    /// <summary>The statuses on one pawn; each ends when its time is up.</summary>
    public class PawnStatus : MonoBehaviour
    {
        public readonly List<Status> Statuses = new List<Status>();

        private Pawn Owner => GetComponentInParent<Pawn>();

        public Status AddStatus(StatusSO so, float duration, float strength)
        {
            if (so == null) return null;
            Status status = so.CreateStatus();
            status.so = so;
            status.pawn = Owner;
            status.duration = duration;
            status.strength = strength;
            status.endTime = Time.time + duration;
            Statuses.Add(status);
            status.OnStart();
            Report.Say("status", (status.pawn != null ? status.pawn.PlayerName : name) + " is " + status.Name + " for " + duration.ToString("0.##") + "s");
            return status;
        }

        public void RemoveStatus(Status status)
        {
            if (status == null || !Statuses.Remove(status)) return;
            status.OnEnd();
            Report.Say("status", (status.pawn != null ? status.pawn.PlayerName : name) + " is no longer " + status.Name);
        }

        /// <summary>Ends the newest status that the given StatusSO started.</summary>
        public void RemoveStatus(StatusSO so)
        {
            for (int i = Statuses.Count - 1; i >= 0; i--)
                if (Statuses[i].so == so) { RemoveStatus(Statuses[i]); return; }
        }

        /// <summary>The newest status of that kind, or null.</summary>
        public T GetLastStatus<T>() where T : Status
        {
            for (int i = Statuses.Count - 1; i >= 0; i--)
                if (Statuses[i] is T t) return t;
            return null;
        }

        private void Update()
        {
            for (int i = Statuses.Count - 1; i >= 0; i--)
                if (i < Statuses.Count && Time.time >= Statuses[i].endTime) RemoveStatus(Statuses[i]);
        }
    }
}
