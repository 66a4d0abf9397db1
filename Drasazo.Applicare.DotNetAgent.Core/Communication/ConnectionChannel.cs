/*
 * Hosts and reaches remoted objects over an IPC channel that uses named pipes. The channel is
 * built on first use, registered by Open and unregistered by Close. Types and instances are
 * published under their short type name, and GetObject uses the same name to build the client URL.
 * Open must run before a published object can be reached. Dispose and the finalizer both end in
 * Close, which does nothing once the channel is no longer registered.
 */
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
					// Built on first access, and built again after Close sets the field back to
					// null.
					_channel = InitializeChannel(PortName, true);
				}
				return _channel;
			}
		}

		private IpcChannel InitializeChannel(string portName, bool exclusiveAddressUse)
		{
			var serverSinkProvider = new BinaryServerFormatterSinkProvider();
			// With the Low filter level, the server side deserializes only the types allowed at
			// that level.
			serverSinkProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
			var clientSinkProvider = new BinaryClientFormatterSinkProvider();
			IDictionary channelProperties = new Hashtable();
			channelProperties["portName"] = portName;
			// true lets only one process own this pipe name at a time.
			channelProperties["exclusiveAddressUse"] = exclusiveAddressUse;
			channelProperties["authorizedGroup"] = GetAuthorizedGroup();

			return new IpcChannel(channelProperties, clientSinkProvider, serverSinkProvider);
		}

		/// <summary>
		/// Only administrators (the local system account among them) may call the remoted objects.
		/// </summary>
		private string GetAuthorizedGroup()
		{
			var administratorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
			// Translating the well-known SID gives the group name in the machine's own language
			// rather than a fixed English string.
			var account = administratorsSid.Translate(typeof(NTAccount)) as NTAccount;
			return account.Value;
		}

		public void Open()
		{
			if (!_isRegistered)
			{
				// IpcChannel's default channel name is "ipc", and a channel name can be registered
				// only once, so any channel already holding that name is removed first.
				var unRegisteredChannel = ChannelServices.RegisteredChannels.FirstOrDefault(item => item.ChannelName.Equals("ipc", StringComparison.InvariantCulture));
				if (unRegisteredChannel != null)
				{
					ChannelServices.UnregisterChannel(unRegisteredChannel);
				}
				// A failure reaches the caller, and the next Open tries again.
				ChannelServices.RegisterChannel(Channel, false);
				_isRegistered = true;
			}
		}

		public void Close()
		{
			if (_isRegistered)
			{
				// A failure reaches the caller (Dispose logs it). The channel stopped listening, so
				// the next Open builds a new one.
				ChannelServices.UnregisterChannel(Channel);
				_isRegistered = false;
				_channel = null;
			}
		}

		public void RegisterType<T>()
		{
			var name = typeof(T).Name;
			// Singleton mode serves every call from one server-created instance; the URI is the
			// short type name that GetObject requests.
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
