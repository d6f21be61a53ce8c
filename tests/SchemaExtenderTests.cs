using System;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Threading;
using SchemaExtender;
using Xunit;

namespace Migration.Tests
{
	/// <summary>
	/// Joining this collection makes xUnit build one StandIns before these tests and keeps them
	/// from running in parallel with each other.
	/// </summary>
	[Collection("stand-ins")]
	public class SchemaExtenderTests
	{
		static string[] SchemaFiles()
		{
			return new Welcome().GetSelectedFiles();
		}

		/// <summary>
		/// The event lets the test thread block until the page calls back, and the 60 second limit
		/// turns a hung update into a failed assertion instead of a stuck run.
		/// </summary>
		static string RunUpdate(Results page, string port, string password, bool eDirectory)
		{
			ManualResetEvent finished = new ManualResetEvent(false);
			FinishedUpdateD done = delegate { finished.Set(); };
			// The eDirectory path calls StartUpdate through a cast, so passing a plain Results
			// page with true throws InvalidCastException.
			if (eDirectory)
				((ResultsNDS)page).StartUpdate(SchemaFiles(), StandIns.Directory, port, false, StandIns.AdminDN, password, done);
			else
				page.StartUpdate(SchemaFiles(), StandIns.Directory, port, false, StandIns.AdminDN, password, done);
			Assert.True(finished.WaitOne(60000));
			return page.resultsBox.Text;
		}

		[Fact]
		public void WelcomeImportsTheCoreSchemaBeforeTheSchemaThatNeedsIt()
		{
			string[] files = SchemaFiles();

			// The order is checked because the second file's definitions rely on the core ones
			// already being in the directory.
			Assert.Equal(new[] { "CoreSchema.xml", "LightsOutSchema.xml" }, files.Select(Path.GetFileName).ToArray());
			Assert.True(files.All(File.Exists));
		}

		[Fact]
		public void FileDictionaryOffersOnlyFilesThatAreNotCoreAndPutsTheCoreFirst()
		{
			FileDictionary files = new FileDictionary();
			files.Add("core.xml", "Core", "");
			files.Add("extra.xml", "Extra", "");
			// The dependency names the display name "Core", not a file, so GetNames leaves the
			// core entry out while BuildFileList puts core.xml ahead of the chosen Extra file.
			files.AddDependency("extra.xml", "Core");

			Assert.Equal(new[] { "Extra" }, files.GetNames());
			Assert.Equal(new[] { "core.xml", "extra.xml" }, files.BuildFileList(new[] { "Extra" }));
		}

		[Fact]
		public void PreviewListsTheAttributesAndClassesOfTheChosenFiles()
		{
			SchemaPreview preview = new SchemaPreview();
			preview.SetXMLFiles(SchemaFiles());

			string text = preview.Controls[0].Text;
			Assert.Contains("hpqTargetMembership  (1.3.6.1.4.1.32473.1.1.1)", text);
			Assert.Contains("hpqLOMv100  (1.3.6.1.4.1.32473.1.4.1, AUXILIARY)", text);
		}

		[Fact]
		public void DirectorySetupKeepsItsSettingsButThePassword()
		{
			DirectorySetup setup = new DirectorySetup();
			setup.edButton.Checked = true;
			setup.serverName.Text = "127.0.1.10";
			setup.port.Text = "1389";
			setup.loginName.Text = "CN=Someone";
			setup.password.Text = "not kept";
			// A fresh DirectorySetup reads the latched values back, which is what the assertions
			// below compare.
			setup.LatchSettings();

			DirectorySetup next = new DirectorySetup();
			Assert.True(next.edButton.Checked);
			Assert.Equal("1389", next.port.Text);
			Assert.Equal("CN=Someone", next.loginName.Text);
			Assert.Equal("", next.password.Text);
			// Removing the key keeps later runs starting from defaults; false stops a missing key
			// from throwing.
			Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("Software\\MellaDor\\SchemaExtender", false);
		}

		[Fact]
		public void ActiveDirectoryInstallPassesTheChecksAndBeginsTheCoreSchema()
		{
			string box = RunUpdate(new Results(), "389", StandIns.AdminPassword, false);

			// Under Mono the schema cache refresh right after this header (schemaUpdateNow, an int)
			// stops the update before any definition is sent, and the page shows why.
			Assert.EndsWith("Sending Core schema:" + Environment.NewLine + new string('*', 66) + Environment.NewLine + Environment.NewLine
				+ "<ERROR: Specified cast is not valid.>" + Environment.NewLine, box);
		}

		[Fact]
		public void ActiveDirectoryInstallStopsWhenThePortDoesNotAnswer()
		{
			// Nothing listens on port 1 at the directory address, so the update must stop before
			// any schema header is written.
			string box = RunUpdate(new Results(), "1", StandIns.AdminPassword, false);

			Assert.EndsWith("<ERROR: Port not responding.>" + Environment.NewLine, box);
			Assert.DoesNotContain("Sending", box);
		}

		[Fact]
		public void EDirectoryInstallAddsEveryDefinitionToTheSubschemaEntry()
		{
			string box = RunUpdate(new ResultsNDS(), "389", StandIns.AdminPassword, true);

			// Splitting on the marker yields one more piece than there are markers, so 16 pieces
			// means exactly 15 successes.
			Assert.Equal(15, box.Split(new[] { "<SUCCESS>" }, StringSplitOptions.None).Length - 1);
			// Reading the subschema entry back over LDAP checks that the definitions were stored,
			// not only reported; \27 is the LDAP schema escape for an apostrophe.
			DirectoryEntry subschema = new DirectoryEntry("LDAP://" + StandIns.Directory + "/" + StandIns.SubschemaDN);
			Assert.Contains("( 1.3.6.1.4.1.32473.1.3.6 NAME 'hpqLOMRightConfigureSettings' DESC 'Right to administer the device\\27s settings'"
				+ " SYNTAX 1.3.6.1.4.1.1466.115.121.1.7 SINGLE-VALUE )", subschema.Properties["attributeTypes"].Cast<string>());
			Assert.Contains("( 1.3.6.1.4.1.32473.1.2.2 NAME 'hpqRole' DESC 'A role that grants rights on devices' SUP group STRUCTURAL"
				+ " MAY ( hpqTargetMembership $ hpqRoleTimeRestriction $ hpqRoleIPRestrictionDefault $ hpqRoleIPRestrictions ) )",
				subschema.Properties["objectClasses"].Cast<string>());
		}

		[Fact]
		public void EDirectoryInstallWithAWrongPasswordShowsTheError()
		{
			// A rejected bind must stop the update before any definition is added.
			string box = RunUpdate(new ResultsNDS(), "389", "wrong", true);

			Assert.Contains("<ERROR: ", box);
			Assert.DoesNotContain("<SUCCESS>", box);
		}
	}
}
