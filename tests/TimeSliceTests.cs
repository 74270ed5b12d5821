/*
 * Tests for AcmeTimeSlice, which shades a daily time window on five-minute bars with borders,
 * titles and an entry alert. Prints are built from one-minute closes, and Slice gives every window
 * opaque blue shading and a red border. That lets AssertShaded compare pixels exactly to
 * Color.Blue along the bitmap's middle row. The class shares the "Sound files" collection with
 * MagicTapeTests, so xUnit does not run the two in parallel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using HostStandIn;
using NinjaTrader.Data;
using NinjaTrader.Indicator;
using Xunit;

namespace AcmeIndicators.Tests
{
	[Collection("Sound files")]
	public class TimeSliceTests
	{
		static readonly Period FiveMinutes = new Period(PeriodType.Minute, 5);
		static readonly DateTime Day2 = Host.Day.AddDays(1);

		/// <summary>
		/// One-minute prints closing from 9:31 for the given minutes.
		/// </summary>
		static IEnumerable<MarketDataEventArgs> Morning(DateTime day, int minutes = 89)
		{
			// Closes cycle 100 to 104; the default 89 minutes run from 9:31 to 10:59, and the
			// first five-minute bar closes at 9:35.
			return Host.Closes(day.AddHours(9).AddMinutes(31), Enumerable.Range(0, minutes).Select(i => 100.0 + i % 5).ToArray());
		}

		static AcmeTimeSlice Slice(string start, int duration)
		{
			// BeginAlert "None" keeps the painting tests silent; opacity 255 makes shaded pixels
			// equal Color.Blue exactly.
			return new AcmeTimeSlice { StartTime = start, Duration = duration, ShadingColor = Color.Blue, ShadingOpacity0 = 255,
				BorderColor = Color.Red, BorderOpacity = 255, Title = "Open", TitleColor = Color.Black, BeginAlert = "None" };
		}

		static Font TitleFont(ReplayChart chart)
		{
			return new Font(chart.ChartControl.Font.FontFamily, 8, chart.ChartControl.Font.Style, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Whether the middle row of the bitmap is shaded from x0 to x1 and not just outside.
		/// </summary>
		static void AssertShaded(Bitmap bitmap, int x0, int x1)
		{
			int y = bitmap.Height / 2;
			// For x0 = 100 and x1 = 150, the range covers 102 to 148: two pixels in from each
			// border.
			Assert.True(Enumerable.Range(x0 + 2, x1 - x0 - 3).All(x => bitmap.GetPixel(x, y).ToArgb() == Color.Blue.ToArgb()));
			// Two pixels outside each border must not be blue.
			Assert.NotEqual(Color.Blue.ToArgb(), bitmap.GetPixel(x0 - 2, y).ToArgb());
			Assert.NotEqual(Color.Blue.ToArgb(), bitmap.GetPixel(x1 + 2, y).ToArgb());
			// The borders: red at least half over the line.
			Assert.True(bitmap.GetPixel(x0, y).R > 120 && bitmap.GetPixel(x1, y).R > 120);
		}

		[Fact]
		public void ShadesTheWindowOnEveryDayWithItsTitles()
		{
			AcmeTimeSlice slice = Slice("10:00", 30);
			ReplayChart chart = Host.Start(slice, Morning(Host.Day).Concat(Morning(Day2)), DateTime.MaxValue, FiveMinutes);
			Bitmap bitmap = chart.Paint(400, 300);

			// The private "dates" list holds one entry per day.
			Assert.Equal(new[] { Host.Day, Day2 }, Host.Get<List<DateTime>>(slice, "dates"));
			foreach (DateTime day in new[] { Host.Day, Day2 })
				AssertShaded(bitmap, chart.ChartControl.GetXByTime(day.AddHours(10)), chart.ChartControl.GetXByTime(day.AddHours(10.5)));
			string title = "Open\n" + DateTime.Parse("10:00").ToShortTimeString() + " - " + Host.Day.AddHours(10.5).ToShortTimeString();
			List<Point> titles = Host.FindText(bitmap, title, TitleFont(chart), Color.Black, Host.Centre());
			// With the default title location, each window gets one title near the top and one
			// near the bottom, so two days give four.
			Assert.Equal(2, titles.Count(p => p.Y < 40));
			Assert.Equal(2, titles.Count(p => p.Y > 250));
			Assert.Equal(4, titles.Count);
			Host.NoErrors(chart);
		}

		[Fact]
		public void DrawsNoEmptyOrEarlierWindowClipsOneAtTheFirstBarAndPlacesTheTitle()
		{
			Func<AcmeTimeSlice, Bitmap> paint = slice =>
			{
				ReplayChart chart = Host.Start(slice, Morning(Host.Day), DateTime.MaxValue, FiveMinutes);
				Host.NoErrors(chart);
				return chart.Paint(400, 300);
			};
			// A window of zero minutes paints nothing: every pixel stays white.
			Assert.Equal(400 * 300, Host.Count(paint(Slice("10:00", 0)), Color.White, 0));
			// 9:00 to 9:20 ends before the first bar closes at 9:35, so nothing is drawn.
			Assert.Equal(400 * 300, Host.Count(paint(Slice("9:00", 20)), Color.White, 0));

			// The first bar closes at 9:35; 9:20 to 9:40 is shaded from it to the bar of 9:40.
			AcmeTimeSlice straddling = Slice("9:20", 20);
			straddling.ShowRange = false;
			straddling.TitleLocation = ATSTitleLocation.Bottom;
			ReplayChart clipped = Host.Start(straddling, Morning(Host.Day), DateTime.MaxValue, FiveMinutes);
			Bitmap bitmap = clipped.Paint(400, 300);
			AssertShaded(bitmap, clipped.ChartControl.GetXByBarIdx(clipped.BarsArray[0], 0), clipped.ChartControl.GetXByBarIdx(clipped.BarsArray[0], 1));
			Assert.True(Host.FindText(bitmap, "Open", TitleFont(clipped), Color.Black).Single().Y > 250);
			Host.NoErrors(clipped);
		}

		[Fact]
		public void PlaysTheEntryAlertOnceADayWhenLive()
		{
			var firstDay = Morning(Host.Day, 40);
			DateTime live = Host.Day.AddHours(10);
			using (Host.Sound sound = new Host.Sound("TimeSliceEntered.wav"))
			{
				AcmeTimeSlice slice = Slice("10:05", 30);
				slice.BeginAlert = "TimeSliceEntered.wav";
				// The first day runs from 9:31 to 10:10 and turns live at 10:00, so the 10:05
				// window is entered live.
				Host.NoErrors(Host.Start(slice, firstDay, live, FiveMinutes));

				Assert.True(sound.Played);
				// Once played, canAlert stays false for the rest of that day.
				Assert.False(Host.Get<bool>(slice, "canAlert"));
			}

			// A new live day arms the alert again.
			AcmeTimeSlice nextDay = Slice("10:05", 30);
			Host.NoErrors(Host.Start(nextDay, firstDay.Concat(Morning(Day2, 10)), live, FiveMinutes));
			// The second day's live prints end at 9:40, before its window, with the alert armed.
			Assert.True(Host.Get<bool>(nextDay, "canAlert"));

			using (Host.Sound none = new Host.Sound("None"))
			{
				AcmeTimeSlice silent = Slice("10:05", 30);
				Host.NoErrors(Host.Start(silent, firstDay, live, FiveMinutes));

				Assert.False(none.Played);
				// With "None", no sound plays and canAlert is not cleared.
				Assert.True(Host.Get<bool>(silent, "canAlert"));
			}
		}
	}
}
