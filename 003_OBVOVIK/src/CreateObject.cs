/*
 * A wizard page that collects directory server credentials, a container DN and one or more role
 * DNs, then creates a directory object for each management processor row in riloeListObj. The
 * constructor restores saved settings from the local-machine registry, and LatchSettings writes
 * them back when an update starts. The create button checks the fields, disables itself and starts
 * a worker thread running UpdateDirThread. That thread reaches every control through Invoke,
 * builds each row's DN from its Name column and the container, and calls
 * Directories.CreateMPObject. The host's previous and next buttons are held here so the run can
 * disable them and its finally block can re-enable them.
 */
#pragma warning disable 0108
namespace OBVOVIK{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Data;
    public class CreateObject : System.Windows.Forms.UserControl{
        /// <summary>
        /// Columns are address, name, management processor and DN in that order; the update reads
        /// subitem 1 as the object's CN and overwrites subitem 3 with the built DN.
        /// </summary>
        public System.Windows.Forms.ListView riloeListObj;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button createMPObjects;
        private System.Windows.Forms.Button nextButton;
        private System.Windows.Forms.Button prevButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox dirLoginName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox dirAddress;
        private System.Windows.Forms.TextBox dirPassword;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TextBox dirPort;
        private System.Windows.Forms.ColumnHeader addressColumn;
        private System.Windows.Forms.ColumnHeader nameColumn;
        private System.Windows.Forms.ColumnHeader mpColumn;
        private System.Windows.Forms.ColumnHeader dnColumn;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox roleDN;
        private System.Windows.Forms.Button browseDirObj;
        private System.Windows.Forms.Button browseDirRole;
        private System.Windows.Forms.TextBox containerDN;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox ribPassword;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox statusBar;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// InitializeComponent must run before the registry read because it creates the text boxes
        /// the saved values go into, and it hooks dirAddress_TextChanged, which the restore then
        /// fires.
        /// </summary>
        public CreateObject(ref System.Windows.Forms.Button prevButton, ref System.Windows.Forms.Button nextButton){

            // Required for Win Form Designer support
            this.nextButton = nextButton;
            this.prevButton = prevButton;
            InitializeComponent();

            try{
                // get saved settings from the registry
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine;
                // If the key is absent, every field keeps its designer default, such as port 636.
                // A missing value makes ToString throw, and the empty catch then stops loading at
                // that value, so later values stay unset.
                Microsoft.Win32.RegistryKey regKey1 = regKey.OpenSubKey(@"Software\ExampleVendor\MPScanner");
                if(regKey1 != null)
                {
                    // dirAddress is restored first because setting it fires
                    // dirAddress_TextChanged, which clears containerDN and roleDN; restoring those
                    // two afterwards keeps their saved text.
                    this.dirAddress.Text = regKey1.GetValue("dirAddress").ToString();
                    this.dirLoginName.Text = regKey1.GetValue("dirLoginName").ToString();
                    this.dirPort.Text = regKey1.GetValue("dirPort").ToString();
                    this.containerDN.Text = regKey1.GetValue("containerDN").ToString();
                    this.roleDN.Text = regKey1.GetValue("roleDN").ToString();
                }
            }catch{}

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ){
            if(disposing){
                if (components != null){
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.createMPObjects = new System.Windows.Forms.Button();
            this.riloeListObj = new System.Windows.Forms.ListView();
            this.addressColumn = new System.Windows.Forms.ColumnHeader();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.mpColumn = new System.Windows.Forms.ColumnHeader();
            this.dnColumn = new System.Windows.Forms.ColumnHeader();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.dirLoginName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.dirAddress = new System.Windows.Forms.TextBox();
            this.dirPassword = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.dirPort = new System.Windows.Forms.TextBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.roleDN = new System.Windows.Forms.TextBox();
            this.browseDirObj = new System.Windows.Forms.Button();
            this.browseDirRole = new System.Windows.Forms.Button();
            this.containerDN = new System.Windows.Forms.TextBox();
            this.ribPassword = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label17 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.statusBar = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // createMPObjects
            // 
            this.createMPObjects.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.World, ((System.Byte)(0)));
            this.helpProvider1.SetHelpString(this.createMPObjects, "Pressing this button will cause this application to create device objects for e" +
        "ach management processor on this page using the settings on this page. It will a" +
        "lso associate these device objects to the role object provided.");
            this.createMPObjects.Location = new System.Drawing.Point(456, 408);
            this.createMPObjects.Name = "createMPObjects";
            this.helpProvider1.SetShowHelp(this.createMPObjects, true);
            this.createMPObjects.Size = new System.Drawing.Size(120, 40);
            this.createMPObjects.TabIndex = 27;
            this.createMPObjects.Text = "Update Directory";
            this.createMPObjects.Click += new System.EventHandler(this.createMPObjects_Click);
            // 
            // riloeListObj
            // 
            this.riloeListObj.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                            this.addressColumn,
                                                                                            this.nameColumn,
                                                                                            this.mpColumn,
                                                                                            this.dnColumn});
            this.riloeListObj.GridLines = true;
            this.riloeListObj.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.helpProvider1.SetHelpString(this.riloeListObj, "This list shows the setting relevant to directories for each management processor" +
        ". During the updating process, the name field may show [DUP] or [ERR] if the obj" +
        "ect being created already exists or if there is an error. ");
            this.riloeListObj.Location = new System.Drawing.Point(8, 8);
            this.riloeListObj.Name = "riloeListObj";
            this.helpProvider1.SetShowHelp(this.riloeListObj, true);
            this.riloeListObj.Size = new System.Drawing.Size(568, 168);
            this.riloeListObj.TabIndex = 38;
            this.riloeListObj.View = System.Windows.Forms.View.Details;
            // 
            // addressColumn
            // 
            this.addressColumn.Text = "Network Address";
            this.addressColumn.Width = 99;
            // 
            // nameColumn
            // 
            this.nameColumn.Text = "Name";
            this.nameColumn.Width = 100;
            // 
            // mpColumn
            // 
            this.mpColumn.Text = "Mgmt Processor";
            this.mpColumn.Width = 100;
            // 
            // dnColumn
            // 
            this.dnColumn.Text = "Distinguished Name";
            this.dnColumn.Width = 250;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(8, 400);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(440, 8);
            this.progressBar.TabIndex = 38;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.dirLoginName);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.dirAddress);
            this.groupBox1.Controls.Add(this.dirPassword);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label16);
            this.groupBox1.Controls.Add(this.dirPort);
            this.groupBox1.Location = new System.Drawing.Point(8, 184);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(568, 80);
            this.groupBox1.TabIndex = 59;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Directory Server";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 23);
            this.label2.TabIndex = 38;
            this.label2.Text = "Login Name";
            // 
            // dirLoginName
            // 
            this.helpProvider1.SetHelpString(this.dirLoginName, "This is the login name for an account in the directory. Follow the convention for" +
        " the directory in use for this field.");
            this.dirLoginName.Location = new System.Drawing.Point(120, 48);
            this.dirLoginName.Name = "dirLoginName";
            this.helpProvider1.SetShowHelp(this.dirLoginName, true);
            this.dirLoginName.Size = new System.Drawing.Size(168, 20);
            this.dirLoginName.TabIndex = 40;
            this.dirLoginName.Text = "";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(16, 24);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(96, 23);
            this.label4.TabIndex = 37;
            this.label4.Text = "Network Address";
            // 
            // dirAddress
            // 
            this.helpProvider1.SetHelpString(this.dirAddress, "This is the DNS name or IP address of the directory server. If Active Directory," +
        " this may also be the domain name.");
            this.dirAddress.Location = new System.Drawing.Point(120, 24);
            this.dirAddress.Name = "dirAddress";
            this.helpProvider1.SetShowHelp(this.dirAddress, true);
            this.dirAddress.Size = new System.Drawing.Size(288, 20);
            this.dirAddress.TabIndex = 36;
            this.dirAddress.Text = "";
            this.dirAddress.TextChanged += new System.EventHandler(this.dirAddress_TextChanged);
            // 
            // dirPassword
            // 
            this.helpProvider1.SetHelpString(this.dirPassword, "This is the password for an account in the directory.");
            this.dirPassword.Location = new System.Drawing.Point(384, 48);
            this.dirPassword.Name = "dirPassword";
            this.dirPassword.PasswordChar = '*';
            this.helpProvider1.SetShowHelp(this.dirPassword, true);
            this.dirPassword.Size = new System.Drawing.Size(168, 20);
            this.dirPassword.TabIndex = 41;
            this.dirPassword.Text = "";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(320, 48);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(64, 23);
            this.label5.TabIndex = 39;
            this.label5.Text = "Password";
            // 
            // label16
            // 
            this.label16.Location = new System.Drawing.Point(432, 24);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(32, 23);
            this.label16.TabIndex = 48;
            this.label16.Text = "Port";
            // 
            // dirPort
            // 
            this.dirPort.CausesValidation = false;
            this.helpProvider1.SetHelpString(this.dirPort, "This is the SSL port that management processors will use when accessing the direc" +
        "tory. In almost all cases, this is port 636.");
            this.dirPort.Location = new System.Drawing.Point(472, 24);
            this.dirPort.MaxLength = 6;
            this.dirPort.Name = "dirPort";
            this.helpProvider1.SetShowHelp(this.dirPort, true);
            this.dirPort.Size = new System.Drawing.Size(80, 20);
            this.dirPort.TabIndex = 52;
            this.dirPort.Text = "636";
            this.dirPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.dirPort_KeyPress);
            // 
            // roleDN
            // 
            this.helpProvider1.SetHelpString(this.roleDN, "This contains the distinguished name or names of one or more roles these managem" +
        "ent processors will be members of. If your Network Address, Port, Login Name an" +
        "d Password are correct, you may click on \"Browse\" to search for roles in the di" +
        "rectory. If typing in the roles by hand and if more than one role is being enter" +
        "ed, make sure each distinguished name is delimited with a semicolon.");
            this.roleDN.Location = new System.Drawing.Point(120, 48);
            this.roleDN.Multiline = true;
            this.roleDN.Name = "roleDN";
            this.roleDN.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.helpProvider1.SetShowHelp(this.roleDN, true);
            this.roleDN.Size = new System.Drawing.Size(360, 32);
            this.roleDN.TabIndex = 67;
            this.roleDN.Text = "";
            // 
            // browseDirObj
            // 
            this.browseDirObj.Enabled = false;
            this.helpProvider1.SetHelpString(this.browseDirObj, "Pressing this button will bring up a dialog box for navigating to a container. I" +
        "f access is not allowed, please verify that the login credentials on this page a" +
        "re correct.");
            this.browseDirObj.Location = new System.Drawing.Point(488, 24);
            this.browseDirObj.Name = "browseDirObj";
            this.helpProvider1.SetShowHelp(this.browseDirObj, true);
            this.browseDirObj.Size = new System.Drawing.Size(64, 23);
            this.browseDirObj.TabIndex = 63;
            this.browseDirObj.Text = "Browse";
            this.browseDirObj.Click += new System.EventHandler(this.browseDirObj_Click);
            // 
            // browseDirRole
            // 
            this.browseDirRole.Enabled = false;
            this.helpProvider1.SetHelpString(this.browseDirRole, "Pressing this button will bring up a dialog box for navigating to a role object." +
        " If access is not allowed, please verify that the login credentials on this page" +
        " are correct.");
            this.browseDirRole.Location = new System.Drawing.Point(488, 48);
            this.browseDirRole.Name = "browseDirRole";
            this.helpProvider1.SetShowHelp(this.browseDirRole, true);
            this.browseDirRole.Size = new System.Drawing.Size(64, 23);
            this.browseDirRole.TabIndex = 65;
            this.browseDirRole.Text = "Browse";
            this.browseDirRole.Click += new System.EventHandler(this.browseDirRole_Click);
            // 
            // containerDN
            // 
            this.helpProvider1.SetHelpString(this.containerDN, "This is the Distinuished Name of the container in the directory where the manage" +
        "ment processor objects will be created.");
            this.containerDN.Location = new System.Drawing.Point(120, 24);
            this.containerDN.Name = "containerDN";
            this.helpProvider1.SetShowHelp(this.containerDN, true);
            this.containerDN.Size = new System.Drawing.Size(360, 20);
            this.containerDN.TabIndex = 62;
            this.containerDN.Text = "";
            // 
            // ribPassword
            // 
            this.helpProvider1.SetHelpString(this.ribPassword, "The management processor may use this password to read from its device object in " +
        "the directory in order to retrieve its settings. Even though device objects are " +
        "created with access disabled, it is a good practice to use a strong password her" +
        "e. ");
            this.ribPassword.Location = new System.Drawing.Point(216, 88);
            this.ribPassword.Name = "ribPassword";
            this.ribPassword.PasswordChar = '*';
            this.helpProvider1.SetShowHelp(this.ribPassword, true);
            this.ribPassword.Size = new System.Drawing.Size(336, 20);
            this.ribPassword.TabIndex = 69;
            this.ribPassword.Text = "";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.ribPassword);
            this.groupBox2.Controls.Add(this.label17);
            this.groupBox2.Controls.Add(this.roleDN);
            this.groupBox2.Controls.Add(this.browseDirObj);
            this.groupBox2.Controls.Add(this.browseDirRole);
            this.groupBox2.Controls.Add(this.containerDN);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(8, 272);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(568, 120);
            this.groupBox2.TabIndex = 60;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Directory Server Settings";
            // 
            // label17
            // 
            this.label17.Location = new System.Drawing.Point(24, 88);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(184, 23);
            this.label17.TabIndex = 68;
            this.label17.Text = "Management Processor Password";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(24, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(88, 23);
            this.label3.TabIndex = 64;
            this.label3.Text = "Container DN";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(24, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 23);
            this.label1.TabIndex = 66;
            this.label1.Text = "Role(s) DN";
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(8, 408);
            this.statusBar.Multiline = true;
            this.statusBar.Name = "statusBar";
            this.statusBar.ReadOnly = true;
            this.statusBar.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.statusBar.Size = new System.Drawing.Size(440, 40);
            this.statusBar.TabIndex = 61;
            this.statusBar.Text = "";
            // 
            // CreateObject
            // 
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.riloeListObj);
            this.Controls.Add(this.createMPObjects);
            this.Name = "CreateObject";
            this.Size = new System.Drawing.Size(584, 448);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private void LatchSettings(){
            // latch info into registry here
            try
            {
                //Registry
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine;
                // Writes under HKEY_LOCAL_MACHINE\Software, creating the vendor and product keys
                // if they are absent. Only a denied-access or security failure is ignored.
                Microsoft.Win32.RegistryKey regKey1 = regKey.OpenSubKey("Software", true);
                Microsoft.Win32.RegistryKey regCom = regKey1.CreateSubKey("ExampleVendor");
                Microsoft.Win32.RegistryKey regAgent = regCom.CreateSubKey("MPScanner");
                // Only these five fields are stored; neither password box is written, so both
                // start blank on the next run.
                regAgent.SetValue("containerDN", this.containerDN.Text);
                regAgent.SetValue("roleDN", this.roleDN.Text);
                regAgent.SetValue("dirAddress", this.dirAddress.Text);
                regAgent.SetValue("dirLoginName", this.dirLoginName.Text);
                regAgent.SetValue("dirPort", this.dirPort.Text);
                regAgent.Close();
                regCom.Close();
                regKey1.Close();
            }catch(UnauthorizedAccessException){}
            catch(System.Security.SecurityException){}
        }

        /// <summary>
        /// Besides copying out the two passwords and the login name, this enables both Browse
        /// buttons when an address is present, so calling it has a visible effect on the page.
        /// </summary>
        public void GetParms(out string dirLoginName, out string dirPassword, out string ribPassword){
            dirLoginName = this.dirLoginName.Text;
            dirPassword = this.dirPassword.Text;
            ribPassword = this.ribPassword.Text;
            if(this.dirAddress.Text.Length>0){
                this.browseDirObj.Enabled = true;
                this.browseDirRole.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on the UI thread, so statusBar.Update repaints the wait message before the
        /// directory dialog opens. The dialog starts at the current container DN with a
        /// container-only filter. Cancel leaves the text unchanged, and any failure shows its
        /// message in the status box.
        /// </summary>
        private void browseDirObj_Click(object sender, System.EventArgs e)
        {
            try
            {
                statusBar.Text = "Accessing directory. Please wait.";
                statusBar.Update();
                BrowseDir objBrowseDir = new BrowseDir(this.dirAddress.Text,this.dirLoginName.Text,this.dirPassword.Text,this.containerDN.Text,BrowseDir.TypeFilter.CONTAINER);
                if(objBrowseDir.ShowDialog(this)!=DialogResult.Cancel){
                    this.containerDN.Text = objBrowseDir.Dn;
                }
                statusBar.Text = "";
            }catch(Exception ex)
            {
                statusBar.Text = ex.Message;
            }
        }

        private void browseDirRole_Click(object sender, System.EventArgs e)
        {
            statusBar.Text = "Accessing directory. Please wait.";
            statusBar.Update();
            try
            {
                // The chosen result replaces the whole roleDN text, including any
                // semicolon-separated list typed earlier.
                BrowseRole objBrowseRole = new BrowseRole(this.dirAddress.Text,this.dirLoginName.Text,this.dirPassword.Text,this.roleDN.Text);

                if(objBrowseRole.ShowDialog(this)!=DialogResult.Cancel){
                    this.roleDN.Text = objBrowseRole.Dn;
                }
                statusBar.Text = "";
            }catch(Exception ex)
            {
                statusBar.Text = ex.Message;
            }
        }

        /// <summary>
        /// Runs on the worker thread started by createMPObjects_Click, and changes the page's
        /// controls through Invoke, on the page's own thread. The finally block always
        /// re-enables the wizard buttons, the create button and the cursor, whichever way the loop
        /// ends.
        /// </summary>
        private void UpdateDirThread(){
            // Invoke blocks until this delegate finishes, so the settings are saved and every
            // row's DN is shown before the first object is created.
            Invoke(new MethodInvoker(delegate {
                nextButton.Enabled = false;
                prevButton.Enabled = false;
                statusBar.Text = "";
                this.Cursor = Cursors.WaitCursor;

                LatchSettings();

                // One step per list row, from an empty bar. "Done" is shown only when every row has
                // stepped.
                progressBar.Maximum = riloeListObj.Items.Count;
                progressBar.Step = 1;
                progressBar.Value = 0;

                // preload the dn column
                try{
                    // The empty catch skips the preload for a row that lacks the subitems indexed
                    // here.
                    for(int x=0;x<riloeListObj.Items.Count;x++){
                        string objectDN = "CN=" + riloeListObj.Items[x].SubItems[1].Text + "," + containerDN.Text;
                        riloeListObj.Items[x].SubItems[3].Text = objectDN;
                    }
                }catch{}
            }));

            try{
                for(int x=0;x<riloeListObj.Items.Count;x++){
                    string objectDN = null;
                    // x and objectDN are captured by the delegate; because Invoke is synchronous,
                    // objectDN is set before the next statement uses it.
                    Invoke(new MethodInvoker(delegate {
                        objectDN = "CN=" + riloeListObj.Items[x].SubItems[1].Text + "," + containerDN.Text;
                        riloeListObj.Items[x].SubItems[3].Text = objectDN;
                        statusBar.Text = "Creating " + objectDN;
                    }));
                    try{
                        // The text fields are read again on the UI thread for each row. The role
                        // text is split on ';', so "CN=A;CN=B" gives two roles and a trailing ';'
                        // adds an empty entry.
                        string[] fields = (string[])Invoke(new Func<string[]>(() => new string[] { dirAddress.Text, dirLoginName.Text, dirPassword.Text, roleDN.Text, ribPassword.Text }));
                        Directories objDirectory = new Directories(fields[0],objectDN,fields[1],fields[2], fields[3].Split(';'),ref statusBar);
                        switch(objDirectory.CreateMPObject(fields[4])){
                            // An invalid role ends the whole run here. The return still passes
                            // through finally, but the bar is short of its maximum, so "Done" is
                            // not shown.
                            case Directories.DirResult.invalidRole:
                                Invoke(new MethodInvoker(delegate { riloeListObj.Items[x].SubItems[3].Text = "Error: See status field."; }));
                                return;
                            case Directories.DirResult.success:
                                break;
                            case Directories.DirResult.unknown:
                                break;
                        }
                    }catch (System.Runtime.InteropServices.COMException exy){
                        // Only this one error code is reported and skipped: the loop goes on and
                        // the row still steps the bar. Any other COM error is rethrown to the
                        // outer catch, which ends the run.
                        if(exy.ErrorCode==-2147019886)
                            Invoke(new MethodInvoker(delegate { statusBar.Text = exy.Message; }));
                        else
                            throw;

                    }catch(Exception exx){
                        // Any other error shows its message and breaks out without stepping, so
                        // this row and later ones are not counted.
                        Invoke(new MethodInvoker(delegate { statusBar.Text = exx.Message; }));
                        break;
                    }
                    Invoke(new MethodInvoker(delegate { progressBar.PerformStep(); }));
                }
            }catch (System.Runtime.InteropServices.COMException exc)
            {
                // The error code checked here gets the fixed login message; other codes show their
                // own text.
                Invoke(new MethodInvoker(delegate {
                    if(exc.ErrorCode==-2147023570)
                        statusBar.Text = "Invalid login to the directory. Please verify login name, password and privilege level.";
                    else
                        statusBar.Text = exc.Message;
                }));
            }
            finally{
                Invoke(new MethodInvoker(delegate {
                    // For example, with three rows and a failure on the second, the value stays at
                    // 1 of 3, so the error message stays in the status box. An empty list has
                    // value and maximum both 0, so it reports "Done" at once.
                    if(progressBar.Value==progressBar.Maximum){
                        progressBar.Value = 0;
                        statusBar.Text = "Done";
                    }
                    this.createMPObjects.Enabled = true;
                    this.prevButton.Enabled = true;
                    this.nextButton.Enabled = true;
                    this.Cursor = Cursors.Default;
                }));
            }
        }

        private void createMPObjects_Click(object sender, System.EventArgs e)
        {

            // A blank management processor password only asks for confirmation, with No as the
            // default. A blank container or role DN below stops the run outright.
            if(ribPassword.Text.Length==0)
            {
                string message;
                message = "The Management Processor password field is blank. ";
                message = message + "It is recommended that a strong password be used to prevent unauthorized access." + Environment.NewLine + Environment.NewLine;
                message += "Are you sure you want to leave the password field blank?";
                DialogResult answer = MessageBox.Show(this,message,"Warning",MessageBoxButtons.YesNo,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button2);
                if(answer==DialogResult.No)
                    return;
            }

            if(containerDN.Text.Length==0)
            {
                string message;
                message = "The Container DN field is blank. A valid DN is required in order to proceed.";
                MessageBox.Show(this,message,"Warning",MessageBoxButtons.OK,MessageBoxIcon.Error);
                return;
             }

            if(roleDN.Text.Length==0)
            {
                string message;
                message = "The role DN field is blank. A valid DN is required in order to proceed.";
                MessageBox.Show(this,message,"Warning",MessageBoxButtons.OK,MessageBoxIcon.Error);
                return;
            }

            // Each row with an empty name prompts separately. OK aborts so the user can go back,
            // and Cancel continues to the next row.
            foreach(ListViewItem item in riloeListObj.Items){
                if(item.SubItems[1].Text.Length==0)
                {
                    string message;
                    message = "There must be a name associated with network address [" + item.SubItems[0].Text + "].";
                    message = message + " Please go back to the previous page and generate names. Press Cancel if you would like to continue anyway.";
                    DialogResult answer = MessageBox.Show(this,message,"Warning",MessageBoxButtons.OKCancel,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
                    if(answer==DialogResult.OK)
                        return;
                }
            }

            // The button is disabled before the thread starts so a second click cannot start
            // another run; UpdateDirThread's finally block re-enables it.
            this.createMPObjects.Enabled = false;

            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(UpdateDirThread));
            thread.Start();

        }

        /// <summary>
        /// A new server address clears the container and role DNs entered for the old one. The
        /// Browse buttons are usable only while an address is present.
        /// </summary>
        private void dirAddress_TextChanged(object sender, System.EventArgs e)
        {
            containerDN.Text = "";
            roleDN.Text = "";
            if(dirAddress.Text.Length>0)
            {
                this.browseDirObj.Enabled = true;
                this.browseDirRole.Enabled = true;
            }
            else
            {
                this.browseDirObj.Enabled = false;
                this.browseDirRole.Enabled = false;
            }
        }

        /// <summary>
        /// Read-only views of the server fields for the hosting wizard.
        /// </summary>
        public String DirAddress
        {
            get
            {
                return dirAddress.Text;
            }
        }

        public String DirPort
        {
            get
            {
                return dirPort.Text;
            }
        }


        /// <summary>
        /// Fixed page title and description text exposed to the host.
        /// </summary>
        public string title
        {
            get{
                return "Configure Directory";
            }
        }

        public string description
        {
            get{
                return "In this step objects corresponding to the previously selected management processors will be created and associated with a role.";
            }
        }

        private void dirPort_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Only digits and backspace (char 8) reach the box, and MaxLength caps it at six
            // characters. Char.IsNumber also accepts non-ASCII numeric characters, and pasted text
            // does not raise KeyPress.
            if (!(Char.IsNumber(e.KeyChar)) && e.KeyChar != (char)8) {
                e.Handled = true;
            }
        }

    }
}
