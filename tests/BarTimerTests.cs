/*
 * Checks the bar timer indicator by replaying hand-built market data on the replay chart and
 * reading back what it leaves behind: the fixed text it writes, the back colours it sets per bar
 * and the pixels it paints. Expected times follow the replay's clock, the time of the event last
 * handled, not the machine's clock, so each result can be worked out from the data alone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using HostStandIn;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Indicator;
using Xunit;

namespace AcmeIndicators.Tests
{
	public class BarTimerTests
	{
		static readonly DateTime Ten = Host.Day.AddHours(10);

		static string Timer(AcmeBarTimer timer, IEnumerable<MarketDataEventArgs> data, DateTime liveFrom, Period period)
		{
			ReplayChart chart = Host.Start(timer, data, liveFrom, period);
			Host.NoErrors(chart);
			Assert.Equal(TextPosition.BottomRight, chart.Texts["timerMessage"].Item2);
			return chart.Texts["timerMessage"].Item1;
		}

		[Fact]
		public void CountsDownTheMinuteBarAgainstTheReplayClock()
		{
			var data = Host.Bar(Ten, 100, 101, 99, 100).Concat(new[] { Host.Print(Ten.AddMinutes(1), 100), Host.Print(Ten.AddSeconds(200), 101) });

			// Live from 10:00:30, so both later prints replay live and the clock ends at 10:03:20;
			// the 5-minute bar closes at 10:05, leaving 300 - 200 = 100 seconds, shown as 01m 40s.
			string text = Timer(new AcmeBarTimer(), data, Ten.AddSeconds(30), new Period(PeriodType.Minute, 5));

			Assert.Equal("Remaining: 01m 40s - " + string.Format("{0:H:mm tt}", Ten.AddMinutes(5)), text);

			// A bar of two hours closing at 16:00 counts its whole minutes.
			DateTime last = Ten.AddHours(4).AddMinutes(12).AddSeconds(52);
			text = Timer(new AcmeBarTimer(), Host.Bar(Ten, 100, 101, 99, 100).Concat(new[] { Host.Print(last, 100) }), last, new Period(PeriodType.Minute, 120));
			// Two-hour bars close on even hours, so the print at 14:12:52 falls in the bar closing
			// at 16:00: 1:47:08 remain, and the minutes are not carried into hours.
			Assert.Equal("Remaining: 107m 08s - " + string.Format("{0:H:mm tt}", Ten.AddHours(6)), text);
		}

		[Fact]
		public void CountsTicksAndVolumeOfTheLiveBarAndIsOffOnHistory()
		{
			// Five bars of four prints, one volume each: two bars of ten ticks, one bar of 20 volume.
			var history = Host.Closes(Ten.AddMinutes(-4), 100, 101, 102, 101, 100);
			DateTime live = Ten.AddMinutes(1);
			string suffix = string.Format(" - {0:H:mm tt}", live.AddSeconds(3));

			// History fills two ten-tick bars exactly, so the first live print opens a third bar;
			// after three prints 10 - 3 = 7 ticks remain, and the time shown is that of the last
			// print.
			Assert.Equal("Remaining: 7" + suffix, Timer(new AcmeBarTimer(), history.Concat(Enumerable.Range(1, 3)
				.Select(i => Host.Print(live.AddSeconds(i), 100))), live, new Period(PeriodType.Tick, 10)));
			// 30, 30 and 50 fill the bar of 100 that history began; the next bar has counted only its own 20.
			Assert.Equal("Remaining: 80" + suffix, Timer(new AcmeBarTimer(), history.Concat(new[] { 30, 30, 50, 20 }
				.Select((v, i) => Host.Print(live.AddSeconds(i), 100, v))), live, new Period(PeriodType.Volume, 100)));
			// With liveFrom at DateTime.MaxValue no event replays live.
			Assert.Equal("Timer Off (Historical)", Timer(new AcmeBarTimer(), history, DateTime.MaxValue, Host.OneMinute));
		}

		[Fact]
		public void ShadesTheBarsOutsideTheInstrumentSession()
		{
			AcmeBarTimer timer = new AcmeBarTimer { ETHBackground = Color.Khaki };
			DateTime first = Host.Day.AddHours(9).AddMinutes(29);
			var data = Host.Closes(first, 1, 2, 3).Concat(Host.Closes(first.AddMinutes(391), 4, 5, 6));

			ReplayChart chart = Host.Start(timer, data, first.AddMinutes(392), chartSession: Host.AllDay);

			// Bars close at 9:29, 9:30, 9:31, then live at 16:00, 16:01, 16:02; the session holds (9:30, 16:00].
			Assert.Equal(new[] { 0, 1, 4, 5 }, chart.BackColors.Where(c => c.Value == Color.Khaki).Select(c => c.Key).OrderBy(i => i));
			// Only the four bars outside the session got an entry; the two inside got none, not
			// even an empty colour.
			Assert.Equal(4, chart.BackColors.Count);
			Host.NoErrors(chart);
		}

		[Fact]
		public void PaintsTheInstrumentWatermarkCentred()
		{
			AcmeBarTimer timer = new AcmeBarTimer { ShowWatermark = true, WatermarkColor = Color.Blue, WatermarkOpacity = 128, WatermarkSize = 10 };
			ReplayChart chart = Host.Start(timer, Host.Bar(Ten, 100, 101, 99, 100), DateTime.MaxValue);
			// Paint draws the fixed texts after the indicator, so clearing them leaves only the
			// watermark's ink.
			chart.Texts.Clear();

			Bitmap bitmap = chart.Paint(600, 400);

			var ink = Enumerable.Range(0, 600).SelectMany(x => Enumerable.Range(0, 400).Select(y => new Point(x, y)))
				.Where(p => bitmap.GetPixel(p.X, p.Y).R < 250).ToList();
			// Blue at half opacity over white.
			Assert.Contains(ink, p => Host.Near(bitmap.GetPixel(p.X, p.Y), Color.FromArgb(127, 127, 255), 3));
			// Every ink pixel keeps a blue of 250 or more, so no black or grey text was painted.
			Assert.DoesNotContain(ink, p => bitmap.GetPixel(p.X, p.Y).B < 250);
			Assert.InRange((ink.Min(p => p.X) + ink.Max(p => p.X)) / 2, 295, 305);
			Assert.InRange((ink.Min(p => p.Y) + ink.Max(p => p.Y)) / 2, 195, 205);
			// The font is 10% of the height: 40 pixels, so capitals about 29.
			Assert.InRange(ink.Max(p => p.Y) - ink.Min(p => p.Y), 25, 40);
			Assert.Single(Host.FindText(bitmap, "ES 03-26", new Font(chart.ChartControl.Font.Name, 40, FontStyle.Regular, GraphicsUnit.Pixel), Color.FromArgb(127, 127, 255)));
			Host.NoErrors(chart);
		}
	}
}
