/*
 * Entry point: under a machine-wide named mutex it parses the arguments, loads the local XML
 * settings and passes both to the ConfigureOne constructor, printing the message of any exception
 * except ParseException.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace OBVOVIK
{
	class Master
	{		
		[STAThread]
		static void Main(string[] args)
		{
			// initiallyOwned is false, so WaitOne blocks until any other process holding this name
			// releases it; the finally releases it even when a step throws.
			Mutex gcMutex = new Mutex(false,"DRALERA_MUTEX");

			if(gcMutex.WaitOne())
			{
				try
				{
					//Parse the command line
					ParseCommandLine parseCommandLine = new ParseCommandLine(args);
					if(!parseCommandLine.SilentMode)
					{
						Console.WriteLine("");
						Console.WriteLine("DRALERA (v1.13)  Copyright 2003,2004 MellaDor Company");
						Console.WriteLine("");
					}

					LocalXML local = new LocalXML(parseCommandLine.XmlPath);

					//Run the firmware upgrade
					new ConfigureOne(parseCommandLine.MpIPAddress, parseCommandLine.LogPath, local, parseCommandLine.Verbose, parseCommandLine.SilentMode, 
						parseCommandLine.AlternateName, parseCommandLine.ForceUpgrade);
				}
				catch(ParseException) {}
				catch(Exception e)
				{
					Console.WriteLine(e.Message);
				}
				finally
				{
					gcMutex.ReleaseMutex();
				}
			}
		}
	}
}
