/*
 * Builds in code a fixed-size, centered Windows Forms dialog that announces a new version, shows
 * the release notes in a read-only scrolling box, and offers three choices. Each choice button is
 * made by AddButton, which records the button's UpdateDialogResult in _result and closes the form.
 * Callers read Result after the form closes. If the form is closed any other way, _result keeps
 * its default of None. Install Update is both the accept button and the first focused control, so
 * pressing Enter chooses it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Griffin.Appcasting
{
    /// <summary>
    /// Tells the user a new version is available, shows its release notes and asks what to do.
    /// </summary>
    public class UpdateDialog : Form
    {
        private UpdateDialogResult _result;

        /// <summary>
        /// The user's choice; None when the dialog was closed without one.
        /// </summary>
        public UpdateDialogResult Result
        {
            get { return _result; }
        }

        public UpdateDialog(Image image, string applicationName, string currentVersion, string newVersion, string releaseNotes)
        {
            this.Text = "Software Update";
            this.ClientSize = new Size(520, 300);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            PictureBox picture = new PictureBox();
            picture.SetBounds(12, 12, 64, 64);
            picture.SizeMode = PictureBoxSizeMode.Zoom;
            picture.Image = image;
            this.Controls.Add(picture);

            AddLabel("A new version of " + applicationName + " is available!", 12, 20, true);
            AddLabel(applicationName + " " + newVersion + " is now available (you have " + currentVersion
                + "). Would you like to download it now?", 36, 36, false);
            AddLabel("Release Notes:", 76, 18, true);

            TextBox notes = new TextBox();
            notes.SetBounds(90, 96, 418, 150);
            notes.Multiline = true;
            notes.ReadOnly = true;
            notes.ScrollBars = ScrollBars.Vertical;
            // CRLF pairs are first reduced to LF so they are not doubled, then every LF becomes
            // CRLF, which a multiline TextBox needs to break lines: "a\r\nb\nc" becomes "a\nb\nc",
            // then "a\r\nb\r\nc". releaseNotes must not be null.
            notes.Text = releaseNotes.Replace("\r\n", "\n").Replace("\n", "\r\n");
            this.Controls.Add(notes);

            AddButton("Skip This Version", UpdateDialogResult.SkipThisVersion, 90);
            AddButton("Remind Me Later", UpdateDialogResult.RemindMeLater, 262);
            Button install = AddButton("Install Update", UpdateDialogResult.InstallUpdate, 388);
            this.AcceptButton = install;
            this.ActiveControl = install;
        }

        /// <summary>
        /// Every label shares the left edge 90 and width 418, placed to the right of the 64-pixel
        /// picture; only y and height vary. Bold uses a new Font built from the form's font.
        /// </summary>
        private void AddLabel(string text, int y, int height, bool bold)
        {
            Label label = new Label();
            label.SetBounds(90, y, 418, height);
            label.Text = text;
            if (bold)
            {
                label.Font = new Font(this.Font, FontStyle.Bold);
            }
            this.Controls.Add(label);
        }

        /// <summary>
        /// All buttons sit on the row y 260 with width 120; only x differs.
        /// </summary>
        private Button AddButton(string text, UpdateDialogResult result, int x)
        {
            Button button = new Button();
            button.SetBounds(x, 260, 120, 28);
            button.Text = text;
            // The delegate captures this call's result parameter, so each button keeps its own
            // value.
            button.Click += delegate { _result = result; Close(); };
            this.Controls.Add(button);
            return button;
        }
    }
}
