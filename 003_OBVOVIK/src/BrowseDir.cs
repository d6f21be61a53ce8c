/*
 * Lets a user browse an LDAP directory one level at a time and pick a distinguished name, which
 * the caller reads back through Dn after the dialog closes. The constructor probes the server
 * through RootDSE to choose the bind authentication, then lists the children of the parent of the
 * starting path. RefreshListView is the one place that binds and fills the list, and every
 * navigation handler sets currentRootPath before calling it. Selecting an item builds a DN from
 * its name plus currentRootPath, activating it descends there, and the up button strips the first
 * RDN.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.DirectoryServices;

namespace OBVOVIK
{
	public class BrowseDir : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.Button openButton;
		private System.Windows.Forms.Button cancelButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private string dirAddress;
		private string userName;
		private string password;
		private System.Windows.Forms.ColumnHeader NameCol;
		private System.Windows.Forms.ColumnHeader category;
		private System.Windows.Forms.ImageList largeImageList;
		private System.Windows.Forms.ComboBox selectedItem;
		private System.Windows.Forms.Button upOne;
		/// <summary>
		/// Starting DN passed by the caller; cancelButton_Click puts it back in the text box so Dn
		/// returns it unchanged after Cancel.
		/// </summary>
		private string rootPath;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox typeBox;
		/// <summary>
		/// DN whose children are listed now. ParentPath and listView_SelectedIndexChanged build new
		/// DNs from it, so it must match what RefreshListView actually listed.
		/// </summary>
		private string currentRootPath;
		private System.Windows.Forms.ImageList imageListSmall;
		private System.Windows.Forms.Button layoutButton;
		/// <summary>
		/// Static, so it is shared by all instances and keeps the result of the most recent
		/// GetDirectoryServer call; EDirectory exposes it to other code.
		/// </summary>
		private static bool eDirectory = false;
		private System.DirectoryServices.AuthenticationTypes authentication;
		private TypeFilter typeFilter;
		/// <summary>
		/// Stays false until the constructor ends, so typeBox_SelectedIndexChanged skips the
		/// refresh fired when the constructor sets SelectedIndex.
		/// </summary>
		private bool initialized = false;
		/// <summary>
		/// Applied to the list on every refresh; layoutButton_Click switches it between List and
		/// Details.
		/// </summary>
		private System.Windows.Forms.View view = System.Windows.Forms.View.List;

		/// <summary>
		/// Reads defaultNamingContext from RootDSE to tell the directory kind. If it reads, the
		/// server is treated as Active Directory and binds use Secure|ServerBind. If it fails, it
		/// is treated as eDirectory and binds use ServerBind over SSL. This must run before any
		/// RefreshListView call, because it sets the authentication used there.
		/// </summary>
		private string GetDirectoryServer()
		{
			DirectoryEntry root = new DirectoryEntry("LDAP://" + dirAddress + "/RootDSE");
			
			string newRoot="";
			try
			{
				newRoot = (string) root.Properties["defaultNamingContext"][0];
				
				authentication = AuthenticationTypes.Secure | AuthenticationTypes.ServerBind;
				eDirectory = false;
				System.Diagnostics.Trace.WriteLine("This directory is not EDirectory");
				System.Diagnostics.Trace.WriteLine("The root is: " + newRoot);
			}
			catch
			{
				authentication = AuthenticationTypes.ServerBind | AuthenticationTypes.SecureSocketsLayer;
				eDirectory = true;
				System.Diagnostics.Trace.WriteLine("This directory is EDirectory");
			}
			finally
			{
				root.Close();
			}

			return(newRoot);
		}

		/// <summary>
		/// Clears the list and refills it with the direct children of root, binding with the
		/// credentials and the authentication chosen by GetDirectoryServer. Bind or enumeration
		/// errors are traced and rethrown to the caller.
		/// </summary>
		private void RefreshListView(string root)
		{
			listView.Items.Clear();
			listView.View = view;
			currentRootPath = root;
			DirectoryEntry searchRoot;

			// An empty root always binds to the server's own default object, not to a DN.
			if( root.Length > 0 )
			{
				searchRoot = new DirectoryEntry("LDAP://" + dirAddress + "/" + root);
			}
			else
			{
				// The naming context is read here only to fill currentRootPath and the text box,
				// so that later DN building and ParentPath have a base; the bind below still uses
				// the bare server path.
				if( eDirectory == false)
				{
					DirectoryEntry dse = new DirectoryEntry("LDAP://" + dirAddress + "/RootDSE");
					try
					{
						root = (string) dse.Properties["defaultNamingContext"][0];
					}
					catch
					{
						root="";
					}
					currentRootPath = root;
					selectedItem.Text = root;
					dse.Close();
				}
				searchRoot = new DirectoryEntry("LDAP://" + dirAddress); 
			}

			searchRoot.AuthenticationType = authentication;
			searchRoot.Password = password;
			searchRoot.Username = userName;

			// Children are fetched lazily, so a bad path or bad credentials usually fail inside
			// the foreach and reach the catch below.
			DirectoryEntries children = searchRoot.Children;
			try
			{
				foreach(DirectoryEntry child in children)
				{
					// Default image 2; the item is shown only if one of the branches below adds
					// it. "All types" shows every class; "Groups" shows GROUP and BUILTINDOMAIN;
					// the roles entry shows HPQLOMV100 and HPQROLE; "Containers" matches no
					// condition, so it shows only the five classes tested without a filter check.
					ListViewItem item = new ListViewItem(child.Name, 2);
					item.SubItems.Add(child.SchemaClassName);

					System.Diagnostics.Trace.WriteLine("Found object '" + child.Name + "'. Schema class name is '" + child.SchemaClassName + "'.");

					if( child.SchemaClassName.ToUpper() == "HPQTARGET" && (string) typeBox.SelectedItem == "All types" )
					{
						item.ImageIndex = 1;
						listView.Items.Add(item);
					}
					else if( child.SchemaClassName.ToUpper() == "HPQLOMV100" &&
						( (string) typeBox.SelectedItem == "All types" || (string) typeBox.SelectedItem == "HP Roles") )
					{
						item.ImageIndex = 4;
						listView.Items.Add(item);
					}
					else if( child.SchemaClassName.ToUpper() == "HPQROLE" && 
						((string) typeBox.SelectedItem == "All types" || (string) typeBox.SelectedItem == "HP Roles") )
					{
						item.ImageIndex = 4;
						listView.Items.Add(item);
					}
					else if( child.SchemaClassName.ToUpper() == "HPQPOLICY" && (string) typeBox.SelectedItem == "All types" )
					{
						item.ImageIndex = 4;
						listView.Items.Add(item);
					}
					else if( child.SchemaClassName.ToUpper() == "GROUP" &&
						((string) typeBox.SelectedItem == "All types" || (string) typeBox.SelectedItem == "Groups") )
					{
						item.ImageIndex = 2;
						listView.Items.Add(item);
					}
					else if( child.SchemaClassName.ToUpper() == "BUILTINDOMAIN"  &&
						((string) typeBox.SelectedItem == "All types" || (string) typeBox.SelectedItem == "Groups") )
					{
						item.ImageIndex = 3;
						listView.Items.Add(item);
					}
					else if( child.SchemaClassName.ToUpper() == "INETORGPERSON" && (string) typeBox.SelectedItem == "All types" )
					{
						item.ImageIndex = 5;
						listView.Items.Add(item);
					}
					else if( child.SchemaClassName.ToUpper() == "USER" && (string) typeBox.SelectedItem == "All types" )
					{
						item.ImageIndex = 5;
						listView.Items.Add(item);
					}
					else if( child.SchemaClassName.ToUpper() == "BHPORTALCONFIG" )
					{
						item.ImageIndex = 3;
						listView.Items.Add(item);
					}
					else if( child.SchemaClassName.ToUpper() == "ORGANIZATION" )
					{
						item.ImageIndex = 3;
						listView.Items.Add(item);
					}
					else if( child.SchemaClassName.ToUpper() == "ORGANIZATIONALUNIT" )
					{
						item.ImageIndex = 3;
						listView.Items.Add(item);
					}
					else if( child.SchemaClassName.ToUpper() == "CONTAINER" )
					{
						item.ImageIndex = 6;
						listView.Items.Add(item);
					}
					else if( child.SchemaClassName.ToUpper() == "DOMAIN" )
					{
						item.ImageIndex = 6;
						listView.Items.Add(item);
					}
					else if( (string) typeBox.SelectedItem == "All types" )
					{
						// Classes not named above are shown only under "All types".
						System.Diagnostics.Trace.WriteLine("   WARNING: This schema class name is not recognized. It will be rendered with a folder icon." );

						item.ImageIndex = 6;					// Treat an unknown schema class as a container
						listView.Items.Add(item);
					}
				}
			}
			catch( System.Exception e )
			{
				System.Diagnostics.Trace.Write(e.Message);
				System.Diagnostics.Trace.WriteLine("");
				System.Diagnostics.Trace.Write(e.StackTrace);
				System.Diagnostics.Trace.WriteLine("");

				throw e;
			}
		}

		/// <summary>
		/// Returns whatever the text box holds, which the user may also have typed by hand.
		/// </summary>
		public string Dn
		{
			get
			{
				return selectedItem.Text;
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
		/// Chooses the first entry of the type box; every value except ALL also adds "All types" as
		/// a second choice.
		/// </summary>
		public enum TypeFilter
		{
			CONTAINER,
			ROLE,
			GROUP,
			ALL
		}

		public BrowseDir( string dirAddress, string userName, string password, string rootPath, TypeFilter typeFilter)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.dirAddress = dirAddress;
			this.userName = userName;
			this.password = password;
			this.rootPath = rootPath;
			this.typeFilter = typeFilter;
			currentRootPath = rootPath;
			selectedItem.Text = rootPath;

			// SelectedIndex 0 below makes the filter-specific entry the default.
			switch(typeFilter)
			{
				case TypeFilter.ALL:
					typeBox.Items.Add("All types");
					break;
				case TypeFilter.CONTAINER:
					typeBox.Items.Add("Containers");
					typeBox.Items.Add("All types");
					break;
				case TypeFilter.ROLE:
					typeBox.Items.Add("HP Roles");
					typeBox.Items.Add("All types");
					break;
				case TypeFilter.GROUP:
					typeBox.Items.Add("Groups");
					typeBox.Items.Add("All types");
					break;
			}
			typeBox.SelectedIndex = 0;

			// Called for its side effects on authentication and eDirectory, which RefreshListView
			// needs; the returned naming context is not used here.
			GetDirectoryServer();
			try
			{
				// Lists the parent of the starting DN, so the starting object itself appears as an
				// item. For example "CN=Users,DC=x,DC=com" lists "DC=x,DC=com".
				RefreshListView(ParentPath);
			}
			catch
			{
				try
				{
					// if we're here then the server is probably EDirectory, which doesn't support
					// a search rooted at the default naming context.  Show the list view rooted at
					// the directory itself not the selected DN.
					//
					RefreshListView("");
				}
				catch
				{
					MessageBox.Show(this, "Unable to access " + dirAddress + 
						". Please verify that your login credentials, the directory server address and the distinguished name next to the Browse button are all valid. If unsure of what the distinguished name should be, leave it blank."
						, "ERROR", 
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
					// The form has no window yet, so it is closed as soon as it is shown and
					// ShowDialog returns Cancel.
					this.Load += delegate { this.Close(); };
				}
			}

			initialized = true;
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BrowseDir));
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
			this.listView.Size = new System.Drawing.Size(520, 296);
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
			this.openButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.openButton.Location = new System.Drawing.Point(464, 344);
			this.openButton.Name = "openButton";
			this.openButton.TabIndex = 2;
			this.openButton.Text = "Open";
			this.openButton.Click += new System.EventHandler(this.openButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(464, 368);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// selectedItem
			// 
			this.selectedItem.Location = new System.Drawing.Point(112, 344);
			this.selectedItem.Name = "selectedItem";
			this.selectedItem.Size = new System.Drawing.Size(344, 21);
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
			this.label1.Location = new System.Drawing.Point(16, 344);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 23);
			this.label1.TabIndex = 7;
			this.label1.Text = "Selected Object:";
			// 
			// typeBox
			// 
			this.typeBox.Location = new System.Drawing.Point(112, 368);
			this.typeBox.Name = "typeBox";
			this.typeBox.Size = new System.Drawing.Size(344, 21);
			this.typeBox.TabIndex = 8;
			this.typeBox.SelectedIndexChanged += new System.EventHandler(this.typeBox_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 368);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 23);
			this.label2.TabIndex = 9;
			this.label2.Text = "Object type:";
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
			// BrowseDir
			// 
			this.AcceptButton = this.openButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(554, 400);
			this.ControlBox = false;
			this.Controls.Add(this.layoutButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.typeBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.upOne);
			this.Controls.Add(this.selectedItem);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.openButton);
			this.Controls.Add(this.listView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BrowseDir";
			this.ShowInTaskbar = false;
			this.Text = "Open";
			this.ResumeLayout(false);

		}
		#endregion

		private void listView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Builds the full DN from the item's RDN and the current path, for example "CN=Users"
			// under "DC=x,DC=com" gives "CN=Users,DC=x,DC=com".
			if( listView.SelectedItems.Count == 1)
			{
				selectedItem.Text = listView.SelectedItems[0].Text;
				if( currentRootPath.Length > 0)
					selectedItem.Text += "," + currentRootPath;
			}

		}

		private void listView_ItemActivate(object sender, System.EventArgs e)
		{
			// Descends into the DN built by listView_SelectedIndexChanged; with no single
			// selection it just reloads the current path.
			if( listView.SelectedItems.Count == 1)
			{
				currentRootPath = selectedItem.Text;
			}
			RefreshListView(currentRootPath);
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			selectedItem.Text = rootPath;
		}

		/// <summary>
		/// A path whose upper-cased text starts with "DC" is returned as is, so going up stops at
		/// the domain level. Otherwise the first RDN is dropped: "OU=a,DC=x" gives "DC=x", and
		/// "OU=a" or "" gives "".
		/// </summary>
		private string ParentPath
		{
			get
			{
				if( currentRootPath.ToUpper().IndexOf("DC") == 0 )
					return currentRootPath;
				else
				{
					int pos = currentRootPath.IndexOf(",");
					if( pos == -1 )
						return "";
					else
						return currentRootPath.Substring(pos + 1);
				}
			}
		}

		private void upOne_Click(object sender, System.EventArgs e)
		{
			currentRootPath = ParentPath;
			RefreshListView(currentRootPath);
		}

		/// <summary>
		/// The designer gives this button DialogResult.OK, so closing ends a ShowDialog call with
		/// OK and Dn keeps the selected text.
		/// </summary>
		private void openButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Reloads the current path so the new type filter takes effect.
		/// </summary>
		private void typeBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if( initialized )
				RefreshListView(currentRootPath);
		}

		private void layoutButton_Click(object sender, System.EventArgs e)
		{
			if(view == System.Windows.Forms.View.List)
			{
				view = System.Windows.Forms.View.Details;
			}
			else
			{
				if(view == System.Windows.Forms.View.Details)
				{
					view = System.Windows.Forms.View.List;
				}
			}
			RefreshListView(currentRootPath);
		}
	}
}
