using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OBVOVIK;
using Xunit;

namespace Migration.Tests
{
	[Collection("stand-ins")]
	public class MigrationWizardTests
	{
		readonly StandIns standIns;

		public MigrationWizardTests(StandIns standIns)
		{
			this.standIns = standIns;
		}

		/// <summary>
		/// Finds a form's private field by its name, so renaming a control in the forms breaks
		/// these tests.
		/// </summary>
		static T Field<T>(object owner, string name)
		{
			return StandIns.Field<T>(owner, name);
		}

		static ListViewItem Row(ListView list, int column, string text)
		{
			// Single throws when no row, or more than one row, has that text in the column, so a
			// duplicated address fails the test as well.
			return list.Items.Cast<ListViewItem>().Single(item => item.SubItems[column].Text == text);
		}

		static RemoteXML Configurer(string address, bool schemaless, GroupSetting[] groups)
		{
			Label status = new Label();
			ProgressBar progress = new ProgressBar();
			// Every call uses the same login and directory values; only the processor, schemaless
			// and the groups change.
			return new RemoteXML(address, "Administrator", "secret", true, true, schemaless, StandIns.Directory, "389",
				"CN=mp,OU=Management Processors,DC=example,DC=com", "object-secret", "CN=Users,DC=example,DC=com", "", "",
				ref status, ref progress, groups);
		}

		[Fact]
		public void VersionReadsWhatTheProcessorReports()
		{
			OBVOVIK.Version version = new OBVOVIK.Version(StandIns.Processor(2), "Administrator", "secret");
			Assert.Equal(new[] { "RILOE II", "1.05", "mp-two", "Disabled" },
				new[] { version.ManagementProcessor, version.FirmwareVersion, version.DnsName, version.LDAPSetup });

			// Unlike the RemoteXML in DraleraTests, which throws on a wrong login, Version is
			// expected to fill in placeholder values here.
			OBVOVIK.Version badLogin = new OBVOVIK.Version(StandIns.Processor(5), "Administrator", "secret");
			Assert.Equal("Unknown", badLogin.ManagementProcessor);
			Assert.Equal("Invalid Login", badLogin.FirmwareVersion);

			Assert.ThrowsAny<Exception>(() => new OBVOVIK.Version(StandIns.Processor(99), "Administrator", "secret"));
		}

