/*
 * Draws a heading strip made of a solid tab holding the title and an optional icon, with a slanted
 * edge, joined to a line that fades from the start colour to the end colour across the rest of the
 * width. Rendering goes into a cached 32-bit bitmap that Resize recreates through CreateBitmap and
 * RedrawImage, Paint only copies it, and each setter stores its value and calls Redraw. TopDown
 * puts the tab along the bottom edge with the line above it; otherwise the tab is at the top and
 * the line below.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorleVan
{
	public class HeadingFX : System.Windows.Forms.UserControl
	{
		private int m_iLineHeight = 5;
		private System.ComponentModel.Container components = null;
		private System.Drawing.Color m_clrStartColor = Color.Black;
		private System.Drawing.Color m_clrEndColor = Color.White;
		private System.Drawing.Bitmap m_bm;
		private string m_szTitle="Settings";
		/// <summary>
		/// This is the minimum tab width as a percentage of the control width; 0 lets the tab
		/// shrink to fit the title.
		/// </summary>
		private int m_iTitleBarWidthPCent=0;
		private System.Windows.Forms.PictureBox pictureBoxIcon;
		private bool m_bShowIcon = false;
		private bool m_bTopDown = true;

		public HeadingFX()
		{

			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region autos
		
		public int LineHeight
		{
			get {return m_iLineHeight;}
			set 
			{
				m_iLineHeight = value;
				Redraw();
			}
		}

		public System.Drawing.Color StartColor
		{
			get {return m_clrStartColor;}
			set 
			{
				m_clrStartColor = value;
				Redraw();
			}
		}
		
		public System.Drawing.Color EndColor
		{
			get {return m_clrEndColor;}
			set 
			{
				m_clrEndColor = value;
				Redraw();
			}
		}

		public string Title
		{
			get {return m_szTitle;}
			set 
			{
				m_szTitle = value;
				Redraw();
			}
		}
		public bool IconVisible
		{
			get {return m_bShowIcon;}
			set 
			{
				// The icon is a child control, but showing it also widens the tab and moves the
				// text, so the bitmap is redrawn.
				pictureBoxIcon.Visible=value;
				m_bShowIcon = value;
				Redraw();
			}
		}

		public int TitleBarWidthPCent
		{
			get {return m_iTitleBarWidthPCent;}
			set 
			{
				m_iTitleBarWidthPCent = value;
				Redraw();
			}
		}
		public System.Drawing.Image Icon
		{
			get {return pictureBoxIcon.Image;}
			set 
			{
				pictureBoxIcon.Image = value;
				Redraw();
			}
		}
		public bool TopDown
		{
			get {return m_bTopDown;}
			set 
			{
				m_bTopDown = value;
				Redraw();
			}
		}
			
		#endregion
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HeadingFX));
			this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// pictureBoxIcon
			// 
			this.pictureBoxIcon.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxIcon.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxIcon.Image")));
			this.pictureBoxIcon.Location = new System.Drawing.Point(16, 8);
			this.pictureBoxIcon.Name = "pictureBoxIcon";
			this.pictureBoxIcon.Size = new System.Drawing.Size(16, 16);
			this.pictureBoxIcon.TabIndex = 0;
			this.pictureBoxIcon.TabStop = false;
			this.pictureBoxIcon.Visible = false;
			// 
			// HeadingFX
			// 
			this.Controls.Add(this.pictureBoxIcon);
			this.Name = "HeadingFX";
			this.Size = new System.Drawing.Size(320, 20);
			this.Resize += new System.EventHandler(this.HeadingFX_Resize);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.HeadingFX_Paint);
			this.ResumeLayout(false);

		}
		#endregion

		///////////////////////////////////////////////////////////////////////////////////
		private void HeadingFX_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Draw(e, this.Width, this.Height);
		}

		
		private void Draw(System.Windows.Forms.PaintEventArgs e, int iWidth, System.Int32 iHeight)
		{
			// if the image is erased, recreate it
			if(m_bm == null)
				CreateBitmap();

			// bitmap still null ?
			if(m_bm == null)
				return;

			// draw the image
			Rectangle rc = new Rectangle(0, 0, m_bm.Width, m_bm.Height);
			e.Graphics.DrawImage(m_bm, rc);
		}

		////////////////////////////////////////////
		private void RedrawImage()
		{
			if(m_bm == null)
				return;
				
			try	
			{
				// create bitmap same size as us
				Rectangle rc = new Rectangle(0,0,this.Size.Width, this.Size.Height); 
				if(rc.Width == 0 || rc.Height == 0)		// guard against an empty area
					return;
					
				Graphics g = Graphics.FromImage(m_bm);
				
				// background color
				SolidBrush sb = new SolidBrush(Color.FromKnownColor(KnownColor.Control));
				// The whole bitmap is first filled with the system control colour, which shows
				// wherever the tab and line do not cover.
				g.FillRectangle(sb, rc);
				sb.Dispose();

				// get the text rect we need
				SizeF rcT = g.MeasureString(m_szTitle, this.Font);

				double h = rcT.Height;
				h+=(h*.0)*2;
				// The added term is zero, so l is the measured title height rounded to an integer
				// and serves as the tab height.
				int l = Convert.ToInt32(h);

				// title bar width
				int t = Convert.ToInt32(rcT.Width) + (l+2);
				
				// text height
				if(m_bShowIcon)
				{
					t+=pictureBoxIcon.Width;
					// Example: a 50 by 13 title gives l = 13 and t = 50 + 15 = 65. With the icon
					// shown, t becomes 81 and l rises to 20 so the 16-pixel icon fits with 2
					// pixels on each side.
					if(l < pictureBoxIcon.Height+4)
						l = pictureBoxIcon.Height+4;
				}

				// title bar width, percent of total
				double wx = Convert.ToDouble(this.Width);
				wx*=(Convert.ToDouble(m_iTitleBarWidthPCent)/100);
				int w = Convert.ToInt32(wx);
				// The percentage can only widen the tab: at 50 on a 320-wide control the tab
				// becomes 160 wide, while at 0 the measured width stands.
				t = Math.Max(t, w);
				
				// icon: show if requested
				pictureBoxIcon.Left = 2;
				int tl = pictureBoxIcon.Left;
				if(m_bShowIcon)
					tl+=pictureBoxIcon.Width;

				// With TopDown the icon is centred in the bottom l rows; with the defaults and the
				// icon shown, Top is (20 - 20) + 2 = 2.
				if(m_bTopDown)
					pictureBoxIcon.Top = (this.Height-l)+((l-pictureBoxIcon.Height)/2);
				else
					pictureBoxIcon.Top = (l-pictureBoxIcon.Height)/2;

				// top line					
				SolidBrush sbf = new SolidBrush(m_clrStartColor);
				if(m_bTopDown)
				{
					// The bottom edge ends at t - l and the top edge at t, so the right side
					// slopes. For t 65, l 13 and height 20 the points are (0,20), (52,20), (65,7)
					// and (0,7).
					System.Drawing.Point[] pts=
											   {
												   new Point(0, this.Height), 
												   new Point(t-l, this.Height),
												   new Point(t, this.Height-l),
												   new Point(0, this.Height-l)
											   };
					g.FillPolygon(sbf, pts);
				}
				else
				{
					System.Drawing.Point[] pts=
											   {
												   new Point(0, 0), 
												   new Point(t-l, 0),
												   new Point(t, l),
												   new Point(0, l)
											   };
					g.FillPolygon(sbf, pts);
				}

				// text						   
				SolidBrush sbR = new SolidBrush(m_clrEndColor);
				Rectangle rcc;
				// The text box starts after the icon when it is shown (tl 18, else 2) and spans to
				// the tab's right end, with the text left-aligned and vertically centred.
				if(m_bTopDown)
					rcc = new Rectangle(tl, this.Height-l, t-tl, l);
				else
					rcc = new Rectangle(tl, 0, t-tl, l);

				System.Drawing.StringFormat format = new System.Drawing.StringFormat();
				format.Alignment = StringAlignment.Near;
				format.LineAlignment = StringAlignment.Center;
				g.DrawString(m_szTitle, this.Font, sbR, rcc, format);	
				sbR.Dispose();

				// gradient line
				LinearGradientBrush brush = new LinearGradientBrush(new Point(t-2,0), new Point(this.Width+3,0), m_clrStartColor, m_clrEndColor);
				if(m_bTopDown)
				{
					// The gradient runs from t - 2 to just past the right edge. The solid
					// start-colour fill drawn after it covers columns 0 to t, so the first
					// gradient columns are overdrawn and the line continues straight on from the
					// tab colour. In the example the line is the top 7 rows.
					g.FillRectangle(brush, t-2, 0, this.Width-t, this.Height-l);
					g.FillRectangle(sbf, 0, 0, t, this.Height-l);
				}
				else
				{
					g.FillRectangle(brush, t-2, l, this.Width-t, this.Height-l);
					g.FillRectangle(sbf, 0,l, t, this.Height-l);
				}

				brush.Dispose();
				sbf.Dispose();

				// make sure it's all there
				g.Flush();
				g.Dispose();

				this.Invalidate();
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		private void HeadingFX_Resize(object sender, System.EventArgs e)
		{
			CreateBitmap();
		}

		private void CreateBitmap()
		{
			if(m_bm != null)
				m_bm.Dispose();

			if(this.Size.Width > 0 && this.Size.Height > 0)
			{
				// create the bitmap - use 32 bit, to avoid a drat line artifact on bitblt
				m_bm = new Bitmap(this.Size.Width, this.Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				RedrawImage();
			}
		}

		private void Redraw()
		{
			RedrawImage();
			this.Invalidate();
		}

	}
}
