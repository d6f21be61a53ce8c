// Stand-in for the management processors (the boards the code calls iLO, iLO2, RILOE and
// RILOE II). These are devices and are not rebuilt here: this console program plays several of
// them, each on its own loopback address read from processors.json, with the home page on HTTP
// port 80 and the RIBCL service over TLS on port 443 (a self-signed certificate made at start),
// so that 002's and 003's own code can run against it. It prints each line it receives, with
// passwords masked.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

public class Processor
{
	public string Address { get; set; }
	public string Title { get; set; }
	public string ManagementProcessor { get; set; }
	public string FirmwareVersion { get; set; }
	public string DnsName { get; set; }
	public string RibclVersion { get; set; }
	public string Login { get; set; }
	public string Password { get; set; }
	public Dictionary<string, string> Directory { get; set; } = new Dictionary<string, string>();
}

public static class Program
{
	static X509Certificate2 certificate;

	public static void Main(string[] args)
	{
		string settings = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "processors.json");
		List<Processor> processors = JsonSerializer.Deserialize<List<Processor>>(File.ReadAllText(settings));
		using (RSA rsa = RSA.Create(2048))
		{
			CertificateRequest request = new CertificateRequest("CN=management processor stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			using X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
			certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
		}
		foreach (Processor processor in processors)
		{
			IPAddress address = IPAddress.Parse(processor.Address);
			Listen(address, 80, client => ServeHomePage(client, processor));
			Listen(address, 443, client => ServeRibcl(client, processor));
			Console.WriteLine($"{processor.Address}: {processor.ManagementProcessor} firmware {processor.FirmwareVersion}, listening on ports 80 and 443");
		}
		Thread.Sleep(Timeout.Infinite);
	}

	static void Listen(IPAddress address, int port, Action<TcpClient> serve)
	{
		TcpListener listener = new TcpListener(address, port);
		listener.Start();
		new Thread(() =>
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() =>
				{
					try { using (client) serve(client); }
					catch (Exception e) when (e is IOException || e is SocketException || e is AuthenticationException) { }
				}) { IsBackground = true }.Start();
			}
		}) { IsBackground = true }.Start();
	}

	static void ServeHomePage(TcpClient client, Processor processor)
	{
		NetworkStream stream = client.GetStream();
		StreamReader reader = new StreamReader(stream, Encoding.ASCII);
		string line;
		// Only the end of the headers is looked for, so every path and method gets this same page,
		// unlike a board's web server.
		while (!string.IsNullOrEmpty(line = reader.ReadLine())) { }
		string page = $"<HTML><HEAD><TITLE>{processor.Title}</TITLE></HEAD><BODY>{processor.ManagementProcessor} {processor.DnsName}</BODY></HTML>";
		byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page);
		stream.Write(reply, 0, reply.Length);
	}

	public static string Mask(string line)
	{
		return Regex.Replace(line, "(PASSWORD[^\"=]*=\\s*)\"[^\"]*\"", "$1\"****\"", RegexOptions.IgnoreCase);
	}

	public static string Value(string line, string name)
	{
		Match m = Regex.Match(line, name + "\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
		return m.Success ? m.Groups[1].Value : null;
	}

	static void ServeRibcl(TcpClient client, Processor processor)
	{
		using SslStream tls = new SslStream(client.GetStream());
		tls.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
		RibclSession session = new RibclSession(processor, tls);
		session.Run();
	}
}

/// <summary>One RIBCL connection: every line gets a RIBCL document with a RESPONSE STATUS.</summary>
public class RibclSession
{
	readonly Processor processor;
	readonly Stream stream;
	readonly List<byte> pending = new List<byte>();
	bool badLogin, readDirectory, shortImage;

	public RibclSession(Processor processor, Stream stream)
	{
		this.processor = processor;
		this.stream = stream;
	}

	string Read()
	{
		byte[] buffer = new byte[4096];
		int newline;
		while ((newline = pending.IndexOf((byte)'\n')) < 0)
		{
			int count = stream.Read(buffer, 0, buffer.Length);
			if (count == 0)
				return null;
			pending.AddRange(buffer.Take(count));
		}
		string line = Encoding.ASCII.GetString(pending.GetRange(0, newline).ToArray()).TrimEnd('\r');
		pending.RemoveRange(0, newline + 1);
		return line;
	}

