using System;
using System.IO;
using System.Windows.Forms;

namespace SchemaExtender
{
	/// <summary>
	/// The first page: the user picks the schemas to import. The files and what each depends on
	/// are kept in a FileDictionary, which puts a needed core schema ahead of the files that use
	/// it.
	/// </summary>
	public class Welcome : UserControl
	{
		private const string coreName = "Core Schema";
		private const string lightsOutName = "Lights-Out Management";

		private FileDictionary files;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label welcomeLabel;
		private System.Windows.Forms.Label chooseLabel;
		private System.Windows.Forms.CheckedListBox schemaList;

		public Welcome()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			files = new FileDictionary();
			LoadFiles();
			foreach (string name in files.GetNames())
				schemaList.Items.Add(name, true);
		}

		/// <summary>
		/// The schema files ship in the schemas folder beside the program.
		/// </summary>
		private void LoadFiles()
		{
			string folder = Path.Combine(Path.GetDirectoryName(typeof(Welcome).Assembly.Location), "schemas");
			string lightsOutFile = Path.Combine(folder, "LightsOutSchema.xml");

			files.Reset();
			files.Add(Path.Combine(folder, "CoreSchema.xml"), coreName, "");
			files.Add(lightsOutFile, lightsOutName, "");
			files.AddDependency(lightsOutFile, coreName);
		}

		/// <summary>
		/// The paths of the chosen files in import order. The dictionary is loaded anew each time,
		/// since it keeps its selection marks until Reset.
		/// </summary>
		public string[] GetSelectedFiles()
		{
			string[] names = new string[schemaList.CheckedItems.Count];
			schemaList.CheckedItems.CopyTo(names, 0);
			LoadFiles();
			return files.BuildFileList(names);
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
			this.welcomeLabel = new System.Windows.Forms.Label();
			this.chooseLabel = new System.Windows.Forms.Label();
			this.schemaList = new System.Windows.Forms.CheckedListBox();
			this.SuspendLayout();
			// 
			// welcomeLabel
			// 
			this.welcomeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.welcomeLabel.Location = new System.Drawing.Point(24, 24);
			this.welcomeLabel.Name = "welcomeLabel";
			this.welcomeLabel.Size = new System.Drawing.Size(552, 48);
			this.welcomeLabel.TabIndex = 0;
			this.welcomeLabel.Text = "Welcome to the Schema Extender";
			// 
			// chooseLabel
			// 
			this.chooseLabel.Location = new System.Drawing.Point(24, 80);
			this.chooseLabel.Name = "chooseLabel";
			this.chooseLabel.Size = new System.Drawing.Size(552, 48);
			this.chooseLabel.TabIndex = 1;
			this.chooseLabel.Text = "This wizard adds the attributes and classes of the schemas you choose to your directory. " +
				"Choose the schemas to import; a schema that another one needs is imported with it.";
			// 
			// schemaList
			// 
			this.schemaList.CheckOnClick = true;
			this.schemaList.Location = new System.Drawing.Point(24, 136);
			this.schemaList.Name = "schemaList";
			this.schemaList.Size = new System.Drawing.Size(552, 124);
			this.schemaList.TabIndex = 2;
			// 
			// Welcome
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.schemaList,
																		  this.chooseLabel,
																		  this.welcomeLabel});
			this.Name = "Welcome";
			this.Size = new System.Drawing.Size(600, 390);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
