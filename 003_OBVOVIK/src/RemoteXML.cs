/*
 * Drives a remote device over an SSL TCP connection by sending RIBCL script lines one at a time
 * and checking each reply. Constructing a RemoteXML connects at once: the port can be overridden
 * from the registry, SetupNetworkStream wraps the socket in an SSL stream, and the first reply
 * supplies the RIBCL version. Each public operation (UpdateFirmware, WriteDirectorySettings,
 * GetVersion) is a fixed sequence of SendLine calls that opens a RIBCL block, logs in, issues
 * commands and closes the tags in reverse order. Each SendLine blocks until a complete reply
 * arrives and turns error status codes into exceptions. After a firmware image is sent, a
 * ping-driven state machine waits for the device to go down and come back.
 */
#region Using Directives

using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Security;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Diagnostics;
using Dart.PowerTCP.SslSockets;
using NetworkUtils;
using Microsoft.Win32;

#endregion

namespace OBVOVIK
{
    /// <summary>
    /// Owns one TCP session and its SSL stream for its whole lifetime. Dispose must be called to
    /// close them.
    /// </summary>
    public class RemoteXML : IDisposable
    {
        /// <summary>
        /// The three timeouts and keepAlive are static, so they are shared by every instance. They
        /// are copied into the session only in SetupNetworkStream, so a change affects only
        /// connections made afterwards.
        /// </summary>
        public static int txTimeout = 20000;
        public static int rxTimeout = 20000;
        public static int cnTimeout = 10000;
        public static bool keepAlive = true;

        /// <summary>
        /// WaitForReset's phases. It moves only forward: WAIT_FOR_RESET, then WAIT_FOR_READY, then
        /// READY, which ends the loop.
        /// </summary>
        private enum State { WAIT_FOR_RESET, WAIT_FOR_READY, READY };

        #region Private Data

        private string ipAddress;

        private string loginName;

        private string password;

        private ProgressBar progressBar = null;

        private string dirAddress;

        private string dirPort;

        private bool localAccounts;

        private bool dirAccounts;

        private bool schemaless;

        /// <summary>
        /// The directory settings below are set only by the long constructor and are read only by
        /// WriteDirectorySettings.
        /// </summary>
        private string objectDN;

        private string ribPassword;

        private string context1;

        private string context2;

        private string context3;

        private Tcp tcpSession;

        private SslStream secureStream;

        /// <summary>
        /// Read by WriteDirectorySettings at indexes 0 to 5 in the schemaless branch, so it needs
        /// at least six entries with non-null dn and priv there.
        /// </summary>
        private GroupSetting[] gs;

        /// <summary>
        /// Defaults to 443. The constructor may replace it from the registry before the connection
        /// is opened.
        /// </summary>
        private int mpSSLPort = 443;
        
        /// <summary>
        /// Set from the first reply in SetupNetworkStream. WriteDirectorySettings compares it with
        /// 2.22 to decide whether group-account settings can be sent.
        /// </summary>
        private double ribClVer = 0.0;

        #endregion
        /// <summary>
        /// Opens the connection before returning, so a constructed object is already connected and
        /// has read the RIBCL version. Connection or reply errors propagate out of the constructor.
        /// </summary>
        public RemoteXML( string ipAddress, string userName, string password )
        {
            this.ipAddress = ipAddress;
            this.loginName = userName;
            this.password = password;

            // check to see if our defaults for the ilo port are 
            // overridden in the registry
            try
            {
                RegistryKey rk = Registry.LocalMachine;
                // Any failure while reading the override is swallowed by the empty catch and
                // leaves port 443 in place. This covers a missing key, a missing value whose
                // ToString fails, and a non-numeric string.
                RegistryKey mpscan = rk.OpenSubKey(@"Software\MellaDor\MPScanner");
                if (mpscan != null)
                {
                    String sval = mpscan.GetValue("mpSSLPort").ToString();
                    int ival = Convert.ToInt32(sval, 10);
                    // Only values from 1 to 65534 are accepted. For example, 8443 replaces the
                    // port, while 0 or 65535 keep 443.
                    if (ival < 65535 && ival > 0)
                    {
                        mpSSLPort = ival;
                    }
                }
            }
            catch
            {
            }      
            // Must come after the port override, because the connect in SetupNetworkStream uses
            // mpSSLPort.
            SetupNetworkStream();
        }

