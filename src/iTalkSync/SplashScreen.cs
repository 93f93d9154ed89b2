namespace iTalkSync
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Text;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Class created to show a fading splash screen over any Windows Form.
    /// </summary>
    public class SplashScreen : Form
    {
        #region Constants

        #region VISTA_VERSION_ID

        /// <summary>
        /// VISTA_VERSION_ID
        /// </summary>
        private static int VISTA_VERSION_ID = 6;

        #endregion    // VISTA_VERSION_ID

        #region TIMER_INTERVAL

        /// <summary>
        /// TIMER_INTERVAL
        /// </summary>
        private const int TIMER_INTERVAL = 20;
        #endregion    // TIMER_INTERVAL

        #region credits_center

        /// <summary>
        /// Center point of the credits section of the form.
        /// </summary>
        private const int credits_center = 350;

        #endregion    // credits_center

        #endregion    // Constants

        #region Declarations

        #region components

        /// <summary>
        /// Container needed to keep track of the single component on this form, the timer.
        /// </summary>
        private IContainer components;

        #endregion    // components

        #region ms_oThread

        /// <summary>
        /// ms_oThread
        /// </summary>
        private static Thread ms_oThread = null;

        #endregion    // ms_oThread

        #region ms_frmSplash

        /// <summary>
        /// ms_frmSplash
        /// </summary>
        private static SplashScreen ms_frmSplash = null;

        #endregion    // ms_frmSplash

        #region m_dblOpacityIncrement

        /// <summary>
        /// m_dblOpacityIncrement
        /// </summary>
        private static double m_dblOpacityIncrement = .05;

        #endregion    // m_dblOpacityIncrement

        #region BackImage

        /// <summary>
        /// Image that will be loaded as a resource and placed onto the form.
        /// </summary>
        private static Image BackImage;

        #endregion    // BackImage

        #region timer1

        /// <summary>
        /// Timer used to manage the opacity of the splash screen.
        /// </summary>
        private System.Windows.Forms.Timer timer1;

        #endregion    // timer1
        #endregion    // Declarations

        #region Constructor, Destructor, and Instance Initializer

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">If true, release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion    // Dispose

        #region InitializeComponent

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SplashScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(482, 317);
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashScreen";
            this.Opacity = 0;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SplashScreen";
            this.TopMost = true;
            this.Deactivate += new System.EventHandler(this.SplashScreen_Deactivate);
            this.Click += new System.EventHandler(this.SplashScreen_Click);
            this.ResumeLayout(false);

        }

        #endregion    // InitializeComponent

        #region SplashScreen

        /// <summary>
        /// Default constructor - Just run the initializer.
        /// This loads the image used for the form and sets up all the various bits
        /// and pieces.  A lot hard coded into the code here.
        /// </summary>
        public SplashScreen()
        {
            InitializeComponent();
            // The version and credits text is drawn straight into this static image, so
            // OnPaintBackground only has to copy it onto the form.
            BackImage = Properties.Resources.italksync_splash;

            // The form takes the image's size so the painted image covers it exactly.
            this.Size = BackImage.Size;

            using (Graphics graph = Graphics.FromImage(BackImage))
            {
                graph.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                graph.CompositingQuality = CompositingQuality.HighQuality;
                graph.SmoothingMode = SmoothingMode.AntiAlias;
                // Loaded as a manifest resource named by this type's namespace plus the file name;
                // the constructor fails if no such resource exists.
                Bitmap bmp = new Bitmap(this.GetType(), "griffinlogo.png");
                // Scaled into an 83x22 box, the same size the footer uses for its logo.
                graph.DrawImage(bmp, new Rectangle(318, 270, 83, 22));
                bmp.Dispose();
                using (SolidBrush m = new SolidBrush(Color.Black))
                {
                    using (Font s = new Font("Lucida Sans Unicode", 10, FontStyle.Bold))
                    {
                        graph.DrawString("Version " + Form1.Version + " (" + Form1.Build + ")", s, m, new PointF(50, 64));
                        SolidBrush red = new SolidBrush(Color.Red);
                        graph.DrawString(@"Public Beta", s, red, new PointF(50, 82));
                        red.Dispose();
                        graph.DrawString(Form1.BuildDate, s, m, new PointF(50, 100));
                        graph.DrawString("Copyright ©2008 Northwind", s, m, new PointF(50, 120));
                        graph.DrawString("Devices, Inc., All Rights", s, m, new PointF(50, 138));
                        graph.DrawString("Reserved.", s, m, new PointF(51, 156));
                    }
                    using (Font s = new Font("Lucida Sans Unicode", 12, FontStyle.Bold))
                    {
                        string txt;
                        SizeF size;
                        txt = @"Design and Development";
                        size = graph.MeasureString(txt, s);
                        // Each credit line is centred on x = credits_center, so a line measuring
                        // 200 wide starts at x = 250.
                        graph.DrawString(txt, s, m, new PointF(SplashScreen.credits_center - size.Width / 2, 64));
                        txt = @"Special Thanks";
                        size = graph.MeasureString(txt, s);
                        graph.DrawString(txt, s, m, new PointF(SplashScreen.credits_center - size.Width / 2, 158));

                        using (Font s2 = new Font("Lucida Sans Unicode", 12))
                        {
                            txt = @"Alex Morgan";
                            size = graph.MeasureString(txt, s2);
                            graph.DrawString(txt, s2, m, new PointF(SplashScreen.credits_center - size.Width / 2, 84));
                            txt = @"Pat Rivers";
                            size = graph.MeasureString(txt, s2);
                            graph.DrawString(txt, s2, m, new PointF(SplashScreen.credits_center - size.Width / 2, 102));
                            txt = @"Lee Carter";
                            size = graph.MeasureString(txt, s2);
                            graph.DrawString(txt, s2, m, new PointF(SplashScreen.credits_center - size.Width / 2, 176));
                            txt = @"Sam Hollis";
                            size = graph.MeasureString(txt, s2);
                            graph.DrawString(txt, s2, m, new PointF(SplashScreen.credits_center - size.Width / 2, 194));
                            txt = @"Robin Ashby";
                            size = graph.MeasureString(txt, s2);
                            graph.DrawString(txt, s2, m, new PointF(SplashScreen.credits_center - size.Width / 2, 212));
                        }
                    }
                }
            }

            this.timer1 = new System.Windows.Forms.Timer();

            // On Vista the splash screen starts partly transparent and fades in; on other OSes it is shown at full opacity.
            if (Environment.OSVersion.Version.Major == VISTA_VERSION_ID)
            {
                // Fading in from 0.3 at 0.05 per 20 ms tick reaches full opacity after about 14
                // ticks, roughly 0.3 s.
                this.Opacity = 0.3;
            }
            else
            {
                this.Opacity = 1;
            }

            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // A Windows Forms timer ticks on the thread that created it, which is the splash
            // thread that runs ShowForm.
            this.timer1.Interval = TIMER_INTERVAL;
            this.timer1.Start();
        }

        #endregion    // SplashScreen

        #endregion    // Constructor, Destructor, and Instance Initializer

        #region Methods

        #region OnPaint

        /// <summary>
        /// Override the onPaint method - no painting is done, all is done in OnPaintBackground.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
        }

        #endregion    // OnPaint

        #region OnPaintBackground

        /// <summary>
        /// Paints the background image onto the form.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            e.Graphics.DrawImage(BackImage, 0, 0, BackImage.Width, BackImage.Height);
        }

        #endregion    // OnPaintBackground

        #region timer1_Tick

        /// <summary>
        /// Tick event handler for the timer.  Inrcrements or decrements the opacity based on setting.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            // The sign of the increment sets the direction. After fading in, the timer keeps
            // ticking without change until CloseSplashScreen makes the increment negative.
            if (m_dblOpacityIncrement > 0)
            {
                if (this.Opacity < 1)
                {
                    // Form.Opacity clamps to the 0..1 range, so an overshoot past 1 is stored as
                    // 1.
                    this.Opacity += m_dblOpacityIncrement;
                }
            }
            else
            {
                // Starting from 1, a step of -0.5 reaches 0 in two ticks and -1 in one. The form
                // closes on the tick after that.
                if (this.Opacity > 0)
                {
                    this.Opacity += m_dblOpacityIncrement;
                }
                else
                {
                    // Closing ends Application.Run on the splash thread, which lets ShowForm
                    // return.
                    this.Close();
                }
            }
        }

        #endregion    // timer1_Tick

        #region StopTimer

        /// <summary>
        /// Stop the timer during form unloading 
        /// </summary>
        public void StopTimer()
        {
            timer1.Stop();
        }

        #endregion    // StopTimer

        #endregion    // Methods

        #region Thread Utilities

        #region ShowForm

        /// <summary>
        /// A static method to create and run the SplashScreen.
        /// </summary>
        public static void ShowForm()
        {
            // The form is created on the splash thread so that thread's message loop owns it and
            // its timer.
            ms_frmSplash = new SplashScreen();
            Application.DoEvents();
            // Blocks the splash thread until the form closes.
            Application.Run(ms_frmSplash);
        }

        #endregion    // ShowForm

        #region CloseForm

        /// <summary>
        /// A static public method to close the SplashScreen
        /// on a background thread.
        /// </summary>
        public static void CloseForm()
        {
            // The one-second wait runs on its own thread so the caller is not held up.
            ms_oThread = new Thread(new ThreadStart(CloseSplashScreen));
            ms_oThread.IsBackground = true;
            ms_oThread.Name = "CloseSplashScreen";
            ms_oThread.SetApartmentState(ApartmentState.STA);
            ms_oThread.Start();
        }

        /// <summary>
        /// A static method to 
        /// change the Opacity from 1 to 0
        /// so that it fades out of view
        /// </summary>
        public static void CloseSplashScreen()
        {
            // Make it start going away.
            Thread.Sleep(1000);

            // This static field is read by the timer tick on the splash thread, so changing it
            // starts the fade-out there.
            if (Environment.OSVersion.Version.Major == VISTA_VERSION_ID)
            {
                m_dblOpacityIncrement = -.5;
            }
            else
            {
                m_dblOpacityIncrement = -1;
            }

            // Clearing the form reference lets ShowSplashScreen start a new splash. The old form
            // still fades and closes by itself on its own thread.
            ms_oThread = null;
            ms_frmSplash = null;
        }

        #endregion    // CloseForm

        #region ShowSplashScreen

        /// <summary>
        /// A static public method.
        /// Called from an outside class
        /// when needing to show the SplashScreen
        /// </summary>
        public static void ShowSplashScreen()
        {
            // Make sure it is only launched once.
            if (ms_frmSplash != null)
                return;

            // Reset so a new splash fades in instead of keeping the negative step left by an
            // earlier close.
            m_dblOpacityIncrement = .05;

            ms_oThread = new Thread(new ThreadStart(ShowForm));
            // A background thread does not keep the process alive once the main form exits.
            // Windows Forms needs an STA thread.
            ms_oThread.IsBackground = true;
            ms_oThread.Name = "ShowSplashScreen";
            ms_oThread.SetApartmentState(ApartmentState.STA);
            ms_oThread.Start();
        }

        #endregion    // ShowSplashScreen

        #region SplashScreen_Click

        /// <summary>
        /// Event handler, handles if the user clicks on the splash screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SplashScreen_Click(object sender, EventArgs e)
        {
            // Any click dismisses the splash at once and skips the fade-out.
            this.Close();
        }

        #endregion    // SplashScreen_Click

        #region SplashScreen_Deactivate

        /// <summary>
        /// Routine to handle the fact that the user may be taking the focus away 
        /// from the splash screen without specifically clicking on it.  In that
        /// case handle the event manually by closing the form.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SplashScreen_Deactivate(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion    // SplashScreen_Deactivate

        #endregion    // Thread Utilities
    }
}
