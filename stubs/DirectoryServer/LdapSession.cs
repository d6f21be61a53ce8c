// Stand-in for the directory server: one LDAP connection, its messages read and written as BER.
using System.Formats.Asn1;
using System.Numerics;
using System.Text;

public class LdapSession
{
	static Asn1Tag App(int number, bool constructed = true) => new Asn1Tag(TagClass.Application, number, constructed);
	static Asn1Tag Context(int number, bool constructed = false) => new Asn1Tag(TagClass.ContextSpecific, number, constructed);

	readonly Directory directory;
	readonly Stream stream;
	Entry boundUser;

	public LdapSession(Directory directory, Stream stream)
	{
		this.directory = directory;
		this.stream = stream;
	}

	/// <summary>Reads one whole BER element (the LDAPMessage) from the stream, or null at its end.</summary>
	byte[] ReadMessage()
	{
		List<byte> message = new List<byte>();
		int tag = stream.ReadByte();
		if (tag < 0)
			return null;
		message.Add((byte)tag);
		int first = ReadByte();
		message.Add((byte)first);
		int length = first;
		if (first >= 0x80)
		{
			length = 0;
			for (int i = 0; i < (first & 0x7f); i++)
			{
				int b = ReadByte();
				message.Add((byte)b);
				length = (length << 8) | b;
			}
		}
		byte[] content = new byte[length];
		stream.ReadExactly(content, 0, length);
		message.AddRange(content);
		return message.ToArray();
	}

	int ReadByte()
	{
		int b = stream.ReadByte();
		if (b < 0)
			throw new IOException("Connection closed.");
		return b;
	}

	static int Enumerated(AsnReader reader) => (int)new BigInteger(reader.ReadEnumeratedBytes().Span, isUnsigned: false, isBigEndian: true);
	static string Text(AsnReader reader, Asn1Tag? tag = null) => Encoding.UTF8.GetString(reader.ReadOctetString(tag));

	public void Run()
	{
		byte[] message;
		while ((message = ReadMessage()) != null)
		{
			AsnReader ldapMessage = new AsnReader(message, AsnEncodingRules.BER).ReadSequence();
			int id = (int)ldapMessage.ReadInteger();
			Asn1Tag op = ldapMessage.PeekTag();
			if (op.TagClass != TagClass.Application)
				return;
			switch (op.TagValue)
			{
				case 0: Bind(id, ldapMessage.ReadSequence(op)); break;
				case 2: return;
				case 3: Search(id, ldapMessage.ReadSequence(op)); break;
				case 6: Modify(id, ldapMessage.ReadSequence(op)); break;
				case 8: Add(id, ldapMessage.ReadSequence(op)); break;
				case 10: Delete(id, Text(ldapMessage, op)); break;
				case 16: break;
				// Compare, modify DN and extended requests are refused here with protocolError,
				// whereas a real LDAP server carries them out; the response tag is the request's
				// plus one, or 24 for an extended request.
				default: Respond(id, op.TagValue == 23 ? 24 : op.TagValue + 1, ResultCode.ProtocolError, "Operation not supported."); break;
			}
		}
	}

	void Send(AsnWriter writer)
	{
		byte[] bytes = writer.Encode();
		stream.Write(bytes, 0, bytes.Length);
	}

	void Respond(int id, int tag, ResultCode code, string text)
	{
		Console.WriteLine("  -> " + (int)code + " " + code + (code == ResultCode.Success ? "" : ": " + text));
		AsnWriter writer = new AsnWriter(AsnEncodingRules.BER);
		using (writer.PushSequence())
		{
			writer.WriteInteger(id);
			using (writer.PushSequence(App(tag)))
			{
				writer.WriteEnumeratedValue(code);
				writer.WriteOctetString(Array.Empty<byte>());
				writer.WriteOctetString(Encoding.UTF8.GetBytes(code == ResultCode.Success ? "" : text));
			}
		}
		Send(writer);
	}

	/// <summary>Runs one operation under the tree's lock and answers with its result.</summary>
	void Run(int id, int tag, Action operation)
	{
		try
		{
			lock (directory)
				operation();
			Respond(id, tag, ResultCode.Success, "");
		}
		catch (LdapError e)
		{
			Respond(id, tag, e.Code, e.Message);
		}
	}

	void RequireBound()
	{
		if (boundUser == null)
			throw new LdapError(ResultCode.InsufficientAccessRights, "A bound user is needed to write.");
	}

