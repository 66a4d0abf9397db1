using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    /// <summary>
    /// The main and function pipes allow one instance, so a second server on the same name fails
    /// while the first is open; thread streams share one name and may be many.
    /// </summary>
    public static class PipeProvider
    {
        public static NamedPipeServerStream GetHostServerMainStream()
        {
            string pipeName = "drasazo\\server\\main";
            PipeSecurity security = CreatePipeSecurity();
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, security);
        }

        public static NamedPipeClientStream GetClientServerStream(int processId)
        {
            string pipeName = string.Format("drasazo\\{0}\\main", processId);
            return new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous, TokenImpersonationLevel.None);
        }

        public static NamedPipeServerStream GetHostServerFunctionStream(int processId)
        {
            string pipeName = string.Format("drasazo\\{0}\\function", processId);
            PipeSecurity security = CreatePipeSecurity();
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, security);
        }

        public static NamedPipeServerStream GetHostServerThreadStream(int processId, int streamIndex)
        {
            // The stream index is not part of the name, so every thread stream for a process
            // shares one pipe name, each as its own instance.
            string pipeName = string.Format("drasazo\\{0}\\callstack", processId);
            PipeSecurity security = CreatePipeSecurity();
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, security);
        }

        /// <summary>
        /// Any authenticated user may read and write; the current owner gets full control.
        /// </summary>
        private static PipeSecurity CreatePipeSecurity()
        {
            // Pipes elsewhere than Windows (Unix sockets under Mono) take no access rules.
            if (System.Environment.OSVersion.Platform != System.PlatformID.Win32NT) return null;
            PipeSecurity security = new PipeSecurity();
            PipeAccessRule authenticatedUsersRule = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow);
            PipeAccessRule ownerRule = new PipeAccessRule(WindowsIdentity.GetCurrent().Owner, PipeAccessRights.FullControl, AccessControlType.Allow);
            security.AddAccessRule(authenticatedUsersRule);
            security.AddAccessRule(ownerRule);
            return security;
        }
    }
}