		[Fact]
		public void WizardFindsProcessorsAndLeadsIntoEachAccessMethod()
		{
			// Deletes group settings saved by earlier runs, because the Groups page would
			// otherwise start with them filled in.
			ForgetGroups();
			Wizard wizard = new Wizard();
			wizard.Show();
			Button next = Field<Button>(wizard, "nextButton");
			Button back = Field<Button>(wizard, "backButton");
			next.PerformClick();

			Scan scan = Field<Scan>(wizard, "scan");
			// The range 1-5 is expected to scan five processors, which the count of 5 below
			// confirms.
			Field<TextBox>(scan, "addressBox").Text = "127.0.1.1-5";
			Field<TextBox>(scan, "loginName").Text = "Administrator";
			Field<TextBox>(scan, "password").Text = "secret";
			Button find = Field<Button>(scan, "startButton");
			find.PerformClick();
			// The scan is over once the button's text becomes Verify; the wait gives up at the
			// limit of 90.
			StandIns.WaitUntil(() => find.Text == "Verify", 90);
			Assert.Equal(5, scan.riloeList.Items.Count);
			// Columns 0 to 4 hold the address, kind, firmware, DNS name and directory setup.
			Assert.Equal(new[] { "127.0.1.2", "RILOE II", "1.05", "mp-two", "Disabled" },
				Row(scan.riloeList, 0, "127.0.1.2").SubItems.Cast<ListViewItem.ListViewSubItem>().Take(5).Select(s => s.Text).ToArray());
			// Column 2 is the firmware column, so a rejected login shows up where the version
			// would be.
			Assert.Equal("Invalid Login", Row(scan.riloeList, 0, "127.0.1.5").SubItems[2].Text);

			next.PerformClick();
			// Four of the five scanned rows are expected on the firmware page.
			Assert.Equal(4, Field<Firmware>(wizard, "firmware").firmwareView.Items.Count);

			SelectSchema selectSchema = Field<SelectSchema>(wizard, "selectSchema");
			// With only the first of the three boxes checked, the next page is expected to tick
			// processor 3's row and leave processor 2's unticked.
			Field<CheckBox>(selectSchema, "boxHPSchema").Checked = true;
			Field<CheckBox>(selectSchema, "boxDirDisabled").Checked = false;
			Field<CheckBox>(selectSchema, "boxDefSchema").Checked = false;
			next.PerformClick();
			Assert.True(Row(selectSchema.riloeListName, 1, "127.0.1.3").Checked);
			Assert.False(Row(selectSchema.riloeListName, 1, "127.0.1.2").Checked);

			Field<RadioButton>(selectSchema, "boxNewHPSchema").Checked = true;
			// This choice is expected to lead to the name page; Back then returns to the schema
			// choice so the next option can be tried.
			next.PerformClick();
			Assert.True(Field<OBVOVIK.Name>(wizard, "name").Visible);
			back.PerformClick();

			Field<RadioButton>(selectSchema, "boxNewDefSchema").Checked = true;
			next.PerformClick();
			ConfigGroups groups = Field<ConfigGroups>(wizard, "configGroups");
			Assert.True(groups.Visible);
			Field<TextBox>(groups, "dirAddress").Text = StandIns.Directory;
			Field<TextBox>(groups, "dirLoginName").Text = StandIns.AdminDN;
			Field<TextBox>(groups, "dirPassword").Text = StandIns.AdminPassword;
			Field<TextBox>(groups, "textBoxDn3").Text = "CN=Domain Admins,CN=Users,DC=example,DC=com";
			Field<CheckBox>(groups, "mediaBox3").Checked = true;
			// A box the designer checks, cleared, and the sixth group's privileges are kept too.
			Field<CheckBox>(groups, "adminBox1").Checked = false;
			Field<CheckBox>(groups, "powerBox6").Checked = true;
			// Next stores the Groups page; the two Backs return to the schema choice for the last
			// path.
			next.PerformClick();
			back.PerformClick();
			back.PerformClick();
			// The next run's Groups page shows what Next kept, but the password.
			using (Wizard nextRun = new Wizard())
			{
				nextRun.Show();
				ConfigGroups kept = Field<ConfigGroups>(nextRun, "configGroups");
				Assert.Equal(new[] { StandIns.Directory, StandIns.AdminDN, "" }, new[] { kept.directoryAddress, kept.dirLogin, kept.dirPasswd });
				// GroupSetting is a struct, so Equal compares the arrays element by element, field
				// by field.
				Assert.Equal(groups.grs, kept.grs);
			}
			// Clears the groups this run just saved, so later runs don't start with them.
			ForgetGroups();

			Field<RadioButton>(selectSchema, "boxNewDirDisabled").Checked = true;
			next.PerformClick();
			SimpleChange simpleChange = Field<SimpleChange>(wizard, "simpleChange");
			Assert.True(simpleChange.Visible);
			Field<Button>(simpleChange, "configureButton").PerformClick();
			// The status text reading Done marks the end of the configuration run; the wait gives
			// up at the limit of 60.
			StandIns.WaitUntil(() => Field<Label>(simpleChange, "statusBar").Text == "Done", 60);

			Assert.Equal("Configured.", Row(simpleChange.setupRIBList, 0, "127.0.1.3").SubItems[3].Text);
			lock (standIns.ProcessorLog)
				Assert.Contains("127.0.1.3 < <DIR_AUTHENTICATION_ENABLED value= \"No\"/>", standIns.ProcessorLog.ToString());
			// The last page keeps Next off once the configuration has run.
			Assert.False(next.Enabled);
			Assert.True(back.Enabled);
			wizard.Close();
		}

		[Fact]
		public void SchemaFreeSettingsNeedRibclTwoPointTwoTwo()
		{
			// GroupSetting must be a value type, since fields are set on elements of a new array
			// with no constructor; its strings start as null, so all six are set to empty first.
			GroupSetting[] groups = new GroupSetting[6];
			for (int i = 0; i < 6; i++)
			{
				groups[i].dn = "";
				groups[i].priv = "";
			}
			groups[0].dn = "CN=R&D Admins,CN=Users,DC=example,DC=com";
			// The privileges are a comma-separated list; the ampersand in the name is expected to
			// reach the processor escaped as &amp;.
			groups[0].priv = "1,2,3,4,5";
			// Read back, the settings make a reply longer than one 2048-byte read.
			groups[5].dn = "CN=" + new string('x', 1900) + ",DC=example,DC=com";

			// The RIBCL version reads the same where a comma is the decimal separator.
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			// Processor 3 is expected to refuse schema-free settings under this culture; finally
			// restores the culture even when the assertion fails.
			try
			{
				Exception refused = Assert.Throws<Exception>(() => Configurer(StandIns.Processor(3), true, groups).WriteDirectorySettings());
				Assert.Equal("Schema-free not supported.", refused.Message);
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}

			// Processor 4 is expected to accept, including the sixth group's 1921-character name
			// (3 for the CN= prefix, 1900 for the x's, 18 for the domain part).
			using (RemoteXML remote = Configurer(StandIns.Processor(4), true, groups))
				remote.WriteDirectorySettings();
			lock (standIns.ProcessorLog)
			{
				Assert.Contains("127.0.1.4 < <DIR_GRPACCT1_NAME value= \"CN=R&amp;D Admins,CN=Users,DC=example,DC=com\"/>", standIns.ProcessorLog.ToString());
				Assert.Contains("127.0.1.4 < <DIR_ENABLE_GRP_ACCT value= \"Yes\"/>", standIns.ProcessorLog.ToString());
			}
			Assert.Equal("Default Schema", new OBVOVIK.Version(StandIns.Processor(4), "Administrator", "secret").LDAPSetup);
		}

