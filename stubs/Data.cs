// Stand-in for the trading platform's NinjaTrader.Data API (the host program cannot be had):
// only the members that the indicators call. Bars are filled by the replay chart.
using System;
using System.Collections.Generic;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Chart;

namespace NinjaTrader.Data
{
	public enum PeriodType
	{
		Minute,
		Second,
		Tick,
		Volume
	}

	public enum MarketDataType
	{
		Last,
		Bid,
		Ask
	}

	public enum MaximumBarsLookBack
	{
		Infinite
	}

	public class Period
	{
		public Period(PeriodType id, int value)
		{
			Id = id;
			Value = value;
		}

		public PeriodType Id { get; private set; }
		public int Value { get; private set; }

		public override string ToString()
		{
			return Value + " " + Id;
		}
	}

	public class MarketDataEventArgs : EventArgs
	{
		public MarketDataEventArgs(DateTime time, MarketDataType marketDataType, double price, long volume)
		{
			Time = time;
			MarketDataType = marketDataType;
			Price = price;
			Volume = volume;
		}

		public DateTime Time { get; private set; }
		public MarketDataType MarketDataType { get; private set; }
		public double Price { get; private set; }
		public long Volume { get; private set; }
	}

	/// <summary>
	/// A daily session from Begin to End, times of day; an End at or before Begin runs past
	/// midnight. A session holds the times after its begin up to and including its end.
	/// </summary>
	public class Session
	{
		private readonly TimeSpan begin;
		private readonly TimeSpan length;

		public Session(string templateName, TimeSpan begin, TimeSpan end)
		{
			TemplateName = templateName;
			this.begin = begin;
			length = end > begin ? end - begin : end - begin + TimeSpan.FromDays(1);
		}

		public string TemplateName { get; private set; }
		public DateTime NextBeginTime { get; private set; }
		public DateTime NextEndTime { get; private set; }

		/// <summary>
		/// Also sets NextBeginTime and NextEndTime to the session that holds or follows the time.
		/// </summary>
		public bool InSession(DateTime time, Period period, bool isBarEndTime)
		{
			DateTime b = DateTime.MinValue, e = DateTime.MinValue;
			GetNextBeginEnd(time, ref b, ref e);
			NextBeginTime = b;
			NextEndTime = e;
			return isBarEndTime ? time > b && time <= e : time >= b && time < e;
		}

		public bool InSession(DateTime time, Period period, bool isBarEndTime, BarsType barsType)
		{
			return InSession(time, period, isBarEndTime);
		}

		public void GetNextBeginEnd(DateTime time, ref DateTime sessionBegin, ref DateTime sessionEnd)
		{
			for (DateTime b = time.Date.AddDays(-1) + begin; ; b = b.AddDays(1))
			{
				if (time <= b + length)
				{
					sessionBegin = b;
					sessionEnd = b + length;
					return;
				}
			}
		}
	}

	public class Bar
	{
		public DateTime Time { get; internal set; }
		public double Open { get; internal set; }
		public double High { get; internal set; }
		public double Low { get; internal set; }
		public double Close { get; internal set; }
		public long Volume { get; internal set; }
		internal int Ticks;
		internal DateTime SessionBegin;
		internal bool FirstOfSession;
	}

	public class BarsType
	{
		internal BarsType(Period period)
		{
			Period = period;
		}

		public Period Period { get; private set; }
	}

	public class ConnectionOptions
	{
		public Provider Provider { get; set; }
	}

	public class Connection
	{
		public ConnectionOptions Options { get; } = new ConnectionOptions();

		/// <summary>
		/// The replay's clock: the time of the event being handled.
		/// </summary>
		public DateTime Now { get; internal set; }
	}

	public class MarketData
	{
		internal MarketData(Connection connection)
		{
			Connection = connection;
		}

		public Connection Connection { get; private set; }
	}

	public class BarsData
	{
		public ChartStyle ChartStyle { get; } = new ChartStyle();
	}

	/// <summary>
	/// One series of bars; index 0 is the oldest bar, and each bar is stamped with its closing time.
	/// </summary>
	public class Bars
	{
		private readonly List<Bar> bars = new List<Bar>();

		internal Bars(Period period, Session session, MarketData marketData)
		{
			Period = period;
			BarsType = new BarsType(period);
			Session = session;
			MarketData = marketData;
			CurrentBar = -1;
			Time = new TimeSeries(this);
			Open = new DataSeries(this, b => b.Open);
			High = new DataSeries(this, b => b.High);
			Low = new DataSeries(this, b => b.Low);
			Close = new DataSeries(this, b => b.Close);
		}

