using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace OBVOVIK 
{
	/// <summary>
	/// These values mirror the ADSI ACE constants and are cast to int where the ActiveDs properties
	/// take them.
	/// </summary>
	enum ADS_ACETYPE_ENUM : byte
	{
		ADS_ACETYPE_ACCESS_ALLOWED       = 0x0,
		ADS_ACETYPE_ACCESS_DENIED = 0x1,
		ADS_ACETYPE_SYSTEM_AUDIT = 0x2,
		ADS_ACETYPE_ACCESS_ALLOWED_OBJECT = 0x5,
		ADS_ACETYPE_ACCESS_DENIED_OBJECT = 0x6,
		ADS_ACETYPE_SYSTEM_AUDIT_OBJECT = 0x7,
		ADS_ACETYPE_SYSTEM_ALARM_OBJECT = 0x8,
		ADS_ACETYPE_ACCESS_ALLOWED_CALLBACK = 0x9,
		ADS_ACETYPE_ACCESS_DENIED_CALLBACK = 0xa,
		ADS_ACETYPE_ACCESS_ALLOWED_CALLBACK_OBJECT = 0xb,
		ADS_ACETYPE_ACCESS_DENIED_CALLBACK_OBJECT = 0xc,
		ADS_ACETYPE_SYSTEM_AUDIT_CALLBACK = 0xd,
		ADS_ACETYPE_SYSTEM_ALARM_CALLBACK = 0xe,
		ADS_ACETYPE_SYSTEM_AUDIT_CALLBACK_OBJECT = 0xf,
		ADS_ACETYPE_SYSTEM_ALARM_CALLBACK_OBJECT = 0x10
	}

	enum ADS_ACEFLAG_ENUM :byte
	{
		ADS_ACEFLAG_INHERIT_ACE = 0x02,
		ADS_ACEFLAG_NO_PROPAGATE_INHERIT_ACE = 0x04,
		ADS_ACEFLAG_INHERIT_ONLY_ACE = 0x08,
		ADS_ACEFLAG_INHERITED_ACE = 0x10,
		ADS_ACEFLAG_VALID_INHERIT_FLAGS = 0x1F,
		ADS_ACEFLAG_SUCCESSFUL_ACCESS = 0x40,
		ADS_ACEFLAG_FAILED_ACCESS = 0x80
	}

	enum ADS_FLAGTYPE_ENUM:byte
	{
		ADS_FLAG_NONE = 0x00,
		ADS_FLAG_OBJECT_TYPE_PRESENT = 0x1,
		ADS_FLAG_INHERITED_OBJECT_TYPE_PRESENT = 0x2
	}

	/// <summary>
	/// Backed by uint because GENERIC_READ is 0x80000000, which does not fit in a signed int. It is
	/// cast with unchecked where it is assigned to an int mask.
	/// </summary>
	enum ADS_RIGHTS_ENUM:uint
	{
		ADS_RIGHT_DELETE = 0x00010000,
		ADS_RIGHT_READ_CONTROL = 0x00020000,
		ADS_RIGHT_WRITE_DAC = 0x00040000,
		ADS_RIGHT_WRITE_OWNER = 0x00080000,
		ADS_RIGHT_SYNCHRONIZE = 0x00100000,
		ADS_RIGHT_ACCESS_SYSTEM_SECURITY = 0x01000000,
		ADS_RIGHT_GENERIC_READ = 2147483648,
		ADS_RIGHT_GENERIC_WRITE = 1073741824,
		ADS_RIGHT_GENERIC_EXECUTE = 536870912,
		ADS_RIGHT_GENERIC_ALL = 268435456,
		ADS_RIGHT_DS_CREATE_CHILD	= 0x00000001,
		ADS_RIGHT_DS_DELETE_CHILD	= 0x00000002,
		ADS_RIGHT_ACTRL_DS_LIST	= 0x00000004,
		ADS_RIGHT_DS_SELF = 0x00000008,
		ADS_RIGHT_DS_READ_PROP = 0x00000010,
		ADS_RIGHT_DS_WRITE_PROP	= 0x00000020,
		ADS_RIGHT_DS_DELETE_TREE = 0x00000040,
		ADS_RIGHT_DS_LIST_OBJECT = 0x00000080,
		ADS_RIGHT_DS_CONTROL_ACCESS	= 0x00000100
	}


	/// <summary>
	/// Performs basic operations on an Active Directory la. MP device-object.
	/// </summary>
	public class Directories
	{
		// COM error codes returned by the directory.
		private const int ERROR_ATTRIBUTE_OR_VALUE_EXISTS = unchecked((int)0x8007200D);
		/// <summary>
		/// Both codes are compared against COMException.ErrorCode, which is a signed int, hence the
		/// unchecked casts.
		/// </summary>
		private const int ERROR_OBJECT_ALREADY_EXISTS = unchecked((int)0x80071392);

		// Variables to hold LDAP / directory settings.
		string directoryServer;
		/// <summary>
		/// objectDN is split into objectName (the first RDN) and container (everything after the
		/// first comma).
		/// </summary>
		string objectDN;
		string loginName;
		string password;
		string container;
		string objectName;
		string roleDN;

		bool verbose;
		bool silent;
		bool eDirectory;
		StreamWriter sw;
		/// <summary>
		/// Overwritten in the constructor once the directory type is known.
		/// </summary>
		AuthenticationTypes authentication = AuthenticationTypes.ServerBind;

		public Directories(LocalXML xmlParser, bool verbose, bool silent, ref StreamWriter sw)
		{

			// Grab and cleanup directory variables.
			this.directoryServer = xmlParser.DirectoryServer;
			this.objectDN = xmlParser.ObjectDN.Trim();
			this.loginName = xmlParser.DirLoginName;
			this.password = xmlParser.DirPassword;
			this.roleDN = xmlParser.DirRole;

			// Chop of last piece of object cn.
			int firstCommaLocation  = objectDN.IndexOf(",",0) + 1;
			container = objectDN.Substring(firstCommaLocation);
			// Replace removes every occurrence of ",container", not only the trailing one.
			objectName = objectDN.Replace("," + container,"");

			System.Diagnostics.Trace.WriteLine("Container is:   " + container,"DIRECTORIES");
			System.Diagnostics.Trace.WriteLine("Object name is: " + objectName,"DIRECTORIES");

			this.verbose = verbose;
			this.sw = sw;
			this.silent = silent;

			// Must run before authentication is chosen, because it sets the eDirectory flag used
			// below.
			GetDirectoryServer();

			// Active Directory binds add Secure; eDirectory binds go over SSL.
			if (eDirectory)
				this.authentication = AuthenticationTypes.ServerBind | AuthenticationTypes.SecureSocketsLayer;
			else
				this.authentication = AuthenticationTypes.ServerBind | AuthenticationTypes.Secure;
			

		}

		private void ShowStatus(string status)
		{
			Console.WriteLine("  > " + status);
		}

		/// <summary>
		/// The RootDSE is read without credentials. If rootDomainNamingContext can be read, the
		/// server is taken to be Active Directory; any failure at all is taken to mean eDirectory.
		/// </summary>
		private void GetDirectoryServer() 
		{

			DirectoryEntry root = new DirectoryEntry ("LDAP://" + directoryServer + "/RootDSE");

			try 
			{
				string domain = (string)root.Properties["rootDomainNamingContext"][0];
				eDirectory = false;
				System.Diagnostics.Trace.WriteLine ("Directories: Detect Active Directory.");
			} 
			catch 
			{
				eDirectory = true;
				System.Diagnostics.Trace.WriteLine ("Directories: Detect eDirectory.");
			}
			root.Dispose();
		}

		/// <summary>
		/// The eDirectory path adds the role membership itself inside CreateObjectED. The Active
		/// Directory path needs the separate AddRibObjectToRole call.
		/// </summary>
		public void CreateMPObject() 
		{
			if (eDirectory) 
			{
				// Create the object in the container
				// Because we are talking to eDirectory we have to give the object attribute values
				// and the contiainer:role binding... this is to make sure the object has attribute
				// values it can see.. because eDirectory will only show objects attribute values
				// to tself and those that have rights to see/read the values.
				CreateObjectED();
			}
			else 
			{
				// Create the object in Active Directory.
				CreateObjectAD();

				// Make sure it's a child of the role (not strictly needed, but is needed when
				// populating role to device).
				AddRibObjectToRole();

			}
		}

		private void GetConfigNamingContext() 
		{
			// Creat directory entry list.
			DirectoryEntry root = new DirectoryEntry();
			root.AuthenticationType = AuthenticationTypes.ServerBind;

			// Grab the root context.
			root.Path = "LDAP://" + directoryServer;

			if (directoryServer.Length > 0)
				root.Path += "/";

			root.Path += "RootDSE";

		}

		// Adds only an object to a role.
		// This is needed if you want to use the populate roles feature of ILOM.
		private void AddRibObjectToRole() 
		{

			// Dumb, but necessary.
			// Get the properties of the role.
			ShowStatus("Adding " + objectName + " to role (" + roleDN + ").");
			System.Diagnostics.Trace.WriteLine("Directories: Adding " + objectName + " to role (" + roleDN + ").");
			DirectoryEntry role = new DirectoryEntry("LDAP://" + directoryServer + "/" + roleDN);

			role.Password = password;
			role.Username = loginName;

			// Add the computer to the role membership.
			System.Diagnostics.Trace.WriteLine("Directories: Adding hpqTargetMembership.");
			role.AuthenticationType = authentication;
			// The value is only queued here; nothing reaches the directory until CommitChanges.
			role.Properties["hpqTargetMembership"].Add(objectDN);

			try 
			{

				System.Diagnostics.Trace.WriteLine("Directories: Commiting changes.");
				role.CommitChanges();
				System.Diagnostics.Trace.WriteLine("Directories: Commit changes successful.");

			} 
			catch (System.Runtime.InteropServices.COMException adds)
			{
				System.Diagnostics.Trace.Write(adds.Message);
				System.Diagnostics.Trace.WriteLine("");
				System.Diagnostics.Trace.Write(adds.StackTrace);	
				System.Diagnostics.Trace.WriteLine("");
				// A membership that is already present is tolerated, so rerunning against the same
				// board is harmless. Any other COM error propagates.
				if (adds.ErrorCode == ERROR_ATTRIBUTE_OR_VALUE_EXISTS)
				{
					// This is OK, we don't care.
					if (this.verbose)
						ShowStatus("<INFO 0x" + adds.ErrorCode.ToString("x") + ">: " + objectDN + 
							" is already a member of " + roleDN + ".");
				}
				else
				{
					// Something bad happened.
					throw;
				}					
			}
			catch (Exception addse)
			{
				System.Diagnostics.Trace.Write(addse.Message);
				System.Diagnostics.Trace.WriteLine("");
				System.Diagnostics.Trace.Write(addse.StackTrace);	
				System.Diagnostics.Trace.WriteLine("");
			}
			finally 
			{
				role.Dispose();
			}
		}

		/// <summary>
		/// Builds "S-revision-authority-sub1-sub2..." using byte 0 as the revision, byte 1 as the
		/// sub-authority count and bytes 2 to 7 as the authority. Sub-authorities are read as
		/// 4-byte little-endian values from offset 8, 12, 16 and so on.
		/// </summary>
		private string ConvertByteToStringSid (byte[] sidBytes) 
		{
			StringBuilder strSid = new StringBuilder();
			strSid.Append ("S-");

			try 
			{
				// Add SID revision.
				strSid.Append (sidBytes[0].ToString());
				// next six bytes are SID authority value
				if (sidBytes[2] != 0 || sidBytes[3] != 0) 
				{
					string strAuthority = String.Format("0x{0:x2}{1:x2}{2:x2}{3:x2}{4:x2}{5:x2}",
						sidBytes[2],
						sidBytes[3],
						sidBytes[4],
						sidBytes[5],
						sidBytes[6],
						sidBytes[7]);
					strSid.Append ("-");
					strSid.Append (strAuthority);
				} 
				else 
				{
					// Bytes 4 to 7 are combined big-endian, e.g. 00 00 00 05 gives 5.
					Int64 iVal = (Int64) (sidBytes[7]) +
						(Int64) (sidBytes[6] << 8) +
						(Int64) (sidBytes[5] << 16) +
						((Int64) sidBytes[4] << 24);
					strSid.Append ("-");
					strSid.Append (iVal.ToString());
				}
			
				// get number of remaining sub-authorities
				Int32 iSubAuthCount = Convert.ToInt32 (sidBytes[1]);
				
				Int32 iSubAuth;
				Int32 iIndex = 0;
				
				for (iSubAuth = 0; iSubAuth < iSubAuthCount; iSubAuth++) 
				{
					iIndex = 8 + iSubAuth * 4;
					UInt32 iSubValue = BitConverter.ToUInt32 (sidBytes, iIndex);
					strSid.Append ("-");
					strSid.Append (iSubValue.ToString());
				}
			} 
			catch (System.Exception xce) 
			{
				ShowStatus (xce.Message);
				// Any exception, such as a count that runs past the end of the array, yields an
				// empty string rather than a partial SID.
				return "";
			}

			return strSid.ToString();
		}
		

		/// <summary>
		/// Returns null when the entry has no objectSid.
		/// </summary>
		private string GetSID(string dn) 
		{
			string sSID = null;

			DirectoryEntry entry = new DirectoryEntry ("LDAP://" + directoryServer + "/" + dn);
			entry.Password = password;
			entry.Username = loginName;
			entry.AuthenticationType = authentication;
			byte[] objectId = (byte[]) entry.Properties["objectSid"].Value;
			if (objectId != null) 
			{
				sSID = ConvertByteToStringSid (objectId);
			}
			entry.Dispose();
			
			return sSID;
		}

		// Creates an object as a child of the container defined in the configuration.
		// Used for AD.
		private void CreateObjectAD() 
		{

			// Creates the object under container, then grants the role read access to it. The
			// second commit depends on the first having succeeded.
			DirectoryEntry ou = new DirectoryEntry("LDAP://" + directoryServer + "/" + container);
			ou.Password = password;
			ou.Username = loginName;
			ou.AuthenticationType = authentication;
			DirectoryEntries entries = ou.Children;
			DirectoryEntry newObject;

			try 
			{
				try 
				{
					System.Diagnostics.Trace.WriteLine("Directories: Adding " + objectName + " to Active Directory.");
					newObject = entries.Add(objectName, "hpqTarget");
					// The account name is the RDN value without its "CN=" prefix, e.g. "CN=rib1"
					// becomes "rib1".
					newObject.Properties["sAMAccountName"].Add(objectName.Replace("CN=",""));
					newObject.Properties["hpqRoleMembership"].Add(roleDN);
					// Set to false so the object is listed in the normal directory views.
					newObject.Properties["showInAdvancedViewOnly"].Add(false);

					try 
					{
						System.Diagnostics.Trace.WriteLine("Directories: Commiting changes.");

						newObject.CommitChanges();

						System.Diagnostics.Trace.WriteLine("Directories: Commit changes successful.");
						ShowStatus(objectName + " successfully added to " + container + ".");

						// The security descriptor can only be changed once the object is committed
						// to the directory.
						// Create a new access list.
						// have to do this by a round-about method because of naming problems with the
						// core classes in System.DirectoryServices.
						try 
						{
							System.Diagnostics.Trace.WriteLine("Modifying security descriptor.");
							// The descriptor is read back from the committed object, so this needs
							// the commit above to have succeeded.
							ActiveDs.SecurityDescriptor sd = (ActiveDs.SecurityDescriptor) newObject.Properties["ntSecurityDescriptor"].Value;
							ActiveDs.AccessControlList oldAcl = 
								(ActiveDs.AccessControlList)(object)sd.DiscretionaryAcl;

							// Give the role read access to the new object.
							ActiveDs.AccessControlEntry ace = new ActiveDs.AccessControlEntryClass();
							ace.Trustee = GetSID(roleDN);
							// The unchecked cast turns 0x80000000 into a negative int with the
							// same bits.
							ace.AccessMask = unchecked((int) ADS_RIGHTS_ENUM.ADS_RIGHT_GENERIC_READ);
							ace.AceType = (int) ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED;
							// INHERIT_ACE lets the grant pass down to any children of the new
							// object.
							ace.AceFlags = (int) ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE;
							ace.Flags = 0;
							ace.ObjectType = null;
							ace.InheritedObjectType = null;
							oldAcl.AddAce(ace);
							sd.DiscretionaryAcl = oldAcl;

							newObject.Properties["ntSecurityDescriptor"].Value = sd;
							newObject.CommitChanges();
							System.Diagnostics.Trace.WriteLine("Security descriptor changes successful.");
						} 
						catch (Exception sde) 
						{
							// A failed descriptor update is reported but does not stop the run;
							// the object stays created.
							ShowStatus("Unable to modify the security descriptor on " + objectName + ".");
							System.Diagnostics.Trace.Write(sde.Message);
							System.Diagnostics.Trace.WriteLine("");
							if (sde.InnerException != null)
								System.Diagnostics.Trace.Write(sde.InnerException.Message);
							if (sde.StackTrace != null)
								System.Diagnostics.Trace.Write(sde.StackTrace);
							System.Diagnostics.Trace.WriteLine("");
						}
					} 
					catch (System.Runtime.InteropServices.COMException xcc) 
					{			
						System.Diagnostics.Trace.Write(xcc.Message);
						System.Diagnostics.Trace.WriteLine("");
						System.Diagnostics.Trace.Write(xcc.StackTrace);
						System.Diagnostics.Trace.WriteLine("");
				

						// When the object already exists, the descriptor step above is skipped, so
						// an existing object keeps its old ACL.
						if (xcc.ErrorCode == ERROR_OBJECT_ALREADY_EXISTS) 
						{
							// Our container already exist.  That's fine.
							if (this.verbose)
								ShowStatus("<INFO 0x" + xcc.ErrorCode.ToString("x") + ">: " + objectName + 
									" is already a child of " + container + ".");
						} 
						else 
						{
							throw;
						}
					} 
					finally 
					{
						newObject.Dispose();
					}
				} 
				catch (Exception ex) 
				{
					System.Diagnostics.Trace.WriteLine(ex.Message);
					throw;
				}
			}
			finally 
			{
				ou.Dispose ();
			}

		}

		// Creates an object as a child of the container defined in the configuration.
		// Used for eDirectory.
		private void CreateObjectED() 
		{

			// Every step here commits separately and tolerates "already exists" errors, so
			// rerunning against an existing object continues through to the role update.
			DirectoryEntry ou = new DirectoryEntry("LDAP://" + directoryServer + "/" + container);
			ou.Password = password;
			ou.Username = loginName;
			ou.AuthenticationType = authentication;
			DirectoryEntries entries = ou.Children;
			DirectoryEntry newObjectToImport;

			newObjectToImport = entries.Add(objectName, "hpqTarget");
			// sn holds the upper-cased RDN value, e.g. "CN=rib1" becomes "RIB1".
			newObjectToImport.Properties["sn"].Add(objectName.ToUpper().Replace("CN=",""));
			
			
			try 
			{
				newObjectToImport.CommitChanges();
			} 
			catch (System.Runtime.InteropServices.COMException xcc) 
			{
				System.Diagnostics.Trace.WriteLine("While creating " + objectName + "...");
				System.Diagnostics.Trace.Write(xcc.Message);
				System.Diagnostics.Trace.WriteLine("");
				System.Diagnostics.Trace.Write(xcc.StackTrace);
				System.Diagnostics.Trace.WriteLine("");
				
				// Sometimes eDirectory is too fast for it's own good..check out if the container exists
				// if it does then we want ot proceed anyway, on the existing object.
				if (xcc.ErrorCode != ERROR_OBJECT_ALREADY_EXISTS)
					throw;
				newObjectToImport.Dispose();
				newObjectToImport = entries.Find(objectName, "hpqTarget");
			} 
			
			// Because we're talking to eDirectory we need to give the imported object rights.
			newObjectToImport.Properties["hpqRoleMembership"].Add(roleDN);
			// The extra object class is added only after the object exists. A failure other than
			// "already exists" (the object or the value) aborts the remaining steps.
			newObjectToImport.Properties["objectClass"].Add("hpqLOMv100");
			
			try 
			{
				// We have to commit the changes first before doing more.
				newObjectToImport.CommitChanges();
			} 
			catch (System.Runtime.InteropServices.COMException xc) 
			{
				System.Diagnostics.Trace.WriteLine("While adding attributes to " + objectName + "...");
				System.Diagnostics.Trace.Write(xc.Message);
				System.Diagnostics.Trace.WriteLine("");
				System.Diagnostics.Trace.Write(xc.StackTrace);
				System.Diagnostics.Trace.WriteLine("");
				
				// We don't care if the attribute already exists.
				// Sometimes eDirectory is too fast for it's own good..check out if the container exists
				// if it does then we want ot proceed anyway.  
				if (xc.ErrorCode != ERROR_ATTRIBUTE_OR_VALUE_EXISTS && xc.ErrorCode != ERROR_OBJECT_ALREADY_EXISTS)
					throw;
			} 

			// Create the ACE We will need later
			ActiveDs.IADsPropertyList newPropertyList =
				(ActiveDs.IADsPropertyList) newObjectToImport.NativeObject;       
			ActiveDs.PropertyValue newPropenAceVal = new ActiveDs.PropertyValueClass();
			newPropenAceVal.ADsType = 3; //Distinguished Name ADs Type
			// The value format is privileges#scope#subject DN#attribute, here granting the role
			// rights over all attributes of this object.
			newPropenAceVal.DNString = "2#subtree#" + roleDN + "#[All Attributes Rights]";
			// Create the ACL attribute
			ActiveDs.PropertyEntry newPropEnAcl;
			newPropEnAcl = new ActiveDs.PropertyEntryClass();
			// Append adds to the existing acl values instead of replacing them.
			newPropEnAcl.ControlCode = 3; //ADS_PROPERTY_APPEND = 3
			newPropEnAcl.ADsType = 3; //Distinguished Name ADs Type
			newPropEnAcl.Name = "acl"; //This the name of the property being changed
			newPropEnAcl.Values = new object[] {newPropenAceVal};
			newPropertyList.PutPropertyItem(newPropEnAcl);

			try 
			{
				//Set the ACL on the client
				newObjectToImport.CommitChanges();
			} 
			catch (System.Runtime.InteropServices.COMException xc) 
			{
				System.Diagnostics.Trace.WriteLine("While adding role ACEs to " + objectName + "...");
				System.Diagnostics.Trace.Write(xc.Message);
				System.Diagnostics.Trace.WriteLine("");
				System.Diagnostics.Trace.Write(xc.StackTrace);
				System.Diagnostics.Trace.WriteLine("");
				
				// We don't care if the attribute already exists.
				// Sometimes eDirectory is too fast for it's own good..check out if the container exists
				// if it does then we want ot proceed anyway.  
				if (xc.ErrorCode != ERROR_ATTRIBUTE_OR_VALUE_EXISTS && xc.ErrorCode != ERROR_OBJECT_ALREADY_EXISTS)
					throw;
			} 


			// Add the client object ACE to its own properties
			newPropertyList = (ActiveDs.IADsPropertyList) newObjectToImport.NativeObject;       
			newPropenAceVal = new ActiveDs.PropertyValueClass();
			newPropenAceVal.ADsType = 3; //Distinguished Name ADs Type
			// The second acl value names the object itself, rebuilt from objectName and container,
			// so the board can read its own attributes.
			newPropenAceVal.DNString = "2#subtree#" + objectName +  "," + container + "#[All Attributes Rights]";
			newPropEnAcl = new ActiveDs.PropertyEntryClass();
			newPropEnAcl.ControlCode = 3; //ADS_PROPERTY_APPEND = 3
			newPropEnAcl.ADsType = 3; //Distinguished Name ADs Type
			newPropEnAcl.Name = "acl"; //This the name of the property being changed
			newPropEnAcl.Values = new object[] {newPropenAceVal};
			newPropertyList.PutPropertyItem(newPropEnAcl);
			
			
			try 
			{
				newObjectToImport.CommitChanges();
			} 
			catch (System.Runtime.InteropServices.COMException xc) 
			{
				System.Diagnostics.Trace.WriteLine("While adding self ACEs to " + objectName + "...");
				System.Diagnostics.Trace.Write(xc.Message);
				System.Diagnostics.Trace.WriteLine("");
				System.Diagnostics.Trace.Write(xc.StackTrace);
				System.Diagnostics.Trace.WriteLine("");
				
				// We don't care if the attribute already exists.
				// Sometimes eDirectory is too fast for it's own good..check out if the container exists
				// if it does then we want ot proceed anyway.  
				if (xc.ErrorCode != ERROR_ATTRIBUTE_OR_VALUE_EXISTS && xc.ErrorCode != ERROR_OBJECT_ALREADY_EXISTS)
					throw;
			} 
			finally 
			{
				// The object entry is released here; the role is then updated through its own
				// entry.
				newObjectToImport.Dispose ();
			}

			// Now I need to add the new object DN to the appropiate role.
			// This took me by some surprise, but we do it by grabbing the appropriate
			// role object.  
			DirectoryEntry associatedRole;

			associatedRole = new DirectoryEntry("LDAP://" + directoryServer + "/" + roleDN);
			associatedRole.Password = password;
			associatedRole.Username = loginName;
			associatedRole.AuthenticationType = authentication;

			//INTERESTING: If the role object being worked on does not inherit the proper
			//ACEs from the parent - refreshing the associatedRole object will force the
			//directory to update the rights on the role object
			((ActiveDs.IADs)associatedRole.NativeObject).GetInfo();

			//In order to tolerate authentication extensions - you have to do
			//what you see below

			// Create the ACE - well, it does not hurt to refresh the object as this 
			// point since we may have been traversing the DIT for some time....
			ActiveDs.IADsPropertyList rolePropertyList =
				(ActiveDs.IADsPropertyList) associatedRole.NativeObject;       

			// This says - ddistinguished name then add it to the end of the hpqTargetMembership
			// multivalued attribute 
			ActiveDs.PropertyValue aceVal = new ActiveDs.PropertyValueClass();
			aceVal.ADsType = 3; //Distinguished Name ADs Type
			// The member value is the full DN of the new object, e.g. "CN=rib1,OU=Boards,DC=corp".
			aceVal.DNString = objectName + "," + container;

			ActiveDs.PropertyEntry propenRole;
			propenRole = new ActiveDs.PropertyEntryClass();
			// Append keeps the role's existing members.
			propenRole.ControlCode = 3; //ADS_PROPERTY_APPEND = 3
			propenRole.ADsType = 3; //Distinguished Name ADs Type
			propenRole.Name = "hpqTargetMembership"; //This the name of the property being changed
			propenRole.Values = new object[] {aceVal};
			rolePropertyList.PutPropertyItem(propenRole);

			//COMMIT THE CHANGES TO EDIRECTORY
			try 
			{
				associatedRole.CommitChanges();
			} 
			catch (System.Runtime.InteropServices.COMException xc) 
			{
				System.Diagnostics.Trace.WriteLine("While adding " + objectName + " to " 
					+ roleDN +  "...");
				// Only an existing membership is tolerated. Other errors are traced and rethrown,
				// and the finally block still disposes the role entry.
				if (xc.ErrorCode != ERROR_ATTRIBUTE_OR_VALUE_EXISTS) 
				{
					System.Diagnostics.Trace.Write(xc.Message);
					System.Diagnostics.Trace.WriteLine("");
					System.Diagnostics.Trace.Write(xc.StackTrace);
					System.Diagnostics.Trace.WriteLine("");
					throw;
				}
			} 
			finally 
			{
				associatedRole.Dispose();
			}
			ou.Dispose();

		}
	}
}
