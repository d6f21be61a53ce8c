/*
 * A multi-page Windows Forms wizard in a single form. Wizard_Load builds every page control once,
 * stacks them at the same spot and hides all but the welcome page. The Next and Back handlers then
 * work out the current page by testing which one is Visible, in a fixed order. Going forward, a
 * CopyFrom… method clears the next page's list view and rebuilds it from the previous page's rows,
 * reordering sub-item columns and dropping filtered rows. The Back, Next and Cancel buttons are
 * shared with the pages by ref, and Cancel's enabled state also locks or unlocks the other two
 * buttons and the control box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.DirectoryServices;
using NetworkUtils;

namespace OBVOVIK
{
	public partial class Wizard : System.Windows.Forms.Form
	{
        
		// The page classes
		private Welcome welcome;
		private Scan scan;
		private Name name;
		private Firmware firmware;
		private SetupDir setupDir;
		private CreateObject createObject;
		private SelectSchema selectSchema;
		private ConfigGroups configGroups;
		private SimpleChange simpleChange;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.GroupBox groupBox5;
		/// <summary>
		/// The welcome page is placed at headerArea's location and every other page at
		/// headerDivider's location, so only the welcome page starts at the header position.
		/// </summary>
		private System.Windows.Forms.Label headerArea;
		private System.Windows.Forms.GroupBox headerDivider;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button nextButton;
        private System.Windows.Forms.Button backButton;
        private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Label descriptionLabel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The page fields stay null until Wizard_Load runs, so nothing may call the navigation or
		/// copy methods before the form has loaded.
		/// </summary>
		public Wizard()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Each page is parented to this form before it is positioned and hidden, so it draws
		/// inside the wizard. Pages get the shared buttons by ref. ConfigGroups gets selectSchema
		/// by ref, so selectSchema must be created before configGroups.
		/// </summary>
		private void Wizard_Load(object sender, System.EventArgs e)
		{
			// create all the pages
			welcome = new Welcome();
			welcome.Parent = this;
			welcome.Location = headerArea.Location;
			welcome.BringToFront();
			scan = new Scan(ref nextButton);
			scan.Parent = this;
			scan.Location = headerDivider.Location;
			scan.Hide();
			name = new Name(ref nextButton);
			name.Parent = this;
			name.Location= headerDivider.Location;
			name.Hide();
			firmware = new Firmware(ref cancelButton);
			firmware.Parent = this;
			firmware.Location= headerDivider.Location;
			firmware.Hide();
			setupDir = new SetupDir(ref backButton, ref nextButton);
			setupDir.Parent = this;
			setupDir.Location= headerDivider.Location;
			setupDir.Hide();
			createObject = new CreateObject(ref backButton, ref nextButton);
			createObject.Parent = this;
			createObject.Location= headerDivider.Location;
			createObject.Hide();
			selectSchema = new SelectSchema();
			selectSchema.Parent = this;
			selectSchema.Location= headerDivider.Location;
			selectSchema.Hide();
			configGroups = new ConfigGroups(ref nextButton, ref selectSchema);
			configGroups.Parent = this;
			configGroups.Location= headerDivider.Location;
			configGroups.Hide();
			simpleChange = new SimpleChange(ref backButton, ref nextButton);
			simpleChange.Parent = this;
			simpleChange.Location= headerDivider.Location;
			simpleChange.Hide();
			
			// Go to the welcome page
			backButton.Enabled = false;
		}

		/// <summary>
		/// Rebuilds the scan list from the firmware view. Columns 0, 1, 4 and 5 keep their places
		/// and column 3 becomes empty. Column 2 is copied unless it contains "(" anywhere, so a
		/// value like "x (y)" becomes an empty string.
		/// </summary>
		private void CopyFromFirmwareToScan()
		{
			scan.riloeList.Items.Clear();
			foreach (ListViewItem item in firmware.firmwareView.Items) 
			{
				ListViewItem item2 = new ListViewItem(item.Text);
				item2.SubItems.Add(item.SubItems[1].Text);
				if (item.SubItems[2].Text.IndexOf("(") >= 0)
					item2.SubItems.Add("");
				else
					item2.SubItems.Add(item.SubItems[2].Text);
				item2.SubItems.Add("");
				item2.SubItems.Add(item.SubItems[4].Text);
				item2.SubItems.Add(item.SubItems[5].Text);
				scan.riloeList.Items.Add(item2);
			}
		}

		/// <summary>
		/// Only rows whose column 2 is neither "Invalid Login" nor empty are carried over, and each
		/// copied row is checked. The new row is scan columns 0, 1 and 2, then an empty column,
		/// then scan columns 5 and 6.
		/// </summary>
		private void CopyFromScanToFirmware()
		{
			firmware.firmwareView.Items.Clear();
			foreach (ListViewItem item in scan.riloeList.Items) 
			{
				// if login error add to next page 
				if(item.SubItems[2].Text != "Invalid Login" && item.SubItems[2].Text != "")
				{
					ListViewItem item2 = new ListViewItem(item.Text);
					try
					{
						item2.SubItems.Add(item.SubItems[1].Text);
					}
					catch(ArgumentOutOfRangeException)
					{
						continue;
					}
					
					try
					{
						item2.SubItems.Add(item.SubItems[2].Text);
					}
					catch(ArgumentOutOfRangeException)
					{
						continue;
					}
					item2.SubItems.Add("");
					// Missing column 5 or 6 is filled with an empty string, so every copied row
					// still ends up with six columns.
					try
					{
						item2.SubItems.Add(item.SubItems[5].Text);
					}
					catch(ArgumentOutOfRangeException)
					{
						item2.SubItems.Add("");
					}
					try
					{
						item2.SubItems.Add(item.SubItems[6].Text);
					}
					catch(ArgumentOutOfRangeException)
					{
						item2.SubItems.Add("");
					}
					item2.Checked = true;
					firmware.firmwareView.Items.Add(item2);
				}
			}
		}

		/// <summary>
		/// Keeps only checked rows whose column 1 is not "Unknown". A row (a, b, c, x, d, e)
		/// becomes ("", b, c, a, d, e): the item text is empty and the original column 0 moves to
		/// column 3. Every row added here is checked.
		/// </summary>
		private void CopyFromSelectSchemaToName()
		{
			name.riloeListName.Items.Clear();
			foreach (ListViewItem item in selectSchema.riloeListName.Items) 
			{
				if(item.Checked && item.SubItems[1].Text != "Unknown")
				{
					ListViewItem item2 = new ListViewItem("");
					item2.SubItems.Add(item.SubItems[1].Text);
					item2.SubItems.Add(item.SubItems[2].Text);
					item2.SubItems.Add(item.SubItems[0].Text);
					item2.SubItems.Add(item.SubItems[4].Text);
					item2.SubItems.Add(item.SubItems[5].Text);
					item2.Checked = true;
					name.riloeListName.Items.Add(item2);
				}
			}
		}

		/// <summary>
		/// Copies only the rows still checked on the name page and swaps the first two columns. A
		/// row (t, a, b, x, d, e) becomes (a, t, b, "", d, e), and column 3 is blanked.
		/// </summary>
		private void CopyFromNameToCreateObject()
		{
			createObject.riloeListObj.Items.Clear();
			foreach (ListViewItem item in name.riloeListName.Items) 
			{
				if(item.Checked)
				{
					ListViewItem item2 = new ListViewItem(item.SubItems[1].Text);
					item2.SubItems.Add(item.Text);
					item2.SubItems.Add(item.SubItems[2].Text);
					item2.SubItems.Add("");
					item2.SubItems.Add(item.SubItems[4].Text);
					item2.SubItems.Add(item.SubItems[5].Text);
					createObject.riloeListObj.Items.Add(item2);
				}
			}
		}

		/// <summary>
		/// Uses the same filter as CopyFromSelectSchemaToName. A row (a, b, c, x, d, e) becomes (b,
		/// a, c, "N/A", "", d, e), which gives seven columns.
		/// </summary>
		private void CopyFromSelectSchemaToSetupDir()
		{
			setupDir.setupRIBList.Items.Clear();
			foreach (ListViewItem item in selectSchema.riloeListName.Items) 
			{
				if(item.Checked && item.SubItems[1].Text != "Unknown")
				{
					ListViewItem item2 = new ListViewItem(item.SubItems[1].Text);
					item2.SubItems.Add(item.SubItems[0].Text);
					item2.SubItems.Add(item.SubItems[2].Text);
					item2.SubItems.Add("N/A");
					item2.SubItems.Add("");
					item2.SubItems.Add(item.SubItems[4].Text);
					item2.SubItems.Add(item.SubItems[5].Text);
					setupDir.setupRIBList.Items.Add(item2);
				}
			}
		}

		/// <summary>
		/// Copies every row without filtering. A row (a, b, c, x, d, e) becomes (a, b, c, x, "", d,
		/// e, ""), which gives eight columns, one more than the rows built by
		/// CopyFromSelectSchemaToSetupDir.
		/// </summary>
		private void CopyFromCreateObjectToSetupDir()
		{
			setupDir.setupRIBList.Items.Clear();
			foreach (ListViewItem item in createObject.riloeListObj.Items) 
			{
				ListViewItem item2 = new ListViewItem(item.Text);
				item2.SubItems.Add(item.SubItems[1].Text);
				item2.SubItems.Add(item.SubItems[2].Text);
				item2.SubItems.Add(item.SubItems[3].Text);
				item2.SubItems.Add("");
				item2.SubItems.Add(item.SubItems[4].Text);
				item2.SubItems.Add(item.SubItems[5].Text);
				item2.SubItems.Add("");
				setupDir.setupRIBList.Items.Add(item2);
			}
		}

		/// <summary>
		/// Same filter as the other SelectSchema copies. A row (a, b, c, x, d, e) becomes (b, a, c,
		/// "", d, e).
		/// </summary>
		private void CopyFromSelectSchemaToSimple()
		{
			simpleChange.setupRIBList.Items.Clear();
			foreach (ListViewItem item in selectSchema.riloeListName.Items) 
			{
				if(item.Checked && item.SubItems[1].Text != "Unknown")
				{
					ListViewItem item2 = new ListViewItem(item.SubItems[1].Text);
					item2.SubItems.Add(item.SubItems[0].Text);
					item2.SubItems.Add(item.SubItems[2].Text);
					item2.SubItems.Add("");
					item2.SubItems.Add(item.SubItems[4].Text);
					item2.SubItems.Add(item.SubItems[5].Text);
					simpleChange.setupRIBList.Items.Add(item2);
				}
			}
		}

		/// <summary>
		/// The list is rebuilt only while scan.UpdateWizardPages is true, and the flag is cleared
		/// first. Going Back to firmware and then Next again keeps the existing schema rows and
		/// their check states unless the scan page has set the flag again.
		/// </summary>
		private void CopyFromScanToSelectSchema()
		{
			if(scan.UpdateWizardPages == true)
			{
				scan.UpdateWizardPages = false;
				selectSchema.riloeListName.Items.Clear();
				foreach (ListViewItem item in scan.riloeList.Items) 
				{
					if(item.SubItems[1].Text != "Unknown")
					{
						// The new item takes scan column 3 as its text, then scan columns 0, 1, 4,
						// 5 and 6. SetCheck is applied before the item is added to the list.
						ListViewItem item2 = new ListViewItem(item.SubItems[3].Text);
						item2.SubItems.Add(item.SubItems[0].Text);
						item2.SubItems.Add(item.SubItems[1].Text);
						item2.SubItems.Add(item.SubItems[4].Text);
						item2.SubItems.Add(item.SubItems[5].Text);
						item2.SubItems.Add(item.SubItems[6].Text);
						selectSchema.SetCheck(ref item2);
						selectSchema.riloeListName.Items.Add(item2);
					}
				}
			}

		}

		/// <summary>
		/// Dispatches on the first visible page in this order. Each branch fills the next page's
		/// list, hides the current page, shows the next one and copies its title and description
		/// into the header labels.
		/// </summary>
		private void nextButton_Click(object sender, System.EventArgs e)
		{
			if (welcome.Visible)
			{
				// from welcome to scan
				backButton.Enabled = true;
				nextButton.Enabled = true;
				welcome.Hide();
				scan.Show();
				titleLabel.Text = scan.title;
				descriptionLabel.Text = scan.description;
			}  
			else if (scan.Visible)
			{
				// fill the firmware list
				// go on to firmware list
				CopyFromScanToFirmware();
				// The firmware list is copied from the scan list before Stop is called and the
				// page is hidden.
				scan.Stop();
				scan.Hide();
				firmware.Show();
				titleLabel.Text = firmware.title;
				descriptionLabel.Text = firmware.description;
			}
			
			else if (firmware.Visible)
			{
				// fill the schema list
				// go on to schema selection
				CopyFromScanToSelectSchema();
				firmware.Hide();
				selectSchema.Show();
				titleLabel.Text = selectSchema.title;
				descriptionLabel.Text = selectSchema.description;
			}
			else if (selectSchema.Visible)
			{
				selectSchema.Hide();
				selectSchema.LatchSettings();
				// LatchSettings runs before schemaMethod is read. EXTENDED_SCHEMA goes to name,
				// SCHEMALESS goes to configGroups, and any other value goes straight to
				// simpleChange.
				if(selectSchema.schemaMethod == SelectSchema.METHOD.EXTENDED_SCHEMA) 
				{
					CopyFromSelectSchemaToName();
					name.Show();
					titleLabel.Text = name.title;
					descriptionLabel.Text = name.description;
				}
				else if (selectSchema.schemaMethod == SelectSchema.METHOD.SCHEMALESS) 
				{
					configGroups.Show();
					configGroups.Settings(selectSchema.localAccountsEnabled, selectSchema.directoriesEnabled);
					titleLabel.Text = configGroups.title;
					descriptionLabel.Text = configGroups.description;
				}
				else 
				{
					CopyFromSelectSchemaToSimple();
					simpleChange.Settings(createObject.DirAddress, "", "", "", "", selectSchema.localAccountsEnabled, selectSchema.directoriesEnabled, false, null);
					simpleChange.Show();
					titleLabel.Text = simpleChange.title;
					descriptionLabel.Text = simpleChange.description;
					// simpleChange is the last page on this route, so Next is disabled and Cancel
					// is relabelled Done.
					nextButton.Enabled = false;
					cancelButton.Text = "Done";
				}
			}
			else if (name.Visible)
			{
				// from name to create object
				CopyFromNameToCreateObject();
				name.Hide();
				createObject.Show();
				titleLabel.Text = createObject.title;
				descriptionLabel.Text = createObject.description;
			}
			else if (createObject.Visible)
			{
				// go to setupDirectory - clear next button
				nextButton.Enabled = false;
				cancelButton.Text = "Done";
				CopyFromCreateObjectToSetupDir();
				string dirLoginName, dirPassword, ribPassword;
				// GetParms supplies the login name and both passwords through out parameters.
				// These are passed to setupDir.Settings along with createObject's address and
				// port.
				createObject.GetParms(out dirLoginName, out dirPassword, out ribPassword);
				createObject.Hide();
				setupDir.Settings(createObject.DirAddress, createObject.DirPort, dirLoginName, dirPassword, ribPassword, selectSchema.localAccountsEnabled, selectSchema.directoriesEnabled, false, null);
				setupDir.Show();
				titleLabel.Text = setupDir.title;
				descriptionLabel.Text = setupDir.description;
			}
			else if (configGroups.Visible)
			{
				// go to setupDirectory - clear next button
				CopyFromSelectSchemaToSetupDir();
				nextButton.Enabled = false;
				cancelButton.Text = "Done";
				configGroups.Hide();
				// configGroups.LatchSettings runs before its directory fields are read. This route
				// passes a fixed port "636", an empty fifth argument, true and configGroups.grs,
				// and fills setupDir from the schema list rather than from createObject.
				configGroups.LatchSettings();
				setupDir.Settings(configGroups.directoryAddress, "636", configGroups.dirLogin, configGroups.dirPasswd, "", selectSchema.localAccountsEnabled, selectSchema.directoriesEnabled, true, configGroups.grs);
				setupDir.Show();
				titleLabel.Text = setupDir.title;
				descriptionLabel.Text = setupDir.description;
			}
		}

		/// <summary>
		/// Moves one page back without copying any lists, so the earlier page keeps whatever rows
		/// it already had. The Next label is reset first on every Back click.
		/// </summary>
		private void backButton_Click(object sender, System.EventArgs e)
		{
			nextButton.Text = "Next >";
			if (scan.Visible)
			{
				// go back to the welcome page
				backButton.Enabled = false;
				welcome.Show();
				scan.Hide();
			}
			
			else if (firmware.Visible)
			{
				// go back to scanning
				scan.Show();
				firmware.Hide();
				titleLabel.Text = scan.title;
				descriptionLabel.Text = scan.description;
			}
			else if (selectSchema.Visible)
			{
				// go back to the firmware page
				firmware.Show();
				selectSchema.Hide();
				titleLabel.Text = firmware.title;
				descriptionLabel.Text = firmware.description;
			}
			else if (name.Visible)
			{
				// go back to the previous page
				selectSchema.Show();
				name.Hide();
				titleLabel.Text = selectSchema.title;
				descriptionLabel.Text = selectSchema.description;
			}
			else if (createObject.Visible)
			{
				// go back to the name page
				name.Show();
				createObject.Hide();
				titleLabel.Text = name.title;
				descriptionLabel.Text = name.description;
			}
			else if (setupDir.Visible)
			{
				// go back to the previous page
				nextButton.Enabled = true;
				cancelButton.Text = "Cancel";
				setupDir.Hide();
				// setupDir is reached from createObject on the extended route and from
				// configGroups otherwise. schemaMethod picks which of the two to return to. Next
				// is re-enabled and Cancel relabelled because the forward move had changed them.
				if(selectSchema.schemaMethod == SelectSchema.METHOD.EXTENDED_SCHEMA) 
				{
					createObject.Show();
					titleLabel.Text = createObject.title;
					descriptionLabel.Text = createObject.description;
				}
				else 
				{
					configGroups.Show();
					titleLabel.Text = configGroups.title;
					descriptionLabel.Text = configGroups.description;
				}
			}
			else if (configGroups.Visible)
			{
				nextButton.Enabled = true;
				cancelButton.Text = "Cancel";
				selectSchema.Show();
				configGroups.Hide();
				titleLabel.Text = selectSchema.title;
				descriptionLabel.Text = selectSchema.description;

			}
			else if (simpleChange.Visible)
			{
				nextButton.Enabled = true;
				cancelButton.Text = "Cancel";
				selectSchema.Show();
				simpleChange.Hide();
				titleLabel.Text = selectSchema.title;
				descriptionLabel.Text = selectSchema.description;
			}
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Exits the application whether the button reads Cancel or Done.
			Application.Exit();
		}

		/// <summary>
		/// Whenever Cancel is disabled, Next, Back and the form's control box are disabled too.
		/// Enabling Cancel again turns all three back on and resets Next's label, whichever page is
		/// showing.
		/// </summary>
		private void cancelButton_EnableChanged(object sender, System.EventArgs e)
		{
			if(cancelButton.Enabled)
			{
				nextButton.Text = "Next >";
				nextButton.Enabled = true;
				backButton.Enabled = true;
				this.ControlBox = true;
			}
			else
			{
				nextButton.Enabled = false;
				backButton.Enabled = false;
				this.ControlBox = false;
			}
		}
	}
	/// <summary>
	/// A value type holding two public string fields, dn and priv. Assigning it copies both
	/// strings.
	/// </summary>
	public struct GroupSetting
	{
		public string dn;
		public string priv;
	};
}
