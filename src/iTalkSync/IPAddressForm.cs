using System;
using System.Net;
using System.Windows.Forms;
using IPAddressControlLib;

namespace iTalkSync
{
    /// <summary>
    /// Asks for the IPv4 address of a phone to connect to. OK closes the dialog only once all four
    /// fields are filled in.
    /// </summary>
    public class IPAddressForm : Form
    {
        private Label _label;
        private IPAddressControl _ipAddressControl;
        private Button _okButton;
        private Button _cancelButton;

        /// <summary>
        /// The control starts with the given text, or empty when it is no address.
        /// </summary>
        public IPAddressForm(string address)
        {
            this.InitializeComponent();
            _ipAddressControl.Text = address;
        }

        /// <summary>
        /// The entered address, or null while it is incomplete.
        /// </summary>
        public IPAddress GetIpAddress()
        {
            IPAddress address;
            return IPAddress.TryParse(_ipAddressControl.Text, out address) ? address : null;
        }

        private void _okButton_Click(object sender, EventArgs e)
        {
            if (this.GetIpAddress() != null)
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        private void InitializeComponent()
        {
            this._label = new System.Windows.Forms.Label();
            this._ipAddressControl = new IPAddressControlLib.IPAddressControl();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _label
            // 
            this._label.AutoSize = true;
            this._label.Location = new System.Drawing.Point(12, 15);
            this._label.Text = "iPhone's IP address:";
            // 
            // _ipAddressControl
            // 
            this._ipAddressControl.Location = new System.Drawing.Point(130, 12);
            this._ipAddressControl.TabIndex = 0;
            // 
            // _okButton
            // 
            this._okButton.Location = new System.Drawing.Point(124, 48);
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 1;
            this._okButton.Text = "OK";
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(205, 48);
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 2;
            this._cancelButton.Text = "Cancel";
            // 
            // IPAddressForm
            // 
            this.AcceptButton = this._okButton;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(292, 83);
            this.Controls.Add(this._label);
            this.Controls.Add(this._ipAddressControl);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Enter IP Address";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