        /// <summary>
        /// Chains to the three-argument constructor, so the connection is already open and the
        /// version read before any of these settings are stored. They are used later, by
        /// WriteDirectorySettings.
        /// </summary>
        public RemoteXML( string ipAddress, string userName, string password,
                          bool localAccounts, bool dirAccounts, bool schemaless, 
                          string dirAddress, string dirPort,
                          string objectDN, string ribPassword, string context1,
                          string context2, string context3,
                          ref Label statusBar, ref ProgressBar progressBar,
                          GroupSetting[] gs )
            :this( ipAddress, userName, password )
        {
			this.localAccounts = localAccounts;
            this.dirAccounts = dirAccounts;
            this.dirAddress = dirAddress;
            this.schemaless = schemaless;
            this.dirPort = dirPort;
            this.objectDN = objectDN;
            this.ribPassword = ribPassword;
            this.context1 = context1;
            this.context2 = context2;
            this.context3 = context3;
			this.progressBar = progressBar;
            this.gs = gs;

            progressBar.Minimum = 0;
        }

        #region Class Management

        /// <summary>
        /// Closes the session first and then the SSL stream. Either may be null only if
        /// SetupNetworkStream failed part way through.
        /// </summary>
        public void Dispose()
        {
            if ( tcpSession != null ) tcpSession.Close();
            if ( secureStream != null ) secureStream.Close();

        }

        #endregion

        #region Setup Connection

        /// <summary>
        /// Builds the layered connection: a Tcp session whose Stream is a SegmentedStream over an
        /// SslStream over a TcpStream on the same session. It then connects and sends an XML
        /// declaration whose reply carries the RIBCL version.
        /// </summary>
        void SetupNetworkStream()
        {
            try
            {
                tcpSession = new Tcp(); 
                secureStream = new SslStream( new TcpStream( tcpSession ) );

                // use the client-side authentication
                secureStream.UseAuthentication = true;

                // attach an event handler to "CertificateReceived" 
                secureStream.CertificateReceived += 
                    new CertificateReceivedEventHandler( this.secureStream_CertificateReceived );

                // attach an event handler to "CertificateRequested"
                secureStream.CertificateRequested += 
                    new System.EventHandler( this.secureStream_CertificateRequested );

                // attach an event handler to "EndAuthentication" 
                secureStream.EndAuthentication +=
                    new System.EventHandler( this.secureStream_EndAuthentication );

                // The session's own secure protocol is turned off because encryption is done by
                // the SslStream assigned as its Stream below.
                tcpSession.SecureProtocol = SecureProtocol.None;

                // route the session's data through the SSL stream
                tcpSession.Stream = new SegmentedStream( secureStream );

                // Copied from the static settings at this point only.
                tcpSession.ReceiveTimeout = rxTimeout; 
                tcpSession.SendTimeout = txTimeout;
                tcpSession.KeepAlive = keepAlive;
                tcpSession.ConnectTimeout = cnTimeout;
                    
                // connect to a server
                tcpSession.Connect( ipAddress, mpSSLPort );
                // Goes through SendLine, so this first reply must also contain a closing RIBCL tag
                // and a status that SendLine accepts, or setup throws.
                string res = SendLine( "<?xml version=\"1.0\"?>" + Environment.NewLine );
                string ribclVersion = GetXmlValue("RIBCL VERSION", res); 
                // Parsed with the invariant culture so a reply such as VERSION="2.22" reads as
                // 2.22 whatever the machine's locale.
                ribClVer = Convert.ToDouble(ribclVersion, System.Globalization.CultureInfo.InvariantCulture);
                Trace.WriteLine("VERSION IS: " + ribClVer);

            }
            catch ( Exception error )
            {
                // Every failure is rethrown to the constructor.
                throw error;
            }
        }
        #endregion

