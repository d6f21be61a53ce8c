/*
 * Lets the user pick firmware image files for four management processor types and upgrades the
 * checked rows of firmwareView in parallel. The Upgrade button saves the paths to the registry and
 * starts a thread that locks the page's buttons, loads only the needed images on the UI thread,
 * then queues one ProgramMP work item per row. Each work item updates its row through Invoke,
 * sends the image for its type, polls for the new version and steps the progress bar. The image
 * buffers and the semaphore are fields shared by all work items. The saved paths are read back
 * from the registry when the page is built.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.IO;
using Microsoft.Win32;

namespace OBVOVIK {
public class Firmware : System.Windows.Forms.UserControl {
	private System.Windows.Forms.Label label8;
	private System.Windows.Forms.Label label7;
	private System.Windows.Forms.Label label6;
	private System.Windows.Forms.ColumnHeader columnHeader1;
	private System.Windows.Forms.ColumnHeader columnHeader2;
	private System.Windows.Forms.ColumnHeader columnHeader3;
	private System.Windows.Forms.GroupBox groupBox1;
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.Button riloe2Button;
	private System.Windows.Forms.Button riloeButton;
	private System.Windows.Forms.Button iloButton;
	private System.Windows.Forms.OpenFileDialog openFileDialog;
	private System.Windows.Forms.TextBox riloe2Box;
	private System.Windows.Forms.TextBox riloeBox;
	private System.Windows.Forms.TextBox iloBox;
	/// <summary>
	/// Public, so rows are added by other code. Sub-items are 0 address, 1 processor type, 2
	/// version and 3 results, plus 4 and 5, which are passed with the address to RemoteXML and
	/// Version.
	/// </summary>
	public System.Windows.Forms.ListView firmwareView;
	private System.Windows.Forms.Button clearButton;
	private System.Windows.Forms.Button selectButton;
	private System.Windows.Forms.Button firmwareButton;
	private System.Windows.Forms.ProgressBar overallProgressBar;
	private System.Windows.Forms.ColumnHeader columnHeader4;
	/// <summary>
	/// Set from the constructor argument; it belongs to the host and is only switched on and off
	/// here.
	/// </summary>
	private System.Windows.Forms.Button cancelButton;
	/// <summary>
	/// Created in LoadThreadPool before any work is queued, and used by every ProgramMP call in its
	/// finally.
	/// </summary>
	private CountingSemaphore semaphore;
	/// <summary>
	/// Image buffers and byte counts per type. LoadImages fills them before any worker is queued,
	/// and they are passed by ref to every worker of that type. A type with no checked row keeps
	/// whatever an earlier run left.
	/// </summary>
	private byte[] iloImage;
	private int	iloCount;
	private byte[] ilo2Image;
	private int	ilo2Count;
	private byte[] riloeImage;
	private int	riloeCount;
	private byte[] riloe2Image;
	private System.Windows.Forms.HelpProvider helpProvider1;
	private System.Windows.Forms.Button ilo2Button;
	private System.Windows.Forms.Label label2;
	private System.Windows.Forms.TextBox ilo2Box;
	private int riloe2Count;
	private System.ComponentModel.IContainer components = null;

	/// <summary>
	/// Any exception while reading the saved paths is swallowed. A missing key or value therefore
	/// leaves the remaining boxes as they are, and the page still opens.
	/// </summary>
	public Firmware(ref Button cancelButton) {
		InitializeComponent();
		this.cancelButton = cancelButton;
		try {
		    RegistryKey root = Registry.LocalMachine;
			RegistryKey key = root.OpenSubKey("Software\\MellaDor\\MPScanner");
			if (key != null) {
			    iloBox.Text = key.GetValue("iloFwPath").ToString();
			    ilo2Box.Text = key.GetValue("ilo2FwPath").ToString();
			    riloeBox.Text = key.GetValue("riloeFwPath").ToString();
			    riloe2Box.Text = key.GetValue("riloe2FwPath").ToString();
			    key.Close();
			}
		} catch {
		}
	}

public string title {
	get {return "Upgrade Firmware on Management Processors";}
}
public string description {
	get {return "Select the management processors that will have their firmware upgraded.";}
}

/// <summary>
/// Disables the host's cancel button and every button on the page during a run. ResumeNavigation is
/// its exact inverse and runs in LoadThreadPool's finally, so the buttons return even when loading
/// fails.
/// </summary>
private void StopNavigation() {
	cancelButton.Enabled = false;
	firmwareButton.Enabled = false;
	selectButton.Enabled = false;
	clearButton.Enabled = false;
	riloe2Button.Enabled = false;
	riloeButton.Enabled = false;
	iloButton.Enabled = false;
	ilo2Button.Enabled = false;
}
private void ResumeNavigation() {
	cancelButton.Enabled = true;
	firmwareButton.Enabled = true;
	selectButton.Enabled = true;
	clearButton.Enabled = true;
	riloe2Button.Enabled = true;
	riloeButton.Enabled = true;
	iloButton.Enabled = true;
	ilo2Button.Enabled = true;
}

/// <summary> 
/// Clean up any resources being used.
/// </summary>
protected override void Dispose( bool disposing ) {
	if( disposing ){
		if(components != null){
			components.Dispose();
		}
	}
	base.Dispose( disposing );
}

#region Windows Form Designer generated code
/// <summary> 
/// Required method for Designer support - do not modify 
/// the contents of this method with the code editor.
/// </summary>
private void InitializeComponent() {
	this.riloe2Box = new System.Windows.Forms.TextBox();
	this.riloeBox = new System.Windows.Forms.TextBox();
	this.riloe2Button = new System.Windows.Forms.Button();
	this.riloeButton = new System.Windows.Forms.Button();
	this.iloBox = new System.Windows.Forms.TextBox();
	this.label8 = new System.Windows.Forms.Label();
	this.label7 = new System.Windows.Forms.Label();
	this.label6 = new System.Windows.Forms.Label();
	this.iloButton = new System.Windows.Forms.Button();
	this.firmwareButton = new System.Windows.Forms.Button();
	this.firmwareView = new System.Windows.Forms.ListView();
	this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
	this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
	this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
	this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
	this.clearButton = new System.Windows.Forms.Button();
	this.selectButton = new System.Windows.Forms.Button();
	this.groupBox1 = new System.Windows.Forms.GroupBox();
	this.ilo2Box = new System.Windows.Forms.TextBox();
	this.ilo2Button = new System.Windows.Forms.Button();
	this.label2 = new System.Windows.Forms.Label();
	this.label1 = new System.Windows.Forms.Label();
	this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
	this.overallProgressBar = new System.Windows.Forms.ProgressBar();
	this.helpProvider1 = new System.Windows.Forms.HelpProvider();
	this.groupBox1.SuspendLayout();
	this.SuspendLayout();
	// 
	// riloe2Box
	// 
	this.helpProvider1.SetHelpString(this.riloe2Box, "This is the path to a RILOE II firmware image. To support directories, this must" +
		" be version 1.10 or later.");
	this.riloe2Box.Location = new System.Drawing.Point(104, 112);
	this.riloe2Box.Name = "riloe2Box";
	this.helpProvider1.SetShowHelp(this.riloe2Box, true);
	this.riloe2Box.Size = new System.Drawing.Size(176, 20);
	this.riloe2Box.TabIndex = 32;
	this.riloe2Box.Text = "";
	// 
	// riloeBox
	// 
	this.helpProvider1.SetHelpString(this.riloeBox, "This is the path to a RILOE firmware image. To support directories, this must be" +
		" version 2.50 or later.");
	this.riloeBox.Location = new System.Drawing.Point(104, 80);
	this.riloeBox.Name = "riloeBox";
	this.helpProvider1.SetShowHelp(this.riloeBox, true);
	this.riloeBox.Size = new System.Drawing.Size(176, 20);
	this.riloeBox.TabIndex = 31;
	this.riloeBox.Text = "";
	// 
	// riloe2Button
	// 
	this.helpProvider1.SetHelpString(this.riloe2Button, "Pressing this button brings up a File Open dialog box that allows the firmware im" +
		"age to be searched for.");
	this.riloe2Button.Location = new System.Drawing.Point(288, 112);
	this.riloe2Button.Name = "riloe2Button";
	this.helpProvider1.SetShowHelp(this.riloe2Button, true);
	this.riloe2Button.Size = new System.Drawing.Size(56, 23);
	this.riloe2Button.TabIndex = 30;
	this.riloe2Button.Text = "Browse";
	this.riloe2Button.Click += new System.EventHandler(this.riloe2Button_Click);
	// 
	// riloeButton
	// 
	this.helpProvider1.SetHelpString(this.riloeButton, "Pressing this button brings up a File Open dialog box that allows the firmware im" +
		"age to be searched for.");
	this.riloeButton.Location = new System.Drawing.Point(288, 80);
	this.riloeButton.Name = "riloeButton";
	this.helpProvider1.SetShowHelp(this.riloeButton, true);
	this.riloeButton.Size = new System.Drawing.Size(56, 23);
	this.riloeButton.TabIndex = 29;
	this.riloeButton.Text = "Browse";
	this.riloeButton.Click += new System.EventHandler(this.riloeButton_Click);
	// 
	// iloBox
	// 
	this.helpProvider1.SetHelpString(this.iloBox, "This is the path to an iLO firmware image. To support directories, this must be v" +
		"ersion 1.40 or later.");
	this.iloBox.Location = new System.Drawing.Point(104, 16);
	this.iloBox.Name = "iloBox";
	this.helpProvider1.SetShowHelp(this.iloBox, true);
	this.iloBox.Size = new System.Drawing.Size(176, 20);
	this.iloBox.TabIndex = 26;
	this.iloBox.Text = "";
	// 
	// label8
	// 
	this.label8.Location = new System.Drawing.Point(24, 112);
	this.label8.Name = "label8";
	this.label8.Size = new System.Drawing.Size(72, 23);
	this.label8.TabIndex = 25;
	this.label8.Text = "RILOE II FW";
	// 
	// label7
	// 
	this.label7.Location = new System.Drawing.Point(24, 80);
	this.label7.Name = "label7";
	this.label7.Size = new System.Drawing.Size(72, 23);
	this.label7.TabIndex = 24;
	this.label7.Text = "RILOE FW";
	// 
	// label6
	// 
	this.label6.Location = new System.Drawing.Point(24, 16);
	this.label6.Name = "label6";
	this.label6.Size = new System.Drawing.Size(72, 23);
	this.label6.TabIndex = 23;
	this.label6.Text = "iLO FW";
	// 
	// iloButton
	// 
	this.helpProvider1.SetHelpString(this.iloButton, "Pressing this button brings up a File Open dialog box that allows the firmware im" +
		"age to be searched for.");
	this.iloButton.Location = new System.Drawing.Point(288, 16);
	this.iloButton.Name = "iloButton";
	this.helpProvider1.SetShowHelp(this.iloButton, true);
	this.iloButton.Size = new System.Drawing.Size(56, 23);
	this.iloButton.TabIndex = 28;
	this.iloButton.Text = "Browse";
	this.iloButton.Click += new System.EventHandler(this.iloButton_Click);
	// 
	// firmwareButton
	// 
	this.firmwareButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
	this.helpProvider1.SetHelpString(this.firmwareButton, "Pressing this button starts the firmware upgrade process. Multiple firmware upgr" +
		"ades will be initiated. Typically, up to 25 firmware upgrades will be in progre" +
		"ss at any given time. This process must not be interrupted once it has started" +
		".");
	this.firmwareButton.Location = new System.Drawing.Point(392, 104);
	this.firmwareButton.Name = "firmwareButton";
	this.helpProvider1.SetShowHelp(this.firmwareButton, true);
	this.firmwareButton.Size = new System.Drawing.Size(160, 23);
	this.firmwareButton.TabIndex = 27;
	this.firmwareButton.Text = "Upgrade Firmware";
	this.firmwareButton.Click += new System.EventHandler(this.firmwareButton_Click);
	// 
	// firmwareView
	// 
	this.firmwareView.CheckBoxes = true;
	this.firmwareView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					this.columnHeader1,
																					this.columnHeader2,
																					this.columnHeader3,
																					this.columnHeader4});
	this.firmwareView.FullRowSelect = true;
	this.firmwareView.GridLines = true;
	this.firmwareView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
	this.firmwareView.Location = new System.Drawing.Point(8, 8);
	this.firmwareView.Name = "firmwareView";
	this.firmwareView.Size = new System.Drawing.Size(568, 248);
	this.firmwareView.TabIndex = 35;
	this.firmwareView.View = System.Windows.Forms.View.Details;
	// 
	// columnHeader1
	// 
	this.columnHeader1.Text = "Network Address";
	this.columnHeader1.Width = 140;
	// 
	// columnHeader2
	// 
	this.columnHeader2.Text = "Mgmt Processor";
	this.columnHeader2.Width = 100;
	// 
	// columnHeader3
	// 
	this.columnHeader3.Text = "Firmware Version";
	this.columnHeader3.Width = 97;
	// 
	// columnHeader4
	// 
	this.columnHeader4.Text = "Results";
	this.columnHeader4.Width = 210;
	// 
	// clearButton
	// 
	this.helpProvider1.SetHelpString(this.clearButton, "Pressing this button deselects all of the management processors on this page.");
	this.clearButton.Location = new System.Drawing.Point(112, 264);
	this.clearButton.Name = "clearButton";
	this.helpProvider1.SetShowHelp(this.clearButton, true);
	this.clearButton.Size = new System.Drawing.Size(72, 23);
	this.clearButton.TabIndex = 36;
	this.clearButton.Text = "Uncheck All";
	this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
	// 
	// selectButton
	// 
	this.helpProvider1.SetHelpString(this.selectButton, "Pressing this button selects all of the management processors on this page.");
	this.selectButton.Location = new System.Drawing.Point(32, 264);
	this.selectButton.Name = "selectButton";
	this.helpProvider1.SetShowHelp(this.selectButton, true);
	this.selectButton.Size = new System.Drawing.Size(72, 23);
	this.selectButton.TabIndex = 37;
	this.selectButton.Text = "Check All";
	this.selectButton.Click += new System.EventHandler(this.selectButton_Click);
	// 
	// groupBox1
	// 
	this.groupBox1.Controls.Add(this.ilo2Box);
	this.groupBox1.Controls.Add(this.ilo2Button);
	this.groupBox1.Controls.Add(this.label2);
	this.groupBox1.Controls.Add(this.label1);
	this.groupBox1.Controls.Add(this.label7);
	this.groupBox1.Controls.Add(this.iloBox);
	this.groupBox1.Controls.Add(this.riloe2Button);
	this.groupBox1.Controls.Add(this.label8);
	this.groupBox1.Controls.Add(this.riloe2Box);
	this.groupBox1.Controls.Add(this.riloeButton);
	this.groupBox1.Controls.Add(this.iloButton);
	this.groupBox1.Controls.Add(this.label6);
	this.groupBox1.Controls.Add(this.riloeBox);
	this.groupBox1.Controls.Add(this.firmwareButton);
	this.groupBox1.Location = new System.Drawing.Point(8, 296);
	this.groupBox1.Name = "groupBox1";
	this.groupBox1.Size = new System.Drawing.Size(568, 144);
	this.groupBox1.TabIndex = 38;
	this.groupBox1.TabStop = false;
	// 
	// ilo2Box
	// 
	this.helpProvider1.SetHelpString(this.ilo2Box, "This is the path to an iLO firmware image. To support directories, this must be v" +
		"ersion 1.40 or later.");
	this.ilo2Box.Location = new System.Drawing.Point(104, 48);
	this.ilo2Box.Name = "ilo2Box";
	this.helpProvider1.SetShowHelp(this.ilo2Box, true);
	this.ilo2Box.Size = new System.Drawing.Size(176, 20);
	this.ilo2Box.TabIndex = 37;
	this.ilo2Box.Text = "";
	// 
	// ilo2Button
	// 
	this.helpProvider1.SetHelpString(this.ilo2Button, "Pressing this button brings up a File Open dialog box that allows the firmware im" +
		"age to be searched for.");
	this.ilo2Button.Location = new System.Drawing.Point(288, 48);
	this.ilo2Button.Name = "ilo2Button";
	this.helpProvider1.SetShowHelp(this.ilo2Button, true);
	this.ilo2Button.Size = new System.Drawing.Size(56, 23);
	this.ilo2Button.TabIndex = 38;
	this.ilo2Button.Text = "Browse";
	this.ilo2Button.Click += new System.EventHandler(this.ilo2Button_Click);
	// 
	// label2
	// 
	this.label2.Location = new System.Drawing.Point(24, 48);
	this.label2.Name = "label2";
	this.label2.Size = new System.Drawing.Size(72, 23);
	this.label2.TabIndex = 36;
	this.label2.Text = "iLO2 FW";
	// 
	// label1
	// 
	this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
	this.label1.Location = new System.Drawing.Point(392, 40);
	this.label1.Name = "label1";
	this.label1.Size = new System.Drawing.Size(168, 56);
	this.label1.TabIndex = 35;
	this.label1.Text = "Do not exit this application or interrupt this process once it has started.";
	this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
	// 
	// overallProgressBar
	// 
	this.overallProgressBar.Location = new System.Drawing.Point(200, 264);
	this.overallProgressBar.Name = "overallProgressBar";
	this.overallProgressBar.Size = new System.Drawing.Size(368, 24);
	this.overallProgressBar.TabIndex = 39;
	// 
	// Firmware
	// 
	this.Controls.Add(this.overallProgressBar);
	this.Controls.Add(this.groupBox1);
	this.Controls.Add(this.selectButton);
	this.Controls.Add(this.clearButton);
	this.Controls.Add(this.firmwareView);
	this.Name = "Firmware";
	this.Size = new System.Drawing.Size(584, 448);
	this.groupBox1.ResumeLayout(false);
	this.ResumeLayout(false);

}
#endregion

private void LatchSettings() {
	try {
		RegistryKey root = Registry.LocalMachine;
		// Opening Software for writing needs administrator rights. Only
		// UnauthorizedAccessException and SecurityException are caught here, so other registry
		// errors reach the click handler.
		RegistryKey key = root.OpenSubKey("Software", true);
		RegistryKey key2 = key.CreateSubKey("MellaDor");
		RegistryKey key3 = key2.CreateSubKey("MPScanner");
		key3.SetValue("iloFwPath",		iloBox.Text);
		key3.SetValue("ilo2FwPath",		ilo2Box.Text);
		key3.SetValue("riloeFwPath",	riloeBox.Text);
		key3.SetValue("riloe2FwPath",	riloe2Box.Text);
		key3.Close();
		key2.Close();
		key.Close();
	} catch (UnauthorizedAccessException) {
	} catch (System.Security.SecurityException) {
	}
}

/// <summary>
/// The four Browse handlers share one OpenFileDialog, so each resets its Filter before showing it;
/// only the RILOE II filter looks for .brk files. Cancelling leaves the box unchanged.
/// </summary>
private void iloButton_Click(object sender, System.EventArgs e) {
	this.openFileDialog.Filter = "iLO Firmware Images (*.bin)|*.bin|All files (*.*)|*.*";
	if (this.openFileDialog.ShowDialog() == DialogResult.OK) {
		iloBox.Text = this.openFileDialog.FileName;
	}
}

private void ilo2Button_Click(object sender, System.EventArgs e) {
	this.openFileDialog.Filter = "iLO2 Firmware Images (*.bin)|*.bin|All files (*.*)|*.*";
	if (this.openFileDialog.ShowDialog() == DialogResult.OK) {
		ilo2Box.Text = this.openFileDialog.FileName;
	}
}

private void riloeButton_Click(object sender, System.EventArgs e) {
	this.openFileDialog.Filter = "RILOE Firmware Images (*.bin)|*.bin|All files (*.*)|*.*";
	if (this.openFileDialog.ShowDialog() == DialogResult.OK) {
		riloeBox.Text = this.openFileDialog.FileName;
	}
}

private void riloe2Button_Click(object sender, System.EventArgs e) {
	this.openFileDialog.Filter = "RILOE II Firmware Images (*.brk)|*.brk|All files (*.*)|*.*";
	if (this.openFileDialog.ShowDialog() == DialogResult.OK) {
		riloe2Box.Text = this.openFileDialog.FileName;
	}
}

private void clearButton_Click(object sender, System.EventArgs e) {
	foreach (ListViewItem itm in firmwareView.Items) {
		itm.Checked = false;
	}
}

private void selectButton_Click(object sender, System.EventArgs e) {
	foreach (ListViewItem itm in firmwareView.Items) {
		itm.Checked = true;
	}
}

/// <summary>
/// Runs on a pool thread, once for every row, checked or not. Unchecked rows are only marked
/// Skipped. Checked rows get their version bracketed, the image for their type sent, and the new
/// version polled.
/// </summary>
private void ProgramMP(System.Object obj) {
try {
	string	pType			= "";
	Version	Ver				= null;
	ListViewItem itm		= (ListViewItem)obj;
	// Row text is changed from pool threads, so every change is made through Invoke, on the
	// page's own thread, which also keeps updates from different rows from interleaving.
	Invoke(new MethodInvoker(delegate {
		// Set first so unchecked rows still show a result; checked rows overwrite it below.
		itm.SubItems[3].Text = "Skipped";
	}));
	if (itm.Checked) {
		try {
			try {
				Invoke(new MethodInvoker(delegate {
					itm.SubItems[2].Text = "(" + itm.SubItems[2].Text + ")";
					itm.SubItems[3].Text = "Programming.";
					// pType is read inside the Invoke, so it is set before the comparisons below
					// run.
					pType = itm.SubItems[1].Text;
				}));
				using (RemoteXML remote = new RemoteXML(
					itm.SubItems[0].Text,
					itm.SubItems[4].Text,
					itm.SubItems[5].Text)) {
					// Types are compared exactly here, while LoadImages compares in upper case. A
					// type matching none of the four sends nothing but still polls and ends as
					// Done.
					if (pType == "iLO") {
						remote.UpdateFirmware(ref iloImage, iloCount, 200);
					} else if (pType == "iLO2") {
						remote.UpdateFirmware(ref ilo2Image, ilo2Count, 350);
					} else if (pType == "RILOE") {
						remote.UpdateFirmware(ref riloeImage, riloeCount, 350);
					} else if (pType == "RILOE II") {
						remote.UpdateFirmware(ref riloe2Image, riloe2Count, 300);
					}
				}
				// Polls up to 20 times, 15 seconds apart, so the wait is at most about 20 × 15 =
				// 300 seconds. A reply with a non-empty processor name ends the loop at once,
				// skipping the sleep; failures are traced and retried.
				for (int times = 0; times < 20; times++) {
					try {
						Ver = new Version(
							itm.SubItems[0].Text,
							itm.SubItems[4].Text,
							itm.SubItems[5].Text);
						if (Ver.ManagementProcessor != "") {
							Invoke(new MethodInvoker(delegate {
								itm.SubItems[2].Text = Ver.FirmwareVersion;
							}));
							break;
						}
					} catch {
						// Keeps trace lines from concurrent workers from interleaving.
						lock (this) {
							Trace.WriteLine(itm.SubItems[0].Text + ": Unable to get new firmware revision.");
						}
					}
					Thread.Sleep(15000);
				}
				// Written whether or not a new version was read; if none was, the old version
				// stays in brackets.
				Invoke(new MethodInvoker(delegate {
					itm.SubItems[3].Text = "Done.";
				}));
			} catch (Exception exc) {
				// An upgrade error replaces the Results text with its message and skips polling.
				Invoke(new MethodInvoker(delegate {
					itm.SubItems[3].Text = exc.Message;
					Trace.Write(exc.Message);  Trace.WriteLine("");
					Trace.Write(exc.StackTrace);  Trace.WriteLine("");
				}));
			}
		} finally {
			// Runs for every checked row, failed or not, so the bar reaches the Maximum set from
			// CheckedItems.Count. With 5 rows and 3 checked, three steps fill it.
			Invoke(new MethodInvoker(delegate {
				overallProgressBar.PerformStep();
			}));
		}
	}
} finally {
	// Reached for every row, checked or not, matching the semaphore built with the count of all
	// items.
	lock (this) {
		semaphore.V();
	}
}
}

/// <summary>
/// Reads only the image files whose type appears on at least one checked row, comparing in upper
/// case. Each file is read with a single Read into a fixed-size buffer, and the count keeps the
/// bytes actually returned; a larger file is cut at the buffer length.
/// </summary>
private void LoadImages() {
	bool doilo			= false;
	bool doilo2			= false;
	bool doriloe		= false;
	bool doriloe2		= false;
	FileStream iloSR		= null;
	FileStream iloSR2		= null;
	FileStream riloeSR		= null;
	FileStream riloe2SR		= null;

	foreach (ListViewItem itm in firmwareView.Items) {
		if(itm.Checked){
			if(itm.SubItems[1].Text.ToUpper() == "ILO" ) {
				doilo = true;
			} else if(itm.SubItems[1].Text.ToUpper() == "ILO2") {
				doilo2 = true;
			} else if(itm.SubItems[1].Text.ToUpper() == "RILOE") {
				doriloe = true;
			} else if(itm.SubItems[1].Text.ToUpper() == "RILOE II") {
				doriloe2 = true;
			}
		}
	}
	try {
		if(doilo) {
			iloSR		= new FileStream(iloBox.Text, FileMode.Open, FileAccess.Read);
			iloImage	= new byte[2101248];
			iloCount	= iloSR.Read(iloImage, 0, iloImage.Length);
		}
		if(doilo2) {
			iloSR2		= new FileStream(ilo2Box.Text, FileMode.Open, FileAccess.Read);
			// The buffer is 8 bytes past the 4194304 limit. An oversized file therefore reads more
			// than 4194304 bytes and trips the check below, which only warns while the run goes
			// on.
			ilo2Image	= new byte[4194312];
			ilo2Count	= iloSR2.Read(ilo2Image, 0, ilo2Image.Length);
			if (	ilo2Count < 2162688			||
				ilo2Count > 4194304)
			{
				System.Windows.Forms.MessageBox.Show(this, "The iLO-2 image is not the expected size.");
			}
		}
		if(doriloe) {
			riloeSR		= new FileStream(riloeBox.Text, FileMode.Open, FileAccess.Read);
			riloeImage	= new byte[2101248];
			riloeCount	= riloeSR.Read(riloeImage, 0, riloeImage.Length);
		}
		if(doriloe2) {
			riloe2SR	= new FileStream(riloe2Box.Text, FileMode.Open, FileAccess.Read);
			riloe2Image	= new byte[2101248];
			riloe2Count	= riloe2SR.Read(riloe2Image, 0, riloe2Image.Length);
		}
	} catch(FileNotFoundException FNF) {
		// Each error is shown here on the UI thread, then rethrown so that LoadThreadPool queues
		// no work.
		System.Windows.Forms.MessageBox.Show(this, "Unable to find " + FNF.FileName + ".", "Error",
			System.Windows.Forms.MessageBoxButtons.OK,
			System.Windows.Forms.MessageBoxIcon.Error);
		throw;
	} catch (Exception Exc) {
		System.Windows.Forms.MessageBox.Show(this, Exc.Message, "Error",
			System.Windows.Forms.MessageBoxButtons.OK,
			System.Windows.Forms.MessageBoxIcon.Error);
		throw;
	} finally {
		// Streams are closed on success and failure; types with no checked row leave theirs null.
		if(iloSR	!= null) iloSR.Close();
		if(iloSR2	!= null) iloSR2.Close();
		if(riloeSR	!= null) riloeSR.Close();
		if(riloe2SR	!= null) riloe2SR.Close();
	}
}

private void LoadThreadPool() {
	// This runs on its own thread, so the page's controls are changed through Invoke.
	Invoke(new MethodInvoker(StopNavigation));
	try {
		try {
			// LoadImages runs inside this Invoke so that its message boxes belong to the UI
			// thread. An exception it rethrows comes out of Invoke and reaches the catch below,
			// which only traces it.
			Invoke(new MethodInvoker(delegate {
				LoadImages();

				overallProgressBar.Maximum	= firmwareView.CheckedItems.Count;
				overallProgressBar.Step		= 1;
				overallProgressBar.Value		= 0;
			}));

			// Created before any item is queued, because every ProgramMP uses this field in its
			// finally. It is sized to all items, not just the checked ones, since every item is
			// queued.
			semaphore					= new CountingSemaphore(firmwareView.Items.Count);

			foreach (ListViewItem itm in firmwareView.Items) {
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProgramMP), itm);
			}

			semaphore.B();
		} catch (Exception exc) {
			Trace.Write(exc.Message);  Trace.WriteLine("");
			Trace.Write(exc.StackTrace);  Trace.WriteLine("");
		}
	} finally {
		Invoke(new MethodInvoker(ResumeNavigation));
	}
}

private void firmwareButton_Click(object sender, System.EventArgs e) {
	// The paths are saved before the run begins, so they persist even if loading fails.
	LatchSettings();
	// The button is off at once, so a second click cannot start a second run.
	firmwareButton.Enabled = false;
	Thread t = new Thread(new ThreadStart(this.LoadThreadPool));
	t.Start();
}
}
}
