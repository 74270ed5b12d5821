// Stand-in for the trading platform's part with an indicator (the host program cannot be had):
// it builds each series' bars from market data, runs the indicator's events over the history and
// then live, paints it into a bitmap, and keeps what it showed and logged readable.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Indicator;

namespace HostStandIn
{
	public sealed class ReplayChart
	{
		private readonly Instrument instrument;
		private readonly Period period;
		private readonly Session session;
		private readonly List<MarketDataEventArgs> marketData;
		private readonly Connection connection = new Connection();
		private readonly List<KeyValuePair<LogLevel, string>> logLines = new List<KeyValuePair<LogLevel, string>>();
		private Indicator indicator;
		private Bars[] bars;
		private int[] closedBars;
		private List<MarketDataEventArgs> live;

		/// <param name="session">The chart's session template; prints outside it make no bars.</param>
		public ReplayChart(Instrument instrument, Period period, Session session, IEnumerable<MarketDataEventArgs> marketData)
		{
			this.instrument = instrument;
			this.period = period;
			this.session = session;
			this.marketData = marketData.OrderBy(e => e.Time).ToList();
		}

		public Provider Provider
		{
			get { return connection.Options.Provider; }
			set { connection.Options.Provider = value; }
		}

		public ChartControl ChartControl { get; private set; }
		public Bars[] BarsArray { get { return bars; } }
		public IList<KeyValuePair<LogLevel, string>> LogLines { get { return logLines; } }
		public IDictionary<string, Tuple<string, TextPosition>> Texts { get { return indicator.FixedTexts; } }
		public IDictionary<int, Color> BackColors { get { return indicator.BackColors; } }

		/// <summary>
		/// Initializes the indicator, builds the bars of the events before liveFrom and starts the
		/// indicator up on them. The caller may act before Replay hands it the first bar.
		/// </summary>
		public void Start(Indicator indicator, DateTime liveFrom)
		{
			this.indicator = indicator;
			MarketData data = new MarketData(connection);
			bars = new Bars[] { new Bars(period, session, data) };
			ChartControl = new ChartControl(bars[0]);
			indicator.Instrument = instrument;
			indicator.ChartControl = ChartControl;
			indicator.LogTo = (message, level) => logLines.Add(new KeyValuePair<LogLevel, string>(level, message));
			indicator.BarsArray = bars;
			indicator.CurrentBars = new int[] { -1 };
			indicator.Historical = true;
			Call(indicator.Initialize);

			bars = bars.Concat(indicator.AddedPeriods.Select(p => new Bars(p, session, data))).ToArray();
			indicator.BarsArray = bars;
			indicator.CurrentBars = new int[bars.Length];
			bool inSession;
			foreach (MarketDataEventArgs e in marketData.Where(e => e.Time < liveFrom && e.MarketDataType == MarketDataType.Last))
				foreach (Bars b in bars)
					b.Add(e, out inSession);
			live = marketData.Where(e => e.Time >= liveFrom).ToList();
			closedBars = bars.Select(b => b.Count - 1).ToArray();

			for (int s = 0; s < bars.Length; s++)
				SetCurrent(s, Math.Min(0, bars[s].Count - 1));
			indicator.BarsInProgress = 0;
			if (bars[0].Count > 0)
				connection.Now = bars[0].GetTime(0);
			Call(indicator.OnStartUp);
			for (int s = 0; s < bars.Length; s++)
				SetCurrent(s, -1);
		}

		/// <summary>
		/// Hands the indicator each history bar once, in time order with series 0 first on equal
		/// times, then each live event.
		/// </summary>
		public void Replay()
		{
			var history = bars.SelectMany((b, s) => Enumerable.Range(0, b.Count).Select(i => new { s, i, time = b.GetTime(i) }))
				.OrderBy(x => x.time).ThenBy(x => x.s);
			indicator.FirstTickOfBar = true;
			foreach (var x in history)
			{
				connection.Now = x.time;
				SetCurrent(x.s, x.i);
				Call(indicator.OnBarUpdate);
			}

			indicator.Historical = false;
			foreach (MarketDataEventArgs e in live)
			{
				connection.Now = e.Time;
				bool[] updated = new bool[bars.Length];
				bool[] opened = new bool[bars.Length];
				if (e.MarketDataType == MarketDataType.Last)
				{
					for (int s = 0; s < bars.Length; s++)
					{
						int previous = bars[s].Count - 1;
						opened[s] = bars[s].Add(e, out updated[s]);
						if (opened[s] && indicator.CalculateOnBarClose && previous > closedBars[s])
						{
							// The bar before the new one has closed.
							closedBars[s] = previous;
							indicator.FirstTickOfBar = true;
							SetCurrent(s, previous);
							Call(indicator.OnBarUpdate);
						}
						if (updated[s])
							SetCurrent(s, bars[s].Count - 1);
					}
				}

				indicator.BarsInProgress = 0;
				Call(() => indicator.OnMarketData(e));

				for (int s = 0; s < bars.Length; s++)
				{
					if (updated[s] && !indicator.CalculateOnBarClose)
					{
						indicator.FirstTickOfBar = opened[s];
						SetCurrent(s, bars[s].Count - 1);
						Call(indicator.OnBarUpdate);
					}
				}
			}
		}

		/// <summary>
		/// Paints the indicator over the last bars that fit, then the fixed texts in their corners.
		/// </summary>
		public Bitmap Paint(int width, int height)
		{
			ChartControl cc = ChartControl;
			cc.LastBarPainted = bars[0].Count - 1;
			cc.FirstBarPainted = Math.Max(0, bars[0].Count - (width - cc.BarMarginRight) / cc.BarSpace);
			indicator.BarsInProgress = 0;
			double min = double.MaxValue, max = double.MinValue;
			for (int i = cc.FirstBarPainted; i <= cc.LastBarPainted; i++)
			{
				min = Math.Min(min, bars[0].Get(i).Low);
				max = Math.Max(max, bars[0].Get(i).High);
			}
			Call(() => indicator.GetMinMaxValues(cc, ref min, ref max));
			// The price scale leaves 16 pixels above and below the bars.
			double margin = (max - min) * 16 / (height - 32);
			min -= margin;
			max += margin;

			Rectangle bounds = new Rectangle(0, 0, width, height);
			cc.SetScale(bounds, min, max);
			Bitmap bitmap = new Bitmap(width, height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Brush brush = new SolidBrush(cc.AxisColor))
			{
				graphics.Clear(cc.BackColor);
				Call(() => indicator.Plot(graphics, bounds, min, max));
				foreach (Tuple<string, TextPosition> text in indicator.FixedTexts.Values)
				{
					SizeF size = graphics.MeasureString(text.Item1, cc.Font);
					bool right = text.Item2 == TextPosition.TopRight || text.Item2 == TextPosition.BottomRight;
					bool bottom = text.Item2 == TextPosition.BottomLeft || text.Item2 == TextPosition.BottomRight;
					graphics.DrawString(text.Item1, cc.Font, brush, right ? width - size.Width - 4 : 4,
						bottom ? height - size.Height - 4 : 4);
				}
			}
			return bitmap;
		}

		public void Close()
		{
			Call(indicator.OnTermination);
		}

		private void SetCurrent(int series, int index)
		{
			indicator.BarsInProgress = series;
			indicator.CurrentBars[series] = index;
			bars[series].CurrentBar = index;
		}

		/// <summary>
		/// As the host does, an exception from the indicator is logged as an error.
		/// </summary>
		private void Call(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				logLines.Add(new KeyValuePair<LogLevel, string>(LogLevel.Error, e.ToString()));
			}
		}
	}
}
