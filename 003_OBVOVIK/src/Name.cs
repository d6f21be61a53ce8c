/*
 * Wizard page that lists discovered management processors in a checkable list and gives them
 * names. The constructor restores the prefix, suffix, index and naming scheme from the registry.
 * Create Names saves those settings back, then fills the Name column of the checked rows from the
 * network address, the DNS name, or a running index. Other buttons clear all names, check or
 * uncheck every row, or copy the first row's name to every row.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace OBVOVIK
{
	public class Name : System.Windows.Forms.UserControl
	{
        private Label label13;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private GroupBox groupBox1;
        private ColumnHeader columnHeader4;
        private Label label1;
        private GroupBox groupBox2;
		public System.Windows.Forms.ListView riloeListName;
		private System.Windows.Forms.Button genNamesButton;
		private System.Windows.Forms.TextBox indexBox;
		private System.Windows.Forms.RadioButton useNetworkButton;
		private System.Windows.Forms.TextBox prefixBox;
		private System.Windows.Forms.RadioButton createNamesButton;
		private System.Windows.Forms.Button clearButton;
		private System.Windows.Forms.TextBox suffixBox;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.Label label3;
        private Button nextButton;
        private Button selectButton;
        private Button unselectButton;
        private Label label2;
        private Label label4;
        private HelpProvider helpProvider1;
        private ColumnHeader columnHeader3;
        private RadioButton useDNSButton;
        private Button firstNameButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Keeps the caller's button so genNamesButton_Click can relabel it. A missing registry key
		/// leaves the defaults. A missing value throws at ToString, and the empty catch then leaves
		/// every later field and the scheme radio button unset.
		/// </summary>
		public Name(ref Button nextButton)
		{
			this.nextButton = nextButton;

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			try
			{
				Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey sk1 = rk.OpenSubKey("Software\\MellaDor\\MPScanner");

				if (sk1 != null)
				{
					indexBox.Text = sk1.GetValue("index").ToString();
					prefixBox.Text = sk1.GetValue("prefix").ToString();
					suffixBox.Text = sk1.GetValue("suffix").ToString();

					string key = sk1.GetValue("nameScheme").ToString();
					if (key == "NETWORK") useNetworkButton.Checked = true;
					else if (key == "DNS") useDNSButton.Checked = true;
					else if (key == "CREATE") createNamesButton.Checked = true;
					sk1.Close();
				}
			}
			catch{}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.suffixBox = new System.Windows.Forms.TextBox();
			this.genNamesButton = new System.Windows.Forms.Button();
			this.indexBox = new System.Windows.Forms.TextBox();
			this.useNetworkButton = new System.Windows.Forms.RadioButton();
			this.prefixBox = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.riloeListName = new System.Windows.Forms.ListView();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.useDNSButton = new System.Windows.Forms.RadioButton();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.createNamesButton = new System.Windows.Forms.RadioButton();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.clearButton = new System.Windows.Forms.Button();
			this.selectButton = new System.Windows.Forms.Button();
			this.unselectButton = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.firstNameButton = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// suffixBox
			// 
			this.helpProvider1.SetHelpString(this.suffixBox, "When generating the names automatically, this is the suffix part. For example, if" +
        " creating names like \"MP1_NORTH\", \"MP2_NORTH\", etc., this is the \"_NORTH\" part.");
			this.suffixBox.Location = new System.Drawing.Point(56, 120);
			this.suffixBox.Name = "suffixBox";
			this.helpProvider1.SetShowHelp(this.suffixBox, true);
			this.suffixBox.TabIndex = 39;
			this.suffixBox.Text = "";
			// 
			// genNamesButton
			// 
			this.genNamesButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.helpProvider1.SetHelpString(this.genNamesButton, "Click this button to autotmatically create names using the above selections. Thes" +
        "e names are kept until the last page in this wizard where they will be used to " +
        "name objects created in the directory. You may create and clear the names as ma" +
        "ny times as you wish until you are satisfied with the results.");
			this.genNamesButton.Location = new System.Drawing.Point(8, 416);
			this.genNamesButton.Name = "genNamesButton";
			this.helpProvider1.SetShowHelp(this.genNamesButton, true);
			this.genNamesButton.Size = new System.Drawing.Size(96, 23);
			this.genNamesButton.TabIndex = 34;
			this.genNamesButton.Text = "Create Names";
			this.genNamesButton.Click += new System.EventHandler(this.genNamesButton_Click);
			// 
			// indexBox
			// 
			this.helpProvider1.SetHelpString(this.indexBox, "When generating the names automatically, this is the base part and consists of th" +
        "e unique number. For example, if creating names like \"MP_1_ACCOUNTING\", \"MP_2_ACC" +
        "OUNTING\", etc., this is the number in the middle.");
			this.indexBox.Location = new System.Drawing.Point(208, 80);
			this.indexBox.Name = "indexBox";
			this.helpProvider1.SetShowHelp(this.indexBox, true);
			this.indexBox.Size = new System.Drawing.Size(48, 20);
			this.indexBox.TabIndex = 33;
			this.indexBox.Text = "";
			this.indexBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.indexBox_KeyPress);
			// 
			// useNetworkButton
			// 
			this.helpProvider1.SetHelpString(this.useNetworkButton, @"When generating the names automatically, this is the base part and consists of the unique network name (DNS name or IP address) of the device. For example, if creating names like ""MP_192.168.0.5_ACCOUNTING"", ""MP_192.168.0.6_ACCOUNTING"", etc., this is the ""192.168.0.5"" part.");
			this.useNetworkButton.Location = new System.Drawing.Point(56, 56);
			this.useNetworkButton.Name = "useNetworkButton";
			this.helpProvider1.SetShowHelp(this.useNetworkButton, true);
			this.useNetworkButton.Size = new System.Drawing.Size(144, 24);
			this.useNetworkButton.TabIndex = 28;
			this.useNetworkButton.Text = "Use Network Address";
			// 
			// prefixBox
			// 
			this.helpProvider1.SetHelpString(this.prefixBox, "When generating the names automatically, this is the prefix part. For example, if" +
        " creating names like \"MP1_NORTH\", \"MP2_NORTH\", etc., this is the \"MP\" part.");
			this.prefixBox.Location = new System.Drawing.Point(56, 16);
			this.prefixBox.Name = "prefixBox";
			this.helpProvider1.SetShowHelp(this.prefixBox, true);
			this.prefixBox.Size = new System.Drawing.Size(104, 20);
			this.prefixBox.TabIndex = 29;
			this.prefixBox.Text = "";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(16, 16);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(48, 23);
			this.label13.TabIndex = 27;
			this.label13.Text = "Prefix";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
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
			this.helpProvider1.SetHelpString(this.riloeListName, "The names you generate here will be the names of the device objects created in t" +
        "he directory in the next step. The DNS names of the management processors are u" +
        "naffected. Names can be generated using the settings under \"Create Device Names" +
        "\" or by clicking the appropriate row in the \"Name\" column and generating the n" +
        "ame manually. If \"Use DNS Names\" is selected, device objects that do not have D" +
        "NS names will be named as if the \"Use Network Address\" button were selected.");
			this.riloeListName.LabelEdit = true;
			this.riloeListName.Location = new System.Drawing.Point(8, 8);
			this.riloeListName.MultiSelect = false;
			this.riloeListName.Name = "riloeListName";
			this.helpProvider1.SetShowHelp(this.riloeListName, true);
			this.riloeListName.Size = new System.Drawing.Size(568, 208);
			this.riloeListName.TabIndex = 37;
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
			this.columnHeader3.Text = "DNS Name";
			this.columnHeader3.Width = 150;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.useDNSButton);
			this.groupBox1.Controls.Add(this.groupBox4);
			this.groupBox1.Controls.Add(this.createNamesButton);
			this.groupBox1.Controls.Add(this.prefixBox);
			this.groupBox1.Controls.Add(this.suffixBox);
			this.groupBox1.Controls.Add(this.indexBox);
			this.groupBox1.Controls.Add(this.label13);
			this.groupBox1.Controls.Add(this.useNetworkButton);
			this.groupBox1.Controls.Add(this.groupBox2);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(8, 256);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(336, 152);
			this.groupBox1.TabIndex = 38;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Create Device Names";
			// 
			// useDNSButton
			// 
			this.helpProvider1.SetHelpString(this.useDNSButton, "When generating the names automatically, this is the base part and consists of th" +
        "e name of the device.");
			this.useDNSButton.Location = new System.Drawing.Point(208, 56);
			this.useDNSButton.Name = "useDNSButton";
			this.helpProvider1.SetShowHelp(this.useDNSButton, true);
			this.useDNSButton.Size = new System.Drawing.Size(112, 24);
			this.useDNSButton.TabIndex = 43;
			this.useDNSButton.Text = "Use DNS Names";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.groupBox5);
			this.groupBox4.Location = new System.Drawing.Point(32, 112);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(280, 3);
			this.groupBox4.TabIndex = 41;
			this.groupBox4.TabStop = false;
			// 
			// groupBox5
			// 
			this.groupBox5.Location = new System.Drawing.Point(0, 0);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(296, 3);
			this.groupBox5.TabIndex = 41;
			this.groupBox5.TabStop = false;
			// 
			// createNamesButton
			// 
			this.helpProvider1.SetHelpString(this.createNamesButton, "When generating the names automatically, this is the base part and consists of t" +
        "he unique number. For example, if creating names like \"MP_1_ACCOUNTING\", \"MP_2_A" +
        "CCOUNTING\", etc., this is the number in the middle.");
			this.createNamesButton.Location = new System.Drawing.Point(56, 80);
			this.createNamesButton.Name = "createNamesButton";
			this.helpProvider1.SetShowHelp(this.createNamesButton, true);
			this.createNamesButton.Size = new System.Drawing.Size(152, 24);
			this.createNamesButton.TabIndex = 38;
			this.createNamesButton.Text = "Create Name Using Index";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.groupBox3);
			this.groupBox2.Location = new System.Drawing.Point(32, 48);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(280, 3);
			this.groupBox2.TabIndex = 40;
			this.groupBox2.TabStop = false;
			// 
			// groupBox3
			// 
			this.groupBox3.Location = new System.Drawing.Point(0, 0);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(296, 3);
			this.groupBox3.TabIndex = 41;
			this.groupBox3.TabStop = false;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 64);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 23);
			this.label3.TabIndex = 42;
			this.label3.Text = "Base";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 120);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 23);
			this.label1.TabIndex = 37;
			this.label1.Text = "Suffix";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// clearButton
			// 
			this.helpProvider1.SetHelpString(this.clearButton, "Erase the names above.");
			this.clearButton.Location = new System.Drawing.Point(248, 224);
			this.clearButton.Name = "clearButton";
			this.helpProvider1.SetShowHelp(this.clearButton, true);
			this.clearButton.Size = new System.Drawing.Size(96, 23);
			this.clearButton.TabIndex = 39;
			this.clearButton.Text = "Clear Names";
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			// 
			// selectButton
			// 
			this.helpProvider1.SetHelpString(this.selectButton, "Place check marks next to all names.");
			this.selectButton.Location = new System.Drawing.Point(8, 224);
			this.selectButton.Name = "selectButton";
			this.helpProvider1.SetShowHelp(this.selectButton, true);
			this.selectButton.Size = new System.Drawing.Size(72, 23);
			this.selectButton.TabIndex = 43;
			this.selectButton.Text = "Check All";
			this.selectButton.Click += new System.EventHandler(this.selectButton_Click);
			// 
			// unselectButton
			// 
			this.helpProvider1.SetHelpString(this.unselectButton, "Remove check marks from all names.");
			this.unselectButton.Location = new System.Drawing.Point(88, 224);
			this.unselectButton.Name = "unselectButton";
			this.helpProvider1.SetShowHelp(this.unselectButton, true);
			this.unselectButton.Size = new System.Drawing.Size(72, 23);
			this.unselectButton.TabIndex = 44;
			this.unselectButton.Text = "Uncheck All";
			this.unselectButton.Click += new System.EventHandler(this.unselectButton_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(352, 256);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(224, 72);
			this.label2.TabIndex = 45;
			this.label2.Text = "Each management processor device that can be configured for directories is listed" +
    " here. Please select those which are to be put into the directory by placing a c" +
    "heckmark next to it.";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(352, 336);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(224, 72);
			this.label4.TabIndex = 46;
			this.label4.Text = "Nothing is done to the directory in this step. You can create and clear names as " +
    "many times as you like until you are satisfied with the results. When you are sa" +
    "tisfied click \"Next\".";
			// 
			// firstNameButton
			// 
			this.helpProvider1.SetHelpString(this.firstNameButton, "In some cases it might be better to have one device object in the directory repres" +
        "ent multiple management processors. Selecting this button will generate the same" +
        " name as what is in the first row for all other management processors. ");
			this.firstNameButton.Location = new System.Drawing.Point(352, 224);
			this.firstNameButton.Name = "firstNameButton";
			this.helpProvider1.SetShowHelp(this.firstNameButton, true);
			this.firstNameButton.Size = new System.Drawing.Size(224, 23);
			this.firstNameButton.TabIndex = 47;
			this.firstNameButton.Text = "First Name Used By All";
			this.firstNameButton.Click += new System.EventHandler(this.firstNameButton_Click);
			// 
			// Name
			// 
			this.Controls.Add(this.firstNameButton);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.unselectButton);
			this.Controls.Add(this.selectButton);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.riloeListName);
			this.Controls.Add(this.clearButton);
			this.Controls.Add(this.genNamesButton);
			this.Name = "Name";
			this.Size = new System.Drawing.Size(584, 448);
			this.groupBox1.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// For checked rows only, the name becomes the prefix plus the Network Address column
		/// (sub-item 1) plus the suffix.
		/// </summary>
		private void CopyNetworkNames()
		{
			foreach(ListViewItem item in riloeListName.Items)
				if (item.Checked)
					item.Text = prefixBox.Text + item.SubItems[1].Text + suffixBox.Text;
		}

		private void CopyDNSNames()
		{
			foreach(ListViewItem item in riloeListName.Items)
				if (item.Checked)
				{
					// Rows whose DNS Name column (sub-item 3) is empty fall back to the network
					// address, so every checked row still gets a name.
					if (item.SubItems[3].Text.Length == 0)
						item.Text = prefixBox.Text + item.SubItems[1].Text + suffixBox.Text;
					else
						item.Text = prefixBox.Text + item.SubItems[3].Text + suffixBox.Text;
				}
		}

		/// <summary>
		/// Numbers the checked rows one after another from the index box. With prefix "MP", index
		/// "5" and suffix "_N", three checked rows become MP5_N, MP6_N and MP7_N. Unchecked rows
		/// are skipped and use up no number.
		/// </summary>
		private void GenerateNames()
		{
			int j = 0;
			// An empty, non-numeric or out-of-range index is ignored, so numbering starts at 0.
			try
			{
				j = System.Convert.ToInt32(indexBox.Text, 10);
			}
			catch
			{
			}

			foreach(ListViewItem item in riloeListName.Items)
				if (item.Checked)
				{
					item.Text = prefixBox.Text + j.ToString() + suffixBox.Text;
					j++;
				}
		}

		private void genNamesButton_Click(object sender, System.EventArgs e)
		{
			// The settings are saved before naming, so they persist even when no row is checked.
			// The same radio-button order decides both the saved scheme and the naming method.
			LatchSettings();

			if (useNetworkButton.Checked)
				CopyNetworkNames();
			else if (useDNSButton.Checked)
				CopyDNSNames();
			else
				GenerateNames();

			// Once names exist, the shared wizard button changes from skipping this page to
			// advancing past it.
			if (this.nextButton.Text == "Skip >")
				this.nextButton.Text = "Next >";
		}

		private void clearButton_Click(object sender, System.EventArgs e)
		{
			// Clears the name of every row, checked or not.
			foreach(ListViewItem item in riloeListName.Items)
				item.Text = "";
		}

		/// <summary>
		/// Writes the four settings under Software\MellaDor\MPScanner in the local-machine hive,
		/// creating the keys if needed. It uses the same value names and scheme strings the
		/// constructor reads back. Access and security failures are swallowed, so in that case the
		/// settings are simply not stored.
		/// </summary>
		private void LatchSettings()
		{
			try
			{
				Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey sk1 = rk.OpenSubKey("Software", true);

				Microsoft.Win32.RegistryKey sk2 = sk1.CreateSubKey("MellaDor");

				Microsoft.Win32.RegistryKey sk3 = sk2.CreateSubKey("MPScanner");

				sk3.SetValue("prefix", prefixBox.Text);
				sk3.SetValue("suffix", suffixBox.Text);
				sk3.SetValue("index", indexBox.Text);

				if (useNetworkButton.Checked) sk3.SetValue("nameScheme", "NETWORK");
				else if (useDNSButton.Checked) sk3.SetValue("nameScheme", "DNS");
				else sk3.SetValue("nameScheme", "CREATE");

				sk3.Close();
				sk2.Close();
				sk1.Close();
			}
			catch(UnauthorizedAccessException)
			{
				;
			}
			catch(System.Security.SecurityException)
			{
			}
		}

		private void selectButton_Click(object sender, System.EventArgs e)
		{
			foreach(ListViewItem item in riloeListName.Items)
				item.Checked = true;
		}

		private void unselectButton_Click(object sender, System.EventArgs e)
		{
			foreach(ListViewItem item in riloeListName.Items)
				item.Checked = false;
		}

		private void firstNameButton_Click(object sender, System.EventArgs e)
		{
			// Copies the name in row 0 to every row, checked or not. Does nothing when the list is
			// empty.
			if (riloeListName.Items.Count > 0 && riloeListName.Items[0].SubItems.Count > 0)
			{
				string name = riloeListName.Items[0].SubItems[0].Text;
				foreach(ListViewItem item in riloeListName.Items)
					item.SubItems[0].Text = name;
			}
		}

		/// <summary>
		/// Fixed heading text for this page.
		/// </summary>
		public string title
		{
			get { return "Name the management processors"; }
		}

		public string description
		{
			get { return "Objects will be created in the directory using the names you specify for these discovered management processors."; }
		}

		private void indexBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Only numeric characters and backspace (code 8) reach the box. Any other key is
			// marked handled and dropped.
			if (!Char.IsNumber(e.KeyChar))
			{
				if ((int)e.KeyChar != 8)
				{
					e.Handled = true;
				}
			}
		}
	}
}
