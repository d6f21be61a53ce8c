/*
 * A Windows Forms wizard that shows one page control at a time inside this form and steps through
 * them with Back and Next: welcome, check directory, schema preview, directory setup, then one of
 * two results pages. The current step is never stored; both button handlers find it by testing
 * which page is visible. Files selected on the welcome page are handed to the preview page, and
 * again to the results page together with the setup page's server and login values.
 */
namespace SchemaExtender
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.DirectoryServices;

	/// <summary>
	/// Signature of the callback that nextButton_Click passes to StartUpdate as fud, bound to
	/// FinishedUpdate.
	/// </summary>
	public delegate void FinishedUpdateD();

	public partial class Wizard : System.Windows.Forms.Form
	{
		/// <summary>
		/// Page controls created in Wizard_Load and swapped by Show and Hide; the last four are
		/// public.
		/// </summary>
		Welcome wl;
		CheckDirectory cd;
		public DirectorySetup ds;
		public SchemaPreview sp;
		public Results rs;
		public ResultsNDS rn;

		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.GroupBox groupBox5;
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
			// Owned components are released only on the explicit Dispose path, not during
			// finalization.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Wizard());
		}

		/// <summary>
		/// Builds every page once and parents it to the form, leaving only the welcome page shown,
		/// so Back starts disabled.
		/// </summary>
		private void Wizard_Load(object sender, System.EventArgs e)
		{
			wl = new Welcome();
			wl.Parent = this;
			wl.Location = headerArea.Location;
			wl.BringToFront();

			cd = new CheckDirectory();
			cd.Parent = this;
			cd.Location = headerDivider.Location;
			cd.Hide();

			sp = new SchemaPreview();
			sp.Parent = this;
			sp.Location = headerDivider.Location;
			sp.Hide();

			ds = new DirectorySetup();
			ds.Parent = this;
			ds.Location = headerDivider.Location;
			ds.Hide();

			rs = new Results();
			rs.Parent = this;
			rs.Location = headerDivider.Location;
			rs.Hide();

			rn = new ResultsNDS();
			rn.Parent = this;
			rn.Location = headerDivider.Location;
			rn.Hide();

			backButton.Enabled = false;
		}
		/// <summary>
		/// Target of the FinishedUpdateD callback; it re-enables Back and Cancel, which were
		/// disabled when the update started, while Next stays disabled.
		/// </summary>
		private void FinishedUpdate()
		{
			backButton.Enabled = true;
			cancelButton.Enabled = true;
		}


		/// <summary>
		/// The Visible tests run in page order, and at most one branch runs per click; from the
		/// last results pages nothing happens.
		/// </summary>
		private void nextButton_Click(object sender, System.EventArgs e)
		{
			if (wl.Visible == true)
			{
				// The preview page receives the welcome page's selection before the welcome page
				// is hidden.
				sp.SetXMLFiles(wl.GetSelectedFiles());
				backButton.Enabled = true;
				nextButton.Enabled = true;
				wl.Hide();
				cd.Show();
				titleLabel.Text = cd.title;
				descriptionLabel.Text = cd.description;
			}
			else if (cd.Visible == true)
			{
				cd.Hide();
				sp.Show();
				titleLabel.Text = sp.title;
				descriptionLabel.Text = sp.description;
			}
			else if (sp.Visible == true)
			{
				sp.Hide();
				ds.Show();
				// On the setup page Next starts the install, so it is relabelled; Back restores
				// the label.
				nextButton.Text = "Install";
				titleLabel.Text = ds.title;
				descriptionLabel.Text = ds.description;
			}
			else if (ds.Visible == true)
			{
				FinishedUpdateD fud = new FinishedUpdateD(FinishedUpdate);
				// All three buttons are disabled while the update runs, and Cancel now reads
				// Finish.
				nextButton.Enabled = false;
				backButton.Enabled = false;
				cancelButton.Enabled = false;
				cancelButton.Text = "Finish";
				ds.LatchSettings();
				ds.Hide();
				// The edButton choice picks ResultsNDS or Results; both get the same arguments,
				// with the file list read again from the welcome page.
				if (ds.edButton.Checked == true)
				{
					rn.Show();
					titleLabel.Text = rn.title;
					descriptionLabel.Text = rn.description;
					rn.StartUpdate(wl.GetSelectedFiles(),ds.serverName.Text,ds.port.Text, ds.useSSL.Checked, ds.loginName.Text, ds.password.Text, fud);
				}
				else
				{
					rs.Show();
					titleLabel.Text = rs.title;
					descriptionLabel.Text = rs.description;
					rs.StartUpdate(wl.GetSelectedFiles(),ds.serverName.Text,ds.port.Text, ds.useSSL.Checked, ds.loginName.Text, ds.password.Text, fud);
				}
			}
		}

		private void backButton_Click(object sender, System.EventArgs e)
		{
			if (cd.Visible == true)
			{
				backButton.Enabled = false;
				wl.Show();
				cd.Hide();
			}
			else if (sp.Visible == true)
			{
				cd.Show();
				sp.Hide();
				titleLabel.Text = cd.title;
				descriptionLabel.Text = cd.description;
			}
			else if (ds.Visible == true)
			{
				sp.Show();
				ds.Hide();
				nextButton.Text = "Next";
				titleLabel.Text = sp.title;
				descriptionLabel.Text = sp.description;
			}
			else if (rs.Visible == true)
			{
				// Leaving a results page returns to setup with Next still labelled Install and
				// Cancel relabelled back to Cancel.
				backButton.Enabled = true;
				nextButton.Enabled = true;
				ds.Show();
				rs.Hide();
				titleLabel.Text = ds.title;
				descriptionLabel.Text = ds.description;
				cancelButton.Text = "Cancel";
			}
			else if (rn.Visible == true)
			{
				backButton.Enabled = true;
				nextButton.Enabled = true;
				ds.Show();
				rn.Hide();
				titleLabel.Text = ds.title;
				descriptionLabel.Text = ds.description;
				cancelButton.Text = "Cancel";
			}
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Exits the application, both as Cancel and as Finish after an install.
			Application.Exit();
		}

	}
}
