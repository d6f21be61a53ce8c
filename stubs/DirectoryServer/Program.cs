// Stand-in for the directory server (Active Directory, or eDirectory), which can't be had here:
// a small LDAP v3 server on a loopback address (127.0.0.10, port 389, unless told others) that
// holds its tree in memory, loaded at start from directory.ldif beside it. It answers what Mono's
// System.DirectoryServices client sends for the programs' calls: simple bind (anonymous for
// reads), search, add, modify and delete. BER comes from System.Formats.Asn1.
using System.Formats.Asn1;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

public enum ResultCode
{
	Success = 0, OperationsError = 1, ProtocolError = 2, AttributeOrValueExists = 20, NoSuchObject = 32,
	InvalidCredentials = 49, InsufficientAccessRights = 50, UnwillingToPerform = 53, NotAllowedOnNonLeaf = 66,
	EntryAlreadyExists = 68
}

public class LdapError : Exception
{
	public ResultCode Code { get; }
	public LdapError(ResultCode code, string message) : base(message) { Code = code; }
}

public class Entry
{
	public string DN;
	public Dictionary<string, List<byte[]>> Attributes = new Dictionary<string, List<byte[]>>(StringComparer.OrdinalIgnoreCase);

	public IEnumerable<string> Strings(string name)
	{
		return Attributes.TryGetValue(name, out List<byte[]> values) ? values.Select(v => Encoding.UTF8.GetString(v)) : Enumerable.Empty<string>();
	}

	public void Add(string name, byte[] value)
	{
		if (!Attributes.TryGetValue(name, out List<byte[]> values))
			Attributes[name] = values = new List<byte[]>();
		values.Add(value);
	}
}

public class Directory
{
	readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

	/// <summary>DNs compare without case and without the spaces around commas and equals signs.</summary>
	public static string Normalize(string dn)
	{
		if (dn.Equals("RootDSE", StringComparison.OrdinalIgnoreCase))
			return "";
		// DNs compare as lowercased text with escapes left as written, whereas a real server
		// compares each value by its attribute's matching rule, so two spellings of one escaped
		// value can differ here.
		return string.Join(",", SplitRdns(dn).Select(rdn => string.Join("=", rdn.Split('=', 2).Select(p => p.Trim())))).ToLowerInvariant();
	}

	static List<string> SplitRdns(string dn)
	{
		List<string> rdns = new List<string>();
		int start = 0;
		for (int i = 0; i < dn.Length; i++)
		{
			if (dn[i] == '\\')
				i++;
			else if (dn[i] == ',')
			{
				rdns.Add(dn.Substring(start, i - start));
				start = i + 1;
			}
		}
		if (dn.Trim().Length > 0)
			rdns.Add(dn.Substring(start));
		return rdns;
	}

	public static string Parent(string normalized)
	{
		int comma = normalized.IndexOf(',');
		return comma < 0 ? null : normalized.Substring(comma + 1);
	}

	public static Directory Load(string path)
	{
		Directory directory = new Directory();
		List<string> lines = new List<string>();
		foreach (string raw in File.ReadAllLines(path))
		{
			if (raw.StartsWith(" ") && lines.Count > 0)
				lines[lines.Count - 1] += raw.Substring(1);
			else if (!raw.StartsWith("#"))
				lines.Add(raw);
		}
		Entry entry = null;
		foreach (string line in lines.Append(""))
		{
			if (line.Trim().Length == 0)
			{
				if (entry != null)
					directory.entries[Normalize(entry.DN)] = entry;
				entry = null;
				continue;
			}
			int colon = line.IndexOf(':');
			string name = line.Substring(0, colon);
			bool base64 = colon + 1 < line.Length && line[colon + 1] == ':';
			string text = line.Substring(colon + (base64 ? 2 : 1)).Trim();
			byte[] value = base64 ? Convert.FromBase64String(text) : Encoding.UTF8.GetBytes(text);
			if (name.Equals("dn", StringComparison.OrdinalIgnoreCase))
				entry = new Entry { DN = Encoding.UTF8.GetString(value) };
			else
				entry.Add(name, value);
		}
		return directory;
	}

