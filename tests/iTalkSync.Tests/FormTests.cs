/*
 * Drives Form1 from start to end on a UI thread of its own, through App. It covers the start
 * checks that end the program with a message box, the About splash, the automatic and manual
 * update checks, the unhandled-error report and the footer's size grip and logo. The tests share
 * the program's saved settings, so every test that changes LastUpdate, SkipBuild or Form1.Build
 * puts them back in a finally block. The update tests wrap App in Posts so that the updater's
 * callbacks run on that App's thread. AppcastTests runs the updater directly against a feed that
 * FeedServer serves through a proxy, and counts the CheckedForUpdate events across the steps of
 * one test.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Griffin.Appcasting;
using Xunit;

namespace iTalkSync.Tests
{
    /// <summary>The start's checks, About, the update checks, the error report and the footer, through Form1 and the real updater.</summary>
    public class FormTests
    {
        /// <summary>
        /// The folder where the tests look for the marker files installer-ran.txt and
        /// opened-urls.txt. Each test deletes its file first and then waits for it to appear.
        /// </summary>
        private static readonly string Home = Environment.GetEnvironmentVariable("HOME");
        /// <summary>
        /// A last-check time one day back, in DateTime.ToString's current-culture format, the form
        /// in which LastUpdate is stored as a string.
        /// </summary>
        private static readonly string DayOld = DateTime.Now.AddDays(-1).ToString();

        private static ApplicationSettingsBase Settings
        {
            // Looked up by name in Form1's assembly and read through the static Default property,
            // so the tests change the same settings instance that the program reads and saves.
            get { return (ApplicationSettingsBase)typeof(Form1).Assembly.GetType("iTalkSync.Properties.Settings").GetProperty("Default").GetValue(null); }
        }

        private static void SetSettings(string lastUpdate, string skipBuild)
        {
            Settings["LastUpdate"] = lastUpdate;
            Settings["SkipBuild"] = skipBuild;
            // The values are saved, not only set, so that a later Reload, or a fresh Form1 in the
            // same test, finds them in storage.
            Settings.Save();
        }

        /// <summary>
        /// Enumerating OpenForms throws InvalidOperationException when another thread opens or
        /// closes a form during the loop. The check is then started again, with no limit on
        /// retries.
        /// </summary>
        internal static bool Open(string titleOrType)
        {
            try
            {
                return Application.OpenForms.Cast<Form>().Any(f => f.Text == titleOrType || f.GetType().Name == titleOrType);
            }
            catch (InvalidOperationException)
            {
                return Open(titleOrType);
            }
        }

        /// <summary>
        /// Joins the Text of each direct child control, one per line. The read runs on the form's
        /// own thread through Invoke.
        /// </summary>
        internal static string Texts(Form form)
        {
            return (string)form.Invoke((Func<string>)(() => string.Join("\n", form.Controls.Cast<Control>().Select(c => c.Text))));
        }

        /// <summary>
        /// Clicks the first direct child button whose caption matches exactly, on the form's
        /// thread. First throws when no button matches, which fails the test.
        /// </summary>
        internal static void Press(Form form, string button)
        {
            form.Invoke((Action)(() => form.Controls.OfType<Button>().First(b => b.Text == button).PerformClick()));
        }

        /// <summary>Mono posts every WindowsFormsSynchronizationContext through one control of the process's first UI thread;
        /// the updater's posts must reach this App's thread, as they reach the program's only UI thread.</summary>
        internal sealed class Posts : IDisposable
        {
            private static readonly FieldInfo Control = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic);
            /// <summary>
            /// Keeps the control that was in the field when this Posts was made, so that Dispose
            /// can put the process's original control back.
            /// </summary>
            private readonly object _first = Control.GetValue(null);

            public Posts(App app)
            {
                // From here on, every post made through a WindowsFormsSynchronizationContext runs
                // on app's UI thread. The tests dispose Posts before App, so the original control
                // is back before the form closes.
                Control.SetValue(null, app.Form);
            }

            public void Dispose()
            {
                Control.SetValue(null, _first);
            }
        }

        /// <summary>
        /// Runs the ip command with the given arguments and blocks until it exits, so the link
        /// change is in place before the next step.
        /// </summary>
        private static void Ip(string args)
        {
            Process.Start(new ProcessStartInfo("ip", args) { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>
        /// Starts Form1 with a last check of now, not a day-old one. It waits up to 40 seconds for
        /// a message box, compares its exact text through the box's private msgbox_text field,
        /// presses OK and expects Form1's UI thread to end.
        /// </summary>
        private static void ExitsSaying(string message)
        {
            SetSettings(DateTime.Now.ToString(), "");
            try
            {
                using (App app = new App())
                {
                    Form box = App.WaitForWindow("MessageBoxForm", 40);
                    Assert.Equal(message, App.Field(box, "msgbox_text"));
                    App.Answer(box, DialogResult.OK);
                    Assert.True(App.Until(() => app.Exited), "Form1 did not exit");
                    // Mono leaves a form that Application.Exit closed during Load in OpenForms, where the updater finds its owner.
                    typeof(FormCollection).GetMethod("Remove", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Application.OpenForms, new object[] { app.Form });
                }
            }
            finally
            {
                // Both settings are cleared whatever the outcome, so later tests start from empty
                // values.
                SetSettings("", "");
            }
        }

        [Fact]
        public void BonjourNotRunningSaysSoAndExits()
        {
            // Takes the test machine's veth links down. The ServiceController stub reports Bonjour
            // as running only while an up, non-loopback, multicast-capable interface exists, so it
            // can now report Bonjour as stopped.
            Ip("link set veth0 down");
            Ip("link set veth1 down");
            try
            {
                ExitsSaying("Apple's Bonjour Service will not start.  Please reinstall Bonjour.");
            }
            finally
            {
                Ip("link set veth0 up");
                Ip("link set veth1 up");
                // After the links come back up, the multicast route through veth0 is added again
                // so that multicast traffic takes that link.
                Ip("route add 224.0.0.0/4 dev veth0");
            }
        }

        [Fact]
        public void NoRebootSinceInstallSaysSoAndExits()
        {
            // An empty uninstall.exe beside the executable is what this test creates to bring on
            // the not-rebooted message. The file is deleted afterwards even when the check fails.
            string crumb = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "uninstall.exe");
            File.WriteAllText(crumb, "");
            try
            {
                ExitsSaying("You haven't rebooted since installing iTalk Sync. Please reboot your computer.");
            }
            finally
            {
                File.Delete(crumb);
            }
        }

        [Fact]
        public void AboutOpensTheSplashAndCloseFormFadesItOut()
        {
            using (App app = new App())
            {
                // Calls the protected WndProc by reflection on the UI thread with message code
                // 0x112 and zero parameters. The test expects this message to open the About
                // splash.
                app.On(() => typeof(Form1).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(app.Form, new object[] { Message.Create(app.Form.Handle, 0x112, IntPtr.Zero, IntPtr.Zero) }));
                Form about = App.WaitForWindow("SplashScreen");
                about.Invoke((Action)about.Close);
                Assert.True(App.Until(() => !Open("SplashScreen")));
            }
            // The second half drives the splash without Form1. ShowSplashScreen must open it,
            // Opacity must reach 1 as it fades in, and CloseForm must take it out of OpenForms
            // within 5 seconds.
            SplashScreen.ShowSplashScreen();
            Form splash = App.WaitForWindow("SplashScreen");
            Assert.True(App.Until(() => (double)splash.Invoke((Func<double>)(() => splash.Opacity)) == 1), "it did not fade in");
            SplashScreen.CloseForm();
            Assert.True(App.Until(() => !Open("SplashScreen"), 5), "it did not close");
        }

        [Fact]
        public void DayOldCheckOffersBuild117AndInstallRunsTheInstaller()
        {
            string ran = Path.Combine(Home, "installer-ran.txt");
            File.Delete(ran);
            // A day-old last check with no skipped build is what this test sets before Form1
            // starts, and it expects the start to offer an update.
            SetSettings(DayOld, "");
            try
            {
                using (App app = new App())
                using (new Posts(app))
                {
                    Form dialog = App.WaitForWindow("Software Update");
                    Assert.Contains("iTalk Sync 1.1 is now available (you have 1.0)", Texts(dialog));
                    Press(dialog, "Install Update");
                    // The installer counts as run once installer-ran.txt appears in HOME. The file
                    // was deleted first, so a leftover from an earlier run cannot pass the test.
                    Assert.True(App.Until(() => File.Exists(ran)), "the installer did not run");
                }
            }
            finally
            {
                SetSettings("", "");
            }
        }

        [Fact]
        public void SkipThisVersionIsKeptAndTheNextStartStaysSilent()
        {
            SetSettings(DayOld, "");
            try
            {
                using (App app = new App())
                using (new Posts(app))
                {
                    Press(App.WaitForWindow("Software Update"), "Skip This Version");
                    // LastUpdate changing away from DayOld is taken as the sign that the updater
                    // finished and stored its result.
                    Assert.True(App.Until(() => (string)Settings["LastUpdate"] != DayOld));
                }
                // Reload rereads the stored settings, so the SkipBuild checked next is the value
                // the program saved, not only a value held in memory.
                Settings.Reload();
                Assert.Equal("117", Settings["SkipBuild"]);
                // This change is made only in memory. The second Form1 sees a day-old last check
                // again while SkipBuild stays 117, so a silent start shows that the skip held.
                Settings["LastUpdate"] = DayOld;
                using (App app = new App())
                using (new Posts(app))
                {
                    // The wait ends when the check finishes, or earlier if the dialog appears
                    // after all. In that second case the next assertion fails.
                    Assert.True(App.Until(() => (string)Settings["LastUpdate"] != DayOld || Open("Software Update")));
                    Assert.False(Open("Software Update"));
                }
            }
            finally
            {
                SetSettings("", "");
            }
        }

        [Fact]
        public void ManualCheckOnTheNewestBuildSaysUpToDate()
        {
            // Build is set to 117, the build this suite expects the feed to offer as newest, so a
            // manual check must report no update. The finally block restores 116.
            Form1.Build = "117";
            try
            {
                using (App app = new App())
                using (new Posts(app))
                {
                    app.On(() => app.Form.CheckForUpdate());
                    Form box = App.WaitForWindow("You're up to date!");
                    Assert.Equal("iTalk Sync 1.0 is the newest version available.", App.Field(box, "msgbox_text"));
                    App.Answer(box, DialogResult.OK);
                }
            }
            finally
            {
                Form1.Build = "116";
                SetSettings("", "");
            }
        }

        private static string Report(object thrown)
        {
            // Program's private MyExceptionHandler is called directly, on a new STA thread. The
            // test expects the call to block until the report is answered, and then joins that
            // thread.
            MethodInfo handler = typeof(Form1).Assembly.GetType("iTalkSync.Program").GetMethod("MyExceptionHandler", BindingFlags.Static | BindingFlags.NonPublic);
            Thread thread = new Thread(delegate()
            {
                try
                {
                    // The handler is called with isTerminating false.
                    handler.Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(thrown, false) });
                }
                catch (TargetInvocationException)
                {
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Form form = App.WaitForWindow("iTalk Sync Error");
            // Reads the private _detailsTextBox on the report's own thread.
            string text = (string)form.Invoke((Func<string>)(() => ((TextBox)App.Field(form, "_detailsTextBox")).Text));
            App.Answer(form, DialogResult.OK);
            Assert.True(thread.Join(10000), "the report did not close");
            return text;
        }

        [Fact]
        public void UnhandledErrorIsReportedWithItsDetailsOrWithout()
        {
            Exception error;
            try
            {
                // The exception is thrown and caught so that it carries a stack trace, and the
                // report must show that trace with this test's name.
                throw new InvalidOperationException("disk on fire");
            }
            catch (Exception e)
            {
                error = e;
            }
            string text = Report(error);
            Assert.Contains("System.InvalidOperationException: disk on fire", text);
            Assert.Contains("FormTests.UnhandledErrorIsReportedWithItsDetailsOrWithout", text);
            // A thrown object that is not an Exception must give the fixed text that says there
            // are no details.
            Assert.Equal("The error did not come with any details.", Report("not an Exception"));
        }

        private static void Grip(Control footer, string mouse, int x, int y)
        {
            // Calls the footer's private _sizeGrip_MouseDown, _sizeGrip_MouseMove or
            // _sizeGrip_MouseUp handler directly, with _sizeGrip as the sender and a left-button
            // event at (x, y).
            App.Call(footer, "_sizeGrip_" + mouse, App.Field(footer, "_sizeGrip"), new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        [Fact]
        public void SizeGripGrowsTheWindowAndTheLogoOpensTheMakersSite()
        {
            string urls = Path.Combine(Home, "opened-urls.txt");
            File.Delete(urls);
            using (App app = new App())
            {
                Control footer = app.Get<Control>("footer1");
                int height = app.On(() => app.Form.Height);
                app.On(() => { Grip(footer, "MouseDown", 3, 4); Grip(footer, "MouseMove", 3, 10); });
                // A press at y=4 followed by a move to y=10 is a drag of 10 - 4 = 6 pixels, so the
                // form must grow by exactly 6.
                Assert.Equal(height + 6, app.On(() => app.Form.Height));
                app.On(() => App.Call(footer, "_logo_Click", App.Field(footer, "_logo"), EventArgs.Empty));
                // The logo click is checked by waiting for the site's address to show up in
                // opened-urls.txt.
                Assert.True(App.Until(() => File.Exists(urls) && File.ReadAllText(urls).Contains("http://www.northwind-devices.example")));
            }
        }

        [Fact]
        public void SizeGripMovesNothingUnlessPressed()
        {
            using (App app = new App())
            {
                Control footer = app.Get<Control>("footer1");
                int height = app.On(() => app.Form.Height);
                app.On(() =>
                {
                    Grip(footer, "MouseMove", 3, 10);
                    Grip(footer, "MouseDown", 3, 4);
                    Grip(footer, "MouseUp", 3, 4);
                    Grip(footer, "MouseMove", 3, 20);
                });
                Assert.Equal(height, app.On(() => app.Form.Height));
            }
        }
    }

    /// <summary>Serves a feed of several releases on 127.0.0.1:8081 and makes it the proxy for the test.</summary>
    public sealed class FeedServer : IDisposable
    {
        /// <summary>
        /// The proxy in force before this server started. Dispose puts it back.
        /// </summary>
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;
        /// <summary>
        /// A fresh, randomly named folder under the temporary path. It holds feed.xml and is
        /// deleted with its contents on Dispose.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly Process _server;

        public FeedServer()
        {
            // The three items are listed out of build order (118, 120, 119) with versions 1.2, 2.0
            // and 1.3. An offer of 2.0 therefore shows that the newest build is chosen by its
            // number, not by its place in the feed.
            string items = string.Concat(new[] { "118:1.2", "120:2.0", "119:1.3" }.Select(b => "<item><title>T</title><description>notes</description>"
                + "<enclosure url=\"http://updates.vendor.example/T.exe\" appcast:version=\"" + b.Split(':')[1] + "\" appcast:build=\"" + b.Split(':')[0] + "\"/></item>"));
            File.WriteAllText(Path.Combine(_folder, "feed.xml"), "<rss version=\"2.0\" xmlns:appcast=\"http://www.northwind-devices.example/appcast\"><channel>"
                + items + "</channel></rss>");
            // The folder two levels above the test assembly is taken as the repository root. The
            // update-server script there is started with port 8081 and the folder to serve.
            string repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(FeedServer).Assembly.Location), "..", ".."));
            _server = Process.Start(new ProcessStartInfo("python3", repo + "/stubs/update-server 8081 " + _folder) { UseShellExecute = false });
            // Polls every 100 ms for up to 10 seconds until a TCP connection to port 8081 opens.
            Assert.True(App.Until(Listening, 10), "the feed server did not start");
            // Every WebRequest that uses the default proxy now goes to this local server,
            // including requests for the feed's host.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:8081/");
        }

        private static bool Listening()
        {
            try
            {
                // A connection that opens is proof enough, so it is closed at once.
                new TcpClient("127.0.0.1", 8081).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _proxy;
            // The server is killed and waited for, so the process is gone before its folder is
            // deleted.
            _server.Kill();
            _server.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }

    /// <summary>The appcast's rules, through the real UIAppcastUpdater on Form1's UI thread.</summary>
    public class AppcastTests : IClassFixture<FeedServer>
    {
        /// <summary>
        /// Counts CheckedForUpdate events. xUnit creates a new instance for each test, so each test
        /// starts at 0.
        /// </summary>
        private int _checks;

        private UIAppcastUpdater Updater(string feed)
        {
            // The updater starts as build 116, version 1.0, with a one-day interval. Its feed
            // address goes through the FeedServer proxy.
            UIAppcastUpdater updater = new UIAppcastUpdater("116", new AppcastFeed("http://updates.vendor.example/" + feed));
            updater.ApplicationName = "T";
            updater.CurrentVersion = "1.0";
            updater.CheckInterval = TimeSpan.FromDays(1);
            updater.CheckedForUpdate += delegate { _checks++; };
            return updater;
        }

        [Fact]
        public void NewestBuildIsOfferedAndASkippedOneOnlyOnAManualCheck()
        {
            using (App app = new App())
            using (new FormTests.Posts(app))
            {
                UIAppcastUpdater updater = Updater("feed.xml");
                // These tests treat CheckForUpdate(true) as the automatic check. This first call
                // has no earlier check to go by, so it must offer the newest build.
                app.On(() => updater.CheckForUpdate(true));
                Form dialog = App.WaitForWindow("Software Update");
                Assert.Contains("T 2.0 is now available (you have 1.0)", FormTests.Texts(dialog));
                FormTests.Press(dialog, "Remind Me Later");
                Assert.True(App.Until(() => _checks == 1));

                app.On(() => updater.CheckForUpdate(true));
                // A second automatic check right after the first must do nothing, because the last
                // check is under a day old. The empty call through On only returns after posts
                // queued on the UI thread before it have run.
                Thread.Sleep(1000);
                app.On(() => { });
                Assert.False(FormTests.Open("Software Update"));
                Assert.Equal(1, _checks);

                updater.SkipBuild = "120";
                // With build 120 skipped and the last check reset to MinValue, the automatic check
                // runs and raises its event but must offer nothing.
                updater.LastUpdateCheck = DateTime.MinValue;
                app.On(() => updater.CheckForUpdate(true));
                Assert.True(App.Until(() => _checks == 2 || FormTests.Open("Software Update")));
                Assert.False(FormTests.Open("Software Update"));

                // A manual check ignores SkipBuild and offers build 120 again. Pressing Remind Me
                // Later then brings the count to 3.
                app.On(() => updater.CheckForUpdate());
                FormTests.Press(App.WaitForWindow("Software Update"), "Remind Me Later");
                Assert.True(App.Until(() => _checks == 3));
            }
        }

        [Fact]
        public void UnreadableFeedIsSilentAutomaticallyAndSaysSoManually()
        {
            using (App app = new App())
            using (new FormTests.Posts(app))
            {
                UIAppcastUpdater updater = Updater("missing.xml");
                // missing.xml is not in the served folder, so the feed cannot be read. The
                // automatic check gets two seconds to show an error.
                app.On(() => updater.CheckForUpdate(true));
                Thread.Sleep(2000);
                bool shown = app.On(() => FormTests.Open("Update Error"));
                if (shown)
                {
                    // An error box that did appear is answered before the assertion fails, so it
                    // does not stay open for later tests.
                    App.Answer(App.WaitForWindow("Update Error"), DialogResult.OK);
                }
                Assert.False(shown);

                app.On(() => updater.CheckForUpdate());
                Form box = App.WaitForWindow("Update Error");
                Assert.StartsWith("T could not read the update information.", (string)App.Field(box, "msgbox_text"));
                App.Answer(box, DialogResult.OK);
                // A feed that could not be read raises no CheckedForUpdate event, on either kind
                // of check.
                Assert.Equal(0, _checks);
            }
        }
    }
}
