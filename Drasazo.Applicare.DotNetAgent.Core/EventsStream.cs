/*
 * Decodes a stream of fixed-layout call records one at a time. Each record is an 18-byte header
 * (short depth, uint hits, uint start time, uint duration, int name byte count) followed by that
 * many bytes of UTF-16 little-endian function name. MoveNext reads one record, copies its fields
 * into the properties and returns true. It returns false when the position has reached the length
 * or a read comes back short. The instance carries buffer state between calls, so records are read
 * strictly in sequence.
 */
using System.IO;
using System.Text;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    public unsafe class EventsStream
    {
        /// <summary>
        /// Field widths in bytes: 2 + 4 + 4 + 4 + 4, giving an 18-byte header.
        /// </summary>
        private const int DepthSize = sizeof (short);
        private const int HitsSize = sizeof (uint);
        private const int StartTimeSize = sizeof (uint);
        private const int DurationSize = sizeof (uint);
        private const int FunctionNameLengthSize = sizeof (int);

        /// <summary>
        /// Each offset is the sum of the widths before it: Depth 0, Hits 2, StartTime 6, Duration
        /// 10, name length 14.
        /// </summary>
        private const int DepthOffset = 0;
        private const int HitsOffset = DepthOffset + DepthSize;
        private const int StartTimeOffset = HitsOffset + HitsSize;
        private const int DurationOffset = StartTimeOffset + StartTimeSize;
        private const int FunctionNameLengthOffset = DurationOffset + DurationSize;

        private readonly Stream _stream;
        /// <summary>
        /// Reused across records and replaced only by a larger one, so it can be longer than the
        /// current name.
        /// </summary>
        private byte[] _functionNameBuffer;
        private byte[] _attributesBuffer;

        public EventsStream(Stream stream)
        {
            _stream = stream;
            _attributesBuffer = new byte[DepthSize + HitsSize + StartTimeSize + DurationSize + FunctionNameLengthSize];
        }

        public string FunctionName { get; private set; }
        public short Depth { get; private set; }
        public uint Hits { get; private set; }
        public uint StartTime { get; private set; }
        public uint Duration { get; private set; }

        public bool MoveNext()
        {
            int functionNameSize;

            // Requires a stream that supports Position and Length, which means a seekable one.
            if (_stream.Position >= _stream.Length)
                return false;

            // A truncated record ends the events instead of decoding stale buffer bytes.
            if (_stream.Read(_attributesBuffer, 0, _attributesBuffer.Length) < _attributesBuffer.Length)
                return false;

            // Pinning gives a stable address; each field is read at its offset in the machine's
            // native byte order, so the writer must use the same order.
            fixed (byte* attributesPointer = &_attributesBuffer[0])
            {
                var depthPointer = (short*) attributesPointer;
                Depth = *depthPointer;

                var hitsPointer = (uint*) (attributesPointer + HitsOffset);
                Hits = *hitsPointer;

                var startTimePointer = (uint*) (attributesPointer + StartTimeOffset);
                StartTime = *startTimePointer;

                var durationPointer = (uint*) (attributesPointer + DurationOffset);
                Duration = *durationPointer;

                var functionNameLengthPointer = (int*) (attributesPointer + FunctionNameLengthOffset);
                functionNameSize = *functionNameLengthPointer;
            }

            // The buffer may be longer than this name, so the read and decode below pass the exact
            // size; a size of 0 yields an empty name.
            var functionNameBuffer = GetFunctionNameBuffer(functionNameSize);
            if (_stream.Read(functionNameBuffer, 0, functionNameSize) < functionNameSize)
                return false;

            FunctionName = Encoding.Unicode.GetString(functionNameBuffer, 0, functionNameSize);
            return true;
        }

        private byte[] GetFunctionNameBuffer(int functionNameSize)
        {
            if (_functionNameBuffer == null || _functionNameBuffer.Length < functionNameSize)
                _functionNameBuffer = new byte[functionNameSize];

            return _functionNameBuffer;
        }
    }
}