	public Entry Find(string dn)
	{
		return entries.TryGetValue(Normalize(dn), out Entry entry) ? entry : null;
	}

	/// <summary>A bind name is a user's DN, or the cn or sAMAccountName of an entry with a password.</summary>
	public Entry FindUser(string name)
	{
		Entry user = Find(name);
		if (user == null && !name.Contains('='))
			user = entries.Values.FirstOrDefault(e => e.Attributes.ContainsKey("userPassword")
				&& (e.Strings("cn").Concat(e.Strings("sAMAccountName"))).Any(n => n.Equals(name, StringComparison.OrdinalIgnoreCase)));
		return user;
	}

	public List<Entry> Search(string baseDN, int scope)
	{
		string normalized = Normalize(baseDN);
		// Like Active Directory's "LDAP://server" without a DN, a listing of the server root
		// starts at the default naming context where the root DSE names one.
		if (normalized.Length == 0 && scope != 0 && entries[""].Attributes.ContainsKey("defaultNamingContext"))
			normalized = Normalize(entries[""].Strings("defaultNamingContext").First());
		if (!entries.ContainsKey(normalized))
			throw new LdapError(ResultCode.NoSuchObject, "No such object: " + baseDN);
		if (scope == 0)
			return new List<Entry> { entries[normalized] };
		return entries.Where(e => e.Key.Length > 0 && e.Key != normalized
			&& (scope == 1 ? (Parent(e.Key) ?? "") == normalized || (normalized.Length == 0 && !entries.ContainsKey(Parent(e.Key)))
				: normalized.Length == 0 || e.Key.EndsWith("," + normalized)))
			.Select(e => e.Value).Concat(scope == 2 && normalized.Length > 0 ? new[] { entries[normalized] } : new Entry[0]).ToList();
	}

	public void Add(Entry entry)
	{
		string normalized = Normalize(entry.DN);
		if (entries.ContainsKey(normalized))
			throw new LdapError(ResultCode.EntryAlreadyExists, "Entry already exists: " + entry.DN);
		string parent = Parent(normalized);
		if (parent == null || !entries.ContainsKey(parent))
			throw new LdapError(ResultCode.NoSuchObject, "No such parent: " + parent);
		// The entry is stored exactly as sent, with no schema check and none of the attributes a
		// real server adds itself, such as Active Directory's objectGUID and whenCreated.
		entries[normalized] = entry;
	}

	public void Delete(string dn)
	{
		string normalized = Normalize(dn);
		if (!entries.ContainsKey(normalized))
			throw new LdapError(ResultCode.NoSuchObject, "No such object: " + dn);
		if (entries.Keys.Any(k => Parent(k) == normalized))
			throw new LdapError(ResultCode.NotAllowedOnNonLeaf, "Entry has children: " + dn);
		entries.Remove(normalized);
	}
}

public static class Program
{
	public static void Main(string[] args)
	{
		IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.10");
		int port = args.Length > 1 ? int.Parse(args[1]) : 389;
		string ldif = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "directory.ldif");
		// The tree lives only in memory: adds, changes and deletes are never written back to the
		// LDIF file, so a restart brings back the file's tree.
		Directory directory = Directory.Load(ldif);
		TcpListener listener = new TcpListener(address, port);
		listener.Start();
		Console.WriteLine($"Directory stand-in listening on {address}:{port}, tree from {ldif}");
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() =>
			{
				try { using (client) new LdapSession(directory, client.GetStream()).Run(); }
				catch (Exception e) when (e is IOException || e is SocketException) { }
				catch (Exception e) { Console.WriteLine("connection dropped: " + e.Message); }
			}) { IsBackground = true }.Start();
		}
	}
}