		public Period Period { get; private set; }
		public BarsType BarsType { get; private set; }
		public Session Session { get; private set; }
		public MarketData MarketData { get; private set; }
		public BarsData BarsData { get; } = new BarsData();
		public int Count { get { return bars.Count; } }
		public int CurrentBar { get; internal set; }
		public int TickCount { get { return bars[CurrentBar].Ticks; } }
		public bool FirstBarOfSession { get { return bars[CurrentBar].FirstOfSession; } }

		internal TimeSeries Time { get; private set; }
		internal DataSeries Open { get; private set; }
		internal DataSeries High { get; private set; }
		internal DataSeries Low { get; private set; }
		internal DataSeries Close { get; private set; }

		public Bar Get(int index)
		{
			return bars[index];
		}

		public DateTime GetTime(int index)
		{
			return bars[index].Time;
		}

		/// <summary>
		/// Adds a Last print to the bar it belongs to, and gives true when that opened a new bar.
		/// Prints outside the session make no bar.
		/// </summary>
		internal bool Add(MarketDataEventArgs print, out bool inSession)
		{
			DateTime sessionBegin = DateTime.MinValue, sessionEnd = DateTime.MinValue;
			Session.GetNextBeginEnd(print.Time, ref sessionBegin, ref sessionEnd);
			inSession = print.Time > sessionBegin;
			if (!inSession)
				return false;

			Bar last = bars.Count > 0 ? bars[bars.Count - 1] : null;
			DateTime stamp = print.Time;
			bool full;
			switch (Period.Id)
			{
				case PeriodType.Minute:
				case PeriodType.Second:
					long span = TimeSpan.FromSeconds(Period.Id == PeriodType.Minute ? 60 * Period.Value : Period.Value).Ticks;
					stamp = new DateTime((print.Time.Ticks + span - 1) / span * span);
					full = last == null || stamp != last.Time;
					break;
				case PeriodType.Tick:
					full = last == null || last.Ticks >= Period.Value;
					break;
				default:
					full = last == null || last.Volume >= Period.Value;
					break;
			}

			if (full || last.SessionBegin != sessionBegin)
			{
				bars.Add(new Bar { Time = stamp, Open = print.Price, High = print.Price, Low = print.Price,
					Close = print.Price, Volume = print.Volume, Ticks = 1, SessionBegin = sessionBegin,
					FirstOfSession = last == null || last.SessionBegin != sessionBegin });
				return true;
			}

			last.Time = stamp;
			last.High = Math.Max(last.High, print.Price);
			last.Low = Math.Min(last.Low, print.Price);
			last.Close = print.Price;
			last.Volume += print.Volume;
			last.Ticks++;
			return false;
		}
	}

	/// <summary>
	/// Bar times read by bars-ago index.
	/// </summary>
	public class TimeSeries
	{
		private readonly Bars bars;

		internal TimeSeries(Bars bars)
		{
			this.bars = bars;
		}

		public DateTime this[int barsAgo]
		{
			get { return bars.GetTime(bars.CurrentBar - barsAgo); }
		}
	}

	/// <summary>
	/// Values read by bars-ago index: either a field of a series of bars, or values that an
	/// indicator sets, one slot per bar of its primary series.
	/// </summary>
	public class DataSeries
	{
		private readonly NinjaTrader.Indicator.Indicator owner;
		private readonly Bars bars;
		private readonly Func<Bar, double> field;
		private readonly List<double> values = new List<double>();
		private readonly List<bool> valid = new List<bool>();

		public DataSeries(NinjaTrader.Indicator.Indicator indicator, MaximumBarsLookBack lookBack)
		{
			owner = indicator;
		}

		internal DataSeries(Bars bars, Func<Bar, double> field)
		{
			this.bars = bars;
			this.field = field;
		}

		private int Current
		{
			get { return bars != null ? bars.CurrentBar : owner.CurrentBars[0]; }
		}

		public int Count
		{
			get { return bars != null ? bars.Count : owner.BarsArray[0].Count; }
		}

		public double this[int barsAgo]
		{
			get { return Get(Current - barsAgo); }
		}

		public double Get(int index)
		{
			if (bars != null)
				return field(bars.Get(index));
			return index < values.Count ? values[index] : 0;
		}

		public bool IsValidPlot(int index)
		{
			if (bars != null)
				return index >= 0 && index < bars.Count;
			return index >= 0 && index < valid.Count && valid[index];
		}

		public void Set(double value)
		{
			Set(0, value);
		}

		public void Set(int barsAgo, double value)
		{
			int index = Current - barsAgo;
			while (values.Count <= index)
			{
				values.Add(0);
				valid.Add(false);
			}
			values[index] = value;
			valid[index] = true;
		}

		public void Reset(int barsAgo)
		{
			int index = Current - barsAgo;
			if (index < valid.Count)
				valid[index] = false;
		}
	}
}
