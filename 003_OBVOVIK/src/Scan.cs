/*
 * Builds a queue of hosts from typed addresses, wildcard subnets and numeric ranges, probes each
 * host on pool threads, and lists what each probe reports. The list has five visible columns, and
 * each row can also hold a login and password for that host in its sixth and seventh sub-items.
 * The start button's caption acts as the page's state: Find builds the queue from the address box,
 * Verify rebuilds it from the listed rows, and Stop asks dispatch to end. A separate thread hands
 * queued addresses to the thread pool, and those threads change the list and status label through
 * Invoke. Rows can also be loaded from and saved to semicolon-separated text files that use a
 * matching column order.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.DirectoryServices;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Dart.PowerTCP.SslSockets;

namespace OBVOVIK
{
	/// <summary>
	/// Summary description for Scan.
	/// </summary>
	public class Scan : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox addressBox;
		private System.Windows.Forms.TextBox password;
		private System.Windows.Forms.TextBox loginName;
		/// <summary>
		/// Runs ScanThread for the current scan; Dispose aborts it if it is still alive.
		/// </summary>
		private Thread scanThread = null;
		public System.Windows.Forms.ListView riloeList;
		private System.Windows.Forms.Button startButton;
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Label statusBar;
		/// <summary>
		/// Filled on the UI thread by BuildQueue or BuildQueueFromTable before scanThread starts,
		/// then drained only by ScanThread.
		/// </summary>
		private Queue addressQueue;
		private System.Windows.Forms.HelpProvider helpProvider1;
		/// <summary>
		/// Created fresh per scan with the number of queued addresses; each pool work item and each
		/// undispatched address calls V on it once.
		/// </summary>
		private CountingSemaphore semaphore;
		/// <summary>
		/// Set back to true at the start of every Find or Verify; outside code reads and clears it
		/// through UpdateWizardPages.
		/// </summary>
		private bool updateWizardPages = true;
		private System.Windows.Forms.Button importButton;
		private System.Windows.Forms.Button exportButton;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button clearButton;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private Sort sorter;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Scan(ref System.Windows.Forms.Button nextButton)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			sorter = new Sort();
			riloeList.ListViewItemSorter = sorter;
			this.nextButton = nextButton;

			loginName.Text = "";
			addressBox.Text = "";

			try
			{
				// Only the address list and login name are restored from the registry; the
				// password is never saved, so it always starts blank.
				Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey hklmSubKey = hklm.OpenSubKey("Software\\MellaDor\\MPScanner");
				if (hklmSubKey != null)
				{
					// GetValue returns null for a missing value, so ToString then throws and the
					// empty catch leaves both boxes blank.
					loginName.Text = hklmSubKey.GetValue("loginName").ToString();
					addressBox.Text = hklmSubKey.GetValue("addresses").ToString();
				}
			}
			catch{}	
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// A scan still running at disposal is aborted, and disposal waits up to five seconds
			// for the thread to end.
			if((scanThread != null) && scanThread.IsAlive)
			{
				scanThread.Abort();
				scanThread.Join(5000);
			}

			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.riloeList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.startButton = new System.Windows.Forms.Button();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.addressBox = new System.Windows.Forms.TextBox();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.password = new System.Windows.Forms.TextBox();
			this.loginName = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.statusBar = new System.Windows.Forms.Label();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.importButton = new System.Windows.Forms.Button();
			this.exportButton = new System.Windows.Forms.Button();
			this.clearButton = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox6.SuspendLayout();
			this.groupBox7.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// riloeList
			// 
			this.riloeList.AutoArrange = false;
			this.riloeList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2,
																						this.columnHeader3,
																						this.columnHeader4,
																						this.columnHeader5});
			this.riloeList.GridLines = true;
			this.riloeList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.helpProvider1.SetHelpString(this.riloeList, "There are several things that can cause a management processor not to be discover" +
				"ed or to be only partially discovered. For instance, if the username and/or pas" +
				"sword is incorrect, \"UNKNOWN\" will show up under the management processor type" +
				" column. If the DNS name is blank, this could be because the management processo" +
				"r being probed does not support returning this information (as in the case of RI" +
				"LOE running firmware 2.41 or earlier). NOTE: When downgrading from RILOE firmwar" +
				"e 2.50, local account information is lost. You will need to re-enter a common a" +
				"ccount before this utility will completely discover the RILOE. NOTE: If you dou" +
				"ble-click on the network address, a browser will be launched and directed to th" +
				"e management processor.");
			this.riloeList.Location = new System.Drawing.Point(8, 8);
			this.riloeList.Name = "riloeList";
			this.helpProvider1.SetShowHelp(this.riloeList, true);
			this.riloeList.Size = new System.Drawing.Size(568, 296);
			this.riloeList.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.riloeList.TabIndex = 20;
			this.riloeList.View = System.Windows.Forms.View.Details;
			this.riloeList.ItemActivate += new System.EventHandler(this.riloeList_ItemActivate);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Network Address";
			this.columnHeader1.Width = 99;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Management Proc";
			this.columnHeader2.Width = 103;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "F/W Version";
			this.columnHeader3.Width = 81;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "DNS Name";
			this.columnHeader4.Width = 160;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Status";
			this.columnHeader5.Width = 100;
			// 
			// startButton
			// 
			this.startButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.helpProvider1.SetHelpString(this.startButton, "Pressing this button causes this utility to start searching for management proces" +
				"sors and detecting their respective firmware versions. If management processors " +
				"aren\'t listed and should have otherwise been found, please verify that the login" +
				" credentials are correct.");
			this.startButton.Location = new System.Drawing.Point(216, 320);
			this.startButton.Name = "startButton";
			this.helpProvider1.SetShowHelp(this.startButton, true);
			this.startButton.Size = new System.Drawing.Size(72, 23);
			this.startButton.TabIndex = 23;
			this.startButton.Text = "Find";
			this.startButton.Click += new System.EventHandler(this.startButton_Click);
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.addressBox);
			this.groupBox6.Location = new System.Drawing.Point(8, 360);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(280, 80);
			this.groupBox6.TabIndex = 21;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Addresses";
			// 
			// addressBox
			// 
			this.helpProvider1.SetHelpString(this.addressBox, "You may enter IP addresses and or DNS names. Delimit multiple addresses using a s" +
				"emicolon. Ranges of IP addresses can be specified with a \'*\'. For example, you m" +
				"ay enter 192.161.0.*;192.161.1.*. You may also specify a range using a hyphen. F" +
				"or instance, you may enter 192.161.1.25-30 to specify those 5 IP addresses.");
			this.addressBox.Location = new System.Drawing.Point(16, 24);
			this.addressBox.Multiline = true;
			this.addressBox.Name = "addressBox";
			this.helpProvider1.SetShowHelp(this.addressBox, true);
			this.addressBox.Size = new System.Drawing.Size(248, 48);
			this.addressBox.TabIndex = 0;
			this.addressBox.Text = "";
			// 
			// groupBox7
			// 
			this.groupBox7.Controls.Add(this.password);
			this.groupBox7.Controls.Add(this.loginName);
			this.groupBox7.Controls.Add(this.label10);
			this.groupBox7.Controls.Add(this.label9);
			this.groupBox7.Location = new System.Drawing.Point(296, 360);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(280, 80);
			this.groupBox7.TabIndex = 22;
			this.groupBox7.TabStop = false;
			this.groupBox7.Text = "Management Processor Login";
			// 
			// password
			// 
			this.helpProvider1.SetHelpString(this.password, "This is the password for an account that is common to all of the management proce" +
				"ssors on this page.");
			this.password.Location = new System.Drawing.Point(96, 48);
			this.password.Name = "password";
			this.password.PasswordChar = '*';
			this.helpProvider1.SetShowHelp(this.password, true);
			this.password.Size = new System.Drawing.Size(168, 20);
			this.password.TabIndex = 15;
			this.password.Text = "";
			// 
			// loginName
			// 
			this.helpProvider1.SetHelpString(this.loginName, "This is the login name for an account that is common to all of the management pro" +
				"cessors on this page.");
			this.loginName.Location = new System.Drawing.Point(96, 24);
			this.loginName.Name = "loginName";
			this.helpProvider1.SetShowHelp(this.loginName, true);
			this.loginName.Size = new System.Drawing.Size(168, 20);
			this.loginName.TabIndex = 14;
			this.loginName.Text = "";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(16, 48);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(80, 23);
			this.label10.TabIndex = 13;
			this.label10.Text = "Password";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(16, 24);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(80, 23);
			this.label9.TabIndex = 12;
			this.label9.Text = "Login Name";
			// 
			// statusBar
			// 
			this.statusBar.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.statusBar.Location = new System.Drawing.Point(296, 320);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(280, 24);
			this.statusBar.TabIndex = 24;
			// 
			// importButton
			// 
			this.helpProvider1.SetHelpString(this.importButton, "This brings up a dialog box that allows management processor information to be " +
				"loaded from a file rather than scanned. ");
			this.importButton.Location = new System.Drawing.Point(8, 16);
			this.importButton.Name = "importButton";
			this.helpProvider1.SetShowHelp(this.importButton, true);
			this.importButton.Size = new System.Drawing.Size(56, 23);
			this.importButton.TabIndex = 25;
			this.importButton.Text = "Import";
			this.importButton.Click += new System.EventHandler(this.importButton_Click);
			// 
			// exportButton
			// 
			this.helpProvider1.SetHelpString(this.exportButton, "This brings up a dialog box that allows management processor information that h" +
				"as been scanned or imported to be saved to a file. ");
			this.exportButton.Location = new System.Drawing.Point(64, 16);
			this.exportButton.Name = "exportButton";
			this.helpProvider1.SetShowHelp(this.exportButton, true);
			this.exportButton.Size = new System.Drawing.Size(56, 23);
			this.exportButton.TabIndex = 26;
			this.exportButton.Text = "Export";
			this.exportButton.Click += new System.EventHandler(this.exportButton_Click);
			// 
			// clearButton
			// 
			this.helpProvider1.SetHelpString(this.clearButton, "This clears all entries in the list box.");
			this.clearButton.Location = new System.Drawing.Point(136, 16);
			this.clearButton.Name = "clearButton";
			this.helpProvider1.SetShowHelp(this.clearButton, true);
			this.clearButton.Size = new System.Drawing.Size(40, 23);
			this.clearButton.TabIndex = 27;
			this.clearButton.Text = "Clear";
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.clearButton);
			this.groupBox1.Controls.Add(this.exportButton);
			this.groupBox1.Controls.Add(this.importButton);
			this.groupBox1.Location = new System.Drawing.Point(8, 304);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(184, 48);
			this.groupBox1.TabIndex = 27;
			this.groupBox1.TabStop = false;
			// 
			// Scan
			// 
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.riloeList);
			this.Controls.Add(this.startButton);
			this.Controls.Add(this.groupBox6);
			this.Controls.Add(this.groupBox7);
			this.Name = "Scan";
			this.Size = new System.Drawing.Size(584, 448);
			this.groupBox6.ResumeLayout(false);
			this.groupBox7.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private enum MODE {busy, start, update};

		/// <summary>
		/// Runs on a pool thread. Uses the typed credentials unless a listed row for this address
		/// holds its own login or password, then replaces that row with a fresh result.
		/// </summary>
		private void GetVersions(string address)
		{
			//default login
			string login = loginName.Text;
			string passwd = password.Text;

			// Pool threads run this, so the list is read and changed through Invoke, on the page's
			// own thread, one worker at a time.
			Invoke(new MethodInvoker(delegate
			{
				foreach(ListViewItem item in riloeList.Items)
				{

					if(item.SubItems[0].Text == address)
					{
						if(item.SubItems.Count > 5 && item.SubItems[5].Text.Length > 0)
							login = item.SubItems[5].Text;
						if(item.SubItems.Count > 6 && item.SubItems[6].Text.Length > 0)
							passwd = item.SubItems[6].Text;
					}
				}
			}));

			Version version = new Version(address, login, passwd, ref statusBar);

			// An empty processor type adds no row, so an existing row for this address is left
			// unchanged.
			if(version.ManagementProcessor != "")
			{
				Invoke(new MethodInvoker(delegate
				{
					ListViewItem row = new ListViewItem(address);
					row.SubItems.Add(version.ManagementProcessor);
					row.SubItems.Add(version.FirmwareVersion);
					row.SubItems.Add(version.DnsName);
					row.SubItems.Add(version.LDAPSetup);
					// Credentials are kept only when the type is recognised; an "Unknown" row is
					// stored with blank ones, and export skips it.
					if(version.ManagementProcessor != "Unknown")
					{
						row.SubItems.Add(login);
						row.SubItems.Add(passwd);
					}
					else
					{
						row.SubItems.Add("");
						row.SubItems.Add("");
					}

					// Any earlier row for the same address is dropped, so each address appears
					// once after a Find or Verify.
					foreach(ListViewItem item in riloeList.Items)
						if(item.SubItems[0].Text == row.SubItems[0].Text)
							item.Remove();

					riloeList.Items.Add(row);
					riloeList.Sort();
				}));
			}
		}

		/// <summary>
		/// Pool callback for one address; whatever happens, the finally block calls V once and
		/// refreshes the remaining count.
		/// </summary>
		private void ScanWorkerThread(Object obj)
		{
			string address = (string) obj;  

			try
			{
				if(address != null && address.Length > 0)
					GetVersions(address);
			}
			catch(Exception e)
			{
				Trace.WriteLine(""); 
				Trace.WriteLine(address + ": " + e.Message);
				Trace.WriteLine(address + ": " + e.StackTrace); 
				Trace.WriteLine(address + ": " + e.TargetSite);
				if(e.InnerException != null)
					Trace.WriteLine(address + ": " + e.InnerException.Message); 
				Trace.WriteLine("");  
				Invoke(new MethodInvoker(delegate {
					foreach(ListViewItem item in riloeList.Items)
					{
						if(item.SubItems[0].Text == address)
						{
							// Marks an existing row for this address as failed; an address with no
							// row is only traced.
							item.SubItems[1].Text = "Connect Failed";
							item.SubItems[2].Text = "";
							item.SubItems[3].Text = "";
							item.SubItems[4].Text = "";
							item.SubItems[5].Text = "";
						}
					}
				}));
			}
			finally
			{
				semaphore.V();
				Invoke(new MethodInvoker(delegate
				{
					statusBar.Text = semaphore.Count.ToString() + " remain(s) to be checked.";
				}));
			}
		}

		/// <summary>
		/// Runs on scanThread and dispatches each queued address to the pool while the caption
		/// stays "Stop". Clicking the button changes the caption to "Wait", which ends dispatch
		/// early.
		/// </summary>
		private void ScanThread()
		{
			// The count starts at the queue length, so it covers every address whether or not it
			// is dispatched.
			semaphore = new CountingSemaphore(addressQueue.Count);
			int originalAddressCount = addressQueue.Count;
			while(addressQueue.Count > 0 && startButton.Text == "Stop")
			{
				try
				{
					string address = (string) addressQueue.Dequeue();
					ThreadPool.QueueUserWorkItem(new WaitCallback(ScanWorkerThread), address);
				}
				catch
				{
				}
			}
		
			// When dispatch stops early, the addresses never queued are counted off here, so B
			// waits only for the work items already queued.
			while(addressQueue.Count > 0)
			{
				addressQueue.Dequeue();
				semaphore.V();
			}
			semaphore.B();
			Invoke(new MethodInvoker(delegate {
				statusBar.Text = "Done.";
				startButton.Enabled = true;

				// If there were addresses but no rows, the list is cleared and the page goes back
				// to Find. Otherwise it moves to Verify, and the address box is locked.
				if (riloeList.Items.Count == 0 && originalAddressCount > 0)
				{
					MessageBox.Show(this, "No management processors were found. Please verify that your login credentials are for a valid account on the management processors that you expected to find.", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
					ChangeMode(MODE.start);
				}
				else
					ChangeMode(MODE.update);
			}));
		}
		/// <summary>
		/// Queues the address either as a dotted IPv4 address or as a DNS-style name. Anything else
		/// throws, and Enqueue catches it.
		/// </summary>
		private void EnqueueAddress(string address)
		{
			bool isIpAddress = false;

			string[] tokens = address.Split('.');
			if(tokens.Length == 4)
			{
				isIpAddress = true;
				foreach(string token in tokens)
				{
					// A part that is not a number up to 255, such as in "mp-1.corp.example.com",
					// makes the entry a DNS name, checked below.
					uint part;
					if(!UInt32.TryParse(token, out part) || part > 255)
					{
						isIpAddress = false;
						break;
					}
				}
			}
			
			if(isIpAddress == true)
				addressQueue.Enqueue(address);
			else
			{
				if(address.Length < 2)
					throw new Exception("Invalid network address.", new Exception(address + " must have at least 2 characters."));
				foreach(char ch in address)
				{
					bool isDnsChar = ( ( ( (char.IsLetterOrDigit(ch)) || (ch == '-') ) || (ch == '.') ) );
					if(!isDnsChar)
						throw new Exception("Invalid network address.", new Exception("'" + ch.ToString() + "' in " + address + " is not a valid character in DNS name."));
				}
				addressQueue.Enqueue(address);
			}
		}

		/// <summary>
		/// Called on the UI thread while the queue is built. An address that fails validation
		/// becomes an "Invalid Address" row, or an existing row for it is relabelled.
		/// </summary>
		private void Enqueue(string address)
		{
			bool found = false;

			try
			{
				EnqueueAddress(address);
			}
			catch
			{
				foreach(ListViewItem item in riloeList.Items)
				{
					if(item.SubItems[0].Text == address)
					{
						found = true;
						item.SubItems[1].Text = "Invalid Address";

					}
				}

				if(!found)
				{
					try
					{
						ListViewItem row = new ListViewItem(address);
						row.SubItems.Add("Invalid Address");
						riloeList.Items.Add(row);
						riloeList.Sort();
					}
					catch
					{
					}
				}
			}
		}

		//Ex: 10.10.3.19-31
		private void HandleRange(string address)
		{
			string[] tokens = address.Split('.');

			// Only a last part of two numbers joined by '-' makes a range; any other name with
			// a '-', such as a DNS name, is tried as it is.
			if(tokens.Length != 4 || !Regex.IsMatch(tokens[3], @"^\d+-\d+$"))
			{
				Enqueue(address);
				return;
			}

			try
			{
				if( (tokens[0].IndexOf('-') == -1) && (tokens[1].IndexOf('-') == -1) && (tokens[2].IndexOf('-') == -1) )
				{
					string[] range = tokens[3].Split('-');
					int low = Convert.ToInt32(range[0], 10);
					int high = Convert.ToInt32(range[1], 10);

					if( (low >= 0) && (low <= 255) && (high >= 0) && (high <= 255) && (high >= low) )
					{
						for(int i = low; i <= high; i++)
							Enqueue(tokens[0] + "." + tokens[1] + "." + tokens[2] + "." + i);
					}
				}
			}
			catch(Exception e2)
			{
				// An overflow on very long digit strings lands here and is shown as a warning, and
				// nothing from this entry is queued.
				string text = e2.Message;
				if(e2.InnerException != null)
					text += Environment.NewLine + Environment.NewLine + e2.InnerException.Message;
				MessageBox.Show(this, text, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		//Ex: 192.168.*.* = all network addresses starting at 192.168.X.X
		//Ex: 192.170.1.* = 2^8 ip addresses
		private void HandleWildCards(string address)
		{
			bool invalid = false;
			string text = "";

			string[] tokens = address.Split('.');

			//IP address must have form XXX.XXX.XXX.XXX
			if(tokens.Length != 4)
			{
				MessageBox.Show(this, address + " is not a valid network address and will be ignored.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Both of the first two octets must be numbers from 0 to 255; a '*' in either of them
			// skips the whole entry silently.
			if( (tokens[0] != "*") && (tokens[1] != "*"))
			{
				uint tmp1 = 0;
				uint tmp2 = 0;
				uint tmp3 = 0;

				try
				{
					tmp1 = Convert.ToUInt32(tokens[0]);
					tmp2 = Convert.ToUInt32(tokens[1]);
				}
				catch
				{
					invalid = true;
				}

				if( (tmp1 > 255) || (tmp2 > 255) || (invalid == true) )
				{	
					MessageBox.Show(this, address + " is not a valid network range and will be ignored.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				if(tokens[2] == "*")
				{
					// The third octet runs 0 to 254, and the fourth is expanded only when it is
					// also '*', so "192.168.*.*" queues 255 × 254 addresses.
					for(int i = 0; i < 255; i++)
					{
						if(tokens[3] == "*")
						{
							// The last octet runs 1 to 254, so both the .0 and .255 ends are
							// skipped. For example, 192.170.1.* queues 254 addresses.
							for(int j = 1; j < 255; j++)
							{
								text = tokens[0] + "." + tokens[1] + "." + i + "." + j;
								Enqueue(text);
							}
						}
					}
					return;
				}
				else
				{
					try
					{
						tmp3 = Convert.ToUInt32(tokens[2]);
					}
					catch
					{
						invalid = true;
					}

					if(tmp3 > 255 || invalid == true)
					{
						MessageBox.Show(this, address + " is not a valid network range and will be ignored.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}

					if(tokens[3] == "*")
					{
						for(int j = 1; j < 255; j++)
						{
							text = tokens[0] + "." + tokens[1] + "." + tokens[2] + "." + j;
							Enqueue(text);
						}
					}
				}
			}
		}

		private void BuildQueue()
		{					
			addressQueue = new Queue();
			string[] queues = addressBox.Text.Split(new char[] {';'});
			foreach(string q in queues)
			{
				string trimq = q.Trim();

				if (trimq.IndexOf('*') != -1)
				{

					if(trimq.IndexOf('-') == -1)
						HandleWildCards(trimq);
				}
				else if (trimq.IndexOf('-') != -1)
				{
					HandleRange(trimq);
				}
				else if (trimq.Length > 0)
				{
					Enqueue(trimq);
				}
			}
		}

		/// <summary>
		/// For Verify, every listed address is queued again, including rows marked invalid or
		/// failed, and GetVersions then reuses each row's stored credentials.
		/// </summary>
		private void BuildQueueFromTable()
		{					
			addressQueue = new Queue();
			foreach(ListViewItem item in riloeList.Items)
			{
				Enqueue(item.SubItems[0].Text);
			}
		}

		private void LatchSettings()
		{
			try
			{
				Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
				// Writing under HKLM needs write access. Only UnauthorizedAccessException and
				// SecurityException are caught, so that a non-admin user can still scan without
				// saving settings.
				Microsoft.Win32.RegistryKey hklmSoftware = hklm.OpenSubKey("Software", true);
				// CreateSubKey opens the key if it already exists, so repeated scans overwrite the
				// same two values.
				Microsoft.Win32.RegistryKey hklmSKH = hklmSoftware.CreateSubKey("MellaDor");
				Microsoft.Win32.RegistryKey hklmSKHS = hklmSKH.CreateSubKey("MPScanner");
				hklmSKHS.SetValue("addresses", addressBox.Text);
				hklmSKHS.SetValue("loginName", loginName.Text);
				hklmSKHS.Close();
				hklmSKH.Close();
				hklmSoftware.Close();
			}
			catch(UnauthorizedAccessException)
			{
			}
			catch(System.Security.SecurityException)
			{
			}
		}

		/// <summary>
		/// Find and Verify save the settings and start a new scan thread. Any other caption, which
		/// is "Stop" during a scan, turns it into a disabled "Wait" until ScanThread re-enables it
		/// and sets the caption.
		/// </summary>
		private void startButton_Click(object sender, System.EventArgs e)
		{
			statusBar.Text = "";

			if(startButton.Text == "Find")
			{
				LatchSettings();
				updateWizardPages = true;
				startButton.Text = "Stop";
				BuildQueue();
				scanThread = new Thread(new ThreadStart(ScanThread));
				scanThread.Start();
			}
			else if(startButton.Text == "Verify")
			{
				LatchSettings();
				updateWizardPages = true;
				startButton.Text = "Stop";
				BuildQueueFromTable();
				scanThread = new Thread(new ThreadStart(ScanThread));
				scanThread.Start();
			}
			else
			{
				startButton.Enabled = false;
				startButton.Text = "Wait";
			}
		}

		/// <summary>
		/// Acts only while a scan is dispatching, by simulating the same click that the Stop
		/// caption would get.
		/// </summary>
		public void Stop()
		{
			if(startButton.Text == "Stop")
				startButton.PerformClick();
		}

		public bool UpdateWizardPages
		{
			get
			{
				return updateWizardPages;
			}
			set
			{
				updateWizardPages = value;
			}
		}

		/// <summary>
		/// Fixed heading and description text that the page exposes.
		/// </summary>
		public string title
		{
			get
			{
				return "Find Management Processors";
			}
		}

		public string description
		{
			get
			{
				return "Scan network addresses and subnets to find all management processors that you wish to directory enable.";
			}
		}

		private void riloeList_ItemActivate(object sender, System.EventArgs e)
		{
			try 
			{
				Process proc = new Process();
				// The activated row's first column, the address, is opened as an http URL with the
				// shell's default handler; any failure is ignored.
				proc.StartInfo.FileName = "http://" + riloeList.SelectedItems[0].Text;
				proc.StartInfo.Verb = "open";
				proc.StartInfo.UseShellExecute = true;
				proc.Start();
				proc.Close();
			}
			catch
			{
			}
		}

		private void importButton_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

			openFileDialog1.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
			openFileDialog1.FilterIndex = 1;
			openFileDialog1.DefaultExt = "txt";
			openFileDialog1.RestoreDirectory = true;
			openFileDialog1.CheckFileExists = true;

			if(openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				using(StreamReader sr = new StreamReader(openFileDialog1.OpenFile()))
				{
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						if(line != "")
						{
							string[] tokens = line.Split(new char[]{';', ','}, 7);

							// Lines with fewer than six fields are skipped silently, and an
							// imported row replaces a listed row with the same address.
							if(tokens.Length >= 6 && tokens.Length <= 7)
							{
								ListViewItem item = new ListViewItem(tokens[0]);
								item.SubItems.Add(tokens[1]);
								item.SubItems.Add(tokens[2]);
								item.SubItems.Add(tokens[3]);
								if (tokens.Length == 7)
									item.SubItems.Add(tokens[6]);
								else
									item.SubItems.Add("");
								item.SubItems.Add(tokens[4]);
								item.SubItems.Add(tokens[5]);

								foreach(ListViewItem anyItem in riloeList.Items)
									if(anyItem.SubItems[0].Text == item.SubItems[0].Text)
										anyItem.Remove();

								riloeList.Items.Add(item);
								riloeList.Sort();
							}
						}
					}
				}
				// Once any rows are present, the page switches to Verify and the address box is
				// locked.
				if(riloeList.Items.Count > 0)
					ChangeMode(MODE.update);
			}
		}

		private void exportButton_Click(object sender, System.EventArgs e)
		{
			// The warning dialog is shown before the file is chosen unless SkipWarning is set.
			SavePasswords savePasswordForm = new SavePasswords();
			if(!savePasswordForm.SkipWarning)
				savePasswordForm.ShowDialog();

			System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();

			saveFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
			saveFileDialog1.FilterIndex = 1;
			saveFileDialog1.RestoreDirectory = true;
			saveFileDialog1.DefaultExt = "txt";
			saveFileDialog1.CreatePrompt = true;

			if(saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				using(StreamWriter sw = new StreamWriter(saveFileDialog1.OpenFile()))
				{
					foreach(ListViewItem item in riloeList.Items)
					{
						// Rows with fewer than seven sub-items, such as "Invalid Address" rows,
						// and "Unknown" rows are not written. The field order matches what import
						// reads back.
						if(item.SubItems.Count > 6 && item.SubItems[1].Text != "Unknown")
						{
							sw.Write(item.SubItems[0].Text);
							sw.Write(";" + item.SubItems[1].Text);
							sw.Write(";" + item.SubItems[2].Text);
							sw.Write(";" + item.SubItems[3].Text);
							sw.Write(";" + item.SubItems[5].Text);
							sw.Write(";" + item.SubItems[6].Text);
							sw.Write(";" + item.SubItems[4].Text);
							sw.WriteLine("");
						}
					}
				}
			}
		}

		private void clearButton_Click(object sender, System.EventArgs e)
		{
			ChangeMode(MODE.start);
		}

		/// <summary>
		/// Only start and update change anything. Start clears all rows and re-enables the address
		/// box. Update sets the caption to Verify and locks the box, so the next scan uses the
		/// listed rows.
		/// </summary>
		private void ChangeMode(MODE mode)
		{
			//Change mode
			switch(mode)
			{
				//Start Searching
				case MODE.start:
				{
					riloeList.Items.Clear();
					startButton.Text = "Find";
					addressBox.Enabled = true;
					break;
				}	
				case MODE.busy:
				{
					break;
				}
				case MODE.update:
				{
					startButton.Text = "Verify";
					addressBox.Enabled = false;
					break;
				}	
				default:	
				{
					break;
				}
			}
		}
	}
}