        /// <summary>
        /// Polls the host once a second. Example with maxTime 60: while pings keep answering it
        /// waits up to 60 seconds for the device to drop. If the device drops, or 60 seconds pass,
        /// it restarts the count and waits up to 60 more seconds for pings to answer again.
        /// </summary>
        public void WaitForReset( int maxTime )
        {
            Ping ping = new Ping();
            State state = State.WAIT_FOR_RESET;
            int seconds = 0;
            while ( state != State.READY )
            {
                Thread.Sleep(1000);
                ++seconds;
                switch ( state )
                {
                    case State.WAIT_FOR_RESET:
                        // A failed ping counts as the reset having started.
                        if ( ping.PingHost(ipAddress, 1, 10, 250, false) == false )
                        {
                            Trace.WriteLine(ipAddress + ": reset detected.");
                            state = State.WAIT_FOR_READY;
                            seconds = 0;
                        }
                        else if ( seconds >= maxTime )
                        {
                            // A reset that was never seen is not treated as an error. The loop
                            // still goes on to wait for the device to answer.
                            Trace.WriteLine(ipAddress + ": timed out after " + maxTime + " seconds waiting for reset.");
                            state = State.WAIT_FOR_READY;
                            seconds = 0;
                        }
                        break;
                    case State.WAIT_FOR_READY:
                        if ( ping.PingHost(ipAddress, 1, 10, 500, false) == true )
                        {
                            Trace.WriteLine(ipAddress + ": restart detected.");
                            // After the first successful ping, waits a further five seconds before
                            // returning.
                            Thread.Sleep(5000);
                            state = State.READY;
                        }
                        else if ( seconds >= maxTime )
                        {
                            Trace.WriteLine(ipAddress + ": timed out after " + maxTime + " seconds waiting for restart.");
                            // Only the second phase can fail. It throws when the device never
                            // answers again within maxTime seconds.
                            throw new Exception("Possible failure. Unable to ping.");
                        }
                        break;
                    case State.READY:
                        break;
                }
            }
        }

        /// <summary>
        /// Time of day as hours:minutes:seconds:milliseconds, zero-padded, for example
        /// 09:05:03:007. It is used only to stamp trace output.
        /// </summary>
        public string now
        {
            get
            {
                return DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":"
                    + DateTime.Now.Second.ToString("00") + ":" + DateTime.Now.Millisecond.ToString("000");
            }
        }

        /// <summary>
        /// Masks the quoted value after every PASSWORD before text is traced, ignoring case. For
        /// example, USER_LOGIN="a" PASSWORD="x1" becomes USER_LOGIN="a" PASSWORD="********". The
        /// tag DIR_OBJECT_PASSWORD value= "p" is also masked, because anything up to the first
        /// quote after PASSWORD is kept as it is.
        /// </summary>
        private static string HideSecrets( string text )
        {
            return Regex.Replace( text, "PASSWORD([^\"]*)\"[^\"]*\"", "PASSWORD$1\"********\"",
                RegexOptions.IgnoreCase );
        }

