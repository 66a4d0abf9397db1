using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using Drasazo.Applicare.DotNetAgent.Core;
using Drasazo.Applicare.DotNetAgent.Core.Communication;
using Drasazo.Applicare.DotNetAgent.Core.Logging;

namespace Drasazo.Applicare.DotNetAgent.WinServer
{
    public class Server : ServiceBase
    {
        private readonly ConnectionChannel _connectionChannel;
        private ProfilerManager _profilerManager;

        public Server()
        {
            InitializeComponent();
            _connectionChannel = new ConnectionChannel();
            // ServiceName must already be set by InitializeComponent, so the logger is initialized
            // with that name.
            LoggerWrapper.Initialize(ServiceName);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // The channel is opened before the manager is created so the instance can be
                // registered on it.
                _connectionChannel.Open();
                _profilerManager = new ProfilerManager();
                _connectionChannel.RegisterInstance(_profilerManager);
                _profilerManager.Start();
                // Config and session refresh run only after Start; an exception in any earlier
                // step skips them.
                _profilerManager.updateProfilingConfig();
                _profilerManager.updateSessionId();
            }
            catch (Exception e)
            {
                // Logged and rethrown, so the service manager sees the start fail.
                LoggerWrapper.Instance.LogException(e, EventLogEntryType.Error);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                // If OnStart failed before the manager was created, only the channel is closed.
                _profilerManager?.Stop();
                _profilerManager?.Dispose();
                _connectionChannel.Close();
            }
            catch (Exception e)
            {
                LoggerWrapper.Instance.LogException(e, EventLogEntryType.Error);
            }
        }
        #region Service Implementation

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify the contents of this
        /// method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "Service";
        }

        private IContainer components;

        #endregion
    }
}
