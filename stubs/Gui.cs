// Stand-in for the trading platform's NinjaTrader.Gui.Chart and NinjaTrader.Gui.Design API (the
// host program cannot be had): only the members that the indicators call. The replay chart sets
// the painted bars, bounds and price scale before each paint.
using System;
using System.Drawing;
using System.Globalization;
using NinjaTrader.Data;

namespace NinjaTrader.Gui.Chart
{
	public enum TextPosition
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}

	public class ChartStyle
	{
		public int BarWidthUI { get { return 3; } }

		public int GetBarPaintWidth(int barWidth)
		{
			return 1 + 2 * barWidth;
		}
	}

	public class ChartControl
	{
		private readonly Bars bars;
		private readonly ChartStyle chartStyle = new ChartStyle();
		private readonly Font font = new Font(FontFamily.GenericSansSerif, 8.25f);
		private Rectangle bounds;
		private double min;
		private double max;

		internal ChartControl(Bars bars)
		{
			this.bars = bars;
		}

		public int BarSpace { get { return 8; } }
		public int BarMarginRight { get { return 8; } }
		public bool ShowBarsRequired { get { return true; } }
		public int FirstBarPainted { get; internal set; }
		public int LastBarPainted { get; internal set; }
		public Font Font { get { return font; } }
		public Color BackColor { get { return Color.White; } }
		public Color AxisColor { get { return Color.Black; } }
		public ChartStyle ChartStyle { get { return chartStyle; } }

		internal void SetScale(Rectangle bounds, double min, double max)
		{
			this.bounds = bounds;
			this.min = min;
			this.max = max;
		}

		/// <summary>
		/// x grows by BarSpace a bar; the last painted bar sits BarMarginRight in from the right.
		/// </summary>
		public int GetXByBarIdx(Bars bars, int index)
		{
			return bounds.Right - BarMarginRight - (LastBarPainted - index) * BarSpace;
		}

		/// <summary>
		/// A time maps to the bar at or after it; a time past the last bar to the slot after it.
		/// </summary>
		public int GetXByTime(DateTime time)
		{
			int index = 0;
			while (index < bars.Count && bars.GetTime(index) < time)
				index++;
			return GetXByBarIdx(bars, index);
		}

		public int GetYByValue(NinjaTrader.Indicator.Indicator indicator, double price)
		{
			if (max <= min)
				return bounds.Top + bounds.Height / 2;
			return (int)Math.Round(bounds.Bottom - (price - min) / (max - min) * bounds.Height);
		}

		/// <summary>
		/// The replay chart paints when its caller asks, so a refresh request needs no work here.
		/// </summary>
		public void Refresh()
		{
		}
	}
}

namespace NinjaTrader.Gui.Design
{
	[AttributeUsage(AttributeTargets.All)]
	public class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
	{
		public DisplayNameAttribute(string displayName)
			: base(displayName)
		{
		}
	}

	/// <summary>
	/// Colors as text for saved settings: a named color by its name, any other as "A,R,G,B".
	/// </summary>
	public static class SerializableColor
	{
		public static string ToString(Color color)
		{
			return color.IsNamedColor ? color.Name : string.Join(",", color.A, color.R, color.G, color.B);
		}

		public static Color FromString(string value)
		{
			string[] argb = value.Split(',');
			if (argb.Length != 4)
				return Color.FromName(value);
			return Color.FromArgb(int.Parse(argb[0], CultureInfo.InvariantCulture), int.Parse(argb[1], CultureInfo.InvariantCulture),
				int.Parse(argb[2], CultureInfo.InvariantCulture), int.Parse(argb[3], CultureInfo.InvariantCulture));
		}
	}
}
