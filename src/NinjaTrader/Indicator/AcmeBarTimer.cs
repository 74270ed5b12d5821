using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Design;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Indicator that displays a bar countdown timer
	/// </summary>
	[Description("")]
	public sealed class AcmeBarTimer : Indicator
	{
		private bool showMetrics = true;
		private bool showWatermark;
		private int watermarkOpacity = 16;
		private int watermarkSize = 10;
		/// <summary>
		/// Starts at -1 so the first market data event always counts as a new bar and resets the
		/// volume counter.
		/// </summary>
		private int lastBar = -1;
		private long barVolume;
		private System.Drawing.Color ethBackColor
			= System.Drawing.Color.FromArgb(32, 96, 96, 96);
		private TextPosition textPosition = TextPosition.BottomRight;
		private SolidBrush watermarkBrush;
		private System.Drawing.Color watermarkColor = System.Drawing.Color.White;

		/// <summary>
		/// Initialize this indicator.
		/// </summary>
		protected override void Initialize()
		{
			// The brush is built once from the opacity and colour held at this point; setting
			// those properties later only changes the fields.
			this.watermarkBrush
				= new SolidBrush(AcmeColor.Create(
					this.watermarkOpacity, this.watermarkColor));

			base.ChartOnly = true;
			base.Overlay = true;
			// False makes OnBarUpdate run on every tick, which keeps the timer text live and gives
			// FirstTickOfBar a meaning.
			base.CalculateOnBarClose = false;
			base.PriceTypeSupported = false;
			base.BarsRequired = 0;
			base.ZOrder = -1;
		}

		protected override void OnTermination()
		{
			if(this.watermarkBrush != null)
			{
				this.watermarkBrush.Dispose();
				// Cleared after disposal so a repeated termination skips the dispose.
				this.watermarkBrush = null;
			}

			base.OnTermination();
		}

		/// <summary>
		/// Count the number of volume ticks in the bar for display
		/// in the bar metrics
		/// </summary>
		protected override void OnMarketData(MarketDataEventArgs e)
		{
			// watch for bar transitions and reset our counter if there's a new bar
			if(this.lastBar != this.CurrentBar)
			{
				this.lastBar = this.CurrentBar;
				// Volume is only counted for the bar that is current when the data arrives, so it
				// starts again at zero on each new bar.
				this.barVolume = 0;
			}

			// count the volume for this data
			if(e.MarketDataType == MarketDataType.Last)
				this.barVolume += e.Volume;
		}

		/// <summary>
		/// Updates the bars
		/// </summary>
		protected override void OnBarUpdate()
		{
			// The text is redrawn on every update so the countdown follows each tick.
			if(this.showMetrics)
			{
				// show or hide the timer
				DrawTextFixed("timerMessage", FormatMessage(), this.textPosition);
			}

			// color outside trading hours if it's the first tick of the bar
			if(FirstTickOfBar
			&& !Instrument.MasterInstrument.Session.InSession(
				Time[0], Bars.Period, true, Bars.BarsType))
				BackColor = this.ethBackColor;
		}

		private string FormatMessage()
		{
			string msg = string.Empty;

			// Historical bars have no live clock or live volume to count down against.
			if(Historical || CurrentBar < 1)
				return "Timer Off (Historical)";

			// Period types not listed here leave the message empty.
			switch(this.Bars.Period.Id)
			{
			case NinjaTrader.Data.PeriodType.Minute:
			case NinjaTrader.Data.PeriodType.Second:
				// get the bar open based off the time of the last tick
				// and the duration of the bar
				TimeSpan remaining
					= Bars.Get(Bars.Count-1).Time.Subtract(this.HowSoonIsNow());
				// The last bar's time stamp is its closing time, so the difference is the time
				// left. For example, a bar stamped 10:05:00 with now at 10:03:20 shows 01m 40s.
				// Whole minutes are shown, so an hour or more counts as minutes, e.g. 107m 08s.
				msg = string.Format("Remaining: {0:00}m {1:00}s - {2:H:mm tt}",
					System.Math.Abs((int)remaining.TotalMinutes),
					System.Math.Abs(remaining.Seconds),
					Time[0]);
				break;
			case NinjaTrader.Data.PeriodType.Volume:
				// Remaining volume is the bar size minus the Last volume counted so far, e.g. a
				// 1000 volume bar with 640 traded shows 360.
				msg = string.Format("Remaining: {0} - {1:H:mm tt}",
					Bars.Period.Value - barVolume, Time[0]);
				break;
			case NinjaTrader.Data.PeriodType.Tick:
				// A 500 tick bar with 123 ticks so far shows 377.
				msg = string.Format("Remaining: {0} - {1:H:mm tt}",
					Bars.Period.Value - Bars.TickCount, Time[0]);
				break;
			}
				
			return msg;
		}

		/// <summary>
		/// Get a date / time appropriate for the current connection, usually local or exchange
		/// </summary>
		public DateTime HowSoonIsNow()
		{
			// Kinetick connections use the connection's clock; all other providers use the local
			// machine clock.
			if (Bars.MarketData.Connection.Options.Provider != Provider.Kinetick)
				return DateTime.Now;

			return Bars.MarketData.Connection.Now;
		}

		/// <summary>
		/// Handles plotting the instrument watermark, if enabled
		/// </summary>
		public override void Plot(System.Drawing.Graphics graphics,
			System.Drawing.Rectangle bounds, double min, double max)
		{
			// base class implementation must be called
			base.Plot(graphics, bounds, min, max);

			if(this.showWatermark)
			{
				// The current modes are kept so they can be put back.
				System.Drawing.Drawing2D.SmoothingMode oldMode = graphics.SmoothingMode;
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				System.Drawing.Text.TextRenderingHint oldTextHint
					= graphics.TextRenderingHint;
				graphics.TextRenderingHint
					= System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

				try
				{
					// size the font as a percent of the chart height
					using(System.Drawing.Font font
						= new System.Drawing.Font(
							this.ChartControl.Font.Name,
							bounds.Height * (this.watermarkSize / 100f),
						System.Drawing.FontStyle.Regular,
						System.Drawing.GraphicsUnit.Pixel))
					{
						// The font height is a percent of the chart height, e.g. 400 pixels at
						// size 10 gives 40 pixels. The measured size is halved to centre the text
						// in the bounds.
						SizeF textSize = graphics.MeasureString(Instrument.FullName, font);

						// draw the watermark
						graphics.DrawString(Instrument.FullName, font, this.watermarkBrush,
							bounds.Left + (bounds.Width/2) - (textSize.Width / 2),
							bounds.Top + (bounds.Height/2) - (textSize.Height / 2));
					}
				}
				catch(System.Exception)
				{
				}
				finally
				{
					// reset the graphics properties, whether or
					// not an exception was thrown while drawing
					graphics.SmoothingMode = oldMode;
					graphics.TextRenderingHint = oldTextHint;
				}
			}
		}

		/// <summary>
		/// The color of the instrument watermark, if shown
		/// </summary>
		[Category("Parameters")]
		[Gui.Design.DisplayName("0. Color - Instrument Watermark")]
		[Description("The color of the instrument watermark, if shown")]
		public System.Drawing.Color WatermarkColor
		{
			get { return this.watermarkColor; }
			set { this.watermarkColor = value; }
		}
		
		[Browsable(false)]
		public string WatermarkColorSerialize
		{
			// Hidden string form of the colour so it can be saved with the chart, since a Color
			// does not serialize to XML directly.
			get { return SerializableColor.ToString(this.watermarkColor); }
			set { this.watermarkColor = SerializableColor.FromString(value); }
		}

		/// <summary>
		/// The color of the ETH background shading.
		/// </summary>
		[Description("The color of the ETH background shading.")]
		[Gui.Design.DisplayName("0. Color - ETH Background")]
		[Category("Parameters")]
		public System.Drawing.Color ETHBackground
		{
			get { return this.ethBackColor; }
			set { this.ethBackColor = value;	}
		}
		
		[Browsable(false)]
		public string ETHBackgroundSerialize
		{
			get { return SerializableColor.ToString(this.ethBackColor); }
			set { this.ethBackColor = SerializableColor.FromString(value); }
		}

		/// <summary>
		/// The opacity of the instrument watermark. Valid value range is 0 to 255.
		/// </summary>
		[Gui.Design.DisplayName("1. Opacity - Instrument Watermark")]
		[Category("Parameters")]
		[Description("The opacity of the instrument watermark. Valid value range is 0 to 255.")]
		public int WatermarkOpacity
		{
			get { return this.watermarkOpacity; }
			set
			{
				// Clamped to the alpha range, e.g. 300 becomes 255 and -5 becomes 0.
				this.watermarkOpacity
					= System.Math.Max(0, System.Math.Min(255, value));
			}
		}

		/// <summary>
		/// The corner of the chart in which to display the bar metrics.
		/// </summary>
		[Description("The corner of the chart in which to display the bar metrics.")]
		[Category("Parameters")]
		[Gui.Design.DisplayName("2. Show - Metrics Position")]
		public TextPosition TextPosition
		{
			get { return textPosition; }
			set { textPosition = value; }
		}

		/// <summary>
		/// Set to true to show the bar metrics, false to hide. Only shown on minute,
		/// tick or volume bar styles regardless of value.
		/// </summary>
		[Gui.Design.DisplayName("2. Show - Metrics")]
		[Description("Set to true to show the bar metrics, false to hide. Only shown on minute, tick or volume bar styles regardless of value.")]
		[Category("Parameters")]
		public bool ShowMetrics
		{
			get { return this.showMetrics; }
			set { this.showMetrics = value; }
		}

		/// <summary>
		/// Set to true to show the instrument watermark, false to hide.
		/// </summary>
		[Description("Set to true to show the instrument watermark, false to hide.")]
		[Category("Parameters")]
		[Gui.Design.DisplayName("3. Instrument Watermark - Show")]
		public bool ShowWatermark
		{
			get { return this.showWatermark; }
			set { this.showWatermark = value; }
		}

		/// <summary>
		/// The size of the instrument watermark from as a percent of screen width.
		/// Valid value range is 1 to 100.
		/// </summary>
		[Description("The size of the instrument watermark from as a percent of screen width. Valid value range is 1 to 100.")]
		[Category("Parameters")]
		[Gui.Design.DisplayName("3. Instrument Watermark - Size")]
		public int WatermarkSize
		{
			get { return this.watermarkSize; }
			set
			{
				// Clamped to 1..100 so the font height is never zero.
				this.watermarkSize = System.Math.Max(1,
					System.Math.Min(100, value));
			}
		}

		/// <summary>
		/// The version of this indicator or study.
		/// </summary>
		[XmlIgnore]
		[Category("Acme Market Analytics")]
		[Description("The version of this indicator or study.")]
		public string Version
		{
			// Shows the type name with the version of the assembly that contains it.
			get { return AcmeVersion.ForType(this.GetType()); }
		}
	}
}
