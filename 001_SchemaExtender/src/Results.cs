/*
 * Extends an Active Directory schema from XML definition files and reports each step in a
 * read-only text box. StartUpdate stores the server, port, credentials and file list in fields and
 * starts a worker thread. That thread checks the server, port and binds, appends the port to the
 * server name, looks up the schema naming context and then reads each file. Within a file,
 * ExtendSchema hands the attribute section to ParseAttributeTypes and the class section to
 * ParseObjectClasses, which create attributeSchema and classSchema entries under the schema
 * container, and it asks the server to refresh its schema cache after each section. Display
 * specifiers are then installed, and the finishedUpdate callback runs whatever the outcome, with
 * all output going through ResultsBox, which moves Text reads and writes onto the control's owning
 * thread.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using System.Threading;
using System.DirectoryServices;
using Microsoft.Win32;
using NetworkUtils;

namespace SchemaExtender
{
	/// <summary>
	/// Summary description for Results.
	/// </summary>
	public class Results : UserControl
	{
		/// <summary>
		/// Run settings copied in by StartUpdate and read by the worker thread; directoryServer
		/// changes during the run, gaining ":port" once VerifySettings has passed.
		/// </summary>
		string[] selectedFiles;
		string directoryServer;
		string portName;
		string userName;
		string password;
		string schemaDN;
		/// <summary>
		/// Bind flags for the schema writes: None from this initializer, set to FastBind by
		/// StartUpdate when a server is named, then ORed with SecureSocketsLayer or Secure.
		/// </summary>
		AuthenticationTypes authentication = AuthenticationTypes.None;

		/// <summary>
		/// Lookup table from an LDAP syntax OID, as found in the XML's SYNTAX attribute, to the
		/// attributeSyntax and oMSyntax values written for a new attribute; the three fields of one
		/// row belong together.
		/// </summary>
		syntaxMapElement[] syntaxMap;
		Thread updateThread;

		/// <summary>
		/// Called from the worker thread in ExtendSchemaThread's finally block, so it runs after
		/// both success and failure.
		/// </summary>
		FinishedUpdateD finishedUpdate;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Declared as TextBox, but InitializeComponent stores a ResultsBox here, which is what
		/// moves writes from the worker thread onto the UI thread.
		/// </summary>
		public System.Windows.Forms.TextBox resultsBox;

		private struct syntaxMapElement
		{
			public String ldapOID;
			public String x500OID;
			public uint   MSADsyn;
		}

		public Results()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Six rows, filled column by column below; ParseAttributeTypes scans every row for an
			// exact ldapOID match.
			syntaxMap = new syntaxMapElement[6];

			syntaxMap[0].ldapOID = "1.3.6.1.4.1.1466.115.121.1.7";	// Boolean
			syntaxMap[1].ldapOID = "1.3.6.1.4.1.1466.115.121.1.12";	// DN
			syntaxMap[2].ldapOID = "1.3.6.1.4.1.1466.115.121.1.15";	// Directory String
			syntaxMap[3].ldapOID = "1.3.6.1.4.1.1466.115.121.1.26";	// IA5 String
			syntaxMap[4].ldapOID = "1.3.6.1.4.1.1466.115.121.1.27";	// Integer
			syntaxMap[5].ldapOID = "1.3.6.1.4.1.1466.115.121.1.40";	// Octet String

			syntaxMap[0].x500OID = "2.5.5.8";	// Boolean
			syntaxMap[1].x500OID = "2.5.5.1";	// DN
			syntaxMap[2].x500OID = "2.5.5.4";	// Directory String
			syntaxMap[3].x500OID = "2.5.5.5";	// IA5 String
			syntaxMap[4].x500OID = "2.5.5.9";	// Integer
			syntaxMap[5].x500OID = "2.5.5.10";	// Octet String
	
			syntaxMap[0].MSADsyn = 1;	// Boolean
			syntaxMap[1].MSADsyn = 127;	// DN
			syntaxMap[2].MSADsyn = 20;	// Directory String
			syntaxMap[3].MSADsyn = 22;	// IA5 String
			syntaxMap[4].MSADsyn = 2;	// Integer
			syntaxMap[5].MSADsyn = 4;	// Octet String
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
			this.resultsBox = new ResultsBox();
			this.SuspendLayout();
			// 
			// resultsBox
			// 
			this.resultsBox.AcceptsReturn = true;
			this.resultsBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.resultsBox.Location = new System.Drawing.Point(8, 8);
			this.resultsBox.Multiline = true;
			this.resultsBox.Name = "resultsBox";
			this.resultsBox.ReadOnly = true;
			this.resultsBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.resultsBox.Size = new System.Drawing.Size(560, 304);
			this.resultsBox.TabIndex = 1;
			this.resultsBox.Text = "";
			// 
			// Results
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.resultsBox});
			this.Name = "Results";
			this.Size = new System.Drawing.Size(584, 320);
			this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Pings the server and, when it does not answer, writes an error line and throws, which
		/// stops the run before any bind. An empty address skips the check.
		/// </summary>
		protected void VerifyNetworkAddress(string networkAddress)
		{
			if (networkAddress.Length <= 0)
				return;
			Ping        ping     = new Ping();
			bool        active;
	
			active = ping.PingHost (networkAddress, 10, 1, 250);

			if (!active)
			{
				resultsBox.Text += "<ERROR: " + networkAddress + " is not responding.>"+Environment.NewLine;
				throw new SystemException ("Network address is invalid.");
			}
		}

		/// <summary>
		/// The probe runs only when both address and port are given. Port text that is not a number
		/// makes Convert.ToInt32 throw, and that exception ends the run through
		/// ExtendSchemaThread's catch.
		/// </summary>
		protected void VerifyPort(string networkAddress, string portNumber)
		{
			if (networkAddress.Length <= 0)
				return;
			if (portNumber.Length <= 0)
				return;
			Ping        ping = new Ping();
			bool        active;
	
			active = ping.ProbePort(networkAddress, Convert.ToInt32(portNumber));
			if (!active)
			{
				resultsBox.Text += "<ERROR: Port not responding.>"+Environment.NewLine;
				throw new SystemException ("Network address is invalid.");
			}
		}

		private void VerifyDirectory(string networkAddress, string portNumber)
		{
			DirectoryEntry	rootDSE = new DirectoryEntry ();
			String			namingContext;

			rootDSE.Path = "LDAP://";
			if (networkAddress.Length > 0)
			{
                rootDSE.Path += networkAddress;
                rootDSE.AuthenticationType = AuthenticationTypes.FastBind;
            }
			if (portNumber.Length > 0)
			{
                rootDSE.Path += ":" + portNumber;
            }
			rootDSE.Path += "/RootDSE";
			try
			{
				namingContext = (String)rootDSE.Properties["schemaNamingContext"][0];
			}
			catch (System.Runtime.InteropServices.COMException E)
			{
				resultsBox.Text += "<ERROR: 0x"+E.ErrorCode.ToString("x")+": "+E.Message+">"+Environment.NewLine;
				Console.WriteLine ("VerifyDirectory failed due to: "+E.Message);
				throw E;
			}
		}

		/// <summary>
		/// Reads vendorName and vendorVersion from RootDSE, using ServerBind when a server is named
		/// and the run's authentication flags otherwise; a failed read is caught and ignored, so
		/// this step does not stop the run.
		/// </summary>
		private void VerifyDirectoryVersion(string networkAddress, string portNumber)
		{
			DirectoryEntry	rootDSE = new DirectoryEntry ();
			String			vendorName, vendorVersion;

			rootDSE.Path = "LDAP://";
			rootDSE.AuthenticationType = this.authentication;
			if (networkAddress.Length > 0)
			{
                rootDSE.Path += networkAddress;
                rootDSE.AuthenticationType = AuthenticationTypes.ServerBind;
            }
			if (portNumber.Length > 0)
			{
                rootDSE.Path += ":" + portNumber;
            }
			rootDSE.Path += "/RootDSE";
			try
			{
				vendorName 		= (String)rootDSE.Properties["vendorName"][0];
				vendorVersion 	= (String)rootDSE.Properties["vendorVersion"][0];
			}
			catch
			{
			}
		}

		/// <summary>
		/// Binds to RootDSE with the entered user name and password, so a wrong login surfaces here
		/// as a COMException, written to the box and rethrown before any schema write.
		/// </summary>
		private void VerifyLogin(string networkAddress, string portNumber, string userName, string pwd)
		{
			DirectoryEntry	rootDSE = new DirectoryEntry ();
			String			namingContext;

			rootDSE.Path = "LDAP://";
			rootDSE.Username = userName;
			rootDSE.Password = pwd;
			if (networkAddress.Length > 0)
			{
                rootDSE.Path += networkAddress;
                rootDSE.AuthenticationType = AuthenticationTypes.ServerBind;
			}
			if (portNumber.Length > 0)
			{
                rootDSE.Path += ":" + portNumber;
            }
			rootDSE.Path += "/RootDSE";
			try
			{
				namingContext = (String)rootDSE.Properties["schemaNamingContext"][0];
			}
			catch (System.Runtime.InteropServices.COMException E)
			{
				resultsBox.Text += "<ERROR: 0x"+E.ErrorCode.ToString("x")+": "+E.Message+">"+Environment.NewLine;
				throw E;
			}
		}

		/// <summary>
		/// Set the registry settings to make the schema modifiable
		/// </summary>
		/// <param name="server">Server to update the registry on</param>
		private void VerifyRegistry(string server)
		{
			// Opens HKLM on the named server and sets the NTDS "Schema Update Allowed" value to 1
			// when it is missing or reads as anything but "1"; the key is reopened writable only
			// for that write. Any failure, including a null key from OpenSubKey, lands in the
			// catch, which prints manual steps instead of throwing.
			try
			{
				RegistryKey hklm = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, server);

				RegistryKey currentControlSet = hklm.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\NTDS\\Parameters");
				object val = currentControlSet.GetValue("Schema Update Allowed");
				if ((val == null) || (!val.ToString().Equals("1")))
				{
					RegistryKey currentControlSetSetter = hklm.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\NTDS\\Parameters", true);
					currentControlSetSetter.SetValue("Schema Update Allowed", 1);
				}
			}
			catch
			{
				resultsBox.Text += "Unable to access the registry on " + directoryServer + " in order to make the schema writable. ";
				resultsBox.Text += "Please make sure that " + userName + " has an account and has administrative access. Otherwise, use the ";
				resultsBox.Text += "\"Active Directory Schema\" snap-in to MMC, bring up the \"Operations Master\" dialog box, and check ";
				resultsBox.Text += "\"The Schema may be modified on this Domain Controller\". This might only be necessary if you are running Microsoft";
				resultsBox.Text += " Windows 2000 on the server.";
			}
		}

		/// <summary>
		/// The checks run in this order, and each one that fails throws, so later checks and all
		/// schema writes are skipped. They must run while directoryServer still lacks the port,
		/// since each of them appends the port itself.
		/// </summary>
		void VerifySettings()
		{
			VerifyNetworkAddress(directoryServer);
			VerifyPort(directoryServer, portName);
			
			VerifyDirectory(directoryServer, portName);
			VerifyDirectoryVersion(directoryServer, portName);

			VerifyLogin(directoryServer, portName, userName, password);
		}

		void UpdateSchemaCache()
		{
			DirectoryEntry rootDSE = new DirectoryEntry();

			rootDSE.Password = this.password;
			rootDSE.Username = this.userName;
			rootDSE.AuthenticationType = authentication;

			rootDSE.Path = "LDAP://" + directoryServer;
			if (directoryServer.Length != 0)
				rootDSE.Path += "/";
			rootDSE.Path += "rootDSE";

			rootDSE.Properties["schemaUpdateNow"].Add(1);
			rootDSE.CommitChanges();
		}

		/// <summary>
		/// Stores the schema container's DN from RootDSE's schemaNamingContext in schemaDN for
		/// ExtendSchema. The field is cleared first, so a failed read leaves null instead of a
		/// value from an earlier run. No credentials are set on this bind.
		/// </summary>
		void GetSchemaDN ()
		{
			schemaDN = null;

			DirectoryEntry rootDSE = new DirectoryEntry();
			
			rootDSE.Path = "LDAP://" + directoryServer;
			if (directoryServer.Length != 0)
				rootDSE.Path += "/";
			rootDSE.Path += "RootDSE";
			schemaDN = (String)rootDSE.Properties["schemaNamingContext"][0];
		}

		/// <summary>
		/// Reads from an ATTRIBUTETYPES element to its closing tag and creates one attributeSchema
		/// child of dc for each ATTRIBUTE element. depth records the section's own depth, and the
		/// end tag at that depth returns. topDepth follows each ATTRIBUTE, so its end tag, not the
		/// end tags of NAME or DESC inside it, triggers the write.
		/// </summary>
		void ParseAttributeTypes(XmlTextReader reader, DirectoryEntries dc)
		{
			string attribName = "";
			string attribDesc = "";
			string attribOID = "";
			string attribOMSyntax = "";
			string attribSingleValue = "";
			int depth = reader.Depth;
			int topDepth = reader.Depth;
			bool keepParsing = true;

			resultsBox.Text += "Attributes:" + Environment.NewLine;
			resultsBox.Text += "----------" + Environment.NewLine;

			while ((reader.Read()) && keepParsing)
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
					{
						if (reader.Name.Equals("ATTRIBUTE"))
						{
							topDepth = reader.Depth;
							attribOID = reader.GetAttribute("OID");
							attribOMSyntax = reader.GetAttribute("SYNTAX");
							attribSingleValue = reader.GetAttribute("SINGLE_VALUE");
							// SYNTAX may carry a length bound in braces. Everything from the first
							// '{' is removed, so "1.3.6.1.4.1.1466.115.121.1.15{64}" becomes
							// "1.3.6.1.4.1.1466.115.121.1.15", whatever the bound's length, and a
							// '{' in the first position is left alone.
							int index = attribOMSyntax.IndexOf('{');
							if (index > 0)
							{
								attribOMSyntax = attribOMSyntax.Remove(index);
							}
						}
						else if (reader.Name.Equals("NAME"))
						{
							attribName = reader.ReadString();
						}
						else if (reader.Name.Equals("DESC"))
						{
							attribDesc = reader.ReadString();
						}
						break;
					}
					case XmlNodeType.EndElement:
					{
						// Closing tag of the current ATTRIBUTE: the collected values are echoed
						// and then written as a new entry.
						if (topDepth == reader.Depth)
						{
							resultsBox.Text += attribName + Environment.NewLine;
							resultsBox.Text += "   OID:          " + attribOID + Environment.NewLine;
							resultsBox.Text += "   Syntax:       " + attribOMSyntax + Environment.NewLine;
							resultsBox.Text += "   Single Value: " + attribSingleValue + Environment.NewLine;
							resultsBox.Text += "   Description:  " + attribDesc + Environment.NewLine;
							
							try
							{
								// The entry is named CN=<NAME>, the same NAME becomes cn and
								// lDAPDisplayName, and the OID from the XML becomes attributeID.
								DirectoryEntry newAttribute = dc.Add("CN=" + attribName, "attributeSchema");
								newAttribute.Properties["cn"].Add(attribName);
								newAttribute.Properties["attributeID"].Add(attribOID);
								newAttribute.Properties["description"].Add(attribDesc);
								newAttribute.Properties["lDAPDisplayName"].Add(attribName);
								newAttribute.Properties["showInAdvancedViewOnly"].Add(false);

								// Only the exact text "TRUE" sets isSingleValued; "true", any
								// other text or a missing attribute gives false.
								if ("TRUE".Equals(attribSingleValue))
									newAttribute.Properties["isSingleValued"].Add(true);
								else
									newAttribute.Properties["isSingleValued"].Add(false);
								// When no entry matches, the attribute is committed without
								// attributeSyntax and oMSyntax.
								for (int i = 0; i < syntaxMap.Length; i++)
								{
									if (syntaxMap[i].ldapOID.Equals(attribOMSyntax))
									{
										newAttribute.Properties["attributeSyntax"].Add(syntaxMap[i].x500OID);
										newAttribute.Properties["oMSyntax"].Add((int)syntaxMap[i].MSADsyn);
										break;
									}
								}
								newAttribute.CommitChanges();
								resultsBox.Text += "<SUCCESS>" + Environment.NewLine + Environment.NewLine;
							}
							catch (System.Runtime.InteropServices.COMException E)
							{
								// A COM failure on one attribute is reported as a warning, and
								// parsing goes on to the next attribute.
								resultsBox.Text += "<WARNING 0x" + E.ErrorCode.ToString("x") + ": " + E.Message + ">" + Environment.NewLine + Environment.NewLine;
							}
							catch (UnauthorizedAccessException E)
							{
								// Lack of rights is reported with a hint and rethrown, ending the
								// whole run; the ERROR text already in the box keeps
								// ExtendSchemaThread from adding a second message.
								resultsBox.Text += "<ERROR: " + E.Message + ">" + Environment.NewLine;
								resultsBox.Text += "Verify that " + userName + " is a Schema Administrator for this domain." + Environment.NewLine + Environment.NewLine;
								throw E;
							}
						}
						// The end tag at the section's own depth closes ATTRIBUTETYPES and returns
						// to ExtendSchema, which carries on with the same reader.
						if (depth == reader.Depth)
						{
							return;
						}
						break;
					}
				}
			}
			resultsBox.Text += "\r\n";
		}

		/// <summary>
		/// Uses the same depth scheme as ParseAttributeTypes, applied to CLASS elements under
		/// OBJECTCLASSES. Superclass, MAY and MUST names are queued while a class is read and moved
		/// into subClassOf, mayContain and mustContain when its end tag is reached.
		/// </summary>
		void ParseObjectClasses(XmlTextReader reader, DirectoryEntries dc)
		{
			bool keepParsing = true;
			string attribName = "";
			string attribDesc = "";
			string attribOID = "";
			string attribType = "";
			Queue superClasses = new Queue();
			Queue mayQueue = new Queue();
			Queue mustQueue = new Queue();

			int depth = reader.Depth;
			int topDepth = reader.Depth;


			resultsBox.Text += "Classes:" + Environment.NewLine;
			resultsBox.Text += "-------" + Environment.NewLine;

			while ((reader.Read()) && keepParsing)
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
					{
						if (reader.Name.Equals("CLASS"))
						{
							topDepth = reader.Depth;
							attribOID = reader.GetAttribute("OID");
							attribType = reader.GetAttribute("TYPE");
						}
						else if (reader.Name.Equals("NAME"))
						{
							attribName = reader.ReadString();
						}
						else if (reader.Name.Equals("DESC"))
						{
							attribDesc = reader.ReadString();
						}
						else if (reader.Name.Equals("SUPERCLASSES"))
						{
							// Reads child elements until the first end tag, which is taken as the
							// end of SUPERCLASSES. Children are expected as empty elements such as
							// <CLASS NAME="top"/>, because a child with its own closing tag ends
							// the list at that tag.
							bool done = false;
							while ((done == false) && (reader.Read()))
							{
								switch (reader.NodeType)
								{
									case XmlNodeType.Element:
									{
										if (reader.Name.Equals("CLASS"))
											superClasses.Enqueue(reader.GetAttribute("NAME"));
										break;
									}
									case XmlNodeType.EndElement:
									{
										done = true;
										break;
									}
								}
							}
						}
						else if (reader.Name.Equals("MAY"))
						{
							// Same scan as SUPERCLASSES, queueing the NAME of each ATTRIBUTE for
							// mayContain.
							bool done = false;
							while ((done == false) && (reader.Read()))
							{
								switch (reader.NodeType)
								{
									case XmlNodeType.Element:
									{
										if (reader.Name.Equals("ATTRIBUTE"))
											mayQueue.Enqueue(reader.GetAttribute("NAME"));
										break;
									}
									case XmlNodeType.EndElement:
									{
										done = true;
										break;
									}
								}
							}
						}
						else if (reader.Name.Equals("MUST"))
						{
							// Same scan again, queueing the NAME of each ATTRIBUTE for
							// mustContain.
							bool done = false;
							while ((done == false) && (reader.Read()))
							{
								switch (reader.NodeType)
								{
									case XmlNodeType.Element:
									{
										if (reader.Name.Equals("ATTRIBUTE"))
											mustQueue.Enqueue(reader.GetAttribute("NAME"));
										break;
									}
									case XmlNodeType.EndElement:
									{
										done = true;
										break;
									}
								}
							}
						}
						else if (reader.Name.Equals("ATTRIBUTE"))
						{
							// An ATTRIBUTE element met outside MAY or MUST is only echoed, one
							// line per XML attribute value, and is not added to the class.
							for (int i = 0; i < reader.AttributeCount; i++)
								resultsBox.Text += "Name:          " + reader.GetAttribute(i) + Environment.NewLine;
						}
						break;
					}
					case XmlNodeType.EndElement:
					{
						if (topDepth == reader.Depth)
						{
							resultsBox.Text += attribName + Environment.NewLine;
							resultsBox.Text += "   OID:          " + attribOID + Environment.NewLine;
							resultsBox.Text += "   Type:         " + attribType + Environment.NewLine;
							resultsBox.Text += "   Description:  " + attribDesc + Environment.NewLine;
							
							try
							{
								// NAME fills the RDN, cn and lDAPDisplayName, and the OID becomes
								// governsID.
								DirectoryEntry newClass = dc.Add("CN=" + attribName, "classSchema");
								newClass.Properties["cn"].Add(attribName);
								newClass.Properties["lDAPDisplayName"].Add(attribName);
								newClass.Properties["description"].Add(attribDesc);
								newClass.Properties["governsID"].Add(attribOID);
								newClass.Properties["defaultHidingValue"].Add(true);
								newClass.Properties["showInAdvancedViewOnly"].Add(false);
								// Draining the queues writes the values and also empties them, so
								// the next CLASS starts with empty queues once this point is
								// passed.
								while (superClasses.Count > 0)
								{
									string newSuperClass = (string)superClasses.Dequeue();
									newClass.Properties["subClassOf"].Add(newSuperClass);
									resultsBox.Text += "   Superclass:   " + newSuperClass + Environment.NewLine;
								}
								while (mayQueue.Count > 0)
								{
									string mayString = (string)mayQueue.Dequeue();
									newClass.Properties["mayContain"].Add(mayString);
									resultsBox.Text += "   Attrib (may): " + mayString + Environment.NewLine;
								}
								while (mustQueue.Count > 0)
								{
									string mustString = (string)mustQueue.Dequeue();
									newClass.Properties["mustContain"].Add(mustString);
									resultsBox.Text += "   Attrib (must):" + mustString + Environment.NewLine;
								}
								// TYPE maps STRUCTURAL to 1, ABSTRACT to 2 and AUXILIARY to 3, and
								// the comparison is case-sensitive.
								if (attribType.Equals("STRUCTURAL"))
									newClass.Properties["objectClassCategory"].Add(1);
								else if (attribType.Equals("ABSTRACT"))
									newClass.Properties["objectClassCategory"].Add(2);
								else if (attribType.Equals("AUXILIARY"))
									newClass.Properties["objectClassCategory"].Add(3);
								else
								{
									// This SystemException is not a COMException, so the catch
									// below does not take it: it leaves ParseObjectClasses and
									// ExtendSchema without a commit and ends the run, and
									// ExtendSchemaThread shows its message.
									throw new SystemException("Invalid type in \"" + attribName + "\" xml file.");
								}
								newClass.CommitChanges();
								resultsBox.Text += "<SUCCESS>" + Environment.NewLine + Environment.NewLine;
							}
							catch (System.Runtime.InteropServices.COMException E)
							{
								resultsBox.Text += "<WARNING 0x" + E.ErrorCode.ToString("x") + ": " + E.Message + ">" + Environment.NewLine + Environment.NewLine;
								// Error code 0x80071392 lets parsing continue, and any other COM
								// error clears keepParsing. The cast is unchecked because the
								// value exceeds int.MaxValue while ErrorCode is an int. The flag
								// is tested after the next Read, so the loop stops one node later,
								// and ExtendSchema then reads on past the section's remaining
								// classes without acting on them.
								if (E.ErrorCode != unchecked((int)0x80071392))
									keepParsing = false;
							}
						}
						if (depth == reader.Depth)
						{
							return;
						}
						break;
					}
				}
			}
			resultsBox.Text += "\r\n";
		}

		/// <summary>
		/// Walks one file from its start. SCHEMADEF must come before ATTRIBUTETYPES or
		/// OBJECTCLASSES, or "Invalid XML file" is thrown. Each section gets a new DirectoryEntry
		/// on the schema container with the run's credentials, and UpdateSchemaCache runs after
		/// each section, so attributes added earlier are in the cache before later classes name
		/// them.
		/// </summary>
		void ExtendSchema(XmlTextReader reader)
		{
			bool good = false;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name.Equals("SCHEMADEF"))
					{
						// GetAttribute(0) prints the first attribute of SCHEMADEF, whatever its
						// name.
						resultsBox.Text += "Sending " + reader.GetAttribute(0) + " schema:" + Environment.NewLine;
						resultsBox.Text += "******************************************************************" + Environment.NewLine + Environment.NewLine;
						good = true;
					}
					else if (reader.Name.Equals("ATTRIBUTETYPES"))
					{
						if (!good)
						{
							throw new Exception("Invalid XML file");
						}
						// directoryServer already carries ":port" here, so the path is the server,
						// the port and then the schema naming context (or that context alone
						// for a serverless bind).
						DirectoryEntry schemaRoot = new DirectoryEntry(DisplaySpecifiers.LdapPath(directoryServer, schemaDN));
						schemaRoot.Password = this.password;
						schemaRoot.Username = this.userName;
						schemaRoot.AuthenticationType = authentication;
						DirectoryEntries dc = schemaRoot.Children;
						ParseAttributeTypes(reader, dc);
						schemaRoot.Dispose();
					}
					else if (reader.Name.Equals("OBJECTCLASSES"))
					{
						if (!good)
						{
							throw new Exception("Invalid XML file");
						}
						DirectoryEntry schemaRoot = new DirectoryEntry(DisplaySpecifiers.LdapPath(directoryServer, schemaDN));
						schemaRoot.Password = this.password;
						schemaRoot.Username = this.userName;
						schemaRoot.AuthenticationType = authentication;
						DirectoryEntries dc = schemaRoot.Children;
						ParseObjectClasses(reader, dc);
						schemaRoot.Dispose();
					}
					else
					{
						// Other elements skip the cache refresh below.
						continue;
					}
					UpdateSchemaCache();
				}
			}
		}

		/// <summary>
		/// Body of the worker thread. The port is appended to directoryServer only after
		/// VerifySettings, whose methods add it themselves, and before GetSchemaDN, ExtendSchema
		/// and DisplaySpecifiers, which all read directoryServer with the port already in it. Null
		/// entries in selectedFiles are skipped.
		/// </summary>
		void ExtendSchemaThread()
		{
			resultsBox.Text = "";
			try
			{
				VerifySettings();
				if (portName.Length > 0)
					directoryServer += ":" + portName;
				GetSchemaDN();
				foreach (string inputName in selectedFiles)
				{
					if (inputName != null)
					{
						XmlTextReader inputReader = new XmlTextReader(inputName);
						// A null XmlResolver stops the reader from fetching external DTDs or
						// entities named in the file.
						inputReader.XmlResolver = null;
						ExtendSchema(inputReader);
						inputReader.Close();
						resultsBox.Text += Environment.NewLine;
					}
				}

				// Display specifiers are installed once, after all files, and receive resultsBox
				// by reference to write their own output.
				DisplaySpecifiers displaySpecifier = new DisplaySpecifiers(directoryServer, authentication, userName, password, ref resultsBox);
				displaySpecifier.Install();
			}
			catch (Exception e)
			{
				// An error that no step has shown already is shown here.
				if (resultsBox.Text.IndexOf("<ERROR") == -1)
					resultsBox.Text += "<ERROR: " + e.Message + ">" + Environment.NewLine;
			}
			finally
			{
                // Runs on the worker thread whether the run succeeded or failed, so the caller
                // learns of completion here and not from StartUpdate.
                finishedUpdate();
			}
		}

		/// <summary>
		/// Copies the settings and returns at once, leaving the work to a new thread. On a new
		/// control, server "dc1" without SSL gives FastBind | Secure, while an empty server with
		/// SSL gives SecureSocketsLayer alone, since the field starts as None.
		/// </summary>
		public void StartUpdate(string[] selectedFiles, string directoryServer, string portName, bool useSSL, 
            string userName, string password, FinishedUpdateD finishedUpdate)
		{
			this.selectedFiles = selectedFiles;
			this.directoryServer = directoryServer;
			this.portName = portName;
			this.userName = userName;
			this.password = password;
			this.finishedUpdate = finishedUpdate;
			if (directoryServer.Length > 0)
				authentication = AuthenticationTypes.FastBind;
			if (useSSL)
				authentication |= AuthenticationTypes.SecureSocketsLayer;
			else
				authentication |= AuthenticationTypes.Secure;
			updateThread = new Thread(new ThreadStart(this.ExtendSchemaThread));
			updateThread.Start();
		}

		/// <summary>
		/// Fixed caption and description text for this page.
		/// </summary>
		public string title
		{
			get
			{
				return ("Results");
			}
		}
		public string description
		{
			get
			{
				return ("This page shows the results of updating the schema in Active Directory.");
			}
		}
	}

	/// <summary>
	/// The results text box. The update and DisplaySpecifiers write it from their own threads,
	/// so its text is read and written on the thread that owns the box.
	/// </summary>
	public class ResultsBox : TextBox
	{
		/// <summary>
		/// Each read or write goes through Invoke when it is called off the owning thread, which
		/// blocks the caller until the UI thread has run it. A += from the worker is therefore a
		/// marshalled get followed by a separate marshalled set.
		/// </summary>
		public override string Text
		{
			get
			{
				if (InvokeRequired)
					return (string)Invoke(new Func<string>(() => base.Text));
				return base.Text;
			}
			set
			{
				if (InvokeRequired)
					Invoke(new MethodInvoker(() => base.Text = value));
				else
					base.Text = value;
			}
		}
	}
}
