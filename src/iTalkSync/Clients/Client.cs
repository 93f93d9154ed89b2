/*
 * Connects this PC to a phone running the recording app over HTTP with property-list bodies, and
 * downloads its recordings to a chosen folder or to wherever they are dragged. Zeroconf browsing
 * fills _services under its lock and drives Form1's modes; Connect or ConnectToIpAddress sets
 * _baseUrl and starts ConnectThread, which loads the recording list. Downloads run on background
 * threads, report to Form1's progress methods and stop through _cancel and the live request. For a
 * drag, watchers find where the shell copied a placeholder file and pass that folder through a
 * named memory map, mutex and event to DropThread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net;
using System.Text;
using System.Threading;
using ZeroconfService;

namespace iTalkSync.Clients
{
    /// <summary>
    /// Finds phones running the recorder app, talks to the connected one and reports to Form1.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Port used when connecting by a bare IP address.
        /// </summary>
        public const int DefaultPort = 8765;
        /// <summary>
        /// Placeholder extension; the watchers only see files ending in it.
        /// </summary>
        private const string DropExtension = ".italksync";

        public string _machineName;
        private string _iPhoneName = "";
        private string _iPhoneModel = "iPhone";
        private bool _doEdits;

        private Form1 _form;
        private NetServiceBrowser _browser;
        private Dictionary<string, NetService> _services = new Dictionary<string, NetService>();
        private Recording[] _recordings = new Recording[0];
        private string _baseUrl;
        private bool _connected;
        /// <summary>
        /// Set by CancelDownload from another thread and read between buffers of the download loop.
        /// </summary>
        private volatile bool _cancel;
        /// <summary>
        /// Set while closing, so DropThread passes the event's signal on instead of serving it.
        /// </summary>
        private volatile bool _closed;
        /// <summary>
        /// The request being read, kept so CancelDownload can abort a read that is waiting on the
        /// network.
        /// </summary>
        private HttpWebRequest _downloadRequest;

        /// <summary>
        /// Shared by every process that opens the same name; holds the drop folder as a
        /// length-prefixed string, guarded by _dropMutex and announced by _dropEvent.
        /// </summary>
        private MemoryMappedFile _dropMap;
        private Mutex _dropMutex;
        private EventWaitHandle _dropEvent;
        private string _dropFolder;
        private List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();
        /// <summary>
        /// Guards _dragName and _dragRecordings, which StartDragDrop, watcher callbacks and
        /// DropThread all touch.
        /// </summary>
        private object _dragLock = new object();
        private string _dragName;
        private Recording[] _dragRecordings;

        public Client(Form1 form)
        {
            this._form = form;
            this._machineName = Environment.MachineName;
            try
            {
                // Opens the 64 KB map if another process already created it; each setup step turns
                // any failure into its own exception type.
                this._dropMap = MemoryMappedFile.CreateOrOpen("iTalkSyncDropFolder", 65536);
            }
            catch (Exception)
            {
                throw new MemoryMappingFailedException();
            }
            try
            {
                this._dropMutex = new Mutex(false, "iTalkSyncDropMutex");
            }
            catch (Exception)
            {
                throw new MutexCreationFailedException();
            }
            try
            {
                this._dropEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "iTalkSyncDropEvent");
            }
            catch (Exception)
            {
                throw new EventOpenFailedException();
            }
            try
            {
                this._dropFolder = Path.Combine(Path.GetTempPath(), "iTalkSync Drop");
                Directory.CreateDirectory(this._dropFolder);
                // Clears placeholders left by earlier drags.
                foreach (string old in Directory.GetFiles(this._dropFolder, "*" + DropExtension))
                {
                    File.Delete(old);
                }
            }
            catch (Exception)
            {
                throw new BadInstallException();
            }

            // The shell's copy is looked for only under the desktop and the user profile,
            // subfolders included; a drop elsewhere raises no event.
            foreach (Environment.SpecialFolder special in new Environment.SpecialFolder[] { Environment.SpecialFolder.Desktop, Environment.SpecialFolder.UserProfile })
            {
                string folder = Environment.GetFolderPath(special);
                if (Directory.Exists(folder))
                {
                    FileSystemWatcher watcher = new FileSystemWatcher(folder, "*" + DropExtension);
                    watcher.IncludeSubdirectories = true;
                    watcher.Created += new FileSystemEventHandler(Watcher_Created);
                    watcher.EnableRaisingEvents = true;
                    this._watchers.Add(watcher);
                }
            }
            // DropThread waits on the named event for as long as the process runs.
            RunThread(DropThread);
            StartBrowsing();
        }

        public string iPhoneName
        {
            get { return this._iPhoneName; }
        }

        public string iPhoneModel
        {
            get { return this._iPhoneModel; }
        }

        public bool DoEdits
        {
            get { return this._doEdits; }
        }

        private static void RunThread(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }

        #region Finding phones
        private void StartBrowsing()
        {
            NetServiceBrowser browser = new NetServiceBrowser();
            browser.DidFindService += new ServiceFound(Browser_DidFindService);
            browser.DidRemoveService += new ServiceRemoved(Browser_DidRemoveService);
            lock (this._services)
            {
                this._services.Clear();
                // Swapped in under the lock so callbacks from an older browser can be told apart
                // and ignored.
                this._browser = browser;
            }
            browser.SearchForService("_italksync._tcp", "local.");
        }

        private void Browser_DidFindService(NetServiceBrowser browser, NetService service, bool moreComing)
        {
            service.DidResolveService += delegate(NetService resolved)
            {
                lock (this._services)
                {
                    // Ignores results from a stopped or replaced browser and services with no
                    // address; a later service with the same name replaces the earlier entry.
                    if (browser != this._browser || resolved.Addresses == null || resolved.Addresses.Count == 0)
                    {
                        return;
                    }
                    this._services[resolved.Name] = resolved;
                }
                this._form.ChangeMode(ClientMode.Mode_ShowServices);
            };
            // The service is listed only once resolution reports back.
            service.ResolveWithTimeout(10);
        }

        private void Browser_DidRemoveService(NetServiceBrowser browser, NetService service, bool moreComing)
        {
            bool none;
            lock (this._services)
            {
                // Only names this browser had resolved count; once the last one is gone the form
                // goes back to searching.
                if (browser != this._browser || !this._services.Remove(service.Name))
                {
                    return;
                }
                none = this._services.Count == 0;
            }
            this._form.ChangeMode(none ? ClientMode.Mode_FindingServices : ClientMode.Mode_ShowServices);
        }

        public string[] GetServicesList()
        {
            lock (this._services)
            {
                // A copy, so the caller can enumerate it while browsing goes on.
                return new List<string>(this._services.Keys).ToArray();
            }
        }

        public void StopFindingServices()
        {
            NetServiceBrowser browser;
            lock (this._services)
            {
                // Cleared under the lock so late callbacks from this browser fail the browser
                // check; Stop runs outside the lock.
                browser = this._browser;
                this._browser = null;
            }
            if (browser != null)
            {
                browser.Stop();
            }
        }

        public void Rescan()
        {
            StopFindingServices();
            this._form.ChangeMode(ClientMode.Mode_FindingServices);
            StartBrowsing();
        }
        #endregion

        #region Connecting
        public void Connect(string name)
        {
            NetService service;
            lock (this._services)
            {
                // An unknown name, such as one removed since the list was shown, is ignored.
                if (!this._services.TryGetValue(name, out service))
                {
                    return;
                }
            }
            this._iPhoneName = name;
            this._iPhoneModel = "iPhone";
            if (service.TXTRecordData != null)
            {
                // A model value given as bytes is decoded as UTF-8; otherwise the model stays
                // "iPhone".
                byte[] model = NetService.DictionaryFromTXTRecordData(service.TXTRecordData)["model"] as byte[];
                if (model != null)
                {
                    this._iPhoneModel = Encoding.UTF8.GetString(model);
                }
            }
            // Only the first resolved address is tried.
            StartConnecting((IPEndPoint)service.Addresses[0]);
        }

        public void ConnectToIpAddress(IPAddress address)
        {
            this._iPhoneName = address.ToString();
            this._iPhoneModel = "iPhone";
            StartConnecting(new IPEndPoint(address, DefaultPort));
        }

        private void StartConnecting(IPEndPoint endPoint)
        {
            StopFindingServices();
            // An IPEndPoint's text is the address followed by the port, so the base URL already
            // carries the port.
            this._baseUrl = String.Format("http://{0}/", endPoint);
            this._form.ChangeMode(ClientMode.Mode_Connecting);
            RunThread(ConnectThread);
        }

        private void ConnectThread()
        {
            try
            {
                // Sends this PC's name; the reply supplies the phone name, model and edit flag
                // used from here on.
                HttpWebRequest request = CreateRequest("connect?computer=" + Uri.EscapeDataString(this._machineName));
                request.Timeout = 60000;
                request.ReadWriteTimeout = 60000;
                Dictionary<string, object> info = (Dictionary<string, object>)GetPropertyList(request);
                this._iPhoneName = (string)info["name"];
                this._iPhoneModel = (string)info["model"];
                this._doEdits = ((Number)info["edits"]).BoolValue();
                // Set before the list is fetched, so a failure after this point still sends
                // disconnect.
                this._connected = true;

                object[] list = (object[])GetPropertyList(CreateRequest("recordings"));
                Recording[] recordings = new Recording[list.Length];
                for (int i = 0; i < list.Length; i++)
                {
                    recordings[i] = new Recording((Dictionary<string, object>)list[i]);
                }
                this._recordings = recordings;
                this._form.ChangeMode(ClientMode.Mode_ShowRecordings);
            }
            catch (Exception e)
            {
                // A 403 answer means the phone turned the request down; any other failure shows
                // the exception text.
                HttpWebResponse response = e is WebException ? (HttpWebResponse)((WebException)e).Response : null;
                string message;
                if (response != null && response.StatusCode == HttpStatusCode.Forbidden)
                {
                    message = String.Format("{0} refused the connection.", this._iPhoneName);
                }
                else
                {
                    message = String.Format("Could not connect to {0}.\n{1}", this._iPhoneName, e.Message);
                }
                // Drops the connection and goes back to browsing before telling the user.
                SendDisconnect();
                Rescan();
                this._form.ShowMessageBox(message, "iTalk Sync");
            }
        }

        public Recording[] GetRecordingsList()
        {
            return this._recordings;
        }

        public void Disconnect()
        {
            // Runs off the caller's thread, since the disconnect request can wait up to 5 seconds.
            RunThread(delegate()
            {
                SendDisconnect();
                this._recordings = new Recording[0];
                Rescan();
            });
        }

        public void ClosingDisconnect()
        {
            RunThread(delegate()
            {
                SendDisconnect();
                StopFindingServices();
                // From here DropThread passes signals on; FinalClose comes last, so the form
                // closes only after disconnect and cleanup finish.
                this._closed = true;
                foreach (FileSystemWatcher watcher in this._watchers)
                {
                    watcher.Dispose();
                }
                this._form.FinalClose();
            });
        }

        private void SendDisconnect()
        {
            if (!this._connected)
            {
                return;
            }
            // Cleared first so the request is sent once per connection; a WebException, as from a
            // phone that is already gone, is ignored.
            this._connected = false;
            try
            {
                HttpWebRequest request = CreateRequest("disconnect");
                request.Timeout = 5000;
                request.GetResponse().Close();
            }
            catch (WebException)
            {
            }
        }
        #endregion

        #region Requests to the phone
        private HttpWebRequest CreateRequest(string path)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this._baseUrl + path);
            // Requests go straight to the phone's address rather than through any configured
            // proxy.
            request.Proxy = null;
            return request;
        }

        private static object GetPropertyList(HttpWebRequest request)
        {
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                // Returns whatever the reader parses; callers cast it to the dictionary or array
                // they expect.
                return PropertyList.Read(stream);
            }
        }

        public void PostNewNameAndNotes(Recording recording)
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            info["name"] = recording.RecordingName;
            info["notes"] = recording.Notes;
            // Built on the calling thread, so changes made to the recording after this call are
            // not sent.
            byte[] body = Encoding.UTF8.GetBytes(PropertyList.Write(info));
            RunThread(delegate()
            {
                try
                {
                    HttpWebRequest request = CreateRequest("recordings/" + Uri.EscapeDataString(recording.Id));
                    request.Method = "POST";
                    request.ContentType = "text/xml";
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                    request.GetResponse().Close();
                }
                catch (Exception e)
                {
                    this._form.ShowMessageBox(String.Format("Could not send the changes to {0}.\n{1}", this._iPhoneName, e.Message), "iTalk Sync");
                }
            });
        }
        #endregion

        #region Downloading
        public void Download(Recording[] recordings, string folder)
        {
            RunThread(delegate()
            {
                DownloadRecordings(recordings, folder);
            });
        }

        public void CancelDownload()
        {
            // The flag stops the loop between buffers; aborting the request ends a read that is
            // waiting on the network.
            this._cancel = true;
            HttpWebRequest request = this._downloadRequest;
            if (request != null)
            {
                request.Abort();
            }
        }

        private void DownloadRecordings(Recording[] recordings, string folder)
        {
            this._cancel = false;
            // ShowProgress runs on its own thread, and this one polls every 20 ms until the dialog
            // is up before sending progress to it.
            RunThread(delegate()
            {
                this._form.ShowProgress("Downloading", "", false, true);
            });
            while (!this._form.ProgressShowing)
            {
                Thread.Sleep(20);
            }

            long total = 0;
            foreach (Recording recording in recordings)
            {
                // The bar spans the summed sizes of all recordings, so progress runs across files.
                total += recording.Size;
            }
            this._form.SetProgressMaximum(total);

            long done = 0;
            DateTime start = DateTime.Now;
            DateTime shown = start;
            string partial = null;
            try
            {
                foreach (Recording recording in recordings)
                {
                    this._form.SetProgressMessage("Downloading " + recording.RecordingName);
                    this._downloadRequest = CreateRequest("recordings/" + Uri.EscapeDataString(recording.Id));
                    // Only the file-name part is kept, so the file lands directly in folder and
                    // overwrites any file of the same name.
                    string path = Path.Combine(folder, Path.GetFileName(recording.FileName));
                    using (WebResponse response = this._downloadRequest.GetResponse())
                    using (Stream input = response.GetResponseStream())
                    using (FileStream output = File.Create(path))
                    {
                        // Names the file being written, so a failure deletes only that incomplete
                        // file; recordings already finished stay.
                        partial = path;
                        byte[] buffer = new byte[65536];
                        int count;
                        while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (this._cancel)
                            {
                                throw new OperationCanceledException();
                            }
                            output.Write(buffer, 0, count);
                            done += count;
                            DateTime now = DateTime.Now;
                            // Progress and speed are sent at most every 200 ms; for 3,000,000
                            // bytes after 1.5 seconds the speed is FormatSize of 2,000,000 plus
                            // "/s".
                            if ((now - shown).TotalMilliseconds >= 200)
                            {
                                shown = now;
                                this._form.UpdateProgress(done);
                                this._form.UpdateTransferSpeed(Recording.FormatSize(done / (now - start).TotalSeconds) + "/s");
                            }
                        }
                    }
                    partial = null;
                    // Final total for this file, since the throttled update may have skipped its
                    // last buffers.
                    this._form.UpdateProgress(done);
                }
            }
            catch (Exception e)
            {
                if (partial != null)
                {
                    File.Delete(partial);
                }
                // A cancel ends quietly, whether the flag or the aborted request stopped the loop.
                if (!this._cancel)
                {
                    this._form.ShowMessageBox(String.Format("Could not download the recordings.\n{0}", e.Message), "iTalk Sync");
                }
                return;
            }
            finally
            {
                // Cleared on every path, so a later CancelDownload finds no finished request to
                // abort.
                this._downloadRequest = null;
            }
            if (this._form.ProgressShowing)
            {
                this._form.CloseProgress();
            }
        }
        #endregion

        #region Drag to a folder
        /// <summary>
        /// Returns a placeholder file for the shell to copy; where its copy appears is where
        /// the recordings are downloaded.
        /// </summary>
        public string StartDragDrop(Recording[] recordings)
        {
            // The N format gives 32 hex digits with no hyphens, so each drag gets a unique name
            // the watchers can match.
            string name = "iTalkSync " + Guid.NewGuid().ToString("N") + DropExtension;
            string path = Path.Combine(this._dropFolder, name);
            File.WriteAllText(path, "The recordings from iTalk Sync are copied where this file is dropped.\r\n");
            lock (this._dragLock)
            {
                this._dragName = name;
                // A new drag replaces any pending one; DropThread takes and clears the recordings.
                this._dragRecordings = recordings;
            }
            return path;
        }

        private void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            string folder = Path.GetDirectoryName(e.FullPath);
            lock (this._dragLock)
            {
                // Skips files not named for the current drag, and the original in the drop folder,
                // which lies under the temp path and so may sit inside a watched folder.
                if (Path.GetFileName(e.FullPath) != this._dragName || String.Equals(Path.GetFullPath(folder), Path.GetFullPath(this._dropFolder), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            // The folder is written from offset 0 as a length-prefixed string, which DropThread
            // reads back with ReadString under the same mutex.
            this._dropMutex.WaitOne();
            try
            {
                using (BinaryWriter writer = new BinaryWriter(this._dropMap.CreateViewStream()))
                {
                    writer.Write(folder);
                }
            }
            finally
            {
                this._dropMutex.ReleaseMutex();
            }
            // Auto-reset, so each Set wakes one waiting thread.
            this._dropEvent.Set();
        }

        private void DropThread()
        {
            while (true)
            {
                this._dropEvent.WaitOne();
                if (this._closed)
                {
                    // The event is named: a closed Client hands the signal on to the one still open.
                    this._dropEvent.Set();
                    return;
                }
                string folder;
                this._dropMutex.WaitOne();
                try
                {
                    using (BinaryReader reader = new BinaryReader(this._dropMap.CreateViewStream()))
                    {
                        folder = reader.ReadString();
                    }
                }
                finally
                {
                    this._dropMutex.ReleaseMutex();
                }

                string name;
                Recording[] recordings;
                lock (this._dragLock)
                {
                    name = this._dragName;
                    recordings = this._dragRecordings;
                    // Taken and cleared, so a drop downloads once even if more watcher events
                    // arrive for the same name.
                    this._dragRecordings = null;
                }
                // A Client with no pending drag does nothing with the signal.
                if (recordings != null)
                {
                    DownloadRecordings(recordings, folder);
                    try
                    {
                        // Removes the placeholder copy the shell made in the target folder; an IO
                        // failure leaves it there.
                        File.Delete(Path.Combine(folder, name));
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
        #endregion
    }
}
