/*
 * Declares P/Invoke signatures for Win32 calls in kernel32, advapi32 and userenv that cover
 * process and token access, environment blocks, named pipes and account SID lookup.
 * SecurityAttributes mirrors the Win32 SECURITY_ATTRIBUTES layout for the by-ref CreateNamedPipe
 * overload, whose descriptor pointer can come from the SDDL conversion call.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Drasazo.Applicare.DotNetAgent.Core.Control.Native
{
    public static class NativeMethods
    {
        /// <summary>
        /// Returns a raw handle, zero on failure, that the caller must close; without SetLastError,
        /// Marshal.GetLastWin32Error does not report this call's error.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, int processId);

        [DllImport("Advapi32.dll")]
        public static extern bool OpenProcessToken(
            IntPtr processHandle,
            uint desiredAccess,
            ref IntPtr tokenHandle);

        [DllImport("UserEnv.dll")]
        public static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        /// <summary>
        /// Passing IntPtr.Zero here gives the pipe a default security descriptor; on failure the
        /// returned handle's IsInvalid is true.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeFileHandle CreateNamedPipe(
           String pipeName,
           uint dwOpenMode,
           uint dwPipeMode,
           uint nMaxInstances,
           uint nOutBufferSize,
           uint nInBufferSize,
           uint nDefaultTimeOut,
           IntPtr lpSecurityAttributes);

        /// <summary>
        /// The output descriptor is allocated by the system and must be released with LocalFree
        /// after use.
        /// </summary>
        [DllImport("Advapi32.dll")]
        public static extern bool ConvertStringSecurityDescriptorToSecurityDescriptor(
            string securityDescriptorString,
            uint sDRevision,
            out IntPtr securityDescriptorPtr,
            IntPtr securityDescriptorSize);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern SafeFileHandle CreateNamedPipe(
            string pipeName,
            UInt32 openMode,
            UInt32 pipeMode,
            UInt32 maxInstances,
            UInt32 outBufferSize,
            UInt32 inBufferSize,
            UInt32 defaultTimeOut,
            ref SecurityAttributes securityAttributes);

        [DllImport("Kernel32.dll")]
        public static extern bool LocalFree(IntPtr ptr);
        
        /// <summary>
        /// Returns nonzero on success; with a zero overlapped pointer it blocks until a client
        /// connects.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int ConnectNamedPipe(
            SafeFileHandle hNamedPipe,
            IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeFileHandle CreateFile(
            String pipeName,
            uint desiredAccess,
            uint shareMode,
            IntPtr securityAttributes,
            uint creationDisposition,
            uint flagsAndAttributes,
            IntPtr template);

        /// <summary>
        /// Usually called twice: first with a null sid and zero lengths to learn the required
        /// buffer sizes.
        /// </summary>
        [DllImport("Advapi32.dll")]
        public static extern bool LookupAccountName(
            string machineName,
            string accountName,
            byte[] sid,
            ref int sidLen,
            StringBuilder domainName,
            ref int domainNameLen,
            out int peUse);

        /// <summary>
        /// The returned string pointer must be freed with LocalFree after it is read.
        /// </summary>
        [DllImport("Advapi32.dll")]
        public static extern bool ConvertSidToStringSidW(
            byte[] sid,
            out IntPtr stringSid);
    }

    public struct SecurityAttributes
    {
        public uint Length;
        public IntPtr SecurityDescriptor;
        /// <summary>
        /// Declared as int because Win32 BOOL is four bytes.
        /// </summary>
        public int InheritHandle;
    }
}
