/*
 * Binary read and write helpers over Stream. Primitive values go through fixed-size byte buffers
 * that are marshaled to or from the value in native byte order. Strings are an int byte count
 * followed by UTF-16 little-endian bytes, and a DateTime is seven shorts. Every read goes through
 * ReadFull, so it either fills its buffer or throws EndOfStreamException. The write methods mirror
 * the read format so that both ends agree.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Drasazo.Applicare.DotNetAgent.Core.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the 4-byte count written by WriteString, then exactly that many bytes; a count of
        /// 0 gives an empty string.
        /// </summary>
        public static string ReadString(this Stream stream)
        {
            var stringSize = stream.ReadInt();
            var buffer = new byte[stringSize];
            stream.ReadFull(buffer);
            return Encoding.Unicode.GetString(buffer);
        }

        /// <summary>
        /// Consumes 14 bytes: year, month, day, hour, minute, second and millisecond as shorts in
        /// that order. Out-of-range parts make the DateTime constructor throw, and the result has
        /// Unspecified kind.
        /// </summary>
        public static DateTime ReadDateTime(this Stream stream)
        {
            var year = stream.ReadShort();
            var month = stream.ReadShort();
            var day = stream.ReadShort();
            var hour = stream.ReadShort();
            var minute = stream.ReadShort();
            var second = stream.ReadShort();
            var millis = stream.ReadShort();
            return new DateTime(year, month, day, hour, minute, second, millis);
        }

        /// <summary>
        /// Each size passed to ReadStruct matches the width of the type read, so the stream
        /// advances by exactly that many bytes.
        /// </summary>
        public static short ReadShort(this Stream stream)
        {
            return stream.ReadStruct<short>(2);
        }

        public static int ReadInt(this Stream stream)
        {
            return stream.ReadStruct<int>(4);
        }

        public static long ReadLong(this Stream stream)
        {
            return stream.ReadStruct<long>(8);
        }

        public static uint ReadUInt(this Stream stream)
        {
            return stream.ReadStruct<uint>(4);
        }

        public static bool ReadBool(this Stream stream)
        {
            return stream.ReadStruct<bool>(1);
        }

        public static string ReadGuidString(this Stream stream)
        {
            // Takes 16 raw bytes in the layout the Guid(byte[]) constructor expects; "N" formats
            // them as 32 hex digits without hyphens.
            var buffer = new byte[16];
            stream.ReadFull(buffer);
            var guid = new Guid(buffer);
            return guid.ToString("N");
        }

        /// <summary>
        /// Size is the number of bytes taken from the stream and must cover the marshaled size of
        /// T. The buffer is pinned so PtrToStructure reads from an address the garbage collector
        /// cannot move, and the pin is released once the value has been copied out.
        /// </summary>
        public static T ReadStruct<T>(this Stream stream, int size) where T : struct
        {
            var buffer = new byte[size];
            stream.ReadFull(buffer);
            var structureType = typeof (T);
            var bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            var structure = (T) Marshal.PtrToStructure(bufferHandle.AddrOfPinnedObject(), structureType);
            bufferHandle.Free();
            return structure;
        }

        /// <summary>
        /// A single Read may return fewer bytes than asked (a pipe delivers data in pieces), so
        /// this reads until the buffer is full; a stream that ends first throws.
        /// </summary>
        private static void ReadFull(this Stream stream, byte[] buffer)
        {
            var offset = 0;
            while (offset < buffer.Length)
            {
                var read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                    throw new EndOfStreamException();
                offset += read;
            }
        }

        /// <summary>
        /// The prefix is the byte count, not the character count: "ab" writes 4 and then 4 bytes.
        /// </summary>
        public static void WriteString(this Stream stream, string value)
        {
            var buffer = Encoding.Unicode.GetBytes(value);
            stream.WriteInt(buffer.Length);
            stream.Write(buffer, 0, buffer.Length);
        }

        public static void WriteInt(this Stream stream, int value)
        {
            stream.WriteStruct(value, 4);
        }

        public static void WriteShort(this Stream stream, short value)
        {
            stream.WriteStruct(value, 2);
        }

        public static void WriteBool(this Stream stream, bool value)
        {
            stream.WriteStruct(value, 1);
        }

        /// <summary>
        /// Same conversion as ReadStruct, applied to a buffer the caller already holds; the buffer
        /// must be at least the marshaled size of T.
        /// </summary>
        public static T ConvertToStruct<T>(byte[] buffer) where T : struct
        {
            var structureType = typeof (T);
            var bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            var structure = (T) Marshal.PtrToStructure(bufferHandle.AddrOfPinnedObject(), structureType);
            bufferHandle.Free();
            return structure;
        }

        /// <summary>
        /// The value is marshaled into unmanaged memory of size bytes, then copied into a managed
        /// buffer for Stream.Write; size must be at least the marshaled size of T.
        /// </summary>
        public static void WriteStruct<T>(this Stream stream, T @struct, int size) where T : struct
        {
            var buffer = new byte[size];

            var pnt = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(@struct, pnt, true);
            Marshal.Copy(pnt, buffer, 0, size);
            Marshal.FreeHGlobal(pnt);

            // A write failure reaches the caller, which must not go on as if the peer had it.
            stream.Write(buffer, 0, buffer.Length);
        }
    }
}
