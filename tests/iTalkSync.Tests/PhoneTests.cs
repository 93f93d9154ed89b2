/*
 * Drives the app's main form and its real client through finding phones, connecting by list or by
 * typed address, refusal, selection, download, cancel, drag and drop, sending edits, disconnecting
 * and closing. Each test opens an App and waits on its mode or on the listed services. Where a
 * test needs a second phone, it starts a Phone process on port 8766 next to the default one on
 * 8765. Phone contents are read back over HTTP from /recordings and compared with what the form
 * shows or what lands on disk. Folders and processes a test creates are removed in finally blocks
 * or Dispose, so a failed assertion leaves nothing behind.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Griffin.Windows.UI;
using iTalkSync.Clients;
using Xunit;

namespace iTalkSync.Tests
{
    /// <summary>Finding, connecting to and working with a phone: Form1 with the real Client against the phone stand-ins.</summary>
    public class PhoneTests
    {
        /// <summary>
        /// Text of lookingLabel while phones are being scanned for; tests watch for it to prove the
        /// form went back to finding.
        /// </summary>
        const string Looking = "Looking for iPhones...";

        [Fact]
        public void DoubleClickConnectsAndListsTheRecordings()
        {
            using (App app = new App())
            {
                WaitListed(app, "Test iPhone");
                // The click and the three reads share one On call, so the snapshot is taken right
                // after the handler returns, while the connect is still in progress.
                string[] connecting = app.On(() =>
                {
                    DoubleClick(app, "Test iPhone");
                    return new[] { app.Form.Mode.ToString(), app.Get<Label>("lookingLabel").Text, app.Get<Label>("msgLabel").Text };
                });
                Assert.Equal(new[] { "Mode_Connecting", "Connecting to iPhone (Test iPhone)",
                    "Please accept the sync connection from\n" + Environment.MachineName + "\non your iPhone" }, connecting);
                app.WaitForMode(ClientMode.Mode_ShowRecordings);
                // Names must match in order: the form lists recordings in the same order the
                // phone's /recordings reply gives them.
                Assert.Equal(PhoneRecordings().Select(r => (string)r["name"]), Listed(app).Select(r => r.RecordingName));
            }
        }

        [Fact]
        public void IpAddressFormConnectsOnlyOnceTheAddressIsComplete()
        {
            using (App app = new App())
            {
                Form dialog = OpenIpForm(app);
                // Pressing OK with the address still empty must leave the dialog open with no
                // DialogResult set.
                Press(dialog, "_okButton");
                Assert.True(dialog.Visible && dialog.DialogResult == DialogResult.None, "OK closed with no address");
                EnterAddress(dialog, "10.99.0.2");
                app.WaitForMode(ClientMode.Mode_ShowRecordings);
                Assert.Equal("Test iPhone", app.Get<Client>("_client").iPhoneName);
                Assert.Equal(PhoneRecordings().Length, Listed(app).Length);
            }
        }

        [Fact]
        public void IpAddressCancelOrNothingThereGoesBackToFinding()
        {
            using (App app = new App())
            {
                WaitListed(app, "Test iPhone");
                // Watching starts before Cancel, or the rescan's label text could be shown and
                // gone before anyone listens.
                ConcurrentQueue<string> seen = Watch(app);
                Form dialog = OpenIpForm(app);
                Press(dialog, "_cancelButton");
                Assert.True(App.Until(() => seen.Contains(Looking)), "Cancel did not rescan");
                WaitListed(app, "Test iPhone");

                seen = Watch(app);
                EnterAddress(OpenIpForm(app), "10.99.0.77");
                Assert.StartsWith("Could not connect to 10.99.0.77.", AnswerMessage(90));
                WaitListed(app, "Test iPhone");
                Assert.True(seen.Contains(Looking), "a failed connect did not rescan");
                // A failed connect returns to finding and must not close the app.
                Assert.False(app.Exited);
            }
        }

        [Fact]
        public void RefusedConnectionShowsAMessageAndGoesBackToTheList()
        {
            // The refusing phone runs on port 8766 beside the default phone, so both show in the
            // list.
            using (Phone phone = new Phone("Refusing Phone", "--refuse"))
            using (App app = new App())
            {
                WaitListed(app, "Refusing Phone");
                app.On(() => DoubleClick(app, "Refusing Phone"));
                Assert.Equal("Refusing Phone refused the connection.", AnswerMessage(30));
                WaitListed(app, "Refusing Phone");
                // After the refusal the default phone must still be listed too.
                Assert.Contains("Test iPhone", Services(app));
            }
        }

        [Fact]
        public void SelectionShowsNoneOneOrSeveralAndInfoWidens()
        {
            using (App app = new App())
            {
                Connect(app);
                Dictionary<string, object>[] phone = PhoneRecordings();
                // Expected length, quality and size text for recordings 0, 1 and 2, in list order.
                string[][] shown = { new[] { "0:30", "Better (22.05 kHz)", "1.3 MB" }, new[] { "0:20", "Best (44.1 kHz)", "1.7 MB" },
                    new[] { "0:10", "Good (11.025 kHz)", "215 KB" } };
                for (int i = 0; i < 3; i++)
                {
                    Select(app, i);
                    // With exactly one recording selected, the details group shows its phone name
                    // and date, the message label hides, and the send button names the connected
                    // phone.
                    Assert.Equal(new[] { "True", "True", "False", (string)phone[i]["name"], (string)phone[i]["date"] }.Concat(shown[i]).Concat(new[] { "True", "Send to Test iPhone" }),
                        Read(app, "groupBox1.Visible", "downloadButton.Enabled", "messageLabel.Visible", "nameTextBox.Text", "dateLabel.Text",
                            "lengthLabel.Text", "qualityLabel.Text", "filesizeLabel.Text", "sendButton.Visible", "sendButton.Text"));
                }
                // For zero or several selections only these four properties are checked; the
                // details group hides and the message label explains why.
                string[] panel = { "groupBox1.Visible", "downloadButton.Enabled", "messageLabel.Visible", "messageLabel.Text" };
                Select(app, 0, 1);
                Assert.Equal(new[] { "False", "True", "True", "Multiple recordings selected" }, Read(app, panel));
                Select(app);
                Assert.Equal(new[] { "False", "False", "True", "No recordings selected" }, Read(app, panel));

                // Info toggles the width: first press widens to 770, second returns to 432.
                app.Click("InfoButton_Click");
                Assert.Equal(770, app.On(() => app.Form.Width));
                app.Click("InfoButton_Click");
                Assert.Equal(432, app.On(() => app.Form.Width));
            }
        }

        [Fact]
        public void DownloadSavesTheSelectedRecordingsWithProgress()
        {
            string folder = TempFolder();
            try
            {
                using (App app = new App())
                {
                    Connect(app);
                    Select(app, 0, 1, 2);
                    Recording[] chosen = app.On(() => (Recording[])App.Call(app.Form, "GetSelections"));
                    // Download is called on the client directly with the form's own selection, not
                    // through the download button.
                    app.Get<Client>("_client").Download(chosen, folder);
                    long total = chosen.Sum(r => r.Size);
                    ProgressForm progress = null;
                    // progress is captured inside the wait so the later reads use the same form;
                    // the wait ends only when its value has reached the total and the main form no
                    // longer reports progress showing.
                    Assert.True(App.Until(() => (progress = app.Get<ProgressForm>("_progressForm")) != null && progress.Value == total && !app.Form.ProgressShowing), "no progress shown");
                    Assert.Equal(new object[] { "Downloading", (double)total, (double)total, false },
                        app.On(() => new object[] { progress.Text, progress.Maximum, progress.Value, progress.Visible }));
                    foreach (Dictionary<string, object> r in PhoneRecordings())
                    {
                        // Each file is named by the phone's "file" entry and must be as long as
                        // its "size", which the property list gives as a Number.
                        Assert.Equal((long)((Number)r["size"]).DoubleValue(), new FileInfo(Path.Combine(folder, (string)r["file"])).Length);
                    }
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CancelledDownloadLeavesNoPartialFile()
        {
            string folder = TempFolder();
            try
            {
                // A 2 GiB (1L << 31 bytes) Big.wav makes the download long enough to still be
                // running when cancel is pressed.
                using (Phone phone = new Phone("Big Phone", "", 1L << 31))
                using (App app = new App())
                {
                    Connect(app, "Big Phone");
                    Select(app, 0);
                    app.Get<Client>("_client").Download(app.On(() => (Recording[])App.Call(app.Form, "GetSelections")), folder);
                    string partial = Path.Combine(folder, "Big.wav");
                    // Cancel is pressed only once the partial file exists and has bytes, so it
                    // interrupts a transfer that has started.
                    Assert.True(App.Until(() => File.Exists(partial) && new FileInfo(partial).Length > 0), "no download started");
                    ProgressForm progress = (ProgressForm)App.WaitForWindow("ProgressForm");
                    Press(progress, "_cancelButton");
                    Assert.True(App.Until(() => !File.Exists(partial)), "the partial file stayed");
                    Assert.False(app.Form.ProgressShowing);
                    Assert.False(app.On(() => progress.Visible));
                    // A cancel must not raise any message box.
                    Assert.DoesNotContain(Application.OpenForms.Cast<Form>().ToArray(), f => f is GriffinMessageBox);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DragCopiesThePlaceholderThenDownloadsIntoItsFolder()
        {
            // The drop folder is a fresh uniquely named folder on the Desktop; finally removes it.
            string folder = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Drop " + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                using (App app = new App())
                {
                    Connect(app);
                    Select(app, 0, 2);
                    Recording[] chosen = app.On(() => (Recording[])App.Call(app.Form, "GetSelections"));
                    string placeholder = app.Get<Client>("_client").StartDragDrop(chosen);
                    string copy = Path.Combine(folder, Path.GetFileName(placeholder));
                    // Copying the placeholder into the folder plays the part of the drop; the
                    // client must then remove the copy and download into that folder.
                    File.Copy(placeholder, copy);
                    Assert.True(App.Until(() => !File.Exists(copy)), "the placeholder stayed");
                    // Files are sorted ordinally, so this holds only while the chosen recordings
                    // are already in ordinal order of their file names.
                    Assert.Equal(chosen.Select(r => r.FileName + " " + r.Size),
                        Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).Select(f => Path.GetFileName(f) + " " + new FileInfo(f).Length));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SendKeepsTheNewNameAndNotesOnThePhone()
        {
            using (Phone phone = new Phone("Editing Phone"))
            using (App app = new App())
            {
                Connect(app, "Editing Phone");
                Select(app, 2);
                string name = "Renamed " + Guid.NewGuid().ToString("N"), notes = "Notes " + Guid.NewGuid().ToString("N");
                Send(app, name, notes);
                // WaitFor counts all matching lines since the phone started, so the first send
                // waits for 1 and the second below for 2.
                Assert.True(phone.WaitFor("Stored the name and notes of Memo", 1), "nothing sent");
                // Index 2 on the phone at 8766 is the recording selected above; its name and notes
                // are joined with "/".
                Assert.Equal(name + "/" + notes, OnPhone(8766, 2));
                // Sending an empty name and notes: the phone keeps the earlier name but stores the
                // empty notes, and the name box shows the kept name again.
                Send(app, "", "");
                Assert.True(phone.WaitFor("Stored the name and notes of Memo", 2), "new notes not sent");
                Assert.Equal(name + "/", OnPhone(8766, 2));
                Assert.Equal(name, app.On(() => app.Get<TextBox>("nameTextBox").Text));
            }
        }

        [Fact]
        public void DisconnectSaysGoodbyeAndGoesBackToFinding()
        {
            using (Phone phone = new Phone("Other Phone"))
            using (App app = new App())
            {
                Connect(app, "Other Phone");
                ConcurrentQueue<string> seen = Watch(app);
                app.Click("DisconnectButton_Click");
                WaitListed(app, "Other Phone");
                Assert.True(seen.Contains(Looking), "not back to finding");
                Assert.True(phone.WaitFor("Disconnected", 1), "no /disconnect");
                // Disconnecting also empties the client's recording list.
                Assert.Empty(app.Get<Client>("_client").GetRecordingsList());
            }
        }

        [Fact]
        public void ClosingWhileConnectedDisconnectsThenCloses()
        {
            using (Phone phone = new Phone("Other Phone"))
            {
                using (App app = new App())
                {
                    Connect(app, "Other Phone");
                    // Disposing the app while connected must close its window and make the phone
                    // log a disconnect.
                    app.Dispose();
                    Assert.True(app.Exited, "the window did not close");
                    Assert.True(phone.WaitFor("Disconnected", 1), "no /disconnect");
                }
                // A fresh app must be able to connect to the same phone again after the earlier
                // one disconnected on close.
                using (App app = new App())
                {
                    Connect(app, "Other Phone");
                }
            }
        }

        [Fact]
        public void ChangeModeSetsTheControlsPerMode()
        {
            using (App app = new App())
            {
                WaitListed(app, "Test iPhone");
                Assert.Equal("rescanButton rescanLabel servicesListBox instructionsLabel", app.On(() => States(app)));
                // Read inside the same On call as the rescan click, so this is the scanning state
                // before any phone is found again.
                Assert.Equal("enterIpButton progressBar1 lookingLabel msgLabel",
                    app.On(() => { App.Call(app.Form, "RescanButton_Click", app.Form, EventArgs.Empty); return States(app); }));
                WaitListed(app, "Test iPhone");
                // Likewise the connecting state, taken before the connect completes.
                Assert.Equal("progressBar1 lookingLabel msgLabel", app.On(() => { DoubleClick(app, "Test iPhone"); return States(app); }));
                app.WaitForMode(ClientMode.Mode_ShowRecordings);
                Assert.Equal("infoButton infoLabel disconnectButton disconnectLabel recordingsListView instructionsLabel", app.On(() => States(app)));
            }
        }

        /// <summary>
        /// Lists, in this fixed order, the names from the first array whose control is enabled and
        /// then the names from the second whose control is visible, joined by single spaces, so a
        /// whole mode can be compared as one string.
        /// </summary>
        static string States(App app)
        {
            string[] enabled = { "infoButton", "infoLabel", "disconnectButton", "disconnectLabel", "rescanButton", "rescanLabel", "downloadButton", "downloadLabel" };
            string[] visible = { "enterIpButton", "servicesListBox", "recordingsListView", "progressBar1", "lookingLabel", "msgLabel", "instructionsLabel" };
            return String.Join(" ", enabled.Where(n => app.Get<Control>(n).Enabled).Concat(visible.Where(n => app.Get<Control>(n).Visible)));
        }

        /// <summary>
        /// Each entry must be "control.Property"; the property is looked up by reflection on the
        /// control's type and its value returned as text, all inside one On call.
        /// </summary>
        static string[] Read(App app, params string[] properties)
        {
            return app.On(() => properties.Select(p =>
            {
                Control c = app.Get<Control>(p.Split('.')[0]);
                return c.GetType().GetProperty(p.Split('.')[1]).GetValue(c).ToString();
            }).ToArray());
        }

        /// <summary>
        /// Fills both boxes, then runs the send handler as if the button were clicked.
        /// </summary>
        static void Send(App app, string name, string notes)
        {
            app.On(() =>
            {
                app.Get<TextBox>("nameTextBox").Text = name;
                app.Get<TextBox>("notesTextBox").Text = notes;
                App.Call(app.Form, "sendButton_Click", app.Form, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Returns "name/notes" for the recording at index on the phone listening on port.
        /// </summary>
        static string OnPhone(int port, int index)
        {
            Dictionary<string, object> r = PhoneRecordings(port)[index];
            return r["name"] + "/" + r["notes"];
        }

        static Dictionary<string, object>[] PhoneRecordings(int port = 8765)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://10.99.0.2:" + port + "/recordings");
            request.Proxy = null;
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                return ((object[])PropertyList.Read(stream)).Cast<Dictionary<string, object>>().ToArray();
            }
        }

        /// <summary>
        /// Each list item's Tag holds its Recording, returned in list order.
        /// </summary>
        static Recording[] Listed(App app)
        {
            return app.On(() => app.Get<ListView>("recordingsListView").Items.Cast<ListViewItem>().Select(i => (Recording)i.Tag).ToArray());
        }

        static string[] Services(App app)
        {
            return app.On(() => app.Get<ListBox>("servicesListBox").Items.Cast<string>().ToArray());
        }

        /// <summary>
        /// Waits for both the services mode and the phone's name in the list; a name listed during
        /// another mode does not count.
        /// </summary>
        static void WaitListed(App app, string phone)
        {
            Assert.True(App.Until(() => app.Form.Mode == ClientMode.Mode_ShowServices && Services(app).Contains(phone)), phone + " not listed");
        }

        /// <summary>
        /// Touches the list box directly, so callers run it inside app.On.
        /// </summary>
        static void DoubleClick(App app, string phone)
        {
            app.Get<ListBox>("servicesListBox").SelectedItem = phone;
            App.Call(app.Form, "servicesListBox_DoubleClick", app.Form, EventArgs.Empty);
        }

        static void Connect(App app, string phone = "Test iPhone")
        {
            WaitListed(app, phone);
            app.On(() => DoubleClick(app, phone));
            app.WaitForMode(ClientMode.Mode_ShowRecordings);
        }

        /// <summary>
        /// Selects exactly the given indices and deselects all others; called with none, it clears
        /// the selection.
        /// </summary>
        static void Select(App app, params int[] indices)
        {
            app.On(() =>
            {
                foreach (ListViewItem item in app.Get<ListView>("recordingsListView").Items)
                {
                    item.Selected = indices.Contains(item.Index);
                }
            });
        }

        static Form OpenIpForm(App app)
        {
            // The click is queued with BeginInvoke so this method does not wait for the handler
            // and can go on to find the dialog by its title.
            app.Form.BeginInvoke((Action)(() => App.Call(app.Form, "enterIpButton_Click", app.Form, EventArgs.Empty)));
            return App.WaitForWindow("Enter IP Address");
        }

        static void EnterAddress(Form dialog, string address)
        {
            // The address is set on the dialog's own thread through Invoke, then OK is pressed.
            dialog.Invoke((Action)(() => ((Control)App.Field(dialog, "_ipAddressControl")).Text = address));
            Press(dialog, "_okButton");
        }

        static string AnswerMessage(int seconds)
        {
            // Waits up to seconds for the box, answers it with OK and returns the text it showed.
            GriffinMessageBox box = (GriffinMessageBox)App.WaitForWindow("GriffinMessageBox", seconds);
            App.Answer(box, DialogResult.OK);
            return box.Message;
        }

        static void Press(Form dialog, string button)
        {
            // Waits for the dialog to be visible before clicking, then clicks on the dialog's
            // thread.
            Assert.True(App.Until(() => dialog.Visible), dialog.Text + " not shown");
            dialog.Invoke((Action)((Button)App.Field(dialog, button)).PerformClick);
        }

        /// <summary>Records lookingLabel's text each time it shows: the finding and connecting modes.</summary>
        static ConcurrentQueue<string> Watch(App app)
        {
            ConcurrentQueue<string> seen = new ConcurrentQueue<string>();
            app.On(() =>
            {
                Label label = app.Get<Label>("lookingLabel");
                // Handling both events records a label that is shown with new text and one whose
                // text changes while shown; hidden changes are ignored.
                EventHandler shown = delegate { if (label.Visible) seen.Enqueue(label.Text); };
                label.VisibleChanged += shown;
                label.TextChanged += shown;
            });
            return seen;
        }

        static string TempFolder()
        {
            // A new uniquely named folder under the temp path; callers delete it when done.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>A second phone stand-in on port 8766, with a folder of its own.</summary>
        sealed class Phone : IDisposable
        {
            /// <summary>
            /// This phone's own folder, passed with --folder and deleted in Dispose.
            /// </summary>
            readonly string _folder = TempFolder();
            readonly Process _process;
            /// <summary>
            /// Filled from the process's output event, which runs on another thread, so every
            /// access takes the lock.
            /// </summary>
            readonly StringBuilder _output = new StringBuilder();

            public Phone(string name, string flags = "", long bigWav = 0)
            {
                if (bigWav > 0)
                {
                    // Writes 44100 and 88200 as ints at bytes 24 and 28 (the sample-rate and
                    // byte-rate fields of the standard WAV header), then extends the file to
                    // bigWav bytes.
                    using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(_folder, "Big.wav"))))
                    {
                        w.Seek(24, SeekOrigin.Begin);
                        w.Write(44100);
                        w.Write(88200);
                        w.BaseStream.SetLength(bigWav);
                    }
                }
                // Phone.exe is looked for in a Phone folder beside the test assembly's folder and
                // run under mono on port 8766.
                string exe = Path.Combine(Path.GetDirectoryName(typeof(PhoneTests).Assembly.Location), "..", "Phone", "Phone.exe");
                ProcessStartInfo info = new ProcessStartInfo("mono", String.Format("\"{0}\" --name \"{1}\" --port 8766 --folder \"{2}\" {3}", exe, name, _folder, flags));
                // Shell execute must be off for standard output to be redirected.
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                _process = Process.Start(info);
                // The handler is attached before BeginOutputReadLine, so no line is read before it
                // can be stored.
                _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
                _process.BeginOutputReadLine();
            }

            public string Output
            {
                // Returns a copy of all output so far, taken under the lock.
                get { lock (_output) return _output.ToString(); }
            }

            public bool WaitFor(string line, int times)
            {
                // Lines are trimmed before comparing, so a trailing carriage return does not stop
                // a match; the count covers all output since start, and App.Until is given a limit
                // of 10.
                return App.Until(() => Output.Split('\n').Count(l => l.Trim() == line) >= times, 10);
            }

            public void Dispose()
            {
                // Sends SIGINT through kill and waits for the phone to print "Stopped" before it
                // is forced to stop.
                Process.Start("kill", "-INT " + _process.Id).WaitForExit();
                WaitFor("Stopped", 1);
                // If the process still runs 2000 ms later it is killed, so the folder is deleted
                // only after the process has stopped.
                if (!_process.WaitForExit(2000))
                {
                    _process.Kill();
                }
                Directory.Delete(_folder, true);
            }
        }
    }
}
