/*
 * Finds swing highs and lows (fractals) in the bar series, marks each with a dot and its price,
 * and can track each one as "naked" until a later bar trades back to its price. OnBarUpdate tests
 * the bar that is period bars back with IsPeak and IsValley. Hits go into two dictionaries keyed
 * by absolute bar index, and both dictionaries hold the same AFractal objects. It then walks the
 * naked set and marks as covered, and removes, any fractal the current bar reaches. Plot rereads
 * the stored fractals on each repaint and draws markers, prices, horizontal lines and arrow-shaped
 * price tags. Nothing is detected or drawn while refID is zero.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using VendorLicense;
using NinjaTrader;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Design;
using NinjaTrader.Gui.Chart;
using DisplayNameAttribute = NinjaTrader.Gui.Design.DisplayNameAttribute;
#endregion

namespace NinjaTrader.Indicator
{
    /// <summary>
    /// The methods run in this order: Initialize sets chart behaviour and the shared StringFormat,
    /// OnStartUp builds the dictionaries, pen, brush and font from the current settings,
    /// OnBarUpdate fills and updates the dictionaries, Plot draws them, and OnTermination disposes
    /// the drawing objects.
    /// </summary>
    [Description("")]
    public sealed class AcmeFractals : Indicator
    {
        /// <summary>
        /// One detected swing point. The same instance sits in fractals and, while uncovered, in
        /// nakedFractals, so covering it in OnBarUpdate is visible to Plot through fractals.
        /// </summary>
        internal class AFractal
        {
            /// <summary>
            /// Absolute bar index of the swing bar (CurrentBar - period when found), and the key
            /// under which it is stored in both dictionaries.
            /// </summary>
            internal int AnchorBar;
            internal bool TerminatedInGap;
            internal AFType Type;
            internal double Price;
            /// <summary>
            /// Bar index at which price reached the fractal. It stays Int32.MaxValue while the
            /// fractal is naked, and Plot reads it only once IsNaked is false.
            /// </summary>
            internal int TerminationBar = Int32.MaxValue;
            /// <summary>
            /// Cleared when the fractal is covered, at the same moment TerminationBar is set and
            /// the entry leaves nakedFractals.
            /// </summary>
            internal bool IsNaked = true;

            internal AFractal(int ab, AFType ft, double p)
            {
                this.AnchorBar = ab;
                this.Type = ft;
                this.Price = p;
            }
        }

        /// <summary>
        /// OnBarUpdate creates fractals only as Peak or Valley, and Plot skips any fractal that is
        /// neither.
        /// </summary>
        internal enum AFType
        {
            None,
            Peak,
            Valley,
        }

        // user-adjustable values
        private int period = 3;
        private bool showNakedFractals = true;
        private bool showNakedFractalLabels = true;
        private bool showCoveredFractals = true;
        private bool showFractalPrices = true;
        private bool extendThroughGaps = true;
        /// <summary>
        /// Sound names passed to AcmeUtils.SoundOff when a fractal is covered live; an empty name
        /// or "None" turns that alert off.
        /// </summary>
        private string peakCoveredSound = "AF-HighFractalCovered.wav";
        private string valleyCoveredSound = "AF-LowFractalCovered.wav";

        /// <summary>
        /// Peak and valley colours tint the markers and prices. The naked colours, combined with
        /// lineOpacity, tint the lines and the tag outlines.
        /// </summary>
        private Color peakColor = Color.Lime;
        private Color valleyColor = Color.Red;
        private Color nakedPeakColor = Color.Green;
        private Color nakedValleyColor = Color.DarkRed;

        /// <summary>
        /// Width, style and font size are copied into the pen and font in OnStartUp, so later
        /// changes reach the drawing only after the next start.
        /// </summary>
        private int lineWidth = 1;
        private int lineOpacity = 128;
        private float labelFontSize = 8.5f;
        /// <summary>
        /// Vertical pixel offset of the marker from the fractal price; the price text sits a
        /// further markerSize + 6 pixels out.
        /// </summary>
        private int markerSpacing = 12;
        private float markerSize = 4f;

        // internal variables
        private DashStyle lineStyle;
        private Font labelFont;
        private Pen nakedFractalPen;
        private SolidBrush labelBrush;
        private StringFormat centerFormat;
        /// <summary>
        /// Every fractal found, keyed by AnchorBar. An entry is removed only when a later tick of
        /// the same bar no longer shows the swing.
        /// </summary>
        private Dictionary<int, AFractal> fractals;
        /// <summary>
        /// Fractals not yet reached by price. This set is filled only when showNakedFractals is
        /// true.
        /// </summary>
        private Dictionary<int, AFractal> nakedFractals;

        /// <summary>
        /// Passed by reference to L2Cache.Try in OnStartUp; while it stays zero, OnBarUpdate and
        /// Plot return at once.
        /// </summary>
        protected long refID = 0;

        #region Initialization

        protected override void Initialize()
        {
            // With naked fractals shown, the indicator runs on every tick, so covering and its
            // sound happen within the bar; otherwise only closed bars are processed.
            CalculateOnBarClose = !showNakedFractals;

            Overlay = true;
            PriceTypeSupported = false;

            centerFormat = new StringFormat();
            centerFormat.Alignment = StringAlignment.Center;
            centerFormat.LineAlignment = StringAlignment.Center;
            centerFormat.Trimming = StringTrimming.None;
            // Shared by Plot for centred, unwrapped text in both the price labels and the tags.
            centerFormat.FormatFlags = StringFormatFlags.NoWrap;
        }

        protected override void OnStartUp()
        {
            L2Cache.Try(this, 2, ref refID);

            fractals = new Dictionary<int, AFractal>();
            nakedFractals = new Dictionary<int, AFractal>();

            nakedFractalPen = new Pen(Color.Empty, lineWidth);
            nakedFractalPen.DashStyle = lineStyle;

            labelBrush = new SolidBrush(Color.Empty);
            // The size is in pixels, so LabelFontSize is a pixel height.
            labelFont = new Font("Segoe UI", labelFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Each object is null-checked so disposal still works if it was never created.
        /// </summary>
        protected override void OnTermination()
        {
            if (labelFont != null)
                labelFont.Dispose();

            if (nakedFractalPen != null)
                nakedFractalPen.Dispose();

            if (labelBrush != null)
                labelBrush.Dispose();

            if (centerFormat != null)
                centerFormat.Dispose();
        }

        #endregion

        #region Methods

        protected override void OnBarUpdate()
        {
            // Nothing runs until refID is nonzero and enough bars exist for the look-back that
            // IsPeak and IsValley read on both sides of the candidate bar, up to 2 x period + 3
            // bars back for a flat top or bottom.
            if ((refID == 0) || (CurrentBar < Math.Max(period * 3, period * 2 + 3)))
                return;

            // With period 3 the guard passes from CurrentBar 9 (the larger of 9 and 9). With
            // period 2 it passes from 7, because 2 x 2 + 3 exceeds 2 x 3.
            AFractal nf = null;
            // Turns the bars-ago offset of the tested bar into an absolute bar index, so keys stay
            // stable as new bars arrive; for example, period 3 at CurrentBar 50 tests bar 47.
            int idx = CurrentBar - period;

            if (IsPeak(period, peakColor))
            {
                nf = new AFractal(
                    idx,
                    AFType.Peak,
                    High[period]
                );
            }

            // Tested after the peak, so a bar that passes both tests is stored as a valley.
            if (IsValley(period, valleyColor))
            {
                nf = new AFractal(
                    idx,
                    AFType.Valley,
                    Low[period]
                );
            }

            if (nf != null)
            {
                // With per-tick updates the same bar is tested many times. The key check keeps the
                // first AFractal, with its IsNaked state, rather than replacing it.
                if (!fractals.ContainsKey(idx))
                {
                    fractals.Add(idx, nf);
                }

                if (showNakedFractals)
                {
                    if (!nakedFractals.ContainsKey(idx))
                    {
                        nakedFractals.Add(idx, nf);
                    }
                }
            }
            else
            {
                // A later tick of the same bar that breaks the swing drops the bar's fractal.
                fractals.Remove(idx);
                nakedFractals.Remove(idx);
            }

            // The current bar is checked against every naked fractal, including one added just
            // above.
            if (showNakedFractals && nakedFractals.Count > 0)
            {
                AFractal fractal;
                // The keys are copied first because entries are removed inside the loop, and
                // removing from a Dictionary while enumerating it throws.
                int[] idxs = new int[nakedFractals.Count];
                nakedFractals.Keys.CopyTo(idxs, 0);

                foreach (int i in idxs)
                {
                    fractal = nakedFractals[i];

                    // A peak is reached once the current high touches or passes its price.
                    if ((fractal.Type == AFType.Peak) && (High[0] >= fractal.Price))
                    {
                        bool covered = false;

                        // With extendThroughGaps the bar must also span the price, with its low at
                        // or below it. For a peak at 100, a bar trading 101–103 leaves the fractal
                        // naked and a bar trading 99–101 covers it. With the option off, the
                        // gapping bar covers it as well.
                        if (extendThroughGaps)
                        {
                            if (Low[0] <= fractal.Price)
                            {
                                fractal.IsNaked = false;
                                fractal.TerminationBar = CurrentBar;
                                nakedFractals.Remove(fractal.AnchorBar);
                                covered = true;
                            }
                        }
                        else
                        {
                            fractal.IsNaked = false;
                            fractal.TerminationBar = CurrentBar;
                            nakedFractals.Remove(fractal.AnchorBar);
                            covered = true;
                        }

                        // Sounds play only on live bars and never while historical data is
                        // processed, and only when this bar actually covered the fractal.
                        if (!Historical)
                        {
                            if (covered && (!String.IsNullOrEmpty(peakCoveredSound) && (peakCoveredSound != "None")))
                            {
                                AcmeUtils.SoundOff(peakCoveredSound);
                            }
                        }
                    }
                    else if ((fractal.Type == AFType.Valley) && (Low[0] <= fractal.Price))
                    {
                        // This mirrors the peak case. A valley is reached when the low touches or
                        // passes its price, and with extendThroughGaps the high must also reach
                        // it.
                        bool covered = false;

                        if (extendThroughGaps)
                        {
                            if (High[0] >= fractal.Price)
                            {
                                fractal.IsNaked = false;
                                fractal.TerminationBar = CurrentBar;
                                nakedFractals.Remove(fractal.AnchorBar);
                                covered = true;
                            }
                        }
                        else
                        {
                            fractal.IsNaked = false;
                            fractal.TerminationBar = CurrentBar;
                            nakedFractals.Remove(fractal.AnchorBar);
                            covered = true;
                        }

                        if (!Historical)
                        {
                            if (covered && (!String.IsNullOrEmpty(valleyCoveredSound) && (valleyCoveredSound != "None")))
                            {
                                AcmeUtils.SoundOff(valleyCoveredSound);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws all stored fractals in pixel space on each repaint. The smoothing and text
        /// settings changed here are restored in the finally block, so other chart drawing keeps
        /// its own settings.
        /// </summary>
        public override void Plot(Graphics graphics, Rectangle bounds, double min, double max)
        {
            if (refID == 0)
                return;

            SmoothingMode smoothing = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            TextRenderingHint textRender = graphics.TextRenderingHint;
            graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

            try
            {
                float fx;
                float fy;
                float fyPrice;
                float fyMarker;
                string price;
                Color priceColor;

                foreach (AFractal f in fractals.Values)
                {
                    fx = ChartControl.GetXByBarIdx(Bars, f.AnchorBar);
                    fy = ChartControl.GetYByValue(this, f.Price);

                    fyPrice = fy;
                    fyMarker = fy;

                    // Only the right edge is checked, so fractals to the left of the view are
                    // still processed.
                    if (fx > bounds.Right)
                        continue;

                    price = Instrument.MasterInstrument.FormatPrice(f.Price);

                    priceColor = Color.Empty;

                    // Screen y grows downward, so a peak subtracts to place its marker and price
                    // above the bar and a valley adds to place them below. With spacing 12 and
                    // size 4, the marker centre is 12 px and the price 22 px from the fractal
                    // price.
                    if (f.Type == AFType.Peak)
                    {
                        fyPrice -= markerSpacing + markerSize + 6;
                        fyMarker -= markerSpacing;
                        priceColor = peakColor;
                    }
                    else if (f.Type == AFType.Valley)
                    {
                        fyPrice += markerSpacing + markerSize + 6;
                        fyMarker += markerSpacing;
                        priceColor = valleyColor;
                    }
                    else continue;
                   
                    // A MarkerSize of 0 hides the dot, and the setter turns negative values into
                    // 0.
                    if (markerSize > 0)
                    {
                        labelBrush.Color = priceColor;
                        graphics.FillEllipse(labelBrush, fx - (markerSize / 2), fyMarker - (markerSize / 2), markerSize, markerSize);
                    }

                    if (showFractalPrices)
                    {
                        labelBrush.Color = priceColor;
                        graphics.DrawString(price, labelFont, labelBrush, fx, fyPrice, centerFormat);
                    }

                    if (showNakedFractals)
                    {
                        // The line ends at the right edge while the fractal is naked, otherwise at
                        // the bar that covered it.
                        float nfx = f.IsNaked ? bounds.Right : ChartControl.GetXByBarIdx(Bars, f.TerminationBar);
                        Color nfColor = Color.Empty;

                        if (f.Type == AFType.Peak)
                        {
                            // lineOpacity is passed with the naked colour to AcmeColor.Create to
                            // get the line and tag outline colour.
                            nfColor = AcmeColor.Create(lineOpacity, nakedPeakColor);
                        }
                        else if (f.Type == AFType.Valley)
                        {
                            nfColor = AcmeColor.Create(lineOpacity, nakedValleyColor);
                        }
                        else continue;

                        // A covered fractal keeps its line, from anchor to covering bar, only when
                        // showCoveredFractals is on.
                        if (f.IsNaked || (!f.IsNaked && showCoveredFractals))
                        {
                            nakedFractalPen.Color = nfColor;
                            graphics.DrawLine(nakedFractalPen, fx, fy, nfx, fy);
                        }

                        // Tags are drawn only for naked fractals, at the right edge where their
                        // line ends.
                        if (showNakedFractalLabels && f.IsNaked)
                        {
                            SizeF labelSize = graphics.MeasureString(price, labelFont);

                            // The tag is the measured text plus 10% and ends lineWidth pixels left
                            // of the line end. For example, text measuring 40 x 12 px gives a 44 x
                            // 13 tag.
                            int tagWidth = (int)(labelSize.Width * 1.1f);
                            int tagHeight = (int)(labelSize.Height * 1.1f);
                            RectangleF priceLabelBounds = new RectangleF(nfx - (tagWidth + lineWidth), fy - (tagHeight / 2f), tagWidth, tagHeight);

                            // The fifth point forms a left-pointing tip that sticks out by 10% of
                            // the tag width, which is 4.4 px for a 44 px tag.
                            float outline = priceLabelBounds.Width * 0.1f;
                            PointF[] pnts = new PointF[]{
                                new PointF(priceLabelBounds.X, priceLabelBounds.Y),
                                new PointF(priceLabelBounds.Right, priceLabelBounds.Y),
                                new PointF(priceLabelBounds.Right, priceLabelBounds.Bottom),
                                new PointF(priceLabelBounds.X, priceLabelBounds.Bottom),
                                new PointF(priceLabelBounds.X - outline, priceLabelBounds.Y + (priceLabelBounds.Height / 2))
                            };

                            // The background fill covers the part of the line behind the tag
                            // before the text and outline are drawn on top.
                            labelBrush.Color = ChartControl.BackColor;
                            graphics.FillPolygon(labelBrush, pnts);

                            labelBrush.Color = priceColor;
                            graphics.DrawString(price, labelFont, labelBrush, priceLabelBounds, centerFormat);

                            nakedFractalPen.Color = nfColor;
                            graphics.DrawPolygon(nakedFractalPen, pnts);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Drawing errors are logged rather than rethrown, and the finally block still
                // restores the graphics settings.
                Log(e.Message, LogLevel.Error);
            }
            finally
            {
                graphics.SmoothingMode = smoothing;
                graphics.TextRenderingHint = textRender;
            }

            base.Plot(graphics, bounds, min, max);
        }

        /// <summary>
        /// Decides whether the bar period bars back is a swing high. It counts how many of the
        /// period bars on each side that bar strictly exceeds, and all 2 x period must pass. When
        /// the high ties with up to three older bars, the older-side count starts from the oldest
        /// tied bar, so a flat top can still qualify. Example: with period 3 and highs 7 8 9 10 9 8
        /// 7 (newest first), the 10 beats all six, j1 = 6, and it is a peak.
        /// </summary>
        private bool IsPeak(int period, Color color)
        {
            int j = 0;
            int j1 = 0;

            // Four equal highs: the candidate is compared with the newer bars, and the oldest tied
            // bar (period + 3) with the period bars older than it.
            if ((High[period] == High[period + 1])
            && (High[period] == High[period + 2])
            && (High[period] == High[period + 3]))
            {
                for (j = 1; j <= period; j++)
                {
                    if ((j == period && High[period + 3] > High[period + 3 + j])
                    || (j != period && High[period + 3] > High[period + 3 + j]))
                    {
                        j1++;
                    }

                    if ((j == period && High[period] > High[period - j])
                    || (j != period && High[period] > High[period - j]))
                    {
                        j1++;
                    }
                }
            }
            else if ((High[period] == High[period + 1])
                     && (High[period] == High[period + 2]))
            {
                // Three equal highs: the older-side count starts from bar period + 2.
                for (j = 1; j <= period; j++)
                {
                    if ((j == period && High[period + 2] > High[period + 2 + j])
                    || (j != period && High[period + 2] > High[period + 2 + j]))
                    {
                        j1++;
                    }

                    if ((j == period && High[period] > High[period - j])
                    || (j != period && High[period] > High[period - j]))
                    {
                        j1++;
                    }
                }
            }
            else if (High[period] == High[period + 1])
            {
                // Two equal highs: the older-side count starts from bar period + 1.
                for (j = 1; j <= period; j++)
                {
                    if ((j == period && High[period + 1] > High[period + 1 + j])
                    || (j != period && High[period + 1] > High[period + 1 + j]))
                    {
                        j1++;
                    }

                    if ((j == period && High[period] > High[period - j])
                    || (j != period && High[period] > High[period - j]))
                    {
                        j1++;
                    }
                }
            }
            else
            {
                // No tie: a plain comparison with the period bars on each side. In every branch
                // the newer side uses a strict >, so a newer bar within period bars that has an
                // equal high keeps the count short.
                for (j = 1; j <= period; j++)
                {
                    if ((j == period && High[period] > High[period + j])
                    || (j != period && High[period] > High[period + j]))
                    {
                        j1++;
                    }

                    if ((j == period && High[period] > High[period - j])
                    || (j != period && High[period] > High[period - j]))
                    {
                        j1++;
                    }
                }
            }

            // First fallback, which allows a dip inside a four-bar top. The candidate must be at
            // least the next two older highs and equal the third; for example, 10 followed by
            // older highs 9.5, 9.8 and 10 measures the older side from that last 10. j1 is reset
            // either way, so a non-matching pattern leaves 0.
            if (j1 < period * 2)
            {
                j1 = 0; // default failure
                if ((High[period] >= High[period + 1])
                && (High[period] >= High[period + 2])
                && (High[period] == High[period + 3]))
                {
                    for (j = 1; j <= period; j++)
                    {
                        if ((j == period && High[period + 3] > High[period + 3 + j])
                        || (j != period && High[period + 3] > High[period + 3 + j]))
                        {
                            j1++;
                        }

                        if ((j == period && High[period] > High[period - j])
                        || (j != period && High[period] > High[period - j]))
                        {
                            j1++;
                        }
                    }
                }
            }

            if (j1 < period * 2) // 2nd failsafe
            {
                j1 = 0; // reset fail
                // The same idea over three bars: the candidate is at least the next older high and
                // equals the one after it, and the older side is measured from period + 2.
                if ((High[period] >= High[period + 1])
                    && (High[period] == High[period + 2]))
                {
                    for (j = 1; j <= period; j++)
                    {
                        if ((j == period && High[period + 2] > High[period + 2 + j])
                        || (j != period && High[period + 2] > High[period + 2 + j]))
                        {
                            j1++;
                        }

                        if ((j == period && High[period] > High[period - j])
                        || (j != period && High[period] > High[period - j]))
                        {
                            j1++;
                        }
                    }
                }
            }

            return (j1 >= period * 2);
        }

        /// <summary>
        /// Mirror of IsPeak for swing lows. The candidate must be strictly below all period bars on
        /// each side, with the same tie handling and fallbacks. Example: with period 3 and lows 7 6
        /// 5 4 5 6 7, the 4 is lower than all six, so it is a valley.
        /// </summary>
        private bool IsValley(int period, Color color)
        {
            int j = 0;
            int j1 = 0;

            // Up to four equal lows: the older-side count starts from the oldest tied bar.
            if ((Low[period] == Low[period + 1])
            && (Low[period] == Low[period + 2])
            && (Low[period] == Low[period + 3]))
            {
                for (j = 1; j <= period; j++)
                {
                    if ((j == period && Low[period + 3] < Low[period + 3 + j])
                    || (j != period && Low[period + 3] < Low[period + 3 + j]))
                    {
                        j1++;
                    }

                    if ((j == period && Low[period] < Low[period - j])
                    || (j != period && Low[period] < Low[period - j]))
                    {
                        j1++;
                    }
                }
            }
            else if ((Low[period] == Low[period + 1])
                     && (Low[period] == Low[period + 2]))
            {
                for (j = 1; j <= period; j++)
                {
                    if ((j == period && Low[period + 2] < Low[period + 2 + j])
                    || (j != period && Low[period + 2] < Low[period + 2 + j]))
                    {
                        j1++;
                    }

                    if ((j == period && Low[period] < Low[period - j])
                    || (j != period && Low[period] < Low[period - j]))
                    {
                        j1++;
                    }
                }
            }
            else if (Low[period] == Low[period + 1])
            {
                for (j = 1; j <= period; j++)
                {
                    if ((j == period && Low[period + 1] < Low[period + 1 + j])
                    || (j != period && Low[period + 1] < Low[period + 1 + j]))
                    {
                        j1++;
                    }

                    if ((j == period && Low[period] < Low[period - j])
                    || (j != period && Low[period] < Low[period - j]))
                    {
                        j1++;
                    }
                }
            }
            else
            {
                for (j = 1; j <= period; j++)
                {
                    if (( j == period && Low[period] < Low[period + j])
                    || (j != period && Low[period] < Low[period + j]))
                    {
                        j1++;
                    }

                    if ((j == period && Low[period] < Low[period - j])
                    || (j != period && Low[period] < Low[period - j]))
                    {
                        j1++;
                    }
                }
            }

            // The fallbacks accept a bump inside a flat bottom, mirroring the peak fallbacks, with
            // <= and == on Low.
            if (j1 < period * 2)
            {
                j1 = 0; // reset fail
                if ((Low[period] <= Low[period + 1])
                    && (Low[period] <= Low[period + 2])
                    && (Low[period] == Low[period + 3]))
                {
                    for (j = 1; j <= period; j++)
                    {
                        if ((j == period && Low[period + 3] < Low[period + 3 + j])
                        || (j != period && Low[period + 3] < Low[period + 3 + j]))
                        {
                            j1++;
                        }

                        if ((j == period && Low[period] < Low[period - j])
                        || (j != period && Low[period] < Low[period - j]))
                        {
                            j1++;
                        }
                    }
                }
            }

            if (j1 < period * 2) // 2nd failsafe
            {
                j1 = 0; // reset fail
                if ((Low[period] <= Low[period + 1])
                    && (Low[period] == Low[period + 2]))
                {
                    for (j = 1; j <= period; j++)
                    {
                        if ((j == period && Low[period + 2] < Low[period + 2 + j])
                        || (j != period && Low[period + 2] < Low[period + 2 + j]))
                        {
                            j1++;
                        }

                        if ((j == period && Low[period] < Low[period - j])
                        || (j != period && Low[period] < Low[period - j]))
                        {
                            j1++;
                        }
                    }
                }
            }

            return (j1 >= period * 2);
        }

        #endregion

        #region Properties

        #region Parameters

        /// <summary>
        /// Each colour setting is paired with a Serialize property below that carries it as a
        /// string through SerializableColor. Browsable(false) keeps that string out of the property
        /// grid.
        /// </summary>
        [Description("Sets the color of the peak fractal markers and price displays.")]
        [Category("Parameters")]
        [DisplayName("0. Color - Fractals, Peak")]
        public Color PeakColorColor
        {
            get { return peakColor; }
            set { peakColor = value; }
        }

        [Browsable(false)]
        public string PeakColorSerialize
        {
            get { return SerializableColor.ToString(peakColor); }
            set { peakColor = SerializableColor.FromString(value); }
        }

        [Description("Sets the color of the valley fractal markers and price displays.")]
        [Category("Parameters")]
        [DisplayName("0. Color - Fractals, Valley Line")]
        public Color ValleyColor
        {
            get { return valleyColor; }
            set { valleyColor = value; }
        }

        [Browsable(false)]
        public string ValleyColorSerialize
        {
            get { return SerializableColor.ToString(valleyColor); }
            set { valleyColor = SerializableColor.FromString(value); }
        }

        [Description("Sets the color of naked peak fractal lines and price displays.")]
        [Category("Parameters")]
        [DisplayName("0. Color - Naked Fractals, Peak Line")]
        public Color NakedPeakColor
        {
            get { return nakedPeakColor; }
            set { nakedPeakColor = value; }
        }

        [Browsable(false)]
        public string NakedPeakColorSerialize
        {
            get { return SerializableColor.ToString(nakedPeakColor); }
            set { nakedPeakColor = SerializableColor.FromString(value); }
        }

        [Description("Sets the color of naked valley fractal lines and price displays.")]
        [Category("Parameters")]
        [DisplayName("0. Color - Naked Fractals, Valley")]
        public Color NakedValleyColor
        {
            get { return nakedValleyColor; }
            set { nakedValleyColor = value; }
        }

        [Browsable(false)]
        public string NakedValleyColorSerialize
        {
            get { return SerializableColor.ToString(nakedValleyColor); }
            set { nakedValleyColor = SerializableColor.FromString(value); }
        }

        [Description("The size of the font (in pixels) used display fractal prices, if shown")]
        [Category("Parameters")]
        [DisplayName("1. Fractals - Font Size, Labels")]
        public float LabelFontSize
        {
            get { return labelFontSize; }
            // Kept at 3 pixels or more; it takes effect when OnStartUp builds the font.
            set { labelFontSize = Math.Max(3, value); }
        }

        [Description("The size of the of the glyph (in pixels) used to mark the fractals. Set to zero to hide.")]
        [Category("Parameters")]
        [DisplayName("1. Fractals - Markers, Size")]
        public float MarkerSize
        {
            get { return markerSize; }
            // Zero hides the markers, and negative values become zero.
            set { markerSize = Math.Max(0, value); }
        }

        [Description("The distance (in pixels) of the fractal markers from the price bars.")]
        [Category("Parameters")]
        [DisplayName("1. Fractals - Markers, Spacing")]
        public int MarkerSpacing
        {
            get { return markerSpacing; }
            // Keeps at least 1 pixel between the price and the marker.
            set { markerSpacing = Math.Max(1, value); }
        }

        [Description("Sets the fractal period, which is the minimum number of bars that must occur between fractals.")]
        [Category("Parameters")]
        [DisplayName("1. Fractals - Period")]
        public int Period
        {
            get { return period; }
            // The minimum is 2. A larger period raises the number of bars needed before detection
            // starts and how far IsPeak and IsValley look back.
            set { period = Math.Max(2, value); }
        }

        [Description("Sets the width of the naked fractal lines, if shown.")]
        [Category("Parameters")]
        [DisplayName("2. Naked Fractals - Line Width")]
        public int LineWidth
        {
            get { return lineWidth; }
            // At least 1. It also sets the gap between a tag and the end of its line in Plot.
            set { lineWidth = Math.Max(1, value); }
        }

        [Description("Sets the width of the naked fractal lines, if shown. Valid range is 0 to 255.")]
        [Category("Parameters")]
        [DisplayName("2. Naked Fractals - Line Opacity")]
        public int LineOpacity
        {
            get { return lineOpacity; }
            // Negative values become 0, and the value is passed to AcmeColor.Create with the naked
            // colours.
            set { lineOpacity = Math.Max(0, value); }
        }

        [Description("Sets the line style of the naked fractal lines, if shown.")]
        [Category("Parameters")]
        [DisplayName("2. Naked Fractals - Line Style")]
        public DashStyle LineStyle
        {
            get { return lineStyle; }
            // Read only in OnStartUp, when the pen is created.
            set { lineStyle = value; }
        }

        [Description("Set to true to extend naked fractals through price gaps, if shown. Set to false to terminate naked fractal lines in a gap.")]
        [Category("Parameters")]
        [DisplayName("2. Naked Fractals - Extend Through Gaps")]
        public bool ExtendThroughGaps
        {
            get { return extendThroughGaps; }
            // Decides whether a bar that gaps past a naked fractal covers it; see the covering
            // loop in OnBarUpdate.
            set { extendThroughGaps = value; }
        }

        [Description("Set to true to display naked fractals, false to hide.")]
        [Category("Parameters")]
        [DisplayName("3. Show - Naked Fractals")]
        public bool ShowNakedFractals
        {
            get { return showNakedFractals; }
            // Also decides in Initialize whether the indicator runs per tick. It controls whether
            // the naked set is kept in OnBarUpdate and whether any line or tag is drawn in Plot.
            set { showNakedFractals = value; }
        }

        [Description("Sets to true to show naked fractal price labels, false to hide. Ignored when naked fractal lines not shown.")]
        [Category("Parameters")]
        [DisplayName("3. Show - Naked Fractals, Price Labels")]
        public bool ShowNakedFractalLabels
        {
            get { return showNakedFractalLabels; }
            // Read only inside the showNakedFractals block of Plot.
            set { showNakedFractalLabels = value; }
        }

        [Description("Set to true to display previously 'covered' (no longer naked) lines, false to hide. ")]
        [Category("Parameters")]
        [DisplayName("3. Show - Covered Fractals")]
        public bool ShowCoveredFractals
        {
            get { return showCoveredFractals; }
            // Affects only covered fractals; naked ones always get their line when
            // ShowNakedFractals is on.
            set { showCoveredFractals = value; }
        }

        [Description("Set to true to display fractal prices, false to hide.")]
        [Category("Parameters")]
        [DisplayName("3. Show - Fractal Prices")]
        public bool ShowFractalPrices
        {
            get { return showFractalPrices; }
            // Hides only the price next to the marker; the tags on naked lines are governed by
            // ShowNakedFractalLabels.
            set { showFractalPrices = value; }
        }

        [TypeConverter(typeof(SoundCollectionConverter))]
        [Description("Sets the audio alert to be played when a peak fractal is is covered/closed, if configured to do so.")]
        [Category("Parameters")]
        [DisplayName("4. Sound - Naked Fractal Covered, Peak")]
        public string PeakCoveredSound
        {
            // Set to "None" or leave empty to play no sound when a peak is covered.
            get { return peakCoveredSound; }
            set { peakCoveredSound = value; }
        }

        [TypeConverter(typeof(SoundCollectionConverter))]
        [Description("Sets the audio alert to be played when a valley fractal is is covered/closed, if configured to do so.")]
        [Category("Parameters")]
        [DisplayName("4. Sound - Naked Fractal Covered, Valley")]
        public string ValleyCoveredSound
        {
            // Set to "None" or leave empty to play no sound when a valley is covered.
            get { return valleyCoveredSound; }
            set { valleyCoveredSound = value; }
        }
        #endregion

        /// <summary>
        /// XmlIgnore keeps these computed read-only values out of saved settings.
        /// </summary>
        [Description("The version of this indicator or study.")]
        [Category("Acme Market Analytics")]
        [XmlIgnore]
        public string Version => AcmeVersion.ForType(this.GetType());

        [Description("Summary of your current license information.")]
        [Category("Acme Market Analytics")]
        [DisplayName("License Summary")]
        [XmlIgnore]
        public string Summary => L2Cache.Summary;

        #endregion
    }
}
