// Stand-in for the Mirror networking library (see README.md): the table of remote calls. A
// networked class registers each of its commands and RPCs here (by the method's full name, in
// its static constructor); a call sent by name finds its function here and runs it.
using System;
using System.Collections.Generic;

namespace Mirror.RemoteCalls
{
    public delegate void RemoteCallDelegate(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection);

    public enum RemoteCallType { Command, ClientRpc }

    public class Invoker
    {
        public Type componentType;
        public RemoteCallType callType;
        public RemoteCallDelegate function;
        public bool cmdRequiresAuthority;
        public string functionFullName;
    }

    public static class RemoteProcedureCalls
    {
        public const string InvokeRpcPrefix = "InvokeUserCode_";

        static readonly Dictionary<ushort, Invoker> remoteCallDelegates = new Dictionary<ushort, Invoker>();

        /// <summary>The 16-bit id of a call, from its method's full name.</summary>
        public static ushort HashOf(string functionFullName) => (ushort)(functionFullName.GetStableHashCode() & 0xFFFF);

        static ushort Register(Type componentType, string functionFullName, RemoteCallType callType, RemoteCallDelegate func, bool requiresAuthority)
        {
            ushort hash = HashOf(functionFullName);
            if (remoteCallDelegates.TryGetValue(hash, out Invoker old))
            {
                if (old.functionFullName == functionFullName && old.callType == callType && old.componentType == componentType)
                {
                    old.function = func;
                    old.cmdRequiresAuthority = requiresAuthority;
                    return hash;
                }
                // A clash between two different functions throws, so the static constructor that
                // registers them fails, unlike Mirror, which logs an error instead.
                throw new InvalidOperationException("Function " + old.componentType + "." + old.functionFullName + " and "
                    + componentType + "." + functionFullName + " have the same hash. Rename one of them.");
            }
            remoteCallDelegates[hash] = new Invoker
            {
                componentType = componentType,
                callType = callType,
                function = func,
                cmdRequiresAuthority = requiresAuthority,
                functionFullName = functionFullName,
            };
            return hash;
        }

        public static ushort RegisterCommand(Type componentType, string functionFullName, RemoteCallDelegate func, bool requiresAuthority) =>
            Register(componentType, functionFullName, RemoteCallType.Command, func, requiresAuthority);

        public static void RegisterRpc(Type componentType, string functionFullName, RemoteCallDelegate func) =>
            Register(componentType, functionFullName, RemoteCallType.ClientRpc, func, true);

        public static void RemoveDelegate(ushort hash) => remoteCallDelegates.Remove(hash);

        public static bool GetInvokerForHash(ushort hash, RemoteCallType callType, out Invoker invoker) =>
            remoteCallDelegates.TryGetValue(hash, out invoker) && invoker != null && invoker.callType == callType;

        /// <summary>Runs the registered function on the component; false when there is none for it.</summary>
        public static bool Invoke(ushort functionHash, RemoteCallType remoteCallType, NetworkReader reader,
            NetworkBehaviour component, NetworkConnectionToClient senderConnection = null)
        {
            if (!GetInvokerForHash(functionHash, remoteCallType, out Invoker invoker)) return false;
            if (component == null || !invoker.componentType.IsInstanceOfType(component)) return false;
            invoker.function(component, reader, senderConnection);
            return true;
        }

        public static bool CommandRequiresAuthority(ushort hash) =>
            GetInvokerForHash(hash, RemoteCallType.Command, out Invoker invoker) && invoker.cmdRequiresAuthority;

        public static RemoteCallDelegate GetDelegate(ushort hash) =>
            remoteCallDelegates.TryGetValue(hash, out Invoker invoker) ? invoker.function : null;

        public static bool GetFunctionMethodName(ushort hash, out string methodName)
        {
            methodName = remoteCallDelegates.TryGetValue(hash, out Invoker invoker) ? invoker.functionFullName : "";
            return invoker != null;
        }
    }
}

namespace Mirror
{
    public static class Extensions
    {
        /// <summary>A hash of the text that is the same on every machine and every run (FNV-1a).</summary>
        public static int GetStableHashCode(this string text)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in text)
                {
                    hash = (hash ^ (byte)c) * 16777619;
                    hash = (hash ^ (byte)(c >> 8)) * 16777619;
                }
                return (int)hash;
            }
        }
    }
}
