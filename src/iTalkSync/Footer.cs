/*
 * Hosts a logo and a size grip in a footer strip, turns drags on the grip into SizeGripChanged
 * events, and keeps the logo centered when the footer resizes. A press on the grip sets _clicked
 * and stores the press point, each move while pressed reports the offset from that point, and
 * release ends the drag. The footer resizes nothing itself; subscribers apply the change.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Griffin.Windows.UI;
using System.Diagnostics;

namespace iTalkSync
{
    class Footer : GriffinFooter
    {
        public delegate void SizeGripChangedDelegate(object sender, SizeGripChangedEventArgs e);
        public event SizeGripChangedDelegate SizeGripChanged;
        protected void OnSizeGripChanged(int changeX, int changeY)
        {
            if (SizeGripChanged != null)
                SizeGripChanged(this, new SizeGripChangedEventArgs(changeX, changeY));
        }
        private PictureBox _sizeGrip;
        private bool _clicked;
        private PictureBox _logo;
        private Point _clickPoint;

        public Footer()
        {
            this.InitializeComponent();
        }

        private void _sizeGrip_MouseDown(object sender, MouseEventArgs e)
        {
            _clicked = true;
            _clickPoint = e.Location;
        }

        private void _sizeGrip_MouseUp(object sender, MouseEventArgs e)
        {
            _clicked = false;
        }

        private void _sizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            if (_clicked)
            {
                // Offsets are measured from the press point, not from the previous move: pressed
                // at (5,5) and moved to (9,2) gives changeX 4 and changeY -3.
                int changeX = e.Location.X - _clickPoint.X;
                int changeY = e.Location.Y - _clickPoint.Y;
                OnSizeGripChanged(changeX, changeY);
            }

        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Footer));
            this._logo = new System.Windows.Forms.PictureBox();
            this._sizeGrip = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this._logo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._sizeGrip)).BeginInit();
            this.SuspendLayout();
            // 
            // _logo
            // 
            this._logo.BackColor = System.Drawing.Color.Transparent;
            this._logo.Cursor = System.Windows.Forms.Cursors.Hand;
            this._logo.Image = global::iTalkSync.Properties.Resources.griffinlogo;
            this._logo.Location = new System.Drawing.Point(315, 3);
            this._logo.Name = "_logo";
            this._logo.Size = new System.Drawing.Size(83, 22);
            this._logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this._logo.TabIndex = 3;
            this._logo.TabStop = false;
            this._logo.Click += new System.EventHandler(this._logo_Click);
            // 
            // _sizeGrip
            // 
            this._sizeGrip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._sizeGrip.BackColor = System.Drawing.Color.Transparent;
            this._sizeGrip.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this._sizeGrip.Image = global::iTalkSync.Properties.Resources.sizing_rightcorner;
            this._sizeGrip.Location = new System.Drawing.Point(695, 10);
            this._sizeGrip.Name = "_sizeGrip";
            this._sizeGrip.Size = new System.Drawing.Size(14, 14);
            this._sizeGrip.TabIndex = 2;
            this._sizeGrip.TabStop = false;
            this._sizeGrip.MouseDown += new System.Windows.Forms.MouseEventHandler(this._sizeGrip_MouseDown);
            this._sizeGrip.MouseMove += new System.Windows.Forms.MouseEventHandler(this._sizeGrip_MouseMove);
            this._sizeGrip.MouseUp += new System.Windows.Forms.MouseEventHandler(this._sizeGrip_MouseUp);
            // 
            // Footer
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._logo);
            this.Controls.Add(this._sizeGrip);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Footer";
            this.Size = new System.Drawing.Size(712, 28);
            this.Resize += new System.EventHandler(this.Footer_Resize);
            ((System.ComponentModel.ISupportInitialize)(this._logo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._sizeGrip)).EndInit();
            this.ResumeLayout(false);

        }

        private void Footer_Resize(object sender, EventArgs e)
        {
            if (sender == null || e == null) return;
            //Center the logo on the form
            int x = ((this.ClientRectangle.Width - _logo.Width) / 2);
            // Integer division centers the logo horizontally and keeps its Y, e.g. width 712 and
            // logo width 83 give x = 314.
            _logo.Location = new Point(x, _logo.Location.Y);
        }

        private void _logo_Click(object sender, EventArgs e)
        {
            Process.Start("http://www.northwind-devices.example");
        }


    }//Footer
}
