/*
 * Probes a management processor over HTTP and classifies it by the title of its web page, then,
 * once a RemoteXML connection is supplied, reads its firmware version and decides whether the
 * device supports directory settings. Call order matters: IdentifyMP must run before
 * LoadConfiguration, because VerifyDirectorySupport throws for any type it does not handle,
 * including UNKNOWN. UpgradeFirmware uses the RemoteXML stored by LoadConfiguration. Status
 * messages go to the console unless silent, and also to the optional StreamWriter.
 */
using System;
using System.IO;
using System.Text;
using System.Security;
using System.Text.RegularExpressions;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using OBVOVIK;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography.X509Certificates;

using Dart.PowerTCP.SslSockets;


namespace OBVOVIK
{
  public class Version
  {
    /// <summary>
    /// Internal family names; ManagementProcessor maps them to the names shown to users.
    /// </summary>
    public enum MPTYPE
    {
      UNKNOWN = 0,
      ORWELL,
      THUNDERCHILD,
      GROMIT,
      ASPEN,
      ASPENLDAP,
      BL_SWITCH
    };
		
    private string      networkAddress;
    private string      userName;
    private string      password;
    private RemoteXML   remote;
    private StreamWriter sw;
    private bool        silent;

    /// <summary>
    /// Major and two-digit minor firmware numbers, parsed by VerifyDirectorySupport.
    /// </summary>
    private ushort verHi = 0;
    private ushort verLo = 0;

    /// <summary>
    /// Starts true; only VerifyDirectorySupport can clear it.
    /// </summary>
    private bool      supportsDirs = true;
    private MPTYPE    managementProcessorType = MPTYPE.UNKNOWN;
    private string    firmwareVersion = "";

    /// <summary>
    /// Only stores settings; no network traffic happens until IdentifyMP.
    /// </summary>
    public Version(string address, string userName, string password, bool silent, ref StreamWriter sw)
    {
      this.userName      = userName;
      this.password      = password;
      this.networkAddress = address;
      this.sw            = sw;
      this.silent        = silent;
    }

    /// <summary>
    /// The status line uses ManagementProcessor, which is an empty string if IdentifyMP has not set
    /// a type.
    /// </summary>
    public void LoadConfiguration(ref RemoteXML remote)
    {
      this.remote = remote;

      ShowStatus(networkAddress + " is a " + ManagementProcessor + ".");

      Trace.WriteLine("Version: Checking firmware version.");
      firmwareVersion = remote.FirmwareVersion;
      Trace.WriteLine("Version: Firmware version is " + firmwareVersion);
      ShowStatus(networkAddress + " has firmware " + firmwareVersion + ".");
      
      VerifyDirectorySupport();
      Trace.WriteLine("Version: Directory support verified.");
    }

    /// <summary>
    /// A message can be written to both the console and the writer.
    /// </summary>
    private void ShowStatus(string status)
    {
      if (!silent)
      {
        Console.WriteLine("  > " + status);
      }
      
      if (sw != null)
      {
        sw.WriteLine("  > " + status);
      }
    }

