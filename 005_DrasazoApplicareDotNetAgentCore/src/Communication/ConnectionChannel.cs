using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security;
using System.Security.Principal;
using Drasazo.Applicare.DotNetAgent.Core.Logging;

namespace Drasazo.Applicare.DotNetAgent.Core.Communication
{
	public class ConnectionChannel : IDisposable
	{
		private const string PortName = "DrasazoNetProfilerServer";
		private IpcChannel _channel;
		private bool _isRegistered;

		public ConnectionChannel()
		{
		}

		~ConnectionChannel()
		{
			Dispose();
		}

		private IpcChannel Channel
		{
			get
			{
				if (_channel == null)
				{
					_channel = InitializeChannel(PortName, true);
				}
				return _channel;
			}
		}

		private IpcChannel InitializeChannel(string portName, bool exclusiveAddressUse)
		{
			var serverSinkProvider = new BinaryServerFormatterSinkProvider();
			serverSinkProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
			var clientSinkProvider = new BinaryClientFormatterSinkProvider();
			IDictionary channelProperties = new Hashtable();
			channelProperties["portName"] = portName;
			channelProperties["exclusiveAddressUse"] = exclusiveAddressUse;
			channelProperties["authorizedGroup"] = GetAuthorizedGroup();

			return new IpcChannel(channelProperties, clientSinkProvider, serverSinkProvider);
		}

		private string GetAuthorizedGroup()
		{
			var worldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
			var account = worldSid.Translate(typeof(NTAccount)) as NTAccount;
			return account.Value;
		}

		public void Open()
		{
			if (!_isRegistered)
			{
				try
				{
					_isRegistered = true;
					var unRegisteredChannel = ChannelServices.RegisteredChannels.FirstOrDefault(item => item.ChannelName.Equals("ipc", StringComparison.InvariantCulture));
					if (unRegisteredChannel != null)
					{
						ChannelServices.UnregisterChannel(unRegisteredChannel);
					}
					ChannelServices.RegisterChannel(Channel, false);
				}
				catch (Exception)
				{
				}
			}
		}

		public void Close()
		{
			if (_isRegistered)
			{
				try
				{
					ChannelServices.UnregisterChannel(Channel);
				}
				catch (Exception)
				{
				}
			}
		}

		public void RegisterType<T>()
		{
			var name = typeof(T).Name;
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(T), name, WellKnownObjectMode.Singleton);
		}

		public void RegisterInstance<T>(T instance) where T : MarshalByRefObject
		{
			var name = typeof(T).Name;
			RemotingServices.Marshal(instance, name, typeof(T));
		}

		public T GetObject<T>()
		{
			var name = typeof(T).Name;
			var instance = (T)Activator.GetObject(typeof(T), string.Format("ipc://{0}/{1}", PortName, name));
			return instance;
		}

		public void Dispose()
		{
			try
			{
				Close();
			}
			catch (Exception exception)
			{
				LoggerWrapper.Instance.LogException(exception, EventLogEntryType.Warning);
			}
		}
	}
}
