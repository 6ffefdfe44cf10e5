/*
 * Drives the tray program's forms inside the test process: the password window, the settings
 * window, About, the licence dialog and the program's Main. Controls are found by name with a
 * recursive search, and private fields are read by reflection. Message boxes are answered by a
 * Windows Forms timer that runs on the test thread, so it ticks only while a message loop is
 * pumping. That can be the modal box's own loop, the DoEvents loop in Answering or the
 * Application.Run that Main starts. Results are checked against the forms, the database, the
 * cached adapter list and the service log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BridgeChecker.Tests
{
    public class TrayTests : TestEnvironment
    {
        private const string Wired = "Intel(R) Ethernet Connection I219-LM";

        /// <summary>
        /// The search includes nested containers; Single throws when no control or more than one
        /// control has the name.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        private static T Field<T>(object owner, string name)
        {
            // Looks only at fields declared on the object's runtime type, since private fields of
            // base classes are not returned this way.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs the action while answering each message box it shows; returns the last message.
        /// </summary>
        private static string Answering(Action action, Func<bool> done = null)
        {
            string message = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // A modal message box runs its own message loop, which keeps this timer ticking,
                // so a click that shows a box can still return. ToList copies the list before
                // Close changes it.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    message = Field<string>(box, "msgbox_text");
                    box.Close();
                }
            };
            timer.Start();
            action();
            Stopwatch watch = Stopwatch.StartNew();
            // Without done the method returns as soon as the action does. With done it pumps
            // messages for up to 20 s until a box is seen, which is needed for a box that appears
            // after the click handler returns.
            while (done != null && message == null && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            timer.Stop();
            return message;
        }

        private static string EnterPassword(AdminPassword form, string password)
        {
            Find<TextBox>(form, "passwordTextBox").Text = password;
            return Answering(() => Find<Button>(form, "okButton").PerformClick());
        }

        [Fact]
        public void PasswordWindowRefusesAWrongPasswordAndOpensTheSettings()
        {
            // Fills the adapter table, so the settings grid has rows to show.
            ManageSystemAdaptersUtils.InsertSystemAdaptersInDB();
            MainForm.FormPassword = "Settings";
            using (AdminPassword form = new AdminPassword())
            {
                bool created = false;
                form.DidCreatedAdminSettingsFormEvent += () => created = true;
                form.Show();

                // An empty password shows no box and opens nothing; a wrong one shows a box and
                // still leaves no settings window.
                Assert.Null(EnterPassword(form, ""));
                Assert.Equal("Invalid password.", EnterPassword(form, "wrong"));
                Assert.Null(form.GetAdminSettings());

                Assert.Null(EnterPassword(form, BCConstants.DEFAULT_PASSWORD));
                Assert.True(created);
                AdminSettings settings = form.GetAdminSettings();
                Assert.True(settings.Visible);
                // Seven rows is the number of system adapters that the fresh database and sample
                // machine are expected to produce.
                Assert.Equal(7, Find<DataGridView>(settings, "adaptersGridView").Rows.Count);
                settings.Close();
                Assert.Null(form.GetAdminSettings());
            }
        }

        [Fact]
        public void SettingsWindowSavesAdaptersAndRulesAndTellsTheService()
        {
            File.Delete(BCDBUtils.pathOfDB);
            // The database was deleted just above, so the installer must create it again. Passing
            // RELEASE_IP_ADDRESS=1 is why the release-IP rule is expected to be checked below.
            RunProgram("BCExamples.exe", "install /TARGETDIR=" + InstallDir + " /PASSWORD= /LICENSE_KEY= /LICENSE_KEY1= /RELEASE_IP_ADDRESS=1");
            System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController("BridgeCheckerservice");
            // The test needs the service running, because saving the settings must reach it and
            // show up in its log.
            WaitFor(() => service.Status == System.ServiceProcess.ServiceControllerStatus.Running);
            try
            {
                using (AdminSettings settings = new AdminSettings())
                {
                    settings.Show();
                    FlowLayoutPanel rulesPanel = Find<FlowLayoutPanel>(settings, "rulesPanel");
                    CheckBox[] rules = rulesPanel.Controls.Cast<CheckBox>().ToArray();
                    Assert.Equal(9, rules.Length);
                    // Each rule's bounds must lie inside the panel's client area, so no checkbox
                    // is clipped or hidden.
                    Assert.All(rules, rule => Assert.True(rulesPanel.ClientRectangle.Contains(rule.Bounds), rule.Text + " lies outside the rules panel"));
                    Assert.True(rules.Single(r => r.Text.StartsWith("Release the IP address")).Checked);
                    Assert.False(rules.Single(r => r.Text == "Make the wireless adapter primary").Checked);

                    DataGridView grid = Find<DataGridView>(settings, "adaptersGridView");
                    DataGridViewRow wired = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["nameColumn"].Value == Wired);
                    wired.Cells["categoryColumn"].Value = BCConstants.CATEGORY_THIRD;
                    rules.Single(r => r.Text == "Make the wireless adapter primary").Checked = true;

                    // Save must report success in a box; the checks after the using block then
                    // confirm what was stored.
                    Assert.Equal("Settings saved.", Answering(() => Find<Button>(settings, "saveButton").PerformClick()));
                }

                Assert.Equal("Third", Category(Wired));
                // Checks the cached adapter list as well as the table, so a save that skipped the
                // refresh would fail here.
                Assert.Equal("Third", BCManagePredefinedAdaptersDBUtil.GetAdapterByName(Wired).AdapterCategory);
                Assert.Equal("1", Rule(BCConstants.MAKE_WIRELESS_ADAPTER_PRIMARY));
                Assert.Equal("1", Rule(BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER));
                // The service writes its log into the data folder, apart from TestLog, which only
                // this process writes to.
                string serviceLog = File.ReadAllText(Path.Combine(DataFolder, "bclog.log"));
                Assert.Contains("BridgeCheckerService: reloaded settings and logging level", serviceLog);
                Assert.Contains("BridgeCheckerService: loaded 1 primary", serviceLog);
            }
            finally
            {
                // Stops the service even when an assertion fails, so later tests start without it.
                service.Stop();
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndThatTheProductIsNotRegistered()
        {
            using (About about = new About())
            {
                Assert.Equal("Version 1.0, Build 0", Find<Label>(about, "versionLabel").Text);
                Assert.Equal("Not registered", Find<Label>(about, "licenseLabel").Text);
            }
        }

        [Fact]
        public void LicenceDialogShowsTheRefusal()
        {
            LexLicenseCheck.initLex();
            using (LicenseKey dialog = new LicenseKey())
            {
                dialog.Show();
                Application.DoEvents();
                Assert.False(Find<Button>(dialog, "deactivateButton").Enabled);
                Find<TextBox>(dialog, "textBox1").Text = "ABCD-EFGH";

                // The refusal may appear after the click returns, so done is passed to keep
                // pumping until a box shows.
                string message = Answering(() => Find<Button>(dialog, "button1").PerformClick(), () => true);

                Assert.Equal("Invalid product key.", message);
                Assert.Equal("Not Registered", Find<Label>(dialog, "registrationInfoLabel").Text);
                // Expects a row whose ownName is null or empty, since Scalar turns a database null
                // into "".
                Assert.Equal("", Scalar("select ownName from LicenseTable"));
            }
        }

        [Fact]
        public void TrayStartsHiddenBehindThePasswordWindowAndExitWithThePasswordEndsIt()
        {
            // Main is private and static and takes no arguments. It is invoked on the test thread,
            // so the script timer below ticks inside its message loop.
            MethodInfo main = typeof(MainForm).Assembly.GetType("BridgeChecker.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            MainForm mainForm = null;
            bool passwordWindowShown = false, mainFormVisibleAfterIt = true, timedOut = false;
            int ticksSinceCancel = 0;
            Stopwatch watch = Stopwatch.StartNew();
            Timer script = new Timer { Interval = 100 };
            script.Tick += (s, e) =>
            {
                // The main form is looked up on every tick until found, since it does not exist
                // before Main creates it.
                mainForm = mainForm ?? Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                AdminPassword password = mainForm == null ? null : Field<AdminPassword>(mainForm, "myAdminPassword");
                // The first tick that finds the password window visible cancels it. After that,
                // the main form should stay hidden.
                if (!passwordWindowShown && password != null && password.Visible)
                {
                    passwordWindowShown = true;
                    Find<Button>(password, "cancelButton").PerformClick();
                }
                else if (passwordWindowShown && ++ticksSinceCancel == 10)
                {
                    // Ten ticks of 100 ms after the cancel, about one second, the main form's
                    // visibility is recorded. Then Exit is clicked and the default password is
                    // entered.
                    mainFormVisibleAfterIt = mainForm.Visible;
                    Field<ToolStripMenuItem>(mainForm, "exitToolStripMenuItem").PerformClick();
                    // The same password window instance serves Exit; a correct entry is expected
                    // to end the loop and let Invoke return.
                    EnterPassword(password, BCConstants.DEFAULT_PASSWORD);
                }
                else if (watch.Elapsed > TimeSpan.FromSeconds(30))
                {
                    // The program did not end: end its loop so that the test fails instead of hanging.
                    script.Stop();
                    timedOut = true;
                    mainForm?.Close();
                    // Once ticks pass the tenth, the counter keeps climbing past 10, so a hung run
                    // still reaches this branch after 30 s.
                    Application.ExitThread();
                }
            };
            script.Start();

            main.Invoke(null, null);

            script.Stop();
            Assert.True(passwordWindowShown);
            // The main form must not have become visible after the password window was cancelled.
            Assert.False(mainFormVisibleAfterIt);
            Assert.False(timedOut, "Exit with the password did not end Application.Run");
        }
    }
}
