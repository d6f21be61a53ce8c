using System;
using System.Windows.Forms;

namespace OBVOVIK
{
	/// <summary>
	/// The wizard's first page. It sits over the header area and only shows the welcome text.
	/// </summary>
	public class Welcome : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Label welcomeText;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Welcome()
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
			this.titleLabel = new System.Windows.Forms.Label();
			this.welcomeText = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.titleLabel.Location = new System.Drawing.Point(24, 24);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(552, 48);
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Text = "Welcome to the Directories Migration Wizard";
			// 
			// welcomeText
			// 
			this.welcomeText.Location = new System.Drawing.Point(24, 88);
			this.welcomeText.Name = "welcomeText";
			this.welcomeText.Size = new System.Drawing.Size(552, 400);
			this.welcomeText.TabIndex = 1;
			this.welcomeText.Text = "This wizard prepares management processors for directory use. It will:" + Environment.NewLine + Environment.NewLine +
				"  - find the management processors at the network addresses you give," + Environment.NewLine +
				"  - upgrade the firmware of those that need it," + Environment.NewLine +
				"  - select how the processors will use the directory," + Environment.NewLine +
				"  - name the processors and create their objects in the directory," + Environment.NewLine +
				"  - configure the processors with the directory settings." + Environment.NewLine + Environment.NewLine +
				"You will need a login that is common to the management processors and, to create objects, " +
				"a directory account that may create objects in the chosen containers." + Environment.NewLine + Environment.NewLine +
				"Click Next to continue.";
			// 
			// Welcome
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.welcomeText);
			this.Controls.Add(this.titleLabel);
			this.Name = "Welcome";
			this.Size = new System.Drawing.Size(600, 518);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
