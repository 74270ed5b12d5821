#region Using declarations
using System.Drawing.Drawing2D;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Design;
#endregion

namespace NinjaTrader.Indicator
{
	public sealed class AcmeChartUtils
	{
		/// <summary>
		/// Parameters taken from CrossHairTool.cs.
		/// Use this for situations when you need the most up to date data that you cannot get
		/// from an indicator bar update, like a mouse move event handler method.
		/// </summary>
		public static bool BarFromX(ChartControl cc, Bars b, int offset, float x, ref int bar)
		{
			int x0 = 0;
			return BarFromX(cc, b, offset, x, ref bar, ref x0);
		}

		/// <summary>
		/// This overload also returns the X absissa to which to snap.
		/// </summary>
		public static bool BarFromX(ChartControl cc, Bars b, int offset, float x, ref int bar, ref int snapTo)
		{
			// Integer division, so an odd bar space loses its half pixel.
			int halfBarSpace = cc.BarSpace / 2;
			int x0 = cc.GetXByBarIdx(b, cc.FirstBarPainted);
			float rightX = x0 + halfBarSpace;
			// Anything left of the first painted bar's right edge snaps to that bar but does not
			// count as over a bar.
			if(x <= rightX)
			{
				bar = cc.FirstBarPainted;
				snapTo = x0;
				return false;
			}

			float leftX = 0;
			int start = cc.FirstBarPainted+1;
			// The offset extends the search past the current bar, but never beyond the last
			// painted bar.
			int end = b.CurrentBar + offset;
			if(end > cc.LastBarPainted) end = cc.LastBarPainted;
			int i;
			for(i = start; i <= end; i++)
			{
				x0 = cc.GetXByBarIdx(b, i);
				leftX = (x0 - halfBarSpace);
				rightX = (x0 + halfBarSpace);
				if(x >= leftX && x <= rightX) break;
			}

			snapTo = x0;

			// Running past the end means x fell between or beyond the bars. The result is the last
			// bar searched, and snapTo holds that bar's x.
			if(i > end)
			{
				bar = end;
				return false; // Not within a bar
			}

			bar = i;
			return true; // Over a bar!
		}
	}
}
