using System;
using System.Windows.Forms;

namespace OBVOVIK
{
	/// <summary>
	/// Warns, before an export, that the file will hold the management processors' logins and
	/// passwords in plain text. Once the user asks not to be warned again, SkipWarning is true,
	/// kept in the registry beside the pages' other settings.
	/// </summary>
	public class SavePasswords : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label warningText;
		private System.Windows.Forms.CheckBox skipBox;
		private System.Windows.Forms.Button okButton;
		private bool skipWarning = false;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SavePasswords()
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			try
			{
				Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey hklmSubKey = hklm.OpenSubKey("Software\\MellaDor\\MPScanner");
				if (hklmSubKey != null)
					skipWarning = (hklmSubKey.GetValue("skipPasswordWarning").ToString() == "true");
			}
			catch{}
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
			this.warningText = new System.Windows.Forms.Label();
			this.skipBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// warningText
			// 
			this.warningText.Location = new System.Drawing.Point(16, 16);
			this.warningText.Name = "warningText";
			this.warningText.Size = new System.Drawing.Size(360, 64);
			this.warningText.TabIndex = 0;
			this.warningText.Text = "The exported file will hold the login name and password of every management processor " +
				"in the list in plain text. Keep the file where only you can read it.";
			// 
			// skipBox
			// 
			this.skipBox.Location = new System.Drawing.Point(16, 88);
			this.skipBox.Name = "skipBox";
			this.skipBox.Size = new System.Drawing.Size(272, 24);
			this.skipBox.TabIndex = 1;
			this.skipBox.Text = "Do not show this warning again.";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(304, 88);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(72, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// SavePasswords
			// 
			this.AcceptButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(392, 128);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.skipBox);
			this.Controls.Add(this.warningText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SavePasswords";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Saving Passwords";
			this.ResumeLayout(false);

		}
		#endregion

		private void okButton_Click(object sender, System.EventArgs e)
		{
			if (!skipBox.Checked)
				return;
			skipWarning = true;
			try
			{
				Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey hklmSoftware = hklm.OpenSubKey("Software", true);
				Microsoft.Win32.RegistryKey hklmSKH = hklmSoftware.CreateSubKey("MellaDor");
				Microsoft.Win32.RegistryKey hklmSKHS = hklmSKH.CreateSubKey("MPScanner");
				hklmSKHS.SetValue("skipPasswordWarning", "true");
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

		public bool SkipWarning
		{
			get
			{
				return skipWarning;
			}
		}
	}
}
