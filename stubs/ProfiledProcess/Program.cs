// Stand-in for the profiled process: the native profiler inside a web worker. It greets the agent
// on the pipe drasazo\server\main with its process id and prints the settings it gets back, serves
// its own pipe drasazo\<pid>\main and prints each profiling switch the agent sends there, and sends
// the transactions of an input file as records on drasazo\<pid>\callstack (each record preceded by
// its byte length), in the layouts the agent's transaction collections read.
//
// Start: mono ProfiledProcess.exe INPUT [repeatSeconds]   (repeatSeconds: send the file again every
// so many seconds). It runs until stopped or until the agent closes its pipe.
// INPUT: one transaction a line, fields split by '|', empty or '#' lines skipped; a missing
// trailing field is empty:
//   page|ms|url|ip|requestBody|errorName|errorText|errorCode|trace   (error when errorName is set;
//        trace: events split by ';', each depth:hits:startMs:ms:function, depth 0 = top level)
//   sql|ms|preparedQuery|sql|scope|url|exceptionClass|message|stack  (error when exceptionClass is
//        set; stack lines split by ';')
//   ws|ms|code        conn|ms|name        asm|excluded or included|assemblyName
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace ProfiledProcess
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine("usage: ProfiledProcess.exe INPUT [repeatSeconds]");
				return 2;
			}
			var lines = File.ReadAllLines(args[0]);
			var repeatSeconds = args.Length > 1 ? int.Parse(args[1]) : 0;
			var pid = Process.GetCurrentProcess().Id;
			var main = new NamedPipeServerStream("drasazo\\" + pid + "\\main", PipeDirection.InOut, 1);

			using (var server = new NamedPipeClientStream(".", "drasazo\\server\\main", PipeDirection.InOut))
			{
				server.Connect();
				var reader = new BinaryReader(server);
				new BinaryWriter(server).Write(pid);
				Console.WriteLine("process {0}: threshold={1} flags={2},{3} depth={4} server={5}",
					pid, reader.ReadInt32(), reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadInt16(), ReadString(reader));
				var inclusions = reader.ReadBoolean();
				var count = reader.ReadInt32();
				var list = new string[count];
				for (var i = 0; i < count; i++)
					list[i] = ReadString(reader);
				Console.WriteLine("{0}: {1}", inclusions ? "inclusions" : "exclusions", string.Join(", ", list));
			}

			main.WaitForConnection();
			new Thread(() => Send(pid, lines, repeatSeconds)) { IsBackground = true }.Start();
			var switches = new BinaryReader(main);
			try
			{
				while (true)
					Console.WriteLine("switches: http={0} sql={1}", State(switches.ReadInt32()), State(switches.ReadInt32()));
			}
			catch (EndOfStreamException)
			{
				Console.WriteLine("agent closed the pipe");
			}
			return 0;
		}

		private static string State(int state)
		{
			return state == 1 ? "Enabled" : "Disabled";
		}

		private static string ReadString(BinaryReader reader)
		{
			return Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadInt32()));
		}

		private static void Send(int pid, string[] lines, int repeatSeconds)
		{
			var stream = new NamedPipeClientStream(".", "drasazo\\" + pid + "\\callstack", PipeDirection.InOut);
			stream.Connect();
			do
			{
				foreach (var line in lines)
				{
					if (line.Trim().Length == 0 || line.StartsWith("#"))
						continue;
					var record = Record(line.Split('|'));
					stream.Write(BitConverter.GetBytes(record.Length), 0, 4);
					stream.Write(record, 0, record.Length);
					Console.WriteLine("sent " + line);
				}
				Thread.Sleep(repeatSeconds * 1000);
			} while (repeatSeconds > 0);
		}

		private static byte[] Record(string[] f)
		{
			var memory = new MemoryStream();
			var w = new BinaryWriter(memory);
			switch (f[0])
			{
				case "page":
					w.Write((byte)0);
					w.Write(Guid.NewGuid().ToByteArray());
					WriteDate(w, DateTime.Now);
					w.Write(uint.Parse(f[1]));
					WriteString(w, Field(f, 2));
					WriteString(w, Field(f, 3));
					WriteString(w, Field(f, 4));
					w.Write(Field(f, 5).Length > 0);
					if (Field(f, 5).Length > 0)
					{
						WriteDate(w, DateTime.Now);
						WriteString(w, Field(f, 6));
						w.Write(int.Parse(Field(f, 7)));
						WriteString(w, Field(f, 5));
					}
					// Trace events follow the fields up to the record's end.
					foreach (var item in Field(f, 8).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
					{
						var e = item.Split(new[] { ':' }, 5);
						var name = Encoding.Unicode.GetBytes(e[4]);
						w.Write(short.Parse(e[0]));
						w.Write(uint.Parse(e[1]));
						w.Write(uint.Parse(e[2]));
						w.Write(uint.Parse(e[3]));
						w.Write(name.Length);
						w.Write(name);
					}
					break;
				case "sql":
					w.Write((byte)2);
					w.Write(Guid.NewGuid().ToByteArray());
					WriteDate(w, DateTime.Now);
					w.Write(uint.Parse(f[1]));
					for (var i = 2; i <= 5; i++)
						WriteString(w, Field(f, i));
					w.Write(Guid.NewGuid().ToByteArray());
					w.Write(Field(f, 6).Length > 0);
					if (Field(f, 6).Length > 0)
					{
						WriteString(w, Field(f, 6));
						WriteString(w, Field(f, 7));
						WriteDate(w, DateTime.Now);
						var stack = Field(f, 8).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
						w.Write(stack.Length);
						foreach (var frame in stack)
							WriteString(w, frame);
					}
					break;
				case "ws":
				case "conn":
					w.Write((byte)(f[0] == "ws" ? 3 : 4));
					w.Write(Guid.NewGuid().ToByteArray());
					WriteDate(w, DateTime.Now);
					w.Write(uint.Parse(f[1]));
					WriteString(w, Field(f, 2));
					break;
				case "asm":
					w.Write((byte)7);
					w.Write(f[1] == "excluded");
					WriteString(w, Field(f, 2));
					break;
				default:
					throw new FormatException("unknown transaction kind: " + f[0]);
			}
			return memory.ToArray();
		}

		private static string Field(string[] f, int index)
		{
			return index < f.Length ? f[index] : "";
		}

		/// <summary>
		/// Year, month, day, hour, minute, second, millisecond, each an int16.
		/// </summary>
		private static void WriteDate(BinaryWriter w, DateTime date)
		{
			foreach (var part in new[] { date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond })
				w.Write((short)part);
		}

		/// <summary>
		/// Byte count, then the UTF-16 bytes.
		/// </summary>
		private static void WriteString(BinaryWriter w, string value)
		{
			var bytes = Encoding.Unicode.GetBytes(value);
			w.Write(bytes.Length);
			w.Write(bytes);
		}
	}
}
