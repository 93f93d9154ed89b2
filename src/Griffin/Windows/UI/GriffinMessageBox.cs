/*
 * Shows a message above OK and Cancel buttons and grows the form to fit the wrapped text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Griffin.Windows.UI
{
    /// <summary>
    /// A message with OK and Cancel buttons; the dialog grows to fit the message.
    /// </summary>
    public class GriffinMessageBox : Form
    {
        private Label _messageLabel;
        private Button _okButton;
        private Button _cancelButton;

        public GriffinMessageBox()
        {
            this.InitializeComponent();
        }

        public string Message
        {
            get { return _messageLabel.Text; }
            set
            {
                _messageLabel.Text = value;
                // Height of the text wrapped at the label's width, at least 40; the form keeps 47
                // pixels below the label for the bottom-anchored buttons, so a 40 high label at y
                // 12 gives the designer's client height of 99.
                Size size = TextRenderer.MeasureText(value, _messageLabel.Font, new Size(_messageLabel.Width, 0), TextFormatFlags.WordBreak);
                _messageLabel.Height = Math.Max(size.Height, 40);
                this.ClientSize = new Size(this.ClientSize.Width, _messageLabel.Bottom + 47);
            }
        }

        /// <summary>
        /// Leaves OK alone, in Cancel's place, answering Escape too.
        /// </summary>
        public void HideCancelButton()
        {
            _cancelButton.Visible = false;
            _okButton.Location = _cancelButton.Location;
            // Escape now clicks OK, so the dialog returns DialogResult.OK.
            this.CancelButton = _okButton;
        }

        private void InitializeComponent()
        {
            this._messageLabel = new System.Windows.Forms.Label();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _messageLabel
            // 
            this._messageLabel.Location = new System.Drawing.Point(12, 12);
            this._messageLabel.Size = new System.Drawing.Size(336, 40);
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point(192, 64);
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.Text = "OK";
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(273, 64);
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.Text = "Cancel";
            // 
            // GriffinMessageBox
            // 
            this.AcceptButton = this._okButton;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(360, 99);
            this.Controls.Add(this._messageLabel);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
