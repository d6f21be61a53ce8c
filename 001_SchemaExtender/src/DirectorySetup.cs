/*
 * Keeps the directory kind, server, port, SSL choice and login that the schema update uses. The
 * constructor fills the controls from the SchemaExtender key under HKEY_LOCAL_MACHINE, and
 * LatchSettings writes them back there as strings. The password is never written. With no saved
 * key, the designer defaults stand: Active Directory, an empty server, port 389 and no SSL.
 */
using System;
using System.Windows.Forms;

namespace SchemaExtender
{
	/// <summary>
	/// The directory to extend and the login to do it with. LatchSettings keeps all but the
	/// password in the registry, and the page reads them back when it is made.
	/// </summary>
	public class DirectorySetup : UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.GroupBox directoryGroup;
		private System.Windows.Forms.RadioButton adButton;
		public System.Windows.Forms.RadioButton edButton;
		private System.Windows.Forms.GroupBox serverGroup;
		private System.Windows.Forms.Label serverLabel;
		public System.Windows.Forms.TextBox serverName;
		private System.Windows.Forms.Label portLabel;
		public System.Windows.Forms.TextBox port;
		public System.Windows.Forms.CheckBox useSSL;
		private System.Windows.Forms.GroupBox loginGroup;
		private System.Windows.Forms.Label loginLabel;
		public System.Windows.Forms.TextBox loginName;
		private System.Windows.Forms.Label passwordLabel;
		public System.Windows.Forms.TextBox password;

