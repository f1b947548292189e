/*
 * Draws a Panel-derived container with a border, a fill, a slanted title tab at the top right and
 * centred body text, using no child controls. The icon is a bitmap painted straight into the
 * cached image, and the bottom border can be turned off. Resize calls CreateBitmap to allocate a
 * 32-bit bitmap at the control's size and render it through RedrawImage. Paint's Draw only copies
 * that bitmap, creating it first if it is missing, and setters that change drawn content store the
 * field and call Redraw.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorleVan
{
	public delegate void LinkClickedEventHandlerX(object sender, EventArgs e);

	public class TabPanelFX : System.Windows.Forms.Panel
	{
		public event LinkClickedEventHandlerX m_eventLinkClicked;

		private int m_iBorderWidth = 5;
		private System.ComponentModel.Container components = null;
		private System.Drawing.Color m_clrBorderColor = Color.Black;
		private System.Drawing.Bitmap m_bm;
		private int m_iBorderAlpha=200;
		private System.Drawing.Color m_clrFillColor = Color.LemonChiffon;
		private int m_iFillAlpha=255;
		private int m_iTitleBarHeight = 20;
		private int m_iTitleBarWidthPCent = 75;
		private string m_szTitle="LANBak 3.1";
		private string m_szBody="";
		private int m_iBodyBorderWidth=16;
		private System.Drawing.Bitmap m_IconImage = null;
		/// <summary>
		/// When false, RedrawImage skips the bottom border strip, leaving the fill colour along the
		/// bottom edge.
		/// </summary>
		private bool m_bShowBottomBorder=true;
		

		public TabPanelFX()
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
		
		public int BorderWidth
		{
			get {return m_iBorderWidth;}
			set 
			{
				m_iBorderWidth = value;
				Redraw();
			}
		}

		public int FillAlpha
		{
			get {return m_iFillAlpha;}
			set 
			{
				m_iFillAlpha = value;
				Redraw();
			}
		}

		public int BorderAlpha
		{
			get {return m_iBorderAlpha;}
			set 
			{
				m_iBorderAlpha = value;
				Redraw();
			}
		}

		public bool ShowBottomBorder
		{
			get {return m_bShowBottomBorder;}
			set 
			{
				m_bShowBottomBorder = value;
				Redraw();
			}
		}

		public System.Drawing.Color FillColor
		{
			get {return m_clrFillColor;}
			set 
			{
				m_clrFillColor = value;
				Redraw();
			}
		}
		
		public System.Drawing.Color BorderColor
		{
			get {return m_clrBorderColor;}
			set 
			{
				m_clrBorderColor = value;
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

		public int TitleBarHeight
		{
			get {return m_iTitleBarHeight;}
			set 
			{
				m_iTitleBarHeight = value;
				Redraw();
			}
		}
		public string Body
		{
			get {return m_szBody;}
			set 
			{
				m_szBody = value;
				Redraw();
			}
		}
		public int BodyBorderWidth
		{
			get {return m_iBodyBorderWidth;}
			set 
			{
				m_iBodyBorderWidth = value;
				Redraw();
			}
		}
		/// <summary>
		/// The image is painted into the cached bitmap by RedrawImage, and this setter does not
		/// call Redraw. A new icon therefore appears only at the next redraw from another setter or
		/// a resize.
		/// </summary>
		public System.Drawing.Bitmap Icon
		{
			get {return m_IconImage;}
			set 
			{
				m_IconImage = value;
			}
		}
			
		#endregion
		#region designer code

		/// <summary>
		/// Without these handlers the panel would show nothing, since UserPaint and
		/// AllPaintingInWmPaint leave all drawing to the Paint handler.
		/// </summary>
		private void InitializeComponent()
		{
			this.Resize += new System.EventHandler(this.TabPanelFX_Resize);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.TabPanelFX_Paint);

		}
		#endregion

		///////////////////////////////////////////////////////////////////////////////////
		private void TabPanelFX_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Draw(e, this.Width, this.Height);
		}

		
		private void Draw(System.Windows.Forms.PaintEventArgs e, int iWidth, System.Int32 iHeight)
		{
			// Exceptions from creating or copying the bitmap are written to the trace output
			// instead of leaving the paint handler.
			try
			{
				// ignore odd sizes
				if(iWidth <= 0 || iHeight <= 0)
					return;

				// if the image is erased, recreate it
				if(m_bm == null)
				{
					System.Diagnostics.Trace.WriteLine("CreateBitmap");
					// A null bitmap here means no resize has produced one yet, or the last resize
					// was to zero size.
					CreateBitmap();
				}

				// bitmap still null ?
				if(m_bm == null)
					return;

				// draw the image
				Rectangle rc = new Rectangle(0, 0, m_bm.Width, m_bm.Height);
				e.Graphics.DrawImage(m_bm, rc);
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
			}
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
					
				// background
				Color bc = System.Drawing.Color.FromArgb(m_iFillAlpha, m_clrFillColor.R, m_clrFillColor.G, m_clrFillColor.B);
				SolidBrush sbb = new SolidBrush(bc);

				g.FillRectangle(sbb, rc);
				sbb.Dispose();

				//border 
				Color color = System.Drawing.Color.FromArgb(m_iBorderAlpha,m_clrBorderColor.R,m_clrBorderColor.G,m_clrBorderColor.B);
				SolidBrush sb = new SolidBrush(color);
				g.FillRectangle(sb,0,0,this.Width, m_iBorderWidth);
				g.FillRectangle(sb, this.Width - m_iBorderWidth, 0, this.Width - m_iBorderWidth, this.Height);
				if(m_bShowBottomBorder)
				{
					g.FillRectangle(sb, 0, this.Height - m_iBorderWidth, this.Width, this.Height);
				}
				g.FillRectangle(sb, 0, 0, m_iBorderWidth, this.Height);

				double wx = Convert.ToDouble(this.Width);
				wx*=(Convert.ToDouble(m_iTitleBarWidthPCent)/100);
				int left = this.Width - Convert.ToInt32(wx);
				
				// title height
				int iTitleB = m_iTitleBarHeight;
				SizeF rcT = g.MeasureString(m_szTitle, this.Font);
				if(iTitleB < (rcT.Height + 6))
					iTitleB = Convert.ToInt32(rcT.Height) +6;

				// title body left - default thus anchored to the right
				left = this.Width - (Convert.ToInt32(rcT.Width) + iTitleB + Convert.ToInt32(Convert.ToDouble(iTitleB)*.5) + m_iBorderWidth);
				// The tab's left edge leaves room for the text, the tab height, half of it again
				// and one border. With width 352, text 60, tab 20 and border 5, left is 352 - (60
				// + 20 + 10 + 5) - 20 = 257.
				left-=20;
				// title bar path: starts in top right going anticlockwise
				System.Drawing.Point[] pts={
								new Point(left, m_iBorderWidth),
								new Point(this.Width, m_iBorderWidth),
								new Point(this.Width, this.m_iBorderWidth+iTitleB),
								new Point(left+iTitleB, m_iBorderWidth+iTitleB)
										  };
				g.FillPolygon(sb, pts);

				// icon
				if(m_IconImage != null)
				{
					// The icon is drawn at its own size just right of the slant, at x 279 in that
					// example. A 16-pixel icon sits 2 pixels down inside a 20-pixel tab, at y 7.
					g.DrawImage(m_IconImage, left+iTitleB+2, m_iBorderWidth+ ((iTitleB-m_IconImage.Width)/2), m_IconImage.Width, m_IconImage.Height);
				}

				// text
				SolidBrush sbbk = new SolidBrush(bc);
				SolidBrush sbT = new SolidBrush(color);
				System.Drawing.StringFormat format = new System.Drawing.StringFormat();
				format.Alignment = StringAlignment.Center;
				// The format centres only the body text. The title is drawn at a point, in the
				// fill colour, 20 pixels right of the icon's left edge, at x 299 in the example.
				format.LineAlignment = StringAlignment.Center;
							
				// title text
				g.DrawString(m_szTitle, this.Font, sbbk, ((float)left+(float)iTitleB+2)+20, m_iBorderWidth+((iTitleB - Convert.ToInt32(rcT.Height))/2));	
				
				// body text					
				RectangleF rcf = new RectangleF(m_iBorderWidth+m_iBodyBorderWidth, iTitleB+m_iBorderWidth+m_iBodyBorderWidth, this.Width - (m_iBorderWidth+m_iBodyBorderWidth)*2, this.Height - (iTitleB+m_iBorderWidth+m_iBodyBorderWidth)- (m_iBorderWidth+m_iBodyBorderWidth)); 
				// The body box is inset by border plus body border and starts under the tab.
				// Moving it up by 15% of its height lifts the centred text above the middle, for
				// example about 16 pixels for a 106-pixel box.
				float f = rcf.Height*.15f;
				rcf.Offset(0, -f);
				g.DrawString(m_szBody, this.Font, sbT, rcf, format);	
				
				// get rid of the bits
				sbT.Dispose();
				sbbk.Dispose();
				sb.Dispose();

				// make sure it's all there
				g.Flush();
				g.Dispose();

				// This shows the re-rendered bitmap after a Resize, where no setter calls Redraw.
				this.Invalidate();
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		private void TabPanelFX_Resize(object sender, System.EventArgs e)
		{
			CreateBitmap();
		}

		private void CreateBitmap()
		{
			if(m_bm != null)
			{
				// delete the bitmap
				m_bm.Dispose();
				// Clearing the field means a resize to zero size leaves null rather than a
				// disposed bitmap, so Draw's null check retries CreateBitmap on the next paint.
				m_bm = null;
			}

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
			// If RedrawImage returned early because there is no bitmap, this repaint reaches Draw,
			// which creates one.
			this.Invalidate();
		}

	}
}
