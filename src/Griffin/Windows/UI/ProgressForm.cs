/*
 * Holds Value and Maximum as doubles so byte counts too large for an int still fit, and rescales
 * their ratio onto the bar's 0 to 10000 range whenever either changes. The constructor can switch
 * the bar to marquee style and place the form over an owner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Griffin.Windows.UI
{
    public delegate void ProgressCancelDelegate();

    /// <summary>
    /// A fixed-size progress dialog centred on its owner: a message, a bar, the transfer speed and
    /// a Cancel button that raises Cancel and closes the dialog.
    /// </summary>
    public class ProgressForm : Form
    {
        // The bar's int range; Value and Maximum are mapped onto it.
        private const int BarRange = 10000;

        private Label _label;
        private ProgressBar _progressBar;
        private Label _speedLabel;
        private Button _cancelButton;
        private double _value;
        private double _maximum = 100;

        public event ProgressCancelDelegate Cancel;

        public ProgressForm(Form owner, bool marquee)
        {
            this.InitializeComponent();
            if (marquee)
            {
                _progressBar.Style = ProgressBarStyle.Marquee;
            }
            if (owner != null)
            {
                this.StartPosition = FormStartPosition.Manual;
                // Centres on the owner: an owner 600 wide at x 100 and this form W wide gives x =
                // 100 + (600 - W) / 2.
                this.Location = new Point(owner.Left + (owner.Width - this.Width) / 2, owner.Top + (owner.Height - this.Height) / 2);
            }
        }

        public bool CancelButtonVisible
        {
            get { return _cancelButton.Visible; }
            set { _cancelButton.Visible = value; }
        }

        public string Label
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                this.UpdateBar();
            }
        }

        public double Maximum
        {
            get { return _maximum; }
            set
            {
                _maximum = value;
                this.UpdateBar();
            }
        }

        public string TransferSpeed
        {
            get { return _speedLabel.Text; }
            set { _speedLabel.Text = value; }
        }

        private void UpdateBar()
        {
            // A Maximum of zero or less gives an empty bar, and the ratio is clamped to 0..1:
            // Value 30 of 120 sets 2500, Value 200 of 120 sets 10000.
            double fraction = _maximum > 0 ? _value / _maximum : 0;
            _progressBar.Value = (int)(Math.Max(0, Math.Min(1, fraction)) * BarRange);
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            // Handlers run before the dialog closes, so they see it still open.
            if (Cancel != null)
                Cancel();
            this.Close();
        }

        private void InitializeComponent()
        {
            this._label = new System.Windows.Forms.Label();
            this._progressBar = new System.Windows.Forms.ProgressBar();
            this._speedLabel = new System.Windows.Forms.Label();
            this._cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _label
            // 
            this._label.AutoEllipsis = true;
            this._label.Location = new System.Drawing.Point(12, 12);
            this._label.Size = new System.Drawing.Size(356, 20);
            // 
            // _progressBar
            // 
            this._progressBar.Location = new System.Drawing.Point(12, 38);
            this._progressBar.Maximum = BarRange;
            this._progressBar.Size = new System.Drawing.Size(356, 20);
            // 
            // _speedLabel
            // 
            this._speedLabel.Location = new System.Drawing.Point(12, 70);
            this._speedLabel.Size = new System.Drawing.Size(260, 20);
            // 
            // _cancelButton
            // 
            this._cancelButton.Location = new System.Drawing.Point(293, 66);
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.Text = "Cancel";
            this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
            // 
            // ProgressForm
            // 
            // A caption set before the size keeps the client area whole once the caller sets Text.
            this.Text = "Progress";
            this.ControlBox = false;
            this.ClientSize = new System.Drawing.Size(380, 101);
            this.Controls.Add(this._label);
            this.Controls.Add(this._progressBar);
            this.Controls.Add(this._speedLabel);
            this.Controls.Add(this._cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
