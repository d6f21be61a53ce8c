/*
 * A control that lets the user pick which listed devices to configure and which directory access
 * method and local-account setting to apply. The constructor restores the last choices from the
 * registry, and LatchSettings writes them back under the same key, so both must agree on value
 * names and formats. The filter check boxes check or uncheck list rows by their Status text, and
 * BuildQueue passes the checked rows on.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace OBVOVIK
{
	public class SelectSchema : System.Windows.Forms.UserControl
	{
		public enum METHOD
		{
			SCHEMALESS,
			EXTENDED_SCHEMA, 
			DISABLED
		}

	
		/// <summary>
		/// Kept in step by the radio buttons' CheckedChanged handlers; it starts as SCHEMALESS to
		/// match the default-schema button, which the designer code checks.
		/// </summary>
		private METHOD					SchemaMethod = METHOD.SCHEMALESS;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton boxNewHPSchema;
		private System.Windows.Forms.RadioButton boxNewDefSchema;
		private System.Windows.Forms.CheckBox boxDirDisabled;
		private System.Windows.Forms.CheckBox boxDefSchema;
		private System.Windows.Forms.CheckBox boxHPSchema;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		/// <summary>
		/// Sub-item 3 of each row is the Status column, whose text drives the filter boxes and
		/// SetCheck.
		/// </summary>
		public System.Windows.Forms.ListView riloeListName;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public string title {
			get {
				return "Select Directory Access Method";
			}
		}

		public string description {
			get {
				return "Select whether you will be using IXVEVO extended schema or the directory's default schema.";
			}
		}


		/// <summary>
		/// False only when the disable-directories radio button is selected; either schema choice
		/// counts as enabled.
		/// </summary>
		public bool directoriesEnabled {
			get {
				bool			res = true;
				if( boxNewDirDisabled.Checked ) {
					res = false;
				}
				return res;
			}
		}
		public bool localAccountsEnabled {
			get {
				return 		localEnabled.Checked;
			}
		}



		public METHOD schemaMethod {
			get {
				return SchemaMethod;
			}
		}


		private System.Windows.Forms.GroupBox groupBox10;
		private System.Windows.Forms.RadioButton localDisabled;
		private System.Windows.Forms.RadioButton localEnabled;
		private System.Windows.Forms.RadioButton boxNewDirDisabled;


		public SelectSchema()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// The handlers wired in InitializeComponent fire as these Checked values change, so
			// SchemaMethod follows the stored choice; the filter handlers touch no rows because
			// the list is still empty.
			try {
				// Opening the registry: 
				Microsoft.Win32.RegistryKey OurKey = Microsoft.Win32.Registry.LocalMachine;

				Microsoft.Win32.RegistryKey subkey = OurKey.OpenSubKey("Software\\MellaDor\\MPScanner");
			
				// With no key the designer defaults stay. If a value is missing, ToString on the
				// null result throws and the bare catch keeps whatever was set before it.
				if( subkey != null ) {
					if( subkey.GetValue("localEnabled").ToString() == "false" ) {
						localEnabled.Checked = false;
						localDisabled.Checked = true;
					} else {
						localEnabled.Checked = true;
						localDisabled.Checked = false;
					}
					// Any other stored text, such as the "Off" that LatchSettings writes, selects
					// the disable-directories button.
					if( subkey.GetValue("schemaScheme").ToString() == "IXVEVO" ) {
						boxNewDefSchema.Checked = false;
						boxNewHPSchema.Checked = true;
						boxNewDirDisabled.Checked = false;
					} else if( subkey.GetValue("schemaScheme").ToString() == "Default" ) {
						boxNewDefSchema.Checked = true;
						boxNewHPSchema.Checked = false;
						boxNewDirDisabled.Checked = false;
					} else {
						boxNewDefSchema.Checked = false;
						boxNewHPSchema.Checked = false;
						boxNewDirDisabled.Checked = true;
					}
					UInt32			val;
					// A decimal string of bit flags: 1 disabled, 2 default schema, 4 extended
					// schema; "6" leaves the first box unchecked and checks the other two.
					val = System.Convert.ToUInt32(subkey.GetValue("deviceFilter").ToString());
		
					if( (val & 1) != 0 ) {
						boxDirDisabled.Checked = true;
					} else {
						boxDirDisabled.Checked = false;
					}
					if( (val & 2) != 0 ) {
						boxDefSchema.Checked = true;
					} else {
						boxDefSchema.Checked = false;
					}
					if( (val & 4) != 0) {
						boxHPSchema.Checked = true;
					} else {
						boxHPSchema.Checked = false;
					}
					subkey.Close();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Adds the checked rows, in list order, to whatever the caller's queue already holds.
		/// </summary>
		public void BuildQueue(ref Queue queue)
		{
			// Using the list view as the data element
			foreach( ListViewItem	item in riloeListName.Items ) {
				if( item.Checked ) {
					queue.Enqueue(item);
				}
			}
		}
		/// <summary>
		/// A row whose box is unchecked keeps its current check, and a row with any other Status is
		/// unchecked. The row needs at least four sub-items.
		/// </summary>
		public void SetCheck(ref ListViewItem item)
		{
			switch( item.SubItems[3].Text ) {
				case "Disabled":
					if( boxDirDisabled.Checked ) {
						item.Checked = true;
					} 
					break;
				case "Default Schema":
					if( boxDefSchema.Checked ) {
						item.Checked = true;
					}
					break;
				case "IXVEVO Schema":
					if( boxHPSchema.Checked ) {
						item.Checked = true;
					}
					break;
				default:
					item.Checked = false;
					break;
			}
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			this.riloeListName = new System.Windows.Forms.ListView();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.boxNewHPSchema = new System.Windows.Forms.RadioButton();
			this.boxNewDefSchema = new System.Windows.Forms.RadioButton();
			this.localDisabled = new System.Windows.Forms.RadioButton();
			this.localEnabled = new System.Windows.Forms.RadioButton();
			this.boxNewDirDisabled = new System.Windows.Forms.RadioButton();
			this.boxDirDisabled = new System.Windows.Forms.CheckBox();
			this.boxDefSchema = new System.Windows.Forms.CheckBox();
			this.boxHPSchema = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox10 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.groupBox10.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// riloeListName
			// 
			this.riloeListName.AllowColumnReorder = true;
			this.riloeListName.CheckBoxes = true;
			this.riloeListName.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.columnHeader4,
																							 this.columnHeader1,
																							 this.columnHeader2,
																							 this.columnHeader3});
			this.riloeListName.FullRowSelect = true;
			this.riloeListName.GridLines = true;
			this.riloeListName.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.helpProvider1.SetHelpString(this.riloeListName, "The names you generate here will be the names of the device objects created in the" +
				" directory in the next step. The DNS names of the management processors are un" +
				"affected. Names can be generated using the settings under \"Create Device Names\"" +
				" or by clicking the appropriate row in the \"Name\" column and generating the name" +
				" manually. If \"Use DNS Names\" is selected, device objects that do not have DNS" +
				" names will be named as if the \"Use Network Address\" button were selected.");
			this.riloeListName.LabelEdit = true;
			this.riloeListName.Location = new System.Drawing.Point(8, 8);
			this.riloeListName.MultiSelect = false;
			this.riloeListName.Name = "riloeListName";
			this.helpProvider1.SetShowHelp(this.riloeListName, true);
			this.riloeListName.Size = new System.Drawing.Size(568, 184);
			this.riloeListName.TabIndex = 38;
			this.riloeListName.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Name";
			this.columnHeader4.Width = 150;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Network Address";
			this.columnHeader1.Width = 100;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Management Processor Type";
			this.columnHeader2.Width = 153;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Status";
			this.columnHeader3.Width = 150;
			// 
			// boxNewHPSchema
			// 
			this.helpProvider1.SetHelpString(this.boxNewHPSchema, "Checking this will result in all selected devices being configured to use IXVEVO\'s sc" +
				"hema extensions. You must have previously extended the directory\'s schema.");
			this.boxNewHPSchema.Location = new System.Drawing.Point(24, 48);
			this.boxNewHPSchema.Name = "boxNewHPSchema";
			this.helpProvider1.SetShowHelp(this.boxNewHPSchema, true);
			this.boxNewHPSchema.Size = new System.Drawing.Size(376, 24);
			this.boxNewHPSchema.TabIndex = 0;
			this.boxNewHPSchema.Text = "Use IXVEVO extended schema.";
			this.boxNewHPSchema.CheckedChanged += new System.EventHandler(this.boxNewHPSchema_CheckedChanged);
			// 
			// boxNewDefSchema
			// 
			this.boxNewDefSchema.Checked = true;
			this.helpProvider1.SetHelpString(this.boxNewDefSchema, "Checking this will result in all selected devices to be configured to use the dir" +
				"ectory\'\'s default schema.");
			this.boxNewDefSchema.Location = new System.Drawing.Point(24, 24);
			this.boxNewDefSchema.Name = "boxNewDefSchema";
			this.helpProvider1.SetShowHelp(this.boxNewDefSchema, true);
			this.boxNewDefSchema.Size = new System.Drawing.Size(376, 24);
			this.boxNewDefSchema.TabIndex = 1;
			this.boxNewDefSchema.TabStop = true;
			this.boxNewDefSchema.Text = "Use the directory\'s default schema.";
			this.boxNewDefSchema.CheckedChanged += new System.EventHandler(this.boxNewDefSchema_CheckedChanged);
			// 
			// localDisabled
			// 
			this.helpProvider1.SetHelpString(this.localDisabled, "Selecting this option will disable local accounts in all of the selected devices." +
				" Caution: Remote access is not possible if both local and directory access is di" +
				"sabled.");
			this.localDisabled.Location = new System.Drawing.Point(16, 40);
			this.localDisabled.Name = "localDisabled";
			this.helpProvider1.SetShowHelp(this.localDisabled, true);
			this.localDisabled.Size = new System.Drawing.Size(96, 24);
			this.localDisabled.TabIndex = 1;
			this.localDisabled.Text = "Disabled";
			// 
			// localEnabled
			// 
			this.localEnabled.Checked = true;
			this.helpProvider1.SetHelpString(this.localEnabled, "Selecting this option will enable local accounts in all of the selected devices.");
			this.localEnabled.Location = new System.Drawing.Point(16, 16);
			this.localEnabled.Name = "localEnabled";
			this.helpProvider1.SetShowHelp(this.localEnabled, true);
			this.localEnabled.Size = new System.Drawing.Size(96, 24);
			this.localEnabled.TabIndex = 0;
			this.localEnabled.TabStop = true;
			this.localEnabled.Text = "Enabled";
			// 
			// boxNewDirDisabled
			// 
			this.helpProvider1.SetHelpString(this.boxNewDirDisabled, "Checking this option will result in directories support being disabled in all sel" +
				"ected devices.");
			this.boxNewDirDisabled.Location = new System.Drawing.Point(24, 72);
			this.boxNewDirDisabled.Name = "boxNewDirDisabled";
			this.helpProvider1.SetShowHelp(this.boxNewDirDisabled, true);
			this.boxNewDirDisabled.Size = new System.Drawing.Size(376, 24);
			this.boxNewDirDisabled.TabIndex = 1;
			this.boxNewDirDisabled.Text = "Disable Directories Support";
			this.boxNewDirDisabled.CheckedChanged += new System.EventHandler(this.boxNewDirDisabled_CheckedChanged);
			// 
			// boxDirDisabled
			// 
			this.boxDirDisabled.Checked = true;
			this.boxDirDisabled.CheckState = System.Windows.Forms.CheckState.Checked;
			this.helpProvider1.SetHelpString(this.boxDirDisabled, "Checking this will cause those devices which have directories disabled or for whi" +
				"ch the status is unknown.");
			this.boxDirDisabled.Location = new System.Drawing.Point(24, 32);
			this.boxDirDisabled.Name = "boxDirDisabled";
			this.helpProvider1.SetShowHelp(this.boxDirDisabled, true);
			this.boxDirDisabled.Size = new System.Drawing.Size(488, 24);
			this.boxDirDisabled.TabIndex = 7;
			this.boxDirDisabled.Text = "Devices that have directories disabled.";
			this.boxDirDisabled.CheckedChanged += new System.EventHandler(this.boxDirDisabled_CheckedChanged);
			// 
			// boxDefSchema
			// 
			this.boxDefSchema.Checked = true;
			this.boxDefSchema.CheckState = System.Windows.Forms.CheckState.Checked;
			this.helpProvider1.SetHelpString(this.boxDefSchema, "Checking this will select those devices which have been configured to use the dir" +
				"ectory\'s default schema.");
			this.boxDefSchema.Location = new System.Drawing.Point(24, 56);
			this.boxDefSchema.Name = "boxDefSchema";
			this.helpProvider1.SetShowHelp(this.boxDefSchema, true);
			this.boxDefSchema.Size = new System.Drawing.Size(488, 24);
			this.boxDefSchema.TabIndex = 5;
			this.boxDefSchema.Text = "Devices that are currently configured to use the directory\'s default schema.";
			this.boxDefSchema.CheckedChanged += new System.EventHandler(this.boxDefSchema_CheckedChanged);
			// 
			// boxHPSchema
			// 
			this.boxHPSchema.Checked = true;
			this.boxHPSchema.CheckState = System.Windows.Forms.CheckState.Checked;
			this.helpProvider1.SetHelpString(this.boxHPSchema, "Checking this will select those devices which are configured to use IXVEVO\'s schema e" +
				"xtensions.");
			this.boxHPSchema.Location = new System.Drawing.Point(24, 80);
			this.boxHPSchema.Name = "boxHPSchema";
			this.helpProvider1.SetShowHelp(this.boxHPSchema, true);
			this.boxHPSchema.Size = new System.Drawing.Size(488, 24);
			this.boxHPSchema.TabIndex = 4;
			this.boxHPSchema.Text = "Devices that are currently configured to use IXVEVO extended schema.";
			this.boxHPSchema.CheckedChanged += new System.EventHandler(this.boxHPSchema_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.groupBox10);
			this.groupBox1.Controls.Add(this.boxNewHPSchema);
			this.groupBox1.Controls.Add(this.boxNewDefSchema);
			this.groupBox1.Controls.Add(this.boxNewDirDisabled);
			this.groupBox1.Location = new System.Drawing.Point(8, 328);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(568, 104);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Select access method for directory services and/or local account access. ";
			// 
			// groupBox10
			// 
			this.groupBox10.Controls.Add(this.localDisabled);
			this.groupBox10.Controls.Add(this.localEnabled);
			this.groupBox10.Location = new System.Drawing.Point(416, 24);
			this.groupBox10.Name = "groupBox10";
			this.groupBox10.Size = new System.Drawing.Size(136, 72);
			this.groupBox10.TabIndex = 52;
			this.groupBox10.TabStop = false;
			this.groupBox10.Text = "Local Accounts";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.boxDirDisabled);
			this.groupBox2.Controls.Add(this.boxDefSchema);
			this.groupBox2.Controls.Add(this.boxHPSchema);
			this.groupBox2.Location = new System.Drawing.Point(8, 208);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(568, 112);
			this.groupBox2.TabIndex = 3;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Select devices to configure above by checking the box in the name field or select" +
				" a group of devices as indicated below:";
			// 
			// SelectSchema
			// 
			this.Controls.Add(this.riloeListName);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Name = "SelectSchema";
			this.Size = new System.Drawing.Size(584, 448);
			this.groupBox1.ResumeLayout(false);
			this.groupBox10.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Creates the two nested keys under Software when they are missing.
		/// </summary>
		public void LatchSettings()
		{
			try {

				// Opening the registry: 
				Microsoft.Win32.RegistryKey OurKey = Microsoft.Win32.Registry.LocalMachine;

				// Opening Software for writing needs rights to the machine hive; only a denied
				// write or a security failure is caught, so other failures propagate.
				Microsoft.Win32.RegistryKey subkey = OurKey.OpenSubKey("Software",true);
				Microsoft.Win32.RegistryKey sub2key = subkey.CreateSubKey("MellaDor");
				Microsoft.Win32.RegistryKey newkey = sub2key.CreateSubKey("MPScanner");

				// The same flags the constructor decodes; the disabled and extended-schema boxes
				// checked give 1|4 = 5, stored as "5".
				UInt32			val = 0;
				if( boxDirDisabled.Checked ) {
					val |= 0x1;
				}
				if( boxDefSchema.Checked ) {
					val |= 0x2;
				}
				if( boxHPSchema.Checked ) {
					val |= 0x4;
				}
				newkey.SetValue("deviceFilter", System.Convert.ToString(val));


				// With neither schema button checked, "Off" is stored, which the constructor reads
				// back as directories disabled.
				if( boxNewDefSchema.Checked ) {
					newkey.SetValue("schemaScheme", "Default");
				} else if( boxNewHPSchema.Checked ) {
					newkey.SetValue("schemaScheme", "IXVEVO");
				} else {
					newkey.SetValue("schemaScheme", "Off");
				}

				if( localEnabled.Checked ) {
					newkey.SetValue("localEnabled", "true");
				} else {
					newkey.SetValue("localEnabled", "false");
				}
				newkey.Close();
				sub2key.Close();
				subkey.Close();
			} catch (UnauthorizedAccessException) {

			} catch (System.Security.SecurityException) {
			}
		}

		/// <summary>
		/// Each radio handler acts only on becoming checked, so unchecking the previous choice does
		/// not overwrite SchemaMethod.
		/// </summary>
		private void boxNewDefSchema_CheckedChanged(object sender, System.EventArgs e)
		{
			if( boxNewDefSchema.Checked ) {
				SchemaMethod = METHOD.SCHEMALESS;
			}
		}

		private void boxNewDirDisabled_CheckedChanged(object sender, System.EventArgs e)
		{
			if( boxNewDirDisabled.Checked ) {
				SchemaMethod = METHOD.DISABLED;
			}
		}

		private void boxNewHPSchema_CheckedChanged(object sender, System.EventArgs e)
		{
			if( boxNewHPSchema.Checked ) {
				SchemaMethod = METHOD.EXTENDED_SCHEMA;
			}
		}

		/// <summary>
		/// Sets every row whose Status is exactly "Disabled" to match the box, leaving other rows
		/// untouched; the two handlers below do the same for their own Status text.
		/// </summary>
		private void boxDirDisabled_CheckedChanged(object sender, System.EventArgs e)
		{
			foreach( ListViewItem item in riloeListName.Items ) {
				if( item.SubItems[3].Text == "Disabled" ) {
					if( boxDirDisabled.Checked ) {
						item.Checked = true;
					} else {
						item.Checked = false;
					}
				}
			}

		}

		private void boxDefSchema_CheckedChanged(object sender, System.EventArgs e)
		{
			foreach( ListViewItem item in riloeListName.Items ) {
				if( item.SubItems[3].Text == "Default Schema" ) {
					if( boxDefSchema.Checked ) {
						item.Checked = true;
					} else {
						item.Checked = false;
					}
				}
			}
		}

		private void boxHPSchema_CheckedChanged(object sender, System.EventArgs e)
		{
			foreach( ListViewItem item in riloeListName.Items ) {
				if( item.SubItems[3].Text == "IXVEVO Schema" ) {
					if( boxHPSchema.Checked ) {
						item.Checked = true;
					} else {
						item.Checked = false;
					}
				}
			}

		}

	}
}