        /// <summary>
        /// Sends one script line and returns the whole text of the reply to it. The line is encoded
        /// into the 2048-byte receive buffer, so it has to fit in 2048 ASCII bytes. Non-ASCII
        /// characters are sent by the ASCII encoder as question marks.
        /// </summary>
        private string SendLine( string line )
        {
            string result = "";
            byte[] respBuf = new byte[2048];
            ASCIIEncoding enc = new ASCIIEncoding();

            enc.GetBytes( line, 0, line.Length, respBuf, 0 );
            Trace.WriteLine("");
            Trace.WriteLine( now + ": SENT");
            Trace.WriteLine("------------------");
            Trace.WriteLine(HideSecrets(line));

            int totalCount = 0;
            try
            {
                // Sends line.Length bytes, which equals the encoded byte count only because ASCII
                // encoding gives one byte per character.
                tcpSession.Send( respBuf, 0, line.Length, 0 );

                // Buffered receive data until we get the </RIBCL> response 
                //
                Trace.WriteLine("Waiting for Read()");
                while (true)
                {
                    // Each read appends after the bytes already held, so the response builds up in
                    // the buffer, doubled whenever it fills, until a closing RIBCL tag appears
                    // anywhere in the text gathered so far.
                    if (totalCount == respBuf.Length)
                        Array.Resize(ref respBuf, respBuf.Length * 2);
                    Segment seg = tcpSession.Receive( respBuf, totalCount, respBuf.Length - totalCount, 0 );
                    // A zero-byte receive means the peer closed the connection, so waiting longer
                    // could never complete the reply.
                    if (seg.Count == 0)
                        throw new Exception("Connection closed before the end of the reply.");
                    totalCount += seg.Count;
                    // The whole buffer is decoded again after each read, so a closing tag split
                    // across two reads is still found.
                    result = enc.GetString(respBuf, 0, totalCount);
                    // A reply counts as complete when it holds either "</RIBCL>" or
                    // "<END_RIBCL/>". Until one arrives the loop keeps reading, bounded by the
                    // receive timeout and the end of the connection.
                    if (result.IndexOf("</RIBCL>") != -1 || result.IndexOf("<END_RIBCL/>") != -1) 
                        break;
                }
                
                Trace.WriteLine( now + ": RECEIVED (" + totalCount + " bytes)");
                Trace.WriteLine("----------------------");
                Trace.Write( result );
                Trace.WriteLine("");

                // Status is upper-cased so 0x0000 and 0X0000 compare the same. The checks below
                // run only when the status is not success, and each maps a group of codes to one
                // exception message that callers such as GetVersion compare against.
                string status = GetXmlValue("STATUS", result).ToUpper();
                if (!status.Equals("0X0000"))
                    if ( (password == "" || loginName == "")  
                        || status.Equals("0X0001") || status.Equals("0X0002")
                        || status.Equals("0X0003") || status.Equals("0X0004") 
                        || status.Equals("0X0005") || status.Equals("0X0006") 
                        || status.Equals("0X0007") || status.Equals("0X0008") 
                        || status.Equals("0X0009") || status.Equals("0X000A") 
                        ) 
                        throw new Exception( "Bad login." );
                    //0x0016 - file checksum error
                    //0x0017 - file size error
                    else if(status.Equals("0X0016") || status.Equals("0X0017"))
                    {
                        throw new Exception("Corrupt image file.");
                    }
                        //0x22 - 0x29 facility access denied
                    else if (status.Equals("0X0022") || status.Equals("0X0023") 
                                || status.Equals("0X0024") || status.Equals("0X0025") 
                                || status.Equals("0X0026") || status.Equals("0X0027") 
                                || status.Equals("0X0028") || status.Equals("0X0029"))
                        throw new Exception("Permission denied.");
                    else
                        throw new Exception("Error " + status + " sending " + HideSecrets(line));

            }
            catch (Exception error )
            {
                Trace.WriteLine("Exception:");
                Trace.Write( error.Message );
                Trace.WriteLine("");
                // Rethrows the original exception after tracing it, so callers see the same
                // message, for example "Bad login.".
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns the first double-quoted value assigned to name in buffer, or null when there is
        /// none. For example, name "RIBCL VERSION" on &lt;RIBCL VERSION="2.22"&gt; gives "2.22".
        /// The name is inserted as regex text unchanged and may have spaces around the equals sign.
        /// Matching ignores case and is not tied to a tag, so the first occurrence anywhere in the
        /// buffer wins.
        /// </summary>
        private string GetXmlValue( string name, string buffer )
        {
            string value=null;
        
            Regex r = new Regex( name + @"\s*=\s*(?:""(?<1>[^""]*)"")",
                RegexOptions.IgnoreCase | RegexOptions.Compiled );

            for ( Match m = r.Match( buffer ); m.Success; m=m.NextMatch() )
            {
                value = m.Groups[1].ToString();
                break;
            }

            return value;
        }

        #region Update RIB

        /// <summary>
        /// Must be called after the login and the write-mode RIB_INFO line. It announces the image
        /// length, then streams count raw bytes from buf in 4096-byte chunks while holding the
        /// instance lock. Example: count 10000 sends 4096, 4096 and then 1808 bytes.
        /// </summary>
        private void SendImage( ref byte[] buf, int count )
        {
            string fileName = "client";

            // explicitly acquire the send lock for the whole update
            //  
            lock( this )
            {
                // The length sent here is count, which is the number of bytes the loop below
                // sends. The reply to this line has to arrive before any image bytes go out.
                SendLine( "      <UPDATE_RIB_FIRMWARE IMAGE_LOCATION=\"" + fileName + "\" IMAGE_LENGTH=\"" + count.ToString() + "\"/>" + Environment.NewLine );
                Trace.WriteLine("");
                Trace.WriteLine("SENDING " + count.ToString("0000000") + " byte image.");
                Trace.WriteLine("***************************");

                for ( int i = 0; i < count; i+=4096)
                {
                    Trace.WriteLine( now + ": " + (i+4096).ToString("0000000") + " sent.");
                    tcpSession.Send( buf, i, Math.Min( 4096, count - i ), 0 );
                }
            }
        }

        /// <summary>
        /// Runs a complete RIBCL 1.2 write script around SendImage and then blocks in WaitForReset
        /// for up to maxTime seconds per phase. It throws if any line's reply reports an error or
        /// the device does not come back.
        /// </summary>
        public void UpdateFirmware( ref byte[] buf, int count, int maxTime )
        {
            SendLine( "<RIBCL VERSION=\"1.2\">" + Environment.NewLine );
            // SecurityElement.Escape turns quotes, ampersands and angle brackets into entities, so
            // credentials cannot end the attribute early.
            SendLine( "  <LOGIN USER_LOGIN=\"" + SecurityElement.Escape(loginName)
                    + "\" PASSWORD=\"" + SecurityElement.Escape(password)
                    + "\">" + Environment.NewLine );
            SendLine( "    <RIB_INFO MODE = \"write\">" + Environment.NewLine );
            SendImage( ref buf, count );
            SendLine( "    </RIB_INFO>" + Environment.NewLine );
            SendLine( "  </LOGIN>" + Environment.NewLine );
            SendLine( "</RIBCL>" + Environment.NewLine );
            // A one-second pause before polling starts.
            Thread.Sleep(1000);
            WaitForReset( maxTime );
        }
        #endregion

        #region Configure Directories

        /// <summary>
        /// Writes the directory configuration in one RIBCL 2.20 script. If schema-free mode is
        /// asked for on a device below version 2.22, it throws before any line is sent.
        /// </summary>
        public void WriteDirectorySettings()
        {
            if ((ribClVer < 2.22) && schemaless)
                throw new Exception("Schema-free not supported.");

            SendLine( "<RIBCL VERSION=\"2.20\">" + Environment.NewLine );
            SendLine( "  <LOGIN USER_LOGIN=\"" + SecurityElement.Escape(loginName)
                    + "\" PASSWORD=\"" + SecurityElement.Escape(password)
                    + "\">" + Environment.NewLine );
            SendLine( "    <DIR_INFO MODE = \"write\">" + Environment.NewLine );
            SendLine( "    <MOD_DIR_CONFIG>" + Environment.NewLine );

            // The two Yes/No switches are always sent. The server details below are sent only when
            // directory authentication is on.
            if (dirAccounts)
                SendLine("      <DIR_AUTHENTICATION_ENABLED value= \"Yes\"/>" + Environment.NewLine);
            else
                SendLine("      <DIR_AUTHENTICATION_ENABLED value= \"No\"/>" + Environment.NewLine);

            if (localAccounts)
                SendLine("      <DIR_LOCAL_USER_ACCT value= \"Yes\"/>" + Environment.NewLine);
            else
                SendLine("      <DIR_LOCAL_USER_ACCT value= \"No\"/>" + Environment.NewLine);

            if( dirAccounts )
            {
                SendLine("      <DIR_SERVER_ADDRESS value= \"" + dirAddress + "\"/>" + Environment.NewLine);
                SendLine("      <DIR_SERVER_PORT value= \"" + dirPort + "\"/>" + Environment.NewLine);
                SendLine("      <DIR_OBJECT_DN value= \"" + SecurityElement.Escape(objectDN) + "\"/>" + Environment.NewLine);
                SendLine("      <DIR_OBJECT_PASSWORD value= \"" + SecurityElement.Escape(ribPassword) + "\"/>" + Environment.NewLine);
                SendLine("      <DIR_USER_CONTEXT_1 value= \"" + SecurityElement.Escape(context1) + "\"/>" + Environment.NewLine);
                SendLine("      <DIR_USER_CONTEXT_2 value= \"" + SecurityElement.Escape(context2) + "\"/>" + Environment.NewLine);
                SendLine("      <DIR_USER_CONTEXT_3 value= \"" + SecurityElement.Escape(context3) + "\"/>" + Environment.NewLine);
                // Below 2.22, no group-account line is sent at all.
                if (ribClVer >= 2.22)
                {
                    if (!schemaless)
                    {
                        // A non-schemaless setup explicitly disables group accounts.
                        SendLine("      <DIR_ENABLE_GRP_ACCT value= \"No\"/>" + Environment.NewLine);
                    }
                    else
                    {
                        // Each of the six group slots sends its name and privilege lines only when
                        // they are non-empty. Group accounts are then enabled even if every slot
                        // was empty.
                        if (gs[0].dn.Length>0)
                            SendLine("   <DIR_GRPACCT1_NAME value= \"" + SecurityElement.Escape(gs[0].dn) + "\"/>" + Environment.NewLine);
                        if (gs[0].priv.Length>0)
                            SendLine("   <DIR_GRPACCT1_PRIV value= \"" + gs[0].priv + "\"/>" + Environment.NewLine);
                        if (gs[1].dn.Length>0)
                            SendLine("   <DIR_GRPACCT2_NAME value= \"" + SecurityElement.Escape(gs[1].dn) + "\"/>" + Environment.NewLine);
                        if (gs[1].priv.Length>0)
                            SendLine("   <DIR_GRPACCT2_PRIV value= \"" + gs[1].priv + "\"/>" + Environment.NewLine);
                        if (gs[2].dn.Length>0)
                            SendLine("   <DIR_GRPACCT3_NAME value= \"" + SecurityElement.Escape(gs[2].dn) + "\"/>" + Environment.NewLine);
                        if (gs[2].priv.Length>0)
                            SendLine("   <DIR_GRPACCT3_PRIV value= \"" + gs[2].priv + "\"/>" + Environment.NewLine);
                        if (gs[3].dn.Length>0)
                            SendLine("   <DIR_GRPACCT4_NAME value= \"" + SecurityElement.Escape(gs[3].dn) + "\"/>" + Environment.NewLine);
                        if (gs[3].priv.Length>0)
                            SendLine("   <DIR_GRPACCT4_PRIV value= \"" + gs[3].priv + "\"/>" + Environment.NewLine);
                        if (gs[4].dn.Length>0)
                            SendLine("   <DIR_GRPACCT5_NAME value= \"" + SecurityElement.Escape(gs[4].dn) + "\"/>" + Environment.NewLine);
                        if (gs[4].priv.Length>0)
                            SendLine("   <DIR_GRPACCT5_PRIV value= \"" + gs[4].priv + "\"/>" + Environment.NewLine);
                        if (gs[5].dn.Length>0)
                            SendLine("   <DIR_GRPACCT6_NAME value= \"" + SecurityElement.Escape(gs[5].dn) + "\"/>" + Environment.NewLine);
                        if (gs[5].priv.Length>0)
                            SendLine("   <DIR_GRPACCT6_PRIV value= \"" + gs[5].priv + "\"/>" + Environment.NewLine);
                        SendLine("   <DIR_ENABLE_GRP_ACCT value= \"Yes\"/>" + Environment.NewLine);
                    }
                }
            }

            // The closing tags are sent in reverse order of opening, for both the enabled and
            // disabled branches.
            SendLine( "    </MOD_DIR_CONFIG>" + Environment.NewLine );
            SendLine( "    </DIR_INFO>" + Environment.NewLine );
            SendLine( "  </LOGIN>" + Environment.NewLine );
            SendLine( "</RIBCL>" + Environment.NewLine );
        }

        #endregion

        /// <summary>
        /// Reads firmware version, processor type, DNS name and directory mode in one read-only
        /// script and never throws. On a bad login it returns type "Unknown" and version "Invalid
        /// Login", with the other outputs left empty. Other failures are traced, and parsing
        /// continues with whatever replies were captured.
        /// </summary>
        public void GetVersion( out string type, out string version, out string name, out string ldapSetup )
        {
            type = "";
            version = "";
            name = "";
            ldapSetup = "";

            string xmlVersion = "";
            string xmlNetworkSettings = "";
            // Starts as text with no attributes, so if the directory read fails no directory
            // values can be parsed from it.
            string xmlDirectorySettings = "Unknown";

            try
            {
                SendLine( "<RIBCL VERSION=\"1.2\">" + Environment.NewLine );
                SendLine( "  <LOGIN USER_LOGIN=\"" + SecurityElement.Escape(loginName)
                        + "\" PASSWORD=\"" + SecurityElement.Escape(password)
                        + "\">" + Environment.NewLine );
                SendLine( "    <RIB_INFO MODE=\"read\">" + Environment.NewLine );
                xmlVersion = SendLine( "      <GET_FW_VERSION />" + Environment.NewLine );

                // network settings may not be supported by the firmware
                try
                {
                    // On failure the text stays empty, and the DNS name then ends up as an empty
                    // string.
                    xmlNetworkSettings = SendLine("      <GET_NETWORK_SETTINGS />" + Environment.NewLine);
                }
                catch
                {
                }

                SendLine( "    </RIB_INFO>" + Environment.NewLine );

                // directory settings may not be supported by the firmware
                try
                {
                    SendLine("    <DIR_INFO MODE=\"read\">" + Environment.NewLine);
                    SendLine("      <GET_DIR_CONFIG/>" + Environment.NewLine);
                    // The directory values are parsed from the reply to the closing DIR_INFO line,
                    // not the reply to GET_DIR_CONFIG.
                    xmlDirectorySettings = SendLine("    </DIR_INFO>" + Environment.NewLine);
                }
                catch
                {
                }

                SendLine( "  </LOGIN>" + Environment.NewLine );
                SendLine( "</RIBCL>" + Environment.NewLine );

            }
            catch (Exception e)
            {
                // Matches the exact message thrown by SendLine for login status codes.
                if( e.Message == "Bad login.")
                {
                    type = "Unknown";
                    version = "Invalid Login";
                    return;
                }
                Trace.WriteLine(ipAddress + ": " + e.Message);
            }

            try
            {
                // Both the underscore and space spellings of each attribute are tried. For
                // example, FIRMWARE_VERSION="1.80" gives version "1.80".
                version = GetXmlValue("FIRMWARE_VERSION", xmlVersion);
                if (version == null)
                {
                    version = GetXmlValue("FIRMWARE VERSION", xmlVersion);
                }
                Trace.WriteLine("Version is " + version + ".");

                if (version != null)
                {
                    type = GetXmlValue("MANAGEMENT_PROCESSOR", xmlVersion);
                    if (type == null)
                    {
                        type = GetXmlValue("MANAGEMENT PROCESSOR", xmlVersion);
                        if (type == null)
                        {
                            // Used when a version was found but neither processor attribute was
                            // present.
                            type = "RILOE";
                        }
                    }
                }
                else
                {
                    type = "Unknown";
                }
                Trace.WriteLine("Type is " + type + ".");

                // added logic to detect DNS name
                name = GetXmlValue("DNS_NAME VALUE", xmlNetworkSettings);
                if (name == null)
                {
                    name = GetXmlValue("DNS_NAME", xmlNetworkSettings);
                    if (name == null)
                    {
                        name = "";
                    }
                }
                Trace.WriteLine("DNS name is " + name + ".");

                // added logic to detect configured LDAP settings
                String dirAuth = GetXmlValue("DIR_AUTHENTICATION_ENABLED VALUE", xmlDirectorySettings);
                if (dirAuth == null)
                {
                    dirAuth = GetXmlValue("DIR_AUTHENTICATION_ENABLED", xmlDirectorySettings);
                }
                // Y and YES match in any case. Any other value, including No, gives "Disabled".
                if( dirAuth.ToUpper() == "Y" || dirAuth.ToUpper() == "YES")
                {
                    ldapSetup = "IXVEVO Schema";
                    String dirAcct = GetXmlValue("DIR_ENABLE_GRP_ACCT VALUE", xmlDirectorySettings);
                    // Directory authentication with group accounts enabled is reported as "Default
                    // Schema". Directory authentication without them is reported as "IXVEVO Schema".
                    if( dirAcct.ToUpper() == "Y" || dirAcct.ToUpper() == "YES")
                        ldapSetup = "Default Schema";
                }
                else
                {
                    ldapSetup = "Disabled";
                }

            }
            catch
            {
            }
            return;
        }

        #region IPowerTCP.SslSockets event handlers

         /// <summary>
         /// Only traces the certificate's description and whether it was accepted. It does not
         /// change e.Accept.
         /// </summary>
         private void secureStream_CertificateReceived(object sender, CertificateReceivedEventArgs e)
        {
            if (e.Accept)
                Trace.WriteLine("Certificate received and accepted: " + e.Certificate.Description);
            else
                Trace.WriteLine("Certificate received and rejected: " + e.Certificate.Description);
        }

        /// <summary>
        /// Static, so one selection dialog and its chosen certificate are shared by every instance
        /// in the process.
        /// </summary>
        private static CertificateListForm certform = null;

        /// <summary>
        /// The dialog is shown only when no form is held yet. After an OK, later requests from any
        /// instance reuse that selected certificate without asking again. After a cancel, the form
        /// is disposed and cleared so the next request shows the dialog again, and the stream is
        /// given no certificate this time.
        /// </summary>
        private void secureStream_CertificateRequested(object sender,
            EventArgs e)
        {
            //  Show a form allowing the user to select a certificate
            // 
            SslStream secureStream = (SslStream)sender;
            if (certform == null )
            { 
                certform = new CertificateListForm(
                    true, true);

                if (certform.ShowDialog() == DialogResult.OK)
                {
                  
                    // Client-side authentication requires a certificate.
                    // Set the certificate received from the form.
                    secureStream.Certificate = certform.SelectedCertificate;

                }
                else
                {
                    Trace.WriteLine("Error, no certificate selected.");
                    certform.Dispose();
                    certform = null;
                }
            }
            else
            {
                secureStream.Certificate = certform.SelectedCertificate;
            }
        }

        /// <summary>
        /// Only traces that authentication finished.
        /// </summary>
        private void secureStream_EndAuthentication(object sender,
            EventArgs e)
        {
            Trace.WriteLine("Authentication completed.");
        }

        #endregion
    }
}
