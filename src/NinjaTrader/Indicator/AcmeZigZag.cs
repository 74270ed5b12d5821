/*
 * Finds zigzag swing pivots in either the input series or the bar highs and lows, draws them on
 * the price chart as connected segments with text labels, and can write swing statistics to a
 * delimited text file. OnStartUp builds the data series, drawing objects and export path.
 * OnBarUpdate confirms a pivot one bar late and stores its price at that bar in highZigZags or
 * lowZigZags, erasing the earlier pivot when a swing in the same direction extends. Plot reads
 * those series back, joins consecutive nonzero pivots with a path and labels each one; on its
 * first pass over all bars it hands pivots to Export. OnBarUpdate and Plot both do nothing while
 * refID, which L2Cache.Try receives by reference, is still 0.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using VendorLicense;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Design;
using NinjaTrader.Gui.Chart;

namespace NinjaTrader.Indicator
{
    /// <summary>
    /// Acme Market Analytic's ZigZag is a zigzag indicator with enhanced features to allow
    /// extended time and sales analysis.
    /// </summary>
    public class AcmeZigZag : Indicator
    {
        // Export data folder
        string fieldSeparator = AcmeUtils.FIELD_DELIMITER;
        /// <summary>
        /// Number of decimals implied by TickSize, set in OnStartUp and used by FormatRow to print
        /// prices and sizes.
        /// </summary>
        private int tickDecimals;
        /// <summary>
        /// Defaults to an AcmeZigZag subfolder of the user's Personal folder, ending in a separator
        /// so a file name can be appended directly.
        /// </summary>
        private string exportFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "AcmeZigZag" + Path.DirectorySeparatorChar;
        /// <summary>
        /// Full path of the export file, built in OnStartUp only when exporting is enabled.
        /// </summary>
        private string exportFile;

        /// <summary>
        /// Turns statistics export on; read in OnStartUp to prepare the file path and in Plot and
        /// Export to decide whether to write.
        /// </summary>
        private bool exportStatistics;
        /// <summary>
        /// Set after the first successful export call has created the folder, cleared the old file
        /// and written the header, so these steps run once per run.
        /// </summary>
        private bool exportInitialized;
        /// <summary>
        /// Absolute bar indexes of pivots already written, so a pivot is exported at most once.
        /// </summary>
        private HashSet<int> exportedZZs;

        /// <summary>
        /// True until the first Plot call finishes; that first pass walks every bar so that all
        /// labels are computed and every historical pivot can be exported.
        /// </summary>
        private bool isFirstRendering = true;

        /// <summary>
        /// Required swing size, read as percent or points depending on swingType; the property
        /// setter keeps it at 0 or above.
        /// </summary>
        private double swingValue = 0.5;
        /// <summary>
        /// Absolute bar index of the latest pivot, or -1 before any pivot exists; converted to
        /// bars-ago as CurrentBar - lastSwingIdx when that pivot is erased.
        /// </summary>
        private int lastSwingIdx = -1;

        /// <summary>
        /// Price of the latest high pivot, copied into zzHighs on every bar until a newer high
        /// pivot replaces it.
        /// </summary>
        private double currentZigZagHigh;
        /// <summary>
        /// Price of the latest low pivot, copied into zzLows on every bar until a newer low pivot
        /// replaces it.
        /// </summary>
        private double currentZigZagLow;

        private Color zzhColor = Color.Lime;
        private Color zzlColor = Color.Red;

        /// <summary>
        /// Chooses whether labels show swing size in ticks or in points.
        /// </summary>
        private AZZSizeDisplay sizeDisplay;
        /// <summary>
        /// Chooses whether swingValue is measured as a percent of the last pivot price or as an
        /// absolute price distance.
        /// </summary>
        private AZZSwingType swingType;

        // Internals
        private DataSeries highZigZags;
        /// <summary>
        /// Holds a low pivot price only on the pivot bar and 0.0 on all other bars; Plot,
        /// GetMinMaxValues and LowBar treat a nonzero value as a pivot.
        /// </summary>
        private DataSeries lowZigZags;

        /// <summary>
        /// Carries the latest high pivot price forward on every bar, so each bar knows the most
        /// recent swing high.
        /// </summary>
        private DataSeries zzHighs;
        /// <summary>
        /// Carries the latest low pivot price forward on every bar.
        /// </summary>
        private DataSeries zzLows;

        /// <summary>
        /// Price of the most recent pivot; both the reversal magnitude tests and the extension
        /// tests measure from it.
        /// </summary>
        private double lastSwingPrice;
        /// <summary>
        /// Current swing direction: 1 after a high pivot, -1 after a low pivot, 0 before the first
        /// pivot, when either direction may start.
        /// </summary>
        private int trendDir;
        /// <summary>
        /// When true, swing highs come from High and swing lows from Low; otherwise both come from
        /// Input.
        /// </summary>
        private bool useHighLow;

        // Label and Line stuff
        #region Label-Line-Stuff
        private SolidBrush labelBrush;
        /// <summary>
        /// Label text height in pixels; it also serves as the unit of vertical spacing when Plot
        /// positions the labels.
        /// </summary>
        private float labelFontSize = 8f;
        private StringFormat centerFormat;
        private Font labelFont;
        private bool labelFontBold;
        /// <summary>
        /// Extra pixels added to the label distance from the bar; a negative value brings labels
        /// closer.
        /// </summary>
        private int labelOffset;

        private Color lineColor = Color.Silver;
        private int lineWidth = 1;
        /// <summary>
        /// Alpha for the segment line, combined with lineColor when the pen is built in OnStartUp.
        /// </summary>
        private int lineOpacity = 255;
        private Pen linePen;
        private DashStyle lineStyle;
        #endregion

        // Toggles for what to show in labels
        #region Label-Label-Toggles
        private bool showPrice;
        private bool showMarker = true;
        private bool showSwingSize = true;
        private bool showSwingBarCount = true;
        private bool showSwingMinutes = true;
        #endregion
        // Internal licenser stuff
        long refID = 0;

        /// <summary>
        /// Draws on the price panel, only on charts, without price markers, and with BarsRequired 0
        /// so OnBarUpdate runs from the first bar.
        /// </summary>
        protected override void Initialize()
		{
			Overlay = true;
			ChartOnly = true;
			PaintPriceMarkers = false;
			BarsRequired = 0;
		}

		/// <summary>
		/// Runs before bar processing; fonts, pen and export path are built here from the current
		/// property values, so later property changes reach them only on the next start.
		/// </summary>
		protected override void OnStartUp()
        {
            // refID is passed by reference; while it stays 0, OnBarUpdate, Plot and Export return
            // without doing anything.
            L2Cache.Try(this, 2, ref refID);
			
			// Compute common things.
			tickDecimals = AcmeUtils.DecimalsForTickSize(TickSize);

			// The export path includes instrument, magnitude, swing type, session template and
			// period, so each such combination writes to its own file.
			if (exportStatistics)
			{
				exportedZZs = new HashSet<int>();
				exportFile = exportFolder + AcmeUtils.FileNameFor(Instrument.FullName + AcmeUtils.SEGMENT_DELIMITER + swingValue + swingType, Bars.Session.TemplateName, Bars.BarsType.Period);
			}
			
			// Infinite look-back is needed because pivots are written and erased by bar offset,
			// and Plot and Export read them by absolute index across the whole chart.
			zzHighs = new DataSeries(this, MaximumBarsLookBack.Infinite);
            highZigZags = new DataSeries(this, MaximumBarsLookBack.Infinite);
            zzLows = new DataSeries(this, MaximumBarsLookBack.Infinite);
            lowZigZags = new DataSeries(this, MaximumBarsLookBack.Infinite);
			
            // Label formatting area
			centerFormat = new StringFormat();
			centerFormat.Alignment = StringAlignment.Center;
			centerFormat.LineAlignment = StringAlignment.Center;
			centerFormat.Trimming = StringTrimming.None;
			centerFormat.FormatFlags = StringFormatFlags.NoWrap;
			
			labelBrush = new SolidBrush(Color.Empty);
			// Pixel units make labelFontSize match the pixel offsets Plot uses to place labels.
			labelFont = new Font("Segoe UI", labelFontSize, labelFontBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
			// The pen colour takes lineOpacity as its alpha, so lower values give a more
			// transparent line.
			linePen = new Pen(AcmeColor.Create(lineOpacity, lineColor), lineWidth);
			linePen.DashStyle = lineStyle;
        }

        /// <summary>
        /// Each object is checked for null because OnStartUp may not have created it before
        /// termination.
        /// </summary>
        protected override void OnTermination()
        {
            if (labelBrush != null)
                labelBrush.Dispose();
            
            if (labelFont != null)
                labelFont.Dispose();
            
            if (linePen != null)
                linePen.Dispose();

            if (centerFormat != null)
                centerFormat.Dispose();
        }

        /// <summary>
        /// Tests bar 1 (one bar ago) against bars 0 and 2, so a pivot is confirmed one bar after it
        /// forms and is written at barsAgo 1.
        /// </summary>
        protected override void OnBarUpdate()
        {
            if (refID == 0)
                return;

            // The three-bar comparison needs index 2, so the first two bars only get zeros.
            if (CurrentBar < 2)
            {
                zzHighs.Set(0);
                highZigZags.Set(0);
                zzLows.Set(0);
                lowZigZags.Set(0);
                return;
            }

            // A zero reference price is seeded with the current input value, giving the first
            // magnitude tests a base.
            if (lastSwingPrice == 0.0)
                lastSwingPrice = Input[0];

            var priceHigh = !useHighLow ? Input : High;
            var priceLow = !useHighLow ? Input : Low;

            // Bar 1 is a swing high when it is at least as high as both neighbours; equal highs
            // count, so flat tops qualify.
            bool isSwingHigh = priceHigh[1] >= priceHigh[0] - double.Epsilon &&
                              priceHigh[1] >= priceHigh[2] - double.Epsilon;

            bool isSwingLow = priceLow[1] <= priceLow[0] + double.Epsilon &&
                              priceLow[1] <= priceLow[2] + double.Epsilon;

            // Example in Percent mode: lastSwingPrice 100 and swingValue 0.5 give a threshold of
            // 100.5, and with TickSize 0.25 the high must exceed 100.5 by more than 0.125. In
            // Points mode with swingValue 2 the threshold is 102.
            bool highSwingMagnitude =
                swingType == AZZSwingType.Percent &&
                IsPriceGreater(priceHigh[1], lastSwingPrice * (1 + swingValue * 0.01))
                ||
                swingType == AZZSwingType.Points &&
                IsPriceGreater(priceHigh[1], lastSwingPrice + swingValue);

            // Mirror of the high test: the low must fall below lastSwingPrice minus the percent or
            // point distance by more than half a tick.
            bool lowSwingMagnitude =
                swingType == AZZSwingType.Percent &&
                IsPriceGreater(lastSwingPrice * (1 - swingValue * 0.01), priceLow[1])
                ||
                swingType == AZZSwingType.Points &&
                IsPriceGreater(lastSwingPrice - swingValue, priceLow[1]);

            var swingPrice = 0.0;
			
			var isSwingHighPlot = false;
			var isSwingLowPlot = false;

            var isNewSwingHigh = false;
            var isNewSwingLow = false;
			
            // Each new bar starts with no pivot at barsAgo 0; a pivot, if any, is written one bar
            // back below.
            highZigZags.Set(0);
            lowZigZags.Set(0);

            // Without a local extreme no state changes, and the latest pivot prices are simply
            // carried forward.
            if (!isSwingHigh && !isSwingLow)
            {
                zzHighs.Set(currentZigZagHigh);
                zzLows.Set(currentZigZagLow);
                return;
            }

            // Reversal to up: allowed when the trend is down or not yet set, and the high clears
            // the magnitude threshold. When trendDir is 0 and both tests pass, the high wins
            // because it is tested first.
            if (trendDir <= 0 && isSwingHigh && highSwingMagnitude)
            {
                swingPrice = priceHigh[1];
				isSwingHighPlot = true;
                trendDir = 1;
            }
            else if (trendDir >= 0 && isSwingLow && lowSwingMagnitude)
            {
                swingPrice = priceLow[1];
				isSwingLowPlot = true;
                trendDir = -1;
            }
            else if (trendDir == 1 && isSwingHigh && IsPriceGreater(priceHigh[1], lastSwingPrice))
            {
                swingPrice = priceHigh[1];
                isNewSwingHigh = true;
            }
            else if (trendDir == -1)
            {
                if (isSwingLow && IsPriceGreater(lastSwingPrice, priceLow[1]))
                {
                    swingPrice = priceLow[1];
                    isNewSwingLow = true;
                }
            }

            // Only a reversal or an extension changes the pivot series; a local extreme that meets
            // neither leaves everything unchanged.
            if (isSwingHighPlot || isSwingLowPlot || isNewSwingHigh || isNewSwingLow)
            {
				// If we have a new swing high, erase the current swing high on the chart
                if (isNewSwingHigh && lastSwingIdx >= 0)
                {
                    // Removes the superseded high pivot at its bar so the chart keeps one high per
                    // up swing; the offset converts the stored absolute index into bars-ago.
                    highZigZags.Set(CurrentBar - lastSwingIdx, 0.0);
                    Value.Reset(CurrentBar - lastSwingIdx);
                }
				else if (isNewSwingLow && lastSwingIdx >= 0)
				{
					// If we have a new swing low, erase the current swing low on the chart
					lowZigZags.Set(CurrentBar - lastSwingIdx, 0.0);
					Value.Reset(CurrentBar - lastSwingIdx);
				}
				
                // A low pivot is written only when this bar produced no high pivot, so one bar
                // never gets both.
                if (!isSwingHighPlot && !isNewSwingHigh)
                {
                    if (isSwingLowPlot || isNewSwingLow)
                    {
                        // The pivot belongs to bar 1, the bar that formed the extreme, not to the
                        // bar that confirmed it.
                        lowZigZags.Set(1, swingPrice);
                        lowZigZags.Set(0, 0.0);
                        currentZigZagLow = swingPrice;
                        zzLows.Set(1, currentZigZagLow);
                        Value.Set(1, currentZigZagLow);
                    }
                }
                else
                {
                    // High pivot path: stores the price at bar 1 and updates the running high and
                    // the primary plot value.
                    highZigZags.Set(1, swingPrice);
                    highZigZags.Set(0, 0.0);
                    currentZigZagHigh = swingPrice;
                    zzHighs.Set(1, currentZigZagHigh);
                    Value.Set(1, currentZigZagHigh);
				}

                // Stored as an absolute index so a later extension can locate and erase this pivot
                // however many bars later it comes.
                lastSwingIdx = CurrentBar - 1;
                // Later magnitude and extension tests measure from this pivot, so a reversal needs
                // swingValue of travel from the latest extreme.
                lastSwingPrice = swingPrice;
            }
            
            zzHighs.Set(currentZigZagHigh);
            zzLows.Set(currentZigZagLow);
        }

        /// <summary>
        /// Custom painting: joins consecutive pivots with one path and draws a label at each pivot
        /// after the first; pen and fonts come from OnStartUp.
        /// </summary>
        public override void Plot(Graphics graphics, Rectangle bounds, double min, double max)
        {
            if (refID == 0)
                return;

            IsValidPlot(Bars.Count - 1 + (CalculateOnBarClose ? -1 : 0));
            // Smoothing and text hint are saved here and restored in finally, so the chart's later
            // drawing is unaffected.
            var mode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            var hint = graphics.TextRenderingHint;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            
            try
            {
                // lastIdx counts steps back from FirstBarIndexPainted and nextIdx steps forward
                // from LastBarIndexPainted to the nearest pivot outside the visible range.
                int lastIdx = 1;
                int nextIdx = 0;
				
				// After the first pass only the visible range is drawn, widened to the nearest
				// pivot on each side so segments crossing the chart edges still join. Example: the
				// nearest pivot to the left three bars before the first painted bar stops the loop
				// with lastIdx 3, so idx1 lands on that pivot.
				if (!isFirstRendering)
                {
                    // Search backwards until we find a valid high-low
                    // That should give us SOME forced context
                    for (int i = FirstBarIndexPainted - 1; i >= BarsRequired; i--)
                    {
                        if (i < 0)
                            break;

                        var nextHighPlot = highZigZags.IsValidPlot(i) && highZigZags.Get(i) > 0.0;
                        var nextLowPlot = lowZigZags.IsValidPlot(i) && lowZigZags.Get(i) > 0.0;

                        if (nextHighPlot || nextLowPlot)
                            break;

                        lastIdx++;
                    }
                    
                    // Search forwards until we find a valid high-low
                    for (int i = LastBarIndexPainted; i <= highZigZags.Count; i++)
                    {
                        if (i < 0)
                            break;

                        var nextHighPlot = highZigZags.IsValidPlot(i) && highZigZags.Get(i) > 0.0;
                        var nextLowPlot = lowZigZags.IsValidPlot(i) && lowZigZags.Get(i) > 0.0;

                        if (nextHighPlot || nextLowPlot)
                            break;

                        nextIdx++;
                    }
                }
				
				// Becomes true once any pair of pivots is found; if none is, Plot shows a text
				// message suggesting a smaller magnitude.
				var plottedBounds = false;

                using (GraphicsPath path = new GraphicsPath())
                {
                    ChartControl.ChartStyle.GetBarPaintWidth(Bars.BarsData.ChartStyle.BarWidthUI); //propagate widths needed for ChartStyleType type controls
                    
                    // lastPlottedIdx and lastPlottedValue hold the previous pivot found in this
                    // pass; -1 means none yet, so the first pivot only sets a start point.
                    int lastPlottedIdx = -1;
                    double lastPlottedValue = -1.0;
                    DateTime lastPlottedTime = DateTime.MinValue;
                    DateTime curPlottedTime = DateTime.MinValue;


                    int idx1, idx2;
                    // The first rendering walks every bar from 0 to CurrentBar so labels and
                    // exports cover all history; later passes use the widened visible range.
                    if (!isFirstRendering)
                    {
                        idx1 = FirstBarIndexPainted - lastIdx;
                        idx2 = LastBarIndexPainted + nextIdx;
                    }
                    else
                    {
                        idx1 = 0;
                        idx2 = CurrentBar;
                    }

                    for (int idx = idx1; idx <= idx2; idx++)
                    {
                        // On the first rendering cycle every bar is visited
                        if (isFirstRendering || 
                            (idx - Displacement >= 0 && 
                             idx - Displacement < Bars.Count && 
                             (ChartControl.ShowBarsRequired || idx - Displacement >= BarsRequired)))
                        {
                            var isHighPlot = highZigZags.IsValidPlot(idx) && highZigZags.Get(idx) > 0.0;
                            var isLowPlot = lowZigZags.IsValidPlot(idx) && lowZigZags.Get(idx) > 0.0;
							
                            if (isHighPlot || isLowPlot)
                            {
                                double value = isHighPlot ? highZigZags.Get(idx) : lowZigZags.Get(idx);

                                // A segment and label need a previous pivot, so a pivot is drawn
                                // only if an earlier one exists in this pass.
                                if (lastPlottedValue >= 0)
                                {
                                    // Both bar times are read here for the minutes shown in the
                                    // label and passed on to Export.
                                    curPlottedTime = BarsArray[0].GetTime(idx);
									lastPlottedTime = BarsArray[0].GetTime(lastPlottedIdx);
									
                                    int x1 = ChartControl.GetXByBarIdx(BarsArray[0], lastPlottedIdx);
                                    int x2 = ChartControl.GetXByBarIdx(BarsArray[0], idx);
                                    
									int y1 = ChartControl.GetYByValue(this, lastPlottedValue);
                                    int y2 = ChartControl.GetYByValue(this, value);
                                    
                                    // Segments ending left of the visible area are not added to
                                    // the path, though they still count for plottedBounds.
                                    if (x2 >= bounds.Left)
                                    {
                                        path.AddLine(x1, y1, x2, y2);
                                    }
                                    plottedBounds = true;
                                    
									// On the first pass labels are produced for every pivot, which
									// is also when exporting happens; later passes label only
									// pivots within the visible area.
									if (isFirstRendering || x2 >= bounds.Left)
                                    {
                                        var drawHigh = 0.0;
                                        string label = null;
                                        
										// Compute the difference between this and the previous swing
										var swingDelta = Instrument.MasterInstrument.Round2TickSize(value - lastPlottedValue);
										
                                        // High labels are anchored to the bar's high and low
                                        // labels to the bar's low, using each side's own colour.
                                        if (isHighPlot)
                                        {
                                            drawHigh = BarsArray[0].Get(idx).High;
                                            labelBrush.Color = zzhColor;

                                            // label starts as null; string concatenation treats
                                            // null as empty, so the first append needs no special
                                            // case.
                                            if (showPrice)
                                                label += Instrument.MasterInstrument.FormatPrice(value);

                                            if (showSwingSize || showSwingBarCount || showSwingMinutes)
                                                label += "\n";
                                        }
                                        else
                                        {
                                            drawHigh = BarsArray[0].Get(idx).Low;
                                            labelBrush.Color = zzlColor;

                                            // The low marker points up toward the bar and the high
                                            // marker, added later, points down toward the bar, so
                                            // each marker sits next to its bar.
                                            if (showMarker)
                                                label += "\u25B5";

                                            if (showSwingSize || showSwingBarCount || showSwingMinutes)
                                                label += "\n";
                                        }
										
										// Compute difference between the swing high and low
										double swingDifference = 0.0;
										int swingBarCount = 0;
										int swingMinutes = 0;
										
										string swingLabels = string.Empty;
										
										// Draw the swing size
										if (sizeDisplay == AZZSizeDisplay.Ticks)
										{
											// The change is expressed as a whole number of ticks,
											// with any remainder truncated. For example, a change
											// of 2.5 with TickSize 0.25 gives 10t. The quotient is
											// rounded to 6 places first, so 0.29 / 0.01 gives 29t.
											swingDifference = (int)Math.Round(Math.Abs(swingDelta) / TickSize, 6);
                                            
											if (showSwingSize)
												swingLabels += swingDifference + "t";
										}
										else if (sizeDisplay == AZZSizeDisplay.Points)
										{
											// Example: a move of 2.5 on TickSize 0.25 shows as
											// 2.5p.
											swingDifference = Instrument.MasterInstrument.Round2TickSize(Math.Abs(swingDelta));
                                            
											if (showSwingSize)
												swingLabels += swingDifference + "p";
										}

                                        string labelBarsMinutes = string.Empty;
                                        
										// Draw the number of bars the swing took
                                        swingBarCount = idx - lastPlottedIdx;

                                        if (showSwingBarCount)
                                            labelBarsMinutes += swingBarCount + "b";

                                        // Whole minutes between the two pivot bars, fractions
                                        // dropped; with five 5-minute bars this is 25m.
                                        swingMinutes = (int)(curPlottedTime - lastPlottedTime).TotalMinutes;

                                        if (showSwingMinutes)
                                            labelBarsMinutes += (labelBarsMinutes.Length > 0 ? "/" : String.Empty) + swingMinutes + "m";

                                        // Bar count and minutes go in parentheses after the size,
                                        // e.g. 10t (5b/25m); parentheses appear only if one of
                                        // them is shown.
                                        if (labelBarsMinutes.Length > 0)
                                            labelBarsMinutes = " (" + labelBarsMinutes + ")";

                                            label += swingLabels + labelBarsMinutes;

                                        if (isHighPlot)
                                        {
                                            if (showMarker)
                                                label += "\n\u25BF";
                                        }
                                        else if (showPrice)
                                            label += "\n" + Instrument.MasterInstrument.FormatPrice(value);

                                        // xOffset is a vertical distance in pixels despite its
                                        // name: labelOffset plus one font height per text line the
                                        // label adds. Example with defaults (offset 0, font 8,
                                        // marker and metrics on, price off): a high label is 16 px
                                        // above the high, a low label 12 px below the low.
                                        float xOffset = labelOffset;
                                        
                                        if (showMarker || isHighPlot)
                                            xOffset += labelFontSize;
                                        
                                        if (showMarker)
                                        {
                                            if (isLowPlot)
											{
                                                // For lows with a marker only half a font height is
                                                // added, so the label sits a little closer to the
                                                // bar.
                                                xOffset -= labelFontSize / 2f;
											}
                                        }

                                        if (showSwingSize || showSwingBarCount || showSwingMinutes)
                                            xOffset += labelFontSize;
										
                                        if (showPrice)
											xOffset += labelFontSize;
										
										// Compute offsets for high/low labels
                                        float yOffset = 
													ChartControl.GetYByValue(this, drawHigh) + 
													(isHighPlot ? -xOffset : xOffset);

                                        // The centred format places the text block's midpoint at
                                        // the pivot's x and the computed y.
                                        graphics.DrawString(label, labelFont, labelBrush, x2, yOffset, centerFormat);
                                        
										// Export only when on the initial rendering cycle.
										if (isFirstRendering && exportStatistics && !exportedZZs.Contains(idx))
											Export(idx, lastPlottedIdx, curPlottedTime, isHighPlot ? "High" : "Low", value, lastPlottedValue);
                                    }
                                }

                                // The current pivot becomes the start of the next segment whether
                                // or not it was drawn.
                                lastPlottedIdx = idx;
                                lastPlottedValue = value;
                            }
                        }
                    }

                    // All segments are stroked with one pen in a single call after the loop.
                    graphics.DrawPath(linePen, path);
                }
				
				// Without even one segment the magnitude is probably too large for the data, and a
				// fixed message is shown in the top right corner.
				if (!plottedBounds)
					DrawTextFixed("AZZMagnitudeError",
						"The 'Magnitude' parameter is too large to plot. Please try successively smaller values until swing segments appear on the chart.",
						TextPosition.TopRight);
            }
            finally
            {
				// Cleared even when drawing throws, so the whole-history pass and export are tried
				// only once.
				if (isFirstRendering)
					isFirstRendering = false;
				
                graphics.SmoothingMode = mode;
                graphics.TextRenderingHint = hint;
            }
        }


        #region NinjaScript generated code. Neither change nor remove.
        /// <summary>
        /// Finds the instance-th low pivot, scanning back from the bar before barsAgo over
        /// lookBackPeriod + 1 bars, and returns its distance from CurrentBar in bars, or -1 if none
        /// is found.
        /// </summary>
        private int LowBar(int barsAgo, int instance, int lookBackPeriod)
        {
            if (instance < 1)
                throw new Exception(GetType().Name + ".LowBar: instance must be greater/equal 1 but was " + instance);

            if (barsAgo < 0)
                throw new Exception(GetType().Name + ".LowBar: barsAgo must be greater/equal 0 but was " + barsAgo);

            if (barsAgo >= Count)
                throw new Exception(GetType().Name + ".LowBar: barsAgo out of valid range 0 through " + (Count - 1) + ", was " + barsAgo + ".");

            // Update brings the series up to date before they are read.
            Update();
            for (int idx = CurrentBar - barsAgo - 1; idx >= CurrentBar - barsAgo - 1 - lookBackPeriod; idx--)
            {
                if (idx < 0)
                    break;

                if (idx < lowZigZags.Count && !lowZigZags.Get(idx).Equals(0.0))
                {
                    if (instance == 1)
                        return CurrentBar - idx;

                    instance--;
                }
            }

            return -1; // none found
        }

        /// <summary>
        /// Same scan as LowBar over highZigZags, returning bars from CurrentBar to the instance-th
        /// high pivot, or -1.
        /// </summary>
        private int HighBar(int barsAgo, int instance, int lookBackPeriod)
        {
            if (instance < 1)
                throw new Exception(GetType().Name + ".HighBar: instance must be greater/equal 1 but was " + instance);

            if (barsAgo < 0)
                throw new Exception(GetType().Name + ".HighBar: barsAgo must be greater/equal 0 but was " + barsAgo);

            if (barsAgo >= Count)
                throw new Exception(GetType().Name + ".HighBar: barsAgo out of valid range 0 through " + (Count - 1) + ", was " + barsAgo + ".");

            Update();
            for (int idx = CurrentBar - barsAgo - 1; idx >= CurrentBar - barsAgo - 1 - lookBackPeriod; idx--)
            {
                if (idx < 0)
                    break;

                if (idx < highZigZags.Count && !highZigZags.Get(idx).Equals(0.0))
                {
                    if (instance <= 1)
                        return CurrentBar - idx;

                    instance--;
                }
            }

            return -1; // none found
        }
        #endregion
        #region Min/Max values to maintain Y scale

        /// <summary>
        /// Widens the price scale so every high and low pivot in the painted range stays visible;
        /// zero entries are skipped because they mark non-pivot bars.
        /// </summary>
        public override void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
        {
            if (BarsArray[0] == null || ChartControl == null)
                return;

            for (int j = 0; j < Values.Length; j++)
            {
                for (int idx = FirstBarIndexPainted; idx <= LastBarIndexPainted; idx++)
                {
                    if (highZigZags.IsValidPlot(idx) && highZigZags.Get(idx) != 0)
                        max = Math.Max(max, highZigZags.Get(idx));

                    if (lowZigZags.IsValidPlot(idx) && lowZigZags.Get(idx) != 0)
                        min = Math.Min(min, lowZigZags.Get(idx));
                }
            }

            return;
        }

        #endregion

        /// <summary>
        /// Counts a only as greater when it exceeds b by more than half a tick, so rounding noise
        /// does not make a new swing. Example with TickSize 0.25: 100.25 over 100 is true, 100.10
        /// over 100 is false.
        /// </summary>
        private bool IsPriceGreater(double a, double b)
        {
            if (a > b && a - b > TickSize / 2.0)
                return true;

            return false;
        }

        #region Properties

        [Description("Sets the color of the high swing markers and price displays.")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("0. Color - Labels, High")]
        public Color ZZHColor
        {
            get { return zzhColor; }
            set { zzhColor = value; }
        }

        /// <summary>
        /// String form of the colour, hidden from the property grid, used so the colour can be
        /// saved with the indicator's settings; the same pattern serves each of the three colours.
        /// </summary>
        [Browsable(false)]
        public string ZZHColorSerialize
        {
            get { return SerializableColor.ToString(zzhColor); }
            set { zzhColor = SerializableColor.FromString(value); }
        }

        [Description("Sets the color of the low swing markers and price displays.")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("0. Color - Labels, Low")]
        public Color ZZLColor
        {
            get { return zzlColor; }
            set { zzlColor = value; }
        }

        [Browsable(false)]
        public string ZZLColorSerialize
        {
            get { return SerializableColor.ToString(zzlColor); }
            set { zzlColor = SerializableColor.FromString(value); }
        }

        [Description("Sets the color of the swing segment line.")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("0. Color - Swing Segment Line")]
        public Color LineColor
        {
            get { return lineColor; }
            set { lineColor = value; }
        }

        [Browsable(false)]
        public string LineColorSerialize
        {
            get { return SerializableColor.ToString(lineColor); }
            set { lineColor = SerializableColor.FromString(value); }
        }

        [Description("The amount a swing must travel, in either percent or points, to create a new segment. NOTE: this setting works in conjuction with the 'Type' parameter.")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("1. Swings - Magnitude")]
        public double SwingValue
        {
            get { return swingValue; }
            // Negative magnitudes become 0; with 0 the magnitude tests reduce to the half-tick
            // comparison against the last pivot price.
            set { swingValue = Math.Max(0, value); }
        }

        [ Description("Sets the type of the swing measurement, either points or percent.")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("1. Swings - Measurement Type")]
        public AZZSwingType SwingType
        {
            get	{ return swingType; }
            set	{ swingType = value; }
        }

        [Description("The size of the font (in pixels) used display swing (aka rotation) metrics labels, if shown")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("1. Swings - Labels, Font Size")]
        public float LabelFontSize
        {
            get { return labelFontSize; }
            // Kept at 1 pixel or more; the value sizes the font and also sets the label spacing in
            // Plot.
            set { labelFontSize = Math.Max(1, value); }
        }

        [Description("Set to true to use bold font face for the labels, false for regular font weight.")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("1. Swings - Labels, Bold Font")]
        public bool LabelFontBold
        {
            get { return labelFontBold; }
            set { labelFontBold = value; }
        }

        [Description("Set a positive or negative number to move the labels closer to - or further from - the price bars. Positive numbers increase distance, negative numbers decrease distance.")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("1. Swings - Labels, Vertical Offset")]
        public int LabelOffset
        {
            get { return labelOffset; }
            set { labelOffset = value; }
        }

        [Description("Set to true to use the bar highs and lows *instead of* the selected indicator input series.")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("1. Swings - Use Highs and Lows")]
        public bool UseHighLow
        {
            get { return useHighLow; }
            set { useHighLow = value; }
        }

        [Description("Sets the width of the swing lines. ")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("1. Swings - Lines, Width")]
        public int LineWidth
        {
            get { return lineWidth; }
            set { lineWidth = Math.Max(1, value); }
        }

        [Description("Sets the opacity of the swing segment lines. Valid range is 0 - 255.")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("1. Swings - Lines, Opacity")]
        public int LineOpacity
        {
            get { return lineOpacity; }
            // Only the lower bound is enforced here; the value becomes the alpha of the line pen.
            set { lineOpacity = Math.Max(0, value); }
        }

        [Description("Sets the style of the swing segment lines.")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("1. Swings - Lines, Style")]
        public DashStyle LineStyle
        {
            get { return lineStyle; }
            set { lineStyle = value; }
        }

        [Description("Set true to show rotation prices, false to hide.")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("2. Show - Labels, Prices")]
        public bool ShowPrice
        {
            get { return showPrice; }
            set { showPrice = value; }
        }

        [Description("Set true to show rotation markers, false to hide.")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("2. Show - Labels, Marker")]
        public bool ShowMarker
        {
            get { return showMarker; }
            set { showMarker = value; }
        }

        [Description("Set true to show swing magnitude/distance, false to hide.")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("2. Show - Labels, Size")]
        public bool ShowSwingSize
        {
            get { return showSwingSize; }
            set { showSwingSize = value; }
        }
       
        [Description("Sets the display units for the size of the swing, if shown.")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("2. Show - Labels, Size Display")]
        public AZZSizeDisplay SwingSizeDisplay
        {
            get { return sizeDisplay; }
            set { sizeDisplay = value; }
        }

        [Description("Set true to show swing bar count, false to hide.")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("2. Show - Labels, Bar Count")]
        public bool ShowSwingBarCount
        {
            get { return showSwingBarCount; }
            set { showSwingBarCount = value; }
        }

        [Description("Set true to show the number of minutes the rotation took to complete, false to hide.")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("2. Show - Labels, Minutes")]
        public bool ShowSwingMinutes
        {
            get { return showSwingMinutes; }
            set { showSwingMinutes = value; }
        }

        [Description("Set to true to export the swing statistics. " +
                     "Note that ONLY historical swings will be exported. " +
                     "DON'T FORGET: Each time the chart is refreshed the current export file for a given [instrument + periodicity + session template] combination will be overwritten. " +
                     "Moreover, there is a performance penalty for using this feature on long charts and can substantially increase chart load times.")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("3. Swing Statistics - Export")]
        public bool ExportSwingStatistics
        {
            get { return exportStatistics; }
            set { exportStatistics = value; }
        }

        [Description("The folder where the exported swing statistics will be stored, if the 'Swing Statistics - Export' parameter is set to true.")]
        [Category("Parameters")]
        [Gui.Design.DisplayName("3. Swing Statistics - Export, Folder")]
        public string ExportSwingFolder
        {
            // Read-only: the folder always comes from the field initializer.
            get { return exportFolder; }
        }

        [Category("Parameters")]
        [Gui.Design.DisplayName("3. Swing Statistics - Export, Field Separator")]
        [Description("The character or characters used to delmit the columns in the exported data.")]
        public string FieldSeparatorString
        {
            get { return fieldSeparator; }
            // Placed between every column in both the header and the data rows.
            set { fieldSeparator = value; }
        }

		#region AcmeVersion

		/// <summary>
		/// XmlIgnore keeps this computed value out of saved settings.
		/// </summary>
		[Description("The version of this indicator or study.")]
		[XmlIgnore()]
		[Category("Acme Market Analytics")]
		public string Version { get { return AcmeVersion.ForType(GetType()); } }

		#endregion

		#region AcmeAuthKey

		/// <summary>
		/// Read from L2Cache on each access and, like Version, not saved with settings.
		/// </summary>
		[Description("Summary of your current license information.")]
		[XmlIgnore()]
		[Category("Acme Market Analytics")]
		[Gui.Design.DisplayName("License Summary")]
		public string Summary { get { return L2Cache.Summary; } }
		#endregion
        #endregion
        #region Export

        /// <summary>
        /// Appends the statistics of one swing to the export file, creating the file with a header first if needed.
        /// </summary>
        private void Export(int idx, int lastIdx, DateTime dt, string t, double p, double pp)
        {
            // Also checks the guards here, so Export does nothing when exporting is off or refID
            // is 0, whoever calls it.
            if (!exportStatistics || refID == 0)
                return;
					
            // Swings whose start or end pivot sits at bar 0 are not exported.
            if (idx < 1 || lastIdx < 1)
                return;

            try
            {
                // The first write of a run removes any earlier file for the same key and writes a
                // new header. If it throws before the flag is set, the next call repeats these
                // steps.
                if (!exportInitialized)
                {
                    Directory.CreateDirectory(exportFolder);

                    File.Delete(exportFile);
                    File.AppendAllText(exportFile, FormatHeader());
                    exportInitialized = true;
                }

                // Row values: absolute price change between the pivots, bars between them, and
                // whole minutes between their bar times.
                var pd = Math.Abs(p - pp);
                var bd = idx - lastIdx;
                var md = (int)(BarsArray[0].GetTime(idx) - BarsArray[0].GetTime(lastIdx)).TotalMinutes;
                File.AppendAllText(exportFile, FormatRow(dt, t, p, pd, bd, md));
                // Marked only after the row was written, so a failed write leaves the pivot
                // eligible on a later call.
                exportedZZs.Add(idx);
            }
            catch (Exception e)
            {
                // Failures are logged as warnings and not rethrown, so a file error does not stop
                // chart painting.
                Log("Statistics export failed for AcmeZigZag: " + e.Message, LogLevel.Warning);
            }
		}
        #endregion

        #region Format

        /// <summary>
        /// Produces one header line matching the seven columns written by FormatRow, separated by
        /// fieldSeparator and ending in CRLF.
        /// </summary>
        private string FormatHeader()
        {
			var columns = new string[] { "SWING DATE", "SWING TIME", "TYPE", "PRICE", "SIZE", "BARS", "MINUTES" };
            var b = new StringBuilder();
            foreach (var c in columns)
            {
                if (b.Length > 0)
                    b.Append(fieldSeparator);

                b.Append(c);
            }

            b.Append("\r\n");
            return b.ToString();
        }

        private string FormatRow(DateTime dt, String t, Double p, Double s, Int32 b, Int32 m)
        {
            // Prices and sizes use a fixed number of decimals taken from the tick size, so a 0.25
            // tick gives two decimals.
            var fmt = "F" + tickDecimals;
			// Placeholder 0 is the separator and 1 to 7 are the columns: date, time, type, price,
			// size, bars, minutes. Date and time use the short formats of the current culture.
			return String.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}\r\n",
					fieldSeparator, dt.ToShortDateString(), dt.ToShortTimeString(), t, p.ToString(fmt), s.ToString(fmt), b, m);
        }
        #endregion
    }
}
