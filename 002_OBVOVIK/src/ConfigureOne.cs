using System;
using System.IO;
using System.DirectoryServices;
using NetworkUtils;

namespace OBVOVIK
{
	/// <summary>
	/// Configures a single management processor for directory use.
	/// </summary>
	public class ConfigureOne
	{
		private StreamWriter logFile;
		private bool silent = false;
		

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="ipAddress">IP address of the device we're trying to configure.</param>
		/// <param name="logPath">Path of the log file, or null for no log file.</param>
		/// <param name="xmlParser">A LocalXML object containing settings read from the config XML file.</param>
		/// <param name="verbose">Log verbose output or not.</param>
		/// <param name="silent">Do not display messages on the console.</param>
		public ConfigureOne(string ipAddress, string logPath, LocalXML xmlParser, 
			bool verbose, bool silent, bool alternateName, bool forceUpgrade)
		{

			this.silent = silent;

			System.Diagnostics.Trace.WriteLine("--------------------------------------------------------------------");
			System.Diagnostics.Trace.WriteLine("ConfigureOne: Starting ConfigureOne");

			int firstCommaLocation;
			string containerName;
			if (alternateName)
			{
				// With no comma, IndexOf gives -1, so the start is 0 and the container is the
				// whole DN.
				firstCommaLocation  = xmlParser.ObjectDN.IndexOf(",",0) + 1;
				containerName = xmlParser.ObjectDN.Substring(firstCommaLocation);
				xmlParser.ObjectDN.Replace("," + containerName,"");
				// This writes back into the shared xmlParser, and Directories later reads ObjectDN
				// from it, so this must stay ahead of that step.
				xmlParser.ObjectDN = "CN=" + ipAddress + "," + containerName;
			}


			// Setting up log file if we need one.
			if (logPath != null)
			{
				System.Diagnostics.Trace.WriteLine("ConfigureOne: Setting up logfile.");
				// Opened in append mode so repeated runs against many boards build up in one file,
				// each under its own banner.
				logFile = new StreamWriter(logPath,true);
				logFile.WriteLine("");
				logFile.WriteLine("");
				logFile.WriteLine("*********************************************************************************");
				logFile.WriteLine("*********************************************************************************");
				logFile.WriteLine(DateTime.Now.ToLongDateString() + "  " +
					DateTime.Now.ToLongTimeString());
				logFile.WriteLine("");
				logFile.WriteLine("Running script against " + ipAddress);
				logFile.WriteLine("");
			}

			System.Diagnostics.Trace.WriteLine("ConfigureOne: Pinging " + ipAddress);
			// An unreachable board ends the run here, before any login, upgrade or directory
			// change.
			if (!PingTarget(ipAddress))
			{
				System.Diagnostics.Trace.WriteLine("ConfigureOne: " + ipAddress + " does not respind to Ping.");
				ShowStatus(ipAddress + " does not respond to Ping.");
				if (logFile != null)
					logFile.Close();
				return;
			}

			try 
			{

				// The log writer is passed by ref so every helper writes to the same open stream
				// that the finally block closes.
				Version mpVersion = new Version(ipAddress, xmlParser.UserName,
					xmlParser.Password, silent, ref logFile);

				// Connect, negotiate, and login to the device.
				System.Diagnostics.Trace.WriteLine("ConfigureOne: Identifying management processor.");
				mpVersion.IdentifyMP();

				// Create stream and send XML.
				System.Diagnostics.Trace.WriteLine("ConfigureOne: Setting up network stream.");
				RemoteXML mpXML = new RemoteXML (ipAddress, xmlParser, ref logFile, verbose, silent);

				System.Diagnostics.Trace.WriteLine("ConfigureOne: Loading MP configuration.");
				// ManagementProcessor and SupportsDirs are only read after identification and
				// configuration loading have run.
				mpVersion.LoadConfiguration(ref mpXML);

				// forceUpgrade re-flashes even boards that already report directory support.
				if ((mpVersion.SupportsDirs == false) || (forceUpgrade))
				{
					System.Diagnostics.Trace.WriteLine("ConfigureOne: " + ipAddress + " does not support directories.");
					// A processor type not listed here gets no upgrade, but the reboot wait below
					// still runs.
					if (mpVersion.ManagementProcessor == "RILOE II") 
					{
						System.Diagnostics.Trace.WriteLine("ConfigureOne: Upgrading firmware on RILOE II.");
						mpVersion.UpgradeFirmware(xmlParser.AspenFirmwarePath,300);
					}
					else 					
						if (mpVersion.ManagementProcessor == "iLO") 
					{
						System.Diagnostics.Trace.WriteLine("ConfigureOne: Upgrading firmware on iLO.");
						mpVersion.UpgradeFirmware(xmlParser.GromitFirmwarePath,200);
					}
					else 						
						if (mpVersion.ManagementProcessor == "RILOE")
					{
						System.Diagnostics.Trace.WriteLine("ConfigureOne: Upgrading firmware on RILOE.");
						mpVersion.UpgradeFirmware(xmlParser.ThunderchildFirmwarePath,
							350);
					}

					// Sleep to make sure the device has a change to restart.
					System.Threading.Thread.Sleep(10000);

					// Worst case is the 10 second sleep plus 20 waits of 15 seconds, about 310
					// seconds in all.
					for(int wait = 0; wait < 20; wait++) 
					{
						// Device seems to take a while to respond to communications
						// after the reboot.
						try 
						{
							if (mpVersion.ManagementProcessor != "")
								break; // OK break out if no errors or exceptions have occurred
						} 
						catch 
						{
							System.Diagnostics.Trace.WriteLine("Unable to get new firmware revision.");
						}

						// Wait 15 more seconds for the next try (and make a max wait of 5 minutes).
						System.Threading.Thread.Sleep(15000);
					}

				}

				// Write the directory settings
				System.Diagnostics.Trace.WriteLine("ConfigureOne: Writing directory settings.");
				// Up to 20 tries 10 seconds apart. If every try fails the last error ends the run
				// before the directory step.
				for (int wait = 0; wait < 20; wait++) 
				{
					try 
					{
						mpXML.WriteDirectorySettings();
						break;
					} 
					catch 
					{
						if (wait == 19)
							throw;
						// 10 seconds for the next try
						System.Threading.Thread.Sleep(10000);
					}
				}

				// Access directory.
				System.Diagnostics.Trace.WriteLine("ConfigureOne: Accessing directory.");
				// Reads ObjectDN from xmlParser, so it picks up any alternate name set above.
				Directories serverDir = new Directories(xmlParser,verbose, silent, ref logFile);

				// Create the MP object.
				System.Diagnostics.Trace.WriteLine("ConfigureOne: Creating MP device object.");
				serverDir.CreateMPObject();

				// Done.
				System.Diagnostics.Trace.WriteLine("ConfigureOne: Done.");
				ShowStatus("Finished setting up " + ipAddress + ".");
			} 
			catch (Exception e) 
			{
				// Only an exception whose message is exactly "Bad login." is reported and
				// swallowed. Every other exception is rethrown after the finally block closes the
				// log.
				if (e.Message == "Bad login.") 
				{
					System.Diagnostics.Trace.WriteLine("ConfigureOne: Bad login.");
					ShowStatus("ERROR: Invalid login credentials.");
				}
				else 
				{
					System.Diagnostics.Trace.WriteLine("ConfigureOne: Unhandled exception " + e.Message);
					throw;
				}
			} 
			finally 
			{	
				if (logFile != null)
					logFile.Close();
			}
		}

		/// <summary>
		/// Shows detailed progress on the console.
		/// </summary>
		/// <param name="s">String to write.</param>
		private void ShowStatus(string s)
		{
			// silent hides only console output; the log file still receives every status line.
			if (!silent)
				Console.WriteLine("  > " + s);
			if (logFile != null)
				logFile.WriteLine("  > " + s);

		}

		/// <summary>
		/// Pings a target and makes sure it's valid and online.
		/// </summary>
		/// <param name="address">IP address of the target.</param>
		/// <returns>True if PingReply indicates that the node is accessable.</returns>
		private bool PingTarget(string address)
		{
			NetworkUtils.Ping pingOne = new NetworkUtils.Ping ();
			bool pingReturn = false;

			// A single reply is enough to treat the board as online.
			if (pingOne.PingHost(address,1,
				10,1000,false))
			{
				pingReturn = true;
			}

			return pingReturn;
		}
	}
}
