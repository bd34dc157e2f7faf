// Stand-in for the Mirror networking library (see README.md): NetworkWriter and NetworkReader,
// which put values into a byte buffer (little-endian) and take them out again in the same order.
// Writer<T>/Reader<T> hold the function for each type, as Mirror's generated code expects.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public class NetworkWriter
    {
        internal byte[] buffer = new byte[1500];

        /// <summary>Next byte to write; also the length written so far.</summary>
        public int Position;

        public void Reset() { Position = 0; }

        void Ensure(int more)
        {
            if (Position + more <= buffer.Length) return;
            int size = Math.Max(buffer.Length * 2, Position + more);
            Array.Resize(ref buffer, size);
        }

        public byte[] ToArray()
        {
            var data = new byte[Position];
            Array.Copy(buffer, data, Position);
            return data;
        }

        public ArraySegment<byte> ToArraySegment() => new ArraySegment<byte>(buffer, 0, Position);

        public void WriteByte(byte value)
        {
            Ensure(1);
            buffer[Position++] = value;
        }

        public void WriteBytes(byte[] data, int offset, int count)
        {
            Ensure(count);
            Array.Copy(data, offset, buffer, Position, count);
            Position += count;
        }

        internal Span<byte> Take(int count)
        {
            Ensure(count);
            var span = new Span<byte>(buffer, Position, count);
            Position += count;
            return span;
        }

        public void Write<T>(T value)
        {
            Action<NetworkWriter, T> write = Writer<T>.write;
            // Unlike Mirror, which logs an error and writes nothing when T has no writer, this
            // stub throws InvalidOperationException.
            if (write == null) throw new InvalidOperationException("No writer for " + typeof(T) + ".");
            write(this, value);
        }

        public override string ToString() => BitConverter.ToString(buffer, 0, Position);
    }

    public class NetworkReader
    {
        ArraySegment<byte> data;

        /// <summary>Next byte to read.</summary>
        public int Position;

        /// <summary>
        /// A null array becomes an empty buffer here. Mirror passes it straight to ArraySegment,
        /// whose constructor throws ArgumentNullException on null.
        /// </summary>
        public NetworkReader(byte[] bytes) { data = new ArraySegment<byte>(bytes ?? new byte[0]); }
        public NetworkReader(ArraySegment<byte> segment) { data = segment; }

        public int Capacity => data.Count;
        public int Remaining => data.Count - Position;

        public void SetBuffer(ArraySegment<byte> segment) { data = segment; Position = 0; }

        internal ReadOnlySpan<byte> Take(int count)
        {
            if (count < 0 || Remaining < count)
                throw new EndOfStreamException("ReadBytes can't read " + count + " bytes because it only has " + Remaining + " bytes left.");
            var span = new ReadOnlySpan<byte>(data.Array, data.Offset + Position, count);
            Position += count;
            return span;
        }

        public byte ReadByte() => Take(1)[0];

        public byte[] ReadBytes(int count) => Take(count).ToArray();

        public T Read<T>()
        {
            Func<NetworkReader, T> read = Reader<T>.read;
            // Unlike Mirror, which logs an error and returns default(T) when T has no reader, this
            // stub throws InvalidOperationException.
            if (read == null) throw new InvalidOperationException("No reader for " + typeof(T) + ".");
            return read(this);
        }
    }

    /// <summary>The write function for T (filled in for the built-in types and enums).</summary>
    public static class Writer<T>
    {
        /// <summary>
        /// In this stub the function comes from Serializers when the class is first used. Only the
        /// built-in types in its table, enums and NetworkBehaviour subclasses get one. Any other
        /// type, such as a struct or a message, gets null, and Write&lt;T&gt; then throws. Mirror's
        /// weaver also generates writers for such types.
        /// </summary>
        public static Action<NetworkWriter, T> write = (Action<NetworkWriter, T>)Serializers.WriterFor(typeof(T));
    }

    /// <summary>The read function for T (filled in for the built-in types and enums).</summary>
    public static class Reader<T>
    {
        /// <summary>
        /// In this stub the function is looked up the same way as Writer&lt;T&gt;. A struct or
        /// message type gets null here, where Mirror's weaver would generate a reader, so
        /// Read&lt;T&gt; throws for it.
        /// </summary>
        public static Func<NetworkReader, T> read = (Func<NetworkReader, T>)Serializers.ReaderFor(typeof(T));
    }

    public static class NetworkWriterExtensions
    {
        public static void WriteByte(this NetworkWriter w, byte value) => w.WriteByte(value);
        public static void WriteSByte(this NetworkWriter w, sbyte value) => w.WriteByte((byte)value);
        public static void WriteBool(this NetworkWriter w, bool value) => w.WriteByte(value ? (byte)1 : (byte)0);
        public static void WriteShort(this NetworkWriter w, short value) => BinaryPrimitives.WriteInt16LittleEndian(w.Take(2), value);
        public static void WriteUShort(this NetworkWriter w, ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(w.Take(2), value);
        public static void WriteInt(this NetworkWriter w, int value) => BinaryPrimitives.WriteInt32LittleEndian(w.Take(4), value);
        public static void WriteUInt(this NetworkWriter w, uint value) => BinaryPrimitives.WriteUInt32LittleEndian(w.Take(4), value);
        public static void WriteLong(this NetworkWriter w, long value) => BinaryPrimitives.WriteInt64LittleEndian(w.Take(8), value);
        public static void WriteULong(this NetworkWriter w, ulong value) => BinaryPrimitives.WriteUInt64LittleEndian(w.Take(8), value);
        public static void WriteFloat(this NetworkWriter w, float value) => BinaryPrimitives.WriteSingleLittleEndian(w.Take(4), value);
        public static void WriteDouble(this NetworkWriter w, double value) => BinaryPrimitives.WriteDoubleLittleEndian(w.Take(8), value);

        /// <summary>A string is its UTF-8 length + 1 as a ushort (0 for null), then the bytes.</summary>
        public static void WriteString(this NetworkWriter w, string value)
        {
            if (value == null) { w.WriteUShort(0); return; }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length >= ushort.MaxValue) throw new IndexOutOfRangeException("The string is too long to send: " + bytes.Length + " bytes.");
            w.WriteUShort((ushort)(bytes.Length + 1));
            w.WriteBytes(bytes, 0, bytes.Length);
        }

        /// <summary>A byte array is its length + 1 as a uint (0 for null), then the bytes.</summary>
        public static void WriteBytesAndSize(this NetworkWriter w, byte[] value)
        {
            if (value == null) { w.WriteUInt(0); return; }
            w.WriteUInt((uint)value.Length + 1);
            w.WriteBytes(value, 0, value.Length);
        }

        public static void WriteVector2(this NetworkWriter w, Vector2 v) { w.WriteFloat(v.x); w.WriteFloat(v.y); }
        public static void WriteVector3(this NetworkWriter w, Vector3 v) { w.WriteFloat(v.x); w.WriteFloat(v.y); w.WriteFloat(v.z); }
        public static void WriteQuaternion(this NetworkWriter w, Quaternion q) { w.WriteFloat(q.x); w.WriteFloat(q.y); w.WriteFloat(q.z); w.WriteFloat(q.w); }
        public static void WriteColor(this NetworkWriter w, Color c) { w.WriteFloat(c.r); w.WriteFloat(c.g); w.WriteFloat(c.b); w.WriteFloat(c.a); }

        /// <summary>An object on the network is its netId (0 for none).</summary>
        public static void WriteNetworkIdentity(this NetworkWriter w, NetworkIdentity value) => w.WriteUInt(value != null ? value.netId : 0u);

        public static void WriteGameObject(this NetworkWriter w, GameObject value) =>
            w.WriteNetworkIdentity(value != null ? value.GetComponent<NetworkIdentity>() : null);

        /// <summary>A component on the network is its object's netId and its index on that object.</summary>
        public static void WriteNetworkBehaviour(this NetworkWriter w, NetworkBehaviour value)
        {
            if (value == null || value.netIdentity == null || value.netId == 0) { w.WriteUInt(0); return; }
            w.WriteUInt(value.netId);
            w.WriteByte(value.ComponentIndex);
        }
    }

    public static class NetworkReaderExtensions
    {
        public static byte ReadByte(this NetworkReader r) => r.ReadByte();
        public static sbyte ReadSByte(this NetworkReader r) => (sbyte)r.ReadByte();
        public static bool ReadBool(this NetworkReader r) => r.ReadByte() != 0;
        public static short ReadShort(this NetworkReader r) => BinaryPrimitives.ReadInt16LittleEndian(r.Take(2));
        public static ushort ReadUShort(this NetworkReader r) => BinaryPrimitives.ReadUInt16LittleEndian(r.Take(2));
        public static int ReadInt(this NetworkReader r) => BinaryPrimitives.ReadInt32LittleEndian(r.Take(4));
        public static uint ReadUInt(this NetworkReader r) => BinaryPrimitives.ReadUInt32LittleEndian(r.Take(4));
        public static long ReadLong(this NetworkReader r) => BinaryPrimitives.ReadInt64LittleEndian(r.Take(8));
        public static ulong ReadULong(this NetworkReader r) => BinaryPrimitives.ReadUInt64LittleEndian(r.Take(8));
        public static float ReadFloat(this NetworkReader r) => BinaryPrimitives.ReadSingleLittleEndian(r.Take(4));
        public static double ReadDouble(this NetworkReader r) => BinaryPrimitives.ReadDoubleLittleEndian(r.Take(8));

        public static string ReadString(this NetworkReader r)
        {
            ushort size = r.ReadUShort();
            if (size == 0) return null;
            return Encoding.UTF8.GetString(r.Take(size - 1));
        }

        public static byte[] ReadBytesAndSize(this NetworkReader r)
        {
            uint size = r.ReadUInt();
            return size == 0 ? null : r.ReadBytes(checked((int)(size - 1)));
        }

        public static Vector2 ReadVector2(this NetworkReader r) => new Vector2(r.ReadFloat(), r.ReadFloat());
        public static Vector3 ReadVector3(this NetworkReader r) => new Vector3(r.ReadFloat(), r.ReadFloat(), r.ReadFloat());
        public static Quaternion ReadQuaternion(this NetworkReader r) => new Quaternion(r.ReadFloat(), r.ReadFloat(), r.ReadFloat(), r.ReadFloat());
        public static Color ReadColor(this NetworkReader r) => new Color(r.ReadFloat(), r.ReadFloat(), r.ReadFloat(), r.ReadFloat());

        /// <summary>The spawned object with the netId read, or null.</summary>
        public static NetworkIdentity ReadNetworkIdentity(this NetworkReader r)
        {
            uint id = r.ReadUInt();
            if (id == 0) return null;
            return NetworkClient.spawned.TryGetValue(id, out NetworkIdentity found) ? found
                 : NetworkServer.spawned.TryGetValue(id, out found) ? found : null;
        }

        public static GameObject ReadGameObject(this NetworkReader r)
        {
            NetworkIdentity identity = r.ReadNetworkIdentity();
            return identity != null ? identity.gameObject : null;
        }

        public static NetworkBehaviour ReadNetworkBehaviour(this NetworkReader r)
        {
            uint id = r.ReadUInt();
            if (id == 0) return null;
            byte index = r.ReadByte();
            NetworkIdentity identity;
            if (!NetworkClient.spawned.TryGetValue(id, out identity) && !NetworkServer.spawned.TryGetValue(id, out identity)) return null;
            if (identity == null) return null;
            NetworkBehaviour[] all = identity.NetworkBehaviours;
            return index < all.Length ? all[index] : null;
        }
    }

    /// <summary>Finds the write and read functions of the built-in types.</summary>
    static class Serializers
    {
        static readonly Dictionary<Type, Delegate> Writers = new Dictionary<Type, Delegate>
        {
            { typeof(byte), new Action<NetworkWriter, byte>(NetworkWriterExtensions.WriteByte) },
            { typeof(sbyte), new Action<NetworkWriter, sbyte>(NetworkWriterExtensions.WriteSByte) },
            { typeof(bool), new Action<NetworkWriter, bool>(NetworkWriterExtensions.WriteBool) },
            { typeof(short), new Action<NetworkWriter, short>(NetworkWriterExtensions.WriteShort) },
            { typeof(ushort), new Action<NetworkWriter, ushort>(NetworkWriterExtensions.WriteUShort) },
            { typeof(int), new Action<NetworkWriter, int>(NetworkWriterExtensions.WriteInt) },
            { typeof(uint), new Action<NetworkWriter, uint>(NetworkWriterExtensions.WriteUInt) },
            { typeof(long), new Action<NetworkWriter, long>(NetworkWriterExtensions.WriteLong) },
            { typeof(ulong), new Action<NetworkWriter, ulong>(NetworkWriterExtensions.WriteULong) },
            { typeof(float), new Action<NetworkWriter, float>(NetworkWriterExtensions.WriteFloat) },
            { typeof(double), new Action<NetworkWriter, double>(NetworkWriterExtensions.WriteDouble) },
            { typeof(string), new Action<NetworkWriter, string>(NetworkWriterExtensions.WriteString) },
            { typeof(byte[]), new Action<NetworkWriter, byte[]>(NetworkWriterExtensions.WriteBytesAndSize) },
            { typeof(Vector2), new Action<NetworkWriter, Vector2>(NetworkWriterExtensions.WriteVector2) },
            { typeof(Vector3), new Action<NetworkWriter, Vector3>(NetworkWriterExtensions.WriteVector3) },
            { typeof(Quaternion), new Action<NetworkWriter, Quaternion>(NetworkWriterExtensions.WriteQuaternion) },
            { typeof(Color), new Action<NetworkWriter, Color>(NetworkWriterExtensions.WriteColor) },
            { typeof(NetworkIdentity), new Action<NetworkWriter, NetworkIdentity>(NetworkWriterExtensions.WriteNetworkIdentity) },
            { typeof(GameObject), new Action<NetworkWriter, GameObject>(NetworkWriterExtensions.WriteGameObject) },
            { typeof(NetworkBehaviour), new Action<NetworkWriter, NetworkBehaviour>(NetworkWriterExtensions.WriteNetworkBehaviour) },
        };

        static readonly Dictionary<Type, Delegate> Readers = new Dictionary<Type, Delegate>
        {
            { typeof(byte), new Func<NetworkReader, byte>(NetworkReaderExtensions.ReadByte) },
            { typeof(sbyte), new Func<NetworkReader, sbyte>(NetworkReaderExtensions.ReadSByte) },
            { typeof(bool), new Func<NetworkReader, bool>(NetworkReaderExtensions.ReadBool) },
            { typeof(short), new Func<NetworkReader, short>(NetworkReaderExtensions.ReadShort) },
            { typeof(ushort), new Func<NetworkReader, ushort>(NetworkReaderExtensions.ReadUShort) },
            { typeof(int), new Func<NetworkReader, int>(NetworkReaderExtensions.ReadInt) },
            { typeof(uint), new Func<NetworkReader, uint>(NetworkReaderExtensions.ReadUInt) },
            { typeof(long), new Func<NetworkReader, long>(NetworkReaderExtensions.ReadLong) },
            { typeof(ulong), new Func<NetworkReader, ulong>(NetworkReaderExtensions.ReadULong) },
            { typeof(float), new Func<NetworkReader, float>(NetworkReaderExtensions.ReadFloat) },
            { typeof(double), new Func<NetworkReader, double>(NetworkReaderExtensions.ReadDouble) },
            { typeof(string), new Func<NetworkReader, string>(NetworkReaderExtensions.ReadString) },
            { typeof(byte[]), new Func<NetworkReader, byte[]>(NetworkReaderExtensions.ReadBytesAndSize) },
            { typeof(Vector2), new Func<NetworkReader, Vector2>(NetworkReaderExtensions.ReadVector2) },
            { typeof(Vector3), new Func<NetworkReader, Vector3>(NetworkReaderExtensions.ReadVector3) },
            { typeof(Quaternion), new Func<NetworkReader, Quaternion>(NetworkReaderExtensions.ReadQuaternion) },
            { typeof(Color), new Func<NetworkReader, Color>(NetworkReaderExtensions.ReadColor) },
            { typeof(NetworkIdentity), new Func<NetworkReader, NetworkIdentity>(NetworkReaderExtensions.ReadNetworkIdentity) },
            { typeof(GameObject), new Func<NetworkReader, GameObject>(NetworkReaderExtensions.ReadGameObject) },
            { typeof(NetworkBehaviour), new Func<NetworkReader, NetworkBehaviour>(NetworkReaderExtensions.ReadNetworkBehaviour) },
        };

        public static Delegate WriterFor(Type type)
        {
            if (Writers.TryGetValue(type, out Delegate d)) return d;
            if (type.IsEnum)
                return Delegate.CreateDelegate(typeof(Action<,>).MakeGenericType(typeof(NetworkWriter), type),
                    typeof(Serializers).GetMethod(nameof(WriteEnum), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(type));
            if (typeof(NetworkBehaviour).IsAssignableFrom(type))
                return Delegate.CreateDelegate(typeof(Action<,>).MakeGenericType(typeof(NetworkWriter), type),
                    typeof(Serializers).GetMethod(nameof(WriteBehaviour), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(type));
            return null;
        }

        public static Delegate ReaderFor(Type type)
        {
            if (Readers.TryGetValue(type, out Delegate d)) return d;
            if (type.IsEnum)
                return Delegate.CreateDelegate(typeof(Func<,>).MakeGenericType(typeof(NetworkReader), type),
                    typeof(Serializers).GetMethod(nameof(ReadEnum), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(type));
            if (typeof(NetworkBehaviour).IsAssignableFrom(type))
                return Delegate.CreateDelegate(typeof(Func<,>).MakeGenericType(typeof(NetworkReader), type),
                    typeof(Serializers).GetMethod(nameof(ReadBehaviour), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(type));
            return null;
        }

        // An enum goes as its underlying integer type.
        static void WriteEnum<T>(NetworkWriter w, T value) where T : struct, Enum
        {
            switch (Convert.ChangeType(value, Enum.GetUnderlyingType(typeof(T))))
            {
                case byte b: w.WriteByte(b); break;
                case sbyte sb: w.WriteSByte(sb); break;
                case short s: w.WriteShort(s); break;
                case ushort us: w.WriteUShort(us); break;
                case uint u: w.WriteUInt(u); break;
                case long l: w.WriteLong(l); break;
                case ulong ul: w.WriteULong(ul); break;
                case int i: w.WriteInt(i); break;
            }
        }

        static T ReadEnum<T>(NetworkReader r) where T : struct, Enum
        {
            Type under = Enum.GetUnderlyingType(typeof(T));
            object raw;
            if (under == typeof(byte)) raw = r.ReadByte();
            else if (under == typeof(sbyte)) raw = r.ReadSByte();
            else if (under == typeof(short)) raw = r.ReadShort();
            else if (under == typeof(ushort)) raw = r.ReadUShort();
            else if (under == typeof(uint)) raw = r.ReadUInt();
            else if (under == typeof(long)) raw = r.ReadLong();
            else if (under == typeof(ulong)) raw = r.ReadULong();
            else raw = r.ReadInt();
            return (T)Enum.ToObject(typeof(T), raw);
        }
        static void WriteBehaviour<T>(NetworkWriter w, T value) where T : NetworkBehaviour => w.WriteNetworkBehaviour(value);

        static T ReadBehaviour<T>(NetworkReader r) where T : NetworkBehaviour => r.ReadNetworkBehaviour() as T;
    }

    /// <summary>A writer from the pool; give it back with Dispose or NetworkWriterPool.Return.</summary>
    public class NetworkWriterPooled : NetworkWriter, IDisposable
    {
        public void Dispose() => NetworkWriterPool.Return(this);
    }

    public static class NetworkWriterPool
    {
        static readonly Stack<NetworkWriterPooled> Free = new Stack<NetworkWriterPooled>();

        public static NetworkWriterPooled Get()
        {
            NetworkWriterPooled writer;
            lock (Free) writer = Free.Count > 0 ? Free.Pop() : new NetworkWriterPooled();
            writer.Reset();
            return writer;
        }

        public static void Return(NetworkWriterPooled writer)
        {
            if (writer == null) return;
            // This stub locks the stack and skips a writer that is already in it, so returning the
            // same writer twice stores it only once. Mirror's pool pushes it again.
            lock (Free) if (!Free.Contains(writer)) Free.Push(writer);
        }
    }
}
