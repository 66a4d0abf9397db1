/*
 * Decodes fixed 14-byte call records: a four-byte function id at offset 0, a two-byte depth at 4,
 * a four-byte hit count at 6 and a four-byte duration at 10. Read cuts one record from a stream,
 * and each getter pins the array and reads its bytes in machine byte order.
 */
using System.IO;

namespace Drasazo.Applicare.DotNetAgent.Core
{
	public unsafe class NativeCall
	{
		private const int FunctionIdSize = 4;

		private const int DepthSize = 2;

		private const int HitsSize = 4;

		private const int DurationSize = 4;

		private const int Size = 14;

		private const int FunctionIdOffset = 0;

		private const int DepthOffset = 4;

		private const int HitsOffset = 6;

		private const int DurationOffset = 10;

		public static unsafe uint GetFunctionId(byte[] @event)
		{
			fixed (byte* d = @event)
			{
				return *(uint*)d;
			}
		}

		public static unsafe short GetDepth(byte[] @event)
		{
			fixed (byte* d = @event)
			{
				return *(short*)(d + DepthOffset);
			}
		}

		public static unsafe uint GetHits(byte[] @event)
		{
			fixed (byte* d = @event)
			{
				return *(uint*)(d + HitsOffset);
			}
		}

		public static unsafe uint GetDuration(byte[] @event)
		{
			fixed (byte* d = @event)
			{
				return *(uint*)(d + DurationOffset);
			}
		}

		public static byte[] Read(Stream stream)
		{
			// Returns null when fewer than 14 bytes remain: with Length 30 and Position 20, 20 +
			// 14 = 34 exceeds 30.
			if (stream.Position + Size > stream.Length)
			{
				return null;
			}
			byte[] array = new byte[Size];
			stream.Read(array, 0, array.Length);
			return array;
		}
	}
}
