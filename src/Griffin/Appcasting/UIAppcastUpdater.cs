/*
 * Checks an appcast for a build newer than the running one and, when the user accepts, downloads
 * and starts its installer. CheckForUpdate reads the feed on a background thread and posts the
 * result to CheckDone on the calling thread's SynchronizationContext. CheckDone shows the dialogs,
 * records LastUpdateCheck and SkipBuild, raises CheckedForUpdate and may call Download. Download
 * streams the installer on another thread while a modal ProgressForm is open, and DownloadDone,
 * posted back the same way, closes the form and reports or launches the file. SetUserAgent fills
 * the user agent both requests send, so it runs after ApplicationName and CurrentVersion are set
 * and before a check.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Griffin.Windows.UI;

namespace Griffin.Appcasting
{
    public class CheckedForUpdateEventArgs : EventArgs
    {
        private DateTime _dateTime;

        /// <summary>
        /// When the check ran.
        /// </summary>
        public DateTime DateTime
        {
            get { return _dateTime; }
        }

        public CheckedForUpdateEventArgs(DateTime dateTime)
        {
            _dateTime = dateTime;
        }
    }

    /// <summary>
    /// Checks an appcast for a newer build, asks the user with an UpdateDialog, and downloads and starts the update.
    /// The feed and the download are read on threads of their own; dialogs and events come on the caller's UI thread.
    /// </summary>
    public class UIAppcastUpdater
    {
        private int _currentBuild;
        private AppcastFeed _feed;
        private string _userAgent;
        /// <summary>
        /// True from just before the download thread starts until DownloadDone runs on the UI
        /// thread.
        /// </summary>
        private bool _downloading;

        public string ApplicationName { get; set; }
        public string CurrentVersion { get; set; }
        public Image Image { get; set; }
        public DownloadCompletePrompt DownloadCompletePrompt { get; set; }
        public TimeSpan CheckInterval { get; set; }
        public DateTime LastUpdateCheck { get; set; }
        /// <summary>
        /// Build number as text, compared with the item's build after ToString, so "120" matches
        /// build 120.
        /// </summary>
        public string SkipBuild { get; set; }

        public bool Downloading
        {
            get { return _downloading; }
        }

        public event EventHandler<CheckedForUpdateEventArgs> CheckedForUpdate;

        public UIAppcastUpdater(string currentBuild, AppcastFeed feed)
        {
            _currentBuild = int.Parse(currentBuild);
            _feed = feed;
        }

        public void SetUserAgent()
        {
            // Spaces are dropped from the name, so "My App" at version "1.2" gives "MyApp/1.2";
            // ApplicationName must already be set.
            _userAgent = ApplicationName.Replace(" ", "") + "/" + CurrentVersion;
        }

        /// <summary>
        /// Checks and tells the user the outcome, even when there is no update or the feed can't be read.
        /// </summary>
        public void CheckForUpdate()
        {
            CheckForUpdate(false);
        }

        /// <summary>
        /// With automatic set, checks only once CheckInterval has passed since LastUpdateCheck, says nothing
        /// unless there is an update, and leaves out the build the user chose to skip.
        /// </summary>
        public void CheckForUpdate(bool automatic)
        {
            // With a CheckInterval of one day and LastUpdateCheck at noon yesterday, an automatic
            // call at 11:00 today returns here; a manual call never does.
            if (automatic && DateTime.Now < LastUpdateCheck + CheckInterval)
            {
                return;
            }
            // Captured on the calling thread so the worker can post CheckDone back to it, which
            // needs a thread that has a context, such as a form's UI thread.
            SynchronizationContext context = SynchronizationContext.Current;
            Thread thread = new Thread(delegate()
            {
                // Taken before the request, so LastUpdateCheck and the event hold the time the
                // check started.
                DateTime time = DateTime.Now;
                AppcastItem item = null;
                Exception error = null;
                try
                {
                    item = _feed.GetNewestItem(_userAgent);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                // Errors are carried to CheckDone instead of being thrown on the worker, and all
                // dialogs run on the captured thread.
                context.Post(delegate { CheckDone(item, error, time, automatic); }, null);
            });
            // Background, so a slow feed does not keep the process alive after the last foreground
            // thread ends.
            thread.IsBackground = true;
            thread.Start();
        }

        private void CheckDone(AppcastItem item, Exception error, DateTime time, bool automatic)
        {
            if (error != null)
            {
                // A failed automatic check says nothing and leaves LastUpdateCheck unchanged, so
                // the next automatic call tries again.
                if (!automatic)
                {
                    MessageBox.Show(ApplicationName + " could not read the update information.\n\n" + error.Message,
                        "Update Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }
            LastUpdateCheck = time;
            UpdateDialogResult result = UpdateDialogResult.None;
            // A manual check offers the update even when its build equals SkipBuild; an automatic
            // one skips it and shows no message either.
            if (item != null && item.Build > _currentBuild && (!automatic || item.Build.ToString() != SkipBuild))
            {
                using (UpdateDialog dialog = new UpdateDialog(Image, ApplicationName, CurrentVersion, item.Version, item.Description))
                {
                    dialog.ShowDialog(Owner());
                    result = dialog.Result;
                }
                if (result == UpdateDialogResult.SkipThisVersion)
                {
                    SkipBuild = item.Build.ToString();
                }
            }
            else if (!automatic)
            {
                MessageBox.Show(ApplicationName + " " + CurrentVersion + " is the newest version available.",
                    "You're up to date!", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // Raised after every successful read, whether or not an update was offered, and before
            // any download begins.
            if (CheckedForUpdate != null)
            {
                CheckedForUpdate(this, new CheckedForUpdateEventArgs(time));
            }
            if (result == UpdateDialogResult.InstallUpdate)
            {
                // Download blocks here inside its modal progress dialog until the transfer ends.
                Download(item);
            }
        }

        private static Form Owner()
        {
            return Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
        }

        /// <summary>
        /// Downloads the installer into the temp folder with a progress dialog; Cancel stops and removes the partial file.
        /// </summary>
        private void Download(AppcastItem item)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            // The file name comes from the URL path, so an installer at .../files/Setup.exe is
            // saved as Setup.exe in the temp folder, overwriting any file of that name.
            string path = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(item.Url).LocalPath));
            ProgressForm progress = new ProgressForm(Owner(), false);
            progress.Text = ApplicationName;
            progress.Label = "Downloading " + ApplicationName + " " + item.Version + "...";
            progress.CancelButtonVisible = true;
            bool cancelled = false;
            progress.Cancel += delegate { cancelled = true; };
            Thread thread = new Thread(delegate()
            {
                Exception error = null;
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(item.Url);
                    request.UserAgent = _userAgent;
                    using (WebResponse response = request.GetResponse())
                    using (Stream input = response.GetResponseStream())
                    using (FileStream output = File.Create(path))
                    {
                        long length = response.ContentLength;
                        long total = 0;
                        byte[] buffer = new byte[65536];
                        int read;
                        // Cancellation is seen between reads of up to 64 KB, so a read already in
                        // progress finishes first.
                        while (!cancelled && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            total += read;
                            // Copied each pass so each posted update shows the total at that
                            // moment; length is -1 when the server sends no size, which
                            // ProgressForm shows as an empty bar.
                            long value = total;
                            context.Post(delegate { progress.Maximum = length; progress.Value = value; }, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                if (cancelled || error != null)
                {
                    File.Delete(path);
                }
                context.Post(delegate { DownloadDone(progress, path, cancelled, error); }, null);
            });
            thread.IsBackground = true;
            // Set before the thread starts, so other UI code running while the dialog is open
            // already sees Downloading as true.
            _downloading = true;
            thread.Start();
            progress.ShowDialog(Owner());
        }

        private void DownloadDone(ProgressForm progress, string path, bool cancelled, Exception error)
        {
            _downloading = false;
            // Closing ends the ShowDialog call in Download; the form is disposed here because
            // closing a dialog shown with ShowDialog does not dispose it.
            progress.Close();
            progress.Dispose();
            if (cancelled)
            {
                return;
            }
            if (error != null)
            {
                MessageBox.Show(ApplicationName + " could not download the update.\n\n" + error.Message,
                    "Update Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (DownloadCompletePrompt == DownloadCompletePrompt.Install)
            {
                // Launches the installer through the shell; any other prompt setting leaves the
                // file in the temp folder.
                Process.Start(path);
            }
        }
    }
}