		[Fact]
		public void FindQueuesAddressesRangesWholeSubnetsAndNames()
		{
			Button next = new Button();
			Scan scan = new Scan(ref next);
			Field<TextBox>(scan, "addressBox").Text = "127.0.1.1-3; 10.1.2.*; mp-one.corp.example.com";
			// BuildQueue is private, so it is called through reflection with no arguments; the
			// Next button is passed by ref because the constructor takes it that way.
			typeof(Scan).GetMethod("BuildQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(scan, null);

			string[] queued = Field<System.Collections.Queue>(scan, "addressQueue").Cast<string>().ToArray();
			Assert.Equal(new[] { "127.0.1.1", "127.0.1.2", "127.0.1.3" }, queued.Take(3).ToArray());
			// A wildcard in the last place is expected to give 254 addresses, among them .254;
			// with the three from the range and the name, the queue holds 258 entries.
			Assert.Equal(254, queued.Count(a => a.StartsWith("10.1.2.")));
			Assert.Contains("10.1.2.254", queued);
			// A name is queued as written, after the addresses that come before it.
			Assert.Equal("mp-one.corp.example.com", queued.Last());
		}

		[Fact]
		public void FirmwareUpgradeSendsTheImageAndWaitsForTheRestart()
		{
			byte[] image = System.Text.Encoding.ASCII.GetBytes("1.90\nimage\n");
			// Processor 5 rejects the Administrator login but accepts this one; the image is 11
			// bytes, 4 for 1.90, 6 for image and 1 for each newline.
			using (RemoteXML remote = new RemoteXML(StandIns.Processor(5), "operator", "other"))
				remote.UpdateFirmware(ref image, image.Length, 1);

			Assert.Equal("1.90", new OBVOVIK.Version(StandIns.Processor(5), "operator", "other").FirmwareVersion);
		}

		[Fact]
		public void ExportWarningCanBeTurnedOff()
		{
			// The choice is kept in the registry, so it is cleared before the test and again after
			// it.
			ForgetWarningChoice();
			SavePasswords warning = new SavePasswords();
			Assert.False(warning.SkipWarning);
			warning.Show();

			Field<CheckBox>(warning, "skipBox").Checked = true;
			Field<Button>(warning, "okButton").PerformClick();

			// A fresh instance reading true shows that OK saved the choice.
			Assert.True(new SavePasswords().SkipWarning);
			warning.Close();
			ForgetWarningChoice();
		}

		static void ForgetGroups()
		{
			// With false as its second argument, DeleteSubKeyTree does not throw when the key is
			// already missing.
			Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("Software\\Hewlett-Packard\\MPScanner", false);
		}

		static void ForgetWarningChoice()
		{
			// CreateSubKey opens the key or creates it, and DeleteValue with false does not throw
			// when the value is absent.
			using (Microsoft.Win32.RegistryKey settings = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\MellaDor\\MPScanner"))
				settings.DeleteValue("skipPasswordWarning", false);
		}

		[Fact]
		public void BrowseDialogsListTheDirectory()
		{
			BrowseDir containers = new BrowseDir(StandIns.Directory, StandIns.AdminDN, StandIns.AdminPassword,
				"OU=Management Processors,DC=example,DC=com", BrowseDir.TypeFilter.CONTAINER);
			string[] listed = Field<ListView>(containers, "listView").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
			Assert.Contains("OU=Management Processors", listed);
			Assert.Contains("CN=Users", listed);

			BrowseRole roles = new BrowseRole(StandIns.Directory, StandIns.AdminDN, StandIns.AdminPassword, "");
			// Column 1 of the roles list is expected to show the entry's object class.
			Assert.Equal("hpqRole", Row(Field<ListView>(roles, "listView"), 0, "CN=Lights-Out Admins").SubItems[1].Text);
		}
	}
}
