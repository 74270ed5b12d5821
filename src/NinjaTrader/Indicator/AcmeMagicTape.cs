/*
 * Draws a time-and-sales tape over a chart. Each Last trade from the market data feed is
 * classified as up, down or unchanged, filtered by size, and held in a queue capped at MaxRows,
 * while bid and ask updates are kept for that classification. Plot later copies the queue and
 * draws the newest trade at the top, with time, price and quantity columns, a marker for block
 * sizes, and colours for direction and megablocks. The data handler and Plot both do nothing while
 * refID is zero, and only the L2Cache.Try call in OnStartUp is given refID to set. The
 * tick-direction state in priceDirectionRef and tickDirectionRef carries over from one trade to
 * the next.
 */
namespace NinjaTrader.Indicator
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Printing;
	using System.Drawing.Text;			// for text display options
	using System.Xml.Serialization;
	using VendorLicense;
	using NinjaTrader.Cbi;				// for BarsType and other NT objects
	using NinjaTrader.Data;				// for access to Bars[] array object
	using NinjaTrader.Gui.Chart;

	[Description("")]
	public sealed class AcmeMagicTape : Indicator
	{
		/// <summary>
		/// None is reported only before any trade has set a direction; once Up or Down is chosen,
		/// later trades keep it until a new signal arrives.
		/// </summary>
		private enum TickDirection
		{
			None,
			Up,
			Down
		}
		
		/// <summary>
		/// One queued trade, captured when its Last event arrives; Direction is fixed at capture,
		/// so later mode or reference changes do not recolour rows already queued.
		/// </summary>
		private class TapePrint
		{
			public DateTime When;
			public double Price;
			public long Volume;
			public  TickDirection Direction;

			public TapePrint(DateTime w, double p, long v, TickDirection td)
			{
				this.When = w;
				this.Price = p;
				this.Volume = v;
				this.Direction = td;
			}
		}
		
		/// <summary>
		/// Appended once after the quantity of any row whose volume reaches blockSize.
		/// </summary>
		private const string blockTrade = "■";
		/// <summary>
		/// Volumes at or above this count as blocks: they get the row marker and can trigger a
		/// sound. With the default 99, a 99-lot is a block and a 98-lot is not.
		/// </summary>
		private int blockSize = 99;
		/// <summary>
		/// At or above this the row text is drawn in the megablock colour instead of the direction
		/// colour; it is checked independently of blockSize.
		/// </summary>
		private int megaBlockSize = 299;
		private bool showHeader = true;
		private int tapeWidth = 160;
		/// <summary>
		/// Upper bound on the queue length, enforced after each enqueue in OnMarketData.
		/// </summary>
		private int maxRows = 50;
		private int minimumSize = 0;				// minimum size trade to display
		private bool showAllETH = true;
		private bool use24HourClock = false;
		private string buyBlockSound = "AMT-BuyBlock.wav";
		private string sellBlockSound = "AMT-SellBlock.wav";
		private Color backgroundColor = Color.FromArgb(200, 0, 0, 0);
		private Color textLabelColor = Color.White;
		private Color downtickColor = Color.Red;
		private Color uptickColor = Color.Lime;
		private Color megablockColor = Color.DodgerBlue;
		private Color downtickBackColor = Color.Transparent;
		private Color uptickBackColor = Color.Transparent;
		/// <summary>
		/// Latest bid and ask seen, used only in BidAsk mode; they stay 0.0 until the first Bid or
		/// Ask event, so until then any trade with a non-negative price counts as at or above the
		/// ask and is marked Up.
		/// </summary>
		private double lastBid = 0.0;
		private double lastAsk = 0.0;
		private SolidBrush backgroundBrush;
		private SolidBrush textLabelBrush;
		/// <summary>
		/// Recoloured per row in Plot to the up or down background colour; its initial Color.Empty
		/// is never drawn, because fills happen only when that background colour has nonzero alpha.
		/// </summary>
		private SolidBrush textBackBrush;
		private SolidBrush textBrush;
		private SolidBrush textBrushBuy;
		private SolidBrush textBrushSell;
		private SolidBrush textBrushMegaBlock;
		private float tapeFontSize = 7f;
		/// <summary>
		/// Built on the first Plot from the chart font name, FontSize and UseBoldTapeFont, then
		/// reused by every later Plot.
		/// </summary>
		private Font tapeFont = null;
		private bool useBoldTapeFont = false;
		private AMTAttachment attachTo = AMTAttachment.Right;
		/// <summary>
		/// Price of the previous trade, starting at 0.0; together with tickDirectionRef it is the
		/// state GetTickDirection carries between trades.
		/// </summary>
		private double priceDirectionRef = 0.0;
		private TickDirection tickDirectionRef = TickDirection.None;
		private AMTMode tapeMode = AMTMode.UpDownTick;
		/// <summary>
		/// Holds the oldest trade at the head and the newest at the tail.
		/// </summary>
		private Queue trades;					// queue gives first-in, first-out object

		/// <summary>
		/// Creates the queue and one brush per colour from the field values as they stand at this
		/// point; Plot draws with these brushes. textBrush is the starting brush, so rows with
		/// direction None drawn before any Up or Down row use the label colour.
		/// </summary>
		protected override void Initialize()
		{
			this.trades = new Queue(maxRows);
			this.backgroundBrush = new SolidBrush(this.backgroundColor);
			this.textLabelBrush = new SolidBrush(this.textLabelColor);
			this.textBrush = new SolidBrush(this.textLabelColor);
			this.textBackBrush = new SolidBrush(Color.Empty);
			this.textBrushBuy = new SolidBrush(this.uptickColor);
			this.textBrushSell = new SolidBrush(this.downtickColor);
			this.textBrushMegaBlock = new SolidBrush(megablockColor);
			
			this.ChartOnly = true;
			this.Overlay = true;
			this.BarsRequired = 0;
		}
		
		private long refID = 0;
		protected override void OnStartUp()
		{
			// Passes refID by reference; while it stays zero, OnMarketData ignores every event and
			// Plot returns before drawing anything, including the underlay.
			L2Cache.Try(this, 2, ref this.refID);
		}
		
		#region OnMarketData

		// Note: this routine does not retrieve market data from NT; it just makes a copy
		// of the most recently retrieved Last transaction.

		protected override void OnMarketData(MarketDataEventArgs e)
		{
			if (this.refID != 0)
			{
				// After a trade is queued, at most one old entry is removed, so a full queue stays
				// at maxRows entries. The trim and the sound check are skipped for trades that the
				// size filter rejects.
				try
				{
					// Only Last events become tape rows; Bid and Ask events just refresh lastBid
					// and lastAsk, and any other type is ignored.
					if (e.MarketDataType == MarketDataType.Last)
					{
						long vol = e.Volume;
						// Direction is computed before the size filter, so trades that are
						// filtered out still move the tick-direction reference. Example in
						// UpDownTick mode with a minimum of 10: a 2-lot at 10.25 after a trade at
						// 10.00 is dropped but sets the state to Up, so a following 20-lot at
						// 10.25 is shown as Up.
						TapePrint tp = new TapePrint(e.Time, e.Price, vol, GetTickDirection(e.Price, lastBid, lastAsk));

						// Outside the session with ShowAllETH set, every trade is queued
						// regardless of size. Otherwise, in or out of the session, the trade is
						// queued only when it meets the minimum size.
						if (!Instrument.MasterInstrument.Session.InSession(e.Time, Bars.Period, true) && this.showAllETH == true)
						{
							// in ETH and we're showing all, ignore the filter
							this.trades.Enqueue(tp);
						}
						else if (vol >= this.minimumSize)
						{
							// vol meets minimum size requirements, queue up
							this.trades.Enqueue(tp);
						}
						else
							return;

						// remove oldest print entry, once a trade has taken its place
						if (trades.Count > maxRows)
							trades.Dequeue();

						// now see if we play a sound
						if (vol >= this.blockSize)
						{
							// Reached only for trades that were queued. The buy sound is tried
							// first and only for Up trades; a Down trade falls through to the sell
							// sound, and a None trade plays neither. Example: with blockSize 99, a
							// 150-lot Down print plays the sell sound if CanSoundOff accepts that
							// file name.
							if (AcmeUtils.CanSoundOff(this.buyBlockSound) && tp.Direction == TickDirection.Up)
								AcmeUtils.SoundOff(this.buyBlockSound);
							else if (AcmeUtils.CanSoundOff(this.sellBlockSound) && tp.Direction == TickDirection.Down)
								AcmeUtils.SoundOff(this.sellBlockSound);
						}
					}
					else if (e.MarketDataType == MarketDataType.Bid)
						this.lastBid = e.Price;
					else if (e.MarketDataType == MarketDataType.Ask)
						this.lastAsk = e.Price;
				}
				catch (System.Exception)
				{
				}
			}
		}
		#endregion
		
		#region OnBarUpdate
		protected override void OnBarUpdate()
		{
			// no real relevance to BarUpdate here for tape updating
		}
		#endregion
		#region GetTickDirection
		/// <summary>
		/// Returns the direction of the previous trade when the price gives no new signal. In
		/// UpDownTick mode an unchanged price keeps the last direction. In BidAsk mode a price
		/// strictly between bid and ask keeps it as well. Before any signal it stays None, and the
		/// first trade counts as Up whenever its price is above the initial 0.0 reference.
		/// </summary>
		private TickDirection GetTickDirection(double price, double bid, double ask)
		{
			// In BidAsk mode, with bid 10.00 and ask 10.25, a trade at 10.25 or above is Up, one
			// at 10.00 or below is Down, and one at 10.10 keeps the previous direction. A mode
			// matching neither branch leaves the direction unchanged.
			if (this.tapeMode == AMTMode.UpDownTick)
			{
				// Example in UpDownTick mode: prices 10.00, 10.25, 10.25, 10.00 give Up, Up, Up,
				// Down.
				if (price > this.priceDirectionRef)
					this.tickDirectionRef = TickDirection.Up;
				else if (price < this.priceDirectionRef)
					this.tickDirectionRef = TickDirection.Down;
			}
			else if (this.tapeMode == AMTMode.BidAsk)
			{
				// transaction at ask or greater
				if (price >= ask)
					this.tickDirectionRef = TickDirection.Up;
				else if (price <= bid)
					this.tickDirectionRef = TickDirection.Down;
			}

			// save off reference point
			if (this.priceDirectionRef != price)
				this.priceDirectionRef = price;

			// Returns shared state rather than a value local to this call; the next trade's
			// classification starts from these same fields.
			return this.tickDirectionRef;
		}
		#endregion

		#region Plot
		/// <summary>
		/// Draws the underlay, then either one row per queued trade or a placeholder message when
		/// the queue is empty; it reads the trades without removing them.
		/// </summary>
		public override void Plot(Graphics graphics, Rectangle bounds, double min, double max)
		{
			if (this.refID == 0)
				return;

			if (this.tapeFont == null)
				tapeFont = new Font(ChartControl.Font.Name, tapeFontSize, (this.useBoldTapeFont ? FontStyle.Bold : FontStyle.Regular));

			// Smoothing and the text hint are swapped for drawing and put back in the finally
			// block, so later chart drawing gets its old settings even if a draw call throws.
			SmoothingMode oldSmoothingMode = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.HighQuality;

			TextRenderingHint oldTextRenderingHint = graphics.TextRenderingHint;
			graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

			try
			{
				// Example: with bounds.Right 800 and tapeWidth 160, a right-attached tape starts
				// at x 640; the underlay spans the full chart height.
				float xPos = this.attachTo == AMTAttachment.Left ? bounds.Left : bounds.Right - this.tapeWidth;

				graphics.FillRectangle(backgroundBrush, xPos, bounds.Top, tapeWidth, bounds.Height);

				if (this.trades.Count > 0)
				{
					float gutter = 4f;
					float tapeColumn = xPos + gutter;
					float headerTop = 4f;
					// Column gaps scale with the font size: at 7 the gap after the time is 14 and
					// the gap after the price is 15.75.
					float fieldGutter = tapeFontSize * 2f;
					float headerGutter = tapeFontSize * 2.25f;
					string when = "Time";
					string price = "Price";
					string volume = "Qty";

					// The height of the header text sets both the header band and the row pitch.
					// Example: with a height of 12 and bounds.Top 0, rowsTop is 13.33, the first
					// row is drawn at y 14.33 and the second at 26.33.
					SizeF size = graphics.MeasureString(when, tapeFont);
					float rowsTop = bounds.Top + (size.Height + 1.33f);
					int count = 0;
					float yPos = 0;
					// Drawing works on an array snapshot, so the queue itself is not altered here.
					Object[] items = trades.ToArray();

					TapePrint tp = null;
					string blocks = null;
					SolidBrush brush = textBrush;
					string time, prc, vol;
					time = prc = vol = null;
					SizeF timeSize = SizeF.Empty;
					SizeF prcSize = SizeF.Empty;
					string clockTime = (this.use24HourClock == true ? "HH:mm:ss" : "h:mm:sstt");

					// Walks from the tail of the array, so the newest trade lands on row 0 at the
					// top and the oldest at the bottom; count is the row number.
					int index = items.Length;
					while (index-->0)
					{
						tp = (TapePrint) items[index];
						time = tp.When.ToString(clockTime);
						prc = Instrument.MasterInstrument.FormatPrice(tp.Price);
						vol = tp.Volume.ToString();

						// measure sizes
						timeSize = graphics.MeasureString(time, tapeFont);
						// The price and quantity columns start after this row's own measured text,
						// so their x positions can differ between rows whose time or price strings
						// differ in width.
						prcSize = graphics.MeasureString(prc, tapeFont);

						// A print with direction None keeps the brush of the previously drawn row.
						// On the first row that brush is the label colour.
						if (tp.Direction == TickDirection.Up)
						{
							brush =  textBrushBuy;
							textBackBrush.Color = uptickBackColor;
						}
						else if (tp.Direction == TickDirection.Down)
						{
							brush = textBrushSell;
							textBackBrush.Color = downtickBackColor;
						}

						// block trades get a solid box marker
						if (tp.Volume >= this.blockSize)
							blocks += blockTrade;

						// The megablock colour overrides the direction colour only for the text;
						// the background fill still follows the direction.
						if (tp.Volume >= this.megaBlockSize)
							brush = this.textBrushMegaBlock;

						// set Y position of each row
						yPos = (size.Height * count) + rowsTop + 1f;

						// if we have a back color, fill the rectangle in and allow a tiny bit of room for overlap
						if (tp.Direction == TickDirection.Up && this.uptickBackColor.A > 0)
							graphics.FillRectangle(textBackBrush, tapeColumn, yPos, tapeWidth, size.Height - 0.25f);
						else if (tp.Direction == TickDirection.Down && this.downtickBackColor.A > 0)
							graphics.FillRectangle(textBackBrush, tapeColumn, yPos, tapeWidth, size.Height - 0.25f);

						float colPos = tapeColumn;
						graphics.DrawString(time, tapeFont, brush, tapeColumn, yPos);

						// Headers are drawn on the first pass only, at that newest row's column
						// positions and at a fixed y of 4 whatever bounds.Top is.
						if (this.showHeader == true && index == items.Length-1)
							graphics.DrawString(when, tapeFont, textLabelBrush, colPos, headerTop);

						colPos = tapeColumn + timeSize.Width + fieldGutter;
						graphics.DrawString(prc, tapeFont, brush, colPos, yPos);	

						if (this.showHeader == true && index == items.Length-1)
							graphics.DrawString(price, tapeFont, textLabelBrush, colPos, headerTop);

						colPos += prcSize.Width + headerGutter;
						// blocks is reset after each row, so a row carries at most one marker.
						graphics.DrawString(vol + (blocks != null ? "  " + blocks : string.Empty), tapeFont, brush, colPos, yPos);

						if (this.showHeader == true && index == items.Length-1)
							graphics.DrawString(volume, tapeFont, textLabelBrush, colPos, headerTop);

						count++;
						blocks = null;
					}
				}
				else
				{
					// no trades information
					string noInfo = "T & S Off (Historical)";
					// The message is drawn only when ShowHeader is true; otherwise an empty queue
					// shows just the underlay.
					SizeF size = graphics.MeasureString(noInfo, tapeFont);
					RectangleF rect = new RectangleF(xPos, bounds.Top, tapeWidth, size.Height * 1.33f);
					StringFormat format = new StringFormat();
					format.LineAlignment = StringAlignment.Center;
					format.Alignment = StringAlignment.Center;

					if (this.showHeader == true)
						graphics.DrawString(noInfo, tapeFont, textLabelBrush, rect, format);
					format.Dispose();
				}
			}
			finally
			{
				graphics.SmoothingMode = oldSmoothingMode;
				graphics.TextRenderingHint = oldTextRenderingHint;
			}
		}
		#endregion
		
		#region Properties
		/// <summary>
		/// Read by Initialize when it builds the label brush and the default text brush.
		/// </summary>
		[Description("The color used to write the time, price and quantity labels.")]
		[GridCategory("Parameters")]
		[Gui.Design.DisplayName("0. Color - Label")]
		public Color TextLabelColor
		{
			get 
			{
				return this.textLabelColor;
			}
			set
			{
				this.textLabelColor = value;
			}
		}
		
		/// <summary>
		/// Hidden from the property grid; carries the same colour as a string through
		/// SerializableColor so it can be saved and restored with the indicator's settings. Every
		/// colour property in this region has a twin of this form.
		/// </summary>
		[Browsable(false)]
		public string TextLabelColorSerialize
		{
			get 
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(this.textLabelColor);
			}
			set
			{
				this.textLabelColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}


		[GridCategory("Parameters")]
		[Description("The color of the text for downtick or 'sell' transactions.")]
		[Gui.Design.DisplayName("0. Color - Tick, Down")]
		public Color TextColorDowntick
		{
			get 
			{
				return this.downtickColor;
			}
			set
			{
				this.downtickColor = value;
			}
		}
		
		[Browsable(false)]
		public string TextColorDowntickSerialize
		{
			get 
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(this.downtickColor);
			}
			set
			{
				this.downtickColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}	

		/// <summary>
		/// Transparent by default; any colour with nonzero alpha makes Plot fill a band behind down
		/// rows.
		/// </summary>
		[GridCategory("Parameters")]
		[Description("The color of the background for downtick or 'sell' transactions.")]
		[Gui.Design.DisplayName("0. Color - Tick, Down Background")]
		public Color BackColorDowntick
		{
			get 
			{
				return this.downtickBackColor;
			}
			set
			{
				this.downtickBackColor = value;
			}
		}
		
		[Browsable(false)]
		public string BackColorDowntickSerialize
		{
			get 
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(this.downtickBackColor);
			}
			set
			{
				this.downtickBackColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}	
		
		[Description("The color of the text for uptick or 'buy' transactions.")]
		[Gui.Design.DisplayName("0. Color - Tick, Up")]
		[GridCategory("Parameters")]
		public Color TextColorUptick
		{
			get 
			{
				return this.uptickColor;
			}
			set
			{
				this.uptickColor = value;
			}
		}
		
		[Browsable(false)]
		public string TextColorUptickSerialize
		{
			get 
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(this.uptickColor);
			}
			set
			{
				this.uptickColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[GridCategory("Parameters")]
		[Description("The color of the background for uptick or 'buy' transactions.")]
		[Gui.Design.DisplayName("0. Color - Tick, Up Background")]
		public Color BackColorUptick
		{
			get 
			{
				return this.uptickBackColor;
			}
			set
			{
				this.uptickBackColor = value;
			}
		}
		
		[Browsable(false)]
		public string BackColorUptickSerialize
		{
			get 
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(this.uptickBackColor);
			}
			set
			{
				this.uptickBackColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}
		
		[GridCategory("Parameters")]
		[Description("The color of 'megablock' transactions.")]
		[Gui.Design.DisplayName("0. Color - Megablocks")]
		public Color MegablockColor
		{
			get 
			{
				return this.megablockColor;
			}
			set
			{
				this.megablockColor = value;
			}
		}
		
		[Browsable(false)]
		public string MegablockColorSerialize
		{
			get 
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(this.megablockColor);
			}
			set
			{
				this.megablockColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}

		/// <summary>
		/// Filled across the full tape width and chart height before any text; the default is black
		/// at alpha 200.
		/// </summary>
		[GridCategory("Parameters")]
		[Description("The color of the time and sales color underlay. Set to Transparent for no underlay.")]
		[Gui.Design.DisplayName("0. Color - Background")]
		public Color TapeUnderlayColor
		{
			get 
			{
				return this.backgroundColor;
			}
			set
			{
				this.backgroundColor = value;
			}
		}
		
		[Browsable(false)]
		public string TapeUnderlayColorSerialize
		{
			get 
			{
				return NinjaTrader.Gui.Design.SerializableColor.ToString(this.backgroundColor);
			}
			set
			{
				this.backgroundColor = NinjaTrader.Gui.Design.SerializableColor.FromString(value);
			}
		}

		/// <summary>
		/// Chooses the branch taken in GetTickDirection; a change affects only trades that arrive
		/// afterwards, since each queued row keeps its stored direction.
		/// </summary>
		[GridCategory("Parameters")]
		[Description("Buy or sell transactions can be determined using either the bid and ask price, or by comparing the current price to the previous transaction price.")]
		[Gui.Design.DisplayName("1. Style - Buy or Sell Evaluation")]
		public AMTMode TapeMode
		{
			get 
			{
				return this.tapeMode;
			}
			set
			{
				this.tapeMode = value;
			}
		}
		
		[GridCategory("Parameters")]
		[Description("Sets the side to which tape is attached, either the left or right of the chart.")]
		[Gui.Design.DisplayName("1. Style - Attach To")]
		public AMTAttachment AttachTo
		{
			get 
			{
				return this.attachTo;
			}
			set
			{
				this.attachTo = value;
			}
		}

		[GridCategory("Parameters")]
		[Description("True to display the header, false to hide.")]
		[Gui.Design.DisplayName("1. Style - Show Header")]
		public bool ShowHeader
		{
			get 
			{
				return this.showHeader;
			}
			set
			{
				this.showHeader = value;
			}
		}
		
		[GridCategory("Parameters")]
		[Description("True to display time in 24 hour format, false for 12 hour + AM/PM.")]
		[Gui.Design.DisplayName("1. Style - 24 Hour Clock")]
		public bool Use24HourClock
		{
			get 
			{
				return this.use24HourClock;
			}
			set
			{
				this.use24HourClock = value;
			}
		}
		
		[GridCategory("Parameters")]
		[Description("Set to true to display prints in bold, false to display in regular-faced type.")]
		[Gui.Design.DisplayName("1. Style - Bold Font")]
		public bool UseBoldTapeFont
		{
			get 
			{
				return this.useBoldTapeFont;
			}
			set
			{
				this.useBoldTapeFont = value;
			}
		}

		/// <summary>
		/// Clamped to at least 1; besides the font it also scales the column gaps in Plot.
		/// </summary>
		[GridCategory("Parameters")]
		[Description("The size of the font (in pixels) used to display transaction rows.")]
		[Gui.Design.DisplayName("2. Size - Font")]
		public float FontSize
		{
			get 
			{
				return this.tapeFontSize;
			}
			set
			{
				this.tapeFontSize = Math.Max(1, value);
			}
		}

		/// <summary>
		/// Clamped to at least 0; at 0 every trade with a non-negative volume passes the filter.
		/// </summary>
		[GridCategory("Parameters")]
		[Description("Set to a value greater than zero to filter transactions from the display. Set to zero to show all transactions.")]
		[Gui.Design.DisplayName("2. Size - Minimum Trade")]
		public int MinimumSize
		{
			get 
			{
				return this.minimumSize;
			}
			set
			{
				this.minimumSize = Math.Max(0, value);
			}
		}
		
		/// <summary>
		/// Applies only when the trade time is outside the session as InSession reports it; inside
		/// the session the minimum size always applies.
		/// </summary>
		[GridCategory("Parameters")]
		[Description("If true and a min size filter is set, the filter will be disables in ETH and show all transactions.")]
		[Gui.Design.DisplayName("2. Size - Show All in ETH")]
		public bool ShowAllETH
		{
			get 
			{
				return this.showAllETH;
			}
			set
			{
				this.showAllETH = value;
			}
		}

		/// <summary>
		/// Clamped to at least 1; it drives both the row marker and the block sounds.
		/// </summary>
		[GridCategory("Parameters")]
		[Description("The size of a 'regular' size block transaction.")]
		[Gui.Design.DisplayName("2. Size - Block")]
		public int BlockSize
		{
			get 
			{
				return this.blockSize;
			}
			set
			{
				this.blockSize = Math.Max(1, value);
			}
		}

		/// <summary>
		/// Clamped to at least 1 and not required to exceed BlockSize; a trade at or above it gets
		/// the megablock colour whether or not it reaches BlockSize.
		/// </summary>
		[GridCategory("Parameters")]
		[Description("The size of a 'megablock' transactions. Megablocks can be specially colored to catch your eye.")]
		[Gui.Design.DisplayName("2. Size - Block, Mega")]
		public int MegaBlockSize
		{
			get 
			{
				return this.megaBlockSize;
			}
			set
			{
				this.megaBlockSize = Math.Max(1, value);
			}
		}

		/// <summary>
		/// Clamped to at least 1; it is the queue limit applied in OnMarketData.
		/// </summary>
		[GridCategory("Parameters")]
		[Description("The maximum number of rows to be displayed.")]
		[Gui.Design.DisplayName("3. Rows - Maximum")]
		public int MaxRows
		{
			get 
			{
				return this.maxRows;
			}
			set
			{
				this.maxRows = Math.Max(1, value);
			}
		}
		
		/// <summary>
		/// Sets the underlay width, the offset of a right-attached tape and the width of row
		/// backgrounds; the setter takes the value as given.
		/// </summary>
		[Description("The width of the time and sales underlayment.")]
		[GridCategory("Parameters")]
		[Gui.Design.DisplayName("4. Width - Tape Background")]
		public int TapeWidth
		{
			get 
			{
				return this.tapeWidth;
			}
			set
			{
				this.tapeWidth = value;
			}
		}
		
		/// <summary>
		/// The file is played only for queued Up block trades, and only if AcmeUtils.CanSoundOff
		/// accepts the name.
		/// </summary>
		[Description("The name of the sound file to play to signal a 'buy' block trade crosses the tape.  Set to 'None' for no sound.")]
		[TypeConverter(typeof(SoundCollectionConverter))]
		[GridCategory("Parameters")]
		[Gui.Design.DisplayName("5. Sound - Block, Buy")]
		public string BuyBlockSound
		{
			get 
			{
				return this.buyBlockSound;
			}
			set
			{
				this.buyBlockSound = value;
			}
		}
		
		/// <summary>
		/// Used only for queued Down block trades whose buy-sound check did not already play.
		/// </summary>
		[Description("The name of the sound file to play to signal a 'sell' block trade crosses the tape.  Set to 'None' for no sound.")]
		[TypeConverter(typeof(SoundCollectionConverter))]
		[GridCategory("Parameters")]
		[Gui.Design.DisplayName("5. Sound - Block, Sell")]
		public string SellBlockSound
		{
			get 
			{
				return this.sellBlockSound;
			}
			set
			{
				this.sellBlockSound = value;
			}
		}

		#region Version

		/// <summary>
		/// Read-only and excluded from XML serialization; the text comes from AcmeVersion for the
		/// runtime type.
		/// </summary>
		[Category("Acme Market Analytics")]
		[Description("The version of this indicator or study.")]
		[XmlIgnore]
		public string Version 
		{ 
			get { return AcmeVersion.ForType(GetType()); }
		} 
		#endregion


		/// <summary>
		/// Read-only and excluded from XML serialization; returns L2Cache.Summary as it is.
		/// </summary>
		[Category("Acme Market Analytics")]
		[Description("Summary of your current license information.")]
		[Gui.Design.DisplayName("License Summary")]
		[XmlIgnore]
		public string Summary 
		{ 
			get { return L2Cache.Summary; } }
			#endregion
		}
}
