using System;
using System.IO.Pipes;
using System.Threading;
using log4net;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    /// <summary>
    /// Serves one transaction pipe of a profiled process. Each record comes as its byte length
    /// (int) followed by that many bytes: the type byte, the fields, then any trace events.
    /// </summary>
    public class TransactionStream : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TransactionStream));
        private readonly NamedPipeServerStream _stream;
        private readonly TransactionProcessor _processor;
        private readonly int _processId;

        public TransactionStream(int processId, int streamIndex, TransactionProcessor processor)
        {
            _processId = processId;
            _processor = processor;
            _stream = PipeProvider.GetHostServerThreadStream(processId, streamIndex);
            new Thread(Read) { IsBackground = true }.Start();
        }

        private void Read()
        {
            try
            {
                _stream.WaitForConnection();
                var lengthBuffer = new byte[sizeof(int)];
                while (ReadFull(lengthBuffer, lengthBuffer.Length))
                {
                    var length = BitConverter.ToInt32(lengthBuffer, 0);
                    var buffer = new byte[length];
                    if (!ReadFull(buffer, length))
                        break;
                    _processor.Push(new UnmanagedArray(buffer, length));
                }
                log.Info("Transaction stream of process " + _processId + " ended");
            }
            catch (Exception e)
            {
                log.Info("Transaction stream of process " + _processId + " closed: " + e.Message);
            }
        }

        /// <summary>
        /// False when the pipe ends before count bytes arrive.
        /// </summary>
        private bool ReadFull(byte[] buffer, int count)
        {
            var offset = 0;
            while (offset < count)
            {
                var read = _stream.Read(buffer, offset, count - offset);
                if (read == 0)
                    return false;
                offset += read;
            }
            return true;
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
