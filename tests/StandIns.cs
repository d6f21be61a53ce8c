using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Migration.Tests
{
	/// <summary>
	/// Starts the management-processor and directory stand-ins on 127.0.1.x for the whole run,
	/// so that they do not meet ones started by hand on 127.0.0.x.
	/// </summary>
	public sealed class StandIns : IDisposable
	{
		public const string Directory = "127.0.1.10";
		public const string AdminDN = "CN=Administrator,CN=Users,DC=example,DC=com";
		public const string AdminPassword = "directory-secret";
		public const string RoleDN = "CN=Lights-Out Admins,DC=example,DC=com";
		public const string SubschemaDN = "CN=Aggregate,CN=Schema,CN=Configuration,DC=example,DC=com";

		public static string Processor(int number)
		{
			return "127.0.1." + number;
		}

		public static readonly string Root = FindRoot();
		readonly Process processors;
		readonly Process directory;
		public readonly StringBuilder ProcessorLog = new StringBuilder();
		public readonly StringBuilder DirectoryLog = new StringBuilder();

		/// <summary>
		/// Walks upward from the test assembly's folder until the folder holding Migration.sln is
		/// found.
		/// </summary>
		static string FindRoot()
		{
			string folder = Path.GetDirectoryName(typeof(StandIns).Assembly.Location);
			while (!File.Exists(Path.Combine(folder, "Migration.sln")))
				folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
			return folder;
		}

		/// <summary>The newest build of a program under its folder's bin.</summary>
		public static string Built(string folder, string file)
		{
			// Taking the newest file by last write time means it does not matter which
			// configuration or framework folder the build used. First throws if nothing has been
			// built.
			return System.IO.Directory.GetFiles(Path.Combine(Root, folder, "bin"), file, SearchOption.AllDirectories)
				.OrderByDescending(File.GetLastWriteTimeUtc).First();
		}

		Process Start(string project, string arguments, StringBuilder log)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Built(Path.Combine("stubs", project), project + ".dll") + "\" " + arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			Process process = Process.Start(info);
			// The handlers run on other threads, hence the lock. At end of stream Data is null,
			// and AppendLine(null) adds only a newline.
			process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
			process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			return process;
		}

		static void WaitForPort(string address, int port)
		{
			// 100 tries with 200 ms pauses give roughly 20 seconds, plus connect time, before
			// giving up.
			for (int tries = 0; tries < 100; tries++)
			{
				try
				{
					using (TcpClient client = new TcpClient())
					{
						client.Connect(address, port);
						return;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(200);
				}
			}
			throw new Exception(address + ":" + port + " never answered.");
		}

		public StandIns()
		{
			// A fresh GUID name keeps runs from sharing one settings file. Replace rewrites every
			// occurrence of the address prefix.
			string settings = Path.Combine(Path.GetTempPath(), "processors-" + Guid.NewGuid() + ".json");
			File.WriteAllText(settings, File.ReadAllText(Path.Combine(Root, "stubs", "ManagementProcessors", "processors.json")).Replace("127.0.0.", "127.0.1."));
			processors = Start("ManagementProcessors", "\"" + settings + "\"", ProcessorLog);
			directory = Start("DirectoryServer", Directory + " 389", DirectoryLog);
			// Only processor 5's HTTPS port is polled before tests begin.
			WaitForPort(Processor(5), 443);
			WaitForPort(Directory, 389);
		}

		public void Dispose()
		{
			// The processes are killed without waiting for them to exit.
			processors.Kill();
			directory.Kill();
		}

		/// <summary>Reads a private field of one of the programs' forms or pages.</summary>
		public static T Field<T>(object owner, string name)
		{
			// GetField returns null for an unknown name, which makes this call throw
			// NullReferenceException. A field of another type throws InvalidCastException.
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
		}

		/// <summary>Keeps the window system's messages moving until the condition holds.</summary>
		public static void WaitUntil(Func<bool> condition, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					throw new TimeoutException();
				// Pumping messages lets work queued to this thread's windows run while the
				// condition is polled every 100 ms.
				Application.DoEvents();
				Thread.Sleep(100);
			}
		}
	}

	[CollectionDefinition("stand-ins")]
	public class StandInsCollection : ICollectionFixture<StandIns>
	{
	}
}
