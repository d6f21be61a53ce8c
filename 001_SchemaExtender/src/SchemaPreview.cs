using System;
using System.Xml;
using System.Windows.Forms;

namespace SchemaExtender
{
	/// <summary>
	/// Shows what the chosen schema files will add: their attributes and classes.
	/// </summary>
	public class SchemaPreview : UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TextBox previewBox;

		public SchemaPreview()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Lists each file's attributes and classes, read from the files in the order given.
		/// </summary>
		public void SetXMLFiles(string[] files)
		{
			string text = "";
			foreach (string file in files)
			{
				try
				{
					XmlDocument schema = new XmlDocument();
					schema.XmlResolver = null;
					schema.Load(file);
					XmlElement schemaDef = (XmlElement)schema.SelectSingleNode("//SCHEMADEF");
					text += schemaDef.Attributes[0].Value + " schema:" + Environment.NewLine;
					text += "Attributes:" + Environment.NewLine;
					foreach (XmlElement attribute in schema.SelectNodes("//ATTRIBUTETYPES/ATTRIBUTE"))
						text += "   " + attribute["NAME"].InnerText + "  (" + attribute.GetAttribute("OID") + ")  " + attribute["DESC"].InnerText + Environment.NewLine;
					text += "Classes:" + Environment.NewLine;
					foreach (XmlElement schemaClass in schema.SelectNodes("//OBJECTCLASSES/CLASS"))
						text += "   " + schemaClass["NAME"].InnerText + "  (" + schemaClass.GetAttribute("OID") + ", " + schemaClass.GetAttribute("TYPE") + ")  " + schemaClass["DESC"].InnerText + Environment.NewLine;
				}
				catch (Exception E)
				{
					text += "<ERROR: " + file + ": " + E.Message + ">" + Environment.NewLine;
				}
				text += Environment.NewLine;
			}
			previewBox.Text = text;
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
			this.previewBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// previewBox
			// 
			this.previewBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.previewBox.Location = new System.Drawing.Point(8, 8);
			this.previewBox.Multiline = true;
			this.previewBox.Name = "previewBox";
			this.previewBox.ReadOnly = true;
			this.previewBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.previewBox.WordWrap = false;
			this.previewBox.Size = new System.Drawing.Size(560, 304);
			this.previewBox.TabIndex = 1;
			this.previewBox.Text = "";
			// 
			// SchemaPreview
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.previewBox});
			this.Name = "SchemaPreview";
			this.Size = new System.Drawing.Size(584, 320);
			this.ResumeLayout(false);

		}
		#endregion

		public string title
		{
			get
			{
				return ("Schema Preview");
			}
		}
		public string description
		{
			get
			{
				return ("This page shows the attributes and classes that will be added to the schema.");
			}
		}
	}
}
