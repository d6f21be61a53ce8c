// Stand-in for ADSI's COM interop types (namespace ActiveDs). This machine has no COM and no
// registry serves the interop assembly, so these are plain .NET types with the members that
// 002's and 003's Directories use: the entry classes hold what is set on them, AddAce keeps the
// entries it is given and PutPropertyItem the items. Nothing here talks to a directory.
using System.Collections;

namespace ActiveDs
{
	public interface IADs
	{
		void GetInfo();
	}

	public interface IADsPropertyList
	{
		void PutPropertyItem(object varData);
	}

	public interface IADsAccessControlList
	{
		void AddAce(object pAccessControlEntry);
	}

	public class AccessControlList : IADsAccessControlList
	{
		public readonly ArrayList Entries = new ArrayList();

		public void AddAce(object pAccessControlEntry)
		{
			Entries.Add(pAccessControlEntry);
		}
	}

	public class SecurityDescriptor
	{
		public object DiscretionaryAcl { get; set; }
	}

	public interface AccessControlEntry
	{
		string Trustee { get; set; }
		int AccessMask { get; set; }
		int AceType { get; set; }
		int AceFlags { get; set; }
		int Flags { get; set; }
		string ObjectType { get; set; }
		string InheritedObjectType { get; set; }
	}

	public class AccessControlEntryClass : AccessControlEntry
	{
		public string Trustee { get; set; }
		public int AccessMask { get; set; }
		public int AceType { get; set; }
		public int AceFlags { get; set; }
		public int Flags { get; set; }
		public string ObjectType { get; set; }
		public string InheritedObjectType { get; set; }
	}

	public interface PropertyValue
	{
		int ADsType { get; set; }
		string DNString { get; set; }
	}

	public class PropertyValueClass : PropertyValue
	{
		public int ADsType { get; set; }
		public string DNString { get; set; }
	}

	public interface PropertyEntry
	{
		int ControlCode { get; set; }
		int ADsType { get; set; }
		string Name { get; set; }
		object Values { get; set; }
	}

	public class PropertyEntryClass : PropertyEntry
	{
		public int ControlCode { get; set; }
		public int ADsType { get; set; }
		public string Name { get; set; }
		public object Values { get; set; }
	}
}
