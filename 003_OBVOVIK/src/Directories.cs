/*
 * Creates an iLO target object in an LDAP directory and links it to a list of role objects, with
 * one code path for Active Directory and one for eDirectory. The constructor splits the object DN
 * into name and container, probes RootDSE to set the static eDirectory flag, and picks the bind
 * type from that flag. CreateMPObject then runs either CreateObjectAD or CreateObjectED and maps
 * their integer results to DirResult. Every directory call binds with the stored credentials and
 * the chosen authentication. Progress goes to the optional TextBox or the console, and failures go
 * to Trace.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OBVOVIK
{
	/// <summary>
	/// Provides methods for manipulating directory attributes.
	/// CreateMPObject() performs all of the setup required to integrate a new iLO.
	/// </summary>
	public class Directories
	{

		/// <summary>
		/// Values copied into ActiveDs ACE fields as ints; only ACCESS_ALLOWED is used below.
		/// </summary>
		enum ADS_ACETYPE_ENUM : byte 
		{
			ADS_ACETYPE_ACCESS_ALLOWED = 0,
			ADS_ACETYPE_ACCESS_DENIED = 1, 
			ADS_ACETYPE_SYSTEM_AUDIT = 2, 
			ADS_ACETYPE_ACCESS_ALLOWED_OBJECT = 5, 
			ADS_ACETYPE_ACCESS_DENIED_OBJECT = 6, 
			ADS_ACETYPE_SYSTEM_AUDIT_OBJECT = 7, 
			ADS_ACETYPE_SYSTEM_ALARM_OBJECT = 8, 
			ADS_ACETYPE_ACCESS_ALLOWED_CALLBACK = 9, 
			ADS_ACETYPE_ACCESS_DENIED_CALLBACK = 10,
			ADS_ACETYPE_ACCESS_ALLOWED_CALLBACK_OBJECT = 11, 
			ADS_ACETYPE_ACCESS_DENIED_CALLBACK_OBJECT = 12, 
			ADS_ACETYPE_SYSTEM_AUDIT_CALLBACK = 13, 
			ADS_ACETYPE_SYSTEM_ALARM_CALLBACK = 14, 
			ADS_ACETYPE_SYSTEM_AUDIT_CALLBACK_OBJECT = 15, 
			ADS_ACETYPE_SYSTEM_ALARM_CALLBACK_OBJECT = 16
		}

		/// <summary>
		/// Stored in AccessControlEntry.Flags; ADS_FLAG_NONE is set because ObjectType and
		/// InheritedObjectType are left null.
		/// </summary>
		enum ADS_FLAGTYPE_ENUM : byte 
		{
			ADS_FLAG_NONE = 0,
			ADS_FLAG_OBJECT_TYPE_PRESENT = 1, 
			ADS_FLAG_INHERITED_OBJECT_TYPE_PRESENT = 2
		}

		/// <summary>
		/// Single-bit flags except VALID_INHERIT_FLAGS, which is the union of the lower bits
		/// (1+2+4+8+16 = 31).
		/// </summary>
		enum ADS_ACEFLAG_ENUM : byte 
		{
			ADS_ACEFLAG_INHERIT_ACE = 2, 
			ADS_ACEFLAG_NO_PROPAGATE_INHERIT_ACE = 4, 
			ADS_ACEFLAG_INHERIT_ONLY_ACE = 8, 
			ADS_ACEFLAG_INHERITED_ACE = 16, 
			ADS_ACEFLAG_VALID_INHERIT_FLAGS = 31, 
			ADS_ACEFLAG_SUCCESSFUL_ACCESS = 64, 
			ADS_ACEFLAG_FAILED_ACCESS = 128
		}

		/// <summary>
		/// Backed by uint because GENERIC_READ is 2^31, which does not fit in int; see the
		/// unchecked cast where it is used.
		/// </summary>
		enum ADS_RIGHTS_ENUM : uint 
		{
			ADS_RIGHT_DELETE = 65536, 
			ADS_RIGHT_READ_CONTROL = 131072, 
			ADS_RIGHT_WRITE_DAC = 262144, 
			ADS_RIGHT_WRITE_OWNER = 524288, 
			ADS_RIGHT_SYNCHRONIZE = 1048576, 
			ADS_RIGHT_ACCESS_SYSTEM_SECURITY = 16777216,
			ADS_RIGHT_GENERIC_READ = 2147483648, 
			ADS_RIGHT_GENERIC_WRITE = 1073741824, 
			ADS_RIGHT_GENERIC_EXECUTE = 536870912, 
			ADS_RIGHT_GENERIC_ALL = 268435456, 
			ADS_RIGHT_DS_CREATE_CHILD = 1, 
			ADS_RIGHT_DS_DELETE_CHILD = 2, 
			ADS_RIGHT_ACTRL_DS_LIST = 4, 
			ADS_RIGHT_DS_SELF = 8, 
			ADS_RIGHT_DS_READ_PROP = 16, 
			ADS_RIGHT_DS_WRITE_PROP = 32, 
			ADS_RIGHT_DS_DELETE_TREE = 64, 
			ADS_RIGHT_DS_LIST_OBJECT = 128,
			ADS_RIGHT_DS_CONTROL_ACCESS = 256 
		}

		/// <summary>
		/// Result of CreateMPObject; the int backing keeps the values 0 to 3 if callers cast it.
		/// </summary>
		public enum DirResult:int 
		{
			success = 0,
			alreadyExists = 1,
			invalidRole = 2,
			unknown = 3
		}

		/// <summary>
		/// This initial value is always replaced in the constructor once the directory type is
		/// known.
		/// </summary>
		private AuthenticationTypes authentication = AuthenticationTypes.ServerBind;

		/// <summary>
		/// Static, so it is shared by every instance and holds the result of the most recent
		/// constructor's probe.
		/// </summary>
		private static bool eDirectory = false;
		private string directoryServer;
		private string objectDN;
		private string loginName;
		private string password;
		private string container;
		private string objectName;
		private string[] rolesDN;
		private TextBox statusBar;
		/// <summary>
		/// Set to true in the constructor and not changed anywhere in this class, so the INFO
		/// status messages always show.
		/// </summary>
		private bool verbose;

		/// <summary>
		/// Order matters here: directoryServer must be assigned before GetDirectoryServer runs,
		/// because it builds its path from ProviderString, and the eDirectory flag must be set
		/// before authentication is chosen.
		/// </summary>
		public Directories(string directoryServer, string objectDN, string loginName, 
			string password, string[] rolesDN, ref TextBox statusBar) 
		{
			this.directoryServer = directoryServer;
			this.objectDN = objectDN;
			this.loginName = loginName;
			this.password = password;
			this.rolesDN = rolesDN;
			this.statusBar = statusBar;
			// The container is everything after the first comma and the object name is what
			// precedes it; e.g. "CN=rib1,OU=Servers,DC=corp" gives container "OU=Servers,DC=corp"
			// and name "CN=rib1". A DN without a comma yields IndexOf -1, so firstCommaLocation
			// becomes 0 and the container is the whole DN.
			int firstCommaLocation = objectDN.IndexOf(@",", 0); firstCommaLocation++;
			this.container = objectDN.Substring(firstCommaLocation); 
			// Removes "," plus the container from the DN. When the DN has no comma, the container
			// is the whole DN, ","+DN never occurs, and objectName also becomes the whole DN.
			this.objectName = objectDN.Replace((@","+this.container), "");
			this.verbose = true;

			GetDirectoryServer();

			if (eDirectory)
				authentication = AuthenticationTypes.ServerBind | AuthenticationTypes.SecureSocketsLayer;
			else 
				authentication = AuthenticationTypes.Secure | AuthenticationTypes.ServerBind;
		}

		/// <summary>
		/// With no TextBox the status goes to the console. From a worker thread, Invoke marshals
		/// the update to the control's UI thread and waits for it.
		/// </summary>
		private void ShowStatus(string status) 
		{
			if (statusBar == null) 
				Console.WriteLine("  > "+status);
			else if (statusBar.InvokeRequired)
				statusBar.Invoke(new MethodInvoker(delegate { statusBar.Text = status; }));
			else
				statusBar.Text = status;
		}

		/// <summary>
		/// Writes the source, the message, only the first level of inner exception, and the stack
		/// trace.
		/// </summary>
		private void TraceError(Exception ex) 
		{
			Trace.Write("Exception from "+ex.Source);
			Trace.Write(ex.Message);
			Trace.WriteLine("");
			if (ex.InnerException != null) {
				Trace.Write(ex.InnerException.Message);
				Trace.WriteLine("");
			}
			Trace.Write(ex.StackTrace);
			Trace.WriteLine("");
		}

		/// <summary>
		/// Builds "S-revision-authority-sub1-sub2…" from a binary SID. Any exception, such as an
		/// index past the end of a short array, is shown on the status bar and yields an empty
		/// string instead of a SID.
		/// </summary>
		private string ConvertByteToStringSid(Byte[] sidBytes)
		{
			System.Text.StringBuilder strSid = new System.Text.StringBuilder();
			strSid.Append("S-");
			try 
			{
				// Add SID revision.
				strSid.Append(sidBytes[0].ToString());
				// When either of the two high authority bytes (2 and 3) is set, the authority is
				// written in hex instead of decimal.
				if (sidBytes[2] != 0 || sidBytes[3] != 0) 
				{
					// For example, authority bytes 00 01 00 00 00 05 give "-0x000100000005".
					string strTemp = 
					String.Format("0x{0:x2}{1:x2}{2:x2}{3:x2}{4:x2}{5:x2}", 
						sidBytes[2],
						sidBytes[3],
						sidBytes[4],
						sidBytes[5],
						sidBytes[6],
						sidBytes[7]);
					strSid.Append("-");
					strSid.Append(strTemp);
				} 
				else 
				{
					// In this branch the authority value is assembled from bytes 4 to 7 with byte
					// 7 as the least significant.
					Int64 iVal = 
						(Int64)(sidBytes[7]) + 
						(Int64)(sidBytes[6]<<8) +
						(Int64)(sidBytes[5]<<16) +
						((Int64)sidBytes[4]<<24);
					// For example, bytes 4 to 7 of 00 00 00 05 give 5, so a revision 1 SID starts
					// "S-1-5".
					strSid.Append("-");
					strSid.Append(iVal.ToString());
				}

				// Get sub authority count...
				int iSubAuthorityCount = Convert.ToInt32(sidBytes[1]);
				int iSubAuthorityOffset = 0;
				int i = 0;
				UInt32 iSubAuthority = 0;
				for (i = 0; i < iSubAuthorityCount; i++) 
				{
					// Sub-authorities are 4-byte values following the 8-byte header: index 0 reads
					// bytes 8–11, index 1 bytes 12–15, and so on. Byte 1 gives the count.
					iSubAuthorityOffset = 8 + (i * 4);
					// BitConverter uses the machine's byte order; on little-endian hardware bytes
					// 20 00 00 00 read as 32.
					iSubAuthority = System.BitConverter.ToUInt32(sidBytes, iSubAuthorityOffset);
					strSid.Append("-");
					strSid.Append(iSubAuthority.ToString());
				}
			}
			catch (Exception ex) {
				ShowStatus(ex.Message);
				return "";
			}
			return strSid.ToString();
		}

		/// <summary>
		/// Retrieve the provider string, based on whether or not a directory server was specified. Without a
		/// directory server the provider string is LDAP://, otherwise it is LDAP://directoryServer/.
		/// </summary>
		private string ProviderString()
		{
			string providerString = "LDAP://";
			if ( directoryServer.Length > 0 )
				providerString += directoryServer + @"/";
			return providerString;
		}

		/// <summary>
		/// Returns the SID of the entry at dn in string form, or null when it has no objectSid;
		/// used as the ACE trustee for each role.
		/// </summary>
		private string GetSID(string dn) 
		{
			string strSid = null;

			DirectoryEntry entry = new DirectoryEntry( ProviderString() + dn );
			entry.Password = this.password;
			entry.Username = this.loginName;
			entry.AuthenticationType = authentication;

			// Reading Properties binds to the directory, so a bad DN or bad credentials throw here
			// and the entry is not disposed.
			Byte[] sidBytes = (Byte[])entry.Properties["objectSid"].Value;

			if (sidBytes != null) {
				strSid = ConvertByteToStringSid(sidBytes);
			}
			entry.Dispose();

			return strSid;
		}

		/// <summary>
		/// Decides the directory type only by whether RootDSE exposes defaultNamingContext. This
		/// bind uses no username or password.
		/// </summary>
		private void GetDirectoryServer()
		{
			DirectoryEntry rootDSE=new DirectoryEntry(ProviderString()+@"RootDSE");

			try 
			{
				// A missing attribute, or any bind failure, throws and lands in the catch, so an
				// unreachable server is also treated as eDirectory.
				string defaultNamingContext = (string)rootDSE.Properties["defaultNamingContext"][0];
				eDirectory = false;
				Trace.WriteLine("Directories: Detect Active Directory.");
			}
			catch 
			{
				// Any exception in the try counts as eDirectory; the exception itself is neither
				// logged nor rethrown.
				eDirectory = true;
				Trace.WriteLine("Directories: Detect eDirectory.");
			}
			rootDSE.Dispose();
		}

		/// <summary>
		/// Exceptions thrown by the create paths reach the caller. Only the integer codes 0, -1 and
		/// -2 are translated.
		/// </summary>
		public DirResult CreateMPObject(string ribPassword)
		{
			int retVal;
			DirResult result = DirResult.success;

			// On the eDirectory path, role membership is written inside CreateObjectED, so no role
			// loop follows it.
			if (eDirectory)
			{
				retVal = CreateObjectED();
				switch (retVal)
				{
					case 0:
						result = DirResult.success;
						break;
					case -1:
						result = DirResult.alreadyExists;
						break;
					default:
						result = DirResult.unknown;
						break;
				}
			}
			else
			{
				retVal = CreateObjectAD(ribPassword);
				switch (retVal)
				{
					case 0:
						result = DirResult.success;
						break;
					case -1:
						result = DirResult.alreadyExists;
						break;
					case -2:
						// Returns early so that no role is given a membership when a role DN
						// failed validation.
						return DirResult.invalidRole;
					default:
						result = DirResult.unknown;
						break;
				}
				// Runs for success and for alreadyExists alike, so re-running on an existing
				// object still adds it to each role.
				foreach (string roleDN in rolesDN)
					AddRibObjectToRole(roleDN);
			}
			return result;
		}

		/// <summary>
		/// Adds objectDN to the role's hpqTargetMembership on the Active Directory path.
		/// </summary>
		private void AddRibObjectToRole(string roleDN)
		{
			// Waits one second before each role, so n roles add n seconds to the run.
			System.Threading.Thread.Sleep(1000);
			ShowStatus("Adding "+objectName+" to role ("+roleDN+").");
			Trace.WriteLine("Directories: Adding "+objectName+" to role ("+roleDN+").");

			// Each role gets its own entry, which is disposed in the finally block even when the
			// commit fails.
			DirectoryEntry iloRole = new DirectoryEntry(ProviderString()+roleDN);
			iloRole.Password = this.password;
			iloRole.Username = this.loginName;
			Trace.WriteLine("Directories: Adding hpqTargetMembership.");
			iloRole.AuthenticationType = authentication;

			// Stale values containing "DEL:" or "CNF:" are dropped from the list before the new DN
			// is appended. The list is walked from its end, so removing a value skips none.
			for (int i = iloRole.Properties["hpqTargetMembership"].Count - 1; i >= 0; i--) 
			{
				string targ = (string)iloRole.Properties["hpqTargetMembership"][i];
				int deleted = targ.IndexOf("DEL:");
				int conflict = targ.IndexOf("CNF:");
				if (deleted != -1 || conflict != -1 ) {
					iloRole.Properties["hpqTargetMembership"].Remove(targ);
				}
			}
			
			// The full objectDN is appended here, unlike the eDirectory path, which rebuilds it
			// from objectName and container.
			iloRole.Properties["hpqTargetMembership"].Add(objectDN);

			try 
			{
				Trace.WriteLine("Directories: Commiting changes.");
				iloRole.CommitChanges();
				Trace.WriteLine("Directories: Commit changes successful.");
			}
			catch(System.Runtime.InteropServices.COMException coreMsg) 
			{
				TraceError(coreMsg);
				// The code that the status text reports as "already a member" is shown as
				// information; any other COM error propagates.
				if (coreMsg.ErrorCode == -2147016691) 
				{
					if (verbose)
						ShowStatus("<INFO 0x"+coreMsg.ErrorCode.ToString("x")+">: "+objectDN+" is already a member of "+roleDN+".");
				} 
				else 
					throw;
			}
			catch(Exception ex) 
			{
				// Non-COM exceptions are only traced, so the caller continues with the next role.
				TraceError(ex);
			}
			finally 
			{
				iloRole.Dispose();
			}
			return;
		}

		/// <summary>
		/// Returns 0 on success, -1 when the commit reports the object as already a child of the
		/// container, and -2 when a role DN is missing or is not an hpqRole. Other errors are
		/// thrown.
		/// </summary>
		private int CreateObjectAD(string ribPassword) 
		{
			int retVal = 0;

			DirectoryEntry newRIBContainer = new DirectoryEntry(ProviderString()+container);
			newRIBContainer.Password = this.password;
			newRIBContainer.Username = this.loginName;
			newRIBContainer.AuthenticationType = authentication;
					
			try 
			{
				DirectoryEntries children = newRIBContainer.Children;

				Trace.WriteLine("Directories: Adding hpqTarget to Active Directory.");
				DirectoryEntry newChild = null;
				try 
				{
					// May fail here if the object does not exist.
					newChild = newRIBContainer.Children.Find(objectName, "hpqTarget");
				} 
				catch 
				{
					// Ignore object not existing.
				}
				// A new object is only staged here; nothing is written until CommitChanges, so the
				// -2 returns below leave the directory unchanged.
				if (newChild == null) 
				{
					newChild = children.Add(objectName, @"hpqTarget");
					// Replace drops every "CN=", e.g. "CN=rib1" becomes "rib1".
					newChild.Properties["sAMAccountName"].Add(objectName.Replace("CN=",""));
					newChild.Properties["showInAdvancedViewOnly"].Add(false);
				}

				// All roles are validated before the first commit; the first bad role stops the
				// whole creation.
				foreach (string roleDN in rolesDN) 
				{
					DirectoryEntry role = new DirectoryEntry(ProviderString()+roleDN);
					try 
					{
						role.Password = this.password;
						role.Username = this.loginName;
						role.AuthenticationType = authentication;
						// Reading SchemaClassName binds to the role entry with the credentials set
						// just above.
						if (role.SchemaClassName == null)
						{
							ShowStatus("Role "+roleDN+" does not exist. Please use the Browse button to search for and verify roles.");
							newChild.Dispose();
							return -2;
						}
						else if (role.SchemaClassName != "hpqRole")
						{
							ShowStatus(roleDN+" is not a role, it is a(n) "+role.SchemaClassName+". Please use the Browse button to search for and verify roles.");
							newChild.Dispose();
							return -2;
						}

						// The Contains check keeps a re-run on an existing object from adding the
						// same role twice.
						if (!newChild.Properties["hpqRoleMembership"].Contains(roleDN)) 
							newChild.Properties["hpqRoleMembership"].Add(roleDN);
					} finally {
						if (role != null)
							role.Dispose();
					}
				}
								
				try 
				{
					Trace.WriteLine("Directories: Commiting changes.");
					// The object and its role list are written in one commit; the password and the
					// security descriptor follow as separate steps.
					newChild.CommitChanges();
					Trace.WriteLine("Directories: Commit changes successful.");
					ShowStatus(objectName+" successfully added to "+container+".");

					try 
					{
						// A failure to set the password is only traced and does not change the
						// result.
						newChild.Invoke("setPassword", new object[]{ribPassword});
					} catch (Exception ex) 
					{
						Trace.WriteLine("Failed to set password for "+objectName+"."+Environment.NewLine+ex.Message);
					}

					// Local to this call, so the prompt appears at most once per CreateObjectAD,
					// and only if the security descriptor step throws.
					DialogResult result = DialogResult.No;
					try {
						// Reloads the cache so the security descriptor read next comes from the
						// object as just committed.
						newChild.RefreshCache();
						Trace.WriteLine("Modifying security descriptor.");
						ActiveDs.SecurityDescriptor mySD = (ActiveDs.SecurityDescriptor)newChild.Properties["ntSecurityDescriptor"].Value;

						// Get the discreationary access control list from the security descriptor.
						ActiveDs.AccessControlList myDACL = (ActiveDs.AccessControlList)mySD.DiscretionaryAcl;

						// Get info about each role.
						foreach (string roleDN in rolesDN)
						{
							// setup an access control interface comprising all relevant info
							ActiveDs.AccessControlEntry myACE = new ActiveDs.AccessControlEntryClass();
							myACE.Trustee = GetSID(roleDN);
							// unchecked turns 2147483648 into int -2147483648, keeping the same
							// bit pattern that the ACE stores.
							myACE.AccessMask = unchecked((int)ADS_RIGHTS_ENUM.ADS_RIGHT_GENERIC_READ);
							myACE.AceType = (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED;
							// Value 2 lets child objects inherit the read grant.
							myACE.AceFlags = (int)ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE;
							myACE.Flags = (int)ADS_FLAGTYPE_ENUM.ADS_FLAG_NONE;
							myACE.ObjectType = null;
							myACE.InheritedObjectType = null;

							ShowStatus("Setting security descriptor on "+objectName.Replace("CN=","")+". This might take up to 2 minutes if you are not already logged into the domain.");
							// Then add the GROUP wACE to the ACL.
							myDACL.AddAce(myACE);
						}
						// Now store the DACL into the security descriptor.
						mySD.DiscretionaryAcl = (ActiveDs.IADsAccessControlList)myDACL;

						// Store the security descriptor back into the AD object.
						newChild.Properties["ntSecurityDescriptor"].Value = mySD;

						// and save the AD object.
						newChild.CommitChanges();
						Trace.WriteLine("Security descriptor changes successful.");

					} catch (Exception ex) {
						Trace.WriteLine("Exception attempting to change the security descriptor on "+objectName+" .");
						Trace.WriteLine(ex.Message);
						Trace.WriteLine(ex.StackTrace);
						if (ex.InnerException != null ) Trace.WriteLine(ex.InnerException.Message);
						// Answering Yes swallows the error, and the object counts as created. No
						// throws a plain Exception, which the COMException handler below does not
						// catch, so it reaches the caller.
						if (result == DialogResult.No)
						{
							string msg = "This wizard is unable to set the security descriptor on "+objectName+" ."+Environment.NewLine+Environment.NewLine;
							msg += "If configuring Active Directory on Windows Server 2003, this might be because of how the security ";
							msg += "settings are configured for the DNS server. For example, if the DNS server dynamic updates setting ";
							msg += "is set for secure and non-secure, then this wizard can only set the security descriptor if iLO is configured ";
							msg += "to use the DNS server that is with the domain controller." + Environment.NewLine + Environment.NewLine;
							msg += "Continue with the installation? If you select \"Yes\" subsequent security descriptor errors will be ignored.";
							string caption = "Error.";
							result = MessageBox.Show(msg, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
							if (result == DialogResult.No)
								throw new Exception("User aborted the installation due to an error setting the security descriptor.");
						} 
					}
				}
				catch(System.Runtime.InteropServices.COMException coreMsg) 
				{
					TraceError(coreMsg);
					// Treats this code as "already a child of the container" and returns -1
					// instead of throwing, so CreateMPObject still updates the roles.
					if (coreMsg.ErrorCode == -2147019886) 
					{
						retVal = -1;
						if (verbose)
							ShowStatus("<INFO 0x"+coreMsg.ErrorCode.ToString("x")+">: "+objectName+" is already a child of "+container+".");
					}
					else 
						throw;
				}
				finally 
				{
					newChild.Dispose();
				}
			}
			catch {
				// Rethrows unchanged; the finally block still disposes the container entry.
				throw;
			}
			finally
			{
				newRIBContainer.Dispose();
			}
			return retVal;
		}

		/// <summary>
		/// For each role, appends one "acl" value granting that role subtree rights on the object,
		/// and commits once per role.
		/// </summary>
		private void AddRolesToAclED(ref DirectoryEntry de) 
		{
			ActiveDs.IADsPropertyList plist = (ActiveDs.IADsPropertyList)de.NativeObject;
			foreach (string roleDN in rolesDN)
			{
				ActiveDs.PropertyValue pValue = new ActiveDs.PropertyValueClass();
				pValue.ADsType = 3;
				// Value layout: "2#subtree#", then the role DN, then "#[All Attributes Rights]".
				pValue.DNString = "2#subtree#"+roleDN+"#[All Attributes Rights]";
				ActiveDs.PropertyEntry pEntry = new ActiveDs.PropertyEntryClass();
				pEntry.ControlCode = 3;
				pEntry.ADsType = 3;
				pEntry.Name = "acl";
				pEntry.Values = new object[] { pValue };
				plist.PutPropertyItem(pEntry);

				try 
				{
					// Committing inside the loop means a failure on a later role leaves the
					// earlier roles' ACL values already saved.
					de.CommitChanges();
				}
				catch (COMException coreMsg) 
				{
					Trace.WriteLine("While adding role "+roleDN+" to self's ACL...");
					TraceError(coreMsg);
					// The two codes treated elsewhere as "already a member" and "already exists"
					// are tolerated here; any other COM error stops the remaining roles.
					if (( coreMsg.ErrorCode != -2147016691 ) &&
						( coreMsg.ErrorCode != -2147019886 ))
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Gives the object subtree rights on itself, through the same "acl" value format as
		/// AddRolesToAclED.
		/// </summary>
		private void AddSelfToAclED(ref DirectoryEntry newRIBEntry) 
		{
			// Then add the new object's self acl.
			ActiveDs.IADsPropertyList plist = (ActiveDs.IADsPropertyList)newRIBEntry.NativeObject;								
			ActiveDs.PropertyValue pValue = new ActiveDs.PropertyValueClass();
			pValue.ADsType = 3;
			// objectName plus "," plus container rebuilds the DN, e.g. "CN=rib1" and
			// "OU=Servers,DC=corp" give "CN=rib1,OU=Servers,DC=corp".
			pValue.DNString = "2#subtree#"+objectName+","+container+"#[All Attributes Rights]";
			ActiveDs.PropertyEntry pEntry = new ActiveDs.PropertyEntryClass();
			pEntry.ControlCode = 3;
			pEntry.ADsType = 3;
			pEntry.Name = "acl";
			pEntry.Values = new object[] {pValue};
			plist.PutPropertyItem(pEntry);
			
			try 
			{
				newRIBEntry.CommitChanges();
			}
			catch (COMException coreMsg) 
			{
				Trace.WriteLine("While adding self ACEs to "+objectName+"...");					
				TraceError(coreMsg);
				// The same two tolerated codes as in AddRolesToAclED; other COM errors propagate
				// to CreateObjectED.
				if (( coreMsg.ErrorCode != -2147016691 ) &&
					( coreMsg.ErrorCode != -2147019886 ))
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Appends the object's DN to one role's hpqTargetMembership on the eDirectory path; the
		/// role entry is disposed on every path.
		/// </summary>
		private void AddSelfToRoleED(string roleDN) 
		{
			DirectoryEntry role = new DirectoryEntry( ProviderString()+roleDN);
			role.Password = this.password;
			role.Username = this.loginName;
			role.AuthenticationType = authentication;
			try 
			{
				// For some reason, you need this line in place, or eDirectory completely
				// ignores any changes that we are trying to make.
				((ActiveDs.IADs)role.NativeObject).GetInfo();

				ActiveDs.IADsPropertyList roleAList = (ActiveDs.IADsPropertyList)role.NativeObject;
				ActiveDs.PropertyValue pTargetMembership = new ActiveDs.PropertyValueClass();
				pTargetMembership.ADsType = 3;
				// Written as a separate value so the append keeps the role's existing members.
				pTargetMembership.DNString = objectName+","+container;
				ActiveDs.PropertyEntry peTargetMembership = new ActiveDs.PropertyEntryClass();
				peTargetMembership.ControlCode = 3;
				peTargetMembership.ADsType = 3;
				peTargetMembership.Name = "hpqTargetMembership";
				peTargetMembership.Values = new object[] { pTargetMembership };
				roleAList.PutPropertyItem(peTargetMembership);

				try 
				{
					role.CommitChanges();
				}
				catch (COMException coreMsg) 
				{
					Trace.WriteLine("While adding "+objectName+" to "+roleDN+"...");
					// Only the "already a member" code is tolerated and it is not traced; any
					// other COM error is traced and rethrown.
					if (coreMsg.ErrorCode != -2147016691)
					{
						TraceError(coreMsg);
						throw;
					}
				}
			}
			finally 
			{
				role.Dispose();
			}
		}

		/// <summary>
		/// Returns 0 when the object was created and -1 when it already existed; other COM errors
		/// are thrown. In both returned cases the roles, class, ACLs and role memberships are
		/// applied.
		/// </summary>
		private int CreateObjectED() 
		{
			int retVal = 0;
			DirectoryEntry newRIBContainer = new DirectoryEntry( ProviderString()+container);
			newRIBContainer.Password = this.password;
			newRIBContainer.Username = this.loginName;
			newRIBContainer.AuthenticationType = authentication;
			DirectoryEntries children = newRIBContainer.Children;

			// Add the new object and initial attributes.
			DirectoryEntry newChild = children.Add(objectName, @"hpqTarget");
			// For example, "CN=rib1" gives an sn of "RIB1".
			newChild.Properties["sn"].Add(objectName.ToUpper().Replace("CN=", ""));
			try 
			{
				// The object is committed with only its name and sn first; roles, the extra class
				// and the ACLs follow in separate commits. If the object already exists, -1 is
				// returned but every later step still runs, on the existing object.
				newChild.CommitChanges();
			}
			catch (COMException coreMsg) 
			{
				TraceError(coreMsg);
				// The staged entry is discarded, and the existing object is loaded, so the
				// following steps modify it instead.
				if (coreMsg.ErrorCode == -2147019886) 
				{
					retVal = -1;
					newChild.Dispose();
					// Find throws if the object still cannot be located, and that exception
					// reaches the caller.
					newChild = children.Find(objectName, "hpqTarget");
				}
				else 
					throw;
			}

			// Then add the roles the new object should be a member of.
			foreach (string roleDN in rolesDN) 
			{
				// No Contains check here, so a re-run on an existing object adds the same role DNs
				// again to the staged values.
				newChild.Properties["hpqRoleMembership"].Add(roleDN);
			}

			// Then save the object.
			newChild.Properties["objectClass"].Add(@"hpqLOMv100");
			try 
			{
				newChild.CommitChanges();
			}
			catch (COMException coreMsg) 
			{
				TraceError(coreMsg);
				// The "already exists" code is accepted on this commit as well, so a re-run
				// proceeds to the ACL steps.
				if (coreMsg.ErrorCode != -2147019886) 
					throw;
			}

			try 
			{
				// The roles' ACL values go first, then the object's own. The entry is disposed
				// even if either step throws.
				AddRolesToAclED(ref newChild);
				AddSelfToAclED(ref newChild);
			}
			finally 
			{
				newChild.Dispose();
			}

			// Finally, update the roles that the newly added object is a member of.
			foreach (string roleDN in rolesDN) 
			{
				// Runs after the object and its ACLs are saved. A failure on one role stops the
				// rest and skips disposing the container entry.
				AddSelfToRoleED(roleDN);
			}
			newRIBContainer.Dispose();

			return retVal;
		}
	}
}
