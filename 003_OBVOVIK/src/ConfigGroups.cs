/*
 * Implements a settings page as a user control. It collects a directory server address, login and
 * password, plus six security group distinguished names, each with five privilege checkboxes. The
 * constructor pre-fills the fields from a registry key under HKLM\Software when that key exists,
 * and LatchSettings writes them back. The six Browse buttons open a BrowseDir dialog with the
 * current credentials and put the chosen group name into their tab's text box. The privileges use
 * two encodings: the registry holds a decimal bit mask per group, while the grs property hands
 * callers a comma list of positions 1 to 5.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.DirectoryServices;
using System.Security.Principal;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;
using Microsoft.Win32;

namespace OBVOVIK
{
	/// <summary>
	/// The six tabs share one layout; tab n uses textBoxDn n and adminBox n, rcBox n, powerBox n,
	/// mediaBox n and configBox n, which map to registry values groupDN n and groupPriv n and to
	/// grs element n-1.
	/// </summary>
	public class ConfigGroups : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox dirLoginName;
		private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox dirAddress;
        /// <summary>
        /// LatchSettings does not write the password and the constructor does not read it; it only
        /// reaches BrowseDir and the dirPasswd property.
        /// </summary>
        private System.Windows.Forms.TextBox dirPassword;
		private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.TabPage tabPage6;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.TextBox textBoxDn2;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.TextBox textBoxDn3;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.TextBox textBoxDn4;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.GroupBox groupBox11;
        private System.Windows.Forms.GroupBox groupBox12;
        private System.Windows.Forms.TextBox textBoxDn6;
        private System.Windows.Forms.GroupBox groupBox13;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox textBoxDn1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private OBVOVIK.SelectSchema sSchema;
        private System.Windows.Forms.CheckBox rcBox1;
        private System.Windows.Forms.CheckBox powerBox1;
        private System.Windows.Forms.CheckBox mediaBox1;
        private System.Windows.Forms.CheckBox configBox1;
        private System.Windows.Forms.CheckBox adminBox1;
        private System.Windows.Forms.CheckBox rcBox2;
        private System.Windows.Forms.CheckBox powerBox2;
        private System.Windows.Forms.CheckBox mediaBox2;
        private System.Windows.Forms.CheckBox configBox2;
        private System.Windows.Forms.CheckBox adminBox2;
        private System.Windows.Forms.CheckBox rcBox3;
        private System.Windows.Forms.CheckBox powerBox3;
        private System.Windows.Forms.CheckBox mediaBox3;
        private System.Windows.Forms.CheckBox configBox3;
        private System.Windows.Forms.CheckBox adminBox3;
        private System.Windows.Forms.CheckBox rcBox4;
        private System.Windows.Forms.CheckBox powerBox4;
        private System.Windows.Forms.CheckBox mediaBox4;
        private System.Windows.Forms.CheckBox configBox4;
        private System.Windows.Forms.CheckBox adminBox4;
        private System.Windows.Forms.CheckBox rcBox5;
        private System.Windows.Forms.CheckBox powerBox5;
        private System.Windows.Forms.CheckBox mediaBox5;
        private System.Windows.Forms.CheckBox configBox5;
        private System.Windows.Forms.CheckBox adminBox5;
        private System.Windows.Forms.CheckBox rcBox6;
        private System.Windows.Forms.CheckBox powerBox6;
        private System.Windows.Forms.CheckBox mediaBox6;
        private System.Windows.Forms.CheckBox configBox6;
        private System.Windows.Forms.CheckBox adminBox6;
        private System.Windows.Forms.Button browseButton6;
        private System.Windows.Forms.Button browseButton1;
        private System.Windows.Forms.Button browseButton2;
        private System.Windows.Forms.Button browseButton3;
        private System.Windows.Forms.Button browseButton4;
        private System.Windows.Forms.Button browseButton5;
        private System.Windows.Forms.TextBox textBoxDn5;
        private System.Collections.Queue queue;
        /// <summary>
        /// Set by Settings together with dirAccts.
        /// </summary>
        private bool lclAccts;
        /// <summary>
        /// Read-only line where the Browse handlers show progress text and exception messages.
        /// </summary>
        private System.Windows.Forms.TextBox statusBox;
        // True if user selected one or more directories in SelectServers window
		private bool dirAccts;

        // Store the privileges selected by the checkboxes in the registry
        // as a decimal bit mask
        void LatchPrivs(string keyName,
                        ref RegistryKey key,
                        ref CheckBox cbAdmin,
                        ref CheckBox cbRemcons,
                        ref CheckBox cbPower,
                        ref CheckBox cbMedia,
                        ref CheckBox cbConfig)
        {
            // Each checked box adds its own bit, so the result runs from 0 (nothing checked) to 31
            // (all checked); for example admin, power and config give 1 + 4 + 16 = 21, stored as
            // "21".
            uint privs = 0;
            if (cbAdmin.Checked) {
                privs |= 1u;
            }
            if (cbRemcons.Checked) {
                privs |= 2u;
            }
            if (cbPower.Checked) {
                privs |= 4u;
            }
            if (cbMedia.Checked) {
                privs |= 8u;
            }
            if (cbConfig.Checked) {
                privs |= 16u;
            }
    
            // The mask is stored as a decimal string rather than a number, which is why SetPrivs
            // reads it back with ToString and a base-10 parse.
            string sPrivs = System.Convert.ToString(privs);
            key.SetValue(keyName, sPrivs);
        }

        // Gets values from registry and sets checkboxes to match
        void SetPrivs(string keyName,
                      ref RegistryKey key,
                      ref CheckBox cbAdmin,
                      ref CheckBox cbRemcons,
                      ref CheckBox cbPower,
                      ref CheckBox cbMedia,
                      ref CheckBox cbConfig)
        {
            // A missing value makes GetValue return null, so ToString throws here; the exception
            // is left to the caller, which is the constructor's catch.
            string privStr =
                key.GetValue(keyName).ToString();

            // Text that is not decimal digits throws a FormatException, and a value too large for
            // a uint throws an OverflowException. Bits above 16 are ignored by the tests below;
            // for example "9" is 1 | 8 and checks only admin and media.
            uint privs = System.Convert.ToUInt32(privStr, 10);
    
            // Every box is cleared first, so a box the designer starts as checked (all of tab 1
            // and some of tab 2) is checked again only when its bit is set.
            cbAdmin.Checked = cbRemcons.Checked = cbPower.Checked = cbMedia.Checked = cbConfig.Checked = false;
            if ((privs & 1u) != 0) {
                cbAdmin.Checked = true;
            }
            if ((privs & 2u) != 0) {
                cbRemcons.Checked = true;
            }
            if ((privs & 4u) != 0) {
                cbPower.Checked = true;
            }
            if ((privs & 8u) != 0) {
                cbMedia.Checked = true;
            }
            if ((privs & 16u) != 0) {
                cbConfig.Checked = true;
            }
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run before the registry reads, because those reads write into
        /// the controls it creates. Both arguments are taken by ref but are only copied into
        /// fields.
        /// </summary>
        public ConfigGroups(ref System.Windows.Forms.Button nextButton,
                            ref SelectSchema sSchema)
        {
            InitializeComponent();
            this.nextButton = nextButton;
            this.sSchema = sSchema;
            queue = new System.Collections.Queue();

            // Initialize entries from registry if already there
            try {
                RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
                // The key is opened read-only. When it is absent the designer defaults stay: every
                // box on tab 1 is checked, and on tab 2 every box except admin and config.
                RegistryKey key = hklm.OpenSubKey("Software\\Hewlett-Packard\\MPScanner");

                if (key != null) {
                    // The values are read one after another inside a single try, so the first
                    // missing value stops the rest while keeping whatever was already loaded. If
                    // dirAddress is missing, nothing at all is filled in.
                    dirAddress.Text = key.GetValue("dirAddress").ToString();
                    dirLoginName.Text = key.GetValue("dirLoginName").ToString();

                    SetPrivs("groupPriv1", ref key,
                             ref adminBox1, ref rcBox1,
                             ref powerBox1, ref mediaBox1,
                             ref configBox1);
                    SetPrivs("groupPriv2", ref key,
                             ref adminBox2, ref rcBox2,
                             ref powerBox2, ref mediaBox2,
                             ref configBox2);
                    SetPrivs("groupPriv3", ref key,
                             ref adminBox3, ref rcBox3,
                             ref powerBox3, ref mediaBox3,
                             ref configBox3);
                    SetPrivs("groupPriv4", ref key,
                             ref adminBox4, ref rcBox4,
                             ref powerBox4, ref mediaBox4,
                             ref configBox4);
                    SetPrivs("groupPriv5", ref key,
                             ref adminBox5, ref rcBox5,
                             ref powerBox5, ref mediaBox5,
                             ref configBox5);
                    // Group values are read only after the first five privilege masks, so a missing
                    // mask also leaves all six names empty. The sixth mask comes last, so settings
                    // saved without it keep their names.
                    textBoxDn1.Text = key.GetValue("groupDN1").ToString();
                    textBoxDn2.Text = key.GetValue("groupDN2").ToString();
                    textBoxDn3.Text = key.GetValue("groupDN3").ToString();
                    textBoxDn4.Text = key.GetValue("groupDN4").ToString();
                    textBoxDn5.Text = key.GetValue("groupDN5").ToString();
                    textBoxDn6.Text = key.GetValue("groupDN6").ToString();
                    SetPrivs("groupPriv6", ref key,
                             ref adminBox6, ref rcBox6,
                             ref powerBox6, ref mediaBox6,
                             ref configBox6);
                    key.Close();
                }
            }
            catch {
                // This value will not be set unless this is an upgrade
            }
        }

        // Write out all fields in registry
        public void LatchSettings()
        {

            // Put settings in registry
            try {
                // Values are written in this order: names, then masks, then address and login. A
                // failure partway through keeps the values written before it.
                RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
                // Only an access or security failure is swallowed, leaving the settings unsaved
                // with no message; any other error goes to the caller.
                RegistryKey key = hklm.OpenSubKey("Software", true);
                // CreateSubKey opens the key if it exists and creates it if not, so repeated calls
                // overwrite the same values rather than failing.
                RegistryKey hpKey = key.CreateSubKey("Hewlett-Packard");
                RegistryKey thisKey = hpKey.CreateSubKey("MPScanner");

                thisKey.SetValue("groupDN1", textBoxDn1.Text);
                thisKey.SetValue("groupDN2", textBoxDn2.Text);
                thisKey.SetValue("groupDN3", textBoxDn3.Text);
                thisKey.SetValue("groupDN4", textBoxDn4.Text);
                thisKey.SetValue("groupDN5", textBoxDn5.Text);
                thisKey.SetValue("groupDN6", textBoxDn6.Text);

                LatchPrivs("groupPriv1", ref thisKey,
                           ref adminBox1, ref rcBox1,
                           ref powerBox1, ref mediaBox1,
                           ref configBox1);
                LatchPrivs("groupPriv2", ref thisKey,
                           ref adminBox2, ref rcBox2,
                           ref powerBox2, ref mediaBox2,
                           ref configBox2);
                LatchPrivs("groupPriv3", ref thisKey,
                           ref adminBox3, ref rcBox3,
                           ref powerBox3, ref mediaBox3,
                           ref configBox3);
                LatchPrivs("groupPriv4", ref thisKey,
                           ref adminBox4, ref rcBox4,
                           ref powerBox4, ref mediaBox4,
                           ref configBox4);
                LatchPrivs("groupPriv5", ref thisKey,
                           ref adminBox5, ref rcBox5,
                           ref powerBox5, ref mediaBox5,
                           ref configBox5);
                LatchPrivs("groupPriv6", ref thisKey,
                           ref adminBox6, ref rcBox6,
                           ref powerBox6, ref mediaBox6,
                           ref configBox6);

                // Address and login are written last but read first by the constructor, so a save
                // cut off before this point leaves no readable address and blocks all pre-filling
                // on the next start.
                thisKey.SetValue("dirAddress", dirAddress.Text);
                thisKey.SetValue("dirLoginName", dirLoginName.Text);

                thisKey.Close();
                hpKey.Close();
                key.Close();
            }
            catch (System.UnauthorizedAccessException) {
            }
            catch (System.Security.SecurityException) {
            }
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only a true disposing call releases the components container; the base class handles
			// the rest either way.
			if( disposing )
			{
				if (components != null) 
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
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.dirLoginName = new System.Windows.Forms.TextBox();
            this.dirAddress = new System.Windows.Forms.TextBox();
            this.dirPassword = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.browseButton1 = new System.Windows.Forms.Button();
            this.textBoxDn1 = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rcBox1 = new System.Windows.Forms.CheckBox();
            this.powerBox1 = new System.Windows.Forms.CheckBox();
            this.mediaBox1 = new System.Windows.Forms.CheckBox();
            this.configBox1 = new System.Windows.Forms.CheckBox();
            this.adminBox1 = new System.Windows.Forms.CheckBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.browseButton2 = new System.Windows.Forms.Button();
            this.textBoxDn2 = new System.Windows.Forms.TextBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.rcBox2 = new System.Windows.Forms.CheckBox();
            this.powerBox2 = new System.Windows.Forms.CheckBox();
            this.mediaBox2 = new System.Windows.Forms.CheckBox();
            this.configBox2 = new System.Windows.Forms.CheckBox();
            this.adminBox2 = new System.Windows.Forms.CheckBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.browseButton3 = new System.Windows.Forms.Button();
            this.textBoxDn3 = new System.Windows.Forms.TextBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.rcBox3 = new System.Windows.Forms.CheckBox();
            this.powerBox3 = new System.Windows.Forms.CheckBox();
            this.mediaBox3 = new System.Windows.Forms.CheckBox();
            this.configBox3 = new System.Windows.Forms.CheckBox();
            this.adminBox3 = new System.Windows.Forms.CheckBox();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.browseButton4 = new System.Windows.Forms.Button();
            this.textBoxDn4 = new System.Windows.Forms.TextBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.rcBox4 = new System.Windows.Forms.CheckBox();
            this.powerBox4 = new System.Windows.Forms.CheckBox();
            this.mediaBox4 = new System.Windows.Forms.CheckBox();
            this.configBox4 = new System.Windows.Forms.CheckBox();
            this.adminBox4 = new System.Windows.Forms.CheckBox();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.browseButton5 = new System.Windows.Forms.Button();
            this.textBoxDn5 = new System.Windows.Forms.TextBox();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.rcBox5 = new System.Windows.Forms.CheckBox();
            this.powerBox5 = new System.Windows.Forms.CheckBox();
            this.mediaBox5 = new System.Windows.Forms.CheckBox();
            this.configBox5 = new System.Windows.Forms.CheckBox();
            this.adminBox5 = new System.Windows.Forms.CheckBox();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.browseButton6 = new System.Windows.Forms.Button();
            this.textBoxDn6 = new System.Windows.Forms.TextBox();
            this.groupBox13 = new System.Windows.Forms.GroupBox();
            this.rcBox6 = new System.Windows.Forms.CheckBox();
            this.powerBox6 = new System.Windows.Forms.CheckBox();
            this.mediaBox6 = new System.Windows.Forms.CheckBox();
            this.configBox6 = new System.Windows.Forms.CheckBox();
            this.adminBox6 = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.statusBox = new System.Windows.Forms.TextBox();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.tabPage6.SuspendLayout();
            this.groupBox12.SuspendLayout();
            this.groupBox13.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dirLoginName
            // 
            this.helpProvider1.SetHelpString(this.dirLoginName, "This is the login name for an account in the directory. Follow the convention for " +
                    "the directory in use for this field.");
            this.dirLoginName.Location = new System.Drawing.Point(112, 48);
            this.dirLoginName.Name = "dirLoginName";
            this.helpProvider1.SetShowHelp(this.dirLoginName, true);
            this.dirLoginName.Size = new System.Drawing.Size(176, 20);
            this.dirLoginName.TabIndex = 40;
            this.dirLoginName.Text = "";
            // 
            // dirAddress
            // 
            this.helpProvider1.SetHelpString(this.dirAddress, "This is the DNS name or IP address of the directory server. If Active Directory, " +
                    "this may also be the domain name.");
            this.dirAddress.Location = new System.Drawing.Point(112, 24);
            this.dirAddress.Name = "dirAddress";
            this.helpProvider1.SetShowHelp(this.dirAddress, true);
            this.dirAddress.Size = new System.Drawing.Size(440, 20);
            this.dirAddress.TabIndex = 36;
            this.dirAddress.Text = "";
            // 
            // dirPassword
            // 
            this.helpProvider1.SetHelpString(this.dirPassword, "This is the password for an account in the directory.");
            this.dirPassword.Location = new System.Drawing.Point(384, 48);
            this.dirPassword.Name = "dirPassword";
            this.dirPassword.PasswordChar = '*';
            this.helpProvider1.SetShowHelp(this.dirPassword, true);
            this.dirPassword.Size = new System.Drawing.Size(168, 20);
            this.dirPassword.TabIndex = 41;
            this.dirPassword.Text = "";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Controls.Add(this.tabPage6);
            this.helpProvider1.SetHelpString(this.tabControl1, "This is the distinguished name of the security group for which the privileges belo" +
                    "w will be applied. Use the Browse button to find security groups.");
            this.tabControl1.Location = new System.Drawing.Point(8, 128);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.helpProvider1.SetShowHelp(this.tabControl1, true);
            this.tabControl1.Size = new System.Drawing.Size(568, 248);
            this.tabControl1.TabIndex = 61;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox3);
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(560, 222);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Administrator";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.browseButton1);
            this.groupBox3.Controls.Add(this.textBoxDn1);
            this.groupBox3.Location = new System.Drawing.Point(8, 11);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(544, 64);
            this.groupBox3.TabIndex = 12;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Security Group Distinuished Name";
            // 
            // browseButton1
            // 
            this.helpProvider1.SetHelpString(this.browseButton1, "Click this to navigate through the directory to locate a security group. In orde" +
                    "r for this to work, the network address, login name and password must be correct" +
                    " and for someone who has sufficient access to the directory.");
            this.browseButton1.Location = new System.Drawing.Point(456, 24);
            this.browseButton1.Name = "browseButton1";
            this.helpProvider1.SetShowHelp(this.browseButton1, true);
            this.browseButton1.TabIndex = 8;
            this.browseButton1.Text = "Browse";
            this.browseButton1.Click += new System.EventHandler(this.browseButton1_Click);
            // 
            // textBoxDn1
            // 
            this.helpProvider1.SetHelpString(this.textBoxDn1, "This is the distinguished name of the security group for which the privileges belo" +
                    "w will be applied. Use the Browse button to find security groups.");
            this.textBoxDn1.Location = new System.Drawing.Point(8, 24);
            this.textBoxDn1.Name = "textBoxDn1";
            this.helpProvider1.SetShowHelp(this.textBoxDn1, true);
            this.textBoxDn1.Size = new System.Drawing.Size(440, 20);
            this.textBoxDn1.TabIndex = 0;
            this.textBoxDn1.Text = "";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rcBox1);
            this.groupBox2.Controls.Add(this.powerBox1);
            this.groupBox2.Controls.Add(this.mediaBox1);
            this.groupBox2.Controls.Add(this.configBox1);
            this.groupBox2.Controls.Add(this.adminBox1);
            this.groupBox2.Location = new System.Drawing.Point(8, 83);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(544, 128);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Privileges";
            // 
            // rcBox1
            // 
            this.rcBox1.Checked = true;
            this.rcBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.rcBox1.Location = new System.Drawing.Point(48, 56);
            this.rcBox1.Name = "rcBox1";
            this.rcBox1.Size = new System.Drawing.Size(216, 24);
            this.rcBox1.TabIndex = 3;
            this.rcBox1.Text = "Remote Console Access";
            // 
            // powerBox1
            // 
            this.powerBox1.Checked = true;
            this.powerBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.powerBox1.Location = new System.Drawing.Point(48, 88);
            this.powerBox1.Name = "powerBox1";
            this.powerBox1.Size = new System.Drawing.Size(216, 24);
            this.powerBox1.TabIndex = 4;
            this.powerBox1.Text = "Virtual Power and Reset";
            // 
            // mediaBox1
            // 
            this.mediaBox1.Checked = true;
            this.mediaBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mediaBox1.Location = new System.Drawing.Point(296, 24);
            this.mediaBox1.Name = "mediaBox1";
            this.mediaBox1.Size = new System.Drawing.Size(224, 24);
            this.mediaBox1.TabIndex = 5;
            this.mediaBox1.Text = "Virtual Media";
            // 
            // configBox1
            // 
            this.configBox1.Checked = true;
            this.configBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.configBox1.Location = new System.Drawing.Point(296, 56);
            this.configBox1.Name = "configBox1";
            this.configBox1.Size = new System.Drawing.Size(224, 24);
            this.configBox1.TabIndex = 6;
            this.configBox1.Text = "Configure iLO/RILOE II Settings";
            // 
            // adminBox1
            // 
            this.adminBox1.Checked = true;
            this.adminBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.adminBox1.Location = new System.Drawing.Point(48, 24);
            this.adminBox1.Name = "adminBox1";
            this.adminBox1.Size = new System.Drawing.Size(216, 24);
            this.adminBox1.TabIndex = 2;
            this.adminBox1.Text = "Administer User Accounts";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.groupBox4);
            this.tabPage2.Controls.Add(this.groupBox5);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(560, 222);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "User";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.browseButton2);
            this.groupBox4.Controls.Add(this.textBoxDn2);
            this.groupBox4.Location = new System.Drawing.Point(8, 11);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(544, 64);
            this.groupBox4.TabIndex = 12;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Security Group Distinuished Name";
            // 
            // browseButton2
            // 
            this.helpProvider1.SetHelpString(this.browseButton2, "Click this to navigate through the directory to locate a security group. In orde" +
                    "r for this to work, the network address, login name and password must be correct" +
                    " and for someone who has sufficient access to the directory.");
            this.browseButton2.Location = new System.Drawing.Point(456, 24);
            this.browseButton2.Name = "browseButton2";
            this.helpProvider1.SetShowHelp(this.browseButton2, true);
            this.browseButton2.TabIndex = 8;
            this.browseButton2.Text = "Browse";
            this.browseButton2.Click += new System.EventHandler(this.browseButton2_Click);
            // 
            // textBoxDn2
            // 
            this.helpProvider1.SetHelpString(this.textBoxDn2, "This is the distinguished name of the security group for which the privileges belo" +
                    "w will be applied. Use the Browse button to find security groups.");
            this.textBoxDn2.Location = new System.Drawing.Point(8, 24);
            this.textBoxDn2.Name = "textBoxDn2";
            this.helpProvider1.SetShowHelp(this.textBoxDn2, true);
            this.textBoxDn2.Size = new System.Drawing.Size(440, 20);
            this.textBoxDn2.TabIndex = 0;
            this.textBoxDn2.Text = "";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.rcBox2);
            this.groupBox5.Controls.Add(this.powerBox2);
            this.groupBox5.Controls.Add(this.mediaBox2);
            this.groupBox5.Controls.Add(this.configBox2);
            this.groupBox5.Controls.Add(this.adminBox2);
            this.groupBox5.Location = new System.Drawing.Point(8, 83);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(544, 128);
            this.groupBox5.TabIndex = 11;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Privileges";
            // 
            // rcBox2
            // 
            this.rcBox2.Checked = true;
            this.rcBox2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.rcBox2.Location = new System.Drawing.Point(48, 56);
            this.rcBox2.Name = "rcBox2";
            this.rcBox2.Size = new System.Drawing.Size(216, 24);
            this.rcBox2.TabIndex = 3;
            this.rcBox2.Text = "Remote Console Access";
            // 
            // powerBox2
            // 
            this.powerBox2.Checked = true;
            this.powerBox2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.powerBox2.Location = new System.Drawing.Point(48, 88);
            this.powerBox2.Name = "powerBox2";
            this.powerBox2.Size = new System.Drawing.Size(216, 24);
            this.powerBox2.TabIndex = 4;
            this.powerBox2.Text = "Virtual Power and Reset";
            // 
            // mediaBox2
            // 
            this.mediaBox2.Checked = true;
            this.mediaBox2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mediaBox2.Location = new System.Drawing.Point(296, 24);
            this.mediaBox2.Name = "mediaBox2";
            this.mediaBox2.Size = new System.Drawing.Size(224, 24);
            this.mediaBox2.TabIndex = 5;
            this.mediaBox2.Text = "VIrtual Media";
            // 
            // configBox2
            // 
            this.configBox2.Location = new System.Drawing.Point(296, 56);
            this.configBox2.Name = "configBox2";
            this.configBox2.Size = new System.Drawing.Size(224, 24);
            this.configBox2.TabIndex = 6;
            this.configBox2.Text = "Configure iLO Settings";
            // 
            // adminBox2
            // 
            this.adminBox2.Location = new System.Drawing.Point(48, 24);
            this.adminBox2.Name = "adminBox2";
            this.adminBox2.Size = new System.Drawing.Size(216, 24);
            this.adminBox2.TabIndex = 2;
            this.adminBox2.Text = "Administer User Accounts";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.groupBox6);
            this.tabPage3.Controls.Add(this.groupBox7);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(560, 222);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Custom 1";
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.browseButton3);
            this.groupBox6.Controls.Add(this.textBoxDn3);
            this.groupBox6.Location = new System.Drawing.Point(8, 11);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(544, 64);
            this.groupBox6.TabIndex = 12;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Security Group Distinuished Name";
            // 
            // browseButton3
            // 
            this.helpProvider1.SetHelpString(this.browseButton3, "Click this to navigate through the directory to locate a security group. In orde" +
                    "r for this to work, the network address, login name and password must be correct" +
                    " and for someone who has sufficient access to the directory.");
            this.browseButton3.Location = new System.Drawing.Point(456, 24);
            this.browseButton3.Name = "browseButton3";
            this.helpProvider1.SetShowHelp(this.browseButton3, true);
            this.browseButton3.TabIndex = 8;
            this.browseButton3.Text = "Browse";
            this.browseButton3.Click += new System.EventHandler(this.browseButton3_Click);
            // 
            // textBoxDn3
            // 
            this.helpProvider1.SetHelpString(this.textBoxDn3, "This is the distinguished name of the security group for which the privileges belo" +
                    "w will be applied. Use the Browse button to find security groups.");
            this.textBoxDn3.Location = new System.Drawing.Point(8, 24);
            this.textBoxDn3.Name = "textBoxDn3";
            this.helpProvider1.SetShowHelp(this.textBoxDn3, true);
            this.textBoxDn3.Size = new System.Drawing.Size(440, 20);
            this.textBoxDn3.TabIndex = 0;
            this.textBoxDn3.Text = "";
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.rcBox3);
            this.groupBox7.Controls.Add(this.powerBox3);
            this.groupBox7.Controls.Add(this.mediaBox3);
            this.groupBox7.Controls.Add(this.configBox3);
            this.groupBox7.Controls.Add(this.adminBox3);
            this.groupBox7.Location = new System.Drawing.Point(8, 83);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(544, 128);
            this.groupBox7.TabIndex = 11;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Privileges";
            // 
            // rcBox3
            // 
            this.rcBox3.Location = new System.Drawing.Point(48, 56);
            this.rcBox3.Name = "rcBox3";
            this.rcBox3.Size = new System.Drawing.Size(216, 24);
            this.rcBox3.TabIndex = 3;
            this.rcBox3.Text = "Remote Console Access";
            // 
            // powerBox3
            // 
            this.powerBox3.Location = new System.Drawing.Point(48, 88);
            this.powerBox3.Name = "powerBox3";
            this.powerBox3.Size = new System.Drawing.Size(216, 24);
            this.powerBox3.TabIndex = 4;
            this.powerBox3.Text = "Virtual Power and Reset";
            // 
            // mediaBox3
            // 
            this.mediaBox3.Location = new System.Drawing.Point(296, 24);
            this.mediaBox3.Name = "mediaBox3";
            this.mediaBox3.Size = new System.Drawing.Size(224, 24);
            this.mediaBox3.TabIndex = 5;
            this.mediaBox3.Text = "VIrtual Media";
            // 
            // configBox3
            // 
            this.configBox3.Location = new System.Drawing.Point(296, 56);
            this.configBox3.Name = "configBox3";
            this.configBox3.Size = new System.Drawing.Size(224, 24);
            this.configBox3.TabIndex = 6;
            this.configBox3.Text = "Configure iLO Settings";
            // 
            // adminBox3
            // 
            this.adminBox3.Location = new System.Drawing.Point(48, 24);
            this.adminBox3.Name = "adminBox3";
            this.adminBox3.Size = new System.Drawing.Size(216, 24);
            this.adminBox3.TabIndex = 2;
            this.adminBox3.Text = "Administer User Accounts";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.groupBox8);
            this.tabPage4.Controls.Add(this.groupBox9);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(560, 222);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Custom 2";
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.browseButton4);
            this.groupBox8.Controls.Add(this.textBoxDn4);
            this.groupBox8.Location = new System.Drawing.Point(8, 11);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(544, 64);
            this.groupBox8.TabIndex = 12;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Security Group Distinuished Name";
            // 
            // browseButton4
            // 
            this.helpProvider1.SetHelpString(this.browseButton4, "Click this to navigate through the directory to locate a security group. In orde" +
                    "r for this to work, the network address, login name and password must be correct" +
                    " and for someone who has sufficient access to the directory.");
            this.browseButton4.Location = new System.Drawing.Point(456, 24);
            this.browseButton4.Name = "browseButton4";
            this.helpProvider1.SetShowHelp(this.browseButton4, true);
            this.browseButton4.TabIndex = 8;
            this.browseButton4.Text = "Browse";
            this.browseButton4.Click += new System.EventHandler(this.browseButton4_Click);
            // 
            // textBoxDn4
            // 
            this.helpProvider1.SetHelpString(this.textBoxDn4, "This is the distinguished name of the security group for which the privileges belo" +
                    "w will be applied. Use the Browse button to find security groups.");
            this.textBoxDn4.Location = new System.Drawing.Point(8, 24);
            this.textBoxDn4.Name = "textBoxDn4";
            this.helpProvider1.SetShowHelp(this.textBoxDn4, true);
            this.textBoxDn4.Size = new System.Drawing.Size(440, 20);
            this.textBoxDn4.TabIndex = 0;
            this.textBoxDn4.Text = "";
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.rcBox4);
            this.groupBox9.Controls.Add(this.powerBox4);
            this.groupBox9.Controls.Add(this.mediaBox4);
            this.groupBox9.Controls.Add(this.configBox4);
            this.groupBox9.Controls.Add(this.adminBox4);
            this.groupBox9.Location = new System.Drawing.Point(8, 83);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(544, 128);
            this.groupBox9.TabIndex = 11;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Privileges";
            // 
            // rcBox4
            // 
            this.rcBox4.Location = new System.Drawing.Point(48, 56);
            this.rcBox4.Name = "rcBox4";
            this.rcBox4.Size = new System.Drawing.Size(216, 24);
            this.rcBox4.TabIndex = 3;
            this.rcBox4.Text = "Remote Console Access";
            // 
            // powerBox4
            // 
            this.powerBox4.Location = new System.Drawing.Point(48, 88);
            this.powerBox4.Name = "powerBox4";
            this.powerBox4.Size = new System.Drawing.Size(216, 24);
            this.powerBox4.TabIndex = 4;
            this.powerBox4.Text = "Virtual Power and Reset";
            // 
            // mediaBox4
            // 
            this.mediaBox4.Location = new System.Drawing.Point(296, 24);
            this.mediaBox4.Name = "mediaBox4";
            this.mediaBox4.Size = new System.Drawing.Size(224, 24);
            this.mediaBox4.TabIndex = 5;
            this.mediaBox4.Text = "VIrtual Media";
            // 
            // configBox4
            // 
            this.configBox4.Location = new System.Drawing.Point(296, 56);
            this.configBox4.Name = "configBox4";
            this.configBox4.Size = new System.Drawing.Size(224, 24);
            this.configBox4.TabIndex = 6;
            this.configBox4.Text = "Configure iLO Settings";
            // 
            // adminBox4
            // 
            this.adminBox4.Location = new System.Drawing.Point(48, 24);
            this.adminBox4.Name = "adminBox4";
            this.adminBox4.Size = new System.Drawing.Size(216, 24);
            this.adminBox4.TabIndex = 2;
            this.adminBox4.Text = "Administer User Accounts";
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.groupBox10);
            this.tabPage5.Controls.Add(this.groupBox11);
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Size = new System.Drawing.Size(560, 222);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "Custom 3";
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.browseButton5);
            this.groupBox10.Controls.Add(this.textBoxDn5);
            this.groupBox10.Location = new System.Drawing.Point(8, 11);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(544, 64);
            this.groupBox10.TabIndex = 12;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "Security Group Distinuished Name";
            // 
            // browseButton5
            // 
            this.helpProvider1.SetHelpString(this.browseButton5, "Click this to navigate through the directory to locate a security group. In orde" +
                    "r for this to work, the network address, login name and password must be correct" +
                    " and for someone who has sufficient access to the directory.");
            this.browseButton5.Location = new System.Drawing.Point(456, 24);
            this.browseButton5.Name = "browseButton5";
            this.helpProvider1.SetShowHelp(this.browseButton5, true);
            this.browseButton5.TabIndex = 8;
            this.browseButton5.Text = "Browse";
            this.browseButton5.Click += new System.EventHandler(this.browseButton5_Click);
            // 
            // textBoxDn5
            // 
            this.textBoxDn5.Location = new System.Drawing.Point(8, 24);
            this.textBoxDn5.Name = "textBoxDn5";
            this.textBoxDn5.Size = new System.Drawing.Size(440, 20);
            this.textBoxDn5.TabIndex = 0;
            this.textBoxDn5.Text = "";
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.rcBox5);
            this.groupBox11.Controls.Add(this.powerBox5);
            this.groupBox11.Controls.Add(this.mediaBox5);
            this.groupBox11.Controls.Add(this.configBox5);
            this.groupBox11.Controls.Add(this.adminBox5);
            this.groupBox11.Location = new System.Drawing.Point(8, 83);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(544, 128);
            this.groupBox11.TabIndex = 11;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "Privileges";
            // 
            // rcBox5
            // 
            this.rcBox5.Location = new System.Drawing.Point(48, 56);
            this.rcBox5.Name = "rcBox5";
            this.rcBox5.Size = new System.Drawing.Size(216, 24);
            this.rcBox5.TabIndex = 3;
            this.rcBox5.Text = "Remote Console Access";
            // 
            // powerBox5
            // 
            this.powerBox5.Location = new System.Drawing.Point(48, 88);
            this.powerBox5.Name = "powerBox5";
            this.powerBox5.Size = new System.Drawing.Size(216, 24);
            this.powerBox5.TabIndex = 4;
            this.powerBox5.Text = "Virtual Power and Reset";
            // 
            // mediaBox5
            // 
            this.mediaBox5.Location = new System.Drawing.Point(296, 24);
            this.mediaBox5.Name = "mediaBox5";
            this.mediaBox5.Size = new System.Drawing.Size(224, 24);
            this.mediaBox5.TabIndex = 5;
            this.mediaBox5.Text = "VIrtual Media";
            // 
            // configBox5
            // 
            this.configBox5.Location = new System.Drawing.Point(296, 56);
            this.configBox5.Name = "configBox5";
            this.configBox5.Size = new System.Drawing.Size(224, 24);
            this.configBox5.TabIndex = 6;
            this.configBox5.Text = "Configure iLO Settings";
            // 
            // adminBox5
            // 
            this.adminBox5.Location = new System.Drawing.Point(48, 24);
            this.adminBox5.Name = "adminBox5";
            this.adminBox5.Size = new System.Drawing.Size(216, 24);
            this.adminBox5.TabIndex = 2;
            this.adminBox5.Text = "Administer User Accounts";
            // 
            // tabPage6
            // 
            this.tabPage6.Controls.Add(this.groupBox12);
            this.tabPage6.Controls.Add(this.groupBox13);
            this.tabPage6.Location = new System.Drawing.Point(4, 22);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Size = new System.Drawing.Size(560, 222);
            this.tabPage6.TabIndex = 5;
            this.tabPage6.Text = "Custom 4";
            // 
            // groupBox12
            // 
            this.groupBox12.Controls.Add(this.browseButton6);
            this.groupBox12.Controls.Add(this.textBoxDn6);
            this.groupBox12.Location = new System.Drawing.Point(8, 11);
            this.groupBox12.Name = "groupBox12";
            this.groupBox12.Size = new System.Drawing.Size(544, 64);
            this.groupBox12.TabIndex = 12;
            this.groupBox12.TabStop = false;
            this.groupBox12.Text = "Security Group Distinuished Name";
            // 
            // browseButton6
            // 
            this.helpProvider1.SetHelpString(this.browseButton6, "Click this to navigate through the directory to locate a security group. In orde" +
                    "r for this to work, the network address, login name and password must be correct" +
                    " and for someone who has sufficient access to the directory.");
            this.browseButton6.Location = new System.Drawing.Point(456, 24);
            this.browseButton6.Name = "browseButton6";
            this.helpProvider1.SetShowHelp(this.browseButton6, true);
            this.browseButton6.TabIndex = 8;
            this.browseButton6.Text = "Browse";
            this.browseButton6.Click += new System.EventHandler(this.browseButton6_Click);
            // 
            // textBoxDn6
            // 
            this.helpProvider1.SetHelpString(this.textBoxDn6, "This is the distinguished name of the security group for which the privileges belo" +
                    "w will be applied. Use the Browse button to find security groups.");
            this.textBoxDn6.Location = new System.Drawing.Point(8, 24);
            this.textBoxDn6.Name = "textBoxDn6";
            this.helpProvider1.SetShowHelp(this.textBoxDn6, true);
            this.textBoxDn6.Size = new System.Drawing.Size(440, 20);
            this.textBoxDn6.TabIndex = 0;
            this.textBoxDn6.Text = "";
            // 
            // groupBox13
            // 
            this.groupBox13.Controls.Add(this.rcBox6);
            this.groupBox13.Controls.Add(this.powerBox6);
            this.groupBox13.Controls.Add(this.mediaBox6);
            this.groupBox13.Controls.Add(this.configBox6);
            this.groupBox13.Controls.Add(this.adminBox6);
            this.groupBox13.Location = new System.Drawing.Point(8, 83);
            this.groupBox13.Name = "groupBox13";
            this.groupBox13.Size = new System.Drawing.Size(544, 128);
            this.groupBox13.TabIndex = 11;
            this.groupBox13.TabStop = false;
            this.groupBox13.Text = "Privileges";
            // 
            // rcBox6
            // 
            this.rcBox6.Location = new System.Drawing.Point(48, 56);
            this.rcBox6.Name = "rcBox6";
            this.rcBox6.Size = new System.Drawing.Size(216, 24);
            this.rcBox6.TabIndex = 3;
            this.rcBox6.Text = "Remote Console Access";
            // 
            // powerBox6
            // 
            this.powerBox6.Location = new System.Drawing.Point(48, 88);
            this.powerBox6.Name = "powerBox6";
            this.powerBox6.Size = new System.Drawing.Size(216, 24);
            this.powerBox6.TabIndex = 4;
            this.powerBox6.Text = "Virtual Power and Reset";
            // 
            // mediaBox6
            // 
            this.mediaBox6.Location = new System.Drawing.Point(296, 24);
            this.mediaBox6.Name = "mediaBox6";
            this.mediaBox6.Size = new System.Drawing.Size(224, 24);
            this.mediaBox6.TabIndex = 5;
            this.mediaBox6.Text = "VIrtual Media";
            // 
            // configBox6
            // 
            this.configBox6.Location = new System.Drawing.Point(296, 56);
            this.configBox6.Name = "configBox6";
            this.configBox6.Size = new System.Drawing.Size(224, 24);
            this.configBox6.TabIndex = 6;
            this.configBox6.Text = "Configure iLO Settings";
            // 
            // adminBox6
            // 
            this.adminBox6.Location = new System.Drawing.Point(48, 24);
            this.adminBox6.Name = "adminBox6";
            this.adminBox6.Size = new System.Drawing.Size(216, 24);
            this.adminBox6.TabIndex = 2;
            this.adminBox6.Text = "Administer User Accounts";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.dirLoginName);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.dirAddress);
            this.groupBox1.Controls.Add(this.dirPassword);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Location = new System.Drawing.Point(8, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(568, 80);
            this.groupBox1.TabIndex = 60;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Directory Server";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 23);
            this.label2.TabIndex = 38;
            this.label2.Text = "Login Name";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(16, 24);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(96, 23);
            this.label4.TabIndex = 37;
            this.label4.Text = "Network Address";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(320, 48);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(64, 23);
            this.label5.TabIndex = 39;
            this.label5.Text = "Password";
            // 
            // statusBox
            // 
            this.statusBox.Location = new System.Drawing.Point(8, 400);
            this.statusBox.Name = "statusBox";
            this.statusBox.ReadOnly = true;
            this.statusBox.Size = new System.Drawing.Size(568, 20);
            this.statusBox.TabIndex = 62;
            this.statusBox.Text = "";
            // 
            // ConfigGroups
            // 
            this.Controls.Add(this.statusBox);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.groupBox1);
            this.Name = "ConfigGroups";
            this.Size = new System.Drawing.Size(584, 448);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.tabPage4.ResumeLayout(false);
            this.groupBox8.ResumeLayout(false);
            this.groupBox9.ResumeLayout(false);
            this.tabPage5.ResumeLayout(false);
            this.groupBox10.ResumeLayout(false);
            this.groupBox11.ResumeLayout(false);
            this.tabPage6.ResumeLayout(false);
            this.groupBox12.ResumeLayout(false);
            this.groupBox13.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Builds the privilege form used by grs. This is a comma list of fixed positions, 1 admin,
        /// 2 remote console, 3 power, 4 media and 5 config, not the registry bit mask. For example
        /// admin, media and config give "1,4,5,", trimmed to "1,4,5", and no boxes give "".
        /// </summary>
        private string GetPrivileges(bool admin,
                                     bool remcons,
                                     bool power,
                                     bool media,
                                     bool config)
        {
            string priv = "";
            if (admin) {
                // Plain assignment works here because priv is still empty at this point.
                priv = "1,";
            }
            if (remcons) {
                priv += "2,";
            }
            if (power) {
                priv += "3,";
            }
            if (media) {
                priv += "4,";
            }
            if (config) {
                priv += "5,";
            }

            // TrimEnd removes only the trailing comma; the separators between entries stay.
            priv = priv.TrimEnd(new char[] { ',' });
            return priv;
        }

        /// <summary>
        /// Only stores the two flags; the page's controls are not changed.
        /// </summary>
        public void Settings(bool lclAccounts,
                             bool directories)
        {
            lclAccts = lclAccounts;
            dirAccts = directories;
        }

        private void browseButton6_Click(object sender, System.EventArgs e)
        {
            // The directory is browsed with the address, login and password as they read at click
            // time, so those fields must be filled before Browse does anything useful.
            try {
                statusBox.Text = "Connecting to directory.\r\n";
				// The current text of textBoxDn6 goes in as the dialog's starting name, and the
				// filter limits it to group entries.
				BrowseDir browser = new BrowseDir(dirAddress.Text,
                                                   dirLoginName.Text,
                                                   dirPassword.Text,
                                                   textBoxDn6.Text,
                                                   BrowseDir.TypeFilter.GROUP);
                // ShowDialog is modal, so the assignment below runs only after the dialog is
                // closed.
                browser.ShowDialog();
                // Whatever BrowseDir holds in Dn when it closes replaces the typed text.
                textBoxDn6.Text = browser.Dn;
                statusBox.Text = "";
            }
            catch (System.Exception except) {
                statusBox.Text = except.Message;
            }
        }

        private void browseButton5_Click(object sender, System.EventArgs e)
        {
            // Same flow as browseButton6_Click, bound to textBoxDn5 on tab 5.
            try {
                statusBox.Text = "Connecting to directory.\r\n";
				BrowseDir browser = new BrowseDir(dirAddress.Text,
                                                  dirLoginName.Text,
                                                  dirPassword.Text,
                                                  textBoxDn5.Text,
                                                  BrowseDir.TypeFilter.GROUP);
                browser.ShowDialog();
                textBoxDn5.Text = browser.Dn;
                statusBox.Text = "";
            }
            catch (System.Exception except) {
                statusBox.Text = except.Message;
            }
        }

        private void browseButton4_Click(object sender, System.EventArgs e)
        {
            // Same flow as browseButton6_Click, bound to textBoxDn4 on tab 4.
            try {
                statusBox.Text = "Connecting to directory.\r\n";
				BrowseDir browser = new BrowseDir(dirAddress.Text,
                                                  dirLoginName.Text,
                                                  dirPassword.Text,
                                                  textBoxDn4.Text,
                                                  BrowseDir.TypeFilter.GROUP);
                browser.ShowDialog();
                textBoxDn4.Text = browser.Dn;
                statusBox.Text = "";
            }
            catch (System.Exception except) {
                statusBox.Text = except.Message;
            }
        }

        private void browseButton3_Click(object sender, System.EventArgs e)
        {
            // Same flow as browseButton6_Click, bound to textBoxDn3 on tab 3.
            try {
                statusBox.Text = "Connecting to directory.\r\n";
				BrowseDir browser = new BrowseDir(dirAddress.Text,
                                                  dirLoginName.Text,
                                                  dirPassword.Text,
                                                  textBoxDn3.Text,
                                                  BrowseDir.TypeFilter.GROUP);
                browser.ShowDialog();
                textBoxDn3.Text = browser.Dn;
                statusBox.Text = "";
            }
            catch (System.Exception except) {
                statusBox.Text = except.Message;
            }
        }

        private void browseButton2_Click(object sender, System.EventArgs e)
        {
            // Same flow as browseButton6_Click, bound to textBoxDn2 on tab 2.
            try {
                statusBox.Text = "Connecting to directory.\r\n";
				BrowseDir browser = new BrowseDir(dirAddress.Text,
                                                  dirLoginName.Text,
                                                  dirPassword.Text,
                                                  textBoxDn2.Text,
                                                  BrowseDir.TypeFilter.GROUP);
                browser.ShowDialog();
                textBoxDn2.Text = browser.Dn;
                statusBox.Text = "";
            }
            catch (System.Exception except) {
                statusBox.Text = except.Message;
            }
        }

        private void browseButton1_Click(object sender, System.EventArgs e)
        {
            // Same flow as browseButton6_Click, bound to textBoxDn1 on the first tab.
            try {
                statusBox.Text = "Connecting to directory.\r\n";
				BrowseDir browser = new BrowseDir(dirAddress.Text,
                                                   dirLoginName.Text,
                                                   dirPassword.Text,
                                                   textBoxDn1.Text,
                                                   BrowseDir.TypeFilter.GROUP);
                browser.ShowDialog();
                textBoxDn1.Text = browser.Dn;
                statusBox.Text = "";
            }
            catch (System.Exception except) {
                statusBox.Text = except.Message;
            }
        }

        /// <summary>
        /// The three credential properties return the live text box contents, not saved registry
        /// values, so they reflect any edits made since construction.
        /// </summary>
        public string dirLogin {
            get {
                return dirLoginName.Text;
            }
        }

        public string dirPasswd {
            get {
                return dirPassword.Text;
            }
        }

        public string directoryAddress {
            get {
                return dirAddress.Text;
            }
        }

        /// <summary>
        /// Builds a new six-element array on every read, in tab order: Administrator, User, then
        /// Custom 1 to Custom 4. Each element pairs that tab's name text with the comma-list
        /// privileges from GetPrivileges.
        /// </summary>
        public GroupSetting[] grs {
            get {
                GroupSetting[] tempGr = new GroupSetting[6];

                tempGr[0].dn = textBoxDn1.Text;
                tempGr[0].priv = GetPrivileges(adminBox1.Checked,
                                               rcBox1.Checked,
                                               powerBox1.Checked,
                                               mediaBox1.Checked,
                                               configBox1.Checked);

                tempGr[1].dn = textBoxDn2.Text;
                tempGr[1].priv = GetPrivileges(adminBox2.Checked,
                                               rcBox2.Checked,
                                               powerBox2.Checked,
                                               mediaBox2.Checked,
                                               configBox2.Checked);

                tempGr[2].dn = textBoxDn3.Text;
                tempGr[2].priv = GetPrivileges(adminBox3.Checked,
                                               rcBox3.Checked,
                                               powerBox3.Checked,
                                               mediaBox3.Checked,
                                               configBox3.Checked);

                tempGr[3].dn = textBoxDn4.Text;
                tempGr[3].priv = GetPrivileges(adminBox4.Checked,
                                               rcBox4.Checked,
                                               powerBox4.Checked,
                                               mediaBox4.Checked,
                                               configBox4.Checked);

                tempGr[4].dn = textBoxDn5.Text;
                tempGr[4].priv = GetPrivileges(adminBox5.Checked,
                                               rcBox5.Checked,
                                               powerBox5.Checked,
                                               mediaBox5.Checked,
                                               configBox5.Checked);

                tempGr[5].dn = textBoxDn6.Text;
                tempGr[5].priv = GetPrivileges(adminBox6.Checked,
                                               rcBox6.Checked,
                                               powerBox6.Checked,
                                               mediaBox6.Checked,
                                               configBox6.Checked);
                // Empty name boxes are still returned as entries with an empty dn, so all six
                // elements are always present.
                return tempGr;
            }
        }

        // return title to display at top of this page.
        public string title
        {
            get {
                // A fixed string; it does not depend on the flags passed to Settings.
                return "Configure Management Processors";
            }
        }

        // return description to display at top of this page.
        public string description
        {
            get {
                // Also fixed; it does not depend on the page's state.
                return "Configure management processors to use the directory's default schema.";
            }
        }
    }
}
