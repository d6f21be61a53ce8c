/*
 * Talks to one device over SSL on port 443, sending a login-wrapped XML script one line at a time.
 * UpdateFirmware, WriteDirectorySettings and FirmwareVersion each open a new session in the shared
 * tcpSession field, prepare it with SetupNetworkStream and send through SendLine, which waits for
 * and checks every reply. UpdateFirmware also streams the image through SendImage and then pings
 * in WaitForReset until the device is back. ShowStatus text goes to Trace, to the console unless
 * silent, and to the log file when one is given.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using NetworkUtils;
using Dart.PowerTCP.SslSockets;
using System.Threading;

namespace OBVOVIK
{
	public class RemoteXML
	{
		string ipAddress;
		/// <summary>
		/// Both default to true and are cleared in the constructor only when the matching setting
		/// reads No in any case; WriteDirectorySettings turns them back into Yes or No.
		/// </summary>
		bool verbose, localAccounts = true, dirAccounts = true;
		string loginName;
		string password;
		string dirAddress;
		string dirPort;
		string objectDN;
		string ribPassword;
		string context1;
		string context2;
		string context3;
		StreamWriter logFile;
		/// <summary>
		/// Current spinner character, advanced by TwirlBar on each call.
		/// </summary>
		string bar = "|";
		bool silent;

		/// <summary>
		/// Each public operation assigns a new session here in a using block and disposes it at the
		/// end, so operations on one instance must run one after another.
		/// </summary>
		Tcp tcpSession = null;

		/// <summary>
		/// Copies every setting at construction, so later changes to the LocalXML are not seen; the
		/// port becomes a base-10 string for the script and the DN and contexts arrive already
		/// upper-cased.
		/// </summary>
		public RemoteXML(string ipAddress, LocalXML xmlParser, ref StreamWriter logFile, bool verbose, bool silent)
		{
			this.ipAddress = ipAddress;
			this.verbose = verbose;
			this.loginName = xmlParser.UserName;
			this.password = xmlParser.Password;
			this.logFile = logFile;
			this.silent = silent;

			this.dirAddress = xmlParser.DirectoryServer;
			this.dirPort = Convert.ToString(xmlParser.DirectoryPort, 10);
			this.objectDN = xmlParser.ObjectDN;
			this.ribPassword = xmlParser.ObjectPassword;
			this.context1 = xmlParser.UsrContext1;
			this.context2 = xmlParser.UsrContext2;
			this.context3 = xmlParser.UsrContext3;

			// No, no or NO disables directory accounts; Yes, an empty value or anything else
			// leaves them enabled.
			if(xmlParser.AuthenticationEnabled.ToUpper() == "No".ToUpper())
			{
				dirAccounts = false;
			}

			if(xmlParser.EnableLocalUsers.ToUpper() == "No".ToUpper())
			{
				localAccounts = false;
			}
		}

		private void ShowStatus(string status)
		{
			Trace.WriteLine("RemoteXML: " + status);
			
			if(!silent)
			{
				Console.WriteLine("  > " + status);
			}
			
			if(logFile != null)
			{
				logFile.WriteLine("  > " + status);
			}
		}

		/// <summary>
		/// Cycles |, /, -, \ and ends with a carriage return so the next call redraws the same
		/// console line; it writes even in silent mode.
		/// </summary>
		private void TwirlBar(string line)
		{
			if(bar == "|")
			{
				bar = "/";
			}

			else if(bar == "/")
			{
				bar = "-";
			}

			else if(bar == "-")
			{
				bar = "\\";
			}

			else if(bar == "\\")
			{
				bar = "|";
			}

			Console.Write(line + " " + bar + "\r");
		}

		/// <summary>
		/// Polls once per second in two phases, each limited to maxTime ticks. First it waits for a
		/// ping to fail, taken as the device going down, and a timeout there still moves on; then
		/// it waits for a ping to succeed, and a timeout there throws. With maxTime 120 the whole
		/// wait can last about 240 seconds.
		/// </summary>
		public void WaitForReset(int maxTime)
		{
			State state = State.WAIT_FOR_RESET;
			Ping ping = new Ping();
			int timer=0;
			uint maxAttempts=1;
			int timeout=10;
			uint ttl = 250;

			while(state != State.READY)
			{
				Thread.Sleep(1000);
				timer++;

				switch(state)
				{
				case State.WAIT_FOR_RESET:

					TwirlBar("  > Starting up new firmware.");

					if(!ping.PingHost(ipAddress, maxAttempts, timeout, ttl, false))
					{
						Console.Write(Environment.NewLine);
						Trace.WriteLine(ipAddress + ": reset detected.");

						state = State.WAIT_FOR_READY;
						timer = 0;
					}

					else if(timer >= maxTime)
					{
						Console.Write(Environment.NewLine);
						Trace.WriteLine(ipAddress + ": timed out after " + maxTime + " seconds waiting for reset.");

						state = State.WAIT_FOR_READY;
						timer = 0;
					}

					break;

				case State.WAIT_FOR_READY:

					TwirlBar("  > Waiting for ready.");

					if(ping.PingHost(ipAddress, maxAttempts, timeout, 500, false))
					{
						Console.Write(Environment.NewLine);
						Trace.WriteLine(ipAddress + ": restart detected.");
						state = State.READY;
					}
					
					else if(timer >= maxTime)
					{
						Console.Write(Environment.NewLine);
						Trace.WriteLine(ipAddress + ": timed out after " + maxTime + " seconds waiting for restart.");
						throw new Exception("Possible failure. Unable to ping.");
					}

					break;

				case State.READY:

					Console.Write(Environment.NewLine);
					Console.Write("  > Verifying connection.");
					state = State.READY;
					break;
				}
			}
		}

		/// <summary>
		/// Masks quoted values after PASSWORD, with or without value, before they reach Trace:
		/// PASSWORD="abc" becomes PASSWORD="****", and DIR_OBJECT_PASSWORD value= "x" is masked too
		/// because the match is not anchored; the text actually sent is untouched.
		/// </summary>
		private static string HidePasswords(string line)
		{
			if(line == null)
			{
				return null;
			}

			return Regex.Replace(line, @"(PASSWORD\s*(?:value)?\s*=\s*)""[^""]*""", "$1\"****\"", RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Sends one line and blocks until the reply contains either closing marker, then throws on
		/// a non-zero status, so each line is acknowledged before the next goes out. The line is
		/// encoded into a 2048-byte buffer, so a longer line makes GetBytes throw before anything
		/// is sent.
		/// </summary>
		private string SendLine(string line)
		{
			string ret = "";
			byte[] buf = new byte[2048];
			System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();

			#region Log send line
			System.Diagnostics.Trace.WriteLine("");
			System.Diagnostics.Trace.WriteLine("SENT");
			System.Diagnostics.Trace.WriteLine("------------------");
			System.Diagnostics.Trace.WriteLine(HidePasswords(line));
			#endregion				

			//Convert send line to a byte array
			asciiEncoding.GetBytes(line, 0, line.Length, buf, 0);
			
			
			int bytesRcvd = 0;
			try
			{
				//Send the line
				tcpSession.Send(buf, 0, line.Length, SocketFlags.None);
				
				//Wait for data to be received
				Trace.WriteLine("Waiting for Read()");
				Segment seg;
				
				//Receive a response of any size
				do
				{
					//Secure streams may not allow us to read larger blocks, so
					//always do subsequent reads into the remaining buffer space,
					//doubling the buffer whenever it fills
					if(bytesRcvd == buf.Length)
						Array.Resize(ref buf, buf.Length * 2);
					// Each read fills only the space after what has arrived; once 2048 bytes are
					// in, the buffer grows to 4096 and the next read may add up to 2048 more at
					// offset 2048.
					seg = tcpSession.Receive(buf, bytesRcvd, buf.Length-bytesRcvd, SocketFlags.None);
					// Zero bytes means the peer closed; without this check the loop would keep
					// waiting for an end marker that cannot come.
					if(seg.Count == 0)
						throw new Exception("Connection closed before the end of the reply.");
					
					//Count how many bytes we received (absolute position in the buffer)
					bytesRcvd += seg.Count;
					
					//Convert the buffer into a string
					ret = asciiEncoding.GetString(buf, 0, bytesRcvd);
				}
				
				//Keep on going until the we see the actual end of the message
				while((ret.IndexOf("</RIBCL>") == -1) && (ret.IndexOf("<END_RIBCL/>") == -1));

				#region Log receive line
				Trace.WriteLine("RECEIVED (" + bytesRcvd + " bytes)");
				Trace.WriteLine("----------------------");
				Trace.Write(ret);
				Trace.WriteLine("");
				#endregion

				#region TestForErrors
				// Takes the first STATUS value anywhere in the accumulated reply, upper-cased so
				// that 0x0000 and 0X0000 compare equal.
				string status = GetXmlValue("STATUS", ret).ToUpper();
				if(!status.Equals("0X0000"))
				{
					// With an empty login name or password, any non-zero status is reported as a
					// bad login.
					if(password == "" || loginName == "")
					{
						throw new Exception("Bad login.");
					}

					else if(status.Equals("0X0001") || status.Equals("0X0002") || status.Equals("0X0003") || status.Equals("0X0004") || status.Equals("0X0005") ||
						status.Equals("0X0006") || status.Equals("0X0007") || status.Equals("0X0008") || status.Equals("0X0009") || status.Equals("0X000A"))
					{
						throw new Exception("Bad login.");
					}

					else if(status.Equals("0X0016") || status.Equals("0X0017"))
					{
						throw new Exception("Corrupt image file.");
					}

					else if(status.Equals("0X0022") || status.Equals("0X0023") || status.Equals("0X0024") || 
						status.Equals("0X0025") || status.Equals("0X0026") || status.Equals("0X0027") || status.Equals("0X0028") || 
						status.Equals("0X0029"))
					{
						throw new Exception("Permission denied.");
					}

					else
					{
						throw new Exception("Error " + status + " sending " + HidePasswords(line));
					}
				}
				#endregion
			}

			catch(Exception e)
			{
				// Logs the message and rethrows the same exception, so callers see the original
				// type and stack.
				Trace.WriteLine("Exception:");
				Trace.Write(e.Message);
				Trace.WriteLine("");
				throw;
			}

			return ret;
		}

		/// <summary>
		/// Same pattern as in LocalXML but returns null instead of throwing when nothing matches;
		/// FirmwareVersion relies on that to try its second key.
		/// </summary>
		private string GetXmlValue(string name, string buffer)
		{
			string ret = null;

			Regex regex = new Regex(name + "\\s*" +
				"=" + "\\s*" +
#region VerbatimString
				@"(?:""(?<1>[^""]*)"")",
#endregion
				RegexOptions.IgnoreCase | RegexOptions.Compiled);

			for(Match m = regex.Match(buffer); m.Success; m = m.NextMatch())
			{
				ret = m.Groups[1].ToString();
				break;
			}

			return ret;
		}

		/// <summary>
		/// Reads the image with one Read call into a 0x201000-byte (2,101,248) buffer, announces
		/// its length with SendLine, which waits for the reply, and only then streams the raw bytes
		/// in 4096-byte blocks; a 10000-byte image gives sends at offsets 0, 4096 and 8192.
		/// </summary>
		private void SendImage(string path)
		{
			byte[] buf = new byte[0x200000 + 0x1000];
			FileStream imageFile = null;
			int bytes = 0;
			int count;

			try
			{
				//Open image file
				imageFile = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096);
				bytes = imageFile.Read(buf, 0, buf.Length); 
			}
			finally
			{
				//Close image file
				if (imageFile != null)
				{
					imageFile.Close();
				}
			}

			SendLine("      <UPDATE_RIB_FIRMWARE IMAGE_LOCATION=\""
				+ path
				+ "\" IMAGE_LENGTH=\""
				+ bytes.ToString()
				+ "\"/>"
				+ Environment.NewLine);

			Trace.WriteLine("Sending a " + bytes.ToString() + " byte image.");
			
			for (count=0; count<bytes; count+=4096)
			{
				Trace.WriteLine("Count: " + count);
				TwirlBar("  > Sending new firmware image.");
				tcpSession.Send(buf, count, 0x1000, SocketFlags.None);
			}
			
			Console.Write("\n");
		}

		private enum State
		{
			WAIT_FOR_RESET,
			WAIT_FOR_READY,
			READY
		};

		/// <summary>
		/// Must run after tcpSession is assigned; it installs the SSL stream as the session's
		/// stream before Connect, so every Send and Receive goes through SSL, and both time out
		/// after 20000 ms.
		/// </summary>
		private void SetupNetworkStream()
		{
			tcpSession.ReceiveTimeout = 20000;
			tcpSession.SendTimeout = 20000;

			//Setup the secure stream on top of the TCP Stream
			SslStream secureStream = new SslStream(new TcpStream(tcpSession));
			
			// Force us to do a FAKE authentication if we want one (ignores certs)
			secureStream.UseAuthentication = false;
			
			//Provide an EndAuthentication Handler
			secureStream.EndAuthentication += new EventHandler(secureStream_EndAuthentication);
	
			//Fake out the segmented stream
			tcpSession.Stream = new SegmentedStream(secureStream);
			
			//Connect!
			tcpSession.Connect(ipAddress, 443);
		}

		/// <summary>
		/// An empty path is rejected before any connection. The script goes out in order: header,
		/// login, write-mode RIB_INFO, the image, then the closing tags; the session is disposed
		/// before WaitForReset, which only pings.
		/// </summary>
		public void UpdateFirmware(string path, int maxTime)
		{
			if(path.Length == 0)
			{
				throw new Exception("Firmware path for this device cannot be empty.");
			}

			ShowStatus("Upgrading firmware. Establishing connection.");

			//Setup the TCP session
			using(tcpSession = new Tcp())
			{
				SetupNetworkStream();

				//Send login
				SendLine("<?xml version=\"1.0\"?>" + Environment.NewLine);
				SendLine("<RIBCL VERSION=\"1.2\">"
					+ Environment.NewLine);
				SendLine("  <LOGIN USER_LOGIN=\""
					+ loginName
					+ "\" PASSWORD=\""
					+ password
					+ "\">"
					+ Environment.NewLine);

				//Send rib info
				SendLine("    <RIB_INFO MODE = \"write\">"
					+ Environment.NewLine);

				//Send firmware image
				SendImage(path);

				SendLine("    </RIB_INFO>"
					+ Environment.NewLine);
				SendLine("  </LOGIN>"
					+ Environment.NewLine);
				SendLine("</RIBCL>"
					+ Environment.NewLine);				
			
				Thread.Sleep(1000);
			}

			WaitForReset(maxTime);
		}

		/// <summary>
		/// Opens its own session and sends one directory-settings script with the values as stored
		/// and the two flags written as Yes or No.
		/// </summary>
		public void WriteDirectorySettings()
		{
			using(tcpSession = new Tcp())
			{
				ShowStatus("Configuring " + ipAddress + " with directory settings.");

				SetupNetworkStream();

				SendLine("<?xml version=\"1.0\"?>" + Environment.NewLine);
				SendLine("<RIBCL VERSION=\"2.20\">" + Environment.NewLine);
				SendLine("  <LOGIN USER_LOGIN=\""
					+ loginName
					+ "\" PASSWORD=\""
					+ password
					+ "\">"
					+ Environment.NewLine);
				SendLine("    <DIR_INFO MODE = \"write\">" + Environment.NewLine);
				SendLine("    <MOD_DIR_CONFIG>" + Environment.NewLine);
				
				if(dirAccounts)
				{
					SendLine("      <DIR_AUTHENTICATION_ENABLED value= \"Yes\"/>" + Environment.NewLine);
				}
				else
				{
					SendLine("      <DIR_AUTHENTICATION_ENABLED value= \"No\"/>" + Environment.NewLine);
				}

				if(localAccounts)
				{
					SendLine("      <DIR_LOCAL_USER_ACCT value= \"Yes\"/>" + Environment.NewLine);
				}
				else
				{
					SendLine("      <DIR_LOCAL_USER_ACCT value= \"No\"/>" + Environment.NewLine);
				}

				SendLine("      <DIR_SERVER_ADDRESS value= \"" + dirAddress + "\"/>" + Environment.NewLine);
				SendLine("      <DIR_SERVER_PORT value= \"" + dirPort + "\"/>" + Environment.NewLine);
				SendLine("      <DIR_OBJECT_DN value= \"" + objectDN + "\"/>" + Environment.NewLine);
				SendLine("      <DIR_OBJECT_PASSWORD value= \"" + ribPassword + "\"/>" + Environment.NewLine);
				SendLine("      <DIR_USER_CONTEXT_1 value= \"" + context1 + "\"/>" + Environment.NewLine);
				SendLine("      <DIR_USER_CONTEXT_2 value= \"" + context2 + "\"/>" + Environment.NewLine);
				SendLine("      <DIR_USER_CONTEXT_3 value= \"" + context3 + "\"/>" + Environment.NewLine);
				SendLine("    </MOD_DIR_CONFIG>" + Environment.NewLine);
				SendLine("    </DIR_INFO>" + Environment.NewLine);
				SendLine("  </LOGIN>" + Environment.NewLine);
				SendLine("</RIBCL>" + Environment.NewLine);

				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Each read opens a new session and runs a full read script, parsing only the reply to the
		/// GET_FW_VERSION line. SocketException and SecurityException go to ShowStatus instead of
		/// being thrown, leaving fwRev empty unless parsing had finished; other exceptions, such as
		/// a bad status from SendLine, reach the caller, and null means neither key was found.
		/// </summary>
		public string FirmwareVersion
		{
			get
			{
				string fwRev = "";

				try
				{
					//Setup the TCP session
					using(tcpSession = new Tcp())
					{
						string ret;

						ShowStatus("Negotiating SSL with " + ipAddress + ":443");

						SetupNetworkStream();

						ShowStatus("Sending XML");

						SendLine("<?xml version=\"1.0\"?>" + Environment.NewLine);
						SendLine("<RIBCL VERSION=\"1.2\">"
							+ Environment.NewLine);
						SendLine("  <LOGIN USER_LOGIN=\""
							+ loginName
							+ "\" PASSWORD=\""
							+ password
							+ "\">"
							+ Environment.NewLine);
						SendLine("    <RIB_INFO MODE=\"read\">"
							+ Environment.NewLine);
						ret = SendLine("      <GET_FW_VERSION />" + Environment.NewLine);
						SendLine("    </RIB_INFO>"
							+ Environment.NewLine);
						SendLine("  </LOGIN>"
							+ Environment.NewLine);
						SendLine("</RIBCL>"
							+ Environment.NewLine);

						fwRev = GetXmlValue("FIRMWARE_VERSION", ret);

						//Message has changed for Malibu minus:
						//firmware_version = 1.34
						//firmware_version = Sep  3 2003
						if(fwRev == null)
						{
							// The space in this key is matched literally, so FIRMWARE VERSION =
							// "1.34" yields 1.34.
							fwRev = GetXmlValue("FIRMWARE VERSION", ret);
						}

						Thread.Sleep(1000);
					}
				}
				
				catch(System.Net.Sockets.SocketException exc)
				{
					ShowStatus("SocketException:" + exc.Message);
				}

				catch(System.Security.SecurityException exc)
				{
					ShowStatus("SecurityException:" + exc.Message);
				}

				return fwRev;

			}
		}

		
		/********************************************************
		 * Callback when the secure stream negotiation has completed
		 */
		private void secureStream_EndAuthentication(object sender, EventArgs e)
		{
		}
	}
}
