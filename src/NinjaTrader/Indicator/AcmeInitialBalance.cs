/*
 * Draws initial-balance levels on a chart: the high and low of the first minutes of each session,
 * plus up to four extension levels above and below them at multiples of that range. A 1-minute
 * series added in Initialize drives OnBarUpdate, which opens a new AIB at each session start and
 * feeds it prices. Historical bars go through AIB.AddBar and live ticks through AIB.AddPrint. Plot
 * then walks the list of AIBs and draws each level across its session's time span through
 * DrawSessionLevel. Nothing runs in OnBarUpdate or Plot while refID is still 0.
 */
namespace NinjaTrader.Indicator {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Windows.Forms;
    using System.Drawing.Design;
    using System.Xml.Serialization;
    using VendorLicense;
    using NinjaTrader.Cbi;
    using NinjaTrader.Data;
    using NinjaTrader.Gui.Chart;
    using NinjaTrader.Gui.Design;
    using DisplayNameAttribute = NinjaTrader.Gui.Design.DisplayNameAttribute;
  
    [Description("")]
    public sealed class AcmeInitialBalance : Indicator {
        /// <summary>
        /// Split gives a separate ETH range and RTH range for each day; Combined gives one range
        /// per chart session.
        /// </summary>
        private enum SessionMode { Split, Combined }
        private string labelHigh = "IBH";
        private string labelLow = "IBL";
        private bool showInETH = true;
        private bool showExtensionsInETH = false;
        private bool showExtensionsInRTH = true;
        private bool showExtensions = true;
        private AIBDirection direction = AIBDirection.Left;
        private bool showPriceLabels = false;
        private bool combineSessionProfiles = false;
        /// <summary>
        /// Chosen once in OnStartUp from the chart and instrument session templates and never
        /// changed afterwards.
        /// </summary>
        private SessionMode sessionMode = SessionMode.Combined;
        /// <summary>
        /// Used only in Split mode. It is set when an ETH range is opened and compared against
        /// later bar times to decide when the RTH range begins.
        /// </summary>
        private DateTime nextRTHBegin = DateTime.Now;
        private int duration = 60;
        private Session barSession = null;
        private Session instrumentSession = null;

        /// <summary>
        /// Stays -1 until OnStartUp works it out from TickSize; AIB.AddBar rounds to this many
        /// decimals.
        /// </summary>
        private int tickDecimals = -1;
        private Color ibColor = Color.OrangeRed;
        private Color ibEx1Color = Color.Silver;
        private Color ibEx2Color = Color.DarkGray;
        private Color ibEx3Color = Color.Gray;
        private Color ibEx4Color = Color.DimGray;
        private double ibEx1Multiplier = 0.5;
        private double ibEx2Multiplier = 1.0;
        private double ibEx3Multiplier = 1.5;
        private double ibEx4Multiplier = 2.0;

        private int lineWidth = 1;
        /// <summary>
        /// Alpha applied to lines only; labels are drawn in the level's full color.
        /// </summary>
        private int lineOpacity = 196;
        private DashStyle lineStyle = DashStyle.Solid;
        private float labelFontSize = 8;
        private Font labelFont = null;
        private Pen linePen = null;
        private SolidBrush labelBrush = null;
        private StringFormat formatLeft = null;
        private StringFormat formatRight = null;
        private StringFormat formatCenter = null;
        /// <summary>
        /// Holds every range created so far, oldest first; Plot draws them in that order.
        /// </summary>
        private List<AIB> aibs = null;
        /// <summary>
        /// The newest range, which receives all prices; null until the first session start is seen.
        /// </summary>
        private AIB current = null;
        /// <summary>
        /// Filled by L2Cache.Try in OnStartUp; while it is 0, OnBarUpdate and Plot return at once.
        /// </summary>
        protected long refID = 0;

