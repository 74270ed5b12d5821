/*
 * Shades one recurring time window per trading day on a price chart and can play a sound when live
 * trading first enters that window. OnBarUpdate records each new calendar date into dates and
 * re-arms the alert, OnMarketData keeps the latest trade time in marketTime, and Plot walks dates
 * to draw shading, border lines and labels through DrawTitle. Plot also writes isVisible, which
 * OnBarUpdate reads to decide whether to alert. Drawing objects are built in OnStartUp and
 * released in OnTermination. When refID stays zero after OnStartUp, OnMarketData, OnBarUpdate and
 * Plot all return without acting.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using VendorLicense;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Chart;
#endregion

namespace NinjaTrader.Indicator
{
    [Description("")]
    public sealed class AcmeTimeSlice : Indicator
    {
        #region Subclasses
        /// <summary>
        /// The kind of time value that was clicked
        /// </summary>
        private enum TimeKind { Start, End };
        #endregion

        #region Variables
        /// <summary>
        /// Time of the latest Last trade from OnMarketData; the alert check compares against this
        /// rather than bar time, and it stays MinValue until a trade arrives.
        /// </summary>
        private DateTime marketTime = DateTime.MinValue;

        // user parameters
        private DateTime startTime = DateTime.MinValue;
        private string title = string.Empty;
        private Color titleColor = Color.LightGray;
        private string startAlert = "ATS-EnteredTimeSlice.wav";
        /// <summary>
        /// Alpha values handed to AcmeColor.Create together with the matching colors when the brush
        /// and pen are built in OnStartUp.
        /// </summary>
        private int shadingOpacity = 64;
        private Color shadingColor = Color.Gray;
        private int borderWidth = 1;
        private int borderOpacity = 64;
        private Color borderColor = Color.LightGray;

        // runtime variables
        private bool isVisible = true;
        /// <summary>
        /// Allows one sound per day: cleared after playing and set again only when a new date is
        /// recorded on a live bar.
        /// </summary>
        private bool canAlert = true;
        /// <summary>
        /// Slice length in minutes; below 1, Plot draws nothing.
        /// </summary>
        private int duration;
        private bool showRange = true;
        private bool showTitle = true;
        private float titleFontSize = 8;
        private ATSTitleLocation titleLocationStyle = ATSTitleLocation.Both;
        private SolidBrush shadingBrush = null;
        private Pen borderPen = null;
        /// <summary>
        /// One date-only entry per calendar day seen, in the order bars arrive; Plot draws one
        /// slice per entry.
        /// </summary>
        private List<DateTime> dates;
        private Font titleFont = null;
        private StringFormat formatLeft;
        private StringFormat formatRight;
        private StringFormat formatCenter;
        /// <summary>
        /// Filled by L2Cache.Try in OnStartUp; zero makes the market data, bar update and plot
        /// methods return early.
        /// </summary>
        private long refID;
        #endregion

        /// <summary>
        /// Called when indicator is initializing
        /// </summary>
        protected override void Initialize()
        {
            // Three text layouts built once and reused by every draw; DrawTitle uses only
            // formatCenter.
            formatRight = new StringFormat();
            formatRight.Alignment = StringAlignment.Far;
            formatRight.LineAlignment = StringAlignment.Center;
            formatRight.Trimming = StringTrimming.EllipsisCharacter;
            formatLeft = new StringFormat();
            formatLeft.LineAlignment = StringAlignment.Center;
            formatLeft.Alignment = StringAlignment.Near;
            formatLeft.Trimming = StringTrimming.EllipsisCharacter;
            formatCenter = new StringFormat();
            formatCenter.LineAlignment = StringAlignment.Center;
            formatCenter.Alignment = StringAlignment.Center;
            formatCenter.Trimming = StringTrimming.EllipsisCharacter;
            formatCenter.FormatFlags = StringFormatFlags.FitBlackBox |
                StringFormatFlags.NoWrap;

            // Chart-only overlay drawn behind other chart content, updated on every tick, with no
            // minimum bar count before OnBarUpdate runs.
            ChartOnly = true;
            Overlay = true;
            CalculateOnBarClose = false;
            PriceTypeSupported = false;
            BarsRequired = 0;
            ZOrder = -1;
        }

        protected override void OnStartUp()
        {
            // Must run before the other setup, since every later callback checks refID first.
            L2Cache.Try(this, 2, ref refID);
            dates = new List<DateTime>();
            // Brush, pen and font read the user colors, opacities, width and font size once here,
            // so changing those values takes effect only after a restart.
            shadingBrush = new SolidBrush(
                AcmeColor.Create(shadingOpacity, shadingColor));
            borderPen = new Pen(
                AcmeColor.Create(borderOpacity, borderColor),
                borderWidth);
            // Font size is in pixels and the family and style come from the chart's own font.
            titleFont = new Font(ChartControl.Font.FontFamily, titleFontSize,
                ChartControl.Font.Style, GraphicsUnit.Pixel);
            base.OnStartUp();
        }

        protected override void OnTermination()
        {
            // Each GDI object is disposed and set to null, so a repeated call skips objects
            // already released.
            if (shadingBrush != null)
            {
                shadingBrush.Dispose();
                shadingBrush = null;
            }
            if (borderPen != null)
            {
                borderPen.Dispose();
                borderPen = null;
            }
            if (titleFont != null)
            {
                titleFont.Dispose();
                titleFont = null;
            }
            if (formatLeft != null)
            {
                formatLeft.Dispose();
                formatLeft = null;
            }
            if (formatRight != null)
            {
                formatRight.Dispose();
                formatRight = null;
            }
            if (formatCenter != null)
            {
                formatCenter.Dispose();
                formatCenter = null;
            }

            base.OnTermination();
        }

        protected override void OnMarketData(Data.MarketDataEventArgs e)
        {
            if (refID == 0)
            {
                return;
            }

            // Only Last ticks move marketTime; bid and ask updates are ignored.
            if (e.MarketDataType == Data.MarketDataType.Last)
            {
                marketTime = e.Time;
            }
        }

        protected override void OnBarUpdate()
        {
            if (refID == 0)
            {
                return;
            }

            // A bar starts a new date when its day of year or its year is greater than the last
            // stored date's. Example: last stored Dec 31 (day 365), bar Jan 2 of the next year
            // (day 2): the day test fails but the year test passes, so Jan 2 is added.
            if (dates.Count == 0 || dates[dates.Count - 1].DayOfYear <
                Time[0].DayOfYear || dates[dates.Count - 1].Year
                < Time[0].Year)
            {
                dates.Add(Time[0].Date);

                // Historical bars only build the date list; re-arming happens on live bars so past
                // days never sound.
                if (!Historical)
                {
                    canAlert = true;
                }
            }

            // isVisible is whatever the last Plot pass left, so the alert depends on drawing
            // state.
            if (!Historical && canAlert && isVisible)
            {
                DateTime time = marketTime;
                // The window is anchored on the date of the last trade time. Example: start 19:45,
                // duration 30, trade at 19:50 gives start 19:45, end 20:15; 19:50 falls in [start,
                // end), so the sound plays once and canAlert goes false.
                DateTime start = time.Date + startTime.TimeOfDay;
                DateTime end = start.AddMinutes(duration);

                if (time >= start && time < end && startAlert != "None")
                {
                    AcmeUtils.SoundOff(startAlert);
                    canAlert = false;
                }
            }
        }

        public override void Plot(Graphics graphics, Rectangle bounds, double min, double max)
        {
            if (refID == 0)
            {
                return;
            }

            // Smoothing and text hints are switched for this pass and put back in finally, even if
            // drawing throws.
            SmoothingMode originalSmoothingMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            System.Drawing.Text.TextRenderingHint originalTextRenderingHint = graphics.TextRenderingHint;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            try
            {
                // Time of the oldest loaded bar; slices are measured against it.
                DateTime firstTime = BarsArray[0].GetTime(0);
                foreach (DateTime date in dates)
                {
                    if (duration >= 1)
                    {
                        DateTime start = date + startTime.TimeOfDay;
                        DateTime end = start.AddMinutes(duration);
                        // A slice ending before the first loaded bar is skipped; one that
                        // straddles it is clipped to start there.
                        if (start < firstTime && end < firstTime)
                        {
                            continue;
                        }
                        if (start < firstTime && end > firstTime)
                        {
                            start = firstTime;
                        }

                        int startX = ChartControl.GetXByTime(start);
                        int endX = ChartControl.GetXByTime(end);
                        int innerWidth = endX - startX - borderWidth * 2;

                        // Slices whose right edge lies left of the plot area are skipped without
                        // drawing.
                        if (endX < bounds.Left)
                        {
                            continue;
                        }

                        // Assigned per slice, so after the loop it holds the result of the last
                        // slice that reached this test; a zero or negative pixel span hides the
                        // slice.
                        isVisible = endX > startX;
                        if (isVisible)
                        {
                            // Fill and border lines are skipped when the chosen color itself has
                            // zero alpha, whatever the opacity setting.
                            if (shadingColor.A > 0)
                            {
                                graphics.FillRectangle(shadingBrush, startX, bounds.Top,
                                    endX - startX, bounds.Height);
                            }
                            if (borderColor.A > 0)
                            {
                                graphics.DrawLine(borderPen, startX, bounds.Top, startX,
                                    bounds.Bottom);
                                graphics.DrawLine(borderPen, endX, bounds.Top, endX,
                                    bounds.Bottom);
                            }

                            // Label is drawn at the top, bottom, or both edges according to
                            // TitleLocation; any other value draws none.
                            if (showRange || showTitle)
                            {
                                if (titleLocationStyle == ATSTitleLocation.Top ||
                                    titleLocationStyle == ATSTitleLocation.Both)
                                {
                                    DrawTitle(graphics, bounds, startX, endX,
                                        innerWidth, startTime, end, ATSTitleLocation.Top);
                                }
                                if (titleLocationStyle == ATSTitleLocation.Bottom ||
                                    titleLocationStyle == ATSTitleLocation.Both)
                                {
                                    DrawTitle(graphics, bounds, startX, endX,
                                        innerWidth, startTime, end, ATSTitleLocation.Bottom);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors in drawing are written to the log instead of escaping into the chart's
                // paint cycle.
                Log(e.Message, LogLevel.Error);
            }
            finally
            {
                graphics.SmoothingMode = originalSmoothingMode;
                graphics.TextRenderingHint = originalTextRenderingHint;
            }

            base.Plot(graphics, bounds, min, max);
        }

        /// <summary>
        /// Draws one label tag centered over the slice: measures the text, builds a six-point tag
        /// shape around it, fills it with the chart background, writes the text, then outlines it
        /// with the border pen.
        /// </summary>
        private void DrawTitle(Graphics graphics, Rectangle bounds, int startX, int endX,
            int width, DateTime startTime, DateTime endTime,
            ATSTitleLocation location)
        {
            // Borrows the shared shading brush and recolors it; the original color is put back
            // before returning so the next slice fill uses the shading color again.
            SolidBrush fontBrush = shadingBrush;
            // The text holds the title, the time span, or both on two lines; the span uses the
            // time arguments passed in.
            string text = showTitle ? title : string.Empty;
            if (showRange)
            {
                text += (text.Length > 0 ? "\n" : string.Empty) +
                    startTime.ToShortTimeString() + " - " +
                    endTime.ToShortTimeString();
            }

            SizeF size = graphics.MeasureString(text, titleFont);
            // 12 pixels of horizontal and 2 of vertical padding around the measured text; the
            // label sits 4 pixels inside the top or bottom edge.
            float textWidth = size.Width + 12;
            float textHeight = size.Height + 2;
            float textY = location == ATSTitleLocation.Bottom ?
                bounds.Bottom - textHeight - 4 : bounds.Top + 4;
            // Centered on the slice midpoint (integer division). Example: startX 100, endX 300,
            // text 60 wide gives width 72 and X = 100 + 100 - 36 = 164.
            RectangleF titleArea = new RectangleF(
                startX + ((endX - startX) / 2) - (textWidth / 2),
                textY,
                textWidth, textHeight);
            // Rectangle corners plus two points 6 pixels beyond the left and right edges at
            // mid-height, forming pointed ends.
            PointF[] polygon = new PointF[6] {
                new PointF(titleArea.X, titleArea.Y),
                new PointF(titleArea.X + titleArea.Width, titleArea.Y),
                new PointF(titleArea.X + titleArea.Width + 6, titleArea.Y + titleArea.Height / 2),
                new PointF(titleArea.X + titleArea.Width, titleArea.Y + titleArea.Height),
                new PointF(titleArea.X, titleArea.Y + titleArea.Height),
                new PointF(titleArea.X - 6, titleArea.Y + titleArea.Height / 2)
            };
            Color fontBrushOldColor = fontBrush.Color;
            fontBrush.Color = ChartControl.BackColor;
            graphics.FillPolygon(fontBrush, polygon);
            fontBrush.Color = titleColor;
            graphics.DrawString(text, titleFont, fontBrush, titleArea, formatCenter);
            fontBrush.Color = fontBrushOldColor;
            graphics.DrawPolygon(borderPen, polygon);
        }

        #region Properties
        [Category("Parameters")]
        [Gui.Design.DisplayName("0. Title")]
        [Description("The title of the time 'slice,' which can be (optionally) " +
            "shown on the chart with the start and end time.")]
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        [Category("Parameters")]
        [Gui.Design.DisplayName("0. Title - Location")]
        [Description("Sets the position of the slice labels. Set to 'None' to hide.")]
        public ATSTitleLocation TitleLocation
        {
            get { return titleLocationStyle; }
            set { titleLocationStyle = value; }
        }

        [Category("Parameters")]
        [Gui.Design.DisplayName("0. Title - Font Size")]
        [Description("The size of the period/slice titles, if shown.")]
        public float TitleFontSize
        {
            get { return titleFontSize; }
            // Values below 3 are raised to 3.
            set { titleFontSize = Math.Max(3, value); }
        }

        /// <summary>
        /// Hidden string form of the title color, converted to and from text by SerializableColor
        /// for saving and restoring settings.
        /// </summary>
        [Browsable(false)]
        public string TitleColorSerialize
        {
            get { return Gui.Design.SerializableColor.ToString(titleColor); }
            set { titleColor = Gui.Design.SerializableColor.FromString(value); }
        }
        [Description("The color of the title and start/end label text.")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("0. Title - Color")]
        public Color TitleColor
        {
            get { return titleColor; }
            set { titleColor = value; }
        }

        [Category("Parameters")]
        [Gui.Design.DisplayName("1. Time - Begin At")]
        [Description("The time of day the 'slice' should begin. Times must be in " +
            "the format HH:MM [AM/PM] for 12H time or HH:MM for 24H time. Example: " +
            "7:45 PM or 19:45.")]
        public string StartTime
        {
            get { return startTime.ToShortTimeString(); }
            // Parsed with DateTime.Parse, which throws FormatException on text it cannot read; the
            // date part is discarded by the code that uses it.
            set { startTime = DateTime.Parse(value); }
        }

        [Category("Parameters")]
        [Gui.Design.DisplayName("1. Time - Duration (Minutes)")]
        [Description("The duration of the slice in minutes. Setting to zero (0) effectively " +
            "hides this slice.")]
        public int Duration
        {
            get { return duration; }
            // Negative values become 0, which stops Plot from drawing slices.
            set { duration = Math.Max(0, value); }
        }

        [Description("The color of the border line.")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("2. Border - Color")]
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }

        [Browsable(false)]
        public string BorderColorSerialize
        {
            get { return Gui.Design.SerializableColor.ToString(borderColor); }
            set { borderColor = Gui.Design.SerializableColor.FromString(value); }
        }

        [Category("Parameters")]
        [Gui.Design.DisplayName("2. Border - Opacity")]
        [Description("The opacity (brightness) of the border line. Valid values are 0 to 255.")]
        public int BorderOpacity
        {
            get { return borderOpacity; }
            // Only the lower bound is enforced here; negatives become 0.
            set { borderOpacity = Math.Max(0, value); }
        }

        [Category("Parameters")]
        [Gui.Design.DisplayName("2. Border - Width")]
        [Description("The width (in pixels) of the border line.")]
        public int BorderWidth
        {
            get { return borderWidth; }
            // Raised to at least 1 pixel; also used to compute innerWidth in Plot.
            set { borderWidth = Math.Max(1, value); }
        }

        /// <summary>
        /// Hidden string form of the shading color, saved and restored through SerializableColor.
        /// </summary>
        [Browsable(false)]
        public string ShadingColor0Serialize
        {
            get { return Gui.Design.SerializableColor.ToString(shadingColor); }
            set { shadingColor = Gui.Design.SerializableColor.FromString(value); }
        }

        [Description("The color of the slices inner area shading.")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("3. Shading - Color")]
        public Color ShadingColor
        {
            get { return shadingColor; }
            set { shadingColor = value; }
        }

        [Description("The opacity (brightness) of the border line. Valid values are 0 to 255.")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("3. Shading - Opacity")]
        public int ShadingOpacity0
        {
            get { return shadingOpacity; }
            // Passed unchanged to AcmeColor.Create when the shading brush is built.
            set { shadingOpacity = value; }
        }

        [Category("Parameters")]
        [Gui.Design.DisplayName("4. Show - Title")]
        [Description("Set to true to show the slice title, false to hide.")]
        public bool ShowTitle
        {
            get { return showTitle; }
            set { showTitle = value; }
        }

        [Description("Set to true to show the slice start and end times, false to hide.")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("4. Show - Time Span")]
        public bool ShowRange
        {
            get { return showRange; }
            set { showRange = value; }
        }

        [Gui.Design.DisplayName("5. Sound - Alert, Enter")]
        [TypeConverter(typeof(SoundCollectionConverter))]
        [Category("Parameters")]
        [Description("Sets the sound to be played when the slice is entered. Set to 'None' for no sound.")]
        public string BeginAlert
        {
            // The value "None" suppresses the sound; any other name goes to AcmeUtils.SoundOff.
            get { return startAlert; }
            set { startAlert = value; }
        }

        [Category("Acme Market Analytics")]
        [Description("The version of this indicator or study.")]
        [XmlIgnore()]
        public string Version { get { return AcmeVersion.ForType(GetType()); } }

        [Category("Acme Market Analytics")]
        [Description("Summary of your current license information.")]
        [Gui.Design.DisplayName("License Summary")]
        [XmlIgnore()]
        public string Summary { get { return L2Cache.Summary; } }
        #endregion
    }
}
