using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using HostStandIn;
using NinjaTrader.Data;
using NinjaTrader.Indicator;
using Xunit;

namespace AcmeIndicators.Tests
{
	public class TimePriceLineTests
	{
		static readonly Period FiveMinutes = new Period(PeriodType.Minute, 5);

		/// <summary>
		/// The lines by anchor time and price.
		/// </summary>
		static List<Tuple<DateTime, double>> Lines(AcmeTimePriceLine line)
		{
			return Host.Get<IDictionary>(line, "nakedTargetsDate").Values.Cast<object>()
				.Select(t => Tuple.Create(Host.Get<DateTime>(t, "AnchorBarTime"), Host.Get<double>(t, "Price"))).OrderBy(t => t.Item1).ToList();
		}

		static List<Tuple<DateTime, double>> Run(AcmeTimePriceLine line, IEnumerable<MarketDataEventArgs> data)
		{
			line.TargetTime = "10:00";
			Host.NoErrors(Host.Start(line, data, DateTime.MaxValue, FiveMinutes, Host.AllDay));
			return Lines(line);
		}

		/// <summary>
		/// A one-minute bar of the given range closing at the time of the day.
		/// </summary>
		static IEnumerable<MarketDataEventArgs> Bar(DateTime day, double hours, double low, double high)
		{
			return Host.Bar(day.AddHours(hours), low, high, low, high);
		}

		static readonly DateTime Day2 = Host.Day.AddDays(1);
		static readonly IEnumerable<MarketDataEventArgs> Line100 = Host.Bar(Host.Day.AddHours(10), 99, 101, 98, 100);

		[Fact]
		public void TakesALineAtTheTargetMinuteOfEachDay()
		{
			// The third day is the second's date a year on.
			var data = Bar(Host.Day, 9.9, 90, 91).Concat(Line100).Concat(Host.Bar(Day2.AddHours(10), 95, 96, 94, 95.5))
				.Concat(Host.Bar(Day2.AddYears(1).AddHours(10), 97, 98, 96, 97));

			Assert.Equal(new[] { Tuple.Create(Host.Day.AddHours(10), 100.0), Tuple.Create(Day2.AddHours(10), 95.5),
				Tuple.Create(Day2.AddYears(1).AddHours(10), 97.0) }, Run(new AcmeTimePriceLine(), data));
			foreach (var value in new[] { Tuple.Create(ATPLPriceValue.Open, 99.0), Tuple.Create(ATPLPriceValue.High, 101.0), Tuple.Create(ATPLPriceValue.Low, 98.0) })
				Assert.Equal(value.Item2, Run(new AcmeTimePriceLine { PriceValue = value.Item1 }, Line100).Single().Item2);
		}

		[Fact]
		public void ALaterBarReachingTheLineCoversIt()
		{
			Assert.Empty(Run(new AcmeTimePriceLine(), Line100.Concat(Bar(Day2, 9.75, 99.5, 100.25))));

			// After its own line at 95.5, the second day's bar reaching both lines covers the first day's only.
			var twoLines = Line100.Concat(Host.Bar(Day2.AddHours(10), 95, 96, 94, 95.5));
			Assert.Equal(new[] { Tuple.Create(Day2.AddHours(10), 95.5) }, Run(new AcmeTimePriceLine(), twoLines.Concat(Bar(Day2, 10.5, 95, 100.25))));
			// One bar of the third day covers both.
			Assert.Empty(Run(new AcmeTimePriceLine(), twoLines.Concat(Bar(Day2.AddDays(1), 10.5, 95, 100.25))));
		}

		[Fact]
		public void CoversOnlyInSessionOnlyWhenAskedAndTheNewerDayTakesThePrice()
		{
			var beforeSession = Line100.Concat(Bar(Day2, 9, 99.5, 100.25));
			Assert.Single(Run(new AcmeTimePriceLine(), beforeSession));
			Assert.Empty(Run(new AcmeTimePriceLine { CoverNakedPricesInSessionOnly = false }, beforeSession));
			Assert.Single(Run(new AcmeTimePriceLine { CoverNakedPrices = false }, Line100.Concat(Bar(Day2, 9.75, 99.5, 100.25))));

			// Both days close at 100 at 10:00; the third day covers the second's line only.
			var twoDays = Line100.Concat(Host.Bar(Day2.AddHours(10), 100, 100, 100, 100)).Concat(Bar(Day2.AddDays(1), 9.75, 99.5, 100.25));
			Assert.Equal(new[] { Tuple.Create(Host.Day.AddHours(10), 100.0) }, Run(new AcmeTimePriceLine(), twoDays));
		}

		[Fact]
		public void PaintsEachNakedLineToTheRightEdgeWithItsLabel()
		{
			AcmeTimePriceLine line = new AcmeTimePriceLine { TargetTime = "10:00", NakedTargetColor = Color.Blue, NakedTargetLabelColor = Color.Black, Tag = "Ten" };
			var data = Line100.Concat(Host.Closes(Host.Day.AddHours(10).AddMinutes(1), Enumerable.Range(0, 30).Select(i => 102.0 + i % 3).ToArray()));
			ReplayChart chart = Host.Start(line, data, DateTime.MaxValue, Host.OneMinute, Host.AllDay);

			Bitmap bitmap = chart.Paint(600, 200);

			int x = chart.ChartControl.GetXByTime(Host.Day.AddHours(10)), y = chart.ChartControl.GetYByValue(line, 100);
			Font font = new Font(chart.ChartControl.Font.FontFamily, 8, FontStyle.Regular, GraphicsUnit.Pixel);
			Point label = Host.FindText(bitmap, "100.00 · " + Host.Day.ToShortDateString() + " · Ten", font, Color.Black).Single();
			Assert.InRange(label.X, 450, 600);
			// The line, half a pixel either side of y, runs from the anchor to the label.
			Func<int, bool> blue = i => new[] { y - 1, y }.Any(r => bitmap.GetPixel(i, r).B == 255 && bitmap.GetPixel(i, r).R < 140);
			Assert.True(Enumerable.Range(x, label.X - x - 10).All(blue));
			Assert.False(blue(x - 3));
			Host.NoErrors(chart);
		}
	}
}
