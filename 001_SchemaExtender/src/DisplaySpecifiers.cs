/*
 * Writes directory objects for two classes, hpqRole and hpqTarget, into an Active Directory forest
 * and reports progress as text. Install starts a worker thread that first reads the configuration
 * and schema naming contexts from RootDSE. It then creates the two display specifiers under
 * cn=409,cn=DisplaySpecifiers unless they already exist, appends a context-menu value to the
 * container and organizationalUnit display specifiers, and adds hpqLOMv100 as an auxiliary class
 * of three schema classes. Every step uses the server, credentials and authentication type given
 * to the constructor, builds its path with LdapPath from the naming contexts, and appends its
 * outcome to the same TextBox.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;

namespace SchemaExtender
{
	public class DisplaySpecifiers
	{
		/// <summary>
		/// Filled only by GetConfigNamingContext; every configuration path is built by appending
		/// this DN, so that method must run before any install step, as InstallThread arranges.
		/// </summary>
		private string configDN = null;
		/// <summary>
		/// Schema partition DN from RootDSE, used only by BindAuxClasses to reach the three class
		/// objects.
		/// </summary>
		private string schemaDN = null;
		/// <summary>
		/// An empty string gives a serverless path through LdapPath; it must not be null, because
		/// its Length is read.
		/// </summary>
		private string directoryServer;
		private string userName;
		private string password;
		private AuthenticationTypes authentication;
		/// <summary>
		/// The only output channel: each step appends a progress line, then "&lt;SUCCESS&gt;",
		/// "&lt;WARNING: ...&gt;" or "&lt;ERROR: ...&gt;".
		/// </summary>
		private TextBox resultsBox;
		
		/// <summary>
		/// Only stores the settings; no directory connection is made until Install runs the worker
		/// thread.
		/// </summary>
		public DisplaySpecifiers(string directoryServer, AuthenticationTypes authentication, string userName, string password, ref TextBox resultsBox)
		{
			this.directoryServer = directoryServer;
			this.userName = userName;
			this.password = password;
			this.resultsBox = resultsBox;
			this.authentication = authentication;
		}
		
		/// <summary>
		/// LDAP://server/dn, or LDAP://dn for a serverless bind when no server is named.
		/// </summary>
		internal static string LdapPath(string server, string dn)
		{
			return "LDAP://" + (server.Length > 0 ? server + "/" : "") + dn;
		}

		/// <summary>
		/// Both fields are reset first, so a failed read leaves them null rather than holding
		/// values from an earlier call. Indexing [0] throws if RootDSE lacks the attribute; the
		/// exception reaches InstallThread, which logs it and skips every install step.
		/// </summary>
		private void GetConfigNamingContext()
		{
			configDN = null;
			schemaDN = null;
				
			DirectoryEntry rootDSE = new DirectoryEntry();
			// RootDSE is read with ServerBind and without the stored user name and password,
			// unlike the later binds.
			rootDSE.AuthenticationType = AuthenticationTypes.ServerBind;
			rootDSE.Path = "LDAP://" + directoryServer;
			if (directoryServer.Length > 0)
			{
				rootDSE.Path += "/";
			}
			rootDSE.Path += "RootDSE";
			configDN = (string) rootDSE.Properties["configurationNamingContext"][0];
			schemaDN = (string) rootDSE.Properties["schemaNamingContext"][0];
		}
		
		/// <summary>
		/// Creates the hpqRole display specifier only when it is absent; an existing object is left
		/// exactly as it is, and its values are not compared or updated.
		/// </summary>
		private void InstallhpqRoleDisplay()
		{
			resultsBox.Text += "...Installing hpqRole-Display." + Environment.NewLine;

			DirectoryEntry myLDAPConnection = new DirectoryEntry();
			myLDAPConnection.AuthenticationType = authentication;
			myLDAPConnection.Password = password;
			myLDAPConnection.Username = userName;
			myLDAPConnection.Path = LdapPath(directoryServer, "cn=hpqRole-Display,cn=409,cn=DisplaySpecifiers," + configDN);
			try 
			{
				// RefreshCache forces the bind and the load of the object, so it throws when the
				// object is missing; that exception is the "not found" signal.
				myLDAPConnection.RefreshCache();

				resultsBox.Text += "hpqRole-Display exists. No changes made." + Environment.NewLine;
			}
			catch 
			{
				// The bare catch above treats any failure of the existence check as "missing",
				// including a failed bind, so creation is attempted and its own error is logged.
				try
				{
					DirectoryEntry ChildEntry = new DirectoryEntry(LdapPath(directoryServer, "cn=409,cn=DisplaySpecifiers," + configDN));
					ChildEntry.Password = password;			
					ChildEntry.Username = userName;			
					ChildEntry.AuthenticationType = authentication;
					DirectoryEntries entries = ChildEntry.Children;
					// Add only builds the new child in memory under cn=409; nothing reaches the
					// directory until CommitChanges below.
					DirectoryEntry displaySpecifier = entries.Add("CN=hpqRole-Display","Display-Specifier");

					displaySpecifier.Properties["objectClass"].Add("displaySpecifier");
					// Values in these menu and page attributes are comma-separated pairs of a
					// leading number and an identifier, and repeated Add calls put several values
					// into one multi-valued attribute.
					displaySpecifier.Properties["adminContextMenu"].Add("1,{08eb4fa6-6ffd-11d1-b0e0-00c04fd8dca6}");
					displaySpecifier.Properties["adminDisplayName"].Add("HP Role");
					displaySpecifier.Properties["adminPropertyPages"].Add("6,{8161F31B-C3B2-4204-9718-B38C79219073}");
					displaySpecifier.Properties["adminPropertyPages"].Add("5,{18032652-F234-470D-BA25-2B34FD3F84BA}");
					displaySpecifier.Properties["adminPropertyPages"].Add("1,{6dfe6489-a212-11d0-bcd5-00c04fd8d5b6}");
					displaySpecifier.Properties["adminPropertyPages"].Add("2,{6dfe648b-a212-11d0-bcd5-00c04fd8d5b6}");
					displaySpecifier.Properties["adminPropertyPages"].Add("3,{6dfe6488-a212-11d0-bcd5-00c04fd8d5b6}");
					displaySpecifier.Properties["adminPropertyPages"].Add("4,{4E40F770-369C-11d0-8922-00A024AB2DBB}");
					// Each attributeDisplayNames value pairs an attribute name with its label,
					// split at the first comma.
					displaySpecifier.Properties["attributeDisplayNames"].Add("cn,Name");
					displaySpecifier.Properties["attributeDisplayNames"].Add("c,Country Abbreviation");
					displaySpecifier.Properties["attributeDisplayNames"].Add("description,Description");
					displaySpecifier.Properties["attributeDisplayNames"].Add("l,City");
					displaySpecifier.Properties["attributeDisplayNames"].Add("managedBy,Managed By");
					displaySpecifier.Properties["attributeDisplayNames"].Add("member,Members");
					displaySpecifier.Properties["attributeDisplayNames"].Add("info,Notes");
					displaySpecifier.Properties["attributeDisplayNames"].Add("distinguishedName,X500 Distinguished Name");
					displaySpecifier.Properties["attributeDisplayNames"].Add("physicalDeliveryOfficeName,Office Location");
					displaySpecifier.Properties["attributeDisplayNames"].Add("url,Web Page Address (Others)");
					displaySpecifier.Properties["attributeDisplayNames"].Add("wWWHomePage,Web Page Address");
					displaySpecifier.Properties["attributeDisplayNames"].Add("samAccountName,Group name (pre-Windows 2000)");
					displaySpecifier.Properties["classDisplayName"].Add("HP Role");
					displaySpecifier.Properties["contextMenu"].Add("0,{62AE1F9A-126A-11D0-A14B-0800361B1103}");
					displaySpecifier.Properties["iconPath"].Add("0,hpqdemco.dll,2");
					displaySpecifier.Properties["shellPropertyPages"].Add("2,{dde2c5e9-c8ae-11d0-bcdb-00c04fd8d5b6}");
					displaySpecifier.Properties["shellPropertyPages"].Add("1,{f5d121ee-c8ac-11d0-bcdb-00c04fd8d5b6}");
					displaySpecifier.Properties["showInAdvancedViewOnly"].Add(false);
					displaySpecifier.Properties["treatAsLeaf"].Add(true);
					// These labels join the same multi-valued attributeDisplayNames list as the
					// ones above; only their placement in the source differs.
					displaySpecifier.Properties["attributeDisplayNames"].Add("hpqTargetMembership,Role Member Devices");
					displaySpecifier.Properties["attributeDisplayNames"].Add("hpqRoleTimeRestriction,Time Restrictions");
					displaySpecifier.Properties["attributeDisplayNames"].Add("hpqRoleIPRestrictionDefault,Unlisted IP Client Access");
					displaySpecifier.Properties["attributeDisplayNames"].Add("hpqRoleIPRestrictions,IP Network Address Restrictions");
					displaySpecifier.Properties["attributeDisplayNames"].Add("hpqLOMRightLogin,Login");
					displaySpecifier.Properties["attributeDisplayNames"].Add("hpqLOMRightRemoteConsole,Remote Console");
					displaySpecifier.Properties["attributeDisplayNames"].Add("hpqLOMRightVirtualMedia,Virtual Media");
					displaySpecifier.Properties["attributeDisplayNames"].Add("hpqLOMRightServerReset,Server Reset and Power");
					displaySpecifier.Properties["attributeDisplayNames"].Add("hpqLOMRightLocalUserAdmin,Administer Local User Accounts");
					displaySpecifier.Properties["attributeDisplayNames"].Add("hpqLOMRightConfigureSettings,Administer Local Device Settings");
					
					// All values set above are sent in this single commit, so a rejected value or
					// a failed write shows up here as a COMException.
					displaySpecifier.CommitChanges();

					resultsBox.Text += "<SUCCESS>" + Environment.NewLine;
				}
				catch (System.Runtime.InteropServices.COMException myException)
				{
					// ErrorCode is a signed int, so "x" prints its two's-complement form; for
					// example, -1 is logged as "0xffffffff".
					resultsBox.Text += "<WARNING: 0x" + myException.ErrorCode.ToString("x") + ": " + myException.Message + ">" + Environment.NewLine;
				}
				catch (UnauthorizedAccessException ex)
				{
					resultsBox.Text += "<ERROR: " + ex.Message + ">" + Environment.NewLine;
				}
			}
		}

		/// <summary>
		/// Same flow as InstallhpqRoleDisplay, but only a COMException from the existence check
		/// leads to creation; any other exception escapes to InstallThread, which logs it and skips
		/// the remaining steps.
		/// </summary>
		private void InstallhpqTargetDisplay()
		{
			resultsBox.Text += "...Installing hpqTarget-Display." + Environment.NewLine;

			DirectoryEntry myLDAPConnection = new DirectoryEntry();
			myLDAPConnection.Password = password;			
			myLDAPConnection.Username = userName;			
			myLDAPConnection.AuthenticationType = authentication;
			myLDAPConnection.Path = LdapPath(directoryServer, "cn=hpqTarget-Display,cn=409,cn=DisplaySpecifiers," + configDN);
			try
			{
				myLDAPConnection.RefreshCache();

				resultsBox.Text += "hpqTarget-Display exists. No changes made." + Environment.NewLine;
			}
			catch (System.Runtime.InteropServices.COMException )
			{
				try 
				{
					DirectoryEntry ChildEntry = new DirectoryEntry(LdapPath(directoryServer, "cn=409,cn=DisplaySpecifiers," + configDN));
					ChildEntry.Password = password;			
					ChildEntry.Username = userName;			
					ChildEntry.AuthenticationType = authentication;
					DirectoryEntries entries = ChildEntry.Children;
					DirectoryEntry displaySpecifier = entries.Add("CN=hpqTarget-Display","Display-Specifier");
	
					displaySpecifier.Properties["objectClass"].Add("displaySpecifier");
					displaySpecifier.Properties["adminContextMenu"].Add("1,{08eb4fa6-6ffd-11d1-b0e0-00c04fd8dca6}");
					displaySpecifier.Properties["adminDisplayName"].Add("HP Target");
					// Same "number,identifier" value form as the role specifier, with its own set
					// of page values, two attribute labels and no treatAsLeaf.
					displaySpecifier.Properties["adminPropertyPages"].Add("7,{8161F31B-C3B2-4204-9718-B38C79219073}");
					displaySpecifier.Properties["adminPropertyPages"].Add("6,{18032652-F234-470D-BA25-2B34FD3F84BA}");
					displaySpecifier.Properties["adminPropertyPages"].Add("1,{6dfe6485-a212-11d0-bcd5-00c04fd8d5b6}");
					displaySpecifier.Properties["adminPropertyPages"].Add("3,{6dfe6488-a212-11d0-bcd5-00c04fd8d5b6}");
					displaySpecifier.Properties["adminPropertyPages"].Add("4,{4E40F770-369C-11d0-8922-00A024AB2DBB}");
					displaySpecifier.Properties["attributeDisplayNames"].Add("cn,Name");
					displaySpecifier.Properties["attributeDisplayNames"].Add("hpqRoleMembership,Role Membership");
					displaySpecifier.Properties["classDisplayName"].Add("HP Target");
					displaySpecifier.Properties["contextMenu"].Add("0,{62AE1F9A-126A-11D0-A14B-0800361B1103}");
					displaySpecifier.Properties["iconPath"].Add("0,hpqdemco.dll,3");
					displaySpecifier.Properties["showInAdvancedViewOnly"].Add(false);	
					
					displaySpecifier.CommitChanges();

					resultsBox.Text += "<SUCCESS>" + Environment.NewLine;
				}
				catch (System.Runtime.InteropServices.COMException myException)
				{
					resultsBox.Text += "<WARNING: 0x" + myException.ErrorCode.ToString("x") + ": " + myException.Message + ">" + Environment.NewLine;
				}
				catch (UnauthorizedAccessException ex)
				{
					resultsBox.Text += "<ERROR: " + ex.Message + ">" + Environment.NewLine;
				}
			}
		}
		
		/// <summary>
		/// Appends one adminContextMenu value to two existing display specifiers in cn=409. Each
		/// has its own try block, so a failure on the first does not stop the second. Running it
		/// again adds the same value again, and any directory error from that is logged as a
		/// warning.
		/// </summary>
		private void InstallContextMenus()
		{
			DirectoryEntry ChildEntry = new DirectoryEntry();
			ChildEntry.Password = password;			
			ChildEntry.Username = userName;			
			// Both lookups below are made relative to this container, so they use its credentials
			// and authentication type.
			ChildEntry.Path = LdapPath(directoryServer, "cn=409,cn=DisplaySpecifiers," + configDN);
			ChildEntry.AuthenticationType = authentication;

			resultsBox.Text += Environment.NewLine;
			resultsBox.Text += "Updating context menus." + Environment.NewLine;
			resultsBox.Text += "-------- ------- ------" + Environment.NewLine;
			
			DirectoryEntry container;
			
			try
			{
				resultsBox.Text += "...Modifying container-Display." + Environment.NewLine;
				// Find throws a COMException when the child does not exist, which is logged as a
				// warning.
				container = ChildEntry.Children.Find("CN=container-Display");
				container.Properties["adminContextMenu"].Add("6,{18032652-F234-470D-BA25-2B34FD3F84BA}");
				container.CommitChanges();
				resultsBox.Text += "<SUCCESS>" + Environment.NewLine;
			}
			catch (System.Runtime.InteropServices.COMException myException)
			{
				resultsBox.Text += "<WARNING: 0x" + myException.ErrorCode.ToString("x") + ": " + myException.Message + ">" + Environment.NewLine;
			}
			catch (UnauthorizedAccessException ex)
			{
				resultsBox.Text += "<ERROR: " + ex.Message + ">" + Environment.NewLine;
			}
			
			DirectoryEntry organizationalUnit;
			
			try
			{
				resultsBox.Text += "...Modifying organizationalUnit-Display." + Environment.NewLine;
				organizationalUnit = ChildEntry.Children.Find("CN=organizationalUnit-Display");
				organizationalUnit.Properties["adminContextMenu"].Add("6,{18032652-F234-470D-BA25-2B34FD3F84BA}");
				organizationalUnit.CommitChanges();
				resultsBox.Text += "<SUCCESS>" + Environment.NewLine;
			}
			catch (System.Runtime.InteropServices.COMException myException)
			{
				resultsBox.Text += "<WARNING: 0x" + myException.ErrorCode.ToString("x") + ": " + myException.Message + ">" + Environment.NewLine;
			}
			catch (UnauthorizedAccessException ex)
			{
				resultsBox.Text += "<ERROR: " + ex.Message + ">" + Environment.NewLine;
			}
			
			
		}
	
		/// <summary>
		/// Adds hpqLOMv100 to the auxiliaryClass attribute of the hpqRole, hpqTarget and hpqPolicy
		/// schema class objects. Each class is bound and committed separately, so one failure does
		/// not block the others.
		/// </summary>
		private void BindAuxClasses()
		{
			DirectoryEntry ChildEntry = new DirectoryEntry();
			ChildEntry.Password = password;			
			ChildEntry.Username = userName;			
			ChildEntry.Path = LdapPath(directoryServer, "cn=hpqRole," + schemaDN);
			ChildEntry.AuthenticationType = authentication;


			resultsBox.Text += Environment.NewLine;
			resultsBox.Text += "Binding auxiliary classes." + Environment.NewLine;
			resultsBox.Text += "------- --------- --------" + Environment.NewLine;
			
			try
			{
				resultsBox.Text += "...Modifying hpqRole." + Environment.NewLine;
				// The first access to Properties binds and loads the object, so a missing class or
				// a failed bind raises its COMException here, inside the try.
				ChildEntry.Properties["auxiliaryClass"].Add("hpqLOMv100");
				ChildEntry.CommitChanges();
				resultsBox.Text += "<SUCCESS>" + Environment.NewLine;
			}
			catch (System.Runtime.InteropServices.COMException myException)
			{
				resultsBox.Text += "<WARNING: 0x" + myException.ErrorCode.ToString("x") + ": " + myException.Message + ">" + Environment.NewLine;
			}
			catch (UnauthorizedAccessException ex)
			{
				resultsBox.Text += "<ERROR: " + ex.Message + ">" + Environment.NewLine;
			}

			DirectoryEntry hpqTarget = new DirectoryEntry();
			hpqTarget.Password = password;			
			hpqTarget.Username = userName;			
			hpqTarget.Path = LdapPath(directoryServer, "cn=hpqTarget," + schemaDN);
			hpqTarget.AuthenticationType = authentication;
			
			try
			{
				resultsBox.Text += "...Modifying hpqTarget." + Environment.NewLine;
				hpqTarget.Properties["auxiliaryClass"].Add("hpqLOMv100");
				hpqTarget.CommitChanges();
				resultsBox.Text += "<SUCCESS>" + Environment.NewLine;
			}
			catch (System.Runtime.InteropServices.COMException myException)
			{
				resultsBox.Text += "<WARNING: 0x" + myException.ErrorCode.ToString("x") + ": " + myException.Message + ">" + Environment.NewLine;
			}
			catch (UnauthorizedAccessException ex)
			{
				resultsBox.Text += "<ERROR: " + ex.Message + ">" + Environment.NewLine;
			}

			DirectoryEntry hpqPolicy = new DirectoryEntry();
			hpqPolicy.Password = password;			
			hpqPolicy.Username = userName;			
			hpqPolicy.Path = LdapPath(directoryServer, "cn=hpqPolicy," + schemaDN);
			hpqPolicy.AuthenticationType = authentication;
			
			try
			{
				resultsBox.Text += "...Modifying hpqPolicy." + Environment.NewLine;
				hpqPolicy.Properties["auxiliaryClass"].Add("hpqLOMv100");
				hpqPolicy.CommitChanges();
				resultsBox.Text += "<SUCCESS>" + Environment.NewLine;
			}
			catch (System.Runtime.InteropServices.COMException myException)
			{
				resultsBox.Text += "<WARNING: 0x" + myException.ErrorCode.ToString("x") + ": " + myException.Message + ">" + Environment.NewLine;
			}
			catch (UnauthorizedAccessException ex)
			{
				resultsBox.Text += "<ERROR: " + ex.Message + ">" + Environment.NewLine;
			}

		}
	
		/// <summary>
		/// The naming contexts must be read first because every later path depends on them.
		/// "&lt;DONE.&gt;" is written even when individual steps logged warnings or errors, but not
		/// if an exception escapes a step; that exception is shown as an error instead.
		/// </summary>
		private void InstallThread()
		{
			resultsBox.Text += "Updating display specifiers." + Environment.NewLine;
			resultsBox.Text += "-------- ------- ----------" + Environment.NewLine;

			try
			{
				GetConfigNamingContext();

				// The display specifiers are created before the context menus are edited and
				// before the schema classes are changed; each step logs its own directory errors
				// and lets the sequence continue.
				InstallhpqRoleDisplay();
				InstallhpqTargetDisplay();
				InstallContextMenus();
				BindAuxClasses();

				resultsBox.Text += "<DONE.>" + Environment.NewLine;
			}
			catch (Exception e)
			{
				resultsBox.Text += "<ERROR: " + e.Message + ">" + Environment.NewLine;
			}

		}

		/// <summary>
		/// Returns at once; the work runs on a new thread, and completion is visible only as
		/// "&lt;DONE.&gt;" or a final error line in resultsBox.
		/// </summary>
		public void Install()
		{
			System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(InstallThread));
			thread.Start();
		}
	}
}
