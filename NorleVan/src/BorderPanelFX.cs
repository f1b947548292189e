/*
 * Draws a bordered, filled panel with a slanted title tab at the top right, centred body text, a
 * link label docked at the bottom and a small icon picture box. All painting goes into a cached
 * 32-bit bitmap. Resize calls CreateBitmap, which allocates the bitmap at the control's size and
 * has RedrawImage render into it, and Paint only copies that bitmap to the screen. Each setter
 * that changes drawn content stores its field and calls Redraw, which re-renders the bitmap and
 * invalidates the control. Clicks on the link label are passed on as m_eventLinkClicked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorleVan
{
	public delegate void LinkClickedEventHandler(object sender, EventArgs e);

	public class BorderPanelFX : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Raised from the link label's LinkClicked handler with this control as sender and empty
		/// EventArgs; nothing is raised when there are no subscribers.
		/// </summary>
		public event LinkClickedEventHandler m_eventLinkClicked;

		private int m_iBorderWidth = 5;
		private System.ComponentModel.Container components = null;
		private System.Drawing.Color m_clrBorderColor = Color.Black;
		private System.Drawing.Bitmap m_bm;
		/// <summary>
		/// This value and m_iFillAlpha go straight into Color.FromArgb, so they must stay within 0
		/// to 255. Outside that range the call throws, RedrawImage's catch prints the exception,
		/// and the bitmap is left partly drawn.
		/// </summary>
		private int m_iBorderAlpha=200;
		private System.Drawing.Color m_clrFillColor = Color.LemonChiffon;
		private int m_iFillAlpha=255;
		private int m_iTitleBarHeight = 20;
		private int m_iTitleBarWidthPCent = 75;
		private string m_szTitle="LANBak 3.1";
		private string m_szBody="";
		private int m_iBodyBorderWidth=16;
		private System.Windows.Forms.LinkLabel linkLabel;
		private System.Windows.Forms.PictureBox pictureBoxIcon;

		public BorderPanelFX()
		{

			// UserPaint with AllPaintingInWmPaint leaves all drawing to the Paint handler, and
			// DoubleBuffer composes it off screen so copying the cached bitmap does not flicker.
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
		public string LinkText
		{
			get {return linkLabel.Text;}
			set 
			{
				linkLabel.Text = value;
				Redraw();
			}
		}
		public System.Drawing.Color LinkColor
		{
			get {return linkLabel.LinkColor;}
			set 
			{
				linkLabel.LinkColor = value;
				Redraw();
			}
		}
		public System.Drawing.Color ActiveLinkColor
		{
			get {return linkLabel.ActiveLinkColor;}
			set 
			{
				linkLabel.ActiveLinkColor = value;
				Redraw();
			}
		}
		/// <summary>
		/// Visibility and the icon image belong to child controls that paint themselves, so these
		/// setters need no Redraw.
		/// </summary>
		public bool LinkVisible
		{
			get {return linkLabel.Visible;}
			set 
			{
				linkLabel.Visible = value;
			}
		}
		public System.Drawing.Image Icon
		{
			get {return pictureBoxIcon.Image;}
			set 
			{
				pictureBoxIcon.Image = value;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BorderPanelFX));
			this.linkLabel = new System.Windows.Forms.LinkLabel();
			this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// linkLabel
			// 
			this.linkLabel.BackColor = System.Drawing.Color.Transparent;
			this.linkLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.linkLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.linkLabel.LinkColor = System.Drawing.Color.DimGray;
			this.linkLabel.Location = new System.Drawing.Point(0, 144);
			this.linkLabel.Name = "linkLabel";
			this.linkLabel.Size = new System.Drawing.Size(342, 24);
			this.linkLabel.TabIndex = 0;
			this.linkLabel.TabStop = true;
			this.linkLabel.Text = "Link...";
			this.linkLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.linkLabel.Visible = false;
			this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
			// 
			// pictureBoxIcon
			// 
			this.pictureBoxIcon.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxIcon.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxIcon.Image")));
			this.pictureBoxIcon.Location = new System.Drawing.Point(171, 3);
			this.pictureBoxIcon.Name = "pictureBoxIcon";
			this.pictureBoxIcon.Size = new System.Drawing.Size(16, 16);
			this.pictureBoxIcon.TabIndex = 1;
			this.pictureBoxIcon.TabStop = false;
			// 
			// BorderPanelFX
			// 
			this.Controls.Add(this.pictureBoxIcon);
			this.Controls.Add(this.linkLabel);
			this.DockPadding.Right = 10;
			this.Name = "BorderPanelFX";
			this.Size = new System.Drawing.Size(352, 168);
			this.Resize += new System.EventHandler(this.BorderPanelFX_Resize);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.BorderPanelFX_Paint);
			this.ResumeLayout(false);

		}
		#endregion

		///////////////////////////////////////////////////////////////////////////////////
		private void BorderPanelFX_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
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
					
						// background
						Color bc = System.Drawing.Color.FromArgb(m_iFillAlpha, m_clrFillColor.R, m_clrFillColor.G, m_clrFillColor.B);
						SolidBrush sbb = new SolidBrush(bc);

						g.FillRectangle(sbb, rc);
						sbb.Dispose();

						//border 
						Color color = System.Drawing.Color.FromArgb(m_iBorderAlpha,m_clrBorderColor.R,m_clrBorderColor.G,m_clrBorderColor.B);
						SolidBrush sb = new SolidBrush(color);
						// The four strips are the top, right, bottom and left edges, each
						// m_iBorderWidth wide, drawn with the semi-transparent border brush over
						// the fill.
						g.FillRectangle(sb,0,0,this.Width, m_iBorderWidth);
						g.FillRectangle(sb, this.Width - m_iBorderWidth, 0, this.Width - m_iBorderWidth, this.Height);
						g.FillRectangle(sb, 0, this.Height - m_iBorderWidth, this.Width, this.Height);
						g.FillRectangle(sb, 0, 0, m_iBorderWidth, this.Height);

						double wx = Convert.ToDouble(this.Width);
						wx*=(Convert.ToDouble(m_iTitleBarWidthPCent)/100);
						int left = this.Width - Convert.ToInt32(wx);
						
						// title height
						int iTitleB = m_iTitleBarHeight;
						SizeF rcT = g.MeasureString(m_szTitle, this.Font);
						// Example: a title measuring 13 pixels high needs 19, so the default 20
						// stays; an 18-pixel font raises the tab to 24.
						if(iTitleB < (rcT.Height + 6))
							iTitleB = Convert.ToInt32(rcT.Height) +6;

						// title body left - default thus anchored to the right
						left = this.Width - (Convert.ToInt32(rcT.Width) + iTitleB + m_iBorderWidth*3);
						// The left edge leaves room for the text, the slant and three borders.
						// With width 352, text width 60, tab height 20 and border 5, left is 352 -
						// (60 + 20 + 15) - 20 = 257, giving a polygon from (257,5) to (352,5),
						// (352,25) and (277,25).
						left-=20;
						// title bar path: starts in top right going anticlockwise
						System.Drawing.Point[] pts={
													   new Point(left, m_iBorderWidth),
													   new Point(this.Width, m_iBorderWidth),
													   new Point(this.Width, this.m_iBorderWidth+iTitleB),
													   new Point(left+iTitleB, m_iBorderWidth+iTitleB)
												   };
						// The icon sits just right of the slant, at x 279 in that example, centred
						// vertically in the tab and raised by 2 pixels.
						pictureBoxIcon.Left = left+iTitleB+2;
						pictureBoxIcon.Top = m_iBorderWidth+((iTitleB-pictureBoxIcon.Height)/2)-2;
						g.FillPolygon(sb, pts);

						// text
						SolidBrush sbbk = new SolidBrush(bc);
						// The title uses the fill colour so it reads as cut out of the
						// border-coloured tab, drawn 46 pixels right of the tab's left edge; the
						// body uses the border colour.
						SolidBrush sbT = new SolidBrush(color);
						System.Drawing.StringFormat format = new System.Drawing.StringFormat();
						format.Alignment = StringAlignment.Center;
						format.LineAlignment = StringAlignment.Center;
							
						// title text
						g.DrawString(m_szTitle, this.Font, sbbk, left+46, m_iBorderWidth+((iTitleB - Convert.ToInt32(rcT.Height))/2));	

						// body text					
						RectangleF rcf = new RectangleF(m_iBorderWidth+m_iBodyBorderWidth, iTitleB+m_iBorderWidth+m_iBodyBorderWidth, this.Width - (m_iBorderWidth+m_iBodyBorderWidth)*2, this.Height - (iTitleB+m_iBorderWidth+m_iBodyBorderWidth)- (m_iBorderWidth+m_iBodyBorderWidth)); 
						// The body box is inset by border plus body border on every side and
						// starts below the tab; with the defaults on a 352 by 168 control it is
						// 310 by 106 at (21, 41). Moving it up by 15% of its height, about 16
						// pixels, lifts the centred text above the middle.
						float f = rcf.Height*.15f;
						rcf.Offset(0, -f);
						g.DrawString(m_szBody, this.Font, sbT, rcf, format);	
				
						sbT.Dispose();
						sbbk.Dispose();
						sb.Dispose();

						// make sure it's all there
						g.Flush();
						g.Dispose();

					
					// This makes the new bitmap reach the screen after a Resize, where no setter
					// calls Redraw.
					this.Invalidate();
				}
				catch(Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}
		}

		private void BorderPanelFX_Resize(object sender, System.EventArgs e)
		{
			CreateBitmap();
		}

		private void CreateBitmap()
		{
			if(m_bm != null)
				m_bm.Dispose();

			// A zero width or height cannot hold a Bitmap, so nothing is allocated or rendered
			// until the control has an area.
			if(this.Size.Width > 0 && this.Size.Height > 0)
			{
				// create the bitmap - use 32 bit, to avoid a drat line artifact on bitblt
				m_bm = new Bitmap(this.Size.Width, this.Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				RedrawImage();
			}
		}

		private void Redraw()
		{
			// The extra Invalidate covers the case where RedrawImage returns early with no bitmap:
			// the resulting Paint reaches Draw, which creates the bitmap then.
			RedrawImage();
			this.Invalidate();
		}

		private void linkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if(m_eventLinkClicked != null)
				m_eventLinkClicked(this, new System.EventArgs());
		}
	}
}
