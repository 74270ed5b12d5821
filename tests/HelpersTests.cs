using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using HostStandIn;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Indicator;
using Xunit;

namespace AcmeIndicators.Tests
{
	[Collection("Sound files")]
	public class HelpersTests
	{
		static readonly DateTime Open = Host.Day.AddHours(9).AddMinutes(31);

		/// <summary>
		/// A painted chart of 20 bars, with a bar space of 8.
		/// </summary>
		static ReplayChart Painted()
		{
			// Closes 100 to 119, one bar a minute.
			ReplayChart chart = Host.Start(new AcmeBarTimer(), Host.Closes(Open, Enumerable.Range(0, 20).Select(i => 100.0 + i).ToArray()), DateTime.MaxValue);
			chart.Paint(400, 200);
			return chart;
		}

		static Tuple<bool, int, int> BarFromX(ChartControl cc, Bars bars, int offset, float x)
		{
			int bar = -1, snapTo = -1;
			bool over = AcmeChartUtils.BarFromX(cc, bars, offset, x, ref bar, ref snapTo);
			return Tuple.Create(over, bar, snapTo);
		}

		[Fact]
		public void FindsTheBarUnderTheMouse()
		{
			ReplayChart chart = Painted();
			ChartControl cc = chart.ChartControl;
			Bars bars = chart.BarsArray[0];
			Func<int, int> x = i => cc.GetXByBarIdx(bars, i);

			// Within half the bar space of 8, the bar is under the mouse and the snap is its x.
			Assert.Equal(Tuple.Create(true, 10, x(10)), BarFromX(cc, bars, 0, x(10) + 3));
			// Left of the first bar gives bar 0, not under the mouse.
			Assert.Equal(Tuple.Create(false, 0, x(0)), BarFromX(cc, bars, 0, x(0) - 20));
			// Six pixels past the last bar is beyond half the bar space, so the result is clamped
			// to bar 19 and not over.
			Assert.Equal(Tuple.Create(false, 19, x(19)), BarFromX(cc, bars, 0, x(19) + 6));
		}

		[Fact]
		public void SearchesByTheOffsetPastTheCurrentBarButNotPastTheLastPainted()
		{
			ChartControl cc = Painted().ChartControl;
			// A series whose current bar is its fifth.
			Bars five = Host.Start(new AcmeBarTimer(), Host.Closes(Open, 1, 2, 3, 4, 5), DateTime.MaxValue).BarsArray[0];
			Func<int, int> x = i => cc.GetXByBarIdx(five, i);

			// Current bar 4 plus an offset of 2 stops the search at bar 6.
			Assert.Equal(Tuple.Create(false, 6, x(6)), BarFromX(cc, five, 2, x(10)));
			Assert.Equal(Tuple.Create(true, 10, x(10)), BarFromX(cc, five, 10, x(10)));
			// An offset of 100 still stops at the last painted bar, 19.
			Assert.Equal(Tuple.Create(false, 19, x(19)), BarFromX(cc, five, 100, x(19) + 10));
		}

		[Fact]
		public void MakesFileNamesAndCountsDecimals()
		{
			// The decimals are those of the tick size: 0.25 has 2, 0.03125 has 5 and 1 has none.
			Assert.Equal(2, AcmeUtils.DecimalsForTickSize(0.25));
			Assert.Equal(5, AcmeUtils.DecimalsForTickSize(0.03125));
			Assert.Equal(0, AcmeUtils.DecimalsForTickSize(1));
			// Slashes become spaces.
			Assert.Equal("ES 03 26", AcmeUtils.GetCleanFileName("ES 03/26"));
			Period period = new Period(PeriodType.Minute, 5);
			// Instrument, period and session are joined by dashes, with the suffix last when there
			// is one.
			Assert.Equal("ES 03 26-5 Minute-RTH ETH-swings.csv", AcmeUtils.FileNameFor("ES 03/26", "RTH/ETH", period, "swings"));
			Assert.Equal("ES 03 26-5 Minute-RTH.csv", AcmeUtils.FileNameFor("ES 03/26", "RTH", period));
		}

		[Fact]
		public void ListsAndPlaysTheSoundFiles()
		{
			// An empty name and "None" in any case mean silence.
			Assert.False(AcmeUtils.CanSoundOff(""));
			Assert.False(AcmeUtils.CanSoundOff("NoNe"));
			Assert.True(AcmeUtils.CanSoundOff("Alert.wav"));

			using (Host.Sound first = new Host.Sound("HelperFirst.wav"))
			using (new Host.Sound("HelperSecond.wav"))
			{
				File.WriteAllText(AcmeUtils.SoundPath + "HelperNotes.txt", "not a sound");
				try
				{
					// Only the .wav files are listed; the text file is not.
					Assert.Equal(new[] { "HelperFirst.wav", "HelperSecond.wav" }, AcmeUtils.SoundFiles.OrderBy(f => f));
					PropertyDescriptor sound = TypeDescriptor.GetProperties(new AcmeFractals())["PeakCoveredSound"];
					// The property offers "None" beside each file.
					Assert.Equal(new[] { "None", "HelperFirst.wav", "HelperSecond.wav" }, sound.Converter.GetStandardValues().Cast<string>().OrderBy(f => f != "None").ThenBy(f => f));

					Assert.True(AcmeUtils.SoundOff("HelperFirst.wav"));
					Assert.True(first.Played);
					Assert.False(AcmeUtils.SoundOff("HelperMissing.wav"));
				}
				finally
				{
					File.Delete(AcmeUtils.SoundPath + "HelperNotes.txt");
				}
			}
			// With no sound files left, the list is null, and the property offers only "None".
			Assert.Null(AcmeUtils.SoundFiles);
			Assert.Equal(new[] { "None" }, TypeDescriptor.GetProperties(new AcmeFractals())["PeakCoveredSound"].Converter.GetStandardValues().Cast<string>());
		}

		[Fact]
		public void KeepsAlphaInRangeAndTruncatesIt()
		{
			// Opacity above 255 is held at 255, and fractions are cut off: 127.9 gives 127.
			Assert.Equal(Color.FromArgb(255, 255, 0, 0), AcmeColor.Create(300, Color.Red));
			Assert.Equal(Color.FromArgb(127, 255, 0, 0), AcmeColor.Create(127.9, Color.Red));
			// Color equality counts the known name, so these must give Color.Transparent itself,
			// even for a color whose own alpha is already 0.
			Assert.Equal(Color.Transparent, AcmeColor.Create(0, Color.Red));
			Assert.Equal(Color.Transparent, AcmeColor.Create(200, Color.FromArgb(0, 255, 0, 0)));
		}

		[Fact]
		public void NamesTheTypeWithItsAssemblyVersion()
		{
			Assert.Equal("AcmeZigZag - v" + typeof(AcmeZigZag).Assembly.GetName().Version, AcmeVersion.ForType(typeof(AcmeZigZag)));
			// A null type gives an empty string.
			Assert.Equal(string.Empty, AcmeVersion.ForType(null));
		}

		[Fact]
		public void HostCheckRefusesAnyOtherExecutable()
		{
			MethodInfo vee = typeof(AcmeUtils).Assembly.GetType("HostVerification.HostCheck").GetMethod("Vee");

			// Invoked through reflection, the failure arrives wrapped; its message names this
			// assembly.
			Exception e = Assert.Throws<TargetInvocationException>(() => vee.Invoke(null, new object[] { true }));
			Assert.Contains("Assembly 'AcmeIndicators'", e.InnerException.Message);
		}
	}
}
