/*
 * Main window of a desktop client that finds devices over the network, connects to one, lists its
 * recordings, and lets the user drag, download, rename or annotate them. The form drives a single
 * Client object: button clicks and double-clicks call into the client, and the client calls back
 * through the public methods (ChangeMode, ShowProgress, UpdateProgress, ShowMessageBox,
 * FinalClose), which marshal to the UI thread when needed. ChangeMode switches the visible
 * controls between four states: finding services, showing services, connecting, and showing
 * recordings. Closing is two-phase: the first close is cancelled so the client can disconnect, and
 * FinalClose closes for real. Startup checks the discovery service and the reboot state, and an
 * appcast updater checks for new builds when the form is first shown.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Management;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using IPAddressControlLib;

using iTalkSync.Clients;
using NiceLineDemo;

namespace iTalkSync
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : Griffin.Windows.UI.GradientForm
    {
        /// <summary>
        /// Version and Build are handed to the updater in InitializeUpdater as the running
        /// application's version and build.
        /// </summary>
        public static String Version = "1.0";
        public static String Build = "116";
        public static String BuildDate = "December 1st, 2010";

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lookingLabel;
		private System.Windows.Forms.Label instructionsLabel;
		private System.Windows.Forms.Button infoButton;
		private System.Windows.Forms.Button rescanButton;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.ListBox servicesListBox;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ListView recordingsListView;

        /// <summary>
        /// Win32 menu functions used by AddSysMenuItems to add About and update items to the
        /// window's system menu.
        /// </summary>
        [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern bool AppendMenu(IntPtr hMenu, int uFlags, IntPtr uIDNewItem, String lpNewItem);

        [DllImport("user32", CallingConvention = CallingConvention.StdCall)]
        private static extern bool InsertMenu(IntPtr hMenu, Int32 uPosition, Int32 uFlags, IntPtr uIDNewItem, String lpNewItem);

        [DllImport("user32", CallingConvention = CallingConvention.StdCall)]
        private static extern bool SetMenuItemBitmaps(IntPtr hMenu, Int32 uPosition, Int32 uFlags, IntPtr hBitmapUnchecked, IntPtr hBitmapChecked);

        private System.Windows.Forms.MenuItem sysPopUp;
        private System.Windows.Forms.MenuItem MenuHelpAbout;
        private System.Windows.Forms.MenuItem MenuCheckForUpdates;
 
        /// <summary>
        /// Win32 menu flags passed to AppendMenu and SetMenuItemBitmaps; MF_BYCOMMAND means the
        /// position argument is a menu item id, not an index.
        /// </summary>
        const int MF_STRING = 0x0;
        const int MF_SEPARATOR = 0x800;
        const int MF_BYCOMMAND = 0x0;
        const int MF_BYPOSITION = 0x400;
        const int MF_POPUP = 0x10;

        /// <summary>
        /// Message sent when a system-menu item is chosen; WndProc watches for it to detect the
        /// custom items.
        /// </summary>
        const int WM_SYSCOMMAND = 0x112;
        private Footer footer1;
        private System.Windows.Forms.Button disconnectButton;
        private System.Windows.Forms.Label filesizeLabel;
        private System.Windows.Forms.Label lengthLabel;
        private System.Windows.Forms.Label qualityLabel;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox notesTextBox;
        private System.Windows.Forms.Label dateLabel;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private NiceLine niceLine1;
        /// <summary>
        /// Current UI state; ChangeMode holds it at Mode_Changing while it swaps controls, then
        /// sets the requested mode.
        /// </summary>
        private ClientMode _mode;
        /// <summary>
        /// Created in Form1_Load; it stays null if construction throws, which lets
        /// Form1_FormClosing close without the disconnect round-trip.
        /// </summary>
        private Client _client;
        private System.Windows.Forms.Label msgLabel;
        private System.Windows.Forms.Label rescanLabel;
        private System.Windows.Forms.Label disconnectLabel;
        private System.Windows.Forms.Label infoLabel;
        private System.Windows.Forms.Button downloadButton;
        private System.Windows.Forms.Label downloadLabel;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.Button sendButton;
        private System.Windows.Forms.TextBox nameTextBox;
        private Griffin.Windows.UI.ProgressForm _progressForm;
        /// <summary>
        /// True between ShowProgress and CloseProgress, or a cancel from the progress form;
        /// ShowMessageBox reads it to close the progress dialog first.
        /// </summary>
        private bool _bProgressShowing = false;
        /// <summary>
        /// True while the form is widened to show the recording-information panels on the right.
        /// </summary>
        private bool _bExpanded = false;
        /// <summary>
        /// Set only by FinalClose; until then Form1_FormClosing cancels the close whenever a client
        /// exists.
        /// </summary>
        private bool _bFinalClose = false;
        /// <summary>
        /// Count of recordings last loaded in Mode_ShowRecordings, used by ChangeRecordingListSize
        /// to size the list column.
        /// </summary>
        private int _numRecordings = 0;
        private float _dpix;
        private float _dpiy;
        private Griffin.Appcasting.AppcastFeed UpdateAppcastFeed;
        private Griffin.Appcasting.UIAppcastUpdater _Updater;
        private Button enterIpButton;

        /// <summary>
        /// Read-only view of the current UI state, which may be Mode_Changing while ChangeMode is
        /// running.
        /// </summary>
        public ClientMode Mode
        {
            get
            {
                return _mode;
            }
        }

        public bool ProgressShowing
        {
            get
            {
                return _bProgressShowing;
            }
        }
        #region Constructor etc.

		/// <summary>
		/// Builds the form, wires the event handlers and creates the updater; the updater must
		/// exist before the Shown event fires, because Form1_Shown uses it.
		/// </summary>
		public Form1()
		{
            Graphics g;
            // Records the screen DPI from a Graphics object created for the form.
            g = this.CreateGraphics();
            _dpix = g.DpiX;
            _dpiy = g.DpiY;

            // These two handlers attach to the form itself, so they can be wired before
            // InitializeComponent creates the child controls.
            this.FormClosing += new FormClosingEventHandler(Form1_FormClosing);
            this.Shown += new EventHandler(Form1_Shown);

            //
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Child-control handlers must come after InitializeComponent, because the controls are
            // null until it runs.
            this.recordingsListView.SelectedIndexChanged += new EventHandler(RecordingsListView_SelectedIndexChanged);
            this.recordingsListView.DrawItem += new DrawListViewItemEventHandler(RecordingsListView_DrawItem);
            this.recordingsListView.ItemDrag += new ItemDragEventHandler(RecordingsListView_ItemDrag);
            this.recordingsListView.DragEnter += new DragEventHandler(RecordingsListView_DragEnter);
            this.recordingsListView.DragDrop += new DragEventHandler(RecordingsListView_DragDrop);

            Resize += new EventHandler(Form1_Resize);

            this.servicesListBox.MeasureItem += new MeasureItemEventHandler(ServicesListBox_MeasureItem);
            this.servicesListBox.DrawItem += new DrawItemEventHandler(ServicesListBox_DrawItem);
            this.footer1.SizeGripChanged += new Footer.SizeGripChangedDelegate(footer1_SizeGripChanged);

            // Must run in the constructor so _Updater is ready for Form1_Shown.
            InitializeUpdater();
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.lookingLabel = new System.Windows.Forms.Label();
            this.instructionsLabel = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.servicesListBox = new System.Windows.Forms.ListBox();
            this.recordingsListView = new System.Windows.Forms.ListView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.sysPopUp = new System.Windows.Forms.MenuItem();
            this.MenuHelpAbout = new System.Windows.Forms.MenuItem();
            this.MenuCheckForUpdates = new System.Windows.Forms.MenuItem();
            this.footer1 = new Footer();
            this.filesizeLabel = new System.Windows.Forms.Label();
            this.lengthLabel = new System.Windows.Forms.Label();
            this.qualityLabel = new System.Windows.Forms.Label();
            this.messageLabel = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.notesTextBox = new System.Windows.Forms.TextBox();
            this.dateLabel = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.niceLine1 = new NiceLineDemo.NiceLine();
            this.msgLabel = new System.Windows.Forms.Label();
            this.disconnectButton = new System.Windows.Forms.Button();
            this.rescanButton = new System.Windows.Forms.Button();
            this.infoButton = new System.Windows.Forms.Button();
            this.rescanLabel = new System.Windows.Forms.Label();
            this.disconnectLabel = new System.Windows.Forms.Label();
            this.infoLabel = new System.Windows.Forms.Label();
            this.downloadButton = new System.Windows.Forms.Button();
            this.downloadLabel = new System.Windows.Forms.Label();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.sendButton = new System.Windows.Forms.Button();
            this.enterIpButton = new System.Windows.Forms.Button();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lookingLabel
            // 
            this.lookingLabel.BackColor = System.Drawing.Color.Transparent;
            this.lookingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lookingLabel.Location = new System.Drawing.Point(12, 73);
            this.lookingLabel.Name = "lookingLabel";
            this.lookingLabel.Size = new System.Drawing.Size(400, 17);
            this.lookingLabel.TabIndex = 0;
            this.lookingLabel.Text = "label1";
            this.lookingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // instructionsLabel
            // 
            this.instructionsLabel.AutoSize = true;
            this.instructionsLabel.BackColor = System.Drawing.Color.Transparent;
            this.instructionsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.instructionsLabel.Location = new System.Drawing.Point(12, 55);
            this.instructionsLabel.Name = "instructionsLabel";
            this.instructionsLabel.Size = new System.Drawing.Size(52, 18);
            this.instructionsLabel.TabIndex = 4;
            this.instructionsLabel.Text = "label1";
            this.instructionsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(121, 114);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(182, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 8;
            // 
            // servicesListBox
            // 
            this.servicesListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.servicesListBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.servicesListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.servicesListBox.FormattingEnabled = true;
            this.servicesListBox.ItemHeight = 38;
            this.servicesListBox.Location = new System.Drawing.Point(0, 77);
            this.servicesListBox.Name = "servicesListBox";
            this.servicesListBox.Size = new System.Drawing.Size(424, 556);
            this.servicesListBox.Sorted = true;
            this.servicesListBox.TabIndex = 5;
            this.servicesListBox.DoubleClick += new System.EventHandler(this.servicesListBox_DoubleClick);
            // 
            // recordingsListView
            // 
            this.recordingsListView.AllowDrop = true;
            this.recordingsListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.recordingsListView.FullRowSelect = true;
            this.recordingsListView.GridLines = true;
            this.recordingsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.recordingsListView.Location = new System.Drawing.Point(0, 77);
            this.recordingsListView.Name = "recordingsListView";
            this.recordingsListView.OwnerDraw = true;
            this.recordingsListView.Size = new System.Drawing.Size(424, 555);
            this.recordingsListView.SmallImageList = this.imageList1;
            this.recordingsListView.TabIndex = 9;
            this.recordingsListView.UseCompatibleStateImageBehavior = false;
            this.recordingsListView.View = System.Windows.Forms.View.Details;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(1, 50);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // sysPopUp
            // 
            this.sysPopUp.Index = -1;
            this.sysPopUp.Text = "";
            // 
            // MenuHelpAbout
            // 
            this.MenuHelpAbout.Index = -1;
            this.MenuHelpAbout.Text = "";
            // 
            // MenuCheckForUpdates
            // 
            this.MenuCheckForUpdates.Index = -1;
            this.MenuCheckForUpdates.Text = "";
            // 
            // footer1
            // 
            this.footer1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.footer1.Location = new System.Drawing.Point(0, 633);
            this.footer1.Margin = new System.Windows.Forms.Padding(0);
            this.footer1.Name = "footer1";
            this.footer1.Size = new System.Drawing.Size(424, 29);
            this.footer1.TabIndex = 10;
            // 
            // filesizeLabel
            // 
            this.filesizeLabel.Location = new System.Drawing.Point(116, 213);
            this.filesizeLabel.Name = "filesizeLabel";
            this.filesizeLabel.Size = new System.Drawing.Size(174, 17);
            this.filesizeLabel.TabIndex = 8;
            this.filesizeLabel.Text = "label5";
            this.filesizeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lengthLabel
            // 
            this.lengthLabel.Location = new System.Drawing.Point(116, 123);
            this.lengthLabel.Name = "lengthLabel";
            this.lengthLabel.Size = new System.Drawing.Size(174, 17);
            this.lengthLabel.TabIndex = 6;
            this.lengthLabel.Text = "label5";
            this.lengthLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // qualityLabel
            // 
            this.qualityLabel.Location = new System.Drawing.Point(116, 168);
            this.qualityLabel.Name = "qualityLabel";
            this.qualityLabel.Size = new System.Drawing.Size(174, 17);
            this.qualityLabel.TabIndex = 7;
            this.qualityLabel.Text = "label5";
            this.qualityLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // messageLabel
            // 
            this.messageLabel.AutoSize = true;
            this.messageLabel.BackColor = System.Drawing.Color.Transparent;
            this.messageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.messageLabel.Location = new System.Drawing.Point(450, 316);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(72, 17);
            this.messageLabel.TabIndex = 12;
            this.messageLabel.Text = "Message";
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.Color.Transparent;
            this.groupBox2.Controls.Add(this.notesTextBox);
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox2.Location = new System.Drawing.Point(449, 346);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(296, 223);
            this.groupBox2.TabIndex = 14;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Notes";
            // 
            // notesTextBox
            // 
            this.notesTextBox.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.notesTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.notesTextBox.Cursor = System.Windows.Forms.Cursors.Default;
            this.notesTextBox.Location = new System.Drawing.Point(6, 22);
            this.notesTextBox.Multiline = true;
            this.notesTextBox.Name = "notesTextBox";
            this.notesTextBox.ReadOnly = true;
            this.notesTextBox.Size = new System.Drawing.Size(284, 195);
            this.notesTextBox.TabIndex = 0;
            // 
            // dateLabel
            // 
            this.dateLabel.Location = new System.Drawing.Point(113, 78);
            this.dateLabel.Name = "dateLabel";
            this.dateLabel.Size = new System.Drawing.Size(177, 17);
            this.dateLabel.TabIndex = 5;
            this.dateLabel.Text = "label5";
            this.dateLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 213);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 17);
            this.label4.TabIndex = 4;
            this.label4.Text = "File Size";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 168);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(59, 17);
            this.label3.TabIndex = 3;
            this.label3.Text = "Quality";
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Controls.Add(this.nameTextBox);
            this.groupBox1.Controls.Add(this.filesizeLabel);
            this.groupBox1.Controls.Add(this.qualityLabel);
            this.groupBox1.Controls.Add(this.lengthLabel);
            this.groupBox1.Controls.Add(this.dateLabel);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBox1.Location = new System.Drawing.Point(449, 60);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(296, 253);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Recording Information";
            // 
            // nameTextBox
            // 
            this.nameTextBox.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.nameTextBox.Location = new System.Drawing.Point(7, 33);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.ReadOnly = true;
            this.nameTextBox.Size = new System.Drawing.Size(283, 23);
            this.nameTextBox.TabIndex = 9;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 123);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(58, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Length";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 78);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Date";
            // 
            // niceLine1
            // 
            this.niceLine1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.niceLine1.BackColor = System.Drawing.Color.Transparent;
            this.niceLine1.Location = new System.Drawing.Point(0, 41);
            this.niceLine1.Name = "niceLine1";
            this.niceLine1.Size = new System.Drawing.Size(424, 15);
            this.niceLine1.TabIndex = 15;
            // 
            // msgLabel
            // 
            this.msgLabel.BackColor = System.Drawing.Color.Transparent;
            this.msgLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.msgLabel.Location = new System.Drawing.Point(17, 172);
            this.msgLabel.MaximumSize = new System.Drawing.Size(390, 83);
            this.msgLabel.Name = "msgLabel";
            this.msgLabel.Size = new System.Drawing.Size(386, 83);
            this.msgLabel.TabIndex = 16;
            this.msgLabel.Text = "label5";
            this.msgLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // disconnectButton
            // 
            this.disconnectButton.BackColor = System.Drawing.SystemColors.Control;
            this.disconnectButton.Image = iTalkSync.Properties.Resources.italksync_disconnect;
            this.disconnectButton.Location = new System.Drawing.Point(68, 6);
            this.disconnectButton.Name = "disconnectButton";
            this.disconnectButton.Size = new System.Drawing.Size(40, 23);
            this.disconnectButton.TabIndex = 11;
            this.disconnectButton.UseVisualStyleBackColor = false;
            this.disconnectButton.Click += new System.EventHandler(this.DisconnectButton_Click);
            // 
            // rescanButton
            // 
            this.rescanButton.Image = iTalkSync.Properties.Resources.italksync_rescan;
            this.rescanButton.Location = new System.Drawing.Point(12, 6);
            this.rescanButton.Name = "rescanButton";
            this.rescanButton.Size = new System.Drawing.Size(40, 23);
            this.rescanButton.TabIndex = 7;
            this.rescanButton.UseVisualStyleBackColor = true;
            this.rescanButton.Click += new System.EventHandler(this.RescanButton_Click);
            // 
            // infoButton
            // 
            this.infoButton.Image = iTalkSync.Properties.Resources.italksync_i;
            this.infoButton.Location = new System.Drawing.Point(372, 6);
            this.infoButton.Name = "infoButton";
            this.infoButton.Size = new System.Drawing.Size(40, 23);
            this.infoButton.TabIndex = 6;
            this.infoButton.UseVisualStyleBackColor = true;
            this.infoButton.Click += new System.EventHandler(this.InfoButton_Click);
            // 
            // rescanLabel
            // 
            this.rescanLabel.AutoSize = true;
            this.rescanLabel.BackColor = System.Drawing.Color.Transparent;
            this.rescanLabel.Location = new System.Drawing.Point(10, 32);
            this.rescanLabel.Name = "rescanLabel";
            this.rescanLabel.Size = new System.Drawing.Size(44, 13);
            this.rescanLabel.TabIndex = 17;
            this.rescanLabel.Text = "Rescan";
            // 
            // disconnectLabel
            // 
            this.disconnectLabel.AutoSize = true;
            this.disconnectLabel.BackColor = System.Drawing.Color.Transparent;
            this.disconnectLabel.Location = new System.Drawing.Point(58, 32);
            this.disconnectLabel.Name = "disconnectLabel";
            this.disconnectLabel.Size = new System.Drawing.Size(61, 13);
            this.disconnectLabel.TabIndex = 18;
            this.disconnectLabel.Text = "Disconnect";
            // 
            // infoLabel
            // 
            this.infoLabel.AutoSize = true;
            this.infoLabel.BackColor = System.Drawing.Color.Transparent;
            this.infoLabel.Location = new System.Drawing.Point(378, 31);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new System.Drawing.Size(25, 13);
            this.infoLabel.TabIndex = 19;
            this.infoLabel.Text = "Info";
            // 
            // downloadButton
            // 
            this.downloadButton.Enabled = false;
            this.downloadButton.Image = iTalkSync.Properties.Resources.download;
            this.downloadButton.Location = new System.Drawing.Point(126, 6);
            this.downloadButton.Name = "downloadButton";
            this.downloadButton.Size = new System.Drawing.Size(40, 23);
            this.downloadButton.TabIndex = 20;
            this.downloadButton.UseVisualStyleBackColor = true;
            this.downloadButton.Click += new System.EventHandler(this.DownloadButton_Click);
            // 
            // downloadLabel
            // 
            this.downloadLabel.AutoSize = true;
            this.downloadLabel.BackColor = System.Drawing.Color.Transparent;
            this.downloadLabel.Location = new System.Drawing.Point(118, 32);
            this.downloadLabel.Name = "downloadLabel";
            this.downloadLabel.Size = new System.Drawing.Size(55, 13);
            this.downloadLabel.TabIndex = 21;
            this.downloadLabel.Text = "Download";
            // 
            // sendButton
            // 
            this.sendButton.Location = new System.Drawing.Point(703, 592);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(42, 23);
            this.sendButton.TabIndex = 22;
            this.sendButton.Text = "Send";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Visible = false;
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // enterIpButton
            // 
            this.enterIpButton.Location = new System.Drawing.Point(164, 317);
            this.enterIpButton.Name = "enterIpButton";
            this.enterIpButton.Size = new System.Drawing.Size(96, 23);
            this.enterIpButton.TabIndex = 23;
            this.enterIpButton.Text = "Enter IP Address";
            this.enterIpButton.UseVisualStyleBackColor = true;
            this.enterIpButton.Visible = false;
            this.enterIpButton.Click += new System.EventHandler(this.enterIpButton_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 662);
            this.Controls.Add(this.enterIpButton);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.downloadLabel);
            this.Controls.Add(this.downloadButton);
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.disconnectLabel);
            this.Controls.Add(this.rescanLabel);
            this.Controls.Add(this.msgLabel);
            this.Controls.Add(this.niceLine1);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.disconnectButton);
            this.Controls.Add(this.footer1);
            this.Controls.Add(this.recordingsListView);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.rescanButton);
            this.Controls.Add(this.infoButton);
            this.Controls.Add(this.servicesListBox);
            this.Controls.Add(this.instructionsLabel);
            this.Controls.Add(this.lookingLabel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(432, 1600);
            this.MinimumSize = new System.Drawing.Size(432, 696);
            this.Name = "Form1";
            this.Text = "iTalk Sync";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Starts the update check once the window is first displayed.
        /// </summary>
        private void Form1_Shown(Object sender, EventArgs e)
        {
            _Updater.CheckForUpdate(true);
        }

        /// <summary>
        /// Picks the width of the single list column from how tall all rows would be compared with
        /// the list's height. It does nothing when there are no recordings, so the column keeps its
        /// last width.
        /// </summary>
        private void ChangeRecordingListSize()
        {
            if (_numRecordings > 0)
            {
                // Example: 10 recordings give 52*9+51 = 519, which fits a 555-pixel list, so the
                // column stays 420 wide; 11 give 571, which is taller, so the column shrinks to
                // 403.
                int newSize = 52 * (_numRecordings - 1) + 51;
                if (this.recordingsListView.Size.Height < newSize)
                {
                    this.recordingsListView.Columns[0].Width = 403;
                }
                else
                {
                    this.recordingsListView.Columns[0].Width = 420;
                }
            }
        }
        private void Form1_Resize(object sender, EventArgs e)
        {
            ChangeRecordingListSize();
        }
        /// <summary>
        /// The custom footer reports how far its size grip was dragged; the form grows by that
        /// delta, still bounded by MinimumSize and MaximumSize.
        /// </summary>
        private void footer1_SizeGripChanged(object sender, Griffin.Windows.UI.SizeGripChangedEventArgs e)
        {
            Size = new System.Drawing.Size(Size.Width + e.ChangeX, Size.Height + e.ChangeY);
            this.Refresh();
        }

        /// <summary>
        /// Routes the selection to one of three panel states; with one item, its Tag carries the
        /// Recording shown in the info panels.
        /// </summary>
        private void RecordingsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.recordingsListView.SelectedItems.Count == 0)
            {
                NoneSelected();
            }
            else
                if (this.recordingsListView.SelectedItems.Count == 1)
                {
                    OneSelected((Recording)this.recordingsListView.SelectedItems[0].Tag);
                }
                else
                {
                    MultipleSelected();
                }
        }

        // exceptions are caught in Form1_Load
        private void IsBonjourInstalled()
        {
            // Looks for a Windows service named exactly "Bonjour Service". It throws
            // BonjourNotInstalledException if none exists, and tries to start the service if it
            // isn't running. Each ServiceController from GetServices is closed as the loop passes
            // it.
            ServiceController bonjourService = null;

            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController sc in services)
            {
                if (sc.ServiceName == "Bonjour Service")
                {
                    bonjourService = sc;
                    sc.Close();
                    break;
                }
                sc.Close();
            }
            if (bonjourService == null)
            {
                throw new BonjourNotInstalledException();
            }
            if (bonjourService.Status != ServiceControllerStatus.Running)
            {
                try
                {
                    // Waits up to 15 seconds for the service to reach Running; an
                    // InvalidOperationException from Start or a timeout becomes
                    // BonjourWontStartException.
                    bonjourService.Start();
                    bonjourService.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 15));
                }
                catch (InvalidOperationException)
                {
                    throw new BonjourWontStartException();
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    throw new BonjourWontStartException();
                }

                // Checks the status again after the wait, so a service that did not reach Running
                // still counts as failing to start.
                if (bonjourService.Status != ServiceControllerStatus.Running)
                {
                    throw new BonjourWontStartException();
                }
            }

        }

        // returns true if user rebooted since installing
        private bool UserHadRebooted()
        {
            // Compares the last boot time with an install time read from file creation times in
            // the executable's folder, and returns true only if the boot came later.
            bool bReboot = false;
            DateTime bootUpTime = new DateTime();
 
            // WMI query for the primary operating system's last boot time; the loop keeps the
            // value from the last row returned.
            SelectQuery wmiQuery = new SelectQuery(@"SELECT LastBootUpTime FROM Win32_OperatingSystem WHERE Primary='true'");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery);
            foreach (ManagementObject mo in searcher.Get())
            {
                bootUpTime = ManagementDateTimeConverter.ToDateTime(mo.Properties["LastBootUpTime"].Value.ToString());
            }

            string dirname = Path.GetDirectoryName(Application.ExecutablePath);
            // Starts equal to the boot time, but every path below either replaces it with a file's
            // creation time or returns early.
            DateTime dtInstall = new DateTime(bootUpTime.Ticks);
            // Tries the install crumbs in order: uninstall.exe, then install.log, then
            // installtime.txt. The first one that exists supplies the install time.
            string fname = System.IO.Path.Combine(dirname, "uninstall.exe");
            if (File.Exists(fname))
            {
                dtInstall = File.GetCreationTime(fname);
            }
            else
            { // build exe won't have an install time, use some other crumb

                fname = System.IO.Path.Combine(dirname, "install.log");
                if (File.Exists(fname))
                {
                    dtInstall = File.GetCreationTime(fname);
                }
                else
                {
                    fname = System.IO.Path.Combine(dirname, "installtime.txt");
                    if (File.Exists(fname))
                    {
                        dtInstall = File.GetCreationTime(fname);
                    }
                    else
                    {
                        // If no crumb exists, the code writes installtime.txt now and reports no
                        // reboot. A later run then treats that file's creation time as the install
                        // time.
                        using (StreamWriter tw = File.CreateText(fname))
                        {
                            tw.WriteLine("Do not remove this file");
                            tw.Close();
                        }
                        return false;
                    }
                }
            }

            // Example: if the crumb was created at 10:00 and the machine booted at 11:00, the boot
            // is later, so the result is true; a boot at 09:00 gives false.
            if (DateTime.Compare(bootUpTime, dtInstall) > 0)
            {
                bReboot = true;
            }

            return bReboot;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The column must be added here, because ChangeRecordingListSize indexes Columns[0].
            this.AddSysMenuItems();
            this.recordingsListView.Columns.Add("Recording", 420, HorizontalAlignment.Center);
            NoneSelected();
            // Shows the searching state before the client exists; that branch of ChangeMode does
            // not touch _client.
            ChangeMode(ClientMode.Mode_FindingServices);

            try
            {
                // Each startup check shows a message and exits on failure, so the client is
                // created only after Bonjour is present and running and a reboot has happened
                // since installation.
                IsBonjourInstalled();
            }
            catch (BonjourNotInstalledException)
            {
                MessageBox.Show("Apple's Bonjour doesn't seem to be installed. Please install it.", "iTalk Sync");
                Application.Exit();
                return;
            }
            catch (BonjourWontStartException)
            {
                MessageBox.Show("Apple's Bonjour Service will not start.  Please reinstall Bonjour.", "iTalk Sync");
                Application.Exit();
                return;
            }
            if (!UserHadRebooted())
            {
                MessageBox.Show("You haven't rebooted since installing iTalk Sync. Please reboot your computer.", "iTalk Sync");
                Application.Exit();
                return;
            }

            string message = null;
            try
            {
                // The client receives the form, so it can call back into the public UI methods.
                _client = new Client(this);
            }
            catch (MemoryMappingFailedException)
            {
                message = "MemoryMappingFailed";
            }
            catch (MutexCreationFailedException)
            {
                message = "MutexCreationFailed";
            }
            catch (EventOpenFailedException)
            {
                message = "EventOpenFailed";
            }
            catch (BadInstallException)
            {
                message = "BadInstall";
            }
            // Each known construction failure maps to a short code shown in brackets in the
            // install/reboot message. Because _client is left null, the exit is not held up by
            // Form1_FormClosing.
            if (message != null)
            {
                String message2 = String.Format("The software is not installed properly. Perhaps you haven't rebooted since installing. Please re-install or reboot.\n({0})", message);
                MessageBox.Show(message2, "iTalk Sync");
                Application.Exit();
            }

        }
        /// <summary>
        /// First close attempt: with a live client, the close is cancelled and the client is asked
        /// to disconnect. The client is expected to call FinalClose, which sets _bFinalClose so the
        /// next close goes through.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_bFinalClose && _client != null)
            {
                e.Cancel = true;
                _client.ClosingDisconnect();
                return;
            }
        }
        #endregion

        #region Drawing and List Widgets
        private void RecordingsListView_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            // Owner-draws one recording row from the Recording in the item's Tag, not from the
            // item's Text. It draws a highlight or white background, a 16-point title, and gray
            // date, size and duration text.
            Recording recording = (Recording)e.Item.Tag;
            if ((e.State & ListViewItemStates.Selected) != 0)
            {
               SolidBrush fillBrush = new SolidBrush(SystemColors.Highlight);
               e.Graphics.FillRectangle(fillBrush, e.Bounds);
               fillBrush.Dispose();
               e.DrawFocusRectangle();
            }
            else
            {
                e.Graphics.FillRectangle(Brushes.White, e.Bounds);
            }

            // Set the background and foreground colors for the item.
            Brush textBrush;
            SolidBrush grayBrush = new SolidBrush(SystemColors.GrayText);

            if ((e.State & ListViewItemStates.Selected) != 0)
            {
                textBrush = Brushes.White;
            }
            else
            {
                textBrush = Brushes.Black;
            }

            Font titleFont = new Font(SystemFonts.DefaultFont.Name, 16);
            Font fileFont = new Font(SystemFonts.DefaultFont.Name, 10);

            // The title box starts 20 pixels in from the row's left edge; the details line sits 30
            // pixels below the row top.
            Rectangle r1 = new Rectangle(e.Bounds.Left + 20, e.Bounds.Top + 5, 390, 25);
            e.Graphics.DrawString(recording.RecordingName, titleFont, textBrush, r1, StringFormat.GenericDefault);

            Rectangle r2;
            r2 = new Rectangle(e.Bounds.Left + 20, e.Bounds.Top + 30, 200, 23);
            e.Graphics.DrawString(recording.RecordingDate, fileFont, grayBrush, r2, StringFormat.GenericDefault);

            SizeF fileSizeFSize;
            fileSizeFSize = e.Graphics.MeasureString(recording.GetFileSizeString(), fileFont);
            Rectangle r3;
            // Right-aligns the file size inside a 64-pixel box that ends at left+294. For example,
            // text measuring 40 pixels wide starts at left+254.
            r3 = new Rectangle(e.Bounds.Left + 230 + (64 - (int)fileSizeFSize.Width), e.Bounds.Top + 30, 64, 16);
            e.Graphics.DrawString(recording.GetFileSizeString(), fileFont, grayBrush, r3, StringFormat.GenericDefault);

            fileSizeFSize = e.Graphics.MeasureString(recording.GetDurationString(), fileFont);
            Rectangle r4;
            // The duration uses the same right-alignment in a second 64-pixel box, placed 10
            // pixels after the first, which ends at left+368.
            r4 = new Rectangle(e.Bounds.Left + 230 + 64 + 10 + (64 - (int)fileSizeFSize.Width), e.Bounds.Top + 30, 64, 16);
            e.Graphics.DrawString(recording.GetDurationString(), fileFont, grayBrush, r4, StringFormat.GenericDefault);
            grayBrush.Dispose();
            titleFont.Dispose();
            fileFont.Dispose();

            e.DrawFocusRectangle();

        }

        /// <summary>
        /// Returns null, not an empty array, when nothing is selected; otherwise it returns the Tag
        /// recordings in SelectedItems order. Callers test for null.
        /// </summary>
        private Recording[] GetSelections()
        {
            if (this.recordingsListView.SelectedItems.Count == 0)
            {
                return null;
            }
            Recording[] recordings = new Recording[this.recordingsListView.SelectedItems.Count];
            int i = 0;
            foreach(ListViewItem item in this.recordingsListView.SelectedItems)
            {
                Recording recording = (Recording)item.Tag;
                recordings[i++] = recording;
            }
            return recordings;
        }
        
        /// <summary>
        /// Dragging starts an outgoing file drop. The client turns all the selected recordings into
        /// a single path that Explorer receives as a copy.
        /// </summary>
        private void RecordingsListView_ItemDrag(Object sender, ItemDragEventArgs e)
        {
            Recording[] recordings = GetSelections();
            if (recordings != null)
            {                
                string[] filenames = new string[1];

                filenames[0] = _client.StartDragDrop(recordings);

                try
                {
                    // Any exception raised during the drag operation is caught and ignored, so a
                    // failed drag leaves the form running.
                    this.recordingsListView.DoDragDrop(new DataObject(DataFormats.FileDrop, filenames), DragDropEffects.Copy);
                }
                catch (Exception)
                {
                }
            }
        }

        private void RecordingsListView_DragDrop(Object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Refuses drops onto the list, so the list only acts as a drag source.
        /// </summary>
        private void RecordingsListView_DragEnter(Object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        private void RecordingsListView_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// The list uses OwnerDrawVariable, so each item's height is asked for here; 38 matches the
        /// designer's ItemHeight.
        /// </summary>
        private void ServicesListBox_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            e.ItemHeight = 38;
        }
        private void ServicesListBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Draw the background of the ListBox control for each item.
            if ((e.State & DrawItemState.Selected) != 0)
            {
               SolidBrush fillBrush = new SolidBrush(SystemColors.Highlight);
               e.Graphics.FillRectangle(fillBrush, e.Bounds);
               fillBrush.Dispose();
               e.DrawFocusRectangle();
            }
            else
            {
                e.Graphics.FillRectangle(Brushes.White, e.Bounds);
            }

            // Set the background and foreground colors for the item.
            Brush textBrush;

            if ((e.State & DrawItemState.Selected) != 0)
            {
                textBrush = Brushes.White;
            }
            else
            {
                textBrush = Brushes.Black;
            }

            Font textFont = new Font(SystemFonts.DefaultFont.Name, 16);
            Rectangle r = new Rectangle(e.Bounds.Left+20, e.Bounds.Top + 6, 390, 23);
            // Index is -1 when there is nothing to draw, such as an empty list, so only the
            // background and focus rectangle are painted.
            if (e.Index >= 0)
            {
                e.Graphics.DrawString((string)this.servicesListBox.Items[e.Index], textFont, textBrush,r , StringFormat.GenericDefault);
            }
            textFont.Dispose();
       
           
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Connects to the double-clicked service by its display name; clicks that land on no item
        /// or an empty name are ignored.
        /// </summary>
        private void servicesListBox_DoubleClick(object sender, EventArgs e)
        {
            if (this.servicesListBox.SelectedItem != null && this.servicesListBox.SelectedItem.ToString().Length != 0)
            {
                this._client.Connect(this.servicesListBox.SelectedItem.ToString());
            }
        }

        #endregion
        #region Application-wide periodic or on-demand functions
        // triggered by events from the client's thread
        public delegate void FinalCloseDelegate();
        /// <summary>
        /// Sets _bFinalClose and closes again, so Form1_FormClosing lets this close through. Calls
        /// from the client's thread are marshalled to the UI thread with Invoke.
        /// </summary>
        public void FinalClose()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new FinalCloseDelegate(FinalClose));
                return;
            }
            _bFinalClose = true;
            Close();
        }

        public delegate void ShowProgressDelegate(string title, string message, bool bMarquee, bool bShowCancel);
        /// <summary>
        /// Creates a new progress form and shows it modally. Because Invoke waits for the delegate
        /// to finish, a caller on another thread stays blocked until the dialog is closed.
        /// </summary>
        public void ShowProgress(string title, string message, bool bMarquee, bool bShowCancel)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ShowProgressDelegate(ShowProgress), new object[] { title, message, bMarquee, bShowCancel });
                return;
            }

            _progressForm = new Griffin.Windows.UI.ProgressForm(this, bMarquee);
            if (bShowCancel)
            {
                _progressForm.Cancel += this.ProgressForm_Cancel;
            }
            _progressForm.Text = title;
            _progressForm.CancelButtonVisible = bShowCancel;

            if (message != null)
            {
                _progressForm.Label = message;
            }
            
            _bProgressShowing = true;

            // Modal: this call returns only after CloseProgress or the form's own close. Meanwhile
            // BeginInvoke and Invoke calls from other threads are still handled by the dialog's
            // message loop.
            _progressForm.ShowDialog(this);
        }
        /// <summary>
        /// Attached only when a cancel button was requested; it clears the showing flag and asks
        /// the client to stop the download.
        /// </summary>
        private void ProgressForm_Cancel()
        {
            _bProgressShowing = false;
            _client.CancelDownload();
        }

        public delegate void CloseProgressDelegate();
        /// <summary>
        /// Expects _progressForm to have been created by an earlier ShowProgress.
        /// </summary>
        public void CloseProgress()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CloseProgressDelegate(CloseProgress));
                return;
            }
            _progressForm.Close();
            _bProgressShowing = false;
        }

        public delegate void UpdateProgressDelegate(double value);
        /// <summary>
        /// Uses BeginInvoke, unlike the other progress setters, so the client's thread posts the
        /// value and continues without waiting for the UI.
        /// </summary>
        public void UpdateProgress(double value)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new UpdateProgressDelegate(UpdateProgress), new object[] { value });
                return;
            }
            _progressForm.Value = value;            
        }
        public delegate void UpdateTransferSpeedDelegate(string speed);
        public void UpdateTransferSpeed(string speed)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateTransferSpeedDelegate(UpdateTransferSpeed), new object[] { speed});
                return;
            }
            _progressForm.TransferSpeed = speed;
        }
        public delegate void SetProgressMaximumDelegate(double max);
        public void SetProgressMaximum(double max)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetProgressMaximumDelegate(SetProgressMaximum), new object[] { max});
                return;
            }            
            _progressForm.Maximum = max;
        }
        public delegate void SetProgressMessageDelegate(string message);
        public void SetProgressMessage(string message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetProgressMessageDelegate(SetProgressMessage), new object[] { message });
                return;
            }
            _progressForm.Label = message;
        }
        
        public delegate void ShowMessageDelegate(string message, string title);
        /// <summary>
        /// Shows a modal message box on the UI thread, after first closing any open progress dialog
        /// so the progress dialog is gone before the message appears.
        /// </summary>
        public void ShowMessageBox(string message, string title)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ShowMessageDelegate(ShowMessageBox), new Object[] { message, title });
                return;
            }
            if (_bProgressShowing)
            {
               CloseProgress();
            }
            Griffin.Windows.UI.GriffinMessageBox messageBox = new Griffin.Windows.UI.GriffinMessageBox();
            messageBox.Text = title;
            messageBox.Message = message;
            messageBox.HideCancelButton();
            messageBox.ShowDialog();
        }

        /// <summary>
        /// Switches which controls are visible and enabled for the requested state. It marshals to
        /// the UI thread when called from the client. A mode not handled by the switch leaves _mode
        /// at Mode_Changing.
        /// </summary>
        public void ChangeMode(ClientMode newmode)
        {
            if (this.InvokeRequired)
            {
                ChangeModeDelegate d = new ChangeModeDelegate(ChangeMode);
                this.Invoke(d, new Object[] { newmode });
                return;
            }
            this._mode = ClientMode.Mode_Changing;
            switch (newmode)
            {
                case ClientMode.Mode_FindingServices:
                    CloseInfoForm();
                    this.instructionsLabel.Hide();
                    this.recordingsListView.Hide();
                    this.servicesListBox.Hide();
                    this.msgLabel.Text = "Please make sure your iPhone or iPod touch is connected to your WiFi network and the iTalk app is running.";
                    this.msgLabel.Show();
                    this.progressBar1.Show();
                    this.lookingLabel.Text = "Looking for iPhones...";
                    this.lookingLabel.Show();
                    this.infoButton.Enabled = false;
                    this.infoLabel.Enabled = false;
                    this.disconnectButton.Enabled = false;
                    this.disconnectLabel.Enabled = false;
                    this.rescanButton.Enabled = false;
                    this.rescanLabel.Enabled = false;
                    this.downloadButton.Enabled = false;
                    this.downloadLabel.Enabled = false;
                    // Manual IP entry is offered only while searching; every other state hides the
                    // button.
                    this.enterIpButton.Show();
                    this._mode = newmode;
                    break;
                case ClientMode.Mode_ShowServices:
                    this.instructionsLabel.Text = "Double-click on an iPhone to connect to it.";
                    this.instructionsLabel.Show();
                    this.recordingsListView.Hide();
                    this.msgLabel.Hide();
                    this.progressBar1.Hide();
                    this.lookingLabel.Hide();
                    this.infoButton.Enabled = false;
                    this.infoLabel.Enabled = false;
                    this.disconnectButton.Enabled = false;
                    this.disconnectLabel.Enabled = false;
                    this.rescanButton.Enabled = true;
                    this.rescanLabel.Enabled = true;
                    this.downloadButton.Enabled = false;
                    this.downloadLabel.Enabled = false;
                    this.enterIpButton.Hide();
                    this.servicesListBox.Show();
                    // The list is rebuilt from the client each time; Sorted is set in the
                    // designer, so names appear in alphabetical order whatever order the client
                    // returns.
                    this.servicesListBox.Items.Clear();

                    String[] available = _client.GetServicesList();
                    foreach(String aph in available)
                    {
                        this.servicesListBox.Items.Add(aph);
                    }

                    this._mode = newmode;
                    break;
                case ClientMode.Mode_Connecting:
                    this.instructionsLabel.Hide();
                    this.recordingsListView.Hide();
                    this.progressBar1.Show();
                    this.infoButton.Enabled = false;
                    this.infoLabel.Enabled = false;
                    this.disconnectButton.Enabled = false;
                    this.disconnectLabel.Enabled = false;
                    // Reads the machine name and device model from the client to tell the user
                    // which prompt to accept on the device.
                    String msgLab = String.Format("Please accept the sync connection from\n{0}\non your {1}", _client._machineName, _client.iPhoneModel);
                    this.msgLabel.Text = msgLab;
                    this.msgLabel.Show();
                    this.rescanButton.Enabled = false;
                    this.rescanLabel.Enabled = false;
                    this.downloadButton.Enabled = false;
                    this.downloadLabel.Enabled = false;
                    this.enterIpButton.Hide();
                    String msg = String.Format("Connecting to iPhone ({0})",this._client.iPhoneName);
                    this.lookingLabel.Text = msg;
                    this.lookingLabel.Show();
                    this.servicesListBox.Hide();
                    this._mode = newmode;
                    break;
                case ClientMode.Mode_ShowRecordings:
                    this.instructionsLabel.Text = "Drag files to Explorer or Desktop to copy them.";
                    this.instructionsLabel.Show();
                    this.progressBar1.Hide();
                    this.servicesListBox.Hide();
                    this.lookingLabel.Hide();
                    this.msgLabel.Hide();
                    this.infoButton.Enabled = true;
                    this.infoLabel.Enabled = true;
                    this.disconnectButton.Enabled = true;
                    this.disconnectLabel.Enabled = true;
                    this.rescanButton.Enabled = false;
                    this.rescanLabel.Enabled = false;
                    this.downloadButton.Enabled = false;
                    this.downloadLabel.Enabled = false;
                    this.enterIpButton.Hide();
                    this.recordingsListView.Show();
                    this.recordingsListView.Items.Clear();
                    Recording[] list = _client.GetRecordingsList();
                    foreach (Recording recording in list)
                    {
                        ListViewItem item = new ListViewItem();
                        // The item text is never drawn, because RecordingsListView_DrawItem paints
                        // from the Tag recording.
                        item.Text = "Four score and seven years ago " +
                        "our fathers brought forth on this continent, " +
                        "a new nation, conceived in Liberty, and " +
                        "dedicated to the proposition that all men are "+
                        "created equal.";
                        item.Tag = recording;
                        this.recordingsListView.Items.Add(item);
                    }
                    // Updates the count before resizing, so the column width reflects the new
                    // list.
                    _numRecordings = list.Length;
                    ChangeRecordingListSize();
                    
                    this._mode = newmode;
                    break;
            }
        }
        
        /// <summary>
        /// Collapses the info panels back to 432 pixels wide, if they are open, and restores the
        /// normal info icon; ChangeMode calls it when returning to the search state.
        /// </summary>
        private void CloseInfoForm()
        {
            if (_bExpanded)
            {
                Size size = this.Size;
                Size maxSize = this.MaximumSize;
                Size minSize = this.MinimumSize;
                maxSize.Width = 432;
                this.MaximumSize = maxSize;
                minSize.Width = 432;
                this.MinimumSize = minSize;
                size.Width = 432;
                this.Size = size;
                _bExpanded = false;
                this.infoButton.Image = iTalkSync.Properties.Resources.italksync_i;
            }
        }

        /// <summary>
        /// Toggles the form between 432 and 770 pixels wide. Both width limits are set equal to the
        /// target, so the user can resize only the height, and Size is set last so the old limits
        /// don't clamp it. The group boxes start at x=449, so they are visible only in the 770
        /// width.
        /// </summary>
        private void InfoButton_Click(object sender, EventArgs e)
        {
            Size size = this.Size;
            Size maxSize = this.MaximumSize;
            Size minSize = this.MinimumSize;
            if (!_bExpanded)
            {
                maxSize.Width = 770;
                this.MaximumSize = maxSize;
                minSize.Width = 770;
                this.MinimumSize = minSize;
                size.Width = 770;
                this.Size = size;
                _bExpanded = true;
                this.infoButton.Image = iTalkSync.Properties.Resources.italksync_i_glow;
            }
            else
        	{
                maxSize.Width = 432;
                this.MaximumSize = maxSize;
                minSize.Width = 432;
                this.MinimumSize = minSize;
                size.Width = 432;
                this.Size = size;
                _bExpanded = false;
                this.infoButton.Image = iTalkSync.Properties.Resources.italksync_i;
            }
        }

        private void DisconnectButton_Click(object sender, EventArgs e)
        {
            this._client.Disconnect();
        }
        private void RescanButton_Click(object sender, EventArgs e)
        {
            this._client.Rescan();
        }
        /// <summary>
        /// Downloads the selected recordings to a folder the user picks; nothing happens if nothing
        /// is selected or the dialog is dismissed.
        /// </summary>
        private void DownloadButton_Click(object sender, EventArgs e)
        {
            Recording[] recordings = GetSelections();
            if (recordings != null)
            {
                this.folderBrowserDialog.Description = "Select a directory as destination for downloaded recordings...";
                DialogResult dr = this.folderBrowserDialog.ShowDialog();

                if (dr == DialogResult.OK)
                {
                    this._client.Download(recordings, this.folderBrowserDialog.SelectedPath);
                }
            }
        }

        #endregion

        #region Sys menu (for About box)
        /// <summary>
        /// Draws a 16x16 "?" bitmap and appends a separator plus About and Check For Updates to the
        /// system menu. Each new item's command id is the Handle of the matching MenuItem, which
        /// WndProc compares against.
        /// </summary>
        private void AddSysMenuItems()
        {
            Bitmap bm = new Bitmap(16, 16);
            Graphics g = Graphics.FromImage(bm);
            g.Clear(Color.White);
            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;
            sf.Alignment = StringAlignment.Center;
            g.DrawString("?", new Font(FontFamily.GenericMonospace, 16, FontStyle.Bold, GraphicsUnit.Pixel), SystemBrushes.WindowText, new RectangleF(0, 0, 16, 16), sf);
            g.Dispose();
            // GetHbitmap creates a separate GDI bitmap, so disposing the managed Bitmap afterwards
            // leaves the menu's bitmap handle in place.
            IntPtr hIcon = bm.GetHbitmap();
            bm.Dispose();

            // false returns the window's own copy of the system menu, so the appended items affect
            // only this form.
            IntPtr hMenu = GetSystemMenu(this.Handle, false);
            AppendMenu(hMenu, MF_SEPARATOR, IntPtr.Zero, null);
            AppendMenu(hMenu, MF_STRING, MenuHelpAbout.Handle, "About iTalk Sync...");
            SetMenuItemBitmaps(hMenu, MenuHelpAbout.Handle.ToInt32(), MF_BYCOMMAND, hIcon, hIcon);
            AppendMenu(hMenu, MF_STRING, MenuCheckForUpdates.Handle, "Check For Updates...");

        }


        private void MenuHelpAbout_Click(Object sender, EventArgs e)
        {
            SplashScreen splash = new SplashScreen();
            splash.Show();
        }

        private void MenuCheckForUpdates_Click(Object sender, EventArgs e)
        {
            CheckForUpdate();
        }

        /// <summary>
        /// The base handler runs first, then WM_SYSCOMMAND messages whose WParam matches one of the
        /// appended item ids run the matching action.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            if(m.Msg == WM_SYSCOMMAND)
            {
                if (m.WParam.Equals(this.MenuHelpAbout.Handle))
                {
                    MenuHelpAbout_Click(this, EventArgs.Empty);
                    return;
                }
                if (m.WParam.Equals(MenuCheckForUpdates.Handle))
                {
                    this.MenuCheckForUpdates_Click(this, EventArgs.Empty);
                }
            }

        }
        #endregion

        #region Selected Recording Panel functions
        /// <summary>
        /// Hides the info panels and the send button, and disables Download, since there is nothing
        /// to act on.
        /// </summary>
        public void NoneSelected()
        {
            this.groupBox1.Hide();
            this.groupBox2.Hide();
            this.sendButton.Hide();
            this.messageLabel.Text = "No recordings selected";
            this.messageLabel.Show();
            this.downloadButton.Enabled = false;
            this.downloadLabel.Enabled = false;
        }

        /// <summary>
        /// Download stays enabled for several items, but the info panels stay hidden, since they
        /// show one recording.
        /// </summary>
        public void MultipleSelected()
        {
            this.groupBox1.Hide();
            this.groupBox2.Hide();
            this.sendButton.Hide();
            this.messageLabel.Text = "Multiple recordings selected";
            this.messageLabel.Show();
            this.downloadButton.Enabled = true;
            this.downloadLabel.Enabled = true;
        }

        /// <summary>
        /// Fills the info panels from one recording and adapts the Send button to the client's edit
        /// support and the device name.
        /// </summary>
        public void OneSelected(Recording recording)
        {
            this.downloadButton.Enabled = true;
            this.downloadLabel.Enabled = true;
            this.groupBox1.Show();
            this.groupBox2.Show();
            this.nameTextBox.Text = recording.RecordingName;
            this.dateLabel.Text = recording.RecordingDate;
            this.lengthLabel.Text = recording.GetDurationString();
            // A quality value not listed here leaves the label showing its previous text.
            switch (recording.Quality)
            {
                case RecordingQuality.Best:
                    this.qualityLabel.Text = "Best (44.1 kHz)";
                    break;
                case RecordingQuality.Better:
                    this.qualityLabel.Text = "Better (22.05 kHz)";
                    break;
                case RecordingQuality.Good:
                    this.qualityLabel.Text = "Good (11.025 kHz)";
                    break;
            }
            this.filesizeLabel.Text = recording.GetFileSizeString();
            this.messageLabel.Hide();
            if (recording.Notes != "")
            {
                this.notesTextBox.Text = recording.Notes;
            }
            else
            {
                this.notesTextBox.Text = "";
            }

            // Name and notes become editable, and Send appears, only when the client reports
            // DoEdits.
            this.notesTextBox.ReadOnly = !_client.DoEdits;
            this.nameTextBox.ReadOnly = !_client.DoEdits;
            if (_client.DoEdits)
            {
                this.sendButton.Show();
            } else
            {
                this.sendButton.Hide();
            }
            string newText = String.Format("Send to {0}", _client.iPhoneName);

            Graphics graphics = this.CreateGraphics();
            SizeF size = graphics.MeasureString(newText, this.sendButton.Font);
            graphics.Dispose();
            Size oldSize = this.sendButton.Size;
            // Sizes the button to the measured text plus 15 pixels. For example, text measuring
            // 120 gives a width of 135.
            oldSize.Width = (int)size.Width + 15;
            this.sendButton.Size = oldSize;
            // Keeps the right edge at x=747, so with a 135-wide button the left edge moves to 612.
            this.sendButton.Location = new Point(747-this.sendButton.Size.Width, this.sendButton.Location.Y);
            this.sendButton.Text = newText;
        }

        /// <summary>
        /// Applies the edited name and notes to the first selected recording and posts them to the
        /// client only if either one changed.
        /// </summary>
        private void sendButton_Click(object sender, EventArgs e)
        {
            Recording[] recordings = this.GetSelections();
            if (recordings != null)
            {
                Recording firstRecording = recordings[0];
                bool bChange = true;
                bool bChangeNote = true; 

                string newName = this.nameTextBox.Text;
                // An unchanged name is skipped; an empty name is rejected and the text box is
                // reset to the stored name.
                if (newName == firstRecording.RecordingName)
                {
                    bChange = false;
                } else if (newName.Length == 0)
                {
                    bChange = false;
                    this.nameTextBox.Text = firstRecording.RecordingName;
                } else
                {
                    firstRecording.RecordingName = newName;
                }

                string newNote = this.notesTextBox.Text;
                if (newNote == firstRecording.Notes)
                {
                    bChangeNote = false;
                }

                // The notes are always written back to the recording, but an unchanged note does
                // not by itself trigger a post.
                firstRecording.Notes = newNote; 

                // Invalidate makes the list repaint, so the row shows the new name from the Tag.
                if (bChange || bChangeNote)
                {
                    this.recordingsListView.Invalidate();
                    _client.PostNewNameAndNotes(firstRecording);
                }
            }
        }

        /// <summary>
        /// Stops the automatic search before asking for an address. Any result other than Cancel
        /// connects to the entered address; Cancel restarts the search with Rescan.
        /// </summary>
        private void enterIpButton_Click(object sender, EventArgs e)
        {
            String saddr = "haha";
            this._client.StopFindingServices();
            IPAddressForm ipForm = new IPAddressForm(saddr);
            DialogResult dr = ipForm.ShowDialog();
            if (dr != DialogResult.Cancel)
            {
                this._client.ConnectToIpAddress(ipForm.GetIpAddress());
            } else
            {
                this._client.Rescan();
            }
        }
        #endregion

        #region Griffin Updater

        /// <summary>
        /// Configures the appcast updater with the feed, version, build and icon, and restores the
        /// skipped build and last check time from the user settings.
        /// </summary>
        public void InitializeUpdater()
        {
            this.UpdateAppcastFeed = new Griffin.Appcasting.AppcastFeed("http://updates.vendor.example/italksync_win_release.xml");
            this._Updater = new Griffin.Appcasting.UIAppcastUpdater(Form1.Build, this.UpdateAppcastFeed);
            this._Updater.ApplicationName = "iTalk Sync";
            this._Updater.CurrentVersion = Form1.Version;
            this._Updater.Image = iTalkSync.Properties.Resources.italksync_icon_64;

            this._Updater.SetUserAgent();
            this._Updater.DownloadCompletePrompt = Griffin.Appcasting.DownloadCompletePrompt.Install;
            this._Updater.CheckedForUpdate += Updater_CheckedForUpdate;
            // Checks are spaced one day apart.
            this._Updater.CheckInterval = new TimeSpan(1, 0, 0, 0);
            
            try
            {
                _Updater.SkipBuild = iTalkSync.Properties.Settings.Default.SkipBuild;
                _Updater.LastUpdateCheck = System.DateTime.Parse(iTalkSync.Properties.Settings.Default.LastUpdate);
            }
            catch
            {
                // If the stored settings can't be read or parsed, the last check time is set to
                // 23:59:59 ago, which is one second short of the one-day interval.
                _Updater.LastUpdateCheck = DateTime.Now.Subtract(new TimeSpan(23,59,59));
            }
        }

        /// <summary>
        /// Saves the check time and skipped build to the user settings after each check, so the
        /// next start restores them in InitializeUpdater.
        /// </summary>
        private void Updater_CheckedForUpdate(object sender, Griffin.Appcasting.CheckedForUpdateEventArgs e)
        {
            iTalkSync.Properties.Settings.Default.LastUpdate = e.DateTime.ToString();
            iTalkSync.Properties.Settings.Default.SkipBuild = _Updater.SkipBuild;
            iTalkSync.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Runs an update check on demand and reports whether the updater is now downloading.
        /// </summary>
        public bool CheckForUpdate()
        {
            _Updater.CheckForUpdate();
            return _Updater.Downloading;
        }
        #endregion
    }
}
