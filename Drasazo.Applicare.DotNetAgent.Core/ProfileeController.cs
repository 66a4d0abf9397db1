using System;
using System.IO.Pipes;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;
using log4net;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    /// <summary>
    /// One profiled process: sends it the profiling switches over its main pipe, reads its
    /// transactions through the stream pool, and raises Closed when the process goes away.
    /// </summary>
    public class ProfileeController : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProfileeController));
        private readonly NamedPipeClientStream _stream;
        private readonly TransactionStreamPool _pool;
        private readonly byte[] _readBuffer = new byte[1];
        private ProfilerState _httpProfilingState;
        private ProfilerState _sqlProfilingState;
        private bool _disposed;

        public event Action<ProfileeController> Closed;

        public ProfileeController(int processId, ProfilerState httpProfilingState, ProfilerState sqlProfilingState, TransactionProcessor processor)
        {
            ProcessId = processId;
            _httpProfilingState = httpProfilingState;
            _sqlProfilingState = sqlProfilingState;
            _stream = PipeProvider.GetClientServerStream(processId);
            _stream.Connect(5000);
            SendStates();
            _pool = new TransactionStreamPool(processId, processor);
            // The process never writes on this pipe, so the read ends only when the process goes
            // away.
            _stream.BeginRead(_readBuffer, 0, 1, OnRead, null);
            log.Info("Process " + processId + " connected");
        }

        public int ProcessId { get; private set; }

        public ProfilerState HttpProfilingState
        {
            get { return _httpProfilingState; }
            set
            {
                if (_httpProfilingState == value)
                    return;
                _httpProfilingState = value;
                SendStates();
            }
        }

        public ProfilerState SqlProfilingState
        {
            get { return _sqlProfilingState; }
            set
            {
                if (_sqlProfilingState == value)
                    return;
                _sqlProfilingState = value;
                SendStates();
            }
        }

        /// <summary>
        /// Every switch message holds both states: http then sql, each an int (0 disabled, 1
        /// enabled).
        /// </summary>
        private void SendStates()
        {
            lock (_stream)
            {
                _stream.WriteInt((int)_httpProfilingState);
                _stream.WriteInt((int)_sqlProfilingState);
            }
        }

        private void OnRead(IAsyncResult asyncResult)
        {
            try
            {
                if (_stream.EndRead(asyncResult) > 0)
                {
                    _stream.BeginRead(_readBuffer, 0, 1, OnRead, null);
                    return;
                }
            }
            catch (Exception)
            {
            }
            if (_disposed)
                return;
            log.Info("Process " + ProcessId + " closed");
            Dispose();
            var closed = Closed;
            if (closed != null)
                closed(this);
        }

        public void Dispose()
        {
            _disposed = true;
            _stream.Dispose();
            _pool.Dispose();
        }
    }
}
