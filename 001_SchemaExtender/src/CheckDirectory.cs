using System;
using System.Windows.Forms;

namespace SchemaExtender
{
	/// <summary>
	/// An information page on what the update needs before it starts.
	/// </summary>
	public class CheckDirectory : UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label infoLabel;

		public CheckDirectory()
		{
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
			this.infoLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// infoLabel
			// 
			this.infoLabel.Location = new System.Drawing.Point(16, 16);
			this.infoLabel.Name = "infoLabel";
			this.infoLabel.Size = new System.Drawing.Size(552, 288);
			this.infoLabel.TabIndex = 0;
			this.infoLabel.Text = "Before the schema is extended, make sure that:" + Environment.NewLine + Environment.NewLine +
				"  - the directory server answers on the network from this computer," + Environment.NewLine +
				"  - you have the name or address of the server and, if it is not the default, its LDAP port," + Environment.NewLine +
				"  - the login you will give may change the schema (on Active Directory, a member of Schema Admins)," + Environment.NewLine +
				"  - on Active Directory, you run this against the schema master." + Environment.NewLine + Environment.NewLine +
				"A schema extension cannot be undone. Back up the directory first.";
			// 
			// CheckDirectory
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.infoLabel});
			this.Name = "CheckDirectory";
			this.Size = new System.Drawing.Size(584, 320);
			this.ResumeLayout(false);

		}
		#endregion

		public string title
		{
			get
			{
				return ("Before You Begin");
			}
		}
		public string description
		{
			get
			{
				return ("This page lists what the schema update needs.");
			}
		}
	}
}
