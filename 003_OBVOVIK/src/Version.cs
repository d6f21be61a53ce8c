using System;
using System.Windows.Forms;

namespace OBVOVIK
{
	/// <summary>
	/// What one management processor reports about itself: its type, firmware version, DNS name
	/// and directory setup. The constructor connects, reads them and closes the connection, so it
	/// throws when the processor cannot be reached.
	/// </summary>
	public class Version
	{
		private string managementProcessor = "";
		private string firmwareVersion = "";
		private string dnsName = "";
		private string ldapSetup = "";

		public Version(string address, string loginName, string password)
		{
			Read(address, loginName, password);
		}

		public Version(string address, string loginName, string password, ref Label statusBar)
		{
			// Scan reads processors on pool threads, so the label is written on its own thread.
			Label status = statusBar;
			status.Invoke(new MethodInvoker(delegate { status.Text = "Checking " + address + "."; }));
			Read(address, loginName, password);
		}

		private void Read(string address, string loginName, string password)
		{
			using (RemoteXML remote = new RemoteXML(address, loginName, password))
			{
				remote.GetVersion(out managementProcessor, out firmwareVersion, out dnsName, out ldapSetup);
			}
		}

		public string ManagementProcessor
		{
			get
			{
				return managementProcessor;
			}
		}

		public string FirmwareVersion
		{
			get
			{
				return firmwareVersion;
			}
		}

		public string DnsName
		{
			get
			{
				return dnsName;
			}
		}

		public string LDAPSetup
		{
			get
			{
				return ldapSetup;
			}
		}
	}
}
