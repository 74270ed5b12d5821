// Stand-in for the trading platform's indicator base class (the host program cannot be had):
// only the members that the indicators call. The replay chart keeps its state current.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Only the instrument name argument of Add below goes unused in this stub; NinjaTrader adds a
	/// series of the named instrument, while here every added series is built from the chart's
	/// instrument.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class GridCategoryAttribute : CategoryAttribute
	{
		public GridCategoryAttribute(string category)
			: base(category)
		{
		}
	}

	public class Indicator
	{
		internal readonly List<Period> AddedPeriods = new List<Period>();
		internal readonly Dictionary<int, Color> BackColors = new Dictionary<int, Color>();
		internal readonly Dictionary<string, Tuple<string, TextPosition>> FixedTexts = new Dictionary<string, Tuple<string, TextPosition>>();
		internal Action<string, LogLevel> LogTo;

		public Indicator()
		{
			Values = new DataSeries[] { new DataSeries(this, MaximumBarsLookBack.Infinite) };
		}

		public bool ChartOnly { get; set; }
		public bool Overlay { get; set; }
		public bool CalculateOnBarClose { get; set; }
		public bool PriceTypeSupported { get; set; }
		public int BarsRequired { get; set; }
		public int ZOrder { get; set; }
		public bool PaintPriceMarkers { get; set; }

		/// <summary>
		/// The background of the primary series' current bar.
		/// </summary>
		public Color BackColor
		{
			get { Color color; return BackColors.TryGetValue(CurrentBars[0], out color) ? color : Color.Empty; }
			set { BackColors[CurrentBars[0]] = value; }
		}

		public Instrument Instrument { get; internal set; }
		public double TickSize { get { return Instrument.MasterInstrument.TickSize; } }
		public Bars[] BarsArray { get; internal set; }
		public Bars Bars { get { return BarsArray[BarsInProgress]; } }
		public int BarsInProgress { get; internal set; }
		public int[] CurrentBars { get; internal set; }
		public int CurrentBar { get { return CurrentBars[BarsInProgress]; } }
		public bool Historical { get; internal set; }
		public bool FirstTickOfBar { get; internal set; }
		public int Count { get { return Bars.Count; } }
		public ChartControl ChartControl { get; internal set; }
		public int FirstBarIndexPainted { get { return ChartControl.FirstBarPainted; } }
		public int LastBarIndexPainted { get { return ChartControl.LastBarPainted; } }
		/// <summary>
		/// A fixed 0 in this stub, unlike NinjaTrader, where Displacement is a settable property
		/// that shifts the plots by that many bars.
		/// </summary>
		public int Displacement { get { return 0; } }

		public TimeSeries Time { get { return Bars.Time; } }
		public DataSeries Open { get { return Bars.Open; } }
		public DataSeries High { get { return Bars.High; } }
		public DataSeries Low { get { return Bars.Low; } }
		public DataSeries Close { get { return Bars.Close; } }
		public DataSeries Input { get { return Close; } }
		public DataSeries Value { get { return Values[0]; } }
		public DataSeries[] Values { get; private set; }

		protected internal virtual void Initialize()
		{
		}

		protected internal virtual void OnStartUp()
		{
		}

		protected internal virtual void OnTermination()
		{
		}

		protected internal virtual void OnBarUpdate()
		{
		}

		protected internal virtual void OnMarketData(MarketDataEventArgs e)
		{
		}

		public virtual void Plot(Graphics graphics, Rectangle bounds, double min, double max)
		{
		}

		public virtual void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
		{
		}

		/// <summary>
		/// Adds a secondary series of the chart's instrument, built by the replay chart.
		/// </summary>
		protected void Add(string instrumentName, PeriodType periodType, int value)
		{
			AddedPeriods.Add(new Period(periodType, value));
		}

		public void DrawTextFixed(string tag, string text, TextPosition textPosition)
		{
			FixedTexts[tag] = Tuple.Create(text, textPosition);
		}

		public void Log(string message, LogLevel logLevel)
		{
			LogTo(message, logLevel);
		}

		/// <summary>
		/// The replay chart always has the indicator calculated up to the current bar.
		/// </summary>
		public void Update()
		{
		}

		public bool IsValidPlot(int barIndex)
		{
			return Value.IsValidPlot(barIndex);
		}
	}
}
