using System;
using System.Xml;
using System.Threading;
using System.DirectoryServices;
using System.Windows.Forms;

namespace SchemaExtender
{
	/// <summary>
	/// The eDirectory counterpart of Results, on the same page: an LDAP v3 directory without
	/// Active Directory's schema objects takes each attribute and class as an attributeTypes or
	/// objectClasses value of the subschema entry that the root DSE names.
	/// </summary>
	public class ResultsNDS : Results
	{
		string[] selectedFiles;
		string directoryServer;
		string portName;
		string userName;
		string password;
		AuthenticationTypes authentication;

		FinishedUpdateD finishedUpdate;

		/// <summary>
		/// Appends to the results box on the thread that owns it (null empties the box), since
		/// Mono's text box fails when it is drawn while another thread changes its text.
		/// </summary>
		private void Report(string text)
		{
			if (resultsBox.InvokeRequired)
				resultsBox.Invoke(new MethodInvoker(delegate { Report(text); }));
			else if (text == null)
				resultsBox.Text = "";
			else
				resultsBox.AppendText(text);
		}

		private DirectoryEntry Bind(string path)
		{
			DirectoryEntry entry = new DirectoryEntry("LDAP://" + path);
			entry.Username = userName;
			entry.Password = password;
			entry.AuthenticationType = authentication;
			return entry;
		}

		/// <summary>
		/// One name as it is, several as "( a $ b )".
		/// </summary>
		private static string List(XmlNodeList names)
		{
			if (names.Count == 1)
				return ((XmlElement)names[0]).GetAttribute("NAME");
			string list = "(";
			foreach (XmlElement name in names)
				list += (list.Length > 1 ? " $ " : " ") + name.GetAttribute("NAME");
			return list + " )";
		}

		/// <summary>
		/// A quoted description of RFC 4512, where a quote is written \27 and a backslash \5C.
		/// </summary>
		private static string Quoted(string text)
		{
			return "'" + text.Replace("\\", "\\5C").Replace("'", "\\27") + "'";
		}

		private static string Part(string keyword, XmlNodeList names)
		{
			return (names.Count > 0) ? " " + keyword + " " + List(names) : "";
		}

		private void AddDefinition(DirectoryEntry subschema, string attribute, string definition)
		{
			Report(definition + Environment.NewLine);
			try
			{
				subschema.Properties[attribute].Add(definition);
				subschema.CommitChanges();
				Report("<SUCCESS>" + Environment.NewLine + Environment.NewLine);
			}
			catch (Exception E)
			{
				// A definition the directory refuses is reported, and the next one is still sent.
				subschema.RefreshCache();
				Report("<WARNING: " + E.Message + ">" + Environment.NewLine + Environment.NewLine);
			}
		}

		void ExtendSchema(string inputName, DirectoryEntry subschema)
		{
			XmlDocument schema = new XmlDocument();
			schema.XmlResolver = null;
			schema.Load(inputName);
			XmlElement schemaDef = (XmlElement)schema.SelectSingleNode("//SCHEMADEF");
			Report("Sending " + schemaDef.Attributes[0].Value + " schema:" + Environment.NewLine);
			Report("******************************************************************" + Environment.NewLine + Environment.NewLine);

			foreach (XmlElement attribute in schemaDef.SelectNodes("ATTRIBUTETYPES/ATTRIBUTE"))
			{
				AddDefinition(subschema, "attributeTypes", "( " + attribute.GetAttribute("OID")
					+ " NAME '" + attribute["NAME"].InnerText + "' DESC " + Quoted(attribute["DESC"].InnerText)
					+ " SYNTAX " + attribute.GetAttribute("SYNTAX")
					+ (attribute.GetAttribute("SINGLE_VALUE").Equals("TRUE") ? " SINGLE-VALUE" : "") + " )");
			}
			foreach (XmlElement schemaClass in schemaDef.SelectNodes("OBJECTCLASSES/CLASS"))
			{
				AddDefinition(subschema, "objectClasses", "( " + schemaClass.GetAttribute("OID")
					+ " NAME '" + schemaClass["NAME"].InnerText + "' DESC " + Quoted(schemaClass["DESC"].InnerText)
					+ Part("SUP", schemaClass.SelectNodes("SUPERCLASSES/CLASS")) + " " + schemaClass.GetAttribute("TYPE")
					+ Part("MUST", schemaClass.SelectNodes("MUST/ATTRIBUTE"))
					+ Part("MAY", schemaClass.SelectNodes("MAY/ATTRIBUTE")) + " )");
			}
			Report(Environment.NewLine);
		}

		void ExtendSchemaThread()
		{
			Report(null);
			try
			{
				VerifyNetworkAddress(directoryServer);
				VerifyPort(directoryServer, portName);
				if (portName.Length > 0)
					directoryServer += ":" + portName;
				// Reading the root DSE binds with the login given, so a rejected login stops here.
				string subschemaDN = (string)Bind(directoryServer + "/RootDSE").Properties["subschemaSubentry"][0];
				DirectoryEntry subschema = Bind(directoryServer + "/" + subschemaDN);
				foreach (string inputName in selectedFiles)
				{
					if (inputName != null)
						ExtendSchema(inputName, subschema);
				}
				Report("<DONE.>" + Environment.NewLine);
			}
			catch (Exception E)
			{
				Report("<ERROR: " + E.Message + ">" + Environment.NewLine);
			}
			finally
			{
				finishedUpdate();
			}
		}

		public new void StartUpdate(string[] selectedFiles, string directoryServer, string portName, bool useSSL,
			string userName, string password, FinishedUpdateD finishedUpdate)
		{
			this.selectedFiles = selectedFiles;
			this.directoryServer = directoryServer;
			this.portName = portName;
			this.userName = userName;
			this.password = password;
			this.finishedUpdate = finishedUpdate;
			authentication = useSSL ? AuthenticationTypes.SecureSocketsLayer : AuthenticationTypes.ServerBind;
			// StartUpdate returns at once, and finishedUpdate signals completion.
			new Thread(new ThreadStart(this.ExtendSchemaThread)).Start();
		}

		public new string description
		{
			get
			{
				return ("This page shows the results of updating the schema in eDirectory.");
			}
		}
	}
}
