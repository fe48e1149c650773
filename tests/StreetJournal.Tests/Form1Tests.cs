/*
 * Drives Form1 through its private controls while the form talks to the server started by the
 * shared StandIn fixture. The tests check what the form shows and which entries the server prints.
 * Get reads a private field by reflection, Click selects a tab before pressing a button on it, and
 * LogIn opens a shown form and logs in through the login tab. Posting tests read each sent entry
 * in order as one line from StandIn.NextEntry, so the assembly runs its tests one at a time.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Nwc.XmlRpc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StreetJournal.Tests
{
    public class Form1Tests : IClassFixture<StandIn>
    {
        private readonly StandIn standIn;

        public Form1Tests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// GetField returns null for a misspelt name, so a wrong field name fails here with a
        /// NullReferenceException rather than a cast error.
        /// </summary>
        private static T Get<T>(Form1 form, string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// PerformClick does nothing for a button that cannot be selected, and buttons on a hidden
        /// tab page are not visible, so the page is selected first.
        /// </summary>
        private static void Click(Form1 form, TabPage tab, string button)
        {
            Get<TabControl>(form, "tabControl1").SelectedTab = tab;
            Get<Button>(form, button).PerformClick();
        }

        /// <summary>
        /// GetItemText lets the comparison see each item as the list displays it, whatever the
        /// item's type.
        /// </summary>
        private static string[] Texts(ListControl box, IList items)
        {
            string[] texts = new string[items.Count];
            for (int i = 0; i < items.Count; i++)
                texts[i] = box.GetItemText(items[i]);
            return texts;
        }

        private static Form1 LogIn(string username, string password)
        {
            Form1 form = new Form1();
            // Show creates and displays the controls, which the button clicks in Click need.
            form.Show();
            Get<TextBox>(form, "loginBox").Text = username;
            Get<TextBox>(form, "passwordBox").Text = password;
            Click(form, Get<TabPage>(form, "loginTab"), "loginButton");
            return form;
        }

        [Fact]
        public void LogInFillsTheFormFromTheServer()
        {
            using (Form1 form = LogIn("alice", "wonderland"))
            {
                Assert.Equal("Alice Liddell - StreetJournal", form.Text);
                ComboBox journals = Get<ComboBox>(form, "journalsBox");
                Assert.Equal(new[] { "alice", "rabbit_hole" }, Texts(journals, journals.Items));
                ComboBox pictures = Get<ComboBox>(form, "pictureList");
                Assert.Equal(new[] { "(default)", "smile", "hat" }, Texts(pictures, pictures.Items));
                ComboBox security = Get<ComboBox>(form, "securityBox");
                Assert.Equal(new[] { "Public", "Friends", "Private", "Custom" }, Texts(security, security.Items));
                ListBox groups = Get<ListBox>(form, "fgBox");
                Assert.Equal(new[] { "Family", "Tea party" }, Texts(groups, groups.Items));
                // Index 1 is the tab expected after a successful login.
                Assert.Equal(1, Get<TabControl>(form, "tabControl1").SelectedIndex);
                Assert.Equal("Logged in", Get<Label>(form, "statusLabel").Text);
            }
            // A user with no other journals gets only their own in the list.
            using (Form1 form = LogIn("dora", "explorer"))
            {
                ComboBox journals = Get<ComboBox>(form, "journalsBox");
                Assert.Equal(new[] { "dora" }, Texts(journals, journals.Items));
            }
        }

        [Fact]
        public void PostSendsTheEntryWithItsOptions()
        {
            using (Form1 form = LogIn("alice", "wonderland"))
            {
                TextBox subject = Get<TextBox>(form, "subjectBox");
                // After posting, the subject box is expected to return to this text.
                string banner = subject.Text;
                subject.Text = "Tea";
                // Non-ASCII text checks that the entry reaches the server intact and is read back
                // intact; StandIn reads the server's output as UTF-8.
                Get<TextBox>(form, "PostBox").Text = "Grüße aus Köln";
                Get<TextBox>(form, "moodBox").Text = "curious";
                Get<TextBox>(form, "musicBox").Text = "Twinkle, twinkle";
                // Index 2 of the list checked at login is "hat", which is sent as picture_keyword.
                Get<ComboBox>(form, "pictureList").SelectedIndex = 2;
                Get<CheckBox>(form, "commentCheck").Checked = true;
                Get<ComboBox>(form, "screenList").SelectedIndex = 2;
                // Index 1 of the journals list is "rabbit_hole", so the post goes to that journal
                // while poster stays alice.
                Get<ComboBox>(form, "journalsBox").SelectedIndex = 1;
                // Index 3 is "Custom". With the second group, "Tea party", selected, the entry is
                // expected to carry usemask with allowmask 4.
                Get<ComboBox>(form, "securityBox").SelectedIndex = 3;
                Get<ListBox>(form, "fgBox").SelectedIndex = 1;
                Click(form, Get<TabPage>(form, "postTab"), "PostButton");

                string entry = standIn.NextEntry();
                Assert.Contains("\"journal\": \"rabbit_hole\", \"poster\": \"alice\", \"subject\": \"Tea\", \"event\": \"Grüße aus Köln\"", entry);
                Assert.Contains("\"security\": \"usemask\", \"allowmask\": 4", entry);
                Assert.Contains("\"current_mood\": \"curious\"", entry);
                Assert.Contains("\"current_music\": \"Twinkle, twinkle\"", entry);
                Assert.Contains("\"picture_keyword\": \"hat\"", entry);
                Assert.Contains("\"opt_nocomments\": true", entry);
                Assert.Contains("\"opt_screening\": \"R\"", entry);
                Assert.Equal("Posted", Get<Label>(form, "statusLabel").Text);
                Assert.Equal("", Get<TextBox>(form, "PostBox").Text);
                Assert.Equal(banner, subject.Text);
            }
        }

        [Fact]
        public void PostSendsTheChosenDate()
        {
            using (Form1 form = LogIn("alice", "wonderland"))
            {
                // With currentCheck cleared, the entry is expected to carry the date set below.
                Get<TabControl>(form, "tabControl1").SelectedTab = Get<TabPage>(form, "currentTab");
                Get<CheckBox>(form, "currentCheck").CheckState = CheckState.Unchecked;
                Get<NumericUpDown>(form, "yearUpDown").Value = 2001;
                // SelectedIndex is zero-based, so index 2 is expected to send mon 3.
                Get<DomainUpDown>(form, "monthUpDown").SelectedIndex = 2;
                Get<NumericUpDown>(form, "dayUpDown").Value = 14;
                Get<NumericUpDown>(form, "hourUpDown").Value = 9;
                Get<NumericUpDown>(form, "minUpDown").Value = 30;
                Click(form, Get<TabPage>(form, "postTab"), "PostButton");

                Assert.Contains("\"year\": 2001, \"mon\": 3, \"day\": 14, \"hour\": 9, \"min\": 30", standIn.NextEntry());
            }
        }

        [Fact]
        public void SavedAccountsCanBeChosenRefreshedRemovedAndLeft()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml");
            // Holds one account per line with tab-separated fields. Only alice's line has the
            // third field "*", and alice is the account expected to be selected at start.
            File.WriteAllText(config, "alice\twonderland\t*\ncarol\tchristmas\t\n");
            try
            {
                using (Form1 form = new Form1())
                {
                    form.Show();
                    ComboBox accounts = Get<ComboBox>(form, "accountsBox");
                    Assert.Equal(new[] { "alice", "carol" }, Texts(accounts, accounts.Items));
                    Assert.Equal("alice", accounts.SelectedItem);

                    // Choosing a saved account is enough to post as that account, with no login
                    // step.
                    accounts.SelectedItem = "carol";
                    Click(form, Get<TabPage>(form, "postTab"), "PostButton");
                    Assert.Contains("\"journal\": \"carol\", \"poster\": \"carol\"", standIn.NextEntry());

                    TabPage loginTab = Get<TabPage>(form, "loginTab");
                    // Refreshing twice must still list each journal only once.
                    Click(form, loginTab, "refreshButton");
                    Click(form, loginTab, "refreshButton");
                    ComboBox journals = Get<ComboBox>(form, "journalsBox");
                    Assert.Equal(new[] { "carol", "choir", "carollers" }, Texts(journals, journals.Items));

                    Click(form, loginTab, "removeButton");
                    // Again, with no account chosen now: nothing changes.
                    Click(form, loginTab, "removeButton");
                    // Carol's line is expected gone and alice's line without its "*". Carriage
                    // returns are stripped so the check holds with either line ending.
                    Assert.Equal("alice\twonderland\t\n", File.ReadAllText(config).Replace("\r", ""));

                    Click(form, loginTab, "logoutButton");
                    Assert.True(Get<TextBox>(form, "loginBox").Visible);
                    Assert.False(accounts.Visible);
                    Assert.Equal("Not logged in", Get<Label>(form, "statusLabel").Text);
                }
            }
            finally
            {
                // Deletes the file even when an assertion fails, so it does not outlive the test.
                File.Delete(config);
            }
        }

        [Fact]
        public void WrongPasswordGivesTheServersFault()
        {
            // Bypasses the form and uses XmlRpcRequest directly, so the fault is read straight
            // from XmlRpcResponse.
            XmlRpcRequest request = new XmlRpcRequest();
            request.MethodName = "LJ.XMLRPC.login";
            Hashtable login = new Hashtable();
            login.Add("username", "alice");
            login.Add("password", "looking-glass");
            request.Params.Add(login);
            XmlRpcResponse response = request.Send(standIn.Url);
            Assert.True(response.IsFault);
            Assert.Equal("Invalid password", response.FaultString);
        }
    }
}