	/// <summary>
	/// Takes length raw image bytes, then skips the zero bytes that pad the last piece. Returns
	/// false when the stream went quiet before all of them came.
	/// </summary>
	bool ReadImage(int length, out byte[] image)
	{
		byte[] buffer = new byte[4096];
		stream.ReadTimeout = 3000;
		try
		{
			while (pending.Count < length)
			{
				int count = stream.Read(buffer, 0, buffer.Length);
				if (count == 0)
					break;
				pending.AddRange(buffer.Take(count));
			}
		}
		catch (IOException)
		{
		}
		stream.ReadTimeout = Timeout.Infinite;
		if (pending.Count < length)
		{
			// What came after the last line start is taken as the next line; the image is short.
			string text = Encoding.ASCII.GetString(pending.ToArray());
			int start = text.LastIndexOf('<');
			while (start > 0 && text[start - 1] == ' ')
				start--;
			image = pending.GetRange(0, Math.Max(start, 0)).ToArray();
			pending.RemoveRange(0, Math.Max(start, 0));
			return false;
		}
		image = pending.GetRange(0, length).ToArray();
		pending.RemoveRange(0, length);
		while (true)
		{
			while (pending.Count > 0 && pending[0] == 0)
				pending.RemoveAt(0);
			if (pending.Count > 0)
				return true;
			int count = stream.Read(buffer, 0, buffer.Length);
			if (count == 0)
				return true;
			pending.AddRange(buffer.Take(count));
		}
	}

	void Reply(string status, string message, string data = "")
	{
		string reply = "<?xml version=\"1.0\"?>\r\n<RIBCL VERSION=\"" + processor.RibclVersion + "\">\r\n<RESPONSE STATUS=\"" + status
			+ "\" MESSAGE='" + message + "'/>\r\n" + data + "</RIBCL>\r\n";
		byte[] bytes = Encoding.ASCII.GetBytes(reply);
		stream.Write(bytes, 0, bytes.Length);
	}

	public void Run()
	{
		string line;
		while ((line = Read()) != null)
		{
			Console.WriteLine(processor.Address + " < " + Program.Mask(line).Trim());
			Answer(line.Trim());
		}
	}

	void Answer(string line)
	{
		if (shortImage)
		{
			shortImage = false;
			Reply("0x0017", "The firmware image is shorter than its IMAGE_LENGTH.");
		}
		else if (badLogin)
		{
			if (line.StartsWith("</RIBCL"))
				badLogin = false;
			Reply("0x0005", "Login name or password is not correct.");
		}
		else if (line.StartsWith("<LOGIN"))
		{
			badLogin = Program.Value(line, "USER_LOGIN") != processor.Login || Program.Value(line, "PASSWORD") != processor.Password;
			if (badLogin)
				Reply("0x0005", "Login name or password is not correct.");
			else
				Reply("0x0000", "No error");
		}
		else if (line.StartsWith("<GET_FW_VERSION"))
		{
			Reply("0x0000", "No error", "<GET_FW_VERSION FIRMWARE_VERSION=\"" + processor.FirmwareVersion
				+ "\" MANAGEMENT_PROCESSOR=\"" + processor.ManagementProcessor + "\"/>\r\n");
		}
		else if (line.StartsWith("<GET_NETWORK_SETTINGS"))
		{
			Reply("0x0000", "No error", "<GET_NETWORK_SETTINGS>\r\n<DNS_NAME VALUE=\"" + processor.DnsName + "\"/>\r\n</GET_NETWORK_SETTINGS>\r\n");
		}
		else if (line.StartsWith("<GET_DIR_CONFIG"))
		{
			readDirectory = true;
			Reply("0x0000", "No error");
		}
		else if (line.StartsWith("</DIR_INFO") && readDirectory)
		{
			readDirectory = false;
			StringBuilder data = new StringBuilder("<GET_DIR_CONFIG>\r\n");
			lock (processor)
			{
				foreach (KeyValuePair<string, string> setting in processor.Directory)
				{
					if (setting.Key.IndexOf("PASSWORD", StringComparison.OrdinalIgnoreCase) < 0)
						data.Append("<" + setting.Key + " VALUE=\"" + setting.Value + "\"/>\r\n");
				}
			}
			Reply("0x0000", "No error", data.Append("</GET_DIR_CONFIG>\r\n").ToString());
		}
		else if (line.StartsWith("<DIR_") && !line.StartsWith("<DIR_INFO"))
		{
			string name = Regex.Match(line, "^<(DIR_\\w+)").Groups[1].Value;
			lock (processor)
				processor.Directory[name] = Program.Value(line, "VALUE");
			Reply("0x0000", "No error");
		}
		else if (line.StartsWith("<UPDATE_RIB_FIRMWARE"))
		{
			int length = Convert.ToInt32(Program.Value(line, "IMAGE_LENGTH"));
			Reply("0x0000", "No error");
			shortImage = !ReadImage(length, out byte[] image);
			Console.WriteLine(processor.Address + " < " + image.Length + " image bytes" + (shortImage ? ", fewer than " + length : ""));
			// The stand-in takes an image's first line, where it reads as a version, as the
			// firmware version it then reports.
			Match version = Regex.Match(Encoding.ASCII.GetString(image, 0, Math.Min(image.Length, 32)), "^(\\d+\\.\\d\\d)\\b");
			// Any bytes of the stated length are taken; a board checks the image before flashing
			// it.
			if (!shortImage && version.Success)
			{
				lock (processor)
					processor.FirmwareVersion = version.Groups[1].Value;
			}
		}
		else
		{
			Reply("0x0000", "No error");
		}
	}
}
