// Stand-in for the local dashboard's remote calls: gets ProfilerManager over the agent's IPC channel,
// calls the method named on the command line with the arguments that follow, and prints the result.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text;
using Drasazo.Applicare.DotNetAgent.Core;
using Drasazo.Applicare.DotNetAgent.Core.Communication;

namespace DashboardClient
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine("usage: DashboardClient.exe METHOD [ARG...]  (properties: get_X / set_X)");
				return 2;
			}
			ChannelServices.RegisterChannel(new IpcClientChannel(), false);
			var manager = new ConnectionChannel().GetObject<ProfilerManager>();
			var method = typeof(ProfilerManager).GetMethods()
				.First(m => m.Name == args[0] && m.GetParameters().Length == args.Length - 1);
			var values = method.GetParameters().Select((p, i) => Convert(args[i + 1], p.ParameterType)).ToArray();
			var result = method.Invoke(manager, values);
			Console.WriteLine(method.ReturnType == typeof(void) ? "(done)" : Show(result, 0));
			return 0;
		}

		private static object Convert(string arg, Type type)
		{
			return type.IsEnum ? Enum.Parse(type, arg) : System.Convert.ChangeType(arg, type);
		}

		private static string Show(object value, int depth)
		{
			if (value == null)
				return "null";
			if (value is byte[])
				return Encoding.UTF8.GetString((byte[])value);
			var type = value.GetType();
			if (value is string || type.IsPrimitive || type.IsEnum || depth > 3)
				return value.ToString();
			if (value is IEnumerable)
				return "[" + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(v => Show(v, depth + 1))) + "]";
			var members = type.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => f.Name + "=" + Show(f.GetValue(value), depth + 1))
				.Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0)
				.Select(p => p.Name + "=" + Show(p.GetValue(value), depth + 1)));
			return "{" + string.Join(", ", members) + "}";
		}
	}
}
