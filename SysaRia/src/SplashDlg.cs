using System;
using System.Windows.Forms;

namespace SysaRia
{
    /// <summary>
    /// Borderless splash with no taskbar entry. It paints the embedded bitmap itself and closes
    /// itself after a fixed number of timer ticks.
    /// </summary>
    public class SplashDlg : Form
    {
        private System.Windows.Forms.Timer timerSplash;
        private System.ComponentModel.IContainer components;

        private int m_iCurrentTicks = 0;
        /// <summary>
        /// The timer interval is left at the Windows Forms default of 100 ms, so 25 ticks keep the
        /// splash up for about 2.5 seconds.
        /// </summary>
        private int m_iTicksBeforeClose = 25;
        private System.Drawing.Bitmap bmpSplash = null;

        public SplashDlg()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
            try
            {
                // The resource name is the assembly name plus the folder path of the embedded
                // image. Any load failure is swallowed and leaves bmpSplash null.
                bmpSplash = (System.Drawing.Bitmap)
                new System.Drawing.Bitmap(a.GetManifestResourceStream(a.GetName().Name + ".SplashScreens.ObnoTra2014Splash.jpg"));
            }
            catch
            {
            }

            // Without the bitmap the form keeps its designer client size of 312 by 176.
            if (bmpSplash != null)
            {
                this.Width = bmpSplash.Width;
                this.Height = bmpSplash.Height;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerSplash = new System.Windows.Forms.Timer(this.components);
            this.timerSplash.Tick += new System.EventHandler(this.timerSplash_Tick);
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(312, 176);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SplashDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SplashDlg";
            this.Load += new System.EventHandler(this.SplashDlg_Load);

        }
        #endregion

        private void timerSplash_Tick(object sender, System.EventArgs e)
        {
            //
            // Track the number of ticks that have occurred.
            // This is ugly, but will work. Since the process will
            // be running at this point, this code will start letting
            // other WM_TIMERS clear out. After m_iTicksBeforeClose ticks, we
            // shut this window down.
            //
            if( ( ++m_iCurrentTicks ) == m_iTicksBeforeClose )
            {
                // Kill this timer.
                timerSplash.Dispose();
                // Setting DialogResult ends a modal ShowDialog call, which closes the splash.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The base call raises Load first, so the drawing rectangles and graphics are ready
            // before the first tick.
            base.OnLoad(e);
            //
            // Set up a timer, and start it.
            //
            timerSplash.Start();
        }

        /// <summary>
        /// Source and destination rectangles are the same size, so the image is drawn at 1:1 with
        /// no scaling.
        /// </summary>
        System.Drawing.Rectangle splashRegion = new System.Drawing.Rectangle(0, 0, 0, 0);
        System.Drawing.Rectangle splashSrc = new System.Drawing.Rectangle(0, 0, 0, 0);
        System.Drawing.Imaging.ImageAttributes attr = new System.Drawing.Imaging.ImageAttributes();
        /// <summary>
        /// Created once in Load and reused for every paint instead of the paint event's graphics.
        /// </summary>
        System.Drawing.Graphics g = null;

        private void SplashDlg_Load(object sender, System.EventArgs e)
        {
            if (bmpSplash == null)
                return;
            // Get the size of the image.
            splashRegion.X = 0;
            splashRegion.Y = 0;
            splashRegion.Width = bmpSplash.Width;
            splashRegion.Height = bmpSplash.Height;

            // Set up the source region.
            splashSrc.X = 0;
            splashSrc.Y = 0;
            splashSrc.Width = bmpSplash.Width;
            splashSrc.Height = bmpSplash.Height;

            // Lock to the graphics operations
            g = this.CreateGraphics();
            g.Clip = new System.Drawing.Region(splashRegion);
        }

        //
        // For maximal speed, we draw our own image in the OnPaint.
        // In this way, we can eliminate background paints, and reduce flicker.
        //
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            Draw();
        }

        //
        // Eliminate this paint as well.
        //
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
        }

        //
        // Performs the drawing.
        //
        protected void Draw()
        {
            // Paints that arrive before Load has created the graphics are dropped.
            if (g == null)
                return;
            //
            // Draw the source rectangle into the dest rectangle.
            //
            g.DrawImage(bmpSplash, splashRegion, splashSrc,System.Drawing.GraphicsUnit.Pixel );
        }
    }
}
