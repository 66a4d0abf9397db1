/*
 * Accepts profiled processes over a named pipe one at a time and sends each one its profiling
 * settings. It keeps a ProfileeController for each process id. The constructor starts an
 * asynchronous wait. BeginProcessRequest then completes the connection, reads the client's process
 * id, writes the handshake, registers a controller, disconnects and waits again, so one pipe
 * instance serves clients in sequence. The HTTP and SQL state setters push each change to all
 * registered controllers and record when the state was switched on. Controllers remove themselves
 * through their Closed event.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using Drasazo.Applicare.DotNetAgent.Core.Extensions;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    public class ProfilerServer : IDisposable
    {
        private readonly object _lock;
        private readonly TransactionProcessor _transactionProcessor;
        private readonly NamedPipeServerStream _stream;
        private readonly ExclusionsProvider _exclusionsProvider;

        /// <summary>
        /// Keyed by the process id each client sends first, with at most one controller per id.
        /// </summary>
        public static readonly IDictionary<int,ProfileeController> _controllers = new Dictionary<int,ProfileeController>();
        private readonly string _serverName;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof (ProfilerServer));
        private ProfilerState _httpProfilingState;
        private ProfilerState _sqlProfilingState;

        public ProfilerServer(string serverName, ProfilerState httpProfilingState, ProfilerState sqlProfilingState, TransactionProcessor transactionProcessor)
        {
            // The controller table is shared by every server and read by the ping loop, so all of
            // them lock the table itself.
            _lock = _controllers;
            _serverName = serverName;
            _transactionProcessor = transactionProcessor;
            _httpProfilingState = httpProfilingState;
            _sqlProfilingState = sqlProfilingState;
            _exclusionsProvider = new ExclusionsProvider();
            _stream = PipeProvider.GetHostServerMainStream();
            // DateTime.MinValue marks a state that is not enabled, and the setters below keep the
            // same convention.
            HttpProfilingActivateTime = httpProfilingState == ProfilerState.Enabled ? DateTime.Now : DateTime.MinValue;
            SqlProfilingActivateTime = sqlProfilingState == ProfilerState.Enabled ? DateTime.Now : DateTime.MinValue;
            _stream.BeginWaitForConnection(BeginProcessRequest, null);
            Console.WriteLine("Initiating ProfilerServer");
            log.Info(DateTime.Now+" Initiating ProfilerServer  ");
        }

        private void BeginProcessRequest(IAsyncResult asyncResult)
        {
            log.Info(DateTime.Now + " ProfilerServer BeginProcessRequest  ");
            Console.WriteLine("ProfilerServer BeginProcessRequest");
            try
            {
                // If completing the connection throws, the method returns before the wait is
                // started again, so no further clients are accepted.
                _stream.EndWaitForConnection(asyncResult);
            }
            catch (Exception e)
            {
                log.Info("Error occured " + e);
                return;
            }
            lock (_lock)
            {
                try
                {
                    // The order of the handshake is the contract with the client. The client sends
                    // its process id, then receives the threshold, two flags that are always true,
                    // the trace depth as a short and the server name. Next comes a flag for which
                    // list follows (true for inclusions, false for exclusions), then a count and
                    // that many strings.
                    int processId = _stream.ReadInt();

                    HashSet<string> inclusions= _exclusionsProvider.GetInclusions();                               
                    int threshold = ExclusionsProvider.getThreshold();

                    HashSet<string> exclusions = _exclusionsProvider.GetExclusions();
                
                    _stream.WriteInt(threshold);
                    _stream.WriteBool(true);
                    _stream.WriteBool(true);
                    _stream.WriteShort(Configuration.TraceMaxDeep);
                    _stream.WriteString(_serverName);

                    // Inclusions are sent only when profiling all packages is off and at least one
                    // inclusion exists. Example: the flag is off with 2 inclusions, so the client
                    // gets true, 2 and both names. With no inclusions it gets false followed by
                    // the exclusions, whose count may be zero.
                    if (!Control.ProfilingEnvironment.profileAllPackagesByDefault && inclusions.Count > 0)
                    {
                        _stream.WriteBool(true);
                        _stream.WriteInt(inclusions.Count);
                        foreach (var item in inclusions)
                        {
                            _stream.WriteString(item);
                        }

                    }
                    else
                    {
                        _stream.WriteBool(false);
                        _stream.WriteInt(exclusions.Count);
                        foreach (var item in exclusions)
                        {
                            _stream.WriteString(item);
                        }
                    }
                

                

                    // A process id seen again belongs to a new process: the old controller goes first.
                    ProfileeController oldController;
                    if (_controllers.TryGetValue(processId, out oldController))
                        oldController.Dispose();
                    // The controller takes the server's current states, so a process that joins
                    // after a toggle starts with the new setting.
                    var controller = new ProfileeController(processId, HttpProfilingState, SqlProfilingState, _transactionProcessor);
                    controller.Closed += OnControllerClosed;
                    _controllers[processId] = controller;
                }
                catch (Exception e)
                {
                    log.Error("Error while accepting a profiled process", e);
                }
                // Disconnect is required before the same pipe instance can wait for the next
                // client, also after a failed handshake.
                _stream.Disconnect();
            }
            // Waiting is started again after every handled client, including a failed handshake,
            // so the server keeps accepting.
            _stream.BeginWaitForConnection(BeginProcessRequest, null);

        }



        /// <summary>
        /// The controller table is static, so clearing it here also removes the controllers that
        /// other ProfilerServer instances in the process registered.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                foreach (var controller in _controllers.Values)
                    controller.Dispose();

                _controllers.Clear();
            }

            _transactionProcessor.Dispose();

        }

        public DateTime HttpProfilingActivateTime { get; private set; }
        public DateTime SqlProfilingActivateTime { get; private set; }

        public ProfilerState HttpProfilingState
        {
            get { return _httpProfilingState; }
            set
            {


                lock (_lock)
                {
                    // Setting the state it already has does nothing, so the activate time of the
                    // earlier change is kept; enabling twice keeps the first time.
                    if (_httpProfilingState == value)
                        return;

                    _httpProfilingState = value;

                    foreach (var controller in _controllers.Values)
                        controller.HttpProfilingState = value;

                    HttpProfilingActivateTime = value == ProfilerState.Enabled ? DateTime.Now : DateTime.MinValue;
                }
            }
        }

        public ProfilerState SqlProfilingState
        {
            get { return _sqlProfilingState; }

            set
            {
                lock (_lock)
                {
                    if (_sqlProfilingState == value)
                        return;

                    _sqlProfilingState = value;

                    foreach (var controller in _controllers.Values)
                        controller.SqlProfilingState = value;

                    SqlProfilingActivateTime = value == ProfilerState.Enabled ? DateTime.Now : DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// If a controller raises Closed on the same thread during a Dispose called under this
        /// lock, the reentrant Monitor lets the removal go ahead.
        /// </summary>
        private void OnControllerClosed(ProfileeController controller)
        {
            lock (_lock)
                _controllers.Remove(controller.ProcessId);
        }
    }
}