	void Bind(int id, AsnReader request)
	{
		request.ReadInteger();
		string name = Text(request);
		string password = request.PeekTag() == Context(0) ? Text(request, Context(0)) : "";
		Console.WriteLine("bind \"" + name + "\"");
		Run(id, 1, () =>
		{
			boundUser = null;
			if (name.Length == 0 && password.Length == 0)
				return;
			Entry user = directory.FindUser(name);
			if (user == null || !user.Strings("userPassword").Contains(password))
				throw new LdapError(ResultCode.InvalidCredentials, "Invalid credentials.");
			boundUser = user;
		});
	}

	static Func<Entry, bool> Filter(AsnReader reader)
	{
		Asn1Tag tag = reader.PeekTag();
		switch (tag.TagValue)
		{
			case 0:
			case 1:
			{
				AsnReader set = reader.ReadSetOf(skipSortOrderValidation: true, tag);
				List<Func<Entry, bool>> parts = new List<Func<Entry, bool>>();
				while (set.HasData)
					parts.Add(Filter(set));
				return tag.TagValue == 0 ? (e => parts.All(p => p(e))) : (e => parts.Any(p => p(e)));
			}
			case 2:
			{
				Func<Entry, bool> inner = Filter(reader.ReadSequence(tag));
				return e => !inner(e);
			}
			case 3:
			case 5:
			case 6:
			case 8:
			{
				AsnReader assertion = reader.ReadSequence(tag);
				string name = Text(assertion), value = Text(assertion);
				int sign = tag.TagValue == 5 ? 1 : tag.TagValue == 6 ? -1 : 0;
				// Every attribute compares here as a case-blind ordinal string, and an approximate
				// match is treated as an exact one, where a real server uses each attribute's own
				// matching rule.
				return e => e.Strings(name).Any(v => sign == 0 ? v.Equals(value, StringComparison.OrdinalIgnoreCase)
					: Math.Sign(string.Compare(v, value, StringComparison.OrdinalIgnoreCase)) != -sign);
			}
			case 4:
			{
				AsnReader substrings = reader.ReadSequence(tag);
				string name = Text(substrings);
				AsnReader parts = substrings.ReadSequence();
				string pattern = "";
				while (parts.HasData)
				{
					Asn1Tag part = parts.PeekTag();
					string text = System.Text.RegularExpressions.Regex.Escape(Text(parts, part));
					pattern += part.TagValue == 0 ? "^" + text + ".*" : part.TagValue == 1 ? text + ".*" : text + "$";
				}
				pattern = pattern.Length == 0 ? ".*" : pattern;
				return e => e.Strings(name).Any(v => System.Text.RegularExpressions.Regex.IsMatch(v, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase));
			}
			case 7:
			{
				string name = Text(reader, tag);
				return e => name.Equals("objectClass", StringComparison.OrdinalIgnoreCase) || e.Attributes.ContainsKey(name);
			}
			// Extensible-match filters, and any other unknown filter, let every entry pass in this
			// stub, where a real server evaluates them.
			default:
				reader.ReadEncodedValue();
				return e => true;
		}
	}

	void Search(int id, AsnReader request)
	{
		string baseDN = Text(request);
		int scope = Enumerated(request);
		// Alias dereferencing, size limit, time limit and typesOnly are read and then ignored in
		// this stub, where a real server applies them, so every matching entry comes back with its
		// values.
		Enumerated(request);
		request.ReadInteger();
		request.ReadInteger();
		request.ReadBoolean();
		Func<Entry, bool> filter = Filter(request);
		AsnReader attributeList = request.ReadSequence();
		List<string> wanted = new List<string>();
		while (attributeList.HasData)
			wanted.Add(Text(attributeList));
		bool all = wanted.Count == 0 || wanted.Contains("*");
		Console.WriteLine("search \"" + baseDN + "\" scope " + scope + (all ? "" : " [" + string.Join(",", wanted) + "]"));
		List<Entry> found;
		try
		{
			lock (directory)
				found = directory.Search(baseDN, scope).Where(filter).ToList();
		}
		catch (LdapError e)
		{
			Respond(id, 5, e.Code, e.Message);
			return;
		}
		foreach (Entry entry in found)
		{
			AsnWriter writer = new AsnWriter(AsnEncodingRules.BER);
			using (writer.PushSequence())
			{
				writer.WriteInteger(id);
				using (writer.PushSequence(App(4)))
				{
					writer.WriteOctetString(Encoding.UTF8.GetBytes(entry.DN));
					using (writer.PushSequence())
					{
						Dictionary<string, List<byte[]>> attributes;
						lock (directory)
							attributes = entry.Attributes.ToDictionary(a => a.Key, a => a.Value.ToList(), StringComparer.OrdinalIgnoreCase);
						// Every entry names its structural class; where the tree does not, it is
						// the entry's last objectClass value.
						if (!attributes.ContainsKey("structuralObjectClass") && attributes.TryGetValue("objectClass", out List<byte[]> classes))
							attributes["structuralObjectClass"] = new List<byte[]> { classes[classes.Count - 1] };
						foreach (KeyValuePair<string, List<byte[]>> attribute in attributes)
						{
							// structuralObjectClass is sent even when it was not requested, unlike
							// a real server, which returns such operational attributes only when
							// asked for them.
							if (!all && !wanted.Contains(attribute.Key, StringComparer.OrdinalIgnoreCase) && attribute.Key != "structuralObjectClass")
								continue;
							using (writer.PushSequence())
							{
								writer.WriteOctetString(Encoding.UTF8.GetBytes(attribute.Key));
								using (writer.PushSetOf())
									foreach (byte[] value in attribute.Value)
										writer.WriteOctetString(value);
							}
						}
					}
				}
			}
			Send(writer);
		}
		Console.WriteLine("  " + found.Count + " entries");
		Respond(id, 5, ResultCode.Success, "");
	}