        /// <summary>
        /// Sets up the added data series, the three label alignments and the chart flags before any
        /// data is processed.
        /// </summary>
        protected override void Initialize() {
            // Becomes BarsArray[1], so the ranges are built at 1-minute resolution whatever the
            // chart period is.
            Add(Instrument.FullName, PeriodType.Minute, 1);
            formatRight = new StringFormat();
            formatRight.Alignment = StringAlignment.Far;
            formatRight.LineAlignment = StringAlignment.Center;
            formatRight.Trimming = StringTrimming.None;
            formatLeft = new StringFormat();
            formatLeft.LineAlignment = StringAlignment.Center;
            formatLeft.Alignment = StringAlignment.Near;
            formatLeft.Trimming = StringTrimming.None;
            formatCenter = new StringFormat();
            formatCenter.LineAlignment = StringAlignment.Center;
            formatCenter.Alignment = StringAlignment.Center;
            formatCenter.Trimming = StringTrimming.None;
            CalculateOnBarClose = false;
            Overlay = true;
            PriceTypeSupported = false;
            ZOrder = -1;
        }

        /// <summary>
        /// Runs once before bar processing and builds the state that OnBarUpdate and Plot depend
        /// on: the range list, tick decimals, session objects, session mode and drawing objects.
        /// </summary>
        protected override void OnStartUp() {
            L2Cache.Try(this, 2, ref refID);
            tickDecimals = AcmeUtils.DecimalsForTickSize(TickSize);
            aibs = new List<AIB>();
            CalculateOnBarClose = false;
            barSession = BarsArray[0].Session;
            instrumentSession = Instrument.MasterInstrument.Session;
            // Both sessions are queried at Time[0] before the NextBeginTime/NextEndTime comparison
            // below reads them.
            barSession.InSession(Time[0], Bars.Period, true, Bars.BarsType);
            instrumentSession.InSession(Time[0], Bars.Period, true, Bars.BarsType);

            // Identical template names mean the chart already uses the instrument's own session,
            // so splitting would add nothing.
            if (combineSessionProfiles || barSession.TemplateName == instrumentSession.TemplateName)
                { sessionMode = SessionMode.Combined; }
            else {
                // Compares session lengths. A chart session longer than the instrument session
                // (for example a full-day chart template over a shorter regular session) selects
                // Split.
                TimeSpan barTS = barSession.NextEndTime - barSession.NextBeginTime;
                TimeSpan insTS = instrumentSession.NextEndTime - instrumentSession.NextBeginTime;

                if (barTS > insTS)
                    { sessionMode = SessionMode.Split; }
                else if (barTS == insTS || insTS > barTS)
                    { sessionMode = SessionMode.Combined; }
            }

            // The pen and brush colors are placeholders; DrawSessionLevel sets them before every
            // draw. The font size comes from LabelFontSize at this point.
            linePen = new Pen(Color.Empty, lineWidth);
            linePen.DashStyle = lineStyle;
            labelBrush = new SolidBrush(Color.Empty);
            labelFont = new Font("Segoe UI Symbol", labelFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Frees the GDI+ objects created in Initialize and OnStartUp; each null check covers
        /// objects that were never created.
        /// </summary>
        protected override void OnTermination() {
            if (linePen != null) {
                linePen.Dispose();
            }
            if (labelBrush != null) {
                labelBrush.Dispose();
            }
            if (labelFont != null) {
                labelFont.Dispose();
            }
            if (formatLeft != null) {
                formatLeft.Dispose();
            }
            if (formatRight != null) {
                formatRight.Dispose();
            }
            if (formatCenter != null) {
                formatCenter.Dispose();
            }
        }

        /// <summary>
        /// Only the 1-minute series (BarsInProgress 1) does any work: it opens new ranges at
        /// session boundaries and then passes the current bar or tick to the active range.
        /// </summary>
        protected override void OnBarUpdate() {
            if (refID == 0) {
                return;
            }
            if (BarsInProgress == 1) {
                // A new range is anchored to the primary chart bar index; equal anchors are how
                // repeat creation on the same chart bar is detected.
                int ab = CurrentBars[0];
                if (sessionMode == SessionMode.Split) {
                    // At the first tick of a new bar session, an ETH range is opened and the next
                    // RTH start is stored for the branch below.
                    if (BarsArray[1].FirstBarOfSession && FirstTickOfBar) {
                        DateTime rthEnd = DateTime.Now;
                        instrumentSession.GetNextBeginEnd(Time[0], ref nextRTHBegin, ref rthEnd);
                        DateTime barSessionBegin = DateTime.Now;
                        DateTime barSessionEnd = DateTime.Now;
                        barSession.GetNextBeginEnd(Time[0], ref barSessionBegin, ref barSessionEnd);
                        // The ETH range ends at whichever comes first, the bar session end or the
                        // RTH open. For example, a session running from 18:00 to 17:00 with RTH
                        // opening at 09:30 gives an ETH span of 18:00 to 09:30.
                        DateTime end = (barSessionEnd < nextRTHBegin) ? barSessionEnd : nextRTHBegin;
                        CreateAIB(ab, barSessionBegin, end, false);
                    }
                    else if (Time[0] > nextRTHBegin) {
                        // Only an ETH range is replaced, and only on a different chart bar, so
                        // once the RTH range exists later bars do not create more of them.
                        if (current != null && !current.IsRTH && current.AnchorBar != ab) {
                            DateTime bb = DateTime.Now;
                            DateTime be = DateTime.Now;
                            instrumentSession.GetNextBeginEnd(Time[0], ref bb, ref be);
                            CreateAIB(ab, bb, be, true);
                        }
                    }
                }
                else if (sessionMode == SessionMode.Combined) {
                    if (BarsArray[1].FirstBarOfSession && FirstTickOfBar) {
                        // A range is opened once per session start; a second first-bar signal on
                        // the same chart bar is ignored.
                        if (current == null || current.AnchorBar != ab) {
                            DateTime bb = DateTime.Now;
                            DateTime be = DateTime.Now;
                            barSession.GetNextBeginEnd(Time[0], ref bb, ref be);
                            CreateAIB(ab, bb, be, true);
                        }
                    }
                }
                if (current != null) {
                    // Live ticks use the close as a single traded price, while historical 1-minute
                    // bars are expanded to every tick in their range because the order of prices
                    // within the bar is unknown.
                    if (!Historical) {
                        current.AddPrint(Time[0], High[0], Low[0], Close[0]);
                    }
                    else {
                        current.AddBar(Time[0], High[0], Low[0], Close[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a new range and makes it current. The extension multipliers are copied in at
        /// this moment, so ranges already created keep the values they started with.
        /// </summary>
        private void CreateAIB(int ab, DateTime st, DateTime et, bool isRTH) {
            AIB aib = new AIB(ab, st, et, isRTH, duration, TickSize, tickDecimals);
            // Only the first range on the chart gets this flag; GetAIBX then starts it at the
            // chart's first bar rather than at its session start time.
            aib.IsFirstOnChart = (current == null);
            aib.IsRTH = isRTH;
            aib.Level1Multiplier = ibEx1Multiplier;
            aib.Level2Multiplier = ibEx2Multiplier;
            aib.Level3Multiplier = ibEx3Multiplier;
            aib.Level4Multiplier = ibEx4Multiplier;
            aibs.Add(aib);
            current = aib;
        }

        /// <summary>
        /// Draws every stored range that overlaps the visible area and whose session type is shown.
        /// High and low come first, then each extension the session price actually passed.
        /// </summary>
        public override void Plot(Graphics graphics, Rectangle bounds, double min, double max) {
            if (refID == 0) {
                return;
            }
            // Smoothing and text hints are saved here and put back in finally, so other chart
            // drawing is not affected.
            SmoothingMode sm = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            System.Drawing.Text.TextRenderingHint th = graphics.TextRenderingHint;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // An OverflowException ends the drawing pass without a log entry, any other exception
            // is logged as a warning, and the graphics settings are restored in every case.
            try {
                AIB aib = null;
                float sx;
                float ex;
                float width;
                for (int i = 0; i < aibs.Count; i++) {
                    aib = aibs[i];
                    GetAIBX(aib, out sx, out ex);
                    // Ranges lying entirely left or right of the visible bounds are skipped before
                    // anything is drawn.
                    if (ex < bounds.Left) { continue; }
                    if (sx > bounds.Right) { continue; }
                    if (!aib.IsRTH && !showInETH) { continue; }
                    width = ex - sx;

                    DrawSessionLevel(graphics, aib.High, ibColor, labelHigh, sx, ex, width);
                    DrawSessionLevel(graphics, aib.Low, ibColor, labelLow, sx, ex, width);

                    // Extensions are drawn only once the range is complete (IsSet) and only when
                    // enabled for this session type.
                    if (!showExtensions || !aib.IsSet) {
                        continue;
                    }
                    if (aib.IsRTH && !showExtensionsInRTH) { continue; }
                    if (!aib.IsRTH && !showExtensionsInETH) { continue; }

                    // Each extension is drawn only when the session price has gone beyond the
                    // level before it. With High 100 and HighEx1 102, a session high of 101 draws
                    // x1 but not x2. A zero level means its multiplier or the range was zero.
                    if (aib.HighEx1 > 0 && aib.SessionHigh > aib.High) {
                        DrawSessionLevel(graphics, aib.HighEx1, ibEx1Color, "x1", sx, ex, width);
                    }
                    if (aib.HighEx2 > 0 && aib.SessionHigh > aib.HighEx1) {
                        DrawSessionLevel(graphics, aib.HighEx2, ibEx2Color, "x2", sx, ex, width);
                    }
                    if (aib.HighEx3 > 0 && aib.SessionHigh > aib.HighEx2) {
                        DrawSessionLevel(graphics, aib.HighEx3, ibEx3Color, "x3", sx, ex, width);
                    }
                    if (aib.HighEx4 > 0 && aib.SessionHigh > aib.HighEx3) {
                        DrawSessionLevel(graphics, aib.HighEx4, ibEx4Color, "x4", sx, ex, width);
                    }
                    // Mirrors the high side: each lower extension appears only after the session
                    // low has gone below the previous level.
                    if (aib.LowEx1 > 0 && aib.SessionLow < aib.Low) {
                        DrawSessionLevel(graphics, aib.LowEx1, ibEx1Color, "x1", sx, ex, width);
                    }
                    if (aib.LowEx2 > 0 && aib.SessionLow < aib.LowEx1) {
                        DrawSessionLevel(graphics, aib.LowEx2, ibEx2Color, "x2", sx, ex, width);
                    }
                    if (aib.LowEx3 > 0 && aib.SessionLow < aib.LowEx2) {
                        DrawSessionLevel(graphics, aib.LowEx3, ibEx3Color, "x3", sx, ex, width);
                    }
                    if (aib.LowEx4 > 0 && aib.SessionLow < aib.LowEx3) {
                        DrawSessionLevel(graphics, aib.LowEx4, ibEx4Color, "x4", sx, ex, width);
                    }
                }
            } catch (System.OverflowException) {
            } catch (Exception exp) {
                Log(exp.Message, LogLevel.Warning);
            } finally {
                graphics.SmoothingMode = sm;
                graphics.TextRenderingHint = th;
            }
            // Called after the custom drawing so the base indicator still renders its own plots.
            base.Plot(graphics, bounds, min, max);
        }

        /// <summary>
        /// Converts a range's start and end times to chart x positions. Both outputs are 0 for a
        /// null range, and any coordinate not yet assigned stays 0 if the chart control throws
        /// ArgumentException.
        /// </summary>
        private void GetAIBX(AIB aib, out float startX, out float endX) {
            startX = 0;
            endX = 0;
            if (aib == null) {
                return;
            }
            try {
                // The first range may start before the earliest loaded bar, so it is pinned to bar
                // index 0 instead.
                startX = (aib.IsFirstOnChart)
                        ? ChartControl.GetXByBarIdx(BarsArray[0], 0)
                        : ChartControl.GetXByTime(aib.StartTime);
                endX = ChartControl.GetXByTime(aib.EndTime);
            }
            catch (ArgumentException) {
            }
        }

        /// <summary>
        /// Draws one horizontal level from sx to ex at the y position for price, with a label at
        /// the end chosen by MarkerDirection.
        /// </summary>
        protected void DrawSessionLevel(Graphics g, double price, Color color, string label, float sx, float ex, float width) {
            // A color with zero alpha hides that level completely, line and label, which lets
            // single extensions be turned off.
            if (color.A > 0) {
                float y = ChartControl.GetYByValue(this, price);
                linePen.Color = AcmeColor.Create(lineOpacity, color);
                g.DrawLine(linePen, sx, y, ex, y);
                string priceLabel = string.Empty;
                if (showPriceLabels) {
                    priceLabel = Instrument.MasterInstrument.FormatPrice(price);
                }
                labelBrush.Color = color;
                // Right puts the label after the line's end with near alignment; Left ends the
                // label at the line's start with far alignment.
                if (direction == AIBDirection.Right) {
                    g.DrawString(" ❰ " + label + " " + priceLabel, labelFont, labelBrush, ex, y, formatLeft);
                }
                else if (direction == AIBDirection.Left) {
                    g.DrawString(priceLabel + " " + label + " ❱ ", labelFont, labelBrush, sx, y, formatRight);
                }
            }
        }
        #region Properties
        [Description("Sets the color of the initial balance (IB) levels")]
        [Category("Parameters")]
        [DisplayName("0. Color - Initial Balance")]
        public Color IBColor {
            get { return ibColor; }
            set { ibColor = value; }
        }
        /// <summary>
        /// String form of IBColor for saving settings, kept out of the property grid; the four
        /// extension colors below follow the same pattern.
        /// </summary>
        [Browsable(false)]
        public string IBColorSerialize {
            get { return SerializableColor.ToString(ibColor); }
            set { ibColor = SerializableColor.FromString(value); }
        }

        [Category("Parameters")]
        [Description("The color of the initial balance extension number 1.")]
        [DisplayName("0. Color - IB Extension 1")]
        public Color IBEx1Color {
            get { return ibEx1Color; }
            set { ibEx1Color = value; }
        }
        [Browsable(false)]
        public string IBEx1ColorSerialize {
            get { return SerializableColor.ToString(ibEx1Color); }
            set { ibEx1Color = SerializableColor.FromString(value); }
        }

        [Category("Parameters")]
        [Description("The color of the initial balance extension number 2.")]
        [DisplayName("0. Color - IB Extension 2")]
        public Color IBEx2Color {
            get { return ibEx2Color; }
            set { ibEx2Color = value; }
        }
        [Browsable(false)]
        public string IBEx2ColorSerialize {
            get { return SerializableColor.ToString(ibEx2Color); }
            set { ibEx2Color = SerializableColor.FromString(value); }
        }

        [Category("Parameters")]
        [Description("The color of the initial balance extension number 3.")]
        [DisplayName("0. Color - IB Extension 3")]
        public Color IBEx3Color {
            get { return ibEx3Color; }
            set { ibEx3Color = value; }
        }
        [Browsable(false)]
        public string IBEx3ColorSerialize {
            get { return SerializableColor.ToString(ibEx3Color); }
            set { ibEx3Color = SerializableColor.FromString(value); }
        }

        [Category("Parameters")]
        [Description("The color of the initial balance extension number 4.")]
        [DisplayName("0. Color - IB Extension 4")]
        public Color IBEx4Color {
            get { return ibEx4Color; }
            set { ibEx4Color = value; }
        }
        [Browsable(false)]
        public string IBEx4ColorSerialize {
            get { return SerializableColor.ToString(ibEx4Color); }
            set { ibEx4Color = SerializableColor.FromString(value); }
        }

        [Description("Set to true to show IB on the ETH session, false to hide.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Show ETH")]
        public bool ShowInETH {
            get { return showInETH; }
            set { showInETH = value; }
        }

        [Description("Set to true to show IB extensions, false to hide. Note that individual extensions can be turned off by setting its color to Transparent.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Extensions, Show")]
        public bool ShowExtensions {
            get { return showExtensions; }
            set { showExtensions = value; }
        }

        [Description("Set to true to show IB extensions on the ETH session (if visible), false to hide.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Extensions, Show ETH")]
        public bool ShowExtensionsInETH {
            get { return showExtensionsInETH; }
            set { showExtensionsInETH = value; }
        }

        [Description("Set to true to show IB extensions on the RTH session, false to hide.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Extensions, Show RTH")]
        public bool ShowExtensionsInRTH {
            get { return showExtensionsInRTH; }
            set { showExtensionsInRTH = value; }
        }

        [Description("Sets the length of the intial balance, in minutes.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Duration")]
        public int Duration {
            get { return duration; }
            // Kept at least 1 minute. AIB.AddPrint compares elapsed minutes since the session
            // start against this value.
            set { duration = Math.Max(1, value); }
        }

        [Description("The size of the font (in pixels) used display initial balance prices.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Labels, Font Size")]
        public float LabelFontSize {
            get { return labelFontSize; }
            // Kept at least 3 pixels; read only when OnStartUp creates the font.
            set { labelFontSize = Math.Max(3, value); }
        }

        [Description("Set to true to display price labels on the initial balance level lines, false to hide.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Labels, Show")]
        public bool ShowPriceLabels {
            get { return showPriceLabels; }
            set { showPriceLabels = value; }
        }

        [Description("Sets the side of the session to which the initial balance markers are shown, if visible.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Labels, Attach To")]
        public AIBDirection MarkerDirection {
            get { return direction; }
            set { direction = value; }
        }

        [Description("Sets the label used to mark the high price of the range.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Labels, High")]
        public string LabelHigh {
            get { return labelHigh; }
            set { labelHigh = value; }
        }

        [Description("Sets the label used to mark the low price of the range.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Labels, Low")]
        public string LabelLow {
            get { return labelLow; }
            set { labelLow = value; }
        }

        [Description("Sets the width of the initial balance lines, if shown.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Line Width")]
        public int LineWidth {
            get { return lineWidth; }
            set { lineWidth = Math.Max(1, value); }
        }

        [Description("Sets the width of the initial balance lines, if shown. Valid range is 0 to 255.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Line Opacity")]
        public int LineOpacity {
            get { return lineOpacity; }
            // Clamped only from below; the value is passed to the pen color as an alpha.
            set { lineOpacity = Math.Max(0, value); }
        }

        [Description("Sets the line style of the initial balance lines, if shown.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Line Style")]
        public DashStyle LineStyle {
            get { return lineStyle; }
            set { lineStyle = value; }
        }

        [Description("If true, this will combine the ETH and RTH value areas if using an ETH session template on your chart. Set to false to allow separate ETH and RTH initial balances.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Combine ETH + RTH")]
        public bool CombineSessionProfiles {
            get { return combineSessionProfiles; }
            set { combineSessionProfiles = value; }
        }

        [Description("Sets the width of the x1 level, as a fraction of the IB range.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Multiplier, Extension 1")]
        public double IBEx1Multiplier {
            get { return ibEx1Multiplier; }
            // Kept at least 0. A multiplier of 0 gives a zero offset, so AddPrint leaves the level
            // at 0 and Plot never draws it; extensions 2 to 4 work the same way.
            set { ibEx1Multiplier = Math.Max(0, value); }
        }

        [Description("Sets the width of the x2 level, as a fraction of the IB range.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Multiplier, Extension 2")]
        public double IBEx2Multiplier {
            get { return ibEx2Multiplier; }
            set { ibEx2Multiplier = Math.Max(0, value); }
        }

        [Description("Sets the width of the x3 level, as a fraction of the IB range.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Multiplier, Extension 3")]
        public double IBEx3Multiplier {
            get { return ibEx3Multiplier; }
            set { ibEx3Multiplier = Math.Max(0, value); }
        }

        [Description("Sets the width of the x4 level, as a fraction of the IB range.")]
        [Category("Parameters")]
        [DisplayName("1. Initial Balance - Multiplier, Extension 4")]
        public double IBEx4Multiplier {
            get { return ibEx4Multiplier; }
            set { ibEx4Multiplier = Math.Max(0, value); }
        }
        #endregion
        #region Properties for LicenseVertify
        /// <summary>
        /// Both read-only values are marked XmlIgnore, so they are shown but not saved with the
        /// indicator settings.
        /// </summary>
        [Category("Acme Market Analytics")]
        [Description("The version of this indicator or study."), XmlIgnore]
        public string Version { get { return AcmeVersion.ForType(GetType()); } }

        [Category("Acme Market Analytics")]
        [Description("Summary of your current license information.")]
        [XmlIgnore]
        [DisplayName("License Summary")]
        public string Summary { get { return L2Cache.Summary; } }
        #endregion
        /// <summary>
        /// Holds one range: its time span, the high and low of its opening minutes, the four
        /// extension pairs built from them, and the session extremes that Plot uses to decide which
        /// extensions to show.
        /// </summary>
        sealed protected class AIB {
            internal int AnchorBar = 0;
            internal DateTime StartTime;
            internal DateTime EndTime;
            internal bool IsRTH = true;
            internal bool IsSet = false;
            internal bool IsFirstOnChart = true;
            /// <summary>
            /// Start at opposite extremes so the first price replaces them; SessionHigh/SessionLow
            /// follow every print, including those after the opening period.
            /// </summary>
            internal double SessionHigh = double.MinValue;
            internal double SessionLow = double.MaxValue;
            internal double High = double.MinValue;
            internal double Low = double.MaxValue;
            internal double Level1Multiplier = 0.5;
            internal double Level2Multiplier = 1.0;
            internal double Level3Multiplier = 1.5;
            internal double Level4Multiplier = 2.0;
            /// <summary>
            /// 0 means the level is not defined yet or was disabled by a zero offset.
            /// </summary>
            internal double HighEx1 = 0;
            internal double LowEx1 = 0;
            internal double HighEx2 = 0;
            internal double LowEx2 = 0;
            internal double HighEx3 = 0;
            internal double LowEx3 = 0;
            internal double HighEx4 = 0;
            internal double LowEx4 = 0;
            private int duration = 0;
            private double tickSize = 0.25;
            private int tickDecimals = 2;

            /// <summary>
            /// tickSize and tickDecimals overwrite the field defaults and drive the tick walk in
            /// AddBar.
            /// </summary>
            internal AIB(int ab, DateTime st, DateTime et, bool isRTH, int d, double ts, int td) {
                AnchorBar = ab;
                StartTime = st;
                EndTime = et;
                IsRTH = isRTH;
                duration = d;
                tickSize = ts;
                tickDecimals = td;
            }

            #region update methods

            /// <summary>
            /// Sends every tick price from low to high through AddPrint, then the close, so a
            /// historical bar widens the range as far as its full span.
            /// </summary>
            internal void AddBar(DateTime ts, double h, double l, double c) {
                // Rounding each step stops floating-point drift from missing the high. For
                // example, low 95.00, high 95.75 and tick 0.25 give 95.00, 95.25, 95.50, 95.75.
                for (double d = l; d <= h; d = Math.Round(d + tickSize,tickDecimals)){
                    AddPrint(ts, h, l, d);
                }
                AddPrint(ts, h, l, c);
            }

            /// <summary>
            /// Widens High/Low and recomputes every extension while the print is inside the opening
            /// period, and updates the session extremes on every call.
            /// </summary>
            internal void AddPrint(DateTime ts, double h, double l, double p) {
                if (!IsSet) {
                    // With duration 60 and a 09:30 start, a print at 10:30 (exactly 60 minutes)
                    // still counts, while 10:31 closes the range. The closing print itself does
                    // not change High or Low.
                    if ((ts - StartTime).TotalMinutes > duration) {
                        IsSet = true;
                    }
                    else {
                        Low = Math.Min(Low, p);
                        High = Math.Max(High, p);
                        // Each extension is this range times its multiplier, added above the high
                        // and taken off below the low. High 100, Low 96 and multiplier 0.5 give
                        // HighEx1 102 and LowEx1 94, while 1.0 gives 104 and 92.
                        double range = High - Low;
                        double offset;
                        offset = range * Level1Multiplier;
                        if (offset > 0) {
                            HighEx1 = High + offset;
                            LowEx1 = Low - offset;
                        } else {
                            HighEx1 = LowEx1 = 0;
                        }
                        offset = range * Level2Multiplier;
                        if (offset > 0) {
                            HighEx2 = High + offset;
                            LowEx2 = Low - offset;
                        } else {
                            HighEx2 = LowEx2 = 0;
                        }
                        offset = range * Level3Multiplier;
                        if (offset > 0) {
                            HighEx3 = High + offset;
                            LowEx3 = Low - offset;
                        } else {
                            HighEx3 = LowEx3 = 0;
                        }
                        offset = range * Level4Multiplier;
                        if (offset > 0) {
                            HighEx4 = High + offset;
                            LowEx4 = Low - offset;
                        } else {
                            HighEx4 = LowEx4 = 0;
                        }
                    }
                }
                else {
                    IsSet = true;
                }
                // Session extremes come from the bar's h and l arguments rather than from p, so
                // for one live tick they match the tick price.
                if (h > SessionHigh) { SessionHigh = h; }
                if (l < SessionLow) { SessionLow = l; }
            }

            #endregion
        }
    }
}
