/*
 * Turns the argument array into settings for Master: switches are matched without regard to case,
 * -S, -F and -L take the next argument as their value, and the rest set flags. Every problem goes
 * through ShowError, which prints the message and the switch list and then throws ParseException,
 * so a constructed instance always has an address and an XML path.
 */
using System;
using System.Collections;

namespace OBVOVIK
{
	/// <summary>
	/// Only the type is used: the constructor passes nothing to the base class, and Master catches
	/// it without reading a message because ShowError has already printed one.
	/// </summary>
	public class ParseException : System.Exception
	{
		public ParseException(string exc)
		{
		}
	}


	public class ParseCommandLine
	{
		private string xmlPath = null;
		private string logPath = null;
		private bool verbose = false;
		private bool alternateName = false;
		private bool silentMode = false;
		private bool forceUpgrade = false;
		private string mpIPAddress;

		/// <summary>
		/// Never returns normally, which is why callers need no else branch after calling it.
		/// </summary>
		public void ShowError(string error)
		{
			System.Console.WriteLine("  ERROR: " + error);
			System.Console.WriteLine("");

			ShowArguments();

			throw new ParseException(error);
		}

		public void ShowArguments()
		{
			System.Console.WriteLine("  Command Line Switches:");
			System.Console.WriteLine("  -S <networkAddress>   The DNS name or IP address of the iLO or RILOE.");
			System.Console.WriteLine("  -F <filename>         The xml file that contains the firmware locations and");
			System.Console.WriteLine("                        directory settings.");
			System.Console.WriteLine("  -L <filename>         The log file that will be appended to with the results");
			System.Console.WriteLine("                        of running this utility.");
			System.Console.WriteLine("  -A                    Use the network name as the name of the object created");
			System.Console.WriteLine("                        in the directory.");
			System.Console.WriteLine("  -U                    Force firmware upgrade.");
			System.Console.WriteLine("  -V                    Verbose mode.");
			System.Console.WriteLine("  -Q                    Quiet mode.");
			System.Console.WriteLine("");
			System.Console.WriteLine("  The environment variable <DEVICEIPADDRESS0> can also be used to specify");
			System.Console.WriteLine("  a network address.");
			System.Console.WriteLine("");
		}
		
		public ParseCommandLine(string[] args)
		{
			IEnumerator enumer = args.GetEnumerator();

			// The environment value is the default address; a -S anywhere in the arguments
			// replaces it.
			mpIPAddress = System.Environment.GetEnvironmentVariable("DEVICEIPADDRESS0");

			while(enumer.MoveNext())
			{
				// Upper-casing only serves the switch comparison, so -q equals -Q; the values read
				// after -S, -F and -L keep their case.
				string arg = enumer.Current.ToString().ToUpper();
				
				if(arg == "-S")
				{
					if(!enumer.MoveNext())
					{
						ShowError("A network address must follow the -S switch.");
					}

					// A repeated switch overwrites the earlier value, so the last one wins.
					mpIPAddress = (string) enumer.Current;
				}

				else if(arg == "-F")
				{
					if(!enumer.MoveNext())
					{
						ShowError("A path must follow the -F switch.");
					}

					xmlPath = (string) enumer.Current;
				}

				else if(arg == "-L")
				{
					if(!enumer.MoveNext())
					{
						ShowError("A path must follow the -L switch.");
					}

					logPath = (string) enumer.Current;
				}

				else if(arg == "-Q")
				{
					silentMode = true;
				}

				else if(arg == "-U")
				{
					forceUpgrade = true;
				}

				else if(arg == "-A")
				{
					alternateName = true;
				}

				else if(arg == "-V")
				{
					verbose = true;
				}

				else
				{
					// Also reached by a stray value, such as a second path after -F's, since only
					// switch words are expected at this point.
					ShowError("Unknown command line argument.");
				}
			}

			// Checked after the loop so the order of switches does not matter; the log path is
			// optional and stays null when -L is absent.
			if(mpIPAddress == null)
			{
				ShowError("A network address or name must be specified.");
			}

			if(xmlPath == null)
			{
				ShowError("A path to an XML script file must be specified.");
			}
		}

		public string MpIPAddress
		{
			get
			{
				return mpIPAddress;
			}
		}

		public string XmlPath
		{
			get
			{
				return xmlPath;
			}
		}

		public string LogPath
		{
			get
			{
				return logPath;
			}
		}

		public bool AlternateName
		{
			get
			{
				return alternateName;
			}
		}

		public bool ForceUpgrade
		{
			get
			{
				return forceUpgrade;
			}
		}

		public bool Verbose
		{
			get
			{
				return verbose;
			}
		}

		public bool SilentMode
		{
			get
			{
				return silentMode;
			}
		}

	}
}