		public DirectorySetup()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			try
			{
				Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey hklmSubKey = hklm.OpenSubKey("Software\\MellaDor\\SchemaExtender");
				// A missing key means nothing has been saved yet, so the defaults stay.
				if (hklmSubKey != null)
				{
					// Any missing value throws here, and the empty catch keeps the defaults.
					edButton.Checked = (hklmSubKey.GetValue("directory").ToString() == "eDirectory");
					adButton.Checked = !edButton.Checked;
					// Values are read in order, so if "port" is missing, the directory and server
					// already read are kept while the port stays 389.
					serverName.Text = hklmSubKey.GetValue("serverName").ToString();
					port.Text = hklmSubKey.GetValue("port").ToString();
					// Only "true" turns SSL on, which matches what LatchSettings writes.
					useSSL.Checked = (hklmSubKey.GetValue("useSSL").ToString() == "true");
					loginName.Text = hklmSubKey.GetValue("loginName").ToString();
				}
			}
			catch{}
		}

		public void LatchSettings()
		{
			try
			{
				Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
				// CreateSubKey also opens keys that already exist. A refused write is caught below
				// and the settings are simply not kept, while other exceptions still reach the
				// caller.
				Microsoft.Win32.RegistryKey hklmSoftware = hklm.OpenSubKey("Software", true);
				Microsoft.Win32.RegistryKey hklmSKH = hklmSoftware.CreateSubKey("MellaDor");
				Microsoft.Win32.RegistryKey hklmSKHS = hklmSKH.CreateSubKey("SchemaExtender");
				// These strings are the ones the constructor compares against.
				hklmSKHS.SetValue("directory", edButton.Checked ? "eDirectory" : "Active Directory");
				hklmSKHS.SetValue("serverName", serverName.Text);
				hklmSKHS.SetValue("port", port.Text);
				hklmSKHS.SetValue("useSSL", useSSL.Checked ? "true" : "false");
				hklmSKHS.SetValue("loginName", loginName.Text);
				hklmSKHS.Close();
				hklmSKH.Close();
				hklmSoftware.Close();
			}
			catch(UnauthorizedAccessException)
			{
			}
			catch(System.Security.SecurityException)
			{
			}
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
			this.directoryGroup = new System.Windows.Forms.GroupBox();
			this.adButton = new System.Windows.Forms.RadioButton();
			this.edButton = new System.Windows.Forms.RadioButton();
			this.serverGroup = new System.Windows.Forms.GroupBox();
			this.serverLabel = new System.Windows.Forms.Label();
			this.serverName = new System.Windows.Forms.TextBox();
			this.portLabel = new System.Windows.Forms.Label();
			this.port = new System.Windows.Forms.TextBox();
			this.useSSL = new System.Windows.Forms.CheckBox();
			this.loginGroup = new System.Windows.Forms.GroupBox();
			this.loginLabel = new System.Windows.Forms.Label();
			this.loginName = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.password = new System.Windows.Forms.TextBox();
			this.directoryGroup.SuspendLayout();
			this.serverGroup.SuspendLayout();
			this.loginGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// directoryGroup
			// 
			this.directoryGroup.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.edButton,
																						 this.adButton});
			this.directoryGroup.Location = new System.Drawing.Point(8, 8);
			this.directoryGroup.Name = "directoryGroup";
			this.directoryGroup.Size = new System.Drawing.Size(568, 80);
			this.directoryGroup.TabIndex = 0;
			this.directoryGroup.TabStop = false;
			this.directoryGroup.Text = "Directory";
			// 
			// adButton
			// 
			this.adButton.Checked = true;
			this.adButton.Location = new System.Drawing.Point(16, 20);
			this.adButton.Name = "adButton";
			this.adButton.Size = new System.Drawing.Size(536, 24);
			this.adButton.TabIndex = 0;
			this.adButton.TabStop = true;
			this.adButton.Text = "Active Directory";
			// 
			// edButton
			// 
			this.edButton.Location = new System.Drawing.Point(16, 48);
			this.edButton.Name = "edButton";
			this.edButton.Size = new System.Drawing.Size(536, 24);
			this.edButton.TabIndex = 1;
			this.edButton.Text = "eDirectory (or another LDAP v3 directory)";
			// 
			// serverGroup
			// 
			this.serverGroup.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.useSSL,
																					  this.port,
																					  this.portLabel,
																					  this.serverName,
																					  this.serverLabel});
			this.serverGroup.Location = new System.Drawing.Point(8, 96);
			this.serverGroup.Name = "serverGroup";
			this.serverGroup.Size = new System.Drawing.Size(568, 104);
			this.serverGroup.TabIndex = 1;
			this.serverGroup.TabStop = false;
			this.serverGroup.Text = "Server";
			// 
			// serverLabel
			// 
			this.serverLabel.Location = new System.Drawing.Point(16, 24);
			this.serverLabel.Name = "serverLabel";
			this.serverLabel.Size = new System.Drawing.Size(120, 20);
			this.serverLabel.TabIndex = 0;
			this.serverLabel.Text = "Name or address";
			// 
			// serverName
			// 
			this.serverName.Location = new System.Drawing.Point(144, 24);
			this.serverName.Name = "serverName";
			this.serverName.Size = new System.Drawing.Size(408, 20);
			this.serverName.TabIndex = 1;
			this.serverName.Text = "";
			// 
			// portLabel
			// 
			this.portLabel.Location = new System.Drawing.Point(16, 48);
			this.portLabel.Name = "portLabel";
			this.portLabel.Size = new System.Drawing.Size(120, 20);
			this.portLabel.TabIndex = 2;
			this.portLabel.Text = "Port";
			// 
			// port
			// 
			this.port.Location = new System.Drawing.Point(144, 48);
			this.port.Name = "port";
			this.port.Size = new System.Drawing.Size(80, 20);
			this.port.TabIndex = 3;
			this.port.Text = "389";
			// 
			// useSSL
			// 
			this.useSSL.Location = new System.Drawing.Point(144, 72);
			this.useSSL.Name = "useSSL";
			this.useSSL.Size = new System.Drawing.Size(200, 24);
			this.useSSL.TabIndex = 4;
			this.useSSL.Text = "Use SSL";
			// 
			// loginGroup
			// 
			this.loginGroup.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.password,
																					 this.passwordLabel,
																					 this.loginName,
																					 this.loginLabel});
			this.loginGroup.Location = new System.Drawing.Point(8, 208);
			this.loginGroup.Name = "loginGroup";
			this.loginGroup.Size = new System.Drawing.Size(568, 80);
			this.loginGroup.TabIndex = 2;
			this.loginGroup.TabStop = false;
			this.loginGroup.Text = "Login";
			// 
			// loginLabel
			// 
			this.loginLabel.Location = new System.Drawing.Point(16, 24);
			this.loginLabel.Name = "loginLabel";
			this.loginLabel.Size = new System.Drawing.Size(120, 20);
			this.loginLabel.TabIndex = 0;
			this.loginLabel.Text = "Login name";
			// 
			// loginName
			// 
			this.loginName.Location = new System.Drawing.Point(144, 24);
			this.loginName.Name = "loginName";
			this.loginName.Size = new System.Drawing.Size(408, 20);
			this.loginName.TabIndex = 1;
			this.loginName.Text = "";
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(16, 48);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(120, 20);
			this.passwordLabel.TabIndex = 2;
			this.passwordLabel.Text = "Password";
			// 
			// password
			// 
			this.password.Location = new System.Drawing.Point(144, 48);
			this.password.Name = "password";
			this.password.PasswordChar = '*';
			this.password.Size = new System.Drawing.Size(408, 20);
			this.password.TabIndex = 3;
			this.password.Text = "";
			// 
			// DirectorySetup
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.loginGroup,
																		  this.serverGroup,
																		  this.directoryGroup});
			this.Name = "DirectorySetup";
			this.Size = new System.Drawing.Size(584, 320);
			this.directoryGroup.ResumeLayout(false);
			this.serverGroup.ResumeLayout(false);
			this.loginGroup.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Same title and description properties as the other pages, each returning fixed text.
		/// </summary>
		public string title
		{
			get
			{
				return ("Directory Setup");
			}
		}
		public string description
		{
			get
			{
				return ("Give the directory to extend and a login that may change its schema.");
			}
		}
	}
}
