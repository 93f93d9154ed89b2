using System;
using System.Windows.Forms;

namespace iTalkSync
{
    /// <summary>
    /// Reports an unhandled error: the exception's type, message and stack trace, read-only.
    /// </summary>
    public class ExceptionForm : Form
    {
        private Label _label;
        private TextBox _detailsTextBox;
        private Button _closeButton;

        /// <summary>
        /// ex is null when the thrown object was not an Exception.
        /// </summary>
        public ExceptionForm(Exception ex)
        {
            this.InitializeComponent();
            _detailsTextBox.Text = ex != null ? ex.ToString() : "The error did not come with any details.";
        }

        private void InitializeComponent()
        {
            this._label = new System.Windows.Forms.Label();
            this._detailsTextBox = new System.Windows.Forms.TextBox();
            this._closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _label
            // 
            this._label.Location = new System.Drawing.Point(12, 12);
            this._label.Size = new System.Drawing.Size(476, 20);
            this._label.Text = "iTalk Sync has run into an unexpected error.";
            // 
            // _detailsTextBox
            // 
            this._detailsTextBox.Location = new System.Drawing.Point(12, 38);
            this._detailsTextBox.Multiline = true;
            this._detailsTextBox.ReadOnly = true;
            this._detailsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._detailsTextBox.Size = new System.Drawing.Size(476, 250);
            this._detailsTextBox.TabIndex = 1;
            this._detailsTextBox.WordWrap = false;
            // 
            // _closeButton
            // 
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._closeButton.Location = new System.Drawing.Point(413, 298);
            this._closeButton.Size = new System.Drawing.Size(75, 23);
            this._closeButton.TabIndex = 0;
            this._closeButton.Text = "Close";
            // 
            // ExceptionForm
            // 
            this.AcceptButton = this._closeButton;
            this.CancelButton = this._closeButton;
            this.ClientSize = new System.Drawing.Size(500, 333);
            this.Controls.Add(this._label);
            this.Controls.Add(this._detailsTextBox);
            this.Controls.Add(this._closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "iTalk Sync Error";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
