using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.DirectoryServices;

namespace OBVOVIK
{
	/// <summary>
	/// For directory-less configuration
	/// </summary>
	public class SimpleChange : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label statusBar;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button configureButton;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button nextButton;
		public System.Windows.Forms.ListView setupRIBList;
		private System.Windows.Forms.ColumnHeader addressColumn;
		private System.Windows.Forms.ColumnHeader nameColumn;
		private System.Windows.Forms.ColumnHeader mpColumn;
		private string dirAddress;
		private string dirPort;
		private string dirLoginName;
		private System.Windows.Forms.HelpProvider helpProviderDir;
		private System.Windows.Forms.ColumnHeader resultsColumn;
		private string dirPassword;
		private string ribPassword;
		private GroupSetting[] gs;
		private bool lclAcct = false;
		private bool dirAcct = false;
		private bool schemaless = false; 
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public SimpleChange(ref System.Windows.Forms.Button backButton, ref System.Windows.Forms.Button nextButton)
		{
			this.nextButton = nextButton;
			this.backButton = backButton;
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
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
			this.configureButton = new System.Windows.Forms.Button();
			this.statusBar = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.setupRIBList = new System.Windows.Forms.ListView();
			this.addressColumn = new System.Windows.Forms.ColumnHeader();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.mpColumn = new System.Windows.Forms.ColumnHeader();
			this.resultsColumn = new System.Windows.Forms.ColumnHeader();
			this.helpProviderDir = new System.Windows.Forms.HelpProvider();
			this.SuspendLayout();
			// 
			// configureButton
			// 
			this.configureButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.World, ((System.Byte)(0)));
			this.helpProviderDir.SetHelpString(this.configureButton, "When this button is pressed, this utility will attempt to configure all of the ma"
				 + "nagement processors in the above list box with the settings on this page.");
			this.configureButton.Location = new System.Drawing.Point(464, 368);
			this.configureButton.Name = "configureButton";
			this.helpProviderDir.SetShowHelp(this.configureButton, true);
			this.configureButton.Size = new System.Drawing.Size(112, 23);
			this.configureButton.TabIndex = 47;
			this.configureButton.Text = "Configure";
			this.configureButton.Click += new System.EventHandler(this.configureButton_Click);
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
			this.progressBar.Location = new System.Drawing.Point(8, 400);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(568, 8);
			this.progressBar.TabIndex = 61;
			// 
			// setupRIBList
			// 
			this.setupRIBList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.addressColumn,
																						   this.nameColumn,
																						   this.mpColumn,
																						   this.resultsColumn});
			this.setupRIBList.FullRowSelect = true;
			this.setupRIBList.GridLines = true;
			this.setupRIBList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.setupRIBList.Location = new System.Drawing.Point(8, 8);
			this.setupRIBList.MultiSelect = false;
			this.setupRIBList.Name = "setupRIBList";
			this.setupRIBList.Size = new System.Drawing.Size(568, 352);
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
			// resultsColumn
			// 
			this.resultsColumn.Text = "Results";
			this.resultsColumn.Width = 278;
			// 
			// SimpleChange
			// 
			this.Controls.Add(this.setupRIBList);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.configureButton);
			this.Name = "SimpleChange";
			this.Size = new System.Drawing.Size(584, 448);
			this.ResumeLayout(false);

		}
		#endregion

		#region Configure Management Processor
		/// <summary>
		/// Executes a set of remote procedures to configure the management processor.
		/// Only able to call this asynchronously without blocking; the page's controls are
		/// changed through Invoke, on the page's own thread.
		/// </summary>
		private void Configure()
		{
			try
			{
				//Confirm distinguished names are not blank
				bool dnscheck = true;
				Invoke(new MethodInvoker(delegate { backButton.Enabled = false; }));
					
				foreach( ListViewItem rib in setupRIBList.Items )
				{
					// Column 3 is the Results column here but is also read as the distinguished
					// name. The blank check only blocks the run when directory accounts are
					// enabled with a schema.
					if( rib.SubItems[0].Text.Length == 0 || rib.SubItems[3].Text.Length == 0 )
					{
						dnscheck = false;
					}
				}
				// When there are no directory accounts, or the setup is schemaless, blank names
				// are allowed and the rows are configured anyway.
				if( false == dnscheck && this.dirAcct && !this.schemaless )
				{
					Invoke(new MethodInvoker(delegate { MessageBox.Show( this, "Distinguished names cannot be blank. Please re-run the \"Configure Directory\" step.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error ); }));
					return;
				}
				
				//Run configuration
				Invoke(new MethodInvoker(delegate {
					progressBar.Step = 1;
					// One step per row, so the bar is full after the last row whether it succeeded or
					// failed. It starts again from empty on every run.
					progressBar.Maximum = this.setupRIBList.Items.Count;
					progressBar.Value = 0;
				}));

				foreach( ListViewItem rib in setupRIBList.Items )
				{
					try 
					{
						string address = rib.SubItems[0].Text;
						string objectDN = rib.SubItems[3].Text;
						// Columns 4 and 5 are read by index but are beyond the four declared
						// columns. The caller must supply them.
						string initialUser = rib.SubItems[4].Text;
						string initialPassword = rib.SubItems[5].Text;

						Trace.WriteLine(address + ": Configuring with "+ objectDN + ".");
						Invoke(new MethodInvoker(delegate { statusBar.Text = "Configuring " + address + "."; }));

						RemoteXML remote = new RemoteXML(address, initialUser, initialPassword, this.lclAcct, this.dirAcct, this.schemaless, this.dirAddress, this.dirPort, 
								objectDN, ribPassword, "", "", "", ref this.statusBar, ref this.progressBar, this.gs);
						try
						{
							remote.WriteDirectorySettings();
							// This overwrites column 3, the same cell that was read as the
							// distinguished name above, so a second run on the same rows passes
							// the result text as the name.
							Invoke(new MethodInvoker(delegate { rib.SubItems[3].Text = "Configured."; }));
						}
						finally
						{
							remote.Dispose();
						}
					}
					catch( Exception e )
					{
						Invoke(new MethodInvoker(delegate {
							statusBar.Text = rib.SubItems[0].Text + ": " + e.Message;
							Trace.WriteLine(statusBar.Text);
							// The cell keeps the exception message too, since the status bar shows
							// "Done" once the run ends.
							rib.SubItems[3].Text = "ERROR: " + e.Message;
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
			//Disable Configure button when clicked
			this.configureButton.Enabled = false;
			// Configure runs off the UI thread. The button is re-enabled only in Configure's
			// finally.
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
			progressBar.Value = 0;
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
				return "Set up Management Processors";
			}
		}
		/// <summary>
		/// Description of this page.
		/// </summary>
		public string description
		{
			get
			{
				return "On this page the management processors will be configured.";
			}
		}
		#endregion
	}
}