	static List<KeyValuePair<string, List<byte[]>>> Attributes(AsnReader list)
	{
		List<KeyValuePair<string, List<byte[]>>> attributes = new List<KeyValuePair<string, List<byte[]>>>();
		while (list.HasData)
			attributes.Add(Attribute(list.ReadSequence()));
		return attributes;
	}

	static KeyValuePair<string, List<byte[]>> Attribute(AsnReader attribute)
	{
		string name = Text(attribute);
		AsnReader set = attribute.ReadSetOf(skipSortOrderValidation: true);
		List<byte[]> values = new List<byte[]>();
		while (set.HasData)
			values.Add(set.ReadOctetString());
		return new KeyValuePair<string, List<byte[]>>(name, values);
	}

	void Add(int id, AsnReader request)
	{
		Entry entry = new Entry { DN = Text(request) };
		foreach (KeyValuePair<string, List<byte[]>> attribute in Attributes(request.ReadSequence()))
			foreach (byte[] value in attribute.Value)
				entry.Add(attribute.Key, value);
		Console.WriteLine("add \"" + entry.DN + "\"");
		Run(id, 9, () =>
		{
			RequireBound();
			directory.Add(entry);
		});
	}

	void Modify(int id, AsnReader request)
	{
		string dn = Text(request);
		AsnReader changes = request.ReadSequence();
		List<(int, string, List<byte[]>)> modifications = new List<(int, string, List<byte[]>)>();
		while (changes.HasData)
		{
			AsnReader change = changes.ReadSequence();
			int operation = Enumerated(change);
			KeyValuePair<string, List<byte[]>> attribute = Attribute(change.ReadSequence());
			modifications.Add((operation, attribute.Key, attribute.Value));
		}
		Console.WriteLine("modify \"" + dn + "\" " + string.Join(", ", modifications.Select(m => new[] { "add", "delete", "replace" }[m.Item1] + " " + m.Item2)));
		Run(id, 7, () =>
		{
			RequireBound();
			Entry entry = directory.Find(dn) ?? throw new LdapError(ResultCode.NoSuchObject, "No such object: " + dn);
			// Changes apply one at a time, so an error in a later change leaves the earlier ones
			// applied, unlike LDAP's all-or-nothing modify; deleting a value that is absent is
			// skipped silently here instead of failing with noSuchAttribute.
			foreach ((int operation, string name, List<byte[]> values) in modifications)
			{
				entry.Attributes.TryGetValue(name, out List<byte[]> old);
				if (operation == 0)
				{
					if (old != null && values.Any(v => old.Any(o => o.SequenceEqual(v))))
						throw new LdapError(ResultCode.AttributeOrValueExists, "Value already present in " + name);
					foreach (byte[] value in values)
						entry.Add(name, value);
				}
				else if (operation == 1 && values.Count > 0 && old != null)
					old.RemoveAll(o => values.Any(v => v.SequenceEqual(o)));
				else if (operation == 1 || values.Count == 0)
					entry.Attributes.Remove(name);
				else
					entry.Attributes[name] = values;
				if (entry.Attributes.TryGetValue(name, out List<byte[]> left) && left.Count == 0)
					entry.Attributes.Remove(name);
			}
		});
	}

	void Delete(int id, string dn)
	{
		Console.WriteLine("delete \"" + dn + "\"");
		Run(id, 11, () =>
		{
			RequireBound();
			directory.Delete(dn);
		});
	}
}
