using System.Runtime.InteropServices;
using System.IO;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    /// <summary>
    /// The unmanaged data is located within the unmanaged memory, 
    /// and its life is not managed by the CRL.
    /// </summary>
    public class UnmanagedArray:System.IDisposable
    {
        /// <summary>
        /// Zero after Dispose, so the block is freed at most once.
        /// </summary>
        private System.IntPtr _data;
        private int _length;

        /// <summary>
        /// UnmanagedArray constructor.
        /// </summary>
        /// <param name="data">A byte[] array of data to save to the unmanaged memory.</param>
        /// <param name="length">A length of the 'data' array.</param>
        /// <exception cref='System.OutOfMemoryException'>
        /// Represents when a lock to unmanaged memory is failed.
        /// </exception>
        public UnmanagedArray(byte[] data, int length)
        {
            _length = length;
            // length must not exceed data.Length, or Copy throws after the block has already been
            // allocated.
            _data = System.Runtime.InteropServices.Marshal.AllocHGlobal(length);
            System.Runtime.InteropServices.Marshal.Copy(data, 0, _data, length);
        }

        ~UnmanagedArray()
        {
            // Frees the block if Dispose was never called; after Dispose this is a no-op.
            Dispose();
        }

        /// <returns>
        /// The <see cref="UnmanagedMemoryStream"/>.
        /// </returns>
        public unsafe Stream OpenRead()
        {
            // The stream reads the buffer in place, so it must not be used after Dispose.
            return new UnmanagedMemoryStream((byte*)_data.ToPointer(), _length);
        }

        /// <summary>
        /// Releasing unmanaged memory.
        /// </summary>
        public void Dispose()
        {
            if (_data != System.IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(_data);
                _data = System.IntPtr.Zero;
            }
        }
    }
}
