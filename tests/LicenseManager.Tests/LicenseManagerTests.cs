/*
 * Tests drive Form1 end to end on a farm described by an XML file, whose path goes to the form
 * through the SHAREPOINT_FARM_FILE environment variable, and against a licence server process that
 * the class fixture starts once. Each test writes its farm XML into a fresh temporary folder, then
 * creates and shows the form and pumps messages so its handlers run. It then finds controls by
 * name, sets their values and presses buttons, and asserts on control text, list items, the farm
 * file's contents and the request lines the server printed. The tests share the environment
 * variable, the clipboard, the server port and the static LicenseClient address, so parallel runs
 * are turned off for the assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using License_Manager;
using veldeZa.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LicenseManager.Tests
{
    // Starts the licence server stand-in (stubs/LicenseServer) where the test config points LicenseClient
    public class LicenseServerFixture : IDisposable
    {
        readonly Process server;
        /// <summary>
        /// Collects every line the server writes to standard output, so tests can check which
        /// requests reached it.
        /// </summary>
        public readonly StringWriter Requests = new StringWriter();

        public LicenseServerFixture()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseServer.exe");
            // The server runs under mono with its listening url as the only argument, and its
            // output is redirected so it can be read here.
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" http://127.0.0.1:8096/") { UseShellExecute = false, RedirectStandardOutput = true });
            // OutputDataReceived fires on another thread, so each write is locked, and the tests
            // take the same lock before reading.
            server.OutputDataReceived += (s, e) => { lock (Requests) Requests.WriteLine(e.Data); };
            server.BeginOutputReadLine();
            // This fixed pause is the only wait before the first test may call the server.
            Thread.Sleep(1500);
        }

        /// <summary>
        /// The fixture lives for the whole test class, so the server is killed once, after its last
        /// test.
        /// </summary>
        public void Dispose() { server.Kill(); }
    }

    public class LicenseManagerTests : IClassFixture<LicenseServerFixture>, IDisposable
    {
        /// <summary>
        /// The same farm id serves as the farm's Id attribute, as the environmentkey inside
        /// licences, and in the requests and url the tests expect.
        /// </summary>
        public const string FarmId = "6f1a4c1e-2b1d-4c1e-9d1a-0a1b2c3d4e5f";
        /// <summary>
        /// A stored licence as JSON, kept as a farm property under its productkey, OTHERPRODUCT.
        /// </summary>
        public const string OtherLicense = "{\"key\":\"11111111-2222-3333-4444-555555555555\",\"product\":\"Other Product\",\"productkey\":\"OTHERPRODUCT\",\"type\":\"Farm\",\"environmentkey\":\"" + FarmId + "\",\"issued\":\"2016-01-01\",\"until\":\"2016-12-31\",\"expires\":\"2017-12-31\"}";

        readonly LicenseServerFixture server;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and farm
        /// file.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "lm-" + Guid.NewGuid().ToString("N"));
        Form1 form;

        public LicenseManagerTests(LicenseServerFixture server)
        {
            this.server = server;
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Clearing the variable matters: without it, a later Start(null) would still find the
        /// previous test's farm file.
        /// </summary>
        public void Dispose()
        {
            if (form != null && !form.IsDisposed) form.Dispose();
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM_FILE", null);
            Directory.Delete(folder, true);
        }

        public static string Farm(string servers, string properties)
        {
            return "<Farm Id=\"" + FarmId + "\">" + servers + properties + "</Farm>";
        }

        public static string Property(string key, string value)
        {
            // Escape keeps the attribute well formed; for example, the quotes in the licence JSON
            // become &quot;.
            return "<Property Key=\"" + key + "\" Value=\"" + System.Security.SecurityElement.Escape(value) + "\" />";
        }

        const string ThreeServers = "<Server Name=\"SPWFE01\" Role=\"WebFrontEnd\" /><Server Name=\"SPWFE02\" Role=\"WebFrontEnd\" /><Server Name=\"SPAPP01\" Role=\"Application\" />";

        string FarmFile { get { return Path.Combine(folder, "farm.xml"); } }

        // Form1 as Main creates it, on the farm given (null: no farm file set)
        Form1 Start(string farm)
        {
            if (farm != null) File.WriteAllText(FarmFile, farm);
            // A null value removes the variable, which is how Start(null) simulates a machine with
            // no farm.
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM_FILE", farm != null ? FarmFile : null);
            form = new Form1();
            form.Show();
            // DoEvents lets the form's load-time handlers fill its controls before the test reads
            // them.
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// The search is recursive, so it reaches controls inside tab pages; Single throws if the
        /// name matches none or more than one.
        /// </summary>
        T Control<T>(string name) where T : Control { return (T)form.Controls.Find(name, true).Single(); }

        Form1 StartWithOtherLicense()
        {
            // The jalneraDisableJQuery property is a farm property that is not a licence; the
            // tests check it is neither listed nor removed.
            return Start(Farm(ThreeServers, Property("OTHERPRODUCT", OtherLicense) + Property("jalneraDisableJQuery", "true")));
        }

        void Register(string key)
        {
            Control<TabControl>("tabControl1").SelectedIndex = 1;
            Control<TextBox>("tbKey").Text = key;
            Control<Button>("buttonLicense").PerformClick();
        }

        void SelectFirstLicense()
        {
            Control<TabControl>("tabControl1").SelectedIndex = 0;
            // Selecting the item raises the list's selection change, and DoEvents lets its handler
            // fill the property grid and enable the buttons.
            Control<ListView>("lvLicenses").Items[0].Selected = true;
            Application.DoEvents();
        }

        // Points LicenseClient at a port where no licence server listens while the action runs
        static void WithoutLicenseServer(Action action)
        {
            // The field is public and static on the internal LicenseClient type, so it is reached
            // by reflection; finally restores it even when the action throws.
            var address = typeof(Form1).Assembly.GetType("LicenseClient").GetField("ServerAddress");
            object before = address.GetValue(null);
            // Port 9 is the address where no licence server listens.
            address.SetValue(null, "http://127.0.0.1:9");
            try { action(); }
            finally { address.SetValue(null, before); }
        }

        [Fact]
        public void EnvironmentTabListsTheFarmServersAndLicenseFarm()
        {
            StartWithOtherLicense();
            string nl = Environment.NewLine;
            // Servers are listed in file order as "Name (Role)", followed by a blank line and
            // whether the farm counts as a licence farm.
            Assert.Equal("Sharepoint servers found :" + nl + "SPWFE01 (WebFrontEnd)" + nl + "SPWFE02 (WebFrontEnd)" + nl + "SPAPP01 (Application)" + nl + nl + "License Farm : " + nl + "True",
                Control<TextBox>("tbEnvironment").Text);
            Assert.True(Control<Button>("buttonLicense").Enabled);
        }

        [Fact]
        public void WithoutAFarmTheEnvironmentSaysSoAndRegisterIsDisabled()
        {
            Start(null);
            Assert.Equal("No Sharepoint environment detected I.E. This is not a Sharepoint farm.", Control<TextBox>("tbEnvironment").Text);
            Assert.False(Control<Button>("buttonLicense").Enabled);
        }

        [Fact]
        public void ASingleServerInstallationIsNoLicenseFarm()
        {
            Start(Farm("<Server Name=\"SP\" Role=\"SingleServer\" />", ""));
            // With one server in the SingleServer role, the licence-farm line reads False.
            Assert.EndsWith("SP (SingleServer)" + Environment.NewLine + Environment.NewLine + "License Farm : " + Environment.NewLine + "False", Control<TextBox>("tbEnvironment").Text);
        }

        [Fact]
        public void LicensesTabListsStoredLicensesAndShowsTheSelectedOne()
        {
            StartWithOtherLicense();
            ListView list = Control<ListView>("lvLicenses");
            Assert.Equal(new[] { "Other Product" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            // Remove stays disabled until a licence is selected.
            Assert.False(Control<Button>("btnRemove").Enabled);

            SelectFirstLicense();

            ProductEntry entry = Assert.IsType<ProductEntry>(Control<PropertyGrid>("pgLicenses").SelectedObject);
            Assert.Equal("OTHERPRODUCT", entry.ProductKey);
            Assert.Equal("2016-12-31", entry.Until);
            Assert.True(Control<Button>("btnRemove").Enabled);
            Assert.True(Control<Button>("buttonMailKeyrequest").Enabled);
        }

        [Fact]
        public void FarmPropertiesThatAreNoLicensesAreNotListed()
        {
            // STOREDELSEWHERE carries the same licence JSON as OTHERPRODUCT, but under a key that
            // is not its productkey; the test expects one entry, so only the property named by the
            // productkey is listed.
            Start(Farm(ThreeServers, Property("jalneraDisableJQuery", "true") + Property("STOREDELSEWHERE", OtherLicense) + Property("OTHERPRODUCT", OtherLicense)));
            Assert.Equal(new[] { "Other Product" }, Control<ListView>("lvLicenses").Items.Cast<ListViewItem>().Select(i => i.Text));
        }

        [Fact]
        public void RegisterAnswersEachKindOfKeyAndStoresNothing()
        {
            StartWithOtherLicense();
            string before = File.ReadAllText(FarmFile);
            TextBox status = Control<TextBox>("textBoxStatus");

            // A key too short to check is refused before any request is made.
            Register("SHORTKEY");
            Assert.Equal("Please enter a valid license key", status.Text);

            // Two keys of other shapes: a base64 text and a long text that is no base64. Both get
            // the same refusal.
            Register("QUJDREVGR0hJSktMTU5PUFFSU1RVVldYWVphYmNkZWZnaGlqa2xtbm9w");
            Assert.Equal("This license is not a valid key", status.Text);

            Register("this key is no base64 text and is longer than 36");
            Assert.Equal("This license is not a valid key", status.Text);

            // A well-formed key does reach the server, which refuses it.
            Register("12345678-ABCD-4EF0-9123-456789ABCDEF");
            Assert.Equal("This license is not a valid key", status.Text);
            // The server prints each request body, so this checks the register call carried the
            // farm id and the key.
            lock (server.Requests) Assert.Contains("\"action\":\"register\",\"environmentkey\":\"" + FarmId + "\",\"key\":\"12345678-ABCD-4EF0-9123-456789ABCDEF\"", server.Requests.ToString());

            WithoutLicenseServer(() => Register("12345678-ABCD-4EF0-9123-456789ABCDEF"));
            // With no server listening, the socket error's message appears in the status box.
            Assert.Contains("Connection refused", status.Text);

            // The farm file is unchanged and the list still holds one entry, so no refused key was
            // stored.
            Assert.Equal(before, File.ReadAllText(FarmFile));
            Assert.Single(Control<ListView>("lvLicenses").Items);
        }

        [Fact]
        public void RemoveAfterConfirmationTakesTheLicenseOutOfTheFarm()
        {
            StartWithOtherLicense();
            SelectFirstLicense();

            // PerformClick blocks inside the modal confirmation, so a UI-thread timer clicks OK
            // for it. The timer takes any open form other than Form1 to be that box, and stops
            // before clicking so it clicks only once.
            var confirm = new System.Windows.Forms.Timer { Interval = 300 };
            confirm.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (box == null) return;
                confirm.Stop();
                box.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            };
            confirm.Start();
            Control<Button>("btnRemove").PerformClick();

            Assert.Empty(Control<ListView>("lvLicenses").Items);
            Assert.False(Control<Button>("btnRemove").Enabled);
            string farm = File.ReadAllText(FarmFile);
            // Only the removed licence's property leaves the farm file; the other farm property
            // stays.
            Assert.DoesNotContain("OTHERPRODUCT", farm);
            Assert.Contains("jalneraDisableJQuery", farm);
        }

        [Fact]
        public void KeyRequestRefusedByTheServerChangesNothing()
        {
            StartWithOtherLicense();
            string before = File.ReadAllText(FarmFile);
            SelectFirstLicense();

            Control<Button>("buttonMailKeyrequest").PerformClick();

            // A key request sends the selected licence's key to the server.
            lock (server.Requests) Assert.Contains("\"key\":\"11111111-2222-3333-4444-555555555555\"", server.Requests.ToString());
            // The server refuses the request, so the farm file and the list stay as they were.
            Assert.Equal(before, File.ReadAllText(FarmFile));
            Assert.Equal("Other Product", Control<ListView>("lvLicenses").Items[0].Text);

            WithoutLicenseServer(() => Control<Button>("buttonMailKeyrequest").PerformClick());
            Assert.Contains("Connection refused", Control<TextBox>("textBoxStatus").Text);
            Assert.Equal(before, File.ReadAllText(FarmFile));
        }

        [Fact]
        public void PurchaseLinkCopiesTheUrlAndHandsItToTheOpener()
        {
            StartWithOtherLicense();
            // The desktop's opener, as Form1 calls it: an xdg-open of this test first on the PATH
            string opened = Path.Combine(folder, "opened.txt");
            string opener = Path.Combine(folder, "xdg-open");
            // The fake opener writes its first argument to opened.txt, so the test can see which
            // url was handed to it.
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            Process.Start("chmod", "+x " + opener).WaitForExit();
            // Putting the folder first on PATH makes this fake xdg-open shadow the real one.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
            Control<TabControl>("tabControl1").SelectedIndex = 1;
            Control<TextBox>("tbKey").Text = "12345678-ABCD-4EF0-9123-456789ABCDEF";

            LinkLabel link = Control<LinkLabel>("linkLabel1");
            // OnLinkClicked is protected, so it is invoked by reflection with the label's first
            // link, just as a click would raise it.
            typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });

            // The url is the licence server's address, then the typed key, then the farm id as
            // environmentkey.
            string url = "http://127.0.0.1:8096/client/license/ml=12345678-ABCD-4EF0-9123-456789ABCDEF&environmentkey=" + FarmId;
            Assert.Equal(url, Clipboard.GetDataObject().GetData(DataFormats.Text));
            // The opener runs as a separate process, so the test polls for its file, up to 50
            // times 100 ms, about 5 seconds.
            for (int i = 0; i < 50 && !File.Exists(opened); i++) Thread.Sleep(100);
            Assert.Equal(url, File.ReadAllText(opened).Trim());
        }

        [Fact]
        public void CloseClosesTheForm()
        {
            StartWithOtherLicense();
            // button2 is the form's close button; clicking it should dispose the form once
            // messages are pumped.
            Control<Button>("button2").PerformClick();
            Application.DoEvents();
            Assert.True(form.IsDisposed);
        }
    }
}
