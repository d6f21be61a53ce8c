/*
 * Lets a user browse an LDAP directory and build a semicolon-separated list of distinguished
 * names. The constructor seeds the role list from the caller's string, probes the server once to
 * choose the bind type and whether it is eDirectory, then lists the top level. Each navigation
 * step (activating an item, Up, changing type or layout) re-queries the children of
 * currentRootPath through RefreshListView. Selecting an item writes its full DN into the Object
 * box, and Add to Role List copies it from there. The caller reads the result through Dn after the
 * dialog closes, and EDirectory reports the static probe result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.DirectoryServices;
using System.Diagnostics;

namespace OBVOVIK
{
	/// <summary>
	/// Dialog for browsing the directory and collecting role distinguished names.
	/// </summary>
	public class BrowseRole : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.Button openButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.IContainer components;

		private string dirAddress;
		private string userName;
		private string password;
		private System.Windows.Forms.ImageList largeImageList;
		private System.Windows.Forms.ComboBox selectedItem;
		private System.Windows.Forms.Button upOne;
		/// <summary>
		/// Set to empty in the constructor and restored into the Object box by Cancel.
		/// </summary>
		private string rootPath;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox typeBox;
		/// <summary>
		/// DN of the container being listed. Empty means the server root, which is used when the
		/// server is eDirectory or defaultNamingContext cannot be read.
		/// </summary>
		private string currentRootPath;
		private System.Windows.Forms.ImageList imageListSmall;
		private System.Windows.Forms.Button layoutButton;
        private System.DirectoryServices.AuthenticationTypes authentication;
		private System.Windows.Forms.ColumnHeader NameCol;
		private System.Windows.Forms.ColumnHeader category;
        /// <summary>
        /// Static, so it holds the result of the latest GetDirectoryServer call from any instance
        /// and is false until one has run.
        /// </summary>
        private static bool eDirectory = false;
		private System.Windows.Forms.ListBox roleList;
		private System.Windows.Forms.Button doneButton;
		private System.Windows.Forms.Button clearButton;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button clearItemButton;
		/// <summary>
		/// Stays false while the constructor runs. This keeps the type box's first selection from
		/// refreshing before the bind type is known, and makes RefreshListView rethrow instead of
		/// leaving a half-built dialog.
		/// </summary>
		private bool initialized = false;
		/// <summary>
		/// Applied to the list view on every refresh, so it overrides the designer's Details view
		/// and the first listing shows as List.
		/// </summary>
		private System.Windows.Forms.View view = View.List;

		public BrowseRole(string dirAddress, string userName, string password, string roles)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.dirAddress = dirAddress;
			this.userName = userName;
			this.password = password;

			this.rootPath = "";
			this.currentRootPath = "";
			this.selectedItem.Text = rootPath;

			this.typeBox.Items.Add("HP Roles");
			this.typeBox.Items.Add("All types");
			// Setting the index raises SelectedIndexChanged, which the initialized guard turns
			// into a no-op.
			this.typeBox.SelectedIndex = 0;

			AddRolesToList(roles);


			// Must run before the first refresh, because it sets authentication and eDirectory,
			// which RefreshListView reads.
			GetDirectoryServer();
			// currentRootPath is still empty here, so ParentPath yields an empty string and the
			// listing starts at the naming context or server root.
			RefreshListView(this.ParentPath);
			initialized = true;
		}

		/// <summary>
		/// Probes the server's RootDSE for defaultNamingContext. If it can be read, binding uses
		/// Secure plus ServerBind. If the read throws, the server is treated as eDirectory and
		/// binding uses ServerBind over SSL.
		/// </summary>
		private void GetDirectoryServer()
		{
			DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + this.dirAddress + "/RootDSE");
			string rootDomain = "";
			try
			{
				// The stored user name and password are not set on this entry.
				rootDomain = (string)rootDSE.Properties["defaultNamingContext"][0];
				authentication = AuthenticationTypes.Secure |
                                 AuthenticationTypes.ServerBind;
				eDirectory = false;  //Assume this is not EDirectory
				Trace.WriteLine("This directory is not EDirectory");
				Trace.WriteLine("The root is: " + rootDomain);
			}
			catch
			{
				authentication = AuthenticationTypes.ServerBind | AuthenticationTypes.SecureSocketsLayer;
				eDirectory = true;
				Trace.WriteLine("This directory is EDirectory");
			}
			finally
			{
				rootDSE.Close();
			}

		}

		/// <summary>
		/// Lists the children of the entry at root, filtered by the type box, and makes root the
		/// current path. An empty root resolves to defaultNamingContext unless the server is
		/// eDirectory; in that case the bare server address is bound instead.
		/// </summary>
		private void RefreshListView(string root)
		{
			this.listView.Items.Clear();
			this.listView.View = this.view;
			currentRootPath = root;
			DirectoryEntry dsEntry;

			if (root.Length > 0)
			{
				dsEntry = new DirectoryEntry("LDAP://" + this.dirAddress +"/" + root);
			}
			else
			{
				if (!eDirectory)
				{
					DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + this.dirAddress + "/RootDSE");	
					try 
					{
						root = (string)rootDSE.Properties["defaultNamingContext"][0];
					}
					catch
					{
						root = "";
					}
					Trace.WriteLine("The root is: " + root);
					// Recording the resolved context means a DN built later from an item plus
					// currentRootPath is complete rather than just a relative name.
					currentRootPath = root;
					rootDSE.Close();
				}
				if (root.Length == 0)
				{
					dsEntry = new DirectoryEntry("LDAP://" + this.dirAddress);
				}
				else
				{
					dsEntry = new DirectoryEntry("LDAP://" + this.dirAddress + "/" + root);
				}
			}

			// Bind type and credentials must be set before Children is enumerated, since the bind
			// happens lazily; the foreach inside the try is where enumeration errors are caught.
			dsEntry.AuthenticationType = authentication;

			dsEntry.Password = password;
			dsEntry.Username = userName;
			
			DirectoryEntries dsEntries = dsEntry.Children;
			try 
			{
				foreach (DirectoryEntry aEntity in dsEntries)
				{
					ListViewItem item1 = new ListViewItem(aEntity.Name, 2);
					item1.SubItems.Add(aEntity.SchemaClassName);
					Trace.WriteLine("Found object '" + aEntity.Name + "'. Schema class name is '" + aEntity.SchemaClassName + "'.");
					// Class names are compared upper-cased, so matching ignores case. With HP
					// Roles selected, only hpqRole objects, restricted hpqLOMv100 objects and the
					// container classes further down are shown; All types shows every child.
					if ((aEntity.SchemaClassName.ToUpper().Equals("HPQTARGET")) &&
						((string)this.typeBox.SelectedItem).Equals("All types"))
					{
						item1.ImageIndex = 1;
						this.listView.Items.Add(item1);
					}
					else if (aEntity.SchemaClassName.ToUpper().Equals("HPQLOMV100"))
					{
						//Check for restrictions
						bool restrictedItem = false;
						// An hpqLOMv100 counts as restricted when either the target-membership or
						// the time-restriction attribute is present, whatever its value.
						foreach (string pname in aEntity.Properties.PropertyNames)
						{
							Trace.WriteLine(">>>" + pname);
							if ((pname.ToUpper().Equals("hpqTargetMembership".ToUpper()))||
								(pname.ToUpper().Equals("hpqRoleTimeRestriction".ToUpper())))
							{
								restrictedItem = true;
								Trace.WriteLine("+++(1) Adding " + item1.Text + " to list view.");
								item1.ImageIndex = 4;	//Use the restricted image
								if (((((string)this.typeBox.SelectedItem).Equals("All types")) ||
									(((string)this.typeBox.SelectedItem).Equals("HP Roles"))))
								{
									Trace.WriteLine("+++(2) Adding " + item1.Text + " to list view.");
									this.listView.Items.Add(item1);
								}
								break;  //No need to check any more properties.
							}
						}
						if (!restrictedItem)
						{
							item1.ImageIndex = 1;	//Use the permitted image.
							if (((string)this.typeBox.SelectedItem).Equals("All types"))
							{
								this.listView.Items.Add(item1);
							}
						}
					}
					else if (aEntity.SchemaClassName.ToUpper().Equals("HPQROLE"))
					{
                        if ((((string)this.typeBox.SelectedItem).Equals("All types")) ||
                            (((string)this.typeBox.SelectedItem).Equals("HP Roles")))
                        {
                            item1.ImageIndex = 4;
                            this.listView.Items.Add(item1);
                        }
					}
					else if (aEntity.SchemaClassName.ToUpper().Equals("HPQPOLICY"))
					{
						if (((string)this.typeBox.SelectedItem).Equals("All types"))
						{
							item1.ImageIndex = 4;
							this.listView.Items.Add(item1);
						}
					}
					else if (aEntity.SchemaClassName.ToUpper().Equals("GROUP"))
					{
						if (((string)this.typeBox.SelectedItem).Equals("All types"))
						{
							item1.ImageIndex = 2;
							this.listView.Items.Add(item1);
						}
					}
					else if (aEntity.SchemaClassName.ToUpper().Equals("INETORGPERSON"))
					{
						if (((string)this.typeBox.SelectedItem).Equals("All types"))
						{
							item1.ImageIndex = 5;
							this.listView.Items.Add(item1);
						}
					}
					else if (aEntity.SchemaClassName.ToUpper().Equals("USER"))
					{
						if (((string)this.typeBox.SelectedItem).Equals("All types"))
						{
							item1.ImageIndex = 5;
							this.listView.Items.Add(item1);
						}
					}
					else if (aEntity.SchemaClassName.ToUpper().Equals("BHPORTALCONFIG"))
					{
						// This class and the container classes after it are shown under either
						// type choice, which keeps downward navigation possible while filtering to
						// roles.
						item1.ImageIndex = 3;
						this.listView.Items.Add(item1);
					}
					else if (aEntity.SchemaClassName.ToUpper().Equals("ORGANIZATION"))
					{
						item1.ImageIndex = 3;
						this.listView.Items.Add(item1);
					}
					else if (aEntity.SchemaClassName.ToUpper().Equals("ORGANIZATIONALUNIT"))
					{
						item1.ImageIndex = 3;
						this.listView.Items.Add(item1);
					}
					else if (aEntity.SchemaClassName.ToUpper().Equals("CONTAINER"))
					{
						item1.ImageIndex = 6;
						this.listView.Items.Add(item1);
					}
					else if (aEntity.SchemaClassName.ToUpper().Equals("DOMAIN"))
					{
						item1.ImageIndex = 6;
						this.listView.Items.Add(item1);
					}
					else if (((string)this.typeBox.SelectedItem).Equals("All types"))
					{
						Trace.WriteLine("   WARNING: This schema class name is not recognized. It will be rendered with a folder icon.");
						item1.ImageIndex = 6;
						this.listView.Items.Add(item1);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.Write(ex.Message);
				Trace.WriteLine("");
				Trace.Write(ex.StackTrace);
				Trace.WriteLine("");
                // The error is shown to the user and then rethrown during construction, so a
                // failure there aborts the dialog. Later, from the dialog's own buttons and lists,
                // the empty list stays open and Up leads back.
                MessageBox.Show(this, "Unable to access " + dsEntry.Path + ". Please verify that your login credentials, the directory server address and the distinguished name next to the Browse button are all valid. If unsure of what the distinguished name should be, leave it blank.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
				if (!initialized)
					throw ex;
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BrowseRole));
            this.listView = new System.Windows.Forms.ListView();
            this.NameCol = new System.Windows.Forms.ColumnHeader();
            this.category = new System.Windows.Forms.ColumnHeader();
            this.largeImageList = new System.Windows.Forms.ImageList(this.components);
            this.imageListSmall = new System.Windows.Forms.ImageList(this.components);
            this.openButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.selectedItem = new System.Windows.Forms.ComboBox();
            this.upOne = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.typeBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.layoutButton = new System.Windows.Forms.Button();
            this.roleList = new System.Windows.Forms.ListBox();
            this.doneButton = new System.Windows.Forms.Button();
            this.clearButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.clearItemButton = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView
            // 
            this.listView.Alignment = System.Windows.Forms.ListViewAlignment.Default;
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.NameCol,
            this.category});
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView.LargeImageList = this.largeImageList;
            this.listView.Location = new System.Drawing.Point(16, 40);
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(520, 200);
            this.listView.SmallImageList = this.imageListSmall;
            this.listView.Sorting = System.Windows.Forms.SortOrder.Descending;
            this.listView.TabIndex = 0;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.ItemActivate += new System.EventHandler(this.listView_ItemActivate);
            this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
            // 
            // NameCol
            // 
            this.NameCol.Text = "Name";
            this.NameCol.Width = 250;
            // 
            // category
            // 
            this.category.Text = "Schema Class Name";
            this.category.Width = 280;
            // 
            // largeImageList
            // 
            this.largeImageList.ImageSize = new System.Drawing.Size(32, 32);
            this.largeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("largeImageList.ImageStream")));
            this.largeImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // imageListSmall
            // 
            this.imageListSmall.ImageSize = new System.Drawing.Size(16, 16);
            this.imageListSmall.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListSmall.ImageStream")));
            this.imageListSmall.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // openButton
            // 
            this.openButton.Location = new System.Drawing.Point(408, 24);
            this.openButton.Name = "openButton";
            this.openButton.Size = new System.Drawing.Size(96, 23);
            this.openButton.TabIndex = 2;
            this.openButton.Text = "Add to Role List";
            this.openButton.Click += new System.EventHandler(this.openButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(32, 496);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(96, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // selectedItem
            // 
            this.selectedItem.Location = new System.Drawing.Point(112, 24);
            this.selectedItem.Name = "selectedItem";
            this.selectedItem.Size = new System.Drawing.Size(288, 21);
            this.selectedItem.TabIndex = 4;
            // 
            // upOne
            // 
            this.upOne.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.upOne.Image = ((System.Drawing.Image)(resources.GetObject("upOne.Image")));
            this.upOne.Location = new System.Drawing.Point(464, 8);
            this.upOne.Name = "upOne";
            this.upOne.Size = new System.Drawing.Size(32, 24);
            this.upOne.TabIndex = 5;
            this.upOne.Click += new System.EventHandler(this.upOne_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 23);
            this.label1.TabIndex = 7;
            this.label1.Text = "Object:";
            // 
            // typeBox
            // 
            this.typeBox.Location = new System.Drawing.Point(112, 48);
            this.typeBox.Name = "typeBox";
            this.typeBox.Size = new System.Drawing.Size(288, 21);
            this.typeBox.TabIndex = 8;
            this.typeBox.SelectedIndexChanged += new System.EventHandler(this.typeBox_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 23);
            this.label2.TabIndex = 9;
            this.label2.Text = "Type:";
            // 
            // layoutButton
            // 
            this.layoutButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.layoutButton.Image = ((System.Drawing.Image)(resources.GetObject("layoutButton.Image")));
            this.layoutButton.Location = new System.Drawing.Point(504, 8);
            this.layoutButton.Name = "layoutButton";
            this.layoutButton.Size = new System.Drawing.Size(32, 23);
            this.layoutButton.TabIndex = 11;
            this.layoutButton.Click += new System.EventHandler(this.layoutButton_Click);
            // 
            // roleList
            // 
            this.roleList.Location = new System.Drawing.Point(16, 24);
            this.roleList.Name = "roleList";
            this.roleList.Size = new System.Drawing.Size(488, 69);
            this.roleList.TabIndex = 12;
            this.roleList.SelectedIndexChanged += new System.EventHandler(this.roleList_SelectedIndexChanged);
            // 
            // doneButton
            // 
            this.doneButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.doneButton.Location = new System.Drawing.Point(424, 496);
            this.doneButton.Name = "doneButton";
            this.doneButton.Size = new System.Drawing.Size(96, 23);
            this.doneButton.TabIndex = 13;
            this.doneButton.Text = "Done";
            this.doneButton.Click += new System.EventHandler(this.doneButton_Click);
            // 
            // clearButton
            // 
            this.clearButton.Location = new System.Drawing.Point(408, 104);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(96, 23);
            this.clearButton.TabIndex = 14;
            this.clearButton.Text = "Clear List";
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.clearItemButton);
            this.groupBox1.Controls.Add(this.roleList);
            this.groupBox1.Controls.Add(this.clearButton);
            this.groupBox1.Location = new System.Drawing.Point(16, 344);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(520, 144);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Role List";
            // 
            // clearItemButton
            // 
            this.clearItemButton.Enabled = false;
            this.clearItemButton.Location = new System.Drawing.Point(16, 104);
            this.clearItemButton.Name = "clearItemButton";
            this.clearItemButton.Size = new System.Drawing.Size(96, 23);
            this.clearItemButton.TabIndex = 15;
            this.clearItemButton.Text = "Clear Item";
            this.clearItemButton.Click += new System.EventHandler(this.clearItemButton_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.openButton);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.typeBox);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.selectedItem);
            this.groupBox2.Location = new System.Drawing.Point(16, 248);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(520, 88);
            this.groupBox2.TabIndex = 16;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Selected Role";
            // 
            // BrowseRole
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(554, 536);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.doneButton);
            this.Controls.Add(this.layoutButton);
            this.Controls.Add(this.upOne);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.listView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BrowseRole";
            this.ShowInTaskbar = false;
            this.Text = "Open";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
		private void listView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.listView.SelectedItems.Count == 1)
			{
				// Item text is the entry's relative name, such as CN=Admins. Appending the current
				// path gives the full DN: listing OU=Roles,DC=a,DC=b yields
				// CN=Admins,OU=Roles,DC=a,DC=b.
				this.selectedItem.Text = this.listView.SelectedItems[0].Text;
				if (this.currentRootPath.Length > 0)
				{
					this.selectedItem.Text = this.selectedItem.Text + "," + this.currentRootPath;
				}
			}
		}

		private void listView_ItemActivate(object sender, System.EventArgs e)
		{
			if (this.listView.SelectedItems.Count == 1)
			{
				// Relies on the Object box already holding the full DN written by the selection
				// handler; text typed into the box is used as the path just the same.
				currentRootPath = this.selectedItem.Text;
			}
			RefreshListView(currentRootPath);
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// The button's DialogResult of Cancel closes the dialog; the role list itself is left
			// unchanged.
			this.selectedItem.Text = rootPath;
		}

		/// <summary>
		/// Strips the first RDN from currentRootPath, so OU=Roles,DC=a,DC=b gives DC=a,DC=b. A path
		/// starting with DC (any case) is returned unchanged, so Up stops there, and a path with no
		/// comma gives an empty string, meaning the server root.
		/// </summary>
		private string ParentPath
		{
			get
			{
				if (currentRootPath.ToUpper().IndexOf("DC") == 0)
				{
					return currentRootPath;
				}
				int index = currentRootPath.IndexOf(",");
				if (index == -1)
				{
					return "";
				}
				return currentRootPath.Substring(index + 1);
			}
		}

		private void upOne_Click(object sender, System.EventArgs e)
		{
			currentRootPath = this.ParentPath;
			this.RefreshListView(currentRootPath);
		}

		private void openButton_Click(object sender, System.EventArgs e)
		{
			bool containsItem = false;

			// Duplicates are found by exact, case-sensitive string comparison, so the same DN in
			// different case is added again.
			foreach (string content in this.roleList.Items)
			{
				if (content == this.selectedItem.Text)
				{
					containsItem = true;
				}
			}
			if (!containsItem)
			{
				this.roleList.Items.Add(this.selectedItem.Text);
			}
			else
			{
                MessageBox.Show(this, "This item already exists on the list. It will not be re-added.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void typeBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (initialized)
			{
				RefreshListView(currentRootPath);
			}
		}

		private void layoutButton_Click(object sender, System.EventArgs e)
		{
			if (this.view == View.List)
			{
				this.view = View.Details;
			}
			else if (this.view == View.Details)
			{
				this.view = View.List;
			}
			// Refreshing re-queries the directory as well as applying the new view.
			this.RefreshListView(currentRootPath);
		}

		private void doneButton_Click(object sender, System.EventArgs e)
		{		
			// The designer gives this button DialogResult OK, which the caller sees after Close.
			this.Close();
		}

		private void clearButton_Click(object sender, System.EventArgs e)
		{
			this.roleList.Items.Clear();
		}

		private void clearItemButton_Click(object sender, System.EventArgs e)
		{
			if (this.roleList.SelectedItem != null)
			{
				this.roleList.Items.Remove(this.roleList.SelectedItem);
			}
		}

		/// <summary>
		/// Splits the caller's semicolon-separated DNs, the same format Dn produces. An empty
		/// string adds nothing, while empty segments, such as from a trailing semicolon, become
		/// empty entries.
		/// </summary>
		private void AddRolesToList(string roles)
		{
			if (roles.Length > 0)
			{
				string[] roleNames = roles.Split(';');

				foreach (string roleName in roleNames)
				{
					this.roleList.Items.Add(roleName);
				}
			}
		}
		/// <summary>
		/// Joins the role list with semicolons and no trailing separator: entries A and B give A;B,
		/// and an empty list gives an empty string.
		/// </summary>
		public string Dn
		{
			get
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				foreach (string content in this.roleList.Items)
				{
					if (sb.Length > 0)
					{
						sb.Append(";");
					}
					sb.Append(content.ToString());
				}
				return sb.ToString();
			}
		}

        public static bool EDirectory
        {
            get
            {
                return eDirectory;
            }
        }

		/// <summary>
		/// Clear Item is enabled only while a role is selected; the designer starts it disabled.
		/// </summary>
		private void roleList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.roleList.SelectedItem != null)
			{
				this.clearItemButton.Enabled = true;
			}
			else
			{
				this.clearItemButton.Enabled = false;
			}
		}
	}
}
