/*
 * Draws horizontal lines on a price chart at the price a one-minute bar had at a chosen time of
 * day, with one line per date, each reaching right until a later bar trades through its price.
 * Startup adds a one-minute series and builds two lookup maps plus the drawing objects. Updates on
 * that series either record an anchor bar or remove any lines whose price the bar spanned.
 * Plotting draws whatever is left. Both maps share the same Target objects, so a line counts as
 * covered only once it has been removed from both.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using VendorLicense;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Design;
using DisplayNameAttribute = NinjaTrader.Gui.Design.DisplayNameAttribute;
#endregion

namespace NinjaTrader.Indicator {
	#region Enums and Types

	[Description("")]
	public sealed class AcmeTimePriceLine : Indicator {

		#region Locals

		/// <summary>
		/// Only the time-of-day part is compared against bars. The default, DateTime.MinValue, has
		/// a time of day of zero, so until TargetTime is set it matches bars stamped at midnight.
		/// </summary>
		private DateTime targetTime = DateTime.MinValue;
		private bool coverNakedPricesInSessionOnly = true, coverNakedPrices = true, ignoreRightMargin = true;
		private ATPLPriceValue priceValue = ATPLPriceValue.Close;
		private string tag = String.Empty;
		private ATPLLabelStyle labelStyle = ATPLLabelStyle.PriceDate;
		private int lineOpacity = 255, lineWidth = 1, dotWidth = 3;
		private float fontSize = 8;
		private Color nakedTargetColor = Color.DodgerBlue, nakedTargetLabelColor = Color.White;
		private DashStyle lineStyle = DashStyle.Solid;
		private Session session = null;
		private Pen nakedTargetPen = null;
		private SolidBrush labelBrush = null;
		private Font labelFont = null;
		private StringFormat centerFormat = null;
		/// <summary>
		/// Keys are year * 1000 + day-of-year. Day-of-year never exceeds 366, so each date gets its
		/// own key, and a second anchor on the same date is never recorded.
		/// </summary>
		private Dictionary<Int32 /*year and day-of-year*/, Target> nakedTargetsDate = null;
		/// <summary>
		/// Exact double keys are used; CheckNakedness rounds its probes to the tick grid so they
		/// can match. When two dates share a price, only the later Target is kept here, while the
		/// earlier one stays in the date map.
		/// </summary>
		private Dictionary<Double /*price*/, Target> nakedTargetsPrice = null;
		/// <summary>
		/// Filled through ref by L2Cache.Try in OnStartUp. While it is zero, OnBarUpdate and Plot
		/// return at once.
		/// </summary>
		protected long refID;

		#endregion

		#region Initialize

		/// <summary>
		/// The added minute series becomes index 1, which is BarsInProgress 1 and BarsArray[1]. The
		/// chart's primary series does no work here. Overlay puts the lines on the price panel.
		/// </summary>
		protected override void Initialize() {
			Add(Instrument.FullName, PeriodType.Minute, 1);
			// Created here rather than in OnStartUp, and disposed in OnTermination together with
			// the objects built at startup.
			centerFormat = new StringFormat();
			centerFormat.Alignment = StringAlignment.Center;
			centerFormat.LineAlignment = StringAlignment.Center;
			centerFormat.Trimming = StringTrimming.None;
			centerFormat.FormatFlags = StringFormatFlags.NoWrap;
			Overlay = true;
			BarsRequired = 0;
			CalculateOnBarClose = true;
		}

		#endregion

		#region OnStartUp

		protected override void OnStartUp() {
			L2Cache.Try(this, 2, ref refID);
			// The maps are rebuilt on every startup, so lines from an earlier run are dropped and
			// rebuilt from history.
			nakedTargetsDate = new Dictionary<Int32, Target>();
			nakedTargetsPrice = new Dictionary<Double, Target>();
			// The pen captures color, opacity, width and dash style once, so changes to those
			// properties show only after the next startup.
			nakedTargetPen = new Pen(AcmeColor.Create(lineOpacity, nakedTargetColor), lineWidth);
			nakedTargetPen.DashStyle = lineStyle;
			labelBrush = new SolidBrush(nakedTargetLabelColor);
			// GraphicsUnit.Pixel makes FontSize a pixel height, and the font family comes from the
			// chart.
			labelFont = new Font(ChartControl.Font.FontFamily, fontSize, FontStyle.Regular, GraphicsUnit.Pixel);
			session = Instrument.MasterInstrument.Session;
			CalculateOnBarClose = true;
		}

		#endregion

		#region OnTermination

		/// <summary>
		/// The null checks cover the case where OnStartUp never ran and those objects were never
		/// created.
		/// </summary>
		protected override void OnTermination() {
			if (labelFont != null) labelFont.Dispose();
			if (nakedTargetPen != null) nakedTargetPen.Dispose();
			if (labelBrush != null) labelBrush.Dispose();
			if (centerFormat != null) centerFormat.Dispose();
		}

		#endregion

		#region OnBarUpdate

		protected override void OnBarUpdate() {
			if (refID == 0 || CurrentBars[BarsInProgress] < BarsRequired) return; // exit if not licensed or not enough bars
			// Only minute bars anchor or cover lines, whatever the chart's own bar period is.
			if (BarsInProgress == 1) // 1-minute series
			{
				Target target = null;
				Int32 key;
				Double price;
				// Every bar but the anchor bar is checked for coverage, and no day covers its own
				// line. Keys hold the year and the day-of-year, so each date has its own.
				if (!nakedTargetsDate.ContainsKey(key = Time[0].Year * 1000 + Time[0].DayOfYear)) {
					// Example: TargetTime "7:45 PM" parses to 19:45, so the first bar of a date
					// stamped 19:45 becomes that date's anchor.
					if (Time[0].TimeOfDay == targetTime.TimeOfDay) {
						price = Close[0];
						switch (priceValue) {
							case ATPLPriceValue.Close:
								price = Close[0];
								break;
							case ATPLPriceValue.High:
								price = High[0];
								break;
							case ATPLPriceValue.Low:
								price = Low[0];
								break;
							case ATPLPriceValue.Open:
								price = Open[0];
								break;
						}
						// The date key is stored in the Target so that covering by price can also
						// remove the line's date entry.
						nakedTargetsDate.Add(key, target = new Target(Time[0], key, price));
						if (!nakedTargetsPrice.ContainsKey(price)) nakedTargetsPrice.Add(price, target);
						else nakedTargetsPrice[price] = target; // only keep the youngest
						return;
					}
				}
				// The bar's own date key is passed so its own line is skipped.
				if (coverNakedPrices) CheckNakedness(Time[0], High[0], Low[0], key);
			}
		}

		#endregion

		#region CheckNakedness

		private void CheckNakedness(DateTime ts, Double h, Double l, Int32 key) {
			// With the session-only flag set, bars outside the instrument's session never cover
			// anything.
			if (coverNakedPricesInSessionOnly && !session.InSession(ts, BarsArray[1].Period, true)) return;
			Target target = null;
			// Walks every tick from low to high, rounding each step to the tick grid so the keys
			// match stored prices exactly, and covers every line it meets but the day's own.
			// Example: low 100.00, high 100.50, tick 0.25 tests 100.00, 100.25 and 100.50.
			for (double b = l; b <= h; b = Instrument.MasterInstrument.Round2TickSize(b + TickSize)) {
				// A missing price, or a line belonging to the bar's own date, is passed over.
				if (!nakedTargetsPrice.TryGetValue(b, out target) || target.Key == key) continue;
				// The line is removed from both maps, so Plot, which walks the date map, stops
				// drawing it.
				nakedTargetsPrice.Remove(target.Price);
				nakedTargetsDate.Remove(target.Key);
			}
		}

		#endregion

		#region Plot

		public override void Plot(Graphics graphics, Rectangle bounds, Double min, Double max) {
			if (refID == 0) return; // if not licensed, exit
			// The graphics settings are saved here and restored in the finally block, so the
			// chart's other drawing is not affected even if a label throws.
			SmoothingMode sm = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			TextRenderingHint trh = graphics.TextRenderingHint;
			graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			try {
				foreach (Target target in nakedTargetsDate.Values) {
					Single x = ChartControl.GetXByTime(target.AnchorBarTime), y = ChartControl.GetYByValue(this, target.Price);
					// Lines whose anchor lies right of the visible area are skipped.
					if (x > bounds.Right) continue;
					// With IgnoreRightMargin false, the line and label stop BarMarginRight pixels
					// short of the panel edge.
					Single right = bounds.Right - (ignoreRightMargin ? 0 : ChartControl.BarMarginRight);
					graphics.DrawLine(nakedTargetPen, x, y, right, y);
					if (dotWidth > 0) {
						labelBrush.Color = nakedTargetPen.Color;
						// This centers the dot on the anchor point. Example: dotWidth 3 gives dw
						// 1.5, so the ellipse spans from x-1.5 to x+1.5.
						Single dw = dotWidth / 2.0f;
						graphics.FillEllipse(labelBrush, x - dw, y - dw, dotWidth, dotWidth);
					}
					if (labelStyle == ATPLLabelStyle.None) continue;
					String label = Instrument.MasterInstrument.FormatPrice(target.Price);
					// The label is the formatted price, then the date or the full date-time, then
					// the tag, all joined by " · ".
					if (labelStyle == ATPLLabelStyle.PriceDate) label += " · " + target.AnchorBarTime.ToShortDateString();
					else if (labelStyle == ATPLLabelStyle.PriceDateTime) label += " · " + target.AnchorBarTime.ToString();
					if (!String.IsNullOrEmpty(tag)) label += " · " + tag;
					SizeF size = graphics.MeasureString(label, labelFont);
					// This adds 10% padding and truncates to whole pixels. Example: a measured
					// width of 80.4 gives 88.
					Single width = (Int32)(size.Width * 1.1f), height = (Int32)(size.Height * 1.1f);
					// The box's right edge sits one line width inside the line's end, centered
					// vertically on the line.
					RectangleF rect = new RectangleF(right - width - lineWidth, y - height/2, width, height);
					PointF[] points = new PointF[] { new PointF(rect.X, rect.Y), new PointF(rect.X + rect.Width, rect.Y),
						new PointF(rect.X + rect.Width, rect.Y + rect.Height), new PointF(rect.X, rect.Y + rect.Height),
						new PointF(rect.X - 3, rect.Y + rect.Height / 2) };
					// Filling with the chart background hides the line where it runs behind the
					// label.
					labelBrush.Color = ChartControl.BackColor;
					graphics.FillPolygon(labelBrush, points);
					labelBrush.Color = nakedTargetLabelColor;
					graphics.DrawString(label, labelFont, labelBrush, rect, centerFormat);
					graphics.DrawPolygon(nakedTargetPen, points);
				}
			} catch (Exception ex) { Log(ex.Message, LogLevel.Error); } finally { graphics.SmoothingMode = sm; graphics.TextRenderingHint = trh; }
			base.Plot(graphics, bounds, min, max);
		}

		#endregion

		#region Properties

		[Description("Sets the color of time/price lines.")]
		[Category("Parameters")]
		[DisplayNameAttribute("0. Color - Time/Price Line, Line Color")]
		public Color NakedTargetColor { get { return nakedTargetColor; } set { nakedTargetColor = value; } }

		/// <summary>
		/// This hidden string twin lets the color be saved and restored as text through
		/// SerializableColor, because Color itself does not XML-serialize.
		/// </summary>
		[Browsable(false)]
		public String NakedTargetColorSerialize { get { return SerializableColor.ToString(nakedTargetColor); } set { nakedTargetColor = SerializableColor.FromString(value); } }

		[Description("Sets the color of time/price line labels.")]
		[Category("Parameters")]
		[DisplayNameAttribute("0. Color - Time/Price Line, Label Color")]
		public Color NakedTargetLabelColor { get { return nakedTargetLabelColor; } set { nakedTargetLabelColor = value; } }

		[Browsable(false)]
		public String NakedTargetLabelColorSerialize { get { return SerializableColor.ToString(nakedTargetLabelColor); } set { nakedTargetLabelColor = SerializableColor.FromString(value); } }

		[Description("The time of day to create the time/price line. Times must be in the format HH:MM [AM/PM] for 12H time or HH:MM for 24H time. Example: 7:45 PM or 19:45. The naked time line will be created at the specified time using the closing price of that time's bar.")]
		[Category("Parameters")]
		[DisplayNameAttribute("1. Time/Price Line - Time of Day")]
		public String TargetTime { get { return targetTime.ToShortTimeString(); } set { targetTime = DateTime.Parse(value); } }

		[Description("Set to true to cover (i.e. remove) naked time/price lines in subsequent days, false to allow coverage any subsequent day.")]
		[Category("Parameters")]	
		[DisplayNameAttribute("1. Time/Price Line - Cover Naked Prices")]
		public Boolean CoverNakedPrices { get { return coverNakedPrices; } set { coverNakedPrices = value; } }

		[Description("Set to true to cover (i.e. remove) naked time/price lines in subsequent days, but only during the default (usually RTH) session for the charted instrument.")]
		[Category("Parameters")]
		[DisplayNameAttribute("1. Time/Price Line - Cover Naked Prices, Default Session Only")]
		public Boolean CoverNakedPricesInSessionOnly { get { return coverNakedPricesInSessionOnly; } set { coverNakedPricesInSessionOnly = value; } }

		[Description("Set to display a word or two describing the type of time/price line this is. Useful for distinguishing between types when multiple time/price lines are on the same chart. Ignored if labels not displayed.")]
		[Category("Parameters")]
		[DisplayNameAttribute("1. Time/Price Line - Tag")]
		public String Tag { get { return tag; } set { tag = value; } }

        [Description("Set specify which price  to use for a given price bar, the open, high, low or close.")]
        [Category("Parameters")]
        [DisplayNameAttribute("1. Time/Price Line - Price Value")]
        public ATPLPriceValue PriceValue { get { return priceValue; } set { priceValue = value; } }

		[Description("Sets the visual display of the time/price line labels. Set to 'None' to hide.")]
		[Category("Parameters")]
		[DisplayNameAttribute("2. Style - Price Labels")]
		public ATPLLabelStyle LabelStyle { get { return labelStyle; } set { labelStyle = value; } }

		[Description("The size of the font (in pixels) used to label the time/price line.")]
		[Category("Parameters")]
		[DisplayNameAttribute("2. Style - Label Font Size")]
		public float FontSize { get { return fontSize; } set { fontSize = Math.Max(1, value); } }

		[Description("Set to true to allow the time/price line labels to be anchored to the right of the chart regardless of right margin settings. Ignored if labels not shown.")]
		[Category("Parameters")]
		[DisplayNameAttribute("2. Style - Ignore Right Margin")]
		public Boolean IgnoreRightMargin { get { return ignoreRightMargin; } set { ignoreRightMargin = value; } }

		[Description("Sets the width of the time/price line, if shown.")]
		[Category("Parameters")]
		[DisplayNameAttribute("2. Style - Line Width")]
		public Int32 LineWidth { get { return lineWidth; } set { lineWidth = Math.Max(1, value); } }

		[Description("Sets the opacity of the time/price line, if shown.")]
		[Category("Parameters")]
		[DisplayNameAttribute("2. Style - Line Opacity")]
		public Int32 LineOpacity { get { return lineOpacity; } set { lineOpacity = Math.Max(0, value); } }

		[Description("Sets the line style of the time/price line, if shown.")]
		[Category("Parameters")]
		[DisplayNameAttribute("2. Style - Line Style")]
		public DashStyle LineStyle { get { return lineStyle; } set { lineStyle = value; } }

		[Description("Sets the width of the time/price line starting point dots. Set to zero to hide.")]
		[Category("Parameters")]
		[DisplayNameAttribute("2. Style - Dot Width")]
		public Int32 DotWidth { get { return dotWidth; } set { dotWidth = Math.Max(0, value); } }

		/// <summary>
		/// Read-only and excluded from saved settings.
		/// </summary>
		[XmlIgnore]
		[Category("Acme Market Analytics")]
		[Description("The version of this indicator or study.")]
		public String Version { get { return AcmeVersion.ForType(GetType()); } }

		[XmlIgnore]
		[Category("Acme Market Analytics")]
		[DisplayNameAttribute("License Summary")]
		[Description("Summary of your current license information.")]
		public String Summary { get { return L2Cache.Summary; } }

		#endregion

		#region Target

		/// <summary>
		/// Key holds the year and day-of-year so a covered line can also be removed from the date map.
		/// </summary>
		internal sealed class Target {
			/// <summary>
			/// These fields are set only by the constructor in the code shown.
			/// </summary>
			internal Double Price;
			internal Int32 Key;
			internal DateTime AnchorBarTime = DateTime.MinValue;

			internal Target(DateTime abt, Int32 k, Double p) {
				AnchorBarTime = abt;
				Key = k;
				Price = p;
			}
		}

		#endregion
	}
	#endregion
}
