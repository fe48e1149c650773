/*
 * Runs a single-window journal client that sends entries to an XML-RPC journal server through the
 * Nwc.XmlRpc library. Accounts come from a tab-separated config.xml next to the executable, or
 * from the login fields. A successful login call fills the journal, picture and friend-group
 * lists. The post handler reads those lists, the credentials held in _username and _password, and
 * every option control, and sends them as one postevent request. Fields left empty or at
 * "(default)" are left out, so the server's defaults apply to them.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;

using Nwc.XmlRpc;

namespace StreetJournal {
	public class Form1 : System.Windows.Forms.Form {
		/// <summary>
		/// HTML anchor used as the initial subject. It is restored after each successful post
		/// unless "Disable banner" is checked.
		/// </summary>
		private const string default_subject = "[<a href=\"http://community.example/journal/\">StreetJournal</a>]";

		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TextBox passwordBox;
		private System.Windows.Forms.Button loginButton;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.TextBox PostBox;
		private System.Windows.Forms.Button PostButton;
		private System.Windows.Forms.TextBox subjectBox;
		private System.Windows.Forms.TabPage postTab;
		private System.Windows.Forms.TabPage loginTab;
		private System.Windows.Forms.TabPage propTab;
		private System.Windows.Forms.ComboBox securityBox;
		private System.Windows.Forms.ListBox fgBox;
		private System.Windows.Forms.Label secLabel;
		private System.Windows.Forms.ComboBox journalsBox;
		private System.Windows.Forms.Label journalLabel;
		private System.Windows.Forms.TextBox loginBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.Button removeButton;
		
		private System.Windows.Forms.Label accountsLabel;
		private System.Windows.Forms.ComboBox accountsBox;
		private System.Windows.Forms.CheckBox defaultCheckbox;
		private System.Windows.Forms.Button logoutButton;
		private System.Windows.Forms.Button refreshButton;
		private System.Windows.Forms.TabPage currentTab;
		private System.Windows.Forms.TextBox moodBox;
		private System.Windows.Forms.TextBox musicBox;
		private System.Windows.Forms.Label moodLabel;
		private System.Windows.Forms.Label musicLabel;
		private System.Windows.Forms.ComboBox pictureList;
		private System.Windows.Forms.Label pictureLabel;
		private System.Windows.Forms.CheckBox formatCheck;
		private System.Windows.Forms.CheckBox commentCheck;
		private System.Windows.Forms.Button bButton;
		private System.Windows.Forms.Button iButton;
		private System.Windows.Forms.Button uButton;
		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.CheckBox emailCheck;
		private System.Windows.Forms.CheckBox backdateCheck;
		private System.Windows.Forms.Label screenLabel;
		private System.Windows.Forms.ComboBox screenList;
		private System.Windows.Forms.DomainUpDown monthUpDown;
		private System.Windows.Forms.NumericUpDown dayUpDown;
		private System.Windows.Forms.NumericUpDown yearUpDown;
		private System.Windows.Forms.CheckBox currentCheck;
		private System.Windows.Forms.NumericUpDown hourUpDown;
		private System.Windows.Forms.NumericUpDown minUpDown;

		/// <summary>
		/// Created in the constructor; nothing in this class reads it.
		/// </summary>
		private XmlDocument config;
		/// <summary>
		/// Maps each saved username to its password, as read from the config file. Entries are
		/// removed by removeButton_Click.
		/// </summary>
		Hashtable loginHash;
		/// <summary>
		/// True once credentials come from a saved account or a successful login. It decides
		/// whether PostButton_Click uses the stored credentials or the raw text boxes.
		/// </summary>
		private bool isLoggedIn;
		private string _username;
		private System.Windows.Forms.CheckBox bannerCheck;
		private string _password;
		private string configFile;
		/// <summary>
		/// Endpoint for every request. The STREETJOURNAL_URL environment variable overrides the
		/// built-in address.
		/// </summary>
		private string serverUrl = Environment.GetEnvironmentVariable( "STREETJOURNAL_URL" ) ?? "https://www.livejournal.com/interface/xmlrpc";

		public Form1() {
			InitializeComponent();

			// bannerCheck is never set by the designer code, so at startup it is unchecked and the
			// subject starts as the banner.
			if( bannerCheck.Checked == false ) {
				subjectBox.Text = default_subject;
			} else {
				subjectBox.Text = "";
			}
			screenList.SelectedIndex = 0;

			// CodeBase is a file URI, so it goes through Uri.LocalPath to become a directory path
			// where the config file can sit.
			string path = Path.GetDirectoryName( new Uri( Assembly.GetExecutingAssembly().GetName().CodeBase ).LocalPath );
			configFile = Path.Combine( path, "config.xml" );

			config = new XmlDocument();

			// If the config file exists, the saved-account controls are shown, and the user counts
			// as logged in without contacting the server.
			if( File.Exists( configFile ) ) {
				accountDialogShow();
				isLoggedIn = true;
				defaultCheckbox.Checked = false;
				using( StreamReader sr = new StreamReader( configFile ) ) {
					loginHash = new Hashtable();
					loginHash.Clear();
					string line;
					// Each line must be "username<TAB>password<TAB>marker" with at least three
					// fields, or accounts[2] throws. A "*" marker makes that account the current
					// one. Hashtable.Add throws on a repeated username.
					while( (line = sr.ReadLine()) != null ) {
						string[] accounts = line.Split( '\t' );
						if( accounts[2] == "*" ) {
							_username = accounts[0];
							_password = accounts[1];
						}
						loginHash.Add( accounts[0] , accounts[1] );
						accountsBox.Items.Add( accounts[0] );
					}
				}
				// Selecting the item raises accountsBox_SelectedIndexChanged, which reloads
				// _password from loginHash. journalsBox stays empty until login runs, for example
				// through Refresh.
				accountsBox.SelectedItem = _username;
			} else {
				loginDialogShow();
				isLoggedIn = false;
				defaultCheckbox.Checked = true;
			}

			tabControl1.SelectedIndex = 0;
			securityBox.SelectedIndex = 0;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuExit = new System.Windows.Forms.MenuItem();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.loginTab = new System.Windows.Forms.TabPage();
			this.refreshButton = new System.Windows.Forms.Button();
			this.defaultCheckbox = new System.Windows.Forms.CheckBox();
			this.accountsLabel = new System.Windows.Forms.Label();
			this.removeButton = new System.Windows.Forms.Button();
			this.logoutButton = new System.Windows.Forms.Button();
			this.accountsBox = new System.Windows.Forms.ComboBox();
			this.loginButton = new System.Windows.Forms.Button();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.passwordBox = new System.Windows.Forms.TextBox();
			this.loginBox = new System.Windows.Forms.TextBox();
			this.postTab = new System.Windows.Forms.TabPage();
			this.statusLabel = new System.Windows.Forms.Label();
			this.uButton = new System.Windows.Forms.Button();
			this.iButton = new System.Windows.Forms.Button();
			this.bButton = new System.Windows.Forms.Button();
			this.subjectBox = new System.Windows.Forms.TextBox();
			this.PostButton = new System.Windows.Forms.Button();
			this.PostBox = new System.Windows.Forms.TextBox();
			this.currentTab = new System.Windows.Forms.TabPage();
			this.minUpDown = new System.Windows.Forms.NumericUpDown();
			this.hourUpDown = new System.Windows.Forms.NumericUpDown();
			this.currentCheck = new System.Windows.Forms.CheckBox();
			this.yearUpDown = new System.Windows.Forms.NumericUpDown();
			this.dayUpDown = new System.Windows.Forms.NumericUpDown();
			this.monthUpDown = new System.Windows.Forms.DomainUpDown();
			this.backdateCheck = new System.Windows.Forms.CheckBox();
			this.pictureLabel = new System.Windows.Forms.Label();
			this.pictureList = new System.Windows.Forms.ComboBox();
			this.musicLabel = new System.Windows.Forms.Label();
			this.moodLabel = new System.Windows.Forms.Label();
			this.musicBox = new System.Windows.Forms.TextBox();
			this.moodBox = new System.Windows.Forms.TextBox();
			this.propTab = new System.Windows.Forms.TabPage();
			this.screenList = new System.Windows.Forms.ComboBox();
			this.screenLabel = new System.Windows.Forms.Label();
			this.emailCheck = new System.Windows.Forms.CheckBox();
			this.commentCheck = new System.Windows.Forms.CheckBox();
			this.formatCheck = new System.Windows.Forms.CheckBox();
			this.journalLabel = new System.Windows.Forms.Label();
			this.journalsBox = new System.Windows.Forms.ComboBox();
			this.secLabel = new System.Windows.Forms.Label();
			this.fgBox = new System.Windows.Forms.ListBox();
			this.securityBox = new System.Windows.Forms.ComboBox();
			this.bannerCheck = new System.Windows.Forms.CheckBox();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuExit);
			// 
			// menuExit
			// 
			this.menuExit.Text = "Exit";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.loginTab);
			this.tabControl1.Controls.Add(this.postTab);
			this.tabControl1.Controls.Add(this.currentTab);
			this.tabControl1.Controls.Add(this.propTab);
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(250, 272);
			// 
			// loginTab
			// 
			this.loginTab.Controls.Add(this.refreshButton);
			this.loginTab.Controls.Add(this.defaultCheckbox);
			this.loginTab.Controls.Add(this.accountsLabel);
			this.loginTab.Controls.Add(this.removeButton);
			this.loginTab.Controls.Add(this.logoutButton);
			this.loginTab.Controls.Add(this.accountsBox);
			this.loginTab.Controls.Add(this.loginButton);
			this.loginTab.Controls.Add(this.passwordLabel);
			this.loginTab.Controls.Add(this.usernameLabel);
			this.loginTab.Controls.Add(this.passwordBox);
			this.loginTab.Controls.Add(this.loginBox);
			this.loginTab.Location = new System.Drawing.Point(4, 4);
			this.loginTab.Size = new System.Drawing.Size(242, 246);
			this.loginTab.Text = "Login";
			// 
			// refreshButton
			// 
			this.refreshButton.Location = new System.Drawing.Point(72, 48);
			this.refreshButton.Size = new System.Drawing.Size(64, 20);
			this.refreshButton.Text = "Refresh";
			this.refreshButton.Visible = false;
			this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
			// 
			// defaultCheckbox
			// 
			this.defaultCheckbox.Location = new System.Drawing.Point(88, 164);
			this.defaultCheckbox.Size = new System.Drawing.Size(64, 16);
			this.defaultCheckbox.Text = "Default";
			this.defaultCheckbox.Visible = false;
			// 
			// accountsLabel
			// 
			this.accountsLabel.Location = new System.Drawing.Point(8, 8);
			this.accountsLabel.Size = new System.Drawing.Size(56, 16);
			this.accountsLabel.Text = "Accounts";
			this.accountsLabel.Visible = false;
			// 
			// removeButton
			// 
			this.removeButton.Location = new System.Drawing.Point(160, 48);
			this.removeButton.Size = new System.Drawing.Size(64, 20);
			this.removeButton.Text = "Remove";
			this.removeButton.Visible = false;
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// logoutButton
			// 
			this.logoutButton.Location = new System.Drawing.Point(8, 48);
			this.logoutButton.Size = new System.Drawing.Size(56, 20);
			this.logoutButton.Text = "Logout";
			this.logoutButton.Visible = false;
			this.logoutButton.Click += new System.EventHandler(this.logoutButton_Click);
			// 
			// accountsBox
			// 
			this.accountsBox.Location = new System.Drawing.Point(8, 24);
			this.accountsBox.Size = new System.Drawing.Size(216, 21);
			this.accountsBox.Visible = false;
			this.accountsBox.SelectedIndexChanged += new System.EventHandler(this.accountsBox_SelectedIndexChanged);
			// 
			// loginButton
			// 
			this.loginButton.Location = new System.Drawing.Point(8, 160);
			this.loginButton.Text = "Login";
			this.loginButton.Visible = false;
			this.loginButton.Click += new System.EventHandler(this.loginButton_Click);
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(8, 120);
			this.passwordLabel.Size = new System.Drawing.Size(56, 16);
			this.passwordLabel.Text = "Password";
			this.passwordLabel.Visible = false;
			// 
			// usernameLabel
			// 
			this.usernameLabel.Location = new System.Drawing.Point(8, 80);
			this.usernameLabel.Size = new System.Drawing.Size(56, 16);
			this.usernameLabel.Text = "Username";
			this.usernameLabel.Visible = false;
			// 
			// passwordBox
			// 
			this.passwordBox.Location = new System.Drawing.Point(8, 136);
			this.passwordBox.PasswordChar = '*';
			this.passwordBox.Size = new System.Drawing.Size(216, 20);
			this.passwordBox.Text = "";
			this.passwordBox.Visible = false;
			// 
			// loginBox
			// 
			this.loginBox.Location = new System.Drawing.Point(8, 96);
			this.loginBox.Size = new System.Drawing.Size(216, 20);
			this.loginBox.Text = "";
			this.loginBox.Visible = false;
			// 
			// postTab
			// 
			this.postTab.Controls.Add(this.bannerCheck);
			this.postTab.Controls.Add(this.statusLabel);
			this.postTab.Controls.Add(this.uButton);
			this.postTab.Controls.Add(this.iButton);
			this.postTab.Controls.Add(this.bButton);
			this.postTab.Controls.Add(this.subjectBox);
			this.postTab.Controls.Add(this.PostButton);
			this.postTab.Controls.Add(this.PostBox);
			this.postTab.Location = new System.Drawing.Point(4, 4);
			this.postTab.Size = new System.Drawing.Size(242, 246);
			this.postTab.Text = "Post";
			// 
			// statusLabel
			// 
			this.statusLabel.Location = new System.Drawing.Point(88, 224);
			this.statusLabel.Size = new System.Drawing.Size(144, 16);
			// 
			// uButton
			// 
			this.uButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
			this.uButton.Location = new System.Drawing.Point(48, 20);
			this.uButton.Size = new System.Drawing.Size(24, 20);
			this.uButton.Text = "U";
			this.uButton.Click += new System.EventHandler(this.uButton_Click);
			// 
			// iButton
			// 
			this.iButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic);
			this.iButton.Location = new System.Drawing.Point(24, 20);
			this.iButton.Size = new System.Drawing.Size(24, 20);
			this.iButton.Text = "I";
			this.iButton.Click += new System.EventHandler(this.iButton_Click);
			// 
			// bButton
			// 
			this.bButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.bButton.Location = new System.Drawing.Point(0, 20);
			this.bButton.Size = new System.Drawing.Size(24, 20);
			this.bButton.Text = "B";
			this.bButton.Click += new System.EventHandler(this.bButton_Click);
			// 
			// subjectBox
			// 
			this.subjectBox.Size = new System.Drawing.Size(240, 20);
			this.subjectBox.Text = "";
			// 
			// PostButton
			// 
			this.PostButton.Location = new System.Drawing.Point(8, 224);
			this.PostButton.Text = "Post!";
			this.PostButton.Click += new System.EventHandler(this.PostButton_Click);
			// 
			// PostBox
			// 
			this.PostBox.AcceptsReturn = true;
			this.PostBox.Location = new System.Drawing.Point(0, 40);
			this.PostBox.Multiline = true;
			this.PostBox.Size = new System.Drawing.Size(240, 176);
			this.PostBox.Text = "";
			// 
			// currentTab
			// 
			this.currentTab.Controls.Add(this.minUpDown);
			this.currentTab.Controls.Add(this.hourUpDown);
			this.currentTab.Controls.Add(this.currentCheck);
			this.currentTab.Controls.Add(this.yearUpDown);
			this.currentTab.Controls.Add(this.dayUpDown);
			this.currentTab.Controls.Add(this.monthUpDown);
			this.currentTab.Controls.Add(this.backdateCheck);
			this.currentTab.Controls.Add(this.pictureLabel);
			this.currentTab.Controls.Add(this.pictureList);
			this.currentTab.Controls.Add(this.musicLabel);
			this.currentTab.Controls.Add(this.moodLabel);
			this.currentTab.Controls.Add(this.musicBox);
			this.currentTab.Controls.Add(this.moodBox);
			this.currentTab.Location = new System.Drawing.Point(4, 4);
			this.currentTab.Size = new System.Drawing.Size(242, 246);
			this.currentTab.Text = "Current";
			// 
			// minUpDown
			// 
			this.minUpDown.Location = new System.Drawing.Point(64, 200);
			this.minUpDown.Maximum = new System.Decimal(new int[] {
																	  59,
																	  0,
																	  0,
																	  0});
			this.minUpDown.Size = new System.Drawing.Size(48, 20);
			this.minUpDown.Visible = false;
			// 
			// hourUpDown
			// 
			this.hourUpDown.Location = new System.Drawing.Point(8, 200);
			this.hourUpDown.Maximum = new System.Decimal(new int[] {
																	   23,
																	   0,
																	   0,
																	   0});
			this.hourUpDown.Size = new System.Drawing.Size(48, 20);
			this.hourUpDown.Visible = false;
			// 
			// currentCheck
			// 
			this.currentCheck.Checked = true;
			this.currentCheck.CheckState = System.Windows.Forms.CheckState.Checked;
			this.currentCheck.Location = new System.Drawing.Point(8, 152);
			this.currentCheck.Size = new System.Drawing.Size(152, 20);
			this.currentCheck.Text = "Use current date and time";
			this.currentCheck.CheckStateChanged += new System.EventHandler(this.currentCheck_CheckStateChanged);
			// 
			// yearUpDown
			// 
			this.yearUpDown.Location = new System.Drawing.Point(128, 176);
			this.yearUpDown.Maximum = new System.Decimal(new int[] {
																	   2100,
																	   0,
																	   0,
																	   0});
			this.yearUpDown.Minimum = new System.Decimal(new int[] {
																	   1990,
																	   0,
																	   0,
																	   0});
			this.yearUpDown.Size = new System.Drawing.Size(64, 20);
			this.yearUpDown.Value = new System.Decimal(new int[] {
																	 1990,
																	 0,
																	 0,
																	 0});
			this.yearUpDown.Visible = false;
			// 
			// dayUpDown
			// 
			this.dayUpDown.Location = new System.Drawing.Point(8, 176);
			this.dayUpDown.Maximum = new System.Decimal(new int[] {
																	  31,
																	  0,
																	  0,
																	  0});
			this.dayUpDown.Minimum = new System.Decimal(new int[] {
																	  1,
																	  0,
																	  0,
																	  0});
			this.dayUpDown.Size = new System.Drawing.Size(48, 20);
			this.dayUpDown.Value = new System.Decimal(new int[] {
																	1,
																	0,
																	0,
																	0});
			this.dayUpDown.Visible = false;
			// 
			// monthUpDown
			// 
			this.monthUpDown.Items.Add("Jan");
			this.monthUpDown.Items.Add("Feb");
			this.monthUpDown.Items.Add("Mar");
			this.monthUpDown.Items.Add("Apr");
			this.monthUpDown.Items.Add("May");
			this.monthUpDown.Items.Add("Jun");
			this.monthUpDown.Items.Add("Jul");
			this.monthUpDown.Items.Add("Aug");
			this.monthUpDown.Items.Add("Sep");
			this.monthUpDown.Items.Add("Oct");
			this.monthUpDown.Items.Add("Nov");
			this.monthUpDown.Items.Add("Dec");
			this.monthUpDown.Location = new System.Drawing.Point(64, 176);
			this.monthUpDown.Size = new System.Drawing.Size(56, 20);
			this.monthUpDown.Visible = false;
			// 
			// backdateCheck
			// 
			this.backdateCheck.Location = new System.Drawing.Point(8, 128);
			this.backdateCheck.Size = new System.Drawing.Size(120, 20);
			this.backdateCheck.Text = "Backdate entry";
			// 
			// pictureLabel
			// 
			this.pictureLabel.Location = new System.Drawing.Point(8, 88);
			this.pictureLabel.Size = new System.Drawing.Size(64, 16);
			this.pictureLabel.Text = "Use picture";
			// 
			// pictureList
			// 
			this.pictureList.Items.Add("(default)");
			this.pictureList.Location = new System.Drawing.Point(8, 104);
			this.pictureList.Size = new System.Drawing.Size(224, 21);
			// 
			// musicLabel
			// 
			this.musicLabel.Location = new System.Drawing.Point(8, 48);
			this.musicLabel.Size = new System.Drawing.Size(80, 16);
			this.musicLabel.Text = "Current music";
			// 
			// moodLabel
			// 
			this.moodLabel.Location = new System.Drawing.Point(8, 8);
			this.moodLabel.Size = new System.Drawing.Size(80, 16);
			this.moodLabel.Text = "Current mood";
			// 
			// musicBox
			// 
			this.musicBox.Location = new System.Drawing.Point(8, 64);
			this.musicBox.Size = new System.Drawing.Size(224, 20);
			this.musicBox.Text = "";
			// 
			// moodBox
			// 
			this.moodBox.Location = new System.Drawing.Point(8, 24);
			this.moodBox.Size = new System.Drawing.Size(224, 20);
			this.moodBox.Text = "";
			// 
			// propTab
			// 
			this.propTab.Controls.Add(this.screenList);
			this.propTab.Controls.Add(this.screenLabel);
			this.propTab.Controls.Add(this.emailCheck);
			this.propTab.Controls.Add(this.commentCheck);
			this.propTab.Controls.Add(this.formatCheck);
			this.propTab.Controls.Add(this.journalLabel);
			this.propTab.Controls.Add(this.journalsBox);
			this.propTab.Controls.Add(this.secLabel);
			this.propTab.Controls.Add(this.fgBox);
			this.propTab.Controls.Add(this.securityBox);
			this.propTab.Location = new System.Drawing.Point(4, 4);
			this.propTab.Size = new System.Drawing.Size(242, 246);
			this.propTab.Text = "Options";
			// 
			// screenList
			// 
			this.screenList.Items.Add("(default)");
			this.screenList.Items.Add("No screening");
			this.screenList.Items.Add("Screen anonymous");
			this.screenList.Items.Add("Screen non-friends");
			this.screenList.Items.Add("Screen all");
			this.screenList.Location = new System.Drawing.Point(88, 80);
			this.screenList.Size = new System.Drawing.Size(136, 21);
			// 
			// screenLabel
			// 
			this.screenLabel.Location = new System.Drawing.Point(8, 80);
			this.screenLabel.Size = new System.Drawing.Size(80, 20);
			this.screenLabel.Text = "Screen replies";
			// 
			// emailCheck
			// 
			this.emailCheck.Location = new System.Drawing.Point(8, 56);
			this.emailCheck.Size = new System.Drawing.Size(136, 16);
			this.emailCheck.Text = "Don't email comments";
			// 
			// commentCheck
			// 
			this.commentCheck.Location = new System.Drawing.Point(8, 32);
			this.commentCheck.Size = new System.Drawing.Size(120, 20);
			this.commentCheck.Text = "Disable comments";
			// 
			// formatCheck
			// 
			this.formatCheck.Location = new System.Drawing.Point(8, 8);
			this.formatCheck.Size = new System.Drawing.Size(120, 20);
			this.formatCheck.Text = "Don't autoformat";
			// 
			// journalLabel
			// 
			this.journalLabel.Location = new System.Drawing.Point(8, 104);
			this.journalLabel.Size = new System.Drawing.Size(48, 16);
			this.journalLabel.Text = "Journal";
			// 
			// journalsBox
			// 
			this.journalsBox.Location = new System.Drawing.Point(8, 120);
			this.journalsBox.Size = new System.Drawing.Size(216, 21);
			// 
			// secLabel
			// 
			this.secLabel.Location = new System.Drawing.Point(8, 144);
			this.secLabel.Size = new System.Drawing.Size(72, 16);
			this.secLabel.Text = "Security level";
			// 
			// fgBox
			// 
			this.fgBox.Location = new System.Drawing.Point(8, 184);
			this.fgBox.Size = new System.Drawing.Size(216, 54);
			this.fgBox.Visible = false;
			// 
			// securityBox
			// 
			this.securityBox.Items.Add("Public");
			this.securityBox.Items.Add("Friends");
			this.securityBox.Items.Add("Private");
			this.securityBox.Location = new System.Drawing.Point(8, 160);
			this.securityBox.Size = new System.Drawing.Size(216, 21);
			this.securityBox.SelectedIndexChanged += new System.EventHandler(this.securityBox_SelectedIndexChanged);
			// 
			// bannerCheck
			// 
			this.bannerCheck.Location = new System.Drawing.Point(88, 22);
			this.bannerCheck.Size = new System.Drawing.Size(100, 16);
			this.bannerCheck.Text = "Disable banner";
			// 
			// Form1
			// 
			this.ClientSize = new System.Drawing.Size(250, 247);
			this.Controls.Add(this.tabControl1);
			this.Menu = this.mainMenu1;
			this.Text = "StreetJournal";
		}
		#endregion

		/// <summary>
		/// Entry point; runs the form's message loop until it closes.
		/// </summary>
		static void Main() {
			Application.Run(new Form1());
		}

		/// <summary>
		/// Assembles one postevent struct from the current UI state, sends it synchronously, and
		/// clears the entry only on a non-fault reply.
		/// </summary>
		private void PostButton_Click(object sender, System.EventArgs e) {
			// Build the request
			XmlRpcRequest xmlrpc = new XmlRpcRequest();
			xmlrpc.MethodName = "LJ.XMLRPC.postevent";
			Hashtable rootParams = new Hashtable();
			Hashtable props = new Hashtable();
			// Saved or logged-in accounts use the stored credentials; otherwise the typed login
			// fields are sent as they are.
			if( isLoggedIn ) {
				rootParams.Add( "username", _username );
				rootParams.Add( "password", _password );
			} else {
				rootParams.Add( "username", loginBox.Text );
				rootParams.Add( "password", passwordBox.Text );
			}
			rootParams.Add( "clientversion", "PocketPC-StreetJournal/0.1.0" );
			rootParams.Add( "ver", 1 ); // 8-bit unicode
			// Body, subject, mood, music and picture keyword are sent as UTF-8 byte arrays rather
			// than strings.
			byte[] entryBytes = System.Text.Encoding.UTF8.GetBytes( PostBox.Text );
			byte[] subjectBytes = System.Text.Encoding.UTF8.GetBytes( subjectBox.Text );
			rootParams.Add( "event", entryBytes );
			rootParams.Add( "lineendings", "pc" );
			rootParams.Add( "subject", subjectBytes );
			
			// The manual date controls are only filled by currentCheck_CheckStateChanged when the
			// box is unchecked. That handler guarantees monthUpDown has a selection here.
			if( currentCheck.Checked == true ) {
				DateTime dtm = DateTime.Now;
				rootParams.Add( "year", dtm.Year );
				rootParams.Add( "mon", dtm.Month );
				rootParams.Add( "day", dtm.Day );
				rootParams.Add( "hour", dtm.Hour );
				rootParams.Add( "min", dtm.Minute );
			} else {
				rootParams.Add( "year", (int)yearUpDown.Value );
				// Month names are indexed from 0, so "Mar" at index 2 is sent as 3.
				rootParams.Add( "mon", monthUpDown.SelectedIndex + 1 );
				rootParams.Add( "day", (int)dayUpDown.Value );
				rootParams.Add( "hour", (int)hourUpDown.Value );
				rootParams.Add( "min", (int)minUpDown.Value );
			}

			// A logged-in user may post to any journal listed by login; otherwise the entry goes
			// to the typed username's own journal.
			rootParams.Add( "usejournal", isLoggedIn ? journalsBox.Text : loginBox.Text);
			if(moodBox.Text.Length != 0) {
				byte[] mood = System.Text.Encoding.UTF8.GetBytes(moodBox.Text);
				props.Add("current_mood", mood);
			}
			if(musicBox.Text.Length != 0) {
				byte[] music = System.Text.Encoding.UTF8.GetBytes(musicBox.Text);
				props.Add("current_music", music);
			}
			if(pictureList.Text != "(default)") {
				byte[] picture = System.Text.Encoding.UTF8.GetBytes(pictureList.Text);
				props.Add("picture_keyword", picture);
			}
			if(formatCheck.Checked) {
				props.Add("opt_preformatted", true);
			}
			if(commentCheck.Checked) {
				props.Add("opt_nocomments", true);
			}
			if(backdateCheck.Checked) {
				props.Add("opt_backdated", true);
			}
			if(emailCheck.Checked) {
				props.Add("opt_noemail", true);
			}
			// Index 0, "(default)", adds nothing, so the server's screening setting applies.
			// Indexes 1 to 4 map to N, R, F and A.
			switch(screenList.SelectedIndex) {
				case 1: props.Add("opt_screening", "N"); break;
				case 2: props.Add("opt_screening", "R"); break;
				case 3: props.Add("opt_screening", "F"); break;
				case 4: props.Add("opt_screening", "A"); break;
			}
			// props is attached only when at least one option was set.
			if(props.Count != 0) {
				rootParams.Add("props", props);
			}

			switch(securityBox.SelectedIndex) {
				case 0: rootParams.Add("security", "public"); break;
				// Friends-only uses allowmask 1, meaning bit 0.
				case 1: rootParams.Add("security", "usemask");
				        rootParams.Add("allowmask", 1); break;
				case 2: rootParams.Add("security", "private"); break;
				// Index 3 is "Custom", which exists only after login found friend groups.
				// SelectedValue is the group id because fgBox binds ValueMember to "id". For
				// example, group id 3 gives allowmask 1 << 3 = 8.
				case 3: rootParams.Add("security", "usemask");
				        rootParams.Add("allowmask", 1 << (int)fgBox.SelectedValue); break;
				default: rootParams.Add("security", "public"); break;
			}
			xmlrpc.Params.Clear();
			xmlrpc.Params.Add( rootParams );

			// Blog thyself!
			XmlRpcResponse xmlrpcresponse = null;
			// A transport failure shows a message box and leaves the response null, so none of the
			// success or fault handling below runs.
			try {
				xmlrpcresponse = xmlrpc.Send( serverUrl );
			} catch(Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
			if(xmlrpcresponse != null) {
				if(!xmlrpcresponse.IsFault) {
					statusLabel.Text = "Posted";
					PostBox.Text = "";
					if(bannerCheck.Checked == false) {
						subjectBox.Text = default_subject;
					} else {
						subjectBox.Text = "";
					}
				} else {
					MessageBox.Show(xmlrpcresponse.FaultString, "Error");
				}
			}
		}

		/// <summary>
		/// On success, keeps the typed credentials and switches to the Post tab (index 1). The
		/// account list and config file are not touched.
		/// </summary>
		private void loginButton_Click(object sender, System.EventArgs e) {
			if( login( loginBox.Text, passwordBox.Text ) == true ) {
				isLoggedIn = true;
				_username = loginBox.Text;
				_password = passwordBox.Text;
				tabControl1.SelectedIndex = 1;
				statusLabel.Text = "Logged in";
			} else {
				isLoggedIn = false;
				_username = null;
				_password = null;
			}
		}

		/// <summary>
		/// Keeps _password in step with the chosen saved account. It is also raised when the
		/// constructor selects the default account.
		/// </summary>
		private void accountsBox_SelectedIndexChanged(object sender, System.EventArgs e) {
			if( accountsBox.SelectedItem != null ) {
				_username = (string)accountsBox.SelectedItem;
				_password = (string)loginHash[_username];
			}
		}

		/// <summary>
		/// Clears the credentials and swaps the saved-account controls for the login fields. The
		/// config file is left as it is.
		/// </summary>
		private void logoutButton_Click(object sender, System.EventArgs e) {
			isLoggedIn = false;
			_username = null;
			_password = null;
			accountDialogHide();
			loginDialogShow();
			statusLabel.Text = "Not logged in";
		}

		/// <summary>
		/// Re-runs login for the current account only to refill the journal, picture and
		/// friend-group lists; the result is ignored.
		/// </summary>
		private void refreshButton_Click(object sender, System.EventArgs e) {
			login( _username, _password );
		}

		/// <summary>
		/// Drops the selected account from the list and the hash, then rewrites the whole config
		/// file from what remains.
		/// </summary>
		private void removeButton_Click(object sender, System.EventArgs e) {
			string account = (string)accountsBox.SelectedItem;
			if( account == null ) {
				return;
			}
			accountsBox.Items.Remove( account );
			loginHash.Remove( account );
			using( StreamWriter sw = new StreamWriter( configFile ) ) {
				foreach( string username in accountsBox.Items ) {
					// The current account gets "*". The trailing tab is always written, so a line
					// read back still splits into three fields.
					sw.WriteLine( username + "\t" + loginHash[username] + "\t" + (username == _username ? "*" : "") );
				}
			}
		}

		private void menuExit_Click(object sender, System.EventArgs e) {
			Close();
		}

		/// <summary>
		/// Server values may arrive as strings or as byte arrays. Byte arrays are decoded as UTF-8;
		/// any other type would fail the cast.
		/// </summary>
		private string bytes2String(object str){
			if(str.GetType().Name != "String"){
				return System.Text.Encoding.UTF8.GetString((byte[])str, 0, ((byte[])str).Length);
			} else {
				return (string)str;
			}
		}

		private void loginDialogShow(){
			usernameLabel.Visible = true;
			loginBox.Visible = true;
			passwordLabel.Visible = true;
			passwordBox.Visible = true;
			loginButton.Visible = true;
		}

		private void loginDialogHide(){
			usernameLabel.Visible = false;
			loginBox.Visible = false;
			passwordLabel.Visible = false;
			passwordBox.Visible = false;
			loginButton.Visible = false;
		}

		private void accountDialogShow(){
			accountsLabel.Visible = true;
			accountsBox.Visible = true;
			logoutButton.Visible = true;
			refreshButton.Visible = true;
			removeButton.Visible = true;
		}

		private void accountDialogHide(){
			accountsLabel.Visible = false;
			accountsBox.Visible = false;
			logoutButton.Visible = false;
			refreshButton.Visible = false;
			removeButton.Visible = false;
		}

		/// <summary>
		/// The friend-group list only matters for "Custom", which is index 3.
		/// </summary>
		private void securityBox_SelectedIndexChanged(object sender, System.EventArgs e) {
			fgBox.Visible = (securityBox.SelectedIndex == 3);
		}

		/// <summary>
		/// Sends a login request and, on a non-fault reply, rebuilds the account-dependent lists.
		/// Returns true only in that case; exceptions and faults return false.
		/// </summary>
		private bool login( string username, string password)  {
			XmlRpcRequest xmlrpc = new XmlRpcRequest();
			xmlrpc.MethodName = "LJ.XMLRPC.login";
			Hashtable rootParams = new Hashtable();
			rootParams.Add("username", username);
			rootParams.Add("password", password);
			rootParams.Add("clientversion", "PocketPC-StreetJournal/0.0.1");
			// Asks the server to include the user's picture keywords ("pickws") in the reply.
			rootParams.Add("getpickws", 1);
			rootParams.Add("ver", 1); // 8-bit unicode
			xmlrpc.Params.Clear();
			xmlrpc.Params.Add( rootParams );

			XmlRpcResponse xmlrpcresponse = null;
			try {
				xmlrpcresponse = xmlrpc.Send( serverUrl );
			} catch(Exception ex) {
				MessageBox.Show(ex.Message, "Error");
				statusLabel.Text = "Not logged in";
			}
			
			if(xmlrpcresponse != null) {
				if(!xmlrpcresponse.IsFault) {
					rootParams = ((Hashtable)xmlrpcresponse.Value);
					this.Text = bytes2String(rootParams["fullname"])+" - StreetJournal";
					// The selection moves to Public before "Custom" is removed, so it never rests
					// on the removed item. "Custom" is re-added only when friend groups exist,
					// making it index 3 after the three fixed levels.
					securityBox.SelectedIndex = 0;
					securityBox.Items.Remove("Custom");
					journalsBox.Items.Clear();
					pictureList.Items.Clear();
					pictureList.Items.Add("(default)");
					// A successful reply is expected to contain "friendgroups" and "pickws",
					// because both are cast without a key check. "usejournals" may be missing.
					if(((ArrayList)rootParams["friendgroups"]).Count != 0) {
						securityBox.Items.Add("Custom");
						ArrayList data = new ArrayList();
						foreach(Hashtable fg in (ArrayList)rootParams["friendgroups"]) {
							data.Add(new IdNamePair((int)fg["id"], (string)fg["name"]));
						}
						// DisplayMember and ValueMember must name members of IdNamePair;
						// PostButton_Click reads SelectedValue as the group id.
						fgBox.DataSource = data;
						fgBox.DisplayMember = "name";
						fgBox.ValueMember = "id";
					}
					// The user's own journal always comes first, so index 0 posts to it.
					journalsBox.Items.Add(username);
					if(rootParams.ContainsKey("usejournals") && ((ArrayList)rootParams["usejournals"]).Count != 0) {
						foreach(string journal in (ArrayList)rootParams["usejournals"]) {
							journalsBox.Items.Add(journal);
						}
					}
					journalsBox.SelectedIndex = 0;
					if(((ArrayList)rootParams["pickws"]).Count != 0) {
						foreach(string userpic in (ArrayList)rootParams["pickws"]) {
							pictureList.Items.Add(userpic);
						}
					}
					pictureList.SelectedIndex = 0;
					if(rootParams.ContainsKey("message")) {
						MessageBox.Show(bytes2String(rootParams["message"]), "Message from server");
					}
					return true;
				} else {
					MessageBox.Show(xmlrpcresponse.FaultString, "Error");
					return false;
				}
			}
			return false;
		}

		private void bButton_Click(object sender, System.EventArgs e) {
			insertTag( "<b>", "</b>" );
		}

		private void iButton_Click(object sender, System.EventArgs e) {
			insertTag( "<i>", "</i>" );
		}

		private void uButton_Click(object sender, System.EventArgs e) {
			insertTag( "<u>", "</u>" );
		}

		/// <summary>
		/// Wraps the selected text in the tags. With no selection, it inserts an empty tag pair at
		/// the caret.
		/// </summary>
		private void insertTag( string startTag, string endTag ) {
			PostBox.SelectedText = startTag + PostBox.SelectedText + endTag;
		}

		/// <summary>
		/// Unchecking fills every date control with the current local time before showing it, so a
		/// manual date starts from now.
		/// </summary>
		private void currentCheck_CheckStateChanged(object sender, System.EventArgs e) {
			if( currentCheck.Checked == true ) {
				hourUpDown.Visible = false;
				minUpDown.Visible = false;
				dayUpDown.Visible = false;
				monthUpDown.Visible = false;
				yearUpDown.Visible = false;
			} else {
				hourUpDown.Value = DateTime.Now.Hour;
				hourUpDown.Visible = true;
				minUpDown.Value = DateTime.Now.Minute;
				minUpDown.Visible = true;
				dayUpDown.Value = DateTime.Now.Day;
				dayUpDown.Visible = true;
				monthUpDown.SelectedIndex = DateTime.Now.Month - 1;
				monthUpDown.Visible = true;
				yearUpDown.Value = DateTime.Now.Year;
				yearUpDown.Visible = true;
			}
		}
	}
}
