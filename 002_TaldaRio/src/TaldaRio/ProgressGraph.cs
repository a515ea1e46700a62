/*
 * A user control that plots timestamped values as a light-green line over a dark-green grid.
 * AddDataPoint stamps each value with the current time and widens the running minimum and maximum.
 * The paint handler scales values between those extremes vertically and maps time horizontally
 * over either the whole history or a trailing window of N minutes. The radio buttons and the
 * numeric box set that window. Every change invalidates the picture box so the graph is redrawn
 * from the stored list.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace TaldaRio
{
	/// <summary>
	/// Summary description for ProgressGraph.
	/// </summary>
	public class ProgressGraph : System.Windows.Forms.UserControl
	{
		public void AddDataPoint(double dValue)
		{
			// The minimum and maximum only ever widen, and the paint handler uses them as the
			// vertical scale.
			if (dValue < m_dMinValue)
				m_dMinValue = dValue;
			if (dValue > m_dMaxValue)
				m_dMaxValue = dValue;
			dataPoints.Add(new TDataPoint(dValue));
			this.pictureBox1.Invalidate();
		}

		public void Clear()
		{
			dataPoints.Clear();
			this.pictureBox1.Invalidate();
		}

		private class TDataPoint
		{
			/// <summary>
			/// Taken from DateTime.Now when the point is created; this is the X coordinate source.
			/// </summary>
			public long m_ticks;
			public double m_dValue;

			public TDataPoint(double dValue)
			{
				m_dValue = dValue;
				m_ticks = DateTime.Now.Ticks;
			}
		}

		private System.Windows.Forms.PictureBox pictureBox1;
		private double m_dMinValue;
		private double m_dMaxValue;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown num_minutes;
		private System.Windows.Forms.RadioButton ShowAll;
		private System.Windows.Forms.RadioButton ShowMinutes;
		private System.Collections.ArrayList dataPoints;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Window length in minutes for the X axis; it starts at 1 to match the numeric box's
		/// initial value and the checked ShowMinutes button.
		/// </summary>
		private int m_nShowMinutes;

		public ProgressGraph()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			dataPoints = new System.Collections.ArrayList();
			// The extremes start inverted so the first added value becomes both the minimum and
			// the maximum.
			m_dMinValue = double.MaxValue;
			m_dMaxValue = double.MinValue;

			m_nShowMinutes = 1; // 0 means show all
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.num_minutes = new System.Windows.Forms.NumericUpDown();
			this.ShowAll = new System.Windows.Forms.RadioButton();
			this.ShowMinutes = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.num_minutes)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(384, 128);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
			// 
			// num_minutes
			// 
			this.num_minutes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.num_minutes.Location = new System.Drawing.Point(168, 130);
			this.num_minutes.Maximum = new decimal(new int[] {
															 1000,
															 0,
															 0,
															 0});
			this.num_minutes.Minimum = new decimal(new int[] {
															 1,
															 0,
															 0,
															 0});
			this.num_minutes.Name = "num_minutes";
			this.num_minutes.Size = new System.Drawing.Size(48, 20);
			this.num_minutes.TabIndex = 1;
			this.num_minutes.Value = new decimal(new int[] {
															   1,
															   0,
															   0,
															   0});
			this.num_minutes.ValueChanged += new System.EventHandler(this.num_minutes_ValueChanged);
			// 
			// ShowAll
			// 
			this.ShowAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.ShowAll.Location = new System.Drawing.Point(0, 128);
			this.ShowAll.Name = "ShowAll";
			this.ShowAll.Size = new System.Drawing.Size(128, 24);
			this.ShowAll.TabIndex = 2;
			this.ShowAll.Text = "Show Entire History";
			this.ShowAll.CheckedChanged += new System.EventHandler(this.ShowAll_CheckedChanged);
			// 
			// ShowMinutes
			// 
			this.ShowMinutes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.ShowMinutes.Checked = true;
			this.ShowMinutes.Location = new System.Drawing.Point(120, 128);
			this.ShowMinutes.Name = "ShowMinutes";
			this.ShowMinutes.Size = new System.Drawing.Size(56, 24);
			this.ShowMinutes.TabIndex = 3;
			this.ShowMinutes.TabStop = true;
			this.ShowMinutes.Text = "Show";
			this.ShowMinutes.CheckedChanged += new System.EventHandler(this.ShowMinutes_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.Location = new System.Drawing.Point(216, 132);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "minutes";
			// 
			// ProgressGraph
			// 
			this.Controls.Add(this.num_minutes);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ShowMinutes);
			this.Controls.Add(this.ShowAll);
			this.Controls.Add(this.pictureBox1);
			this.Name = "ProgressGraph";
			this.Size = new System.Drawing.Size(384, 150);
			this.SizeChanged += new System.EventHandler(this.ProgressGraph_SizeChanged);
			((System.ComponentModel.ISupportInitialize)(this.num_minutes)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Rounds v to a step derived from v/100. Example: for v=1234, max=12.34 and bestfit=24.68.
		/// The order goes 1→10→100, then halves 50→25→12.5. The result is 12.5*floor(98.72+0.5) =
		/// 1237.5.
		/// </summary>
		public double SmartRound(double v)
		{
			// normalize the number of lines suggested so we aren't
			// overcrowded (a maximum of 100 currently)
			double max = v / 100.0;

			double order = 1;	// the order we are working with (1, 10, 100, 1000, 0.1, 0.01, 0.001, etc)
			double bestfit;		// multiply order by factor to reach max

			bestfit = max * 2;

			// These two loops leave order at the smallest power of ten that is at least max.
			while (order>max)
				order/=10;

			// and make the order bigger
			while (order<max)
				order*=10;

			// Halving brings order to at most twice max, so the step lies between max and 2*max.
			while (order>bestfit)
				order/=2;

			// round to order
			v = order * (Math.Floor(v / order + 0.5));
			return v;
		}

		private void pictureBox1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Grid lines are drawn every 12 pixels both ways over a black background.
			e.Graphics.FillRectangle(Brushes.Black, 0, 0, pictureBox1.ClientSize.Width, pictureBox1.ClientSize.Height);

			Pen darkGreenPen = new Pen(Color.DarkGreen, 1.0f);
			using (darkGreenPen)
			{
				for (int x = 0; x < pictureBox1.ClientSize.Width; x += 12)
				{
					e.Graphics.DrawLine(darkGreenPen, x, 0, x, pictureBox1.ClientSize.Height);
				}
				for (int y = 0; y < pictureBox1.ClientSize.Height; y += 12)
				{
					e.Graphics.DrawLine(darkGreenPen, 0, y, pictureBox1.ClientSize.Width, y);
				}
			}

			// At least two points are needed to draw a segment.
			if (dataPoints.Count > 1)
			{
				double min = m_dMinValue;
				double max = m_dMaxValue;
				double delta = max - min;
				long ticksLast = ((TDataPoint)(dataPoints[dataPoints.Count-1])).m_ticks;
				long ticksStart;
				long ticksDelta;
				if (m_nShowMinutes == 0)
				{
					// "show all" selected.
					ticksStart = ((TDataPoint)(dataPoints[0])).m_ticks;
					ticksDelta = ticksLast - ticksStart;
				}
				else
				{
					// The window ends at the newest point. For example, 1 minute is
					// TimeSpan.TicksPerMinute (600,000,000) ticks, and older points get negative X
					// and fall off the left edge.
					ticksDelta = m_nShowMinutes * TimeSpan.TicksPerMinute;
					ticksStart = ticksLast - ticksDelta;
				}
				// This guards both divisions below, so a flat series or points sharing one tick
				// draw nothing.
				if (delta > 0 && ticksDelta > 0)
				{
					Pen bpen = new Pen(Color.LightGreen, 1.0f);
					using (bpen)
					{
						Point lastPoint = new Point();
						Point tempPoint = new Point();
						for (int i = 0; i < dataPoints.Count; i++)
						{
							double dataPoint = ((TDataPoint)(dataPoints[i])).m_dValue;
							// With height 100, min 0 and max 10, value 10 maps to (int)(-0.5)=0
							// (top) and value 0 maps to (int)99.5=99 (bottom row).
							tempPoint.Y = (int)(pictureBox1.ClientSize.Height - 1 - (dataPoint - min) * pictureBox1.ClientSize.Height  / delta +  0.5);
							// The product is done in long before dividing by ticksDelta, then cast
							// to int pixels.
							tempPoint.X = (int)((((TDataPoint)(dataPoints[i])).m_ticks - ticksStart) * pictureBox1.ClientSize.Width / ticksDelta +  0.5);
							if (i > 0)
								e.Graphics.DrawLine(bpen, lastPoint, tempPoint);
							lastPoint = tempPoint;
						}
					}
				}
			}
		}

		private void ShowMinutes_CheckedChanged(object sender, System.EventArgs e)
		{
			this.num_minutes.Enabled = true;
			// The window is re-read from the box when minute mode is selected, since Show All had
			// set it to 0.
			m_nShowMinutes = (int)this.num_minutes.Value;
			this.pictureBox1.Invalidate();
		}

		private void ShowAll_CheckedChanged(object sender, System.EventArgs e)
		{
			this.num_minutes.Enabled = false;
			m_nShowMinutes = 0;
			this.pictureBox1.Invalidate();
		}

		private void num_minutes_ValueChanged(object sender, System.EventArgs e)
		{
			m_nShowMinutes = (int)this.num_minutes.Value;
			this.pictureBox1.Invalidate();

		}

		private void ProgressGraph_SizeChanged(object sender, System.EventArgs e)
		{
			// Scaling depends on the picture box client size, so a resize needs a full redraw.
			this.pictureBox1.Invalidate();
		}
	}
}