    private void VerifyDirectorySupport()
    {
      string  fwVer =      "0";
      string  fwVerMajor = "0";

      Match       match;
      // The first "digits.two digits" match supplies both numbers: for example, "1.42 Jan" gives
      // major 1 and minor 42. With no match, both stay "0", so the version is read as 0.00.
      Regex       regex  = new Regex(@"(\d+)\.(\d\d)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

      match = regex.Match(firmwareVersion);

      // The unconditional break makes this loop act as a single if.
      while (match.Success)
      {
        fwVerMajor = match.Groups[1].ToString();
        fwVer      = match.Groups[2].ToString();
        break;
      }

      verHi = Convert.ToUInt16(fwVerMajor, 10);
      verLo = Convert.ToUInt16(fwVer, 10);

      // Worked cases: GROMIT 1.35 fails the check, since 35 < 40. THUNDERCHILD 1.99 fails, since
      // its major is below 2, while 2.50 passes.
      switch (managementProcessorType)
      {
        case MPTYPE.ASPEN:
        case MPTYPE.ASPENLDAP:
          if ((verHi == 1) && (verLo < 10))
          {
            supportsDirs = false;
          }
          break;

        case MPTYPE.GROMIT:
          if ((verHi == 1) && (verLo < 40))
          {
            supportsDirs = false;
          }
          break;

        case MPTYPE.THUNDERCHILD:
          if ((verHi < 2) || ((verHi == 2) && (verLo < 50)))
          {
            supportsDirs = false;
          }
          break;
        
        default:
          // UNKNOWN, ORWELL and BL_SWITCH all end here, so LoadConfiguration fails for them.
          throw(new Exception("The remote network address does not appear to be an HP management processor."));
      }
    }

    /// <summary>
    /// Identifies the management processor type from the title of the page at the network address
    /// </summary>
    public bool IdentifyMP()
    {
      bool  Found = false;
      string title = "";

      Trace.WriteLine("Version: Creating web request.");
      // Requests the root page over plain HTTP on the default port.
      WebRequest wrq = WebRequest.Create("http://" + networkAddress);
      try
      {
        Trace.WriteLine("Version: Getting response.");
        WebResponse wrp = wrq.GetResponse();
        StreamReader r = new StreamReader(wrp.GetResponseStream(), Encoding.ASCII);
        // The lazy capture takes the title text, with surrounding whitespace and newlines trimmed.
        Regex rx = new Regex(@"<TITLE>\s*\n*(?<title>.*?)\s*\n*</TITLE>", RegexOptions.IgnoreCase);

        Trace.WriteLine("Version: Reading response.");
        Match m = rx.Match(r.ReadToEnd());

        if (m.Length > 0)
        {
          title = m.Result("${title}");
          Trace.WriteLine("Version: Title element is: " + title);

          // Prefix order matters: "Remote Insight:" must be tested before "Remote Insight", or
          // RILOE titles would be classed as ASPENLDAP.
          if (title.Length > 0)
          {
            // Check for known Management Processor names in the resulting Title element

            if (title.StartsWith("Remote Insight:"))
            {
              managementProcessorType = MPTYPE.THUNDERCHILD;
            }
            else if (title.StartsWith("HP Remote Insight"))
            {
              managementProcessorType = MPTYPE.ASPEN;
            }
            else if (title.StartsWith("Remote Insight"))
            {
              managementProcessorType = MPTYPE.ASPENLDAP;
            }
            else if (title.StartsWith("iLO"))
            {
              managementProcessorType = MPTYPE.GROMIT;
            }
            else if (title.StartsWith("HP Integrated Lights-Out"))
            {
              managementProcessorType = MPTYPE.GROMIT;
            }
            else if (title.StartsWith("Compaq Integrated Lights-Out"))
            {
              managementProcessorType = MPTYPE.GROMIT;
            }
            // Support for BL switch module login
            else if (title.StartsWith("Compaq ProLiant BL e-Class C-GbE Interconnect Switch"))
            {
              managementProcessorType = MPTYPE.BL_SWITCH;
            }
          }
        }

        wrp.Close();
      }
      catch (WebException)
      {
      }

      // A WebException, such as an unreachable host or an HTTP error status, is swallowed and
      // leaves the type unchanged, so the result depends only on whether any type has been set.
      // Other exception types still propagate.
      if (managementProcessorType != MPTYPE.UNKNOWN)
      {
        Found = true;
      }

      return(Found);
    }

    public void UpgradeFirmware(string fwPath, int maxTime)
    {
      remote.UpdateFirmware(fwPath, maxTime);
    }


    public bool SupportsDirs
    {
      get
      {
        return(supportsDirs);
      }
    }

    public string FirmwareVersion
    {
      get
      {
        return(firmwareVersion);
      }
    }

    /// <summary>
    /// ASPEN and ASPENLDAP share one display name, and UNKNOWN yields an empty string.
    /// </summary>
    public string ManagementProcessor
    {
      get
      {
        string    mpType = "";

        switch (managementProcessorType)
        {
          case MPTYPE.UNKNOWN:
            mpType = "";
            break;

          case MPTYPE.THUNDERCHILD:
            mpType = "RILOE";
            break;

          case MPTYPE.ORWELL:
            mpType = "RIB PCI";
            break;

          case MPTYPE.GROMIT:
            mpType = "iLO";
            break;

          case MPTYPE.ASPEN:
            mpType = "RILOE II";
            break;
          
          case MPTYPE.ASPENLDAP:
            mpType = "RILOE II";
            break;
          
          case MPTYPE.BL_SWITCH:
            mpType = "BL Switch";
            break;

          default:
            break;
        }

        return(mpType);
      }
    }
  }
}
