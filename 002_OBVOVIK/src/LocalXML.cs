/*
 * Loads the tool's settings from a local XML file by reading it as raw text and pulling attribute
 * values out with regular expressions, with no XML parser involved. The constructor reads the file
 * once, then fills the fields in a fixed order through GetXmlValue and GetFirmwarePath, each of
 * which throws when its pattern finds no match; the catch lets only failures in the three firmware
 * lookups pass. Callers read the results through properties, where the directory DN, the three
 * user contexts and the role are upper-cased on every read.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using Dart.PowerTCP.SslSockets;
using NetworkUtils;

namespace OBVOVIK
{
	public class LocalXML
	{
		private string userName;
		private string password;
		private string authenticationEnabled;
		private string enableLocalUsers;
		private string directoryServer;
		private int directoryPort;
		private string objectDN;
		private string usrContext1;
		private string usrContext2;
		private string usrContext3;
		private string objectPassword;
		private string dirLoginName;
		private string dirPassword;
		private string dirRole;
		private string aspenFirmwarePath = "";
		private string gromitFirmwarePath = "";
		private string thunderchildFirmwarePath = "";

		public LocalXML(string xmlPath)
		{
			// The whole file must fit here for a single Read call, so at most the first 16384
			// bytes are parsed and nothing is read again later.
			byte[] buf = new byte[16384];
			System.Text.ASCIIEncoding thisEnc = new System.Text.ASCIIEncoding();
			FileStream fs = null;
			string line = "";
			int bytes = 0;

			try
			{
				//Open local xml file
				fs = new FileStream(xmlPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096);
				bytes = fs.Read(buf, 0, buf.Length);
			}
			finally
			{
				//Close local xml file
				if (fs != null)
				{
					fs.Close();
				}
			}			

			try
			{
				//Parse local xml data
				line = thisEnc.GetString(buf, 0, bytes);
				userName = GetXmlValue("USER_LOGIN", line);
				password = GetXmlValue("PASSWORD", line);
				// The name goes into the regex as written, so the \s*value part lets a line such
				// as DIR_AUTHENTICATION_ENABLED value = "Yes" match and yield Yes.
				authenticationEnabled = GetXmlValue("DIR_AUTHENTICATION_ENABLED\\s*value", line);
				enableLocalUsers = GetXmlValue("DIR_LOCAL_USER_ACCT\\s*value", line);
				directoryServer = GetXmlValue("DIR_SERVER_ADDRESS\\s*value", line);
				objectDN = GetXmlValue("DIR_OBJECT_DN\\s*value", line);
				objectPassword = GetXmlValue("DIR_OBJECT_PASSWORD\\s*value", line);
				usrContext1 = GetXmlValue("DIR_USER_CONTEXT_1\\s*value", line);
				usrContext2 = GetXmlValue("DIR_USER_CONTEXT_2\\s*value", line);
				usrContext3 = GetXmlValue("DIR_USER_CONTEXT_3\\s*value", line);
				// Base-10 conversion; a value that is not a whole number throws FormatException,
				// and since dirRole is still null at this point the catch rethrows it.
				directoryPort = Convert.ToInt32(GetXmlValue("DIR_SERVER_PORT\\s*value", line), 10);
				dirLoginName = GetXmlValue("DIR_LOGIN_NAME\\s*value", line);
				dirPassword = GetXmlValue("DIR_LOGIN_PASSWORD\\s*value", line);
				dirRole = GetXmlValue("DIR_ROLE\\s*value", line);

				// These lookups come after dirRole, so in the catch a non-null dirRole means the
				// failure came from one of these three; a failure also leaves any path after it at
				// its initial empty string.
				aspenFirmwarePath = GetFirmwarePath("RILOE2_CONFIG", line);
				gromitFirmwarePath = GetFirmwarePath("ILO_CONFIG", line);
				thunderchildFirmwarePath = GetFirmwarePath("RILOE_CONFIG", line);
			}

			catch
			{
				// A missing firmware section leaves its path empty; a missing setting ends the run.
				if (dirRole == null)
					throw;
			}
		}

		/// <summary>
		/// Finds the image path inside a named section; ILO_CONFIG&gt; &lt;UPDATE_RIB_FIRMWARE
		/// IMAGE_LOCATION="fw.bin" yields fw.bin, with case ignored and whitespace allowed between
		/// the pieces.
		/// </summary>
		private string GetFirmwarePath(string mpName, string buffer)
		{
			string ret = null;

			Regex regex = new Regex(mpName + ">" + @"\s*" +
				@"<UPDATE_RIB_FIRMWARE" + @"\s*" +
				"IMAGE_LOCATION" + @"\s*" +
				"=" + @"\s*" +
				#region VerbatimString
@"(?:""(?<1>[^""]*)"")",
#endregion
				RegexOptions.IgnoreCase | RegexOptions.Compiled);

			// Only the first match is kept; later sections with the same name are ignored.
			for(Match m = regex.Match(buffer); m.Success; m = m.NextMatch())
			{
				ret = m.Groups[1].ToString();
				break;
			}

			if(ret == null)
			{
				throw new Exception("Unable to find " + mpName + " in XML file.");
			}

			return ret;
		}

		/// <summary>
		/// Returns the quoted text after the first name = "..." in the buffer, ignoring case;
		/// USER_LOGIN="admin" gives admin, an empty pair of quotes gives an empty string, and no
		/// match throws with the name in the message.
		/// </summary>
		private string GetXmlValue(string name, string buffer)
		{
			string ret = null;

			Regex regex = new Regex(name + @"\s*" +
				"=" + @"\s*" +
				#region VerbatimString
				@"(?:""(?<1>[^""]*)"")",
				#endregion
				RegexOptions.IgnoreCase | RegexOptions.Compiled);

			for(Match m = regex.Match(buffer); m.Success; m = m.NextMatch())
			{
				ret = m.Groups[1].ToString();
				break;
			}

			if(ret == null)
			{
				throw new Exception("Unable to find " + name + " in XML file.");
			}

			return ret;
		}

		public string UserName
		{
			get
			{
				return userName;
			}
		}

		public string Password
		{
			get
			{
				return password;
			}
		}

		public string AspenFirmwarePath
		{
			get
			{
				return aspenFirmwarePath;
			}
		}

		public string GromitFirmwarePath
		{
			get
			{
				return gromitFirmwarePath;
			}
		}

		public string ThunderchildFirmwarePath
		{
			get
			{
				return thunderchildFirmwarePath;
			}
		}

		public string AuthenticationEnabled
		{
			get
			{
				return authenticationEnabled;
			}
		}

		public string EnableLocalUsers
		{
			get
			{
				return enableLocalUsers;
			}
		}

		public string DirectoryServer
		{
			get
			{
				return directoryServer;
			}
		}

		public int DirectoryPort
		{
			get
			{
				return directoryPort;
			}
		}

		public string ObjectPassword
		{
			get
			{
				return objectPassword;
			}
		}

		public string ObjectDN
		{
			get
			{
				return objectDN.ToUpper();
			}

			// Stores the value unchanged; the getter upper-cases it, so setting cn=x reads back as
			// CN=X.
			set
			{
				objectDN = value;
			}
		}

		public string UsrContext1
		{
			get
			{
				return usrContext1.ToUpper();
			}
		}
		
		public string UsrContext2
		{
			get
			{
				return usrContext2.ToUpper();
			}
		}
		
		public string UsrContext3
		{
			get
			{
				return usrContext3.ToUpper();
			}
		}

		public string DirLoginName
		{
			get
			{
				return dirLoginName;
			}
		}

		public string DirPassword
		{
			get
			{
				return dirPassword;
			}
		}

		public string DirRole
		{
			get
			{
				return dirRole.ToUpper();
			}
		}

	}
}
