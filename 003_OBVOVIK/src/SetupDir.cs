/*
 * A wizard page that points each management processor listed in setupRIBList at a directory server
 * over LDAP. Before a run, the host passes in the directory address, credentials, flags and group
 * settings through Settings. The three user context boxes are filled from the registry at
 * construction, by the Browse dialogs, or by hand. Pressing Configure saves the contexts and then
 * runs Configure on a new thread. That thread checks every row, builds one RemoteXML per row and
 * writes "Configured." or the error into the Results column. Back and Configure are disabled
 * during the run and enabled again when it ends.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.DirectoryServices;
using Microsoft.Win32;

namespace OBVOVIK
{
	/// <summary>
	/// Summary description for SetupDir.
	/// </summary>
	public class SetupDir : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Label statusBar;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.TextBox context3;
		private System.Windows.Forms.TextBox context2;
		private System.Windows.Forms.TextBox context1;
		private System.Windows.Forms.Button configureButton;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button nextButton;
		/// <summary>
		/// Nothing in this class adds rows, so they must be filled elsewhere. Rows are read by
		/// index: 0 is the address, 3 the distinguished name, 4 the result, and 5 and 6 the initial
		/// user and password. Indexes 5 and 6 lie beyond the five headers, so a ListView does not
		/// display them.
		/// </summary>
		public System.Windows.Forms.ListView setupRIBList;
		private System.Windows.Forms.ColumnHeader addressColumn;
		private System.Windows.Forms.ColumnHeader nameColumn;
		private System.Windows.Forms.ColumnHeader mpColumn;
		private System.Windows.Forms.ColumnHeader dnColumn;
		private System.Windows.Forms.Button browseButtonContext1;
		private System.Windows.Forms.Button browseButtonContext2;
		private System.Windows.Forms.Button browseButtonContext3;
		/// <summary>
		/// Set only by Settings and read by Configure and the Browse handlers, so Settings must run
		/// first.
		/// </summary>
		private string dirAddress;
		private string dirPort;
		private string dirLoginName;
		private System.Windows.Forms.HelpProvider helpProviderDir;
		private System.Windows.Forms.ColumnHeader resultsColumn;
		private string dirPassword;
		private string ribPassword;
		/// <summary>
		/// Handed unchanged to every RemoteXML the run creates.
		/// </summary>
		private GroupSetting[] gs;
		private bool lclAcct = false;
		private bool dirAcct = false;
		private bool schemaless = false;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The Back and Next buttons belong to the hosting wizard and are only referenced here, so
		/// Configure can disable the host's Back button during a run.
		/// </summary>
		public SetupDir(ref System.Windows.Forms.Button backButton, ref System.Windows.Forms.Button nextButton)
		{
			this.nextButton = nextButton;
			this.backButton = backButton;
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			// Open up the last time data was used from the registry
			try
			{
				// If the key is missing, all three boxes stay empty. A missing value makes
				// ToString throw, and the empty catch swallows it, so boxes already filled keep
				// their text. For example, with context2 absent, context1 is filled while context2
				// and context3 stay blank.
				RegistryKey local = Registry.LocalMachine;
				RegistryKey baseKey = local.OpenSubKey(@"Software\MellaDor\MPScanner");
				if( null != baseKey )
				{
					context1.Text = baseKey.GetValue("context1").ToString();
					context2.Text = baseKey.GetValue("context2").ToString();
					context3.Text = baseKey.GetValue("context3").ToString();
				}
			}
			catch{}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.context3 = new System.Windows.Forms.TextBox();
			this.context2 = new System.Windows.Forms.TextBox();
			this.context1 = new System.Windows.Forms.TextBox();
			this.configureButton = new System.Windows.Forms.Button();
			this.label18 = new System.Windows.Forms.Label();
			this.label19 = new System.Windows.Forms.Label();
			this.label20 = new System.Windows.Forms.Label();
			this.statusBar = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.setupRIBList = new System.Windows.Forms.ListView();
			this.addressColumn = new System.Windows.Forms.ColumnHeader();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.mpColumn = new System.Windows.Forms.ColumnHeader();
			this.dnColumn = new System.Windows.Forms.ColumnHeader();
			this.resultsColumn = new System.Windows.Forms.ColumnHeader();
			this.browseButtonContext1 = new System.Windows.Forms.Button();
			this.browseButtonContext2 = new System.Windows.Forms.Button();
			this.browseButtonContext3 = new System.Windows.Forms.Button();
			this.helpProviderDir = new System.Windows.Forms.HelpProvider();
			this.SuspendLayout();
			// 
			// context3
			// 
			this.helpProviderDir.SetHelpString(this.context3, "The management processor will append this to whatever the user types in as a login"
				 + " name to create a full distinguished name.");
			this.context3.Location = new System.Drawing.Point(128, 328);
			this.context3.Name = "context3";
			this.helpProviderDir.SetShowHelp(this.context3, true);
			this.context3.Size = new System.Drawing.Size(384, 20);
			this.context3.TabIndex = 56;
			this.context3.Text = "";
			// 
			// context2
			// 
			this.helpProviderDir.SetHelpString(this.context2, "The management processor will append this to whatever the user types in as a login"
				 + " name to create a full distinguished name.");
			this.context2.Location = new System.Drawing.Point(128, 304);
			this.context2.Name = "context2";
			this.helpProviderDir.SetShowHelp(this.context2, true);
			this.context2.Size = new System.Drawing.Size(384, 20);
			this.context2.TabIndex = 55;
			this.context2.Text = "";
			// 
			// context1
			// 
			this.helpProviderDir.SetHelpString(this.context1, "The management processor will append this to whatever the user types in as a login"
				 + " name to create a full distinguished name.");
			this.context1.Location = new System.Drawing.Point(128, 280);
			this.context1.Name = "context1";
			this.helpProviderDir.SetShowHelp(this.context1, true);
			this.context1.Size = new System.Drawing.Size(384, 20);
			this.context1.TabIndex = 54;
			this.context1.Text = "";
			// 
			// configureButton
			// 
			this.configureButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.World, ((System.Byte)(0)));
			this.helpProviderDir.SetHelpString(this.configureButton, "When this button is pressed, this utility will attempt to configure all of the ma"
				 + "nagement processors in the above list box with the settings on this page.");
			this.configureButton.Location = new System.Drawing.Point(464, 360);
			this.configureButton.Name = "configureButton";
			this.helpProviderDir.SetShowHelp(this.configureButton, true);
			this.configureButton.Size = new System.Drawing.Size(112, 23);
			this.configureButton.TabIndex = 47;
			this.configureButton.Text = "Configure";
			this.configureButton.Click += new System.EventHandler(this.configureButton_Click);
			// 
			// label18
			// 
			this.label18.Location = new System.Drawing.Point(16, 280);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(88, 23);
			this.label18.TabIndex = 43;
			this.label18.Text = "User Context 1";
			// 
			// label19
			// 
			this.label19.Location = new System.Drawing.Point(16, 304);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(88, 23);
			this.label19.TabIndex = 44;
			this.label19.Text = "User Context 2";
			// 
			// label20
			// 
			this.label20.Location = new System.Drawing.Point(16, 328);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(88, 23);
			this.label20.TabIndex = 45;
			this.label20.Text = "User Context 3";
			// 
			// statusBar
			// 
			this.statusBar.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.statusBar.Location = new System.Drawing.Point(8, 408);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(568, 32);
			this.statusBar.TabIndex = 60;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 392);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(568, 16);
			this.progressBar.TabIndex = 61;
			// 
			// setupRIBList
			// 
			this.setupRIBList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.addressColumn,
																						   this.nameColumn,
																						   this.mpColumn,
																						   this.dnColumn,
																						   this.resultsColumn});
			this.setupRIBList.FullRowSelect = true;
			this.setupRIBList.GridLines = true;
			this.setupRIBList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.setupRIBList.Location = new System.Drawing.Point(8, 8);
			this.setupRIBList.MultiSelect = false;
			this.setupRIBList.Name = "setupRIBList";
			this.setupRIBList.Size = new System.Drawing.Size(568, 264);
			this.setupRIBList.TabIndex = 62;
			this.setupRIBList.View = System.Windows.Forms.View.Details;
			// 
			// addressColumn
			// 
			this.addressColumn.Text = "Network Address";
			this.addressColumn.Width = 100;
			// 
			// nameColumn
			// 
			this.nameColumn.Text = "Name";
			this.nameColumn.Width = 90;
			// 
			// mpColumn
			// 
			this.mpColumn.Text = "Mgmt Processor";
			this.mpColumn.Width = 90;
			// 
			// dnColumn
			// 
			this.dnColumn.Text = "Distinguished Name";
			this.dnColumn.Width = 180;
			// 
			// resultsColumn
			// 
			this.resultsColumn.Text = "Results";
			this.resultsColumn.Width = 100;
			// 
			// browseButtonContext1
			// 
			this.helpProviderDir.SetHelpString(this.browseButtonContext1, "A dialog box will be displayed allowing navigation to the container which has th"
				 + "e user accounts of those who will be allowed access to these management process"
				 + "ors. If access is denied, verify that the directory login information on the "
				 + "previous page is correct.");
			this.browseButtonContext1.Location = new System.Drawing.Point(520, 280);
			this.browseButtonContext1.Name = "browseButtonContext1";
			this.helpProviderDir.SetShowHelp(this.browseButtonContext1, true);
			this.browseButtonContext1.Size = new System.Drawing.Size(56, 23);
			this.browseButtonContext1.TabIndex = 63;
			this.browseButtonContext1.Text = "Browse";
			this.browseButtonContext1.Click += new System.EventHandler(this.browseButtonContext1_Click);
			// 
			// browseButtonContext2
			// 
			this.helpProviderDir.SetHelpString(this.browseButtonContext2, "A dialog box will be displayed allowing navigation to the container which has th"
				 + "e user accounts of those who will be allowed access to these management process"
				 + "ors. If access is denied, verify that the directory login information on the "
				 + "previous page is correct.");
			this.browseButtonContext2.Location = new System.Drawing.Point(520, 304);
			this.browseButtonContext2.Name = "browseButtonContext2";
			this.helpProviderDir.SetShowHelp(this.browseButtonContext2, true);
			this.browseButtonContext2.Size = new System.Drawing.Size(56, 23);
			this.browseButtonContext2.TabIndex = 64;
			this.browseButtonContext2.Text = "Browse";
			this.browseButtonContext2.Click += new System.EventHandler(this.browseButtonContext2_Click);
			// 
			// browseButtonContext3
			// 
			this.helpProviderDir.SetHelpString(this.browseButtonContext3, "A dialog box will be displayed allowing navigation to the container which has th"
				 + "e user accounts of those who will be allowed access to these management process"
				 + "ors. If access is denied, verify that the directory login information on the "
				 + "previous page is correct.");
			this.browseButtonContext3.Location = new System.Drawing.Point(520, 328);
			this.browseButtonContext3.Name = "browseButtonContext3";
			this.helpProviderDir.SetShowHelp(this.browseButtonContext3, true);
			this.browseButtonContext3.Size = new System.Drawing.Size(56, 23);
			this.browseButtonContext3.TabIndex = 65;
			this.browseButtonContext3.Text = "Browse";
			this.browseButtonContext3.Click += new System.EventHandler(this.browseButtonContext3_Click);
			// 
			// SetupDir
			// 
			this.Controls.Add(this.browseButtonContext3);
			this.Controls.Add(this.browseButtonContext2);
			this.Controls.Add(this.browseButtonContext1);
			this.Controls.Add(this.setupRIBList);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.configureButton);
			this.Controls.Add(this.label18);
			this.Controls.Add(this.context3);
			this.Controls.Add(this.context2);
			this.Controls.Add(this.label20);
			this.Controls.Add(this.label19);
			this.Controls.Add(this.context1);
			this.Name = "SetupDir";
			this.Size = new System.Drawing.Size(584, 448);
			this.ResumeLayout(false);

		}
		#endregion

		#region Configure Management Processor
		/// <summary>
		/// Writes the Registry entries to restore the user contexts
		/// the next time this utility is ran.
		/// </summary>
		private void LatchSettings()
		{
			// Saves the three boxes exactly as typed, empty strings included, so the constructor
			// restores them on the next start.
			try
			{
				RegistryKey local = Registry.LocalMachine;
				// Opening Software for write under HKLM needs admin rights. Without them this
				// throws UnauthorizedAccessException or SecurityException, which is swallowed, so
				// the contexts are simply not saved.
				RegistryKey baseKey = local.OpenSubKey(@"Software", true);
				// CreateSubKey opens the key if it already exists and creates it otherwise, so
				// repeated runs overwrite the same three values.
				RegistryKey companyKey = baseKey.CreateSubKey("MellaDor");
				RegistryKey appKey = companyKey.CreateSubKey("MPScanner");
				appKey.SetValue("context1", context1.Text);
				appKey.SetValue("context2", context2.Text);
				appKey.SetValue("context3", context3.Text);
				appKey.Close();
				companyKey.Close();
				baseKey.Close();
			}
			catch (System.UnauthorizedAccessException)
			{
				// Do nothing. Caller may not have rights.
			}
			catch (System.Security.SecurityException)
			{
				// Likewise.
			}
		}
		/// <summary>
		/// Executes a set of remote procedures to configure the management processor.
		/// Only able to call this asynchronously without blocking.
		/// </summary>
		private void Configure()
		{

			// Runs on a worker thread, so the page's controls are changed through Invoke, on the
			// page's own thread. The outer finally re-enables Configure and Back on every exit,
			// including the early return after a blank name.
			try
			{
				//Confirm distinguished names are not blank
				bool dnscheck = true;
				// The click handler has already disabled Configure, and this disables Back, so
				// neither can be used until the outer finally runs.
				Invoke(new MethodInvoker(delegate { backButton.Enabled = false; }));

				// A single row with a blank address or name stops the whole run before any
				// processor is contacted.
				foreach( ListViewItem rib in setupRIBList.Items )
				{
					if( rib.SubItems[0].Text.Length == 0 || rib.SubItems[3].Text.Length == 0 )
					{
						dnscheck = false;
					}
				}
				if( false == dnscheck )
				{
					Invoke(new MethodInvoker(delegate { MessageBox.Show( this, "Distinguished names cannot be blank. Please re-run the \"Configure Directory\" step.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error ); }));
					return;
				}
				
				//Run configuration
				Invoke(new MethodInvoker(delegate {
					progressBar.Step = 1;
					// Maximum equals the row count and Step is 1, so the bar fills exactly once each
					// row has been tried. For example, 4 rows give 4 steps of 25%. Every run starts
					// from an empty bar.
					progressBar.Maximum = this.setupRIBList.Items.Count;
					progressBar.Value = 0;
				}));

				foreach( ListViewItem rib in setupRIBList.Items )
				{
					try 
					{
						// These column indexes must match the order in which the list's rows are
						// built.
						string address = rib.SubItems[0].Text;
						string objectDN = rib.SubItems[3].Text;
						string initialUser = rib.SubItems[5].Text;
						string initialPassword = rib.SubItems[6].Text;

						Trace.WriteLine( address + ": Configuring with " + objectDN + "." );
						Invoke(new MethodInvoker(delegate { statusBar.Text = "Configuring " + address + "."; }));

						// The contexts are read through Invoke once per row, so an edit made
						// during the run affects only the rows after it.
						string[] contexts = (string[])Invoke(new Func<string[]>(() => new string[] { context1.Text, context2.Text, context3.Text }));
						// Combines this row's address, initial login and name with the page-wide
						// values given to Settings.
						RemoteXML remote = new RemoteXML(address, initialUser, initialPassword, this.lclAcct, this.dirAcct, this.schemaless, this.dirAddress, this.dirPort, 
																						objectDN, ribPassword, contexts[0], contexts[1], contexts[2], ref this.statusBar, ref this.progressBar, this.gs);
						try
						{
							// If this throws, the inner finally still disposes the connection, and
							// the outer catch records the error for this row.
							remote.WriteDirectorySettings();
							Invoke(new MethodInvoker(delegate { rib.SubItems[4].Text = "Configured."; }));
						}
						finally
						{
							remote.Dispose();
						}
					}
					catch( Exception e )
					{
						// The failure is recorded in the status bar, the trace and the Results
						// cell, and the loop goes on, so one unreachable processor does not stop
						// the others.
						Invoke(new MethodInvoker(delegate {
							statusBar.Text = rib.SubItems[0].Text + ": " + e.Message;
							Trace.WriteLine( statusBar.Text );
							rib.SubItems[4].Text = "ERROR: " + e.Message;
						}));
					}
					finally
					{
						Invoke(new MethodInvoker(delegate { progressBar.PerformStep(); }));
					}
				}
			}
			finally
			{
				// "Done" replaces any last error shown in the status bar, while each row's outcome
				// stays in its Results cell.
				Invoke(new MethodInvoker(delegate {
					statusBar.Text = "Done";
					this.configureButton.Enabled = true;
					backButton.Enabled = true;
				}));
			}
		}
		/// <summary>
		/// Called when configureButton is pressed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The e.</param>
		private void configureButton_Click(object sender, System.EventArgs e)
		{
			// Runs on the page's thread before the worker starts, so the contexts are saved even
			// if every processor later fails.
			LatchSettings();

			//Disable Configure button when clicked
			this.configureButton.Enabled = false;
			// A new thread is not a background thread unless it is marked as one, so the process
			// stays alive until the run finishes even if the window closes.
			Thread configureThread = new Thread(new ThreadStart(this.Configure));
			
			configureThread.Start();
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Used to give required settings.
		/// </summary>
		/// <param name="dirAddress">The address of the directory.</param>
		/// <param name="dirPort">The port the directory accepts.</param>
		/// <param name="dirLoginName">The login name to access the directory with.</param>
		/// <param name="dirPassword">The login password to access the directory with.</param>
		/// <param name="ribPassword">The password to set management processors to.</param>
		/// <param name="lclAcct">True if the management processor is allowed to use local accounts.</param>
		/// <param name="dirAcct">True if the management processor is allowed to use directory accounts.</param>
		/// <param name="schemaLess">True for no schema.</param>
		public void Settings( string dirAddress, string dirPort, string dirLoginName, string dirPassword,  string ribPassword, 
			bool lclAcct, bool dirAcct, bool schemaLess, GroupSetting[] gs )
		{
			this.dirAddress = dirAddress;
			this.dirPort = dirPort;
			this.dirLoginName = dirLoginName;
			this.dirPassword = dirPassword; 
			this.ribPassword = ribPassword;
			this.lclAcct = lclAcct;
			this.dirAcct = dirAcct;
			this.schemaless = schemaLess;
			this.gs = gs;
			// Clears a bar left full by an earlier run when the page is shown again.
			progressBar.Value = 0;

			// With no directory address there is nothing to browse, so all three Browse buttons
			// are disabled.
			if( dirAddress.Length > 0 ) //schema usage checked on previous page
			{
				browseButtonContext1.Enabled = true;
				browseButtonContext2.Enabled = true;
				browseButtonContext3.Enabled = true;
			}
			else
			{
				browseButtonContext1.Enabled = false;
				browseButtonContext2.Enabled = false;
				browseButtonContext3.Enabled = false;
			}
		}
		#endregion
		#region dialog button handlers
		private void browseButtonContext1_Click(object sender, System.EventArgs e)
		{
			// Update repaints the label at once, because the BrowseDir constructor runs on this
			// thread and no paint messages are handled until it returns.
			statusBar.Text = "Accessing directory. Please wait.";
			statusBar.Update();
			// The current box text is passed as the starting point, and CONTAINER restricts the
			// choice to containers.
			BrowseDir bd = new BrowseDir(dirAddress, dirLoginName, dirPassword, context1.Text, BrowseDir.TypeFilter.CONTAINER);
			// If the dialog is already disposed when its constructor returns, it is not shown and
			// context1 keeps its text.
			if( !bd.IsDisposed )
			{
				bd.ShowDialog();
				context1.Text = bd.Dn;
				bd.Dispose();
			}
			statusBar.Text = "";
		}

		private void browseButtonContext2_Click(object sender, System.EventArgs e)
		{
			statusBar.Text = "Accessing directory. Please wait.";
			statusBar.Update();
			BrowseDir bd = new BrowseDir(dirAddress, dirLoginName, dirPassword, context2.Text, BrowseDir.TypeFilter.CONTAINER);
			// Whatever Dn holds when the dialog closes replaces the box text, however the dialog
			// was closed.
			bd.ShowDialog();
			context2.Text = bd.Dn;
			bd.Dispose();
			statusBar.Text = "";
		}

		private void browseButtonContext3_Click(object sender, System.EventArgs e)
		{
			statusBar.Text = "Accessing directory. Please wait.";
			statusBar.Update();
			BrowseDir bd = new BrowseDir(dirAddress, dirLoginName, dirPassword, context3.Text, BrowseDir.TypeFilter.CONTAINER);
			// Mirrors the second handler, for the third context box.
			bd.ShowDialog();
			context3.Text = bd.Dn;
			bd.Dispose();
			statusBar.Text = "";
		}
		#endregion
		#region public properties
		/// <summary>
		/// Title of this page.
		/// </summary>
		public string title
		{
			get
			{
				// A fixed string, so the page reports the same title in every state.
				return "Set up Management Processors for Directories";
			}
		}
		/// <summary>
		/// Description of this page.
		/// </summary>
		public string description
		{
			get
			{
				// A fixed string, unaffected by Settings or by the outcome of a run.
				return "On this page the management processors will be configured to communicate with the directory via LDAP.";
			}
		}
		#endregion
	}
}
