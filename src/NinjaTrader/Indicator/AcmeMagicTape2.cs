/*
 * Draws a live time-and-sales tape as an overlay column fixed to one side of the chart, with buy
 * trades stacked above a middle row, sell trades below it, and a meter showing the buy/sell
 * imbalance. OnMarketData is the only writer of the trade state: bid and ask updates keep the
 * current quotes, and each in-session trade is classified as buy or sell and pushed onto the front
 * of the matching list. Plot only reads that state and repaints the whole column on each chart
 * paint. Both methods return at once while refID is zero, and refID is set only in OnStartUp. The
 * nested Tick class caches each trade's display text.
 */
namespace NinjaTrader.Indicator
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.ComponentModel.Design;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Drawing.Text;
  using System.Windows.Forms;
  using System.Xml.Serialization;
  using VendorLicense;
  using NinjaTrader.Data;
  using NinjaTrader.Gui.Design;
  using DisplayNameAttribute = NinjaTrader.Gui.Design.DisplayNameAttribute;
  /// <summary />
  [Description("")]
  public class AcmeMagicTape2 : Indicator
  {
    /// <summary>
    /// Colors used by Plot for buy rows and gradients, sell rows and gradients, trades at or above
    /// megaBlockTrade, and the imbalance marker outline.
    /// </summary>
    private Color    buyColor = Color.Lime;
    private Color    sellColor = Color.Red;
    private Color    megablockColor = Color.White;
    private Color    markerColor = Color.WhiteSmoke;
    private bool    showImbalance = true;
    private AMT2HorizontalStyle  horizontalStyle = AMT2HorizontalStyle.Left;
    /// <summary />
    private const  int POINT_WIDTH = 3;
    /// <summary>
    /// Width in pixels of the imbalance scale strip on the chart-facing edge of the tape column,
    /// and also of the marker and its arrows.
    /// </summary>
    private int    scaleWidth = 12;
    /// <summary>
    /// Each trade list is trimmed to maxRows just before a new trade is inserted, so a list can
    /// hold up to maxRows + 1 entries.
    /// </summary>
    private int    maxRows = 50;
    /// <summary>
    /// A trade at or above this volume plays the block sound and gets the block marker; the default
    /// 99 means 99 contracts already counts.
    /// </summary>
    private int    blockTrade = 99;
    /// <summary>
    /// Trades at or above this volume are drawn in megablockColor instead of the buy or sell color.
    /// </summary>
    private int    megaBlockTrade = 299;
    /// <summary>
    /// Alpha values (0-255) for the strongest end of the result-box gradients and of the scale
    /// bands.
    /// </summary>
    private int    maxTapeOpacity = 64;
    private int    maxScaleOpacity = 164;
    private int    tapeFontSize = 10;
    /// <summary>
    /// Minimum gap between forced chart refreshes when refreshRealTime is on.
    /// </summary>
    private long  minRefreshInterval = 100;   // milliseconds
    /// <summary>
    /// Set at construction, so the first forced refresh can happen as soon as minRefreshInterval
    /// has passed since the indicator was created.
    /// </summary>
    private DateTime lastRefresh = DateTime.Now;
    /// <summary />
    private Tick  lastTick;
    /// <summary>
    /// The most recent in-session trade of any size, always drawn in the middle row; it is replaced
    /// even when the trade falls below minimumSize and is kept out of the lists.
    /// </summary>
    private Tick  currentTick;
    /// <summary>
    /// Newest trade first at index 0. Plot draws index 0 closest to the middle row.
    /// </summary>
    private List<Tick> buyTicks;
    private List<Tick> sellTicks;
    /// <summary />
    private SortedDictionary<int, BookLevel> askBook;
    private SortedDictionary<int, BookLevel> bidBook;
    /// <summary>
    /// Latest quotes from Bid and Ask market data; they are read only by the BidAsk classification.
    /// </summary>
    private double  currentBid;
    private double  currentAsk;
    /// <summary />
    private string  buyBlockSound = "AMT-BuyBlock.wav";
    private string  sellBlockSound = "AMT-SellBlock.wav";
    /// <summary>
    /// Shared drawing objects created in OnStartUp with an empty color; Plot sets the color before
    /// every use.
    /// </summary>
    private SolidBrush tapeBrush;
    private Pen    tapePen;
    private Font    tapeFont;
    /// <summary>
    /// Selects how GetTickDirection classifies a trade, either against the previous price or
    /// against the bid and ask.
    /// </summary>
    private AMT2TapeMode tapeMode;
    /// <summary>
    /// Trades with volume below this are not stored, do not sound and do not count toward the
    /// imbalance; zero lets every trade through.
    /// </summary>
    private long    minimumSize;
    private bool    refreshRealTime;
    /// <summary />
    protected StringFormat formatLeft;
    protected StringFormat formatRight;
    protected StringFormat formatCenter;
    /// <summary />
    private double  priceDirectionRef;
    private int    tickDirectionRef;
    /// <summary>
    /// Filled by L2Cache.Try in OnStartUp; while it stays zero, OnMarketData and Plot do nothing.
    /// </summary>
    private long    refID;

    /// <summary />
    protected override void Initialize()
    {
      // Collections and string formats are created here, before OnStartUp, so they exist for the
      // whole life of the indicator, and OnTermination disposes the formats.
      buyTicks = new List<Tick>();
      sellTicks = new List<Tick>();

      askBook = new SortedDictionary<int, BookLevel>();
      bidBook = new SortedDictionary<int, BookLevel>();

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

      // prepare for overlaying
      Overlay = true;
      // Output comes from OnMarketData and Plot, not from bar updates, so OnBarUpdate is left
      // empty.
      CalculateOnBarClose = true;
      ZOrder = 0;
    }

    /// <summary />
    protected override void OnStartUp()
    {
      // refID is passed by reference, and the result stored in it gates all market data handling
      // and drawing.
      L2Cache.Try(this, 2, ref refID);
      // Brush, pen and font are created here rather than in Initialize because the font needs
      // ChartControl; OnTermination checks each for null in case startup never ran.
      tapeBrush = new SolidBrush(Color.Empty);
      tapePen = new Pen(Color.Empty, 1);

      // The size is in pixels, taken from TapeFontSize, and the style follows the chart's own
      // font, so a font size change takes effect only on the next startup.
      tapeFont = new Font("Segoe UI Symbol", tapeFontSize,
        this.ChartControl.Font.Style, GraphicsUnit.Pixel);

      ChartControl.Refresh ();
    }

    /// <summary />
    protected override void OnTermination()
    {
      if (tapeBrush != null)
        tapeBrush.Dispose ();
      if (tapePen != null)
        tapePen.Dispose ();
      if (tapeFont != null)
        tapeFont.Dispose ();
      if (formatRight != null)
        formatRight.Dispose ();
      if (formatLeft != null)
        formatLeft.Dispose ();
      if (formatCenter != null)
        formatCenter.Dispose ();
    }

    /// <summary />
    protected override void OnMarketData(MarketDataEventArgs e)
    {
      // check the license
      if (refID == 0)
      {
        return;
      }

      // special data
      switch (e.MarketDataType)
      {
      // Bid and Ask updates only store quotes; trades are the only case that changes the tape.
      case MarketDataType.Last:
        /// ignore trades that occur outside of the trading session
        if (!Bars.Session.InSession(e.Time, Bars.Period, true))
        {
          return;
        }

        // The direction is sticky. A trade at an unchanged price (UpDownTick mode) or strictly
        // between bid and ask (BidAsk mode) keeps the previous trade's direction. Before any trade
        // has set it, the direction is 0, and such a trade goes into neither list.
        int direction = GetTickDirection(e.Price, currentBid, currentAsk);

        // The price is formatted once here through the instrument, so Plot never formats prices
        // itself.
        currentTick = new Tick(e.Price, Instrument.MasterInstrument.FormatPrice(e.Price), e.Volume, e.Time, direction);

        // Trades below minimumSize still become currentTick but are not listed, played or stored
        // as lastTick.
        if (e.Volume >= minimumSize)
        {
          /// add the current transaction to the appropriate list
          if (currentTick != null)
          {
            if(currentTick.Direction == 1)
            {
              // Trimming before the insert keeps the newest entries. For example, with maxRows 50
              // and 51 entries, entries 50 onward are dropped and the new trade goes in at index
              // 0, giving 51 again.
              if (buyTicks.Count > maxRows)
              { // remove some excess trades
                buyTicks.RemoveRange(maxRows, buyTicks.Count - maxRows);
              }

              // Inserting at index 0 shifts every older trade one slot away from the middle row on
              // the next paint.
              buyTicks.Insert(0, currentTick);
            }
            else if(currentTick.Direction == -1)
            {
              if (sellTicks.Count > maxRows)
              { // remove some excess trades
                sellTicks.RemoveRange(maxRows, sellTicks.Count - maxRows);
              }

              sellTicks.Insert(0, currentTick);
            }
          }

          // A trade with direction 0 still lands here but is in neither list.
          lastTick = currentTick;

          //-- play a sound to denote a large block trade
          if (e.Volume >= blockTrade)
          {
            // Only a classified trade plays a sound, and the buy and sell names are checked
            // separately, so one side can be silent while the other plays.
            if (buyBlockSound != "None" && currentTick.Direction == 1)
            {
              AcmeUtils.SoundOff(buyBlockSound);
            }
            else if (sellBlockSound != "None" && currentTick.Direction == -1)
            {
              AcmeUtils.SoundOff(sellBlockSound);
            }
          }
        }

        // Without real-time refresh, the tape updates only when the chart repaints on its own
        // schedule. With a 100 ms interval, trades arriving 40 ms apart force a refresh on roughly
        // every third trade.
        if(refreshRealTime && DateTime.Now > lastRefresh.AddMilliseconds(minRefreshInterval))
        {
          ChartControl.Refresh();
          lastRefresh = DateTime.Now;
        }
        break;
      // No repaint is forced for quote changes; the new bid or ask affects only the classification
      // of later trades.
      case MarketDataType.Bid:
        currentBid = e.Price;
        break;
      case MarketDataType.Ask:
        currentAsk = e.Price;
        break;
      }
    }

    /// <summary />
    private int GetTickDirection(double price, double bid, double ask)
    {
      // UpDownTick example: prices 100.25, 100.25, 100.00 give 1 (above the starting reference of
      // 0), 1 (unchanged, so sticky), then -1. BidAsk example: with bid 99.75 and ask 100.00, a
      // trade at 100.00 gives 1, at 99.75 gives -1, and at 99.80 keeps the last value.
      if (tapeMode == AMT2TapeMode.UpDownTick)
      {
        if (price > priceDirectionRef) tickDirectionRef = 1;
        else if (price < priceDirectionRef) tickDirectionRef = -1;
      }
      else if (tapeMode == AMT2TapeMode.BidAsk)
      {
        if (price >= ask) tickDirectionRef = 1;
        else if (price <= bid) tickDirectionRef = -1;
      }

      // The reference price is updated after the comparison, so UpDownTick mode always compares
      // with the previous trade's price.
      if (priceDirectionRef != price) priceDirectionRef = price;

      // Any other mode value leaves tickDirectionRef unchanged, so every trade returns whatever it
      // last held.
      return tickDirectionRef;
    }

    /// <summary />
    protected override void OnBarUpdate()
    {
      // do nothing here...
    }

    /// <summary />
    public override void Plot(Graphics graphics, Rectangle bounds, double min, double max)
    {
      if (refID == 0)
      {
        // Nothing is drawn, so the chart shows no tape column at all.
        return;
      }

      #region Graphics Settings
      // The text and smoothing settings are changed on the shared Graphics, so they are saved here
      // and restored in the finally block even if drawing throws.
      TextRenderingHint thSave = graphics.TextRenderingHint;
      graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
      SmoothingMode smSave = graphics.SmoothingMode;
      graphics.SmoothingMode = SmoothingMode.HighQuality;
      #endregion

      try
      {
        // This is scaleWidth + 2 only for Left style, and it is added only in the Right-style
        // branches, where it is 0.
        int scaleRightOffset = horizontalStyle == AMT2HorizontalStyle.Left ? scaleWidth + 2 : 0;
        // Measuring Pattern sizes the column to fit a price, a three-digit volume and the block
        // marker. Before the first trade, a fixed sample string sets the width.
        SizeF size = graphics.MeasureString(
          currentTick != null ? currentTick.Pattern : "0000.00  0000 000", tapeFont);
        // size.Height seems to vary from 12 to 13 throughout build - so round to int
        float dispWidth = (int)size.Width + scaleWidth;
        float rowHeight = (int)size.Height;
        // A 2-pixel inset from the attached edge: x = 2 for Left, or bounds.Right - dispWidth - 2
        // for Right.
        float xPos = (int)(horizontalStyle == AMT2HorizontalStyle.Left ?
          2 : bounds.Right - dispWidth - 2);
        // yMid is the top of the middle row that holds currentTick. For example, bounds 0 to 600
        // and rowHeight 12 give yMid 294.
        float yMid = (bounds.Top + bounds.Bottom) / 2 - rowHeight / 2; // M A G I C !
        // The buy box runs from the top to yMid - rowHeight, and the sell box from yMid +
        // rowHeight to the bottom, leaving a gap for the current trade and the arrows.
        float yHeight = yMid - bounds.Top - rowHeight;
        float yHeight2 = bounds.Bottom - yMid - rowHeight;

        // The column area is cleared to the chart background first, so bars under the tape are
        // hidden.
        tapeBrush.Color = ChartControl.BackColor;
        graphics.FillRectangle(tapeBrush, horizontalStyle == AMT2HorizontalStyle.Left ?
          0 : bounds.Right - dispWidth, bounds.Top, dispWidth + 2, bounds.Height);

        //-- draw the 'result boxes'
        RectangleF resultTop = new RectangleF(
          xPos,
          bounds.Top,
          dispWidth,
          yHeight);
        // Vertical gradients fade each box toward the outer edge: the buy box goes from
        // transparent at the top to strongest next to the middle, and the sell box the other way
        // round.
        using (LinearGradientBrush brBuy = new LinearGradientBrush(resultTop, Color.Transparent,
          AcmeColor.Create(maxTapeOpacity, buyColor), LinearGradientMode.Vertical))
        {
          graphics.FillRectangle(brBuy, resultTop);
        }

        RectangleF resultBottom = new RectangleF(
          xPos,
          yMid + rowHeight,
          dispWidth,
          yHeight2);
        // The sell gradient lists its colors in reverse order to the buy gradient, so the
        // strongest band touches the middle row.
        using (LinearGradientBrush brSell = new LinearGradientBrush(resultBottom,
          AcmeColor.Create(maxTapeOpacity, sellColor), Color.Transparent, LinearGradientMode.Vertical))
        {
          graphics.FillRectangle(brSell, resultBottom);
        }

        //-- draw the divider
        tapeBrush.Color = ChartControl.BackColor;
        // Clears a strip scaleWidth + 1 wide on the chart-facing edge so the scale bands sit on
        // plain background and not on the gradient.
        graphics.FillRectangle(tapeBrush, xPos + (horizontalStyle == AMT2HorizontalStyle.Left ?
          0 : dispWidth - scaleWidth - 1), bounds.Top, scaleWidth + 1, bounds.Height);

        // Integer division happens before the float conversion, so 164 gives 16, not 16.4.
        float scaleOpacities = maxScaleOpacity / 10;

        #region Buy/Sell Imbalance Scale
        float buyYPos = resultTop.Top;
        float buyYUnit = resultTop.Height / 10;

        float sellYPos = resultBottom.Top;
        // Sell bands stop 1.5 rows short of the bottom, so the ten sell bands are shorter than the
        // ten buy bands.
        float sellYUnit = ((resultBottom.Height - rowHeight * 1.5f) / 10);

        // The loop runs y = 9 down to 0 while drawing from the outer edges toward the middle.
        int y = 10;
        while (y-->0)
        {
          // Buy bands start at alpha 16 * 10 = 160 at the top and fade to 16 next to the middle,
          // using the 164 default.
          tapeBrush.Color = AcmeColor.Create(scaleOpacities * (y + 1), buyColor);
          graphics.FillRectangle(tapeBrush,
            (xPos + (horizontalStyle == AMT2HorizontalStyle.Left ?
              1 : dispWidth - scaleWidth)), buyYPos,
            scaleWidth - 1, buyYUnit);

          // Sell bands start at 164 - 16 * 9 = 20 next to the middle and reach 164 at the bottom,
          // so both scales are strongest at the outer edges.
          tapeBrush.Color = AcmeColor.Create(maxScaleOpacity - (scaleOpacities * y), sellColor);
          graphics.FillRectangle(tapeBrush,
            (xPos + (horizontalStyle == AMT2HorizontalStyle.Left ?
              1 : dispWidth - scaleWidth)), sellYPos,
            scaleWidth - 1, sellYUnit);

          buyYPos += buyYUnit;
          sellYPos += sellYUnit;
        }
        #endregion Buy/Sell Imbalance Scale

        //-- draw the current transaction centered between the two boxes:
        if(currentTick != null)
        {
          // The block marker is chosen by blockTrade, but Tick.Format builds its string only on
          // the first call and returns the same text afterward.
          string currStr = currentTick.Format(this.horizontalStyle, currentTick.Volume >= blockTrade);

          // The middle row uses the axis color when the trade has not been classified.
          tapeBrush.Color = currentTick.Direction > 0 ?
            buyColor :
            (currentTick.Direction < 0 ?
            sellColor :
            ChartControl.AxisColor);

          if (horizontalStyle == AMT2HorizontalStyle.Right)
          {
            graphics.DrawString(currStr, tapeFont, tapeBrush,
              xPos + rowHeight / 4, yMid, formatLeft);
          }
          else if (horizontalStyle == AMT2HorizontalStyle.Left)
          {
            graphics.DrawString(currStr, tapeFont, tapeBrush,
              xPos + dispWidth - rowHeight / 4, yMid, formatRight);
          }

          //-- calculate imbalance, render buy/sell totals
          Tick tick = null;
          // Totals start from the current trade, then add every listed trade, including ones too
          // far out to be drawn.
          long imbalBuyVol = 0;
          long imbalSellVol = 0;

          if (currentTick.Direction > 0)
            imbalBuyVol += currentTick.Volume;
          else if (currentTick.Direction < 0)
            imbalSellVol += currentTick.Volume;

          // A single loop walks both lists to the longer count, and each side is skipped once its
          // own list runs out.
          int maxCount = Math.Max(buyTicks.Count, sellTicks.Count);
          for (int i = 0; i < maxCount; ++i)
          {
            // blue trades above the middle line
            if (buyTicks.Count > i)
            {
              tick = buyTicks[i];
              imbalBuyVol += tick.Volume;

              string buyString = tick.Format(this.horizontalStyle, tick.Volume >= blockTrade);

              // With rowHeight 12 and yMid 294, buy row 0 gives yq 285 and is drawn centered at
              // 273, row 1 at 261, and so on upward. Rows whose yq is above bounds.Top are skipped
              // but still counted.
              float yq = yMid - (rowHeight * (i + 1)) + rowHeight / 4;

              if (yq >= bounds.Top)
              {
                // The color is set per row because megablocks switch to megablockColor.
                tapeBrush.Color = tick.Volume < megaBlockTrade ? buyColor : megablockColor;

                if (horizontalStyle == AMT2HorizontalStyle.Right)
                {
                   graphics.DrawString(buyString, tapeFont,
                    tapeBrush, xPos + scaleRightOffset + rowHeight / 4, yq - rowHeight, formatLeft);
                }
                else if (horizontalStyle == AMT2HorizontalStyle.Left)
                {
                  graphics.DrawString(buyString, tapeFont,
                    tapeBrush, xPos + dispWidth - rowHeight / 4, yq - rowHeight, formatRight);
                }
              }
            }

            // red trades below the middle line
            if (sellTicks.Count > i)
            {
              tick = sellTicks[i];
              imbalSellVol += tick.Volume;

              string sellString = tick.Format(this.horizontalStyle, tick.Volume >= blockTrade);
              // The mirror of the buy placement: with the same numbers, sell row 0 is drawn
              // centered at 315, then 327, and so on down, skipped once past bounds.Bottom.
              float yp = yMid + (rowHeight * (i + 1)) - rowHeight / 4;

              if (yp <= bounds.Bottom)
              {
                tapeBrush.Color = tick.Volume < megaBlockTrade ? sellColor : megablockColor;

                if (horizontalStyle == AMT2HorizontalStyle.Right)
                {
                  graphics.DrawString(sellString, tapeFont,
                    tapeBrush, xPos + scaleRightOffset + rowHeight / 4, yp + rowHeight, formatLeft);
                }
                else if (horizontalStyle == AMT2HorizontalStyle.Left)
                {
                  graphics.DrawString(sellString, tapeFont,
                    tapeBrush, xPos + dispWidth - rowHeight / 4, yp + rowHeight, formatRight);
                }
              }
            }
          }

          //-- imbalance moves to -1, or 1
          double imbalance = 0;

          // The meter is drawn only when enabled. The totals above are computed either way but
          // used only here.
          if(showImbalance)
          {

          //-- render imbalance
          float indLen = scaleWidth;
          // Marker height in pixels; the marker spans scaleWidth plus a few pixels across.
          float indWidth =  9;

          // The marker moves away from its start by imbalance times this distance.
          float imbalDistance = bounds.Top + bounds.Height / 2f;
          // Equal totals, including both zero, leave the marker centered on the middle row.
          float imbalYPos = yMid - indWidth / 2;
          if (imbalSellVol > imbalBuyVol)
          {
            // Selling dominates, so the result is negative: buy 100 and sell 300 give 100/300 - 1
            // = -0.667. The start point is the bottom edge of the buy box, and the marker is later
            // moved down from there.
            imbalance = (double)imbalBuyVol / imbalSellVol - 1;
            imbalYPos = resultTop.Bottom;
          }
          else if (imbalSellVol < imbalBuyVol)
          {
            // Buying dominates, so the result is positive: buy 300 and sell 100 give 1 - 100/300 =
            // 0.667. The start point is the top of the sell box, and the marker is later moved up.
            imbalance = 1.0 - (double)imbalSellVol / imbalBuyVol;
            imbalYPos = resultBottom.Top;
          }
          else if (imbalSellVol == imbalBuyVol)
          {
            imbalYPos = yMid - indWidth / 2;
          }

          // The arrow on the dominant side becomes fully opaque and the other stays at 64.
          int buyBkgAlpha = 64;
          int sellBkgAlpha = 64;
          int arrowWidth = (int)indLen - 4;

          // The percentage is truncated and capped at 99, so -0.667 shows "66%" and a one-sided
          // tape shows "99%", never 100.
          int alphaDiff = (int)Math.Min(Math.Abs(imbalance * 100), 99);

          string imbalString = alphaDiff + "%";

          // The text color follows the sign: buy color, sell color, or the axis color when
          // balanced.
          if (imbalance > 0)
          {
            buyBkgAlpha = 255;
            tapeBrush.Color = buyColor;
          }
          else if (imbalance < 0)
          {
            sellBkgAlpha = 255;
            tapeBrush.Color = sellColor;
          }
          else
          {
            tapeBrush.Color = ChartControl.AxisColor;
          }

          // The percentage goes on the chart-facing edge of the middle row, opposite the current
          // trade text.
          if (horizontalStyle == AMT2HorizontalStyle.Right)
          {
            graphics.DrawString(imbalString, tapeFont, tapeBrush,
              xPos + dispWidth, yMid, formatRight);
          }
          else if (horizontalStyle == AMT2HorizontalStyle.Left)
          {
            graphics.DrawString(imbalString, tapeFont, tapeBrush,
              xPos, yMid, formatLeft);
          }
          // [APLJ-206]
          if (horizontalStyle == AMT2HorizontalStyle.Right)
          {
            // An up triangle above the middle row and a down triangle below it, each arrowWidth
            // wide and tall (scaleWidth - 4, so 8 with the default).
            tapeBrush.Color = AcmeColor.Create(buyBkgAlpha, buyColor);
            float ax = (xPos + dispWidth) - indLen + 2;
            PointF[] arrows = {
                new PointF(ax, yMid - rowHeight),
                new PointF(ax + arrowWidth / 2, yMid - rowHeight - arrowWidth),
                new PointF(ax + arrowWidth, yMid - rowHeight)};
            graphics.FillPolygon(tapeBrush, arrows);

            tapeBrush.Color = AcmeColor.Create(sellBkgAlpha, sellColor);
            arrows = new PointF[] {
                new PointF(ax, yMid + rowHeight),
                new PointF(ax + arrowWidth / 2, yMid + rowHeight + arrowWidth),
                new PointF(ax + arrowWidth, yMid + rowHeight)
            };
            graphics.FillPolygon(tapeBrush, arrows);
          }
          else if (horizontalStyle == AMT2HorizontalStyle.Left)
          {
            // Same arrows for Left style, inset 2 pixels from xPos on the chart-facing edge.
            tapeBrush.Color = AcmeColor.Create(buyBkgAlpha, buyColor);
            PointF[] arrows = {
                new PointF(xPos + 2, yMid - rowHeight),
                new PointF(xPos + 2 + arrowWidth / 2, yMid - rowHeight - arrowWidth),
                new PointF(xPos + 2 + arrowWidth, yMid - rowHeight)
            };
            graphics.FillPolygon(tapeBrush, arrows);

            tapeBrush.Color = AcmeColor.Create(sellBkgAlpha, sellColor);
            arrows = new PointF[] {
                new PointF(xPos + 2, yMid + rowHeight),
                new PointF(xPos + 2 + arrowWidth / 2, yMid + rowHeight + arrowWidth),
                new PointF(xPos + 2 + arrowWidth, yMid + rowHeight)
            };
            graphics.FillPolygon(tapeBrush, arrows);
          }

          // APLJ-1402: imbalance meter floating issues
          if (imbalance > 0)
          {
            // The marker moves up from its start point in proportion to the imbalance, plus a row
            // and half its height, and is clamped to the top of the panel.
            imbalYPos = imbalYPos - (imbalDistance * (float)imbalance) - rowHeight - indWidth / 2 - 2;
            if (imbalYPos < bounds.Top)
            {
              imbalYPos = bounds.Top;
            }
          }
          else if (imbalance < 0)
          {
            // The marker moves down by the same rule for sell dominance and is clamped so its full
            // height stays inside the panel.
            imbalYPos = imbalYPos + (float)(imbalDistance * -imbalance) + rowHeight + indWidth / 2 - 2;
            if (imbalYPos > bounds.Bottom - indWidth)
            {
              imbalYPos = bounds.Bottom - indWidth;
            }
          }

          // The marker rectangle sits over the scale strip; Left style widens it by 1 pixel and
          // moves it 3 pixels out.
          RectangleF markerRect = new RectangleF(
              horizontalStyle == AMT2HorizontalStyle.Left ? xPos - 2 - 1 : xPos + dispWidth - indLen,
              (int)imbalYPos,
              ((int)(indLen) + 2 + (horizontalStyle == AMT2HorizontalStyle.Left ? 1 : 0)),
              (int)indWidth);

          PointF[] mPointsShdw = null;
          // The shadow is the same five-point outline offset 2 pixels down, pointing toward the
          // chart: rightward for Left style and leftward for Right style.
          if (horizontalStyle == AMT2HorizontalStyle.Left)
          {
            mPointsShdw = new PointF[] {
              new PointF(markerRect.X, markerRect.Y + 2f),
              new PointF(markerRect.Right + 2, markerRect.Y + 2),
              new PointF(markerRect.Right + 3 + 2, markerRect.Y + markerRect.Height / 2 + 2f),
              new PointF(markerRect.Right + 2, markerRect.Bottom + 2),
              new PointF(markerRect.X, markerRect.Bottom + 2)};
          }
          else if (horizontalStyle == AMT2HorizontalStyle.Right)
          {
            mPointsShdw = new PointF[] {
              new PointF(markerRect.X - 2, markerRect.Y + 2),
              new PointF(markerRect.X + markerRect.Width + 3, markerRect.Y + 2),
              new PointF(markerRect.X + markerRect.Width + 3, markerRect.Y + markerRect.Height + 2),
              new PointF(markerRect.X - 2, markerRect.Y + markerRect.Height + 2),
              new PointF(markerRect.X - 2 - 3, (int)markerRect.Y + markerRect.Height / 2 + 2)};
          }

          // The pen width is set to 2 for the marker outlines and restored afterward, so the
          // shared pen keeps its width of 1 for later use.
          float savePW = tapePen.Width;
          tapePen.Width = 2;

          // A translucent black outline is drawn first so the marker outline drawn next sits on
          // top of it.
          tapePen.Color = AcmeColor.Create(64, Color.Black);
          graphics.DrawPolygon(tapePen, mPointsShdw);

          PointF[] mPoints = null;
          if (horizontalStyle == AMT2HorizontalStyle.Left)
          {
            mPoints = new PointF[] {
              new PointF(markerRect.X, markerRect.Y),
              new PointF(markerRect.Right, markerRect.Y),
              new PointF(markerRect.Right + 3, markerRect.Y + markerRect.Height / 2f),
              new PointF(markerRect.Right, markerRect.Bottom),
              new PointF(markerRect.X, markerRect.Bottom)};
          }
          else if (horizontalStyle == AMT2HorizontalStyle.Right)
          {
            mPoints = new PointF[] {
              new PointF(markerRect.X, markerRect.Y),
              new PointF(markerRect.X + markerRect.Width + 3, markerRect.Y),
              new PointF(markerRect.X + markerRect.Width + 3, markerRect.Y + markerRect.Height),
              new PointF(markerRect.X, markerRect.Y + markerRect.Height),
              new PointF(markerRect.X - 3, (int)markerRect.Y + markerRect.Height / 2)};
          }

          // Only outlines are drawn; the marker is not filled, so the scale shows through.
          tapePen.Color = this.markerColor;
          graphics.DrawPolygon(tapePen, mPoints);

          tapePen.Width = savePW;
          }
        }
      }
      catch (System.Exception exc)
      {
        // Any drawing error is logged and the rest of that paint is skipped; the finally block
        // still restores the graphics settings.
        Log(exc.Message, Cbi.LogLevel.Error);
      }
      finally
      {
        #region Graphics Settings
        // restore the graphics settings to their previous values
        graphics.TextRenderingHint = thSave;
        graphics.SmoothingMode = smSave;
        #endregion
      }
    }

    /// <summary />
    internal sealed class Tick
    {
      /// <summary />
      internal const string BLOCK_MARKER = "■";
      /// <summary />
      internal double  Price;
      /// <summary>
      /// The price text as formatted by the instrument when the trade arrived.
      /// </summary>
      internal string  Formatted;
      internal DateTime TimeStamp;
      internal long    Volume;
      internal int    Direction;
      /// <summary>
      /// Cache for the display string, which Format builds on its first call.
      /// </summary>
      private  volatile string stringified = null;

      /// <summary />
      internal Tick(double p, string pf, long v, DateTime ts, int d)
      {
        // The constructor arguments are price, formatted price, volume, time and direction, but
        // the fields are assigned in a different order.
        this.Price = p;
        this.Formatted = pf;
        this.TimeStamp = ts;
        this.Volume = v;
        this.Direction = d;
      }

      /// <summary />
      public string Format(AMT2HorizontalStyle hs, bool isBlock)
      {
        // After the first call, the cached string is returned as is, whatever the arguments.
        if (this.stringified != null)
        {
          return this.stringified;
        }

        // Starting from an empty string lets the Left branch append after an optional marker. A
        // style that matches neither branch caches the empty string.
        this.stringified = string.Empty;

        // AMT2HorizontalStyle.Left is the default

        if(hs == AMT2HorizontalStyle.Right)
        {
          // Right style puts the price first: "4500.25  120 ■" for a block of 120.
          string s = Volume.ToString();
          stringified = Formatted + "  " + s ;
          if (isBlock)
            this.stringified += " " + Tick.BLOCK_MARKER;
        }
        else if(hs == AMT2HorizontalStyle.Left)
        {
          // Left style mirrors this so the price sits on the chart-facing edge: "■ 120  4500.25".
          string s = Volume.ToString();
          if (isBlock) this.stringified = Tick.BLOCK_MARKER + " ";
          this.stringified += s + "  " + Formatted;
        }
        return this.stringified;
      }

      /// <summary />
      public string Pattern
      {
        // Width sample only, never drawn: the price, a three-digit volume placeholder, the marker
        // and two more digits, so the measured width fits the widest likely row.
        get
        {
          // we'll use this pattern to determine the layout
          return Formatted + "  000 " + Tick.BLOCK_MARKER + " 00";
        }
      }
    }

    /// <summary />
    internal sealed class BookLevel
    {
      /// <summary />
      internal double    Price;
      internal DateTime   TimeStamp;
      internal long      Volume;
      internal int      Position;

      /// <summary />
      internal BookLevel(double p, long v, DateTime ts, int pos)
      {
        // The constructor arguments are price, volume, time and position.
        Price = p;
        TimeStamp = ts;
        Volume = v;
        Position = pos;
      }
    }

#region Properties
    /// <summary />
    [BrowsableAttribute(false)]
    public string TextColorSellSerialize
    {
      // String versions of the four colors, hidden from the property grid, carry the colors
      // through saved settings; each setter parses back into the same field the visible Color
      // property uses.
      get { return SerializableColor.ToString(sellColor); }
      set { sellColor = SerializableColor.FromString(value); }
    }

    /// <summary />
    [Browsable(false)]
    public string TextColorBuySerialize
    {
      get { return SerializableColor.ToString(buyColor); }
      set { buyColor = SerializableColor.FromString(value); }
    }

    /// <summary />
    [Browsable(false)]
    public string MegablockColorSerialize
    {
      get { return SerializableColor.ToString(megablockColor); }
      set { megablockColor = SerializableColor.FromString(value); }
    }

    /// <summary />
    [Browsable(false)]
    public string ImbalanceMarkerColorSerialize
    {
      get { return SerializableColor.ToString(markerColor); }
      set { markerColor = SerializableColor.FromString(value); }
    }

    /// <summary />
    [Description("The color of downtick or 'sell' transactions.")]
    [GridCategory("Parameters")]
    [DisplayName("0. Color - Tick, Sell")]
    public Color TextColorSell
    {
      get { return sellColor; }
      set { sellColor = value; }
    }

    /// <summary />
    [Description("The color of uptick or 'buy' transactions.")]
    [GridCategory("Parameters")]
    [DisplayName("0. Color - Tick, Buy")]
    public Color TextColorBuy
    {
      get { return buyColor; }
      set { buyColor = value; }
    }

    /// <summary />
    [Description("The color of 'megablock' transactions.")]
    [GridCategory("Parameters")]
    [DisplayName("0. Color - Megablocks")]
    public Color MegablockColor
    {
      get { return megablockColor; }
      set { megablockColor = value; }
    }

    /// <summary />
    [Description("The color the highlights around the tape column and the imbalance marker.")]
    [GridCategory("Parameters")]
    [DisplayName("0. Color - Imbalance Marker")]
    public Color ImbalanceMarkerColor
    {
      get { return markerColor; }
      set { markerColor = value; }
    }

    /// <summary />
    [Description("Buy or sell transactions can be determined using either the bid and ask price, " +
      "or by comparing the current price to the previous transaction price.")]
    [GridCategory("Parameters")]
    [DisplayName("1. Trades - Evaluation, Buy & Sell")]
    public AMT2TapeMode TapeMode
    {
      // Read on every trade, so a change applies from the next trade, but the stored direction
      // reference carries over.
      get { return tapeMode; }
      set { tapeMode = value; }
    }

    /// <summary />
    [Description("The maximum number of trades to be included in the buy/sell imbalance display.")]
    [GridCategory("Parameters")]
    [DisplayName("1. Trades - Maximum")]
    public int MaxRows
    {
      get { return maxRows; }
      // Clamped to at least 1; the lists are trimmed to the new limit only as new trades arrive.
      set { maxRows = Math.Max(1, value); }
    }

    /// <summary />
    [Description("The size of a 'regular' size block transaction.")]
    [GridCategory("Parameters")]
    [DisplayName("1. Trades - Size, Block")]
    public int BlockSize
    {
      get { return blockTrade; }
      // Both sizes are clamped to at least 1, and nothing forces the megablock size to be above
      // the block size.
      set { blockTrade = Math.Max(1, value); }
    }

    /// <summary />
    [Description("The size of a 'megablock' transactions. Megablocks can be specially colored to catch your eye.")]
    [GridCategory("Parameters")]
    [DisplayName("1. Trades - Size, Megablock")]
    public int MegaBlockSize
    {
      get { return megaBlockTrade; }
      set { megaBlockTrade = Math.Max(1, value); }
    }

    /// <summary />
    [Description("Set to a value greater than zero to filter transactions from the display. " +
      "Set to zero to show all transactions.")]
    [GridCategory("Parameters")]
    [DisplayName("1. Trades - Size, Minimum")]
    public long MinimumSize
    {
      get { return minimumSize; }
      // Negative values become 0, and at 0 every trade passes the volume check.
      set { minimumSize = Math.Max(0, value); }
    }

    /// <summary />
    [Description("The name of the sound file to play to signal a 'buy' block trade crosses the tape.")]
    [GridCategory("Parameters")]
    [DisplayName("2. Sound - Buy Block")]
    [TypeConverter(typeof(SoundCollectionConverter))]
    public string BuyBlockSound
    {
      // "None" disables the sound; any other value is passed to the sound call unchanged.
      get { return buyBlockSound; }
      set { buyBlockSound = value; }
    }

    /// <summary />
    [Description("The name of the sound file to play to signal a 'sell' block trade crosses the tape.")]
    [GridCategory("Parameters")]
    [DisplayName("2. Sound - Sell Block")]
    [TypeConverter(typeof(SoundCollectionConverter))]
    public string SellBlockSound
    {
      get { return sellBlockSound; }
      set { sellBlockSound = value; }
    }

    /// <summary />
    [Description("Setting this to true overrides the chart 'frame rate' and can make for a " +
      "much smoother flow to the tape but will use considerably more CPU " +
      "resources. Setting to false will use the default display update " +
      "interval for the chart, and is a better choice for resource-constrained machines.")]
    [GridCategory("Parameters")]
    [DisplayName("3. Style - Real Time Refresh")]
    public bool RefreshRealTime
    {
      // Checked on every trade, so turning it off stops forced refreshes at once.
      get { return refreshRealTime; }
      set { refreshRealTime = value; }
    }

    /// <summary />
    [Description("Controls the intensity of the color of the tape underneath the prints. Valid range 0 to 255.")]
    [GridCategory("Parameters")]
    [DisplayName("3. Style - Max Tape Opacity")]
    public int MaxTapeOpacity
    {
      get { return maxTapeOpacity; }
      // Clamped to 0-255, the valid alpha range, because it is used directly as the gradient
      // alpha.
      set { maxTapeOpacity = Math.Min(255, Math.Max(0, value)); }
    }

    /// <summary />
    [Description("Controls the intensity of the color of the buy/sell imbalance scale. Valid range 64 to 255.")]
    [GridCategory("Parameters")]
    [DisplayName("3. Style - Max Scale Opacity")]
    public int MaxScaleOpacity
    {
      get { return maxScaleOpacity; }
      // The lower bound of 64 keeps the faintest scale band visible: 64 / 10 = 6 per step.
      set { maxScaleOpacity = Math.Min(255, Math.Max(64, value)); }
    }

    /// <summary />
    [Description("Sets the side of the chart to which the tape is attached.")]
    [GridCategory("Parameters")]
    [DisplayName("3. Style - Attach To")]
    public AMT2HorizontalStyle HorizontalAttachment
    {
      get { return horizontalStyle; }
      set { horizontalStyle = value; }
    }

    /// <summary />
    [Description("Sets the size font used to display transactions on the tape.")]
    [GridCategory("Parameters")]
    [DisplayName("3. Style - Tape Font Size")]
    public int TapeFontSize
    {
      get { return tapeFontSize; }
      // Not clamped; the value is used only when the font is built in OnStartUp.
      set { tapeFontSize = value; }
    }

    /// <summary />
    [Description("Set to true to display the imbalance meter, false to hide.")]
    [GridCategory("Parameters")]
    [DisplayName("4. Show - Imbalance Meter")]
    public bool ShowImbalance
    {
      // When false, Plot skips the percentage, arrows and marker, but the tape rows are still
      // drawn.
      get { return showImbalance; }
      set { showImbalance = value; }
    }

    /// <summary />
    [XmlIgnore()]
    [Description("The version of this indicator or study.")]
    [Category("Acme Market Analytics")]
    public string Version
    {
      // Read-only and excluded from XML, so it is computed each time and never saved with the
      // settings.
      get { return AcmeVersion.ForType(GetType()); }
    }

    /// <summary />
    [XmlIgnore()]
    [DisplayName("License Summary")]
    [Description("Summary of your current license information.")]
    [Category("Acme Market Analytics")]
    public string Summary
    {
      // Read-only and excluded from XML, so it is never stored with the settings.
      get { return L2Cache.Summary; }
    }
#endregion Properties
  }
}
