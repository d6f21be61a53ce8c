extern alias dralera;

using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using dralera::OBVOVIK;
using Xunit;

namespace Migration.Tests
{
	/// <summary>
	/// Tests in one named xUnit collection run one after another rather than in parallel, so these
	/// tests and those in MigrationWizardTests never send lines into the shared processor log at
	/// the same time.
	/// </summary>
	[Collection("stand-ins")]
	public class DraleraTests
	{
		readonly StandIns standIns;

		public DraleraTests(StandIns standIns)
		{
			this.standIns = standIns;
		}

		static string Example(string file)
		{
			return Path.Combine(StandIns.Root, "002_OBVOVIK", "example", file);
		}

		/// <summary>The example settings, pointed at the test's directory stand-in.</summary>
		static string Settings()
		{
			string settings = Path.Combine(Path.GetTempPath(), "dralera-" + Guid.NewGuid() + ".xml");
			File.WriteAllText(settings, File.ReadAllText(Example("settings.xml")).Replace("127.0.0.10", StandIns.Directory));
			return settings;
		}

		static RemoteXML Remote(string address)
		{
			// The constructor takes the log writer by ref, so even a null one needs a variable.
			StreamWriter noLog = null;
			return new RemoteXML(address, new LocalXML(Settings()), ref noLog, false, true);
		}

		static dralera::OBVOVIK.Version Identified(string address)
		{
			StreamWriter noLog = null;
			// These are the credentials the tests use for processors 1 to 4; processor 5 rejects
			// them, as WrongLoginIsABadLogin expects.
			dralera::OBVOVIK.Version version = new dralera::OBVOVIK.Version(address, "Administrator", "secret", true, ref noLog);
			version.IdentifyMP();
			return version;
		}

		[Fact]
		public async Task ConfiguresOneProcessorFromTheCommandLine()
		{
			string log = Path.GetTempFileName();
			// -S names the processor, -F the settings file and -L the log file that the last
			// assertion reads.
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + StandIns.Built("002_OBVOVIK", "DRALERA.exe") + "\" -S " + StandIns.Processor(1)
				+ " -F \"" + Settings() + "\" -L \"" + log + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			// The settings name their firmware images by bare file name, as the settings test
			// asserts, so relative names resolve against the example folder.
			info.WorkingDirectory = Path.GetDirectoryName(Example("settings.xml"));
			Process program = Process.Start(info);
			// The end of the program's output marks its end: Mono at times leaves an ended child
			// unreaped, so that WaitForExit never returns.
			Task<string> printed = program.StandardOutput.ReadToEndAsync();
			// WhenAny returns whichever task finishes first; the output comes out ahead only when
			// the program closes its standard output within 120000 ms, that is two minutes.
			bool ended = await Task.WhenAny(printed, Task.Delay(120000)) == printed;
			if (!ended)
				program.Kill();
			Assert.True(ended);
			string output = await printed;

			Assert.Contains("Reply from 127.0.1.1", output);
			Assert.Contains("  > 127.0.1.1 is a iLO.", output);
			Assert.Contains("  > 127.0.1.1 has firmware 1.82.", output);
			Assert.Contains("  > Configuring 127.0.1.1 with directory settings.", output);
			lock (standIns.ProcessorLog)
				Assert.Contains("127.0.1.1 < <DIR_SERVER_ADDRESS value= \"127.0.1.10\"/>", standIns.ProcessorLog.ToString());
			Assert.Contains("  > 127.0.1.1 has firmware 1.82.", File.ReadAllText(log));
		}

		[Theory]
		[InlineData(new[] { "-S", "127.0.1.1" }, "A path to an XML script file must be specified.")]
		[InlineData(new[] { "-S", "127.0.1.1", "-F", "x.xml", "-X" }, "Unknown command line argument.")]
		public void CommandLineErrorsShowTheErrorAndTheSwitches(string[] args, string error)
		{
			StringWriter console = new StringWriter();
			TextWriter original = Console.Out;
			Console.SetOut(console);
			try
			{
				// The constructor is expected to print its error and the switch list before
				// throwing, so the console has to be redirected before the call and restored in
				// finally, even if Throws fails.
				Assert.Throws<ParseException>(() => new ParseCommandLine(args));
			}
			finally
			{
				Console.SetOut(original);
			}
			Assert.Contains("  ERROR: " + error, console.ToString());
			Assert.Contains("  Command Line Switches:", console.ToString());
		}

		[Fact]
		public void SettingsFileGivesTheDirectorySettingsAndTheFirmwareImages()
		{
			LocalXML settings = new LocalXML(Example("settings.xml"));

			Assert.Equal("Administrator", settings.UserName);
			Assert.Equal(389, settings.DirectoryPort);
			Assert.Equal("CN=LIGHTS-OUT ADMINS,DC=EXAMPLE,DC=COM", settings.DirRole);
			Assert.Equal("riloe2.bin", settings.AspenFirmwarePath);
			Assert.Equal("ilo.bin", settings.GromitFirmwarePath);
			Assert.Equal("riloe.bin", settings.ThunderchildFirmwarePath);

			// A missing firmware section leaves its image out; a missing setting is an error.
			string settingsFile = Settings();
			// Replace renames both the opening and the closing tag, so the section reads as
			// absent.
			File.WriteAllText(settingsFile, File.ReadAllText(settingsFile).Replace("RILOE_CONFIG", "OTHER_CONFIG"));
			// The expected value for a missing section is an empty string, not null.
			Assert.Equal("", new LocalXML(settingsFile).ThunderchildFirmwarePath);
			File.WriteAllText(settingsFile, File.ReadAllText(settingsFile).Replace("DIR_SERVER_PORT value=\"389\"", "DIR_SERVER_PORT value=\"x\""));
			// A non-numeric port is expected to stop the whole load with FormatException.
			Assert.Throws<FormatException>(() => new LocalXML(settingsFile));
		}

		[Theory]
		[InlineData(1, "iLO")]
		[InlineData(2, "RILOE II")]
		[InlineData(3, "RILOE")]
		public void HomePageTitleNamesTheProcessor(int processor, string kind)
		{
			Assert.Equal(kind, Identified(StandIns.Processor(processor)).ManagementProcessor);
		}

		[Theory]
		[InlineData(2, false)]
		[InlineData(1, true)]
		public void FirmwareDecidesDirectorySupport(int processor, bool supported)
		{
			dralera::OBVOVIK.Version version = Identified(StandIns.Processor(processor));
			RemoteXML remote = Remote(StandIns.Processor(processor));
			version.LoadConfiguration(ref remote);

			Assert.Equal(supported, version.SupportsDirs);
		}

		[Fact]
		public void WrongLoginIsABadLogin()
		{
			// Assert.Throws checks the exact type, so a subclass of Exception carrying the same
			// message would fail this test.
			Exception error = Assert.Throws<Exception>(() => Remote(StandIns.Processor(5)).FirmwareVersion);
			Assert.Equal("Bad login.", error.Message);
		}

		[Fact]
		public void UpgradeSendsTheImageAndTheProcessorRunsIt()
		{
			RemoteXML remote = Remote(StandIns.Processor(3));
			remote.UpdateFirmware(Example("riloe.bin"), 1);

			Assert.Equal("2.70", remote.FirmwareVersion);
		}
	}
}
